/*
 * Handles the "comm_function" messages that paired devices send, keeps the account's device list
 * and app blacklist in step with a web service, downloads device and app icons, and starts or
 * tears down the register, login and logout work. Incoming messages enter through
 * RecvCommFunction, which routes on their "uri" value to device-info parsing (RecvDevInfo),
 * device-list refreshes (GetUserInfo and AirDevice.Convert), knockout and password handling, and
 * text or data-flow delivery. Server calls encrypt a JSON payload into a URL and send it with
 * mSessionToken, and most of them decrypt the reply. Most members share mUser, mSessionToken and
 * mPushConnectState. Long-running work runs on background threads held in fields, and a new one
 * starts only after the previous one has stopped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using quameVik.CoreFoundation;
using GarroVik;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarroVik.Network;
using WebSocket4Net;
namespace quameVik.Android
{
    /// <summary>
    /// 背景服务类
    /// </summary>
    public partial class AirSocket
    {
        /// <summary>
        /// Routes one received message by its "uri" string, and a message without "uri" is dropped.
        /// dev can be null, so only the branches that check it are safe for messages from an
        /// unknown sender, and an unknown uri is only logged.
        /// </summary>
        private void RecvCommFunction(JsonObject dictData, AirDevice dev)
        {

            string strUri;
            if (!dictData.ContainsKey("uri"))
            {
                return;
            }
            strUri = dictData["uri"].ToString();

            switch (strUri)
            {
                // A device asking for this PC's details gets SendPCInfo in reply, but only when
                // the sender resolved to a known device.
                case "/cfunc/server_info_request/":
                    if (dev != null)
                    {
                        SendPCInfo(dev);
                    }
                    break;
                // Both uris take the same path. The device leaves the ping manager, then its
                // "result" is parsed with blnIsChangingName false, so the network options are
                // refreshed but a differing name is not applied.
                case "/cfunc/server_info_response/":
                case "/cfunc/login_sub_msg/":
                    if (dev == null)
                    {
                        break;
                    }
                    if (mPushPingMgr != null)
                        mPushPingMgr.RemoveDevice(dev);
                    if (dictData.ContainsKey("result"))
                    {
                        RecvDevInfo(dev, dictData, false);
                    }
                    break;
                // Same as the case above but with blnIsChangingName true, so a new "sname"
                // replaces dev.Name. SendPCInfo then runs even when "result" was missing.
                case "/cfunc/update_device_name/":
                    if (dev == null)
                    {
                        break;
                    }
                    if (mPushPingMgr != null)
                        mPushPingMgr.RemoveDevice(dev);
                    if (dictData.ContainsKey("result"))
                    {
                        RecvDevInfo(dev, dictData, true);
                    }
                    //解决通知的Switch状态不一致的问题，修改设备名称后，发个通知过去；
                    SendPCInfo(dev);
                    break;
                case "/cfunc/password_change/":
                    // The push state is marked not connected before the callback, so handlers
                    // already see the dropped connection.
                    mPushConnectState = AirPushConnectState.NotConnected;
                    OnCallBack(AirMsgType.PwdChange);
                    break;
                case "/cfunc/knockout/":
                    if (dictData.ContainsKey("key"))
                    {
                        // Only a key that differs from this machine's MAC address
                        // (case-insensitive) triggers the knockout. A key equal to it, or a
                        // missing key, does nothing.
                        if (!dictData["key"].ToString().Equals(Common.GetMacAddress(), StringComparison.OrdinalIgnoreCase))
                        {
                            OnRecvKnockout();
                        }
                    }
                    break;
                case "/bind_state/changed/":
                    // Re-fetches the whole device list from the server. An empty string (no user,
                    // empty reply or a swallowed exception) leaves the current list untouched.
                    string strSzEncDevices = this.GetUserInfo();
                    if (!strSzEncDevices.IsEmpty())
                    {
                        Common.Log("/bind_state/changed/ -> DeviceList = " + strSzEncDevices);
                        JsonObject jsonDevList = JsonParser.ParseString(strSzEncDevices);
                        if (jsonDevList != null
                            && jsonDevList.ContainsKey("data"))
                        {
                            // Convert gets the current mUser.Devices before their IsNewDevice
                            // flags are cleared below. addNewDeviceNotify then reads the flags of
                            // the converted set, so only devices it marks as new raise a
                            // notification.
                            Dictionary<string, AirDevice> dictBuf = AirDevice.Convert(mUser.ID, mUser.Devices, jsonDevList["data"] as JsonArray);
                            foreach (var dev1 in mUser.Devices.Values)
                            {
                                dev1.IsNewDevice = false;
                            }

                            addNewDeviceNotify(dictBuf);

                            // UserDevices is replaced before DeviceChanged is raised, so handlers
                            // that read it get the new set.
                            UserDevices = dictBuf;
                            OnCallBack(AirMsgType.DeviceChanged, dictBuf);
                        }
                    }
                    break;
                case "/tmsg/content/":
                    if (dictData.ContainsKey("msg"))
                    {
                        // A text message is wrapped as a finished download task of Type 2, with
                        // the "msg" text as its Body. Only the task reaches the mo subscriber, and
                        // nothing is raised when no one subscribes.
                        GarroVik.TaskInfo task = new GarroVik.TaskInfo();
                        task.Type = 2;
                        task.Status = GarroVik.TaskStatusEnum.Completed;
                        task.IsDownload = true;
                        task.Device = dev;
                        AirFileArgs args = new AirFileArgs(dev);

                        args.MsgType = AirFileMsg.Text;
                        // The value must be a JsonString. Its Value is the raw text, which is also
                        // copied into task.Body.
                        args.FilePath = (dictData["msg"] as JsonString).Value;
                        task.Body = args.FilePath;

                        args.IsSend = false;
                        args.Status = GarroVik.TaskState.Waiting;
                        if (mo != null)
                        {
                            mo(task, EventArgs.Empty);
                        }
                    }
                    break;
                case "/cfunc/dataflow/":
                    // The whole message goes to the user object, which reads the data-flow figures
                    // from it.
                    mUser.ConvertDataFlow(dictData);
                    break;
                default:
                    quameVik.CoreFoundation.Common.Log("RecvCommFunction func no found: {0}", strUri);
                    break;
            }
        }
        /// <summary>
        /// Same two steps as the password-change case but with a Knockout callback: the connection
        /// state is reset first, then listeners are told.
        /// </summary>
        private void OnRecvKnockout()
        {
            mPushConnectState = AirPushConnectState.NotConnected;
            OnCallBack(AirMsgType.Knockout);
        }

        /// <summary>
        /// Raises one SocketNotify callback for each device whose IsNewDevice is true. The content
        /// is the localized "Main_NewDevice" format filled with the device name, and a dictionary
        /// with no new devices raises nothing.
        /// </summary>
        private void addNewDeviceNotify(Dictionary<string, AirDevice> devices)
        {
            foreach (var dev in devices.Values)
            {
                if (dev.IsNewDevice)
                {
                    AirNotify notify = new AirNotify()
                    {
                        ApkID = CommonSetting.GarroVikSKU,
                        Content = string.Format(tbCommon.GetLocalStrings("Main_NewDevice"), dev.Name),
                        Identifier = CommonSetting.GarroVikSKU,
                        Date = DateTime.Now,
                        Device = dev,
                        From = dev.Name,
                        IsFromMac = true,
                        Title = Common.GetApplicationName(),
                        AppInfo = new AppInfo() { Name = Common.GetApplicationName() },
                    };
                    notify.IsFromMac = true;
                    OnCallBack(AirMsgType.SocketNotify, notify, dev);
                }
            }
        }
        /// <summary>
        /// 接收文件传输信息 
        /// </summary>
        private void RecvCloudDownload(JsonObject dictData)
        {
            // "body" must be a JsonObject. Its download entry is handled first, then the data-flow
            // refresh runs on a background thread so the network call stays off the receiving
            // path.
            JsonObject dictBody = dictData["body"] as JsonObject;
            getOneCloudDownload(dictBody);
            Thread thrGetMsg = new Thread(() =>
            {
                mUser.GetDataFlow();
            });
            thrGetMsg.IsBackground = true;
            thrGetMsg.Start();
        }
        /// <summary>
        /// 获取设备下载文件信息
        /// </summary>
        private void getOneCloudDownload(JsonObject dictBody)
        {
            // Converts the body, raises mn for the UI if subscribed, and queues
            // ResponseCloudDownload on AirDataCollector with the file key and operation 1 as its
            // two parameters.
            AirCloudDownloadInfo cloudDownloadInfo = AirCloudDownloadInfo.Convert(dictBody);
            Common.Log(string.Format("recv download item:{0}", cloudDownloadInfo.FileName), "AirSocket.GetCloudDownload");
            if (mn != null)
            {
                mn(cloudDownloadInfo, EventArgs.Empty);
            }
            AirDataCollector.Instance.AddTask(ResponseCloudDownload, new object[] { cloudDownloadInfo.Key, 1 });
        }
        /// <summary>
        /// 通知设备可以下载文件
        /// </summary>
        public bool ResponseCloudDownload(object objData)
        {
            // Sends the server a {type, account_id, key} JSON, encrypted into UrlCloudResponse,
            // and reports whether IsStatSuccess accepts the decrypted reply. Any exception is
            // logged and gives false.
            bool blnResult = false;
            try
            {
                object[] arrParams = objData as object[];
                // Anything other than a two-element object array returns true at once and sends
                // nothing.
                if (objData == null || arrParams == null || (arrParams.Length != 2))
                {
                    return true;
                }
                string strKey = arrParams[0].ToString();
                // The operation is parsed from its string form: {"k1", 1} gives type 1. A
                // non-numeric value throws, and the catch below turns that into false.
                int intOper = int.Parse(arrParams[1].ToString());

                JObject jsonData = new JObject();
                jsonData.Add("type", JToken.FromObject(intOper));
                jsonData.Add("account_id", JToken.FromObject(mUser.ID));
                jsonData.Add("key", strKey);
                string strData = jsonData.ToString();

                string strEncryData = AirHelper.GetEncryptString(strData);
                string strURL = string.Format(AirSetting.UrlCloudResponse, strEncryData);
                Common.Log(string.Format("start get upload auth: {0}", strURL));
                string strResult = WebHelper.GetString(strURL, mSessionToken);
                // An empty reply is passed on undecrypted, so IsStatSuccess decides what an empty
                // string means.
                if (!string.IsNullOrEmpty(strResult))
                {
                    strResult = AirHelper.GetDescryptString(strResult);
                }

                blnResult = IsStatSuccess(strResult, "ResponseCloudDownload");
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "ResponseCloudDownload");
            }
            return blnResult;
        }

        /// <summary>
        /// 接收设备返回的信息
        /// </summary>
        /// <param name="blnIsChangingName">是否正在修改名称</param>
        private void RecvDevInfo(AirDevice dev, JsonObject dictData, Boolean blnIsChangingName)
        {
            if (!dictData.ContainsKey("result"))
            {
                return;
            }
            // "result" holds JSON as a string, so it is parsed a second time to reach the fields.
            JsonObject jsonBody = JsonParser.ParseString((dictData["result"] as JsonString).Value) as JsonObject;
            if (jsonBody.ContainsKey("sname"))
            {
                // The name changes only on a rename message and only when it differs. Listeners
                // then get a status change and DeviceNameChanged with the device as extra data.
                if (blnIsChangingName && dev.Name != jsonBody["sname"].ToString())
                {
                    dev.Name = jsonBody["sname"].ToString();
                    dev.OnDeviceStatusChanged();
                    OnCallBack(AirMsgType.DeviceNameChanged, null, dev);
                }
            }
            // NetOption is created lazily so the optional fields below always have a target. A key
            // that is absent keeps the previous value.
            if (dev.NetOption == null)
            {
                dev.NetOption = new AirNetOption();
            }
            if (jsonBody.ContainsKey("ip"))
            {
                dev.NetOption.IPAddress = jsonBody["ip"].ToString();
            }
            if (jsonBody.ContainsKey("wport"))
            {
                // The JSON number is truncated to int. For example, "wport": 8080 sets Port to
                // 8080.
                dev.NetOption.Port = (int)(jsonBody["wport"] as JsonNumber).Value;
            }
            if (jsonBody.ContainsKey("fport"))
            {
                dev.NetOption.FilePort = (int)(jsonBody["fport"] as JsonNumber).Value;
            }
            if (jsonBody.ContainsKey("notification_support"))
            {
                var notifySupport = (jsonBody["notification_support"] as JsonBoolean).Value;
                // The missing-notification guide is raised at most once while
                // mHasShowNoNotificationGuide stays true. The flag is set before the callback, so
                // later devices without support do not repeat it.
                if (!notifySupport && !mHasShowNoNotificationGuide
                    && AirHelper.CanShowNotificationServiceGuide(dev)
                    )
                {
                    mHasShowNoNotificationGuide = true;
                    OnCallBack(AirMsgType.NotificationNotSupport,dev);
                }
            }
        }
        #region 接收设备消息

        /// <summary>
        /// Only the "call_state" event type is handled, and other types fall through silently.
        /// Exceptions, including one from converting or storing the state, are logged rather than
        /// thrown.
        /// </summary>
        private void RecvCallState(JsonObject dictData, string eventType, AirDevice dev, AirMsgBase msgBase)
        {
            try
            {
                switch (eventType)
                {
                    case "call_state":
                        AirCallState cs = AirCallState.Convert(dictData);
                        this.SetAirMsgBase(msgBase, cs);
                        if (cs.Device != null) cs.Identifier = cs.Device.DeviceID;
                        if (cs != null)
                        {
                            // Call states are keyed by PID, so a new state for the same PID
                            // replaces the older one.
                            dev.CallState[cs.PID] = cs;
                            OnCallBack(AirMsgType.CallState, cs, dev);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "RecvComm");
            }
        }

        /// <summary>
        /// 解密数据
        /// </summary>
        private static void DecryptBody(JsonObject dictMsg, out bool blnDecryResult, out bool blnIsEncry)
        {
            // Defaults mean plain text: with no "etype" the type is "0", the body is left as it
            // is, blnDecryResult is true and blnIsEncry is false.
            blnDecryResult = true;
            blnIsEncry = false;
            string strEType = "0";
            if (dictMsg.ContainsKey("etype"))
            {
                strEType = dictMsg["etype"].ToString();
            }
            if (strEType != "0")
            {
                // Any etype other than "0" counts as encrypted. Only "1" (AirHelper) and "2"
                // (AirEncryption) change the string, and other values reparse the body text
                // unchanged.
                blnIsEncry = true;
                string strBody = dictMsg["body"].ToString();

                switch (strEType)
                {
                    case "1":
                        strBody = AirHelper.GetDescryptString(strBody, out blnDecryResult);
                        break;
                    case "2":
                        strBody = AirEncryption.GetInstance().DecrpytData(strBody, out blnDecryResult);
                        break;
                }
                // The body string is replaced by its parsed JSON, so callers read dictMsg["body"]
                // as an object afterwards.
                dictMsg["body"] = JsonParser.ParseString(strBody);
            }
        }
        #endregion


        #region 获取账户设备列表
        /// <summary>
        /// 获取时间戳的MD5
        /// </summary>
        private string GetTimeStampMD5()
        {
            string strTimeStampMD5 = "";
            long lTimeStamp = AirSetting.ServerTimeStamp;
            // Hashes the server timestamp plus AirSetting.Salt, then appends the plain timestamp.
            // A timestamp of 1000 gives GetHashString("1000" + Salt) + "1000".
            strTimeStampMD5 = Common.GetHashString((lTimeStamp.ToString() + AirSetting.Salt));
            return (strTimeStampMD5 + AirSetting.ServerTimeStamp.ToString());
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        private string GetUserInfo()
        {
            // Returns the decrypted device-list JSON. It returns an empty string when there is no
            // User, when the reply is empty or when anything throws, because the catch swallows
            // every exception.
            String strszJsonDevices = string.Empty;
            try
            {
                if (User != null)
                {
                    JObject jsonData = new JObject();
                    jsonData.Add("account_id", JToken.FromObject(User.ID));
                    string strData = jsonData.ToString(Formatting.Indented);
                    string encryptstrData = AirHelper.GetEncryptString(strData);
                    // The encrypted payload is upper-cased before it goes into the URL.
                    var strURL = string.Format(AirSetting.UrlGetUserInfo, encryptstrData.ToUpper());
                    string strResult = WebHelper.GetString(strURL, mSessionToken);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        strszJsonDevices = AirHelper.GetDescryptString(strResult);
                    }
                }
            }
            catch (Exception)
            {

            }
            return strszJsonDevices;
        }
        /// <summary>
        /// 更新服务器设备列表
        /// </summary>
        public void RefreshDevicesThread(EventHandler callBack)
        {
            // Allows only one refresh thread at a time. A call made while one is running is
            // ignored, and its callBack is never invoked.
            if (mThreadRefreshDevices != null && mThreadRefreshDevices.ThreadState != System.Threading.ThreadState.Stopped)
                return;
            mThreadRefreshDevices = new Thread(() =>
            {
                RefreshDevices(callBack);
            });
            mThreadRefreshDevices.IsBackground = true;
            mThreadRefreshDevices.Start();
        }

        private void RefreshDevices(EventHandler callBack)
        {
            Dictionary<string, AirDevice> devs = new Dictionary<string, AirDevice>();
            string strEncrySzDevices = GetUserInfo();
            #region
            // An empty server reply skips the update but still runs callBack. A reply that fails
            // to parse or lacks "data" returns before callBack.
            if (!strEncrySzDevices.IsEmpty())
            {
                JsonObject dictBody = JsonParser.ParseString(strEncrySzDevices);
                if (dictBody == null
                    || !dictBody.ContainsKey("data"))
                {
                    return;
                }

                // Builds the new dictionary from the server array, passing the current
                // mUser.Devices as well. The result replaces UserDevices before DeviceChanged is
                // raised.
                devs = AirDevice.Convert(
                    mUser.ID,
                    mUser.Devices,
                    dictBody["data"] as JsonArray);
                UserDevices = devs;
                OnCallBack(AirMsgType.DeviceChanged, devs);
            }
            #endregion
            if (callBack != null)
            {
                callBack(this, EventArgs.Empty);
            }
        }

        private void RefreshUserInfo(string strEncryUserInfo)
        {

            // The encrypted user info is decrypted and parsed, and the result goes to
            // mUser.UpdateUserInfo. An empty or null string changes nothing.
            if (string.IsNullOrEmpty(strEncryUserInfo))
            {
                return;
            }
            string strDesUserInfo = AirHelper.GetDescryptString(strEncryUserInfo);
            var userInfo = JsonParser.ParseString(strDesUserInfo) as JsonObject;
            mUser.UpdateUserInfo(userInfo);
        }

        #endregion

        #region 在服务器注销设备
        /// <summary>
        /// 给设备发送推送消息
        /// </summary>
        /// <param name="userId">用户Id</param>
        /// <param name="sessionToken">用户sessionToken</param>
        public bool PushUnbindToDevice(string userId, string sessionToken)
        {
            // Builds a "comm_function" message from "pc" with the "/cfunc/logout_sub_msg/" uri. It
            // is sent through UrlPushToDevice together with the user id, the public token and the
            // fixed values in the format call.
            JObject jsonMsg = new JObject();
            jsonMsg.Add("from", JToken.FromObject("pc"));
            jsonMsg.Add("deviceid", JToken.FromObject(mDeviceID));
            jsonMsg.Add("ptype", JToken.FromObject("comm_function"));
            JObject jsonBody = new JObject();
            jsonBody.Add("uri", JToken.FromObject("/cfunc/logout_sub_msg/"));
            jsonMsg.Add("body", JToken.FromObject(jsonBody));
            string strMsg = jsonMsg.ToString(Formatting.Indented);
            string strURL = string.Format(
                    AirSetting.UrlPushToDevice,
                    AirSetting.UrlPostNoPrivate(userId),
                    "garrovik",
                    userId,
                    "phone",
                    strMsg,
                    "7200",
                    GetPubToken(userId));
            string strResult = WebHelper.GetString(strURL, sessionToken);
            // The server reply is not inspected, so a call that completes without throwing returns
            // true.
            return true;
        }
        #endregion

        /// <summary>
        /// 异步下载图标
        /// </summary>
        public void DownloadDeviceIcon(AirDevice device, EventHandler<AirDeviceIconArgs> callback)
        {
            string strIconUrl = device.PictureUrl;
            // The icon URL is the device's PictureUrl with "-s.png" appended, and the file is
            // saved in the device-image cache under the device ID.
            strIconUrl += "-s.png";
            string strSaveFile = Path.Combine(Folder.CacheDeviceImageFolder, device.DeviceID);

            // The download runs on the calling thread, and callback is raised only when
            // DownloadFileForSync reports success.
            if (Http.GetInstance().DownloadFileForSync(strIconUrl, strSaveFile))
            {
                if (callback != null)
                {
                    callback(this, new AirDeviceIconArgs(device, strSaveFile));
                }
            }
        }
        #region 黑白名单

        public void UpdateAppBlacklist(List<AirNotify> notifys, List<AirNotify> addItems, List<AirNotify> delItems)
        {
            // Runs the server update on a background thread, so the caller returns before the
            // result is known.
            Thread thread = new Thread(() =>
            {
                this._UpdateAppBlacklist(notifys, addItems, delItems);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Works out which blacklisted apps the server still needs to add or remove. Local states
        /// 0, 1 and 2 are the synced list, unsent additions and unsent deletions, as
        /// _UpdateAppBlacklist writes them on failure. Entries are matched by ApkID only.
        /// </summary>
        public void UpdateAppBlacklist()
        {
            try
            {
                if (this.Invalid()) return;

                Dictionary<string, AirNotify> normalBlacklist = AirNotifyDB.GetInstance().GetBlacklistFromLocal(User.ID, 0);
                Dictionary<string, AirNotify> addBlacklist = AirNotifyDB.GetInstance().GetBlacklistFromLocal(User.ID, 1);
                Dictionary<string, AirNotify> delBlacklist = AirNotifyDB.GetInstance().GetBlacklistFromLocal(User.ID, 2);

                List<AirNotify> lstNew = new List<AirNotify>();
                List<AirNotify> lstDel = new List<AirNotify>();
                List<AirNotify> currBlacks = new List<AirNotify>();


                var appBlacklist = AirConfig.GetInstance().AppBlacklist.Values;
                // The current blacklist is every config entry whose State is true.
                currBlacks = appBlacklist.Where((aa) =>
                {
                    bool isBlacklist = true;
                    return aa.State == isBlacklist;
                }).ToList();

                //add list
                lstNew.AddRange(
                    currBlacks
                    .Where(aa => !normalBlacklist.ContainsKey(aa.ApkID))
                    .ToArray()
                    );

                // Unsent deletions are kept only if the app was not just re-blacklisted. For
                // example, with synced {A,B}, current {B,C}, pending add {D} and pending delete
                // {C,E}, lstNew is {C}, so only E survives here.
                AirNotify[] theNewForDel = delBlacklist.Values
                    .Where(aa => !lstNew.Contains<AirNotify>(aa, Equality<AirNotify>.CreateComparer(p => p.ApkID)))
                    .ToArray();
                // Synced apps that are no longer blacklisted must be deleted. In the example that
                // is A, because B is still current.
                lstDel.AddRange(normalBlacklist.Values.Where((aa) =>
                {
                    return !currBlacks.Contains(aa, Equality<AirNotify>.CreateComparer(p => p.ApkID));
                }).ToArray());
                // Unsent additions are kept only if they are not being deleted now. In the example
                // D stays, so the final add list is {C,D} and the delete list is {A,E}.
                AirNotify[] theNewForAdd = addBlacklist.Values
                    .Where(aa => !lstDel.Contains<AirNotify>(aa, Equality<AirNotify>.CreateComparer(p => p.ApkID)))
                    .ToArray();
                lstNew.AddRange(theNewForAdd);
                lstDel.AddRange(theNewForDel);

                // The server is contacted only when something changed. The current blacklist goes
                // along as the list to store once the update succeeds.
                if (lstNew.Count > 0 || lstDel.Count > 0)
                {
                    UpdateAppBlacklist(currBlacks, lstNew, lstDel);
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, not the exception message.
                Common.LogException(e.StackTrace, "NotifiyRecordsController.updateAppBlacklist");
            }
        }
        /// <summary>
        /// 添加黑白名单
        /// </summary>
        private void _UpdateAppBlacklist(List<AirNotify> notifys, List<AirNotify> addItems, List<AirNotify> delItems)
        {
            try
            {
                string strSzApkIDs = string.Empty;
                string strSzDelApkIDs = string.Empty;
                var jsonApps = new JsonObject();

                foreach (var blackelement in addItems)
                {
                    // The display name is AppInfo.Name when AppInfo is present, otherwise the
                    // notification Title.
                    if (blackelement.AppInfo != null)
                    {
                        jsonApps.Add(blackelement.ApkID, blackelement.AppInfo.Name);
                    }
                    else
                    {
                        jsonApps.Add(blackelement.ApkID, blackelement.Title);
                    }
                }
                strSzApkIDs = JsonParser.SaveString(jsonApps);
                // Deletions {A,E} become "A,E", and an empty list becomes an empty string.
                strSzDelApkIDs = string.Join(",", delItems.Select(aa => aa.ApkID).ToArray());

                JObject jsonObj = new JObject();
                jsonObj.Add("account_id", JToken.FromObject(mUser.ID));
                jsonObj.Add("add", JToken.FromObject(strSzApkIDs));
                jsonObj.Add("del", JToken.FromObject(strSzDelApkIDs));

                string strMsg = jsonObj.ToString(Formatting.Indented);
                string strEncryData = AirHelper.GetEncryptString(strMsg);
                var strURL = string.Format(
                    AirSetting.UrlUpdateBlacklist,
                    strEncryData);

                string strResult = WebHelper.GetString(strURL, mSessionToken);
                var jsonRsponse = JsonParser.ParseString(strResult);
                // A reply that cannot be parsed or has no "code" returns here, so local storage is
                // left as it was.
                if (jsonRsponse == null || !jsonRsponse.ContainsKey("code"))
                {
                    return;
                }
                // Code 1 is success, and only then is the full current list stored as the synced
                // blacklist.
                bool success = ((jsonRsponse["code"] as JsonNumber).Value == 1);
                if (success && notifys != null)
                {
                    AirNotifyDB.GetInstance().UpdateBlacklist(notifys, mUser.ID);
                }
                else
                {
                    // On a failure code the work is kept for the next reconciliation. Current apps
                    // that were not being added are stored as state 0, and the additions and
                    // deletions are stored as states 1 and 2.
                    List<AirNotify> normalBack = notifys.Where((aa) =>
                    {
                        return !addItems.Contains(aa, Equality<AirNotify>.CreateComparer(p => p.ApkID));
                    }).ToList();
                    AirNotifyDB.GetInstance().UpdateBlacklist(normalBack, mUser.ID, 0);
                    AirNotifyDB.GetInstance().UpdateBlacklist(addItems, mUser.ID, 1);
                    AirNotifyDB.GetInstance().UpdateBlacklist(delItems, mUser.ID, 2);
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "AirSocket.AddApkOfBlack");
            }
        }
        /// <summary>
        /// 下载应用图标
        /// </summary>
        public void DownloadAppIcon(string objApkID, string imgFile, EventHandler callBack)
        {
            try
            {
                if (objApkID == null)
                {
                    return;
                }
                string strApkID = objApkID.ToString();
                string strUtl = string.Format(AirSetting.UrlAppIcon, strApkID, mUser.Country);
                string strResult = WebHelper.GetString(strUtl, mSessionToken);
                JsonObject dictBody = JsonParser.ParseString(strResult) as JsonObject;
                if (dictBody == null || !dictBody.ContainsKey("data"))
                {
                    return;
                }
                // "data" holds JSON text, so it is parsed a second time. A missing "data" or an
                // unparseable value returns without a callback.
                string strDataBody = dictBody["data"].ToString();
                JsonObject jsonData = JsonParser.ParseString(strDataBody) as JsonObject;
                if (jsonData == null)
                {
                    return;
                }
                string strIconUrl = string.Empty;
                if (jsonData.ContainsKey("px68"))
                {
                    strIconUrl = jsonData["px68"].ToString();
                }
                // callBack runs whenever a non-empty "px68" URL was found, whatever
                // DownloadFileForSync returned.
                if (!string.IsNullOrEmpty(strIconUrl))
                {
                    Http.GetInstance().DownloadFileForSync(strIconUrl, imgFile);

                    if (callBack != null)
                    {
                        callBack(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "AirSocket.DownloadAppIcon");
            }
        }
        #endregion

        //注册账号
        public void Register(
            string acct, string pwd, string nickname, string strCaptcha, string strPhpsessid, bool isThirdParty)
        {
            try
            {
                // A registration already in progress makes this call return without doing
                // anything. The catch ignores any error from the check and goes on to start a new
                // thread.
                if (mThreadRegister != null && mThreadRegister.ThreadState != System.Threading.ThreadState.Stopped)
                    return;
            }
            catch
            {
            }
            // The arguments reach ThreadRegister through the closure, so each thread keeps its own
            // copy of the values.
            mThreadRegister = new Thread(() =>
                {
                    ThreadRegister(acct, pwd, nickname, strCaptcha, strPhpsessid, isThirdParty);
                });
            mThreadRegister.IsBackground = true;
            mThreadRegister.Start();
        }
        public void Login(string acct, string pwd)
        {
            try
            {
                // A login already in progress causes an early return. mAcct and mPwd are then left
                // unchanged, so the running login keeps its own credentials.
                if (mThreadLogin != null && mThreadLogin.ThreadState != System.Threading.ThreadState.Stopped)
                    return;
            }
            catch (Exception ex)
            {
                Common.LogException("AirSocket.Login=" + ex.Message);
            }
            // ThreadLogin takes no parameters and reads the credentials from these fields, so they
            // must be set before the thread starts.
            mAcct = acct;
            mPwd = pwd;

            mThreadLogin = new Thread(() =>
            {
                ThreadLogin();
            });
            mThreadLogin.IsBackground = true;
            mThreadLogin.Start();
        }

        public void Logout()
        {
            try
            {
                // Clears the device ID and marks the push connection as dropped first. The network
                // handler is removed next, so a network change during teardown does not start new
                // work.
                mDeviceID = string.Empty;
                mPushConnectState = AirPushConnectState.NotConnected;
                // Removing a new delegate instance works because delegates compare equal when
                // their target and method match.
                SCNetworkReachability.GetInstance().NetworkConnectChange -= new System.EventHandler(networkConnectChange);
                var closingUser = mUser;
                Thread thrClose = new Thread(() =>
                {
                    // The remote-listen stop runs on a background thread and uses the user
                    // captured before mUser is set to null further down.
                    if (closingUser != null)
                        StopRemoteListen(closingUser.ID, closingUser.SessionToken);
                });
                thrClose.IsBackground = true;
                thrClose.Start();
                // Each wake-up thread is aborted in its own try, so one failure does not leave the
                // others running. The dictionary is cleared afterwards.
                foreach (Thread item in mDictThreadWakeup.Values)
                {
                    try
                    {
                        if (item != null && item.ThreadState != System.Threading.ThreadState.Stopped)
                        {
                            item.Abort();
                        }
                    }
                    catch (Exception e)
                    {
                        Common.LogException(e.ToString(), "AirSocket.Logout.mDictThreadWakeup.Abort");
                    }
                }
                mDictThreadWakeup.Clear();
                AirSocketDeviceLAN.ClearWebSoketEvents();
                try
                {
                    // Aborts a login that is still running so it cannot finish after logout.
                    if (mThreadLogin != null && mThreadLogin.ThreadState != System.Threading.ThreadState.Stopped)
                    {
                            mThreadLogin.Abort();
                    }
                }
                catch (Exception e)
                {
                    Common.LogException(e.ToString(), "AirSocket.Logout.mThreadLogin.Abort");
                }
                try
                {
                    // Closes every WAN WebSocket and then clears the dictionary. An exception from
                    // one Close is caught once, outside the loop, and skips both the remaining
                    // closes and the Clear.
                    foreach (WebSocket item in mDictWebSocketWAN.Values)
                    {
                        item.Close();
                    }
                    mDictWebSocketWAN.Clear();
                }
                catch (Exception e)
                {
                    Common.LogException(e.ToString(), "AirSocket.Logout.mDictWebSocketWAN");
                }
                try
                {
                    // The file server is looked up with mUser, so this must run before mUser is
                    // set to null below.
                    AirFileServer.Instances(mUser).Stop();
                }
                catch (Exception e)
                {
                    Common.LogException(e.ToString(), "AirSocket.Logout.StopAirFileServer");
                }
                
                mUser = null;
                mPushPingMgr.Stop();
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.Logout");
            }
        }
    }
}
