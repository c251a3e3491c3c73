// Stand-in for the Android phone: what the app's notification commands do on the phone (AirSocket's
// ClearSingleNotification, ClearAllNotification, OpenNotification, ClickAction, ClickReply,
// AddBlackList, RemoveBlackList), each answered as ParseSimpleResult reads it. Not the phone's own code.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		static Reply Ok (bool done) => Reply.Json (new JObject { ["result"] = done ? "ok" : "none" });

		// Removes the stored notifications that match; answers whether any went.
		static Reply ClearNotifications (System.Func<JToken, bool> match)
		{
			lock (routes) {
				var list = LoadList ("notifications.json");
				var gone = list.Where (match).ToList ();
				gone.ForEach (n => n.Remove ());
				Save ("notifications.json", list);
				return Ok (gone.Count > 0);
			}
		}

		static bool Stored (Request r) => LoadList ("notifications.json").Any (n => (string)n ["pkg"] == r ["id"] && n ["id"].ToString () == r ["key"]);

		// The block list: add or remove a package; answers whether the list changed.
		static Reply Block (string pkg, bool add)
		{
			lock (routes) {
				var list = LoadList ("blocklist.json");
				bool listed = list.Any (p => (string)p == pkg);
				if (add && !listed)
					list.Add (pkg);
				if (!add && listed)
					list.Where (p => (string)p == pkg).ToList ().ForEach (p => p.Remove ());
				Save ("blocklist.json", list);
				return Ok (add != listed);
			}
		}

		static void AddNotifyRoutes ()
		{
			// id is the app's package (ApkID), key the notification's id (MsgID).
			routes ["/notify_clear"] = r => ClearNotifications (n => (string)n ["pkg"] == r ["id"] && n ["id"].ToString () == r ["key"]);
			routes ["/clear_all_notification"] = r => ClearNotifications (n => true);
			routes ["/notify_open"] = r => Ok (Stored (r));
			routes ["/notify_action"] = r => Ok (Stored (r) && r ["action"].Length > 0);
			routes ["/notify_reply"] = r => Ok (Stored (r) && r ["reply_content"].Length > 0);
			// The block list as AirDevice.JsonGetBlacklist reads it: error "0" and data [{ package_name, app_name }].
			routes ["/get_setting_rule"] = r => Reply.Json (new JObject { ["error"] = "0", ["data"] = new JArray (LoadList ("blocklist.json").Select (p => new JObject {
				["package_name"] = p, ["app_name"] = (string)LoadList ("notifications.json").FirstOrDefault (n => (string)n ["pkg"] == (string)p)? ["app"] ?? (string)p })) });
			routes ["/add_blacklist"] = r => Block (r ["apkid"], true);
			routes ["/remove_from_blacklist"] = r => Block (r ["apkid"], false);
		}
	}
}
