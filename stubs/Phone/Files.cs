// Stand-in for the Android phone's file transfer: the file port (on the phone's one port, see Lan.Files)
// that takes the files, folders and texts the app sends (TaskAction.SendFollowInfo and its text send) into
// storage/Download, and the phone's own send of a file to the app's file server (read by TaskSocket and
// TaskSocketHeader); and its clipboard as the app sets and gets it. Not the phone's own code.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		// The app's file server, as the app's text to the phone names it (its source ip and port).
		static string pcAddress;

		static void AddFileRoutes ()
		{
			// The clipboard as the app sets it (type, content) and reads it back (content).
			routes ["/sdctl/comm/clipboard/set"] = r => {
				File.WriteAllText (Path.Combine (dataDir, "clipboard.txt"), r ["content"]);
				return Reply.Json (new JObject { ["result"] = "ok" });
			};
			routes ["/sdctl/comm/clipboard/get"] = r => Reply.Json (new JObject { ["type"] = "text", ["content"] = File.ReadAllText (Path.Combine (dataDir, "clipboard.txt")) });
		}

		static string Inbox => Directory.CreateDirectory (Path.Combine (dataDir, "storage", "Download")).FullName;

		static int ReadInt (Stream s)
		{
			var b = ReadAll (s, 4);
			return b [0] << 24 | b [1] << 16 | b [2] << 8 | b [3];
		}

		static void WriteInt (Stream s, int value) => s.Write (new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);

		static byte[] ReadAll (Stream s, long count)
		{
			var buffer = new byte[count];
			for (int read = 0; read < count;) {
				int n = s.Read (buffer, read, (int)count - read);
				if (n <= 0)
					throw new IOException ("closed");
				read += n;
			}
			return buffer;
		}

		/// <summary>
		/// One connection of the app's sends: headers {package_type 0 file, 1-3 folder start/entry/end, 4 text;
		/// source_name, source_size, source_type 1 for a folder}, each answered 1 (success), a file's bytes
		/// answered once more. A name that leaves the inbox is answered 0 (fail).
		/// </summary>
		static void ReceiveFiles (Stream s)
		{
			const int Success = 1, Fail = 0;
			try {
				while (true) {
					var head = JObject.Parse (Encoding.UTF8.GetString (ReadAll (s, ReadInt (s))));
					// A nearby batch offered for approval (BatchTask.SendVerify): the phone's user allows it (TaskReplyType.Allows).
					if (head ["versionStatus"] != null) {
						WriteInt (s, 4);
						return;
					}
					if ((int)head ["package_type"] == 4) {
						var text = JObject.Parse ((string)head ["ntf_data"]);
						pcAddress = head ["source"] ["ip"] + ":" + head ["source"] ["port"];
						lock (routes)
							File.AppendAllText (Path.Combine (Inbox, "texts.txt"), (string)text ["msg"] + "\n");
						Console.Error.WriteLine ("phone: text from the app stored");
						WriteInt (s, Success);
						return;
					}
					string path = Path.GetFullPath (Path.Combine (Inbox, (string)head ["source_name"]));
					if (!path.StartsWith (Inbox + Path.DirectorySeparatorChar)) {
						WriteInt (s, Fail);
						return;
					}
					WriteInt (s, Success);
					if ((int)head ["source_type"] == 1) {
						Directory.CreateDirectory (path);
					} else {
						File.WriteAllBytes (path, ReadAll (s, (long)head ["source_size"]));
						Console.Error.WriteLine ("phone: file from the app stored: {0}", path);
						WriteInt (s, Success);
					}
					if ((int)head ["package_type"] == 0 || (int)head ["package_type"] == 3)
						return;
				}
			} catch (IOException) {
			}
		}

		/// <summary>
		/// The phone sends a file of its own to the app's file server, as TaskSocketHeader reads it: task_type 0
		/// (a file), transfer_from 2 (under which TaskSocket finds a device of the account), file_id, file_name,
		/// file_size; the app answers 1 for the header and 1 for the bytes.
		/// </summary>
		static string SendFile (string file)
		{
			if (pcAddress == null)
				return "nopc sendfile (no text from the app has named its file server yet)";
			if (!File.Exists (file))
				return "missing " + file;
			var bytes = File.ReadAllBytes (file);
			var head = new JObject {
				["task_type"] = 0, ["channel_id"] = DeviceId, ["device_id"] = DeviceId, ["device_type"] = 1, ["transfer_from"] = 2,
				["ver"] = (int)phone ["app_version"], ["file_id"] = ++seq, ["file_name"] = Path.GetFileName (file),
				["file_size"] = bytes.Length, ["total_size"] = bytes.Length, ["batch_id"] = 0, ["verify_status"] = 0
			};
			var parts = pcAddress.Split (':');
			using (var client = new TcpClient (parts [0], int.Parse (parts [1])))
			using (var s = client.GetStream ()) {
				var header = Encoding.UTF8.GetBytes (head.ToString (Newtonsoft.Json.Formatting.None));
				WriteInt (s, header.Length);
				s.Write (header, 0, header.Length);
				int reply = ReadInt (s);
				if (reply != 1)
					return "refused sendfile " + reply;
				s.Write (bytes, 0, bytes.Length);
				reply = ReadInt (s);
				return reply == 1 ? "ok sendfile " + head ["file_id"] : "failed sendfile " + reply;
			}
		}
	}
}
