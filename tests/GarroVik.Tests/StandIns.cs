using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace GarroVik.Tests
{
	// Starts the server and phone stand-ins once per test run, as child processes on free ports,
	// and points this process's HTTP at the server, as the README's command points the app at it.
	public static class StandIns
	{
		public const string Account = "user@example.com", Password = "secret123";
		public static int ServerPort { get; private set; }
		public static int PhonePort { get; private set; }
		public static string PhoneData { get; private set; }
		// What the server kept of the jobs' calls (its received/ folder).
		public static string ServerReceived { get; private set; }
		static Process server, phone;
		static string PhoneExe;
		static readonly object gate = new object ();

		public static void Start ()
		{
			lock (gate) {
				if (server != null)
					return;
				string root = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists (Path.Combine (root, "GarroVik.sln")))
					root = Path.GetDirectoryName (root.TrimEnd ('/'));
				// Bonjour (the phone's advertisement, the app's NSNetService) on loopback only: no mDNS reaches the machine's LAN.
				Environment.SetEnvironmentVariable ("MDNS_INTERFACES", "lo");
				PhonePort = FreePort ();
				ServerPort = FreePort ();
				string phoneExe = Path.Combine (root, "stubs/Phone/bin/Debug/net48/Phone.exe");
				PhoneData = Path.Combine (Path.GetTempPath (), "phone-data-" + Guid.NewGuid ().ToString ("N"));
				Copy (Path.Combine (Path.GetDirectoryName (phoneExe), "data"), PhoneData);
				phone = Run (PhoneExe = phoneExe, $"{PhonePort} \"{PhoneData}\"", PhonePort);
				server = Run (Path.Combine (root, "stubs/Server/bin/Debug/net48/Server.exe"), $"{ServerPort} {PhonePort}", ServerPort);
				ServerReceived = Path.Combine (root, "stubs/Server/bin/Debug/net48/received");
				// The server's CA trusted in this HOME's Mono store, for the https hosts that it serves through CONNECT.
				using (var sync = Process.Start (new ProcessStartInfo ("cert-sync", $"--user \"{root}/stubs/Server/bin/Debug/net48/ca.pem\"") { UseShellExecute = false, RedirectStandardOutput = true })) {
					sync.StandardOutput.ReadToEnd ();
					sync.WaitForExit ();
				}
				Environment.SetEnvironmentVariable ("http_proxy", "http://127.0.0.1:" + ServerPort);
				Environment.SetEnvironmentVariable ("no_proxy", "127.0.0.1,localhost");
				// Mono reads the variables when it builds the default proxy: built again, in case a request came first.
				WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy ();
			}
		}

		public static string PhoneCommand (string line)
		{
			lock (gate) {
				phone.StandardInput.WriteLine (line);
				return phone.StandardOutput.ReadLine ();
			}
		}

		public static string ServerCommand (string line)
		{
			lock (gate) {
				server.StandardInput.WriteLine (line);
				return server.StandardOutput.ReadLine ();
			}
		}

		// Stops the phone (as when it leaves the network), runs the action, and starts it again on its port and data.
		public static void WithPhoneStopped (Action whileStopped)
		{
			lock (gate) {
				phone.Kill ();
				phone.WaitForExit ();
			}
			try {
				whileStopped ();
			} finally {
				lock (gate)
					phone = Run (PhoneExe, $"{PhonePort} \"{PhoneData}\"", PhonePort);
			}
		}

		static Process Run (string exe, string args, int port)
		{
			var process = Process.Start (new ProcessStartInfo ("mono", $"\"{exe}\" {args}") {
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
			});
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill (); } catch (InvalidOperationException) { } };
			if (process.StandardOutput.ReadLine () != "listening " + port)
				throw new InvalidOperationException (Path.GetFileName (exe) + " did not start");
			return process;
		}

		static int FreePort ()
		{
			var listener = new TcpListener (IPAddress.Loopback, 0);
			listener.Start ();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop ();
			return port;
		}

		static void Copy (string from, string to)
		{
			Directory.CreateDirectory (to);
			foreach (var dir in Directory.GetDirectories (from, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory (dir.Replace (from, to));
			foreach (var file in Directory.GetFiles (from, "*", SearchOption.AllDirectories))
				File.Copy (file, file.Replace (from, to));
		}
	}
}
