/*
 * Builds a cloud download descriptor from a JSON object. Each known key that is present is copied
 * into its field, and missing keys leave the field at its initializer. Any exception is logged,
 * and the object is returned with whatever fields were filled before the failure.
 */
using System;
using Newtonsoft.Json;
using System.Security.Cryptography;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
	public class AirCloudDownloadInfo
	{
		public string FileName = string.Empty;
		public string Url = string.Empty;
		public long Size;
		public string Hash = string.Empty;
		public string DeviceID = string.Empty;
		public string HashAlgo = string.Empty;
		public string Key = string.Empty;
		public DateTime ExpireTime;

		public static AirCloudDownloadInfo Convert(JsonObject dict)
		{
			AirCloudDownloadInfo ret = new AirCloudDownloadInfo ();

			try {
				if (dict.ContainsKey ("filename"))
					ret.FileName = AirHelper.GetDescryptString (dict ["filename"].ToString ());
				if (dict.ContainsKey ("url"))
					ret.Url = dict ["url"].ToString ();
				if (dict.ContainsKey ("size"))
					long.TryParse (dict ["size"].ToString (), out ret.Size);
				if (dict.ContainsKey ("hash"))
					ret.Hash = dict ["hash"].ToString ();
				if (dict.ContainsKey ("channel_id"))
					ret.DeviceID = dict ["channel_id"].ToString ();
				if (dict.ContainsKey ("alg"))
					ret.HashAlgo = dict ["alg"].ToString ();
				if (dict.ContainsKey ("key"))
					ret.Key = dict ["key"].ToString ();
				if (dict.ContainsKey ("expire_time")) {
					long ts = 0;
					// If the value is not numeric, TryParse leaves ts at 0, and that 0 is still
					// converted and assigned to ExpireTime.
					long.TryParse (dict ["expire_time"].ToString (), out ts);
					ret.ExpireTime = ts.ToLocaltimeFromSeconds ();
				}
			} catch (Exception ex) {
				Common.LogException (ex.ToString (), "AirCloudDownloadInfo.Convert");
			}

			return ret;
		}
	}
}
