using System.Web;
using System;
using Foundation;
using WebKit;
using AppKit;
using quameVik.CoreFoundation;

namespace GarroVik
{
    /// <summary>
    /// Resource-load delegate for the chat view. The handlers start as empty delegates, so raising
    /// them never needs a null check, even when nothing has subscribed.
    /// </summary>
    public class ChatWebResourceLoadDelegate : WebResourceLoadDelegate
    {
        #region Delegate
        /// <summary>
        /// Fired when the Web View completes committing to the load request.
        /// </summary>
        public EventHandler OnCommitedLoad = delegate { };
        /// <summary>
        /// Fired after the Web View has finished loading
        /// </summary>
        public EventHandler OnFinishedLoad = delegate { };
        /// <summary>
        /// Fired while the Web View is load the request.
        /// </summary>
        public EventHandler OnProvisionalLoad = delegate { };

        #endregion

        public override void OnFinishedLoading(WebView sender, NSObject identifier, WebDataSource dataSource)
		{
		}       

		public override void OnReceivedContentLength(WebView sender, NSObject identifier, int length, WebDataSource dataSource)
		{			
		}
	}
}
