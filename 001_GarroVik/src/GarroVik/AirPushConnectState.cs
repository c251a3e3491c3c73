/*
 * Numbers push connection states 0 to 3; None is an alias for NotConnected, both 0.
 */
namespace GarroVik
{
	public enum AirPushConnectState
	{
		NotConnected = 0,
		Connecting,
		ReConnecting,
		Connected,
		None = NotConnected
	}
}
