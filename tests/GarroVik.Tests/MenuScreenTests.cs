using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AppKit;
using ObjCRuntime;
using WebKit;
using Xunit;

namespace GarroVik.Tests
{
	// The screens that the app's menu and AppDelegate open, each opened as the program opens it, with the
	// app's delegate in place for the test's run.
	[Collection ("Screens")]
	public class MenuScreenTests
	{
		static string Open (Action show)
		{
			string shown = null;
			ScreenTests.WithAppDelegate (() => shown = ScreenTests.StandardError (show));
			return shown;
		}

		// A click on an item of the application menu, as MainMenu.xib gives it: its action sent to AppDelegate.
		static void Click (string identifier, int tag)
		{
			AppDelegate.Share.PerformSelector (new Selector ("mnuGarroVikClick:"), new NSMenuItem (identifier) { Identifier = identifier, Tag = tag }, true);
		}

		static T Shown<T> () where T : NSWindowController
		{
			return NSApplication.SharedApplication.Windows.Select (w => w.WindowController).OfType<T> ().Last ();
		}

		// Preferences…: the settings window shows the values that AirConfig holds.
		[Fact]
		public void PreferencesShowTheSettings ()
		{
			var config = AirConfig.Share;
			var sound = config.TurnVoicePrompts;
			var closeSms = config.CloseSMSNotifyTime;
			try {
				config.TurnVoicePrompts = 0;
				config.CloseSMSNotifyTime = CloseNotifyTimeEnum.t15;
				Assert.Contains ("NSWindow shown: MCSettingController", Open (() => Click ("setting", 2)));
				var setting = Shown<MCSettingController> ();
				Assert.Equal (NSCellStateValue.Off, ScreenTests.Outlet<NSButton> (setting, "chkSoundRemind").State);
				Assert.Equal (CloseNotifyTimeEnum.t15, (CloseNotifyTimeEnum)(int)ScreenTests.Outlet<NSPopUpButton> (setting, "btnCloseSMSTime").IndexOfSelectedItem);
			} finally {
				config.TurnVoicePrompts = sound;
				config.CloseSMSNotifyTime = closeSms;
			}
		}

		// Feedback…: the feedback window loads its page from the extended resources.
		[Fact]
		public void FeedbackLoadsItsPage ()
		{
			Assert.Contains ("NSWindow shown: FeedbackController \"Feedback_Title\"", Open (() => Click ("feedback", 5)));
			var page = ScreenTests.Outlet<WebView> (Shown<FeedbackController> (), "webFeedback").MainFrame.DataSource.Request.Url.Path;
			Assert.EndsWith ("Feedback.html", page);
		}

		// Upload Log (develop builds): the window names the folder whose logs it uploads.
		[Fact]
		public void UploadLogShowsTheLogsFolder ()
		{
			Assert.Contains ("NSWindow shown: UploadLogController \"Upload Log\"", Open (() => Click ("uploadlog", 8)));
			Assert.Equal (SeldeVia.Folder.LogsFolder, ScreenTests.Outlet<NSTextField> (Shown<UploadLogController> (), "lblStatus").StringValue);
		}

		// The screens' "bind a device" link, through AppDelegate.ShowBindDeviceGuid.
		[Fact]
		public void BindDeviceGuideIsShown ()
		{
			Assert.Contains ("NSWindow shown: BindDeviceController", Open (() => AppDelegate.Share.ShowBindDeviceGuid (AirModelKey.SMS)));
		}

		// The screens' "update the phone's app" link, through AppDelegate.ShowUpdateDeviceGuid.
		[Fact]
		public void UpdateDeviceGuideIsShown ()
		{
			Assert.Contains ("NSWindow shown: UpdateDeviceGuidController", Open (() => AppDelegate.Share.ShowUpdateDeviceGuid ()));
		}

		// A forced update that the update check reports (as a notice's link asks for it): the window offers only to close.
		[Fact]
		public void ForcedUpdateOffersOnlyToClose ()
		{
			var port = new TcpListener (IPAddress.Loopback, 0);
			port.Start ();
			var prefix = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
			port.Stop ();
			var listener = new HttpListener ();
			listener.Prefixes.Add (prefix);
			listener.Start ();
			var reply = Encoding.UTF8.GetBytes ("{\"code\":1,\"data\":{\"app_ver\":\"9.9.9\",\"inner_ver\":99999,\"can_ignore\":false,\"force_update\":true,\"url_download\":\"" + prefix + "GarroVik.dmg\",\"url_updatelog\":\"" + prefix + "log\"}}");
			ThreadPool.QueueUserWorkItem (_ => {
				while (listener.IsListening) {
					try {
						var context = listener.GetContext ();
						context.Response.ContentLength64 = reply.Length;
						context.Response.OutputStream.Write (reply, 0, reply.Length);
						context.Response.Close ();
					} catch (Exception) {
					}
				}
			});
			try {
				UpdateSoftController update = null;
				var shown = Open (() => {
					AirHelper.CheckSoftUpdate (false, prefix + "check?v={0}", true);
					SpinWait.SpinUntil (() => (update = AppDelegate.Share.UpdateSoftController) != null && update.IsWindowLoaded && update.Window.IsVisible, 20000);
				});
				Assert.Contains ("NSWindow shown: UpdateSoftController", shown);
				Assert.Equal (NSWindowLevel.PopUpMenu, update.Window.Level);
				Assert.False (ScreenTests.Outlet<NSTextField> (update, "lblForce").Hidden);
				Assert.Equal ("Update_Close_Button", ScreenTests.Outlet<NSButton> (update, "btnCancel").Title);
				Assert.True (ScreenTests.Outlet<NSButton> (update, "btnIgnore").Hidden);
			} finally {
				listener.Stop ();
			}
		}
	}
}
