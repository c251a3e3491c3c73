// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's fonts.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSFont : NSObject
	{
		public NSFont () { }
		public NSFont (IntPtr handle) : base (handle) { }
		public NSFont (NSCoder coder) : base (coder) { }
		protected NSFont (NSObjectFlag t) : base (t) { }
	}

	public static partial class NSFontWeight
	{
	}
}
