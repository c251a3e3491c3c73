/*
 * Declares the settable string properties and the AirDevice that every message type must expose.
 */
namespace GarroVik
{
	public interface IAirMsg
	{
		#region Get/Set

		string PID { get; set; }
		string PIDSrc { get; set; }
		string From { get; set; }
		AirDevice Device { get; set; }
		string PType { get; set; }
		string Identifier { get; set; }
		#endregion
	}
}
