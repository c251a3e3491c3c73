/*
 * Fetches and acknowledges system notices over HTTP, builds local notices and hands them to
 * OnCallBack, and runs the push WebSocket lifecycle. StartPushServer aborts any previous
 * "PCPushThread", then starts a new one that calls ConnectPushServer. ConnectPushServer resolves a
 * push URL and calls OpenWebSocket, whose Opened, Closed, Error and MessageReceived handlers drive
 * the rest. These handlers share PushConnectState, pushRetryCount, lastMessageTime, xSocket and
 * the two AirWatch timers, and they decide between reporting a failure and restarting the listener
 * from the state at the moment the event fires. PC registration and offline-message retrieval use
 * the same token and account fields.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SuperSocket.ClientEngine;
using WebSocket4Net;

namespace GarroVik
{
	public partial class AirSocket : NSObject
	{
		/// <summary>
		/// Runs OpenNotification on a named ThreadManager thread so the caller does not wait on it.
		/// </summary>
		public void OpenNotificationThread(AirDevice dev, AirNotify notify)
		{
			ThreadManager.Shares.Start("OpenNotificationThread", delegate() {
				OpenNotification(dev, notify);
			});
		}

		/// <summary>
		/// Sends account_id and account as compact JSON, encrypted with AirCommon.Get_New_Key and
		/// placed in the URL, then decrypts the reply with the same key. Returns result.list only
		/// when the reply's code is 1 and a result object is present. In every other case it
		/// returns null, including any exception, which is logged.
		/// </summary>
		public JsonArray GetSystemNotify()
		{
			try
			{
				JObject param = new JObject();
				param.Add("account_id", User.AccountId);
				param.Add("account", User.Account);
				string data = AirHelper.GetEncryptString(param.ToString(Formatting.None), AirCommon.Get_New_Key);
				string url = string.Format(AirSetting.UrlSystemNotify, data);
				JsonObject json = JsonParser.ParseString(AirHelper.GetDecryptString(WebHelper.Share.GetString(url, token).ToString(), AirCommon.Get_New_Key));
				if (json.GetInt("code") == 1)
				{
					JsonObject objResult = json.GetObject("result");
					if (objResult != null)
					{
						return objResult.GetArray("list");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetSystemNotify");
			}
			return null;
		}

		/// <summary>
		/// Acknowledges notices up to inMaxMid with type "mac". Returns true only when the
		/// decrypted reply's code is 1, and false on any other code or on an exception.
		/// </summary>
		public bool RespSystemNotify(int inMaxMid)
		{
			try
			{
				JObject param = new JObject();
				param.Add("account_id", User.AccountId);
				param.Add("mid", inMaxMid);
				param.Add("type", "mac");
				string data = AirHelper.GetEncryptString(param.ToString(Formatting.None), AirCommon.Get_New_Key);
				string url = string.Format(AirSetting.UrlSystemNotifyResp, data);
				if (JsonParser.ParseString(AirHelper.GetDecryptString(WebHelper.Share.GetString(url, token).ToString(), AirCommon.Get_New_Key)).GetInt("code") == 1)
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "RespSystemNotify");
			}
			return false;
		}

		/// <summary>
		/// Only devices flagged IsNewDevice get a notice plus a BindNewDeviceEventArgs post on the
		/// event bus. An empty list does nothing.
		/// </summary>
		private void NotifyNewDevices(List<AirDevice> a){
            foreach (AirDevice dev in a)
            {
                if (dev.IsNewDevice)
                {
                    CreateCustomNotify(dev, string.Format(ResourcesHelper.GetString("Devices_AirNotificationMgr_19"), dev.Name));
                    EventBus.Shares.Post(new BindNewDeviceEventArgs(dev));
                }
            }
		}

		/// <summary>
		/// Builds the notice but does not dispatch it, so the caller must pass it on. ApkID and
		/// Identifier share the same value derived from the friend's Mail, and device info is
		/// hidden.
		/// </summary>
		public AirNotify CreateFriendResultOfFail(AirFriend frd)
		{
            AirNotify notify = new AirNotify {
                ApkID = "errrr_" + frd.Mail,
                Content = string.Format(ResourcesHelper.GetString("Friends_AddFriend_Failed1"), frd.NickName),
                Identifier = "errrr_" + frd.Mail,
                Title = ResourcesHelper.GetString("Common_Tip"),
                Device = frd,
                Date = DateTime.Now,
                AppInfo = new AppInfo { Name = SeldeVia.Common.GetApplicationName() },
                NotifyType = AirNotifyType.FriendResult,
                ShowDeviceInfo = false
            };
            return notify;
		}

		/// <summary>
		/// Forwards to the bool overload with overwriting allowed. A call with only device and msg
		/// binds to the two-parameter overload instead, because C# prefers a candidate that needs
		/// no default arguments.
		/// </summary>
		public void CreateCustomNotify(AirDevice device, string msg, Action action = null)
		{
			CreateCustomNotify (device, msg, true, action);
		}

		/// <summary>
		/// Uses the product SKU as both ApkID and Identifier. For remote-support devices From is
		/// the AccountId, otherwise it is the device Name. Unlike the bool-only overload, this one
		/// also sets ShowDeviceInfo and attaches the action before dispatching as SocketNotify.
		/// </summary>
		public void CreateCustomNotify(AirDevice device, string msg, bool canOverrides, Action action = null)
		{
            AirNotify notify = new AirNotify {
                ApkID = AirHelper.GarroVikSku,
                Content = msg,
                Identifier = AirHelper.GarroVikSku,
                CanbeOverwritten = canOverrides,
                Date = DateTime.Now,
                Title = SeldeVia.Common.GetApplicationName(),
                AppInfo = new AppInfo { Name = SeldeVia.Common.GetApplicationName() }
            };
            if (device != null)
            {
                notify.Device = device;
                notify.From = device.IsRemoteSupport ? device.AccountId : device.Name;
            }
            notify.ShowDeviceInfo = true;
            notify.Action = action;
            notify.NotifyType = AirNotifyType.Custom;
            OnCallBack(AirMsgType.SocketNotify, notify, device);
		}

        /// <summary>
        /// Same shape as the failure notice, but no Content is set.
        /// </summary>
        public AirNotify CreateFriendResultOfSuccess(AirFriend frd)
		{
			AirNotify notify = new AirNotify 
			{
				ApkID = "errrr_" + frd.Mail,
				Identifier = "errrr_" + frd.Mail,
				Title = ResourcesHelper.GetString("Common_Tip"),
				Device = frd,
				Date = DateTime.Now,
				AppInfo = new AppInfo { Name = SeldeVia.Common.GetApplicationName() },
				NotifyType = AirNotifyType.FriendResult,
				ShowDeviceInfo = false
			};

			return notify;
		}

		/// <summary>
		/// Two-argument calls land here: the notice is always overwritable and has no action.
		/// </summary>
		public void CreateCustomNotify(AirDevice device, string msg)
		{
			CreateCustomNotify (device, msg, true);
		}

		/// <summary>
		/// The caller supplies the title. From is always the device Name, with no remote-support
		/// case, and ShowDeviceInfo is left at its default.
		/// </summary>
		public void CreateCustomNotify(AirDevice device, string msg, string title)
		{
			AirNotify notify = new AirNotify 
			{
				ApkID = AirHelper.GarroVikSku,
				Content = msg,
				Identifier = AirHelper.GarroVikSku,
				CanbeOverwritten = true,
				Date = DateTime.Now,
				Title = title,
				AppInfo = new AppInfo { Name = SeldeVia.Common.GetApplicationName() }
			};

			if (device != null)
			{
				notify.Device = device;
				notify.From = device.Name;
			}
			notify.NotifyType = AirNotifyType.Custom;
			OnCallBack(AirMsgType.SocketNotify, notify, device);
		}

		/// <summary>
		/// Same as the action overload, except that ShowDeviceInfo and Action stay at their
		/// defaults.
		/// </summary>
		public void CreateCustomNotify(AirDevice device, string msg, bool canOverrides)
		{
			AirNotify notify = new AirNotify 
			{
				ApkID = AirHelper.GarroVikSku,
				Content = msg,
				Identifier = AirHelper.GarroVikSku,
				CanbeOverwritten = canOverrides,
				Date = DateTime.Now,
				Title = SeldeVia.Common.GetApplicationName(),
				AppInfo = new AppInfo { Name = SeldeVia.Common.GetApplicationName() }
			};

			if (device != null)
			{
				notify.Device = device;
                notify.From = device.IsRemoteSupport ? device.AccountId : device.Name;			
            }
            notify.NotifyType = AirNotifyType.Custom;
			OnCallBack(AirMsgType.SocketNotify, notify, device);
		}

		/// <summary>
		/// Passed to GetPushUrl by the parameterless StartPushServer. OnWsError sets it to true
		/// whenever reachability reports no network.
		/// </summary>
		public bool UseUrlPushBack
		{
			get { return _useUrlPushBack; }
			set { _useUrlPushBack = value; }
		}

		public AirPushConnectState PushConnectState
        {
            get { return pushConnectState; }
            // The previous value is saved before overwriting, so LastPushConnectState is the state
            // before the latest assignment. If the same value is assigned twice, both properties
            // hold it.
            set {
                lastPushConnectState = pushConnectState;
                pushConnectState = value;
            }
        }

		public AirPushConnectState LastPushConnectState
		{
			get { return lastPushConnectState; }
		}

		/// <summary>
		/// Starts only with a user whose AccountId is non-empty, and clears the isReconnecting
		/// field first so a fresh start is not treated as a reconnect by OnWsClosed.
		/// </summary>
		public void StartPushServer()
		{
			if (user == null || user.AccountId.IsEmpty())
			{
				return;
			}
			isReconnecting = false;
			StartPushServer(false, UseUrlPushBack);
		}

		public void RefreshPCConfig()
		{
			// Queues RegisterPC on the data collector's task queue instead of running it on the
			// caller's thread.
			AirDataCollector.Instance.AddTask (new AirDataCollectorTaskHandler (RegisterPC), new object ());
		}

		/// <summary>
		/// The isReconnecting parameter shadows the field and only chooses between the Connecting
		/// and ReConnecting states; the field itself is not touched here.
		/// </summary>
		public void StartPushServer(bool isReconnecting, bool useUrlPushBack = false)
		{
            if(user == null ){
                Log.Information("would not login!");
                return;
            }
			PushConnectState = isReconnecting ? AirPushConnectState.ReConnecting : AirPushConnectState.Connecting;
			Log.Information ("isReconnecting:{0}, useUrlPushBack:{1}, _pushConnectState:{2}", 
				isReconnecting, useUrlPushBack, PushConnectState);
			// The old thread is aborted and given a second to wind down before a new thread with
			// the same name is added.
			ThreadManager.Shares.Abort ("PCPushThread", "");
			SeldeVia.Utility.WaitSeconds (1);
			ThreadManager.Shares.Add ("PCPushThread", delegate() {
                AirWatch watch = new AirWatch("PushConnecting");
				LoginWatch = watch;
				watch.Start();
				ConnectPushServer(Server_IP, useUrlPushBack);
				LoginWatch.Finish();
				Log.Debug("StartPushServer: " + LoginWatch.ElapsedMilliseconds, "");
            }, true);
		}

		private void ConnectPushServer(string server, bool useUrlPushBack = false)
		{
			try
			{
				PushWatch = new AirWatch("StartPushServer:");
				PushWatch.Start();
				ShutdownPushWatch();
				Log.Information("StartPushServer!");
				string refIp = string.Empty;
				string refPort = string.Empty;
				// After a listen failure the push and post URLs are reset, and GetPushUrl is
				// handed a retry count one past the configured retry count.
				if (SocketLastState == AirMsgType.WebSocketListenFail)
				{
					AirSetting.ResetPushAndPostUrl();
					pushRetryCount = AirConfig.Shares.RetryConnectPushCount + 1;
				}
				string surl = AirSetting.GetPushUrl(server, pushRetryCount, useUrlPushBack, out refPort, out refIp);
				// With no URL, a failure is reported only while Connecting. On a reconnect the
				// method just returns and the state stays ReConnecting.
				if (surl.IsEmpty())
				{
					Log.Information("GetPushUrl is empty!");
					if (PushConnectState == AirPushConnectState.Connecting)
					{ 
						CloseWebSocketByError(AirErrorCode.GetPushAddress, refIp, refPort);
					}
				}
				else
				{
					OpenWebSocket(surl);
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex, "StartPushServer:");
                // Any exception during setup ends in the same failure path as a missing address,
                // carrying the exception text.
                CloseWebSocketByError(AirErrorCode.ConnectPushSocket, ex.ToString(), "");
			}
		}

		/// <summary>
		/// Moves to NotConnected, sends WebSocketListenFail with an AirSignIn that holds the
		/// numeric code and the enum name, then sends a login stat marked with "0".
		/// </summary>
		void CloseWebSocketByError(AirErrorCode code, string refErrMsg, string refArgs2)
		{
			PushConnectState = AirPushConnectState.NotConnected;
			AirSignIn signIn = new AirSignIn
			{
				Code = ((int) code).ToString(),
				Msg = code.ToString()
			};
			OnCallBack(AirMsgType.WebSocketListenFail, signIn);
			SendPCLoginStat (User, (0).ToString (), code, refErrMsg, refArgs2, true);
		}

		/// <summary>
		/// Output a receives the raw reply text and is left empty when the request failed; b
		/// receives the error message. The MAC address fills two slots in the URL format. An empty
		/// result value returns false at once; otherwise CheckStatSuccess decides. Exceptions are
		/// logged and give false.
		/// </summary>
		private bool TryRegisterPC(out string a, out string b)
		{
			bool registered = false;
            b = "";
            a = "";
            try
			{
                string text = "";
                string strMacAddress = SeldeVia.Common.GetMacAddress();
                string strIpAddress = SeldeVia.Common.GetIPAddress();
                string computerName = WebHelper.Share.UrlEncode(SeldeVia.Common.GetComputerName());
                string osVersion = WebHelper.Share.UrlEncode(SeldeVia.Common.GetMacOSVersion());
                string sSoftVersion = SeldeVia.Common.GetSoftVersion();
                string channelId = WebHelper.Share.UrlEncode(SeldeVia.Common.GetChannelID());
                string url = string.Format(AirSetting.UrlRegPC, 
					         computerName, user?.AccountId??"", strMacAddress, AirHelper.Device_Type, strMacAddress, strIpAddress, 
					         AirFileServer.FILE_SERVER_PORT, osVersion, sSoftVersion, channelId);

				ExecuteResult executeResult = WebHelper.Share.GetString(url, token);
				if (!executeResult.NoError)
				{
                    b = executeResult.Message;
				}
				else
				{
					text = executeResult.ToString();
				}
                a = text;
                JsonObject resultJson = JsonParser.ParseString(text);
                if (resultJson != null && resultJson.ContainsKey("result"))
				{
                    KGarroVikID = resultJson.GetString("result", false);
					if (string.IsNullOrEmpty(KGarroVikID))
					{
                        Log.Information("RegisterPC string is null! {0}", text);
						return false;
					}
				}
				registered = CheckStatSuccess(text, "RegisterPC");
            }
            catch (Exception exception)
			{
                Log.Warning (exception, "RegisterPC");
			}
			return registered;
		}

		/// <summary>
		/// Runs when the socket opens. It resets lastMessageTime, which OnWsClosed compares
		/// against, marks the push as connected, starts pinging, and then sends the login frame.
		/// </summary>
		private void OnWsOpened(object a, EventArgs b)
		{
			try
			{
				lastMessageTime = DateTime.Now;
				OnPushConnected();
				StartPushPing();
				Log.Information("_WebSocket_onOpened");
				string acctKey = GetAcctKey();
				string appToken = GetAppToken();
				string strMac = SeldeVia.Common.GetMacAddress();
				// Each marker is literal text, and each value is preceded by its decimal length:
				// an acctKey of "abcd" yields "0x014abcd". The token's length comes before the
				// "0x06" marker and the token itself follows it.
				string strMsg = string.Format("0x01{0}{1}0x02{2}{3}{4}0x06{5}{6}{7}",
					acctKey.Length, acctKey, 
					appToken.Length, appToken,
                    token.Length, token, 
                    strMac.Length, strMac);

				if (xSocket != null) 
				{
					xSocket?.Send (strMsg);
                    xSocket?.Send("ping");
				}
			}
			catch (Exception ex) 
			{
				Log.Warning (ex, "Websocket_opend");
				// A failure here reports WebSocketListenFail but leaves PushConnectState as
				// OnPushConnected set it.
				OnCallBack(AirMsgType.WebSocketListenFail);
			}
		}

		/// <summary>
		/// A close less than 7 seconds after lastMessageTime counts as a quick drop. During a
		/// reconnect it bumps pushRetryCount, which the next GetPushUrl call receives, and reports
		/// it; during login it is reported as a login close.
		/// </summary>
		void OnWsClosed(object sender, EventArgs e)
		{
			try
			{
				if((DateTime.Now - lastMessageTime).TotalSeconds < 7)
				{
                    if (isReconnecting)
                    {
                        // Wraps the counter to zero before incrementing so it cannot overflow.
                        if (pushRetryCount >= Int32.MaxValue){
                            pushRetryCount = 0;
                        }
                        pushRetryCount++;
                        UrlReport(AirErrorCode.PushSocketClosedOnReconnect, string.Empty, string.Empty);
                    }
                    else
                    {
                        UrlReport(AirErrorCode.PushSocketClosedOnLogin, string.Empty, string.Empty);
                    }
				}
				Log.Information("CounterrePushConnect:{0}", pushRetryCount);
				CancelCheckNetwork();
				// Waits two seconds before closing the socket and acting on the state. While
				// Connecting it reports a failure; while Connected it restarts listening. Any
				// other state ends here.
				SeldeVia.Utility.WaitSeconds(2);
				CloseWebSocket(sender);
				AirWatch.StopWait("PushConnecting");
				if (PushConnectState == AirPushConnectState.Connecting)
				{
					OnCallBack(AirMsgType.WebSocketListenFail);
				}
				else if(PushConnectState == AirPushConnectState.Connected)
				{
					RestartPushListen(false, "websocket closed");
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "OnWsCloseOrOpenFail");
			}
		}

		/// <summary>
		/// Handles a socket error. Switches to URL push-back when the network is down, then follows
		/// the close path: a failure is reported while Connecting and the listener is restarted
		/// while Connected.
		/// </summary>
		void OnWsError(object a, ErrorEventArgs b)
		{
			try 
			{
				UseUrlPushBack = !SCNetworkReachability.Shares.NetworkIsConnected;
				CancelCheckNetwork();
				Log.Warning("_WebSocket_onError: {0}", b.ToString());
				CloseWebSocket(a);
				AirWatch.StopWait("PushConnecting");
				if (PushConnectState == AirPushConnectState.Connecting)
				{
					CloseWebSocketByError(AirErrorCode.ConnectPushSocket, b.Exception.ToString(), string.Empty);
				}
				else if (PushConnectState == AirPushConnectState.Connected)
				{
					RestartPushListen(false, "websocket error");
				}
			}catch (Exception ex) {
				Log.Warning (ex, "_WebSocket_onError");
			}
		}

        /// <summary>
        /// Each handler call enqueues its message and then drains the queue. The count is checked
        /// again inside the lock because another event thread may have emptied the queue between
        /// the outer check and the lock. Messages reach RecvedMsg in the order they were dequeued.
        /// </summary>
        private void OnWsMessageReceived(object a, MessageReceivedEventArgs b)
        {
            messageQueue.Enqueue(b.Message);
            while (messageQueue.Count > 0)
            {
                lock (messageQueueLocker)
                {
                    if (messageQueue.Count > 0)
                    {
                        string message = messageQueue.Dequeue();
                        RecvedMsg(message);
                    }
                }
            }
        }

		/// <summary>
		/// Binary frames are only written to the console and are not processed.
		/// </summary>
		void OnWsDataReceived(object a, DataReceivedEventArgs b)
		{
			Console.WriteLine ("_WebSocket_onDataReceived");
		}

        /// <summary>
        /// Does nothing while already Connected. The URI carries the push key, app token and
        /// session. TLS 1.0 to 1.2 are allowed, and the origin is the product domain formatted with
        /// the language name. Handlers are attached before Open so no early event is missed.
        /// </summary>
        void OpenWebSocket(string url)
		{
			Log.Information("OpenWebSocket: {0}", url);
			if (PushConnectState == AirPushConnectState.Connected) {
				return;
			}
			string uri = String.Format("{0}/api/socket_mac.ashx?ver=2&account={1}&poke_self=1&apptoken={2}&session={3}",
                url, AirHelper.GetPCPushKey(User.AccountId), GetAppToken(), User.SessionToken);
			SslProtocols protocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
            xSocket = new WebSocket (uri, "", null, null, 
                String.Format (AirSetting.UrlGarroVik.CheckDomain (),AirConfig.Shares.FilterLanguageName),
                "", WebSocketVersion.None, null, protocols);
			xSocket.Opened += new EventHandler(OnWsOpened);
			xSocket.Closed += new EventHandler(OnWsClosed);
			xSocket.Error += new EventHandler<ErrorEventArgs>(OnWsError);
			xSocket.MessageReceived += new EventHandler<MessageReceivedEventArgs>(OnWsMessageReceived);
			xSocket.DataReceived += new EventHandler<DataReceivedEventArgs>(OnWsDataReceived);
            xSocket.Open();
		}

		/// <summary>
		/// Returns without effect when the state is None. The ReConnecting check must come before
		/// the state is set to Connected, or a relisten would be reported as a first listen.
		/// </summary>
		private void OnPushConnected()
		{
            AirMsgType value = AirMsgType.WebSocketListenSuccess;
			if (PushConnectState == AirPushConnectState.None)
			{
				return;
			}
			CancelCheckNetwork();
			if (PushConnectState == AirPushConnectState.ReConnecting) {
				Log.Information("WebSocketReListenSuccess true");
				value = AirMsgType.WebSocketReListenSuccess;
			}
			reconnectCount = 0;
			PushConnectState = AirPushConnectState.Connected;
			AirWatch.StopWait("PushConnecting");
			if (PushWatch != null)
			{
				PushWatch.Finish();
                Log.Debug("StartPushServer Finish: " + PushWatch.ElapsedMilliseconds, "");
            }

            // The heartbeat is started on the main thread, and its failures are logged without
            // affecting the connection.
            SeldeVia.Utility.RunMainThread(delegate
            {
                try
                {
                    HeartBeatMgr.Instance.StartHeartBeat(PushConfig, this);
                }
                catch (Exception exception)
                {
                    Log.Warning(exception, "HeartBeatMgr");
                }
            });

            AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(RegisterPC), null);
			AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(User.GetDataFlow), null);

			Log.Information("WebSocket listen success");
			OnCallBack(value);
			string tot = LoginWatch != null ? LoginWatch.CurrentSeconds.ToString() : "NA";
			string cn = PushWatch != null ? PushWatch.CurrentSeconds.ToString() : "NA";
			// The first field is "0" for a first listen and "1" for a relisten. The timing fields
			// fall back to "NA" when a watch is missing.
			AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(AirDataCollector.Instance.SendPCLoginStat), 
				new string[] {
					value == AirMsgType.WebSocketListenSuccess ? "0" : "1", 
					"0", 
					user?.AccountId??"",
					KGarroVikID, 
					token, 
					user?.Account??"",
					LoginTpType.ToString(),
					tot, 
					cn,
				});

		}

		/// <summary>
		/// Starts the file server, resets the notice manager on the main thread with UnreadCount
		/// set to -1, and queues registration, data-flow retrieval and a login stat. There is no
		/// push-connect time here, so that field is "NA".
		/// </summary>
		public void LoginSuccess()
		{
			AirFileServer.Shares.Start("LoginSuccess");
			invoker.BeginInvokeOnMainThread (delegate {
				AirNotifyMgr.Instance.ServerChanged();
				AirNotifyMgr.Instance.UnreadCount = -1;
			});
			Log.Information ("LoginSuccess");

			AirDataCollector.Instance.AddTask (new AirDataCollectorTaskHandler (RegisterPC), new object ());

			AirDataCollector.Instance.AddTask (new AirDataCollectorTaskHandler (User.GetDataFlow), null);

			string tot = LoginWatch != null ? LoginWatch.CurrentSeconds.ToString() : "NA";
			string cn = "NA";

			AirDataCollector.Instance.AddTask(new AirDataCollectorTaskHandler(AirDataCollector.Instance.SendPCLoginStat), 
				new string[]{
					"0", 
					"0", 
					user?.AccountId??"",
					KGarroVikID, 
					token, 
					user?.Account??"",
					LoginTpType.ToString(), 
					tot, 
					cn
				});
		}

		/// <summary>
		/// Starts the heartbeat and replaces any existing ping manager, stopping the old one first
		/// so that only one runs.
		/// </summary>
		void StartPushedListener()
		{
            Log.Information ("StartPushedListener");
            HeartBeatMgr.Instance.StartHeartBeat (PushConfig, this);

			if (PushPingMgr != null) {
				PushPingMgr.Stop ();
			}

			PushPingMgr = new DevicePushPingMgr(PushConfig, this);
			PushPingMgr.Start ();
		}


		/// <summary>
		/// Returns true without a request when there is no mid or no user. A mid of "0" is replaced
		/// by (ServerTimeStamp − 3600000) × 1000; for example, a timestamp of 5000000 gives
		/// 1400000000.
		/// </summary>
		public bool GetOffLineMsg(Object objMaxMid)
		{
			if (objMaxMid == null || user == null) {
				return true;
			}
			bool result = false;
			try
			{
				string midmax = objMaxMid.ToString();
				string strAccountId = user?.AccountId??"";

				if (midmax.Compare("0")) {
					midmax = ((AirConfig.Shares.ServerTimeStamp - 3600000) * 1000).ToString();
				}
				string acctKey = GetAcctKey();
				string url = string.Format (AirSetting.UrlOffLineMsg, 
					AirSetting.UrlPostNoPrivate(strAccountId), acctKey, midmax, GetSignature(acctKey));
				ExecuteResult executeResult = WebHelper.Share.GetString (url, token);
				if (!executeResult.NoError) {
					Log.Debug("GetOffLineMsg: {0}, {1}, {2}", executeResult.ErrorCode.Value, executeResult.Message, url);
				}
				
				string strResult = executeResult.ToString ();
				JsonObject json = JsonParser.ParseString (strResult);
				// The status check sets the first result, but a non-empty data list forces true.
				result = CheckStatSuccess (strResult, "GetOffLineMsg");
				if (json != null && json.ContainsKey ("result")) {
					JsonObject objResult = json.GetObject ("result");
					if (objResult != null) {
						JsonArray offlineMessages = objResult.GetArray ("data");
						if (offlineMessages != null && offlineMessages.Count > 0) {
							long maxMid = -1;
							foreach (IJsonType t in offlineMessages) {
								JsonObject obj = (t as JsonObject);
								if (obj != null && obj.ContainsKey ("mid")) {
									Log.Debug ("OfflineGCM: {0}", obj.ToSaveString ());
									long mid = obj.GetLong ("mid");
									// Every message that carries a mid is passed on, whatever its
									// order in the list. The highest mid is stored even when the
									// status check failed.
									if (mid > maxMid) {
										maxMid = mid;
									}
									OnSocketWriteData (obj, "GetOffLineMsg");
								}
							}
							// If the list is non-empty but no entry has a mid, -1 is stored.
							mMaxMsgMid = maxMid;
							result = true;
						}
					}
				}
			} catch (Exception ex) {
				Log.Warning (ex, "GetOffLineMsg");
			}
			return result;
		}

        /// <summary>
        /// The content is cast to JsonObject and is null if it is not an object. It is shown before
        /// the thread that checks for the invite-accept timeout is started.
        /// </summary>
        private void HandleTeamInviteMsg(JsonObject a)
        {
            JsonObject b = a["content"] as JsonObject;
            ShowTeamInvite(b);
            ThreadManager.Shares.Add("CheckTeamInviteAgreeTimeOut2", new ThreadStart(CheckTeamInviteAgreeTimeOut), null);
        }
    }
}
