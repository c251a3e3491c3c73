/*
 * Tracks one NSUrlConnection transfer for a TaskInfo and reports its state through the TaskUpdate
 * callback. ReceivedResponse records the HTTP status and starts a fresh buffer, and for downloads
 * it can fill in FileSize from Content-Length. ReceivedData appends to that buffer and reports
 * progress at most about once a second. FinishedLoading either saves the buffer to FilePath for a
 * download or records an upload, then marks the task Completed, while FailedWithError marks it
 * Failed. Every status change passes through DbFailed, which leaves a cancelled task's status
 * untouched, and then DbEnd, which invokes the callback.
 */
using System;
using System.IO;
using Foundation;
using SeldeVia;

namespace GarroVik
{
	public class TBUrlConnectionDelegate : NSUrlConnectionDataDelegate
	{
		bool _gatherData;
		public bool GatherData
		{
			get
			{
				return _gatherData;
			}
			set
			{
				_gatherData = value;
			}
		}

		private TaskInfo _task;
		private TaskActionDelegate _taskUpdate;

		public event TaskActionDelegate TaskUpdate
		{
			add
			{
				if (_taskUpdate != null)
				{
					_taskUpdate += value;
				}
				else
				{
					_taskUpdate = value;
				}
			}
			remove
			{
				_taskUpdate -= value;
			}
		}

		private DateTime _reqStartTime;

		/// <summary>
		/// Seconds since _reqStartTime at the last progress report; ReceivedData reports again only
		/// once at least one more second has passed.
		/// </summary>
		private double _progressTime;

		private NSMutableData _recvData;
		public NSMutableData RecvData
		{
			get
			{
				return _recvData;
			}
		}

		private nint _statusCode;
		public nint StatusCode { get { return _statusCode; } }

		private NSHttpUrlResponse _response;
		public NSHttpUrlResponse Response
		{
			get
			{
				return _response;
			}
		}

		public TBUrlConnectionDelegate()
		{
			_reqStartTime = DateTime.Now;
			_statusCode = 0;
		}


		public TBUrlConnectionDelegate(TaskInfo task)
		{
			_reqStartTime = DateTime.Now;
			_statusCode = 0;

			this._task = task;
		}

		/// <summary>
		/// Chains to the parameterless constructor for start time and zero status; the other two
		/// constructors leave GatherData false, while this one defaults it to true.
		/// </summary>
		public TBUrlConnectionDelegate(TaskInfo task, TaskActionDelegate taskUpdate = null, bool gatherData = true): this()
		{
			this._task = task;
			this.GatherData = gatherData;

			if (taskUpdate != null)
			{
				this._taskUpdate = taskUpdate;
			}
		}

		public override void SentBodyData(NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite)
		{
			try {
				// bytesWritten is only this callback's chunk; the running totals are not stored.
				_task.BytesWritten = (int)bytesWritten;
				DbEnd ();
			} catch (Exception e) {
				Log.Warning (e, "SentBodyData");
			}
		}

		public override void ReceivedData(NSUrlConnection connection, NSData data)
		{
			try {
				// Bodies of other statuses are dropped, so error pages never reach the buffer or
				// the saved file; the buffer exists here because only ReceivedResponse sets a
				// status.
				if (_statusCode == 200 || _statusCode == 206) {
					if (data != null) {
						_recvData.AppendData (data);
					}
					if (_task.IsDownload) {
						_task.ProgressSize = (long)_recvData.Length;
						double costSeconds = DateTimeHelper.GetCostSeconds (_reqStartTime);
						if (costSeconds - _progressTime >= 1) {
							_progressTime = costSeconds;
							// Example: 5,000,000 of 20,000,000 bytes gives 25; with FileSize 0 it
							// stays 0. Speed is the average since the request started, so
							// 5,000,000 bytes after 2.5 s gives 2,000,000 per second.
							int progressValue = _task.FileSize > 0 ? (int)((long)_recvData.Length * 100L / _task.FileSize) : 0;
							double speed = (double)_recvData.Length / costSeconds;
							_task.ProgressValue = progressValue;
							_task.Speed = FileHelper.FormatFileSizeForSpeed ((long)speed) + "/s";
							// A cancelled task still gets its progress fields updated but triggers
							// no callback.
							if (_task.Status != TaskStatusEnum.Cancel) {
								DbEnd ();
							}
						}
					}
				}
			} catch (Exception e) {
				Log.Warning (e, "ReceivedData");
			}
		}

