namespace GarroVik
{
	/// <summary>
	/// The type of a message sent to a device; FILE is 6, as 001's BatchTask sends a file batch ("type": 6).
	/// </summary>
	public enum AirMessageType
	{
		FILE = 6
	}
}
