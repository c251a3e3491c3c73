using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The app's main window controller (AppDelegate.MWController). It owns the main window, the
    /// MC window that MCController drives, the alerts that AirSocket.ShowAlert queues, and the
    /// pop-ups that the socket's messages open: a notification, a received SMS, a missed call, the
    /// mail verification after sign-in and the sign-out notice. It signs in (SignIn), signs out when
    /// asked (SwitchAccount), and keeps the Sign-out menu item usable only while signed in.
    /// </summary>
    public partial class MainWindowController : NSWindowController, IMainWindow
    {
        private AirSocket _socket;
        /// <summary>
        /// Pop-up controllers keyed by the identifier they register with; they remove themselves
        /// when they close.
        /// </summary>
        private readonly Dictionary<string, NSWindowController> _notifyControllers = new Dictionary<string, NSWindowController>();
        private KnockoutController _knockout;
        private LoginController _login;
        /// <summary>
        /// Alerts (AirAlert) and sheet windows that AirSocket.ShowAlert queued, shown one at a time
        /// as sheets on the main window.
        /// </summary>
        private readonly Queue<object> _qAlert = new Queue<object>();
        private bool _isShowingAlert;

        #region Constructors

        public MainWindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MainWindowController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Made at launch with the app's socket, after AppDelegate.AirSocket is set.
        /// </summary>
        public MainWindowController() : base()
        {
            _socket = AppDelegate.Share.AirSocket;
            _socket.CallBack += airSocket_CallBack;
            _socket.SMSCallBack += airSocket_SMSCallBack;
            _socket.CallBackForLogin += airSocket_CallBack;
            AppDelegate.Share.MCController = new MCController(_socket, this);
        }

        #endregion

        #region IMainWindow

        /// <summary>
        /// The main window is the MC window.
        /// </summary>
        public NSWindow MainWindow
        {
            get
            {
                return AppDelegate.Share.MCController?.Window;
            }
        }

        public void ShowDockTipcount(bool loadTipCount)
        {
            try
            {
                var count = 0;
                if (loadTipCount && !_socket.Invalid())
                {
                    count = _socket.UserDevices.Sum(dev => dev.TipCountOfSMS + dev.TipCountOfNotify + dev.TipCountOfCall + dev.TipCountOfFileTransfer);
                }
                NSApplication.SharedApplication.DockTile.BadgeLabel = count > 0 ? count.ToString() : string.Empty;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowController.ShowDockTipcount");
            }
        }

        public void AddNotifyController(string identifier, NSWindowController controller)
        {
            lock (_notifyControllers)
            {
                _notifyControllers[identifier] = controller;
            }
        }

        public void RemoveNotifyController(string identifier)
        {
            lock (_notifyControllers)
            {
                _notifyControllers.Remove(identifier);
            }
        }

        public void DisplayNotifyWindow(NSPanel panel)
        {
            panel.OrderFront(this);
        }

        #endregion

        public void InitControlTitles(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// Signs in with the saved account's token (auto), else opens the sign-in window. One
        /// sign-in window at a time; an auto sign-in that fails opens it.
        /// </summary>
        public void SignIn(bool auto)
        {
            if (_login == null)
            {
                _login = new LoginController(_socket);
                _login.Window.WillClose += (sender, e) => _login = null;
            }
            if (auto)
            {
                _login.AutoLogin();
            }
            else
            {
                _login.ShowWindow(this);
            }
        }

        #region Socket events

        void airSocket_CallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => airSocket_CallBack(sender, e));
                return;
            }
            try
            {
                switch (e.Type)
                {
                    case AirMsgType.SocketNotify:
                        var notify = e.Msg as AirNotify;
                        if (notify != null && !AirConfig.Share.IsDoNotDisburb)
                        {
                            showNotify<NotifyController>(notify, () => new NotifyController(notify, this, _socket));
                        }
                        break;
                    case AirMsgType.CallState:
                        var callState = e.Msg as AirCallState;
                        if (callState != null && callState.CallStateType == AirCallStateType.MissCall && !AirConfig.Share.IsDoNotDisburb)
                        {
                            showNotify<MissedCallController>(callState, () => new MissedCallController(callState, this, _socket));
                        }
                        break;
                    case AirMsgType.Knockout:
                    case AirMsgType.KnockoutByJToken:
                        showKnockout(KnockoutTypeEnum.KickOut);
                        break;
                    case AirMsgType.PwdChange:
                        showKnockout(KnockoutTypeEnum.ChangedPwd);
                        break;
                    case AirMsgType.Unbind:
                        showKnockout(KnockoutTypeEnum.UnBind);
                        break;
                    case AirMsgType.DeleteAccount:
                        showKnockout(KnockoutTypeEnum.DeleteAccount);
                        break;
                    case AirMsgType.ViolationsAccount:
                        showKnockout(KnockoutTypeEnum.ViolationsAccount);
                        break;
                    case AirMsgType.UserLoginSuccess:
                        // Sign-out is usable once signed in. An account whose mail is not
                        // verified is asked to verify it; the account decides whether that may
                        // be skipped.
                        AppDelegate.Share.DisableSwitchAccount = false;
                        if (!_socket.User.MailVerify)
                        {
                            addAlert(new MailVerifyController(_socket.User.SkipMailVerfy));
                        }
                        break;
                    case AirMsgType.SwitchAccount:
                        _socket.Logout();
                        SignIn(false);
                        break;
                    case AirMsgType.DeviceChanged:
                        // The main window's screen shows the new device list, as MCController
                        // reloads a screen that it shows.
                        AppDelegate.Share.MCController?.Reload(new ICWindowEventArgs(0, true));
                        break;
                    case AirMsgType.ChangedLanguageAndAutoLogin:
                        SignIn(true);
                        break;
                    case AirMsgType.Logout:
                        AppDelegate.Share.DisableSwitchAccount = true;
                        break;
                    case AirMsgType.NewAlert:
                        addAlert(e.Msg);
                        break;
                    case AirMsgType.ShowAlert:
                        showAlert();
                        break;
                    case AirMsgType.TipCountChange:
                        ShowDockTipcount(AirConfig.Share.ShowUnreadMessagesInDock == 1);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowController.airSocket_CallBack");
            }
        }

        void airSocket_SMSCallBack(AirMsgType type, AirSMS sms)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => airSocket_SMSCallBack(type, sms));
                return;
            }
            try
            {
                if (type == AirMsgType.SocketSmsRevice && sms != null && !AirConfig.Share.IsDoNotDisburb)
                {
                    showNotify<MessageController>(sms, () => new MessageController(sms, this, _socket));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MainWindowController.airSocket_SMSCallBack");
            }
        }

        /// <summary>
        /// A pop-up of the same kind that is open and not busy is refreshed with the new message;
        /// otherwise a new one is made, and it shows itself through DisplayNotifyWindow.
        /// </summary>
        void showNotify<T>(object notify, Func<T> create) where T : NSWindowController, IWindowController
        {
            T open;
            lock (_notifyControllers)
            {
                open = _notifyControllers.Values.OfType<T>().FirstOrDefault(controller => !controller.IsBusy);
            }
            if (open != null)
            {
                open.Refresh(notify);
            }
            else
            {
                create();
            }
        }

        void addAlert(object alert)
        {
            _qAlert.Enqueue(alert);
            showAlert();
        }

        /// <summary>
        /// Only one sheet hangs on the window: queued alerts wait, and each sheet's end shows the
        /// next. ShowAlert also shows the next, after a panel of a screen has ended.
        /// </summary>
        void showAlert()
        {
            if (_isShowingAlert || _qAlert.Count == 0 || MainWindow == null)
            {
                return;
            }
            var data = _qAlert.Dequeue();
            var alert = data as AirAlert;
            var sheet = data as NSWindowController;
            if (alert != null)
            {
                _isShowingAlert = true;
                alert.Alert.BeginSheetForResponse(alert.DocWindow ?? MainWindow, (code) =>
                {
                    _isShowingAlert = false;
                    alert.Action?.Invoke(code);
                    showAlert();
                });
            }
            else if (sheet != null)
            {
                _isShowingAlert = true;
                NSApplication.SharedApplication.BeginSheet(sheet.Window, sheet.Window.ToObject<tbNSWindow>()?.DocWindow ?? MainWindow, () =>
                {
                    _isShowingAlert = false;
                    sheet.Window.OrderOut(null);
                    showAlert();
                });
            }
            else
            {
                showAlert();
            }
        }

        /// <summary>
        /// One sign-out notice at a time. Closing it with mode 1 (sign out) or 2 (sign in again)
        /// signs out and opens the sign-in window.
        /// </summary>
        void showKnockout(KnockoutTypeEnum type)
        {
            if (_knockout != null)
            {
                return;
            }
            _knockout = new KnockoutController(type);
            _knockout.Window.WillClose += (sender, e) =>
            {
                var mode = _knockout.CloseWindowMode;
                _knockout = null;
                if (mode == 1 || mode == 2)
                {
                    _socket.Logout();
                    SignIn(false);
                }
            };
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            _knockout.ShowWindow(this);
        }

        #endregion
    }
}
