/*
 * Defines the event-argument types that the web view raises. They carry a URL, progress counts, an
 * error or plain message, and a Cancel flag that handlers set to stop a navigation, window or
 * response. Navigating and navigated arguments also carry Name and Body strings that start out
 * empty.
 */
using System;
using System.ComponentModel;

namespace GarroVik
{
    /// <summary>
    /// Progress in absolute units. The web view always passes a maximum of 100, so CurrentProgress
    /// is a percentage.
    /// </summary>
    public class WebBrowserProgressChangedEventArgs : EventArgs
    {
        long currentProgress;
        long maximumProgress;

        public WebBrowserProgressChangedEventArgs(long currentProgress, long maximumProgress)
        {
            this.currentProgress = currentProgress;
            this.maximumProgress = maximumProgress;
        }

        public long CurrentProgress
        {
            get { return currentProgress; }
        }

        public long MaximumProgress
        {
            get { return maximumProgress; }
        }
    }

    public class WebBrowserNavigatedEventArgs : EventArgs
    {
        Uri url;

        /// <summary>
        /// Name and Body start as empty strings, never null, in both constructors.
        /// </summary>
        public WebBrowserNavigatedEventArgs()
        { 
            Name = "";
            Body = "";
        }

        public WebBrowserNavigatedEventArgs(Uri url)
            : this()
        {
            this.url = url;
        }

        public Uri Url
        {
            get { return url; }
        }

        public string Name { get; set; } = "";
        public string Body { get; set; } = "";
    }

    public class WebBrowserMessageEventArgs : EventArgs
    {
        private string mMessage = string.Empty;

        public WebBrowserMessageEventArgs(string msg)
        {
            mMessage = msg;
        }

        public string Message
        {
            get
            {
                return mMessage;
            }
        }
    }

    /// <summary>
    /// Inherits Url, Name and Body from the navigated arguments and adds the failure text.
    /// </summary>
    public class WebBrowserNavigateErrorEventArgs : WebBrowserNavigatedEventArgs
    {
        string mErrorMsg = string.Empty;

        public WebBrowserNavigateErrorEventArgs(Uri uri, string errMsg)
            : base(uri)
        {
            mErrorMsg = errMsg;
        }

        public string ErrorMsg
        {
            get { return this.mErrorMsg; }
        }
    }

    /// <summary>
    /// Declared in this namespace, so inside GarroVik it takes precedence over
    /// System.ComponentModel.CancelEventArgs from the using directive.
    /// </summary>
    public class CancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class WebBrowserNavigatingEventArgs : CancelEventArgs
    {
        string targetFrameName;
        Uri url;

        public WebBrowserNavigatingEventArgs()
        { 
            Name = "";
            Body = "";
        }
        
        /// <summary>
        /// The web view always passes an empty frame name. Cancel starts false, and a handler sets
        /// it to true to stop the action.
        /// </summary>
        public WebBrowserNavigatingEventArgs(Uri url, string targetFrameName)
            :this()
        {
            this.url = url;
            this.targetFrameName = targetFrameName;
        }

        public string TargetFrameName
        {
            get { return targetFrameName; }
        }

        public Uri Url
        {
            get { return url; }
        }

        public string Name { get; set; } = "";
        public string Body { get; set; } = "";
    }

}
