// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's scroll views.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSScrollView : NSView
	{
		public NSScrollView () { }
		public NSScrollView (CGRect frameRect) : base (frameRect) { }
		public NSScrollView (IntPtr handle) : base (handle) { }
		public NSScrollView (NSCoder coder) : base (coder) { }
		protected NSScrollView (NSObjectFlag t) : base (t) { }
	}

	public partial class NSClipView : NSView
	{
		public NSClipView () { }
		public NSClipView (CGRect frameRect) : base (frameRect) { }
		public NSClipView (IntPtr handle) : base (handle) { }
		public NSClipView (NSCoder coder) : base (coder) { }
		protected NSClipView (NSObjectFlag t) : base (t) { }
	}

	public partial class NSScroller : NSControl
	{
		public NSScroller () { }
		public NSScroller (CGRect frameRect) : base (frameRect) { }
		public NSScroller (IntPtr handle) : base (handle) { }
		public NSScroller (NSCoder coder) : base (coder) { }
		protected NSScroller (NSObjectFlag t) : base (t) { }
	}

	public enum NSBorderType : ulong
	{
		NoBorder,
		LineBorder,
		BezelBorder,
		GrooveBorder,
	}
}
