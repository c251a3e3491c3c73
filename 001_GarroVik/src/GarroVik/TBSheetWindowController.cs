/*
 * Runs a sheet window that shows one of two panels, chosen by _mode: a remote-transfer consent
 * prompt with a privacy-policy link and a remember-choice checkbox, or a form for adding a friend
 * by email. AwakeFromNib fills titles, the icon and the button handlers, then initControls sizes
 * the window to the chosen panel and adds it. Button results leave through ClickActivated as a
 * button, a code of 0 for cancel or No and 1 for confirm or Yes, and an optional payload. The
 * add-friend request runs on a worker thread and its result is applied back on the main thread.
 */
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Threading;

namespace GarroVik
{
    public partial class TBSheetWindow : tbNSWindow
    {
        #region Constructors

        public TBSheetWindow()
        {
            Initialize();
        }
        // Called when created from unmanaged code
        public TBSheetWindow(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public TBSheetWindow(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }
        // Shared initialization code
        void Initialize()
        {
        }
        #endregion
    }

    public partial class TBSheetWindowController : NSWindowController
    {
        #region Event

        /// <summary>
        /// For the consent panel the button passed is chk_Remember in both cases, so the caller
        /// reads its State to learn whether to remember the choice; for a successful add-friend the
        /// third argument is the friend that AddFriend returned.
        /// </summary>
        public Action<NSButton, int, object> ClickActivated;

        #endregion

        #region Val

        private int _mode = 0; // 0 : Offline; 1 : AddFriend

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public TBSheetWindowController(IntPtr handle):base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public TBSheetWindowController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
        // Call to load from the XIB/NIB file
        public TBSheetWindowController() : base ("TBSheetWindow")
        {
            Initialize ();
        }
        /// <summary>
        /// this() names the "TBSheetWindow" nib; NSWindowController loads its nib when the window
        /// is first requested, so _mode is already set when AwakeFromNib runs initControls.
        /// </summary>
        public TBSheetWindowController(int mode ,Action<NSButton, int, object> action)
            :this()
        {
            ClickActivated = action;
            _mode = mode;
        }

        // Shared initialization code
        void Initialize ()
        {
            
        }
        #endregion

