/*
 * Gathers the result of one NSUrlConnection load for a caller that blocks on WaitOne. Received
 * bytes are appended to Data, the response and any failure are stored, and server-trust challenges
 * get a credential only when the chain evaluates as trusted. FinishedLoading, FailedWithError or
 * the timer started in the constructor call Close, which signals the handle once.
 */
using System.Net.Security;
using System.Threading;
using AppKit;
using Foundation;
using Security;

namespace GarroVik {
	public class UrlConnectionDelegate : NSUrlConnectionDataDelegate {
		private ManualResetEvent eventWaitHandle;
		private NSMutableData data;
		private NSError error;
		private NSUrlResponse response;
		private bool isCanceled;

		public NSMutableData Data {
			get {
				return data;
			}
			set {
				data = value;
			}
		}

		public NSError Error {
			get {
				return error;
			}
			set {
				error = value;
			}
		}

		public NSUrlResponse Response {
			get {
				return response;
			}
			set {
				response = value;
			}
		}

		/// <summary>
		/// Scheduled through the main thread; timeOut is in seconds, and on expiry Close releases
		/// waiters even if loading is still running.
		/// </summary>
		public UrlConnectionDelegate(int timeOut) {
			this.eventWaitHandle = new ManualResetEvent(false);
			this.InvokeOnMainThread(() => {
				var timer = NSTimer.CreateScheduledTimer(timeOut, (obj) => {
					this.Close();
				});
			});
		}

		public void WaitOne() {
			eventWaitHandle?.WaitOne();
		}

		public void WaitOne(int timeOut) {
			eventWaitHandle?.WaitOne(timeOut);
		}

		public void Cancel() {
			if (this.eventWaitHandle != null) {
				this.eventWaitHandle.Set();
				this.eventWaitHandle = null;
			}
		}

		/// <summary>
		/// Only protection spaces whose method matches server trust under
		/// LocalizationExtensions.Compare are handed to ReceivedAuthenticationChallenge.
		/// </summary>
		public override bool CanAuthenticateAgainstProtectionSpace(NSUrlConnection connection, NSUrlProtectionSpace protectionSpace) {
			return LocalizationExtensions.Compare(protectionSpace.AuthenticationMethod, NSUrlProtectionSpace.AuthenticationMethodServerTrust);
		}

		/// <summary>
		/// A challenge that is not server trust, or whose trust fails IsTrusted, continues without
		/// a credential instead of being cancelled.
		/// </summary>
		public override void ReceivedAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge) {
			if (LocalizationExtensions.Compare(challenge.ProtectionSpace.AuthenticationMethod, NSUrlProtectionSpace.AuthenticationMethodServerTrust)
				&& IsTrusted(challenge.ProtectionSpace.ServerSecTrust)) {
				challenge.Sender.UseCredential(
					NSUrlCredential.FromTrust(challenge.ProtectionSpace.ServerSecTrust), challenge);
			} else {
				challenge.Sender.ContinueWithoutCredential(challenge);
			}
		}

		private static bool IsTrusted(SecTrust trust) {
			if (trust == null) {
				return false;
			}
			SecTrustResult result = trust.Evaluate();
			return result == SecTrustResult.Proceed || result == SecTrustResult.Unspecified;
		}

		public override void ReceivedData(NSUrlConnection connection, NSData data) {
			if (this.Data == null) {
				this.Data = new NSMutableData();
			}
			this.Data.AppendData(data);
		}

		public override void FailedWithError(NSUrlConnection connection, NSError error) {
			this.Error = error;
			Close();
		}

		/// <summary>
		/// Success leaves Error null, so after waiting a caller tells success from failure by
		/// checking Error.
		/// </summary>
		public override void FinishedLoading(NSUrlConnection connection) {
			Close();
		}

		private void Close() {
			if (this.isCanceled) {
				return;
			}
			this.isCanceled = true;
			if (this.eventWaitHandle != null) {
				this.eventWaitHandle.Set();
				this.eventWaitHandle = null;
			}
		}

		public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response) {
			this.Response = response;
		}
	}
}
