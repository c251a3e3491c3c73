/*
 * Exposes key values taken from SeldeVia's Common and creates random numeric IDs.
 */
using SeldeVia;

namespace GarroVik
{
	public static class AirCommon
	{
		public static byte[] Get_New_Key { get { return Common.Get_New_Key; } }

		public static string RgbKeyString { get { return Common.RgbKeyString; } }

		public static byte[] RgbKey { get { return System.Text.Encoding.UTF8.GetBytes(RgbKeyString); } }

		public static string CreatePid()
		{
			// Reads the first 8 hex digits of a new GUID as a number, so "0000001f" gives "31";
			// results range from 0 to 4294967295.
			return System.Convert.ToInt64(System.Guid.NewGuid().ToString("N").Substring(0, 8), 16).ToString();
		}
	}
}
