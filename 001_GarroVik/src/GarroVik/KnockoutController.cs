/*
 * Shows a notice window after the user's session has ended, with one message chosen by a
 * KnockoutTypeEnum (kicked out, unbound, account deleted, password changed, token refresh failed,
 * account violation). AwakeFromNib runs the setup steps in sequence. The title step picks the
 * localized message, turns keyed text nodes into clickable links and right-aligns the buttons for
 * the chosen type. Pressing a button either exits the app or records a CloseWindowMode value and
 * closes the window, so the caller can read that value once the window is gone.
 */
using Foundation;
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    public partial class KnockoutController : NSWindowController
    {
        /// <summary>
        /// Only the type-taking constructor overwrites this, so a controller built from a handle or
        /// a coder keeps KickOut.
        /// </summary>
        KnockoutTypeEnum _showType = KnockoutTypeEnum.KickOut;

        #region Constructors

        // Called when created from unmanaged code
        public KnockoutController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public KnockoutController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// The nib is loaded when Window is first used, so the type is already stored when
        /// AwakeFromNib builds the text and layout from it.
        /// </summary>
        public KnockoutController(KnockoutTypeEnum type) : base("Knockout")
        {
            _showType = type;
            Initialize();
        }

        /// <summary>
        /// 窗口通过 btn 正常关闭后的行为，0 -- 不操作，1 -- 退出登录，2 -- 重新登录
        /// </summary>
        /// <value>The close window mode.</value>
        public int CloseWindowMode { get; set; }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        //strongly typed window accessor
        public new Knockout Window
        {
            get
            {
                // A plain cast, so it throws if the nib's window is not a Knockout.
                return (Knockout)base.Window;
            }
        }

        #region ControlHelper

        void initControls()
        {
            // Status level keeps the notice above ordinary app windows.
            Window.Level = NSWindowLevel.Status;
            // Return and Enter trigger btnCancel rather than the button that gets first responder
            // below.
            Window.DefaultButtonCell = btnCancel.Cell;

            txtContent.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
            // The text view and its scroll view take the window colour so the message looks like
            // part of the window.
            txtContent.BackgroundColor = Window.BackgroundColor;
            scrviewContent.BackgroundColor = Window.BackgroundColor;

            btnReLogin.BecomeFirstResponder();
        }

        void initControlImages()
        {
        }

        void initControlTitles()
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    lblTitle.StringValue = ResourcesHelper.GetString("KickOut_Title");

                    btnCancel.Title = ResourcesHelper.GetString("KickOut_OK_Button");
                    btnReLogin.Title = ResourcesHelper.GetString("KickOut_Signin_Button");

                    // The default paragraph style is shared, so a mutable copy is edited. Setting
                    // min and max to the same value fixes every line at 20 points.
                    var style = (NSMutableParagraphStyle)NSParagraphStyle.DefaultParagraphStyle.MutableCopy();
                    style.LineSpacing = (nfloat)0.0f;
                    style.MinimumLineHeight = 20.0f;
                    style.MaximumLineHeight = 20.0f;
                    txtContent.DefaultParagraphStyle = style;

                    var strTip = string.Empty;
                    List<AttributeNode> lstNodes = null;
                    switch (_showType)
                    {
                        case KnockoutTypeEnum.UnBind:
                            // The current time is inserted as 24-hour "HH:mm", e.g. "14:05", into
                            // the localized template.
                            strTip = string.Format(ResourcesHelper.GetString("KickOut_Unbind"), DateTime.Now.ToString("HH:mm"));
                            break;
                        case KnockoutTypeEnum.DeleteAccount:
                            strTip = LocalizationExtensions.LocalString("Common_account_delete_tips");
                            break;
                        case KnockoutTypeEnum.ChangedPwd:
                            strTip = string.Format(ResourcesHelper.GetString("KickOut_PasswordChanged"), DateTime.Now.ToString("HH:mm"));
                            break;
                        case KnockoutTypeEnum.RefreshTokenFail:
                            strTip = ResourcesHelper.GetString("Main_Signin_Expire");
                            break;
                        case KnockoutTypeEnum.ViolationsAccount:
                            strTip = ResourcesHelper.GetString("KnockOut_ViolationsAccount");
                            break;
                        // KickOut and any other value show the same expiry text as
                        // RefreshTokenFail.
                        default:
                            strTip = ResourcesHelper.GetString("Main_Signin_Expire");
                            break;
                    }
                    txtContent.Font = ThemeFont.SystemFontRegular;
                    // The message is split into nodes. The node values joined together form the
                    // displayed text, and each node's Location indexes into that text.
                    lstNodes = strTip.ToLinkNodes();
                    // Link attributes from earlier text are removed over the whole current length
                    // before the new value is set.
                    if (txtContent.Value.Length > 0)
                    {
                        txtContent.TextStorage.RemoveAttribute(NSStringAttributeKey.Link, new NSRange(0, txtContent.Value.Length));
                    }
                    var fast_txtContent = txtContent.ToObject<tbTextView>();
                    fast_txtContent.AllowsAutoResize = true;
                    fast_txtContent.AllowsDrawInsertionPoint = false;
                    fast_txtContent.Value = lstNodes.ToJoin();;

                    Log.Information("KnockoutController->{0}", lstNodes.ToJoin());

                    NSUrl url = null;
                    NSRange r = new NSRange(0, 0);

                    string u = "";
                    var lname = AirConfig.Share.FilterLanguageName;
                    var uParam = WebHelper.Share.GetBasicInfoOfUrl();
                    foreach (var n in lstNodes)
                    {
                        // Only nodes with a key get a link. The key is matched case-insensitively
                        // to pick a web page template.
                        if (n.Key.IsNotEmpty())
                        {
                            switch (n.Key.ToLower())
                            {
                                case "changepassword":
                                    // The template is filled with the filtered language name and
                                    // the basic-info URL parameters from WebHelper.
                                    u = string.Format(AirSetting.UrlChangePassword, lname, uParam);
                                    break;
                                case "clickhere":
                                    u = string.Format(AirSetting.UrlLoginRecord, lname, uParam);
                                    break;
                                default:
                                    break;
                            }
                            url = new NSUrl(u.CheckDomain());
                            // The link covers exactly the node's own characters, starting at its
                            // Location in the joined text.
                            r = new NSRange(n.Location, n.Value.Length);
                            txtContent.TextStorage.AddAttribute(NSStringAttributeKey.Link, url, r);
                        }
                    }

                    // x is the right edge for the buttons, 6 points inside the window. For a
                    // 400-point window, x = 394, and a button widened to 100 gets origin 294.
                    nfloat x = Window.Frame.Width - 6.0f;
                    // After a password change only the re-login button is shown, right-aligned at
                    // x.
                    if (_showType == KnockoutTypeEnum.ChangedPwd)
                    {
                        btnCancel.Hidden = true;

                        btnReLogin.SizeToFit();
                        // Buttons are at least 100 points wide even when their title would fit in
                        // less.
                        if (btnReLogin.Frame.Width < 100.0f)
                        {
                            btnReLogin.SetFrameSize(new CGSize(100.0f, btnReLogin.Frame.Size.Height).ToInt());
                        }
                        btnReLogin.SetFrameOrigin(new CGPoint(x - btnReLogin.Frame.Width, btnReLogin.Frame.Y).ToInt());
                    }
                    else
                    {
                        btnCancel.SizeToFit();
                        if (btnCancel.Frame.Width < 100.0f)
                        {
                            btnCancel.SetFrameSize(new CGSize(100.0f, btnCancel.Frame.Size.Height).ToInt());
                        }
                        btnCancel.SetFrameOrigin(new CGPoint(x - btnCancel.Frame.Width, btnCancel.Frame.Y).ToInt());

                        btnReLogin.SizeToFit();
                        if (btnReLogin.Frame.Width < 100.0f)
                        {
                            btnReLogin.SetFrameSize(new CGSize(100.0f, btnReLogin.Frame.Size.Height).ToInt());
                        }
                        // Re-login sits directly left of Cancel with no gap. If Cancel's left is
                        // 294 and Re-login is 120 wide, it starts at 174.
                        x = btnCancel.Frame.Left - btnReLogin.Frame.Width;
                        btnReLogin.SetFrameOrigin(new CGPoint(x, btnReLogin.Frame.Y).ToInt());
                    }

                    // For an account violation only Cancel stays visible. The layout above is
                    // still computed for both buttons.
                    btnReLogin.Hidden = _showType == KnockoutTypeEnum.ViolationsAccount;
                }
            }
            catch (Exception ex)
            {
                // A failure part way through leaves whatever was already set up and only logs a
                // warning.
                Log.Warning(ex, "KnockoutController.initControlTitles");
            }
        }

        void initControlActions()
        {
            // Removing before adding keeps a single subscription if this runs more than once.
            btnCancel.Activated -= btnCancel_Activated;
            btnCancel.Activated += btnCancel_Activated;

            btnReLogin.Activated -= btnReLogin_Activated;
            btnReLogin.Activated += btnReLogin_Activated;
        }
        void btnCancel_Activated(object sender, EventArgs e)
        {
            // For a password change this records 1 and closes. Every other type exits the app at
            // once without setting CloseWindowMode.
            if (_showType == KnockoutTypeEnum.ChangedPwd)
            {
                CloseWindowMode = 1;
                closeWindow();
                return;
            }
            else
            {
                AppDelegate.Share.ExitApp();
                return;
            }

        }

        void btnReLogin_Activated(object sender, EventArgs e)
        {
            // Only KickOut records 2. Every other type records 1.
            if (_showType == KnockoutTypeEnum.KickOut)
            {
                CloseWindowMode = 2;
            }
            else
            {
                CloseWindowMode = 1;
            }

            closeWindow();
        }

        #endregion

        #region Button Actions

        #endregion

        void closeWindow()
        {
            // The native window is freed on close, so it should not be reused afterwards.
            Window.ReleasedWhenClosed = true;
            Close();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            using (new NSAutoreleasePool())
            {
                initControls();
                initControlTitles();
                initControlActions();
                initControlImages();
            }
        }
    }
}
