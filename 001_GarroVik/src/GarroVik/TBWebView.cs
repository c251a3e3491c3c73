using System;
using System.Web;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;
using WebKit;

namespace GarroVik
{
    /// <summary>
    /// The web view of the app's local pages. The page reaches it two ways: as the script object
    /// "TBWebView" (sendMessage with a JSON command, dispatched by a WebViewDelegate), and through
    /// "garrovik://" redirects that TBWebFrameLoadDelegate turns into the *Operate calls below.
    /// Either way the command ends in the handler the screen assigned; an unassigned handler makes
    /// it a no-op. CallWebScriptMethod calls a function of the page.
    /// </summary>
    [Register("TBWebView")]
    public class TBWebView : WebView
    {
        WebViewDelegate _webViewDelegate;

        public TBWebView()
        {
            Initialize();
        }

        public TBWebView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public TBWebView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            _webViewDelegate = new WebViewDelegate(this);
        }

        #region handlers

        public HitTestDelegate HitTestHandler { get { return _webViewDelegate.HitTestHandler; } set { _webViewDelegate.HitTestHandler = value; } }
        public DragOperationEventHandler DraggingOperation { get { return _webViewDelegate.DraggingOperation; } set { _webViewDelegate.DraggingOperation = value; } }
        public EventHandler PerformDragEventhandler { get { return _webViewDelegate.PerformDragEventhandler; } set { _webViewDelegate.PerformDragEventhandler = value; } }
        public FileActionDelegate FileActionEventHandler { get { return _webViewDelegate.FileActionEventHandler; } set { _webViewDelegate.FileActionEventHandler = value; } }
        public TextActionDelegate TextActionEventHandler { get { return _webViewDelegate.TextActionEventHandler; } set { _webViewDelegate.TextActionEventHandler = value; } }
        public AskContactDelegate AskContactEventHandler { get { return _webViewDelegate.AskContactEventHandler; } set { _webViewDelegate.AskContactEventHandler = value; } }
        public AskMessageDelegate AskMessageEventHandler { get { return _webViewDelegate.AskMessageEventHandler; } set { _webViewDelegate.AskMessageEventHandler = value; } }
        public AskFileUploadDelegate AskFileUploadEventHandler { get { return _webViewDelegate.AskFileUploadEventHandler; } set { _webViewDelegate.AskFileUploadEventHandler = value; } }
        public TriggerSMSDelegate TriggerSMSEventHandler { get { return _webViewDelegate.TriggerSMSEventHandler; } set { _webViewDelegate.TriggerSMSEventHandler = value; } }
        public TriggerDialDelegate TriggerDialEventHandler { get { return _webViewDelegate.TriggerDialEventHandler; } set { _webViewDelegate.TriggerDialEventHandler = value; } }
        public JsonDelegate GetSelectionEventHandler { get { return _webViewDelegate.GetSelectionEventHandler; } set { _webViewDelegate.GetSelectionEventHandler = value; } }
        public ShowSendSMSItemDelegate ShowSendSMSItemEventHandler { get { return _webViewDelegate.ShowSendSMSItemEventHandler; } set { _webViewDelegate.ShowSendSMSItemEventHandler = value; } }
        public AddRecipientDelegate AddRecipientEventHandler { get { return _webViewDelegate.AddRecipientEventHandler; } set { _webViewDelegate.AddRecipientEventHandler = value; } }
        public ClearAllDelegate ClearAllEventHandler { get { return _webViewDelegate.ClearAllEventHandler; } set { _webViewDelegate.ClearAllEventHandler = value; } }
        public TriggerNavigatingDelegate TriggerNavigatingEventHandler { get { return _webViewDelegate.TriggerNavigatingEventHandler; } set { _webViewDelegate.TriggerNavigatingEventHandler = value; } }
        public TriggerPageLoadedDelegate TriggerPageLoadedEventHandler { get { return _webViewDelegate.TriggerPageLoadedEventHandler; } set { _webViewDelegate.TriggerPageLoadedEventHandler = value; } }
        public JsonDelegate GetSelectDelFilesEventHandler { get { return _webViewDelegate.GetSelectDelFilesEventHandler; } set { _webViewDelegate.GetSelectDelFilesEventHandler = value; } }
        public JsonDelegate GetSelectDelSMSsEventHandler { get { return _webViewDelegate.GetSelectDelSMSsEventHandler; } set { _webViewDelegate.GetSelectDelSMSsEventHandler = value; } }
        public JsonDelegate FireFeedbackHandler { get { return _webViewDelegate.FireFeedbackHandler; } set { _webViewDelegate.FireFeedbackHandler = value; } }
        public JsonDelegate SMSActionHandler { get { return _webViewDelegate.SMSActionHandler; } set { _webViewDelegate.SMSActionHandler = value; } }
        public JsonDelegate TriggerNotificationDisturbHandler { get { return _webViewDelegate.TriggerNotificationDisturbHandler; } set { _webViewDelegate.TriggerNotificationDisturbHandler = value; } }
        public TriggerActiveDelegate TriggerActiveHandler { get { return _webViewDelegate.TriggerActiveHandler; } set { _webViewDelegate.TriggerActiveHandler = value; } }
        public DialogActionDelegate DialogActionHandler { get { return _webViewDelegate.DialogActionHandler; } set { _webViewDelegate.DialogActionHandler = value; } }
        public TriggerActiveDelegate NonRootActiveHandler { get { return _webViewDelegate.NonRootActiveHandler; } set { _webViewDelegate.NonRootActiveHandler = value; } }
        public JsonDelegate AskMessageSearchHandler { get { return _webViewDelegate.AskMessageSearchHandler; } set { _webViewDelegate.AskMessageSearchHandler = value; } }

