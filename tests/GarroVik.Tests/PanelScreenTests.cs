using System;
using System.Linq;
using System.Reflection;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// The menu-bar panel and the screens that it, the pop-ups and the main window open, each opened as the
	// program opens it, for a signed-in user and their phone. The app's delegate is set for each run, as at
	// launch. The panel's device rows and the mirror's prompt need the nib loader to read a view's column,
	// cell views and the scroll view it sits in from the xib.
	[Collection ("Screens")]
	public class PanelScreenTests
	{
		// A user and phone set by hand, for the mirror screen (here and MirrorDialogTests); the signed-in user is put
		// back after.
		internal static void WithUserAndPhone (Action<AirDevice> test)
		{
			var socket = AirSocket.Shares;
			var user = socket.User;
			socket.User = new AirUser { NickName = "Ann" };
			var phone = new AirDevice { DeviceID = "d1", Name = "Pixel", DeviceType = AirDeviceType.Android, AppVersion = "20400", IsValid = true };
			socket.User.Devices.Add (phone);
			try {
				ScreenTests.WithAppDelegate (() => test (phone));
			} finally {
				AirMirrorManager.Shares.Remove (phone);
				socket.User = user;
			}
		}

		internal static T Field<T> (object owner, string name)
		{
			return (T)owner.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (owner);
		}

		// A click on the status item, which MenubarController makes at launch, opens the panel: it names the user
		// and lists their phone under its group (then the friends' group with the accepted friend).
		[Fact]
		public void StatusItemClickOpensThePanelWithTheUsersPhone ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				var menubar = new MenubarController ();
				Assert.Contains ("NSWindow shown: MenubarPanelController", ScreenTests.StandardError (() => menubar.StatusItemView.MouseDown (null)));
				var panel = AppDelegate.Share.MenubarPanelController;
				Assert.Equal ("Test User", ScreenTests.Outlet<NSTextField> (panel, "lblNikeName").StringValue);
				var devices = ScreenTests.Outlet<NSTableView> (panel, "tbvDevices");
				Assert.Equal (6, (int)devices.RowCount);
				var row = devices.GetView (0, 1, true).Subviews.OfType<NSTextField> ().First (v => v.Identifier == "name");
				Assert.Equal ("Test Phone", row.StringValue);
			});
		}

		// Open_AirMirror (from a pop-up or the panel's row) opens the mirror screen on the phone, and makes the
		// phone's mirror; moved to a window of its own, as its screen's button does, it is titled by the phone.
		[Fact]
		public void OpenAirMirrorSelectsThePhoneAndMakesItsMirror ()
		{
			WithUserAndPhone (phone => {
				AirSocket.Shares.User.Devices.Add (new AirDevice { DeviceID = "d2", Name = "Tab", DeviceType = AirDeviceType.Android, AppVersion = "20400", IsValid = true });
				new MainWindowController ();
				var mc = AppDelegate.Share.MCController;
				Assert.Contains ("NSWindow shown: MCController", ScreenTests.StandardError (() => mc.SendAction ("Open_AirMirror", new object [] { phone })));
				var screen = Field<AMControllerController> (mc, "_airMirror");
				Assert.Same (screen.View, ScreenTests.Outlet<NSView> (mc, "viewContent").Subviews.Single ());
				Assert.Same (phone, screen.CurrentDevice);
				var mirror = AirMirrorManager.Shares.GetItem (phone, "", false);
				Assert.Same (phone, mirror.Device);
				Assert.Contains ("NSWindow shown: NoZoomWindow", ScreenTests.StandardError (() => mirror.OnMoveToOuterWindow (null)));
				Assert.Same (mirror.View, mirror.View.Window.ContentView);
				Assert.Equal (" - Pixel", ScreenTests.Outlet<NSTextField> (mirror, "lblTitle").StringValue);
			});
		}

		// A click on the panel's avatar opens the photo window through the main window's openPersonCenter.
		[Fact]
		public void AvatarClickOpensThePhotoWindow ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				new MenubarController ();
				var avatar = ScreenTests.Outlet<NSImageView> (AppDelegate.Share.MenubarPanelController, "imgHead");
				Assert.Contains ("NSWindow shown: PersonImageController \"Photo_Window_Title\"", ScreenTests.StandardError (() => avatar.MouseDown (null)));
			});
		}
	}
}
