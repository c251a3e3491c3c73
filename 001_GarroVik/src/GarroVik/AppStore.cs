using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The root view of the "AppStore" nib that GameController casts View to.
    /// </summary>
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
