// Stand-in for the Android phone: the dialer's call control (DialViewController's permission check,
// call out and end call), each answered as the dialer reads it, with the call's state told over the
// pipe as AirCallState.Convert reads it. Not the phone's own code.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		static void AddCallControlRoutes ()
		{
			// type 6 the call permission, 8 the second one of Android 10: 1 granted.
			routes ["/sdctl/comm/checkpermission"] = r => Reply.Json (new JObject { ["result"] = 1, ["type"] = r.Int ("type") });
			// The call goes out (an outgoing call in the log, at the app's callTime) and is picked up.
			routes ["/sdctl/calllog/callout"] = r => {
				if (Digits (r ["number"]).Length == 0)
					return Reply.Json (new JObject { ["code"] = -1, ["message"] = "no number" });
				var call = AddCall (r ["number"], 2, 0);
				lock (routes) {
					var list = LoadList ("calls.json");
					list.First (c => (int)c ["id"] == (int)call ["id"]) ["time"] = call ["time"] = long.Parse (r ["callTime"]);
					Save ("calls.json", list);
				}
				Tell (NotifyModule, "call_state", CallStatePush (call, 1));
				return Reply.Json (new JObject { ["result"] = 1 });
			};
			// The call of that callTime ends: its length goes into the log and the end over the pipe.
			routes ["/sdctl/calllog/endcall"] = r => {
				lock (routes) {
					var list = LoadList ("calls.json");
					var call = (JObject)list.FirstOrDefault (c => (int)c ["type"] == 2 && c ["time"].ToString () == r ["callTime"]);
					if (call == null)
						return Reply.Json (new JObject { ["result"] = 0 });
					call ["duration"] = (int)((Now - (long)call ["time"]) / 1000);
					Save ("calls.json", list);
					Tell (NotifyModule, "call_state", CallStatePush (call, 2));
					return Reply.Json (new JObject { ["result"] = 1 });
				}
			};
		}
	}
}