        //strongly typed window accessor
        public new TBSheetWindow Window 
        {
            get {
                return (TBSheetWindow)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initControlTitles();
            initControlsImage();
            initControlsAction();
            initControls();
        }

        #region Init

        private void initControlTitles() 
        {
            try
            {
                // The checkbox starts unchecked every time the sheet loads.
                chk_Remember.State = NSCellStateValue.Off;
                chk_Remember.Title = ResourcesHelper.GetString("Note_RememberChoice_Button");
                chk_Remember.SizeToFit();

                btn_Confirm.Title = ResourcesHelper.GetString("Note_Yes_Button");
                btn_Cancel.Title = ResourcesHelper.GetString("Note_No_Button");
                lblTitle.StringValue = ResourcesHelper.GetString("Note_RemoteTransfer");

                // 隐私政策
                String content = ResourcesHelper.GetString("Note_RemoteTransfer_Agree");
                // The shown text has the link markers stripped, while content keeps them so the
                // link's position can be found below.
                String newContent = content.Replace("<Link>", "").Replace("</Link>", "").Replace("<link>", "").Replace("</link>", "");
                txtContent.Value = newContent;
                txtContent.Font = ThemeFont.SystemFontRegular;

                int startIndex = 0;
                int endIndex = -1;
                int location = 0;
                String link = "";
                NSRange range = new NSRange(0, 0);
                NSUrl url = null;
                startIndex = content.IndexOf("<Link>", startIndex, StringComparison.OrdinalIgnoreCase);
                // When "<Link>" is missing, startIndex is -1: the search starts at 0, and the test
                // below leaves the text without a link.
                endIndex = content.IndexOf("</Link>", Math.Max(startIndex, 0), StringComparison.OrdinalIgnoreCase);
                // Worked example: "Read <Link>Privacy</Link> now" gives startIndex 5, moved past
                // the tag to 11, and endIndex 18, so link is "Privacy"; in the stripped text "Read
                // Privacy now" it sits at 5, giving the range (5, 7). Only the first tagged span
                // becomes a link.
                if (startIndex >= 0 && endIndex >= 0)
                {
                    startIndex += "<Link>".Length;
                    link = content.Substring(startIndex, endIndex - startIndex);

                    if (!string.IsNullOrEmpty(link))
                    {
                        // The URL is AirSetting.UrlPrivacyPolicy with the filtered language name
                        // formatted in, extended by AppendBasicInfoToUrl and passed through
                        // CheckDomain before it is attached to the text range.
                        string strUrl = string.Format(AirSetting.UrlPrivacyPolicy, AirConfig.Share.FilterLanguageName);
                        location = newContent.IndexOf(link);
                        range = new NSRange(location, link.Length);
                        strUrl = WebHelper.Share.AppendBasicInfoToUrl(strUrl, addJtoken: true, addBasicUrl: true);
                        url = new NSUrl(strUrl.CheckDomain());
                        txtContent.TextStorage.AddAttribute(NSAttributedString.LinkAttributeName, url, range);
                    }
                }

                lbl_AddFriend_Fail.StringValue = string.Empty;
                lbl_AddFriend_Account.StringValue = ResourcesHelper.GetString("Transfer_Friend_Add_Title");
                btn_AddFriend_Cancel.Title = ResourcesHelper.GetString("Common_Cancel");
                btn_AddFriend_Confirm.Title = ResourcesHelper.GetString("Common_OK");
                lbl_AddFriend_Account.SizeToFit();
            }
            catch (Exception ex) { Log.Warning(ex, "initControlTitles"); }
        }

        private void initControlsImage() 
        {
            img_AddFriend_Icon.Image = ResourcesHelper.GetImage("add_friend.png");
        }

        private void initControlsAction() 
        {
            try
            {
                // Both consent buttons pass chk_Remember rather than the clicked button; only the
                // code tells them apart.
                btn_Cancel.Activated += (sender, e) =>
                {
                    OnClickActivated(chk_Remember, 0, null);
                };
                btn_Confirm.Activated += (sender, e) =>
                {
                    OnClickActivated(chk_Remember, 1, null);
                };

                btn_AddFriend_Cancel.Activated += (sender, e) =>
                {
                    OnClickActivated(btn_AddFriend_Cancel, 0, null);
                };
                btn_AddFriend_Confirm.Activated += (sender, e) =>
                {
                    // Empty input does nothing. Otherwise the email must be valid and must not
                    // match the signed-in account, and each failure is shown in lbl_AddFriend_Fail
                    // while the sheet stays open.
                    string strMail = txt_AddFriend_Account.StringValue.Trim();
                    if (!strMail.IsEmpty())
                    {
                        if (!tbCommon.MailIsValid(strMail))
                        {
                            lbl_AddFriend_Fail.StringValue = ResourcesHelper.GetString("Main_InvalidEmail");
                            return;
                        }
                        if (strMail.Compare(AirSocket.Shares.User.Account))
                        {
                            lbl_AddFriend_Fail.StringValue = ResourcesHelper.GetString("Transfer_Friend_AddSelf");
                            return;
                        }
                        lbl_AddFriend_Fail.StringValue = string.Empty;
                        // The input and both buttons are disabled and the spinner shown while the
                        // request is out, so the form cannot be submitted a second time meanwhile.
                        txt_AddFriend_Account.Enabled = false;
                        btn_AddFriend_Cancel.Enabled = false;
                        btn_AddFriend_Confirm.Enabled = false;
                        progress.Hidden = false;
                        progress.StartAnimation(this);

                        ThreadStart ts = new ThreadStart(() => {
                            try
                            {
                                var friend = AirSocket.Shares.AddFriend(string.Empty, strMail);
                                if (friend != null)
                                {
                                    // AppKit controls may be touched only on the main thread, so
                                    // the result is applied there, and the form is re-enabled
                                    // before any outcome is handled.
                                    BeginInvokeOnMainThread(() => {
                                        txt_AddFriend_Account.Enabled = true;
                                        btn_AddFriend_Cancel.Enabled = true;
                                        btn_AddFriend_Confirm.Enabled = true;
                                        progress.Hidden = true;
                                        progress.StopAnimation(this);

                                        // A valid friend ends the flow with code 1 and the friend
                                        // as payload; an existing friend and any other failure
                                        // each show a message and leave the form open for another
                                        // try.
                                        if (friend.IsValid) { OnClickActivated(btn_AddFriend_Confirm, 1, friend); return; }
                                        if (friend.ErrorCode == AirFriendErrCode.Exists)
                                        {
                                            lbl_AddFriend_Fail.StringValue = ResourcesHelper.GetString("Transfer_Friend_Exists");
                                            return;
                                        }
                                        lbl_AddFriend_Fail.StringValue = ResourcesHelper.GetString("Transfer_Friend_Add_Fail");
                                    });
                                }
                            }
                            catch (Exception ex) { Log.Warning(ex, "TBSheetWindowController.initControlsAction.btn_AddFriend_Confirm"); }
                        });
                        ThreadManager.Shares.Start("TBSheet.initControllerAction", ts);
                    }
                };
            }
            catch (Exception ex) { Log.Warning(ex, "TBSheetWindowController.initControlsAction"); }
        }

        private void initControls() 
        {
            CGRect rect = CGRect.Empty;
            // Only modes 0 and 1 are handled, and any other value adds no panel. The window frame
            // is taken from the panel's frame with 22 added to its height, then the panel is added
            // and its confirm button made the default button, which answers the Return key.
            switch (_mode)
            {
                case 0:
                    rect = viewOffline.Frame;
                    rect.Height += 22;
                    Window.SetFrame(rect, true);
                    Window.ContentView.AddSubview(viewOffline);
                    Window.DefaultButtonCell = btn_Confirm.Cell;
                    break;
                case 1:
                    rect = viewAddFriend.Frame;
                    rect.Height += 22;
                    Window.SetFrame(rect, true);
                    Window.ContentView.AddSubview(viewAddFriend);
                    Window.DefaultButtonCell = btn_AddFriend_Confirm.Cell;
                    // The spinner stays hidden until a request starts.
                    progress.Hidden = true;
                    break;
            }
        }

        #endregion

        #region Override Event

        /// <summary>
        /// With no handler attached, clicks are dropped.
        /// </summary>
        private void OnClickActivated(NSButton btn, int code, object obj) 
        {
            if (ClickActivated != null) { ClickActivated(btn, code, obj); }
        }

        #endregion

    }
}
