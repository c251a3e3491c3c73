namespace GarroVik
{
	/// <summary>
	/// Fixed values of the link messages: the peer address "0.0.0.0" stands for this machine, and
	/// "win_identify" carries the mac's identify.
	/// </summary>
	public static class LocalAddresses
	{
		public const string GarroVikCloudAddress = "0.0.0.0";
		public const string WindowsIdentify = "mac_identify";
	}
}
