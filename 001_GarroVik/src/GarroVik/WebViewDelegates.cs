/*
 * Delegates and a view subclass for the legacy WebKit WebView, plus event-argument types.
 * TBWebUIDelegate trims the context menu to copy items, and tbCanMoveWebView lets clicks drag the
 * window and lets a handler override hit testing. tbWebFrameLoadDelegateForFeedback turns load
 * stages into events and intercepts redirects to the garrovik scheme to open links, close the
 * window or raise OnPerformClientRedirect; it can also resize the window to fit the loaded page.
 * tbUIWebViewDelegate keeps new-window requests in the same view and returns no menu items. The
 * remaining classes only carry values set through their constructors.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ImageIO;
using WebKit;
using CoreGraphics;
using WebKit;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SeldeVia;
using UserNotifications;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
	public class TBWebUIDelegate : WebUIDelegate
	{
		/// <summary>
		/// Builds a fresh menu and ignores defaultMenuItems. Copy appears only when
		/// WebElementIsSelected reads as "1", and Copy Image only when the element carries an image
		/// URL; for plain unselected text the array is empty.
		/// </summary>
		public override NSMenuItem[] UIGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
		{
			List<NSMenuItem> tmpItems = new List<NSMenuItem> ();
			NSValue isSeleted = forElement.ObjectForKey (new NSString ("WebElementIsSelected")) as NSValue;

			if (string.Compare (isSeleted.ToString (), "1") == 0)
				tmpItems.Add (menuItemWithTag (WebMenuItemTag.Copy, null, forElement));

			if (forElement.ObjectForKey (new NSString ("WebElementImageURL")) as NSUrl != null)
				tmpItems.Add (menuItemWithTag (WebMenuItemTag.CopyImageToClipboard, null, forElement));

			return tmpItems.ToArray ();
		}

		/// <summary>
		/// Unlisted tags return null. Items with a selector and a null target go through the
		/// responder chain. The link and image items instead copy in their own Activated handler,
		/// using the element dictionary stored as RepresentedObject.
		/// </summary>
		NSMenuItem menuItemWithTag (WebMenuItemTag tag, NSObject target, NSObject representedObject)
		{
			NSMenuItem result = new NSMenuItem {
				Tag = (int)tag,
				Target = target,
				RepresentedObject = representedObject,
			};

			switch (tag) {
			case WebMenuItemTag.Copy:
				result.Title = "MainMenu_Copy".LocalString ();
				result.Action = new ObjCRuntime.Selector ("copy:");
				break;
			case WebMenuItemTag.LookUpInDictionary:
				result.Title = "Look Up in Dictionary";
				result.Action = new ObjCRuntime.Selector ("_lookUpInDictionaryFromMenu:");
				break;
			case WebMenuItemTag.SearchInSpotlight:
				result.Title = "Search in Spotlight";
				result.Action = new ObjCRuntime.Selector ("_searchWithSpotlightFromMenu:");
				break;
			case WebMenuItemTag.SearchWeb:
				result.Title = "Search in Google";
				result.Action = new ObjCRuntime.Selector ("_searchWithGoogleFromMenu:");
				break;
			case WebMenuItemTag.CopyLinkToClipboard:
				result.Title = "MainMenu_Copy".LocalString ();
				result.Activated += delegate(object sender, EventArgs e) {
					NSDictionary forElement=(sender as NSMenuItem).RepresentedObject as NSDictionary;
					NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
					// Types are declared before WriteElement so the pasteboard is cleared and
					// expects a URL; the image case does the same with TIFF.
					pasteboard.DeclareTypes (new string[]{NSPasteboard.NSUrlType.ToString()}, this);
					WebFrame frame=forElement.ObjectForKey(new NSString("WebElementFrame")) as WebFrame;
					frame.WebView.WriteElement(forElement,new NSObject[]{NSPasteboard.NSUrlType},pasteboard);
				};
				break;
			case WebMenuItemTag.CopyImageToClipboard:
				result.Title = "MainMenu_Copy".LocalString ();
				result.Activated += delegate(object sender, EventArgs e) {
					NSDictionary forElement=(sender as NSMenuItem).RepresentedObject as NSDictionary;
					NSPasteboard pasteboard = NSPasteboard.GeneralPasteboard;
					pasteboard.DeclareTypes (new string[]{NSPasteboard.NSTiffType.ToString()}, this);
					WebFrame frame=forElement.ObjectForKey(new NSString("WebElementFrame")) as WebFrame;
					frame.WebView.WriteElement(forElement,new NSObject[]{NSPasteboard.NSTiffType},pasteboard);
				};

				break;
			default:
				return null;
			}

			return result;
		}
	}

	[Register("tbCanMoveWebView")]
	public class tbCanMoveWebView : WebView
	{
		/// <summary>
		/// Consulted first on every hit test; when it returns null, the normal WebView hit test is
		/// used.
		/// </summary>
		public event HitTestDelegate HitTestHandler;

		public tbCanMoveWebView ()
		{
		}

		public tbCanMoveWebView (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Always true, so a mouse-down on the view can drag the window.
		/// </summary>
		public override bool MouseDownCanMoveWindow {
			get {
				return true;
			}
		}

		public override NSView HitTest (CGPoint aPoint)
		{
			NSView retView=null;

			if (HitTestHandler != null) {
				retView = HitTestHandler (aPoint);
			}
			if (retView == null) {
				retView = base.HitTest (aPoint);
			}

			return retView;

		}

		void ReleaseDesignerOutlets ()
		{
		}
	}

	public class tbWebFrameLoadDelegateForFeedback : WebFrameLoadDelegate
	{
		#region events
		public EventHandler  OnCommitedLoad;
		public EventHandler  OnFinishedLoad;
		public EventHandler OnProvisionalLoad;
		public EventHandler OnFailedProvisionalLoad;
		public EventHandler<tbNSEventArgs> OnPerformClientRedirect;

		#endregion

		public bool AutoSize { get; set; }

		public tbWebFrameLoadDelegateForFeedback (bool autoSize)
		{
			AutoSize = autoSize;
		}


		public override void WindowScriptObjectAvailable (WebView webView, WebScriptObject windowScriptObject)
		{
			System.Console.WriteLine ("WindowScriptObjectAvailable");
		}

		public override void WillPerformClientRedirect (WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame)
		{
			if (toUrl != null) {
				string url = toUrl.AbsoluteUrl.ToString ();
				// Open-link redirects are handled only when AirSocket reports valid on the app
				// delegate. The text after the prefix is URL-decoded. If its host matches the
				// current page's host, ignoring case, a token and a fixed fromType value are
				// appended as a query before the link is opened.
				if (url.StartsWith ("garrovik://triggerNavigating?url=", StringComparison.CurrentCultureIgnoreCase) &&
					(NSApplication.SharedApplication.Delegate as AppDelegate).AirSocket.IsValid ()) {
					//跳出页面
					string href = url.Substring ("garrovik://triggerNavigating?url=".Length);
					href = WebHelper.Share.UrlDecode (href);
					NSUrl targetUrl = NSUrl.FromString (href);
					NSUrl pageUrl = sender.MainFrame?.DataSource?.Request?.Url;
					if (targetUrl != null && pageUrl != null && !string.IsNullOrEmpty (targetUrl.Host) &&
						string.Equals (targetUrl.Host, pageUrl.Host, StringComparison.OrdinalIgnoreCase)) {
						href = string.Format ("{0}?token={1}&fromType={2}", href, AirConfig.Share.AutoToken, 506.ToString ());
					}
					AirHelper.OpenUrl (href);
				}

				if (url.StartsWith ("garrovik://triggerActive?", StringComparison.CurrentCultureIgnoreCase)) {
					// url is reassigned here, so for this redirect the later prefix checks see
					// only the remainder. For example, "operation=6" becomes "6", which closes the
					// window, and StopLoading below is not reached for it.
					url = url.Substring ("garrovik://triggerActive?".Length);
					url = url.Replace ("operation=", "");
					if (url != null && url == 6.ToString ()) {
						sender.Window.Close ();
					}

				}

				if (url.StartsWith ("garrovik://registerAction/?", StringComparison.CurrentCultureIgnoreCase)
					|| url.StartsWith ("garrovik://loginAction?", StringComparison.CurrentCultureIgnoreCase)) {
					//跳出应用
					onPerformClientRedirect (toUrl);
				}

				// Every redirect still starting with the garrovik scheme at this point, including
				// the register, login and open-link ones, stops the main frame loading.
				if (url.StartsWith ("garrovik://", StringComparison.CurrentCultureIgnoreCase)) {
					//关闭事件
					sender.MainFrame.StopLoading ();
				}

			}
		}

		private void onPerformClientRedirect (NSUrl url)
		{
			OnPerformClientRedirect?.Invoke (this, new tbNSEventArgs (url));
		}

		public override void ClearedWindowObject (WebView webView, WebScriptObject windowObject, WebFrame forFrame)
		{
			// Exposes the WebView to page script as the window property TBWebView each time the
			// window object is cleared, which happens before a page's scripts run.
			webView.WindowScriptObject.SetValueForKey (webView, new NSString ("TBWebView"));
		}

		public override void StartedProvisionalLoad (WebView sender, WebFrame forFrame)
		{
			try {
				// Raised synchronously on the thread that called the delegate.
				if (OnProvisionalLoad != null)
					OnProvisionalLoad (sender, EventArgs.Empty);
			} catch (Exception e) {
				Log.Warning (e, "tbWebFrameLoadDelegateForFeedback.FinishedLoad");
			}
		}

		public override void FailedProvisionalLoad (WebView sender, NSError error, WebFrame forFrame)
		{
			try {
				// The handler runs later on the main thread, so this catch covers only the queuing
				// and not exceptions thrown by the handler.
				this.BeginInvokeOnMainThread (() => {
					if (OnFailedProvisionalLoad != null)
						OnFailedProvisionalLoad (sender, EventArgs.Empty);
				});
			} catch (Exception e) {
				Log.Warning (e, "tbWebFrameLoadDelegateForFeedback.FinishedLoad");
			}
		}

		public override void FinishedLoad (WebView sender, WebFrame forFrame)
		{
			try {
				if (AutoSize) {

					this.BeginInvokeOnMainThread (() => {
						//主页
						if (forFrame.Equals (sender.MainFrame)) {
							// Only the main frame triggers a resize. The window changes by the gap
							// between the document size and the WebView frame: an 800×600 document
							// in a 600×400 view grows the window by 200×200, and a smaller
							// document shrinks it.
							var newSize = forFrame.FrameView.DocumentView.Frame;
							var oldSize = sender.Frame;
							var width = newSize.Width - oldSize.Width;
							var height = newSize.Height - oldSize.Height;

							// Lets the WebView and its superview follow the window's new size.
							sender.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
							sender.Superview.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

							var r = (NSView)sender;
							var winFrame = r.Window.Frame;
							r.Window.SetFrame (new CGRect (winFrame.X, winFrame.Y, winFrame.Width + width, winFrame.Height + height), true);
							// Scrolling is turned off once the window has been sized to the
							// document.
							sender.MainFrame.FrameView.AllowsScrolling = false;
						}
					});
				}
				// Raised right after the resize is queued, so listeners may run before the window
				// has changed size.
				if (OnFinishedLoad != null)
					OnFinishedLoad (sender, EventArgs.Empty);
			} catch (Exception e) {
				Log.Warning (e, "tbWebFrameLoadDelegateForFeedback.FinishedLoad");
			}
		}
	}

	public class tbUIWebViewDelegate : WebUIDelegate
	{
		public tbUIWebViewDelegate ()
		{
		}

		/// <summary>
		/// Returning the sender makes requests for a new window load into this same view.
		/// </summary>
		public override WebView UICreateWebView (WebView sender, NSUrlRequest request)
		{
			return sender;
		}

		public override NSMenuItem[] UIGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
		{
			// Returns null in place of defaultMenuItems.
			return null;
		}

		public bool Jailbreaked {
			get {
				return true;
			}
		}
	}

	#region events


	public class PageLoadedEventArgs
	{
		public bool IsInit { get; set; }
		public string Module { get; set; }
		public PageLoadedEventArgs (bool isInit, string module)
		{
			IsInit = isInit;
			Module= module;
		}
	}

	/// <summary>
	/// 文件操作
	/// </summary>
	public class FileActionEventArgs
	{
		/// <summary>
		/// 动作
		/// </summary>
		public WebFileAction Action { get; set; }
		/// <summary>
		/// 提示
		/// </summary>
		public string Prompt { get; set; }
		/// <summary>
		/// 标识
		/// </summary>
		public string Identifer { get; set; }

		public FileActionEventArgs (string id, WebFileAction action, string prompt)
		{
			Identifer = id;
			Action = action;
			Prompt = prompt;
		}
	}

	public class SendEmailEventArgs
	{
		public string Email { get; set; }
		public string Subject { get; set; }
		public string Content { get; set; }
		public SendEmailEventArgs (string email, string subject, string content)
		{
			Email = email;
			Subject = subject;
			Content = content;
		}
	}

	public class TextActionEventArgs
	{
		/// <summary>
		/// 动作
		/// </summary>
		public WebTextAction Action { get; set; }
		/// <summary>
		/// 提示
		/// </summary>
		public string Prompt { get; set; }
		/// <summary>
		/// 标识
		/// </summary>
		public string Identifer { get; set; }

		public string Content { get; set; }

		/// <summary>
		/// The content argument comes before the prompt here, unlike the order of the properties.
		/// </summary>
		public TextActionEventArgs (string id, WebTextAction action, string content, string prompt)
		{
			Identifer = id;
			Action = action;
			Content = content;
			Prompt = prompt;
		}
	}


	public class AskMessageActionEventArgs
	{
		/// <summary>
		/// 动作
		/// </summary>
		public WebAskMessageAction Action { get; set; }
		/// <summary>
		/// 数量
		/// </summary>
		public int Count { get; set; }
		public string Prompt { get; set; }
		/// <summary>
		/// 间隔时间
		/// </summary>
		public long IntervalSpan { get; set; }

		/// <summary>
		/// The arguments run action, interval, count, prompt; intspan goes to IntervalSpan.
		/// </summary>
		public AskMessageActionEventArgs (WebAskMessageAction action, long intspan, int count, string prompt)
		{
			Action = action;
			IntervalSpan = intspan;
			Count = count;
			Prompt = prompt;
		}
	}

	/// <summary>
	/// Adds nothing to the base class and passes all four values through, so handlers can tell
	/// upload requests apart only by their type.
	/// </summary>
	public class AskFileUploadActionEventArgs : AskMessageActionEventArgs
	{
		public AskFileUploadActionEventArgs (WebAskMessageAction action, long intspan, int count, string prompt)
			: base (action, intspan, count, prompt)
		{
			

		}
	}

	#endregion
}
