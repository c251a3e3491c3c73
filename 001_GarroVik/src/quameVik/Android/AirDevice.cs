/*
 * Holds the desktop-side state of one linked phone and fills it from the server's device-list
 * JSON. Convert reuses the instances already in userDevices, keyed by deviceId, so objects held
 * elsewhere are updated in place; unknown ids get a new instance flagged IsNewDevice. Property
 * setters raise DeviceStatusChangesCallBack or TipCountChangesCallBack only when the value
 * actually changes, and two tip counts are also written to AirConfig. Three LockNum/TryCount pairs
 * limit link attempts for the device, LAN and WAN paths: each Add*LockNum raises a threshold, and
 * each AddTry* counts an attempt and resets both counters once the threshold is reached.
 */
using System;
using System.Collections.Generic;
using System.Net;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
	public class AirDevice
	{
		#region property

		/// <summary>
		/// Set to true only by Convert, when the deviceId was not found in userDevices; nothing in
		/// this class clears it.
		/// </summary>
		public bool IsNewDevice;
		public AirNetOption NetOption;
		public AirLBSData LBSData;
		public AirLBSBitData LBSBitData;
		public bool IsDefault;

		public event EventHandler<AirDeviceStatusArgs> DeviceStatusChangesCallBack;
		public event EventHandler<AirDeviceStatusArgs> TipCountChangesCallBack;

		public AirMsgType LastMsgType;
		private Int32 _taskCount = 0;
		public Int32 TaskCount {
			get {return _taskCount;}
			set {
				_taskCount = value;
			}
		}
		private Int32 mLANVNCPort = 0;
		private Int32 mCheckKeyLANTimestamp = 0;

		public Int32 LANVNCPort {
			get {return mLANVNCPort;}
			set {mLANVNCPort = value;}
		}

		public Int32 CheckKeyLANTimestamp {
			get {return mCheckKeyLANTimestamp;}
			set {mCheckKeyLANTimestamp = value;}
		}

		//vnc plugin
		private bool mIsSupportPluginVNC = false;
		private Int32 mPluginVNCVersions = 0;
		private String mPluginVNCUpdateLogUrl = String.Empty;
		private String mPluginVNCDownloadUrl = String.Empty;
		private String mPluginVNCUpdateFromUrl = String.Empty;
		private Int32 mPluginVNCPhoneVersions = 0;
		private String mPluginVNCPCVersions = String.Empty;
		private String mPluginVNCMACVersions = String.Empty;
		private String mPluginVNCPackageName = String.Empty;

		/// <summary>
		/// Read-only from outside; only Convert sets the backing field, from "support_plugin_vnc".
		/// </summary>
		public bool SupportPluginVNC {
			get {return mIsSupportPluginVNC;}
		}

		public Int32 PluginVNCVersions {
			get {return mPluginVNCVersions;}
			set {mPluginVNCVersions = value;}
		}

		public String PluginVNCUpdateLogUrl {
			get {return mPluginVNCUpdateLogUrl;}
			set {mPluginVNCUpdateLogUrl = value;}
		}

		public String PluginVNCDownloadUrl {
			get {return mPluginVNCDownloadUrl;}
			set {mPluginVNCDownloadUrl = value;}
		}

		public String PluginVNCUpdateFromUrl {
			get {return mPluginVNCUpdateFromUrl;}
			set {mPluginVNCUpdateFromUrl = value;}
		}

		public Int32 PluginVNCPhoneVersions {
			get {return mPluginVNCPhoneVersions;}
			set {mPluginVNCPhoneVersions = value;}
		}

		public String PluginVNCPCVersions {
			set {mPluginVNCPCVersions = value;}
		}

		public String PluginVNCMACVersions {
			get {return mPluginVNCMACVersions;}
			set {mPluginVNCMACVersions = value;}
		}

		public String PluginVNCPackageName {
			get {return mPluginVNCPackageName;}
			set {mPluginVNCPackageName = value;}
		}

		Int32 _TipCountOfSMS = 0;
		/// <summary>
		/// The SMS count raises the change event but is not persisted, unlike the file-transfer and
		/// notify counts.
		/// </summary>
		public Int32 TipCountOfSMS {
			get { 
				return _TipCountOfSMS;
			}
			set { 
				if (_TipCountOfSMS != value) {
					_TipCountOfSMS = value;
					this.onTipCountChanges ("TipCountOfSMS");
				}
			}
		}
		Int32 _TipCountOfFileTransfer = 0;
		public Int32 TipCountOfFileTransfer {
			get { 
				return _TipCountOfFileTransfer;
			}
			set { 
				if (_TipCountOfFileTransfer != value) {
					_TipCountOfFileTransfer = value;
					// The count is stored under this section name and keyed by DeviceID, so
					// DeviceID should already be set when the count changes. The write happens
					// before the event is raised.
					GarroVik.AirConfig.GetInstance().Write ("TipCountOfFileTransfer", this.DeviceID, value.ToString ());
					this.onTipCountChanges ("TipCountOfFileTransfer");
				}
			}
		}

		Int32 _TipCountOfNotify = 0;
		public Int32 TipCountOfNotify {
			get { 
				return _TipCountOfNotify;
			}
			set { 
				if (_TipCountOfNotify != value) {
					_TipCountOfNotify = value;
					GarroVik.AirConfig.GetInstance().Write ("TipCountOfNotify", this.DeviceID, value.ToString ());
					this.onTipCountChanges ("TipCountOfNotify");
				}
			}
		}

		Int32 _TipCountOfCall = 0;
		public Int32 TipCountOfCall {
			get { 
				return _TipCountOfCall;
			}
			set { 
				if (_TipCountOfCall != value) {
					_TipCountOfCall = value;
					this.onTipCountChanges ("TipCountOfCall");
				}
			}
		}

		string mPubKey = string.Empty;
		/// <summary>
		/// The hash is recomputed only when the key really changes, and setting an empty key clears
		/// the cached hash.
		/// </summary>
		public string PubKey {
			get {
				return mPubKey;
			}
			set { 
				if (string.Compare (mPubKey, value) != 0) {
					mPubKey = value;
					if (mPubKey.Length > 0) {
						mPubKeyMd5 = Common.GetHashString (mPubKey);
					} else {
						mPubKeyMd5 = string.Empty;
					}	
				}
			}
		}

		string mPubKeyMd5 = string.Empty;
		/// <summary>
		/// The hash is computed lazily when the cache is empty but a key exists. When the key is
		/// empty, the getter returns the empty cache and computes nothing.
		/// </summary>
		public string PubKeyMd5 { 
			get {
				if (mPubKeyMd5.Length > 0 || this.PubKey.Length == 0) {
					return mPubKeyMd5;
				}
				mPubKeyMd5 = Common.GetHashString (mPubKey);
				return mPubKeyMd5;
			}
		}


		//状态相关
		private AirDeviceStatus mStatus;
		/// <summary>
		/// Assigning the same status again sends no event. Use OnDeviceStatusChanged to force a
		/// notification.
		/// </summary>
		public AirDeviceStatus Status {
			get {
				return mStatus;
			}
			set { 
				if (mStatus != value) {
					mStatus = value;
					var ea = new AirDeviceStatusArgs (this, value);
					if (DeviceStatusChangesCallBack != null) {
						DeviceStatusChangesCallBack (this, ea);
					}
				}
			}
		}

		/// <summary>
		/// Notify and CallState return the live dictionaries, so callers add and remove entries
		/// directly on this device's state.
		/// </summary>
		private Dictionary<String, AirNotify> mDictNotify = new Dictionary<string, AirNotify> ();
		public Dictionary<string, AirNotify> Notify {
			get {return mDictNotify;}
		}
		private Dictionary<string, AirCallState> mDictCallState = new Dictionary<string, AirCallState> ();
		public Dictionary<string, AirCallState> CallState {
			get {return mDictCallState;}
		}
		private Dictionary<string, AirSMS> mDictID_SMS = new Dictionary<string, AirSMS> ();  //id和sms的表
		private Dictionary<string, AirSMS> mDictPID_SMS = new Dictionary<string, AirSMS> (); //pid和sms的表
		private Int32 mLinkDevicelockNum = 0;
		private Int32 mTryLinkDeviceCount = 0;
		private Int32 mTryLinkLANCount = 0;
		private Int32 mLinkLANLockNum = 0;
		private Int32 mTryLinkWANCount = 0;
		private Int32 mLinkWANLockNum = 0;

		/// <summary>
		/// These are public lock objects for callers that coordinate link attempts. The counter
		/// methods below take no lock themselves.
		/// </summary>
		public object LockLinkDevice = new object ();
		public object LockLinkLAN = new object ();
		public object LockLinkWAN = new object ();
		#endregion

		#region mem
		public AirDevice ()
		{
		}

		public string AccountId = string.Empty;
		public string ID = string.Empty;
		public string Name = string.Empty;
		public string DeviceID = string.Empty;
		public string ChannelToken = string.Empty;
		public string LogicKey = string.Empty;
		public string Manufacturer = string.Empty;
		public string Model = string.Empty;
		public string PictureUrl = string.Empty;
		public string OSVersion = string.Empty;
		public string SDKApiLevel = string.Empty;
		public string AppVersion = string.Empty;
		public string IMSI = string.Empty;
		public DateTime CreateDate = DateTime.MinValue;
		public bool CanReadSMS = true; //手机发送过来给桌面端的key可否读SMS
		public bool CanReadCallLog = true;
		public bool CanReadContact = true;
		public DateTime LastLANStatTime = DateTime.MinValue;
		public DateTime LastWANStatTime = DateTime.MinValue;
		public string Token7bbWAN = string.Empty;
		public string Token7bbLAN = string.Empty;  //用于局域网wifi直连的token
		public Int32 MsgID;
		public bool HasMatch;
		public bool HasPing;
		public bool RedoStartVNC;
		public AirCloudTranferSetting CloudTranferSetting;


		/// <summary>
		/// Raises the status event with AirDeviceStatus.Default, whatever the current Status is,
		/// and leaves mStatus unchanged.
		/// </summary>
		public void OnDeviceStatusChanged ()
		{ //用于timer触登录后的设备状态变化告知
			if (DeviceStatusChangesCallBack != null) {
				DeviceStatusChangesCallBack (this, new AirDeviceStatusArgs (this, AirDeviceStatus.Default));
			}
		}

		/// <summary>
		/// The changed property's name travels in the event args, so one handler can tell which tip
		/// count changed.
		/// </summary>
		private void onTipCountChanges (string propName)
		{
			if (TipCountChangesCallBack != null) {
				TipCountChangesCallBack (this, new AirDeviceStatusArgs (this, propName));
			}
		}

		public void AddDeviceLockNum ()
		{
			this.mLinkDevicelockNum++;
		}

		public void AddTryLinkDeviceCount ()
		{
			// The result of the check is discarded here. When it resets the counters, the next
			// check starts from zero attempts.
			this.mTryLinkDeviceCount++;
			this.CheckTryLinkDeviceCount ();
		}

		/// <summary>
		/// Returns true when no attempt has been counted yet, or when the attempt count has reached
		/// the lock number; in the second case both counters are reset to 0. Example:
		/// AddDeviceLockNum is called twice, giving a lock of 2. The first AddTryLinkDeviceCount
		/// makes try 1, and 1 &lt; 2 returns false. The second makes try 2, and 2 &gt;= 2 returns
		/// true and resets both. With a lock of 0, the first attempt already resets.
		/// </summary>
		public bool CheckTryLinkDeviceCount ()
		{
			bool ret = false;
			if (this.mTryLinkDeviceCount == 0) {
				ret = true;
			} else if (this.mTryLinkDeviceCount >= this.mLinkDevicelockNum) {
				ret = true;
				this.mTryLinkDeviceCount = 0;
				this.mLinkDevicelockNum = 0;
			}
			return ret;
		}

		public void AddLANLockNum ()
		{
			this.mLinkLANLockNum++;
		}

		public void AddTryLinkLANCount ()
		{
			this.mTryLinkLANCount++;
			this.CheckTryLinkLANCount ();
		}

		/// <summary>
		/// Same rule as CheckTryLinkDeviceCount, applied to the LAN counters.
		/// </summary>
		public bool CheckTryLinkLANCount ()
		{
			bool ret = false;
			if (this.mTryLinkLANCount == 0) {
				ret = true;
			} else if (this.mTryLinkLANCount >= this.mLinkLANLockNum) {
				ret = true;
				this.mTryLinkLANCount = 0;
				this.mLinkLANLockNum = 0;
			}
			return ret;
		}

		public void AddWANLockNum ()
		{
			this.mLinkWANLockNum++;
		}

		public void AddTryLinkWANCount ()
		{
			this.mTryLinkWANCount++;
			this.CheckTryLinkWANCount ();
		}

		/// <summary>
		/// Same rule as CheckTryLinkDeviceCount, applied to the WAN counters.
		/// </summary>
		public bool CheckTryLinkWANCount ()
		{
			bool ret = false;
			if (this.mTryLinkWANCount == 0) {
				ret = true;
			} else if (this.mTryLinkWANCount >= this.mLinkWANLockNum) {
				ret = true;
				this.mTryLinkWANCount = 0;
				this.mLinkWANLockNum = 0;
			}
			return ret;
		}
		#endregion

		#region static function
		/// <summary>
		/// This static lock makes concurrent Convert calls run one at a time, so they do not
		/// interleave updates to the shared AirDevice instances taken from userDevices.
		/// </summary>
		private static object _objLocker = new Object ();

		//http请求部分
		public static Dictionary<string, AirDevice> Convert (string accountid, Dictionary<String, AirDevice> userDevices, JsonArray arrDevices)
		{
			// The result holds only devices whose account_id matches accountid. It is a new
			// dictionary, so userDevices itself is neither added to nor pruned.
			var devices = new Dictionary<string, AirDevice> ();
			try {
				if (arrDevices != null) {
					lock (_objLocker) {
						foreach (JsonObject item in arrDevices) {
							AirDevice device = null;
							// Items missing account_id or deviceId are skipped. For the others, an
							// existing instance gets its DeviceID and AccountId overwritten before
							// the account check below.
							if (item.ContainsKey ("account_id") && item.ContainsKey ("deviceId")) {
								string deviceId = item ["deviceId"].ToString ();
								if (userDevices != null && userDevices.ContainsKey (deviceId))
									device = userDevices [deviceId];
								else {
									device = new AirDevice ();
									device.IsNewDevice = true;
								}
								device.DeviceID = deviceId;
								device.AccountId = item ["account_id"].ToString ();
								// The account comparison ignores case. Items for another account
								// are left out of the result, and none of their other fields are
								// applied.
								if (string.Compare (accountid, device.AccountId, true) == 0) {
									if (item.ContainsKey ("id"))
										device.ID = item ["id"].ToString ();
									
									if (item.ContainsKey ("name"))
										device.Name = item ["name"].ToString ();

									if (item.ContainsKey ("channelToken"))
										device.ChannelToken = item ["channelToken"].ToString ();

									if (item.ContainsKey ("logicKey"))
										device.LogicKey = item ["logicKey"].ToString ();

									if (item.ContainsKey ("manu"))
										device.Manufacturer = item ["manu"].ToString ();

									if (item.ContainsKey ("model"))
											device.Model = item ["model"].ToString ();

									if (item.ContainsKey ("model_pic"))
											device.PictureUrl = item ["model_pic"].ToString ();

									if (item.ContainsKey ("osVersion"))
										device.OSVersion = item ["osVersion"].ToString ();

									if (item.ContainsKey ("sdkApiLevel"))
										device.SDKApiLevel = item ["sdkApiLevel"].ToString ();

									if (item.ContainsKey ("appVer"))
										device.AppVersion = item ["appVer"].ToString ();

									// appVersion is read after appVer, so it wins when both keys
									// are present.
									if (item.ContainsKey ("appVersion"))
										device.AppVersion = item ["appVersion"].ToString ();

									if (item.ContainsKey ("is_default"))
										device.IsDefault = System.Convert.ToBoolean (System.Convert.ToInt32 (item ["is_default"].ToString ()));

									if (item.ContainsKey ("imsi"))
										device.IMSI = item ["imsi"].ToString ();

									if (item.ContainsKey ("create_date"))
										device.CreateDate = DateTime.Parse (item ["create_date"].ToString ());

									if (item.ContainsKey ("netOpts"))
										device.NetOption = AirNetOption.Convert (item ["netOpts"] as JsonObject);

									if (item.ContainsKey ("pubkey"))
										device.PubKey = item ["pubkey"].ToString ();

									if (item.ContainsKey ("support_plugin_vnc")) {
										string strSupportPluginVNC = item ["support_plugin_vnc"].ToString ();
										// Only the exact string "1" enables the plugin; any other
										// value disables it.
										device.mIsSupportPluginVNC = (strSupportPluginVNC == "1");
									}

									if (item.ContainsKey ("plugin_vnc_versions")) {
										Int32 versions = 0;
										// A non-numeric value leaves versions at 0, and that 0 is
										// still assigned.
										Int32.TryParse (item ["plugin_vnc_versions"].ToString (), out versions);
										device.PluginVNCVersions = versions;
									}

									if (item.ContainsKey ("addon_package_name"))
										device.PluginVNCPackageName = item ["addon_package_name"].ToString ();

									if (item.ContainsKey ("plugin_vnc_log"))
										device.PluginVNCUpdateLogUrl = item ["plugin_vnc_log"].ToString ();

									if (item.ContainsKey ("plugin_vnc_url"))
										device.PluginVNCDownloadUrl = item ["plugin_vnc_url"].ToString ();

									if (item.ContainsKey ("plugin_vnc_update_from_url"))
										device.PluginVNCUpdateFromUrl = item ["plugin_vnc_update_from_url"].ToString ();

									if (item.ContainsKey ("phone_versions")) {
										Int32 versions = 0;
										Int32.TryParse (item ["phone_versions"].ToString (), out versions);
										device.PluginVNCPhoneVersions = versions;
									}

									if (item.ContainsKey ("pc_versions"))
										device.PluginVNCPCVersions = item ["pc_versions"].ToString ();

									if (item.ContainsKey ("mac_versions"))
										device.PluginVNCMACVersions = item ["mac_versions"].ToString ();

									// 名称为空时使用型号
									if (string.IsNullOrEmpty (device.Name))
										device.Name = device.Model;

									// Because this is an indexer assignment, a deviceId repeated
									// in the array keeps its last entry.
									devices [device.DeviceID] = device;

								}
							}
						}
					}
				}
			} catch (Exception ex) {
				// After logging, the partly built dictionary is still returned, not an empty one.
				Common.LogException (ex.ToString (), "AirDevice.Convert");
			}


			return devices;
		}
		#endregion
	}

	#region class
	/// <summary>
	/// Port values go through Convert.ToInt32, which throws on non-numeric text. The catch then
	/// returns the item with only the fields set before the failure, and a null dict returns null.
	/// </summary>
	public class AirNetOption
	{
		public String IPAddress = String.Empty;
		public Int32 Port;
		public Int32 SocketPort;
		public Int32 SSLPort;
		/// <summary>
		/// Convert reads no key for this field, so it always keeps its initializer value.
		/// </summary>
		public Int32 FilePort = 8765;
		public Boolean UseWiFi;
		// 默认端口为8765
		public static AirNetOption Convert (JsonObject dict)
		{
			AirNetOption item = null;
			try {
				if (dict != null) {
					item = new AirNetOption ();
					if (dict.ContainsKey ("ip"))
						item.IPAddress = dict ["ip"].ToString ();
					if (dict.ContainsKey ("port"))
						item.Port = System.Convert.ToInt32 (dict ["port"].ToString ()); //VNC PORT
					if (dict.ContainsKey ("socket_port"))
						item.SocketPort = System.Convert.ToInt32 (dict ["socket_port"].ToString ());
					if (dict.ContainsKey ("ssl_port"))
						item.SSLPort = System.Convert.ToInt32 (dict ["ssl_port"].ToString ());
					if (dict.ContainsKey ("usewifi"))
						item.UseWiFi = System.Convert.ToBoolean (dict ["usewifi"].ToString ());
				}
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "AirNetOption.Convert");
			}
			return item;
		}
	}
		
	public class AirLBSData
	{
		public String Code = String.Empty;
		public String Msg = String.Empty;
		public String WebUrl = String.Empty;
		public String WssUrl = String.Empty;
		public String WsUrl = String.Empty;
		/// <summary>
		/// RealDataUrl is not read by Convert, so it stays empty after conversion. As with
		/// AirNetOption, a null dict returns null.
		/// </summary>
		public String RealDataUrl = String.Empty;
		public static AirLBSData Convert (JsonObject dict)
		{
			AirLBSData item = null;
			try {
				if (dict != null) {
					item = new AirLBSData ();
					if (dict.ContainsKey ("code"))
						item.Code = dict ["code"].ToString ();
					if (dict.ContainsKey ("msg"))
						item.Msg = dict ["msg"].ToString ();
					if (dict.ContainsKey ("weburl"))
						item.WebUrl = dict ["weburl"].ToString ();
					if (dict.ContainsKey ("wssurl"))
						item.WssUrl = dict ["wssurl"].ToString ();
					if (dict.ContainsKey ("wsurl"))
						item.WsUrl = dict ["wsurl"].ToString ();
				}
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "AirLBSData.Convert");
			}
			return item;
		}
	}
	#endregion

}
