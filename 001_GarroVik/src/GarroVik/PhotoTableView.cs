/*
 * Table view that declines keyboard focus: both first-responder overrides return false, so it does
 * not take first responder status.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
    [Register("PhotoTableView")]
    public class PhotoTableView : NSTableView
    {
        public PhotoTableView()
        {
        }

        public PhotoTableView(IntPtr handle) : base(handle)
        {        
        }

        public override bool BecomeFirstResponder()
        {
            return false;
        }

        public override bool AcceptsFirstResponder()
        {
            return false;
        }
    }
}
