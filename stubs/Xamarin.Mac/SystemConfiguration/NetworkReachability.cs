// Stand-in for Apple's frameworks (Xamarin.Mac): SystemConfiguration's NetworkReachability. The
// flags come from this machine's network interfaces; a change of network address raises the
// notification.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace SystemConfiguration
{
	[Flags]
	public enum NetworkReachabilityFlags : uint
	{
		TransientConnection = 1,
		Reachable = 2,
		ConnectionRequired = 4,
		ConnectionOnTraffic = 8,
		InterventionRequired = 16,
		ConnectionOnDemand = 32,
		IsLocalAddress = 65536,
		IsDirect = 131072,
		IsWWAN = 262144,
		ConnectionAutomatic = 8,
	}

	public enum StatusCode
	{
		OK = 0,
	}

	public class NetworkReachability : IDisposable
	{
		public delegate void Notification (NetworkReachabilityFlags flags);

		Notification notification;
		bool scheduled;

		public NetworkReachability (IPAddress address) { Address = address; }
		public NetworkReachability (string host) { Host = host; }

		public IPAddress Address { get; private set; }
		public string Host { get; private set; }

		public StatusCode SetNotification (Notification callback)
		{
			notification = callback;
			return StatusCode.OK;
		}

		public bool Schedule ()
		{
			if (!scheduled) {
				scheduled = true;
				NetworkChange.NetworkAddressChanged += OnChanged;
			}
			return true;
		}

		// The run loop only names where Apple delivers; here the notification comes from the address-change event.
		public bool Schedule (CoreFoundation.CFRunLoop runLoop, string mode) { return Schedule (); }

		public bool Unschedule ()
		{
			if (scheduled) {
				scheduled = false;
				NetworkChange.NetworkAddressChanged -= OnChanged;
			}
			return true;
		}

		void OnChanged (object sender, EventArgs e)
		{
			var n = notification;
			NetworkReachabilityFlags flags;
			TryGetFlags (out flags);
			if (n != null)
				n (flags);
		}

		public bool TryGetFlags (out NetworkReachabilityFlags flags)
		{
			flags = 0;
			try {
				var up = NetworkInterface.GetAllNetworkInterfaces ().Any (i => i.OperationalStatus == OperationalStatus.Up
					&& i.NetworkInterfaceType != NetworkInterfaceType.Loopback);
				if (up)
					flags = NetworkReachabilityFlags.Reachable;
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public void Dispose () { Unschedule (); }
	}
}
