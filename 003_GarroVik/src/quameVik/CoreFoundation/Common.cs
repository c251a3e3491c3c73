using System;
using System.Text;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The same helpers as SeldeVia.Common, under the name this library's callers use, and the
	/// few that only they call.
	/// </summary>
	public class Common : SeldeVia.Common
	{
		public static byte[] RgbKey
		{
			get { return Encoding.UTF8.GetBytes(RgbKeyString); }
		}

		public static void Log(string strText)
		{
			Serilog.Log.Information("{Text}", strText);
		}

		public static void Log(string strText, string funcTitle)
		{
			Serilog.Log.Information("{Title}: {Text}", funcTitle, strText);
		}

		public static string getOSVersion()
		{
			return GetMacOSVersion();
		}

		/// <summary>
		/// A database value as T: null and DBNull give the fallback, and so does a value that
		/// does not convert.
		/// </summary>
		public static T GetValue<T>(object value, T defaultValue)
		{
			if (value == null || value is DBNull)
				return defaultValue;
			try
			{
				return (T)Convert.ChangeType(value, typeof(T));
			}
			catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
			{
				return defaultValue;
			}
		}
	}
}
