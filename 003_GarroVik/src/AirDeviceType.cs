/*
 * Numbers device kinds. Unassigned members count up from the one before, so iOS_RemoteSupport is
 * 52.
 */
namespace GarroVik
{
	public enum AirDeviceType
	{
		Unknow,
		Android,
		Windows,
		Mac,
		Web,
		iOS,
		Friend,
		AndDroid_RemoteSupport = 51,
		iOS_RemoteSupport,
		Win_RemoteSupport,
		Mac_RemoteSupport = 84,
		Android_Attended_RemoteSupport = 91,
		iOS_Attended_RemoteSupport,
		Win_Attended_RemoteSupport,
		Unattended_RemoteSupport = 95,
		Win_Unattended_RemoteSupport = 97,
		/// <summary>
		/// Equals Mac, value 3.
		/// </summary>
		madroid = Mac
	}
}
