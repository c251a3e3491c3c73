// Stand-in for the vendor's servers that the app's jobs report to and store with: feedback, log
// uploads and error reports (kept under received/), the update check and its change log, the
// statistics (appended to received/stats.log), the cloud's upload authorisation and the storage's
// form and block uploads (the file kept under received/cloud/<key>), the account's avatar, and the
// stream's servers for a mirror (transform_info).
// Answered by path, as the rest of Routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Server
{
	public static partial class Routes
	{
		// The blocks of uploads in progress, by the ctx handed out for each.
		static readonly Dictionary<string, byte[]> blocks = new Dictionary<string, byte[]> ();

		static JToken Jobs (Request req)
		{
			switch (req.Path) {
			case "/api/pc_feedback":
				return new JObject { ["code"] = 1, ["data"] = new JObject { ["feedbackid"] = Keep ("feedback", req.Query + "\n" + Decrypt (req ["q"])) } };
			case "/api/log":
				return new JObject { ["stat"] = 1, ["id"] = Keep ("log", req.Query + "\n" + Encoding.UTF8.GetString (req.Body)) };
			case "/api/crash":
				return new JObject { ["stat"] = 1, ["id"] = Keep ("crash", req.Query + "\n" + Encoding.UTF8.GetString (req.Body)) };
			case "/api/check_version":
				return Update (req ["app_v"], req.Host);
			case "/update_log":
				return new JValue (Encoding.UTF8.GetBytes ((string)data ["changeLog"]));
			// the cloud's authorisation for an upload (a file, or a log for feedback): the storage and a new key
			case "/api/get_upload_auth":
			case "/api/get_feedback_auth":
				return new JObject { ["code"] = 1, ["https_post_url"] = "qiniu", ["post_data_map"] = new JObject {
					["key"] = Guid.NewGuid ().ToString ("N"), ["token"] = Guid.NewGuid ().ToString ("N") } };
			// the stream's servers (signal and turn) for the caller's PC and its phone, with new passwords each time:
			// the app formats its target into a URL with no slot for it, so the account's phone is the target
			case "/api/transform_info":
				var caller = Caller (req);
				var phone = caller? ["phones"].FirstOrDefault ();
				if (phone == null)
					return Failed (-4);
				Func<string, JObject> login = name => new JObject { ["username"] = name, ["password"] = Guid.NewGuid ().ToString ("N"), ["client"] = name };
				return new JObject { ["code"] = 1, ["data"] = new JObject {
					["signal"] = new JObject { ["tcp"] = "tcp://" + req.Host + ":1883", ["node"] = login ("pc-" + caller ["id"]), ["source"] = login ((string)phone ["id"]) },
					["turn"] = new JObject { ["username"] = caller ["id"], ["password"] = Guid.NewGuid ().ToString ("N"), ["uris"] = new JArray ("turn:" + req.Host + ":3478") } } };
			}
			if (req.Path.StartsWith ("/avatar/", StringComparison.Ordinal))
				return new JValue (Convert.FromBase64String ((string)AccountById (Path.GetFileNameWithoutExtension (req.Path)) ["avatar"]));
			// the storage: a block, the file made of blocks, a file in a form
			if (req.Path.StartsWith ("/mkblk/", StringComparison.Ordinal)) {
				string ctx = Guid.NewGuid ().ToString ("N");
				blocks [ctx] = req.Body;
				return new JObject { ["ctx"] = ctx, ["checksum"] = ctx, ["crc32"] = Crc32 (req.Body) };
			}
			if (req.Path.StartsWith ("/mkfile/", StringComparison.Ordinal)) {
				string key = Encoding.UTF8.GetString (Convert.FromBase64String (req.Path.Split ('/').Last ().Replace ('-', '+').Replace ('_', '/')));
				var ctxs = Encoding.UTF8.GetString (req.Body).Split (',');
				return Store (key, ctxs.SelectMany (c => blocks [c]).ToArray ());
			}
			if (req.Host.StartsWith ("upload.", StringComparison.Ordinal) && req.Method == "POST")
				return FormUpload (req);
			if (req.Host.StartsWith ("stat3.", StringComparison.Ordinal)) {
				Directory.CreateDirectory (dataDir);
				File.AppendAllText (Path.Combine (dataDir, "stats.log"), string.Format ("{0} {1} {2} {3}\n", req.Method, req.Path, req.Query, Encoding.UTF8.GetString (req.Body)));
				return new JObject { ["code"] = 1, ["stat"] = 1 };
			}
			return Friends (req);
		}

		// The account's avatar as AirUser reads it (its downloadUrl), where the data holds a picture: on the file
		// host, the only one (with the guide's) that the app's download takes addresses of.
		static JToken Avatar (JToken account) => account ["avatar"] == null ? null :
			new JObject { ["downloadUrl"] = "http://file.mobilelink.example/avatar/" + account ["id"] + ".png" };

		// What a job sent, kept as a file of the kind's folder; its number there.
		static int Keep (string kind, string text)
		{
			string dir = Path.Combine (dataDir, kind);
			Directory.CreateDirectory (dir);
			int n = Directory.GetFiles (dir).Length + 1;
			File.WriteAllText (Path.Combine (dir, n + ".txt"), text);
			return n;
		}

		static JObject Store (string key, byte[] file)
		{
			string dir = Path.Combine (dataDir, "cloud");
			Directory.CreateDirectory (dir);
			File.WriteAllBytes (Path.Combine (dir, key), file);
			return new JObject { ["code"] = 1, ["key"] = key, ["hash"] = Convert.ToBase64String (MD5.Create ().ComputeHash (file)) };
		}

		// A multipart form of token, key and file: the file kept under its key.
		static JObject FormUpload (Request req)
		{
			string type = req.Headers ["Content-Type"];
			string boundary = "--" + type.Substring (type.IndexOf ("boundary=", StringComparison.Ordinal) + 9).Trim ('"');
			string body = Encoding.GetEncoding (28591).GetString (req.Body);
			var fields = new Dictionary<string, string> ();
			foreach (var part in body.Split (new[] { boundary }, StringSplitOptions.None)) {
				int head = part.IndexOf ("\r\n\r\n", StringComparison.Ordinal);
				int name = part.IndexOf ("name=\"", StringComparison.Ordinal);
				if (head < 0 || name < 0)
					continue;
				name += 6;
				fields [part.Substring (name, part.IndexOf ('"', name) - name)] = part.Substring (head + 4, part.Length - head - 6);
			}
			return Store (fields ["key"], Encoding.GetEncoding (28591).GetBytes (fields ["file"]));
		}

		// "No update" unless the data names a version whose number (major * 10000 + minor * 100 + third, as
		// the app counts its app_v) is above the asking one.
		static JObject Update (string asking, string host)
		{
			var latest = ((string)data ["latestVersion"]).Split ('.').Select (p => int.TryParse (p, out int n) ? n : 0).Concat (new[] { 0, 0, 0 }).ToArray ();
			int number = latest [0] * 10000 + latest [1] * 100 + latest [2];
			if (!int.TryParse (asking, out int current) || number <= current)
				return new JObject { ["code"] = 0, ["msg"] = "no update" };
			return new JObject { ["code"] = 1, ["data"] = new JObject {
				["app_ver"] = data ["latestVersion"], ["inner_ver"] = number, ["can_ignore"] = true, ["force_update"] = false,
				["md5"] = "", ["url_download"] = "", ["url_updatelog"] = "http://" + host + "/update_log" } };
		}

		// The app's request body q: hex of DES-CBC with its key as the IV too ("CHANGEME", the placeholder it holds).
		static string Decrypt (string hex)
		{
			var bytes = Enumerable.Range (0, hex.Length / 2).Select (i => Convert.ToByte (hex.Substring (2 * i, 2), 16)).ToArray ();
			var key = Encoding.UTF8.GetBytes ("CHANGEME");
			using (var des = DES.Create ())
				return Encoding.UTF8.GetString (des.CreateDecryptor (key, key).TransformFinalBlock (bytes, 0, bytes.Length));
		}

		static uint Crc32 (byte[] bytes)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in bytes) {
				crc ^= b;
				for (int i = 0; i < 8; i++)
					crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
			}
			return ~crc;
		}
	}
}
