using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// Content view of a popover that paints the popover's background colour.
    /// </summary>
    [Register("tbPopoverView")]
    public class tbPopoverView : NSView
    {
        public NSColor BackgroundColor { get; set; }

        public tbPopoverView(IntPtr handle) : base(handle)
        {
        }

        public tbPopoverView(CGRect frame, NSColor backgroundColor) : base(frame)
        {
            BackgroundColor = backgroundColor;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            if (BackgroundColor != null)
            {
                BackgroundColor.Set();
                NSGraphics.RectFill(Bounds);
            }
        }
    }
}
