/*
 * Hosts a web view that loads a language-specific page, and swaps it with a centered prompt panel
 * that shows loading or failure text and a retry button. AwakeFromNib wires a frame-load delegate
 * and the retry action, and starts with the prompt shown and the web view hidden. The first Active
 * call loads the page, and after that only the retry button reloads it. The delegate's
 * provisional, finished and failed events switch visibility between the prompt and the web view.
 * Resize keeps the web view filling the superview and the prompt centered in it.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using Foundation;
using SeldeVia;
using ObjCRuntime;
using System.Drawing;
using WebKit;
using Serilog;


namespace GarroVik
{
    public partial class GameController : NSViewController, ICWindow
    {
        /// <summary>
        /// Despite its name, this becomes true after the first Active call, so Active calls loadUrl
        /// only once per controller.
        /// </summary>
        private bool _isFirstLoad = false;

        public GameController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public GameController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the AppStore nib from the main bundle, which connects the outlets used below.
        /// </summary>
        public GameController() : base("AppStore", NSBundle.MainBundle)
        {
            Initialize();
        }

        private void Initialize() {
            
        }

        public String Url { get; set; }

        #region == override ==
        /// <summary>
        /// Hides the base View behind the nib's root view cast to AppStore; the cast throws if that
        /// root view is another type.
        /// </summary>
        public new AppStore View
        {
            get
            {
                return (AppStore)base.View;
            }
        }

        /// <summary>
        /// Outlets are connected by this point, and both initControls and initControlActions depend
        /// on them.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            initControls();
            initControlActions();
        }
        #endregion

        public string Identify
        {
            get
            {
                return String.Empty;
            }
        }

        public AirDevice CurrentDevice
        {
            get;
            set;
        }

        public bool ShowPushFailedView
        {
            // Returns false when MCController is null, so callers need no null check.
            get { return AppDelegate.Share.MCController != null && AppDelegate.Share.MCController.ShowPushFailedView; }
        }

        public NSWindow Window { get { return View.Window; } }

        public NSWindowController WindowController { get { return View.Window != null ? View.Window.WindowController : null; } }

        public NSViewController ViewController { get { return this; } }

        public void AddOwner(ICWindowEventArgs e)
        {
        }
        #region -= ICWindow implement =-

        public void InitControlTitles(ICWindowEventArgs e)
        {
        }

        public void Resize(ICWindowEventArgs e)
        {
            if (View.Superview == null)
            {
                return;
            }
            CGRect rcSuperview = View.Superview.Frame;
            nfloat newWidth = rcSuperview.Height;
            // The web view fills the superview minus one point of height; for example, a 600x400
            // superview gives a 600x399 web view at the origin.
            webStore.SetFrameSize(new CGSize(rcSuperview.Width, rcSuperview.Height - 1));
            webStore.SetFrameOrigin(new CGPoint(0, 0));
            // Centers the prompt: a 600x400 superview with a 200x100 prompt gives origin (200,
            // 150), which is then passed through ToInt.
            viewPrompt.SetFrameOrigin(new CGPoint((rcSuperview.Width - viewPrompt.Frame.Width) / 2, (rcSuperview.Height - viewPrompt.Frame.Height) / 2).ToInt());
        }

        public void Reload(ICWindowEventArgs e)
        {
        }

        public void WhenClose(ICWindowEventArgs e)
        {
        }

        public void Load(ICWindowEventArgs e)
        {
        }

        public void Active(ICWindowEventArgs e)
        {
            if (!_isFirstLoad)
            {
                loadUrl();
            }
            _isFirstLoad = true;
        }

        public void Deactivate(ICWindowEventArgs e)
        {
        }

        public void SendAction(string actionName, params object[] args)
        {
        }
        #endregion

        /// <summary>
        /// Centers the label using the text width measured before SizeToFit; for example, a
        /// superview width of 400 and a text width of 120 give x 140. The retry button then sits 15
        /// points right of the label's new right edge.
        /// </summary>
        private void setlblPromptStringValue(string value) {
            var rcSuperview = lblPrompt.Superview.Frame;
            CGSize sizeOld = CGSize.Empty;
            lblPrompt.StringValue = value;
            sizeOld = lblPrompt.AttributedStringValue.Size;
            lblPrompt.SizeToFit();
            lblPrompt.SetFrameOrigin(new CGPoint((rcSuperview.Width - sizeOld.Width) / 2, lblPrompt.Frame.Top).ToInt());
            btnRetry.SetFrameOrigin(new CGPoint(lblPrompt.Frame.Left + lblPrompt.Frame.Width + 15, btnRetry.Frame.Top));

        }

        /// <summary>
        /// Sizes the retry button to its measured title and keeps it 15 points right of the label,
        /// so call it after the label text is set.
        /// </summary>
        private void setbtnRetryTitle(string value) {
            CGSize sizeNew = CGSize.Empty;
            btnRetry.Title = value;
            sizeNew = btnRetry.AttributedTitle.Size;
            btnRetry.SetFrameSize(new CGSize(sizeNew.Width, sizeNew.Height));
            btnRetry.SetFrameOrigin(new CGPoint(lblPrompt.Frame.Left + lblPrompt.Frame.Width + 15, btnRetry.Frame.Top));
        }

        private void initControlActions() {
            btnRetry.Activated += btnRetry_Action;
        }

        /// <summary>
        /// 重试按钮
        /// </summary>
        private void btnRetry_Action(object sender, EventArgs e) {
            loadUrl();
        }

        private void initControls()
        {
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                // This delegate's provisional, finished and failed-provisional events drive the
                // three handlers at the end of this class.
                tbWebFrameLoadDelegateForFeedback delegateFrameLoad = new tbWebFrameLoadDelegateForFeedback(false);
                webStore.FrameLoadDelegate = delegateFrameLoad;
                delegateFrameLoad.OnProvisionalLoad += flDelegate_OnProvisionalLoad;
                delegateFrameLoad.OnFinishedLoad += flDelegate_OnFinishedLoad;
                delegateFrameLoad.OnFailedProvisionalLoad += flDelegate_OnFailedProvisionalLoad;
                ((tbFlatButton)btnRetry).SetStyle(CommonSetting.BlueColor, CommonSetting.BlueColor, false, true, true);
            }
            // Starting state: the prompt panel is visible without a retry button, and the web view
            // stays hidden until a load finishes.
            btnRetry.Hidden = true;

            viewPrompt.Hidden = false;
            webStore.Hidden = true;
        }

        /// <summary>
        /// When Url is set, it is used as the format string with the language name as argument 0;
        /// otherwise AirSetting.UrlFeedback is formatted the same way.
        /// </summary>
        private void loadUrl() {
            String language = AirConfig.Instance.CLanguageName;
            String webinfo = string.Format(AirSetting.UrlFeedback, language);
            if (string.IsNullOrEmpty(Url))
            {
                webinfo = string.Format(AirSetting.UrlFeedback, language);
            }
            else {
                webinfo = string.Format(Url, language);
            }
            
            NSUrlRequest request = new NSUrlRequest(new NSUrl(webinfo));
            webStore.MainFrame.LoadRequest(request);
        }
        #region 用于显示反馈界面

        /// <summary>
        /// On a failed load, hides the web view and shows the warning icon, the failure text and
        /// the retry button; exceptions are only logged.
        /// </summary>
        void flDelegate_OnFailedProvisionalLoad(object sender, EventArgs e)
        {
            try
            {
                webStore.Hidden = true;
                viewPrompt.Hidden = false;
                btnRetry.Hidden = false;
                imgIcon.Image = ResourcesHelper.GetImage("warn.png");
                setlblPromptStringValue(ResourcesHelper.GetString("Feedback_LoadFail"));
                setbtnRetryTitle(ResourcesHelper.GetString("Common_Retry"));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FeedbackController.flDelegate_OnFailedProvisionalLoad");
            }
        }
      
        /// <summary>
        /// A finished load reveals the page and hides the prompt panel.
        /// </summary>
        void flDelegate_OnFinishedLoad(object sender, EventArgs e)
        {
            webStore.Hidden = false;
            viewPrompt.Hidden = true;
        }
      
        /// <summary>
        /// When a load starts, shows the loading text with the feedback icon, and hides the retry
        /// button and the web view.
        /// </summary>
        void flDelegate_OnProvisionalLoad(object sender, EventArgs e)
        {
            try
            {
                viewPrompt.Hidden = false;
                webStore.Hidden = true;
                btnRetry.Hidden = true;
                imgIcon.Image = ResourcesHelper.GetImage("feedback_logo.png");
                setlblPromptStringValue(ResourcesHelper.GetString("Feedback_Loading"));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FeedbackController.flDelegate_OnProvisionalLoad");
            }
        }
        #endregion
    }
}
