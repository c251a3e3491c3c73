/*
 * Builds an AirLBSBitData from a parsed JSON object, reading one of two key sets depending on the
 * isSos flag. A missing key leaves its field as an empty string, and a null input gives null. Any
 * exception is logged, and the object built up to that point is returned.
 */
using System;
using SeldeVia;
using Serilog;

namespace GarroVik
{
	public class AirLBSBitData
	{
		public string Code = string.Empty;
		public string Msg = string.Empty;
		public string DsUrl = string.Empty;
		public string DsPort = string.Empty;
		public string BdsUrl = string.Empty;
		public string WebUrl = string.Empty;

		public static AirLBSBitData Convert(JsonObject dict, bool isSos = false)
		{
			AirLBSBitData result = null;

			try
			{
				if (dict != null)
				{
					result = new AirLBSBitData();
					if (isSos)
					{
						if (dict.ContainsKey("https"))
							result.WebUrl = dict["https"].ToString();
						if (dict.ContainsKey("fhttps"))
							result.DsUrl = dict["fhttps"].ToString();
						// In SOS mode the port is split out of the fhttps value: "host:8080" gives
						// DsUrl "host" and DsPort "8080". Without a colon, DsUrl keeps the full
						// value, scheme included, and DsPort stays empty.
						if (result.DsUrl.IsNotEmpty())
						{
							string port = result.DsUrl;
							if (port.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
							{
								port = port.TrimStart("http://");
							}
							else if (port.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
							{
								port = port.TrimStart("https://");
							}

							string[] parts = port.Split(':', StringSplitOptions.None);
							if (parts.Length > 1)
							{
								result.DsUrl = parts[0];
								result.DsPort = parts[1];
							}

						}
					}
					else
					{
						if (dict.ContainsKey("code"))
							result.Code = dict["code"].ToString();
						if (dict.ContainsKey("msg"))
							result.Msg = dict["msg"].ToString();
						if (dict.ContainsKey("weburl"))
							result.WebUrl = dict["weburl"].ToString();
						if (dict.ContainsKey("dsurl"))
							result.DsUrl = dict["dsurl"].ToString();
						if (dict.ContainsKey("bdsurl"))
							result.BdsUrl = dict["bdsurl"].ToString();
						if (dict.ContainsKey("dsport"))
							result.DsPort = dict["dsport"].ToString();
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirLBSBitData.Convert");
			}

			return result;
		}
	}
}
