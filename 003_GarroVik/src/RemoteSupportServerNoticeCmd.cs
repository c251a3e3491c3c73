namespace GarroVik
{
	/// <summary>
	/// The commands of the remote-support (SOS) channel of AirDevicePipe: "share_request" is the
	/// message type that carries them, the others are the commands in its body. The values are the
	/// ones that the older pipe of 001 (AirDevicePipe) sends for the same calls.
	/// </summary>
	public static class RemoteSupportServerNoticeCmd
	{
		public const string Response_Share_Request = "share_request";
		public const string Response_Keep_Alive = "remote_support/heartbeat";
		public const string Response_Set_Config = "remote_support/set_config";
		public const string Response_Screen_Ready = "remote_support/request_screen_share";
		public const string Response_Stream_Status = "remote_support/webrtc_status";
		public const string Response_Stream_End = "remote_support/disconnect";
		public const string Response_File = "remote_support/file";
		public const string Response_Text = "remote_support/text";
		public const string Response_Tip = "remote_support/tip";
		public const string Response_Device_Info = "remote_support/request_device_info";
		public const string Respone_VoipState = "remote_support/voip";
		public const string Response_Mouse_State = "remote_support/gesture";
	}
}
