using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbScrollView")]
    public class tbScrollView : NSScrollView
    {
        public tbScrollView()
        {
        }

        public tbScrollView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbScrollView(NSCoder coder) : base(coder)
        {
        }
    }
}
