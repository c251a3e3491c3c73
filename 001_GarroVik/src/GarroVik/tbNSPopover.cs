using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbNSPopover")]
    public class tbNSPopover : NSPopover
    {
        public tbNSPopover()
        {
        }

        public tbNSPopover(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbNSPopover(NSCoder coder) : base(coder)
        {
        }
    }
}
