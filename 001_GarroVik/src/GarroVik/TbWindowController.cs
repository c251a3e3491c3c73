/*
 * A window controller with handle and nib-decoding constructors, a settable Identifier string and
 * an empty ReLocation method.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class tbWindowController : NSWindowController
    {
        public tbWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbWindowController(NSCoder coder) : base(coder)
        {
        }

        public String Identifier
        {
            get;
            set;
        }

        public void ReLocation()
        {
        }
    }
}
