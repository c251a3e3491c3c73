// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's screens.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSScreen : NSObject
	{
		public NSScreen () { }
		public NSScreen (IntPtr handle) : base (handle) { }
		public NSScreen (NSCoder coder) : base (coder) { }
		protected NSScreen (NSObjectFlag t) : base (t) { }
	}
}
