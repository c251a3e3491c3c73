/*
 * Lists audio playout results; Opened and Closed are aliases of Success and Close.
 */
namespace GarroVik
{
	public enum AudioPlayoutputStatusEnum
	{
		RemoteAccessDenied = -5,
		Failure = 0,
		Success = 1,
		PermissionDenied = 2,
		Permissioned = 4,
		Close = 8,
		Opened = Success,
		Closed = Close
	}
}
