namespace GarroVik
{
	/// <summary>
	/// Default values that AirConfig gives a statistics setting that was never stored.
	/// </summary>
	public static class AirStatValue
	{
		// 从Bug模块
		public const string Mirror_FromShowBug = "FromShowBug";

		// 无
		public const string Value_None = "None";
	}
}
