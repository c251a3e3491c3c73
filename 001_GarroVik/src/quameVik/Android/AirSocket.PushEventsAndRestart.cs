/*
 * Handles push messages arriving on the socket and keeps the push connection up by restarting it.
 * RecvEvent unwraps each envelope, drops messages addressed to another account, and drops
 * duplicates through a key kept in mlstHistoryMsg. It then routes the rest by ptype, or by body
 * type and event, to the receive handlers. RestartRemoteListen can be reached from an mps_config
 * resign flag or from outside callers; it repeatedly tears the connection down with
 * StopRemoteListen, waits a randomized, growing delay from NextRetryAfter, starts listening again
 * and blocks until connected or timed out. GetPCConfig pulls a server switch that decides whether
 * push statistics are sent.
 */
using System;
using System.Text;
using WebSocket4Net;
using quameVik.CoreFoundation;
using System.Threading;

namespace quameVik.Android
{
	public partial class AirSocket
	{
		#region MemberVar

		private static AirSocket mInstance = null;
		private static object mInstanceLocker = new object();
        /// <summary>
        /// 当前最新的一条消息
        /// </summary>
        private static long mMaxMsgMid = 0;
        /// <summary>
        /// 当前的进程
        /// </summary>
        private static int mPid = 0;
        #endregion

        #region Receive

