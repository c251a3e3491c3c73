/*
 * Handles cloud-pushed file downloads plus network and push-socket events for AirSocket.
 * GetCloudDownload pages through pending cloud tasks and hands each one to AddCloudTask.
 * AddCloudTask skips duplicates, finds the sending device and registers the task with
 * TransferManager. It then queues a ResponseCloudDownload acknowledgement on AirDataCollector and
 * may start the download. UpdateDeviceNetState applies a peer's reported name, ports and address
 * and relinks the device; other handlers react to IP or connectivity changes, run a 20-second
 * check timer, tear down the WebSocket and queue login and error statistics.
 */
using System;
using System.Timers;

using Foundation;

using WebSocket4Net;
using SuperSocket.ClientEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SeldeVia;
using static SeldeVia.Common;
using System.Net.NetworkInformation;
using static GarroVik.LocalizationExtensions;
using System.IO;
using quameVik.Android;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// Turns one cloud-task JSON object into a TaskInfo download. The steps are: skip
        /// duplicates, build a receive path under the configured folder, fill task fields, and find
        /// the sending device. It then shows the task on the UI, stores and registers it, queues
        /// the acknowledgement, and may auto-start the download. It returns early, with no task
        /// added, on a duplicate, a rejected file name or an unknown device.
        /// </summary>
        void AddCloudTask(JsonObject JObject)
        {
            AirSocket.PushedCloudTask b = new AirSocket.PushedCloudTask();

            // A missing or non-numeric id becomes 0 here, and a cloudID of 0 bypasses the
            // duplicate check below.
            int cloudID = LocalizationExtensions.ToInt32(LocalizationExtensions.GetString(JObject, HiddenStrings.Get(46232), false));
            b.strDeviceId = LocalizationExtensions.GetString(JObject, "deviceId", false);
            string fileName = AirHelper.GetDecryptString(LocalizationExtensions.GetString(JObject, "fileName", false), (byte[])null);
            // Duplicate checks look in both the live transfer list and the transfer database, so a
            // task already finished and stored is not added a second time.
            if (cloudID != 0
                && (TransferManager.Shares.CheckExistsCloudTask(b.strDeviceId, cloudID) || AirFileTransferDB.Shares.ExistsCloudID(b.strDeviceId, cloudID.ToString())))
            {
                Log.Information(HiddenStrings.Get(456752), fileName, cloudID);
                return;
            }

            b.task = new TaskInfo
            {
                FileName = fileName,
            };
            // The file name comes from the server, so GetReceivePath keeps the final path under
            // the receive folder; null means even the bare name would land outside it.
            string receivePath = GetReceivePath(AirConfig.Shares.ReceivedFilePath, b.task.FileName);
            if (receivePath == null)
            {
                Log.Warning("cloud file name not accepted: {0} {1}", fileName, cloudID);
                return;
            }
            b.task.FilePath = FileHelper.GetFileName(receivePath);
            b.task.Url = LocalizationExtensions.GetString(JObject, "url", false);
            b.task.FileSize = LocalizationExtensions.GetLong(JObject, "size");
            b.task.CloudKey = LocalizationExtensions.GetString(JObject, "securityId", false);
            b.task.CloudID = cloudID;
            // The payload gives expiry in seconds, and the converted local time is compared with
            // DateTime.Now further down to decide on auto-download.
            b.task.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds(LocalizationExtensions.GetLong(JObject, "expire"));
            b.task.IsCloud = true;
            b.task.IsDownload = true;

            // Device lookup goes in three steps: the user's own devices, then Friends, and
            // finally, only for team accounts, a new AirFriend built from the payload. That new
            // friend uses the email as nickname and is announced with FriendAddNew.
            AirDevice device = user?.GetDevice(b.strDeviceId);
            if (device == null)
            {
                device = Friends.Find(b.IsSendingDevice);
                if (device == null)
                {
                    if ((User.AccountType == AirAccountType.GarroVikTeam))
                    {
                        device = new AirFriend()
                        {
                            FriendID = b.strDeviceId,
                            NickName = LocalizationExtensions.GetString(JObject, "email", false),
                            IsValid = true,
                            IsRefuse = false
                        };
                        OnCallBack(AirMsgType.FriendAddNew, device);
                    }
                }
            }
            Log.Information(HiddenStrings.Get(456872), b.task.FileName);
            // Any other account type with an unknown sender ends here, so the task is neither
            // shown nor registered.
            if (device == null)
            {
                return;
            }

            b.task.Device = device;
            // TransferFrom is copied from the device because the data-flow check below exempts
            // transfers from friends.
            b.task.TransferFrom = device.TransferFrom;

            // The new download is shown on the main thread, since this handler may run off the UI
            // thread.
            invoker.BeginInvokeOnMainThread(b.ShowNewDownload);

            SaveGarroVikTeamMsg(b.task);
            //将任务添加到任务列表中
            TransferManager.Shares.Add(b.task);

            // The acknowledgement is queued with status 1, in the argument order
            // ResponseCloudDownload expects: key, status, id.
            AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(ResponseCloudDownload), new object[] { b.task.CloudKey, 1, b.task.CloudID });

            // Expired tasks stay in the list but are never auto-started.
            if (b.task.ExpireTime > DateTime.Now)
            {
                if (AirConfig.Shares.AutoDownloadClound)
                {
                    // A free account pays data flow for non-friend transfers. For example, Total
                    // 1000, Used 900 and FileSize 200 leave 100, which is below 200, so the user
                    // is told and the task stays queued without starting.
                    if (b.task.TransferFrom != AirTransferFrom.Friend
                        && User.AccountType == AirAccountType.Free
                        && User.TotalDataFlow - User.UsedDataFlow < b.task.FileSize)
                    {
                        OnCallBack(AirMsgType.DataFlowInsufficient);
                        return;
                    }
                    TransferManager.Shares.StartDownload(b.task);
                }
            }
        }

        /// <summary>
        /// Builds the save path for fileName under baseDir, falling back to the bare file name when
        /// the combined path resolves outside. For example, baseDir "/r" with "../x.txt" resolves
        /// to "/x.txt", which is outside "/r/"; the fallback "x.txt" gives "/r/x.txt". An empty
        /// baseDir is measured against the current directory.
        /// </summary>
        static string GetReceivePath(string baseDir, string fileName)
        {
            string path = Path.Combine(baseDir, fileName);
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator stops a sibling such as "/rx" from passing a prefix test
            // against "/r".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                root += Path.DirectorySeparatorChar;
            if (Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal))
                return path;
            path = Path.Combine(baseDir, Path.GetFileName(fileName));
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal) ? path : null;
        }

        /// <summary>
        /// Acknowledges a cloud task to the server, called by AirDataCollector with [cloudKey,
        /// status, cloudId]. Input of the wrong shape, or no logged-in user, returns true at once
        /// without a request. Any parse or network exception is logged and returns false.
        /// </summary>
        public bool ResponseCloudDownload(object objData)
        {
            bool bSuccess = false;
            try
            {
                object[] cloudData = objData as object[];
                if (user == null || objData == null || cloudData == null || cloudData.Length != 3)
                    return true;
                string cloudKey = cloudData[0].ToString();
                int status = Int32.Parse(cloudData[1].ToString()); //开始下载传1 others传0
                int cloudId = Int32.Parse(cloudData[2].ToString());
                var reqData = new JObject();
                reqData.Add(HiddenStrings.Get(112), JToken.FromObject(status));
                reqData.Add(HiddenStrings.Get(42126), JToken.FromObject(user?.AccountId ?? string.Empty));
                reqData.Add("securityId", JToken.FromObject(cloudKey));
                reqData.Add(HiddenStrings.Get(46232), JToken.FromObject(cloudId));

                // The JSON body is encrypted and placed into the UrlCloudResponse template as a
                // GET request. The reply is decrypted only when non-empty, so an empty reply
                // reaches IsStatSuccess as-is.
                string sData = AirHelper.GetEncryptString(reqData.ToString(), (byte[])null);
                string uri = string.Format(AirSetting.UrlCloudResponse, sData);
                string resString = WebHelper.Share.GetString(uri, token).ToString();
                if (resString.IsNotEmpty())
                    resString = AirHelper.GetDecryptString(resString, (byte[])null);
                bSuccess = JSonHelper.IsStatSuccess(resString);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, HiddenStrings.Get(456988));
            }
            return bSuccess;
        }

        /// <summary>
        /// Applies a peer's reported network state to Device and makes sure a link is attempted. It
        /// does nothing when the state key is absent or Device is null. A name change is applied
        /// only when enable is true, and the file port only when a non-zero remote port is given.
        /// </summary>
        void UpdateDeviceNetState(AirDevice Device, JsonObject JObject, bool enable, string callType = "")
        {
            if (!JObject.ContainsKey(HiddenStrings.Get(59610)))
                return;

            if (Device == null)
                return;

            var netstate = JsonParser.ParseString(LocalizationExtensions.GetString(JObject, HiddenStrings.Get(59610), false));
            if (netstate.ContainsKey(HiddenStrings.Get(445984)) && enable)
            {
                var name = LocalizationExtensions.GetString(netstate, HiddenStrings.Get(445984), false);
                if (!Device.Name.Compare(name))
                {
                    Device.Name = name;
                    Device.OnDeviceStatusChanged(AirDeviceStatus.Default);
                    OnCallBack(AirMsgType.DeviceNameChanged, null, Device);
                }
            }
            // Both ports default to 0 when absent. So with the same IP but a stored Port of 8080,
            // a message without the local-port key still counts as changed and resets Port to 0.
            var lport = 0;
            var rport = 0;
            string ip = String.Empty;
            if (netstate.ContainsKey(HiddenStrings.Get(457034)))
                lport = LocalizationExtensions.GetInt(netstate, HiddenStrings.Get(457034));
            if (netstate.ContainsKey(HiddenStrings.Get(445998)))
                rport = LocalizationExtensions.GetInt(netstate, HiddenStrings.Get(445998));
            if (rport != 0)
                Device.NetOption.FilePort = rport;

            if (netstate.ContainsKey(HiddenStrings.Get(232)))
            {
                ip = LocalizationExtensions.GetString(netstate, HiddenStrings.Get(232), false);
                if (ip.IsNotEmpty() && ip.IsNotEqual(HiddenStrings.Get(245062)))
                {
                    // An address or port change tears down both LAN and WAN links unless the
                    // device is in the battery-offline state. Only Android devices are relinked at
                    // once with the IPChanged reason.
                    if (ip.IsNotEqual(Device.NetOption.IPAddress) || Device.NetOption.Port != lport)
                    {
                        Log.Information("locald ip update!{0} {1} {2} {3}", Device.Info, Device.NetOption, ip, lport);
                        Device.NetOption.IPAddress = ip;
                        Device.NetOption.Port = lport;
                        if (!Device.IsBattery_Offline)
                        {
                            Device.AbortLinkLan("ip changed");
                            Device.AbortLinkWan("ip changed");
                            if (Device.DeviceType == AirDeviceType.Android)
                            {
                                LinkDevice(Device, true, AirLinkDeviceType.IPChanged, "ip changed", false);
                            }
                        }
                    }
                }
            }

            // The notification guide is raised at most once per AirSocket instance, since
            // mHasShowNoNotificationGuide is set before the callback.
            if (netstate.ContainsKey(HiddenStrings.Get(457178)) && !netstate.GetBool(HiddenStrings.Get(457178)) && !mHasShowNoNotificationGuide && AirHelper.CanShowNotificationServiceGuide(Device))
            {
                mHasShowNoNotificationGuide = true;
                OnCallBack(AirMsgType.NotificationNotSupport, Device);
            }

            // This runs whatever the outcome above: any device that is neither linked nor linking
            // gets a link attempt.
            if (!Device.IsLinked && !Device.IsLinking)
            {
                LinkDevice(Device, true, AirLinkDeviceType.None, "ip changed", false);
            }
        }

        /// <summary>
        /// Replaces PushConfig only when msgType matches one specific value, then refreshes the
        /// server list from cache so the new config takes effect. Null or other messages are
        /// ignored, and any conversion error is only logged.
        /// </summary>
        void SetPushConfig(JsonObject JObject)
        {
            try
            {
                if (JObject != null && JObject.ContainsKey("msgType") && JObject.GetString("msgType", false).Compare(HiddenStrings.Get(47482)))
                {
                    PushConfig = AirPushConfig.Convert(JObject);

                    RequestServerListByCacheAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, HiddenStrings.Get(457222));
            }
        }

        /// <summary>
        /// Queues a WebSocket error statistic; accountId stays empty when no user is logged in.
        /// </summary>
        void OnWebSocketError(AirErrorCode errorCode, string errorInfo, string callType)
        {
            var eventCode = HiddenStrings.Get(39972);
            var accountId = string.Empty;
            var ssid = mAcct;
            if (user != null)
                accountId = user.AccountId;

            AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(AirDataCollector.Instance.SendErrorStat), new string[] { eventCode, HiddenStrings.Get(40548), accountId, KGarroVikID, token, ssid, ((int)errorCode).ToString(), errorInfo, callType });
        }

        /// <summary>
        /// Queues login statistics. The error and PC-login stats are sent only when loginStep does
        /// not match the step value compared on the next lines. The detailed login record is sent
        /// only for non-automatic logins.
        /// </summary>
        void AfterLoginSent(AirUser user, string loginStep, AirErrorCode errorCode, string errorInfo, string callType, bool isAuto)
        {
            var eventCode = HiddenStrings.Get(39972);
            var accountId = string.Empty;
            var ssid2 = mAcct;
            var countryCode = HiddenStrings.Get(457266);
            var deviceID = KGarroVikID;

            // The user argument wins over the current user. When neither gives a device ID, mAcct
            // is used instead.
            var user2 = user ?? this.user;
            if (user2 != null)
            {
                accountId = user2.AccountId;
                countryCode = user2.Country;
                deviceID = user2.DeviceID;
            }
            if (deviceID.IsEmpty())
                deviceID = ssid2;

            // The two timings are given as "??" when their stopwatch does not exist.
            var pushconnectTime = LoginWatch != null ? LoginWatch.CurrentSeconds.ToString() : "??";
            var remoteConnectTime = PushWatch != null ? PushWatch.CurrentSeconds.ToString() : "??";

            if (!loginStep.Compare(HiddenStrings.Get(39972)))
            {
                AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(AirDataCollector.Instance.SendErrorStat), new string[] { eventCode, HiddenStrings.Get(40548), accountId, KGarroVikID, token, ssid2, ((int)errorCode).ToString(), errorInfo, callType });
                AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(AirDataCollector.Instance.SendPCLoginStat), new string[] { eventCode, loginStep, accountId, deviceID, token, ssid2, LoginTpType.ToString(), pushconnectTime, remoteConnectTime });
            }

            if (!isAuto)
            {
                int from = 1;
                // The login source becomes a numeric account type: 2 for Facebook, 3 for Twitter,
                // 4 for Google, 7 for Token, and 1 otherwise.
                switch (LoginTpType)
                {
                    case AirTpType.Facebook: from = 2; break;
                    case AirTpType.Google: from = 4; break;
                    case AirTpType.Twitter: from = 3; break;
                    case AirTpType.Token: from = 7; break;
                }
                string model = AirHelper.Device_Type;
                string privateIp = SeldeVia.Common.GetIPAddress();
                string country = countryCode;
                string route = HiddenStrings.Get(457274);
                string osVer = SeldeVia.Common.GetMacOSVersion();
                string loginId = "";
                string appVer = SeldeVia.Common.GetSoftVersion();
                string network = SCNetworkReachability.Shares.NetworkIsConnected ? HiddenStrings.Get(40530) : HiddenStrings.Get(154796);
                int accountType = from;
                int status = errorCode == AirErrorCode.Success ? 1 : 0;
                string deviceId = UniqueID;
                // When loginStep matches that value, the numeric error code is reported; otherwise
                // the step name itself is sent in the error-code field.
                var errCode = loginStep.Compare(HiddenStrings.Get(40548)) ? ((int)errorCode).ToString() : loginStep;
                var errmsg = errorInfo;
                var timelog = pushconnectTime;
                string devChannel = SeldeVia.Common.GetChannelID();
                string lastSerial = "";
                JObject jObject = new JObject();
                jObject.Add(HiddenStrings.Get(42126), accountId);
                jObject.Add(HiddenStrings.Get(46112), ssid2);
                jObject.Add(HiddenStrings.Get(69246), deviceID);
                jObject.Add(HiddenStrings.Get(41162), model);
                jObject.Add(HiddenStrings.Get(45830), privateIp);
                jObject.Add(HiddenStrings.Get(49230), country);
                jObject.Add(HiddenStrings.Get(386914), route);
                jObject.Add(HiddenStrings.Get(45932), osVer);
                jObject.Add(HiddenStrings.Get(457282), loginId);
                jObject.Add(HiddenStrings.Get(45906), appVer);
                jObject.Add(HiddenStrings.Get(385548), network);
                jObject.Add(HiddenStrings.Get(457306), accountType);
                jObject.Add(HiddenStrings.Get(46736), status);
                jObject.Add(HiddenStrings.Get(45808), deviceId);
                jObject.Add(HiddenStrings.Get(387166), errCode);
                jObject.Add(HiddenStrings.Get(457330), errmsg);
                jObject.Add(HiddenStrings.Get(457352), timelog);
                jObject.Add(HiddenStrings.Get(184866), devChannel);
                jObject.Add(HiddenStrings.Get(114330), lastSerial);
                JObject stat = jObject;
                AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(AirDataCollector.Instance.SendLoginStat), stat.ToString(Formatting.None));
            }
        }


        /// <summary>
        /// On a local IP change the file server is restarted so it binds to the new address,
        /// listeners are notified, and a nearby-device search runs on a new thread if nearby mode
        /// is on.
        /// </summary>
        void OnLocalIPAddressChanged(object sender, EventArgs e)
        {
            AirFileServer.Shares.Stop();
            AirFileServer.Shares.Start(HiddenStrings.Get(457378));
            OnCallBack(AirMsgType.IpaddressChanged);
            if (AirConfig.Shares.NearbyShowState == NearbyShowEnum.Nearby)
            {
                ThreadManager.Shares.Start(HiddenStrings.Get(457448), SearchNearbyDevicesOfHot, null);
            }
        }

        /// <summary>
        /// Reacts to reachability changes. On connect it only notifies. On disconnect it marks the
        /// push state not connected and tears down the socket. It also clears nearby devices and
        /// marks every Android device of the user offline.
        /// </summary>
        void OnNetworkConnectivityChanged(object sender, EventArgs e)
        {
            var sc = sender as SCNetworkReachability;
            if (sc.NetworkIsConnected)
            {
                OnCallBack(AirMsgType.NetworkConnected);
            }
            else
            {
                PushConnectState = AirPushConnectState.NotConnected;
                StopRemoteListen(true);
                OnCallBack(AirMsgType.NetworkDisconnected);
                NearbyDevices.Clear();
                OnCallBack(AirMsgType.NearbyDeviceRefresh);

                try
                {
                    if (User != null && User.Devices != null && User.Devices.Count > 0)
                    {
                        User.Devices.ForEach(obj =>
                        {
                            if (obj.DeviceType == AirDeviceType.Android)
                            {
                                obj.Status = AirDeviceStatus.OffLine;
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, HiddenStrings.Get(457500));
                }
            }

            Log.Information(HiddenStrings.Get(457544), new object[]{ sc.NetworkIsConnected, PushConnectState });
        }

        /// <summary>
        /// Any earlier timer is stopped first, so only one check timer exists at a time.
        /// </summary>
        void StartOpenTimer()
        {
            StopOpenTimer();
            checkTimer = new Timer
            {
                Interval = TimeSpan.FromSeconds(20.0).TotalMilliseconds
            };
            checkTimer.Elapsed += OnOpenTimerElapsed;
            checkTimer.Start();
        }

        /// <summary>
        /// Unsubscribes before disposing so a tick already due cannot run the handler. The null
        /// check makes repeated calls harmless.
        /// </summary>
        void StopOpenTimer()
        {
            if (checkTimer != null)
            {
                checkTimer.Elapsed -= OnOpenTimerElapsed;
                checkTimer.Stop();
                checkTimer.Dispose();
                checkTimer = null;
            }
        }

        /// <summary>
        /// The timer is stopped on its first tick, so it works as a single 20-second delay. The
        /// server list is refreshed only if the push socket is connected and no heartbeat has
        /// started.
        /// </summary>
        void OnOpenTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                StopOpenTimer();
                if (PushConnectState != AirPushConnectState.Connecting && PushConnectState == AirPushConnectState.Connected && !HeartBeatMgr.Instance.HasStarted)
                {
                    RequestServerListByCacheAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, HiddenStrings.Get(457692));
            }
        }

        /// <summary>
        /// Detaches all WebSocket handlers before closing, so Close does not reach OnWsClosed. It
        /// then disposes and clears xSocket, stops the heartbeat and reports SocketDisconnect even
        /// when no socket existed. The argument is not read.
        /// </summary>
        void StopRemoteListen(object objData)
        {
            try
            {
                if (xSocket != null)
                {
                    xSocket.Opened -= OnWsOpened;
                    xSocket.Closed -= OnWsClosed;
                    xSocket.Error -= OnWsError;
                    xSocket.MessageReceived -= OnWsMessageReceived;

                    if (LocalizationExtensions.IsAlive(xSocket))
                    {
                        xSocket.Close();
                    }

                    xSocket.Dispose();
                    xSocket = null;

                }
                HeartBeatMgr.Instance.StopHeartBeat();

                OnCallBack(AirMsgType.SocketDisconnect, string.Empty);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, HiddenStrings.Get(457740));
            }
        }

        public string GetAcctKey()
        {
            return AirHelper.GetPCPushKey(user?.AccountId ?? string.Empty);
        }

        string GetChallenge()
        {
            return GetValidateCode(GetAcctKey());
        }

        /// <summary>
        /// Hashes twice: first pub plus Salt, then Salt plus that first hash. The same account key
        /// always gives the same code.
        /// </summary>
        string GetValidateCode(string pub)
        {
            string prikey = Common.GetHashString(pub + Common.Salt);
            return Common.GetHashString(Common.Salt + prikey);
        }

        /// <summary>
        /// Pulls pending cloud tasks page by page, 20 per request, from the stored cloud index. The
        /// new index is saved before each page is added, so the next request continues after it.
        /// With 45 pending tasks the pages hold 20, 20 and 5, and the short page ends the loop. It
        /// returns true if any reply had status 1, or at once when objData or User is null.
        /// </summary>
        public bool GetCloudDownload(object objData)
        {
            bool bSuccess = false;
            if (objData == null || User == null)
            {
                bSuccess = true;
            }
            else
            {
                var challenge = objData.ToString();
                var accountId = User.AccountId;

                while (true)
                {
                    var dataObj = new JObject();
                    dataObj.Add(HiddenStrings.Get(42126), JToken.FromObject(accountId));
                    dataObj.Add(HiddenStrings.Get(35530), JToken.FromObject(AirConfig.Shares.GetCloudIndex(accountId)));
                    dataObj.Add(HiddenStrings.Get(69246), JToken.FromObject(accountId));
                    dataObj.Add(HiddenStrings.Get(21532), 20);

                    var stringData = AirHelper.GetEncryptString(dataObj.ToString(), (byte[])null);
                    var uri = string.Format(HiddenStrings.Get(457792), challenge, stringData);

                    var result = WebHelper.Share.GetString(uri, token).ToString();
                    if (result.IsEmpty())
                        break;

                    result = AirHelper.GetDecryptString(result, (byte[])null);

                    var retData = JsonParser.ParseString(result);
                    // An empty reply, unparsable JSON or a status other than 1 ends paging;
                    // success already set by an earlier page is kept.
                    if (retData == null || retData.GetInt(HiddenStrings.Get(198)) != 1)
                        break;

                    bSuccess = true;

                    if (!retData.ContainsKey(HiddenStrings.Get(35530)))
                        break;

                    var cloudIndex = retData.GetLong(HiddenStrings.Get(35530));
                    AirConfig.Shares.SetCloudIndex(accountId, cloudIndex);

                    var tasks = retData.GetArray(HiddenStrings.Get(4842));
                    if (tasks == null)
                        break;

                    foreach (var item in tasks)
                    {
                        JsonObject task = item as JsonObject;
                        AddCloudTask(task);
                    }

                    if (tasks.Count < 20)
                        break;
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Decrypts the payload field of JObject in place, choosing the method by cryptoType. Type
        /// 0 leaves everything untouched with needDecrypt false. Types 1 and 2 may clear
        /// canPlainText. Type 3 needs Device; without one, or with any other type, the raw string
        /// is only re-parsed. The parsed result then replaces the original field.
        /// </summary>
        void StartRequestEncrypted(JsonObject JObject, AirDevice Device, out bool canPlainText, out bool needDecrypt, out int cryptoType)
        {
            canPlainText = true;
            needDecrypt = false;

            cryptoType = LocalizationExtensions.GetInt(JObject, HiddenStrings.Get(40516));
            if (cryptoType != 0)
            {
                needDecrypt = true;
                var data = LocalizationExtensions.GetString(JObject, HiddenStrings.Get(40480), false);
                switch (cryptoType)
                {
                    case 1:
                        data = AirHelper.GetDecryptString(data, out canPlainText, null);
                        break;
                    case 2:
                        data = AirEncryption.Shares.DecrpytData(data, out canPlainText);
                        break;
                    case 3:
                        if (Device != null)
                            data = AirHelper.GetDecryptString(data, Device);
                        break;
                }

                JObject[HiddenStrings.Get(40480)] = JsonParser.ParseString(data);
            }
        }
    }
}
