/*
 * Shows a transparent, status-level notice window from the Warn nib that reports the
 * do-not-disturb state. AwakeFromNib styles the window once when the nib loads, SetDisturbState
 * swaps the icon and text for the given state, and Display places the window on a screen and
 * brings it to the front.
 */
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using AppKit;

using SeldeVia;
using WebKit;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    [Register("WarnController")]
    public class WarnController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public WarnController(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public WarnController(NSCoder coder) : base(coder)
        {
        }
        // Call to load from the XIB/NIB file
        public WarnController() : base("Warn")
        {}
        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Window.InitialFirstResponder = Window.ContentView;
            Window.BackgroundColor = NSColor.Clear;
            Window.IsOpaque = false;
            Window.BecomesKeyOnlyIfNeeded = true;
            // Status level keeps the notice above normal application windows.
            Window.Level = NSWindowLevel.Status;

            Window.UseAquaAppearnce();
        }

        public void Display(NSScreen screen)
        {
            // Centers the window horizontally and puts its bottom edge 100 points above the
            // screen's bottom, keeping the nib's size; a null screen means the main screen.
            // Example: a 1440x900 screen at the origin and a 300x80 window give an origin of
            // (570,100).
            CGRect frame = Window.Frame;
            CGRect screenFrame = (screen ?? NSScreen.MainScreen).Frame;
            Window.SetFrame(new CGRect(screenFrame.Left + (screenFrame.Width - frame.Width) / 2, screenFrame.Y + 100, frame.Width, frame.Height).ToInt(), true);
            Window.MakeKeyAndOrderFront(null);
        }
        public new Warn Window
        {
            get { return (Warn)base.Window; }
        }

        /// <summary>
        /// 设置打扰状态
        /// </summary>
        public bool SetDisturbState
        {
            set
            {
                // Write-only; true shows the notification-on icon with the disable tip, and false
                // shows the off icon with the enable tip.
                if (Window == null)
                    return;
                if (value)
                {
                    imgTip.Image = NSImage_Extension.LocalImage("ic_notification_on");
                    lblTip.StringValue = LocalizationExtensions.LocalString("Menubar_Disable_Disturb_Tip");
                }
                else
                {
                    imgTip.Image = NSImage_Extension.LocalImage("ic_notification_off");
                    lblTip.StringValue = LocalizationExtensions.LocalString("Menubar_Enable_Disturb_Tip");
                }
            }
        }

        #region Outlets

        [Outlet]
        private NSImageView imgTip { get; set; }

        [Outlet]
        private NSTextField lblTip { get; set; }

        /// <summary>
        /// Disposes and nulls each connected outlet.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (imgTip != null)
            {
                imgTip.Dispose();
                imgTip = null;
            }
            if (lblTip != null)
            {
                lblTip.Dispose();
                lblTip = null;
            }
        }

        #endregion
    }
}
