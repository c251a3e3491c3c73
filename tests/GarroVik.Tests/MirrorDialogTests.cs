using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// The mirror screen's sub-screens and dialogs, each opened as the program opens it: the mirror screen is
	// opened for a signed-in user's phone through the main window's Open_AirMirror, and the dialogs through
	// the buttons of its pages and of the phone's mirror view.
	[Collection ("Screens")]
	public class MirrorDialogTests
	{
		static AMControllerController OpenMirror (AirDevice phone, MCController mc = null)
		{
			if (mc == null) {
				new MainWindowController ();
				mc = AppDelegate.Share.MCController;
			}
			// A mirror of the phone left from an earlier test would be brought to the front instead.
			AirMirrorManager.Shares.Remove (phone);
			mc.SendAction ("Open_AirMirror", new object [] { phone });
			return PanelScreenTests.Field<AMControllerController> (mc, "_airMirror");
		}

		static AirMirrorHeadControllerController Head (AMControllerController screen, AirDevice phone)
		{
			return (AirMirrorHeadControllerController)PanelScreenTests.Field<Dictionary<string, ICWindow>> (screen, "_subViews") [phone.DeviceID];
		}

		static void Click (object controller, string button)
		{
			ScreenTests.Outlet<NSButton> (controller, button).PerformClick (null);
		}

		// The mirror button on the signed-in phone's page starts the mirror on the phone over the stream (the
		// default), with the stream's servers from the server; the mirror view's screenshot button saves the
		// phone's picture into the screenshot folder of the settings.
		[Fact]
		public void MirrorStartsOnThePhoneAndSavesAScreenshot ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				Click (Head (OpenMirror (phone, mc), phone), "btnMirrorSetGuid");
				Assert.True (SpinWait.SpinUntil (() => phone.AirMirror.Version == 3, 15000));
				Assert.True (phone.AirMirror.UseStream);
				Assert.Equal ("pc-10001", phone.AirMirror.Stream.ClientNode.Client);
				var mirror = AirMirrorManager.Shares.GetItem (phone, "", false);
				var shot = System.IO.Path.Combine (AirConfig.Share.ScreenshotPath, string.Format ("{0}_ScreenShot_{1}.png", phone.Name, DateTime.Now.ToString ("yyyyMMdd"))).GetFileName ();
				Click (mirror, "btnScreenshot");
				// The file is there before its bytes are all written, so the wait is for an image that reads.
				Assert.True (SpinWait.SpinUntil (() => { PhoneJobsTests.RunMainLoop (); return System.IO.File.Exists (shot) && new NSImage (shot).Size.Width > 0; }, 15000));
				Assert.Equal (new CoreGraphics.CGSize (1080, 2400), new NSImage (shot).Size);
			});
		}

		// The phone page's virtual-display button asks the phone for a virtual display over the stream; once the phone's
		// user allows it (vds/init over the pipe), the stream goes to libstreaming, which logs it in the stream log.
		[Fact]
		public void VirtualDisplayHandsTheStreamToLibstreaming ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				var log = AirStreamClient.DefaultLogFile + ".log";
				System.IO.File.Delete (log);
				Click (Head (OpenMirror (phone, mc), phone), "btnVDSSetGuid");
				Assert.True (SpinWait.SpinUntil (() => System.IO.File.Exists (log), 15000));
				Assert.Equal (VDSResultEnum.StartVDS, phone.AirMirror.VDSStatus);
				Assert.Equal ("stream to " + phone.DeviceID + "\n", System.IO.File.ReadAllText (log));
			});
		}

		// The phone page's camera button (past its first use, whose page the app shows once) asks the phone for its
		// camera: over the stream (the default) with the stream's servers (init_camera), over the pipe with the stream
		// off in the settings (camera/start). The phone's answer is the camera's state.
		[Theory]
		[InlineData (true)]
		[InlineData (false)]
		public void CameraStartsOnThePhone (bool stream)
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				bool useStream = AirConfig.Share.UseStream, first = AirConfig.Share.IsFirstStartCamera;
				try {
					AirConfig.Share.UseStream = stream;
					AirConfig.Share.IsFirstStartCamera = false;
					// The state an earlier case left would pass at once.
					phone.AirMirror.CameraStatus = CameraResultEnum.None;
					Click (Head (OpenMirror (phone, mc), phone), "btnCameraSetGuid");
					Assert.True (SpinWait.SpinUntil (() => phone.AirMirror.CameraStatus == CameraResultEnum.Ok, 15000));
					Assert.Equal (stream, phone.AirMirror.UseStream);
				} finally {
					AirConfig.Share.UseStream = useStream;
					AirConfig.Share.IsFirstStartCamera = first;
				}
			});
		}

		// The signed-in phone's page shows its modes, and its keyboard button opens the phone's keyboard page.
		[Fact]
		public void PhonePageOpensTheKeyboardPage ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				var head = Head (OpenMirror (phone, mc), phone);
				Assert.Equal ("main", head.Identify);
				Assert.Equal ("AirMirror_Selector_Ime_Button_Title", ScreenTests.Outlet<NSButton> (head, "btnImeSetGuid").Title);
				Click (head, "btnImeSetGuid");
				Assert.Equal ("ime", head.Identify);
				Assert.Same (AirIMEManager.Shares.GetAirIME (phone).View, ScreenTests.Outlet<NSView> (head, "viewContent").Subviews.Single ());
				Assert.Equal ("AirMirror_Selector_Ime_Button_Title", ScreenTests.Outlet<NSTextField> (head, "lblShownerTitle").StringValue);
				Click (head, "btnBack");
				Assert.False (AirIMEManager.Shares.HasAirIME (phone));
			});
		}

		// A phone whose app is too old for the keyboard gets the function-limit window with the keyboard's text.
		[Fact]
		public void OldPhoneKeyboardShowsFunctionLimit ()
		{
			PanelScreenTests.WithUserAndPhone (phone => {
				phone.AppVersion = "20100";
				var head = Head (OpenMirror (phone), phone);
				Assert.Contains ("NSWindow shown: FunctionLimitController", ScreenTests.StandardError (() => Click (head, "btnImeSetGuid")));
				var limit = PanelScreenTests.Field<FunctionLimitController> (head, "_imeFLC");
				Assert.Equal ("FunctionLimit_AirIME_Text", ScreenTests.Outlet<NSTextField> (limit, "lblText").StringValue);
				Click (limit, "btnSkip");
			});
		}

		// With the account's mirrors all in use, the mirror button shows the alert sheet offering an upgrade.
		[Fact]
		public void MirrorOverTheAccountsCountShowsTheUpgradeAlert ()
		{
			PanelScreenTests.WithUserAndPhone (phone => {
				AirSocket.Shares.User.MaxUseAirMirrorCount = 0;
				var head = Head (OpenMirror (phone), phone);
				Assert.Contains ("NSWindow shown: AlertController", ScreenTests.StandardError (() => Click (head, "btnMirrorSetGuid")));
				var sheet = AppDelegate.Share.MCController.Window.AttachedSheet;
				Assert.Equal ("AirMirror_NormalUseMaxCount_Prompt", ScreenTests.Outlet<NSTextField> (sheet.WindowController, "lblMessage").StringValue);
				var buttons = sheet.ContentView.Subviews.OfType<NSButton> ().ToList ();
				Assert.Equal (new [] { "Transfer_Upgrade_Button", "Common_Cancel" }, buttons.Select (b => b.Title));
				buttons [1].PerformClick (null);
			});
		}

		// The non-root row of the mirror screen's list opens the non-root page, which loads its help page.
		[Fact]
		public void NonRootRowOpensTheNonRootPage ()
		{
			PanelScreenTests.WithUserAndPhone (phone => {
				var screen = OpenMirror (phone);
				var devices = ScreenTests.Outlet<NSTableView> (screen, "tbvDevices");
				devices.SelectRow (0, false);
				var page = (NonRootController)PanelScreenTests.Field<Dictionary<string, ICWindow>> (screen, "_subViews") ["#nonroot#"];
				try {
					Assert.Same (page.View, screen.CurrentRightView);
					Assert.False (ScreenTests.Outlet<NSView> (page, "viewPrompt").Hidden);
					Assert.Contains ("addnotify/help", ScreenTests.Outlet<WebKit.WebView> (page, "webViewSOS").MainFrame.DataSource.Request.Url.AbsoluteString);
				} finally {
					page.Deactivate (ICWindowEventArgs.Empty);
				}
			});
		}

		// The signed-in phone's mirror view: its quality button opens the quality window with the phone's quality
		// chosen, and its 1:1 button shows its scale in the tip over the screen.
		[Fact]
		public void QualityAndScaleButtons ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				OpenMirror (phone, mc);
				phone.AirMirror.CurrentQuality = AirMirrorQualityEnum.HD;
				var mirror = AirMirrorManager.Shares.GetItem (phone, "", false);
				Assert.Contains ("NSWindow shown: AirMirrorQualityController", ScreenTests.StandardError (() => Click (mirror, "btnQuality")));
				var quality = (AirMirrorQualityController)NSApplication.SharedApplication.Windows.Last ().WindowController;
				Assert.Equal (NSCellStateValue.On, ScreenTests.Outlet<NSButton> (quality, "optHD").State);
				Assert.Equal (NSCellStateValue.Off, ScreenTests.Outlet<NSButton> (quality, "optSD").State);
				Click (quality, "btnCancel");
				Click (mirror, "btnScale");
				var tip = PanelScreenTests.Field<GuidTipController> (mirror, "_guidTip");
				Assert.Same (ScreenTests.Outlet<NSView> (mirror, "viewScreenshot").Superview, tip.View.Superview);
				Assert.Equal ("100%", ScreenTests.Outlet<NSTextField> (tip, "lblGuidTip").StringValue);
			});
		}

		// The mirror view's guide link opens the non-root guide.
		[Fact]
		public void GuideLinkShowsTheNonRootGuide ()
		{
			PanelScreenTests.WithUserAndPhone (phone => {
				OpenMirror (phone);
				var mirror = AirMirrorManager.Shares.GetItem (phone, "", false);
				Assert.Contains ("NSWindow shown: AirMirrorGuidController", ScreenTests.StandardError (() => Click (mirror, "btnNotRootGuid")));
				Assert.Equal ("AirMirror_NotRoot_Guid_Title", ScreenTests.Outlet<NSTextField> (AirMirrorGuidController.ShareGuid, "lblTitle").StringValue);
				Click (AirMirrorGuidController.ShareGuid, "btnClose");
			});
		}
	}
}
