using System;
using System.Threading;
using Xunit;

namespace GarroVik.Tests
{
	// What the sign-in through the server stand-in brings besides the phone: the push channel.
	[Collection ("Screens")]
	public class ServerTests
	{
		// The signed-in user's phone is listed at its address on this machine, and the push channel that the
		// sign-in opens answers the heartbeat.
		[Fact]
		public void SignInListsThePhoneAndOpensThePushChannel ()
		{
			PhoneJobsTests.WithPhone ((phone, mc) => {
				Assert.Equal ("10001", AirSocket.Shares.User.AccountId);
				Assert.Equal ("127.0.0.1:" + StandIns.PhonePort, phone.NetOption.IPAddress + ":" + phone.NetOption.Port);
				Assert.True (SpinWait.SpinUntil (() => AirSocket.Shares.PushConnectState == AirPushConnectState.Connected, 15000));
				Assert.True (AirSocket.Shares.PostHeartBeat (5, 0));
			});
		}
	}
}
