// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's keys and values of attributed strings, and
// the attributed string made from them.
using System;
using AppKit;
using Foundation;

namespace AppKit
{
	public static partial class NSStringAttributeKey
	{
		public static NSString Font { get { return new NSString ("NSFont"); } }
		public static NSString ForegroundColor { get { return new NSString ("NSColor"); } }
		public static NSString ParagraphStyle { get { return new NSString ("NSParagraphStyle"); } }
		public static NSString UnderlineStyle { get { return new NSString ("NSUnderline"); } }
		public static NSString StrokeWidth { get { return new NSString ("NSStrokeWidth"); } }
		public static NSString Link { get { return new NSString ("NSLink"); } }
		public static NSString Cursor { get { return new NSString ("NSCursor"); } }
	}

	public partial class NSShadow : NSObject
	{
		public NSShadow () { }
	}

	public enum NSUnderlineStyle : long
	{
		None = 0,
		Single = 1,
		Thick = 2,
		Double = 9,
	}

	public enum NSLigatureType : long
	{
		None,
		Default,
		All,
	}

	public enum NSTextLayoutOrientation : long
	{
		Horizontal,
		Vertical,
	}

	[Flags]
	public enum NSStringDrawingOptions : ulong
	{
		UsesLineFragmentOrigin = 1,
		UsesFontLeading = 2,
		DisableScreenFontSubstitution = 4,
		UsesDeviceMetrics = 8,
		OneShot = 16,
		TruncatesLastVisibleLine = 32,
	}
}

namespace Foundation
{
	public partial class NSAttributedString
	{
		// AppKit's attributes by name; those left at their default are not set.
		public NSAttributedString (string str, NSFont font = null, NSColor foregroundColor = null, NSColor backgroundColor = null,
			NSColor strokeColor = null, NSColor underlineColor = null, NSColor strikethroughColor = null,
			NSUnderlineStyle underlineStyle = NSUnderlineStyle.None, NSUnderlineStyle strikethroughStyle = NSUnderlineStyle.None,
			NSParagraphStyle paragraphStyle = null, float strokeWidth = 0, NSShadow shadow = null, NSUrl link = null,
			bool superscript = false, NSTextAttachment attachment = null, NSLigatureType ligature = NSLigatureType.Default,
			float baselineOffset = 0, float kerningAdjustment = 0, float obliqueness = 0, float expansion = 0,
			NSCursor cursor = null, string toolTip = null, int characterShape = 0, NSObject glyphInfo = null,
			NSArray writingDirection = null, bool markedClauseSegment = false,
			NSTextLayoutOrientation verticalGlyphForm = NSTextLayoutOrientation.Horizontal, NSObject textAlternatives = null,
			int spellingState = 0)
			: this (str, AppKitAttributes (font, foregroundColor, backgroundColor, underlineStyle, paragraphStyle, strokeWidth, link, attachment, cursor))
		{
		}

		static NSDictionary AppKitAttributes (NSFont font, NSColor foregroundColor, NSColor backgroundColor, NSUnderlineStyle underlineStyle,
			NSParagraphStyle paragraphStyle, float strokeWidth, NSUrl link, NSTextAttachment attachment, NSCursor cursor)
		{
			var attributes = new NSMutableDictionary ();
			if (font != null)
				attributes.Add (NSStringAttributeKey.Font, font);
			if (foregroundColor != null)
				attributes.Add (NSStringAttributeKey.ForegroundColor, foregroundColor);
			if (backgroundColor != null)
				attributes.Add (new NSString ("NSBackgroundColor"), backgroundColor);
			if (underlineStyle != NSUnderlineStyle.None)
				attributes.Add (NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt64 ((long)underlineStyle));
			if (paragraphStyle != null)
				attributes.Add (NSStringAttributeKey.ParagraphStyle, paragraphStyle);
			if (strokeWidth != 0)
				attributes.Add (NSStringAttributeKey.StrokeWidth, NSNumber.FromFloat (strokeWidth));
			if (link != null)
				attributes.Add (NSStringAttributeKey.Link, link);
			if (attachment != null)
				attributes.Add (AttachmentAttributeName, attachment);
			if (cursor != null)
				attributes.Add (NSStringAttributeKey.Cursor, cursor);
			return attributes;
		}
	}
}
