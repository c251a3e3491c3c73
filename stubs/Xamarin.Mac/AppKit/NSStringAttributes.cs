// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's keys and values of attributed strings.
using System;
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
