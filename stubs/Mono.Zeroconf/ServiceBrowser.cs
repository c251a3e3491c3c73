// Replacement for the Mono.Zeroconf library: browses DNS-SD services on the LAN over mDNS, handing on to Makaretu.Dns.Multicast.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Makaretu.Dns;

[assembly: InternalsVisibleTo ("GarroVik.Tests")]

namespace Mono.Zeroconf
{
	public class ServiceBrowser : IDisposable
	{
		// Makes the mDNS endpoint that browsing and resolving go through (the tests keep it on loopback).
		internal static Func<MulticastService> CreateMulticastService = () => new MulticastService ();

		MulticastService mdns;
		ServiceDiscovery discovery;
		readonly Dictionary<string, BrowseService> services = new Dictionary<string, BrowseService> ();

		public event ServiceBrowseEventHandler ServiceAdded;
		public event ServiceBrowseEventHandler ServiceRemoved;

		// mDNS answers for the domain "local" only, so domain names no other.
		public void Browse (string regtype, string domain)
		{
			mdns = CreateMulticastService ();
			discovery = new ServiceDiscovery (mdns);
			discovery.ServiceInstanceDiscovered += OnInstanceDiscovered;
			discovery.ServiceInstanceShutdown += OnInstanceShutdown;
			mdns.Start ();
			discovery.QueryServiceInstances (regtype);
		}

		void OnInstanceDiscovered (object sender, ServiceInstanceDiscoveryEventArgs e)
		{
			BrowseService service;
			lock (services) {
				var key = e.ServiceInstanceName.ToString ();
				if (services.ContainsKey (key))
					return;
				service = new BrowseService (mdns, e.ServiceInstanceName);
				services [key] = service;
			}
			ServiceAdded?.Invoke (this, new ServiceBrowseEventArgs (service));
		}

		void OnInstanceShutdown (object sender, ServiceInstanceShutdownEventArgs e)
		{
			BrowseService service;
			lock (services) {
				var key = e.ServiceInstanceName.ToString ();
				if (!services.TryGetValue (key, out service))
					return;
				services.Remove (key);
			}
			ServiceRemoved?.Invoke (this, new ServiceBrowseEventArgs (service));
		}

		public void Dispose ()
		{
			discovery?.Dispose ();
			mdns?.Stop ();
			mdns?.Dispose ();
		}
	}
}
