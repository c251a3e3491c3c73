namespace GarroVik
{
	/// <summary>
	/// The keys of a device in the server's device list, the paths and tip keys that AirDevice
	/// uses, and the names of its threads.
	/// </summary>
	public static class Strings
	{
		public const string DATABASE_ACCOUNTID = "account_id";
		public const string DATABASE_DEVICEID = "deviceId";
		public const string KEY_NAME = "name";
		public const string DATABASE_DEVICEMODEL = "model";
		public const string DATABASE_PICTUREURL = "model_pic";
		public const string DATABASE_SDKAPILEVEL = "sdkApiLevel";
		public const string KEY_OSVERSION = "osVersion";
		public const string DATABASE_MANUFACTURER = "manu";
		public const string KEY_SIMIMSI = "imsi";
		public const string KEY_RSA_PUBLIC = "pubkey";
		public const string DATABASE_ISBETA = "is_beta";
		public const string DATABASE_CREATEDATE = "create_date";
		public const string DATABASE_NET_OPTION = "net_opts";
		public const string DATABASE_NETOPTION = "netOpts";
		public const string KEY_REMARK = "remark";
		public const string DATABASE_ADDON_MATCH_PHONE_VERSION = "phone_versions";
		public const string DATABASE_ADDON_MATCH_MAC_VERSION = "mac_versions";

		// From the older device-list parser (001 quameVik.Android AirDevice.Convert): "channelToken", "logicKey",
		// "appVer" and "appVersion" ("appVersion" is read last there, as DATABASE_APPVERSION is read after KEY_APPVERSION here).
		public const string KEY_CHANNEL_TOKEN = "channelToken";
		public const string DATABASE_PASSWDKEY = "logicKey";
		public const string KEY_APPVERSION = "appVer";
		public const string DATABASE_APPVERSION = "appVersion";
		// No file gives these keys: each is the JSON key its name spells, in lower snake case.
		public const string DATABASE_DEV_ID = "dev_id";
		public const string KEY_DEVICE_TOKEN = "device_token";
		public const string KEY_CHANNEL_TOKEN_VALUE = "channel_token_value";
		public const string DATABASE_PASSWDKEY_VALUE = "passwdkey_value";
		public const string DATABASE_VERSION = "version";
		public const string DATABASE_GCMID = "gcmid";
		public const string KEY_SOS_GCM = "sos_gcm";
		public const string KEY_FCMID = "fcmid";
		public const string DATABASE_LAST_MAC_VERSION = "last_mac_version";
		public const string DATABASE_ISPC = "is_pc";
		public const string KEY_GROUPNAME = "group_name";
		// The key of a phone reply's error, as the other readers of a reply use it ("error").
		public const string KEY_ERROR = "error";
		// Guessed: no file gives the value of "no error"; "0", as a zero error code.
		public const string NO_ERROR_CODE = "0";

		// The phone's ping.
		public const string PING_METHOD = "/ping";
		// No file gives this path: built like PING_METHOD, from the name.
		public const string GET_SETTING_RULE_METHOD = "/get_setting_rule";

		// The tip keys; AirSocket turns "Sms" and "CallState" into their message types.
		public const string StatusChangeOfSMS = "Sms";
		public const string StatusChangeOfCall = "CallState";
		public const string StatusChangeOfMessage = "Message";

		// Names of a device's threads (followed by its id) and of the caller that stops them.
		public const string PING_LAN_METHOD = "PING_LAN_METHOD";
		public const string PING_WAN_METHOD = "PING_WAN_METHOD";
		public const string DEVICE_WAKEUP_METHOD = "DEVICE_WAKEUP_METHOD";
		public const string DEVICE_GETBLACKLIST_METHOD = "DEVICE_GETBLACKLIST_METHOD";
		public const string LEFT_METHOD = "LEFT_METHOD";

		/// <summary>
		/// The id of the row that holds the system's notifications.
		/// </summary>
		public static string GetSystemMessageDeviceId()
		{
			return AirDeviceKey.SysNotificationKey;
		}
	}
}
