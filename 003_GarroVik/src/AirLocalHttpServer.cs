using System;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Web;
using SeldeVia;

namespace GarroVik
{
    public static class AirLocalHttpServer
    {

        /// <summary>
        /// Shared between the caller's thread and the server thread: Start sets it, Stop clears it,
        /// and the loops poll it between requests.
        /// </summary>
        static bool isStart = false;

        /// <summary>
        /// 启动内建的HttpServer
        /// Port:1250
        /// </summary>
        public static void Start()
        {
            lock ("http://127.0.0.1:1250/")
            {
                // The check and the set happen under the lock, so concurrent Start calls launch
                // only one server thread.
                if (!isStart)
                {
                    isStart = true;
                    ThreadRun();
                }
            }
        }

        public static void Stop()
        {
            // The server notices this only between requests, because GetContext blocks until the
            // next request arrives.
            isStart = false;
        }

        #region Private
        private static void ThreadRun()
        {
            ThreadManager.Shares.Start("HttpServer.ThreadRun", () =>
            {
                HttpServerRun();
            });
        }

        private static void HttpServerRun()
        {
			try {
                int retryMs = 1000;
                while (isStart)
                {
                    System.Threading.Thread.Sleep(retryMs);
                    HttpListener listener = new HttpListener();
                    // http://localhost:1250/
                    listener.Prefixes.Add("http://127.0.0.1:1250/");
                    // The sleep runs before every bind attempt, so even the first start waits 1 s.
                    // Failed binds double the delay up to a cap: 1000, 2000, 4000, 8000 ms, then
                    // 16000 ms for every later attempt.
                    try
                    {
                        listener.Start();
                    } catch (Exception) {
                        // wait
                        retryMs = Math.Min(16000, retryMs * 2);
                        continue;
                    }
                    // A successful bind resets the backoff, so a later rebind starts at 1 s again.
                    retryMs = 1000;

                    while (true)
                    {
                        try
                        {
                            if (!isStart) break;
                            HttpServerProc(listener);
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e, "listener.Accept error");
                            // An exception escaping HttpServerProc means the listener itself
                            // failed, so it is stopped and the outer loop builds a new one.
                            listener.Stop();
                            break;
                        }
                    }
                }
			}
			catch (Exception e) {
                Log.Warning(e, "HTTP Thread Success");
            }
        }

        private static void HttpServerProc(HttpListener listener)
        {
            // accepted separates listener failures from request failures. Errors before GetContext
            // returns are rethrown so the loop recycles the listener, while errors in handling an
            // accepted request are only logged.
            bool accepted = false;
			try {
                if (listener != null && listener.IsListening)
                {
                    HttpListenerContext httpContext = listener.GetContext();
                    accepted = true;
                    if (httpContext == null) {
                        Console.WriteLine(" handler is null");
                        return;
                    }
                    HttpListenerRequest request = httpContext.Request;
                    if (request == null) {
                        Console.WriteLine(" request is null");
                        return;
                    }

                    HttpListenerResponse response = httpContext.Response;
                    if (response != null && request.HttpMethod == "GET")
                    {
                        if (request.Url.AbsolutePath == "/status")
                        {
                            var dictQueryAll = System.Web.HttpUtility.ParseQueryString(request.Url.Query);
                            string strAccountId = dictQueryAll.Get("account_id");
                            int succ = 1;
                            // succ is 1 only when a user is signed in and its AccountId equals the
                            // account_id query value; a missing parameter gives 0.
                            if (AirSocket.Shares.User == null || !AirSocket.Shares.User.AccountId.Equals(strAccountId))
                            {
                                succ = 0;
                            }

                            JsonObject dictRes = new JsonObject() {
                                { "succ", succ }
                            };
                            ResponseWithJson(response, dictRes);
                            return;
                        }
                        else if (request.Url.AbsolutePath == "/auth/code")
                        {
                            var dictQuery = System.Web.HttpUtility.ParseQueryString(request.Url.Query);
                            string strState = dictQuery.Get("state") ?? "";
                            // The code is read from the succ parameter. Both values default to
                            // empty strings, and ResponseAuth ignores a state it does not know.
                            string strCode = dictQuery.Get("succ") ?? "";

                            AirGoogleOAuth.ResponseAuth(strState, strCode);

                            ResponseEmpty(response);
                            return;
                        }
                    }
                    // Any other method or path gets the same placeholder JSON body.
                    ResponseEmpty(response);
                }
                else
                {
                    Console.WriteLine(" listener invalid");
                    throw new InvalidOperationException("listener invalid");
                }
			}
			catch (Exception e) {
                Log.Warning(e, "Failed.");
                if (!accepted) throw;
            }
        }
		private static void ResponseWithJson(HttpListenerResponse response, JsonObject obj)
		{
            // convert the string to a byte buffer
            byte[] buffer = Encoding.UTF8.GetBytes(JsonParser.SaveString(obj));

            // get the response OutputStream and write the response to it
            response.ContentLength64 = buffer.Length;
            // ContentLength64 is set before any bytes are written. Closing the stream and then the
            // response sends the reply and ends this request.
            response.ContentType = "application/json";
            System.IO.Stream output = response.OutputStream;
            output.Write(buffer, 0, buffer.Length);

            // remember to close the OutputStream to actually send the response
            output.Close();
            response.Close();
        }
        private static void ResponseEmpty(HttpListenerResponse response)
        {
            JsonObject obj = new JsonObject() {
                { "result", "not yet support" }
            };

            ResponseWithJson(response, obj);
        }
        /// <summary>
        /// Kills every other process with the given name, leaving the current one; a process that
        /// cannot be killed is logged and skipped.
        /// </summary>
        private static void HttpProcess(string strName)
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(strName);
            foreach (Process process in processes)
            {
                if (process.Id != current.Id)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception km)
                    {
                        Log.Warning(km, "Failed.");
                    }
                }
            }
        }
        #endregion
    }
}
