/*
 * Runs one pop-up notification window in the top-right corner of the main screen: it fills its
 * labels, icon and action buttons from a single notify object and closes itself through a one-shot
 * timer. Hovering stops the timer, reveals the tool panel and marks the notify read. Leaving
 * restarts the timer. A click on the body routes the user by notify type. The tool buttons and the
 * "more" menu send reply, dismiss, disable or custom actions through the socket. Reply mode
 * enlarges the window and holds it open until send or cancel. CloseWindow, on the main thread,
 * unregisters the controller, drops its references and closes the window.
 */
using System;
using System.IO;
using System.Linq;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
namespace GarroVik
{
	[Register("NotifyController")]
	public partial class NotifyController : NSWindowController,IWindowController,ICWindow
	{
        #region variales

        /// <summary>
        /// Set by MouseDragged once the user drags the window. Nothing here clears it, so it stays
        /// true for the rest of the window's life.
        /// </summary>
        private bool _hasDidMoved = false;
        /// <summary>
        /// The pending auto-close timer, or null. startTask always invalidates the old one before
        /// it schedules a new one, so at most one close countdown is live at a time.
        /// </summary>
        private NSTimer _tmrTask = null;
        /// <summary>
        /// Socket given to the constructor. The airSocket property falls back to AirSocket.Shares
        /// while this is null, which includes after WhenClose clears it.
        /// </summary>
        private AirSocket _socket = null;
        /// <summary>
        /// Last hover state seen by IsMouseEntered. The setter compares against it, so repeated
        /// enter or exit events do not restart the timer or redraw the tool panel.
        /// </summary>
        private bool _mouseEntered = false;
        /// <summary>
        /// Backing field for hasRead. The read side effects run only on a false-to-true change, so
        /// the counters drop once per displayed notify.
        /// </summary>
        private bool _hasRead = false;
        /// <summary>
        /// True when the current notify has tool buttons to show. displayContent sets it by notify
        /// type, and it gates whether hovering slides viewTool in.
        /// </summary>
        private bool _hasTools = false;
        /// <summary>
        /// Copied from !IgnoreAutoClose in displayContent. The one-argument startTask only
        /// schedules a close while this is true.
        /// </summary>
        private bool _autoClose = false;
        /// <summary>
        /// These four keys are written into button Identifiers and action keys. btnTool_Activated
        /// and btnPopup_MenuItemClick switch on them to tell built-in actions from keys supplied by
        /// the notify.
        /// </summary>
        private const string _cntDisableKey = "#@disable";        //禁用通知
        private const string _cntDismissKey = "#@dismiss";        //忽略通知
        private const string _cntReplayKey = "#@replay";          //回复通知
        private const string _cntMoreKey = "#@more";              //更多
        /// <summary>
        /// Fixed window width used in setReplayState, and the normal height that both the message
        /// resize in setlblMessageStringValue and the return from reply mode fall back to.
        /// </summary>
        private const float _cntWinWidth = 360f;
        private const float _cntWinNormalHeight = 100f;
        private const float _cntButtonWidth = 90f;
        private const float _cntWinReplayHeight = 140f;
        /// <summary>
        /// True while the reply editor is open. It blocks auto-close scheduling and the hover tool
        /// panel, and in displayContent it can merge a new chat message into the shown text.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Main window controller this pop-up registers with under Identifier. CloseWindow removes
        /// the registration, and WhenClose then drops the reference.
        /// </summary>
        private NSWindowController _mainController;
        /// <summary>
        /// The notify being shown. It is kept as object and cast to AirNotify at each use;
        /// WhenClose sets it to null.
        /// </summary>
        private object _airNotify = null;
        /// <summary>
        /// Set by the first handled click on the body. lblMessage_Activated and mouseDownEvent both
        /// skip their routing while it is true.
        /// </summary>
        private bool _isMouseDown = false;
        #endregion

        #region Properties

        /// <summary>
        /// Lets callers learn whether the user has dragged this window, for example before moving
        /// it again.
        /// </summary>
        public bool HasDidMoved
        {
            get { return _hasDidMoved; }
        }
        /// <summary>
        /// Reply-mode flag. setReplayState sets it and CloseWindow clears it.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; }
        }
        public NSWindowController MainController
        {
            get { return _mainController; }
            set { _mainController = value; }
        }
        /// <summary>
        /// The raw notify object. The setter does not redraw; Refresh goes through displayContent
        /// to show a new one.
        /// </summary>
        public object Notify
        {
            get { return _airNotify; }
            set { _airNotify = value; }
        }
        private string _identifier = "";
        /// <summary>
        /// Key under which Initialize registers this controller with the main window. The getter
        /// turns a null backing value into "" so callers never see null.
        /// </summary>
        public string Identifier 
        {
            get { return string.IsNullOrEmpty(_identifier) ? "" : _identifier; }
            set { _identifier = value; }
        }
        #endregion

        #region Private Method

