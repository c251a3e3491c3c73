// Stand-in for Apple's frameworks (Xamarin.Mac): WebKit's WKWebView, its configuration, user content controller, navigation objects and delegates. It loads nothing; script evaluation completes with an empty result on the main loop.
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
	public enum WKNavigationType : long
	{
		LinkActivated = 0,
		FormSubmitted = 1,
		BackForward = 2,
		Reload = 3,
		FormResubmitted = 4,
		Other = -1,
	}

	public enum WKNavigationActionPolicy : long
	{
		Cancel = 0,
		Allow = 1,
	}

	public enum WKNavigationResponsePolicy : long
	{
		Cancel = 0,
		Allow = 1,
	}

	public delegate void WKJavascriptEvaluationResult (NSObject result, NSError error);

	[Register ("WKWebView", true)]
	public partial class WKWebView : NSView
	{
		public WKWebView (CGRect frame, WKWebViewConfiguration configuration) : base (frame) { Configuration = configuration; }
		public WKWebView (IntPtr handle) : base (handle) { Configuration = new WKWebViewConfiguration (); }
		public WKWebView (NSCoder coder) : base (coder) { Configuration = new WKWebViewConfiguration (); }

		public WKWebViewConfiguration Configuration { get; private set; }
		public WKNavigationDelegate NavigationDelegate { get; set; }
		public WKUIDelegate UIDelegate { get; set; }
		public string CustomUserAgent { get; set; }

		// The last URL asked for; nothing is fetched.
		public NSUrl Url { get; private set; }
		public bool IsLoading { get { return false; } }
		public double EstimatedProgress { get { return 0; } }

		public WKNavigation LoadRequest (NSUrlRequest request)
		{
			Url = request.Url;
			return new WKNavigation ();
		}

		public WKNavigation LoadFileUrl (NSUrl url, NSUrl readAccessUrl)
		{
			Url = url;
			return new WKNavigation ();
		}

		public void EvaluateJavaScript (NSString javascript, WKJavascriptEvaluationResult completionHandler)
		{
			if (completionHandler != null)
				MainLoop.Post (() => completionHandler (null, null));
		}
	}

	public partial class WKWebViewConfiguration : NSObject
	{
		public WKPreferences Preferences { get; set; } = new WKPreferences ();
		public WKUserContentController UserContentController { get; set; } = new WKUserContentController ();
	}

	public partial class WKPreferences : NSObject
	{
		public bool JavaScriptEnabled { get; set; } = true;
		public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
	}

	public interface IWKScriptMessageHandler
	{
		void DidReceiveScriptMessage (WKUserContentController userContentController, WKScriptMessage message);
	}

	// Keeps the script message handlers by name; no page posts to them.
	public partial class WKUserContentController : NSObject
	{
		readonly Dictionary<string, IWKScriptMessageHandler> handlers = new Dictionary<string, IWKScriptMessageHandler> ();

		public void AddScriptMessageHandler (IWKScriptMessageHandler scriptMessageHandler, string name) { handlers [name] = scriptMessageHandler; }
		public void RemoveScriptMessageHandler (string name) { handlers.Remove (name); }
	}

	public partial class WKScriptMessage : NSObject
	{
		public NSObject Body { get; private set; }
		public string Name { get; private set; }
	}

	public partial class WKNavigation : NSObject
	{
	}

	public partial class WKNavigationAction : NSObject
	{
		public NSUrlRequest Request { get; private set; }
		public WKNavigationType NavigationType { get; private set; }
	}

	public partial class WKNavigationResponse : NSObject
	{
		public NSUrlResponse Response { get; private set; }
	}

	public partial class WKUIDelegate : NSObject
	{
		public WKUIDelegate () { }
	}

	public partial class WKNavigationDelegate : NSObject
	{
		public WKNavigationDelegate () { }

		public virtual void DecidePolicy (WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler) { decisionHandler (WKNavigationActionPolicy.Allow); }
		public virtual void DecidePolicy (WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler) { decisionHandler (WKNavigationResponsePolicy.Allow); }
		public virtual void DidStartProvisionalNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidReceiveServerRedirectForProvisionalNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFailProvisionalNavigation (WKWebView webView, WKNavigation navigation, NSError error) { }
		public virtual void DidCommitNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFinishNavigation (WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFailNavigation (WKWebView webView, WKNavigation navigation, NSError error) { }
		public virtual void DidReceiveAuthenticationChallenge (WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) { completionHandler (NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null); }
		public virtual void ContentProcessDidTerminate (WKWebView webView) { }
	}
}
