using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("UnbindDevice")]
    public class UnbindDevice : tbNSWindow
    {
        public UnbindDevice()
        {
        }

        public UnbindDevice(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public UnbindDevice(NSCoder coder) : base(coder)
        {
        }
    }
}
