using System;
namespace SeldeVia 
{
	/// <summary>
	/// Byte measure.
	/// The Binary Standard
	/// </summary>
	public enum ByteMeasure : long
	{
		/// <summary>
		/// Each unit is 1024 times the one before; for example Megabytes = 1024 × 1024 = 1048576.
		/// </summary>
		Bytes = 1,
		Kilobytes = 1024,
		Megabytes = 1048576,
		Gigabytes = 1073741824,
		Terabytes = 1099511627776,
		Petabytes = 1125899906842624,
		Exabytes = 1152921504606846976
	}
}
