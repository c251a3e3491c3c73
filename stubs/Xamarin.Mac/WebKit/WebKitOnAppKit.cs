// Stand-in for Apple's frameworks (Xamarin.Mac): the members of WebKit's views and delegates that take Foundation's and AppKit's dates, menus, pasteboards, dragging and authentication types.
using System;
using System.Drawing;
using AppKit;
using Foundation;

namespace WebKit
{
	public partial class WebView
	{
		// The element is not written: the stand-in has no page to copy from.
		public void WriteElement (NSDictionary element, NSObject [] pasteboardTypes, NSPasteboard pasteboard) { }
	}

	public partial class WebFrameLoadDelegate
	{
		public virtual void WillPerformClientRedirect (WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame) { }
	}

	public partial class WebUIDelegate
	{
		public virtual NSMenuItem [] UIGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem [] defaultMenuItems) { return defaultMenuItems; }
		public virtual void UIWillPerformDragDestination (WebView webView, WebDragDestinationAction action, NSDraggingInfo draggingInfo) { }
		public virtual void UIWillPerformDragSource (WebView webView, WebDragSourceAction action, PointF sourcePoint, NSPasteboard pasteboard) { }
	}

	public partial class WKNavigationDelegate
	{
		public virtual void DidReceiveAuthenticationChallenge (WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) { completionHandler (NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null); }
	}
}
