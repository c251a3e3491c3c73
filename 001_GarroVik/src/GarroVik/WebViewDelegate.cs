/*
 * Routes JSON messages that name an "action" to callback fields set by the host. Parse reads the
 * action string, pulls typed values out of the message for some actions, and calls a private
 * helper for each action. Each helper invokes its delegate only if one is assigned, so a message
 * whose callback is unset is dropped without notice. Reading a missing field and any exception
 * thrown by a handler both end in one catch that logs a warning, so a bad message never leaves
 * Parse. The web view passed to the constructor is stored but never touched here.
 */
using AppKit;
using System;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GarroVik
{
    /// <summary>
    /// Signature for drag callbacks: it receives the dragging info and returns the drag operation
    /// to report.
    /// </summary>
    public delegate NSDragOperation DragOperationEventHandler (NSDraggingInfo sender);
    public class WebViewDelegate
    {
        /// <summary>
        /// Each callback is a plain public delegate field, not an event, so assigning with =
        /// replaces any earlier handler, and outside code can also invoke it directly.
        /// </summary>
        public EventHandler Activated;
        public HitTestDelegate HitTestHandler;
        public DragOperationEventHandler DraggingOperation;
        public EventHandler ClearEmailEventHandler;
        public SendEmailDelegate SendEmailEventHandler;
        public FileActionDelegate FileActionEventHandler;
        public TextActionDelegate TextActionEventHandler;
        public AskContactDelegate AskContactEventHandler;
        public AskMessageDelegate AskMessageEventHandler;
        public AskFileUploadDelegate AskFileUploadEventHandler;
        public TriggerSMSDelegate TriggerSMSEventHandler;
        public TriggerDialDelegate TriggerDialEventHandler;
        public JsonDelegate GetSelectionEventHandler;
        public ShowSendSMSItemDelegate ShowSendSMSItemEventHandler;
        public AddRecipientDelegate AddRecipientEventHandler;
        public ClearAllDelegate ClearAllEventHandler;
        public EventHandler PerformDragEventhandler;
        public TriggerNavigatingDelegate TriggerNavigatingEventHandler;
        public TriggerPageLoadedDelegate TriggerPageLoadedEventHandler;
        public JsonDelegate GetSelectDelFilesEventHandler;
        public JsonDelegate GetSelectDelSMSsEventHandler;
        /// <summary>
        /// This handler gets the whole message for three different actions, so it must read
        /// "action" itself to tell them apart.
        /// </summary>
        public JsonDelegate FireFeedbackHandler;
        public JsonDelegate SMSActionHandler;
        /// <summary>
        /// Gets the whole message for four actions (the disturb setting, both notification actions
        /// and friendAction), and must tell them apart by "action".
        /// </summary>
        public JsonDelegate TriggerNotificationDisturbHandler;
        /// <summary>
        /// Gets an operation string plus a token. For "triggerCropImage" the operation is fixed at
        /// "99" and the token is only the message's "data".
        /// </summary>
        public TriggerActiveDelegate TriggerActiveHandler;
        public DialogActionDelegate DialogActionHandler;
        public TriggerActiveDelegate NonRootActiveHandler;
        public JsonDelegate AskMessageSearchHandler;
        public JsonDelegate ClipboardActionHandler;


        public object WebView
        {
            get;
            private set;
        }
        

        public bool AllowsRenderView
        {
            get;
            set;
        }
        
        /// <summary>
        /// Keeps the web view reference as given. The setter is private, so it cannot change after
        /// construction.
        /// </summary>
        public WebViewDelegate (object webView)
        {
            WebView = webView;
        }


        /// <summary>
        /// Pick the branch from the "action" string, build any argument object from the other
        /// fields, and hand it to the matching helper. Fields each action needs must be present, or
        /// the read throws and the message is only logged.
        /// </summary>
        public void Parse (JObject json)
        {
            try
            {
                // A null message is ignored without logging.
                if (json != null)
                {
                    // A message with no "action" key throws here and ends in the catch below.
                    var action = json ["action"].ToObject<string>();
                    switch (action)
                    {
                        case "dialogAction":
                            DialogActionOperate(json);
                            break;
                        case "feedbackFileAction":
                        case "sendFeedback":
                        case "triggerWebviewResize":
                            FireFeedbackAction (json);
                            break;
                        case "fileAction":
                        case "emailFileAction":
                            // The int cast accepts any number, even one that matches no named
                            // operation. The third argument is always empty for both file actions.
                            FileActionOperate(new FileActionEventArgs(json ["id"].ToObject<string>(), (WebFileAction)json ["operation"].ToObject<int>(), String.Empty));
                            break;
                        case "textAction":
                            // Needs "id", "operation" and "content". If any is absent, the read
                            // throws before the handler runs.
                            TextActionOperate(new TextActionEventArgs(json ["id"].ToObject<string>(), (WebTextAction)json ["operation"].ToObject<int>(), json["content"].ToObject<string>(), String.Empty));
                            break;
                        case "askMessageData":
                            // "time" is read as a long and "count" as an int. A value that cannot
                            // convert throws and is only logged.
                            AskMessageOperate(new AskMessageActionEventArgs((WebAskMessageAction)json ["order"].ToObject<int>(), json ["time"].ToObject<long>(), json ["count"].ToObject<int>(), string.Empty));
                            break;
                        case "askContactData":
                            AskContactOperate();
                            break;
                        case "askFileUploadData":
                            // Reuses the message-action enum for the order of file-upload data,
                            // with the same three fields as askMessageData.
                            AskFileUploadOperate(new AskFileUploadActionEventArgs((WebAskMessageAction)json ["order"].ToObject<int>(), json ["time"].ToObject<long>(), json ["count"].ToObject<int>(), String.Empty));
                            break;
                        case "triggerSMSAction":
                            TriggerSMSOperate(json ["phone"].ToObject<string> ());
                            break;
                        case "triggerDialAction":
                            TriggerDialOperate(json ["phone"].ToObject<string> ());
                            break;
                        case "getSelectContacts":
                            // Only the "data" token is passed on. If "data" is absent, the handler
                            // receives null instead of an error.
                            GetSelectionOperate(json["data"]);
                            break;
                        // Message mult select
                        case "showSendSMSItem":
                            // Fields in the message are ignored; the handler always gets an empty
                            // string.
                            ShowSendSMSItemOperate(String.Empty);
                            break;
                        case "addRecipient":
                            AddRecipientOperate(String.Empty);
                            break;
                        case "clearAll":
                            ClearAllOperate();
                            break;

                        case "triggerNavigating":
                            TriggerNavigatingOperate(json["url"].ToObject<string>());
                            break;
                        case "triggerPageLoaded":
                            // Value returns null both when "module" is missing and when it is JSON
                            // null, so such a message is skipped. Once "module" is present,
                            // "isInit" must also be present.
                            if (json.Value<string>("module") != null)
                            {
                                TriggerPageLoadedOperate(new PageLoadedEventArgs(json ["isInit"].ToObject<bool> (), json ["module"].ToObject<string> ()));
                            }
                            break;
                        case "getSelectDelFiles":
                            GetSelectDelFiles(json["data"]);
                            break;
                        case "getSelectDelSMSs":
                            GetSelectDelSMSs(json["data"]);
                            break;
                        // These four actions reach the same handler with the whole message. The
                        // duplicated case blocks do the same thing.
                        case "notificationDisturbSetting":
                            TriggerNotificationDisturb(json);
                            break;
                        case "notificationAction":
                        case "appNotificationAction":
                            TriggerNotificationDisturb(json);
                            break;
                        case "friendAction":
                            TriggerNotificationDisturb(json);
                            break;
                        case "nonRootAction":
                            // "operation" is read as a string, so a numeric operation arrives as
                            // its text form.
                            NonRootActiveOperate(json ["operation"].ToObject<string>(),json);
                            break;
                        case "triggerActive":
                            TriggerActiveOperate(json ["operation"].ToObject<string>(), json);
                            break;
                        case "triggerCropImage":
                            // Crop requests go through the active-trigger callback with a fixed
                            // operation code and only the "data" token.
                            TriggerActiveOperate("99", json["data"]);
                            break;
                        case "sendEmail":
                            // "email", "topic" and "content" are all required. A missing one
                            // throws and no email event is raised.
                            SendEmailOperate(new SendEmailEventArgs(json ["email"] .ToObject<string>(), json ["topic"].ToObject<string> (), json ["content"].ToObject<string> ()));
                            break;
                        case "clearEmailFile":
                            ClearEmailOperate();
                            break;
                        case "askMessageSearchData":
                            askMessageSearchData(json);
                            break;
                        case "clipboardAction":
                            clipboardAction(json);
                            break;
                        case "smsAction":
                            // Invoked inline without a helper method, and passed the whole
                            // message.
                            SMSActionHandler?.Invoke(json);
                            break;
                        // Unknown actions, and an action that is explicitly null, are ignored
                        // without logging.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Handlers run inside the try, so their exceptions are caught and logged here too,
                // under a fixed label.
                Log.Warning (ex, "TBWebView.SendMessage");
            }
        }
        /// <summary>
        /// Public, unlike the other helpers, so host code can raise the non-root callback without
        /// building a JSON message.
        /// </summary>
        public void NonRootActiveOperate (string operation, JToken args)
        {
            NonRootActiveHandler?.Invoke(operation, args);
        }

        //剪切板
        private void clipboardAction(JToken args) 
        {
            // Like every helper below, this does nothing while its delegate is unassigned.
            ClipboardActionHandler?.Invoke(args);
        }

        private void askMessageSearchData(JToken args)
        {
            AskMessageSearchHandler?.Invoke(args);
        }

        private void ClearEmailOperate ()
        {
            // Raised with this instance as sender and empty event args, following the standard
            // EventHandler pattern.
            ClearEmailEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void SendEmailOperate (SendEmailEventArgs args)
        {
            SendEmailEventHandler?.Invoke(args);
        }

        private void FileActionOperate (FileActionEventArgs args)
        {
            FileActionEventHandler?.Invoke(args);
        }

        private void TextActionOperate(TextActionEventArgs args)
        {
            TextActionEventHandler?.Invoke(args);
        }

        private void DialogActionOperate(JToken args)
        {
            DialogActionHandler?.Invoke(args);
        }

        private void AskContactOperate()
        {
            // Takes no arguments; nothing from the askContactData message is forwarded.
            AskContactEventHandler?.Invoke();
        }

        private void AskMessageOperate (AskMessageActionEventArgs args)
        {
            AskMessageEventHandler?.Invoke(args);
        }

        private void AskFileUploadOperate (AskFileUploadActionEventArgs args)
        {
            AskFileUploadEventHandler?.Invoke(args);
        }
        
        private void TriggerSMSOperate (string args)
        {
            TriggerSMSEventHandler?.Invoke(args);
        }

        private void TriggerDialOperate (string args)
        {
            // Receives the raw "phone" string unchanged; the format is not checked here.
            TriggerDialEventHandler?.Invoke(args);    
        }

        private void GetSelectionOperate(JToken args)
        {
            GetSelectionEventHandler?.Invoke(args);
        }

        private void FireFeedbackAction (JToken args)
        {
            FireFeedbackHandler?.Invoke(args);
        }
        // Message mult select, show
        private void ShowSendSMSItemOperate (string args)
        {
            ShowSendSMSItemEventHandler?.Invoke(args);
        }

        private void AddRecipientOperate (string args)
        {
            AddRecipientEventHandler?.Invoke(args);
        }

        private void ClearAllOperate ()
        {
            // Takes no arguments; the clearAll message carries nothing to forward.
            ClearAllEventHandler?.Invoke();
        }

        private void TriggerNotificationDisturb (JToken args)
        {
            TriggerNotificationDisturbHandler?.Invoke(args);
        }
        
        private void TriggerActiveOperate (string operation, JToken args)
        {
            TriggerActiveHandler?.Invoke (operation, args);
        }

        private void TriggerNavigatingOperate (string args)
        {
            TriggerNavigatingEventHandler?.Invoke(args);
        }

        private void TriggerPageLoadedOperate(PageLoadedEventArgs args)
        {
            // Reached only after Parse has confirmed that "module" is non-null.
            TriggerPageLoadedEventHandler?.Invoke(args);
        }

        private void GetSelectDelFiles(JToken args)
        {
            GetSelectDelFilesEventHandler?.Invoke(args);
        }

        private void GetSelectDelSMSs(JToken args)
        {
            // Receives only the message's "data" token, which is null when the key is absent.
            GetSelectDelSMSsEventHandler?.Invoke(args);
        }

    }
}
