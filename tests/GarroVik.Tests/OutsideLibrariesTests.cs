using System;
using System.Linq;
using System.Net;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using Makaretu.Dns;
using Mono.Zeroconf;
using Xunit;

namespace GarroVik.Tests
{
	// The replacements in stubs/ for libraries no registry serves, each against a peer on this machine.
	public class OutsideLibrariesTests
	{
		[DllImport ("libc", SetLastError = true)]
		static extern int unshare (int flags);

		// Runs body on a thread of its own in new network and mount namespaces: multicast goes to
		// loopback there, and a veth pair that carries no IPv4 gives the mDNS library the interface
		// it waits for, so that no mDNS packet nor group join reaches a real network.
		static void InOwnNetwork (Action body)
		{
			Exception failure = null;
			var thread = new Thread (() => {
				try {
					Assert.Equal (0, unshare (0x40000000 | 0x00020000));
					var setUp = Process.Start ("sh", "-c \"mount --make-rprivate / && mount -t sysfs sysfs /sys && echo 1 > /proc/sys/net/ipv6/conf/default/disable_ipv6"
						+ " && ip link set lo up && ip route add 224.0.0.0/4 dev lo && ip link add v0 type veth peer name v1 && ip link set v0 up && ip link set v1 up\"");
					setUp.WaitForExit ();
					Assert.Equal (0, setUp.ExitCode);
					body ();
				} catch (Exception e) {
					failure = e;
				}
			});
			thread.Start ();
			thread.Join ();
			if (failure != null)
				throw failure;
		}

		static MulticastService LoopbackMulticast ()
		{
			return new MulticastService (nics => NetworkInterface.GetAllNetworkInterfaces ().Where (n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)) { UseIpv6 = false };
		}

		[Fact]
		public void ZeroconfBrowsesAndResolvesAServiceAdvertisedHere ()
		{
			ServiceBrowser.CreateMulticastService = LoopbackMulticast;
			InOwnNetwork (() => {
				using (var mdns = LoopbackMulticast ())
				using (var advertiser = new ServiceDiscovery (mdns))
				using (var browser = new ServiceBrowser ())
				using (var resolved = new ManualResetEventSlim ()) {
					var profile = new ServiceProfile ("device-1", "_garrovik-test._tcp", 8123, new [] { IPAddress.Loopback });
					profile.AddProperty ("local_port", "8123");
					advertiser.Advertise (profile);
					mdns.Start ();
					IResolvableService found = null;
					browser.ServiceAdded += (o, e) => {
						e.Service.Resolved += (s, a) => { found = s as IResolvableService; resolved.Set (); };
						e.Service.Resolve ();
					};
					browser.Browse ("_garrovik-test._tcp", "local");
					Assert.True (resolved.Wait (15000), "resolved");
					Assert.Equal ("device-1", found.Name);
					Assert.Equal ("127.0.0.1", found.HostEntry.AddressList [0].ToString ());
					var item = Enumerable.Range (0, found.TxtRecord.Count).Select (found.TxtRecord.GetItemAt).Single (i => i.Key == "local_port");
					Assert.Equal ("8123", item.ValueString);
				}
			});
		}
	}
}
