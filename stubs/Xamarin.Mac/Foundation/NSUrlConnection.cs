// Stand-in for Apple's frameworks (Xamarin.Mac): URL requests, responses and connections. They
// do real HTTP through System.Net.HttpWebRequest; a connection with a delegate reports to it
// on the main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Foundation
{
	public enum NSUrlRequestCachePolicy : ulong
	{
		UseProtocolCachePolicy = 0,
		ReloadIgnoringCacheData = 1,
		ReloadIgnoringLocalCacheData = 1,
		ReturnCacheDataElseLoad = 2,
		ReturnCacheDataDoNotLoad = 3,
		ReloadIgnoringLocalAndRemoteCacheData = 4,
		ReloadRevalidatingCacheData = 5,
	}

	public partial class NSUrlRequest : NSObject
	{
		internal readonly Dictionary<string, string> headers = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase);

		public NSUrlRequest () { HttpMethod = "GET"; TimeoutInterval = 60; }
		public NSUrlRequest (NSUrl url) : this () { Url = url; }
		public NSUrlRequest (NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval) : this (url)
		{
			CachePolicy = cachePolicy;
			TimeoutInterval = timeoutInterval;
		}

		public static NSUrlRequest FromUrl (NSUrl url) { return new NSUrlRequest (url); }

		public virtual NSUrl Url { get; set; }
		public virtual string HttpMethod { get; set; }
		public virtual NSUrlRequestCachePolicy CachePolicy { get; set; }
		public virtual double TimeoutInterval { get; set; }
		public virtual NSData Body { get; set; }

		public NSDictionary Headers {
			get {
				var d = new NSMutableDictionary ();
				foreach (var h in headers)
					d.Add (new NSString (h.Key), new NSString (h.Value));
				return d;
			}
		}

		public string this [string key] {
			get { string v; return headers.TryGetValue (key, out v) ? v : null; }
			set { headers [key] = value; }
		}
	}

	public partial class NSMutableUrlRequest : NSUrlRequest
	{
		public NSMutableUrlRequest () { }
		public NSMutableUrlRequest (NSUrl url) : base (url) { }
		public NSMutableUrlRequest (NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval) : base (url, cachePolicy, timeoutInterval) { }

		// A second value for a header is joined to the first with a comma, as HTTP has it.
		public void AddValue (string value, string field)
		{
			string old;
			headers [field] = headers.TryGetValue (field, out old) ? old + "," + value : value;
		}

		public NSDictionary Headers {
			get { return base.Headers; }
			set {
				headers.Clear ();
				if (value != null)
					foreach (var h in value)
						headers [h.Key.ToString ()] = h.Value == null ? string.Empty : h.Value.ToString ();
			}
		}
	}

	public partial class NSUrlResponse : NSObject
	{
		public NSUrlResponse () { }

		public NSUrl Url { get; internal set; }
		public string MimeType { get; internal set; }
		public long ExpectedContentLength { get; internal set; }
		public string SuggestedFilename { get; internal set; }
		public string TextEncodingName { get; internal set; }
	}

	public partial class NSHttpUrlResponse : NSUrlResponse
	{
		public int StatusCode { get; internal set; }
		public NSDictionary AllHeaderFields { get; internal set; }
	}

	public partial class NSUrlCache : NSObject
	{
		static readonly NSUrlCache shared = new NSUrlCache ();

		public static NSUrlCache SharedCache { get { return shared; } }

		// Nothing is cached by this stand-in, so there is nothing to remove.
		public void RemoveCachedResponse (NSUrlRequest request) { }
		public void RemoveAllCachedResponses () { }
	}

	public partial class NSUrlConnectionDelegate : NSObject
	{
		public virtual void ReceivedResponse (NSUrlConnection connection, NSUrlResponse response) { }
		public virtual void ReceivedData (NSUrlConnection connection, NSData data) { }
		public virtual void FinishedLoading (NSUrlConnection connection) { }
		public virtual void FailedWithError (NSUrlConnection connection, NSError error) { }

		// System.Net checks the server's certificate itself, so no challenge is ever passed on.
		public virtual bool CanAuthenticateAgainstProtectionSpace (NSUrlConnection connection, NSUrlProtectionSpace protectionSpace) { return false; }
		public virtual void ReceivedAuthenticationChallenge (NSUrlConnection connection, NSUrlAuthenticationChallenge challenge) { }
	}

	public partial class NSUrlConnectionDataDelegate : NSUrlConnectionDelegate
	{
		public virtual void SentBodyData (NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite) { }
	}

	public partial class NSUrlConnection : NSObject
	{
		readonly NSUrlRequest request;
		readonly NSObject connectionDelegate;
		volatile bool cancelled;
		bool started;

		public NSUrlConnection (NSUrlRequest request, NSObject connectionDelegate) : this (request, connectionDelegate, true) { }

		public NSUrlConnection (NSUrlRequest request, NSObject connectionDelegate, bool startImmediately)
		{
			this.request = request;
			this.connectionDelegate = connectionDelegate;
			if (startImmediately)
				Start ();
		}

		public static NSUrlConnection FromRequest (NSUrlRequest request, NSObject connectionDelegate) { return new NSUrlConnection (request, connectionDelegate); }

		public NSUrlRequest CurrentRequest { get { return request; } }

		public void Start ()
		{
			if (started)
				return;
			started = true;
			new Thread (Load) { IsBackground = true }.Start ();
		}

		public void Cancel () { cancelled = true; }

		public void Schedule (NSRunLoop runLoop, NSString mode) { }

		void Load ()
		{
			var d = connectionDelegate as NSUrlConnectionDelegate;
			HttpWebResponse web = null;
			try {
				NSError error;
				web = Send (request, out error, (written, total, expected) => Report (() => {
					var dd = d as NSUrlConnectionDataDelegate;
					if (dd != null)
						dd.SentBodyData (this, (nint)written, (nint)total, (nint)expected);
				}));
				if (error != null) {
					Report (() => { if (d != null) d.FailedWithError (this, error); });
					return;
				}
				var response = ToResponse (web, request);
				Report (() => { if (d != null) d.ReceivedResponse (this, response); });
				using (var stream = web.GetResponseStream ()) {
					var buffer = new byte [64 * 1024];
					int n;
					while (!cancelled && (n = stream.Read (buffer, 0, buffer.Length)) > 0) {
						var chunk = new byte [n];
						Buffer.BlockCopy (buffer, 0, chunk, 0, n);
						var data = NSData.FromArray (chunk);
						Report (() => { if (d != null) d.ReceivedData (this, data); });
					}
				}
				if (!cancelled)
					Report (() => { if (d != null) d.FinishedLoading (this); });
			} catch (Exception e) {
				var error = new NSError (new NSString ("NSURLErrorDomain"), -1, null, e.Message);
				Report (() => { if (d != null) d.FailedWithError (this, error); });
			} finally {
				if (web != null)
					web.Close ();
			}
		}

		void Report (Action action)
		{
			if (!cancelled)
				MainLoop.Invoke (action);
		}

		// As in Cocoa, the request runs on a loader thread of its own: a caller whose thread is aborted stops
		// waiting, and the request still ends and lets go of its connection.
		public static NSData SendSynchronousRequest (NSUrlRequest request, out NSUrlResponse response, out NSError error)
		{
			var load = System.Threading.Tasks.Task.Run (() => {
				NSUrlResponse r = null;
				HttpWebResponse web = Send (request, out NSError e);
				if (web == null)
					return Tuple.Create ((NSData)null, r, e);
				using (web) {
					r = ToResponse (web, request);
					using (var stream = web.GetResponseStream ())
					using (var ms = new MemoryStream ()) {
						stream.CopyTo (ms);
						return Tuple.Create (NSData.FromArray (ms.ToArray ()), r, e);
					}
				}
			});
			response = load.Result.Item2;
			error = load.Result.Item3;
			return load.Result.Item1;
		}

		// Sends the request. An HTTP error status still counts as a response, as Cocoa has it;
		// only a failure to get any response sets error.
		// sent, when given, hears of each piece of the body written: its size, the size so far and the whole.
		internal static HttpWebResponse Send (NSUrlRequest request, out NSError error, Action<long, long, long> sent = null)
		{
			error = null;
			try {
				var web = (HttpWebRequest)WebRequest.Create (request.Url.Uri);
				web.Method = request.HttpMethod ?? "GET";
				web.Timeout = web.ReadWriteTimeout = (int)Math.Min (int.MaxValue, Math.Max (1, request.TimeoutInterval) * 1000);
				web.AllowAutoRedirect = true;
				foreach (var h in request.headers) {
					switch (h.Key.ToLowerInvariant ()) {
					case "content-type": web.ContentType = h.Value; break;
					case "content-length": break;
					case "connection": web.KeepAlive = h.Value.Equals ("keep-alive", StringComparison.OrdinalIgnoreCase); break;
					case "user-agent": web.UserAgent = h.Value; break;
					case "accept": web.Accept = h.Value; break;
					case "referer": web.Referer = h.Value; break;
					default: web.Headers [h.Key] = h.Value; break;
					}
				}
				if (request.Body != null && web.Method != "GET") {
					var body = request.Body.ToArray ();
					web.ContentLength = body.Length;
					using (var s = web.GetRequestStream ()) {
						for (int done = 0; done < body.Length; ) {
							int n = Math.Min (64 * 1024, body.Length - done);
							s.Write (body, done, n);
							done += n;
							if (sent != null)
								sent (n, done, body.Length);
						}
					}
				}
				try {
					return (HttpWebResponse)web.GetResponse ();
				} catch (WebException we) {
					if (we.Response is HttpWebResponse)
						return (HttpWebResponse)we.Response;
					throw;
				}
			} catch (Exception e) {
				error = new NSError (new NSString ("NSURLErrorDomain"), -1, null, e.Message);
				return null;
			}
		}

		internal static NSHttpUrlResponse ToResponse (HttpWebResponse web, NSUrlRequest request)
		{
			var headers = new NSMutableDictionary ();
			foreach (string key in web.Headers.AllKeys)
				headers.Add (new NSString (key), new NSString (web.Headers [key]));
			return new NSHttpUrlResponse {
				Url = new NSUrl (web.ResponseUri.AbsoluteUri),
				StatusCode = (int)web.StatusCode,
				AllHeaderFields = headers,
				MimeType = web.ContentType,
				ExpectedContentLength = web.ContentLength,
				SuggestedFilename = Path.GetFileName (web.ResponseUri.AbsolutePath),
			};
		}
	}
}
