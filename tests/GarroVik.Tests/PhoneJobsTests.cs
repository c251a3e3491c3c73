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
		// Signs in through the sign-in window that the start opens, against the server stand-in, with the main
		// window made as at launch; the account's phone comes from the server's device list and is linked.
		internal static void WithPhone (Action<AirDevice, MCController> test)
		{
			StandIns.Start ();
			var socket = AirSocket.Shares;
			ScreenTests.WithAppDelegate (() => {
				typeof (NSApplication).Assembly.GetType ("AppKit.Nib").GetMethod ("LoadMainMenu", BindingFlags.Static | BindingFlags.NonPublic).Invoke (null, new object [] { AppDelegate.Share });
				var main = new MainWindowController ();
				typeof (AppDelegate).GetField ("_mainWindowController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (AppDelegate.Share, main);
				// Signed in once, as a user stays signed in; again only when another test changed the user.
				if (socket.User?.AccountId != "10001" || socket.UserDevices.Count != 1) {
					ScreenTests.StandardError (() => main.SignIn (false));
					var login = PanelScreenTests.Field<LoginController> (main, "_login");
					ScreenTests.Outlet<NSTextField> (login, "txtAcct").StringValue = StandIns.Account;
					ScreenTests.Outlet<NSSecureTextField> (login, "txtPwd").StringValue = StandIns.Password;
					ScreenTests.Outlet<NSButton> (login, "btnSignin").PerformClick (null);
					Until (() => socket.User != null && socket.UserDevices.Count == 1, "signed in with the phone");
				}
				var phone = socket.UserDevices.Single ();
				Until (() => phone.Status == AirDeviceStatus.Lan && phone.PipeWebSocket?.IsAlive == true, "the phone linked over the LAN");
				var mc = AppDelegate.Share.MCController;
				ScreenTests.StandardError (() => mc.ShowWindow (null));
				test (phone, mc);
			});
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

		// The pop-up of that type that the main window controller opened on the socket's message.
		internal static T PopUp<T> (Func<T, bool> which)
		{
			T found = default (T);
			var main = PanelScreenTests.Field<MainWindowController> (AppDelegate.Share, "_mainWindowController");
			var open = PanelScreenTests.Field<Dictionary<string, NSWindowController>> (main, "_notifyControllers");
			Until (() => { lock (open) found = open.Values.OfType<T> ().FirstOrDefault (which); return found != null; }, typeof (T).Name);
			return found;
		}

		// The Call Record tab lists the phone's calls, then the missed ones; a record's dial link opens the
		// dialer, which calls out through the phone; a call missed on the phone comes over the pipe (RecvMsg)
		// and opens the MissedCall pop-up with the caller's name from the phone's contacts.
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
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("missedcall +15550100"));
				var missed = PopUp<MissedCallController> (c => true);
				Assert.Equal ("Alice Example", ScreenTests.Outlet<NSTextField> (missed, "lblCallNumber").StringValue);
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
				// Typed again while a reload of the screen (a device list change) clears the field.
				foreach (var text in new [] { "Carol", "+15550103" })
					Until (() => {
						search.StringValue = text;
						search.PerformClick (null);
						return Rows<Contact> (table).Where (c => c.GroupCode == 1).Select (c => c.FirstName).SequenceEqual (new [] { "Carol" });
					}, "found by " + text);
			});
		}

		// A notification on the phone opens the Notify pop-up; Open_Notify, as the pop-up sends it, shows the
		// phone's records with it selected.
		[Fact]
		public void NotificationOpensThePopUpAndTheRecords ()
		{
			WithPhone ((phone, mc) => {
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("notify Chat Alice Are you there"));
				var popUp = PopUp<NotifyController> (n => ScreenTests.Outlet<NSTextField> (n, "lblTitle").StringValue == "Alice");
				var notify = phone.Notifys.Single (n => n.Title == "Alice" && n.ApkID == "com.chat");
				mc.SendAction ("Open_Notify", new object [] { notify });
				var records = PanelScreenTests.Field<NotifyRecordsController> (mc, "_notifyRecords");
				Assert.Same (records.View, ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews.Single ());
				Assert.Same (phone, records.CurrentDevice);
				var table = ScreenTests.Outlet<TBTableView> (records, "tbvNotifyRecord");
				Assert.True (table.SelectedRow >= 0);
			});
		}
	}
}
