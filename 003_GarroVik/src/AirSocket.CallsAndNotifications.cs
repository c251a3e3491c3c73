/*
 * Sends commands to a linked phone and syncs the app blacklist with a server. Phone commands cover
 * call-log deletion, call control and notification reply, action, clear and open, and mostly go
 * through GetDataFromPhone, ParseSimpleResult or ExecuteCallCommand. Blacklist sync keeps each
 * account's entries in the local AirNotifyDB under states 0, 1 and 2. UpdateAppBlacklist diffs the
 * device's current list against those rows and hands additions and removals to
 * SaveBlacklistToServer on a ThreadManager thread. A failed upload is written back as states 1 and
 * 2, so the next diff sends it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;
using quameVik.Android;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        #region Photo
        /// <summary>
        /// Fetches a contact photo from the phone, directly on LAN or through the relay URL on WAN,
        /// and caches it in dataCache under DeviceID plus phone number. A cached entry is returned
        /// without any request. Any other device status leaves the URL empty, so nothing is sent
        /// and null comes back unless an earlier call cached it.
        /// </summary>
        public NSData GetPersonPhotoData(AirDevice dev, string phoneNumber)
        {
            NSData data = null;
            try
            {
                // Plain concatenation, so device "D1" with number "23" and device "D12" with
                // number "3" share the key "D123".
                var keyId = dev.DeviceID + phoneNumber;
                if (dataCache.ContainsKey(keyId))
                {
                    return dataCache[keyId];
                }

                string url = string.Empty;
                if (dev.Status == AirDeviceStatus.Lan)
                {
                    // TLS-capable devices use the SSL port over https; others use the plain port
                    // over http.
                    if (dev.AllowTls12())
                    {
                        // The path is passed as argument {2}, and string.Format does not re-read
                        // placeholders inside arguments, so "{0}" and "{1}" survive and are filled
                        // by the second Format below.
                        url = string.Format("https://{0}:{1}{2}", dev.NetOption.IPAddress, dev.NetOption.SSLPort, "/getlocalimage?addr={0}&token={1}");
                    }
                    else
                    {
                        url = string.Format("http://{0}:{1}{2}", dev.NetOption.IPAddress, dev.NetOption.Port, "/getlocalimage?addr={0}&token={1}");
                    }
                    // The phone number is URL-encoded, as in the WAN branch.
                    url = string.Format(url, WebHelper.Share.UrlEncode(phoneNumber), dev.Token7bb);
                }
                else if (dev.Status == AirDeviceStatus.Wan)
                {
                    // The relay request carries the token, the device id, the relay's own URL and
                    // the device's ds host and port. The phone-side path and the number ride as
                    // encoded parameters, so the relay can rebuild the /getlocalimage call.
                    string strLbsWan = string.Format("/v1/garrovik?token={0}&did={1}&web_url={2}&r_url={3}&dt={4}&bd={5}&f_num={6}",
                                                     dev.Token7bb,
                                                     dev.DeviceID,
                                                     WebHelper.Share.UrlEncode(dev.LBSData.WebUrl),
                                                     WebHelper.Share.UrlEncode(dev.LBSBitData.DsUrl),
                                                     dev.LBSBitData.DsPort,
                                                     WebHelper.Share.UrlEncode("/getlocalimage"),
                                                     WebHelper.Share.UrlEncode(phoneNumber));
                    url = dev.LBSBitData.WebUrl + strLbsWan;
                }

                // An empty URL means the status was neither Lan nor Wan.
                if (!string.IsNullOrEmpty(url))
                {
                    data = WebHelper.Share.SendSynchronousRequest(url, true);
                    // Replies of 300 bytes or fewer are not cached, so an error body or an empty
                    // image is not stored as a photo.
                    if ((data != null) && (data.Length > 300))
                    {
                        try
                        {
                            // A cache write failure is logged on its own, so the outer handler is
                            // not reached and the lookup below still runs.
                            dataCache[keyId] = data;
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "照片缓存出现错误");
                        }

                    }
                }
                // The result is re-read from the cache, so a fresh reply of 300 bytes or fewer
                // returns null rather than that reply.
                data = dataCache.ContainsKey(keyId) ? dataCache[keyId] : null;
            }
            catch (Exception ex)
            {
                // Failures are logged and never thrown; the caller gets whatever data held at that
                // point, normally null.
                Log.Warning(ex, "获取本地联系人照片时出现异常");
            }

            return data;
        }
        #endregion


        #region 删除log
        /// <summary>
        /// DeleteCalllog
        /// </summary>
        /// <returns>Whether command execution was successful.</returns>
        /// <param name="strId">通话记录ID</param>
        public bool DeleteCalllog(AirDevice dev, string strId)
        {

            // Stays false unless the phone answers code 1 with a JSON body whose "result" is "ok".
            bool isSucceed = false;
            try
            {
                // strId goes into the query string unencoded, so it must already be URL-safe.
                ExecuteResult res = this.GetDataFromPhone(dev, string.Format("/deletecalllog?name={0}", strId));
                if (res.Code == 1)
                {
                    // The raw reply is first passed through GetJsonContent with the device before
                    // parsing.
                    string jsonstr = JSonHelper.GetJsonContent(res.ToString(), dev);
                    if (!string.IsNullOrEmpty(jsonstr))
                    {
                        JsonObject jsonObj = JsonParser.ParseString(jsonstr);

                        if (jsonObj.ContainsKey("result") && jsonObj["result"].ToString() == "ok")
                        {
                            isSucceed = true;
                        }
                    }
                }
                else if (res.Code == -800)
                {
                    //推送权限未开启
                    ShowNotPermissionsNotify();
                }
                else if (res.Code == -900)
                {
                    //远程连接开关未开启
                    ShowNotRemoteAccessNotify();
                }
                else
                {
                    Log.Information("result:{Status}", res.Message);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to deletecalllog");
            }
            return isSucceed;
        }
        #endregion

        #region 通话管理
        /// <summary>
        /// 接听电话
        /// </summary>
        /// <returns><c>true</c>, if call was answered, <c>false</c> otherwise.</returns>
        /// <param name="dev">Dev.</param>
        /// <param name="call">Call.</param>
        public bool AnswerCall(AirDevice dev, AirCallState call)
        {
            // The call argument is not used to build the request; answering, declining and muting
            // differ only in the path passed to ExecuteCallCommand.
            return ExecuteCallCommand(dev, "/answer");
        }

        /// <summary>
        /// 拒接电话
        /// </summary>
        /// <returns><c>true</c>, if call was declined, <c>false</c> otherwise.</returns>
        /// <param name="dev">Dev.</param>
        /// <param name="call">Call.</param>
        public bool DeclineCall(AirDevice dev, AirCallState call)
        {
            return ExecuteCallCommand(dev, "/endcall");
        }

        /// <summary>
        /// Mutes the call.
        /// </summary>
        /// <returns><c>true</c>, if call was muted, <c>false</c> otherwise.</returns>
        /// <param name="dev">Dev.</param>
        /// <param name="call">Call.</param>
        public bool MuteCall(AirDevice dev, AirCallState call)
        {
            return ExecuteCallCommand(dev, "/mute_call");
        }

        /// <summary>
        /// 静音推送
        /// </summary>
        /// <returns>The call by push.</returns>
        /// <param name="dev">Dev.</param>
        /// <param name="call">Call.</param>
        public bool MuteCallByPush(AirDevice dev, AirCallState call)
        {
            // Unlike MuteCall, the push variant names the call by its PID and sends "mute_call" as
            // a JSON command to /command.
            var jo = new JObject
            {
                { "pid",call.PID},
                { "cmd", "mute_call" }
            };
            return ExecuteCallCommandByPush(dev, jo, "/command", false);
        }

        /// <summary>
        /// 判断是否处于通话状态
        /// </summary>
        /// <returns><c>true</c>, if call state was hased, <c>false</c> otherwise.</returns>
        /// <param name="dev">Dev.</param>
        public bool HasCallState(AirDevice dev)
        {
            // Starts true and becomes false only when a code-1 reply parses and "call_ing" does
            // not compare equal to "1". A non-1 code, a null parse or an exception all report the
            // phone as still in a call.
            bool isHadInCall = true;
            try
            {
                string strCommand = "/request_call_state";
                ExecuteResult res = this.GetDataFromPhone(dev, strCommand);
                if (res.Code == 1)
                {
                    // The reply passes through GetJsonContent before parsing, as in DeleteCalllog.
                    string jsonstr = JSonHelper.GetJsonContent(res.ToString(), dev);

                    var jsonObj = JsonParser.ParseString(jsonstr);

                    if (jsonObj != null)
                    {
                        isHadInCall = LocalizationExtensions.Compare(jsonObj.GetString("call_ing"), "1");
                    }
                }
                else
                {
                    Log.Information("error:{@Status}", res.Message);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Failed to request call state");
            }

            return isHadInCall;
        }

        #endregion

        #region 消息同步

        /// <summary>
        /// Runs the upload on a ThreadManager thread named "Thread_UpdateAppBlacklist" and returns
        /// at once. notifys is the full current list, which SaveBlacklistToServer stores locally
        /// once the server accepts.
        /// </summary>
        public void UpdateAppBlacklist(List<AirNotify> notifys, List<AirNotify> addItems, List<AirNotify> delItems)
        {
            ThreadManager.Shares.Add("Thread_UpdateAppBlacklist",
                                    new System.Threading.ThreadStart(delegate ()
                                    {
                                        this.SaveBlacklistToServer(notifys, addItems, delItems);
                                    }));
        }

        /// <summary>
        /// Computes what the server still needs from three local snapshots and the device's enabled
        /// entries. Nothing is queued when both lists end up empty. Example: enabled {A,B}, stored
        /// {B,C}, pending-add {D}, pending-delete {E}. Additions are A (enabled but not stored) and
        /// D (pending, not enabled, not stored). Removals are C (stored but no longer enabled); E
        /// is dropped because it is not stored.
        /// </summary>
        public void UpdateAppBlacklist()
        {
            try
            {
                // Returns quietly when Invalid() reports no usable session, since User.AccountId
                // is read next.
                if (this.Invalid())
                {
                    return;
                }
                // State 0 holds rows confirmed by the server, 1 holds additions whose upload
                // failed and 2 holds removals whose upload failed; SaveBlacklistToServer writes
                // the last two.
                var normalBlacklist = AirNotifyDB.Instance.GetBlacklistFromLocal(this.User.AccountId, 0);
                var delBlacklist = AirNotifyDB.Instance.GetBlacklistFromLocal(this.User.AccountId, 1);
                var delSyncBlacklist = AirNotifyDB.Instance.GetBlacklistFromLocal(this.User.AccountId, 2);

                var lstNew = new List<AirNotify>();
                var lstDel = new List<AirNotify>();

                // 【收集当前设备上需要同步到ds的数据，并与本地数据中比对去重】
                var currBlacks = AirConfig.Shares.AppBlacklist.Values.Where(aa => aa.State).ToList();
                // Only entries whose State is true count as current.
                lstNew.AddRange(currBlacks.Where(aa => !normalBlacklist.ContainsKey(aa.ApkID))
                                .ToArray());

                // 【收集需要在ds删除的数据，并与本地数据中比对去重，仅保留在就数据中存在的数据】
                var ltDel = delSyncBlacklist.Values.Where(aa => normalBlacklist.ContainsKey(aa.ApkID))
                    .ToArray();
                // Any confirmed row whose ApkID is missing from the current entries is sent as a
                // removal.
                lstDel.AddRange(normalBlacklist.Values.Where(aa => !currBlacks.Any(bb => bb.ApkID == aa.ApkID))
									   .ToArray());

                

				// 【收集需要在ds程序白名单中新添加的数据，并与本地数据中比对去重】
				var toAdd = delBlacklist.Values.Where(aa => !currBlacks.Any(bb => bb.ApkID == aa.ApkID) && !normalBlacklist.ContainsKey(aa.ApkID))
								.ToArray();

				lstNew.AddRange(toAdd);
                lstDel.AddRange(ltDel);

                // When both lists are empty, no thread is started and no request is sent.
                if (lstNew.Count > 0 || lstDel.Count > 0)
                {

                    UpdateAppBlacklist(currBlacks, lstNew, lstDel);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "设置程序黑白名单时出现异常");
            }
        }

        /// <summary>
        /// Uploads additions as a JSON map of ApkID to display name and removals as comma-joined
        /// ApkIDs. The payload is encrypted with AirCommon.Get_New_Key and placed into
        /// AirSetting.UrlUpdateBlacklist, then sent with the session token.
        /// </summary>
        private void SaveBlacklistToServer(List<AirNotify> notifys, List<AirNotify> addItems, List<AirNotify> delItems)
        {
            try
            {
                var blackListJson = string.Empty;
                var delItemsJson = string.Empty;

                var jObject = new JsonObject();

                foreach (var notify in addItems)
                {
                    // The name comes from AppInfo.Name when AppInfo is present; otherwise the
                    // notification title is used.
                    if (notify.AppInfo != null)
                        jObject.Add(notify.ApkID, notify.AppInfo.Name);
                    else
                        jObject.Add(notify.ApkID, notify.Title);
                }

                blackListJson = JsonParser.SaveString(jObject);

                var delApkIds = delItems.Select(aa => aa.ApkID).ToArray();
                // Example: removals with ApkIDs "a" and "b" give "a,b"; no removals give an empty
                // string.
                delItemsJson = string.Join(",", delApkIds);

                var jo = new JObject
                {
                    { "account_id", user?.AccountId??"" },
                    { "keyword_json", blackListJson },
                    { "remove_ids", delItemsJson }
                };

                // The JSON is encrypted only after it is serialized, so the URL carries
                // ciphertext, not readable fields.
                var parms = jo.ToString(Newtonsoft.Json.Formatting.Indented);
                parms = AirHelper.GetEncryptString(parms, AirCommon.Get_New_Key);

                var req_url = string.Format(AirSetting.UrlUpdateBlacklist, parms);

                var result = WebHelper.Share.GetString(req_url, token);
                var strRetResult = result.ToString();
                var jsonObj = JsonParser.ParseString(strRetResult);
                // A reply that does not parse or has no "result" returns without writing the local
                // database, so the rows keep the states they had and the next diff rebuilds the
                // same lists.
                if ((jsonObj == null) || (!jsonObj.ContainsKey("result")))
                {
                    return;
                }

                // On result 1, the full current list is written as the account's blacklist with no
                // state argument.
                if ((jsonObj.GetInt("result") == 1) && (notifys != null))
                {
                    AirNotifyDB.Instance.UpdateBlacklist(notifys,user?.AccountId??"");
                }
                else
                {
                    // On any other result, entries that were not being added are stored as state
                    // 0, additions as 1 and removals as 2. That is the split UpdateAppBlacklist
                    // reads back to retry.
                    var temp = notifys.Where(aa => !addItems.Any(bb => bb.ApkID == aa.ApkID))
                                      .ToList();
                    AirNotifyDB.Instance.UpdateBlacklist(temp, user?.AccountId??"", 0);
                    AirNotifyDB.Instance.UpdateBlacklist(addItems, user?.AccountId??"", 1);
                    AirNotifyDB.Instance.UpdateBlacklist(delItems, user?.AccountId ?? "", 2);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, ",保存黑名单列表时出现异常");
            }
        }

        /// <summary>
        /// Starts the download on a thread named "Thread_GetBlacklistFromServer" unless one under
        /// that name is still alive; the skipped call never invokes its callback.
        /// </summary>
        public void GetBlacklistFromServer(AirUser user, EventHandler callBack)
        {
            string th_key = "Thread_GetBlacklistFromServer";

            if (ThreadManager.Shares.IsAlive(th_key))
            {
                return;
            }

            ThreadManager.Shares.Add(th_key,
                                     new System.Threading.ThreadStart(delegate ()
                                     {
                                         this.GetAppBlacklistFromServer(user);
                                         if (callBack != null)
                                         {
                                             // The callback runs on the worker thread after the
                                             // fetch, whether or not it succeeded, because
                                             // GetAppBlacklistFromServer catches its own
                                             // exceptions.
                                             callBack(this, EventArgs.Empty);
                                         }
                                     }));

        }

        private void GetAppBlacklistFromServer(AirUser user)
        {
            try
            {
                // This empty dictionary is replaced by the next line's result.
                var dicBlackList = new Dictionary<string, AirNotify>();

                dicBlackList = this.GetAppBlacklist(user.AccountId, user.SessionToken);

                // A null result leaves both the local database and the config list unchanged. An
                // exception while fetching also comes back as null.
                if (dicBlackList != null)
                {
                    AirNotifyDB.Instance.UpdateBlacklist(dicBlackList.Values.ToList(), user.AccountId);

                    // Assigned only after the local database write, so the config list is replaced
                    // only when that write did not throw.
                    AirConfig.Shares.AppBlacklist = dicBlackList;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "获取程序黑白名单列表时出现异常");
            }
        }
        
        /// <summary>
        /// Returns the server's blacklist keyed by package name, or null when the reply is
        /// unusable. The account id is encrypted into AirSetting.UrlGetBlackList and the request
        /// carries the session token.
        /// </summary>
        private Dictionary<string, AirNotify> GetAppBlacklist(string acid, string sesstoken)
        {
            var dicBlackList = new Dictionary<string, AirNotify>();

            try
            {
                string url = string.Empty;
                string aesJson = string.Empty;

                var jo = new JsonObject
                {
                    { "account_id", acid }
                };

                aesJson = AirHelper.GetEncryptString(JsonParser.SaveString(jo),
                                                     AirCommon.Get_New_Key);

                url = string.Format(AirSetting.UrlGetBlackList, aesJson);

                var result = WebHelper.Share.GetString(url, sesstoken);
                var strRetResult = result.ToString();

                var jsonObj = JsonParser.ParseString(strRetResult);

                // A missing "list" means failure even when "result" is present.
                if ((jsonObj == null) || (!jsonObj.ContainsKey("list")))
                {
                    return null;
                }

                // An absent "result" is accepted; only a present value other than 1 rejects the
                // reply.
                if ((jsonObj.ContainsKey("result")) && (jsonObj.GetInt("result") != 1))
                {
                    return null;
                }

                var listObj = jsonObj.GetArray("list");

                // An empty list is treated like a failure. Its null result makes the caller skip
                // the update, so an account whose server list becomes empty keeps its previous
                // local entries.
                if (listObj.Count == 0)
                {
                    return null;
                }

                foreach (JsonObject item in listObj)
                {
                    // Entries missing either "pkg" or "name" are skipped rather than failing the
                    // whole list.
                    if ((!item.ContainsKey("pkg")) || (!item.ContainsKey("name")))
                    {
                        continue;
                    }

                    string package = item.GetString("pkg");
                    string name = item.GetString("name");

                    // With duplicate packages, the first entry's name is kept.
                    if (!dicBlackList.ContainsKey(package))
                    {
                        AirNotify notify = new AirNotify(package, name, null, true);
                        dicBlackList.Add(package, notify);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "获取黑名单列表时出现异常");
                // Any exception becomes null, which the caller treats the same as a rejected
                // reply.
                return null;
            }

            return dicBlackList;
        }

        /// <summary>
        /// Sends a reply through a notification on the phone. The reply text, title, chat id and
        /// sbnKey are URL-encoded; ApkID and MsgID are inserted as given.
        /// </summary>
        public bool ClickReply(AirDevice dev, AirNotify notify, string strReplyMsg)
        {
            string strCommand = string.Format("/notify_reply?id={0}&key={1}&reply_content={2}&title={3}&chat_id={4}&sbnKey={5}",
                                              notify.ApkID,
                                              notify.MsgID,
                                              WebHelper.Share.UrlEncode(strReplyMsg),
                                              WebHelper.Share.UrlEncode(notify.Title),
                                              WebHelper.Share.UrlEncode(notify.ChatId),
                                              WebHelper.Share.UrlEncode(notify.SbnKey));
            return ParseSimpleResult(dev, strCommand);
        }

        public void ClickReplyThread(AirDevice dev, AirNotify notify, string strReplyMsg)
        {
            // Fire-and-forget: the success flag from ClickReply is discarded.
            ThreadManager.Shares.Start("ClickNotifyReplyAction", new System.Threading.ThreadStart(delegate ()
            {
                this.ClickReply(dev, notify, strReplyMsg);
            }));
        }

        public bool ClickAction(AirDevice dev, AirNotify notify, string strAction)
        {
            // strAction is inserted unencoded, so callers must pass a value that is already
            // query-safe.
            string strCommand = string.Format(@"/notify_action?id={0}&key={1}&action={2}", 
                                              notify.ApkID,
                                              notify.MsgID, 
                                              strAction);
            return this.ParseSimpleResult(dev, strCommand);
        }

        public void ClickActionThread(AirDevice dev, AirNotify notify, string strAction)
        {
            ThreadManager.Shares.Start("ClickNotifyAction",
                                       new System.Threading.ThreadStart(delegate ()
                                       {
                                           this.ClickAction(dev, notify, strAction);
                                       }));
        }

        /// <summary>
        /// Both overloads send the same command; this one takes the ApkID from the notification.
        /// </summary>
        public bool AddBlackList(AirDevice dev, AirNotify notify)
        {
            string strCommand = string.Format(@"/add_blacklist?apkid={0}", notify.ApkID);
            return this.ParseSimpleResult(dev, strCommand);
        }

        public bool AddBlackList(AirDevice dev, string apkId)
        {
            string strCommand = string.Format(@"/add_blacklist?apkid={0}", apkId);
            return this.ParseSimpleResult(dev, strCommand);
        }
        
        /// <summary>
        /// Runs on a ThreadManager thread and reports success through BooleanEventArgs. The
        /// callback fires on that worker thread and needs marshalling before it touches UI.
        /// </summary>
        public void AddBlackListThread(AirDevice dev, string apkId, EventHandler<BooleanEventArgs> callBack)
        {
            ThreadManager.Shares.Start("AddNotifyBlackList",
                                       new System.Threading.ThreadStart(delegate ()
                                       {
                                           bool bSucceed = this.AddBlackList(dev, apkId);
                                           BooleanEventArgs eventArgs = new BooleanEventArgs(bSucceed);
                                           if (callBack != null)
                                           {
                                               callBack(this, eventArgs);
                                           }
                                       }));
        }

        /// <summary>
        /// Without a callback, the result of the add is lost.
        /// </summary>
        public void AddBlackListThread(AirDevice dev, AirNotify notify)
        {
            ThreadManager.Shares.Start("AddNotifyBlackList",
                                       new System.Threading.ThreadStart(delegate ()
                                       {
                                           this.AddBlackList(dev, notify);
                                       }));
        }

        /// <summary>
        /// The ApkID is not URL-encoded, as in AddBlackList.
        /// </summary>
        public bool RemoveBlackList(AirDevice dev, string apkId)
        {
            string strCommand = string.Format("/remove_from_blacklist?apkid={0}", apkId); 
            return this.ParseSimpleResult(dev, strCommand);
        }

        public bool RemoveBlackList(AirDevice dev, AirNotify notify)
        {
            string strCommand = string.Format("/remove_from_blacklist?apkid={0}", notify.ApkID); 
            return this.ParseSimpleResult(dev, strCommand);
        }

        public void RemoveBlackListThread(AirDevice dev, AirNotify notify)
        {
            ThreadManager.Shares.Start("RemoveNotifyBlackList",
                                       new System.Threading.ThreadStart(delegate ()
                                       {
                                           this.RemoveBlackList(dev, notify);
                                       }));
        }

        /// <summary>
        /// Same pattern as the callback form of AddBlackListThread; the callback runs on the worker
        /// thread.
        /// </summary>
        public void RemoveBlackListThread(AirDevice dev, string apkId, EventHandler<BooleanEventArgs> callBack)
        {
            ThreadManager.Shares.Start("RemoveNotifyBlackList",
                                       new System.Threading.ThreadStart(delegate ()
                                       {
                                           bool bSucceed = this.RemoveBlackList(dev, apkId);  
                                           var eventArgs = new BooleanEventArgs(bSucceed);
                                           if (callBack != null)
                                           {
                                               callBack(this, eventArgs);
                                           }
                                       }));
        }

        /// <summary>
        /// Gets an app icon into imgFile in one of two ways. A notification with a chat id and icon
        /// MD5 is answered by the phone as base64; otherwise the icon URL is looked up on the
        /// server by ApkID and downloaded. The callback always fires from finally, including after
        /// early returns and exceptions.
        /// </summary>
        public void DownloadAppIcon(AirNotify notify, string imgFile, EventHandler callBack)
        {
            var strCommand = string.Empty;
            var strResult = string.Empty;
            var apkId = string.Empty;
            try
            {
                // The && stops at an empty ChatId, so AppInfo is read only when a chat id exists.
                if ((!notify.ChatId.IsEmpty()) && (!notify.AppInfo.IconMd5.IsEmpty()))
                {
                    strCommand = string.Format("/notify_icon?chat_id={0}", WebHelper.Share.UrlEncode(notify.ChatId));
                    ExecuteResult res = GetDataFromPhone(notify.Device, strCommand);
                    if (res.Code == 1)
                    {
                        // This reply is parsed directly, without the GetJsonContent step used for
                        // call commands.
                        strResult = res.ToString();
                        if (!strResult.IsEmpty())
                        {
                            var jsonObj = JsonParser.ParseString(strResult);
                            if ((jsonObj != null) && (jsonObj.GetInt("result") == 1))
                            {
                                var tmpContactId = jsonObj.GetString("image_base64");
                                // The image is decoded only when "image_base64" holds more than 10
                                // characters. The existing file is overwritten.
                                if (!tmpContactId.IsEmpty() && (tmpContactId.Length > 10))
                                {
                                    var data = NSData.FromArray(Convert.FromBase64String(tmpContactId));
                                    data.Save(imgFile, true);
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Information("Err:{Status}", res.Message);
                    }
                }
                else if (!notify.ApkID.IsEmpty())
                {
                    apkId = notify.ApkID;
                    // The country code defaults to an empty string here, but to "86" in the ApkID
                    // overload.
                    strCommand = string.Format(AirSetting.UrlAppIcon, apkId, user?.Country ?? "");
                    strResult = WebHelper.Share.GetString(strCommand, token).ToString();

                    var jsonObj = JsonParser.ParseString(strResult);
                    if ((jsonObj == null) || (!jsonObj.ContainsKey("list")))
                    {
                        return;
                    }

                    // "list" is re-parsed from its string form as a single object, not read as an
                    // array.
                    var subjsonObj = JsonParser.ParseString(jsonObj["list"].ToString());

                    if (subjsonObj == null)
                    {
                        return;
                    }

                    var strUrl = string.Empty;

                    if (subjsonObj.ContainsKey("icon_link"))
                    {
                        strUrl = subjsonObj["icon_link"].ToString();
                    }

                    if (!string.IsNullOrEmpty(strUrl))
                    {
                        // A timestamp parameter is appended so the URL differs on every call.
                        // Example: ".../i.png" becomes ".../i.png?t=" plus the current ticks,
                        // while ".../i?s=1" gets "&t=" instead.
                        if (strUrl.IndexOf("?") >= 0)
                        {
                            strUrl = strUrl + "&t=" + System.DateTime.Now.Ticks;
                        }
                        else
                        {
                            strUrl = strUrl + "?t=" + System.DateTime.Now.Ticks;
                        }
                        WebHelper.Share.DownloadFileForSync(strUrl, imgFile);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "下载app图标时出现异常:");
            }
            finally
            {
                if (callBack != null)
                {
                    callBack(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Does the server half of the notification overload: it looks up icon_link for the ApkID
        /// and downloads it into imgFile. The callback fires from finally even when apkId is empty.
        /// </summary>
        public void DownloadAppIcon(string apkId, string imgFile, EventHandler callBack)
        {
            var strCommand = string.Empty;
            var strResult = string.Empty;
            try
            {
                if (apkId.IsEmpty())
                {
                    return;
                }

                var tmpApkId = apkId.ToString();

                // A missing user sends country "86", unlike the notification overload's empty
                // default.
                strCommand = string.Format(AirSetting.UrlAppIcon, tmpApkId, user?.Country ?? "86");
                strResult = WebHelper.Share.GetString(strCommand, token).ToString();
                var jsonObj = JsonParser.ParseString(strResult);
                if ((jsonObj == null) || (!jsonObj.ContainsKey("list")))
                {
                    return;
                }

                // "list" is re-parsed as a single object holding "icon_link".
                var subjsonObj = JsonParser.ParseString(jsonObj["list"].ToString());

                if (subjsonObj == null)
                {
                    return;
                }

                var strUrl = string.Empty;

                if (subjsonObj.ContainsKey("icon_link"))
                {
                    strUrl = subjsonObj["icon_link"].ToString();
                }

                if (!string.IsNullOrEmpty(strUrl))
                {
                    // Appends "t=" plus the current ticks with "&" or "?" depending on whether a
                    // query already exists.
                    if (strUrl.IndexOf("?") >= 0)
                    {
                        strUrl = strUrl + "&t=" + System.DateTime.Now.Ticks;
                    }
                    else
                    {
                        strUrl = strUrl + "?t=" + System.DateTime.Now.Ticks;
                    }
                    WebHelper.Share.DownloadFileForSync(strUrl, imgFile);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "下载app图标时出现异常:");
            }
            finally
            {
                if (callBack != null)
                {
                    callBack(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// No parameters are sent, so the phone clears everything in one request.
        /// </summary>
        public bool ClearAllNotification(AirDevice dev)
        {
            string strCommand = string.Format("/clear_all_notification");
            return this.ParseSimpleResult(dev, strCommand);
        }

        public bool ClearSingleNotification(AirDevice dev, AirNotify notify)
        {
            // Only sbnKey is URL-encoded here; ApkID, MsgID and ChatId go in as given, while
            // ClickReply encodes the chat id.
            string strCommand = string.Format("/notify_clear?id={0}&key={1}&chat_id={2}&sbnKey={3}", 
                                              notify.ApkID, 
                                              notify.MsgID, 
                                              notify.ChatId, 
                                              WebHelper.Share.UrlEncode(notify.SbnKey));
            return this.ParseSimpleResult(dev, strCommand);
        }

        public void ClearSingleNotificationThread(AirDevice dev, AirNotify notify)
        {
            // Fire-and-forget on a thread named "ClearSingleNotify"; the result is discarded.
            ThreadManager.Shares.Start("ClearSingleNotify",
                                       new System.Threading.ThreadStart(delegate ()
                                       {
                                           this.ClearSingleNotification(dev, notify);
                                       }));
        }

        public bool OpenNotification(AirDevice dev, AirNotify notify)
        {
            // Both values are inserted unencoded.
            string strCommand = string.Format(@"/notify_open?id={0}&key={1}", notify.ApkID, notify.MsgID);
            return this.ParseSimpleResult(dev, strCommand);
        }
        #endregion
    }
}
