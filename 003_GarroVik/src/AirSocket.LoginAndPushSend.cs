/*
 * Signs an account in, refreshes its tokens, and sends messages to other devices and to friends
 * through an HTTP push service. Login runs on a worker thread named "login". It replaces User,
 * fills it from the reply, stores it through AirConfig, and stores the session token in the shared
 * token field, which later push URLs carry. RefreshJToken updates the same token fields under
 * loginLocker. A message to a device gets an envelope of id, key, val, vers and PTM, plus an
 * encrypted or plain msg. createPushUrl addresses it and SendMsgSimplePush posts it with retries,
 * while a message to a friend travels as a URL-encoded query through SendFriendPush.
 * GetAirPushReturn reads every push reply: code 0 means success, and 65538 raises
 * OnCallbackForKnockout.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Text;
using SeldeVia;
using Serilog;

namespace GarroVik
{
    public partial class AirSocket : Foundation.NSObject
    {
        // Lets AirModelKey.ToKey("act") below reach AirModelKeyExtensions.ToKey while
        // AirModelKey.System still names the enum member (a name that is both a value and a type).
        private AirModelKey AirModelKey { get { return AirModelKey.None; } }

        /// <summary>
        /// Returns true when fresh tokens were stored, or when the last token time is 20 seconds
        /// old or less and no request is made. For example, with LastJTokenTime 1000, a call at
        /// 1015 (15 &lt;= 20) returns true at once and a call at 1021 sends the request. The lock
        /// serializes callers, so a caller waiting behind a refresh sees the new time and also
        /// returns early.
        /// </summary>
        public bool RefreshJToken(int index = 0)
        {

            var ret = false;
            lock (loginLocker)
            {
                if ((DateTimeHelper.CurrentUnixSeconds - User.LastJTokenTime) <= 20)
                {
                    // too short
                    return true;
                }

                GoogleAnalyticsApi.TrackEvent(AirModelKey.System.ToString(), AirModelKey.RefreshJToken.ToString());


                var oldTime = User.LastJTokenTime;
                // The time is moved forward before the request and is restored below on every path
                // that leaves ret false, so a failed refresh does not block the next attempt for
                // 20 seconds.
                User.LastJTokenTime = DateTimeHelper.CurrentUnixSeconds;

                string strUrl = string.Format(AirSetting.UrlOfRefreshToken, User.RefreshJToken, User.DeviceID, AirHelper.Device_Type);
                var RetString = WebHelper.Share.GetStringWithoutTry(strUrl);
                if (RetString.NoError)
                {
                    string s = RetString.ToString();
                    if (!s.IsEmpty())
                    {
                        JsonObject result = JsonParser.ParseString(s);
                        if (result != null && result.ContainsKey(Key.CODE))
                        {
                            // Only a success code with a data object counts as a refresh. A
                            // blacklisted API key or an expired refresh token raises the knockout
                            // callback, and any other code just fails.
                            switch ((AirErrorCode)result.GetInt(Key.CODE))
                            {
                                case AirErrorCode.ERROR_CODE_SUCCESS:
                                    {
                                        result = result.GetObject(Key.DATA);

                                        // ret becomes true whenever data is present, even if none
                                        // of the token keys are in it; each field is overwritten
                                        // only when its key appears.
                                        if (result != null)
                                        {
                                            if (result.ContainsKey(Key.J_TOEKN))
                                            {
                                                User.JToken = result.GetString(Key.J_TOEKN);
                                            }

                                            if (result.ContainsKey(Key.J_TOKEN_EXPIRED))
                                            {
                                                User.JTokenExpired = result.GetLong(Key.J_TOKEN_EXPIRED);
                                            }

                                            if (result.ContainsKey(Key.REFRESH_J_TOKEN))
                                            {
                                                User.RefreshJToken = result.GetString(Key.REFRESH_J_TOKEN);
                                            }

                                            if (result.ContainsKey(Key.REFRESH_J_TOKEN_EXPIRED))
                                            {
                                                User.RefreshJTokenExpired = result.GetLong(Key.REFRESH_J_TOKEN_EXPIRED);
                                            }

                                            User.LastJTokenTime = DateTimeHelper.CurrentUnixSeconds;
                                            ret = true;
                                        }

                                        break;
                                    }
                                case AirErrorCode.ERROR_CODE_API_KEY_BLACK:
                                case AirErrorCode.ERROR_CODE_REFRESH_TOKEN_EXPIRED:
                                    {
                                        // jToken 踢出登录
                                        OnCallbackForJTokenKnockout();
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }
                    }
                }


                if (!ret)
                {
                    // 更新jtoken失败的话回滚jtoken收到的时间
                    User.LastJTokenTime = oldTime;
                }
            }
            return ret;
        }

        /// <summary>
        /// Starts an asynchronous sign-in and returns at once; the outcome arrives through
        /// OnCallbackForLogin on success or through the failed action after the thread ends.
        /// isThirdLogin picks the URL that sends the stored session token in place of the password.
        /// </summary>
        public void Login(string acct, string pwd, bool useToken, bool isThirdLogin)
        {
            // Only one login thread runs at a time; a second call starts no new request and leaves
            // the running thread's account and password as they are.
            if (ThreadManager.Shares.IsAlive("login"))
            {
                return;
            }
            this.mAcct = acct;
            this.mPwd = pwd;

            this.SocketState = GarroVikStateEnum.Login;
            // A failure is raised once this thread has ended, so that a sign-in clicked as soon as the failure
            // shows starts a thread of its own.
            Action failed = null;
            // The worker assigns failed and the second delegate reads it; both lambdas capture the
            // same local variable, so an assignment made in the worker is the value the completion
            // invokes.
            ThreadManager.Shares.Add("login", () =>
            {
                // User is replaced before the request, so until the reply is read it holds only
                // the device ID, and the earlier account data is gone even if this login fails.
                User = new AirUser();
                User.DeviceID = KGarroVikID;

                string strUrl = "";
                if (isThirdLogin == true)//第三方登录
                {
                    // This URL passes the field token, not the password, and does not URL-encode
                    // the account, unlike the password path below.
                    strUrl = string.Format(AirSetting.UrlLoginWithUid, this.mAcct, token, KGarroVikID, AirConfig.Shares.ClientName, "mac");
                }
                else
                {
                    GoogleAnalyticsApi.TrackEvent(AirModelKey.System.ToString(), AirModelKey.JumpClick.ToString());
                    // The password is URL-encoded because it goes into the query string verbatim
                    // otherwise; the account is inserted as given.
                    strUrl = string.Format(AirSetting.UrlLogin, this.mAcct, WebHelper.Share.UrlEncode(this.mPwd), AirConfig.Shares.AppType, KGarroVikID, AirConfig.Shares.ClientName, AirHelper.Device_Type);
                }

                var RecvString = WebHelper.Share.GetStringWithoutTry(strUrl).ToString();
                if (!RecvString.IsEmpty())
                {

                    JsonObject result = JsonParser.ParseString(RecvString);
                    if (result != null)
                    {
                        if (result.ContainsKey(Key.CODE))
                        {
                            int ret = result.GetInt(Key.CODE);
                            // The login service marks success with code 1, while push replies read
                            // by GetAirPushReturn use 0.
                            if (ret == 1)
                            {

                                JsonObject json = result.GetObject(Key.DATA);
                                // A success code without a data object is treated as a network
                                // error and ends the thread here, before the failure check further
                                // down.
                                if (json == null)
                                {
                                    this.SocketState = GarroVikStateEnum.ClientNetWorkError;
                                    ThreadManager.Shares.Abort("login");
                                    return;
                                }

                                User.Account = this.mAcct;

                                if (json.ContainsKey(Key.D_TOKEN))
                                {
                                    User.DToken = json.GetString(Key.D_TOKEN);
                                }

                                if (json.ContainsKey(Key.USERID))
                                {
                                    User.AccountId = json.GetString(Key.USERID);
                                }

                                if (json.ContainsKey(Key.SESSION_TOKEN))
                                {
                                    User.SessionToken = json.GetString(Key.SESSION_TOKEN);
                                    // The shared token field now carries this session token into
                                    // later third-party logins and into every URL built by
                                    // createPushUrl.
                                    token = User.SessionToken;
                                }

                                if (json.ContainsKey(Key.EXPIRE))
                                {
                                    User.Expire = json.GetLong(Key.EXPIRE);
                                }

                                if (json.ContainsKey(Key.J_TOEKN))
                                {
                                    User.JToken = json.GetString(Key.J_TOEKN);
                                }

                                if (json.ContainsKey(Key.J_TOKEN_EXPIRED))
                                {
                                    User.JTokenExpired = json.GetLong(Key.J_TOKEN_EXPIRED);
                                }

                                if (json.ContainsKey(Key.REFRESH_J_TOKEN))
                                {
                                    User.RefreshJToken = json.GetString(Key.REFRESH_J_TOKEN);
                                }

                                if (json.ContainsKey(Key.REFRESH_J_TOKEN_EXPIRED))
                                {
                                    User.RefreshJTokenExpired = json.GetLong(Key.REFRESH_J_TOKEN_EXPIRED);
                                }

                                if (json.ContainsKey(Key.NICKNAME))
                                {
                                    User.NickName = json.GetString(Key.NICKNAME);
                                }
                                if (json.ContainsKey(Key.Email))
                                {
                                    User.AccountEmail = json.GetString(Key.Email);
                                }
                                if (json.ContainsKey("mail_verify"))
                                {
                                    User.MailVerify = json.GetInt("mail_verify") == 1;
                                }
                                if (json.ContainsKey(Key.HAS_PWD))
                                {
                                    User.HasPwd = json.GetBool(Key.HAS_PWD);
                                }

                                if (json.ContainsKey(Key.AccountType))
                                {
                                    User.AccountType = (AirAccountType)json.GetInt(Key.AccountType);
                                }

                                if (json.ContainsKey(Key.AccountProject))
                                {
                                    User.AccountProject = json.GetInt(Key.AccountProject);
                                }
                                // The avatar of the reply, as AirUser.Convert reads it from a user record.
                                User.RefreshUserImage(json.GetObject("userAvatar"));

                                User.DirectoryID = AirHelper.GetLocalId();

                                long currentTime = DateTimeHelper.CurrentUnixSeconds;

                                User.LastSessionTime = currentTime;
                                User.LastJTokenTime = currentTime;

                                // Persists the account, password, a model number derived from the
                                // account, the time in milliseconds and the filled User before
                                // listeners are told.
                                AirConfig.Shares.UpdateUserInfo(mAcct, mPwd, AirHelper.GenerateModelNumber(mAcct), DateTimeHelper.CurrentUnixMilliseconds, User);

                                this.SocketState = GarroVikStateEnum.Connected;
                                AirSocket.Shares.OnCallbackForLogin(User);
                            }

                            else
                            {
                                // A code the server returned other than 1 goes to
                                // process_login_error with that code, deferred until the thread
                                // has ended like the other failures.
                                failed = () => process_login_error(ret);
                            }
                        }
                        else
                        {
                            this.SocketState = GarroVikStateEnum.ClientNetWorkError;

                        }
                    }
                    else
                    {
                        this.SocketState = GarroVikStateEnum.ClientNetWorkError;

                    }
                }
                else
                {
                    this.SocketState = GarroVikStateEnum.TimeOut;

                }

                // A reply that never came or could not be read fails the login for its listeners too.
                if (this.SocketState == GarroVikStateEnum.TimeOut || this.SocketState == GarroVikStateEnum.ClientNetWorkError)
                {
                    failed = () => OnCallBackForLogin(AirMsgType.UserLoginFailed, (int)this.SocketState);
                }

                // Removes the "login" entry at the end of every path, which is what lets IsAlive
                // report false and a later Login start again.
                ThreadManager.Shares.Abort("login");
            }, () => failed?.Invoke());
        }

        /// <summary>
        /// Ends a running login thread; no failure callback is set up here.
        /// </summary>
        private void StopLogin()
        {
            ThreadManager.Shares.Abort("login");
        }

        /// <summary>
        /// Binds this device for push on its own "ConnectAccount" thread; the reply is only logged,
        /// and the session token goes along with the request rather than in the URL.
        /// </summary>
        private void ConnectAccount(string userId, string deviceId, string sessionToken, string jToken)
        {

            ThreadManager.Shares.Start("ConnectAccount", () =>
            {
                string strUrl = string.Format(AirSetting.UrlBindPush, AirConfig.Shares.AppType, deviceId, WebHelper.Share.UrlEncode(jToken));

                var ret = WebHelper.Share.GetStringWithoutTry(strUrl, sessionToken).ToString();
                Log.Information("crm ret:{0}", ret);
            });
        }


        /// <summary>
        /// Reports the task as Completed before sending, then sends on the calling thread. If the
        /// send fails or throws, listeners get a second callback with Failed. On success the task
        /// goes on to SaveGarroVikTeamMsg.
        /// </summary>
        public void SendText(TaskInfo task)
        {
            bool ok = false;
            try
            {
                task.Status = TaskStatusEnum.Completed;
                OnTextCallBack(task);

                // The shareNotify payload; userId and nickname fall back to empty strings when no
                // user is signed in.
                JObject data = new JObject
                {
                    { AirModelKey.ToKey("pid"), task.Pid },
                    { AirModelKey.ToKey("act"), "shareNotify" },
                    { AirModelKey.ToKey("body"), task.Body },
                    { AirModelKey.ToKey("userId"), this.user != null ? this.user.AccountId : "" },
                    { AirModelKey.ToKey("deviceType"), AirHelper.Device_Type },
                    { AirModelKey.ToKey("transferFrom"), (int)task.TransferFrom },
                    { AirModelKey.ToKey("nickname"), this.user != null ? this.user.NickName : ""},
                };

                // apns_extra is the JSON text {"to":"chatList"}; it is appended to APNs and friend
                // push URLs only.
                JObject jsonExtra = new JObject
                {
                    { AirModelKey.ToKey("to"), "chatList" }
                };
                string apns_extra = (jsonExtra).ToString();

                if (task.TransferFrom == AirTransferFrom.Friend)
                {//来自好友列表的，发送给好友，不会收到自己已读
                    // The cast assumes friend tasks hold an AirFriend; a different device type
                    // throws, the catch logs it, and the task ends as Failed.
                    AirFriend friend = (AirFriend)task.Device;
                    // The friend's JToken of the signed-in user is passed on as the urlExtra of
                    // the friend URL.
                    ok = SendFriendMsg(friend.FriendID, data, AirHelper.InnerSendMsg, AirHelper.FriendExpire, this.user != null ? this.user.JToken : "", apns_extra);
                }
                else
                {
                    //过滤掉自己，不会收到自己发送的消息
                    AirConfig.Shares.AddFileNotifyFilter(task.Device.DeviceID, task.Body);

                    // iOS devices get an APNs push with the device's APNs token in the URL; every
                    // other device type goes through SendMsg with no push type, so nothing is
                    // appended.
                    if (task.Device.DeviceType == AirDeviceType.iOS)
                    {
                        ok = SendMsgApnsPush(task.Device, data, AirHelper.InnerSendMsg, 86400, PushTypeEnum.Apns, apns_extra);
                    }
                    else
                    {
                        ok = SendMsg(task.Device, data, AirHelper.InnerSendMsg, 86400);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "shareText() err");
            }


            // ok is false after any exception, including one thrown by the Completed callback
            // above.
            if (ok == false)
            {
                task.Status = (TaskStatusEnum.Failed);
                OnTextCallBack(task);
            }
            else
            {
                SaveGarroVikTeamMsg(task);
            }
        }
        public void SaveGarroVikTeamMsg(TaskInfo task)
        {
            // Only messages where the device or the signed-in account is an GarroVikTeam account
            // go on; a null device returns early.
            if (task.Device == null || task.Device.AccountType != AirAccountType.GarroVikTeam && !(this.user != null && this.user.AccountType == AirAccountType.GarroVikTeam))
            {
                return;
            }
            // One thread entry per task, named with its pid.
            ThreadManager.Shares.Add("SaveGarroVikTeamMsg" + task.Pid, () =>
            {
            });
        }
        /// <summary>
        /// Tells a device this computer's name, IP, file server port and account ID. The info is
        /// nested as a JSON string under "data", not as an object, and is sent unencrypted with an
        /// expiry of 0.
        /// </summary>
        void SendMyInfoToDevice(AirDevice a)
        {
            JObject json1 = new JObject
            {
                { AirModelKey.ToKey("computerName"), SeldeVia.Common.GetComputerName()},
                { AirModelKey.ToKey("ip"), SeldeVia.Common.GetIPAddress()},
                { AirModelKey.ToKey("port"), AirFileServer.FILE_SERVER_PORT},
                { AirModelKey.ToKey("userId"), user != null ? user.AccountId : ""}
            };

            JObject data = new JObject
            {
                { AirModelKey.ToKey("pid"), AirCommon.CreatePid() },
                { AirModelKey.ToKey("act"), "btMsg" },
                { AirModelKey.ToKey("data"), json1.ToString()},
            };

            // This overload sends with PushTypeEnum.None, so despite its name no APNs token is
            // added to the URL.
            SendMsgApnsPush(a, data, AirHelper.InnerSendMsg, 0, false);
        }

        /// <summary>
        /// Sends with an expiry of 0 and no push type.
        /// </summary>
        private bool SendMsgApnsPush(AirDevice a, JObject b, string innerSendString, bool isEnc)
        {
            return SendMsgApnsPush(a, b, innerSendString, 0, isEnc);
        }

        /// <summary>
        /// Sends encrypted with an expiry of 0 and no push type.
        /// </summary>
        private bool SendMsgApnsPush(AirDevice a, JObject b, string innerSendString)
        {
            return SendMsgApnsPush(a, b, innerSendString, true);
        }

        /// <summary>
        /// Builds the push URL for a device, or for this computer's own ID when a is null. The
        /// account key and the validate code of the push key are included. The session token and
        /// the device's public key MD5 are added too.
        /// </summary>
        private string createPushUrl(AirDevice a, int intExpire, PushTypeEnum type, String urlExtra, String apns_extra)
        {
            var deviceId = KGarroVikID;

            // The push key is looked up with the flag false for iOS devices and true for
            // everything else, including a null device.
            bool isPushKey = true;
            if (a != null)
            {
                deviceId = a.DeviceID;
                if (a.DeviceType == AirDeviceType.iOS)
                {
                    isPushKey = false;
                }
            }

            string pushKey = AirHelper.GetPhonePushKey(deviceId, isPushKey);

            string acctKey = GetAcctKey();

            // UrlPost gives a format string for the sender's account that is then filled with the
            // target device ID; its two out values are not used here.
            var strC = AirSetting.UrlPost(user != null ? user.AccountId : "", out string myAccountId, out string strUrl);
            string url1 = string.Format(strC, deviceId);

            string url = string.Format(AirSetting.UrlPostToDevice, url1, WebHelper.Share.UrlEncode(pushKey), GetValidateCode(pushKey), urlExtra, "mac", "default", intExpire.ToString(), token, a == null ? "" : a.PubKeyMd5, WebHelper.Share.UrlEncode(acctKey));
            // GCM adds the device's GCM ID and version 50, APNs adds the APNs token and the
            // encoded extra; both read from a, and any other type leaves the URL unchanged.
            switch (type)
            {
                case PushTypeEnum.GCM:
                    url = string.Format("{0}&token={1}&version={2}", url, a.GCMID, "50");
                    break;
                case PushTypeEnum.Apns:
                    url = string.Format("{0}&token={1}&apnsExtra={2}", url, a.ApnsToken, WebHelper.Share.UrlEncode(apns_extra));
                    break;
            }


            return url;
        }

        /// <summary>
        /// Posts jsonToken, with the body added as msg, to one device and returns true only when
        /// GetAirPushReturn accepts the reply. The first loop handles the server's 65536 reply,
        /// which carries a new public key. The second phase re-posts on any other failure.
        /// </summary>
        private bool SendMsgSimplePush(AirDevice a, int intExpire, JObject jsonToken, JObject b, bool isEncryption, PushTypeEnum type, String urlExtra, String apns_extra)
        {
            bool ret = false;
            try
            {
                int retry = 0;
                string body = b.ToString();
                string deviceId = a == null ? "" : a.DeviceID;
                string deviceName = a == null ? "" : a.Name;
                string strUrl;
                string postData;
                ExecuteResult result;
                string recv;
                while (true)
                {
                    // retry counts passes that got a 65536 reply, so at most four posts happen
                    // here before giving up with false.
                    if (retry > 3)
                    {
                        return false;
                    }

                    // ECC with the device's public key is used on the first two passes only. With
                    // a key that keeps being rejected, passes 0 and 1 use ecc and passes 2 and 3
                    // fall back to the default encryption.
                    if (isEncryption && AirConfig.Shares.IsEncryptionMode && a != null && a.PubKey.Length > 0 && retry < 2)
                    {
                        jsonToken[AirModelKey.ToKey("msg")] = AirEncryption.Shares.EncryptData(body, a.PubKey);
                        jsonToken[AirModelKey.ToKey("encType")] = "ecc";
                        jsonToken[AirModelKey.ToKey("pubKeyMd5")] = a.PubKeyMd5;
                    }
                    else if (isEncryption)
                    {
                        // The default encryption does not depend on a device key, so it also
                        // covers a null device or an empty PubKey.
                        jsonToken[AirModelKey.ToKey("msg")] = AirHelper.GetEncryptString(body);
                        jsonToken[AirModelKey.ToKey("encType")] = "default";
                    }
                    else
                    {
                        // Unencrypted messages carry msg as a JSON object, not as a string.
                        jsonToken[AirModelKey.ToKey("encType")] = "none";
                        jsonToken[AirModelKey.ToKey("msg")] = b;
                    }

                    // The URL is rebuilt on each pass, and an empty one ends the send as a
                    // failure.
                    strUrl = createPushUrl(a, intExpire, type, urlExtra, apns_extra);
                    if (strUrl.IsEmpty())
                    {
                        return false;
                    }

                    if (Shares.Invalid())
                    {
                        return false;
                    }

                    AirDataCollector.Instance.AddSendMsgPushStat(jsonToken, b, AirPushState.PreSend, "", 0, deviceId);
                    postData = jsonToken.ToString();
                    result = WebHelper.Share.PostData(strUrl, postData, 20, 1);
                    recv = result.ToString();
                    if (!result.NoError)
                    {
                        Log.Information("SendMsgSimplePush err:{0} {1} [{2}]", result.ErrorCode.Value, result.Message, deviceName);
                    }
                    else
                    {
                        Log.Information("SendMsgSimplePush ret:{0} [{1}]", recv, deviceName);
                    }

                    // CheckPubKeyReturn stores the new key on a for the next pass; any other reply
                    // leaves the loop with recv and result from this post.
                    if (!CheckPubKeyReturn(a, recv))
                    {
                        break;
                    }
                    retry++;
                }

                int intAirResult = 1;
                int intServerError;
                // A failure is re-posted with the same URL and body; with intAirResult starting at
                // 1 the loop runs at most twice, so there are three attempts in all, counting the
                // one above.
                ret = GetAirPushReturn(recv, out intServerError, string.Format("push to {0}", a.Info));
                if (!ret)
                {
                    for (; intAirResult < 3; intAirResult++)
                    {
                        if (Shares.Invalid())
                        {
                            return false;
                        }

                        AirDataCollector.Instance.AddSendMsgPushStat(jsonToken, b, AirPushState.SendFailed, recv, intServerError, deviceId);
                        // 65538 ends the send at once with the knockout callback instead of
                        // another post.
                        if (intServerError == 65538)
                        {
                            OnCallbackForKnockout();
                            return false;
                        }

                        result = WebHelper.Share.PostData(strUrl, postData, 20, 1);
                        recv = result.ToString();
                        ret = GetAirPushReturn(recv, out intServerError, string.Format("push to {0}", a.Info));
                        if (ret)
                        {
                            break;
                        }
                    }

                    // Catches a 65538 returned by the last re-post, which the loop no longer
                    // checks.
                    if (intServerError == 65538)
                    {
                        OnCallbackForKnockout();
                        return false;
                    }
                }

                // For GCM wakeups, each reply is appended to the device's log. The status is the
                // HTTP result code when the reply was empty, otherwise the server code that
                // GetAirPushReturn parsed.
                if (type == PushTypeEnum.GCM)
                {
                    a.WsRecvMsg.AppendFormat("{0}\n", recv);
                    a.WakeupStatus = recv.IsEmpty() ? result.Code : intServerError;
                    Log.Debug("wakeup ret:{0} [{1}]", recv, a.Info);
                }

                // Exactly one final stat is added, as SendSuccess or SendFailed.
                if (ret)
                {
                    AirDataCollector.Instance.AddSendMsgPushStat(jsonToken, b, AirPushState.SendSuccess, recv, intServerError, deviceId);
                }
                else
                {
                    AirDataCollector.Instance.AddSendMsgPushStat(jsonToken, b, AirPushState.SendFailed, recv, intServerError, deviceId);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "SendMsgSimplePush() err");
            }

            return ret;
        }

        /// <summary>
        /// Encrypted send with no push type and no URL extras.
        /// </summary>
        private bool SendMsg(AirDevice a, JObject b, string innerSendString, int intExpire)
        {
            return SendMsgSimplePush(a, b, innerSendString, intExpire, true, PushTypeEnum.None, "", "");
        }
        /// <summary>
        /// Encrypted send with the given push type and APNs extra.
        /// </summary>
        private bool SendMsgApnsPush(AirDevice a, JObject b, string innerSendString, int intExpire, PushTypeEnum type, String apns_extra)
        {
            return SendMsgSimplePush(a, b, innerSendString, intExpire, true, type, "", apns_extra);
        }
        /// <summary>
        /// Send with no push type, encrypted or not as isEnc says.
        /// </summary>
        private bool SendMsgApnsPush(AirDevice a, JObject b, string innerSendString, int intExpire, bool isEnc)
        {
            return SendMsgSimplePush(a, b, innerSendString, intExpire, isEnc, PushTypeEnum.None, "", "");
        }
        /// <summary>
        /// Wraps the message in the device envelope: key is this computer's ID, val is
        /// innerSendString, and PTM is the send time in milliseconds as a string. The lower
        /// overload then adds msg and encType.
        /// </summary>
        private bool SendMsgSimplePush(AirDevice a, JObject b, string innerSendString, int intExpire, bool isEncryption, PushTypeEnum type, String urlExtra, String apns_extra)
        {
            bool ret = false;

            try
            {
                JObject data = new JObject
                {
                    { AirModelKey.ToKey("id"), "1" },
                    { AirModelKey.ToKey("key"), KGarroVikID },
                    { AirModelKey.ToKey("val"), innerSendString },
                    { AirModelKey.ToKey("vers"), SeldeVia.Common.GetSoftVersion() },
                    { AirModelKey.ToKey("PTM"), DateTimeHelper.CurrentUnixMilliseconds.ToString() },
                };
                ret = SendMsgSimplePush(a, intExpire, data, b, isEncryption, type, urlExtra, apns_extra);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "SendMsgSimplePush() JSONException");
            }

            return ret;
        }

        /// <summary>
        /// Friend envelope: key is the signed-in account ID, or empty without a user, and PTM is a
        /// number, not a string as in the device envelope. token is passed on as urlExtra.
        /// </summary>
        private bool SendFriendMsg(string friendId, JObject b, string innerSendString, int intExpire, string token, string apns_extra)
        {
            JObject data = new JObject
            {
                { AirModelKey.ToKey("id"), "1" },
                { AirModelKey.ToKey("key"), user != null ? user.AccountId : "" },
                { AirModelKey.ToKey("val"), innerSendString },
                { AirModelKey.ToKey("vers"), SeldeVia.Common.GetSoftVersion() },
                { AirModelKey.ToKey("PTM"), DateTimeHelper.CurrentUnixMilliseconds },
            };
            return SendFriendPush(friendId, intExpire, data, b, true, token, apns_extra);
        }

        /// <summary>
        /// Sends to a friend with a GET request, carrying the whole envelope URL-encoded in the
        /// query. Encryption here is only the default kind, with no ECC or public-key retry.
        /// </summary>
        private bool SendFriendPush(string friendId, int intExpire, JObject jsonToken, JObject b, bool isEncryption, String urlExtra, String apns_extra)
        {
            string body = b.ToString();
            if (isEncryption == true)
            {
                jsonToken[AirModelKey.ToKey("msg")] = AirHelper.GetEncryptString(body);
                jsonToken[AirModelKey.ToKey("encType")] = "default";
            }
            else
            {
                jsonToken[AirModelKey.ToKey("encType")] = "none";
                jsonToken[AirModelKey.ToKey("msg")] = b;
            }

            // Encoding is needed because the JSON goes into the URL as a query value.
            string temp = WebHelper.Share.UrlEncode(jsonToken.ToString());


            // The validate code is computed over the friend ID, where the device path uses the
            // push key.
            string strUrl = string.Format(AirSetting.UrlPushToDevice, AirSetting.UrlPostNoPrivate(friendId), AirConfig.Shares.AppType, friendId, "", temp, intExpire, GetValidateCode(friendId), urlExtra);
            if (!String.IsNullOrEmpty(apns_extra))
            {
                strUrl = string.Format("{0}&apnsExtra={1}", strUrl, WebHelper.Share.UrlEncode(apns_extra));
            }


            string ret = WebHelper.Share.GetString(strUrl, 20, "", false).ToString();
            Log.Information("SendFriendMsg ret:{0}", ret);
            int intAirResult = 1;
            int intServerError = 0;
            // The condition stops at the first accepted reply or after three requests. A 65538
            // seen before the third request ends the send with the knockout callback.
            for (; !GetAirPushReturn(ret, out intServerError, "SendFriendMsg") && intAirResult < 3; intAirResult++)
            {
                if (intServerError == 65538)
                {
                    OnCallbackForKnockout();
                    return false;
                }
                else
                {
                    ret = WebHelper.Share.GetString(strUrl, 20, "", false).ToString();
                }
            }

            // Parses the last reply again to give the result.
            return GetAirPushReturn(ret, out intServerError, "SendFriendMsg");

        }

        /// <summary>
        /// Same result as GetAirPushReturn with the server code discarded.
        /// </summary>
        private bool getCodeReturn(string ret, string logString)
        {
            int intServerError;
            return GetAirPushReturn(ret, out intServerError, logString);
        }
        /// <summary>
        /// Returns true only when the reply's code is 0. intServerError ends as that code when the
        /// reply has one, -30000 when the parsed reply has no code, -10000 when the reply is empty
        /// or unparsable, and -1 when parsing throws. For example, {"code":65538} gives false and
        /// 65538.
        /// </summary>
        private bool GetAirPushReturn(string ret, out int intServerError, string logString)
        {
            bool bRet = false;
            intServerError = -1;
            try
            {

                JsonObject json = JsonParser.ParseString(ret);

                // An empty reply is checked after parsing, so ParseString also sees null and empty
                // strings.
                if (string.IsNullOrEmpty(ret) || json == null)
                {
                    intServerError = -10000;
                    return bRet;
                }

                bRet = json.GetInt(Key.CODE) == 0;
                if (json.GetInt(Key.CODE) == 0)
                {
                    intServerError = -20000;
                }

                // This branch overwrites the value set just above.
                if (json == null || !json.ContainsKey(Key.CODE))
                {
                    intServerError = -30000;
                }
                else
                {
                    intServerError = json.GetInt(Key.CODE);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "parseServerJson is error");
            }

            return bRet;
        }

        /// <summary>
        /// Returns true only for code 65536, the reply that makes SendMsgSimplePush post again. The
        /// new public key, when the reply has one, is stored on a, which must be non-null here.
        /// </summary>
        private bool CheckPubKeyReturn(AirDevice a, String ret)
        {
            bool bRet = false;
            try
            {
                JsonObject json = JsonParser.ParseString(ret);
                // A reply that fails to parse is logged and counts as false, so the send loop
                // stops retrying.
                if (json != null && json.GetInt(Key.CODE) == 65536)
                {
                    bRet = true;
                    if (json.ContainsKey(Key.PUB_KEY))
                    {
                        a.PubKey = json.GetString(Key.PUB_KEY);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "parseServerJson is error");
            }
            return bRet;
        }

        /// <summary>
        /// Asks the server to unbind a PC by device ID and JToken, with the session token on the
        /// request. The result is true only when the request's code is 1.
        /// </summary>
        public bool SendUnbindPC(string deviceId, string sessionToken, string jtoken)
        {

            string url2 = string.Format(AirSetting.UrlUnbindPC, deviceId, jtoken);
            // 0是失败，1是成功

            var RetString = WebHelper.Share.GetStringWithoutTry(url2, sessionToken);

            if (RetString.Code == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Wakes a device with an unencrypted GCM push. When no user is signed in it sends nothing
        /// and still reports true.
        /// </summary>
        public bool SendWakeupCmd(AirDevice dev, int intExpire, String fromWhere = "")
        {

            if (user == null)
                return true;

            Log.Information("SendWakeupCmd send{0}[{1}]", dev.Info, fromWhere);

            string pid = string.Format("wakeup_{0}", AirCommon.CreatePid());
            // userId here is this computer's ID, not an account ID, and the pid gets a "wakeup_"
            // prefix.
            var data = new JObject
            {
                { AirModelKey.ToKey("act"), 1 },
                { AirModelKey.ToKey("pid"), pid },
                { AirModelKey.ToKey("userId"), KGarroVikID },
            };

            // AirHelper.WakeupString is used both as the envelope's val and as the URL extra. The
            // GCM type makes SendMsgSimplePush record the reply and status on dev.
            return SendMsgSimplePush(dev, data, AirHelper.WakeupString, intExpire, false, PushTypeEnum.GCM, AirHelper.WakeupString, "");

        }
    }
}
