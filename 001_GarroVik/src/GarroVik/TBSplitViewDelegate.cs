/*
 * Split view delegate that takes divider limits from per-divider arrays, lets AllowsCollapse
 * (false by default) decide collapsing, and republishes DidResizeSubviews as the DidResize event.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using CoreAnimation;
namespace GarroVik
{
	public class TBSplitViewDelegate : NSSplitViewDelegate 
	{
		public bool AllowsCollapse { get; set;}
		public float[] MinWidths { get; set;}
		public float[] MaxWidths { get; set;}

		public TBSplitViewDelegate()
		{
			AllowsCollapse = false;
		}
		public override nfloat SetMinCoordinateOfSubview (NSSplitView splitView, nfloat proposedMinimumPosition, nint subviewDividerIndex)
		{
			// Index i limits divider i. A null array or a missing index keeps AppKit's proposed
			// coordinate, so MinWidths {260} constrains only divider 0.
			if (MinWidths == null || MinWidths.Length <= subviewDividerIndex) {
				return proposedMinimumPosition;
			}
			return MinWidths [subviewDividerIndex];
		}
		public override nfloat SetMaxCoordinateOfSubview (NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex)
		{
			if (MaxWidths == null || MaxWidths.Length <= subviewDividerIndex) {
				return proposedMaximumPosition;
			}
			return MaxWidths [subviewDividerIndex];
		}
		public override bool CanCollapse (NSSplitView splitView, NSView subview)
		{
			return AllowsCollapse;
		}
		public event EventHandler DidResize;
		public override void DidResizeSubviews (Foundation.NSNotification notification)
        {
            DidResize?.Invoke (this, EventArgs.Empty);
		}
		public override bool ShouldAdjustSize (NSSplitView splitView, NSView view)
		{
			// The first subview keeps its size when the split view resizes, and the others absorb
			// the change.
			return view != splitView.Subviews [0];
		}
	}
}
