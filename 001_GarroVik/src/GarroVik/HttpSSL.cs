/*
 * Starts an asynchronous HTTP(S) download through NSUrlConnection and reports its progress through
 * an event. ReadRequestDataFromUrl builds the request, creates an HttpSSLDelegate for it and
 * starts the connection on the main thread. The delegate's callbacks fill one HttpSSLEventArgs
 * object and hand it back, where the owner's Status is updated and ProgressChanged is raised. The
 * same args object is reused for every callback of a request, so its fields build up across the
 * response, data and finish stages.
 */
using System;
using Foundation;
using CoreGraphics;
using ObjCRuntime;
using System.ComponentModel;
using Serilog;

namespace GarroVik
{
    public class HttpSSL : NSObject
    {
        /// <summary>
        /// Status stays kUnknow until the first callback of a request arrives.
        /// </summary>
        public HttpSSL()
        {
            Status = HttpSSLStatus.kUnknow;
        }

        public delegate void ProgressChangedEventHandler(object sender, HttpSSLEventArgs e);

        /// <summary>
        /// Holds the delegate for the latest request, and each call to ReadRequestDataFromUrl
        /// replaces it.
        /// </summary>
        private HttpSSLDelegate _requestSSLDelegate;
        public event ProgressChangedEventHandler ProgressChanged;
        public HttpSSLStatus Status { get; set; }
        public NSObject _objInvoke = new NSObject();

        /// <summary>
        /// Returns true once the request is scheduled, not when it completes. Returns false when
        /// the string does not parse as an NSUrl or an exception is thrown. Results arrive later
        /// through ProgressChanged.
        /// </summary>
        public bool ReadRequestDataFromUrl(string urlStr)
        {
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    NSUrl nsUrl = NSUrl.FromString(urlStr);
                    if (nsUrl != null)
                    {
                        // 60 is the timeout interval in seconds.
                        NSMutableUrlRequest requestUrl = new NSMutableUrlRequest(nsUrl, (NSUrlRequestCachePolicy)(1), 60);
                        NSUrlConnection connection = null;

                        _requestSSLDelegate = new HttpSSLDelegate(urlStr);
                        // Status is copied before ProgressChanged is raised, so subscribers that
                        // read Status see the same value as e.Status.
                        _requestSSLDelegate.OnHttpSSLHandler = new HttpSSLHandlerDelegate((e) =>
                        {
                            Status = e.Status;
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(this, e);
                            }
                        });

                        // The connection is created later on the main thread, after this method
                        // has returned, so the main run loop delivers the delegate callbacks.
                        BeginInvokeOnMainThread(() =>
                        {
                            connection = new NSUrlConnection(requestUrl, _requestSSLDelegate, true);
                            connection.Start();
                        });
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "HttpSSL.ReadRequestDataFromUrl");
            }
            return false;
        }

    }

    /// <summary>
    /// Collects one connection's state in a single HttpSSLEventArgs and passes it to
    /// OnHttpSSLHandler at the response, failure and finish stages.
    /// </summary>
    public class HttpSSLDelegate : NSUrlConnectionDataDelegate
    {
        public HttpSSLDelegate(string urlStr)
        {
            _datas = new NSMutableData();
            _httpArgs = new HttpSSLEventArgs();
            _httpArgs.urlString = urlStr;
        }

        public HttpSSLHandlerDelegate OnHttpSSLHandler;

        NSMutableData _datas;

        HttpSSLEventArgs _httpArgs;
        /// <summary>
        /// Stays -1 until an HTTP response arrives, and ReceivedData keeps body bytes only when it
        /// is 200.
        /// </summary>
        int _statusCode = -1;

        /// <summary>
        /// Marks success whatever ResponseCode holds, so a caller must check ResponseCode to tell a
        /// 404 finish from a 200 one.
        /// </summary>
        public override void FinishedLoading(NSUrlConnection connection)
        {
            try
            {
                _httpArgs.Status = HttpSSLStatus.kFinishedloadingSuccess;
                _httpArgs.ErrorMsg = "Success";
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "HttpSSlDelegate.FinishedLoading");
                _httpArgs.ErrorMsg = ex.ToString();
                _httpArgs.Status = HttpSSLStatus.kFailedWithError;
            }
            if (OnHttpSSLHandler != null)
            {
                OnHttpSSLHandler(_httpArgs);
            }
        }
        /// <summary>
        /// ResponseCode stays -1 if the failure comes before any response.
        /// </summary>
        public override void FailedWithError(NSUrlConnection connection, NSError error)
        {
            _httpArgs.ErrorMsg = error.ToString();
            _httpArgs.Status = HttpSSLStatus.kFailedWithError;
            if (OnHttpSSLHandler != null)
            {
                OnHttpSSLHandler(_httpArgs);
            }
        }
        /// <summary>
        /// Returning false declines to handle authentication for any protection space.
        /// </summary>
        public override bool CanAuthenticateAgainstProtectionSpace(NSUrlConnection connection, NSUrlProtectionSpace protectionSpace)
        {
            return false;
        }

        /// <summary>
        /// Non-HTTP responses are ignored and raise no event.
        /// </summary>
        public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
        {
            if (response is NSHttpUrlResponse)
            {
                NSHttpUrlResponse httpResponse = response as NSHttpUrlResponse;
                _statusCode = (int)httpResponse.StatusCode;
                _httpArgs.ResponseCode = (int)httpResponse.StatusCode;
                _httpArgs.Status = HttpSSLStatus.kReceivingResponse;

                NSString lenKey = new NSString("Content-Length");
                if (httpResponse.AllHeaderFields.ContainsKey(lenKey))
                {
                    string byteslength = httpResponse.AllHeaderFields.ValueForKey(lenKey).ToString();
                    // TryParse overwrites the initial 1. A header of "1024" gives 1024, while
                    // "abc" gives 0.
                    ulong value = 1;
                    ulong.TryParse(byteslength, out value);
                    _httpArgs.totalBytesLength = value;
                }

                if (OnHttpSSLHandler != null)
                {
                    OnHttpSSLHandler(_httpArgs);
                }
            }
        }

        /// <summary>
        /// Raises no event, so receivedData and receivedLength reach subscribers at the finish
        /// callback. A caught exception only sets ErrorMsg and leaves Status at kReceivingData.
        /// </summary>
        public override void ReceivedData(NSUrlConnection connection, NSData data)
        {
            if (_statusCode == 200)
            {
                try
                {
                    _datas.AppendData(data);
                    _httpArgs.Status = HttpSSLStatus.kReceivingData;
                    _httpArgs.receivedData.AppendData(data);
                    _httpArgs.receivedLength += (ulong)data.Length;
                }
                catch (Exception ex)
                {
                    _httpArgs.ErrorMsg = ex.ToString();
                }
            }
        }
    }

    /// <summary>
    /// totalBytesLength stays 0 without a Content-Length header, and receivedLength counts only
    /// bytes of a 200 response.
    /// </summary>
    public class HttpSSLEventArgs : EventArgs
    {
        public HttpSSLEventArgs()
        {
            receivedData = new NSMutableData();
            ErrorMsg = string.Empty;
            urlString = string.Empty;
            ResponseCode = -1;
            Status = HttpSSLStatus.kUnknow;
            receivedLength = 0;
            totalBytesLength = 0;
        }

        public HttpSSLStatus Status { get; set; }
        public string ErrorMsg { get; set; }
        public string urlString { get; set; }
        public NSMutableData receivedData { get; set; }
        public int ResponseCode { get; set; }
        public ulong receivedLength { get; set; }
        public ulong totalBytesLength { get; set; }
    }

}