        /// <summary>
        /// Processes one push envelope. The payload under "msg" may arrive as a JSON string or as
        /// an object, and both become one JsonObject before any field is read. Exceptions from
        /// either the outer or the inner phase are caught and logged here, so a malformed message
        /// is dropped without reaching the caller.
        /// </summary>
        private void RecvEvent(JsonObject dict)
        {
            try
            {
                JsonObject msg = null;

                JsonTypeCode code = dict["msg"].JsonTypeCode;
                // For any other JSON type, or a string that does not parse to an object, msg stays
                // null and the ContainsKey call below throws; the outer catch logs it.
                switch (code)
                {
                    case JsonTypeCode.String:
                        JsonString jsMsg = dict["msg"] as JsonString;
                        msg = JsonParser.ParseJson(jsMsg.Value) as JsonObject;
                        break;
                    case JsonTypeCode.Object:
                        msg = dict["msg"] as JsonObject;
                        break;
                    default:
                        break;
                }


                // dev stays null when there is no deviceid or the id is not among the user's
                // devices. Later steps still run, but the final event dispatch needs a device.
                AirDevice dev = null;
                //2014-03-12 增加判断如果是断开的消息，拿不到设备
                string strDeviceID;
                if (msg.ContainsKey("deviceid"))
                {
                    strDeviceID = (msg["deviceid"] as JsonString).Value;
                    if (mUser.Devices.ContainsKey(strDeviceID))
                        dev = mUser.Devices[strDeviceID];
                }

                AirMsgBase push = new AirMsgBase(dev);
                if (msg.ContainsKey("from"))
                    push.From = (msg["from"] as JsonString).Value;

                if (msg.ContainsKey("ptype"))
                    push.PType = (msg["ptype"] as JsonString).Value;

                JsonObject jsonObject = null;
                // The length is taken from the re-serialized payload, not from the raw frame, and
                // is reported with every statistic recorded for this message.
                int length = JsonParser.SaveString(msg).Length;
                AirDataCollector.Instance.AddReceiveMsgPushStat(dict, msg, AirPushState.RecvSuceess, string.Empty, length);
                bool blnFinishAction = true;
                bool blnDecryptFail = false;
                DecryptBody(msg, out blnFinishAction, out blnDecryptFail);
                AddToPushRecvStat(blnDecryptFail, blnFinishAction, dict, msg, length);
                JsonObject msgBody = msg["body"] as JsonObject;
                // A server message whose account_id differs from the logged-in user's ID
                // (case-insensitive) is not processed. Instead an error statistic is queued with
                // code -12001, the body uri and the foreign id, and the message returns before
                // deduplication.
                if (string.Compare(push.From, "server", true) == 0 && msg.ContainsKey("account_id"))
                {
                    //2014-08-18 11:22:55增加发送统计
                    //避免发送其他用户的统计命令给其他人，其他授权用户应该不发送，将统计流量进行错报
                    string strUserID = msg["account_id"].ToString();
                    if (string.Compare(mUser.ID, strUserID, true) != 0)
                    {
                        string strUri = string.Empty;
                        strUri = JsonGetValue.GetJsonString(msgBody, "uri");
                        AirDataCollector.Instance.AddTask(AirDataCollector.SendErrorStat, new string[] { "1", "0", mUser.ID, mDeviceID,
                            mSessionToken, mUser.Account, (-12001).ToString(),
                            strUri, strUserID });
                        return;
                    }
                }
                try
                {
                    // Messages lacking body or from never reach deduplication. Only ptype
                    // mps_config is acted on: it gets the body when that parsed as an object, and
                    // the whole message otherwise.
                    if (!msg.ContainsKey("body") || !msg.ContainsKey("from"))
                    {
                        switch (push.PType)
                        {
                            // 没有body没有from的消息
                            case "mps_config":
                                OnRecvMpsConfig(msgBody ?? msg);
                                break;

                            default:
                                break;
                        }
                        return;
                    }
                    string sType = JsonGetValue.GetJsonString(msgBody, "type");
                    if (msgBody != null)
                    {
                        // The event payload is looked up under body.data first and body.body
                        // second. If neither holds an object, jsonObject stays null.
                        if (msgBody.ContainsKey("data"))
                        {
                            jsonObject = msgBody["data"] as JsonObject;
                        }
                        else if (msgBody.ContainsKey("body"))
                        {
                            jsonObject = msgBody["body"] as JsonObject;
                        }
                    }
                    // The duplicate key is the device id (when known), then the body type, then a
                    // message index: payload bid, else payload time, else envelope mid. Example:
                    // device "D1", type "sms", bid "77" gives "D1sms77". Doubles use "R" so the
                    // same value always yields the same text. With no index at all, every such
                    // message of one device and type shares a key and only the first passes.
                    string strKey = string.Empty;
                    string strMsgIndexForKey = string.Empty;
                    if (jsonObject != null)
                    {
                        if (jsonObject.ContainsKey("bid"))
                        {
                            strMsgIndexForKey = JsonGetValue.GetJsonString(jsonObject, "bid");
                        }
                        else if (jsonObject.ContainsKey("time"))
                        {
                            double dTime = (jsonObject["time"] as JsonNumber).Value;
                            strMsgIndexForKey = dTime.ToString("R");
                        }
                        else if (dict.ContainsKey("mid"))
                        {
                            double dTime = (dict["mid"] as JsonNumber).Value;
                            strMsgIndexForKey = dTime.ToString("R");
                        }
                    }
                    else if (dict.ContainsKey("mid"))
                    {
                        double dTime = (dict["mid"] as JsonNumber).Value;
                        strMsgIndexForKey = dTime.ToString("R");
                    }

                    if (dev != null)
                        strKey = dev.DeviceID + sType + strMsgIndexForKey;
                    else
                        strKey = sType + strMsgIndexForKey;

                    // The key is recorded before the message is handled. A message that is dropped
                    // or fails further down therefore still counts as seen, and a resend with the
                    // same key is ignored.
                    if (mlstHistoryMsg.Contains(strKey))
                    {
                        return;
                    }
                    else
                    {
                        mlstHistoryMsg.Add(strKey);
                    }
                    // This branch covers a body that is not an object, or one that lacks type or
                    // event.
                    if (msgBody == null || !msgBody.ContainsKey("type") || !msgBody.ContainsKey("event"))
                    {
                        //没有type
                        if (msgBody == null)
                        {
                            // A body that is not a JSON object is used only for ptype user_update,
                            // whose body text is handed to RefreshUserInfo.
                            if (msg.ContainsKey("ptype") && msg["ptype"].ToString().Equals("user_update", StringComparison.OrdinalIgnoreCase))
                            {
                                RefreshUserInfo(msg["body"].ToString());         
                            }

                            return;
                        }
                        // Without an event, offline_file_notify and device_function_result go to
                        // their own handlers, and every other ptype goes to RecvCommFunction with
                        // the whole body. A body that has an event but no type ends at the return
                        // below.
                        if (!msgBody.ContainsKey("event"))
                        {
                            switch (push.PType)
                            {
                                case "offline_file_notify":
                                    RecvCloudDownload(msg);
                                    return;
                            case "device_function_result":
                                    RecvProgress(msgBody, dev, push);
                                    return;
                                default:
                                    break;
                            }
                            RecvCommFunction(msgBody, dev);
                            return;
                        }
                        return;
                    }
                    // Full dispatch needs a known device, a non-empty event and type, and a push
                    // connection in the Connected state. Otherwise the message is dropped,
                    // although its key is already recorded.
                    if (dev == null)
                        return;

                    var sEvent = ((JsonString)msgBody["event"]).Value;
                    if (string.IsNullOrEmpty(sEvent) || string.IsNullOrEmpty(sType))
                        return;

                    if (mPushConnectState != AirPushConnectState.Connected)
                        return;

                    // Other type values are ignored. Here comm_function_result receives the inner
                    // payload, whereas the branch above passes the whole body.
                    switch (sType)
                    {
                        case "comm":
                            RecvComm(jsonObject, sEvent, dev, push);
                            break;
                        case "sms":
                            RecvSMS(jsonObject, sEvent, dev, push);
                            break;
                        case "call":
                            RecvCallState(jsonObject, sEvent, dev, push);
                            break;
                        case "comm_function_result":
                            RecvCommFunction(jsonObject, dev);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    quameVik.CoreFoundation.Common.LogException(ex.ToString(), "RecvRemoteEvent.dictEvent");
                }
            }
            catch (Exception ex)
            {
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "RecvRemoteEvent");
            }
        }

