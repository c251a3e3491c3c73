/*
 * Discovers nearby devices in two ways and wraps the friend, referral-mail, email, call-log and
 * contact-photo requests of the AirSocket class. The NSNetService handlers turn a resolved Bonjour
 * service's TXT record into an AirDevice and report it through OnCallBack, and they report a
 * removal when a known device's service disappears. GetNearbyDevicesFromService sends this Mac's
 * own description to the find-device URL and passes the decrypted reply to
 * resolveDeviceFromService, which builds devices field by field in a similar way. The server calls
 * share one pattern: build a JObject, encrypt it with AirCommon.Get_New_Key, put it in the URL
 * query or form body, send it through WebHelper.Share, decrypt the reply with the same key and
 * read its result. GetFriends merges the returned list into Friends and, once the user state
 * reaches All, queues the cloud-download and offline-message tasks; GetCalllog and
 * GetPersonPhotoData fetch data from a linked phone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.Specialized;
using SeldeVia;
using Foundation;
using AppKit;
using Serilog;

namespace GarroVik
{
    public partial class AirSocket :NSObject
    {
        /// <summary>
        /// Handler for a resolved service; sender must be the NSNetService, otherwise the cast
        /// yields null and the exception is logged below. Every TXT key is optional and falls back
        /// to an empty string, or to Unknow for the type. Only a device that has an id, is not this
        /// machine and is not already in NearbyDevices gets reported, so repeated resolves of one
        /// service are ignored.
        /// </summary>
        private void addressResolved(object sender, EventArgs e)
        {
            try
            {
                // The TXT record bytes become a key/value dictionary; each value below is read
                // through ToString before use.
                NSDictionary dicAddr = NSNetService.DictionaryFromTxtRecord((sender as NSNetService).GetTxtRecordData());
                string strDeviceId = string.Empty;
                string strAccountId = string.Empty;
                string strName = string.Empty;
                string strModel = string.Empty;
                string strVersion = string.Empty;
                string strIP = string.Empty;
                string strPort = string.Empty;
                string strMail = string.Empty;
                string strNickName = string.Empty;
                AirDeviceType deviceType = AirDeviceType.Unknow;

                if (dicAddr.ContainsKey(new NSString("device_type")))
                {
                    // The numeric text is cast straight to AirDeviceType; a C# enum cast does not
                    // check the value, so a number with no matching member still passes through.
                    deviceType = (AirDeviceType)dicAddr.ValueForKey(new NSString("device_type")).ToString().ToInt32();
                }
                if (dicAddr.ContainsKey(new NSString("unique_device_id")))
                {
                    strDeviceId = dicAddr.ValueForKey(new NSString("unique_device_id")).ToString();
                }
                if (dicAddr.ContainsKey(new NSString("account_id")))
                {
                    strAccountId = dicAddr.ValueForKey(new NSString("account_id")).ToString();
                }
                if (dicAddr.ContainsKey(new NSString("name")))
                {
                    // Only name and nick_name go through the single-argument GetDecryptString;
                    // every other TXT field is used exactly as advertised.
                    strName = AirHelper.GetDecryptString(dicAddr.ValueForKey(new NSString("name")).ToString());
                }
                if (dicAddr.ContainsKey(new NSString("model")))
                {
                    strModel = dicAddr.ValueForKey(new NSString("model")).ToString();
                }
                if (dicAddr.ContainsKey(new NSString("app_version")))
                {
                    strVersion = dicAddr.ValueForKey(new NSString("app_version")).ToString();
                }
                if (dicAddr.ContainsKey(new NSString("local_ip")))
                {
                    strIP = dicAddr.ValueForKey(new NSString("local_ip")).ToString();
                }
                if (dicAddr.ContainsKey(new NSString("local_port")))
                {
                    strPort = dicAddr.ValueForKey(new NSString("local_port")).ToString();
                }
                if (dicAddr.ContainsKey(new NSString("mail")))
                {
                    strMail = dicAddr.ValueForKey(new NSString("mail")).ToString();
                }
                if (dicAddr.ContainsKey(new NSString("nick_name")))
                {
                    strNickName = AirHelper.GetDecryptString(dicAddr.ValueForKey(new NSString("nick_name")).ToString());
                }

                // A peer that advertises a mail but no nickname gets a nickname derived from that
                // mail, which is the same fallback the server path uses.
                if (strNickName.IsEmpty() && (!strMail.IsEmpty()))
                {
                    strNickName = AirHelper.GetNickName(strMail);
                }

                // The second condition skips this machine's own advertisement, which the browser
                // also sees; the third keeps a device that is already listed from being reported
                // twice.
                if (!strDeviceId.IsEmpty() && (!strDeviceId.Compare(DeviceID)) && (!NearbyDevices.Exists(aa => aa.DeviceID.Compare(strDeviceId))))
                {
                    AirDevice dev = new AirDevice
                    {
                        TransferFrom = AirTransferFrom.Nearby,
                        DeviceID = strDeviceId,
                        DeviceType = deviceType,
                        Name = strName,
                        Model = strModel
                    };
                    // PC devices always get the fixed AppVersion "9999" in place of whatever
                    // version they advertised.
                    dev.AppVersion = dev.IsPC ? "9999" : strVersion;
                    dev.AccountId = strAccountId;
                    dev.Mail = strMail;
                    dev.NickName = strNickName;
                    // The port defaults by type (30001 for PC, 8765 otherwise) and is replaced
                    // only by a positive local_port. For example, "9000" gives 9000, while a
                    // missing value, "abc" or "-1" leaves p at 0 or below, so the default stays.
                    dev.NetOption = new AirNetOption
                    {
                        IPAddress = strIP,
                        FilePort = dev.IsPC ? 30001 : 8765,
                    };
                    int p;
                    int.TryParse(strPort, out p);

                    if (p > 0)
                    {
                        dev.NetOption.FilePort = p;
                    }
                    // Nothing here adds dev to NearbyDevices; the device is only handed to
                    // OnCallBack with NearbyDeviceFound.
                    dev.Status = AirDeviceStatus.Lan;

                    OnCallBack(AirMsgType.NearbyDeviceFound, dev);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "addressResolved");
            }
        }

        /// <summary>
        /// The service name is matched against stored DeviceIDs, so this works only when peers
        /// publish their device id as the service name. Unknown or empty names are ignored, and the
        /// stored AirDevice object, not a new one, is passed with NearbyDeviceRemove.
        /// </summary>
        private void removeService(object sender, NSNetServiceEventArgs e)
        {
            try
            {
                string strSrvName = e.Service.Name;
                if (!(strSrvName.IsEmpty()))
                {
                    AirDevice dev = NearbyDevices.Find(aa => aa.DeviceID.Compare(strSrvName));
                    if (dev != null)
                    {
                        OnCallBack(AirMsgType.NearbyDeviceRemove, dev);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "removeService");
            }
        }

        /// <summary>
        /// Reports the current _nearbyCount as text through TDConnector; it runs from the one-time
        /// timer set in resolveDeviceFromService, so it sends the count as it stands when that
        /// timer fires.
        /// </summary>
        private void collectNearbyDeviceCount()
        {
            TDConnector.Shares.Collect(null, AirModelKey.NoActionEvent, AirModelKey.NearbyDeviceCount, _nearbyCount.ToString(), FunctionSucceed.None);
        }

        #region 获取Friends及Nearby设备

        /// <summary>
        /// 获取网络中的设备
        /// </summary>
        public void GetNearbyDevicesFromService()
        {
            // Runs a synchronous web request, so it belongs on a worker thread. A
            // ThreadAbortException is swallowed without logging when that thread is aborted; every
            // other failure is logged as a warning, and then no devices are reported.
            try
            {
                // With no logged-in user the account id, nickname and mail stay empty, and the
                // request still goes out to find devices for this machine alone.
                string strAid = string.Empty, strNickName = string.Empty, strMail = string.Empty;
                string deviceID = DeviceID;
                if (mUser != null)
                {
                    strAid = mUser?.AccountId ?? "";
                    strNickName = mUser?.NickName ?? "";
                    strMail = mUser?.Account ?? "";
                }

                Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
                // Fixed values describe this Mac: HTTP port 80, the file server's TCP port, empty
                // Wi-Fi fields and app_version "0"; device_id and unique_device_id both carry
                // DeviceID.
                jObj.Add("local_ip", SeldeVia.Common.GetIPAddress());
                jObj.Add("local_http_port", 80);
                jObj.Add("local_tcp_port", AirFileServer.FILE_SERVER_PORT.ToInt32());
                jObj.Add("wifi_ssid", string.Empty);
                jObj.Add("wifi_bssid", string.Empty);
                jObj.Add(_cntPCType, SeldeVia.Common.GetMacAddress());
                jObj.Add("device_type", (Int32)AirDeviceType.Mac);
                jObj.Add("device_name", SeldeVia.Common.GetComputerName());
                jObj.Add("device_id", DeviceID);
                jObj.Add("account_id", strAid.ToInt32());
                jObj.Add("nickname", strNickName);
                jObj.Add("mail", strMail);
                jObj.Add("app_version", "0");
                jObj.Add("unique_device_id", deviceID);

                // The JSON text is encrypted with Get_New_Key and placed into the UrlGetFindDevice
                // format string, so the server decrypts it with the same shared key; the reply is
                // decrypted below with that key as well.
                string strData = AirHelper.GetEncryptString(jObj.ToString(), AirCommon.Get_New_Key);
                ExecuteResult connResult = WebHelper.Share.GetString(string.Format(AirSetting.UrlGetFindDevice, strData));

                if (connResult.NoError)
                {
                    string strJson = AirHelper.GetDecryptString(connResult.ToString(), AirCommon.Get_New_Key);
                    resolveDeviceFromService(strJson);
                }
                else
                {
                    // A transport failure is only logged; the known device list is left unchanged.
                    Log.Information("AirSocket->GetNearbyDevicesFromService->Code={0},Message={1}", connResult.ReturnCode, connResult.Message);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex2)
            {
                Log.Warning(ex2, "GetNearbyDevicesFromService");
            }
        }

        /// <summary>
        /// 解析网络中的设备
        /// </summary>
        /// <param name="strJson">FindDevice返回的Json字符串</param>
        private void resolveDeviceFromService(string strJson)
        {
            try
            {
                if (!string.IsNullOrEmpty(strJson))
                {
                    JsonObject joJson = (JsonObject)JsonParser.ParseString(strJson);
                    if (joJson != null && joJson.TryGetValue("data", out IJsonType jtData) && JsonTypeCode.Array == jtData.JsonTypeCode)
                    {
                        foreach (IJsonType jt in (JsonArray)jtData)
                        {
                            try
                            {
                                if (jt.JsonTypeCode == JsonTypeCode.Object)
                                {
                                    JsonObject jo = (JsonObject)jt;
                                    string strDeviceId = string.Empty;
                                    // unique_device_id is preferred and device_id is the fallback,
                                    // so {"unique_device_id":"","device_id":"abc"} yields "abc".
                                    AirDeviceType deviceType = (AirDeviceType)jo.GetInt("device_type");
                                    strDeviceId = jo.GetString("unique_device_id", false);
                                    if (strDeviceId.IsEmpty())
                                    {
                                        strDeviceId = jo.GetString("device_id", false);
                                    }
                                    string strMail = jo.GetString("mail", false);
                                    string strNickName = jo.GetString("nickname", false);
                                    if (strNickName.IsEmpty() && (!strMail.IsEmpty()))
                                    {
                                        strNickName = AirHelper.GetNickName(strMail);
                                    }

                                    // Devices already listed, matched by DeviceID, are skipped, so
                                    // calling this again with the same reply adds nothing new.
                                    if (!NearbyDevices.Exists(aa => aa.DeviceID.Compare(strDeviceId)))
                                    {
                                        AirDevice dev = new AirDevice();
                                        dev.TransferFrom = AirTransferFrom.Nearby;
                                        dev.DeviceID = strDeviceId;
                                        dev.DeviceType = deviceType;
                                        dev.Name = jo.GetString("device_name", false);
                                        dev.Model = jo.GetString("device_model", false);
                                        // PC devices get the fixed version "999" here; others use
                                        // the server's app_version.
                                        dev.AppVersion = dev.IsPC ? "999" : jo.GetString("app_version", false);
                                        dev.AccountId = jo.GetString("account_id", false);
                                        dev.Mail = strMail;
                                        dev.NickName = strNickName;

                                        // Unlike the LAN path there is no default port; FilePort
                                        // is whatever GetInt returns for local_tcp_port.
                                        dev.NetOption = new AirNetOption
                                        {
                                            IPAddress = jo.GetString("local_ip", false),
                                            FilePort = jo.GetInt("local_tcp_port"),
                                        };

                                        dev.Status = AirDeviceStatus.Lan;


                                        // Only devices that pass CheckNearbyConnectStatus are
                                        // reported and counted; the string argument names the
                                        // caller.
                                        if (dev.CheckNearbyConnectStatus("resolveDeviceFromService"))
                                        {
                                            Log.Information("resolveDeviceFromService.AirSocket->find device from server name: {0}, mail: {1}, ip: {2}, port: {3}, device: {4}",
                                                dev.Name, dev.Mail, dev.NetOption.IPAddress, dev.NetOption.FilePort, strDeviceId);

                                            OnCallBack(AirMsgType.NearbyDeviceFound, dev);

                                            // _nearbyCount is never reset here, so it grows across
                                            // calls by the number of devices accepted from server
                                            // replies.
                                            _nearbyCount++;

                                            // _firstLoadNearby makes the statistics timer
                                            // one-time: the first accepted device sets it and
                                            // schedules one 120-second, non-repeating timer. The
                                            // timer is created on the main thread because a
                                            // scheduled NSTimer attaches to the current run loop,
                                            // and a worker thread's run loop may never run.
                                            if (!_firstLoadNearby)
                                            {
                                                _firstLoadNearby = true;
                                                _objInvoker.BeginInvokeOnMainThread(() =>
                                                {
                                                    NSTimer.CreateScheduledTimer(120, (tiemr) =>
                                                    {
                                                        collectNearbyDeviceCount();
                                                    });
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                Log.Warning(ex2, "resolveDeviceFromService.foreach");
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex2)
            {
                Log.Warning(ex2, "resolveDeviceFromService");
            }
        }

        #endregion

        #region 联系人操作
        /// <summary>
        /// 修改好友备注
        /// </summary>
        /// <param name="fId"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public bool ModifyFriendRemark(string fId, string remark)
        {
            bool bResult = false;
            var msg = "";
            Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();

            jObj.Add("aid", User.AccountId);
            jObj.Add("fid", fId);
            jObj.Add("remark", remark);
            string str = jObj.ToString(Newtonsoft.Json.Formatting.None, System.Array.Empty<global::Newtonsoft.Json.JsonConverter>());
            str = AirHelper.GetEncryptString(str, AirCommon.Get_New_Key);
            msg = string.Format(AirSetting.UrlFriendRemark, str);

            ExecuteResult rtstr = WebHelper.Share.GetString(msg);

            if (rtstr.NoError)
            {
                bResult = JsonParser.ParseString(AirHelper.GetDecryptString(rtstr.ToString(), AirCommon.Get_New_Key)).GetInt("code") == 1;
            }
            else
            {
                Log.Information("AirSocket->FriendRemark -> Code ={0}, Message ={1}", rtstr.ReturnCode, rtstr.Message);
            }

            return bResult;
        }

        /// <summary>
        /// 添加好友
        /// </summary>
        /// <param name="fId"></param>
        public AirFriend AddFriend(string fId, string fMail)
        {
            AirFriend frd = new AirFriend();
            try
            {
                Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
                jObj.Add("aid", mUser?.AccountId ?? "");
                jObj.Add("fid", fId);
                jObj.Add("fmail", fMail);
                jObj.Add("device_id", DeviceID);
                jObj.Add("device_type", (Int32)AirDeviceType.Mac);

                string strApnMsg = string.Empty;
                Newtonsoft.Json.Linq.JObject jObjApnMsg = new Newtonsoft.Json.Linq.JObject();
                // loc-key and loc-args are the APNs alert localization fields, so the recipient's
                // device shows a localized friend-request text with the sender's nickname
                // inserted.
                jObjApnMsg.Add("loc-key", "APNs_Friend_Request");
                Newtonsoft.Json.Linq.JArray jArrConts = new Newtonsoft.Json.Linq.JArray();
                jArrConts.Add(User.NickName);
                jObjApnMsg.Add("loc-args", jArrConts);
                strApnMsg = jObjApnMsg.ToString();

                jObj.Add("isapn", 1);
                jObj.Add("apnmsg", strApnMsg);

                string strResult = AirSetting.UrlFriend + string.Format("addreq?q={0}", AirHelper.GetEncryptString(jObj.ToString(), AirCommon.Get_New_Key));
                ExecuteResult connResult = WebHelper.Share.GetString(strResult);

                if (connResult.NoError)
                {
                    JsonObject jData = (JsonObject)JsonParser.ParseString(AirHelper.GetDecryptString(connResult.ToString(), AirCommon.Get_New_Key));
                    // Both keys must be present even for failure codes; a reply with a code but no
                    // data leaves frd default-constructed with no ErrorCode set.
                    if (jData != null && jData.ContainsKey("code") && jData.ContainsKey("data"))
                    {
                        if (jData.GetInt("code") == 1)
                        {
                            JsonObject jResult = jData["data"] as JsonObject;
                            frd.Convert(jResult);
                        }
                        else
                        {
                            frd.Mail = fMail;
                            frd.ErrorCode = (AirFriendErrCode)jData.GetInt("code");
                            //允许发送ReferrerMail
                            if (frd.ErrorCode == AirFriendErrCode.NotGarroVikUser)
                            {
                                // IsValid is raised only for NotGarroVikUser, so a caller checking
                                // IsValid cannot tell this case from success unless it also reads
                                // ErrorCode.
                                frd.IsValid = true;
                            }
                        }
                    }
                }
                else
                {
                    Log.Information("AddFriend->Code={0},Message={1}", connResult.ReturnCode, connResult.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AddFriend");
            }
            return frd;
        }

        /// <summary>
        /// 回复添加好友请求 1-同意  2-忽略
        /// </summary>
        /// <param name="fId"></param>
        public bool ResponseOfAddFriend(string fId, int operation)
        {
            bool bResult = false;
            try
            {
                Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
                jObj.Add("aid", mUser?.AccountId ?? "");
                jObj.Add("fid", fId);
                jObj.Add("agree", operation);
                jObj.Add("device_id", DeviceID);
                jObj.Add("device_type", 3);

                if (operation == 1)
                {
                    string strApnMsg = string.Empty;
                    Newtonsoft.Json.Linq.JObject jObjApnMsg = new Newtonsoft.Json.Linq.JObject();
                    jObjApnMsg.Add("loc-key", "APNs_Friend_Accept");
                    Newtonsoft.Json.Linq.JArray jArrConts = new Newtonsoft.Json.Linq.JArray();
                    jArrConts.Add(User.NickName);
                    jObjApnMsg.Add("loc-args", jArrConts);
                    strApnMsg = jObjApnMsg.ToString();

                    jObj.Add("isapn", 1);
                    jObj.Add("apnmsg", strApnMsg);
                }

                string strResult = AirSetting.UrlFriend + string.Format("addresp?q={0}", AirHelper.GetEncryptString(jObj.ToString(), AirCommon.Get_New_Key));
                ExecuteResult connResult = WebHelper.Share.GetString(strResult);

                if (connResult.NoError)
                {
                    bResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(connResult.ToString(), AirCommon.Get_New_Key));
                }
                else
                {
                    Log.Information("AirSocket->ResponseOfAddFriend -> GetString -> Code={0},Message={1}", connResult.ReturnCode, connResult.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ResponseOfAddFriend");
            }
            return bResult;
        }

        /// <summary>
        /// Runs ResponseOfAddFriend on a ThreadManager thread and invokes callback on that same
        /// thread with fid as the sender and the boolean result; nothing here moves the call to the
        /// main thread.
        /// </summary>
        public void ResponseOfAddFriendThread(string fid, int operation, EventHandler<BooleanEventArgs> callback)
        {
            ThreadStart ts = new ThreadStart(() =>
            {
                bool b = ResponseOfAddFriend(fid, operation);
                callback?.Invoke(fid, new BooleanEventArgs(b));
            });

            ThreadManager.Shares.Start("AirSocket.ResponseOfAddFriend", ts);
        }

        /// <summary>
        /// 获取好友列表
        /// </summary>
        /// <returns></returns>
        public void GetFriends()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
                jObj.Add("aid", mUser?.AccountId ?? "");
                jObj.Add("country", mUser?.Country ?? "");

                string strQ = AirHelper.GetEncryptString(jObj.ToString(), AirCommon.Get_New_Key);

                string strResult = AirSetting.UrlFriend + string.Format("newlist?q={0}", strQ);
                ExecuteResult rtstr = WebHelper.Share.GetString(strResult);

                if (rtstr.NoError)
                {
                    JsonObject jData = (JsonObject)JsonParser.ParseString(AirHelper.GetDecryptString(rtstr.ToString(), AirCommon.Get_New_Key));
                    if (jData != null && jData.ContainsKey("code") && jData.ContainsKey("data"))
                    {
                        if (jData.GetInt("code") == 1)
                        {
                            JsonObject joData = jData["data"] as JsonObject;
                            if (joData != null && joData.ContainsKey("friends"))
                            {
                                JsonArray jaFriends = joData["friends"] as JsonArray;

                                if (jaFriends != null && jaFriends.Count > 0)
                                {
                                    foreach (IJsonType jt in jaFriends)
                                    {
                                        if (jt.JsonTypeCode == JsonTypeCode.Object)
                                        {
                                            JsonObject jo = (JsonObject)jt;

                                            AirFriend aFrd = new AirFriend(jo);
                                            if (aFrd != null && aFrd.IsValid)
                                            {
                                                AirFriend ruFrd = Friends.Find(aa => aa.Equals(aFrd));
                                                if (ruFrd != null)
                                                {
                                                    ruFrd.Update(aFrd);
                                                }
                                                else
                                                {
                                                    Friends.Add(aFrd);
                                                }
                                            }
                                        }
                                    }
                                    OnCallBack(AirMsgType.FriendRefresh);
                                }
                            }
                        }

                        //加载联系人结束
                        mUser.UserState = mUser.UserState | AirUserStateEnum.AfterGetFriend;
                        // The flag is set with OR, so calling this again keeps it set. The
                        // follow-up loads start only once every state flag is set. Cloud downloads
                        // are queued before offline messages.
                        if (mUser.UserState == AirUserStateEnum.All)
                        {
                            //先获取离线下载数据
                            GetCloudDownload();
                            //再获取cloud cache
                            GetOffLineMsg();
                        }
                    }
                }
                else
                {
                    Log.Information("AirSocket->GetFriends -> Code={0},Message={1}", rtstr.ReturnCode, rtstr.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetFriends");
            }
        }

        /// <summary>
        /// Only queues a task on AirDataCollector.Instance with the cloud-download URL and returns
        /// without waiting for any result.
        /// </summary>
        public void GetCloudDownload()
        {
            AirDataCollector.Instance.AddTask(GetCloudDownload, AirSetting.UrlCloudDownload);
        }

        /// <summary>
        /// Queues the offline-message task, passing AirConfig.Share.LatestPushMid as text, so the
        /// query starts from the value stored at queue time.
        /// </summary>
        public void GetOffLineMsg()
        {
            AirDataCollector.Instance.AddTask(GetOffLineMsg, AirConfig.Share.LatestPushMid.ToString());
        }

        /// <summary>
        /// 获取好友列表--放入线程池
        /// </summary>
        public void GetFriendsThread()
        {
            // Schedules GetFriends through ThreadManager under the key "as.getfrd" instead of
            // running the network call on the caller's thread.
            ThreadManager.Shares.Add("as.getfrd", GetFriends, true);
        }


        /// <summary>
        /// 删除好友
        /// </summary>
        /// <param name="fId"></param>
        public bool RemoveFriend(string fId)
        {
            bool bResult = false;
            try
            {
                Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
                jObj.Add("aid", mUser?.AccountId ?? "");
                jObj.Add("fid", fId);
                jObj.Add("device_id", DeviceID);
                jObj.Add("device_type", (Int32)AirDeviceType.Mac);

                string strResult = AirSetting.UrlFriend + string.Format("delete?q={0}", AirHelper.GetEncryptString(jObj.ToString(), AirCommon.Get_New_Key));
                ExecuteResult connResult = WebHelper.Share.GetString(strResult);

                if (connResult.NoError)
                {
                    bResult = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(connResult.ToString(), AirCommon.Get_New_Key));
                }
                else
                {
                    Log.Information("AirSocket->RemoveFriend -> Code={0},Message={1}", connResult.ReturnCode, connResult.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "RemoveFriend");
            }
            return bResult;
        }
        #endregion

        #region 发送文件

        /// <summary>
        /// err receives the server code, or 0 when the request fails, the reply has no code or an
        /// exception occurs; the method returns true only for code 1. For example, a reply
        /// {"code":5} gives err 5 and false.
        /// </summary>
        public bool SendReferrerMail(string fMail, out int err)
        {
            int iResult = 0;
            try
            {
                Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
                jObj.Add("aid", mUser?.AccountId ?? "");
                jObj.Add("fmail", fMail);

                string strResult = AirSetting.UrlFriend + string.Format("sendreferrermail?q={0}", AirHelper.GetEncryptString(jObj.ToString(), AirCommon.Get_New_Key));
                ExecuteResult connResult = WebHelper.Share.GetString(strResult);

                if (connResult.NoError)
                {
                    JsonObject joData = (JsonObject)JsonParser.ParseString(AirHelper.GetDecryptString(connResult.ToString(), AirCommon.Get_New_Key));
                    if (joData != null && joData.ContainsKey("code"))
                    {
                        iResult = joData.GetInt("code");
                    }
                }
                else
                {
                    Log.Information("AirSocket->SendReferrerMail -> Code={0},Message={1}", connResult.ReturnCode, connResult.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendReferrerMail");
            }
            err = iResult;
            return iResult == 1;
        }


        /// <summary>
        /// 通过Email发送文件
        /// </summary>
        /// <param name="email"></param>
        /// <param name="subject"></param>
        /// <param name="content"></param>
        /// <param name="lstTask"></param>
        /// <returns></returns>
        public int SendEmail(string email, string subject, string content, List<TaskInfo> lstTask)
        {
            int iResult = 0;

            try
            {
                string strCloudKeys = string.Empty;

                Newtonsoft.Json.Linq.JObject jObj = new Newtonsoft.Json.Linq.JObject();
                int i = 0;
                foreach (TaskInfo ti in lstTask)
                {
                    strCloudKeys += ti.CloudKey;
                    // The comma is added after every key except the last, so the joined list has
                    // no trailing separator.
                    if (i < lstTask.Count - 1) { strCloudKeys += ","; }
                    jObj.Add(i.ToString(), ti.FileName);
                    i++;
                }

                Newtonsoft.Json.Linq.JObject jObjData = new Newtonsoft.Json.Linq.JObject();
                jObjData.Add("email", email);
                jObjData.Add("subject", subject);
                jObjData.Add("content", content);
                jObjData.Add("file_name", strCloudKeys);
                jObjData.Add("local_file_name", jObj);
                jObjData.Add("account_id", mUser?.AccountId ?? "");
                jObjData.Add("lang", AirConfig.Share.CLanguageName);

                string strQ = AirHelper.GetEncryptString(jObjData.ToString(Newtonsoft.Json.Formatting.None, System.Array.Empty<global::Newtonsoft.Json.JsonConverter>()), AirCommon.Get_New_Key);

                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("q", strQ);

                byte[] data = WebEncode.CollectionToBytes(nvc);

                ExecuteResult connResult = WebHelper.Share.PostData(AirSetting.UrlSendByEmail, data, 20, 1, true, false);

                // The reply is decrypted and parsed whatever the transport result; a reply that
                // cannot be read leaves iResult at 0.
                JsonObject joData = (JsonObject)JsonParser.ParseString(AirHelper.GetDecryptString(connResult.ToString(), AirCommon.Get_New_Key));
                if (joData != null && joData.ContainsKey("code"))
                {
                    iResult = joData.GetInt("code");
                }

                // The mail statistic records success as code 1 and passes the transport code as
                // text only when it is not 1, otherwise an empty string.
                AirDataCollector.Instance.SendDeviceOpStat(AirDeviceOpStatEnum.Mail, iResult == 1, -71000, mUser, null, connResult.Code == 1 ? string.Empty : connResult.Code.ToString(), false, false, "");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendFileByEmail");
            }

            return iResult;
        }

        #endregion

        /// <summary>
        /// Fetches one page of call records of type calltype from the phone. The result codes are:
        /// the transport code passed through on failure, 3 when the device is offline, 4 for an
        /// empty or unparsable reply, 200 when conversion fails, and 9 when there are no records.
        /// An exception is logged and whatever was set so far is returned.
        /// </summary>
        public ExecuteResult GetCalllog(AirDevice dev, int inOffset, int inPcount,int calltype)
        {
            ExecuteResult result = ExecuteResult.Empty;
            try
            {
                CallLog deviceCallLog = null;
                ExecuteResult resultdata = GetDataFromPhone(dev, string.Format("/sdctl/calllog/?type={0}&offset={1}&pcount={2}", calltype, inOffset, inPcount));
                if (resultdata.Code == 1)
                {
                    string strJson = resultdata.ToString();
                    // The offline check reads dev.Status after the fetch succeeded, so a device
                    // marked offline meanwhile still yields code 3 and no data.
                    if (dev.Status == AirDeviceStatus.OffLine)
                    {
                        result.Code = 3;
                        result.Message = "offline";
                        Log.Information("AirSocket.GetCalllog -> LinkDeviceEx error!");
                    }
                    else if (string.IsNullOrEmpty(strJson))
                    {
                        result.Code = 4;
                        result.Message = "timeout";
                        Log.Information("AirSocket.GetCalllog -> strJson is null");
                    }
                    else
                    {
                        JsonObject joJson = (JsonObject)JsonParser.ParseString(strJson);
                        if (joJson == null)
                        {
                            result.Code = 4;
                            result.Message = "timeout";
                            Log.Information("AirSocket.GetCalllog -> joJson is null, str: {0}", strJson);
                        }
                        else
                        {
                            deviceCallLog = CallLog.Convert(dev, strJson);
                            if (deviceCallLog == null)
                            {
                                result.Code = 200;
                                result.Message = "convertfail";
                                Log.Information("AirSocket.GetCalllog -> CallLog.Convert error");
                            }
                            else
                            {
                                if (deviceCallLog.CallInfos == null)
                                {
                                    result.Code = 9;
                                    result.Message = "data is null";
                                    Log.Information("AirSocket.GetCalllog -> clResult.CallInfos is null");
                                }
                                else
                                {
                                    foreach (var callinfo in deviceCallLog.CallInfos)
                                    {
                                        // Contacts flagged HasPhoto get a PictureItem keyed by
                                        // their Identifier, which marks them for a later photo
                                        // fetch; no image data is loaded here.
                                        if (callinfo.HasPhoto)
                                        {
                                            PictureItem pItem = new PictureItem();
                                            pItem.Key = callinfo.PhoneContact.Identifier;
                                            callinfo.PhoneContact.PictureItem = pItem;
                                        }
                                    }


                                    // An empty page still sets Value and the Identifier, so
                                    // callers get code 9 together with a usable, empty CallLog.
                                    if (deviceCallLog.CallInfos.Count == 0)
                                    {
                                        result.Code = 9;
                                        result.Message = "data is null";
                                    }
                                    // The identifier joins the device id and call type, e.g.
                                    // device "abc" and type 2 give "abc_2", so each call type of
                                    // each device gets its own key.
                                    deviceCallLog.Identifier = dev.DeviceID + "_" + calltype;
                                    result.Value = deviceCallLog;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result.Code = resultdata.Code;
                    result.Message = resultdata.Message;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.GetCalllog");
            }
            return result;
        }


        #region person picture
        /// <summary>
        /// Returns the cached photo for key, or null when none is cached; the key format is the one
        /// built in the overload below.
        /// </summary>
        public NSData GetPersonPhotoData(string key)
        {
            NSData data = null;
            if (mDicPhotoData.ContainsKey(key))
            {
                data = mDicPhotoData[key];
            }

            return data;
        }

        /// <summary>  
        /// 移除缓存的联系人图片
        /// </summary>  
        /// <param name="key"></param>  
        public void RemovePersonPhotoData(string key)
        {
            // Removing a key that is not cached does nothing.
            if (mDicPhotoData.ContainsKey(key))
            {
                mDicPhotoData.Remove(key);
            }
        }
       

       
        /// <summary>
        /// The cache key is DeviceID followed directly by phoneNumber, e.g. "dev1" and "5551234"
        /// give "dev15551234". On a cache hit the file is written and callBack runs synchronously
        /// on the caller's thread; on a miss the phone is queried on a ThreadManager thread and
        /// callBack runs there.
        /// </summary>
        public void GetPersonPhotoData(AirDevice dev,string phoneNumber, string saveFile, Action<NSData,string> callBack)

        {
            string key = dev.DeviceID + phoneNumber;
            NSData imgData = GetPersonPhotoData(key);
            if (imgData != null)
            {
                if (!string.IsNullOrEmpty(saveFile))
                {
                    NSError e;
                    // The NSError from Save is not inspected, so callBack is invoked even when
                    // writing saveFile fails.
                    imgData.Save(saveFile, false, out e);
                }
                callBack?.Invoke(imgData, phoneNumber);

                return;
            }


            ThreadManager.Shares.Start("AirSocket.GetPersonPhotoData", () =>
            {
                imgData = GetPersonPhotoData(dev, phoneNumber);
                // When the phone returns no data, callBack is never invoked, so callers cannot
                // rely on it as a completion signal.
                if (imgData != null)
                {
                    if (!string.IsNullOrEmpty(saveFile))
                    {
                        NSError e;
                        imgData.Save(saveFile, false, out e);
                    }
                    callBack?.Invoke(imgData, phoneNumber);
                }
            });
        }
        #endregion
    }
}
