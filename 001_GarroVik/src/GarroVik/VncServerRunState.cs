
/*
 * Run state of the VNC server; Unknown is zero and therefore the default.
 */
namespace GarroVik
{
	public enum VncServerRunState
	{
		Unknown = 0,
		Run = 1,
		Stop = 2,

	}
}
