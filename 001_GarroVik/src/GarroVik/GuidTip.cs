using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The root view of the "GuidTip" nib that GuidTipController shows: a WhiteView, so the
    /// controller paints its background colour and corners.
    /// </summary>
    [Register("GuidTip")]
    public class GuidTip : WhiteView
    {
        public GuidTip()
        {
        }

        public GuidTip(IntPtr handle) : base(handle)
        {
        }
    }
}
