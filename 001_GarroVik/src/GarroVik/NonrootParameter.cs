/*
 * Plain holder for a timestamp plus a global and a local port number.
 */
namespace GarroVik
{
	public class NonrootParameter
	{
		public int Timestamp
		{ get; set; }

		public int GlobalPort
		{ get; set; }

		public int LocalPort
		{ get; set; }
	}
}
