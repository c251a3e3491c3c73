using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("MenubarPanel")]
    public class MenubarPanel : NSPanel
    {
        public MenubarPanel()
        {
        }

        public MenubarPanel(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MenubarPanel(NSCoder coder) : base(coder)
        {
        }
    }
}
