using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The window of the "PersonImage" nib that PersonImageController casts base.Window to.
    /// </summary>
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
