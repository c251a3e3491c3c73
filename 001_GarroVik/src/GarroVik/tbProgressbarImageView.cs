using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbProgressbarImageView")]
    public class tbProgressbarImageView : NSImageView
    {
        public tbProgressbarImageView()
        {
        }

        public tbProgressbarImageView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbProgressbarImageView(NSCoder coder) : base(coder)
        {
        }
    }
}
