using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace GarroVik.Tests
{
	// The app, started as the README starts it: it shows its menu-bar item and main window, with no
	// exception logged at launch, and deletes the logs older than seven days, whatever else the logs
	// folder holds. In the helper's collection, since the helper's tests stop every app.
	[Collection ("GarroVik.exe")]
	public class StartTests
	{
		static readonly string MacOS = Path.GetFullPath (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "../../../../../001_GarroVik/bin/Debug/GarroVik.app/Contents/MacOS"));

		static string Run (string file, string arguments)
		{
			using (var p = Process.Start (new ProcessStartInfo (file, arguments) { UseShellExecute = false, RedirectStandardOutput = true })) {
				var output = p.StandardOutput.ReadToEnd ();
				p.WaitForExit ();
				return output;
			}
		}

		[Fact]
		public void StartsAndShowsTheMainWindowWithNoExceptionAtLaunch ()
		{
			var home = Path.Combine (Path.GetTempPath (), "garrovik-start-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (home);
			var logs = Path.Combine (home, "Library/Application Support/GarroVik/Logs");
			Directory.CreateDirectory (logs);
			File.WriteAllText (Path.Combine (logs, "streaming20000101.log"), "old");
			File.WriteAllText (Path.Combine (logs, "a.txt"), "a file with a short name");
			// The bundle's resources as the build copies them: not writable by others.
			var resources = Path.Combine (MacOS, "../Resources");
			Run ("chmod", "-R go-w \"" + resources + "\"");
			Run ("find", "\"" + resources + "\" -type f -exec chmod a-x {} +");
			var info = new ProcessStartInfo ("mono", "GarroVik.exe") { WorkingDirectory = MacOS, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			info.EnvironmentVariables ["HOME"] = home;
			var stderr = new StringBuilder ();
			var shown = new System.Threading.ManualResetEventSlim ();
			var app = new Process { StartInfo = info };
			app.ErrorDataReceived += (s, e) => { lock (stderr) stderr.AppendLine (e.Data); if (e.Data != null && e.Data.StartsWith ("NSWindow shown: ")) shown.Set (); };
			app.OutputDataReceived += (s, e) => { };
			app.Start ();
			app.BeginErrorReadLine ();
			app.BeginOutputReadLine ();
			try {
				Assert.True (shown.Wait (30000), "the main window is shown within 30 s");
				Assert.False (app.HasExited, "the app keeps running");
				Assert.True (System.Threading.SpinWait.SpinUntil (() => !File.Exists (Path.Combine (logs, "streaming20000101.log")), 10000), "the old log is deleted");
				Assert.True (File.Exists (Path.Combine (logs, "a.txt")));
				var log = File.ReadAllText (Directory.GetFiles (logs, "Log*.log").Single ());
				Assert.Contains ("FinishedLaunching => IsLaunchAtLogin: false", log);
				Assert.DoesNotContain ("WillFinishLaunching", log);
				Assert.DoesNotContain ("DidFinishLaunching", log);
				// The start gives the resources execute permission, and makes none of them writable by others.
				Assert.True (System.Threading.SpinWait.SpinUntil (() => Run ("find", "\"" + resources + "\" -type f ! -perm -0100") == "", 10000), "the start's chmod has run");
				Assert.Equal ("", Run ("find", "\"" + resources + "\" -perm -0002"));
				lock (stderr) {
					Assert.Contains ("NSStatusItem shown: NSStatusItem", stderr.ToString ());
					Assert.Contains ("NSWindow shown: MCController", stderr.ToString ());
				}
			} finally {
				app.Kill ();
				app.WaitForExit (5000);
			}
		}
	}
}
