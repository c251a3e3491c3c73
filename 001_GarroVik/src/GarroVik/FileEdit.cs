using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The window of the "FileEdit" nib that FileEditController casts base.Window to.
    /// </summary>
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
