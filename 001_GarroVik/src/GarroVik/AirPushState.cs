/*
 * Codes push message stages 1 to 6; the default value 0 matches no member.
 */
namespace GarroVik
{
	public enum AirPushState
	{
		PreSend = 0x1,
		SendSuccess = 0x2,
		SendFailed = 0x3,
		RecvSuceess = 0x4,
		DecryptSuccess = 0x5,
		DecryptFail = 0x6,
	}
}
