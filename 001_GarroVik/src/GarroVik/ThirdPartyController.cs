/*
 * Loads a given URL in an embedded WebView and keeps the URL of the first client-side redirect in
 * ReturnValue, then closes the window. A prompt view with an icon, a label and a Retry button
 * covers the web view while loading and after a failure. _enuLoadState moves between Loading,
 * LoadFail and LoadSuccess as the frame-load events arrive, and those events decide which view is
 * visible. Retry and the initial setup both go through loadUrl.
 */
using System;

using CoreGraphics;
using Foundation;
using WebKit;
using AppKit;

namespace GarroVik
{
    public partial class ThirdPartyController : NSWindowController
    {
        /// <summary>
        /// Set only from a client redirect. It stays unset if the window is closed any other way.
        /// </summary>
        public string ReturnValue { get; set; }
        /// <summary>
        /// loadUrl sets this to Loading before each request, and the delegate handlers check it
        /// before changing the UI.
        /// </summary>
        WebKitLoadStateEnum _enuLoadState;
        string _loginUrl = "";

        #region Constructors

        // Called when created from unmanaged code
        public ThirdPartyController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ThirdPartyController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// The URL is stored now and first loaded when AwakeFromNib runs initControls.
        /// </summary>
        public ThirdPartyController(string url) : base("ThirdParty")
        {
            _loginUrl = url;
            Initialize();
        }

        // Shared initialization code
        void Initialize()
        {
        }

        #endregion

        //strongly typed window accessor
        public new ThirdParty Window
        {
            get
            {
                return (ThirdParty)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            initControls();
            initControlActions();
        }

        /// <summary>
        /// Centres the label, or the label and the Retry button with a 10-point gap, across the
        /// label's superview, 10 points below the icon's Y. For a 400-wide view with a 150-wide
        /// label and a 60-wide button: total 220, start 90, button at 250.
        /// </summary>
        void setlblPromptStringValue(string prompt, string buttonTitle)
        {
            var r = lblPrompt.Superview.Frame;
            var size_lblPrompt = CGSize.Empty;
            nfloat btnTotaltWidth = 0.0f;
            nfloat y = 0.0f;

            lblPrompt.StringValue = prompt;
            size_lblPrompt = lblPrompt.AttributedStringValue.Size;
            lblPrompt.SizeToFit();

            // A null or empty button title hides Retry and centres the label alone.
            btnRetry.Hidden = buttonTitle.IsEmpty();
            if (buttonTitle.IsNotEmpty())
            {
                btnRetry.Title = buttonTitle;
                btnRetry.SizeToFit();

                // Widths come from the attributed strings, not the frames after SizeToFit.
                btnTotaltWidth = lblPrompt.AttributedStringValue.Size.Width + 10.0f + btnRetry.AttributedTitle.Size.Width;
                y = (r.Width - btnTotaltWidth) / 2.0f;
                lblPrompt.SetFrameOrigin(new CGPoint(y, imgIcon.Frame.Y - 10.0f).ToInt());
                btnRetry.SetFrameOrigin(new CGPoint(y + size_lblPrompt.Width + 10.0f, imgIcon.Frame.Y - 10.0f).ToInt());
            }
            else
            {
                lblPrompt.SetFrameOrigin(new CGPoint((r.Width - size_lblPrompt.Width) / 2.0f, imgIcon.Frame.Y - 10.0f).ToInt());
            }
        }

        void initControlActions()
        {
            // Subscribed without removing first, so this relies on AwakeFromNib calling it once.
            btnRetry.Activated += btnRetry_Activated;
        }

        void btnRetry_Activated(object sender, EventArgs e)
        {
            loadUrl();
        }

        void initControls()
        {
            using (new NSAutoreleasePool())
            {

                // ----- Window -----
                Window.Title = "";


                // ----- webLogin -----
                var webFrame = new tbWebFrameLoadDelegateForFeedback(false);
                // The delegate raises the load events handled below. They drive the loading,
                // failure and success states.
                webLogin.FrameLoadDelegate = webFrame;
                webLogin.UIDelegate = new tbUIWebViewDelegate();
                webFrame.OnProvisionalLoad += flDelegate_OnProvisionalLoad;
                webFrame.OnFinishedLoad += flDelegate_OnFinishedLoad;
                webFrame.OnFailedProvisionalLoad += flDelegate_OnFailedProvisionalLoad;
                webFrame.OnPerformClientRedirect += flDelegate_OnPerformClientRedirect;


                // ----- btnRetry -----
                ((tbFlatButton)btnRetry).SetStyle(ThemeColor.BlueColor, ThemeColor.BlueColor, false, true, true);
                // ---------


                // ----- window -----
                Window.DidResize += (object sender, EventArgs e) =>
                {
                    var r = Window.Frame;
                    imgIcon.SetFrameOrigin(new CGPoint((r.Width - imgIcon.Frame.Width) / 2.0f, (r.Height - imgIcon.Frame.Height) / 2.0f).ToInt());
                    if (btnRetry.Hidden)
                    {
                        setlblPromptStringValue(ResourcesHelper.GetString("Feedback_Loading"), null);
                    }
                    else
                    {
                        setlblPromptStringValue(ResourcesHelper.GetString("Feedback_LoadFail"), ResourcesHelper.GetString("Common_Retry"));
                    }
                };
                // ---------
            }

            // ----- lblPrompt -----
            lblPrompt.TextColor = ThemeColor.Gray;
            ((WhiteView)viewPrompt).BackgroundColor = ThemeColor.White;
            // ---------

            btnRetry.Hidden = true;
            viewPrompt.Hidden = false;
            webLogin.Hidden = true;

            // The prompt is visible and the web view hidden before the first request starts.
            loadUrl();
        }

        void loadUrl()
        {
            try
            {
                var url = _loginUrl;
                // The loading prompt is shown before the request, so a fast failure event replaces
                // it rather than being overwritten.
                setLoadingState();

                webLogin.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(url)));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Feedback.loadUrl");
            }
        }

