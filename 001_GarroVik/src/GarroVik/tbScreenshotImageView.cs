using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbScreenshotImageView")]
    public class tbScreenshotImageView : NSImageView
    {
        public tbScreenshotImageView()
        {
        }

        public tbScreenshotImageView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbScreenshotImageView(NSCoder coder) : base(coder)
        {
        }
    }
}
