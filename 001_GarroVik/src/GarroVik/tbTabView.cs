using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbTabView")]
    public class tbTabView : NSView
    {
        public tbTabView()
        {
        }

        public tbTabView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbTabView(NSCoder coder) : base(coder)
        {
        }
    }
}
