using System;
using System.IO;
using System.Reflection;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	[Collection ("Screens")]
	public class DialScreenTests
	{
		[Fact]
		public void DialCallShowsTheDialer ()
		{
			var app = NSApplication.SharedApplication;
			var previous = app.Delegate;
			app.Delegate = new AppDelegate { AirSocket = AirSocket.Shares };
			try {
				new MainWindowController ();
				var mc = AppDelegate.Share.MCController;
				var device = new AirDevice { DeviceID = "dial-1", Model = "Pixel", SDKApiLevel = "25", AppVersion = "30000" };
				mc.ShowWindow (null);
				mc.DialCall (device, "+15550100");
				var dial = AirDialManager.Shares.GetItem (device);
				Assert.Contains (dial.View, ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews);
				Assert.Equal ("AirMirror_Connecting", ScreenTests.Outlet<NSTextField> (dial, "lblConnect").StringValue);
			} finally {
				app.Delegate = previous;
			}
		}

		[Fact]
		public void CloudShowsTheGuideOrTheLastBackup ()
		{
			var fresh = AirCloudManager.Shares.GetItem (new AirDevice { DeviceID = "cloud-1", Model = "Pixel" });
			var done = AirCloudManager.Shares.GetItem (new AirDevice { DeviceID = "cloud-2", Model = "Pixel" });
			AirConfig.Share.SetAirCloudPhoneSettingGuid (done.Device.DeviceID, "1");
			File.WriteAllText (done.SettingsFile, "{\"last_complete_time\": 1700000000000, \"last_complete_filenum\": 12}");
			try {
				Assert.NotNull (fresh.View);
				Assert.NotNull (done.View);
				var field = typeof (AirCloudAdapter).GetField ("_viewCotroller", BindingFlags.Instance | BindingFlags.NonPublic);
				var freshController = field.GetValue (fresh);
				var doneController = field.GetValue (done);
				Assert.False (ScreenTests.Outlet<NSView> (freshController, "viewFirstGuid").Hidden);
				Assert.Equal ("AirCloud_first_guid_Title", ScreenTests.Outlet<NSTextField> (freshController, "lblTitleForFirstGuid").StringValue);
				Assert.False (ScreenTests.Outlet<NSView> (doneController, "viewCloud").Hidden);
				Assert.Equal ("AirCloud_Backup_Files", ScreenTests.Outlet<NSTextField> (doneController, "lblDescripForGuid").StringValue);
			} finally {
				File.Delete (done.SettingsFile);
			}
		}
	}
}
