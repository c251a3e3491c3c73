using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The window of the "File4x4PromptWindow" nib that File4x4PromptWindowController casts
    /// base.Window to.
    /// </summary>
    [Register("File4x4PromptWindow")]
    public class File4x4PromptWindow : tbNSWindow
    {
        public File4x4PromptWindow()
        {
        }

        public File4x4PromptWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public File4x4PromptWindow(NSCoder coder) : base(coder)
        {
        }
    }
}
