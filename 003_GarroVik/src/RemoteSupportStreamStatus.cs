/*
 * Remote support stream status; ConnectFail is zero, the default value.
 */
namespace GarroVik
{
	public enum RemoteSupportStreamStatus
	{
		ConnectFail,
		Connected,
		Connecting,
		CancelConnect
	}
}
