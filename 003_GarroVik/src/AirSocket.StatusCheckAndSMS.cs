/*
 * Part of AirSocket that tracks the account's devices and nearby devices and carries SMS traffic
 * to and from a phone. init hooks network events and starts pasteboard polling; checkDeviceStatus
 * reconciles the device list with a status reply, and a timer-driven worker pass probes nearby
 * devices every 10 seconds while Nearby mode is on. The SMS methods format a command, send it
 * through GetDataFromPhone, unwrap the reply with JSonHelper.GetJsonContent and turn it into
 * groups, messages, callbacks or a notification. The fetch methods share
 * AirConfig.Shares.SearchSMSTimeCount, which scales their request parameters and grows when a
 * phone that is not offline returns empty content.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Serilog;
using Newtonsoft.Json.Linq;
using System.Text;
using GarroVik;
using Foundation;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        #region constructor

        /// <summary>
        /// Wires this instance to network reachability changes and starts pasteboard polling.
        /// </summary>
        void init()
        {
            Log.Debug("MBProgressHUD show nosalePCFlag");
            //Nearby
            SCNetworkReachability.Shares.NetworkConnectChange -= OnNetworkConnectivityChanged;
            // Each handler is removed before it is added, so calling init more than once still
            // leaves one subscription per event instead of stacking duplicates.
            SCNetworkReachability.Shares.NetworkConnectChange += OnNetworkConnectivityChanged;
            SCNetworkReachability.Shares.IpAddressChanged -= OnLocalIPAddressChanged;
            SCNetworkReachability.Shares.IpAddressChanged += OnLocalIPAddressChanged;

            // The watcher takes the pasteboard only when it is made on the main thread, and this runs on
            // the login thread.
            invoker.BeginInvokeOnMainThread(() => PasteboardWatcher.ShareWatcher.StartPolling(this));
        }

        #endregion



        #region Socket

        void refreshUserFile()
        {
            // Does nothing when the field is null; otherwise it passes null as the only argument.
            DgkBzU7APgZ?.GetDataFlow(null);
        }

        void checkDeviceStatus()
        {
            // An empty reply is taken to mean the status could not be read, and is handled by the
            // else branch rather than treated as "no devices".
            var result = getDeviceStatus();
            if (result.IsNotEmpty())
            {
                JsonObject obj = JsonParser.ParseString(result);
                // A reply without a Devices key, or with no logged-in user, leaves UserDevices and
                // every device's flags untouched.
                if (obj != null && obj.ContainsKey("Devices") && user != null)
                {

                    // The current UserDevices list is passed in along with the account id, and the
                    // result becomes the new device list.
                    var newDevices = AirDevice.Convert(user?.AccountId ?? "", UserDevices, obj["Devices"] as JsonArray);
                    // Iterates a snapshot of the old list, since entries are disposed inside the
                    // loop and the list is replaced right after it.
                    foreach (var item in UserDevices.ToArray())
                    {
                        // Every previously known device loses its new-device flag, whether or not
                        // it is still present.
                        item.IsNewDevice = false;
                        // A device missing from the new list counts as unbound: the unbind event
                        // is posted and logged before the object is disposed, so subscribers still
                        // see a live device.
                        if (!newDevices.Exists(a => a.IsSameDevice(item)))
                        {
                            EventBus.Shares.Post(new UnbindDeviceEventArgs(item));
                            Log.Information("[Status] Unbind:{0}", item.Info);
                            item.Dispose();
                        }
                    }

                    // The dictionary is rebuilt from newDevices before UserDevices itself is
                    // swapped, and the DeviceChanged callback comes last, after both are updated.
                    refreshUserDeviceDic(newDevices);

                    UserDevices = newDevices;
                    OnCallBack(AirMsgType.DeviceChanged, newDevices);
                }
            }
            else
            {
                foreach (var item in UserDevices.ToArray())
                {
                    // When no status could be read, devices are kept in the list but marked not
                    // alive, so they stay bound until a later reply says otherwise.
                    item.IsAlive = false;
                }
            }
        }

        private void NotifyEndRefreshDevices()
        {
            // Sends EndRefreshDevices with no payload.
            OnCallBack(AirMsgType.EndRefreshDevices, null);
        }

        /// <summary>
        /// Handler for the Bonjour timer.
        /// </summary>
        void TimerTestCallback(NSTimer timer)
        {
            // Ticks from any timer other than the one currently stored in BonjourTimer are ignored.
            if (!timer.Equals(BonjourTimer))
            {
                // A replaced or stale timer can still fire once; returning here keeps it from
                // starting a second check pass.
                return;
            }

            RunCheckTask();
        }

        /// <summary>
        /// The nearby-device check runs on a worker thread, since it probes each device.
        /// </summary>
        void RunCheckTask()
        {
            // The thread is started under the name "NearbyDeviceCheck" and runs CheckTask once.
            ThreadManager.Shares.Start("NearbyDeviceCheck", CheckTask);
        }

        /// <summary>
        /// One probe pass over the nearby devices, followed by scheduling the next pass.
        /// </summary>
        void CheckTask()
        {
            // Works on a snapshot so NearbyDevices can change during the slow network probes
            // without breaking the loop.
            var arrayClone = NearbyDevices.ToArray();
            foreach (var dev in arrayClone)
            {
                var item = dev;
                // Re-checked before each device, so switching away from Nearby mode ends the pass
                // at once instead of probing the remaining devices.
                if (AirConfig.Shares.NearbyShowState != NearbyShowEnum.Nearby)
                {
                    break;
                }
                // The device is looked up again in the live list; one removed since the snapshot
                // was taken is skipped.
                var find = NearbyDevices.Find(a => a.IsSameDevice(item));
                if (find != null)
                {
                    // Devices already disconnected, or busy transferring a file, are not probed,
                    // so an active transfer is never marked as gone.
                    if (find.DisConnected || find.IsTransFile)
                    {
                        Console.WriteLine("find.DisConnected:{0} find.IsTransFile:{1}  name:{2}", find.DisConnected, find.IsTransFile, find.Name);
                        continue;
                    }

                    // A failed probe marks the device disconnected, stamps the time in Unix
                    // seconds and raises NearbyDeviceRemove.
                    if (!find.CheckNearbyConnectStatus("CheckNearbyDeviceConnect"))
                    {
                        Console.WriteLine("find.checkNearbyConnectStatus():{0} ip:{1}", find.Name, find.NetOption.IPAddress);
                        find.DisConnected = true;
                        find.Timestamp = DateTimeHelper.CurrentUnixSeconds;
                        OnCallBack(AirMsgType.NearbyDeviceRemove, find);
                        // Any earlier entry for the same device is removed before adding, so
                        // RemoveNearbyDevices holds at most one entry per device, always the
                        // latest.
                        RemoveNearbyDevices.RemoveAll(a => a.IsSameDevice(find));
                        RemoveNearbyDevices.Add(find);
                    }
                }
            }

            // Only the references in this local copy are cleared; the devices themselves stay in
            // NearbyDevices.
            Array.Clear(arrayClone, 0, arrayClone.Length);
            arrayClone = null;
            // The next check is scheduled only after this pass ends and only while still in Nearby
            // mode, so passes never overlap. Leaving Nearby, or StopBoujour, stops the cycle.
            if (AirConfig.Shares.NearbyShowState == NearbyShowEnum.Nearby)
            {
                // Scheduled timers attach to the run loop of the calling thread, so the timer is
                // created on the main thread rather than on this worker thread.
                invoker.InvokeOnMainThread(delegate
                {
                    // With no browser, no timer is created and the 10-second cycle stops until
                    // something else calls RunCheckTask.
                    if (MyBrowser == null)
                    {
                        return;
                    }
                    // The new timer is stored in BonjourTimer, which is what TimerTestCallback
                    // compares against; its own callback goes straight to RunCheckTask.
                    BonjourTimer = NSTimer.CreateScheduledTimer(10, delegate (NSTimer obj)
                    {
                        RunCheckTask();
                    });
                });
            }

        }

        /// <summary>
        /// 是不是当前设备
        /// </summary>
        bool IsCurrentDevice(AirDevice a)
        {
            //对于系统设备过滤，过滤自己，多点登录并且当前是自己的帐号自己设备
            return LocalizationExtensions.Compare(a.DeviceID, DeviceID) ||
                   LocalizationExtensions.Compare(a.AccountId, user?.AccountId);
        }

        /// <summary>
        /// Calls RefreshDeviceStatus after 120 seconds; the timer is not kept, so it cannot be
        /// cancelled from here.
        /// </summary>
        void ScheduleStatusCheck()
        {
            NSTimer.CreateScheduledTimer(120, delegate (NSTimer obj)
            {
                RefreshDeviceStatus();
            });
        }

        /// <summary>
        /// Same 120-second delay and target as ScheduleStatusCheck.
        /// </summary>
        void ScheduleStatusRecheck()
        {
            NSTimer.CreateScheduledTimer(120, delegate (NSTimer obj)
            {
                RefreshDeviceStatus();
            });
        }

        #endregion

        #region SMS

        /// <summary>
        /// Deletes one message by id; the int from sendDataWithParamForSMSOP is returned unchanged.
        /// </summary>
        public int DeleteSMSMessage(AirDevice dev, int mId)
        {
            int iReturnValue = sendDataWithParamForSMSOP(dev, string.Format(SeldeVia.AirPhoneInterface.URL_DELETE_MESSAGE, mId));
            return iReturnValue;
        }


        /// <summary>
        /// Deletes several messages in one request by sending their ids as a single comma-separated
        /// list.
        /// </summary>
        public int DeleteSMSMessageList(AirDevice dev, string[] mIds)
        {
            string ids = String.Empty;
            // Commas go only between ids: {"3","7","9"} gives "3,7,9", one id gives just that id,
            // and an empty array gives an empty string.
            for (int i = 0; i < mIds.Length; i++)
            {
                ids += mIds[i];
                if (i < mIds.Length - 1)
                {
                    ids += ",";
                }
            }
            int iReturnValue = sendDataWithParamForSMSOP(dev, string.Format(SeldeVia.AirPhoneInterface.URL_DELETE_MESSAGE_LIST, ids));
            return iReturnValue;
        }


        /// <summary>
        /// Fetches SMS conversation groups from the phone; on any failure it still returns a
        /// non-null, possibly empty AirSMSGroups.
        /// </summary>
        public AirSMSGroups GetSMSGroups(AirDevice dev, int inCount, long longTime)
        {
            AirSMSGroups arrSMSGroups = new AirSMSGroups(dev);

            try
            {
                // Both request parameters grow with SearchSMSTimeCount: a count of 3 gives 15 and
                // 30, and each empty reply below raises them for later calls.
                int iCount = AirConfig.Shares.SearchSMSTimeCount * 5;
                int msLong = AirConfig.Shares.SearchSMSTimeCount * 10;

                // The time sent is one less than longTime, so with longTime 1000 the request
                // carries 999.
                string strCommand = string.Format(SeldeVia.AirPhoneInterface.URL_GET_SMSGROUP, inCount, (longTime - 1));
                ExecuteResult er = GetDataFromPhone(dev, strCommand, iCount, msLong);

                // Code 1 is the only result that gets parsed; any other code is logged and passed
                // through in Code.
                if (er.Code == 1)
                {
                    string strOriginalStr = er.ToString();
                    strOriginalStr = JSonHelper.GetJsonContent(strOriginalStr, dev);
                    if (!string.IsNullOrEmpty(strOriginalStr))
                    {
                        var obj = JsonParser.ParseJson(strOriginalStr);
                        if (obj != null && obj.JsonTypeCode == JsonTypeCode.Object)
                        {
                            var jsonObj = obj as JsonObject;
                            // Recreated here, so a reply that parses but has no Object array
                            // yields an empty, sorted group set.
                            arrSMSGroups = new AirSMSGroups(dev);
                            if (jsonObj.ContainsKey("Object"))
                            {
                                var objectGroups = jsonObj["Object"];
                                if (objectGroups.JsonTypeCode == JsonTypeCode.Array)
                                {
                                    foreach (IJsonType item in objectGroups as JsonArray)
                                    {
                                        if (item.JsonTypeCode != JsonTypeCode.Object)
                                        {
                                            continue;
                                        }

                                        var tmpGroup = AirSMSGroup.Parse(item as JsonObject);
                                        // Groups are matched with Equals among the groups already
                                        // collected from this same reply, so repeated entries are
                                        // merged into the first one.
                                        var findGroup = arrSMSGroups.Groups.Find(a => a.Equals(tmpGroup));
                                        if (findGroup != null)
                                        {
                                            findGroup.Update(tmpGroup);
                                        }
                                        else
                                        {
                                            findGroup = tmpGroup;
                                        }

                                        // For devices where this check holds, unread counts are
                                        // zeroed on every group, merged or new.
                                        if (AirHelper.IsEqualOrGreaterAndroid4x4(dev))
                                        {
                                            findGroup.UnReadMessageCount = 0;
                                        }

                                        // A group seen for the first time is added; a duplicate
                                        // has already been merged into the kept group, so its
                                        // parsed copy is disposed.
                                        if (ReferenceEquals(findGroup, tmpGroup))
                                        {
                                            arrSMSGroups.Groups.Add(findGroup);
                                        }
                                        else
                                        {
                                            tmpGroup.Dispose();
                                        }
                                    }
                                }
                            }
                            // Sorting is done once, after all groups are merged.
                            arrSMSGroups.SortAscByMaxTimestamp();
                        }
                    }
                    else
                    {
                        // 当手机处理宕机的情况
                        if (dev.Status != AirDeviceStatus.OffLine)
                        {
                            // An empty reply from a phone that is not offline raises the shared
                            // counter, which enlarges the parameters for every later SMS fetch.
                            AirConfig.Shares.SearchSMSTimeCount++;
                        }
                    }
                }
                else
                {
                    Log.Information("[GetSMSGroups] GetDataFromPhone retrun {0}, content:{1}", er.ReturnCode, er.Message);
                }
                // Reached after both the success and failure branches; if an exception is thrown
                // first, Code keeps whatever the constructor set.
                arrSMSGroups.Code = er.Code;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[GetSMSGroups] fail");
            }
            return arrSMSGroups;
        }

        /// <summary>
        /// Fetches messages of one group by sid; the result carries the parsed list in Value,
        /// sorted by Timestamp ascending.
        /// </summary>
        private ExecuteResult GetSMSMsgBefore(AirDevice dev, AirSMSGroup sgGroup, int inCount, long longTime, int mid, int sid)
        {
            {
                List<SMSMessage> tmpMessages = null;
                // Starts at -100, so an exception before GetDataFromPhone returns still yields a
                // non-success code.
                ExecuteResult er = new ExecuteResult(-100, "");
                try
                {
                    int iCount = AirConfig.Shares.SearchSMSTimeCount * 5;
                    int msLong = AirConfig.Shares.SearchSMSTimeCount * 10;

                    // The command is built from sid, group id and count only.
                    string strCommand = string.Format(SeldeVia.AirPhoneInterface.URL_GET_SMS_SID, sid, sgGroup.GroupId, inCount);
                    er = GetDataFromPhone(dev, strCommand, iCount, msLong);

                    if (er.Code == 1)
                    {
                        string strOriginalStr = er.ToString();

                        strOriginalStr = JSonHelper.GetJsonContent(strOriginalStr, dev);
                        if (!string.IsNullOrEmpty(strOriginalStr))
                        {
                            var obj = JsonParser.ParseJson(strOriginalStr);
                            if (obj != null && obj.JsonTypeCode == JsonTypeCode.Object)
                            {
                                var jsonObj = obj as JsonObject;
                                // Value becomes an empty list, not null, once the reply is a JSON
                                // object, even when it has no Object array.
                                tmpMessages = new List<SMSMessage>();
                                if (jsonObj.ContainsKey("Object"))
                                {
                                    var objectMessages = jsonObj["Object"];
                                    if (objectMessages.JsonTypeCode == JsonTypeCode.Array)
                                    {
                                        foreach (IJsonType item in objectMessages as JsonArray)
                                        {
                                            // Array items that are not JSON objects are skipped
                                            // instead of failing the whole reply.
                                            if (item.JsonTypeCode != JsonTypeCode.Object)
                                            {
                                                continue;
                                            }

                                            var findMsg = SMSMessage.Parse(item as JsonObject);

                                            tmpMessages.Add(findMsg);
                                        }

                                        // Ascending order: messages with Timestamp 5, 2, 9 end up
                                        // as 2, 5, 9.
                                        tmpMessages.Sort((left, right) => left.Timestamp > right.Timestamp ? 1 : (left.Timestamp == right.Timestamp ? 0 : -1));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 当手机处理宕机的情况
                            if (dev.Status != AirDeviceStatus.OffLine)
                            {
                                // Raises the same shared counter as GetSMSGroups, enlarging
                                // parameters for every later fetch.
                                AirConfig.Shares.SearchSMSTimeCount++;
                            }
                        }
                    }
                    else
                    {
                        Log.Information("[GetSMSMsgBefore] GetDataFromPhone retrun {0}, content:{1}", er.ReturnCode, er.Message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "[GetSMSMsgBefore] fail");
                }
                // Value is null when the request failed, the reply was empty, or an exception was
                // thrown.
                er.Value = tmpMessages;
                return er;
            }
        }


        /// <summary>
        /// Fetches messages of a group by group id, time and message id; unlike the sid overload,
        /// the list is left in reply order.
        /// </summary>
        private ExecuteResult GetSMSMsgBefore(AirDevice dev, string groupId, int inCount, long longTime, int mid)
        {
            List<SMSMessage> tmpMessages = null;
            ExecuteResult er = new ExecuteResult(-100, "");
            try
            {
                int iCount = AirConfig.Shares.SearchSMSTimeCount * 5;
                int msLong = AirConfig.Shares.SearchSMSTimeCount * 10;

                // All four values go into the command in this order: group id, count, time,
                // message id.
                string strCommand = string.Format(SeldeVia.AirPhoneInterface.URL_GET_SMS, groupId, inCount, longTime, mid);
                er = GetDataFromPhone(dev, strCommand, iCount, msLong);

                if (er.Code == 1)
                {
                    string strOriginalStr = er.ToString();

                    strOriginalStr = JSonHelper.GetJsonContent(strOriginalStr, dev);
                    if (strOriginalStr.IsNotEmpty())
                    {
                        var obj = JsonParser.ParseJson(strOriginalStr);
                        if (obj != null && obj.JsonTypeCode == JsonTypeCode.Object)
                        {
                            var jsonObj = obj as JsonObject;
                            tmpMessages = new List<SMSMessage>();
                            if (jsonObj.ContainsKey("Object"))
                            {
                                var objectMessages = jsonObj["Object"];
                                if (objectMessages.JsonTypeCode == JsonTypeCode.Array)
                                {
                                    foreach (IJsonType item in objectMessages as JsonArray)
                                    {
                                        if (item.JsonTypeCode != JsonTypeCode.Object)
                                        {
                                            continue;
                                        }

                                        var findMsg = SMSMessage.Parse(item as JsonObject);

                                        tmpMessages.Add(findMsg);
                                    }

                                    Log.Debug("[GetMessageRowIDGroup] gid:{0} {1} messages", groupId, tmpMessages.Count);
                                }
                            }
                        }
                    }
                    else
                    {
                        // 当手机处理宕机的情况
                        if (dev.Status != AirDeviceStatus.OffLine)
                        {
                            // Same shared-counter increase as the other fetch methods.
                            AirConfig.Shares.SearchSMSTimeCount++;
                        }
                    }
                }
                else
                {
                    Log.Information("[GetMessageRowIDGroup] GetDataFromPhone retrun {0}, content:{1}", er.ReturnCode, er.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[GetMessageRowIDGroup] fail");
            }
            // Value stays null unless the reply parsed as a JSON object.
            er.Value = tmpMessages;
            return er;
        }

        /// <summary>
        /// Adapts an AirSMSGroup to the group-id overload using only its GroupId.
        /// </summary>
        private ExecuteResult GetMessageRowIDGroup(AirDevice dev, AirSMSGroup sgGroup, int inCount, long longTime, int mid)
        {
            return GetSMSMsgBefore(dev, sgGroup.GroupId, inCount, longTime, mid);
        }



        /// <summary>
        /// Reports an SMS operation statistic for the device, tagged by where the send came from.
        /// </summary>
        public void SendMessageOpStat(AirDevice dev, AirErrorCode code)
        {
            // Without a device nothing is reported.
            if (dev == null) return;
            string type = String.Empty;
            // Only these three codes get a type; any other code is reported with an empty type
            // string.
            switch (code)
            {
                case AirErrorCode.SMSSendSMSSucceed:
                    {
                        type = "Chatbox";
                    }
                    break;
                case AirErrorCode.SMSNotifySendSMS:
                    {
                        type = "Notifications";
                    }
                    break;
                case AirErrorCode.SMSManageSendSMS:
                    {
                        type = "Management";
                    }
                    break;
            }
            // UnSet means there is nothing to report, so no statistic is sent.
            if (code != AirErrorCode.UnSet)
            {
                // The flag passed after type is true only when the device is currently reached
                // over WAN.
                AirDataCollector.Instance.SendDeviceOpStat(AirDeviceOpStatEnum.SMS,false, (int)code, user, dev, type,
                    dev.Status == AirDeviceStatus.Wan, false);
            }
        }

        /// <summary>
        /// Public entry points below pass 0 for the message id, and GetSMSMsgBeforeBySID also
        /// passes 0 for mid.
        /// </summary>
        public ExecuteResult GetSMSMsgBefore(AirDevice dev, AirSMSGroup sgGroup, int inCount, long longTime)
        {
            return GetMessageRowIDGroup(dev, sgGroup, inCount, longTime, 0);
        }

        public ExecuteResult GetSMSMsgBefore(AirDevice dev, string groupId, int inCount, long longTime)
        {
            return GetSMSMsgBefore(dev, groupId, inCount, longTime, 0);
        }

        public ExecuteResult GetSMSMsgBeforeBySID(AirDevice dev, AirSMSGroup sgGroup, int inCount, long longTime, int sid)
        {
            return GetSMSMsgBefore(dev, sgGroup, inCount, longTime, 0, sid);
        }

        /// <summary>
        /// Sends one SMS through the phone, then reports the outcome by SMS callback, optional
        /// notification and operation statistic.
        /// </summary>
        public void SendSingleSMS(AirSMS sms, AirErrorCode code, EventHandler callBack)
        {
            try
            {
                bool bRetSend = false;
                var objSMS = new Newtonsoft.Json.Linq.JObject();
                objSMS.Add("PhoneNumber", sms.PhoneNumber);
                objSMS.Add("MsgContent", sms.Content);
                objSMS.Add("GroupID", sms.GroupID);


                var data = new Newtonsoft.Json.Linq.JObject();
                // The SMS JSON is URL-encoded twice, turned into UTF-8 bytes and Base64-encoded,
                // then wrapped in a second JSON object.
                data.Add("MsgContent", Convert.ToBase64String(Encoding.UTF8.GetBytes(WebHelper.Share.UrlEncode(WebHelper.Share.UrlEncode(objSMS.ToString(Newtonsoft.Json.Formatting.Indented)))))
                );
                const string Command = "SendMsg&MsgContent={0}";
                // The outer JSON is URL-encoded once more before it goes into the command.
                string strCommand = string.Format(Command, WebHelper.Share.UrlEncode(data.ToString(Newtonsoft.Json.Formatting.Indented)));

                ExecuteResult er = GetDataFromPhone(sms.Device, strCommand, false);

                if (er.Code == 1)
                {
                    // The reply is parsed after GetJsonContent unwraps it for this device.
                    JsonObject jo = JsonParser.ParseString(JSonHelper.GetJsonContent(er.ToString(),sms.Device));
                    if (jo != null)
                    {
                        int recode = jo.GetInt("Code");
                        // Mid and GroupID from the reply overwrite the SMS's own values, including
                        // when the reply reports failure.
                        sms.MessageRowID = jo.GetInt("Mid").ToString();
                        sms.GroupID = jo.GetInt("GroupID").ToString();
                        // A non-zero reply code marks failure only while the SMS is still Queued;
                        // otherwise bRetSend stays false and no failure notice follows.
                        if (recode != 0 && sms.SMSType == SMSTypeEnum.Queued)
                        {
                            Log.Information("[SendSingleSMS] SMS ret code:{0}", recode);
                            sms.SMSType = SMSTypeEnum.Failed;
                            OnSMSCallBack(AirMsgType.SocketSmsSendFailed, sms);
                            bRetSend = true;
                        }
                        // The callback runs whenever the reply parsed, whether the send succeeded
                        // or not, and receives the SMS as sender.
                        if (callBack != null)
                        {
                            callBack?.Invoke(sms, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        Log.Information("[SendSingleSMS] SMS ret json failed");
                        sms.SMSType = SMSTypeEnum.Failed;
                        OnSMSCallBack(AirMsgType.SocketSmsSendFailed, sms);
                        bRetSend = true;
                    }
                }
                else if (er.Code == -7)
                {
                    Log.Information("[SendSingleSMS] ErrorCode : DataCode_MSG_SMS_RISK_CONTROL");
                    sms.SMSType = SMSTypeEnum.RiskControl;
                    OnSMSCallBack(AirMsgType.SocketSmsSendRiskControl, sms);
                    bRetSend = true;
                }
                else if (er.Code == -800 || er.Code == -4)
                {
                    Log.Information("[SendSingleSMS] SMS没有权限");
                    sms.SMSType = SMSTypeEnum.Failed;
                    OnSMSCallBack(AirMsgType.SocketSmsSendNoPermission, sms);
                    bRetSend = true;
                }
                else
                {
                    Log.Information("[SendSingleSMS] GetDataFromPhone retrun {0}, content:{1}", er.ReturnCode, er.Message);
                    sms.SMSType = SMSTypeEnum.Failed;
                    OnSMSCallBack(AirMsgType.SocketSmsSendFailed, sms);
                    bRetSend = true;
                }

                // A notice is shown for failures when the send came with SMSNotifySendSMS, and for
                // permission errors whatever the code argument is.
                if ((bRetSend && code == AirErrorCode.SMSNotifySendSMS) || (er.Code == -800 || er.Code == -4))
                {
                    // The name is preferred over the number; with both empty, a localized
                    // placeholder is shown instead.
                    string smsID = sms.Name.IsEmpty() ? sms.PhoneNumber : sms.Name;
                    if (smsID.IsEmpty())
                    {
                        smsID = "Unknown CellPhone".LocalString();
                    }
                    string content = string.Format(ResourcesHelper.GetString("sms_fail"), smsID);
                    // The risk-control text replaces the generic failure text; it is reached only
                    // through the SMSNotifySendSMS path.
                    if (er.Code == -7)
                    {
                        content = string.Format("{0} trigged Google's spam detection by sending too many texts. Please try again later.".LocalString(), sms.Device?.Name ?? "");
                    }
                    AirNotify airnotify = new AirNotify
                    {
                        ApkID = AirHelper.GarroVikSku,
                        Content = content
                    };
                    // The identifier reuses the app id, and the notice cannot be overwritten by a
                    // later one.
                    airnotify.Identifier = airnotify.ApkID;
                    airnotify.Date = DateTime.Now;
                    airnotify.Device = sms.Device;
                    airnotify.ShowDeviceInfo = false;
                    airnotify.From = sms.Device.Name;
                    airnotify.AppInfo = new AppInfo
                    {
                        Name = SeldeVia.Common.GetApplicationName()
                    };
                    airnotify.NotifyType = AirNotifyType.Custom;
                    airnotify.CanbeOverwritten = false;
                    // Permission failures add a help link and append the authorization hint to the
                    // failure text.
                    if (er.Code == -800 || er.Code == -4)
                    {
                        airnotify.LinkUrl = AirSetting.UrlDevice6xAuthorizeHelp;
                        airnotify.Content += "Due to limitations on Android 6.0, you need to authorize GarroVik in your device before sending text messages.".LocalString();
                        airnotify.AllowResizeWindow = true;
                    }
                    OnCallBack(AirMsgType.SocketNotify, airnotify, sms.Device);
                }
                // Sent on every path that does not throw, including success.
                SendMessageOpStat(sms.Device, code);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "[SendSingleSMS] fail");
            }
        }


        /// <summary>
        /// Handles a send-result report from the phone; reports with any other SMSType are ignored.
        /// </summary>
        public void RecvSMSSendResult(AirDevice dev, JsonObject objData)
        {
            SMSTypeEnum smsType = (SMSTypeEnum)objData.GetInt("SMSType");
            if (smsType == default(SMSTypeEnum) || smsType == SMSTypeEnum.Sent || smsType == SMSTypeEnum.Failed)
            {
                AirSMS sms = new AirSMS
                {
                    Device = dev,
                    GroupID = objData.GetInt("GroupID").ToString(),
                    MessageRowID = objData.GetInt("Mid").ToString(),
                    PhoneNumber = objData.GetString("Phonenumber"),
                };
                int iStatus = objData.GetInt("Status");
                // Status 1 means sent; the success statistic is reported only when SMSType was
                // unset, and the type then becomes Sent.
                if (iStatus == 1)
                {
                    if (smsType == default(SMSTypeEnum))
                    {
                        SendMessageOpStat(dev, AirErrorCode.SMSSendSMSSucceed);
                    }
                    // 发送成功标记
                    smsType = SMSTypeEnum.Sent;
                }
                // Traced cases: unset type with status 0 gives Failed; status -7 gives
                // RiskControl; unset with status 1 gives Sent; a reported Failed with status 2
                // stays Failed.
                if (smsType == default(SMSTypeEnum) && iStatus == 0)
                {
                    sms.SMSType = SMSTypeEnum.Failed;
                }
                else if(iStatus == -7)
                {
                    sms.SMSType = SMSTypeEnum.RiskControl;
                }
                else
                {
                    sms.SMSType = smsType;

                }
                // Each accepted report produces exactly one SocketSmsSendResult callback.
                OnSMSCallBack(AirMsgType.SocketSmsSendResult, sms);
            }
        }

        public void OnSMSCallBack(AirMsgType type, AirSMS sms)
        {
            // No-op when nothing is subscribed to SMSCallBack.
            SMSCallBack?.Invoke(type, sms);
        }
        /// <summary>
        /// Forwards an incoming SMS as an Inbox message.
        /// </summary>
        public void ReceivedSMS(AirDevice dev, JsonObject objData)
        {
            // While the device is in risk control, incoming messages are dropped without a
            // callback.
            if (dev.SMSIsRiskControl)
            {
                return;
            }
            var sms = AirSMS.Parse(objData);
            // A payload that AirSMS.Parse rejects is dropped silently.
            if (sms == null)
            {
                return;
            }
            sms.Device = dev;
            sms.SMSType = SMSTypeEnum.Inbox;
            OnSMSCallBack(AirMsgType.SocketSmsRevice, sms);
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Static, so reading it needs no instance; each read goes to SeldeVia.Common.Get_New_Key.
        /// </summary>
        public static byte[] PKey
        {
            get
            {
                return SeldeVia.Common.Get_New_Key;
            }
        }

        /// <summary>
        /// A null device falls back to this client's own DeviceID.
        /// </summary>
        public string GetClientID(AirDevice dev)
        {

            if (dev != null)
            {
                // Devices that are RS or SOS use the logged-in user's device id.
                return GetClientID(dev.IsRS || dev.IsSOS);
            }
            return DeviceID;
        }


        public string GetClientID(bool isRSOrSOS)
        {
            // DeviceID is kept unless the user is present and has a non-empty DeviceID, so a
            // missing user never yields null here.
            string result = DeviceID;
            if (isRSOrSOS && User != null && !string.IsNullOrEmpty(User.DeviceID))
            {
                result = User.DeviceID;
            }

            return result;
        }

        #endregion

    }
}
