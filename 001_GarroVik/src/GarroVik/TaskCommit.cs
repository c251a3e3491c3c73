/*
 * Queues finished transfer tasks and posts one statistics record per task to a server on a
 * background thread. Add enqueues a task that is not already waiting and calls Start, which
 * registers Commit with ThreadManager under a fixed key unless a thread with that key is alive.
 * Commit dequeues under _locker, builds a JSON record whose fields differ for downloads and
 * uploads, encrypts it, and posts it up to three times. A successful reply marks the task
 * committed in AirFileTransferDB. Stop and Disopse set a flag that ends the loop before its next
 * task, and Disopse also empties the queue and drops the singleton.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using SeldeVia;
using quameVik.Android;
// DevicesTypeEnum is the device type enum under an older name; Web is AirDeviceType.Web.
using DevicesTypeEnum = GarroVik.AirDeviceType;

namespace GarroVik
{
	public class TaskCommit
    {
		/// <summary>
		/// Singleton, created lazily by Shares under _locker.
		/// </summary>
		static TaskCommit _instance = null;
		/// <summary>
		/// Shared by Add and the commit thread; enqueue and dequeue both happen under _locker, and
		/// Disopse sets it to null.
		/// </summary>
		Queue<TaskInfo> _queue;
		static AirSocket _socket = null;
		/// <summary>
		/// Checked at the top of each pass of Commit and cleared again by Start.
		/// </summary>
		bool _cancelCommit;

		/// <summary>
		/// Key under which ThreadManager tracks the commit thread; Start uses it to avoid running a
		/// second loop.
		/// </summary>
		const string _cntThreadKey = "TaskCommint.Start.Commit";
		public static TaskCommit Shares
        {
            get
            {
				lock (_locker) {
					if (_instance == null)
					{
						_instance = new TaskCommit();
					}
				}
                return _instance;
            }
        }

		private TaskCommit()
        {
            _socket = AirSocket.Shares;
			_queue = new Queue<TaskInfo>();
        }

        public void Add(TaskInfo item)
        {
            try
            {
                lock (_locker)
                {
                    // A task already waiting is skipped, and Start is not called for it again.
                    if (!_queue.Contains(item))
                    {
                        _queue.Enqueue(item);
                        // Runs while _locker is held, so the check and the thread start happen
                        // inside the lock.
                        Start();
                    }
                }
            }
			catch (Exception e) { Log.Warning(e, "TaskManager.TaskCommit.Add"); }
        }

        /// <summary>
        /// Each item goes through Add, so duplicates are filtered and Start is tried once per item.
        /// </summary>
        public void AddRange(List<TaskInfo> items)
        {
			foreach (var item in items) {
				Add (item);
			}
        }

        void Start()
        {
			// A running loop reads the same queue object, so it will pick up the new item.
			if (ThreadManager.Shares.IsAlive(_cntThreadKey)) {
				return;
			}
			_cancelCommit = false;
			ThreadManager.Shares.Add (_cntThreadKey, false, Commit);
        }

		static object _locker = new object();
		public void Disopse()
		{
            // Set before taking the lock, so a running loop stops at its next check.
            _cancelCommit = true;

            lock (_locker)
            {
                if (_queue != null)
                {
                    _queue.Clear();
                    _queue = null;
                }
            }

			// The next Shares access builds a fresh instance with a new queue.
			_instance = null;
        }

		public void Stop()
        {
            _cancelCommit = true;
        }

        void Commit()
        {
				// Read once per loop run; with an invalid socket they fall back to "0" and "cn".
				var accountId = _socket.Invalid() ? "0" : _socket.User.AccountId;
				var country = _socket.Invalid() ? "cn" : _socket.User.Country;

				// Local reference: once Disopse clears and nulls _queue, this object has Count 0,
				// which ends the loop.
				var queue = _queue;
				while( queue != null && queue.Count > 0){
                    if (_cancelCommit)
                    {
                        break;
                    }

					try {
						TaskInfo task;
						lock (_locker) {
							// Checked again under the lock, because the Count in the while
							// condition was read outside it.
							if (queue.Count == 0) {
								break;
							}
							task = queue.Dequeue();
						}
                        //上次下载未完成，不需要数据收集
                        if (task.Status == TaskStatusEnum.Queue && task.IsDownload) {
                            // The task is already dequeued, so it is dropped here and not added
                            // back.
                            continue;
                        }
						Log.Information ("TaskCommit.Commit->{0}", task.ToString ());
						// Milliseconds from creation to completion: 12:00:00.000 to 12:00:03.500
						// gives 3500.
						long timeCost = DateTimeHelper.ToUnixMilliseconds(task.CompletedTime) - DateTimeHelper.ToUnixMilliseconds(task.CreateTime);

						// A status with no case below, such as Failed, is posted as 0.
						int status = 0;
						switch (task.Status) {
						case TaskStatusEnum.Completed:
							status = 1;
							break;
						case TaskStatusEnum.Cancel:
							status = 2;
							break;
						case TaskStatusEnum.LengthLimit:
							status = 4;
							break;
						case TaskStatusEnum.SocketFailed:
							status = 5;
							break;
						}
                        //cloud发送端传输中断
                        if (task.IsCloud && !task.IsDownload&&string.IsNullOrEmpty(task.CloudToken)) {
                            // Overrides the mapped status for a cloud upload that has no
                            // CloudToken.
                            status = 3;
                        }


                        var cloudKey = task.IsCloud ? task.CloudKey : string.Empty;
                        var url = string.Empty;
						// With no device, to_type is "0" and to is empty.
						var to_type = task.Device == null ? "0" : ((int)task.Device.DeviceType).ToString ();
						var to = task.Device == null ? "" : task.Device.DeviceID;
						var postData = new JObject ()
						{
							{"account_id", JToken.FromObject(accountId)},
							{"key", JToken.FromObject(cloudKey)},
							{"filename", JToken.FromObject(task.FileName)},
							{"filetype", JToken.FromObject(System.IO.Path.GetExtension(task.FileName).ToLower().TrimStart('.'))}
						};
                        if (task.IsDownload)
                        {
							// For a download, the account is the receiver with the Web type and
							// the device is the sender; an upload swaps them and adds block, error
							// and path fields.
							postData.Add("to", JToken.FromObject(accountId));
							postData.Add("to_type", JToken.FromObject(((int)DevicesTypeEnum.Web).ToString ()));//downloaded is from phone
							postData.Add("from", JToken.FromObject(to));
							postData.Add("from_type", JToken.FromObject(to_type));//设备类型，0:默认,1:Android手机，2:Android Pad,3:没有设备
							postData.Add("downloaded_size", JToken.FromObject(task.CompletedSize));//下载的字节大小
							postData.Add("download_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(task.CreateTime)));
                            url = AirSetting.UrlDownloadStat;
                        }
                        else
                        {
							postData.Add("to", JToken.FromObject(to));
							postData.Add("to_type", JToken.FromObject(to_type));
							postData.Add("from", JToken.FromObject(accountId));
							postData.Add("from_type", JToken.FromObject(((int)DevicesTypeEnum.Web).ToString ()));
							postData.Add("uploaded_size",JToken.FromObject(task.CompletedSize));
							postData.Add("upload_time", JToken.FromObject(DateTimeHelper.ToUnixSeconds(task.CreateTime)));
							postData.Add("is_block", JToken.FromObject( task.IsBlock ? "1" : "0"));//设备不允许传输
							postData.Add("error_info", JToken.FromObject(task.Error));
							postData.Add("path", System.IO.Path.GetDirectoryName(task.FilePath));
							url = AirSetting.UrlUploadStat;
                        }

						postData.Add("filesize", JToken.FromObject(task.FileSize));
						postData.Add("uptoken", JToken.FromObject(task.CloudToken));
						postData.Add("status", JToken.FromObject(status));
						postData.Add("cost_time", JToken.FromObject(timeCost));//传输花费时间
						postData.Add("cloud_type", JToken.FromObject(task.CloudType));
						postData.Add("conn_time", JToken.FromObject(task.AuthCostTime));//建立连接时间
						postData.Add("app_ver",JToken.FromObject(Common.GetSoftVersion ()));
						postData.Add("transfer_type", JToken.FromObject((int)task.TransferFrom));
						postData.Add("country", JToken.FromObject(country));

						// The compact JSON is encrypted as a single string.
						var postValue = AirHelper.GetEncryptString(postData.ToString (Newtonsoft.Json.Formatting.None));
						for (int i = 0; i < 3; i++) {
							var er = WebHelper.Share.PostDataForTextHtml (url, postValue, 20);
                            if (er.NoError)
                            {
                                //2次提交的结果 实际都已经提交成功了，我们本地认为成功提交后则移除
                                if (!JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(er.ToString())))
                                {
                                    // A transport success with a reply that is not a success is
                                    // retried. After three failed tries the task is not marked,
                                    // and since it has left the queue it is not posted again by
                                    // this loop.
                                    continue;
                                }
                                // The only place the task is recorded as committed.
                                AirFileTransferDB.Shares.UpdateFileTransferCommit(task.Identify);
                                break;
                            }
                            else
                            {
								Log.Information ("TaskCommit.Commit -> Code={0},Message={1}", er.ReturnCode,er.Message);
							}
						}
                    }
                    catch (Exception e)
                    {
                        // An exception abandons only the current task, and the loop moves on to
                        // the next one.
                        Log.Warning(e, "TaskManager.TaskCommit.Commit.ex");
                    }
                }
        }
	}
}
