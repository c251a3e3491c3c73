/*
 * Button that holds an integer ActionCode for handlers to read; it adds no behaviour of its own.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    [Register("tbActionCodeButton")]
    public class tbActionCodeButton : NSButton
    {
        public int ActionCode { get; set; }
        public tbActionCodeButton(IntPtr handle) : base(handle)
        {
            
        }

        public tbActionCodeButton()
        {
        }
    }
}
