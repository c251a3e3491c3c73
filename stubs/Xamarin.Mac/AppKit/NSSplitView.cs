// Stand-in for Apple's frameworks (Xamarin.Mac): split views. A split view lays nothing out: it
// keeps its delegate and the positions its dividers were set to.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSSplitView : NSView
	{
		readonly Dictionary<nint, nfloat> dividers = new Dictionary<nint, nfloat> ();

		public NSSplitView () { }
		public NSSplitView (CGRect frameRect) : base (frameRect) { }
		public NSSplitView (IntPtr handle) : base (handle) { }
		public NSSplitView (NSCoder coder) : base (coder) { }
		protected NSSplitView (NSObjectFlag t) : base (t) { }

		public virtual NSSplitViewDelegate Delegate { get; set; }
		public virtual NSColor DividerColor { get { return null; } }

		public virtual void SetPositionOfDivider (nfloat position, nint dividerIndex) { dividers [dividerIndex] = position; }
	}

	public partial class NSSplitViewDelegate : NSObject
	{
		public virtual nfloat SetMinCoordinateOfSubview (NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex) { return proposedMinimumPosition; }
		public virtual nfloat SetMaxCoordinateOfSubview (NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex) { return proposedMaximumPosition; }
		public virtual bool CanCollapse (NSSplitView splitView, NSView subview) { return false; }
		public virtual bool ShouldAdjustSize (NSSplitView splitView, NSView view) { return true; }
		public virtual void DidResizeSubviews (NSNotification notification) { }
	}
}
