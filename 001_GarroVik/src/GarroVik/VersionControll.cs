/*
 * Shows a rounded green prompt window about PC and Android versions, with QR or store images, a
 * title, a prompt and buttons that open download links or push an APK download to connected
 * phones. Four flags passed to the controller's constructor decide which texts, images and buttons
 * appear, and whether the left and right buttons respond. AwakeFromNib runs setup in a fixed
 * order: images, then titles and layout, then event wiring, then styling. The right button starts
 * a worker thread that asks each device in DeviceList to download the APK, removes the devices
 * that report success, and then updates the button on the main thread. Skip and close invoke the
 * callback and close the window, while CallPhone is a panel that only adds key-window support.
 */
using System;
using SeldeVia;
using System.Collections.Generic;
using AppKit;
using Foundation;
using CoreGraphics;
using System.Threading;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Window class for the prompt; its only behaviour beyond the base class is allowing itself to
    /// become the key window.
    /// </summary>
    [Register("VersionControll")]
    public class VersionControll : tbNSWindow
    {
        #region Constructors

        public VersionControll()
        {
            Initialize();
        }

        // Called when created from unmanaged code
        public VersionControll(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public VersionControll(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        /// <summary>
        /// Returns true unconditionally, so the window can take key status and keyboard focus
        /// whatever its style is.
        /// </summary>
        public override bool CanBecomeKeyWindow
        {
            get
            {
                return true;
            }

        }
        #endregion

        #region Private Methods

        private void ReleaseDesignerOutlets()
        {
        }

        #endregion
    }

    /// <summary>
    /// Owns the prompt window's outlets, derives the button state from the constructor flags, and
    /// handles every button's action.
    /// </summary>
    [Register("VersionControllController")]
    public class VersionControllController : NSWindowController
    {
        #region Variables & Properties

        bool _isPCBeta = false;
        bool _isAndroidBeta = false;
        bool _isPCUnderAndroid = false;
        bool _isCN = false;
        /// <summary>
        /// Derived in the constructor, this flag also makes btnLeft_Action return early when it is
        /// false.
        /// </summary>
        bool _isLButton = false; //是否有左侧按钮，若有，则有边框
        /// <summary>
        /// Derived in the constructor; btnRight_Action ignores clicks while it is false, and it is
        /// cleared once every device reports a successful download.
        /// </summary>
        bool _isRButton = false; //是否有右侧按钮，若有，则有边框
        /// <summary>
        /// Invoked by btnSkip_Action with a boxed true as the sender, just before the window
        /// closes.
        /// </summary>
        event EventHandler CallBack;
        /// <summary>
        /// The background download removes each device that reports success, so after a run this
        /// holds only the devices that failed.
        /// </summary>
        public List<AirDevice> DeviceList
        {
            get;
            set;
        }

        #endregion

        #region Outlets

        [Outlet]
        NSButton btnClose { get; set; }

        [Outlet]
        NSButton btnDownloadApk { get; set; }

        [Outlet]
        NSButton btnDownloadPC { get; set; }

        [Outlet]
        NSButton btnGoForum { get; set; }

        [Outlet]
        NSButton btnGooglePlay { get; set; }

        [Outlet]
        NSButton btnLeft { get; set; }

        [Outlet]
        NSButton btnRight { get; set; }

        [Outlet]
        NSButton btnSkip { get; set; }

        [Outlet]
        NSImageView imgLeft { get; set; }

        [Outlet]
        NSImageView imgRight { get; set; }

        [Outlet]
        NSTextField lblPrompt { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and nulls it, so a second call finds nothing to
        /// dispose.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnRight != null)
            {
                btnRight.Dispose();
                btnRight = null;
            }
            if (btnLeft != null)
            {
                btnLeft.Dispose();
                btnLeft = null;
            }
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }
            if (btnDownloadApk != null)
            {
                btnDownloadApk.Dispose();
                btnDownloadApk = null;
            }
            if (btnDownloadPC != null)
            {
                btnDownloadPC.Dispose();
                btnDownloadPC = null;
            }
            if (btnGoForum != null)
            {
                btnGoForum.Dispose();
                btnGoForum = null;
            }
            if (btnGooglePlay != null)
            {
                btnGooglePlay.Dispose();
                btnGooglePlay = null;
            }
            if (btnSkip != null)
            {
                btnSkip.Dispose();
                btnSkip = null;
            }
            if (imgLeft != null)
            {
                imgLeft.Dispose();
                imgLeft = null;
            }
            if (imgRight != null)
            {
                imgRight.Dispose();
                imgRight = null;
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
        }

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public VersionControllController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public VersionControllController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Passes the window nib name "VersionControll" to the base controller.
        /// </summary>
        public VersionControllController()
            : base("VersionControll")
        {
            Initialize();
        }


        /// <summary>
        /// The setup run from AwakeFromNib reads these fields, so they must be assigned before the
        /// window is first loaded. Example: isCN=false, isPCBeta=true gives both buttons active;
        /// isCN=true, isPCBeta=false gives only the right; isCN=false, isPCBeta=false,
        /// isPCUnderAndroid=true gives only the left.
        /// </summary>
        public VersionControllController(List<AirDevice> lstDevs, bool isPCBeta, bool isAndroidBeta, bool isPCUnderAndroid, bool isCN, EventHandler callBack)
            : this()
        {
            Log.Information("show VersionControll, isPCBeta:{0}, isAndroidBeta:{1}, isPCUnderAndroid:{2}, isCN:{3}", isPCBeta, isAndroidBeta, isPCUnderAndroid, isCN);
            _isPCBeta = isPCBeta;
            _isAndroidBeta = isAndroidBeta;
            _isPCUnderAndroid = isPCUnderAndroid;
            _isCN = isCN;
            CallBack = callBack;
            DeviceList = lstDevs;
            _isLButton = (!_isCN && _isPCBeta) || _isPCUnderAndroid;
            _isRButton = _isCN || _isPCBeta;
        }

        // Shared initialization code
        void Initialize()
        {

        }

        #endregion

        //strongly typed window accessor
        public new VersionControll Window
        {
            get
            {
                return (VersionControll)base.Window;
            }
        }
        /// <summary>
        /// Titles and layout come before styling, because initControls reads the frames and flags
        /// that initControlTitles has already settled.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initControlImage();
            initControlTitles();
            initControlActions();
            initControls();
        }
        /// <summary>
        /// The clear, non-opaque window background lets the rounded BackgroundView content view
        /// form the visible shape, and MovableByWindowBackground lets the user drag it anywhere.
        /// </summary>
        private void initControls()
        {
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                Window.AcceptsMouseMovedEvents = true;
                Window.Level = NSWindowLevel.Normal;
                Window.BackgroundColor = NSColor.Clear;
                Window.HasShadow = true;
                Window.IsOpaque = false;
                Window.MovableByWindowBackground = true;
                Window.Title = "";
                Window.Center();
                // Disabling cascading keeps the centered position instead of offsetting it from
                // other windows.
                base.ShouldCascadeWindows = false;

                ((tbSpecialButton)btnClose).CanMouseDownBackground = false;
                ((tbSpecialButton)btnClose).CanMouseHoverBackground = false;

                ((BackgroundView)Window.ContentView).BackgroundColor = ThemeColor.GreenColor;
                ((BackgroundView)Window.ContentView).xRadius = 4;
                ((BackgroundView)Window.ContentView).yRadius = 4;

                // The title uses white and the prompt uses a dimmer colour, both drawn on the
                // green background set above.
                lblTitle.TextColor = ThemeColor.White;
                lblPrompt.TextColor = ThemeColor.Gainsboro;

                ((tbButton)btnDownloadApk).AllowHandCursor = true;
                ((tbButton)btnDownloadApk).Image = ResourcesHelper.GetImage("icon_download_arrow.png");
                ((tbButton)btnDownloadApk).ImagePosition = NSCellImagePosition.ImageRight;
                ((tbButton)btnDownloadApk).CompositingOperation = NSCompositingOperation.PlusLighter;
                ((tbButton)btnDownloadApk).PressCompositingOperation = NSCompositingOperation.SourceOver;
                ((tbButton)btnDownloadApk).SetStyle(false, "210,58,0,0", ThemeColor.Olive, ThemeColor.DarkGray, true, ResourcesHelper.GetImage("icon_download_apk.png"), null, null);

                ((tbFlatButton)btnGoForum).SetStyle(null, ThemeColor.Gainsboro, true, false, true);

                ((tbFlatButton)btnLeft).SetStyle(null, ThemeColor.White, _isLButton, false, _isLButton);
                ((tbFlatButton)btnRight).SetStyle(null, ThemeColor.White, _isRButton, false, _isRButton);
                ((tbFlatButton)btnSkip).SetStyle(null, ThemeColor.Gainsboro, false, true, true);

                ((tbFlatButton)btnLeft).WordWrap = true;
                ((tbFlatButton)btnRight).WordWrap = true;
            }
        }
        /// <summary>
        /// Picks the left image from two flags: in CN it is an APK QR code (beta or release),
        /// otherwise a Google Play image (beta or release QR).
        /// </summary>
        private void initControlImage()
        {
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                ((tbSpecialButton)btnClose).MouseHoverImage = ResourcesHelper.GetImage("btn_close-h.png");
                ((tbSpecialButton)btnClose).MouseExitImage = ResourcesHelper.GetImage("btn_close.png");
                if (_isCN)
                    imgLeft.Image = ResourcesHelper.GetImage(_isPCBeta ? "qr_apk_beta.png" : "qr_apk_release.png");
                else
                    imgLeft.Image = ResourcesHelper.GetImage(_isPCBeta ? "googleplay_beta.png" : "qr_googleplay_release.png");
                // The right image is fixed; initControlTitles decides whether it is shown.
                imgRight.Image = ResourcesHelper.GetImage("img_download_phone.png");

            }
        }
        /// <summary>
        /// Sets every text and visibility and positions controls according to the flags; the
        /// positions depend on frames that only exist after the nib has loaded.
        /// </summary>
        private void initControlTitles()
        {
            btnDownloadApk.Title = ResourcesHelper.GetString("VersionControll_Button_APK");

            // Hidden under Android and for non-CN release; in the non-CN release case
            // btnGooglePlay takes its place.
            imgRight.Hidden = _isPCUnderAndroid || (!_isCN && !_isPCBeta);
            btnGoForum.Hidden = _isCN;
            btnGoForum.Title = "http://forum.example/";
            btnSkip.Title = ResourcesHelper.GetString("VersionControll_Button_Skip");
            btnSkip.SizeToFit();
            // SizeToFit first gives the real text width, so the button is right-aligned 20 points
            // from the edge. Example: window width 600, button width 80 gives x = 500, y = 15.
            btnSkip.SetFrameOrigin(new CGPoint(Window.Frame.Width - btnSkip.Frame.Width - 20, 15));

            // Only the CN prompt is formatted, and it receives a fixed argument.
            string prompt = ResourcesHelper.GetString(_isCN ? "VersionControll_CN_Prompt" : "VersionControll_Others_Prompt");
            if (_isCN)
                prompt = string.Format(prompt, "123456789");

            lblPrompt.StringValue = prompt;

            // Centers the prompt and the forum link together as one row. Example: window 600,
            // label 300, link 140 gives x = 80, with the link starting at 380 on the label's
            // baseline row.
            if (!_isCN)
            {
                lblPrompt.SizeToFit();
                btnGoForum.SizeToFit();
                nfloat x = (Window.Frame.Width - lblPrompt.Frame.Width - btnGoForum.Frame.Width) / 2;
                lblPrompt.SetFrameOrigin(new CGPoint(x, lblPrompt.Frame.Y));
                btnGoForum.SetFrameOrigin(new CGPoint(x + lblPrompt.Frame.Width, lblPrompt.Frame.Y));
            }

            // Under Android only the title, the left button and the PC download button remain
            // visible, and both buttons are centered horizontally in the window.
            if (_isPCUnderAndroid)
            {
                lblTitle.StringValue = ResourcesHelper.GetString("VersionControll_Android_Beta_Title");

                btnLeft.Title = ResourcesHelper.GetString("VersionControll_Button_PC_Beta");
                imgLeft.Hidden = true;
                btnGooglePlay.Hidden = true;
                // btnDownloadPC shares btnLeft_Action, which proceeds here because _isLButton is
                // true whenever _isPCUnderAndroid is.
                btnDownloadPC.Hidden = false;
                btnRight.Hidden = true;

                btnDownloadPC.SetFrameOrigin(new CGPoint((Window.Frame.Width - btnDownloadPC.Frame.Width) / 2, btnDownloadPC.Frame.Y));
                btnLeft.SetFrameOrigin(new CGPoint((Window.Frame.Width - btnLeft.Frame.Width) / 2, btnLeft.Frame.Y).ToInt());
            }
            else
            {
                // The right label names an APK when CN or beta and Google Play otherwise; the left
                // label is a QR label unless the case is non-CN beta.
                lblTitle.StringValue = ResourcesHelper.GetString(_isPCBeta ? "VersionControll_PC_Beta_Title" : "VersionControll_PC_Release_Title");
                btnRight.Title = ResourcesHelper.GetString((_isCN || _isPCBeta) ? "VersionControll_Label_APK" : "VersionControll_Label_GooglePlay");
                btnLeft.Title = ResourcesHelper.GetString((_isCN || !_isPCBeta) ? "VersionControll_Label_QR" : "VersionControll_Label_Beta");

                btnDownloadPC.Hidden = true;

                // Shown only for non-CN release, the same case in which imgRight is hidden.
                btnGooglePlay.Hidden = _isCN || _isPCBeta;

                // Both branches give the same x, the centre of imgLeft minus half the button
                // width. Example: image at X=100, width 160, with button width 120 gives 120; with
                // button width 200 it gives 80.
                if (imgLeft.Frame.Width >= btnLeft.Frame.Width)
                    btnLeft.SetFrameOrigin(new CGPoint(imgLeft.Frame.X + (imgLeft.Frame.Width - btnLeft.Frame.Width) / 2, btnLeft.Frame.Y).ToInt());
                else
                    btnLeft.SetFrameOrigin(new CGPoint(imgLeft.Frame.X - (btnLeft.Frame.Width - imgLeft.Frame.Width) / 2, btnLeft.Frame.Y).ToInt());

                resizeRightButton();
            }

        }
        /// <summary>
        /// Centers btnRight under whichever control is visible on the right, imgRight when CN or
        /// beta and btnGooglePlay otherwise, using the same arithmetic as the btnLeft centering. It
        /// runs again after a download result changes the button's title.
        /// </summary>
        void resizeRightButton()
        {
            var control = (_isCN || _isPCBeta) ? imgRight : (NSView)btnGooglePlay;

            if (control.Frame.Width >= btnRight.Frame.Width)
                btnRight.SetFrameOrigin(new CGPoint(control.Frame.X + (control.Frame.Width - btnRight.Frame.Width) / 2, btnRight.Frame.Y).ToInt());
            else
                btnRight.SetFrameOrigin(new CGPoint(control.Frame.X - (btnRight.Frame.Width - control.Frame.Width) / 2, btnRight.Frame.Y).ToInt());
        }

        /// <summary>
        /// Close and Skip share one handler, and the PC download button shares the left button's
        /// handler.
        /// </summary>
        void initControlActions()
        {
            btnClose.Activated += btnSkip_Action;
            btnDownloadApk.Activated += btnDownloadApk_Action;
            btnDownloadPC.Activated += btnLeft_Action;
            btnLeft.Activated += btnLeft_Action;
            btnRight.Activated += btnRight_Action;
            btnGooglePlay.Activated += btnGooglePlay_Action;
            btnSkip.Activated += btnSkip_Action;
            btnGoForum.Activated += btnGoForum_Action;
        }
        /// <summary>
        /// Runs on a named worker thread through ThreadManager. If DeviceList is null nothing is
        /// sent and the UI is not touched, and any exception is logged as a warning with no UI
        /// update.
        /// </summary>
        void downloadApkToPhone(string url)
        {
            ThreadStart task = () =>
                {
                    try
                    {
                        if (DeviceList != null)
                        {
                            for (int i = 0; i < DeviceList.Count; i++)
                            {
                                AirDevice device = DeviceList[i];
                                // The URL is URL-encoded before it goes into the query string; the
                                // reply is converted to text and parsed as JSON.
                                var result = AirSocket.Shares.GetDataFromPhone(device, string.Format("/sdctl/comm/download/file/?url={0}&filename={1}&type=3", WebHelper.Share.UrlEncode(url), "GarroVik")).ToString();
                                JsonObject jsonObject = JsonParser.ParseJson(result) as JsonObject;
                                // A "result" of 1 counts as success; a missing object or any other
                                // value leaves the device in the list as a failure.
                                if (jsonObject != null && jsonObject.GetInt("result") == 1)
                                {
                                    DeviceList.Remove(device);
                                    // Stepping the index back after a removal keeps the next
                                    // device from being skipped. Example: with [A, B], if A
                                    // succeeds it is removed and i returns to 0, which now points
                                    // at B.
                                    i--;
                                }
                            }
                            // The AppKit controls are updated on the main thread because this code
                            // runs on the worker thread.
                            BeginInvokeOnMainThread(() =>
                            {
                                if (DeviceList.Count == 0)
                                {
                                    // With every device done, clearing the flag makes further
                                    // right clicks no-ops, and the SetStyle call below drops the
                                    // button's border.
                                    _isRButton = false;
                                    btnRight.Title = ResourcesHelper.GetString("VersionControll_Label_APK_Success");
                                }
                                else
                                {
                                    // Builds a list of quoted names joined by commas and then
                                    // drops the trailing comma. Example: A and B give "A","B". The
                                    // list is non-empty in this branch, so the Remove always has a
                                    // character to cut.
                                    string deviceName = string.Empty;
                                    foreach (var device in DeviceList)
                                    {
                                        deviceName += string.Format("\"{0}\",", device.Name);
                                    }
                                    deviceName = deviceName.Remove(deviceName.Length - 1);
                                    btnRight.Title = string.Format(ResourcesHelper.GetString("VersionControll_Label_APK_Failure"), deviceName);
                                }
                                ((tbFlatButton)btnRight).SetStyle(null, ThemeColor.White, _isRButton, false, _isRButton);
                                resizeRightButton();
                            });

                        }
                    }
                    catch (Exception es)
                    {
                        Log.Warning(es, "downloadApkToPhone");
                    }

                };
            ThreadManager.Shares.Start("VersionControll.downloadApkToPhone", task);

        }

        /// <summary>
        /// Opens the beta or release APK URL depending on _isPCBeta; any failure is swallowed.
        /// </summary>
        void btnDownloadApk_Action(object sender, EventArgs e)
        {
            try
            {
                AirHelper.OpenUrl(_isPCBeta ? AirSetting.UrlApkBeta : AirSetting.UrlApkRelease);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Non-CN beta opens the Google Play beta URL; the other active cases, including CN beta
        /// and under Android, open the PC beta URL.
        /// </summary>
        void btnLeft_Action(object sender, EventArgs e)
        {
            if (!_isLButton) return;
            try
            {
                AirHelper.OpenUrl((!_isCN && _isPCBeta) ? AirSetting.UrlGooglePlayBeta : AirSetting.UrlPCBeta);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Does nothing unless _isRButton is set; otherwise it picks the beta or release APK URL
        /// and hands it to the background download, so the click returns at once.
        /// </summary>
        void btnRight_Action(object sender, EventArgs e)
        {
            if (!_isRButton)
                return;
            try
            {
                string url = _isPCBeta ? AirSetting.UrlApkBeta : AirSetting.UrlApkRelease;
                downloadApkToPhone(url);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Always opens the Google Play release URL; any failure is swallowed.
        /// </summary>
        void btnGooglePlay_Action(object sender, EventArgs e)
        {
            try
            {
                AirHelper.OpenUrl(AirSetting.UrlGooglePlayRelease);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Notifies the caller before closing, so the callback runs while the window is still open.
        /// </summary>
        void btnSkip_Action(object sender, EventArgs e)
        {
            if (CallBack != null)
                CallBack(true, EventArgs.Empty);
            Close();
        }
        /// <summary>
        /// Uses the button's own title as the URL, which initControlTitles set; any failure is
        /// swallowed.
        /// </summary>
        void btnGoForum_Action(object sender, EventArgs e)
        {
            try
            {
                AirHelper.OpenUrl(btnGoForum.Title);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a dictionary holding a default paragraph style and the given font; if an
        /// exception is thrown, it is logged and the dictionary is returned with whatever entries
        /// were already added.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject font)
        {
            NSMutableDictionary attrs = new NSMutableDictionary();
            try
            {
                NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
                attrs.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
                attrs.SetValueForKey(font, NSStringAttributeKey.Font);

            }
            catch (Exception es)
            {
                Log.Warning(es, "VersionControllController.getTextAttrible");
            }
            return attrs;
        }
    }

    /// <summary>
    /// Panel class whose only behaviour beyond NSPanel is being able to become the key window.
    /// </summary>
    [Register("CallPhone")]
    public class CallPhone : NSPanel
    {
        #region Constructors

        public CallPhone() : base()
        {
            Initialize();
        }

        // Called when created from unmanaged code
        public CallPhone(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public CallPhone(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {

        }

        #endregion
        /// <summary>
        /// Adds nothing to the base AwakeFromNib.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        /// <summary>
        /// Returns true unconditionally, so the panel can take key status and keyboard focus.
        /// </summary>
        public override bool CanBecomeKeyWindow
        {
            get
            {
                return true;
            }

        }
        #region Private Methods

        private void ReleaseDesignerOutlets()
        {


        }


        #endregion
    }
}
