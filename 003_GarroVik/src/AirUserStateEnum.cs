namespace GarroVik
{
	/// <summary>
	/// The states are ordered, with All reached only after both friends and devices are in.
	/// </summary>
	public enum AirUserStateEnum
	{
		None,       //初始状态
		AfterGetFriend, //拿到好友数据时
		AfterGetDevices, //拿到设备时
		All //在线设备及朋友都拿到
	}
}
