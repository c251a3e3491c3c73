/*
 * Wraps blocking HTTP work for the app behind one lazily created shared instance: string GETs,
 * JSON and form POSTs, multipart file uploads, file downloads and image fetches. Several paths
 * first pass the url through AppendBasicInfoToUrl, which adds client info parameters and the jt
 * token, then through CheckDomain, and send with NSUrlConnection or with an NSUrlSession whose
 * delegate is waited on with WaitOne. The private senders turn a non-200 HTTP status into an
 * NSError coded with the negated status, and OnCheckConnect updates the shared reachability flag
 * from each result. GetString and PostDataSub parse replies that carry the error-code key; on
 * 40001 or 40002 they refresh the token through AirSocket and repeat the call while tryCount is
 * above zero.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using GarroVik;
using SeldeVia;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Ude;

namespace GarroVik
{
    /// <summary>
    /// Holds no per-request state: its only fields are the static singleton and its lock, so each
    /// method builds and disposes its own request objects and the shared instance can be used from
    /// several worker threads.
    /// </summary>
    public class WebHelper : NSObject
    {
        /// <summary>
        /// Created on the first read of Share and never reset afterwards.
        /// </summary>
        private static WebHelper _share = null;
        /// <summary>
        /// Guards only the creation of _share; once the instance exists, reads return without
        /// taking the lock.
        /// </summary>
        private static readonly object WriteLock = new object();

        /// <summary>
        /// Same object as Share; both names lead to the one lazily built instance.
        /// </summary>
        public static WebHelper ShareInstance { get { return Share; } }

        // The query that signs a page in with the user's token, as 001's AppendBasicInfoToUrl adds it.
        public const string ZH_USE_TOKEN_URL_FORMAT = "jtoken={0}";

        /// <summary>
        /// Double-checked creation: the first null test lets later reads skip the lock, and the
        /// second test inside the lock stops two threads that both saw null from each building
        /// their own instance.
        /// </summary>
        public static WebHelper Share
        {
            get
            {
                if (_share != null)
                {
                    return _share;
                }

                lock (WriteLock)
                {
                    if (_share == null)
                    {
                        _share = new WebHelper();
                    }
                }

                return _share;
            }
        }

        /// <summary>
        /// Falls back to the input if HttpUtility throws, so the caller gets the encoded string or
        /// the original, never an exception. Spaces become '+' and reserved characters become %xx
        /// escapes, e.g. "a b&amp;c" becomes "a+b%26c".
        /// </summary>
        public string UrlEncode(string value)
        {
            string result = value;
            try
            {
                result = HttpUtility.UrlEncode(value);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Reverse of UrlEncode: "a+b%26c" comes back as "a b&amp;c". If decoding throws, the error
        /// is printed and the input is returned unchanged.
        /// </summary>
        public string UrlDecode(string value)
        {
            string result = value;
            try
            {
                result = HttpUtility.UrlDecode(value);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return result;
        }

        /// <summary>
        /// Turns entities such as &amp;amp; or &amp;lt; back into their characters; if decoding
        /// throws, the raw value is returned after the exception is printed.
        /// </summary>
        public string HtmlDecode(string value)
        {
            string result = value;
            try
            {
                result = HttpUtility.HtmlDecode(value);
            }
            catch (Exception e)
            {
                Console.WriteLine("HtmlDecode:{0}", e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Blocking download that returns true only when a non-empty body was fetched and saved
        /// without error; false covers a rejected url, a request error, an empty body and an
        /// exception during the save.
        /// </summary>
        public bool DownloadFileForSync(string url, string path)
        {
            // The message is only logged; the download still runs on the main thread and blocks
            // it.
            if (NSThread.IsMain)
            {
                Console.WriteLine("DownloadFileForSync is MainThread");
            }

            // Only urls starting with one of the two configured domains are fetched; any other url
            // returns false before a request is built.
            if (!url.StartsWith(GarroVikApiUtilty.ApiDomain) && !url.StartsWith(GarroVikApiUtilty.NewGuideDomain))
            {
                Console.WriteLine("DownloadFileForSync error url:{0}", url);
                return false;
            }

            // SendSynchronousRequestWithFile adds the basic parameters and token itself and drops
            // the data whenever an error comes back, so a non-null error here always means no
            // body.
            var result = SendSynchronousRequestWithFile(url, out NSError error);
            var fileSuccess = false;
            if (error == null)
            {
                if (result != null && result.Length > 0)
                {
                    try
                    {
                        // The body goes to a side file first, so a failed save leaves any existing
                        // file at path untouched; the old file is removed only after the save
                        // reports no error.
                        string tempPath = path + ".downloading";
                        result.Save(tempPath, true, out NSError saveError);
                        if (saveError == null)
                        {
                            // File.Move throws when the destination already exists, so the
                            // previous copy is deleted before the side file is moved into its
                            // place.
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }

                            if (tempPath.IsNotEmpty() && File.Exists(tempPath))
                            {
                                File.Move(tempPath, path);
                            }

                            fileSuccess = true;
                        }

                        result.Dispose();
                    }
                    catch (Exception e)
                    {
                        // An exception thrown by the save, delete or move is printed here, and the
                        // method still returns false unless fileSuccess had already been set.
                        Console.WriteLine("DownloadFileForSync error url:{0}", e.ToString());
                    }
                }
                else
                {
                    Console.WriteLine("DownloadFileForSync error result");
                }
            }
            else
            {
                Console.WriteLine("DownloadFileForSync SendSynchronousRequest error:{0}, url:{1}", error.ToString(), url);
            }

            return fileSuccess;
        }

        /// <summary>
        /// Sends an already prepared request and blocks until it finishes, returning data, response
        /// and error together. With versionAfter9 a fresh NSUrlSession is used and the result is
        /// read from the delegate after WaitOne returns; otherwise NSUrlConnection's synchronous
        /// call is used. The request is disposed in the finally block, so callers must not read it
        /// after this returns.
        /// </summary>
        private SendSynchronousRequestResult SendSynchronousRequestFoundation(NSMutableUrlRequest request, int timeout, bool versionAfter9)
        {
            SendSynchronousRequestResult result = new SendSynchronousRequestResult();

            try
            {
                using (new NSAutoreleasePool())
                {
                    try
                    {
                        if (versionAfter9)
                        {
                            NSUrlSessionConfiguration configuration = NSUrlSessionConfiguration.DefaultSessionConfiguration;
                            // The delegate is given the timeout and collects the reply; WaitOne
                            // below blocks this thread until the delegate signals, turning the
                            // asynchronous task into a blocking call.
                            MyUrlSessionDelegate myUrlSessionDelegate = new MyUrlSessionDelegate(timeout);
                            NSUrlSession session = NSUrlSession.FromConfiguration(configuration,
                                myUrlSessionDelegate, null);
                            NSUrlSessionDataTask dataTask = session.CreateDataTask(request);
                            // A newly created data task starts suspended; Resume is what actually
                            // sends the request.
                            dataTask.Resume();
                            myUrlSessionDelegate.WaitOne();
                            // A session keeps a strong reference to its delegate until it is
                            // invalidated, so FinishTasksAndInvalidate is what lets the delegate
                            // and session be released.
                            session.FinishTasksAndInvalidate();
                            session.Dispose();
                            dataTask.Dispose();
                            result.Data = myUrlSessionDelegate.Data;
                            result.Error = myUrlSessionDelegate.Error;
                            result.Response = myUrlSessionDelegate.Response;
                        }
                        else
                        {
                            result.Data = NSUrlConnection.SendSynchronousRequest(request, out NSUrlResponse response, out NSError error);
                            result.Response = response;
                            result.Error = error;
                        }

                        // Runs after every send, so the shared reachability flag follows the
                        // latest outcome, success or failure.
                        OnCheckConnect(result.Error);

                        // A transport success with a non-200 status is still reported as an error:
                        // the NSError domain is the body text and the code is the negated status,
                        // so a 404 reply becomes error code -404 and the data is kept beside it.
                        if (result.Error == null && result.Response != null)
                        {
                            string responseResult = result.Data != null ?  result.Data.ToString() : "";
                            if (result.Response is NSHttpUrlResponse httpUrlResponse)
                            {
                                if (httpUrlResponse.StatusCode != 200)
                                {
                                    result.Error = new NSError((NSString)responseResult, (-1) * httpUrlResponse.StatusCode);
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e.ToString(), "SendSynchronousRequestCatch");
                    }finally
                    {
                        // The request is disposed on every path, including exceptions, which is
                        // why callers must not reuse it.
                        request?.Dispose();
                    }
                }
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "SendSynchronousRequestCatch");
            }

            return result;
        }

        /// <summary>
        /// Builds and sends a request for url after CheckDomain and trimming: a GET by default, or
        /// a JSON POST when bodyString is non-empty, using the session path when versionAfter9 is
        /// true. A null or empty url returns an empty result without sending anything. Any error,
        /// including one made from a non-200 status, is logged together with the url.
        /// </summary>
        private SendSynchronousRequestResult SendSynchronousRequest(string url, int timeout, string bodyString = "", bool versionAfter9 = false)
        {
            SendSynchronousRequestResult result = new SendSynchronousRequestResult();
            if (NSThread.IsMain)
            {
                Console.WriteLine("SendSynchronousRequest is MainThread:{0}", url);
            }

            if (string.IsNullOrEmpty(url))
            {
                return result;
            }

            try
            {
                using (new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    // TrimStart removes leading whitespace only; trailing spaces stay in the
                    // string handed to NSUrl.
                    string urlString = url.CheckDomain().TrimStart();
                    try
                    {
                        // GET is set first so that a request without a body stays a GET; a
                        // non-empty bodyString switches it to POST below.
                        request.HttpMethod = GarroVikApiUtilty.GET_METHOD;
                        try
                        {
                            // If the NSUrl constructor throws for this string, the catch falls
                            // back to NSUrl.FromString, and the body, JSON content type and POST
                            // method are not applied.
                            request.Url = new NSUrl(urlString);
                            if (!string.IsNullOrEmpty(bodyString))
                            {
                                request.Body = NSData.FromString(bodyString);
                                // The JSON content type is set only together with a body, so plain
                                // GETs carry no Content-Type header.
                                request[GarroVikApiUtilty.ContentType] = "application/json;charset=UTF-8";
                                request.HttpMethod = GarroVikApiUtilty.POST_METHOD;
                            }
                        }
                        catch (Exception e)
                        {
                            request.Url = NSUrl.FromString(urlString);
                        }

                        // The timeout is set after the url and body, so it applies to both the GET
                        // and the POST form of the request.
                        request.TimeoutInterval = timeout;
                        if (versionAfter9)
                        {
                            NSUrlSessionConfiguration configuration = NSUrlSessionConfiguration.DefaultSessionConfiguration;
                            MyUrlSessionDelegate myUrlSessionDelegate = new MyUrlSessionDelegate(timeout);
                            NSUrlSession session = NSUrlSession.FromConfiguration(configuration,
                                myUrlSessionDelegate, null);
                            NSUrlSessionDataTask dataTask = session.CreateDataTask(request);
                            dataTask.Resume();
                            myUrlSessionDelegate.WaitOne();
                            session.FinishTasksAndInvalidate();
                            session.Dispose();
                            dataTask.Dispose();
                            result.Data = myUrlSessionDelegate.Data;
                            result.Error = myUrlSessionDelegate.Error;
                            result.Response = myUrlSessionDelegate.Response;
                        }
                        else
                        {
                            result.Data = NSUrlConnection.SendSynchronousRequest(request, out NSUrlResponse response, out NSError error);
                            result.Response = response;
                            result.Error = error;
                        }

                        OnCheckConnect(result.Error);
                        if (result.Error == null && result.Response != null)
                        {
                            string responseResult = result.Data != null ? result.ToString() : "";
                            if (result.Response is NSHttpUrlResponse)
                            {
                                var httpUrlResponse = result.Response as NSHttpUrlResponse;
                                if (httpUrlResponse.StatusCode != 200)
                                {
                                    // Same negated-status rule as the Foundation sender: a 500
                                    // reply becomes error code -500, which GetString then copies
                                    // into ErrorCode.
                                    result.Error = new NSError((NSString)responseResult, (-1) * httpUrlResponse.StatusCode);
                                }
                            }
                        }

                        if (result.Error != null)
                        {
                            // Transport errors and negated-status errors are both logged here with
                            // the url as requested, before the caller sees the result.
                            Log.Information($"Request error, code:{result.Error.Code}, description:{result.Error}  , url:{url}");
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e.ToString(), "SendSynchronousRequestCatch");
                    }finally
                    {
                        request?.Dispose();
                    }
                }
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(), "SendSynchronousRequestCatch");
            }

            return result;
        }

        /// <summary>
        /// Plain GET through NSUrlConnection with timer as the timeout, without basic parameters or
        /// token. Both out values are cleared first, so a null or empty url returns null data with
        /// a null error and response. A non-200 status produces data plus an error coded with the
        /// negated status.
        /// </summary>
        public NSData SendSynchronousRequest(string url, int timer, out NSError error, out NSUrlResponse response)
        {
            if (NSThread.IsMain)
            {
                Console.WriteLine("SendSynchronousRequest is MainThread:{0}", url);
            }
            NSData result = null;
            error = null;
            response = null;
            if (string.IsNullOrEmpty(url))
            {
                return result;
            }

            try
            {
                using (new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    try
                    {
                        // CheckDomain is applied here, but unlike the string overloads no
                        // timestamp, client parameters or jt token are added.
                        request.Url = new NSUrl(url.CheckDomain());
                        request.HttpMethod = GarroVikApiUtilty.GET_METHOD;
                        request.TimeoutInterval = timer;
                        // The out parameters are filled straight from NSUrlConnection, so the
                        // caller sees the same response object that the status check below
                        // inspects.
                        result = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                        if (error == null && response != null)
                        {
                            string responseResult = result != null ? result.ToString() : "";
                            if (response is NSHttpUrlResponse)
                            {
                                var httpUrlResponse = response as NSHttpUrlResponse;
                                if (httpUrlResponse.StatusCode != 200)
                                {
                                    error = new NSError(new NSString(responseResult), (-1) * httpUrlResponse.StatusCode);
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("SendSynchronousRequest 2" + e.ToString());
                    }
                    finally
                    {
                        request?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SendSynchronousRequest 1:{0}", e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Convenience GET with a fixed 30-second timeout that, unless appendBasicParam is false,
        /// first adds the client parameters and jt token through AppendBasicInfoToUrl. Only the
        /// Data field is returned; error and response are dropped, so the data may be present even
        /// when the status was not 200.
        /// </summary>
        public NSData SendSynchronousRequest(string url, bool appendBasicParam = true)
        {
            if (appendBasicParam)
            {
                url = AppendBasicInfoToUrl(url);
            }

            return SendSynchronousRequest(url, 30).Data;
        }

        /// <summary>
        /// GET with client parameters and token appended and a fixed 30-second timeout, returning
        /// the raw body or null. It does not check the HTTP status; any transport error discards
        /// the data so the caller only gets bytes from an error-free response.
        /// </summary>
        private NSData SendSynchronousRequestWithFile(String url, out NSError error)
        {
            if (NSThread.IsMain)
            {
                Console.WriteLine("SendSynchronousRequest is MainThread:{0}", url);
            }

            NSData result = null;
            error = null;
            try
            {
                using (new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    NSUrlResponse response = new NSUrlResponse();

                    // NSUrl.FromString returns null for a string it can't parse; that case ends
                    // the call early with null data and a null error.
                    NSUrl nsUrl = NSUrl.FromString(AppendBasicInfoToUrl(url).CheckDomain());
                    if (nsUrl == null)
                    {
                        Log.Warning("SendSynchronousRequestCatch nsurl is NULL url{0}", url);
                        return result;
                    }
                    try
                    {
                        request.Url = nsUrl;
                        request.HttpMethod = GarroVikApiUtilty.GET_METHOD;
                        request.TimeoutInterval = 30;
                        result = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                        if (error != null)
                        {
                            // Data is cleared whenever an error is reported, so callers only have
                            // to test the error or the data, not both.
                            result = null;
                        }
                    }
                    catch (ThreadAbortException e)
                    {
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e.ToString(), "SendSynchronousRequestWithFileCatch");
                    }finally
                    {
                        request?.Dispose();
                    }
                }
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                Console.WriteLine("SendSynchronousRequest 2" + e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Uploads zipFile as a multipart/form-data POST with a 20-second timeout, without client
        /// parameters. It returns "success" on HTTP 200, the numeric status as text for any other
        /// status, the body text only when the response isn't an HTTP response, and an empty string
        /// on a transport error or exception. fromModule gets a suffix and names the log source.
        /// </summary>
        public string PostToJira(string url, string zipFile, string fromModule)
        {
            string result = "";
            fromModule += "/PostToJira";
            try
            {
                using (new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(url.CheckDomain()),
                        NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 20);
                    request.HttpMethod = GarroVikApiUtilty.POST_METHOD;
                    request.TimeoutInterval = 20;
                    //设置HTTP头
                    string newBoundary1 = tbCommon.RandomBoundary();
                    request[GarroVikApiUtilty.ContentType] = "0";
                    request[GarroVikApiUtilty.ContentType] = string.Format("multipart/form-data; boundary={0}", newBoundary1);
                    request["X-Atlassian-Token"] = "nocheck";
                    request["Charset"] = "UTF-8";
                    //设置HTTPBody
                    request.Body = WebHelper.Share.GetPostDataFromFile(zipFile, new NameValueCollection(), newBoundary1);
                    request[GarroVikApiUtilty.ContentLength] = request.Body.Length.ToString();

                    NSUrlResponse response = new NSUrlResponse();
                    // This NSError is only an initial value; the synchronous call's out parameter
                    // replaces it.
                    NSError error = new NSError(new NSString(fromModule), 0, new NSDictionary());
                    NSData responseData = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                    if (error != null)
                    {
                        Log.Warning(error.ToString(), fromModule);
                    }
                    else
                    {
                        if (responseData != null && responseData.Length > 0)
                        {
                            result = responseData.ToString();
                        }

                        if (response != null)
                        {
                            if (response is NSHttpUrlResponse)
                            {
                                // On an HTTP response the status decides the result, replacing any
                                // body text set just above.
                                long nStatusCode = (long)(response as NSHttpUrlResponse).StatusCode;
                                if (nStatusCode == 200)
                                {
                                    result = "success";
                                }
                                else
                                {
                                    result = (response as NSHttpUrlResponse).StatusCode.ToString();
                                }
                            }
                        }
                    }

                    response?.Dispose();
                    request?.Dispose();
                }
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, fromModule);
            }

            return result;
        }

        /// <summary>
        /// POSTs postDataString as UTF-8 JSON with a 30-second timeout, ignoring the local cache,
        /// and returns the reply text, or an empty string on an error or exception. It adds no
        /// client parameters and does not look at the HTTP status, so a non-200 body is returned
        /// like a 200 one.
        /// </summary>
        public string PostStringForJson(string url, string postDataString)
        {
            if (NSThread.IsMain)
            {
                Console.WriteLine("PostStringForJson is MainThread:{0}", url);
            }
            string result = "";
            try
            {
                using (new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(url.CheckDomain()),
                        NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 30);
                    request.HttpMethod = GarroVikApiUtilty.POST_METHOD;
                    request.TimeoutInterval = 30;
                    request.Body = NSData.FromArray(Encoding.UTF8.GetBytes(postDataString));
                    // Content-Length is the UTF-8 byte count, not the character count: "é" counts
                    // as 2 bytes, matching the body built on the line above.
                    request[GarroVikApiUtilty.ContentLength] = Encoding.UTF8.GetByteCount(postDataString).ToString();
                    request[GarroVikApiUtilty.ContentType] = GarroVikApiUtilty.APPLICATION_JSON;

                    NSUrlResponse response = new NSUrlResponse();
                    NSError error = new NSError(new NSString(GarroVikApiUtilty.PostStringForJsonFrom), 0, new NSDictionary());
                    NSData responseData =
                        NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                    // Only the transport error feeds the reachability flag; the HTTP status is not
                    // considered here.
                    OnCheckConnect(error);
                    if (error != null)
                    {
                        Log.Warning(error.ToString(), GarroVikApiUtilty.PostStringForJsonFrom);
                    }
                    else if (responseData != null && responseData.Length > 0)
                    {
                        result = responseData.ToString();
                    }

                    response?.Dispose();
                    request?.Dispose();
                }
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, GarroVikApiUtilty.PostStringForJsonFrom);
            }

            return result;
        }

        /// <summary>
        /// Same body encoding as PostStringForJson but without a Content-Type header and sent
        /// through the session path of SendSynchronousRequestFoundation, so a non-200 status comes
        /// back as an error that is logged while the result stays empty.
        /// </summary>
        public string PostStringForGA(string url, string postDataString)
        {
            if (NSThread.IsMain)
            {
                Console.WriteLine("PostStringForGA is MainThread:{0}", url);
            }
            string result = "";
            try
            {
                using (new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(url.CheckDomain()),
                        NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 30);
                    request.HttpMethod = GarroVikApiUtilty.POST_METHOD;
                    request.TimeoutInterval = 30;
                    request.Body = NSData.FromArray(Encoding.UTF8.GetBytes(postDataString));
                    request[GarroVikApiUtilty.ContentLength] = Encoding.UTF8.GetByteCount(postDataString).ToString();

                    NSUrlResponse response = new NSUrlResponse();
                    NSError error = new NSError(new NSString(GarroVikApiUtilty.PostStringForGAFrom), 0, new NSDictionary());
                    // The session path is forced with true and a fixed 30-second timeout; the
                    // returned error already carries the negated status for non-200 replies.
                    var sendResult = SendSynchronousRequestFoundation(request, 30, true);
                    OnCheckConnect(sendResult.Error);
                    if (sendResult.Error != null)
                    {
                        Log.Warning(sendResult.Error.ToString(), GarroVikApiUtilty.PostStringForGAFrom);
                    }
                    else if (sendResult.Data != null && sendResult.Data.Length > 0)
                    {
                        result = sendResult.Data.ToString();
                    }

                    response?.Dispose();
                    request?.Dispose();
                }
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, GarroVikApiUtilty.PostStringForGAFrom);
            }

            return result;
        }

        /// <summary>
        /// GET overload: the null body keeps the method as GET in the full version.
        /// </summary>
        private MemoryStream GetRespStream(string url, int timeout)
        {
            return GetRespStream(url, timeout, null);
        }

        /// <summary>
        /// Fetches url with client parameters and token appended through HttpWebRequest, POSTing
        /// postData as form-encoded when it is non-empty, and returns the body in a MemoryStream,
        /// decompressed when the response has a Content-Encoding header. Any exception returns
        /// null. timeout is in seconds and is converted to milliseconds, so 20 becomes 20000.
        /// </summary>
        private MemoryStream GetRespStream(string url, int timeout, byte[] postData)
        {
            MemoryStream ret = null;
            HttpWebRequest httpRequest = null;
            HttpWebResponse response = null;

            try
            {
                httpRequest = WebRequest.Create(AppendBasicInfoToUrl(url)) as HttpWebRequest;
                httpRequest.Timeout = timeout * 1000;
                httpRequest.AllowAutoRedirect = true;
                httpRequest.Method = GarroVikApiUtilty.GET_METHOD;

                if (postData != null && postData.Length > 0)
                {
                    httpRequest.Method = GarroVikApiUtilty.POST_METHOD;
                    httpRequest.ContentLength = postData.Length;
                    httpRequest.ContentType = "application/x-www-form-urlencoded";
                    // The request body must be written and its stream closed before GetResponse is
                    // called, or the request is not complete.
                    Stream reqStream = httpRequest.GetRequestStream();
                    reqStream.Write(postData, 0, postData.Length);
                    reqStream.Close();
                }

                response = httpRequest.GetResponse() as HttpWebResponse;
                MemoryStream respStream = new MemoryStream();
                // The body is copied only when a length or a content type is reported; a reply
                // without a length, such as a chunked one, is still read if it has a Content-Type,
                // and otherwise an empty stream is passed on.
                if (response.ContentLength > 0 || !string.IsNullOrEmpty(response.ContentType))
                {
                    using (Stream webRespStream = response.GetResponseStream())
                    {
                        byte[] buffer = new byte[4096];
                        int readed = webRespStream.Read(buffer, 0, buffer.Length);
                        while (readed > 0)
                        {
                            respStream.Write(buffer, 0, readed);
                            readed = webRespStream.Read(buffer, 0, buffer.Length);
                        }
                    }
                }

                // TryDecompressGzip returns either the same stream or a new one; the original is
                // closed only in the second case, so the stream handed back always stays open.
                ret = TryDecompressGzip(respStream, response);
                if (respStream != ret)
                {
                    respStream.Close();
                }
            }
            catch
            {
            }
            finally
            {
                // The response is closed on every path; the returned MemoryStream holds its own
                // copy of the body, so it stays usable afterwards.
                response?.Close();
            }

            return ret;
        }

        /// <summary>
        /// Treats any Content-Encoding header, whatever its value, as gzip and inflates msResp into
        /// a new stream. With no such header, or when decompression throws because the data isn't
        /// gzip, the input stream is returned instead.
        /// </summary>
        private MemoryStream TryDecompressGzip(MemoryStream msResp, WebResponse wResp)
        {
            MemoryStream msRet = null;
            try
            {
                bool hasGZip = false;
                foreach (string obj in wResp.Headers)
                {
                    if (obj.ToLower() == "content-encoding")
                    {
                        hasGZip = true;
                        break;
                    }
                }

                if (!hasGZip)
                {
                    return msResp;
                }

                // The copy loop in GetRespStream left the position at the end, so the stream is
                // rewound before GZipStream reads it.
                msResp.Seek(0, SeekOrigin.Begin);
                GZipStream gs = new GZipStream(msResp, CompressionMode.Decompress);
                byte[] buffer = new byte[5 * 1024];
                int nGzipRet = 0;
                nGzipRet = gs.Read(buffer, 0, buffer.Length);
                msRet = new MemoryStream();
                while (nGzipRet > 0)
                {
                    msRet.Write(buffer, 0, nGzipRet);
                    nGzipRet = gs.Read(buffer, 0, buffer.Length);
                }

                // The new stream is left positioned at its end after the copy; GetImageDataFromUrl
                // rewinds before reading.
                return msRet;
            }
            catch
            {
                // On failure the raw, possibly still compressed bytes are returned, and any partly
                // filled msRet is dropped.
                msRet = msResp;
            }

            return msRet;
        }

        /// <summary>
        /// Returns the response body as NSData, or null when GetRespStream failed; timeout is in
        /// seconds. Despite the name, any body is returned, not only images.
        /// </summary>
        public NSData GetImageDataFromUrl(string url, int timeout)
        {
            NSData imageData = null;
            try
            {
                MemoryStream msResp = GetRespStream(url, timeout);
                if (msResp != null)
                {
                    // The stream comes back positioned at its end, so it is rewound first; without
                    // this NSData.FromStream would read nothing.
                    msResp.Position = 0;
                    imageData = NSData.FromStream(msResp);
                    msResp.Close();
                    msResp.Dispose();
                }
            }
            catch (Exception er)
            {
                Log.Warning(er, GarroVikApiUtilty.getProfileImageFrom);
            }

            return imageData;
        }

        /// <summary>
        /// Requests a config entry for key: a JSON object with key, account id, device id and
        /// country is serialized without indentation, encrypted with AirHelper.GetEncryptString and
        /// sent as the data query parameter of a GET, with a millisecond timestamp t and an
        /// optional type. Missing user fields fall back to empty strings, and a missing country to
        /// the last stored country.
        /// </summary>
        public ExecuteResult GetCommonConfig(string key, string deviceType = "")
        {
            AirSocket socket = AirSocket.Shares;
            JObject jsonBodyDict = new JObject();
            jsonBodyDict.Add("key", key);
            jsonBodyDict.Add("account_id", socket.User?.AccountId ?? "");
            jsonBodyDict.Add("device_id", socket.User?.DeviceID ?? "");
            jsonBodyDict.Add("country", socket.User?.Country ?? AirConfig.Shares.LastCountry);

            string json = AirHelper.GetEncryptString(jsonBodyDict.ToString(Formatting.None), AirCommon.Get_New_Key);
            // GET 版本
            string url = string.Format("{0}?data={1}&t={2}", AirSetting.UrlGetCommonConfig, json,
                DateTimeHelper.CurrentUnixMilliseconds);
            if (deviceType.IsNotEmpty())
            {
                url += string.Format("&type={0}", deviceType);
            }

            // Goes through GetString(url), so the request also gets GetString's own timestamp, the
            // client parameters, the jt token and one retry after a token refresh.
            return Share.GetString(url);
        }

        /// <summary>
        /// Default call: 20-second timeout, no body, one retry after a token refresh.
        /// </summary>
        public ExecuteResult GetString(string url)
        {
            return GetString(url, 20, "");
        }

        /// <summary>
        /// Same as GetString(url) except tryCount is 0, so a 40001 or 40002 reply is returned as is
        /// with no retry.
        /// </summary>
        public ExecuteResult GetStringWithoutTry(string url)
        {
            return GetString(url, 20, true, "", 0, true, false, false, false, true);
        }

        /// <summary>
        /// A non-empty jsonParam turns the request into a JSON POST. allowCertificateTrust is
        /// passed on as the private sender's versionAfter9 argument, so true selects the
        /// NSUrlSession path.
        /// </summary>
        public ExecuteResult GetString(string url, int timeout, string jsonParam = "", bool allowCertificateTrust = false)
        {
            return GetString(url, timeout, true, jsonParam, 1, true, false, false, allowCertificateTrust);
        }

        /// <summary>
        /// Same as the overload above but with addJtoken false and tryCount 0: no jt token is added
        /// and token errors are not retried.
        /// </summary>
        public ExecuteResult GetStringWithoutJtoken(string url, int timeout, string jsonParam = "", bool allowCertificateTrust = false)
        {
            return GetString(url, timeout, true, jsonParam, 0, false, false, false, allowCertificateTrust);
        }

        /// <summary>
        /// session is added as a query parameter with '?' or '&amp;' depending on whether the url
        /// already has a query, e.g. "/a?x=1" with "s1" gives "/a?x=1&amp;session=s1"; the value is
        /// inserted as given.
        /// </summary>
        public ExecuteResult GetString(string url, string session, int timeout, bool addJtoken = true, bool allowTrust = false)
        {
            if (url.Contains("?"))
            {
                url = string.Format("{0}&{1}={2}", url, "session", session);
            }
            else
            {
                url = string.Format("{0}?{1}={2}", url, "session", session);
            }

            // One retry after a token refresh, as in the default call, with addJtoken and
            // allowTrust passed through.
            return GetString(url, timeout, true, "", 1, addJtoken, false, false, allowTrust);
        }

        /// <summary>
        /// Same session appending, then the default 20-second call with one retry.
        /// </summary>
        public ExecuteResult GetString(string url, string session)
        {
            if (url.Contains("?"))
            {
                url = string.Format("{0}&{1}={2}", url, "session", session);
            }
            else
            {
                url = string.Format("{0}?{1}={2}", url, "session", session);
            }

            return GetString(url);
        }

        /// <summary>
        /// Same session appending, then a call with tryCount 0, so token errors are not retried.
        /// </summary>
        public ExecuteResult GetStringWithoutTry(string url, string session)
        {
            if (url.Contains("?"))
            {
                url = string.Format("{0}&{1}={2}", url, "session", session);
            }
            else
            {
                url = string.Format("{0}?{1}={2}", url, "session", session);
            }

            return GetString(url, 20, true, "", 0);
        }

        /// <summary>
        /// Keeps SCNetworkReachability's NetworkIsConnected in step with request results: a null
        /// error sets it true, the not-connected error code sets it false, and any other error
        /// leaves it unchanged.
        /// </summary>
        private void OnCheckConnect(NSError error)
        {
            if (error != null)
            {
                var errorCode = (int)error.Code;
                if (errorCode == GarroVikApiUtilty.NSURLErrorNotConnectedToInternet)
                {
                    SCNetworkReachability.Shares.NetworkIsConnected = false;
                    return;
                }
            }
            else
            {
                SCNetworkReachability.Shares.NetworkIsConnected = true;
            }
        }

        /// <summary>
        /// Central string request. It optionally runs CheckDomain, appends a millisecond t
        /// timestamp, adds the client parameters and, when addJtoken is true, the jt token, then
        /// sends through the private SendSynchronousRequest. An error sets ErrorCode and Message
        /// with Code left 0; a body sets Code 1 and Value to the UTF-8 text or to the NSData; a
        /// text body containing the error-code key has Code replaced by that JSON value.
        /// </summary>
        public ExecuteResult GetString(string url, int timeout, bool addTimeStamp, string jsonParam = "", int tryCount = 1, bool addJtoken = true, bool allowServicesTip = false,
            bool returnNSData = false, bool allowCertificateTrust = false, bool checkDomains = true)
        {
            if (NSThread.IsMain)
            {
                Console.WriteLine("GetString is MainThread:{0}", url);
            }
            // A caller sees Code 0 with empty Message and Value when nothing was received, for
            // example when the reply had no data or a ThreadAbortException was swallowed.
            ExecuteResult executeResult = new ExecuteResult
            {
                Code = 0,
                Message = "",
                Value = ""
            };
            try
            {
                string urlStr = checkDomains ? url.CheckDomain() : url;
                // The timestamp is appended with '?' or '&' depending on the url, e.g. "/cfg"
                // becomes "/cfg?t=1700000000000".
                if (addTimeStamp)
                {
                    string unixTimeNow = DateTimeHelper.CurrentUnixMilliseconds.ToString();
                    if (urlStr.Contains("?"))
                    {
                        urlStr = string.Format("{0}&{1}={2}", urlStr, "t", unixTimeNow);
                    }
                    else
                    {
                        urlStr = string.Format("{0}?{1}={2}", urlStr, "t", unixTimeNow);
                    }
                }

                // Runs after the timestamp, so the url already has a query and the client
                // parameters are added one by one with '&'.
                urlStr = AppendBasicInfoToUrl(urlStr, addJtoken);
                SendSynchronousRequestResult responseData = SendSynchronousRequest(urlStr, timeout, jsonParam, allowCertificateTrust);
                if (responseData.Error != null)
                {
                    // HTTP statuses arrive here negated, so a 503 reply sets ErrorCode -503.
                    executeResult.ErrorCode = (int)responseData.Error.Code;
                    executeResult.Message = responseData.Error.ToString();
                }
                else if (responseData.Data != null)
                {
                    // With returnNSData the body is not decoded or parsed, so the JSON error-code
                    // handling below is skipped.
                    if (returnNSData)
                    {
                        executeResult.Code = 1;
                        executeResult.Value = responseData.Data;
                    }
                    else
                    {
                        string jsonContent = (string)responseData.Data.ToString(NSStringEncoding.UTF8);
                        executeResult.Code = 1;
                        executeResult.Value = jsonContent;
                        // A substring test decides whether to parse; only text that mentions the
                        // error-code key is parsed as JSON.
                        if (jsonContent.Contains(GarroVikApiUtilty.ErrorCode))
                        {
                            JsonObject jsonObj = JsonParser.ParseString(jsonContent);
                            if (jsonObj != null)
                            {
                                // The JSON code replaces the 1 set above, so a parsed reply
                                // reports the server's own code through Code.
                                int code = jsonObj.GetInt(GarroVikApiUtilty.ErrorCode);
                                executeResult.Code = code;
                                executeResult.JsonObject = jsonObj;
                                switch (code)
                                {
                                    // -99999 posts a ShowServicesErrorTipEventArgs on EventBus
                                    // only when allowServicesTip is true; Code stays -99999 either
                                    // way.
                                    case -99999:
                                        {
                                            if (allowServicesTip)
                                            {
                                                ShowServicesErrorTipEventArgs eventArgs = new ShowServicesErrorTipEventArgs
                                                {
                                                    JsonObject = jsonObj
                                                };
                                                EventBus.Shares.Post(eventArgs);
                                            }

                                            break;
                                        }
                                    // For code 0, a services-code field, when present, overrides
                                    // Code, and the msg field always becomes Message.
                                    case 0:
                                        {
                                            if (jsonObj.ContainsKey(GarroVikApiUtilty.ServicesCode))
                                            {
                                                executeResult.Code = jsonObj.GetInt(GarroVikApiUtilty.ServicesCode);
                                            }

                                            executeResult.Message = jsonObj.GetString(GarroVikApiUtilty.Msg);
                                            break;
                                        }
                                    case 40001:
                                    case 40002:
                                        {
                                            // On 40001 or 40002 the token is refreshed and the
                                            // request repeated from the original url with tryCount
                                            // - 1, rebuilding timestamp and parameters. Only the
                                            // first five arguments are passed, so addJtoken,
                                            // allowServicesTip, returnNSData,
                                            // allowCertificateTrust and checkDomains fall back to
                                            // their defaults. With tryCount 1 there is one retry,
                                            // and that nested call, having 0, returns whatever it
                                            // gets.
                                            if (tryCount > 0 && AirSocket.Shares.RefreshJToken())
                                            {
                                                executeResult = GetString(url, timeout, addTimeStamp, jsonParam, tryCount - 1); //新增JToke后继续请求
                                            }

                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException e)
            {

            }
            catch (Exception e)
            {
                // Any other exception sets ErrorCode -1 and puts the exception text in Message.
                executeResult.ErrorCode = -1;
                executeResult.Message = e.ToString();
                Log.Warning(e, GarroVikApiUtilty.GetStringFrom);
            }

            return executeResult;
        }

        /// <summary>
        /// Adds the client parameters v, bt, db, dblg, app_v and app_osv, then the jt token. A url
        /// without '?' gets all six in one query; a url with a query gets each only when its name
        /// isn't already found. The test is a plain substring search, so a name appearing anywhere,
        /// such as "db" inside a path or another value, counts as present.
        /// </summary>
        public string AppendBasicInfoToUrl(string url, bool addJtoken = true, bool addBasicUrl = true)
        {
            // tempUrl is taken once from the input, so the parameters added below don't affect the
            // later checks, including the 'jt=' check.
            string tempUrl = url.Replace("?", "").Replace("https://", "");
            if (addBasicUrl)
            {
                if (!url.Contains("?"))
                {
                    url = string.Format("{0}?v={1}&bt={2}&db={3}&dblg={4}&app_v={5}&app_osv={6}", url, SeldeVia.Common.GetSoftVersion(), AirHelper.Device_Type,
                        UrlEncode(SeldeVia.Common.GetChannelID()), AirConfig.Shares.CurrentUILanguage, SeldeVia.Common.GetVersionNumber(),
                        SeldeVia.Common.GetMacOSVersion());
                }
                else
                {
                    if (!tempUrl.Contains("v="))
                    {
                        url = string.Format("{0}&v={1}", url, SeldeVia.Common.GetSoftVersion());
                    }

                    if (!tempUrl.Contains("bt"))
                    {
                        url = string.Format("{0}&bt={1}", url, AirHelper.Device_Type);
                    }

                    if (!tempUrl.Contains("db"))
                    {
                        // Only the channel ID is URL-encoded; the other values are inserted as
                        // they are returned.
                        url = string.Format("{0}&db={1}", url, UrlEncode(SeldeVia.Common.GetChannelID()));
                    }

                    if (!tempUrl.Contains("dblg"))
                    {
                        url = string.Format("{0}&dblg={1}", url, AirConfig.Shares.CurrentUILanguage);
                    }

                    if (!tempUrl.Contains("app_v"))
                    {
                        url = string.Format("{0}&app_v={1}", url, SeldeVia.Common.GetVersionNumber());
                    }

                    if (!tempUrl.Contains("app_osv"))
                    {
                        url = string.Format("{0}&app_osv={1}", url, SeldeVia.Common.GetMacOSVersion());
                    }
                }
            }

            // jt is added only when addJtoken is true, the input had no 'jt=' and a user is signed
            // in; it goes after '?' or '&' depending on the url as built so far, which already has
            // a query whenever addBasicUrl is true.
            if (addJtoken && !tempUrl.Contains("jt=") && AirSocket.Shares.User != null)
            {
                if (!url.Contains("?"))
                {
                    url = string.Format("{0}?jt={1}", url, AirSocket.Shares.User.JToken);
                }
                else
                {
                    url = string.Format("{0}&jt={1}", url, AirSocket.Shares.User.JToken);
                }
            }

            return url;
        }

        /// <summary>
        /// Returns only v, bt and db, without a leading '?' or '&amp;', for callers that join it to
        /// a query themselves.
        /// </summary>
        public string GetBasicInfoOfUrl()
        {
            return string.Format("v={0}&bt={1}&db={2}", SeldeVia.Common.GetSoftVersion(), AirHelper.Device_Type,
                WebHelper.Share.UrlEncode(SeldeVia.Common.GetChannelID()));
        }

        /// <summary>
        /// Builds a multipart/form-data body in memory: one part per formData entry, then a part
        /// named file holding the file's bytes under its file name, then the closing boundary.
        /// Returns null if the file can't be opened or read. The caller must send the same boundary
        /// in the Content-Type header.
        /// </summary>
        public NSMutableData GetPostDataFromFile(string fileName, NameValueCollection formData, string boundary)
        {
            if (NSThread.IsMain)
            {
                Console.WriteLine("GetPostDataFromFile is MainThread:{0}", fileName);
            }
            NSMutableData attatchmentMutableData = new NSMutableData();

            try
            {
                // 先判断是否有参数数据对
                var partHeader = new StringBuilder();
                // Each form field becomes "--boundary", a Content-Disposition line with its name,
                // a blank line, then the value followed by CRLF.
                foreach (string key in formData.Keys)
                {
                    string value = formData[key];
                    partHeader.AppendFormat("--{0}\r\n", boundary)
                        .AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n", key, value);
                }

                // With boundary B and file /tmp/a.zip this part header reads: --B, then
                // Content-Disposition: form-data; name="file"; filename="a.zip", then
                // Content-Transfer-Encoding: binary and a blank line before the raw bytes.
                partHeader.AppendFormat("--{0}\r\n", boundary)
                    .AppendFormat("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\n", Path.GetFileName(fileName))
                    .Append("Content-Transfer-Encoding: binary\r\n\r\n");

                byte[] beginBoundary = Encoding.UTF8.GetBytes(partHeader.ToString());
                // The closing delimiter starts with CRLF, which ends the file part, then
                // "--boundary--" and a final CRLF.
                string endboundary = string.Format("\r\n--{0}--\r\n", boundary);
                byte[] endBoundaryBytes = Encoding.UTF8.GetBytes(endboundary);

                attatchmentMutableData.AppendBytes(beginBoundary);
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        // 4 MiB chunks limit each read, but the whole file still ends up in
                        // attatchmentMutableData.
                        byte[] byteFile = new byte[4 * 1024 * 1024];
                        int readCount = 0;
                        while ((readCount = fs.Read(byteFile, 0, byteFile.Length)) != 0)
                        {
                            attatchmentMutableData.AppendBytes(byteFile, 0, readCount);
                        }

                        // The buffer is zeroed after copying so the file bytes don't stay in it
                        // once it is released.
                        Array.Clear(byteFile, 0, byteFile.Length);
                        byteFile = null;
                    }
                    catch
                    {
                        // A read error returns null; the using block still closes the file.
                        return null;
                    }
                }

                attatchmentMutableData.AppendBytes(endBoundaryBytes);
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                // An open failure or other error is printed and the method returns null.
                Console.WriteLine(e.ToString(), "GetPostDataFromFile");
                attatchmentMutableData = null;
            }

            return attatchmentMutableData;
        }

        /// <summary>
        /// Sends an already built multipart body with a 15-second timeout and Connection: close,
        /// without client parameters. fileLength is sent as Content-Length as given, so it has to
        /// match postdata's byte length. On success Code is 1 and Value the reply text, or the HTTP
        /// status as text when the reply is empty; the status isn't compared with 200.
        /// </summary>
        public ExecuteResult PostData(string url, NSData postdata, string boundary, uint fileLength)
        {
            if (NSThread.IsMain)
            {
                Console.WriteLine("PostData is MainThread:{0}", url);
            }
            ExecuteResult executeResult = new ExecuteResult
            {
                Code = 0,
                Message = "",
                Value = ""
            };
            try
            {
                string resultString = "";
                using (new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(url.CheckDomain()),
                        NSUrlRequestCachePolicy.UseProtocolCachePolicy, 15);
                    request.HttpMethod = GarroVikApiUtilty.POST_METHOD;
                    request[GarroVikApiUtilty.Connection] = "close";
                    request[GarroVikApiUtilty.ContentType] = string.Format("multipart/form-data; boundary={0}", boundary);
                    request[GarroVikApiUtilty.ContentLength] = fileLength.ToString();
                    request.Body = postdata;
                    NSUrlResponse response = new NSUrlResponse();
                    NSError error = new NSError(new NSString(GarroVikApiUtilty.PostDataFrom), 0, new NSDictionary());
                    NSData responseData = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                    OnCheckConnect(error);
                    if (error != null)
                    {
                        executeResult.ErrorCode = (int)error.Code;
                        executeResult.Message = error.ToString();
                    }
                    else
                    {
                        // A null responseData throws here and is reported through the catch as
                        // ErrorCode -1.
                        if (responseData.Length > 0)
                        {
                            resultString = responseData.ToString();
                        }

                        if (resultString.Length == 0)
                        {
                            // An empty reply yields the status code as text, e.g. "204".
                            resultString = (response as NSHttpUrlResponse).StatusCode.ToString();
                        }

                        executeResult.Code = 1;
                        executeResult.Value = resultString;
                    }
                }
            }
            catch (Exception e)
            {
                executeResult.ErrorCode = -1;
                executeResult.Message = e.ToString();
                Log.Warning(e.ToString(), GarroVikApiUtilty.PostDataFrom);
            }

            return executeResult;
        }

        /// <summary>
        /// Form-encoded POST of the string's bytes with one retry after a token refresh.
        /// </summary>
        public ExecuteResult PostData(string url, string json, int timeout = 20, int tryCount = 1)
        {
            return PostDataSub(url, NSData.FromString(json), "application/x-www-form-urlencoded", timeout, tryCount);
        }

        /// <summary>
        /// Same body as above but sent as text/html with no retry.
        /// </summary>
        public ExecuteResult PostDataForTextHtml(string url, string json, int timeout = 20)
        {
            return PostDataSub(url, NSData.FromString(json), GarroVikApiUtilty.TEXT_HTML, timeout, 0);
        }

        /// <summary>
        /// Raw bytes sent form-encoded with no retry.
        /// </summary>
        public ExecuteResult PostDataNoChecked(string url, byte[] arrPost, int timeout = 20)
        {
            return PostDataSub(url, NSData.FromArray(arrPost), "application/x-www-form-urlencoded", timeout, 0);
        }

        /// <summary>
        /// No jt token and one retry; allowCertificateTrust ends up as PostDataSub's versionAfter9
        /// argument.
        /// </summary>
        public ExecuteResult PostDataWithoutJToken(string url, byte[] arrPost, int timeout = 20, bool allowCertificateTrust = false)
        {
            return PostData(url, arrPost, timeout, 1, false, allowCertificateTrust);
        }

        /// <summary>
        /// allowCertificateTrust is passed as PostDataSub's versionAfter9, so true sends through
        /// the NSUrlSession path.
        /// </summary>
        public ExecuteResult PostData(string url, byte[] arrPost, int timeout = 20, int tryCount = 1, bool addJtoken = true, bool allowCertificateTrust = false)
        {
            return PostDataSub(url, NSData.FromArray(arrPost), "application/x-www-form-urlencoded", timeout, tryCount, addJtoken,
                true, allowCertificateTrust);
        }

        /// <summary>
        /// Shared POST path: the url gets client parameters and token as requested, then
        /// CheckDomain, and the body is sent with the given content type through
        /// SendSynchronousRequestFoundation, so non-200 statuses come back as negated-code errors.
        /// Results follow GetString: ErrorCode and Message on error, otherwise Code 1 and the UTF-8
        /// text, with Code replaced by the JSON error-code value when the text contains that key.
        /// </summary>
        private ExecuteResult PostDataSub(string url, NSData body, string contentType, int timeout, int tryCount = 0,
            bool addJtoken = true, bool addBasicUrl = true, bool versionAfter9 = false)
        {
            ExecuteResult executeResult = new ExecuteResult
            {
                Code = 0,
                Message = "",
                Value = ""
            };
            try
            {
                using (new NSAutoreleasePool())
                {
                    string resultString = "";
                    NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(AppendBasicInfoToUrl(url, addJtoken, addBasicUrl).CheckDomain()),
                        NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, timeout)
                    {
                        HttpMethod = GarroVikApiUtilty.POST_METHOD
                    };
                    // An empty contentType leaves the header unset rather than sending an empty
                    // value.
                    if (contentType.IsNotEmpty())
                    {
                        request[GarroVikApiUtilty.ContentType] = contentType;
                    }

                    // Content-Length is taken from the body's byte length.
                    request[GarroVikApiUtilty.ContentLength] = body.Length.ToString();
                    request.Body = body;
                    request.TimeoutInterval = timeout;
                    // SendSynchronousRequestFoundation disposes the request in its finally block,
                    // so this method does not read it again.
                    SendSynchronousRequestResult responseResult = SendSynchronousRequestFoundation(request, timeout, versionAfter9);
                    OnCheckConnect(responseResult.Error);
                    if (responseResult.Error != null)
                    {
                        executeResult.ErrorCode = (int)responseResult.Error.Code;
                        executeResult.Message = responseResult.Error.ToString();
                    }
                    else
                    {
                        if (responseResult.Data != null && responseResult.Data.Length > 0)
                        {
                            // An empty reply leaves Value as an empty string while Code is still
                            // 1.
                            resultString = (string)responseResult.Data.ToString(NSStringEncoding.UTF8);
                        }

                        executeResult.Code = 1;
                        executeResult.Value = resultString;

                        if (resultString.Contains(GarroVikApiUtilty.ErrorCode))
                        {
                            JsonObject jsonObj = JsonParser.ParseString(resultString);
                            if (jsonObj != null)
                            {
                                int code = jsonObj.GetInt(GarroVikApiUtilty.ErrorCode);
                                executeResult.Code = code;
                                executeResult.JsonObject = jsonObj;
                                switch (code)
                                {
                                    case 40001:
                                    case 40002:
                                        {
                                            // On 40001 or 40002 the token is refreshed and the
                                            // post repeated from the original url with the same
                                            // body and tryCount - 1. versionAfter9 isn't passed,
                                            // so the retry always uses the NSUrlConnection path.
                                            if (tryCount > 0 && AirSocket.Shares.RefreshJToken())
                                            {
                                                executeResult = PostDataSub(url, body, contentType, timeout, tryCount - 1, addJtoken, addBasicUrl);
                                            }

                                            break;
                                        }
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                // Exceptions set ErrorCode -1 with the exception text in Message; this path writes
                // nothing to the log.
                executeResult.ErrorCode = -1;
                executeResult.Message = e.ToString();
            }

            return executeResult;
        }
    }
}
