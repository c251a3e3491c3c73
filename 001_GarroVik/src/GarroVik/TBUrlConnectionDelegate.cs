/*
 * Tracks one TaskInfo through an NSUrlConnection upload or download and reports its progress and
 * result. ReceivedResponse records the HTTP status and starts a fresh body buffer, and for
 * downloads it can fill FileSize from Content-Length. ReceivedData buffers body bytes only for 200
 * or 206 and reports download progress at most once a second. FinishedLoading then fails the task
 * or completes it: a download's buffer is saved to FilePath, while an upload's task is handed to
 * AirSocket. Status changes go through onTaskUpdate(status), which never overwrites Cancel and
 * then raises TaskUpdate, and every connection callback catches and logs its own exceptions.
 */
using System;

using System.IO;

using Foundation;

using SeldeVia;

namespace GarroVik
{
	public class TBUrlConnectionDelegate : NSUrlConnectionDataDelegate
	{
        /// <summary>
        /// The task every callback writes to; it is also passed as the sender of TaskUpdate.
        /// </summary>
        TaskInfo _task;
        /// <summary>
        /// Set when the delegate is constructed, so speed and the one-second throttle are measured
        /// from construction, not from the first byte.
        /// </summary>
        DateTime _startTime = DateTime.Now;
        /// <summary>
        /// Stays 0 until ReceivedResponse runs; at 0, ReceivedData ignores bodies and
        /// FinishedLoading fails a download, because 0 is neither 200 nor 206.
        /// </summary>
        nint _statusCode = 0;
        /// <summary>
        /// Elapsed seconds at the last progress report, used to limit reports to one per second.
        /// </summary>
        double _dblSeconds;
		/// <summary>
		/// Whole response body; recreated on each ReceivedResponse, so bytes from an earlier
		/// response are dropped.
		/// </summary>
		NSMutableData _recvData;
        NSHttpUrlResponse _response;

        /// <summary>
        /// When true, a finished download is also reported to AirDataCollector.
        /// </summary>
        public bool GatherData{ get; set; }

        public event TaskActionDelegate TaskUpdate;

		public NSMutableData RecvData{
			get{ return _recvData; }
		}

		public nint StatusCode{ get{ return _statusCode; } }
        public NSHttpUrlResponse Response { get { return _response; } }

		public TBUrlConnectionDelegate ()
		{
		}

		public TBUrlConnectionDelegate(TaskInfo task)
		{
			this._task = task;
		}

        /// <summary>
        /// A null taskUpdate leaves the event with no handler; gatherData defaults to true here,
        /// while the other constructors leave it false.
        /// </summary>
        public TBUrlConnectionDelegate(TaskInfo task, TaskActionDelegate taskUpdate = null, bool gatherData = true) : this()
        {
            this._task = task;
            GatherData = gatherData;
            if (taskUpdate != null)
            {
                TaskUpdate = taskUpdate;
            }
        }

		/// <summary>
		/// 发送数据后回调
		/// </summary>
		/// <param name="bytesWritten">Bytes written.</param>
		/// <param name="totalBytesWritten">Total bytes written.</param>
		/// <param name="totalBytesExpectedToWrite">Total bytes expected to write.</param>
		public override void SentBodyData (NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite)
		{
			try
			{
				// Stores only the size of the latest chunk, not totalBytesWritten.
				_task.BytesWritten = (int)bytesWritten;
				onTaskUpdate ();
			}catch(Exception e){ Log.Warning (e, "TBUrlConnectionDelegate.SentBodyData"); }
		}

		/// <summary>
		/// 当接收到服务器返回的实体数据时调用  __data就是返回的数据
		/// /// Receiveds the data.
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="data">Data.</param>
		public override void ReceivedData (NSUrlConnection connection, NSData data)
		{
            try
            {
			    // Only 200 or 206 bodies are buffered, so an error page never reaches the saved
			    // file or the progress.
			    if (_statusCode == 200 || _statusCode == 206)
			    {
				    if (data != null)
				    {
					    _recvData.AppendData(data);
				    }

                    if (_task.IsDownload)
                    {
                        _task.ProgressSize = (long)_recvData.Length;
                        var ds = DateTimeHelper.GetCostSeconds(_startTime);
                        // Throttle: at ds = 2.4 with _dblSeconds = 1.3 the gap is 1.1, so it
                        // reports and stores 2.4; at ds = 3.0 the gap is 0.6, so it skips.
                        if (ds - _dblSeconds >= 1)
                        {
                            _dblSeconds = ds;
                            // Multiplying by 100 before dividing keeps integer precision:
                            // 5,242,880 of 20,971,520 bytes gives 25.
                            var progress = (int)((long)_recvData.Length * 100 / _task.FileSize);
                            // Average since construction, not the current rate: 5,242,880 bytes
                            // over 4 seconds is 1,310,720 bytes per second, then formatted with
                            // "/s".
                            var speedRaw = (double)_recvData.Length / ds;
                            _task.ProgressValue = progress;
                            _task.Speed = FileHelper.FormatFileSizeForSpeed((long) speedRaw) + "/s";
                            // A cancelled task still gets its fields updated but raises no
                            // progress event.
                            if (_task.Status != TaskStatusEnum.Cancel)
                            {
                                onTaskUpdate();
                            }
                        }
                    }
                }
            }catch(Exception e){
                Log.Warning(e, "TBUrlConnectionDelegate.ReceivedData");
            }
				
		}

