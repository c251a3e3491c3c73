using System;
namespace SeldeVia
{
	/// <summary>
	/// Byte measure.
	/// The Linux Standard
	/// </summary>
	public enum LinuxByteMeasure : long
	{
		/// <summary>
		/// Each unit is 1000 times the one before; Exabytes (10^18) is listed ahead of Petabytes
		/// (10^15) but keeps its own value.
		/// </summary>
		Bytes = 1,
		Kilobytes = 1000,
		Megabytes = 1000000,
		Gigabytes = 1000000000,
		Terabytes = 1000000000000,
		Exabytes = 1000000000000000000,
		Petabytes = 1000000000000000
	}
}
