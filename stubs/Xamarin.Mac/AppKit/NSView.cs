// Stand-in for Apple's frameworks (Xamarin.Mac): the bases of AppKit's views, windows and their
// controllers. Other files of this folder add their members.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSView : NSResponder
	{
		public NSView () { }
		public NSView (CGRect frameRect) { Frame = frameRect; }
		public NSView (IntPtr handle) : base (handle) { }
		public NSView (NSCoder coder) : base (coder) { }
		protected NSView (NSObjectFlag t) : base (t) { }

		public virtual CGRect Frame { get; set; }
	}

	public partial class NSControl : NSView
	{
		public NSControl () { }
		public NSControl (CGRect frameRect) : base (frameRect) { }
		public NSControl (IntPtr handle) : base (handle) { }
		public NSControl (NSCoder coder) : base (coder) { }
		protected NSControl (NSObjectFlag t) : base (t) { }
	}

	public partial class NSWindow : NSResponder
	{
		public NSWindow () { }
		public NSWindow (IntPtr handle) : base (handle) { }
		public NSWindow (NSCoder coder) : base (coder) { }
		protected NSWindow (NSObjectFlag t) : base (t) { }
	}

	public partial class NSWindowController : NSResponder
	{
		public NSWindowController () { }
		public NSWindowController (IntPtr handle) : base (handle) { }
		public NSWindowController (NSCoder coder) : base (coder) { }
		protected NSWindowController (NSObjectFlag t) : base (t) { }
	}

	public partial class NSViewController : NSResponder
	{
		public NSViewController () { }
		public NSViewController (IntPtr handle) : base (handle) { }
		public NSViewController (NSCoder coder) : base (coder) { }
		protected NSViewController (NSObjectFlag t) : base (t) { }
	}
}
