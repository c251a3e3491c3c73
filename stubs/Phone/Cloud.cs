// Stand-in for the Android phone's cloud backup service, as the app's cloud tab (AirCloudAdapter) asks it: the
// phone's backup state (the PC it backs up to and the time of its newest photo), the list of photos under
// storage/DCIM newer than the PC's mark, each photo's bytes (with its MD5), the PC's progress, its heartbeat, its cancel
// and its end (the backup's status, answered with the phone's marks).
// The PC that the phone's user chose is kept in cloud.json ({"pc_id", "progress", "total", "canceled", "backup_status"}).
// Not the phone's own code.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		static string Photos => Path.Combine (dataDir, "storage", "DCIM");

		static long Modified (string file) => new DateTimeOffset (File.GetLastWriteTimeUtc (file)).ToUnixTimeMilliseconds ();

		static void AddCloudRoutes ()
		{
			// ask_uts: the PC chosen on the phone, and the marks (newest photo, newest video) the PC compares with its own.
			routes ["/sdctl/cloud/ask_uts"] = r => Reply.Json (new JObject {
				["device_id"] = Load ("cloud.json") ["pc_id"], ["timestamp"] = Newest (), ["video"] = 0
			});
			// ask_list: the photos newer than last_time_stamp, as AirCloudItem reads them (a path under storage).
			routes ["/sdctl/cloud/ask_list"] = r => {
				long since = long.TryParse (r ["last_time_stamp"], out var t) ? t : 0;
				var list = new JArray (Directory.GetFiles (Photos, "*", SearchOption.AllDirectories).Where (f => Modified (f) > since).Select (f => new JObject {
					["filepath"] = "/" + f.Substring (dataDir.Length + "/storage/".Length), ["size"] = new FileInfo (f).Length,
					["modified_time"] = Modified (f), ["rootPath"] = "/" + Path.GetDirectoryName (f).Substring (dataDir.Length + "/storage/".Length)
				}));
				SaveCloud (c => { c ["progress"] = 0; c ["total"] = list.Count; c ["canceled"] = false; });
				return Reply.Json (new JObject { ["filelist"] = list, ["videolist"] = new JArray () });
			};
			routes ["/sdctl/cloud/ask_file"] = r => {
				string file = Path.GetFullPath (Path.Combine (dataDir, "storage", r ["path"].TrimStart ('/')));
				if (!file.StartsWith (Photos + Path.DirectorySeparatorChar) || !File.Exists (file))
					return Reply.Missing;
				// The MD5 header is the hash of the file's first 20 MiB, which the app checks the download against.
				var bytes = File.ReadAllBytes (file);
				using (var md5 = System.Security.Cryptography.MD5.Create ())
					return new Reply { Type = "application/octet-stream", Body = bytes, Headers = "MD5: " + BitConverter.ToString (md5.ComputeHash (bytes, 0, Math.Min (bytes.Length, 20 << 20))).Replace ("-", "") + "\r\n" };
			};
			routes ["/sdctl/cloud/file_status"] = r => {
				SaveCloud (c => { c ["progress"] = r.Int ("progress"); c ["total"] = r.Int ("total"); });
				return Reply.Json (new JObject { ["result"] = 1 });
			};
			// The backup runs on the phone from ask_list until the last file's status or a cancel.
			routes ["/sdctl/cloud/heartbeat"] = r => {
				var c = Load ("cloud.json");
				return Reply.Json (new JObject { ["result"] = !(bool)c ["canceled"] && (int)c ["progress"] < (int)c ["total"] ? 1 : 0 });
			};
			// request_update_lts: the end of a backup (backup_status 1 done, 0 not), answered with the marks the PC keeps next.
			routes ["/sdctl/cloud/request_update_lts"] = r => {
				SaveCloud (c => c ["backup_status"] = r.Int ("backup_status"));
				return Reply.Json (new JObject { ["result"] = 1, ["timestamp"] = Newest (), ["video"] = 0 });
			};
			routes ["/sdctl/cloud/cancel"] = r => {
				SaveCloud (c => c ["canceled"] = true);
				return Reply.Json (new JObject { ["result"] = 1 });
			};
		}

		static long Newest () => Directory.GetFiles (Photos, "*", SearchOption.AllDirectories).Select (Modified).DefaultIfEmpty (0).Max ();

		static void SaveCloud (Action<JObject> change)
		{
			lock (routes) {
				var cloud = Load ("cloud.json");
				change (cloud);
				Save ("cloud.json", cloud);
			}
		}
	}
}
