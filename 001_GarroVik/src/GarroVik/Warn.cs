using System;
using AppKit;
using Foundation;

namespace GarroVik
{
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
