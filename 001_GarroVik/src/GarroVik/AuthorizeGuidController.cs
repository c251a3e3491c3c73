/*
 * Runs a window that walks the user through authorizing a device and lets them stop the dialog
 * from showing again. The step texts and images are chosen by the device's version checks. Each
 * constructor takes the shared AirSocket and subscribes to its CallBack. AwakeFromNib then styles
 * the window, fills in the texts, loads the images and wires the button actions, in that order.
 * Socket events are moved to the main thread before the title is updated for a renamed device. The
 * checkbox reads and writes AlwayShowAuthorizeDialog on the shared AirConfig.
 */
using System;
using System.Linq;
using System.Text;
using AppKit;
using Foundation;

namespace GarroVik
{
    [Register("AuthorizeGuidController")]
    public class AuthorizeGuidController : NSWindowController
    {
        /// <summary>
        /// Device the guide is shown for. It is null when the controller is built from a handle or
        /// nib, which selects the 3x texts and images and leaves the title as the plain resource
        /// string.
        /// </summary>
        AirDevice _dev;
        /// <summary>
        /// Shared socket whose CallBack event this controller listens to for device renames.
        /// </summary>
        AirSocket _socket;

        [Outlet]
        NSButton btnClose { get; set; }

        [Outlet]
        NSButton chkShowDialog { get; set; }

        [Outlet]
        NSImageView imgBackgroup { get; set; }

        [Outlet]
        NSImageView imgDirect1 { get; set; }

        [Outlet]
        NSImageView imgDirect2 { get; set; }

        [Outlet]
        NSImageView imgGuid1 { get; set; }

        [Outlet]
        NSImageView imgGuid2 { get; set; }

        [Outlet]
        NSImageView imgGuid3 { get; set; }

        [Outlet]
        NSImageView imgWarn { get; set; }

        [Outlet]
        NSTextField lblDevicePrompt { get; set; }

        [Outlet]
        NSTextField lblGuidPrompt1 { get; set; }

        [Outlet]
        NSTextField lblGuidPrompt2 { get; set; }

        [Outlet]
        NSTextField lblGuidPrompt3 { get; set; }

