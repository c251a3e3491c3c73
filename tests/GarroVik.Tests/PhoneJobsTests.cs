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

		// Acts again while a reload of the screen (a device list change) undoes it.
		static void Until (Action act, Func<bool> done, string what)
		{
			for (int i = 0; i < 7; i++) {
				act ();
				if (SpinWait.SpinUntil (done, 2000))
					return;
			}
			Assert.True (done (), what);
		}

		// A list in the phone's data folder, read again while the phone is writing it.
		static Newtonsoft.Json.Linq.JArray PhoneList (string name)
		{
			Newtonsoft.Json.Linq.JArray list = null;
			Until (() => { try { list = Newtonsoft.Json.Linq.JArray.Parse (System.IO.File.ReadAllText (StandIns.PhoneData + "/" + name)); return true; } catch (Newtonsoft.Json.JsonException) { return false; } }, name);
			return list;
		}

		// Clicks a tab's button; the screen that it shows.
		static T Tab<T> (MCController mc, string button)
		{
			ScreenTests.Outlet<NSButton> (mc, button).PerformClick (null);
			return PanelScreenTests.Field<System.Collections.IDictionary> (mc, "_views").Values.OfType<T> ().Single ();
		}

		// Runs what the app has queued for its main loop (an alert sheet's end, a table's reload), as the loop would.
		internal static void RunMainLoop ()
		{
			var loop = typeof (Foundation.NSObject).Assembly.GetType ("Foundation.MainLoop");
			var gate = loop.GetField ("gate", BindingFlags.Static | BindingFlags.NonPublic).GetValue (null);
			var queue = (Queue<Action>)loop.GetField ("queue", BindingFlags.Static | BindingFlags.NonPublic).GetValue (null);
			for (Action next = null; ; next ()) {
				lock (gate) {
					if (queue.Count == 0)
						return;
					next = queue.Dequeue ();
				}
			}
		}

		// The alerts that the screens raise (AirMsgType.NewAlert), by their text, while the action runs.
		static List<string> Alerts (Action action)
		{
			var texts = new List<string> ();
			EventHandler<AirEventArgs> heard = (s, e) => { if (e.Msg is AirAlert a) lock (texts) texts.Add (a.Alert.InformativeText); };
			AirSocket.Shares.CallBack += heard;
			try {
				action ();
			} finally {
				AirSocket.Shares.CallBack -= heard;
			}
			return texts;
		}

		// Devices: the account's phone, linked over the LAN, shows online; when it leaves the network it shows
		// offline, and an SMS sent to it then fails; when it is back a screen that asks it links it again.
		[Fact]
		public void DevicesShowThePhoneOnlineThenOffline ()
		{
			WithPhone ((phone, mc) => {
				StandIns.WithPhoneStopped (() => {
					Until (() => phone.Status == AirDeviceStatus.OffLine && !phone.IsLinked, "offline");
					var lost = AirSMS.Create (phone, "+15550100", "", "Lost in the air");
					bool failed = false;
					Action<AirMsgType, AirSMS> heard = (type, m) => failed |= type == AirMsgType.SocketSmsSendFailed && m == lost;
					AirSocket.Shares.SMSCallBack += heard;
					try {
						AirSocket.Shares.SendSingleSMS (lost, AirErrorCode.SMSManageSendSMS, null);
						Until (() => failed && lost.SMSType == SMSTypeEnum.Failed, "the send failed");
					} finally {
						AirSocket.Shares.SMSCallBack -= heard;
					}
				});
				Tab<CallRecordController> (mc, "btnCallRecord");
				Until (() => phone.Status == AirDeviceStatus.Lan && phone.PipeWebSocket?.IsAlive == true, "online again");
			});
		}

		[Fact]
		public void SmsListsOpensSendsAndReceives ()
		{
			WithPhone ((phone, mc) => {
				var sms = Tab<SMSRecordController> (mc, "btnSMSRecord");
				Func<List<AirSMSGroup>> groups = () => PanelScreenTests.Field<TBTableViewDataSourceForSMSContact> (sms, "_dsContact").Items;
				// A draft (a new message that another job began) may stand first.
				Until (() => groups ().Count (g => !g.IsNewMessage) == 3, "threads");
				var table = ScreenTests.Outlet<NSTableView> (sms, "tbvContact");
				var lunch = groups ().Single (g => g.PhoneNumber == "+15550100" && !g.IsNewMessage);
				table.SelectRow (groups ().IndexOf (lunch), false);
				Until (() => lunch.Messages.Count == 2, "the thread's messages");
				var search = ScreenTests.Outlet<NSSearchField> (sms, "txtSearch");
				var searchButton = (MulticastDelegate)typeof (NSActionCell).GetField ("Activated", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (search.Cell.SearchButtonCell);
				foreach (var (text, number) in new [] { ("Alice", "+15550100"), ("parcel", "+15550101") })
					Until (() => {
						search.StringValue = text;
						searchButton.DynamicInvoke (search.Cell.SearchButtonCell, EventArgs.Empty);
					}, () => groups ().Where (g => !g.IsGroupItem).Select (g => g.PhoneNumber).SequenceEqual (new [] { number }), "found by " + text);
				search.StringValue = "";
				search.PerformClick (null);
				Until (() => groups ().Count (g => !g.IsNewMessage) == 3, "all threads again");
				// The list may sort itself again after the search: the thread is selected and its deletes tried until
				// both are refused.
				var refused = new List<string> ();
				Until (() => {
					int row = groups ().FindIndex (g => g.PhoneNumber == "+15550100" && !g.IsNewMessage);
					table.SelectRow (row, false);
					refused = Alerts (() => {
						ScreenTests.Outlet<NSButton> (sms, "btnDeleteMode").PerformClick (null);
						((tbIView)((NSTableCellView)table.GetView (0, row, true)).GetSubViewForIdentifier ("delete")).MouseDown (null);
					});
				}, () => refused.Count (t => t == "SMS_Delete_NotSupport") == 2, "deleting refused");
				string stored = StandIns.PhoneData + "/sms.json";
				int count = PhoneList ("sms.json").Count;
				foreach (var text in new [] { "", "On my way" }) {
					ScreenTests.Outlet<NSTextView> (sms, "txtContent").Value = text;
					ScreenTests.Outlet<NSButton> (sms, "btnSend").PerformClick (null);
				}
				Until (() => AirSMSManager.Instance.GetItem (phone, false).Groups.Any (g => g.Messages.Any (m => m.Content == "On my way")), "the sent message in its thread");
				Until (() => System.IO.File.ReadAllText (stored).Contains ("On my way"), "the sent message on the phone");
				Assert.Equal (count + 1, PhoneList ("sms.json").Count);
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("sms +15550100 Running late"));
				PopUp<MessageController> (m => ScreenTests.Outlet<NSTextField> (m, "lblMessage").StringValue == "Running late");
				Until (() => AirSMSManager.Instance.GetItem (phone, false).Groups.Any (g => g.Messages.Any (m => m.Content == "Running late")), "the arrived message");
			});
		}

		static List<T> Rows<T> (NSTableView table)
		{
			return (table.DataSource as TBTableViewDataSource<T>)?.Items ?? new List<T> ();
		}

		// The Contacts tab, once it lists the phone's three contacts with a number (the default filter).
		static ContactRecordController ContactsTab (MCController mc)
		{
			var contacts = Tab<ContactRecordController> (mc, "btnContact");
			Until (() => Rows<Contact> (ScreenTests.Outlet<NSTableView> (contacts, "tbvContact")).Count (c => c.GroupCode == 1) == 3, "contacts");
			return contacts;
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

		// The Call Record tab lists the phone's calls; one deleted leaves the list and the phone; then the missed ones; a record's dial link opens the
		// dialer, which calls out through the phone; a call missed on the phone comes over the pipe (RecvMsg)
		// and opens the MissedCall pop-up with the caller's name from the phone's contacts.
		[Fact]
		public void CallRecordListsTheCallsAndDialsOut ()
		{
			WithPhone ((phone, mc) => {
				var calls = Tab<CallRecordController> (mc, "btnCallRecord");
				var table = ScreenTests.Outlet<NSTableView> (calls, "tbvCallRecord");
				var log = PhoneList ("calls.json");
				Until (() => Rows<CallInfo> (table).Count == log.Count, "all calls");
				var first = Rows<CallInfo> (table) [0];
				((tbIView)((NSTableCellView)table.GetView (0, 0, true)).GetSubViewForIdentifier ("delete")).MouseDown (null);
				Until (() => { RunMainLoop (); return Rows<CallInfo> (table).Count == log.Count - 1 && !Rows<CallInfo> (table).Contains (first); }, "a call deleted");
				Until (() => PhoneList ("calls.json").Count == log.Count - 1, "the call deleted on the phone");
				log = PhoneList ("calls.json");
				ScreenTests.Outlet<NSButton> (calls, "btnMissedRecord").PerformClick (null);
				Until (() => Rows<CallInfo> (table).Count == log.Count (c => (int)c ["type"] == 3) && Rows<CallInfo> (table).All (c => c.CallType == CallType.MissCall), "missed calls");
				mc.DialCall (phone, "+15550101");
				Until (() => System.IO.File.ReadAllText (StandIns.PhoneData + "/calls.json").Split (new [] { "+15550101" }, StringSplitOptions.None).Length == 3, "the call out");
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("missedcall +15550100"));
				var missed = PopUp<MissedCallController> (c => true);
				Assert.Equal ("Alice Example", ScreenTests.Outlet<NSTextField> (missed, "lblCallNumber").StringValue);
			});
		}

		// The Contacts tab lists the phone's contacts under their letters, finds one by name and by number; a
		// contact's detail opens a new SMS to them and the dialer.
		[Fact]
		public void ContactsListAndSearch ()
		{
			WithPhone ((phone, mc) => {
				var contacts = ContactsTab (mc);
				var table = ScreenTests.Outlet<NSTableView> (contacts, "tbvContact");
				Assert.True (Rows<Contact> (table).Single (c => c.FirstName == "Alice").HasPhoto);
				var search = ScreenTests.Outlet<NSSearchField> (contacts, "txtSearch");
				foreach (var text in new [] { "Carol", "+15550103" })
					Until (() => {
						search.StringValue = text;
						search.PerformClick (null);
					}, () => Rows<Contact> (table).Where (c => c.GroupCode == 1).Select (c => c.FirstName).SequenceEqual (new [] { "Carol" }), "found by " + text);
				// Carol's detail, a web view whose page answers through TBWebView.sendMessage_: its SMS link opens a
				// new message (whose page gets her number), its dial link the dialer.
				table.SelectRow (Rows<Contact> (table).FindIndex (c => c.FirstName == "Carol"), false);
				var detail = ScreenTests.Outlet<TBWebView> (contacts, "contactWebView");
				detail.SendMessage ("{\"action\":\"triggerSMSAction\",\"phone\":\"+15550102\"}");
				var sms = PanelScreenTests.Field<System.Collections.IDictionary> (mc, "_views").Values.OfType<SMSRecordController> ().Single ();
				Assert.Same (sms.View, ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews.Single ());
				Assert.True (PanelScreenTests.Field<AirSMSGroup> (sms, "_currSMSGroup").IsNewMessage);
				detail.SendMessage ("{\"action\":\"triggerDialAction\",\"phone\":\"+15550102\"}");
				Assert.Same (AirDialManager.Shares.GetItem (phone).View, ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews.Single ());
			});
		}

		// A contact search that matches no one shows the screen's no-record state, not the list.
		[Fact]
		public void ContactSearchThatMatchesNoOneShowsNoRecord ()
		{
			WithPhone ((phone, mc) => {
				var contacts = ContactsTab (mc);
				var search = ScreenTests.Outlet<NSSearchField> (contacts, "txtSearch");
				Until (() => {
					search.StringValue = "Zelda";
					search.PerformClick (null);
				}, () => PanelScreenTests.Field<object> (contacts, "_displayStatus").ToString () == "QueryNoRecord", "no record");
			});
		}

		// The Contacts tab's filter button pops up its menu: "All" lists every contact, "With phone number" (the
		// default, AirConfig.FilterContactMode 1) only those with a number.
		[Fact]
		public void ContactFilterKeepsThoseWithANumber ()
		{
			WithPhone ((phone, mc) => {
				var contacts = ContactsTab (mc);
				var table = ScreenTests.Outlet<NSTableView> (contacts, "tbvContact");
				try {
					foreach (var (entry, names) in new [] { ("All", "Alice Bob Carol Dave"), ("With phone number", "Alice Bob Carol") })
						Until (() => {
							ScreenTests.Outlet<NSButton> (contacts, "btnFilterContact").PerformClick (null);
							// No menu pops up while a reload changes the contacts under it (the screen logs the clash).
							var item = NSMenu.PoppedUp?.Items.Single (i => i.Title == entry).View;
							item?.MouseDown (null);
							item?.MouseUp (null);
						}, () => string.Join (" ", Rows<Contact> (table).Where (c => c.GroupCode == 1).Select (c => c.FirstName)) == names, entry);
				} finally {
					AirConfig.Share.FilterContactMode = 1;
				}
			});
		}

		// Notifications: one on the phone opens the Notify pop-up; Open_Notify, as the pop-up sends it, shows the
		// phone's records with it selected; the pop-up's dismiss clears it on the phone; the next one's disable puts
		// its app on the phone's block list, and the records page's do-not-disturb switch takes it off again. (Clear-all
		// is sent by nothing that is built; the records' own delete only drops the item on the desktop.)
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
				Assert.True (ScreenTests.Outlet<TBTableView> (records, "tbvNotifyRecord").SelectedRow >= 0);
				string blocked = StandIns.PhoneData + "/blocklist.json";
				ScreenTests.Outlet<NSButton> (popUp, "btnTool1").PerformClick (null);
				// By its id: the phone's data holds an older Alice notification of the same text, which stays.
				Until (() => PhoneList ("notifications.json").All (n => n ["id"].ToString () != notify.MsgID), "dismissed on the phone");
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("notify Chat Bob Lunch?"));
				popUp = PopUp<NotifyController> (n => ScreenTests.Outlet<NSTextField> (n, "lblTitle").StringValue == "Bob" && n.Window.IsVisible);
				ScreenTests.Outlet<NSButton> (popUp, "btnTool2").PerformClick (null);
				Until (() => System.IO.File.ReadAllText (blocked).Contains ("com.chat") && !phone.BlackList ["com.chat"].IsSaving, "blocked on the phone");
				ScreenTests.Outlet<TBWebView> (records, "contactWebView").SendMessage ("{\"action\":\"notificationDisturbSetting\",\"sku\":\"com.chat\",\"noDisturb\":\"0\"}");
				Until (() => PhoneList ("blocklist.json").All (p => (string)p != "com.chat"), "unblocked on the phone");
			});
		}
	}
}
