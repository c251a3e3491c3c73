/*
 * Builds one usage-event record per UI action and hands it to AirLogDB. Each Collect overload
 * calls getOperateActionInfo, which fills an AirOperateActionInfo from the device, module keys,
 * data type, success flag and value, then turns it into a JSON object through getJsonObject.
 * addToDB wraps that single record in an envelope with action "PostPCOperateData" and a "list"
 * array, and SaveActionData stores the string unless CollectClose is set. GetActionCount reads
 * such envelope strings back and counts the records they hold.
 */
using System;
using System.Collections.Generic;
using WebSocket4Net;
using SeldeVia;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// Turns UI actions into usage-event records and hands them to AirLogDB. Nothing in
    /// this class sends them.
    /// </summary>
    internal class TDConnector
    {
        #region 实例及构造函数

        private static TDConnector _instance = null;
        private static object _locker = new object();
        /// <summary>
        /// When true, SaveActionData drops each record, though addToDB still logs it.
        /// </summary>
        public bool CollectClose = false;
        public TDConnector() { }
        public static TDConnector Shares
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker) { _instance = new TDConnector(); }
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// Collect data which doesn't required FunctionSucceed
        /// </summary>
        /// <param name="device"></param>
        /// <param name="model"></param>
        /// <param name="value"></param>
        public void Collect(AirDevice device, AirModelKey model, string value = "")
        {
            // Records a click with AirModelKey.MCCenter as the source module and no success flag.
            Collect(device, AirModelKey.MCCenter, model, value, FunctionSucceed.None);
        }

        /// <summary>
        /// Collect data which doesn't required value
        /// </summary>
        /// <param name="device"></param>
        /// <param name="sourceModel"></param>
        /// <param name="model"></param>
        /// <param name="funcResult"></param>
        /// <param name="value"></param>
        public void Collect(AirDevice device, AirModelKey sourceModel, AirModelKey model, FunctionSucceed funcResult, string value = "")
        {
            var arrData = new JArray();
            // This overload and the next differ only in argument order; both record a Click with
            // an empty error message.
            JObject jsonObject = getOperateActionInfo(device,sourceModel, model, ActionDataType.Click, funcResult, "", value);
            arrData.Add(jsonObject);
            addToDB(arrData);
        }

        /// <summary>
        /// Collect data with FunctionSucceed and value optional params
        /// </summary>
        /// <param name="device"></param>
        /// <param name="sourceModel"></param>
        /// <param name="model"></param>
        /// <param name="value"></param>
        /// <param name="funcResult"></param>
        public void Collect(AirDevice device, AirModelKey sourceModel, AirModelKey model, string value = "", FunctionSucceed funcResult = FunctionSucceed.None)
        {
            var arrData = new JArray();
            JObject jsonObject = getOperateActionInfo(device, sourceModel, model, ActionDataType.Click, funcResult, "", value);
            arrData.Add(jsonObject);
            addToDB(arrData);
        }

        /// <summary>
        /// Collect data which required set data type 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="dataType"></param>
        /// <param name="sourceModel"></param>
        /// <param name="model"></param>
        /// <param name="value"></param>
        public void Collect(AirDevice device, ActionDataType dataType, AirModelKey sourceModel, AirModelKey model, string value = "")
        {
            var arrData = new JArray();
            // The only overload that lets the caller choose the data type; the success flag is
            // fixed at None.
            JObject jsonObject = getOperateActionInfo(device, sourceModel, model, dataType, FunctionSucceed.None, "", value);
            arrData.Add(jsonObject);
            addToDB(arrData);
        }

        private void addToDB(JArray arrData)
        {
            JObject value = new JObject();
            // Every Collect overload passes a one-element array, so each stored string counts as
            // one action in GetActionCount.
            value.Add("action", "PostPCOperateData");
            value.Add("list", arrData);
            // Formatting.None writes the envelope on a single line with no indentation.
            string strData = value.ToString(Newtonsoft.Json.Formatting.None);
            SaveActionData(strData);
            Log.Verbose("Action -> {0}", strData);
        }
        /// <summary>
        /// 把数据类拼接成Json
        /// </summary>
        /// <param name="data">AirOperateActionInfo</param>
        /// <returns></returns>
        private JObject getJsonObject(AirOperateActionInfo data)
        {
            JObject jsonObject = new JObject();
            // These key names are what gets stored, so renaming one changes every record written
            // from here.
            jsonObject.Add("fromtype", data.fromtype);
            jsonObject.Add("deviceid", data.deviceid);
            jsonObject.Add("sourceModel", data.sourceModel);
            jsonObject.Add("model", data.model);
            jsonObject.Add("dataType", data.dataType);
            jsonObject.Add("operateTime", data.operateTime);
            jsonObject.Add("serialnumber", data.SerialNumber);
            jsonObject.Add("modelIndex", data.modelIndex);
            jsonObject.Add("businessId", data.businessId);
            jsonObject.Add("userId", data.userId);
            jsonObject.Add("searchKey", data.searchKey);
            // Reading data.version calls Common.GetSoftVersion when no version is cached yet.
            jsonObject.Add("version", data.version);
            jsonObject.Add("succeed", data.succeed);
            jsonObject.Add("errormessage", data.errormessage);
            jsonObject.Add("pcDeviceId", data.pcDeviceId);
            jsonObject.Add("value", data.value);

            return jsonObject;
        }

        /// <summary>
        /// 根据枚举拼接埋点POST数据类
        /// </summary>
        /// <param name="device">AirDevice</param>
        /// <param name="sourceModel">模块ID</param>
        /// <param name="model">埋点事件ID</param>
        /// <param name="Succeed">是否报错标记</param>
        /// <param name="errMsg">是否有报错信息</param>
        /// <param name="value"></param>
        /// <returns></returns>
        private JObject getOperateActionInfo(AirDevice device, AirModelKey sourceModel, AirModelKey model, ActionDataType dataType, FunctionSucceed Succeed = FunctionSucceed.None, string errMsg = "", string value = "")
        {
            AirOperateActionInfo apoAirOperateActionInfo = new AirOperateActionInfo();
            try
            {
                string sDeviceId = "0";
                AirSocket airsocket = AirSocket.Shares;
                string sModelId = Convert.ToInt32(model).ToString();
                if ((sModelId.IsNotEmpty()) && (sModelId.Length > 2) && (sModelId.Substring(0, 2) == "06"))
                {
                    sModelId = "03" + sModelId.Substring(2);
                }

                // deviceid and fromtype are set to "0"; the phone's device id goes into
                // SerialNumber and stays "0" when device is null.
                apoAirOperateActionInfo.fromtype = "0";
                apoAirOperateActionInfo.deviceid = "0";
                apoAirOperateActionInfo.sourceModel = Convert.ToInt32(sourceModel).ToString();
                apoAirOperateActionInfo.model = sModelId;
                apoAirOperateActionInfo.dataType = Convert.ToInt32(dataType).ToString();
                apoAirOperateActionInfo.operateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");             
                if (device != null) { sDeviceId = device.DeviceID; }
                apoAirOperateActionInfo.SerialNumber = sDeviceId;

                apoAirOperateActionInfo.modelIndex = "0";
                apoAirOperateActionInfo.searchKey = "0";
                // pcDeviceId and userId are filled only while the socket session is valid;
                // otherwise they keep "0".
                if (!airsocket.Invalid())
                {
                    apoAirOperateActionInfo.pcDeviceId = airsocket.DeviceID;
                    apoAirOperateActionInfo.userId = airsocket.User.AccountId;
                }
                //选填项
                string tempSucceed = ((int)Succeed).ToString();
               
                apoAirOperateActionInfo.succeed = tempSucceed;
                // Empty errMsg and value each become "-1".
                if (errMsg.IsEmpty()) { errMsg = "-1"; }
                apoAirOperateActionInfo.errormessage = errMsg;
                if (value.IsEmpty()) { value = "-1"; }
                // For file transfers with a device, the numeric TransferFrom is put in front; if
                // it converts to 1 and value was empty, value ends up "1,-1".
                if ((sourceModel == AirModelKey.FileTransfer) && (device != null))
                {
                    value = ((int)device.TransferFrom) + "," + value;
                }
                apoAirOperateActionInfo.value = value;
            }
            catch (Exception ex)
            {
                // After an exception the record is still built from the fields set before it, the
                // rest keeping their defaults.
                Log.Warning(ex, "GetOperateActionInfo");
            }
            return getJsonObject(apoAirOperateActionInfo);
        }

        /// <summary>
        /// 保存上报数据
        /// </summary>
        /// <param name="strData"></param>
        public void SaveActionData(string strData)
        {
            if (CollectClose) { return; }
            AirLogDB.Shares.AddRow(strData);
        }

        /// <summary>
        /// 获取Json的Action数量
        /// </summary>
        /// <param name="lstJson"></param>
        /// <returns></returns>
        public int GetActionCount(List<string> lstJson)
        {
            int nCount = 0;
            // A null list gives 0.
            if (lstJson == null) { return nCount; }
            foreach (var json in lstJson)
            {
                try
                {
                    JsonObject jsonRecord = JsonParser.ParseString(json);
                    if (jsonRecord == null) { continue; }
                    if (!jsonRecord.ContainsKey("list")) { continue; }
                    // Adds the element count of each string's "list"; strings that do not parse or
                    // lack "list" add nothing, and a "list" that is not an array throws on Count,
                    // which is logged and skipped. Two strings written by addToDB give 2.
                    JsonArray jsonActions = jsonRecord["list"] as JsonArray;
                    nCount += jsonActions.Count;
                }
                catch (Exception ex) { Log.Warning(ex, "GetActionCount"); }
            }
            return nCount;
        }

    }
}
