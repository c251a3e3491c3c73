/*
 * A view controller that loads the DeviceMenuItemView nib and fills its label and icon from plain
 * properties. Callers set DeviceName, Image, AlternateImage and Status before the view loads,
 * because AwakeFromNib reads them once and later changes are not pushed to the outlets.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using quameVik.Android;

namespace GarroVik
{
    [Register("DeviceMenuItemViewController")]
    public class DeviceMenuItemViewController : NSViewController
    {
        NSCellStateValue _state = NSCellStateValue.Off;
        public NSImage Image { get; set; }
        public NSImage AlternateImage { get; set; }
        public string DeviceName { get; set; }
        public AirDeviceStatus Status { get; set; }
		/// <summary>
		/// Plain stored value; unlike DeviceMenuItemView.State, setting it raises no event.
		/// </summary>
		public NSCellStateValue State 
        {
            get { return _state; }
            set { _state = value; }
        }

        #region Constructors

        // Called when created from unmanaged code
        public DeviceMenuItemViewController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public DeviceMenuItemViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public DeviceMenuItemViewController()
            : base("DeviceMenuItemView", NSBundle.MainBundle)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {

        }

        #endregion

        //strongly typed view accessor
        public new DeviceMenuItemView View
        {
            // Casts the loaded view; throws InvalidCastException if the nib's view is not a
            // DeviceMenuItemView.
            get
            {
                return (DeviceMenuItemView)base.View;
            }
        }

        [Outlet]
        NSImageView imgDevice { get; set; }

        [Outlet]
        NSTextField lblDeviceName { get; set; }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initControls();
        }
        private void initControls()
        {
            // The pool drains autoreleased objects created while setting the outlets.
            using (new NSAutoreleasePool())
            {
                lblDeviceName.StringValue = DeviceName;
                // Default and OFFLINE show AlternateImage, while LAN and WAN show Image; any other
                // value leaves the nib's image unchanged.
                switch (this.Status)
                {
                    case AirDeviceStatus.Default:
                    case AirDeviceStatus.OFFLINE:
                        imgDevice.Image = this.AlternateImage;
                        break;
                    case AirDeviceStatus.LAN:
                    case AirDeviceStatus.WAN:
                        imgDevice.Image = this.Image;
                        break;
                }
            }
        }

        /// <summary>
        /// Disposes each outlet that is set and clears the reference.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (imgDevice != null)
            {
                imgDevice.Dispose();
                imgDevice = null;
            }

            if (lblDeviceName != null)
            {
                lblDeviceName.Dispose();
                lblDeviceName = null;
            }
        }
    }
}
