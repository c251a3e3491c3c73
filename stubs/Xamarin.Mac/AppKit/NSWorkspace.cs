// Stand-in for Apple's frameworks (Xamarin.Mac): NSWorkspace lists the running programs and starts
// a program. A program here is a .exe run by mono; its bundle identifier comes from the
// Info.plist of the bundle whose Contents/MacOS holds it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
	public partial class NSWorkspace : NSObject
	{
		static readonly NSWorkspace shared = new NSWorkspace ();

		public static NSWorkspace SharedWorkspace { get { return shared; } }

		public NSRunningApplication [] RunningApplications {
			get {
				var apps = new List<NSRunningApplication> ();
				foreach (var p in Process.GetProcesses ()) {
					string exe = ExecutableOf (p.Id);
					string dir = exe == null ? null : Path.GetDirectoryName (exe);
					// A process that ends while the list is made is left out.
					try {
						apps.Add (new NSRunningApplication (p.Id, p.ProcessName, string.IsNullOrEmpty (dir) ? null : NSBundle.FromPath (NSBundle.BundleOf (dir))));
					} catch (InvalidOperationException) {
					}
				}
				return apps.ToArray ();
			}
		}

		// The .exe that a mono process runs, from its command line; else the program file itself.
		static string ExecutableOf (int pid)
		{
			try {
				var args = File.ReadAllText ("/proc/" + pid + "/cmdline").Split (new [] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
				var exe = args.FirstOrDefault (a => a.EndsWith (".exe", StringComparison.OrdinalIgnoreCase));
				if (exe == null && args.Length > 0)
					exe = args [0];
				if (exe == null)
					return null;
				var cwd = "/proc/" + pid + "/cwd";
				return Path.IsPathRooted (exe) ? exe : Path.GetFullPath (Path.Combine (new DirectoryInfo (cwd).FullName, exe));
			} catch (Exception) {
				return null;
			}
		}

		// Starts the program at path: a .exe (the path with or without ".exe") under mono, or an
		// X.app bundle's Contents/MacOS/X.exe. Returns whether it started.
		public bool LaunchApplication (string path)
		{
			try {
				if (Directory.Exists (path) && path.EndsWith (".app", StringComparison.Ordinal)) {
					var name = Path.GetFileNameWithoutExtension (path.TrimEnd ('/'));
					path = Path.Combine (path, "Contents", "MacOS", name);
				}
				var exe = path.EndsWith (".exe", StringComparison.OrdinalIgnoreCase) ? path : path + ".exe";
				if (!File.Exists (exe))
					return false;
				var start = new ProcessStartInfo ("mono", "\"" + exe + "\"") {
					UseShellExecute = false,
					WorkingDirectory = Path.GetDirectoryName (exe),
				};
				return Process.Start (start) != null;
			} catch (Exception) {
				return false;
			}
		}

		readonly NSNotificationCenter notificationCenter = new NSNotificationCenter ();

		public NSNotificationCenter NotificationCenter { get { return notificationCenter; } }

		public static readonly NSString ActiveSpaceDidChangeNotification = new NSString ("NSWorkspaceActiveSpaceDidChangeNotification");

		// Icons are blank placeholders.
		public NSImage IconForFileType (string fileType) { return new NSImage (); }

		public bool OpenUrl (NSUrl url)
		{
			Console.Error.WriteLine ("NSWorkspace: open " + url);
			return true;
		}

		public bool OpenFile (string fullPath)
		{
			Console.Error.WriteLine ("NSWorkspace: open " + fullPath);
			return File.Exists (fullPath) || Directory.Exists (fullPath);
		}

		public bool SelectFile (string fullPath, string rootFullPath)
		{
			Console.Error.WriteLine ("NSWorkspace: reveal " + fullPath);
			return File.Exists (fullPath) || Directory.Exists (fullPath);
		}
	}

	public partial class NSRunningApplication : NSObject
	{
		readonly NSBundle bundle;

		internal NSRunningApplication (int pid, string name, NSBundle bundle)
		{
			ProcessIdentifier = pid;
			LocalizedName = name;
			this.bundle = bundle;
		}

		public int ProcessIdentifier { get; private set; }
		public string LocalizedName { get; private set; }
		public string BundleIdentifier { get { return bundle == null ? null : bundle.BundleIdentifier; } }
		public NSUrl BundleUrl { get { return bundle == null ? null : bundle.BundleUrl; } }

		public static NSRunningApplication CurrentApplication {
			get {
				var p = Process.GetCurrentProcess ();
				return new NSRunningApplication (p.Id, p.ProcessName, NSBundle.MainBundle);
			}
		}
	}
}
