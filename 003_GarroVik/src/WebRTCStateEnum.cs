/*
 * WebRTC connection states numbered 0 to 8; Unknow is the default.
 */
namespace GarroVik
{
	public enum WebRTCStateEnum
	{
		Unknow,
		Connected,
		Initial,
		Offering,
		Ready,
		Stable,
		Disconnected,
		Closed,
		Error
	}
}
