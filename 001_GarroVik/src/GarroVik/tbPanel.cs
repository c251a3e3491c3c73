using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A floating tool panel that can take the key focus even when it is non-activating, so its
    /// controls answer the keyboard.
    /// </summary>
    [Register("tbPanel")]
    public class tbPanel : NSPanel
    {
        public tbPanel(IntPtr handle) : base(handle)
        {
        }

        public tbPanel(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
            : base(contentRect, aStyle, bufferingType, deferCreation)
        {
        }

        public override bool CanBecomeKeyWindow
        {
            get { return true; }
        }
    }
}
