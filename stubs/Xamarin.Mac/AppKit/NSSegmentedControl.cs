// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's segmented controls.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSSegmentedControl : NSControl
	{
		public NSSegmentedControl () { }
		public NSSegmentedControl (CGRect frameRect) : base (frameRect) { }
		public NSSegmentedControl (IntPtr handle) : base (handle) { }
		public NSSegmentedControl (NSCoder coder) : base (coder) { }
		protected NSSegmentedControl (NSObjectFlag t) : base (t) { }
	}
}
