// Stand-in for the Android phone: its contacts as the app's GarrovikContact reads them over the LAN
// (/contact/modify, /contact, and a contact's photo at /sdctl/contactsv2/photo/one/<id>). Not the
// phone's own code.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		const string Mime = "vnd.android.cursor.item/";

		// A contact's rows: its name, one a number, and its photo; a row's _id is the contact's id * 100 + n.
		static JObject[] ContactRows (JToken c)
		{
			int id = (int)c ["id"];
			string name = (string)c ["name"];
			var rows = new[] { new JObject { ["raw_contact_id"] = id, ["_id"] = id * 100, ["mimetype"] = Mime + "name", ["display_name"] = name,
				["given_name"] = name.Split (' ') [0], ["family_name"] = name.Contains (' ') ? name.Substring (name.IndexOf (' ') + 1) : "" } }
				.Concat (c ["numbers"].Select ((n, i) => new JObject { ["raw_contact_id"] = id, ["_id"] = id * 100 + 1 + i, ["mimetype"] = Mime + "phone_v2", ["display_name"] = n, ["type"] = "2" })).ToList ();
			if (c ["photo"] != null)
				rows.Add (new JObject { ["raw_contact_id"] = id, ["_id"] = id * 100 + 99, ["mimetype"] = Mime + "photo" });
			return rows.ToArray ();
		}

		static void AddContactRoutes ()
		{
			// GetModifyTimeFromPhone: the time the contacts last changed.
			routes ["/contact/modify"] = r => Reply.Json (new JObject {
				["timestamp"] = new DateTimeOffset (File.GetLastWriteTimeUtc (Path.Combine (dataDir, "contacts.json"))).ToUnixTimeMilliseconds ()
			});
			// LoadPhoneData (Parse): list of ids, items (rows by mimetype), groups.
			routes ["/contact"] = r => {
				var contacts = LoadList ("contacts.json");
				return Reply.Json (new JObject {
					["list"] = new JArray (contacts.Select (c => new JObject { ["_id"] = c ["id"] })),
					["items"] = new JArray (contacts.SelectMany (ContactRows)), ["groups"] = new JArray ()
				});
			};
			// LoadPicture (UrlContact.GetAirPhoto): the photo of the photo row's _id.
			routes ["/sdctl/contactsv2/photo/one/{}"] = r => {
				var c = LoadList ("contacts.json").FirstOrDefault (x => x ["photo"] != null && ((int)x ["id"] * 100 + 99).ToString () == r.Tail);
				return c == null ? Reply.Missing : Reply.Bytes (File.ReadAllBytes (Path.Combine (dataDir, (string)c ["photo"])), "image/png");
			};
		}
	}
}
