// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's sliders. The value is the control's.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSSlider : NSControl
	{
		public NSSlider () { }
		public NSSlider (CGRect frameRect) : base (frameRect) { }
		public NSSlider (IntPtr handle) : base (handle) { }
		public NSSlider (NSCoder coder) : base (coder) { }
		protected NSSlider (NSObjectFlag t) : base (t) { }

		public virtual double MinValue { get; set; }
		public virtual double MaxValue { get; set; } = 1;
	}
}
