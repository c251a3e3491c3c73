// Stand-in for the vendor's server: its accounts, their phones and the tokens it issued, held in
// memory and seeded from data.json, and the answer to each call that a job of the app reaches, in
// the form that the app's code reads it. Calls are told apart by their path (the host names only
// which of the vendor's servers the app meant).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Server
{
	public static partial class Routes
	{
		static JObject data;
		static string dataDir;
		static readonly object gate = new object ();

		public static void Load (string file, int phonePort)
		{
			data = JObject.Parse (File.ReadAllText (file));
			dataDir = Path.Combine (Path.GetDirectoryName (file), "received");
			foreach (var phone in data ["accounts"].SelectMany (a => a ["phones"]))
				if (phonePort != 0)
					phone ["port"] = phonePort;
		}

		static IEnumerable<JToken> Accounts => data ["accounts"];

		static JToken Account (string name) =>
			Accounts.FirstOrDefault (a => string.Equals ((string)a ["account"], name?.Trim (), StringComparison.OrdinalIgnoreCase));

		static JToken AccountById (string id) => Accounts.FirstOrDefault (a => (string)a ["id"] == id);

		// The account that issued a token of the given kind and value.
		static JToken ByToken (string kind, string value) =>
			string.IsNullOrEmpty (value) ? null : AccountById ((string)data ["tokens"].FirstOrDefault (t => (string)t [kind] == value)? ["account"]);

		public static string AccountOfSession (string session) => (string)ByToken ("session", session)? ["id"];

		// The signed-in account of a request: its session, else its jtoken.
		static JToken Caller (Request req) => ByToken ("session", req ["session"]) ?? ByToken ("jtoken", req ["jt"]);

		public static int Handle (Request req, out byte[] body, out string type)
		{
			type = "application/json";
			JToken reply;
			lock (gate)
				reply = Answer (req);
			if (reply == null) {
				body = Encoding.UTF8.GetBytes ("not found");
				return 404;
			}
			body = reply.Type == JTokenType.Bytes ? (byte[])reply : Encoding.UTF8.GetBytes (reply.ToString (Newtonsoft.Json.Formatting.None));
			return 200;
		}

		static JToken Answer (Request req)
		{
			var user = Caller (req);
			switch (req.Path) {
			// launch: the domain check, and the regional host list (no host is replaced: every host is here)
			case "/v2/check":
				return new JObject { ["code"] = 1, ["host"] = req.Host };
			case "/v2/lbs":
				return new JObject { ["code"] = 1, ["lbs"] = new JObject () };
			// sign-in: code 1 with the user and new tokens; -2 an unknown account, -3 a wrong password
			case "/LogApi/login":
				return SignIn (req ["mail"], req ["pwd"], req ["device_id"]);
			// the push and post addresses of the account
			case "/push/nf":
				return new JObject { ["code"] = 1, ["push"] = "ws://127.0.0.1:" + Program.Port, ["push_back"] = "ws://127.0.0.1:" + Program.Port };
			case "/post/nf":
				return new JObject { ["code"] = 1, ["post"] = "127.0.0.1:" + Program.Port };
			// the account's phones: the device list and their link state
			case "/api/get_user_info":
				return user == null ? Failed (-4) : new JObject { ["err"] = 1, ["devices"] = Devices (user) };
			case "/api/get_connect_link_state":
				return user == null ? Failed (-4) : new JObject { ["code"] = 1, ["Devices"] = Devices (user) };
			// this PC, registered for the account once the push channel is open
			case "/api/reg_pc":
				return user == null ? Failed (-4) : new JObject { ["code"] = 1, ["result"] = "pc-" + user ["id"] };
			// the account: its token refreshed (a new jtoken for the one sent), its user record, its data flow
			case "/oauth2/token/refresh":
				return user == null ? Failed (40004) : Refresh (req ["jt"]);
			case "/api/query_user_info":
				return user == null ? Failed (-4) : new JObject { ["code"] = 1, ["data"] = UserInfo (user) };
			case "/api/get_dataflow":
				return user == null ? Failed (-4) : new JObject { ["result"] = 1, ["datas"] = new JObject { ["upper_limit"] = user ["dataLimit"], ["used_flow"] = user ["dataUsed"] } };
			// a push or post to a phone of the account (code 0, as GetAirPushReturn reads it; the key ends in the
			// device id), and this PC's state that the app reports after sign-in (get_notify_pc, then update_pc)
			case "/v1/post/device":
				return user == null || !user ["phones"].Any (p => ("-" + req ["key"]).EndsWith ("-" + p ["id"], StringComparison.Ordinal)) ? Failed (-4) : new JObject { ["code"] = 0 };
			case "/v1/push/device":
				return user == null ? Failed (-4) : new JObject { ["code"] = 0 };
			case "/api/update_pc":
				return user == null ? Failed (-4) : new JObject { ["code"] = 1 };
			case "/api/common_config":
			case "/api/get_publicity":
				return new JObject { ["code"] = 1, ["data"] = new JArray () };
			}
			return Jobs (req);
		}

		static JObject UserInfo (JToken account) => new JObject {
			["account_id"] = account ["id"], ["email"] = account ["account"], ["nick_name"] = account ["nickname"],
			["mail_verify"] = (bool)account ["mailVerified"] ? 1 : 0, ["allowSendFolder"] = account ["allowSendFolder"]
		};

		static JObject Refresh (string jtoken)
		{
			var token = data ["tokens"].FirstOrDefault (t => (string)t ["jtoken"] == jtoken);
			if (token == null)
				return Failed (40004);
			token ["jtoken"] = Guid.NewGuid ().ToString ("N");
			return new JObject { ["code"] = 1, ["data"] = new JObject { ["jtoken"] = token ["jtoken"], ["jtoken_expired"] = 7200 } };
		}

		// The typed command `kickout <account> <reason>`: the account's sessions end (its tokens are dropped) and
		// its push channels get the message that says why, as HandleForAzureStream reads it: "password" (the
		// password was changed), or "elsewhere" (it signed in on another machine, whose id differs from this PC's).
		public static string Kickout (string name, string reason)
		{
			lock (gate) {
				var account = Account (name);
				if (account == null || (reason != "password" && reason != "elsewhere"))
					return "unknown " + name + " " + reason;
				string machine = Guid.NewGuid ().ToString ("N");
				var message = reason == "password" ? new JObject { ["type"] = "account", ["action"] = "pwd" }
					: new JObject { ["type"] = "account", ["action"] = "reset_pair", ["code"] = 0, ["agent_id"] = machine, ["new_id"] = machine };
				foreach (var token in data ["tokens"].Where (t => (string)t ["account"] == (string)account ["id"]).ToList ())
					token.Remove ();
				int sent = Push.Send ((string)account ["id"], message.ToString (Newtonsoft.Json.Formatting.None));
				return (sent > 0 ? "ok" : "nopush") + " kickout " + name + " " + reason;
			}
		}

		static JObject Failed (int code) => new JObject { ["code"] = code, ["msg"] = "failed" };

		static JObject SignIn (string mail, string pwd, string deviceId)
		{
			var account = Account (mail);
			if (account == null)
				return Failed (-2);
			// the password, or a token that an earlier sign-in issued (the auto sign-in)
			if (pwd != (string)account ["password"] && ByToken ("d_token", pwd) != account)
				return Failed (-3);
			string id = (string)account ["id"];
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds ();
			var token = new JObject { ["account"] = id };
			foreach (var kind in new[] { "d_token", "session", "jtoken", "refresh" })
				token [kind] = Guid.NewGuid ().ToString ("N");
			((JArray)data ["tokens"]).Add (token);
			return new JObject {
				["code"] = 1,
				["data"] = new JObject {
					["userid"] = id, ["account_id"] = id, ["email"] = account ["account"],
					["nickname"] = account ["nickname"], ["nick_name"] = account ["nickname"],
					["mail_verify"] = (bool)account ["mailVerified"] ? 1 : 0, ["has_pwd"] = true,
					["d_token"] = token ["d_token"], ["token"] = token ["d_token"], ["session_token"] = token ["session"],
					["jtoken"] = token ["jtoken"], ["jtoken_expired"] = 7200, ["refresh_jtoken"] = token ["refresh"],
					["refresh_jtoken_expired"] = 30 * 86400, ["expire"] = now + 30 * 86400,
					["devices"] = Devices (account), ["userAvatar"] = Avatar (account)
				}
			};
		}

		// The account's phones in the form of AirDevice.Convert, at their address on this machine.
		static JArray Devices (JToken account) => new JArray (account ["phones"].Select (p => new JObject {
			["account_id"] = account ["id"], ["deviceId"] = p ["id"], ["name"] = p ["name"], ["model"] = p ["model"],
			["manu"] = p ["manufacturer"], ["sdkApiLevel"] = p ["sdk"], ["osVersion"] = p ["android"],
			["appVersion"] = p ["appVersion"], ["is_pc"] = 1,
			["net_opts"] = new JObject { ["ip"] = "127.0.0.1", ["port"] = p ["port"], ["file_port"] = p ["port"] }
		}));
	}
}
