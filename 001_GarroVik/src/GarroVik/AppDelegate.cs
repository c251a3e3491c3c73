/*
 * Acts as the macOS application delegate: it drives startup, shutdown, the app and Edit menus, and
 * the lifetime of the app's auxiliary windows. WillFinishLaunching and then DidFinishLaunching set
 * up config, menus, the socket, the menu bar controller and the main window, and
 * _DidFinishLaunching gates reopen handling until that work has run. Each menu command reaches
 * mnuGarroVikClick, which maps the item's identifier, or its tag on older systems, to an action.
 * Most window controllers sit in nullable fields behind properties whose setters close and dispose
 * the current controller when set to null. Modal windows go through RunModal, and EndSheet reads
 * the _isRunModalWindow flag to choose between ending a modal session and ending a sheet.
 */
using System;
using System.Linq;
using System.Threading;
using AppKit;
using Foundation;
using ObjCRuntime;
using Serilog;
using quameVik.Android;

#nullable enable

namespace GarroVik
{
    /// <summary>
    /// Register exposes this class to the Objective-C runtime under the name AppDelegate, so the
    /// main nib and NSApplication can refer to it by that name.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Positions of items in the first top-level menu's submenu, as read by initControlTitles,
        /// initControlActions and hideSubMenuItem. Positions missing from this list are not touched
        /// by this class. Because _cntAbout is 0, it is also used elsewhere as a plain zero index,
        /// for the first top-level menu and for the first screen.
        /// </summary>
        private const int _cntAbout = 0;
        private const int _cntPreferences = 2;
        private const int _cntAccountSetting = 3;
        private const int _cntCheckUpdate = 4;
        private const int _cntFeedback = 5;
        private const int _cntOpenLogFolder = 6;
        private const int _cntSwitchMode = 7;
        private const int _cntUploadLog = 8;
        private const int _cntVerboseLog = 9;
        /// <summary>
        /// SetLogoutMenuTitle and DisableSwitchAccount also address the item at position 11.
        /// </summary>
        private const int _cntSwitchAccount = 11;
        private const int _cntHideMe = 13;
        private const int _cntHideOther = 14;
        private const int _cntShowAll = 15;
        private const int _cntExitApp = 17;

        private GarroVikAboutController? _aboutController;
        private MCSettingController? _settingController;
        private VerifyController? _verify;
        private ThirdPartyController? _ThirdPartyLogin;
        private FeedbackController? _feedback;
        private SNSGuidController? _snsGuid;
        private AuthorizeGuidController? _AuthorizeGuid;
        private MainWindowController? _mainWindowController;
        private PhoneVerifyController? _phoneVerifyWindow;
        /// <summary>
        /// True only while RunModal is blocked inside RunModalForWindow. EndSheet reads it to
        /// decide whether to stop the modal session or to end a sheet.
        /// </summary>
        private bool _isRunModalWindow;
        private UpdateSoftController? _UpdateSoftController;
        private UpdateDeviceGuidController? _updateDeviceGuidController;
        private BindDeviceController? _bindDeviceController;
        private MenubarController? _menubarController;
        private MenubarPanelController? _MenubarPanelController;
        private MCController? _MCController;
        private UploadLogController? _uploadLogController;

        /// <summary>
        /// Holds the verification controller. Setting it to null while one exists ends its modal
        /// session or sheet through EndSheet, but does not close its window; CloseVerifyAccount
        /// does both.
        /// </summary>
        public VerifyController? VerifyAccount
        {
            get
            {
                return _verify;
            }

            set
            {
                // Only a transition from a controller to null ends the session. Assigning a new
                // controller over an existing one just replaces the reference.
                if (_verify != null
                    && value == null)
                {
                    Share.EndSheet(_verify.Window);
                }
                _verify = value;
            }
        }

        public ThirdPartyController? ThirdPartyLogin
        {
            get { return _ThirdPartyLogin; }
            set { _ThirdPartyLogin = value; }
        }

        /// <summary>
        /// Ends the sheet or modal session first, then closes the window and drops the reference,
        /// so a second call does nothing.
        /// </summary>
        public void CloseVerifyAccount()
        {
            if (_verify != null)
            {
                Share.EndSheet(_verify.Window);
                _verify.Window.Close();
                _verify = null;
            }
        }

        /// <summary>
        /// Set in DidFinishLaunching's finally block, so it becomes true even when launching threw.
        /// ApplicationShouldHandleReopen returns false until then.
        /// </summary>
        private bool _DidFinishLaunching;

        /// <summary>
        /// Setting null closes the window unless the controller reports it is already closed, then
        /// disposes it. A non-null value replaces the field without touching any previous
        /// controller.
        /// </summary>
        public FeedbackController? Feedback
        {
            get
            {
                return _feedback;
            }

            set
            {
                if (_feedback != null
                    && value == null)
                {
                    if (!_feedback.IsCloseWindow)
                    {
                        _feedback.Window.Close();
                    }
                    _feedback?.Dispose();
                    _feedback = null;
                }
                _feedback = value;
            }
        }

        public void CloseFeedback()
        {
            Feedback = null;
        }

