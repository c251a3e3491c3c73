/*
 * Handles the push-channel side of AirSocket: reacting to network reachability changes, a one-shot
 * timer that starts the heartbeat after connecting, tearing down the push WebSocket, and parsing
 * and dispatching incoming push messages. Incoming text flows from recvPushMessage(string) to
 * recvPushMessage(JsonObject) and then to RecvMsg. RecvMsg resolves the sending device, decrypts
 * the body, drops repeats by a checksum kept in _lstHistoryMsg, and routes by ptype, event or type
 * to handler methods and OnCallBack notifications. It also pulls cloud download records in pages
 * of 20. Keyed ManualResetEvent waits let a thread block until a heartbeat or reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using SeldeVia;
using WebSocket4Net;
using System.Timers;
using System.Web.Services;
using Newtonsoft.Json.Linq;
using SuperSocket.ClientEngine;
using Foundation;
using SystemConfiguration;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        #region event
        /// <summary>
        /// Reachability handler. On connect it only raises NetworkConnected. On disconnect it
        /// resets the push state, stops remote listening, empties the nearby list and marks Android
        /// user devices offline, raising callbacks so listeners refresh. The closing log line runs
        /// on both paths.
        /// </summary>
        private void networkConnectChange(object sender, EventArgs e)
        {
            // The handler expects its sender to be the reachability watcher; the as-cast gives
            // null for any other sender.
            var watcher = sender as SCNetworkReachability;

            if (watcher.NetworkIsConnected)
            {               
                OnCallBack(AirMsgType.NetworkConnected);
            }
            else
            {
                // The state is reset before the callbacks below, so receivers of
                // NetworkDisconnected already read NotConnected.
                PushConnectState = AirPushConnectState.NotConnected;
                StopRemoteListen(true);

                OnCallBack(AirMsgType.NetworkDisconnected);

                // The list is emptied before NearbyDeviceRefresh is raised, so receivers of that
                // callback see no nearby devices.
                NearbyDevices.Clear();
                OnCallBack(AirMsgType.NearbyDeviceRefresh);
                try
                {
                    if (User != null && User.Devices != null && User.Devices.Count > 0)
                    {
                        // Only Android devices are forced OffLine; other device types keep their
                        // status. An exception here is logged and does not stop the final log
                        // line.
                        User.Devices.ForEach(obj => 
                        {
                            if (obj.DeviceType == AirDeviceType.Android)
                            {
                                obj.Status = AirDeviceStatus.OffLine;
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "networkConnectChange");
                }
            }

            Log.Information("AirSocket->network change, network connected: {0}, PushConnectState: {1}", watcher.NetworkIsConnected, PushConnectState);
        }

        /// <summary>
        /// Stopping first makes sure at most one listen timer exists, so repeated starts never
        /// leave two timers firing.
        /// </summary>
        private void startPushListenTimer()
        {
            stopPushListenTimer();

            // The Elapsed handler stops and disposes this timer on its first tick, so it fires
            // once, 20000 ms (20 seconds) after start, even though it is not set to one-shot here.
            _tmrListenTimer = new System.Timers.Timer
            {
                Interval = 20000,
            };
            _tmrListenTimer.Elapsed += tmrPushListenTimer_Elapsed;
            _tmrListenTimer.Start();
        }

        /// <summary>
        /// The handler is detached before Stop and Dispose, and the field is nulled, so a second
        /// call is a no-op.
        /// </summary>
        private void stopPushListenTimer()
        {
            if (_tmrListenTimer != null)
            {
                _tmrListenTimer.Elapsed -= tmrPushListenTimer_Elapsed;
                _tmrListenTimer.Stop();
                _tmrListenTimer.Dispose();
                _tmrListenTimer = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread 20 seconds after start. It disposes its own timer and then starts
        /// the heartbeat only when the push connection is Connected and HeartBeatMgr has not
        /// already started. In every other case it does nothing and does not re-arm the timer.
        /// </summary>
        private void tmrPushListenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                stopPushListenTimer();

                if (PushConnectState != AirPushConnectState.Connecting
                    && PushConnectState == AirPushConnectState.Connected && !HeartBeatMgr.Instance.HasStarted)
                {
                    startPushHeartBeat();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tmrListenTimer_Elapsed");
            }
        }

        /// <summary>
        /// Unsubscribing all four socket handlers before Close keeps the close from running
        /// pushSocket_OnClose or pushSocket_OnError. Close is called only while the socket is
        /// alive. StopHeartBeat and the SocketDisconnect callback run even when _pushSocket was
        /// already null.
        /// </summary>
        private void pushSocket_Disponse(object sender)
        {
            try
            {                
                if (_pushSocket != null)
                {
                    _pushSocket.Opened -= pushSocket_OnOpen;
                    _pushSocket.Closed -= pushSocket_OnClose;
                    _pushSocket.Error -= pushSocket_OnError;
                    _pushSocket.MessageReceived -= pushSocket_OnMessage;
                    if (_pushSocket.IsAlive())
                    {
                        _pushSocket.Close();
                    }
                    _pushSocket.Dispose();
                    _pushSocket = null;
                }
                HeartBeatMgr.Instance.StopHeartBeat();
                OnCallBack(AirMsgType.SocketDisconnect, string.Empty);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RemoteWebSocket_Disponse");
            }
        }
        #endregion

        #region remote interface
        /// <summary>
        /// With no current user the key is derived from an empty account id.
        /// </summary>
        public string GetAcctKey()
        {
            return AirHelper.GetPCPushKey(mUser?.AccountId ?? "");
        }

        string getAcctMD5()
        {
            var _key = GetAcctKey();
            var _pubToken = getPubToken(_key);
            return _pubToken;
        }

        /// <summary>
        /// Two salted hash rounds: first hash(key + salt), then hash(salt + first result). Swapping
        /// the salt position in either round produces a different token.
        /// </summary>
        string getPubToken(string strPubKey)
        {
            string strTempToken = Common.GetHashString(strPubKey + Common.Salt);
            string strPubToken = Common.GetHashString(Common.Salt + strTempToken);
            return strPubToken;
        }
        /// <summary>
        /// Pages through cloud download records. Each request sends the account id, the stored
        /// per-account index and a count of 20, encrypted into the q query parameter. Each response
        /// is decrypted and must carry code 1. Example: with 45 pending records the pages hold 20,
        /// 20 and 5, and the short third page ends the loop. With exactly 40 records a third
        /// request returns empty data and ends it.
        /// </summary>
        public bool GetCloudDownload(object objData)
        {
            bool bResult = false;
            // With no data or no user the method reports true without sending any request.
            if (objData == null || User == null)
            {
                bResult = true;
                return bResult;
            }
            var _queryUrl = objData.ToString();
            var _acct = User.AccountId;
            while (true)
            {
                var _jobj = new JObject();
                _jobj.Add("account_id", JToken.FromObject(_acct));
                // The index is read again on every pass, so it picks up the value SetCloudIndex
                // stored after the previous page.
                _jobj.Add("index", JToken.FromObject(AirConfig.Share.GetCloudIndex(_acct)));
                _jobj.Add("device_id", JToken.FromObject(_acct));
                _jobj.Add("count", 20);

                // The JSON query is encrypted as a whole and placed in the q parameter of the base
                // URL taken from objData.
                string strJson = AirHelper.GetEncryptString(_jobj.ToString());
                var _requestUrl = string.Format("{0}?q={1}", _queryUrl, strJson);

                string strResult = WebHelper.Share.GetString(_requestUrl, mSessionToken).ToString();
                // An empty reply ends paging; bResult keeps whatever earlier pages set.
                if (strResult.IsEmpty())
                {
                    break;
                }
                strResult = AirHelper.GetDecryptString(strResult);

                var _jsonObj = JsonParser.ParseString(strResult) as JsonObject;
                if (_jsonObj == null || _jsonObj.GetInt("code") != 1)
                {
                    break;
                }

                // Set before the index and data checks, so a code-1 reply counts as success even
                // when it carries no records.
                bResult = true;

                if (!_jsonObj.ContainsKey("index"))
                {
                    break;
                }
                var _nIndex = _jsonObj.GetLong("index");
                // The new index is persisted before the records are handled, so the next pass and
                // later calls continue after this page.
                AirConfig.Share.SetCloudIndex(_acct, _nIndex);

                var _arrData = _jsonObj.GetArray("data");
                if (_arrData == null || _arrData.Count <= 0)
                {
                    break;
                }
                foreach (var v in _arrData)
                {
                    var _objCDown = v as JsonObject;
                    getOneCloudDownload(_objCDown);
                }
                // A page shorter than the requested 20 means nothing is left; a full page triggers
                // another request.
                if (_arrData.Count < 20)
                {
                    break;
                }
            }
            return bResult;
        }


        /// <summary>
        /// etype 0 means plaintext: the message is left untouched, blnIsEncry is false and
        /// blnDecryResult is true. Otherwise the body string is decrypted by scheme: 1 through
        /// AirHelper, 2 through AirEncryption, 3 through the AirHelper overload that takes the
        /// device. Type 3 never reports a decryption result, and for type 3 without a device, or an
        /// unknown etype, the raw string is parsed unchanged.
        /// </summary>
        void doDecryptBody(JsonObject dictMsg, AirDevice dev, out bool blnDecryResult, out bool blnIsEncry, out int enType)
        {
            blnDecryResult = true;
            blnIsEncry = false;
            enType = dictMsg.GetInt("etype");
            if (enType != 0)
            {
                blnIsEncry = true;
                var strBody = dictMsg.GetString("body", false);
                switch (enType)
                {
                    case 1:
                        strBody = AirHelper.GetDecryptString(strBody, out blnDecryResult);
                        break;
                    case 2:
                        strBody = AirEncryption.Shares.DecrpytData(strBody, out blnDecryResult);
                        break;
                    case 3:
                        if (dev != null)
                        {
                            strBody = AirHelper.GetDecryptString(strBody, dev);
                        }
                        break;
                }
                // After this line "body" holds parsed JSON instead of a string, so RecvMsg must
                // call this before it reads the body with GetObject.
                dictMsg["body"] = JsonParser.ParseString(strBody);
            }
        }




        /// <summary>
        /// Main dispatch for one push message. In order it normalizes msg, resolves the device,
        /// refreshes its app version, decrypts, records stats, extracts type and data, drops
        /// repeats, rejects server messages for another account, and routes the message. The outer
        /// catch covers parsing and preparation; the inner catch covers the handlers.
        /// </summary>
        public void RecvMsg(JsonObject dict, string fromModule)
        {
            try
            {
                // "msg" may arrive as JSON text or as a nested object; both end up as a
                // JsonObject.
                var dictMsg = dict["msg"].JsonTypeCode == JsonTypeCode.String ? (JsonParser.ParseJson(dict.GetString("msg", false)) as JsonObject) : (dict.GetObject("msg"));
                AirDevice dev = null;
                // The device is looked up in the user's devices first and then in SOSDevices. dev
                // stays null when the id is missing or empty or no user is signed in, and later
                // handlers check for that.
                if (dictMsg.ContainsKey("deviceid"))
                {
                    var _devId = dictMsg.GetString("deviceid", false);
                    if (_devId.IsNotEmpty() && mUser != null)
                    {
                        dev = mUser?.GetDevice(_devId);
                        if (dev == null)
                        {
                            dev = SOSDevices?.Find(aa => aa.DeviceID.Compare(_devId));
                        }
                    }

                }
                //update device appversion
                var _ver = "";
                // The version is refreshed only when it differs from the one already stored on the
                // device.
                if (dictMsg.ContainsKey("ver"))
                {
                    _ver = dictMsg.GetString("ver", false);
                    if (dev != null && _ver.IsNotEmpty())
                    {
                        if (!dev.AppVersion.Compare(_ver))
                        {
                            dev.RefreshAppVersion(_ver);
                        }
                    }
                }

                bool blnDecryResult, blnIsEncry;
                int enType;
                // The length is taken before doDecryptBody replaces the body, so stats record the
                // size as received.
                int nLen = dictMsg.ToSaveString().Length;
                doDecryptBody(dictMsg, dev, out blnDecryResult, out blnIsEncry, out enType);

                addToPushRecvStat(blnIsEncry, blnDecryResult, dict, dictMsg, nLen);

                string strType = "";
                JsonObject dictBody = null, dictData = null;
                if (dictMsg.ContainsKey("body"))
                {
                    dictBody = dictMsg.GetObject("body");
                }

                if (dictBody != null)
                {
                    strType = dictBody.GetString("type", false);

                    // The payload comes from "data", falling back to a nested "body".
                    if (dictBody.ContainsKey("data"))
                    {
                        dictData = dictBody.GetObject("data");
                    }
                    else if (dictBody.ContainsKey("body"))
                    {
                        dictData = dictBody.GetObject("body");
                    }
                }

                AirDataCollector.Instance.AddReceiveMsgPushStat(dict, dictMsg, AirPushState.RecvSuceess, "", nLen);

                // Repeat detection key: bid from msg, else from the data's bid, the data's time or
                // the outer mid, or the outer mid when there is no data. It is prefixed with type
                // and the device id when a device is known. Example: device D1, type sms, bid 42
                // gives "D1sms42".
                var strChecksum = "";
                var strBid = "";
                if (dictMsg.ContainsKey("bid"))
                {
                    strBid = ((JsonObject)dictMsg)["bid"].ToString();
                }
                else if (dictData != null)
                {
                    if (dictData.ContainsKey("bid"))
                    {
                        strBid = dictData.GetString("bid", false);
                    }
                    else if (dictData.ContainsKey("time"))
                    {
                        // The round-trip "R" format renders the same number as the same text every
                        // time, so the checksum of a repeated message matches.
                        strBid = (dictData["time"] as JsonNumber).Value.ToString("R");
                    }
                    else if (dict.ContainsKey("mid"))
                    {
                        strBid = (dict["mid"] as JsonNumber).Value.ToString("R");
                    }
                }
                else if (dict.ContainsKey("mid"))
                {
                    strBid = (dict["mid"] as JsonNumber).Value.ToString("R");
                }

                if (dev != null)
                {
                    strChecksum = dev.DeviceID + strType + strBid;
                }
                else
                {
                    strChecksum = strType + strBid;
                }

                // A repeated checksum ends processing silently.
                if (_lstHistoryMsg.Contains(strChecksum))
                {
                    return;
                }
                _lstHistoryMsg.Add(strChecksum);
                // The history is bounded: adding the 501st key removes the oldest 200, leaving 301
                // entries.
                if (_lstHistoryMsg.Count > 500)
                {
                    _lstHistoryMsg.RemoveRange(0, 200);
                }

                var msg = new AirMsgBase(dev);
                if (dictMsg.ContainsKey("from"))
                {
                    msg.From = dictMsg.GetString("from", false);
                }

                if (dictMsg.ContainsKey("ptype"))
                {
                    // ptype is lower-cased so the switches below match regardless of its case.
                    msg.PType = dictMsg.GetString("ptype", false).ToLower();
                }

                string _user = "";
                if (dictMsg.ContainsKey("account_id"))
                {
                    _user = dictMsg.GetString("account_id", false);
                }
                // A server message addressed to a different account than the signed-in user is
                // reported as error -1210001, along with the body's uri and the message's account,
                // and then dropped.
                if (msg.From.Compare("server") && !_user.IsEmpty() && mUser != null && !_user.Compare(mUser.AccountId))
                {
                    var _reqUrl = dictBody.GetString("uri", false);
                    AirDataCollector.Instance.AddTask(AirDataCollector.Instance.SendErrorStat, "1", "0", mUser.AccountId, mDeviceID, mSessionToken, mUser.Account, (-1210001).ToString(), _reqUrl, _user);
                    return;
                }

                try
                {
                    // Three routes follow. If the body lacks type or event, it is dispatched by
                    // ptype, or by event when one is present. If the body has both type and event,
                    // it is dispatched by type and needs a known device. If the message lacks body
                    // or from, only mps_config is handled.
                    if (dictMsg.ContainsKey("body") && dictMsg.ContainsKey("from"))
                    {
                        if (dictBody == null || !dictBody.ContainsKey("type") || !dictBody.ContainsKey("event"))
                        {
                            if (dictBody == null)
                            {
                                // A body that did not parse to an object is handled only for
                                // user_update, which refreshes the user from the raw body string.
                                if (dictMsg.ContainsKey("ptype"))
                                {
                                    if (dictMsg.GetString("ptype", false).Compare("user_update"))
                                    {
                                        refreshUserInfo(dictMsg.GetString("body", true));
                                    }
                                }

                            }
                            else if (!dictBody.ContainsKey("event"))
                            {
                                switch (msg.PType)
                                {
                                    case "user_emailverify_update":
                                    case "user_update":
                                        refreshUserInfo(dictMsg.GetString("body", true));
                                        break;
                                    case "offline_file_notify":
                                        recvCloudDownload(dictMsg);
                                        break;
                                    case "device_function_result":
                                        recvProgress(dictBody, dev, msg);
                                        break;
                                    case "alert":
                                    case "ann":
                                        recvAlert(dictBody, msg);
                                        break;
                                    case "clipboard":
                                        recvClipboard(dictBody);
                                        break;
                                    default:
                                        // uniqueId from the outer message is copied into the body
                                        // under Knockoutkey before recvCommFunction sees it.
                                        if (dictMsg.ContainsKey("uniqueId"))
                                        {
                                            dictBody.Add("Knockoutkey", dictMsg["uniqueId"]);
                                        }

                                        recvCommFunction(dictBody, dev);
                                        break;

                                }

                                //标志是服务器发送消息
                                if (msg.From.Compare("server"))
                                {
                                    // Runs after the ptype handling above, so alert and ann are
                                    // both processed and, when msg.NeedInsertToDb is set, stored.
                                    switch (msg.PType)
                                    {
                                        case "ann"://系统消息存储数据库
                                        case "alert":
                                        case "friends_function_msg":
                                            // The whole decrypted message is stored as content;
                                            // the account comes from the signed-in user, or from
                                            // the message's account_id when nobody is signed in.
                                            msg.Content = JsonParser.SaveString(dictMsg);
                                            msg.AccountID = mUser == null ? _user : mUser.AccountId;
                                            if (msg.NeedInsertToDb)
                                            {
                                                //增加消息信息
                                                AirMsgDB.Instance.InsertMsg(msg);
                                            }
                                            break;
                                        case "common_push":
                                            recvCommon_push(dictBody);
                                            break;
                                        default:
                                            break;
                                    }
                                }

                            }
                            else
                            {
                                //远程控制
                                if (dictBody.ContainsKey("event"))
                                {
                                    // device_event closes the device's pipe socket and IME and
                                    // marks it offline when the data's msg is logout,
                                    // battery_close or battery_offline. Battery reasons also set
                                    // IsBattery_Offline, and logout removes the device from
                                    // UserDevices and raises DeviceChanged. Nothing happens
                                    // without a known device.
                                    switch (msg.PType)
                                    {
                                        case "device_event":
                                            if (dictData != null && dictData.ContainsKey("msg"))
                                            {
                                                var strMsg = dictData.GetString("msg", false);
                                                if (strMsg.Compare("logout") || strMsg.Compare("battery_close") || strMsg.Compare("battery_offline"))
                                                {
                                                    if (dev != null)
                                                    {
                                                        if (strMsg.Compare("battery_close") || strMsg.Compare("battery_offline"))
                                                        {
                                                            dev.IsBattery_Offline = true;
                                                            Log.Debug("{0}---->IsBattery_Offline", dev.Name);
                                                        }
                                                        dev.PipeWebSocket.Close("device_event");
                                                        dev.PipeWebSocket.CloseIme();
                                                        dev.Status = AirDeviceStatus.OffLine;

                                                        if (strMsg.Compare("logout"))
                                                        {
                                                            UserDevices.Remove(dev);
                                                            OnCallBack(AirMsgType.DeviceChanged, UserDevices, "");
                                                        }
                                                    }
                                                }
                                            }
                                            break;

                                        default:
                                            break;
                                    }

                                    var strEvent = dictBody.GetString("event", false);
                                    Log.Debug("AirSocket->RecvEvent->recv event: {0}", strEvent);
                                    // The event switch runs for every ptype, including
                                    // device_event after the handling above.
                                    switch (strEvent)
                                    {
                                        case "camera_orientation":
                                            // Camera events apply only when the device's mirror is
                                            // in camera mode and the camera is open; the data
                                            // object is read without a null check here.
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera && dev.AirMirror.IsCameraOpen)
                                            {
                                                dev.AirMirror.CameraOrientation = dictData.GetInt("orientation");
                                            }
                                            break;

                                        case "cameraflash_open":
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera && dev.AirMirror.IsCameraOpen)
                                            {
                                                dev.AirMirror.IsSetCameraFlash = false;
                                                var strCmdResult = dictData.GetString("msg", false);
                                                // The flash counts as on unless the reply text is
                                                // flashfail.
                                                dev.AirMirror.IsFlashOn = !strCmdResult.Compare("flashfail");
                                                if (dev.AirMirror.IsFlashOn)
                                                {
                                                    OnCallBack(AirMsgType.CameraFlashOn, dev);
                                                }
                                                else
                                                {
                                                    OnCallBack(AirMsgType.CameraFlashFail, dev);
                                                }
                                            }
                                            break;

                                        case "cameraflash_close":
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera && dev.AirMirror.IsCameraOpen)
                                            {
                                                dev.AirMirror.IsSetCameraFlash = false;
                                                dev.AirMirror.IsFlashOn = false;
                                                OnCallBack(AirMsgType.CameraFlashOff, dev);
                                            }
                                            break;

                                        // A nonzero IgnoreCameraDestroy suppresses the destroy,
                                        // and camera_created decrements that counter. Example:
                                        // with the counter at 1 a destroy is ignored, the
                                        // following created brings it to 0, and the next destroy
                                        // closes the camera.
                                        case "camera_destroy":
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera
                                                && dev.AirMirror.IsCameraOpen && dev.AirMirror.IsRunning)
                                            {
                                                Log.Information("RecvEvent->{0},IgnoreCameraDistroy={1}", strEvent, dev.AirMirror.IgnoreCameraDestroy);
                                                if (dev.AirMirror.IgnoreCameraDestroy != 0)
                                                {
                                                    break;
                                                }
                                                dev.AirMirror.IsCameraOpen = false;
                                                OnCallBack(AirMsgType.CameraDestroyed, dev);
                                            }
                                            break;
                                        case "camera_created":
                                            if (dev != null && dev.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera)
                                            {
                                                var strCmdResult = dictData.GetString("msg", false);
                                                Log.Information("RecvEvent->{0},Message={1},IgnoreCameraDistroy={2},IsSwitchCamera={3},IsSetCameraFlash={4}", strEvent, strCmdResult, dev.AirMirror.IgnoreCameraDestroy, dev.AirMirror.IsSwitchCamera, dev.AirMirror.IsSetCameraFlash);
                                                // The counter is decremented on every
                                                // camera_created, whether the camera opened or not.
                                                dev.AirMirror.IgnoreCameraDestroy--;

                                                if (strCmdResult.Compare("open"))
                                                {
                                                    dev.AirMirror.IsCameraOpen = true;
                    
                                                    // A pending camera switch takes precedence; a
                                                    // pending flash change is settled only when no
                                                    // switch was pending, with the flash state taken
                                                    // from SetCameraFlashOpenState.
                                                    if (dev.AirMirror.IsSwitchCamera)
                                                    {
                                                        dev.AirMirror.IsSwitchCamera = false;
                                                        OnCallBack(AirMsgType.CameraSwitched, dev);
                                                    }

                                                    else if (dev.AirMirror.IsSetCameraFlash)
                                                    {
                                                        if (dev.AirMirror.SetCameraFlashOpenState)
                                                        {
                                                            dev.AirMirror.IsFlashOn = true;
                                                        }
                                                        else
                                                        {
                                                            dev.AirMirror.IsFlashOn = false;
                                                        }
                                                        dev.AirMirror.IsSetCameraFlash = false;
                                                        OnCallBack(dev.AirMirror.IsFlashOn ? AirMsgType.CameraFlashOn : AirMsgType.CameraFlashOff, dev);
                                                    }
                                    
                                                }
                                                else
                                                {
                                                    // Any created reply other than open is treated as
                                                    // the camera being destroyed.
                                                    dev.AirMirror.IsCameraOpen = false;
                                                    OnCallBack(AirMsgType.CameraDestroyed, dev);
                                                }
                                            }
                                            break;
                                        case "ime_show":
                                        case "ime_hide":
                                        case "select_otherime":
                                        case "select_airime":
                                            // The event name itself is passed on, so receivers
                                            // tell show, hide and the IME selections apart.
                                            OnCallBack(AirMsgType.ImeChange, strEvent, dev);
                                            break;
                                        case "foregroundProcessName":
                                            Log.Information("AirSocket->recv foregroundProcessName event: {0}", dictBody.ToString());
                                            // Without data an empty process name is reported.
                                            OnCallBack(AirMsgType.ImeForegroundProcessChange, dictData == null ? "" : dictData.GetString("processName", false), dev);
                                            break;
                                        case "aircloud_update":
                                            // Cloud update and cancel act only when pc_device_id
                                            // matches this machine's DeviceID.
                                            if (!DeviceID.Compare(dictBody.GetString("pc_device_id", false)))
                                            {
                                                break;
                                            }
                                            AirCloudManager.Shares.Start(dev, dictBody.GetLong("timestamp"), dictBody.GetLong("video"), dictBody.GetInt("auto"));
                                            break;
                                        case "aircloud_cancel":
                                            if (!DeviceID.Compare(dictBody.GetString("pc_device_id", false)))
                                            {
                                                break;
                                            }
                                            AirCloudManager.Shares.Cancel(dev, dictBody.GetInt("auto"));
                                            break;
                                        case "sms_changed":
                                            // Only inbox messages from a known device are handled.
                                            // A background thread fetches the conversation with
                                            // the LAN timeout and long.MaxValue as the upper
                                            // bound, and the callback fires only if the fetched
                                            // list contains the same row id. Content and timestamp
                                            // are copied from the fetched entry.
                                            var sms = AirSMS.Parse(dictData);
                                            if (dev != null && sms != null && sms.SMSType == SMSTypeEnum.Inbox)
                                            {
                                                ThreadManager.Shares.Start("sms_changed", () =>
                                                {
                                                    var x = GetSMSMsgBefore(dev, sms.GroupID, LAN_CONN_TIMEOUT, long.MaxValue);
                                                    var data = x.Code == 1 ? x.Value as List<SMSMessage> : null;
                                                    if (data != null && data.Exists(aa => aa.MessageRowID.Compare(sms.MessageRowID)))
                                                    {
                                                        var tmp = data.Find(aa => aa.MessageRowID.Compare(sms.MessageRowID));
                                                        sms.FromSMSChanged = true;
                                                        sms.Device = dev;
                                                        sms.Content = tmp.Content;
                                                        sms.Timestamp = tmp.Timestamp;
                                                        OnSMSCallBack(AirMsgType.SocketSmsRevice, sms);
                                                    }
                                                });
                                            }
                                            break;
                                    }


                                }
                            }

                        }
                        else
                        {
                            // Typed events need a known device and non-empty type and event;
                            // otherwise the message is dropped.
                            if (dev != null)
                            {
                                var strSubType = dictBody.GetString("event", false);
                                if (string.IsNullOrEmpty(strSubType) || string.IsNullOrEmpty(strType))
                                {
                                    return;
                                }

                                switch (strType)
                                {
                                    case "comm":
                                        recvComm(dictData, strSubType, dev, msg, enType);
                                        break;
                                    case "sms":
                                        recvSMS(dictData, strSubType, dev, msg);
                                        break;
                                    case "call":
                                        recvCallState(dictData, strSubType, dev, msg);
                                        break;
                                    case "comm_function_result":
                                        recvCommFunction(dictData, dev);
                                        break;
                                    case "control":
                                        recvControl(dictData);
                                        break;
                                    case "virtualdisplay":
                                        {
                                            recvVirtualDisplay(dictData, strSubType, dev);
                                        }
                                        break;
                                    case "webrtc_audio":
                                        recvWebrtcEvent(dictData, dev);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                    }
                    else
                    {
                        // Without body or from only mps_config is handled, and dictBody may be
                        // null at this point.
                        if (msg.PType == "mps_config")
                        {
                            onRecvMpsConfig(dictBody);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "RecvRemoteEvent.dictEvent");
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RecvRemoteEvent");
            }
        }

        void recvCommon_push(JsonObject dictBody)
        {
            // A null body yields an empty name, which matches no action.
            string name = dictBody?.GetString("name", false) ?? "";
            if (name.Compare("bind_phone"))
            {
                OnCallBack(AirMsgType.Bind_Phone);
            }
        }

        void recvVirtualDisplay(JsonObject dictData, string eventType, AirDevice dev)
        {
            Log.Information("recvVirtualDisplay eventType: {0} dict: {1} device: {2}", eventType, JsonParser.SaveString(dictData), dev?.Info);
            // Only init_virtualdisplay is acted on; its integer result is forwarded with the
            // device.
            switch (eventType)
            {
                case "init_virtualdisplay":
                    {
                        if (dictData != null)
                        {
                            var result = dictData.GetInt("result");

                            OnCallBack(AirMsgType.VDSInit, result, dev);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Forwards clipboard text from key_input control data to the local pasteboard when the
        /// nested type is ime_CC, ime_CX, CC or CX; other types are ignored.
        /// </summary>
        void recvControl(JsonObject dictData)
        {
            //ime_cc会返回type==”ime_CC”
            if (dictData != null && dictData.GetString("type", false).Compare("key_input"))
            {
                var dictDataSub = dictData.GetObject("data");
                if (dictDataSub != null)
                {
                    var infoType = dictDataSub.GetString("type", false);
                    if (infoType.Compare("ime_CC")
                        || infoType.Compare("ime_CX")
                        || infoType.Compare("CC")
                        || infoType.Compare("CX"))
                    {
                        var dictClipboard = dictDataSub.GetString("text", false);
                        PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(dictClipboard);
                    }
                }
            }
        }

        void recvClipboard(JsonObject dictData)
        {
        }

        void recvWebrtcEvent(JsonObject dictdata, AirDevice dev)
        {
            // A result of 1 reports play state 1 and any other result reports 0; with no result
            // key no callback is raised.
            if (dictdata.ContainsKey("result"))
            {
                if (dictdata.GetInt("result") == 1)
                {
                    OnCallBack(AirMsgType.AudioPlayState, dev, "", 1);
                }
                else
                {
                    OnCallBack(AirMsgType.AudioPlayState, dev, "", 0);
                }
            }
        }

        /// <summary>
        /// mid is stored as the latest id and persisted to AirConfig whenever present, whatever its
        /// value. A ptype routes the data to recvConfig; otherwise a msg key sends it to RecvMsg
        /// tagged with its origin. The two routes never both run.
        /// </summary>
        void recvPushMessage(JsonObject dictData, string fromModule)
        {
            if (dictData == null)
            {
                return;
            }

            try
            {
                if (dictData.ContainsKey("mid"))
                {
                    mMaxMsgMid = dictData.GetLong("mid");
                    AirConfig.Share.LatestPushMid = mMaxMsgMid;
                }
                if (dictData.ContainsKey("ptype"))
                {
                    recvConfig(dictData);
                }
                else if (dictData.ContainsKey("msg"))
                {
                    RecvMsg(dictData, "recvPushMessage->" + fromModule);
                }


            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.recvRemote");
            }
        }

        void recvPushMessage(string pushMsg)
        {
            try
            {
                // Line breaks are stripped first so the heartbeat comparison and JSON parsing see
                // the bare text.
                pushMsg = pushMsg.Replace("\r\n", "");

                // Any non-empty text counts as a heartbeat success, not only the +h marker.
                _isHeartBeatSuccess = pushMsg.IsNotEmpty();

                // Signalled before parsing, so any incoming text releases a thread waiting on the
                // heartbeat key.
                setTimeoutController(_cntHeartbeatKey);

                // +h is a pure heartbeat: it is logged and nothing is dispatched.
                if (pushMsg.Compare("+h"))
                {
                    Log.Information("AirSocket.recvPushMessage->{0}", pushMsg);
                    return;
                }
                var dictData = JsonParser.ParseJson(pushMsg) as JsonObject;
                // Text that is not a JSON object is ignored.
                if (dictData == null)
                {
                    return;
                }

                recvPushMessage(dictData, "recvPushMessage");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "WebSocketLB_OnMessage");
            }
        }
        #endregion

        #region timeout contorller
        void setRemoteReturnMessage(string key, string data)
        {
            // Replies are kept by key; when the dictionary is null the reply is discarded.
            if (_remoteMessages != null)
            {
                _remoteMessages[key] = data;
            }
        }

        void setTimeoutController(string key)
        {
            // Signalling an unknown key does nothing.
            if (_timeoutControllers.ContainsKey(key))
            {
                _timeoutControllers[key].Set();
            }
        }

        /// <summary>
        /// Creates or resets the keyed event and then blocks the calling thread for up to timeOut
        /// seconds. Example: timeOut 5 waits at most 5000 ms. Because an existing event is reset
        /// first, a signal that arrives before this call is lost. The method does not report
        /// whether the wait ended by a signal or by timing out.
        /// </summary>
        void addTimeoutController(string key, int timeOut)
        {
            if (_timeoutControllers.ContainsKey(key))
            {
                _timeoutControllers[key].Reset();
            }
            else
            {
                _timeoutControllers[key] = new ManualResetEvent(false);
            }

            _timeoutControllers[key].WaitOne(timeOut * 1000, false);
        }

        #endregion
    }

}
