namespace GarroVik
{
	/// <summary>
	/// NONE is 0 and means no network.
	/// </summary>
	public enum NetWorkType
	{	
		NONE,
		LAN,//局域网
		WAN//广域网
	}
}