        /// <summary>
        /// The language is stored in AirConfig. The setter retitles the app menus and then every
        /// window controller that exists and has loaded its window; controllers not yet loaded are
        /// skipped. Any exception is logged and swallowed, so a failed retitle leaves the stored
        /// language changed.
        /// </summary>
        public string CurrentLanguage
        {
            get
            {
                return AirConfig.Share.CurrentUILanguage;
            }
            set
            {
                try
                {
                    AirConfig.Share.CurrentUILanguage = value;
                    initControlTitles();
                    if (_mainWindowController != null
                        && _mainWindowController.IsWindowLoaded)
                    {
                        _mainWindowController.InitControlTitles(ICWindowEventArgs.Empty);
                    }
                    if (_MCController != null
                        && _MCController.IsWindowLoaded)
                    {
                        _MCController.InitControlTitles(ICWindowEventArgs.Empty);
                    }
                    if (_MenubarPanelController != null
                        && _MenubarPanelController.IsWindowLoaded)
                    {
                        _MenubarPanelController.InitControlTitles(ICWindowEventArgs.Empty);
                    }
                    if (_aboutController != null
                        && _aboutController.IsWindowLoaded)
                    {
                        _aboutController.InitControlTitles(ICWindowEventArgs.Empty);
                    }
                    if (_settingController != null
                        && _settingController.IsWindowLoaded)
                    {
                        _settingController.InitControlTitles(ICWindowEventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, $"AppDelegate.CurrentLanguage");
                }
            }
        }

        /// <summary>
        /// Runs after ApplicationShouldTerminate has replied Now. The blacklist update is skipped
        /// when DidFinishLaunching never assigned AirSocket.
        /// </summary>
        public override void WillTerminate(NSNotification notification)
        {
            if (AirSocket != null)
            {
                AirSocket.UpdateAppBlacklist();
            }
        }

        /// <summary>
        /// The WillClose handler clears the field when the user closes the window. Without it the
        /// getter would keep returning a controller whose window is gone. Setting null closes and
        /// disposes the window explicitly.
        /// </summary>
        public SNSGuidController? SNSGuidController
        {
            get
            {
                return _snsGuid;
            }
            set
            {
                if (_snsGuid != null
                    && value == null)
                {
                    _snsGuid.Window.Close();
                    _snsGuid.Dispose();
                }

                if (value != null)
                {
                    // The handler is attached to the new controller before it is stored, so
                    // closing that window clears the field even if another controller replaced it
                    // since.
                    value.Window.WillClose += (sender, e) =>
                    {
                        _snsGuid = null;
                    };
                }
                _snsGuid = value;
            }
        }

        /// <summary>
        /// Setting null closes and disposes the current controller. A non-null value only replaces
        /// the reference, and nothing clears the field when the user closes the window.
        /// </summary>
        public AuthorizeGuidController? AuthorizeGuid
        {
            get
            {
                return _AuthorizeGuid;
            }
            set
            {
                if (_AuthorizeGuid != null
                    && value == null)
                {
                    _AuthorizeGuid.Window.Close();
                    _AuthorizeGuid.Dispose();
                }
                _AuthorizeGuid = value;
            }
        }

        /// <summary>
        /// NSApplication.Terminate calls ApplicationShouldTerminate on this delegate first and,
        /// after the reply Now, WillTerminate.
        /// </summary>
        public void ExitApp()
        {
            NSApplication.SharedApplication.Terminate(this);
        }
        public IMainWindow? MWController
        {
            get
            {
                return _mainWindowController;
            }
        }

        /// <summary>
        /// Reuses the existing phone verification controller unless it was never made or its window
        /// has closed. isEmail is fixed to true here. The call blocks in RunModal until something
        /// stops the modal session, and exceptions from creation or running are logged.
        /// </summary>
        public void ShowPhoneVerify()
        {
            try
            {
                bool isEmail = true;
                if (_phoneVerifyWindow == null
                || _phoneVerifyWindow.IsClosedWindow)
                {
                    _phoneVerifyWindow = new PhoneVerifyController(isEmail);
                }

                RunModal(_phoneVerifyWindow.Window);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"showPhoneVerify");
            }
        }

        /// <summary>
        /// Closes through the controller and drops the reference, so the next ShowPhoneVerify
        /// builds a new controller.
        /// </summary>
        public void ClosePhoneVerify()
        {
            if (_phoneVerifyWindow != null)
            {
                _phoneVerifyWindow.CloseWindow();
                _phoneVerifyWindow = null;
            }
        }

        /// <summary>
        /// RunModalForWindow does not return until StopModal is called (see EndSheet), so the flag
        /// stays true for the whole modal session and is reset when it ends.
        /// </summary>
        public void RunModal(NSWindow window)
        {
            _isRunModalWindow = true;
            NSApplication.SharedApplication.RunModalForWindow(window);
            _isRunModalWindow = false;
        }

