/*
 * Queues statistics and log reports and sends them to remote endpoints on worker threads, with a
 * separate batched path for push-message statistics. Many public Send methods pack their arguments
 * into a string or object array in a fixed order and pass it to AddTask with a handler that reads
 * the same indices back, builds a JSON body or URL and calls WebHelper. ThreadWorker runs those
 * handlers from one shared queue and requeues a task whose handler returns false, up to 10 retries
 * about a second apart. Handlers return false only for replies they judge unsuccessful, and an
 * exception that escapes a handler drops its task. Push statistics instead go row by row into an
 * ActionCollectDB store; once it holds more than 20 rows, a background thread posts up to 100 of
 * them and deletes only the rows it sent. Other Send methods run synchronously and return their
 * result to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

using ActionCollectDB = quameVik.CoreFoundation.ActionCollectDB;

using SeldeVia;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	/// <summary>
	/// Lazily created singleton. Queued handlers run on threads started through ThreadManager, and
	/// push-stat batches run on their own background thread.
	/// </summary>
	public class AirDataCollector
	{
		private Thread threadCollect;
		/// <summary>
		/// FIFO of pending tasks shared by every worker thread. It is also its own lock object, and
		/// every Enqueue and Dequeue happens inside lock(queCollect).
		/// </summary>
		private Queue<AirDataCollectorCommonTask> queCollect;
		private static AirDataCollector _Instance = null;
		/// <summary>
		/// Persistent row store for push statistics: AddPushStat appends rows, and
		/// RunPushStatCollector reads, sends and deletes them.
		/// </summary>
		private ActionCollectDB actionPushStat;
		private static object Lock_ = new object();
		/// <summary>
		/// Most recently started push-stat thread. StartPushStatThread replaces it only when
		/// IsALiveExt reports it is no longer alive.
		/// </summary>
		private Thread m_thrPushStat;
		/// <summary>
		/// Serializes RunPushStatCollector, so two batch runs never read and delete the same rows
		/// at the same time.
		/// </summary>
		private Object lockPushStat;

		public static AirDataCollector Instance
		{
			get
			{
				// If the constructor throws, the exception is logged, _Instance stays null and
				// null is returned. The next access tries to construct again.
				lock (Lock_)
				{
					if (_Instance == null)
					{
						try
						{
							_Instance = new AirDataCollector();
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "Get AirDataCollector Instance Exception!");
						}
					}
				}
				return _Instance;
			}
		}

		/// <summary>
		/// Private, so Instance is the only path to an object. It binds the shared push-stat store
		/// once for the singleton's lifetime.
		/// </summary>
		private AirDataCollector()
		{
			queCollect = new Queue<AirDataCollectorCommonTask>();
			actionPushStat = ActionCollectDB.GetInstance();
			lockPushStat = new object();
		}

		/// <summary>
		/// The task is enqueued before a worker is started. The worker started afterwards therefore
		/// finds it even when all earlier workers have already exited. The handler's method name is
		/// passed to ThreadManager along with the worker entry point.
		/// </summary>
		public void AddTask(AirDataCollectorTaskHandler handler, object objData)
		{
			try
			{
				lock (queCollect)
				{
					queCollect.Enqueue(new AirDataCollectorCommonTask(handler, objData));
				}
				ThreadManager.Shares.Start(handler.Method.Name, new ThreadStart(ThreadWorker));
			}
			catch (ThreadStateException ex)
			{
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDataCollector - AddTask Exception - " + handler.Method.Name);
			}
		}

		/// <summary>
		/// Keeps running while the queue is non-empty, so a worker also carries every task it
		/// requeues for retry. The inner catch logs one handler's exception without ending the
		/// loop; only the outer catch ends this worker.
		/// </summary>
		private void ThreadWorker()
		{
			try
			{
				while (queCollect.Count > 0)
				{
					string strMethodName = "";
					try
					{
						AirDataCollectorCommonTask task;
						// Each AddTask starts a worker, so several may drain the queue together.
						lock (queCollect)
						{
							// Count was read outside the lock, so it is checked again here. A null
							// task just sends the loop back to test Count again.
							task = queCollect.Count > 0 ? queCollect.Dequeue() : null;
						}
						if (task != null)
						{
							// A task that has failed before waits about a second first. The
							// predicate never becomes true, so SpinUntil returns only when its
							// 1000 ms timeout expires, and this worker handles nothing else in the
							// meantime.
							if (task.CurrentRetry > 0)
								SpinWait.SpinUntil(() =>
								{
									return false;
								}, 1000);
							if (task.Handler != null)
							{
								strMethodName = task.Handler.Method.Name;
								Log.Debug("AirDataCollector - DequeueTask - {@method}", task.Handler.Method.Name);
								// A false result puts the task back at the end of the queue with
								// CurrentRetry raised by one. After the tenth retry it is dropped
								// without a log, so a task gets at most 11 attempts: the run at
								// CurrentRetry 0 fails and becomes 1, and so on, until a failure
								// at 10 is not requeued.
								if (!task.Handler(task.Data))
									if (task.CurrentRetry < 10)
									{
										task.CurrentRetry++;
										lock (queCollect)
										{
											queCollect.Enqueue(task);
										}
									}
							}
							else
							{
								// Only a null Handler leads here. Data is logged but not required,
								// because each handler handles null data itself.
								Log.Information("AirDataCollector - ThreadWorker - Method or Data is NULL! - {@nullMethod} - {@nullData}"
									, task.Handler == null, task.Data == null);
							}
						}
					}
					catch (Exception ex)
					{
						// An exception escaping a handler is logged with its method name, and the
						// task is not requeued. Only a false return earns a retry.
						Log.Warning(ex, "AirDataCollector - While Exception - " + strMethodName);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirDataCollector - ThreadWorker Exception");
			}
		}

		public void SendPushClickStat(string strPushID, string strAccountID, string strDeviceID, string strType)
		{
			// The order here must match the indices the private overload reads. The delegate below
			// binds to the object-parameter overload of the same name.
			string[] strs = new string[4] { strPushID, strAccountID, strDeviceID, strType };
			AddTask(new AirDataCollectorTaskHandler(SendPushClickStat), strs);
		}

		/// <summary>
		/// Returns true, so no retry, for null or wrongly shaped data, for a request that did not
		/// finish without error, and on exceptions. Only a reply that decrypts to a non-success
		/// status returns false and is retried.
		/// </summary>
		private bool SendPushClickStat(object a)
		{
			bool blnRes = true;
			try
			{
				if (a == null)
				{
					blnRes = true;
					return blnRes;
				}

				string[] strs = a as string[];
				if (strs == null || strs.Length != 4)
				{
					Log.Information("SendPushClickStat - Method or Data is NULL!");
					blnRes = true;
					return blnRes;
				}

				string strPushID = strs[0];
				string strAccountID = strs[1];
				string strDeviceID = strs[2];
				string strType = strs[3];

				//Post
				string strPostData = new JsonObject() {  {"account_id", strAccountID},
														 {"device_id", strDeviceID},
														 {"os_version", Common.GetMacOSVersion()},
														 {"app_version", Common.GetSoftVersion()},
														 {"type", strType},
														 {"token", strPushID},
														 {"sdk_api_level", 3.ToString()},
														 {"unique_id", AirSocket.Shares.UniqueID},
														 {"channel_id", Common.GetChannelID()}}.ToSaveString();
				strPostData = AirHelper.GetEncryptString(strPostData);
				string url = string.Format(AirSetting.UrlPushCollect, strPostData);

				ExecuteResult objResult = WebHelper.Share.GetString(url, AirSocket.Shares.SessionToken, 30, true, false);
				if (objResult.NoError)
				{
					string strResult = objResult.ToString();
					blnRes = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(strResult));
				}

				// The analytics event is recorded after the request whatever its result, but is
				// skipped if anything above threw.
				GoogleAnalyticsApi.TrackEvent("SendPushClickStat", "SendPushClickStat", "");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendStreamingLog Exception");
				blnRes = true;
			}
			return blnRes;
		}

		/// <summary>
		/// Queues one prepared query value, which the handler substitutes into UrlDialRecord
		/// unchanged.
		/// </summary>
		public void SendDialRecordLog(string q)
		{
			string[] strs = new string[1] { q };
			AddTask(new AirDataCollectorTaskHandler(SendDialRecordLog), strs);
		}

		/// <summary>
		/// There is no try/catch here. An exception, for example when the data is not a string
		/// array and strs is null, reaches ThreadWorker's catch and the task is dropped. A failed
		/// status code or an empty body returns false and is retried.
		/// </summary>
		private bool SendDialRecordLog(object a)
		{
			if (a == null)
			{
				return true;
			}
			string[] strs = a as string[];
			string q = strs[0];

			string url = string.Format(AirSetting.UrlDialRecord, q);
			ExecuteResult objResult = WebHelper.Share.GetString(url);
			if (objResult.Code == ResultCode.Success)
			{
				string strResult = objResult.ToString();
				if (strResult.IsNotEmpty())
				{
					// The reply is decrypted with SeldeVia.Common.Get_New_Key passed explicitly.
					// Other replies in this class use the one-argument GetDecryptString.
					strResult = AirHelper.GetDecryptString(strResult, SeldeVia.Common.Get_New_Key);
					return JSonHelper.IsStatSuccess(strResult);
				}
			}
			return false;
		}
		public void SendStreamingLog(string q)
		{
			string[] strs = new string[1] { q };
			AddTask(new AirDataCollectorTaskHandler(SendStreamingLog), strs);
		}

		/// <summary>
		/// Same flow as SendDialRecordLog, but against UrlStreamingLog, and the reply is checked as
		/// plain text without decrypting.
		/// </summary>
		private bool SendStreamingLog(object a)
		{
			if (a == null)
			{
				return true;
			}
			string[] strs = a as string[];
			string q = strs[0];

			string url = string.Format(AirSetting.UrlStreamingLog, q);
			ExecuteResult objResult = WebHelper.Share.GetString(url);
			if (objResult.Code == ResultCode.Success)
			{
				string strResult = objResult.ToString();
				if (strResult.IsNotEmpty())
				{
					return JSonHelper.IsStatSuccess(strResult);
				}
			}
			return false;
		}

		public void SendAirMirrorStat(string accoutId, string deviceId, string deviceType, long startTime, long endTime, long connectTime, long useTime, string disconnectReason
			, long totalSize, long totalFrame, long highestRate, int forwardType)
		{
			// Every numeric argument is converted to its default string form, so the whole record
			// travels as a string[12]. Positions must stay aligned with the handler below.
			string[] strs = new string[12] { accoutId, deviceId, deviceType, startTime.ToString(), endTime.ToString(), connectTime.ToString(), useTime.ToString(), disconnectReason
				, totalSize.ToString(), totalFrame.ToString(), highestRate.ToString(), forwardType.ToString() };
			AddTask(new AirDataCollectorTaskHandler(SendAirMirrorStat), strs);
		}
		/// <summary>
		/// Only a success code with a non-empty body can produce false. A failed request, an empty
		/// body, bad input or an exception all return true, so a retry happens only when the
		/// server's status says failure.
		/// </summary>
		private bool SendAirMirrorStat(object a)
		{
			bool blnRes = true;
			try
			{
				if (a == null)
				{
					blnRes = true;
					return blnRes;
				}

				string[] strs = a as string[];
				if (strs == null || strs.Length != 12)
				{
					Log.Information("SendForwardClientStat - Method or Data is NULL!");
					blnRes = true;
					return blnRes;
				}

				string accoutId = strs[0];
				string deviceId = strs[1];
				string deviceType = strs[2];
				string startTime = strs[3];
				string endTime = strs[4];
				string connectTime = strs[5];
				string useTime = strs[6];
				string disconnectReason = strs[7];
				string totalSize = strs[8];
				string totalFrame = strs[9];
				string highestRate = strs[10];
				string forwardType = strs[11];

				// app_version is sent empty. language is read when the handler runs, not when the
				// task was queued.
				JsonObject post = new JsonObject() {  {"account_id", accoutId},
													  {"device_type", deviceType},
													  {"unique_id", AirSocket.Shares.UniqueID},
													  {"device_id", deviceId},
													  {"app_version", ""},
													  {"start_ts", startTime},
													  {"end_ts", endTime},
													  {"connect_time", connectTime},
													  {"use_time", useTime},
													  {"disconnect_reason", disconnectReason},
													  {"total_size", totalSize},
													  {"total_frame", totalFrame},
													  {"highest_rate", highestRate},
													  {"language", AirConfig.Shares.CurrentUILanguage },
													  { "forward_type", forwardType} };
				// The record is wrapped as the only element of a "data" array and posted
				// unencrypted.
				var obj = new JsonArray(){ post };
				var dict = new JsonObject()
				{
					{"data",obj}
				};
				var textPost = dict.ToSaveString();
				ExecuteResult objResult = WebHelper.Share.PostDataForTextHtml(AirSetting.UrlForwardClient, textPost, 20);
				if (objResult.Code == ResultCode.Success)
				{
					string strResult = objResult.ToString();
					if (strResult.IsNotEmpty())
					{
						return JSonHelper.IsStatSuccess(strResult);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendStreamingLog Exception");
				blnRes = true;
			}
			return blnRes;
		}

		/// <summary>
		/// Runs synchronously; RunPushStatCollector deletes rows only when this returns true. A
		/// failed request, an empty reply or an exception returns false, so the rows stay stored
		/// for a later batch.
		/// </summary>
		public bool SendPushStat(List<JsonObject> lstStatItems)
		{
			try
			{
				JsonArray dictArray = new JsonArray();
				foreach (var item in lstStatItems)
				{
					dictArray.Add(item);
				}

				string strJson = dictArray.ToSaveString();
				// The encrypted text is upper-cased before it is posted.
				strJson = AirHelper.GetEncryptString(strJson).ToUpper();
				ExecuteResult objResult = WebHelper.Share.PostDataForTextHtml(AirSetting.UrlPushStat, strJson, 20);
				if (objResult.Code == ResultCode.Success)
				{
					string strResult = objResult.ToString();
					if (strResult.IsNotEmpty())
					{
						strResult = AirHelper.GetDecryptString(strResult);
						return JSonHelper.IsStatSuccess(strResult);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPushStat Exception");
			}
			return false;
		}

		/// <summary>
		/// Returns null when dictPush has no push_id. Otherwise it returns the item, which stays
		/// empty when no configuration flag allows this state. An allowed item is serialized and
		/// handed to AddPushStat for batching.
		/// </summary>
		public JsonObject AddReceiveMsgPushStat(JsonObject dictPush, JsonObject dictMsg, AirPushState pushState, string strErrorInfo, int intPackageLength)
		{
			JsonObject dictStatItem = new JsonObject();
			try
			{
				if (!dictPush.ContainsKey("push_id"))
                    return null;
				// Check client support
				if (AirConfig.Shares.EnableSendPushStat || (AirConfig.Shares.EnableSendSuccesPushStat && (pushState == AirPushState.DecryptSuccess || pushState == AirPushState.RecvSuceess)) || (AirConfig.Shares.EnableSendFailPushStat && pushState == AirPushState.DecryptFail))
				{
					string msgIDString = dictMsg.ContainsKey("msg_id") ? dictMsg["msg_id"].ToString() : "";
					int msgID = 0;
					// A missing or non-numeric msg_id leaves msgID at 0; for example "abc" gives
					// 0.
					int.TryParse(msgIDString, out msgID);

					dictStatItem.Add("dev_key", AirSocket.Shares.GetAcctKey());
					dictStatItem.Add("device_id", AirSocket.Shares.DeviceID);
					dictStatItem.Add("account_id", AirSocket.Shares.User.AccountId);
					dictStatItem.Add("res", (int)pushState);
					dictStatItem.Add("delay", 0);
					dictStatItem.Add("app_version", SeldeVia.Common.GetSoftVersion());
					dictStatItem.Add("data_len", intPackageLength);
					dictStatItem.Add("error_code", 0);
					dictStatItem.Add("error_info", strErrorInfo);
					dictStatItem.Add("report_ts", DateTimeHelper.CurrentUnixSeconds);
					dictStatItem.Add("channel", "");
					dictStatItem.Add("req_time", dictMsg.ContainsKey("req_time") ? dictMsg["req_time"].ToString() : "");
					dictStatItem.Add("os_type", "Mac OS");
					dictStatItem.Add("from_device_id", AirSocket.Shares.DeviceID);
					dictStatItem.Add("client_type", AirConstants.Text.Client);
					// push_id must be a JsonNumber. Any other value makes the as cast yield null
					// and the .Value access throw. The catch logs that, AddPushStat is skipped,
					// and the partly filled item is returned.
					dictStatItem.Add("push_id", dictPush.ContainsKey("push_id") ? (long)((dictPush["push_id"] as JsonNumber).Value) : 0);
					dictStatItem.Add("cmd", dictMsg.ContainsKey("cmd") ? dictMsg["cmd"].ToString() : "");
					dictStatItem.Add("send_level", dictMsg.ContainsKey("send_level") ? dictMsg["send_level"].ToString() : "");
					dictStatItem.Add("msg_id", msgID);
					dictStatItem.Add("client_time", dictMsg.ContainsKey("client_time") ? dictMsg["client_time"].ToString() : "");
					AddPushStat(dictStatItem.ToSaveString());
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AddReceiveMsgPushStat Exception");
			}
			return dictStatItem;
		}

		/// <summary>
		/// Counterpart for outgoing messages, built with Newtonsoft types. Allowed states are
		/// SendSuccess, SendFailed and PreSend, each behind its own flag. The item is returned even
		/// after an exception, partly filled in that case.
		/// </summary>
		public JObject AddSendMsgPushStat(JObject dictMsg, JObject dictBody, AirPushState pushState, string strErrorInfo, int intErrorCode, string strToDeviceID)
		{
			JObject dictStatItem = new JObject();
			try
			{
				if (AirConfig.Shares.EnableSendPushStat || (AirConfig.Shares.EnableSendSuccesPushStat && pushState == AirPushState.SendSuccess)
					|| (AirConfig.Shares.EnableSendFailPushStat && pushState == AirPushState.SendFailed)
					|| (AirConfig.Shares.EnablePreSendSuccesPushStat && pushState == AirPushState.PreSend))
				{
					// The string.Empty start values never survive, because TryGetValue must assign
					// its out parameter. A missing key gives null, which the ?. guards for msg_id
					// and which is added as-is for cmd, send_level and client_time.
					JToken msg_id = string.Empty;
					dictMsg.TryGetValue("msg_id", out msg_id);

					int msgID = 0;
					int.TryParse(msg_id?.ToString(), out msgID);
					dictStatItem.Add("dev_key", AirSocket.Shares.GetAcctKey());
					dictStatItem.Add("device_id", AirSocket.Shares.DeviceID);
					dictStatItem.Add("account_id", AirSocket.Shares.User.AccountId);
					dictStatItem.Add("res", (int)pushState);
					dictStatItem.Add("delay", 0);
					dictStatItem.Add("app_version", SeldeVia.Common.GetSoftVersion());
					// data_len is the length of dictMsg's default ToString text. Newtonsoft
					// indents that text, so whitespace counts toward the length.
					dictStatItem.Add("data_len", dictMsg.ToString().Length);
					dictStatItem.Add("error_code", intErrorCode);
					dictStatItem.Add("error_info", strErrorInfo);
					dictStatItem.Add("report_ts", DateTimeHelper.CurrentUnixSeconds);
					dictStatItem.Add("channel", "");
					dictStatItem.Add("req_time", AirSocket.Shares.DeviceID);
					dictStatItem.Add("os_type", "Mac OS");
					dictStatItem.Add("to_device_id", strToDeviceID);
					dictStatItem.Add("client_type", "Mac OS");
					dictStatItem.Add("push_id", 0);

					JToken appCmd = string.Empty;
					dictBody.TryGetValue("cmd", out appCmd);
					dictStatItem.Add("cmd", appCmd);
					JToken sendLevel = string.Empty;
					dictMsg.TryGetValue("send_level", out sendLevel);
					dictStatItem.Add("send_level", sendLevel);
					dictStatItem.Add("msg_id", msgID);
					JToken sendTime = string.Empty;
					dictMsg.TryGetValue("client_time", out sendTime);
					dictStatItem.Add("client_time", sendTime);

					// Stored as indented JSON text; RunPushStatCollector later parses it back with
					// JsonParser.
					AddPushStat(dictStatItem.ToString());
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AddSendMsgPushStat Exception");
			}

			return dictStatItem;
		}

		/// <summary>
		/// The row is persisted first, then the count is checked. The row that takes the store past
		/// 20, the 21st, starts a non-forced batch, and each later add tries again.
		/// StartPushStatThread ignores a request while a batch thread is alive.
		/// </summary>
		private void AddPushStat(string str)
		{
			try
			{
				actionPushStat.AddRow(str);

				if (actionPushStat.GetCount() > 20)
				{
					StartPushStatThread(false);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AddPushStat Exception");
			}
		}

		/// <summary>
		/// blnMustSend true makes the batch run even with 20 rows or fewer. While an earlier thread
		/// is alive the call does nothing, and a forced request is not remembered. The thread is a
		/// background thread, so it does not keep the process running.
		/// </summary>
		public void StartPushStatThread(bool blnMustSend)
		{
			try
			{
				if (!m_thrPushStat.IsALiveExt())
				{
					m_thrPushStat = new Thread(RunPushStatCollector);
					m_thrPushStat.Name = "Thread-ThrPushStat";
					m_thrPushStat.IsBackground = true;
					m_thrPushStat.Start(blnMustSend);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Thread-ThrPushStat");
			}
		}

		private void RunPushStatCollector(object param)
		{
			// The flag arrives boxed, and bool.Parse reads its "True" or "False" text. A null
			// parameter counts as false.
			bool blnMustSend = (param != null && bool.Parse(param.ToString()));
			lock (lockPushStat)
			{
				try
				{
					// Checked again inside the lock, because an earlier batch may have drained the
					// store after this thread was started.
					if (blnMustSend || actionPushStat.GetCount() > 20)
					{
						List<JsonObject> lstItems = new List<JsonObject>();
						var rows = actionPushStat.GetAllRow();
						List<DataRow> delRows = new List<DataRow>();
						foreach (var item in rows)
						{
							// Batches are capped at 100 items. With 130 stored rows, the first 100
							// that parse are sent and the other 30 wait for the next trigger. A
							// row whose cContent does not parse is not added to delRows, so it
							// stays in the store.
							if (lstItems.Count == 100)
								break;
							var itemStr = item["cContent"].ToString();
							var itemObj = JsonParser.ParseString(itemStr);
							if (itemObj != null)
							{
								lstItems.Add(itemObj);
								delRows.Add(item);
							}
						}
						// Only the rows actually sent are deleted, and only after the server
						// reports success. On failure everything stays for a later attempt.
						if (this.SendPushStat(lstItems))
						{
							actionPushStat.DeleteRow(delRows.ToArray());
						}
					}
				}
				catch (ThreadAbortException abord)
				{
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "RunPushStatCollector Exception");
				}
			}
		}

		/// <summary>
		/// Expects an object[3] of boxed long, boxed long and a value whose text is the type. A
		/// wrong shape returns true without sending anything. Unboxing needs an exact long, so a
		/// boxed int throws; that is logged, and the call still sends with whatever was read,
		/// meaning zeros and an empty type.
		/// </summary>
		public bool SendPCStartUpStat(object objInfo)
		{
			long lngStartUpTime = 0;
			long lngUsingDuration = 0;
			string strType = string.Empty;
			try
			{
				object[] objPara = objInfo as object[];
				if (objPara == null || objPara.Length != 3)
				{
					Log.Information("SendPCStartUpStat - Method or Data error!");
					return true;
				}

				lngStartUpTime = (long)objPara[0];
				lngUsingDuration = (long)objPara[1];
				strType = objPara[2].ToString();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPCStartUpStat Exception!");
			}

			return SendPCStartUpStat(lngStartUpTime, lngUsingDuration, strType);
		}

		/// <summary>
		/// Synchronous report that returns false on exceptions, unlike the queued handlers. The
		/// start time goes through FromMilliseconds and is sent as yyyy-MM-dd HH:mm:ss.fff text.
		/// </summary>
		public bool SendPCStartUpStat(long lngStartUpTime, long lngUsingDuration, string strType)
		{
			try
			{
				DateTime dt = lngStartUpTime.FromMilliseconds();
				string strAccountID = AirConstants.Text.Zero;
				// Chooses the analytics label: "click" gives SendPCStat.Click, "finder" gives
				// SendPCStat.Finder, and anything else gives SendPCStat.Startup. The URL itself
				// receives the raw strType.
				string strType1 = strType.Compare("click") ? "SendPCStat.Click" : strType.Compare("finder") ? "SendPCStat.Finder" : "SendPCStat.Startup";
				// The account ID falls back to AirConstants.Text.Zero unless the socket is valid.
				if (!AirSocket.Shares.Invalid())
				{
					strAccountID = AirSocket.Shares.User.AccountId;
				}

				// The 15 arguments are positional, so their order must match the placeholders in
				// UrlStartUpStat. Only the account ID and the channel ID are URL-encoded here.
				string url = string.Format(AirSetting.UrlStartUpStat
					, new object[]{SeldeVia.Common.GetMacAddress()
						, WebHelper.Share.UrlEncode(strAccountID)
						, AirSocket.Shares.DeviceID
						, String.Empty
						, SeldeVia.Common.GetIPAddress()
						, AirConstants.Text.Client
						, SeldeVia.Common.GetMacOSVersion()
						, SeldeVia.Common.GetSoftVersion()
						, string.Empty
						, string.Empty
						, strType
						, AirHelper.Device_Type
						, WebHelper.Share.UrlEncode(SeldeVia.Common.GetChannelID())
						, dt.ToString("yyyy-MM-dd HH:mm:ss.fff")
						, lngUsingDuration.ToString("")});

				var result = WebHelper.Share.GetString(url).ToString();

				GoogleAnalyticsApi.TrackEvent(AirConstants.Text.SendPCStartUpStat.ToString(), strType1, "");
				// The raw reply is checked without decrypting, after the analytics event has
				// already been sent.
				return JSonHelper.IsStatSuccess(result);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPCStartUpStat Exception");
			}
			return false;
		}

		public bool SendAirMirrorScreenshot(Object json)
		{
			// Posts the JSON text as given. A non-string argument becomes null through the as
			// cast. The camera and login methods below follow the same pattern with their own
			// URLs.
			return JSonHelper.IsStatSuccess(WebHelper.Share.PostStringForJson(AirSetting.UrlAirMirrorScreenshot, json as string));
		}

		public bool SendAirMirrorCamera(Object json)
		{
			return JSonHelper.IsStatSuccess(WebHelper.Share.PostStringForJson(AirSetting.UrlAirMirrorCamera, json as string));
		}

		public bool SendLoginStat(Object json)
		{
			return JSonHelper.IsStatSuccess(WebHelper.Share.PostStringForJson(AirSetting.UrlNewLoginStat, json as string));
		}

		/// <summary>
		/// Synchronous and expects exactly nine strings. Null or wrongly sized input and exceptions
		/// all return true.
		/// </summary>
		public bool SendPCLoginStat(Object objPara)
		{
			bool blnRes = true;
			try
			{
				if (objPara == null)
				{
					blnRes = true;
					return blnRes;
				}

				string[] strs = objPara as string[];
				if (strs == null || strs.Length != 9)
				{
					if (strs == null)
						Log.Information("SendPCLoginStat - Method or Data is NULL!");
					else if (strs.Length != 9)
						Log.Information("SendPCLoginStat - Method or Data Length!");

					blnRes = true;
					return blnRes;
				}

				string m_strStatType = strs[0];
				string loginStat = strs[1];
				string deviceID = strs[2];
				string accountID = strs[3];
				string key = strs[4];
				string key_type = strs[5];
				string search_key = strs[6];
				string search_channel = strs[7];
				string isScan = strs[8];

				// The 17 arguments are positional and must match UrlPCStat's placeholders. Only
				// key_type is URL-encoded.
				string url = string.Format(AirSetting.UrlPCStat,
				new object[]{deviceID
						, accountID
						,  SeldeVia.Common.GetIPAddress()
						, AirConstants.Text.Client
						, SeldeVia.Common.GetMacOSVersion()
						, SeldeVia.Common.GetSoftVersion()
						, String.Empty
						, String.Empty
						, m_strStatType
						, loginStat
						, key
						, AirHelper.Device_Type
						, SeldeVia.Common.GetMacAddress()
						, WebHelper.Share.UrlEncode(key_type)
						, search_key
						, search_channel
						, isScan
				});
				// The raw, undecrypted reply decides the result. loginStat is parsed for the
				// analytics value, and non-numeric text gives 0.
				blnRes = JSonHelper.IsStatSuccess(WebHelper.Share.GetString(url).ToString());
				int res = 0;
				int.TryParse(loginStat, out res);
				GoogleAnalyticsApi.TrackEvent(AirConstants.Text.SendPCLoginStat, "SendPCLoginStat", "", res);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendPCLoginStat Exception");
				blnRes = true;
			}
			return blnRes;
		}

		/// <summary>
		/// Synchronous and expects exactly 13 strings, read here from index 1 onward. Bad input and
		/// exceptions return true.
		/// </summary>
		public bool SendLinkDeviceStat(Object objPara)
		{
			bool blnRes = true;
			try
			{
				if (objPara == null)
				{
					blnRes = true;
					return blnRes;
				}

				string[] strs = objPara as string[];
				if (strs == null || strs.Length != 13)
				{
					Log.Information("SendLinkDeviceStat - Method or Data is NULL!");
					blnRes = true;
					return blnRes;
				}

				string accessCode = strs[1];
				string responseCode = strs[2];
				string deviceID = strs[3];
				string accountID = strs[4];
				string key = strs[5];
				string channel = strs[6];
				string searchResult = strs[7];
				string searchKey = strs[8];
				string searchChannel = strs[9];
				string timeSpan = strs[10];
				string rootState = strs[11];
				// is_scan becomes "Deprecated" when the last entry is empty and
				// "SendPCStat.Finder" otherwise.
				string isScan = strs[12].IsEmpty() ? "Deprecated" : "SendPCStat.Finder";

				JObject dictBody1 = new JObject()
				{
					{"account_id", accountID},
					{"device_id", deviceID},
					{"ip", SeldeVia.Common.GetIPAddress()},
					{"client_type", AirConstants.Text.Client},
					{"os_version", SeldeVia.Common.GetMacOSVersion()},
					{"app_version", SeldeVia.Common.GetSoftVersion()},
					{"net_type", string.Empty},
					{"wifi_name", string.Empty},
					{"channel", channel},
					{"response_code", responseCode},
					{"key", key},
					{"device_type", AirHelper.Device_Type},
					{"mac", SeldeVia.Common.GetMacAddress()},
					{"client_device_type", "MacOS"},
					{"search_result", searchResult},
					{"search_key", searchKey},
					{"search_channel", searchChannel},
					{"root_status", rootState},
					{"is_scan", isScan}
				};
				// unique_id is added only when the access code differs from
				// AirConstants.Text.ServerResponseCode.
				if (!accessCode.Equals(AirConstants.Text.ServerResponseCode))
					dictBody1.Add("unique_id", AirSocket.Shares.UniqueID);
				// Compact JSON is encrypted and posted. The decrypted reply decides the result
				// only when the post succeeded; otherwise the result stays true.
				string strEncrypt = AirHelper.GetEncryptString(dictBody1.ToString(Formatting.None));
				string url = string.Format(AirSetting.UrlLinkDeviceStat);
				ExecuteResult objResult = WebHelper.Share.PostDataForTextHtml(url, strEncrypt, 20);

				if (objResult.Code == ResultCode.Success)
				{
					blnRes = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(objResult.ToString()));
				}
				// responseCode must be numeric. int.Parse throws otherwise, but only after the
				// post, so the report is already sent and the catch returns true.
				GoogleAnalyticsApi.TrackEvent(AirConstants.Text.ForwardProxy, ((AirErrorCode)int.Parse(responseCode)).ToString(), "");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendForwardClientStat Exception");
				blnRes = true;
			}
			return blnRes;
		}

		/// <summary>
		/// Synchronous and expects nine strings. The encrypted compact JSON is substituted into
		/// UrlErrorCollection, and a non-empty reply is decrypted and checked.
		/// </summary>
		public bool SendErrorStat(Object objPara)
		{
			bool blnRes = true;
			try
			{
				if (objPara == null)
				{
					blnRes = true;
					return blnRes;
				}

				string[] strs = objPara as string[];
				if (strs == null || strs.Length != 9)
				{
					Log.Information("SendPCLoginStat - Method or Data is NULL!");
					blnRes = true;
					return blnRes;
				}

				string eventName = strs[0];
				string deviceType = strs[1];
				string accountID = strs[2];
				string deviceID = strs[3];
				string channel = strs[4];
				string exceptionType = strs[5];
				string exceptionAction = strs[6];
				string exceptionDescription = strs[7];
				string other_info = strs[8];
				string appVersion = SeldeVia.Common.GetSoftVersion();
				var dictBody = new JObject()
				{
					{"channel", channel},
					{"account_id", accountID},
					{"event_name", eventName},
					{"client_ip", SeldeVia.Common.GetIPAddress()},
					{"exception_type", exceptionType},
					{"exception_action", exceptionAction},
					{"exception_description", exceptionDescription},
					{"device_type", AirHelper.Device_Type},
					{"device_id", deviceID},
					{"channel_id", SeldeVia.Common.GetChannelID()},
					{"client_device_type", SeldeVia.Common.GetMacOSVersion()},
					{"os_version", SeldeVia.Common.GetMacOSVersion()},
					{"app_version", appVersion},
					{"report_ts", DateTimeHelper.CurrentUnixSeconds},
					{"unique_id", AirSocket.Shares.UniqueID},
					{"other_info", other_info}
				};

				string strEncrypt = AirHelper.GetEncryptString(dictBody.ToString(Formatting.None));
				string url = string.Format(AirSetting.UrlErrorCollection, strEncrypt);

				var result = WebHelper.Share.GetString(url).ToString();
				if (!result.IsEmpty())
				{
					result = AirHelper.GetDecryptString(result);
					blnRes = JSonHelper.IsStatSuccess(result);
				}
				// exceptionAction is parsed as a number and cast to AirErrorCode for the analytics
				// label. Non-numeric text throws after the request and ends in the catch's true.
				GoogleAnalyticsApi.TrackEvent(AirConstants.Text.ERROR, ((AirErrorCode)int.Parse(exceptionAction)).ToString(), "");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendErrorStat Exception");
				blnRes = true;
			}

			return blnRes;
		}

		/// <summary>
		/// Reports an update step through SendDeviceOpStat as a failed, local SoftUpdate event with
		/// no device. An empty description is replaced by the step's enum name. blnIsUpdate true
		/// sends the report on its own thread instead of the queue.
		/// </summary>
		public void SendUpdateStat(UpdateSoftStatEnum stepCode, AirUser user, string strErrDesc, string softVersion = "")
		{
			SendDeviceOpStat(AirDeviceOpStatEnum.SoftUpdate, false, (int)stepCode, user, null,
				strErrDesc.IsEmpty() ? stepCode.ToString() : strErrDesc, false, true, softVersion);
		}

		public void SendDeviceOpStat(AirDeviceOpStatEnum deviceOpStat, bool blnResult, int stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, bool blnIsUpdate = false, string softVersion = "")
		{
			var strResult = blnResult ? "true" : "false";
			var strIsRemote = blnIsRemote ? "true" : "false";
			var strDeviceId = string.Empty;
			var strModel = string.Empty;
			var strAppVersion = string.Empty;
			// "Deprecated" marks the account, root state and addon fields when no user or device
			// is given.
			var strAccountId = "Deprecated";
			var strAccount = string.Empty;
			var strSDKApiLevel = string.Empty;
			var strRootState = "Deprecated";
			var strHasSuppert = "Deprecated";
			var Manufacturer = "";
			if (dev != null)
			{
				strDeviceId = dev.DeviceID;
				strModel = dev.Model;
				strAppVersion = dev.AppVersion;
				strSDKApiLevel = dev.SDKApiLevel;
				strRootState = ((int)dev.RootState).ToString();
				// Takes the first match: UseAddon gives "GooglePlay", HasSupportAddon gives
				// "true", IsRoot gives "false", and otherwise "NotSupport".
				strHasSuppert = dev.AirMirror.UseAddon ? "GooglePlay" : dev.AirMirror.HasSupportAddon ? "true" : dev.IsRoot ? "false" : "NotSupport";
				Manufacturer = dev.Manufacturer;
			}
			if (user != null)
			{
				strAccountId = user.AccountId;
				strAccount = user.Account;
			}
			// Fifteen entries whose positions the object overload reads back. The last two,
			// software version and manufacturer, are optional there.
			var paras = new string[]{
					((int)deviceOpStat).ToString(),
					strResult,
					strAccountId,
					strModel,
					strDeviceId,
					strAccount,
					stepCode.ToString(),
					strErrDesc,
					strIsRemote,
					strSDKApiLevel,
					strAppVersion,
					strRootState,
					strHasSuppert,
					softVersion,
					Manufacturer
					};
			// Update reports skip the queue. The handler runs once on a ThreadManager thread and
			// its result is ignored, so a false reply is never retried.
			if (blnIsUpdate)
				ThreadManager.Shares.Start("DeviceOpStat", () =>
				{
					SendDeviceOpStat(paras);
				});
			else
				AddTask(new AirDataCollectorTaskHandler(SendDeviceOpStat), paras);
		}

		/// <summary>
		/// Accepts 13 or more strings. Entries at index 13 and 14 are optional, and an empty
		/// software version falls back to the running client's version.
		/// </summary>
		public bool SendDeviceOpStat(Object objPara)
		{
			bool blnRes = true;
			try
			{
				if (objPara == null)
				{
					blnRes = true;
					return blnRes;
				}

				string[] strs = objPara as string[];
				if (strs == null || strs.Length < 13)
				{
					Log.Information("SendDeviceOpStat - Method or Data is NULL!");
					blnRes = true;
					return blnRes;
				}

				var deviceOpEvent = strs[0];
				var statType = strs[1];
				var accountID = strs[2];
				var deviceModel = strs[3];
				var deviceID = strs[4];
				var accoutName = strs[5];
				var stepCode = strs[6];
				var strErrDesc = strs[7];
				var strIsRemote = strs[8];
				var strApiLevel = strs[9];
				var strAppVer = strs[10];
				var strRootState = strs[11];
				var strHasSupportState = strs[12];

				var strAdditionSoftVer = "";
				var Manufacturer = "";
				if (strs.Length > 13)
				{
					strAdditionSoftVer = strs[13];
				}
				if (strs.Length > 14)
				{
					Manufacturer = strs[14];
				}

				if (strAdditionSoftVer.IsEmpty())
				{
					strAdditionSoftVer = SeldeVia.Common.GetSoftVersion();
				}

				// app_version carries the client's version, or the supplied one, while
				// soft_version carries the device's app version. The device model fills both
				// client_device_type and model.
				JObject dictBody1 = new JObject()
				{
					{"account_id", accountID},
					{"device_id", deviceID},
					{"ip", SeldeVia.Common.GetIPAddress()},
					{"client_type", AirConstants.Text.Client},
					{"app_version", strAdditionSoftVer},
					{"os_version", SeldeVia.Common.GetMacOSVersion()},
					{"soft_version", strAppVer},
					{"mac", SeldeVia.Common.GetMacAddress()},
					{"device_type", AirHelper.Device_Type},
					{"client_device_type", deviceModel},
					{"api_level", strApiLevel},
					{"manufacturer", Manufacturer},
					{"model", deviceModel},
					{"ext_info", string.Empty},
					{"report_ts", DateTimeHelper.CurrentUnixSeconds},
					{"is_remote", strIsRemote},
					{"err_desc", strErrDesc},
					{"language", AirConfig.Shares.CurrentUILanguage}
				};

				string strJson = dictBody1.ToString(Formatting.None);
				string strEncrypt = AirHelper.GetEncryptString(strJson);
				// The session token is attached only while the socket is valid; otherwise an empty
				// token is passed.
				string sessionToken = string.Empty;
				if (!AirSocket.Shares.Invalid())
				{
					sessionToken = AirSocket.Shares.User.SessionToken;
				}
				string url = string.Format(AirSetting.UrlPhoneOpStat, strEncrypt);
				string strResult = WebHelper.Share.GetString(url, sessionToken).ToString();
				if (!strResult.IsEmpty())
				{
					strResult = AirHelper.GetDecryptString(strResult);
					blnRes = JSonHelper.IsStatSuccess(strResult);
				}
				Log.Debug("SendDeviceOpStat => {@strJson}  resilt => {@result}", strJson, strResult);
				string topType = AirConstants.Text.Deprecated;
				// "true" and "1" map to DeviceOpStat_Ok. "false", "0", "2", "3", Quit and
				// Deprecated map to DeviceOpStat_Failed. Any other value keeps the Deprecated
				// constant.
				switch (statType)
				{
					case "true":
						topType = AirConstants.Text.DeviceOpStat_Ok;
						break;

					case "1":
						topType = AirConstants.Text.DeviceOpStat_Ok;
						break;

					case "false":
						topType = AirConstants.Text.DeviceOpStat_Failed;
						break;

					case "0":
						topType = AirConstants.Text.DeviceOpStat_Failed;
						break;

					case "2":
						topType = AirConstants.Text.DeviceOpStat_Failed;
						break;

					case "3":
						topType = AirConstants.Text.DeviceOpStat_Failed;
						break;

					case AirConstants.Text.Quit:
						topType = AirConstants.Text.DeviceOpStat_Failed;
						break;

					case AirConstants.Text.Deprecated:
						topType = AirConstants.Text.DeviceOpStat_Failed;
						break;
				}


				// The event name is DeviceOp_, then topType's text, an underscore and the event
				// code; for example event code 3 with statType "true" yields DeviceOp_ plus
				// DeviceOpStat_Ok's text plus _3. A non-numeric stepCode throws after the request,
				// and the catch returns true.
				GoogleAnalyticsApi.TrackEvent(string.Format("DeviceOp_{0}_{1}",topType, deviceOpEvent), ((AirErrorCode)int.Parse(stepCode)).ToString(), "");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendDeviceOpStat Exception");
				blnRes = true;
			}
			return blnRes;
		}

		/// <summary>
		/// Builds 16 strings with type fixed to "AirCloud" and result fixed to "true". The unique
		/// ID is captured now at index 11, and fromType goes last. Addon support here is only
		/// "true" or "false".
		/// </summary>
		public void SendAirCloudStat(AirCloudStatEnum stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, int fromType)
		{
			var strIsRemote = blnIsRemote ? "true" : "false";
			var strDeviceId = string.Empty;
			var strModel = string.Empty;
			var strAppVersion = string.Empty;
			var strAccountId = "Deprecated";
			var strAccount = string.Empty;
			var strSDKApiLevel = string.Empty;
			var strRootState = "Deprecated";
			var strHasSuppert = "Deprecated";
			var strLoginDeviceID = "";
			if (dev != null)
			{
				strDeviceId = dev.DeviceID;
				strModel = dev.Model;
				strAppVersion = dev.AppVersion;
				strSDKApiLevel = dev.SDKApiLevel;
				strRootState = ((int)dev.RootState).ToString();
				strHasSuppert = dev.AirMirror.HasSupportAddon ? "true" : "false";
			}
			if (user != null)
			{
				strAccountId = user.AccountId;
				strAccount = user.Account;
				strLoginDeviceID = user.DeviceID;
			}
			var paras = new string[]{
				"AirCloud",
					"true",
					strAccountId,
					strModel,
					strDeviceId,
					strAccount,
					((int)stepCode).ToString(),
					strErrDesc,
					strIsRemote,
					strSDKApiLevel,
					strAppVersion,
					AirSocket.Shares.UniqueID,
					strRootState,
					strHasSuppert,
					strLoginDeviceID,
					fromType.ToString()
					};
			AddTask(new AirDataCollectorTaskHandler(SendAirCloudStat), paras);
		}

		/// <summary>
		/// Maps index 11 to unique_id, index 14 to login_device_id and index 15 to extend_info. The
		/// encrypted JSON is substituted into UrlAirCloudStat, and a non-empty reply is decrypted
		/// and checked. Bad input and exceptions return true.
		/// </summary>
		public bool SendAirCloudStat(Object objPara)
		{
			bool blnRes = true;
			try
			{
				if (objPara == null)
				{
					blnRes = true;
					return blnRes;
				}

				string[] strs = objPara as string[];
				if (strs == null || strs.Length < 15)
				{
					Log.Warning("SendAirCloudStat - Method or Data is NULL!");
					blnRes = true;
					return blnRes;
				}

				var deviceOpEvent = strs[0];
				var statType = strs[1];
				var accountID = strs[2];
				var deviceModel = strs[3];
				var deviceID = strs[4];
				var accoutName = strs[5];
				var stepCode = strs[6];
				var strErrDesc = strs[7];
				var strIsRemote = strs[8];
				var strApiLevel = strs[9];
				var strAppVer = strs[10];
				var strCloudLinkDevID = strs[11];
				var strRootState = strs[12];
				var strHasSupport = strs[13];
				var strLoginDeviceID = strs[14];
				var fromType = strs[15];
				string strEncrypt = AirHelper.GetEncryptString(new JsonObject(){
					{"account", accoutName},
					{"account_id", accountID},
					{"type", deviceOpEvent},
					{"result", statType},
					{"ip", SeldeVia.Common.GetIPAddress()},
					{"step_code", stepCode},
					{"err_desc", strErrDesc},
					{"is_remote", strIsRemote},
					{"os_version", SeldeVia.Common.GetMacOSVersion()},
					{"soft_version",SeldeVia.Common.GetSoftVersion()},
					{"mac", SeldeVia.Common.GetMacAddress()},
					{"device_type", AirHelper.Device_Type},
					{"client_device_type", deviceModel},
					{"device_id", deviceID},
					{"api_level", strApiLevel},
					{"app_version", strAppVer},
					{"ext_info", string.Empty},
					{"report_ts", DateTimeHelper.CurrentUnixSeconds},
					{"unique_id", strCloudLinkDevID},
					{"root_status", strRootState},
					{"has_support", strHasSupport},
					{"login_device_id", strLoginDeviceID},
					{"extend_info", fromType}
				}.ToSaveString());
				string url = string.Format(AirSetting.UrlAirCloudStat, strEncrypt);
				string strResult = WebHelper.Share.GetString(url, 30, "", false).ToString();
				if (strResult.IsNotEmpty())
				{
					strResult = AirHelper.GetDecryptString(strResult);
					blnRes = JSonHelper.IsStatSuccess(strResult);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "SendErrorStat Exception");
				blnRes = true;
			}
			return blnRes;
		}

		/// <summary>
		/// Builds 13 strings. The handler requires exactly 13, so adding a field means changing
		/// both methods together.
		/// </summary>
		public void SendAirIMEStat(string strType, bool blnResult, AirUser user, AirDevice dev, bool blnIsRemote, string strStartId, string strDuration)
		{
			var strResult = blnResult ? "true" : "false";
			var strIsRemote = blnIsRemote ? "true" : "false";
			var strDeviceId = string.Empty;
			var strModel = string.Empty;
			var strAppVersion = string.Empty;
			var strAccountId = "Deprecated";
			var strAccount = string.Empty;
			var strSDKApiLevel = string.Empty;
			var strRootState = "Deprecated";
			var strHasSuppert = "Deprecated";
			if (dev != null)
			{
				strDeviceId = dev.DeviceID;
				strModel = dev.Model;
				strAppVersion = dev.AppVersion;
				strSDKApiLevel = dev.SDKApiLevel;
				strRootState = ((int)dev.RootState).ToString();
				strHasSuppert = dev.AirMirror.HasSupportAddon ? "true" : "false";
			}
			if (user != null)
			{
				strAccountId = user.AccountId;
				strAccount = user.Account;
			}
			var paras = new string[]{
					strType,
					strResult,
					strAccountId,
					strModel,
					strDeviceId,
					strAccount,
					strIsRemote,
					strSDKApiLevel,
					strAppVersion,
					strRootState,
					strHasSuppert,
					strStartId,
					strDuration
					};
			AddTask(new AirDataCollectorTaskHandler(SendAirIMEStat), paras);
		}

		/// <summary>
		/// Requires exactly 13 entries. The encrypted body goes into UrlAirIMEStat together with
		/// the session token while the socket is valid.
		/// </summary>
		public bool SendAirIMEStat(Object objPara)
		{
			bool blnRes = true;
			try
			{
				if (objPara == null)
				{
					blnRes = true;
					return blnRes;
				}

				string[] strs = objPara as string[];
				if (strs == null || strs.Length != 13)
				{
					Log.Information("SendAirIMEStat - Method or Data is NULL!");
					blnRes = true;
					return blnRes;
				}

				var deviceOpEvent = strs[0];
				var resultType = strs[1];
				var accountID = strs[2];
				var deviceModel = strs[3];
				var deviceID = strs[4];
				var accoutName = strs[5];
				var strIsRemote = strs[6];
				var strApiLevel = strs[7];
				var strAppVer = strs[8];
				var strRootState = strs[9];
				var strHasSupport = strs[10];
				var strStartId = strs[11];
				var strDuration = strs[12];

				// unique_id is filled from the socket's DeviceID at send time, not from UniqueID
				// as in the other reports.
				JObject dictBody1 = new JObject()
				{
					{"unique_id", AirSocket.Shares.DeviceID},
					{"account", accoutName},
					{"account_id", accountID},
					{"type", deviceOpEvent},
					{"result", resultType},
					{"ip", SeldeVia.Common.GetIPAddress()},
					{"is_remote", strIsRemote},
					{"os_version", SeldeVia.Common.GetMacOSVersion()},
					{"soft_version",SeldeVia.Common.GetSoftVersion()},
					{"mac", SeldeVia.Common.GetMacAddress()},
					{"device_type", AirHelper.Device_Type},
					{"client_device_type", deviceModel},
					{"device_id", deviceID},
					{"api_level", strApiLevel},
					{"app_version", strAppVer},
					{"report_ts", DateTimeHelper.CurrentUnixSeconds},
					{"root_status", strRootState},
					{"has_support", strHasSupport},
					{"start_id", strStartId},
					{"duration", strDuration}
				};
				string strEncrypt = AirHelper.GetEncryptString(dictBody1.ToString(Formatting.None));
				string sessionToken = string.Empty;
				if (!AirSocket.Shares.Invalid())
				{
					sessionToken = AirSocket.Shares.User.SessionToken;
				}
				string url = string.Format(AirSetting.UrlAirIMEStat, strEncrypt);
				string strResult = WebHelper.Share.GetString(url, sessionToken).ToString();
				if (!strResult.IsEmpty())
				{
					strResult = AirHelper.GetDecryptString(strResult);
					blnRes = JSonHelper.IsStatSuccess(strResult);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendDeviceOpStat Exception");
				blnRes = true;
			}
			return blnRes;
		}

		public void SendPCLogStat(string strContent, string strAccountID, string strDeviceID, AirModelKey model, AirLogLevel level, string strFunctionName, long lngEventTime)
		{
			// Keeps model and level as boxed enum values and the event time as a boxed long. The
			// handler casts them back by position.
			object[] paras = new object[7] { strContent, strAccountID, strDeviceID, model, level, strFunctionName, lngEventTime };
			AddTask(new AirDataCollectorTaskHandler(SendPCLogStat), paras);
		}

		private bool SendPCLogStat(object a)
		{
			bool blnRes = true;
			try
			{
				if (a == null)
				{
					blnRes = true;
					return blnRes;
				}

				object[] objPara = a as object[];
				if (objPara == null || objPara.Length != 7)
				{
					Log.Information("SendPCLogStat data Error!");
					blnRes = true;
					return blnRes;
				}

				string strContent = objPara[0].ToString();
				string strAccountID = objPara[1].ToString();
				string strDeviceID = objPara[2].ToString();
				int model = (int)objPara[3];
				int level = (int)objPara[4];
				string strFunctionName = objPara[5].ToString();
				long lngEventTime = (long)objPara[6];
				// An event time of 0 is replaced with the current Unix seconds at send time, not
				// at queue time.
				if (lngEventTime == 0) lngEventTime = DateTimeHelper.CurrentUnixSeconds;
				JsonObject dictPara = new JsonObject()
					{
					{"account_id", strAccountID},
					{"device_id", strDeviceID},
					{"os_version", SeldeVia.Common.GetMacOSVersion()},
					{"app_version",SeldeVia.Common.GetSoftVersion()},
					{"context", strContent},
					{"model", model},
					{"sdk_api_level", 3},
					{"unique_id", AirSocket.Shares.UniqueID},
					{"report_ts", lngEventTime},
					{"level", level},
					{"function_name", strFunctionName},
				};
				// Sent as a one-element array, encrypted and posted to UrlLog.
				var jsonPara = new JsonArray();
				jsonPara.Add(dictPara);
				string strEncrypt = AirHelper.GetEncryptString(jsonPara.ToSaveString());
				string url = AirSetting.UrlLog;
				ExecuteResult objResult = WebHelper.Share.PostDataForTextHtml(url, strEncrypt, 20);
				if (objResult.Code == ResultCode.Success)
				{
					blnRes = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(objResult.ToString()));
					// After a successful upload, the file named by UploadLogList in the document
					// folder is deleted. File.Delete does nothing if that file is already gone.
					if (blnRes)
						System.IO.File.Delete(System.IO.Path.Combine(Folder.DocumentFolder, AirConstants.Text.UploadLogList));
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendStreamingLog Exception");
				blnRes = true;
			}
			return blnRes;
		}
	}
}
