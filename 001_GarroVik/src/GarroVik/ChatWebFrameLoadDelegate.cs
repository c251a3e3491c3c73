using System;
using System.Xml.Xsl;
using Foundation;
using WebKit;
using quameVik.CoreFoundation;
using quameVik.Android;
using AppKit;

namespace GarroVik
{
	public class ChatWebFrameLoadDelegate:WebFrameLoadDelegate{

		/// <summary>
		/// Set before the page loads. FinishedLoad calls this function on every finished frame
		/// load, and a null or empty value skips the call.
		/// </summary>
		internal string ScriptMethod{get;set;}
		internal NSObject[] ScriptParams{ get; set;}
		ChatWebView _owner;
		public ChatWebFrameLoadDelegate (ChatWebView webView){
			_owner = webView;
		}

		#region ChatWebView WebFrameLoadDelegate的几个关键方法
		public override void FinishedLoad (WebView sender, WebFrame forFrame)
		{
			try{
			if(!string.IsNullOrEmpty(this.ScriptMethod)){
				sender.WindowScriptObject.CallWebScriptMethod(this.ScriptMethod,this.ScriptParams);
			}
			}catch(Exception ex){
				Common.LogException(ex.ToString(),"ChatWebFrameLoadDelegate.FinishedLoad");
			}
		}

		public override void WindowScriptObjectAvailable (WebView webView, WebScriptObject windowObject)
		{
			
			// Runs for each new window object, so every reload gets a new bridge instance rather
			// than the static ChatJavaScriptObject.Instance.
			windowObject.SetValueForKey(new ChatJavaScriptObject(), new NSString("external"));

		}

		#region ChatWebView WebFrameLoadDelegate的几个可以忽略的方法
		public override void FailedLoadWithError (WebView sender, NSError error, WebFrame forFrame)
		{
		}

		public override void FailedProvisionalLoad (WebView sender, NSError error, WebFrame forFrame)
		{
		}

		public override void StartedProvisionalLoad (WebView sender, WebFrame forFrame)
		{
		}
		#endregion
		#region WillPerformClientRedirect
		public override void WillPerformClientRedirect (WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame)
		{
			if(toUrl==null)
				return ;
			string surl=toUrl.AbsoluteString;
			if(string.IsNullOrEmpty(surl))
				return ;
			
			try{
				string strKey=string.Empty;
				if(surl.StartsWith("garrovik://fileAction",StringComparison.InvariantCultureIgnoreCase))
				{
					strKey="garrovik://fileAction?";
					string strAct = surl.Substring(strKey.Length);
					OperateFileAction(strAct);
				}else if(surl.StartsWith("garrovik://textAction",StringComparison.InvariantCultureIgnoreCase)){
					strKey="garrovik://textAction?";
					string strAct = surl.Substring(strKey.Length);
					OperateTextAction(strAct);
				}
				else if(surl.StartsWith("garrovik://uploadAction",StringComparison.InvariantCultureIgnoreCase)){
					//上传一个文件或者图片
					strKey = "garrovik://uploadAction?";
					string strAct = surl.Substring(strKey.Length);
				}
				else if(surl.StartsWith("garrovik://askContactData",StringComparison.InvariantCultureIgnoreCase)){
					//请求加载数据
					strKey="garrovik://askContactData?";
					string strAct=surl.Substring(strKey.Length);
				}		
			}catch(Exception ex){
				
				Common.LogException(ex.ToString(),"ChatWebFrameLoadDelegate.WillPerformClientRedirect");
			}
		}

		private void OperateFileAction(string actStr){
			// Parameters are positional: there must be exactly two non-empty parts, the first read
			// as id=... and the second as operation=N. The key names are stripped by length, not
			// checked, and any other part count is ignored without an event.
			string[]args=actStr.Split(new char[]{'&'},StringSplitOptions.RemoveEmptyEntries);
			if(args.Length==2){
				string actionText;
				ChatFileAction action=ChatFileAction.unknown;
				string strOperator=args[1].Substring("operation=".Length);
				int opt=0;;
				// Text that does not parse leaves opt at 0, which falls to the unknown action with
				// the invalid-operation label, and the event is still raised. Example:
				// "id=42&operation=2" gives sid "42" and openFile.
				int.TryParse(strOperator,out opt);
				if(opt==1){
					action = ChatFileAction.deleteFile;
					actionText="删除文件（删除记录和源文件）";
				}else if(opt==2){
					action = ChatFileAction.openFile;
					actionText="打开文件";
				}else if(opt==3){
					action = ChatFileAction.openFolder;
					actionText="打开文件夹";
				}else if(opt==4){
					action = ChatFileAction.copyFile;
					actionText="复制文件";
				}else if(opt==5){
					action = ChatFileAction.savetoFile;
					actionText="文件另存为";
				}else{
					actionText="无效操作";
				}

				string sid=args[0].Substring("id=".Length);
				FileActionEventArgs eventArgs=new FileActionEventArgs(sid,action,actionText);
				this._owner.FileActionOperate(eventArgs);
			}
		}

		private void OperateTextAction(string actStr){
			// Unlike file actions, the three parts carry no key names: id, numeric operation, then
			// the text, which is passed on unchanged. Example: "m7&3&hello" raises searchGoogle
			// for id "m7" with text "hello". A part count other than three raises nothing.
			string[]args=actStr.Split(new char[]{'&'},StringSplitOptions.RemoveEmptyEntries);
			if(args.Length==3){
				string text;
				ChatTextAction action = ChatTextAction.unknown;
				int nOperator=0;
				int.TryParse(args[1],out nOperator);
				if(nOperator==1){
					action = ChatTextAction.openLink;
					text="打开链接";
				}else if(nOperator==2){
					action = ChatTextAction.copyText;
					text="拷贝";
				}else if(nOperator==3){
					action = ChatTextAction.searchGoogle;
					text="Google搜索";
				}else if(nOperator==4){
					action=ChatTextAction.deleteText;
					text="删除";
				}else{
					text="无效操作";
				}
				TextActionEventArgs eventArgs=new TextActionEventArgs(args[0],action,args[2],text);
				this._owner.TextActionOperate(eventArgs);
			}
		}
		#endregion

		#endregion
	}
}