        /// <summary>
        /// Marks the window to be released on close, then ends whichever session is active. With a
        /// null window, or while RunModal is blocked, it calls StopModal; otherwise it ends the
        /// window's sheet. A failure in setting ReleasedWhenClosed is logged and does not stop the
        /// session from ending.
        /// </summary>
        public void EndSheet(NSWindow? window)
        {
            try
            {
                if (window != null)
                {
                    window.ReleasedWhenClosed = true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"EndSheet");
            }
            if (_isRunModalWindow
                || window == null)
            {
                NSApplication.SharedApplication.StopModal();
            }
            else
            {
                NSApplication.SharedApplication.EndSheet(window);
            }
        }

        /// <summary>
        /// Same pattern as AuthorizeGuid: null closes and disposes the current controller, and a
        /// non-null value replaces it.
        /// </summary>
        public UpdateSoftController? UpdateSoftController
        {
            get
            {
                return _UpdateSoftController;
            }
            set
            {
                if (_UpdateSoftController != null
                    && value == null)
                {
                    _UpdateSoftController.Window.Close();
                    _UpdateSoftController.Dispose();
                }
                _UpdateSoftController = value;
            }
        }

        /// <summary>
        /// These controllers are closed through their own Close method rather than through
        /// Window.Close before disposal.
        /// </summary>
        public UpdateDeviceGuidController? UpdateDeviceGuidController
        {
            get
            {
                return _updateDeviceGuidController;
            }
            set
            {
                if (_updateDeviceGuidController != null
                    && value == null)
                {
                    _updateDeviceGuidController.Close();
                    _updateDeviceGuidController.Dispose();
                }
                _updateDeviceGuidController = value;
            }
        }

        public BindDeviceController? BindDeviceController
        {
            get
            {
                return _bindDeviceController;
            }
            set
            {
                if (_bindDeviceController != null
                    && value == null)
                {
                    _bindDeviceController.Close();
                    _bindDeviceController.Dispose();
                }
                _bindDeviceController = value;
            }
        }

        /// <summary>
        /// Only DidFinishLaunching assigns this, once. ApplicationShouldHandleReopen uses its
        /// status item view to tell menu bar mode from main window mode.
        /// </summary>
        public MenubarController? MenubarController
        {
            get
            {
                return _menubarController;
            }
            private set
            {
                _menubarController = value;
            }
        }

        public MenubarPanelController? MenubarPanelController
        {
            get
            {
                return _MenubarPanelController;
            }
            // WhenClose runs before the window closes and the controller is disposed, so the
            // controller can clean up while its window still exists.
            set
            {
                if (_MenubarPanelController != null
                    && value == null)
                {
                    _MenubarPanelController.WhenClose(ICWindowEventArgs.Empty);
                    _MenubarPanelController.Window.Close();
                    _MenubarPanelController.Dispose();
                }
                _MenubarPanelController = value;
            }
        }

        public MCController? MCController
        {
            get
            {
                return _MCController;
            }
            // Same order as MenubarPanelController: WhenClose, close the window, dispose, then
            // clear the field.
            set
            {
                if (_MCController != null
                    && value == null)
                {
                    _MCController.WhenClose(ICWindowEventArgs.Empty);
                    _MCController.Window.Close();
                    _MCController.Dispose();
                    _MCController = null;
                }
                _MCController = value;
            }
        }

        /// <summary>
        /// Exposes the MC controller through the ICWindow interface, or null when none exists.
        /// </summary>
        public ICWindow? MC
        {
            get
            {
                if(_MCController != null)
                {
                    return _MCController;
                }
                return null;
            }
        }

        public AirSocket? AirSocket { get; set; }

        /// <summary>
        /// Returns the shared application's delegate cast to this class. The result is null when
        /// the delegate is some other object.
        /// </summary>
        public static new AppDelegate? Share
        {
            get
            {
                return AppKit.NSApplication.SharedApplication.Delegate as AppDelegate;
            }
        }
        /// <summary>
        /// Write-only. False restores the mnuGarroVikClick action on the switch-account item; true
        /// removes it. AppKit's automatic menu enabling shows an item with no action as disabled.
        /// DidFinishLaunching sets this to true.
        /// </summary>
        public bool DisableSwitchAccount
        {
            set
            {
                if (value == false)
                {
                    this.mnuGarroVik.Menu.ItemAt(0).Submenu.ItemAt(_cntSwitchAccount).Action = new Selector("mnuGarroVikClick:");
                }
                else
                {
                    this.mnuGarroVik.Menu.ItemAt(0).Submenu.ItemAt(_cntSwitchAccount).Action = null;
                }
            }
        }

        /// <summary>
        /// Prefers the screen the MC window is on. Without an MC controller it falls back to the
        /// first entry of NSScreen.Screens.
        /// </summary>
        public NSScreen? MainScreen
        {
            get
            {
                if (MCController is not null)
                {
                    return MCController.Window.Screen;
                }

                return NSScreen.Screens[_cntAbout];
            }
        }

        /// <summary>
        /// Write-only. It toggles the action of position 5 in the Edit menu, which
        /// initControlTitles titles as Paste. Clearing the action leaves the item disabled.
        /// </summary>
        public bool DisablePasteMenuItem
        {
            set
            {
                var editMenu = this.mainMenu.ItemAt(1).Submenu;
                if (value == false)
                {
                    editMenu.ItemAt(5).Action = new Selector("paste:");
                }
                else
                {
                    editMenu.ItemAt(5).Action = null;
                }
            }
        }

