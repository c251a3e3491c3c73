using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("GuidTip")]
    public class GuidTip : WhiteView
    {
        public GuidTip()
        {
        }

        public GuidTip(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public GuidTip(NSCoder coder) : base(coder)
        {
        }
    }
}
