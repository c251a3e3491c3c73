/*
 * Fetches data from a paired phone and turns each reply into an ExecuteResult code, and also sums
 * unread tip counts, raises announcement notices, checks phone binding, loads call logs and serves
 * cached contact photos. The GetDataFromPhone overloads all lead into the full version. On LAN it
 * sends a direct HTTP or HTTPS request. On WAN it sends through the device's command pipe and
 * waits on WaittingLoginResultLocker until a reply lands in WaittingLoginResultCache under
 * DeviceID plus the request key. GetCalllog builds on that call, the tip-count properties read
 * UserDevices, NearbyDevices and Friends, and the photo lookups read dataCache.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Timers;
using System.Linq;

using Serilog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Foundation;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
		/// <summary>
		/// Uses the default LAN and WAN timeouts; the caller chooses only whether a retry is
		/// allowed.
		/// </summary>
		public ExecuteResult GetDataFromPhone(AirDevice dev, String url, bool canRetry)
		{
			return GetDataFromPhone(dev, url, LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, canRetry);
		}

		/// <summary>
		/// A data query: queryParam goes onto the url, and requestFormValue ("name=value") is posted as one form field.
		/// </summary>
		public ExecuteResult GetDataFromPhone(AirDevice dev, String url, string queryParam, string requestFormValue)
		{
			// Splits at the first '=', so "a=b=c" gives the name "a" and the value "b=c"; with no
			// '=' IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
			int i = requestFormValue.IndexOf('=');
			var postData = new NameValueCollection { { requestFormValue.Substring(0, i), requestFormValue.Substring(i + 1) } };
			// Joins queryParam with '&' when the url already has '?', otherwise with '?': "/x"
			// plus "a=1" gives "/x?a=1".
			return GetDataFromPhone(dev, url + (url.Contains("?") ? "&" : "?") + queryParam, postData: postData);
		}

		/// <summary>
		/// Result codes: 1 means content was received; -100 means the request failed or threw; -200
		/// covers link failure, token errors and offline; -500 means empty content; -600 is a wrong
		/// token; -800 and -900 map phone codes -4 and -5; -1200 means linkDeviceDelegate took
		/// over. Any other phone code is passed through, and Value always holds the raw or
		/// unwrapped content.
		/// </summary>
		public ExecuteResult GetDataFromPhone(AirDevice dev, String url, int inLanTimeOut = LAN_DATA_TIMEOUT, int inWanTimeOut = WAN_DATA_TIMEOUT, bool canRetry = true, bool ignoreVerify7bb = false, NameValueCollection postData = null, String jsonParam = "", string wanUrl = "", bool allowLinkDevice = true, GetDataFromPhoneLinkDeviceDelegate linkDeviceDelegate = null, string fromModule = "")
		{
			ExecuteResult result = new ExecuteResult { Code = 0, Message = "", Value = "" };
			String content = string.Empty;

			try
			{
				bool alreadyLinkOnce = false;
				do
				{
					// A dead device leaves with empty content, which the tail reports as -500
					// DataIsEmpty, or as offline when the token is empty.
					if (!dev.IsAlive)
					{
						break;
					}

					canRetry &= !alreadyLinkOnce;

					if (allowLinkDevice && !dev.IsRemoteSupport)
					{
						// Linking is skipped for remote-support devices or when allowLinkDevice is
						// false; a failed link jumps straight to End with -200 and no retry.
						if (!LinkDevice(dev, alreadyLinkOnce, AirLinkDeviceType.Interface, $"url:{url}, module:{fromModule}", false))
						{
							Log.Information("GetDataFromPhone link device error", dev == null ? "" : dev.Info);
							result.Code = -200;
							result.Message = "connect failed.";
							goto End;
						}
					}
					// When the delegate returns true nothing is sent and the method returns -1200.
					if (linkDeviceDelegate != null && linkDeviceDelegate())
					{
						goto OtherDevice;
					}
					if (url.Contains("14792"))//官网接口使用的是token，所以需要把token7bb去掉
					{
						url = url.Replace($"&__token={dev.Token7bb}", "");
						url = url.Replace($"?__token={dev.Token7bb}", "");
					}
					string realUrl = url;
					Log.Debug("GetDataFromPhone", url, dev.Info, fromModule);

					// On LAN, TLS 1.2 on SSLPort is used when AllowTls12 is true, otherwise plain
					// http on Port; the token and E2EE state are added as query fields either way.
					if (dev.Status == AirDeviceStatus.Lan)
					{
						if (dev.AllowTls12())
						{
							realUrl = $"https://{dev.NetOption.IPAddress}:{dev.NetOption.SSLPort}/{url}&sslVersion={SSLProtocol.TLSv1_2}&{(realUrl.Contains("?") ? "&" : "?")}__token={dev.Token7bb}&__e2ee={dev.E2eeState}";
						}
						else
						{
							realUrl = $"http://{dev.NetOption.IPAddress}:{dev.NetOption.Port}/{url}&sslVersion={SSLProtocol.Default}&{(realUrl.Contains("?") ? "&" : "?")}__token={dev.Token7bb}&__e2ee={dev.E2eeState}";
						}

						// With E2EE on, the whole built URL is encrypted before it is sent.
						if (dev.EnableE2ee)
						{
							realUrl = AirHelper.GetEncryptE2eeForUri(dev, realUrl, true);
						}

						ExecuteResult messag = new ExecuteResult();
						// When postData is set, the form is sent as a POST body encoded for this
						// device; otherwise a GET is sent, carrying jsonParam only if it is
						// non-empty.
						if (postData != null)
						{
							byte[] data = HttpUtility.ToPostBytes(postData, dev);
							messag = WebHelper.Share.PostDataWithoutJToken(realUrl, data, inLanTimeOut, dev.AllowTls12());
						}
						else
						{
							messag = WebHelper.Share.GetStringWithoutJtoken(realUrl, inLanTimeOut, jsonParam.IsNotEmpty() ? jsonParam : "", dev.AllowTls12());
						}

						if (messag.NoError)
						{
							content = messag.ToString();
						}
						else
						{
							// content stays empty here, so the verify step below treats a failed
							// request as no response and pings.
							result.Code = -100;
							result.Message = messag.Message;
						}
					}
					else if (dev.Status == AirDeviceStatus.Wan)
					{
						if (DgkBzU7APgZ != null)
						{
							// A free account whose used flow has reached a nonzero total raises
							// DataFlowInsufficient, but the request is still sent.
							if (DgkBzU7APgZ?.AccountType == AirAccountType.Free)
							{
								if (DgkBzU7APgZ?.TotalDataFlow > 0 && DgkBzU7APgZ?.UsedDataFlow >= DgkBzU7APgZ?.TotalDataFlow)
								{
									OnCallBack(AirMsgType.DataFlowInsufficient);
								}
							}
						}

						string key = string.Empty;
						// A non-empty wanUrl replaces url on WAN only.
						realUrl = wanUrl.IsEmpty() ? url : wanUrl;
						realUrl = $"{realUrl}&sslVersion={SSLProtocol.TLSv1_2}{(realUrl.Contains("?") ? "&" : "?")}__token={dev.Token7bb}&__e2ee={dev.E2eeState}";
						realUrl = WebHelper.Share.AppendBasicInfoToUrl(realUrl, false, true);
						// A post goes out on PipeWebSocket as a JSON envelope: pid is
						// dev.CurrentPid, which also becomes the wait key, and data.c holds the
						// URL with the form added as the __post query. A GET goes through
						// SendCommand, which hands back the key.
						if (postData != null)
						{
							string realUrlPost = $"{realUrl}&__post={HttpUtility.ToQueryString(postData, null)}";
							key = dev.CurrentPid;
							JObject json = new JObject();
							if (dev.EnableE2ee)
							{
								realUrlPost = AirHelper.GetEncryptE2eeForUri(dev, $"http://{realUrlPost}", false);
							}
							json.Add("c", realUrlPost);

							JObject datajson = new JObject();
							datajson.Add("pid", key);
							datajson.Add("method", "GET");
							datajson.Add("mtype", "0");
							datajson.Add("unreadable_key", "unreadable_value");
							datajson.Add("data", json);

							string sdata = datajson.ToString(Formatting.None);
							dev.PipeWebSocket.Send(sdata, "");
						}
						else
						{
							if (dev.EnableE2ee)
							{
								realUrl = AirHelper.GetEncryptE2eeForUri(dev, $"http://{realUrl}", false);
							}
							dev.SendCommand(realUrl, out key, null);
						}


						// The wait key is DeviceID plus the request key, so waits on different
						// devices cannot share an entry. A reply is only taken if WaittingLoginResultCache
						// holds this same id, already or once the event is signaled.
						string id = dev.DeviceID + key;
						WaittingLoginResultLocker[id] = new ManualResetEvent(false);
						WaittingLoginResultLocker[id].Reset();
						// The cache is checked first, so a reply stored before the event existed
						// is not missed; the wait is in seconds, so a timeout of 15 waits 15000
						// ms.
						bool signaled = WaittingLoginResultCache.ContainsKey(id) || WaittingLoginResultLocker[id].WaitOne(inWanTimeOut * 1000, false);

						if (signaled && WaittingLoginResultCache.ContainsKey(id))
						{
							content = WaittingLoginResultCache[id];
							WaittingLoginResultCache.Remove(id);
						}
						// The locker entry is removed whether or not a reply came, so the same id
						// can be used again; on timeout content stays empty.
						WaittingLoginResultLocker.Remove(id);

						if (YZkBzakavUy % 10 == 0)
						{
							DgkBzU7APgZ?.GetDataFlow(null);
						}
					}

					// The internal "/mtn" ping passes ignoreVerify7bb so it returns after one
					// send, with no nested ping.
					if (ignoreVerify7bb)
					{
						break;
					}

					else if (content.IsNotEmpty())
					{
						// Content without the "<color value=" marker is taken as-is; marked
						// content is examined for a token error.
						if (content.IndexOf("<color value=", StringComparison.OrdinalIgnoreCase) == -1)
						{
							break;
						}
						else
						{
							var messageJson = JsonParser.ParseString(content);
							// Only a parsed reply whose data is "Wrong token" clears the token and
							// pings; any other marked reply leaves the loop and is decoded after
							// End.
							if (messageJson != null && messageJson.ContainsKey("data") && messageJson.GetString("data", false).Compare("Wrong token"))
							{
								dev.SetToken7bbEmpty("the request has wrong token7bb, try to ping again");
								// The ping runs one pass with canRetry false; an empty ping result
								// stops with TokenError, otherwise the loop runs once more with
								// the renewed token.
								if (GetDataFromPhone(dev, "/mtn", LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, false, true).ToString().IsEmpty())
								{
									result.Code = -200;
									result.Message = GetDataFromPhoneResultEnum.TokenError.ToString();
									break;
								}
								else
								{
									canRetry = true;
								}
							}
							else
							{
								break;
							}
						}
					}
					else
					{
						// Clearing the token means that if the ping does not restore it, End marks
						// the device offline.
						dev.SetToken7bbEmpty("the request has no response, may be token7bb error, try to ping again");
						if (GetDataFromPhone(dev, "/mtn", LAN_DATA_TIMEOUT, WAN_DATA_TIMEOUT, false, true).ToString().IsEmpty())
						{
							result.Code = -200;
							result.Message = GetDataFromPhoneResultEnum.PingError.ToString();
							break;
						}
						else
						{
							canRetry = true;
						}
					}

					ignoreVerify7bb = true;
					alreadyLinkOnce = true;
				}
				while (canRetry);
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception er)
			{
				result.Code = -100;
				Log.Warning(er, "");
			}

			// An empty token marks the device OffLine and reports -200 Offline unless an earlier
			// code or message is already set.
			End:
			if (dev.Token7bb.IsEmpty())
			{
				dev.Status = AirDeviceStatus.OffLine;
				if (result.Code == 0)
				{
					result.Code = -200;
				}
				if (result.Message.IsEmpty())
				{
					result.Message = GetDataFromPhoneResultEnum.Offline.ToString();
				}
			}
			if (content.IsEmpty() && result.Code == 0)
			{
				result.Code = -500;
				if (result.Message.IsEmpty())
				{
					result.Message = GetDataFromPhoneResultEnum.DataIsEmpty.ToString();
				}
			}
			if (result.Code == 0)
			{
				var messageJson = JsonParser.ParseString(content); ;
				if (messageJson != null)
				{
					// The reply is unwrapped for this device; if the unwrapped text reports e2ee
					// false, it is rewrapped as {"data": error text}.
					string tempJson = JSonHelper.GetJsonContent(content, dev);
					if (tempJson.ToLower().Contains(@"'e2ee':false"))//替换掉E2ee数据
					{
						JObject json = new JObject();
						json.Add("data", JSonHelper.GetJsonError(tempJson, dev));
						tempJson = json.ToString(Formatting.None);
					}
					if (tempJson.IsNotEmpty())
					{
						content = tempJson;
					}
					if (tempJson.IsNotEmpty())
					{
						if (tempJson.IndexOf("<color value=", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							messageJson = JsonParser.ParseString(tempJson);
							if (messageJson != null)
							{
								Log.Debug("GetDataFromPhone result", tempJson, dev?.Info);
								int tcode = messageJson.GetInt("code");
								if (tcode == -4)
								{
									result.Code = -800;
								}
								else if (tcode == -5)
								{
									result.Code = -900;
								}
								else
								{
									result.Code = tcode;
								}
								result.ServiceCode = tcode;
								result.Message = messageJson.GetString("message", false);
							}
						}
						else if (tempJson.Contains(@"'e2ee':false"))
						{
							messageJson = JsonParser.ParseString(tempJson);
							if (messageJson != null)
							{
								result.Message = messageJson.GetString("data", false);
							}
							// An e2ee-false reply becomes -600 if its data is "Wrong token",
							// otherwise -100.
							if (result.Message.Compare("Wrong token"))
							{
								result.Code = -600;
							}
							else
							{
								result.Code = -100;
							}
						}
					}
				}
			}
			// Only a result still at 0 with content is promoted to 1.
			if (result.Code == 0 && content.IsNotEmpty())
			{
				result.Code = 1;
			}
			result.Value = content;
			return result;

			OtherDevice:
			result.Code = -1200;
			return result;
		}

		public void OnTipCountChanged(AirMsgType msgType, AirMsgType msgFrom, AirDevice dev)
		{
			// Nothing is raised without a subscriber or a device.
			if (CallBack != null && dev != null)
			{
				AirEventArgs msg = new AirEventArgs(msgType, msgFrom, dev);
				CallBack(this, msg);
			}
		}

		public int TipCount
		{
			get
			{
				// Sums file-transfer, call and SMS counts; through TipCountOfFileTransfer this
				// also brings in nearby, friend and system counts.
				return TipCountOfFileTransfer + TipCountOfCall + TipCountOfSMS;
			}
		}

		public int TipCountOfNotify
		{
			get
			{
				int count = 0;
				// Each count returns 0 while user is null, whatever the device lists hold.
				if (user != null)
				{
					UserDevices.ForEach((dev) =>
					{
						count += dev.TipCountOfNotify;
					});
				}
				return count;
			}
		}

		public int TipCountOfCall
		{
			get
			{
				int count = 0;
				if (user != null)
				{
					UserDevices.ForEach((dev) =>
					{
						count += dev.TipCountOfCall;
					});
				}
				return count;;
			}
		}

		public int TipCountOfSMS
		{
			get
			{
				int count = 0;
				if (user != null)
				{
					UserDevices.ForEach((dev) =>
					{
						count += dev.TipCountOfSMS;
					});
				}
				return count;
			}
		}

		/// <summary>
		/// Adds each user device's TipCount (only when user.Devices is non-empty), nearby and
		/// friend counts read under their own locks, and the system count; on an exception it logs
		/// and returns the partial sum.
		/// </summary>
		public int TipCountOfFileTransfer
		{
			get
			{
				int count = 0;
				try
				{
					if (user != null)
					{
						if (user.Devices.Count > 0)
						{
							UserDevices.ForEach((dev) =>
							{
								count += dev.TipCount;
							});
						}
						if (NearbyDevices.Count > 0)
						{
							lock (NearbyDevices)
							{
								NearbyDevices.ForEach((dev) =>
								{
									count += (dev.TipCount);
								});
							}
						}
						if (Friends.Count > 0)
						{
							lock (Friends)
							{
								Friends.ForEach((fri) =>
								{
									count += fri.TipCount;
								});
							}
						}
						count += TipCountOfSystem;
					}
				}
				catch(Exception ex)
				{
					Log.Warning(ex, "");
				}
				return count;
			}
		}

		public int TipCountOfTransfer
		{
			get
			{
				int count = 0;
				if (user != null)
				{
					UserDevices.ForEach((dev) =>
					{
						count += dev.TipCountOfTransfer;
					});
				}

				return count;
			}
		}

		/// <summary>
		/// Counts nearby devices only, and only while user is set.
		/// </summary>
		public int TipCountOfNearby
		{
			get
			{
				int count = 0;
				if (user != null)
				{
					if (NearbyDevices.Count > 0)
					{
						NearbyDevices.ForEach((dev) =>
						{
							count += dev.TipCount;
						});
					}
				}
				return count;
			}
		}

		public int TipCountOfFriend
		{
			get
			{
				int count = 0;
				if (user != null)
				{
					if (Friends.Count > 0)
					{
						Friends.ForEach((dev) =>
						{
							count += dev.TipCount;
						});
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Negative values are stored as 0, and the callback fires only on a real change: setting
		/// -3 while the value is 0 raises nothing.
		/// </summary>
		public int TipCountOfSystem
		{
			get
			{
				return _tipCountOfSystem;
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				if (_tipCountOfSystem != value)
				{
					_tipCountOfSystem = value;
					OnCallBack(AirMsgType.TipCountOfSystemChanged, _tipCountOfSystem);
				}
			}
		}

		/// <summary>
		/// Builds a custom announcement that cannot be overwritten and can be resized, with
		/// localized text and a link to the help URL, and delivers it through OnCallBack.
		/// </summary>
		public void ShowNotPermissionsNotify()
		{
			AirNotify notify = new AirNotify();
			notify.ApkID = AirHelper.GarroVikSku;
			notify.Identifier = notify.ApkID;
			notify.Date = DateTime.Now;
			notify.Content = "GarroVik Android removing read permissions".LocalString();
			notify.Title = ResourcesHelper.GetString("Announcement");
			notify.LinkUrl = AirSetting.UrlDevice6xAuthorizeHelp;
			notify.AppInfo = new AppInfo { Name = SeldeVia.Common.GetApplicationName() };
			notify.NotifyType = AirNotifyType.Custom;
			notify.CanbeOverwritten = false;
			notify.AllowResizeWindow = true;
			OnCallBack(AirMsgType.SocketNotify, notify);
		}

		/// <summary>
		/// Same notice as ShowNotPermissionsNotify, but with the remote-access text.
		/// </summary>
		public void ShowNotRemoteAccessNotify()
		{
			AirNotify notify = new AirNotify();
			notify.ApkID = AirHelper.GarroVikSku;
			notify.Identifier = notify.ApkID;
			notify.Date = DateTime.Now;
			notify.Content = "GarroVik Android removing remote access".LocalString();
			notify.Title = ResourcesHelper.GetString("Announcement");
			notify.LinkUrl = AirSetting.UrlDevice6xAuthorizeHelp;
			notify.AppInfo = new AppInfo { Name = SeldeVia.Common.GetApplicationName() };
			notify.NotifyType = AirNotifyType.Custom;
			notify.CanbeOverwritten = false;
			notify.AllowResizeWindow = true;
			OnCallBack(AirMsgType.SocketNotify, notify);
		}

		/// <summary>
		/// Returns 1 when the server says the phone is bound and -30001 when it is not. Returns -1
		/// on a request error, an unparsable reply, a code other than 1 or a missing data object.
		/// The default id is sent when no user is signed in.
		/// </summary>
		public int CheckPhoneVerify()
		{
			int retCode = -1;
			String UserID = "DEFAULT_USER_ID";
			JObject jSonValues = new JObject();
			jSonValues.Add("user_id", Shares.User?.AccountId ?? UserID);
			byte[] data2 = AirHelper.GetEncryptArrayForParamQ(jSonValues.ToString(Formatting.None), AirCommon.Get_New_Key);
			ExecuteResult result = WebHelper.Share.PostData(AirSetting.UrlHasBindPhone, data2, 20, 1, true, false);
			if (result.NoError)
			{
				var parsed = JsonParser.ParseString(result.ToString());
				if (parsed != null)
				{
					if (parsed.GetInt("code") == 1) // 数字1为API接口返回撞都数据有效
					{
						var data3 = parsed.GetObject("data");
						if (data3 != null)
						{
							if (data3.GetBool("7bb_has_bind"))
							{
								retCode = 1;
							}
							else
							{
								retCode = -30001;
							}
						}
					}
				}
			}
			return retCode;
		}
		/// <summary>
		/// Codes: 3 offline, 4 empty or unparsable reply, 200 conversion failed, 9 no call infos; a
		/// failed fetch passes its code and message through, and an exception leaves
		/// ExecuteResult.Empty.
		/// </summary>
		public ExecuteResult GetCalllog(AirDevice dev, int inOffset, int inPcount, int calltype)
		{
			ExecuteResult ret = ExecuteResult.Empty;

			try
			{
				String ret_todo = "";
				CallLog callLog = null;
				ExecuteResult callret = GetDataFromPhone(dev, string.Format("/callLog?cmd=getlist&type={0}&offset={1}&pcount={2}&hasEntryKeys=1&hasName=1", calltype, inOffset, inPcount));
				if (callret.Code == 1)
				{
					ret_todo = callret.ToString();
					// Status is read again after the fetch, because the device can be marked
					// OffLine during or after it.
					if (dev.Status == AirDeviceStatus.OffLine)
					{
						ret.Code = 3;
						ret.Message = "Phone is offline.";
						Log.Information("Phone is offline.");
						goto End;
					}

					if (String.IsNullOrEmpty(ret_todo))
					{
						ret.Code = 4;
						ret.Message = "no result.";
						Log.Information("no result from phone.");
						goto End;
					}
					if (JsonParser.ParseString(ret_todo) == null)
					{
						ret.Code = 4;
						ret.Message = "no result.";
						Log.Information("no result from phone,other raw data:{value}", ret_todo);
						goto End;
					}

					callLog = CallLog.Convert(dev, ret_todo);
					if (callLog == null)
					{
						ret.Code = 200;
						ret.Message = "format result failed from phone.";
						Log.Information("format result failed from phone.");
						goto End;
					}
					if (callLog.CallInfos == null)
					{
						ret.Code = 9;
						ret.Message = "no callloginfo.";
						Log.Information("no callloginfo.");
						goto End;
					}

					// Contacts with a photo get a PictureItem keyed by the contact Identifier; the
					// image itself is loaded separately.
					foreach (var tmp in callLog.CallInfos)
					{
						if (tmp.HasPhoto)
						{
							PictureItem item = new PictureItem() { Key = tmp.PhoneContact.Identifier };
							tmp.PhoneContact.PictureItem = item;
						}
					}

					// An empty list is reported as 9, yet Value and Identifier are still set.
					if (callLog.CallInfos.Count == 0)
					{
						ret.Code = 9;
						ret.Message = "no callloginfo.";
					}

					// Device "D1" and calltype 2 give "D1_callLog2".
					callLog.Identifier = dev.DeviceID + "_callLog" + calltype;
					ret.Value = callLog;
				}
				else
				{
					ret.Code = callret.Code;
					ret.Message = callret.Message;
				}
			}
			catch (Exception er)
			{
				Log.Warning(er, "");
			}

			End:
			return ret;
		}

		public NSData GetPersonPhotoData(string key)
		{
			NSData retData = null;
			// Returns null when the key is not cached.
			if (dataCache.ContainsKey(key))
			{
				retData = dataCache[key];
			}
			return retData;
		}

		public void RemovePersonPhotoData(string key)
		{
			if (dataCache.ContainsKey(key))
			{
				dataCache.Remove(key);
			}
		}

		/// <summary>
		/// The cache key is DeviceID plus the number, so "D1" and "555" give "D1555". A hit saves
		/// to saveFile when one is given and calls back on the caller's thread. A miss starts a
		/// named background thread that checks the cache once more and calls back only if it finds
		/// the data.
		/// </summary>
		public void GetPersonPhotoData(AirDevice dev, string phoneNumber, string saveFile, Action<NSData,string> callBack)
		{
			string id = dev.DeviceID + phoneNumber;
			var imgData = GetPersonPhotoData(id);
			if (imgData != null)
			{
				if (!string.IsNullOrEmpty(saveFile))
				{
					NSError error;
					imgData.Save(saveFile, false, out error);
				}
				callBack?.Invoke(imgData, phoneNumber);
				return;
			}

			ThreadManager.Shares.Start(string.Format("GetPersonPhotoData  {0}-{1}", phoneNumber, dev.DeviceID), () =>
			{
				var imgData2 = GetPersonPhotoData(id);
				if (imgData2 != null)
				{
					// On the background path the data is written only over a file that already
					// exists.
					if (File.Exists(saveFile))
					{
						NSError error;
						imgData2.Save(saveFile, false, out error);
					}
					callBack?.Invoke(imgData2, phoneNumber);
					return;
				}
			}, null);
		}
	}
}
