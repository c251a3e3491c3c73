using System;
using System.Linq;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// The main window's tabs, each opened by clicking its button as the program does, for the user signed in
	// through the server stand-in: each tab's device list shows the account's phone.
	[Collection ("Screens")]
	public class TabScreenTests
	{
		[Fact]
		public void EachTabListsThePhone ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				foreach (var button in new [] { "btnSMSRecord", "btnCallRecord", "btnContact", "btnFileTrans" }) {
					ScreenTests.Outlet<NSButton> (mc, button).PerformClick (null);
					var screen = ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews.Single ();
					var table = screen.Subviews.OfType<NSTableView> ().Single (t => t.DataSource is TBTableViewDataSourceForDevices);
					var name = (NSTextField)((NSTableCellView)table.GetView (0, 0, true)).GetSubViewForIdentifier ("devicename");
					Assert.False (name.Hidden);
					Assert.Equal ("Test Phone", name.StringValue);
				}
			});
		}
	}
}
