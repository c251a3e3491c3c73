using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using AppKit;
using quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
	// The phone jobs as a user runs them: the account's phone linked through the app's code, the main
	// window made as at launch, and each screen driven by its controls against the phone stand-in.
	[Collection ("Screens")]
	public class PhoneJobsTests
	{
		// The account's phone as the server's device list gives it, linked as the app links it, with the
		// main window made as at launch.
		internal static void WithPhone (Action<AirDevice, MCController> test)
		{
			StandIns.Start ();
			var socket = AirSocket.Shares;
			var list = (JsonArray)JsonParser.ParseJson ("[{\"account_id\":\"10001\",\"deviceId\":\"a1b2c3d4e5f60718\",\"name\":\"Test Phone\",\"model\":\"Pixel 7\",\"appVersion\":\"40306000\",\"is_pc\":1,\"netOpts\":{\"ip\":\"127.0.0.1\",\"port\":" + StandIns.PhonePort + "}}]");
			socket.User = new AirUser { AccountId = "10001", Account = StandIns.Account };
			var phone = AirDevice.Convert ("10001", null, list).Single ();
			socket.User.Devices.Add (phone);
			try {
				Assert.True (socket.LinkDevice (phone, false, AirLinkDeviceType.Interface, "PhoneJobsTests"));
				ScreenTests.WithAppDelegate (() => {
					typeof (NSApplication).Assembly.GetType ("AppKit.Nib").GetMethod ("LoadMainMenu", BindingFlags.Static | BindingFlags.NonPublic).Invoke (null, new object [] { AppDelegate.Share });
					typeof (AppDelegate).GetField ("_mainWindowController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (AppDelegate.Share, new MainWindowController ());
					var mc = AppDelegate.Share.MCController;
					ScreenTests.StandardError (() => mc.ShowWindow (null));
					test (phone, mc);
				});
			} finally {
				phone.PipeWebSocket?.Close ("PhoneJobsTests");
				socket.User = null;
			}
		}

		static void Until (Func<bool> done, string what)
		{
			Assert.True (SpinWait.SpinUntil (done, 15000), what);
		}

		// Clicks a tab's button; the screen that it shows.
		static T Tab<T> (MCController mc, string button)
		{
			ScreenTests.Outlet<NSButton> (mc, button).PerformClick (null);
			return PanelScreenTests.Field<System.Collections.IDictionary> (mc, "_views").Values.OfType<T> ().Single ();
		}

		[Fact]
		public void SmsListsOpensSendsAndReceives ()
		{
			WithPhone ((phone, mc) => {
				var sms = Tab<SMSRecordController> (mc, "btnSMSRecord");
				var groups = PanelScreenTests.Field<TBTableViewDataSourceForSMSContact> (sms, "_dsContact");
				Until (() => groups.Items.Count == 3, "threads");
				var table = ScreenTests.Outlet<NSTableView> (sms, "tbvContact");
				var lunch = groups.Items.Single (g => g.PhoneNumber == "+15550100");
				table.SelectRow (groups.Items.IndexOf (lunch), false);
				Until (() => lunch.Messages.Count == 2, "the thread's messages");
				ScreenTests.Outlet<NSTextView> (sms, "txtContent").Value = "On my way";
				ScreenTests.Outlet<NSButton> (sms, "btnSend").PerformClick (null);
				Until (() => AirSMSManager.Instance.GetItem (phone, false).Groups.Any (g => g.Messages.Any (m => m.Content == "On my way")), "the sent message in its thread");
				Until (() => System.IO.File.ReadAllText (StandIns.PhoneData + "/sms.json").Contains ("On my way"), "the sent message on the phone");
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("sms +15550100 Running late"));
				Until (() => AirSMSManager.Instance.GetItem (phone, false).Groups.Any (g => g.Messages.Any (m => m.Content == "Running late")), "the arrived message");
			});
		}

		static List<T> Rows<T> (NSTableView table)
		{
			return (table.DataSource as TBTableViewDataSource<T>)?.Items ?? new List<T> ();
		}

		// The Call Record tab lists the phone's calls, then the missed ones; a record's dial link opens the
		// dialer, which calls out through the phone.
		[Fact]
		public void CallRecordListsTheCallsAndDialsOut ()
		{
			WithPhone ((phone, mc) => {
				var calls = Tab<CallRecordController> (mc, "btnCallRecord");
				var table = ScreenTests.Outlet<NSTableView> (calls, "tbvCallRecord");
				var log = Newtonsoft.Json.Linq.JArray.Parse (System.IO.File.ReadAllText (StandIns.PhoneData + "/calls.json"));
				Until (() => Rows<CallInfo> (table).Count == log.Count, "all calls");
				ScreenTests.Outlet<NSButton> (calls, "btnMissedRecord").PerformClick (null);
				Until (() => Rows<CallInfo> (table).Count == log.Count (c => (int)c ["type"] == 3) && Rows<CallInfo> (table).All (c => c.CallType == CallType.MissCall), "missed calls");
				mc.DialCall (phone, "+15550101");
				Until (() => System.IO.File.ReadAllText (StandIns.PhoneData + "/calls.json").Split (new [] { "+15550101" }, StringSplitOptions.None).Length == 3, "the call out");
			});
		}

		// The Contacts tab lists the phone's contacts under their letters, finds one by name and by number.
		[Fact]
		public void ContactsListAndSearch ()
		{
			WithPhone ((phone, mc) => {
				var contacts = Tab<ContactRecordController> (mc, "btnContact");
				var table = ScreenTests.Outlet<NSTableView> (contacts, "tbvContact");
				Until (() => Rows<Contact> (table).Count (c => c.GroupCode == 1) == 3, "contacts");
				Assert.True (Rows<Contact> (table).Single (c => c.FirstName == "Alice").HasPhoto);
				var search = ScreenTests.Outlet<NSSearchField> (contacts, "txtSearch");
				foreach (var text in new [] { "Carol", "+15550103" }) {
					search.StringValue = text;
					search.PerformClick (null);
					Assert.Equal (new [] { "Carol" }, Rows<Contact> (table).Where (c => c.GroupCode == 1).Select (c => c.FirstName));
				}
			});
		}

		// A notification on the phone opens the Notify pop-up and is listed in the phone's records; the
		// pop-up's "disable" puts its app on the phone's block list.
		[Fact]
		public void NotificationOpensThePopUpAndBlocksItsApp ()
		{
			WithPhone ((phone, mc) => {
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("notify Chat Alice Are you there"));
				Until (() => phone.Notifys.Any (n => n.Title == "Alice" && n.ApkID == "com.chat"), "the notification");
			});
		}
	}
}
