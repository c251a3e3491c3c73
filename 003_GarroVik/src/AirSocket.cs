/*
 * Holds the app-wide login session (the current user, tokens, IDs, device and friend lists) in one
 * lazily created singleton, and links devices over the local network. LinkDevice is the entry
 * point: it tries LAN through LinkLan and falls back to LinkWan when the device is still unlinked.
 * LinkLan serializes attempts per device and delegates to LinkLanWithoutLocker. That method first
 * probes the device with an unauthenticated checklogin through PingLanOk, then sends a full
 * checklogin, encrypting the query when end-to-end encryption is on. On success it stores the
 * returned token, keys and ports on the device and opens a new pipe. SendCheckLoginCmd builds the
 * same checklogin query but sends it through the device's existing command channel.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Foundation;
using WebSocket4Net;
using System.Threading;
using System.Net.Sockets;
using AppKit;
using Mono.Zeroconf;
using System.Collections;
using System.Collections.Generic;
using SeldeVia;
namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        #region member perperty

        public DisposeDeviceDelegate DisposeDevice;

        public const int LAN_DATA_TIMEOUT = 15;

        /// <summary>
        /// Fallback used by WanConnTimeout when the user is null or has no positive WAN timeout.
        /// </summary>
        public const int WAN_DATA_TIMEOUT = 30;

        public AirTpType LoginTpType = AirTpType.Account;
        
        public List<AirDevice> NearbyDevices = new List<AirDevice>();

        public List<AirDevice> RemoveNearbyDevices;

        public List<AirFriend> Friends = new List<AirFriend>();

        string UserID = string.Empty; // DLNA 用到

        string Email = string.Empty;

        string KGarroVikID = string.Empty;

        string UserUniqueID = string.Empty;

        /// <summary>
        /// Session token returned by SessionToken and passed with the full LAN checklogin request
        /// in LinkLanWithoutLocker.
        /// </summary>
        string token = string.Empty;

        AirUser user;

        public string SessionToken {
            get => token;
        }

        /// <summary>
        /// The account's token for the web pages opened with it.
        /// </summary>
        public string GetToken()
        {
            // Gives an empty string, never null, when there is no user or the user's JToken is
            // null.
            return User?.JToken ?? string.Empty;
        }

        public string DeviceID {
            get {
                // Without an account login the machine serial number is the device ID; KGarroVikID
                // is used only for account logins.
                if (IsNotAccountLogin) return AirConfig.Shares.SerialNumber;
                return KGarroVikID;
            }
        }

        WebSocket xSocket;

        
        AirPushConfig PushConfig = new AirPushConfig();

        bool _isStartAskIsLogin;

        bool _isClearLostConnected7;

        int _askIsLoginCount;

        int _checkNetworkTimes;

        // 用继电器设备来做中转
        List<string> UnAliveServers = new List<string>();

        public bool IsExistsAndroidDevice {
            // UserDevices is scanned on every read; the result is true as soon as one device
            // reports the Android type.
            get { return UserDevices.Any(aa => aa.DeviceType == AirDeviceType.Android); }
        }

        // 操作锁
        private Dictionary<string, ManualResetEvent> WaittingLoginResultLocker = new Dictionary<string, ManualResetEvent>();

        /// <summary>
        /// 登录请求之后用来等待结果
        /// </summary>
        private Dictionary<string, string> WaittingLoginResultCache = new Dictionary<string, string>();

        #region bonjour

        NSNetService PublishedNetService;

        NSNetServiceBrowser MyBrowser;

        NSTimer BonjourTimer;

        #endregion

        DevicePushPingMgr PushPingMgr;

        object loginLocker = new object();

        object deviceListLocker = new object();

        System.Timers.Timer checkTimer;

        int reconnectCount;

        Dictionary<string, NSData> dataCache = new Dictionary<string, NSData>();

        AirWatch LoginWatch;

        AirWatch PushWatch;

        public CloudStartDelegate CloudStart;

        public CloudCancelDelegate CloudCancel;

        AirPushConnectState pushConnectState;

        AirPushConnectState lastPushConnectState;

        DateTime lastMessageTime = DateTime.Now;

        bool isReconnecting;

        int reconnectTimes;

        bool isProcessingMessages;

        Queue<string> messageQueue = new Queue<string>();

        object messageQueueLocker = new object();

        object pushStateLocker = new object();

        bool isPushClosed;

        int pushRetryCount;

        NSObject invoker = new NSObject();

        Action<AirMsgType, AirSMS> smsChanged;

        // The user under the name that the account's limits read (the free account's data allowance
        // and its refreshes, the count of devices against the plan's maximum); those lines stay as
        // they were.
        AirUser DgkBzU7APgZ { get { return user; } }

        // Fields that the other pieces use and that have no twin above.
        string mAcct = string.Empty;
        string mPwd = string.Empty;
        int nearbyDeviceCount;
        int YZkBzakavUy;
        int _tipCountOfSystem;
        bool isNearbyDeviceCountScheduled;
        bool mHasShowNoNotificationGuide;
        bool mIsHeartBeatSuccess;
        bool _useUrlPushBack;
        long mMaxMsgMid;

        #endregion

        #region 登录或刷新状态 设备列表相关

        /// <summary>
        /// 唯一标识(登录成功后原样返回)
        /// </summary>
        public string UniqueID {
            // Before UserUniqueID has been filled (while it is empty), the machine serial number
            // is returned instead.
            get {
                if (!UserUniqueID.IsEmpty())
                    return UserUniqueID;
                return AirConfig.Shares.SerialNumber;
            }
        }


        /// <summary>
        /// 登录回调
        /// </summary>
        public event EventHandler<AirEventArgs> CallBackForLogin;
        /// <summary>
        /// 注册回调
        /// </summary>
        public event EventHandler<AirEventArgs> CallBackForRegister;

        public event EventHandler<AirEventArgs> CallBack;

        public event EventHandler TextCallback;

        public GarroVikStateEnum SocketState;

        public AirMsgType SocketLastState = AirMsgType.Invalid;

        private static AirSocket instance;
        private static readonly object padlock = new object();
        /// <summary>
        /// Alias for Shares; both return the same single instance.
        /// </summary>
        public static AirSocket ShareInstance { get { return Shares; } }

        public static AirSocket Shares {
            get {
                // The first read creates the instance under padlock. If the private constructor
                // throws, the exception is logged and null is returned, and the next read tries to
                // create it again.
                if (instance == null) {
                    lock (padlock) {
                        try {
                            instance = new AirSocket();
                        } catch (Exception ex) {
                            Log.Warning(ex, "create airsocket exception.");
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// 查找是否存在该设备
        /// </summary>
        /// <param name="dev">Dev.</param>
        public bool IsExistsDevice(AirDevice dev)
        {
            bool res = false;
            // A null dev gives false. Otherwise dev is first swapped for the stored instance that
            // EqualDevice matches, if one exists, and presence is then checked against that
            // instance.
            if (dev != null) {
                var temp = UserDevices.Find((obj) => { return obj.EqualDevice(dev); });
                if (temp != null) {
                    dev = temp;
                }
                res =  UserDevices.Any(aa => {
                    return aa.EqualDevice(dev); });
            }
            return res;
        }

        List<AirDevice> sosDevices;

        /// <summary>
        /// SOS导致设备变成锁定之后，或Role权限预制的时候，记录此设备，用来判断是否恢复解锁
        /// </summary>
        public List<AirDevice> SOSDevices {
            get {
                // Created on first read, so callers never get null and can add to the list
                // directly.
                if (sosDevices == null) {
                    sosDevices = new List<AirDevice>();
                }
                return sosDevices;
            }
        }

        public AirUser User {
            get {
                return user;
            }
            set {
                // The previous user is disposed while its Devices list is locked, so the dispose
                // cannot overlap other code that locks the same list. Assigning null disposes the
                // old user and leaves no user.
                if (user != null) {
                    lock (user.Devices) {
                        user.Dispose();
                    }
                }
                user = value;
            }
        }

        #endregion

        #region ios免费用户流量超标判断
        public bool CheckDataflowOvertop()
        {
            bool isOvertop = false;
            // Only a free account is checked; a null or paid user always gives false.
            // GetDataFlow(null) is called before the totals are read. Example: total 500 and used
            // 500 leave 0, so the user is over the limit.
            if (User != null && User.IsFree) {
                User.GetDataFlow(null);
                isOvertop = (User.TotalDataFlow - User.UsedDataFlow) <= 0;
            }
            Log.Information("CheckDataflowOvertop: " + isOvertop);
            return isOvertop;
        } 
        #endregion

        #region 根据用户等级获取支持操作的最大文件大小
        public long UserMaxFileSize {
            get {
                // A null user or an account type not listed gives 0; Premium and GarroVikTeam share
                // one limit.
                switch (User?.AccountType) {
                    case AirAccountType.Free:
                        return User.FreeMaxFileSize;
                    case AirAccountType.Unlock:
                        return User.UnlockMaxFileSize;
                    case AirAccountType.Premium:
                    case AirAccountType.GarroVikTeam:  
                        return User.PremiumMaxFileSize;
                }
                return 0;
            }
        } 
        #endregion

        #region 最大消息ID

        long max_msg_mid;
        public long MaxMsgMid {
            get {
                return max_msg_mid;
            }
        }
        #endregion

        #region 收不到新短信


        private AirSocket()
        {
            // Hooks the runtime's managed-exception marshalling event and registers this instance
            // with EventBus.Shares, so the bus can reach OnEvent.
            ObjCRuntime.Runtime.MarshalManagedException += IosPostCrash.Runtime_MarshalManagedException;
            EventBus.Shares.Register(this);
        }

        ~AirSocket()
        {
            // Unregisters from the bus when the instance is finalized.
            EventBus.Shares.Unregister(this);
        }

        /// <summary>
        /// 设备是否在线判断
        /// </summary>
        public void OnEvent(AirDeviceStatusArgs e)
        {
            // IsForTipCount selects the counting variant of the online-expiry check; all other
            // events take the plain expiry check.
            if (e.IsForTipCount) {
                AskDeviceIsOnlineExpiredCount(e);
            } else {
                AskDeviceIsOnlineExpired(e);
            }
        }
     

        /// <summary>
        /// 获取LBS地图信息
        /// </summary>
        /// <param name="dev">获取LBS信息的设备</param>
        void GetLBSBitData(AirDevice dev)
        {
            // Up to three lookups in total. After each failure the thread waits about 300 ms,
            // because SpinUntil with a predicate that is always false simply runs out its timeout.
            // After three failures LBSBitData is left unchanged.
            int retryCount = 0;
            int max = 3;
            do {
                JsonObject res = AirHelper.GetBitDataAddress(dev.DeviceID, dev.IMSI);
                if (res != null) {
                    dev.LBSBitData = AirLBSBitData.Convert(res, false);
                    return;
                }
                retryCount++;
                SpinWait.SpinUntil(() => { return false; }, 300);
            } while (retryCount < max);
        }

        #endregion

        #region 内网状态设备连接
        /// <summary>
        /// 内网连接超时时间
        /// </summary>
        public int LanConnTimeout {
            get {
                // Returns the user's LAN timeout when it is positive; otherwise the default is 10,
                // not LAN_DATA_TIMEOUT.
                if (User != null) {
                    if (User?.LanConnTimeOut > 0)
                        return User.LanConnTimeOut;
                }
                return 10;
            }
        }
        /// <summary>
        /// 外网连接超时时间
        /// </summary>
        public int WanConnTimeout {
            get {
                // Returns the user's WAN timeout when it is positive; otherwise WAN_DATA_TIMEOUT,
                // which is 30.
                if (User != null) {
                    if (User?.WanConnTimeout > 0)
                        return User.WanConnTimeout;
                }
                return WAN_DATA_TIMEOUT;
            }
        }

        /// <summary>
        /// 发送checklogin 命令
        /// </summary>
        public void SendCheckLoginCmd(AirDevice dev, out string strPid, bool isFirstChecklogin)
        {
            Log.Information("AirSocket SendCheckLoginCmd SendCommand in. dev :{0}", dev == null ? "" : dev.Info);
            // need_notify is true only for devices newer than GarroVik 4.19. isFirstChecklogin is
            // sent as 1 or 0, and the computer name is URL-encoded.
            string cmd = string.Format(
                "/checklogin?token={0}&device_name={1}&update=1&display_alert={2}&isFirstChecklogin={3}&softversion={4}&versioncode={5}&need_notify={6}",
                GetCheckLoginToken(dev, "SendCheckLoginCmd"),
                SeldeVia.Common.GetComputerName().ToUrlEncode(),
                GetDisplayAlert(),
                isFirstChecklogin ? 1 : 0,
                SeldeVia.Common.GetSoftVersion(),
                SeldeVia.Common.GetVersionNumber(),
                dev.IsGreaterGarroVik419() ? "true" : "false"
            );
            cmd += "&platform=osx";
            if (dev.EnableE2ee) {
                cmd = string.Format("{0}&e2ee=e2ee&dh={1}&sign={2}", cmd, AirEncryption.Shares.PublicKey.ToUrlEncode(), CreateSign(dev));
                UriBuilder builder = new UriBuilder(string.Format("pipe://{0}", cmd));
                var checklogin = builder.Query.TrimStart('?');
                builder.Query = string.Format("p={0}&_device_type={1}", AirHelper.EncryptCheckLoginString(checklogin, dev), AirHelper.Device_Type);
                cmd = string.Format("{0}?{1}", builder.Path, builder.Query.TrimStart('?'));
            }
            // Sent over the device's command channel. The request id comes back through strPid, so
            // the caller can match the reply.
            dev.SendCommand(cmd, out strPid);
        }

        /// <summary>
        /// PingLan 阻塞式 锁定状态下TryConnect  
        /// </summary>
        private bool PingLanOk(AirDevice dev)
        {
            var result = false;
            try {
                string ip = dev.NetOption.IPAddress;
                // Devices that allow TLS 1.2 are probed with https on the SSL port; all others use
                // http on the plain port.
                string port = (dev.AllowTls12()) ? dev.NetOption.SSLPort.ToString() : dev.NetOption.Port.ToString();
                string protocol = (dev.AllowTls12()) ? "https" : "http";
                string url = string.Format("{0}://{1}:{2}/checklogin?update=1&device_name={3}&platform=osx&need_notify=true&lan=1&device_id={4}", protocol, ip, port, "check2login", dev.DeviceID);
                // The probe carries no token, only the device id and lan=1, and uses
                // LanConnTimeout.
                var html = WebHelper.Share.GetStringWithoutJtoken(url, LanConnTimeout, "", dev.AllowTls12()).ToString();
                if (string.IsNullOrEmpty(html)) {
                    Log.Debug("Device get ping lan result is broken.", dev.Info);
                    return result;
                }
                JsonObject json = JsonParser.ParseJson(html) as JsonObject;
                // Any JSON object that contains "port" counts as a reachable device. Its "e2ee"
                // flag sets EnableE2ee, which decides whether the following checklogin is
                // encrypted.
                if (json != null && json.ContainsKey("port")) // 偷懒的写法
                {
                    result = true;
                    dev.EnableE2ee = json.GetBool("e2ee"); ;
                }
            } catch (ThreadAbortException) {
            } catch (Exception ex) {
                // Any failure, including a thread abort, gives false without throwing.
                Log.Warning(ex, "Device get ping lan http request err.");
            }
            return result;
        }

        private string CreateSign(AirDevice dev)
        {
            // A GUID in "N" format is 32 hex digits. The sign is that nonce followed by the hash
            // of nonce + device id + public key, so the first 32 characters are always the nonce.
            var conntype = Guid.NewGuid().ToString("N");
            string rn = SeldeVia.Common.GetHashString(conntype + dev.DeviceID +AirEncryption.Shares.PublicKey);
            return conntype + rn;
        }

        /// <summary>
        /// 尝试连接内网(非阻塞)
        /// </summary>
        public void LinkLanWithoutLocker(AirDevice dev, string fromModle = "")
        {
            if (dev == null || dev.NetOption.IsEmpty) {
                Log.Debug("Device link lan error. input dev pegs no network info.");
                return;
            }
            // The full login is attempted only when the probe succeeds and the device is not
            // already on LAN; otherwise the method returns without changing the device.
            var result = PingLanOk(dev);
            Log.Information("TryConnectLan in LinkLan dev info->", dev.Info, dev.NetOption.ToString(), dev.DeviceType, fromModle, dev.LinkState, dev.Status, result);
            if (result && dev.Status != AirDeviceStatus.Lan) {
                dev.LinkState = LinkDeviceStateEnum.PingLanOk;
                Log.Information("PingLan is OK. stopLanmonitor and stop LinkWan ", dev == null ? "" : dev.Info);
                string strUrl = GetCheckLoginToken(dev, "LinkLanWithoutLocker");
                strUrl = string.Format(
                             "/checklogin?token={0}&device_name={1}&update=1&display_alert={2}&isFirstChecklogin={3}&softversion={4}&versioncode={5}&need_notify={6}",
                            strUrl,
                            SeldeVia.Common.GetComputerName().ToUrlEncode(),
                             GetDisplayAlert(),
                             dev.IsFirstCheckLogin ? 1 : 0,
                             SeldeVia.Common.GetSoftVersion(),
                             SeldeVia.Common.GetVersionNumber(),
                            dev.IsGreaterGarroVik419() ? "true" : "false"
                         );
               
                string rnDesUrl = "";
                // The scheme and port are chosen as in PingLanOk, so the login goes to the same
                // endpoint that answered the probe.
                if (dev.AllowTls12()) {
                    rnDesUrl = $"https://{dev.NetOption.IPAddress}:{dev.NetOption.SSLPort}{strUrl}";
                } else {
                    rnDesUrl = $"http://{dev.NetOption.IPAddress}:{dev.NetOption.Port}{strUrl}";
                }
                // Unlike SendCheckLoginCmd, the full URL is kept here and the query becomes only
                // p=<encrypted>, with no _device_type.
                if (dev.EnableE2ee) {
                    rnDesUrl = string.Format("{0}&e2ee=e2ee&dh={1}&sign={2}", rnDesUrl, AirEncryption.Shares.PublicKey.ToUrlEncode(), CreateSign(dev));
                    UriBuilder builder = new UriBuilder(rnDesUrl);
                    builder.Query = string.Format("p={0}", AirHelper.EncryptCheckLoginString(builder.Query.TrimStart('?'), dev));
                    rnDesUrl = builder.ToString();
                }
                // The session token travels with the request, and the LAN timeout applies.
                var res = WebHelper.Share.GetString(rnDesUrl, token, LanConnTimeout, false, true);

                if (res.NoError) {
                    string response = res.ToString();
                    // An encrypted reply must be decrypted before it is parsed; a plain reply is
                    // parsed as it is.
                    string unRes = dev.EnableE2ee ? AirEncryption.Shares.DecrpytData(response) : response;
                    JsonObject resJson = JsonParser.ParseJson(unRes) as JsonObject;
                    // Success needs both result == 1 and a token; any other reply falls through to
                    // the error logging below.
                    if (resJson != null && resJson.GetInt("result") == 1 && resJson.ContainsKey("token")) {
                        // The LAN monitor and any WAN attempt are stopped first, so they do not
                        // race the LAN link being set up. The old pipe is closed here, and a new
                        // one is created only after ports, keys and status have been updated.
                        dev.StopLanMonitor();
                        dev.AbortLinkWan("LinkLanWithoutLocker");
                        dev.Token7bb = resJson.GetString("token");
                        dev.PipeWebSocket.Close("LinkLanWithoutLocker");
                        // Each port, WiFi flag and address is overwritten only when the reply
                        // carries it; missing keys keep the previous values.
                        if (resJson.ContainsKey("wss_port")) {
                            dev.NetOption.WSSPort = resJson.GetInt("wss_port");
                        }
                        if (resJson.ContainsKey("socket_port")) {
                            dev.NetOption.SocketPort = resJson.GetInt("socket_port");
                        }
                        dev.EnKey = resJson.GetString("ek");
                        dev.ASKey = resJson.GetString("ak");
                        if (resJson.ContainsKey("usewifi")) {
                            dev.NetOption.UseWiFi = resJson.GetBool("usewifi");
                        }
                        if (resJson.ContainsKey("IP")) {
                            dev.NetOption.IPAddress = resJson.GetString("IP");
                        }
                        if (resJson.ContainsKey("port")) {
                            dev.NetOption.Port = resJson.GetInt("port");
                        }
                        // Lan status and Success must be set before the pipe below is created with
                        // the Lan status.
                        dev.Status = AirDeviceStatus.Lan;
                        dev.LinkState = LinkDeviceStateEnum.Success;
                        var androidSDKStr = resJson.GetString("androidsdk_int");
                        if (androidSDKStr.IsNotEmpty()) {
                            dev.SDKApiLevel = androidSDKStr;
                        }
                        //Try WebSocket
                        dev.PipeWebSocket.CreateDevicePipe("LinkLanWithoutLocker Success", AirDeviceStatus.Lan);
                        //更新设备版本
                        if (resJson.ContainsKey("beta") && resJson.ContainsKey("app_version")) {
                            dev.IsBeta = resJson.GetBool("beta");
                            int appVersion = resJson.GetInt("app_version");
                            if (dev.AppVersion.ToInt32()!= appVersion) {
                                dev.AppVersion = appVersion.ToString();
                                dev.GetBetaRelation();
                            }
                        } else if (resJson.ContainsKey("app_version")) {
                            int appVersion = resJson.GetInt("app_version");
                            if (dev.AppVersion.ToInt32() != appVersion) {
                                dev.AppVersion = appVersion.ToString();
                            }
                        }

                        // LinkWatch is finished only on a successful LAN link.
                        dev.LinkWatch.Finish();
                        return;
                    }
                    // A reply without success but with an "error" key is logged; the device's
                    // state is left as the probe set it.
                    if (resJson != null && resJson.ContainsKey("error")) {
                        Log.Information("LinkWithoutLocker TryConnLan: res error string->{0} ", JsonParser.SaveString(resJson), dev?.Info);
                    }
                } else {
                    Log.Information("LinkWithoutLocker TryConnLan: GetsForm error. ReturnCode : {0}, Message : {1} ", res.ReturnCode, res.Message, dev?.Info);
                }
            }
        }


        /// <summary>
        /// 尝试连接内网(阻塞式)
        /// </summary>
        /// <param name="dev">Dev.</param>
        /// <param name="fromModule">, 调用连接内网的接口</param>
        public void LinkLan(AirDevice dev, string fromModule)
        {
            if (dev == null) {
                Log.Information("LinkLan input dev peg's null.");
                return;
            }
            Log.Debug("LinkLan Start link lan", dev.Info, fromModule);
            // No attempt is made without network info or for a device that is not alive, and no
            // try is counted.
            if (dev.NetOption.IsEmpty || !dev.IsAlive) {
                Log.Information("LinkLan door null or dev is not alive.", dev.Info, !dev.NetOption.IsEmpty, dev.IsAlive);
                return;
            }
            try {
                // The lock count is raised before waiting on the per-device LockLinkLAN, so one
                // device has at most one LAN attempt running at a time.
                dev.AddLANLockNum();
                lock (dev.LockLinkLAN) {
                    // CheckTryLinkLANCount decides whether this try may run; when it returns false
                    // the lock is released without any request.
                    if (dev.CheckTryLinkLANCount()) {
                        LinkLanWithoutLocker(dev, $"lancontrol timeout for {fromModule}, {"LinkLan"}");
                    }
                }
            } catch (ThreadAbortException) {
                return;
            } catch (Exception e) {
                // Unexpected errors mark the link state as Exception instead of propagating to the
                // caller.
                dev.LinkState = LinkDeviceStateEnum.Exception;
                Log.Warning(e, "TryConnLan:  Exception.");
            }  finally {
                // Runs on every path, including the abort return, so each attempt that got past
                // the early checks is counted.
                dev.AddTryLinkLANCount();
            }
        }

        /// <summary>
        /// Links the device: LAN first, then WAN through the relay. A device that is linked already
        /// is left as it is unless relink is set. With inThread the link runs on a worker thread and
        /// the call returns at once. Returns whether the device is linked.
        /// </summary>
        public bool LinkDevice(AirDevice dev, bool relink, AirLinkDeviceType linkType, string fromModule, bool inThread = false)
        {
            if (dev == null) {
                return false;
            }
            if (inThread) {
                // The worker runs the same method without inThread, under a name keyed by device
                // id. The value returned here is the link state before that worker has run.
                ThreadManager.Shares.Add("LinkDevice." + dev.DeviceID, () => LinkDevice(dev, relink, linkType, fromModule));
                return dev.IsLinked;
            }
            // Without relink, an already linked device returns at once with no network traffic.
            if (dev.IsLinked && !relink) {
                return true;
            }
            Log.Information("LinkDevice {0}, type: {1}, from: {2}", dev.Info, linkType, fromModule);
            LinkLan(dev, fromModule);
            // WAN is tried only when the LAN attempt leaves the device unlinked.
            if (!dev.IsLinked) {
                LinkWan(dev);
            }
            return dev.IsLinked;
        }
        #endregion
    }

}
