namespace GarroVik
{
	using System.Threading;
	using Serilog;

	/// <summary>
	/// Event tracking beside the app's own statistics reports: each event goes out as one
	/// measurement-protocol hit through WebHelper.PostStringForGA, off the caller's thread. The app
	/// holds no analytics property id, so tid is a placeholder, as SeldeVia.Common's keys are.
	/// </summary>
	public static class GoogleAnalyticsApi
	{
		const string _cntUrl = "http://www.google-analytics.com/collect";
		const string _cntTrackingId = "CHANGEME";

		public static void TrackEvent(string category, string action, string label = "", int value = 0)
		{
			Log.Debug("TrackEvent {Category} {Action} {Label} {Value}", category, action, label, value);
			var web = WebHelper.Share;
			string hit = string.Format("v=1&tid={0}&cid={1}&t=event&ec={2}&ea={3}&el={4}&ev={5}", _cntTrackingId,
				web.UrlEncode(AirSocket.Shares.UniqueID), web.UrlEncode(category), web.UrlEncode(action), web.UrlEncode(label), value);
			ThreadPool.QueueUserWorkItem(_ => web.PostStringForGA(_cntUrl, hit));
		}
	}
}
