/*
 * Holds one signed-in account's profile, limits, tokens, devices and server-supplied store and
 * advertising lists, and fills them from the server's JSON. Convert builds a user: its constructor
 * runs UpdateUserInfo for the profile fields, then Convert reads login-only keys, writes global
 * push URLs and the server timestamp, and queues an avatar download. GetStoreConfig,
 * GetAdvertisingConfig and the avatar download run as ThreadManager jobs, replace their lists or
 * image path, and report back through callbacks or the OnUserInfoRefresh event. GetDataFlow is
 * serialized by a private lock and hands its result to ConvertDataFlow, which raises
 * OnDataFlowRefresh.
 */
using System;
using System.Collections.Generic;
using GarroVik;
using SeldeVia;
using Foundation;
using AppKit;
using System.IO;
using Serilog;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GarroVik
{
	public class AirUser
	{
		public string PersonImageFile = string.Empty;
		public string SessionToken = string.Empty;

		public string AccountId = string.Empty;
		public string Name = string.Empty;
		public string NickName = string.Empty;
		public string CompanyName = string.Empty;
		public string Account = string.Empty;
		public string Logo_Url = string.Empty;

		public string DeviceID = string.Empty;
		public string UniqueId = string.Empty;
		public long TotalDataFlow;
		public long UsedDataFlow;

		public string JToken = "";
		public string RefreshJToken = "";

		public int IsRecurring;
		public bool MailVerify;
		public bool SkipMailVerfy;

		/// <summary>
		/// Starts at -1 and is overwritten whenever a "device_limit" key arrives, in both Convert
		/// and UpdateUserInfo.
		/// </summary>
		public int MaxUserDeviceCount = -1;
		public int MaxUseAirMirrorCount = 1;
		/// <summary>
		/// Default lifetimes, replaced by "jtoken_expired" and "jrefresh_token_expired" in Convert;
		/// LastJTokenTime records the Unix second at which the current tokens were received.
		/// </summary>
		public long JTokenExpired = 7200;
		public long RefreshJTokenExpired = 604800;
		public long LastJTokenTime;

		public string AppLastModify = string.Empty;

		/// <summary>
		/// Stays null until a response carries "device_limit_type".
		/// </summary>
		public JsonArray NeedLimitDeviceType;

		private string _country = "CN";
		public string Country
		{
			get
			{
				// For these two account types the getter ignores the stored value and reports the
				// Mac's current locale country. The setter still stores what it is given, so
				// switching to another account type exposes the last stored value (or "CN").
				if (this.AccountType == AirAccountType.NotAccountLogin || this.AccountType == AirAccountType.NonRootLogin)
				{
					return NSLocale.CurrentLocale.CountryCode;
				}
				return _country;
			}
			set { _country = value; }
		}

		public int Vip;
		public AirUserStateEnum UserState;

		public string AutoToken = string.Empty;
		public AirAccountType AccountType = AirAccountType.Free;

		public bool NeedPhoneVerify
		{
			get;
			set;
		}

		public bool IsUnlock;
		public bool IsFree
		{
			get
			{
				return this.AccountType == AirAccountType.Free;
			}
		}

		public bool AllowSendFolder;

		public long FreeMaxFileSize = 20000000;
		public long UnlockMaxFileSize = 200000000;
		public long PremiumMaxFileSize = 1000000000;
		public long PremiumMaxFMFileSize = 200000000;
		public long UnlockDataFlow = 1000000000;

		/// <summary>
		/// This list, the advertising list and the device list are created lazily: their getters
		/// never return null, because a null assigned through the setter (as Dispose does) is
		/// replaced by an empty list on the next read.
		/// </summary>
		List<AirStoreConfig> _StoreConfigs;
		public List<AirStoreConfig> StoreConfigs
		{
			get
			{
				if (_StoreConfigs == null)
				{
					_StoreConfigs = new List<AirStoreConfig>();
				}
				return _StoreConfigs;
			}
			set { _StoreConfigs = value; }
		}

		/// <summary>
		/// Serializes GetDataFlow so that only one data-flow request and update runs at a time per
		/// user.
		/// </summary>
		private object mDataFlowLock = new object();

		public int LastAndroidVersion
		{
			get;
			set;
		}

		List<AirStoreConfig> _AdvertisingConfigs;
		public List<AirStoreConfig> AdvertisingConfigs
		{
			get
			{
				if (_AdvertisingConfigs == null)
				{
					_AdvertisingConfigs = new List<AirStoreConfig>();
				}
				return _AdvertisingConfigs;
			}
			set { _AdvertisingConfigs = value; }
		}


		public int LanConnTimeOut
		{
			get;
			set;
		}

		public int WanConnTimeout
		{
			get;
			set;
		}

		/// <summary>
		/// Raised with no arguments after the data-flow totals change, and after profile or avatar
		/// updates, on whichever thread did the update.
		/// </summary>
		public event Action OnDataFlowRefresh;
		public event Action OnUserInfoRefresh;

		List<AirDevice> _userDevices;
		public List<AirDevice> Devices
		{
			get
			{
				if (_userDevices == null)
				{
					_userDevices = new List<AirDevice>();
				}
				return _userDevices;
			}
			set { _userDevices = value; }
		}

		public AirUser ()
		{
			Devices = new List<AirDevice> ();
            StoreConfigs = new List<AirStoreConfig>();
            AdvertisingConfigs = new List<AirStoreConfig>();
        }

		/// <summary>
		/// The JSON constructor only applies UpdateUserInfo; the login-specific keys (tokens,
		/// devices, push URLs) are read by Convert.
		/// </summary>
		public AirUser(JsonObject dict):this()
		{
			UpdateUserInfo(dict);
		}

		/// <summary>
		/// Copies only AccountId and the device list. The list is new but holds the same AirDevice
		/// instances, so changing a device through the clone changes it here too.
		/// </summary>
		public AirUser Clone()
		{
			AirUser user = new AirUser();
			try
			{
				user.AccountId = AccountId;
				user.Devices = new List<AirDevice>(Devices);
			}
			catch(Exception ex)
			{
				Log.Warning(ex.ToString(), "AirFileNode.Clone");
			}
			return user;
		}

		public AirDevice GetDevice(string devId)
		{
			// Matching is done by AirDevice's Equals given the raw id string, so the result
			// depends on how AirDevice compares itself with a string.
			return this.Devices.Find(a=>a.Equals(devId));
		}

		public bool ExistsDevice(string devId)
		{
			return this.Devices.Exists(a=>a.Equals(devId));
		}

		public bool IsAndroidDevice(string devId)
		{
			bool bIsAnroidDevice = false;
			if (this.Devices != null && this.Devices.Count > 0)
			{
				// Returns false when the list is empty, no DeviceID matches by its Compare
				// extension, or the match is of another type.
				AirDevice device = this.Devices.Find(aa => aa.DeviceID.Compare(devId));
				if (device != null)
				{
					bIsAnroidDevice = (device.DeviceType == AirDeviceType.Android);
				}
			}
			return bIsAnroidDevice;
		}

		/// <summary>
		/// A shared NSObject used only to reach InvokeOnMainThread from background jobs.
		/// </summary>
		static NSObject _objInvoker = new NSObject();
		public static AirUser Convert(JsonObject dict)
		{
			AirUser user = null;
			try
			{
				if(dict != null)
				{
					user = new AirUser(dict);
					// auto_token is read without a ContainsKey check, unlike the keys below.
					user.AutoToken = dict.GetString("auto_token");

					if(dict.ContainsKey("app_last_modify"))
					{
						user.AppLastModify = dict.GetString("app_last_modify");
					}

					if(dict.ContainsKey("unique_id"))
					{
						user.UniqueId = dict.GetString("unique_id");
					}

					if(dict.ContainsKey("device"))
					{
						// Replaces the device list built by the constructor with devices parsed
						// for this account id.
						user.Devices = AirDevice.Convert(user.AccountId,null,dict["device"] as JsonArray);
					}

					if(dict.ContainsKey("push_pub_url"))
					{
						// These push URLs and the server timestamp are written into process-wide
						// settings, not into this user, so each conversion overwrites them for
						// every caller.
						AirSetting.UrlPostBase = dict.GetString("push_pub_url");
					}

					if(dict.ContainsKey("push_wss_sub_url"))
					{
						AirSetting.UrlPush = dict.GetString("push_wss_sub_url");
					}

					if(dict.ContainsKey("push_wss_sub_url_bak"))
					{
						AirSetting.UrlPushBack = dict.GetString("push_wss_sub_url_bak");
					}

					if(dict.ContainsKey("server_timestamp"))
					{
						AirConfig.Share.ServerTimeStamp = dict.GetLong("server_timestamp");
					}

					if(dict.ContainsKey("jtoken"))
					{
						user.JToken = dict.GetString("jtoken");
					}

					if(dict.ContainsKey("jtoken_expired"))
					{
						user.JTokenExpired = dict.GetLong("jtoken_expired");
					}

					if(dict.ContainsKey("jrefresh_token"))
					{
						user.RefreshJToken = dict.GetString("jrefresh_token");
					}

					if(dict.ContainsKey("jrefresh_token_expired"))
					{
						user.RefreshJTokenExpired = dict.GetLong("jrefresh_token_expired");
					}

					if(dict.ContainsKey("device_limit"))
					{
						user.MaxUserDeviceCount = dict.GetInt("device_limit");
					}

					user.LastJTokenTime = DateTimeHelper.CurrentUnixSeconds;
					// XOR flips the AfterGetDevices bit, so a state that already had it would lose
					// it. Cloud downloads and offline messages are fetched only when the state
					// after the flip equals All.
					user.UserState ^= AirUserStateEnum.AfterGetDevices;
					if (user.UserState == AirUserStateEnum.All)
					{
						AirSocket.Shares.GetCloudDownload ();
						AirSocket.Shares.GetOffLineMsg ();
					}

					// The avatar is fetched on a background job so Convert returns without waiting
					// for the network. The closure reads the "avatar" object from dict when the
					// job runs.
					ThreadManager.Shares.Add ("airuser.getavatar", delegate {
						user.downloadPersonImage (dict.GetObject ("avatar"));
					});
				}
			}
			catch(Exception ex)
			{
				// If the exception happens after construction, the partly filled user is still
				// returned; null comes back only for a null dict or a failure inside the
				// constructor.
				Log.Warning(ex, "AirUser.Convert");
			}
			return user;
		}
		public void RefreshUserImage(JsonObject dictAvatar)
		{
			ThreadManager.Shares.Add("airuser.getavatar",delegate {
				downloadPersonImage(dictAvatar);
			});
		}
		/// <summary>
		/// Prefers "url" over "avatar_url". The cache file name is the "last_updated" value (or the
		/// current local time) plus "_" plus the URL's file name, so a changed timestamp forces a
		/// fresh download.
		/// </summary>
		private void downloadPersonImage(JsonObject dictAvatar)
		{
			if(dictAvatar != null)
			{
				string strUrl = "";
				string strDate = "";
				if(dictAvatar.ContainsKey("url"))
				{
					strUrl = dictAvatar.GetString("url");
				}else if(dictAvatar.ContainsKey("avatar_url"))
				{
					strUrl = dictAvatar.GetString("avatar_url");
				}
				if(dictAvatar.ContainsKey("last_updated"))
				{
					strDate = dictAvatar.GetString("last_updated");
				}else{
					strDate = DateTime.Now.ToString("yyyyMMddHHmmss");
				}
				int nCount = 0;
				string strImageFile = "";
				if(strUrl.IsNotEmpty())
				{
                    string strTempFile = Folder.PersonImageCacheFolder + strDate + "_" + Path.GetFileName(strUrl);
					if(System.IO.File.Exists(strTempFile))
					{
						// The image check runs on the main thread. InvokeOnMainThread blocks until
						// the delegate finishes, so strImageFile is already set when the next
						// check reads it.
						_objInvoker.InvokeOnMainThread (delegate {
							if (strTempFile.IsValidImageFile ())
							{
								strImageFile = strTempFile;
							}
						});
					}
					if(strImageFile.IsEmpty())
					{
						// At most three download attempts. Each adds a fresh GUID query string so
						// every request URL differs, and the loop stops as soon as the file passes
						// the image check.
						do
						{
							string strImageUrl = strUrl + "?" + Guid.NewGuid().ToString("N");
							WebHelper.Share.DownloadFileForSync(strImageUrl, strTempFile);
							if (File.Exists(strTempFile))
							{
								_objInvoker.InvokeOnMainThread(delegate {
									if (strTempFile.IsValidImageFile ())
									{
										strImageFile = strTempFile;
									}
								});
							}
							if(strImageFile.IsNotEmpty())
							{
								break;
							}
							nCount++;
						}while(nCount<3);
					}
				}
				// Set even when every attempt failed, which leaves an empty path; listeners are
				// notified either way.
				PersonImageFile = strImageFile;
				OnRefreshUserInfo();
			}
		}

		public void Dispose()
		{
			try
			{
				// Each collection is cleared and nulled only if it has entries, and the lazy
				// getters give back an empty list on later reads.
				if(this.Devices != null && this.Devices.Count>0)
				{
					// Iterates over a copy so device Dispose calls cannot disturb the enumeration.
					foreach(AirDevice oDev in this.Devices.ToArray())
					{
						oDev.Dispose();
					}
					this.Devices.Clear();
					this.Devices = null;
				}
				if(this.StoreConfigs != null && this.StoreConfigs.Count>0)
				{
					this.StoreConfigs.Clear();
					this.StoreConfigs = null;
				}
				if(this.AdvertisingConfigs != null && this.AdvertisingConfigs.Count>0)
				{
					this.AdvertisingConfigs.Clear();
					this.AdvertisingConfigs = null;
				}
			}catch(Exception ex)
			{
				Log.Warning(ex, "AirUser.Dispose");
			}
		}

		/// <summary>
		/// A dict without an "id", or whose id differs (case-insensitively) from an AccountId
		/// already set, is ignored completely, so a user object stays bound to one account. Each
		/// other field changes only when its key is present, except TotalDataFlow, which is read
		/// unconditionally.
		/// </summary>
		public void UpdateUserInfo(JsonObject dict)
		{
			string strKey = "";
			if (dict.ContainsKey("id"))
			{
				strKey = dict.GetString("id");
			}
			if (strKey.IsEmpty())
				return;
			if (this.AccountId.IsNotEmpty() && string.Compare(this.AccountId, strKey, true) != 0)
				return;

			this.AccountId = strKey;
			if(dict.ContainsKey("country"))
			{
				// Expects "country" to be an object and takes its "en_key" member.
				Country = (dict["country"] as JsonObject).GetString("en_key");
			}
            if(dict.ContainsKey("mail"))
            {
				Account = dict.GetString("mail").Trim();
            }
            if(dict.ContainsKey("name"))
            {
				Name = dict.GetString("name");
            }
            if (dict.ContainsKey("nickname"))
            {
				NickName = dict.GetString("nickname");
            }
            if(dict.ContainsKey("company_name"))
            {
				CompanyName = dict.GetString("company_name");
            }
            // When the server sends no nickname, one is derived from the mail account through
            // AirHelper.GetNickName.
            if(NickName.IsEmpty() && !Account.IsEmpty())
            {
                NickName = AirHelper.GetNickName(Account);
            }
            TotalDataFlow = dict.GetLong("data_flow_total");
			if(dict.ContainsKey("max_concurrent_device_num"))
			{
				MaxUseAirMirrorCount = dict.GetInt("max_concurrent_device_num");
			}
			if(dict.ContainsKey("mail_verify"))
            {
				// True only for the integer 1; AllowSendFolder below is true only for the string
				// "1".
				MailVerify = dict.GetInt ("mail_verify") == 1;
            }
			if(dict.ContainsKey("skip_mail_verify"))
            {
				SkipMailVerfy = dict.GetBool("skip_mail_verify");
            }
            if (dict.ContainsKey("is_recurring"))
            {
                IsRecurring = dict.GetInt("is_recurring");
            }
			if(dict.ContainsKey("lan_trans_folder"))
            {
				AllowSendFolder = dict.GetString("lan_trans_folder") == "1";
            }
            if(dict.ContainsKey("device_id"))
            {
				DeviceID = dict.GetString("device_id");
            }
            if (dict.ContainsKey("session"))
            {
				SessionToken = dict.GetString("session");
            }

			if (dict.ContainsKey("config"))
			{
                JsonObject jsonConfig = dict.GetObject("config");
                if (jsonConfig != null)
                {
                    if (jsonConfig.ContainsKey("unlock_max_file_size"))
                    {
                        // 这里的单位是GB，需要进行转换
                        UnlockMaxFileSize = jsonConfig.GetLong("unlock_max_file_size").ToLinuxByte();
                    }

                    if (jsonConfig.ContainsKey("vip_max_file_size"))
                    {
                        // 这里的单位是GB，需要进行转换
                        PremiumMaxFileSize = jsonConfig.GetLong("vip_max_file_size").ToLinuxByte();
                    }

                    if (jsonConfig.ContainsKey("default_max_file_size"))
                    {
                        // 这里的单位是GB，需要进行转换
                        FreeMaxFileSize = jsonConfig.GetLong("default_max_file_size").ToLinuxByte();
                    }

                    if (jsonConfig.ContainsKey("share_add_data_flow"))
                    {
                        // 这里的单位是GB，需要进行转换
                        UnlockDataFlow = jsonConfig.GetLong("share_add_data_flow").ToLinuxByte();
                    }
                }
            }

			if(dict.ContainsKey("device_limit"))
			{
				MaxUserDeviceCount = dict.GetInt("device_limit");
			}
			if(dict.ContainsKey("device_limit_type"))
			{
				NeedLimitDeviceType = dict.GetArray ("device_limit_type");
			}
			if(dict.ContainsKey("account_type"))
			{
				// The integer is cast straight to the enum, with no check that it names a defined
				// member.
				AccountType = (AirAccountType)dict.GetInt ("account_type");
			}
			if(dict.ContainsKey("need_phone_verify"))
			{
				NeedPhoneVerify = dict.GetBool("need_phone_verify");
			}
			if(dict.ContainsKey("vip"))
			{
				Vip = dict.GetInt("vip");
			}
			if(dict.ContainsKey("local_timeout"))
			{
				LanConnTimeOut = dict.GetInt("local_timeout");
			}
			if(dict.ContainsKey("remote_timeout"))
			{
				WanConnTimeout = dict.GetInt("remote_timeout");
			}
			if(dict.ContainsKey("last_phone_version"))
			{
				LastAndroidVersion = dict.GetInt("last_phone_version");
			}
			// Logs the app version, the reported phone version and the macOS version at every
			// profile update.
			Log.Information("AirUser->current_soft_version:{0}, last_phone_version:{1}, macOS:{2}",
                                SeldeVia.Common.GetSoftVersion(), LastAndroidVersion, SeldeVia.Common.GetMacOSVersion());
			// After any accepted update, listeners of this user are told first, then the shared
			// socket gets a UserInfoRefresh callback.
			OnRefreshUserInfo();
			AirSocket.Shares.OnCallBack(AirMsgType.UserInfoRefresh);
		}

        public void OnRefreshUserInfo()
		{
			if (OnUserInfoRefresh != null)
			{
				OnUserInfoRefresh();
			}
		}
		public void GetAdvertisingConfig (Action action)
		{
			ThreadManager.Shares.Add ("GetAdvertisingConfig", delegate {
				// 1 for Premium accounts, 0 for every other type.
				int nUserType = this.AccountType == AirAccountType.Premium ? 1 : 0; 
				string strLanguage = AirConfig.Share.CLanguageName ;
				// The UrlGetpublicity template takes account id, country, device type, language
				// and user type as {0} to {4}, in that order.
				string strUrl = string.Format (AirSetting.UrlGetpublicity, AccountId, Country, AirHelper.Device_Type, strLanguage, nUserType);
				ExecuteResult oResult = WebHelper.Share.GetString (strUrl);
				string responseResult = oResult.ToString();
				if(oResult.NoError)
				{
					JsonObject oJson = JsonParser.ParseString(responseResult);
					if (oJson != null && oJson.GetInt ("code") == 1)
					{
						convertAdvertisingConfig (oJson);
					}
				}
				// The callback runs whether or not the request or parsing succeeded, so callers
				// must not assume the list was refreshed.
				if (action != null)
				{
					action ();
				}
			});
		}
		/// <summary>
		/// Does nothing if "data" is missing, leaving the old list; otherwise the list is rebuilt
		/// from scratch.
		/// </summary>
		private void convertAdvertisingConfig(JsonObject configs)
		{
			JsonArray arrResults = configs.GetArray ("data");
			if (arrResults == null)
				return;
			if (this.AdvertisingConfigs != null)
			{
				this.AdvertisingConfigs.Clear();
			}else
			{
				this.AdvertisingConfigs = new List<AirStoreConfig>();
			}
			int nPos = 0;
			foreach(IJsonType jItem in arrResults)
			{
				AirStoreConfig oConfig = new AirStoreConfig ();
				JsonObject strItem = jItem as JsonObject;
                // URL
                if (strItem.ContainsKey ("url"))
				{
					oConfig.URL = strItem ["url"].ToString ();
				}
                // 位置
                if (strItem.ContainsKey ("orders"))
				{
					oConfig.Position = nPos ;
				}
				// 默认图
				if (strItem.ContainsKey ("pic_path"))
				{
					string pic_path = strItem.GetString ("pic_path");
					string extension = Path.GetExtension(pic_path);
					// Position must be set before this line because it names the cached file.
					// Example: index 2 with "orders" and pic_path ending "banner.jpg" gives
					// "Adv_2.jpg"; no extension gives "Adv_2.png".
					string fileName = string.Format ("Adv_{0}{1}", oConfig.Position, extension.IsEmpty() ? ".png" : extension);
					oConfig.DefaultIconUrl = pic_path;
					oConfig.DefaultIconLocalPath = Path.Combine (SeldeVia.Folder.CacheResourceFolder, fileName);
					// The icon download is synchronous, so the loop waits for each image.
					downloadStoreIcon (new string[]{ pic_path, oConfig.DefaultIconLocalPath });
				}
				this.AdvertisingConfigs.Add (oConfig);
				nPos++;
			}
			// Orders by ascending Position. List.Sort is not stable, so items with equal Position
			// may change places.
			this.AdvertisingConfigs.Sort(delegate(AirStoreConfig x , AirStoreConfig y ){
				if(x.Position<y.Position)
				{
					return -1;
				}
				else if(x.Position==y.Position)
				{
					return 0;
				}
				return 1;
			});
		}

		public void GetStoreConfig (Action action)
		{
			ThreadManager.Shares.Add ("GetStoreConfig", delegate {
				// nUnlock and nUserType are sent as 1 or 0, with store channel, country and
				// language, through the UrlGetWebSiteUrl template.
				int nUnlock = this.IsUnlock ? 1 : 0;
				int nUserType = this.AccountType == AirAccountType.Premium ? 1 : 0;
				string strLanguage = AirConfig.Share.CLanguageName;
				string strChannel = SeldeVia.Common.GetStoreChannel();
				string strUrl = string.Format (AirSetting.UrlGetWebSiteUrl, Country, strLanguage, nUserType, nUnlock, strChannel);
				ExecuteResult oResult = WebHelper.Share.GetString (strUrl);
				string responseResult = oResult.ToString();
				// On a transport error the old list is kept and the callback is not run; the
				// callback runs only after a successful conversion.
				if(!oResult.NoError)
				{
					Log.Information("AirUser->GetStoreConfig -> Code={0},Message={1}", oResult.ErrorCode.Value, oResult.Message);
					return;
				}
				// A reply the server marks as failed, or one lacking "data", empties the store
				// list before returning, without running the callback.
				if(!JSonHelper.IsStatSuccess(responseResult, "GetStoreConfig"))
				{
					this.StoreConfigs.Clear();
					Log.Information("AirUser->GetStoreConfig Fail");
					return;
				}
				JsonObject oJson = JsonParser.ParseString(responseResult);
				if(!oJson.ContainsKey("data"))
				{
					this.StoreConfigs.Clear();
					Log.Information("AirUser-> GetStoreConfig.data is null");
					return;
				}
				convertStoreConfig (oJson);
				if (action != null)
				{
					action ();
				}
			});
		}
		private void convertStoreConfig(JsonObject configs)
		{
			JsonArray arrResults = configs.GetArray ("data");
			if (arrResults == null)
				return;
			// The store list is cleared here, so a second successful call replaces the
			// entries already present.
			this.StoreConfigs.Clear();
			foreach(IJsonType jItem in arrResults)
			{
				AirStoreConfig oConfig = new AirStoreConfig ();
				JsonObject strItem = jItem as JsonObject;
				if (strItem.ContainsKey ("url"))
				{
					oConfig.URL = strItem ["url"].ToString ();
				}
				if (strItem.ContainsKey ("open_type"))
				{
					oConfig.OpenType = strItem.GetInt ("open_type");
				}
				// Position is read before the icon block because the cached icon file names are
				// built from it, for example "Store_Chk_3.png" and "Store_Def_3.png" for position
				// 3.
				if (strItem.ContainsKey ("position"))
				{
					oConfig.Position = strItem.GetInt ("position");
				}
				if (strItem.ContainsKey ("icon_url"))
				{
					JsonObject dictIcon = strItem.GetObject ("icon_url");
					if (dictIcon.ContainsKey ("mac_checked"))
					{
						string strCheckUrl = dictIcon.GetString ("mac_checked");
						string fileName = string.Format ("Store_Chk_{0}.png", oConfig.Position);
						oConfig.CheckIconUrl = strCheckUrl;
						oConfig.CheckIconLocalPath = Path.Combine (SeldeVia.Folder.CacheResourceFolder, fileName);
						downloadStoreIcon (new string[]{ strCheckUrl, oConfig.CheckIconLocalPath });
					}
					if (dictIcon.ContainsKey ("mac_default"))
					{
						string strDefaultUrl = dictIcon.GetString ("mac_default");
						string fileName = string.Format ("Store_Def_{0}.png", oConfig.Position);
						oConfig.DefaultIconUrl = strDefaultUrl;
						oConfig.DefaultIconLocalPath = Path.Combine (SeldeVia.Folder.CacheResourceFolder, fileName);
						downloadStoreIcon (new string[]{ strDefaultUrl, oConfig.DefaultIconLocalPath });
					}
				}
				if (strItem.ContainsKey ("url_param"))
				{
					oConfig.UrlParam = strItem.GetString ("url_param");
				}
				if (strItem.ContainsKey ("create_time"))
				{
					oConfig.CreateTime = strItem.GetString ("create_time");
				}
				string strLanguage = AirConfig.Share.CLanguageName;
				string strUrl = oConfig.URL;
				// The stored URL is a format template whose {0} becomes the language name. Then
				// url_param is appended with "&" if a "?" is already present, else with "?".
				// Example: "path/{0}/buy", language "en", param "a=1" gives "path/en/buy?a=1".
				strUrl = string.Format (strUrl, strLanguage);
				if (!string.IsNullOrEmpty (oConfig.UrlParam))
				{
					if (strUrl.IndexOf ("?") >= 0)
					{
						strUrl = strUrl + "&" + oConfig.UrlParam;
					}else
					{
						strUrl = strUrl + "?" + oConfig.UrlParam;
					}
				}
				oConfig.URL = strUrl;
				this.StoreConfigs.Add (oConfig);
			}
			// Same ascending, unstable Position ordering as the advertising list.
			this.StoreConfigs.Sort(delegate(AirStoreConfig x , AirStoreConfig y ){
				if(x.Position<y.Position)
				{
					return -1;
				}
				else if(x.Position==y.Position)
				{
					return 0;
				}
				return 1;
			});
		}

		/// <summary>
		/// Takes a two-element string array, URL then local path, and downloads synchronously on
		/// the calling thread.
		/// </summary>
		private void downloadStoreIcon(object param)
		{
			string[] arrParams = param as string[];
			WebHelper.Share.DownloadFileForSync(arrParams[0], arrParams[1]);
		}

		private string getUriFileName(string strIconUrl)
		{
			// URL-decodes the address, takes its file name, drops any query and removes spaces;
			// "a%20b.png?x=1" becomes "ab.png".
			return Path.GetFileName(WebHelper.Share.UrlDecode(strIconUrl)).Split('?')[0].Replace(" ", "");
		}

		/// <summary>
		/// Returns false only when the reply is empty, has no code 1, or has no "data" object. A
		/// caught exception is logged and the method still returns true.
		/// </summary>
		public bool GetDataFlow(object sender)
		{
			JsonObject dictData = null;
			lock (mDataFlowLock)
			{
				try
				{
					string strParam = "";
					string strResult = "";
					JObject jParam = new JObject();
					jParam.Add("account_id", AccountId);
					// The request body is the compact JSON {"account_id": ...}, encrypted with
					// AirCommon.Get_New_Key before being placed in the URL; the reply is decrypted
					// with SeldeVia.Common.Get_New_Key.
					strParam = jParam.ToString(Formatting.None);
					strParam = AirHelper.GetEncryptString(strParam, AirCommon.Get_New_Key);
					strResult = WebHelper.Share.GetString(string.Format(AirSetting.UrlGetDataflow, strParam)).ToString();
					if (!string.IsNullOrEmpty(strResult))
					{
						strResult = AirHelper.GetDecryptString(strResult, SeldeVia.Common.Get_New_Key);
						JsonObject oJson = JsonParser.ParseString(strResult);
						if (oJson != null && oJson.ContainsKey("code") && (long)(oJson["code"] as JsonNumber).Value == 1)
						{
							dictData = oJson["data"] as JsonObject;
						}
					}
					if (dictData == null)
					{
						return false;
					}
					ConvertDataFlow(dictData);
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AirUser.GetDataFlow");
				}
			}
			return true;
		}

		/// <summary>
		/// Updates only the totals whose keys are present, then always raises OnDataFlowRefresh,
		/// even if neither key was there.
		/// </summary>
		public void ConvertDataFlow(JsonObject dictResult)
		{
			if (dictResult.ContainsKey("total"))
			{
				TotalDataFlow = dictResult.GetLong("total");
			}
			if (dictResult.ContainsKey("used"))
			{
				UsedDataFlow = dictResult.GetLong("used");
			}
			if (OnDataFlowRefresh != null)
			{
				OnDataFlowRefresh();
			}
		}
	}
}
