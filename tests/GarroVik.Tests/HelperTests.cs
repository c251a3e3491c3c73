using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GarroVik.Tests
{
	// The login-item helper, run as the README starts it, inside the app's bundle.
	[Collection ("GarroVik.exe")]
	public class HelperTests
	{
		static readonly string Bundle = Path.GetFullPath (Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "../../../../../001_GarroVik/bin/Debug/GarroVik.app"));
		static readonly string AppExe = Path.Combine (Bundle, "Contents/MacOS/GarroVik.exe");
		static readonly string HelperExe = Path.Combine (Bundle, "Contents/Library/LoginItems/GarroVikHelper.app/Contents/MacOS/GarroVikHelper.exe");

		static Process Start (string exe, string home)
		{
			var info = new ProcessStartInfo ("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
			info.EnvironmentVariables ["HOME"] = home;
			return Process.Start (info);
		}

		static string HelperLog (string home)
		{
			var logs = Path.Combine (home, "Library/Application Support/GarroVik/Logs");
			var file = Directory.Exists (logs) ? Directory.GetFiles (logs, "HelperLog*.log").FirstOrDefault () : null;
			return file == null ? string.Empty : File.ReadAllText (file);
		}

		static string NewHome ()
		{
			var home = Path.Combine (Path.GetTempPath (), "garrovik-helper-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (home);
			return home;
		}

		static Process [] RunningApps ()
		{
			return Process.GetProcesses ().Where (p => {
				try { return File.ReadAllText ("/proc/" + p.Id + "/cmdline").Contains (AppExe); } catch (Exception) { return false; }
			}).ToArray ();
		}

		static void KillApps ()
		{
			foreach (var p in RunningApps ())
				try { p.Kill (); p.WaitForExit (5000); } catch (Exception) { }
		}

		[Fact]
		public void StartsTheAppWhenItIsNotRunningAndStaysForTheDelay ()
		{
			KillApps ();
			var home = NewHome ();
			var helper = Start (HelperExe, home);
			try {
				for (int i = 0; i < 300 && RunningApps ().Length == 0; i++)
					Thread.Sleep (100);
				Assert.NotEmpty (RunningApps ());
				Assert.Contains ("alreadyRunning: False", HelperLog (home));
				Assert.Contains ("result: True", HelperLog (home));
				Assert.False (helper.WaitForExit (2000), "the helper waits 60 s before it terminates");
			} finally {
				if (!helper.HasExited)
					helper.Kill ();
				KillApps ();
			}
		}

		[Fact]
		public void QuitsAtOnceWhenTheAppIsRunning ()
		{
			KillApps ();
			var home = NewHome ();
			var app = Start (AppExe, home);
			try {
				for (int i = 0; i < 300 && RunningApps ().Length == 0; i++)
					Thread.Sleep (100);
				var helper = Start (HelperExe, home);
				Assert.True (helper.WaitForExit (45000), "the helper quits before its 60 s delay");
				var log = HelperLog (home);
				Assert.Contains ("the app already running", log);
				Assert.Contains ("terminate", log);
				Assert.DoesNotContain ("newPath", log);
			} finally {
				KillApps ();
			}
		}
	}
}
