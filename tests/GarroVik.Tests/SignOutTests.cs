using System.Threading;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// A sign-out that the server pushes (the password changed, the account signed in elsewhere) opens the
	// Knockout notice, and its button leads back to the sign-in window (WithPhone signs in again, as the
	// user is then signed out).
	[Collection ("Screens")]
	public class SignOutTests
	{
		[Fact]
		public void PushedSignOutOpensKnockoutThenTheSignInWindow ()
		{
			foreach (var reason in new [] { "password", "elsewhere" })
				PhoneJobsTests.WithPhone ((phone, mc) => {
					var main = PanelScreenTests.Field<MainWindowController> (AppDelegate.Share, "_mainWindowController");
					KnockoutController knockout = null;
					Assert.Contains ("NSWindow shown: KnockoutController", ScreenTests.StandardError (() => {
						Assert.StartsWith ("ok", StandIns.ServerCommand ($"kickout {StandIns.Account} {reason}"));
						Assert.True (SpinWait.SpinUntil (() => (knockout = PanelScreenTests.Field<KnockoutController> (main, "_knockout"))?.IsWindowLoaded == true && knockout.Window.IsVisible, 15000));
					}));
					Assert.Contains ("NSWindow shown: LoginController", ScreenTests.StandardError (() => ScreenTests.Outlet<NSButton> (knockout, "btnReLogin").PerformClick (null)));
				});
		}
	}
}
