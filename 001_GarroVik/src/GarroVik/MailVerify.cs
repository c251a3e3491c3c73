/*
 * Runs an email-verification window whose button flow depends on whether the caller allows
 * skipping. When skipping is allowed, Verify opens the account page and closes the window. When it
 * is not, the first click opens the page and turns the button into a check. Later clicks query the
 * user's account on a worker thread, decrypt the reply and update the user. The window closes once
 * the account shows the mail as verified; otherwise an error appears and the page reopens.
 * showError, hideProgress and closeWindow each re-dispatch themselves to the main thread, so both
 * the worker and the UI can call them.
 */
using System;
using System.Text;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	/// <summary>
	/// Adds nothing to NSWindow beyond the handle and coder constructors that nib loading uses.
	/// </summary>
	[Register ("MailVerify")]
	public class MailVerify : NSWindow
	{
        #region Constructor

        public MailVerify(IntPtr handle) : base(handle)
        {
        }

        [Export ("initWithCoder:")]
		public MailVerify (NSCoder coder) : base (coder)
		{
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
        #endregion
    }

	[Register ("MailVerifyController")]
	public class MailVerifyController : NSWindowController
	{
        #region Constructor

        public MailVerifyController(IntPtr handle) : base(handle)
        {
        }

        [Export ("initWithCoder:")]
		public MailVerifyController (NSCoder coder) : base (coder)
		{
		}

        /// <summary>
        /// Only this constructor sets _allowSkipMailVerify. Nib-created controllers keep it false.
        /// </summary>
        public MailVerifyController(bool allowSkipMailVerify)
            : base("MailVerify")
        {
            _allowSkipMailVerify = allowSkipMailVerify;
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            initControls();
        }

        #region Control Initialize

        private void initControls()
        {
            btnImmediatelyVerify.Title = "MC_ImmediatelyVerify_Text".LocalString();
            // The skippable mode labels Cancel as a "next" action. The default (Return key) button
            // is Verify when skipping is allowed and Cancel otherwise.
            if (_allowSkipMailVerify)
            {
                btnCancel.Title = "AirCloud_setting_guid_next".LocalString();//暂不验证
            }
            else
            {
                btnCancel.Title = "Common_Cancel".LocalString();
            }
            lblPrompt.StringValue = "MC_VerifyMail_Prompt".LocalString();
            btnCancel.Activated += btnCancel_Activated;
            btnImmediatelyVerify.Activated += btnImmediatelyVerify_Activated;
            // Layout runs after the titles are set, because button widths follow their text.
            resetButtonOrigin();
            if (_allowSkipMailVerify)
            {
                btnImmediatelyVerify.Window.DefaultButtonCell = btnImmediatelyVerify.Cell;
            }
            else
            {
                btnCancel.Window.DefaultButtonCell = btnCancel.Cell;
            }
        }

        /// <summary>
        /// Lays out against a fixed content width of 460. Verify's right edge is 30 points in,
        /// Cancel sits directly to its left with a minimum width of 80, and both sit 10 up. For
        /// example, Verify fitting 100 becomes 120 wide at x = 460 − 120 − 30 = 310. A Cancel
        /// fitting 50 would be 70, which is below 80, so it becomes 80 wide at x = 310 − 80 = 230.
        /// </summary>
        private void resetButtonOrigin()
        {
            btnImmediatelyVerify.SizeToFit();
            btnImmediatelyVerify.SetFrameSize(new CGSize(btnImmediatelyVerify.Frame.Width + 20, btnImmediatelyVerify.Frame.Height));
            btnImmediatelyVerify.SetFrameOrigin(new CGPoint(460 - btnImmediatelyVerify.Frame.Width - 30, 10));
            btnCancel.SizeToFit();

            if (btnCancel.Frame.Width + 20 < 80)
            {
                btnCancel.SetFrameSize(new CGSize(80, btnCancel.Frame.Height));
            }
            else
            {
                btnCancel.SetFrameSize(new CGSize(btnCancel.Frame.Width + 20, btnCancel.Frame.Height));
            }

            btnCancel.SetFrameOrigin(new CGPoint(btnImmediatelyVerify.Frame.Left - btnCancel.Frame.Width, 10));
            prgDoing.SetFrameOrigin(new CGPoint(460 - prgDoing.Frame.Width - 12, 19));
        }

        private void btnCancel_Activated(object sender, EventArgs e)
        {
            closeWindow();

            // When skipping is not allowed, cancelling also triggers the account-switch callback.
            if (!_allowSkipMailVerify)
            {
                AirSocket.Shares.OnCallbackForSwitchAccount();
            }
        }

        /// <summary>
        /// The button has two phases, chosen by _doQueryAuthenticated, which starts false.
        /// </summary>
        private void btnImmediatelyVerify_Activated(object sender, EventArgs e)
        {
            if (_doQueryAuthenticated)
            {
                queryAuthenticated();
            }
            else
            {
                doOpenUrl();

                if (_allowSkipMailVerify)
                {
                    closeWindow();
                }
                else
                {
                    // Set only in no-skip mode and never cleared, so every later click runs the
                    // server query.
                    _doQueryAuthenticated = true;
                    btnImmediatelyVerify.Title = "MC_Authenticated_Text".LocalString();
                    // The new title changes the button's width, so both buttons are laid out
                    // again.
                    resetButtonOrigin();
                }
            }
        }

        private void doOpenUrl()
        {
            // The token is read on the worker thread, and no completion callback is passed.
            ThreadManager.Shares.Start("MailVerifyControllert", () =>
            {
                AirHelper.GotoMyAccount(AirSocket.Shares.GetToken());
            }, null);
        }

        private void queryAuthenticated()
        {
            // This runs on the main thread from the click handler, so it touches the controls
            // directly before handing off to the worker.
            prgDoing.Hidden = false;
            prgDoing.StartAnimation(null);
            lblError.Hidden = true;

            ThreadStart doWork = new ThreadStart(() =>
            {
                AirSocket airSocket = AirSocket.Shares;
                JObject jsonObject = new JObject();
                jsonObject.Add("keyword", airSocket.User.AccountId);
                jsonObject.Add("bytype", "account_id");
                // The request names the account by its id. It is serialized without indentation,
                // encrypted with the shared key and placed into the query URL.
                string codeString = AirHelper.GetEncryptString(jsonObject.ToString(Formatting.None), AirCommon.Get_New_Key);
                string url = string.Format(AirSetting.UrlQueryUserInfo, codeString);
                ExecuteResult result = WebHelper.Share.GetString(url);

                if (result.NoError)
                {
                    string document = result.ToString();
                    if (document.IsNotEmpty())
                    {
                        document = AirHelper.GetDecryptString(document, AirCommon.Get_New_Key);
                        if (document.IsNotEmpty())
                        {
                            JsonObject jsonUserInfo = JsonParser.ParseString(document);
                            // The user info is updated only if the reply parses, the socket is
                            // still valid and the code is 1.
                            if (jsonUserInfo != null && !airSocket.Invalid() && jsonUserInfo.GetInt("code") == 1)
                            {
                                JsonObject jsonUserDetail = jsonUserInfo.GetObject("data");
                                airSocket.User.UpdateUserInfo(jsonUserDetail);

                                // The window closes only when the refreshed user reports the mail
                                // as verified.
                                if (airSocket.User.MailVerify)
                                {
                                    closeWindow();
                                }
                            }
                        }
                    }
                }

                // This check also runs after a failed request or a rejected reply. As long as the
                // socket is valid and the mail is still unverified, the error shows and the
                // account page reopens. An invalid socket ends the query silently.
                if (!airSocket.Invalid() && !airSocket.User.MailVerify)
                {
                    showError("MC_Hasyettoverify_Text".LocalString());
                    doOpenUrl();
                }
            });

            // hideProgress is the callback handed to ThreadManager, and it moves itself to the
            // main thread if needed.
            ThreadManager.Shares.Start("queryAuthenticated", doWork, hideProgress);
        }

        private void showError(string error)
        {
            // A call from a worker re-queues itself on the main thread and returns. The
            // main-thread pass then sets the label.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showError(error);
                });
                return;
            }

            lblError.StringValue = error;
            lblError.Hidden = false;
        }

        private void hideProgress()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(hideProgress);
                return;
            }

            prgDoing.Hidden = true;
            prgDoing.StopAnimation(null);
        }

        /// <summary>
        /// Can be called from the worker thread, so it re-dispatches to the main thread before
        /// closing the window and ending its sheet.
        /// </summary>
        private void closeWindow()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(closeWindow);
                return;
            }
            Close();
            AppDelegate.Share.EndSheet(btnImmediatelyVerify.Window);
        }
        #endregion

        #region Variable

        /// <summary>
        /// Fixed at construction. It decides the Cancel title, the default button, Verify's
        /// first-click behavior, and whether Cancel calls the account-switch callback.
        /// </summary>
        private bool _allowSkipMailVerify;
        /// <summary>
        /// Flips Verify from opening the page to querying the server.
        /// </summary>
        private bool _doQueryAuthenticated;

        #endregion

        //strongly typed window accessor
        public new MailVerify Window
        {
            get { return (MailVerify)base.Window; }
        }

        #region Outlets

        [Outlet]
        private NSButton btnCancel { get; set; }

        [Outlet]
        private NSButton btnImmediatelyVerify { get; set; }

        [Outlet]
        private NSTextField lblError { get; set; }

        [Outlet]
        private NSTextField lblPrompt { get; set; }

        [Outlet]
        private NSProgressIndicator prgDoing { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and nulls it, so repeated calls are harmless.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (btnCancel != null)
            {
                btnCancel.Dispose();
                btnCancel = null;
            }

            if (btnImmediatelyVerify != null)
            {
                btnImmediatelyVerify.Dispose();
                btnImmediatelyVerify = null;
            }

            if (lblPrompt != null)
            {
                lblPrompt.Dispose();
                lblPrompt = null;
            }

            if (prgDoing != null)
            {
                prgDoing.Dispose();
                prgDoing = null;
            }

            if (lblError != null)
            {
                lblError.Dispose();
                lblError = null;
            }
        }

        #endregion
    }
}