        public bool AllowsRenderView { get { return _webViewDelegate.AllowsRenderView; } set { _webViewDelegate.AllowsRenderView = value; } }

        #endregion

        /// <summary>
        /// Loads a local page by its file path (ResourcesHelper.GetHtmlResource).
        /// </summary>
        public void LoadRequest(string path)
        {
            MainFrame.LoadRequest(new NSUrlRequest(NSUrl.FromFilename(path)));
        }

        public NSObject CallWebScriptMethod(string name, params NSObject[] arguments)
        {
            return WindowScriptObject.CallWebScriptMethod(name, arguments);
        }

        /// <summary>
        /// Called by the page as TBWebView.sendMessage_(json); a text that is no JSON object is
        /// logged and dropped.
        /// </summary>
        [Export("sendMessage:")]
        public void SendMessage(string json)
        {
            try
            {
                _webViewDelegate.Parse(JObject.Parse(json));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBWebView.SendMessage");
            }
        }

        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(ObjCRuntime.Selector selector)
        {
            return selector == null || selector.Name != "sendMessage:";
        }

        #region garrovik:// commands (TBWebFrameLoadDelegate)

        /// <summary>
        /// args is "operation=&lt;n&gt;;&lt;data&gt;"; the data goes on as JSON when it parses, else as text.
        /// </summary>
        public void TriggerPersonCenterOperate(string args)
        {
            string operation = args ?? "";
            string data = "";
            int split = operation.IndexOf(';');
            if (split >= 0)
            {
                data = operation.Substring(split + 1);
                operation = operation.Substring(0, split);
            }
            if (operation.StartsWith("operation=", StringComparison.OrdinalIgnoreCase))
                operation = operation.Substring("operation=".Length);
            TriggerActiveHandler?.Invoke(operation, toJson(data));
        }

        public void TriggerNotificationDisturb(string args)
        {
            TriggerNotificationDisturbHandler?.Invoke(toJson(HttpUtility.UrlDecode(args ?? "")));
        }

        public void FileActionOperate(FileActionEventArgs e)
        {
            FileActionEventHandler?.Invoke(e);
        }

        public void TextActionOperate(TextActionEventArgs e)
        {
            TextActionEventHandler?.Invoke(e);
        }

        public void AskMessageOperate(AskMessageActionEventArgs e)
        {
            AskMessageEventHandler?.Invoke(e);
        }

        public void AskContactOperate(string args)
        {
            AskContactEventHandler?.Invoke();
        }

        public void AskFileUploadOperate(AskFileUploadActionEventArgs e)
        {
            AskFileUploadEventHandler?.Invoke(e);
        }

        public void TriggerSMSOperate(string phone)
        {
            TriggerSMSEventHandler?.Invoke(phone);
        }

        public void GetSelectionOperate(string args)
        {
            GetSelectionEventHandler?.Invoke(toJson(HttpUtility.UrlDecode(args ?? "")));
        }

        public void ShowSendSMSItemOperate(string args)
        {
            ShowSendSMSItemEventHandler?.Invoke(args);
        }

        public void AddRecipientOperate(string args)
        {
            AddRecipientEventHandler?.Invoke(args);
        }

        public void ClearAllOperate()
        {
            ClearAllEventHandler?.Invoke();
        }

        public void TriggerNavigatingOperate(string url)
        {
            TriggerNavigatingEventHandler?.Invoke(url);
        }

        public void TriggerPageLoadedOperate(PageLoadedEventArgs e)
        {
            TriggerPageLoadedEventHandler?.Invoke(e);
        }

        public void GetSelectDelFiles(string args)
        {
            GetSelectDelFilesEventHandler?.Invoke(toJson(HttpUtility.UrlDecode(args ?? "")));
        }

        static JToken toJson(string text)
        {
            try
            {
                return JToken.Parse(text);
            }
            catch (Exception)
            {
                return new JValue(text);
            }
        }

        #endregion

        #region view

        public override NSView HitTest(CGPoint aPoint)
        {
            if (HitTestHandler != null)
                return HitTestHandler(aPoint);
            return base.HitTest(aPoint);
        }

        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            if (DraggingOperation != null)
                return DraggingOperation(sender);
            return base.DraggingEntered(sender);
        }

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            if (DraggingOperation != null)
                return DraggingOperation(sender);
            return base.DraggingUpdated(sender);
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            if (PerformDragEventhandler != null)
            {
                PerformDragEventhandler(sender, EventArgs.Empty);
                return true;
            }
            return base.PerformDragOperation(sender);
        }

        #endregion
    }
}
