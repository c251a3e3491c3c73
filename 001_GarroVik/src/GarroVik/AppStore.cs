using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("AppStore")]
    public class AppStore : NSView
    {
        public AppStore()
        {
        }

        public AppStore(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AppStore(NSCoder coder) : base(coder)
        {
        }
    }
}
