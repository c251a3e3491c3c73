/*
 * Merges cached action records into one JSON payload tagged with this machine's MAC address and
 * the given IP, and returns its text, or null when the input list is null or empty. Each input
 * string is parsed to a JSON object, and only the first element of its "list" array is kept, as
 * text, in the output "list". Entries that are empty, fail to parse or lack that array are
 * skipped, and any exception is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using SeldeVia;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// Action collect protobuf.
    /// </summary>
    class AirActionCollectProtobuf
    {
        /// <summary>
        /// Converts the json to protobuf.
        /// </summary>
        /// <returns>The json to protobuf.</returns>
        /// <param name="lstJson">List of json.</param>
        public static string ConvertJsonToProtobuf(List<string> lstJson, string strIP)
        {
            if (lstJson == null || lstJson.Count == 0)
            {
                return null;
            }

            JObject jSendData = new JObject();

            jSendData.Add("mac", Common.GetMacAddress());
            jSendData.Add("ip", strIP);

            JArray j_action_list = new JArray();
            foreach (string json in lstJson)
            {
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        JObject jObj = json.ToJObject();
                        if (jObj == null)
                        {
                            continue;
                        }

                        // A "list" value that is not an array fails this cast, and an empty array
                        // makes First null so ToString throws; both are caught below and only that
                        // entry is lost.
                        JArray jarrayList = (JArray)jObj["list"];
                        if (jarrayList == null)
                        {
                            continue;
                        }

                        // 取出来字段是个数组一次会上传多条行为，具缓存时候是一个列表对应
                        // 一个json对象
                        string jsonItem = jarrayList.First.ToString();

                        // The item is added as a JSON string, not a nested object: an input whose
                        // "list" is [{"a":1},{"a":2}] contributes only the text of {"a":1}.
                        j_action_list.Add(jsonItem);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "ConvertJsonToProtobuf1");
                    }
                }
            }
            if (j_action_list != null) jSendData.Add("list", j_action_list);

            return jSendData.ToString();
        }
    }
}
