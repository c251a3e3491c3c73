/*
 * Shows a prompt window whose body is the bundled Release.html page, through one shared controller
 * that ShareGuid creates lazily under a lock. Show stores the requested size and text and then
 * shows the window. On first display the nib loads and AwakeFromNib runs initControls, which sizes
 * and styles the window from those stored values, and then initWebView, which loads the page and
 * hooks its events. When the page reports its Release module ready, TriggerPageLoaded sends
 * language, height and a localized title back into the page through PC_API. Page navigations open
 * outside the window, operation "5" closes it, and Dispose clears the shared instance.
 */
using System;
using Foundation;
using AppKit;
using WebKit;
using CoreGraphics;
using SeldeVia;
using Newtonsoft.Json.Linq;


namespace GarroVik
{
    [Register("VersionPromptController")]
    public class VersionPromptController : NSWindowController
    {
        #region Constructors

        // Called when created from unmanaged code
        public VersionPromptController(IntPtr handle) : base(handle) { }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public VersionPromptController(NSCoder coder) : base(coder) { }

        // Call to load from the XIB/NIB file
        public VersionPromptController() : base("VersionPrompt")
        {
        }

        #endregion

        /// <summary>
        /// 导加载
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            using (var pool = new NSAutoreleasePool())
            {
                try
                {
                    // Both steps share one try, so an exception in initControls also skips
                    // initWebView; either failure is only logged.
                    initControls();
                    initWebView();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "VersionPromptController.AwakeFromNib");
                }
            }
        }

        /// <summary>
        /// 获取窗口
        /// </summary>
        public new VersionPrompt Window
        {
            // Reading base.Window loads the VersionPrompt nib if it is not loaded yet, which is
            // what runs AwakeFromNib; the cast assumes the nib's window is a VersionPrompt.
            get { return (VersionPrompt)base.Window; }
        }

        /// <summary>
        /// 获取共享实例
        /// </summary>
        public static VersionPromptController ShareGuid
        {
            get
            {
                // The lock keeps two threads from each creating an instance on first access; the
                // same instance is returned until Dispose clears it.
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new VersionPromptController();
                    }
                    return _instance;
                }
            }
        }

        #region 关闭

        /// <summary>
        /// 释放资源
        /// </summary>
        new public void Dispose()
        {
            // This hides NSObject.Dispose with new rather than overriding it, so the window is
            // closed and the shared instance cleared only when Dispose is called through a
            // VersionPromptController reference.
            Close();
            base.Dispose();
            // Clearing _instance makes the next ShareGuid read build a fresh controller, which
            // loads the nib again.
            if (_instance != null)
                _instance = null;
        }
        #endregion

        #region 变量

        static object _locker = new object();

        static VersionPromptController _instance;

        /// <summary>
        /// Size requested by Show; zero means initControls keeps the nib's size and the page is
        /// told the window's actual height.
        /// </summary>
        private float _windowWidth = 0f;
        private float _windowHeight = 0f;


        /// <summary>
        /// 记录按下的位置，用于拖动
        /// </summary>
        CGPoint _ptMouseDown = CGPoint.Empty;

        private string _content = "";

        #endregion

        #region 界面控件

        /// <summary>
        /// The label is written here only once the outlets are connected. The sizes are stored
        /// before ShowWindow because the first ShowWindow loads the nib and runs initControls,
        /// which reads them; AwakeFromNib runs once per nib load, so later calls do not resize the
        /// window.
        /// </summary>
        public void Show(string content, float width, float height)
        {
            if (lblTip != null)
                lblTip.StringValue = content;

            _windowWidth = width;
            _windowHeight = height;
            _content = content;
            ShowWindow(null);
        }

        /// <summary>
        /// 初始化相关
        /// </summary>
        private void initControls()
        {
            // Both dimensions must be non-zero to resize. The window is centered over the app's
            // main window, taken from MCController when it exists and from MWController otherwise.
            // Example: a parent frame at (100,100) sized 800x600 and a 400x300 request give left =
            // 100 + (800-400)/2 = 300 and top = 100 + (600-300)/2 = 250.
            if (_windowWidth != 0 && _windowHeight != 0)
            {
                viewMain.SetFrameSize(new CGSize(_windowWidth, _windowHeight));

                var r = (AppDelegate.Share.MCController == null ? AppDelegate.Share.MWController.MainWindow.Frame : AppDelegate.Share.MCController.Window.Frame);
                var left = r.Left + (r.Width - _windowWidth) / 2;
                var top = r.Top + (r.Height - _windowHeight) / 2;
                Window.SetFrame(new CGRect(left, top, _windowWidth, _windowHeight).ToInt(), true);
            }

            // Puts viewMain into the window's frame view behind its first subview, so it lies
            // under the other frame subviews; the frame view must already have at least one
            // subview.
            Window.ContentView.Superview.AddSubview(viewMain, NSWindowOrderingMode.Below, Window.ContentView.Superview.Subviews[0]);
            Window.AcceptsMouseMovedEvents = true;

            Window.MovableByWindowBackground = true;
            // Center moves the window to the middle of the screen after the frame set above,
            // keeping its size.
            Window.Center();
            ShouldCascadeWindows = false;
            Window.ContentView.WantsLayer = true;
            Window.ContentView.Layer.CornerRadius = 4;
            // Set after Center so viewMain covers the window's final size from the origin.
            viewMain.Frame = new CGRect(CGPoint.Empty, Window.Frame.Size);
            viewMain.WantsLayer = true;
            viewMain.Layer.CornerRadius = 4;

            webView.WantsLayer = true;
            webView.Layer.CornerRadius = 4;
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="theEvent"></param>
        public override void MouseDown(NSEvent theEvent)
        {
            // Anchor point in window coordinates; MouseDragged moves the window by the distance
            // from it.
            _ptMouseDown = theEvent.LocationInWindow;
            base.MouseDown(theEvent);
        }

        /// <summary>
        /// 鼠标拖动
        /// </summary>
        /// <param name="theEvent"></param>
        public override void MouseDragged(NSEvent theEvent)
        {
            // Dragging is handled only while the pointer's location hits something inside webView;
            // otherwise the event is dropped without calling base.
            if (webView.HitTest(theEvent.LocationInWindow) == null)
                return;
            var screenFrame = NSScreen.MainScreen.VisibleFrame;
            var winFrame = Window.Frame;
            //计算移动的位置
            var newOrigin = Window.Frame.Location;
            var ptMouseDown = theEvent.LocationInWindow;
            // Example: an anchor of (50,20) and a current point of (60,25) move the window origin
            // by (10,5).
            newOrigin.X += (ptMouseDown.X - _ptMouseDown.X);
            newOrigin.Y += (ptMouseDown.Y - _ptMouseDown.Y);
            //不超出屏幕顶部
            if ((newOrigin.Y + winFrame.Size.Height) > (screenFrame.Y + screenFrame.Height))
            {
                // Only the top edge is clamped: with a visible frame from Y 0 to 875 and a
                // 300-high window, an origin Y of 600 gives a top at 900, so Y becomes 575.
                newOrigin.Y = screenFrame.Y + (screenFrame.Height - winFrame.Height);
            }
            Window.SetFrameOrigin(newOrigin);
           
            base.MouseDragged(theEvent);
        }

        NSView webSNS_HitTest(CGPoint aPoint)
        {
            // Installed as the web view's hit-test hook. AppKit Y grows upward from the window
            // bottom, so Y at or above height minus 40 is the top 40-point strip (Y ≥ 260 for a
            // 300-high window), where the content view is returned instead of null.
            if (webView.Hidden)
                return null;
            CGRect frame = Window.Frame;
            if (aPoint.Y >= frame.Height - 40)
            {
                return Window.ContentView;
            }
            return null;
        }


        #region CallWeb

        /// <summary>
        /// 初始化web
        /// </summary>
        private void initWebView()
        {
            
            // Each page event handler is removed before being added, so a repeated call leaves one
            // subscription; HitTestHandler is only added.
            try
            {
                
                ((TBWebView)webView).LoadRequest(ResourcesHelper.GetHtmlResource("Release.html"));
                ((TBWebView)webView).TriggerPageLoadedEventHandler -= TriggerPageLoaded;
                ((TBWebView)webView).TriggerPageLoadedEventHandler += TriggerPageLoaded;
                ((TBWebView)webView).TriggerActiveHandler -= TriggerPersonalCenterHandler;
                ((TBWebView)webView).TriggerActiveHandler += TriggerPersonalCenterHandler;
                ((TBWebView)webView).TriggerNavigatingEventHandler -= TriggerNavigatingOperate;
                ((TBWebView)webView).TriggerNavigatingEventHandler += TriggerNavigatingOperate;

                ((TBWebView)webView).HitTestHandler += webSNS_HitTest;
                // Exposes this controller to the page's JavaScript under the name
                // MainWindowController.
                webView.WindowScriptObject.SetValueForKey(this, new NSString("MainWindowController"));

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PersonalCenter.initWebView");
            }

        }

        /// <summary>
        /// 页面加载
        /// </summary>
        private void TriggerPageLoaded(PageLoadedEventArgs args)
        {
            // Reacts only to the Release module once IsInit is false, comparing the name without
            // regard to case; the page then gets a Common_initEnv call carrying lang, height and
            // releaseTitle.
            try
            {
                //这个是当vm 初始化化以后才会调用
                //Common模式用于通用处理
                if (string.Compare(args.Module, "Release", true) == 0 && args.IsInit == false)
                {
                    JObject root = new JObject();
                    root.Add("lang", AirConfig.Share.CLanguageName);
                    // Falls back to the window's current height, truncated to int, when Show
                    // passed zero.
                    root.Add("height", _windowHeight == 0 ? (int)Window.Frame.Height : _windowHeight);
                    // The localized VersionPrompt_Title format gets "GarroVik Mac " followed by
                    // the version as its first argument.
                    root.Add("releaseTitle", string.Format(LocalizationExtensions.LocalString("VersionPrompt_Title"), string.Format("GarroVik Mac {0}", SeldeVia.Common.GetSoftVersion())));
                    webContactCallWebScript("Common_initEnv", root.ToString());

                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FileTransController.TriggerPageLoaded");
            }
        }

        /// <summary>
        /// 调用web端方法
        /// </summary>
        /// <param name="method"></param>
        /// <param name="json">格式化的json数据</param>
        private void webContactCallWebScript(string method, string json)
        {
            try
            {
                // The page's PC_API function receives the method name and the JSON text as two
                // string arguments; an empty method skips the call, and errors are logged rather
                // than thrown.
                if (!string.IsNullOrEmpty(method))
                {
                    ((TBWebView)webView).CallWebScriptMethod("PC_API", new Foundation.NSObject[] { new NSString(method), new NSString(json) });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "webContactCallWebScript");
            }
        }
        /// <summary>
        /// 导航，默认会调用浏览器打开
        /// </summary>
        /// <param name="args"></param>
        private void TriggerNavigatingOperate(string args)
        {
            // Non-empty navigation targets from the page go to AirHelper.OpenUrl instead of
            // loading in this window.
            if (args.IsNotEmpty())
            {
                AirHelper.OpenUrl(args, false);
            }
        }

        /// <summary>
        /// 处理web端操作，"5"为关闭窗口
        /// </summary>
        /// <param name="operation">操作</param>
        /// <param name="args">参数</param>
        private void TriggerPersonalCenterHandler(string operation, JToken args)
        {
            try
            {
                // Operation "5" closes the window; all other operations are ignored.
                if (operation == "5")
                {
                    Window.Close();
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PersonalCenter.TriggerPersonalCenterHandler");
            }
        }
        #endregion

        #region Outlets

        [Outlet]
        private NSButton btnStart { get; set; }

        [Outlet]
        private NSTextField lblTip { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        [Outlet]
        private NSTextView txtContent { get; set; }

        [Outlet]
        private NSView viewGuid { get; set; }

        [Outlet]
        private NSView viewMain { get; set; }

        [Outlet]
        private WebView webView { get; set; }

        /// <summary>
        /// Disposes each connected outlet and nulls it, with webView going before viewMain.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (btnStart != null)
            {
                btnStart.Dispose();
                btnStart = null;
            }
            if (lblTip != null)
            {
                lblTip.Dispose();
                lblTip = null;
            }
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (txtContent != null)
            {
                txtContent.Dispose();
                txtContent = null;
            }
            if (viewGuid != null)
            {
                viewGuid.Dispose();
                viewGuid = null;
            }
            if (webView != null)
            {
                webView.Dispose();
                webView = null;
            }
            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }
        }

        #endregion
    }
    #endregion
}
