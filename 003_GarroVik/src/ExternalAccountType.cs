namespace GarroVik
{
	/// <summary>
	/// The instant messaging protocols that the phone sends in an IM row's protocol column
	/// (Android's ContactsContract Im.PROTOCOL_* values).
	/// </summary>
	public enum ExternalAccountType
	{
		Custom = -1,
		Aim = 0,
		Msn = 1,
		Yahoo = 2,
		Skype = 3,
		QQ = 4,
		GoogleTalk = 5,
		Icq = 6,
		Jabber = 7,
		NetMeeting = 8
	}
}
