using System;
using AppKit;
using Foundation;

namespace GarroVik
{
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
