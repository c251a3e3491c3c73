using System;
using System.Linq;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// The main window's tabs, each opened by clicking its button as the program does, with a signed-in
	// user who has one Android phone: each tab's device list shows it.
	[Collection ("Screens")]
	public class TabScreenTests
	{
		// Opens the main window, clicks the tab's button and gives back the first row of the device list
		// on show.
		static NSTableCellView OpenTabAndShowFirstDevice (string button)
		{
			var app = NSApplication.SharedApplication;
			var previous = app.Delegate;
			var user = AirSocket.Shares.User;
			app.Delegate = new AppDelegate { AirSocket = AirSocket.Shares };
			try {
				AirSocket.Shares.User = new AirUser ();
				AirSocket.Shares.User.Devices.Add (new AirDevice ("phone-1") { Name = "Pixel", DeviceType = AirDeviceType.Android });
				new MainWindowController ();
				var mc = AppDelegate.Share.MCController;
				ScreenTests.StandardError (() => mc.ShowWindow (null));
				ScreenTests.Outlet<NSButton> (mc, button).PerformClick (null);
				var screen = ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews.Single ();
				var devices = screen.Subviews.OfType<NSTableView> ().Single (t => t.DataSource is TBTableViewDataSourceForDevices);
				Assert.Equal (1, (int)devices.RowCount);
				return (NSTableCellView)devices.GetView (0, 0, true);
			} finally {
				AirSocket.Shares.User = user;
				app.Delegate = previous;
			}
		}

		static string DeviceName (NSTableCellView row)
		{
			var name = (NSTextField)row.GetSubViewForIdentifier ("devicename");
			Assert.False (name.Hidden);
			return name.StringValue;
		}

		[Fact]
		public void CallRecordListsTheDevices ()
		{
			Assert.Equal ("Pixel", DeviceName (OpenTabAndShowFirstDevice ("btnCallRecord")));
		}

		[Fact]
		public void ContactsListsTheDevices ()
		{
			Assert.Equal ("Pixel", DeviceName (OpenTabAndShowFirstDevice ("btnContact")));
		}

		[Fact]
		public void FileTransferListsTheDevices ()
		{
			Assert.Equal ("Pixel", DeviceName (OpenTabAndShowFirstDevice ("btnFileTrans")));
		}

		[Fact]
		public void SmsListsTheDevices ()
		{
			Assert.Equal ("Pixel", DeviceName (OpenTabAndShowFirstDevice ("btnSMSRecord")));
		}
	}
}