        [Outlet]
        NSTextField lblPrompt { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        [Outlet]
        NSView viewTitleBack { get; set; }

        /// <summary>
        /// Disposes each outlet's native wrapper and clears the property, skipping outlets that
        /// were never connected. Because of the null checks, a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }
            if (chkShowDialog != null)
            {
                chkShowDialog.Dispose();
                chkShowDialog = null;
            }
            if (imgBackgroup != null)
            {
                imgBackgroup.Dispose();
                imgBackgroup = null;
            }
            if (imgDirect1 != null)
            {
                imgDirect1.Dispose();
                imgDirect1 = null;
            }
            if (imgDirect2 != null)
            {
                imgDirect2.Dispose();
                imgDirect2 = null;
            }
            if (imgGuid1 != null)
            {
                imgGuid1.Dispose();
                imgGuid1 = null;
            }
            if (imgGuid2 != null)
            {
                imgGuid2.Dispose();
                imgGuid2 = null;
            }
            if (imgGuid3 != null)
            {
                imgGuid3.Dispose();
                imgGuid3 = null;
            }
            if (imgWarn != null)
            {
                imgWarn.Dispose();
                imgWarn = null;
            }
            if (lblDevicePrompt != null)
            {
                lblDevicePrompt.Dispose();
                lblDevicePrompt = null;
            }
            if (lblGuidPrompt1 != null)
            {
                lblGuidPrompt1.Dispose();
                lblGuidPrompt1 = null;
            }
            if (lblGuidPrompt2 != null)
            {
                lblGuidPrompt2.Dispose();
                lblGuidPrompt2 = null;
            }
            if (lblGuidPrompt3 != null)
            {
                lblGuidPrompt3.Dispose();
                lblGuidPrompt3 = null;
            }
            if (lblPrompt != null)
            {
                lblPrompt.Dispose();
                lblPrompt = null;
            }
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (viewTitleBack != null)
            {
                viewTitleBack.Dispose();
                viewTitleBack = null;
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public AuthorizeGuidController(IntPtr handle) : base(handle)
        {
            // Every constructor sets the socket before calling Initialize, because Initialize
            // subscribes to it and would throw on a null field.
            _socket = AirSocket.Shares;
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AuthorizeGuidController(NSCoder coder) : base(coder)
        {
            _socket = AirSocket.Shares;
            Initialize();
        }

        /// <summary>
        /// Loads the window from the nib named AuthorizeGuid and keeps the device that decides
        /// which step texts and images are used.
        /// </summary>
        public AuthorizeGuidController(AirDevice dev)
               : base("AuthorizeGuid")
        {
            _socket = AirSocket.Shares;
            _dev = dev;
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            // Removing the handler before adding it leaves exactly one subscription from this
            // instance even if Initialize runs again, so each event updates the title once.
            _socket.CallBack -= airSocket_CallBack;
            _socket.CallBack += airSocket_CallBack;
        }

        void airSocket_CallBack(object sender, AirEventArgs e)
        {
            // Socket events may arrive on a background thread, but AppKit controls must be changed
            // on the main thread. The handler therefore queues a call to itself there and returns.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { airSocket_CallBack(sender, e); });
                return;
            }
            if (e.Type == AirMsgType.DeviceNameChanged)
            {
                // Only a rename of this window's own device matters. Equals decides the match, and
                // the event is ignored if either device is null.
                if (e.Device != null && _dev != null && e.Device.Equals(_dev))
                {
                    // The localized title is a format string whose placeholder receives the new
                    // device name.
                    lblTitle.StringValue = string.Format(ResourcesHelper.GetString("Authorize_Notification_Title"), e.Device.Name);
                }
            }
        }
        #endregion

        /// <summary>
        /// Hides the base Window with a typed version; the cast throws if the nib's window is not
        /// an AuthorizeGuid.
        /// </summary>
        public new AuthorizeGuid Window
        {
            get { return (AuthorizeGuid)base.Window; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Order matters: initControls styles the window before initControlTitles reads
            // Window.Frame.Width to place the checkbox. An exception in any step is logged and the
            // remaining steps are skipped, so the buttons may be left without actions.
            try
            {
                initControls();
                initControlTitles();
                initControlImages();
                initControlActions();
            }
            catch (Exception e)
            {
                Log.Warning(e, "AuthorizeGuid.AwakeFromNib");
            }
        }

        void initControlTitles()
        {
            // The pool releases the autoreleased native objects created while the texts are set,
            // when the block ends.
            using (var pool = new NSAutoreleasePool())
            {
                // Set first as a fallback; when a device is known, it is replaced below by the
                // same format filled in with the device name.
                lblTitle.StringValue = ResourcesHelper.GetString("Authorize_Notification_Title");
                lblPrompt.StringValue = ResourcesHelper.GetString("Notification_Disabled_Text");
                if (_dev != null)
                {
                    // Step texts follow the version: 4x devices that pass IsGreaterGarroVik419 get
                    // the New texts, other 4x devices the plain ones, and all other cases,
                    // including no device, the 3x texts. Step 3 is the same for every case.
                    if (_dev.IsGarroVik4x())
                    {
                        if (_dev.IsGreaterGarroVik419())
                        {
                            lblGuidPrompt1.StringValue = ResourcesHelper.GetString("Authorize_Step1_New_Text");
                            lblGuidPrompt2.StringValue = ResourcesHelper.GetString("Authorize_Step2_New_Text");
                        }
                        else
                        {
                            lblGuidPrompt1.StringValue = ResourcesHelper.GetString("Authorize_Step1_Text");
                            lblGuidPrompt2.StringValue = ResourcesHelper.GetString("Authorize_Step2_Text");
                        }
                    }
                    else
                    {
                        lblGuidPrompt1.StringValue = ResourcesHelper.GetString("Authorize_Step1_Text_3x");
                        lblGuidPrompt2.StringValue = ResourcesHelper.GetString("Authorize_Step2_Text_3x");
                    }
                }
                else
                {
                    lblGuidPrompt1.StringValue = ResourcesHelper.GetString("Authorize_Step1_Text_3x");
                    lblGuidPrompt2.StringValue = ResourcesHelper.GetString("Authorize_Step2_Text_3x");
                }
                lblGuidPrompt3.StringValue = ResourcesHelper.GetString("Authorize_Step3_Text");
                chkShowDialog.Title = ResourcesHelper.GetString("Autohrize_Not_ShowDialod");
                // SizeToFit runs first so the width fits the text. The origin then right-aligns
                // the checkbox 30 points from the window's right edge: a window 600 wide and a
                // checkbox 150 wide give x = 420, with Y unchanged.
                chkShowDialog.SizeToFit();
                chkShowDialog.SetFrameOrigin(new CoreGraphics.CGPoint(Window.Frame.Width - chkShowDialog.Frame.Width - 30,
                                                                      chkShowDialog.Frame.Y));
                if (_dev != null)
                {
                    lblDevicePrompt.StringValue = ResourcesHelper.GetString("Notification_Disabled_Guide");
                    lblTitle.StringValue = string.Format(ResourcesHelper.GetString("Authorize_Notification_Title"), _dev.Name);
                }
            }
        }

        void initControls()
        {
            using (var pool = new NSAutoreleasePool())
            {
                // Window casts base.Window, so these settings apply to the AuthorizeGuid window
                // loaded from the nib.
                var win = this.Window;
                win.AcceptsMouseMovedEvents = true;
                win.Level = NSWindowLevel.Normal;
                win.HasShadow = true;
                win.IsOpaque = false;
                win.MovableByWindowBackground = true;
                win.Title = "";

                // Keeps the nib's window position instead of offsetting it from other open
                // windows.
                ShouldCascadeWindows = false;


                // Uses the zoom button when there is no full-screen button. Whichever exists is
                // hidden, as are the minimize and close buttons, which leaves btnClose to close
                // the window.
                var xs = win.StandardWindowButton(NSWindowButton.FullScreenButton);
                if (xs == null)
                {
                    xs = win.StandardWindowButton(NSWindowButton.ZoomButton);
                }
                if (xs != null)
                {
                    xs.Hidden = true;
                }
                var min = win.StandardWindowButton(NSWindowButton.MiniaturizeButton);
                if (min != null)
                {
                    min.Hidden = true;
                }

                var sRect = win.StandardWindowButton(NSWindowButton.CloseButton);
                if (sRect != null)
                {
                    sRect.Hidden = true;
                }
                // The native title bar is hidden and viewMain is passed to SetTitleView, giving
                // the window its custom header.
                win.HideTitleBar();
                win.SetTitleView(viewMain, true);

                ((tbSpecialButton)btnClose).CanMouseDownBackground = false;
                ((tbSpecialButton)btnClose).CanMouseHoverBackground = false;
                // The three step prompts and the device prompt share one theme text color.
                var textC = ThemeColor.DarkGrayTextColor;
                lblGuidPrompt1.TextColor = textC;
                lblGuidPrompt2.TextColor = textC;
                lblGuidPrompt3.TextColor = textC;
                lblDevicePrompt.TextColor = textC;

                ((WhiteView)viewTitleBack).BackgroundColor = ThemeColor.TableRowTopLineColor;
                // A stored value of 1 leaves the checkbox unchecked and any other value checks it.
                // chkShowDialog_Activated writes the reverse mapping.
                if (AirConfig.Share.AlwayShowAuthorizeDialog == 1)
                {
                    chkShowDialog.State = NSCellStateValue.Off;
                }
                else
                {
                    chkShowDialog.State = NSCellStateValue.On;
                }
            }
        }

        void initControlImages()
        {
            using (var pool = new NSAutoreleasePool())
            {
                ((tbSpecialButton)btnClose).MouseHoverImage = ResourcesHelper.GetImage("btn_close-h.png");
                ((tbSpecialButton)btnClose).MouseExitImage = ResourcesHelper.GetImage("btn_close.png");

                // These two images are the same for every device.
                imgBackgroup.Image = ResourcesHelper.GetImage("authorize-top-bg.png");
                imgWarn.Image = ResourcesHelper.GetImage("authorize-wanring.png");
                // Uses the same version branching as initControlTitles, so the step images always
                // match the step texts; the 3x set also covers a missing device.
                if (_dev != null)
                {
                    if (_dev.IsGarroVik4x())
                    {
                        if (_dev.IsGreaterGarroVik419())
                        {
                            imgGuid1.Image = ResourcesHelper.GetImage("authorize-guid-1-419.png");
                            imgGuid2.Image = ResourcesHelper.GetImage("authorize-guid-2-419.png");
                            imgGuid3.Image = ResourcesHelper.GetImage("authorize-guid-3-419.png");
                        }
                        else
                        {
                            imgGuid1.Image = ResourcesHelper.GetImage("authorize-guid-1-4x.png");
                            imgGuid2.Image = ResourcesHelper.GetImage("authorize-guid-2-4x.png");
                            imgGuid3.Image = ResourcesHelper.GetImage("authorize-guid-3-4x.png");
                        }
                    }
                    else
                    {
                        imgGuid1.Image = ResourcesHelper.GetImage("authorize-guid-1-3x.png");
                        imgGuid2.Image = ResourcesHelper.GetImage("authorize-guid-2-3x.png");
                        imgGuid3.Image = ResourcesHelper.GetImage("authorize-guid-3-3x.png");
                    }
                }
                else
                {
                    imgGuid1.Image = ResourcesHelper.GetImage("authorize-guid-1-3x.png");
                    imgGuid2.Image = ResourcesHelper.GetImage("authorize-guid-2-3x.png");
                    imgGuid3.Image = ResourcesHelper.GetImage("authorize-guid-3-3x.png");

                }
                // Both images between the steps use one shared picture.
                imgDirect1.Image = ResourcesHelper.GetImage("guid_step.png");
                imgDirect2.Image = ResourcesHelper.GetImage("guid_step.png");

            }
        }

        void initControlActions()
        {
            // Handlers are attached only when AwakeFromNib reaches this last step.
            btnClose.Activated += btnClose_Action;
            chkShowDialog.Activated += chkShowDialog_Activated;
        }

        void chkShowDialog_Activated(object sender, EventArgs e)
        {
            // Checked means stop showing: On stores 0 and Off stores 1, the reverse of the mapping
            // read in initControls.
            if (chkShowDialog.State == NSCellStateValue.On)
            {
                AirConfig.Share.AlwayShowAuthorizeDialog = 0;
            }
            else
            {
                AirConfig.Share.AlwayShowAuthorizeDialog = 1;
            }
            // Only turning the dialog off is reported. It goes through TDConnector with the
            // OpenNotifyGuidance keys and FunctionSucceed.None.
            if (AirConfig.Share.AlwayShowAuthorizeDialog == 0)
                TDConnector.Shares.Collect(null, AirModelKey.OpenNotifyGuidance, AirModelKey.OpenNotifyGuidanceNoHint, "", FunctionSucceed.None);
        }

        void btnClose_Action(object sender, EventArgs e)
        {
            Close();
        }

        public override void ShowWindow(NSObject sender)
        {
            // After the base shows the window, it is listed in the Windows menu under the
            // localized title, with false marking that title as not a file name. The window is
            // then made key and brought to the front.
            base.ShowWindow(sender);
            if (this.Window != null)
            {
                NSApplication.SharedApplication.ChangeWindowsItem(this.Window, ResourcesHelper.GetString("Notification_Disabled_Title"), false);
            }
            Window.MakeKeyAndOrderFront(null);
        }
    }
}