        #endregion

        #region 接收推送 mps_config
        /// <summary>
        /// Acts only when url_resign is present and true. It clears the stored push and post URLs,
        /// tears down the listener and calls RestartRemoteListen on this same thread, so it returns
        /// only after reconnecting or running out of retries.
        /// </summary>
        private void OnRecvMpsConfig(JsonObject dictEvent)
        {
            bool blnIsResign = false;
            if (dictEvent.ContainsKey("url_resign"))
            {
                blnIsResign = (dictEvent["url_resign"] as JsonBoolean).Value;
                if (blnIsResign)
                {
                    AirSetting.ClearPushAndPostUrl();
                    StopRemoteListen(mUser.ID, mUser.SessionToken);
                    RestartRemoteListen();
                }
            }
        }
        #endregion

        #region Stat

        /// <summary>
        /// 将数据加入发送统计
        /// </summary>
        /// <param name="blnIsEncry"></param>
        /// <param name="blnIsDecryptSuccess"></param>
        /// <param name="dict"></param>
        /// <param name="dictMsg"></param>
        /// <param name="intPackageLength"></param>
        private void AddToPushRecvStat(bool blnIsEncry, bool blnIsDecryptSuccess, JsonObject dict, JsonObject dictMsg, int intPackageLength)
        {
            // Nothing is recorded unless the first argument is true; the second argument then
            // chooses DecryptSuccess or DecryptFail.
            if (blnIsEncry)
            {
                if (blnIsDecryptSuccess)
                    AirDataCollector.Instance.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.DecryptSuccess, string.Empty, intPackageLength);
                else
                    AirDataCollector.Instance.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.DecryptFail, string.Empty, intPackageLength);
            }
        }

        #endregion

        #region pull pc_config

        /// <summary>
        /// 获取是否发送数据统计
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool GetPCConfig(object obj)
        {
            // Returns true only when a user is set, the pc_config request (30 second timeout) gets
            // a response that IsStatSuccess accepts, and parsing does not throw.
            bool blnIsSuccess = false;
            if (this.mUser != null)
            {
                try
                {
                    string url = AirSetting.UrlGetPCConfig;
                    string response = WebHelper.GetString(url, 30);
                    if (IsStatSuccess(response, "GetPCConfig"))
                    {
                        ParsePCConfig(response);
                        blnIsSuccess = true;
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "GetPCConfig");
                }
            }
            return blnIsSuccess;
        }

        /// <summary>
        /// 解析pc_config
        /// </summary>
        /// <param name="strPCConfig"></param>
        private static void ParsePCConfig(string strPCConfig)
        {
            // Only data.push_stat_enable is read. When it is absent, the stored EnableSendPushStat
            // setting is left unchanged.
            JsonObject jSonObject = JsonParser.ParseString(strPCConfig);
            if (jSonObject.ContainsKey("data"))
            {
                var dictData = jSonObject["data"] as JsonObject;
                if (dictData.ContainsKey("push_stat_enable"))
                {
                    bool enable = (dictData["push_stat_enable"] as JsonBoolean).Value;
                    GarroVik.AirConfig.GetInstance().EnableSendPushStat = enable;
                }
            }
        }

        #endregion

        #region Connect Action
        /// <summary>
        /// 重新建立推送连接，超过重试次数仍未连上则通知监听失败
        /// </summary>
        public void RestartRemoteListen()
        {
            // The state is set to ReConnecting before the lock is taken, so a call made while a
            // restart is running returns at once instead of queueing behind it.
            if (this.mPushConnectState == AirPushConnectState.ReConnecting)
            {
                //已经在重连中，不重复发起
                return;
            }
            this.mPushConnectState = AirPushConnectState.ReConnecting;
            lock (mRestartListenLocker)
            {
                try
                {
                    // Each round stops the old connection, waits NextRetryAfter(count), counts the
                    // attempt and starts listening again. The loop ends when the state becomes
                    // Connected or mCurrentRetryCount reaches CnnMax. This method never resets the
                    // counter, so attempts add up across calls.
                    while (this.mCurrentRetryCount < this.mConfig.CnnMax && this.mPushConnectState != AirPushConnectState.Connected)
                    {
                        StopRemoteListen(mUser.ID, mUser.SessionToken);
                        quameVik.CoreFoundation.Common.Log(string.Format("RestartRemoteListen: {0}", mCurrentRetryCount));
                        quameVik.CoreFoundation.Utility.WaitSeconds(NextRetryAfter(mCurrentRetryCount));
                        this.mCurrentRetryCount++;
                        this.StartRemoteListen(true);
                        #region 阻塞程序和监控推送链接情况
                        // A fresh event is made per attempt, and the thread blocks for up to
                        // ConnectingTimeout seconds, converted to milliseconds. Setting
                        // mPushConnectionControl elsewhere ends the wait early, and the loop then
                        // re-checks the state.
                        mPushConnectionControl = new ManualResetEvent(false);
                        mPushConnectionControl.Reset();
                        //这里增加阻塞，直到收到Connected状态或者被abort掉
                        mPushConnectionControl.WaitOne(this.mConfig.ConnectingTimeout * 1000);
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "RestartRemoteListen");
                }
            }
            //2014-05-19 修改只有没连上的时候才报推送断开
            if (this.mPushConnectState != AirPushConnectState.Connected)
            {
                Common.Log("RestartRemoteListen.WebSocketListenFail");
                this.OnCallBack(AirMsgType.WebSocketListenFail);
            }
        }

        #endregion

        #region Helpers/Utlity

        /// <param name="userId">User identifier.</param>
        /// <param name="sessionToken">Session token.</param>
        public void StopRemoteListen(string userId, string sessionToken)
        {
            // Closes the socket first, then sends both unbind calls, then stops device pinging.
            // All of it is in one try, so an exception from an unbind call skips stopping the ping
            // manager and is only logged.
            try
            {
                closeWebSocket();
                //send unbind
                SendUnbindPC(sessionToken);
                PushUnbindToDevice(userId, sessionToken);
                if (mPushPingMgr != null)
                {
                    mPushPingMgr.Stop();
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "StopRemoteListen");
            }
        }


        /// <param name="userId"></param>
        /// <param name="sessionToken"></param>
        /// <param name="isNetworkDisconnect">是否是因为断网造成的断开链接,断网情况下不能进行网络操作必然超时，造成线程堆积，需要过滤</param>
        public void StopRemoteListen(string userId, string sessionToken, bool isNetworkDisconnect)
        {
            try
            {
                // Same order as the two-argument overload, except that the network unbind calls
                // are skipped when the disconnect came from losing the network.
                closeWebSocket();
                //send unbind
                if (!isNetworkDisconnect)
                {
                    SendUnbindPC(sessionToken);
                    PushUnbindToDevice(userId, sessionToken);
                }
                if (mPushPingMgr != null)
                {
                    mPushPingMgr.Stop();
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "StopRemoteListen");
            }
        }

        private void closeWebSocket()
        {
            // The null check looks at the socket of the current mode: mTcpSocket in TCP mode,
            // mRemoteSocket in WebSocket mode.
            if (this.mUseTCP ? this.mTcpSocket == null : this.mRemoteSocket == null)
                return;
            // In TCP mode the socket is also passed to RemoteWebSocket_Disponse after Close; the
            // WebSocket path only closes.
            if (this.mUseTCP)
            {
                this.mTcpSocket.Close();
                RemoteWebSocket_Disponse(this.mTcpSocket);
            }
            else
            {
                this.mRemoteSocket.Close();
            }
        }


        /// <summary>
        /// Sums two independent draws from [0, maxval), giving 0 to 2*maxval-2, with middle values
        /// most likely. For maxval 5 the result is 0..8. A negative maxval makes Random.Next throw.
        /// </summary>
        private int GetDeviceStartVal(int maxval)
        {
            int ret = maxval;
            Random rd = new Random();
            ret = rd.Next(maxval);
            ret += rd.Next(maxval);
            return ret;
        }


        /// <summary>
        /// Delay = random start + retry * CnnInterval. With CnnInterval 5, retry 0 waits 0-8 and
        /// retry 3 waits 15-23. The random part keeps clients that retry at the same moment from
        /// reconnecting in step.
        /// </summary>
        private int NextRetryAfter(int intCurrentRetry)
        {
            var c = this.mConfig.CnnInterval;
            int start = GetDeviceStartVal(c);
            return start + intCurrentRetry * c;

        }

        #endregion
       
    }
}
