using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using AppKit;
using Foundation;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
	public partial class AirHelper
	{
        #region OpenUrl
        public static void OpenUrl(string url, bool appendBasicInfo = true, bool checkDomain = true)
		{
			try
			{
				if (url.IsEmpty()) return;

				if (url.IndexOf('{') >= 0 || url.IndexOf('}') >= 0)
				{
					Log.Information(SystemResource.GetString(SystemResource.Key.IOSUI_Open_Web_fail), url);
					return;
				}

				var realUrl = checkDomain ? url.CheckDomain() : url;
				if (appendBasicInfo)
					realUrl = WebHelper.Share.AppendBasicInfoToUrl(realUrl); // for statistics but don't do it everywhere.

				var uri = new NSUrl(realUrl);
				if (uri != null)
					NSWorkspace.SharedWorkspace.OpenUrl (uri);
			}
			catch (Exception err)
			{
				Log.Warning(err, SystemResource.GetString(SystemResource.Key.Mac_update_to_latest));
			}
		}

        //用户如果因为插拔兼容U盘之类的，把execute改为r，而文件本身是可执行，会无法执行的，所以需要chmod增加执行权限
        public static void ChmodFolder(String fname)
        {
            try
            {
                Process.Start("/bin/chmod", string.Format("-R +x \"{0}\"", fname));
            }
            catch (Exception err)
            {
                Log.Warning(err, SystemResource.GetString(SystemResource.Key.Mac_update_to_latest));
            }
        }

        //用户如果因为插拔兼容U盘之类的，把execute改为r，而文件本身是可执行，会无法执行的，所以需要chmod增加执行权限
        public static void ChmodFile(string fname)
        {
            try
            {
                Process.Start("/bin/chmod", string.Format("-R +x \"{0}\"", fname));
            }
            catch (Exception err)
            {
                Log.Warning(err, SystemResource.GetString(SystemResource.Key.Mac_update_to_latest));
            }
        }

        public static string GarroVikIconFileName
		{
			get { return "garrovik_icon.png"; }
		}

		public static string DraggingPasteboardKey
		{
			get { return "garroVikDesk"; }
		}

		public static string CustomPushIdentifier
		{
			get { return "GarroVikPCPush"; }
		}

		public static string GarroVikSku
		{
            get { return "default"; }
		}

		public static string GarroVikIconFile
		{
			get
			{
				return ResourcesHelper.GetImageFile("garrovik_icon_SD", true);
			}
		}

        #endregion

        #region Params

        public static string AddFriendKey
		{
			get { return "user"; }
		}

		//移动端标识符
		public static string Device_Type
		{
			get { return AirHelper.MOBILE_DEVICE_TYPE; }
		}

		public static string LibvncServerPath
		{
			get { return "/sdcard/Android/data/com.sand.garrovik/files/libvncServer.so"; }
		}

        public static string LibvncServerShortPath
        {
            get { return "/sdcard/Android/data/com.sand.garrovik/files/libvncServer.sha"; }
        }

        public static string LibStreamingServerPath
        {
            get { return "/sdcard/Android/data/com.sand.garrovik/files/libstreaming-server.so"; }
        }

        public static string LibStreamServerShortPath
        {
            get { return "/sdcard/Android/data/com.sand.garrovik/files/libstreaming-server.sha"; }
        }
        #endregion

        #region Constant
        public static int Expire
		{
			get { return 604800; }
		}

        public static int FriendExpire
        {
            get { return 604800; }
        }

        #endregion

		#region Encrypt , Decrypt

		// 加密登录请求参数
		public static string EncryptCheckLoginString(string str, AirDevice dev)
		{
			var newDeviceID = String.Format ("{0}{1}", dev.DeviceID.Substring (0, 4), dev.LogicKey.Substring (0, 4));

			var keys = Encoding.UTF8.GetBytes(newDeviceID);

			return GetEncryptString (str, keys);
		}

		//e2ee加密url
		public static string GetEncryptE2eeForUri(AirDevice dev, string strRealUrl, bool containIPAddress = true)
		{
			if (dev.EnableE2ee)
			{
				// 将参数加密到Q中，防止中间人截取参数
				var builder = new UriBuilder(strRealUrl);
				var query = String.Format ("{0}{1}", builder.Query.TrimStart ('?'), builder.Fragment);
				builder.Query = String.Format ("src={0}&type={1}", GetE2eeEncryptString(dev, query), Device_Type);
				builder.Fragment = String.Empty;
				strRealUrl = containIPAddress ? builder.ToString() : String.Format ("{0}{1}", builder.Path, builder.Query);
			}

			return strRealUrl;
		}

		//通用数据加密
		public static string GetE2eeEncryptString(AirDevice dev, string value)
		{
			var str = value;
			if (dev.EnableE2ee)
			{
				var aes = new AESHelper(dev.ASKey, Common.AES_KEY);
				var hxVal = aes.Encrypto(value);
				str = WebHelper.Share.UrlEncode(hxVal);
			}

			return str;
		}

		// 加密String
		public static string GetEncryptString(string value, byte[] keys = null)
		{
			var strHex = "";
			if (keys == null)
			{
				keys = Encoding.UTF8.GetBytes(Common.GET_USER_INFO_KEY);
			}

			if (value.IsNotEmpty())
			{
				var data = Common.EncryptDES(Encoding.UTF8.GetBytes(value), keys, keys, CipherMode.ECB, PaddingMode.PKCS7);
				if (data != null)
				{
					strHex = Common.ToHexString(data);
				}
			}

			return strHex;
		}

		public static byte[] GetEncryptArrayForParamQ(string json, byte[] keys = null)
		{
			var str = GetEncryptString(json, keys);

			// To NameValueCollection
			var collection = new NameValueCollection ();
			collection.Add (SeldeVia.Common.REQUEST_REQ_KEY, str);
            return collection.ToByteArray();
		}

		// Decrypt
		public static string GetDecryptString(string value, byte[] keys = null)
		{
			// Because we don't know whether an old version used iOS to encrypt the result or not, just ignore the flag.
			bool dummy;
			return AirHelper.GetDecryptString(value, out dummy, keys);
		}

		// Decrypt
		public static string GetDecryptString(string str, out bool blnDecryptResult, byte[] keys = null)
		{
			var strValue = str;
			blnDecryptResult = false;

			if (keys == null)
			{
				keys = Encoding.Default.GetBytes(Common.GET_USER_INFO_KEY);
			}
			
			if (!str.IsEmpty())
			{
				try
				{
					var result = Common.DecryptDES(Common.FromHexString(str), keys, keys, CipherMode.ECB, PaddingMode.PKCS7);

					if (result == null)
					{
						// Try to use the old version
						result = Common.DecryptDES(Common.FromHexString(str),
							 AirCommon.Get_New_Key, AirCommon.Get_New_Key, CipherMode.ECB, PaddingMode.PKCS7);
					}

					if (result != null)
					{
						strValue = Encoding.UTF8.GetString(result);
						blnDecryptResult = true;
					}
				}
				catch (Exception)
				{
					Log.Warning("Decrypt user info {0} == >failure", str);
				}
			}

			return strValue;
		}

		// 加密String
		public static string GetEncryptString(string str, AirDevice dev)
		{
			var strHex = str;
			if (!str.IsEmpty() && !dev.EnKey.IsEmpty())
			{
				try
				{
					byte[] keys = null;
					// 当设备版本 > 3.2.0，并且原始上报的key大于8位的情况下，使用新的加密算法，低于这样的版本或情况，都采用原有的机制
					if (dev.AppVersion.ToInt32() >= 30200 && dev.EnKey.Length >= 16)
					{
						var t = dev.Token7bb;
						if (t.IsEmpty()) return strHex;
						
						keys = Common.FromHexString(Common.XorDk(t, dev.EnKey));
					}
					else // 原有的处理方式, 使用原有的keyi
					{
						keys = Encoding.Default.GetBytes(dev.EnKey);
					}

                    strHex = Common.ToHexString(Common.EncryptDES (Encoding.UTF8.GetBytes (str), keys, keys, CipherMode.ECB, PaddingMode.PKCS7));
				}
                catch (System.Exception)
                {
                    Log.Warning("Encrypt user info == >failure");
                }
			}

			return strHex;
		}

		// 解密String
		public static string GetDecryptString(string str, AirDevice dev)
		{
			var strValue = str;
			if (!str.IsEmpty() && !dev.EnKey.IsEmpty())
			{
				try
				{
					byte[] keys = null;
					// 当设备版本 > 3.2.0，并且原始上报的key大于8位的情况下，使用新的加密算法，低于这样的版本或情况，都采用原有的机制
					if (dev.AppVersion.ToInt32() >= 30200 && dev.EnKey.Length >= 16)
					{
						var t = dev.Token7bb;
						if (t.IsEmpty()) return strValue;
						
						keys = Common.FromHexString(Common.XorDk(t, dev.EnKey));
					}
					else // 原有的处理方式, 使用原有的key
					{
						keys = Encoding.Default.GetBytes(dev.EnKey);
					}
						
					var result = Common.DecryptDES(Common.FromHexString(str), keys, keys, CipherMode.ECB, PaddingMode.PKCS7);
					if (result != null)
					{
						strValue = Encoding.UTF8.GetString(result);
					}
				}
                catch (System.Exception)
                {
                    Log.Warning("Decrypt user info {0} == >failure", str);
                }

			}

			return strValue;
		}
		
		public static bool CanShowNotificationServiceGuide(AirDevice dev)
		{
			var mb = Convert.ToInt32 (AirSetting.EnableNotificationAndroidSDKVersion);

			if (Convert.ToInt32 (dev.SDKApiLevel) > mb)
				return true;

			return false;
		}
	
		// 截取email的@前部分作为缩写名
		public static string GetNickName(string strMail)
		{
			var newMailName = string.Empty;
			if (!strMail.IsEmpty())
			{
				var iIndex = strMail.LastIndexOf('@');
				if (iIndex != -1)
				{
					newMailName = strMail.Substring(0, iIndex);
				}
			}

			return newMailName;
		}
		#endregion

		#region Verify, Register
		// 发送Email验证
		public static ExecuteResult SendEmailVerify(string acct)
		{
			var resultValue = ExecuteResult.Empty;
            resultValue.Code = -1;
			try
			{
                JsonObject jsonResult = null;

				var paramObject = new JObject();
                paramObject.Add(JsonProperty.Account, acct);
                paramObject.Add(JsonProperty.OperateType, 2);
                paramObject.Add(JsonProperty.Type, Device_Type);

                byte[] paramData = GetEncryptArrayForParamQ(paramObject.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

				var url = AirSetting.UrlSendEmailVerify;
				var result = WebHelper.Share.PostDataNoChecked(url, paramData, 20).ToString();
                if (result.Contains(JsonProperty.start))
                {
                    jsonResult = JsonParser.ParseString(result);
                }

                if (jsonResult != null)
                {
                    resultValue.Value = jsonResult;
                    resultValue.Code = 1;
                    resultValue.Message = "";
                }
			}
			catch (System.Exception e)
			{
				resultValue.Message = e.ToString();
			}

			return resultValue;
		}


		// 发送EmailVerify
		public static ExecuteResult ValidRegister(string acct, string validCode)
		{
			var resultValue = ExecuteResult.Empty;
			resultValue.Code = -1;
            try
            {
                JsonObject jsonResult = null;

                var paramObject = new JObject();
                paramObject.Add(JsonProperty.Account, acct);
                paramObject.Add(JsonProperty.Varification, validCode);
                paramObject.Add(JsonProperty.Operation, ApiValue.OperateType.User_Register);
                paramObject.Add(JsonProperty.OperateType, 2);
                paramObject.Add(JsonProperty.Type, Device_Type);

                byte[] paramData = GetEncryptArrayForParamQ(paramObject.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

                var url = AirSetting.UrlEmailVerify;
                var result = WebHelper.Share.PostDataNoChecked(url, paramData, 20).ToString();
                if (result.Contains(JsonProperty.start))
                {
                    jsonResult = JsonParser.ParseString(result);
                }

                if (jsonResult != null)
                {
                    resultValue.Value = jsonResult;
                    resultValue.Code = 1;
                    resultValue.Message = "";
                }
            }
            catch (System.Exception e)
            {
                resultValue.Message = e.ToString();
            }

			return resultValue;
		}

		public static ExecuteResult Register(string acct, string pwd, string nick, string captcha, string phpsessid, bool isThirdPairty)
		{
            var resultValue = ExecuteResult.Empty;
            resultValue.Code = -1;
            try
            {
                ExecuteResult postDataResult = ExecuteResult.Empty;

                JsonObject jsonResult = null;

                var paramObject = new JObject();
                paramObject.Add(JsonProperty.Account, acct);
                paramObject.Add(JsonProperty.Pwd, pwd);
                paramObject.Add(JsonProperty.Nick, nick);
                paramObject.Add(JsonProperty.Language, AirConfig.Shares.CLanguageName);
                paramObject.Add(JsonProperty.RefreshCode, captcha);
                paramObject.Add(JsonProperty.Operation, ApiValue.OperateType.User_Register);
                paramObject.Add(JsonProperty.PhyTokenKey, phpsessid);
                paramObject.Add(JsonProperty.Channel, SeldeVia.Common.GetChannelID());
                paramObject.Add(JsonProperty.Type, Device_Type);

                byte[] paramData = GetEncryptArrayForParamQ(paramObject.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
                
                var url = string.Empty;
                if (isThirdPairty == true)
                {
                    url = AirSetting.UrlThirdPartyRegUser;
                } 
                else
                {
                    url = AirSetting.UrlGetRegUser;
                }

                postDataResult = WebHelper.Share.PostDataNoChecked(url, paramData, 20);
                const int retryConnectCount = 0;
                var result = postDataResult.ToString();
                if (result.Contains(JsonProperty.start))
                {
                    jsonResult = JsonParser.ParseString(result);
                }

                for (int trySendCount = 0; jsonResult == null && trySendCount < 1 + retryConnectCount; trySendCount++)
                {
                    SeldeVia.Utility.WaitSeconds(1);
                    postDataResult = WebHelper.Share.PostDataNoChecked(url, paramData, 20);
                    if (postDataResult.Code == 1)
                    {
                        result = postDataResult.ToString();
                        if (result.Contains(JsonProperty.start))
                        {
                            jsonResult = JsonParser.ParseString(result);
                        }
                    }
                    else
                    {
                        resultValue = postDataResult;
                        break;
                    }
                }

                if (jsonResult != null)
                {
                    resultValue.Value = jsonResult;
                    resultValue.Code = 1;
                    resultValue.Message = "";
                }
            }
            catch (System.Exception e)
            {
                resultValue.Message = e.ToString();
            }

			return resultValue;
		}
		#endregion 
	
		#region Login
		// 登陆
		public static ExecuteResult Login(string acct, string pwd)
		{
			var resultValue = ExecuteResult.Empty;
			resultValue.Code = -1;
			try
			{
				var postDataResult = ExecuteResult.Empty;
				var result = "";
                JsonObject jsonResult = null;
                var postContent = new NameValueCollection();
				
				var strReq = GetLoginReq(acct, pwd);
				postContent.Add(SeldeVia.Common.REQUEST_REQ_KEY, strReq);
				// 用于版本缓存
				postContent.Add(Common.REQUEST_SOFT_VERSION_KEY, SeldeVia.Common.GetSoftVersion());
				// The public key, md5
				postContent.Add(Common.REQUEST_PUBLIC_KEY_KEY, AirEncryption.Shares.PublicKey);
				postContent.Add(Common.REQUEST_PUBLIC_KEY_MD5_KEY, AirEncryption.Shares.PublicKeyMd5);

                byte[] data = postContent.ToByteArray();
				postDataResult = WebHelper.Share.PostDataNoChecked(AirSetting.UrlLogin, data, 20);
				if (postDataResult.NoError)
				{
					result = postDataResult.ToString ();
					if (result.Contains ("{"))
					{
						jsonResult = JsonParser.ParseString(result);
					}
				}
				//可能网络繁忙
				const int retryConnectCount = 0;
				for (int trySendCount = 0; jsonResult == null && trySendCount < 1 + retryConnectCount; trySendCount++)
				{
					SeldeVia.Utility.WaitSeconds(1);
					postDataResult = WebHelper.Share.PostDataNoChecked(AirSetting.UrlLogin, data, 20);
					if (postDataResult.NoError)
					{
						result = postDataResult.ToString ();
						if (result.Contains ("{"))
						{
							jsonResult = JsonParser.ParseString(result);
						}

						if (jsonResult != null)
							break;
					}
				}

				resultValue = postDataResult;
                resultValue.Value = jsonResult;
			}
			catch (System.Exception e)
			{
                resultValue.ErrorCode = -1;
				resultValue.Message = e.ToString();
				Log.Warning(e.ToString(), SystemResource.GetString(SystemResource.Key.Mac_Send_request));
			}
			return resultValue;
		}

		public static string GetLoginReq(string acct, string pwd)
		{
			var str = SeldeVia.Common.ToHexString(Common.EncryptDES(
				System.Text.Encoding.UTF8.GetBytes(SeldeVia.Common.GetMacAddress()), AirCommon.RgbKey, AirCommon.RgbKey));

            var obj = new JObject();
            obj.Add(JsonProperty.Account, acct);
            obj.Add(JsonProperty.Pwd, pwd);
            obj.Add(JsonProperty.MacAddress, str);
            obj.Add(JsonProperty.Sku, GarroVikSku);
            obj.Add(JsonProperty.Type, Device_Type);
            obj.Add(JsonProperty.Expire, Expire.ToString());
            obj.Add(JsonProperty.DeviceID, AirConfig.Shares.Unique_Device_ID + "|" + SeldeVia.Common.GetMacAddress());
            obj.Add(JsonProperty.OsType, AirApp.OS_TYPE);
            obj.Add(JsonProperty.SystemLanguage, AirConfig.Shares.CLanguageName);
            obj.Add(JsonProperty.WebPort, AirFileServer.FILE_SERVER_PORT);
            obj.Add(JsonProperty.Sn, SeldeVia.Common.GetMacAddress());
            obj.Add(JsonProperty.Channel, SeldeVia.Common.GetChannelID());
            obj.Add(JsonProperty.Ip, SeldeVia.Common.GetIPAddress());
            obj.Add(JsonProperty.OsVersion, SeldeVia.Common.GetMacOSVersion());
            obj.Add(JsonProperty.AdmName, SeldeVia.Common.GetComputerName());
            obj.Add(JsonProperty.PChannel, SeldeVia.Common.GetChannelID());
            obj.Add(JsonProperty.PSoftVersion, SeldeVia.Common.GetSoftVersion());

            return GetEncryptString(obj.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);
		}
		#endregion

		#region Auto  Login
		//自动登陆
		public static ExecuteResult AutoLogin(string acct, string strAutoToken, bool isThirdLogin)
		{
			var resultValue = ExecuteResult.Empty;
			resultValue.Code = -1;

            Log.Information("Login start:{0}", DateTimeHelper.CurrentUnixMilliseconds);
			try
			{
				var postDataResult = ExecuteResult.Empty;
				var postParam = new NameValueCollection();

                var obj = new JObject();
                obj.Add(JsonProperty.Token, strAutoToken);
                obj.Add(JsonProperty.OsType, AirApp.OS_TYPE);
                obj.Add(JsonProperty.Type, Device_Type);
                obj.Add(JsonProperty.DeviceID, AirConfig.Shares.Unique_Device_ID + "|" + SeldeVia.Common.GetMacAddress());
                obj.Add(JsonProperty.SystemLanguage, AirConfig.Shares.CLanguageName);
                obj.Add(JsonProperty.WebPort, AirFileServer.FILE_SERVER_PORT);
                obj.Add(JsonProperty.Sn, SeldeVia.Common.GetMacAddress());
                obj.Add(JsonProperty.Channel, SeldeVia.Common.GetChannelID());
                obj.Add(JsonProperty.Ip, SeldeVia.Common.GetIPAddress());
                obj.Add(JsonProperty.OsVersion, SeldeVia.Common.GetMacOSVersion());
                obj.Add(JsonProperty.AdmName, SeldeVia.Common.GetComputerName());
                obj.Add(JsonProperty.PChannel, SeldeVia.Common.GetChannelID());
                obj.Add(JsonProperty.PSoftVersion, SeldeVia.Common.GetSoftVersion());
                obj.Add(JsonProperty.MacAddress, SeldeVia.Common.GetMacAddress());
                obj.Add(JsonProperty.Sku, GarroVikSku);
                obj.Add(JsonProperty.Account, acct);
                obj.Add(JsonProperty.IsThirdLogin, isThirdLogin ? 1 : 0);


                var result = "";
                JsonObject jsonResult = null;

				var str = obj.ToString(Newtonsoft.Json.Formatting.None);
				str = GetEncryptString(str, AirCommon.Get_New_Key);
				

				postParam.Add(SeldeVia.Common.REQUEST_REQ_KEY, str);
				// 用于版本缓存
				postParam.Add(Common.REQUEST_SOFT_VERSION_KEY, SeldeVia.Common.GetSoftVersion());
				// The public key, md5
				postParam.Add(Common.REQUEST_PUBLIC_KEY_KEY, AirEncryption.Shares.PublicKey);
				postParam.Add(Common.REQUEST_PUBLIC_KEY_MD5_KEY, AirEncryption.Shares.PublicKeyMd5);

                byte[] data = postParam.ToByteArray();
				var url = AirSetting.UrlAutoLogin;
				postDataResult = WebHelper.Share.PostDataNoChecked(url, data, 20);
				if (postDataResult.NoError)
				{
					result = postDataResult.ToString ();
					if (result.Contains (JsonProperty.start))
					{
						jsonResult = postDataResult.JsonObject ?? JsonParser.ParseString(result); // try use json object first.
					}
				}
				//可能网络繁忙
				const int retryConnectCount = 3 - 1;
				for (int trySendCount = 0; (!postDataResult.IsOk ||
					 jsonResult == null) && trySendCount < 1 + retryConnectCount; trySendCount++)
				{
					SeldeVia.Utility.WaitSeconds(0.1);
					postDataResult = WebHelper.Share.PostDataNoChecked(url, data, 20);
					if (postDataResult.NoError)
					{
						result = postDataResult.ToString();
						if (result.Contains (JsonProperty.start))
						{
							jsonResult = postDataResult.JsonObject ?? JsonParser.ParseString(result); // try use json object first.
						}

						if (postDataResult.IsOk)
							break;
					}
				}

                resultValue = postDataResult;
                resultValue.Value = jsonResult;

                Log.Information("Login end:{0}", DateTimeHelper.CurrentUnixMilliseconds);
            }
			catch (System.Exception e)
			{
				resultValue.ErrorCode = -1;
                resultValue.Message = e.ToString();
			}
			return resultValue;
		}
		#endregion Auto  Login

		// 获取服务器返回的加速参数
		public static JsonObject GetLbAddress(string id, string type)
		{
			JsonObject lbResult = null;

			string req = "";
			switch (type.ToLower())
			{
				case "pc_andriod":
					req = string.Format("{{id:'{0}',pc_key:'{1}',type:'{2}',operate_type:'{3}',pi:'{4}'}}", id, GetPCPushKey(id), type, ApiValue.OperateType.LB, "30");
					break;
				case "pc_mac":
					req = string.Format("{{id:'{0}',type:'{1}',operate_type:'{2}',pi:'{3}'}}", id, type, ApiValue.OperateType.LB, "30");
					break;
				case "andriod_pc":
					req = string.Format("{{id:'{0}',type:'{1}',operate_type:'{2}',pi:'{3}'}}", id, type, ApiValue.OperateType.LB, "30");
					break;
				case "mac_pc":
					req = string.Format("{{id:'{0}',type:'{1}',pi:'{2}'}}", id, type, "30");
					break;
				case "new_pc_mac":
					req = string.Format("{{id:'{0}',type:'{1}',pi:'{2}'}}", id, type, "30");
					break;
			}

            string url = string.Format ("{0}?req={1}&sku=default", AirSetting.UrlLbPrefix, req);

            ExecuteResult result = WebHelper.Share.GetString(url);
            if (result.Code == 1)
            {
                string jsonStr = result.ToString();
                if (jsonStr.IsNotEmpty())
                {
                    lbResult = JsonParser.ParseString(jsonStr);
                }
            }

            return lbResult;
		}

		/// <summary>
		/// 从服务请求数据加速地址
		/// </summary>
		public static JsonObject GetLBDataAddress(string deviceID)
		{
			JsonObject Data = null;
            ExecuteResult result = null;
			try
			{
				var url = string.Format(AirSetting.UrlDataLB, WebHelper.Share.UrlEncode(deviceID));

				result = WebHelper.Share.GetString(url);
                if (result.Code == 1)
				{
					var str = result.ToString ();
					if (!str.IsEmpty())
					{
						Data = JsonParser.ParseString(str);
					}
				}
				else
				{
					Log.Information("Get lb data address request error, code:{0}, message:{1}", result.ReturnCode, result.Message);
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
			}
			catch (System.Exception e)
            {
                result = new ExecuteResult(-1, e.ToString());
				Log.Warning(e, "Get lb data address request error");
			}
			if (Data == null)
			{
                Data = new JsonObject()
                {
                    { ApiValue.Type, 0},
                    { JsonProperty.Code, result.Code },
                    { ApiValue.Message, result.Message}
                };
			}
			return Data;
		}

		public static JsonObject GetBitDataAddress(string deviceID, string imsi)
		{
			JsonObject Data = null;
			try
			{
				var url = String.Format(AirSetting.UrlBitDataLB, WebHelper.Share.UrlEncode(deviceID), WebHelper.Share.UrlEncode(imsi));

				var result = WebHelper.Share.GetString(url);
				if (result.Code == 1)
				{
					var str = result.ToString ();
					if (!str.IsEmpty())
					{
						Data = JsonParser.ParseString(str);
					}
					else
					{
						Log.Information("Get bit data address request empty string.");
					}
				}
				else
				{
					Log.Information("Get bit data address request error, code:{0}, message:{1}", result.ReturnCode, result.Message);
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
			}
			catch (System.Exception e)
			{
				Log.Warning(e, "Get bit data address request error");
			}

			return Data;
		}
		#region Version Compare
        // 生成PC互传需要的KEY。这里产生的可以是针对客户端的，也可能是针对服务端的，这里使用服务端
        public static string GetPCPushKey(string strAccountID)
        {
            return String.Format("{0}phone-{1}-{2}", SeldeVia.Common.IsDebug ? "dev-" : "", (int)PushKeyEnum.P_WindowAndMac, strAccountID);
        }

        public static string GetPhonePushKey(string strDeviceId, bool isAndroid)
        {
            return String.Format("{0}phone-{1}-{2}", SeldeVia.Common.IsDebug ? "dev-" : "", (int)(isAndroid ? PushKeyEnum.P_Android : PushKeyEnum.P_iOS), strDeviceId);
        }

        public static Boolean IsGarroVik2x(AirDevice dev)
		{
			if (dev != null)
			{
				if (dev.DeviceType != AirDeviceType.Android) return false;
				int appVersion;
				Int32.TryParse (dev.AppVersion, out appVersion);

				return appVersion <= 67;
			}

			return false;
		}

		public static bool IsGarroVik3x(AirDevice dev)
		{
			if (dev != null)
			{
				if (dev.DeviceType != AirDeviceType.Android) return false;
				int appVersion;
				Int32.TryParse (dev.AppVersion, out appVersion);

				return (appVersion > 67) && (appVersion < 30160);
			}

			return false;
		}

		public static bool IsGarroVik4x(AirDevice dev)
		{
			if (dev != null)
			{
				if (dev.DeviceType != AirDeviceType.Android) return false;
				int appVersion;
				Int32.TryParse (dev.AppVersion, out appVersion);

				return appVersion >= 30160;
			}

			return false;
		}

        public static bool IsGarroVik4x4(AirDevice dev)
        {
            if (dev != null)
            {
                if (dev.DeviceType != AirDeviceType.Android) return false;
                int appVersion;
                Int32.TryParse(dev.AppVersion, out appVersion);

                return appVersion >= 30160;
            }

            return false;
        }

		public static bool IsEqualOrGreaterAndroid4x4(AirDevice dev)
		{
			if (dev != null)
			{
				int SDKApiLevel;
				Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

				//19为android 4.4.2;
				return SDKApiLevel >= 19;
			}

			return false;
		}

		// 专门针对4.4.2进行的处理
		public static bool IsAndroid4x4(AirDevice dev)
		{
			var SDKApiLevel = 0;
			Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

			//19为android 4.4.2;
			return SDKApiLevel == 19;
		}

		public static bool IsLessAndroid4x(AirDevice dev)
		{
			var SDKApiLevel = 0;
			Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

			return (SDKApiLevel < AirApp.ANDROID_SDK_API_LEVEL_14);
		}

        public static bool IsAndroid9x(AirDevice dev)
        {
            var SDKApiLevel = 0;
            Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

            return (SDKApiLevel >= 28);
        }

        public static bool IsLessAndroid4x1(AirDevice dev)
		{
			var SDKApiLevel = 0;
			Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

			return (SDKApiLevel < AirApp.ANDROID_SDK_API_LEVEL_16);
		}

		public static bool IsLessAndroid4x3(AirDevice dev)
		{
			var SDKApiLevel = 0;
			Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

			return (SDKApiLevel < AirApp.ANDROID_SDK_API_LEVEL_18);
		}

        public static bool IsEqualOrGreaterAndroid10x(AirDevice dev)
        {
            var SDKApiLevel = 0;
            Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

            return SDKApiLevel >= (int)AirApp.ANDROID_SDK_API_LEVEL.API_29;
        }

        public static bool IsEqualOrGreaterAndroid5x(AirDevice dev)
		{
			var SDKApiLevel = 0;
			Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

			return SDKApiLevel >= (int)AirApp.ANDROID_SDK_API_LEVEL.LOLLIPOP;
		}

		public static bool IsEqualOrGreaterAndroid7x(AirDevice dev)
		{
			var SDKApiLevel = 0;
			Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

			return SDKApiLevel >= (int)AirApp.ANDROID_SDK_API_LEVEL.Nougat;
		}

		public static bool IsEqualOrGreaterAndroid8x(AirDevice dev)
		{
			var SDKApiLevel = 0;
			Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

            return SDKApiLevel >= (int)AirApp.ANDROID_SDK_API_LEVEL.Oreo;
        }

		public static bool IsEqualOrGreaterAndroid6x(AirDevice dev)
		{
			var SDKApiLevel = 0;
			Int32.TryParse(dev.SDKApiLevel, out SDKApiLevel);

			return SDKApiLevel >= (int)AirApp.ANDROID_SDK_API_LEVEL.Marshmallow;
		}
		#endregion Version Compare

		#region For Tab and ToolTip url
		public static void GotoMyAccount(string token)
		{
			OpenUrl(String.Format(AirSetting.UrlManageMyAccount, AirConfig.Shares.FilterLanguageName,
				 WebHelper.Share.GetBasicInfoOfUrl(), token), true, true);
		}

		public static void GotoGarrovikWeb()
		{
			OpenUrl(String.Format(AirSetting.UrlGarroVik, AirConfig.Shares.FilterLanguageName), true, true);
		}

		public static void GotoExchange(AirPayFromType type)
		{
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    var url = WebHelper.Share.AppendBasicInfoToUrl(AirConfig.Shares.ExchangeUrl); // for statistics but don't do it everywhere.

                    if (url.IndexOf("{0}", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // has one token to support. Put the token URL to the end
                        e.Result = String.Format(url, AirSocket.Shares.GetToken());
                    }
                    else
                    {
                        e.Result = url;
                    }
                }
                catch { }
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                try
                {
                    OpenUrl((string)e.Result, false, true);
                }
                catch { } 
            };


            worker.RunWorkerAsync();
		}

		public static void OpenUrlUseToken(string url, Action action = null, bool appendBasicInfo = true)
		{
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    url += (url.Contains("?") ? "&" : "?") + String.Format(WebHelper.ZH_USE_TOKEN_URL_FORMAT, AirSocket.Shares.GetToken());
                }
                catch { }
                e.Result = url;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                try
                {
                    OpenUrl((string)e.Result, appendBasicInfo, false);
                }
                catch { }
                finally
                {
                    action?.Invoke();
                }
            };
            worker.RunWorkerAsync();
		}

		public enum PushKeyEnum
		{
			P_Android = 100, 
			P_WindowAndMac = 200,
			P_iOS = 400
		};

		public static void GoGarroVikPremium(AirPayFromType type)
		{
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                try
                {
                    string url = "";
                    if (type == AirPayFromType.UpdateUseDeviceCount) {
                        url = AirSetting.UrlGarroVikAddDevices;
                    } else if (type == AirPayFromType.AdvancedAccountExpiration) {
                        url = AirSetting.UrlGarroVikRenewal;
                    } else {
                        url = AirSetting.UrlGarroVikPremium;
                    }
                    e.Result = String.Format(url, AirConfig.Shares.FilterLanguageName,
                                             WebHelper.Share.GetBasicInfoOfUrl(), AirSocket.Shares.GetToken(), (int) type);
                }
                catch { }
            };

            worker.RunWorkerCompleted += (sender, e) =>
            {
                try
                {
                    OpenUrl((string)e.Result, false, false);
                }
                catch { }
            };


            worker.RunWorkerAsync();
		}

        #endregion

        #region Const

        public static bool IsVerboseLog
        {
            get
            {
                if (IsDevelop)
                    return true;

                var value = false;
                try
                {
                    value = File.Exists(Path.Combine(Folder.DocumentFolder, "GarroVikMacVerboseLog"));
                }
                catch { }

                return value;
            }

            set
            {
                try
                {
                    var fname = Path.Combine(Folder.DocumentFolder, "GarroVikMacVerboseLog");
                    if (value)
                    {
                        if (!File.Exists(fname))
                            File.Create(fname).Close();
                    }
                    else
                    {
                        if (File.Exists(fname))
                        {
                            File.Delete(fname);
                        }
                    }
                }
                catch { }
            }
        }

        public static bool IsDevelop
        {
            get
            {
                var value = false;
                try
                {
                    value = File.Exists(ResourcesHelper.GetFile("tools_mac", "IsGarroVikDevelop"));
                }
                catch { }

                return value;
            }
        }

        public static bool IsAutoChannel
        {
            get
            {
                var value = false;
                try
                {
                    value = File.Exists(ResourcesHelper.GetFile(Folder.DocumentFolder, "AutoChannel"));
                }
                catch { }

                return value;
            }
        }

        #endregion


        #region ADB
        private static string ShellQuote(string value)
        {
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        public static string GetOSSystem_Profiler(out string deviceNames)
        {
            string udids = "";
            deviceNames = "";
            try
            {
                String usbData = SPUSBDataType;
                string str = DoTaskAndReturn("/system/bin/sh", "-c", usbData);

                str = str.Replace("Mobile Device USB", "");
                str = str.Replace(SPNewLine, "\n");

                while (true)
                {
                    if (str.IsEmpty())
                        break;

                    int index = str.IndexOf(SPNewUsb, StringComparison.OrdinalIgnoreCase);

                    string deviceJson = "";
                    if (index > 0)
                    {
                        deviceJson = str.Substring(0, index + 1).Replace(": ", "");
                        str = str.Substring(index + SPNewUsb.Length);
                    }
                    else if(str.IsNotEmpty()) //有可能是最后一个
                    {
                        deviceJson = str;                        
                        str = "";
                    }

                    if (deviceJson.IsNotEmpty())
                    {
                        string pname, udid, venderID;
                        FillDeviceInfoFromSPString(deviceJson, out pname, out udid, out venderID);

                        if (!venderID.ContainsEx(String.Format("0x{0}", AirUdid.Vid_Hman), false) &&
                            !venderID.ContainsEx(String.Format("0x{0}", AirUdid.Vid_Qualcomm), false) &&
                            !venderID.ContainsEx(String.Format("0x{0}", AirUdid.Vid_Lenovo), false))
                        {
                            if (udid.IsNotEmpty())
                            {
                                if (!pname.ContainsEx("add-on_storage", false))
                                {
                                    if (!pname.ContainsEx("LGE_Android_Phone", false))
                                    {
                                        if (
                                            !String.Format("[{0}]",udids).Contains(
                                                String.Format("[{0}]", udid)))
                                        {
                                            var index2 = venderID.IndexOf(" (", StringComparison.OrdinalIgnoreCase);
                                            if (index2 >= 0)
                                                venderID = venderID.Substring(0, index2);

                                            USBDetector.WriteVidToAdbIni(venderID);

                                            var andriodName = GetAndDroidName(udid);

                                            udids += (udids.IsNotEmpty() ? "||" : "") + udid;
                                            deviceNames += (deviceNames.IsNotEmpty() ? "||" : "") + (andriodName.IsEmpty() ? pname : andriodName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception exp)
            {
                Log.Warning(exp, "GetOSSystem_Profiler not protected");
            }
            return udids;
        }

        static void FillDeviceInfoFromSPString(string a, out string ProductName, out string UDID, out string VenderID)
        {
            ProductName = "";
            UDID = "";
            VenderID = "";

            try
            {
                int index = a.IndexOf("\n", StringComparison.OrdinalIgnoreCase);
                ProductName = a.Substring(0, index);
                a = a.Substring(index + "\n".Length);

                index = a.IndexOf(SPNewUDID, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    int end = a.IndexOf("\n", index + 2, StringComparison.OrdinalIgnoreCase);
                    int len = SPNewUDID.Length;
                    UDID = a.Substring(index + len, end - index - len);
                }

                index = a.IndexOf(SPVenderID, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    int end = a.IndexOf("\n", index + 2, StringComparison.OrdinalIgnoreCase);
                    int len = SPVenderID.Length;
                    VenderID = a.Substring(index + len, end - index - len);
                }
            }
            catch (Exception exp)
            {
                Log.Warning(exp, "FillDeviceInfoFromSPString not protected");
            }
        }

        public static int DeviceExistsApp(String apk, String sn)
        {
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");

            var args = string.Format(@"""{0}"" -s {1} shell dumpsys package {2} | grep ""Package \[{2}\]""", adbPath, ShellQuote(sn), apk);
            var result = DoTaskAndReturn(@"/system/bin/sh", new string[] { @"-c",  args });

            Log.Debug(@"result: {0}", result);

            if (result.StartsWith(@"/system/bin/sh: ", StringComparison.OrdinalIgnoreCase))
            {
                // Fail
                return -1;
            }
            else
            {
                return result.ContainsEx(@"Package [com.sand.garrovik]", false) ? 1 : 0;
            }
        }

        public static string GetAndDroidName(string sn)
        {
            string strName = "";
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");

            string args = String.Format("\"{0}\" -s {1} shell dumpsys package com.sand.garrovik | grep userId", adbPath, ShellQuote(sn));
            string strRes = DoTaskAndReturn("/system/bin/sh", "-c", args);
            strRes = strRes.TrimEnd(SPNewLine.ToCharArray());
            strRes = strRes.Replace(SPNewLine, "{");
            strRes = strRes.Replace(" ", "");
            strRes = strRes.Replace("android.permission.", "");
            strRes = strRes.TrimStart('[').TrimEnd(']');
            strRes = "[" + strRes + "]";
            JsonObject json = JsonParser.ParseString(strRes);
            if (json != null)
            {
                strName = String.Format("x-udid: {0} userId: {1}", json.GetString("x-udid", false), json.GetString("userId", false));
            }
            
            return strName;
        }

        public static bool StartStreamMirrorWithoutRoot(string sn, bool isAndroid8x, string deviceName = "")
        {
            bool bOpen = false;
            try
            {
                int port = 20100;
                int globalPort = 20200;
                var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
                string strCmd = ResourcesHelper.GetFile("tools_mac", @"sh");
                string strKillCmd = ResourcesHelper.GetFile("tools_mac", @"sh");
                String strArgs = ""; string result = "";

                DoTask("/system/bin/sh", strKillCmd, adbPath, sn,
                    isAndroid8x ? " shell am force-stop com.sand.garrovik" : " shell am force-stop --user 0 com.sand.garrovik");

                strArgs = string.Format("\"{2}\" \"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_OPEN_LISTENER", adbPath, ShellQuote(sn), strCmd);
                DoTask("/system/bin/sh", "-c", strArgs);

                System.Threading.SpinWait.SpinUntil(() => false, 500);

                strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_STOP_STREAM_MIRROR", adbPath, ShellQuote(sn));
                DoTask("/system/bin/sh", "-c", strArgs);

                System.Threading.SpinWait.SpinUntil(() => false, 100);

                strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_REQUEST_START_STREAM_MIRROR_DETAIL -i {2} -j {3}", adbPath, ShellQuote(sn), port, globalPort);
                result = DoTaskAndReturn("/system/bin/sh", "-c", strArgs);

                Log.Debug("StartStreamMirrorWithoutRoot deviceName:{0},detail:{1}", deviceName, result);

                System.Threading.SpinWait.SpinUntil(() => false, 1000);

                if (result.IsNotEmpty())
                {
                    int start = result.IndexOf('{');
                    int end = result.IndexOf('}');
                    if (start >= 0 && end > 0)
                    {
                        result = result.Substring(start, end - start + 1);
                        if (result.IsNotEmpty())
                        {
                            var json = JsonParser.ParseString(result);
                            if (json != null)
                            {
                                port = json.GetInt("stream_mirror_widget_port");
                                globalPort = json.GetInt("stream_mirror_global_port");
                            }
                        }
                    }

                    System.Threading.SpinWait.SpinUntil(() => false, 1000);

                    var strPath = FindLibServerPath(sn, LibStreamServerShortPath);
                    strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_REQUEST_STREAM_MIRROR -i {3} -f {2} -d {4}", adbPath, ShellQuote(sn), ShellQuote(strPath), port, GarroVikSku);
                    DoTask("/system/bin/sh", "-c", strArgs);

                    Log.Debug("StartStreamMirrorWithoutRoot com:{0},sn:{1},deviceName:{2}", strArgs, sn, deviceName);

                    System.Threading.SpinWait.SpinUntil(() => false, 3000);

                    bOpen = HasOpenStreamMirror(sn, isAndroid8x);

                    if (!bOpen)
                    {
                        strPath = LibStreamingServerPath;
                        strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_REQUEST_STREAM_MIRROR -i {3} -f {2} -d {4}", adbPath, ShellQuote(sn), ShellQuote(strPath), port, GarroVikSku);
                        DoTask("/system/bin/sh", "-c", strArgs);

                        System.Threading.SpinWait.SpinUntil(() => false, 3000);

                        bOpen = HasOpenStreamMirror(sn, isAndroid8x);
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Warning(e, "StartStreamMirrorWithoutRoot fail");
            }
            Log.Debug("StartStreamMirrorWithoutRoot result:{0},sn:{1},deviceName:{2}", bOpen, sn, deviceName);

            return bOpen;
        }

        public static bool StartAirMirrorWithoutRoot(string sn, int localPort = 0, int globalPort = 0, string deviceName = "")
        {
            bool bOpen = false;
            try
            {
                int port = 31002;
                int globalport = 32002;
                var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
                string strCmd = ResourcesHelper.GetFile("tools_mac", @"sh");
                string strArgs = ""; string strRes = "";
                var bGetValue = false;
                string strVersion, strPath;

                if (localPort == 0 && globalPort == 0)
                {
                    strArgs = string.Format("\"{2}\" \"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_OPEN_LISTENER", adbPath, ShellQuote(sn), strCmd);
                    DoTask("/system/bin/sh", "-c", strArgs);
                    System.Threading.SpinWait.SpinUntil(() => false, 500);

                    strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_STOP_STREAM_MIRROR", adbPath, ShellQuote(sn));
                    DoTask("/system/bin/sh", "-c", strArgs);
                    System.Threading.SpinWait.SpinUntil(() => false, 100);

                    strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_REQUEST_START_STREAM_MIRROR_DETAIL -i {2} -j {3}", adbPath, ShellQuote(sn), port, globalport);
                    strRes = DoTaskAndReturn("/system/bin/sh", "-c", strArgs);
                    if (strRes.IsNotEmpty())
                    {
                        int start = strRes.IndexOf('{');
                        int end = strRes.IndexOf('}');
                        if (start >= 0 && end > 0)
                        {
                            strRes = strRes.Substring(start, end - start + 1);
                            if (strRes.IsNotEmpty())
                            {
                                var json = JsonParser.ParseString(strRes);
                                if (json != null)
                                {
                                    port = json.GetInt("stream_mirror_widget_port");
                                    globalport = json.GetInt("stream_mirror_global_port");
                                    bGetValue = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    port = localPort;
                    globalport = globalPort;
                }

                if (bGetValue)
                {
                    //发送脏端口
                    strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_REQUEST_ADD_DIRTY_PORT -i {2} -j {3}", adbPath, ShellQuote(sn), globalport, port);
                    DoTask("/system/bin/sh", "-c", strArgs);
                }

                strVersion = GetGarroVikVersion(sn);
                strPath = "";
                if (AirDevice_Extensions.IsEqualOrGreater30270(strVersion))
                {
                    strPath = FindLibServerPath(sn, LibvncServerShortPath);
                    strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_REQUEST_START_AIR_MIRROR -i {2} -k {3} -l {3} -f {4}",
                        adbPath, ShellQuote(sn), globalport, port, ShellQuote(strPath));
                }
                else
                {
                    strPath = LibvncServerPath;
                    strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_REQUEST_START_AIR_MIRROR -i {2} -k {3} -l {3} -f {4}", 
                        adbPath, ShellQuote(sn), globalport, port, ShellQuote(strPath));
                }

                Log.Debug("StartAirMirrorWithoutRoot com:{0},deviceName:{1},strVersion:{2}", strArgs, deviceName, strVersion);

                DoTask("/system/bin/sh", "-c", strArgs);

                bOpen = HasOpenAirMirror(sn, true) || HasOpenAirMirror(sn, false);
                if (!bOpen && !LocalizationExtensions.Compare(strPath, LibvncServerPath))
                {
                    strPath = LibvncServerPath;
                    strArgs = string.Format("\"{0}\" -n {1} shell am startservice -t text/plain -a com.sand.garrovik.action.ONLY_REQUEST_START_AIR_MIRROR -i {2} -k {3} -l {3} -f {4}", 
                        adbPath, ShellQuote(sn), globalport, port, ShellQuote(strPath));
                    DoTask("/system/bin/sh", "-c", strArgs);
                    
                    Log.Debug("StartAirMirrorWithoutRoot com2:{0},deviceName:{1},strVersion:{2}", strArgs, deviceName, strVersion);
                }
            }
            catch (System.Exception e)
            {
                Log.Warning(e, "StartStreamMirrorWithoutRoot fail");
            }
            Log.Debug("StartAirMirrorWithoutRoot result:{0},sn:{1},deviceName:{2}", bOpen, sn, deviceName);

            return bOpen;
        }

        public static string GetGarroVikVersion(string serialNumber)
        {
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
            string args = string.Format("\"{0}\" -n {1} shell pm list packages -e {2}", adbPath, ShellQuote(serialNumber), GarroVikSku);
            string result = DoTaskAndReturn("/system/bin/sh", "-c", args);

            var versions = result.Replace("package:", "").Replace("\"", "");
            var sArry = versions.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (sArry.Length > 0)
            {
                versions = sArry[0];
                var index = versions.IndexOf(GarroVikSku, StringComparison.Ordinal);
                versions = versions.Substring(index + 1, versions.Length - index - 1);
            }

            return versions;
        }

        static string FindLibServerPath(string sn, string libServerFile = "libvncServer.so")
        {
            string FullPath = string.Empty;

            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
            string str = string.Format("\"{0}\" -n {1} shell ps -ef | grep -E \"daemonize|CLASSPATH\"", adbPath, ShellQuote(sn));
            String strRo = DoTaskAndReturn("/system/bin/sh", "-c", str);
            string strFolder = string.Empty;
            if (strRo.IsNotEmpty() && strRo.Trim().Contains(LibvncServerPath))
            {
                string[] sArry = strRo.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (sArry.Length > 0)
                {
                    strRo = sArry[0];
                    int tmpindex = strRo.IndexOf(LibvncServerPath, StringComparison.Ordinal);

                    strFolder = strRo.Substring(tmpindex + 1, strRo.Length - tmpindex - 1);

                    str = string.Format("\"{0}\" -n {1} shell ps -ef | grep {2}", adbPath, ShellQuote(sn), ShellQuote(strFolder));
                    var strRes = DoTaskAndReturn("/system/bin/sh", "-c", str);
                    if (strRes.IsNotEmpty())
                    {
                        if (strRes.ContainsEx(libServerFile, false))
                        {
                            FullPath = string.Format("{0}{1}", strFolder, libServerFile);
                        }
                        else
                        {
                            string[] sArry2 = strRes.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            if (sArry2.Length > 0)
                            {
                                var firstLine = sArry2[0];
                                FullPath = string.Format("{0}{1}{2}", strFolder, firstLine, libServerFile);
                            }
                        }
                    }
                }
            }

            return FullPath;
        }

        public static bool IsAndDroid8x(string sn)
        {
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");

            string str = string.Format("\"{0}\" -n {1}  shell getprop ro.build.version.sdk", adbPath, ShellQuote(sn));
            var result = DoTaskAndReturn("/system/bin/sh", "-c", str);
            var sdk = 0;
            if (result.IsNotEmpty())
            {
                Int32.TryParse(result, out sdk);
            }
            return sdk >= 26;
        }

        public static void KillAirMirrorService(string sn)
        {
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
            var strCmd = ResourcesHelper.GetFile("tools_mac", @"sh");
            var is8x = IsAndDroid8x(sn) ? " shell am force-stop com.sand.garrovik" : " shell am force-stop --user 0 com.sand.garrovik";

            DoTask("/system/bin/sh", strCmd, adbPath, sn, is8x);

            System.Threading.SpinWait.SpinUntil(() => false, 500);
        }

        public static void KillStreamMirrorService(string sn)
        {
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
            string strCmd = ResourcesHelper.GetFile("tools_mac", @"sh");
            var is8x = IsAndDroid8x(sn);
            DoTask("/system/bin/sh", strCmd, adbPath, sn,
                is8x ? " shell am force-stop com.sand.garrovik" : " shell am force-stop --user 0 com.sand.garrovik");
        }

        public static bool HasOpenAirMirror(string sn, bool isAndroid8x)
        {
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
            String strVersion = GetGarroVikVersion(sn);
            String strTask = "";
            if (AirDevice_Extensions.IsEqualOrGreater30270(strVersion))
            {
                strTask = FindLibServerPath(sn, LibvncServerShortPath);
            }
            else
            {
                strTask = LibvncServerPath;
            }

            String str = string.Format("\"{0}\" -n {1} shell ps -ef | grep {2}", adbPath, ShellQuote(sn), ShellQuote(strTask)) + " | grep -v grep";
            if (isAndroid8x)
            {
                str = string.Format("\"{0}\" -n {1} shell ps -ef | grep {2}", adbPath, ShellQuote(sn), ShellQuote(LibvncServerShortPath)) + " | grep -v grep";
            }

            return DoTaskAndReturn("/system/bin/sh", "-c", str).IsNotEmpty();
        }

        public static bool HasOpenAirMirrorService(string sn)
        {
            return HasOpenStreamMirror(sn, true) || HasOpenAirMirror(sn, true) || HasOpenStreamMirror(sn, false) || HasOpenAirMirror(sn, false);
        }

        public static bool HasOpenStreamMirror(string sn, bool isAndroid8x)
        {
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
            String str = "";
            String strRo = "";
            strRo = FindLibServerPath(sn, LibStreamServerShortPath);

            str = string.Format("\"{0}\" -n {1} shell ps -ef | grep {2}", adbPath, ShellQuote(sn), ShellQuote(strRo)) + " | grep -v grep";
            if (isAndroid8x)
            {
                str = string.Format("\"{0}\" -n {1} shell ps -ef | grep {2}", adbPath, ShellQuote(sn), ShellQuote(LibStreamServerShortPath)) + " | grep -v grep";
            }

            return DoTaskAndReturn("/system/bin/sh", "-c", str).IsNotEmpty();
        }

        public static void KillAdb()
        {
            var adbPath = ResourcesHelper.GetFile("tools_mac", @"adb");
            DoTask("/system/bin/sh", adbPath);
        }

        public static string DoTaskAndReturn(string launchPath, params string[] args)
        {
            var task = new NSTask()
            {
                LaunchPath = launchPath,
                Arguments = args
            };

            // redirect standard output so end result can be displayed
            var pipe = new NSPipe();
            var fileHandle = pipe.ReadHandle;
            task.StandardOutput = pipe;

            task.Launch();


            var data = fileHandle.ReadDataToEndOfFile();
            fileHandle.CloseFile();
            return data.ToString();
        }

        public static void DoTask(string launchPath, params string[] args)
        {
            var task = new NSTask()
            {
                LaunchPath = launchPath,
                Arguments = args
            };

            task.Launch();
        }

        public static void DoTaskWaitUntilExit(string launchPath, params string[] args)
        {
            var task = new NSTask()
            {
                LaunchPath = launchPath,
                Arguments = args
            };

            task.Launch();
            task.WaitUntilExit();
        }

        public static void DoTaskWaitUntilExit(string launchPath, string currDirectoryPath, params string[] args)
        {
            var task = new NSTask()
            {
                LaunchPath = launchPath,
                Arguments = args,
                CurrentDirectoryPath = currDirectoryPath
            };

            task.Launch();
            task.WaitUntilExit();
        }


        #endregion ADB

    }
}
