// Replacement for the Mono.Zeroconf library: a service found by ServiceBrowser, resolved over mDNS through Makaretu.Dns.Multicast.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Makaretu.Dns;

namespace Mono.Zeroconf
{
	public class BrowseService : IResolvableService
	{
		readonly MulticastService mdns;
		readonly DomainName instanceName;
		readonly List<IPAddress> addresses = new List<IPAddress> ();
		DomainName target;
		bool resolved;

		internal BrowseService (MulticastService mdns, DomainName instanceName)
		{
			this.mdns = mdns;
			this.instanceName = instanceName;
			Name = instanceName.Labels [0];
		}

		public string Name { get; private set; }

		public ITxtRecord TxtRecord { get; private set; }

		public IPHostEntry HostEntry { get; private set; }

		public event ServiceResolvedEventHandler Resolved;

		// Asks for the service's SRV and TXT records, then the host's addresses; Resolved is raised once all have come.
		public void Resolve ()
		{
			mdns.AnswerReceived += OnAnswer;
			mdns.SendQuery (instanceName, DnsClass.IN, DnsType.SRV);
			mdns.SendQuery (instanceName, DnsClass.IN, DnsType.TXT);
		}

		void OnAnswer (object sender, MessageEventArgs e)
		{
			DomainName askAddress = null;
			lock (addresses) {
				if (resolved)
					return;
				foreach (var record in e.Message.Answers.Concat (e.Message.AdditionalRecords)) {
					if (record is SRVRecord srv && srv.Name == instanceName) {
						if (target == null)
							askAddress = srv.Target;
						target = srv.Target;
					} else if (record is TXTRecord txt && txt.Name == instanceName) {
						TxtRecord = new TxtRecord (txt.Strings);
					} else if (record is AddressRecord address && target != null && address.Name == target && !addresses.Contains (address.Address)) {
						addresses.Add (address.Address);
						askAddress = null;
					}
				}
				if (target == null || TxtRecord == null || addresses.Count == 0) {
					if (askAddress != null)
						mdns.SendQuery (askAddress, DnsClass.IN, DnsType.A);
					return;
				}
				resolved = true;
				HostEntry = new IPHostEntry { HostName = target.ToString (), AddressList = addresses.ToArray () };
			}
			mdns.AnswerReceived -= OnAnswer;
			Resolved?.Invoke (this, new ServiceResolvedEventArgs ());
		}
	}
}
