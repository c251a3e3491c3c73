using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A context menu built for one control (a table, outline, browser or browser cell), which it
    /// keeps as Owner.
    /// </summary>
    [Register("tbNSMenu")]
    public class tbNSMenu : NSMenu
    {
        public tbNSMenu(IntPtr handle) : base(handle)
        {
        }

        public tbNSMenu(NSObject owner) : base("")
        {
            Owner = owner;
        }

        public NSObject Owner { get; private set; }
    }
}
