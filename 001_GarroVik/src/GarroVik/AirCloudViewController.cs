/*
 * Drives a three-panel backup screen for one AirDevice: a first guide panel, a phone-setting guide
 * panel and a cloud panel, and showSubView keeps just one of them visible. Construction subscribes
 * airCloud_CallBack to the adapter that AirCloudManager.Shares.GetItem returns for the device, and
 * Dispose removes that subscription. AwakeFromNib loads the images, localized titles, frame layout
 * and button styles, then picks the starting panel from the backup state and the saved guide flag.
 * Button handlers open a FunctionLimitController window, show an inline tip, or run CanbeBackup on
 * a worker thread and post the result to the main thread. Backup callbacks update labels, progress
 * and the button title, and most outcomes are reported through sendAirCloudStat.
 */
using System;
using System.Linq;
using Foundation;
using AppKit;
using CoreImage;
using CoreGraphics;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public partial class AirCloudViewController : NSViewController
    {
        #region Property
        /// <summary>
        /// Backing field for Device. Initialize and Dispose use it to look up the backup adapter,
        /// and the tip and button logic reads its version and status checks. It must therefore be
        /// set before Initialize runs, which only the AirDevice constructor does.
        /// </summary>
        private AirDevice _device;
        public AirDevice Device {
            get { return _device; }
            set {
                _device = value;
                if (_device != null) {
                    // Removing before adding keeps a single subscription when the same device is
                    // assigned more than once, so the handler does not run twice per event.
                    _device.AppVersionChanged -= device_AppVersionChanged;
                    _device.AppVersionChanged += device_AppVersionChanged;
                }
            }
        }

        /// <summary>
        /// The version-change event can arrive on any thread. Off the main thread the handler
        /// re-posts itself with BeginInvokeOnMainThread and returns, so the tip text and view state
        /// are only touched on the main thread.
        /// </summary>
        void device_AppVersionChanged(object sender, EventArgs e)
        {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(() => { device_AppVersionChanged(sender, e); });
                return;
            }
            settxtDownloadVideoTipState();
        }

        /// <summary>
        /// Set by Dispose. The worker threads in the two "checkcloudsetting" handlers read it after
        /// the blocking CanbeBackup call and, when it is true, skip posting UI updates to a
        /// controller that has been torn down.
        /// </summary>
        bool _isDisposed = false;

        /// <summary>
        /// Static, so all instances of this controller share one window. The upgrade link and the
        /// two backup buttons create it lazily on first use and afterwards reuse it through
        /// RefreshText. Dispose on any instance closes it and clears the field.
        /// </summary>
        static FunctionLimitController _updateWin;
        #endregion

        #region Init
        #region Constructors

        // Called when created from unmanaged code
        public AirCloudViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AirCloudViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public AirCloudViewController() : base("AirCloudView", NSBundle.MainBundle)
        {
            Initialize();
        }

        public AirCloudViewController(AirDevice dev)
            : base("AirCloudView", NSBundle.MainBundle)
        {
            // Device is assigned before Initialize so that the callback subscription is made on
            // this device's adapter. The other constructors call Initialize while _device is still
            // unset.
            Device = dev;
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
            // Dispose detaches this handler with the same lookup. The removal only reaches this
            // adapter if GetItem(_device) returns it again at that point, so changing Device in
            // between leaves the original subscription in place.
            AirCloudManager.Shares.GetItem(_device).CallBack += airCloud_CallBack;
        }


        public void Dispose()
        {
            // The flag is set first, so a CanbeBackup check that finishes after this point will
            // not touch the UI. The shared window is then closed and the backup callback detached.
            _isDisposed = true;

            if (_updateWin != null) {
                _updateWin.Close();
                _updateWin = null;
            }
            AirCloudManager.Shares.GetItem(_device).CallBack -= airCloud_CallBack;
        }
        #endregion
        #endregion

        #region StrongTyped View
        public new AirCloudView View {
            // Casts base.View directly, so accessing this property throws InvalidCastException if
            // the loaded root view is not an AirCloudView.
            get { return (AirCloudView)base.View; }
        }
        #endregion

        #region Override Methods
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Outlets are connected by the time AwakeFromNib runs, which is why all setup happens
            // here and not in the constructors. The three steps run in order: images, then text
            // and layout, then styles and panel choice. An exception in any step skips the
            // remaining steps and is only logged.
            using (new NSAutoreleasePool()) {
                try {
                    initControlImages();
                    initControlTitles();
                    initControls();
                } catch (Exception e) {
                    Log.Warning(e, "AirColundViewController.AwakeFromNib");
                }
            }
        }
        #endregion

        #region Private Method

        void initControlImages()
        {
            // The first guide panel and the cloud panel start with the same picture. Later,
            // showviewCloud and the callbacks swap the cloud image between this file, the complete
            // image and the animated backup image.
            this.imgForFirstGuid.Image = ResourcesHelper.GetImage("cloud_pic.png");
            this.imgForPhoneGuid.Image = ResourcesHelper.GetImage("cloud_phone_guid.png");
            this.imgForCloud.Image = ResourcesHelper.GetImage("cloud_pic.png");
            // Animated image used as the loading indicator. showGuidTip shows it instead of the
            // text label whenever it is called with an empty tip.
            this.imgGuidTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing");
        }

        /// <summary>
        /// Sets localized texts and then stacks each panel's controls vertically. For each control,
        /// the origin Y is the Frame.Top (the rect's Y) of the control above it, minus the
        /// control's own height, minus a fixed gap. Label heights are chosen as one or two lines by
        /// comparing the text's unwrapped width with the label width, so longer texts are clipped.
        /// Layout happens once, so later text changes keep these frames.
        /// </summary>
        void initControlTitles()
        {
            float x = 0;
            float w = 0;
            float height = 0;

            this.txtDownloadVideoTip.Value = "";

            this.lblTitleForFirstGuid.StringValue = "AirCloud_first_guid_Title".LocalString();
            this.lblTitleForFirstGuid.TextColor = ThemeColor.BlackTextColor;
            this.lblDescripForFirstGuid.StringValue = "AirCloud_first_guid_descript_title".LocalString();
            this.btnDoneForFirstGuid.Title = "AirCloud_first_guid_button_title".LocalString();
            // Height and width are read from the nib before SizeToFit, because SizeToFit may
            // change both. The nib height is restored in either branch.
            height = (float)this.btnDoneForFirstGuid.Frame.Height;
            w = (float)this.btnDoneForFirstGuid.Frame.Width;
            this.btnDoneForFirstGuid.SizeToFit();
            // If the fitted title is wider than the nib width, the button gets 20 points of
            // padding. Otherwise it keeps the nib width. Either way it is centered in its
            // superview. Example: nib width 120, fitted width 150, superview 400 gives width 170
            // and x = (400 - 170) / 2 = 115.
            if (this.btnDoneForFirstGuid.Frame.Width > w) {
                this.btnDoneForFirstGuid.Frame = new CGRect((this.btnDoneForFirstGuid.Superview.Bounds.Width - (this.btnDoneForFirstGuid.Frame.Width + 20)) / 2, this.btnDoneForFirstGuid.Frame.Y, this.btnDoneForFirstGuid.Frame.Width + 20, height).ToInt();
            } else {
                this.btnDoneForFirstGuid.Frame = new CGRect((this.btnDoneForFirstGuid.Superview.Bounds.Width - w) / 2, this.btnDoneForFirstGuid.Frame.Y, w, height).ToInt();
            }

            this.lblTitleForPhoneGuid.StringValue = "AirCloud_setting_guid_title".LocalString();
            this.lblDescripForPhoneGuid.StringValue = "AirCloud_setting_guid_descript".LocalString();
            this.lblDescripForPhoneGuid2.StringValue = "AirCloud_setting_guid_descript_2".LocalString();
            this.btnDoneForPhoneGuid.Title = "AirCloud_setting_guid_done".LocalString();
            this.btnNextDoneForPhoneGuid.Title = "AirCloud_setting_guid_next".LocalString();

            this.btnDoneForCloud.Title = "AirCloud_Backup_Immediately".LocalString();
            this.btnOpenForCloud.Title = "AirCloud_button_openpath".LocalString();

            this.lblTitleForCloud.StringValue = "AirCloud_No_Backup".LocalString();
            this.lblDescripForGuid.StringValue = "";
            this.lblTitleForCloudFirst.StringValue = "AirCloud_first_guid_descript_title".LocalString();

            this.lblTitleForFirstGuid.SetFrameOrigin(new CGPoint(this.lblTitleForFirstGuid.Frame.Left, this.imgForFirstGuid.Frame.Top - this.lblTitleForFirstGuid.Frame.Height - 12).ToInt());

            w = (float)this.lblDescripForFirstGuid.Frame.Width;
            // Two-line height (32) when the single-line text is wider than the label, otherwise
            // one-line height (16).
            if (this.lblDescripForFirstGuid.AttributedStringValue.Size.Width > this.lblDescripForFirstGuid.Frame.Width) {
                height = 32;
            } else {
                height = 16;
            }
            this.lblDescripForFirstGuid.SetFrameSize(new CGSize(w, height).ToInt());
            this.lblDescripForFirstGuid.SetFrameOrigin(new CGPoint(this.lblDescripForFirstGuid.Frame.Left, this.lblTitleForFirstGuid.Frame.Top - this.lblDescripForFirstGuid.Frame.Height - 8).ToInt());

            // height is reused here as the gap between the description and the button, not as a
            // size.
            height = 24;
            this.btnDoneForFirstGuid.SetFrameOrigin(new CGPoint(this.btnDoneForFirstGuid.Frame.Left, this.lblDescripForFirstGuid.Frame.Top - this.btnDoneForFirstGuid.Frame.Height - height).ToInt());

            this.lblTitleForPhoneGuid.SetFrameOrigin(new CGPoint(this.lblTitleForPhoneGuid.Frame.Left, this.imgForPhoneGuid.Frame.Top - this.lblTitleForPhoneGuid.Frame.Height - 10));

            x = (float)this.lblDescripForPhoneGuid.Frame.Left;
            w = (float)this.lblDescripForPhoneGuid.Frame.Width;
            // Both phone guide descriptions share a width w. It starts from the narrower of the
            // two text widths plus 10, capped at the superview width minus skip, and is raised to
            // the nib width if it comes out smaller. Example: superview 500, text widths 260 and
            // 300 gives tmp = 260 < 400, so w = 270. With a nib width of 300, w becomes 300 and x
            // = (500 - 300) / 2 = 100.
            float skip = 100;
            float tmp = this.lblDescripForPhoneGuid.AttributedStringValue.Size.Width < this.lblDescripForPhoneGuid2.AttributedStringValue.Size.Width ? (float)this.lblDescripForPhoneGuid.AttributedStringValue.Size.Width : (float)this.lblDescripForPhoneGuid2.AttributedStringValue.Size.Width;
            if (tmp < this.lblDescripForPhoneGuid.Superview.Frame.Width - skip) {
                w = tmp + 10;
            } else {
                w = (float)this.lblDescripForPhoneGuid.Superview.Frame.Width - skip;
            }

            if (w < this.lblDescripForPhoneGuid.Frame.Width) {
                w = (float)this.lblDescripForPhoneGuid.Frame.Width;
            }
            x = (float)(this.lblDescripForPhoneGuid.Superview.Frame.Width - w) / 2;

            // Each description gets a two-line height when its own text is wider than the shared
            // width. In the example above, the 300-point text on a 300-point label stays at one
            // line.
            if (this.lblDescripForPhoneGuid.AttributedStringValue.Size.Width > w) {
                height = 32;
            } else {
                height = 16;
            }
            this.lblDescripForPhoneGuid.SetFrameSize(new CGSize(w, height).ToInt());
            this.lblDescripForPhoneGuid.SetFrameOrigin(new CGPoint(x, this.lblTitleForPhoneGuid.Frame.Top - this.lblDescripForPhoneGuid.Frame.Height - 10).ToInt());

            if (this.lblDescripForPhoneGuid2.AttributedStringValue.Size.Width > w) {
                height = 32;
            } else {
                height = 16;
            }
            this.lblDescripForPhoneGuid2.SetFrameSize(new CGSize(w, height).ToInt());
            // The second description sits 4 points below the first and uses the same centered x,
            // so the two lines stay aligned.
            this.lblDescripForPhoneGuid2.SetFrameOrigin(new CGPoint(x, this.lblDescripForPhoneGuid.Frame.Top - this.lblDescripForPhoneGuid2.Frame.Height - 4).ToInt());

            height = 24;
            // Both guide buttons are placed 24 points below the second description. Only Y
            // changes, so their horizontal positions come from the nib.
            this.btnDoneForPhoneGuid.SetFrameOrigin(new CGPoint(this.btnDoneForPhoneGuid.Frame.Left, this.lblDescripForPhoneGuid2.Frame.Top - this.btnDoneForPhoneGuid.Frame.Height - height).ToInt());
            this.btnNextDoneForPhoneGuid.SetFrameOrigin(new CGPoint(this.btnNextDoneForPhoneGuid.Frame.Left, this.lblDescripForPhoneGuid2.Frame.Top - this.btnNextDoneForPhoneGuid.Frame.Height - height).ToInt());

            w = (float)this.lblTitleForCloudFirst.Frame.Width;
            // The cloud panel's first title uses larger one- and two-line heights (18 and 36) than
            // the other labels.
            if (this.lblTitleForCloudFirst.AttributedStringValue.Size.Width > this.lblTitleForCloudFirst.Frame.Width) {
                height = 36;
            } else {
                height = 18;
            }
            this.lblTitleForCloudFirst.SetFrameSize(new CGSize(w, height).ToInt());
            this.lblTitleForCloudFirst.SetFrameOrigin(new CGPoint(this.lblTitleForCloudFirst.Frame.Left, this.imgForCloud.Frame.Top - this.lblTitleForCloudFirst.Frame.Height - 12).ToInt());

            w = (float)this.lblTitleForCloud.Frame.Width;
            // Measured against the "AirCloud_No_Backup" text set above. Later titles, such as
            // progress or the last backup date, reuse this frame.
            if (this.lblTitleForCloud.AttributedStringValue.Size.Width > this.lblTitleForCloud.Frame.Width) {
                height = 32;
            } else {
                height = 16;
            }
            this.lblTitleForCloud.SetFrameSize(new CGSize(w, height).ToInt());
            this.lblTitleForCloud.SetFrameOrigin(new CGPoint(this.lblTitleForCloud.Frame.Left, this.lblTitleForCloudFirst.Frame.Top - this.lblTitleForCloud.Frame.Height - 12).ToInt());

            w = (float)this.lblDescripForGuid.Frame.Width;
            if (this.lblDescripForGuid.AttributedStringValue.Size.Width > this.lblDescripForGuid.Frame.Width) {
                height = 32;
            } else {
                height = 16;
            }
            this.lblDescripForGuid.SetFrameSize(new CGSize(w, height).ToInt());
            this.lblDescripForGuid.SetFrameOrigin(new CGPoint(this.lblDescripForGuid.Frame.Left, this.lblTitleForCloud.Frame.Top - this.lblDescripForGuid.Frame.Height - 8).ToInt());

            // The button gap shrinks to 12 when the description got the two-line height, and stays
            // at 24 otherwise. This keeps the buttons from sliding too far down.
            height = this.lblDescripForGuid.Frame.Height > 16 ? 12 : 24;

            this.btnDoneForCloud.SetFrameOrigin(new CGPoint(this.btnDoneForCloud.Frame.Left, this.lblDescripForGuid.Frame.Top - this.btnDoneForCloud.Frame.Height - height).ToInt());
            this.btnOpenForCloud.SetFrameOrigin(new CGPoint(this.btnOpenForCloud.Frame.Left, this.lblDescripForGuid.Frame.Top - this.btnOpenForCloud.Frame.Height - height).ToInt());
        }

        void initControls()
        {
            // Hidden by default. settxtDownloadVideoTip, called below, unhides it only when a tip
            // text applies.
            this.scrDownloadVideoTip.Hidden = true;

            var green_normal = ResourcesHelper.GetImage("Button_Normal_Green.png");
            var green_pressed = ResourcesHelper.GetImage("Button_Alternate_Green.png");
            var gray = ResourcesHelper.GetImage("Button_Normal_Gray.png");

            (btnDoneForCloud as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.White, true, green_normal, gray, green_pressed);
            (btnDoneForFirstGuid as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.White, true, green_normal, gray, green_pressed);
            (btnDoneForPhoneGuid as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.White, true, green_normal, gray, green_pressed);
            (btnNextDoneForPhoneGuid as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.White, true, green_normal, gray, green_pressed);
            (btnOpenForCloud as tbButton).SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.White, true, green_normal, gray, green_pressed);

            this.btnOpenForCloud.Activated += btnOpenForCloud_Activated;
            this.btnDoneForFirstGuid.Activated += btnDoneForFirstGuid_Activated;
            this.btnDoneForPhoneGuid.Activated += btnDoneForPhoneGuid_Activated;
            this.btnNextDoneForPhoneGuid.Activated += btnNextDoneForPhoneGuid_Activated;
            this.btnDoneForCloud.Activated += btnDoneForCloud_Activated;

            // All three panels become direct subviews of View and are centered in it. showSubView
            // later hides every direct subview except the chosen one.
            addSubView(this.viewFirstGuid);
            addSubView(this.viewPhoneGuid);
            addSubView(this.viewCloud);

            settxtDownloadVideoTip();

            // The starting panel is chosen from the adapter's state. A running backup resumes the
            // progress display. A device whose phone-setting guide flag is 0 starts at the first
            // guide. Otherwise the cloud panel shows the adapter's last callback arguments.
            var airCloud = AirCloudManager.Shares.GetItem(_device);
            if (airCloud.State == AirCloudStateEnum.Running) {
                showInBackup(airCloud.EventArgs, true);
            } else if (AirConfig.Share.GetAirCloudPhoneSettingGuid(this.Device.DeviceID) == 0) {
                showSubView(this.viewFirstGuid);
            } else {
                showviewCloud(airCloud.EventArgs, true);
            }

            // Subscribes to user info refreshes only while the socket is valid. The handler
            // recomputes the tip, because the free or paid state it depends on can change.
            if (!AirSocket.Shares.Invalid()) {
                AirSocket.Shares.User.OnUserInfoRefresh += settxtDownloadVideoTipState;
            }

            ((ActionTextField)(object)this.lblGuidTip).Activated -= lblGuidTip_Activated;
            ((ActionTextField)(object)this.lblGuidTip).Activated += lblGuidTip_Activated;
        }

        void lblGuidTip_Activated(object sender, EventArgs e)
        {
            // AllowsLinkUrl is set by showGuidTip only when the current tip text contained a link
            // node, so clicks on plain tips do nothing.
            if (((ActionTextField)(object)this.lblGuidTip).AllowsLinkUrl) {
                AirHelper.OpenUrl(AirSetting.UrlDevice6xAuthorizeHelp);
            }
        }
        #region Method

        #region 11，专属手机备份文件下载中，提示升级功能
        void settxtDownloadVideoTip()
        {
            // The delegate is built for the text view. settxtDownloadVideoTipValue later retrieves
            // it through txtDownloadVideoTip.Delegate to swap its link nodes.
            TBTextViewDelegate tbTextViewDelegate = new TBTextViewDelegate(this.txtDownloadVideoTip, true);
            tbTextViewDelegate.CustomLinkAction -= txtDownloadVideoTipDelegate_CustomLinkAction;
            tbTextViewDelegate.CustomLinkAction += txtDownloadVideoTipDelegate_CustomLinkAction;

            // LinkTextAttributes is copied into a mutable dictionary, recolored, and assigned
            // back. Assigning the dictionary back is what makes the new link color take effect.
            var attribute = this.txtDownloadVideoTip.LinkTextAttributes.MutableCopy() as NSMutableDictionary;
            attribute.SetValueForKey(ThemeColor.LinkUrlColor, NSAttributedString.ForegroundColorAttributeName);
            this.txtDownloadVideoTip.LinkTextAttributes = attribute;

            this.settxtDownloadVideoTipState();
        }

        void txtDownloadVideoTipDelegate_CustomLinkAction(object sender, EventArgs e)
        {
            // The sender is either an AttributeNode, whose Key names the action, or any other
            // object, whose lower-cased string form is used. Actions other than the three cases
            // below fall through the switch without effect.
            string action = "";
            if (sender.IsEqualOrSubclassOf<AttributeNode>()) {
                action = sender.ToObject<AttributeNode>().Key;
            } else {
                action = sender.ToString().ToLower();
            }

            switch (action) {
                case "upgrade":
                    // Reuses the shared static window when it exists and only refreshes its text
                    // and device.
                    if (_updateWin == null)
                        _updateWin = new FunctionLimitController(_device, "FunctionLimit_AirCloud_VideoBackup_Text".LocalString());
                    else
                        _updateWin.RefreshText(_device, "FunctionLimit_AirCloud_VideoBackup_Text".LocalString());

                    _updateWin.ShowWindow(null);

                    TDConnector.Shares.Collect(_device, AirModelKey.AirCloud, AirModelKey.VideoBackupUpdatePhone);
                    break;
                case "premium":
                    AirHelper.GoGarroVikPremium(AirPayFromType.VideoBackup);
                    TDConnector.Shares.Collect(_device, AirModelKey.AirCloud, AirModelKey.VideoBackupBuyPremium);
                    break;
                case "exchange":
                    AirHelper.GotoExchange(AirPayFromType.VideoBackup);
                    TDConnector.Shares.Collect(_device, AirModelKey.AirCloud, AirModelKey.VideoBackupExchange);
                    break;
            }

        }

        /// <summary>
        /// Also used as the OnUserInfoRefresh handler and from device_AppVersionChanged, so it
        /// first moves itself to the main thread. The branch order matters: both of the first two
        /// branches test IsLessGarroVik322, so the combined text must be checked first. Free users
        /// outside App Store mode get a premium text, with Video_Exchange choosing between the two
        /// variants. Every other case hides the tip.
        /// </summary>
        void settxtDownloadVideoTipState()
        {
            if (!NSThread.IsMain) {
                this.BeginInvokeOnMainThread(settxtDownloadVideoTipState);
                return;
            }

            if (AirSocket.Shares.Invalid()) {
                this.scrDownloadVideoTip.Hidden = true;
                return;
            }
            // _device is dereferenced directly here, so the controller must have been constructed
            // with a device before the tip is evaluated.
            if (this._device.IsLessGarroVik322() && AirSocket.Shares.User.IsFree && !AirConfig.Share.IsAppStoreMode) {
                this.settxtDownloadVideoTipValue("AirCloud_Update_PhoneAndPremium".LocalString());
            } else if (this._device.IsLessGarroVik322()) {
                this.settxtDownloadVideoTipValue("AirCloud_Update_Phone".LocalString());
            } else if (AirSocket.Shares.User.IsFree && !AirConfig.Share.IsAppStoreMode) {
                if (AirConfig.Share.Video_Exchange) {
                    this.settxtDownloadVideoTipValue("AirCloud_Update_Premium2".LocalString());
                } else {
                    this.settxtDownloadVideoTipValue("AirCloud_Update_Premium".LocalString());
                }

            } else {
                this.scrDownloadVideoTip.Hidden = true;
            }
        }

        void settxtDownloadVideoTipValue(string text)
        {
            // ToLinkNodes splits the text into nodes, where a node with a non-empty Key is a link.
            // The old link attributes are removed using the previous nodes' ranges before those
            // nodes are replaced on the delegate.
            var nodes = text.ToLinkNodes();
            var oldDelegate = this.txtDownloadVideoTip.Delegate == null ? null : this.txtDownloadVideoTip.Delegate as TBTextViewDelegate;
            if (oldDelegate != null && oldDelegate.AttributeNodes != null) {
                foreach (var node in oldDelegate.AttributeNodes) {
                    if (node.Key.IsNotEmpty())
                        this.txtDownloadVideoTip.TextStorage.RemoveAttribute(NSAttributedString.LinkAttributeName, new NSRange(node.Location, node.Value.Length));
                }
            }

            // Node Location values and Value lengths index into this joined plain text, so the
            // link attributes can only be added after it is set.
            this.txtDownloadVideoTip.Value = nodes.ToJoin();

            foreach (var node in nodes) {
                if (node.Key.IsNotEmpty())
                    this.txtDownloadVideoTip.TextStorage.AddAttribute(NSAttributedString.LinkAttributeName, new NSString(node.Key), new NSRange(node.Location, node.Value.Length));
            }

            if (oldDelegate != null)
                oldDelegate.AttributeNodes = nodes;

            var txtView = this.txtDownloadVideoTip.ToObject<tbTextView>();
            // The text view is resized to its content, its caret is hidden, and its text is
            // centered. The scroll view is then shown.
            txtView.FitHeight();
            txtView.AllowsDrawInsertionPoint = false;
            this.txtDownloadVideoTip.Alignment = NSTextAlignment.Center;

            this.scrDownloadVideoTip.Hidden = false;
        }
        #endregion

        #region 03,回传的状态是备份成功
        /// <summary>
        /// Switches to the cloud panel and fills it from the callback arguments. With no completed
        /// files, it shows the empty state. If some files were not backed up, it shows the
        /// backed-up and canceled counts. Otherwise it shows the completed count. Any exception,
        /// for example from a null argument, is only logged.
        /// </summary>
        void showviewCloud(AirCloudCallbackEventArgs e, bool isInit = false)
        {
            try {
                this.showSubView(this.viewCloud);

                if (e.Sender.LastCompletedFiles == 0) {
                    this.imgForCloud.Image = ResourcesHelper.GetImage("cloud_pic.png");
                    this.lblTitleForCloud.StringValue = "AirCloud_No_Backup".LocalString();
                    this.lblDescripForGuid.StringValue = "";
                } else {
                    // Example: TotalCount 120 and BackupCount 100 give cancelCount 20, so the
                    // partial message receives 100 and 20, and the plain picture is kept.
                    int cancelCount = e.TotalCount - e.BackupCount;
                    this.lblTitleForCloud.StringValue = String.Format("AirCloud_Backup_Title".LocalString(), DateTimeHelper.FormatDate(e.Sender.LastCompleteTime));
                    if (cancelCount > 0) {
                        this.lblDescripForGuid.StringValue = String.Format("AirCloud_Backup_Files_Cancel".LocalString(), e.BackupCount, cancelCount);
                        this.imgForCloud.Image = ResourcesHelper.GetImage("cloud_pic.png");
                    } else {
                        this.lblDescripForGuid.StringValue = String.Format("AirCloud_Backup_Files".LocalString(), e.Sender.LastCompletedFiles);
                        // The completion image appears only after a live run that backed something
                        // up. It does not appear on the first display or when the run backed up
                        // nothing.
                        if (isInit || e.BackupCount == 0) {
                            this.imgForCloud.Image = ResourcesHelper.GetImage("cloud_pic.png");
                        } else {
                            this.imgForCloud.Image = ResourcesHelper.GetImage("cloud_complete.png");
                        }
                    }
                }
            } catch(Exception ex) {
                Log.Warning(ex, "AirCloudViewController.showviewCloud");
            }
        }

        #endregion

        #region 立即备份
        /// <summary>
        /// The same button starts a backup or, while one is running, asks whether to cancel it. The
        /// start path has three cases: an old device gets the feature-limit window, a WAN
        /// connection gets a network tip, and otherwise an asynchronous CanbeBackup check runs
        /// first.
        /// </summary>
        void btnDoneForCloud_Activated(object sender, EventArgs e)
        {
            var airCloud = AirCloudManager.Shares.GetItem(_device);
            if (airCloud.State == AirCloudStateEnum.Running) {
                TDConnector.Shares.Collect(Device, AirModelKey.AirCloud, AirModelKey.CancelBackup);
                var alert = new AirAlert("", "AirCloud_Continue_Button_Title".LocalString(), "AIrCloud_Cancel_Button_Title".LocalString(), "AirCloud_Cancel_Backup_Prompt".LocalString()) {
                    Icon = ResourcesHelper.GetImage("warn.png"),
                    Action = delegate(nint code) {
                        // Any button other than the default cancels the backup with the User
                        // reason. The default button continues the backup and only records that
                        // choice.
                        if (code != AirAlert.DefaultButton) {
                            TDConnector.Shares.Collect(Device, AirModelKey.AirCloud, AirModelKey.ComfirmCancelBackup);
                            airCloud.Cancel(AirCloudCancelEnum.User);
                        } else {
                            TDConnector.Shares.Collect(Device, AirModelKey.AirCloud, AirModelKey.ContinueBackup);
                        }
                    }
                };
                // The alert is handed to AirSocket.Shares.OnCallBack as a NewAlert message instead
                // of being shown here.
                AirSocket.Shares.OnCallBack(AirMsgType.NewAlert, alert);

                // Returning here stops a running backup from reaching the start path below.
                return;
            }

            TDConnector.Shares.Collect(Device, AirModelKey.AirCloud, AirModelKey.StartBackup);

            if (_device.IsLessGarroVik321()) {
                if (_updateWin == null)
                    _updateWin = new FunctionLimitController(_device, "FunctionLimit_AirCloud_Text".LocalString());
                else
                    _updateWin.RefreshText(_device, "FunctionLimit_AirCloud_Text".LocalString());

                _updateWin.ShowWindow(null);
            } else if (_device.Status == AirDeviceStatus.Wan) {
                this.showGuidTip(this.viewCloud, this.btnDoneForCloud, "AirCloud_Backup_Diff_Network".LocalString());
            } else {
                // The button is disabled and the loading indicator shown (an empty tip) while the
                // check runs, so repeated clicks cannot start overlapping checks.
                this.btnDoneForCloud.Enabled = false;
                showGuidTip(this.viewCloud, this.btnDoneForCloud, "");
                ThreadManager.Shares.Start("checkcloudsetting", () => {
                    string deviceID = AirSocket.Shares.DeviceID;
                    // CanbeBackup blocks on this worker thread. Results -1 to -4 map to a tip and,
                    // except where noted, a stat code. Any other value allows the backup to start.
                    int ret = airCloud.CanbeBackup(deviceID);
                    if (_isDisposed)
                        return;
                    this.BeginInvokeOnMainThread(delegate() {
                        // Back on the main thread, the button is re-enabled and the loading
                        // indicator hidden before any error tip replaces it.
                        this.btnDoneForCloud.Enabled = true;
                        this.hideGuidTip();

                        AirCloudStatEnum errorCode = AirCloudStatEnum.None;
                        string guidTip = "";
                        if (ret == -1) {
                            errorCode = AirCloudStatEnum.AirCloudPhoneNoSetting;
                            guidTip = "AirCloud_Backup_NoSetting".LocalString();
                        } else if (ret == -2) {
                            errorCode = AirCloudStatEnum.AirCloudFobidden;
                            guidTip = "AirCloud_Backup_Setting_Client_Error".LocalString();
                        } else if (ret == -3) {
                            errorCode = AirCloudStatEnum.AirCloudLinkFailed;
                            guidTip = "AirIME_Guid_Tip_Failure".LocalString();
                        } else if (ret == -4) {
                            // Here -4 is reported as a link failure. The phone guide handler shows
                            // the same tip for -4 but sends no stat.
                            errorCode = AirCloudStatEnum.AirCloudLinkFailed;
                            guidTip = "Common_Device_Link_GuidForAirCloud".LocalString();
                        } else {
                            // Only start from the idle state (None). The state may have changed
                            // during the check.
                            if (airCloud.State == AirCloudStateEnum.None) {
                                airCloud.Start();
                            }
                        }
                        if (guidTip.IsNotEmpty()) {
                            this.showGuidTip(this.viewCloud, this.btnDoneForCloud, guidTip);
                        }
                        if (errorCode != AirCloudStatEnum.None) {
                            sendAirCloudStat(errorCode, 0, 0, 0, 0, 0, 0);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Packs the counts into compact JSON with the keys count, video_count, size, video_size
        /// and duration. Duration is truncated to a whole number, so 12.7 becomes 12. The JSON is
        /// passed to AirDataCollector together with the current user, this device and fromType.
        /// </summary>
        void sendAirCloudStat(AirCloudStatEnum errorCode, int imageCount, int videoCount, long imageSize, long videoSize, float totalTimes, int fromType)
        {
            JObject vds = new JObject();
            vds.Add("count", JToken.FromObject(imageCount));
            vds.Add("video_count", JToken.FromObject(videoCount));
            vds.Add("size", JToken.FromObject(imageSize));
            vds.Add("video_size", JToken.FromObject(videoSize));
            vds.Add("duration", JToken.FromObject((long)totalTimes));
            string vds_json = vds.ToString(Newtonsoft.Json.Formatting.None);
            AirDataCollector.Instance.SendAirCloudStat(errorCode, AirSocket.Shares.User, this._device, vds_json, false, fromType);
        }
        #endregion

        #region 扫码页面
        /// <summary>
        /// 下一步
        /// </summary>
        void btnNextDoneForPhoneGuid_Activated(object sender, EventArgs e)
        {
            // Skips the setting check. It clears a text tip, but not a loading tip, and returns to
            // the first guide panel.
            TDConnector.Shares.Collect(Device, AirModelKey.AirCloud, AirModelKey.AirCloudSkipSetting);

            this.hideGuidTip(false);
            this.showSubView(this.viewFirstGuid);
        }

        /// <summary>
        /// 完成
        /// </summary>
        void btnDoneForPhoneGuid_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(Device, AirModelKey.AirCloud, AirModelKey.AirCloudSettingComplete);
            // Both guide buttons stay disabled, with the loading indicator showing, until the
            // check's result is posted back.
            this.btnDoneForPhoneGuid.Enabled = false;
            this.btnNextDoneForPhoneGuid.Enabled = false;
            showGuidTip(this.viewPhoneGuid, this.btnDoneForPhoneGuid, "");

            ThreadManager.Shares.Start("checkcloudsetting", () => {
                string deviceID = AirSocket.Shares.DeviceID;
                // The adapter is looked up on the worker thread for this device and then checked
                // with the socket's current DeviceID.
                AirCloudAdapter airCloud = AirCloudManager.Shares.GetItem(_device);
                int ret = airCloud.CanbeBackup(deviceID);
                if (_isDisposed)
                    return;
                this.BeginInvokeOnMainThread(() => {
                    this.btnDoneForPhoneGuid.Enabled = true;
                    this.btnNextDoneForPhoneGuid.Enabled = true;

                    hideGuidTip();

                    AirCloudStatEnum errorCode = AirCloudStatEnum.None;
                    string guidTip = "";
                    if (ret == -1) {
                        errorCode = AirCloudStatEnum.AirCloudPhoneNoSetting;
                        guidTip = "AirCloud_Backup_NoSetting".LocalString();
                    } else if (ret == -2) {
                        errorCode = AirCloudStatEnum.AirCloudFobidden;
                        guidTip = "AirCloud_Backup_Setting_Client_Error".LocalString();
                    } else if (ret == -3) {
                        errorCode = AirCloudStatEnum.AirCloudLinkFailed;
                        guidTip = "AirIME_Guid_Tip_Failure".LocalString();
                    } else if (ret == -4) {
                        guidTip = "Common_Device_Link_GuidForAirCloud".LocalString();
                    } else {
                        // On success, the device's guide flag is stored as "1". initControls
                        // compares the flag with 0, so later openings go straight to the cloud
                        // panel.
                        AirConfig.Share.SetAirCloudPhoneSettingGuid(this.Device.DeviceID, "1");
                        showSubView(this.viewCloud);
                    }

                    if (guidTip.IsNotEmpty()) {
                        this.showGuidTip(this.viewPhoneGuid, this.btnDoneForPhoneGuid, guidTip);
                    }
                    if (errorCode != AirCloudStatEnum.None) {
                        sendAirCloudStat(errorCode, 0, 0, 0, 0, 0, 0);
                    }
                });
            });
        }
        #endregion

        #region 首页页
        void btnDoneForFirstGuid_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(Device, AirModelKey.AirCloud, AirModelKey.BackupNow);
            // Old devices get the feature-limit window. Other devices continue to the
            // phone-setting guide.
            if (_device.IsLessGarroVik321()) {
                if (_updateWin == null)
                    _updateWin = new FunctionLimitController(_device, "FunctionLimit_AirCloud_Text".LocalString());
                else
                    _updateWin.RefreshText(_device, "FunctionLimit_AirCloud_Text".LocalString());

                _updateWin.ShowWindow(null);

            } else {
                this.showSubView(this.viewPhoneGuid);

            }
        }
        #endregion

        #region 03,备份设置
        void btnOpenForCloud_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(Device, AirModelKey.AirCloud, AirModelKey.OpenBackupFolder);
            // Clears any text tip but not a loading tip. The backup folder path from the device's
            // adapter is then selected in the system file viewer.
            this.hideGuidTip(false);

            NSWorkspace.SharedWorkspace.SelectFile(AirCloudManager.Shares.GetItem(_device).AirCloudBackupPath, "");
        }
        #endregion

        /// <summary>
        /// Adds the view to View and centers it using View's frame size. Example: a 600x400 View
        /// and a 400x300 panel give origin (100, 50).
        /// </summary>
        void addSubView(NSView subView)
        {
            var bound = this.View.Frame;
            View.AddSubview(subView);

            subView.SetFrameOrigin(new CGPoint((bound.Width - subView.Frame.Width) / 2, ((bound.Height - subView.Frame.Height) / 2)).ToInt());
        }

        void showSubView(NSView subView)
        {
            // Hides every direct subview of View, not just the three panels. Anything else added
            // directly to View would be hidden as well.
            foreach (var item in this.View.Subviews)
            {
                item.Hidden = true;
            }

            subView.Hidden = false;
        }

        /// <summary>
        /// Places the single shared tip view inside subView. An empty tip shows a fixed 90x31 box
        /// with the animated indicator (Tag 1). Any other text shows a label box sized to the text
        /// (Tag 0). y is half the space below the button; on the cloud panel, 10 is added while the
        /// download tip is visible. Example: button Top 80 and tip height 31 give (80 - 31) / 2 =
        /// 24.5, truncated to 24, or 34 with the offset.
        /// </summary>
        void showGuidTip(NSView subView, NSButton btn, string tip = "")
        {
            float y = 0;
            if (subView == this.viewCloud) {
                y = (int)((btn.Frame.Top - this.viewGuidTip.Frame.Height) / 2 + (this.scrDownloadVideoTip.Hidden ? 0 : 10));
            } else {
                y = (int)((btn.Frame.Top - this.viewGuidTip.Frame.Height) / 2);
            }
            this.viewGuidTip.Hidden = false;
            // One tip view is shared by all panels, so it is detached from its previous panel
            // before being added to this one.
            if (this.viewGuidTip.Superview != null) {
                this.viewGuidTip.RemoveFromSuperview();
            }
            subView.AddSubview(this.viewGuidTip);

            bool isShowLoading = tip.IsEmpty();
            // The Tag records which mode is showing. hideGuidTip(bool) relies on it to hide only a
            // loading tip or only a text tip.
            this.imgGuidTip.Tag = isShowLoading ? 1 : 0;
            if(isShowLoading) {
                this.viewGuidTip.SetFrameSize(new CGSize(90, 31));
                this.viewGuidTip.SetFrameOrigin(new CGPoint((int)((subView.Frame.Width - this.viewGuidTip.Frame.Width) / 2), y).ToInt());
            } else {
                // Link markup is stripped for display. Link clicks are enabled only when at least
                // one node carries a Key.
                var attrs = tip.ToLinkNodes();
                tip = attrs.ToJoin();
                this.lblGuidTip.StringValue = tip;
                this.lblGuidTip.SizeToFit();
                ((ActionTextField)(object)this.lblGuidTip).AllowsLinkUrl = attrs.Any(a => a.Key.IsNotEmpty());
                // Text wider than the panel width minus 40 is cut to that width, and the full text
                // is moved into the tooltip. Shorter text clears any earlier tooltip.
                if (this.lblGuidTip.AttributedStringValue.Size.Width > (float)this.viewGuidTip.Superview.Frame.Width - 40) {
                    this.lblGuidTip.SetFrameSize(new CGSize((float)this.viewGuidTip.Superview.Frame.Width - 40, this.lblGuidTip.Frame.Height).ToInt());
                    this.lblGuidTip.ToolTip = tip;
                } else {
                    this.lblGuidTip.ToolTip = "";
                }

                nfloat w = 0;
                nfloat h = this.viewGuidTip.Frame.Height;
                // The box is the label width plus 20 and is centered in the panel. Example: a
                // 180-point label in a 500-point panel gives a 200-point box at x = 150. The label
                // is then centered inside the box, one point higher.
                w = (nfloat)((int)this.lblGuidTip.Frame.Width + 20);
                var viewBound = new CGRect(new CGPoint((subView.Frame.Width - w) / 2, y), new CGSize(w, h)).ToInt();
                this.viewGuidTip.Frame = viewBound;

                w = this.lblGuidTip.Frame.Width;
                this.lblGuidTip.SetFrameOrigin(new CGPoint((viewBound.Width - w) / 2, (float)(viewBound.Height - this.lblGuidTip.Frame.Height) / 2 + 1).ToInt());
            }

            this.lblGuidTip.Hidden = isShowLoading;
            this.imgGuidTip.Hidden = !isShowLoading;

            // The background image is resized to the box and rebuilt for its current width on
            // every call, because the box size differs between the two modes.
            this.imgGuidTipBg.SetFrameSize(this.viewGuidTip.Frame.Size);
            this.imgGuidTipBg.SetFrameOrigin(new CGPoint(0, 0));
            this.imgGuidTipBg.Image = ResourcesHelper.GetImage("ime_tip_bg.png").GetThreePartImage(this.imgGuidTipBg.Frame.Width, 15, 15);
        }

        void hideGuidTip(bool hideAnimates)
        {
            // true hides the tip only if it is the loading indicator (Tag 1); false hides it only
            // if it is a text tip (Tag 0). For example, Ended clears a leftover spinner but keeps
            // an error message, while Next and Open folder do the reverse.
            if (hideAnimates) {
                if (this.imgGuidTip.Tag == 1) {
                    this.viewGuidTip.Hidden = true;
                }
            } else {
                if (this.imgGuidTip.Tag == 0) {
                    this.viewGuidTip.Hidden = true;
                }
            }
        }

        void hideGuidTip()
        {
            // Hides the tip whatever mode it is in.
            this.viewGuidTip.Hidden = true;
        }
        #endregion

        #region AirCloudCallBack
        /// <summary>
        /// Adapter callback. Callbacks whose sender device differs from this controller's device
        /// are logged and ignored. Each callback type updates the cloud panel. Every type except
        /// Begining, Ended and Progress sets a stat code, which is sent at the end together with
        /// the copied counts, sizes and duration.
        /// </summary>
        void airCloud_CallBack(AirCloudCallbackEventArgs e)
        {
            if (!this._device.Equals(e.Sender.Device)) {
                Log.Information("AirCloud -> _device = {0}, Cloud.Device= {1}", _device.Name, e.Sender.Device.Info);
                return;
            }

            int imageCount = 0;
            int videoCount = 0;
            int fromType = 0;
            long imageSize = 0L;
            long videoSize = 0L;
            float totalTimes = 0;
            AirCloudStatEnum errorCode = AirCloudStatEnum.None;

            imageCount = e.ImageCount;
            videoCount = e.VideoCount;
            imageSize = e.ImageSize;
            videoSize = e.VideoSize;
            totalTimes = (float)e.BackupTimes;
            switch (e.CallbackType) {
                // Start of a run. The button becomes the cancel button. If the guide flag is still
                // 0, it is set to "1", so a backup started elsewhere also skips the guides next
                // time.
                case AirCloudType.Begining:
                    this.hideGuidTip();
                    this.btnDoneForCloud.Enabled = true;
                    this.btnDoneForCloud.Title = "AirCloud_Cancel_Backup".LocalString();
                    this.lblTitleForCloud.StringValue = "AirCloud_Backup_Is_Preparing".LocalString();
                    this.imgForCloud.Image = ResourcesHelper.GetImage("cloud_pic.png");
                    this.lblDescripForGuid.StringValue = "";
                    if (AirConfig.Share.GetAirCloudPhoneSettingGuid(Device.DeviceID) == 0) {
                        AirConfig.Share.SetAirCloudPhoneSettingGuid(Device.DeviceID, "1");
                    }
                    showSubView(this.viewCloud);
                    break;
                case AirCloudType.Running:
                    fromType = e.FromType;
                    errorCode = AirCloudStatEnum.AirCloudStartBackup;
                    // Switches to the animated image and records the start, with the run's
                    // FromType, for statistics.
                    this.imgForCloud.Image = ResourcesHelper.GetResourceGifImage("cloud_in_backup");
                    this.showInBackup(e);
                    break;
                case AirCloudType.Ended:
                    // Ending removes any loading indicator, such as the one shown after Canceled.
                    // It then restores the start button and shows the summary.
                    this.hideGuidTip(true);
                    doBackupComplete(e);
                    break;
                case AirCloudType.Disconnected:
                    errorCode = AirCloudStatEnum.AirCloudNetworkDiff;
                    showGuidTip(this.viewCloud, this.btnDoneForCloud, "AirCloud_Backup_Diff_Network".LocalString());
                    break;
                case AirCloudType.Progress:
                    this.showInBackup(e);
                    break;
                case AirCloudType.DownloadLinkFail:
                    errorCode = AirCloudStatEnum.AirCloudDownloadLinkFail;
                    showGuidTip(this.viewCloud, this.btnDoneForCloud, "AirCloud_Backup_Download_Fail".LocalString());
                    break;
                case AirCloudType.WriteFileError:
                    errorCode = AirCloudStatEnum.AirCloudWriteFileError;
                    showGuidTip(this.viewCloud, this.btnDoneForCloud, "AirCloud_Backup_IO_Error".LocalString());
                    break;
                case AirCloudType.LinkFailed:
                    errorCode = AirCloudStatEnum.AirCloudLinkFailed;
                    showGuidTip(this.viewCloud, this.btnDoneForCloud, "AirIME_Guid_Tip_Failure".LocalString());
                    break;
                // These four types only report a stat code and leave the panel as it is.
                case AirCloudType.DownloadFail:
                    errorCode = AirCloudStatEnum.AirCloudDownloadFail;
                    break;
                case AirCloudType.Failure:
                    errorCode = AirCloudStatEnum.AirCloudBackupFailed;
                    break;
                case AirCloudType.GetUTSFail:
                    errorCode = AirCloudStatEnum.AirCloudGetUTSFail;
                    break;
                case AirCloudType.Incomplete:
                    errorCode = AirCloudStatEnum.AirCloudIncomplete;
                    break;
                case AirCloudType.Canceled:
                    // Automatic cancels add 10 to the FromType. Example: an automatic cancel with
                    // FromType 2 reports 12, while a manual one reports 2. The button stays
                    // disabled behind a loading indicator until Ended re-enables it.
                    fromType = e.IsAuto ? 10 : 0;
                    fromType += e.FromType;
                    errorCode = AirCloudStatEnum.AirCloudBackupCancel;
                    this.btnDoneForCloud.Enabled = false;
                    showGuidTip(this.viewCloud, this.btnDoneForCloud, "");

                    break;
                case AirCloudType.Completed:
                    errorCode = AirCloudStatEnum.AirCloudBackupComplete;
                    break;
                case AirCloudType.UpToDate:
                    // When nothing needs backing up, the button is disabled and a message is
                    // shown. NoFiles reports the same stat code but leaves the button enabled.
                    this.btnDoneForCloud.Enabled = false;
                    errorCode = AirCloudStatEnum.AirCloudUpToDate;
                    showGuidTip(this.viewCloud, this.btnDoneForCloud, "AirCloud_dont_neet_to_backup".LocalString());
                    break;
                case AirCloudType.NoFiles:
                    errorCode = AirCloudStatEnum.AirCloudUpToDate;
                    showGuidTip(this.viewCloud, this.btnDoneForCloud, "AirCloud_Backup_NoFiles".LocalString());
                    break;
            }
            if (errorCode != AirCloudStatEnum.None) {
                sendAirCloudStat(errorCode, imageCount, videoCount, imageSize, videoSize, totalTimes, fromType);
            }
        }

        void doBackupComplete(AirCloudCallbackEventArgs e)
        {
            // Restores the start button. showviewCloud is then called without isInit, so a run
            // that backed up files can show the completion image.
            this.btnDoneForCloud.Enabled = true;
            this.btnDoneForCloud.Title = "AirCloud_Backup_Immediately".LocalString();

            this.showviewCloud(e);
        }

        /// <summary>
        /// With isInit, used when the controller opens during a running backup, it also switches to
        /// the cloud panel and sets the preparing title, the cancel button title and the animated
        /// image. The percentage uses integer division and is floored at 1. Example: Progress 3 of
        /// TotalCount 400 gives 300 / 400 = 0, which is shown as 1; 200 of 400 gives 50. A
        /// TotalCount of 0 skips the labels and avoids dividing by zero.
        /// </summary>
        void showInBackup(AirCloudCallbackEventArgs e, bool isInit = false)
        {
            if (isInit) {
                this.showSubView(this.viewCloud);
                this.lblTitleForCloud.StringValue = "AirCloud_Backup_Is_Preparing".LocalString();
                this.btnDoneForCloud.Title = "AirCloud_Cancel_Backup".LocalString();
                this.imgForCloud.Image = ResourcesHelper.GetResourceGifImage("cloud_in_backup");
            }
            if (e.TotalCount != 0) {
                int progress = e.Progress * 100 / e.TotalCount;
                if (progress < 1) {
                    progress = 1;
                }
                this.lblTitleForCloud.StringValue = string.Format("AirCloud_backup_progress".LocalString(), progress);
                this.lblDescripForGuid.StringValue = string.Format("AirCloud_backup_files_progress".LocalString(), e.BackupCount, e.TotalCount);
            }
        }
        #endregion
        #endregion
    }
}
