using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The panel of the "MenubarPanel" nib that MenubarPanelController opens under the status item.
    /// </summary>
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
