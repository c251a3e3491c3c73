/*
 * Relays AppKit's subview layout pass to outside code: after the base class lays out its subviews,
 * the view invokes the ResizeSubviews handler so a controller can reposition its content. Both
 * constructors run Initialize, which is currently empty.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("AirMirrorHeadController")]
    public partial class AirMirrorHeadController : NSView
    {
        /// <summary>
        /// This is a public delegate field, not an event, so any holder can replace or invoke it
        /// directly.
        /// </summary>
        public EventHandler ResizeSubviews;
        #region Constructors

        // Called when created from unmanaged code
        public AirMirrorHeadController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirMirrorHeadController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            base.ResizeWithOldSuperviewSize(oldSize);
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);
            // Invoked after the base call so handlers read the updated frames; the null check
            // skips the call when nothing is attached.
            ResizeSubviews?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
