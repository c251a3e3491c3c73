/*
 * NSUrlConnection and NSUrlSession data delegates that let a thread block until a request
 * finishes, fails or times out. Each delegate gathers the response, the appended body bytes and
 * any error into its properties. Either close or Cancel signals a ManualResetEvent. The caller
 * starts the request with the delegate, calls WaitOne, then reads Data, Response and Error. The
 * constructor's NSTimer calls close after timeOut seconds. SendSynchronousRequestResult groups the
 * same three values.
 */
using System;
using System.Threading;
using Foundation;
using SeldeVia;

namespace GarroVik
{
    public struct SendSynchronousRequestResult
    {
        public NSData Data { get; set; }

        public NSError Error { get; set; }

        public NSUrlResponse Response { get; set; }
    }


    public class UrlConnectionDelegate : NSUrlConnectionDataDelegate
    {
        /// <summary>
        /// The timer is created inside InvokeOnMainThread, so it is scheduled on the main thread's
        /// run loop whichever thread builds the delegate.
        /// </summary>
        public UrlConnectionDelegate(int timeOut)
        {
            InvokeOnMainThread(() =>
            {
                NSTimer.CreateScheduledTimer(timeOut, (obj) =>
                    {
                        close();
                    });
            });
        }

        public NSMutableData Data { get; set; }

        public NSError Error { get; set; }

        public NSUrlResponse Response { get; set; }

        /// <summary>
        /// Set by close or Cancel and then nulled, so after release every later WaitOne returns at
        /// once.
        /// </summary>
        ManualResetEvent _waitOne = new ManualResetEvent(false);

        public void WaitOne()
        {
            _waitOne?.WaitOne();
        }

        public void WaitOne(int timeOut)
        {
            _waitOne?.WaitOne(timeOut);
        }

        /// <summary>
        /// Releases the waiter without setting _isClosed; a later close then finds _waitOne null
        /// and changes nothing more.
        /// </summary>
        public void Cancel()
        {
            if (_waitOne != null)
            {
                _waitOne.Set();
                _waitOne = null;
            }
        }

        #region implement NSUrlConnectionDataDelegate

        public override bool CanAuthenticateAgainstProtectionSpace(NSUrlConnection connection, NSUrlProtectionSpace protectionSpace)
        {
            // Accepts a protection space only when Compare matches it with the server-trust method
            // name.
            return protectionSpace.AuthenticationMethod.Compare("NSURLAuthenticationMethodServerTrust");
        }

        public override void ReceivedAuthenticationChallenge(NSUrlConnection connection, NSUrlAuthenticationChallenge challenge)
        {
            // Server-trust challenges get the system's default certificate handling; any other
            // challenge continues without a credential.
            if (challenge.ProtectionSpace.AuthenticationMethod.Compare("NSURLAuthenticationMethodServerTrust"))
            {
                challenge.Sender.PerformDefaultHandling(challenge);
                return;
            }

            challenge.Sender.ContinueWithoutCredential(challenge);
        }

        public override void ReceivedData(NSUrlConnection connection, NSData data)
        {
            // The buffer is created on the first chunk, so Data stays null for an empty body.
            if (Data == null)
            {
                Data = new NSMutableData();
            }
            Data.AppendData(data);
        }

        public override void FailedWithError(NSUrlConnection connection, NSError error)
        {
            Error = error;
            close();
        }

        public override void FinishedLoading(NSUrlConnection connection)
        {
            close();
        }

        /// <summary>
        /// _isClosed makes repeat triggers harmless, such as finishing after the timer fired or a
        /// failure followed by the timer.
        /// </summary>
        void close()
        {
            if (_isClosed)
            {
                return;
            }
            _isClosed = true;
            if (_waitOne != null)
            {
                _waitOne.Set();
                _waitOne = null;
            }
        }

        public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
        {

            Response = response;

        }



        #endregion

        private bool _isClosed = false;
    }

    public class MyUrlSessionDelegate : NSUrlSessionDataDelegate
    {
        public MyUrlSessionDelegate(int timeOut)
        {
            InvokeOnMainThread(() =>
            {
                // Same timeout scheme as UrlConnectionDelegate: after timeOut seconds close
                // releases any waiter.
                NSTimer.CreateScheduledTimer(timeOut, (obj) =>
                {
                    close();
                });
            });
        }

        public NSMutableData Data { get; set; }

        public NSError Error { get; set; }

        public NSUrlResponse Response { get; set; }

        ManualResetEvent _waitOne = new ManualResetEvent(false);

        public void WaitOne()
        {
            _waitOne?.WaitOne();
        }

        public void WaitOne(int timeOut)
        {
            _waitOne?.WaitOne(timeOut);
        }

        public void Cancel()
        {
            if (_waitOne != null)
            {
                _waitOne.Set();
                _waitOne = null;
            }
        }

        void close()
        {
            if (_isClosed)
            {
                return;
            }
            _isClosed = true;
            if (_waitOne != null)
            {
                _waitOne.Set();
                _waitOne = null;
            }
        }

        public override void DidReceiveResponse(NSUrlSession session, NSUrlSessionDataTask dataTask,
            NSUrlResponse response, Action<NSUrlSessionResponseDisposition> completionHandler)
        {
            Response = response;
            // Indicate that we're wanting to receive the data.
            completionHandler(NSUrlSessionResponseDisposition.Allow);
        }

        public override void DidReceiveChallenge(NSUrlSession session, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
        {
            if (challenge.ProtectionSpace.AuthenticationMethod == NSUrlProtectionSpace.AuthenticationMethodServerTrust)
            {
                completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
                return;
            }

            // Any other challenge also gets an answer so the task does not stall.
            completionHandler(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
        }

        public override void DidReceiveData(NSUrlSession session, NSUrlSessionDataTask dataTask, NSData data)
        {
            // Data stays null until the first chunk arrives.
            if (Data == null)
            {
                Data = new NSMutableData();
            }
            Data.AppendData(data);
        }

        /// <summary>
        /// Also called on success with a null error, so Error is null after a normal finish; close
        /// releases the waiter in both cases.
        /// </summary>
        public override void DidCompleteWithError(NSUrlSession session, NSUrlSessionTask task, NSError error)
        {
            Error = error;
            close();
        }
    }
}
