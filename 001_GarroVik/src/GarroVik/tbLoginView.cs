using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The title area of a sign-in style window: the window buttons of tbStandWindowButtonView,
    /// and which of its edges get the rounded corners.
    /// </summary>
    [Register("tbLoginView")]
    public class tbLoginView : tbStandWindowButtonView
    {
        public DrawLineBorder_Enum DrawCorner { get; set; }

        public tbLoginView()
        {
        }

        public tbLoginView(IntPtr handle) : base(handle)
        {
        }
    }
}
