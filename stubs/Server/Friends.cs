// Stand-in for the vendor's friend service, as the app asks it: a request to befriend an account by its mail
// (the add-friend sheet, AirSocket.AddFriend), kept in the asking account's "friends" ({id, status 0 pending,
// 1 accepted}) in memory, and the account's friends (AirSocket.GetFriends, at sign-in). The app sends its
// fields as q (hex of DES-CBC, as Decrypt in Jobs.cs reads it) and reads the reply encrypted the same way. The
// app joins "addreq?q=" and "newlist?q=" straight onto AirUrl.UrlFriend ("api/friend"), so the paths are
// /api/friendaddreq and /api/friendnewlist.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Server
{
	public static partial class Routes
	{
		static JToken Friends (Request req)
		{
			if (req.Path != "/api/friendaddreq" && req.Path != "/api/friendnewlist")
				return null;
			var ask = JObject.Parse (Decrypt (req ["q"]));
			var user = AccountById ((string)ask ["aid"]);
			var friend = Account ((string)ask ["fmail"]);
			JObject reply;
			if (user == null)
				reply = Failed (-4);
			else if (req.Path == "/api/friendnewlist")    // each friend as AirFriend.Convert reads it, with its status
				reply = new JObject { ["code"] = 1, ["data"] = new JObject { ["friends"] = new JArray (user ["friends"].Select (f => Friend (AccountById ((string)f ["id"]), (int)f ["status"]))) } };
			else if (friend == null)    // AirFriendErrCode.NotGarroVikUser
				reply = new JObject { ["code"] = 100, ["data"] = new JObject () };
			else if (user ["friends"].Any (f => (string)f ["id"] == (string)friend ["id"]))    // AirFriendErrCode.Exists
				reply = new JObject { ["code"] = 101, ["data"] = new JObject () };
			else {
				((JArray)user ["friends"]).Add (new JObject { ["id"] = friend ["id"], ["status"] = 0 });
				reply = new JObject { ["code"] = 1, ["data"] = Friend (friend, 0) };
			}
			return new JValue (Encoding.ASCII.GetBytes (Encrypt (reply.ToString (Newtonsoft.Json.Formatting.None))));
		}

		static JObject Friend (JToken account, int status) => new JObject {
			["fid"] = long.Parse ((string)account ["id"]), ["fmail"] = account ["account"], ["fnickname"] = account ["nickname"], ["status"] = status };

		// The reply as the app's GetDecryptString reads it: hex of DES-CBC with the key "CHANGEME" as the IV too.
		static string Encrypt (string text)
		{
			var key = Encoding.UTF8.GetBytes ("CHANGEME");
			var bytes = Encoding.UTF8.GetBytes (text);
			using (var des = DES.Create ())
				return BitConverter.ToString (des.CreateEncryptor (key, key).TransformFinalBlock (bytes, 0, bytes.Length)).Replace ("-", "");
		}
	}
}