		public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
		{
			try {
				NSHttpUrlResponse  httpRes = response as NSHttpUrlResponse;
				_response = httpRes;
				_statusCode = httpRes.StatusCode;
				// A new buffer per response discards anything gathered from an earlier response on
				// the same connection.
				_recvData = new NSMutableData ();

				if (_task.IsDownload) {
					if (_statusCode == 200 || _statusCode == 206) {
						// Only fills an unknown size; an unparsable Content-Length leaves
						// TryParse's result of 0.
						if (_task.FileSize == 0) {
							NSDictionary dict = httpRes.AllHeaderFields;
							if (dict.ContainsKey (new NSString ("Content-Length"))) {
								long fileSize;
								long.TryParse (dict.ValueForKey (new NSString ("Content-Length")).ToString (), out fileSize);
								_task.FileSize = fileSize;
							}
						}
					}
				}

			} catch (Exception e) {
				Log.Warning (e, "ReceivedResponse");
			}
		}

		public override void FailedWithError(NSUrlConnection connection, NSError error)
		{
			try {
				Log.Debug ("FailedWithError", error.LocalizedDescription, _task.Url, _task.IsDownload, _task.FileName, _task.Device != null ? _task.Device.Name : "");
				DbFailed (TaskStatusEnum.Failed);
			} catch (Exception e) {
				Log.Warning (e, "FailedWithError");
			}
		}

		public override void FinishedLoading(NSUrlConnection connection)
		{
			try {
				// 404, and any download status other than 200 or 206, is treated as failure here.
				if (_statusCode == 404 || (_task.IsDownload && _statusCode != 200 && _statusCode != 206))
				{
					// Downloads fail here before touching the file, so a bad status never
					// overwrites an existing file.
					DbFailed (TaskStatusEnum.Failed);
					return;
				}
				if (_task.IsDownload) {
					// create file here
					try {
						// Any existing file is removed first, so the save replaces it. A failed
						// write marks the task Failed.
						Folder.CreateFolder (Path.GetDirectoryName (_task.FilePath));
						_task.FilePath.DeleteFile ();
						NSError err;
						if (!_recvData.Save (_task.FilePath, false, out err)) {
							DbFailed (TaskStatusEnum.Failed);
							return;
						}
					} catch (Exception e) {
						Log.Warning (e, "FinishedLoading");
						DbFailed (TaskStatusEnum.Failed);
						return;
					}

					// download finished
					if (GatherData) {
						// Runs only after the file was saved and only when GatherData is true.
						AirDataCollector.Instance.AddTask (AirSocket.Shares.ResponseCloudDownload, new object[] { _task.CloudKey, 2, _task.CloudID });
					}
				} else {
					// upload success
					_task.ExpireTime = DateTime.Now.AddDays (7);
					AirSocket.Shares.SaveGarroVikTeamMsg (_task);
				}
				// Completion forces full progress whatever the last throttled report showed.
				_task.ProgressSize = _task.FileSize;
				_task.ProgressValue = 100;
				DbFailed (TaskStatusEnum.Completed);
			} catch (Exception e) {
				Log.Warning (e, "FinishedLoading");
			}
		}

		/// <summary>
		/// Also used for Completed, not just failures.
		/// </summary>
		private void DbFailed (TaskStatusEnum s)
		{
			if (_task.Status != TaskStatusEnum.Cancel) {
				// Cancel is never overwritten, though the callback still fires.
				_task.Status = s;// Force change status for async
			}
			DbEnd ();
		}

		private void DbEnd ()
		{
			// With no handler attached, status changes are made silently.
			if (_taskUpdate != null) {
				_taskUpdate (_task, EventArgs.Empty);
			}
		}
	}
}
