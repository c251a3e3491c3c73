/*
 * Decides each navigation in the chat WebView from its navigation type. Back/forward moves and
 * form submissions are ignored. A clicked link is handed to the system's default handler through
 * NSWorkspace instead of loading in place. Reloads and other loads, such as programmatic page
 * loads, are allowed.
 */
using System.Xml.Xsl;
using Foundation;
using WebKit;
using AppKit;

namespace GarroVik
{
	#region WebPolicyDelegate
	public class ChatWebPolicyDelegate : WebPolicyDelegate
	{
		internal bool AllowInitialNavigation { get; set; }
		internal bool AllowDownloads { get; set; }
		internal bool AllowNewWindow { get; set; }
		internal bool AllowNavigation { get; set; }
		public ChatWebPolicyDelegate (bool allowNavigation, bool allowDownloads, bool allowNewWindows)
		{
			AllowDownloads = allowDownloads;
			AllowNavigation = allowNavigation;
			AllowNewWindow = allowNewWindows;
			AllowInitialNavigation = true;
		}

		public override void DecidePolicyForNavigation (WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
		{

			switch ((WebNavigationType)(actionInformation[WebActionNavigationTypeKey] as NSNumber).Int32Value) {
			case WebNavigationType.BackForward:
			case WebNavigationType.FormResubmitted:
			case WebNavigationType.FormSubmitted:
				//Blocked - Do Nothing!
				WebPolicyDelegate.DecideIgnore(decisionToken);
				break;
			case WebNavigationType.LinkClicked:
				NSWorkspace.SharedWorkspace.OpenUrl(actionInformation[WebActionOriginalUrlKey] as NSUrl);
				// Ignoring the in-view load after handing the URL off keeps the WebView on the
				// chat page.
				WebPolicyDelegate.DecideIgnore(decisionToken);
				break;
			case WebNavigationType.ReLoad:
			case WebNavigationType.Other:
				WebPolicyDelegate.DecideUse(decisionToken);
				break;
			default:
				break;
			}
		}
	}
	#endregion
}
