/*
 * Knockout reasons numbered 0 to 5; KickOut is an alias of Normal.
 */
namespace GarroVik
{
	public enum KnockoutTypeEnum
	{
		Normal = 0,
		ChangedPwd = 1,
		UnBind = 2,
		RefreshTokenFail = 3,
		ViolationsAccount = 4,
		DeleteAccount = 5,
		KickOut = Normal
	}
}
