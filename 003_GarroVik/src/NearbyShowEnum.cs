/*
 * Nearby display modes; Unknow is -1 and Normal is the 0 default.
 */
namespace GarroVik
{
	public enum NearbyShowEnum
	{
		Unknow = -1,
		Normal = 0,
		Nearby = 1,
		Friend = 2
	}
}
