/*
 * Carries the state of one HTTP download to event handlers: the received bytes and their count, a
 * status, an error message and an HTTP status code. Several other values can be set but never read
 * back. The constructor gives every property a neutral starting value, so a fresh instance holds
 * no null strings and no null data buffer.
 */
using System;
using Foundation ;
using ObjCRuntime ;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Some properties are write-only. Only receivedData, receivedLength, DownloadStatus, ErrorMsg and StatusCode can be read back.
    /// </summary>
    public class NSHttpDownloadEventArgs : EventArgs
    {
        #region private fields

        private uint _bytesWritten;
        private Boolean _cancel;
        
        private NSHttpDownloadStatus _downloadStatus;
        private String _errorMsg;
        private String _filepath;
        private Int32 _statusCode;
        private UInt64 _totalBytesLength;
        private String _urlString;
        #endregion
        /// <summary>
        /// Write-only: the value lands in _bytesWritten, and no getter exposes it. Callers can
        /// supply it, but nothing outside this class can read it back. Cancel, Filepath,
        /// totalBytesLength and urlString behave the same way.
        /// </summary>
        public uint bytesWritten
        {
            set
            {
                _bytesWritten = value;
            }
        }
        public Boolean Cancel
        {
            set
            {
                _cancel = value;
            }
        }
        public NSHttpDownloadStatus DownloadStatus
        {
            get
            {
                return _downloadStatus;
            }
            set
            {
                _downloadStatus = value;
            }
        }
        public String ErrorMsg
        {
            get
            {
                return _errorMsg;
            }
            set
            {
                _errorMsg = value;
            }
        }

        public String Filepath
        {
            set
            {
                _filepath = value;
            }
        }

        public Int32 StatusCode
        {
            get
            {
                return _statusCode;
            }
            set
            {
                _statusCode = value;
            }
        }
        public UInt64 totalBytesLength
        {
            set
            {
                _totalBytesLength = value;
            }
        }
        public String urlString
        {
            set
            {
                _urlString = value;
            }
        }
        /// <summary>
        /// Returns the buffer object held in the field itself, so bytes appended through it are
        /// seen by everyone holding this args object.
        /// </summary>
        public NSMutableData receivedData
        {
            get {
                return _receivedData;
            }
            set {
                _receivedData = value;
            }
        }
        


        private NSMutableData _receivedData;
        private UInt64 _receivedLength;
        /// <summary>
        /// Stored independently of receivedData; nothing here keeps it in step with the buffer's
        /// length.
        /// </summary>
        public UInt64 receivedLength{
            get{
                return _receivedLength;
            }
            set{
                _receivedLength = value;
            }
        }

        /// <summary>
        /// StatusCode starts at -1, so no HTTP status has been recorded yet, and DownloadStatus
        /// starts at kUnknow. The counts start at zero and the strings empty. receivedData starts
        /// as an empty NSMutableData, so data can be appended without first creating a buffer.
        /// </summary>
        public NSHttpDownloadEventArgs() {

            this.receivedData = new NSMutableData();
            this.bytesWritten = 0;
            this.Cancel = false;
            this.ErrorMsg = string.Empty;
            this.Filepath = string.Empty;
            this.StatusCode = -1;
            this.DownloadStatus = NSHttpDownloadStatus.kUnknow ;
            this.totalBytesLength = 0;
            this.receivedLength = 0;
            this.urlString = string.Empty;
        }
    }
}
