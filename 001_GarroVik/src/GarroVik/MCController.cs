using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The main window ("MC"): a tab for each ViewKeyEnum screen (SMS, calls, contacts, file
    /// transfer) and the screens that actions open in its content view (notifications, mirroring,
    /// the dialer). Other windows reach the screens through SendAction.
    /// </summary>
    public partial class MCController : NSWindowController, ICWindow
    {
        private AirSocket _socket;
        private NSWindowController _mainController;
        private readonly Dictionary<ViewKeyEnum, ICWindow> _views = new Dictionary<ViewKeyEnum, ICWindow>();
        private NotifyRecordsController _notifyRecords;
        private AMControllerController _airMirror;
        private ICWindow _currView;
        private ViewKeyEnum _currKey = ViewKeyEnum.None;

        #region Constructors

        public MCController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MCController(NSCoder coder) : base(coder)
        {
        }

        public MCController(AirSocket socket, NSWindowController mainController) : base("MC")
        {
            _socket = socket;
            _mainController = mainController;
        }

        #endregion

        //strongly typed window accessor
        public new MC Window
        {
            get
            {
                return (MC)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            using (new NSAutoreleasePool())
            {
                InitControlTitles(ICWindowEventArgs.Empty);
                initControlActions();
                viewPushFailed.Hidden = true;
                showView(ViewKeyEnum.SMSRecord);
            }
        }

        void initControlActions()
        {
            btnSMSRecord.Activated += (sender, e) => showView(ViewKeyEnum.SMSRecord);
            btnCallRecord.Activated += (sender, e) => showView(ViewKeyEnum.CallRecord);
            btnContact.Activated += (sender, e) => showView(ViewKeyEnum.Contact);
            btnFileTrans.Activated += (sender, e) => showView(ViewKeyEnum.FileTrans);
        }

        #region Screens

        public bool IsSMSCurrent { get { return _currKey == ViewKeyEnum.SMSRecord; } }

        public bool IsCallRecordCurrent { get { return _currKey == ViewKeyEnum.CallRecord; } }

        public bool IsNotifyCurrent { get { return _currView != null && _currView == _notifyRecords; } }

        ICWindow getView(ViewKeyEnum key)
        {
            ICWindow view;
            if (!_views.TryGetValue(key, out view))
            {
                switch (key)
                {
                    case ViewKeyEnum.SMSRecord:
                        view = new SMSRecordController(_socket, this);
                        break;
                    case ViewKeyEnum.CallRecord:
                        view = new CallRecordController(_socket, this);
                        break;
                    case ViewKeyEnum.Contact:
                        view = new ContactRecordController(_socket, this);
                        break;
                    case ViewKeyEnum.FileTrans:
                        view = new FileTransController(_socket, this);
                        break;
                    default:
                        return null;
                }
                _views[key] = view;
            }
            return view;
        }

        /// <summary>
        /// Shows a tab's screen. A screen shown for the first time is reloaded as activated, which
        /// fills its device list; afterwards it is only activated.
        /// </summary>
        ICWindow showView(ViewKeyEnum key)
        {
            bool isNew = !_views.ContainsKey(key);
            var view = getView(key);
            if (view != null)
            {
                setCurrentView(view.View, view, isNew, key);
            }
            return view;
        }

        void showNotifyRecords()
        {
            bool isNew = _notifyRecords == null;
            if (isNew)
            {
                _notifyRecords = new NotifyRecordsController(_socket, this);
            }
            setCurrentView(_notifyRecords.View, _notifyRecords, isNew, ViewKeyEnum.None);
        }

        void showAirMirror()
        {
            bool isNew = _airMirror == null;
            if (isNew)
            {
                _airMirror = new AMControllerController(_socket);
            }
            setCurrentView(_airMirror.View, _airMirror, isNew, ViewKeyEnum.None);
        }

        void setCurrentView(NSView view, ICWindow window, bool isNew, ViewKeyEnum key)
        {
            if (_currView != null && _currView != window)
            {
                _currView.Deactivate(ICWindowEventArgs.Empty);
            }
            foreach (var subview in viewContent.Subviews)
            {
                if (subview != view)
                {
                    subview.RemoveFromSuperview();
                }
            }
            if (view.Superview != viewContent)
            {
                view.Frame = viewContent.Bounds;
                viewContent.AddSubview(view);
            }
            _currView = window;
            _currKey = key;
            if (window == null)
            {
                return;
            }
            if (isNew)
            {
                window.Reload(new ICWindowEventArgs(0, true));
            }
            else
            {
                window.Active(new ICWindowEventArgs(0, true));
            }
        }

        public void SendMessageFromContact(AirDevice device, string number)
        {
            showView(ViewKeyEnum.SMSRecord).SendAction("SendMessageFromContact", device, number);
        }

        /// <summary>
        /// Opens the device's dialer in the content view. The first call connects it with the
        /// number; later calls dial the number.
        /// </summary>
        public void DialCall(AirDevice device, string number)
        {
            var dial = AirDialManager.Shares.GetItem(device);
            setCurrentView(dial.View, null, false, ViewKeyEnum.None);
            if (!dial.IsLoaded)
            {
                dial.Connect(number);
            }
            else
            {
                dial.CallNumber(number);
            }
        }

        /// <summary>
        /// Tells the user why a transfer started from this window failed: not enough space on the
        /// phone, or a file over the account's size limit. The task is then failed.
        /// </summary>
        public void FileTransferAlert(TaskInfo task)
        {
            string msg;
            if (task.NotEnoughSpace)
            {
                msg = ResourcesHelper.GetString("Transfer_SpaceNotEnough");
            }
            else if (task.Status == TaskStatusEnum.LengthLimit)
            {
                var max = _socket.User.AccountType == AirAccountType.Premium ? _socket.User.PremiumMaxFileSize : _socket.User.FreeMaxFileSize;
                msg = string.Format(ResourcesHelper.GetString("Transfer_Size"), FileHelper.FormatFileSize(max));
            }
            else
            {
                msg = ResourcesHelper.GetString("Transfer_Fail_Upload");
            }
            AirAlert alert = new AirAlert("", ResourcesHelper.GetString("Common_OK"), msg)
            {
                Action = (code) => { TransferManager.Shares.SetFail(task); }
            };
            _socket.ShowAlert(alert);
        }

        /// <summary>
        /// Shows the unread counts on the tabs when ShowUnreadMessagesInWindow is on.
        /// </summary>
        public void RefreshTipCount()
        {
            int sms = 0, call = 0, file = 0;
            if (AirConfig.Share.ShowUnreadMessagesInWindow == 1 && !_socket.Invalid())
            {
                foreach (var dev in _socket.UserDevices)
                {
                    sms += dev.TipCountOfSMS;
                    call += dev.TipCountOfCall;
                    file += dev.TipCountOfFileTransfer;
                }
            }
            btnSMSRecord.ToolTip = sms > 0 ? sms.ToString() : string.Empty;
            btnCallRecord.ToolTip = call > 0 ? call.ToString() : string.Empty;
            btnFileTrans.ToolTip = file > 0 ? file.ToString() : string.Empty;
        }

        #endregion

        #region ICWindow

        public AirDevice CurrentDevice { get; set; }
        public string Url { get; set; }
        public string Identify { get { return "MC"; } }
        public NSView View { get { return Window.ContentView; } }
        NSWindow ICWindow.Window { get { return Window; } }
        public NSWindowController WindowController { get { return this; } }
        public NSViewController ViewController { get { return null; } }

        /// <summary>
        /// True while the push-failed bar is shown above the screens.
        /// </summary>
        public bool ShowPushFailedView
        {
            get
            {
                return IsWindowLoaded && viewPushFailed != null && !viewPushFailed.Hidden;
            }
        }

        public void InitControlTitles(ICWindowEventArgs e)
        {
            using (new NSAutoreleasePool())
            {
                btnSMSRecord.Title = ResourcesHelper.GetString("Common_SMS");
                btnCallRecord.Title = ResourcesHelper.GetString("Common_CallLog");
                btnContact.Title = ResourcesHelper.GetString("Common_Contact");
                btnFileTrans.Title = LocalizationExtensions.LocalString("Common_Transfer");
                foreach (var view in _views.Values)
                {
                    view.InitControlTitles(e);
                }
            }
        }

        public void Resize(ICWindowEventArgs e)
        {
            _currView?.Resize(e);
        }

        public void Reload(ICWindowEventArgs e)
        {
            _currView?.Reload(e);
        }

        public void WhenClose(ICWindowEventArgs e)
        {
            foreach (var view in _views.Values)
            {
                view.WhenClose(e);
            }
            _notifyRecords?.WhenClose(e);
            _airMirror?.WhenClose(e);
        }

        /// <summary>
        /// With RefreshView set, that screen is reloaded if it exists; otherwise the current
        /// screen is activated.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            ICWindow view;
            if (e.RefreshView != ViewKeyEnum.None && _views.TryGetValue(e.RefreshView, out view))
            {
                view.Reload(new ICWindowEventArgs(0, e.RefreshView == _currKey));
                return;
            }
            _currView?.Active(e);
        }

        public void Deactivate(ICWindowEventArgs e)
        {
            _currView?.Deactivate(e);
        }

        public void Load(ICWindowEventArgs e)
        {
        }

        public void AddOwner(ICWindowEventArgs e)
        {
        }

        public void SendAction(string actionName, params object[] args)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => SendAction(actionName, args));
                return;
            }
            try
            {
                switch (actionName)
                {
                    case "resizePushFailedView":
                        // The bar spans the screen right of its device list, whose width is given.
                        var width = (nfloat)(float)args[0];
                        var frame = viewPushFailed.Frame;
                        frame.X = width;
                        frame.Width = viewContent.Frame.Width - width;
                        viewPushFailed.Frame = frame;
                        break;
                    case "Open_SMS":
                        showWindow();
                        showView(ViewKeyEnum.SMSRecord).SendAction(actionName, args);
                        break;
                    case "openFileTransfer":
                        showWindow();
                        showView(ViewKeyEnum.FileTrans).Load(new ICWindowEventArgs(0, args[0] as AirDevice));
                        break;
                    case "Open_Notify":
                    case "openSystemNotify":
                        showWindow();
                        showNotifyRecords();
                        _notifyRecords.SendAction(actionName, args);
                        break;
                    case "refreshSystem":
                    case "disable":
                        _notifyRecords?.SendAction(actionName, args);
                        break;
                    case "Open_AirMirror":
                        showWindow();
                        showAirMirror();
                        _airMirror.SendAction(actionName, args);
                        break;
                    case "openPersonCenter":
                        var personImage = new PersonImageController(string.Empty, _socket);
                        personImage.ShowWindow(this);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MCController.SendAction");
            }
        }

        void showWindow()
        {
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            Window.MakeKeyAndOrderFront(null);
        }

        #endregion
    }
}
