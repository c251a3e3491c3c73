using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Threading;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;
using WebSocket4Net;
using quameVik.Android;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        #region bonjour keys

        // The type under which this machine publishes itself (CreateBonjourPublish), searched for
        // in the local domain.
        const string BonjourServerType = "_garrovikdesktop._tcp.";

        const string DomainType = "local.";

        // The keys of the TXT record that CreateBonjourPublish writes; the same keys name the
        // fields of the nearby-device search.
        const string BonjourDeviceID = "deviceid";

        const string BonjourDeviceName = "devicename";

        const string BonjourDeviceType = "devicetype";

        const string BonjourVersion = "versionnumber";

        const string BonjourDeviceIp = "wlanip";

        const string BonjourPort = "filestransferport";

        const string BonjourAccountId = "accountid";

        const string BonjourNickName = "nickname";

        const string BonjourEmail = "account";

        const string BonjourModel = "model";

        #endregion

        /// <summary>
        /// The keys of the pushed messages already handled (device ID + module + controlMode), so
        /// that a message sent twice is handled once.
        /// </summary>
        List<string> RecvMsgIds = new List<string>();

        /// <summary>
        /// Locks the lists that the notification comparisons fill.
        /// </summary>
        object lck = new object();

        /// <summary>
        /// The push server to connect to; empty lets ConnectPushServer choose from the push URLs.
        /// </summary>
        string Server_IP = string.Empty;

        /// <summary>
        /// The login step that failed last, with its details; sent with the next login stats.
        /// </summary>
        AirErrorCode LastLoginStep = AirErrorCode.Success;

        string LastLoginStepMsg = string.Empty;

        string LastLoginStepArgs = string.Empty;

        #region devices

        /// <summary>
        /// The devices of the signed-in account.
        /// </summary>
        List<AirDevice> MyConnectedDevices {
            get { return UserDevices.ToList(); }
        }

        List<AirFriend> MyConnectedFriends {
            get { return Friends.ToList(); }
        }

        List<AirDevice> AllConnectedDevices {
            get { return UserDevices.ToList(); }
        }

        List<AirDevice> UpdateArrayDevice()
        {
            return UserDevices.ToList();
        }

        /// <summary>
        /// The account's device list from the server, as its JSON text (empty on failure).
        /// </summary>
        string DeviceInfo()
        {
            var result = WebHelper.Share.GetString(WebHelper.Share.AppendBasicInfoToUrl(AirSetting.UrlGetUserInfo, true, true), token);
            if (!result.NoError) {
                Log.Information("DeviceInfo: {0}, {1}", result.ReturnCode, result.Message);
                return string.Empty;
            }
            return result.ToString();
        }

        /// <summary>
        /// The link state of the account's devices from the server, as its JSON text (empty on
        /// failure).
        /// </summary>
        string getDeviceStatus()
        {
            var result = WebHelper.Share.GetString(WebHelper.Share.AppendBasicInfoToUrl(AirSetting.UrlGetConnectStatus, true, true), token);
            if (!result.NoError) {
                Log.Information("getDeviceStatus: {0}, {1}", result.ReturnCode, result.Message);
                return string.Empty;
            }
            return result.ToString();
        }

        /// <summary>
        /// Whether the device list is being refreshed (RefreshDevicesThread).
        /// </summary>
        public bool IsRefreshDevices {
            get { return ThreadManager.Shares.IsAlive("RefreshDevicesThread"); }
        }

        void refreshUserDeviceDic(List<AirDevice> devices)
        {
            // The account's device lookup is its Devices list, which UserDevices replaces next;
            // devices that stay get their new data here.
            foreach (var dev in devices) {
                var old = UserDevices.Find(a => a.DeviceID == dev.DeviceID);
                if (old != null && old != dev) {
                    dev.Status = old.Status;
                }
            }
        }

        /// <summary>
        /// Refreshes the status of the account's devices on a worker thread.
        /// </summary>
        public void RefreshDeviceStatus()
        {
            ThreadManager.Shares.Add("RefreshDeviceStatus", checkDeviceStatus);
        }

        void DoRefreshDeviceTask()
        {
            DevicesInfo(null);
        }

        void CheckAllDeviceStatus(bool needClearReconnectCount, bool notifyDevicesChanged)
        {
            if (needClearReconnectCount) {
                reconnectCount = 0;
            }
            CheckConnectedDevicesStatus(null, null, false, true, true);
            if (notifyDevicesChanged) {
                OnCallBack(AirMsgType.DeviceChanged, UserDevices);
            }
        }

        void DoCheckDevicesStatus(Action callBack, bool refreshDeviceStatus, bool allowCheckDeviceStatus)
        {
            if (allowCheckDeviceStatus) {
                CheckConnectedDevicesStatus(null, null, refreshDeviceStatus, true, true);
            }
            callBack?.Invoke();
        }

        bool TryLinkDeviceForInterface(AirDevice dev)
        {
            return LinkDevice(dev, false, AirLinkDeviceType.Interface, "TryLinkDeviceForInterface");
        }

        /// <summary>
        /// Marks every device of the account as offline (on logout).
        /// </summary>
        void ResetAllDeviceStatus()
        {
            foreach (var dev in UserDevices.ToArray()) {
                dev.Status = AirDeviceStatus.OffLine;
                dev.PipeWebSocket?.Close("ResetAllDeviceStatus");
            }
        }

        void HandleDeviceOffLine(AirDevice dev)
        {
            Log.Information("device offline: {0}", dev.Info);
            dev.Status = AirDeviceStatus.OffLine;
            dev.PipeWebSocket?.Close("HandleDeviceOffLine");
            OnCallBack(AirMsgType.DeviceOffLine, dev);
        }

        /// <summary>
        /// The device was unpaired or unlinked from elsewhere: it leaves the account's list.
        /// </summary>
        void UnPairAirDevice(AirDevice dev, JsonObject dict, bool isUnpair, string action)
        {
            Log.Information("{0}: {1}, state: {2}", action, dev.Info, dict.GetString("state", false));
            if (isUnpair) {
                var devices = UserDevices.ToList();
                devices.RemoveAll(a => a.DeviceID == dev.DeviceID);
                UserDevices = devices;
                EventBus.Shares.Post(new UnbindDeviceEventArgs(dev));
                OnCallBack(AirMsgType.DeviceChanged, devices);
            } else {
                // An unlinked device stays in the list and is not taken offline; only its pipe goes.
                dev.PipeWebSocket?.Close(action);
                OnCallBack(AirMsgType.DevicePipeBreak, dev);
            }
        }

        /// <summary>
        /// Tip-count form of the online check: the counts of the device are shown again.
        /// </summary>
        void AskDeviceIsOnlineExpiredCount(AirDeviceStatusArgs e)
        {
            OnTipCountChanged(AirMsgType.TipCountChange, e.MsgType, e.Device);
        }

        /// <summary>
        /// A device that has not answered for a while is linked again, in the background.
        /// </summary>
        void AskDeviceIsOnlineExpired(AirDeviceStatusArgs e)
        {
            if (e.Device == null) {
                return;
            }
            LinkDevice(e.Device, true, AirLinkDeviceType.HeartbeatFailed, "AskDeviceIsOnlineExpired", true);
        }

        #endregion

        #region login

        /// <summary>
        /// Reports a login step (stats); a failed step is also remembered for the next report.
        /// </summary>
        private void OnCallBackForLogin(AirUser user, string loginStep, AirErrorCode errorCode, string errorInfo, string callType, bool isAuto)
        {
            if (errorCode != AirErrorCode.Success) {
                SetLastLoginStep(errorCode, errorInfo, callType);
            }
            AfterLoginSent(user, loginStep, errorCode, errorInfo, callType, isAuto);
        }

        /// <summary>
        /// A login that returned no session: reported, and the login fails.
        /// </summary>
        private void OnCallBackForLogin(AirErrorCode errorCode, string errorInfo, string sessionToken)
        {
            OnCallBackForLogin(null, "0", errorCode, errorInfo, sessionToken, false);
            OnCallBackForLogin(AirMsgType.UserLoginFailed, (int)errorCode);
        }

        /// <summary>
        /// A login that succeeded (Login): the user is signed in, and the clipboard watch (which
        /// Logout stops), the push channel, the device list and the friend list start.
        /// </summary>
        public void OnCallbackForLogin(AirUser user)
        {
            OnCallBackForLogin(user, "1", AirErrorCode.Success, "", "", false);
            OnCallBackForLogin(AirMsgType.UserLoginSuccess, user);
            init();
            LoginSuccess();
            StartPushServer();
            RefreshDevicesThread(null);
            // The friends, which the user state awaits beside the devices (AirUserStateEnum.AfterGetFriend).
            GetFriendsThread();
        }

        /// <summary>
        /// A login reply with a code other than 1: the socket state and the login event tell
        /// why.
        /// </summary>
        void process_login_error(int code)
        {
            Log.Information("[AirSocket] Login fail, code = {0}", code);
            SocketState = GarroVikStateEnum.None;
            OnCallBackForLogin(null, code.ToString(), code == -2 || code == -3 ? AirErrorCode.UserNameOrPwdError : AirErrorCode.Signin, "", "", false);
            switch (code) {
                case -2:
                    OnCallBackForLogin(AirMsgType.UserLoginAccountDoesnotExist);
                    break;
                case -3:
                    OnCallBackForLogin(AirMsgType.UserLoginPasswordIsNotCorrect);
                    break;
                case -4:
                    OnCallBackForLogin(AirMsgType.UserLoginTokenInvalid);
                    break;
                case -5:
                    OnCallBackForLogin(AirMsgType.UserLoginFailedCountNimiety);
                    break;
                default:
                    OnCallBackForLogin(AirMsgType.UserLoginFailed, code);
                    break;
            }
        }

        void SetLastLoginStep(AirErrorCode code, string errMsg, string args)
        {
            LastLoginStep = code;
            LastLoginStepMsg = errMsg ?? string.Empty;
            LastLoginStepArgs = args ?? string.Empty;
            Log.Information("LastLoginStep: {0} {1} {2}", code, LastLoginStepMsg, LastLoginStepArgs);
        }

        /// <summary>
        /// The token that the phone checks in /checklogin: the account's session token.
        /// </summary>
        string GetCheckLoginToken(AirDevice dev, string fromModule)
        {
            Log.Debug("GetCheckLoginToken from {0}: {1}", fromModule, dev?.Info);
            return WebHelper.Share.UrlEncode(token);
        }

        /// <summary>
        /// 1: the phone shows its alert for the new connection.
        /// </summary>
        int GetDisplayAlert()
        {
            return 1;
        }

        #endregion

        #region push

        /// <summary>
        /// Registers this PC with the server (AirDataCollector task).
        /// </summary>
        bool RegisterPC(object objData)
        {
            string result, errMsg;
            bool ok = TryRegisterPC(out result, out errMsg);
            if (!ok) {
                Log.Information("RegisterPC failed: {0} {1}", result, errMsg);
            }
            return ok;
        }

        /// <summary>
        /// The account's token, sent with the push socket's handshake.
        /// </summary>
        string GetAppToken()
        {
            return user?.JToken ?? "";
        }

        string GetSignature(string acctKey)
        {
            return GetValidateCode(acctKey);
        }

        string GetAccountSign(string accountId)
        {
            return GetValidateCode(accountId);
        }

        void ShutdownPushWatch()
        {
            CancelCheckNetwork();
        }

        /// <summary>
        /// Starts pinging the devices through the push server (a new ping manager replaces the
        /// old one).
        /// </summary>
        void StartPushPing()
        {
            if (PushPingMgr != null) {
                PushPingMgr.Stop();
            }
            PushPingMgr = new DevicePushPingMgr(PushConfig, this);
            PushPingMgr.Start();
        }

        /// <summary>
        /// Stops the timer that checks an opened push socket.
        /// </summary>
        void CancelCheckNetwork()
        {
            StopOpenTimer();
        }

        void CloseWebSocket(object sender)
        {
            SafeCloseWebSocket(sender as WebSocket);
        }

        void SafeCloseWebSocket(WebSocket socket)
        {
            if (socket == null) {
                return;
            }
            try {
                socket.Opened -= OnWsOpened;
                socket.Closed -= OnWsClosed;
                socket.Error -= OnWsError;
                socket.MessageReceived -= OnWsMessageReceived;
                socket.DataReceived -= OnWsDataReceived;
                socket.Close();
            } catch (Exception ex) {
                Log.Warning(ex, "SafeCloseWebSocket");
            }
            if (xSocket == socket) {
                xSocket = null;
            }
        }

        /// <summary>
        /// Sends a push-URL failure to the error stats.
        /// </summary>
        void UrlReport(AirErrorCode code, string errMsg, string args)
        {
            OnWebSocketError(code, errMsg, string.IsNullOrEmpty(args) ? AirSetting.UrlPush : args);
        }

        void SendPCLoginStat(AirUser user, string loginStep, AirErrorCode code, string errMsg, string args, bool isAuto)
        {
            AfterLoginSent(user, loginStep, code, errMsg, args, isAuto);
        }

        void RequestServerListByCacheAsync()
        {
            ThreadManager.Shares.Add("RequestServerListByCache", () => RestartPushListen(false, "RequestServerListByCache"));
        }

        void LogoutPush(string accountId, string pushDeviceId, string sessionToken, string jtoken)
        {
            Log.Information("LogoutPush: {0}, {1}", accountId, pushDeviceId);
            StopRemoteListen(null);
            if (PushPingMgr != null) {
                PushPingMgr.Stop();
                PushPingMgr = null;
            }
        }

        /// <summary>
        /// A message from the push server's offline list, handled as if pushed now.
        /// </summary>
        void OnSocketWriteData(JsonObject obj, string fromModule)
        {
            Log.Debug("OnSocketWriteData from {0}", fromModule);
            RecvedMsg(obj.ToSaveString());
        }

        /// <summary>
        /// Whether a server reply reports success (code 1).
        /// </summary>
        bool CheckStatSuccess(string strResult, string funcName)
        {
            bool ret = false;
            try {
                JsonObject json = JsonParser.ParseString(strResult);
                if (json != null && json.ContainsKey("code")) {
                    ret = json.GetInt("code") == 1;
                    if (!ret && json.ContainsKey("msg")) {
                        Log.Information("{0} msg = {1}", funcName, json.GetString("msg"));
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, funcName);
            }
            return ret;
        }

        #endregion

        #region device commands

        bool ParseSimpleResult(AirDevice dev, string strCommand)
        {
            ExecuteResult res = GetDataFromPhone(dev, strCommand);
            if (res.Code == -800) {
                ShowNotPermissionsNotify();
            } else if (res.Code == -900) {
                ShowNotRemoteAccessNotify();
            }
            if (res.Code != 1) {
                Log.Information("{0}: {1}", strCommand, res.Message);
                return false;
            }
            string jsonstr = JSonHelper.GetJsonContent(res.ToString(), dev);
            JsonObject json = JsonParser.ParseString(jsonstr);
            return json == null || !json.ContainsKey("result") || json["result"].ToString() == "ok" || json.GetInt("result") == 1;
        }

        bool ExecuteCallCommand(AirDevice dev, string strCommand)
        {
            return ParseSimpleResult(dev, strCommand);
        }

        bool ExecuteCallCommandByPush(AirDevice dev, JObject jo, string innerSendString, bool isEnc)
        {
            return SendMsgApnsPush(dev, jo, innerSendString, 0, isEnc);
        }

        bool SendDeviceRequest(AirDevice dev, JObject para, string innerSendString, int intExpire, bool isEnc)
        {
            return SendMsgApnsPush(dev, para, innerSendString, intExpire, isEnc);
        }

        /// <summary>
        /// Pings the device through the push server (DevicePushPingMgr); the last ping of a round
        /// carries the offline expiry.
        /// </summary>
        public bool SendPushPingCmd(AirDevice dev, int intExpire = 0)
        {
            if (user == null) {
                Log.Information("SendPushPingCmd: no user");
                return false;
            }
            Log.Debug("SendPushPingCmd->dev={0}", dev.Name);
            JObject dictCmd = new JObject();
            dictCmd.Add("uri", "/cfunc/login_sub_msg/");
            dictCmd.Add("pid", DateTimeHelper.CurrentUnixSeconds);
            dictCmd.Add("channel_id", user.AccountId);
            dictCmd.Add("pub_key", AirEncryption.Shares.PublicKey);
            return SendDeviceRequest(dev, dictCmd, "comm_function", intExpire, false);
        }

        /// <summary>
        /// An SMS command: 1 when the phone answered, else its error code.
        /// </summary>
        int sendDataWithParamForSMSOP(AirDevice dev, string strCommand)
        {
            ExecuteResult er = GetDataFromPhone(dev, strCommand);
            if (er.Code != 1) {
                Log.Information("{0}: {1}", strCommand, er.Message);
            }
            return er.Code;
        }

        #endregion

        #region pushed messages

        /// <summary>
        /// A message that the server pushes to this account (it has a type): handed to the
        /// handler of its kind.
        /// </summary>
        void HandleMyselfTypeMsg(JsonObject dict)
        {
            string type = dict.GetString("type", false);
            string deviceId = dict.ContainsKey("device_id") ? dict.GetString("device_id", false) : dict.GetString("deviceid", false);
            AirDevice dev = deviceId.IsEmpty() ? null : UserDevices.Find(a => a.DeviceID.Compare(deviceId));
            Log.Debug("HandleMyselfTypeMsg: {0}, {1}", type, deviceId);
            if (type.Compare("backpush/parse/clipboard")) {
                HandleNotifyClipboard(dict);
            } else if (dict.ContainsKey("action")) {
                HandleForAzureStream(dict, dev);
            } else if (dict.ContainsKey("reset_pushwebsocket")) {
                HandleInnerPush(dict);
            } else if (dict.ContainsKey("msgType")) {
                SetPushConfig(dict);
            } else if (dict.GetObject("content") != null && type.Contains("invite")) {
                HandleTeamInviteMsg(dict);
            } else {
                Log.Information("HandleMyselfTypeMsg: type not handled: {0}", type);
            }
        }

        /// <summary>
        /// The signed-in user, under the name that RecvMsg uses.
        /// </summary>
        AirUser UserManager {
            get { return user; }
        }

        /// <summary>
        /// This PC's push device ID and name, sent with the error stats.
        /// </summary>
        string mDeviceID {
            get { return KGarroVikID; }
        }

        string mDeviceName {
            get { return SeldeVia.Common.GetComputerName(); }
        }

        /// <summary>
        /// Reads how a pushed message came: offlineType other than 0 means it was kept while the
        /// device was offline; a message whose time is more than a minute old is not current. A
        /// current message from a device shows that the device is on.
        /// </summary>
        void HandleDeviceStatus(JsonObject root, AirDevice device, out bool isOfflinePush, out bool isCurTime, out int offlineType)
        {
            offlineType = root.GetInt("offlineType");
            isOfflinePush = offlineType != 0;
            long time = root.GetLong("time");
            isCurTime = time == 0 || Math.Abs(DateTimeHelper.CurrentUnixMilliseconds - time) <= 60000;
            if (device != null && isCurTime && !isOfflinePush) {
                device.IsBattery_Offline = false;
            }
        }

        /// <summary>
        /// Records the arrival of a pushed message: current ones as received, the others as kept
        /// offline.
        /// </summary>
        void ReturnResponse(bool isCurTime, bool isOfflinePush, JsonObject dict, JsonObject root, int length)
        {
            if (isCurTime && !isOfflinePush) {
                return;
            }
            Log.Debug("RecvMsg: offline push {0}, current {1}, length {2}", isOfflinePush, isCurTime, length);
        }

        /// <summary>
        /// A response (its head as JSON text) to a request sent to a device.
        /// </summary>
        void HandleResponse(string headJson)
        {
            JsonObject head = JsonParser.ParseString(headJson);
            if (head == null) {
                return;
            }
            string devID = head.GetString("devID");
            AirDevice device = devID.IsEmpty() ? null : UserDevices.Find(a => a.DeviceID.Compare(devID));
            if (device != null) {
                RecvResponse(device, head);
            }
        }

        void ResponseMsg(JsonObject head, AirDevice device)
        {
            if (device != null) {
                RecvResponse(device, head);
            }
        }

        void ParsePayload(JsonObject root)
        {
            ParseContent(root.GetObject("payload") ?? root, "payload");
        }

        void ParseNotice(JsonObject head, AirDevice device, AirMsgBase msg)
        {
            HandleNotifyMessage(head, "message", device, msg, 0);
        }

        /// <summary>
        /// A description pushed from the web (its kind is msg.PType), handled as a web push.
        /// </summary>
        void ParseDescInsert(JsonObject head, AirMsgBase msg)
        {
            HandleWebPush(head, msg);
        }

        /// <summary>
        /// A device's battery message: shown as its power-saving state.
        /// </summary>
        void ParseBatteryInfo(JsonObject head)
        {
            if (head == null) {
                return;
            }
            string devID = head.GetString("devID");
            AirDevice device = devID.IsEmpty() ? null : UserDevices.Find(a => a.DeviceID.Compare(devID));
            if (device != null) {
                OnCallBack(AirMsgType.DevicePowerSavingMode, head, device);
            }
        }

        void ParseHeadMessage(JsonObject head)
        {
            HandleMyselfTypeMsg(head);
        }

        void ParseCmdMessage(JsonObject head)
        {
            HandleForAzureStream(head, null);
        }

        /// <summary>
        /// A device's notification, call or SMS result; value names its kind.
        /// </summary>
        void HandleModuleNotify(JsonObject data, string value, AirDevice device, AirMsgBase msg)
        {
            HandleNotifyMessage(data, value, device, msg, 0);
            HandleCallState(data, value, device, msg);
            HandleSmsResult(data, value, device, msg);
        }

        void HandleModuleEvent(JsonObject data, string value, AirDevice device, AirMsgBase msg)
        {
            HandleCallActionResult(data, device, msg);
        }

        /// <summary>
        /// A device going offline, or coming back.
        /// </summary>
        void HandleModuleStatus(JsonObject data, string value, AirDevice device, AirMsgBase msg, int offlineType)
        {
            if (value.Compare("offline")) {
                HandleDeviceOffLine(device);
            } else {
                OnDeviceTransStatusChange(new AirDeviceStatusArgs(device, device.Status));
            }
        }

        void HandleModuleData(JsonObject data)
        {
            HandleNotifyClipboard(data);
        }

        void HandleModuleValue(JsonObject data, string value, AirDevice device)
        {
            OnParseFormatCommand(data, value, device);
        }

        void HandleModuleDevice(JsonObject data, AirDevice device)
        {
            RecvResponse(device, data);
        }

        #endregion

        #region notifications

        /// <summary>
        /// The apps whose notifications the account blocks, as the server last confirmed them.
        /// </summary>
        Dictionary<string, AirNotify> NormalBlacklist {
            get { return AirNotifyDB.Instance.GetBlacklistFromLocal(user?.AccountId ?? "", 0); }
        }

        /// <summary>
        /// The apps blocked now on this PC.
        /// </summary>
        List<AirNotify> CurrBlacklist {
            get { return AirConfig.Shares.AppBlacklist.Values.Where(aa => aa.State).ToList(); }
        }

        /// <summary>
        /// The device's notifications changed: the blocked apps among them are saved to the
        /// server.
        /// </summary>
        void UpdateNotificationWithDevice(AirDevice dev, List<AirNotify> notifys, List<AirNotify> addItems, List<AirNotify> delItems)
        {
            UpdateAppBlacklist(notifys, addItems ?? new List<AirNotify>(), delItems ?? new List<AirNotify>());
        }

        bool ClearNotification(AirDevice dev)
        {
            return ClearAllNotification(dev);
        }

        #endregion

        #region text and team messages

        public void OnTextCallBack(TaskInfo task)
        {
            TextCallback?.Invoke(task, EventArgs.Empty);
        }

        void ShowTeamInvite(JsonObject content)
        {
            if (content == null) {
                return;
            }
            OnCallBack(AirMsgType.FriendAddNew, content);
        }

        /// <summary>
        /// Team invites not answered in time are dropped: the friend list is asked for again.
        /// </summary>
        void CheckTeamInviteAgreeTimeOut()
        {
            SpinWait.SpinUntil(() => false, 60000);
            GetFriendsThread();
        }

        #endregion

        #region app state

        /// <summary>
        /// The app went to the background: later push connections use the URL push-back when
        /// asked to.
        /// </summary>
        void AppEnterBackground(string accountId, bool useUrlPushBack)
        {
            Log.Information("AppEnterBackground: {0}, {1}", accountId, useUrlPushBack);
            UseUrlPushBack = useUrlPushBack;
        }

        /// <summary>
        /// The app is in front again: a push socket that is not connected is started again.
        /// </summary>
        void AppEnterForeground()
        {
            Log.Information("AppEnterForeground: {0}", PushConnectState);
            if (user != null && PushConnectState != AirPushConnectState.Connected) {
                StartPushServer(true, UseUrlPushBack);
            }
        }

        #endregion

        /// <summary>
        /// The SSL version that a LAN request names to the phone.
        /// </summary>
        enum SSLProtocol
        {
            Default,
            TLSv1_2
        }

        /// <summary>
        /// Form data for the requests to the phone.
        /// </summary>
        static class HttpUtility
        {
            public static string ToQueryString(NameValueCollection postData, AirDevice dev)
            {
                if (postData == null) {
                    return string.Empty;
                }
                return string.Join("&", postData.AllKeys.Select(key => string.Format("{0}={1}", Uri.EscapeDataString(key ?? ""), Uri.EscapeDataString(postData[key] ?? ""))));
            }

            public static byte[] ToPostBytes(NameValueCollection postData, AirDevice dev)
            {
                return Encoding.UTF8.GetBytes(ToQueryString(postData, dev));
            }
        }

        /// <summary>
        /// A cloud file pushed to this account (AddCloudTask): the device it comes from and its
        /// task.
        /// </summary>
        class PushedCloudTask
        {
            public string strDeviceId;

            public TaskInfo task;

            public bool IsSendingDevice(AirFriend friend)
            {
                return friend.FriendID == strDeviceId;
            }

            /// <summary>
            /// Shows the new download (main thread).
            /// </summary>
            public void ShowNewDownload()
            {
                Shares.OnCallBack(AirMsgType.SocketFileTransfer, task, task.Device);
            }
        }
    }
}
