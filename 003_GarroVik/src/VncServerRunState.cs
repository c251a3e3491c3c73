/*
 * VNC server state: Unknown 0, Run 1, Stop 2.
 */
namespace GarroVik
{
	public enum VncServerRunState
	{
		Unknown,
		Run,
		Stop
	}
}
