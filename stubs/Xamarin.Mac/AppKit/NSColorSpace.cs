// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's colour spaces.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSColorSpace : NSObject
	{
		public NSColorSpace () { }
		public NSColorSpace (IntPtr handle) : base (handle) { }
		public NSColorSpace (NSCoder coder) : base (coder) { }
		protected NSColorSpace (NSObjectFlag t) : base (t) { }
	}
}
