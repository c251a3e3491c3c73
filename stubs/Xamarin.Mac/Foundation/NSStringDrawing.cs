// Stand-in for Apple's frameworks (Xamarin.Mac): drawing and measuring strings. Drawing does
// nothing; a string measures about 0.6 of the font size a character (a full size for a wide
// character) and 1.2 of it a line. The font size is the PointSize of the NSFont attribute, else 13.
using System;
using System.Linq;
using CoreGraphics;

namespace Foundation
{
	public partial class NSString
	{
		public CGSize StringSize (NSDictionary attributes) { return TextMetrics.Measure (value, attributes); }

		public void DrawString (CGPoint point, NSDictionary attributes) { }
		public void DrawString (CGRect rect, NSDictionary attributes) { }
		public void DrawString (CGRect rect, AppKit.NSStringDrawingOptions options, NSDictionary attributes) { }
		public void DrawAtPoint (CGPoint point, NSDictionary attributes) { }
		public void DrawInRect (CGRect rect, NSDictionary attributes) { }
	}

	static class TextMetrics
	{
		public static double FontSize (NSDictionary attributes)
		{
			var font = attributes == null ? null : attributes.ObjectForKey (NSAttributedString.FontAttributeName) as AppKit.NSFont;
			return font == null ? 13.0 : (double)font.PointSize;
		}

		public static CGSize Measure (string text, NSDictionary attributes)
		{
			var size = FontSize (attributes);
			var lines = (text ?? string.Empty).Split ('\n');
			var width = lines.Max (l => l.Sum (c => c < 0x1100 ? 0.6 : 1.0)) * size;
			return new CGSize (Math.Ceiling (width), Math.Ceiling (lines.Length * size * 1.2));
		}
	}
}
