/*
 * Merges a batch of JSON action records into one JSON string that carries the value from
 * SeldeVia.Common.GetMacAddress, the given IP, and the first action of each record.
 */
using System;
using System.Collections.Generic;
using Com.NorveVik.Garrovik.Sdk.Builder.Protocol.Mqtt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public class AirActionCollectProtobuf
    {
        public static string ConvertJsonToProtobuf(List<string> lstJson, string strIP)
        {
            // A null or empty list yields null rather than an object with an empty action array.
            if (lstJson == null || lstJson.Count == 0)
                return null;

            JObject jsonObj = new JObject();
            jsonObj.Add(mqtt.msg_body.t, SeldeVia.Common.GetMacAddress());
            jsonObj.Add(mqtt.msg_body.ip, strIP);

            var jsonActions = new JArray();
            foreach (var item in lstJson)
            {
                if (string.IsNullOrEmpty(item))
                    continue;
                try
                {
                    var jsonItem = item.ToJObject();
                    if (jsonItem == null)
                        continue;

                    var actionsArray = (JArray)jsonItem[mqtt.msg_body.acts];
                    if (actionsArray == null)
                        continue;
                    // Only the first action is kept, and it is added as serialized text, not a
                    // nested object. An empty array makes First null, so the exception is caught
                    // below.
                    var actionObj = actionsArray.First.ToString();
                    jsonActions.Add(actionObj);

                }
                catch (Exception ex)
                {
                    // A malformed item is logged and skipped, so one bad record doesn't drop the
                    // batch.
                    Serilog.Log.Warning(ex, @"[AirActionCollectProtobuf] [ConvertJsonToProtobuf] item: {item}");
                }
            }
            if (jsonActions != null)
                jsonObj.Add(mqtt.msg_body.acts, jsonActions);

            // The action array is included even when every item was skipped.
            return jsonObj.ToString();
        }
    }
}
