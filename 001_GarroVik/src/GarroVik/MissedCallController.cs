/*
 * Drives a floating missed-call notification panel built from an AirCallState. Constructing it
 * loads the MissedCall nib, shows the panel through the main window and registers it with the main
 * controller under a timestamp key. AwakeFromNib then sets titles and runs initControls, which
 * styles and positions the panel and renders the notification. Several contacts produce a
 * clickable list with per-contact counts, while one contact goes straight to a detail view of
 * company, number or name, device and photo. Clicking a list entry switches to detail and OK
 * switches back, with _blnShowDetail deciding how Refresh redraws. Closing goes through WhenClose
 * and removes the registry entry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using WebSocket4Net;

namespace GarroVik
{
    [Register ("MissedCallController")]
    public class MissedCallController : NSWindowController, ICWindow, IWindowController
    {
        /// <summary>
        /// Socket passed to the third constructor; when it is null, the airSocket property falls
        /// back to AirSocket.Shares on first use.
        /// </summary>
        private AirSocket _socket = null;
      

        #region UI输出口定义
        [Outlet]
        private NSButton btnClose { get; set; }
        [Outlet]
        private NSButton btnReturnOk { get; set; }
        [Outlet]
        private NSImageView imgPerson { get; set; }
        [Outlet]
        private NSTextField lblBusiness { get; set; }
        [Outlet]
        private NSTextField lblCallFrom2 { get; set; }
        [Outlet]
        private NSTextField lblCallNumber { get; set; }
        [Outlet]
        private NSTextField lblMissCallTitle { get; set; }
        [Outlet]
        private NSView viewCallDig { get; set; }
        [Outlet]
        private NSView viewPersonDetail { get; set; }
        /// <summary>
        /// Disposes and clears each outlet in turn; the null checks let it run more than once.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }
            if (btnReturnOk != null)
            {
                btnReturnOk.Dispose();
                btnReturnOk = null;
            }
            if (imgPerson != null)
            {
                imgPerson.Dispose();
                imgPerson = null;
            }
            if (lblBusiness != null)
            {
                lblBusiness.Dispose();
                lblBusiness = null;
            }
            if (lblCallFrom2 != null)
            {
                lblCallFrom2.Dispose();
                lblCallFrom2 = null;
            }
            if (lblCallNumber != null)
            {
                lblCallNumber.Dispose();
                lblCallNumber = null;
            }
            if (lblMissCallTitle != null)
            {
                lblMissCallTitle.Dispose();
                lblMissCallTitle = null;
            }
            if (viewCallDig != null)
            {
                viewCallDig.Dispose();
                viewCallDig = null;
            }
            if (viewPersonDetail != null)
            {
                viewPersonDetail.Dispose();
                viewPersonDetail = null;
            }
        }
        #endregion

        #region === 变量 ===
        /// <summary>
        /// Window frame for list mode; btnContact_Action and btnReturnOk_Action use its height to
        /// switch between the list size and the detail size.
        /// </summary>
        private CGRect _rtShowContentFrame = CGRect.Empty;
        /// <summary>
        /// Detail-mode frame; only its Width and Height are read, and its Height is
        /// _cntShowDetailHeight.
        /// </summary>
        private CGRect _rtShowDetailFrame = CGRect.Empty;
        /// <summary>
        /// Frame loaded from the nib, the baseline refreshSize compares a grown list against.
        /// </summary>
        private CGRect _rtInitialFrame = CGRect.Empty;
        /// <summary>
        /// Sum of MissCount over all listed contacts, shown in the title when returning from the
        /// detail view.
        /// </summary>
        int _intTotalMissCall = 0;
        /// <summary>
        /// True while one contact's detail is shown; Refresh then rebuilds the hidden list through
        /// refreshSize instead of redrawing the whole panel.
        /// </summary>
        bool _blnShowDetail = false;
        /// <summary>
        /// Layout sizes in points: list height is 38 for the title, plus 20 per contact, plus 10 at
        /// the bottom, so three contacts give 108; detail mode is 130 tall.
        /// </summary>
        const float _cntBottomHeight = 10f;
        const float _cntTopHeight = 38f;
        const float _cntButtonHeight = 20f;
        const float _cntShowDetailHeight = 130f;
        /// <summary>
        /// Main window controller, cast to IMainWindow to add and remove this controller from its
        /// registry of notification controllers keyed by Identifier.
        /// </summary>
        NSWindowController _mainController = null;
        /// <summary>
        /// Latest notification; methods cast it to AirCallState, and any other type makes the cast
        /// null, so rendering throws and the error is logged.
        /// </summary>
        object _airNotify = null;
        #endregion


        #region 窗体属性
        public NSWindowController MainController
        {
            get {
                return _mainController;
            }
            set {
                _mainController = value;
            }
        }

        /// <summary>
        /// Registry key, set in Initialize from the current Unix time in milliseconds.
        /// </summary>
        string _identifier = "";
        public string Identifier
        {
            get {
                return _identifier;
            }
            set {
                _identifier = value;
            }
        }
        public object Notify
        {
            get {
                return _airNotify;
            }
            set {
                _airNotify = value;
            }
        }
        #endregion

        #region === 初始化 ===
        /// <summary>
        /// Pins the window to the top-right of the first screen, just below the status bar; a
        /// 1440x900 screen, a 300x90 window and a 22-point bar give origin (1140, 786).
        /// </summary>
        private void setFrameOrigin()
        {
            var screenSize = NSScreen.Screens[0].Frame;
            var frame = Window.Frame;
            frame.X = screenSize.Width - frame.Width;
            frame.Y = screenSize.Height - frame.Height - NSStatusBar.SystemStatusBar.Thickness - 2;

            Window.SetFrame(frame, false, true);
        }
        /// <summary>
        /// Runs once from AwakeFromNib, after the titles are set: records the nib frame as both the
        /// initial and the list frame, and styles the panel to float at status level on every space
        /// and over full-screen apps. It then positions the panel, wires the buttons and renders
        /// _airNotify.
        /// </summary>
        private void initControls()
        {
            var rt_screen = NSScreen.Screens[0].Frame;
            var rtInitialWindow = Window.Frame;
            using (var pool = new NSAutoreleasePool()) {
                _rtShowDetailFrame = new CGRect(rtInitialWindow.X, rtInitialWindow.Top, rtInitialWindow.Width, _cntShowDetailHeight);
                _rtInitialFrame = rtInitialWindow;
                _rtShowContentFrame = rtInitialWindow;
                NSPanel notifyPanel = Window;
                notifyPanel.BackgroundColor = NSColor.Clear;
                notifyPanel.Level = NSWindowLevel.Status;
                notifyPanel.BecomesKeyOnlyIfNeeded = true;
                (notifyPanel.ContentView as BackgroundView).BackgroundColor = ThemeColor.PanelBackgroundColor;
                notifyPanel.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces | NSWindowCollectionBehavior.Stationary | NSWindowCollectionBehavior.FullScreenAuxiliary;
                ShouldCascadeWindows = false;
                Window.UseAquaAppearnce();
                setFrameOrigin();
                ((tbSpecialButton)btnReturnOk).DrawLineBorder = DrawLineBorder_Enum.Top;
                imgPerson.Image = NSImage.ImageNamed(NSImageName.User);
                // btnClose is treated as the custom button type so it gets hover and normal close
                // images without a pressed background.
                tbSpecialButton btnNull = btnClose.ToObject<tbSpecialButton>();
                btnNull.CanMouseDownBackground = false;
                btnNull.MouseHoverImage = ResourcesHelper.GetImage("closed2-h.png");
                btnNull.MouseExitImage = ResourcesHelper.GetImage("closed2.png");
                btnClose.Activated += new EventHandler(btnClose_Action);
                btnReturnOk.Activated += new EventHandler(btnReturnOk_Action);
                // On close the frame is animated to zero width at the right edge of the screen the
                // window is on, or of the first screen if it has none, so the panel collapses out
                // of view; errors are only logged.
                Window.WillClose += (sender, e) => {
                    try {
                        var rtClose = Window.Frame;
                        if (Window.Screen != null) {
                            rt_screen = Window.Screen.Frame;
                        }

                        rtClose.X = rt_screen.Width;
                        rtClose.Width = 0;
                        Window.SetFrame(rtClose, true, true);
                        Window.ReleasedWhenClosed = true;
                    }
                    catch (Exception ex) {
                        Log.Warning(ex, "MissedController.WillClose");
                    }
                };
                // Renders the notification passed to the constructor, so it must already be in
                // _airNotify at this point.
                displayContent(_airNotify);
            }
        }

        /// <summary>
        /// Records the close through TDConnector before closing the window and removing it from the
        /// registry.
        /// </summary>
        void btnClose_Action(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.CloseMissedCall, "", FunctionSucceed.None);
            CloseWindow();
        }
        /// <summary>
        /// Used by Refresh while detail mode is shown: rebuilds the hidden contact list and the
        /// total without changing visibility or the window frame, so btnReturnOk_Action can later
        /// restore the new list size.
        /// </summary>
        private void refreshSize(object notify)
        {
            try {
                AirCallState callState = notify as AirCallState;
                this._airNotify = notify;
                var rt = Window.Frame;
                var rt2 = viewCallDig.Frame;
                float intRowHeight, intTotalHeight, intButtonHeight;
                intRowHeight = 0;
                intButtonHeight = 0;
                intTotalHeight = 0;
                int count = callState.Contacts.Count;
                _intTotalMissCall = 0;
                if (count > 0) {
                    // 对于提示内容较多的情况, 调整窗体的大小
                    if (count > 1) {
                        intRowHeight = _cntTopHeight;
                        intButtonHeight = count * _cntButtonHeight;
                        intTotalHeight = intRowHeight + intButtonHeight + _cntBottomHeight;
                        // Only a list taller than the nib frame records a new list frame. Four
                        // contacts need 38+80+10=128, which replaces any smaller initial height,
                        // while shorter lists keep the previous _rtShowContentFrame.
                        if (intTotalHeight > _rtInitialFrame.Height) {
                            rt = new CGRect(rt.X, rt.Y, _rtInitialFrame.Width, intTotalHeight);
                            _rtShowContentFrame = rt;
                            viewCallDig.SetFrameSize(new CGSize(rt2.Width, intButtonHeight));
                            // Here the list sits on the bottom margin, unlike displayContent,
                            // which hangs it under the title.
                            viewCallDig.SetFrameOrigin(new CGPoint(rt2.X, _cntBottomHeight));
                        }

                        // Clearing the subviews first stops buttons from an earlier notification
                        // from piling up.
                        viewCallDig.Subviews = new NSView[0];
                        for (int i = 0; i < count; i++) {
                            PhoneContact contact = callState.Contacts[i];
                            _intTotalMissCall += contact.MissCount;
                            tbSpecialButton btn = new tbSpecialButton();
                            // Rows are laid out from the top: contact i sits at (count - i - 1) *
                            // 20, so with three contacts, indices 0, 1 and 2 land at y 40, 20 and
                            // 0.
                            btn.SetFrameOrigin(new CGPoint(0, (count - i - 1) * _cntButtonHeight));
                            btn.Cell.FocusRingType = NSFocusRingType.None;
                            // A first name equal to unknown, ignoring case, shows the phone number
                            // instead.
                            if (String.Compare(contact.FirstName, "unknown", true) == 0) {
                                btn.Title = contact.PhoneNumber;
                            }
                            else {
                                btn.Title = contact.FirstName;
                            }
                            btn.NormalTextColor = ThemeColor.DoderBlue;
                            btn.MouseHoverTextColor = ThemeColor.DoderBlue;
                            btn.CanMouseHoverBackground = false;
                            btn.CanMouseDownBackground = false;
                            btn.Alignment = NSTextAlignment.Left;
                            btn.ImagePosition = NSCellImagePosition.NoImage;
                            btn.Font = ThemeFont.SystemFontOfSize(14);
                            // Tag stores the contact index so btnContact_Action can find the same
                            // contact in _airNotify.
                            btn.Tag = i;
                            btn.Activated += new EventHandler(btnContact_Action);
                            btn.AddHandCursor = true;
                            // The button is only as wide as its title, so the count label placed
                            // after it follows the text directly.
                            CGSize textSize = btn.GetTextSize(btn.Title);
                            btn.SetFrameSize(new CGSize(textSize.Width, _cntButtonHeight));
                            viewCallDig.AddSubview(btn);

                            NSTextField lbl = new NSTextField();
                            lbl.Bordered = false;
                            lbl.StringValue = string.Format("({0})", contact.MissCount);
                            lbl.Editable = false;
                            lbl.TextColor = ThemeColor.Gray;
                            lbl.BackgroundColor = NSColor.Clear;
                            lbl.SetFrameSize(new CGSize(60, 16));
                            // The label starts 5 points after the button and is vertically centred
                            // on it.
                            lbl.SetFrameOrigin(new CGPoint(btn.Frame.X + btn.Frame.Width + 5, btn.Frame.Y + (btn.Frame.Height - lbl.Frame.Height) / 2).ToInt());
                            viewCallDig.AddSubview(lbl);
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.Warning(ex, "MissedCallController.refreshSize");
            }
        }
        /// <summary>
        /// Main rendering path: picks list mode for several contacts and detail mode for one,
        /// builds the list when needed, updates the title count and plays the prompt sound when it
        /// is enabled. A notification with no contacts changes no layout but can still play the
        /// sound.
        /// </summary>
        private void displayContent(object notify)
        {
            try {
                using (var pool = new NSAutoreleasePool()) {
                    AirCallState callState = notify as AirCallState;
                    this._airNotify = notify;
                    var rt = Window.Frame;
                    var rt2 = viewCallDig.Frame;
                    nfloat intRowHeight, intTotalHeight, intButtonHeight;
                    intRowHeight = 0;
                    intButtonHeight = 0;
                    intTotalHeight = 0;
                    int count = callState.Contacts.Count;
                    _intTotalMissCall = 0;
                    if (count > 0) {
                        // One contact shows the person detail and several show the list; these
                        // flags are set only when there is at least one contact.
                        viewCallDig.Hidden = (count <= 1);
                        viewPersonDetail.Hidden = !(count == 1);
                        if (count > 1) {
                            intRowHeight = _cntTopHeight;
                            intButtonHeight = count * _cntButtonHeight;
                            intTotalHeight = _cntTopHeight + intButtonHeight + _cntBottomHeight;
                            // 对于提示内容较多的情况, 调整窗体的大小
                            if (intTotalHeight > rt.Height) {
                                // Growing keeps the top edge fixed by lowering Y by the extra
                                // height: height 90 with a total of 108 moves Y down by 18. A list
                                // that fits leaves the window size unchanged.
                                rt = new CGRect(rt.X, rt.Y - (intTotalHeight - rt.Height), rt.Width, intTotalHeight);
                                this.Window.SetFrame(rt, true);
                                intRowHeight = rt.Height - (intButtonHeight + intRowHeight);
                            }
                            else {
                                intRowHeight = rt.Height - intButtonHeight - intRowHeight;
                            }
                            // Saved even when unchanged, so the detail toggle later restores this
                            // exact height.
                            _rtShowContentFrame = rt;
                            viewCallDig.SetFrameSize(new CGSize(rt2.Width, intButtonHeight));
                            // The list hangs directly below the title label, with its top edge at
                            // the label's bottom.
                            viewCallDig.SetFrameOrigin(new CGPoint(rt2.X, lblMissCallTitle.Frame.Y - intButtonHeight));

                            viewCallDig.Subviews = new NSView[0];
                            // One font instance is shared by every button and label in this pass.
                            var buttonFont = ThemeFont.SystemFontOfSize(12);
                            for (int i = 0; i < count; i++) {
                                PhoneContact contact = callState.Contacts[i];
                                _intTotalMissCall += contact.MissCount;
                                tbSpecialButton btn = new tbSpecialButton();
                                btn.Cell.FocusRingType = NSFocusRingType.None;
                                if (String.Compare(contact.FirstName, "unknown", true) == 0) {
                                    btn.Title = contact.PhoneNumber;
                                }
                                else {
                                    btn.Title = contact.FirstName;
                                }
                                btn.NormalTextColor = ThemeColor.DoderBlue;
                                btn.MouseHoverTextColor = ThemeColor.DoderBlue;
                                btn.CanMouseHoverBackground = false;
                                btn.CanMouseDownBackground = false;
                                btn.Alignment = NSTextAlignment.Left;
                                btn.ImagePosition = NSCellImagePosition.NoImage;
                                btn.Font = buttonFont;
                                btn.Tag = i;
                                btn.Activated += new EventHandler(btnContact_Action);
                                btn.AddHandCursor = true;
                                CGSize textSize = btn.GetTextSize(btn.Title);
                                btn.SetFrameSize(new CGSize(textSize.Width, _cntButtonHeight));
                                // Same top-down row order as in refreshSize.
                                btn.SetFrameOrigin(new CGPoint(0, (count - i - 1) * _cntButtonHeight));
                                viewCallDig.AddSubview(btn);

                                NSTextField lbl = new NSTextField();
                                lbl.Bordered = false;
                                lbl.Font = buttonFont;
                                lbl.StringValue = string.Format("({0})", contact.MissCount);
                                lbl.Editable = false;
                                lbl.TextColor = ThemeColor.Gray;
                                lbl.BackgroundColor = NSColor.Clear;
                                // The label is sized to its text, and its centred origin is raised
                                // by a further 1.5 points.
                                lbl.SizeToFit();
                                lbl.SetFrameOrigin(new CGPoint(btn.Frame.X + btn.Frame.Width + 5, btn.Frame.Y + (btn.Frame.Height - lbl.Frame.Height) / 2 + 1.5f).ToInt());
                                viewCallDig.AddSubview(lbl);
                            }

                            // The title shows the total number of missed calls across all
                            // contacts, not the number of contacts.
                            setlblMissCallTitle(_intTotalMissCall);
                        }
                        else {
                            // With exactly one contact the detail view is filled directly, showing
                            // the contact's name when it is known.
                            PhoneContact contact = callState.Contacts[0];
                            displayContact(contact, false);
                        }
                    }

                    //播放提示音
                    if (AirConfig.Share.TurnVoicePrompts == 1) {
                        // Plays only when the voice-prompt setting equals 1, and on every render,
                        // including list-mode refreshes.
                        tbCommon.PlaySound(ResourcesHelper.GetFile("Sound", "Message.wav"));
                    }
                }
            }
            catch (Exception ex) {
                Log.Warning(ex, "CallPhoneController.Refresh");
            }
        }
        /// <summary>
        /// Switches from the list to the clicked contact's detail: the window resizes to the detail
        /// height with its top edge fixed, so Y 700 with list height 108 becomes Y 678 with height
        /// 130. The list then hides and OK appears.
        /// </summary>
        void btnContact_Action(object sender, EventArgs e)
        {
            try {
                tbSpecialButton btn = sender as tbSpecialButton;
                // The index comes from the button Tag set when the list was built; a Tag past the
                // current contact count throws, and the error is logged.
                PhoneContact contact = (this._airNotify as AirCallState).Contacts[(int)btn.Tag];
                var rtWindow = Window.Frame;
                Window.SetFrame(new CGRect(rtWindow.X, rtWindow.Y + (_rtShowContentFrame.Height - _rtShowDetailFrame.Height), _rtShowDetailFrame.Width, _rtShowDetailFrame.Height), true, true);
                viewPersonDetail.Hidden = false;
                btnReturnOk.Hidden = false;
                viewCallDig.Hidden = true;
                _blnShowDetail = true;
                // Passing true forces the phone number line instead of the contact name.
                displayContact(contact, true);
            }
            catch (Exception ex) {
                Log.Warning(ex, "btnContact_Action");
            }
        }
        /// <summary>
        /// Numbers that begin with - or * are replaced by the localized unknown text; all others
        /// pass through unchanged.
        /// </summary>
        private string getContactPhoneNumber(string phoneNumber)
        {
            string ret = phoneNumber;
            if (phoneNumber.StartsWith("-") || phoneNumber.StartsWith("*")) {
                ret = ResourcesHelper.GetString("Common_Unknown");
            }
            return ret;
        }
        private void displayContact(PhoneContact contact, bool showPhoneNumber)
        {
            try {
                using (var pool = new NSAutoreleasePool()) {
                    AirCallState callState = _airNotify as AirCallState;
                    lblBusiness.StringValue = contact.CompanyName;
                    // An empty company name falls back to the localized unknown text.
                    if (lblBusiness.StringValue.IsEmpty())
                        lblBusiness.StringValue = ResourcesHelper.GetString("Common_Unknown");

                    // The second line shows the number when forced, when the name is empty or when
                    // the name equals unknown ignoring case; otherwise it shows the stored name.
                    if (showPhoneNumber) {
                        lblCallNumber.StringValue = getContactPhoneNumber(contact.PhoneNumber);
                    }
                    else if (contact.Name.IsEmpty()) {              //contact.Name为空 说明是本地没有该联系人 
                        lblCallNumber.StringValue = getContactPhoneNumber(contact.PhoneNumber);
                    }
                    else if (string.Compare(contact.Name, "unknown", true) == 0) {
                        lblCallNumber.StringValue = getContactPhoneNumber(contact.PhoneNumber);
                    }
                    else {
                        lblCallNumber.StringValue = contact.Name;
                    }
                    // The device origin is added only when more than one device is connected.
                    int deviceCount = airSocket.DeviceCount;
                    lblCallFrom2.StringValue = "";
                    lblCallFrom2.TextColor = ThemeColor.DarkGray;
                    if (deviceCount > 1) {
                        lblCallFrom2.StringValue = string.Format(",{0} {1}", ResourcesHelper.GetString("Common_From"), callState.Device.Name);
                        // 90 points is the width kept for the from label when space runs short.
                        // With a 250-wide call line, a 100-wide company leaves the from label 150,
                        // while a 200-wide company is cut to 160 and the from label to 90; exactly
                        // 160 keeps both fitted sizes.
                        float offset = 90;
                        lblBusiness.SizeToFit();
                        lblCallFrom2.SizeToFit();
                        CGRect businessRect = lblBusiness.Frame;
                        CGRect detailRect = lblCallNumber.Frame;

                        if (!lblCallFrom2.Hidden) {
                            if (businessRect.Width + offset < detailRect.Width) {
                                lblCallFrom2.SetFrameSize(new CGSize(detailRect.Width - businessRect.Width, lblCallFrom2.Frame.Height));
                            }
                            else if (businessRect.Width + offset > detailRect.Width) {
                                lblBusiness.SetFrameSize(new CGSize(detailRect.Width - offset, businessRect.Height));
                                lblCallFrom2.SetFrameSize(new CGSize(offset, lblCallFrom2.Frame.Height));
                            }

                            // The from label is placed right after the company label, at the same
                            // Y.
                            lblCallFrom2.SetFrameOrigin(new CGPoint(businessRect.Left + lblBusiness.Frame.Width, lblBusiness.Frame.Y));
                        }
                    }
                    else
                        lblBusiness.SetFrameSize(new CGSize(lblCallNumber.Frame.Width, lblBusiness.Frame.Height));
                    // The title shows this contact's own missed count.
                    setlblMissCallTitle(contact.MissCount);
                    // The default avatar is set first so an earlier photo is cleared before the
                    // lookup.
                    imgPerson.Image = ResourcesHelper.GetImage("icon_person_40.png");
                    if (contact.Photo != null && contact.Photo.IsValid) {
                        imgPerson.Image=ImageHelper.GetRoundImage(contact.Photo);
                    }
                    else {
                        // The cache key is the device ID followed directly by the phone number.
                        string photoKey = callState.Device.DeviceID + contact.PhoneNumber;
                        NSData photo = airSocket.GetPersonPhotoData(photoKey);
                        //从内存里取头像
                        if (photo != null) {
                            NSImage img = photo.ToImage("displayContact");
                            if (!img.Invalid()) {
                                imgPerson.Image = ImageHelper.GetRoundImage(img);
                            }
                        }
                        else
                            loadPersonPhoto(callState.Device, contact.PhoneNumber);
                    }
                }
            }
            catch (Exception e) {
                Log.Warning(e, "MissedCall.displayContact");
            }
        }

        /// <summary>
        /// Fetches the photo on a BackgroundWorker thread. On completion, a valid image replaces
        /// the avatar in rounded form, and any failure is swallowed.
        /// </summary>
        private void loadPersonPhoto(AirDevice dev, string phoneNumber)
        {
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += (sender, e) => {
                e.Result = airSocket.GetPersonPhotoData(dev, phoneNumber);
            };

            worker.RunWorkerCompleted += (sender, e) => {
                try {
                    if (e.Result != null) {
                        NSImage img = (e.Result as NSData).ToImage("loadPersonPhoto");
                        if (!img.Invalid()) {
                            imgPerson.Image = ImageHelper.GetRoundImage(img);
                        }
                    }
                }
                catch {
                }
            };

            worker.RunWorkerAsync();
        }

        #endregion

        #region === 公共方法 ===
        /// <summary>
        /// Falls back lazily to the shared AirSocket when no socket was passed in; once set, it is
        /// reused.
        /// </summary>
        private AirSocket airSocket
        {
            get {
                if (_socket == null) {
                    _socket = AirSocket.Shares;
                }
                return _socket;
            }
        }

        /// <summary>
        /// Closes the window first, then asks the main controller, if there is one, to drop this
        /// controller's Identifier entry.
        /// </summary>
        public void CloseWindow()
        {
            WhenClose(ICWindowEventArgs.Empty);
            if (_mainController != null) {
                (_mainController as IMainWindow).RemoveNotifyController(Identifier);
            }
        }
        #endregion

        #region *** CallPhoneController ***
        /// <summary>
        /// Reverse of btnContact_Action: restores the list height saved in _rtShowContentFrame with
        /// the top edge fixed and re-anchors the list under the title. It also resets the avatar
        /// and the title total and asks the socket to reset notification window positions.
        /// </summary>
        void btnReturnOk_Action(object sender, EventArgs e)
        {
            var rt = Window.Frame;
            Window.SetFrame(new CGRect(rt.X, rt.Y - (_rtShowContentFrame.Height - _rtShowDetailFrame.Height), _rtShowContentFrame.Width, _rtShowContentFrame.Height), true, true);
            viewCallDig.SetFrameOrigin(new CGPoint(viewCallDig.Frame.X, lblMissCallTitle.Frame.Y - viewCallDig.Frame.Height));
            viewCallDig.Hidden = false;
            viewPersonDetail.Hidden = true;
            btnReturnOk.Hidden = true;
            imgPerson.Image = NSImage.ImageNamed(NSImageName.User);
            _blnShowDetail = false;
            AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
            setlblMissCallTitle(_intTotalMissCall);
        }

        /// <summary>
        /// Passes the localized caption and the count as separate parts to the coloured label.
        /// </summary>
        private void setlblMissCallTitle(int count)
        {
            ((tbColorfulLabel)lblMissCallTitle).SetDisplayText(ResourcesHelper.GetString("Call_Missed_Number"), count.ToString());
        }

        #region === Public Method ===
        #endregion
        #region === Public Property ===
        bool _isBusy = false;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
            }
        }
        bool _hasDidMoved = false;
        public bool HasDidMoved
        {
            get
            {
                return _hasDidMoved;
            }
        }
        #endregion

        #region === Implement Interface ===
        /// <summary>
        /// Sets the localized OK title; AwakeFromNib calls this before initControls.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            using (var pool = new NSAutoreleasePool()) {
                btnReturnOk.Title = ResourcesHelper.GetString("Common_OK");
            }
        }
        #endregion
        #endregion







        
        #region *** ICWindow ***
        #region === Private Method ===
        #endregion

        #region === Public Method ===
        #endregion

        #region === Public Property ===
        public NSWindowController WindowController
        {
            get {
                throw new NotImplementedException();
            }
        }
        public NSViewController ViewController
        {
            get {
                throw new NotImplementedException();
            }
        }
        public string Url { get; set; }
        public string Identify
        {
            get {
                return "";
            }
        }
        #endregion

        #region === Implement Interface ===
        public void Resize(ICWindowEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void Reload(ICWindowEventArgs e)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clears the window's controller link and marks the window released on close, then closes
        /// it, which runs the WillClose handler set in initControls.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {
            //关闭窗口会让ARC自动把这个类回收导致Identifier清空
            Window.WindowController = null;
            Window.ReleasedWhenClosed = true;
            Window.Close();
        }

        public void Load(ICWindowEventArgs e)
        {
        }

        public void AddOwner(ICWindowEventArgs e)
        {
        }

        public void Active(ICWindowEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void Deactivate(ICWindowEventArgs e)
        {
            throw new NotImplementedException();
        }

        public void SendAction(string actionName, params object[] args)
        {
            throw new NotImplementedException();
        }

        public AirDevice CurrentDevice
        {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public NSView View
        {
            get {
                return Window.ContentView;
            }
        }

        /// <summary>
        /// In list mode everything is redrawn through displayContent, sound included; in detail
        /// mode only the hidden list is rebuilt, so the shown contact stays on screen.
        /// </summary>
        public void Refresh(object notify)
        {
            if (!_blnShowDetail) {
                displayContent(notify);
            }
            else {
                refreshSize(notify);
            }
        }
        #endregion
        #endregion

        public MissedCallController (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public MissedCallController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        /// <summary>
        /// Loads the nib named MissedCall. The fields are assigned before Initialize because
        /// Initialize reads Window, and the rendering in initControls uses _airNotify.
        /// </summary>
        public MissedCallController(object airNotify,NSWindowController mainController, AirSocket socket) : base("MissedCall")
        {
            this._airNotify = airNotify;
            this._socket = socket;
            this._mainController = mainController;
            Initialize();
        }

        /// <summary>
        /// Shows the panel through the main window controller, ignoring any error, then registers
        /// this controller under a millisecond timestamp key; two controllers created in the same
        /// millisecond get the same key.
        /// </summary>
        void Initialize()
        {
            try {
                AppDelegate.Share.MWController.DisplayNotifyWindow(Window);
            }catch {
            }
            //把通知窗口添加到列表中以让它接受绘制通知
            Identifier = DateTimeHelper.CurrentUnixMilliseconds.ToString();
            if (_mainController != null) {
                (_mainController as IMainWindow).AddNotifyController(Identifier, this);
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (var pool = new NSAutoreleasePool()) {
                //Renew all controls titles with the current language
                InitControlTitles(ICWindowEventArgs.Empty);
                //Initital controls
                initControls();
            }
        }

        /// <summary>
        /// Typed access to the panel; the cast throws if the nib window is not an NSPanel.
        /// </summary>
        public new NSPanel Window { get { return (NSPanel)base.Window; } }

        public bool ShowPushFailedView
        {
            get {
               throw new NotImplementedException();
            }
        }
    }
}
