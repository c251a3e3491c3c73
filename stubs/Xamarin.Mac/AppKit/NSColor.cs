// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's colours.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSColor : NSObject
	{
		public NSColor () { }
		public NSColor (IntPtr handle) : base (handle) { }
		public NSColor (NSCoder coder) : base (coder) { }
		protected NSColor (NSObjectFlag t) : base (t) { }
	}
}
