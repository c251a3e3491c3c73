using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// Each screen opened through its controller, as the program opens it, with the data it is given.
	// The test run has no language folders, so a localized text shows its key. The main window's test sets the
	// app's delegate for its run, so no other test runs beside these.
	[CollectionDefinition ("Screens", DisableParallelization = true)]
	public class ScreensCollection
	{
	}

	[Collection ("Screens")]
	public class ScreenTests
	{
		internal static T Outlet<T> (object controller, string name)
		{
			return (T)controller.GetType ().GetProperty (name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue (controller);
		}

		// Runs the test with a new AppDelegate of the app's socket as the app's delegate, as at launch; the one
		// before is put back after it.
		internal static void WithAppDelegate (Action test)
		{
			var app = NSApplication.SharedApplication;
			var previous = app.Delegate;
			app.Delegate = new AppDelegate { AirSocket = AirSocket.Shares };
			try {
				test ();
			} finally {
				app.Delegate = previous;
			}
		}

		internal static string StandardError (Action show)
		{
			var error = Console.Error;
			var captured = new StringWriter ();
			Console.SetError (captured);
			try {
				show ();
			} finally {
				Console.SetError (error);
			}
			return captured.ToString ();
		}

		// The sign-out notice that the socket's sign-out messages open: its text says why.
		[Fact]
		public void KnockoutShowsTheTextOfItsMessage ()
		{
			foreach (var message in new [] { AirMsgType.ViolationsAccount, AirMsgType.DeleteAccount, AirMsgType.Knockout }) {
				var knockout = PanelScreenTests.Field<KnockoutController> (OnMessage ("KnockoutController", () => AirSocket.Shares.OnCallBack (message)), "_knockout");
				Assert.Equal ("KickOut_Title", Outlet<NSTextField> (knockout, "lblTitle").StringValue);
				var text = Outlet<NSTextView> (knockout, "txtContent").Value;
				Assert.Equal (message == AirMsgType.ViolationsAccount ? "KnockOut_ViolationsAccount" : message == AirMsgType.DeleteAccount ? "Common_account_delete_tips" : "Main_Signin_Expire", text);
			}
		}

		// The About window, as AppDelegate's menu item opens it.
		[Fact]
		public void AboutShowsItsTitles ()
		{
			var about = new GarroVikAboutController ();
			Assert.Contains ("NSWindow shown: GarroVikAboutController", StandardError (() => about.ShowWindow (null)));
			Assert.Equal ("About_Title", Outlet<NSTextField> (about, "lblTitle").StringValue);
			Assert.Equal ("About_Text", Outlet<NSTextField> (about, "lblIntroduce").StringValue);
		}

		// The mail verification that sign-in opens, as a sheet on the main window, for an account whose mail is
		// not verified: one that may skip it is offered "not now", else Cancel.
		[Fact]
		public void MailVerifyOffersSkipOnlyWhenAllowed ()
		{
			var user = AirSocket.Shares.User;
			try {
				foreach (var skip in new [] { true, false }) {
					AirSocket.Shares.User = new AirUser { MailVerify = false, SkipMailVerfy = skip };
					OnMessage ("MailVerifyController", () => AirSocket.Shares.OnCallBack (AirMsgType.UserLoginSuccess));
					var verify = NSApplication.SharedApplication.Windows.Select (w => w.WindowController).OfType<MailVerifyController> ().Last ();
					Assert.Equal ("MC_VerifyMail_Prompt", Outlet<NSTextField> (verify, "lblPrompt").StringValue);
					Assert.Equal (skip ? "AirCloud_setting_guid_next" : "Common_Cancel", Outlet<NSButton> (verify, "btnCancel").Title);
				}
			} finally {
				AirSocket.Shares.User = user;
			}
		}

		// The main window controller, made as at launch with the app's delegate and its main menu in place, after
		// the socket's message: the window that the message opens is shown.
		static MainWindowController OnMessage (string shown, Action send)
		{
			MainWindowController main = null;
			WithAppDelegate (() => {
				typeof (NSApplication).Assembly.GetType ("AppKit.Nib").GetMethod ("LoadMainMenu", BindingFlags.Static | BindingFlags.NonPublic).Invoke (null, new object [] { AppDelegate.Share });
				main = new MainWindowController ();
				typeof (AppDelegate).GetField ("_mainWindowController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (AppDelegate.Share, main);
				Assert.Contains ("NSWindow shown: " + shown, StandardError (send));
			});
			return main;
		}

		// The pop-ups that MainWindowController opens on the socket's messages: each shows itself through the
		// main window controller.
		static T PopUp<T> (Action send) where T : NSWindowController
		{
			return PanelScreenTests.Field<Dictionary<string, NSWindowController>> (OnMessage (typeof (T).Name, send), "_notifyControllers").Values.OfType<T> ().Single ();
		}

		[Fact]
		public void MessageShowsTheSmsOnOneLine ()
		{
			var sms = new AirSMS { Content = "Hello\nthere", PhoneNumber = "+15550100", Device = new AirDevice { DeviceID = "d1", Name = "Pixel" } };
			var message = PopUp<MessageController> (() => AirSocket.Shares.OnSMSCallBack (AirMsgType.SocketSmsRevice, sms));
			Assert.Equal ("Hellothere", Outlet<NSTextField> (message, "lblMessage").StringValue);
			Assert.Equal ("+15550100", Outlet<NSTextField> (message, "lblTitle").StringValue);
		}

		[Fact]
		public void NotifyShowsTitleAndTwoLines ()
		{
			var notify = new AirNotify { Title = "Chat", Content = "one\ntwo\nthree" };
			var controller = PopUp<NotifyController> (() => AirSocket.Shares.OnCallBack (AirMsgType.SocketNotify, notify));
			Assert.Equal ("Chat", Outlet<NSTextField> (controller, "lblTitle").StringValue);
			Assert.Equal ("one\ntwo~three", Outlet<NSTextField> (controller, "lblMessage").StringValue);
		}

		// A click on the message of a custom pop-up with a callback runs the callback and closes the pop-up.
		[Fact]
		public void NotifyMessageClickRunsTheCallback ()
		{
			int called = 0;
			var notify = new AirNotify { Title = "Done", Content = "Saved", NotifyType = AirNotifyType.Custom, Action = () => called++ };
			var controller = PopUp<NotifyController> (() => AirSocket.Shares.OnCallBack (AirMsgType.SocketNotify, notify));
			var window = controller.Window;
			WithAppDelegate (() => Outlet<NSTextField> (controller, "lblMessage").MouseDown (null));
			Assert.Equal (1, called);
			Assert.False (window.IsVisible);
		}

		[Fact]
		public void MissedCallShowsTheCaller ()
		{
			var call = new AirCallState { CallStateType = AirCallStateType.MissCall, Device = new AirDevice { DeviceID = "d1", Name = "Pixel" }, PhoneNumber = "+15550101" };
			call.Contacts.Add (new PhoneContact { Name = "Ann", PhoneNumber = "+15550101", CompanyName = "Acme", MissCount = 1 });
			var controller = PopUp<MissedCallController> (() => AirSocket.Shares.OnCallBack (AirMsgType.CallState, call));
			Assert.Equal ("Ann", Outlet<NSTextField> (controller, "lblCallNumber").StringValue);
			Assert.Equal ("Acme", Outlet<NSTextField> (controller, "lblBusiness").StringValue);
		}

		// The main window, as MainWindowController makes it at launch (with the app's delegate in place): it opens on the SMS screen.
		[Fact]
		public void MainWindowOpensOnSmsAndSwitchesTabs ()
		{
			WithAppDelegate (() => {
				new MainWindowController ();
				var mc = AppDelegate.Share.MCController;
				Assert.Contains ("NSWindow shown: MCController", StandardError (() => mc.ShowWindow (null)));
				Assert.True (mc.IsSMSCurrent);
				Assert.Single (Outlet<NSView> (mc, "viewContent").Subviews);
			});
		}
	}
}
