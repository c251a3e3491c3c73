/*
 * Wraps a WebKit WKWebView as a browser control with WinForms-style events (Navigating, Navigated,
 * DocumentCompleted, ProgressChanged, NavigateError and others). skWKNavigationDelegate gets
 * WebKit's callbacks and passes them to skWebView's internal Check and On methods; those methods
 * raise the public events and turn the Cancel flags back into allow or cancel policies. From the
 * start of a provisional navigation until it finishes or fails, a 100 ms timer polls
 * EstimatedProgress into ProgressChanged. If progress stays flat for too long, the timer raises a
 * navigate error. Scripts flow both ways: C# calls page functions through EvaluateJavaScript, and
 * pages post JSON back through the SendMessage handler to WebViewDelegate.Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Timers;

using Foundation;
using AppKit;
using WebKit;
using ObjCRuntime;
using CoreGraphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// Overrides no WKUIDelegate members, so WebKit's default UI behaviour applies. It keeps a
    /// reference to the web view it was created for.
    /// </summary>
    public class skWKUIDelegate : WKUIDelegate
    {
        private skWebView mWebView;
        
        public skWKUIDelegate(skWebView webView)
            : base()
        {
            mWebView = webView;
        }
    }

    /// <summary>
    /// Registered under a fixed Objective-C class name. Each callback forwards to the skWebView
    /// passed to the constructor, which owns the events and the progress timer.
    /// </summary>
    [Register("skWKNavigationDelegate")]
    public class skWKNavigationDelegate : WKNavigationDelegate
    {
        private skWebView mWebView;
        
        public skWKNavigationDelegate(skWebView webView)
            : base()
        {
            mWebView = webView;
        }

        /// <summary>
        /// When the web content process dies, no finish or fail callback follows. Stopping the
        /// timer here and reporting an error ends the progress cycle that
        /// DidStartProvisionalNavigation began.
        /// </summary>
        public override void ContentProcessDidTerminate(WKWebView webView)
        {
            mWebView.TimerEanbled(false);
            mWebView.OnNavigateError("webViewWebContentProcessDidTerminate");
        }
        
        /// <summary>
        /// Runs after the response headers arrive and before the body is shown. A NewResponse
        /// handler that sets Cancel stops the load; with no handler, CheckNewResponse returns false
        /// and the response is allowed.
        /// </summary>
        public override void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler)
        {
            var url = String.Empty;
            var policy = WKNavigationResponsePolicy.Allow;
            if (navigationResponse != null && navigationResponse.Response != null && navigationResponse.Response.Url != null)
            {
                url = navigationResponse.Response.Url.AbsoluteString;
            }

            if (mWebView != null)
            {
                if (mWebView.CheckNewResponse(url))
                    policy = WKNavigationResponsePolicy.Cancel;
                else
                    policy = WKNavigationResponsePolicy.Allow;
            }

            // WebKit waits for this handler to be called before it continues the navigation, so
            // every path through the method has to reach it.
            decisionHandler?.Invoke(policy);
        }

        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            var url = String.Empty;
            var policy = WKNavigationActionPolicy.Allow;
            if (navigationAction != null && navigationAction.Request != null && navigationAction.Request.Url != null)
            {
                url = navigationAction.Request.Url.AbsoluteString;
            }

            if (mWebView != null)
            {
                // Only user link clicks are offered to NewWindow first. Redirects, form posts,
                // reloads and script navigations go straight to the Navigating check.
                if (navigationAction.NavigationType == WKNavigationType.LinkActivated)
                {
                    // A true from CheckNewWindow means the NewWindow handler set Cancel, taking
                    // the link over itself, so the web view does not load it. Otherwise the link
                    // still has to pass Navigating.
                    if (mWebView.CheckNewWindow(url))
                        policy = WKNavigationActionPolicy.Cancel;
                    else if(mWebView.CheckNaviagting(url))
                        policy = WKNavigationActionPolicy.Allow;
                    else
                        policy = WKNavigationActionPolicy.Cancel;
                }
                else
                {
                    if (mWebView.CheckNaviagting(url))
                        policy = WKNavigationActionPolicy.Allow;
                    else
                        policy = WKNavigationActionPolicy.Cancel;
                }
            }

            decisionHandler?.Invoke(policy);
        }

        public override void DidCommitNavigation(WKWebView webView, WKNavigation navigation)
        {

        }

        /// <summary>
        /// Failures after the page has committed. The event is marshalled to the main thread so
        /// NavigateError subscribers can touch UI.
        /// </summary>
        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            var frameUrl = string.Empty;
            if (mWebView != null)
            {
                frameUrl = mWebView.UrlString;
            }
            var errMsg = string.Empty;
            if (error != null)
            {
                errMsg = error.ToString();
            }
            // Stopping the timer first reports progress 100, then the error follows, so listeners
            // see the bar finish before the failure.
            NSBundle.MainBundle.BeginInvokeOnMainThread(() => {
                mWebView.TimerEanbled(false);
                mWebView.OnNavigateError(error.ToString());
            });
        }
        
        /// <summary>
        /// Failures before any content commits, such as DNS or connection errors, take the same
        /// stop-timer-then-error path as DidFailNavigation.
        /// </summary>
        public override void DidFailProvisionalNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            var frameUrl = string.Empty;
            if (mWebView != null)
            {
                frameUrl = mWebView.UrlString;
            }
            var errMsg = string.Empty;
            if (error != null)
            {
                errMsg = error.ToString();
            }
            NSBundle.MainBundle.BeginInvokeOnMainThread(() => {
                mWebView.TimerEanbled(false);
                mWebView.OnNavigateError(error.ToString());
            });
        }

        /// <summary>
        /// The timer is stopped on the calling thread, and OnProgressCompleted marshals its own
        /// event. The two document events are queued together so DocumentCompleted always comes
        /// before Navigated.
        /// </summary>
        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            var frameUrl = string.Empty;
            if (mWebView != null)
            {
                frameUrl = mWebView.UrlString;
            }
            mWebView.TimerEanbled(false);
            NSBundle.MainBundle.BeginInvokeOnMainThread(() => {
                mWebView.OnDocumentCompleted();
                mWebView.OnNavigated();
            });
        }

        /// <summary>
        /// Performs the system's default handling with no credential, so no authentication
        /// challenge is answered by this code.
        /// </summary>
        public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            var frameUrl = string.Empty;
            if (mWebView != null)
            {
                frameUrl = mWebView.UrlString;
            }

            completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        }

        /// <summary>
        /// Server redirects are only written to the console. UrlString keeps the URL that Navigate
        /// was given.
        /// </summary>
        public override void DidReceiveServerRedirectForProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
            Console.WriteLine(webView.Url);
        }

        /// <summary>
        /// NavigateStart is raised before the timer starts. If the timer is already running,
        /// TimerEanbled(true) keeps the current counters, so several provisional starts during one
        /// load do not reset the stall count.
        /// </summary>
        public override void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation)
        {
            var frameUrl = string.Empty;
            if (mWebView != null)
            {
                frameUrl = mWebView.UrlString;
            }

            mWebView.OnNavigateStart();
            mWebView.TimerEanbled(true);
        }
    }

    /// <summary>
    /// The registered name lets the view be created from nib or storyboard files. The initWithCoder
    /// and init exports both run Initialize, as the other constructors do.
    /// </summary>
    [Register("skWebView")]
    public class skWebView : WKWebView, IWKScriptMessageHandler
    {
        /// <summary>
        /// Name of the script message handler. Pages post to it via
        /// window.webkit.messageHandlers.SendMessage.postMessage(...), and the body reaches
        /// DidReceiveScriptMessage.
        /// </summary>
        public const string _SendMesage = "SendMessage";
        WebViewDelegate _WebViewDelegate;
        public EventHandler<tbNSEventArgs> PerformClientRedirect;
        /// <summary>
        /// The navigation delegate is held in a field as well as assigned to NavigationDelegate, so
        /// a managed reference exists for as long as the view does.
        /// </summary>
        private skWKNavigationDelegate mNavigationDelegate;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed fires on a thread-pool thread. OnProgressChanged
        /// therefore marshals to the main thread before it reads EstimatedProgress.
        /// </summary>
        private Timer mTimer;
        /// <summary>
        /// Stall detection: the number of consecutive ticks that saw the same progress percentage,
        /// and the percentage last seen.
        /// </summary>
        private int mProgressValueRetainCount = 0;
        private int mProgressValueLast = 0;
        /// <summary>
        /// Holds the latest injection script for each property set through SetProperty, keyed by
        /// property name. AddJavaScript() replays them all.
        /// </summary>
        private Dictionary<string, string> mDictJavaScript = new Dictionary<string, string>();
        private bool mMenuEnabled = true;
        private int mRequestTimeout = 60;

        public skWebView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }
        
        [Export("initWithCoder:")]
        public skWebView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }
        
        [Export("init")]
        public skWebView()
            : base(CGRect.Empty, new WKWebViewConfiguration())
        {
            Initialize();
        }
        
        public skWebView(WKWebViewConfiguration configuration)
            : base(CGRect.Empty, configuration)
        {
            Initialize();
        }

        /// <summary>
        /// Undoes the script-handler registration and the KVO observer added in Initialize. The
        /// user content controller keeps its handlers, so the handler must be removed here. Any
        /// failure is only logged, so base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                Configuration.UserContentController.RemoveScriptMessageHandler(_SendMesage);
                this.RemoveObserver(this, "loading");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "skWebView.Dispose");
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Created on first read, so HitTest, dragging and message parsing never see a null
        /// delegate even if none was assigned.
        /// </summary>
        public WebViewDelegate WebViewDelegate
        {
            get
            {
                if (_WebViewDelegate == null)
                {
                    _WebViewDelegate = new WebViewDelegate(this);
                }
                return _WebViewDelegate;
            }

            set
            {
                _WebViewDelegate = value;
            }
        }
        
        /// <summary>
        /// WebBrowser名称。
        /// </summary>
        public string Name
        {
            // Backed by AccessibilityIdentifier, so a null identifier reads as an empty string.
            get { return this.AccessibilityIdentifier == null ? "" : this.AccessibilityIdentifier; }

            set { this.AccessibilityIdentifier = value; }
        }

        /// <summary>
        /// 当前URL。
        /// </summary>
        public string UrlString { get; set; }
        /// <summary>
        /// 主页URL。
        /// </summary>
        public string HomeUrl { get; set; }

        public string UrlKey { get; set; }

        public object tbTag { get; set; }

        public string AccessibleDescription { get; set; }

        public bool ScriptErrorsSuppressed { get; set; }

        /// <summary>
        /// The getter reports true if either scroller is on. The setter turns both on or off
        /// together. Both read EnclosingScrollView, so the view has to sit inside a scroll view.
        /// </summary>
        public bool ScrollBarsEnabled 
        {
            get 
            {
                return this.EnclosingScrollView.HasHorizontalScroller || this.EnclosingScrollView.HasVerticalScroller;
            }
            set 
            {
                this.EnclosingScrollView.HasHorizontalScroller = value;
                this.EnclosingScrollView.HasVerticalScroller = value;
            }
        }

        /// <summary>
        /// Tells the page its current size by calling its PC_API function. For a 800×600 frame the
        /// script is PC_API('Common_renderView', JSON.stringify({"height": 600.0, "width":
        /// 800.0})), if IsJson accepts the JSON text.
        /// </summary>
        private void renderView()
        {
            try
            {
                var param = new JObject();
                param.Add("height", (float)this.Frame.Height);
                param.Add("width", (float)this.Frame.Width);
                var strJson = param.ToString();
                CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Common_renderView"), new NSString(strJson) });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBWebView.renderView");
            }
        }

        /// <summary>
        /// Every hit test first raises Activated. A HitTestHandler can then return its own target
        /// view, and a null result falls back to WebKit's normal hit testing.
        /// </summary>
        public override NSView HitTest(CGPoint aPoint)
        {
            NSView view = null;
            this.WebViewDelegate.Activated?.Invoke(this, EventArgs.Empty);

            if (this.WebViewDelegate.HitTestHandler != null)
            {
                view = this.WebViewDelegate.HitTestHandler(aPoint);
            }

            if (view == null)
            {
                view = base.HitTest(aPoint);
            }

            return view;
        }

        public bool MenuEnabled
        {
            get { return mMenuEnabled; }
            set { mMenuEnabled = value; }
        }

        public int RequestTimeout
        {
            get { return this.mRequestTimeout; }
            set { this.mRequestTimeout = value; }
        }

        public event EventHandler<WebBrowserNavigatingEventArgs> MimeType;
        public event EventHandler<WebBrowserNavigatingEventArgs> NewWindow;        
        public event EventHandler<WebBrowserNavigatingEventArgs> Navigating;
        public event EventHandler<WebBrowserNavigatingEventArgs> NavigateStart;
        public event EventHandler<WebBrowserNavigatingEventArgs> NewResponse;
        public event EventHandler<WebBrowserNavigateErrorEventArgs> NavigateError;
        public event EventHandler<WebBrowserNavigatedEventArgs> Navigated;
        public event EventHandler<WebBrowserProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<WebBrowserDocumentCompletedEventArgs> DocumentCompleted;
        public event EventHandler<bool> LoadingStatus;

        public int ProgressValue
        {
            // EstimatedProgress runs from 0.0 to 1.0. For example 0.374 × 100 = 37.4, which
            // Convert.ToInt32 rounds to 37.
            get { return Convert.ToInt32(EstimatedProgress * 100); }
        }

        /// <summary>
        /// True off the main thread. Script calls, property setters and progress events use it to
        /// re-dispatch themselves onto the main thread.
        /// </summary>
        public bool InvokeRequired
        {
            get { return !NSThread.IsMain; }
        }

        /// <summary>
        /// After the normal layout, the new size is pushed to the page, but only when the delegate
        /// opts in with AllowsRenderView.
        /// </summary>
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize(oldSize);

            if (this.WebViewDelegate.AllowsRenderView)
            {
                renderView();
            }
        }

        /// <summary>
        /// Outside develop mode the right-click is swallowed, so no context menu appears. In
        /// develop mode it goes through, giving access to the inspector.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (!AirHelper.IsDevelop && theEvent.Type == NSEventType.RightMouseDown)
            {
                return;
            }
            base.RightMouseDown(theEvent);
        }

        /// <summary>
        /// Wires both delegates before anything else, so a missing configuration still leaves
        /// navigation events working. It then registers the SendMessage handler, enables
        /// JavaScript, and observes "loading" for LoadingStatus.
        /// </summary>
        private void Initialize()
        {
            try
            {
                mNavigationDelegate = new skWKNavigationDelegate(this);
                this.NavigationDelegate = mNavigationDelegate;
                this.UIDelegate = new skWKUIDelegate(this);
                // Without a configuration there is no user content controller to register with, so
                // the remaining setup is skipped.
                if (Configuration == null)
                    return;
                WKPreferences preferences = Configuration.Preferences;
                if (preferences == null)
                {
                    preferences = new WKPreferences();
                    Configuration.Preferences = preferences;
                }

                Configuration.UserContentController.AddScriptMessageHandler(this, _SendMesage);
                preferences.JavaScriptCanOpenWindowsAutomatically = true;
                // MenuEnabled is read only here, at construction time, so changing it later does
                // not change AllowsLinkPreview.
                AllowsLinkPreview = this.MenuEnabled;
                if (AirHelper.IsDevelop)
                {
                    // Set through key-value coding, which enables WebKit's web inspector in
                    // develop builds.
                    preferences.SetValueForKey(NSNumber.FromBoolean(true), new NSString("developerExtrasEnabled"));
                }
                preferences.JavaScriptEnabled = true;
                // The observer is the view itself, and changes arrive in ObserveValue. Dispose
                // removes it with the same key path.
                this.AddObserver(this, new NSString("loading"), NSKeyValueObservingOptions.New, IntPtr.Zero);                
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Initialize");
            }
        }

        /// <summary>
        /// A custom DraggingOperation decides first. Otherwise a drop handler means the drag is
        /// accepted as Copy, and with neither the drag is refused.
        /// </summary>
        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            if (this.WebViewDelegate.DraggingOperation != null)
            {
                return this.WebViewDelegate.DraggingOperation(sender);
            }
            else if (this.WebViewDelegate.PerformDragEventhandler != null)
            {
                return NSDragOperation.Copy;
            }
            else
            {
                return NSDragOperation.None;
            }
        }

        /// <summary>
        /// Returning true tells AppKit the drop was handled. Without a drop handler the drop is
        /// declined.
        /// </summary>
        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            if (this.WebViewDelegate.PerformDragEventhandler != null)
            {
                this.WebViewDelegate.PerformDragEventhandler(sender, EventArgs.Empty);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the new value from the KVO change dictionary. It raises LoadingStatus only when
        /// the key path passes the two Compare checks: a boolean NSNumber of "1" gives true and "0"
        /// gives false.
        /// </summary>
        public override void ObserveValue(NSString keyPath, NSObject ofObject, NSDictionary change, IntPtr context)
        {
            NSObject obj = change.ValueForKey(new NSString("new"));
            if (obj != null)
            {
                var strKeyPath = keyPath.ToString();
                if (!strKeyPath.Compare("estimatedProgress")
                    && strKeyPath.Compare("loading"))
                {
                    if (obj.ToString() == "1")
                    {
                        LoadingStatus?.Invoke(this, true);
                    }
                    else if(obj.ToString() == "0")
                    {
                        LoadingStatus?.Invoke(this, false);
                    }
                }
            }
        }

        void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            OnProgressChanged();
        }

        /// <summary>
        /// Turning the timer on creates it on first use with a 100 ms interval. Turning it off
        /// always clears the stall counters and, if a timer exists, stops it and reports progress
        /// 100.
        /// </summary>
        internal void TimerEanbled(bool blnEnabled)
        {
            if (blnEnabled)
            {
                if (mTimer == null)
                {
                    mTimer = new Timer();
                    mTimer.Elapsed += TimerElapsed;
                    mTimer.Interval = 100;
                }
                // The counters reset only when the timer was idle, so a second start during a
                // running load keeps the stall count.
                if (!mTimer.Enabled)
                {
                    mProgressValueRetainCount = 0;
                    mProgressValueLast = 0;
                    mTimer.Start();
                }
            }
            else
            {
                mProgressValueRetainCount = 0;
                mProgressValueLast = 0;
                if (mTimer != null)
                {
                    mTimer.Stop();
                    OnProgressCompleted();
                }
            }
        }

        /// <summary>
        /// Loads a local file when the string names an existing file, and otherwise treats it as a
        /// web address. The first URL ever loaded becomes HomeUrl.
        /// </summary>
        public void Navigate(string urlString, int requestTimeOut = 60, NSUrlRequestCachePolicy requestCachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy, string baseUrl = "")
        {
            try
            {
                if (string.IsNullOrEmpty(urlString)) return;

                if (string.IsNullOrEmpty(HomeUrl)) HomeUrl = urlString;
                UrlString = urlString;

                NSUrl url = null;
                // LoadFileUrl's second argument is the location WebKit may read from. With no
                // baseUrl, the file path itself is used as that directory URL.
                if (File.Exists(urlString))
                {
                    url = NSUrl.FromFilename(urlString);  
                    var baseUrlObj = new NSUrl(baseUrl.IsEmpty() ? urlString : baseUrl, true);
                    LoadFileUrl(url, baseUrlObj); 
                }
                else
                {
                    if (!urlString.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        urlString = string.Format("http://{0}", urlString.TrimStart('/'));
                        UrlString = urlString;
                    }
                    url = new NSUrl(urlString);
                    var request = new NSMutableUrlRequest(url, requestCachePolicy, requestTimeOut * 1000);
                    if (!string.IsNullOrEmpty(CustomUserAgent))
                    {
                        // The custom user agent is put into the request's header dictionary under
                        // the key "UserAgent".
                        request["UserAgent"] = CustomUserAgent;
                    }
                    if (requestTimeOut < 1)
                    {
                        requestTimeOut = this.mRequestTimeout;
                    }
                    LoadRequest(request);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Navigate");
            }
        }

        /// <summary>
        /// 运行JavaScript脚本。
        /// </summary>
        /// <param name="scriptName">函数名称。</param>
        /// <returns>返回运行后的结果。</returns>
        public string InvokeScript(string scriptName)
        {
            // Passes an empty array, so the call has no arguments: InvokeScript("init") evaluates
            // "init()".
            return InvokeScript(scriptName, new object[] { });
        }

        /// <summary>
        /// 运行JavaScript脚本。
        /// </summary>
        /// <param name="scriptName">函数名称。</param>
        /// <param name="arrPara">函数参数，可以为null。</param>
        /// <returns>返回运行后的结果。</returns>
        public string InvokeScript(string scriptName, params object[] arrPara)
        {
            string strLog = string.Empty;
            try
            {
                // InvokeOnMainThread blocks until the lambda has run, so the recursive call on the
                // main thread finishes before strLog is returned.
                if (this.InvokeRequired)
                {
                    this.InvokeOnMainThread(() =>
                    {
                        strLog = InvokeScript(scriptName, arrPara);
                    });
                    return strLog;
                }
                if (string.IsNullOrEmpty(scriptName))
                    return strLog;
                var strJs = new StringBuilder();
                strJs.Append(scriptName);
                strJs.Append("(");
                if (arrPara != null && arrPara.Length > 0)
                {
                    // Each argument is turned into a JavaScript literal with its ToString(). Text
                    // that IsJson accepts is wrapped in JSON.stringify(...), and anything else
                    // becomes a single-quoted, escaped string. For example, ("f", "a",
                    // "{\"x\":1}") builds f('a', JSON.stringify({"x":1})).
                    for (int i = 0; i < arrPara.Length; i++)
                    {
                        var strValue = arrPara[i].ToString();
                        if (strValue.IsJson())
                        {
                            strJs.Append(string.Format("JSON.stringify({0})", strValue));
                        }
                        else
                        {
                            strJs.Append(JsonConvert.ToString(strValue, '\''));
                        }
                        if (i < arrPara.Length - 1)
                        {
                            strJs.Append(", ");
                        }
                    }
                }
                strJs.Append(")");

                var strScript = strJs.ToString();

                using (NSString js = new NSString(strScript))
                {
                    // The completion handler runs when WebKit finishes the script. It stores the
                    // result text in strLog and writes either the result or the error to the
                    // console.
                    this.EvaluateJavaScript(js, (NSObject result, NSError error) =>
                    {
                        if (result != null)
                        {
                            strLog = result.ToString();
                            Console.WriteLine(string.Format("InvokeScript: {0}\t return: {1}", strScript, strLog));
                        }
                        else if (error != null)
                        {
                            Console.WriteLine(UrlString ?? "");
                            Console.WriteLine(string.Format("InvokeScript: {0}\t errorCode: {1}, {2}", strScript, error.Code, error.ToString()));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "InvokeScript");
            }

            return strLog;
        }

        private void OnInvokeScriptCallBack(NSObject result, NSError error)
        {

        }

        /// <summary>
        /// NSObject arguments go through the same ToString-based quoting, so each NSString arrives
        /// as its text.
        /// </summary>
        public void CallWebScriptMethod(string method, NSObject[] dataParams)
        {
            InvokeScript(method, dataParams);
        }

        /// <summary>
        /// With no stored properties, only an empty window.external object is created. Otherwise
        /// every script saved by SetProperty is run again, one per line, and each one creates
        /// window.external if it is missing, for example after a new page has loaded.
        /// </summary>
        public string AddJavaScript()
        {
            var objScript =
@"
if(!window.external)
    window.external = { };
";
            var strBuilder = new StringBuilder();
            if (mDictJavaScript.Count == 0)
            {
                strBuilder.Append(objScript);
            }
            else
            {
                foreach (var itemValue in mDictJavaScript.Values)
                {
                    strBuilder.AppendLine(itemValue);
                }
            }

            return AddJavaScript(strBuilder.ToString());
        }

        public string AddJavaScript(string javaScript, string propertyName = "")
        {
            string strLog = string.Empty;
            if (!string.IsNullOrEmpty(javaScript))
            {
                // A leading newline is added unless the script already starts with one, so "a()"
                // is evaluated as "\r\na()".
                if(!javaScript.StartsWith("\r\n", StringComparison.OrdinalIgnoreCase)
                    && !javaScript.StartsWith("\n", StringComparison.OrdinalIgnoreCase))
                {
                    javaScript = "\r\n" + javaScript;
                }
                using (NSString js = new NSString(javaScript))
                {
                    this.EvaluateJavaScript(js, (NSObject result, NSError error) =>
                    {
                        if (result != null)
                        {
                            strLog = result.ToString();
                        }
                    });
                }
            }

            return strLog;
        }

        /// <summary>
        /// No property is read from the page. Off the main thread the call re-runs on it
        /// synchronously, and on the main thread it logs the name, so the result is null.
        /// </summary>
        public object GetProperty(string propertyName)
        {
            object objReturn = null;
            if (this.InvokeRequired)
            {
                this.InvokeOnMainThread(() =>
                {
                    objReturn = GetProperty(propertyName);
                });
            }
            else
            {
                Console.WriteLine(string.Format("暂不支持GetProperty: {0}", propertyName));
            }
            return objReturn;
        }
        
        /// <summary>
        /// Exposes a value to page scripts as window.external[name], always as a string. For
        /// example, SetProperty("token", 5) injects window.external["token"] = '5'. A null value
        /// becomes ''.
        /// </summary>
        public void SetProperty(string propertyName, object propertyValue)
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.InvokeOnMainThread(() =>
                    {
                        SetProperty(propertyName, propertyValue);
                    });
                    return;
                }
                if (propertyValue == null)
                    propertyValue = string.Empty;
                // The "{ }" literal goes in as argument {2} because braces written directly in the
                // format string would be read as placeholders.
                var javaScript = string.Format(
        @"
if(!window.external)
    window.external = {2};

window.external[{0}] = {1};
", JsonConvert.ToString(propertyName), JsonConvert.ToString(propertyValue.ToString(), '\''), "{ }");
                // Saving the script by name means a later SetProperty with the same name replaces
                // the earlier one, and AddJavaScript() can replay only the latest value.
                mDictJavaScript[propertyName] = javaScript;
                AddJavaScript(javaScript);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SetProperty");
            }
        }

        /// <summary>
        /// Falls back to the Navigating handlers when nobody subscribes to MimeType. Handler
        /// exceptions are logged rather than passed on.
        /// </summary>
        internal void OnMimeType(object sender, WebBrowserNavigatingEventArgs e)
        {
            try
            {
                if (MimeType != null)
                {
                    MimeType(this, e);
                }
                else if (Navigating != null)
                {
                    Navigating(this, e);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnMimeType");
            }
        }

        /// <summary>
        /// Returns true (go ahead) when there is no Navigating handler or when the handler leaves
        /// Cancel false. If new Uri throws, for example on an empty url, the exception is logged
        /// and the default true stands.
        /// </summary>
        internal bool CheckNaviagting(string url)
        {
            bool blnGo = true;
            try
            {
                if(Navigating != null)
                {
                    var args = new WebBrowserNavigatingEventArgs(new Uri(url), string.Empty);
                    OnNavigating(this, args);
                    blnGo = !args.Cancel;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CheckNaviagting");
            }
            return blnGo;
        }

        internal void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (Navigating != null)
                Navigating(this, e);
        }

        /// <summary>
        /// The opposite sense to CheckNaviagting: true means the NewWindow handler set Cancel and
        /// took the link itself. With no handler, or on a failed Uri parse, it returns false.
        /// </summary>
        internal bool CheckNewWindow(string url)
        {
            bool blnGo = false;
            try
            {
                if (NewWindow != null)
                {
                    var args = new WebBrowserNavigatingEventArgs(new Uri(url), string.Empty);
                    OnNewWindow(this, args);
                    blnGo = args.Cancel;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CheckNewWindow");
            }
            return blnGo;
        }

        internal void OnNewWindow(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (NewWindow != null)
                NewWindow(this, e);
        }

        /// <summary>
        /// True means cancel the response. With no NewResponse subscriber, or if the url cannot be
        /// parsed, the result is false and the load continues.
        /// </summary>
        internal bool CheckNewResponse(string url)
        {
            bool blnCancel = false;
            try
            {
                if (NewResponse != null)
                {
                    var args = new WebBrowserNavigatingEventArgs(new Uri(url), string.Empty);
                    OnNewResponse(this, args);

                    blnCancel = args.Cancel;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CheckNewResponse");
            }
            return blnCancel;
        }

        internal void OnNewResponse(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (NewResponse != null)
                NewResponse(this, e);
        }

        internal void OnNavigateStart()
        {
            if (NavigateStart != null)
                NavigateStart(this, new WebBrowserNavigatingEventArgs());
        }

        /// <summary>
        /// Builds the event URL from UrlString, the address Navigate last set, not from the URL
        /// WebKit ended up on after redirects.
        /// </summary>
        internal void OnNavigated()
        {
            OnNavigated(this, new WebBrowserNavigatedEventArgs(new Uri(this.UrlString)));
        }

        internal void OnNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            try
            {
                if (Navigated != null)
                    Navigated(this, e);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnNavigated");
            }
        }

        /// <summary>
        /// Runs on every timer tick. It reports the current percentage, then counts ticks where the
        /// value has not changed. At 100 ms per tick, 600 unchanged ticks make 60 seconds, which
        /// ends the load with a navigate error.
        /// </summary>
        internal void OnProgressChanged()
        {
            try
            {
                if(this.InvokeRequired)
                {
                    this.BeginInvokeOnMainThread(() => {
                        OnProgressChanged();
                    });
                    return;
                }
                var progressValue = this.ProgressValue;

                if (ProgressChanged != null)
                    ProgressChanged(this, new WebBrowserProgressChangedEventArgs(progressValue, 100));
                // Any change in the percentage resets the count, so only a stall that is never
                // broken reaches the limit.
                if (mProgressValueLast == this.ProgressValue)
                {
                    mProgressValueRetainCount ++;
                }
                else
                {
                    
                    mProgressValueRetainCount = 0;
                    mProgressValueLast = this.ProgressValue;
                }
                // 当60秒进度没反应的时候跳出加载逻辑
                if (mProgressValueRetainCount >= 600)
                {
                    // Only the timer is stopped here, so no completion event with progress 100 is
                    // sent before the error.
                    mTimer.Stop();
                    OnNavigateError("超过60秒进度未变化，跳出程序正常执行逻辑！");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnProgressChanged");
            }
        }

        /// <summary>
        /// Always reports 100 of 100, whether the load succeeded, failed or was stopped, so
        /// progress bars can be closed on every outcome.
        /// </summary>
        internal void OnProgressCompleted()
        {
            try
            {
                if(this.InvokeRequired)
                {
                    this.BeginInvokeOnMainThread(() => {
                        OnProgressCompleted();
                    });
                    return;
                }

                Console.WriteLine("OnProgressCompleted: 100");
                if (ProgressChanged != null)
                    ProgressChanged(this, new WebBrowserProgressChangedEventArgs(100, 100));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnProgressCompleted");
            }
        }

        /// <summary>
        /// Like OnNavigated, this builds the URL from UrlString.
        /// </summary>
        internal void OnDocumentCompleted()
        {
            OnDocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs(new Uri(this.UrlString)));
        }

        internal void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                Console.WriteLine("OnDocumentCompleted: " + e.Url.ToString());
                if (DocumentCompleted != null)
                    DocumentCompleted(this, e);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnDocumentCompleted");
            }
        }

        /// <summary>
        /// Wraps the URL in tbNSEventArgs for PerformClientRedirect subscribers.
        /// </summary>
        internal void OnPerformClientRedirect(NSUrl url)
        {
            if (PerformClientRedirect != null)
                PerformClientRedirect(this, new tbNSEventArgs(url));
        }

        /// <summary>
        /// The error carries UrlString as its URL, together with the message from the failure, such
        /// as an NSError description, the process-termination text or the stall message.
        /// </summary>
        internal void OnNavigateError(string errMsg)
        {
            OnNavigateError(this, new WebBrowserNavigateErrorEventArgs(new Uri(this.UrlString), errMsg));
        }

        internal void OnNavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            try
            {
                Console.WriteLine("OnNavigateError: " + e.ErrorMsg);
                if (NavigateError != null)
                    NavigateError(this, e);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "OnNavigateError");
            }
        }

        /// <summary>
        /// 捕获页面传来的消息
        /// </summary>
        public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            // The message body's text is turned into a JObject and handed to the delegate's Parse.
            // A null body gives a null object.
            JObject jsonData = message.Body?.ToString().ToJObject();
            this.WebViewDelegate.Parse(jsonData);
        }
    }
}
