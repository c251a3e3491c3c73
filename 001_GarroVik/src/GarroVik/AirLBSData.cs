/*
 * Builds an AirLBSData from a parsed JSON object. SOS mode reads the ws, wss and https keys, and
 * other mode reads the coded key set. A null input gives null. Exceptions are logged, and the
 * partly filled object is returned.
 */
using System;
using SeldeVia;
using Serilog;

namespace GarroVik
{
	public class AirLBSData
	{
		public string Code = string.Empty;
		public string Msg = string.Empty;
		public string WebUrl = string.Empty;
		public string WssUrl = string.Empty;
		public string WsUrl = string.Empty;
		public string RealDataUrl = string.Empty;
		public string Ws_Back_Url = string.Empty;
		public string Wss_Back_Url = string.Empty;

		public static AirLBSData Convert(JsonObject dict, bool isSOS = false)
		{
			AirLBSData result = null;
			try
			{
				if (dict != null)
				{
					result = new AirLBSData();
					if (isSOS)
					{
						if (dict.ContainsKey("ws"))
							result.WsUrl = dict.GetString("ws");
						if (dict.ContainsKey("wss"))
							result.WssUrl = dict.GetString("wss");
						if (dict.ContainsKey("https"))
							result.WebUrl = dict.GetString("https");
					}
					else
					{
						if (dict.ContainsKey("code"))
							result.Code = dict.GetString("code");
						if (dict.ContainsKey("msg"))
							result.Msg = dict.GetString("msg");
						if (dict.ContainsKey("weburl"))
							result.WebUrl = dict.GetString("weburl");
						if (dict.ContainsKey("wssurl"))
							result.WssUrl = dict.GetString("wssurl");
						if (dict.ContainsKey("wsurl"))
							result.WsUrl = dict.GetString("wsurl");
						if (dict.ContainsKey("wsurl_bak"))
							result.Ws_Back_Url = dict.GetString("wsurl_bak");
						if (dict.ContainsKey("wssurl_bak"))
							result.Wss_Back_Url = dict.GetString("wssurl_bak");
					}
					// Empty backup socket URLs fall back to the primary ones. SOS mode never reads
					// backup keys, so there the backups end up as copies of WsUrl and WssUrl.
					if (result.Ws_Back_Url.IsEmpty())
						result.Ws_Back_Url = result.WsUrl;
					if (result.Wss_Back_Url.IsEmpty())
						result.Wss_Back_Url = result.WssUrl;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirLBSData.Convert");
			}

			return result;
		}

		/// <summary>
		/// Lists only the four socket URLs and leaves out Code, Msg, WebUrl and RealDataUrl. It is
		/// declared without override, so it runs only when called through an AirLBSData reference.
		/// </summary>
		public string ToString()
		{
			return String.Format("WssUrl={0},WsUrl={1},Ws_Back_Url={2},Wss_Back_Url={3}",
								 WssUrl, WsUrl, Ws_Back_Url, Wss_Back_Url);
		}
	}
}
