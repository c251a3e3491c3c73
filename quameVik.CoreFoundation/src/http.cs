/*
 * Wraps Foundation's synchronous NSUrlConnection API for blocking GET and POST requests, plus a
 * helper that saves a downloaded body to disk and a URL encoder. Each request runs inside an
 * NSAutoreleasePool and ignores locally cached data. Afterwards it removes any cached response for
 * the request from the shared cache. Errors come back through NSError out parameters or the
 * returned text. Caught exceptions go to the console or to a daily log under DocumentFolder/Logs,
 * so these methods return null or empty results instead of throwing for most failures.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using Foundation;

namespace quameVik.CoreFoundation
{
    public class Http
    {
        private NSObject _objInvoker = new NSObject();

        public Http()
		{
		}

        private static Http _instance = null;
        /// <summary>
        /// Lazily creates the shared instance on first call, without locking; the public
        /// constructor still allows separate instances.
        /// </summary>
        public static Http GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Http();
            }
            return _instance;
        }

        /// <summary>
        /// Resets the process-wide HttpEncoder to the default before encoding, replacing any custom
        /// encoder installed elsewhere. HttpUtility.UrlEncode encodes spaces as '+'.
        /// </summary>
        public string UrlEncode(String value)
        {
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
            return HttpUtility.UrlEncode(value);
        }

        #region DownloadFileForSync
        /// <summary>
        /// 同步下载文件，数据量大时请不同调用此方法
        /// </summary>
        public Boolean DownloadFileForSync(string url, string path)
        {
            NSError error = null;
            NSData data = sendSynchronousRequest(url, out error);

            Boolean downloadSuccess = false;
            // The called overload swaps in empty data when an error is set, so it is the error
            // check that rejects failed requests.
            if (data != null && error == null)
            {

                try {
                    byte[] bytes = new byte[data.Length];
                    // The body is copied from native memory into a managed array in one piece, so
                    // the whole file is held in memory twice while it is written.
                    Marshal.Copy(data.Bytes, bytes, 0, Convert.ToInt32(data.Length));
                    // The body is written to path + '.tmp' first, so a failed write leaves any
                    // existing file at path in place. Only afterwards is the old file deleted and
                    // the temp file moved over it.
                    String tmp = path + ".tmp";

                    using (Stream fs = new FileStream(tmp, System.IO.FileMode.Create))
                    {
                        fs.Write(bytes, 0, bytes.Length);
                        fs.Close();
                    }

                    // 将临时文件为正式文件
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    if (File.Exists(tmp))
                    {
                        File.Move(tmp, path);
                    }


                    downloadSuccess = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }

            }
            return downloadSuccess;
        }
        #endregion


        /// <summary>
        /// Uses NSUrl.FromString, so a malformed URL gives null, and the method returns null with
        /// no error set. No timeout is set here, so the default request interval applies.
        /// </summary>
        public NSData sendSynchronousRequest(string url, out NSError error)
        {
            NSData _data = null;
            error = null;

            try
            {

                // The pool drains the Objective-C objects created during the call when the using
                // block ends.
                using (NSAutoreleasePool a = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    NSUrlResponse response = new NSUrlResponse();
                    NSUrl nsUrl = NSUrl.FromString(url);

                    if (nsUrl != null)
                    {
                        try {
                            request.Url = nsUrl;
                            request.HttpMethod = "GET";
                            request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringCacheData;



                            _data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                            if (error != null)
                            {
                                // On error the body becomes an empty NSData through the string
                                // conversion, so callers get non-null data together with the
                                // error.
                                _data = (NSData)string.Empty;
                            }
                            // Drops any cached response for this request from the shared cache
                            // after each call.
                            NSUrlCache.SharedCache.RemoveCachedResponse(request);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("sendSynchronousRequest.ex = " + ex.Message);
                        }
                        finally
                        {
                            // The request is disposed whether or not sending threw.
                            request.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("sendSynchronousRequest.ex = " + ex.Message);
            }
            return _data;
        }

        #region sendSynchronousRequest
        /// <summary>
        /// A null or empty url returns null at once. Otherwise the data is returned as received,
        /// with no substitution when error is set.
        /// </summary>
        public NSData sendSynchronousRequest(string url, int timer, out NSError error)
        {
            NSData _data = null;
            error = null;
            if (string.IsNullOrEmpty(url))
            {
                return _data;
            }
            try
            {
                using (NSAutoreleasePool a = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    NSUrlResponse response = null;
                    try
                    {
                        request.Url = new NSUrl(url);
                        request.HttpMethod = "GET";
                        // TimeoutInterval is in seconds, so the 6000 passed by the one-argument
                        // overload allows up to 6000 seconds.
                        request.TimeoutInterval = timer;
                        request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringCacheData;
                        _data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                        NSUrlCache.SharedCache.RemoveCachedResponse(request);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("sendSynchronousRequest.ex = " + ex.Message);
                    }
                    finally
                    {
                        request.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return _data;
        }


        /// <summary>
        /// Same as the previous overload, but it also hands back the response so callers can read
        /// the HTTP status. The response stays null if the url is empty or sending throws.
        /// </summary>
        public NSData sendSynchronousRequest(string url, int timer, out NSError error, out NSUrlResponse response)
        {
            NSData _data = null;
            error = null;
            response = null;
            if (string.IsNullOrEmpty(url))
            {
                return _data;
            }
            try
            {
                using (NSAutoreleasePool a = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    try
                    {
                        request.Url = new NSUrl(url);
                        request.HttpMethod = "GET";
                        request.TimeoutInterval = timer;
                        request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringCacheData;
                        _data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                        NSUrlCache.SharedCache.RemoveCachedResponse(request);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("sendSynchronousRequest.ex = " + ex.Message);
                    }
                    finally
                    {
                        request.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return _data;
        }


        /// <summary>
        /// The error is discarded, so callers can judge success only from the returned data.
        /// </summary>
        public NSData sendSynchronousRequest(string url)
        {
            NSError nsError = null;

            return sendSynchronousRequest(url, 6000, out nsError);
        }
        #endregion

        /// <summary>
        /// Appends an entry headed by the current time, plus the function name when given, to a
        /// file named Log followed by the yyyyMMdd date, giving one file per local day.
        /// StreamWriter in append mode creates the file when needed, and failures are only printed.
        /// </summary>
        private void LogException(string text, string funcTitle)
        {
            string folder = "Logs";
            string LogFilePath = Path.Combine(Folder.DocumentFolder, folder);
            try
            {
                if (!Directory.Exists(LogFilePath))
                {
                    Directory.CreateDirectory(LogFilePath);
                }
                string filename = "Log" + System.DateTime.Now.ToString("yyyyMMdd") + ".log";
                filename = Path.Combine(LogFilePath, filename);

                using (StreamWriter writer = new StreamWriter(filename, true))
                {
                    writer.WriteLine("------------Time:" + System.DateTime.Now.ToString() + "---------------");
                    if (!string.IsNullOrEmpty(funcTitle))
                    {
                        writer.WriteLine("Function Name:" + funcTitle);
                    }

                    writer.WriteLine(text);

                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
            return;
        }

        #region HttpPostData
        /// <summary>
        /// Posts the string as the body with Content-Type text/html. Returns the body text, or the
        /// NSError's description when the request fails.
        /// </summary>
        public string HttpPostData(string url, string postdata, int timeout, out NSError error)
        {
            string responseString = string.Empty ;
            // error starts as a placeholder NSError with domain HttpPostData. The send overwrites
            // it, but if an exception occurs before the send, the placeholder stays and callers
            // see a non-null error.
            error = new NSError(new NSString("HttpPostData"), 0, new NSDictionary());
            try
            {
                using (NSAutoreleasePool a = new NSAutoreleasePool())
                {
                    var nsUrl = NSUrl.FromString(url);
                    // The 15000 timeout passed to the constructor is replaced by timeout a few
                    // lines later.
                    var request = new NSMutableUrlRequest(nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 15000);
                    request.HttpMethod = "POST";
                    request.Body = NSData.FromString(postdata);
                    request.TimeoutInterval = timeout;
                    request["Content-Type"] = "text/html";
                    request.CachePolicy =  NSUrlRequestCachePolicy.ReloadIgnoringCacheData;
    

                    NSUrlResponse response = new NSUrlResponse();
                    NSData data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                    if (error != null)
                    {
                        responseString = error.ToString()  ;
                    }
                    else if (data.Length > 0)
                    {
                        responseString = data.ToString();
                    }
                    NSUrlCache.SharedCache.RemoveCachedResponse(request);
                }
            }
            catch (Exception ex)
            {
                // Only the exception's Source is written to the log here.
                LogException(ex.Source, "HttpPostData");
            }

            return responseString;
        }

        /// <summary>
        /// Sends a caller-built multipart/form-data body separated by boundary. fileLength goes out
        /// as Content-Length exactly as given and is not computed from postdata.
        /// </summary>
        public  string HttpPostData(string url, NSData postdata, string boundary, uint fileLength)
        {
            string responseString = string.Empty;

            try
            {
                using (NSAutoreleasePool a = new NSAutoreleasePool())
                {
                    var nsUrl  = NSUrl.FromString(url);
                    var request = new NSMutableUrlRequest(nsUrl, NSUrlRequestCachePolicy.UseProtocolCachePolicy, 15000);
                    request.HttpMethod = "POST";
                    request["Connection"] = "keep-alive";
                    request["Content-Type"] = string.Format("multipart/form-data; boundary={0}", boundary);
                    request["Content-Length"] = fileLength.ToString();

                    request.Body = postdata;
                    request.CachePolicy =  NSUrlRequestCachePolicy.ReloadIgnoringCacheData;


                    NSUrlResponse response = new NSUrlResponse();
                    NSError error = new NSError(new NSString("HttpPostData"), 0, new NSDictionary());
                    // No TimeoutInterval is set afterwards, so the 15000-second interval from the
                    // constructor stays in effect.
                    NSData data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                    
					if ( error != null)
                    {
                        responseString = error.ToString()  ;
                        // Failures are both returned as text and written to the daily log.
                        LogException(error.ToString(), "HttpPostData");
                    }
                    else
                    {
                        if (data.Length > 0)
                        {
                            responseString = data.ToString();
                        }
                        // BUFF简易实现
                        if (responseString.Length == 0)
                        {
                            // An empty successful body is replaced by the HTTP status code as
                            // text, such as '204', so a success still yields a non-empty string.
                            responseString = (response as NSHttpUrlResponse).StatusCode.ToString() ;

                        }
                    }
                    NSUrlCache.SharedCache.RemoveCachedResponse(request);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "HttpPostData");
            }

            return responseString;
        }

        /// <summary>
        /// Posts raw bytes with an optional content type and the caller's timeout. Failures are
        /// returned as text and also logged.
        /// </summary>
        public string HttpPostData(string url, NSData postdata, string contentType, int timeout, out NSError error)
        {
            string strResponse = string.Empty ;
            error = null;
            try
            {
                using (NSAutoreleasePool a = new NSAutoreleasePool())
                {
                    NSUrl nsUrl = NSUrl.FromString(url);
                    NSMutableUrlRequest request = new NSMutableUrlRequest(nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 15000);
                    request.HttpMethod = "POST";
                    // A null or empty contentType leaves the header unset.
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        request["Content-Type"] = contentType;
                    }

                    request.Body = postdata;
                    request.TimeoutInterval = timeout;
                    request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringCacheData;

                    NSUrlResponse response = new NSUrlResponse();
                    error = new NSError(new NSString("HttpPostData"), 0, new NSDictionary());
                    NSData data = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                    if (error != null)
                    {
                        strResponse = error.ToString() ;
                        LogException(error.ToString() , "HttpPostData");
                    }
                    else if (data.Length > 0)
                    {
                        strResponse = data.ToString();
                    }
                    NSUrlCache.SharedCache.RemoveCachedResponse(request);
                }
            }
            catch (Exception ex)
            {
                LogException(ex.Source, "HttpPostData");
            }

            return strResponse;
        }
        #endregion
    }
}
