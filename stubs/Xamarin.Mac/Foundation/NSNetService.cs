// Stand-in for Apple's frameworks (Xamarin.Mac): Bonjour services, as real DNS-SD over mDNS
// through Makaretu.Dns.Multicast. Publish advertises a service, a browser finds services and sees
// them leave, Resolve gives a service's addresses, port and TXT record; the delegates hear of it on
// the main loop. MDNS_INTERFACES (a comma list of interface names, e.g. "lo") keeps mDNS on those
// interfaces, IPv4 only; unset, Makaretu uses the machine's network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Foundation
{
	// The host's one mDNS responder, as mDNSResponder is on a Mac: started at first use, with the
	// service instances that are up, which a new search reports at once.
	static class Bonjour
	{
		static string [] interfaces;
		static ServiceDiscovery discovery;
		internal static readonly HashSet<DomainName> Instances = new HashSet<DomainName> ();

		internal static ServiceDiscovery Discovery {
			get {
				lock (Instances) {
					if (discovery == null) {
						interfaces = Environment.GetEnvironmentVariable ("MDNS_INTERFACES")?.Split (',');
						var mdns = interfaces == null ? new MulticastService () : new MulticastService (nics => NetworkInterface.GetAllNetworkInterfaces ().Where (n => interfaces.Contains (n.Name))) { UseIpv6 = false };
						discovery = new ServiceDiscovery (mdns);
						discovery.ServiceInstanceDiscovered += (s, e) => { lock (Instances) Instances.Add (e.ServiceInstanceName); };
						discovery.ServiceInstanceShutdown += (s, e) => { lock (Instances) Instances.Remove (e.ServiceInstanceName); };
						mdns.Start ();
					}
					return discovery;
				}
			}
		}

		// A published service's addresses, once Discovery has started: the IPv4 ones of the chosen
		// interfaces, else Makaretu's choice.
		internal static IEnumerable<IPAddress> Addresses {
			get {
				return interfaces == null ? null : NetworkInterface.GetAllNetworkInterfaces ().Where (n => interfaces.Contains (n.Name))
					.SelectMany (n => n.GetIPProperties ().UnicastAddresses).Select (a => a.Address).Where (a => a.AddressFamily == AddressFamily.InterNetwork).ToList ();
			}
		}
	}

	public partial class NSNetServiceDelegate : NSObject
	{
		public NSNetServiceDelegate () { }
		public NSNetServiceDelegate (IntPtr handle) : base (handle) { }

		public virtual void Published (NSNetService sender) { }
		public virtual void PublishFailure (NSNetService sender, NSDictionary errors) { }
		public virtual void AddressResolved (NSNetService sender) { }
	}

	public partial class NSNetServiceBrowserDelegate : NSObject
	{
		public NSNetServiceBrowserDelegate () { }
		public NSNetServiceBrowserDelegate (IntPtr handle) : base (handle) { }

		public virtual void SearchStopped (NSNetServiceBrowser sender) { }
		public virtual void FoundService (NSNetServiceBrowser sender, NSNetService service, bool moreComing) { }
		public virtual void ServiceRemoved (NSNetServiceBrowser sender, NSNetService service, bool moreComing) { }
	}

	public class NSNetServiceEventArgs : EventArgs
	{
		public NSNetServiceEventArgs (NSNetService service) { Service = service; }

		public NSNetService Service { get; private set; }
	}

	public partial class NSNetService : NSObject
	{
		NSData txtRecord;
		ServiceProfile profile;
		readonly DomainName instance;
		readonly List<IPAddress> addresses = new List<IPAddress> ();
		SRVRecord srv;
		TXTRecord txt;

		public NSNetService (string domain, string type, string name, int port)
		{
			Domain = domain;
			Type = type;
			Name = name;
			Port = port;
			Addresses = new NSData [0];
		}

		// A service that a browser found: its port is -1 until it is resolved.
		internal NSNetService (DomainName instance)
			: this (instance.Labels.Last () + ".", string.Join (".", instance.Labels.Skip (1).Take (instance.Labels.Count - 2)) + ".", instance.Labels [0], -1)
		{
			this.instance = instance;
		}

		public NSNetServiceDelegate Delegate { get; set; }
		public string Domain { get; private set; }
		public string Type { get; private set; }
		public string Name { get; private set; }
		public nint Port { get; private set; }
		public NSData [] Addresses { get; private set; }

		public event EventHandler AddressResolved;

		public NSData GetTxtRecordData () { return txtRecord; }
		public bool SetTxtRecordData (NSData data)
		{
			txtRecord = data;
			return true;
		}

		public void Schedule (NSRunLoop aRunLoop, string forMode) { }

		// Advertises name, type, port and TXT record in "local", announces them once, and tells the
		// delegate; a type that is not "_name._tcp" or "_name._udp" fails, as Bonjour's bad argument.
		public void Publish ()
		{
			var type = Type.TrimEnd ('.');
			if (!Regex.IsMatch (type, "^_[^.]+\\._(tcp|udp)$")) {
				var errors = NSDictionary.FromObjectsAndKeys (new object [] { -72004, 10 }, new object [] { "NSNetServicesErrorCode", "NSNetServicesErrorDomain" });
				BeginInvokeOnMainThread (() => Delegate?.PublishFailure (this, errors));
				return;
			}
			var discovery = Bonjour.Discovery;
			profile = new ServiceProfile (new DomainName (new [] { Name }), type, (ushort)(int)Port, Bonjour.Addresses);
			var record = profile.Resources.OfType<TXTRecord> ().Single ();
			record.Strings.Clear ();
			var bytes = txtRecord == null ? new byte [0] : txtRecord.ToArray ();
			for (int i = 0; i < bytes.Length; i += 1 + bytes [i])
				record.Strings.Add (Encoding.UTF8.GetString (bytes, i + 1, Math.Min (bytes [i], bytes.Length - i - 1)));
			discovery.Advertise (profile);
			var announce = new Message { QR = true };
			announce.Answers.Add (new PTRRecord { Name = profile.QualifiedServiceName, DomainName = profile.FullyQualifiedName });
			announce.Answers.AddRange (profile.Resources);
			discovery.Mdns.SendAnswer (announce, false);
			BeginInvokeOnMainThread (() => Delegate?.Published (this));
		}

		// Asks for the found service's SRV and TXT records, then its host's IPv4 addresses; once all
		// have come (within timeOut seconds), fills Port, Addresses and the TXT record and raises
		// AddressResolved on the main loop. The questions go again after 1, 2, 4 ... seconds until
		// then, as mDNS retransmits them (a responder takes the same question within a second for a
		// duplicate and leaves it unanswered).
		public void Resolve (double timeOut)
		{
			var mdns = Bonjour.Discovery.Mdns;
			lock (addresses) {
				srv = null;
				txt = null;
				addresses.Clear ();
			}
			mdns.AnswerReceived += OnAnswer;
			Task.Run (async () => {
				var end = DateTime.UtcNow.AddSeconds (timeOut);
				for (int wait = 1000; DateTime.UtcNow < end && !IsResolved; wait *= 2) {
					mdns.SendQuery (instance, DnsClass.IN, DnsType.SRV);
					mdns.SendQuery (instance, DnsClass.IN, DnsType.TXT);
					await Task.Delay (wait);
				}
				mdns.AnswerReceived -= OnAnswer;
			});
		}

		bool IsResolved {
			get {
				lock (addresses)
					return srv != null && txt != null && addresses.Count > 0;
			}
		}

		void OnAnswer (object sender, MessageEventArgs e)
		{
			DomainName askAddress = null;
			lock (addresses) {
				if (IsResolved)
					return;
				foreach (var record in e.Message.Answers.Concat (e.Message.AdditionalRecords)) {
					if (record is SRVRecord s && s.Name == instance) {
						if (srv == null)
							askAddress = s.Target;
						srv = s;
					} else if (record is TXTRecord t && t.Name == instance) {
						txt = t;
					} else if (record is ARecord a && srv != null && a.Name == srv.Target && !addresses.Contains (a.Address)) {
						addresses.Add (a.Address);
						askAddress = null;
					}
				}
				if (!IsResolved) {
					if (askAddress != null)
						((MulticastService)sender).SendQuery (askAddress, DnsClass.IN, DnsType.A);
					return;
				}
				Port = (int)srv.Port;
				// Each address as a sockaddr_in laid out as on macOS: length, family, port (big-endian), IPv4 address, zeros.
				Addresses = addresses.Select (a => NSData.FromArray (new byte [] { 16, 2, (byte)(srv.Port >> 8), (byte)srv.Port }.Concat (a.GetAddressBytes ()).Concat (new byte [8]).ToArray ())).ToArray ();
				using (var ms = new MemoryStream ()) {
					foreach (var text in txt.Strings) {
						var b = Encoding.UTF8.GetBytes (text);
						ms.WriteByte ((byte)b.Length);
						ms.Write (b, 0, b.Length);
					}
					txtRecord = NSData.FromArray (ms.ToArray ());
				}
			}
			((MulticastService)sender).AnswerReceived -= OnAnswer;
			BeginInvokeOnMainThread (() => {
				Delegate?.AddressResolved (this);
				AddressResolved?.Invoke (this, EventArgs.Empty);
			});
		}

		// Ends a published service: a goodbye tells the browsers that it has left.
		public void Stop ()
		{
			if (profile != null)
				Bonjour.Discovery.Unadvertise (profile);
			profile = null;
		}

		// A TXT record is a run of strings "key=value", each led by its length in one byte.
		public static NSData DataFromTxtRecord (NSDictionary dictionary)
		{
			using (var ms = new MemoryStream ()) {
				foreach (var p in dictionary) {
					var data = p.Value as NSData;
					var value = data != null ? data.ToArray () : Encoding.UTF8.GetBytes (p.Value == null ? string.Empty : p.Value.ToString ());
					var key = Encoding.UTF8.GetBytes (p.Key.ToString () + "=");
					var length = Math.Min (255, key.Length + value.Length);
					ms.WriteByte ((byte)length);
					ms.Write (key, 0, key.Length);
					ms.Write (value, 0, length - key.Length);
				}
				return NSData.FromArray (ms.ToArray ());
			}
		}

		// The values are NSData, as Cocoa gives them.
		public static NSDictionary DictionaryFromTxtRecord (NSData data)
		{
			var d = new NSMutableDictionary ();
			if (data == null)
				return d;
			var bytes = data.ToArray ();
			for (int i = 0; i < bytes.Length; ) {
				int length = bytes [i++];
				length = Math.Min (length, bytes.Length - i);
				var entry = new byte [length];
				Buffer.BlockCopy (bytes, i, entry, 0, length);
				i += length;
				int eq = Array.IndexOf (entry, (byte)'=');
				var key = Encoding.UTF8.GetString (entry, 0, eq < 0 ? length : eq);
				var value = new byte [eq < 0 ? 0 : length - eq - 1];
				if (eq >= 0)
					Buffer.BlockCopy (entry, eq + 1, value, 0, value.Length);
				d.Add (new NSString (key), NSData.FromArray (value));
			}
			return d;
		}
	}

	public partial class NSNetServiceBrowser : NSObject
	{
		DomainName type;
		readonly Dictionary<DomainName, NSNetService> services = new Dictionary<DomainName, NSNetService> ();

		public NSNetServiceBrowser () { }

		public NSNetServiceBrowserDelegate Delegate { get; set; }

		public void Schedule (NSRunLoop aRunLoop, string forMode) { }

		// Reports the instances of the type that are up, then asks for them; each one found, and each
		// that says goodbye, goes to the delegate on the main loop. mDNS answers for "local" only, so
		// the domain names no other.
		public void SearchForServices (string type, string domain)
		{
			this.type = DomainName.Join (type.TrimEnd ('.'), "local");
			var discovery = Bonjour.Discovery;
			lock (Bonjour.Instances) {
				discovery.ServiceInstanceDiscovered += OnDiscovered;
				discovery.ServiceInstanceShutdown += OnShutdown;
				foreach (var name in Bonjour.Instances)
					Found (name);
			}
			discovery.QueryServiceInstances (type.TrimEnd ('.'));
		}

		void OnDiscovered (object sender, ServiceInstanceDiscoveryEventArgs e)
		{
			Found (e.ServiceInstanceName);
		}

		void Found (DomainName name)
		{
			NSNetService service;
			lock (services) {
				if (name.Parent () != type || services.ContainsKey (name))
					return;
				services [name] = service = new NSNetService (name);
			}
			BeginInvokeOnMainThread (() => Delegate?.FoundService (this, service, false));
		}

		void OnShutdown (object sender, ServiceInstanceShutdownEventArgs e)
		{
			NSNetService service;
			lock (services) {
				if (!services.TryGetValue (e.ServiceInstanceName, out service))
					return;
				services.Remove (e.ServiceInstanceName);
			}
			BeginInvokeOnMainThread (() => Delegate?.ServiceRemoved (this, service, false));
		}

		public void Stop ()
		{
			if (type != null) {
				Bonjour.Discovery.ServiceInstanceDiscovered -= OnDiscovered;
				Bonjour.Discovery.ServiceInstanceShutdown -= OnShutdown;
				lock (services)
					services.Clear ();
			}
			if (Delegate != null)
				Delegate.SearchStopped (this);
		}
	}
}
