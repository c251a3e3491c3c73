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
		public void SmsListsTheThreadsAndSends ()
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
				Until (() => lunch.Messages.Any (m => m.Content == "On my way") && System.IO.File.ReadAllText (StandIns.PhoneData + "/sms.json").Contains ("On my way"), "the sent message");
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("sms +15550100 Running late"));
				Until (() => lunch.Messages.Any (m => m.Content == "Running late"), "the arrived message");
			});
		}
	}
}
