using System;
using System.Linq;
using Foundation;
using System.ComponentModel;
using quameVik.CoreFoundation;
using WebKit;
using ObjCRuntime;
using WebKit;
using ObjCRuntime;
using System.Drawing;
using System.ComponentModel;

namespace GarroVik
{
    /// <summary>
    /// Hosts a WebKit view that only exists after AwakeFromNib; until then every setting is
    /// buffered in the _initial fields and replayed once _loaded is true.
    /// </summary>
    [Register("ChatWebView")]
    public class ChatWebView : AppKit.NSView
    {
        #region private types and fields
        private WebView _webViewChat;
        private Uri _initialUrl;
        private ChatWebFrameLoadDelegate _frameLoadDelegate;
        private ChatWebPolicyDelegate _policyDelegate;
        private ChatWebUIDelegate _uiDelegate;
        private ChatWebResourceLoadDelegate _resourceLoadDelegate;
        /// <summary>
        /// True only once AwakeFromNib has created the inner WebView; most members are no-ops or
        /// return defaults while false.
        /// </summary>
        private bool _loaded;
        private bool _initialAllowNavigation;
        private bool _initialAllowDownloads;
        private bool _initialAllowNewWindows;
        private bool _initialBackForwardList;
        private string _initialText;
        /// <summary>
        /// Starting each event with an empty handler means raising it never meets a null delegate,
        /// even with no subscribers.
        /// </summary>
        public event FileActionDelegate FileActionEventHandler = (FileActionEventArgs a) => { };
        public event TextActionDelegate TextActionEventHandler = (TextActionEventArgs a) => { };
        #endregion private types and fields

        #region ctors
        /// <summary>
        /// Used when creating new instances via code.
        /// </summary>
        public ChatWebView()
            : base()
        {
            Initialize();
        }

