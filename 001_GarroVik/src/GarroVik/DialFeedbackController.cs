/*
 * A dialog that sends free-text feedback about one AirDevice. AwakeFromNib sets it up in a fixed
 * order: localized texts and frames, then the image, then button handlers, then window chrome and
 * focus. The Ok button has two states held in its tbButton.ActionCode. At 0 it checks the text,
 * locks the buttons and runs submit on a worker thread. submitOk or submitFail then return to the
 * main thread to update the window, and submitOk sets ActionCode to 1 so the next press only
 * closes. submit encrypts a JSON body, posts it, and counts as success only when the response's
 * "code" is 1.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using Newtonsoft.Json.Linq;
using SeldeVia;
using Serilog;

namespace GarroVik
{
	public partial class DialFeedbackController : NSWindowController
	{
        /// <summary>
        /// Set only by the AirDevice constructor; submit reads its DeviceID.
        /// </summary>
        private AirDevice _device;

		public DialFeedbackController(IntPtr handle) : base (handle)
		{
            
		}

		[Export("initWithCoder:")]
		public DialFeedbackController(NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// Loads the "DialFeedback" nib and keeps the device for the later submit.
		/// </summary>
		public DialFeedbackController (AirDevice device) : base ("DialFeedback")
		{
            _device = device;
		}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Texts are assigned before any frame is computed, because initControlTitles sizes the
            // buttons from their localized titles. initControls runs last and ends by focusing the
            // text view.
            using (new NSAutoreleasePool())
            {
                initControlTitles();
                initControlImages();
                initControlActions();
                initControls();
            }
        }

        /// <summary>
        /// Only positions the window with ToCenter against the main controller's window; MC may be
        /// null, in which case null is passed.
        /// </summary>
        public override void ShowWindow(NSObject sender)
        {
            this.ToCenter(AppDelegate.Share.MC?.Window);
        }

        /// <summary>
        /// Hides the base property with a typed cast, which throws InvalidCastException if the
        /// nib's window is not a DialFeedback.
        /// </summary>
        public new DialFeedback Window
        {
            get
            {
                return (DialFeedback)base.Window;
            }
        }

        private void initControls()
        {

            this.Window.SetTitleView(viewMain, true);
            // AppKit frees the window when it closes, so the controller's window should not be
            // reused after closeWindow.
            this.Window.ReleasedWhenClosed = true;
            this.Window.HideStandardButtons();
            this.Window.MovableByWindowBackground = true;

            viewMain.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
            viewSumbitOk.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;

            var viewWhite = viewContent.ToObject<WhiteView>();
            viewWhite.DrawOuterBorder = true;
            viewWhite.CornerRadius = (float)2.0;

            txtContent.UsesFontPanel = false;
            txtContent.Font = ThemeFont.SystemFontOfSize(13);
            txtContent.TextColor = ThemeColor.BlackTextColor;

            // Any edit hides a shown status message, so an old error does not stay next to changed
            // text.
            txtContent.ToObject<tbPlaceHolderTextView>().DidTextChange+=(sender, e)=> {
                if (!this.lblStatus.Hidden)
                    this.lblStatus.Hidden = true;
            };

            Window.MakeFirstResponder(txtContent);

        }

        private void initControlImages()
        {
            this.imgSumbitOk.Image = NSImage_Extension.LocalImage("ic_dial_feedbacksuccess.png");

        }

        private void initControlTitles()
        {

            txtContent.ToObject<tbPlaceHolderTextView>().PlaceholderString = "Common_dialpad_feedback_content2".LocalString();

            this.lblSumbitOk.StringValue = "Common_dialpad_feedback_success".LocalString();
            this.lblSumbitOk.TextColor = ThemeColor.BlackTextColor;

            this.lblTitle.StringValue = "MCController_Feedback_Tip".LocalString();

            this.lblDescription.StringValue = "Common_dialpad_feedback_content1".LocalString();
            this.lblDescription.TextColor = ThemeColor.BlackTextColor;
            // Measures the description's height; the 440 matches the frame width set just below.
            var lblDescribeHeight = this.lblDescription.TextBounds((nfloat)100, 440).Height;

            var winRect = this.viewMain.Frame;
            nfloat btnWidth = 0;
            // Adds 17 points of padding to the measured height. The frame's top sits 10 points
            // under the title's bottom edge: title Y 300 and text height 34 give height 51 and Y
            // 300 - 51 - 10 = 239.
            nfloat lblDescribeGap = lblDescribeHeight + 17;
            this.lblDescription.Frame = new CGRect((nfloat)20.0, this.lblTitle.Frame.Y - lblDescribeGap - 10, (nfloat)440.0, lblDescribeGap);

            this.btnOk.Title = "Common_submit".LocalString();
            this.btnCancel.Title = "Common_Cancel".LocalString();
            this.btnOk.ToObject<tbButton>().SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.DarkGray,
                   true, ResourcesHelper.GetImage("Button_Normal_Green.png"),
                   ResourcesHelper.GetImage("Button_Normal_Green.png"),
                   ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            this.btnCancel.ToObject<tbButton>().SetStyle(true, "3,3,3,3", ThemeColor.BlackTextColor, ThemeColor.DarkGray,
                true, ResourcesHelper.GetImage("Button_Normal_White.png"),
                 ResourcesHelper.GetImage("Button_Normal_White.png"),
                 ResourcesHelper.GetImage("Button_Normal_Gray.png"));

            this.btnOk.SizeToFit();

            // A title wider than 80 gets 16 points of padding and a narrower one gets the 80-point
            // minimum: 95 gives 111, 60 gives 80.
            if (btnOk.AttributedTitle.Size.Width > 80)
            {
                btnWidth = btnOk.AttributedTitle.Size.Width + 16;
            }
            else if (btnOk.AttributedTitle.Size.Width < 80)
            {
                btnWidth = 80;
            }

            // Right-aligns Ok 20 points from the view's right edge, 14 up from the bottom, 28
            // high.
            btnOk.Frame = new CGRect(winRect.Width - btnWidth - 20, 14, btnWidth, 28).ToInt();
            this.btnOk.ToObject<tbButton>().Refresh();


            this.btnCancel.SizeToFit();

            if (btnCancel.AttributedTitle.Size.Width > 80)
            {
                btnWidth = btnCancel.AttributedTitle.Size.Width + 16;
            }
            else if (btnCancel.AttributedTitle.Size.Width < 80)
            {
                btnWidth = 80;
            }

            // Places Cancel 14 points left of Ok on the same row.
            btnCancel.Frame = new CGRect((btnOk.Frame.Left - btnWidth) - 14, 14, btnWidth, 28).ToInt();
            this.btnCancel.ToObject<tbButton>().Refresh();

            // Reuses lblDescribeGap as the content box height: the space from the description's
            // bottom down to 12 points above the button row. With description Y 239 and Ok
            // spanning 14 to 42, the box starts at 54 and is 239 - 42 - 12 = 185 high.
            lblDescribeGap = lblDescription.Frame.Y - btnOk.Frame.Top - btnOk.Frame.Height - 12;
            viewContent.Frame = new CGRect((nfloat)20.0, btnOk.Frame.Top + btnOk.Frame.Height + 12, winRect.Width - 40.0, lblDescribeGap);

            nfloat btnOffy = (btnCancel.Frame.Height - prgSubmit.Frame.Height) / 2;
            // Centers the spinner vertically on Cancel and puts it 20 points to its left.
            this.prgSubmit.Frame = new CGRect(this.btnCancel.Frame.Left - this.prgSubmit.Frame.Width - 20, this.btnCancel.Frame.Y + btnOffy, this.prgSubmit.Frame.Width, this.prgSubmit.Frame.Height).ToInt();
        }

        /// <summary>
        /// Lays the status label across the row left of Cancel, from x 20 to 20 points short of
        /// Cancel. If the measured text is wider than that, the height doubles so it can take a
        /// second line. It is then centered on Cancel: a 17-high label that is too wide becomes 34
        /// high and is offset (28 - 34) / 2 = -3.
        /// </summary>
        private void setlblStatus(string status, NSColor textColor)
        {
            lblStatus.LineBreakMode = NSLineBreakMode.Clipping;
            lblStatus.StringValue = status;
            lblStatus.SizeToFit();

            nfloat x = (this.btnCancel.Frame.Height - this.lblStatus.Frame.Height) / 2;

            nfloat width = this.btnCancel.Frame.Left - 20;
            nfloat height = this.lblStatus.Frame.Height;

            if (lblStatus.Frame.Width > width)
            {
                height *= 2;
            }

            x = (this.btnCancel.Frame.Height - height) / 2;

            lblStatus.Frame = new CGRect(20, this.btnCancel.Frame.Y + x, width, height).ToInt();

            lblStatus.TextColor = textColor;
            lblStatus.Hidden = false;
        }

        private void initControlActions()
        {
            this.btnOk.Activated += btnOk_Activated;
            this.btnCancel.Activated += btnCancel_Activated;
            this.btnClose.Activated += btnClose_Activated;
        }

        private void btnClose_Activated(object sender, EventArgs e)
        {
            closeWindow();
        }

        private void btnCancel_Activated(object sender, EventArgs e)
        {
            closeWindow();
        }

        private void btnOk_Activated(object sender, EventArgs e)
        {
            // ActionCode 0 means submit mode; submitOk switches it to 1, after which the button
            // just closes.
            if (btnOk.ToObject<tbButton>().ActionCode == 0)
            {
                string content = txtContent.Value;
                // Text under 10 characters is rejected here with an error and nothing is sent.
                if (content.Length < 10)
                {
                    setlblStatus("Common_dialpad_feedback_error1".LocalString(), ThemeColor.Red);
                    return;
                }

                prgSubmit.StartAnimation(null);
                this.prgSubmit.Hidden = false;
                this.lblStatus.Hidden = true;

                // All three buttons stay disabled while the worker thread runs, so the window
                // can't be closed and the text can't be sent twice; submitOk or submitFail enable
                // them again.
                btnOk.Enabled = false;
                btnCancel.Enabled = false;
                btnClose.Enabled = false;

                // The blocking post runs off the main thread, so both result handlers run on this
                // worker and must hop back to the main thread themselves.
                ThreadManager.Shares.Start("submitThread", () =>
                {
                    if (submit(content))
                    {
                        submitOk();
                    }
                    else
                    {
                        submitFail();
                    }
                });
            }
            else
            {
                closeWindow();
            }
        }

        /// <summary>
        /// Runs again on the main thread if called elsewhere. Cancel stays hidden and disabled, Ok
        /// becomes a close button, and the editor box is swapped for the success view.
        /// </summary>
        private void submitOk()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(submitOk);
                return;
            }
            this.btnCancel.Enabled = false;
            this.btnOk.Enabled = true;
            this.btnClose.Enabled = true;

            this.btnCancel.Hidden = true;
            this.prgSubmit.Hidden = true;
            this.prgSubmit.StopAnimation(null);
            this.lblStatus.Hidden = true;

            btnOk.ToObject<tbButton>().ActionCode = 1;
            btnOk.Title = "Common_Close".LocalString();

            viewContent.RemoveFromSuperview();
            viewMain.AddSubview(viewSumbitOk);

            // The success view spans viewMain's full width and everything above the button row
            // plus its 12-point gap.
            viewSumbitOk.Frame = new CGRect(0, btnOk.Frame.Top + btnOk.Frame.Height + 12, viewMain.Frame.Width, viewMain.Frame.Height - btnOk.Frame.Top - btnOk.Frame.Height - 12);
        }

        /// <summary>
        /// Re-enables every button so the user can retry with the same text or cancel, then shows
        /// the failure message in the status row.
        /// </summary>
        private void submitFail()
        {

            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(submitFail);
                return;
            }

            this.btnCancel.Enabled = true;
            this.btnOk.Enabled = true;
            this.btnClose.Enabled = true;

            this.prgSubmit.Hidden = true;
            this.prgSubmit.StopAnimation(null);
            setlblStatus("Common_dialpad_feedback_error2".LocalString(), ThemeColor.Warn);

        }

        /// <summary>
        /// Hops to the main thread, then ends the sheet before closing, because the window is
        /// released once it closes.
        /// </summary>
        private void closeWindow()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(closeWindow);
                return;
            }
            AppDelegate.Share.EndSheet(Window);
            Window.Close();
        }

        /// <summary>
        /// Gathers account, language, device and app details into a JObject, encrypts its compact
        /// JSON and posts it. It returns false on a transport error, an unparsable response, or any
        /// code other than 1.
        /// </summary>
        private bool submit(string content)
        {
            string type = "4"; //反馈 feedback;
            string txt = content;
            string mail = AirSocket.Shares?.User.Account;
            string ui_lang = AirConfig.Share.CurrentUILanguage;
            String deviceID = this._device.DeviceID;

            JObject ob = new JObject();

            String uniqueID = AirSocket.Shares.UniqueID;

            // When Invalid() is true the unique ID stands in for account_id; otherwise the user's
            // AccountId is used. unique_id is sent in both cases.
            if (AirSocket.Shares.Invalid())
            {
                ob.Add("account_id", uniqueID);
            }
            else
            {
                ob.Add("account_id", AirSocket.Shares.User.AccountId);
            }

            ob.Add("os_type", "mac");
            ob.Add("app_version", Common.GetSoftVersion());
            ob.Add("channel", Common.GetChannelID());
            ob.Add("unique_id", uniqueID);
            ob.Add("device_type", AirHelper.Device_Type);
            ob.Add("is_upload_log", 0);
            ob.Add("ui_lang", ui_lang);
            ob.Add("email", mail);
            ob.Add("content", txt);
            ob.Add("feedback_type", type);
            // The locale identifier is lowercased, so "en_US" is sent as "en_us".
            ob.Add("lang", NSLocale.CurrentLocale.LocaleIdentifier.ToLower());
            // The posted body is the encrypted bytes of the single-line JSON string, not the JSON
            // itself.
            byte[] data = AirHelper.GetEncryptArrayForParamQ(ob.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

            var result = WebHelper.Share.PostData(AirSetting.UrlPCFeedback, data, 20, 1, true, false);

            if (result.NoError)
            {
                JsonObject jsonObject = JsonParser.ParseString(result.ToString());
                if (jsonObject != null)
                {
                    return (jsonObject.GetInt("code") == 1);
                }
            }

            return false;
        }
    }
}
