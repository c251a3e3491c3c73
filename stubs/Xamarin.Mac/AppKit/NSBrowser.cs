// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's browsers.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSBrowser : NSControl
	{
		public NSBrowser () { }
		public NSBrowser (CGRect frameRect) : base (frameRect) { }
		public NSBrowser (IntPtr handle) : base (handle) { }
		public NSBrowser (NSCoder coder) : base (coder) { }
		protected NSBrowser (NSObjectFlag t) : base (t) { }
	}

	public partial class NSBrowserDelegate : NSObject
	{
		public NSBrowserDelegate () { }
		public NSBrowserDelegate (IntPtr handle) : base (handle) { }
		public NSBrowserDelegate (NSCoder coder) : base (coder) { }
		protected NSBrowserDelegate (NSObjectFlag t) : base (t) { }
	}

	public enum NSBrowserDropOperation : ulong
	{
		On,
		Above,
	}
}
