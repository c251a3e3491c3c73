using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A menu item that carries a string key beside its tag. The handler given to the constructor
    /// runs on a click with the item as sender, and reads MenuKey to tell the items apart.
    /// </summary>
    [Register("tbNSMenuItem")]
    public class tbNSMenuItem : NSMenuItem
    {
        public tbNSMenuItem()
        {
        }

        public tbNSMenuItem(IntPtr handle) : base(handle)
        {
        }

        public tbNSMenuItem(string title, EventHandler handler, int tag, string menuKey)
            : this(title, handler, tag, menuKey, NSCellStateValue.Off)
        {
        }

        public tbNSMenuItem(string title, EventHandler handler, int tag, string menuKey, NSCellStateValue state)
            : base(title, "", handler)
        {
            Tag = tag;
            MenuKey = menuKey;
            State = state;
        }

        /// <summary>
        /// An item showing only a picture, such as the first item of a pull-down button.
        /// </summary>
        public tbNSMenuItem(NSImage image, string menuKey) : base("")
        {
            Image = image;
            MenuKey = menuKey;
        }

        public string MenuKey { get; set; }
    }
}
