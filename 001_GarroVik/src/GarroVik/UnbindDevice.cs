using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The window of the "UnbindDevice" nib that UnbindDeviceController casts base.Window to.
    /// </summary>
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
