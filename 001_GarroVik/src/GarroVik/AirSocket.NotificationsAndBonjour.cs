/*
 * Publishes this Mac as a Bonjour service and browses for peers, turning resolved peers into
 * nearby-device found and remove callbacks. A repeating check re-probes each nearby device and
 * re-arms itself while nearby display stays on. The file also sends notification commands to a
 * phone, fetches app icons from the phone or the server, and reads and acknowledges encrypted
 * system messages. It builds local custom and friend-result notifications and hands them to
 * OnCallBack. Publish, browse and timer work is forced onto the main thread, and StopBoujour tears
 * it down.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Foundation;
using AppKit;
using ObjCRuntime;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using SeldeVia;
using Mono.Zeroconf;
using Serilog;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using static GarroVik.NativeMethods;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
		/// <summary>
		/// Runs RemoveBlackList on a ThreadManager worker and passes the boolean result to callBack
		/// with the device as sender, so the callback runs on that worker thread, not the UI
		/// thread.
		/// </summary>
		public void RemoveBlackListThread(AirDevice dev, string apkId, EventHandler<BooleanEventArgs> callBack)
		{
			ThreadStart proc = delegate
			{
				bool flag = RemoveBlackList(dev, apkId);
				if (callBack != null)
				{
					callBack(dev, new BooleanEventArgs(flag));
				}
			};
			ThreadManager.Shares.Start("AirSocket.RemoveBlackList", proc);
		}

		/// <summary>
		/// Gets the icon from one of two sources: from the phone by chat id when both ChatId and
		/// IconMd5 are set, otherwise from the server by ApkID; with neither, nothing is
		/// downloaded.
		/// </summary>
		public void DownloadAppIcon(AirNotify notify, string imgFile, EventHandler callBack)
		{
			string url = string.Empty;
			string result = string.Empty;
			string apkId = string.Empty;
			try
			{
				if (!notify.ChatId.IsEmpty() && !notify.AppInfo.IconMd5.IsEmpty())
				{
					url = string.Format("/sdctl/notification/getreplyicon/?chatid={0}", WebHelper.Share.UrlEncode(notify.ChatId));
					ExecuteResult exResp = GetDataFromPhone(notify.Device, url);
					if (exResp.Code == 1)
					{
						result = exResp.ToString();
						if (!result.IsEmpty())
						{
							JsonObject sysResp = JsonParser.ParseString(result);
							if (sysResp != null && sysResp.GetInt("result") == 1)
							{
								string content = sysResp.GetString("content");
								if (!content.IsEmpty() && content.Length > LAN_CONN_TIMEOUT)
								{
									// The phone returns the icon as base64 text, which is decoded
									// and written to imgFile, overwriting any existing file.
									NSData.FromArray(Convert.FromBase64String(content)).Save(imgFile, true);
								}
							}
						}
					}
					else
					{
						Log.Information("DownloadAppIcon.GetDataFromPhone->{0}", exResp.Message);
					}
				}
				else if (!notify.ApkID.IsEmpty())
				{
					apkId = notify.ApkID;
					// Falls back to an empty country when there is no user; the apk-id-only
					// overload falls back to "zh-cn" instead.
					url = string.Format(AirSetting.UrlAppIcon, apkId, mUser?.Country ?? "");
					result = WebHelper.Share.GetString(url, mSessionToken).ToString();
					JsonObject jresult = JsonParser.ParseString(result);
					if (jresult == null || !jresult.ContainsKey("data"))
					{
						return;
					}
					JsonObject jbuild = JsonParser.ParseString(jresult["data"].ToString());
					if (jbuild == null)
					{
						return;
					}

					string iconUrl = string.Empty;
					if (jbuild.ContainsKey("px68"))
					{
						iconUrl = jbuild["px68"].ToString();
					}

					if (!string.IsNullOrEmpty(iconUrl))
					{
						// A timestamp query value is appended so each request URL differs, e.g.
						// "a.png" becomes "a.png?638..." and "a.png?s=1" becomes
						// "a.png?s=1&638...".
						if (iconUrl.IndexOf("?") >= 0)
						{
							iconUrl = iconUrl + "&" + DateTime.Now.Ticks;
						}
						else
						{
							iconUrl = iconUrl + "?" + DateTime.Now.Ticks;
						}

						WebHelper.Share.DownloadFileForSync(iconUrl, imgFile);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.DownloadAppIcon");
			}
			finally
			{
				// Runs from finally, so the callback fires once on every path, including the early
				// returns and a caught exception, whether or not a file was written.
				if (callBack != null)
				{
					callBack(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Server-only form of the icon download, with the same data/px68 parsing and a callback
		/// that fires on every path.
		/// </summary>
		public void DownloadAppIcon(string apkId, string imgFile, EventHandler callBack)
		{
			try
			{
				if (apkId.IsEmpty())
				{
					return;
				}
				string id = apkId.ToString();
				string url = string.Format(AirSetting.UrlAppIcon, id, mUser?.Country ?? "zh-cn");
				string result = WebHelper.Share.GetString(url, mSessionToken).ToString();
				JsonObject jresult = JsonParser.ParseString(result);
				if (jresult == null || !jresult.ContainsKey("data"))
				{
					return;
				}
				JsonObject jbuild = JsonParser.ParseString(jresult["data"].ToString());
				if (jbuild == null)
				{
					return;
				}

				string iconUrl = string.Empty;
				if (jbuild.ContainsKey("px68"))
				{
					iconUrl = jbuild["px68"].ToString();
				}

				if (!string.IsNullOrEmpty(iconUrl))
				{
					if (iconUrl.IndexOf("?") >= 0)
					{
						iconUrl = iconUrl + "&" + DateTime.Now.Ticks;
					}
					else
					{
						iconUrl = iconUrl + "?" + DateTime.Now.Ticks;
					}

					WebHelper.Share.DownloadFileForSync(iconUrl, imgFile);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSocket.DownloadAppIcon");
			}
			finally
			{
				if (callBack != null)
				{
					callBack(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Sends the clear-all command to the phone; the result is whatever doCommandWithReturn
		/// reports for that path.
		/// </summary>
		public bool ClearAllNotification(AirDevice dev)
		{
			string cmd = "/sdctl/notification/clear/all/";
			return doCommandWithReturn(dev, cmd);
		}

		public bool ClearSingleNotification(AirDevice dev, AirNotify notify)
		{
			// Only SbnKey goes through UrlEncode before it is placed in the query string; the apk
			// id, message id and chat id are inserted as they are.
			string cmd = string.Format("/sdctl/notification/clear/single/?apkid={0}&nid={1}&chatid={2}&sbn_key={3}", notify.ApkID, notify.MsgID, notify.ChatId, WebHelper.Share.UrlEncode(notify.SbnKey));

			return doCommandWithReturn(dev, cmd);

		}

		/// <summary>
		/// Fire-and-forget form: the clear runs on a worker thread and its boolean result is
		/// dropped.
		/// </summary>
		public void ClearSingleNotificationThread(AirDevice dev, AirNotify notify)
		{
			ThreadManager.Shares.Start("AirSocket.ClearSingleNotification", delegate
			{
				ClearSingleNotification(dev, notify);
			});
		}

        public bool OpenNotification(AirDevice dev, AirNotify notify)
        {
            string cmd = string.Format("/sdctl/notification/click/single/?apkid={0}&nid={1}", notify.ApkID, notify.MsgID);

            return doCommandWithReturn(dev, cmd);

        }

        /// <summary>
        /// Fire-and-forget form of OpenNotification; the result of the click command is dropped.
        /// </summary>
        public void OpenNotificationThread(AirDevice dev, AirNotify notify)
        {
            ThreadManager.Shares.Start("AirSocket.OpenNotification", delegate
            {
                OpenNotification(dev, notify);
            });
        }

        /// <summary>
        /// Encrypts the account id and mail as compact JSON into the request URL, decrypts the
        /// reply with the same key, and returns data.sysmsg only when code is 1. Any other code,
        /// missing data, or an exception (a null parse result included) yields null.
        /// </summary>
        public JsonArray GetSystemNotify()
        {
            try
            {
                JObject jObj = new JObject();
                jObj.Add("aid", User.AccountId);
                jObj.Add("amail", User.Account);

                string data = AirHelper.GetEncryptString(jObj.ToString(Formatting.None), AirCommon.Get_New_Key);

                string path = string.Format(AirSetting.UrlSystemNotify, data);
                string r = WebHelper.Share.GetString(path, mSessionToken).ToString();

                JsonObject jresult = JsonParser.ParseString(AirHelper.GetDecryptString(r, AirCommon.Get_New_Key));
                if (jresult.GetInt("code") == 1)
                {
                    JsonObject jbuild = jresult.GetObject("data");
                    if (jbuild != null)
                    {
                        return jbuild.GetArray("sysmsg");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetSystemNotify");
            }
            return null;
        }

        /// <summary>
        /// Reports inMaxMid with status "4" for this account, using the same encrypt-in-URL and
        /// decrypt-reply scheme as GetSystemNotify; returns true only when the reply code is 1 and
        /// false on any failure or exception.
        /// </summary>
        public bool RespSystemNotify(int inMaxMid)
        {
            try
            {
                JObject jObj = new JObject();
                jObj.Add("aid", User.AccountId);
                jObj.Add("mid", inMaxMid);
                jObj.Add("status", "4");

                string data = AirHelper.GetEncryptString(jObj.ToString(Formatting.None), AirCommon.Get_New_Key);

                string path = string.Format(AirSetting.UrlSystemNotifyResp, data);

                string r = WebHelper.Share.GetString(path, mSessionToken).ToString();
                JsonObject jresult = JsonParser.ParseString(AirHelper.GetDecryptString(r, AirCommon.Get_New_Key));
                if (jresult.GetInt("code") == 1)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RespSystemNotify");
            }
            return false;
        }

        /// <summary>
        /// For each device flagged IsNewDevice, shows a local notification naming it and posts a
        /// BindNewDeviceEventArgs on the event bus.
        /// </summary>
        private void addNewDeviceNotify(List<AirDevice> devices)
		{
			foreach (AirDevice dev in devices)
			{
				if (dev.IsNewDevice)
				{
					CreateCustomNotify(dev, string.Format(ResourcesHelper.GetString("Main_NewDevice"), dev.Name));
					EventBus.Shares.Post(new BindNewDeviceEventArgs(dev));
				}
			}
		}

		/// <summary>
		/// ApkID is "fail_" plus the friend's mail and Identifier copies it, so a fail result and a
		/// success result for the same friend never share an identifier.
		/// </summary>
		public AirNotify CreateFriendResultOfFail(AirFriend frd)
		{
			AirNotify notify = new AirNotify
			{
				ApkID = "fail_" + frd.Mail,
				Content = string.Format(ResourcesHelper.GetString("Notify_Friend_Verify_Fail"), frd.NickName)
			};
			notify.Identifier = notify.ApkID;
			notify.Title = ResourcesHelper.GetString("Notify_Friend_Verify_Title");
			notify.Device = frd;
			notify.Date = DateTime.Now;
			notify.AppInfo = new AppInfo { Name = Common.GetApplicationName() };
			notify.NotifyType = AirNotifyType.FriendResult;
			notify.ShowDeviceInfo = false;

			return notify;
		}

		/// <summary>
		/// Passes the action explicitly, so the four-argument overload below is chosen, the one
		/// that sets Action and ShowDeviceInfo.
		/// </summary>
		public void CreateCustomNotify(AirDevice device, string msg, Action action = null)
		{
			CreateCustomNotify(device, msg, true, action);
		}

		public void CreateCustomNotify(AirDevice device, string msg, bool canOverrides, Action action = null)
		{
			AirNotify notify = new AirNotify();
			// Every custom notification uses the same ApkID and therefore the same Identifier;
			// CanbeOverwritten is what differs between calls.
			notify.ApkID = AirHelper.GarroVikSku;
			notify.Content = msg;
			notify.Identifier = notify.ApkID;
			notify.CanbeOverwritten = canOverrides;
			notify.Date = DateTime.Now;
			notify.Title = Common.GetApplicationName();
			notify.AppInfo = new AppInfo { Name = Common.GetApplicationName() };

			if (device != null)
			{
				notify.Device = device;
                // For remote-capable devices the sender is shown by account id, for others by
                // device name.
                notify.From = device.IsRemoteSupport ? device.AccountId : device.Name;
			}

            notify.ShowDeviceInfo = true;

            notify.Action = action;
			notify.NotifyType = AirNotifyType.Custom;

			OnCallBack(AirMsgType.SocketNotify, notify, device);
		}

		/// <summary>
		/// Unlike the fail result, no Content is set here; only the "request_" prefix on ApkID and
		/// Identifier tells the two apart.
		/// </summary>
		public AirNotify CreateFriendResultOfSuccess(AirFriend frd)
		{
			AirNotify notify = new AirNotify
			{
				ApkID = "request_" + frd.Mail
			};
			notify.Identifier = notify.ApkID;
			notify.Title = ResourcesHelper.GetString("Notify_Friend_Verify_Title");
			notify.Device = frd;
			notify.Date = DateTime.Now;
			notify.AppInfo = new AppInfo { Name = Common.GetApplicationName() };
			notify.NotifyType = AirNotifyType.FriendResult;
			notify.ShowDeviceInfo = false;

			return notify;
		}

		public void CreateCustomNotify(AirDevice device, string msg)
		{
			// The three-argument overload with bool (below) wins over the one with an optional
			// Action, so this call sets neither Action nor ShowDeviceInfo.
			CreateCustomNotify(device, msg, true);
		}

		/// <summary>
		/// Uses the caller's title instead of the application name and always shows From as the
		/// device name, even for remote-capable devices.
		/// </summary>
		public void CreateCustomNotify(AirDevice device, string msg, string title)
		{
			AirNotify notify = new AirNotify();
			notify.ApkID = AirHelper.GarroVikSku;
			notify.Content = msg;
			notify.Identifier = notify.ApkID;
			notify.CanbeOverwritten = true;
			notify.Date = DateTime.Now;
			notify.Title = title;
			notify.AppInfo = new AppInfo { Name = Common.GetApplicationName() };

			if (device != null)
			{
				notify.Device = device;
				notify.From = device.Name;
			}

			notify.NotifyType = AirNotifyType.Custom;

			OnCallBack(AirMsgType.SocketNotify, notify, device);
		}

		public void CreateCustomNotify(AirDevice device, string msg, bool canOverrides)
		{
			AirNotify notify = new AirNotify();
			notify.ApkID = AirHelper.GarroVikSku;
			notify.Content = msg;
			notify.Identifier = notify.ApkID;
			notify.CanbeOverwritten = canOverrides;
			notify.Date = DateTime.Now;
			notify.Title = Common.GetApplicationName();
			notify.AppInfo = new AppInfo { Name = Common.GetApplicationName() };

			if (device != null)
			{
				notify.Device = device;
                notify.From = device.IsRemoteSupport ? device.AccountId : device.Name;
			}

			notify.NotifyType = AirNotifyType.Custom;

			OnCallBack(AirMsgType.SocketNotify, notify, device);
		}

		/// <summary>
		/// Re-queues itself on the main thread when called elsewhere, because the service is
		/// scheduled on the current run loop below.
		/// </summary>
		public void CreateBonjourPublish()
		{
			if (!NSThread.IsMain)
			{
				_objInvoker.BeginInvokeOnMainThread(CreateBonjourPublish);
				return;
			}

			string account_id = string.Empty;
			string device_id = DeviceID;
			string mail = string.Empty;
			string nickName = string.Empty;
			string name = Common.GetComputerName();
			int port = 30001;
            int.TryParse(AirFileServer.FILE_SERVER_PORT, out port);
			if (!this.Invalid())
			{
				account_id = mUser?.AccountId ?? "";
				mail = mUser?.Account ?? "";
				nickName = mUser?.NickName ?? "";
			}

			// The service name is this machine's DeviceID; peers read it back as the device id in
			// foundService and OnServiceRemoved.
			_registerService = new NSNetService(_replyDomain, _regType, device_id, port);
			_registerService.Delegate = new TBNetServiceDelegate(this);

			// Values and keys are paired by position, so an entry added to one array must go at
			// the same index in the other. Name and nick name are encrypted; the peer side
			// decrypts them in OnServiceResolved.
			NSDictionary dicKeyValues = NSDictionary.FromObjectsAndKeys(
				new object[] { 
					device_id,
					AirHelper.GetEncryptString(name, null),
					"Mac",
					Common.GetVersionNumber().ToString(), //app_version
					((int)AirDeviceType.Mac).ToString(), //deviceType
					Common.GetIPAddress(), // localIp
					AirFileServer.FILE_SERVER_PORT,
					account_id,
					AirHelper.GetEncryptString(nickName, null),
					mail,
					DateTimeHelper.CurrentUnixMilliseconds.ToString()
				},
				new object[] { 
					"unique_device_id",
					"name",
					"model",
					"app_version",
					"device_type",
					"local_ip",
					"local_port",
					"account_id", 
					"nick_name",
					"mail",
					"last_time"
				});
			_registerService.SetTxtRecordData(NSNetService.DataFromTxtRecord(dicKeyValues));
            // Scheduling in the common run-loop modes lets the service's delegate callbacks keep
            // arriving while the run loop is in other modes.
            _registerService.Schedule(NSRunLoop.Current, NSRunLoopMode.Common.ToString());
			_registerService.Publish();
		}

		/// <summary>
		/// Starts browsing on the main thread and arms the first connectivity check, invalidating
		/// any earlier timer so only one check chain runs.
		/// </summary>
		public void CreateBonjourSearch()
		{
			if (!NSThread.IsMain)
			{
				_objInvoker.BeginInvokeOnMainThread(CreateBonjourSearch);
				return;
			}

			_serviceBrowser = new NSNetServiceBrowser();

			_serviceBrowser.Delegate = new TBNetServiceBrowserDelegate(this);
            _serviceBrowser.Schedule(NSRunLoop.Current, NSRunLoopMode.Common.ToString());
            _serviceBrowser.SearchForServices(_regType, _replyDomain);

			if (_tmrCheckNearbyDeviceConnect != null)
			{
				_tmrCheckNearbyDeviceConnect.Invalidate();
			}
			// This is a one-shot timer; tmrCheckNearbyDeviceConnect_Action schedules the next one
			// itself, which turns the check into a loop.
			_tmrCheckNearbyDeviceConnect = NSTimer.CreateScheduledTimer(LAN_CONN_TIMEOUT, (obj) =>
			{
				tmrCheckNearbyDeviceConnect_Action();
			});
		}

		[Export("tmrCheckNearbyDeviceConnect")]
		private void tmrCheckNearbyDeviceConnect_Action()
		{
			// Restarts the browse on each tick before checking the devices already known.
			_serviceBrowser.Stop();
			_serviceBrowser.SearchForServices(_regType, _replyDomain);

			ThreadStart proc = delegate
			{
				// Iterates a snapshot so NearbyDevices can change meanwhile; Find re-checks that
				// each device is still in the list before probing it.
				AirDevice[] devs = NearbyDevices.ToArray();
				foreach (AirDevice dev in devs)
				{
					// Stops checking the remaining devices as soon as the nearby display is turned
					// off.
					if (AirConfig.Share.NearbyShowState != NearbyShowEnum.Nearby)
					{
						break;
					}

					var find = NearbyDevices.Find((aa) => aa.Equals(dev));
					if (find != null)
					{
						// Devices already disconnected or in the middle of a file transfer are
						// only logged, never probed or removed here.
						if (find.DisConnected || find.IsTransFile)
						{
							Console.WriteLine("===>tmrCheckNearbyDeviceConnect_Action->find.DisConnected={0},find.IsTransFile={1},find.Name={2}", find.DisConnected, find.IsTransFile, find.Name);
						}
						else
						{
							if (!find.CheckNearbyConnectStatus("tmrCheckNearbyDeviceConnect"))
							{
                                Console.WriteLine("-------> tmrCheckNearbyDeviceConnect->remove Nearby Devices : {0}, IpAddress={1}", find.Name, find.NetOption.IPAddress);
                                find.DisConnected = true;
								find.Timestamp = DateTimeHelper.CurrentUnixSeconds;
								OnCallBack(AirMsgType.NearbyDeviceRemove, find);
								// RemoveAll before Add keeps at most one entry per DeviceID in
								// RemoveNearbyDevices, replacing an older record with the newly
								// timestamped one.
								RemoveNearbyDevices.RemoveAll((aa) => aa.DeviceID.Compare(find.DeviceID));
								RemoveNearbyDevices.Add(find);
							}
						}
					}
				}
				Array.Clear(devs, 0, devs.Length);
				devs = null;

				// Re-arms the next check on the main thread only while nearby display is on; once
				// StopBoujour has nulled _serviceBrowser, the queued lambda returns and the loop
				// ends.
				if (AirConfig.Share.NearbyShowState == NearbyShowEnum.Nearby)
				{
					_objInvoker.BeginInvokeOnMainThread(() =>
					{
						if (_serviceBrowser == null)
						{
							return;
						}
						_tmrCheckNearbyDeviceConnect = NSTimer.CreateScheduledTimer(LAN_CONN_TIMEOUT, (obj) =>
						{
							tmrCheckNearbyDeviceConnect_Action();
						});
					});
				}
			};
			ThreadManager.Shares.Start("tmrCheckNearbyDeviceConnect_Action", proc);
		}

		/// <summary>
		/// Full restart of nearby discovery on the main thread: it resets the removed-device list,
		/// publishes, browses, and drops entries matching this device or account before the extra
		/// search runs on a worker.
		/// </summary>
		public void CreateBonjour()
		{
			if (!NSThread.IsMain)
			{
				_objInvoker.BeginInvokeOnMainThread(CreateBonjour);
				return;
			}
			try
			{
				if (RemoveNearbyDevices != null)
				{
					RemoveNearbyDevices.Clear();
				}
				else
				{
					RemoveNearbyDevices = new List<AirDevice>();
				}

				CreateBonjourPublish();
				CreateBonjourSearch();

				// Removes any entry whose DeviceID is this machine's or whose AccountId is the
				// signed-in user's, so neither shows up as a peer.
				NearbyDevices.RemoveAll((aa) => aa.DeviceID.Compare(DeviceID) || aa.AccountId.Compare(mUser?.AccountId));
				ThreadManager.Shares.Start("SearchNearbyDevicesOfHot", SearchNearbyDevicesOfHot);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "CreateBonjour");
			}
		}

		/// <summary>
		/// Synchronous, so CreateBonjour runs it on a worker thread. It only queries the gateway
		/// when the gateway address matches one of the listed entries.
		/// </summary>
		public void SearchNearbyDevicesOfHot()
		{
            string ggw = ",192.168.43.1,192.168.128.1,";
            string ip_add = SeldeVia.Common.GetIPGatewayAddress;
            if (ggw.ContainsEx(string.Format(",{0},", SeldeVia.Common.GetIPGatewayAddress)))
            {
                string m_url = string.Format("http://{0}:8888/sdctl/comm/get_device_info/", ip_add);

                var result = WebHelper.Share.SendSynchronousRequest(m_url, false);
                if (result != null)
                {
                    // The reply is decrypted first; a null result or an empty decrypted string
                    // means no device is reported.
                    string response = AirHelper.GetDecryptString(result.ToString(), null);
                    if (response.IsNotEmpty())
                    {
                        JsonObject jresult = JsonParser.ParseString(response);
                        if (jresult != null)
                        {
                            AirDevice dev = new AirDevice(jresult.GetString("unique_device_id"))
                            {
                                AccountId = jresult.GetString("account_id"),
                                NetOption = new AirNetOption { IPAddress = ip_add, FilePort = jresult.GetInt("local_port") },
                                NickName = jresult.GetString("nick_name"),
                                Name = jresult.GetString("name"),
                                Status = AirDeviceStatus.Lan,
                                TransferFrom = AirTransferFrom.Nearby,
                                AppVersion = jresult.GetString("app_version"),
                                DeviceType = (AirDeviceType)jresult.GetInt("device_type"),
                                Model = jresult.GetString("model")
                            };
                            // The device is reported straight away, without the connectivity check
                            // that OnServiceResolved applies.
                            OnCallBack(AirMsgType.NearbyDeviceFound, dev);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Runs inside an autorelease pool so native objects released on the calling thread are
		/// drained. Each field is nulled even when it was already null, and the nulled browser is
		/// what ends the timer chain.
		/// </summary>
		public void StopBoujour()
		{
			using (new NSAutoreleasePool())
			{
				try
				{
					if (_tmrCheckNearbyDeviceConnect != null)
					{
						_tmrCheckNearbyDeviceConnect.Invalidate();
					}
					_tmrCheckNearbyDeviceConnect = null;

					if (_registerService != null)
					{
						_registerService.Stop();
						_registerService.Dispose();
					}
					_registerService = null;
					if (_serviceBrowser != null)
					{
						_serviceBrowser.Stop();
						_serviceBrowser.Dispose();
					}
					_serviceBrowser = null;
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "StopBoujour");
				}
			}
		}

		private void OnServiceAdded(object o, ServiceBrowseEventArgs args)
		{
			try
			{
				// The handler is attached before Resolve is called, so a resolution that completes
				// quickly is still seen.
				args.Service.Resolved += OnServiceResolved;
				args.Service.Resolve();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "OnServiceAdded");
			}
		}

		/// <summary>
		/// The Bonjour service name is the peer's device id, which is how the matching nearby entry
		/// is found. _nearbyCount drops only when such an entry exists.
		/// </summary>
		private void OnServiceRemoved(object o, ServiceBrowseEventArgs args)
		{
			try
			{
				var strSrvName = args.Service.Name;
				if (!strSrvName.IsEmpty())
				{
					AirDevice dev = NearbyDevices.Find(aa => aa.DeviceID.Compare(strSrvName));
					if (dev != null)
					{
						OnCallBack(AirMsgType.NearbyDeviceRemove, dev);
						_nearbyCount--;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "OnServiceRemoved");
			}
		}

		/// <summary>
		/// Turns a resolved service's TXT record into a device and decides whether to report it as
		/// found, re-probe it, or report it as removed.
		/// </summary>
		private void OnServiceResolved(object o, ServiceResolvedEventArgs args)
		{
			try
			{
				if (this.Invalid())
				{
					return;
				}
				IResolvableService s = o as IResolvableService;
				var valueTxt = s.TxtRecord;
				// An empty or missing TXT record is ignored entirely. Otherwise the key/value
				// pairs are copied into a JsonObject so they can be read by the same keys the
				// publisher wrote.
				if ((valueTxt?.Count ?? 0) > 0)
				{
					JsonObject jobj = new JsonObject();

					for (int i = 0, count = valueTxt.Count; i < count; i++)
					{
						var val = valueTxt.GetItemAt(i);
						jobj.Add(val.Key, val.ValueString);
					}
					var deviceType = (AirDeviceType)jobj.GetString("device_type").ToInt32();

                    var strDeviceId = jobj.GetString("unique_device_id");
					var mail = jobj.GetString("mail");
					var nickName = AirHelper.GetDecryptString(jobj.GetString("nick_name"), null);
					// When the nick name is blank but a mail exists, a nick name is derived from
					// the mail.
					if (nickName.IsEmpty() && !mail.IsEmpty())
					{
						nickName = AirHelper.GetNickName(mail);
					}
					// Skips records with no device id and this machine's own published service.
					if (strDeviceId.IsEmpty() || strDeviceId.Compare(DeviceID))
					{
						return;
					}

					// An existing entry is updated in place, so its fields are refreshed even when
					// no found or remove callback follows.
					AirDevice dev = NearbyDevices.Find(aa => aa.DeviceID.Compare(strDeviceId));
					if (dev == null)
					{
						dev = new AirDevice(strDeviceId);
					}
					dev.TransferFrom = AirTransferFrom.Nearby;
					dev.DeviceType = deviceType;
					dev.Name = AirHelper.GetDecryptString(jobj.GetString("name"), null);
					dev.Model = jobj.GetString("model");
					// PC-type peers get AppVersion "999" whatever they published; other peers keep
					// their advertised version.
					dev.AppVersion = dev.IsPC ? "999" : jobj.GetString("app_version");
					dev.AccountId = jobj.GetString("account_id");
					dev.Mail = mail;
					dev.NickName = nickName;
					// Takes the first resolved address as the peer's IP.
					dev.NetOption.IPAddress = s.HostEntry.AddressList[0].ToString();
					dev.NetOption.FilePort = jobj.GetString("local_port").ToInt32();
					dev.Status = AirDeviceStatus.Lan;
					Log.Verbose("-----> find devices : {0}, mail: {1}, ip: {2}, port: {3}, device: {4}", dev.Name, dev.Mail, dev.NetOption.IPAddress, dev.NetOption.FilePort, strDeviceId);

					// A new device is reported only after its connectivity check passes; a known
					// device that now fails the check is reported removed, and _nearbyCount moves
					// in step with each callback.
					if (!NearbyDevices.Exists(aa => aa.DeviceID.Compare(strDeviceId)))
					{
						if (dev.CheckNearbyConnectStatus("OnServiceResolved"))
						{
							Log.Information("OnServiceResolved.AirSocket->find device from server name: {0}, mail: {1}, ip: {2}, port: {3}, device: {4}", dev.Name, dev.Mail, dev.NetOption.IPAddress, dev.NetOption.FilePort, strDeviceId);
							OnCallBack(AirMsgType.NearbyDeviceFound, dev);
							_nearbyCount++;

							// Only the first successful discovery arms a one-shot 120-second timer
							// on the main thread that calls collectNearbyDeviceCount.
							if (!_firstLoadNearby)
							{
								_firstLoadNearby = true;
								_objInvoker.BeginInvokeOnMainThread(() =>
								{
									NSTimer.CreateScheduledTimer(120, (NSTimer tiemr) =>
									{
										collectNearbyDeviceCount();
									});
								});
							}
						}
					}
					else
					{
						if (!dev.CheckNearbyConnectStatus("OnServiceResolved"))
						{
							OnCallBack(AirMsgType.NearbyDeviceRemove, dev);
							_nearbyCount--;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "OnServiceResolved");
			}
		}

		/// <summary>
		/// Handles the native browser's found event: services whose name already matches a nearby
		/// DeviceID are skipped, and others are resolved with a 20-second timeout and passed to
		/// addressResolved.
		/// </summary>
		void foundService(object sender, NSNetServiceEventArgs e)
		{
			try
			{
				var strDeviceId = e.Service.Name;
				if (!strDeviceId.IsEmpty() && !NearbyDevices.Exists(aa => aa.DeviceID.Compare(strDeviceId)))
				{
					e.Service.AddressResolved += addressResolved;
					e.Service.Resolve(20);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "foundService");
			}
		}

	}
}
