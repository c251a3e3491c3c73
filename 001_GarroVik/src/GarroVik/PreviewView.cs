/*
 * Turns AppKit's ResizeWithOldSuperviewSize callback into a plain Resize event, so a controller
 * can lay out its content again whenever the superview changes size. Resize starts as an empty
 * delegate, so raising it with no subscriber does nothing.
 */
using System;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    #region PreviewView
    [Register("PreviewView")]
    public class PreviewView : NSView
    {

        public EventHandler Resize = (a, b) => { };

        #region Constructors
        public PreviewView() { Initialize(); }
        public PreviewView(IntPtr handle) : base(handle) { Initialize(); }

        [Export("initWithCoder:")]
        public PreviewView(NSCoder coder) : base(coder) { Initialize(); }

        void Initialize()
        { }
        #endregion

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            if (Resize != null)
            {
                Resize(this, EventArgs.Empty);
            }
        }
    }
    #endregion
}
