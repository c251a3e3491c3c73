/*
 * Logs this view's frame when its superview resizes it, and raises ResizeDialView once AppKit has
 * resized its subviews, so listeners can redo their own layout.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("DialView")]
    public class DialView : NSView
    {
        /// <summary>
        /// Raised with empty arguments from ResizeSubviewsWithOldSize; it is null until something
        /// subscribes.
        /// </summary>
        public event EventHandler ResizeDialView;

        #region Constructors

        // Called when created from unmanaged code
        public DialView(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public DialView(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Shared initialization code
        void Initialize()
        {
        }
        #endregion

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            Console.WriteLine("1.ResizeWithOldSuperviewSize->{0}", this.Frame);
            base.ResizeWithOldSuperviewSize(oldSize);
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);

            // Raised after the base call so handlers see subviews already laid out for the new
            // size.
            ResizeDialView?.Invoke(this, EventArgs.Empty);
        }
    }
}
