/*
 * Gathers usage, push, device-operation and error statistics on this machine and reports them to
 * the server over HTTP, mostly with AirHelper-encrypted payloads. Two delivery paths exist. In the
 * first, AddTask queues a handler with its data, and one background thread (ThreadSendCommonData)
 * drains the queue, re-queuing failed tasks a limited number of times; the static Send*Stat
 * methods that take an object are the handlers for this path. In the second, push statistics are
 * stored as JSON rows in the shared ActionCollectDB. Once more than 20 rows exist, or when a send
 * is forced, BatchSendPushStat uploads up to 100 rows and deletes them only after the server
 * replies with code 1.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;
using quameVik.Device;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Data;
using GarroVik;

namespace quameVik.Android
{
	public class AirDataCollector
	{
		private static AirDataCollector mInstance = null;
        private static object mInstanceLocker = new object();

		/// <summary>
		/// Every read takes the lock, so at most one instance is created. If the constructor
		/// throws, the error is logged and null is returned, and the next read tries to create it
		/// again.
		/// </summary>
		public static AirDataCollector Instance
		{
			get
			{
				lock (mInstanceLocker)
				{
					if (mInstance == null)
					{
						try
						{
							mInstance = new AirDataCollector();
						}
						catch (Exception ex)
						{
							Common.LogException(ex.ToString(), "AirSocket.Instance");
						}
					}
				}

				return mInstance;
			}

		}

		/// <summary>
		/// Pending tasks for the common worker thread. The queue object is also the lock that
		/// guards mCommonDataCollectThread, so enqueuing and deciding whether a worker is running
		/// happen as one step.
		/// </summary>
		Queue<AirDataCollectorCommonTask> mTasks = new Queue<AirDataCollectorCommonTask>();
		/// <summary>
		/// Shared store of serialized push-stat rows; AddToStatDB writes to it and
		/// BatchSendPushStat reads and deletes from it.
		/// </summary>
		ActionCollectDB mPushStatDB = ActionCollectDB.GetInstance();

		Thread mCommonDataCollectThread;
		Thread mPushStaThread;

		private AirDataCollector()
		{
			
		}

		/// <summary>
		/// Wraps the handler and data in a task and makes sure a worker thread is running. A new
		/// thread starts only when none exists or the last one has stopped, so several calls in a
		/// row still share one worker.
		/// </summary>
		public void AddTask(AirDataCollectorTaskHandler handler, object objData)
		{
			try
			{
				AirDataCollectorCommonTask task = new AirDataCollectorCommonTask(handler, objData);
				
				lock (mTasks)
				{
					mTasks.Enqueue(task);

					if (mCommonDataCollectThread == null || mCommonDataCollectThread.ThreadState == ThreadState.Stopped)
					{
						mCommonDataCollectThread = new Thread(ThreadSendCommonData);
						mCommonDataCollectThread.IsBackground = true;
						mCommonDataCollectThread.Start();
					}
				}
				
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirDataCollector.AddTask");
			}
		}

		/// <summary>
		/// Worker loop. Each pass dequeues one task under the lock, runs its handler outside the
		/// lock, and re-queues it at the back if the handler returns false.
		/// </summary>
		void ThreadSendCommonData()
		{
			try
			{
				while (true)
				{
					try
					{
						AirDataCollectorCommonTask task;
						lock (mTasks)
						{
							// The thread field is cleared inside the same lock AddTask uses, so a
							// task enqueued after this check always finds the field null and
							// starts a fresh worker instead of being left in the queue.
							if (mTasks.Count == 0)
							{
								mCommonDataCollectThread = null;
								break;
							}
							task = mTasks.Dequeue();
						}

						// Only retried tasks are delayed, by one second each, so first attempts
						// run without waiting.
						if (task.CurrentRetry > 0)
						{
							Thread.Sleep(1000);
						}

						bool blnResult = task.Handler(task.Data);

						// A failing task is re-queued while CurrentRetry is below 10, and each
						// failure adds one to it. A task that reaches 10 is dropped without being
						// logged. A handler that throws is caught by the inner catch and is not
						// retried.
						if (!blnResult && task.CurrentRetry < 10)
						{
							task.CurrentRetry++;
							lock (mTasks)
							{
								mTasks.Enqueue(task);
							}
						}
					}
					catch (Exception ex)
					{
						Common.LogException(ex.ToString(), "AirDataCollector.SendCommonDataInnner");
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirDataCollector.SendCommonDataOuter");
			}
		}

		#region Push Stat

		/// <summary>
		/// Sends a batch as a single JSON array. The upper-cased encrypted text is posted to
		/// UrlPushStat, passing 30 to WebHelper.PostData. The reply is decrypted, and the method
		/// returns true only when it parses to an object whose "code" equals 1. Any exception,
		/// including a non-numeric "code", is logged and gives false.
		/// </summary>
		public bool SendPushStat(List<JsonObject> lstStatItems)
		{
			try
			{
				JsonArray jsonArray = new JsonArray();

				foreach (JsonObject item in lstStatItems)
				{
					jsonArray.Add(item);
				}

				string strJson = JsonParser.SaveString(jsonArray);
				strJson = AirHelper.GetEncryptString(strJson).ToUpper();
				string strResult = WebHelper.PostData(AirSetting.UrlPushStat, 30, strJson);
				strResult = AirHelper.GetDescryptString(strResult);

				JsonObject jsonResult = JsonParser.ParseString(strResult);
				if (jsonResult != null && jsonResult.ContainsKey("code"))
				{
					long lngCode = (long)(jsonResult["code"] as JsonNumber).Value;
					if (lngCode == 1)
					{
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirDataCollector.SendPushStat");
			}

			return false;
		}

		/// <summary>
		/// Records a push message received from a phone. It returns null without storing anything
		/// when dictPush has no "msg" key or push stats are turned off in config. Otherwise the
		/// returned object holds whatever fields were added before any exception.
		/// </summary>
		public JsonObject AddReceiveMsgPushStat(JsonObject dictPush, JsonObject dictMsg, AirPushState pushState, string strErrorInfo, int intPackageLength)
		{
			if (!dictPush.ContainsKey("msg") || !AirConfig.GetInstance().EnableSendPushStat)
			{
				return null;
			}

			JsonObject dictItem = new JsonObject();

			try
			{
				// A missing or non-numeric "etype" leaves intEType at 0. For example, "7" gives 7,
				// and absent gives "" and then 0.
				string strETypeTemp = dictMsg.ContainsKey("etype") ? dictMsg["etype"].ToString() : string.Empty;
				int intEType = 0;
				int.TryParse(strETypeTemp, out intEType);
                dictItem.Add("key", AirSocket.Instance.GetAcctKey());
				dictItem.Add("device_id",AirSocket.Instance.DeviceID);
				dictItem.Add("account_id",AirSocket.Instance.User.ID);
				dictItem.Add("event_type",Convert.ToInt32(pushState));
				dictItem.Add("network",0);
				dictItem.Add("app_ver",quameVik.CoreFoundation.Common.GetSoftVersion());
				dictItem.Add("package_size",intPackageLength);
				dictItem.Add("err_code",0);
				dictItem.Add("err_info",strErrorInfo);
				dictItem.Add("event_time",DateTimeHelper.ToUnixEpoch(DateTime.Now));
				dictItem.Add("wifi_ssid",string.Empty);
				dictItem.Add("from",dictMsg.ContainsKey("deviceid") ? dictMsg["deviceid"].ToString() : string.Empty);
				dictItem.Add("from_type","phone");
				dictItem.Add("to",AirSocket.Instance.DeviceID);
				dictItem.Add("to_type","mac");
				// A missing "mid" is recorded as 0. When it is present, it must be a JsonNumber or
				// the cast throws and the remaining fields are skipped.
				dictItem.Add("mid",dictPush.ContainsKey("mid") ? (long)(dictPush["mid"] as JsonNumber).Value : 0);
				dictItem.Add("pub_key",dictMsg.ContainsKey("pkey") ? dictMsg["pkey"].ToString() : string.Empty);
				dictItem.Add("bid",dictMsg.ContainsKey("bid") ? dictMsg["bid"].ToString() : string.Empty);
				dictItem.Add("etype",intEType);
				dictItem.Add("ptype",dictMsg.ContainsKey("ptype") ? dictMsg["ptype"].ToString() : string.Empty);

				AddToStatDB(JsonParser.SaveString(dictItem));
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirDataCollector.AddReceiveMsgPushStat");
			}

			return dictItem;
		}

		/// <summary>
		/// Records a message this PC sends to a phone, the mirror of AddReceiveMsgPushStat. The
		/// direction fields are reversed ("pc" to "phone"), the caller supplies the error code, and
		/// "mid" is always 0.
		/// </summary>
		public JObject AddSendMsgPushStat(JObject dictMsg, JObject dictBody, AirPushState pushState, 
                                          string strErrorInfo, int intErrorCode, string strToDeviceID)
		{
			if (!AirConfig.GetInstance().EnableSendPushStat)
			{
				return null;
			}

			JObject dictItem = new JObject();

			try
			{
				JToken strEType = string.Empty;
				dictMsg.TryGetValue("etype", out strEType);
				int intEType = 0;
				// TryGetValue always assigns its out parameter and leaves it null when "etype" is
				// missing, which is why null is turned into "" before parsing.
				int.TryParse(strEType == null ? "" : strEType.ToString(), out intEType);

				dictItem.Add("key",AirSocket.Instance.GetAcctKey());
				dictItem.Add("device_id",AirSocket.Instance.DeviceID);
				dictItem.Add("account_id",AirSocket.Instance.User.ID);
				dictItem.Add("event_type",Convert.ToInt32(pushState));
				dictItem.Add("network",0);
				dictItem.Add("app_ver",quameVik.CoreFoundation.Common.GetSoftVersion());
				// The package size is the character length of dictMsg's default JSON text, not a
				// byte count of what was sent.
				dictItem.Add("package_size",dictMsg.ToString().Length);
				dictItem.Add("err_code",intErrorCode);
				dictItem.Add("err_info",strErrorInfo);
				dictItem.Add("event_time",DateTimeHelper.ToUnixEpoch(DateTime.Now));
				dictItem.Add("wifi_ssid",string.Empty);
				dictItem.Add("from",AirSocket.Instance.DeviceID);
				dictItem.Add("from_type","pc");
				dictItem.Add("to",strToDeviceID);
				dictItem.Add("to_type","phone");
				dictItem.Add("mid",0);

				// The string.Empty initializer is always overwritten by the out parameter, so a
				// missing "pub_key" (and likewise "bid" and "ptype" below) is added as null rather
				// than as an empty string.
				JToken strPubKey = string.Empty;
				dictBody.TryGetValue("pub_key", out strPubKey);
				dictItem.Add("pub_key", strPubKey);
                
                JToken strBid = string.Empty;
				dictMsg.TryGetValue("bid", out strBid);
                dictItem.Add("bid", strBid);

				dictItem.Add("etype", intEType);

				JToken strPType = string.Empty;
				dictMsg.TryGetValue("ptype", out strPType);
				dictItem.Add("ptype", strPType);

				AddToStatDB(dictItem.ToString());
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirDataCollector.AddSendMsgPushStat");
			}

			return dictItem;
		}

		/// <summary>
		/// Stores one serialized stat row. Once the store holds more than 20 rows, it starts a
		/// non-forced batch upload. For example, adding the 21st row triggers a send, and the batch
		/// thread checks the count again itself.
		/// </summary>
		void AddToStatDB(string strJson)
		{
			try
			{
				mPushStatDB.AddRow(strJson);

				if (mPushStatDB.GetCount() > 20)
				{
					StartPushStatThread(false);
				}
			}
			catch (Exception ex)
			{

				Common.LogException(ex.ToString(), "AirDataCollector.AddToStatDB");
			}
		}

		/// <summary>
		/// Starts a batch upload only if no upload thread exists or the previous one has stopped;
		/// otherwise the call does nothing. Passing true makes the thread send even when 20 or
		/// fewer rows are stored.
		/// </summary>
		public void StartPushStatThread(bool blnMustSend)
		{
			try
			{
				if (mPushStaThread == null || mPushStaThread.ThreadState == ThreadState.Stopped)
				{
					mPushStaThread = new Thread(BatchSendPushStat);
					mPushStaThread.IsBackground = true;
					mPushStaThread.Start(blnMustSend);
				}

			}
			catch (Exception ex)
			{

				Common.LogException(ex.ToString(), "AirDataCollector.StartPushStatThread");
			}
		}

		/// <summary>
		/// Serializes batch uploads so two threads never read and delete the same rows.
		/// </summary>
		object mAddLocker = new object();
		void BatchSendPushStat(object objIsSend)
		{
			// The argument arrives as a boxed bool, and its text ("True" or "False") is parsed
			// back. Null means a non-forced send.
			bool blnIsSend = objIsSend != null ? bool.Parse(objIsSend.ToString()) : false;

			lock (mAddLocker)
			{
				try
				{
					if (blnIsSend || mPushStatDB.GetCount() > 20)
					{
						List<JsonObject> lstStatItems = new List<JsonObject>();

						DataRow[] arrRows = mPushStatDB.GetAllRow();
						List<DataRow> lstDelRows = new List<DataRow>();
						foreach (DataRow row in arrRows)
						{
							// At most 100 rows go in one request. With 250 stored rows, 100 are
							// sent and, on success, deleted, and the other 150 wait until a later
							// AddToStatDB or forced start runs another batch.
							if (lstStatItems.Count == 100)
							{
								break;
							}
							JsonObject jsonTmp = JsonParser.ParseString(row["Json"].ToString());
							lstStatItems.Add(jsonTmp);
							lstDelRows.Add(row);
						}

						bool blnResult = SendPushStat(lstStatItems);
						if (blnResult)
						{
							// Only the rows that were actually sent are deleted, and only after
							// the server confirms. On failure all rows stay for the next attempt.
							mPushStatDB.DeleteRow(lstDelRows.ToArray());
						}
					}
				}
				catch (Exception ex)
				{
					Common.LogException(ex.ToString(), "AirDataCollector.BatchSendPushStat");
				}
			}
		}


		#endregion Push Stat

		#region Other Stat



		/// <summary>
		/// Cached delegate for the object overload of SendDeviceOpStat, created on first use and
		/// reused for later tasks.
		/// </summary>
		static AirDataCollectorTaskHandler mDeviceOpStatHandler;
		/// <summary>
		/// Flattens the operation details into an 11-string array whose order must match the
		/// indices read by SendDeviceOpStat(object), then queues it on the retry thread. user and
		/// dev must not be null. The two booleans become "1" or "0".
		/// </summary>
		public static void SendDeviceOpStat(string strType, bool blnResult, AirErrorCode stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote)
		{
			string strResult = blnResult ? "1" : "0";
			string strIsRemote = blnIsRemote ? "1" : "0";

			if (mDeviceOpStatHandler == null)
			{
				mDeviceOpStatHandler = new AirDataCollectorTaskHandler(SendDeviceOpStat);
			}

			Instance.AddTask(mDeviceOpStatHandler, new string[] { strType, strResult, user.ID , dev.Model, dev.DeviceID, 
				user.Account, ((int)stepCode).ToString(), strErrDesc, strIsRemote, dev.SDKApiLevel, dev.AppVersion });
		}
		/// <summary>
		/// Task handler that unpacks an object[] of {long start time, long duration, string type}.
		/// A wrong shape is logged and returns true, so the retry loop drops it. If a cast fails,
		/// for example because an int is boxed instead of a long, values already read are kept, the
		/// rest stay 0 or empty, and the request is still sent.
		/// </summary>
		public static bool SendPCStartUpStat(object objInfo)
		{
			long lngStartUpTime = 0;
			long lngUsingDuration = 0;
			string strType = string.Empty;
			
			try
			{
				object[] objTuple = objInfo as object[];
				if (objTuple == null || objTuple.Length != 3)
				{
					Common.LogException("para count error", "SendPCStartUpStat");
					return true;
				}

				lngStartUpTime = (long)objTuple[0];
				lngUsingDuration = (long)objTuple[1];
				strType = objTuple[2].ToString();
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "SendPCStartUpStat_object");
			}

			return SendPCStartUpStat(lngStartUpTime, lngUsingDuration, strType);
		}

		/// <summary>
		/// Reports a program start-up. The start time is Unix seconds, cast to int before
		/// conversion. The user id is "0" while the socket reports Invalid(). Exceptions give
		/// false, so a queued call is retried.
		/// </summary>
		public static bool SendPCStartUpStat(long lngStartUpTime,long lngUsingDuration, string strType)
		{
			try
			{
				DateTime dtStartUpTime = DateTimeHelper.FromUnixEpoch((int)lngStartUpTime);

				string strUid = "0";
				if (!AirSocket.Instance.Invalid())
				{
					strUid = AirSocket.Instance.User.ID;
				}

				// Arguments fill UrlStartUpStat's placeholders by position, so their order must
				// follow that template. In the date format, the quoted '%' and the literal digits
				// 20 put an already URL-encoded space between the date and the time.
				string url = string.Format(AirSetting.UrlStartUpStat, Common.GetMacAddress(), strUid, AirSocket.Instance.DeviceID, string.Empty
					, Common.GetIPAddress(), "mac", Common.getOSVersion(), Common.GetSoftVersion(),
					string.Empty, string.Empty, strType, AirHelper.Device_Type, Http.GetInstance().UrlEncode(Common.GetChannelID()),
					dtStartUpTime.ToString("yyyy-MM-dd'%'20HH:mm:ss"), lngUsingDuration.ToString(string.Empty));
				string strResult = WebHelper.GetString(url, 30);

				return IsStatSuccess(strResult);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirDataCollector.SendPCStartUpStat");
			}
			
			return false;
		}

		/// <summary>
		/// Shared success check for stat replies: true only when the text parses to an object with
		/// "code" equal to 1. A null parse or a missing key gives false. A non-numeric "code"
		/// throws into the caller's catch.
		/// </summary>
		static bool IsStatSuccess(string strResult)
		{
			JsonObject jsonResult = JsonParser.ParseString(strResult);
			if (jsonResult != null && jsonResult.ContainsKey("code"))
			{
				long lngCode = (long)(jsonResult["code"] as JsonNumber).Value;
				if (lngCode == 1)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Task handler for login stats. It expects five strings: status, connect time, remote
		/// flag, data and type. Null, wrong-length input and exceptions all return true, so only an
		/// unsuccessful server reply is retried.
		/// </summary>
		public static bool SendPCLoginStat(object objPara)
		{
			bool blnResult = true;
			
			try
			{
				if (objPara == null)
				{
					blnResult = true;
					return blnResult;
				}

				string[] strAryPara = objPara as string[];

				if (strAryPara == null || strAryPara.Length != 5)
				{
					if (strAryPara == null)
					{
						Common.LogException("SendPCLoginStat paras error! is null");
					}
					else if (strAryPara.Length != 5)
					{
						Common.LogException("SendPCLoginStat paras error! length error");
					}
		
					blnResult = true;
					return blnResult;
				}

				string strStatus = strAryPara[0];
				string strConnectTime = strAryPara[1];
				string strIsRemote = strAryPara[2];
				string strData = strAryPara[3];
				string strType = strAryPara[4];

				string url = string.Format(AirSetting.UrlPCStat, strIsRemote, strData, Common.GetIPAddress(), "mac",
					Common.getOSVersion(), Common.GetSoftVersion(), string.Empty, string.Empty, strStatus, strConnectTime, strType,
					AirHelper.Device_Type, Common.GetMacAddress());

				string strResult = WebHelper.GetString(url);

				blnResult = IsStatSuccess(strResult);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "Airsocket.SendPCLoginStat");
				blnResult = true;
			}

			return blnResult;
		}

		/// <summary>
		/// Task handler for device-link stats. It expects seven strings. Compact JSON is encrypted
		/// and placed into UrlLinkDeviceStat, and the reply is decrypted before IsStatSuccess. As
		/// in the other handlers, bad input and exceptions return true, so the task is not retried.
		/// </summary>
		public static bool SendLinkDeviceStat(object objPara)
		{
			bool blnResult = true;
			
			try
			{
				if (objPara == null)
				{
					blnResult = true;
					return blnResult;
				}

				string[] strAryPara = objPara as string[];

				if (strAryPara == null || strAryPara.Length != 7)
				{
					Common.LogException("SendLinkDeviceStat paras error!");
	
					blnResult = true;
					return blnResult;
				}

				string strType = strAryPara[0];
				string strStatus = strAryPara[1];
				string strConnectTime = strAryPara[2];
				string strIsRemote = strAryPara[3];
				string strData = strAryPara[4];
				string strAccountID = strAryPara[5];
				string strDeviceID = strAryPara[6];

				JObject objJson = new JObject();
				objJson.Add("account_id", strAccountID);
				objJson.Add("device_id", strDeviceID);
				objJson.Add("local_ip", Common.GetIPAddress());
				objJson.Add("os", "mac");
				objJson.Add("os_version", Common.getOSVersion());
				objJson.Add("app_version", Common.GetSoftVersion());
				objJson.Add("network", string.Empty);
				objJson.Add("wifi_ssid", string.Empty);
				objJson.Add("type", "1");
				objJson.Add("status", strStatus);
				objJson.Add("connect_time", strConnectTime);
				objJson.Add("is_remote", strIsRemote);
				objJson.Add("data", strData);
				objJson.Add("device_type", AirHelper.Device_Type);
				objJson.Add("unique_id", Common.GetMacAddress());
				
				string strJson = objJson.ToString(Newtonsoft.Json.Formatting.None);
				string strEncodedJson = AirHelper.GetEncryptString(strJson);

				string url = string.Format(AirSetting.UrlLinkDeviceStat, strEncodedJson);

				string strResult = WebHelper.GetString(url);
				strResult = AirHelper.GetDescryptString(strResult);
				blnResult = IsStatSuccess(strResult);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "Airsocket.SendPCStat");
				blnResult = true;
			}

			return blnResult;
		}
		/// <summary>
		/// Task handler paired with the static SendDeviceOpStat. Array positions 0–10 follow the
		/// order used when it was queued. The request passes the current user's SessionToken to
		/// WebHelper.GetString, so that user must be set when the task runs.
		/// </summary>
		public static bool SendDeviceOpStat(object objPara)
		{
			bool blnResult = true;
			
			try
			{ 
				
				if (objPara == null)
				{
					blnResult = true;
					return blnResult;
				}

				string[] strAryPara = objPara as string[];

				if (strAryPara == null || strAryPara.Length != 11)
				{
					Common.LogException("SendPCStat paras error!");
					
					blnResult = true;
					return blnResult;
				}

				string strType = strAryPara[0];
				string strStatus = strAryPara[1];
				string strAccountID = strAryPara[2];
				string strModel = strAryPara[3];
				string strDeviceID = strAryPara[4];
				string strMail = strAryPara[5];
				string strStepCode = strAryPara[6];
				string strErrorDesc = strAryPara[7];
				string strIsRemote = strAryPara[8];
				string strPhoneSDKApiLevel = strAryPara[9];
				string strPhoneAppVersion = strAryPara[10];

				JObject objJson = new JObject();
				objJson.Add("mail", strMail);
				objJson.Add("account_id", strAccountID);
				objJson.Add("type", strType);
				objJson.Add("status", strStatus);
				objJson.Add("local_ip", Common.GetIPAddress());
				objJson.Add("step_code", strStepCode);
				objJson.Add("err_desc", strErrorDesc);
				objJson.Add("is_remote", strIsRemote);

				objJson.Add("pc_os_version", Common.getOSVersion());
				objJson.Add("pc_app_version", Common.GetSoftVersion());
				objJson.Add("pc_mac", Common.GetMacAddress());
				objJson.Add("device_type", AirHelper.Device_Type);

				objJson.Add("phone_model", strModel);
				objJson.Add("phone_device_id", strDeviceID);
				objJson.Add("phone_os_version", strPhoneSDKApiLevel);
				objJson.Add("phone_app_version", strPhoneAppVersion);
				objJson.Add("addon_version", string.Empty);
				objJson.Add("event_time", DateTimeHelper.ToUnixEpoch(DateTime.Now));

				// Unlike the other handlers, this uses ToString's default formatting rather than
				// Formatting.None before encryption.
				string strPostData = objJson.ToString();
				string strEncryptPostData = AirHelper.GetEncryptString(strPostData);
				string url = string.Format(AirSetting.UrlPhoneOpStat, strEncryptPostData);

				string strResult = WebHelper.GetString(url, AirSocket.Instance.User.SessionToken);
				strResult = AirHelper.GetDescryptString(strResult);
				blnResult = IsStatSuccess(strResult);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "Airsocket.SendErrorStat");
				blnResult = true;
			}

			return blnResult;
		}



		/// <summary>
		/// Task handler for error reports. It expects nine strings: type, model, account id, device
		/// id, OS version, mail, error code, client description and server description. Only the
		/// IsStatSuccess result can return false; everything else returns true.
		/// </summary>
		public static bool SendErrorStat(object objPara)
		{
			bool blnResult = true;
			
			try
			{
				if (objPara == null)
				{
					blnResult = true;
					return blnResult;
				}

				string[] strAryPara = objPara as string[];

				if (strAryPara == null || strAryPara.Length != 9)
				{
					Common.LogException("SendErrorStat paras error!");
				
					blnResult = true;
					return blnResult;
				}

				string strType = strAryPara[0];
				string strModel = strAryPara[1];
				string strAccountID = strAryPara[2];
				string strDeviceID = strAryPara[3];
				string strOsVersion = strAryPara[4];
				string strMail = strAryPara[5];
				string strErrorCode = strAryPara[6];
				string strClientErrDes = strAryPara[7];
				string strServerErrDesc = strAryPara[8];

				JObject objJson = new JObject();
				objJson.Add("mail", strMail);
				objJson.Add("account_id", strAccountID);
				objJson.Add("type", strType);
				objJson.Add("local_ip", Common.GetIPAddress());
				objJson.Add("error_code", strErrorCode);
				objJson.Add("client_err_desc", strClientErrDes);
				objJson.Add("server_err_desc", strServerErrDesc);

				objJson.Add("device_type", AirHelper.Device_Type);
				objJson.Add("device_id", strDeviceID);
				objJson.Add("channel", Common.GetChannelID());
				objJson.Add("network", string.Empty);
				objJson.Add("os_version", Common.getOSVersion());
				objJson.Add("app_version", Common.GetSoftVersion());
				objJson.Add("event_time", DateTimeHelper.ToUnixEpoch(DateTime.Now));
				objJson.Add("unique_id", Common.GetMacAddress());

				string strPostData = objJson.ToString(Newtonsoft.Json.Formatting.None);
				string strEncryptPostData = AirHelper.GetEncryptString(strPostData);
				string url = string.Format(AirSetting.UrlErrorCollection, strEncryptPostData);

				string strResult = WebHelper.GetString(url, 30);
				strResult = AirHelper.GetDescryptString(strResult);
				blnResult = IsStatSuccess(strResult);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "Airsocket.SendErrorStat");
				blnResult = true;
			}

			return blnResult;
		}

		#endregion
	}

}
