/*
 * Holds event keys and window identifiers as string constants on a struct. Every member is const,
 * so no instance is needed, and each value is compiled into the code that uses it.
 */
namespace GarroVik
{
    // 定义各个功能模块的event key
    public struct AirKeys
    {
        public const string Open_CallKey = "Open_Call";
        public const string Open_NotifyKey = "Open_Notify";
        public const string Open_SMSKey = "Open_SMS";
        public const string Open_FileKey = "Open_File";
        public const string OpenPersonCenterKey = "openPersonCenter";
        public const string OpenSNSKey = "openSNS";
        public const string OpenFileTransferKey = "openFileTransfer";
        public const string CloudAlertKey = "CloudAlert";
        public const string SelectDeviceKey = "selectDevice";
        public const string SendMessageFromContactKey = "SendMessageFromContact";
        public const string DialCallKey = "dialCall";
        public const string Disable_Notify_Key = "disable";
        public const string Refresh_System_Notify_Key = "refreshSystem";
        public const string OpenSystem_Notify_Key = "openSystemNotify";
		/// <summary>
		/// Unlike most members here, this name has no Key suffix, but its value uses the same
		/// camelCase style as "openSNS".
		/// </summary>
		public const string ResizePushFailedView = "resizePushFailedView";
        public const string Open_AirMirror = "Open_AirMirror";

		/// <summary>
		/// The next three constants end in Identifier, and each value repeats the words of its
		/// name, such as "sos_main_window".
		/// </summary>
		public const string SOS_InputCode_Identifier = "sos_inputcode_window";
		public const string SOS_MainWindow_Identifier = "sos_main_window";
		public const string AirMirror_Device_Identifier = "AirMirror_Device";
        public const string PhoneVerifyKey = "phoneVerify";
    }
}
