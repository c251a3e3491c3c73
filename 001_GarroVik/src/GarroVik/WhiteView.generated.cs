// WARNING
//
// This file has been generated automatically by Xamarin Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using System;
using System.Linq;
using System.Drawing;
using Foundation;
using AppKit;
using Newtonsoft.Json.Linq;
using CoreGraphics;
using GarroVik;


#pragma warning disable RECS0021,RECS0154, CS0108

namespace GarroVik
{
	/// <summary>
	/// A view that fills its bounds with a background, optional rounded clip and outer border,
	/// chosen side lines and centred text with an optional icon. Clicks raise Activated and
	/// superview resizes raise Resize.
	/// </summary>
	[Register ("WhiteView")]
	public class WhiteView : NSView
	{
		public EventHandler Activated;
		public EventHandler Resize;

		#region PROPERTY ****************************************************


		public int ActionCode { get; set; }


		public NSColor LineColor { get; set; } //边框颜色


		public NSColor BackgroundColor { get; set; } //背景色


		/// <summary>
		/// A set of side flags. DrawRect draws side lines only when the value is above zero, then
		/// tests each side with Contains.
		/// </summary>
		public DrawLineBorder_Enum DrawLineBorder { get; set; } //边框


		/// <summary>
		/// A non-zero value, or DrawOuterBorder, makes DrawRect build a rounded path and clip all
		/// later drawing to it.
		/// </summary>
		public float CornerRadius { get; set; } //角度


		public string Text { get; set; }


		public NSFont TextFont { get; set; }


		public NSColor TextColor { get; set; }


		public NSImage TextIcon { get; set; }


		/// <summary>
		/// When set, only this image is drawn, stretched to the bounds. The background, borders,
		/// text and icon are skipped.
		/// </summary>
		public NSImage MLayerBackgroundImage { get; set; }


		public bool DrawOuterBorder { get; set; }


		/// <summary>
		/// A value of 0 is replaced by 2 the first time the outer border is drawn.
		/// </summary>
		public int OuterBorderLineWidth { get; set; }


		public NSColor OuterBorderColor { get; set; }



		/// <summary>
		/// When false, scroll events stop here instead of going to the base view, which would pass
		/// them to the next responder.
		/// </summary>
		public bool AllowsScrollWheel { get; set; } //是否允许滚动窗口


		public bool CanMoveWindow { get; set; } = true;

		#endregion


		#region INIT ********************************************************
		public WhiteView() : base()
		{

		}

		/// <summary>
		/// Only the text changes. The cached _textAttr is kept, so the earlier colour and font stay
		/// in use until SetStyle clears the cache.
		/// </summary>
		public void SetText(string text)
		{
			Text = text;
			NeedsDisplay = true;
		}

		public WhiteView(IntPtr handle) : base(handle)
		{


		}

		public WhiteView(NSCoder coder) : base(coder)
		{

		}
		#endregion





		/// <summary>
		/// Disposing and clearing the cached attributes forces the next DrawRect to rebuild them
		/// from the new font and colour.
		/// </summary>
		public void SetStyle(string text, NSFont textFont, NSColor textColor)
		{
            if (_textAttr != null) {
                _textAttr.Dispose();
            }
            _textAttr = null; 
			Text = text;
			TextFont = textFont;
			TextColor = textColor;
			NeedsDisplay = true;
		}

		public override bool MouseDownCanMoveWindow => CanMoveWindow;



		#region OVERRIDES ***************************************************

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// These defaults are applied only to views loaded from a nib. Views built with a
			// constructor keep whatever the caller assigns.
			BackgroundColor = ThemeColor.White;
			LineColor = ThemeColor.LineColor;
		}

