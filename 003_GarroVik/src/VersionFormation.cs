/*
 * Turns a dotted or comma-separated version string into a single long that sorts in the same order
 * as the versions do. FormatVersion splits the string, strips each part down to its digits with
 * FormatNumberString, and scales each part into its own decimal slot.
 */
using System;
using Mono.Data.Sqlite;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Security;

namespace GarroVik
{
	public class VersionFormation
	{
		private const long posThird = 10000;
		private const long posSecond = 100000000;
		private const long posFirst = 1000000000000;

		public VersionFormation ()
		{
		}

		public static long FormatVersion(string strVersion)
		{
			long lVersion = 0;

			try
			{
				string[] arrVer = strVersion.Replace(",", ".").Split(".".ToCharArray(), 
					StringSplitOptions.RemoveEmptyEntries);

				if(arrVer != null)
				{
					int nLen = arrVer.Length;

					if(nLen >= 1)
						lVersion += Convert.ToInt64(FormatNumberString(arrVer[0])) * posFirst;
					if(nLen >= 2)
						lVersion += Convert.ToInt64(FormatNumberString(arrVer[1])) * posSecond;
					if(nLen >= 3)
						lVersion += Convert.ToInt64(FormatNumberString(arrVer[2])) * posThird;
					if(nLen >= 4)
						lVersion += Convert.ToInt64(FormatNumberString(arrVer[3]));
				}
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
				// Runs when a part has no digits, or the input is null. A failed TryParse sets the
				// result to 0 and drops any partial sum.
				long.TryParse(strVersion, out lVersion);
			}

			// A zero result, such as from "0.0" or unparsable input, is treated as version 1.
			if(lVersion == 0) lVersion = posFirst;

			return lVersion;
		}

		private static string FormatNumberString(string strVersion)
		{
			StringBuilder sb = new StringBuilder();

			foreach(Char c in strVersion)
			{
				if(Char.IsNumber(c))
				{
					sb.Append(c);
				}
			}

			return sb.ToString();
		}
	}
}
