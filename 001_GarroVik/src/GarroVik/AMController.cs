/*
 * An AppKit view registered with the Objective-C runtime under this class name; both native
 * construction paths run Initialize, which is empty.
 */
using AppKit;
using Foundation;
using System;

namespace GarroVik
{
    [Register("AMController")]
    public class AMController : NSView
    {
        public AMController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public AMController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
