/*
 * Schedules device, notification, blacklist and file-transfer work for AirSocket, mostly by
 * handing named delegates to ThreadManager.Shares.Add. The Queue methods are thin wrappers: the
 * queued delegate calls a worker method and then, where one is given, the caller's callback from
 * inside that same job. Device status checks count outstanding jobs with Interlocked and raise
 * CheckAllDeviceStatus when the count reaches zero. File-transfer methods read records from
 * AirFileTransferDB, drive TransferManager, and report transfers to the server as encrypted JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.IO.Compression;
using System.Xml;
using System.Web;
using System.Threading.Tasks;

using Foundation;
using AppKit;
using CoreGraphics;

using SeldeVia;
using Newtonsoft.Json.Linq;
using Serilog;
using quameVik.Android;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        /// <summary>
		/// 初始化所有连接的设备
		/// </summary>
		void InitConnectedDevices()
        {
            // UpdateArrayDevice supplies the device list; the copy is used only for the
            // first-match lookup below.
            var deviceList = UpdateArrayDevice();
            var arrayClone = deviceList.ToList();
            var currAccountID = user?.AccountId;
            // Find returns the first copy entry whose DeviceID.Compare against this one is true,
            // and the reference check lets only that first entry through, so a later entry with a
            // matching ID is skipped; only Android devices pass the type test.
            deviceList.ForEach((aitem) =>
            {
                //不是 IOS 设备
                if ((arrayClone.Find((aa) => aa.DeviceID.Compare(aitem.DeviceID)) == aitem) && aitem.DeviceType == AirDeviceType.Android)
                {
                    // Each link is handed to ThreadManager as a job whose name ends with the
                    // device ID.
                    ThreadManager.Shares.Add(HiddenStrings.Get(508816) + aitem.DeviceID, () =>
                    {
                        LinkDevice(aitem, true, AirLinkDeviceType.Startup, HiddenStrings.Get(508844), false);
                    });
                }
            });
        }

        /// <summary>
        /// Forwards to Shares.TryLinkDeviceForInterface; its result is discarded.
        /// </summary>
        public void LinkDeviceForInterface(AirDevice dev)
        {
            var aaa = Shares.TryLinkDeviceForInterface(dev);
        }
		public void CheckConnectedDevicesStatus(AirDevice aDevice, System.Action callBack, bool refreshDeviceStatus, bool allowSendDevInfoRequest, bool allowCheckDeviceStatus)
		{
			// A null AllConnectedDevices is treated as empty: no job is queued and the final block
			// raises CheckAllDeviceStatus once.
			var devs = AllConnectedDevices ?? new List<AirDevice>();

			// count starts at the device total and drops by one per device, either in the delegate
			// passed as Add's third argument or at once when the device gets no job; Interlocked
			// is needed because those delegates can run concurrently with this loop.
			int count = devs.Count;
            bool hasThread = false;
            foreach (var dev in devs)
			{
				// A device counts as online when the caller forces a refresh or its
				// IsBattery_Offline flag is clear.
				var isOnline = refreshDeviceStatus || !dev.IsBattery_Offline;
				ThreadStart thread = null;
				string threadName = "";

				// Per-device throttle on the caller's thread: while the last check began 5 seconds
				// ago or less, wait 5 seconds and test again. A device stamped at t=100 and
				// checked at t=103 waits until about t=108; the new stamp is set before any job is
				// queued.
				while (DateTimeHelper.CurrentUnixSeconds - dev.LastCheckStatusTime <= 5) {
					Utility.WaitSeconds (5);
				}
				dev.LastCheckStatusTime = DateTimeHelper.CurrentUnixSeconds;

                if (isOnline)
                {
					// iOS devices only get a device-info request, and only when allowed; Android
					// devices must also be IsAlive and get a relink, optionally preceded by the
					// info request. Any other device, or an offline one, gets no job.
					if ((dev.DeviceType == AirDeviceType.iOS && allowSendDevInfoRequest))
                    {
                        thread = () => Shares.SendDevInfoRequest(dev);
                        threadName = HiddenStrings.Get(508932) + dev.DeviceID;
					}
                    else if (dev.DeviceType == AirDeviceType.Android && dev.IsAlive)
                    {
                        thread = () => {
							if (allowSendDevInfoRequest) {
                                Shares.SendDevInfoRequest(dev);
		                    }
							LinkDevice(dev, true, AirLinkDeviceType.Startup, HiddenStrings.Get(509084), false);
						};
                        threadName = HiddenStrings.Get(509016) + dev.DeviceID;
					}
                }
                if (thread != null)
                {
                    hasThread = true;
                    // The third delegate decrements the shared count, and whichever decrement
                    // reaches zero raises CheckAllDeviceStatus.
                    ThreadManager.Shares.Add(threadName, thread, () =>
                    {
                        if (Interlocked.Decrement(ref count) == 0)
                        {
                            OnCallBack(AirMsgType.CheckAllDeviceStatus, null, null, string.Empty);
                        }
                    });
                }
                else
                {
                    // The hasThread check keeps this path from firing when no job was ever queued,
                    // leaving that case to the final block. Example: devices A (job) and B (none),
                    // count 2: if A's delegate has already run, B takes the count to 0 and fires
                    // here; otherwise A's delegate fires later.
                    if (Interlocked.Decrement(ref count) == 0 && hasThread)
                    {
                        OnCallBack(AirMsgType.CheckAllDeviceStatus, null, null, string.Empty);
                    }
                }
			}
            // Covers the case where no job was queued at all, including an empty list, so the
            // callback is still raised once.
            if (!hasThread)
            {
                OnCallBack(AirMsgType.CheckAllDeviceStatus, null, null, string.Empty);
            }
		}

        /// <summary>
        /// The delegate is invoked directly, so DoCheckDevicesStatus runs synchronously on the
        /// caller's thread.
        /// </summary>
        public void CheckDevicesStatus(AirDevice aDevice, System.Action callBack, bool refreshDeviceStatus, bool allowCheckDeviceStatus)
        {
            ThreadStart thread = () => DoCheckDevicesStatus(callBack, refreshDeviceStatus, allowCheckDeviceStatus);
            thread.Invoke();
        }

        /// <summary>
        /// Sums TipCountOfNotify over MyConnectedDevices, giving 0 for an empty list; the Call, SMS
        /// and FileTransfer counters below work the same way.
        /// </summary>
        public int ConnectedTipCountOfNotify
        {
            get
            {
                var count = 0;
                MyConnectedDevices.ForEach(obj => count += obj.TipCountOfNotify);
                return count;
            }
        }

        public int ConnectedTipCountOfCall
        {
            get {
                var count = 0;
                MyConnectedDevices.ForEach(obj => count += obj.TipCountOfCall);
                return count;
            }
        }

        public int ConnectedTipCountOfSMS
        {
            get
            {
                var count = 0;
                MyConnectedDevices.ForEach(obj => count += obj.TipCountOfSMS);
                return count;
            }
        }

        public int ConnectedTipCountOfFileTransfer
        {
            get
            {
                var count = 0;
                MyConnectedDevices.ForEach(obj => count += obj.TipCountOfFileTransfer);
                return count;
            }
        }

        /// <summary>
        /// Returns the same sum of TipCountOfFileTransfer over MyConnectedDevices as
        /// ConnectedTipCountOfFileTransfer.
        /// </summary>
        public int jnXGFbvav92
        {
            get
            {
                var count = 0;
                MyConnectedDevices.ForEach(obj => count += obj.TipCountOfFileTransfer);
                return count;
            }
        }

        /// <summary>
        /// Returns the same sum of TipCountOfFileTransfer as jnXGFbvav92.
        /// </summary>
        public int bJLaeV6DOUR
        {
            get
            {
                var count = 0;
                MyConnectedDevices.ForEach(obj => count += obj.TipCountOfFileTransfer);
                return count;
            }
        }

        /// <summary>
        /// Sums TipCountOfFileTransfer over MyConnectedFriends rather than devices.
        /// </summary>
        public int FriendsTipCountOfFileTransfer
        {
            get
            {
				var count = 0;
				MyConnectedFriends.ForEach(obj => count += obj.TipCountOfFileTransfer);
				return count;
			}
		}

        /// <summary>
        /// The delegate is invoked directly, so the photo is fetched, saved and passed to callBack
        /// before the method returns; the return value is the fetched data or null.
        /// </summary>
        public NSData LoadPersonPhoto(AirDevice dev, string phoneNumber, string saveFile = null, Action<NSData, string> callBack = null)
        {
            NSData imgData = null;
            ThreadStart thread = () => {
                imgData = GetPersonPhotoData(dev, phoneNumber);
                if (imgData != null)
                {
                    // Saving happens only when a path is given, and before callBack runs.
                    if (!string.IsNullOrEmpty(saveFile))
                    {
                        imgData.Save(saveFile, false, out NSError error);
                    }
                    callBack?.Invoke(imgData, phoneNumber);
                }
            };
            thread.Invoke();
            return imgData;
        }
            
        /// <summary>
        /// 更新通知
        /// </summary>
        /// <param name="dev">Dev.</param>
        public void UpdateNotification(AirDevice dev, List<AirNotify> notifys)
        {
            // Passes null for the two list arguments of UpdateNotificationWithDevice.
            UpdateNotificationWithDevice(dev, notifys, null, null);
        }

		/// <summary>
		/// addItems and delItems are filled by the job queued under dev.DeviceID, not by this
		/// method itself.
		/// </summary>
		public void QueueCompareWithBlacklist(AirDevice dev, List<AirNotify> notifys, List<AirNotify> addItems, List<AirNotify> delItems)
		{
			ThreadManager.Shares.Add(dev.DeviceID, () => {
                CompareWithBlacklist(notifys, addItems, delItems);
			});
		}

        /// <summary>
        /// Comparison throughout is by ApkID. Example: notifys with ApkIDs a, b, c, NormalBlacklist
        /// keyed by c, CurrBlacklist b, d: lstNew is a, b; lstDel is d; addItems gains a, since b
        /// is already blacklisted; delItems gains d.
        /// </summary>
        void CompareWithBlacklist(List<AirNotify> notifys, List<AirNotify> addItems, List<AirNotify> delItems)
        {
            //先过滤相同的
            var normalBlacklist = NormalBlacklist;
            var lstNew = notifys.Where(aa => !normalBlacklist.ContainsKey(aa.ApkID)).ToList();
            // A null CurrBlacklist is treated as empty, so every surviving notification becomes an
            // addition and nothing is deleted.
            var currBlacks = CurrBlacklist ?? new List<AirNotify>();
            var lstDel = currBlacks.Where(aa => !lstNew.Contains(aa, Equality<AirNotify>.CreateComparer(p => p.ApkID))).ToList();

            // The appends run under lck, and delItems is filtered against addItems as it stands
            // then, including entries the caller put there earlier.
            lock (lck)
            {
                addItems.AddRange(lstNew.Where(aa => !currBlacks.Contains(aa, Equality<AirNotify>.CreateComparer(p => p.ApkID))));
                delItems.AddRange(lstDel.Where(aa => !addItems.Contains(aa, Equality<AirNotify>.CreateComparer(p => p.ApkID))));
            }
        }

        /// <summary>
        /// callBack gets this as sender and EventArgs.Empty, so it learns only that the fetch has
        /// finished, not its outcome.
        /// </summary>
        public void QueueGetAppBlacklistFromServer(AirUser user, EventHandler callBack)
        {
            ThreadManager.Shares.Add(HiddenStrings.Get(509176), () =>
            {
                GetAppBlacklistFromServer(user);
                callBack?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// 点击回复通知的消息
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="notify"></param>
        /// <param name="strReplyMsg"></param>
        /// <returns></returns>
        public void QueueClickReply(AirDevice dev, AirNotify notify, string strReplyMsg)
        {
            // ClickReply is not called here directly but inside a named ThreadManager job.
            ThreadManager.Shares.Add(HiddenStrings.Get(509220), () => {
                ClickReply(dev, notify, strReplyMsg);
            });
        }

        /// <summary>
        /// 点击消息按钮
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="notify"></param>
        /// <param name="strAction"></param>
        /// <returns></returns>
        public void QueueClickAction(AirDevice dev, AirNotify notify, string strAction)
        {
            ThreadManager.Shares.Add(HiddenStrings.Get(509260), () => {
                ClickAction(dev, notify, strAction);
            });
        }

        /// <summary>
        /// 添加黑名单
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="apkId"></param>
        public void QueueAddBlackList(AirDevice dev, string apkId, EventHandler<BooleanEventArgs> callBack)
        {
            // callBack receives the device as sender and AddBlackList's success flag in
            // BooleanEventArgs, from inside the queued job.
            ThreadManager.Shares.Add(HiddenStrings.Get(509292), () =>
            {
                var isOk = AddBlackList(dev, apkId);
                callBack?.Invoke(dev, new BooleanEventArgs(isOk));
            });
        }

		/// <summary>
		/// Unlike the apkId overload, this one reports no result.
		/// </summary>
		public void QueueAddBlackList(AirDevice dev, AirNotify notify)
		{
			ThreadManager.Shares.Add(HiddenStrings.Get(509328), () => {
                AddBlackList(dev, notify);
			});
		}

        public void QueueRemoveBlackList(AirDevice dev, AirNotify notify)
		{
			ThreadManager.Shares.Add(HiddenStrings.Get(509368), () => {
                RemoveBlackList(dev, notify);
			});
		}

        public void QueueRemoveBlackList(AirDevice dev, string apkId, EventHandler<BooleanEventArgs> callBack)
        {
            // Same shape as the apkId AddBlackList overload: the RemoveBlackList result goes to
            // callBack in BooleanEventArgs.
            ThreadManager.Shares.Add(HiddenStrings.Get(509404), () =>
            {
                var isOk = RemoveBlackList(dev, apkId);
                callBack?.Invoke(dev, new BooleanEventArgs(isOk));
            });
        }

        /// <summary>
        /// 清除单条通知
        /// </summary>
        /// <returns></returns>
        public void QueueClearSingleNotification(AirDevice dev, AirNotify notify)
        {
            ThreadManager.Shares.Add(HiddenStrings.Get(509444), () => {
                ClearSingleNotification(dev, notify);
            });
        }

        /// <summary>
        /// 打开通知
        /// </summary>
        /// <param name="notify"></param>
        /// <returns></returns>
        public void QueueOpenNotification(AirDevice dev, AirNotify notify)
        {
            ThreadManager.Shares.Add(HiddenStrings.Get(509484), () =>
            {
                OpenNotification(dev, notify);
            });
        }

        /// <summary>
        /// 清除通知
        /// </summary>
        /// <returns></returns>
        public void QueueClearNotification(AirDevice dev)
        {
            ThreadManager.Shares.Add(HiddenStrings.Get(509528), () =>
            {
                // The inner delegate is invoked directly, so ClearNotification runs inside the
                // queued job.
                ThreadStart thread = () => {
                    var arg = dev;
                    string deviceID = dev.DeviceID;
                    arg.DeviceID = deviceID;
                    ClearNotification(arg);
                };
                thread();
            });
        }

		#region file transfer新接口 hsfFileTransfer


		/// <summary>
		/// 获取已发送的历史纪录
		/// </summary>
		/// <returns>The local send history.</returns>
		/// <param name="offset">以前记录的偏移量</param>
		/// <param name="count">取出记录的数量</param>
		public void QueueGetFileTransferHistory(long offset, int count, Action<ExecuteResult> callback)
		{
			// Because the query sits inside callback?.Invoke(...), a null callback skips the
			// history query entirely; count is passed before offset.
			ThreadManager.Shares.Add(HiddenStrings.Get(509564), () =>
            {
				callback?.Invoke(FileTransferHelper.Shared.GetFileTransferHistory(count, offset));
			});
		}

		/// <summary>
		/// 获取传输信息与缩略图
		/// </summary>
		/// <returns>The infos with image.</returns>
		public void QueueGetInfosWithImage(List<AirDevice> devices, List<AirFriend> friends, Action<List<TaskInfo>> callback)
		{
			// As above, with a null callback GetInfosWithImage is never run.
			ThreadManager.Shares.Add(HiddenStrings.Get(509624), () =>
			{
                callback?.Invoke(GetInfosWithImage(devices, friends));
			});
		}

        public void QueueGetInfosFromDevice(string strDeviceId, Action<List<TaskInfo>> callback)
        {
            ThreadManager.Shares.Add(HiddenStrings.Get(509668), () =>
            {
                callback?.Invoke(GetInfosFromDevice(strDeviceId));
            });
        }

		/// <summary>
		/// 发起传入任务
		/// </summary>
		/// <param name="task">Task.</param>
		public void StartFileTransferIn(TaskInfo task, AirFriend account)
		{
            // Runs synchronously; the friend is notified only when the local receive returns a
            // non-blank task ID and the task has a RemoteFriend, and the message goes to
            // task.RemoteFriend.
            task.DeviceTaskId = FileTransferHelper.Shared.FileTransferLocalReceive(task);
            if (!string.IsNullOrWhiteSpace(task.DeviceTaskId))
            {
                if (task.RemoteFriend != null)
                {
                    SendInFileTransferMsg(task, task.RemoteFriend);
                }
            }
        }

		void UploadTaskInfoToServerWithRetry(TaskInfo task)
		{
			ThreadManager.Shares.Add(HiddenStrings.Get(509712), () =>
			{
				try
				{
					// The payload matches UploadTaskInfoToServer; the account ID is written under
					// two keys, and a missing user gives empty strings.
					var dic = new JObject();
                    dic.Add(HiddenStrings.Get(40730), task.Pid.ToString());
					dic.Add(HiddenStrings.Get(41016), user?.AccountId ?? "");  //解决server收不到情况
                    dic.Add(HiddenStrings.Get(42126), user?.AccountId ?? "");
					
					dic.Add(HiddenStrings.Get(68990), task.Device?.DeviceID ?? "");
                    dic.Add(HiddenStrings.Get(69086), user?.NickName ?? "");
                    dic.Add(HiddenStrings.Get(69040), task.IsDownload ? 0 : 1);
                    dic.Add(HiddenStrings.Get(210), task.Body);
                    dic.Add(HiddenStrings.Get(69000), task.CloudKey);
                    dic.Add(HiddenStrings.Get(48240), Common.GetSoftVersion());
					dic.Add(HiddenStrings.Get(41162), 3);
					dic.Add(HiddenStrings.Get(69020), (int) task.Type);
                    // A GarroVikTeam account sends 1, and any other account, or no account, sends 2.
                    dic.Add(HiddenStrings.Get(69058), user?.AccountType == AirAccountType.GarroVikTeam ? 1 : 2);
					 
					// Encrypted once with AirCommon.Get_New_Key and reused for every attempt.
					var s = AirHelper.GetEncryptString(dic.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
					const int maxCount = 5;
					int errorCount = 0;
					// Up to 5 posts: success needs a transport without error and a decrypted reply
					// whose status field matches the expected value. Each failure, the fifth
					// included, is followed by a 1-second SpinWait.SpinUntil whose condition never
					// holds, so a job that never succeeds blocks for about 5 seconds plus request
					// time.
					do
					{
						var result = WebHelper.Share.PostDataForTextHtml(AirSetting.UrlSaveTeamMsg, s);
						if (result.NoError && JsonParser.ParseString(AirHelper.GetDecryptString(result.ToString(), AirCommon.Get_New_Key)).GetString(HiddenStrings.Get(198)).Compare(HiddenStrings.Get(39972)))
						{
							break;
						}
						else
						{
							errorCount++;
							SpinWait.SpinUntil(() => false, 1000);
						}
					}
					while (errorCount < maxCount);
				}
				catch (Exception ex)
				{
					// An exception from building, posting or parsing ends the retries and is only
					// logged.
					Log.Warning(ex, HiddenStrings.Get(508890));
				}
			});


		}
		#endregion

		/// <summary>
		/// The recorded transfers of the devices and friends (AirFileTransferDB), a picture's with its image.
		/// </summary>
		List<TaskInfo> GetInfosWithImage(List<AirDevice> devices, List<AirFriend> friends)
		{
			// Null device or friend lists are skipped; friends are appended after devices, so the
			// result lists device records first.
			var tasks = new List<TaskInfo>();
			var all = new List<AirDevice>();
			if (devices != null)
				all.AddRange(devices);
			if (friends != null)
				all.AddRange(friends);
			foreach (var dev in all)
			{
				// The limit passed is the device's record count from GetFileTransferCount, with an
				// empty string as the first argument.
				foreach (var task in AirFileTransferDB.Shares.GetFileTransfersWithDate(dev, "", AirFileTransferDB.Shares.GetFileTransferCount(dev.DeviceID)))
				{
					// The image is loaded from disk only for picture records whose file still
					// exists; other records keep whatever Image they had.
					if (task.FileType == TaskFileTypeEnum.Picture && System.IO.File.Exists(task.FilePath))
						task.Image = new NSImage(task.FilePath);
					tasks.Add(task);
				}
			}
			return tasks;
		}

		/// <summary>
		/// The recorded transfers of one device, of the user's devices or else by its id.
		/// </summary>
		List<TaskInfo> GetInfosFromDevice(string strDeviceId)
		{
			// Falls back to a new AirDevice with the given ID when UserManager is null or has no
			// such device.
			var dev = UserManager?.GetDevice(strDeviceId) ?? new AirDevice(strDeviceId);
			return GetInfosWithImage(new List<AirDevice> { dev }, null);
		}

		/// <summary>
		/// The same list as GetInfosWithImage.
		/// </summary>
		List<TaskInfo> GetTasksWithImageCode(List<AirDevice> lstDev, List<AirFriend> lstFriend)
		{
			return GetInfosWithImage(lstDev, lstFriend);
		}

		/// <summary>
		/// Tells the friend of an incoming transfer, through the friend push as SendText does; the act name
		/// "fileTransferIn" is built from this method's name (no file gives it).
		/// </summary>
		void SendInFileTransferMsg(TaskInfo task, AirFriend friend)
		{
			JObject data = new JObject
			{
				{ AirModelKey.ToKey("pid"), task.Pid },
				{ AirModelKey.ToKey("act"), "fileTransferIn" },
				{ AirModelKey.ToKey("taskId"), task.DeviceTaskId },
				{ AirModelKey.ToKey("body"), task.Body },
				{ AirModelKey.ToKey("userId"), this.user != null ? this.user.AccountId : "" },
				{ AirModelKey.ToKey("deviceType"), AirHelper.Device_Type },
				{ AirModelKey.ToKey("nickname"), this.user != null ? this.user.NickName : "" },
			};
			// A failed send marks the task Failed, while a successful one leaves its status as it
			// was; a missing user sends an empty ID, nickname and token.
			if (!SendFriendMsg(friend.FriendID, data, AirHelper.InnerSendMsg, AirHelper.FriendExpire, this.user != null ? this.user.JToken : "", ""))
			{
				task.Status = TaskStatusEnum.Failed;
			}
		}

		// Reset, stop and clear of a task's transfer, through TransferManager.
		void SendResetFileTransferFromTask(TaskInfo task)
		{
			TransferManager.Shares.ReSet(task);
		}

		void SendStopFileTransferFromTask(TaskInfo task)
		{
			TransferManager.Shares.Remove(task);
		}

		void SendClearFileTransferFromTask(TaskInfo task)
		{
			TransferManager.Shares.Delete(task);
		}

		/// <summary>
		/// Asks the device to show the received files on its screen; the act name "showScreenFile" is built
		/// from this method's name (no file gives it).
		/// </summary>
		void SendShowScreenFile(AirDevice dev)
		{
			JObject data = new JObject
			{
				{ AirModelKey.ToKey("act"), "showScreenFile" },
				{ AirModelKey.ToKey("deviceType"), AirHelper.Device_Type },
			};
			// Unlike SendInFileTransferMsg, no pid or user fields are sent.
			SendMsg(dev, data, AirHelper.InnerSendMsg, 86400);
		}

		/// <summary>
		/// 设备开始推送
		/// </summary>
		/// <param name="device">Device.</param>
		public void UploadTaskInfoToServer(TaskInfo task)
		{
			// Started with Task.Factory.StartNew instead of ThreadManager: one post, the reply is
			// not read, and exceptions are logged.
			Task.Factory.StartNew(delegate
			{
				try
				{
                    var dic = new JObject();
                    dic.Add(HiddenStrings.Get(40730), task.Pid.ToString());
                    dic.Add(HiddenStrings.Get(41016), user?.AccountId ?? "");  //解决server收不到情况
                    dic.Add(HiddenStrings.Get(42126), user?.AccountId ?? "");
                    dic.Add(HiddenStrings.Get(68990), task.Device?.DeviceID ?? "");
                    dic.Add(HiddenStrings.Get(69086), user?.NickName ?? "");
                    dic.Add(HiddenStrings.Get(69040), task.IsDownload ? 0 : 1);
                    dic.Add(HiddenStrings.Get(210), task.Body);
                    dic.Add(HiddenStrings.Get(69000), task.CloudKey);

                    dic.Add(HiddenStrings.Get(48240), Common.GetSoftVersion());
					dic.Add(HiddenStrings.Get(41162), 3);
					dic.Add(HiddenStrings.Get(69020), (int) task.Type);
                    dic.Add(HiddenStrings.Get(69058), user?.AccountType == AirAccountType.GarroVikTeam ? 1 : 2);
					var result = WebHelper.Share.PostDataForTextHtml(AirSetting.UrlSaveTeamMsg, 
						AirHelper.GetEncryptString(dic.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key));
				}
				catch (Exception ex)
				{
					Log.Warning(ex, HiddenStrings.Get(508968));
                }
			});
		}

        /// <summary>
        /// Two hops: this job calls QueueAppEnterBackground, which queues another job, and the
        /// account ID is read when the first job runs, not at call time.
        /// </summary>
        public void AppEnterBackgound(bool useUrlPushBack = false)
        {
			ThreadManager.Shares.Add(HiddenStrings.Get(509728), () =>
			{
                QueueAppEnterBackground(user?.AccountId ?? "", useUrlPushBack);
			});
        }

        public void QueueAppEnterForeground(Action callBack)
        {
            // callBack runs only after AppEnterForeground returns, within the same job.
            ThreadManager.Shares.Add(HiddenStrings.Get(509776), () =>
            {
                AppEnterForeground();

                callBack?.Invoke();
            });
		}

		public void QueueGetTasksWithImageCode(List<AirDevice> lstDev, List<AirFriend> lstFriend, Action<List<TaskInfo>> callBack = null)
		{
			// Unlike QueueGetInfosWithImage, the tasks are loaded even when callBack is null,
			// since the call is a separate statement.
			ThreadManager.Shares.Add(HiddenStrings.Get(509812), () =>
			{
				var tasks = GetTasksWithImageCode(lstDev,lstFriend);
				callBack?.Invoke(tasks);			
			});
		}

		public void QueueResetFileTransfer(TaskInfo task, Action callback)
		{
            ThreadManager.Shares.Add(HiddenStrings.Get(509856), () =>
            {
				// callback runs after TransferManager.ReSet returns; QueueStopFileTransfer follows
				// the same order with Remove.
				SendResetFileTransferFromTask(task);
				callback?.Invoke();
            });
		}

		public void QueueStopFileTransfer(TaskInfo task, Action callback)
		{
            ThreadManager.Shares.Add(HiddenStrings.Get(509888), () =>
            {
				SendStopFileTransferFromTask(task);
				callback?.Invoke();
            });
		}

		public void QueueClearFileTransfer(TaskInfo task)
		{
            // Deletes through TransferManager and takes no callback.
            ThreadManager.Shares.Add(HiddenStrings.Get(509920), () =>
            {
				SendClearFileTransferFromTask(task);
            });
		}

		public void QueueShowScreenFile(AirDevice dev)
		{
			ThreadManager.Shares.Add(HiddenStrings.Get(509948), () => {
				SendShowScreenFile(dev);
			});
		}

		public void QueueAppEnterBackground(string accountId, bool useUrlPushBack)
		{
            // Exceptions from AppEnterBackground are caught and logged as a warning, so they do
            // not escape the queued job.
            ThreadManager.Shares.Add(HiddenStrings.Get(509972), () => {
                try
                {
                    AppEnterBackground(accountId, useUrlPushBack);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, HiddenStrings.Get(508992));
                }
            });
		}
    }
}
