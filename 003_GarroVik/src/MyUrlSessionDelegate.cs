/*
 * Gathers the outcome of one NSUrlSession data task and lets a caller block until it ends.
 * Callbacks append body chunks to Data, store the response and any error, and answer server-trust
 * challenges after evaluating the chain. Completion, or a timer started at construction, calls
 * Close, which signals the wait handle so WaitOne returns.
 */
using System;
using System.Threading;
using Foundation;
using Security;

namespace GarroVik {
	public class MyUrlSessionDelegate : NSUrlSessionDataDelegate {
		private NSMutableData data;
		private NSError error;
		private NSUrlResponse response;
		private ManualResetEvent eventWaitHandle;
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
		/// The timer is created on the main thread so it lands on that run loop; timeOut is the
		/// interval in seconds, so 30 calls Close after 30 seconds.
		/// </summary>
		public MyUrlSessionDelegate(int timeOut) {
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

		/// <summary>
		/// Wakes any waiter and drops the handle, after which both WaitOne overloads return
		/// immediately through the null-conditional call.
		/// </summary>
		public void Cancel() {
			if (this.eventWaitHandle != null) {
				this.eventWaitHandle.Set();
				this.eventWaitHandle = null;
			}
		}

		/// <summary>
		/// isCanceled makes Close run once, so the timer and DidCompleteWithError can both call it
		/// without signalling twice.
		/// </summary>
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

		public override void DidReceiveResponse(NSUrlSession session, NSUrlSessionDataTask dataTask, NSUrlResponse response, Action<NSUrlSessionResponseDisposition> completionHandler) {
			this.Response = response;
			completionHandler.Invoke(NSUrlSessionResponseDisposition.Allow);
		}

		public override void DidReceiveChallenge(NSUrlSession session, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) {
			if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust) {
				var secTrust = challenge.ProtectionSpace.ServerSecTrust;
				if (ValidateTrust(secTrust)) {
					NSUrlCredential credential = NSUrlCredential.FromTrust(secTrust);
					completionHandler(NSUrlSessionAuthChallengeDisposition.UseCredential, credential);
				} else {
					completionHandler(NSUrlSessionAuthChallengeDisposition.CancelAuthenticationChallenge, null);
				}
			} else {
				completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
			}
		}

		/// <summary>
		/// A null trust is rejected; Unspecified, a valid chain with no explicit user setting, is
		/// accepted alongside Proceed.
		/// </summary>
		private bool ValidateTrust(SecTrust trust) {
			if (trust == null) {
				return false;
			}
			SecTrustResult result = trust.Evaluate();
			return result == SecTrustResult.Proceed || result == SecTrustResult.Unspecified;
		}

		/// <summary>
		/// Chunks are concatenated in arrival order; Data stays null when no body bytes arrive.
		/// </summary>
		public override void DidReceiveData(NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data) {
			if (this.Data == null) {
				this.Data = new NSMutableData();
			}
			this.Data.AppendData(data);
		}

		public override void DidCompleteWithError(NSUrlSession session, NSUrlSessionTask task, NSError error) {
			this.Error = error;
			Close();
		}
	}
}
