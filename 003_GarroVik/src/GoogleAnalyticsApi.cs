namespace GarroVik
{
	using Serilog;

	/// <summary>
	/// Event tracking beside the app's own statistics reports. The app holds no analytics
	/// property id to send hits to, so each event is written to the log.
	/// </summary>
	public static class GoogleAnalyticsApi
	{
		public static void TrackEvent(string category, string action, string label = "", int value = 0)
		{
			Log.Debug("TrackEvent {Category} {Action} {Label} {Value}", category, action, label, value);
		}
	}
}
