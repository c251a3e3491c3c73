using System;
using Foundation;
using ICSharpCode.SharpZipLib.Zip;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Download states carried in the shared event args; kUnknow is -1 and the remaining values
	/// follow as 0 through 3.
	/// </summary>
	public enum NSHttpDownloadStatus
	{
		kUnknow = -1,
		kFinishedloadingSuccess,
		kReceivingData,
		kReceivingResponse,
		kFailedWithError

	}

	public delegate void HttpDownloadDelegate (NSHttpDownloadEventArgs args);

	/// <summary>
	/// Connection delegate that collects the response body and reports each stage to
	/// OnHttpDownloadHandler, always passing the same NSHttpDownloadEventArgs instance, so handlers
	/// see its fields change between calls.
	/// </summary>
	public class NSHttpDelegate:NSUrlConnectionDelegate
	{
        public HttpDownloadDelegate OnHttpDownloadHandler;
		string _fname;
		NSHttpDownloadEventArgs _httpArgs;
		NSMutableData _datas ;
		/// <summary>
		/// An empty file name keeps the body in memory only; FinishedLoading then reports success
		/// without writing a file.
		/// </summary>
		public NSHttpDelegate (string url,ulong totalBytesLength):this (string.Empty,url,totalBytesLength)
		{
		}
		/// <summary>
		/// Stays -1 until ReceivedResponse sees an HTTP response, so data before that point or from
		/// a non-200 reply is not kept.
		/// </summary>
		int _statusCode = -1;

		public NSHttpDelegate (string fname, string url, ulong totalBytesLength)
		{
			_fname = fname;
			_datas = new NSMutableData ();
			_httpArgs = new NSHttpDownloadEventArgs ();
			_httpArgs.totalBytesLength = totalBytesLength;
			_httpArgs.Filepath = fname;
			_httpArgs.urlString = url;
		}

		public override void ReceivedData (NSUrlConnection connection, NSData data)
		{
			Console.WriteLine ("NSHttpDelegate.ReceivedData");
			_httpArgs.DownloadStatus = NSHttpDownloadStatus.kReceivingData;
			// The handler still fires for dropped chunks, with the previous byte counts;
			// bytesWritten is this chunk's size and receivedLength the running total.
			if (_statusCode==200) {
				try {
					_datas.AppendData (data);

					_httpArgs.receivedData.AppendData (data);
						_httpArgs.bytesWritten = data.Length;
						_httpArgs.receivedLength += data.Length;
				} catch (Exception ex) {
					Console.WriteLine (ex.ToString ());
					_httpArgs.ErrorMsg = ex.ToString ();
				}
			}

			if (OnHttpDownloadHandler != null) {
				OnHttpDownloadHandler (_httpArgs);
			}
		}


		public override void FinishedLoading (NSUrlConnection connection)
		{
			try{
			Console.WriteLine ("NSHttpDelegate.FinishedLoading");

			// Any status other than 200 is reported as a failure, including -1 when no HTTP
			// response arrived.
			if (_statusCode != 200) {
				_httpArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
				_httpArgs.ErrorMsg = "HTTP status " + _statusCode;
			} else if (_fname.Length > 0) {
				// Saving to a separate temporary path means an existing file at _fname is deleted
				// only after the new data has been written.
				string tmpFilePath = _fname + ".tmp";
				NSError err;
				_datas.Save (tmpFilePath, NSDataWritingOptions.FileProtectionComplete, out err);
				// The move happens only if the temporary file exists; a failed Save is reported
				// as an error.
				if (err != null) {
					_httpArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
					_httpArgs.ErrorMsg = err.ToString ();
				} else if (System.IO.File.Exists (tmpFilePath)) {
					if (System.IO.File.Exists (_fname)) {
						System.IO.File.Delete (_fname);
					}
					System.IO.File.Move (tmpFilePath, _fname);
					_httpArgs.DownloadStatus = NSHttpDownloadStatus.kFinishedloadingSuccess;
					_httpArgs.ErrorMsg = "Success";
				}
			} else {
				_httpArgs.DownloadStatus = NSHttpDownloadStatus.kFinishedloadingSuccess;
				_httpArgs.ErrorMsg = "Success";
			}
			}catch(Exception ex){
				Console.WriteLine (ex.ToString ());
				_httpArgs.ErrorMsg = ex.ToString ();
				_httpArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
			}

			// Runs once after the try/catch, so the handler is notified on success and on each
			// failure path.
			if (OnHttpDownloadHandler != null) {
				OnHttpDownloadHandler (_httpArgs);
			}
		}

		public override void ReceivedResponse (NSUrlConnection connection, NSUrlResponse response)
		{
			Console.WriteLine ("NSHttpDelegate.ReceivedResponse");
			// Responses that are not HTTP leave _statusCode at -1 and send no notification.
			if (response is NSHttpUrlResponse) {
				NSHttpUrlResponse httpResponse = response as NSHttpUrlResponse;
				_statusCode = httpResponse.StatusCode;
				_httpArgs.StatusCode = httpResponse.StatusCode;
				_httpArgs.DownloadStatus = NSHttpDownloadStatus.kReceivingResponse;

				#region Content-Length

				// The header value replaces the length given to the constructor; an unparsable
				// value such as "abc" makes TryParse yield 0, overwriting the initial 1.
				NSString keyLength = new NSString ("Content-Length");
				if (httpResponse.AllHeaderFields.ContainsKey (keyLength)) {
					string expectedContentLengthString = httpResponse.AllHeaderFields.ValueForKey (keyLength).ToString ();
					ulong expectedContentLength = 1;
					ulong.TryParse (expectedContentLengthString, out expectedContentLength);
					_httpArgs.totalBytesLength = expectedContentLength;
				}
				#endregion

				
				if(OnHttpDownloadHandler!=null){
					OnHttpDownloadHandler(_httpArgs);
				}
			}
		}

		public override void FailedWithError (NSUrlConnection connection, NSError error)
		{
			Console.WriteLine ("NSHttpDelegate.FailedWithError");
			_httpArgs.ErrorMsg=error.ToString();
			// Cancel is set only here, which tells a connection error apart from an HTTP status
			// failure.
			_httpArgs.Cancel = true;
			_httpArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;

			if(OnHttpDownloadHandler!=null){
				OnHttpDownloadHandler(_httpArgs);
			}
		}

	}
}
