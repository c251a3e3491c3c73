/*
 * Numbers notification sources with fixed explicit values 0 to 8, so reordering keeps values.
 */
namespace GarroVik
{
	public enum AirNotifyType
	{
		Unknow = 0, Phone = 1, Server = 2, Transfer = 3,
		FriendAdd = 4, FriendResult = 5,
		Custom = 6,//自定义
		Alert = 7,
		SystemNotify = 8
	}
}
