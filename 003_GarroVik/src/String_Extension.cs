using System.IO;

namespace GarroVik
{
	/// <summary>
	/// String forms of helpers that the callers use as extension methods.
	/// </summary>
	public static class String_Extension
	{
		/// <summary>
		/// AirHelper.GetDecryptString of value.
		/// </summary>
		public static string GetDecryptString(this string value, byte[] keys = null)
		{
			return AirHelper.GetDecryptString(value, keys);
		}

		/// <summary>
		/// The first free path like this one (FileHelper.GetFileName: "a.png", else "a_1.png", ...).
		/// </summary>
		public static string GetFileName(this string path)
		{
			return FileHelper.GetFileName(path);
		}
	}
}
