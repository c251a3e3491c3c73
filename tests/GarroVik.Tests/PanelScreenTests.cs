using System;
using System.Linq;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// The menu-bar panel and the screens that it, the pop-ups and the main window open, each opened as the
	// program opens it, with a signed-in user whose phone has two notifications. The app's delegate is set
	// for each run, as at launch.
	[Collection ("Screens")]
	public class PanelScreenTests
	{
		static void WithUserAndPhone (Action<AirDevice> test)
		{
			var app = NSApplication.SharedApplication;
			var previous = app.Delegate;
			var socket = AirSocket.Shares;
			app.Delegate = new AppDelegate { AirSocket = socket };
			socket.User = new AirUser { NickName = "Ann" };
			var phone = new AirDevice { DeviceID = "d1", Name = "Pixel", DeviceType = AirDeviceType.Android, AppVersion = "20400", IsValid = true };
			socket.User.Devices.Add (phone);
			try {
				test (phone);
			} finally {
				AirMirrorManager.Shares.Remove (phone);
				socket.User = null;
				app.Delegate = previous;
			}
		}

		static AirNotify Notification (AirDevice phone, string app, int minute)
		{
			var notify = new AirNotify { Title = app, Content = "hi", Device = phone, NotifyType = AirNotifyType.Phone, ApkID = "com." + app, AppInfo = new AppInfo { Name = app }, Date = new DateTime (2026, 1, 1, 9, minute, 0) };
			phone.Notifys.Add (notify);
			return notify;
		}

		// A click on the status item, which MenubarController makes at launch, opens the panel: it names the user
		// and lists their phone under its group.
		[Fact]
		public void StatusItemClickOpensThePanelWithTheUsersPhone ()
		{
			WithUserAndPhone (phone => {
				var menubar = new MenubarController ();
				Assert.Contains ("NSWindow shown: MenubarPanelController", ScreenTests.StandardError (() => menubar.StatusItemView.MouseDown (null)));
				var panel = AppDelegate.Share.MenubarPanelController;
				Assert.Equal ("Ann", ScreenTests.Outlet<NSTextField> (panel, "lblNikeName").StringValue);
				var devices = ScreenTests.Outlet<NSTableView> (panel, "tbvDevices");
				Assert.Equal (4, (int)devices.RowCount);
				var row = devices.GetView (0, 1, true).Subviews.OfType<NSTextField> ().First (v => v.Identifier == "name");
				Assert.Equal ("Pixel", row.StringValue);
			});
		}

		// A notification pop-up sends Open_Notify with its notification: the main window opens the phone's
		// records, one row an app, with that notification's row selected.
		[Fact]
		public void OpenNotifyShowsThePhonesRecordsAndSelectsTheNotification ()
		{
			WithUserAndPhone (phone => {
				Notification (phone, "mail", 1);
				var chat = Notification (phone, "chat", 2);
				new MainWindowController ();
				var mc = AppDelegate.Share.MCController;
				Assert.Contains ("NSWindow shown: MCController", ScreenTests.StandardError (() => mc.SendAction ("Open_Notify", new object [] { chat })));
				var records = ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews.Single ();
				var controller = (NotifyRecordsController)typeof (MCController).GetField ("_notifyRecords", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue (mc);
				Assert.Same (controller.View, records);
				Assert.Same (phone, controller.CurrentDevice);
				var table = ScreenTests.Outlet<TBTableView> (controller, "tbvNotifyRecord");
				Assert.Equal (2, (int)table.RowCount);
				Assert.Equal (1, (int)table.SelectedRow);
				Assert.Equal ("Pixel", ScreenTests.Outlet<NSButton> (controller, "btnSelectedDevice").Title);
			});
		}
	}
}
