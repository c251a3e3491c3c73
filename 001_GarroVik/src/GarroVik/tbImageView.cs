using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// An image view placed by the nibs (message, notification and update-guide pictures); it adds
    /// nothing to NSImageView.
    /// </summary>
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
