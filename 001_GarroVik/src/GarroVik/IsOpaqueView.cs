/*
 * Plain view that reports itself opaque to AppKit, telling it the view covers its whole bounds; it
 * does no drawing of its own.
 */
using System;

using Foundation;
using AppKit;
using CoreAnimation;

namespace GarroVik
{
    [Register ("IsOpaqueView")]
    public class IsOpaqueView : NSView
    {
        public IsOpaqueView()
        {
        }

        public IsOpaqueView(IntPtr handle) : base(handle)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        public override bool IsOpaque {
            get {
                return true;
            }
        }
    }
}
