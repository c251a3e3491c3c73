// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's pop-up buttons.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSPopUpButton : NSButton
	{
		public NSPopUpButton () { }
		public NSPopUpButton (CGRect frameRect) : base (frameRect) { }
		public NSPopUpButton (IntPtr handle) : base (handle) { }
		public NSPopUpButton (NSCoder coder) : base (coder) { }
		protected NSPopUpButton (NSObjectFlag t) : base (t) { }
	}
}
