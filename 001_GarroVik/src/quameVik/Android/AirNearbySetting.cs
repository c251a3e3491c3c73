/*
 * Holds three strings and a flag describing one nearby device setting.
 */
namespace quameVik.Android
{
	public class AirNearbySetting
	{
		public AirNearbySetting()
		{
		}
		public string DeviceId{get;set;}
	    public string DeviceName{get;set;}
	    public string IPAddress {get ;set;}
		
	    /// <summary>
	    /// 是否总是选择此设备
	    /// </summary>
	    public bool IsAlways{get;set;}

	}
}
