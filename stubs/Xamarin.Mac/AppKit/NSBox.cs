// Stand-in for Apple's frameworks (Xamarin.Mac): boxes, plain views here.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSBox : NSView
	{
		public NSBox () { }
		public NSBox (CGRect frameRect) : base (frameRect) { }
		public NSBox (IntPtr handle) : base (handle) { }
		public NSBox (NSCoder coder) : base (coder) { }
		protected NSBox (NSObjectFlag t) : base (t) { }
	}
}
