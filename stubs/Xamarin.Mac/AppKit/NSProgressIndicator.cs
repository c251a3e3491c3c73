// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's progress indicators. They keep their value;
// animation does nothing.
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

		public virtual double DoubleValue { get; set; }
		public virtual double MinValue { get; set; }
		public virtual double MaxValue { get; set; } = 100;

		public virtual void StartAnimation (NSObject sender) { }
		public virtual void StopAnimation (NSObject sender) { }
	}
}
