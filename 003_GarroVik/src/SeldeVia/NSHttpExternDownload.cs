/*
 * Downloads an HTTP body through NSUrlConnection callbacks and reports progress to a single
 * handler. NSHttpDelegate keeps one NSHttpDownloadEventArgs instance for its whole life and
 * changes it in each callback, so the handler always receives the same object with updated status,
 * lengths and error text. ReceivedResponse records the status code and Content-Length.
 * ReceivedData buffers chunks only when that code was 200. FinishedLoading writes the buffer to a
 * temporary file and moves it into place, while FailedWithError reports a connection error.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using Foundation;
using AppKit;

namespace SeldeVia
{
    public delegate void HttpDownloadDelegate(NSHttpDownloadEventArgs args);

    public enum NSHttpDownloadStatus
    {
        kUnknow=-1,
        kFinishedloadingSuccess=0,
        kReceivingData=1,
        kReceivingResponse=2,
        kFailedWithError=3,
    }
    
    /// <summary>
    /// Carries download state to the handler. The constructor sets StatusCode to -1 and status to
    /// kUnknow until a response arrives.
    /// </summary>
    public class NSHttpDownloadEventArgs : EventArgs
    {
        public NSHttpDownloadEventArgs ()
        {
            this.ReceivedData = new NSMutableData ();
            this.bytesWritten = 0;
            this.Cancel = false;
            this.ErrorMsg = string.Empty;
            this.Filepath = string.Empty;
            this.StatusCode = -1;
            this.DownloadStatus = NSHttpDownloadStatus.kUnknow;    
            this.TotalBytesLength = 0;
            this.ReceivedLength = 0;
            this.UrlString = string.Empty;
        }
        
        /// <summary>
        /// Holds the length of the most recent chunk only, not a running total.
        /// </summary>
        public uint bytesWritten { get; set; }
        public Boolean Cancel { get; set; }
        public NSHttpDownloadStatus DownloadStatus { get; set; }
        public String ErrorMsg { get; set; }
        public String Filepath { get; set; }
        public int StatusCode { get; set; }
        public UInt64 TotalBytesLength { get; set; }
        public String UrlString { get; set; }
        public NSMutableData ReceivedData{ get; set; }
        /// <summary>
        /// Running total of appended bytes; for example, chunks of 4096 and 1000 bytes give 5096.
        /// </summary>
        public UInt64 ReceivedLength { get; set;}
    }
    
    
    //NSUrlConnection 下载
    public class NSHttpDelegate:NSUrlConnectionDataDelegate
    {
        public HttpDownloadDelegate OnHttpDownloadHandler;   //设置下载回调函数
        private String mFilepath;
        private int mStatusCode;
        /// <summary>
        /// The one args object passed to every handler call, so a handler that keeps a reference
        /// sees later changes.
        /// </summary>
        NSHttpDownloadEventArgs mArgs;
        /// <summary>
        /// Body buffer that FinishedLoading saves to disk; a second copy builds up in
        /// mArgs.ReceivedData.
        /// </summary>
        NSMutableData mData;

        //创建下载文件代理
        public NSHttpDelegate (String fname,String url,UInt64 totalBytesLength)
        {
            this.mStatusCode = -1;
            this.mFilepath = fname;
            mData = new NSMutableData ();
            mArgs = new NSHttpDownloadEventArgs ();
            mArgs.TotalBytesLength = totalBytesLength;
            mArgs.Filepath = fname;
            mArgs.UrlString = url;
        }

        //接收数据，使用追加的方式
        public override void ReceivedData (NSUrlConnection connection, NSData data)
        {
            mArgs.DownloadStatus = NSHttpDownloadStatus.kReceivingData;
            // Depends on the code set by ReceivedResponse. For non-200 or non-HTTP responses,
            // chunks are dropped, but the handler is still called with kReceivingData.
            if (mStatusCode == 200) {
                try {
                    mData.AppendData (data);
                    mArgs.ReceivedData.AppendData (data);
                    mArgs.bytesWritten =(uint)data.Length;
                    mArgs.ReceivedLength += (ulong)data.Length;
                } catch (Exception ex) {
                    Console.WriteLine (ex.ToString ());
                    mArgs.ErrorMsg = ex.ToString();
                    mArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
                }
            }
            if (OnHttpDownloadHandler!=null) {
                OnHttpDownloadHandler (mArgs);
            }
        }

        public override void FinishedLoading (NSUrlConnection connection)
        {
            try {
                // A non-empty path with a non-200 code fails without writing anything. An empty
                // path skips the disk entirely and reports success, so the body exists only in
                // ReceivedData.
                if (mFilepath.Length > 0 && mStatusCode != 200) {
                    mArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
                    mArgs.ErrorMsg = "HTTP status " + mStatusCode;
                } else if (mFilepath.Length > 0) {
                    // The body is saved under path + ".x" and then moved, so the final name
                    // appears only after a complete write. File.Move throws if the destination
                    // already exists, and the catch below turns that into kFailedWithError.
                    String tempfile = mFilepath + ".x";
                    NSError error;
                    bool saved = mData.Save (tempfile, NSDataWritingOptions.FileProtectionComplete, out error);
                    // If the write fails, the handler gets kFailedWithError with the write error.
                    if (!saved) {
                        mArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
                        mArgs.ErrorMsg = error != null ? error.ToString () : "write failed";
                    } else if (File.Exists (tempfile)) {
                        File.Move (tempfile, mFilepath);
                        mArgs.DownloadStatus = NSHttpDownloadStatus.kFinishedloadingSuccess;
                        mArgs.ErrorMsg = "sucess";
                    }
                }else{
                    mArgs.DownloadStatus = NSHttpDownloadStatus.kFinishedloadingSuccess;
                    mArgs.ErrorMsg = "sucess";
                }
            } catch (Exception ex) {
                Console.WriteLine (ex.ToString ());
                mArgs.ErrorMsg = ex.ToString ();
                mArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
            }
            if (OnHttpDownloadHandler != null) {
                OnHttpDownloadHandler (mArgs);
            }
        }

        public override void ReceivedResponse (NSUrlConnection connection, NSUrlResponse response)
        {
            // Non-HTTP responses neither set the status code nor call the handler.
            if (response is NSHttpUrlResponse) {
                var re = response as NSHttpUrlResponse;
                this.mStatusCode = (int)re.StatusCode;
                mArgs.StatusCode = (int)re.StatusCode;
                mArgs.DownloadStatus = NSHttpDownloadStatus.kReceivingResponse;
                var counstr = new NSString ("Content-Length");
                if (re.AllHeaderFields.ContainsKey (counstr)) {
                    string caL = re.AllHeaderFields.ValueForKey (counstr).ToString ();
                    // TryParse overwrites length with 0 when the header is not a valid number, so
                    // an unparseable value gives TotalBytesLength 0. Without the header, the value
                    // passed to the constructor remains.
                    ulong length = 1;
                    ulong.TryParse (caL, out length);
                    mArgs.TotalBytesLength = length;
                }

                if (OnHttpDownloadHandler != null) {
                    OnHttpDownloadHandler (mArgs);
                }
            }
        }

        public override void FailedWithError (NSUrlConnection connection, NSError error)
        {
            mArgs.ErrorMsg = error.ToString ();
            // Cancel is set only here, which marks a connection-level failure as distinct from an
            // HTTP-status or write failure.
            mArgs.Cancel = true;
            mArgs.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
            if (OnHttpDownloadHandler != null) {
                OnHttpDownloadHandler (mArgs);
            }
        }

    }
    
}
