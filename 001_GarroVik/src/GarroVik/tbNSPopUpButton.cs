/*
 * Raises WillOpenMenuEvent as the button's menu opens, passing the menu as sender; where
 * IsLessMacOS10x11 returns true, MouseDown also raises it.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("tbNSPopUpButton")]
    public class tbNSPopUpButton : NSPopUpButton
    {
        public EventHandler WillOpenMenuEvent;

        public tbNSPopUpButton() { }

        public tbNSPopUpButton(IntPtr handle) : base(handle) { }

        public override void WillOpenMenu(NSMenu menu, NSEvent theEvent)
        {
            Log.Debug("tbNSPopUpButton.WillOpenMenu");

            // Handlers receive the menu, not the button, as sender.
            WillOpenMenuEvent?.Invoke(menu, EventArgs.Empty);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (SeldeVia.Common.IsLessMacOS10x11())
            { 
                // Raised before base.MouseDown, which shows the menu, so handlers can change it
                // first.
                WillOpenMenuEvent?.Invoke(Menu, EventArgs.Empty);
            }
                
            Log.Debug("tbNSPopUpButton.MouseDown");

            base.MouseDown(theEvent);
        }
    }
}
