using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The panel of the "Warn" nib that WarnController shows near the bottom of the screen.
    /// </summary>
    [Register("Warn")]
    public class Warn : NSPanel
    {
        public Warn()
        {
        }

        public Warn(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public Warn(NSCoder coder) : base(coder)
        {
        }
    }
}
