/*
 * Runs a small HTTP server on localhost port 28006 on a background thread, started at most once.
 * The listener loop retries startup with growing delays and rebuilds the listener after any
 * request error. The one endpoint, GET /check, answers whether an account id matches the signed-in
 * user; every other request gets an error JSON body.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using quameVik.CoreFoundation;
using System.Threading;
using System.Web;

namespace quameVik.Android
{
	public static class AirLocalHttpServer
	{
		private static bool started = false;

		public static void Start()
		{
			// The lock and the started flag make repeated Start calls launch only one listener
			// thread.
			lock ("http://localhost:28006/")
			{
				if (!started)
				{
					ThreadStartListen();
					started = true;
				}
			}
		}

		private static void ThreadStartListen()
		{
			Thread httpThread = new Thread(StartListen);
			httpThread.IsBackground = true;
			httpThread.Start();
		}

		private static void StartListen()
		{
			try
			{
				// Delay in milliseconds before each start attempt: 1000, then 2000, 4000, 8000 and
				// 16000 after successive failures, staying at 16000 until a start succeeds.
				int onError = 1000;
				while (true)
				{
					Thread.Sleep(onError);
					HttpListener listener = new HttpListener();
					listener.Prefixes.Add("http://localhost:28006/");
					try
					{
						listener.Start();
						onError = 1000; ;
					}
					catch (Exception)
					{
						onError = Math.Min(16 * 1000, onError * 2);
						continue;
					}
					while (true)
					{
						try
						{
							AwaitRequest(listener);
						}
						catch (Exception ex)
						{
							Common.LogException(ex.ToString());
							// Any request error stops this listener and returns to the outer loop,
							// which waits one second and opens a new one.
							listener.Stop();
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}

		}

		static void AwaitRequest(HttpListener listener)
		{
			HttpListenerContext newContext = listener.GetContext();
			HttpListenerRequest newRequest = newContext.Request;
			HttpListenerResponse response = newContext.Response;

			if (newRequest.HttpMethod == "GET" && newRequest.Url.AbsolutePath == "/check")
			{
				NameValueCollection querys = HttpUtility.ParseQueryString(newRequest.Url.Query);
				string accountId = querys.Get("accountId");
				int code = 1;
				// The code is 0 when no user is signed in or the id differs, so a missing
				// accountId query value also yields 0.
				if (AirSocket.Instance.User == null || !AirSocket.Instance.User.ID.Equals(accountId))
				{
					code = 0;
				}
				JsonObject body = new JsonObject();
				body.Add("code", code);
				SendResponse(response, body);
			}
			else
			{
				Send404(response);
				return;

			}
		}


		/// <summary>
		/// Closing the stream and response completes the request; the body is UTF-8 JSON with its
		/// exact byte length set.
		/// </summary>
		private static void SendResponse(HttpListenerResponse response, JsonObject body)
		{
			byte[] buffer = Encoding.UTF8.GetBytes(JsonParser.SaveString(body));
			response.ContentLength64 = buffer.Length;
			response.ContentType = "application/json";
			response.OutputStream.Write(buffer, 0, buffer.Length);
			response.OutputStream.Close();
			response.Close();
		}
		static void Send404(HttpListenerResponse response)
		{
			JsonObject body = new JsonObject();
			body.Add("type", "invalid_request");
			SendResponse(response, body);
		}

	}
}
