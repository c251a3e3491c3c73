// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's paths.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSBezierPath : NSObject
	{
		public NSBezierPath () { }
		public NSBezierPath (IntPtr handle) : base (handle) { }
		public NSBezierPath (NSCoder coder) : base (coder) { }
		protected NSBezierPath (NSObjectFlag t) : base (t) { }
	}
}
