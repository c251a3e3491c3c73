/*
 * Builds and refreshes an account model from parsed JSON server replies. Convert creates an
 * AirUser, fills its profile through UpdateUserInfo, applies a saved store configuration, queues a
 * background country lookup and downloads the avatar. The lookup in GetCountry calls
 * GetStoreConfig, which fetches navigation entries, saves the raw reply under the user's ID and
 * passes it to ConvertStoreConfig, which fills StoreConfigs keyed by position. GetDataFlow fetches
 * traffic figures under a lock and applies them through ConvertDataFlow. AirStoreConfig holds one
 * navigation entry, and AirPushConfig holds push connection settings read from a reply body.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using GarroVik;

using quameVik.CoreFoundation;
using Foundation;
using Newtonsoft.Json.Linq;

namespace quameVik.Android
{
	/// <summary>
	/// Mutable account state shared by the profile, store-configuration and data-flow paths; once
	/// ID is set, UpdateUserInfo ignores replies for any other ID.
	/// </summary>
	public class AirUser
	{
		public string PersonImageFile = string.Empty;

		public string SessionToken = string.Empty;
		public string ID = string.Empty;
		public string Name = string.Empty;
		public string NikeName = string.Empty;
		public string Account = string.Empty;
		public long TotalDataFlow;
		public long UsedDataFlow;
		public long DataFlowRefreshDays;
		public long TotalDay;
		public int IsRecurring;
		public bool ReadNew;
		public bool MailVerify;
		public int isPreminu;
		public bool HasDevice;

		/// <summary>
		/// Replaced as a whole by Convert when the reply has a device key; otherwise it stays
		/// empty.
		/// </summary>
		public Dictionary<string,AirDevice> Devices = new Dictionary<string, AirDevice> ();

		private Action OnDataFlowRefresh;
		/// <summary>
		/// Raised synchronously at the end of each UpdateUserInfo call that passes the ID checks,
		/// on whatever thread made that call.
		/// </summary>
		public event Action OnUserInfoRefresh;
		public string AppLastModify = string.Empty;
		/// <summary>
		/// Stays CN until GetCountry receives a non-empty en_key; it fills the first placeholder of
		/// the store configuration URL.
		/// </summary>
		public string Country = "CN";
		public bool IsUnlock;
		public string AutoToken = string.Empty;
		// 账户类型
		public AirAccountType AccountType = AirAccountType.Free;		

		// 未解锁的最大文件大小
		public long FreeMaxFileSize = 3 * 10 * 1024 * 1024;
		// 解锁了活动的最大文件大小
		public long UnlockMaxFileSize = 200 * 1024 * 1024;
		// 高级会员最大文件大小
		public long PremiumMaxFileSize = 1 * 1024 * 1024 * 1024;
		// 解锁了活动可增加的流量
		public long UnlockDataFlow = (long)1024*1024*1024;
		// 是否可发送整个文件夹
		public bool CanSendFolder = false;

		/// <summary>
		/// Keyed by each entry's position, so a later entry with the same position replaces an
		/// earlier one; GetStoreConfig clears it when a reply fails.
		/// </summary>
		public Dictionary<int,AirStoreConfig> StoreConfigs = new Dictionary<int, AirStoreConfig>(); 
		/// <summary>
		/// Makes GetDataFlow calls run one at a time, so two requests never update the figures at
		/// once.
		/// </summary>
		private Object mDataFlowLock = new Object();

		public AirUser ()
		{
		}

		/// <summary>
		/// Returns null for null input. An exception after the model exists is logged, and the
		/// partly filled model is still returned. Several steps write shared settings (token, push
		/// URLs, server timestamp) as side effects.
		/// </summary>
		public static AirUser Convert(JsonObject dict)
		{
			AirUser model = null;
			try
			{
				if (dict != null)
				{
					model = new AirUser();
					// 更新用户信息
					model.UpdateUserInfo(dict);

					// Must follow UpdateUserInfo, because ID is empty before it; the saved
					// configuration makes navigation available before the background lookup
					// refreshes it.
					string strConfig = GarroVik.AirConfig.GetInstance().GetStoreConfig(model.ID);
					model.ConvertStoreConfig (strConfig);

					// GetCountry runs later through the collector with null data, so Country and
					// StoreConfigs may still hold their defaults when Convert returns.
					AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(model.GetCountry), null);

					// 记住token
					if (dict.ContainsKey("auto_token"))
					{
						// Also copied into the shared configuration, so it outlives this object.
						model.AutoToken = ((IJsonType) dict["auto_token"]).ToString();
						GarroVik.AirConfig.GetInstance().AutoToken = model.AutoToken;
					}
					// 应用最近更新时间
					if (dict.ContainsKey("app_last_modify"))
					{
						model.AppLastModify = ((IJsonType)dict["app_last_modify"]).ToString();
					}
					if (dict.ContainsKey("device"))
					{
						// Passes the ID set by UpdateUserInfo, so this step depends on that
						// earlier call.
						model.Devices = AirDevice.Convert(model.ID, null, dict["device"] as JsonArray);
					}
					if (dict.ContainsKey("avatar"))
					{
						// An avatar value of any other type gives null here and leaves
						// PersonImageFile empty.
						Dictionary<string, IJsonType> dictAvatar = dict["avatar"] as Dictionary<string, IJsonType>;
						if (dictAvatar != null)
						{

							string strIconUrl = string.Empty;
							string strLastUpdateTime = string.Empty;
							if (dictAvatar.ContainsKey ("url")) {
								strIconUrl = ((IJsonType)dictAvatar ["url"]).ToString ();
							}

							if (dictAvatar.ContainsKey ("last_updated")) {
								strLastUpdateTime = ((IJsonType)dictAvatar ["last_updated"]).ToString ();
							} else {
								// Without a server time, the current local time to the second
								// becomes the file name prefix, so the cache lookup in
								// downloadPersonImage usually misses and a new download follows.
								strLastUpdateTime = DateTime.Now.ToString ("yyyyMMddHHmmss");
							}
							int intTryCount = 0;
							int intMacTryCount = 3;

							string strImageFile = downloadPersonImage (model, strIconUrl, strLastUpdateTime);

							// The body runs four times (counter 0 to 3), unless a valid image sets
							// the counter to the limit so the next increment ends the loop. Each
							// check runs through InvokeOnMainThread on the static invoker, and a
							// failed check downloads again to the same path. An empty path only
							// advances the counter.
							while (intTryCount <= intMacTryCount) {
								if (!string.IsNullOrEmpty (strImageFile)) {
									_objInvoker.InvokeOnMainThread (delegate {
										if (strImageFile.IsValidImageFile ()) {
											intTryCount = intMacTryCount;
										} else {
											strImageFile = downloadPersonImage (model, strIconUrl, strLastUpdateTime);
										}
									});
								}
								intTryCount++;
							}

							model.PersonImageFile = strImageFile;
						}
					}

					// 推送连接信息
					if (dict.ContainsKey ("push_pub_url")) {
						// These are static settings, so each converted login reply overwrites them
						// for the whole application.
						AirSetting.UrlPostBase = ((IJsonType)dict ["push_pub_url"]).ToString ();
					}
					if (dict.ContainsKey ("push_tcp_sub_url")) {
						AirSetting.UrlPush = ((IJsonType)dict ["push_tcp_sub_url"]).ToString ();
					}
					// 最近时间戳
					if (dict.ContainsKey ("server_timestamp")) {
						// A value that is not a number makes the cast throw; the outer catch logs
						// it and the model keeps what was filled so far.
						AirSetting.ServerTimeStamp = (long)(dict ["server_timestamp"] as JsonNumber).Value;
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException (ex.ToString (), "AirUser.Convert");
			}
			return model;
		}

		/// <summary>
		/// Applies only the keys present and leaves other fields unchanged, so it serves both the
		/// first fill and later partial refreshes. It returns early, without raising the refresh
		/// event, when the reply has no id or when an ID is already set and differs, compared
		/// ignoring case.
		/// </summary>
		public void UpdateUserInfo(JsonObject dict)
		{
			string strTargetID = string.Empty;
			if (dict.ContainsKey("id"))
			{
				strTargetID = ((IJsonType)dict["id"]).ToString();
			}

			if (strTargetID.IsEmpty()) {
				return;
			}

			// ID不为空 且 不等于当前ID, 不允许更新
			if (!ID.IsEmpty () && !string.Compare (ID, strTargetID, true).Equals (0)) {
				return;
			}

			ID = strTargetID;

			// 账户
			if (dict.ContainsKey("mail"))
			{
				Account = ((IJsonType)dict["mail"]).ToString().Trim();
			}

			// 名称
			if (dict.ContainsKey("name"))
			{
				Name = ((IJsonType)dict["name"]).ToString();
			}

			// 昵称
			if (dict.ContainsKey("nickname"))
			{
				NikeName = ((IJsonType)dict["nickname"]).ToString();
			}

			// 流量总数
			TotalDataFlow = JsonGetValue.GetJsonLong(dict, "data_flow_total");

			// 新邮件
			if (dict.ContainsKey("read_new"))
			{
				// Flags arrive as text and are true only for the exact string 1; any other text,
				// such as true, gives false.
				ReadNew = ((IJsonType)dict["read_new"]).ToString() == "1";
			}

			// 是否绑定邮箱
			if (dict.ContainsKey("mail_verify"))
			{
				MailVerify = ((IJsonType)dict["mail_verify"]).ToString() == "1";
			}

			if (dict.ContainsKey("isPremium"))
			{
				// Convert.ToInt32 throws on non-numeric text. Nothing here catches it, so the
				// caller gets the exception (Convert logs it).
				isPreminu = System.Convert.ToInt32 (((IJsonType)dict["isPremium"]).ToString ());
			}

			if (dict.ContainsKey("has_device"))
			{
				HasDevice = ((IJsonType)dict["has_device"]).ToString() == "1";
			}

			if (dict.ContainsKey("is_recurring"))
			{
				IsRecurring = JsonGetValue.GetJsonInt(dict, "is_recurring");
			}

			// 可发送整个文件夹
			if (dict.ContainsKey("lan_trans_folder"))
			{
				CanSendFolder = ((IJsonType)dict["lan_trans_folder"]).ToString() == "1";
			}

			// 空间文件大小限制
			if (dict.ContainsKey("config"))
			{
				// A config value that is not an object is skipped; each limit replaces its field
				// default only when its key is present.
				JsonObject dictConfig = dict["config"] as JsonObject;
				if (dictConfig != null)
				{
					if (dictConfig.ContainsKey("unlock_max_file_size"))
					{
						UnlockMaxFileSize = (long)(dictConfig["unlock_max_file_size"] as JsonNumber).Value;
					}
					if (dictConfig.ContainsKey("vip_max_file_size"))
					{
						PremiumMaxFileSize = (long)(dictConfig["vip_max_file_size"] as JsonNumber).Value;
					}
					if (dictConfig.ContainsKey("default_max_file_size"))
					{
						FreeMaxFileSize = (long)(dictConfig["default_max_file_size"] as JsonNumber).Value;
					}
					if (dictConfig.ContainsKey("share_add_data_flow"))
					{
						UnlockDataFlow = (long)(dictConfig["share_add_data_flow"] as JsonNumber).Value;
					}
				}
			}

			// 是否会员
			if (dict.ContainsKey("account_type"))
			{
				// A non-number value, such as the string 2, leaves this at 0, so AccountType
				// becomes the member with value 0. A number such as 2 maps to that value;
				// Enum.Parse accepts a numeric string even when no member is defined for it.
				string strValue = "0";

				if (dict["account_type"].JsonTypeCode == JsonTypeCode.Number)
				{
					strValue = ((long)(dict["account_type"] as JsonNumber).Value).ToString();
				}

				AccountType = (AirAccountType) System.Enum.Parse(typeof(AirAccountType), strValue, true);
			}

			// 更新完后触发用户信息刷新
			if (OnUserInfoRefresh != null) {
				OnUserInfoRefresh ();
			}

		}

		/// <summary>
		/// Shared by all instances; Convert uses it to run the avatar check on the main thread.
		/// </summary>
		private static NSObject _objInvoker = new NSObject();
		/// <summary>
		/// 下载头像图片
		/// </summary>
		private static string downloadPersonImage (AirUser model, string iconUrl, string lastUpdateTime)
		{
			// Returns the cache path when the file exists after the attempt, or empty when the URL
			// is empty or the download left no file. The name is prefix, underscore, then the
			// URL's last segment, e.g. prefix T and .../a.png give T_a.png.
			string strImagePath = string.Empty;
			if (!string.IsNullOrEmpty (iconUrl)) {
				// 后缀加时间戳可以避免远程文件修改后更新不到本地
				string strFilePath = Folder.CachePersonImageFolder + lastUpdateTime + "_" + Path.GetFileName (iconUrl);
				if (!File.Exists (strFilePath)) {
					// Appends a random 32-hex-digit query to each request so caches along the way
					// are bypassed; the saved file name is unaffected.
					string strIconUrl = iconUrl + "?" + Guid.NewGuid ().ToString ("N");
					Http.GetInstance().DownloadFileForSync (strIconUrl, strFilePath);
				}
				if (File.Exists (strFilePath)) {
					strImagePath = strFilePath;
				}
			}
			return strImagePath;
		}

		/// <summary>
		/// Collector task: sends the account ID as compact JSON, encrypted and upper-cased into the
		/// URL, then decrypts the reply and reads data.en_key. Only a non-empty key updates
		/// Country, calls GetStoreConfig and returns true; an empty reply or a missing data or key
		/// returns false.
		/// </summary>
		private bool GetCountry(object objData)
		{
			bool isSuccess = false;
			JObject postObject = new JObject();
			postObject.Add("account_id", ID);
			string postString = postObject.ToString(Newtonsoft.Json.Formatting.None);
			string strPostBase64 = AirHelper.GetEncryptString(postString);
			string strUrl = string.Format(AirSetting.UrlGetCountry, strPostBase64.ToUpper());
			// 判断是否服务器返回是否成功
			string strRet = WebHelper.GetString(strUrl, 30);
			if (string.IsNullOrEmpty(strRet))
			{
				return isSuccess;
			}

			string result = AirHelper.GetDescryptString(strRet);

			
			var parser = JsonParser.ParseString(result);
			if (parser != null && parser.ContainsKey("data"))
			{
				var dictData = parser["data"] as JsonObject;
				if (!dictData.ContainsKey("en_key"))
				{
					return isSuccess;
				}

				// 区域
				string strCountry = ((IJsonType)dictData["en_key"]).ToString();
				if (!string.IsNullOrEmpty(strCountry))
				{
					Country = strCountry;
					GetStoreConfig();
					isSuccess = true;
				}
			}

			return isSuccess;
		}


		/// <summary>
		/// Fills the URL placeholders in order with country, language, VIP flag, premium flag and
		/// channel; an isPreminu of 0 or more sends VIP 1. A failed status or missing data clears
		/// StoreConfigs. On success the raw reply is saved under ID and parsed by
		/// ConvertStoreConfig, which adds to existing entries without clearing them.
		/// </summary>
		public void GetStoreConfig()
		{
			// 是否付费用户
			int isPremium = IsUnlock ? 1 : 0;
			// 是否高级会员
			int isVip = isPreminu > -1 ? 1 : 0;
			string strLanguage = GarroVik.AirConfig.GetInstance().CLanguageName;
			string strChannel = Common.GetStoreChannel();
			string strUrl = string.Format (AirSetting.UrlGetWebSiteUrl, Country, strLanguage, isVip, isPremium, strChannel);
			// 判断是否服务器返回是否成功
			string strRet = WebHelper.GetString(strUrl, 30);
			if(!AirHelper.IsStatSuccess(strRet, "GetStoreConfig"))
			{
				StoreConfigs.Clear();
				Common.LogException("---- GetStoreConfig Fail ----");
				return;
			}

			var parser = quameVik.CoreFoundation.JsonParser.ParseString(strRet);
			if(!parser.ContainsKey("data"))
			{
				StoreConfigs.Clear();
				Common.LogException("---- GetStoreConfig.data is null ----");
				return;
			}

			// 存入数据库
			GarroVik.AirConfig.GetInstance().SetStoreConfig(ID, strRet);
			// 转换导航菜单数据
			ConvertStoreConfig(strRet);
		}

		/// <summary>
		/// Reads the same reply format GetStoreConfig saves, so saved and fresh replies take one
		/// path. Icons download on thread-pool threads while this method goes on, so the icon paths
		/// may name files that do not exist yet.
		/// </summary>
		private void ConvertStoreConfig(string strRet)
		{
			if(!AirHelper.IsStatSuccess(strRet, "ConvertStoreConfig"))
			{
				return;
			}

			var parser = JsonParser.ParseString(strRet);
			if(!parser.ContainsKey("data"))
			{
				return;
			}

			var data = parser["data"] as JsonArray;

			AirStoreConfig nav;
			foreach(var item in data)
			{
				nav = new AirStoreConfig();
				var dict = item as JsonObject;
				// url
				if(dict.ContainsKey("url"))
				{
					nav.URL = ((IJsonType)dict["url"]).ToString();
				}
				// open_type
				if(dict.ContainsKey("open_type"))
				{
					nav.OpenType = (int)(dict["open_type"] as JsonNumber).Value;
				}
				// position
				if(dict.ContainsKey("position"))
				{
					nav.Position = (int)(dict["position"] as JsonNumber).Value;
				}

				if (dict.ContainsKey ("icon_url")) {
					var iconDict = dict ["icon_url"] as JsonObject;
					// pc_checked
					if (iconDict.ContainsKey ("pc_checked")) {
						string iconurl = ((IJsonType)iconDict ["pc_checked"]).ToString ();
						string fileName = GetUriFileName (iconurl);
						nav.PCCheckIconUrl = iconurl;
						// Icons are stored by their decoded file name alone, so two URLs ending in
						// the same name share one cache file.
						nav.PCCheckIconPath = Path.Combine(Folder.CacheResourceFolder, fileName);
						System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DownloadStoreIcon), new string[]{iconurl, nav.PCCheckIconPath});
					}

					//pc_defalt
					if (iconDict.ContainsKey ("pc_default")) {
						string iconurl = ((IJsonType)iconDict ["pc_default"]).ToString ();
						string fileName = GetUriFileName (iconurl);
						nav.PCDefaultIconUrl = iconurl;
						nav.PCDefaultIconPath = Path.Combine(Folder.CacheResourceFolder, fileName);
						System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DownloadStoreIcon), new string[]{iconurl, nav.PCDefaultIconPath});
					}

					// mac_checked
					if (iconDict.ContainsKey ("mac_checked")) {
						string iconurl = ((IJsonType)iconDict ["mac_checked"]).ToString ();
						string fileName = GetUriFileName (iconurl);
						nav.MacCheckIconUrl = iconurl;
						nav.MacCheckIconUrlPath = Path.Combine(Folder.CacheResourceFolder, fileName);
						System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DownloadStoreIcon), new string[]{iconurl, nav.MacCheckIconUrlPath});
					}

					//mac_defalt
					if (iconDict.ContainsKey ("mac_default")) {
						string iconurl = ((IJsonType)iconDict ["mac_default"]).ToString ();
						string fileName = GetUriFileName (iconurl);
						nav.MacDefaultIconUrl = iconurl;
						nav.MacDefaultIconUrlPath = Path.Combine(Folder.CacheResourceFolder, fileName);
						System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(DownloadStoreIcon), new string[]{iconurl, nav.MacDefaultIconUrlPath});
					}

				}

				if(dict.ContainsKey("url_param"))
				{
					nav.UrlParam = ((IJsonType)dict["url_param"]).ToString();
				}
				// create_time
				if(dict.ContainsKey("create_time"))
				{
					nav.CreateTime = ((IJsonType)dict["create_time"]).ToString();
				}

				// 替换语言URL
				string strLanguage = GarroVik.AirConfig.GetInstance().CLanguageName;
				string strUrl = nav.URL;
				// The stored URL is a format string whose {0} takes the language name, e.g.
				// .../{0}/home with en gives .../en/home; an unmatched brace makes string.Format
				// throw.
				strUrl = string.Format(strUrl, strLanguage);
				// 追加参数
				if(!string.IsNullOrEmpty(nav.UrlParam))
				{
					// Joins with & when a query already exists, else with ?; e.g. a?x=1 plus y=2
					// gives a?x=1&y=2, and a plus y=2 gives a?y=2.
					if(strUrl.IndexOf("?") >= 0)
					{
						strUrl = strUrl + "&" + nav.UrlParam;
					}
					else
					{
						strUrl = strUrl + "?" + nav.UrlParam;
					}		
				}
				nav.URL = strUrl;

				// An entry without a position key uses 0, so such entries overwrite each other.
				StoreConfigs[nav.Position] = nav;
			}

		}

		/// <summary>
		/// Thread-pool callback; expects a two-element array of URL then destination path, as
		/// queued by ConvertStoreConfig.
		/// </summary>
		private void DownloadStoreIcon(object param) {
			string[] strings = param as string[];
			quameVik.CoreFoundation.Http.GetInstance ().DownloadFileForSync (strings [0], strings [1]);
		}

		/// <summary>
		/// Decodes first, takes the last path segment, then drops any query; e.g.
		/// .../i/a%20b.png?v=2 gives a b.png.
		/// </summary>
		private string GetUriFileName(string strIconUrl){
			var fileName = System.Web.HttpUtility.UrlDecode(strIconUrl);
			fileName = Path.GetFileName (fileName);
			var array = fileName.Split (new[]{'?'});
			return array [0];
		}

		/// <summary>
		/// Returns false only when the request yields no usable data (empty reply, no code, or a
		/// code other than 1). Once data is found it is applied; an exception inside the lock is
		/// logged and the method returns true.
		/// </summary>
		public bool GetDataFlow(Object sender)
		{
			JsonObject dictData = null;

			lock (mDataFlowLock) {
				try {
					string strNewData = string.Empty;
					string strURL = string.Empty;

					// 请求参数
					JObject postObject = new JObject ();
					postObject.Add ("account_id", ID);
					strNewData = postObject.ToString (Newtonsoft.Json.Formatting.None);
					strNewData = AirHelper.GetEncryptString (strNewData);
					// Holds the reply body, not a URL.
					strURL = WebHelper.GetString (string.Format (AirSetting.UrlGetDataflow, strNewData), 30);

					if (!string.IsNullOrEmpty (strURL)) {
						var parser = JsonParser.ParseString (strURL);
						if (parser != null && parser.ContainsKey ("code")) {
							long code = (long)(parser ["code"] as JsonNumber).Value;
							if (code == 1) {
								dictData = parser ["data"] as JsonObject;
							}
						}
					}

					// 获取数据失败
					if (dictData == null) {
						return false;
					}

					ConvertDataFlow (dictData);
				} catch (Exception ex) {
					Common.LogException (ex.ToString (), "AirUser.GetDataFlow");
				}
			}
			return true;
		}

		/// <summary>
		/// Applies only the keys present, so a reply without used keeps the previous UsedDataFlow;
		/// total overwrites the value taken from data_flow_total in the profile.
		/// </summary>
		public void ConvertDataFlow(JsonObject dictResult)
		{
			if (dictResult.ContainsKey("left_day"))
			{
				DataFlowRefreshDays = JsonGetValue.GetJsonLong(dictResult, "left_day");
			}

			if (dictResult.ContainsKey("total"))
			{
				TotalDataFlow = JsonGetValue.GetJsonLong(dictResult, "total");
			}

			if (dictResult.ContainsKey("used"))
			{
				UsedDataFlow = JsonGetValue.GetJsonLong(dictResult, "used");
			}

			if (dictResult.ContainsKey("total_day"))
			{
				TotalDay = JsonGetValue.GetJsonLong(dictResult, "total_day");
			}

			if (OnDataFlowRefresh != null)
			{
				OnDataFlowRefresh();
			}
		}
	}

	// 首页导航设置（对应网站成功支持多国语言的配置）
	public class AirStoreConfig
	{
		public string URL = string.Empty;
		public int OpenType = 1;			// 1: 系统浏览器打开；0: 应用内置浏览器打开
		public int Position;				// 排序
		public string PCDefaultIconUrl = String.Empty;
		public string PCCheckIconUrl = String.Empty;
		public string MacDefaultIconUrl = String.Empty;
		public string MacCheckIconUrl = String.Empty;
		public string UrlParam = string.Empty;						// URL追加参数
		public string CreateTime = string.Empty;					// 创建时间
		public string PCCheckIconPath = string.Empty;
		public string PCDefaultIconPath = string.Empty;
		public string MacCheckIconUrlPath = string.Empty;
		public string MacDefaultIconUrlPath = string.Empty;

		public AirStoreConfig(){}
	}

	// 推送设置
	public class AirPushConfig
	{
		public int ActiveUser = 10000;		// 活跃用户阈值
		public int ConnectingTimeout = 30;	// 连接超时
		public int CnnInterval = 10;		// 连接间隔
		public int CnnMax = 100;			// 连接最大次数
		public int PingInterval = 300;		// 心跳间隔
		public int PingFailTry = 5;			// 心跳失败重试
		public int PingFailTryInterval = 30;// 心跳重试间隔
		public int PingTimeout = 10;		// 心跳超时
		public int PingDeviceMax = 10;		// 设备ping最大值
		public int PingDeviceInterval = 60;	// 设备ping间隔
		public int PingDeviceOfflineExpire = 7200;// 设备持续时间

		public AirPushConfig(){}


		/// <summary>
		/// Returns null for null input or a missing body; otherwise it starts from the field
		/// defaults and overwrites each key present. A failed TryParse sets the field to 0, not its
		/// default, e.g. heartbeat_interval abc or 30.5 gives PingInterval 0.
		/// </summary>
		public static AirPushConfig Convert(JsonObject dict)
		{
			if (dict == null)
			{
				return null;
			}

			AirPushConfig config = null;
			if (dict.ContainsKey("body"))
			{
				// A body that is not an object makes the first ContainsKey throw, and nothing here
				// catches it.
				var body = dict["body"] as JsonObject;

				config = new AirPushConfig();
				if (body.ContainsKey("active_users_threshold"))
				{
					int.TryParse(((IJsonType)body["active_users_threshold"]).ToString(), out config.ActiveUser);
				}

				if (body.ContainsKey("connecting_timeout"))
				{
					int.TryParse(((IJsonType)body["connecting_timeout"]).ToString(), out config.ConnectingTimeout);
				}

				if (body.ContainsKey("reconnect_interval"))
				{
					int.TryParse(((IJsonType)body["reconnect_interval"]).ToString(), out config.CnnInterval);
				}
				if (body.ContainsKey("reconnect_max_num"))
				{
					int.TryParse(((IJsonType)body["reconnect_max_num"]).ToString(), out config.CnnMax);
				}
				if (body.ContainsKey("heartbeat_interval"))
				{
					int.TryParse(((IJsonType)body["heartbeat_interval"]).ToString(), out config.PingInterval);
				}
				if (body.ContainsKey("heartbeat_retry_num"))
				{
					int.TryParse(((IJsonType)body["heartbeat_retry_num"]).ToString(), out config.PingFailTry);
				}
				if (body.ContainsKey("heartbeat_retry_interval"))
				{
					int.TryParse(((IJsonType)body["heartbeat_retry_interval"]).ToString(), out config.PingFailTryInterval);
				}
				if (body.ContainsKey("heartbeat_timeout"))
				{
					int.TryParse(((IJsonType)body["heartbeat_timeout"]).ToString(), out config.PingTimeout);
				}
				if (body.ContainsKey("ping_device_max_number"))
				{
					int.TryParse(((IJsonType)body["ping_device_max_number"]).ToString(), out config.PingDeviceMax);
				}
				if (body.ContainsKey("ping_device_interval"))
				{
					int.TryParse(((IJsonType)body["ping_device_interval"]).ToString(), out config.PingDeviceInterval);
				}
				if (body.ContainsKey("ping_device_expire"))
				{
					int.TryParse(((IJsonType)body["ping_device_expire"]).ToString(), out config.PingDeviceOfflineExpire);
				}
			}
			return config;
		}
	}
}
