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
		RemoteSupport

	}
}
