/*
 * Holds the app's settings in one shared object. Most persisted values live in an
 * NSMutableDictionary that is loaded lazily from a property-list file in the document folder and
 * written back by SaveSetting; other values live only in fields for the running session. Typed
 * properties wrap the string-based Read and Write calls, often cache the parsed value in a field
 * where -1 or empty means "not loaded yet", and fall back to defaults when the stored text is
 * missing or does not parse. Flat keys hold single strings, while sections hold nested
 * dictionaries keyed by device, account or item, and a few values are DES-encrypted. Parse applies
 * the server's "switch" JSON to these settings and then notifies the socket layer; Initial loads
 * the saved login, applies defaults on first startup and fills the download-link table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SeldeVia;
using Foundation;
using AppKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using Ude;
using System.Linq;
using System.Text;
using Serilog;
using GarroVik;

namespace GarroVik
{
	/// <summary>
	/// 设置类，存于配置文件里
	/// </summary>
	public class AirConfig
	{
		/// <summary>
		/// Raised only through OnPropertyChanged, so handlers always run on the main thread. The
		/// first argument is the section or flat key and the second is the item key; flat writes
		/// pass the same key as both.
		/// </summary>
		public event EventHandler<AirEventArgs> PropertyChanged;

		// The sections of the nearby devices that are always shown, and of a device's unread file
		// transfers and notifications; the last two also name the tip count that changed.
		public const string NearbySection = "NearbyAlways";
		public const string MessageTableSection = "FileTransfer";
		public const string NotificationTableSection = "Notification";

		/// <summary>
		/// Guards two things: lazy creation of the shared instance, and the write of the dictionary
		/// to disk in SynchronizeSetting.
		/// </summary>
		private static readonly object _sharedConfigurationSync = new object();
		/// <summary>
		/// Created on first use of Shares. Share, Instance and GetInstance all return this same
		/// object.
		/// </summary>
		private static AirConfig _shared                       =  null;

		/// <summary>
		/// Full path of the property-list file: the document folder combined with "dev.config" in
		/// debug builds, or ".config" otherwise.
		/// </summary>
		private readonly string _homeFolderUserDefaultSuitName;

		/// <summary>
		/// In-memory copy of the file. Null means not loaded: the accessor property loads or
		/// creates it, and SynchronizeSetting with dispose, or Reset, sets it back to null so that
		/// the next access reads the file again.
		/// </summary>
		private NSMutableDictionary _configDictionary = null;

		/// <summary>
		/// Exists only to supply BeginInvokeOnMainThread to OnPropertyChanged; it holds no
		/// settings.
		/// </summary>
		private readonly NSObject _mainThreadInvoker = new NSObject();

		/// <summary>
		/// 31457280 is 30 × 1024 × 1024 bytes, while the maximum below is a decimal 100,000,000
		/// bytes. Neither has a setter, so both stay fixed for the life of the object.
		/// </summary>
		private long _fileLimitSize              = 31457280; // 30MB
		private long _fileMaxLimitSize           = 100000000; // 100M
		public long FileLimitSize
		{
			get { return _fileLimitSize;}
		}

		public long FileMaxLimitSize
		{
			get { return _fileMaxLimitSize; }
		}

		private Dictionary<string, AirNotify> _appBlacklist = null;
		/// <summary>
		/// 应用黑名单
		/// </summary>
		public Dictionary<string, AirNotify> AppBlacklist
		{
			// Created empty on first get, and the setter ignores null, so callers never receive
			// null from this property.
			get
			{
				if (_appBlacklist == null) {
					_appBlacklist = new Dictionary< string, AirNotify>();
				}
				return _appBlacklist;
			}
			set
			{
				if (value != null) {
					_appBlacklist = value;
				}
			}
		}

		/// <summary>
		/// 判断应用类
		/// </summary>
		/// <returns>true 已添加黑名单 false 没添加黑名单</returns>
		public bool IsBlacklistApp(string apkID)
		{
			// An app counts as blacklisted only when its id is in the map and its entry's State is
			// true. An id absent from the map gives false.
			bool b = false;
			if (AppBlacklist.ContainsKey(apkID))
			{
				b = AppBlacklist[apkID].State;
			}
			return b;
		}

		/// <summary>
		/// Per-device lists of file-name prefixes. They are kept in memory only and are lost on
		/// restart.
		/// </summary>
		private Dictionary<string, List<string>> _fileNotifyFilters = new Dictionary<string, List<string>>();

		/// <summary>
		/// 添加文件通知过滤器
		/// </summary>
		/// <param name="strDeviceID">String device I.</param>
		/// <param name="strContent">String content.</param>
		public void AddFileNotifyFilter(string strDeviceID, string strContent)
		{
			// Duplicates are allowed: adding the same prefix twice stores it twice.
			// RemoveFileNotifyFilter must then be called twice, because List.Remove drops one
			// occurrence per call.
			if (!_fileNotifyFilters.ContainsKey(strDeviceID))
			{
				_fileNotifyFilters[strDeviceID] = new List<string>();
			}
			_fileNotifyFilters[strDeviceID].Add(strContent);
		}

		/// <summary>
		/// 移除文件通知过滤器
		/// </summary>
		/// <param name="strDeviceID">String device I.</param>
		/// <param name="strContent">String content.</param>
		public void RemoveFileNotifyFilter(string strDeviceID, string strContent)
		{
			// A device or prefix that is not present is ignored rather than reported.
			if (_fileNotifyFilters.ContainsKey(strDeviceID) && _fileNotifyFilters[strDeviceID].Contains(strContent))
			{
				_fileNotifyFilters[strDeviceID].Remove(strContent);
			}
		}
		/// <summary>
		/// 判断该文件是否在过滤列表里
		/// </summary>
		/// <returns>true 在过滤列表里 false 没在过滤列表里</returns>
		/// <param name="strDeviceID">设备标识</param>
		/// <param name="strContent">文件名</param>
		public bool IsFileNotifyFiltered(string strDeviceID, string strContent)
		{
			bool b = false;
			// Matches by prefix and ignores case. With the filter "IMG_" stored for a device,
			// "img_0001.jpg" is filtered and "photo.jpg" is not. A device with no list never
			// filters anything.
			if (_fileNotifyFilters.ContainsKey(strDeviceID))
			{
				foreach (string item in _fileNotifyFilters[strDeviceID])
				{
					if (strContent.StartsWith(item, StringComparison.OrdinalIgnoreCase))
					{
						b = true;
						break;
					}
				}
			}
			return b;
		}

		private Dictionary<string, int> _streamDisposes;

		public Dictionary<string, int> StreamDisposes
		{
			get { return _streamDisposes; }
			set { _streamDisposes = value; }
		}

		private bool _inZipLogFile;

		public bool InZipLogFile
		{
			get { return _inZipLogFile; }
			set { _inZipLogFile = value; }
		}

		private ExecuteResult _thirdLoginSupport;

		public ExecuteResult ThirdLoginSupport
		{
			get { return _thirdLoginSupport; }
			set { _thirdLoginSupport = value; }
		}

		public string ThirdLoginHistoryConfig
		{
			get
			{
				// Stored DES-encrypted. The getter decrypts; the setter encrypts, raises no change
				// event and writes the file at once.
				return Read("ThirdLoginHistoryConfig", true);
			}
			set
			{
				Write("ThirdLoginHistoryConfig", value, true, false, true);
			}
		}

		public string SerialNumber
		{
			get
			{
				// Resolved once per object. The encrypted value under the UID key is tried first;
				// when none is stored, the serial number from the system is used and written back
				// encrypted. That write only updates the dictionary, so it reaches the file at the
				// next SaveSetting.
				if (string.IsNullOrEmpty(_serialNumber))
				{
					// 后加权限，先从配置查找，若没有则生成后写到配置
					_serialNumber = Read(AirConfigKey.UIDKey, true);
					if (string.IsNullOrEmpty(_serialNumber))
					{
						_serialNumber = SeldeVia.Common.GetMacSerialNumber();
						Write(AirConfigKey.UIDKey, _serialNumber, true);
					}
				}
				return _serialNumber;
			}
		}

		public string BugType
		{
			get
			{
				// An empty or missing stored value reads as the default, so storing an empty
				// string has the same effect as clearing the key. The setter writes the file
				// immediately.
				string v = Read(AirConfigKey.BugTypeKey);
				if (string.IsNullOrEmpty(v))
				{
					v = AirStatValue.Mirror_FromShowBug; // 默认值为从Bug模块
				}
				return v;
			}
			set
			{
				Write(AirConfigKey.BugTypeKey, value, false, false, true);
			}
		}

		public string BugID
		{
			get
			{
				// Same pattern as BugType, with "none" as the default constant.
				string v = Read(AirConfigKey.BugIDKey);
				if (string.IsNullOrEmpty(v))
				{
					v = AirStatValue.Value_None; // 默认值无
				}
				return v;
			}
			set
			{
				Write(AirConfigKey.BugIDKey, value, false, false, true);
			}
		}

		private string _serialNumber = "";

		private long _xGDUID = 0;

		private string _unique_device_id = "";

		/// <summary>
		/// 唯一标识符
		/// </summary>
		public string Unique_Device_ID
		{
			get
			{
				// Cached in the field only and never written to the configuration. If the system
				// UUID comes back empty, the value from SerialNumber is used in its place.
				if (string.IsNullOrEmpty(_unique_device_id))
				{
					_unique_device_id = SeldeVia.Common.GetMacUUID();
					if (string.IsNullOrEmpty(_unique_device_id))
					{
						_unique_device_id = SerialNumber;
					}
				}
				return _unique_device_id;
			}
		}

		/// <summary>
		/// 更新最新icon的时间（即SC帐号）
		/// </summary>
		/// <value>The service icon update date.</value>
		public string ServerIconUpdateDate
		{
			get
			{
				// Holds the last server icon time that Parse saw. Parse compares the incoming
				// value with this one before overwriting it.
				return Read(AirConfigKey.IconUpdateDateKey);
			}
			set
			{
				Write(AirConfigKey.IconUpdateDateKey, value);
			}
		}

		private bool _serverHasIconUpdate;

		/// <summary>
		/// 服务端是否已更新icon
		/// </summary>
		public bool ServerHasIconUpdate
		{
			get { return _serverHasIconUpdate; }
			set { _serverHasIconUpdate = value; }
		}

		/// <summary>
		/// aws上传API分块大小
		/// </summary>
		public long AWSBlockSize
		{
			get
			{
				long tmpBlockSize;
				// A missing or unparsable value gives 5242880, which is 5 × 1024 × 1024 bytes.
				// Parse writes the server's value through this setter, so once the server sends a
				// value it replaces the default.
				if (!long.TryParse(Read(AirConfigKey.AWSBlockSizeKey), out tmpBlockSize))
				{
					tmpBlockSize = 5242880;
				}
				return tmpBlockSize;
			}
			set
			{
				Write(AirConfigKey.AWSBlockSizeKey, value.ToString());
			}
		}

		/// <summary>
		/// Qiniu(七牛API)块大小，默认为4M
		/// </summary>
		public long QiniuBlockSize
		{
			get
			{
				long tmpBlockSize;
				// Falls back to 4194304 bytes (4 × 1024 × 1024) when the stored text is missing or
				// is not a number.
				if (!long.TryParse(Read(AirConfigKey.QiniuBlockSizeKey), out tmpBlockSize))
				{
					tmpBlockSize = 4194304;
				}
				return tmpBlockSize;
			}
			set
			{
				Write(AirConfigKey.QiniuBlockSizeKey, value.ToString());
			}
		}

		/// <summary>
		/// Settings传输缓冲区大小
		/// </summary>
		public int TransferBufferSize
		{
			get
			{
				int tmpBufferSize;
				// Falls back to 2048 when the stored text is absent or is not an integer.
				if (!int.TryParse(Read(AirConfigKey.TransferBufferSizeKey), out tmpBufferSize))
				{
					tmpBufferSize = 2048;
				}
				return tmpBufferSize;
			}
			set
			{
				Write(AirConfigKey.TransferBufferSizeKey, value.ToString());
			}
		}

		/// <summary>
		/// 登录时上报的电脑名称
		/// </summary>
		public string ClientName
		{
			// Asked of the system on every read and never stored.
			get { return SeldeVia.Common.GetComputerName(); }
		}

		/// <summary>
		/// 上次使用的国家，未登录时使用
		/// </summary>
		public string LastCountry
		{
			get { return Read("LastCountry"); }
			set { Write("LastCountry", value); }
		}

		public string AppType
		{
			get
			{
				if (SeldeVia.Common.IsDebug)
				{
					return "debug";
				}
				return "release";
			}
		}

		private bool _isOnSelfFullScreen = false;
		public bool IsOnSelfFullScreen
		{
			get
			{
				return _isOnSelfFullScreen;
			}
			set
			{
				_isOnSelfFullScreen = value;
			}
		}

		private bool _isOnFullScreenAppSpace = false;

		public bool IsOnFullScreenAppSpace
		{
			get
			{
				// The app's own full screen counts as a full-screen space. While
				// IsOnSelfFullScreen is true, the getter returns true whatever was last set here.
				if (IsOnSelfFullScreen)
				{
					return IsOnSelfFullScreen;
				}
				return _isOnFullScreenAppSpace;
			}
			set
			{
				_isOnFullScreenAppSpace = value;
			}
		}

		/// <summary>
		/// 退出全屏后是否检测更新
		/// </summary>
		private bool _checkSoftUpdateWhenExitFullScreenAppSpace = false;
		public bool CheckSoftUpdateWhenExitFullScreenAppSpace
		{
			get
			{
				return _checkSoftUpdateWhenExitFullScreenAppSpace;
			}
			set
			{
				_checkSoftUpdateWhenExitFullScreenAppSpace = value;
			}
		}

		public long LaunchTime
		{
			get
			{
				// Returns 0 when the key is missing or the text is not a number, because a failed
				// TryParse leaves ltime at 0. TerminateTime and OtherDayTime follow the same
				// pattern.
				long ltime = 0;
				string time = Read(AirConfigKey.LaunchTimeKey);
				if (!string.IsNullOrEmpty(time))
				{
					long.TryParse(time, out ltime);
				}
				return ltime;
			}
			set
			{
				Write(AirConfigKey.LaunchTimeKey, value.ToString());
			}
		}

		private long _currentRunTime;

		public long CurrentRunTime
		{
			get { return _currentRunTime; }
			set { _currentRunTime = value; }
		}

		/// <summary>
		/// 临时统计——结束退出时间戳
		/// </summary>
		/// <value>The terminate time.</value>
		public long TerminateTime
		{
			get
			{
				long ltime = 0;
				string time = Read(AirConfigKey.TerminateTimeKey);
				if (!string.IsNullOrEmpty(time))
				{
					long.TryParse(time, out ltime);
				}
				return ltime;
			}
			set
			{
				Write(AirConfigKey.TerminateTimeKey, value.ToString());
			}
		}

		/// <summary>
		/// 临时统计——已累计统计的不足当天的时间
		/// </summary>
		/// <value>The terminate time.</value>
		public long OtherDayTime
		{
			get
			{
				long ltime = 0;
				string time = Read(AirConfigKey.OtherDayTimeKey);
				if (!string.IsNullOrEmpty(time))
				{
					long.TryParse(time, out ltime);
				}
				return ltime;
			}
			set
			{
				Write(AirConfigKey.OtherDayTimeKey, value.ToString());
			}
		}

		private int _retryConnectPushCount = 0;

		/// <summary>
		/// 连接Ann的重试次数
		/// </summary>
		/// <value>The retry connect push count.</value>
		public int RetryConnectPushCount
		{
			get
			{
				return _retryConnectPushCount;
			}
			set
			{
				_retryConnectPushCount = value;
			}
		}

		/// <summary>
		/// A plain public field that Parse sets from "open_homepage"; it is not persisted.
		/// </summary>
		public bool OpenHomePage;

		private bool _ann_Collect = false;

		/// <summary>
		/// W的安装来源渠道
		/// </summary>
		/// <value><c>true</c> if ann collect; otherwise, <c>false</c>.</value>
		public bool Ann_Collect
		{
			get
			{
				return _ann_Collect;
			}
			set
			{
				_ann_Collect = value;
			}
		}

		/// <summary>
		/// 发送文本方式,0 = 回车发送,1 = 快捷键发送
		/// </summary>
		/// <value>The type of the send text.</value>
		public int SendTextType
		{
			get
			{
				// Reads as 0 when the key is missing or unparsable. The setter raises
				// PropertyChanged and writes the file at once.
				int r = 0;
				string str = Read(AirConfigKey.SendTextTypeKey);
				if (!string.IsNullOrEmpty(str))
				{
					int.TryParse(str, out r);
				}
				return r;
			}
			set
			{
				Write(AirConfigKey.SendTextTypeKey, value.ToString(), false, true, true);
			}
		}

		private string _ann_Token_Salt = null;

		/// <summary>
		/// W设备注册时产生的Token盐值
		/// </summary>
		/// <value>The ann token salt.</value>
		public string Ann_Token_Salt
		{
			get
			{
				return _ann_Token_Salt;
			}
			set
			{
				_ann_Token_Salt = value;
			}
		}

		/// <summary>
		/// The push-statistics switches start with the field values shown here and are overwritten
		/// only by Parse. None of them is persisted, so after a restart they return to these
		/// defaults until the server sends them again.
		/// </summary>
		private bool _enableSendPushStat = false;

		/// <summary>
		/// 表示是否打点
		/// </summary>
		/// <value><c>true</c> if enable send push stat; otherwise, <c>false</c>.</value>
		public bool EnableSendPushStat
		{
			get
			{
				return _enableSendPushStat;
			}
			set
			{
				_enableSendPushStat = value;
			}
		}

		private bool _enableSendFailPushStat = true;

		/// <summary>
		/// 表示是否发失败打点
		/// </summary>
		/// <value><c>true</c> if enable send fail push stat; otherwise, <c>false</c>.</value>
		public bool EnableSendFailPushStat
		{
			get
			{
				return _enableSendFailPushStat;
			}
			set
			{
				_enableSendFailPushStat = value;
			}
		}

		private bool _enableSendSuccesPushStat = false;

		/// <summary>
		/// 表示是否发成功打点
		/// </summary>
		/// <value><c>true</c> if enable send succes push stat; otherwise, <c>false</c>.</value>
		public bool EnableSendSuccesPushStat
		{
			get
			{
				return _enableSendSuccesPushStat;
			}
			set
			{
				_enableSendSuccesPushStat = value;
			}
		}

		private bool _enablePreSendSuccesPushStat = false;

		/// <summary>
		/// 表示是否发连接成功打点
		/// </summary>
		/// <value><c>true</c> if enable send succes push stat; otherwise, <c>false</c>.</value>
		public bool EnablePreSendSuccesPushStat
		{
			get
			{
				return _enablePreSendSuccesPushStat;
			}
			set
			{
				_enablePreSendSuccesPushStat = value;
			}
		}


		/// <summary>
		/// 发送通知Mouse和消息时间差
		/// </summary>
		/// <value>The send mouse time difference.</value>
		public int SendMouseTimeDifference
		{
			// Set by Parse from "Btime"; it stays 0 until then.
			get { return _sendMouseTimeDifference; }
			set { _sendMouseTimeDifference = value; }
		}

		private int _sendMouseTimeDifference = 0;
		public bool IsDarkMode
		{
			get
			{
				bool result = false;
				try
				{
					// Reads the global AppleInterfaceStyle default and compares it with "Dark".
					// Any exception is logged as a warning, and the result stays false.
					result = NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle").Compare("Dark");
				}
				catch (Exception ex)
				{
					Log.Warning(ex, $"判断系统主题失败");
				}
				return result;
			}
		}

		private UsingMicrophoneState _microphoneState = null;

		public UsingMicrophoneState MicrophoneState
		{
			get
			{
				if (_microphoneState == null)
				{
					_microphoneState = new UsingMicrophoneState();
				}

				return _microphoneState;
			}
		}

		public bool IsHDScreen
		{
			get
			{
				// True only when the main screen's backing scale factor is exactly 2.0, so a scale
				// of 1.0 or 3.0 gives false. NSScreen.MainScreen is read on every call.
				var mainScreen = NSScreen.MainScreen;
				var backingScaleFactor = mainScreen.BackingScaleFactor;

				return backingScaleFactor == 2.0f;
			}
		}

		private bool _useStream;

		/// <summary>
		/// 是否使用Stream
		/// </summary>
		public bool UseStream
		{
			get
			{

				// Checks are made in this order. Systems below 10.8 never use Stream. If the
				// server has disabled EnableUseStream, the result is false. A default mode of 2
				// forces true. Otherwise a stored "1" or "0" choice decides. With no stored
				// choice, the result is true only when the default mode is 1. Example: enabled,
				// mode 1, stored "0" gives false; enabled, mode 2, stored "0" gives true.
				if (SeldeVia.Common.IsLessMacOS10x08())
				{
					// 10.8以下不支持
					return false;
				}

				if (EnableUseStream)
				{
					// 首次均优先使用Stream
					if (UseStreamDefalutValue == 2)
					{
						return true;
					}
					if (Exists(AirConfigKey.UseStreamKey))
					{
						return Read(AirConfigKey.UseStreamKey) == "1";
					}
					else
					{
						// 配合后台
						return UseStreamDefalutValue == 1;
					}
				}
				return false;
			}

			// Writes "1" or "0" to the dictionary without saving the file. The getter reads that
			// stored key rather than the field.
			set
			{
				_useStream = value;
				Write(AirConfigKey.UseStreamKey, value ? "1" : "0", false);
			}
		}

		public bool AllowUseStream
		{
			get
			{
				if (SeldeVia.Common.IsLessMacOS10x08())
				{
					// 10.8以下不支持
					return false;
				}
				// Unlike UseStream, ignores the stored choice and the default mode and reports
				// only whether the system version and the server allow Stream.
				return EnableUseStream;
			}
		}

		private bool _enableUseStream = true;
		/// <summary>
		/// 服务端下发指令是否允许使用Stream
		/// </summary>
		public bool EnableUseStream
		{
			// Starts true. Parse overwrites it from "Ponit", and sets it back to true when the
			// common IsUseStream flag is set.
			get
			{
				return _enableUseStream;
			}
			set
			{
				_enableUseStream = value;
			}
		}

		/// <summary>
		/// ChromiumViewer日志级别
		/// </summary>
		public int StreamLogLevel
		{
			get
			{
				return _streamLogLevel;
			}
			set
			{
				_streamLogLevel = value;
			}
		}

		private int _streamLogLevel = 1; // INFO


		/// <summary>
		/// Stream默认方式
		/// 0 - NPAPI(崩溃)
		/// 1 - CEF3(稳定)
		/// 2 - CEF3-单应用(后台指令)
		/// 3 - WKWebview-单应用(待开发)
		/// 4 - Native-Stream-单应用(待开发)
		/// </summary>
		public int UseStreamDefalutValue
		{
			// Has no setter. Only Parse changes the field: it reads "Atype" and resets the value
			// to 1 when IsUseStream is set.
			get
			{
				return _useStreamDefalutValue;
			}
		}

		private int _useStreamDefalutValue = 1;


		public void Parse(string json)
		{
			// Only a non-null "switch" object is processed. Each key is applied only when present,
			// so keys the server omits keep their current values. Assignments through Shares go to
			// the shared instance; the stream fields and the unprefixed properties are set on this
			// object. After all switches are applied, AirSocket is called back with
			// AfterGetAirConfig, so its handlers see the new values.
			JsonObject j = JsonParser.ParseString(json);
			if (j.ContainsKey("switch"))
			{
				JsonObject sw = j.GetObject("switch");
				if (sw != null)
				{
					if (sw.ContainsKey("open_homepage"))
					{
						Shares.OpenHomePage = sw.GetBool("open_homepage");
					}
					if (sw.ContainsKey("Ann_Collect"))
					{
						Shares.Ann_Collect = sw.GetBool("Ann_Collect");
					}
					if (sw.ContainsKey("Ann_Token_Salt"))
					{
						Shares.Ann_Token_Salt = sw.GetString("Ann_Token_Salt");
					}
					if (sw.ContainsKey("TryPushCount"))
					{
						Shares.RetryConnectPushCount = sw.GetInt("TryPushCount");
					}
					if (sw.ContainsKey("Send_Push_Stat"))
					{
						Shares.EnableSendPushStat = sw.GetBool("Send_Push_Stat");
					}
					if (sw.ContainsKey("Send_Fail_Push_Stat"))
					{
						Shares.EnableSendFailPushStat = sw.GetBool("Send_Fail_Push_Stat");
					}
					if (sw.ContainsKey("Send_Succ_Push_Stat"))
					{
						Shares.EnableSendSuccesPushStat = sw.GetBool("Send_Succ_Push_Stat");
					}
					
					if (sw.ContainsKey("Send_Set_Push_Succ_Stat"))
					{
						Shares.EnablePreSendSuccesPushStat = sw.GetBool("Send_Set_Push_Succ_Stat");
					}
					
					// Unlike the boolean switches above, the block sizes, icon time, Mirror_fps,
					// clearlogFilter and sDay go through setters that store them in the
					// dictionary. A later SaveSetting therefore keeps them across restarts.
					if (sw.ContainsKey("AWSBlockSize"))
					{
						Shares.AWSBlockSize = sw.GetLong("AWSBlockSize");
					}
					if (sw.ContainsKey("QiniuBlockSize"))
					{
						Shares.QiniuBlockSize = sw.GetLong("QiniuBlockSize");
					}
					if (sw.ContainsKey("StartBlockSize"))
					{
						Shares.StartBlockSize = sw.GetLong("StartBlockSize");
					}
					if (sw.ContainsKey("Btime"))
					{
						Shares.SendMouseTimeDifference = sw.GetInt("Btime");
					}
					if (sw.ContainsKey("Ponit"))
					{
						_enableUseStream = sw.GetBool("Ponit");
					}
					if (sw.ContainsKey("Btype"))
					{
						_streamLogLevel = sw.GetInt("Btype");
					}
					if (sw.ContainsKey("Atype"))
					{
						_useStreamDefalutValue = sw.GetInt("Atype");
					}
					// Runs after "Ponit" and "Atype" are read, so this local flag overrides
					// whatever the server sent for those two keys.
					if (SeldeVia.Common.IsUseStream)
					{
						_enableUseStream = true;
						_useStreamDefalutValue = 1;
					}

					if (sw.ContainsKey("Frequency"))
					{
						// The two advertising setters replace a negative value with their
						// defaults, so a negative server value does not stick.
						AdvertisingRefreshTime = sw.GetInt("Frequency");
					}

					if (sw.ContainsKey("Rotation"))
					{
						AdvertisingShufflingTime = sw.GetInt("Rotation");
					}
					// A "switch" object nested inside the outer one carries the feature flags. All
					// nine flags are assigned together whenever it is present, each read through
					// GetBool.
					if (sw.ContainsKey("switch"))
					{
						JsonObject switchData = sw.GetObject("switch");
						if (switchData != null)
						{
							File_Exchange = switchData.GetBool("File_Exchange");
							Camera_Exchange = switchData.GetBool("Camera_Exchange");
							DataFlow_Exchange = switchData.GetBool("DataFlow_Exchange");
							Listen_Exchange = switchData.GetBool("Listen_Exchange");
							Concurrent_Exchange = switchData.GetBool("Concurrent_Exchange");
							Folder_Exchange = switchData.GetBool("Folder_Exchange");
							Video_Exchange = switchData.GetBool("Video_Exchange");
							Dial_Exchange = switchData.GetBool("Dial_Exchange");
							InputCall_Exchange = switchData.GetBool("InputCall_Exchange");
						}
					}
					if (sw.ContainsKey("Adv_URL"))
					{
						ExchangeUrl = sw.GetString("Adv_URL");
					}
					if (sw.ContainsKey("Mirror_fps"))
					{
						// The StreamFPS setter replaces a negative value with 15 and writes only
						// when the value changes.
						StreamFPS = sw.GetInt("Mirror_fps");
					}
					if (sw.ContainsKey("iTime"))
					{
						// ServerHasIconUpdate becomes true only when the server sends a non-empty
						// time that differs from the stored one; the stored time is then replaced.
						// Example: stored "t1" and server "t2" give true and store "t2"; a second
						// Parse with "t2" gives false.
						string lastTime = ServerIconUpdateDate;
						string serverTime = sw.GetString("iTime");
						// 不相同说明服务端已更新
						if (serverTime.IsNotEmpty() && !serverTime.Compare(lastTime))
						{
							ServerHasIconUpdate = true;
						}
						else
						{
							ServerHasIconUpdate = false;
						}
						ServerIconUpdateDate = serverTime;
					}
					if (sw.ContainsKey("clearlogFilter"))
					{
						// The ToString text of each array element is joined with commas and stored
						// through DeleteLogFilePrefixName. An empty array stores an empty string.
						JsonArray clearlogFilter = sw.GetArray("clearlogFilter");
						List<string> delLogPrefix = new List<string>();
						foreach (var str in clearlogFilter)
						{
							delLogPrefix.Add(str.ToString());
						}
						DeleteLogFilePrefixName = string.Join(",", delLogPrefix.ToArray());
					}
					if (sw.ContainsKey("sDay"))
					{
						LogStorageDays = sw.GetInt("sDay");
					}

					// 服务器控制开关回调
					AirSocket.Shares.OnCallBack(AirMsgType.AfterGetAirConfig);
				}
			}
		}

		/// <summary>
		/// 512 × 1024 × 1024 = 536870912 bytes. The value is held in memory only and changes only
		/// through the setter.
		/// </summary>
		private long _pasteboardDataSyncMaxLength = 1024 * 1024 * 512; // 512MB

		/// <summary>
		/// 剪贴板数据同步最大限制
		/// </summary>
		public long PasteboardDataSyncMaxLength
		{
			get
			{
				return _pasteboardDataSyncMaxLength;
			}
			set
			{
				_pasteboardDataSyncMaxLength = value;
			}
		}

		/// <summary>
		/// 配置实例
		/// </summary>
		public static AirConfig Shares
		{
			get
			{
				// Double-checked locking. The outer null test skips the lock once the instance
				// exists, and the inner test stops two threads that both saw null from creating
				// two instances.
				if (_shared == null)
				{
					lock (_sharedConfigurationSync)
					{
						if (_shared == null)
						{
							_shared = new AirConfig();
						}
					}
				}
				return _shared;
			}
		}
		public static AirConfig Share { get { return Shares; } }
		public static AirConfig Instance { get { return Shares; } }
		public static AirConfig GetInstance() { return Shares; }

		public AirConfig()
		{
			// In a non-debug build the path is the document folder plus ".config"; in a debug
			// build it is the document folder plus "dev.config". The two builds therefore keep
			// separate settings.
			_homeFolderUserDefaultSuitName = Path.Combine(SeldeVia.Folder.DocumentFolder, string.Format("{0}.config", SeldeVia.Common.IsDebug ? "dev" : ""));

			// Set before the try block, so it is in place even if one of the assignments below
			// throws.
			ThirdLoginSupport = ExecuteResult.Empty;

			try
			{
				// These session values start here and may be replaced later by Parse. A failure is
				// logged, and the object is still constructed.
				Ann_Collect = true;
				Ann_Token_Salt = SeldeVia.Common.Token_Salt;
				RetryConnectPushCount = 3;

				ServerHasIconUpdate = false;

				// NearbyShowState goes through its setter, so if Normal differs from the field's
				// initial value, PropertyChanged is raised from inside the constructor.
				NearbyShowState = NearbyShowEnum.Normal;
				NearbyShowOrigrinalState = NearbyShowEnum.Unknow;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Init Config Error");
			}
		}

		/// <summary>
		/// 配置字典，首次使用时从配置文件加载
		/// </summary>
		private NSMutableDictionary GetConfigDictionaryAsNSMutableDictionary
		{
			get
			{
				// The file is loaded only while the reference is null. If the file is absent or
				// cannot be read as a dictionary, an empty dictionary is used, and the file is
				// created at the next SynchronizeSetting.
				if (_configDictionary == null && File.Exists(_homeFolderUserDefaultSuitName))
				{
					_configDictionary = NSMutableDictionary.FromFile(_homeFolderUserDefaultSuitName);
				}
				if (_configDictionary == null)
				{
					_configDictionary = new NSMutableDictionary();
				}
				return _configDictionary;
			}
		}

		/// <summary>
		/// 还原默认配置
		/// </summary>
		public void Reset()
		{
			// Deletes the file and drops the in-memory dictionary without saving it, so the next
			// access starts from an empty dictionary. Default then writes the language, paths and
			// notification defaults into it. Fields that cache values, such as those holding -1
			// until first read, keep what they held before the reset.
			LocalizationExtensions.DeleteFile(_homeFolderUserDefaultSuitName);
			_configDictionary = null;

			Default();
		}


		#region SaveSetting


		/// <summary>
		/// 保存设置并释放配置字典
		/// </summary>
		public void Dispose()
		{
			// Saves and then releases the dictionary. Any later read reloads it from the file just
			// written.
			SaveSetting(true);
		}

		/// <summary>
		/// 保存设置
		/// </summary>
		public void SaveSetting(bool dispose = false)
		{
			try
			{
				// User info goes first because SaveUserInfo only puts its encrypted JSON into the
				// dictionary; the synchronize step that follows writes it to disk. An exception
				// from either step is logged and swallowed.
				SaveUserInfo();
				SynchronizeSetting(dispose);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Settings] SaveSetting fail");
			}
		}

		private void SynchronizeSetting(bool dispose = false)
		{
			// Holding the shared lock means two saves never write the file at the same time.
			// Nothing is written when no dictionary is loaded.
			lock (_sharedConfigurationSync)
			{
				if (_configDictionary != null)
				{
					// The true argument asks Foundation for an atomic write through a temporary
					// file, so an interrupted write does not leave a half-written file in place.
					_configDictionary.WriteToFile(_homeFolderUserDefaultSuitName, true);

					if (dispose)
					{
						// With dispose, the native dictionary is released and the reference
						// cleared, so the next accessor call reads the file again.
						_configDictionary.Dispose();
						_configDictionary = null;
					}
				}
			}
		}

		/// <summary>
		/// 默认
		/// </summary>
		public void Default()
		{
			try
			{
				// The two folder setters write only when the path differs from the cached one,
				// ignoring case.
				ReceivedFilePath = SeldeVia.Folder.DownloadFolder;
				ScreenshotPath   = SeldeVia.Folder.DocFolder;

				// culture keeps the full lower-cased identifier only for the three special
				// identifiers; any other locale is reduced to its lower-cased language part.
				// Example: "fr_FR" becomes "fr_fr", which is not special, so it is reduced to "fr"
				// and selects French.
				var culture = NSLocale.CurrentLocale.LocaleIdentifier.ToLower();
				// The parts keep their case, as the script and region cases below (Hans, Hant, TW, BR) are written.
				var information = NSLocale.CurrentLocale.LocaleIdentifier.Split('_');
				if (culture != "zh-cn" && culture != "zh-hans-cn" && culture != "pt_br")
				{
					culture = information[0].ToLower();
				}
				switch (culture)
				{
					case "zh-cn":
						Language = LanguageEnum.zh_CN;
						break;
					case "zh-hans-cn":
						Language = LanguageEnum.zh_TW;
						break;
					case "en":
						Language = LanguageEnum.EN;
						break;
					case "ja":
						Language = LanguageEnum.JP;
						break;
					case "pt-br":
					case "pt_br":
						Language = LanguageEnum.PT_BR;
						break;
					case "es":
						Language = LanguageEnum.ES;
						break;
					case "it":
						Language = LanguageEnum.IT;
						break;
					case "de":
						Language = LanguageEnum.DE;
						break;
					case "fr":
						Language = LanguageEnum.FR;
						break;
					case "ru":
						Language = LanguageEnum.RU;
						break;
					// For a language without its own case above, English is chosen unless the last
					// underscore-separated part names a known script or region. Example: "zh_TW"
					// reduces to "zh", falls through to here, and its last part "TW" selects
					// Traditional Chinese. These comparisons are case-sensitive, so upper- and
					// lower-case forms are listed separately.
					default:
						Language = LanguageEnum.EN;
						if (information.Length > 1)
						{
							culture = information[information.Length - 1];
							switch (culture)
							{
								case "Hans":
									Language = LanguageEnum.zh_CN;
									break;
								case "Hant":
								case "TW":
									Language = LanguageEnum.zh_TW;
									break;
								case "en":
								case "ES":
									Language = LanguageEnum.EN;
									break;
								case "ja":
									Language = LanguageEnum.JP;
									break;
								case "BR":
									Language = LanguageEnum.PT_BR;
									break;
								case "es":
									Language = LanguageEnum.ES;
									break;
								case "it":
									Language = LanguageEnum.IT;
									break;
								case "de":
									Language = LanguageEnum.DE;
									break;
								case "fr":
									Language = LanguageEnum.FR;
									break;
								case "ru":
									Language = LanguageEnum.RU;
									break;
							}
						}
						break;
				}

				// The contact display and sort orders become 0 only when culture is still one of
				// the two Chinese identifiers. Every other locale gets 1, including those resolved
				// in the fallback switch, where culture now holds the last part of the identifier.
				if (culture == "zh-cn" || culture == "zh-hans-cn")
				{
					ContactDisplayOrder = (nint)0;
					ContactSortOrder = (nint)0;
				}
				else
				{
					ContactDisplayOrder = (nint)1;
					ContactSortOrder = (nint)1;
				}
				// These switches use 1 for on and 0 for off, and each setter writes only when the
				// value differs from its cached one. DoNotDisburb and both unread-count settings
				// also raise PropertyChanged and save the file when they change.
				DoNotDisburb = 0;
				OpenNoFazeInMirroring = 1;
				OpenNotFazeInDisplaySleep = 1;
				ShowUnreadMessagesInDock = 1;
				ShowUnreadMessagesInWindow = 1;
				TurnVoicePrompts = 1;
				UseAirMirror = 0;
				AutoCloseNotify = 0;
				FilterContactMode = 1;

				DontShowSMSContent = 0;

				//默认全屏免打扰
				FullScreenDND = 1;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Settings] FirstRunSettings");
			}
		}

		/// <summary>
		/// 按指定Key读value
		/// </summary>
		/// <returns>value</returns>
		/// <param name="key">Key</param>
		public string Read(string key)
		{
			// Returns "" rather than null in three cases: the key is missing, its value is not an
			// NSString (for example a section dictionary or an NSNumber), or the read throws.
			// Callers therefore test for empty rather than null.
			string result = "";
			try
			{
				NSMutableDictionary dictionary = GetConfigDictionaryAsNSMutableDictionary;
				NSString nskey = new NSString(key);
				if (dictionary.ContainsKey(nskey))
				{
					NSString node = dictionary.ValueForKey(nskey) as NSString;
					if (node != null)
					{
						result = node.ToString();
						node.Dispose();
					}
				}
				nskey.Dispose();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, string.Format(@"NSUserDefaults Read key[{0}] fail", key));
			}
			return result;
		}

		/// <summary>
		/// 读取指定区域下的对象
		/// </summary>
		/// <returns>The object.</returns>
		/// <param name="sectionKey">Section key.</param>
		/// <param name="itemKey">Item key.</param>
		public NSObject ReadObject(string sectionKey, string itemKey)
		{
			// Returns the raw stored object, or null when the section or item is missing. Unlike
			// the string readers, it neither converts nor disposes the value.
			NSObject res = null;
			try
			{
				NSMutableDictionary dictionary = GetConfigDictionaryAsNSMutableDictionary;

				NSString sk = new NSString(sectionKey);
				if (dictionary.ContainsKey(sk))
				{
					NSMutableDictionary sectionNode = dictionary.ValueForKey(sk) as NSMutableDictionary;

					NSString ik = new NSString(itemKey);
					if (sectionNode.ContainsKey(ik))
					{
						res = sectionNode.ValueForKey(ik);
					}
				}
				sk.Dispose();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Setting] Read fail");
			}
			return res;
		}

		/// <summary>
		/// 按指定Key读value
		/// </summary>
		/// <returns>value</returns>
		/// <param name="key">Key</param>
		public string Read(string sectionKey, string itemKey)
		{
			// Returns "" when the section is missing or is not a dictionary, or when the item is
			// missing or is not a string.
			string result = "";
			try
			{
				NSMutableDictionary dictionary = GetConfigDictionaryAsNSMutableDictionary;

				NSString sk = new NSString(sectionKey);
				if (dictionary.ContainsKey(sk))
				{
					NSMutableDictionary sectionNode = dictionary.ValueForKey(sk) as NSMutableDictionary;
					if (sectionNode != null)
					{
						NSString value = sectionNode.ValueForKey(new NSString(itemKey)) as NSString;
						if (value != null)
						{
							result = value.ToString();
							value.Dispose();
						}
						sectionNode.Dispose();
					}
				}
				sk.Dispose();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Setting] Read fail");
			}
			return result;
		}

		/// <summary>
		/// 按指定Key读value
		/// </summary>
		/// <returns>value</returns>
		/// <param name="key">Key</param>
		public string Read(string key, bool decrypt)
		{
			// Decryption runs only on non-empty text, so a missing key still returns "". The same
			// AirCommon value is passed as both DES key and IV, matching the encrypting Write.
			string result = this.Read(key);
			if (decrypt && result.IsNotEmpty())
			{
				result = SeldeVia.Common.DecryptDES(result, AirCommon.RgbKeyString, AirCommon.RgbKeyString);
			}
			return result;
		}

		#region Nearby
		/// <summary>
		/// 读取Nearby某区域(always/ignore)
		/// </summary>
		/// <note>兼容1.4.0之前static的实现</note>
		public List<AirNearbySetting> ReadNearbySection(string key)
		{
			// Returns null, not an empty list, when the section is absent; an existing but empty
			// section gives an empty list. Each item is keyed by device id and holds the array
			// written by WriteNearbySection: the flag, the name and, when present, the IP address.
			List<AirNearbySetting> re = null;
			try
			{
				NSMutableDictionary dictionary = GetConfigDictionaryAsNSMutableDictionary;

				NSString sk = new NSString(key);
				if (dictionary.ContainsKey(sk))
				{
					NSMutableDictionary sectionNode = dictionary.ValueForKey(sk) as NSMutableDictionary;

					if (sectionNode != null)
					{
						re = new List<AirNearbySetting>();
						// Keys and Values are read at the same index i, so each device id is
						// paired with its own value. An item whose value is not an array is still
						// added, with only DeviceId set.
						for (nuint i = 0; i < sectionNode.Count; i++)
						{
							AirNearbySetting nsetting = new AirNearbySetting();
							nsetting.DeviceId = sectionNode.Keys[i].ToString();
							NSArray value = sectionNode.Values[i] as NSArray;
							
							if (value != null)
							{
								// IsAlways comes from comparing the first element with "1". The IP
								// is read only when a third element exists, so two-element arrays
								// still load.
								nsetting.IsAlways = Foundation.NSString.FromHandle(value.ValueAt(0)).Compare("1");
								nsetting.DeviceName = Foundation.NSString.FromHandle(value.ValueAt(1));
								if (value.Count > 2)
								{
									nsetting.IPAddress = Foundation.NSString.FromHandle(value.ValueAt(2));
								}
								value.Dispose();
							}
							re.Add(nsetting);
						}
						sectionNode.Dispose();
					}
				}
				sk.Dispose();
				
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Setting] ReadNearbySection fail");
			}
			return re;
		}

		/// <summary>
		/// 读取Nearest区域(-1/0/1)
		/// </summary>
		/// <returns>The nearest section.</returns>
		/// <param name="section">Section.</param>
		public List<AirDevice> ReadNearestSection(string sectionKey)
		{
			// Reads the two-level layout written by WriteNearestSection: the "Nearest" dictionary,
			// then the section, whose items map device ids to tag text converted with ToLong.
			// Returns null when either level is missing. There is no try/catch here, so exceptions
			// reach the caller.
			string NearbyNodeName = "Nearest";
			List<AirDevice> res = null;

			NSMutableDictionary dictionary = GetConfigDictionaryAsNSMutableDictionary;

			NSMutableDictionary nearby = (dictionary.ValueForKey(new NSString(NearbyNodeName)) as NSMutableDictionary);
			if (nearby != null)
			{
				NSMutableDictionary sectionNode = (nearby.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary);
				if (sectionNode != null)
				{
					res = new List<AirDevice>();

					for (nuint i = 0; i < sectionNode.Count; i++)
					{
						AirDevice n = new AirDevice()
						{
							DeviceID = sectionNode.Keys[i].ToString(),
							Tag = sectionNode.Values[i].ToString().ToLong(),
						};

						res.Add(n);
					}
					sectionNode.DisposeEx();
				}
				nearby.DisposeEx();
			}
			return res;
		}
		#endregion


		/// <summary>
		/// 按指定Key写value
		/// </summary>
		/// <param name="key">Key</param>
		/// <param name="value">Value</param>
		public void Write(string key, string value)
		{
			// Plain write: no encryption, no event and no save to disk.
			Write(key, value, false);
		}

		public void Write(string key, string value, bool encryDes)
		{
			// Optionally encrypted, but still with no event and no save.
			Write(key, value, encryDes, false, false);
		}


		public void Write(string key, string value, bool encryDes, bool propertyChanged, bool saveSetting)
		{
			try
			{
				// Only non-empty values are encrypted, so an empty string is stored as it is. Add
				// replaces any value already stored under the key.
				if (encryDes && value.IsNotEmpty())
				{
					value = SeldeVia.Common.EncryptDES(value, AirCommon.RgbKeyString, AirCommon.RgbKeyString);
				}

				NSString nsKey   = new NSString(key);
				NSString nsvalue = new NSString(value);
				GetConfigDictionaryAsNSMutableDictionary.Add(nsKey, nsvalue);

				// The key is passed as both arguments of the event.
				if (propertyChanged)
				{
					OnPropertyChanged(key, key);
				}

				// SaveSetting writes the whole dictionary, including the user-info JSON, not just
				// this key. Without it, the change stays in memory until the next save.
				if (saveSetting)
				{
					SaveSetting();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Settings] Write fail");
			}
		}

		/// <summary>
		/// 判断出指定机器是否允许安卓Q新Bug支持,地图，外部定位问题
		/// </summary>
		/// <param name="deviceId">Item key.</param>
		public bool AllowAndroidQPopupDontSupportToutch(string deviceId)
		{
			// Unlike most flags, this one defaults to true: a device with no entry is allowed. A
			// device with an entry is allowed only when the entry is "1".
			if (!Exists("AllowAndroidQPopupDontSupportToutch", deviceId)) return true;
			return Read("AllowAndroidQPopupDontSupportToutch", deviceId) == "1";
		}

		/// <summary>
		/// 按指定的key删掉item
		/// </summary>
		/// <param name="key">Key.</param>
		public void Delete(string key)
		{
			try
			{
				// Removes the key from memory only; it leaves the file at the next save. No event
				// is raised.
				GetConfigDictionaryAsNSMutableDictionary.Remove(new NSString(key));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Settings] Delete fail");
			}
		}

		public bool Exists(string key)
		{
			// Any exception is swallowed and reported as false.
			try
			{
				NSString k = new NSString(key);

				if (GetConfigDictionaryAsNSMutableDictionary.ContainsKey(k))
				{
					return true;
				}
				return false;
			}
			catch
			{ }
			return false;
		}

		/// <summary>
		/// 按指定Key写value
		/// </summary>
		/// <param name="key">Key</param>
		/// <param name="value">Value</param>
		public void Write(string sectionKey, string itemKey, string value, bool saveSetting = false)
		{
			// Gets the section or makes a new one, adds the item, and stores the section back
			// under its key; that second Add is what attaches a newly created section.
			// PropertyChanged is always raised here with the section and item keys, whereas in the
			// flat Write the event is optional.
			try
			{
				NSMutableDictionary oc = GetConfigDictionaryAsNSMutableDictionary;

				NSMutableDictionary sectionNode = (oc.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary);

				if (sectionNode == null)
				{
					sectionNode = new NSMutableDictionary();
				}
				sectionNode.Add(new NSString(itemKey), new NSString(value));

				oc.Add(new NSString(sectionKey), sectionNode);

				sectionNode.DisposeEx();
				OnPropertyChanged(sectionKey, itemKey);

				if (saveSetting)
				{
					SaveSetting();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Settings] Write fail");
			}
		}

		/// <summary>
		/// 写入NSObject
		/// </summary>
		/// <param name="sectionKey">Section key.</param>
		/// <param name="itemKey">Item key.</param>
		/// <param name="value">Value.</param>
		public void WriteObject(string sectionKey, string itemKey, NSObject value, bool saveSetting = false)
		{
			// Same steps as the section Write, except that the given object is stored as it is.
			// ReadObject returns it unchanged, while the string Read gives "" unless it is an
			// NSString.
			try
			{
				NSMutableDictionary oc = GetConfigDictionaryAsNSMutableDictionary;

				NSMutableDictionary sectionNode = (oc.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary);

				if (sectionNode == null)
				{
					sectionNode = new NSMutableDictionary();
				}
				sectionNode.Add(new NSString(itemKey), value);

				oc.Add(new NSString(sectionKey), sectionNode);

				sectionNode.DisposeEx();
				OnPropertyChanged(sectionKey, itemKey);

				if (saveSetting)
				{
					SaveSetting();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Settings] Write fail");
			}
		}
		public bool Exists(string sectionKey, string itemKey)
		{
			// False when the section is missing or is not a dictionary. Exceptions are logged and
			// also give false.
			bool res = false;
			try
			{
				NSMutableDictionary oc = GetConfigDictionaryAsNSMutableDictionary;

				NSMutableDictionary sectionNode = (oc.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary);

				if (sectionNode != null)
				{
					res = sectionNode.ContainsKey(new NSString(itemKey));
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"Exists sectionKey is fail");
			}
			return res;
		}
		/// <summary>
		/// 写Nearby区域(always/ignore)的设备名称和IP
		/// </summary>
		/// <param name="value">Value.</param>
		public void WriteNearbySection(string sectionKey, string itemKey, string value, string name, string ip, bool saveSetting = false)
		{
			try
			{
				NSMutableDictionary oc = GetConfigDictionaryAsNSMutableDictionary;

				NSMutableDictionary sectionNode = (oc.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary);

				if (sectionNode == null)
				{
					sectionNode = new NSMutableDictionary();
				}

				// Stores a three-element string array [value, name, ip] under the device key, the
				// layout that ReadNearbySection expects. value is the "1"/"0" flag that is read
				// back as IsAlways.
				NSArray value0 = NSArray.FromStrings(value, name, ip);
				sectionNode.Add(new NSString(itemKey), value0);

				oc.Add(new NSString(sectionKey), sectionNode);

				sectionNode.DisposeEx();
				value0.DisposeEx();
				OnPropertyChanged(sectionKey, itemKey);

				if (saveSetting)
				{
					SaveSetting();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"Write sectionKey is fail");
			}
		}

		/// <summary>
		/// 写Nearest区域(-1/0/1)
		/// </summary>
		/// <param name="tagValue">Tag value.</param>
		public void WriteNearestSection(string sectionKey, string itemKey, string tagValue, bool saveSetting = false)
		{
			try
			{
				// Builds or reuses two levels, "Nearest" and then the section, and adds both back
				// so that newly created levels are attached. The event names "Nearest" as its
				// first argument, not the section key.
				string nearbyNodeName = "Nearest";

				NSMutableDictionary oc = GetConfigDictionaryAsNSMutableDictionary;

				NSMutableDictionary nearby = null;
				NSMutableDictionary sectionNode = null;

				nearby = oc.ValueForKey(new NSString(nearbyNodeName)) as NSMutableDictionary;
				if (nearby == null)
				{
					nearby = new NSMutableDictionary();
				}
				sectionNode = (nearby.ValueForKey(new NSString(sectionKey)) as NSMutableDictionary);

				if (sectionNode == null)
				{
					sectionNode = new NSMutableDictionary();
				}
				// A tag of "0" removes the device instead of storing it, so ReadNearestSection no
				// longer lists it. Example: tag "1" stores the device, and a later "0" deletes it.
				if (tagValue.Compare("0"))
				{
					sectionNode.Remove(new NSString(itemKey));
				}
				else
				{
					sectionNode.Add(new NSString(itemKey), new NSString(tagValue));
				}

				nearby.Add(new NSString(sectionKey), sectionNode);
				oc.Add(new NSString(nearbyNodeName), nearby);

				sectionNode.DisposeEx();
				nearby.DisposeEx();
				OnPropertyChanged(nearbyNodeName, itemKey);

				if (saveSetting)
				{
					SaveSetting();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"Write sectionKey is fail");
			}
		}

		/// <summary>
		/// 在主线程上通知属性变更
		/// </summary>
		private void OnPropertyChanged(string callFrom, string itemKey)
		{
			// Off the main thread, the method queues itself with BeginInvokeOnMainThread and
			// returns at once. Handlers therefore always run on the main thread, but they may run
			// after the write that caused them has returned.
			if (!NSThread.IsMain)
			{
				_mainThreadInvoker.BeginInvokeOnMainThread(() => OnPropertyChanged(callFrom, itemKey));
				return;
			}
			PropertyChanged?.Invoke(this, new AirEventArgs(callFrom, itemKey));
		}
		#endregion


		#region Encryption
		public bool IsEncryptionMode
		{
			// Kept in memory only; it starts true.
			get { return _needToJiaMi; }
			set { _needToJiaMi = value; }
		}
		private bool _needToJiaMi = true;

		private string _privateKey = null;
		private string _publicKey = null;

		/// <summary>
		/// Both keys read as "" when unset. Their setters compare ignoring case, so a value that
		/// differs only in letter case is not stored: with "abc" held, assigning "ABC" keeps "abc".
		/// They are persisted only inside the user-info JSON built by SaveUserInfo.
		/// </summary>
		public string PrivateKey { get { if (_privateKey.IsEmpty()) { return ""; } return _privateKey; } set { if (string.Compare(_privateKey, value, true) != 0) { _privateKey = value; } } }
		public string PublicKey { get { if (_publicKey.IsEmpty()) { return ""; } return _publicKey; } set { if (string.Compare(_publicKey, value, true) != 0) { _publicKey = value; } } }

		private AirMirrorCloseType _airMirrorCloseType = AirMirrorCloseType.Unknow;

		/// <summary>
		/// 兼容AirMirrorCloseType
		/// </summary>
		/// <value>The type of the air mirror close.</value>
		public AirMirrorCloseType AirMirrorCloseType
		{
			get
			{
				// Loaded from the file while the field is Unknow, and a stored Unknow2 is read as
				// Close. The setter writes only when the value changes and does not save the file.
				if (_airMirrorCloseType == AirMirrorCloseType.Unknow)
				{
					_airMirrorCloseType = (AirMirrorCloseType)Read(AirConfigKey.AirMirrorCloseTypeKey).ToInt32();
					if (_airMirrorCloseType == AirMirrorCloseType.Unknow2)
					{
						_airMirrorCloseType = AirMirrorCloseType.Close;
					}
				}

				return _airMirrorCloseType;
			}

			set
			{
				if (_airMirrorCloseType != value)
				{
					_airMirrorCloseType = value;
					Write(AirConfigKey.AirMirrorCloseTypeKey, ((int)value).ToString());
				}
			}
		}
		#endregion

		#region 获取绝对网址

		public string GetApkUrl(string sku)
		{
			string url = string.Empty;

			// Looks up the sku in the table filled by InitDownloadLinks and returns the mapped
			// name string as it is. An unknown sku, or any call made before Initial, gives an
			// empty string.
			if (apkUrlKeys.ContainsKey(sku))
			{
				url = apkUrlKeys[sku];
			}

			return url;
		}
		#endregion

		private bool _autoCloseEmoji = true;

		/// <summary>
		/// W-ShowNotify & MaterialCenter
		/// 是否自动关闭Emoji
		/// </summary>
		public bool AutoCloseEmoji
		{
			get
			{
				return _autoCloseEmoji;
			}
			set
			{
				_autoCloseEmoji = value;
			}
		}
		/// <summary>
		/// 不再提示推送失败
		/// </summary>
		/// <value><c>true</c> if notify push error suggestion; otherwise, <c>false</c>.</value>
		public bool NotShowPushFailure
		{
			get
			{
				// Stored as "1" or "0"; a missing key reads as false. HasRename below works the
				// same way.
				return Read(AirConfigKey.NotShowPushFailureKey).Compare("1");
			}
			set
			{
				Write(AirConfigKey.NotShowPushFailureKey, value ? "1" : "0");
			}
		}
		//是否开启备注功能
		public bool HasRename
		{
			get
			{
				return Read(AirConfigKey.HasRenameKey).Compare("1");
			}
			set
			{
				Write(AirConfigKey.HasRenameKey, value ? "1" : "0");
			}
		}

		private NearbyShowEnum _nearbyShowState;
		private NearbyShowEnum _nearbyShowOrigrinalState;

		/// <summary>
		/// Nearby区域显示状态
		/// </summary>
		public NearbyShowEnum NearbyShowState
		{
			get { return _nearbyShowState; }
			set
			{
				// Raises PropertyChanged only on an actual change, naming the property in both
				// arguments. The value is not persisted.
				if (_nearbyShowState != value)
				{
					_nearbyShowState = value;
					OnPropertyChanged(nameof(NearbyShowState), nameof(NearbyShowState));
				}
			}
		}

		public NearbyShowEnum NearbyShowOrigrinalState
		{
			get { return _nearbyShowOrigrinalState; }
			set { _nearbyShowOrigrinalState = value; }
		}

		public string LastTimeOS
		{
			get
			{
				return this.Read(AirConfigKey.LastTimeOSKey);
			}
			set
			{
				this.Write(AirConfigKey.LastTimeOSKey, value);
			}
		}

		private int _mcPushFailedViewHeight = 30;
		public int MCPushFailedViewHeight
		{
			get
			{
				return _mcPushFailedViewHeight;
			}
			set
			{
				_mcPushFailedViewHeight = value;
			}
		}

		#region 统计接口数据使用/临时接口统计值
		/// <summary>
		/// 临时统计——连续启动时间入口
		/// </summary>
		public long TmpRunSeconds
		{
			get
			{
				long t;
				// A missing or unparsable value gives 0, because TryParse sets t to 0 on failure.
				// IgnoreVersion below reads the same way.
				long.TryParse(Read(AirConfigKey.TmpRunSecondsKey), out t);
				return t;
			}
			set
			{
				Write(AirConfigKey.TmpRunSecondsKey, value.ToString());
			}
		}

		/// <summary>
		/// 临时数据-调用扩容接口的时机的时间戳
		/// </summary>
		public string ExtendCreationTime
		{
			get
			{
				return Read(AirConfigKey.ExtendCreationTimeKey);
			}
			set
			{
				Write(AirConfigKey.ExtendCreationTimeKey, value);
			}
		}

		#endregion
		/// <summary>
		/// 忽略的最小版本
		/// </summary>
		/// <value>The ignore version.</value>
		public int IgnoreVersion
		{
			get
			{
				int iv;
				int.TryParse(Read(AirConfigKey.IgnoreVersionKey), out iv);
				return iv;
			}
			set
			{
				Write(AirConfigKey.IgnoreVersionKey, value.ToString());
			}
		}
		/// <summary>
		/// 邮箱指引是否显示提示条
		/// </summary>
		public bool IsEmailGuideNotTip
		{
			get
			{
				return Read(AirConfigKey.IsEmailGuideNotTipKey).Compare("1");
			}
			set
			{
				Write(AirConfigKey.IsEmailGuideNotTipKey, value ? "1" : "0");
			}
		}

		#region Channel
		/// <summary>
		/// Channel启动大小(默认300M) 非必填命令!
		/// </summary>
		/// <value>The start block size.</value>
		public long StartBlockSize
		{
			get
			{
				long tmpBlockSize;
				// 314572800 is 300 × 1024 × 1024 bytes. Parse may overwrite it from
				// "StartBlockSize".
				if (!long.TryParse(Read(AirConfigKey.StartBlockSizeKey), out tmpBlockSize))
				{
					tmpBlockSize = 314572800; // 300M
				}
				return tmpBlockSize;
			}
			set
			{
				Write(AirConfigKey.StartBlockSizeKey, value.ToString());
			}
		}

		/// <summary>
		/// 获取全局的GDUID
		/// </summary>
		/// <value>The GDUI.</value>
		public long GACID
		{
			get
			{
				// While the field is 0, the stored value is parsed into it. If parsing fails, the
				// current Unix time in milliseconds becomes the id and is written back; it is not
				// saved until the next SaveSetting. A stored "0" parses successfully, is returned,
				// and is looked up again on the next call.
				if (_xGDUID == 0 && !long.TryParse(Read(AirConfigKey.GACIDKey), out _xGDUID))
				{
					// 纯数字
					_xGDUID = DateTimeHelper.CurrentUnixMilliseconds;
					Write(AirConfigKey.GACIDKey, _xGDUID.ToString());
				}
				return _xGDUID;
			}
		}
		#endregion

		#region 通知设置
		private int _alwayShowAuthorizeDialog = -1;

		/// <summary>
		/// 是否总是显示授权对话框
		/// </summary>
		public int AlwayShowAuthorizeDialog
		{
			get
			{
				// -1 marks "not loaded". A missing or unparsable value gives 1, and the setter
				// writes only when the value changes.
				if (_alwayShowAuthorizeDialog == -1)
				{
					int mode = 1;
					if (int.TryParse(this.Read("AlwayShowAuthorizeDialog"), out mode))
					{
						_alwayShowAuthorizeDialog = mode;
					}
					else
					{
						_alwayShowAuthorizeDialog = 1;
					}
				}
				return _alwayShowAuthorizeDialog;
			}
			set
			{
				if (_alwayShowAuthorizeDialog != value)
				{
					_alwayShowAuthorizeDialog = value;
					this.Write("AlwayShowAuthorizeDialog", value.ToString());
				}
			}
		}

		private string _pushPort = "";

		/// <summary>
		/// 推送端口，仅允许列表中的端口
		/// </summary>
		public string PushPort
		{
			get
			{
				// Read from the file on every call. The stored port is returned only when it is
				// non-empty and occurs as text within "80,443": "443" is returned, while "8080"
				// gives "". The setter compares against the raw value loaded by the last get.
				_pushPort = this.Read("PushPort");
				if (_pushPort.IsNotEmpty() && "80,443".IndexOf(_pushPort) != -1)
				{
					return _pushPort;
				}
				return "";
			}
			set
			{
				if (!_pushPort.Compare(value))
				{
					_pushPort = value;
					this.Write("PushPort", value);
				}
			}
		}

		private int _searchSMSTimeCount = 3;

		/// <summary>
		/// 搜索短信的次数(最多10次)
		/// </summary>
		public int SearchSMSTimeCount
		{
			get
			{
				// Read from the file on every get, defaulting to 3, and capped at 10 on both read
				// and write: a stored "25" reads as 10, and setting 25 stores 10.
				int count = 3;
				if (int.TryParse(this.Read("SearchSMSTimeCount"), out count))
				{
					_searchSMSTimeCount = count;
				}
				else
				{
					_searchSMSTimeCount = 3;
				}
				if (_searchSMSTimeCount > 10)
				{
					_searchSMSTimeCount = 10;
				}
				return _searchSMSTimeCount;
			}
			set
			{
				if (value > 10)
				{
					value = 10;
				}
				if (_searchSMSTimeCount != value)
				{
					_searchSMSTimeCount = value;
					this.Write("SearchSMSTimeCount", value.ToString());
				}
			}
		}

		private int _doNotDisburb = -1;

		/// <summary>
		/// 免打扰
		/// </summary>
		public int DoNotDisburb
		{
			get
			{
				// Loaded once; 0 when missing. A change raises PropertyChanged and saves the file
				// immediately.
				if (_doNotDisburb == -1)
				{
					int ue;
					int.TryParse(this.Read("DoNotDisburb"), out ue);
					_doNotDisburb = ue;
				}
				return _doNotDisburb;
			}
			set
			{
				if (_doNotDisburb != value)
				{
					_doNotDisburb = value;
					this.Write("DoNotDisburb", value.ToString(), false, true, true);
				}
			}
		}

		private int _autoDownloadClound = -1;

		/// <summary>
		/// 自动下载Cloud文件
		/// </summary>
		public bool AutoDownloadClound
		{
			get
			{
				// Defaults to on only when the key is absent; a stored value that is present but
				// unparsable reads as 0, which is off. The setter always writes, without checking
				// for a change.
				if (_autoDownloadClound == -1)
				{
					if (this.Exists("AutoDownloadClound"))
					{
						int ue;
						int.TryParse(this.Read("AutoDownloadClound"), out ue);
						_autoDownloadClound = ue;
					}
					else
					{
						_autoDownloadClound = 1;
					}
				}
				return _autoDownloadClound == 1;
			}
			set
			{
				_autoDownloadClound = value ? 1 : 0;
				this.Write("AutoDownloadClound", _autoDownloadClound.ToString());
			}
		}

		/// <summary>
		/// 当前是否处于免打扰状态
		/// </summary>
		public bool IsDoNotDisburb
		{
			get
			{
				// Either condition is enough: full-screen do-not-disturb is enabled while a
				// full-screen space is active (including the app's own full screen), or the manual
				// switch is set to 1.
				if (FullScreenDND == 1 && IsOnFullScreenAppSpace)
				{
					return true;
				}
				return DoNotDisburb == 1;
			}
		}

		private int _openNotFazeInDisplaySleep = -1;

		/// <summary>
		/// 显示器睡眠时免打扰
		/// </summary>
		public int OpenNotFazeInDisplaySleep
		{
			get
			{
				// Same lazy pattern as DoNotDisburb, but the setter only updates the dictionary,
				// with no event and no save. OpenNoFazeInMirroring and TurnVoicePrompts behave the
				// same.
				if (_openNotFazeInDisplaySleep == -1)
				{
					int ue;
					int.TryParse(this.Read("OpenNotFazeInDisplaySleep"), out ue);
					_openNotFazeInDisplaySleep = ue;
				}
				return _openNotFazeInDisplaySleep;
			}
			set
			{
				if (_openNotFazeInDisplaySleep != value)
				{
					_openNotFazeInDisplaySleep = value;
					this.Write("OpenNotFazeInDisplaySleep", value.ToString());
				}
			}
		}

		private int _openNoFazeInMirroring = -1;

		/// <summary>
		/// 镜像时免打扰
		/// </summary>
		public int OpenNoFazeInMirroring
		{
			get
			{
				if (_openNoFazeInMirroring == -1)
				{
					int ue;
					int.TryParse(this.Read("OpenNoFazeInMirroring"), out ue);
					_openNoFazeInMirroring = ue;
				}
				return _openNoFazeInMirroring;
			}
			set
			{
				if (_openNoFazeInMirroring != value)
				{
					_openNoFazeInMirroring = value;
					this.Write("OpenNoFazeInMirroring", value.ToString());
				}
			}
		}

		private int _turnVoicePrompts = -1;

		/// <summary>
		/// 声音提示
		/// </summary>
		public int TurnVoicePrompts
		{
			get
			{
				if (_turnVoicePrompts == -1)
				{
					int ue;
					int.TryParse(this.Read("TurnVoicePrompts"), out ue);
					_turnVoicePrompts = ue;
				}
				return _turnVoicePrompts;
			}
			set
			{
				if (_turnVoicePrompts != value)
				{
					_turnVoicePrompts = value;
					this.Write("TurnVoicePrompts", value.ToString());
				}
			}
		}

		private int _showUnreadMessagesInDock = -1;

		/// <summary>
		/// 在Dock上显示未读消息数
		/// </summary>
		public int ShowUnreadMessagesInDock
		{
			get
			{
				if (_showUnreadMessagesInDock == -1)
				{
					int ue;
					int.TryParse(this.Read("ShowUnreadMessagesInDock"), out ue);
					_showUnreadMessagesInDock = ue;
				}
				return _showUnreadMessagesInDock;
			}
			set
			{
				// This setting and ShowUnreadMessagesInWindow raise PropertyChanged and save the
				// file at once when they change.
				if (_showUnreadMessagesInDock != value)
				{
					_showUnreadMessagesInDock = value;
					this.Write("ShowUnreadMessagesInDock", value.ToString(), false, true, true);
				}
			}
		}

		private int _showUnreadMessagesInWindow = -1;

		/// <summary>
		/// 在窗口上显示未读消息数
		/// </summary>
		public int ShowUnreadMessagesInWindow
		{
			get
			{
				if (_showUnreadMessagesInWindow == -1)
				{
					int ue;
					int.TryParse(this.Read("ShowUnreadMessagesInWindow"), out ue);
					_showUnreadMessagesInWindow = ue;
				}
				return _showUnreadMessagesInWindow;
			}
			set
			{
				if (_showUnreadMessagesInWindow != value)
				{
					_showUnreadMessagesInWindow = value;
					this.Write("ShowUnreadMessagesInWindow", value.ToString(), false, true, true);
				}
			}
		}

		private nint _contactSortOrder = -1;

		/// <summary>
		/// 联系人排序方式
		/// </summary>
		public nint ContactSortOrder
		{
			get
			{
				// Stored as the number's text and read back through int.TryParse, giving 0 when
				// missing. Changes raise PropertyChanged and save the file; ContactDisplayOrder
				// behaves the same.
				if (_contactSortOrder == -1)
				{
					int order;
					int.TryParse(this.Read("ContactSortOrder"), out order);
					_contactSortOrder = order;
				}
				return _contactSortOrder;
			}
			set
			{
				if (_contactSortOrder != value)
				{
					_contactSortOrder = value;
					this.Write("ContactSortOrder", value.ToString(), false, true, true);
				}
			}
		}

		private nint _contactDisplayOrder = -1;

		/// <summary>
		/// 联系人显示方式
		/// </summary>
		public nint ContactDisplayOrder
		{
			get
			{
				if (_contactDisplayOrder == -1)
				{
					int order;
					int.TryParse(this.Read("ContactDisplayOrder"), out order);
					_contactDisplayOrder = order;
				}
				return _contactDisplayOrder;
			}
			set
			{
				if (_contactDisplayOrder != value)
				{
					_contactDisplayOrder = value;
					this.Write("ContactDisplayOrder", value.ToString(), false, true, true);
				}
			}
		}

		private int _closeSMSNotifyTime = -1;

		/// <summary>
		/// 短信通知自动关闭时间
		/// </summary>
		public CloseNotifyTimeEnum CloseSMSNotifyTime
		{
			get
			{
				// The field stays -1 until the setter runs, so until then every get reads the file
				// again. The setter stores the enum name, which Enum.TryParse reads back; missing
				// or unknown text gives Never.
				CloseNotifyTimeEnum time = CloseNotifyTimeEnum.Never;
				if (_closeSMSNotifyTime == -1)
				{
					if (!Enum.TryParse<CloseNotifyTimeEnum>(this.Read("CloseSMSNotifyTime"), out time))
					{
						time = CloseNotifyTimeEnum.Never;
					}
				}
				else
				{
					time = (CloseNotifyTimeEnum)_closeSMSNotifyTime;
				}
				return time;
			}
			set
			{
				if (_closeSMSNotifyTime != (int)value)
				{
					_closeSMSNotifyTime = (int)value;
					this.Write("CloseSMSNotifyTime", value.ToString());
				}
			}
		}

		private int _closeNotifyTime = -1;

		/// <summary>
		/// 通知自动关闭时间
		/// </summary>
		public CloseNotifyTimeEnum CloseNotifyTime
		{
			get
			{
				// Same scheme as CloseSMSNotifyTime, but the fallback is t7, which
				// GetCloseNotifySecond turns into 7 seconds.
				CloseNotifyTimeEnum time = CloseNotifyTimeEnum.t7;
				if (_closeNotifyTime == -1)
				{
					if (!Enum.TryParse<CloseNotifyTimeEnum>(this.Read("CloseNotifyTime"), out time))
					{
						time = CloseNotifyTimeEnum.t7;
					}
				}
				else
				{
					time = (CloseNotifyTimeEnum)_closeNotifyTime;
				}
				return time;
			}
			set
			{
				if (_closeNotifyTime != (int)value)
				{
					_closeNotifyTime = (int)value;
					this.Write("CloseNotifyTime", value.ToString());
				}
			}
		}

		/// <summary>
		/// 通知自动关闭秒数
		/// </summary>
		public int CloseNotifySecond
		{
			get
			{
				return GetCloseNotifySecond(CloseNotifyTime);
			}
		}

		/// <summary>
		/// 短信通知自动关闭秒数
		/// </summary>
		public int CloseSMSNotifySecond
		{
			get
			{
				return GetCloseNotifySecond(CloseSMSNotifyTime);
			}
		}

		private static int GetCloseNotifySecond(CloseNotifyTimeEnum time)
		{
			// Maps each enum value to its number of seconds; Never and any value not listed give
			// 0. Example: t15 gives 15.
			int second = 0;
			switch (time)
			{
				case CloseNotifyTimeEnum.Never:
					second = 0;
					break;
				case CloseNotifyTimeEnum.t5:
					second = 5;
					break;
				case CloseNotifyTimeEnum.t7:
					second = 7;
					break;
				case CloseNotifyTimeEnum.t15:
					second = 15;
					break;
				case CloseNotifyTimeEnum.t30:
					second = 30;
					break;
				case CloseNotifyTimeEnum.t60:
					second = 60;
					break;
			}
			return second;
		}
		#endregion


		public void Initial()
		{
            // 用户登录信息
            InitUserInfo();

			// InitUserInfo runs first, so login data loads whether or not this is the first start.
			// IsFirstRun copies the stored first-start flag before the flag is cleared, so the
			// rest of the session can still tell it was the first run; only then are the defaults
			// applied.
			Shares.IsFirstRun = Shares.IsFirstStartup;
			if (Shares.IsFirstStartup)
			{
				Shares.IsFirstStartup = false;
				Shares.Default();
			}

			//初始化下载更新地址
			InitDownloadLinks();
		}

        /// <summary>
        /// 用户登录信息
        /// </summary>
        void InitUserInfo()
        {
            // Reads the DES-encrypted JSON written by SaveUserInfo. With nothing stored, or with
            // text that does not become a JObject, the fields stay null and their getters return
            // "". Each missing JSON member falls back to "".
            string userInfo = "";
            userInfo = Read(AirConfigKey.AirConfig, true);

            if (!userInfo.IsNotEmpty()) return;

            JObject o = userInfo.ToJObject();
            if (o == null) return;

            _userAccount = o.GetValue<string>(JYCommon.USER_ACCOUNT) ?? "";
            _autoToken = o.GetValue<string>(JYCommon.AutoTolen) ?? "";
            _privateKey = o.GetValue<string>(JYCommon.PrivateKey) ?? "";
            _publicKey = o.GetValue<string>(JYCommon.PublicKey) ?? "";
            _accountID = o.GetValue<string>(JYCommon.AccountID) ?? "";

        }

        /// <summary>
        /// 登录成功后记下账号和自动登录用的令牌（d_token），下次启动时读回
        /// </summary>
        public void UpdateUserInfo(string account, string password, string modelNumber, long loginTime, AirUser user)
        {
            // Stores the account, account id and token in memory and re-encodes the user JSON into
            // the dictionary; the file is written by the next SaveSetting. Because UserAccount and
            // AutoToken ignore changes of letter case only, such changes are not recorded.
            UserAccount = account;
            AccountID = user.AccountId;
            AutoToken = user.DToken;
            SaveUserInfo();
        }

        void SaveUserInfo()
        {
            // Serializes the five user fields to compact JSON and stores it encrypted, with no
            // event and no disk write. InitUserInfo reads the same member names back.
            JObject o = new JObject();
            o.Add(JYCommon.USER_ACCOUNT, UserAccount);
            o.Add(JYCommon.AutoTolen, AutoToken);
            o.Add(JYCommon.AccountID, AccountID);
            o.Add(JYCommon.PublicKey, PublicKey);
            o.Add(JYCommon.PrivateKey, PrivateKey);

            Write(AirConfigKey.AirConfig, o.ToString(Newtonsoft.Json.Formatting.None), true, false, false);
        }

		private Dictionary<string, string> apkUrlKeys = new Dictionary<string, string>();
		void InitDownloadLinks()
		{
            // Dictionary.Add throws when a key is already present, so this table can be filled
            // only once per instance, through a single call to Initial.
            apkUrlKeys.Add("b00002", "DL_ASACS_MAC_URL");
            apkUrlKeys.Add("b10002", "DL_ASACS_MAC_US_URL");
            apkUrlKeys.Add("r30002", "DL_ASACS_MAC_US_HT_URL");
            apkUrlKeys.Add("r40002", "DL_ASACS_MAC_EU_URL");
            apkUrlKeys.Add("r50002", "DL_ASACS_MAC_EU_UK_URL");
            apkUrlKeys.Add("r60002", "DL_ASACS_MAC_EU_FR_URL");
            apkUrlKeys.Add("r70002", "DL_ASACS_MAC_EU_DE_URL");
            apkUrlKeys.Add("r80002", "DL_ASACS_MAC_EU_ES_URL");
            apkUrlKeys.Add("r00012", "DL_ASACS_MAC_JP_URL");
            apkUrlKeys.Add("r10011", "DL_ASACS_MAC_IN_URL");
            apkUrlKeys.Add("r90002", "DL_ASACS_MAC_IT_URL");
            apkUrlKeys.Add("rA0002", "DL_ASACS_MAC_LAA_URL");
            apkUrlKeys.Add("rB0002", "DL_ASACS_MAC_LAA_BR_URL");
            apkUrlKeys.Add("rD0002", "DL_C_MAC_URL");
            apkUrlKeys.Add("rE0002", "DL_C_MAC_URL");
            apkUrlKeys.Add("rF0002", "DL_C_MAC_URL");
            apkUrlKeys.Add("101", "DL_C_MAC_URL");
            apkUrlKeys.Add("106", "DL_C_MAC_URL");
            apkUrlKeys.Add("707", "DL_C_MAC_URL");
            apkUrlKeys.Add("909", "DL_C_MAC_URL");
            apkUrlKeys.Add("808", "DL_C_MAC_URL");
            apkUrlKeys.Add("10110", "DL_C_MAC_URL");
            apkUrlKeys.Add("11111", "DL_C_MAC_URL");
            apkUrlKeys.Add("12112", "DL_C_MAC_URL");
            apkUrlKeys.Add("13113", "DL_C_MAC_URL");
            apkUrlKeys.Add("14114", "DL_C_MAC_URL");
            apkUrlKeys.Add("15115", "DL_C_MAC_URL");
            apkUrlKeys.Add("16116", "DL_C_MAC_URL");
            apkUrlKeys.Add("17117", "DL_C_MAC_LAA_URL");
            apkUrlKeys.Add("18118", "DL_C_MAC_EU_UK_URL");
            apkUrlKeys.Add("19119", "DL_C_MAC_EU_FR_URL");
        }

		private int _language = -1;

		public LanguageEnum Language
        {
            get
            {
                LanguageEnum language = LanguageEnum.EN;
                // Cached after the first read. A stored number is translated by the table below: 0
                // English, 1 Simplified Chinese, 2 Traditional Chinese, 3 Japanese, 4 and 5
                // Spanish, 6 Italian, 7 French, 8 German, and any other number English. A stored
                // name such as "JP" is parsed by Enum.TryParse, and anything else gives English.
                // Either way, the field then holds the enum's own integer value.
                if (_language == -1)
                {
                    string tempLang = Read(AirConfigKey.LanguageKey);
                    int lanInt;
                    if (int.TryParse(tempLang, out lanInt))
                    {
                        _language = lanInt;

                        switch (lanInt)
                        {
                            case 0:
                                language = LanguageEnum.EN;
                                break;
                            case 1:
                                language = LanguageEnum.zh_CN;
                                break;
                            case 2:
                                language = LanguageEnum.zh_TW;
                                break;
                            case 3:
                                language = LanguageEnum.JP;
                                break;
                            case 4:
                            case 5:
                                language = LanguageEnum.ES;
                                break;
                            case 6:
                                language = LanguageEnum.IT;
                                break;
                            case 7:
                                language = LanguageEnum.FR;
                                break;
                            case 8:
                                language = LanguageEnum.DE;
                                break;
                        }

                        _language = (int)language;
                    }
                    else
                    {
                        if (!Enum.TryParse<LanguageEnum>(tempLang, out language))
                        {
                            language = LanguageEnum.EN;
                        }
                        _language = (int)language;
                    }
                }
                else
                {
                    language = (LanguageEnum)_language;
                }
                return language;
            }
            set
            {
                if (_language != (int)value)
                {
                    _language = (int)value;

                    // Stores the enum name, not a number, raises PropertyChanged and saves at
                    // once. If the value has not been read yet, the field is still -1, so the
                    // first set always writes.
                    Write(AirConfigKey.LanguageKey, value.ToString(), false, true, true);
                }
            }
        }

        public string LanguageString
        {
            get { return "EN,zh-hans,zh-hant,ja,ptBr,es,it,fr,de,en-US,pt-BR"; }
        }

        /// <summary>
        /// 获取过滤后的语言名称
        /// </summary>
        public string FilterLanguageName
        {
            get
            {
                // CLanguageName has already replaced "-" with "_" and lower-cased the name, so
                // here "pt_br" is rewritten to "pt-br" and "es_419" to "es". Values in the first
                // group pass through unchanged, and everything else becomes "en".
                string languageName = this.CLanguageName.ToLower();

                switch (languageName)
                {
                    case "en-us":
                    case "en":
                    case "ja":
                    case "it":
                    case "de":
                    case "fr":
                    case "ru":
                    case "pt-br":
                        break;
                    case "pt_br":
                        languageName = "pt-br";
                        break;
                    case "es-419":
                    case "es_419":
                        languageName = "es";
                        break;
                    default:
                        languageName = "en";
                        break;
                }
                return languageName;
            }
        }

		private string _lastUpdateVersion = "";

		public string LastUpdateVersion
		{
			get
			{
				// Read from the file on every get, and "" when missing. The setter compares
				// against the value the last get stored in the field. Version and
				// AllowPromptVersion below follow the same pattern.
				string lastUpdateVersion = this.Read(AirConfigKey.LastUpdateVersionKey);
				if (String.IsNullOrEmpty(lastUpdateVersion))
				{
					_lastUpdateVersion = "";
				}
				else
				{
					_lastUpdateVersion = lastUpdateVersion;
				}

				return _lastUpdateVersion;
			}

			set
			{
				if (!_lastUpdateVersion.Compare(value))
				{
					_lastUpdateVersion = value;
					this.Write(AirConfigKey.LastUpdateVersionKey, value);
				}
			}
		}

		private string _version = "";

		/// <summary>
		/// 读取Version
		/// </summary>
		/// <value>The version.</value>
		public string Version
		{
			get
			{
				string v = Read(AirConfigKey.VersionKey);
				if (string.IsNullOrEmpty(v))
				{
					_version = "0";
				}
				else
				{
					_version = v;
				}
				return _version;
			}
			set
			{
				if (!_version.Compare(value))
				{
					_version = value;
					Write(AirConfigKey.VersionKey, value);
				}
			}
		}

		private string _allowPromptVersion = "";
		public string AllowPromptVersion
		{
			get
			{
				string v = Read(AirConfigKey.VersionPromptKey);
				if (string.IsNullOrEmpty(v))
				{
					// "2.2.0" stands in when nothing is stored, so a fresh configuration has a
					// version to compare against.
					_allowPromptVersion = "2.2.0";
				}
				else
				{
					_allowPromptVersion = v;
				}

				return _allowPromptVersion;
			}
			set
			{
				if (!_allowPromptVersion.Compare(value))
				{
					_allowPromptVersion = value;
					Write(AirConfigKey.VersionPromptKey, value);
				}
			}
		}

		private bool _isAppStoreMode = false;

		/// <summary>
		/// 是否使用商店方式进行更新
		/// </summary>
		/// <value><c>true</c> if is app store mode; otherwise, <c>false</c>.</value>
		public bool IsAppStoreMode
		{
			get
			{
				return _isAppStoreMode;
			}
			set
			{
				_isAppStoreMode = value;
			}
		}

		/// <summary>
		/// 语言设置
		/// </summary>
		/// <value>The name of the c language.</value>
		public String CLanguageName
		{
			get 
			{
				// Example: a name of the form "Ab-Cd" becomes "ab_cd"; "pt_br" stays "pt_br".
				return CurrentUILanguage.Replace("-", "_").ToLower();
			}
		}

		private string _currentUILanguage = "";

		/// <summary>
		/// 共享相关配置
		/// </summary>
		/// <value>The current user interface language.</value>
		public String CurrentUILanguage
		{
			get 
			{
				// Filled from LanguageName once and then kept. A later change to Language does not
				// update it unless this property is set to empty or to the new name.
				if (_currentUILanguage.IsEmpty())
				{
					_currentUILanguage = LanguageName;
				}
				return _currentUILanguage; 
			}
			set { _currentUILanguage = value; }
		}

		public String LanguageName
		{
			get
			{
				String languageName = AirLang.LangZhCN;
				switch (this.Language)
				{
					case LanguageEnum.zh_CN:
						languageName = AirLang.LangZhCN;
						break;
					case LanguageEnum.zh_TW:
						languageName = AirLang.LangZhTW;
						break;
					case LanguageEnum.EN:
						languageName = "en";
						break;
					case LanguageEnum.JP:
						languageName = "ja";
						break;
					case LanguageEnum.RU:
						languageName = "ru";
						break;
					case LanguageEnum.PT_BR:
						languageName = "pt_br";
						break;
					case LanguageEnum.ES:
						languageName = AirLang.LangEs;
						break;
					case LanguageEnum.FR:
						languageName = "fr";
						break;
					case LanguageEnum.IT:
						languageName = "it";
						break;
					case LanguageEnum.DE:
						languageName = "de";
						break;
					default:
						languageName = "en";
						break;
				}
				return languageName;
			}
		}

		public String GetStoreConfig(String strUserID)
		{           
			// Each entry is keyed by user and by the shared instance's UI language under the store
			// section. User "u1" with language "en" uses the item "u1_en", so each language keeps
			// its own copy.
			String StrReturn = this.Read(AirConfigKey.StoreKey,
                strUserID + "_" + AirConfig.Shares.CurrentUILanguage);
			return StrReturn;
		}

		public void SetStoreConfig(String strUserID, String strStoreConfig)
		{            
			this.Write(AirConfigKey.StoreKey, strUserID + "_" + AirConfig.Shares.CurrentUILanguage, strStoreConfig);
		}

		private int _smallestCacheDays = -1;
		/// <summary>
		/// 最小缓存时间
		/// </summary>
		/// <value>The smallest cache days.</value>
		public int SmallestCacheDays
		{
			get
			{
				// Computed once per object. An absent key writes "30" to the dictionary. An
				// unparsable value leaves the field at -1, and a stored 0 or negative value is
				// kept until the check below turns any value of 0 or less into 30. Example: stored
				// "0" gives 30, and stored "45" gives 45.
				if (_smallestCacheDays == -1)
				{
					if (this.Exists(AirConfigKey.SmallestCacheDaysKey))
					{
						int temp;
						if (int.TryParse(this.Read(AirConfigKey.SmallestCacheDaysKey), out temp))
						{
							_smallestCacheDays = temp;
						}
					}

					// 不设置时默认30天
					else
					{
						Write(AirConfigKey.SmallestCacheDaysKey, "30");
					}

					// 读到值为0或异常赋值为30
					if (_smallestCacheDays <= 0)
					{
						_smallestCacheDays = 30;
					}
				}
				return _smallestCacheDays;
			}
		}


		private string _screenshotPath = null;

		/// <summary>
		/// 截图保存路径
		/// </summary>
		/// <value>The screenshot path.</value>
		public string ScreenshotPath
		{
			get
			{

				// Resolved once: the stored folder, or else a child folder of the system documents
				// folder. If the folder cannot be created, the default child folder is used
				// instead, without a second CreateFolder call.
				if (_screenshotPath.IsEmpty())
				{
					string folder = this.Read(AirConfigKey.ScreenshotPathKey);
					if (folder.IsEmpty())
					{
						folder = SeldeVia.Folder.GetChildFolder(SeldeVia.Folder.SystemDocumentFolder, "GarroVik_Screenshots");
					}
					if (!SeldeVia.Folder.CreateFolder(folder))
					{
						folder = SeldeVia.Folder.GetChildFolder(SeldeVia.Folder.SystemDocumentFolder, "GarroVik_Screenshots");
					}

					_screenshotPath = folder;
				}

				return _screenshotPath;
			}

			set
			{
				// Compares ignoring case, so a path that differs only in letter case is not
				// stored. AirCloudPath and ReceivedFilePath do the same.
				if (string.Compare(_screenshotPath, value, true) != 0)
				{
					_screenshotPath = value;
					this.Write(AirConfigKey.ScreenshotPathKey, value);
				}
			}
		}

		/// <summary>
		/// 自动拨打电话时间
		/// </summary>
		/// <value>The auto dial timer.</value>
		public int AutoDialTimer
		{
			get
			{
				string timerStr = this.Read(AirConfigKey.AutoDialTimerKey);
				int timer;

				if (timerStr.IsNotEmpty())
				{
					if (int.TryParse(timerStr, out timer))
					{
						return timer;
					}
				}

				return 5;
			}
			set
			{
				this.Write(AirConfigKey.AutoDialTimerKey, value.ToString());
			}
		}


		/// <summary>
		/// 添加修复云手机标签；
		/// </summary>
		/// <param name="acctId">Online account identifier</param>
		/// <returns>The repair air cloud.</returns>
		public int GetRepairAirCloud(string acctId)
		{
			// A per-account value in the RepairAirCloud section; missing or non-numeric text gives
			// 0.
			string timerStr = this.Read(AirConfigKey.RepairAirCloudKey, acctId);
			int timer;

			if (timerStr.IsNotEmpty())
			{
				if (int.TryParse(timerStr, out timer))
				{
					return timer;
				}
			}

			return 0;
		}

		/// <summary>
		/// Sets the repair air cloud type.
		/// </summary>
		/// <param name="acctId">Acct identifier.</param>
		/// <param name="type">Type.</param>
		public void SetRepairAirCloud(string acctId, int value)
		{
			Write(AirConfigKey.RepairAirCloudKey, acctId, Convert.ToString(value));
		}

		private string _airCloudPath = null;

		/// <summary>
		/// 云手机保存路径
		/// </summary>
		/// <value>The air cloud path.</value>
		public string AirCloudPath
		{
			get
			{

				// Unlike ScreenshotPath and ReceivedFilePath, this getter does not try to create
				// the folder.
				if (_airCloudPath.IsEmpty())
				{
					string folder = this.Read(AirConfigKey.AirCloudPathKey);
					if (folder.IsEmpty())
					{
						folder = SeldeVia.Folder.GetChildFolder(SeldeVia.Folder.SystemDocumentFolder, "AirCloud");
					}

					_airCloudPath = folder;
				}

				return _airCloudPath;
			}

			set
			{
				if (string.Compare(_airCloudPath, value, true) != 0)
				{
					_airCloudPath = value;
					this.Write(AirConfigKey.AirCloudPathKey, value);
				}
			}
		}

		private string _receivedFilePath = null;

		/// <summary>
		/// 接收文件保存路径
		/// </summary>
		/// <value>The air cloud path.</value>
		public string ReceivedFilePath
		{
			get
			{

				if (_receivedFilePath.IsEmpty())
				{
					string transferFolder = this.Read(AirConfigKey.ReceivedFilePathKey);
					if (transferFolder.IsEmpty())
					{
						transferFolder = SeldeVia.Folder.GetChildFolder(SeldeVia.Folder.DownloadFolder, "GarroVik");
					}
					// If the chosen folder cannot be created, the path falls back to the default
					// child folder of the downloads folder.
					if (!SeldeVia.Folder.CreateFolder(transferFolder))
					{
						transferFolder = SeldeVia.Folder.GetChildFolder(SeldeVia.Folder.DownloadFolder, "GarroVik");
					}

					_receivedFilePath = transferFolder;
				}

				return _receivedFilePath;
			}

			set
			{
				if (string.Compare(_receivedFilePath, value, true) != 0)
				{
					_receivedFilePath = value;
					this.Write(AirConfigKey.ReceivedFilePathKey, value);
				}
			}
		}


		/// <summary>
		/// 传输异常提示框
		/// </summary>
		private nint _transferFailedAlert = (nint)1;

		public nint TransferFailedAlert
		{
			get
			{
				return _transferFailedAlert;
			}
			set
			{
				if (_transferFailedAlert != value)
				{
					_transferFailedAlert = value;
					this.Write(AirConfigKey.TransferFailedAlertKey, value.ToString());
				}
			}
		}

		/// <summary>
		/// 是否启用用户体验改善计划
		/// </summary>
		private int _userExperience = -1;

		public int UserExperience
		{
			get
			{
				if (_userExperience == -1)
				{
					int ue;
					int.TryParse(this.Read(AirConfigKey.UseExperienceKey), out ue);
					_userExperience = ue;
				}
				return _userExperience;
			}
			set
			{
				if (_userExperience != value)
				{
					_userExperience = value;
					this.Write(AirConfigKey.UseExperienceKey, value.ToString());
				}
			}
		}

		private int _autoCloseNotify = -1;

		public int AutoCloseNotify
		{
			get
			{
				if (_autoCloseNotify == -1)
				{
					int ue;
					int.TryParse(this.Read(AirConfigKey.AutoCloseNotifyKey), out ue);
					_autoCloseNotify = ue;
				}
				return _autoCloseNotify;
			}
			set
			{
				if (_autoCloseNotify != value)
				{
					_autoCloseNotify = value;
					this.Write(AirConfigKey.AutoCloseNotifyKey, value.ToString());
				}
			}
		}

		/// <summary>
		/// 自动使用镜像
		/// 注意空是关闭
		/// </summary>
		/// <value>The type of the air mirror close.</value>
		private int _useAirMirror = -1;
		public int UseAirMirror
		{
			get
			{
				// A missing key reads as 0, which the summary above treats as off. UserExperience
				// and AutoCloseNotify also default to 0 in the same way.
				if (_useAirMirror == -1)
				{
					int ue;
					int.TryParse(this.Read(AirConfigKey.UseAirMirrorKey), out ue);
					_useAirMirror = ue;
				}
				return _useAirMirror;
			}
			set
			{
				if (_useAirMirror != value)
				{
					_useAirMirror = value;
					this.Write(AirConfigKey.UseAirMirrorKey, value.ToString());
				}
			}
		}

		/// <summary>
		/// 隐藏Dock
		/// </summary>
		/// <value><c>true</c> if hode dock; otherwise, <c>false</c>.</value>
		public bool HideDock
		{
			get
			{
				int ed;
				// Only "1" means hidden. Anything else, including a missing key, reads as false.
				if (!int.TryParse(this.Read(AirConfigKey.HideDockKey), out ed))
				{
					ed = 0;
				}
				return ed == 1;
			}

			set
			{
				this.Write(AirConfigKey.HideDockKey, value ? "1" : "0");
			}
		}


		private int _fileShowMode = -1;

		/// <summary>
		/// 文件传输界面显示方式
		/// </summary>
		public int FileShowMode
		{
			get
			{
				if (_fileShowMode == -1)
				{
					// Defaults to 1 when the stored text is empty or unparsable, and is cached
					// after the first read.
					int ue = 0;
					string str = this.Read(AirConfigKey.FileShowModeKey);
					if (str.IsEmpty())
					{
						ue = 1;
					}
					else
					{
						if (!int.TryParse(str, out ue))
						{
							ue = 1;
						}
					}
					_fileShowMode = ue;
				}
				return _fileShowMode;
			}
			set
			{
				if (_fileShowMode != value)
				{
					_fileShowMode = value;
					this.Write(AirConfigKey.FileShowModeKey, value.ToString());
				}
			}
		}

		/// <summary>
		/// 联系人筛选设置
		/// </summary>
		/// <value></value>
		private int _filterContactMode = -1;
		public int FilterContactMode
		{
			get
			{
				if (_filterContactMode == -1)
				{
					int mode;
					// Defaults to 1 when the stored text is missing or unparsable.
					if (int.TryParse(this.Read(AirConfigKey.FilterContactModeKey), out mode))
					{
						_filterContactMode = mode;
					}
					else
					{
						_filterContactMode = 1;
					}
				}
				return _filterContactMode;
			}
			set
			{
				if (_filterContactMode != value)
				{
					_filterContactMode = value;
					this.Write(AirConfigKey.FilterContactModeKey, value.ToString());
				}
			}
		}

		/// <summary>
		/// 消息不显示内容
		/// </summary>
		/// <value></value>
		private int _dontShowSMSContent = -1;
		public int DontShowSMSContent
		{
			get
			{
				if (_dontShowSMSContent == -1)
				{
					// Defaults to 0 when the stored text is missing or unparsable.
					int mode = 0;
					string dontShowSMSContentStr = this.Read(AirConfigKey.DontShowSMSContentKey);
					if (dontShowSMSContentStr.IsEmpty())
					{
						mode = 0;
					}
					else
					{
						if (!int.TryParse(dontShowSMSContentStr, out mode))
						{
							mode = 0;
						}
					}

					_dontShowSMSContent = mode;
				}
				return _dontShowSMSContent;
			}
			set
			{
				if (_dontShowSMSContent != value)
				{
					_dontShowSMSContent = value;
					this.Write(AirConfigKey.DontShowSMSContentKey, value.ToString());
				}
			}
		}

		/// <summary>
		/// 图像质量(默认中等)
		/// </summary>
		/// <value>The cm image quality.</value>
		private int _normalImageQuality = -1;
		public AirMirrorQualityEnum NormalImageQuality
		{
			get
			{
				if (_normalImageQuality == -1)
				{
					// Defaults to 3 when the stored text is missing or unparsable. The stored
					// number is cast straight to the enum.
					int mode = 3;
					string str = this.Read(AirConfigKey.NormalImageQualityKey);
					if (str.IsEmpty())
					{
						mode = 3;
					}
					else
					{
						if (!int.TryParse(str, out mode))
						{
							mode = 3;
						}
					}

					_normalImageQuality = mode;

				}

				return (AirMirrorQualityEnum)_normalImageQuality;
			}
			set
			{
				if (_normalImageQuality != (int)value)
				{
					// The change test uses the value as passed, before a D_ variant is turned into
					// its plain counterpart. What gets stored is the plain value's number: setting
					// D_SD stores the number of SD.
					switch (value)
					{
						// Stream时需要将detec_image_quality_enum转为garrovik参数
						case AirMirrorQualityEnum.D_SD:
							value = AirMirrorQualityEnum.SD;
							break;
						case AirMirrorQualityEnum.D_LD:
							value = AirMirrorQualityEnum.LD;
							break;
						case AirMirrorQualityEnum.D_HD:
							value = AirMirrorQualityEnum.HD;
							break;
					}

					_normalImageQuality = (int)value;
					this.Write(AirConfigKey.NormalImageQualityKey, _normalImageQuality.ToString());
				}
			}
		}

		private int _streamFPS = -1;
		/// <summary>
		/// 图像帧数
		/// </summary>
		public int StreamFPS
		{
			get
			{
				if (_streamFPS == -1)
				{

					// Shares the key "Mirror_fps" with the server switch of the same name, which
					// Parse assigns through this setter. Defaults to 15.
					int mode = 15;

					string str = this.Read("Mirror_fps");
					int temp;
					if (str.IsNotEmpty() && int.TryParse(str, out temp))
					{
						mode = temp;
					}

					_streamFPS = mode;

				}

				return _streamFPS;
			}
			set
			{
				if (_streamFPS != value)
				{
					if (value < 0)
					{
						value = 15;
					}
					_streamFPS = value;
					this.Write("Mirror_fps", _streamFPS.ToString());
				}
			}

		}


		/// <summary>
		/// 通话画面质量(默认中等)
		/// </summary>
		/// <value>The dynamic image quality.</value>
		private int _dynamicImageQuality = -1;
		public AirMirrorQualityEnum DynamicImageQuality
		{
			get
			{
				if (_dynamicImageQuality == -1)
				{
					int mode = 3;
					string str = this.Read(AirConfigKey.DynamicImageQualityKey);
					if (str.IsEmpty())
					{
						mode = 3;
					}
					else
					{
						if (!int.TryParse(str, out mode))
						{
							mode = 3;
						}
					}

					_dynamicImageQuality = mode;

				}

				return (AirMirrorQualityEnum)_dynamicImageQuality;
			}
			set
			{
				// Stores a fixed number for each quality, with each D_ form sharing its plain
				// form's number: HD or D_HD gives 4, SD or D_SD gives 3, and LD or D_LD gives 5.
				// The change test compares the incoming enum's number before this translation.
				if (_dynamicImageQuality != (int)value)
				{
					// Stream时需要将detec_image_quality_enum转为garrovik参数

					switch (value)
					{
						case AirMirrorQualityEnum.HD:
						case AirMirrorQualityEnum.D_HD:
							_dynamicImageQuality = 4;
							break;
						case AirMirrorQualityEnum.SD:
						case AirMirrorQualityEnum.D_SD:
							_dynamicImageQuality = 3;
							break;
						case AirMirrorQualityEnum.LD:
						case AirMirrorQualityEnum.D_LD:
							_dynamicImageQuality = 5;
							break;
					}

					this.Write(AirConfigKey.DynamicImageQualityKey, _dynamicImageQuality.ToString());
				}
			}
		}

		/// <summary>
		/// 全屏时的免打扰
		/// </summary>
		/// <value></value>
		private int _fullScreenDND = -1;
		public int FullScreenDND
		{
			get
			{
				if (_fullScreenDND == -1)
				{
					int mode;
					string str = this.Read(AirConfigKey.FullScreenDNDKey);
					// A missing key defaults to 1, which is on. Text that is present but
					// unparsable gives 0, because TryParse sets mode to 0 on failure.
					if (str.IsEmpty())
					{
						mode = 1;
					}
					else
					{
						int.TryParse(str, out mode);
					}

					_fullScreenDND = mode;
				}
				return _fullScreenDND;
			}
			set
			{
				if (_fullScreenDND != value)
				{
					_fullScreenDND = value;
					this.Write(AirConfigKey.FullScreenDNDKey, value.ToString());
				}
			}
		}

		#region UserInfo

		private string _accountID = null;
		/// <summary>
		/// These identity fields read as "" when unset. They are persisted only through the
		/// user-info JSON, not under keys of their own.
		/// </summary>
		public string AccountID { get { if (_accountID.IsEmpty()) { return ""; } return _accountID; } set { _accountID = value; } }

		private string _userAccount = null;
		/// <summary>
		/// The setter compares ignoring case, so a change in letter case alone is not kept.
		/// </summary>
		public string UserAccount { get { if (_userAccount.IsEmpty()) { return ""; } return _userAccount; } set { if (string.Compare(_userAccount, value, true) != 0) { _userAccount = value; } } }

		private string _autoLogin = null;

		/// <summary>
		/// 自动登录
		/// </summary>
		/// <value><c>true</c> if auto login; otherwise, <c>false</c>.</value>
		public bool AutoLogin
		{
			get
			{
				// The text is cached once it is non-empty, and only exactly "1" means true. The
				// setter writes "1" or "0" only when it differs from the cached text, ignoring
				// case.
				if (_autoLogin.IsEmpty())
				{
					_autoLogin = Read(AirConfigKey.AutoLoginKey);
				}
				if (string.Compare(_autoLogin, "1") == 0)
				{
					return true;
				}
				return false;
			}
			set
			{
				string autologinStr = "0";
				if (value)
				{
					autologinStr = "1";
				}
				if (string.Compare(_autoLogin, autologinStr, true) != 0)
				{
					_autoLogin = autologinStr;

					this.Write(AirConfigKey.AutoLoginKey, autologinStr);
				}
			}
		}

		private bool _isLaunchAtLogin = false;

		/// <summary>
		/// 为登录启动App
		/// </summary>
		/// <value><c>true</c> if is launch at login; otherwise, <c>false</c>.</value>
		public bool IsLaunchAtLogin
		{
			get
			{
				return _isLaunchAtLogin;
			}
			set
			{
				_isLaunchAtLogin = value;
			}
		}

		/// <summary>
		/// 是否为启动自启动
		/// </summary>
		/// <value><c>true</c> if launch at login; otherwise, <c>false</c>.</value>
		public int LaunchAtLogin
		{
			get
			{
				// -1 means no choice has been stored yet; a stored value that does not parse gives
				// 0.
				int state = -1;

				string str = this.Read(AirConfigKey.LaunchAtLoginKey);
				if (!str.IsEmpty())
				{
					int.TryParse(str, out state);
				}

				return state;
			}
			set
			{
				this.Write(AirConfigKey.LaunchAtLoginKey, value.ToString());
			}
		}

		/// <summary>
		/// 是否显示拨打电话提示
		/// </summary>
		public bool IsShowDialTip
		{
			get
			{
				// A missing key counts as true, so the tip is shown until "0" is stored. The
				// setter saves the file at once.
				string str = this.Read(AirConfigKey.ShowDialTipKey);
				if (str.IsEmpty() || string.Compare(str, "1") == 0)
				{
					return true;
				}
				return false;
			}
			set
			{
				Write(AirConfigKey.ShowDialTipKey, value ? "1" : "0", false, false, true);
			}
		}

		/// <summary>
		/// 是否第一次启动软件
		/// </summary>
		public bool IsFirstStartup
		{
			get
			{
				// Reads as true until "0" is written, which Initial does on the first start.
				string s = this.Read(AirConfigKey.FirstStartupKey);
				if (s.IsEmpty() || string.Compare(s, "1") == 0)
				{
					return true;
				}
				return false;
			}
			set
			{
				Write(AirConfigKey.FirstStartupKey, value ? "1" : "0");
			}
		}

		/// <summary>
		/// 是否第一次打开摄像头
		/// </summary>
		public bool IsFirstStartCamera
		{
			get
			{
				// The first read with no stored value returns true and writes "0" to the
				// dictionary, so later reads return false even though nothing was set explicitly.
				// Example: the first call returns true and the second returns false. The "0"
				// reaches disk at the next save.
				string s = this.Read(AirConfigKey.IsFirstStartCameraKey);
				if (s.IsEmpty() || string.Compare(s, "1") == 0)
				{
					if (s.IsEmpty())
					{
						this.Write(AirConfigKey.IsFirstStartCameraKey, "0");
					}
					return true;
				}

				return false;
			}
			set
			{
				Write(AirConfigKey.IsFirstStartCameraKey, value ? "1" : "0");
			}
		}

		/// <summary>
		/// A session-only copy of the first-start flag, taken by Initial before that flag is
		/// cleared.
		/// </summary>
		private bool _isFirstRun = false;

		/// <summary>
		/// 是否为第一次启动软件
		/// </summary>
		/// <value><c>true</c> if is first run; otherwise, <c>false</c>.</value>
		public bool IsFirstRun
		{
			get
			{
				return _isFirstRun;
			}
			set
			{
				_isFirstRun = value;
			}
		}

		private string _autoToken = null;
		public string AutoToken { get { if (_autoToken.IsEmpty()) { return ""; } return _autoToken; } set { if (string.Compare(_autoToken, value, true) != 0) { _autoToken = value; } } }

		/// <summary>
		/// 读出Cloud下载的下标Key
		/// </summary>
		/// <value>The cloud index.</value>
		public long CloudIndex
		{
			get
			{
				long r = 0;

				string str = this.Read(AirConfigKey.CloudIndexKey);
				if (!string.IsNullOrEmpty(str))
				{
					long.TryParse(str, out r);
				}
				return r;
			}
			set
			{
				this.Write(AirConfigKey.CloudIndexKey, value.ToString());
			}
		}

		public long GetCloudIndex(string userId)
		{
			long r = 0;
			// The per-user value comes first. When the user has none, the shared CloudIndex value
			// is used instead; a per-user value that is present but unparsable gives 0.
			string str = Read(AirConfigKey.NewCloudIndexKey, userId);
			if (str.IsNotEmpty())
			{
				long.TryParse(str, out r);
			}
			else
			{
				r = CloudIndex;
			}
			return r;
		}
		public void SetCloudIndex(string userId, long cloudIndex)
		{
			Write(AirConfigKey.NewCloudIndexKey, userId, cloudIndex.ToString());
		}

		/// <summary>
		/// 最近的推送id(包括Cloud,SMS的通知消息）
		/// </summary>
		/// <value>The latest push identifier.</value>
		public long LatestPushMid
		{
			get
			{
				long r = 0;

				string str = this.Read(AirConfigKey.LatestPushMidKey);
				if (!string.IsNullOrEmpty(str))
				{
					long.TryParse(str, out r);
				}
				return r;
			}
			set
			{
				this.Write(AirConfigKey.LatestPushMidKey, value.ToString());
			}
		}



		#endregion



		#region 手机端项目须知
		/// <summary>
		/// 最近更新数据时间
		/// </summary>
		private string _lastUpdateDateTime = "";
		public string LastUpdateDateTime
		{
			get { return _lastUpdateDateTime; }
			set { _lastUpdateDateTime = value; }
		}
		#endregion

		#region 联系人数据方案2
		private long _latestContactTimestamp = -1;
		private string _latestContactDeviceId = null;

		/// <summary>
		/// 最新的数据时间戳
		/// </summary>
		/// <value>The latest contact time.</value>
		public long GetLatestContactTime(string deviceId)
		{
			// Caches one device at a time. Asking for a different device, or having nothing cached
			// yet (-1), reloads from that device's entry. Missing or non-numeric text gives 0.
			if (_latestContactTimestamp == -1 || _latestContactDeviceId != deviceId)
			{
				long r = 0;
				_latestContactDeviceId = deviceId;
				string str = Shares.Read(AirConfigKey.LatestContactKey, deviceId);
				if (!str.IsEmpty())
				{
					long.TryParse(str, out r);
				}
				_latestContactTimestamp = r;
			}
			return _latestContactTimestamp;
		}

		public void SetLatestContactTime(string deviceId, string value)
		{
			// Updates the cache and the stored text together. A value that is not a number caches
			// 0 but is still stored as given.
			_latestContactDeviceId = deviceId;
			long.TryParse(value, out _latestContactTimestamp);
			Shares.Write(AirConfigKey.LatestContactKey, deviceId, value);
		}
		#endregion

		#region 我的收藏-App名称
		/// <summary>
		/// 获取应用名称
		/// </summary>
		public string GetMyFavorites(string accountId)
		{
			return Read(AirConfigKey.MyFavoritesKey, accountId);
		}

		/// <summary>
		/// 设置应用名称
		/// </summary>
		public void SetMyFavorites(string accountId, string value)
		{
			Write(AirConfigKey.MyFavoritesKey, accountId, value);
		}
		#endregion

		#region 按钮点击
		/// <summary>
		/// 按钮点击记录
		/// </summary>
		/// <returns>The click.</returns>
		/// <param name="buttonKey">Button key.</param>
		public long GetButtonClick(string buttonKey)
		{
			// Missing or non-numeric text gives 0. The guid getters below read their sections the
			// same way.
			long r = 0;
			string str = Shares.Read(AirConfigKey.MCButtonClickKey, buttonKey);
			if (!str.IsEmpty())
			{
				long.TryParse(str, out r);
			}
			return r;
		}

		public void SetButtonClick(string buttonKey, string value)
		{
			Shares.Write(AirConfigKey.MCButtonClickKey, buttonKey, value);
		}
		#endregion
		#region AirCloudViewController
		/// <summary>
		/// AirCloud的phone_setting_guid
		/// </summary>
		/// <returns>The air cloud phone setting guid.</returns>
		/// <param name="deviceId">Device identifier.</param>
		public int GetAirCloudPhoneSettingGuid(string deviceId)
		{
			int r = 0;
			string str = Shares.Read(AirConfigKey.AirCloudPhoneSettingGuidKey, deviceId);
			if (!str.IsEmpty())
			{
				int.TryParse(str, out r);
			}
			return r;
		}

		public void SetAirCloudPhoneSettingGuid(string deviceId, string value)
		{
			Shares.Write(AirConfigKey.AirCloudPhoneSettingGuidKey, deviceId, value);
		}
		#endregion


		#region 4.x文件管理
		/// <summary>
		/// 文件管理的phone_setting_guid
		/// </summary>
		/// <returns>The file manager guid.</returns>
		/// <param name="deviceId">Device identifier.</param>
		public int GetFileManager4x4Guid(string deviceId)
		{
			int r = 0;
			string str = Shares.Read(AirConfigKey.FileManager4x4GuidKey, deviceId);
			if (!str.IsEmpty())
			{
				int.TryParse(str, out r);
			}
			return r;
		}
		public void SetFileManager4x4Guid(string deviceId, string value)
		{
			Shares.Write(AirConfigKey.FileManager4x4GuidKey, deviceId, value);
		}
		#endregion
		#region 4.2长连接页码
		/// <summary>
		/// 联系人数据长连接返回每页显示数量
		/// </summary>
		/// <returns>The contact page count.</returns>
		public int GetContactPageCount()
		{
			// Returns 100 and rewrites "100" whenever the stored value is missing, non-numeric or
			// not positive. Example: stored "-5" parses, fails the positive check, and is replaced
			// by "100".
			int r = 100;
			string str = Shares.Read(AirConfigKey.ContactPageCountKey);
			if (!str.IsEmpty())
			{
				if (!int.TryParse(str, out r))
				{
					SetContactPageCount("100");
					r = 100;
				}
			}
			else
			{
				this.SetContactPageCount("100");
			}
			if (r <= 0)
			{
				SetContactPageCount("100");
				r = 100;
			}
			return r;
		}
		/// <summary>
		/// 联系人数据长连接返回每页显示数量
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetContactPageCount(string value)
		{
			Shares.Write(AirConfigKey.ContactPageCountKey, value);
		}
		#endregion


		#region 6.0新注册对接 部分
		private int _advertisingShufflingTime = 10;
		private int _advertisingRefreshTime = 86400;

		/// <summary>
		/// 广告轮播间隔时间 单位/秒 默认十秒
		/// </summary>
		/// <value>The advertising shuffling time.</value>
		public int AdvertisingShufflingTime
		{
			get
			{
				return _advertisingShufflingTime;
			}
			set
			{
				// Negative values become the default of 10 seconds; 0 is accepted.
				if (value < 0)
				{
					value = 10;
				}
				_advertisingShufflingTime = value;
			}
		}

		/// <summary>
		/// 广告刷新时间 单位/秒 默认为一天
		/// </summary>
		/// <value>The advertising refresh time.</value>
		public int AdvertisingRefreshTime
		{
			get
			{
				return _advertisingRefreshTime;
			}
			set
			{
				// 86400 seconds is one day; negative values reset to it.
				if (value < 0)
				{
					value = 86400;
				}
				_advertisingRefreshTime = value;
			}
		}


		/// <summary>
		/// 读取AirMirror AutoChannel 的 bool值
		/// </summary>
		/// <returns>The for auto channel.</returns>
		/// <param name="key">Key.</param>
		public string ReadForAutoChannel(string key)
		{
			string result = "";
			try
			{
				// Returns the text only when the stored value is an NSString. Any other type, or a
				// missing key, gives "".
				NSString value = this.GetConfigDictionaryAsNSMutableDictionary.ValueForKey(new NSString(key)) as NSString;
				if (value != null)
				{
					result = value.ToString();
					value.DisposeEx();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Setting] Read fail");
			}
			return result;
		}
		/// <summary>
		/// 设置AirMirror AutoChannel 的 bool值
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void WriteForAutoChannel(string key, bool value)
		{
			try
			{
				// Stores an NSNumber boolean directly in the dictionary, with no event and no disk
				// write.
				this.GetConfigDictionaryAsNSMutableDictionary.Add(new NSString(key), NSNumber.FromBoolean(value));
			}
			catch (Exception ex)
			{
				Log.Warning(ex, @"[Settings] Write fail");
			}
		}

		/// <summary>
		/// Feature flags filled only by Parse from the nested switch object. They start false and
		/// are not persisted.
		/// </summary>
		private bool _fileExchange;
		private bool _cameraExchange;
		private bool _dataFlowExchange;
		private bool _listenExchange;
		private bool _concurrentExchange;
		private bool _folderExchange;
		private bool _videoExchange;
		private bool _dialExchange;
		private bool _inputCallExchange;

		/// <summary>
		/// 支持文件交互
		/// </summary>
		/// <value><c>true</c> if file exchange; otherwise, <c>false</c>.</value>
		public bool File_Exchange
		{
			get
			{
				return _fileExchange;
			}
			set
			{
				_fileExchange = value;
			}
		}
		/// <summary>
		/// 支持相机交互
		/// </summary>
		/// <value><c>true</c> if camera exchange; otherwise, <c>false</c>.</value>
		public bool Camera_Exchange
		{
			get
			{
				return _cameraExchange;
			}
			set
			{
				_cameraExchange = value;
			}
		}
		/// <summary>
		/// 支持流量统计
		/// </summary>
		/// <value><c>true</c> if data flow exchange; otherwise, <c>false</c>.</value>
		public bool DataFlow_Exchange
		{
			get
			{
				return _dataFlowExchange;
			}
			set
			{
				_dataFlowExchange = value;
			}
		}
		/// <summary>
		/// 支持监听
		/// </summary>
		/// <value><c>true</c> if listen exchange; otherwise, <c>false</c>.</value>
		public bool Listen_Exchange
		{
			get
			{
				return _listenExchange;
			}
			set
			{
				_listenExchange = value;
			}
		}
		/// <summary>
		/// 支持同时访问
		/// </summary>
		/// <value><c>true</c> if concurrent exchange; otherwise, <c>false</c>.</value>
		public bool Concurrent_Exchange
		{
			get
			{
				return _concurrentExchange;
			}
			set
			{
				_concurrentExchange = value;
			}
		}
		/// <summary>
		/// 支持文件夹交互
		/// </summary>
		/// <value><c>true</c> if folder exchange; otherwise, <c>false</c>.</value>
		public bool Folder_Exchange
		{
			get
			{
				return _folderExchange;
			}
			set
			{
				_folderExchange = value;
			}
		}
		/// <summary>
		/// 支持视频交互
		/// </summary>
		/// <value><c>true</c> if video exchange; otherwise, <c>false</c>.</value>
		public bool Video_Exchange
		{
			get
			{
				return _videoExchange;
			}
			set
			{
				_videoExchange = value;
			}
		}
		/// <summary>
		/// 支持认识拨号
		/// </summary>
		/// <value><c>true</c> if dial exchange; otherwise, <c>false</c>.</value>
		public bool Dial_Exchange
		{
			get
			{
				return _dialExchange;
			}
			set
			{
				_dialExchange = value;
			}
		}
		/// <summary>
		/// 支持声音 响铃
		/// </summary>
		/// <value><c>true</c> if input call exchange; otherwise, <c>false</c>.</value>
		public bool InputCall_Exchange
		{
			get
			{
				return _inputCallExchange;
			}
			set
			{
				_inputCallExchange = value;
			}
		}

		private string _exchangeUrl = "";

		/// <summary>
		/// Set by Parse from "Adv_URL" and kept in memory only.
		/// </summary>
		public string ExchangeUrl
		{
			get
			{
				return _exchangeUrl;
			}
			set
			{
				_exchangeUrl = value;
			}
		}

		private long _serverTimeStamp;

		/// <summary>
		/// 服务器时间戳，用于统计使用
		/// </summary>
		/// <value>The server time stamp.</value>
		public long ServerTimeStamp
		{
			get
			{
				return _serverTimeStamp;
			}
			set
			{
				_serverTimeStamp = value;
			}
		}

		/// <summary>
		/// DB日志清理时间控制
		/// </summary>
		/// <value>The delete log file prefix name.</value>
		private string _deleteLogFilePrefixName = "";
		public string DeleteLogFilePrefixName
		{
			get
			{
				
				// Read from the file only while the cached text is empty, so an empty stored value
				// is read again on every get. The setter always writes, without a change check.
				if (_deleteLogFilePrefixName.IsEmpty()){
					string clearlogFilter = this.Read(AirConfigKey.DeleteLogFileNameKey);
					_deleteLogFilePrefixName = clearlogFilter;
				}
				return _deleteLogFilePrefixName; 
			
			}
			set { _deleteLogFilePrefixName = value;
				this.Write(AirConfigKey.DeleteLogFileNameKey, value); }
		}

		private int _logStorageDays = 7;

		/// <summary>
		/// 日志存储的最大时间
		/// </summary>
		/// <value><c>true</c> if set log storage; otherwise, <c>false</c>.</value>
		public int LogStorageDays
		{
			get {
				// Read on every get. A parsable stored value replaces the field; otherwise the
				// last value held is returned, which is 7 at start.
				int days = 0;
				if (int.TryParse(this.Read(AirConfigKey.LogStorageDaysKey), out days))
				{
					_logStorageDays = days;
				}
				return _logStorageDays; 
			}
			set { 
				_logStorageDays = value;
				this.Write(AirConfigKey.LogStorageDaysKey, value.ToString());
			}
		}
		#endregion

	}
}
