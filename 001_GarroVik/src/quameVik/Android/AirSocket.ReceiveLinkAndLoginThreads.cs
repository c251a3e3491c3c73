/*
 * Handles the receive side of per-device WebSocket links, plus the account login and registration
 * flows, for a partial socket class. ThreadLinkWAN runs on a worker thread. It resolves a device's
 * socket address in up to three attempts, opens a WebSocket stored under the device ID in
 * mDictWebSocketWAN, and hooks open, close, error and message handlers. Recv routes incoming
 * frames by their "ptype" field, and a close or error unhooks the socket and removes it from that
 * map. ThreadLogin and ThreadRegister call AirHelper, convert the JSON reply and report each
 * outcome through OnCallBack. Every overload except the one taking a device dictionary funnels
 * into the four-argument form. Login stores mUser and the session token, which the linking and
 * receive paths rely on later.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using GarroVik;
using quameVik.CoreFoundation;
using WebSocket4Net;
using System.Windows.Forms;


namespace quameVik.Android
{
    public partial class AirSocket
    {
        #region 建立长连接
        #region 接收

        /// <summary>
        /// Expects dict["body"]["eventarray"] to be an array, and returns quietly when the body or
        /// that key is missing. Any exception, such as an element that is not a JsonString, is
        /// caught once around the whole loop, so the events after it in the same batch are not
        /// examined.
        /// </summary>
        private void RecvEvent(AirDevice dev, JsonObject dict)
        {
            try
            {
                JsonObject body = dict["body"] as JsonObject;
                if (body == null || !body.ContainsKey("eventarray"))
                {
                    return;
                }
                JsonArray arrayEvent = body["eventarray"] as JsonArray;

                foreach (var item in arrayEvent)
                {
                    JsonString jsonItem = (JsonString)item;
                    // Each array element holds its event as JSON text, so it is parsed a second
                    // time. Entries without both "event" and "data" are skipped rather than ending
                    // the batch.
                    JsonObject dictItem = JsonParser.ParseString(jsonItem.Value);
                    if (dictItem == null || !dictItem.ContainsKey("event") || !dictItem.ContainsKey("data"))
                        continue;
                    // The "as" cast yields null instead of throwing when "data" is not an object,
                    // so dictData can be null for a well-formed entry.
                    JsonObject dictData = dictItem["data"] as JsonObject;
                    string eventType = ((JsonString)dictItem["event"]).Value;
                    if (String.IsNullOrEmpty(eventType))
                        continue;

                    // Recognised names are grouped by area: app and notification, SMS, call,
                    // device status, contact, user, network flow, link contact and camera events.
                    switch (eventType)
                    {
                        case "notification":
                        case "app_install":
                        case "app_uninstall":
                        case "app_orientation":
                            break;

                        case "sms_sendresult":
                        case "sms_received":
                        case "sms_changed":
                        case "sms_hideNewSMSFlag":
                        case "sms_timeOffsetChanged":
                        case "sms_refreshList":
                        case "sms_timeOffsetInfo":
                        case "sms_deleted":
                            break;

                        case "call_state":
                        case "call_hangup":
                        case "call_pickup":
                        case "calllog_changed":
                            break;

                        case "device_status":
                        case "access_offline":
                        case "battery_offline":
                            break;

                        case "contact_changed":
                            break;

                        case "user_manage":
                            break;

                        case "networkflow":
                            break;

                        case "link_contact_delete":
                            break;

                        case "link_contact_change":
                            break;
                        case "camera_destroy":
                            break;
                        case "camera_created":
                            break;
                        case "cameraflash_open":
                            break;
                        case "cameraflash_close":
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "RecvEvent");
            }
        }

        /// <summary>
        /// Finds the owning device by scanning mDictWebSocketWAN for the entry whose value is this
        /// exact socket instance, then takes the device from mUser.Devices under the same key. The
        /// scan is linear in the number of linked devices.
        /// </summary>
        private void Recv(WebSocket sck, string strMsg)
        {
            try
            {
                AirDevice dev = null;
                foreach (var item in mDictWebSocketWAN)
                {
                    if (item.Value != null && item.Value == sck)
                    {
                        dev = mUser.Devices[item.Key];
                        break;
                    }
                }
                // Frames that are not a JSON object or have no "ptype" are dropped without a
                // callback.
                JsonObject dict = JsonParser.ParseJson(strMsg) as JsonObject;
                if (dict == null || !dict.ContainsKey("ptype"))
                {
                    return;
                }
                string ptype = ((JsonString)dict["ptype"]).Value;
                switch (ptype)
                {
                    // HasMatch is set before the callback, so repeated "match" frames on a device
                    // raise DeviceMatchSuccess and send the login check only for the first one.
                    case "match":
                        if (!dev.HasMatch)
                        {
                            dev.HasMatch = true;
                            OnCallBack(AirMsgType.DeviceMatchSuccess, string.Empty, dev);
                            string req = string.Empty;
                            // The login check is the step that follows a successful match. Its
                            // request text comes back through req.
                            SendCheckLogin(dev, out req);
                        }
                        break;
                    case "response":
                        RecvResponse(dev, dict);
                        break;
                    case "event":
                        RecvEvent(dev, dict);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here, not the exception message.
                Common.LogException(ex.StackTrace, "WebSocketLB_OnMessage");
            }
        }

        /// <summary>
        /// Any non-empty message counts as a successful heartbeat, even one that later fails to
        /// parse. A "mid" is recorded both in mMaxMsgMid and in the configuration's LatestPushMid
        /// before routing. When a frame has both "ptype" and "msg", the "ptype" branch wins.
        /// </summary>
        private void RecvRemote(string strMsg)
        {
            try
            {
                if (!string.IsNullOrEmpty(strMsg))
                {
                    this.mIsHeartBeatSuccess = true;
                }
                JsonObject dict = JsonParser.ParseJson(strMsg) as JsonObject;
                if (dict != null && dict.ContainsKey("mid"))
                {
                    // If "mid" is not a JsonNumber, the "as" cast gives null and .Value throws, so
                    // the frame ends in the catch without being routed.
                    mMaxMsgMid = (long)(dict["mid"] as JsonNumber).Value;
                    GarroVik.AirConfig.GetInstance().LatestPushMid = mMaxMsgMid;
                }
                if (dict == null || (!dict.ContainsKey("msg") && !dict.ContainsKey("ptype")))
                {
                    return;
                }
                if (dict.ContainsKey("ptype"))
                {
                    RecvConfig(dict);
                }
                else if (dict.ContainsKey("msg"))
                {
                    RecvEvent(dict);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "WebSocketLB_OnMessage");
            }
        }
        #endregion

        #region 唤醒手机
        /// <summary>
        /// Replaces the wake-up thread recorded for this device ID in mDictThreadWakeup. A previous
        /// thread that has not stopped is aborted first, and any exception from that is swallowed
        /// so the new thread is still started.
        /// </summary>
        private void Wakeup(AirDevice dev)
        {
            Thread threadWakeup = null;
            if (mDictThreadWakeup.ContainsKey(dev.DeviceID))
            {
                threadWakeup = mDictThreadWakeup[dev.DeviceID];
            }

            try
            {
                if (threadWakeup != null && threadWakeup.ThreadState != ThreadState.Stopped)
                {
                    threadWakeup.Abort();
                }
            }
            catch { }

            threadWakeup = new Thread(ThreadWakeUp);
            // The map entry is updated before Start, so a later Wakeup for the same device finds
            // this thread even while it is still running.
            mDictThreadWakeup[dev.DeviceID] = threadWakeup;
            // Background threads do not keep the process alive at shutdown.
            threadWakeup.IsBackground = true;
            threadWakeup.Start(dev);
        }

        /// <summary>
        /// Runs on the thread started by Wakeup with the device as its state. Exceptions are logged
        /// here because an unhandled exception on a thread would end the process.
        /// </summary>
        private void ThreadWakeUp(object state)
        {
            try
            {
                AirDevice dev = state as AirDevice;
                this.SendPushPing(dev);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "WakeUpThread"); 
            }
        }
        #endregion

        /// <summary>
        /// Runs with the device as its thread state. It tears down any existing socket for the
        /// device, resolves the socket address with retries and opens a new socket. It then starts
        /// the wake-up, requests the bit-data address, and finally blocks on a per-device
        /// ManualResetEvent for up to 35 seconds.
        /// </summary>
        private void ThreadLinkWAN(object state)
        {
            try
            {
                // Close Session First on SessionWanMap.
                WebSocket sck = null;
                AirDevice dev = state as AirDevice;
                if (mDictWebSocketWAN.ContainsKey(dev.DeviceID))
                {
                    sck = mDictWebSocketWAN[dev.DeviceID];
                    // The handlers are detached before Close so that the old socket's Closed event
                    // does not reach DisponseWebSocket and report a disconnect for a device that
                    // is being relinked.
                    sck.Opened -= WebSocket_OnOpen;
                    sck.Closed -= WebSocket_OnClose;
                    sck.Error -= WebSocket_OnError;
                    sck.MessageReceived -= WebSocket_OnMessage;
                    sck.Close();
                    mDictWebSocketWAN.Remove(dev.DeviceID);
                }
                // Attempt 1 runs at once, and a failure on attempt 1 or 2 leads to a 2-second
                // sleep before the next try. After a third failure i becomes 4 and the method
                // returns without opening a socket, so the worst case sleeps about 4 seconds in
                // total.
                int maxTryTime = 3;
                int i = 0;

                AirMsgType msgType = AirMsgType.DeviceGetSocketAddress;
                this.OnCallBack(msgType, string.Empty, dev);
                JsonObject dataAddress = null;
                AirLBSData data = null;
                while (true)
                {
                    // Later steps read mUser, so the loop stops as soon as it is null.
                    if (mUser == null)
                        return;

                    i++;
                    if (i > maxTryTime)
                    {
                        return;
                    }

                    if (i > 1)
                    {
                        Thread.Sleep(2000);
                    }

                    // A null address and an unconvertible address raise different failure
                    // callbacks, but both retry.
                    dataAddress = AirHelper.GetDataAddress(dev.DeviceID);
                    if (dataAddress == null)
                    {
                        msgType = AirMsgType.DeviceGetSocketAddressFaild;
                        this.OnCallBack(msgType, string.Empty, dev);
                        continue;
                    }
                    data = AirLBSData.Convert(dataAddress);
                    if (data == null)
                    {
                        msgType = AirMsgType.DeviceCanNotAnalysisData;
                        this.OnCallBack(msgType, string.Empty, dev);
                        continue;
                    }
                    break;
                }
                dev.LBSData = data;
                // With WsUrl W, device ID 42 and token T, the URL becomes "W/web?id=42&token=T".
                // The values are inserted without escaping.
                string url = string.Format("{0}/web?id={1}&token={2}", data.WsUrl, dev.DeviceID, dev.ChannelToken);

                dev.LBSData.RealDataUrl = url;

                List<KeyValuePair<string, string>> cookies = new List<KeyValuePair<string,string>>();
                List<KeyValuePair<string, string>> customHeaderItems = new List<KeyValuePair<string, string>>();

                // The WebSocket4Net arguments are an empty subprotocol, empty cookie and header
                // lists, an empty user agent, AirSetting.UrlGarroVik as the origin, and the RFC
                // 6455 protocol version.
                sck = new WebSocket(url, string.Empty, cookies, customHeaderItems, string.Empty, AirSetting.UrlGarroVik, WebSocketVersion.Rfc6455);
                // The socket is stored in the map before Open, so Recv can map the first incoming
                // frames back to this device.
                mDictWebSocketWAN[dev.DeviceID] = sck;
                sck.Opened += WebSocket_OnOpen;
                sck.Closed += WebSocket_OnClose;
                sck.Error += WebSocket_OnError;
                sck.MessageReceived += WebSocket_OnMessage;

                // WebSocket4Net opens asynchronously, and success or failure arrives later through
                // the Opened, Error or Closed handlers.
                sck.Open();

                Wakeup(dev);

                this.OnCallBack(AirMsgType.DeviceConnecting, string.Empty, dev);

                GetBitDataAddress(dev);

                // The timeout event is not created when mUser was cleared during the steps above.
                if (mUser == null)
                    return;
                // A new event replaces any earlier one for this device.
                mConnectTimeoutControllers[dev.DeviceID] = new System.Threading.ManualResetEvent(false);
                mConnectTimeoutControllers[dev.DeviceID].Reset();

                // The wait blocks this thread for up to 35 seconds and ends early only if the
                // event is set. Its result is ignored, so a timeout and a signal both end the
                // thread the same way.
                mConnectTimeoutControllers[dev.DeviceID].WaitOne(35000, false);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ThreadLinkWAN");
            }
        }

        /// <summary>
        /// Shared by the close and error handlers. It detaches all four handlers first so that
        /// further events from this socket are not processed. It then removes the socket's map
        /// entry and reports SocketDisconnect for the device, if one exists under that key.
        /// </summary>
        private void DisponseWebSocket(WebSocket sck)
        {
            try
            {
                sck.Opened -= WebSocket_OnOpen;
                sck.Closed -= WebSocket_OnClose;
                sck.Error -= WebSocket_OnError;
                sck.MessageReceived -= WebSocket_OnMessage;
                // When mUser is null the handlers are still detached, but the map entry is left in
                // place.
                if (mUser == null)
                    return;
                foreach (var item in mDictWebSocketWAN)
                {
                    if (item.Value == sck)
                    {
                        // The break right after Remove is required, because advancing a Dictionary
                        // enumerator after the collection changes throws.
                        mDictWebSocketWAN.Remove(item.Key);
                        if (mUser.Devices.ContainsKey(item.Key))
                        {
                            AirDevice dev = mUser.Devices[item.Key];
                            this.OnCallBack(AirMsgType.SocketDisconnect, string.Empty, dev);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "DisponseWebSocket");
            }
        }

        private void WebSocket_OnOpen(object sender, EventArgs e)
        {
            quameVik.CoreFoundation.Common.Log("WebSocketClient Open");
        }

        private void WebSocket_OnMessage(object sender, MessageReceivedEventArgs e)
        {
            // The sender is the socket that raised the event, which Recv uses to find its device.
            Recv(sender as WebSocket, e.Message);
        }

        private void WebSocket_OnClose(object sender, EventArgs e)
        {
            quameVik.CoreFoundation.Common.Log("WebSocketClient Close");
            DisponseWebSocket(sender as WebSocket);
        }

        private void WebSocket_OnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            quameVik.CoreFoundation.Common.Log("SocketClient_OnError");
            DisponseWebSocket(sender as WebSocket);
        }
        #endregion

        #region >>>>>> 接收演示 发送消息的返回  <<<<<<< <<<<<<<


        #region 发送以及异步的回调信息

        /// <summary>
        /// Unlike the other overloads, this one takes a set of changed devices and does not update
        /// any device's LastMsgType. Listener exceptions are logged here rather than propagated.
        /// </summary>
        public void OnCallBack(AirMsgType t, Dictionary<string, AirDevice> changedDevices)
        {
            try
            {
                if (this.mm != null)
                {
                    this.mm(this, new AirEventArgs(t, changedDevices));
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.OnCallBack");
            }
        }

        public void OnCallBack(AirMsgType t, AirDevice dev)
        {
            // Passes a null message and an empty error text.
            OnCallBack(t, null, dev, string.Empty);
        }
        public void OnCallBack(AirMsgType t)
        {
            OnCallBack(t, null, null, string.Empty);
        }
        public void OnCallBack(AirMsgType t, object msg)
        {
            OnCallBack(t, msg, null, string.Empty);
        }
        public void OnCallBack(AirMsgType t, object msg, AirDevice dev)
        {
            OnCallBack(t, msg, dev, string.Empty);
        }
        /// <summary>
        /// Records t as the device's LastMsgType before raising, so a listener reading the device
        /// sees the new type. Exceptions thrown by listeners are caught and logged, so they do not
        /// escape into the socket or worker thread that raised the callback.
        /// </summary>
        public void OnCallBack(AirMsgType t, object msg, AirDevice dev, string err)
        {
            try
            {
                if (dev != null)
                {
                    dev.LastMsgType = t;
                }
                if (this.mm != null)
                {
                    this.mm(this, new AirEventArgs(t, msg, dev, err));
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.OnCallBack");
            }
        }
        #endregion



        #endregion

        #region 发送
        /// <summary>
        /// Uses password login when the stored AutoToken is empty and token login otherwise. Checks
        /// then run in order: null reply, unconvertible reply, account mismatch, non-"1" code,
        /// missing user, empty session. Each failed check reports and stops. Success stores mUser
        /// and mSessionToken, hooks the device callbacks and raises UserLoginSuccess.
        /// </summary>
        private void ThreadLogin()
        {
            try
            {
                
                string reqdata = string.Empty;
                string resdata = string.Empty;
                JsonObject dict = null;
                if (string.IsNullOrEmpty(AirConfig.GetInstance().AutoToken))
                {
                    dict = AirHelper.Login(mAcct, mPwd, out resdata, out reqdata);
                }
                else
                {
                    dict = AirHelper.AutoLogin(mAcct, AirConfig.GetInstance().AutoToken, out resdata, out reqdata);
                }

                if (dict == null)
                {
                    Common.Log("dict is null", "ThreadLogin");
                    this.SendLoginFail(AirErrorCode.Signin, reqdata, resdata);
                    // The numeric value is passed as the callback message.
                    OnCallBack(AirMsgType.UserLoginFailed, -10000);
                    return;
                }
                AirSignIn signIn = AirSignIn.Convert(dict);
                if (signIn == null)
                {
                    Common.Log("signIn is null", "ThreadLogin");
                    OnCallBack(AirMsgType.UserLoginCanNotAnalysisData);
                    this.SendLoginFail(AirErrorCode.Signin, reqdata, resdata);
                    return;
                }
                // The comparison ignores case and surrounding spaces, so an account returned as "
                // Ab " matches "ab". The request text is rebuilt from the stored credentials for
                // the failure report.
                if (signIn.User != null && !signIn.User.Account.IsEmpty() && string.Compare(signIn.User.Account.Trim(), mAcct.Trim(), true) != 0)
                {
                    reqdata = AirHelper.GetLoginReq(mAcct, mPwd);
                    this.SendLoginFail(AirErrorCode.UserAccountDoesNotMatch, reqdata, resdata);
                    OnCallBack(AirMsgType.UserAccountDoesNotMatch);
                    return;
                }
                // 第一步处理 Code 请求的错误信息。

                switch (signIn.Code)
                {
                    // Code "1" continues. Known negative codes map to specific message types, with
                    // -6 and -7 also passing the server's text. Any other code is passed through
                    // as the message.
                    case "1":
                        // Go Ahead.
                        break;
                    case "-1":
                        OnCallBack(AirMsgType.UserLoginFailed);
                        break;
                    case "-2":
                        OnCallBack(AirMsgType.UserLoginAccountDoesnotExist);
                        break;
                    case "-3":
                        OnCallBack(AirMsgType.UserLoginPasswordIsNotCorrect);
                        break;
                    case "-4":
                        OnCallBack(AirMsgType.UserLoginTokenInvalid);
                        break;
                    case "-5":
                        OnCallBack(AirMsgType.UserLoginFailedCountNimiety);
                        break;
                    case "-6":
                        OnCallBack(AirMsgType.UserLoginMaintenance, signIn.Msg);
                        break;
                    case "-7":
                        OnCallBack(AirMsgType.UserLoginVersionIsLow, signIn.Msg);
                        break;
                    default:
                        OnCallBack(AirMsgType.UserLoginReturnErrorCode, signIn.Code);
                        break;
                }

                // 第二布处理登陆的信息。
                if (string.Compare(signIn.Code, "1") != 0)
                {
                    // Every code other than "1" stops here after logging the reply. Codes -2 and
                    // -3 are reported as a user-name-or-password error, and the rest as a general
                    // sign-in failure.
                    Common.Log("signIn =" + dict.ToString(), "ThreadLogin");
                    if (string.Compare(signIn.Code, "-2") == 0 || string.Compare(signIn.Code, "-3") == 0)
                        this.SendLoginFail(AirErrorCode.UserNameOrPwdError, reqdata, resdata);
                    else
                        this.SendLoginFail(AirErrorCode.Signin, reqdata, resdata);
                    return;
                }
                // This case raises a callback only, without SendLoginFail.
                if (signIn.User == null)
                {
                    OnCallBack(AirMsgType.UserLoginFailed);
                    return;
                }
                // mUser is set before the session request and stays set even if that request fails
                // below.
                mUser = signIn.User;

                mUser.SessionToken = GetSession(out reqdata);
                mSessionToken = mUser.SessionToken;

                // An empty session token stops the flow before the device callbacks are hooked or
                // success is raised.
                if (mSessionToken.IsEmpty())
                {
                    Common.Log("Session is null", "ThreadLogin");

                    this.FailToConnectPush(AirErrorCode.GetSession, reqdata, mSessionToken);
                    return;
                }

                foreach (var dev in mUser.Devices.Values)
                {
                    // Removing before adding means a repeated login on the same device objects
                    // does not leave duplicate subscriptions from this code.
                    dev.DeviceStatusChangesCallBack -= DeviceStatusChangesCallBack;
                    dev.DeviceStatusChangesCallBack += DeviceStatusChangesCallBack;

                    dev.TipCountChangesCallBack -= TipCountChangesCallBack;
                    dev.TipCountChangesCallBack += TipCountChangesCallBack;
                }
                Common.Log("login success", "ThreadLogin");
                OnCallBack(AirMsgType.UserLoginSuccess);
            }
            catch (Exception ex)
            {
                // The exception text is sent as the request data, and the numeric code is passed
                // to listeners as the message.
                this.SendLoginFail(AirErrorCode.SignInOtherException, ex.ToString(), string.Empty);
                OnCallBack(AirMsgType.UserLoginReturnErrorCode, -13000);
                Common.LogException(ex.StackTrace, "ThreadLogin");
            }
        }

        #endregion

        #region 注册
        /// <summary>
        /// Maps the server's registration code to a message type. Every branch after a successful
        /// conversion passes the server's Msg. Unlike login, an unknown code sends the message text
        /// rather than the code itself.
        /// </summary>
        private void ThreadRegister(string acct, string pwd, string nickname, string strCaptcha, string strPhpsessid, bool isThirdParty)
        {
            try
            {
                JsonObject dict = AirHelper.Register(acct, pwd, nickname, strCaptcha, strPhpsessid, isThirdParty);
                // A null reply and an unconvertible reply raise different callbacks, and neither
                // carries server text.
                if (dict == null)
                {
                    OnCallBack(AirMsgType.RegisterFailed);
                    return;
                }
                AirSignUp reg = AirSignUp.Convert(dict);
                if (reg == null)
                {
                    OnCallBack(AirMsgType.RegisterCanNotAnalysisData);
                    return;
                }
                else if (reg.Code == "0")
                    OnCallBack(AirMsgType.RegisterFailed, reg.Msg);
                else if (reg.Code == "1")
                {
                    OnCallBack(AirMsgType.RegisterSuccess, reg.Msg);
                }
                else if (reg.Code == "-6")
                    OnCallBack(AirMsgType.RegisterMaintenance, reg.Msg);
                else if (reg.Code == "-11")    // 频繁提交。
                    OnCallBack(AirMsgType.RegisterInterfaceAstrict, reg.Msg);
                else if (reg.Code == "-12")
                    OnCallBack(AirMsgType.RegisterVerificationCodeEfficacy, reg.Msg);
                else if (reg.Code == "-13")
                    OnCallBack(AirMsgType.RegisterVerificationCodeFailed, reg.Msg);
                else if (reg.Code == "201")   // Email为空。
                    OnCallBack(AirMsgType.RegisterEmailEmpty, reg.Msg);
                else if (reg.Code == "202") // Email已被注册。
                    OnCallBack(AirMsgType.RegisterEmailExist, reg.Msg);
                else if (reg.Code == "203") // Email 格式违法。
                    OnCallBack(AirMsgType.RegisterEmailFormatFailed, reg.Msg);
                else if (reg.Code == "402") // 昵称敏感。
                    OnCallBack(AirMsgType.RegisterNickMecism, reg.Msg);
                else if (reg.Code == "301") // 密码为空。
                    OnCallBack(AirMsgType.RegisterPasswordEmpty, reg.Msg);
                else if (reg.Code == "302") // 新密码格式错误。
                    OnCallBack(AirMsgType.RegisterPasswordFormatFailed, reg.Msg);
                else if (reg.Code == "303") // 确认新密码错误。
                    OnCallBack(AirMsgType.RegisterPasswordVerificationFailed, reg.Msg);
                else
                    OnCallBack(AirMsgType.RegisterReturnErrorCode, reg.Msg);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ThreadLogin");
            }
        }
        #endregion

        #region 回复
        /// <summary>
        /// Copies the device, From and PType fields from the envelope onto the concrete message, so
        /// listeners get the routing details together with the payload.
        /// </summary>
        private void SetAirMsgBase(AirMsgBase msgbase, IAirMsg msg)
        {
            msg.Device = msgbase.Device;
            msg.From = msgbase.From;
            msg.PType = msgbase.PType;
        }
        #region Comm
        /// <summary>
        /// Only "notification" is handled. A notification that the configuration filters for this
        /// device is neither stored nor raised. Otherwise it is written to the notification
        /// database before the emptiness check, so one with an empty title and blank content is
        /// stored but not raised.
        /// </summary>
        private void RecvComm(JsonObject dictData, string eventType, AirDevice dev, AirMsgBase msgBase)
        {
            try
            {
                switch (eventType)
                {
                    case "notification":
                        AirNotify notify = AirNotify.Convert(dictData);
                        if (dev != null && AirConfig.GetInstance().IsFileNotifyFiltered(dev.DeviceID, notify.Content))
                        {
                            return;
                        }
                        SetAirMsgBase(msgBase, notify);
                        AirNotifyDB.GetInstance().InsertNotify(notify);
                        // Content is trimmed without a null check, so a null content throws here
                        // and ends in the catch after the notification has already been stored.
                        if (string.IsNullOrEmpty(notify.Title) && string.IsNullOrEmpty(notify.Content.Trim()))
                        {
                            return;
                        }
                        if (dev == null)
                        {
                            Common.Log("RecvComm-> dev is null");
                        }
                        if (notify != null && dev != null)
                        {
                            // Notifications are kept by MsgID, so a repeated ID replaces the
                            // earlier entry before the callback.
                            dev.Notify[notify.MsgID] = notify;
                            OnCallBack(AirMsgType.SocketNotify, notify, dev);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "RecvComm");
            }
        }
        #endregion

        #region Sms
        /// <summary>
        /// "sms_changed" is handled by the same routine as "sms_sendresult". Other SMS event names
        /// are ignored here.
        /// </summary>
        private void RecvSMS(JsonObject dictData, string eventType, AirDevice dev, AirMsgBase msgBase)
        {
            try
            {
                switch (eventType)
                {
                    case "sms_received":
                        this.ReceivedSMS(dev, dictData);
                        break;
                    case "sms_sendresult":
                        this.RecvSMSSendResult(dev, dictData);
                        break;
                    case "sms_changed":
                        this.RecvSMSSendResult(dev, dictData);
                        break;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "RecvSMS");
            }
        }
        #endregion

        #region 进度
        /// <summary>
        /// Requires "pid", "result" and "uri", and dispatches on the uri prefix. The end-call and
        /// mute paths look up the pending call state by pid, set its result type and a success
        /// flag, and raise CallState with it.
        /// </summary>
        private void RecvProgress(JsonObject dictData, AirDevice dev, AirMsgBase msgBase)
        {
            try
            {
                if (!dictData.ContainsKey("pid") || !dictData.ContainsKey("result") || !dictData.ContainsKey("uri"))
                {
                    return;
                }
                JsonObject result = dictData["result"] as JsonObject;
                string strUri = ((JsonString)dictData["uri"]).Value;
                string pid = string.Empty;
                AirCallState callSate = null;
                JsonObject dictResult = null;
                if (strUri.StartsWith("/sdctl/sms/send/single/"))
                {
                    // Do Nothing.
                }
                else if (strUri.StartsWith("/sdctl/calllog/endcall/"))
                {
                    // The numeric pid becomes a whole-number string, so a pid of 17 looks up the
                    // CallState entry "17".
                    pid = Convert.ToInt64(((JsonNumber)dictData["pid"]).Value).ToString(); ;
                    if (dev.CallState.ContainsKey(pid))
                    {
                        callSate = dev.CallState[pid];
                        callSate.CallStateType = AirCallStateType.EndcallResult;
                    }
                    dictResult = dictData["result"] as JsonObject;
                    // The decline succeeded only when the string form of the result's "return"
                    // value equals "0", compared ignoring case.
                    callSate.IsDeclineSuccess = String.Equals(dictResult["return"].ToString(), "0", StringComparison.OrdinalIgnoreCase);
                    this.OnCallBack(AirMsgType.CallState, callSate, dev);
                }
                else if (strUri.StartsWith("/sdctl/calllog/mute/"))
                {
                    pid = Convert.ToInt64(((JsonNumber)dictData["pid"]).Value).ToString(); ;
                    // Unlike the end-call path, this lookup has no ContainsKey check first.
                    callSate = dev.CallState[pid];
                    callSate.CallStateType = AirCallStateType.MuteResult;
                    dictResult = dictData["result"] as JsonObject;
                    // Mute success uses the same "0" test on the result's "return" value.
                    callSate.IsMuteSuccess = String.Equals(dictResult["return"].ToString(), "0", StringComparison.OrdinalIgnoreCase);
                    this.OnCallBack(AirMsgType.CallState, callSate, dev);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "RecvProgress");
            }
        }
        #endregion

        /// <summary>
        /// Translates the changed tip-count property into the message area it belongs to. An
        /// unrecognised property name keeps the SocketNotify default. TipCountChange is raised with
        /// that area as the message and the device from the event.
        /// </summary>
        private void TipCountChangesCallBack(object sender, AirDeviceStatusArgs e)
        {
            AirMsgType msgType = AirMsgType.SocketNotify;
            switch (e.PropertyName)
            {
                case "TipCountOfNotify":
                    msgType = AirMsgType.SocketNotify;
                    break;
                case "TipCountOfCall":
                    msgType = AirMsgType.CallState;
                    break;
                case "TipCountOfSMS":
                    msgType = AirMsgType.SocketSms;
                    break;
                case "TipCountOfFileTransfer":
                    msgType = AirMsgType.SocketFileTransfer;
                    break;
            }
            OnCallBack(AirMsgType.TipCountChange, msgType, e.Device);
        }

        /// <summary>
        /// Relays a device status change to listeners, with no other data.
        /// </summary>
        private void DeviceStatusChangesCallBack(object sender, AirDeviceStatusArgs e)
        {
            OnCallBack(AirMsgType.DeviceStatusChange, e.Device);
        }
        #endregion
    }
}
