/*
 * Image view that raises OnDragFile, with the dragging info as sender, each time a drag enters it,
 * then returns the base drag result.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
    [Register("TBBackgroundImageView")]
    public class TBBackgroundImageView : NSImageView
    {
        public EventHandler OnDragFile;

        public TBBackgroundImageView()
        {

        }

        public TBBackgroundImageView(IntPtr handle) : base(handle)
        {

        }

        public override NSDragOperation DraggingEntered (NSDraggingInfo sender)
        {
            if (OnDragFile != null)
            {
                OnDragFile(sender, EventArgs.Empty);
            }

            return base.DraggingEntered(sender);
        }
    }
}
