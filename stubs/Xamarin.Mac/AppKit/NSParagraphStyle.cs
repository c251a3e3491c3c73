// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's paragraph styles.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSParagraphStyle : NSObject
	{
		public NSParagraphStyle () { }
		public NSParagraphStyle (IntPtr handle) : base (handle) { }
		public NSParagraphStyle (NSCoder coder) : base (coder) { }
		protected NSParagraphStyle (NSObjectFlag t) : base (t) { }
	}

	public partial class NSMutableParagraphStyle : NSParagraphStyle
	{
		public NSMutableParagraphStyle () { }
		public NSMutableParagraphStyle (IntPtr handle) : base (handle) { }
		public NSMutableParagraphStyle (NSCoder coder) : base (coder) { }
		protected NSMutableParagraphStyle (NSObjectFlag t) : base (t) { }
	}

	public enum NSLineBreakMode : ulong
	{
		ByWordWrapping,
		CharWrapping,
		Clipping,
		TruncatingHead,
		TruncatingTail,
		TruncatingMiddle,
	}
}
