// Stand-in for the Android phone: the SMS paths as the app's SMS screen sends them and as its parsers
// (AirSMSGroup.Parse, SMSMessage.Parse, SendSingleSMS, AirSocket.SMS.cs) read the replies. Not the phone's own code.
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		static JObject Listed (System.Collections.Generic.IEnumerable<JObject> items) => new JObject { ["Object"] = new JArray (items) };

		/// <summary>A message as SMSMessage.Parse reads it.</summary>
		static JObject Message (JToken m) => new JObject {
			["messageid"] = m ["id"], ["group_id"] = m ["thread"], ["phone_number"] = m ["number"], ["name"] = NameOf ((string)m ["number"]),
			["time"] = m ["time"], ["read"] = m ["read"], ["content"] = m ["content"], ["type"] = m ["type"]
		};

		/// <summary>A thread as AirSMSGroup.Parse reads it, from its messages (newest last).</summary>
		static JObject Thread (IGrouping<int, JToken> t)
		{
			var last = t.OrderBy (m => (long)m ["time"]).Last ();
			return new JObject {
				["id"] = t.Key, ["count"] = t.Count (), ["unread_count"] = t.Count (m => (int)m ["read"] == 0), ["name"] = NameOf ((string)last ["number"]),
				["content"] = last ["content"], ["type"] = last ["type"], ["mobiles"] = last ["number"], ["date"] = last ["time"],
				["has_photo"] = ContactOf ((string)last ["number"])? ["photo"] != null
			};
		}

		static IOrderedEnumerable<IGrouping<int, JToken>> Threads () =>
			LoadList ("sms.json").GroupBy (m => (int)m ["thread"]).OrderByDescending (t => t.Max (m => (long)m ["time"]));

		/// <summary>Removes the messages that match; answers how many went (AirSocket.SMS.cs reads delcounts).</summary>
		static Reply DeleteSms (Func<JToken, bool> match)
		{
			lock (routes) {
				var list = LoadList ("sms.json");
				var gone = list.Where (match).ToList ();
				gone.ForEach (m => m.Remove ());
				Save ("sms.json", list);
				return Reply.Json (new JObject { ["result"] = gone.Count > 0 ? "ok" : "none", ["delcounts"] = gone.Count });
			}
		}

		static Reply MarkRead (Func<JToken, bool> match)
		{
			lock (routes) {
				var list = LoadList ("sms.json");
				var unread = list.Where (m => match (m) && (int)m ["read"] == 0).ToList ();
				unread.ForEach (m => m ["read"] = 1);
				Save ("sms.json", list);
				return Reply.Json (new JObject { ["result"] = "ok", ["set_counts"] = unread.Count });
			}
		}

		static void AddSmsRoutes ()
		{
			// time is the newest time wanted (less than 1: from now), pcount how many.
			routes ["/sdctl/sms/threadlist"] = r => {
				long before = r.Int ("time") > 0 ? long.Parse (r ["time"]) : long.MaxValue;
				return Reply.Json (Listed (Threads ().Where (t => t.Max (m => (long)m ["time"]) <= before).Take (r.Int ("pcount", 50)).Select (Thread)));
			};
			routes ["/sdctl/sms/thread/{}"] = r => {
				long before = r.Int ("time") > 0 ? long.Parse (r ["time"]) : long.MaxValue;
				var messages = LoadList ("sms.json").Where (m => m ["thread"].ToString () == r.Tail && (long)m ["time"] <= before)
					.OrderByDescending (m => (long)m ["time"]).Take (r.Int ("pcount", 50));
				return Reply.Json (Listed (messages.Select (Message)));
			};
			// The count messages of thread tid before message sid.
			routes ["/sdctl/sms/neighbors"] = r => Reply.Json (Listed (LoadList ("sms.json")
				.Where (m => m ["thread"].ToString () == r ["tid"] && (int)m ["id"] < r.Int ("sid", int.MaxValue))
				.OrderByDescending (m => (int)m ["id"]).Take (r.Int ("count", 20)).Select (Message)));
			// As the SMS screen's afterSearchSMSHandler reads them: a text search gives { list: [threads, each with
			// slist, the ids of its messages that match] }, a name search a plain array of threads.
			routes ["/sdctl/sms/search"] = r => {
				Func<JToken, bool> match = m => ((string)m ["content"]).IndexOf (r ["kw"], StringComparison.OrdinalIgnoreCase) >= 0;
				return Reply.Json (new JObject { ["list"] = new JArray (Threads ().Where (t => t.Any (match)).Select (t => {
					var thread = Thread (t);
					thread ["slist"] = new JArray (t.Where (match).Select (m => m ["id"]));
					return thread;
				})) });
			};
			routes ["/sdctl/sms/search/thread_by_name"] = r => Reply.Json (new JArray (Threads ()
				.Where (t => NameOf ((string)t.First () ["number"]).IndexOf (r ["name"], StringComparison.OrdinalIgnoreCase) >= 0 || ((string)t.First () ["number"]).Contains (r ["name"]))
				.Select (Thread)));
			routes ["/sdctl/sms/del/single/{}"] = r => DeleteSms (m => m ["id"].ToString () == r.Tail);
			routes ["/sdctl/sms/del/singlelist"] = r => DeleteSms (m => r ["ids"].Split (',').Contains (m ["id"].ToString ()));
			routes ["/sdctl/sms/del/thread/{}"] = r => DeleteSms (m => m ["thread"].ToString () == r.Tail);
			routes ["/sdctl/sms/thread/readed/{}"] = r => MarkRead (m => m ["thread"].ToString () == r.Tail);
			routes ["/sdctl/sms/readed/{}"] = r => MarkRead (m => m ["id"].ToString () == r.Tail);
			// SendSingleSMS: MsgContent is JSON whose MsgContent is Base64 of the twice URL-encoded SMS.
			routes ["/SendMsg"] = r => {
				var outer = JObject.Parse (r ["MsgContent"]);
				string inner = Encoding.UTF8.GetString (Convert.FromBase64String ((string)outer ["MsgContent"]));
				var sms = JObject.Parse (System.Net.WebUtility.UrlDecode (System.Net.WebUtility.UrlDecode (inner)));
				var stored = AddSms ((string)sms ["PhoneNumber"], (string)sms ["MsgContent"], 2);
				// The send result follows, as the app waits for it (RecvSMSSendResult).
				new System.Threading.Thread (() => {
					System.Threading.Thread.Sleep (200);
					Tell (NotifyModule, "sms_to_device_result", new JObject {
						["SMSType"] = 2, ["GroupID"] = stored ["thread"], ["Mid"] = stored ["id"], ["Phonenumber"] = stored ["number"], ["Status"] = 1
					});
				}) { IsBackground = true }.Start ();
				return Reply.Json (new JObject { ["Code"] = 0, ["Mid"] = stored ["id"], ["GroupID"] = stored ["thread"] });
			};
		}

		static void AddCallRoutes ()
		{
			// GetCalllog: cmd=getlist, type 100 all (the Call Record screen's constants; else 100 + 1 in, 2 out,
			// 3 missed), newest first, paged by offset and pcount.
			routes ["/callLog"] = r => {
				var calls = LoadList ("calls.json").Where (c => r.Int ("type") % 100 == 0 || (int)c ["type"] == r.Int ("type") % 100).OrderByDescending (c => (long)c ["time"]).ToList ();
				var page = calls.Skip (r.Int ("offset")).Take (r.Int ("pcount", 50)).Select (c => {
					var contact = ContactOf ((string)c ["number"]);
					return new JObject {
						["id"] = c ["id"], ["number"] = c ["number"], ["name"] = (string)contact? ["name"] ?? "", ["photo"] = contact? ["photo"] != null,
						["date"] = DateTimeOffset.FromUnixTimeMilliseconds ((long)c ["time"]).ToString ("yyyy-MM-dd HH:mm"), ["datetime"] = c ["time"],
						["duration"] = c ["duration"], ["type"] = c ["type"]
					};
				});
				return Reply.Json (new JObject { ["count"] = calls.Count, ["offset"] = r.Int ("offset"), ["pcount"] = r.Int ("pcount", 50), ["type"] = r.Int ("type"), ["data"] = new JArray (page) });
			};
			routes ["/deletecalllog"] = r => {
				lock (routes) {
					var list = LoadList ("calls.json");
					var gone = list.Where (c => r ["name"].Split (',').Contains (c ["id"].ToString ())).ToList ();
					gone.ForEach (c => c.Remove ());
					Save ("calls.json", list);
					return Reply.Json (new JObject { ["result"] = gone.Count > 0 ? "ok" : "none" });
				}
			};
		}
	}
}
