namespace GarroVik
{
	/// <summary>
	/// Unknow is -1, so Transfer is 0 and the default value of an unset field.
	/// </summary>
	public enum AirTransferFrom
	{
		Unknow = -1,
		Transfer,
		Nearby,
		Friend,
		Notification,
		Email,
		LogFile,
		Home,
		NonRoot,
		RemoteSupport,
		Friend2Me,
		// names the device lists use: LAN and Device are the account's own devices, MyPc is one of them
		LAN = Transfer,
		Device = Transfer,
		MyPc = Transfer,
		None = Unknow

	}
}
