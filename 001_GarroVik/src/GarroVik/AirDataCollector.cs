/*
 * Collects usage and push statistics and sends them to servers in two ways. Most one-off reports
 * go through AddTask, which queues a handler with its packed arguments and keeps one background
 * worker calling the handlers in order. A handler that returns false is re-queued up to MAX_RETYR
 * times, while true or an exception drops it. Push statistics are instead stored as JSON rows in a
 * shared store, and once more than PUSH_STAT_SEND_COUNT rows exist, a separate thread posts up to
 * 100 of them and deletes only the sent rows after success. Each public builder packs fields into
 * an array that its private sender reads back by index.
 */
using SeldeVia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace GarroVik
{
    /// <summary>
    /// 统计数据
    /// 统计任务进入队列由后台线程发送，失败后重试，超过最大次数后丢弃；推送统计超过20条后批量发送，发送成功后删除本次发送的数据
    /// </summary>
    public class AirDataCollector
    {
        /// <summary>
        /// Retry cap checked before each re-queue. A task whose CurrentRetry is already 10 is
        /// dropped on its next failure, so a task whose count starts at 0 gets one attempt plus at
        /// most ten retries.
        /// </summary>
        private const int MAX_RETYR = 10;
        /// <summary>
        /// Row count the push store must exceed before a batch send starts. The same value is also
        /// passed as the third argument of every PostDataForTextHtml call in this class.
        /// </summary>
        private const int PUSH_STAT_SEND_COUNT = 20;
        /// <summary>
        /// Worker thread for the common queue. It is read and written only under the _tasks lock,
        /// and HasPendingTasks sets it back to null when the queue drains, so the next AddTask
        /// starts a fresh worker.
        /// </summary>
        private Thread _thdTask = null;
        /// <summary>
        /// Platform label written into statistics as the PC type, and into the to_type field of
        /// received push records.
        /// </summary>
        private const string _cntPCType = "mac";   // mac pc linux windows chrome web

        /// <summary>
        /// Shared store of pending push statistic rows. AddToStatDB writes to it, and
        /// BatchSendPushStat reads rows from it and deletes them.
        /// </summary>
        private ActionCollectDB mPushStatDB = ActionCollectDB.GetInstance();
        /// <summary>
        /// Held for a whole batch send, so two batch threads never read and delete the same rows at
        /// the same time.
        /// </summary>
        private object mAddLocker = new object();

        #region 发送普通数据
        /// <summary>
        /// 发送消息的队列
        /// </summary>
        private Queue<AirDataCollectorCommonTask> _tasks = new Queue<AirDataCollectorCommonTask>();

        /// <summary>
        /// Queues one send and makes sure a worker is running. The enqueue and the thread check
        /// share one lock with HasPendingTasks. A worker that has just found the queue empty and
        /// cleared _thdTask therefore can't miss this task: either it sees the new item, or this
        /// call sees null and starts a new thread. The thread name carries the handler of the task
        /// that started it, not of later tasks.
        /// </summary>
        public void AddTask(AirDataCollectorTaskHandler handler, object objData)
        {
            try
            {
                lock (_tasks)
                {
                    _tasks.Enqueue(new AirDataCollectorCommonTask(handler, objData));

                    // A stopped thread can't be restarted, so a new Thread object is created
                    // instead of reusing the old one.
                    if (_thdTask == null || _thdTask.ThreadState == ThreadState.Stopped)
                    {
                        // A background thread doesn't keep the process alive, so tasks still in
                        // the in-memory queue at exit are never sent.
                        _thdTask = new Thread(ThreadSendCommonData)
                        {
                            Name = "AirDataCollector.AddTask." + handler.Method.Name,
                            IsBackground = true
                        };

                        _thdTask.Start();
                    }
                }
            }
            catch (ThreadStateException)
            {
            }
            catch (Exception ex)
            {
                // Failures here are logged and not passed to the caller, so AddTask does not throw
                // for them.
                Log.Warning(ex, "AirDataCollector.AddTask." + handler.Method.Name, null);
            }
        }

        /// <summary>
        /// Worker loop. It takes tasks one at a time in queue order and calls each handler outside
        /// the lock, so AddTask callers never wait on a network call. The loop, and with it the
        /// thread, ends as soon as HasPendingTasks finds the queue empty.
        /// </summary>
        private void ThreadSendCommonData()
        {
            try
            {
                // HasPendingTasks both tests the queue and, when it is empty, clears _thdTask
                // under the same lock. That is what lets AddTask start the next worker.
                while (HasPendingTasks())
                {
                    string taskName = "";
                    try
                    {
                        AirDataCollectorCommonTask task;
                        lock (_tasks)
                        {
                            // No count check is needed here. Only one worker dequeues at a time,
                            // and the loop test just found at least one item.
                            task = _tasks.Dequeue();
                        }
                        if (task != null)
                        {
                            // Retried tasks wait about one second before their next attempt.
                            // Failed tasks go to the back of the queue, so each failing task in a
                            // pass adds its own one-second pause.
                            if (task.CurrentRetry > 0)//如果是重试，则等待1秒继续
                            {
                                // The condition never becomes true, so this blocks the worker for
                                // the full 1000 ms timeout.
                                SpinWait.SpinUntil(() => { return false; }, 1000);
                            }

                            if (task.Handler != null)
                            {
                                taskName = task.Handler.Method.Name;
                                Log.Debug("-------->ThreadSendCommonData->{0}", task.Handler.Method.Name);
                                // Handler contract: true means finished, either sent or not worth
                                // retrying, and false means try again later.
                                if (!task.Handler(task.Data))//发送不成功则重新加入到任务队列
                                {
                                    // Once the cap is reached the failure falls through, and the
                                    // task is dropped without a log entry.
                                    if (task.CurrentRetry < MAX_RETYR)
                                    {
                                        task.CurrentRetry++;
                                        lock (_tasks)
                                        {
                                            // Re-queued at the tail, so other waiting tasks run
                                            // before this task's next attempt.
                                            _tasks.Enqueue(task);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A task without a handler is logged and dropped. The first logged
                                // value is always true on this branch.
                                Log.Information("ThreadSendCommonData->task.Handler={0},task.Data={1}", task.Handler == null, task.Data== null);
                            }                         
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from a handler lands here. It is logged with the handler
                        // name and the task is not re-queued, so thrown errors never count as
                        // retryable failures.
                        Log.Warning(ex, "AirDataCollector.SendCommonDataInnner->" + taskName, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // The worker ends here. Its ThreadState then becomes Stopped, so the next AddTask
                // still starts a new one.
                Log.Warning(ex, "AirDataCollector.SendCommonDataOuter", null);
            }
        }

        /// <summary>
        /// Returns true while items remain. On false it clears _thdTask inside the lock, so the
        /// worker's choice to exit and AddTask's choice to start a thread can't interleave.
        /// </summary>
        private bool HasPendingTasks()
        {
            lock (_tasks)
            {
                if (_tasks.Count > 0)
                {
                    return true;
                }
                _thdTask = null;
                return false;
            }
        }
        #endregion 发送普通数据

        #region 单独的发送方法
        /// <summary>
        /// Packs four values in this order: push id, account id, device id, type. The private
        /// overload reads them back by these indexes.
        /// </summary>
        public void SendPushClickStat(string strPushID, string strAccountID, string strDeviceID, string strType)
        {
            AddTask(SendPushClickStat, new string[] { strPushID, strAccountID, strDeviceID, strType });
        }

        /// <summary>
        /// Builds the click record, encrypts it into the URL and sends a GET with the session
        /// token. Only a response without error is decrypted and checked by IsStatSuccess. The
        /// result starts as true, so a request that reports an error returns true and is not
        /// retried. A reply that fails the check returns false and is re-queued.
        /// </summary>
        private bool SendPushClickStat(object objPara)
        {
            bool blnReturn = true;
            try
            {
                // Null or wrong-length input returns true, so malformed tasks are dropped instead
                // of retried.
                if (objPara == null)
                {
                    blnReturn = true;
                    return blnReturn;
                }

                string[] paras = objPara as string[];
                if (paras == null || paras.Length != 4)
                {
                    Log.Information("SendPushClickStat -> paras error!");
                    blnReturn = true;
                    return blnReturn;
                }

                string strpush_id = paras[0];
                string straccount_id = paras[1];
                string strDeviceID = paras[2];
                string strType = paras[3];

                JsonObject info = new JsonObject();

                info.Add("account_id", straccount_id);
                info.Add("device_id", strDeviceID);
                info.Add("os_version", Common.GetMacOSVersion());
                info.Add("app_version", Common.GetSoftVersion());
                info.Add("type", strType);
                info.Add("push_id", strpush_id);
                info.Add("device_type", "3");
                info.Add("unique_id", AirSocket.Shares.UniqueID);
                info.Add("channel", Common.GetChannelID());               
                                
                // The JSON text is encrypted and then substituted into the UrlPushCollect
                // template, so the whole record travels in the query string.
                string ss = AirHelper.GetEncryptString(info.ToSaveString(),null);
                string url = string.Format(AirSetting.UrlPushCollect, ss);

                var eret = WebHelper.Share.GetString(url, GarroVik.AirSocket.Shares.SessionToken, 30, true);
                if (eret.NoError)
                {
                    string str = AirHelper.GetDecryptString(eret.ToString(),null);
                    blnReturn = JSonHelper.IsStatSuccess(str);
                }

                //GA统计，只是放在发送成功或者timeout后统计
                GoogleAnalyticsApi.TrackEvent("SendPushClickStat", "SendPushClickStat", "");

            }
            catch (Exception e)
            {
                // Any exception, including a failed encrypt or request, returns true, so the task
                // is dropped.
                Log.Warning(e, "Airsocket.SendPCStat", null);
                blnReturn = true;
            }
            return blnReturn;
        }

        /// <summary>
        /// Wraps the query string in a one-element array, and the handler reads index 0.
        /// </summary>
        public void SendDialRecordLog(String q)
        {
            AddTask(SendDialRecordLog, new string[] { q });         
        }

        /// <summary>
        /// This handler has no try block. An exception from the cast or the request reaches the
        /// worker's catch, which logs it and drops the task. Only Code 1 with a non-empty reply is
        /// decrypted with Common.Get_New_Key and judged by IsStatSuccess. Every other outcome
        /// returns false and is retried.
        /// </summary>
        private bool SendDialRecordLog(object objPara)
        {
            if (objPara == null)
            {
                return true;
            }

            // If objPara is not a string array, the as cast yields null and the indexing throws.
            string q = (objPara as string[])[0];
            string url = String.Format(AirSetting.UrlDialRecord, q);
            ExecuteResult eret = WebHelper.Share.GetString(url);
            if (eret.Code == 1)
            {
                string ss = eret.ToString(); 
                if (ss.IsNotEmpty())
                {
                    ss = AirHelper.GetDecryptString(ss, Common.Get_New_Key);
                    bool blnSuccess = JSonHelper.IsStatSuccess(ss);
                    return blnSuccess;
                }
            }
            return false; 
        }

        /// <summary>
        /// Same queue path as SendDialRecordLog, with a one-element string array.
        /// </summary>
        public void SendStreamingLog(String str)
        {
            AddTask(SendStreamingLog, new[] { str });        
        }

        /// <summary>
        /// Mirrors SendDialRecordLog, except the reply is checked as plain text without decrypting.
        /// Anything other than Code 1 with a non-empty successful reply returns false and is
        /// retried, and exceptions go to the worker's catch.
        /// </summary>
        private bool SendStreamingLog(object objPara)
        {
            if (objPara == null)
            {
                return true;
            }

            string s = (objPara as string[])[0];
            String url = String.Format(AirSetting.UrlStreamingLog,s);
            ExecuteResult eret = WebHelper.Share.GetString(url);
            if (eret.Code == 1)
            {
                string ss = eret.ToString();
                if (ss.IsNotEmpty())
                {                  
                    bool blnSuccess = JSonHelper.IsStatSuccess(ss);
                    return blnSuccess;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts the numeric values to strings and packs all twelve fields in parameter order.
        /// SendAirMirrorStat(object) reads them back by indexes 0 to 11, so the two orders must
        /// stay in step.
        /// </summary>
        public void SendAirMirrorStat(
        string accoutId,
        string deviceId,
        string deviceType,
        long startTime,
        long endTime,
        long connectTime,
        long useTime,
        string disconnectReason,
        long totalSize,
        long totalFrame,
        long highestRate,
        int forwardType)
        {
            AddTask(SendAirMirrorStat, new string[]{
            accoutId,
            deviceId,
            deviceType,
            startTime.ToString(),
            endTime.ToString(),
            connectTime.ToString(),
            useTime.ToString(),
            disconnectReason,
            totalSize.ToString(),
            totalFrame.ToString(),
            highestRate.ToString(),
            forwardType.ToString()});

        }

        /// <summary>
        /// Builds one record, wraps it as {"list":[record]} and posts it unencrypted to
        /// UrlForwardClient. A Code 1 reply with non-empty text is judged by IsStatSuccess. Any
        /// other code, an empty reply or an exception leaves the result true, so only a reply that
        /// fails the success check causes a retry.
        /// </summary>
        private bool SendAirMirrorStat(object objPara)
        {
            bool blnReturn = true;
            try
            {
                if (objPara == null)
                {
                    blnReturn = true;
                    return blnReturn;
                }

                string[] paras = objPara as string[];
                // Exactly 12 values are required; anything else is logged and dropped.
                if (paras == null || paras.Length != 12)
                {
                    Log.Information("SendAirMirrorStat -> paras error!");
                    blnReturn = true;
                    return blnReturn;
                }

                string accoutId = paras[0];
                string deviceId = paras[1];
                string deviceType = paras[2];
                string startTime = paras[3];
                string endTime = paras[4];
                string connectTime = paras[5];
                string useTime = paras[6];
                string disconnectReason = paras[7];
                string totalSize = paras[8];
                string totalFrame = paras[9];
                string highestRate = paras[10];
                string forwardType = paras[11];


                JsonObject itemObj = new JsonObject();
                itemObj.Add("account_id", accoutId);
                itemObj.Add("device_type", deviceType);
                itemObj.Add("unique_id", AirSocket.Shares.UniqueID);
                itemObj.Add("device_id", deviceId);
                // node_device_id is always sent as an empty string.
                itemObj.Add("node_device_id", "");
                itemObj.Add("start_time", startTime);
                itemObj.Add("end_time", endTime);
                itemObj.Add("connect_time", connectTime);
                itemObj.Add("use_time", useTime);
                itemObj.Add("disconnect_reason", disconnectReason);
                itemObj.Add("all_size", totalSize);
                itemObj.Add("all_frame", totalFrame);
                itemObj.Add("highest_rate", highestRate);
                // The country field carries the current UI language setting, not a location.
                itemObj.Add("country", AirConfig.Share.CurrentUILanguage);
                itemObj.Add("forward_type", forwardType);

                JsonArray itemArray = new JsonArray();
                itemArray.Add(itemObj);
                JsonObject dic = new JsonObject();
                dic.Add("list", itemArray);

                string ss = dic.ToSaveString();
                var tRet = WebHelper.Share.PostDataForTextHtml(AirSetting.UrlForwardClient, ss, PUSH_STAT_SEND_COUNT);
            

                if (tRet.Code == 1)
                {
                    string sss = tRet.ToString();

                    if (sss.IsNotEmpty())
                    {
                        blnReturn = JSonHelper.IsStatSuccess(sss);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Airsocket.SendPCStat", null);
                blnReturn = true;
            }
            return blnReturn;
        }

        /// <summary>
        /// Posts the given records as one encrypted JSON array, upper-cased after encryption. It
        /// returns true only for a Code 1 reply whose decrypted text passes IsStatSuccess. Any
        /// other reply, an empty reply or an exception returns false, so BatchSendPushStat keeps
        /// the rows. A null list throws inside the try and also returns false.
        /// </summary>
        public bool SendPushStat(List<JsonObject> lstStatItems)
        {
            try
            {
                JsonArray dataArray = new JsonArray();
                foreach (JsonObject item in lstStatItems)
                {
                    dataArray.Add(item);
                }

                string strData = dataArray.ToSaveString();
                strData = AirHelper.GetEncryptString(strData,null).ToUpper();

                var eret = WebHelper.Share.PostDataForTextHtml(AirSetting.UrlPushStat, strData, PUSH_STAT_SEND_COUNT);

                if (eret.Code == 1)
                {
                    string str = eret.ToString();

                    if (str.IsNotEmpty())
                    {
                        str = AirHelper.GetDecryptString(str, null);
                        return JSonHelper.IsStatSuccess(str);
                    }
                }

            }
            catch(Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.SendPushStat", null);
            }
            return false;
        }
        #endregion 单独的发送方法

        #region 推送统计相关
        /// <summary>
        /// 保存推送得到的统计数据
        /// </summary>
        /// <param name="dictPush">完整的push消息</param>
        /// <param name="dictMsg">推送的消息</param>
        /// <param name="pushState">消息推送的状态</param>
        /// <returns>统计数据</returns>
        public JsonObject AddReceiveMsgPushStat(JsonObject dictPush, JsonObject dictMsg, AirPushState pushState, string strErrorInfo, int intPackageLength)
        {
            // Returns null when the push has no "msg" key. It returns an empty object when the
            // config switches exclude this state, and otherwise the filled record, which is also
            // stored. retDic is created before the try, so if anything throws partway, the partly
            // filled object is returned but nothing is stored.
            JsonObject retDic = new JsonObject();
            try
            {
                if (!dictPush.ContainsKey("msg"))
                {
                    return null;
                }

                // The record is stored when all push statistics are enabled. It is also stored
                // when the success switch is on and the state is DecryptSuccess or RecvSuceess, or
                // when the failure switch is on and the state is DecryptFail. For example, with
                // only the failure switch on, a RecvSuceess push is not recorded.
                if (AirConfig.Share.EnableSendPushStat ||
                    ((AirConfig.Share.EnableSendSuccesPushStat && (pushState == AirPushState.DecryptSuccess || pushState == AirPushState.RecvSuceess)) ||
                    (AirConfig.Share.EnableSendFailPushStat && pushState == AirPushState.DecryptFail)))//如果启用推送统计，或者配置文件中启用成功的统计，或启用失败的统计
                {
                    // A missing or non-numeric etype leaves intEtype at 0, because TryParse writes
                    // 0 on failure.
                    string strEType = dictMsg.ContainsKey("etype") ? dictMsg["etype"].ToString() : "";
                    int intEtype = 0;
                    int.TryParse(strEType, out intEtype);

                    retDic.Add("key", AirSocket.Shares.GetAcctKey());
                    retDic.Add("device_id", AirSocket.Shares.DeviceID); //pc
                    retDic.Add("account_id", AirSocket.Shares.User.AccountId);
                    retDic.Add("event_type", (int)pushState);//1：接收msg推送 ；2：读取消息成功 ；3：读取消息失败； 11:pingreq
                    retDic.Add("network", 0);//网络状态：0：wifi ； 2：4g ；3：3g ；4：2g
                    retDic.Add("app_ver", Common.GetSoftVersion());
                    retDic.Add("package_size", intPackageLength);//推送报文大小
                    retDic.Add("err_code", 0);
                    retDic.Add("err_info", strErrorInfo);
                    retDic.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                    retDic.Add("wifi_ssid", "");
                    retDic.Add("from", dictMsg.ContainsKey("deviceid") ? dictMsg["deviceid"].ToString() : "");
                    retDic.Add("from_type", "phone");
                    retDic.Add("to", AirSocket.Shares.DeviceID); //pc
                    retDic.Add("to_type", _cntPCType);
                    // mid must be a JsonNumber. Any other value makes the as cast yield null and
                    // .Value throw, which ends in the catch without storing the record.
                    retDic.Add("mid", dictPush.ContainsKey("mid") ? (long)(dictPush["mid"] as JsonNumber).Value : 0);
                    retDic.Add("pub_key", dictMsg.ContainsKey("pkey") ? dictMsg["pkey"].ToString() : "");
                    retDic.Add("bid", dictMsg.ContainsKey("bid") ? dictMsg["bid"].ToString() : "");
                    retDic.Add("etype", intEtype);
                    retDic.Add("ptype", dictMsg.ContainsKey("ptype") ? dictMsg["ptype"].ToString() : "");

                    // Stored as serialized text. AddToStatDB may then start a batch send if the
                    // store has grown past the threshold.
                    AddToStatDB(retDic.ToSaveString());
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddReceiveMsgPushStat", null);
            }

            return retDic;
        }

        /// <summary>
        /// 发送消息到推送的统计数据
        /// </summary>
        /// <param name="dictMsg">推送的消息</param>
        /// <param name="dictBody">消息体</param>
        /// <param name="pushState">消息推送的状态</param>
        public JObject AddSendMsgPushStat(JObject dictMsg, JObject dictBody, AirPushState pushState, string strErrorInfo, int intErrorCode, string strToDeviceID)
        {
            // Same pattern as AddReceiveMsgPushStat, on Newtonsoft JObject. It returns an empty
            // object when the config switches skip this state, and the stored record otherwise.
            // PreSend has its own switch, EnablePreSendSuccesPushStat. A null dictBody throws at
            // its TryGetValue after most fields are set, and the partly filled object is returned
            // without being stored.
            JObject retObj = new JObject();
            try
            {

                if (AirConfig.Share.EnableSendPushStat ||//如果启用推送统计，或者配置文件中启用发送成功的统计，或启用失败的统计
                    ((AirConfig.Share.EnableSendSuccesPushStat && pushState == AirPushState.SendSuccess) ||
                    (AirConfig.Share.EnableSendFailPushStat && pushState == AirPushState.SendFailed) ||
                    (AirConfig.Share.EnablePreSendSuccesPushStat && pushState == AirPushState.PreSend)))
                {
                    // TryGetValue sets the token of a missing key to null, so a missing etype
                    // counts as 0 and the other missing fields are sent as null.
                    JToken jtokenEtype = string.Empty;
                    dictMsg.TryGetValue("etype", out jtokenEtype);

                    int intEtype = 0;
                    int.TryParse(jtokenEtype == null ? "" : jtokenEtype.ToString(), out intEtype);


                    retObj.Add("key", AirSocket.Shares.GetAcctKey());
                    retObj.Add("device_id", AirSocket.Shares.DeviceID);
                    retObj.Add("account_id", AirSocket.Shares.User.AccountId);
                    retObj.Add("event_type", (int)pushState);
                    retObj.Add("network", 0);
                    retObj.Add("app_ver", Common.GetSoftVersion());
                    // package_size is the length of the message's ToString output. Newtonsoft
                    // indents that output, so the count includes whitespace.
                    retObj.Add("package_size", dictMsg.ToString().Length);
                    retObj.Add("err_code", intErrorCode);
                    retObj.Add("err_info", strErrorInfo);
                    retObj.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                    retObj.Add("wifi_ssid", "");
                    retObj.Add("from", AirSocket.Shares.DeviceID);
                    retObj.Add("from_type", "pc");
                    retObj.Add("to", strToDeviceID);
                    retObj.Add("to_type", "phone");
                    // mid is always 0 for sent-message records.
                    retObj.Add("mid", 0);
                    JToken jtokenPubKey = string.Empty;
                    dictBody.TryGetValue("pub_key", out jtokenPubKey);
                    retObj.Add("pub_key", jtokenPubKey);
                    JToken jtokenBid = string.Empty;
                    dictMsg.TryGetValue("bid", out jtokenBid);
                    retObj.Add("bid", jtokenBid);
                    retObj.Add("etype", intEtype);
                    JToken jtokenPType = string.Empty;
                    dictMsg.TryGetValue("ptype", out jtokenPType);
                    retObj.Add("ptype", jtokenPType);

                    // Stored as the text from JObject.ToString. BatchSendPushStat later parses
                    // each stored row with JsonParser.
                    AddToStatDB(retObj.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddSendMsgPushStat", null);
            }

            return retObj;
        }
        #endregion

        #region 统计数据的入库
        /// <summary>
        /// Adds one row and starts a batch thread once the count exceeds PUSH_STAT_SEND_COUNT. With
        /// 20 rows nothing happens, and the 21st row triggers a send. While more than 20 rows
        /// remain, every further row asks for the thread again, and StartPushStatThread skips that
        /// while one is still alive.
        /// </summary>
        private void AddToStatDB(string strJson)
        {
            try
            {
                mPushStatDB.AddRow(strJson);
                if (mPushStatDB.GetCount() > PUSH_STAT_SEND_COUNT)//启动线程，数据发送
                {
                    StartPushStatThread(false);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.AddToStatDB", null);
            }
        }

        /// <summary>
        /// Starts BatchSendPushStat on a new background thread only when IsALiveExt reports no
        /// running batch thread. blnMustSend is passed as the thread argument: true sends whatever
        /// is stored, and false lets the thread recheck the count itself.
        /// </summary>
        public void StartPushStatThread(bool blnMustSend)
        {
            try
            {
                if (!mPushStaThread.IsALiveExt())
                {
                    mPushStaThread = new Thread(BatchSendPushStat);
                    mPushStaThread.Name = "AirDataCollector.StartPushStatThread";
                    mPushStaThread.IsBackground = true;

                    mPushStaThread.Start(blnMustSend);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.StartPushStatThread", null);
            }
        }

        /// <summary>
        /// The argument is read back through ToString and bool.Parse, so a null argument means
        /// false. The whole send holds mAddLocker, so batches run one at a time.
        /// </summary>
        private void BatchSendPushStat(object objIsSend)
        {
            bool blnMustSend = (objIsSend != null && bool.Parse(objIsSend.ToString()));
            lock (mAddLocker)
            {
                try
                {
                    // A non-forced run rechecks the count inside the lock, because an earlier
                    // batch may have sent and deleted rows after this thread was started.
                    if (!blnMustSend)//blnMustSend为真的时候不检查数据库统计条数，直接执行统计发送
                    {
                        if (mPushStatDB.GetCount() <= PUSH_STAT_SEND_COUNT)
                        {
                            return;
                        }
                    }


                    // When blnMustSend is true and the store is empty, this list stays empty and
                    // an empty array is still posted.
                    List<JsonObject> lstStatItems = new List<JsonObject>();
                    DataRow[] rows = mPushStatDB.GetAllRow();
                    List<DataRow> lstStat = new List<DataRow>();
                    foreach (var pushStat in rows)
                    {
                        // At most 100 records go into one request. For example, with 130 rows, 100
                        // are sent and, on success, deleted, leaving 30. Since 30 is above the
                        // threshold, the next AddToStatDB starts another batch.
                        if (lstStatItems.Count == 100) //一次最大统计100条
                            break;

                        String strJson =  pushStat["Json"].ToString();
                        // A row whose JSON parses to null is skipped and left out of lstStat, so
                        // it is never deleted and stays in the store. A row that parses to
                        // something other than a JsonObject makes the cast throw and sends the
                        // whole batch into the catch.
                        JsonObject pushJson = (JsonObject)JsonParser.ParseString(strJson);

                        if (pushJson != null)
                        {
                            lstStatItems.Add(pushJson);
                            lstStat.Add(pushStat);
                        }
                    }

                    //发送成功才删除本次发送的数据
                    if (SendPushStat(lstStatItems))
                    {
                        // Deletes only the rows collected for this request. If the send fails, all
                        // rows stay and are picked up by a later batch.
                        mPushStatDB.DeleteRow(lstStat.ToArray().ToArray());
                    }

                }
                catch (ThreadAbortException)
                {

                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "AirDataCollector.BatchSendPushStat", null);
                }
            }

        }

        #endregion 统计数据的入库

        #region PC开机统计
        /// <summary>
        /// Unpacks an object array of start time (long), usage duration (long) and type, then sends
        /// through the typed overload. A wrong count returns true, so a queue treats it as done. A
        /// failed cast is logged, the fields read so far are kept, the rest stay 0 or empty, and
        /// the send still goes ahead.
        /// </summary>
        public bool SendPCStartUpStat(object objInfo)
        {
            long lngStartUpTime = 0, lngUsingDuration = 0;
            string strType = string.Empty;
            try
            {
                object[] objs = objInfo as object[];
                if (objs == null || objs.Length != 3)
                {
                    Log.Information("SendPCStartUpStat -> para count error");
                    return true; ;
                }


                lngStartUpTime = (long)objs[0];
                lngUsingDuration = (long)objs[1];
                strType = objs[2].ToString();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SendPCStartUpStat_object", null);
            }

            return SendPCStartUpStat(lngStartUpTime, lngUsingDuration, strType);
        }

        /// <summary>
        /// Builds the start-up report as a GET URL and returns IsStatSuccess on the raw reply text,
        /// and any exception returns false. The analytics event is recorded whatever the reply
        /// says.
        /// </summary>
        public bool SendPCStartUpStat(long lngStartUpTime, long lngUsingDuration, string strType)
        {
            try
            {
                DateTime dtStartup = DateTimeHelper.FromMilliseconds((int)lngStartUpTime);
                //非登录状态发送统计会出现userid为空的异常数据
                string acctId = "0";
                // Type "1" and type "2" get their own titles; any other value, including null,
                // gets the third title.
                string title = strType == "1" ? "manual start" :
                    strType == "2" ? "start automatically" :
                    "are still in the running the next day";

                // The account id is replaced only while the socket session is valid; otherwise "0"
                // is sent.
                if (!AirSocket.Shares.Invalid())
                {
                    acctId = AirSocket.Shares.User.AccountId;
                }

                // Fifteen values fill the UrlStartUpStat template by position, so adding or moving
                // one shifts every later placeholder. The date format puts a literal percent sign
                // followed by 20 between the date and the time, so the timestamp arrives with an
                // already URL-encoded space.
                var strUrl = string.Format(AirSetting.UrlStartUpStat,
                    Common.GetMacAddress(),  //1
                    WebHelper.Share.UrlEncode(acctId),  //2
                    AirSocket.Shares.DeviceID,   //3
                    string.Empty,
                    Common.GetIPAddress(),  //4
                    _cntPCType,             //5
                    Common.GetMacOSVersion(),  //6
                    Common.GetSoftVersion(),  //7
                    string.Empty,
                    string.Empty,
                    strType, AirHelper.Device_Type, WebHelper.Share.UrlEncode(Common.GetChannelID()),  //8
                    dtStartup.ToString("yyyy-MM-dd'%'20HH:mm:ss"), //start_time
                    lngUsingDuration.ToString("")  //9
                    );

                // A failed request is not checked on its own; its ToString text goes straight to
                // IsStatSuccess.
                string str = WebHelper.Share.GetString(strUrl).ToString();

                GoogleAnalyticsApi.TrackEvent("SendPCStartUpStat", title, "");
                return JSonHelper.IsStatSuccess(str);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirDataCollector.SendPCStartUpStat", null);
            }
            return false;
        }
        #endregion

        #region 录制屏幕统计

        /// <summary>
        /// Posts the argument, which must be a string despite the object parameter, and returns
        /// IsStatSuccess on the reply. There is no catch, so a wrong argument type or a request
        /// exception reaches the caller.
        /// </summary>
        public bool SendAirMirrorScreenshot(object json)
        {
            var ret = WebHelper.Share.PostStringForJson(AirSetting.UrlAirMirrorScreenshot, (string)json);

            return JSonHelper.IsStatSuccess(ret);
        }

        #endregion 

        #region 拍照统计

        /// <summary>
        /// Same shape as SendAirMirrorScreenshot, posting to the camera statistics URL.
        /// </summary>
        public bool SendAirMirrorCamera(object json)
        {
            var ret = WebHelper.Share.PostStringForJson(AirSetting.UrlAirMirrorCamera, (string)json);

            return JSonHelper.IsStatSuccess(ret);
        }
        #endregion

        #region 登录统计
        /// <summary>
        /// Same shape as SendAirMirrorScreenshot, posting to the new login statistics URL.
        /// </summary>
        public bool SendLoginStat(object json)
        {
            var ret = WebHelper.Share.PostStringForJson(AirSetting.UrlNewLoginStat, (string)json);

            return JSonHelper.IsStatSuccess(ret);
        }
        #endregion

        #region 注册或者登录统计

        /// <summary>
        /// Takes nine strings in this order: type, status, mac, user id, email, device id, IMSI,
        /// IMEI, phone number. It builds the UrlPCStat GET URL and returns IsStatSuccess on the raw
        /// reply. Malformed input and exceptions return true, so they are not retried.
        /// </summary>
        public bool SendPCLoginStat(object objPara)
        {
            bool blnReturn = true;
            try
            {
                if (objPara == null)
                {
                    blnReturn = true;
                    return blnReturn;
                }

                string[] paras = objPara as string[];

                if (paras == null || paras.Length != 9)
                {
                    // These branches only choose which log line explains the rejection; both
                    // return true.
                    if (paras == null)
                    {
                        Log.Information("SendPCLoginStat -> paras error! is null");
                    }
                    else if (paras.Length != 9)
                    {
                        Log.Information("SendPCLoginStat -> paras error! length error");
                    }
                    blnReturn = true;
                    return blnReturn;
                }

                string strType = paras[0];
                string strStatus = paras[1];
                string strMac = paras[2];
                string struid = paras[3];
                string strEmail = paras[4];
                string strDeviceId = paras[5];
                string strIMSI = paras[6];
                string strIMEI = paras[7];
                string strTel = paras[8];

                string strFrom = _cntPCType;
                // Values fill UrlPCStat by position. The MAC address appears twice, once from the
                // caller and once from Common.GetMacAddress.
                string url = string.Format(AirSetting.UrlPCStat,
                    strMac, //mac
                    struid,//id 
                    Common.GetIPAddress(),//ip
                    strFrom,//from类型
                    Common.GetMacOSVersion(),//系统版本
                    Common.GetSoftVersion(),//PC版版本
                    string.Empty, //unlock	解锁状态码。成功为0,失败为其他数值
                    string.Empty,//airmircode AirMirror镜像模式状态码，成功为0,失败为其他数值
                    strType, //登录类型
                    strStatus, //登录状态
                    strEmail,//email
                    AirHelper.Device_Type, //pc类型
                    Common.GetMacAddress(),//mac
                    WebHelper.Share.UrlEncode(strDeviceId),
                    strIMSI,
                    strIMEI,
                    strTel
                );

                string str = WebHelper.Share.GetString(url).ToString();

                blnReturn = JSonHelper.IsStatSuccess(str);

                // The status is parsed only for the analytics value, and a non-numeric status
                // sends 0.
                int status = 0;
                int.TryParse(strStatus, out status);

                //GA统计，只是放在发送成功或者timeout后统计
                GoogleAnalyticsApi.TrackEvent("SendPCLoginStat", "LoginStat", "", status);

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCLoginStat", null);
                blnReturn = true;
            }
            return blnReturn;
        }

        #endregion

        /// <summary>
        /// 链接设备,远程登录
        /// </summary>
        /// <param name="objPara"></param>
        /// <returns></returns>
        public bool SendLinkDeviceStat(object objPara)
        {
            // Needs exactly 13 strings. Encrypts the compact JSON record and posts it. A Code 1
            // reply is decrypted and passed to IsStatSuccess. Any other reply code leaves the
            // result true, so only a reply that fails the check is retried.
            bool blnReturn = true;
            try
            {
                if (objPara == null)
                {
                    blnReturn = true;
                    return blnReturn;
                }

                string[] paras = objPara as string[];

                if (paras == null || paras.Length != 13)
                {
                    Log.Information("SendLinkDeviceStat -> paras error!");
                    blnReturn = true;
                    return blnReturn;
                }


                string strStatus = paras[1];
                string strDuration = paras[2];
                string strIsRemote = paras[3];
                string strData = paras[4];
                string strUid = paras[5];
                string strDeviceID = paras[6];
                string straType = paras[7];
                string strWSStr = paras[8];

                string strAutoConnectType = paras[9];
                string strWakeupErrorCode = paras[10];
                string strToDeviceId = paras[11];
                // Only whether index 12 is empty is sent, never its value.
                string hasgcm = paras[12].IsEmpty() ? "0" : "1";

                JObject objItem = new JObject();
                objItem.Add("account_id", strUid);
                objItem.Add("device_id", strDeviceID);
                objItem.Add("local_ip", Common.GetIPAddress());
                objItem.Add("os", _cntPCType);
                objItem.Add("os_version", Common.GetMacOSVersion());
                objItem.Add("app_version", Common.GetSoftVersion());
                objItem.Add("network", string.Empty);//network 网络状态，iOS以"WF"或"3G"开始，android以"WIFI"或"2G/3G"开始
                objItem.Add("wifi_ssid", string.Empty);
                objItem.Add("type", straType);
                objItem.Add("status", strStatus);
                objItem.Add("connect_time", strDuration);
                objItem.Add("is_remote", strIsRemote);
                objItem.Add("data", strData);
                objItem.Add("device_type", AirHelper.Device_Type);
                objItem.Add("unique_id", AirSocket.Shares.UniqueID);
                objItem.Add("auto_connect_type",strAutoConnectType);//添加 自动重连类型：1.开机启动；2.唤醒机子起来链接，3.网络变化，4，普遍重连，5.第3方应用唤醒
                objItem.Add("wakeup_state", strWakeupErrorCode);//添加 唤醒状态：0，成功，1001.等等
                objItem.Add("to_device_id", strToDeviceId);
                //has_gcm: 0-为空，1-有值            
                objItem.Add("has_gcm", hasgcm);
                // ws_str is included only when strStatus.Compare("1") returns false.
                if (!strStatus.Compare("1"))
                {
                    objItem.Add("ws_str", strWSStr);
                }
                string encodeStr = AirHelper.GetEncryptString(objItem.ToString(Formatting.None));
                string url = string.Format(AirSetting.UrlLinkDeviceStat);
                var tRet = WebHelper.Share.PostDataForTextHtml(url, encodeStr, PUSH_STAT_SEND_COUNT);

                if (tRet.Code == 1)
                {
                    string strResult = AirHelper.GetDecryptString(tRet.ToString());
           
                    // The analytics call that follows parses the type with int.Parse. A
                    // non-numeric type throws there, and the catch replaces this result with true,
                    // so the record is not retried.
                    blnReturn = JSonHelper.IsStatSuccess(strResult);
                }

                //GA统计，只是放在发送成功或者timeout后统计
                GoogleAnalyticsApi.TrackEvent("LinkDeviceStat", ((AirErrorCode)int.Parse(straType)).ToString(), "");

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCStat", null);
                blnReturn = true;
            }
            return blnReturn;
        }

        /// <summary>
        /// Needs exactly nine strings. The encrypted record goes into the UrlErrorCollection GET
        /// URL. A non-empty reply is decrypted and checked, while an empty reply leaves the result
        /// true, so the task is dropped.
        /// </summary>
        public bool SendErrorStat(object objPara)
        {
            bool blnReturn = true;
            try
            {
                if (objPara == null)
                {
                    blnReturn = true;
                    return blnReturn;
                }

                string[] paras = objPara as string[];
                if (paras == null || paras.Length != 9)
                {
                    Log.Information("SendErrorStat -> paras error!");
                    blnReturn = true;
                    return blnReturn;
                }

                string strType = paras[0];
                string strAcctId = paras[2];
                string strDeviceID = paras[3];

                string strMail = paras[5];
                string strCode = paras[6];
                string strClientDesc = paras[7];
                string strServerDesc = paras[8];

                string version = Common.GetSoftVersion();

                JObject objItem = new JObject();
                objItem.Add("mail", strMail);
                objItem.Add("account_id", strAcctId);
                objItem.Add("type", strType);
                objItem.Add("local_ip", Common.GetIPAddress());
                objItem.Add("error_code", strCode);
                objItem.Add("client_err_desc", strClientDesc);
                objItem.Add("server_err_desc", strServerDesc);
                objItem.Add("device_type", AirHelper.Device_Type);
                objItem.Add("device_id", strDeviceID);
                objItem.Add("channel", Common.GetChannelID());
                objItem.Add("network", string.Empty);//network 网络状态，iOS以"WF"或"3G"开始，android以"WIFI"或"2G/3G"开始
                objItem.Add("os_version", Common.GetMacOSVersion());
                objItem.Add("app_version", version);
                objItem.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                objItem.Add("unique_id", AirSocket.Shares.UniqueID);

                string encodeStr = AirHelper.GetEncryptString(objItem.ToString(Formatting.None));

                string url = string.Format(AirSetting.UrlErrorCollection, encodeStr);

                string str = WebHelper.Share.GetString(url).ToString();

                if (!str.IsEmpty())
                {
                    str = AirHelper.GetDecryptString(str);
                    // The error code must parse as an integer for the analytics call that follows.
                    // Otherwise the catch returns true, whatever this check found.
                    blnReturn = JSonHelper.IsStatSuccess(str);
                }

                //GA统计，只是放在发送成功或者timeout后统计
                GoogleAnalyticsApi.TrackEvent("ErrorStat", ((AirErrorCode)int.Parse(strCode)).ToString(), "");

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendErrorStat", null);
                blnReturn = true;
            }
            return blnReturn;
        }

        #region 软件更新
        /// <summary>
        /// 发送软件更新的统计
        /// </summary>
        /// <param name="stepCode">更新步骤代码</param>
        /// <param name="user">用户信息</param>
        /// <param name="strErrDesc">更新步骤错误描述</param>
        public void SendUpdateStat(UpdateSoftStatEnum stepCode, AirUser user, string strErrDesc, string softVersion = "")
        {
            // Update reports go through SendDeviceOpStat with blnIsUpdate true, so they run once
            // on their own thread instead of on the retrying queue. No device is passed, so the
            // phone fields are empty and the root and addon fields are "-1". The description falls
            // back to the step's enum name when strErrDesc is empty.
            SendDeviceOpStat(AirDeviceOpStatEnum.SoftUpdate, false, (int)stepCode, user, null, (strErrDesc.IsEmpty() ?
                stepCode.ToString() : strErrDesc), false, true, softVersion);
        }
        #endregion

        #region 设备操作
        /// <summary>
        /// 发送多种设备操作的统计
        /// </summary>
        /// <param name="deviceOpStat">设备操作的类型</param>
        /// <param name="blnResult">设备操作结果</param>
        /// <param name="user">用户信息</param>
        /// <param name="dev">设备操作的手机信息</param>
        /// <param name="strErrDesc">操作的错误描述</param>
        /// <param name="blnIsRemote">是否是远程连接</param>
        public void SendDeviceOpStat(AirDeviceOpStatEnum deviceOpStat, bool blnResult, int stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, bool blnIsUpdate = false, string softVersion = "")
        {
            {
                string strStatus = blnResult ? "1" : "0";
                string strIsRemote = blnIsRemote ? "1" : "0";

                string strPhoneDeviceId = string.Empty;
                string strPhoneModel = string.Empty;
                string strPhoneVersion = string.Empty;
                string strSdkVersion = string.Empty;

                // Defaults used when no user or device is given: user id "0", empty account and
                // phone fields, and "-1" for root and addon state.
                string struserid = "0";
                string struser = string.Empty;

                string isRootValue = "-1";
                string strAddon = "-1";
                string manufacturer = "";

                if (dev != null)
                {
                    strPhoneDeviceId = dev.DeviceID;
                    strPhoneModel = dev.Model;
                    strPhoneVersion = dev.AppVersion;
                    strSdkVersion = dev.SDKApiLevel;
                    isRootValue = ((int)dev.RootState).ToString();

                    // Addon state, checked in this order: addon switched on gives "3", addon
                    // supported gives "1", rooted gives "0", and otherwise "2". A rooted phone
                    // with addon support therefore reports "1".
                    strAddon = dev.AirMirror.Addon_StatusIsOn
                    ? "3"
                    : dev.AirMirror.HasSupportAddon
                    ? "1"
                    : dev.IsRoot
                        ? "0"
                        : "2";
                    manufacturer = dev.Manufacturer;
                }

                if (user != null)
                {
                    struserid = user.AccountId;
                    struser = user.Account;
                }

                // Fifteen values in the order SendDeviceOpStat(object) reads them by index.
                // softVersion at index 13 and manufacturer at index 14 are optional there.
                string[] paras = new string[15]{
                    ((int)deviceOpStat).ToString(),
                    strStatus,
                    struserid,
                    strPhoneModel,
                    strPhoneDeviceId,
                    struser,
                    stepCode.ToString(),
                    strErrDesc,
                    strIsRemote,
                    strSdkVersion,
                    strPhoneVersion,
                    isRootValue,
                    strAddon,
                    softVersion,//mac pc 软件版本 update 时使用
                    manufacturer
                };

                // Update reports start at once on a ThreadManager thread and get a single attempt,
                // even if the handler returns false. All other reports are queued with retries.
                if (blnIsUpdate)
                {
                    var thd = ThreadManager.Shares.Start("AirSocket.SendDeviceOpStat", () =>
                    {
                        SendDeviceOpStat(paras);
                    });
                }
                else
                {
                    AddTask(SendDeviceOpStat, paras);
                }
            }
        }

        /// <summary>
        /// Requires at least 13 strings; the 14th and 15th are optional. Encrypts the compact JSON
        /// into the UrlPhoneOpStat GET URL, sending the session token only while the session is
        /// valid. A non-empty reply is decrypted and checked. An empty reply or any exception
        /// returns true.
        /// </summary>
        public bool SendDeviceOpStat(object objPara)
        {

            bool blnReturn = true;
            try
            {
                if (objPara == null)
                {
                    blnReturn = true;
                    return blnReturn;
                }

                string[] paras = objPara as string[];

                if (paras == null || paras.Length < 13)
                {
                    Log.Information("SendDeviceOpStat -> paras error!");
                    blnReturn = true;
                    return blnReturn;
                }
                string strType = paras[0];
                string strStatus = paras[1];
                string struserid = paras[2];
                string strPhoneModel = paras[3];
                string strPhoneDeviceId = paras[4];
                string struser = paras[5];
                string strStepCode = paras[6];
                string strErrDesc = paras[7];
                string strIsRemote = paras[8];
                string strSdkVersion = paras[9];
                string strPhoneVersion = paras[10];
                string isRoot = paras[11];
                string strRootOrPlatform = paras[12];//vnc_type
                string softVersion = "";
                string manufacturer = "";
                if (paras.Length > 13)
                {
                    softVersion = paras[13];
                }

                if (paras.Length > 14)
                {
                    manufacturer = paras[14];
                }

                // An empty or missing version falls back to the running software version.
                if (softVersion.IsEmpty())
                {
                    softVersion = Common.GetSoftVersion();
                }

                JObject itemObj = new JObject();
                itemObj.Add("mail", struser);
                itemObj.Add("account_id", struserid);
                itemObj.Add("type", strType);
                itemObj.Add("status", strStatus);
                itemObj.Add("local_ip", Common.GetIPAddress());
                itemObj.Add("step_code", strStepCode);
                itemObj.Add("err_desc", strErrDesc);
                itemObj.Add("is_remote", strIsRemote);
                itemObj.Add("pc_os_version", Common.GetMacOSVersion());
                itemObj.Add("pc_app_version", softVersion);
                itemObj.Add("pc_mac", Common.GetMacAddress());
                itemObj.Add("device_type", AirHelper.Device_Type);
                itemObj.Add("phone_model", strPhoneModel);
                itemObj.Add("phone_device_id", strPhoneDeviceId);
                itemObj.Add("phone_os_version", strSdkVersion);
                itemObj.Add("phone_app_version", strPhoneVersion);
                itemObj.Add("addon_version", string.Empty);
                itemObj.Add("event_time", DateTimeHelper.CurrentUnixSeconds);//时间 "event_time":1387465394
                itemObj.Add("is_root", isRoot);
                itemObj.Add("vnc_type", strRootOrPlatform);
                itemObj.Add("manu", manufacturer);

                string data = itemObj.ToString(Formatting.None);

                string encodeStr = AirHelper.GetEncryptString(data);

                string sessionToken = string.Empty;
                if (!AirSocket.Shares.Invalid())
                {
                    sessionToken = AirSocket.Shares.User.SessionToken;
                }

                string url = string.Format(AirSetting.UrlPhoneOpStat, encodeStr);
                string str = WebHelper.Share.GetString(url, sessionToken).ToString();

                if (!str.IsEmpty())
                {
                    str = AirHelper.GetDecryptString(str);
                    blnReturn = JSonHelper.IsStatSuccess(str);
                }

                Log.Debug("SendDeviceOpStat->{0},result={1}", data, str);

                //GA统计，只是放在发送成功或者timeout后统计

                string strTitle = strType;
                // Maps known type codes to readable analytics titles; other codes are used as they
                // are.
                switch (strType)
                {
                    case "1":
                        strTitle = "AirMirror";
                        break;
                    case "2":
                        strTitle = "SMS";
                        break;
                    case "4":
                        strTitle = "Mail";
                        break;
                    case "5":
                        strTitle = "SoftUpdate";
                        break;
                    case "8":
                        strTitle = "AirIME";
                        break;
                    case "9":
                        strTitle = "airmirror webrtc";
                        break;
                }


                // strStepCode must parse as an integer. A non-numeric value throws after the
                // request, and the catch returns true.
                GoogleAnalyticsApi.TrackEvent(string.Format("DeviceOpStat-{0}", strTitle), ((AirErrorCode)int.Parse(strStepCode)).ToString(), "");

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendDeviceOpStat", null);
                blnReturn = true;
            }

            return blnReturn;
        }

        /// <param name="fromType"> fromtype 1:SDK PC 2:SDK AC 3:WEB FileTube 4:WEB AOC 5:WEB WebTransfer 6:WEB ShareMobilePhone 7:Garrovik PC 8:Garrovik AC 9:Garrovik Mac</param>
        public void SendAirCloudStat(AirCloudStatEnum stepCode, AirUser user, AirDevice dev, string strErrDesc, bool blnIsRemote, int fromType)
        {
            {
                // Builds a cloud statistic with type fixed to "10" and status fixed to "1", then
                // queues it. With no device, the root and addon fields are "-1". With a device,
                // addon is "1" or "0" from HasSupportAddon.
                string strIsRemote = blnIsRemote ? "1" : "0";

                string strPhoneDeviceId = string.Empty;
                string strPhoneModel = string.Empty;
                string strPhoneVersion = string.Empty;
                string strSdkVersion = string.Empty;

                string struserid = "0";
                string struser = string.Empty;


                // Taken from user.DeviceID and placed at index 14, which the sender writes out as
                // pc_device_id.
                string phoneDeviceId = string.Empty;

                string isRootValue = "-1";
                string isSupportedAddon = "-1";

                if (dev != null)
                {
                    strPhoneDeviceId = dev.DeviceID;
                    strPhoneModel = dev.Model;
                    strPhoneVersion = dev.AppVersion;
                    strSdkVersion = dev.SDKApiLevel;
                    isRootValue = ((int)dev.RootState).ToString();
                    if (dev.AirMirror.HasSupportAddon)
                    {
                        isSupportedAddon = "1";
                    }
                    else
                    {
                        isSupportedAddon = "0";
                    }

                }

                if (user != null)
                {
                    struserid = user.AccountId;
                    struser = user.Account;
                    phoneDeviceId = user.DeviceID;
                }


                // Sixteen values that the sender reads by indexes 0 to 15. The unique id is
                // captured here, when the task is queued, not at send time.
                string[] paras = new string[] { 
                    "10",
                    "1",
                    struserid,
                    strPhoneModel,
                    strPhoneDeviceId,
                    struser,
                    ((int)stepCode).ToString(),
                    strErrDesc,
                    strIsRemote,
                    strSdkVersion,
                    strPhoneVersion,
                    AirSocket.Shares.UniqueID,
                    isRootValue,
                    isSupportedAddon,
                    phoneDeviceId,
                    fromType.ToString()
                };

                AddTask(SendAirCloudStat, paras);
            }

        }

        /// <summary>
        /// Needs at least 16 strings. Sends the record encrypted in the UrlAirCloudStat GET URL. A
        /// non-empty reply is decrypted and checked, and an empty one leaves true. Exceptions are
        /// logged and return true.
        /// </summary>
        public bool SendAirCloudStat(object objPara)
        {
            bool blnReturn = true;
            try
            {
                if (objPara == null)
                { 
                    blnReturn = true;
                    return blnReturn;
                }

                string[] paras = objPara as string[];
                if (paras == null || paras.Length < 16)
                {
                    Log.Warning("SendPCStat paras error!");
                    blnReturn = true;
                    return blnReturn;
                }

                string strType = paras[0];
                string strStatus = paras[1];
                string strUserId = paras[2];
                string strPhoneModel = paras[3];
                string strPhoneDeviceId = paras[4];
                string strMail = paras[5];
                string strStepCode = paras[6];
                string strErrDesc = paras[7];         //成功 “”。失败则填写错误的描述
                string strIsRemote = paras[8];
                string strSdkVersion = paras[9];
                string strPhoneVersion = paras[10];
                string unique_id = paras[11];
                string iRootValue = paras[12];
                string strIsSupportedAddon = paras[13];
                string strPCDeviceId = paras[14];
                string from_type = paras[15];

                JsonObject itemObj = new JsonObject();
                itemObj.Add("mail", strMail);
                itemObj.Add("account_id", strUserId);
                itemObj.Add("type", strType);
                itemObj.Add("status", strStatus);
                itemObj.Add("local_ip", Common.GetIPAddress());
                itemObj.Add("step_code", strStepCode);
                itemObj.Add("desc", strErrDesc);
                itemObj.Add("is_remote", strIsRemote);
                itemObj.Add("pc_os_version", Common.GetMacOSVersion());
                itemObj.Add("pc_app_version", Common.GetSoftVersion());
                itemObj.Add("pc_mac", Common.GetMacAddress());
                itemObj.Add("device_type", AirHelper.Device_Type);
                itemObj.Add("phone_model", strPhoneModel);
                itemObj.Add("phone_device_id", strPhoneDeviceId);
                itemObj.Add("phone_os_version", strSdkVersion);
                itemObj.Add("phone_app_version", strPhoneVersion);
                itemObj.Add("addon_version", string.Empty);
                itemObj.Add("event_time", DateTimeHelper.CurrentUnixSeconds);
                itemObj.Add("unique_id", unique_id);
                itemObj.Add("is_root", iRootValue);
                // vnc_type here carries the addon-support flag from index 13.
                itemObj.Add("vnc_type", strIsSupportedAddon);
                itemObj.Add("pc_device_id", strPCDeviceId);
                itemObj.Add("from_type", from_type);

                string encodeStr = AirHelper.GetEncryptString(itemObj.ToSaveString());
                string url = string.Format(AirSetting.UrlAirCloudStat, encodeStr);
                string str = WebHelper.Share.GetString(url, 30, "", false).ToString();
                if (str.IsNotEmpty()) { 
                    str = AirHelper.GetDecryptString(str);
                    blnReturn = JSonHelper.IsStatSuccess(str);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "Airsocket.SendErrorStat");
                blnReturn = true;
            }

            return blnReturn;
        }
        #endregion

        #region AirIME
        /// <summary>
        /// Packs thirteen values, with the remote flag at index 6 directly after the account. This
        /// array has no step code or description slot, so its indexes differ from the
        /// device-operation array.
        /// </summary>
        public void SendAirIMEStat(string strType, bool blnResult, AirUser user, AirDevice dev, bool blnIsRemote, string strStartId, string strDuration)
        {
            string strStatus = blnResult ? "1" : "0";
            string strIsRemote = blnIsRemote ? "1" : "0";

            string strPhoneDeviceId = string.Empty;
            string strPhoneModel = string.Empty;
            string strPhoneVersion = string.Empty;
            string strSdkVersion = string.Empty;

            string struserid = "0";
            string struser = string.Empty;
            string isRootValue = "-1";
            string strAddon = "-1";

            if (dev != null)
            {
                strPhoneDeviceId = dev.DeviceID;
                strPhoneModel = dev.Model;
                strPhoneVersion = dev.AppVersion;
                strSdkVersion = dev.SDKApiLevel;
                isRootValue = ((int)dev.RootState).ToString();
                strAddon = dev.AirMirror.HasSupportAddon ? "1" : "0";
            }

            if (user != null)
            {
                struserid = user.AccountId;
                struser = user.Account;
            }

            string[] paras = new string[] { 
                strType,
                strStatus,
                struserid,
                strPhoneModel,
                strPhoneDeviceId,
                struser,

                strIsRemote,
                strSdkVersion,
                strPhoneVersion,
                isRootValue,
                strAddon,
                strStartId,
                strDuration
            };

            AddTask(SendAirIMEStat, paras);
        }

        /// <summary>
        /// Needs exactly 13 strings. Sends the encrypted record in the UrlAirIMEStat GET URL, with
        /// the session token when the session is valid. A non-empty reply is decrypted and checked.
        /// Empty replies and exceptions return true.
        /// </summary>
        public bool SendAirIMEStat(object objPara)
        {
            bool blnReturn = true;
            try
            {
                if (objPara == null)
                {
                    blnReturn = true;
                    return blnReturn;
                }

                string[] paras = objPara as string[];
                if (paras == null || paras.Length != 13)
                {
                    Log.Information("SendAirIMEStat -> paras error!");
                    blnReturn = true;
                    return blnReturn;
                }
                string strType = paras[0];
                string strStatus = paras[1];
                string struserid = paras[2];
                string strPhoneModel = paras[3];
                string strPhoneDeviceId = paras[4];
                string struser = paras[5];

                string strIsRemote = paras[6];
                string strSdkVersion = paras[7];
                string strPhoneVersion = paras[8];
                string isRootValue = paras[9];
                string strAddon = paras[10];
                string strStartId = paras[11];
                string strDuration = paras[12];

                JObject itemObj = new JObject();
                // The PC device id is read at send time, not when the task was queued.
                itemObj.Add("pc_device_id", AirSocket.Shares.DeviceID);
                itemObj.Add("mail", struser);
                itemObj.Add("account_id", struserid);
                itemObj.Add("type", strType);
                itemObj.Add("status", strStatus);
                itemObj.Add("local_ip", Common.GetIPAddress());
                itemObj.Add("is_remote", strIsRemote);
                itemObj.Add("pc_os_version", Common.GetMacOSVersion());
                itemObj.Add("pc_app_version", Common.GetSoftVersion());
                itemObj.Add("pc_mac", Common.GetMacAddress());
                itemObj.Add("device_type", AirHelper.Device_Type);
                itemObj.Add("phone_model", strPhoneModel);
                itemObj.Add("phone_device_id", strPhoneDeviceId);
                itemObj.Add("phone_os_version", strSdkVersion);
                itemObj.Add("phone_app_version", strPhoneVersion);
                itemObj.Add("event_time", DateTimeHelper.CurrentUnixSeconds);//时间 "event_time":1387465394
                itemObj.Add("is_root", isRootValue);
                itemObj.Add("vnc_type", strAddon);
                itemObj.Add("start_id", strStartId);
                itemObj.Add("duration", strDuration);

                string data = itemObj.ToString(Formatting.None);

                string encodeStr = AirHelper.GetEncryptString(data);

                string sessionToken = string.Empty;
                if (!AirSocket.Shares.Invalid())
                {
                    sessionToken = AirSocket.Shares.User.SessionToken;
                }

                string url = string.Format(AirSetting.UrlAirIMEStat, encodeStr);
                string str = WebHelper.Share.GetString(url, sessionToken).ToString();

                if (!str.IsEmpty())
                {
                    str = AirHelper.GetDecryptString(str);
                    blnReturn = JSonHelper.IsStatSuccess(str);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendAirIMEStat", null);
                blnReturn = true;
            }

            return blnReturn;
        }
        #endregion

        #region Log
        /// <summary>
        /// The sender reads model and level back with (int) casts and the event time with a (long)
        /// cast, so these positions must keep those types.
        /// </summary>
        public void SendPCLogStat(string strContent, string strAccountID, string strDeviceID, AirModelKey model, AirLogLevel level, string strFunctionName, long lngEventTime)
        {
            object[] objs = new object[] { strContent, strAccountID, strDeviceID, model, level, strFunctionName, lngEventTime };
            AddTask(SendPCLogStat, objs);
        }

        /// <summary>
        /// Sends one log line as a one-element encrypted JSON array. A Code 1 reply is decrypted
        /// and checked, while any other code leaves true. Exceptions, including failed casts,
        /// return true.
        /// </summary>
        private bool SendPCLogStat(object objPara)
        {
            bool blnReturn = true;
            try
            {
                if (objPara == null)
                {
                    blnReturn = true;
                    return blnReturn;
                }

                object[] objs = objPara as object[];
                if (objs == null || objs.Length != 7)
                {
                    Log.Information("SendPCLogStat -> paras error!");
                    blnReturn = true;
                    return blnReturn;
                }

                string strContent = objs[0].ToString();
                string strAccountID = objs[1].ToString();
                string strDeviceID = objs[2].ToString();
                int intModel = (int)objs[3];
                int intLevel = (int)objs[4];
                string strFunctionName = objs[5].ToString();
                long lngEventTime = (long)objs[6];

                // An event time of 0 is replaced with the current time.
                if (lngEventTime == 0)
                {
                    lngEventTime = DateTimeHelper.CurrentUnixSeconds;
                }

                JsonObject jsonObj = new JsonObject();
                jsonObj.Add("account_id", strAccountID);
                jsonObj.Add("device_id", strDeviceID);
                jsonObj.Add("os", Common.GetMacOSVersion());
                jsonObj.Add("app_version", Common.GetSoftVersion());
                jsonObj.Add("content", strContent);
                jsonObj.Add("model", intModel);
                jsonObj.Add("device_type", 3);
                jsonObj.Add("unique_id", AirSocket.Shares.UniqueID);
                jsonObj.Add("event_time", lngEventTime);
                jsonObj.Add("level", intLevel);
                jsonObj.Add("function_name", strFunctionName);

                JsonArray jsonArray = new JsonArray();
                jsonArray.Add(jsonObj);

                string strEncryptValue = AirHelper.GetEncryptString(jsonArray.ToSaveString());
                string url = AirSetting.UrlLog;
                var tRet = WebHelper.Share.PostDataForTextHtml(url, strEncryptValue, PUSH_STAT_SEND_COUNT);
                if (tRet.Code == 1)
                {
                    blnReturn = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(tRet.ToString()));

                    // Crashed.dat is removed only after a successful send. A failed or non-Code 1
                    // send leaves the file in place.
                    if (blnReturn)
                    {
                        Path.Combine(Folder.DocumentFolder, "Crashed.dat").DeleteFile();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendPCStat", null);
                blnReturn = true;
            }

            return blnReturn;
        }
        #endregion

        #region 单例以及于初始化数据
        /// <summary>
        /// Created on the first access of Instance, and stays null if the constructor throws.
        /// </summary>
        private static AirDataCollector mInstance = null;
        private static object mInstanceLocker = new object();
        private AirDataCollector()
        {
        }

        /// <summary>
        /// Each access takes mInstanceLocker, so only one instance is made. If construction throws,
        /// the error is logged, null is returned, and the next access tries again.
        /// </summary>
        public static AirDataCollector Instance
        {
            get
            {
                lock (mInstanceLocker)
                {
                    if (mInstance == null)
                    {
                        try
                        {
                            mInstance = new AirDataCollector();

                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "AirSocket.GetInstance()", null);
                        }
                    }
                }
                return mInstance;
            }
        }
        #endregion

        /// <summary>
        /// Push batch thread. It is null until the first batch, and StartPushStatThread replaces it
        /// only when IsALiveExt reports it is not alive.
        /// </summary>
        private Thread mPushStaThread; //发送推送的统计

    }
}
