/*
 * Wraps the HTTP requests used by the push code. GetData sends a GET or form POST through
 * HttpWebRequest and returns the body as a MemoryStream, unzipping it when the response has a
 * Content-Encoding header. The GetString overloads and the byte-array PostData overloads use the
 * Http singleton after AppendBasicInfoToUrl adds app version, device type and channel to the
 * query. GetString also adds a random _t parameter and logs each exchange with sensitive parts
 * masked. Failures come back as null, an empty string or an NSError rather than as exceptions.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using quameVik.CoreFoundation;
using Foundation;

namespace quameVik.Android
{
	public class WebHelper
	{
        /// <summary>
        /// 获得http数据流的结果
        /// </summary>
        /// <param name="url">Url.</param>
        /// <param name="timeoutSecond">Timeout second.</param>
        public static MemoryStream GetData(string url, int timeoutSecond)
        {
            return GetData(url, timeoutSecond, null);
        }

        /// <summary>
        /// 发送post请求，获取结果流
        /// </summary>
        /// <returns>The data.</returns>
        /// <param name="url">URL.</param>
        /// <param name="timeoutSecond"></param>
        /// <param name="arrPost"></param>
        public static MemoryStream GetData(string url, int timeoutSecond, byte[] arrPost)
        {
            // Any exception, including a timeout or an HTTP error status, is swallowed and null is
            // returned. The response is closed in finally either way.
            MemoryStream ms = null;
            HttpWebRequest wr = null;
            HttpWebResponse response = null;
            try
            {

                wr = WebRequest.Create(url) as HttpWebRequest;

                	wr.Timeout = timeoutSecond * 1000;

                wr.AllowAutoRedirect = true;
                wr.Method = "GET";
                // A non-empty arrPost turns the request into a POST with those bytes as a
                // form-urlencoded body; null or empty keeps it a GET.
                if (arrPost != null && arrPost.Length > 0)
                {
                    wr.Method = "POST";
                    wr.ContentLength = arrPost.Length;
                    wr.ContentType = @"application/x-www-form-urlencoded";
                    System.IO.Stream newStream = wr.GetRequestStream(); //open conn
                    newStream.Write(arrPost, 0, arrPost.Length);
                    newStream.Close();
                }

                response = wr.GetResponse() as HttpWebResponse;
                MemoryStream msReturn = new MemoryStream();
                // The body is read only when a length or a content type is reported; otherwise an
                // empty stream is returned.
                if (response.ContentLength > 0 || !string.IsNullOrEmpty(response.ContentType))
                {
                    using (System.IO.Stream resStream = response.GetResponseStream())
            			{
            				byte[] buffer = new byte[4096];
            				int I = resStream.Read(buffer, 0, buffer.Length);
            				while (I > 0)
            				{
            					msReturn.Write(buffer, 0, I);
            					I = resStream.Read(buffer, 0, (int)buffer.LongLength);
            				}
            			}
                }
                // The returned stream is left at its end, so callers must rewind it before
                // reading, as GetImageData does. The raw buffer is closed only when decompression
                // produced a new stream.
                ms = DecompressGZipStream(msReturn, response);
                if (msReturn != ms)
                    msReturn.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                //close response
                if (response != null)
                    response.Close();
            }
            return ms;
        }

		/// <summary>
		/// Any Content-Encoding header counts as gzip, whatever its value. The compressed buffer is
		/// rewound and decoded into a new stream in 5 KB chunks. If decoding throws, the original
		/// stream is returned instead.
		/// </summary>
		public static MemoryStream DecompressGZipStream(MemoryStream msReturn, WebResponse wbResponse)
		{
			MemoryStream ms = null;
			try
			{
				bool isGZip = false;
				foreach (string key in wbResponse.Headers)
				{
					if (key.ToLower() == "content-encoding")
					{
						isGZip = true;
						break;
					}
				}
				if (!isGZip)
				{
					ms = msReturn;
					return ms;
				}
				msReturn.Seek(0, SeekOrigin.Begin);
				var gzip = new System.IO.Compression.GZipStream(msReturn, System.IO.Compression.CompressionMode.Decompress);
				byte[] buffer = new byte[1024 * 5];
				int I = 0;
				I = gzip.Read(buffer, 0, buffer.Length);
				ms = new MemoryStream();
				while (I > 0)
				{
					ms.Write(buffer, 0, I);
					I = gzip.Read(buffer, 0, buffer.Length);
				}
			}
			catch
			{
				ms = msReturn;
			}
			return ms;
		}
		
		/// <summary>
		/// Overloads that take no timeout use 20 seconds.
		/// </summary>
		public static string GetString(String url)
		{
			return GetString(url, 20);
		}

        public static string GetString(String url, out NSError error)
        {
            return GetString(url, 20, out error);
        }

		/// <summary>
		/// 获得http数据流的字符串
		/// </summary>
		/// <param name="url">Url.</param>
		/// <param name="timeout">Timeout second.</param>
		public static string GetString(String url,int timeout)
		{
            NSError error = null;
			return GetString(url, timeout,true,out error);
		}
        public static string GetString(String url, int timeout, out NSError error)
		{
            return GetString(url, timeout, true, out error);
		}

        /// <summary>
        /// The session goes in as a "session" query parameter, joined with &amp; or ? depending on
        /// whether the URL already has a query.
        /// </summary>
        public static string GetString(String url, String session)
        {
            if (url.Contains("?"))
                url = string.Format("{0}&{1}={2}", url, "session", session);
            else
                url = string.Format("{0}?{1}={2}", url, "session", session);
            return GetString(url);
        }

        public static string GetString(String url, String session, out NSError error)
        {
            if (url.Contains("?"))
                url = string.Format("{0}&{1}={2}", url, "session", session);
            else
                url = string.Format("{0}?{1}={2}", url, "session", session);
            return GetString(url, out error);
        }

        /// <summary>
        /// When blnAddStamp is set, _t gets a fresh 32-hex-digit GUID, so each URL is distinct.
        /// Returns the body decoded as UTF-8, or an empty string when no data came back or an
        /// exception was thrown. Request errors are reported through error.
        /// </summary>
        public static string GetString(String url,int timeout, bool blnAddStamp, out NSError error)
		{
			String strContect = string.Empty;
            error = null;
			try
			{
				if (blnAddStamp)
				{
					if (url.Contains("?"))
						url = string.Format("{0}&{1}={2}", url, "_t", Guid.NewGuid().ToString("N"));
					else
						url = string.Format("{0}?{1}={2}", url, "_t", Guid.NewGuid().ToString("N"));
				}

                url = AppendBasicInfoToUrl(url);

                // strContect is still empty at this point, so the request is always sent.
                if (String.IsNullOrEmpty(strContect))
                {
                    NSData data = Http.GetInstance().sendSynchronousRequest(url, timeout, ref error);
                    if (data != null)
                        strContect = (string)data.ToString(NSStringEncoding.UTF8);
                }

                // URLs carrying a pwd parameter are not logged at all. Others are logged with the
                // session value replaced by ***.
                if (!Regex.IsMatch(url, @"[?&]pwd="))
				Common.Log(String.Format("GetString.url = {0}, strContect = {1}", Regex.Replace(url, @"([?&]session=)[^&]*", "$1***"), strContect));
			}
			catch(Exception e)
			{
				Common.LogException(e.Message, "WEbHelper.GetString");
			}
			return strContect;
		}

		private static string AppendBasicInfoToUrl(string url)
		{
			// Each field is added only when its name appears nowhere in the URL. A URL without a
			// query gets "?" and then "&app_ver=...", so it reads "...?&app_ver=...".
			if(!url.Contains("?"))
				url = url + "?";
			if(!url.Contains("app_ver"))
				url += "&app_ver=" + Common.GetSoftVersion();
			if(!url.Contains("device_type"))
                url += "&device_type=" + "3";
			if (!url.Contains("app_channel"))
				url += "&app_channel=" + Http.GetInstance().UrlEncode(Common.GetChannelID());
			return url;
		}



		/// <summary>
		/// Returns null when GetData fails. The stream is rewound first because GetData leaves it
		/// at its end.
		/// </summary>
		public static NSData GetImageData(string url, int timeout)
		{
            NSData htmlBody = null;
			try
			{
				MemoryStream ms = GetData(url,timeout);
				if(ms != null)
				{
					ms.Position = 0;
                    htmlBody = NSData.FromStream(ms);
				}
			}
			catch(Exception e)
			{
                Common.LogException(e.ToString(), "WebHelper.GetImageData");
			}
			return htmlBody;
		}

        /// <summary>
        /// The JSON overloads pass the URL to the Http singleton unchanged, without the basic-info
        /// parameters that the byte-array overloads add.
        /// </summary>
        public static string PostData(string url, int timeout,string strJson)
		{
			NSError error = null;
            string ret = PostData(url, timeout,strJson, out error);
			return ret;
		}

        public static string PostData(string url, int timeout, string json, out NSError error)
        {
            string ret = Http.GetInstance().HttpPostData(url, json, timeout, out error);
            return ret;
        }

        /// <summary>
        /// post already encoded string
        /// </summary>
        /// <param name="url"></param>
        /// <param name="arrPost"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static string PostData(string url, byte[] arrPost, int timeout, out NSError error)
        {
            // The bytes are sent as already form-encoded data, with the basic-info parameters
            // added to the URL first.
            url = AppendBasicInfoToUrl(url);
            string ret = Http.GetInstance().HttpPostData(url, NSData.FromArray(arrPost), @"application/x-www-form-urlencoded", timeout, out error);
			return ret;
        }

		public static string PostData(string url, byte[] arrPost, int timeout)
		{
			NSError error = null;
			string ret = PostData(url, arrPost, timeout, out error);
			return ret;
		}
    }
}
