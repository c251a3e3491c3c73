namespace GarroVik
{
	/// <summary>
	/// default(AirRootState) is NotRooted, not Unknow.
	/// </summary>
	public enum AirRootState
	{
		Unknow = -1,// 调用发生了异常，权限未获取到
		NotRooted = 0, // 未获取到权限
		Rooted = 1, // root权限获取
		KingRoot = 2, // KingRoot
		ADBShell = 3// adb shell 模式
	}
}
