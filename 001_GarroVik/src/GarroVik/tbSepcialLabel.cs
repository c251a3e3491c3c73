/*
 * Text field that draws its own text as one horizontally centered line per newline-separated
 * segment, with LineSpacing added between lines. The drawing attributes come from a lazily built
 * dictionary. Setting Font or TextColor discards that dictionary, so the next draw uses the new
 * values.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	[Foundation.Register("tbSepcialLabel")]
	public class tbSepcialLabel : NSTextField
	{
		public tbSepcialLabel ()
		{

		}

		public tbSepcialLabel (IntPtr handle) : base (handle)
		{

		}

		private NSMutableDictionary _stringAttributes;
		public NSMutableDictionary StringAttributes
		{
			get
			{
				if (_stringAttributes == null)
				{
					_stringAttributes = CreateDictionary(this.TextColor, this.Font);
				}

				return _stringAttributes;
			}
		}

		private NSMutableDictionary CreateDictionary(NSObject color,NSObject font)
		{
			NSMutableDictionary dict = new NSMutableDictionary();
			NSMutableParagraphStyle paraStyle = new NSMutableParagraphStyle();
			// The current Alignment is captured when the dictionary is built.
			paraStyle.Alignment = this.Alignment;
			dict.SetValueForKey(color, NSAttributedString.ForegroundColorAttributeName);
			dict.SetValueForKey(paraStyle, NSAttributedString.ParagraphStyleAttributeName);
			dict.SetValueForKey(font, NSAttributedString.FontAttributeName);
			return dict;
		}

		public override NSFont Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				_stringAttributes = null;
			}
		}

		public float LineSpacing
		{
			get;
			set;
		}

		public override NSColor TextColor
		{
			get
			{
				return base.TextColor;
			}
			set
			{
				base.TextColor = value;
				_stringAttributes = null;
			}
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			if(this.StringValue!=null)
			{
				float y = (float)dirtyRect.Y;
				string[] lines = this.StringValue.Split(new char[]{'\n'});
				foreach (var item in lines)
				{
					var itemString = new NSString(item);
					// Each line is centered within the dirty rectangle: width 200, line width 80
					// and X 0 give a line x of 60.
					PointF point = new PointF((float)(dirtyRect.X + (dirtyRect.Width - itemString.StringSize(StringAttributes).Width) / 2),y);
					// The next line starts below this one: a height of 17 plus a LineSpacing of 4
					// moves y down by 21.
					y += (float)(itemString.StringSize(StringAttributes).Height + LineSpacing);
					itemString.DrawString(point,StringAttributes);
					// Disposing releases each native string right after drawing instead of leaving
					// it to the garbage collector.
					itemString.Dispose();
				}
			}
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
