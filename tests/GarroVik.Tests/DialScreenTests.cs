using System;
using System.IO;
using System.Reflection;
using System.Threading;
using AppKit;
using CoreGraphics;
using Xunit;

namespace GarroVik.Tests
{
	// The dialer and the cloud backup, opened as the program opens them, with the data they are given.
	[Collection ("Screens")]
	public class DialScreenTests
	{
		// The dialer, as the contacts and call records open it through MCController.DialCall: it fills the
		// main window, asks the phone first, and shows the failure when the phone does not answer.
		[Fact]
		public void DialCallConnectsToThePhone ()
		{
			ScreenTests.WithAppDelegate (() => {
				new MainWindowController ();
				var mc = AppDelegate.Share.MCController;
				var device = new AirDevice { DeviceID = "dial-1", Model = "Pixel", SDKApiLevel = "25", AppVersion = "30300" };
				Assert.Contains ("NSWindow shown: MCController", ScreenTests.StandardError (() => mc.ShowWindow (null)));
				mc.DialCall (device, "+15550100");
				var dial = AirDialManager.Shares.GetItem (device);
				Assert.Equal (new [] { dial.View }, ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews);
				Assert.Equal ("AirMirror_Connecting", ScreenTests.Outlet<NSTextField> (dial, "lblConnect").StringValue);
				var connect = ScreenTests.Outlet<NSView> (dial, "viewConnect");
				Assert.Same (dial.View, connect.Superview);
				var failures = new [] { "AirMirror_ConnectFail", "AirMirror_CreatePipeFail_Prompt" };
				var failTip = ScreenTests.Outlet<NSTextField> (dial, "lblFailTip");
				for (int i = 0; i < 100 && Array.IndexOf (failures, failTip.StringValue) < 0; i++)
					Thread.Sleep (100);
				Assert.Null (connect.Superview);
				Assert.Contains (failTip.StringValue, failures);
			});
		}

		// The cloud backup tab of the phone found nearby, set up on the phone for this PC, opened by clicks on the
		// phone's tile in File Transfer and on the tab: its backup button asks the phone's state and backs the
		// phone's photos up into the cloud folder, counting them; pressed while a backup of new photos runs, it
		// asks, and the user's cancel stops the backup on the phone too.
		[Fact]
		public void CloudBacksThePhonesPhotosUp ()
		{
			NearbyTests.WithNearbyPhone ((nearby, files, panel) => {
				File.WriteAllText (Path.Combine (StandIns.PhoneData, "cloud.json"), "{\"pc_id\": \"" + AirSocket.Shares.DeviceID + "\", \"progress\": 0, \"total\": 0, \"canceled\": false}");
				var tabs = NearbyTests.OpenTile (files, nearby);
				var item = tabs.Item ("aircloud");
				NearbyTests.Click (tabs, new CGPoint (item.VisibleRect.GetMidX (), item.VisibleRect.GetMidY ()));
				var cloud = AirCloudManager.Shares.GetItem (nearby);
				Assert.Same (cloud.View, tabs.CurrentSubView);
				if (Directory.Exists (cloud.AirCloudBackupPath))
					Directory.Delete (cloud.AirCloudBackupPath, true);
				var tab = typeof (AirCloudAdapter).GetField ("_viewCotroller", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (cloud);
				ScreenTests.Outlet<NSButton> (tab, "btnDoneForCloud").PerformClick (null);
				var photos = Directory.GetFiles (Path.Combine (StandIns.PhoneData, "storage", "DCIM"), "*", SearchOption.AllDirectories);
				Assert.True (SpinWait.SpinUntil (() => { PhoneJobsTests.RunMainLoop (); return cloud.EventArgs.BackupCount == photos.Length && cloud.State == AirCloudStateEnum.None; }, 15000));
				foreach (var photo in photos)
					Assert.Equal (File.ReadAllBytes (photo), File.ReadAllBytes (Path.Combine (cloud.AirCloudBackupPath, "DCIM_Camera", Path.GetFileName (photo))));
				string fresh = Directory.CreateDirectory (Path.Combine (StandIns.PhoneData, "storage", "DCIM", "New")).FullName;
				for (int i = 0; i < 100; i++)
					File.WriteAllBytes (Path.Combine (fresh, i + ".jpg"), new byte [256 << 10]);
				AirAlert ask = null;
				EventHandler<AirEventArgs> alerts = (s, e) => ask = e.Type == AirMsgType.NewAlert ? e.Msg as AirAlert : ask;
				AirSocket.Shares.CallBack += alerts;
				try {
					ScreenTests.Outlet<NSButton> (tab, "btnDoneForCloud").PerformClick (null);
					Assert.True (SpinWait.SpinUntil (() => { PhoneJobsTests.RunMainLoop (); return cloud.State == AirCloudStateEnum.Running && cloud.EventArgs.Progress > 0; }, 15000));
					ScreenTests.Outlet<NSButton> (tab, "btnDoneForCloud").PerformClick (null);
					ask.Action (AirAlert.AlternateButton);
					Assert.True (SpinWait.SpinUntil (() => { PhoneJobsTests.RunMainLoop (); return cloud.State == AirCloudStateEnum.None; }, 15000));
					Assert.True ((bool)Newtonsoft.Json.Linq.JObject.Parse (File.ReadAllText (Path.Combine (StandIns.PhoneData, "cloud.json"))) ["canceled"]);
					Assert.InRange (Directory.GetFiles (Path.Combine (cloud.AirCloudBackupPath, "DCIM_New")).Length, 1, 99);
				} finally {
					AirSocket.Shares.CallBack -= alerts;
					Directory.Delete (fresh, true);
				}
			});
		}

		// The cloud backup tab, as FileTransController makes it: a phone never set up gets the first guide,
		// one with a backup gets its count.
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
				Assert.False (ScreenTests.Outlet<NSView> (field.GetValue (fresh), "viewFirstGuid").Hidden);
				Assert.Equal ("AirCloud_first_guid_Title", ScreenTests.Outlet<NSTextField> (field.GetValue (fresh), "lblTitleForFirstGuid").StringValue);
				Assert.False (ScreenTests.Outlet<NSView> (field.GetValue (done), "viewCloud").Hidden);
				Assert.True (ScreenTests.Outlet<NSView> (field.GetValue (done), "viewFirstGuid").Hidden);
				Assert.Equal ("AirCloud_Backup_Files", ScreenTests.Outlet<NSTextField> (field.GetValue (done), "lblDescripForGuid").StringValue);
			} finally {
				Directory.Delete (done.AirCloudBackupPath, true);
			}
		}
	}
}
