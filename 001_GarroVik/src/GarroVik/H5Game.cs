/*
 * An AppKit view built only from a native handle or a nib decoder; both constructors call an empty
 * Initialize hook.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public partial class H5Game : NSView
    {
        public H5Game(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public H5Game(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
