using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("PersonImage")]
    public class PersonImage : tbNSWindow
    {
        public PersonImage()
        {
        }

        public PersonImage(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public PersonImage(NSCoder coder) : base(coder)
        {
        }
    }
}
