using Serilog;

namespace GarroVik
{
	/// <summary>
	/// One line into the app's log.
	/// </summary>
	public static class Logger
	{
		public static void Info(string message)
		{
			Log.Information(message);
		}
	}
}
