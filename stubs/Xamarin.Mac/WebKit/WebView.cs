// Stand-in for Apple's frameworks (Xamarin.Mac): WebKit's legacy WebView, its frames, preferences, history and script object. It loads nothing: a frame keeps the request or HTML it was given, and script evaluation returns an empty result.
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
	[Register ("WebView", true)]
	public partial class WebView : NSView
	{
		public WebView () { MainFrame = new WebFrame (this); }
		public WebView (CGRect frame, string frameName, string groupName) : base (frame) { MainFrame = new WebFrame (this); GroupName = groupName; }
		public WebView (IntPtr handle) : base (handle) { MainFrame = new WebFrame (this); }
		public WebView (NSCoder coder) : base (coder) { MainFrame = new WebFrame (this); }

		public WebFrame MainFrame { get; private set; }
		public WebScriptObject WindowScriptObject { get; } = new WebScriptObject ();
		public WebPreferences Preferences { get; set; } = new WebPreferences ();
		public WebBackForwardList BackForwardList { get; } = new WebBackForwardList ();

		public WebFrameLoadDelegate FrameLoadDelegate { get; set; }
		public WebPolicyDelegate PolicyDelegate { get; set; }
		public WebUIDelegate UIDelegate { get; set; }
		public WebResourceLoadDelegate ResourceLoadDelegate { get; set; }

		public string GroupName { get; set; }
		public string CustomUserAgent { get; set; }
		public string ApplicationNameForUserAgent { get; set; }
		public bool MaintainsBackForwardList { get; private set; } = true;

		public bool IsLoading { get { return false; } }
		public double EstimatedProgress { get { return 0; } }

		public void SetMaintainsBackForwardList (bool flag) { MaintainsBackForwardList = flag; }
		public bool CanGoBack () { return BackForwardList.BackListCount > 0; }
		public bool CanGoForward () { return BackForwardList.ForwardListCount > 0; }
		public bool GoBack () { return CanGoBack (); }
		public bool GoForward () { return CanGoForward (); }
		public void Reload (NSObject sender) { MainFrame.Reload (); }

		// The element is not written: the stand-in has no page to copy from.
		public void WriteElement (NSDictionary element, NSObject [] pasteboardTypes, NSPasteboard pasteboard) { }
	}

	public partial class WebFrame : NSObject
	{
		internal WebFrame (WebView webView)
		{
			WebView = webView;
			FrameView = new WebFrameView ();
		}

		public WebView WebView { get; private set; }
		public WebFrameView FrameView { get; private set; }
		public WebDataSource DataSource { get; private set; }

		public void LoadRequest (NSUrlRequest request) { DataSource = new WebDataSource (request, string.Empty); }
		public void LoadHtmlString (string html, NSUrl baseUrl) { DataSource = new WebDataSource (new NSUrlRequest (baseUrl), html ?? string.Empty); }
		public void Reload () { }
		public void StopLoading () { }
	}

	public partial class WebFrameView : NSView
	{
		public bool AllowsScrolling { get; set; } = true;
		public NSView DocumentView { get; } = new NSView ();
	}

	public partial class WebDataSource : NSObject
	{
		internal WebDataSource (NSUrlRequest request, string documentSource)
		{
			Request = request;
			Representation = new WebDocumentRepresentation (documentSource);
		}

		public NSUrlRequest Request { get; private set; }
		public WebDocumentRepresentation Representation { get; private set; }
	}

	public partial class WebDocumentRepresentation : NSObject
	{
		internal WebDocumentRepresentation (string documentSource) { DocumentSource = documentSource; }

		public string DocumentSource { get; private set; }
	}

	public partial class WebPreferences : NSObject
	{
		public bool JavaScriptEnabled { get; set; } = true;
		public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
		public bool JavaEnabled { get; set; }
		public bool PlugInsEnabled { get; set; }
	}

	// Nothing is loaded, so the history stays empty.
	public partial class WebBackForwardList : NSObject
	{
		public int BackListCount { get { return 0; } }
		public int ForwardListCount { get { return 0; } }
	}

	// The window object of a page that is not there: it keeps the values set on it, and scripts
	// return an empty result.
	public partial class WebScriptObject : NSObject
	{
		readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject> ();

		public override void SetValueForKey (NSObject value, NSString key) { values [key.ToString ()] = value; }

		public override NSObject ValueForKey (NSString key)
		{
			NSObject value;
			return values.TryGetValue (key.ToString (), out value) ? value : null;
		}

		public NSObject EvaluateWebScript (string script) { return null; }
		public NSObject CallWebScriptMethod (string name, NSObject [] arguments) { return null; }
	}
}