		public override void ScrollWheel(NSEvent theEvent)
		{
			if (AllowsScrollWheel)
				base.ScrollWheel(theEvent);
		}

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);
			Activated?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		/// <summary>
		/// Text attributes are built lazily by DrawRect from TextColor and TextFont, and only
		/// SetStyle resets them.
		/// </summary>
		private NSMutableDictionary _textAttr;

		/// <summary>
		/// Builds attributes with centred, clipped paragraph text. If any step throws, the warning
		/// is logged and the partly filled dictionary is still returned.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSObject textColor, NSFont textFont, bool underline)
		{
			NSMutableDictionary attrs = new NSMutableDictionary();
			try
			{
				NSMutableParagraphStyle ps = new NSMutableParagraphStyle();
				ps.Alignment = NSTextAlignment.Center;
				ps.LineBreakMode = NSLineBreakMode.Clipping;

				attrs.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
				attrs.SetValueForKey(ps, NSStringAttributeKey.ParagraphStyle);
				if (underline)
				{
					attrs.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
				}
				attrs.SetValueForKey(textFont, NSStringAttributeKey.Font);
			}
			catch (Exception e)
			{
				Log.Warning(e, "ActionTextField.getTextAttrible");
			}
			return attrs;
		}

		public override void ResizeWithOldSuperviewSize(CGSize oldSize)
		{
			base.ResizeWithOldSuperviewSize(oldSize);
			Resize?.Invoke(this,EventArgs.Empty);
		}


		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				CGRect rect = Bounds;

				if (MLayerBackgroundImage != null)
				{
					var imgSize = MLayerBackgroundImage.Size;
					MLayerBackgroundImage.DrawInRect(rect, new CGRect(0, 0, imgSize.Width, imgSize.Height), NSCompositingOperation.SourceOver, 1);
				}
				else
				{
					NSBezierPath path = null;

					BackgroundColor.Set();

					if (CornerRadius != 0 || DrawOuterBorder)
					{
						path = new NSBezierPath();
						path.AppendPathWithRoundedRect(rect, CornerRadius, CornerRadius);
						// The clip stays in effect for the rest of this DrawRect. The fill, side
						// lines and text that follow are all cut to the rounded shape.
						path.AddClip();
						path.Fill();
					}
					// This fills the whole bounds, but with a rounded clip active the corners
					// outside the path stay unpainted.
					NSGraphics.RectFill(rect);

					if (DrawOuterBorder )
					{
						if (OuterBorderColor == null)
							OuterBorderColor = ThemeColor.LineColor;
						if (OuterBorderLineWidth == 0)
							OuterBorderLineWidth = 2;
						OuterBorderColor.SetStroke();
						path.LineWidth = OuterBorderLineWidth;
						// The stroke is centred on the clipped path edge, so only its inner half
						// shows. A width of 2 leaves about 1 point visible.
						path.Stroke();
					}

					if (path != null)
						path.Dispose();

					if (DrawLineBorder > 0)
					{


						LineColor.Set();

						CGPoint start = CGPoint.Empty;
						CGPoint end = CGPoint.Empty;
						if (DrawLineBorder.Contains(DrawLineBorder_Enum.Top))
						{
							// The top edge is at y = Height because the view draws in unflipped
							// coordinates, with the origin at the bottom-left.
							start = new CGPoint(0.0f, rect.Height);
							end = new CGPoint(rect.Width, rect.Height);
							NSBezierPath.StrokeLine(start, end);
						}

						if (DrawLineBorder.Contains(DrawLineBorder_Enum.Right))
						{
							start = new CGPoint(rect.Width, 0.0f);
							end = new CGPoint(rect.Width, rect.Height);
							NSBezierPath.StrokeLine(start, end);
						}

						if (DrawLineBorder.Contains(DrawLineBorder_Enum.Left))
						{
							start = new CGPoint(0f, 0f);
							end = new CGPoint(0.0f, rect.Height);
							NSBezierPath.StrokeLine(start, end);
						}

						if (DrawLineBorder.Contains(DrawLineBorder_Enum.Bottom))
						{
							start = new CGPoint(0f, 0f);
							end = new CGPoint(rect.Width, 0.0f);
							NSBezierPath.StrokeLine(start, end);
						}

					}

					if (Text.IsNotEmpty())
					{
						if (TextColor == null)
							TextColor = ThemeColor.BlackTextColor;
						if (TextFont == null)
							TextFont = ThemeFont.SystemFontSmall;

						if (_textAttr == null)
						{
							_textAttr = getTextAttrible(TextColor, TextFont, false);
						}

						NSString drawStr = new NSString(Text);

						var size = drawStr.StringSize(_textAttr);

						// Centres the measured text. For bounds of 100×30 and text of 40×14, the
						// point is (30, 8) before ToInt.
						CGPoint pt = new CGPoint((Bounds.Width - size.Width) / 2, (Bounds.Height - size.Height) / 2).ToInt();
						drawStr.DrawString(pt, _textAttr);

						if (TextIcon != null)
						{
							var imgSize = TextIcon.Size;
							// The icon ends 6 points left of the text start and is centred
							// vertically on its own. With pt.X = 30 and an icon 16 wide, it starts
							// at x = 8.
							var target = new CGRect(pt.X - imgSize.Width - 6, (Bounds.Height - imgSize.Height) / 2, imgSize.Width, imgSize.Height).ToInt();
							var source = new CGRect(CGPoint.Empty, imgSize);
							TextIcon.DrawInRect(target, source, NSCompositingOperation.SourceOver, 1);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
