/*
 * Keys for transfer list groups; Unknow is -1, so Home is 0.
 */
namespace GarroVik
{
	public enum AirTransferGroupKey
	{
		Unknow = -1,
		Home,
		Nearby,
		Friend,
		DevicesGroup,
		Devices,
		NearestGroup,
		Nearest,
		NonRoot,
		RemoteSupport
	}
}
