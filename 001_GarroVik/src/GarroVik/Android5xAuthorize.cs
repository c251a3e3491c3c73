using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The window of the "Android5xAuthorize" nib that Android5xAuthorizeController casts
    /// base.Window to.
    /// </summary>
    [Register("Android5xAuthorize")]
    public class Android5xAuthorize : tbNSWindow
    {
        public Android5xAuthorize()
        {
        }

        public Android5xAuthorize(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public Android5xAuthorize(NSCoder coder) : base(coder)
        {
        }
    }
}
