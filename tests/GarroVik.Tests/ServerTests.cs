using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace GarroVik.Tests
{
	// The app's sign-in, device list and push channel, through its own code, reach the server stand-in
	// through http_proxy.
	[Collection ("Screens")]
	public class ServerTests
	{
		static void Until (Func<bool> done)
		{
			for (int i = 0; i < 200 && !done (); i++)
				Thread.Sleep (100);
			Assert.True (done ());
		}

		// A wrong password fails with the app's own message; the right one signs in, the account's phone
		// is listed at its address on this machine, and the push channel opens and answers the heartbeat.
		[Fact]
		public void SignInListsThePhoneAndOpensThePushChannel ()
		{
			StandIns.Start ();
			var socket = AirSocket.Shares;
			var messages = new List<AirMsgType> ();
			EventHandler<AirEventArgs> record = (s, e) => { lock (messages) messages.Add (e.Type); };
			socket.rLaBz1SFNt0 += record;
			try {
				socket.Login (StandIns.Account, "wrong", false, false);
				Until (() => { lock (messages) return messages.Contains (AirMsgType.UserLoginPasswordIsNotCorrect); });
				Until (() => !ThreadManager.Shares.IsAlive ("login"));
				socket.Login (StandIns.Account, StandIns.Password, false, false);
				Until (() => { lock (messages) return messages.Contains (AirMsgType.UserLoginSuccess); });
				Assert.Equal ("10001", socket.User.AccountId);

				var listed = new ManualResetEvent (false);
				socket.RefreshDevicesThread ((s, e) => listed.Set ());
				Assert.True (listed.WaitOne (20000));
				var phone = socket.UserDevices.Single ();
				Assert.Equal ("Test Phone", phone.Name);
				Assert.Equal ("127.0.0.1:" + StandIns.PhonePort, phone.NetOption.IPAddress + ":" + phone.NetOption.Port);

				socket.StartPushServer ();
				Until (() => socket.PushConnectState == AirPushConnectState.Connected);
				Assert.True (socket.PostHeartBeat (5, 0));
			} finally {
				socket.rLaBz1SFNt0 -= record;
				socket.Logout ();
			}
		}
	}
}
