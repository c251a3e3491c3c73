/*
 * Holds push connection and heartbeat settings with built-in defaults. Convert overlays the values
 * found under the body key of a server JSON object. Convert returns null when the input or its
 * body key is missing. It has no exception handling, so anything thrown while reading reaches the
 * caller.
 */
namespace GarroVik
{
	using System;
	using SeldeVia;

	public class AirPushConfig
	{
		public int ActiveUser = 10;
		public int ConnectingTimeout = 30;
		public int CnnInterval = 10;
		public int CnnMax = 10;
		public int PingInterval = 300;
		public int PingFailTry = 5;
		public int PingFailTryInterval = 30;
		public int PingTimeout = 10;
		public int PingDeviceMax = 5;
		public int PingDeviceInterval = 60;
		/// <summary>
		/// The only setting without a default, so it stays 0 unless ping_device_expire is present.
		/// </summary>
		public int PingDeviceOfflineExpire;
		public int BatchRetryCount = 5;

		public static AirPushConfig Convert(JsonObject dict)
		{
			AirPushConfig pushConfig = null;

			if (dict != null && dict.ContainsKey("body"))
			{
				int num;
				JsonObject jsonObject = dict["body"] as JsonObject;
				pushConfig = new AirPushConfig();

				// Zero is accepted for this key. For most keys below, a 0 is skipped and the
				// default is kept.
				if (jsonObject.ContainsKey("active_users_threshold"))
				{
					pushConfig.ActiveUser = jsonObject.GetInt("active_users_threshold");
				}

				if (jsonObject.ContainsKey("connecting_timeout"))
				{
					num = jsonObject.GetInt("connecting_timeout");
					// Example: a connecting_timeout of 0 leaves ConnectingTimeout at 30, while 45
					// replaces it.
					if (num != 0)
					{
						pushConfig.ConnectingTimeout = num;
					}
				}

				if (jsonObject.ContainsKey("reconnect_interval"))
				{
					num = jsonObject.GetInt("reconnect_interval");
					if (num != 0)
					{
						pushConfig.CnnInterval = num;
					}
				}

				if (jsonObject.ContainsKey("reconnect_max_num"))
				{
					// Taken as is, so a 0 here sets CnnMax to 0.
					pushConfig.CnnMax = jsonObject.GetInt("reconnect_max_num");
				}

				// Same rule as above: a 0 heartbeat interval keeps PingInterval at 300.
				if (jsonObject.ContainsKey("heartbeat_interval"))
				{
					num = jsonObject.GetInt("heartbeat_interval");
					if (num != 0)
					{
						pushConfig.PingInterval = num;
					}
				}

				if (jsonObject.ContainsKey("heartbeat_retry_num"))
				{
					num = jsonObject.GetInt("heartbeat_retry_num");
					if (num != 0)
					{
						pushConfig.PingFailTry = num;
					}
				}

				if (jsonObject.ContainsKey("heartbeat_retry_interval"))
				{
					num = jsonObject.GetInt("heartbeat_retry_interval");
					if (num != 0)
					{
						pushConfig.PingFailTryInterval = num;
					}
				}

				if (jsonObject.ContainsKey("heartbeat_timeout"))
				{
					num = jsonObject.GetInt("heartbeat_timeout");
					if (num != 0)
					{
						pushConfig.PingTimeout = num;
					}
				}

				if (jsonObject.ContainsKey("ping_device_max_number"))
				{
					num = jsonObject.GetInt("ping_device_max_number");
					if (num != 0)
					{
						pushConfig.PingDeviceMax = num;
					}
				}

				if (jsonObject.ContainsKey("ping_device_interval"))
				{
					num = jsonObject.GetInt("ping_device_interval");
					if (num != 0)
					{
						pushConfig.PingDeviceInterval = num;
					}
				}

				if (jsonObject.ContainsKey("ping_device_expire"))
				{
					// Taken as is, with zero included.
					pushConfig.PingDeviceOfflineExpire = jsonObject.GetInt("ping_device_expire");
				}

				if (jsonObject.ContainsKey("push_reconnect_alert_count"))
				{
					num = jsonObject.GetInt("push_reconnect_alert_count");
					if (num != 0)
					{
						pushConfig.BatchRetryCount = num;
					}
				}
			}

			return pushConfig;
		}
	}
}
