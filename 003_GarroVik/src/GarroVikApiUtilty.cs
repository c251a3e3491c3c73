namespace GarroVik
{
	/// <summary>
	/// The names and values that WebHelper puts in its requests and reads from the replies, and
	/// the texts its log lines and errors carry.
	/// </summary>
	public static class GarroVikApiUtilty
	{
		// Downloads are made only from these hosts: AirUrl's file host and its web host.
		public const string ApiDomain = "http://file.mobilelink.example/";
		public const string NewGuideDomain = "http://www.phonesuite.example/";

		public const string GET_METHOD = "GET";
		public const string POST_METHOD = "POST";

		public const string ContentType = "Content-Type";
		public const string ContentLength = "Content-Length";
		public const string Connection = "Connection";
		public const string APPLICATION_JSON = "application/json";
		public const string TEXT_HTML = "text/html";

		// Keys of a server reply: the result code, the service's own code when the result is 0,
		// and the message.
		public const string ErrorCode = "code";
		public const string ServicesCode = "error_code";
		public const string Msg = "msg";

		// NSURLErrorNotConnectedToInternet
		public const int NSURLErrorNotConnectedToInternet = -1009;

		// Where a log line or an error comes from
		public const string PostStringForJsonFrom = "WebHelper.PostStringForJson";
		public const string PostStringForGAFrom = "WebHelper.PostStringForGA";
		public const string getProfileImageFrom = "WebHelper.GetImageDataFromUrl";
		public const string GetStringFrom = "WebHelper.GetString";
		public const string PostDataFrom = "WebHelper.PostData";
	}
}
