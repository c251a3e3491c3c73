namespace GarroVik
{
	/// <summary>
	/// 查询接口的参数名和返回的键名
	/// </summary>
	public static class AirQueryKey
	{
		public const string UID = "uid";
		public const string RESULT = "result";
	}
}