        void flDelegate_OnPerformClientRedirect(object sender, tbNSEventArgs e)
        {
            try
            {
                // If Arg is not an NSUrl, the null dereference is caught and logged and
                // ReturnValue keeps its earlier value. The window closes either way.
                ReturnValue = ((e.Arg as NSUrl).AbsoluteUrl).ToString();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "flDelegate_OnPerformClientRedirect");
            }
            // Every client redirect closes the window, whether or not a URL was captured.
            Window.Close();
        }
        
        void flDelegate_OnFailedProvisionalLoad(object sender, EventArgs e)
        {
            try
            {
                // Ignored after success or a failure already shown, so the web view and the
                // existing error prompt stay as they are.
                if (_enuLoadState == WebKitLoadStateEnum.LoadSuccess) { return; }
                if (_enuLoadState == WebKitLoadStateEnum.LoadFail) { return; }
                setLoadFailState();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FeedbackController.flDelegate_OnFailedProvisionalLoad");
            }
        }

        void setLoadFailState()
        {
            // The failure state shows the warning icon and a Retry button, which calls loadUrl
            // again.
            _enuLoadState = WebKitLoadStateEnum.LoadFail;
            webLogin.Hidden = true;
            viewPrompt.Hidden = false;
            btnRetry.Hidden = false;
            imgIcon.Image = ResourcesHelper.GetImage("warn.png");
            setlblPromptStringValue(ResourcesHelper.GetString("Feedback_LoadFail"), ResourcesHelper.GetString("Common_Retry"));
        }

        void flDelegate_OnFinishedLoad(object sender, EventArgs e)
        {
            // Finishing from Loading or LoadFail reveals the web view. Later finish events change
            // nothing.
            if (_enuLoadState == WebKitLoadStateEnum.LoadSuccess) { return; }
            setLoadSuccess();
        }

        void setLoadSuccess()
        {
            _enuLoadState = WebKitLoadStateEnum.LoadSuccess;
            webLogin.Hidden = false;
            viewPrompt.Hidden = true;
        }
        
        void setLoadingState()
        {
            _enuLoadState = WebKitLoadStateEnum.Loading;
            viewPrompt.Hidden = false;
            webLogin.Hidden = true;
            btnRetry.Hidden = true;
            imgIcon.Image = ResourcesHelper.GetImage("feedback_logo.png");
            setlblPromptStringValue(ResourcesHelper.GetString("Feedback_Loading"), null);
        }
        
        void flDelegate_OnProvisionalLoad(object sender, EventArgs e)
        {
            try
            {
                // Once a page has loaded, later navigations inside it do not bring the prompt
                // back. After a failure, a new provisional load switches to the loading prompt.
                if (_enuLoadState == WebKitLoadStateEnum.LoadSuccess) { return; }
                if (_enuLoadState == WebKitLoadStateEnum.Loading) { return; }
                setLoadingState();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FeedbackController.flDelegate_OnProvisionalLoad");
            }
        }

        #region Button Actions

        #endregion
    }
}
