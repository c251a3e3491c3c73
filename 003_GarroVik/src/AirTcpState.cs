/*
 * Lists TCP connection states; Error and None are negative, below Connecting at 0.
 */
namespace GarroVik
{
	public enum AirTcpState
	{
		Error = -2,
		None = -1,
		Connecting,
		Open,
		Closing,
		Closed
	}
}
