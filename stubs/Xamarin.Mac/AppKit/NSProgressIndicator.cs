// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's progress indicators.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSProgressIndicator : NSView
	{
		public NSProgressIndicator () { }
		public NSProgressIndicator (CGRect frameRect) : base (frameRect) { }
		public NSProgressIndicator (IntPtr handle) : base (handle) { }
		public NSProgressIndicator (NSCoder coder) : base (coder) { }
		protected NSProgressIndicator (NSObjectFlag t) : base (t) { }
	}
}
