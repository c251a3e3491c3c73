using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

using Foundation;
using AppKit;

using Serilog;
using Newtonsoft.Json.Linq;

using quameVik.CoreFoundation;
using quameVik.Android;


namespace GarroVik {
    public class AirDevice : NSObject {
        #region Transfer

        string _shareCode = string.Empty;
        public string ShareCode {
            get {
                return _shareCode;
            }
            set {
                _shareCode = value;
            }
        }

        public string prefers_signaling_type = RTCSignalType.mqtt.ToString();
        public string signaling_type = RTCSignalType.mqtt.ToString();

        /// <summary>
        /// Both the requested type must be "wss" and the shared statistics must already be on wss.
        /// Either one alone gives false.
        /// </summary>
        public bool UseWss(string signalType) {
            return (RTCSignalType.wss.ToString().Equals(signalType) && RTCStatistics.SignalType == RTCSignalType.wss);
        }

        #region AppVersionChanged
        EventHandler _AppVersionChanged;
        public event EventHandler AppVersionChanged
        {
            add
            {
                // Add and remove retry until the swap sees the delegate it started from. This way
                // a subscriber added or removed by another thread at the same moment is never
                // lost.
                EventHandler tmp = _AppVersionChanged;
                EventHandler comparand;
                do
                {
                    comparand = tmp;
                    EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
                    tmp = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _AppVersionChanged, value2, comparand);
                }
                while (tmp != comparand);
            }
            remove
            {
                EventHandler tmp = _AppVersionChanged;
                EventHandler comparand;
                do
                {
                    comparand = tmp;
                    EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
                    tmp = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _AppVersionChanged, value2, comparand);
                }
                while (tmp != comparand);
            }
        }
        #endregion //AppVersionChanged

        NSView _webview;
        public NSView WebView
        {
            get
            {
                return _webview;
            }
            set
            {
                _webview = value;
            }
        }

        NSView _collectionView;
        public NSView CollectionItemView
        {
            get
            {
                return _collectionView;
            }
            set
            {
                _collectionView = value;
            }
        }

        long _myLastCheckStatusTime = 0;
        public long LastCheckStatusTime
        {
            get
            {
                return _myLastCheckStatusTime;
            }
            set
            {
                _myLastCheckStatusTime = value;
            }
        }

        bool _myIsSMSIsRiskControl = false;
        public bool SMSIsRiskControl
        {
            get
            {
                return _myIsSMSIsRiskControl;
            }
            set
            {
                _myIsSMSIsRiskControl = value;
            }
        }

        bool _myAllowStartImeHeartbeat = false;
        public bool AllowStartImeHeartbeat
        {
            get
            {
                return _myAllowStartImeHeartbeat;
            }
            set
            {
                _myAllowStartImeHeartbeat = value;
            }
        }

        /// <summary>
        /// Thread names carry the device id, so each device has its own LAN and WAN threads.
        /// </summary>
        string myDEVICE_LAN_ALIVENOTIFY => Strings.PING_LAN_METHOD + DeviceID;

        string myDEVICE_WAN_ALIVENOTIFY => Strings.PING_WAN_METHOD + DeviceID;

        private bool _enableE2ee = false;
        public bool EnableE2ee
        {
            get
            {
                return _enableE2ee;
            }
            set
            {
                _enableE2ee = value;
            }
        }

        public string E2eeState
        {
            get
            {
                return EnableE2ee ? "+E2ee" : "-E2ee";
            }
        }

        public string Info
        {
            get
            {
                return string.Format("[{0}|{1}]", Name, DeviceID);
            }
        }

        AirDevicePipe _pipe = null;
        public AirDevicePipe PipeWebSocket
        {
            get
            {
                // The pipe is created on first access. AfterDispose therefore creates one just to
                // close it if none existed.
                if (_pipe == null)
                {
                    _pipe = new AirDevicePipe(this);
                }
                return _pipe;
            }
        }

        public DateTime CreateDate;

        public AirSocket Socket
        {
            get
            {
                return AirSocket.Shares;
            }
        }

        /// <summary>
        /// 连接来源
        /// </summary>
        AirTransferFrom _from;
        public AirTransferFrom TransferFrom
        {
            get
            {
                return _from;
            }
            set
            {
                _from = value;
            }
        }
        #endregion//Transfer

        #region Others
        long _timestamp = DateTimeHelper.CurrentUnixMilliseconds;
        public long Timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                _timestamp = value;
            }
        }

        List<AirNotify> _notifys;
        public List<AirNotify> Notifys
        {
            get
            {
                if (_notifys == null)
                {
                    _notifys = new List<AirNotify>();
                }
                return _notifys;
            }
            set
            {
                // Assigning null clears the old list in place before dropping it. The getter never
                // returns null; it creates an empty list on demand.
                if (value == null && _notifys != null) {
                    _notifys.Clear();
                }
                _notifys = value;
            }
        }

        Dictionary<string, AirNotify> _blacklist;
        public Dictionary<string, AirNotify> BlackList
        {
            get
            {
                if (_blacklist == null) {
                    _blacklist = new Dictionary<string, AirNotify>();
                }
                return _blacklist;
            }
            set
            {
                if (value == null && _blacklist != null)
                {
                    _blacklist.Clear();
                }
                _blacklist = value;
            }
        }

        int _WakeupStatus = 0;
        public int WakeupStatus{
            get
            {
                return _WakeupStatus;
            }
            set
            {
                _WakeupStatus = value;
            }
        }

        AirNetOption _netOption;
        public AirNetOption NetOption
        {
            get
            {
                if (_netOption == null)
                {
                    _netOption = new AirNetOption();
                }
                return _netOption;
            }
            set
            {
                _netOption = value;
            }
        }


        AirDevice _trandev;
        public AirDevice TransferDevice
        {
            get
            {
                return _trandev;
            }
            set
            {
                _trandev = value;
            }
        }

        AirLBSData _lbs;
        public AirLBSData LBSData
        {
            get
            {
                return _lbs;
            }
            set
            {
                _lbs = value;
            }
        }

        public bool IsSocketError;

        AirLBSBitData _bitLBS;
        public AirLBSBitData LBSBitData
        {
            get
            {
                return _bitLBS;
            }
            set
            {
                _bitLBS = value;
            }
        }

        string _accounId = string.Empty;
        public string AccountId
        {
            get
            {
                return _accounId;
            }
            set
            {
                _accounId = value;
            }
        }

        AirAccountType _accountType;
        public AirAccountType AccountType
        {
            get
            {
                return _accountType;
            }
            set
            {
                _accountType = value;
            }
        }

        string _apnsToken;
        public string ApnsToken
        {
            get
            {
                return _apnsToken;
            }
            set
            {
                _apnsToken = value;
            }
        }

        string _deviceId = string.Empty;
        public string DeviceID
        {
            get
            {
                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }

        string _group = string.Empty;
        public string GroupName
        {
            get
            {
                return _group;
            }
            set
            {
                _group = value;
            }
        }

        string _channelToken = string.Empty;
        public string ChannelToken
        {
            get
            {
                return _channelToken;
            }
            set
            {
                _channelToken = value;
            }
        }

        string _passwordKey = string.Empty;
        public string LogicKey
        {
            get
            {
                return _passwordKey;
            }
            set
            {
                _passwordKey = value;
            }
        }

        string _checkLoginKey = string.Empty;
        public string CheckLoginKey
        {
            get
            {
                return _checkLoginKey;
            }
            set
            {
                _checkLoginKey = value;
            }
        }

        long _myFirstConnectFailTimestamp = 0;
        public long RunTimestamp
        {
            get
            {
                return _myFirstConnectFailTimestamp;
            }
            set
            {
                _myFirstConnectFailTimestamp = value;
            }
        }

        long _trialTimestamp = 0;
        public long Trial_Time
        {
            get
            {
                return _trialTimestamp;
            }
            set
            {
                _trialTimestamp = value;
            }
        }

        string _deviceModel = string.Empty;
        public string Model
        {
            get
            {
                return _deviceModel;
            }
            set
            {
                _deviceModel = value;
            }
        }

        string _deviceHeadUrl = string.Empty;
        public string PictureUrl
        {
            get
            {
                return _deviceHeadUrl;
            }
            set
            {
                _deviceHeadUrl = value;
            }
        }

        string _deviceManufacturer = string.Empty;
        public string Manufacturer
        {
            get
            {
                return _deviceManufacturer;
            }
            set
            {
                _deviceManufacturer = value;
            }
        }

        string _deviceMqtt = string.Empty;
        public string MqttKey
        {
            get
            {
                return _deviceMqtt;
            }
            set
            {
                _deviceMqtt = value;
            }
        }

        string _deviceOSVersion = string.Empty;
        public string SDKApiLevel
        {
            get
            {
                return _deviceOSVersion;
            }
            set
            {
                _deviceOSVersion = value;
            }
        }

        string _enKey = string.Empty;
        public string EnKey
        {
            get
            {
                return _enKey;
            }
            set
            {
                _enKey = value;
            }
        }

        string _as = string.Empty;
        public string ASKey
        {
            get
            {
                return _as;
            }
            set
            {
                _as = value;
            }
        }

        string _nickName = string.Empty;
        public string NickName
        {
            get
            {
                return _nickName;
            }
            set
            {
                _nickName = value;
            }
        }

        string _email = string.Empty;

        public string Mail
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
            }
        }

        /// <summary>
        /// GCM ID
        /// </summary>
        string _gcmid;
        public string GCMID
        {
            get
            {
                return _gcmid;
            }
            set
            {
                _gcmid = value;
            }
        }

        string _appVersion;
        public string AppVersion
        {
            get
            {
                return _appVersion;
            }
            set
            {
                _appVersion = value;
            }
        }
        /// <summary>
        /// The version is stored before the event fires, so handlers read the new value. The event
        /// fires even when the version is unchanged.
        /// </summary>
        public void RefreshAppVersion(string newVer)
        {
            this.AppVersion = newVer;

            // 升级的同时宏镜映射端
            _AppVersionChanged?.Invoke(this, EventArgs.Empty);
        }

        public string DisplayName
        {
            get
            {
                string result = Name;
                // An invalid device always shows Name. A valid Nearby device shows Name when no
                // mail is known, and otherwise Remark, falling back to NickName. A valid Friend
                // shows Remark, falling back to NickName. Other sources show Name.
                if (IsValid)
                {
                    if (TransferFrom == AirTransferFrom.Nearby)
                    {
                        result = Mail.IsEmpty() ? Name : (Remark.IsEmpty() ? NickName : Remark);
                    }
                    else if (TransferFrom == AirTransferFrom.Friend)
                    {
                        result = Remark.IsEmpty() ? NickName : Remark;
                    }
                }
                return result;
            }
        }

        public string DisplayDescription
        {
            get
            {
                string result = string.Empty;
                if (IsValid && TransferFrom == AirTransferFrom.Nearby)
                {
                    // This is filled only for valid Nearby devices. With a mail it shows Name,
                    // because DisplayName then shows the nickname. Without one it shows the IP, or
                    // stays empty when no net option is set.
                    result = Mail.IsNotEmpty() ? Name : (!NetOption.IsEmpty ? NetOption.IPAddress : "");
                }
                return result;
            }
        }

        string _imsi;
        public string IMSI
        {
            get
            {
                return _imsi;
            }
            set
            {
                _imsi = value;
            }
        }

        string _taskDescription = string.Empty;
        public string TaskDescription
        {
            get
            {
                return _taskDescription;
            }
            set
            {
                _taskDescription = value;
            }
        }

        int _taskProgressValue = -1;
        public int TaskProgressValue
        {
            get
            {
                return _taskProgressValue;
            }
            set
            {
                _taskProgressValue = value;
            }
        }

        int _editState = 0;
        public int EditState
        {
            get
            {
                return _editState;
            }
            set
            {
                _editState = value;
            }
        }

        bool _isNewDevice = true;
        public bool IsNewDevice
        {
            get
            {
                return _isNewDevice;
            }
            set
            {
                _isNewDevice = value;
            }
        }

        bool _isBeta = false;
        public bool IsBeta
        {
            get
            {
                return _isBeta;
            }
            set
            {
                _isBeta = value;
            }
        }

        bool _isGroupRow = false;
        public bool IsGroupRow
        {
            get
            {
                return _isGroupRow;
            }
            set
            {
                _isGroupRow = value;
            }
        }

        bool _isFirst = false;
        public bool IsFirst
        {
            get
            {
                return _isFirst;
            }
            set
            {
                _isFirst = value;
            }
        }

        string _remark = string.Empty;
        public string Remark
        {
            get
            {
                return _remark;
            }
            set
            {
                _remark = value;
            }
        }
        #endregion//Others

        #region Synchronized (local Device)
        bool _isBattery_Offline = false;
        public bool IsBattery_Offline
        {
            get
            {
                return _isBattery_Offline;
            }
            set
            {
                _isBattery_Offline = value;
            }
        }

        AirWatch watch;
        public AirWatch LinkWatch
        {
            get
            {
                // The watch is created lazily and bound to this device. Assigning null calls
                // Finish on an existing one.
                if (watch == null)
                {
                    watch = new AirWatch(this);
                }
                return watch;
            }
            set
            {
                if (value == null && watch != null)
                {
                    watch.Finish();
                }
                watch = null;
            }
        }

        #endregion//Synchronized

        #region properties (Synchronized)
        StringBuilder _wsRecvMsg;
        public StringBuilder WsRecvMsg
        {
            get
            {
                if (_wsRecvMsg == null)
                {
                    _wsRecvMsg = new StringBuilder();
                }
                return _wsRecvMsg;
            }
            set
            {
                if (value == null && _wsRecvMsg != null) 
                {
                    _wsRecvMsg.Clear();
                }
                _wsRecvMsg = value;
            }
        }

        AirTransferGroupKey _deviceGroupKey = AirTransferGroupKey.Unknow;
        public AirTransferGroupKey GroupKey
        {
            get
            {
                // While the key is Unknow it is derived from TransferFrom on every read: Friend
                // gives Devices, everything else gives Nearest. Changing TransferFrom moves the
                // device between groups until a key is set explicitly.
                if (_deviceGroupKey == AirTransferGroupKey.Unknow)
                {
                    if (this.TransferFrom == AirTransferFrom.Friend)
                        return AirTransferGroupKey.Devices;
                    else return AirTransferGroupKey.Nearest;
                }
                return _deviceGroupKey;
            }
            set
            {
                _deviceGroupKey = value;
            }
        }

        long _tag = 0;
        public long Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        public int LastMacVersion = 3000;
        public bool IsFirstCheckLogin = true;

        /// <summary>
        /// 连接状态
        /// </summary>
        public LinkDeviceStateEnum LinkState { get; set; } = LinkDeviceStateEnum.Unknow;

        public AirDeviceType DeviceType { get; set; } = AirDeviceType.Unknow;    //AirDeviceType types of equipment
        public int DevicesType { get { return (int)DeviceType; } }
        // The address and port a packet is sent straight to: those of the device's net option.
        public string Ip { get { return NetOption.IPAddress; } }
        public int Port { get { return NetOption.Port; } }
        // Set where a device is known to be the one that holds the SIM; nothing in the device list says so.
        public bool IsSim { get; set; }
        public bool IsPC
        {
            get { return (DeviceType == AirDeviceType.Mac || DeviceType == AirDeviceType.Windows); }
        }
        bool isScreenReady = false;
        public bool IsScreenReady
        {
            get
            {
                return isScreenReady;
            }
            set
            {
                isScreenReady = value;
            }
        }

        public AirMsgType LastMsgType;

        public bool IsOnline
        {
            get
            {
                return (Status == AirDeviceStatus.Lan || Status == AirDeviceStatus.Wan);
            }
        }

        /// <summary>
        /// 获取设备状态图片
        /// </summary>
        /// <value>The status image.</value>
        public NSImage StatusRegularImage
        {
            get
            {
                NSImage image = NSImage_Extension.LocalImage("browser_device_offline_normal");
                // iOS devices always get the connect image whatever their status. Other devices
                // are drawn from uistatus, so a device in Default keeps its last concrete icon.
                // Wan without Wi-Fi shows the USB image.
                if (DeviceType == AirDeviceType.iOS)
                {
                    image = NSImage_Extension.LocalImage("browser_iphone_connect_normal");
                }
                else if (uistatus == AirDeviceStatus.Lan || uistatus == AirDeviceStatus.Wan)
                {
                    if (NetOption.UseWiFi || uistatus == AirDeviceStatus.Lan)
                    {
                        image = NSImage_Extension.LocalImage("browser_device_connect_normal");
                    }
                    else
                    {
                        image = NSImage_Extension.LocalImage("browser_device_usbconnect_normal");
                    }
                }                
                return image;
            }
        }

        /// <summary>
        /// 获取设备状态图片
        /// </summary>
        /// <value>The status image for menubar.</value>
        public NSImage StatusRegularImageForMenubar
        {
            get
            {
                NSImage image = NSImage_Extension.LocalImage("browser_device_offline_normal");
                if (DeviceType == AirDeviceType.iOS)
                {
                    image = NSImage_Extension.LocalImage("browser_iphone_connect_normal");
                }
                else if (uistatus == AirDeviceStatus.Lan || uistatus == AirDeviceStatus.Wan)
                {
                    if (NetOption.UseWiFi || uistatus == AirDeviceStatus.Lan)
                    {
                        image = NSImage_Extension.LocalImage("browser_device_connect_normal");
                    }
                    else
                    {
                        image = NSImage_Extension.LocalImage("browser_device_usbconnect_normal");
                    }
                }
                return image;
            }
        }

        /// <summary>
        /// 获取状态图标
        /// </summary>
        /// <value>The status small icon.</value>
		public NSImage StatusSmallIcon
		{
			get {
				NSImage image = NSImage_Extension.LocalImage("table_status_offline");
				if (DeviceType == AirDeviceType.iOS)
				{
					image = NSImage_Extension.LocalImage("table_status_IOS_connecting");
				}
				else if (uistatus == AirDeviceStatus.Lan || uistatus == AirDeviceStatus.Wan)
				{
					// Lan uses the same connecting icon as iOS. Wan without Wi-Fi shows USB, and
					// Wan with Wi-Fi shows connected.
					if (uistatus == AirDeviceStatus.Lan)
					{
						image = NSImage_Extension.LocalImage("table_status_IOS_connecting");
					}
					else if (NetOption.UseWiFi == false)
					{
						image = NSImage_Extension.LocalImage("table_status_IOS_USBconnected");
					}
					else if (uistatus == AirDeviceStatus.Wan)
					{
						image = NSImage_Extension.LocalImage("table_status_IOS_connected");
					}
				}
                return image;
			}
		}

        public string StatusToolTip
        {
            get
            {
                string toolTip = "";
                try
                {
					string[] statuses = ResourcesHelper.GetString("ToolTip_DeviceListStatusTip").Split('|');
					// The resource is one '|'-separated list indexed by the numeric value of
					// Status, with Default shown as OffLine. Unlike the icons, this reads Status
					// and not uistatus.
					int offsetIndex = (int)(Status == AirDeviceStatus.Default ? AirDeviceStatus.OffLine
												: Status);

					toolTip = (offsetIndex < statuses.Length) ? statuses[offsetIndex] : "";

					// For Wan, the indexed text is replaced by the third entry plus a USB or Wi-Fi
					// suffix. Any exception leaves whatever text was set so far, possibly "".
					if (NetOption.UseWiFi == false && statuses.Length > 2 && Status == AirDeviceStatus.Wan)
					{
						toolTip = statuses[2] + "(USB)".LocalString();
					}
					else if (Status == AirDeviceStatus.Wan)
					{
						toolTip = statuses[2] + ("(Wi-Fi)").LocalString();
					}

                }
                catch { }
                return toolTip;
            }
        }
        string sendCache = string.Empty;
        public string SendCache
        {
            get
            {
                return sendCache;
            }
            set
            {
                sendCache = value;
            }
        }

        string _customerName;
        public string Name
        {
            get {
                // An empty custom name falls back to Model on every read.
                if (!_customerName.IsEmpty())
                    return _customerName;
                return Model;
            }
            set
            {
                _customerName = value;
            }
        }

        int _taskCount = 0;
        public int TaskCount
        {
            get
            {
                return _taskCount;
            }
            set
            {
                // Negative values are clamped to 0, so decrementing past zero leaves 0.
                if (value < 0)
                {
                    value = 0;
                }
                _taskCount = value;
            }
        }

        int _bachtaskCount= 0;
        public int BatchTaskCount
        {
            get
            {
                return _bachtaskCount;
            }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                _bachtaskCount = value;
            }
        }

        bool _isTransFie= false;
        public bool IsTransFile
        {
            get
            {
                return _isTransFie;
            }
            set
            {
                _isTransFie = value;
            }
        }

        bool _isFriend = false;
        public bool IsFriend
        {
            get
            {
                return _isFriend;
            }
            set
            {
                _isFriend = value;
            }
        }

        public bool IsRemoteSupport
        {
            get
            {
                return SOSCode.IsNotEmpty();
            }
        }

        bool _valid = true;
        public bool IsValid
        {
            get
            {
                return _valid;
            }
            set
            {
                _valid = value;
            }
        }

        bool _isVerifing = false;
        public bool IsVerifying
        {
            get
            {
                return _isVerifing;
            }
            set
            {
                _isVerifing = value;
            }
        }

        bool _isMail = false;
        public bool IsMail
        {
            get
            {
                return _isMail;
            }
            set
            {
                _isMail = value;
            }
        }

        bool _disConnected = false;
        public bool DisConnected
        {
            get
            {
                return _disConnected;
            }
            set
            {
                _disConnected = value;
            }
        }

        string _userAvatarUrl = string.Empty;
        public string AvatarUrl
        {
            get
            {
                return _userAvatarUrl;
            }
            set
            {
                _userAvatarUrl = value;
            }
        }

        long _timeOfAvatarUrl = 0;
        public long AvatarTime
        {
            get
            {
                return _timeOfAvatarUrl;
            }
            set
            {
                _timeOfAvatarUrl = value;
            }
        }

        public string AvatarFile
        {
            get
            {
                if (AvatarUrl.IsNotEmpty()) {
                    // The file name is the avatar time, an underscore and the URL's file name. For
                    // example, time 42 and ".../a.png" give "42_a.png" in the cache folder, so a
                    // new AvatarTime gives a different file.
                    return SeldeVia.Folder.PersonImageCacheFolder + AvatarTime + "_" + Path.GetFileName(AvatarUrl);
                }
                return string.Empty;
            }
        }

        #endregion//Synchronized

        #region methods
        public void OnDeviceStatusChanged(AirDeviceStatus status)
        {
			AirDeviceStatusArgs arg = new AirDeviceStatusArgs(this, status);
			EventBus.Shares.Post(arg);
        }

        /// <summary>
        /// 发送心跳
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool SendPing(Action action = null)
        {
            // This returns true only when the reply parses as a JSON object containing
            // "send_error". An empty reply, a parse failure or an exception gives false. The
            // optional action runs first, on the calling thread.
            bool result = false;
            try
            {
                if (action != null) {
                    action();
                }
                string value = Socket.GetDataFromPhone(this, Strings.PING_METHOD, 15, 30).ToString();
                if (value.IsEmpty())
                {
                    Log.Debug("Send[ping]: failed | device: {0}", Name);
                }
                else
                {
                    JsonObject obj = JsonParser.ParseJson(value) as JsonObject;
                    if (obj != null && obj.ContainsKey("send_error"))
                    {
                        result = true;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendPing: ");
            }
            return result;
        }
        
        /// <summary>
        /// TryParse the specified value.
        /// </summary>
        /// <returns>The parse.</returns>
        /// <param name="value">Value.</param>
        public static AirDevice TryParse(object value)
        {
            AirDevice result = null;
            // Null or any type that is not AirDevice or a subclass gives null. Subclasses are
            // returned as they are.
            if (value != null && value.GetType().IsEqualOrSubclassOf<AirDevice>()) {
                result = value as AirDevice;
            }
            return result;
        }
        #endregion //methods

        #region refactor
        public AirMirror AirMirror
        {
            get
            {
                if (airMirror == null)
                {
                    airMirror = new AirMirror(this);
                }
                return airMirror;
            }
            set
            {
                airMirror = value;
            }
        }
        private AirMirror airMirror;
        public AirRootState RootState = AirRootState.Unknow;
        public bool IsRoot
        {
            get
            {
                return (RootState == AirRootState.Rooted || RootState == AirRootState.KingRoot);
            }
        }
        public bool NearbyAlways
        {
            get
            {
                bool result = false;
                var cache = AirConfig.Shares.ReadNearbySection(AirConfig.NearbySection);
                if (cache != null)
                {
                    // The first cached entry whose id matches wins. The result is false when the
                    // section is missing or has no match.
                    foreach (var item in cache)
                    {
                        if (item.DeviceId.Compare(DeviceID))
                        {
                            result = item.IsAlways;
                            break;
                        }
                    }
                }
                return result;
            }
            set
            {
                // The last known IP is written only when a net option is set; otherwise an empty
                // string is stored.
                var lastNetIP = string.Empty;
                if (!NetOption.IsEmpty)
                {
                    lastNetIP = NetOption.IPAddress;
                }
                AirConfig.Shares.WriteNearbySection(AirConfig.NearbySection,
                                                DeviceID,
                                                value ? "true" : "false",
                                                Name.IsEmpty() ? Model : Name,
                                                lastNetIP);
            }
        }

        /// <summary>
        /// GetBetaRelation method
        /// Get device relation by get_beta_relation api.
        /// </summary>
        public void GetBetaRelation()
        {
            string currentVer = AppVersion;
            JObject paramObj = new JObject();
            paramObj.Add("type", (int)AirDeviceType.Mac);
            paramObj.Add("version", currentVer);

            string bodyData = AirHelper.GetEncryptString(paramObj.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
            string urlString = string.Format(AirSetting.UrlGetBetaRelation, bodyData);
            ExecuteResult val = WebHelper.Share.GetString(urlString, Socket.SessionToken, 30, true, false);
            // This is a blocking network call. The beta flag and version change only when errCode
            // is 1 and a data object is present; any other reply leaves them unchanged.
            if (val.NoError == true)
            {
                JsonObject json = JsonParser.ParseString(AirHelper.GetDecryptString(val.ToString(), AirCommon.Get_New_Key));
                if (json.GetInt("errCode") == 1)
                {
                    JsonObject obj = json["data"] as JsonObject;
                    if (obj != null)
                    {
                        this.IsBeta = (obj.GetInt("isBeta") == 1);
                        this.LastMacVersion = obj.GetInt("version");
                    }
                }
            }
        }

        int _TipCountOfSMS = 0;
        /// <summary>
        /// -1 means "not loaded yet" for the file transfer count; see its getter.
        /// </summary>
        int _TipCountOfTransferFile = -1;
        int _TipCountOfText = 0;
        int _TipCountOfNotify = 0;
        int _TipCountOfCall = 0;

        public int TipCountOfSMS
        {
            get
            {
                return _TipCountOfSMS;
            }
            set
            {
                if (_TipCountOfSMS != value)
                {
                    _TipCountOfSMS = value;
                    OnTipCountChanged(Strings.StatusChangeOfSMS);
                }
            }
        }

        public int TipCountOfFileTransfer
        {
            get
            {
                // -1 marks a count that has not been loaded. The first read loads it from the
                // config, except for Nearby devices, which start at 0. Reading TipCount also
                // triggers this load.
                if (_TipCountOfTransferFile == -1)
                {
                    if (TransferFrom != AirTransferFrom.Nearby)
                        _TipCountOfTransferFile = AirConfig.Shares.Read(AirConfig.MessageTableSection, DeviceID).ToInt32();
                    else
                        _TipCountOfTransferFile = 0;

                    // For the system-message device, the loaded value is mirrored into the
                    // socket's system tip count.
                    if (DeviceID.Compare(Strings.GetSystemMessageDeviceId()))
                    {
                        Socket.TipCountOfSystem = _TipCountOfTransferFile;
                    }
                }
                return _TipCountOfTransferFile;
            }
            set
            {
                // Changes are persisted only for devices that are not Nearby. The tip event fires
                // in every case.
                if (_TipCountOfTransferFile != value)
                {
                    _TipCountOfTransferFile = value;
                    if (TransferFrom != AirTransferFrom.Nearby)
                        AirConfig.Shares.Write(AirConfig.MessageTableSection, DeviceID, value.ToString(), false);

                    OnTipCountChanged(AirConfig.MessageTableSection);
                }
            }
        }

        public int TipCountOfText
        {
            get
            {
                return _TipCountOfText;
            }
            set
            {
                if (_TipCountOfText != value)
                {
                    _TipCountOfText = value;
                    OnTipCountChanged(Strings.StatusChangeOfMessage);
                }
            }
        }

        public int TipCountOfNotify
        {
            get
            {
                return _TipCountOfNotify;
            }
            set
            {
                if (_TipCountOfNotify != value)
                {
                    _TipCountOfNotify = value;
                    // The notify count, unlike the others, is always written to the config on
                    // change.
                    AirConfig.Shares.Write(AirConfig.NotificationTableSection, DeviceID, value.ToString(), false);
                    OnTipCountChanged(AirConfig.NotificationTableSection);
                }
            }
        }

        public int TipCountOfCall
        {
            get
            {
                return _TipCountOfCall;
            }
            set
            {
                if (_TipCountOfCall != value)
                {
                    _TipCountOfCall = value;
                    OnTipCountChanged(Strings.StatusChangeOfCall);
                }
            }
        }

        public event EventHandler<AirDeviceStatusArgs> TipCountChangesCallBack;

        public int TipCountOfTransfer { get { return TipCountOfFileTransfer; } }

        /// <summary>
        /// 该设备所有未读提示数之和
        /// </summary>
        public int TipCount
        {
            // This is a plain sum. For example, SMS 2, file 1, text 0, notify 3 and call 0 give 6.
            get
            {
                return TipCountOfSMS + TipCountOfFileTransfer + TipCountOfText + TipCountOfNotify + TipCountOfCall;
            }
        }

        /// <summary>
        /// The key tells listeners which count changed. The change goes both to the shared event
        /// bus and to this device's own callback, in that order.
        /// </summary>
        void OnTipCountChanged(string tipKey)
        {
            AirDeviceStatusArgs arg = new AirDeviceStatusArgs(this, tipKey, true);
            EventBus.Shares.Post(arg);
            TipCountChangesCallBack?.Invoke(this, arg);
        }

        /// <summary>
        /// 同一台设备：设备标识相同
        /// </summary>
        public bool IsSameDevice(AirDevice other)
        {
            return other != null && DeviceID.Compare(other.DeviceID);
        }

        /// <summary>
        /// 同一账号下的同一台设备
        /// </summary>
        public bool EqualDevice(AirDevice other)
        {
            return IsSameDevice(other) && AccountId.Compare(other.AccountId);
        }

        string _myPubKey = string.Empty;
        string myPubKeyMD = string.Empty;

        /// <summary>
        /// Obtain Key by RSA , Transfer will Check KeyExchange
        /// </summary>
        /// <value>The public key MD.</value>
        public string PubKey
        {
            get
            {
                return _myPubKey;
            }
            set
            {
                // The hash is recomputed only when the key text changes, and an empty key gives an
                // empty hash.
                if (string.Compare(_myPubKey, value) != 0)
                {
                    _myPubKey = value;
                    if (_myPubKey.Length > 0)
                    {
                        myPubKeyMD = SeldeVia.Common.GetHashString(_myPubKey);
                    }
                    else
                    {
                        myPubKeyMD = string.Empty;
                    }
                }
            }
        }

        public string FCMID { get; set; } = string.Empty;

        /// <summary>
        /// Obtain PubKeyMd5 by getter
        /// </summary>
        /// <value>The public key MD5.</value>
        public string PubKeyMd5
        {
            get
            {
                // When a key is present but no hash has been stored yet, the hash is computed on
                // first read and cached.
                if (myPubKeyMD.Length > 0 || PubKey.Length == 0)
                {
                    return myPubKeyMD;
                }
                myPubKeyMD = SeldeVia.Common.GetHashString(_myPubKey);
                return myPubKeyMD;
            }
        }

        AirDeviceStatus uistatus = AirDeviceStatus.OffLine;
        AirDeviceStatus status = AirDeviceStatus.Default;

        public AirDeviceStatus UIStatus
        {
            get{ return uistatus; }
        }

        public AirDeviceStatus Status
        {
            get
            {
                return status;
            }
            // The event is posted only when the value actually changes. The token, though, is
            // cleared on every assignment of OffLine or Default, even when the status was already
            // that value.
            set
            {
                Log.Debug("Device({0}) set status: {1}", Name, value);
                if (status != value)
                {
                    status = value;
                    // Default is never copied into uistatus, so the icons keep showing the last
                    // concrete status. For example, going from Lan to Default leaves uistatus at
                    // Lan. IsLinking is then true and IsOnline is false.
                    if (value != AirDeviceStatus.Default)
                    {
                        uistatus = value;
                    }
                    // Reaching Lan restarts the ping back-off in OnTimedLanPing from its 60 s
                    // interval.
                    if (value == AirDeviceStatus.Lan)
                    {
                        stopPingLanTimes = 0;
                    }
                    OnDeviceStatusChanged(value);
                }
                if (status == AirDeviceStatus.OffLine || status == AirDeviceStatus.Default)
                {
                    Token7bb = "";
                }
            }
        }

        public bool IsLinked
        {
            get
            {
                // Linked needs both a Lan or Wan status and a non-empty token. Status changes to
                // OffLine or Default clear the token.
                return (status == AirDeviceStatus.Lan || status == AirDeviceStatus.Wan) && Token7bb.IsNotEmpty();
            }
        }

        public bool IsLinking
        {
            get
            {
                // Default counts as linking, so a device between states is treated as still in
                // progress.
                return status == AirDeviceStatus.Lan || status == AirDeviceStatus.Wan || status == AirDeviceStatus.Default;
            }
        }

        bool _isOpenSOSSocket = false;
        public bool IsOpenSOSWebSocket {
            get
            {
                return _isOpenSOSSocket;
            }
            set
            {
                _isOpenSOSSocket = value;
            }
        }

        public object LockLinkDevice = new object();

        public void AddLinkEnqueueNum()
        {
            iLinkEnqueueNumber++;
        }
        /// <summary>
        /// The result of the check is dropped here. The call is made for its side effect, which
        /// resets both counters once they balance.
        /// </summary>
        public void AddLinkDequeueNum()
        {
            iLinkDequeueNumber++;
            CheckLinkqueueNum();
        }
        public int LinkDequeueNum { get { return iLinkDequeueNumber; } }
        public int LinkEnqueueNum { get { return iLinkEnqueueNumber; } }
        /// <summary>
        /// This returns true when no dequeue has been counted yet, or when dequeues have caught up
        /// with enqueues. In the catch-up case both counters are reset. For example, after 3
        /// enqueues and 2 dequeues it returns false, and the third dequeue makes it true and sets
        /// both counters back to 0.
        /// </summary>
        public bool CheckLinkqueueNum()
        {
            bool result = false;
            if (iLinkDequeueNumber == 0)
            {
                result = true;
            }
            else if (iLinkDequeueNumber >= iLinkEnqueueNumber)
            {
                result = true;
                iLinkDequeueNumber = 0;
                iLinkEnqueueNumber = 0;
            }
            return result;
        }
        #endregion //refactor

        #region constructor
        public AirDevice()
        {
            // CreateDate stays MinValue until Convert finds a create date.
            CreateDate = DateTime.MinValue;
        }

        public AirDevice(string devId) : this()
        {
            DeviceID = devId;
        }
        #endregion //constructor

        #region LAN

        public object LockLinkLAN = new object();
        int iPingLanDequeueNumber = 0;
        int iLANDequeueNumber = 0;
        int iLinkEnqueueNumber = 0;
        int iLinkDequeueNumber = 0;

        public void AddLANLockNum()
        {
            iPingLanDequeueNumber++;
        }
        public void AddTryLinkLANCount()
        {
            iLANDequeueNumber++;
            CheckTryLinkLANCount();
        }
        /// <summary>
        /// The LAN pair follows the same rule as the link queue. AddLANLockNum counts the enqueue
        /// side and AddTryLinkLANCount the dequeue side, and both reset to 0 once the dequeue side
        /// reaches the other.
        /// </summary>
        public bool CheckTryLinkLANCount()
        {
            bool result = false;
            if (iLANDequeueNumber == 0)
            {
                result = true;
            }
            else if (iLANDequeueNumber >= iPingLanDequeueNumber)
            {
                result = true;
                iLANDequeueNumber = 0;
                iPingLanDequeueNumber = 0;
            }
            return result;
        }

        public void Dispose()
        {
            // Dispose always runs its body on the main thread. A call from another thread only
            // queues itself and returns at once, before any cleanup has happened. Because every
            // real run happens on the main thread, the flag check below needs no lock: a second
            // call, from anywhere, finds the flag set and returns.
            if(!NSThread.IsMain){
                BeginInvokeOnMainThread(Dispose);
                return;
            }

			try {
                if (_myIsDispose)
                {
                    return;
                }
                _myIsDispose = true;

                Log.Debug("Deivce Dispose(device): {0}  (method called)", Name);

                // This is read before anything is torn down, and it decides below whether the pipe
                // and link state are reset. The AirMirror getter builds a mirror if none exists,
                // so reading it here can create one.
                bool rdpStatus = this.AirMirror.IsRunning;
                StopLanMonitor();
                this.AbortWakeup(Strings.LEFT_METHOD);
                this.AbortLinkLan(Strings.LEFT_METHOD);
                this.AbortLinkWan(Strings.LEFT_METHOD);

                this.AbortGetBlacklist();

                AirSocket.Shares.DisposeDevice ?. Invoke(DeviceID);

                _TipCountOfNotify = 0;
                _TipCountOfCall = 0;
                _TipCountOfSMS = 0;
                _TipCountOfText = 0;
                // Tip counts are zeroed through their fields, so no tip event fires and nothing is
                // written to the config. The transfer count becomes 0, not the -1 "not loaded"
                // mark, so its getter will not reload it from the config afterwards.
                _TipCountOfTransferFile = 0;

                // The LAN and WAN attempt counters were already reset by the abort calls above.
                // These lines clear the ping and link pairs once more, together with the link
                // queue pair.
                iPingWanDequeueNumber = 0;
                iPingLanDequeueNumber = 0;
                iLinkDequeueNumber = 0;
                iLinkEnqueueNumber = 0;
                // Assigning null through these setters first clears the existing collection in
                // place. Anyone else still holding that instance sees it emptied. The next getter
                // access creates a new empty one.
                Notifys = null;
                WsRecvMsg = null;
                BlackList = null;
                // A null assignment stops the timer, unhooks OnTimedLanPing and disposes it.
                timerPingLan = null;
                CallStates = null;
                if (_myPidList != null)
                {
                    _myPidList.Clear();
                    _myPidList = null;
                }

                if (WebView != null)
                {
                    WebView.Dispose();
                    WebView = null;
                }

                // The pipe, status and token are left alone when a mirror was running or the
                // device is marked invalid. In that case the device keeps its link state after
                // Dispose.
                if (!rdpStatus && IsValid)
                {
                    this.PipeWebSocket.Close("method:(device, dispose)");
                    // The backing fields are written directly, bypassing the Status and Token7bb
                    // setters. So Dispose posts no status-changed event and writes no log line.
                    // AfterDispose uses the setters and does post the event.
                    status = AirDeviceStatus.OffLine;
                    uistatus = AirDeviceStatus.OffLine;
                    myToken7bb = "";
                    this.IsAlive = false;
                }

                this.LBSData = null;
                this.LBSBitData = null;
                WebView = null;
                CollectionItemView = null;
                // Dropping the backing delegate removes every AppVersionChanged subscriber at
                // once.
                _AppVersionChanged = null;
            } catch (Exception ex)
            {
                Log.Warning(ex, "method:(device, dispose)");
            }
        }

        public void AfterDispose()
        {
            this.PipeWebSocket.Close("begin:(device, afterDispose)");
            this.Status = AirDeviceStatus.OffLine;
            this.Token7bb = "";
            this.IsAlive = false;
        }
        public bool Equals(AirDevice dev)
        {
            bool result = false;
            if (dev != null)
            {
                result = this.DeviceID.Compare(dev.DeviceID);
            }
            return result;
        }

        public bool Equals(string deviceid)
        {
            bool result = false;
            // An empty or null id never matches, even against a device whose own id is empty.
            if (!deviceid.IsEmpty())
            {
                result = this.DeviceID.Compare(deviceid);
            }
            return result;
        }

        #endregion//LAN

        #region Pid

        long iPid = DateTimeHelper.CurrentUnixMilliseconds;
        List<string> _myPidList = new List<string>();
        /// <summary>
        /// Every read increments the counter and records a new id. A read from a log line or a
        /// debugger therefore also consumes an id and grows the list. The counter is seeded with
        /// the construction time in Unix milliseconds: a seed of 1000 makes the first read return
        /// "1001".
        /// </summary>
        public string CurrentPid
        {
            get
            {
                iPid++;
                string result = iPid.ToString();
                if (_myPidList == null)
                {
                    _myPidList = new List<string>();
                }
                _myPidList.Add(result);
                return result;
            }
        }

        /// <summary>
        /// Ids stay in the list until they are removed here. Dispose clears the list.
        /// </summary>
        public void RemovePid(string pid)
        {
            _myPidList.RemoveAll(item => item.Compare(pid));
        }

        public bool ExistsPid(string pid)
        {
            return _myPidList.Exists(item => item.Compare(pid));
        }
        #endregion // Pid

        #region LAN & WAN
        System.Timers.Timer myPingLanTimer;
        System.Timers.Timer timerPingLan
        {
            get
            {
                if (myPingLanTimer == null)
                {
                    myPingLanTimer = new System.Timers.Timer();
                    myPingLanTimer.Elapsed += OnTimedLanPing;
                    myPingLanTimer.Interval = 60000;
                    myPingLanTimer.AutoReset = true;
                }
                return myPingLanTimer;
            }
            set
            {
                if (value == null && myPingLanTimer != null)
                {
                    myPingLanTimer.Stop();
                    myPingLanTimer.Elapsed -= OnTimedLanPing;
                    myPingLanTimer.Dispose();
                }
                myPingLanTimer = value;
            }
        }

        int stopPingLanTimes = 0;

        public void StartLanMonitor(int timers)
        {
            // Assigning null disposes any previous timer. The getter then builds a fresh one with
            // a 60 s default, which the next line overrides. If the device is not alive, the old
            // timer is gone and no new one is created.
            timerPingLan = null;
            if (IsAlive)
            {
                // The argument is in seconds. Zero or negative values fall back to 10, so 0 gives
                // 10000 ms and 30 gives 30000 ms.
                timerPingLan.Interval = (timers <= 0 ? 10 : timers) * 1000;
                timerPingLan.Start();   
            }
        }

        public void StopLanMonitor()
        {
            // The field is checked, not the property, so stopping a monitor that was never started
            // does not create a timer just to dispose it.
            if (myPingLanTimer != null)
            {
                timerPingLan = null;
            }
        }

        /// <summary>
        /// This runs on a timer thread. Other threads can set the timer to null or replace it while
        /// it runs, which is why the field is re-read instead of using the timerPingLan getter,
        /// since that getter would create a new timer.
        /// </summary>
        void OnTimedLanPing(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (!ThreadManager.Shares.IsAlive(myDEVICE_LAN_ALIVENOTIFY) && !this.IsBattery_Offline)
                {
                    // The timer auto-resets, so it is stopped before LinkLan to keep it from
                    // firing again while the link attempt is still running. Only the branches
                    // below restart it.
                    myPingLanTimer?.Stop();
                    Socket?.LinkLan(this, "Ping Timer");

                    // StopLanMonitor or Dispose may have removed the timer during LinkLan. In that
                    // case it is not restarted.
                    if (myPingLanTimer == null)
                    {
                        return;
                    }
                    if (Status != AirDeviceStatus.Lan && IsAlive)
                    {
                        stopPingLanTimes++;
                        // The interval grows with consecutive misses. Counts 10 to 19 wait 2
                        // minutes, counts above 30 wait 5 minutes, and any other count waits 60 s.
                        if (stopPingLanTimes >= 10 && stopPingLanTimes < 20)
                        {
                            myPingLanTimer.Interval = 2 * 60 * 1000;
                        }
                        else if (stopPingLanTimes > 30)
                        {
                            myPingLanTimer.Interval = 5 * 60 * 1000;
                        }
                        else
                        {
                            myPingLanTimer.Interval = 60000;
                        }
                        myPingLanTimer.Start();
                    }
                    else
                    {
                        // When the device is on Lan, or no longer alive, the counter is reset and
                        // the timer stays stopped. Nothing in this handler starts it again.
                        stopPingLanTimes = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Ping Timer");
            }
        }
        #endregion //LAN & WAN

        #region JSONAction__

        object LockBlackList = new object();

        public bool IsBlacklistApp(string apk)
        {
            bool result = false;
            if (BlackList != null && BlackList.ContainsKey(apk))
            {
                result = BlackList[apk].State;
            }
            return result;
        }

        public void AbortGetBlacklist()
        {
            string threadmethod = Strings.DEVICE_GETBLACKLIST_METHOD + this.DeviceID;
            ThreadManager.Shares.Abort(threadmethod, "");
        }
        /// <summary>
        /// 查询黑名单
        /// </summary>
        /// <param name="callBack">Call back.</param>
        public void GetBlacklistThread(EventHandler callBack)
        {
            string threadmethod = Strings.DEVICE_GETBLACKLIST_METHOD + this.DeviceID;
            // Only one blacklist fetch runs per device. If one is already in progress, the
            // callback runs at once on the caller's thread with the list as it stands, before that
            // fetch has finished.
            if (ThreadManager.Shares.IsAlive(threadmethod))
            {
                if (callBack != null)
                {
                    callBack(this, EventArgs.Empty);
                }
                return;
            }
            ThreadManager.Shares.Add(threadmethod, () => {
                JsonGetBlacklist(callBack);
            });
        }

        string GetBlackAppData()
        {
			return Socket.GetDataFromPhone(this, Strings.GET_SETTING_RULE_METHOD).ToString();
        }

        void JsonGetBlacklist(EventHandler callBack)
        {
            lock (LockBlackList)
            {
                try
                {
                    // Entries marked IsSaving are kept across a refresh and put back first.
                    // Because the server loop skips packages already present, a server entry never
                    // replaces one of them. All other entries are dropped before the request is
                    // sent, so a failed request leaves only the IsSaving ones.
                    Dictionary<string, AirNotify> newJsonDict = new Dictionary<string, AirNotify>();
                    if (BlackList != null)
                    {
                        foreach (KeyValuePair<string, AirNotify> item in BlackList)
                        {
                            if (item.Value.IsSaving)
                            {
                                newJsonDict.Add(item.Key, item.Value);
                            }
                        }
                        BlackList.Clear();
                    }
                    else
                    {
                        BlackList = new Dictionary<string, AirNotify>();
                    }

                    if (newJsonDict.Count > 0)
                    {
                        foreach (KeyValuePair<string, AirNotify> item in newJsonDict)
                        {
                            BlackList.Add(item.Key, item.Value);
                        }
                    }
                    
                    // This call blocks this thread while holding LockBlackList, so another fetch
                    // for this device waits until it finishes.
                    JsonObject obj = JsonParser.ParseString(GetBlackAppData());
                    if (obj != null && obj.ContainsKey("data"))
                    {
                        if (obj.GetString(Strings.KEY_ERROR).Compare(Strings.NO_ERROR_CODE))
                        {
                            JsonArray data = obj.GetArray("data");
                            if (data != null && data.Count > 0)
                            {
                                foreach (JsonObject item in data)
                                {
                                    if (item.ContainsKey("package_name") && item.ContainsKey("app_name"))
                                    {
                                        string pkg = item.GetString("package_name");
                                        string name = item.GetString("app_name");
                                        // A server entry is skipped if its name or package is
                                        // empty, or if the package is already present. For
                                        // duplicate packages, the first one wins.
                                        if (!name.IsEmpty() && !pkg.IsEmpty() && !BlackList.ContainsKey(pkg))
                                        {
                                            BlackList.Add(pkg, new AirNotify(pkg, name, null, true));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return;
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "LinkDeviceByConfigThread AnalyzeJsonAppBlackData");
                }
                finally
                {
                    // The callback runs in finally, so it is called once on success, on failure
                    // and on thread abort alike.
                    if (callBack != null)
                    {
                        callBack(this, EventArgs.Empty);
                    }
                }
            }
        }

        #endregion //JSONAction__

        #region thread__ping
        long _pingLanDelayTime = 0;

        void LinkDeviceLANAction(string fromModule)
        {
            try
            {
                if (Socket.Invalid() || !IsAlive)
                {
                    return;
                }
                long now = DateTimeHelper.CurrentUnixSeconds;
                // LAN links are throttled to one per more than 2 s. For example, calls at seconds
                // 100 and 102 send only the first, and a call at 103 sends again.
                if ((now - _pingLanDelayTime) > 2)
                {
                    _pingLanDelayTime = now;
                    Socket.LinkLan(this, string.Format("LINK DEVICE LAN Thread call. m:{0}", fromModule));
                }                
            }
            catch (System.Threading.ThreadAbortException ex)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "LinkDeviceLANAction");
            }
        }

        void LinkDeviceWANAction()
        {
            try
            {
                if (Socket.Invalid() || !IsAlive)
                {
                    return;
                }
                
                Socket.LinkWan(this);
            }
            catch (System.Threading.ThreadAbortException ex)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "LinkDeviceWANAction");
            }
        }

        /// <summary>
        /// 创建LAN线程
        /// </summary>
        /// <param name="fromModule"></param>
        public void StartLinkLAN(string fromModule)
        {
			if (ThreadManager.Shares.IsAlive(myDEVICE_LAN_ALIVENOTIFY))
            {
                Log.Debug("device is linking Lan({0}): {1}", Name, fromModule);
                return;
            }

            #region Log process flow.
            Log.Debug("LinkDevice from:{0} begin to link: {1}", fromModule, Info);
            #endregion
            // The LAN thread is started only when the net option has an address and IsLocal is
            // false. Otherwise this call does nothing.
            if (NetOption.IsEmpty == false && NetOption.IsLocal == false)
            {
                ThreadManager.Shares.Add(myDEVICE_LAN_ALIVENOTIFY, () => LinkDeviceLANAction(fromModule));
            }
        }

        /// <summary>
        /// 终止LAN线程
        /// </summary>
        /// <param name="fromModule"></param>
        public void AbortLinkLan(string fromModule)
        {
            // Aborting the LAN thread also resets its counter pair, so a later check starts from
            // 0/0 and returns true.
            iPingLanDequeueNumber = 0;
            iLANDequeueNumber = 0;
            ThreadManager.Shares.Abort(myDEVICE_LAN_ALIVENOTIFY, "");
        }

        /// <summary>
        /// 创建WAN线程
        /// </summary>
        /// <param name="fromModule"></param>
        public void StartLinkWAN(string fromModule)
        {
            // Unlike LAN, the WAN thread has no net option precondition; the only guard is that
            // one per device is already running.
            if (ThreadManager.Shares.IsAlive(myDEVICE_WAN_ALIVENOTIFY))
            {
                Log.Debug("device is linking Wan({0}): {1}", Name, fromModule);
                return;
            }
            ThreadManager.Shares.Add(myDEVICE_WAN_ALIVENOTIFY, LinkDeviceWANAction);
        }

        /// <summary>
        /// 终止WAN线程
        /// </summary>
        /// <param name="fromModule"></param>
        public void AbortLinkWan(string fromModule)
        {
            // Aborting the WAN thread resets the WAN counter pair in the same way.
            iPingWanDequeueNumber = 0;
            iWANDequeueNumber = 0;
            ThreadManager.Shares.Abort(myDEVICE_WAN_ALIVENOTIFY, "");
        }

        public object LockLinkWAN = new object();
        int iPingWanDequeueNumber = 0;
        int iWANDequeueNumber = 0;

        public bool IsAlive = true;

        public void AddWANLockNum()
        {
            iPingWanDequeueNumber++;
        }
        public void AddTryLinkWANCount()
        {
            iWANDequeueNumber++;
            CheckTryLinkWANCount();
        }
        /// <summary>
        /// The WAN pair follows the same rule, with AddWANLockNum as the enqueue side.
        /// </summary>
        public bool CheckTryLinkWANCount()
        {
            bool result = false;
            if (iWANDequeueNumber == 0)
            {
                result = true;
            }
            else if (iWANDequeueNumber >= iPingWanDequeueNumber)
            {
                result = true;
                iWANDequeueNumber = 0;
                iPingWanDequeueNumber = 0;
            }
            return result;
        }

        private string myToken7bb = string.Empty;
        public string Token7bb
        {
            get
            {
                return myToken7bb;
            }
            set
            {
                // Token values are never logged; only "***" or "" shows whether one was set.
                Log.Debug("Set Token7bb from:({0})[{1}]-> [{2}]", Info, string.IsNullOrEmpty(myToken7bb) ? "" : "***", string.IsNullOrEmpty(value) ? "" : "***");
                myToken7bb = value;
            }
        }

        public void SetToken7bbEmpty(string fromModule)
        {
            Log.Information("Remove additional fld  device((Tag:{0})({1}.Count:{3}({1}) - token:{2}", fromModule, Info, string.IsNullOrEmpty(Token7bb) ? "" : "***");
            Token7bb = "";
        }

        public string SOSCode { get; set; }
        public string SOSToken { get; set; }
        public string RS_Key { get; set; }
        public int HeartbeatTimer { get; set; }
        #endregion//thread__ping
        
        #region Call
        Dictionary<string, AirCallState> mycallstates;
        public Dictionary<string, AirCallState> CallStates
        {
            get
            {
                if (mycallstates == null)
                {
                    mycallstates = new Dictionary<string, AirCallState>();
                }
                return mycallstates;
            }
            set
            {
                if (value == null && mycallstates != null)
                {
                    mycallstates.Clear();
                }
                mycallstates = value;
            }
        }
        #endregion
        static object LockConvert = new object();

        #region AirDevice
        /// <summary>
        /// Convert the specified userDevices and arrDevices.
        /// </summary>
        /// <param name="accountid">accountId.</param>
        /// <param name="userDevices">User devices.</param>
        /// <param name="arrDevices">Arr devices.</param>
        public static List<AirDevice> Convert(string accountid, List<AirDevice> userDevices, JsonArray arrDevices)
        {
            // Each entry needs an account id and one of the two device id keys. Entries without
            // them are skipped.
            List<AirDevice> res = new List<AirDevice>();
            try
            {
                if (arrDevices != null)
                {
                    // A static lock serializes every conversion, so concurrent calls cannot
                    // interleave updates to shared device objects.
                    lock (LockConvert)
                    {
                        foreach (JsonObject obj in arrDevices)
                        {
                            AirDevice dev = null;
                            if (obj.ContainsKey(Strings.DATABASE_ACCOUNTID))
                            {
                                if(obj.ContainsKey(Strings.DATABASE_DEVICEID) || obj.ContainsKey(Strings.DATABASE_DEV_ID))
                                {
                                    string devId = obj.GetString(
                                        Strings.DATABASE_DEVICEID, 
                                        Strings.DATABASE_DEV_ID);
                                    if (userDevices != null)
                                    {
                                        // A device already in userDevices is updated in place
                                        // instead of being replaced, so existing references to it
                                        // see the new data.
                                        dev = userDevices.Find(item => item.Equals(devId));
                                    }
                                    if (dev == null)
                                    {
                                        dev = new AirDevice(devId);
                                    }
                                    // These two fields are set before the account check. They
                                    // therefore change a matched device even when the entry
                                    // belongs to another account.
                                    dev.IsAlive = true;
                                    dev.AccountId = obj.GetString(Strings.DATABASE_ACCOUNTID);
                                    // The account ids are compared case-insensitively. Devices of
                                    // another account are not added to the result and do not get
                                    // the fields below.
                                    if (string.Compare(accountid, dev.AccountId, true) == 0)
                                    {
                                        dev.ApnsToken = obj.GetString(Strings.KEY_DEVICE_TOKEN);
                                        dev.Name = obj.GetString(Strings.KEY_NAME);
                                        dev.ChannelToken = obj.GetString(
                                            Strings.KEY_CHANNEL_TOKEN,
                                            Strings.KEY_CHANNEL_TOKEN_VALUE);
                                        dev.LogicKey = obj.GetString(
                                            Strings.DATABASE_PASSWDKEY,
                                            Strings.DATABASE_PASSWDKEY_VALUE);
                                        dev.Model = obj.GetString(Strings.DATABASE_DEVICEMODEL);
                                        dev.PictureUrl = obj.GetString(Strings.DATABASE_PICTUREURL);

                                        // A picture path that does not start with "http" (which
                                        // also covers "https") or "//" is treated as relative and
                                        // gets the download base prefixed.
                                        if (!dev.PictureUrl.StartsWith("http", StringComparison.Ordinal)
                                           && !dev.PictureUrl.StartsWith("//", StringComparison.Ordinal))
                                        {
                                            dev.PictureUrl = string.Format("{0}{1}",
                                                                                AirSetting.UrlBasePersonHeadImageDownload,
                                                                                dev.PictureUrl);
                                        }
                                        dev.SDKApiLevel = obj.GetString(Strings.DATABASE_SDKAPILEVEL,
                                                                        Strings.KEY_OSVERSION);
                                        dev.Manufacturer = obj.GetString(Strings.DATABASE_MANUFACTURER);
                                        // When several version keys are present, the last one read
                                        // wins: DATABASE_VERSION, then DATABASE_APPVERSION, then
                                        // KEY_APPVERSION.
                                        if (obj.ContainsKey(Strings.KEY_APPVERSION))
                                        {
                                            dev.AppVersion = obj.GetString(Strings.KEY_APPVERSION);
                                        }
                                        if (obj.ContainsKey(Strings.DATABASE_APPVERSION))
                                        {
                                            dev.AppVersion = obj.GetString(Strings.DATABASE_APPVERSION);
                                        }
                                        if (obj.ContainsKey(Strings.DATABASE_VERSION))
                                        {
                                            dev.AppVersion = obj.GetString(Strings.DATABASE_VERSION);
                                        }
                                        dev.IMSI = obj.GetString(Strings.KEY_SIMIMSI);
                                        dev.GCMID = obj.GetString(Strings.DATABASE_GCMID, Strings.KEY_SOS_GCM);
                                        dev.FCMID = obj.GetString(Strings.KEY_FCMID);
                                        dev.PubKey = obj.GetString(Strings.KEY_RSA_PUBLIC);
                                        dev.IsBeta = (obj.GetInt(Strings.DATABASE_ISBETA) == 1);
                                        dev.LastMacVersion = obj.GetInt(Strings.DATABASE_LAST_MAC_VERSION);
                                        if (obj.ContainsKey(Strings.DATABASE_CREATEDATE))
                                        {
                                            // DateTime.Parse uses the current culture and throws
                                            // on bad input. The catch below then ends the whole
                                            // conversion.
                                            dev.CreateDate = DateTime.Parse(obj.GetString(Strings.DATABASE_CREATEDATE));
                                        }
                                        if (obj.ContainsKey(Strings.DATABASE_NET_OPTION))
                                        {
                                            dev.NetOption = AirNetOption.Convert(obj.GetObject(Strings.DATABASE_NET_OPTION));
                                        }
                                        // If both net option keys are present, DATABASE_NETOPTION
                                        // overrides DATABASE_NET_OPTION.
                                        if (obj.ContainsKey(Strings.DATABASE_NETOPTION))
                                        {
                                            dev.NetOption = AirNetOption.Convert(obj.GetObject(Strings.DATABASE_NETOPTION));
                                        }
                                        if (obj.ContainsKey(Strings.DATABASE_ISPC))
                                        {
                                            dev.DeviceType = (AirDeviceType)obj.GetInt(Strings.DATABASE_ISPC);
                                        }
                                        if (obj.ContainsKey(Strings.KEY_GROUPNAME))
                                        {
                                            dev.GroupName = obj.GetString(Strings.KEY_GROUPNAME);
                                        }
                                        if (obj.ContainsKey(Strings.KEY_REMARK))
                                        {
                                            dev.Remark = obj.GetString(Strings.KEY_REMARK);
                                        }

                                        Log.Information("Convert Device Info:({0})({1},code:{2})--Os:{3}", dev.Name, dev.AppVersion, dev.LastMacVersion, dev.SDKApiLevel);

                                        
                                        if (obj.ContainsKey(Strings.DATABASE_ADDON_MATCH_PHONE_VERSION))
                                        {
                                            dev.AirMirror.AddonMatchPhoneVersion = obj.GetString(Strings.DATABASE_ADDON_MATCH_PHONE_VERSION).ToInt32();
                                        }
                                        dev.AirMirror.AddonMatchMacVersion = obj.GetString(Strings.DATABASE_ADDON_MATCH_MAC_VERSION);
                                        
                                        if (string.IsNullOrEmpty(dev.Name))
                                        {
                                            dev.Name = dev.Model;
                                        }
                                        // If a device id appears twice, only the first converted
                                        // device is kept.
                                        if (!res.Exists(item => item.DeviceID.Compare(dev.DeviceID)))
                                        {
                                            res.Add(dev);
                                        }
                                    }  
                                } 
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the loop. The devices converted before it are still
                // returned, and they can include updated shared objects.
                Log.Warning(ex, "Convert MyDevice");
            }
            return res;
        }
        #endregion // AirDevice

        #region Pubilc
        bool _myIsDispose = false;
        public void Wakeup(string fromModule = "")
        {
            if (Socket != null && IsAlive)
            {
                string str = Strings.DEVICE_WAKEUP_METHOD + this.DeviceID;
                Log.Debug("Do Device Wakeup: {0}  method({1}) called", Name, fromModule);
                // The thread name includes the device id, so at most one wakeup runs per device. A
                // second request while it runs is dropped.
                if (ThreadManager.Shares.IsAlive(str))
                {
                    return; //do not allow wakeup twice.
                }
                ThreadManager.Shares.Add(str, delegate
                {
                    Socket.SendWakeupCmd(this, 0, fromModule + ".WakeUp");
                });
            }
            else
            {
                Log.Information("device:{0} not inited, click start wakeup failed.", Name);
            }
        }

        public void AbortWakeup(string fromModule)
        {
            string str = Strings.DEVICE_WAKEUP_METHOD + this.DeviceID;
            ThreadManager.Shares.Abort(str, "");
        }
        #endregion//Pubilc

        #region RTC

        private MqttRTCClient _Client;

        public MqttRTCClient Client
        {
            get { return _Client; }
            set { _Client = value; }
        }
        #endregion

        #region static
        /// <summary>
        /// LocalDevice is built once per process, with the Mac's UUID as its device id.
        /// </summary>
        static AirDevice()
        {
            _localDevice = new AirDevice(quameVik.CoreFoundation.Common.GetMacUUID());
        }
        
        static AirDevice _localDevice;
        public static AirDevice LocalDevice
        {
            get
            {
                return _localDevice;
            }
        }
        #endregion
        public long ErrCode;

        AirDeviceStatus _orignalStatus = AirDeviceStatus.Default;
        public AirDeviceStatus OrignalStatus
        {
            get
            {
                return _orignalStatus;
            }
            set
            {
                _orignalStatus = value;
            }
        }

        public string DeviceIDAndMirrorType
        {
            get
            {
                return string.Format(
                    "{0}_{1}",
                    this.DeviceID,
                    this.AirMirror.DisplayMode.ToString()
                );
            }
        }

        string _devIDAndMirrorTypeReal = string.Empty;
        public string DeviceIDAndMirrorTypeOrigin
        {
            get
            {
                return _devIDAndMirrorTypeReal;
            }
            set
            {
                _devIDAndMirrorTypeReal = value;
            }
        }

        public string AccountID
        {
            get
            {
                return this.AccountId;
            }
            set
            {
                this.AccountId = value;
            }
        }

        public string unique_id
        {
            get
            {
                return this.DeviceID;
            }
            set
            {
                this.DeviceID = value;
            }
        }

        public bool IsSOS
        {
            get
            {
                var dt = this.DeviceType.ToString().ToLower();
                // The test matches substrings of the lower-cased enum name, so "unattended" also
                // matches "attended". Renaming enum members changes the result.
                return dt.Contains("sos") || dt.Contains("unattended") || dt.Contains("attended");
            }
        }

        public string OSVersion
        {
            get
            {
                return this.SDKApiLevel;
            }
            set
            {
                this.SDKApiLevel = value;
            }
        }

        bool _isUnattendedRS = false;
        public bool IsUnattendedRS
        {
            get
            {
                return _isUnattendedRS;
            }
            set
            {
                _isUnattendedRS = value;
            }
        }

        string _dstDevID = string.Empty;
        public string Target_DeviceID
        {
            get
            {
                // Without an explicit target, the device targets itself; the same holds for the
                // device type below.
                if (_dstDevID.IsEmpty()) {
                    return DeviceID;
                }
                return _dstDevID;
            }
            set
            {
                _dstDevID = value;
            }
        }

        public bool IsWindowRS
        {
            get
            {
                return DeviceType == AirDeviceType.Win_RemoteSupport || DeviceType == AirDeviceType.Win_Attended_RemoteSupport || DeviceType == AirDeviceType.Win_Unattended_RemoteSupport;
            }
        }

        AirDeviceType _dstDeviceType = AirDeviceType.Unknow;
        public AirDeviceType Target_DeviceType
        {
            get
            {
                if (_dstDeviceType == AirDeviceType.Unknow) {
                    return DeviceType;
                }
                return _dstDeviceType;
            }
            set
            {
                _dstDeviceType = value;
            }
        }

        bool _isSource= false;
        public bool IsSource
        {
            get
            {
                return _isSource;
            }
            set
            {
                _isSource = value;
            }
        }

        bool _printImage = false;
        /// <summary>
        /// 是否进入打印模式
        /// </summary>
        /// <value><c>true</c> if print image; otherwise, <c>false</c>.</value>
        public bool PrintImage
        {
            get
            {
                return _printImage;
            }
            set
            {
                _printImage = value;
            }
        }

        bool _isRS = false;
        public bool IsRS
        {
            get
            {
                return _isRS;
            }
            set
            {
                _isRS = value;
            }
        }

        bool _WebRtcIsRemote = false;
        public bool WebRtcIsRemote
        {
            get
            {
                return _WebRtcIsRemote;
            }
            set
            {
                _WebRtcIsRemote = value;
            }
        }

        MqttFeatureType _rs_displayMode = MqttFeatureType.NONE;
        public MqttFeatureType DisplayMode
        {
            get
            {
                return _rs_displayMode;
            }
            set
            {
                _rs_displayMode = value;
            }
        }

        public string SessionID
        {
            get
            {
                // SOS devices use RS_Key. Other devices use the mirror session, and without one
                // each read returns a new random id, so two reads differ. For non-SOS devices,
                // reading this creates an AirMirror if none exists.
                if (IsSOS)
                {
                    return RS_Key;
                }
                else if (this.AirMirror != null && !string.IsNullOrEmpty(this.AirMirror.Session))
                {
                    return this.AirMirror.Session;
                }
                return Guid.NewGuid().ToString("N");
            }
        }

        public skSignalInfo signal;
        public skTurnInfo turn;

        public void SaveSignal(string jsonValue)
        {
            signal = Newtonsoft.Json.JsonConvert.DeserializeObject<skSignalInfo>(jsonValue);
        }

        public void SaveTurn(string jsonValue)
        {
            turn = Newtonsoft.Json.JsonConvert.DeserializeObject<skTurnInfo>(jsonValue);
        }

		public static void SetErrCode(AirDevice dev, long errCode)
		{
			// A null device or a zero code is ignored, so zero never overwrites a stored error.
			if (dev == null || errCode == 0)
				return;
            
            RTCStatistics.Instance(dev).ErrCode = errCode;
		}
    }
}
