// Stand-in for the Android phone's Bonjour advertisement, by which the desktop app finds it nearby: DNS-SD
// over mDNS through Makaretu.Dns.Multicast. MDNS_INTERFACES (a comma list of interface names, e.g. lo)
// keeps it on those interfaces, IPv4 only; unset, it uses the machine's network, as a phone on a LAN does.
// Not the phone's own code.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Makaretu.Dns;

namespace Phone
{
	partial class Program
	{
		static ServiceDiscovery nearby;
		// The profile advertised now; null while the phone is off the LAN's nearby view.
		static ServiceProfile profile;

		static void StartNearby ()
		{
			string names = Environment.GetEnvironmentVariable ("MDNS_INTERFACES");
			var mdns = string.IsNullOrEmpty (names) ? new MulticastService ()
				: new MulticastService (nics => NetworkInterface.GetAllNetworkInterfaces ().Where (n => names.Split (',').Contains (n.Name))) { UseIpv6 = false };
			nearby = new ServiceDiscovery (mdns);
			mdns.Start ();
			Advertise ();
		}

		static void StopNearby ()
		{
			if (profile != null)
				nearby.Unadvertise (profile);
			nearby.Mdns.Stop ();
		}

		/// <summary>
		/// The type that AirSocket browses for (BonjourServerType in DomainType), named by the device id, as
		/// FoundService reads it, at the address and port that the phone listens on, with the TXT keys that the
		/// built TBNetServiceDelegate (003) reads. A new profile each time: Unadvertise zeroes the records' TTL.
		/// </summary>
		static void Advertise ()
		{
			profile = new ServiceProfile (DeviceId, "_garrovikdesktop._tcp", (ushort)lan.Port, new[] { lan.Address });
			profile.AddProperty ("deviceId", DeviceId);
			profile.AddProperty ("name", Hidden ((string)phone ["name"]));
			profile.AddProperty ("model", (string)phone ["model"]);
			profile.AddProperty ("agentVersion", (string)phone ["app_version"]);
			profile.AddProperty ("deviceType", "1"); // AirDeviceType.Android
			profile.AddProperty ("serverPort", lan.Port.ToString ());
			profile.AddProperty ("accountId", (string)phone ["account_id"]);
			profile.AddProperty ("email", (string)phone ["mail"]);
			profile.AddProperty ("NN", Hidden ((string)phone ["nick_name"]));
			nearby.Advertise (profile);
			nearby.Announce (profile);
		}

		/// <summary>"nearby off": the phone leaves the LAN's nearby view (the goodbye); "nearby on": it joins again.</summary>
		static string Nearby (string state)
		{
			if (state == "off" && profile != null) {
				nearby.Unadvertise (profile);
				profile = null;
			} else if (state == "on" && profile == null)
				Advertise ();
			else if (state != "on" && state != "off")
				return "unknown nearby " + state;
			return "ok nearby " + state;
		}

		// The name and nick name as the app's GetDecryptString reads them: hex of DES-CBC with PKCS7 padding under
		// "CHANGEME", the placeholder key that it holds, which is also the IV.
		static string Hidden (string text)
		{
			var key = Encoding.UTF8.GetBytes ("CHANGEME");
			var bytes = Encoding.UTF8.GetBytes (text);
			using (var des = DES.Create ()) {
				des.Mode = CipherMode.CBC;
				des.Padding = PaddingMode.PKCS7;
				return BitConverter.ToString (des.CreateEncryptor (key, key).TransformFinalBlock (bytes, 0, bytes.Length)).Replace ("-", "");
			}
		}
	}
}
