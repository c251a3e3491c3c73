namespace GarroVik
{
	/// <summary>
	/// 线程名称
	/// </summary>
	public static class AirConst
	{
		public const string Refresh_Thread = "Refresh_Thread";
	}
}
