namespace GarroVik
{
	public static class AirConst
	{
		// The name of the thread that refreshes the user's data.
		public const string Refresh_Thread = "Refresh_Thread";
	}
}
