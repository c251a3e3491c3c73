/*
 * Lets the user type a share code, checks it with a server on a background worker, links to the
 * device in the reply and, once the stream's ICE connection is up, hands off to a mirror window.
 * The code field's formatter keeps the text as digits grouped "XXX XXX XXX" (at most 11
 * characters) and moves the caret around the inserted spaces. Worker results and socket callbacks
 * are sent back to the main thread, where the currentView setter swaps the input, progress and
 * failure panels inside viewMain. _runTimestamp keys the worker and tags the device so that
 * callbacks and SOSDevices cleanup only affect this window's run. _closeWindow makes late worker
 * steps stop after the window is closed.
 */
using System;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public partial class BusinessSOSController : NSWindowController
    {
        #region Member Variables

        /// <summary>
        /// Holds the panel shown inside viewMain. Change it only through the currentView property,
        /// so that the old panel is removed.
        /// </summary>
        private NSView _currentView;
        /// <summary>
        /// Created from the server reply in startShareCode. It is null until a code is accepted,
        /// and closeWindow(true) sets it back to null.
        /// </summary>
        private AirDevice _device;
        private AirSocket _socket;

        private CGSize _normalSize = new CGSize(530, 418);

        /// <summary>
        /// Set once the mirror window has been opened, so repeated ICE-connected callbacks cannot
        /// open a second one.
        /// </summary>
        private bool _showMirror;

        /// <summary>
        /// Set by closeWindow. Worker steps and setViewFail check it so they do not update the UI
        /// or keep a device after the window has closed.
        /// </summary>
        private bool _closeWindow;

        /// <summary>
        /// Millisecond stamp taken when this controller is created. It is the ThreadManager key for
        /// this window's worker and is stamped on _device, so that events and SOSDevices removals
        /// belonging to other runs are ignored.
        /// </summary>
        private long _runTimestamp = -1;

        /// <summary>
        /// Failure kinds shown by setViewFail. The value is stored on btnRetry as ActionCode and
        /// read back in btnRetry_Activated to decide between retrying and going back to input.
        /// </summary>
        private enum AirSOSError
        {
            Fail = 0,
            Reject,
            Takeup,
            Timeout,
            Cancel,
            Offline
        }

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public BusinessSOSController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BusinessSOSController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public BusinessSOSController() : base("BusinessSOS")
        {
            // Subscribes to the shared socket for the lifetime of this controller. Only
            // closeWindow unsubscribes, so every path that ends the window must go through it.
            _socket = AirSocket.ShareInstance;
            _socket.CallBack += airSocket_Callback;
            // Captured once per controller, so every retry from this window reuses the same worker
            // key and device tag.
            _runTimestamp = DateTimeHelper.CurrentUnixMilliseconds;
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Socket events can arrive on any thread, so the handler re-posts itself to the main
        /// thread before touching views. An event is acted on only when it names the same device as
        /// _device and carries this run's timestamp. Before startShareCode creates a device, every
        /// event is dropped.
        /// </summary>
        private void airSocket_Callback(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(new Action(() => { airSocket_Callback(sender, e); }));
                return;
            }

            if (_socket == null && e.Device == null) return;
            if (e.Device == null || _device == null || !e.Device.Equals(_device) || e.Device.RunTimestamp != _runTimestamp) return;

            switch (e.Type)
            {
                case AirMsgType.RtcIceConnected:
                    // An ICE connect that arrives before the stream has started is ignored. The
                    // mirror opens on a later event, once HasStartStream is true.
                    if (!e.Device.AirMirror.Stream.HasStartStream)
                        return;
                    showAirMirror();
                    break;

                // A remote disconnect and a remote cancel both show the Cancel panel, whose button
                // returns to code input.
                case AirMsgType.RtcUserDisconnected:
                case AirMsgType.RtcUserCancelConnect:
                    setViewFail(AirSOSError.Cancel);
                    break;

                case AirMsgType.RtcIceConnectFail:
                    setViewFail(AirSOSError.Fail);
                    break;

                case AirMsgType.DeviceOffLine:
                    setViewFail(AirSOSError.Offline);
                    break;
            }
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Builds the UI once the nib is loaded. An exception in any init step is logged and the
        /// remaining steps are skipped, but base.AwakeFromNib still runs.
        /// </summary>
        public override void AwakeFromNib()
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    initControls();
                    initControlTitles();
                    initControlImages();
                    initControlActions();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BusinessSOSController.AwakeFromNib");
            }


            base.AwakeFromNib();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Re-applies the localized text. As a side effect, setbtnSharingConnect(false) disables
        /// the connect button again.
        /// </summary>
        public void Refresh()
        {
            initControlTitles();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Typed view of the base window. The cast throws if the nib's window is not a BusinessSOS.
        /// </summary>
        public BusinessSOS Window => (BusinessSOS)base.Window;

        /// <summary>
        /// True while a connection attempt is running. connecDevice sets it; a failure panel, or
        /// the OK button of an alert, clears it.
        /// </summary>
        public bool IsConnected { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sizes and styles the window, installs the title view, shows the input panel, and wires
        /// the code field's deletion, paste and formatting hooks.
        /// </summary>
        private void initControls()
        {
            var frame = Window.Frame;
            var win = Window;
            // Height of the title-bar area, taken as frame height minus content height. If it is
            // 22, the content is set to 378 so the whole window is 400 high, and viewMain is grown
            // back to 400 so it also covers the title-bar region.
            var offset = win.Frame.Height - win.ContentView.Frame.Size.Height;

            win.AcceptsMouseMovedEvents = true; //设置接受鼠标移动事件
            win.HasShadow = true;
            win.IsOpaque = false;
            win.MovableByWindowBackground = true; //设置标题栏大小的拖拽区。
            win.Delegate = new TBWindowDelegate(0);
            win.Title = "";
            Window.Identifier = "sos_inputcode_window";
            win.ReleasedWhenClosed = true;
            Window.SetContentSize(new CGSize(530, 400 - offset));
            ShouldCascadeWindows = false;
            win.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
            win.StandWindowButtonHide(NSWindowButton.ZoomButton);
            // The close button is hidden but still routed to btnClose_Activated, which asks for
            // confirmation while a connection is in progress.
            win.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
            viewMain.SetFrameSize(new CGSize(win.ContentView.Frame.Size.Width, win.ContentView.Frame.Size.Height + offset));
            viewMain.SetFrameOrigin(CGPoint.Empty);

            var titleView = viewMain.ToObject<TBTitleView>();
            titleView.BackgroundColor = ThemeColor.White;
            titleView.CornerRadius = 4;
            titleView.DrawLeftBar = false;
            titleView.DrawGarroVikLogo = false;
            titleView.DrawTitleBar = false;
            titleView.StandWindowButtons = StandWindowButtonEnum.Close;
            Window.SetTitleView(titleView);

            // Setting currentView adds the panel at viewMain's size, so this must come after the
            // viewMain resize above.
            currentView = viewInputCode;
            if (Window != null && txtSharingCode != null)
            {
                Window.MakeFirstResponder(txtSharingCode);
            }

            txtSharingCode.NextResponder = btnSharingConnect;
            txtSharingCode.NextKeyView = btnSharingConnect;
            txtSharingCode.StringValue = "";
            txtSharingCode.ToObject<ActionTextField>().CanChangeRange = true; //允许改变光标位置
            // Runs before the editor performs a command. It resets the field's flags and, for
            // deletions, records the direction and the caret position, so the formatter callback
            // can tell a delete from typing. Returning false lets the editor perform the command
            // itself.
            txtSharingCode.DoCommandBySelector = (control, textView, commandSelector) =>
            {
                var textField = txtSharingCode.ToObject<ActionTextField>();
                textField.Clear();
                switch (commandSelector.Name)
                {
                    case "deleteBackward:":
                    case "deleteForward:":
                        if (commandSelector.Name == "deleteForward:")
                        {
                            textField.IsDeleteForward = true;
                            textField.CurrentRange = textField.CurrentEditor.SelectedRange;
                        }
                        else
                        {
                            textField.IsDeleteBackward = true;
                            // A backward delete removes the character before the caret, so the
                            // position recorded is Location - 1.
                            textField.CurrentRange = new NSRange(textField.CurrentEditor.SelectedRange.Location - 1, 0);
                        }

                        break;
                }

                return false;
            };
            // Flags a paste, so the formatter can place the caret after the pasted text.
            txtSharingCode.ToObject<ActionTextField>().KeyEquivalentEvent += txtSharingCode_KeyEquivalent;

            //限制只能输入数字和空格
            var numbleFormatter = new CustomTextFieldFormatter(11);
            // The formatter calls txtSharingCode_IsPartialStringValidEvent on every edit. The 11
            // given here is the same length limit that the handler applies.
            numbleFormatter.IsPartialStringValidEvent += txtSharingCode_IsPartialStringValidEvent;
            txtSharingCode.Formatter = numbleFormatter;
            lblTitle.TextColor = ThemeColor.BlackTextColor;
            lblFailTip.TextColor = ThemeColor.BlackTextColor;
        }

        /// <summary>
        /// A paste is marked only when the high modifier bits equal this exact mask and the key
        /// pressed is "v". Returning false lets the key equivalent continue normally.
        /// </summary>
        private bool txtSharingCode_KeyEquivalent(NSEvent theEvent)
        {
            if (((long) theEvent.ModifierFlags & 0xffff0000) == 1048576)
            {
                var chars = theEvent.CharactersIgnoringModifiers; //获取输入的字符
                if (chars == "v") //处理粘贴CT+V
                {
                    txtSharingCode.ToObject<ActionTextField>().IsPaste = true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reformats each proposed edit into digits grouped "XXX XXX XXX". Returning true accepts
        /// partialString as typed; returning false with newString replaces the field text with the
        /// reformatted version. The caret target goes into textField.CurrentRange. Example: typing
        /// "1234" yields digits "1234"; a space is inserted at index 3 to give "123 4", invalid is
        /// set, and "123 4" replaces the input.
        /// </summary>
        private bool txtSharingCode_IsPartialStringValidEvent(string partialString, out string newString)
        {
            var oldStr = txtSharingCode.StringValue; //当前显示的字符串
            var textField = txtSharingCode.ToObject<ActionTextField>();
            var currRange = txtSharingCode.CurrentEditor.SelectedRange; //光标位置
            var invalid = false;
            newString = "";
            try
            {
                if (textField.IsDeleteForward)
                {
                    // A forward delete at a separator removes only the space, so the character
                    // after it is dropped as well. With "123 4567" and the caret at 3, the
                    // proposal "1234567" becomes "123" + "567", which is later regrouped as "123
                    // 567".
                    if (currRange.Location == 3 || currRange.Location == 7)
                    {
                        partialString = partialString.Substring(0, (int) currRange.Location) + (partialString.Length > currRange.Location ? partialString.Substring((int) currRange.Location + 1) : "");
                        invalid = true;
                    }
                }
                else if (textField.IsDeleteBackward)
                {
                    // Splitting and rejoining at Location leaves the string unchanged, so this
                    // branch only forces the reformatted result to be returned.
                    if (currRange.Location == 3 || currRange.Location == 7)
                    {
                        partialString = partialString.Substring(0, (int) currRange.Location) + (partialString.Length > currRange.Location ? partialString.Substring((int) currRange.Location) : "");
                        invalid = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Substring throws when Location is past the end of the proposed string. The
                // exception is logged, and the unmodified proposal is then filtered below.
                Log.Warning(ex, "txtSharingCode_IsPartialStringValidEvent");
            }

            //过滤所有非数字的字符
            partialString = partialString.Replace(" ", "");
            // Spaces are stripped and any other non-digit is dropped, which forces replacement.
            // For example, pasted "12a3" becomes "123".
            foreach (char c in partialString.ToCharArray())
                if ("0123456789".IndexOf(c) >= 0)
                    newString = newString + c.ToString();
                else
                    invalid = true;

            partialString = newString;
            newString = "";
            // Re-inserts the first separator after three digits.
            if (partialString.Length > 3 && partialString[3] != ' ') //XXX空格
            {
                partialString = partialString.Substring(0, 3) + " " + (partialString.Length > 3 ? partialString.Substring(3) : "");
                invalid = true;
            }

            // Puts the second separator at index 7, after "XXX XXX", and removes spaces from the
            // rest. Digits "1234567890" become "123 4567890" and then "123 456 7890".
            if (partialString.Length > 7 && partialString[7] != ' ') //XXX XXXX空格
            {
                partialString = partialString.Substring(0, 7) + " " + partialString.Substring(7).Replace(" ", "");
                invalid = true;
            }

            // Typing at a separator index moves the caret two places, past the new digit and the
            // space. A delete at that index steps over the space in its own direction.
            if (currRange.Location == 3 || currRange.Location == 7) //在空格处输入，跳过空格
            {
                if (textField.IsDeleteForward)
                    textField.CurrentRange = new NSRange(currRange.Location + 1, 0);
                else if (textField.IsDeleteBackward)
                    textField.CurrentRange = new NSRange(currRange.Location - 1, 0);
                else
                    textField.CurrentRange = new NSRange(currRange.Location + 2, 0);
            }
            else if (textField.IsPaste)
            {
                // A paste that replaces an 11-character selection, or that goes into an empty
                // field, puts the caret at the end. A paste over a shorter selection puts the
                // caret just after that selection.
                if (!oldStr.IsEmpty() && currRange.Length == 11)
                {
                    textField.CurrentRange = new NSRange(11, 0);
                }
                else if (!oldStr.IsEmpty() && currRange.Length > 0)
                {
                    textField.CurrentRange = new NSRange(currRange.Location + currRange.Length, 0);
                }
                else
                {
                    textField.CurrentRange = new NSRange(11, 0);
                }

                textField.IsPaste = false;
            }
            else if (!textField.IsDeleteForward && !textField.IsDeleteBackward)
            {
                // Plain typing moves the caret forward by one.
                textField.CurrentRange = new NSRange(currRange.Location + 1, 0);
            }

            // Replacement text is cut to 11 characters. Ten digits regroup to "123 456 7890" and
            // are returned as "123 456 789".
            if (invalid)
            {
                if (partialString.Length > 11)
                {
                    newString = partialString.Substring(0, 11);
                }
                else
                {
                    newString = partialString;
                }

                return false;
            }

            // A well-formed proposal longer than 11 characters is truncated rather than accepted.
            if (partialString.Length > 11)
            {
                newString = partialString.Substring(0, 11);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same grouping as the formatter, with no digit filtering or truncation. For
        /// example, "123456789" becomes "123 456 789".
        /// </summary>
        private string formatShareCode(string shareCode)
        {
            if (shareCode.Length > 3 && shareCode[3] != ' ') //XXX空格
            {
                shareCode = shareCode.Substring(0, 3) + " " + (shareCode.Length > 3 ? shareCode.Substring(3) : "");
            }

            if (shareCode.Length > 7 && shareCode[7] != ' ') //XXX XXXX空格
            {
                shareCode = shareCode.Substring(0, 7) + " " + shareCode.Substring(7).Replace(" ", "");
            }

            return shareCode;
        }

        /// <summary>
        /// Sets the localized labels and leaves the connect button disabled, until
        /// txtSharingCode_Activated sees a nine-digit code.
        /// </summary>
        private void initControlTitles()
        {
            lblLink.StringValue = "AirMirror_Connecting".LocalString();
            btnSharingConnect.Title = "SOS_Connect_Button_Text".LocalString();
            btnSharingConnect.FitMinSize(new CGSize(138, 30), 25);
            btnSharingConnect.SetTextColor(ThemeColor.LightBlueColor);
            setbtnSharingConnect(false);
            lblTitle.StringValue = "rs_entercode_tips".LocalString();
        }

        /// <summary>
        /// Ends the current attempt and shows the failure panel. Worker and socket callbacks can
        /// reach it, so it first moves to the main thread. The worker is aborted before the
        /// _closeWindow check, so a closed window still stops it. The device's pipe and stream are
        /// then stopped and this run's entry is removed from SOSDevices before the tip, icon and
        /// button text are chosen.
        /// </summary>
        private void setViewFail(AirSOSError code)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(new Action(() => { setViewFail(code); }));
                return;
            }

            //停止线程
            ThreadManager.ShareInstance.Abort(_runTimestamp.ToString());

            // After close, the worker has been aborted but the device is left to closeWindow's own
            // teardown.
            if (_closeWindow) return;

            var tip = "";
            var btnTitle = "";
            var iconName = "file_warn.png";
            if (_device != null)
            {
                _device.PipeWebSocket.Close("setViewFail");
                _device.AirMirror.Stream.Stop(false);
                _socket.SOSDevices.RemoveAll(aa => aa.DeviceID.Compare(_device.DeviceID) && aa.RunTimestamp == _runTimestamp);
            }

            switch (code)
            {
                case AirSOSError.Timeout:
                    tip = "SOS_Connect_Timeout_Text".LocalString();
                    iconName = "pic_accessdenied.png";
                    btnTitle = "Common_Retry".LocalString();
                    break;
                case AirSOSError.Fail:
                    // Fail picks one of two tips depending on whether the local network is
                    // reachable.
                    if (SCNetworkReachability.Shares.NetworkIsConnected)
                    {
                        tip = "rs_common_rsnetworkissue_tips".LocalString();
                    }
                    else
                    {
                        tip = "rs_common_biznetorkissue_tips".LocalString();
                    }

                    btnTitle = "Common_Retry".LocalString();
                    break;
                case AirSOSError.Reject:
                    tip = "SOS_Connect_Reject".LocalString();
                    btnTitle = "Common_OK".LocalString();
                    iconName = "pic_accessdenied.png";
                    break;
                case AirSOSError.Takeup:
                    tip = "SOS_Connect_Takeup".LocalString();
                    btnTitle = "Common_OK".LocalString();
                    break;
                case AirSOSError.Cancel:
                    tip = "SOS_Window_UserDisconnected_Text".LocalString();
                    btnTitle = "Common_OK".LocalString();
                    break;
                case AirSOSError.Offline:
                    tip = "rs_connect_invalid_code".LocalString();
                    iconName = "pic_accessdenied.png";
                    btnTitle = "Common_Retry".LocalString();
                    break;
            }

            imgFailIcon.Image = NSImage_Extension.LocalImage(iconName);
            lblFailTip.StringValue = tip;
            Log.Debug(tip);
            // Stores the error code on the button, so btnRetry_Activated can choose between
            // retrying and going back.
            btnRetry.ToObject<tbHanderButton>().ActionCode = (int) code;
            // A width of 0 starts from the button's current width. The title then sets the width,
            // and 138 is the minimum.
            setButtonStyle(btnRetry, 0, btnTitle, 138);
            currentView = viewFail;
            IsConnected = false;
        }

        /// <summary>
        /// Width rule: a non-zero width is used unless a title is passed. With a title, the title
        /// width plus 60 is used, capped at the button's current frame width, and minWidth is then
        /// applied as a floor. A 50-pixel title on a 200-wide button gives 110, which minWidth 138
        /// raises to 138. The three-part images are rebuilt at that width.
        /// </summary>
        private void setButtonStyle(NSButton button, nfloat width, string title = "", float minWidth = 0, bool grayImage = false)
        {
            var w = width == 0 ? button.Frame.Width : width;
            var image1 = ResourcesHelper.GetImage(grayImage ? "Button_Round_Normal_Grey" : "Button_Normal_Green.png");
            var image2 = ResourcesHelper.GetImage(grayImage ? "Button_Round_Alternate_Grey" : "Button_Alternate_Green.png");
            var textColor = grayImage ? ThemeColor.TabItemTextColor : ThemeColor.White;
            if (title.IsNotEmpty())
            {
                button.Title = title;
                w = button.AttributedTitle.Size.Width + 60;
                if (w > button.Frame.Width) w = button.Frame.Width;
            }

            if (minWidth != 0 && w < minWidth) w = minWidth;
            button.Image = image1.GetThreePartImage(w, 15, 15);
            button.AlternateImage = image2.GetThreePartImage(w, 15, 15);
            button.SetTextColor(textColor);
        }

        private void initControlImages()
        {
            imgLink.Image = ResourcesHelper.GetResourceGifImage("gif_connect.gif", true);
            imgConnect.Image = "pic_connect_1.png".LocalImage();
        }

        /// <summary>
        /// The enabled state and the normal or gray image are always changed together.
        /// </summary>
        private void setbtnSharingConnect(bool state)
        {
            if (state)
            {
                btnSharingConnect.Image = "Button_Round_Normal.png".LocalImage().GetThreePartImage(btnSharingConnect.Frame.Width, 18, 18);
            }
            else
            {
                btnSharingConnect.Image = "Button_Round_Gray.png".LocalImage().GetThreePartImage(btnSharingConnect.Frame.Width, 18, 18);
            }

            btnSharingConnect.Enabled = state;
        }

        private void initControlActions()
        {
            txtSharingCode.ToObject<ActionTextField>().Activated += txtSharingCode_Activated;
            btnSharingConnect.Activated += btnSharingConnect_Activated;
            btnRetry.Activated += btnRetry_Activated;
        }

        /// <summary>
        /// Takeup, Reject and Cancel return to code input. Timeout, Fail and Offline reconnect
        /// using the code still in the field.
        /// </summary>
        private void btnRetry_Activated(object sender, EventArgs e)
        {
            switch ((AirSOSError) ((tbHanderButton) sender).ActionCode)
            {
                case AirSOSError.Takeup:
                case AirSOSError.Reject:
                case AirSOSError.Cancel:
                    currentView = viewInputCode;
                    break;
                case AirSOSError.Timeout:
                case AirSOSError.Fail:
                case AirSOSError.Offline:
                    connecDevice(currShareCode);
                    break;
            }
        }

        /// <summary>
        /// At least nine characters, with spaces removed, are required; a shorter code is ignored.
        /// </summary>
        private void btnSharingConnect_Activated(object sender, EventArgs e)
        {
            if (currShareCode.Length >= 9)
            {
                connecDevice(currShareCode);
            }
        }

        #endregion

        /// <summary>
        /// The code with spaces removed. This form is sent to the server and compared against
        /// SOSDevices.
        /// </summary>
        private string currShareCode => txtSharingCode.StringValue.Replace(" ", "");

        /// <summary>
        /// Refuses a code that another entry in SOSDevices already uses, and clears the field.
        /// Otherwise it marks the window as connecting, shows the progress panel and starts the
        /// background check.
        /// </summary>
        private void connecDevice(string code)
        {
            if (_socket.SOSDevices.Exists(aa => aa.SOSCode.Compare(code)))
            {
                showOkAlert("SOS_Connect_CodeInUsing_Text".LocalString());
                txtSharingCode.StringValue = "";
                txtSharingCode.BecomeFirstResponder();
                return;
            }

            IsConnected = true;
            currentView = viewInit;
            connectDevice(code);
        }

        /// <summary>
        /// Runs on the worker for a reply whose code is 1. It builds _device from "data" and
        /// registers it in SOSDevices. If a forward_url block exists, it builds the data URL,
        /// links, and turns the resulting link state into either streaming or a failure panel.
        /// </summary>
        private void startShareCode(JsonObject dict, string shareCode)
        {
            var data = dict.GetObject("data");
            var deviceId = data.GetString("unique_id", false);
            _device = new AirDevice
            {
                Name = string.Format("RS-{0}", deviceId), IsAlive = true, SOSCode = shareCode, DeviceID = deviceId, NetOption = AirNetOption.Convert(dict.GetObject("net_opts")),
                SOSToken = data.GetString("token", false), RS_Key = data.GetString("rs_key", false),
                HeartbeatTimer = data.GetInt("heartbeat_step"), AccountId = data.GetString("user_id", false), RunTimestamp = _runTimestamp, Trial_Time = data.GetLong("trial_time")
            };
            _socket.SOSDevices.Add(_device);
            var lbsdata = data.GetObject("forward_url");
            if (lbsdata != null)
            {
                _device.LBSData = AirLBSData.Convert(lbsdata, true);
                if (_device.LBSData != null)
                {
                    // Older macOS versions use the ws URL, newer ones the wss URL. The query
                    // carries this side's IDs together with the device's token, code and key.
                    var macWss = SeldeVia.Common.IsLessMacOS10x08() ? _device.LBSData.WsUrl : _device.LBSData.WssUrl; //低版本mac连接wss，只有ws
                    _device.LBSData.RealDataUrl = string.Format("{0}/data?unique_id={1}&token={2}&type=node&key={3}&device_type={4}&device_id={5}&rs_key={6}&source_unique_id={7}",
                        macWss, _socket.UniqueID, _device.SOSToken, _device.SOSCode, AirHelper.Device_Type, _socket.DeviceID, _device.RS_Key, _device.DeviceID);
                }

                _device.LBSBitData = AirLBSBitData.Convert(lbsdata, true);
                // The window may close during linking. In that case the entry is removed again and
                // no UI follows.
                _socket.LinkDevice(_device, true, AirLinkDeviceType.Manual, "connectSOSDevice", false);
                if (_closeWindow)
                {
                    _socket.SOSDevices.RemoveAll(aa => aa.DeviceID.Compare(deviceId) && aa.RunTimestamp == _runTimestamp);
                    return;
                }

                // A linked device starts streaming. Reject, takeup and timeout each get their own
                // panel; any other state shows the generic Fail panel.
                if (_device.IsLinked)
                    connectStream();
                else if (_device.LinkState == LinkDeviceStateEnum.UseRejectAuth)
                    setViewFail(AirSOSError.Reject);
                else if (_device.LinkState == LinkDeviceStateEnum.ConnectTakeup)
                    setViewFail(AirSOSError.Takeup);
                else if (_device.LinkState == LinkDeviceStateEnum.ConnectTimeout)
                    setViewFail(AirSOSError.Timeout);
                else
                    setViewFail(AirSOSError.Fail);
            }
        }

        /// <summary>
        /// Queues the server check on a ThreadManager worker keyed by _runTimestamp, so setViewFail
        /// and closeWindow can abort it. An empty reply means the request failed or threw, and an
        /// unparseable reply counts as an invalid code. Code 1 goes on to linking, and the other
        /// codes pick a tip. Any tip is shown as an OK alert whose button returns to code input.
        /// </summary>
        private void connectDevice(string code)
        {
            ThreadManager.ShareInstance.Add(_runTimestamp.ToString(), () =>
            {
                var json = checkSosCode(code);
                var tip = "";
                if (json.IsNotEmpty())
                {
                    var obj = JsonParser.ParseString(json);
                    if (obj != null)
                    {
                        var code_id = obj.GetInt("code");
                        switch (code_id)
                        {
                            case 1:
                                startShareCode(obj, code);
                                break;
                            case -1:
                                tip = "SOS_Connect_WrongCode_Text".LocalString();
                                break;
                            case -2:
                                tip = "SOS_Connect_MissCode_Text".LocalString();
                                break;
                            case -3:
                                tip = "SOS_Connect_NotExistsCode_Text".LocalString();
                                break;
                            case -4:
                                break;
                            case -5:
                                tip = "SOS_Connect_ExpireCode_Text".LocalString();
                                break;
                            case -6:
                                tip = "@可连接设备数超过上限";
                                break;
                            case -7:
                                tip = "SOS_Connect_NoPermissionsCode_Text".LocalString();
                                break;
                            case -9:
                                tip = "@该账号达到了最多控制端连接并发数限制";
                                break;
                            default:
                                tip = "SOS_Connect_InvalidCode".LocalString();
                                break;
                        }
                    }
                    else
                    {
                        tip = "SOS_Connect_InvalidCode".LocalString();
                    }
                }
                else
                {
                    tip = "SOS_Connect_NetworkError".LocalString();
                }

                if (tip.IsNotEmpty())
                {
                    showOkAlert(tip);
                }
            }, null);
        }

        /// <summary>
        /// 开始RS
        /// </summary>
        private void connectStream()
        {
            // Runs on the worker after a successful link. It starts the virtual display feature
            // and initializes the stream, and does nothing more if the window closed during init.
            // On success the stream starts, and the mirror window opens later from the
            // RtcIceConnected callback.
            _device.AirMirror.Start(AirFeatureTypeEnum.VirtualDisplay, true);
            var result = _device.AirMirror.Init_Stream_RemoteSupport();
            if (_closeWindow) return;

            if (result == VDSResultEnum.Successful)
                _device.AirMirror.Stream.StartStream(_device);
            else
                setViewFail(AirSOSError.Fail);
        }

        /// <summary>
        /// Opens the mirror window at most once, and only while the progress panel is showing, so a
        /// late event after a failure or a return to input has no effect. closeWindow(false) keeps
        /// the device and the worker running for the mirror window.
        /// </summary>
        private void showAirMirror()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(showAirMirror);
                return;
            }

            if (_showMirror) return;
            if (!currentView.Equals(viewInit)) return;
            _showMirror = true;
            var win = new BusinessSOSMirrorController(_device);
            win.Window.MakeKeyAndOrderFront(null);
            closeWindow(false);
        }

        /// <summary>
        /// Main-thread wrapper around the currentView setter.
        /// </summary>
        private void showView(NSView sView)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { showView(sView); });
                return;
            }

            currentView = sView;
        }

        /// <summary>
        /// Pressing the alert's default button returns to code input and clears IsConnected.
        /// </summary>
        private void showOkAlert(string msg)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { showOkAlert(msg); });
                return;
            }

            var alert = new AirAlert("", "Common_OK".LocalString(), msg)
            {
                Action = code =>
                {
                    if (code == AirAlert.DefaultButton)
                    {
                        currentView = viewInputCode;
                        IsConnected = false;
                    }
                }
            };
            showAlert(alert);
        }

        /// <summary>
        /// Accepts either an AirAlert or a window controller. An AirAlert is shown as a sheet that
        /// runs its Action and then hides; a window controller is centred and shown as a sheet.
        /// Other types are ignored, and exceptions are logged.
        /// </summary>
        private void showAlert(object alertObject)
        {
            try
            {
                if (alertObject.GetType().IsEqualOrSubclassOf<AirAlert>())
                {
                    var alert = alertObject as AirAlert;
                    alert.Alert.BeginSheetForResponse(Window, code =>
                    {
                        alert.Action?.Invoke(code);
                        if (alert.Alert.Window != null || alert.Alert.Window != null) alert.Alert.Window.OrderOut(null);
                    });
                }
                else if (alertObject.GetType().IsEqualOrSubclassOf<NSWindowController>())
                {
                    var sheet = alertObject as NSWindowController;
                    sheet.Window.Center();
                    NSApplication.SharedApplication.BeginSheet(sheet.Window, Window, () => { sheet.Window.OrderOut(null); });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MCController.showAlert");
            }
        }

        #region Custom Property

        /// <summary>
        /// Swaps panels by detaching the old one and adding the new one to fill viewMain. Assigning
        /// the current view does nothing, and assigning null just empties the area.
        /// </summary>
        private NSView currentView
        {
            get => _currentView;
            set
            {
                if (_currentView != value)
                {
                    _currentView?.RemoveFromSuperview();
                    _currentView = value;
                    if (value != null)
                    {
                        viewMain.AddSubview(_currentView);
                        _currentView.SetFrameSize(viewMain.Frame.Size);
                        _currentView.SetFrameOrigin(CGPoint.Empty);
                    }
                }
            }
        }

        #endregion

        #region Event Handling

        private void txtSharingCode_Activated(object sender, tbNSEventArgs e)
        {
            // Enables connect only when the text without spaces parses as a number and is exactly
            // nine characters long.
            var tf = sender.ToObject<NSTextField>();
            var shareCode = tf.StringValue.Replace(" ", "");
            var length = shareCode.Length;
            if (double.TryParse(shareCode, out double d))
            {
                setbtnSharingConnect(length == 9);
            }
            else
            {
                setbtnSharingConnect(false);
            }

            if (e.EventType == EventTypeEnum.KeyUp)
            {
                // On key-up of either of these two key codes, with at least nine characters, it
                // clicks connect, which goes through btnSharingConnect_Activated.
                if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76)
                {
                    if (length >= 9) btnSharingConnect.PerformClick(btnSharingConnect);
                }
            }
        }

        /// <summary>
        /// While the progress panel is showing, closing first asks for confirmation and then
        /// removes the device. From the input or failure panels, the window closes without removing
        /// a device.
        /// </summary>
        private void btnClose_Activated(object sender, EventArgs e)
        {
            var isconnect = currentView == viewInit;
            if (isconnect)
            {
                var alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), "SOS_Window_StopConnect_Text".LocalString())
                {
                    Action = code =>
                    {
                        if (code == AirAlert.DefaultButton)
                        {
                            closeWindow(isconnect);
                        }
                    }
                };
                showAlert(alert);
            }
            else
            {
                closeWindow(isconnect);
            }
        }

        /// <summary>
        /// Closes from outside. It aborts the worker and tears down the device if one exists.
        /// </summary>
        public void CloseWindow()
        {
            closeWindow(true);
        }

        /// <summary>
        /// Marks the window closed first, so worker steps still running stop early. It then closes
        /// the window and unsubscribes from the socket. With removeDevice it also tells the peer
        /// the connection is cancelled and closes the pipe and stream. The finally block removes
        /// this run's entry from SOSDevices even if that teardown throws.
        /// </summary>
        private void closeWindow(bool removeDevice)
        {
            _closeWindow = true;
            Window.CloseWindow();
            _socket.CallBack -= airSocket_Callback;
            if (removeDevice) ThreadManager.ShareInstance.Abort(_runTimestamp.ToString());
            if (removeDevice && _device != null)
            {
                var deviceID = _device.DeviceID;
                try
                {
                    //通知取消连接
                    _device.PipeWebSocket.SendStreamStatus(RemoteSupportStreamStatus.CancelConnect);
                    _device.PipeWebSocket.Close("BusinessSOSController.closeWindow");
                    _device.AirMirror.Stream.Stop(false);
                    ThreadManager.ShareInstance.Abort(_runTimestamp.ToString());
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "BusinessSOSController.closeWindow");
                }
                finally
                {
                    _socket.SOSDevices.RemoveAll(aa => aa.DeviceID.Compare(deviceID) && aa.RunTimestamp == _runTimestamp);
                }

                _device = null;
            }
        }

        /// <summary>
        /// Blocking request made from the worker. It builds a JSON request, encrypts it with the
        /// business key into the q parameter and GETs the SOS share URL; the reply is decrypted
        /// with the same key. Returns an empty string on an HTTP error or any exception, which
        /// connectDevice reports as a network error.
        /// </summary>
        private string checkSosCode(string code) //同步获取设备状态
        {
            var check = "";
            try
            {
                var socket = AirSocket.ShareInstance;
                var json = new JObject();
                json.Add("code", code);
                json.Add("used_id", socket.DeviceID);
                json.Add("account_id", socket.User.AccountId);
                json.Add("unique_id", socket.UniqueID);
                json.Add("device_id", socket.DeviceID);
                json.Add("device_type", AirHelper.Device_Type);
                json.Add("language", AirConfig.Shares.CurrentUILanguage);
                json.Add("country", socket.User.Country);
                json.Add("model", SeldeVia.Common.GetMacOSVersion());
                json.Add("manu", "");
                json.Add("os", "");
                json.Add("os_version", "");
                json.Add("app_version", "");

                var userInfo = AirHelper.GetEncryptString(json.ToString(Newtonsoft.Json.Formatting.None), SeldeVia.Common.Get_Business_New_Key);

                var p = $"{AirSetting.UrlGetSOSShare}?q={userInfo}&device_type={AirHelper.Device_Type}";
                var result = WebHelper.ShareInstance.GetString(p);
                if (result.NoError)
                {
                    check = AirHelper.GetDecryptString(result.Value.ToString(), SeldeVia.Common.Get_Business_New_Key);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), nameof(checkSosCode));
            }

            return check;
        }

        /// <summary>
        /// Encrypts the account and unique IDs with the other key, requests the trial endpoint, and
        /// writes the decrypted reply to the console. Nothing is returned.
        /// </summary>
        private void openUser()
        {
            var json = "";
            var socket = AirSocket.ShareInstance;
            var o = new JObject();
            o.Add("account_id", socket.User.AccountId);
            o.Add("unique_id", socket.UniqueID);

            var url = AirHelper.GetEncryptString(o.ToString(Newtonsoft.Json.Formatting.None), SeldeVia.Common.Get_New_Key);

            var p = $"{"https://test-id.example/p25/airmirror/applytrial"}?q={url}";
            var result = WebHelper.ShareInstance.GetString(p);
            if (result.NoError)
            {
                json = AirHelper.GetDecryptString(result.Value.ToString(), SeldeVia.Common.Get_New_Key);
                Console.WriteLine("openUser->{0}", json);
            }
        }

        #endregion
    }
}
