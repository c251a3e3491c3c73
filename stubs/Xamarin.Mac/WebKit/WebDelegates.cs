// Stand-in for Apple's frameworks (Xamarin.Mac): the delegates of WebKit's legacy WebView and their enums. Since the web view loads nothing, WebKit calls none of them; the defaults do nothing.
using System;
using System.Drawing;
using AppKit;
using Foundation;

namespace WebKit
{
	public enum WebNavigationType
	{
		LinkClicked,
		FormSubmitted,
		BackForward,
		ReLoad,
		FormResubmitted,
		Other,
	}

	[Flags]
	public enum WebDragDestinationAction : uint
	{
		None = 0,
		DHTML = 1,
		Image = 2,
		Link = 4,
		Any = uint.MaxValue,
	}

	[Flags]
	public enum WebDragSourceAction : uint
	{
		None = 0,
		DHTML = 1,
		Image = 2,
		Link = 4,
		Selection = 8,
		Any = uint.MaxValue,
	}

	public delegate WebView CreateWebViewFromRequest (WebView sender, NSUrlRequest request);

	public partial class WebFrameLoadDelegate : NSObject
	{
		public WebFrameLoadDelegate () { }

		public virtual void StartedProvisionalLoad (WebView sender, WebFrame forFrame) { }
		public virtual void FailedProvisionalLoad (WebView sender, NSError error, WebFrame forFrame) { }
		public virtual void FinishedLoad (WebView sender, WebFrame forFrame) { }
		public virtual void FailedLoadWithError (WebView sender, NSError error, WebFrame forFrame) { }
		public virtual void WillPerformClientRedirect (WebView sender, NSUrl toUrl, double secondsDelay, NSDate fireDate, WebFrame forFrame) { }
		public virtual void WindowScriptObjectAvailable (WebView webView, WebScriptObject windowScriptObject) { }
		public virtual void ClearedWindowObject (WebView webView, WebScriptObject windowObject, WebFrame forFrame) { }
	}

	public partial class WebUIDelegate : NSObject
	{
		public WebUIDelegate () { }

		public virtual WebView UICreateWebView (WebView sender, NSUrlRequest request) { return null; }
		public virtual NSMenuItem [] UIGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem [] defaultMenuItems) { return defaultMenuItems; }
		public virtual void UIWillPerformDragDestination (WebView webView, WebDragDestinationAction action, NSDraggingInfo draggingInfo) { }
		public virtual void UIWillPerformDragSource (WebView webView, WebDragSourceAction action, PointF sourcePoint, NSPasteboard pasteboard) { }
	}

	public partial class WebPolicyDelegate : NSObject
	{
		public static readonly NSString WebActionNavigationTypeKey = new NSString ("WebActionNavigationTypeKey");
		public static readonly NSString WebActionOriginalUrlKey = new NSString ("WebActionOriginalURLKey");

		public WebPolicyDelegate () { }

		public virtual void DecidePolicyForNavigation (WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken) { }

		// The decision token stands for WebKit's listener; with nothing loading, no one waits for it.
		public static void DecideUse (NSObject decisionToken) { }
		public static void DecideIgnore (NSObject decisionToken) { }
	}

	public partial class WebResourceLoadDelegate : NSObject
	{
		public WebResourceLoadDelegate () { }

		public virtual void OnFinishedLoading (WebView sender, NSObject identifier, WebDataSource dataSource) { }
		public virtual void OnReceivedContentLength (WebView sender, NSObject identifier, int length, WebDataSource dataSource) { }
	}
}
