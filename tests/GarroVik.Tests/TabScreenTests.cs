using System;
using System.IO;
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
		static AirDevice Phone (string id = "phone-1")
		{
			return new AirDevice (id) { Name = "Pixel", DeviceType = AirDeviceType.Android, AppVersion = "100" };
		}

		// Opens the main window with the user's phone, clicks the tab's button and checks the screen on show.
		static void OpenTab (string button, AirDevice phone, Action<NSView> check)
		{
			var user = AirSocket.Shares.User;
			try {
				AirSocket.Shares.User = new AirUser ();
				AirSocket.Shares.User.Devices.Add (phone);
				ScreenTests.WithAppDelegate (() => {
					new MainWindowController ();
					var mc = AppDelegate.Share.MCController;
					ScreenTests.StandardError (() => mc.ShowWindow (null));
					ScreenTests.Outlet<NSButton> (mc, button).PerformClick (null);
					check (ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews.Single ());
				});
			} finally {
				AirSocket.Shares.User = user;
			}
		}

		// The cell that a row of the screen's table of that data source shows.
		static NSTableCellView Row<TDataSource> (NSView screen, int row)
		{
			var table = screen.Subviews.OfType<NSTableView> ().Single (t => t.DataSource is TDataSource);
			return (NSTableCellView)table.GetView (0, row, true);
		}

		static void ListsThePhone (NSView screen)
		{
			var name = (NSTextField)Row<TBTableViewDataSourceForDevices> (screen, 0).GetSubViewForIdentifier ("devicename");
			Assert.False (name.Hidden);
			Assert.Equal ("Pixel", name.StringValue);
		}

		[Fact]
		public void CallRecordListsTheDevices ()
		{
			OpenTab ("btnCallRecord", Phone (), ListsThePhone);
		}

		[Fact]
		public void FileTransferListsTheDevices ()
		{
			OpenTab ("btnFileTrans", Phone (), ListsThePhone);
		}

		[Fact]
		public void SmsListsTheDevices ()
		{
			OpenTab ("btnSMSRecord", Phone (), ListsThePhone);
		}

		// The contacts that the phone last sent, as stored for it: shown under their index letter.
		[Fact]
		public void ContactsShowThePhonesStoredContacts ()
		{
			var phone = Phone ("phone-" + Guid.NewGuid ().ToString ("N"));
			var stored = Path.Combine (SeldeVia.Folder.ContactFolder, phone.DeviceID);
			File.WriteAllText (stored, "{\"list\":[{\"_id\":\"7\"}],\"groups\":[],\"items\":[" +
				"{\"raw_contact_id\":\"7\",\"_id\":\"70\",\"mimetype\":\"vnd.android.cursor.item/name\",\"display_name\":\"Ann\",\"given_name\":\"Ann\"}," +
				"{\"raw_contact_id\":\"7\",\"_id\":\"71\",\"mimetype\":\"vnd.android.cursor.item/phone_v2\",\"display_name\":\"+15550101\"}]}");
			try {
				OpenTab ("btnContact", phone, screen => {
					ListsThePhone (screen);
					Assert.Equal ("A", ((NSTextField)Row<TBTableViewDataSourceForContact> (screen, 0).GetSubViewForIdentifier ("index")).StringValue);
					Assert.Equal ("Ann", Row<TBTableViewDataSourceForContact> (screen, 1).TextField.StringValue);
				});
			} finally {
				File.Delete (stored);
			}
		}
	}
}
