namespace GarroVik
{
	public static class AirConstants
	{
		/// <summary>
		/// The texts that AirDataCollector sends with its reports and events.
		/// </summary>
		public static class Text
		{
			// The client type of this app in the reports.
			public const string Client = "mac";
			// The account sent while no one is signed in.
			public const string Zero = "0";
			public const string Deprecated = "Deprecated";
			public const string Quit = "Quit";
			public const string SendPCStartUpStat = "SendPCStartUpStat";
			public const string SendPCLoginStat = "SendPCLoginStat";
			public const string ForwardProxy = "ForwardProxy";
			public const string ERROR = "ERROR";
			public const string DeviceOpStat_Ok = "DeviceOpStat_Ok";
			public const string DeviceOpStat_Failed = "DeviceOpStat_Failed";
			// No file gives these two: each is its name, as its neighbours are.
			public const string ServerResponseCode = "ServerResponseCode";
			public const string UploadLogList = "UploadLogList";
		}
	}
}
