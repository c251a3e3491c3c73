/*
 * Builds user-action telemetry records and queues them in a local log store. Each public
 * CollectBehavior overload fills an AirOperateActionInfo through GetOperateActionInfo and converts
 * it to a flat JSON object. It wraps that object in a one-element "list" array under a
 * "PostPCOperateData" action and hands the compact string to SaveActionData. SaveActionData writes
 * it to AirLogDB unless the static CollectClose switch is set. GetActionCount reads such stored
 * strings back and sums the sizes of their "list" arrays.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    public class AirActionCollectHelper
    {
        /// <summary>
        /// Global switch shared by all callers; while it is true, SaveActionData drops every record
        /// without writing it.
        /// </summary>
        public static bool CollectClose = false;

        /// <summary>
        /// Shortest overload: the source module defaults to MessageCenter, the action type to Click
        /// and the result to None.
        /// </summary>
        public static void CollectBehavior(AirSocket socket, AirDevice device, AirModelKey model, string value = "")
        {
            CollectBehavior(socket, device, AirModelKey.MessageCenter, model, value);
        }

        /// <summary>
        /// Use this overload to record whether a function call succeeded; the result is stored as
        /// its integer value (None 0, Success 1, Failed 2).
        /// </summary>
        public static void CollectBehavior(AirSocket socket, AirDevice device, AirModelKey sourceModel, AirModelKey model, FunctionSucceed funcResult, string value = "")
        {
            var lstJson = new JArray();

            var data = GetOperateActionInfo(socket, device, sourceModel, model, ActionDataType.Click, funcResult, string.Empty, value);
            lstJson.Add(data);
            AddToDB(lstJson);
        }

        public static void CollectBehavior(AirSocket socket, AirDevice device, AirModelKey sourceModel, AirModelKey model, string value = "")
        {
            var lstJson = new JArray();

            var data = GetOperateActionInfo(socket, device, sourceModel, model, ActionDataType.Click, FunctionSucceed.None, string.Empty, value);
            lstJson.Add(data);
            AddToDB(lstJson);
        }

        /// <summary>
        /// Lets the caller pick the action type, e.g. SendMessage instead of the default Click.
        /// </summary>
        public static void CollectBehavior(AirSocket socket, AirDevice device, ActionDataType dataType, AirModelKey sourceModel, AirModelKey model, string value = "")
        {
            var lstJson = new JArray();

            var data = GetOperateActionInfo(socket, device, sourceModel, model, dataType, FunctionSucceed.None, string.Empty, value);
            lstJson.Add(data);
            AddToDB(lstJson);
        }

        /// <summary>
        /// Wraps records in the envelope {"action":"PostPCOperateData","list":[...]};
        /// Formatting.None keeps the whole envelope on a single line, so one database row holds one
        /// envelope.
        /// </summary>
        private static void AddToDB(JArray arrData)
        {
            JObject jsonObj = new JObject();
            jsonObj.Add("action", "PostPCOperateData");
            jsonObj.Add("list", arrData);

            var strData = jsonObj.ToString(Formatting.None);

            Log.Verbose("Action -> {0}", strData);

            SaveActionData(strData);
        }

        /// <summary>
        /// Maps each field to a fixed JSON key. Fields never set stay null; businessId and version,
        /// for example, are not filled by GetOperateActionInfo.
        /// </summary>
        private static JObject GetJsonObject(AirOperateActionInfo data)
        {
            var objJson = new JObject();
            objJson.Add("fromtype", data.fromtype);
            objJson.Add("deviceid", data.deviceid);
            objJson.Add("sourceModel", data.sourceModel);
            objJson.Add("model", data.model);
            objJson.Add("dataType", data.dataType);
            objJson.Add("operateTime", data.operateTime);
            objJson.Add("serialnumber", data.SerialNumber);
            objJson.Add("modelIndex", data.modelIndex);
            objJson.Add("businessId", data.businessId);
            objJson.Add("userId", data.userId);
            objJson.Add("searchKey", data.searchKey);
            objJson.Add("version", data.version);
            objJson.Add("succeed", data.succeed);
            objJson.Add("errormessage", data.errormessage);
            objJson.Add("pcDeviceId", data.pcDeviceId);
            objJson.Add("value", data.value);

            return objJson;
        }

        /// <summary>
        /// Enum arguments are stored as their numeric values in string form, so ChatGroup becomes
        /// "2" and UNKNOWN becomes "-1". An exception while filling is logged, and the partly
        /// filled record is still returned.
        /// </summary>
        private static JObject GetOperateActionInfo(AirSocket socket, AirDevice device, AirModelKey sourceModel, AirModelKey model, ActionDataType dataType, FunctionSucceed Succeed = FunctionSucceed.None, string errMsg = "", string value = "")
        {
            var actionInfo = new AirOperateActionInfo();

            try
            {
                // The serial number falls back to "0" when no device is given.
                var deviceid = "0";
                actionInfo.fromtype = "0";
                actionInfo.deviceid = "0";
                actionInfo.sourceModel = Convert.ToInt32(sourceModel).ToString();
                actionInfo.model = Convert.ToInt32(model).ToString();
                actionInfo.dataType = Convert.ToInt32(dataType).ToString();
                actionInfo.operateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); ;
                if (device != null)
                {
                    deviceid = device.DeviceID;
                }
                actionInfo.SerialNumber = deviceid;
                actionInfo.modelIndex = "0";
                actionInfo.searchKey = "0";
                // pcDeviceId and userId are filled only for a valid socket; otherwise they stay
                // null.
                if (!socket.Invalid())
                {
                    actionInfo.pcDeviceId = socket.DeviceID;
                    actionInfo.userId = socket.User.AccountId;
                }
                actionInfo.succeed = ((int)Succeed).ToString();
                // An empty error message or value is replaced by the placeholder "-1".
                if (errMsg.IsEmpty())
                {
                    errMsg = "-1";
                }
                actionInfo.errormessage = errMsg;
                if (value.IsEmpty())
                {
                    value = "-1";
                }
                // For FileTransfer the value is overwritten by the device's transfer origin as an
                // integer, ignoring the caller's value.
                if (sourceModel == AirModelKey.FileTransfer && device != null)
                {
                    value = ((int)device.TransferFrom).ToString();
                }
                actionInfo.value = value;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetOperateActionInfo");
            }

            var objJson = GetJsonObject(actionInfo);

            return objJson;
        }

        public static void SaveActionData(string strData)
        {
            if (CollectClose)
            {
                return;
            }
            AirLogDB.GetInstance().AddRow(strData);
        }

        /// <summary>
        /// Each string is expected to be an envelope as built by AddToDB. Entries that fail to
        /// parse or lack "list" are skipped, and a null list returns 0. For example, two envelopes
        /// with 1 and 3 items return 4.
        /// </summary>
        public static int GetActionCount(List<string> lstJson)
        {
            var count = 0;
            if (lstJson == null)
            {
                return count;
            }
            foreach (string sData in lstJson)
            {
                try
                {
                    var jsonObject = JsonParser.ParseString(sData);
                    if (jsonObject == null)
                    {
                        continue;
                    }
                    if (!jsonObject.ContainsKey("list"))
                    {
                        continue;
                    }
                    var arrData = jsonObject["list"] as JsonArray;
                    count += arrData.Count;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "GetActionCount");
                }
            }
            return count;
        }
    }
}
