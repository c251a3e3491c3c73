using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The "bind a device" guide that the screens open through AppDelegate.ShowBindDeviceGuid
    /// when the account has no phone.
    /// </summary>
    public partial class BindDeviceController : NSWindowController
    {
        #region Constructors

        public BindDeviceController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public BindDeviceController(NSCoder coder) : base(coder)
        {
        }

        public BindDeviceController() : base("BindDevice")
        {
        }

        #endregion

        //strongly typed window accessor
        public new BindDevice Window
        {
            get
            {
                return (BindDevice)base.Window;
            }
        }
    }
}
