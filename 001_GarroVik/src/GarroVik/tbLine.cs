using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbLine")]
    public class tbLine : NSView
    {
        public tbLine()
        {
        }

        public tbLine(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbLine(NSCoder coder) : base(coder)
        {
        }
    }
}
