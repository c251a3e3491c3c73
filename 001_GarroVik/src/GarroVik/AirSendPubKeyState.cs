/*
 * Gives a public key send outcome; the default value 0 is neither member.
 */
namespace GarroVik
{
	public enum AirSendPubKeyState
	{
		Success = 1,
		Failed = 2
	}
}
