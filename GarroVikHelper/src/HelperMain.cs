/*
 * Starts a Cocoa app whose delegate checks the running applications for the bundle identifier
 * com.pelviria.garrovik once launching finishes. If none matches, it launches the GarroVik
 * executable found relative to its own bundle, then quits 60 seconds later. Otherwise it quits at
 * once. Each step is appended to a dated log file.
 */
using AppKit;
using Foundation;
using System;
using System.Linq;

namespace GarroVikHelper
{
	class MainClass
	{

		public MainClass(){}

		static void Main (string[] args)
		{
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}

	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		public override void DidFinishLaunching (NSNotification notification)
		{
			Log ("start");
			bool alreadyRunning = false;
			try {
				var workSpace = NSWorkspace.SharedWorkspace;
				var apps = workSpace.RunningApplications;
				Log ("get running apps");
				foreach (var app in apps) {
					if (string.Compare(app.BundleIdentifier, "com.pelviria.garrovik", true) == 0) {
						alreadyRunning = true;
						Log ("the app already running");
						break;
					}
				}
			} 
			finally {
				Log ("alreadyRunning: " + alreadyRunning);
				if (!alreadyRunning) {
					var path = (NSString)NSBundle.MainBundle.BundlePath;
					var pathList = path.PathComponents.ToList ();
					// Needs at least three path components. For example,
					// X.app/Contents/Library/LoginItems/H.app drops to X.app/Contents, giving
					// X.app/Contents/MacOS/GarroVik.
					pathList.RemoveRange (pathList.Count - 3, 3);
					pathList.Add ("MacOS");
					pathList.Add ("GarroVik");
					var newPath = System.IO.Path.Combine (pathList.ToArray ());
					Log ("newPath: " + newPath);
					var result = NSWorkspace.SharedWorkspace.LaunchApplication (newPath);
					Log ("result: " + result);
					Log ("delay 60 seconds to perform terminate");
					// The selector string must match the Export name on terminate.
					this.PerformSelector (new ObjCRuntime.Selector ("terminate"), null, 60);
				} else {
					this.terminate ();
				}
			}
		}

		[Export ("terminate")]
		private void terminate(){
			Log ("terminate");
			NSApplication.SharedApplication.Terminate (this);
		}

		private void Log(string text){
			try {
				string lpath = System.IO.Path.Combine(NSSearchPath.GetDirectories (NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.User, true)[0], "GarroVik/Logs");

				if (!System.IO.Directory.Exists (lpath)) {
					System.IO.Directory.CreateDirectory (lpath);
				}
				string lfilename = "HelperLog" + DateTime.Now.ToString ("yyyyMMdd") + ".log";
				lfilename = System.IO.Path.Combine (lpath, lfilename);

				using (var writer = new System.IO.StreamWriter (lfilename, true)) {
					writer.WriteLine ("------------Time:" + DateTime.Now.ToString () + "---------------");
					writer.WriteLine (text);
					writer.Flush ();
				}
			} catch (System.IO.IOException){
			}catch(Exception e){
				Console.WriteLine(e.ToString());
			}
		}

	}
}
