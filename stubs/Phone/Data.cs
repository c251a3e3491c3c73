// Stand-in for the Android phone: its data (SMS, calls, contacts, notifications) as kept in the data
// folder, and the forms in which the phone pushes a new item to the app. Not the phone's own code.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		static int NextId (JArray list) => list.Count == 0 ? 1 : list.Max (i => (int)i ["id"]) + 1;

		static JObject ContactOf (string number)
		{
			string digits = Digits (number);
			return LoadList ("contacts.json").OfType<JObject> ().FirstOrDefault (c => c ["numbers"].Any (n => Digits ((string)n) == digits));
		}

		static string Digits (string number) => new string ((number ?? "").Where (char.IsDigit).ToArray ());

		static string NameOf (string number) => (string)ContactOf (number)? ["name"] ?? "";

		/// <summary>Stores an SMS (type 1 received, 2 sent) in its thread: the thread of its number, or a new one.</summary>
		static JObject AddSms (string number, string text, int type)
		{
			lock (routes) {
				var list = LoadList ("sms.json");
				var same = list.FirstOrDefault (m => Digits ((string)m ["number"]) == Digits (number));
				int thread = same != null ? (int)same ["thread"] : (list.Count == 0 ? 1 : list.Max (m => (int)m ["thread"]) + 1);
				var sms = new JObject { ["id"] = NextId (list), ["thread"] = thread, ["number"] = number, ["content"] = text, ["time"] = Now, ["type"] = type, ["read"] = type == 1 ? 0 : 1 };
				list.Add (sms);
				Save ("sms.json", list);
				return sms;
			}
		}

		/// <summary>An SMS as AirSMS.Parse reads it.</summary>
		static JObject SmsPush (JObject sms) => new JObject {
			["phones_num"] = sms ["number"], ["phones_name"] = NameOf ((string)sms ["number"]), ["content"] = sms ["content"],
			["time"] = sms ["time"], ["groups_id"] = sms ["thread"], ["id"] = sms ["id"], ["type"] = sms ["type"]
		};

		static JObject AddNotification (string app, string title, string text)
		{
			lock (routes) {
				var list = LoadList ("notifications.json");
				var n = new JObject { ["id"] = NextId (list), ["pkg"] = "com." + app.ToLowerInvariant (), ["app"] = app, ["title"] = title, ["text"] = text, ["time"] = Now };
				list.Add (n);
				Save ("notifications.json", list);
				return n;
			}
		}

		/// <summary>A notification as AirNotify.Convert reads it (its text and time go under keys that the app hides, so they are not sent).</summary>
		static JObject NotificationPush (JObject n) => new JObject {
			["oid"] = n ["id"], ["pkg"] = n ["pkg"], ["id"] = n ["id"].ToString (), ["title"] = n ["title"], ["sbn"] = "0|" + n ["pkg"] + "|" + n ["id"],
			["appinfo"] = new JObject { ["name"] = n ["app"], ["time"] = n ["time"] }.ToString (Newtonsoft.Json.Formatting.None)
		};

		/// <summary>Stores a call in the log: type 1 incoming, 2 outgoing, 3 missed.</summary>
		static JObject AddCall (string number, int type, int duration)
		{
			lock (routes) {
				var list = LoadList ("calls.json");
				var call = new JObject { ["id"] = NextId (list), ["number"] = number, ["type"] = type, ["time"] = Now, ["duration"] = duration };
				list.Add (call);
				Save ("calls.json", list);
				return call;
			}
		}

		/// <summary>A call's state as AirCallState.Convert reads it (0 ringing, 1 off hook, 2 ended, 3 missed), with the
		/// caller's contact under c.call_ctt (as ConvertFromContactsString reads it) when the number is one.</summary>
		static JObject CallStatePush (JObject call, int state)
		{
			var contact = ContactOf ((string)call ["number"]);
			return new JObject {
				["numbers"] = call ["number"], ["nm"] = NameOf ((string)call ["number"]), ["state"] = state,
				["count"] = LoadList ("calls.json").Count (c => (int)c ["type"] == 3 && Digits ((string)c ["number"]) == Digits ((string)call ["number"])),
				["dur"] = call ["duration"], ["call_dt"] = call ["time"],
				["c"] = contact == null ? null : new JObject { ["call_ctt"] = new JArray (new JObject {
					["contactId"] = contact ["id"], ["numbers"] = call ["number"], ["nm"] = new JObject { ["displayname"] = contact ["name"] } }) }
			};
		}
	}
}
