// Stand-in for Apple's frameworks (Xamarin.Mac): popovers. A popover keeps its settings and
// whether it is shown; it draws nothing.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSPopoverBehavior : long
	{
		ApplicationDefined = 0,
		Transient = 1,
		Semitransient = 2,
	}

	public partial class NSPopover : NSResponder
	{
		public NSPopover () { }
		public NSPopover (IntPtr handle) : base (handle) { }

		public virtual NSPopoverBehavior Behavior { get; set; }
		public virtual NSViewController ContentViewController { get; set; }
		public virtual bool Animates { get; set; } = true;
		public virtual NSAppearance Appearance { get; set; }
		public virtual bool Shown { get; private set; }

		// Nothing is drawn: showing only marks the popover shown.
		public virtual void Show (CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge) { Shown = true; }

		public virtual void Close () { Shown = false; }
	}
}
