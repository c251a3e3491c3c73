using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using AppKit;
using Xunit;

namespace GarroVik.Tests
{
	// The sign-in window as the start opens it when nobody is signed in (MainWindowController.SignIn, with the
	// app's delegate and main menu in place), typed into and clicked.
	[Collection ("Screens")]
	public class SignInTests
	{
		static void SignIn (Action<LoginController, MainWindowController> test)
		{
			ScreenTests.WithAppDelegate (() => {
				typeof (NSApplication).Assembly.GetType ("AppKit.Nib").GetMethod ("LoadMainMenu", BindingFlags.Static | BindingFlags.NonPublic).Invoke (null, new object [] { AppDelegate.Share });
				var main = new MainWindowController ();
				Assert.Contains ("NSWindow shown: LoginController", ScreenTests.StandardError (() => main.SignIn (false)));
				var login = PanelScreenTests.Field<LoginController> (main, "_login");
				try {
					test (login, main);
				} finally {
					login.Close ();
				}
			});
		}

		static void Type (LoginController login, string account, string password)
		{
			ScreenTests.Outlet<NSTextField> (login, "txtAcct").StringValue = account;
			ScreenTests.Outlet<NSSecureTextField> (login, "txtPwd").StringValue = password;
			ScreenTests.Outlet<NSButton> (login, "btnSignin").PerformClick (null);
		}

		// An empty account or password gets the focus, and nothing is sent.
		[Fact]
		public void AnEmptyFieldGetsTheFocusAndSendsNothing ()
		{
			SignIn ((login, main) => {
				// A sign-in that an earlier test or the start left running ends first.
				Assert.True (SpinWait.SpinUntil (() => !ThreadManager.Shares.IsAlive ("login"), 30000));
				foreach (var empty in new [] { "txtAcct", "txtPwd" }) {
					Type (login, empty == "txtAcct" ? "" : "user@example.com", "");
					Assert.Same (ScreenTests.Outlet<NSTextField> (login, empty), login.Window.FirstResponder);
					Assert.False (ThreadManager.Shares.IsAlive ("login"));
					Assert.True (ScreenTests.Outlet<NSButton> (login, "btnSignin").Enabled);
				}
			});
		}

		// A wrong password, and a server that cannot be reached (the proxy is a closed port), fail the sign-in: the
		// prompt shows the failure's text, and the form can be used again: a sign-in clicked at once after the wrong
		// password, for an unknown account, shows its own text.
		[Fact]
		public void AWrongPasswordOrAnUnreachableServerShowsItsText ()
		{
			StandIns.Start ();
			Fails ("wrong", "Main_UserLoginPasswordIsNotCorrect", "Main_UserLoginAccountDoesnotExist");
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			var closed = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop ();
			var proxy = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy ("http://127.0.0.1:" + closed);
			try {
				Fails (StandIns.Password, "Main_UserLoginFailed");
			} finally {
				WebRequest.DefaultWebProxy = proxy;
			}
		}

		// A token refresh answered with a body that is not JSON (a proxy's error page) fails, and so does the next
		// one: a failed refresh is not taken for one made in the last 20 seconds.
		[Fact]
		public void ARefreshAnsweredWithoutJsonFails ()
		{
			StandIns.Start ();
			SignIn ((login, main) => {
				Assert.True (SpinWait.SpinUntil (() => !ThreadManager.Shares.IsAlive ("login"), 30000));
				Type (login, StandIns.Account, StandIns.Password);
				Assert.True (SpinWait.SpinUntil (() => !ThreadManager.Shares.IsAlive ("login") && AirSocket.Shares.User?.Account == StandIns.Account, 30000));
			});
			// The sign-in's own refresh time is over 20 seconds old.
			AirSocket.Shares.User.LastJTokenTime = 0;
			var previous = WebRequest.DefaultWebProxy;
			var proxy = Proxy (client => {
				var reader = new StreamReader (client);
				while (reader.ReadLine () != "") {
				}
				var page = "<html><body>502 Bad Gateway</body></html>";
				var bytes = Encoding.ASCII.GetBytes ("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
				client.Write (bytes, 0, bytes.Length);
				client.Close ();
			});
			try {
				Assert.False (AirSocket.Shares.RefreshJToken ());
				Assert.False (AirSocket.Shares.RefreshJToken ());
			} finally {
				proxy.Stop ();
				WebRequest.DefaultWebProxy = previous;
				AirSocket.Shares.Logout ();
			}
		}

		// A proxy on a free port, made this process's proxy, whose connections are each served on a thread of their own.
		static TcpListener Proxy (Action<NetworkStream> serve)
		{
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			ThreadPool.QueueUserWorkItem (_ => {
				try {
					while (true) {
						var client = listener.AcceptTcpClient ();
						ThreadPool.QueueUserWorkItem (__ => {
							try {
								serve (client.GetStream ());
							} catch (Exception) {
							}
						});
					}
				} catch (Exception) {
				}
			});
			WebRequest.DefaultWebProxy = new WebProxy ("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
			return listener;
		}

		// Each text after the first is the answer to a sign-in for an unknown account, clicked as soon as the one
		// before has shown its text.
		static void Fails (string password, params string [] texts)
		{
			SignIn ((login, main) => {
				Assert.True (SpinWait.SpinUntil (() => !ThreadManager.Shares.IsAlive ("login"), 30000));
				var prompt = ScreenTests.Outlet<NSTextField> (login, "lblPrompt");
				foreach (var text in texts) {
					Type (login, text == texts [0] ? StandIns.Account : "nobody@example.com", password);
					Assert.True (SpinWait.SpinUntil (() => !prompt.Hidden, 30000));
					Assert.Equal (text, prompt.StringValue);
					Assert.True (ScreenTests.Outlet<NSButton> (login, "btnSignin").Enabled);
					Assert.True (login.Window.IsVisible);
				}
			});
		}
	}
}
