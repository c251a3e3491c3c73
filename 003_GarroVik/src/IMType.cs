/*
 * Instant messaging services numbered from 0; Custom is last, at 11.
 */
namespace GarroVik
{
	public enum IMType
	{
		AIM = 0,
		GoogleTalk,
		Yahoo,
		MSN,
		ICQ,
		Jabber,
		Skype,
		QQ,
		Facebook,
		GaduGadu,
		NetMeeting,
		Custom
	}
}
