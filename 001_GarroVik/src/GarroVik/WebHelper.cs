/*
 * Sends the app's HTTP requests and turns their outcomes into simple results. A lazily created
 * shared instance sends blocking GET and POST calls, either through NSUrlConnection or, when
 * certificate trust is requested, through an NSUrlSession whose delegate the caller waits on. Raw
 * downloads go through HttpWebRequest, with optional gzip decompression. GetString and postData
 * are the main entry points: they append shared query parameters and a jtoken through
 * AppendBasicInfoToUrl, and they turn transport errors and non-200 statuses into ExecuteResult.
 * They also parse JSON bodies that carry "code" and retry after refreshing the token. Several
 * paths report errors to analysisError, which keeps the shared SCNetworkReachability flag up to
 * date.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
using SeldeVia;

namespace GarroVik
{
	/// <summary>
	/// Derives from NSObject so GetString can call BeginInvokeOnMainThread when it shows the
	/// services error tip.
	/// </summary>
	public class WebHelper:NSObject
	{
		/// <summary>
		/// Created on the first read of Share and never reset afterwards.
		/// </summary>
		private static WebHelper _instance=null;
		private static readonly object _objLocker = new object();
		/// <summary>
		/// Uses double-checked locking. The unlocked test skips the lock once the instance exists.
		/// The test inside the lock stops two threads that both saw null from each building an
		/// instance.
		/// </summary>
		public static WebHelper Share {
			get
			{
				if (_instance != null) return  _instance;

				lock (_objLocker)
				{
					if (_instance == null)
					{
						_instance = new WebHelper ();
					}
				}
				return _instance;
			}
		}

		#region UrlEncode & UrlDecode & HtmlDecode
		/// <summary>
		/// Sets the process-wide HttpEncoder.Current before encoding. If encoding throws, the input
		/// comes back unchanged. For example, "a b&amp;c" becomes "a+b%26c".
		/// </summary>
		public string UrlEncode(string value)
		{
			var out_value = value;

			try {
				System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
				out_value = System.Web.HttpUtility.UrlEncode (value);
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}
			return out_value;
		}


		/// <summary>
		/// Has the same fallback as UrlEncode, so a failed decode returns the input as given. For
		/// example, "a+b%26c" becomes "a b&amp;c".
		/// </summary>
		public string UrlDecode(string value)
		{
			var out_value = value;

			try {
				System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
				out_value = System.Web.HttpUtility.UrlDecode (value);
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}

			return out_value;
		}

		/// <summary>
		/// Returns the input unchanged if decoding throws. For example, "&amp;lt;b&amp;gt;" becomes
		/// "&lt;b&gt;".
		/// </summary>
		public string HtmlDecode(string value)
		{
			var out_value = value;
			try{
				System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
				out_value = System.Web.HttpUtility.HtmlDecode(value);
			}
			catch(Exception ex) {
				Console.WriteLine("HtmlDecode->{0}", ex.ToString());
			}
			return out_value;
		}
		#endregion
		public bool DownloadFileForSync(string url, string path) {
			// This only logs. The download still blocks whichever thread calls it.
			if(NSThread.IsMain) {
				Console.WriteLine("DownloadFileForSync in MainThread");
			}
			if(!(url.StartsWith("http://") || url.StartsWith("https://"))) {
				Console.WriteLine("DownloadFileForSync->{0}", url);
				return false;
			}
			NSError error;
			NSData data = sendSynchronousRequest (url, out error);
			var outValue = false;
			if (error == null) {
				if (data != null && data.Length > 0) {
					try{
						// For example, the path "/a/b.png" gives the temporary file
						// "/a/b.png.tmp".
						var tempPath = path + ".tmp";
						NSError error2;
					    // The true argument asks NSData to write through an auxiliary file, so a
					    // crash mid-write leaves no half-written temp file.
					    data.Save(tempPath, true, out error2);
					    if(error2 == null) {
							// File.Move throws when the destination exists, so the old file has to
							// be deleted first.
							if (File.Exists(path)) {
								File.Delete(path);
							}
							if(tempPath.IsNotEmpty() && File.Exists(tempPath)) {
								File.Move(tempPath, path);
							}
							outValue = true;
						}
						data.Dispose ();
					}
					catch(Exception ex) {
						Console.WriteLine("DownloadFileForSync->{0}", ex.ToString());
					}
				} else {
					Console.WriteLine("DownloadFileForSync data is null or data length = 0");
				}
			}
			else{
				Console.WriteLine("DownloadFileForSync error = {0}， url ={1}", error.ToString(), url);
			}
			return outValue;
		}

		#region  SendSynchronousRequest
		/// <summary>
		/// Sends an already prepared request and takes ownership of it: the finally block disposes
		/// the request, so callers must not touch it afterwards. With allowCertificateTrust set,
		/// the request runs as a session data task and the thread blocks in WaitOne until
		/// MyUrlSessionDelegate signals; timeOut is passed to that delegate. Otherwise
		/// NSUrlConnection sends it synchronously. Exceptions are logged, and the result keeps
		/// whatever fields were already set.
		/// </summary>
		SendSynchronousRequestResult sendSynchronousRequest (NSMutableUrlRequest request, int timeOut, bool allowCertificateTrust)
		{
			var outValue =  new SendSynchronousRequestResult ();
			try 
			{
				// The pool drains native temporaries made during this call. This matters on
				// background threads that have no pool of their own.
				using (new NSAutoreleasePool ()) 
				{
					try
					{
						if(allowCertificateTrust) {
							var sessionConfig = NSUrlSessionConfiguration.DefaultSessionConfiguration;
							var sessionDelegate = new MyUrlSessionDelegate(timeOut);

							var session = NSUrlSession.FromConfiguration(sessionConfig, sessionDelegate, null);

							var sessionTask = session.CreateDataTask(request);
							sessionTask.Resume();

							// Blocks here until the delegate has collected data, response and
							// error.
							sessionDelegate.WaitOne();

							// Lets the finished task complete and releases the session's hold on
							// its delegate before disposal.
							session.FinishTasksAndInvalidate();
							session.Dispose();
							sessionTask.Dispose();

							outValue.Data = sessionDelegate.Data;
							outValue.Error = sessionDelegate.Error;
							outValue.Response = sessionDelegate.Response;
						} else {
							NSUrlResponse response;
							NSError error;
							
							outValue.Data = NSUrlConnection.SendSynchronousRequest (request, out response, out error);

							outValue.Response = response;
							outValue.Error = error;
						}

						// Runs before the status check below, so only transport errors reach
						// analysisError. A 500 response arrives with a null error and therefore
						// marks the network as connected.
						analysisError(outValue.Error);

						// Any non-200 HTTP status becomes an NSError whose domain is the body text
						// and whose code is the negated status. For example, 404 gives Code -404,
						// which callers copy into ExecuteResult.ErrorCode.
						if (outValue.Error == null && outValue.Response != null) 
						{
							var strDetail = outValue.Data != null ? outValue.Data.ToString () : "";
							var httpResponse = outValue.Response as NSHttpUrlResponse;
							if (httpResponse != null && httpResponse.StatusCode != 200) {
								outValue.Error = new NSError ((NSString)strDetail, ((-1) * (nint)httpResponse.StatusCode));
							}
						}
					}
					catch(ThreadAbortException)
					{

					}
					catch(Exception ex) 
					{
						Log.Warning (ex.ToString (), "SendSynchronousRequest");
					}
					finally 
					{
						if (request != null) 
						{
							request.Dispose ();
						}
					}
				}
			}
			catch(ThreadAbortException)
			{

			}
			catch (Exception ex) 
			{
				Log.Warning (ex.ToString (), "SendSynchronousRequest");
			}

			return outValue;
		}

		/// <summary>
		/// The core URL-based request. An empty url returns a result whose fields are all null,
		/// without sending anything. The URL is normalised by CheckDomain and has its leading
		/// whitespace trimmed. The request is a GET, or a JSON POST when jsonParam is non-empty. It
		/// then follows the same two transport paths, error reporting and non-200 conversion as the
		/// request-based overload.
		/// </summary>
		SendSynchronousRequestResult sendSynchronousRequest(string url, int timeOut, string jsonParam="", bool allowCertificateTrust = false)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("sendSynchronousRequest in NSThread.IsMain -> {0}", url);
			}
			var outValue =  new SendSynchronousRequestResult ();
			if (string.IsNullOrEmpty (url)) {
				return outValue;
			}
			try
			{
				using (new NSAutoreleasePool ()) 
				{
					var request = new NSMutableUrlRequest ();
					// TrimStart removes leading spaces, which would otherwise stop the string from
					// parsing as an NSUrl.
					var OutString = url.CheckDomain ().TrimStart();
					try
					{
						request.HttpMethod = "GET";
						try {
							// If this constructor throws, the catch falls back to
							// NSUrl.FromString, and the JSON body and POST method below are never
							// applied, so the request goes out as a GET.
							request.Url = new NSUrl (OutString);
							if(!string.IsNullOrEmpty(jsonParam)) {
								request.Body = NSData.FromString (jsonParam);
								request ["Content-Type"] = "application/json; charset=UTF-8";
								request.HttpMethod = "POST";
							}
						}
						catch(Exception) {
							request.Url = NSUrl.FromString(OutString);
						}

						// TimeoutInterval is in seconds, so 20 means twenty seconds. The same
						// value also bounds the session delegate.
						request.TimeoutInterval = timeOut;

						if(allowCertificateTrust) {
							var sessionConfig = NSUrlSessionConfiguration.DefaultSessionConfiguration;
							var sessionDelegate = new MyUrlSessionDelegate(timeOut);
						
							var session = NSUrlSession.FromConfiguration(sessionConfig, sessionDelegate, null);

							var sessionTask = session.CreateDataTask(request);
							sessionTask.Resume();

							sessionDelegate.WaitOne();

							session.FinishTasksAndInvalidate();
							session.Dispose();
							sessionTask.Dispose();

							outValue.Data = sessionDelegate.Data;
							outValue.Error = sessionDelegate.Error;
							outValue.Response = sessionDelegate.Response;
						} else {
							NSUrlResponse response;
							NSError error;
							
							outValue.Data = NSUrlConnection.SendSynchronousRequest (request, out response, out error);

							outValue.Response = response;
							outValue.Error = error;
						}

						analysisError (outValue.Error);

						if (outValue.Error == null && outValue.Response != null) 
						{
							var strDetail = outValue.Data != null ? outValue.Data.ToString () : "";
							var httpResponse = outValue.Response as NSHttpUrlResponse;
							if (httpResponse != null && httpResponse.StatusCode !=200) 
							{
								outValue.Error = new NSError ((NSString)strDetail, ((-1) * (nint)httpResponse.StatusCode));
							}
						}
						// Logs both kinds of error: transport errors and converted HTTP statuses.
						// It logs the caller's url, not the normalised one.
						if (outValue.Error != null) {
							Log.Information (string.Format ("SendSynchronousRequest Code ={0}, Message ={1}, Url={2}", outValue.Error.Code, outValue.Error.ToString (), url));
						}
					}
					catch(ThreadAbortException)
					{

					}
					catch(Exception ex) 
					{
						Log.Warning (ex.ToString (), "SendSynchronousRequest");
					}
					finally 
					{
						// The request is always created above, so every path disposes it here.
						if (request != null)
							request.Dispose ();
					}
				}
			}
			catch(ThreadAbortException)
			{
				
			}
			catch (Exception ex) 
			{
				Log.Warning (ex.ToString (), "SendSynchronousRequest");
			}

			return outValue;
		}

		/// <summary>
		/// Sends a plain GET without basic parameters, jtoken or reachability updates, and returns
		/// the body together with the error and response. An empty url returns null with both out
		/// values null. A non-200 response still returns its body, but error is replaced by one
		/// whose code is the negated status, e.g. -503. timer is in seconds.
		/// </summary>
		public NSData SendSynchronousRequest (string url, int timer, out NSError error, out NSUrlResponse response)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("sendSynchronousRequest in NSThread.IsMain url = {0}", url);
			}
			NSData outData = null;
			error=null;
			response=null;

			if (string.IsNullOrEmpty (url))
			{
				return outData;
			}
			try
			{
				using (new NSAutoreleasePool ()) 
				{
					var request = new NSMutableUrlRequest ();
					try
					{
						// If NSUrl rejects the string, the catch below leaves outData, error and
						// response all null.
						request.Url = new NSUrl (url.CheckDomain());
						request.HttpMethod = "GET";
						request.TimeoutInterval = timer;
				
						outData = NSUrlConnection.SendSynchronousRequest (request, out response, out error);

						if (error == null && response != null) 
						{
							var strDetail = outData != null ? outData.ToString () : "";
							var httpResponse = response as NSHttpUrlResponse;
							if (httpResponse != null && httpResponse.StatusCode != 200) 
							{
								error = new NSError ((NSString)strDetail, ((-1) * (nint)httpResponse.StatusCode));
							}
						}
					}
					catch(ThreadAbortException)
					{

					}
					catch(Exception ex) 
					{
						Console.WriteLine ("sendSynchronousRequest.ex = " + ex.ToString ());
					}
					finally 
					{
						if (request != null) 
						{
							request.Dispose ();
						}
					}
				}
			}
			catch (Exception ex) 
			{
				Console.WriteLine ("SendSynchronousRequest->{0}", ex.ToString ());
			}
			return outData;
		}

		/// <summary>
		/// Returns the body from a 30-second GET. It ignores the error, so a non-200 response still
		/// returns its body, and only a transport failure yields null. By default the basic
		/// parameters and jtoken are appended first.
		/// </summary>
		public NSData SendSynchronousRequest (string url, bool appendBasicParam = true)
		{
			if (appendBasicParam) 
			{
				url = AppendBasicInfoToUrl (url);
			}


			return sendSynchronousRequest (url, 30).Data;
		}
		/// <summary>
		/// Always appends the basic parameters and jtoken, then sends a 30-second GET. When a
		/// transport error is reported, the data is discarded and null is returned. The HTTP status
		/// code is not examined here. If NSUrl.FromString yields null, the method logs the url and
		/// returns null.
		/// </summary>
		NSData sendSynchronousRequest (string url, out NSError error)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("sendSynchronousRequest in NSThread.IsMain url = {0}", url);
			}
			NSData outData = null;
			error = null;
			try
			{
				using (new NSAutoreleasePool ()) 
				{
                    var request = new NSMutableUrlRequest ();
					// This placeholder is replaced by the out argument of SendSynchronousRequest.
					var response = new NSUrlResponse ();
					var nsuri = NSUrl.FromString(AppendBasicInfoToUrl(url).CheckDomain());
					if (nsuri != null) 
					{
						try {
							request.Url = nsuri;
							request.HttpMethod = "GET";
							request.TimeoutInterval = 30;
					
							outData = NSUrlConnection.SendSynchronousRequest (request, out response, out error);
							if (error != null) {
								outData = null;
							}
						}
						catch(ThreadAbortException)
						{

						}
						catch(Exception ex) 
						{
							Log.Warning (ex.ToString (), "sendSynchronousRequest");
						}
						finally 
						{
							if (request != null)
								request.Dispose ();
						}
						// Returns from inside the pool once a URL has been parsed, whether or not
						// the send succeeded.
						return outData;
					}

					Log.Warning ("sendSynchronousRequest->url: {0} is valid", new Object []{ url });
				}
			}
			catch(ThreadAbortException)
			{

			}
			catch (Exception ex) 
			{
				Console.WriteLine ("sendSynchronousRequest.ex = " + ex.ToString ());
			}
			return outData;
		}

		/// <summary>
		/// Uploads zipFile as a multipart POST with a 20-second timeout. The return value is "1"
		/// for HTTP 200, the status number as text for other statuses, and the body text when the
		/// response is not HTTP. It is "" on a transport error or any exception. fromModule gets
		/// "-&gt;PostToJira" appended and is used as the log tag.
		/// </summary>
		public string PostToJira(string url, string zipFile, string fromModule)
		{
			string strOut = "";
			fromModule = fromModule + "->PostToJira";
			try {
				using(new NSAutoreleasePool())
				{
					var request = new NSMutableUrlRequest (NSUrl.FromString (url.CheckDomain()), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 20) {
						HttpMethod = "POST",
						TimeoutInterval = 20,
					};

                    // The same boundary must appear in the Content-Type header and in every part
                    // delimiter built by GetPostDataFromFile.
                    string boundary = tbCommon.RandomBoundary();
                    request["Content-Type"] = "application/zip";
                    // This assignment replaces the previous Content-Type value, so the multipart
                    // type carrying the boundary is the one sent.
                    request["Content-Type"] = "multipart/form-data; boundary=" + boundary;
                    request["X-Atlassian-Token"] = "nocheck";
                    request["Authorization"] = "Basic " + "JIRA_BASIC_AUTH_PLACEHOLDER";
                    // If the file cannot be read, GetPostDataFromFile returns null. The Length
                    // read on the next line then throws, and the outer catch returns "".
                    request.Body = GetPostDataFromFile(zipFile, new NameValueCollection(), boundary);
                    request["Content-Length"] = request.Body.Length.ToString();

                    NSUrlResponse response = new NSUrlResponse();
                    // This placeholder is replaced by the out argument of the send below.
                    var error = new NSError(new NSString(fromModule), (nint)0, new NSDictionary());
                    var outData = NSUrlConnection.SendSynchronousRequest(request, out response, out error);

                    if (error != null) 
					{
						Log.Warning (error.ToString (), fromModule);
					} else {
						if (outData != null && outData.Length > 0) 
						{
							strOut = outData.ToString ();
						}
                        if (response != null)
                        {
                            var httpURLResponse = response as NSHttpUrlResponse;
                            if (httpURLResponse != null)
                            {
                                if ((long)httpURLResponse.StatusCode == 200L)
                                {
                                    strOut = "1";
                                }
                                else
                                {
                                    strOut = httpURLResponse.StatusCode.ToString();
                                }
                            }
                        }
					}
                    if (response != null)
                    {
                        response.Dispose();
                    }
                    if (request != null)
                    {
                        request.Dispose();
                    }
                }
			} catch(ThreadAbortException) {

			} catch (Exception ex) {
				Log.Warning (ex, fromModule);
			} finally {
			}
			return strOut;
		}

		/// <summary>
		/// Posts postDataString as UTF-8 JSON with a 30-second timeout and returns the body text.
		/// It returns "" on error, exception or empty body. Log entries use the tag
		/// "PostStringForUpload".
		/// </summary>
		public String PostStringForJson(string url, String postDataString)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("PostStringForJson in NSThread.IsMain url = {0}", url);
			}
			string strOut = "";

			try {
				using(new NSAutoreleasePool())
				{
					var request = new NSMutableUrlRequest (NSUrl.FromString (url.CheckDomain()), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 30) {
						HttpMethod = "POST",
						TimeoutInterval = 30,
						Body = NSData.FromArray (System.Text.Encoding.UTF8.GetBytes (postDataString)),
					};
					// Content-Length is the UTF-8 byte count, not the character count. For
					// example, "é" is one character but two bytes, so it gives "2".
					request.AddValue (System.Text.Encoding.UTF8.GetByteCount (postDataString).ToString (), "Content-Length");
					request.AddValue("application/json",@"Content-Type");

					NSUrlResponse response = new NSUrlResponse();
					var error = new NSError(new NSString("PostStringForUpload"), (nint)0, new NSDictionary());
					var outData = NSUrlConnection.SendSynchronousRequest (request, out response, out error);

					analysisError (error);

					if (error != null) 
					{
						Log.Warning (error.ToString (), "PostStringForUpload");
					} else {
						if (outData != null && outData.Length > 0) 
						{
							strOut = outData.ToString ();
						}
					}
					if (response != null)
					{
						response.Dispose();
					}
					if (request != null)
					{
						request.Dispose();
					}
				}
			} catch(ThreadAbortException) {

			} catch (Exception ex) {
				Log.Warning (ex, "PostStringForUpload");
			} finally {
			}
			return strOut;
		}
		// 不要boundary的上傳
		public String PostStringForGA(string url, String postDataString)
		{
			// Works like PostStringForJson but adds no Content-Type header. Log entries are tagged
			// "PostStringForGA".
			if (NSThread.IsMain) {
				Console.WriteLine ("PostStringForGA in NSThread.IsMain url = {0}", url);
			}
			string strOut = "";

			try {
				using(new NSAutoreleasePool())
				{
					var request = new NSMutableUrlRequest (NSUrl.FromString (url.CheckDomain()), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 30) {
						HttpMethod = "POST",
						TimeoutInterval = 30,
						Body = NSData.FromArray (System.Text.Encoding.UTF8.GetBytes (postDataString)),
					};
					request.AddValue (System.Text.Encoding.UTF8.GetByteCount (postDataString).ToString (), "Content-Length");

					NSUrlResponse response = new NSUrlResponse();
					var error = new NSError(new NSString("PostStringForGA"), (nint)0, new NSDictionary());
					var outData = NSUrlConnection.SendSynchronousRequest (request, out response, out error);

					analysisError (error);

					if (error != null) 
					{
						Log.Warning (error.ToString (), "PostStringForGA");
					} else {
						if (outData != null && outData.Length > 0) 
						{
							strOut = outData.ToString ();
						}
					}
					if (response != null)
					{
						response.Dispose();
					}
					if (request != null)
					{
						request.Dispose();
					}
				}
			} catch(ThreadAbortException) {

			} catch (Exception ex) {
				Log.Warning (ex, "PostStringForGA");
			} finally {
			}
			return strOut;
		}
		#endregion

		#region GetImageDataFromUrl
		/// <summary>
		/// Passes a null body, which keeps the request a GET.
		/// </summary>
		MemoryStream getDataFromUrl(string url, int timeoutSecond)
		{
			return getDataFromUrl (url, timeoutSecond, null);
		}

		/// <summary>
		/// Downloads through HttpWebRequest after appending the basic parameters and jtoken. The
		/// timeout is converted from seconds to milliseconds, so 15 becomes 15000. A non-empty
		/// arrPost switches the request to a form-urlencoded POST. Any exception is swallowed and
		/// null is returned. The response is closed in finally on every path.
		/// </summary>
		MemoryStream getDataFromUrl(string url, int timeoutSecond, Byte[] arrPost)
		{
			MemoryStream reviceStream = null;
			HttpWebRequest httpWebRequest = null;
			HttpWebResponse httpWebRespose = null;
			try 
			{
				httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create (AppendBasicInfoToUrl(url)) as HttpWebRequest;
				httpWebRequest.Timeout = timeoutSecond * 1000;
				httpWebRequest.AllowAutoRedirect = true;
				httpWebRequest.Method = "GET";
				if (arrPost != null && arrPost.Length > 0) {
					httpWebRequest.Method = "POST";
					httpWebRequest.ContentLength = arrPost.Length;
					httpWebRequest.ContentType = "application/x-www-form-urlencoded";
					var requestStream = httpWebRequest.GetRequestStream ();
					requestStream.Write (arrPost, 0, arrPost.Length);
					requestStream.Close ();
				}

				httpWebRespose = (HttpWebResponse)httpWebRequest.GetResponse ();

				// Despite its name, this stream holds the raw response bytes. It stays empty when
				// the response has neither a length nor a content type.
				var decompressStream = new MemoryStream ();

				if (httpWebRespose.ContentLength > 0 || !String.IsNullOrEmpty (httpWebRespose.ContentType)) 
				{
					using (Stream socketStream = httpWebRespose.GetResponseStream ()) 
					{
						// Copies the response in 4096-byte chunks until Read returns 0.
						byte[] buffer = new byte[4096];
						int bytesRead = 0;
						bytesRead = socketStream.Read (buffer, 0, buffer.Length);
						while (bytesRead > 0) 
						{
							decompressStream.Write (buffer, 0, bytesRead);
							bytesRead = socketStream.Read (buffer, 0, buffer.Length);
						}
					}
				}
				// If gzip decoding produced a new stream, the raw one is closed. If the same
				// stream comes back, it is left open for the caller.
				reviceStream = decompressGZipStream (decompressStream, httpWebRespose);
				if (decompressStream != reviceStream)
					decompressStream.Close ();
				return reviceStream;
			} catch {
				
			} finally {
				if (httpWebRespose != null) {
					httpWebRespose.Close ();
				}
			}
			return reviceStream;

		}

		/// <summary>
		/// Looks only for a header named Content-Encoding, compared case-insensitively, and ignores
		/// its value. With no such header, msReturn is returned as is. Otherwise the bytes are
		/// gunzipped into a new stream, and any decoding failure falls back to msReturn. The
		/// returned stream's position is left at its end.
		/// </summary>
		MemoryStream decompressGZipStream (MemoryStream msReturn, WebResponse wbResponse)
		{
			System.IO.MemoryStream decompressStream = null;

			try {
				bool isCompress = false;

				// Enumerating the header collection yields the header names as strings.
				foreach(var value in wbResponse.Headers)
				{
					if (value.ToString().ToLower() == "content-encoding")
					{
						isCompress = true;
						break;
					}
				}

				if (!isCompress) {
					decompressStream = msReturn;
					return decompressStream;
				}

				// Rewinds the stream, because copying the response left its position at the end.
				msReturn.Seek (0, System.IO.SeekOrigin.Begin);

				var gzipStream = new GZipStream(msReturn,CompressionMode.Decompress);
				var bytes = new byte[5120];
				long totleReadCount = 0;
				// Despite its name, totleReadCount holds the byte count of the latest read, not a
				// running total.
				totleReadCount += gzipStream.Read(bytes,0,bytes.Length);
				decompressStream = new MemoryStream();
				while (totleReadCount>0)
				{
					decompressStream.Write (bytes,0, (int)totleReadCount);
					totleReadCount = gzipStream.Read (bytes, 0,bytes.Length);
				}
			} catch {
				decompressStream = msReturn;
			}
			return decompressStream;
		}


		/// <summary>
		/// Returns null when the download or conversion fails. The timeout is in seconds.
		/// </summary>
		public NSData GetImageDataFromUrl(string url, int timeout)
		{
			NSData imageData = null;
			try {
				var stream = getDataFromUrl (url, timeout);
				if (stream != null) {
					// Rewinds first, because the stream returned by getDataFromUrl is positioned
					// at its end.
					stream.Position = 0;
					imageData = NSData.FromStream (stream);
					stream.Close ();
					stream.Dispose ();
				}
			} catch(Exception ex) {
				Log.Warning (ex, "WebHelper.GetImageData");
			}
			return imageData;
		}


		#endregion

		#region GetCommonConfig
		/// <summary>
		/// Returns Code -1 at once when AirSocket reports itself invalid. Otherwise it builds
		/// compact JSON from key, account, device and country, encrypts it with AirHelper, and
		/// sends it as the q parameter through the 20-second GetString with token refresh.
		/// </summary>
		public ExecuteResult GetCommonConfig(string key)
		{
			var airSocket = AirSocket.Shares;
			if (airSocket.Invalid ()) 
			{
				return new ExecuteResult (-1, "GetCommonConfig fail");
			}

			var json = new JObject ();
			json.Add ("key", key);
			json.Add ("account_id", airSocket.User.AccountId);
			json.Add ("device_id", airSocket.User.DeviceID);
			json.Add ("country", airSocket.User.Country);

			var param = AirHelper.GetEncryptString (json.ToString (Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

			var url = string.Format ("{0}?q={1}", AirSetting.UrlGetCommonConfig, param);

			return Share.GetString (url);
		}
		#endregion

		#region GetString
		/// <summary>
		/// Uses a 20-second timeout and allows one token-refresh retry.
		/// </summary>
		public ExecuteResult GetString(string url)
		{
			return GetString (url, 20);
		}

		/// <summary>
		/// tryCount 0 turns off the token-refresh retry. Everything else matches GetString(url).
		/// </summary>
		public ExecuteResult GetStringWithoutTry(string url)
		{
			return GetString (url, 20,true,"",0,true,false,false, false, true);
		}

		public ExecuteResult GetString(string url, int timeout, string jsonParam="", bool allowCertificateTrust = false)
		{
			// Always adds the timestamp and jtoken, applies CheckDomain and allows one retry.
			return GetString (url, timeout, true, jsonParam, 1, true, false, false, allowCertificateTrust, true);
		}

		public ExecuteResult GetStringWithoutJtoken(string url, int timeout, string jsonParam="", bool allowCertificateTrust = false)
		{
			// Sends no jtoken and allows no retry.
			return GetString (url, timeout, true, jsonParam, 0, false, false, false, allowCertificateTrust, true);
		}
		/// <summary>
		/// Appends the session with "&amp;" when a query already exists and "?" otherwise. For
		/// example, "h/p?x=1" becomes "h/p?x=1&amp;session=S". The session value is not
		/// URL-encoded.
		/// </summary>
		public ExecuteResult GetString(string url, string session, int timeout, bool addJtoken = true, bool allowTrust = false)
		{
			if (url.Contains ("?")) {
				url = string.Format ("{0}&{1}={2}", url, "session", session);
			} else {
				url = string.Format ("{0}?{1}={2}", url, "session", session);
			}
			return GetString (url, timeout, true, "", 1, addJtoken, false, false, allowTrust);
		}
		public ExecuteResult GetString(string url, string session)
		{
			if (url.Contains ("?")) {
				url = string.Format ("{0}&{1}={2}", url, "session", session);
			} else {
				url = string.Format ("{0}?{1}={2}", url, "session", session);
			}
			return GetString (url);
		}

		public ExecuteResult GetStringWithoutTry(string url, string session)
		{
			if (url.Contains ("?")) {
				url = string.Format ("{0}&{1}={2}", url, "session", session);
			} else {
				url = string.Format ("{0}?{1}={2}", url, "session", session);
			}
			return GetString (url, 20,true,"",0, true, false, false, false, true);
		}

        /// <summary>
        /// The three cases are: a null error sets the shared flag to connected; code -1009 sets it
        /// to disconnected; any other error leaves the flag unchanged.
        /// </summary>
        void analysisError(NSError error)
        {
            if (error != null)
            {
                if (error.Code == -1009)
                {
                    SCNetworkReachability.Shares.NetworkIsConnected = false;
                }
            }
            else
            {
                SCNetworkReachability.Shares.NetworkIsConnected = true;

            }
        }

		/// <summary>
		/// The central GET. Its result is as follows. A transport or HTTP error gives Code 0 with
		/// ErrorCode and Message set. A body without "code" gives Code 1 with the body text as
		/// Value. A JSON body with "code" uses that code. Code 0 is further replaced by error_code
		/// when present, with msg as Message. Code -99999 can show the services tip on the main
		/// thread. Codes 40001 and 40002 refresh the token and call again.
		/// </summary>
		public ExecuteResult GetString(string url, int timeout, bool addTimeStamp,string jsonParam="", int tryCount = 1, bool addJtoken = true, bool allowServicesTip = false, bool returnNSData = false, bool allowCertificateTrust = false, bool checkDomains = true)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("GetString in NSThread.IsMain->{0}", url);
			}
			var result = new ExecuteResult () { Code = 0, Message = "", Value = "" };
			try 
			{
				// With checkDomains false, the URL is used exactly as passed.
				var checkDomainUrl = checkDomains ? url.CheckDomain () : url;
				// The _t parameter holds the current Unix time in milliseconds, so every call
				// produces a distinct URL.
				if(addTimeStamp)
				{
					var strTime = DateTimeHelper.CurrentUnixMilliseconds.ToString();
					if(checkDomainUrl.Contains("?")){
						checkDomainUrl = string.Format ("{0}&{1}={2}", checkDomainUrl,"_t", strTime);
					}
					else {
						checkDomainUrl = string.Format ("{0}?{1}={2}", checkDomainUrl,"_t", strTime);
					}
				}
				// Runs after the timestamp, so a query already exists and the basic parameters are
				// joined with "&".
				checkDomainUrl = AppendBasicInfoToUrl (checkDomainUrl, addJtoken);


				var sendRequestResult = sendSynchronousRequest (checkDomainUrl, timeout, jsonParam, allowCertificateTrust);
				if (sendRequestResult.Error != null) {
					result.ErrorCode = ((int)sendRequestResult.Error.Code);
					result.Message = sendRequestResult.Error.ToString ();
				} else {
					if (sendRequestResult.Data != null) {
						// With returnNSData set, Value holds the raw NSData, and no JSON check is
						// made.
						if (returnNSData) { //返回NSData，对原来影响太大，不再原来的上面修改，需要的时候用这个参数来调用
							result.Code = 1;
							result.Value = sendRequestResult.Data;
						} else {
							var strDetail = (String)sendRequestResult.Data.ToString (NSStringEncoding.UTF8);
							result.Code = 1;
							result.Value = strDetail;
							// A cheap substring test decides whether to parse. The quoted key
							// "code" anywhere in the body triggers a JSON parse.
							if (strDetail.Contains ("\"code\"")) {
								var dict = JsonParser.ParseString (strDetail);
								if (dict != null) {
									var retCode = dict.GetInt ("code");
									result.Code = retCode;
									result.JsonObject = dict;
									if (retCode == -99999) {
										if (allowServicesTip) {
											BeginInvokeOnMainThread (() => {
												WinHelper.ShowServicesErrorTip (dict, true);
											});
										}
									} else if (retCode == 0) {
										if (dict.ContainsKey ("error_code")) {
											result.Code = dict.GetInt ("error_code");
										}
										result.Message = dict.GetString ("msg");
									} 
									else if (retCode == 40001 || retCode == 40002) { //Token无效或者过期
										// Retries only while tryCount is above zero and
										// RefreshJToken reports success. The retry rebuilds from
										// the original url, so the new jtoken is appended fresh.
										// It always uses certificate trust off and the tip off.
										if (tryCount > 0 && AirSocket.Shares.RefreshJToken(0)) {
											result = GetString (url, timeout, addTimeStamp, jsonParam, tryCount - 1, true, false, false, false, true);
										}
									}
								}
							}
						}
					}
				}
			}
			catch(ThreadAbortException)
			{

			}
			catch(Exception ex) {
				result.ErrorCode = ((int)-1);
				result.Message = ex.ToString ();
				Log.Warning (ex, "WebHelper.GetString");
			}
			return result;
		}

		/// <summary>
		/// Adds the shared parameters that are missing, then jtoken. checkUrl turns "?" into
		/// "&amp;" and strips spaces, so a leading "?lang=" counts as "&amp;lang=". For example,
		/// "h/p" becomes
		/// "h/p?app_ver=..&amp;device_type=..&amp;app_channel=..&amp;lang=..&amp;version=..&amp;os_version=..&amp;jtoken=..".
		/// For "h/p?lang=en", every parameter except lang is added. jtoken is skipped when no user
		/// is set. Only the channel ID is URL-encoded.
		/// </summary>
		public string AppendBasicInfoToUrl(string url, bool addJtoken = true, bool addBasicUrl = true)
		{
			var checkUrl = url.Replace ("?", "&").Replace (" ", "");
			if (addBasicUrl) {
				if (!url.Contains ("?")) {
					url = string.Format ("{0}?app_ver={1}&device_type={2}&app_channel={3}&lang={4}&version={5}&os_version={6}",
						url, Common.GetSoftVersion (), AirHelper.Device_Type, UrlEncode (Common.GetChannelID ()), AirConfig.Share.CurrentUILanguage, Common.GetVersionNumber (), Common.GetMacOSVersion ());
				} else {
					if (!checkUrl.Contains ("&app_ver=")) {
						url = string.Format ("{0}&app_ver={1}", url, Common.GetSoftVersion ());
					}
					if (!checkUrl.Contains ("&device_type=")) {
						url = string.Format ("{0}&device_type={1}", url, AirHelper.Device_Type);
					}
					if (!checkUrl.Contains ("&app_channel=")) {
						url = string.Format ("{0}&app_channel={1}", url, UrlEncode (Common.GetChannelID ()));
					}
					if (!checkUrl.Contains ("&lang=")) {
						url = string.Format ("{0}&lang={1}", url, AirConfig.Share.CurrentUILanguage);
					}
					if (!checkUrl.Contains ("&version=")) {
						url = string.Format ("{0}&version={1}", url, Common.GetVersionNumber ());
					}
					if (!checkUrl.Contains ("&os_version=")) {
						url = string.Format ("{0}&os_version={1}", url, Common.GetMacOSVersion ());
					}
				}
			}
			if (addJtoken && !checkUrl.Contains ("&jtoken=")) {
				if (AirSocket.Shares.User != null) {
					if (!url.Contains ("?")) {
						url = string.Format ("{0}?jtoken={1}", url, AirSocket.Shares.User.JToken);
					} else {
						url = string.Format ("{0}&jtoken={1}", url, AirSocket.Shares.User.JToken);
					}
				}
			}
			return url;
		}
		/// <summary>
		/// Returns the three core parameters with no leading "?" or "&amp;", so callers can join
		/// them as needed.
		/// </summary>
		public string GetBasicInfoOfUrl()
		{
			return string.Format ("app_ver={0}&device_type={1}&app_channel={2}", 
				Common.GetSoftVersion(), AirHelper.Device_Type, UrlEncode (Common.GetChannelID()));
		}
		#endregion

		#region PostData
		/// <summary>
		/// GetPostData.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <param name="formData">Form data.</param>
		/// <param name="boundary">Boundary.</param>
		public NSMutableData GetPostDataFromFile (string fileName, NameValueCollection formData, string boundary)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("GetPostDataFromFile in NSThread.IsMain fileName ={0}", fileName);
			}
			NSMutableData outData = new NSMutableData ();
			try {
				var dataString = new System.Text.StringBuilder ();
				var strFileName = Path.GetFileName (fileName);
				foreach (string key in formData.Keys) {
					var value = formData [key];
					dataString.AppendFormat ("\r\n--{0}\r\n", boundary)
						.AppendFormat ("Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}", key, value);
				}
				dataString.AppendFormat ("\r\n--{0}\r\n", boundary)
					.AppendFormat ("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\n", strFileName)
					.Append ("Content-Type: application/octet-stream\r\n\r\n");
				
				var formdataBytes = System.Text.Encoding.UTF8.GetBytes (dataString.ToString ());
				
                var endTemplate = string.Format("\r\n--{0}--\r\n", boundary);
				var footer = System.Text.Encoding.UTF8.GetBytes (endTemplate);
				
				outData.AppendBytes (formdataBytes);
				// FileShare.ReadWrite lets the file be read even while another handle has it open
				// for writing.
				using(var streamFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					try
					{
						// Reads the file in chunks of 4,194,304 bytes (4 MiB). Every chunk is
						// appended to outData, so memory use grows with the file size.
						byte[] buffer = new byte[4194304];
						int bytesRead = 0;
						while ((bytesRead = streamFile.Read (buffer, 0, buffer.Length)) != 0) 
						{
							outData.AppendBytes (buffer, 0, (nint)bytesRead);
						}
						if(buffer.Length>0)
						{
							Array.Clear (buffer, 0, buffer.Length);
						}
						buffer = null;
					}
					catch
					{
						return null;
					}
				}
				outData.AppendBytes (footer);
			} 
			catch(ThreadAbortException)
			{

			}
			catch (Exception ex) {
				Console.WriteLine (ex.ToString (), "GetPostData");
				outData = null;
			} 
			return outData;
		}

		/// <summary>
		/// HttpPostData
		/// </summary>
		/// <returns>The post data.</returns>
		/// <param name="url">URL.</param>
		/// <param name="postdata">Post data.</param>
		/// <param name="boundary">Boundary.</param>
		/// <param name="fileLength">Content length.</param>
		public ExecuteResult PostData(string url, NSData postdata, string boundary, uint fileLength)
		{
			if (NSThread.IsMain) {
				Console.WriteLine ("PostData in NSThread.IsMain url = {0}", url);
			}
			var result = new ExecuteResult() { Code = 0, Message = "", Value = "" };
			try {
				string strOut = "";
				using(new NSAutoreleasePool())
				{
					var request = new NSMutableUrlRequest (NSUrl.FromString (url.CheckDomain()), NSUrlRequestCachePolicy.UseProtocolCachePolicy, 15) {
						HttpMethod = "POST"					
					};
					request.AddValue ("keep-alive", "Connection");
					request.AddValue (string.Format ("multipart/form-data; boundary={0}", boundary), "Content-Type");
					request.AddValue (fileLength.ToString (), "Content-Length");

					request.Body = postdata;

					NSUrlResponse response = new NSUrlResponse();
					var error = new NSError(new NSString("HttpPostData"), (nint)0, new NSDictionary());
					var outData = NSUrlConnection.SendSynchronousRequest (request, out response, out error);

					analysisError(error);

					if (error != null) 
					{
						result.ErrorCode = ((int)error.Code);
						result.Message = error.ToString ();
					} else {
						if (outData.Length > 0) 
						{
							strOut = outData.ToString ();
						}
						if (strOut.Length == 0) {
							strOut = (response as NSHttpUrlResponse).StatusCode.ToString ();
						}
						result.Code = 1;
						result.Value = strOut;
					}
				}
			} catch(Exception ex) {
				result.ErrorCode = -1;
				result.Message = ex.ToString ();
				Log.Warning (ex.ToString (), "HttpPostData");
			}
			return result;
		}

		public ExecuteResult PostData(string url, string json, int timeout = 20, int tryCount = 1)
		{
			// Sends the JSON text under a form-urlencoded content type and allows one
			// token-refresh retry.
			return postData (url, NSData.FromString (json), "application/x-www-form-urlencoded", timeout, tryCount, true, true, false);
		}

		public ExecuteResult PostDataForTextHtml(string url, string json, int timeout = 20)
		{
			// Same as the previous overload but labelled text/html, with no retry.
			return postData (url, NSData.FromString (json), "text/html", timeout, 0, true, true, false);
		}

		public ExecuteResult PostDataNoChecked(string url, Byte[] arrPost, int timeout = 20)
		{
			// Sends raw bytes with no token-refresh retry.
			return postData (url, NSData.FromArray (arrPost), "application/x-www-form-urlencoded", timeout, 0, true, true, false);
		}

		public ExecuteResult PostDataWithoutJToken(string url, Byte[] arrPost, int timeout = 20, bool allowCertificateTrust = false)
		{
			// Leaves out jtoken but keeps the basic parameters and one retry.
			return PostData (url, arrPost, timeout, 1, false, allowCertificateTrust);
		}

		public ExecuteResult PostData(string url, Byte[] arrPost, int timeout = 20, int tryCount = 1, bool addJtoken = true, bool allowCertificateTrust = false)
		{
			return postData (url, NSData.FromArray (arrPost), "application/x-www-form-urlencoded", timeout, tryCount, addJtoken, true, allowCertificateTrust);
		}
		/// <summary>
		/// The shared POST core. The URL gets the basic parameters and optionally jtoken before
		/// CheckDomain. The request is then handed to the request-based sendSynchronousRequest,
		/// which disposes it. Results mirror GetString: errors give Code 0 with ErrorCode set, a
		/// body gives Code 1, and a JSON "code" replaces Code. msg and error_code are not read
		/// here.
		/// </summary>
		ExecuteResult postData(string url, NSData postdata, string contentType, int timeout, int tryCount = 0, bool addJtoken = true, bool addBasicUrl = true, bool allowCertificateTrust = false)
		{
			var result = new ExecuteResult() { Code = 0, Message = "", Value = "" };
			try 
			{
				using (new NSAutoreleasePool ()) 
				{
					string strOut = "";

					var request = new NSMutableUrlRequest (NSUrl.FromString (AppendBasicInfoToUrl (url, addJtoken, addBasicUrl).CheckDomain()), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, timeout) {
						HttpMethod = "POST" 
					};

					if (contentType.IsNotEmpty ()) {
						request.AddValue (contentType, "Content-Type");
					}
					// The length comes from the NSData.Length byte count.
					request.AddValue (postdata.Length.ToString (), "Content-Length");
					request.Body = postdata;
					request.TimeoutInterval = timeout;

					var sendRequestResult = sendSynchronousRequest(request, timeout, allowCertificateTrust);

					analysisError(sendRequestResult.Error);

					if (sendRequestResult.Error != null) 
					{
						result.ErrorCode = ((int)sendRequestResult.Error.Code);
						result.Message = sendRequestResult.Error.ToString ();
					} else 
					{
						if (sendRequestResult.Data != null && sendRequestResult.Data.Length > 0) 
						{
							// Decodes the body as UTF-8. An empty or missing body leaves strOut as
							// "".
							strOut = (String)sendRequestResult.Data.ToString (NSStringEncoding.UTF8);
						}

						// Code is 1 even when the body is empty.
						result.Code = 1;
						result.Value = strOut;

						if (strOut.Contains ("\"code\"")) {
							var dict = JsonParser.ParseString (strOut);
							if (dict != null) {
								var retCode = dict.GetInt ("code");
								result.Code = retCode;
								result.JsonObject = dict;
								if (retCode == 40001 || retCode == 40002) { //Token无效或者过期
									if (tryCount > 0 && AirSocket.Shares.RefreshJToken(0)) {
										// Retries with the original url and the same body, so a
										// fresh jtoken is appended. allowCertificateTrust is left
										// at its default of false on the retry.
										result = postData(url, postdata, contentType, timeout, tryCount-1, addJtoken, addBasicUrl);
									}
								}
							}
						}
					}
				}
			} catch(ThreadAbortException) 
			{

			}catch(Exception ex) 
			{
				result.ErrorCode = ((int)-1);
				result.Message = ex.ToString ();
			}

			return result;
		}
		#endregion
	}
}
