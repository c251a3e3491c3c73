/*
 * Runs SMS actions against a phone device through GetDataFromPhone, unwrapping each reply with
 * JSonHelper.GetJsonContent for that device before parsing it. Clearing unread marks goes through
 * ExecuteClearUnread and deleting goes through ExecuteDeleteSMS, with the public methods only
 * formatting an id into a URL. SearchSMS first cancels any earlier search for the same device,
 * then runs two queries on a ThreadManager thread named per device and reports both results and an
 * error code through a callback. An empty result on an online device raises the shared
 * SearchSMSTimeCount, so later searches wait longer.
 */
using System;
using Foundation;
using Ude;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using System.Threading;
using System.Runtime.CompilerServices;

using System.Net.Sockets;
using AddressBook;
using Serilog;
using Serilog.Events;
using Serilog.Sinks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// SMS message
    /// </summary>
    public partial class AirSocket : NSObject
    {
        public event Action<AirMsgType, AirSMS> SMSCallBack;

        #region ClearUnreadSMSGroup
        /// <summary>
        /// Returns true when the device's reply has a state greater than 0. A failed request is
        /// logged with the URL as the message and, like an empty or unparsable reply or an
        /// exception, gives false.
        /// </summary>
        bool ExecuteClearUnread(AirDevice dev, string strUrl)
        {
            bool bRet = false;
            try
            {
                var res = GetDataFromPhone(dev, strUrl, true);
                if (res.Code == ResultCode.Success)
                {
                    string jsonResult = res.ToString();

                    jsonResult = JSonHelper.GetJsonContent(jsonResult, dev);
                    if (!string.IsNullOrEmpty(jsonResult))
                    {
                        JsonObject root = JsonParser.ParseString(jsonResult);
                        if (root != null && root.ContainsKey(ConstantsString.Key_state))
                        {
                            bRet = root.GetInt(ConstantsString.Key_state) > 0;
                        }
                    }
                }
                else
                {
                    Log.Information(strUrl, new object[] { res.ReturnCode, res.Message });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, strUrl);
            }
            return bRet;
        }
        /// <summary>
        /// Clear the group messages in group units
        /// </summary>
        /// <param name="dev">Device</param>
        /// <param name="groupId">Group's unique code</param>
        /// <returns>Status</returns>
        public bool ClearUnreadSMSGroup(AirDevice dev, string groupId)
        {
            // Only formats the group id into the URL; the result rules are those of
            // ExecuteClearUnread.
            string strUrl = string.Format(ConstantsString.ClearUnreadSMSGroup, groupId);

            return ExecuteClearUnread(dev, strUrl);
        }
        #endregion

        #region SearchSMS
        /// <summary>
        /// Cancel the search for the SMS
        /// </summary>
        /// <param name="dev"></param>
        public void CancelSearchSMS(AirDevice dev)
        {
            // A null device is ignored; otherwise the search thread for that device id is aborted,
            // and SearchSMSWorker absorbs the abort by catching ThreadAbortException.
            if (dev != null)
            {
                ThreadManager.Shares.Abort("SearchSMS_" + dev.DeviceID);
            }
        }

        private void SearchSMSWorker(AirDevice dev, string strsearchText, EventHandler<ExecuteResultArgs> callBack)
        {
            try
            {
                string url = string.Empty;
                string result = string.Empty;

                JsonObject jxarray = new JsonObject();


                string strText = WebHelper.Share.UrlEncode(strsearchText);
                // Both timeouts scale with the shared SearchSMSTimeCount: a count of 2 gives 10
                // and 20, and a count of 3 gives 15 and 30.
                int searchTimeCount = AirConfig.Shares.SearchSMSTimeCount * 5;
                int dataTimeCount = AirConfig.Shares.SearchSMSTimeCount * 10;

                ExecuteResult res = ExecuteResult.Empty;
                int errorCode = 0;
                //阅读内容搜索
                url = string.Format(ConstantsString.searchAllByValue, strText);
                // A failure of this content query is not recorded in errorCode; only the number
                // and date query below sets it.
                res = GetDataFromPhone(dev, url, searchTimeCount, dataTimeCount, true);
                if (res.Code == ResultCode.Success)
                {
                    result = res.ToString();
                    if (!result.IsEmpty())
                    {
                        result = JSonHelper.GetJsonContent(result, dev);
                        jxarray.Add(ConstantsString.SearchSMS_Content, result);
                    }
                }
                //电话和日期搜索
                url = string.Format(ConstantsString.searchAllByCondition, strText);
                res = GetDataFromPhone(dev, url, searchTimeCount, dataTimeCount, true);
                if (res.Code == ResultCode.Success)
                {
                    result = res.ToString();
                    if (!result.IsEmpty())
                    {
                        result = JSonHelper.GetJsonContent(result, dev);
                        jxarray.Add(ConstantsString.SearchSMS_Number, result);
                    }
                }
                else
                {
                    errorCode = res.Code;
                }
                if (callBack != null)
                {

                    // The result is empty when neither query added a key. A -900 from the second
                    // query is reported as 900, even if the first query found something. Otherwise
                    // an empty result reports -1, and a non-empty one keeps the second query's
                    // code, or 0.
                    bool emptyResult = !jxarray.ContainsKey(ConstantsString.SearchSMS_Content) && !jxarray.ContainsKey(ConstantsString.SearchSMS_Number);
                    if (errorCode == -900)
                    {
                        errorCode = 900;
                    }
                    else if (emptyResult)
                    {
                        errorCode = -1;
                    }
                    // Each empty search on a device that is not offline raises SearchSMSTimeCount
                    // by one, which lengthens both timeouts for every later search on any device.
                    if (emptyResult && dev.Status != AirDeviceStatus.OffLine)
                    {
                        AirConfig.Shares.SearchSMSTimeCount++;
                    }
                    var args = new ExecuteResultArgs()
                    {
                        Value = jxarray,
                        Device = dev,
                        ErrorCode = errorCode
                    };
                    // The callback runs on the search thread; Value holds up to two entries, each
                    // the unwrapped JSON text of one query.
                    callBack(this, args);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Warning(ex, ConstantsString.SearchSMS_Title);
            }
        }
        /// <summary>
        /// 阅读内容搜索
        /// </summary>
        public void SearchSMS(AirDevice dev, string searchText, EventHandler<ExecuteResultArgs> callBack)
        {
            // Any running search for the same device is aborted before the new worker is added
            // under the same per-device name. dev must not be null here, because its DeviceID is
            // read directly.
            CancelSearchSMS(dev);
            var threadName = "SearchSMS_" + dev.DeviceID;
            ThreadManager.Shares.Add(threadName,
                () => { SearchSMSWorker(dev, searchText, callBack); }
            );
        }

        #endregion

        #region ClearUnreadSMSMessage
        /// <summary>
        /// Clear the SMS unread
        /// </summary>
        /// <param name="dev">Device</param>
        /// <param name="inMessageId">Message's unique code</param>
        /// <returns>Clear the status result</returns>
        public bool ClearUnreadSMSMessage(AirDevice dev, int inMessageId)
        {
            string strUrl = string.Format(ConstantsString.ClearUnreadSMSMessage, inMessageId);

            return ExecuteClearUnread(dev, strUrl);
        }

        #endregion

        #region 删除短信分组

        /// <summary>
        /// Returns the reply's Num value on success and -1 when the reply is empty, lacks Num, or
        /// an exception occurs. On transport failure it returns the negated code, so a code of 7
        /// gives -7.
        /// </summary>
        int ExecuteDeleteSMS(AirDevice dev, string strUrl)
        {
            int nRet = -1;
            try
            {
                var res = GetDataFromPhone(dev, strUrl, true);
                if (res.Code == ResultCode.Success)
                {
                    string jsonResult = res.ToString();
                    jsonResult = JSonHelper.GetJsonContent(jsonResult, dev);
                    if (!string.IsNullOrEmpty(jsonResult))
                    {
                        JsonObject root = JsonParser.ParseString(jsonResult);
                        //解析数据
                        if (root != null && root.ContainsKey(ConstantsString.Key_Num))
                        {
                            nRet = root.GetInt(ConstantsString.Key_Num);
                        }
                    }
                }
                else
                {
                    Log.Information(strUrl, new object[] { res.ReturnCode, res.Message });
                    nRet = -1 * res.Code;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, strUrl);
            }
            return nRet;
        }


        /// <summary>
        ///Delete multiple message groups
        /// </summary>
        /// <param name="dev">device</param>
        /// <param name="groupId">Group Array</param>
        /// <returns>Number of deleted groups</returns>
        public int DeleteSMSGroup(AirDevice dev, string groupId)
        {
            // Returns the count from ExecuteDeleteSMS, where a negative value signals a failure
            // rather than a number of deleted groups.
            string strUrl = string.Format(ConstantsString.URL_DeleteSMSByID, groupId);

            return ExecuteDeleteSMS(dev, strUrl);
        }
        #endregion
    }
}
