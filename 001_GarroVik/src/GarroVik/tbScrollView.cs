using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A scroll view placed by the nibs (device lists); it adds nothing to NSScrollView.
    /// </summary>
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