		/// <summary>
		/// 当接受到服务器的响应（连通了服务器）时会调用
		/// Receiveds the response.
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="response">Response.</param>
		public override void ReceivedResponse (NSUrlConnection connection, NSUrlResponse response)
		{
            try
            {
                var httpResponse = response as NSHttpUrlResponse;
                _response = httpResponse;
                // Kept for ReceivedData and FinishedLoading, which decide from it whether to
                // buffer the body and whether the task failed.
                _statusCode = httpResponse.StatusCode;
                _recvData = new NSMutableData();

                if (_task.IsDownload)
                {
                    //Content-Length: 1024 Bytes, 1KB
                    //Content-Length: 1048576 Bytes, 1MB
                    //Content-Length: 362064116 Bytes, 345.316 MB
                    if (_statusCode == 200 || _statusCode == 206)
                    {
                        // A FileSize set beforehand is kept. Content-Length fills it only when it
                        // is zero, and if the header does not parse, TryParse yields 0 and
                        // FileSize stays 0.
                        if (_task.FileSize == 0)
                        {
                            var dict = httpResponse.AllHeaderFields;
                            if (dict.ContainsKey(new NSString("Content-Length")))
                            {
                                long.TryParse(dict.ValueForKey(new NSString("Content-Length")).ToString(), out long length);
                                
                                _task.FileSize = length;
                            }
                        }
                    }
                }
            }catch(Exception e) { Log.Warning(e, "TBUrlConnectionDelegate.ReceivedResponse"); }
            
		}

		/// <summary>
		/// 请求失败时调用  Error代表了错误信息
		/// </summary>
		/// <param name="connection">Connection.</param>
		/// <param name="error">Error.</param>
		public override void FailedWithError (NSUrlConnection connection, NSError error)
		{
            try
            {
                Log.Debug("TaskManager.TBUrlConnectionDelegate.FailedWithError -> {0}, url: {1}, isdownload: {2}, filename:{3} device:{4}", error.LocalizedDescription, _task.Url, _task.IsDownload, _task.FileName, _task.Device != null ? _task.Device.Name: "");

                // Marks the task Failed unless it was cancelled, then raises TaskUpdate.
                onTaskUpdate(TaskStatusEnum.Failed);
            } catch (Exception e) { Log.Warning(e, "TBUrlConnectionDelegate.FailedWithError"); }
		}

		/// <summary>
		/// 服务器返回所有数据后调用
		/// </summary>
		/// <param name="connection">Connection.</param>
		public override void FinishedLoading (NSUrlConnection connection)
		{
            try
            {
                /// *** THIS IS AN Error CASE ***
                // HTTP/1.1 404 Not Found
                // Cache-Control: max-age=1
                // Content-Type: text/html
                // Last-Modified: Wed, 25 Sep 2013 06:40:29 GMT
                // Accept-Ranges: bytes
                // ETag: "4242204835"
                // Expires: Wed, 25 Sep 2013 06:40:30 GMT
                // Date: Wed, 25 Sep 2013 06:40:29 GMT
                // Connection: keep-alive
                // Content-Length: 275
                if (_statusCode >= 400 || (_task.IsDownload && _statusCode != 200 && _statusCode != 206))
                {
                    // Reached when the status is 400 or more, or for a download any code but 200
                    // or 206, such as 0 or 304; an upload with a 3xx code goes on to completion.
                    onTaskUpdate(TaskStatusEnum.Failed);
                    return;
                }

                if (_task.IsDownload)
                {
                    try
                    {
                        // Makes sure the directory exists and removes any old file before the
                        // buffer is written; false asks Save for a non-atomic write.
                        Folder.CreateFolder(Path.GetDirectoryName(_task.FilePath));
                        LocalizationExtensions.DeleteFile(_task.FilePath);
                        NSError error;
                        if (!_recvData.Save(_task.FilePath, false, out error))
                        {
                            Log.Debug("TBUrlConnectionDelegate.FinishedLoading.Save -> {0}", error != null ? error.LocalizedDescription : "");
                            onTaskUpdate(TaskStatusEnum.Failed);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e, "TBUrlConnectionDelegate.FinishedLoading.Save");
                        onTaskUpdate(TaskStatusEnum.Failed);
                        return;
                    }

                    //log for download
                    if (GatherData)
                    {
                        // Passes the cloud key, the constant 2 and the cloud ID to the collector.
                        AirDataCollector.Instance.AddTask(AirSocket.Shares.ResponseCloudDownload, _task.CloudKey, 2, _task.CloudID);
                    }
                }
                else
                {
					/// 保存零时账户下的cloud消息,会话消息类型为2，
					/// 保存paste消息
					/// 保存收藏夹信息
					/// (1) 永久账户保存在主session文件的sessionKey_1中
					/// (2) 临时账户在本次运行结束后消失
                    _task.ExpireTime = DateTime.Now.AddDays(7);

                    // The upload is stamped to expire 7 days from now just before AirSocket saves
                    // it.
                    AirSocket.Shares.SaveGarroVikTeamMsg (_task);
                }

                // On completion, progress is set to the full size and 100 percent, whatever byte
                // count was last reported.
                _task.ProgressSize = _task.FileSize;
                _task.ProgressValue = 100;
                onTaskUpdate(TaskStatusEnum.Completed);
            } catch (Exception e) { Log.Warning(e, "TBUrlConnectionDelegate.FinishedLoading"); }
		}

        /// <summary>
        /// Cancel is sticky: a later Failed or Completed never replaces it, but TaskUpdate is still
        /// raised.
        /// </summary>
        void onTaskUpdate(TaskStatusEnum status)
        {
            if (_task.Status != TaskStatusEnum.Cancel)
            {
                _task.Status = status;
            }
            onTaskUpdate();
        }

		/// <summary>
		/// Raises TaskUpdate with the task as sender and does nothing when no handler is attached.
		/// </summary>
		void onTaskUpdate()
		{
			if (TaskUpdate != null)
			{
                TaskUpdate(_task,EventArgs.Empty);
			}
		}
	}
}
