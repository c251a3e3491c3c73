using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbIView")]
    public class tbIView : NSView
    {
        public tbIView()
        {
        }

        public tbIView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbIView(NSCoder coder) : base(coder)
        {
        }
    }
}
