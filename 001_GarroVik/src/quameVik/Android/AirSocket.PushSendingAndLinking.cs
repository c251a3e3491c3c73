/*
 * Sends commands and text from this PC to paired devices through a push server, and links to those
 * devices over LAN or WAN. Most commands build a small JSON command and hand it to PostDeviceMsg
 * or SendToPub. SendToPub wraps the command in an envelope and, depending on AirConfig's
 * encryption mode, posts it through SendToPubBodyEncry or SendToPubAllEncry. Both paths post to a
 * URL from GetPubUrl, resend while IsPublicKeyOverdue reports an overdue key, retry failed posts,
 * and judge the last reply with IsPostSuccess. LinkDeviceEx drives linking under per-device locks
 * and try counters: it tries LinkLAN, then LinkWAN, sets the device Status from Token7bbLAN and
 * Token7bbWAN, and throttles link statistics through SendLinkDeviceStat. Many methods read mUser,
 * mDeviceID and mSessionToken, and need mUser to be set.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Data;
using System.Xml;
using System.IO;
using GarroVik;
using WebSocket4Net;
using quameVik.CoreFoundation;
using System.Threading;
using Json = System.String;
using System.Web;

namespace quameVik.Android
{
    public partial class AirSocket
    {
        /// <summary>
        /// Marks the task Completed before any push is attempted and calls mo if it is set. It then
        /// pushes the text as "txt_msg" through the four-argument SendToPub, which asks for an
        /// encrypted body, with an expire value of 86400. Only when SendToPub returns false is the
        /// status changed to Failed and mo called a second time. A listener can therefore see
        /// Completed followed by Failed for the same task.
        /// </summary>
        public void SendText(GarroVik.TaskInfo task)
        {
            task.Status = GarroVik.TaskStatusEnum.Completed;
            // The device ID and message body are registered with AirConfig before sending, whether
            // or not the push later succeeds.
            GarroVik.AirConfig.GetInstance().AddFileNotifyFilter(task.Device.DeviceID, task.Body);
            if (this.mo != null)
            {
                this.mo(task, EventArgs.Empty);
            }
            AirFileArgs args = new AirFileArgs(task.Device);
            args.MsgType = AirFileMsg.Text;
            args.FilePath = task.Body;
            args.IsSend = true;
            args.Status = GarroVik.TaskState.Waiting;

            Newtonsoft.Json.Linq.JObject dataObj = new Newtonsoft.Json.Linq.JObject();
            // The pid comes from the task's creation time as a Unix epoch value, not from the
            // current time.
            dataObj.Add("pid", Newtonsoft.Json.Linq.JToken.FromObject(DateTimeHelper.ToUnixEpoch(task.CreateTime)));
            dataObj.Add("uri", Newtonsoft.Json.Linq.JToken.FromObject("/tmsg/content/"));
            dataObj.Add("msg", task.Body);
            dataObj.Add("channel_id", Newtonsoft.Json.Linq.JToken.FromObject(this.mUser.ID));
            dataObj.Add("device_type", 3);
            bool blnResult = this.SendToPub(task.Device, dataObj, "txt_msg", 86400);            
            if (!blnResult)
            {
                task.Status = TaskStatusEnum.Failed;
                if (this.mo != null)
                {
                    this.mo(task, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Targets one message by putting its row ID in the uri; for example, MessageROWID 42 gives
        /// "/sdctl/sms/del/single/42", while pid repeats the SMS's own PID. The command goes
        /// through PostDeviceMsg with expire 0 and the encryption flag off. The boolean result is
        /// discarded, so the caller gets no sign of failure.
        /// </summary>
        public void DeleteSms(AirDevice dev, AirSMS sms)
        {
            Newtonsoft.Json.Linq.JObject cmdObj = new Newtonsoft.Json.Linq.JObject();
            cmdObj.Add("pid", Newtonsoft.Json.Linq.JToken.FromObject(sms.PID));
            cmdObj.Add("uri", Newtonsoft.Json.Linq.JToken.FromObject(string.Format("/sdctl/sms/del/single/{0}", sms.MessageROWID)));
            this.PostDeviceMsg(dev, cmdObj, "device_function", false);
        }

        /// <summary>
        /// Names the call only by its PID under a fixed end-call uri, and sends it on the same
        /// fire-and-forget path as DeleteSms.
        /// </summary>
        public void DeclineCall(AirDevice dev, AirCallState call)
        {
            string strUri = "/sdctl/calllog/endcall/";
            Newtonsoft.Json.Linq.JObject cmdObj = new Newtonsoft.Json.Linq.JObject();
            cmdObj.Add("pid", Newtonsoft.Json.Linq.JToken.FromObject(call.PID));
            cmdObj.Add("uri", Newtonsoft.Json.Linq.JToken.FromObject(strUri));
            this.PostDeviceMsg(dev, cmdObj, "device_function", false);
        }

        /// <summary>
        /// Unlike DeclineCall and MuteCall, this asks the phone directly through GetDataFromPhone
        /// instead of the push server. It returns true only when the content taken from the reply
        /// parses as a JSON object whose "result" prints as "0". An empty reply, any other result,
        /// or an exception (which is logged) leaves the result false.
        /// </summary>
        public bool AnswerCall(AirDevice dev, AirCallState call)
        {
            bool blnReturn = false;
            try
            {
                string strUri = "/sdctl/calllog/answercall/";
                string strRet = GetDataFromPhone(dev, strUri, true);
                JsonObject jRet = null; ;
                strRet = JsonGetValue.GetContent(strRet);
                if (!string.IsNullOrEmpty(strRet))
                {
                    jRet = (JsonObject)quameVik.CoreFoundation.JsonParser.ParseString(strRet);
                    if (jRet.ContainsKey("result") && jRet["result"].ToString() == "0")
                    {
                        blnReturn = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.AnswerCall");
            }
            return blnReturn;
        }

        /// <summary>
        /// Sends a mute command keyed by the call's PID, with the same envelope, expire and flag as
        /// DeclineCall; the result is discarded.
        /// </summary>
        public void MuteCall(AirDevice dev, AirCallState call)
        {
            string strUri = "/sdctl/calllog/mute/";
            Newtonsoft.Json.Linq.JObject cmdObj = new Newtonsoft.Json.Linq.JObject();
            cmdObj.Add("pid", Newtonsoft.Json.Linq.JToken.FromObject(call.PID));
            cmdObj.Add("uri", Newtonsoft.Json.Linq.JToken.FromObject(strUri));
            this.PostDeviceMsg(dev, cmdObj, "device_function", false);
        }

        /// <summary>
        /// Replies with this computer's name, IP address, file server port and user ID as a
        /// "comm_function_result". The "result" field holds the data object serialized to JSON
        /// text, so the receiver gets a string field and not a nested object. The pid comes from
        /// AirSMS.CreatePid and not from a timestamp. The push is sent with expire 0 and the
        /// encryption flag off, and its outcome is ignored.
        /// </summary>
        private void SendPCInfo(AirDevice dev)
        {
            string strUri = "/cfunc/server_info_response/";
            Newtonsoft.Json.Linq.JObject dataObj = new Newtonsoft.Json.Linq.JObject();
            dataObj.Add("sname", tbCommon.GetComputerName());
            dataObj.Add("ip", Common.GetIPAddress());
            dataObj.Add("fport", AirFileServer.FILE_SERVER_PORT);
            dataObj.Add("channel_id", this.mUser.ID);
            Newtonsoft.Json.Linq.JObject cmdObj = new Newtonsoft.Json.Linq.JObject();
            cmdObj.Add("pid", AirSMS.CreatePid());
            cmdObj.Add("uri", strUri);
            cmdObj.Add("result", dataObj.ToString());
            this.SendToPub(dev, cmdObj, "comm_function_result", 0, false);
        }

        
        /// <summary>
        /// Returns false without sending anything when mUser is null. Otherwise the pid is the
        /// current Unix epoch, and the request carries AirEncryption's PublicKey and the user ID.
        /// The caller's expire value is passed into the URL. An exception is logged by its stack
        /// trace only and gives false.
        /// </summary>
        public bool SendDevInfoRequest(AirDevice dev, int intExpire)
        {
            bool blnReturn = false;
            string strUri = "/cfunc/server_info_request/";
            try
            {
                if (this.mUser != null)
                {
                    Newtonsoft.Json.Linq.JObject cmdObj = new Newtonsoft.Json.Linq.JObject();
                    cmdObj.Add("pid", Newtonsoft.Json.Linq.JToken.FromObject(DateTimeHelper.ToUnixEpoch(DateTime.Now)));
                    cmdObj.Add("uri", Newtonsoft.Json.Linq.JToken.FromObject(strUri));
                    cmdObj.Add("channel_id", this.mUser.ID);
                    cmdObj.Add("pub_key", AirEncryption.GetInstance().PublicKey);
                    blnReturn = this.SendToPub(dev, cmdObj, "comm_function", intExpire, false);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.StackTrace, "SendDevInfoRequest");
            }
            return blnReturn;
        }
        /// <summary>
        /// Same request with an expire value of 0.
        /// </summary>
        public void SendDevInfoRequest(AirDevice dev)
        {
            SendDevInfoRequest(dev,0);
        }

        /// <summary>
        /// Fixes the expire value at 0 and forwards to SendToPub, so every command sent through
        /// here gets expire=0 in its URL.
        /// </summary>
        private bool PostDeviceMsg(AirDevice dev, Newtonsoft.Json.Linq.JObject dictCmd, string ptype, bool blnIsEncry)
        {
            bool blnReturn = false;
            int intExpire = 0;
            blnReturn = this.SendToPub(dev, dictCmd, ptype, intExpire, blnIsEncry);
            return blnReturn;
        }

        /// <summary>
        /// Builds the push URL anew for each send, because it reads the current session token,
        /// account key and device key hash. With no device it falls back to this PC's own
        /// mDeviceID, and mUser must be set because its ID is read.
        /// </summary>
        private string GetPubUrl(AirDevice dev, int intExpire)
        {
            string deviceid = this.mDeviceID;
            if (dev != null)
            {
                deviceid = dev.DeviceID;
            }
            string strKey = GetDeviceKey(deviceid);
            string channelid = "";
            string phoneid = "";
            // UrlPost returns a format string whose {0} placeholder is filled with the device ID
            // on the next line.
            string strUrlPost = AirSetting.UrlPost(this.mUser.ID, out channelid, out phoneid);
            string afterUrlPostSetting = string.Format(strUrlPost, deviceid);
            // The mtype, from and save values are constant. e2eEncPubKeyHash carries
            // dev.PubKeyMd5, or an empty value when no device is given.
            string strWebUrl = string.Format("{0}?key={1}&token={2}&mtype={3}&from={4}&save={5}&expire={6}&session={7}&e2eEncPubKeyHash={8}&fromKey={9}",
                    afterUrlPostSetting, strKey, GetPubToken(strKey),
                    "type", "mac", "1", intExpire.ToString(), this.mSessionToken, 
                    dev==null?string.Empty:dev.PubKeyMd5, 
                    GetAcctKey());
            return strWebUrl;
        }

        /// <summary>
        /// Posts the already-serialized message, repeating the post while the server reports the
        /// device public key as overdue. The URL is rebuilt on each pass, and the counter ends the
        /// loop after three repeats.
        /// </summary>
        private bool SendToPubAllEncry(AirDevice dev, int intExpire, string strPost)
        {
            // The counter i counts repeats caused by an overdue public key. The body is already
            // serialized, so only the rebuilt URL can change between passes.
            int i = 0;
            string response, url;
            while (true)
            {
                response = strPost;
                url = GetPubUrl(dev, intExpire);
                response = WebHelper.PostData(url, 6, response);
                // Because i is checked after each post, this loop posts at most four times. Passes
                // with i = 0, 1 and 2 that get an overdue reply add one to i, and the pass with i
                // = 3 stops whatever the reply.
                if (!IsPublicKeyOverdue(dev, response) || i >= 3)
                {
                    break;
                }
                i++;;
            }

            //retry 3 times, if post error
            for (int it = 0; !IsPostSuccess(response) && it < 3; it++)
                response = WebHelper.PostData(url, 6, strPost);

            // The retries above reuse the URL from the last pass with a timeout argument of 6, so
            // at most seven posts happen in all. The result is the success test on the last reply
            // only.
            return IsPostSuccess(response);
        }

        /// <summary>
        /// Encrypts the body in one of three ways, posts the envelope, resends with a new attempt
        /// while the key is overdue or the reply is null, and then retries failed posts. At each
        /// stage it records push statistics with AirDataCollector. The counter ct limits the first
        /// loop to three posts. An exception is logged by its message and gives false.
        /// </summary>
        private bool SendToPubBodyEncry(AirDevice dev,int intExpire,
                                        Newtonsoft.Json.Linq.JObject dictMsg, 
                                        Newtonsoft.Json.Linq.JObject dictBody, 
                                        bool blnIsEnctry)
        {  
            bool blnReturn = false;
            try
            {
                int ct = 0;
                // The body is serialized once, so every pass encrypts the same text, possibly with
                // a new dev.PubKey.
                string body = dictBody.ToString();
                string response, strUrl, strPost;
                int errorCode;
                while (true)
                {
                    // The etype shows which body is in use. "2" means encrypted with the device's
                    // public key, and is chosen only when encryption is requested, the mode is on,
                    // the device has a key, and ct is below 2. "1" means encrypted with
                    // AirHelper.GetEncryptString, used when encryption is requested but those
                    // conditions fail. "0" means the body object is embedded as it is. For
                    // example, in encryption mode with a device key, passes with ct = 0 and 1 use
                    // etype "2", and a pass with ct = 2 uses etype "1".
                    if (blnIsEnctry && GarroVik.AirConfig.GetInstance().IsEncryptionMode
                        && dev != null && dev.PubKey.Length > 0 && ct < 2)
                    {
                        dictMsg["body"] = AirEncryption.GetInstance().
                                    EncryptData(body, dev.PubKey);
                        dictMsg["etype"] = "2";
                        dictMsg["pkey"] = dev.PubKeyMd5;
                    }
                    else
                    {
                        if (blnIsEnctry)
                        {
                            dictMsg["body"] = AirHelper.GetEncryptString(body);
                            dictMsg["etype"] = "1";
                        }
                        else
                        {
                            dictMsg["etype"] = "0";
                            dictMsg["body"] = dictBody;
                        }
                    }
                    // The URL is rebuilt on every pass, so it picks up the current key hash and
                    // tokens.
                    strUrl = GetPubUrl(dev, intExpire);

                    // A PreSend statistic is recorded on each pass, so one message can log up to
                    // three PreSend entries.
                    AirDataCollector.Instance.AddSendMsgPushStat(dictMsg, dictBody, 
                                        AirPushState.PreSend, string.Empty, 0, dev.DeviceID);
                    strPost = dictMsg.ToString();
                    // First attempts use a timeout argument of 60, while the retries below use 6.
                    response = WebHelper.PostData(strUrl, 60, strPost);
                    // A null response counts as a failed attempt and loops again without the
                    // overdue check, until one etype "1" fallback attempt has also failed. This
                    // pushes ct toward the etype "1" fallback.
                    if (response == null)
                    {
                        ct++;
                        if (ct > 2)
                        {
                            break;
                        }
                        continue;
                    }

                    Common.Log("resut push:" + response + " of device:" + dev.Name);
                    // IsPublicKeyOverdue may replace dev.PubKey from "new_pubkey", so the next
                    // pass with ct below 2 encrypts to the new key. Trace: an overdue reply at ct
                    // = 0 sets ct to 1 and sends etype "2" again. An overdue reply at ct = 1 sets
                    // ct to 2 and falls back to etype "1". An overdue reply at ct = 2 sets ct to 3
                    // and stops.
                    if (!IsPublicKeyOverdue(dev, response))
                    {
                        break;
                    }
                    ct++;
                    if (ct > 2)
                    {
                        break;
                    }
                }

                // Each failed reply is recorded as SendFailed with its return code before it is
                // retried, so a message that fails three times logs three of these plus the final
                // one.
                int it = 0;
                //retry 3 times, if post error
                for (; !IsPostSuccess(response,out errorCode) && it < 3; it++)
                {
                    AirDataCollector.Instance.AddSendMsgPushStat(dictMsg, dictBody, 
                                            AirPushState.SendFailed, response, errorCode, dev.DeviceID);                    
                    // A return code of 65538 calls OnRecvKnockout and returns false at once. This
                    // skips the remaining retries and the final statistic.
                    if (errorCode == 65538)
                    {
                        OnRecvKnockout();
                        return false;
                    }

                    // Retries resend the same post text to the URL from the last pass of the first
                    // loop.
                    response = WebHelper.PostData(strUrl, 6, strPost);                    
                }

                // The final reply decides the result, and exactly one SendSuccess or SendFailed
                // statistic records it.
                blnReturn = IsPostSuccess(response, out errorCode);
                if (blnReturn)
                {
                    AirDataCollector.Instance.AddSendMsgPushStat(dictMsg, dictBody, 
                                        AirPushState.SendSuccess, response, errorCode, dev.DeviceID);
                }
                else
                {
                    AirDataCollector.Instance.AddSendMsgPushStat(dictMsg, dictBody, 
                                        AirPushState.SendFailed, response, errorCode, dev.DeviceID);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.Message, "AirSocket.SendToPubBodyEncry");
            }

            return blnReturn; 
        }

        /// <summary>
        /// send to pub (默认加密)
        /// </summary>
        private bool SendToPub(AirDevice dev,Newtonsoft.Json.Linq.JObject dictCmd, string ptype, int intExpire)
        {
            // This overload always asks for an encrypted body.
            return SendToPub(dev, dictCmd, ptype, intExpire, true);
        }
        /// <summary>
        /// Send to pub (blnIsEnctry 是否加密)
        /// </summary>
        private bool SendToPub(AirDevice dev, Newtonsoft.Json.Linq.JObject dictCmd, 
            string ptype, int intExpire, bool blnIsEnctry)
        {
            // The envelope's deviceid is this PC's own mDeviceID; the target device is named only
            // in the URL built by GetPubUrl. bid is the current time in milliseconds, as a string.
            // Any exception is logged and gives false.
            bool blnReturn = false;
            try
            {
                Newtonsoft.Json.Linq.JObject dictMsg = new Newtonsoft.Json.Linq.JObject();
                dictMsg.Add("from", "pc");
                dictMsg.Add("deviceid", this.mDeviceID);
                dictMsg.Add("ptype", ptype);
                dictMsg.Add("ver", Common.GetSoftVersion());
                dictMsg.Add("bid", DateTimeHelper.CurrentTimeMilliseconds(DateTime.Now).ToString());
                // In encryption mode, SendToPubBodyEncry decides per pass how to encode the body.
                // Otherwise the command is embedded as a plain object and serialized once, and
                // blnIsEnctry plays no part on that path.
                if (GarroVik.AirConfig.GetInstance().IsEncryptionMode)
                {
                    blnReturn = SendToPubBodyEncry(dev, intExpire, dictMsg, dictCmd, blnIsEnctry);
                }
                else
                {
                    dictMsg.Add("body", dictCmd);
                    string strPost = dictMsg.ToString();
                    blnReturn = SendToPubAllEncry(dev, intExpire, strPost);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.PostDeviceMsg");
            }
            return blnReturn;
        }

        /// <summary>
        /// if return isSuccess
        /// </summary>
        private static bool IsPostSuccess(string strResult)
        {
            // Same success test, with the return code thrown away.
            int intReturnCode = 0;
            return IsPostSuccess(strResult, out intReturnCode);
        }

        /// <summary>
        /// if return isSuccess and returncode
        /// </summary>
        private static bool IsPostSuccess(string strResult, out int intReturnCode)
        {
            // Success means the reply parses as a JSON object whose "ret" is 0. The out code
            // reports one of four things: the value of "ret"; -30000 when "ret" is absent; -10000
            // for an empty or unparseable reply; or -1 when an exception was caught and logged.
            // For example, {"ret":0} gives true with code 0, {"ret":65538} gives false with code
            // 65538, and {} gives false with code -30000.
            bool blnReturn = false;
            intReturnCode = -1;
            try
            {
                // The raw reply is logged before it is parsed.
                Common.Log(strResult);
                JsonObject jRet = (JsonObject)quameVik.CoreFoundation.JsonParser.ParseString(strResult);
                if (string.IsNullOrEmpty(strResult) || jRet == null)
                {
                    intReturnCode = -10000;
                    return blnReturn;
                }
                blnReturn = (jRet != null) && (jRet.ContainsKey("ret")) && ((JsonNumber)jRet["ret"]).Value == 0;

                if (jRet.ContainsKey("subCount") && ((JsonNumber)jRet["subCount"]).Value == 0)
                {
                    intReturnCode = -20000;
                }

                if (jRet == null || !jRet.ContainsKey("ret"))
                {
                    intReturnCode = -30000;
                }
                else
                {
                    intReturnCode = (int)((((JsonNumber)jRet["ret"]).Value));
                }               
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.IsPostSuccess");
            }

            return blnReturn;
        }

        /// <summary>
        /// Returns true only when the reply's "ret" is 65536, which both send paths treat as a
        /// signal to post again. As a side effect, a "new_pubkey" in that reply replaces
        /// dev.PubKey, so dev must be non-null in that case. A reply that fails to parse is logged
        /// and counts as not overdue, which ends the resend loops.
        /// </summary>
        private static bool IsPublicKeyOverdue(AirDevice dev, string strResult)
        {
            bool blnReturn = false;
            try
            {
                Common.Log(strResult);
                JsonObject jRet = (JsonObject)quameVik.CoreFoundation.JsonParser.ParseString(strResult);
                if (jRet != null
                    && jRet.ContainsKey("ret")
                    && ((JsonNumber)jRet["ret"]).Value == 65536)
                {
                    blnReturn = true;
                    //change pub key
                    if (jRet.ContainsKey("new_pubkey"))
                    {
                        dev.PubKey = jRet["new_pubkey"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.IsPostSuccess");
            }

            return blnReturn;
        }

        /// <summary>
        /// Issues a GET to the unbind URL, formatted with this PC's device ID and sent with the
        /// given session token. It returns true whatever the server answers.
        /// </summary>
        public bool SendUnbindPC(string sessionToken)
        {
            string post_url = string.Format(AirSetting.UrlUnbindPC, this.mDeviceID);
            string strRet = WebHelper.GetString(post_url, sessionToken);
            return true;
        }
        
        /// <summary>
        /// Sends a ping with an expire value of 0.
        /// </summary>
        public bool SendPushPing(AirDevice dev)
        {
            int intExpire = 0;
            return SendPushPing(dev, intExpire);
        }
        /// <summary>
        /// send push ping
        /// </summary>
        public bool SendPushPing(AirDevice dev, int intExpire)
        {
            // Needs mUser to be set, and dev must be non-null because its Name is printed. The
            // ping carries the current epoch as pid, the user ID and this PC's public key. It goes
            // through PostDeviceMsg, which fixes the URL's expire at 0, and is sent with the
            // encryption flag off.
            bool blnReturn = false;
            if (this.mUser != null)
            {
                string uriPath = "/cfunc/login_sub_msg/";
                Console.WriteLine(string.Format("SendPushPing->dev={0}", dev.Name));
                Newtonsoft.Json.Linq.JObject dictCmd = new Newtonsoft.Json.Linq.JObject();
                dictCmd.Add("uri", Newtonsoft.Json.Linq.JToken.FromObject(uriPath));
                dictCmd.Add("pid", DateTimeHelper.ToUnixEpoch(DateTime.Now));
                dictCmd.Add("channel_id", this.mUser.ID);
                dictCmd.Add("pub_key", AirEncryption.GetInstance().PublicKey);
                blnReturn = PostDeviceMsg(dev, dictCmd, "comm_function", false);
            }
            else
            {
                Common.Log("SendPushPing.mUser is null");
            }
            
            return blnReturn;
        }

        public bool PostHeartBeat(int intTimeOutInSecond)
        {
            bool blnReturn = false;
            // The flag is cleared before sending. Only code running elsewhere during the wait can
            // set it, so a true result means a reply arrived within the timeout.
            this.mIsHeartBeatSuccess = false;
            try
            {
                string msg = "h";
                // mUseTCP picks whether the one-character "h" goes over the TCP socket or the
                // remote WebSocket.
                if (this.mUseTCP)
                {
                    this.mTcpSocket.Send(msg);
                }
                else
                {
                    this.mRemoteSocket.Send(msg);
                }

                // Blocks for the whole timeout even when the reply arrives early.
                Utility.WaitSeconds(intTimeOutInSecond);
                blnReturn = this.mIsHeartBeatSuccess;

                Common.Log(string.Format("Heartbeat result: {0}", blnReturn));
                // The flag is cleared after it is read, and the next call clears it again before
                // sending, so a reply that arrives between calls is not counted.
                this.mIsHeartBeatSuccess = false;
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.PostHeartBeat");
            }              
            return blnReturn;
        }

        /// <summary>
        /// Runs LinkDeviceEx without refresh for each device in User.Devices, one after another on
        /// the calling thread. It always returns true. An exception is logged and ends the loop, so
        /// the devices after it are skipped.
        /// </summary>
        public bool CheckAllDeviceStatus(object objInfo)
        {
            try
            {
                foreach (AirDevice dev in User.Devices.Values)
                {
                    this.LinkDeviceEx(dev, false);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(),"CheckAllDeviceStatus");
            }
            return true;
        }

        /// <summary>
        /// Links one device without refresh when the argument is an AirDevice. A null argument or
        /// any other type is ignored, and the result is always true.
        /// </summary>
        public bool CheckOneDeviceStatus(object objData)
        {
            try
            {
                if (objData == null)
                    return true;

                AirDevice dev = objData as AirDevice;
                if (dev == null)
                    return true;
                this.LinkDeviceEx(dev, false);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(),"CheckOneDeviceStatus");
            }
            return true;
        }

        /// <summary>
        /// Builds a log label from the device ID, the object's hash code and the current thread ID,
        /// for example "abc_12345_7". This lets log lines tell device instances and threads apart.
        /// </summary>
        private string getDevId(AirDevice dev)
        {
            return dev.DeviceID 
                + "_" + dev.GetHashCode()
                + "_" + Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Returns false only when mUser or dev is null. Otherwise true means the device has a LAN
        /// or WAN token, or that the attempt limit was reached. Existing tokens are used without
        /// any network attempt. Otherwise it tries LAN when NetOption is set, then WAN, and marks
        /// the device OFFLINE when both fail.
        /// </summary>
        public bool LinkDeviceEx(AirDevice dev, bool refresh)
        {            
            if(this.mUser == null || dev == null)
                return false;

            bool result = false;  

            // The lock counter is raised before waiting on the lock.
            dev.AddDeviceLockNum();
            // Locking on the device's own object allows only one link attempt per device at a
            // time, while different devices can link in parallel.
            lock (dev.LockLinkDevice)
            {
                try
                {
                    // Once CheckTryLinkDeviceCount refuses, the method reports true without
                    // trying. The finally block still adds one to the try count.
                    if (!dev.CheckTryLinkDeviceCount())
                    {
                        result = true;
                        return result;
                    }

                    Common.LogException(string.
                        Format("device {0} start to link, name = {1}",
                               getDevId(dev),
                               dev.Name
                        ));

                    // When both tokens exist, Status ends as WAN because it is assigned last.
                    if (!string.IsNullOrEmpty(dev.Token7bbLAN) || !string.IsNullOrEmpty(dev.Token7bbWAN))
                    {
                        result = true;
                        if (!string.IsNullOrEmpty(dev.Token7bbLAN))
                        {
                            dev.Status = AirDeviceStatus.LAN;
                            Common.LogException(string.
                                Format("device {0} exists 7bblan", getDevId(dev)));
                        }
                        if (!string.IsNullOrEmpty(dev.Token7bbWAN))
                        {
                            dev.Status = AirDeviceStatus.WAN;
                            Common.LogException(string
                                .Format("device {0} exists 7bbwan", getDevId(dev)));
                        }
                        return result;
                    }

                    // These values feed SendLinkDeviceStat. The connect type switches to "1"
                    // before the WAN attempt, and the data URL is filled only after a WAN attempt.
                    double dblTimeCost = 0;
                    DateTime startLink = DateTime.Now;
                    DateTime endLink = DateTime.Now;
                    string strConnectType = "0";//0=lan 1=wan
                    string strStatType = "3";//打洞
                    string strDataUrl = string.Empty;
                    string strLinkStatus = "0";//0=fail 1=success
                    string strConnectCostTimeSeconds = "0";

                    // A LAN attempt needs NetOption, because ThreadLinkLAN pings the address and
                    // port stored there.
                    if (dev.NetOption != null)
                    {
                        dev.HasPing = false;
                        Common.LogException(string.
                            Format("device {0} try to link lan.", getDevId(dev)));
                        startLink = DateTime.Now;
                        this.LinkLAN(dev, refresh);

                        endLink = DateTime.Now;
                        dblTimeCost = (endLink - startLink).TotalSeconds;
                        strConnectCostTimeSeconds = dblTimeCost.ToString();
                        Common.LogException(string.Format(
                            "device {0} link lan result, has 7bblan = {1}, connect cost time = {2}",
                            getDevId(dev), !dev.Token7bbLAN.IsEmpty(), strConnectCostTimeSeconds));
                        // LAN success is judged only by whether LinkLAN left a Token7bbLAN. On
                        // success the method returns before any WAN attempt.
                        if (!string.IsNullOrEmpty(dev.Token7bbLAN))
                        {
                            strLinkStatus = "1";
                            dev.HasPing = true;
                            result = true;
                            this.SendLinkDeviceStat(dev,
                                                    endLink,
                                                    strStatType,
                                                    strLinkStatus,
                                                    strConnectCostTimeSeconds,
                                                    strConnectType,
                                                    strDataUrl);
                            return result;
                        }
                        else
                        {
                            strLinkStatus = "0";
                            this.SendLinkDeviceStat(dev,
                                                    endLink,
                                                    strStatType,
                                                    strLinkStatus,
                                                    strConnectCostTimeSeconds,
                                                    strConnectType,
                                                    strDataUrl);
                        }                        
                    }
                    else
                    {
                        Common.LogException("device {0} netoption is null", getDevId(dev));
                    }
                    // HasPing is cleared before the WAN attempt and set again only if WAN
                    // succeeds.
                    dev.HasPing = false;
                    strConnectType = "1";
                    if (string.IsNullOrEmpty(dev.Token7bbWAN))
                    {
                        Common.LogException(string.
                            Format("device {0} try to link wan.", getDevId(dev)));
                        startLink = DateTime.Now;
                        // blnReConnect is true, so an existing WAN WebSocket entry for this device
                        // does not stop the attempt.
                        this.LinkWAN(dev, true, refresh);
                        endLink = DateTime.Now;
                        dblTimeCost = (endLink - startLink).TotalSeconds;
                        // LBSData must be non-null here, or the exception handler ends the
                        // attempt.
                        strDataUrl = dev.LBSData.RealDataUrl;
                        strConnectCostTimeSeconds = dblTimeCost.ToString();
                        Common.LogException(string.Format(
                            "device {0} link wan result, has 7bbwan = {1}, connect cost time = {2}",
                            getDevId(dev), !dev.Token7bbWAN.IsEmpty(), strConnectCostTimeSeconds));
                        if (!string.IsNullOrEmpty(dev.Token7bbWAN))
                        {
                            dev.HasPing = true;
                            result = true;
                            strLinkStatus = "1";
                            this.SendLinkDeviceStat(dev,
                                                    endLink,
                                                    strStatType,
                                                    strLinkStatus,
                                                    strConnectCostTimeSeconds,
                                                    strConnectType,
                                                    strDataUrl);
                        }
                        else
                        {
                            dev.HasMatch = false;
                            strLinkStatus = "0";
                            this.SendLinkDeviceStat(dev,
                                                    endLink,
                                                    strStatType,
                                                    strLinkStatus,
                                                    strConnectCostTimeSeconds,
                                                    strConnectType,
                                                    strDataUrl);
                        }
                    }
                    // Either token counts as linked. The device is marked OFFLINE only when both
                    // are empty and no exception occurred.
                    if (!string.IsNullOrEmpty(dev.Token7bbLAN)
                        || !string.IsNullOrEmpty(dev.Token7bbWAN))
                    {
                        result = true;
                        return result;
                    }
                    dev.Status = AirDeviceStatus.OFFLINE;
                }
                catch (Exception ex)
                {
                    // After an exception, Status keeps its earlier value and result keeps whatever
                    // was set before the throw.
                    Common.LogException(string.Format("device {0}, Exception = \n{1}",
                                getDevId(dev), ex.ToString()), "AirSocket.LinkDevice");
                }
                finally
                {
                    Common.LogException(string
                        .Format("device {0} link result, device status = {1}",
                                getDevId(dev),
                                dev.Status.ToString()));
                    // This runs on every exit from the try block, including early returns, so each
                    // call uses up one attempt.
                    dev.AddTryLinkDeviceCount();
                }
            }
            return result;
        }

        /// <summary>
        /// Queues at most one link statistic per device and connect type in any 30-second span,
        /// measured by link end times. For example, LAN results ending at 0 s, 20 s and 31 s after
        /// a queued one queue only the one at 31 s. Connect types other than "0" and "1" are
        /// dropped, as is any call while mUser is null.
        /// </summary>
        private void SendLinkDeviceStat(AirDevice dev, DateTime dtEndLink, string strStatType,
            string strLinkStatus, string strConnectCostTimeSeconds,
            string strConnectType, string strDataUrl)
        { 
            try
            {
                if (this.mUser == null)
                    return;
                if (strConnectType == "0"
                    && dtEndLink.Subtract(dev.LastLANStatTime) > new TimeSpan(0, 0, 30))
                {
                    // The timestamp is updated before queuing, so a failure in AddTask still
                    // starts a new 30-second span.
                    dev.LastLANStatTime = dtEndLink;
                    if (mx == null)
                    {
                        // The handler is created on first use and kept for later calls.
                        mx = new AirDataCollectorTaskHandler(AirDataCollector.SendLinkDeviceStat);
                    }
                    AirDataCollector.Instance.AddTask(mx,
                                                      strStatType,
                                                      strLinkStatus,
                                                      strConnectCostTimeSeconds,
                                                      strConnectType,
                                                      strDataUrl,
                                                      this.mUser.ID,
                                                      mDeviceID);
                }
                else if (strConnectType == "1" 
                    && dtEndLink.Subtract(dev.LastWANStatTime) > new TimeSpan(0, 0, 30))
                {
                    dev.LastWANStatTime = dtEndLink;
                    if (my == null)
                    {
                        // The WAN path keeps its own handler field and its own timestamp, so LAN
                        // and WAN are throttled separately.
                        my = new AirDataCollectorTaskHandler(AirDataCollector.SendLinkDeviceStat);
                    }
                    AirDataCollector.Instance.AddTask(my,
                                                      strStatType,
                                                      strLinkStatus,
                                                      strConnectCostTimeSeconds,
                                                      strConnectType,
                                                      strDataUrl,
                                                      this.mUser.ID,
                                                      mDeviceID);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "SendLinkDeviceStat");
            }

        }


        /// <summary>
        /// Runs the LAN attempt on the calling thread while holding the device's LAN lock. Each
        /// call uses up one LAN attempt, including calls that return early, through the finally
        /// block.
        /// </summary>
        public void LinkLAN(AirDevice dev, bool refresh)
        {
            if (dev == null)
                return;

            dev.AddLANLockNum();

            lock (dev.LockLinkLAN)
            {
                try
                {
                    //若超过尝试次数，则直接返回
                    if (!dev.CheckTryLinkLANCount())
                    {
                        return;
                    }

                    //5.1修改：设备离线，强制连接
                    if (!string.IsNullOrEmpty(dev.Token7bbLAN) && !refresh)
                    {
                        // An existing LAN token without refresh is trusted as it is, and no
                        // network request is made.
                        dev.Status = AirDeviceStatus.LAN;
                        return;
                    }

                    // ThreadLinkLAN runs here on the current thread and clears any old token
                    // first, so the check below reflects only this attempt.
                    this.ThreadLinkLAN(dev);

                    if (string.IsNullOrEmpty(dev.Token7bbLAN))
                    {
                        // When the direct LAN login fails, a device info request with expire 0 is
                        // pushed through the server instead.
                        this.SendDevInfoRequest(dev);
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString());
                }
                finally
                {
                    dev.AddTryLinkLANCount();
                }
            }
        }

        /// <summary>
        /// Does a direct LAN login: a ping to NetOption's address and port, then a checklogin GET
        /// to the device. Its only result is the side effect on the device, a Token7bbLAN that is
        /// left empty on any failure. It needs mUser and an AirDevice argument, and exceptions are
        /// logged.
        /// </summary>
        private void ThreadLinkLAN(object state)
        {
            try
            {
                if (this.mUser == null)
                    return;
                AirDevice dev = state as AirDevice;
                if (dev == null)
                    return;

                // The token is cleared first, so a failed ping, a rejected login or an exception
                // all leave it empty.
                dev.Token7bbLAN = string.Empty;

                if (dev.NetOption != null)
                {
                    bool result = SendPing(dev.NetOption.IPAddress, dev.NetOption.Port.ToString());
                    if (!result)
                        return;
                    // HasPing is set once the ping succeeds, even if the login that follows fails.
                    dev.HasPing = true;
                    string strKey = GetLogicKey(dev);
                    // The query carries keeplogin=0 and type=3, the key from GetLogicKey, the
                    // URL-encoded computer name and a timestamp hash. It is sent with the current
                    // session token.
                    string postRequest = string.Format(
                        "http://{0}:{1}/sdctl/comm/checklogin/?keeplogin=0&type=3&key={2}&dn={3}&ts={4}",
                        dev.NetOption.IPAddress,
                        dev.NetOption.Port,
                        strKey,
                        Http.GetInstance().UrlEncode(tbCommon.GetComputerName()),
                        GetTimeStampMD5());
                    string strRet = WebHelper.GetString(postRequest, this.mSessionToken);

                    Common.Log(string.Format("http://{0}:{1}/sdctl/comm/checklogin/ return {2}",
                        dev.NetOption.IPAddress,
                        dev.NetOption.Port,
                        string.IsNullOrEmpty(strRet) ? "empty" : "data"));
                    // Login counts only when the reply is a JSON object with "pass" printing as
                    // "1" and a "7bb" string. Any other reply leaves the token empty.
                    JsonObject jRet = JsonParser.ParseJson(strRet) as JsonObject;
                    if (jRet != null
                        && jRet.ContainsKey("pass")
                        && (jRet["pass"] as JsonNumber).ToString() == "1"
                        && jRet.ContainsKey("7bb"))
                    {
                        dev.Token7bbLAN = (jRet["7bb"] as JsonString).Value;
                        dev.Status = AirDeviceStatus.LAN;

                        // socket_port is read from the same reply before the WebSocket events are
                        // set up for the device.
                        dev.NetOption.SocketPort = JsonGetValue
                                .GetJsonInt(jRet, "socket_port");
                        AirSocketDeviceLAN.InitWebSocketEvents(this, dev);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ThreadLinkLAN");
            }
        }

        /// <summary>
        /// Runs the WAN attempt under the device's WAN lock and uses up one WAN attempt on every
        /// path through the finally block. HasMatch is cleared first, even on paths that return
        /// early.
        /// </summary>
        private void LinkWAN(AirDevice dev, bool blnReConnect, bool refresh)
        {
            if (dev == null)
                return;

            dev.AddWANLockNum();

            lock (dev.LockLinkWAN)
            {
                try
                {
                    dev.HasMatch = false;
                    //若超过尝试次数，则直接返回
                    if (!dev.CheckTryLinkWANCount())
                    {
                        return;
                    }
                    //5.1修改：设备离线，强制连接
                    if (!string.IsNullOrEmpty(dev.Token7bbWAN) && !refresh)
                    {
                        dev.Status = AirDeviceStatus.WAN;
                        return;
                    }

                    // Without blnReConnect, a device that already has an entry in
                    // mDictWebSocketWAN is left alone.
                    if (!blnReConnect && this.mDictWebSocketWAN.ContainsKey(dev.DeviceID))
                    {
                        return;
                    }
                    Common.Log("LinkWAN");
                    this.ThreadLinkWAN(dev);
                    // Status becomes WAN only if ThreadLinkWAN left a WAN token.
                    if (!string.IsNullOrEmpty(dev.Token7bbWAN))
                    {
                        dev.Status = AirDeviceStatus.WAN;
                    }
                }
                catch (Exception ex)
                {
                    Common.LogException(ex.ToString(), "LinkWAN");
                }
                finally
                {
                    dev.AddTryLinkWANCount();
                }
            }
        }

        /// <summary>
        /// Asks the server for upload authorization and returns the decrypted reply. An empty
        /// string means the task was not in Start status, the server sent no reply, or an exception
        /// was logged. The request is file metadata serialized as indented JSON, encrypted as a
        /// whole and put into the URL.
        /// </summary>
        private string GetCloudConfig(ref TaskInfo taskInfo, string strCountry,
                                      string strAccount, string strFrom,
                                      string strTo, string strFromType, string strToType)
        {
            string strRet = string.Empty;
            try
            {
                Newtonsoft.Json.Linq.JObject strJson = new Newtonsoft.Json.Linq.JObject();
                strJson.Add("filename", Newtonsoft.Json.Linq.JToken.FromObject(AirHelper.GetEncryptString(taskInfo.FileName)));
                // The file type is the lowercased extension without its dot, so "Photo.JPG" gives
                // "jpg" and a name with no extension gives an empty value.
                strJson.Add("filetype", Newtonsoft.Json.Linq.JToken.FromObject(Path.GetExtension(taskInfo.FileName).ToLower().TrimStart(new char[] { '.' })));
                strJson.Add("country", Newtonsoft.Json.Linq.JToken.FromObject(strCountry));
                strJson.Add("account_id", Newtonsoft.Json.Linq.JToken.FromObject(strAccount));
                strJson.Add("from", Newtonsoft.Json.Linq.JToken.FromObject(strFrom));
                strJson.Add("to", Newtonsoft.Json.Linq.JToken.FromObject(strTo));
                strJson.Add("size", Newtonsoft.Json.Linq.JToken.FromObject(taskInfo.FileSize));
                strJson.Add("from_type", Newtonsoft.Json.Linq.JToken.FromObject(strFromType));
                strJson.Add("to_type", Newtonsoft.Json.Linq.JToken.FromObject(strToType));
                strJson.Add("device_type", Newtonsoft.Json.Linq.JToken.FromObject(AirHelper.Device_Type));
                // The hash is computed by AirHelper.GetFileHash from the file at FilePath, so that
                // file is read before the request.
                strJson.Add("hash", Newtonsoft.Json.Linq.JToken.FromObject(AirHelper.GetFileHash(taskInfo.FilePath)));

                string strBody = strJson.ToString(Newtonsoft.Json.Formatting.Indented);
                string post_data = AirHelper.GetEncryptString(strBody);

                // setup the url
                string post_url = string.Format(AirSetting.UrlGetUploadAuth, post_data);
                Common.Log(string.Format("start get upload auth: {0}", post_url));

                strRet = String.Empty;
                // The request is skipped unless the task is in Start status, and the result stays
                // empty.
                if (taskInfo.Status == TaskStatusEnum.Start)
                {
                    DateTime stStartATime = DateTime.Now;
                    string cloudstring = WebHelper.GetString(post_url, mSessionToken);
                    DateTime stEndATime = DateTime.Now;

                    // The time the request took is stored on the task in milliseconds, whether or
                    // not a reply arrived.
                    taskInfo.AuthCostTime = (int)((stEndATime - stStartATime).TotalMilliseconds);
                    Common.Log(string.Format("Upload auth ret: {0}", cloudstring));
                    if (String.IsNullOrEmpty(cloudstring))
                    {
                        return String.Empty;
                    }
                    // The non-empty reply is decrypted with AirHelper.GetDescryptString before it
                    // is logged and returned.
                    strRet = AirHelper.GetDescryptString(cloudstring);

                    Common.Log(string.Format("Upload auth: {0}", strRet));
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.StackTrace, "GetCloudConfig");
            }
            return strRet;
        }

        /// <summary>
        /// Returns ten dashes followed by a new GUID in "N" format (32 hex digits without hyphens),
        /// so the string is 42 characters long and differs on each call.
        /// </summary>
        public static string RandomBoundary()
        {
            return string.Format("----------{0:N}", Guid.NewGuid());
        }
    }
}
