using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbImageView")]
    public class tbImageView : NSImageView
    {
        public tbImageView()
        {
        }

        public tbImageView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbImageView(NSCoder coder) : base(coder)
        {
        }
    }
}
