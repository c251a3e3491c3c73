using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("FileEdit")]
    public class FileEdit : tbNSWindow
    {
        public FileEdit()
        {
        }

        public FileEdit(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public FileEdit(NSCoder coder) : base(coder)
        {
        }
    }
}