        /// <summary>
        /// Schedules a single auto-close after time seconds, replacing any earlier countdown. In
        /// reply mode it does nothing, so the window stays open while the user types.
        /// </summary>
        private void startTask(double time,string fromModule)
        {
            try
            {
                // Returning here leaves any running timer untouched. setReplayState stops the
                // timer before it sets busy, so in practice no countdown runs during a reply.
                if (IsBusy) return;
                // Invalidating first keeps an earlier timer from firing a second CloseWindow after
                // this one has been rescheduled.
                if (_tmrTask != null)
                {
                    _tmrTask.Invalidate();
                    _tmrTask = null;
                }
                // The one-argument CreateScheduledTimer overload fires once on the current run
                // loop. The callback closes the window and passes the delay only as a debug tag.
                _tmrTask = NSTimer.CreateScheduledTimer(time, delegate(NSTimer timer)
                {
                    this.CloseWindow(string.Format("startTask = {0}",time));
                });
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "NotifyController.startTask");
            }
        }
        /// <summary>
        /// Cancels the auto-close countdown. It is called on hover, when showing new content, when
        /// entering reply mode and inside WhenClose. Calling it with no timer does nothing.
        /// </summary>
        private void stopTask()
        {
            if (this._tmrTask != null)
            {
                this._tmrTask.Invalidate();
                this._tmrTask.Dispose();
                this._tmrTask = null;
            }
        }

        /// <summary>
        ///   固定在右上角
        /// </summary>
        private void setFrameOrigin()
        {
            // Screens[0] is the screen holding the menu bar, so the window is pinned to that
            // display even if another screen is active.
            CGRect screenRect = NSScreen.Screens[0].Frame;
            CGRect rect = this.Window.Frame;
            // Example: a 1440×900 screen, a 360×100 window and a 24 pt status bar give X = 1080
            // and Y = 900 − 100 − 24 − 2 = 774, so the window sits flush right, 2 pt below the
            // menu bar.
            rect.X = screenRect.Width - rect.Width;

            //NSScreen.Screens[0].VisibleFrame.Height:从状态栏下面开始算
            //NSStatusBar.SystemStatusBar.Thickness：状态栏厚度
            rect.Y = screenRect.Height - rect.Height - NSStatusBar.SystemStatusBar.Thickness - 2;
            // The frame is applied without animation but with display, so the window appears
            // already in place.
            this.Window.SetFrame(rect, false, true);
        }
        /// <summary>
        ///   是否移动
        /// </summary>
		public override void MouseDragged(NSEvent theEvent)
        {
            // Records the drag before passing the event on, so the base class still handles it as
            // usual.
            this._hasDidMoved = true;
            base.MouseDragged(theEvent);
        }
        /// <summary>
        /// mouse enter event
        /// </summary>
        /// <param name="theEvent">NSEvent</param>
        public override void MouseEntered(NSEvent theEvent)
        {
            // The enter event is checked against the content view bounds before anything changes.
            // A hover inside the content marks the notify read and starts hover mode.
            this.isMouseEntered(theEvent.LocationInWindow);
            base.MouseEntered(theEvent);
        }
        /// <summary>
        /// mouse down event
        /// </summary>
        /// <param name="theEvent">NSEvent</param>
        public override void MouseDown(NSEvent theEvent)
        {
            // Any click on the window background runs the same routing as a click on the message
            // label, through mouseDownEvent.
            this.mouseDownEvent(this,EventArgs.Empty);
        }

        private void startTask(string fromModule)
        {
            // Timer restart used after hover or reply mode ends. It uses
            // CommonSetting.NotifyWindowCloseTime, while the first show in displayContent uses
            // AirConfig.Share.CloseNotifySecond, and neither runs when the user picked Never.
            if (_autoClose && AirConfig.Share.CloseNotifyTime != CloseNotifyTimeEnum.Never)
                this.startTask(CommonSetting.NotifyWindowCloseTime, fromModule);
        }

        /// <summary>
        /// 鼠标是否进入窗口
        /// </summary>
        private bool IsMouseEntered
        {
            get { return _mouseEntered; }
            set
            {
                // The early return keeps duplicate enter or exit events from stopping and
                // restarting the timer over and over.
                if (_mouseEntered == value) return;
                _mouseEntered = value;
                // The tool panel only follows the hover state when the notify has tools and no
                // reply is open, since setReplayState hides viewTool itself.
                if (this._hasTools && !IsBusy)
                {
                    this.setviewToolState(value);
                }

                // Hovering pauses the auto-close, and leaving restarts it with the full delay, not
                // the time that was left.
                if (value)
                {
                    this.stopTask();
                }
                else
                {
                    this.startTask("NotifyController.IsMouseEntered");
                }
            }
        }
        
        /// <summary>
        /// Slides the tool panel in or out along the right edge and shows or hides the background
        /// image with it, so img_bg and viewTool always change together.
        /// </summary>
        private void setviewToolState(bool state)
        {
            CGSize size = this.viewTool.Frame.Size;
            if (state)
            {
                // Shown position: right-aligned at the bottom. Example: a 360-wide window and a
                // 90-wide panel give X = 270.
                this.viewTool.SetFrameOrigin(new CGPoint(this.Window.Frame.Width - size.Width, 0));

            }
            else
            {
                // Hidden position: just past the right edge at X = window width, so the panel
                // would start off-screen when shown again.
                this.viewTool.SetFrameOrigin(new CGPoint(this.Window.Frame.Width, 0));
            }
            this.img_bg.Hidden = !state;
            this.viewTool.Hidden = !state;
        }
        /// <summary>
        ///   鼠标移动事件
        /// </summary>
        /// <param name="theEvent">the event.</param>
        public override void MouseMoved(NSEvent theEvent)
        {
            // Catches the case where the pointer is already inside but the panel was hidden, for
            // example after leaving reply mode. The next move brings the panel back.
            base.MouseMoved(theEvent);
            if (_mouseEntered && viewTool.Hidden && !IsBusy && this._hasTools)
            {
                this.setviewToolState(_mouseEntered);
            }
        }

        /// <summary>
        ///   鼠标是否进入此窗体区域
        /// </summary>
        /// <param name="mouseAt">the point.</param>
        private void isMouseEntered(CGPoint mouseAt)
        {
            // LocationInWindow is in window coordinates, so it is converted into content view
            // space before the bounds test.
            CGPoint location = this.Window.ContentView.ConvertPointFromView(mouseAt, null);
            if (this.Window.ContentView.IsMouseInRect(location, this.Window.ContentView.Bounds))
            {
                this.hasRead = true;
                this.IsMouseEntered = true;
            }
        }

        /// <summary>
        /// Marking the notify read has side effects. It lowers the per-device and system unread
        /// counters and tells the socket, but only on a change from false to true.
        /// </summary>
        private bool hasRead
        {
            get { return _hasRead; }
            set
            {
                // Repeat assignments are ignored, so hovering many times or closing after hovering
                // counts the read only once.
                if (_hasRead == value)
                    return;
                _hasRead = value;

                // Setting it back to false, as displayContent does, only re-arms the flag. Nothing
                // is sent in that case.
                if (_hasRead == true && _airNotify != null)
                {
                    AirNotify pushMessage = _airNotify as AirNotify;

                    // The device counter is only lowered while positive, so it cannot go below
                    // zero here.
                    if (pushMessage.Device != null && pushMessage.Device.TipCountOfNotify > 0)
                    {
                        pushMessage.Device.TipCountOfNotify--;
                    }

                    pushMessage.IsUnread = false;
                    // The socket is told the notify is read, with its device, so other views can
                    // update their unread state.
                    airSocket.OnCallBack(AirMsgType.NotifyIsRead, pushMessage,pushMessage.Device);
                    if (pushMessage.IsSystemNotication)
                    {
                        // System notifications also keep a separate counter on the socket, which
                        // drops by one here.
                        airSocket.TipCountOfSystem -= 1;
                    }
                }
            }
        }
   
        /// <summary>
        ///   鼠标退出事件
        /// </summary>
        /// <param name="theEvent">the event.</param>
		public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            // The exit point is turned into a zero-size screen rect so it can be compared with
            // Window.Frame, which is in screen coordinates.
            CGRect winFrame = Window.Frame;
            CGPoint point = theEvent.LocationInWindow;
            CGRect screenPoint = new CGRect(point,new CGSize(0,0));
            screenPoint = Window.ConvertRectToScreen(screenPoint);

            // Exits into child views or across the window border still leave the point inside the
            // frame. Only a point truly outside ends hover mode.
            if (!this.Window.ContentView.IsMouseInRect(screenPoint.Location, winFrame))
            {
                this.IsMouseEntered = false;
            }
        }

        /// <summary>
        /// Sets winow message label width and height
        /// </summary>
        private void setlblMessageStringValue(AirNotify notify)
        {
            // In fixed-size mode, or when tool buttons are shown, the label keeps its size. The
            // first line stays and all later lines are joined with "~" on a second line.
            if (!notify.AllowResizeWindow || this._hasTools)
            {
                //最多只展示2行。过长的用~表示
                var aryContent = notify.Content.Split('\n');
                // Example: "a\nb\nc" becomes "a" + "\n" + "b~c". Content without a newline is
                // shown unchanged.
                string strText = aryContent[0];
                if (aryContent.Length > 1)
                {
                    strText += "\n" + string.Join("~", aryContent, 1, aryContent.Length - 1);
                }
                // A trailing empty line leaves a dangling "~". For example "a\nb\n" gives "a\nb~",
                // which is trimmed to "a\nb".
                if (strText.EndsWith("~", StringComparison.OrdinalIgnoreCase))
                {
                    strText = strText.TrimEnd('~');
                }
                this.lblMessage.StringValue = strText;
                return;
            }
            // Resizable path: the window height follows the measured text height, with the top
            // edge kept fixed so the window stays under the menu bar.
            CGRect rectMessage = this.lblMessage.Frame;
            var rectWin = this.Window.Frame;
            var rectNewWin = this.Window.Frame;
            // Word wrapping must be set before measuring, or the bounding rect would be worked out
            // for a single truncated line.
            this.lblMessage.Cell.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            this.lblMessage.StringValue = notify.Content;

            var nsHeight = (nfloat)120;//高度最高120
			// The text is measured 5 pt narrower than the label and at most 120 pt tall. Text that
			// needs more is cut off at the last visible line, so the window never grows by more
			// than 120 minus the label height.
			var messageTextSize = this.lblMessage.AttributedStringValue.BoundingRectWithSize(new CGSize(rectMessage.Size.Width - 5, nsHeight), (NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine));
            var nHeight = messageTextSize.Height;
			// Growing case. Example: label 34 pt, text 50 pt gives add = 16. The origin moves down
			// 16 and the height grows 16, so the top edge stays where it was.
			if (rectMessage.Height < nHeight)
            {
                var add = nHeight - rectMessage.Height;
                rectNewWin = new CGRect(new CGPoint(rectNewWin.Left, rectNewWin.Top - add),
                                        new CGSize(rectNewWin.Width, rectNewWin.Height + add));
            }
            else if (this.Window.Frame.Height > _cntWinNormalHeight && rectMessage.Height != nHeight)
            {
                // Example: a 140 pt window, a 50 pt label and 34 pt of text give remove = 16 and a
                // new height of 124, with the origin moved up 16 to keep the top edge fixed.
                var remove = rectMessage.Height - nHeight;
                var newHeight = this.Window.Frame.Height - remove;
                // Clamp: with a 110 pt window and remove = 30, newHeight would be 80, so it is
                // raised to the normal 100.
                if (newHeight < _cntWinNormalHeight)
                {
                    newHeight = _cntWinNormalHeight;
                }
                rectNewWin = new CGRect(new CGPoint(rectNewWin.Left, rectNewWin.Top + (this.Window.Frame.Height - newHeight)),
                                        new CGSize(rectNewWin.Width, newHeight));
            }
            // The frame, the callback and the label move only run when the window really changed,
            // so equal heights trigger no relayout.
            if (rectNewWin.Top != rectWin.Top || rectNewWin.Height != rectWin.Height)
            {
                this.Window.SetFrame(rectNewWin, true);
                // Other open notify windows are stacked by their owner, so every size change is
                // reported to have them moved.
                AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);

                // The label is placed 2 pt under the title with the measured height, so its top
                // lines up under the title in the new frame.
                var lblMessageTop = this.lblTitle.Frame.Top - nHeight - 2;
                this.lblMessage.Frame = new CGRect(new CGPoint(rectMessage.Left, lblMessageTop),
                                              new CGSize(rectMessage.Width, nHeight));
            }
            // Making the label selectable lets the user copy the full text in the resizable
            // layout.
            this.lblMessage.Selectable = true;
        }
        /// <summary>
        /// Shows a notify in this window. In reply mode a chat message can be merged into the open
        /// conversation; otherwise everything is rebuilt: tools, message, title, time, device
        /// label, icon, sound and auto-close timer. Any failure is logged and the window stays as
        /// it is.
        /// </summary>
        private void displayContent(object notify)
        {
            try
            {
                // The countdown stops before content changes, so the old notify's timer cannot
                // close the window over the new one. It is rescheduled at the end of the normal
                // path.
                this.stopTask();
				AirNotify airNotify = notify as AirNotify;
                var dev = airNotify.Device;
                // The old notify is kept so the merge path can prepend its text after _airNotify
                // is replaced.
                var previous = this._airNotify as AirNotify;
                this._airNotify = notify;
                // A new notify starts unread, so the next hover or close counts it read through
                // hasRead.
                this.hasRead = false;
                // The "not again" check box is only visible for notifies that offer it.
                this.chkNotAgain.Hidden = !airNotify.NotShowAgain;
                // Merge path: in reply mode, a chat message (non-empty ChatId) from any package
                // other than the one compared here is added to the open conversation, and the
                // layout and timer are left alone.
                if (IsBusy && !airNotify.ChatId.IsEmpty() && //
                              !airNotify.ApkID.Compare("org.telegram.messenger")) //
                {
                    try
                    {
                        // The previous notification's content is kept above the new one's.
                        var notify2 = this._airNotify as AirNotify;
                        notify2.Content = previous.Content + "\r" + airNotify.Content;
                        this.setlblMessageStringValue(notify2);
                        this.txtMessage.Value = notify2.Content;
                        // Scrolling to the last character keeps the newest merged message in view.
                        this.txtMessage.ScrollRangeToVisible(new NSRange(notify2.Content.Length - 1, 1));
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "displayContent");
                    }
                }
                else
                {
                    // Normal path: the auto-close choice is taken from each new notify.
                    this._autoClose = !airNotify.IgnoreAutoClose;
                    if (airNotify.NotifyType == AirNotifyType.Alert)
                    {
						// Alert click statistics are only sent when the alert has an action key.
						if (!airNotify.ActionKey.IsEmpty())
						{
							AirDataCollector.Instance.SendPushClickStat(airNotify.MsgID, airSocket.User.AccountId, airSocket.DeviceID, "1");
						}
                        TDConnector.Shares.Collect(dev, ActionDataType.View, AirModelKey.PopupNotification, AirModelKey.ShowAlert, "");
                    }
                    // Tools and the second button's image are reset first, so a layout from a
                    // previous notify cannot leak into one that has no tools.
                    this._hasTools = false;
                    this.btnTool2.Image = null;
                    switch (airNotify.NotifyType)
                    {
                        // Phone notifies get tools only when they carry a positive NID. The
                        // buttons are then chosen from IsReply, the device's Android level and the
                        // notify's own action list.
                        case AirNotifyType.Phone:
                            {
                                // Older devices, tested by this helper, get a Disable button in
                                // place of the "more" menu.
                                bool blnIsLess43 = airNotify.Device.IsLessAndroid4x3();
                                this._hasTools = airNotify.NID > 0;
                                if (this._hasTools)
                                {
                                    // No actions of its own: the buttons come only from the
                                    // built-in reply, dismiss and disable keys.
                                    if (airNotify.Actions.Count == 0)
                                    {
                                        if (airNotify.IsReply)
                                        {
                                            this.btnTool1.Identifier = _cntReplayKey;
                                            this.btnTool1.Title = ResourcesHelper.GetString("SMS_Reply_Button");
                                            if (blnIsLess43)
                                            {
                                                this.btnTool2.Identifier = _cntDisableKey;
                                                this.btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
                                            }
                                            else
                                            {
                                                this.btnTool2.Identifier = _cntMoreKey;
                                                this.btnTool2.Title = ResourcesHelper.GetString("Notify_More_Button");
                                                this.btnTool2.Image = CommonSetting.CombinDownIcon;
                                                // Dismiss and Disable are appended to the notify's
                                                // own Actions list, so the "more" menu built in
                                                // popupMoreMenu lists them.
                                                airNotify.Actions.Add(new ActionObject(_cntDismissKey,
                                                    ResourcesHelper.GetString("Notify_Dismiss_Button")));
                                                airNotify.Actions.Add(new ActionObject(_cntDisableKey,
                                                    ResourcesHelper.GetString("Notify_Disable_Button")));
                                            }
                                        }
                                        else //if not replayable messages
                                        {
                                            // On an older device with no reply, the single Disable
                                            // button fills the whole 90×100 tool area from the
                                            // origin, and btnTool1 is hidden.
                                            if (blnIsLess43)
                                            {
                                                this.btnTool2.SetFrameSize(new CGSize(_cntButtonWidth, _cntWinNormalHeight));
                                                this.btnTool2.SetFrameOrigin(new CGPoint(0, 0));
                                                this.btnTool2.Identifier = _cntDisableKey;
                                                this.btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
                                                this.btnTool1.Hidden = true;   
                                            }
                                            else
                                            {
                                                this.btnTool1.Identifier = _cntDismissKey;
                                                this.btnTool1.Title = ResourcesHelper.GetString("Notify_Dismiss_Button");

                                                this.btnTool2.Identifier = _cntDisableKey;
                                                this.btnTool2.Title = ResourcesHelper.GetString("Notify_Disable_Button");
                                            }
                                        }
                                    }
                                    else //if has actions
                                    {
                                        // With actions and reply: btnTool1 is Reply and the
                                        // built-in keys go after the notify's actions. Example:
                                        // [A] becomes [A, dismiss, disable], and the count of 3
                                        // leads to a "more" button.
                                        if (airNotify.IsReply)
                                        {
                                            this.btnTool1.Identifier = _cntReplayKey;
                                            this.btnTool1.Title = ResourcesHelper.GetString("SMS_Reply_Button");

                                            //add dismiss and disable key
                                            airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDismissKey,
                                                ResourcesHelper.GetString("Notify_Dismiss_Button")));
                                            airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDisableKey,
                                                ResourcesHelper.GetString("Notify_Disable_Button")));
                                        }
                                        else if(blnIsLess43)
                                        {
                                            // Older device with actions: btnTool1 becomes Disable
                                            // and Actions is left as it was. Example: [A] keeps a
                                            // count of 1, so btnTool2 becomes A itself.
                                            this.btnTool1.Identifier = _cntDisableKey;
                                            this.btnTool1.Title = ResourcesHelper.GetString("Notify_Disable_Button");
                                        }
                                        else
                                        {
                                            // Otherwise the first action is moved onto btnTool1.
                                            // Example: [A, B] gives btnTool1 = A, then [B,
                                            // dismiss, disable], count 3, "more".
                                            this.btnTool1.Identifier = airNotify.Actions[0].Key;
                                            this.btnTool1.Title = airNotify.Actions[0].Text;
                                            airNotify.Actions.RemoveAt(0);
                                            //add dismiss and disable key
                                            airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDismissKey,
                                                ResourcesHelper.GetString("Notify_Dismiss_Button")));
                                            airNotify.Actions.Insert(airNotify.Actions.Count, new ActionObject(_cntDisableKey,
                                                ResourcesHelper.GetString("Notify_Disable_Button")));
                                        }
                                        // A single remaining action goes straight on btnTool2. Two
                                        // or more go behind the "more" button, which opens
                                        // popupMoreMenu.
                                        if (airNotify.Actions.Count == 1)
                                        {
                                            this.btnTool2.Identifier = airNotify.Actions[0].Key;
                                            this.btnTool2.Title = airNotify.Actions[0].Text;
                                        }
                                        else
                                        {
                                            this.btnTool2.Identifier = _cntMoreKey;
                                            this.btnTool2.Title = ResourcesHelper.GetString("Notify_More_Button");
                                            this.btnTool2.Image = CommonSetting.CombinDownIcon;
                                        }
                                    }
                                }
                            }
                            break;
                        case AirNotifyType.FriendAdd:
                            {
                                // Friend requests have tools when they have any actions, but both
                                // buttons are filled only when there are exactly two. With any
                                // other count the buttons keep their previous titles and keys.
                                this._hasTools = airNotify.Actions.Count > 0;
                                if (airNotify.Actions.Count == 2)
                                {
                                    this.btnTool1.Title = airNotify.Actions[0].Text;
                                    this.btnTool1.Identifier = airNotify.Actions[0].Key;
                                    this.btnTool2.Title = airNotify.Actions[1].Text;
                                    this.btnTool2.Identifier = airNotify.Actions[1].Key;
                                }
                            }
                            break;
                    }
                    // The message is laid out after _hasTools is known, since tools force the
                    // fixed two-line layout.
                    this.setlblMessageStringValue(airNotify);

                    //显示标题
                    string appName = airNotify.Title;
                    // An empty Title falls back to the app name.
                    if (appName.IsEmpty() && airNotify.AppInfo != null)
                        appName = airNotify.AppInfo.Name;

                    this.lblTitle.StringValue = appName;
					this.lblTitle.Font = ThemeFont.BoldSystemFontOfSize(12);

                    // Chat messages get the app name in front. Example: app "Chat" and title
                    // "Group" show "Chat:Group".
                    if (!airNotify.ChatId.IsEmpty() && airNotify.AppInfo != null && !airNotify.AppInfo.Name.IsEmpty())
                    {
                        this.lblTitle.StringValue = airNotify.AppInfo.Name + ":" + this.lblTitle.StringValue;
                    }

                    //显示时间
					this.lblTime.StringValue = DateTimeHelper.FormatTime(airNotify.Date);
                    // SizeToFit gives lblTime its real width, which the device label below uses to
                    // lay itself out after it.
                    this.lblTime.SizeToFit();

                    //显示哪台设备发送的
					if (dev != null)
					{
                        // With the default TransferFrom and at most one connected device, the
                        // sender is obvious, so the device name is not shown.
                        if (dev.TransferFrom == default(AirTransferFrom) && airSocket.DeviceCount <= 1)
                            airNotify.ShowDeviceInfo = false;

                        this.lblFromDevice.StringValue = "";
						if (airNotify.ShowDeviceInfo)
						{
							this.lblFromDevice.StringValue = string.Format("{0} {1}", ResourcesHelper.GetString("Common_From"), dev.Name);
							this.lblFromDevice.SizeToFit();

							// Width clamp: title 250, time 60 and device label 220 give 280 > 250,
							// so the label is cut to 190 and fits in the title's width.
							if (this.lblTime.Frame.Width + this.lblFromDevice.Frame.Width > this.lblTitle.Frame.Width)
							{
								this.lblFromDevice.SetFrameSize(
									new CGSize(this.lblTitle.Frame.Width - this.lblTime.Frame.Width, this.lblFromDevice.Frame.Height));
							}

							// The device label starts 2 pt right of the time label, on the same
							// baseline.
							this.lblFromDevice.SetFrameOrigin(new CGPoint(this.lblTime.Frame.Left + this.lblTime.Frame.Width + 2.0f, this.lblTime.Frame.Top));
						}
						// The label is made visible even when ShowDeviceInfo is false; its text
						// was already cleared above.
						this.lblFromDevice.Hidden = false;
					}
                    else
                    {
                        this.lblFromDevice.Hidden = true;
                    }

                    //显示图标
                    bool isFriendAvatar = false;
                    // Friend requests, friend results and transfers from a friend use the friend's
                    // avatar, not an app icon.
                    if (airNotify.NotifyType == AirNotifyType.FriendAdd
                        || airNotify.NotifyType == AirNotifyType.FriendResult)
                        isFriendAvatar = true;

                    if (airNotify.NotifyType == AirNotifyType.Transfer
                        && dev != null
                        && dev.TransferFrom == AirTransferFrom.Friend)
                        isFriendAvatar = true;

                    // A placeholder person icon is set first, so the window never shows a stale
                    // icon while the avatar loads.
                    if (isFriendAvatar)
                    {
                        this.imgIcon.Image = ResourcesHelper.GetImage("icon_person_40.png");
                        AirFriend aFrd = dev as AirFriend;
                        if (aFrd != null)
                        {
                            NSImage imgPhoto = null;
                            // A valid cached avatar file is used at once, rounded to 24 pt on a
                            // light gray border.
                            if (aFrd.AvatarFile.IsValidImageFile())
                            {
                                imgPhoto = ImageHelper.GetRoundImage(NSImage_Extension.ToImage(aFrd.AvatarFile), 24f, ThemeColor.LightGray);
                                if (!NSImage_Extension.Invalid(imgPhoto))
                                {
                                    this.imgIcon.Image = imgPhoto;
                                }
                            }
                            else if (!aFrd.AvatarUrl.IsEmpty())
                            {
                                // The thread key is built from the avatar URL, so while one
                                // download for a URL is running, another notify with the same
                                // avatar does not start a second one.
                                string strThreadKey = "no." + aFrd.AvatarUrl;
                                if (!ThreadManager.Shares.IsAlive(strThreadKey))
                                {
                                    ThreadManager.Shares.Add(strThreadKey, delegate
                                    {
                                        try
                                        {
                                            string strTime = DateTimeHelper.CurrentUnixMilliseconds.ToString();
                                            // The current millisecond time is added as a query, so
                                            // each request URL differs from the one before.
                                            string strUrl = aFrd.AvatarUrl + "?" + strTime;
                                            WebHelper.Share.DownloadFileForSync(strUrl, (aFrd.AvatarFile));

                                            // The download runs on a worker thread, and the image
                                            // view is only updated back on the main thread.
                                            this.BeginInvokeOnMainThread(() =>
                                            {
                                                imgPhoto = NSImage_Extension.ToImage(aFrd.AvatarFile);
                                                if (!NSImage_Extension.Invalid(imgPhoto))
                                                {
                                                    this.imgIcon.Image = ImageHelper.GetRoundImage(imgPhoto, 24f, ThemeColor.LightGray);
                                                }
                                            });
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Log.Warning(ex, "Notify.getFriendAvatar");
                                        }
                                    });
                                }

                            }
                        }
                    }
                    else if (!NSImage_Extension.Invalid(airNotify.Icon))
                    {
                        // An icon carried by the notify wins over any cached file.
                        this.imgIcon.Image = airNotify.Icon;
                    }
                    else
                    {
                        string strImgFile = "";
                        string apkid = airNotify.ApkID;
                        bool blnIsReplayIcon = false;
                        // The default app icon is shown until a cached or downloaded icon replaces
                        // it.
                        this.imgIcon.Image = ResourcesHelper.GetImage("app-moren.png");
                        // Chat notifies with an icon hash use a round icon cached under that hash.
                        blnIsReplayIcon = !airNotify.ChatId.IsEmpty() && !airNotify.AppInfo.IconMd5.IsEmpty();
                        if (blnIsReplayIcon)
                        {
                            strImgFile = Path.Combine(Folder.AppImageCacheFolder, airNotify.AppInfo.IconMd5);
                        }
                        else if (apkid.Compare(AirHelper.GarroVikSku))
                        {
                            // Notifies from this app's own package use the bundled icon file.
                            strImgFile = AirHelper.GarroVikIconFile;
                        }
                        else if (!string.IsNullOrEmpty(apkid))
                        {
                            // Other packages use an icon cached under their package id.
                            strImgFile = Path.Combine(Folder.AppImageCacheFolder, apkid);
                        }
                        // A valid cache file is used directly. Otherwise the icon is fetched in
                        // the background.
                        if (strImgFile.IsValidImageFile())
                        {
                            if (blnIsReplayIcon)
                            {
                                this.imgIcon.Image = ImageHelper.GetRoundImage(NSImage_Extension.ToImage(strImgFile), 24f, ThemeColor.LightGray);
                            }
                            else
                            {
                                this.imgIcon.Image = NSImage_Extension.ToImage(strImgFile);
                            }
                        }
                        else
                        {
                            // All icon downloads share this one thread key.
                            ThreadManager.Shares.Add("nc.dc.downai", delegate
                            {
                                try
                                {
                                    this.airSocket.DownloadAppIcon(airNotify, strImgFile, delegate(object s, EventArgs e)
                                    {
                                        this.BeginInvokeOnMainThread(() =>
                                        {
                                            // The callback checks that the file was written. A
                                            // file that exists but is not a valid image is
                                            // deleted, so the next notify downloads it again.
                                            if (File.Exists(strImgFile))
                                            {
                                                try
                                                {
                                                    NSImage imgIcon = null;
                                                    if (strImgFile.IsValidImageFile())
                                                    {
                                                        imgIcon = NSImage_Extension.ToImage(strImgFile);
                                                    }
                                                    else
                                                    {
                                                        strImgFile.DeleteFile();
                                                    }

                                                    if (blnIsReplayIcon)
                                                    {
                                                        imgIcon = ImageHelper.GetRoundImage(imgIcon, 24f, ThemeColor.LightGray);
                                                    }
                                                    // The view is only updated when an image was loaded,
                                                    // so a failed download leaves the default icon.
                                                    if (imgIcon != null)
                                                    {
                                                        this.imgIcon.Image = imgIcon;
                                                    }
                                                }
                                                catch { }
                                            }
                                        }
                                        );
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex, "NotifiyController.DownloadAppIcon");
                                }
                            });
                        }
                    }

					// A sound plays only when voice prompts are set to 1.
					if (AirConfig.Share.TurnVoicePrompts == 1)
					{
						tbCommon.PlaySound(ResourcesHelper.GetFile("Sound", "Message.wav"));
					}

                    // The countdown starts last, after all layout, and only when the notify allows
                    // auto-close and the user has not picked Never.
                    if (_autoClose && AirConfig.Share.CloseNotifyTime != CloseNotifyTimeEnum.Never)
                        this.startTask(AirConfig.Share.CloseNotifySecond, "NotifyController.displayContent");
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "NotifyControler.displayContent");
            }
        }

        /// <summary>
        /// 初始化控件事件
        /// </summary>
        private void initControls()
        {
            // One-time window setup from AwakeFromNib: transparent status-level window, top-right
            // position, button events, reply text views and the close animation. It ends by
            // showing the notify passed to the constructor.
            using (var pool = new NSAutoreleasePool())
            {
                CGRect screenRect = NSScreen.Screens[0].Frame;
                this.Window.InitialFirstResponder = this.Window.ContentView;

                //初始化主窗口
                var win = this.Window;
                win.BackgroundColor = NSColor.Clear;//设置窗体背景色
                // The status level keeps the pop-up above normal app windows.
                win.Level = NSWindowLevel.Status;
                // The window only becomes key when a control needs it, so a pop-up notify does not
                // take focus from the app the user is in.
                win.BecomesKeyOnlyIfNeeded = true;
                // These flags show the pop-up on every Space and beside full-screen apps, and keep
                // it in place during Exposé-style window moves.
                win.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces
                                       | NSWindowCollectionBehavior.Stationary
                                       | NSWindowCollectionBehavior.FullScreenAuxiliary;//遮住Dock的任务栏图标
                win.HidesOnDeactivate = false; //不遮住键盘菜单
                var backgroupView = win.ContentView as BackgroundView;
                backgroupView.BackgroundColor = ThemeColor.PanelBackgroundColor;
                this.ShouldCascadeWindows = false;
                // The window is pinned before its first display. Moving it later is left to
                // ResetNotifyWindowLocation callbacks.
                this.setFrameOrigin();
                win.UseAquaAppearnce(); // force Yosemite Dark Mode to use Light style

                // The reply transcript stays hidden until setReplayState(true) shows it in place
                // of lblMessage.
                this.scrViewMessage.Hidden = true;
                //
                this.btnClose.Activated += new EventHandler(this.btnClose_Action);
                this.btnClose.MouseHoverImage = ResourcesHelper.GetImage("closed2-h.png");
                this.btnClose.MouseExitImage = ResourcesHelper.GetImage("closed2.png");
                this.btnClose.CanMouseDownBackground = false;
                this.btnClearContent.Image = ResourcesHelper.GetImage("closed2-h.png");

                this.img_bg.Image = ResourcesHelper.GetImage("notify_bg.png");
                ((tbSpecialButton)this.btnTool1).DrawLineBorder = DrawLineBorder_Enum.Top | DrawLineBorder_Enum.Right;
                ((tbSpecialButton)this.btnTool2).DrawLineBorder = DrawLineBorder_Enum.Left;
                ((tbSpecialButton)this.btnTool2).AllowsDrawTextCenter = false;
                this.btnTool1.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
                this.btnTool2.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
                ((tbSpecialButton)this.btnCancel).DrawLineBorder = DrawLineBorder_Enum.Top;
                ((tbSpecialButton)this.btnSend).DrawLineBorder = DrawLineBorder_Enum.Left | DrawLineBorder_Enum.Top;
                // Both tool buttons share one handler, which tells them apart by their Identifier
                // key.
                this.btnTool1.Activated += new EventHandler(this.btnTool_Activated);
                this.btnTool2.Activated += new EventHandler(this.btnTool_Activated);
                this.btnClearContent.Activated += new System.EventHandler(btnClearContent_Action);
                this.btnCancel.Activated += new EventHandler(this.btnCancel_Action);
                this.btnSend.Activated += new EventHandler(this.btnSend_Action);
                this.chkNotAgain.Activated += new EventHandler(this.chkNotAgain_Activated);
                // txtMessage is a read-only transcript. Replies are typed into txtContent.
                this.txtMessage.Editable = false;
                this.txtMessage.Font = ThemeFont.SystemFontSmall;
                this.scrViewMessage.BackgroundColor = ThemeColor.PanelBackgroundColor;
                var style = NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle;
				style.LineSpacing = 2f;
                this.txtMessage.DefaultParagraphStyle = style;
                // txtMessage grows with its text up to 10 rows and txtContent up to 3. Their
                // resize events move the layout around them.
                this.txtMessage.TextContainer.LineFragmentPadding = 6;
                ((tbTextView)this.txtMessage).MinRowHeight = 12f;
                ((tbTextView)this.txtMessage).AllowsAutoResize = true;
                ((tbTextView)this.txtMessage).MaxRows = 10;
                ((tbTextView)this.txtMessage).ResizeEvent += new EventHandler<tbNSEventArgs>(txtMessage_ResizeEvent);
                this.txtContent.Font = ThemeFont.SystemFontSmall;
                ((tbTextView)this.txtContent).MinRowHeight = 15f;
                ((tbTextView)this.txtContent).AllowsAutoResize = true;
                ((tbTextView)this.txtContent).MaxRows = 3;
                ((tbTextView)this.txtContent).ResizeEvent += new EventHandler<tbNSEventArgs>(txtContent_ResizeEvent);
                ((tbTextView)this.txtContent).KeyDownEvent += new EventHandler<tbNSEventArgs>(txtContent_KeyDownEvent);
                //when screen size changed(link display screen)
                this.Window.WillClose += delegate(object sender, EventArgs e)
                {
                    try
                    {
                        if (this.Window != null)
                        {
                            // On close the frame slides to the right edge with zero width. The
                            // window's own screen is used when known, so it leaves on the correct
                            // display.
                            var frame = this.Window.Frame;
                            screenRect = NSScreen.Screens[0].Frame;
                            if (this.Window.Screen != null)
                            {
                                screenRect = this.Window.Screen.Frame;
                            }
                            frame.X = screenRect.Width;
                            frame.Width = 0;
                            this.Window.SetFrame(frame, true, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "NotifyController.WillClose");
                    }
                };
                // Clicks on the message label go through lblMessage_Activated, which routes them
                // the same way as a click on the background.
                this.lblMessage.ToObject<ActionTextField>().Activated += lblMessage_Activated;
                // Runs inside AwakeFromNib, so _airNotify must already be set. The four-argument
                // constructor assigns it before Initialize loads the window.
                this.displayContent(this._airNotify);
            }
        }

        /// <summary>
        /// Click router for the message label. Only a MouseDown runs it, and only the first one,
        /// because of _isMouseDown. Each notify type opens a destination, and the window then
        /// closes unless reply mode holds it open. Its routing matches mouseDownEvent.
        /// </summary>
        private void lblMessage_Activated(object sender, tbNSEventArgs e)
        {
            // Other event types from the label, such as mouse up, are ignored.
            if (!this._isMouseDown && e.EventType == EventTypeEnum.MouseDown)
            {
                this._isMouseDown = true;
                this.lblMessage.Selectable = true;
                bool blnClose = false;
                try
                {
                    var airNotify = this._airNotify as AirNotify;
                    var mc = AppDelegate.Share.MC;
                    switch (airNotify.NotifyType)
                    {
                        case AirNotifyType.Phone:
                            {
                                // A per-package URL from the config, when there is one, wins over
                                // the mirror or in-app notify view.
                                var uri = AirConfig.Share.GetApkUrl(airNotify.ApkID);
                                if (!uri.IsEmpty() && !IsBusy)
                                {
                                    AirHelper.OpenUrl(uri);
                                    // blnClose is !IsBusy, so a click while replying opens the
                                    // target but keeps the reply editor open.
                                    blnClose = !IsBusy;
                                    break;
                                }
                                // With UseAirMirror set to 1, the mirror view is opened and the
                                // socket is asked to open the notify on the device.
                                if (AirConfig.Share.UseAirMirror == 1)
                                {
                                    TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.GotoAirMirrorFromNotificatin, "");
                                    if (mc != null)
                                    {
                                        mc.SendAction("Open_AirMirror", new object[] { airNotify.Device });
                                    }
                                    this.airSocket.OpenNotificationThread(airNotify.Device, airNotify);
                                    blnClose = !IsBusy;
                                    break;
                                }
                                // Last resort for phone notifies: the main controller shows the
                                // notify. Without a main controller nothing happens and the window
                                // stays.
                                if (mc != null)
                                {
                                    mc.SendAction("Open_Notify", new object[] { airNotify });
                                    blnClose = true;
                                }
                            }
                            break;
                        case AirNotifyType.Transfer:
                            {
                                if (mc != null)
                                {
                                    mc.SendAction("openFileTransfer", new object[] { airNotify.Device });
                                    blnClose = true;
                                }
                            }
                            break;
                        case AirNotifyType.Alert:
                            {
                                // Alerts with a LinkUrl act on ExtraLinkUrl or on an upgrade
                                // check, and then close directly at the end of this case, not
                                // through blnClose.
                                if (!airNotify.LinkUrl.IsEmpty())
                                {
                                    if (!airNotify.ActionKey.IsEmpty())
                                    {
                                        // An "upgrade" key starts the update check with LinkUrl.
                                        // Any other key opens a browser only when the method is
                                        // outside_browser.
                                        if (airNotify.ActionKey.Compare("upgrade"))
                                        {
                                            AirHelper.CheckSoftUpdate(false, airNotify.LinkUrl, true);
                                        }
                                        else if (airNotify.ActionMethod.Compare("outside_browser"))
                                        {
                                            AirHelper.OpenUrl(airNotify.ExtraLinkUrl);
                                        }
                                    }
                                    else
                                    {
                                        AirHelper.OpenUrl(airNotify.ExtraLinkUrl);
                                    }
                                }
                                else if (mc != null)
                                {
                                    mc.SendAction("openSystemNotify", new object[] { "" });
                                    blnClose = true;
                                    break;
                                }
                                // Also reached when LinkUrl is empty and there is no main
                                // controller, so an alert click always closes the window.
                                this.CloseWindow("NotifyController.mouseDownEvent.3");
                                break;
                            }
                        case AirNotifyType.FriendResult:
                            {
                                if (mc != null)
                                {
                                    mc.SendAction("openSystemNotify", new object[] { "" });
                                    blnClose = true;
                                }
                            }
                            break;
                        case AirNotifyType.Custom:
                            {
                                // Custom notifies run their own delegate first. Only without one
                                // does a non-empty LinkUrl open ExtraLinkUrl.
                                if (airNotify.Action != null)
                                {
                                    airNotify.Action();
                                    blnClose = true;
                                    break;
                                }
                                if (airNotify.LinkUrl.IsNotEmpty())
                                {
                                    AirHelper.OpenUrl(airNotify.ExtraLinkUrl);
                                    blnClose = true;
                                }
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "mouseDownEvent");
                }
                // Closing is deferred to here, so one close happens after routing even if a branch
                // threw.
                if (blnClose)
                    this.CloseWindow("NotifyController.mouseDownEvent");
            }
        }

        /// <summary>
        /// txtContent's resize event passes a change in height, which is added to viewContent so
        /// the reply box grows or shrinks with the text. The owner is then asked to restack the
        /// windows.
        /// </summary>
        private void txtContent_ResizeEvent(object sender, tbNSEventArgs e2)
        {
            try
            {
                this.viewContent.SetFrameSize(new CGSize(this.viewContent.Frame.Width,this.viewContent.Frame.Height + e2.NewHeight));

                AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "txtContent_ResizeEvent");
            }
        }
        /// <summary>
        /// Keeps the transcript anchored under the title while it grows: viewContent is centred
        /// above the buttons, the scroll view height changes by NewHeight, and its origin is reset
        /// to 10 pt below the title.
        /// </summary>
        private void txtMessage_ResizeEvent(object sender, tbNSEventArgs e2)
        {
            try
            {
                var winFrame = this.Window.Frame;
                // Example: window 360 and viewContent 340 give X = 10; Y is the button height plus
                // 3 pt. ToInt snaps to whole points.
                this.viewContent.SetFrameOrigin(new CGPoint((winFrame.Width - this.viewContent.Frame.Width) / 2.0f, this.btnCancel.Frame.Height + 3).ToInt());
                this.scrViewMessage.SetFrameSize(new CGSize(this.scrViewMessage.Frame.Width, this.scrViewMessage.Frame.Height + e2.NewHeight));
                //don't know how to make NSScrollview control at top ,so set location again.
                this.scrViewMessage.SetFrameOrigin(new CGPoint(this.scrViewMessage.Frame.X, this.lblTitle.Frame.Location.Y - this.scrViewMessage.Frame.Height - 10));

                AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "txtMessage_ResizeEvent");
            }
        }

        /// <summary>
        /// Return sends the reply, while Option or Shift with Return falls through unhandled, so
        /// the text view inserts a line break as usual.
        /// </summary>
        private void txtContent_KeyDownEvent(object sender, tbNSEventArgs e)
        {
            //ModifierFlags:NSShiftKeyMask | NSAlternateKeyMask| KeyCode: 36(return) ,76(Enter)
            //http://stackoverflow.com/questions/1967469/how-to-add-a-line-break-to-an-nstextview
            if ((e.EventArg.ModifierFlags & NSEventModifierMask.AlternateKeyMask) == NSEventModifierMask.AlternateKeyMask)
            {
                if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76)
                {
                    return;
                }
            }
            if (((int)e.EventArg.ModifierFlags & 262144/*NSShiftKeyMask*/) == 262144/*NSShiftKeyMask*/)
            {
                if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76)
                {
                    return;
                }
            }
            // A plain Return sends. Setting Cancel stops the text view from also inserting a
            // newline.
            if (e.EventArg.KeyCode == 36 || e.EventArg.KeyCode == 76)
            {
                this.btnSend_Action(this.btnSend, EventArgs.Empty);
                e.Cancel = true;
            }
        }

        /// <summary>
        ///   修改窗体状态-回复与通知
        /// </summary>
        /// <param name="state">如果为true，则显示回复窗口，否则，显示通知窗口</param>
        private void setReplayState(bool state)
        {
            try 
            {
                // The content is read before any change, since reply mode fills the transcript
                // from it.
                var airNotify = _airNotify as AirNotify;
                var frame = this.Window.Frame;
                // Busy is set first, so that startTask in the normal branch and the hover handlers
                // see the new state.
                this.IsBusy = state;
                this.btnCancel.Hidden = !state;
                this.btnSend.Hidden = !state;
                this.viewContent.Hidden = !state;
                this.lblFromDevice.Hidden = state;
                this.lblTime.Hidden = state;
                this.viewContent.Hidden = !state;
                this.btnCancel.Hidden = !state;
                this.btnSend.Hidden = !state;
                // The tool panel and background are hidden in both states. Hovering brings them
                // back only when not busy.
                this.img_bg.Hidden = true;
                this.viewTool.Hidden = true;
                if (state)
                {
                    // The countdown stops, so the window cannot close while the user types.
                    this.stopTask();
                    this.txtMessage.Value = "";
                    this.txtMessage.Value = airNotify.Content;
                    frame = this.Window.Frame;
                    // Grows 40 pt downward with the top edge fixed. Example: Y 774, height 100
                    // becomes Y 734, height 140.
                    frame.Y = frame.Y - 40;
                    frame.Width = _cntWinWidth;
                    frame.Height = frame.Height + 40;
                    this.Window.SetFrame(frame, true, true);

                    this.btnCancel.SetFrameOrigin(new CGPoint(0f, 0f));
                    this.btnSend.SetFrameOrigin(new CGPoint(this.btnCancel.Frame.Width, 0f));
                }
                else
                {
                    // Leaving reply mode restarts the auto-close. The user's typed text was
                    // already cleared by btnCancel_Action.
                    this.startTask("NotifyController.setReplayState");
                    this.txtMessage.Value = "";
                    // Back to 100 pt with the top edge fixed. Example: Y 734, height 140 becomes Y
                    // 774, height 100.
                    frame.Y = frame.Y + (frame.Height - _cntWinNormalHeight);
                    frame.Width = _cntWinWidth;
                    frame.Height = _cntWinNormalHeight;
                    this.Window.SetFrame(frame, true, true);

                    //the position,same with NotMouseEnter(not display) status
                    this.btnCancel.SetFrameOrigin(new CGPoint(0f, -1 * this.btnCancel.Frame.Height));
                    this.btnSend.SetFrameOrigin(new CGPoint(this.btnCancel.Frame.Width, -2 * this.btnSend.Frame.Height)); ;
                }

                //display content and contentbutton content
                this.viewContent.SetFrameOrigin(new CGPoint((frame.Width - this.viewContent.Frame.Width) / 2.0f, this.btnCancel.Frame.Height + 3).ToInt());
                // The label and the transcript swap, so only one copy of the message is visible.
                this.lblMessage.Hidden = state;
                this.scrViewMessage.Hidden = !state;
                // Both the grown and the shrunk frame are reported, so stacked pop-ups below can
                // move.
                AirSocket.Shares.OnCallBack(AirMsgType.ResetNotifyWindowLocation);
                if (state)
                {
                    // The window is made key and focus goes to txtContent, so the user can type
                    // without clicking. This overrides the key-only-if-needed setting for this
                    // case.
                    this.Window.MakeKeyAndOrderFront(null);
                    this.Window.MakeFirstResponder(this.txtContent);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "NotifyController.setReplayState");
            }
        }

        /// <summary>
        /// Sends the typed reply and closes at once. Empty input does nothing and keeps reply mode
        /// open.
        /// </summary>
        private void btnSend_Action(object sender, EventArgs e)
        {
            AirNotify airNotify = this._airNotify as AirNotify;
            string strtext = this.txtContent.Value;
            if (strtext.IsEmpty()) return;

            TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.SendReply, "");
            // The reply is sent on a worker thread with the notify and text captured first,
            // because CloseWindow goes on to clear _airNotify.
            ThreadManager.Shares.Start("NotifyController.replyAction", delegate
            {
                this.replyAction(airNotify, strtext);
            });

            // The window closes without waiting for the send. Failures are reported later as a new
            // notify from replyAction.
            this.CloseWindow("NotifyController.btnSend_Action");
        }

        /// <summary>
        /// Lazy accessor: after WhenClose, or when no socket was passed in, it returns the shared
        /// AirSocket, so late callbacks still reach a socket.
        /// </summary>
        private AirSocket airSocket
        {
            get
            {
                if (_socket == null)
                    _socket = AirSocket.Shares;
                return _socket;
            }
        }
        /// <summary>
        /// Runs on a worker thread. It sends the reply through the socket; on failure it posts a
        /// custom notify that names the title and text, and on success it records a statistic.
        /// </summary>
        private void replyAction(AirNotify airNotify,string replyText)
        {
            bool result = airSocket.ClickReply(airNotify.Device, airNotify,replyText);
            if (!result)
            {
                try
                {
                    //send fail notify                
                    string appName = SeldeVia.Common.GetApplicationName();
                    string strMessage = string.Format(ResourcesHelper.GetString("Notify_Reply_Fail_Text"), airNotify.Title, replyText);
                    // The failure notify is credited to the notify's app when its name is known,
                    // otherwise to this application's name.
                    if (airNotify.AppInfo != null && !airNotify.AppInfo.Name.IsEmpty()) 
                        appName = airNotify.AppInfo.Name;
                    airSocket.CreateCustomNotify(airNotify.Device, strMessage, appName);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "btnSend_Action");
                }
            }
            if (result)
            {
                TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.SendReplyStatus, FunctionSucceed.Succeed, getBehaviorAction(airNotify, _cntReplayKey));
            }
        }
        /// <summary>
        ///   Be sure content is empty and change window as normal status.用户取消是直接清空内容
        /// </summary>
        private void btnCancel_Action(object sender,EventArgs e)
        {
            // The typed text is thrown away before the window returns to normal mode.
            this.txtContent.Value = "";
            this.setReplayState(false);
        }
        /// <summary>
        /// Clears only the reply input; reply mode stays open.
        /// </summary>
        private void btnClearContent_Action(object sender,EventArgs e)
        {
            this.txtContent.Value = "";
        }

        /// <summary>
        ///   Notify Tool的点击事件
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">EventArgs</param>
        private void btnTool_Activated(object sender, EventArgs e)
        {
            // Handler for both tool buttons. The button's Identifier picks the action: reply opens
            // the editor, more opens the menu, and disable, dismiss or a notify action run and
            // then close the window.
            NSButton btn = sender as NSButton;
            // Buttons without a key, for example when no layout assigned one, are ignored.
            if (btn.Identifier.IsEmpty())
            {
                return;
            }
            AirNotify pushMessage = this._airNotify as AirNotify;
            string strKey = btn.Identifier;
            switch (strKey)
            {
                case _cntReplayKey:
                    {
                        // The reply statistic is sent as the JSON made by getBehaviorAction.
                        TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, getBehaviorAction(pushMessage, strKey));

                        //Mac下用户可以点击回复按钮进行操作
                        this.setReplayState(true);
                    }
                    break;
                case _cntMoreKey:
                    {
                        this.popupMoreMenu(btn);
                    }
                    break;
                case _cntDisableKey:
                    {
                        // Disable puts the package on the blacklist for the notify's device.
                        this.disableApk(pushMessage);
                        break;
                    }
                case _cntDismissKey:
                    {
                        TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyDismissAction, strKey);
                        // Dismiss asks the socket to clear this one notification on the device.
                        this.airSocket.ClearSingleNotificationThread(pushMessage.Device, pushMessage);
                        break;
                    }
                default:
                    {
                        // Any other key is a notify's own action. For phone notifies it goes to
                        // the device URL-encoded.
                        if (pushMessage.NotifyType == AirNotifyType.Phone)
                        {
                            TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, getBehaviorAction(pushMessage, strKey));
                            this.airSocket.ClickActionThread(pushMessage.Device, pushMessage, WebHelper.Share.UrlEncode(strKey));
                        }
                        else if (pushMessage.NotifyType == AirNotifyType.FriendAdd)
                        {
                            AirFriend aFrd = pushMessage.Device as AirFriend;
                            int nResult = 0;
                            // Friend requests map "accept" to 1 and "refuse" to 2. Any other key
                            // sends 0.
                            if (strKey.Compare("accept"))
                            {
                                nResult = 1;
                                TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.AllowAddFriend, "");
                            }
                            else if (strKey.Compare("refuse"))
                            {
                                nResult = 2;
                                TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.DenyAddFriend, "");
                            }

                            // The friend answer is sent in the background. The callback returns to
                            // the main thread before it touches the UI, even though the window may
                            // already be closed.
                            this.airSocket.ResponseOfAddFriendThread(aFrd.FriendID, nResult, delegate(object s1, BooleanEventArgs e1)
                            {
                                this.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        // A failed answer becomes a new failure notify through the
                                        // socket, so the user still sees the result after this
                                        // window has gone.
                                        if (!e1.Result)
                                        {
                                            AirNotify notifyOfFail = this.airSocket.CreateFriendResultOfFail(aFrd);
                                            this.airSocket.OnCallBack(AirMsgType.SocketNotify, notifyOfFail);                                               
                                        }
                                        // The main window refreshes its friend list with the
                                        // result, whatever it was.
                                        AppDelegate delegate2 = NSApplication.SharedApplication.Delegate as AppDelegate;
                                        if (delegate2.MC != null)
                                        {
                                            //refresh friend UI
                                            delegate2.MC.SendAction("refreshSystem", new object[] { e1.Result });
                                        }
                                        TDConnector.Shares.Collect(null, AirModelKey.NoActionEvent, AirModelKey.ResponseAddFriendResult, e1.Result ? "1" : "0");
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex, "NotifyController._socket.ResponseOfAddFriendThread");
                                    }
                                });
                            });
                        }
                        break;
                    }
            }
            //Mac下用户可以点击回复按钮进行操作
            if (strKey != _cntMoreKey && strKey != _cntReplayKey)
            {
                // More and Reply keep the window open, since the menu or editor is still in use.
                // Every other key closes it at once.
                this.CloseWindow("NotifyController.btnTool_Activated");
            }
        }
        private void chkNotAgain_Activated(object sender,EventArgs e)
        {
            // The check box state is saved straight to the config and recorded as "1" or "0".
            bool checkState = this.chkNotAgain.State == NSCellStateValue.On;
            AirConfig.Share.NotShowPushFailure = checkState;
            TDConnector.Shares.Collect(null, AirModelKey.Login, AirModelKey.AirSocketReConnectingNoHint, checkState ? "1" : "0");
        }
        /// <summary>
        /// Blacklists the notify's package and tells the main window to show it disabled. Devices
        /// at or below the version tested here use the global AppBlacklist; others use their own
        /// BlackList marked for saving.
        /// </summary>
        private void disableApk(AirNotify notify)
        {
            try
            {
                TDConnector.Shares.Collect(null, 
                                           AirModelKey.PopupNotification, 
                                           AirModelKey.NotifyBlockAction, 
                                           _cntDisableKey);
                // With no device, no blacklist changes, but the "disable" action is still sent to
                // the main window.
                if (notify.Device != null)
                {
                    // Global list: an entry is added the first time, and an existing one is
                    // switched back on.
                    if (notify.Device.IsLessOrEqualGarroVik303())
                    {
                        if (!AirConfig.Share.AppBlacklist.ContainsKey(notify.ApkID))
                        {
                            AirConfig.Share.AppBlacklist.Add(notify.ApkID, new AirNotify(notify.ApkID, notify.AppInfo.Name, notify.AppInfo, true));
                        }
                        else
                        {
                            AirConfig.Share.AppBlacklist[notify.ApkID].State = true;
                        }
                    }
                    else if (notify.Device.BlackList.ContainsKey(notify.ApkID))
                    {
                        // Per-device list: an existing entry is marked blocked and to be saved,
                        // not replaced.
                        notify.Device.BlackList[notify.ApkID].IsSaving = true;
                        notify.Device.BlackList[notify.ApkID].State = true;

                    }
                    else
                    {
                        notify.Device.BlackList.Add(notify.ApkID, new AirNotify {
                            ApkID = notify.ApkID,
                            Title = notify.AppInfo.Name,
                            AppInfo = notify.AppInfo,
                            State = true, //enable or disable
                            IsSaving = true//save to local file
                        });
                    }
                }
                // The main window gets the package id, "1", the device and the notify, so its
                // lists can update.
                AppDelegate delegate2 = NSApplication.SharedApplication.Delegate as AppDelegate;
                if (delegate2.MC != null)
                {
                    delegate2.MC.SendAction("disable", new object[] {
                        notify.ApkID,
                        "1",
                        notify.Device,
                        notify
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "disableApk");
            }
        }
        /// <summary>
        /// Builds a menu from the notify's Actions list, which includes any Dismiss and Disable
        /// entries displayContent added, and pops it up near the button with its right edge on the
        /// window's.
        /// </summary>
        private void popupMoreMenu(NSButton sender)
        {
            NSMenu menu = null;
            if (menu == null)
            {
                AirNotify pushMessage = this._airNotify as AirNotify;
                string strTitles = "";
                string strKeys = "";
                // Titles and keys are joined with "|" in the same order, so menu item n gets
                // action n's key.
                var actKeys = pushMessage.Actions.Select(aa => aa.Key).ToList();
                var actTexts = pushMessage.Actions.Select(aa => aa.Text).ToList();
                strTitles = string.Join("|", actTexts);
                strKeys = string.Join("|", actKeys);
                menu = WinHelper.CreatePopupMenu("btnPopup.menuitem", 
                    strTitles, new EventHandler(this.btnPopup_MenuItemClick), -1, strKeys);
            }
            // The position is worked out from the tool panel's origin, the button's superview, in
            // window coordinates.
            CGPoint point = sender.Superview.Frame.Location;
            CGSize size2 = sender.Window.Frame.Size;
            // Example: panel X 270, window 360, menu 150 give 270 − (150 − 90) = 210, so the menu
            // ends at 360.
            point.X -= menu.Size.Width - (size2.Width - point.X);
			// A synthetic application-defined event carries the location, 5 pt below the panel's
			// origin, and the window number that PopUpContextMenu needs.
			NSEvent evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined, new CGPoint(point.X, point.Y - 5), default(NSEventModifierMask), 0, sender.Window.WindowNumber, sender.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(menu, evt, sender);
        }
        /// <summary>
        /// Handles a pick from the "more" menu. Disable and dismiss run as on the buttons; any
        /// other key goes to the device URL-encoded. The window then closes whatever was picked.
        /// </summary>
        private void btnPopup_MenuItemClick(object sender, EventArgs e)
        {
            AirNotify pushMessage = this._airNotify as AirNotify;
            tbNSMenuItem menuItem = sender as tbNSMenuItem;
            string strKey = menuItem.MenuKey;
            switch (strKey)
            {
                case _cntDisableKey:
                    {
                        this.disableApk(pushMessage);
                        break;
                    }
                case _cntDismissKey:
                    {
                        TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyDismissAction, strKey);
                        this.airSocket.ClearSingleNotificationThread(pushMessage.Device, pushMessage);
                        break;
                    }
                default:
                    {
                        string strAction = this.getBehaviorAction(pushMessage, strKey);
                        TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.NotifyAction, strAction);
                        this.airSocket.ClickActionThread(pushMessage.Device, pushMessage, WebHelper.Share.UrlEncode(strKey));
                        break;
                    }
            }
            this.CloseWindow("NotifyController.btnPopup_MenuItemClick");
        }
        /// <summary>
        /// Builds the statistics payload {"sku": package id, "action": key}. If serialisation fails
        /// it logs and returns "", so callers always get a string.
        /// </summary>
        private string getBehaviorAction(AirNotify notify, string action)
        {
            string strActions = "";
            try
            {
                var actObject = new JsonObject();
                actObject.Add("sku", notify.ApkID);
                actObject.Add("action", action);
                strActions = JsonParser.SaveString(actObject);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getBehaviorAction");
            }
            return strActions;
        }
        /// <summary>
        /// Close button: records a close statistic by type, marks the notify read and closes. Read
        /// and close run even if the statistics throw.
        /// </summary>
        private void btnClose_Action(object sender,EventArgs e)
        {
            try
            {
                var notify = this._airNotify as AirNotify;
                if (notify != null)
                {
                    if (notify.NotifyType == AirNotifyType.FriendAdd)
                    {
                        TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.CloseFriendVerify, "");
                    }
                    else
                    {
                        // Alerts send the click statistic only when IsCollect is set.
                        if (notify.NotifyType == AirNotifyType.Alert && notify.IsCollect)
                        {
                            AirDataCollector.Instance.SendPushClickStat(notify.MsgID, airSocket.User.AccountId, airSocket.DeviceID, "5");
                        }
                        TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.CloseNotification, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnClose_Action");
            }
            // The notify is marked before closing, because CloseWindow leads to WhenClose clearing
            // _airNotify, after which hasRead could not report it.
            this.hasRead = true;
            this.CloseWindow("NotifyController.btnClose_Action");
        }
        /// <summary>
        /// Click router for the window background. It shares the _isMouseDown guard and the routing
        /// of lblMessage_Activated, so a click on either starts the routing only once.
        /// </summary>
        private void mouseDownEvent(object sender,EventArgs e)
        {
            if (!this._isMouseDown)
            {
                this._isMouseDown = true;
                this.lblMessage.Selectable = true;
                bool blnClose = false;
                try
                {
                    AirNotify airNotify = this._airNotify as AirNotify;
                    var mc = AppDelegate.Share.MC;
                    switch (airNotify.NotifyType)
                    {
                        case AirNotifyType.Phone:
                            {
                                var uri = AirConfig.Share.GetApkUrl(airNotify.ApkID);
                                if (!uri.IsEmpty() && !IsBusy)
                                {
                                    AirHelper.OpenUrl(uri);
                                    blnClose = !IsBusy;
                                    break;
                                }
                                if (AirConfig.Share.UseAirMirror == 1)
                                {
                                    TDConnector.Shares.Collect(null, AirModelKey.PopupNotification, AirModelKey.GotoAirMirrorFromNotificatin, "");
                                    if (mc != null)
                                    {
                                        mc.SendAction("Open_AirMirror", new object[] { airNotify.Device });
                                    }
                                    this.airSocket.OpenNotificationThread(airNotify.Device, airNotify);
                                    blnClose = !IsBusy;
                                    break;
                                }
                                if (mc != null)
                                {
                                    mc.SendAction("Open_Notify", new object[] { airNotify });
                                    blnClose = true;
                                }
                            }
                            break;
                        case AirNotifyType.Transfer:
                            {
                                if (mc != null)
                                {
                                    mc.SendAction("openFileTransfer", new object[] { airNotify.Device });
                                    blnClose = true;
                                }
                            }
                            break;
                        case AirNotifyType.Alert:
                            {
                                if (!airNotify.LinkUrl.IsEmpty())
                                {
                                    if (!airNotify.ActionKey.IsEmpty())
                                    {
                                        if (airNotify.ActionKey.Compare("upgrade"))
                                        {
                                            AirHelper.CheckSoftUpdate(false, airNotify.LinkUrl, true);
                                        }
                                        else if (airNotify.ActionMethod.Compare("outside_browser"))
                                        {
                                            AirHelper.OpenUrl(airNotify.ExtraLinkUrl);
                                        }
                                    }
                                    else
                                    {
                                        AirHelper.OpenUrl(airNotify.ExtraLinkUrl);
                                    }
                                }
                                else if (mc != null)
                                {
                                    mc.SendAction("openSystemNotify", new object[] { "" });
                                    blnClose = true;
                                    break;
                                }
                                this.CloseWindow("NotifyController.mouseDownEvent.3");
                                break;
                            }
                        case AirNotifyType.FriendResult:
                            {
                                if (mc != null)
                                {
                                    mc.SendAction("openSystemNotify", new object[] { "" });
                                    blnClose = true;
                                }
                            }
                            break;
                        case AirNotifyType.Custom:
                            {
                                if (airNotify.Action != null)
                                {
                                    airNotify.Action();
                                    blnClose = true;
                                    break;
                                }
                                if (airNotify.LinkUrl.IsNotEmpty())
                                {
                                    AirHelper.OpenUrl(airNotify.ExtraLinkUrl);
                                    blnClose = true;
                                }
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "mouseDownEvent");
                }
                if (blnClose)
                    this.CloseWindow("NotifyController.mouseDownEvent");
            }
        }
        #endregion

        #region Constructor

        // Called when created from unmanaged code
		public NotifyController(IntPtr handle) : base(handle)
		{
			// Created by the runtime: no notify or main controller is set, so Initialize registers
			// nothing with a main window.
			Initialize();
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public NotifyController (NSCoder coder) : base(coder)
		{
			Initialize();
		}
		
		// Call to load from the XIB/NIB file
		public NotifyController() : base("Notify")
		{
			Initialize();
        }
        /// <summary>
        /// Main constructor. The fields are set before Initialize because reaching Window there
        /// loads the nib, and AwakeFromNib then shows _airNotify and needs _mainController for
        /// registration.
        /// </summary>
        public NotifyController(AirNotify airNotify,NSWindowController mainController,AirSocket socket)
            : base("Notify")
        {
            this._socket = socket;
            this._mainController = mainController;
            this._airNotify = airNotify;
            Initialize();
        }

        /// <summary>
        /// Shows the window through the main window controller, then registers it under a new
        /// Identifier. A failure to display is ignored, so the controller is still created.
        /// </summary>
        private void Initialize()
        {
            try
            {
                AppDelegate.Share.MWController.DisplayNotifyWindow(this.Window);
            }
                
            catch { }
            // The identifier is the current Unix time in milliseconds.
            this.Identifier = DateTimeHelper.CurrentUnixMilliseconds.ToString();
            // Only controllers with a main controller are registered, and CloseWindow later
            // removes them under the same key.
            if (this._mainController != null)
            {
                (this._mainController as IMainWindow).AddNotifyController(this.Identifier, this);
            }
        }
        #endregion

        #region NSWindow

        //Strongly typed window accessor
        public new Notify Window
		{
			// Typed accessor. It casts the nib's window to Notify, which initControls and the
			// layout code rely on.
			get
			{
                return (Notify)base.Window;
            }
		}
        #endregion

        #region Custom Actions

        /// <summary>
        /// Runs once after the nib loads. The titles come first, so the check box is sized and
        /// placed before initControls shows the content.
        /// </summary>
        public override void AwakeFromNib()
        {
			base.AwakeFromNib();
            using (var pool = new NSAutoreleasePool())
            {
                this.InitControlTitles(ICWindowEventArgs.Empty);
                this.initControls();
            }
        }

        /// <summary>
        ///   关闭通知窗口
        /// </summary>
        /// <param name="fromModule">来自哪里的关闭。该参数只是供调试用</param>
        public void CloseWindow(string fromModule="")
        {
            // Closes from any thread. Off the main thread it re-posts itself and returns, so all
            // AppKit calls run on the main thread.
            try
            {
                if (!NSThread.IsMain)
                {
                    this.BeginInvokeOnMainThread(() =>
                    {
                        this.CloseWindow(fromModule);
                    });
                    return;
                }
                // Busy is cleared, so a timer or callback still pending sees a normal state.
                this.IsBusy = false;
                if (this._mainController != null)
                {
                    (this._mainController as IMainWindow).RemoveNotifyController(this.Identifier);
                }
                // WhenClose does the teardown and the actual window close.
                this.WhenClose(ICWindowEventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "NotifyController.CloseWindow");
            }
        }
        #endregion

        #region ICWindow

        public string Url { get; set; }
        /// <summary>
        /// This controller always reports an empty Identify. Its registration key is Identifier.
        /// </summary>
        public string Identify { get { return ""; } }
        /// <summary>
        /// These ICWindow members, like SendAction, Load, Active, Resize, Reload and AddOwner
        /// below, do nothing for a notify pop-up.
        /// </summary>
        public void Deactivate(ICWindowEventArgs e)
        {
        }
        public void SendAction(string actionName,params object[] args)
        {
        }
        public void Load(ICWindowEventArgs e)
        {
        }
        public void Active(ICWindowEventArgs e)
        {
        }
        public void Resize(ICWindowEventArgs e)
        {
        }
        /// <summary>
        /// Teardown: references and the timer are dropped so late callbacks find nothing to act on,
        /// the window is detached from this controller and then closed. The WillClose handler
        /// slides it away.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {
            this._mainController = null;
            this._airNotify = null;
            this.stopTask();
            this._tmrTask = null;
            this._socket = null;
            // Detaching the controller and setting ReleasedWhenClosed lets AppKit free the window
            // when Close runs.
            this.Window.WindowController = null;
            this.Window.ReleasedWhenClosed = true;
            this.Window.Close();
        }
        public void Reload(ICWindowEventArgs e)
        {
        }
        public void AddOwner(ICWindowEventArgs e)
        {
        }
        public AirDevice CurrentDevice { get; set; }
        public bool ShowPushFailedView
        {
            // Reads the failed-push flag from the app's MC controller, and gives false when there
            // is none.
            get { return AppDelegate.Share.MCController != null && AppDelegate.Share.MCController.ShowPushFailedView; }
        }

        /// <summary>
        /// This pop-up is its own window controller and has no view controller.
        /// </summary>
        public NSWindowController WindowController { get { return this; } }

        public NSViewController ViewController { get { return null; } }
        public NSView View
        {
            get { return this.Window.ContentView; }
        }

        /// <summary>
        /// Sets the localized titles, then sizes the "not again" check box and places it 40 pt in
        /// from the window's right edge, just above the time label.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
			this.btnCancel.Title = ResourcesHelper.GetString("Common_Cancel");
			this.btnSend.Title = ResourcesHelper.GetString("SMS_Send_Button");


            this.chkNotAgain.AttributedTitle = new NSAttributedString(ResourcesHelper.GetString("Common_NotAgain"), foregroundColor: ThemeColor.Gray);

            this.chkNotAgain.SizeToFit();
            // Example: a 360-wide window and a 100-wide check box give X = 220.
            this.chkNotAgain.SetFrameOrigin(new CGPoint(this.Window.Frame.Width - this.chkNotAgain.Frame.Width - 40f, this.lblTime.Frame.Height - 3).ToInt());

        }

        /// <summary>
        /// Lets the owner reuse this window for a newer notify. It runs the full displayContent,
        /// including the merge path while replying.
        /// </summary>
        public void Refresh(object notify)
        {
            displayContent(notify);
        }
        #endregion
    }
	
}
