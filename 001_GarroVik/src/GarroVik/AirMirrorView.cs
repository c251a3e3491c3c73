/*
 * View that reports resizing through the Resize event. It passes true when its superview resizes
 * it, and false from its own subview layout pass, but only where SeldeVia.Common.IsLessMacOS10x08
 * returns true.
 */
using System;
using AppKit;
using CoreGraphics;
using System.Runtime.CompilerServices;
using Foundation;
namespace GarroVik
{
	[Register("AirMirrorView")]
	public partial class AirMirrorView : NSView
	{
        public EventHandler<bool> Resize;
        public AirMirrorView() { Initialize(); }

        public AirMirrorView(IntPtr handle) : base(handle) { Initialize(); }

        [Export("initWithCoder:")]
        public AirMirrorView(NSCoder coder) : base(coder) { Initialize(); }

        void Initialize()
        {}

        /// <summary>
        /// Neither override calls base, so AppKit's default autoresizing of this view and its
        /// subviews does not run; the Resize handler has to lay them out.
        /// </summary>
        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            if (Resize != null)
            {
                Resize(this, true);
            }
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            if (SeldeVia.Common.IsLessMacOS10x08())
            {
                if (Resize != null)
                {
                    Resize(this, false);
                }
            }

        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