        /// <summary>
        /// Writes the title of position 11 in the app menu, the item initControlTitles labels as
        /// sign out.
        /// </summary>
        public void SetLogoutMenuTitle(string title)
        {
            this.mainMenu.ItemAt(_cntAbout).Submenu!.ItemArray()![_cntSwitchAccount].Title = title;
        }

        /// <summary>
        /// Reapplies every localized menu title through ResourcesHelper. The switch-mode and
        /// verbose-log titles are not localized; they state the opposite of the current IsDebug and
        /// IsVerboseLog values. The autorelease pool frees native strings made during the update,
        /// and any failure is logged instead of thrown.
        /// </summary>
        private void initControlTitles()
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    var garrovikMenu = this.mainMenu.ItemAt(_cntAbout).Submenu!.ItemArray()!;
                    garrovikMenu[_cntAbout].Title = ResourcesHelper.GetString("MainMenu_About");
                    garrovikMenu[_cntPreferences].Title = ResourcesHelper.GetString("MainMenu_Preference");
                    garrovikMenu[_cntAccountSetting].Title = ResourcesHelper.GetString("MainMenu_Account");
                    garrovikMenu[_cntCheckUpdate].Title = ResourcesHelper.GetString("MainMenu_Update");
                    garrovikMenu[_cntFeedback].Title = ResourcesHelper.GetString("MainMenu_Feedback");
                    garrovikMenu[_cntOpenLogFolder].Title = ResourcesHelper.GetString("MainMenu_OpenLogFolder");
                    garrovikMenu[_cntSwitchMode].Title = SeldeVia.Common.IsDebug ? "Switch to ReleaseUrl" : "Switch to DebugUrl";
                    garrovikMenu[_cntUploadLog].Title = "Upload Log";
                    garrovikMenu[_cntVerboseLog].Title = AirHelper.IsVerboseLog ? "Switch to Simple Log" : "Switch to Verbose Log";
                    garrovikMenu[_cntSwitchAccount].Title = ResourcesHelper.GetString("MainMenu_Signout");
                    garrovikMenu[_cntHideMe].Title = ResourcesHelper.GetString("MainMenu_Hide");
                    garrovikMenu[_cntHideOther].Title = ResourcesHelper.GetString("MainMenu_HideOther");
                    garrovikMenu[_cntShowAll].Title = ResourcesHelper.GetString("MainMenu_ShowAll");
                    garrovikMenu[_cntExitApp].Title = ResourcesHelper.GetString("MainMenu_Exit");

                    // Edit menu positions 3, 4, 5, 7 and 8 are retitled. Positions 0 to 2 and 6
                    // keep their nib titles.
                    var editMenu = this.mainMenu.ItemAt(1).Submenu!.ItemArray()!;
                    editMenu[3].Title = ResourcesHelper.GetString("MainMenu_Cut");
                    editMenu[4].Title = ResourcesHelper.GetString("MainMenu_Copy");
                    editMenu[5].Title = ResourcesHelper.GetString("MainMenu_Paste");