        /// <summary>
        /// Used when created from unmanaged code.
        /// </summary>
        public ChatWebView(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Used when loading from the designer.
        /// </summary>
        [Export("initWithCoder:")]
        public ChatWebView(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }
        #endregion ctors

        #region IWebView-equivalent properties
        /// <summary>
        /// Gets or sets whether the WebView should maintain a back and forward list of pages viewed.
        /// </summary>
        public bool BackForwardList
        {
            get
            {
                return _initialBackForwardList;
            }
            set
            {
                _initialBackForwardList = value;
                if (_loaded)
                    _webViewChat.SetMaintainsBackForwardList(value);
            }
        }

        /// <summary>
        /// Gets or sets the C# method to fire in response to a document loaded event. 
        /// </summary>
        public string ScriptMethod
        {
            get { return (_frameLoadDelegate == null) ? null : _frameLoadDelegate.ScriptMethod; }
            set
            {
                if (_frameLoadDelegate != null)
                    _frameLoadDelegate.ScriptMethod = value;
            }
        }

        public NSObject[] ScriptParams
        {
            get { return (_frameLoadDelegate == null) ? null : _frameLoadDelegate.ScriptParams; }
            set
            {
                if (_frameLoadDelegate != null)
                    _frameLoadDelegate.ScriptParams = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the WebView should allow redirects.
        /// </summary>
        public bool AllowNavigation
        {
            // Before load this reports the buffered value, after load the policy delegate's live
            // value, so the two can differ if the delegate changes it.
            get { return _loaded ? _policyDelegate.AllowNavigation : _initialAllowNavigation; }
            set
            {
                // Enable redirects after the initial programmatic navigation
                if (_loaded)
                {
                    // Both flags are set together so later programmatic loads and in-page
                    // redirects follow the same rule.
                    _policyDelegate.AllowInitialNavigation = value;
                    _policyDelegate.AllowNavigation = value;
                }
                else
                {
                    _initialAllowNavigation = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the WebView should allow downloads.
        /// </summary>
        public bool AllowDownloads
        {
            get { return _loaded ? _policyDelegate.AllowDownloads : _initialAllowDownloads; }
            set
            {
                if (_loaded)
                {
                    _policyDelegate.AllowDownloads = value;
                }
                else
                {
                    _initialAllowDownloads = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the WebView should open new windows.
        /// </summary>
        public bool AllowNewWindows
        {
            get { return _loaded ? _policyDelegate.AllowNewWindow : _initialAllowNewWindows; }
            set
            {
                if (_loaded)
                {
                    _policyDelegate.AllowNewWindow = value;
                }
                else
                {
                    _initialAllowNewWindows = value;
                }
            }
        }
        #endregion IWebView-equivalent properties

        #region other public properties
        /// <summary>
        /// Gets or sets the application name exposed to the rendered HTML.
        /// </summary>
        public string ApplicationName
        {
            // Returns an empty string rather than null before the WebView exists; the setter
            // silently drops the value in that state.
            get { return _webViewChat == null ? string.Empty : _webViewChat.ApplicationNameForUserAgent; }
            set { if (_webViewChat != null) _webViewChat.ApplicationNameForUserAgent = value; }
        }

        /// <summary>
        /// Gets whether the browser is currently busy.
        /// </summary>
        public bool IsBusy
        {
            // Short-circuits on _loaded so the WebView is never touched before AwakeFromNib.
            get { return _loaded && _webViewChat.IsLoading; }
        }

        /// <summary>
        /// Gets whether the WebView Context Menu should be displayed or not
        /// </summary>
        public bool IsWebViewContextMenuEnabled { get; set; }
        #endregion other public properties

        #region other public members
        /// <summary>
        /// Gets or sets the document text.
        /// </summary>
        [Description("The HTML content to be displayed if no Url is specified.")]
        public string DocumentText
        {
            get
            {
                if (_loaded)
                {
                    try
                    {
                        // Any link in this chain may be null while a page is still loading; that
                        // case is logged and yields null instead of throwing.
                        return _webViewChat.MainFrame.DataSource.Representation.DocumentSource;
                    }
                    catch (NullReferenceException e)
                    {
                        quameVik.CoreFoundation.Common.LogException(e.ToString(), "ChatWebView.DocumentText");
                    }
                    return null;
                }
                else
                    return _initialText;
            }
            set
            {
                if (_loaded)
                {
                    // A null base URL means relative links in the HTML have nothing to resolve
                    // against.
                    _webViewChat.MainFrame.LoadHtmlString(value, null);
                }
                else
                {
                    _initialText = value;
                }
            }
        }

        /// <summary>
        /// Gets the document title.
        /// </summary>
        public string DocumentTitle { get; private set; }

        /// <summary>
        /// Determines whether the WebView has visited previous links.
        /// </summary>
        public bool CanGoBack
        {
            get { return _loaded && _webViewChat.BackForwardList.BackListCount > 0; }
        }

        /// <summary>
        /// Determines whether the WebView has previousely navigated backwards and can navigate forwards.
        /// </summary>
        public bool CanGoForward
        {
            get { return _loaded && _webViewChat.BackForwardList.ForwardListCount > 0; }
        }

        /// <summary>
        /// Gets or sets the user agent used to retrieve HTML pages.
        /// </summary>
        public string UserAgent
        {
            get { return _webViewChat == null ? string.Empty : _webViewChat.CustomUserAgent; }
            set { if (_webViewChat != null) _webViewChat.CustomUserAgent = value; }
        }

        /// <summary>
        /// Gets or sets the URL to be displayed.
        /// </summary>
        public Uri UriUrl
        {
            get
            {
                if (_loaded)
                {
                    Uri url;
                    var dataSource = _webViewChat.MainFrame.DataSource;
                    if (dataSource == null)
                        return null;
                    return Uri.TryCreate(dataSource.Request.Url.AbsoluteString, UriKind.Absolute, out url) ? url : null;
                }
                else
                {
                    return _initialUrl;
                }
            }
            set
            {
                // A null URL after load is only stored, not navigated, so it shows up again in the
                // getter only until the next load.
                if (_loaded && value != null)
                {
                    Navigate(value.AbsoluteUri);
                }
                else
                {
                    _initialUrl = value;
                }
            }
        }
        #endregion other public members

        #region private methods
        private void ReleaseDesignerOutlets()
        {
        }

        /// <summary>
        /// Runs from every constructor, so the defaults hold however the view is created;
        /// navigation, downloads and new windows start allowed, history starts off.
        /// </summary>
        private void Initialize()
        {
            _loaded = false;
            _initialBackForwardList = false;
            _initialAllowDownloads = true;
            _initialAllowNavigation = true;
            _initialAllowNewWindows = true;
            _initialText = string.Empty;

            IsWebViewContextMenuEnabled = false;
        }

        /// <summary>
        /// Initializes the WebKit members with default settings and subscribes to related notifications.
        /// </summary>
        private void InitializeWebKit()
        {
            // Created here rather than in the constructor so this.Frame already has its nib size
            // when it is copied below.
            _webViewChat = new WebView();

            // Setup delegates            
            _frameLoadDelegate = new ChatWebFrameLoadDelegate(this);
            // The policy delegate takes the buffered values, so settings made before load take
            // effect from the first request.
            _policyDelegate = new ChatWebPolicyDelegate(_initialAllowNavigation, _initialAllowDownloads, _initialAllowNewWindows);
            _uiDelegate = new ChatWebUIDelegate(this);
            _resourceLoadDelegate = new ChatWebResourceLoadDelegate();
            _webViewChat.PolicyDelegate = _policyDelegate;
            _webViewChat.FrameLoadDelegate = _frameLoadDelegate;
            _webViewChat.UIDelegate = _uiDelegate;
            _webViewChat.ResourceLoadDelegate = _resourceLoadDelegate;

            // Setup properties
            _webViewChat.SetFrameOrigin(new PointF(0, 0));
            _webViewChat.SetFrameSize(this.Frame.Size);
            _webViewChat.AutoresizesSubviews = true;
            _webViewChat.AutoresizingMask = (AppKit.NSViewResizingMask.WidthSizable | AppKit.NSViewResizingMask.HeightSizable);
            _webViewChat.GroupName = "WebViewGroup";
            _webViewChat.Preferences.JavaScriptCanOpenWindowsAutomatically = true;
            _webViewChat.Preferences.JavaEnabled = true;
            _webViewChat.Preferences.JavaScriptEnabled = true;
            _webViewChat.Preferences.PlugInsEnabled = true;
            AddSubview(_webViewChat);
            // The handler returns the sender, so a page asking for a new window loads into this
            // same view.
            _uiDelegate.CreateWebViewWithRequestHandler += new CreateWebViewFromRequest(uiDelegate_CreateWebViewWithRequest);
        }

        /// <summary>
        /// Reads the initial declarations from the Xib file and uses those to initialize the ChatWebView control.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            InitializeWebKit();

            // Must be set before Navigate or the DocumentText setter run, because both do nothing
            // while _loaded is false.
            _loaded = _webViewChat != null;

            if (_initialUrl != null)
            {
                Navigate(_initialUrl.AbsoluteUri);
            }
            else
            {  // If there was no initial URL, display the initial DocumentText property
                DocumentText = _initialText;
                // With no URL, the HTML string stands in for the first load, so the
                // initial-navigation allowance is turned off.
                _policyDelegate.AllowInitialNavigation = false;
            }
        }

        #endregion private methods

        internal void FileActionOperate(FileActionEventArgs args)
        {
            if (FileActionEventHandler != null)
            {
                FileActionEventHandler(args);
            }
        }

        internal void TextActionOperate(TextActionEventArgs args)
        {
            if (TextActionEventHandler != null)
            {
                TextActionEventHandler(args);
            }
        }

        #region public methods
        /// <summary>
        /// Navigates to a specific URI.
        /// </summary>
        /// <param name="urlStr">The HTTP URI to navigate to.</param>
        public void Navigate(string urlStr)
        {
            if (_loaded)
            {
                if (!Uri.IsWellFormedUriString(urlStr, UriKind.Absolute))
                    urlStr = "http://" + urlStr;

                // The timeout is 60 seconds.
                _webViewChat.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(urlStr), NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60));
                // The script object is set on every navigation, since each new page starts with a
                // fresh window object.
                _webViewChat.WindowScriptObject.SetValueForKey(new ChatJavaScriptObject(), new NSString("window.external"));
            }
        }

        /// <summary>
        /// Re-loads the current document in the WebKit control.
        /// </summary>
        public void Reload()
        {
            if (_loaded)
            {
                _webViewChat.MainFrame.Reload();
            }
        }

        /// <summary>
        /// Stops the WebKit control from loading.
        /// </summary>
        public void Stop()
        {
            if (_loaded && _webViewChat.IsLoading)
            {
                _webViewChat.MainFrame.StopLoading();
            }
        }

        /// <summary>
        /// Moves backwards through the WebView's navigation history.
        /// </summary>
        /// <returns>True if the WebView was previousely able to navigate backwards.</returns>
        public bool GoBack()
        {
            // Captured before moving, because afterwards the history counts describe the new
            // position.
            var result = CanGoBack;
            if (_loaded)
            {
                _webViewChat.GoBack();
            }
            return result;
        }

        /// <summary>
        /// Moves forwards through the WebView's navigation history.
        /// </summary>
        /// <returns>True if the WebView was previousely able to navigate forwards.</returns>
        public bool GoForward()
        {
            var result = CanGoForward;
            if (_loaded)
            {
                _webViewChat.GoForward();
            }
            return result;
        }

        /// <summary>
        /// Executes the specified JavaScript method in the currently loaded document.
        /// </summary>
        /// <param name="js">The JavaScript string to execute.</param>
        /// <returns>An object containing the result of the JavaScript method.</returns>
        public NSObject ExecuteJavaScript(string js)
        {
            // Script errors and exceptions are swallowed, so null means either no result or a
            // failure.
            if (_loaded)
            {
                try
                {
                    NSObject eval = null;
                    WebScriptObject wso = _webViewChat.WindowScriptObject;
                    if (wso != null)
                    {
                        eval = wso.EvaluateWebScript(js);
                    }
                    return eval;
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        #endregion public methods

        WebView uiDelegate_CreateWebViewWithRequest(WebView sender, NSUrlRequest request)
        {
            var url = (request == null ? string.Empty : request.Url.AbsoluteString);
            return sender;
        }
    }
}
