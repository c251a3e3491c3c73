/*
 * Builds AirLBSData from a parsed LBS response, then fills the back-up URLs from the primary ones
 * when none were sent. Outside SOS mode it reads code, error, the web URL and both the primary and
 * back-up socket URLs. In SOS mode it reads only three URL keys, so Code, Msg and RealDataUrl stay
 * empty. A null input gives null; an exception is logged and the partly filled object is returned.
 */
using System;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
	public class AirLBSData
	{
		public string Code;
		public string Msg;
		public string WebUrl;
		public string WssUrl;
		public string WsUrl;
		public string RealDataUrl;
		public string Ws_Back_Url;
		public string Wss_Back_Url;

		public static AirLBSData Convert(JsonObject dict, bool isSOS = false)
		{
			AirLBSData lbsData = null;

			try
			{
				if (dict != null)
				{
					lbsData = new AirLBSData();

					if (isSOS == false)
					{

						if (dict.ContainsKey("code") == true)
							lbsData.Code = dict.GetString("code", false);

						if (dict.ContainsKey("error") == true)
							lbsData.Msg = dict.GetString("error", false);

						if (dict.ContainsKey("web_url") == true)
							lbsData.WebUrl = dict.GetString("web_url", false);

						if (dict.ContainsKey("ds_wss_url") == true)
							lbsData.WssUrl = dict.GetString("ds_wss_url", false);

						if (dict.ContainsKey("ds_url") == true)
							lbsData.WsUrl = dict.GetString("ds_url", false);

						if (dict.ContainsKey("ds_back_url") == true)
							lbsData.Ws_Back_Url = dict.GetString("ds_back_url", false);

						if (dict.ContainsKey("ds_wss_back_url") == true)
							lbsData.Wss_Back_Url = dict.GetString("ds_wss_back_url", false);

					}
					else
					{

						// In SOS mode ds_wss_url is stored in WsUrl and ds_ws_url in WssUrl.
						if (dict.ContainsKey("ds_wss_url") == true)
							lbsData.WsUrl = dict.GetString("ds_wss_url", false);

						if (dict.ContainsKey("ds_ws_url") == true)
							lbsData.WssUrl = dict.GetString("ds_ws_url", false);

						if (dict.ContainsKey("web_url") == true)
							lbsData.WebUrl = dict.GetString("web_url", false);

					}
					// This fallback runs after both branches, so in SOS mode the back-up URLs
					// always equal WsUrl and WssUrl.
					if (lbsData.Ws_Back_Url.IsEmpty() == true)
					{
						lbsData.Ws_Back_Url = lbsData.WsUrl;
					}
					if (lbsData.Wss_Back_Url.IsEmpty() == true)
					{
						lbsData.Wss_Back_Url = lbsData.WssUrl;
					}
				}
			}
			catch (Exception exception)
			{
				Log.Warning(exception, "Failed to convert lbs data to AirLBSData");
			}

			return lbsData;
		}

		/// <summary>
		/// Declared with new rather than override, so calls through an object reference use the
		/// base ToString instead.
		/// </summary>
		public new string ToString()
		{
			return string.Format("AirLBSData : WssUrl = {0}, WsUrl = {1}, WebUrl = {2}, Ws_Back_Url = {3}, Wss_Back_Url = {4}", this.WssUrl, this.WsUrl, this.WebUrl, this.Ws_Back_Url, this.Wss_Back_Url);
		}

		public AirLBSData()
		{
			Code = string.Empty;
			Msg = string.Empty;
			WebUrl = string.Empty;
			WssUrl = string.Empty;
			WsUrl = string.Empty;
			RealDataUrl = string.Empty;
			Ws_Back_Url = string.Empty;
			Wss_Back_Url = string.Empty;
		}

		/// <summary>
		/// 没有可用的连接地址
		/// </summary>
		public bool IsEmpty()
		{
			// Back-up and web URLs are not considered.
			return WsUrl.IsEmpty() && WssUrl.IsEmpty();
		}
	}
}
