using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// The dialogs that the screens open, each opened as the program opens it, from the main window of a
	// signed-in user with a phone.
	[Collection ("Screens")]
	public class DialogScreenTests
	{
		static void WithMainWindow (Action<MCController, AirDevice> test)
		{
			var user = AirSocket.Shares.User;
			var phone = new AirDevice ("dialog-1") { Name = "Pixel", Model = "Pixel", DeviceType = AirDeviceType.Android, AppVersion = "30300", SDKApiLevel = "25" };
			AirSocket.Shares.User = new AirUser { NickName = "Ann" };
			AirSocket.Shares.User.Devices.Add (phone);
			try {
				ScreenTests.WithAppDelegate (() => {
					new MainWindowController ();
					var mc = AppDelegate.Share.MCController;
					ScreenTests.StandardError (() => mc.ShowWindow (null));
					test (mc, phone);
				});
			} finally {
				AirSocket.Shares.User = user;
			}
		}

		static ICWindow Tab (MCController mc, string button, ViewKeyEnum key)
		{
			ScreenTests.Outlet<NSButton> (mc, button).PerformClick (null);
			return PanelScreenTests.Field<Dictionary<ViewKeyEnum, ICWindow>> (mc, "_views") [key];
		}

		// The file screen's add-friend button hangs the add-friend sheet on the main window; it refuses a
		// mail address that is not one.
		[Fact]
		public void AddFriendShowsTheSheet ()
		{
			WithMainWindow ((mc, phone) => {
				var files = Tab (mc, "btnFileTrans", ViewKeyEnum.FileTrans);
				var error = ScreenTests.StandardError (() => ScreenTests.Outlet<NSButton> (files, "btnAddFriend").PerformClick (null));
				Assert.Contains ("NSWindow shown: TBSheetWindowController", error);
				var sheet = (TBSheetWindowController)mc.Window.AttachedSheet.WindowController;
				Assert.Same (ScreenTests.Outlet<NSButton> (sheet, "btn_AddFriend_Confirm").Cell, sheet.Window.DefaultButtonCell);
				Assert.Equal ("Transfer_Friend_Add_Title", ScreenTests.Outlet<NSTextField> (sheet, "lbl_AddFriend_Account").StringValue);
				ScreenTests.Outlet<NSTextField> (sheet, "txt_AddFriend_Account").StringValue = "ann.example";
				ScreenTests.Outlet<NSButton> (sheet, "btn_AddFriend_Confirm").PerformClick (null);
				Assert.Equal ("Main_InvalidEmail", ScreenTests.Outlet<NSTextField> (sheet, "lbl_AddFriend_Fail").StringValue);
			});
		}

		// Signed in, the add-friend sheet asks the server's friend service for the mail: the request is sent
		// (the sheet closes), and a second one for the same account is refused as an existing friend.
		[Fact]
		public void AddFriendSendsTheRequest ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				var files = Tab (mc, "btnFileTrans", ViewKeyEnum.FileTrans);
				Func<TBSheetWindowController> ask = () => {
					ScreenTests.StandardError (() => ScreenTests.Outlet<NSButton> (files, "btnAddFriend").PerformClick (null));
					var sheet = (TBSheetWindowController)mc.Window.AttachedSheet.WindowController;
					ScreenTests.Outlet<NSTextField> (sheet, "txt_AddFriend_Account").StringValue = "unverified@example.com";
					ScreenTests.StandardError (() => ScreenTests.Outlet<NSButton> (sheet, "btn_AddFriend_Confirm").PerformClick (null));
					return sheet;
				};
				var first = ask ();
				Assert.True (SpinWait.SpinUntil (() => { PhoneJobsTests.RunMainLoop (); return !first.Window.IsVisible; }, 15000));
				var again = ask ();
				var fail = ScreenTests.Outlet<NSTextField> (again, "lbl_AddFriend_Fail");
				Assert.True (SpinWait.SpinUntil (() => { PhoneJobsTests.RunMainLoop (); return fail.StringValue == "Transfer_Friend_Exists"; }, 15000));
				again.Window.Close ();
			});
		}

		// The sign-in asks for the account's friends: the menu-bar panel lists the accepted one and not the one still
		// pending, and a file dropped on the friend's row goes through the cloud (the upload authorisation, then the
		// storage), where the server stand-in keeps it.
		[Fact]
		public void FriendIsListedAndAFileToItGoesThroughTheCloud ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				var friends = AirSocket.Shares.Friends;
				Assert.True (SpinWait.SpinUntil (() => friends.Count (f => f.Mail == "friend@example.com" && !f.IsVerifying || f.Mail == "pending@example.com" && f.IsVerifying) == 2, 15000));
				ScreenTests.StandardError (() => new MenubarController ().StatusItemView.MouseDown (null));
				var devices = ScreenTests.Outlet<NSTableView> (AppDelegate.Share.MenubarPanelController, "tbvDevices");
				var rows = ((TBTableViewDataSourceForDevices)devices.DataSource).Items;
				var friend = rows.OfType<AirFriend> ().Single ();
				Assert.Equal ("friend@example.com", friend.Mail);
				string text = "for a friend " + Guid.NewGuid ().ToString ("N"), file = Path.Combine (Path.GetTempPath (), "friend-" + Guid.NewGuid ().ToString ("N") + ".txt");
				File.WriteAllText (file, text);
				Assert.True (PanelJobsTests.Drop (devices, rows.IndexOf (friend), file));
				string cloud = Path.Combine (StandIns.ServerReceived, "cloud");
				Assert.True (SpinWait.SpinUntil (() => { PhoneJobsTests.RunMainLoop (); return Directory.Exists (cloud) && Directory.GetFiles (cloud).Any (f => File.ReadAllText (f) == text); }, 15000));
			});
		}

		// The SMS screen's expression button shows the emoji picker; a click on an emoji types it.
		[Fact]
		public void ExpressionButtonShowsTheEmojis ()
		{
			WithMainWindow ((mc, phone) => {
				var sms = Tab (mc, "btnSMSRecord", ViewKeyEnum.SMSRecord);
				ScreenTests.Outlet<NSButton> (sms, "btnExpression").PerformClick (null);
				var popover = PanelScreenTests.Field<NSPopover> (sms, "_popover");
				Assert.True (popover.Shown);
				var emojis = popover.ContentViewController.View.Subviews.Single ().Subviews.OfType<NSButton> ().ToList ();
				Assert.Equal (80, emojis.Count);
				emojis [0].PerformClick (null);
				Assert.Equal ("\U0001F600", ScreenTests.Outlet<NSTextView> (sms, "txtContent").Value);
			});
		}

		// The dialer's feedback and number list buttons: a free account is offered the upgrade, a premium one
		// the list of numbers to call, whose numbers the dialer then lists.
		[Fact]
		public void DialerOpensFeedbackUpgradeAndNumbers ()
		{
			var tip = AirConfig.Share.IsShowDialTip;
			WithMainWindow ((mc, phone) => {
				mc.DialCall (phone, "+15550100");
				var dial = AirDialManager.Shares.GetItem (phone);
				var error = ScreenTests.StandardError (() => ScreenTests.Outlet<NSButton> (dial, "btnFeedback").PerformClick (null));
				Assert.Contains ("NSWindow shown: DialFeedbackController", error);
				Assert.Equal ("MCController_Feedback_Tip", ScreenTests.Outlet<NSTextField> (PanelScreenTests.Field<DialFeedbackController> (dial, "_feedbackWin"), "lblTitle").StringValue);
				var numbers = ScreenTests.Outlet<NSButton> (dial, "btnInputCallNumber");
				Assert.Contains ("NSWindow shown: DialMessageController", ScreenTests.StandardError (() => numbers.PerformClick (null)));
				Assert.Equal ("common_UpdateToAdvanced_title", ScreenTests.Outlet<NSTextField> (PanelScreenTests.Field<DialMessageController> (dial, "_msgWin"), "lblTitle").StringValue);
				AirSocket.Shares.User.AccountType = AirAccountType.Premium;
				ScreenTests.StandardError (() => numbers.PerformClick (null));
				var message = PanelScreenTests.Field<DialMessageController> (dial, "_msgWin");
				Assert.Equal ("Common_dialpad_bulk", ScreenTests.Outlet<NSTextField> (message, "lblTitle").StringValue);
				Assert.Contains ("NSWindow shown: DialInputController", ScreenTests.StandardError (() => ScreenTests.Outlet<NSButton> (message, "btnDefault").PerformClick (null)));
				var input = PanelScreenTests.Field<DialInputController> (dial, "_inputWin");
				Assert.Equal ("Common_dialpad_bulk", ScreenTests.Outlet<NSTextField> (input, "lblTitle").StringValue);
				var text = ScreenTests.Outlet<NSTextView> (input, "txtNumbers");
				text.Value += "+15550101\n+15550102\n";
				try {
					ScreenTests.Outlet<NSButton> (input, "btnOk").PerformClick (null);
				} finally {
					AirConfig.Share.IsShowDialTip = tip;
				}
				Assert.Equal (2, (int)ScreenTests.Outlet<NSTableView> (dial, "tbvCallNumber").RowCount);
				// The dialer's phone does not answer: its failure is shown before the main window goes.
				for (int i = 0; i < 100 && ScreenTests.Outlet<NSTextField> (dial, "lblFailTip").StringValue == ""; i++)
					Thread.Sleep (100);
			});
		}
	}
}
