/*
 * Window class registered with the Objective-C runtime as Alert, created through its handle or
 * coder constructor, both passing straight to tbNSWindow.
 */
using System;
using Foundation;

namespace GarroVik
{
    [Register("Alert")]
    public class Alert : tbNSWindow
    {
        public Alert(IntPtr handle) : base(handle)
        {

        }

        [Export("initWithCoder:")]
        public Alert(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib(); // critical to enable IU outlets;
        }

    }
}
