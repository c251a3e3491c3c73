// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's scroll views, clip views and scrollers.
// They keep what is set; nothing scrolls.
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

		NSClipView contentView;

		public virtual NSClipView ContentView {
			get {
				if (contentView == null)
					contentView = new NSClipView ();
				return contentView;
			}
			set { contentView = value; }
		}

		public virtual NSView DocumentView {
			get { return ContentView.DocumentView; }
			set { ContentView.DocumentView = value; }
		}

		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; } = true;
		public virtual NSBorderType BorderType { get; set; }
		public virtual bool HasVerticalScroller { get; set; }
		public virtual bool HasHorizontalScroller { get; set; }
		public virtual bool AutohidesScrollers { get; set; }
		public virtual NSScroller VerticalScroller { get; set; } = new NSScroller ();
	}

	public partial class NSClipView : NSView
	{
		public NSClipView () { }
		public NSClipView (CGRect frameRect) : base (frameRect) { }
		public NSClipView (IntPtr handle) : base (handle) { }
		public NSClipView (NSCoder coder) : base (coder) { }
		protected NSClipView (NSObjectFlag t) : base (t) { }

		public virtual NSView DocumentView { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual bool DrawsBackground { get; set; } = true;

		public virtual CGRect DocumentRect {
			get { return DocumentView == null ? CGRect.Empty : DocumentView.Frame; }
		}

		public virtual CGRect DocumentVisibleRect ()
		{
			return Bounds;
		}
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
