/*
 * Turns a parsed LBS response into AirLBSBitData in one of two ways. The normal path copies code,
 * error and each URL and port key as given. The SOS path reads only web_url and ds_url, then
 * splits ds_url into host and port. Convert returns null for a null input; on an exception it logs
 * a warning and returns whatever fields were already filled.
 */
using System;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
	public class AirLBSBitData
	{
		public string Code;
		public string Msg;
		public string DsUrl;
		public string DsPort;
		public string BdsUrl;
		public string WebUrl;

		public static AirLBSBitData Convert(JsonObject dict, bool isSos = false)
		{
			AirLBSBitData bitData = null;

			try
			{
				if (dict != null)
				{
					bitData = new AirLBSBitData();

					if (isSos == true)
					{
						if (dict.ContainsKey("web_url") == true)
							bitData.WebUrl = dict["web_url"].ToString();

						if (dict.ContainsKey("ds_url") == true)
							bitData.DsUrl = dict["ds_url"].ToString();

						if (bitData.DsUrl.IsNotEmpty() == true)
						{
							string tmp = bitData.DsUrl;

							if (tmp.StartsWith("ws://", StringComparison.OrdinalIgnoreCase) == true)
							{
								tmp = tmp.TrimStart("ws://");
							}
							else if (tmp.StartsWith("wss://", StringComparison.OrdinalIgnoreCase) == true)
							{
								tmp = tmp.TrimStart("wss://");
							}

							string[] hostAndPort = tmp.Split(':');

							// Without a colon, DsUrl keeps the untrimmed original, scheme
							// included, and DsPort stays empty.
							if (hostAndPort.Length > 1)
							{
								bitData.DsUrl = hostAndPort[0];
								bitData.DsPort = hostAndPort[1];
							}

						}
						
					}
					else
					{

						if (dict.ContainsKey("code") == true)
							bitData.Code = dict["code"].ToString();

						if (dict.ContainsKey("error") == true)
							bitData.Msg = dict["error"].ToString();

						if (dict.ContainsKey("web_url") == true)
							bitData.WebUrl = dict["web_url"].ToString();

						if (dict.ContainsKey("ds_url") == true)
							bitData.DsUrl = dict["ds_url"].ToString();

						if (dict.ContainsKey("bds_url") == true)
							bitData.BdsUrl = dict["bds_url"].ToString();

						if (dict.ContainsKey("ds_port") == true)
							bitData.DsPort = dict["ds_port"].ToString();

					}

				}
			}
			catch (Exception exception)
			{
				Log.Warning(exception, "Failed to convert lbs bitdata to AirLBSData");
			}

			return bitData;
		}

		public AirLBSBitData()
		{
			Code = string.Empty;
			Msg = string.Empty;
			DsUrl = String.Empty;
			DsPort = string.Empty;
			BdsUrl = string.Empty;
			WebUrl = string.Empty;
		}
	}
}
