/*
 * Sends SMS through the phone, reports SMS send results and incoming SMS, and runs the account's
 * push connection. An outgoing SMS goes to the phone as base64-wrapped JSON in a query URL, and
 * every SMS event reaches the `mr` callback as an `AirSMS`. Listening runs on a background thread.
 * On a first connect it registers the PC, saves the channel and uploads the public key, then opens
 * a TCP or WebSocket link that uses one shared set of event handlers. The shared
 * `mPushConnectState` decides the outcome: failures while Connecting end in `FailToConnectPush`,
 * drops while Connected trigger a restart, and a `pushclient_config` message moves the state to
 * Connected and starts the heartbeat, pings and catch-up fetches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using quameVik.CoreFoundation;
using quameVik.Android;
using GarroVik;
using Foundation;
using Newtonsoft.Json.Linq;
using System.Timers;
using System.Threading;

namespace quameVik.Android
{
	/// <summary>
	/// 启动socket连接，发送指令
	/// </summary>
	public partial class AirSocket
	{
		/// <summary>
		/// Sends the SMS as JSON {number, content, threadId}, which is UTF-8 encoded, base64'd and
		/// wrapped as {content: base64} in the URL-encoded `params` query. The phone's reply
		/// overwrites the SMS id and thread. A non-zero `err` marks a still-Queued SMS as Failed.
		/// The op stat for `code` is sent unless an exception occurs.
		/// </summary>
		public void SendSingleSMS(AirSMS sms, AirErrorCode code)
		{
			try
			{
				JObject singleJson = new JObject();
				singleJson.Add("number", sms.PhoneNumber);
				singleJson.Add("content", sms.Content);
				singleJson.Add("threadId", sms.GroupID);

				JObject base64 = new JObject();
				base64.Add("content", Convert.ToBase64String(Encoding.UTF8.GetBytes(singleJson.ToString(Newtonsoft.Json.Formatting.Indented))));

				string strUrl = string.Format("/sdctl/sms/send/single/?params={0}", Http.GetInstance().UrlEncode(base64.ToString(Newtonsoft.Json.Formatting.Indented)));
				// The `false` argument is passed through as-is to `GetDataFromPhone`.
				string strRet = GetDataFromPhone(sms.Device, strUrl, false);
				strRet = getJsonContent(strRet);
				JsonObject objResult = JsonParser.ParseString(strRet);
				if (objResult != null)
				{
					int errNo = JsonGetValue.GetJsonInt(objResult, "err");
					// The row id and thread come from the reply even when `err` is non-zero, so a
					// failed SMS still carries the phone's identifiers.
					sms.MessageROWID = JsonGetValue.GetJsonInt(objResult, "id").ToString();
					sms.GroupID = JsonGetValue.GetJsonInt(objResult, "threadId").ToString();
					if (errNo != 0)
					{
						// Only a Queued SMS is switched to Failed, so an SMS already in another
						// state gets no failure callback.
						if (sms.SendRecieveStatus == SMSSendRecieveStatus.Queued)
						{
							sms.SendRecieveStatus = SMSSendRecieveStatus.Failed;
							OnSMSCallBack(AirMsgType.SocketSmsSendFailed, sms);
						}
					}
				}
				else
				{
					// When the reply cannot be parsed, the SMS is reported unchanged as a send
					// result.
					OnSMSCallBack(AirMsgType.SocketSmsSendResult, sms);
				}
				SendMessageOpStat(sms.Device, code);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AirSocket.SendSingleSMS");
			}
		}

		/// <summary>
		/// Handles the phone's asynchronous send-status push. Only Queued, Sent and Failed are
		/// acted on, and every other `type` value is ignored.
		/// </summary>
		public void RecvSMSSendResult(AirDevice dev, JsonObject objData)
		{
			Common.Log("SMS--> RecvSMSSendResult");
			SMSSendRecieveStatus type = (SMSSendRecieveStatus)JsonGetValue.GetJsonInt(objData, "type");
			switch (type)
			{
				case SMSSendRecieveStatus.Queued:
				case SMSSendRecieveStatus.Sent:
				case SMSSendRecieveStatus.Failed:
					{
						AirSMS sms = new AirSMS();
						sms.Device = dev;
						sms.GroupID = JsonGetValue.GetJsonInt(objData, "threadId").ToString();
						sms.MessageROWID = JsonGetValue.GetJsonInt(objData, "id").ToString();
						int smsRet = JsonGetValue.GetJsonInt(objData, "result");
						// A `result` of 1 means success whatever `type` says. For example, type
						// Failed with result 1 is reported as Sent. The success stat is sent only
						// when the type was Queued.
						if (smsRet == 1)
						{
							if (type == SMSSendRecieveStatus.Queued)
								SendMessageOpStat(dev, AirErrorCode.SMSSendSMSSucceed);
							type = SMSSendRecieveStatus.Sent;
						}
						sms.SendRecieveStatus = type;
						OnSMSCallBack(AirMsgType.SocketSmsSendResult, sms);
					} break;
				default: break;
			}
		}

		/// <summary>
		/// Does nothing when no handler is set in `mr`.
		/// </summary>
		public void OnSMSCallBack(AirMsgType type, AirSMS sms) { if (null != mr) mr(type, sms); }
		/// <summary>
		/// 接收手机发过来的短信
		/// </summary>
		/// <param name="objData"></param>
		public void ReceivedSMS(AirDevice dev, JsonObject objData)
		{
			AirSMS sms = AirSMS.Convert(objData);
			sms.Device = dev;
			// Every SMS pushed from the phone here is treated as received mail.
			sms.SendRecieveStatus = SMSSendRecieveStatus.Inbox;
			OnSMSCallBack(AirMsgType.SocketSmsRevice, sms);
		}

		/// <summary>
		/// 监听websocket连接
		/// </summary>
		public void StartRemoteListen()
		{
			StartRemoteListen(false);
		}

		/// <summary>
		/// The state is set before the user check, so with no user the state still becomes
		/// Connecting or ReConnecting although no thread starts. The background thread keeps the
		/// network calls off the caller and does not keep the process alive.
		/// </summary>
		public void StartRemoteListen(Boolean blnIsReconnecting)
		{
			mPushConnectState = !blnIsReconnecting ? AirPushConnectState.Connecting : AirPushConnectState.ReConnecting;
			if (mUser == null || string.IsNullOrEmpty(mUser.ID))
				return;
			Thread t = new Thread(delegate() { ThreadRemoteListen(mUser); });
			t.IsBackground = true;
			t.Start();
		}

		private void ThreadRemoteListen(AirUser user)
		{
			try
			{
				// Any previous socket is closed first, so a restart does not leave two links
				// feeding `RecvRemote`.
				closeWebSocket();
				Common.Log("start to listen");
				string exception = string.Empty;
				string result = string.Empty;
				// Only a first connect does registration. A reconnect skips straight to opening
				// the socket with the existing device id and keys.
				if (mPushConnectState == AirPushConnectState.Connecting)
				{
					AirFileServer.Instances(mUser).Start();
					// `SendRegPC` must run first because it sets `mDeviceID`, which
					// `SendPublicKey` posts.
					if (!SendRegPC(out result, out exception))
					{
						Common.Log("SendRegPC Failed!");
						FailToConnectPush(AirErrorCode.DeviceInit, exception, result);
						return;
					}

					if (!SaveChannel(out result, out exception))
					{
						Common.Log("SaveChannel Failed!");
						FailToConnectPush(AirErrorCode.SaveChannel, exception, result);
						return;
					}
					Common.Log(string.Format("{0}:{1}", "login log: StartSendPublicKey", DateTimeHelper.ToUnixEpoch(DateTime.Now)));
					// A public-key failure aborts the connect only in encryption mode. Otherwise
					// the flow continues to open the socket.
					if (!SendPublicKey(out result, out exception) && AirConfig.GetInstance().IsEncryptionMode)
					{
						FailToConnectPush(AirErrorCode.SendPubKey, exception, result);
						return;
					}
					else
					{
						Common.Log(string.Format("{0}:{1}", "login log: EndSendPublicKey", DateTimeHelper.ToUnixEpoch(DateTime.Now)));
					}
				}

				if (mUseTCP)
				{
					string url = AirSetting.GetUrlPush(user.ID, out result, out exception);

					if (string.IsNullOrEmpty(url))
					{
						Common.Log("url push is null");
						// On a reconnect a missing push address is only logged, so the state stays
						// ReConnecting and nothing is reported.
						if (mPushConnectState == AirPushConnectState.Connecting)
							FailToConnectPush(AirErrorCode.GetPushAddress, exception, result);
					}
					else
					{
						StartTcpListenning(url);
					}
				}
				else
				{
					List<KeyValuePair<string, string>> cookies = new List<KeyValuePair<string, string>>();

					// The WebSocket carries its credentials in the URL: the account push key and
					// its salted-hash token. The TCP path sends them after opening instead.
					string url = string.Format("{0}/sub?key={1}&token={2}",
						AirSetting.GetUrlPush(user.ID, out result, out exception), GetAcctKey(), GetAcctMD5());
					WebSocket4Net.WebSocket remoteSocket = new WebSocket4Net.WebSocket(url, string.Empty, cookies, cookies, string.Empty, AirSetting.UrlGarroVik, WebSocket4Net.WebSocketVersion.Rfc6455);
					// Handlers are attached before `Open` so the Opened event cannot fire
					// unobserved.
					remoteSocket.Opened += new EventHandler(RemoteWebSocket_OnOpen);
					remoteSocket.Closed += new EventHandler(RemoteWebSocket_OnClose);
					remoteSocket.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(RemoteWebSocket_OnError);
					remoteSocket.MessageReceived += new EventHandler<WebSocket4Net.MessageReceivedEventArgs>(RemoteWebSocket_OnMessage);
					remoteSocket.Open();
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "ThreadRemoteListen");
			}
		}

		/// <summary>
		/// Marks the push as not connected and reports the numeric code and the enum name to the
		/// UI. It then queues failure stats and drops the user. `SendLoginFail` reads `mUser.ID`,
		/// so the user must be cleared only after it runs.
		/// </summary>
		private void FailToConnectPush(AirErrorCode errCode, string strExeption, string strServerRet)
		{
			mPushConnectState = AirPushConnectState.NotConnected;
			AirSignIn sigResult = new AirSignIn()
			{
				Code = ((int)errCode).ToString(),
				Msg = errCode.ToString()
			};
			OnCallBack(AirMsgType.WebSocketListenFail, sigResult);
			SendLoginFail(errCode, strExeption, strServerRet);
			mUser = null;
		}

		/// <summary>
		/// Registers this PC with host name, user, MAC, IP, file-server port, OS and app version
		/// and channel id. The host, OS version and channel are URL-encoded. The MAC fills two
		/// placeholders of `UrlRegPC`. On success the reply's `data` becomes `mDeviceID`.
		/// </summary>
		private bool SendRegPC(out string strRet, out string strErr)
		{
			string strResult = string.Empty;
			string mac = Common.GetMacAddress();
			string ip = Common.GetIPAddress();
			string host = Http.GetInstance().UrlEncode(tbCommon.GetComputerName());
			string systemVersion = System.Web.HttpUtility.UrlEncode(Common.getOSVersion());
			string softVersion = Common.GetSoftVersion();
			string mark = System.Web.HttpUtility.UrlEncode(Common.GetChannelID());

			string strUrl = string.Format(AirSetting.UrlRegPC, host, mUser.ID, mac, AirHelper.Device_Type, mac, ip, AirFileServer.FILE_SERVER_PORT, systemVersion, softVersion, mark);
			NSError err;
			strErr = string.Empty;
			strResult = WebHelper.GetString(strUrl, mSessionToken, out err);
			if (err != null)
			{
				strErr = err.ToString();
			}
			strRet = strResult;
			JsonObject json1 = JsonParser.ParseString(strResult);
			// A reply whose `data` is present but empty fails immediately. Otherwise success is
			// decided by `IsStatSuccess` on the raw reply.
			if (json1 != null && json1.ContainsKey("data"))
			{
				mDeviceID = json1["data"].ToString();
				if (string.IsNullOrEmpty(mDeviceID))
				{
					Common.Log("SendRegPC.result=" + strResult);
					return false;
				}
			}
			return IsStatSuccess(strResult, "SendRegPC");
		}

		/// <summary>
		/// Posts the public key, its MD5 and the device id. If the first post fails, it retries up
		/// to three more times, so at most four posts are made. `strErr` and `strRet` reflect only
		/// the first attempt.
		/// </summary>
		private bool SendPublicKey(out string strRet, out string strErr)
		{
			strErr = string.Empty;
			NSError err;
			JObject jsonPubKey = new JObject();
			jsonPubKey.Add("e2e_enc_pubkey", AirEncryption.GetInstance().PublicKey);
			jsonPubKey.Add("e2e_enc_pubkey_hash", AirEncryption.GetInstance().PublicKeyMd5);
			jsonPubKey.Add("deviceId", mDeviceID);

			string postUrl = string.Format(AirSetting.UrlSendPubKey,
				AirSetting.UrlPostNoPrivate(mUser.ID), GetAcctKey(), GetPubToken(GetAcctKey()), mSessionToken, mDeviceID);
			string sendcontents = jsonPubKey.ToString(Newtonsoft.Json.Formatting.None);
			string postReturn = WebHelper.PostData(postUrl, 10, sendcontents, out err);
			int retryCount = 0;
			int finalResult = 0;
			bool blnResult = IsPostSuccess(postReturn, out finalResult);
			strRet = postReturn;
			if (err != null)
			{
				strErr = err.ToString();
			}
			Common.Log("========= SendPubKeyStat.1 =========");
			while (!blnResult && retryCount < 3)
			{
				postReturn = WebHelper.PostData(postUrl, 30000, sendcontents);
				blnResult = IsPostSuccess(postReturn, out finalResult);
				retryCount++;
			}
			Common.Log("========= SendPubKeyStat.2 =========");
			return blnResult;
		}

		/// <summary>
		/// Opens the TCP push link with the same handlers as the WebSocket path, so both transports
		/// share open, close, error and message handling.
		/// </summary>
		public void StartTcpListenning(string url)
		{
			AirTcpClient tcpSocket = new AirTcpClient(url);
			tcpSocket.Opened -= RemoteWebSocket_OnOpen;
			tcpSocket.Closed -= RemoteWebSocket_OnClose;
			tcpSocket.Error -= RemoteWebSocket_OnError;
			tcpSocket.MessageReceived -= RemoteWebSocket_OnMessage;

			tcpSocket.Opened += new EventHandler(RemoteWebSocket_OnOpen);
			tcpSocket.Closed += new EventHandler(RemoteWebSocket_OnClose);
			tcpSocket.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(RemoteWebSocket_OnError);
			tcpSocket.MessageReceived += new EventHandler<WebSocket4Net.MessageReceivedEventArgs>(RemoteWebSocket_OnMessage);
			tcpSocket.Open();
		}

		private string GetSession(out string strErr)
		{
			strErr = string.Empty;
			string strResult = string.Empty;
			string strUrl = AirSetting.GetSession(mUser.ID, out strResult, out strErr);
			if (string.IsNullOrEmpty(strUrl))
			{
				FailToConnectPush(AirErrorCode.GetPushAddress, strErr, strResult);
				return string.Empty;
			}
			strResult = WebHelper.GetString(strUrl);
			JsonObject json1 = JsonParser.ParseString(strResult);
			if (json1 == null || !json1.ContainsKey("data"))
			{
				Common.Log("GetSession is empty1");
				return string.Empty;
			}
			JsonObject data = json1["data"] as JsonObject;
			if (data == null || !data.ContainsKey("data"))
			{
				Common.Log("GetSession is empty2");
				return string.Empty;
			}
			return data["data"].ToString();
		}

		/// <summary>
		/// Returns false without any request when there is no user. The channel is saved with type
		/// "PC", the user id and an empty field.
		/// </summary>
		private bool SaveChannel(out string strRet, out string strErr)
		{
			strErr = string.Empty;
			strRet = string.Empty;
			if (User == null)
			{
				return false;
			}
			NSError err;
			string strUrl = string.Format(AirSetting.UrlSaveChannel, AirSetting.UrlPostNoPrivate(mUser.ID), GetAcctKey(), "PC", User.ID, string.Empty, GetPubToken(GetAcctKey()));
			string strResult = WebHelper.GetString(strUrl, mSessionToken, out err);
			strRet = strResult;
			if (err != null)
			{
				strErr = err.ToString();
			}
			return IsPostSuccess(strResult);
		}

		/// <summary>
		/// 获取离线消息
		/// </summary>
		/// <param name="objMaxMid"></param>
		public bool GetOffLineMsg(object objMaxMid)
		{
			if (objMaxMid == null || null == mUser)
				return true;
			string strMaxMid = objMaxMid.ToString();

			bool retOffLine = false;
			string strUrl = string.Format(AirSetting.UrlOffLineMsg,
				AirSetting.UrlPostNoPrivate(mUser.ID), GetAcctKey(), strMaxMid, GetPubToken(GetAcctKey()));
			string strResult = WebHelper.GetString(strUrl, mSessionToken);
			JsonObject json = JsonParser.ParseString(strResult);
			retOffLine = IsPostSuccess(strResult);
			if (json != null && json.ContainsKey("data"))
			{
				JsonObject data = json["data"] as JsonObject;
				JsonArray jsonArr = data["msgs"] as JsonArray;
				if (null != jsonArr && jsonArr.Count > 0)
				{
					//找出mid最大值
					long lmax = -1;
					for (int i = 0; i < jsonArr.Count; i++)
					{
						JsonObject d = jsonArr[i] as JsonObject;
						if (d != null && d.ContainsKey("mid"))
						{
							// Every message that carries a mid is passed to RecvRemote, whatever
							// its order in the array, and lmax keeps the largest mid seen.
							long lv = (long)(d["mid"] as JsonNumber).Value;
							if (lv > lmax)
							{
								lmax = lv;
							}
							RecvRemote(JsonParser.SaveString(jsonArr[i]));
						}
					}
					mMaxMsgMid = lmax;

					retOffLine = true;
				}
			}
			return retOffLine;
		}

		/// <summary>
		/// Acts only on a `pushclient_config` message while a connect is in progress or
		/// established. Receiving it completes the connect: the listen timeout stops, the config
		/// drives the heartbeat and ping managers, and the follow-up work is queued on the data
		/// collector.
		/// </summary>
		private void RecvConfig(JsonObject dict)
		{
			try
			{
				if (mPushConnectState == AirPushConnectState.NotConnected) return;//防止第二次不重新启动服务不接收数据,ipad和ipod主动断开。
				if ((dict != null) && (dict.ContainsKey("ptype") && dict["ptype"].ToString() == "pushclient_config"))
				{
					tmrListenTimer.Stop();

					// The last push mid is read before any queued task runs, so the offline fetch
					// starts from the mid known at connect time.
					string strMaxMid = AirConfig.GetInstance().LatestPushMid.ToString(); //离线消息maxmid	
					mConfig = AirPushConfig.Convert(dict);

					Common.LogException("HeartBeatMgr");
					_HeartBeatMgr = new HeartBeatMgr(mConfig, this);
					_HeartBeatMgr.StartHeartBeat();
					// The login stat records "1" for a first connect and "2" for a reconnect.
					string strHeartbeatState = "1";
					if (mPushConnectState == AirPushConnectState.Connecting)
					{
						OnCallBack(AirMsgType.WebSocketListenSuccess);
					}
					else if (mPushConnectState == AirPushConnectState.ReConnecting)
					{
						Common.LogException("reconnection success");
						strHeartbeatState = "2";
					}
					mPushConnectState = AirPushConnectState.Connected;
					if (null != mPushConnectionControl)
					{
						// Wakes whatever is waiting on the connection-control handle now that the
						// state is Connected.
						mPushConnectionControl.Set();
					}
					Common.LogException("push success");
					OnCallBack(AirMsgType.WebSocketListenSuccess);
					Utility.WaitSeconds(1);
					//注册网络监听
					_objInvoker.BeginInvokeOnMainThread(() =>
					{
						// The handler is removed before it is added, so repeated configs leave
						// exactly one network-change subscription.
						SCNetworkReachability.GetInstance().NetworkConnectChange -= networkConnectChange;
						SCNetworkReachability.GetInstance().NetworkConnectChange += new EventHandler(networkConnectChange);
					});
					//发送登陆成功/失败日志
					AirDataCollector.Instance.AddTask(AirDataCollector.SendPCLoginStat, new string[] { strHeartbeatState, "1", mUser.ID, mDeviceID, mSessionToken });
					// A successful connect resets the retry counter for later reconnects.
					mCurrentRetryCount = 0;
					//开启获取这次config收到的mid
					AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(GetPCConfig), new object());
					//获取自从上次断线到这次断线期间产生的所有文件的mid和时间
					AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(GetCloudDownload), AirSetting.UrlCloudDownload);
					//获取离线消息
					AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(GetOffLineMsg), strMaxMid);
					//获取当前所有登陆过无线设备的状态
					AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(CheckAllDeviceStatus), new object());
					//获取此账户的流量情况
					AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(mUser.GetDataFlow), null);
					if (null != mPushPingMgr)
					{
						// Any ping manager from an earlier config is stopped before being
						// replaced, so only one runs.
						mPushPingMgr.Stop();
					}
					Common.LogException("DevicePushPingMgr");
					mPushPingMgr = new DevicePushPingMgr(mConfig, this);
					mPushPingMgr.Start();
				}
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), "AirSocket.RecvConfig");
			}
		}

		/// <summary>
		/// Queues an error stat and a failed login stat; "0" marks failure. The login stat uses the
		/// account as the device id when none was registered, while the error stat sends the raw
		/// `mDeviceID`.
		/// </summary>
		private void SendLoginFail(AirErrorCode errCode, string strException, string strServerRet)
		{
			string strSoket = "1";
			string strUserID = string.Empty;
			string strRegAcct = mAcct;
			if (mUser != null)
			{
				strUserID = mUser.ID;
			}
			string strRegDevID = mDeviceID;
			if (string.IsNullOrEmpty(strRegDevID))
			{
				strRegDevID = strRegAcct;
			}
			AirDataCollector.Instance.AddTask(AirDataCollector.SendErrorStat,
				new string[] { strSoket, "0", strUserID, mDeviceID, mSessionToken, strRegAcct, ((int)errCode).ToString(), strException, strServerRet });
			AirDataCollector.Instance.AddTask(AirDataCollector.SendPCLoginStat, new string[] { strSoket, "0", strUserID, strRegDevID, mSessionToken });
			mUser = null;
		}

		private void networkConnectChange(object sender, EventArgs e)
		{
			SCNetworkReachability sr = sender as SCNetworkReachability;
			if (sr.IsNetworkConnected)
			{
				OnCallBack(AirMsgType.NetworkConnected);
			}
			else
			{
				// The state is set to NotConnected before stopping, so the close and error
				// handlers that follow do not start a reconnect.
				mPushConnectState = AirPushConnectState.NotConnected;
				StopRemoteListen(mUser.ID, mUser.SessionToken, true);
				OnCallBack(AirMsgType.NetworkDisconnected);
			}
		}

		/// <summary>
		/// When the timer fires while still Connecting, no config arrived in time. The user is
		/// captured first because `FailToConnectPush` clears `mUser`, yet its id and token are
		/// still needed to stop listening.
		/// </summary>
		void tmrListenTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				if (mPushConnectState == AirPushConnectState.Connecting)
				{
					Common.Log("push config is null");
					AirUser user = mUser;
					FailToConnectPush(AirErrorCode.RecvHeartbeatConfig, string.Empty, string.Empty);
					if (user != null)
						StopRemoteListen(user.ID, user.SessionToken);
				}
				tmrListenTimer.Stop();
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "tmrListenTimer_Elapsed");
			}
		}

		/// <summary>
		/// Detaches handlers and drops the socket reference for the active transport, and stops the
		/// heartbeat. A disconnect is reported only while a user is still set, so after a failed
		/// connect that cleared the user nothing is reported.
		/// </summary>
		private void RemoteWebSocket_Disponse(object sender)
		{
			try
			{
				if (mUseTCP)
				{
					AirTcpClient socketClose = sender as AirTcpClient;
					socketClose.Opened -= RemoteWebSocket_OnOpen;
					socketClose.Closed -= RemoteWebSocket_OnClose;
					socketClose.Error -= RemoteWebSocket_OnError;
					socketClose.MessageReceived -= RemoteWebSocket_OnMessage;
					socketClose.Close();
					mTcpSocket = null;
				}
				else
				{
					WebSocket4Net.WebSocket socketClose = sender as WebSocket4Net.WebSocket;
					socketClose.Opened -= WebSocket_OnOpen;
					socketClose.Closed -= WebSocket_OnClose;
					socketClose.Error -= WebSocket_OnError;
					socketClose.MessageReceived -= WebSocket_OnMessage;
					mRemoteSocket = null;
				}

				if (_HeartBeatMgr != null) _HeartBeatMgr.StopHeartBeat();
				if (mUser == null)
					return;
				OnCallBack(AirMsgType.SocketDisconnect, string.Empty, null);
			}
			catch (Exception e)
			{
				Common.LogException(e.ToString(), "RemoteWebSocket_Disponse");
			}
		}

		private void RemoteWebSocket_OnOpen(object sender, EventArgs e)
		{
			try
			{
				if (mUseTCP)
				{
					// Subscribes over TCP with a Redis-protocol array of five bulk strings: "sub",
					// account key, key token, session token and MAC. Each is prefixed by `$` and
					// its length; an account key "abc" is sent as "$3\r\nabc\r\n".
					mTcpSocket = sender as AirTcpClient;
					string strAcct = GetAcctKey();
					string strPubkey = GetAcctMD5();
					string redis = string.Format("*5\r\n$3\r\nsub\r\n${0}\r\n{1}\r\n${2}\r\n{3}\r\n${4}\r\n{5}\r\n${6}\r\n{7}\r\n",
						strAcct.Length, strAcct, strPubkey.Length, strPubkey, mSessionToken.Length, mSessionToken,
						Common.GetMacAddress().Length, Common.GetMacAddress());
					mTcpSocket.Send(redis);
				}
				else
				{
					// The WebSocket already authenticated through its URL, so only the reference
					// is kept.
					mRemoteSocket = sender as WebSocket4Net.WebSocket;
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "RemoteWebSocket_OnOpen");
				OnCallBack(AirMsgType.WebSocketListenFail);
			}
		}

		/// <summary>
		/// Waits two seconds, then tears the socket down. A close during a first connect reports
		/// failure, and a close while Connected stops and restarts listening. In ReConnecting or
		/// NotConnected it does nothing further.
		/// </summary>
		private void RemoteWebSocket_OnClose(object sender, EventArgs e)
		{
			try
			{
				Common.Log(string.Format("SocketClientClose at {0}", DateTime.Now.ToString()));
				tmrListenTimer.Stop();
				Utility.WaitSeconds(2);
				RemoteWebSocket_Disponse(sender);
				if (mPushConnectState == AirPushConnectState.Connecting)
				{
					OnCallBack(AirMsgType.WebSocketListenFail);
				}
				else if (mPushConnectState == AirPushConnectState.Connected)
				{
					StopRemoteListen(mUser.ID, mUser.SessionToken);
					RestartRemoteListen();
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "RemoteWebSocket_OnClose");
			}
		}

		/// <summary>
		/// Like a close, but a failure during a first connect goes through `FailToConnectPush` with
		/// the exception text, which also clears the user.
		/// </summary>
		private void RemoteWebSocket_OnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
		{
			try
			{
				tmrListenTimer.Stop();
				Common.Log("SocketClient_OnError");
				RemoteWebSocket_Disponse(sender);
				if (mPushConnectState == AirPushConnectState.Connecting)
				{
					FailToConnectPush(AirErrorCode.ConnectSocket, e.Exception.ToString(), string.Empty);
				}
				else if (mPushConnectState == AirPushConnectState.Connected)
				{
					StopRemoteListen(mUser.ID, mUser.SessionToken);
					RestartRemoteListen();
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "RemoteWebSocket_OnError");
			}
		}

		private void RemoteWebSocket_OnMessage(object sender, WebSocket4Net.MessageReceivedEventArgs e)
		{
			Common.Log("AirSocket.RemoteWebSocket_OnMessage=" + e.Message);
			RecvRemote(e.Message);
		}

		/// <summary>
		/// Requires `mUser` to be set; the key is derived from the user id.
		/// </summary>
		public string GetAcctKey()
		{
			return AirHelper.GetPCPushKey(mUser.ID);
		}

		private string GetDeviceKey(string strDeviceID)
		{
			return AirHelper.GetPhonePushKey(strDeviceID);
		}

		private string GetAcctMD5()
		{
			return GetPubToken(GetAcctKey());
		}

		/// <summary>
		/// Double salted hash: first hash(key + salt), then hash(salt + that result). `GetAcctMD5`
		/// applies this to the account push key.
		/// </summary>
		private string GetPubToken(string strPubKey)
		{
			string pk = Common.GetHashString(strPubKey + AirSetting.Salt);
			return Common.GetHashString(AirSetting.Salt + pk);
		}

		/// <summary>
		/// Fetches cloud transfers after the stored `CloudIndex`, encrypting the request and
		/// decrypting the reply. Returns true when there is nothing to do or the server answers
		/// code 1. An empty reply, an unparsable reply or any other code returns false.
		/// </summary>
		public bool GetCloudDownload(object objData)
		{
			bool ret = false;
			if (objData == null || User == null)
			{
				ret = true;
				return ret;
			}

			string strUrl = objData.ToString();
			JObject cloudTransfel = new JObject();
			cloudTransfel.Add("account_id", JToken.FromObject(User.ID));
			cloudTransfel.Add("index", JToken.FromObject(AirConfig.GetInstance().CloudIndex));
			// The user id is sent as both `account_id` and `device_id`.
			cloudTransfel.Add("device_id", JToken.FromObject(User.ID));
			string json = cloudTransfel.ToString();

			string q = AirHelper.GetEncryptString(json);
			strUrl = string.Format("{0}?q={1}", strUrl, q);
			string result = WebHelper.GetString(strUrl, mSessionToken);
			if (string.IsNullOrEmpty(result))
				return ret;

			result = AirHelper.GetDescryptString(result);
			JsonObject json1 = JsonParser.ParseString(result);
			if (json1 == null)
				return ret;

			int code = JsonGetValue.GetJsonInt(json1, "code");
			if (code != 1)
				return ret;

			ret = true;
			long index = JsonGetValue.GetJsonLong(json1, "index");
			// The returned index is saved before the items are handled, so the next call resumes
			// after this batch.
			AirConfig.GetInstance().CloudIndex = index;
			JsonArray jsonArray = json1["data"] as JsonArray;
			if (null != jsonArray && jsonArray.Count > 0)
			{
				foreach (var j in jsonArray)
				{
					JsonObject jo = j as JsonObject;
					getOneCloudDownload(jo);
				}
			}
			return ret;
		}
	}
}
