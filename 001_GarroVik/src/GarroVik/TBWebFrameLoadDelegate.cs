using System;

using WebKit;
using Foundation;

using quameVik.CoreFoundation;
using System.Web;

namespace GarroVik
{
    public class TBWebFrameLoadDelegate : WebFrameLoadDelegate
    {
        public TBWebFrameLoadDelegate() : base () {}

        public override void WillPerformClientRedirect(WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame)
        {
            // A missing URL, or one with an empty absolute string, is ignored without logging.
            if(null == toUrl)
            {
                return;
            }

            string url = toUrl.AbsoluteString;
            if(string.IsNullOrEmpty(url))
            {
                return;
            }

            try
            {
                if (url.StartsWith("garrovik://fileAction", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://fileAction?".Length);
                    // The cast throws InvalidCastException if the sender is not a TBWebView; that
                    // is also caught and logged below.
                    OperateFileAction((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://textAction", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://textAction?".Length);
                    OperateTextAction((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://askMessageData", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://askMessageData?".Length);
                    OperateAskMessage((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://askContactData", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://askContactData?".Length);
                    OperateAskContactData((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://askFileUploadData", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://askFileUploadData?".Length);
                    OperateAskFileUploadData((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://triggerSMSAction", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://triggerSMSAction?".Length);
                    OperateTriggerSms((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://getSelectContacts", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://getSelectContacts?".Length);
                    OperateGetSelection((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://showSendSMSItem", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://showSendSMSItem?".Length);
                    OperateShowSendSMSItem((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://addRecipient", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://addRecipient?".Length);
                    OperateAddRecipient((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://clearAll", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://clearAll?".Length);
                    // The query text is cut out here but not used, because OperateClearAll takes
                    // no arguments.
                    OperateClearAll((TBWebView)sender);
                }
                else if (url.StartsWith("garrovik://triggerNavigating", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://triggerNavigating?".Length);
                    OperateTriggerNavigating((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://triggerPageLoaded", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://triggerPageLoaded?".Length);
                    OperateTriggerPageLoaded((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://getSelectDelFiles", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://getSelectDelFiles?".Length);
                    OperateGetSelectDelFiles((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://notificationDisturbSetting?", StringComparison.OrdinalIgnoreCase))
                {
                    string actStr = url.Substring("garrovik://notificationDisturbSetting?".Length);
                    OnNotificationDisturb((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://triggerActive?"))
                {
                    string actStr = url.Substring("garrovik://triggerActive?".Length);
                    OnPersonalCenterOperate((TBWebView)sender, actStr);
                }
                else if (url.StartsWith("garrovik://triggerCropImage?"))
                {
                    string actStr = url.Substring("garrovik://triggerCropImage?".Length);
                    // Only this branch URL-decodes its payload. The decoded text gets
                    // "operation=99;" in front and takes the same path as triggerActive: "a%3Db"
                    // reaches TriggerPersonCenterOperate as "operation=99;a=b".
                    actStr = "operation=99;" +  HttpUtility.UrlDecode(actStr);
                    OnPersonalCenterOperate((TBWebView)sender, actStr);
                }
            }
            catch (Exception ex)
            {
                // The redirect is dropped after logging, tagged with this method's name.
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "TBWebFrameLoadDelegate.WillPerformClientRedirect");
            }
        }

        #region 调用用户中心js

        private void OnPersonalCenterOperate(TBWebView webView, string args)
        {
            webView.TriggerPersonCenterOperate(args);
        }
        #endregion

        private void OnNotificationDisturb(TBWebView webView, string actStr)
        {
            webView.TriggerNotificationDisturb(actStr);
        }

        private void OperateFileAction(TBWebView webView, string actStr)
        {
            // Lowercasing covers the whole string, so the id reaches the event args lowercased
            // too. Empty segments are dropped, so "id=1&&operation=2" still gives two parts.
            string[] args = actStr.ToLowerInvariant().Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            // Input that does not split into exactly two parts is ignored without logging.
            if (null != args && args.Length == 2)
            {
                ChatFileAction type = ChatFileAction.unknown;
                string typeString = string.Empty;

                // Fields are read by position, and Substring skips only the key's length without
                // checking its name. "id=ab&operation=9" gives id "ab" and operation 9, which is
                // download; a second part shorter than ten characters throws and is logged.
                string operationString = args[1].Substring("operation=".Length);
                int operation = 0;
                // If parsing fails, operation stays 0 and falls through to the unknown branch.
                int.TryParse(operationString, out operation);

                if (operation == 1)
                {
                    type = ChatFileAction.deleteFile;
                    typeString = "删除文件（删除记录和源文件）";
                }
                else if (operation == 2)
                {
                    type = ChatFileAction.openFile;
                    typeString = "打开文件";
                }
                else if (operation == 3)
                {
                    type = ChatFileAction.openFolder;
                    typeString = "打开文件夹";
                }
                else if (operation == 4)
                {
                    type = ChatFileAction.copyFile;
                    typeString = "复制文件";
                }
                else if (operation == 5)
                {
                    type = ChatFileAction.savetoFile;
                    typeString = "文件另存为";
                }
                else if (operation == 6)
                {
                    type = ChatFileAction.cancelUpload;
                    typeString = "取消上传";
                }
                else if (operation == 7)
                {
                    type = ChatFileAction.stopUplad;
                    typeString = "停止上传";
                }
                else if (operation == 8)
                {
                    type = ChatFileAction.renewUpload;
                    typeString = "重新上传";
                }
                else if (operation == 9)
                {
                    type = ChatFileAction.download;
                    typeString = "离线下载";
                }
                else
                {
                    type = ChatFileAction.unknown;
                    typeString = "无效操作";
                }

                // The ChatFileAction value is cast to WebFileAction through its underlying number.
                FileActionEventArgs e = new FileActionEventArgs(args[0].Substring("id=".Length), (WebFileAction)type, typeString);
                webView.FileActionOperate(e);
            }
        }

        private void OperateTextAction(TBWebView webView, string actStr)
        {
            // The content is lowercased with the rest. Content containing '&' splits into more
            // than three parts, so the whole action is dropped.
            string[] args = actStr.ToLowerInvariant().Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            if (null != args && args.Length == 3)
            {
                ChatTextAction type = ChatTextAction.unknown;
                string typeString = string.Empty;             

                string operationString = args[1].Substring("operation=".Length);
                int operation = 0;
                int.TryParse(operationString, out operation);

                if (operation == 1)
                {
                    type = ChatTextAction.openLink;
                    typeString = "打开链接";
                }
                else if (operation == 2)
                {
                    type = ChatTextAction.copyText;
                    typeString = "拷贝";
                }
                else if (operation == 3)
                {
                    type = ChatTextAction.searchGoogle;
                    typeString = "Google搜索";
                }
                else if (operation == 4)
                {
                    type = ChatTextAction.deleteText;
                    // This label comes from the localized-string lookup; the other labels are
                    // fixed literals.
                    typeString = tbCommon.GetLocalStrings("Common_Delete");
                }
                else
                {
                    // type keeps its initial unknown value here.
                    typeString = "无效操作";
                }

                // The text is whatever follows the first eight characters of the third part.
                TextActionEventArgs e = new TextActionEventArgs(args[0].Substring("id=".Length), (WebTextAction)type, args[2].Substring("content=".Length), typeString);
                webView.TextActionOperate(e);
            }
        }

        private void OperateAskMessage(TBWebView webView, string actStr)
        {
            // Positional layout: time first, count second, order third.
            string[] args = actStr.ToLowerInvariant().Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            if (null != args && args.Length == 3)
            {
                ChatAskMessageAction type = ChatAskMessageAction.unknown;
                string typeString = string.Empty;                

                string operationString = args[2].Substring("order=".Length);
                int operation = 0;
                int.TryParse(operationString, out operation);

                int count = 0;
                long time = 0;

                // The order number is cast without a range check, so any integer becomes a
                // ChatAskMessageAction. Only afterTime and beforTime get a specific label, but the
                // event is raised for every value.
                type = (ChatAskMessageAction)operation;
                if (type == ChatAskMessageAction.afterTime)
                {
                    typeString = "加载依据时间之后数据";
                }
                else if (type == ChatAskMessageAction.beforTime)
                {
                    typeString = "加载依据时间之前数据";
                }
                else
                {
                    typeString = "无效操作";
                }

                operationString = args[0].Substring("time=".Length);
                // If parsing fails, time stays 0; count below likewise stays 0.
                long.TryParse(operationString, out time);
                
                operationString = args[1].Substring("count=".Length);
                int.TryParse(operationString, out count);

                AskMessageActionEventArgs e = new AskMessageActionEventArgs((WebAskMessageAction)type, time, count, typeString);
                webView.AskMessageOperate(e);
            }          
        }

        private void OperateAskContactData(TBWebView webView, string actStr)
        {
            // Passes the query text raw: it is not split and keeps its original case.
            webView.AskContactOperate(actStr);            
        }

        private void OperateAskFileUploadData(TBWebView webView, string actStr)
        {
            // Same three-part time, count, order parsing as OperateAskMessage; only the event-args
            // type and the target method differ.
            string[] args = actStr.ToLowerInvariant().Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            if (null != args && args.Length == 3)
            {
                ChatAskMessageAction type = ChatAskMessageAction.unknown;
                string typeString = string.Empty;

                string operationString = args[2].Substring("order=".Length);
                int operation = 0;
                int.TryParse(operationString, out operation);

                int count = 0;
                long time = 0;

                type = (ChatAskMessageAction)operation;
                if (type == ChatAskMessageAction.afterTime)
                {
                    typeString = "加载依据时间之后数据";
                }
                else if (type == ChatAskMessageAction.beforTime)
                {
                    typeString = "加载依据时间之前数据";
                }
                else
                {
                    typeString = "无效操作";
                }

                operationString = args[0].Substring("time=".Length);
                long.TryParse(operationString, out time);

                operationString = args[1].Substring("count=".Length);
                int.TryParse(operationString, out count);

                AskFileUploadActionEventArgs e = new AskFileUploadActionEventArgs((WebAskMessageAction)type, time, count, typeString);
                webView.AskFileUploadOperate(e);
            }
        }       

        private void OperateTriggerSms(TBWebView webView, string actStr)
        {
            // Nothing is split here: the result is everything after the first six characters,
            // lowercased, so "phone=12&x=1" becomes "12&x=1". Text shorter than six characters
            // throws, and the throw is logged.
            string phone = actStr.ToLowerInvariant().Substring("phone=".Length);            
            webView.TriggerSMSOperate(phone);
        }

        private void OperateGetSelection(TBWebView webView, string actStr)
        {
            // Like the next three forwarders and OperateGetSelectDelFiles, this passes the query
            // text unchanged.
            webView.GetSelectionOperate(actStr);
        }

        private void OperateShowSendSMSItem(TBWebView webView, string actStr)
        {
            webView.ShowSendSMSItemOperate(actStr);
        }

        private void OperateAddRecipient(TBWebView webView, string actStr)
        {
            webView.AddRecipientOperate(actStr);
        }

        private void OperateClearAll(TBWebView webView)
        { 
            webView.ClearAllOperate();
        }

        private void OperateTriggerNavigating(TBWebView webView, string actStr)
        {
            // Everything after "url=" is passed whole, '&' included, in its original case.
            string url = actStr.Substring("url=".Length);
            webView.TriggerNavigatingOperate(url);
        }

        private void OperateTriggerPageLoaded(TBWebView webView, string actStr)
        {
            // Positional layout: the isinit flag first, the module name second, both lowercased.
            string[] args = actStr.ToLowerInvariant().Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            if (null != args && args.Length == 2)
            {            
                string operationString = args[0].Substring("isinit=".Length);
                int operation = 0;
                int.TryParse(operationString, out operation);

                operationString = args[1].Substring("module=".Length);

                // isInit is true only when the flag parses to exactly 1; "isinit=true" fails to
                // parse, so it becomes false.
                PageLoadedEventArgs e = new PageLoadedEventArgs(operation == 1, operationString);
                webView.TriggerPageLoadedOperate(e);
            }
        }

        private void OperateGetSelectDelFiles(TBWebView webView, string actStr)
        {
            webView.GetSelectDelFiles(actStr);
        }
    }
}
