using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace GarroVik.Tests
{
	// Private copy for the phone's test (CONTRACT.md); the server helper's copy replaces it at merge.
	// It starts the phone stand-in only, as a child process on a free port, with a fresh data folder.
	public static class StandIns
	{
		public const string Account = "user@example.com", Password = "secret123";
		public static int ServerPort { get; private set; }
		public static int PhonePort { get; private set; }
		public static string PhoneData { get; private set; }
		static Process phone;
		static readonly object gate = new object ();

		public static void Start ()
		{
			lock (gate) {
				if (phone != null)
					return;
				string root = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists (Path.Combine (root, "GarroVik.sln")))
					root = Path.GetDirectoryName (root.TrimEnd ('/'));
				string exe = Path.Combine (root, "stubs/Phone/bin/Debug/net48/Phone.exe");
				PhoneData = Path.Combine (Path.GetTempPath (), "phone-data-" + Guid.NewGuid ().ToString ("N"));
				Copy (Path.Combine (Path.GetDirectoryName (exe), "data"), PhoneData);
				PhonePort = FreePort ();
				phone = Process.Start (new ProcessStartInfo ("mono", $"\"{exe}\" {PhonePort} \"{PhoneData}\"") {
					UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
				});
				if (phone.StandardOutput.ReadLine () != "listening " + PhonePort)
					throw new InvalidOperationException ("the phone stand-in did not start");
				Environment.SetEnvironmentVariable ("no_proxy", "127.0.0.1,localhost");
				AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { phone.Kill (); } catch (InvalidOperationException) { } };
			}
		}

		public static string PhoneCommand (string line)
		{
			lock (gate) {
				phone.StandardInput.WriteLine (line);
				return phone.StandardOutput.ReadLine ();
			}
		}

		static int FreePort ()
		{
			var l = new TcpListener (IPAddress.Loopback, 0);
			l.Start ();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop ();
			return port;
		}

		static void Copy (string from, string to)
		{
			foreach (var dir in Directory.GetDirectories (from, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory (dir.Replace (from, to));
			Directory.CreateDirectory (to);
			foreach (var file in Directory.GetFiles (from, "*", SearchOption.AllDirectories))
				File.Copy (file, file.Replace (from, to));
		}
	}
}
