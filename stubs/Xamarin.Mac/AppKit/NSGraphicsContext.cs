// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's graphics contexts.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSGraphicsContext : NSObject
	{
		public NSGraphicsContext () { }
		public NSGraphicsContext (IntPtr handle) : base (handle) { }
		public NSGraphicsContext (NSCoder coder) : base (coder) { }
		protected NSGraphicsContext (NSObjectFlag t) : base (t) { }
	}

	public enum NSImageInterpolation : ulong
	{
		Default,
		None,
		Low,
		High,
		Medium,
	}
}