                    editMenu[7].Title = ResourcesHelper.GetString("MainMenu_Delete");
                    editMenu[8].Title = ResourcesHelper.GetString("MainMenu_SelectAll");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"AppDelegate.initControlTitles");
            }
        }

        private void setMenuItemTitle(NSMenuItem menuItem, string title)
        {
            NSMutableAttributedString attributedTitle = new NSMutableAttributedString(title);
            try
            {
                attributedTitle.AddAttribute(new NSString("NSFontAttributeName"), this.mainMenu.ItemAt(1).Submenu.Font, new NSRange(_cntAbout, title.Length));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"getMenuItemTitleAttr");
            }
            menuItem.Alternate = false;
            menuItem.AttributedTitle = attributedTitle;
        }

        /// <summary>
        /// Routes the listed app menu items and the help item to mnuGarroVikClick, which sorts them
        /// by identifier or tag. Hide, Hide Others and Show All are not rerouted and keep the
        /// actions set in the nib.
        /// </summary>
        private void initControlActions()
        {
            try
            {
                var garrovikMenu = this.mainMenu.ItemAt(_cntAbout).Submenu!.ItemArray()!;
                garrovikMenu[_cntAbout].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntPreferences].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntAccountSetting].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntCheckUpdate].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntFeedback].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntOpenLogFolder].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntSwitchMode].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntUploadLog].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntVerboseLog].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntSwitchAccount].Action = new Selector("mnuGarroVikClick:");
                garrovikMenu[_cntExitApp].Action = new Selector("mnuGarroVikClick:");

                this.mnuShowHelp.Action = new Selector("mnuGarroVikClick:");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"AppDelegate.initControlActions");
            }
        }

        /// <summary>
        /// Creates the upload log controller lazily. Its WillClose handler clears the field, so the
        /// next call after the window closes builds a new one instead of showing a closed window.
        /// </summary>
        private void uploadLog()
        {
            if (this._uploadLogController == null)
            {
                this._uploadLogController = new UploadLogController();
                this._uploadLogController.Window.WillClose += (sender, e) =>
                {
                    this._uploadLogController = null;
                };
            }

            this._uploadLogController.ShowWindow(this);
        }

        /// <summary>
        /// Export binds this method to the Objective-C selector used by the menu actions set in
        /// initControlActions and DisableSwitchAccount.
        /// </summary>
        [Export("mnuGarroVikClick:")]
        private void mnuGarroVikClick(NSMenuItem sender)
        {
            try
            {
                // Before macOS 10.11 the identifier is not used and is replaced with an empty
                // string, so the switch on the item's Tag always decides there.
                var identifier = SeldeVia.Common.IsLessMacOS10x11() ? "" : sender.Identifier;
                if (identifier.IsEmpty())
                {
                    // Tags map to commands on their own scale, separate from the menu positions in
                    // the constants: for example, tag 10 is switchaccount while the switch-account
                    // item sits at position 11. An unlisted tag leaves the identifier empty, and
                    // the method returns without doing anything.
                    switch (sender.Tag)
                    {
                        case 1:
                            identifier = "about";
                            break;
                        case 2:
                            identifier = "setting";
                            break;
                        case 3:
                            identifier = "account";
                            break;
                        case 4:
                            identifier = "checkupdate";
                            break;
                        case 5:
                            identifier = "feedback";
                            break;
                        case 6:
                            identifier = "openlogfolder";
                            break;
                        case 7:
                            identifier = "switchmode";
                            break;
                        case 8:
                            identifier = "uploadlog";
                            break;
                        case 9:
                            identifier = "verboselog";
                            break;
                        case 10:
                            identifier = "switchaccount";
                            break;
                        case 11:
                            identifier = "exitapp";
                            break;
                        case 999:
                            identifier = "help";
                            break;
                    }
                }
                if (identifier.IsEmpty())
                {
                    return;
                }
                switch (identifier)
                {
                    case "about":
                        showAbout();
                        break;
                    case "setting":
                        ShowSetting();
                        break;
                    case "feedback":
                        // Each of the collected commands logs a usage event through TDConnector
                        // before acting.
                        TDConnector.Shares.Collect(null, AirModelKey.ContextMenu, AirModelKey.ShowFeedBackFromMenu);
                        ShowFeedback();
                        break;
                    case "switchaccount":
                        TDConnector.Shares.Collect(null, AirModelKey.ContextMenu, AirModelKey.Logout);
                        switchAccount();
                        break;
                    case "openlogfolder":
                        showLogFolder();
                        break;
                    case "uploadlog":
                        this.uploadLog();
                        break;
                    case "checkupdate":
                        TDConnector.Shares.Collect(null, AirModelKey.ContextMenu, AirModelKey.CheckForUpdate);
                        AirHelper.CheckSoftUpdate(isForceCheck: true);
                        break;
                    case "switchmode":
                        // Flips between debug and release endpoints and clears the saved
                        // auto-sign-in token. A shell then waits 2 seconds and opens the app
                        // bundle path again, and the app terminates, so the relaunched copy starts
                        // under the new mode.
                        SeldeVia.Common.IsDebug = !SeldeVia.Common.IsDebug;
                        sender.Title = SeldeVia.Common.IsDebug ? "Switch to Release" : "Switch to Debug";
                        AirConfig.Share.AutoToken = string.Empty;
                        AirHelper.DoTask("/bin/sh", new string[] { "-c", string.Format("sleep {0}; open {1}", 2, NSBundle.MainBundle.BundlePath) });
                        ExitApp();
                        break;
                    case "verboselog":
                        // Flips verbose logging, renames the menu item to match, and reinitializes
                        // the logger so the change takes effect without restarting.
                        AirHelper.IsVerboseLog = !AirHelper.IsVerboseLog;
                        sender.Title = AirHelper.IsVerboseLog ? "Switch to Simple Log" : "Switch to Verbose Log";
                        Log.ReInitLog();
                        break;
                    case "exitapp":
                        ExitApp();
                        break;
                    case "help":
                        showHelp();
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"AppDelegate.mnuGarroVikClick:");
            }
        }

        /// <summary>
        /// The about controller is created on first use and then reused. Nothing in this class
        /// clears it.
        /// </summary>
        private void showAbout()
        {
            if (_aboutController == null)
            {
                _aboutController = new GarroVikAboutController();
            }
            _aboutController.ShowWindow(this);
        }

        private void showLogFolder()
        {
            NSWorkspace.SharedWorkspace.OpenFile(SeldeVia.Folder.LogsFolder);
        }

        /// <summary>
        /// Does nothing when there is no socket or nobody is signed in. The check is on the
        /// instance stored in AirSocket, but the call goes to the shared AirSocket.Shares, which
        /// DidFinishLaunching stores in that property.
        /// </summary>
        private void switchAccount()
        {
            if (AirSocket is null)
            {
                return;
            }

            if (AirSocket.User is null)
            {
                return;
            }

            AirSocket.Shares.OnCallbackForSwitchAccount();
        }

        private void showHelp()
        {
            AirHelper.OpenUrlUseToken(AirSetting.UrlGarroVikHelp);
        }
        /// <summary>
        /// Brings the MC window to the front and asks it to refresh its SMS record view. Does
        /// nothing when there is no MC controller.
        /// </summary>
        private void showMCController()
        {
            if (MCController != null)
            {
                MCController.Window.MakeKeyAndOrderFront(null);
                MCController.Active(new ICWindowEventArgs() { RefreshView = ViewKeyEnum.SMSRecord });
            }
        }

        /// <summary>
        /// A new controller is just shown, while an existing one is reactivated first. The Regular
        /// activation policy gives the app a Dock icon and lets it come to the front even when it
        /// runs from the menu bar. The window is positioned against the MC window, or null when
        /// there is none.
        /// </summary>
        public void ShowSetting()
        {
            if (_settingController == null)
            {
                _settingController = new MCSettingController();
            }
            else
            {
                _settingController.Active(ICWindowEventArgs.Empty);
            }
            NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            _settingController.ShowWindow(this);
            _settingController.ToCenter(MCController?.Window);
        }

        /// <summary>
        /// Closes the window but keeps the controller, so ShowSetting reactivates the same
        /// instance.
        /// </summary>
        public void CloseSetting()
        {
            if (_settingController != null)
            {
                _settingController.Close();
            }
        }

        /// <summary>
        /// Creates the feedback controller with the current socket on first use. Unlike the
        /// Feedback setter, nothing here disposes an earlier controller.
        /// </summary>
        public void ShowFeedback()
        {
            if (_feedback == null)
            {
                _feedback = new FeedbackController(AirSocket);
            }

            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            _feedback.ShowWindow(this);
            _feedback.ToCenter(MCController?.Window);
        }

        public void ShowUpdateDeviceGuid()
        {
            if (_updateDeviceGuidController == null)
            {
                _updateDeviceGuidController = new UpdateDeviceGuidController(AirSocket);
            }

            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            _updateDeviceGuidController.ShowWindow(this);
            _updateDeviceGuidController.ToCenter(MCController?.Window);
        }

        /// <summary>
        /// The window is shown whatever the source. A usage event naming the calling module is
        /// logged only when a source other than None is passed.
        /// </summary>
        public void ShowBindDeviceGuid(AirModelKey sourceModule = AirModelKey.None)
        {
            if (_bindDeviceController == null)
            {
                _bindDeviceController = new BindDeviceController();
            }

            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            _bindDeviceController.ShowWindow(this);
            _bindDeviceController.ToCenter(MCController?.Window);
            if (sourceModule != AirModelKey.None)
            {
                TDConnector.Shares.Collect(null, sourceModule, AirModelKey.NoDeviceGuide);
            }
        }

        public void LoadAllTipCount()
        {
        }
        /// <summary>
        /// Hiding the app stops the home page watch on the shared socket, and unhiding starts it
        /// again.
        /// </summary>
        public override void DidHide(NSNotification notification)
        {
            AirSocket.Shares.OnCallBack(AirMsgType.StopHomePageWatch);
        }

        public override void DidUnhide(NSNotification notification)
        {
            AirSocket.Shares.OnCallBack(AirMsgType.StartHomePageWatch);
        }

        /// <summary>
        /// Each activation of the app refreshes the MC window's SMS record view, when that window
        /// exists.
        /// </summary>
        public override void DidBecomeActive(NSNotification notification)
        {
            if (MCController != null)
            {
                MCController.Active(new ICWindowEventArgs() { RefreshView = ViewKeyEnum.SMSRecord });
            }
        }

        /// <summary>
        /// Returns false until launching has finished. After that it returns true, even when
        /// handling throws and the exception is logged. In menu bar mode it restarts the home page
        /// watch, shows the MC window and fronts every window with one of three identifiers.
        /// Otherwise it fronts the main window, but only while the socket is Connected.
        /// </summary>
        public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            try
            {
                if (!_DidFinishLaunching)
                {
                    return false;
                }
                if (MenubarController?.StatusItemView is not null)
                {
                    AirSocket.Shares.OnCallBack(AirMsgType.StartHomePageWatch);
                    showMCController();

                    var windows = AppKit.NSApplication.SharedApplication.Windows;

                    foreach (AppKit.NSWindow window in windows)
                    {
                        if (!window.Identifier.IsEmpty())
                        {
                            if (window.Identifier.Compare("AirMirror_Device"))
                            {

                                window.MakeKeyAndOrderFront(null);

                            }

                            if (window.Identifier.Compare("sos_main_window"))
                            {

                                window.MakeKeyAndOrderFront(null);

                            }

                            if (window.Identifier.Compare("sos_inputcode_window"))
                            {

                                window.MakeKeyAndOrderFront(null);

                            }
                        }
                    }

                }
                else
                {
                    if (MWController != null
                    && GarroVik.AirSocket.Shares.SocketState == GarroVikStateEnum.Connected)
                    {
                        MWController.MainWindow.MakeKeyAndOrderFront(null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"ApplicationShouldHandleReopen");
            }
            return true;
        }

        /// <summary>
        /// Chooses a localized prompt from state (0, 1 or 2; any other value leaves the title
        /// empty). The callback runs only when the user presses the alternate button, which is
        /// passed the OK label.
        /// </summary>
        private void showSOSAlert(Action? action, int state)
        {
            string title = "";
            switch (state)
            {
                case 0:
                    {
                        title = "SOS_Window_ExitApp_Text".LocalString();
                        break;
                    }
                case 1:
                    {
                        title = "rs_pc_windows_logout".LocalString();
                        break;
                    }
                case 2:
                    {
                        title = "rs_pc_connect_language".LocalString();
                        break;
                    }
            }
            AirAlert alert = new AirAlert("", "Common_Cancel".LocalString(), "Common_OK".LocalString(), title)
            {
                Action = (code) =>
                {
                    if (code == AirAlert.AlternateButton)
                    {
                        action?.Invoke();

                    }
                }
            };
            GarroVik.AirSocket.Shares.ShowAlert(alert);
        }
        /// <summary>
        /// The state is read before it is overwritten with Terminate. Mirroring is closed and
        /// logout runs only if the socket was Connected at that moment. Whatever the state, the
        /// terminate time is stamped, the databases and config are disposed (the config saved with
        /// the stamp), and the reply is always Now.
        /// </summary>
        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            // closeAirMirror runs before Logout, while the socket still holds the user's device
            // list.
            var state = GarroVik.AirSocket.Shares.SocketState;
            GarroVik.AirSocket.Shares.SocketState = GarroVikStateEnum.Terminate;
            if (state == GarroVikStateEnum.Connected)
            {
                closeAirMirror();
                GarroVik.AirSocket.Shares.Logout();
            }

            // TerminateTime is written before AirConfig.Share.Dispose(), which saves it.
            AirConfig.Share.TerminateTime = DateTimeHelper.CurrentUnixMilliseconds;
            AirConfig.Share.Dispose();
            AirFileTransferDB.Shares.Dispose();
            AirMsgDB.Instance.Dispose();
            AirNotifyDB.Instance.Dispose();
            TaskCommit.Shares.Disopse();
            AirLogDB.Shares.SaveDataTable();

            return NSApplicationTerminateReply.Now;
        }

        /// <summary>
        /// Closes each running mirror session and waits for it to finish closing. Each wait step
        /// blocks for 100 ms, since the SpinUntil condition never becomes true. The counter starts
        /// at 1 and the loop breaks once it passes 30, so one device can hold shutdown for about 3
        /// seconds. ToArray takes a copy, so changes to the device list during closing do not
        /// disturb the loop.
        /// </summary>
        private void closeAirMirror()
        {
            try
            {
                var socket = GarroVik.AirSocket.Shares;
                if (socket is not null)
                {
                    foreach (AirDevice device in socket.UserDevices.ToArray())
                    {
                        if (device.AirMirror.IsRunning)
                        {
                            device.AirMirror.Close("AppDelegate.closeAirMirror", true, false, 0);

                            int log0Cnt = 1;
                            while (device.AirMirror.IsClosing)
                            {
                                SpinWait.SpinUntil(() => { return false; }, 100);
                                log0Cnt++;
                                if (log0Cnt > 30)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"closeAirMirror");
            }
        }
        /// <summary>
        /// Runs before DidFinishLaunching. Launch-at-login is set here, when the helper with
        /// GarroVikHelperIdentifier is running, so DidFinishLaunching can keep the main window
        /// hidden.
        /// </summary>
        public override void WillFinishLaunching(NSNotification notification)
        {
            try
            {
                Log.Information("================================== Start ======================================");
                // The folder paths are relative and point into the app bundle's MonoBundle and
                // Resources folders.
                AirHelper.ChmodFolder("../MonoBundle/");
                AirHelper.ChmodFolder("../Resources/");

                Log.Information("MacOS:{2}, Graphics Chipset Model: {0}, BackingScaleFactor: {1}", SeldeVia.Common.GetGraphicsInfo(), NSScreen.MainScreen.BackingScaleFactor, SeldeVia.Common.GetMacOSVersion());


                // The bundle identifier read here is not used by the loop, which compares each
                // running application against the helper identifier instead.
                var id = NSBundle.MainBundle.BundleIdentifier;
                foreach (NSRunningApplication app in NSWorkspace.SharedWorkspace.RunningApplications)
                {
                    if (app.BundleIdentifier.Compare(SeldeVia.Common.GarroVikHelperIdentifier))
                    {
                        AirConfig.Share.IsLaunchAtLogin = true;
                        // Hiding here, before DidFinishLaunching creates the main window, keeps a
                        // login launch from showing the app.
                        NSApplication.SharedApplication.Hide(this);
                        break;
                    }
                }

                // Exceptions are logged so that DidFinishLaunching still runs after a failure
                // here.
                AirSetting.LoadDomains();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"WillFinishLaunching");
            }
        }

        /// <summary>
        /// The order matters. Config is initialized before its values are read. Menu actions are
        /// set before CurrentLanguage retitles the menus. The socket is stored before the
        /// controllers that read it, and the main window controller exists before MWController is
        /// used. An exception anywhere skips the remaining steps, but the finally block still marks
        /// launching as finished.
        /// </summary>
        public override void DidFinishLaunching(NSNotification notification)
        {
            try
            {
                // Deleting old logs and image caches runs on a background thread, so launching
                // does not wait for it.
                ThreadManager.Shares.Start("deletehistory", () =>
                {
                    Log.DeleteHistoryLog();
                    FileHelper.DeletePhotoPrevViewCacheFolder();
                    FileHelper.DeletePhotoThumbnailCacheFolder();
                    FileHelper.DeletePersonImageCacheFolder();
                    FileHelper.DeleteContactImageCacheFolder();
                });
                AirConfig.Share.Initial();
                AirConfig.Share.LastTimeOS = SeldeVia.Common.GetMacOSVersion();
                var version = SeldeVia.Common.GetSoftVersion();
                // When the running version differs from the stored one, the old value becomes
                // LastUpdateVersion, the new one is stored, and the extended resource folder is
                // deleted, so the first launch after any version change starts without it.
                if (!version.Compare(AirConfig.Share.Version))
                {
                    AirConfig.Share.LastUpdateVersion = AirConfig.Share.Version;
                    AirConfig.Share.Version = version;
                    FileHelper.DeleteExtendResourceFolder();
                }

                Log.Information("FinishedLaunching => IsLaunchAtLogin: {0}", AirConfig.Share.IsLaunchAtLogin);

                hideSubMenuItem();

                initControlActions();
                CurrentLanguage = AirConfig.Share.LanguageName;
                // Switch account starts disabled, because no one is signed in yet.
                DisableSwitchAccount = true;
                AirSocket = GarroVik.AirSocket.Shares;
                MenubarController = new MenubarController();
                _mainWindowController = new MainWindowController();
                if (AirConfig.Share.IsLaunchAtLogin)
                {
                    // A login launch keeps the main window invisible, matching the Hide call in
                    // WillFinishLaunching.
                    MWController.MainWindow.IsVisible = false;
                }
                else
                {
                    MWController.MainWindow.MakeKeyAndOrderFront(null);
                }
                // Nobody is signed in at launch: a saved account with auto sign-in set signs in
                // with its token, else the sign-in window asks.
                _mainWindowController.SignIn(AirConfig.Share.UserAccount.IsNotEmpty() && AirConfig.Share.AutoLogin);

                // Registers handleUrlEvent for GetURL Apple events. That handler only logs the
                // event.
                NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this, new Selector("handleUrlEvent:"), AEEventClass.Internet, AEEventID.GetUrl);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"DidFinishLaunching");
            }
            finally
            {
                _DidFinishLaunching = true;
            }
        }

        /// <summary>
        /// The account setting, log folder and verbose log items are always hidden. Switch mode and
        /// upload log appear only when AirHelper.IsDevelop is true. The hidden items keep their
        /// actions and titles.
        /// </summary>
        private void hideSubMenuItem()
        {
            var cmenu = this.mainMenu.ItemAt(_cntAbout).Submenu.ItemArray();
            cmenu[_cntAccountSetting].Hidden = true;
            cmenu[_cntOpenLogFolder].Hidden = true;
            cmenu[_cntSwitchMode].Hidden = !AirHelper.IsDevelop;
            cmenu[_cntUploadLog].Hidden = !AirHelper.IsDevelop;
            cmenu[_cntVerboseLog].Hidden = true;
        }

        [Export("handleUrlEvent:")]
        private void handleUrlEvent(NSObject obj)
        {
            try
            {
                Log.Verbose("handleUrlEvent: " + obj);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"handleUrlEvent");
            }
        }

        /// <summary>
        /// Outlets are filled by the nib through the given names. Every menu index used in this
        /// class is counted within mainMenu's submenus.
        /// </summary>
        [Outlet("mainMenu")]
        private NSMenu? mainMenu { get; set; }

        [Outlet("mnuGarroVik")]
        private NSMenuItem? mnuGarroVik { get; set; }

        [Outlet("mnuChangeAcct")]
        private NSMenuItem? mnuChangeAcct { get; set; }

        [Outlet("mnuShowHelp")]
        private NSMenuItem? mnuShowHelp { get; set; }

        /// <summary>
        /// Disposes each native outlet wrapper that is set and clears the property, so a second
        /// call finds nothing left to release.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (mainMenu != null)
            {
                mainMenu.Dispose();
                mainMenu = null;
            }

            if (mnuGarroVik != null)
            {
                mnuGarroVik.Dispose();
                mnuGarroVik = null;
            }

            if (mnuChangeAcct != null)
            {
                mnuChangeAcct.Dispose();
                mnuChangeAcct = null;
            }
            if (mnuShowHelp != null)
            {
                mnuShowHelp.Dispose();
                mnuShowHelp = null;
            }
        }
    }
}
