/*
 * Handles the frames that the push socket and linked devices send back, and runs the push socket's
 * heartbeat. Raw frames enter RecvedMsg, which marks the heartbeat as answered, signals the
 * "RecvedMsg" wait event and passes JSON to ParseContent for routing by "type" or "body". Device
 * replies go through RecvResponse, which keys each one by device ID plus request ID. It stores the
 * result text in WaittingLoginResultCache and always signals the matching ManualResetEvent in
 * WaittingLoginResultLocker, the same dictionary that WaitEventSigned blocks on.
 * HandleForAzureStream turns server action notices into device state changes and callbacks.
 */
using System;
using Foundation;
using Newtonsoft.Json;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        /// <summary>
        /// A null reply or a missing action is treated as an empty action, so only a "pairnotify"
        /// action raises Bind_Phone.
        /// </summary>
        void OnParsePairFormatCommand(JsonObject reply)
        {
            var action = reply != null ? reply.GetString("action", false) : null;
            if (action == null)
            {
                action = "";
            }
            if (action.Compare("pairnotify"))
            {
                OnCallBack(AirMsgType.Bind_Phone);
            }
        }

        void OnParseFormatCommand(JsonObject reply, string cmd, AirDevice dev)
        {
            // dev may be null here, so its Info is read with a null check for the log.
            Log.Information("OnParseFormatCommand, cmd:{0}, reply:{1}, dev:{2}", cmd, JsonParser.SaveString(reply), dev?.Info);

            // Only a "vds/init" reply is acted on; its status is passed on unchanged with the
            // device.
            if (cmd == "vds/init" && reply != null)
            {
                var status = reply.GetInt("status");
                OnCallBack(AirMsgType.VDSInit, status, dev);
            }
        }

        void HandleNotifyClipboard(JsonObject reply)
        {
            if (reply == null)
            {
                return;
            }

            // Only clipboard pushes are handled; a reply of any other type, or one without a data
            // object, is ignored.
            if (reply.GetString("type", false).Compare("backpush/parse/clipboard"))
            {
                JsonObject clipboard = reply.GetObject("data");
                if (clipboard != null)
                {
                    var type = clipboard.GetString("type", false);
                    // Content of the text, html, rtf and url types is written to the local
                    // pasteboard as the same content string; other types are dropped.
                    if (type.Compare("text")
                        || type.Compare("html")
                        || type.Compare("rtf")
                        || type.Compare("url"))
                    {
                        var content = clipboard.GetString("content", false);
                        PasteboardWatcher.ShareWatcher.SaveContentToPasteboard(content);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the Mac's clipboard text to every linked device, with the same type and content
        /// fields that the phone's clipboard pushes carry.
        /// </summary>
        public void SendClipboardToPhone(string text)
        {
            foreach (var dev in UserDevices.FindAll(a => a.IsLinked))
            {
                // A new collection is built for each device, so each request carries its own form
                // fields.
                var postData = new System.Collections.Specialized.NameValueCollection { { "type", "text" }, { "content", text } };
                GetDataFromPhone(dev, SeldeVia.AirPhoneInterface.URL_CLIPBOARD_SET, postData: postData, fromModule: "SendClipboardToPhone");
            }
        }

        void ParseTunnelMsg(JsonObject reply)
        {
        }

        void ParseTextMsgAckFromDevice(JsonObject dict, AirDevice dev)
        {
            if (dict.ContainsKey("status"))
            {
                // Status 1 reports playing (1), and any other status reports 0; for example,
                // status 2 gives 0. A reply without a status key raises no callback.
                if (dict.GetInt("status") == 1)
                {
                    OnCallBack(AirMsgType.AudioPlayState, dev, "", 1);
                    return;
                }
                OnCallBack(AirMsgType.AudioPlayState, dev, "", 0);
            }
        }

        void ParseContent(JsonObject dict, string strSrc)
        {
            if (dict == null)
            {
                return;
            }

            try
            {
                // The incoming mid replaces the stored value without being compared to it, and it
                // is also written to the shared config as the latest push mid.
                if (dict.ContainsKey("mid"))
                {
                    mMaxMsgMid = dict.GetLong("mid");

                    AirConfig.Shares.LatestPushMid = mMaxMsgMid;
                }

                // "type" wins over "body": a message that has both goes only to
                // HandleMyselfTypeMsg.
                if (dict.ContainsKey("type"))
                {
                    HandleMyselfTypeMsg(dict);
                }
                else if (dict.ContainsKey("body"))
                {
                    RecvMsg(dict, "producer:" + strSrc);
                }
            }
            catch (Exception e)
            {
                // Failures in routing are logged and swallowed, so one bad message does not stop
                // the receive path.
                Log.Warning(e, "Recv Unknown Msg: {Msg}");
            }
        }        

        void RecvedMsg(string msg)
        {
            try
            {
                // Every "> " in the frame is removed, not only a leading one; for example, "> OK"
                // becomes "OK".
                msg = msg.Replace("> ", "");
                // Any non-empty frame counts as a heartbeat answer, even "OK" or text that later
                // fails to parse as JSON.
                mIsHeartBeatSuccess = msg.IsNotEmpty();

                // The flag is set before the signal, and the signal comes before parsing, so a
                // waiting PostHeartBeat wakes and reads true even if parsing later fails.
                SetEventSigned("RecvedMsg");

                // "OK" is a bare acknowledgement; it is logged and not parsed.
                if (msg.Compare("OK"))
                {
                    Log.Information("AirSocket.RecvedMsg: {Msg}", new Object[] { msg });

                    return;
                }

                JsonObject dict = JsonParser.ParseJson(msg) as JsonObject;
                if (dict == null)
                {
                    return;
                }
                // The source tag reaches RecvMsg as "producer:producer", because ParseContent adds
                // its own prefix.
                ParseContent(dict, "producer");
            }
            catch (Exception e)
            {
                Log.Warning(e, "{perform}");
            }
        }

        void FileDataCallBack(string strEventHandle, string strResponse)
        {
            // The response is dropped when no cache exists, and a later response for the same
            // handle overwrites the earlier one.
            if (WaittingLoginResultCache != null)
            {
                WaittingLoginResultCache[strEventHandle] = strResponse;
            }
        }

        void SetEventSigned(string strResponseHandle)
        {
            // A handle that no waiter has registered yet is not signalled. An event that is
            // already set stays set only until the next WaitEventSigned resets it.
            if (WaittingLoginResultLocker.ContainsKey(strResponseHandle))
            {
                WaittingLoginResultLocker[strResponseHandle].Set();
            }
        }

        void WaitEventSigned(string strResponseHandle, int nTimeOutInSecond)
        {
            // The event is created on first use and reset on later uses, so a signal that arrived
            // before this call is discarded.
            if (WaittingLoginResultLocker.ContainsKey(strResponseHandle))
            {
                WaittingLoginResultLocker[strResponseHandle].Reset();
            }
            else
            {
                WaittingLoginResultLocker[strResponseHandle] = new System.Threading.ManualResetEvent(false);
            }

            // The timeout is given in seconds; 5 gives 5000 ms. The wait result is ignored, and
            // callers read the shared state instead. A timeout of 0 returns at once, and a
            // negative value other than -1 makes WaitOne throw.
            WaittingLoginResultLocker[strResponseHandle].WaitOne((nTimeOutInSecond) * 1000, false);
        }

        /// <summary>
        /// Sends the heartbeat "h" on the push socket and waits up to nTimeOutInSecond for the
        /// server: any frame that RecvedMsg gets in that time counts as the answer. attempt is the
        /// try number, for the log.
        /// </summary>
        public bool PostHeartBeat(int nTimeOutInSecond, int attempt)
        {
            // The flag is cleared before sending, so only a frame that RecvedMsg handles after
            // this point can make the heartbeat succeed.
            mIsHeartBeatSuccess = false;
            try
            {
                xSocket.Send("h");
                WaitEventSigned("RecvedMsg", nTimeOutInSecond);
            }
            catch (Exception ex)
            {
                // An exception from sending or waiting is logged, and the method returns whatever
                // the flag holds at that moment.
                Log.Warning(ex, "AirSocket.PostHeartBeat");
            }
            Log.Information("AirSocket.PostHeartBeat try {0}: {1}", attempt, mIsHeartBeatSuccess);
            return mIsHeartBeatSuccess;
        }

        public void RecvResponse(AirDevice dev, JsonObject dict)
        {
            // Replies without a request_id cannot be matched to a waiter and are ignored.
            if (dict == null || !dict.ContainsKey("request_id"))
            {
                return;
            }

            var strRequestID = dict.GetString("request_id");
            // The handle joins the device ID and request ID with no separator; for example, "D1"
            // and "42" give "D142". dev must not be null here.
            var strEventHandle = dev.DeviceID + strRequestID;

            try
            {
                // Placeholder text is cached first, so a waiter still finds an entry if the rest
                // of the handling throws. A non-token body replaces it further down.
                FileDataCallBack(strEventHandle, "dev request:{0}".FormatExt(strEventHandle));

                // This remote-support status path runs in addition to the reply parsing below; it
                // does not return.
                if (dev.IsRemoteSupport && dict.ContainsKey("status"))
                {
                    var status = dict.GetInt("status");
                    if (status == 1)
                    {
                        // On success the device switches to its SOS token and WAN status, and
                        // takes its platform, screen state and names from the optional body.
                        dev.Token7bb = dev.SOSToken;
                        dev.Status = AirDeviceStatus.Wan;
                        dev.LinkState = LinkDeviceStateEnum.Success;
                        var body = dict.GetObject("body");
                        if (body != null)
                        {
                            dev.DeviceType = (AirDeviceType)body.GetInt("platform");
                            dev.IsScreenReady = body.GetBool("screen_ready");
                            dev.Name = body.GetString("nick_name", false);
                            dev.Model = body.GetString("model", false);
                            dev.Manufacturer = body.GetString("manufacturer", false);
                            dev.SDKApiLevel = body.GetString("sdk_api_level", false);
                        }

                        dev.MqttKey = dict.GetString("mq_public");

                        OnCallBack(AirMsgType.DeviceAuthSuccess, "", dev);
                    }
                    else
                    {
                        //remote support failed
                        switch (status)
                        {
                            case 0:
                                dev.LinkState = LinkDeviceStateEnum.UseRejectAuth;
                                break;
                            case 2:
                                dev.LinkState = LinkDeviceStateEnum.ConnectTakeup;
                                break;
                            case 3:
                                dev.LinkState = LinkDeviceStateEnum.ConnectTimeout;
                                break;
                        }
                        dev.Status = AirDeviceStatus.OffLine;
                        OnCallBack(AirMsgType.DevicePipeConnected, dev);
                    }
                    // The link stopwatch is finished for both success and failure.
                    dev.LinkWatch.Finish();
                }

                var reply = dict.GetObject("reply");
                // A missing reply or body throws; the catch logs it and the finally block still
                // signals the waiter, which then sees only the placeholder text.
                if (reply == null || !reply.ContainsKey("body"))
                {
                    throw new Exception($"Invalid reply: {reply == null}, body: {reply != null && reply.ContainsKey("body")}");
                }
                
                var strBody = reply.GetString("body", false);
                // A body that mentions "json_file" is replaced with the content that
                // GetJsonContent returns for this device.
                strBody = strBody.ContainsEx("json_file", false) ? strBody.GetJsonContent(dev) : strBody;

                // Decryption runs after the json_file substitution, so it works on the substituted
                // text.
                if (dev.EnableE2ee)
                {
                    strBody = AirEncryption.Shares.DecrpytData(strBody);
                }

                var json = JsonParser.ParseString(strBody);
                // A body that fails to parse is still accepted if it starts with {" and ends with
                // "}. For example, "OK" gives a null json and fails that test, so it throws.
                var bIsOnlyResponse = strBody.StartsWithEx("{\"") && strBody.EndsWithEx("\"}");
                if (bIsOnlyResponse == false && json == null)
                {
                    throw new Exception($"Invalid response, IsOnlyResponse={bIsOnlyResponse}, Json={json == null}");
                }

                // A token marks a pipe-authentication reply. Any other body is cached as the
                // response for the waiter.
                if (json != null && json.ContainsKey("token"))
                {
                    Log.Information("Connecting Success, DevicePipe:{Info}", dev.Info);

                    var strToken = json.GetString("token");

                    var supportVer = json.GetString("sdk_api_level");
                    if (supportVer.IsNotEmpty())
                    {
                        dev.SDKApiLevel = supportVer;
                    }

                    // An empty token, or one equal to the current token, changes no state and
                    // raises no callbacks, so a repeated auth reply is ignored.
                    if (strToken.IsNotEmpty() && !dev.Token7bb.Compare(strToken))
                    {
                        dev.Token7bb = strToken;
                        dev.EnKey = json.GetString("en_key");
                        dev.ASKey = json.GetString("mq_public");

                        // Network options are overwritten only by the fields that are present;
                        // absent fields keep their old values.
                        if (json.ContainsKey("use_wifi"))
                        {
                            dev.NetOption.UseWiFi = json.GetBool("use_wifi");
                        }
                        if (json.ContainsKey("ip"))
                        {
                            dev.NetOption.IPAddress = json.GetString("ip");
                        }
                        if (json.ContainsKey("port"))
                        {
                            dev.NetOption.Port = json.GetInt("port");
                        }

                        dev.Status = AirDeviceStatus.Wan;
                        dev.LinkState = LinkDeviceStateEnum.Success;

                        dev.AbortWakeup("ConnectWANDeviceSuccess");

                        dev.StartLanMonitor(3);

                        // AppVersion is stored as a string and compared as an integer. When
                        // is_beta is present, a version change also calls GetBetaRelation; without
                        // is_beta, only the version is updated.
                        if (dict.ContainsKey("is_beta") && dict.ContainsKey("app_version"))
                        {
                            dev.IsBeta = dict.GetBool("is_beta");
                            var version = dict.GetInt("app_version");
                            if (dev.AppVersion.ToInt32() != version)
                            {
                                dev.AppVersion = version.ToString();
                                dev.GetBetaRelation();
                            }
                        }
                        else if (dict.ContainsKey("app_version"))
                        {
                            var version = dict.GetInt("app_version");
                            if (dev.AppVersion.ToInt32() != version)
                            {
                                dev.AppVersion = version.ToString();
                            }
                        }

                        // The device is reported as authenticated before the IME heartbeat starts,
                        // and as pipe-connected after it starts; the stopwatch finishes last.
                        OnCallBack(AirMsgType.DeviceAuthSuccess, "", dev);

                        dev.PipeWebSocket.StartImeHeartBeat();

                        OnCallBack(AirMsgType.DevicePipeConnected, dev);

                        dev.LinkWatch.Finish();
                    }
                }
                else
                {
                    FileDataCallBack(strEventHandle, strBody);
                }

                // The finally block still runs after this return, so the waiter is signalled on
                // both the success path and the failure path.
                return;
            }
            catch (Exception e)
            {
                Log.Warning(e, "{perform}");
            }
            finally
            {
                // Signalling every time wakes WaitEventSigned callers at once, so they do not sit
                // out their full timeout.
                SetEventSigned(strEventHandle);
            }
        }

        void HandleForAzureStream(JsonObject dict, AirDevice dev)
        {
            try
            {
                // A notice without an action is ignored without logging.
                if (!dict.ContainsKey("action"))
                {
                    return;
                }
                string action = dict["action"].ToString();
                Log.Debug("HandleForAzureStream, action:{0}", new Object[] { action });

                // The inner catch logs the action together with the exception; the outer catch
                // covers failures that happen before the action is read.
                try
                {
                    switch (action)
                    {
                        // A missing user body ends the handling with no callback.
                        case "user/modify_info":
                            var userdata = dict.GetObject("body");
                            //when mine user data changed
                            if (userdata == null)
                            {
                                return;
                            }
                            OnCallBack(AirMsgType.RefreshUserImage, userdata);
                            return;

                        case "device/offline":
                            if (dev != null)
                            {
                                HandleDeviceOffLine(dev);
                            }
                            return;

                        // Both actions remove the device from ping monitoring. UnPairAirDevice
                        // runs with false, and only when a "state" key is present.
                        case "device/unlink":
                        case "friend/unpair":
                            if (dev != null)
                            {
                                if (PushPingMgr != null)
                                {
                                    PushPingMgr.RemoveDevice(dev);
                                }
                                if (dict.ContainsKey("state"))
                                {
                                    UnPairAirDevice(dev, dict, false, action);
                                }
                                return;
                            }
                            return;

                        // Unlike unlink, this passes true to UnPairAirDevice and also takes the
                        // device offline, whether or not "state" is present.
                        case "device/unpair":
                            if (dev != null)
                            {
                                if (PushPingMgr != null)
                                {
                                    PushPingMgr.RemoveDevice(dev);
                                }
                                if (dict.ContainsKey("state"))
                                {
                                    UnPairAirDevice(dev, dict, true, action);
                                }
                                HandleDeviceOffLine(dev);
                                return;
                            }
                            return;

                        case "pwd":
                            OnCallbackForPwdChanged();
                            return;

                        case "reset_pair":
                            // The notice is ignored when agent_id is missing or equals this Mac's
                            // own address, so only a reset sent for another agent ID is handled.
                            if (!dict.ContainsKey("agent_id") || SeldeVia.Common.GetMacAddress().Compare(dict.GetString("agent_id", false)))
                            {
                                return;
                            }
                            int actionCode = dict.GetInt("code");
                            if (actionCode == 1)
                            {
                                SetLastLoginStep(AirErrorCode.UnbindByWeb, "", "");
                                OnCallbackForUnbind();
                                return;
                            }
                            if (actionCode == 2)
                            {
                                SetLastLoginStep(AirErrorCode.ViolationsAccount, "", "");
                                OnCallbackForViolationsAccount();
                                return;
                            }
                            if (actionCode == 3)
                            {
                                OnCallbackForDeleteAccount();
                                return;
                            }
                            // For codes other than 1, 2 and 3, the knockout is marked as caused by
                            // another machine when new_id names a different address. When new_id
                            // is missing or matches this Mac, it is marked as KnockoutByMyself.
                            if (dict.ContainsKey("new_id") && !SeldeVia.Common.GetMacAddress().Compare(dict.GetString("new_id", false)))
                            {
                                SetLastLoginStep(AirErrorCode.Knockout, "", "");
                            }
                            else
                            {
                                SetLastLoginStep(AirErrorCode.KnockoutByMyself, "", "");
                            }
                            OnCallbackForKnockout();
                            Log.Information("Device pair is closed: {0}, {1}"
                                            , dev == null ? "" : dev.Info
                                            , dict
                                );
                            return;

                        case "device/online":
                            // Only one named refresh thread runs at a time; an online notice that
                            // arrives during a refresh is dropped.
                            if (ThreadManager.Shares.IsAlive("RefreshDeviceTask"))
                            {
                                Console.WriteLine("RefreshDeviceTask is alive");
                                return;
                            }
                            OnCallBack(AirMsgType.StartRefreshDevices, null);
                            // StartRefreshDevices is raised before the thread starts, and
                            // RefreshDevices is raised by the completion delegate.
                            ThreadManager.Shares.Add("RefreshDeviceTask", new System.Threading.ThreadStart(DoRefreshDeviceTask), delegate {
                                OnCallBack(AirMsgType.RefreshDevices, null);
                            });
                            return;

                        case "msg/text":
                            if (!dict.ContainsKey("body"))
                            {
                                return;
                            }
                            // The request_id becomes the task's Pid, and the task is recorded as
                            // an already completed download.
                            var task = new TaskInfo
                            {
                                Pid = dict.GetLong("request_id"),
                                Type = TaskTypeEnum.Text,
                                Status = TaskStatusEnum.Completed,
                                IsDownload = true
                            };
                            // A known device marks the message as sent from the user's own device;
                            // otherwise the sender is looked up by friend ID.
                            if (dev != null)
                            {
                                task.TransferFrom = AirTransferFrom.Transfer;
                            }
                            else
                            {
                                task.TransferFrom = AirTransferFrom.Friend;
                                var strFriendID = dict.GetString("friend", false);
                                dev = Friends.Find(frd => frd.FriendID == strFriendID);
                                // Only team accounts add an unknown sender as a new friend; for
                                // other account types a message from an unknown friend is dropped.
                                if (dev == null && User.AccountType == AirAccountType.GarroVikTeam)
                                {
                                    dev = new AirFriend
                                    {
                                        FriendID = strFriendID,
                                        NickName = dict.GetString("nickname", false),
                                        IsValid = true,
                                        IsRefuse = false
                                    };
                                    OnCallBack(AirMsgType.FriendAddNew, dev);
                                }
                            }
                            if (dev == null)
                            {
                                return;
                            }
                            task.Device = dev;
                            task.Body = dict.GetString("body", false);
                            SaveGarroVikTeamMsg(task);
                            OnTextCallBack(task);
                            return;

                        case "fw_proto/change_flow":
                            DgkBzU7APgZ.ConvertDataFlow(dict);
                            return;

                        // Tunnel notices are accepted without action so that they are not logged
                        // as unknown.
                        case "fw_proto/tunnel_notify":
                            return;

                        case "friend/pair_request":
                            // Each friend action builds an AirFriend from the whole notice
                            // dictionary and passes it to its own callback.
                            var frdAddReq = new AirFriend(dict);
                            OnCallBack(AirMsgType.FriendAddRequest, frdAddReq);
                            return;

                        case "friend/pair_response":
                            var addResponse = new AirFriend(dict);
                            OnCallBack(AirMsgType.FriendAddResponse, addResponse);
                            return;

                        case "friend/pair":
                            var addAccept = new AirFriend(dict);
                            OnCallBack(AirMsgType.FriendAddNew, addAccept);
                            return;

                        case "friend/delete":
                            var delFriend = new AirFriend(dict);
                            OnCallBack(AirMsgType.FriendDelete, delFriend);
                            return;

                        default:
                            // Unknown actions are only logged; nothing else happens.
                            Log.Information("##AzureStream unknown action:{0}", new Object[] { action });
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Exception:[action: {0}, Exception.Message: {1}]", action, e.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "HandleForAzureStream failed");
            }
        }
    }
}
