using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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

		// The server stand-in kept, within 20 s (the app's main loop running), a file of its folder `kind`
		// (feedback, cloud), or a line of its stats.log, that holds the text.
		static void Received (string kind, string text)
		{
			var path = Path.Combine (StandIns.ServerReceived, kind);
			Assert.True (SpinWait.SpinUntil (() => {
				PhoneJobsTests.RunMainLoop ();
				return (Directory.Exists (path) ? Directory.GetFiles (path) : File.Exists (path) ? new[] { path } : new string[0])
					.Any (f => { try { return File.ReadAllText (f).Contains (text); } catch (IOException) { return false; } });
			}, 20000), text + " not in the server's " + kind);
		}

		// Preferences…: what the window's controls set is saved when it closes and read back by the next
		// start's AirConfig.
		[Fact]
		public void PreferencesAreReadBackAtTheNextStart ()
		{
			var config = AirConfig.Share;
			var sound = config.TurnVoicePrompts;
			var closeSms = config.CloseSMSNotifyTime;
			try {
				config.TurnVoicePrompts = 0;
				config.CloseSMSNotifyTime = CloseNotifyTimeEnum.t5;
				config.SaveSetting ();
				Assert.Contains ("NSWindow shown: MCSettingController", Open (() => Click ("setting", 2)));
				var setting = Shown<MCSettingController> ();
				var check = ScreenTests.Outlet<NSButton> (setting, "chkSoundRemind");
				Assert.Equal (NSCellStateValue.Off, check.State);
				// A click turns the check box on, then sends its action up the responder chain to the window's controller.
				check.PerformClick (null);
				var popup = ScreenTests.Outlet<NSPopUpButton> (setting, "btnCloseSMSTime");
				popup.SelectItem ((nint)(int)CloseNotifyTimeEnum.t15);
				setting.PerformSelector (popup.Action, popup, true);
				setting.Window.Close ();
				var next = new AirConfig ();
				Assert.Equal (1, next.TurnVoicePrompts);
				Assert.Equal (CloseNotifyTimeEnum.t15, next.CloseSMSNotifyTime);
				// A saved Brazilian Portuguese names its web pages pt-br at the next start.
				next.Language = LanguageEnum.PT_BR;
				Assert.Equal ("pt-br", new AirConfig ().FilterLanguageName);
			} finally {
				config.TurnVoicePrompts = sound;
				config.CloseSMSNotifyTime = closeSms;
				config.SaveSetting ();
			}
		}

		// The first start (AirConfig.Initial's Default) takes the language of the Mac's locale, whose script or
		// region is written in capitals, and the next start reads it back.
		[Fact]
		public void FirstStartTakesTheLanguageOfTheLocale ()
		{
			var config = AirConfig.Share;
			config.SaveSetting ();
			var culture = CultureInfo.CurrentCulture;
			try {
				foreach (var locale in new [] { "zh-TW", "zh-Hans" }) {
					CultureInfo.CurrentCulture = new CultureInfo (locale);
					new AirConfig ().Default ();
					Assert.Equal (locale == "zh-TW" ? LanguageEnum.zh_TW : LanguageEnum.zh_CN, new AirConfig ().Language);
				}
			} finally {
				CultureInfo.CurrentCulture = culture;
				config.SaveSetting ();
			}
		}

		// Feedback…: the window loads its page, whose submit (the bridge's TBWebView.sendMessage_, as the page
		// calls it) posts the feedback to the server.
		[Fact]
		public void FeedbackPageSubmitReachesTheServer ()
		{
			StandIns.Start ();
			Assert.Contains ("NSWindow shown: FeedbackController \"Feedback_Title\"", Open (() => Click ("feedback", 5)));
			var web = (TBWebView)ScreenTests.Outlet<WebView> (Shown<FeedbackController> (), "webFeedback");
			Assert.EndsWith ("Feedback.html", web.MainFrame.DataSource.Request.Url.Path);
			string text = "The page sends this " + Guid.NewGuid ();
			web.SendMessage ("{\"action\":\"sendFeedback\",\"feedbackType\":\"1\",\"content\":\"" + text + "\",\"email\":\"user@example.com\",\"uploadLog\":\"0\",\"lang\":\"en\",\"deviceId\":\"\"}");
			Received ("feedback", text);
		}

		// The dialer's feedback dialog, as the dialer makes it for the signed-in user's phone, posts its text to
		// the server; a text under 10 characters is refused before any request.
		[Fact]
		public void DialFeedbackReachesTheServerUnlessTooShort ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				var dialog = new DialFeedbackController (phone);
				ScreenTests.StandardError (() => dialog.ShowWindow (null));
				var text = ScreenTests.Outlet<NSTextView> (dialog, "txtContent");
				var ok = ScreenTests.Outlet<NSButton> (dialog, "btnOk");
				text.Value = "Too short";
				ok.PerformClick (null);
				Assert.Equal ("Common_dialpad_feedback_error1", ScreenTests.Outlet<NSTextField> (dialog, "lblStatus").StringValue);
				Assert.True (ok.Enabled);
				string sent = "The call dropped " + Guid.NewGuid ();
				text.Value = sent;
				ok.PerformClick (null);
				Assert.True (SpinWait.SpinUntil (() => ok.Title == "Common_Close", 20000));
				Received ("feedback", sent + "\",\"feedback_type\":\"4\"");
			});
		}

		// Upload Log (develop builds): the window names the logs folder; its button queues the app's logs, which
		// reach the server's storage.
		[Fact]
		public void UploadLogReachesTheServer ()
		{
			StandIns.Start ();
			Assert.Contains ("NSWindow shown: UploadLogController \"Upload Log\"", Open (() => Click ("uploadlog", 8)));
			var upload = Shown<UploadLogController> ();
			Assert.Equal (SeldeVia.Folder.LogsFolder, ScreenTests.Outlet<NSTextField> (upload, "lblStatus").StringValue);
			string line = "Upload Log test " + Guid.NewGuid ();
			Serilog.Log.Information (line);
			ScreenTests.Outlet<NSButton> (upload, "btnUpload").PerformClick (null);
			Assert.Matches ("^[1-9][0-9]* log file\\(s\\) queued$", ScreenTests.Outlet<NSTextField> (upload, "lblStatus").StringValue);
			Received ("cloud", line);
		}

		// Sign out, with a user signed in: the sign-in window again. The start after it, with auto sign-in set
		// (nothing in this version sets it), signs the saved account in with the token that its sign-in saved,
		// and shows no window.
		[Fact]
		public void SignOutReturnsToSignInAndAutoSignInSignsInAgain ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				Assert.Contains ("NSWindow shown: LoginController", ScreenTests.StandardError (() => Click ("switchaccount", 10)));
				var config = AirConfig.Share;
				bool auto = config.AutoLogin;
				config.AutoLogin = true;
				try {
					var main = PanelScreenTests.Field<MainWindowController> (AppDelegate.Share, "_mainWindowController");
					Assert.DoesNotContain ("NSWindow shown", ScreenTests.StandardError (() => main.SignIn (config.UserAccount.IsNotEmpty () && config.AutoLogin)));
					Assert.True (SpinWait.SpinUntil (() => AirSocket.Shares.User?.AccountId == "10001", 15000));
				} finally {
					config.AutoLogin = auto;
				}
			});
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

		// The update check as the program makes it, with the main window in place.
		static string CheckUpdate (Action check, Func<bool> done)
		{
			string shown = null;
			ScreenTests.WithAppDelegate (() => {
				typeof (AppDelegate).GetField ("_mainWindowController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (AppDelegate.Share, new MainWindowController ());
				shown = ScreenTests.StandardError (() => {
					check ();
					Assert.True (SpinWait.SpinUntil (done, 20000));
				});
			});
			return shown;
		}

		// Check for Update, with a newer version in the server's data: the update window shows the server's change
		// log, and its statistics (AirDataCollector's report) reach the server's log.
		[Fact]
		public void CheckForUpdateShowsTheChangeLogAndReportsIt ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				UpdateSoftController update = null;
				var shown = ScreenTests.StandardError (() => {
					Click ("checkupdate", 4);
					Assert.True (SpinWait.SpinUntil (() => {
						PhoneJobsTests.RunMainLoop ();
						return (update = AppDelegate.Share.UpdateSoftController) != null && update.IsWindowLoaded && ScreenTests.Outlet<NSTextView> (update, "txtLog")?.Value?.StartsWith ("2.0.0:") == true;
					}, 20000));
				});
				Assert.Contains ("NSWindow shown: UpdateSoftController", shown);
				Received ("stats.log", "GET /api/touch_stat session=" + AirSocket.Shares.SessionToken);
			});
		}

		// The update check's other answers: a forced update offers only to close, and no newer version gives
		// the latest-version alert.
		[Fact]
		public void UpdateCheckForcedOrNone ()
		{
			var port = new TcpListener (IPAddress.Loopback, 0);
			port.Start ();
			var prefix = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
			port.Stop ();
			var listener = new HttpListener ();
			listener.Prefixes.Add (prefix);
			listener.Start ();
			var reply = "";
			ThreadPool.QueueUserWorkItem (_ => {
				while (listener.IsListening) {
					try {
						var context = listener.GetContext ();
						var bytes = Encoding.UTF8.GetBytes (reply);
						context.Response.ContentLength64 = bytes.Length;
						context.Response.OutputStream.Write (bytes, 0, bytes.Length);
						context.Response.Close ();
					} catch (Exception) {
					}
				}
			});
			try {
				reply = "{\"code\":1,\"data\":{\"app_ver\":\"9.9.9\",\"inner_ver\":99999,\"can_ignore\":false,\"force_update\":true,\"url_download\":\"" + prefix + "GarroVik.dmg\",\"url_updatelog\":\"" + prefix + "log\"}}";
				UpdateSoftController update = null;
				// As a notice's link asks for it.
				var shown = CheckUpdate (() => AirHelper.CheckSoftUpdate (false, prefix + "check?v={0}", true), () => (update = AppDelegate.Share.UpdateSoftController) != null && update.IsWindowLoaded && update.Window.IsVisible);
				Assert.Contains ("NSWindow shown: UpdateSoftController", shown);
				Assert.Equal (NSWindowLevel.PopUpMenu, update.Window.Level);
				Assert.False (ScreenTests.Outlet<NSTextField> (update, "lblForce").Hidden);
				Assert.Equal ("Update_Close_Button", ScreenTests.Outlet<NSButton> (update, "btnCancel").Title);
				Assert.True (ScreenTests.Outlet<NSButton> (update, "btnIgnore").Hidden);
				reply = "{\"code\":0}";
				var error = new System.IO.StringWriter ();
				CheckUpdate (() => { Console.SetError (error); AirHelper.CheckSoftUpdate (true, prefix + "check?v={0}", true); }, () => error.ToString ().Contains ("NSAlert run"));
			} finally {
				listener.Stop ();
			}
		}
	}
}
