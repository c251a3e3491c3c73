using System;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Xunit;

namespace GarroVik.Tests
{
	// The menu-bar panel's jobs against the two stand-ins, signed in through the sign-in window with the
	// phone linked over the LAN: the status item that the start makes opens the panel on a click.
	[Collection ("Screens")]
	public class PanelJobsTests
	{
		static void WithPanel (Action<AirDevice, MenubarPanelController> test)
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				var menubar = new MenubarController ();
				Assert.Contains ("NSWindow shown: MenubarPanelController", ScreenTests.StandardError (() => menubar.StatusItemView.MouseDown (null)));
				test (phone, AppDelegate.Share.MenubarPanelController);
			});
		}

		static void Until (Func<bool> done, string what)
		{
			Assert.True (SpinWait.SpinUntil (done, 15000), what);
		}

		// Drops the file on the table's row, as Finder's drag does.
		internal static bool Drop (NSTableView table, int row, string path)
		{
			var board = new NSPasteboard ();
			board.SetStringForType (NSUrl.FromFilename (path).AbsoluteString, "public.file-url");
			var location = table.ConvertPointToView (new CGPoint (10, (row + 0.5) * table.RowHeight), null);
			return table.PerformDragOperation (new NSDraggingInfo { DraggingPasteboard = board, DraggingLocation = location });
		}

		// The panel names the user and lists the phone under their devices; a file dropped on its row lands in the phone's storage.
		[Fact]
		public void PanelListsThePhoneAndSendsAFileDroppedOnIt ()
		{
			WithPanel ((phone, panel) => {
				Assert.Equal ("Test User", ScreenTests.Outlet<NSTextField> (panel, "lblNikeName").StringValue);
				var devices = ScreenTests.Outlet<NSTableView> (panel, "tbvDevices");
				int row = ((TBTableViewDataSourceForDevices)devices.DataSource).Items.IndexOf (phone);
				Assert.Equal ("Test Phone", devices.GetView (0, row, true).Subviews.OfType<NSTextField> ().First (v => v.Identifier == "name").StringValue);
				string file = Path.Combine (Path.GetTempPath (), "panel-" + Guid.NewGuid ().ToString ("N") + ".txt");
				File.WriteAllText (file, "from the panel");
				Assert.True (Drop (devices, row, file));
				string landed = Path.Combine (StandIns.PhoneData, "storage", "Download", Path.GetFileName (file));
				Until (() => File.Exists (landed) && File.ReadAllText (landed) == "from the panel", "the file on the phone");
			});
		}

		// The panel that the start makes before anyone signs in shows the user's name and avatar and lists the
		// phone after the sign-in (signed out first: WithPhone then signs in again).
		[Fact]
		public void PanelMadeBeforeTheSignInShowsTheUserAfterIt ()
		{
			MenubarPanelController panel = null;
			ScreenTests.WithAppDelegate (() => {
				AirSocket.Shares.Logout ();
				new MenubarController ();
				panel = AppDelegate.Share.MenubarPanelController;
			});
			PhoneJobsTests.WithPhone ((phone, mc) => Until (() => {
				PhoneJobsTests.RunMainLoop ();
				return ScreenTests.Outlet<NSTextField> (panel, "lblNikeName").StringValue == "Test User"
					&& ScreenTests.Outlet<NSImageView> (panel, "imgHead").Image != null
					&& ((TBTableViewDataSourceForDevices)ScreenTests.Outlet<NSTableView> (panel, "tbvDevices").DataSource).Items.Contains (phone);
			}, "the user's name, avatar and phone"));
		}

		// The phone's missed call and SMS (`text`); what the app writes on standard error until the socket has
		// passed on both and `done` holds of it, with the main loop run as it would be.
		static string PhoneRings (string text, Func<string, bool> done)
		{
			var socket = AirSocket.Shares;
			bool missed = false, sms = false;
			EventHandler<AirEventArgs> onCall = (s, e) => missed |= (e.Msg as AirCallState)?.CallStateType == AirCallStateType.MissCall;
			Action<AirMsgType, AirSMS> onSms = (type, m) => sms |= m?.Content == text;
			var error = Console.Error;
			var captured = new StringWriter ();
			socket.CallBack += onCall;
			socket.SMSCallBack += onSms;
			Console.SetError (captured);
			try {
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("missedcall +15550199"));
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("sms +15550100 " + text));
				Until (() => {
					PhoneJobsTests.RunMainLoop ();
					return missed && sms && done (captured.ToString ());
				}, "the phone's missed call and SMS");
			} finally {
				Console.SetError (error);
				socket.CallBack -= onCall;
				socket.SMSCallBack -= onSms;
			}
			return captured.ToString ();
		}

		// Do-not-disturb, turned on, shows its notice and keeps the pop-ups of the phone's missed call and SMS
		// closed; turned off, they open again.
		[Fact]
		public void DoNotDisturbShowsItsNoticeAndKeepsPopUpsClosed ()
		{
			var state = AirConfig.Share.DoNotDisburb;
			WithPanel ((phone, panel) => {
				var button = ScreenTests.Outlet<NSButton> (panel, "btnnDisturb");
				try {
					AirConfig.Share.DoNotDisburb = 0;
					Assert.Contains ("NSWindow shown: WarnController", ScreenTests.StandardError (() => button.PerformClick (null)));
					Assert.Equal (1, AirConfig.Share.DoNotDisburb);
					Assert.Equal ("Menubar_Disable_Disturb_Tip", ScreenTests.Outlet<NSTextField> (PanelScreenTests.Field<WarnController> (panel, "_warnWindow"), "lblTip").StringValue);
					Assert.DoesNotMatch ("NSWindow shown: (Message|MissedCall)Controller", PhoneRings ("Quiet please", e => true));
					ScreenTests.StandardError (() => button.PerformClick (null));
					PhoneRings ("Back again", e => e.Contains ("NSWindow shown: MissedCallController") && e.Contains ("NSWindow shown: MessageController"));
				} finally {
					AirConfig.Share.DoNotDisburb = state;
				}
			});
		}

		// The panel's avatar shows the user's image from the server; a click on it opens the photo window.
		[Fact]
		public void AvatarShowsTheUsersImageAndOpensThePhotoWindow ()
		{
			WithPanel ((phone, panel) => {
				var user = AirSocket.Shares.User;
				var data = Newtonsoft.Json.Linq.JObject.Parse (File.ReadAllText (Path.Combine (Path.GetDirectoryName (StandIns.ServerReceived), "data.json")));
				var image = Convert.FromBase64String ((string)data ["accounts"].First (a => (string)a ["id"] == user.AccountId) ["avatar"]);
				Until (() => File.Exists (user.PersonImageFile), "the avatar fetched");
				Assert.Equal (image, File.ReadAllBytes (user.PersonImageFile));
				var avatar = ScreenTests.Outlet<NSImageView> (panel, "imgHead");
				// No image is shipped, so the default person icon would be null.
				Until (() => avatar.Image != null, "the avatar shown");
				Assert.Contains ("NSWindow shown: PersonImageController \"Photo_Window_Title\"", ScreenTests.StandardError (() => avatar.MouseDown (null)));
			});
		}

		// The avatar is fetched on a named thread, and ThreadManager starts no second thread of a name while one
		// runs: a fetch asked while the mirror screen's ad list is loading still runs.
		[Fact]
		public void AvatarIsFetchedWhileTheAdListLoads ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				var user = AirSocket.Shares.User;
				string fetched = user.PersonImageFile;
				using (var loading = new ManualResetEventSlim ()) {
					try {
						user.GetAdvertisingConfig (() => loading.Wait (20000));
						user.PersonImageFile = "";
						user.RefreshUserImage (quameVik.CoreFoundation.JsonParser.ParseString ("{\"downloadUrl\":\"http://file.mobilelink.example/avatar/" + user.AccountId + ".png\"}"));
						Until (() => File.Exists (user.PersonImageFile), "the avatar fetched");
					} finally {
						loading.Set ();
						user.PersonImageFile = fetched;
					}
				}
			});
		}
	}
}
