/*
 * Wraps Foundation's NSUrlConnection in a lazily created shared object for GET requests, POST
 * requests, file downloads and URL encoding. The sendSynchronousRequest overloads send blocking
 * GETs, or a JSON POST in one overload. The two DownloadFileForSync overloads save a response to
 * disk through a temporary file. The HttpPostData overloads post string, NSData or byte bodies and
 * return text or raw bytes. DownLoadFileForAsync starts a non-blocking transfer through an
 * NSHttpDelegate, which reports progress by raising ProgressChanged with DownLoadEventArgs;
 * handlers can stop the transfer by setting Cancel. Most failures are written to the console or to
 * a daily log file through LogException rather than thrown.
 */
using System;
using Foundation;
using System.Threading;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// Callers reach this class through Instance. Every member works on that one object, so
    /// totalDownloadedByte and _delegateDownload are shared by every download started through it.
    /// </summary>
    public class Http
    {
        /// <summary>
        /// Stays null until Instance is first read, then holds the only object that Instance hands
        /// out.
        /// </summary>
        private static Http _instance = null;
        private static object _objLocker = new object();
        public static Http Instance 
        {
            get 
            {
                // Fast path without taking the lock once the instance exists.
                if(_instance != null)
                    return _instance;
                lock(_objLocker)
                {
                    // Checked again inside the lock: two threads can both see null above, and only
                    // the first to enter the lock creates the object, so both get the same
                    // instance.
                    if(_instance == null)
                        _instance = new Http();
                }
                return _instance;
            }
        }
        
        #region Event
        /// <summary>
        /// Raised from the download callbacks, on whatever thread the delegate calls back on. A
        /// handler may set Cancel on the arguments to stop the transfer.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        #endregion
        
        #region Method
        
        /// <summary>
        /// Running total of bytesWritten from every progress callback on this instance, added
        /// before each event is raised. It is unsigned and is cast to long when reported.
        /// </summary>
        private ulong totalDownloadedByte;
       
        /// <summary>
        /// Turns an NSHttpDownloadEventArgs into DownLoadEventArgs, raises ProgressChanged and
        /// copies a cancel request back to the source arguments. Any exception, including one
        /// thrown by a handler, is swallowed.
        /// </summary>
        private void OnDownloadFromHttpWeb(NSHttpDownloadEventArgs e)
        {
            try {
                string fileName = System.IO.Path.GetFileName (e.Filepath);
                
                // Added before the event arguments are built, so the reported total includes this
                // chunk: a total of 100 plus a chunk of 50 is reported as 150.
                totalDownloadedByte += e.bytesWritten;
                DownLoadEventArgs args = new DownLoadEventArgs(e.UrlString, e.Filepath, fileName, (long)e.TotalBytesLength, (long)totalDownloadedByte);
                args.FinishedStatus = e.DownloadStatus;
                args.receivedData = e.ReceivedData;
                // Replaces the running total passed to the constructor with the delegate's own
                // ReceivedLength, so ReceiveLength ends up as the delegate's figure, not the sum
                // kept in totalDownloadedByte.
                args.ReceiveLength = (long)e.ReceivedLength;
                args.totalBytesLength = (long)e.TotalBytesLength;
                if (ProgressChanged!=null)
                {
                    ProgressChanged(this, args);
                }
                // Writing Cancel back to e lets the code that raised the callback see that a
                // handler asked to stop.
                if (args.Cancel)
                {
                    e.Cancel = args.Cancel;
                    return;
                }
                               
            }
            catch 
            {
                
            }
        }
        
        /// <summary>
        /// Sets the process-wide System.Web encoder back to the default before encoding, so the
        /// result does not depend on a custom encoder installed elsewhere. This also changes the
        /// encoder for every later caller.
        /// </summary>
        public string UrlEncode(string value)
        {
            System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
            return System.Web.HttpUtility.UrlEncode(value);
        }
        
        /// <summary>
        /// Unlike UrlEncode, leaves the current System.Web encoder as it is.
        /// </summary>
        public string UrlDecode(string value)
        {
            return System.Web.HttpUtility.UrlDecode(value);
        }
        
        /// <summary>
        /// Downloads the file with NS data.
        /// </summary>
        /// <returns>
        /// True if the download was started.
        /// </returns>
        /// <param name='url'>
        /// URL.
        /// </param>
        private bool DownloadFileWithNSData(string url, string filePath)
        {
            // A true result only means the connection was created and started without throwing.
            // Completion, progress and failure arrive later through ProgressChanged, with
            // FinishedStatus set from the delegate.
            bool bState = false;
            try {
                try
                {
                    
                    // Any earlier file at the target path is removed so the delegate starts
                    // writing a fresh file. If the delete fails, the error is ignored and the
                    // download still starts.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                }
                catch
                {
                    
                }
               
                // The pool releases the Objective-C temporaries made while building and starting
                // the connection.
                using (NSAutoreleasePool pool = new NSAutoreleasePool()){
                    NSUrl urlNS = NSUrl.FromString(url);
                    
                    // The request ignores cached data and times out after 20 seconds.
                    var urlRequest = new NSMutableUrlRequest (urlNS, NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 20d);
                    // Declared before the handler so the closure captures this variable. It is
                    // assigned only after the handler is attached, which is why the handler checks
                    // it for null.
                    NSUrlConnection conn = null;
                    
                    // Kept in a field so the delegate stays referenced after this method returns.
                    // Starting another download replaces it.
                    _delegateDownload = new NSHttpDelegate(filePath, url, 100ul);
                    // Raises ProgressChanged for each delegate callback, as OnDownloadFromHttpWeb
                    // does. On cancel, it stops the connection itself instead of setting e.Cancel.
                    _delegateDownload.OnHttpDownloadHandler += delegate(NSHttpDownloadEventArgs e) {
                        try {
                            string fileName = System.IO.Path.GetFileName (e.Filepath);
                            totalDownloadedByte += e.bytesWritten;
                            
                            DownLoadEventArgs args = new DownLoadEventArgs(e.UrlString,e.Filepath,fileName,(long)e.TotalBytesLength,(long)totalDownloadedByte);
                            args.FinishedStatus = e.DownloadStatus;
                            args.receivedData = e.ReceivedData;
                            args.ReceiveLength = (long)e.ReceivedLength;
                            args.totalBytesLength = (long)e.TotalBytesLength;
                            if (ProgressChanged!=null)
                            {
                                ProgressChanged(this, args);
                            }
                            
                            
                            
                            if (args.Cancel)
                            {
                              
                                // A callback arriving before conn is assigned finds it null, and
                                // the cancel request is then dropped for that call.
                                if(conn != null)
                                {
                                    conn.Cancel();
                                }
                                return;
                            }
                        }
                        catch 
                        {
                        }
                        
                    };
                    
                    conn = new NSUrlConnection(urlRequest,_delegateDownload,true);
                    conn.Start();
                }
                
                // Reached only if creating and starting the connection did not throw.
                bState = true;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return bState;
        }
        
        
        /// <summary>
        /// Delegate for the most recent download started by DownloadFileWithNSData.
        /// </summary>
        private NSHttpDelegate _delegateDownload;
        private NSObject _objInvoker = new NSObject();
        
        /// <summary>
        /// Blocks while it GETs the URL with a 30-second timeout and writes the body to path.
        /// Returns true only when there was no error, the body was not empty and saving it reported
        /// no error. An empty path is only logged and processing goes on.
        /// </summary>
        public bool DownloadFileForSync(string url,string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                Console.WriteLine("DownloadFileForSync->path is null");
            }
            
            NSError error = null;
            NSData result = sendSynchronousRequest(url, out error);
            bool bSuccess = false;
            if(error == null)
            {
                if (result != null && result.Length > 0) {
                    try {
                        // The body is saved beside the target first, for example "a.zip" becomes
                        // "a.zip.tmp", so an existing file at path is replaced only after a
                        // complete copy is on disk.
                        var tmpPath = path + ".tmp";
                        NSError outErr = null;
                        // The true argument asks NSData to write atomically, through its own
                        // temporary file, so a failed write leaves no partial .tmp file.
                        result.Save(tmpPath, true, out outErr);
                        if (outErr == null)
                        {

                            // File.Move throws when the destination exists, so the old file is
                            // deleted before the move.
                            if (System.IO.File.Exists(path))
                            {
                                System.IO.File.Delete(path);


                            }

                            if (System.IO.File.Exists(tmpPath))
                            {

                                System.IO.File.Move(tmpPath, path);
                            }
                            bSuccess = true;
                        }

                        

                        result.Dispose();
                    }
                    catch(Exception exp)
                    {
                        Console.WriteLine(exp.ToString());
                    }
                }
                else
                {
                    Console.WriteLine("DownloadFileForSync data is null or data length = 0");
                }
            }
            else
            {
                Console.WriteLine("DownloadFileForSync error = " + error.ToString());
            }
            return bSuccess;
        }
        
        /// <summary>
        /// Same download-and-replace steps as the overload above, plus a callback. The callback
        /// runs only when a non-empty body came back. It runs whether saving succeeded or threw,
        /// and never runs on a request error or an empty response.
        /// </summary>
        public bool DownloadFileForSync(string url,string path, EventHandler callback)
        {
            bool bSuccess = false;
            NSError error = null;
            NSData result = sendSynchronousRequest(url, out error);
            if(error == null)
            {
                if (result != null && result.Length > 0) {
                    try {
                        var tmpPath = path + ".tmp";
                        NSError outErr = null;
                        result.Save(tmpPath, true, out outErr);

                        if (outErr == null)
                        {

                            if (System.IO.File.Exists(path))
                            {
                                System.IO.File.Delete(path);
                            }

                            if (System.IO.File.Exists(tmpPath))
                            {

                                System.IO.File.Move(tmpPath, path);
                            }
                            bSuccess = true;
                        }

                       

                        result.Dispose();
                    }
                    catch(Exception exp)
                    {
                        Console.WriteLine(exp.ToString());
                    }
                    finally
                    {
                        // In finally so the caller is notified even if the save, delete or move
                        // threw.
                        if (callback != null)
                        {
                            callback(this, EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("DownloadFileForSync data is null or data length = 0");
                }
            }
            else
            {
                Console.WriteLine("DownloadFileForSync error = " + error.ToString());
            }
            
            return bSuccess;
        }
        
        /// <summary>
        /// Sends a GET with a 30-second timeout. NSUrl.FromString returns null for a string it
        /// cannot parse; then no request is sent and both the result and error come back null.
        /// </summary>
        public NSData sendSynchronousRequest(string url, out NSError error)
        {
            NSData retData = null;
            error = null;
            try {
                
                using (NSAutoreleasePool pool = new NSAutoreleasePool())  
                {
                    
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    // Only a placeholder: SendSynchronousRequest replaces it through its out
                    // parameter.
                    NSUrlResponse response = new NSUrlResponse();
                    NSUrl nsurl = NSUrl.FromString(url);
                    if (nsurl != null)
                    {
                        try
                        {
                            request.Url = nsurl;
                            request.HttpMethod = "GET";
                            request.TimeoutInterval = 30;
                            retData = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                            // Data is dropped whenever an error is reported, so callers get either
                            // data or an error, never both.
                            if (error != null)
                            {
                                retData = null;
                            }
                            
                        }
                        catch(System.Threading.ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("sendSynchronousRequest.ex = " + ex.ToString());
                        }
                        finally
                        {
                            request.Dispose();
                        }
                    }
                }
            }
            catch(System.Threading.ThreadAbortException)
            {
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("sendSynchronousRequest.ex = " + ex.ToString());
            }
           
            return retData;
        }
        
        /// <summary>
        /// timer is the timeout in seconds. A non-empty jsonParam turns the GET into a POST with a
        /// JSON body. Unlike the 30-second overload, returned data is kept even when error is set.
        /// An empty or null url returns null at once, with error left null.
        /// </summary>
        public NSData sendSynchronousRequest(string url, int timer, out NSError error, string jsonParam = "")
        {
            
            NSData retData = null;
            error = null;
            if (string.IsNullOrEmpty(url))
            {
                return retData;
            }
            try {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())  
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    NSUrlResponse response = null;
                    // A URL containing "{" is only logged here, and the request is still
                    // attempted.
                    if (url.IndexOf("{") != -1)
                    {
                        Console.WriteLine("sendSynchronousRequest->{0}", url);
                    }
                    
                    

                
                    try
                    {
                        request.HttpMethod = "GET";

                        try
                        {
                            request.Url = new NSUrl(url.TrimStart(new char[0]));
                            if (!string.IsNullOrEmpty(jsonParam))
                            {
                                request.Body = NSData.FromString(jsonParam);
                                request["Content-Type"] = "application/json; charset=UTF-8";
                                request.HttpMethod = "POST";
                            }
                        }catch(Exception)
                        {
                             
                            // FromString returns null rather than throwing, so the request may go
                            // out with a null Url and the error comes back through
                            // SendSynchronousRequest or the catch below.
                            request.Url = NSUrl.FromString(url.TrimStart(new char[0]));
                        }

                        // Set after the URL and body so it applies to both the GET and the POST
                        // form.
                        request.TimeoutInterval = timer;
                        retData = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                        
                    }
                    catch(System.Threading.ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("sendSynchronousRequest.ex = " + ex.ToString());
                    }
                    finally
                    {
                        request.Dispose();
                    }
                }
                
            }
            catch(System.Threading.ThreadAbortException)
            {}
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            
            
            return retData;
        }
        
         /// <summary>
         /// Like the timer overload but GET only: the response is returned to the caller and there
         /// is no FromString fallback. A URL the NSUrl constructor rejects is logged, and null
         /// comes back with error and response still null.
         /// </summary>
         public NSData sendSynchronousRequest(string url, int timer, out NSError error, out NSUrlResponse response)
        {
            NSData retData = null;
            error = null;
            response = null;
            if (string.IsNullOrEmpty(url))
            {
                return retData;
            }
            try {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())  
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    
                    
                    try
                    {

                        request.Url = new NSUrl(url);
                        request.HttpMethod = "GET";
                        request.TimeoutInterval = timer;
                        retData = NSUrlConnection.SendSynchronousRequest(request, out response, out error);
                        
                    }
                    catch(System.Threading.ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("sendSynchronousRequest.ex = " + ex.ToString());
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
            
            return retData;
        }
        
        /// <summary>
        /// Shortcut for a plain GET with a 6000-second timeout. Data is discarded and the error
        /// code logged when an error comes back, so null means failure or an empty URL.
        /// </summary>
        public NSData sendSynchronousRequest(string url)
        {
            NSError error = null;
            NSData dData = null;
            dData = sendSynchronousRequest(url, 6000, out error,string.Empty);
            if (error != null)
            {
                Console.WriteLine("sendSynchronousRequest Code = {0}, Message = {1}", error.Code, error.ToString());
                dData = null;
            }
            return dData;
        }
        
        /// <summary>
        /// Appends a timestamped entry to a per-day file, named Log plus the date as yyyyMMdd plus
        /// .log, in a Logs folder under Folder.DocumentFolder. The folder is created when missing.
        /// Failures to write are printed to the console and not thrown.
        /// </summary>
        private void LogException(string text, string funcTitle)
        {
            
            string logPath =  "Logs";
            string path = System.IO.Path.Combine(Folder.DocumentFolder, logPath);
            
            try{
                if(!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                string fileName = "Log" + DateTime.Now.ToString ("yyyyMMdd") + ".log";
                fileName = System.IO.Path.Combine(path, fileName);

                // Opening in append mode creates the day's file on its first entry and adds to it
                // afterwards.
                using(System.IO.StreamWriter GetStreamWriter = new System.IO.StreamWriter(fileName,true)) {  
                    GetStreamWriter.WriteLine ("------------Time:" + System.DateTime.Now.ToString () + "---------------");
                    if (!string.IsNullOrEmpty(funcTitle))
                    {
                        GetStreamWriter.WriteLine ("Function Name:" + funcTitle);
                    }
                    
                    GetStreamWriter.WriteLine (text);  
                } 
            
            }catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        
        /// <summary>
        /// Same as the overload below with the error thrown away. The caller cannot tell a failure
        /// from an empty response, since both return an empty string.
        /// </summary>
        public string HttpPostData(string url, string postdata, int timeout)
        {
            NSError error = null;
            return HttpPostData(url, postdata, timeout, out error);
        }
        
        /// <summary>
        /// Posts the string as a text/html body and returns the response body as text from
        /// NSData.ToString(), or an empty string. error starts as a placeholder NSError, which is
        /// replaced by the out value of SendSynchronousRequest. If an exception happens before that
        /// call, the caller gets the placeholder back.
        /// </summary>
        public string HttpPostData(string url, string postdata, int timeout, out NSError error)
        {
            string sResult = string.Empty;
            error = new NSError(new NSString("HttpPostData"), 0, new NSDictionary());
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())  
                {
                    NSUrl nsUrl = NSUrl.FromString(url);
                    NSMutableUrlRequest requestMut = new NSMutableUrlRequest(nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 15000);
                    requestMut.HttpMethod = "POST";
                    requestMut.Body = NSData.FromString(postdata);
                    // Replaces the 15000 passed to the constructor, so timeout (in seconds) is the
                    // value used.
                    requestMut.TimeoutInterval = timeout;
                    requestMut["Content-Type"] = "text/html";
                    NSUrlResponse response = new NSUrlResponse();
                    NSData result = NSUrlConnection.SendSynchronousRequest(requestMut, out response, out error);
                    if (error != null)
                    {
                        Console.WriteLine(string.Format("HttpPostData.error.Code={0},url={1},text={2}", error.Code, url, error.ToString()));
                    }
                    else if (result.Length >0)
                    {
                        sResult = result.ToString();
                    }
                }
            }
            catch(Exception ex)
            {
                // Only the exception's Source is written to the log file, not its message.
                LogException(ex.Source, "HttpPostData");
            }
            
            return sResult;
            
        }
        /// <summary>
        /// Sends a multipart/form-data body that the caller has already built. boundary must match
        /// the one used inside postdata, and fileLength is sent as Content-Length. No timeout is
        /// set here, so the constructor's 15000 seconds applies.
        /// </summary>
        public string HttpPostData(string url, NSData postdata, string boundary, uint fileLength)
        {
            string sResult = string.Empty;
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())  
                {
                    NSUrl nsUrl = NSUrl.FromString(url);
                    NSMutableUrlRequest requestMut = new NSMutableUrlRequest(nsUrl, NSUrlRequestCachePolicy.UseProtocolCachePolicy, 15000);
                    requestMut.HttpMethod = "POST";
                    requestMut["Connection"] = "keep-alive";
                    requestMut["Content-Type"] = string.Format("multipart/form-data; boundary={0}", boundary);
                    requestMut["Content-Length"] = fileLength.ToString();
                    requestMut.Body = postdata;
                    
                    
                    NSUrlResponse response = new NSUrlResponse();
                    NSError error = new NSError(new NSString("HttpPostData"), 0, new NSDictionary());
                    
                    NSData result = NSUrlConnection.SendSynchronousRequest(requestMut, out response, out error);
                    if (error != null)
                    {
                        // On failure the error's text is returned in place of a body, so callers
                        // must tell the two apart by content.
                        sResult = error.ToString();
                        Console.WriteLine(string.Format("HttpPostData.error.Code={0},url={1},text={2}", error.Code, url, error.ToString()));
                        LogException(error.ToString(), "HttpPostData");
                    }
                    else
                    {

                        if (result.Length > 0)
                        {
                            sResult = result.ToString();
                        }

                        // When the server sends no body, the HTTP status code is returned as text,
                        // for example "204".
                        if (sResult.Length == 0)
                        {
                            sResult = (response as NSHttpUrlResponse).StatusCode.ToString();
                        }

                    }

                }
            }
            catch(Exception ex)
            {
                LogException(ex.ToString(), "HttpPostData");
            }
            
            return sResult;
            
        }
        
        /// <summary>
        /// Generic POST with an optional Content-Type and a timeout in seconds. On failure it
        /// returns the error text and sets error. Every exception, including a thread abort, is
        /// swallowed; the result is then an empty string, and error may still hold the placeholder
        /// NSError.
        /// </summary>
        public string HttpPostData(string url, NSData postdata, string contentType, int timeout, out NSError error)
        {
            string sResult = string.Empty;
            error = null;
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())  
                {
                    NSUrl nsUrl = NSUrl.FromString(url);
                    NSMutableUrlRequest requestMut = new NSMutableUrlRequest(nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 15000);
                    requestMut.HttpMethod = "POST";
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        requestMut["Content-Type"] = contentType;
                    }
                    requestMut.Body = postdata;
                    requestMut.TimeoutInterval = timeout;
                    
                    NSUrlResponse response = new NSUrlResponse();
                    // Placeholder that SendSynchronousRequest overwrites through its out
                    // parameter.
                    error = new NSError(new NSString("HttpPostData"), 0, new NSDictionary());
                    
                    NSData result = NSUrlConnection.SendSynchronousRequest(requestMut, out response, out error);
                    if (error != null)
                    {
                        sResult = error.ToString();
                    }
                    else
                    {

                        if (result != null && result.Length > 0)
                        {
                            sResult = result.ToString();
                        }
                        
                        

                    }
                    
                }
            }
            catch(System.Threading.ThreadAbortException)
            {
                
            }
            catch(Exception)
            {
            }
            return sResult;
        }
        /// <summary>
        /// Shortcut with a 10-second timeout.
        /// </summary>
        public byte[] HttpPostData( string url, byte[] bytdata)
        {
            return HttpPostData(url, bytdata, 10);
        }
        /// <summary>
        /// Shortcut with a 10-second timeout.
        /// </summary>
        public string HttpPostData(string url, string postdata)
        {
            return HttpPostData(url, postdata, 10);
        }
        
        /// <summary>
        /// Posts raw bytes with no Content-Type header and returns the response bytes. Returns null
        /// on error, on an empty response, or when an exception is logged.
        /// </summary>
        public byte[] HttpPostData(string url, byte[] bytdata, int timeout)
        {
            byte[] btResult = null;
            
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())  
                {
                    
                    NSUrl nsUrl = NSUrl.FromString(url);
                    NSMutableUrlRequest requestMut = new NSMutableUrlRequest(nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 15000);
                    requestMut.HttpMethod = "POST";
                    requestMut.TimeoutInterval = timeout;
                    requestMut.Body = NSData.FromArray(bytdata);
                    NSUrlResponse response = new NSUrlResponse();
                    
                    
                    NSError error = new NSError(new NSString("HttpPostData"), 0, new NSDictionary());
                    
                    NSData result = NSUrlConnection.SendSynchronousRequest(requestMut, out response, out error);
                    if (error != null)
                    {
                        LogException(error.ToString(), "HttpPostData");
                        Console.WriteLine(string.Format("HttpPostData.error.Code={0},url={1},text={2}", error.Code, url, error.ToString()));
                        
                    }
                    else if (result != null && result.Length > 0)
                    {
                        btResult = new byte[result.Length];
                        // Copies the native NSData buffer into the managed array. The length is
                        // cast to int, so it must fit in a 32-bit signed length.
                        System.Runtime.InteropServices.Marshal.Copy (result.Bytes, btResult, 0, (int)result.Length);
                    }

                    response.Dispose();
                    requestMut.Dispose();

                }
            }
            catch(Exception ex)
            {
                LogException(ex.ToString(), "HttpPostData");
            }
            
            return btResult;
        }
        
        /// <summary>
        /// Byte POST with no timeout set, so the constructor's 15000 seconds applies. error is the
        /// request error on failure. It is null after success and also after a caught exception, so
        /// a null result with a null error may mean an empty body or an exception.
        /// </summary>
        public byte[] HttpPostData(string url, byte[] bytdata, out NSError error)
        {
            byte[] btResult = null;
            error = new NSError();
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())  
                {
                    NSUrl nsUrl = NSUrl.FromString(url);
                    
                    NSMutableUrlRequest requestMut = new NSMutableUrlRequest(nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 15000);
                    requestMut.HttpMethod = "POST";
                    requestMut.Body = NSData.FromArray(bytdata);
                    NSUrlResponse response = new NSUrlResponse();
                    
                    // Local placeholder so the caller's error is assigned only after the request
                    // returns.
                    NSError error1 = new NSError(new NSString("HttpPostData"), 0, new NSDictionary());
                    
                    NSData result = NSUrlConnection.SendSynchronousRequest(requestMut, out response, out error1);
                    if (error1 != null)
                    {
                        error = error1;
                        Console.WriteLine(string.Format("HttpPostData.error.Code={0},url={1},text={2}", error.Code, url, error.ToString()));
                        LogException(error1.ToString(), "HttpPostData");
                    }
                    else
                    {
                        error = null;
                        if (result != null && result.Length > 0)
                        {
                            btResult = new byte[result.Length];
                            System.Runtime.InteropServices.Marshal.Copy (result.Bytes, btResult, 0, (int)result.Length);
                        }

                        

                    }

                    if (response != null)
                    {
                        response.Dispose();
                    }
                    requestMut.Dispose();
                    
                }
            }
            catch(Exception ex)
            {
                error = null;
                LogException(ex.Source, "HttpPostData");
            }
            
            return btResult;
        }
        
        /// <summary>
        /// Public entry for the non-blocking download. It returns as soon as the connection is
        /// started, and progress follows through ProgressChanged.
        /// </summary>
        public bool DownLoadFileForAsync(string url, string file)
        {
            return DownloadFileWithNSData(url, file);
        }
        #endregion

        /// <summary>
        /// Signature for ProgressChanged handlers. They receive the Http instance as sender.
        /// </summary>
        public delegate void ProgressChangedEventHandler(object sender, DownLoadEventArgs e);
    }
    
    /// <summary>
    /// Carries one progress report to ProgressChanged handlers. URL, path, file name and Length are
    /// fixed at construction. The other values can be set, and Cancel is written by handlers and
    /// read back by the code that raised the event.
    /// </summary>
    public class DownLoadEventArgs
    {
        private long m_Length;
        private long m_ReceiveLength;
        private long m_Speed;
        private bool m_Cancel;
        
        /// <summary>
        /// Starts Speed at 0. The download code shown uses only this constructor, so Speed stays 0
        /// unless a handler sets it.
        /// </summary>
        public DownLoadEventArgs(string requestUrl,string fullFilePath,string fileName,long length,long receiveLength) : this(requestUrl,fullFilePath,fileName, length, receiveLength, 0)
        {
        }
        private string m_RequestUrl = string.Empty;
        private string m_FullFilePath = string.Empty;
        private string m_FileName = string.Empty;
        public DownLoadEventArgs(string requestUrl,string fullFilePath,string fileName,long length,long receiveLength, long speed)
        {
            m_RequestUrl = requestUrl;
            m_FullFilePath = fullFilePath;
            m_FileName = fileName;
            m_Length = length;
            m_ReceiveLength = receiveLength;
            m_Speed = speed;
            // Status starts unknown and the data buffer starts empty until the code raising the
            // event copies in the delegate's values.
            FinishedStatus = NSHttpDownloadStatus.kUnknow;
            receivedData = new NSMutableData();
        }
        public string RequestUrl{
            get{return m_RequestUrl;}
        }
        public string FullFilePath{
            get{return m_FullFilePath;}
        }
        public string FileName{
            get{return m_FileName;}
        }
        public long Length{
            get{return m_Length;}
        }
        /// <summary>
        /// Settable copy of the total size. The raisers set it from the same TotalBytesLength as
        /// Length, so the two match in the events raised here.
        /// </summary>
        public long totalBytesLength {get;set;}
        public long ReceiveLength{
            get{
                return m_ReceiveLength;
            }
            set{
                m_ReceiveLength = value;
            }
        }
        public long Speed{
            get{
                return m_Speed;
            }
            set{
                m_Speed = value;
            }
        }
        public bool Cancel{
            get{
                return m_Cancel;
            }
            set{
                m_Cancel = value;
            }
        }
        
        public NSHttpDownloadStatus FinishedStatus {get;set;}
        public NSMutableData receivedData {get;set;}
    }
}
