/*
 * Shows one incoming SMS as a small popup fixed to the top-right of the main screen, with hover
 * tools to reply, delete, close or open the message, and a timer that closes the window on its
 * own. The four-argument constructor stores the socket, the notification and the main controller,
 * subscribes to the socket callback, and calls Initialize, which shows the window and registers it
 * with the main controller under Identifier. AwakeFromNib sets localized titles, wires the buttons
 * and runs initControls, which positions and styles the window and ends with Refresh to fill the
 * labels and start the close timer. Hover, reply and delete all go through IsBusy, _mouseEntered
 * and the single timer _tmrTask. Every way of closing the window ends in closeWindow, which
 * unsubscribes, closes the window and deregisters it.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using SeldeVia;

namespace GarroVik
{
    public partial class MessageController : NSWindowController, IWindowController, ICWindow
    {
        /// <summary>
        /// Set by MouseDragged and exposed through HasDidMoved; nothing in this class clears it
        /// again.
        /// </summary>
        private bool _hasDidMoved;
        /// <summary>
        /// The one pending auto-close timer. It is replaced on each restart and invalidated when
        /// stopped.
        /// </summary>
        private NSTimer _tmrTask;
        /// <summary>
        /// Supplied by the four-argument constructor; otherwise the airSocket property fills it
        /// lazily from AirSocket.Shares.
        /// </summary>
        private AirSocket _socket;
        private bool _mouseEntered;
        /// <summary>
        /// Counts notifications received in a row while SMS content is hidden. It feeds the
        /// "received N" text and resets to 0 once content is shown again.
        /// </summary>
        private int _intHistoryCount;
        /// <summary>
        /// False while content is hidden, so hovering never shows the reply/delete tool strip for a
        /// message the user cannot see.
        /// </summary>
        private bool _hasTools = true;
        private const float _cntWinWidth = 360;
        private const float _cntWinNormalHeight = 100;
        private const float _cntWinReplayHeight = 130;
        /// <summary>
        /// True while the reply box or the delete confirmation is open. While set, the auto-close
        /// timer cannot start and a click does not open the message.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Cast to IMainWindow to add and remove this controller from its notify registry.
        /// </summary>
        private NSWindowController _mainController;
        /// <summary>
        /// Expected to hold an AirSMS. Every handler casts it with "as" and reads members from the
        /// result.
        /// </summary>
        private object _airNotify;
        /// <summary>
        /// Latch so repeated clicks open the message only once. It is never cleared because the
        /// window closes straight after.
        /// </summary>
        private bool _isMouseDown;
        /// <summary>
        /// Registry key. Initialize replaces it with the current Unix time in milliseconds.
        /// </summary>
        private string _identifier = "";

        #region ICWindow

        public bool HasDidMoved { get { return _hasDidMoved; } }
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; } }
        public NSWindowController MainController { get { return _mainController; } set { _mainController = value; } }
        public object Notify { get { return _airNotify; } set { _airNotify = value; } }
        public string Identifier { get { return _identifier; } set { _identifier = value; } }
        public void SendAction(String actionName, params object[] args) { }

        /// <summary>
        /// Fills button and label text from localized resource keys. AwakeFromNib calls it after
        /// the outlets are connected, so the outlets are non-null here.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            // The pool collects autoreleased native objects created by the lookups and drains them
            // when disposed.
            using (new NSAutoreleasePool())
            {
                //delete操作
                btnDelete.Title = ResourcesHelper.GetString("SMS_Delete_Button");

                //弹出层取消按钮，包含查看，回复，删除
                btnCancel.Title = ResourcesHelper.GetString("SMS_Abort_Button");

                //确定删除操作
                btnOkDel.Title = ResourcesHelper.GetString("SMS_OK_Button");

                //回复操作
                btnReplay.Title = ResourcesHelper.GetString("SMS_Reply_Button");

                //回复发送
                btnSend.Title = ResourcesHelper.GetString("SMS_Send_Button");

                //删除的內容提醒
                lblInfo.StringValue = ResourcesHelper.GetString("SMS_Delete_Confirm");

                //取消查看的操作
                btnCloseSMS.Title = ResourcesHelper.GetString("Common_Cancel");
            }
        }
        
        public void Resize(ICWindowEventArgs e) { }

        public string Url { get; set; }
        public string Identify { get { return ""; } }

        public void Load(ICWindowEventArgs e) { }
        public void Active(ICWindowEventArgs e) { }
        public void AddOwner(ICWindowEventArgs e) { }
        public void Deactivate(ICWindowEventArgs e) { }
        /// <summary>
        /// ReleasedWhenClosed is set before Close so the native window is freed on close. Close
        /// also fires the WillClose handler added in initControls, which slides the frame off
        /// screen.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {
            Window.WindowController = null;
            Window.ReleasedWhenClosed = true;
            Window.Close();
        }
        public void Reload(ICWindowEventArgs e) { }
        public AirDevice CurrentDevice { get; set; }
        public NSView View { get { return Window.ContentView; } }
        /// <summary>
        /// Stretches the text view to the whole window size from origin (0,0), so it covers the
        /// content after the window has been resized.
        /// </summary>
        private void setDisplayTextState()
        {
            CGRect rect = Window.Frame;
            viewDisplayText.SetFrameOrigin(new CGPoint(0, 0));
            viewDisplayText.SetFrameSize(new CGSize(rect.Width, rect.Height));
        }
        /// <summary>
        /// With true, shows the delete tip and its Cancel/OK buttons and hides the text, tool strip
        /// and background. setviewToolState runs first to set the strip's position; the Hidden
        /// lines after it decide the final visibility.
        /// </summary>
        private void setDeleteState(bool state)
        {
            setviewToolState(_mouseEntered);
            viewDeleteTip.Hidden = !state;
            btnCancel.Hidden = !state;
            btnOkDel.Hidden = !state;
            img_bg.Hidden = state;
            viewTool.Hidden = state;
            viewDisplayText.Hidden = state;
        }

        /// <summary>
        /// 刷新UI
        /// </summary>
        /// <param name="notify"></param>
        public void Refresh(object notify)
        {
            try
            {
                AirSMS sms = notify as AirSMS;
                string smsContent = sms.Content;

                _airNotify = notify;

                // Hidden-content mode: the third such notification in a row gives _intHistoryCount
                // 3, which is formatted into SMS_Recv_Notify in place of the text.
                if (AirConfig.Share.DontShowSMSContent == 1)
                {
                    _hasTools = false;
                    _intHistoryCount++;
                    smsContent = string.Format(ResourcesHelper.GetString("SMS_Recv_Notify"), _intHistoryCount);
                }
                else
                {
                    _hasTools = true;
                    _intHistoryCount = 0;
                }
                // Restarts the close timer for the new message. The inner overload does nothing
                // while IsBusy.
                startCloseWindowTask();
                lblFromDevice.StringValue = "";
                // Newlines are stripped so the preview stays a single line in the label.
                lblMessage.StringValue = smsContent.Replace("\n", "");
                // Falls back to the phone number when the SMS has no title.
                lblTitle.StringValue = sms.Title.IsEmpty() ? sms.PhoneNumber : sms.Title;
                lblTime.StringValue = DateTimeHelper.FormatTime(sms.Timestamp);
                // The source device is named only when more than one device is connected. For
                // example, a time label at x 60 with width 40 puts the device label at x 102 on
                // the same y.
                if(sms.Device != null && airSocket.DeviceCount > 1)
                {
                    lblFromDevice.StringValue = string.Format("{0} {1}", ResourcesHelper.GetString("Common_From"), sms.Device.Name);
                    lblTime.SizeToFit();
                    lblFromDevice.SizeToFit();
                    lblFromDevice.SetFrameOrigin(new CGPoint(lblTime.Frame.Left + lblTime.Frame.Width + 2, lblTime.Frame.Y));

                }

                // The old image is disposed before it is replaced. The default person icon is then
                // shown, and swapped for the rounded contact icon when one exists.
                if (imgIcon.Image != null)
                {
                    imgIcon.Image.DisposeEx();
                    imgIcon.Image = null;
                }
                imgIcon.Image = ResourcesHelper.GetImage("icon_person_40.png");
                if (sms.Icon != null)
                {
                    imgIcon.Image = ImageHelper.GetRoundImage(sms.Icon, false);
                }
                setDisplayTextState();
                if (AirConfig.Share.TurnVoicePrompts == 1)
                {
                    tbCommon.PlaySound(ResourcesHelper.GetFile("Sound", "Message.wav"), null);
                }

                // Delete is disabled when the device reports IsEqualOrGreaterAndroid4x4. Later
                // refreshes do not re-enable it.
                if (sms.Device.IsEqualOrGreaterAndroid4x4())
                {
                    btnDelete.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MessageController.Refresh");
            }
        }

        /// <summary>
        /// Takes seconds and schedules a one-shot timer that calls closeWindow. It returns early
        /// while busy; otherwise it invalidates any previous timer so only one close is ever
        /// pending.
        /// </summary>
        private void startCloseWindowTask(double time)
        {
            if (IsBusy) return;
            if (_tmrTask != null)
            {
                _tmrTask.Invalidate();
            }
            _tmrTask = NSTimer.CreateScheduledTimer(time, timer =>
            {
                closeWindow();
            });
        }
        /// <summary>
        /// Invalidates the timer but keeps the reference. A later start invalidates it again, which
        /// has no further effect.
        /// </summary>
        private void stopCloseWindowTask()
        {
            if (_tmrTask != null)
            {
                _tmrTask.Invalidate();
            }
        }
        #endregion
        
        // Called when created from unmanaged code
        public MessageController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public MessageController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        //初始化，
        public MessageController() : base("Message")
         {
            Initialize();
        }

        /// <summary>
        /// Fields are assigned before Initialize so it can register with the main controller and
        /// Refresh sees the notification. The socket is dereferenced immediately, so it must not be
        /// null.
        /// </summary>
        public MessageController(AirSMS airNotify, NSWindowController mainColltroller, AirSocket socket) : base("Message")
        {
            _socket = socket;
            _airNotify = airNotify;
            _mainController = mainColltroller;
            // Removed again in closeWindow.
            _socket.CallBack += airSocket_CallBack;
            Initialize();
        }

        /// <summary>
        /// When raised off the main thread, re-posts itself to the main thread and returns.
        /// </summary>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => {
                    airSocket_CallBack(sender, e);
                });
                return;
            }
        }

        /// <summary>
        /// Asks the app delegate's notify-window manager to show this window; any failure there is
        /// swallowed. Then it sets Identifier and registers the controller.
        /// </summary>
        private void Initialize()
        {
            
            try
            {
                AppDelegate.Share.MWController.DisplayNotifyWindow(Window);
            }
            catch
            {
            }
            Identifier = DateTimeHelper.CurrentUnixMilliseconds.ToString();
            
            // Registration happens only when a main controller was given, which only the
            // four-argument constructor does. closeWindow applies the same check before removing
            // it.
            if (_mainController != null)
            {
                (_mainController as IMainWindow).AddNotifyController(Identifier, this);
            }
        }
        
        //new 对象
        new public Message Window
        {
            // Hides the base Window with a cast to the nib's Message window class, so every Window
            // use in this class is typed.
            get { return (Message)base.Window; }
        }

        public NSWindowController WindowController
        {
            get { return null; }
        }

        public NSViewController ViewController
        {
            get { return null; }
        }

        public bool ShowPushFailedView
        {
            get { return false; }
        }

        /// <summary>
        /// Order matters: titles, then button events, then initControls, which finishes by calling
        /// Refresh.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib(); 
            
            using (new NSAutoreleasePool())
            {
                InitControlTitles(ICWindowEventArgs.Empty);
                initCtrlsAction();
                initControls();
            }
        }

        private void initCtrlsAction()
        {
            btnDelete.Activated += btnDelete_Action;
            btnReplay.Activated += btnReplay_Action;
            btnSend.Activated += btnSend_Action;
            btnCancel.Activated += btnCancel_Action;
            btnOkDel.Activated += btnOkDel_Action;
            btnClose.Activated += btnClose_Action;
            btnCloseSMS.Activated += btnCloseSMS_Action;
            btnClearContent.Activated += btnClearContent_Action;
        }

        /// <summary>
        /// Counts as entered only if the pointer, converted into content-view coordinates, lies
        /// inside the view bounds.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            isMouseEntered(theEvent.LocationInWindow);
            base.MouseEntered(theEvent);
        }
        private void isMouseEntered(CGPoint mouseAt)
        {
            CGPoint pt = Window.ContentView.ConvertPointFromView(mouseAt, null);
            if (Window.ContentView.IsMouseInRect(pt, Window.ContentView.Bounds))
            {
                IsMouseEntered = true;
            }
        }

        /// <summary>
        /// Repeated values are ignored. When not busy, hovering shows the tool strip if allowed and
        /// stops the timer, and leaving restarts it with the hover delay. When busy, only entering
        /// stops the timer, so the reply or delete UI stays open after the pointer leaves.
        /// </summary>
        private bool IsMouseEntered
        {
            get { return _mouseEntered; }
            set
            {
                if (_mouseEntered == value) return;
                _mouseEntered = value;
                if (!IsBusy)
                {
                    if (_hasTools)
                    {
                        setviewToolState(value);
                    }
                    if(value)
                    {
                        stopCloseWindowTask();
                    }else
                    {
                        startCloseWindowTask(true);
                    }
                }
                else
                {
                    if(value)
                    {
                        stopCloseWindowTask();
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the delay. In hidden-content mode it uses CloseNotifySecond unless
        /// CloseNotifyTime is Never, and ignores mouseEnter. Otherwise, with CloseSMSNotifyTime not
        /// Never, it uses NotifyWindowCloseTime after the pointer leaves and CloseSMSNotifySecond
        /// after a refresh.
        /// </summary>
        private void startCloseWindowTask(bool mouseEnter = false)
        {
            if (AirConfig.Share.DontShowSMSContent == 1)
            {
                if(AirConfig.Share.CloseNotifyTime != CloseNotifyTimeEnum.Never)
                {
                    startCloseWindowTask(AirConfig.Share.CloseNotifySecond);
                }
            }else
            {
                if(AirConfig.Share.CloseSMSNotifyTime != CloseNotifyTimeEnum.Never)
                {
                    if(mouseEnter)
                    {
                        startCloseWindowTask(CommonSetting.NotifyWindowCloseTime);
                    }else{
                        startCloseWindowTask(AirConfig.Share.CloseSMSNotifySecond);
                    }
                }
            }
        }
        /// <summary>
        /// True puts the strip flush with the right edge; for example, window width 360 and strip
        /// width 120 give x 240. False parks it at x 360, just outside, and hides it along with the
        /// background.
        /// </summary>
        private void setviewToolState(bool state)
        {
            CGSize size = viewTool.Frame.Size;
            if (state)
            {
                viewTool.SetFrameOrigin(new CGPoint(Window.Frame.Width - size.Width, 0));
            }
            else
            {
                viewTool.SetFrameOrigin(new CGPoint(Window.Frame.Width, 0));
            }
            img_bg.Hidden = !state;
            viewTool.Hidden = !state;
        }

        /// <summary>
        /// The event point is turned into screen coordinates and tested against Window.Frame, which
        /// is also in screen coordinates, so only leaving the window frame clears the hover.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited (theEvent);
            CGRect frame = Window.Frame;
            CGPoint pt = theEvent.LocationInWindow;
            CGRect locationRect = new CGRect(pt, new CGSize(0, 0));
            locationRect = Window.ConvertRectToScreen(locationRect);
            if (!Window.ContentView.IsMouseInRect(locationRect.Location, frame))
            {
                IsMouseEntered = false;
            }
        }

        /// <summary>
        /// For example, a 1440x900 screen, a 360x100 frame and a 22-point menu bar give x 1080 and
        /// y 900-100-22-2 = 776, two points below the bar. X and Y use the frame's current size
        /// before width and height are forced to 360x100.
        /// </summary>
        private void setFrameOrigin()
        {
            CGRect screenRect = NSScreen.Screens[0].Frame;
            CGRect frame = Window.Frame;

            frame.X = screenRect.Width - frame.Width;
            frame.Y = screenRect.Height - frame.Height - NSStatusBar.SystemStatusBar.Thickness - 2;

            frame.Width = _cntWinWidth;
            frame.Height = _cntWinNormalHeight;

            Window.SetFrame(frame, false, true);
        }

        //处理鼠标down
        private void mouseDownEvent(object sender, EventArgs e)
        {
            if (_isMouseDown || _isBusy) return;
            _isMouseDown = true;
            try {
                // 打开短信
                AirSMS sms = _airNotify as AirSMS;
                MCController mCController = (NSApplication.SharedApplication.Delegate as AppDelegate).MCController;
                if (mCController != null)
                {
                    mCController.SendAction("Open_SMS", sms.Device, sms);
                }
                closeWindow();
            }catch(Exception ex)
            {
                Log.Warning(ex, "mouseDownEvent");
            }
        }

        /// <summary>
        /// Any click in the window outside a control opens the message.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            mouseDownEvent(this, EventArgs.Empty);
        }

        //处理鼠标移动，显示组件状态
        public override void MouseMoved(NSEvent theEvent)
        {
            base.MouseMoved(theEvent);
            if (_mouseEntered && viewTool.Hidden && !IsBusy && _hasTools)
            {
                setviewToolState(_mouseEntered);
            }
        }
        
        /// <summary>
        /// 设置回复短信的状态
        /// </summary>
        /// <param name="state"></param>
        private void setReplayState(bool state)
        {
            try
            {
                AirSMS sms = _airNotify as AirSMS;
                CGRect rect = Window.Frame;
                // Set first so that the false branch's startCloseWindowTask is not blocked by the
                // old busy value.
                IsBusy = state;
                lblFromDevice.Hidden = state;
                lblTime.Hidden = state;
                viewContent.Hidden = !state;
                btnCloseSMS.Hidden = !state;
                btnSend.Hidden = !state;
                
                img_bg.Hidden = true;
                viewTool.Hidden = true;

                if (state)
                {
                    stopCloseWindowTask();
                    txtMessage.Value = "";
                    txtMessage.Value = sms.Content;
                    rect = Window.Frame;
                    rect.Y = rect.Y - 30;
                    rect.Width = _cntWinWidth;
                    rect.Height = rect.Height + 30;

                    Window.SetFrame(rect, true, true);
                
                    btnCloseSMS.SetFrameOrigin(new CGPoint(0, 0));
                    btnSend.SetFrameOrigin(new CGPoint(btnCloseSMS.Frame.Width, 0));
                }
                else
                {
                    startCloseWindowTask();
                    txtMessage.Value = "";
                    rect.Y = rect.Y + (rect.Height - _cntWinNormalHeight);
                    rect.Width = _cntWinWidth;
                    rect.Height = _cntWinNormalHeight;
                    Window.SetFrame(rect, true, false);
                    // Negative y values push Cancel and Send below the bottom edge, hiding them
                    // without changing Hidden.
                    btnCloseSMS.SetFrameOrigin(new CGPoint(0f, -1 * btnCloseSMS.Frame.Height));

                    btnSend.SetFrameOrigin(new CGPoint(btnCancel.Frame.Width, -2 * btnSend.Frame.Height));

                    viewDisplayText.SetFrameSize(new CGSize(viewDisplayText.Frame.Width, rect.Height));
                    viewDisplayText.SetFrameOrigin(new CGPoint(0, 0));
                }
                 
                // Centres the reply area horizontally, 3 points above the button row's height.
                viewContent.SetFrameOrigin(
                    new CGPoint(
                        (rect.Width - viewContent.Frame.Width) / 2,
                        btnCloseSMS.Frame.Height + 3)
                    .ToInt());

                
                lblMessage.Hidden = state;
                scrViewMessage.Hidden = !state;

                // Raises ResetNotifyWindowLocation through the shared socket after every size
                // change.
                AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
                if (state)
                {
                    // The window only becomes key if needed, so it is made key explicitly and
                    // focus goes to the reply box.
                    Window.MakeKeyAndOrderFront(null);
                    Window.MakeFirstResponder(txtContent);
                }
                
            }
            catch(Exception ex)
            {
                Log.Warning(ex, "setReplayState");
            }
        }
        
        /// <summary>
        /// Reached from the timer, the buttons and a click, possibly off the main thread, so it
        /// first re-posts itself to the main thread. After unsubscribing, closing and
        /// deregistering, the controller is no longer referenced by the socket or the registry.
        /// </summary>
        private void closeWindow()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => {
                    closeWindow();
                });
                return;
            }
            _socket.CallBack -= airSocket_CallBack;
            IsBusy = false;
            WhenClose(ICWindowEventArgs.Empty);
            if (_mainController != null)
            {
                (_mainController as IMainWindow).RemoveNotifyController(Identifier);
            }
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void initControls()
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    CGRect frame = Window.Frame;
                    CGRect screenRect = NSScreen.Screens[0].Frame;
                    Window.InitialFirstResponder = Window.ContentView;
                    var w = Window;
                    w.BackgroundColor = NSColor.Clear;
                    w.Level = NSWindowLevel.Status;
                    w.BecomesKeyOnlyIfNeeded = true;
                    w.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces
                                           | NSWindowCollectionBehavior.Stationary
                                           | NSWindowCollectionBehavior.FullScreenAuxiliary;
                    ((Window.ContentView as BackgroundView)).BackgroundColor = ThemeColor.PanelBackgroundColor;
                    // Cascading is turned off so AppKit does not offset the frame that
                    // setFrameOrigin sets explicitly.
                    this.ShouldCascadeWindows = false;
                    setFrameOrigin();
                    Window.UseAquaAppearnce();

                    btnClose.MouseHoverImage = ResourcesHelper.GetImage("closed2-h.png");
                    btnClose.MouseExitImage = ResourcesHelper.GetImage("closed2.png");
                    btnClose.CanMouseDownBackground = false;
                    btnClearContent.Image = ResourcesHelper.GetImage("closed2-h.png");
                    img_bg.Image = ResourcesHelper.GetImage("notify_bg.png");

                    btnReplay.DrawLineBorder = DrawLineBorder_Enum.Left;

                    btnCancel.DrawLineBorder = DrawLineBorder_Enum.Top;

                    btnOkDel.DrawLineBorder = DrawLineBorder_Enum.Top | DrawLineBorder_Enum.Left;

                    btnCloseSMS.DrawLineBorder = DrawLineBorder_Enum.Top;
                    btnSend.DrawLineBorder = DrawLineBorder_Enum.Top | DrawLineBorder_Enum.Left;

                    //回复发送的内容
                    txtContent.AllowsAutoResize = true;

                    imgInfo.Image = ResourcesHelper.GetImage("warn.png");

                    //短信的内容
                    txtMessage.Font = ThemeFont.SystemFontSmall;
                    txtMessage.Editable = false;
                    scrViewMessage.BackgroundColor = ThemeColor.PanelBackgroundColor;

                    scrViewMessage.Hidden = true;
                    // Copies the default paragraph style so the 2-point line spacing does not
                    // change the shared default.
                    NSMutableParagraphStyle wrappingParagraphStyle =
                        (NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle);
                    wrappingParagraphStyle.LineSpacing = 2;
                    txtMessage.DefaultParagraphStyle = wrappingParagraphStyle;
                    ((tbTextView)txtMessage).MinRowHeight = 12;
                    ((tbTextView)txtMessage).AllowsAutoResize = true;
                    ((tbTextView)txtMessage).MaxRows = 10;
                    ((tbTextView)txtMessage).ResizeEvent += txtMessage_ResizeEvent;
                    // The reply box grows up to three rows. Each growth is reported to
                    // txtContent_ResizeEvent.
                    txtContent.Font = ThemeFont.SystemFontSmall;
                    txtContent.MaxRows = 3;
                    txtContent.ResizeEvent += txtContent_ResizeEvent;
                    txtContent.KeyDownEvent += txtContent_KeyDownEvent;
                    // On close, the frame collapses to zero width at the right edge of the
                    // window's screen, falling back to the first screen, with animation.
                    Window.WillClose += (sender, e) =>
                    {
                        try
                        {
                            CGRect wFrame = Window.Frame;
                            if(Window.Screen != null)
                            {
                                screenRect = Window.Screen.Frame;
                            }
                            wFrame.X = screenRect.Width;
                            wFrame.Width = 0;
                            Window.SetFrame(wFrame, true, true);
                        }catch(Exception ex)
                        {
                            Log.Warning(ex, "MessageController.WillClose");
                        }
                    };
                    Refresh(_airNotify);
                }
                
            }catch(Exception ex)
            {
                Log.Warning(ex, "MessageController.initControls");
            }
        }

        /// <summary>
        /// NewHeight is added to the current height, so it acts as a change. For example, 60 + 16
        /// gives 76, and a negative value shrinks the area.
        /// </summary>
        private void txtContent_ResizeEvent(object sender, tbNSEventArgs e2)
        {
            try
            {
                viewContent.SetFrameSize(new CGSize(viewContent.Frame.Width, viewContent.Frame.Height + e2.NewHeight));
                AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
            }catch(Exception ex)
            {
                Log.Warning(ex, "txtContent_ResizeEvent");
            }
        }

        /// <summary>
        /// Refits the text view, recentres the reply area and grows the message scroll view by the
        /// height change. It then places the scroll view's top 10 points below the title's y: title
        /// y 70 and height 40 give origin y 20.
        /// </summary>
        private void txtMessage_ResizeEvent(object sender, tbNSEventArgs e)
        {
            try
            {
                CGRect rect = Window.Frame;
                viewDisplayText.SetFrameSize(new CGSize(viewDisplayText.Frame.Width, rect.Height));
                viewDisplayText.SetFrameOrigin(new CGPoint(0, 0));
                viewContent.SetFrameOrigin(
                    new CGPoint(
                        (rect.Width - viewContent.Frame.Width) / 2,
                        btnCancel.Frame.Height + 3)
                        .ToInt());
                scrViewMessage.SetFrameSize(new CGSize(scrViewMessage.Frame.Width, scrViewMessage.Frame.Height + e.NewHeight));
                scrViewMessage.SetFrameOrigin(new CGPoint(scrViewMessage.Frame.X, lblTitle.Frame.Location.Y - scrViewMessage.Frame.Height - 10));
                AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
            }catch (Exception ex)
            {
                Log.Warning(ex, "txtMessage_ResizeEvent");
            }
        }

        /// <summary>
        /// Option+Return and Control+Return are left to the text view. A plain Return or keypad
        /// Enter sends the reply and cancels the key.
        /// </summary>
        private void txtContent_KeyDownEvent(object sender, tbNSEventArgs e)
        {
            if ((e.EventArg.ModifierFlags & NSEventModifierMask.AlternateKeyMask) == NSEventModifierMask.AlternateKeyMask)
            {
                if(e.EventArg.KeyCode == (ushort)NSKey.Return || e.EventArg.KeyCode == (ushort)NSKey.KeypadEnter)
                {
                    return;
                }
            }
            
            if ((e.EventArg.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
            {
                if (e.EventArg.KeyCode == (ushort)NSKey.Return || e.EventArg.KeyCode == (ushort)NSKey.KeypadEnter)
                {
                    return;
                }
            }

            if (e.EventArg.KeyCode == (ushort)NSKey.KeypadEnter || e.EventArg.KeyCode == (ushort)NSKey.Return)
            {
                btnSend_Action(btnSend, EventArgs.Empty);
                e.Cancel = true;
            }
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            _hasDidMoved = true;
            base.MouseDragged(theEvent);
        }

        /// <summary>
        /// Reports the deletion locally at once, deletes on the device on a background thread whose
        /// errors are only logged, and closes without waiting.
        /// </summary>
        private void btnOkDel_Action(object sender, EventArgs e)
        {
            AirSMS sms = _airNotify as AirSMS;
            TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.DeleteSMS);

            airSocket.OnSMSCallBack(AirMsgType.SocketSmsDelete, sms);
            ThreadManager.Shares.Start("Message.DeleteSMSMessage", () => {
                try
                {
                    airSocket.DeleteSMSMessage(sms.Device, sms.MessageRowID.ToInt32());
                } catch(Exception ex)
                {
                    Log.Warning(ex, "DeleteSMSMessage");
                }
            });
            closeWindow();
        }
        /// <summary>
        /// Leaves the confirmation view. The timer is not restarted here but on the next pointer
        /// exit, now that busy is false.
        /// </summary>
        private void btnCancel_Action(object sender, EventArgs e)
        {
            IsBusy = false;
            setDeleteState(false);
        }
        /// <summary>
        /// An empty reply is ignored and the window stays open. Otherwise a new SMS to the same
        /// number and group is created, the original is marked read, the send is posted locally and
        /// done in the background, and the window closes.
        /// </summary>
        private void btnSend_Action(object sender, EventArgs e)
        {
            string content = ((NSString)txtContent.Value).ToString();

            if (!string.IsNullOrEmpty(content))
            {
                TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.SendSMSFromNotification);
                AirSMS sms = _airNotify as AirSMS;
                AirSMS newSms = AirSMS.Create(sms.Device, sms.PhoneNumber, sms.GroupID, content);

                airSocket.OnSMSCallBack(AirMsgType.SocketSmsIsRead, sms);
                airSocket.OnSMSCallBack(AirMsgType.SocketSmsSend, newSms);

                ThreadManager.Shares.Start("MessageController.SendSingleSMS", () =>
                {
                    try
                    {
                        airSocket.SendSingleSMS(newSms, AirErrorCode.SMSNotifySendSMS, null);
                    }
                    catch(Exception ex)
                    {
                        Log.Warning(ex, "Message.SendSingleSMS");
                    }
                });
                closeWindow();
            }
        }

        /// <summary>
        /// Falls back to the shared socket when none was injected, and caches it in _socket.
        /// </summary>
        private AirSocket airSocket
        {
            get
            {
                if (_socket == null)
                {
                    _socket = AirSocket.Shares;
                }
                return _socket;
            }
        }

        private void btnClearContent_Action(object sender, EventArgs e)
        {
            txtContent.Value = "";
        }

        /// <summary>
        /// Clears the draft and returns to the normal preview, which also restarts the close timer.
        /// </summary>
        private void btnCloseSMS_Action(object sender, EventArgs e)
        {
            txtContent.Value = "";
            setReplayState(false);
        }

        /// <summary>
        /// Marks the message read, records the close for analytics, then closes.
        /// </summary>
        private void btnClose_Action(object sender, EventArgs e)
        {
            AirSMS sms = _airNotify as AirSMS;
            airSocket.OnSMSCallBack(AirMsgType.SocketSmsIsRead, sms);
            TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.CloseSMS);
            closeWindow();
        }
        /// <summary>
        /// Setting busy first keeps the timer from starting while the confirmation is shown.
        /// </summary>
        private void btnDelete_Action(object sender, EventArgs e)
        {
            IsBusy = true;
            setDeleteState(true);
        }
        /// <summary>
        /// Busy is also set inside setReplayState; setting it here first keeps the order the same
        /// as in delete.
        /// </summary>
        private void btnReplay_Action(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.ReplySMS);
            IsBusy = true;
            setReplayState(true);
        }
    }
}
