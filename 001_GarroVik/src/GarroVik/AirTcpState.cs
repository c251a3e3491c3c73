/*
 * Numbers TCP connection states; the default value 0 is Connecting, not None, which is -1.
 */
namespace GarroVik
{
	public enum AirTcpState
	{
		Error = -2,
		None = -1,
		Connecting = 0,
		Open = 1,
		Closing = 2,
		Closed = 3
	}
}
