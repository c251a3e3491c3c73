// Stand-in for Apple's frameworks (Xamarin.Mac): NSUrlSession and its data tasks do real HTTP
// through System.Net; the delegate hears of the response, the data and the end of each task on
// the task's own thread, as with no delegate queue.
using System;
using System.Net;
using System.Threading;

namespace Foundation
{
	public enum NSUrlSessionResponseDisposition : long
	{
		Cancel = 0,
		Allow = 1,
		BecomeDownload = 2,
		BecomeStream = 3,
	}

	public enum NSUrlSessionAuthChallengeDisposition : long
	{
		UseCredential = 0,
		PerformDefaultHandling = 1,
		CancelAuthenticationChallenge = 2,
		RejectProtectionSpace = 3,
	}

	public partial class NSUrlSessionConfiguration : NSObject
	{
		public static NSUrlSessionConfiguration DefaultSessionConfiguration { get { return new NSUrlSessionConfiguration (); } }
	}

	public partial class NSOperationQueue : NSObject
	{
	}

	public partial class NSUrlSessionDelegate : NSObject
	{
		public virtual void DidReceiveChallenge (NSUrlSession session, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) { }
	}

	public partial class NSUrlSessionTaskDelegate : NSUrlSessionDelegate
	{
		public virtual void DidCompleteWithError (NSUrlSession session, NSUrlSessionTask task, NSError error) { }
	}

	public partial class NSUrlSessionDataDelegate : NSUrlSessionTaskDelegate
	{
		public virtual void DidReceiveResponse (NSUrlSession session, NSUrlSessionDataTask dataTask, NSUrlResponse response, Action<NSUrlSessionResponseDisposition> completionHandler)
		{
			completionHandler (NSUrlSessionResponseDisposition.Allow);
		}

		public virtual void DidReceiveData (NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data) { }
	}

	public partial class NSUrlSession : NSObject
	{
		readonly NSUrlSessionDelegate sessionDelegate;

		NSUrlSession (NSUrlSessionDelegate sessionDelegate) { this.sessionDelegate = sessionDelegate; }

		public static NSUrlSession FromConfiguration (NSUrlSessionConfiguration configuration, NSUrlSessionDelegate sessionDelegate, NSOperationQueue delegateQueue)
		{
			return new NSUrlSession (sessionDelegate);
		}

		volatile bool invalidated;

		public NSUrlSessionDataTask CreateDataTask (NSUrlRequest request)
		{
			if (invalidated)
				throw new InvalidOperationException ("Task created in a session that has been invalidated");
			return new NSUrlSessionDataTask (this, request);
		}

		// The tasks already started run to their end and still report to the delegate; the
		// session takes no new task.
		public void FinishTasksAndInvalidate () { invalidated = true; }

		internal NSUrlSessionDelegate Delegate { get { return sessionDelegate; } }
	}

	public partial class NSUrlSessionTask : NSObject
	{
		internal readonly NSUrlSession session;
		internal readonly NSUrlRequest request;
		internal volatile bool cancelled;
		bool started;

		internal NSUrlSessionTask (NSUrlSession session, NSUrlRequest request)
		{
			this.session = session;
			this.request = request;
		}

		public void Resume ()
		{
			if (started)
				return;
			started = true;
			new Thread (Load) { IsBackground = true }.Start ();
		}

		public void Cancel () { cancelled = true; }

		internal virtual void Load () { }
	}

	public partial class NSUrlSessionDataTask : NSUrlSessionTask
	{
		internal NSUrlSessionDataTask (NSUrlSession session, NSUrlRequest request) : base (session, request) { }

		internal override void Load ()
		{
			var d = session.Delegate as NSUrlSessionDataDelegate;
			HttpWebResponse web = null;
			NSError error = null;
			try {
				web = NSUrlConnection.Send (request, out error);
				if (error == null) {
					var response = NSUrlConnection.ToResponse (web, request);
					var disposition = NSUrlSessionResponseDisposition.Allow;
					if (d != null)
						d.DidReceiveResponse (session, this, response, r => disposition = r);
					if (disposition == NSUrlSessionResponseDisposition.Cancel)
						cancelled = true;
					using (var stream = web.GetResponseStream ()) {
						var buffer = new byte [64 * 1024];
						int n;
						while (!cancelled && (n = stream.Read (buffer, 0, buffer.Length)) > 0) {
							var chunk = new byte [n];
							Buffer.BlockCopy (buffer, 0, chunk, 0, n);
							if (d != null)
								d.DidReceiveData (session, this, NSData.FromArray (chunk));
						}
					}
				}
			} catch (Exception e) {
				error = new NSError (new NSString ("NSURLErrorDomain"), -1, null, e.Message);
			} finally {
				if (web != null)
					web.Close ();
			}
			if (cancelled && error == null)
				error = new NSError (new NSString ("NSURLErrorDomain"), -999, null, "cancelled");
			var taskDelegate = session.Delegate as NSUrlSessionTaskDelegate;
			if (taskDelegate != null)
				taskDelegate.DidCompleteWithError (session, this, error);
		}
	}

	public interface INSUrlAuthenticationChallengeSender
	{
		void UseCredential (NSUrlCredential credential, NSUrlAuthenticationChallenge challenge);
		void ContinueWithoutCredential (NSUrlAuthenticationChallenge challenge);
		void PerformDefaultHandling (NSUrlAuthenticationChallenge challenge);
	}

	public partial class NSUrlAuthenticationChallenge : NSObject
	{
		public NSUrlProtectionSpace ProtectionSpace { get; internal set; }
		public INSUrlAuthenticationChallengeSender Sender { get; internal set; }
	}

	public partial class NSUrlProtectionSpace : NSObject
	{
		public static readonly NSString AuthenticationMethodServerTrust = new NSString ("NSURLAuthenticationMethodServerTrust");

		public string AuthenticationMethod { get; internal set; }
		public Security.SecTrust ServerSecTrust { get; internal set; }
	}

	public partial class NSUrlCredential : NSObject
	{
		Security.SecTrust trust;

		public static NSUrlCredential FromTrust (Security.SecTrust trust)
		{
			return new NSUrlCredential { trust = trust };
		}
	}
}
