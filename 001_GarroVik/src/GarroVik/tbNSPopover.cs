using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A popover with the light (Aqua) look that the app's windows use (see tbNSWindow).
    /// </summary>
    [Register("tbNSPopover")]
    public class tbNSPopover : NSPopover
    {
        public tbNSPopover()
        {
            Initialize();
        }

        public tbNSPopover(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        void Initialize()
        {
            Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
        }
    }
}
