/*
 * Holds constant keys for common UI strings, and each value equals its field name, so a key is
 * looked up by that same text. As a struct with only const members, it carries no instance data.
 */
namespace GarroVik
{
	public struct ResourceStringKey
	{
		public const string Common_Abort = "Common_Abort";
		public const string Common_Accept = "Common_Accept";
		public const string Common_Yes = "Common_Yes";
		public const string Common_Cancel = "Common_Cancel";
		public const string Common_Delete = "Common_Delete";
		public const string Common_OK = "Common_OK";
		public const string Common_Save = "Common_Save";
		public const string Common_Retry = "Common_Retry";
		public const string Common_Known = "Common_Known";
		public const string Common_Close = "Common_Close";
		public const string Common_Error = "Common_Error";
		public const string Common_Unknown = "Common_Unknown";
		public const string Common_No = "Common_No";
	}
}
