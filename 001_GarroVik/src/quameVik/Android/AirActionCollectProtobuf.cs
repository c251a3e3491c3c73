/*
 * Merges stored action rows into one upload payload: a JSON object with the machine's MAC address,
 * the IP passed in, and a "list" array. For null or empty input it returns null instead of a
 * payload.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using GarroVik;


namespace quameVik.Android
{
	/// <summary>
	/// 转换成protobuf格式
	/// </summary>
	public class AirActionCollectProtobuf
	{
		public static String ConvertJsonToProtobuf(List<String> lstJson, String strIP)
		{
			if (lstJson == null || lstJson.Count == 0)
			{
				return null;
			}
			JObject json = new JObject();
			json.Add("mac", quameVik.CoreFoundation.Common.GetMacAddress());

			json.Add("ip", strIP);
			

			JArray lstItem = new JArray();

			foreach (String jsonItem in lstJson)
			{
				if (String.IsNullOrEmpty(jsonItem))
				{
					continue;
				}
				try
				{
					// A row that is not a JSON object throws in this cast; the exception is logged
					// and the row is skipped.
					JObject jsonLog = (JObject)JsonConvert.DeserializeObject(jsonItem);
					if (jsonLog == null)
					{
						continue;
					}
					JArray eleS = (JArray)jsonLog["list"];
					if (eleS == null)
					{
						continue;
					}

					// Only the first record of each row is taken, and it is added as a string. The
					// output list therefore holds escaped JSON text, not nested objects.
					String strElement = eleS.First.ToString();
					lstItem.Add(strElement);
				}
				catch (System.Exception err)
				{
					tbCommon.LogException(err.ToString(), "ConvertJsonToProtobuf1");
				}
				
			}
			if (lstItem != null)
			{
				json.Add("list", lstItem);
			}
			

			return json.ToString();
		}
	}

}
