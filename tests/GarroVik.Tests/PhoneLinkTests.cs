using System;
using System.Linq;
using System.Threading;
using quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
	// The app's link to the phone stand-in, through the app's own code: the LAN ping and /checklogin
	// (AirSocket.LinkDevice), the device pipe that the link opens (AirDevicePipe), and a missed call that
	// the phone sends over the pipe, read by AirSocket.RecvMsg and raised as the phone's call state.
	[Collection ("Screens")]
	public class PhoneLinkTests
	{
		[Fact]
		public void LinkOpensThePipeThatBringsThePhonesMissedCall ()
		{
			StandIns.Start ();
			var socket = AirSocket.Shares;
			// The account's phone as the server's device list gives it, read by the app's AirDevice.Convert.
			var list = (JsonArray)JsonParser.ParseJson ("[{\"account_id\":\"10001\",\"deviceId\":\"a1b2c3d4e5f60718\",\"name\":\"Test Phone\",\"model\":\"Pixel 7\",\"appVersion\":\"40306000\",\"is_pc\":1,\"netOpts\":{\"ip\":\"127.0.0.1\",\"port\":" + StandIns.PhonePort + "}}]");
			socket.User = new AirUser { AccountId = "10001", Account = StandIns.Account };
			var phone = AirDevice.Convert ("10001", null, list).Single ();
			socket.User.Devices.Add (phone);
			var missed = new System.Collections.Concurrent.ConcurrentBag<AirCallState> ();
			EventHandler<AirEventArgs> heard = (s, e) => { if (e.Msg is AirCallState c && c.CallStateType == AirCallStateType.MissCall) missed.Add (c); };
			socket.CallBack += heard;
			try {
				Assert.True (socket.LinkDevice (phone, false, AirLinkDeviceType.Interface, "PhoneLinkTests"));
				Assert.Equal (AirDeviceStatus.Lan, phone.Status);
				Assert.True (SpinWait.SpinUntil (() => phone.PipeWebSocket.IsAlive, 10000));
				Assert.StartsWith ("ok", StandIns.PhoneCommand ("missedcall +15550100"));
				Assert.True (SpinWait.SpinUntil (() => missed.Any (c => c.PhoneNumber == "+15550100" && c.Name == "Alice Example" && c.Device == phone), 10000));
			} finally {
				socket.CallBack -= heard;
				phone.PipeWebSocket.Close ("PhoneLinkTests");
				socket.User = null;
			}
		}
	}
}
