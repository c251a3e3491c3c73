/*
 * Numbers account and token types 0 to 4; the default value 0 is Facebook.
 */
namespace GarroVik
{
	public enum AirTpType
	{
		Facebook = 0,
		Google = 1,
		Twitter = 2,
		Account = 3, // 用户登录
		Token = 4 // JToken
	}
}
