/*
 * Exposes one native method, SendMessage:, to page script through WebKit's legacy scripting
 * bridge. The static webScriptNameForSelector and isSelectorExcludedFromWebScript callbacks
 * whitelist only that selector and publish it under the plain name SendMessage.
 * isKeyExcludedFromWebScript hides every property from script, and ChatWebFrameLoadDelegate
 * installs an instance of this class as window.external.
 */
using System;
using System.Xml.Xsl;
using System.Web;
using Foundation;
using WebKit;
using AppKit;
using ObjCRuntime;
using quameVik.CoreFoundation;

namespace GarroVik
{
	public class ChatJavaScriptObject:NSObject{

		/// <summary>
		/// Cached so both static callbacks compare against the same selector that the Export
		/// attribute on SendMessage registers.
		/// </summary>
		static readonly Selector _selMessage = new Selector("SendMessage:");
		static readonly ChatJavaScriptObject _instance = new ChatJavaScriptObject();

		public static ChatJavaScriptObject Instance {
			get{ return _instance;}
		}

		public ChatJavaScriptObject(){}
		#region ChatWebView Blank.html的JS脚本对应用户交互出发的回调的C#部分代码
		[Export("SendMessage:")]
		public void SendMessage (string msg)
		{
		}
		#endregion
		[Export("webScriptNameForSelector:")]
		public static string webScriptNameForSelector(Selector sel){
			if(sel==_selMessage){
				return "SendMessage";
			}
			return String.Empty;
		}

		[Export("isSelectorExcludedFromWebScript:")]
		public static bool isSelectorExcludedFromWebScript(Selector sel){
			if(sel==_selMessage)
				return false;
			return true;
		}

		[Export("isKeyExcludedFromWebScript:")]
		public static bool isKeyExcludedFromWebScript(string name){
			return true;
		}

		public override bool RespondsToSelector (Selector sel){
			return base.RespondsToSelector(sel);
		}
	}
}
