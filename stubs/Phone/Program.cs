// Stand-in for the paired Android phone, for running and testing the desktop app on Linux: its LAN
// service (/checklogin and the /sdctl/... paths the app's screens send), its device pipe WebSocket and
// its Bonjour advertisement (Nearby.cs) and its data (a small folder read at start and changed by the app's
// actions). Typed commands on standard input are things that happen to a phone (an SMS, a notification, a
// missed call, a clipboard change, a file sent, the phone leaving or joining the LAN); each goes to the app
// over the pipe or, for a file, to the app's file server. It is not the phone's own code.
//   mono Phone.exe <port> [<dataDir>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		static Lan lan;
		static string dataDir;
		static JObject phone;
		static readonly HashSet<string> tokens = new HashSet<string> ();
		static readonly Dictionary<string, Func<Request, Reply>> routes = new Dictionary<string, Func<Request, Reply>> (StringComparer.OrdinalIgnoreCase);
		static long seq = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();

		static int Main (string[] args)
		{
			if (args.Length < 1) {
				Console.Error.WriteLine ("usage: mono Phone.exe <port> [<dataDir>]");
				return 2;
			}
			dataDir = Path.GetFullPath (args.Length > 1 ? args [1] : Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "data"));
			phone = Load ("phone.json");
			AddLinkRoutes ();
			AddSmsRoutes ();
			AddCallRoutes ();
			AddFileRoutes ();
			AddContactRoutes ();
			AddNotifyRoutes ();
			AddCallControlRoutes ();
			AddMirrorRoutes ();
			AddCloudRoutes ();
			lan = new Lan (int.Parse (args [0]), Route, token => tokens.Contains (token)) { Files = ReceiveFiles };
			lan.Start ();
			StartNearby ();
			Console.WriteLine ("listening {0}", lan.Port);
			for (string line = Console.ReadLine (); line != null; line = Console.ReadLine ()) {
				if (line.Trim ().Length == 0)
					continue;
				string answer;
				try {
					answer = Command (line.Trim ());
				} catch (Exception e) {
					answer = "error " + e.Message;
				}
				Console.WriteLine (answer);
			}
			StopNearby ();
			return 0;
		}

		static Reply Route (Request r)
		{
			// The token comes as __token, or as 7bb on the URLs that the app builds itself (a contact's photo).
			if (!r.Path.Equals ("/checklogin", StringComparison.OrdinalIgnoreCase) && !tokens.Contains (r ["__token"]) && !tokens.Contains (r ["7bb"]))
				return Reply.Refused;
			if (routes.TryGetValue (r.Path, out var handler))
				return handler (r);
			// A path that ends in an id: "/sdctl/sms/thread/3" is served by "/sdctl/sms/thread/{}".
			int slash = r.Path.LastIndexOf ('/');
			r.Tail = r.Path.Substring (slash + 1);
			return routes.TryGetValue (r.Path.Substring (0, slash) + "/{}", out handler) ? handler (r) : null;
		}

		static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds ();

		static string DeviceId => (string)phone ["device_id"];

		#region data folder

		// Read under Save's lock, so that a file is never read half written.
		static JObject Load (string name) { lock (routes) return JObject.Parse (File.ReadAllText (Path.Combine (dataDir, name))); }

		static JArray LoadList (string name) { lock (routes) return JArray.Parse (File.ReadAllText (Path.Combine (dataDir, name))); }

		static void Save (string name, JToken json)
		{
			lock (routes)
				File.WriteAllText (Path.Combine (dataDir, name), json.ToString ());
		}

		#endregion

		#region the link

		static void AddLinkRoutes ()
		{
			// PingLanOk reads a "port" key and "e2ee" (off here); LinkLanWithoutLocker reads result,
			// token, the pipe's socket_port, port, the app version and the Android SDK level.
			routes ["/checklogin"] = r => {
				var reply = new JObject { ["port"] = lan.Port, ["e2ee"] = false };
				if (!r.Args.ContainsKey ("token"))
					return Reply.Json (reply);
				string token = Guid.NewGuid ().ToString ("N");
				lock (tokens)
					tokens.Add (token);
				reply ["result"] = 1;
				reply ["token"] = token;
				reply ["socket_port"] = lan.Port;
				reply ["app_version"] = (int)phone ["app_version"];
				reply ["beta"] = false;
				reply ["androidsdk_int"] = (string)phone ["sdk"];
				reply ["usewifi"] = true;
				return Reply.Json (reply);
			};
			// The heart-beat's and GetDataFromPhone's own pings.
			routes ["/ping"] = r => Reply.Json (new JObject { ["result"] = "pong", ["device_id"] = DeviceId });
			routes ["/mtn"] = routes ["/ping"];
		}

		/// <summary>
		/// One thing the phone tells the app over its pipe, as RecvMsg reads it (the pipe adds the device): a
		/// controlMode that makes it a new message, and head { module, ack, data }.
		/// </summary>
		static int Tell (string module, string ack, JObject data)
		{
			var message = new JObject {
				["from"] = "phone",
				["type"] = ack,
				["time"] = Now,
				["controlMode"] = ++seq,
				["head"] = new JObject { ["module"] = module, ["ack"] = ack, ["data"] = data }
			};
			return lan.Send (message.ToString (Newtonsoft.Json.Formatting.None));
		}

		#endregion

		#region typed commands

		// The modules that RecvMsg dispatches on; the app holds them only as these placeholders.
		const string NotifyModule = "STR_459194", DataModule = "STR_168910";

		static string Command (string line)
		{
			var words = line.Split (new[] { ' ' }, 2);
			string rest = words.Length > 1 ? words [1] : "";
			switch (words [0]) {
			case "sms": {
				var p = rest.Split (new[] { ' ' }, 2);
				var sms = AddSms (p [0], p.Length > 1 ? p [1] : "", 1);
				return Sent ("sms " + sms ["id"], Tell (NotifyModule, "sms_send_success", SmsPush (sms)));
			}
			case "notify": {
				var p = rest.Split (new[] { ' ' }, 3);
				var n = AddNotification (p [0], p.Length > 1 ? p [1] : "", p.Length > 2 ? p [2] : "");
				return Sent ("notify " + n ["id"], Tell (NotifyModule, "message", NotificationPush (n)));
			}
			case "missedcall": {
				var call = AddCall (rest, 3, 0);
				int ringing = Tell (NotifyModule, "call_state", CallStatePush (call, 0));
				return Sent ("missedcall " + call ["id"], Math.Min (ringing, Tell (NotifyModule, "call_state", CallStatePush (call, 3))));
			}
			case "clipboard": {
				File.WriteAllText (Path.Combine (dataDir, "clipboard.txt"), rest);
				var data = new JObject { ["type"] = "backpush/parse/clipboard", ["data"] = new JObject { ["type"] = "text", ["content"] = rest } };
				return Sent ("clipboard", Tell (DataModule, "clipboard", data));
			}
			case "sendfile":
				return SendFile (rest);
			case "nearby":
				return Nearby (rest);
			}
			return "unknown " + words [0];
		}

		static string Sent (string what, int pipes) => pipes > 0 ? "ok " + what : "nopipe " + what;

		#endregion
	}
}
