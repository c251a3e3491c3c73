/*
 * Lists camera session results; Unknow is -1, so None is 0 and Ok is 1.
 */
namespace GarroVik
{
	public enum CameraResultEnum
	{
		Unknow = -1,
		None ,
		Ok,
		Connecting,
		StopCamera,
		RecvImage,
		CameraFail,
		CameraDestroyed,
		UnPermission,
		WebsocketConnectFailed,
		CantRecvImage,
		NoRemoteAccess,
		UseByOtherClient
	}
}
