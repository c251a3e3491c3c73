// Stand-in for Apple's frameworks (Xamarin.Mac): NSApplication. Main does what the main nib does:
// it creates the NSApplicationDelegate subclass that the entry assembly registers as
// "AppDelegate", calls WillFinishLaunching and DidFinishLaunching, then runs the main loop until
// Terminate.
using System;
using System.Linq;
using System.Reflection;
using Foundation;

namespace AppKit
{
	public enum NSApplicationTerminateReply : ulong
	{
		Cancel = 0,
		Now = 1,
		Later = 2,
	}

	public partial class NSApplication : NSResponder
	{
		static NSApplication shared;

		public static NSApplication SharedApplication {
			get { return shared ?? (shared = new NSApplication ()); }
		}

		public static void Init ()
		{
			SharedApplication.ToString ();
		}

		public static void Main (string [] args)
		{
			var app = SharedApplication;
			if (app.Delegate == null)
				app.Delegate = CreateRegisteredDelegate ();
			MainLoop.Post (() => app.FinishLaunching ());
			MainLoop.Run ();
		}

		static NSApplicationDelegate CreateRegisteredDelegate ()
		{
			var entry = Assembly.GetEntryAssembly ();
			if (entry == null)
				return null;
			var type = entry.GetTypes ().FirstOrDefault (t => typeof (NSApplicationDelegate).IsAssignableFrom (t)
				&& t.GetCustomAttributes (typeof (RegisterAttribute), false).Cast<RegisterAttribute> ().Any (r => r.Name == "AppDelegate"));
			return type == null ? null : (NSApplicationDelegate)Activator.CreateInstance (type, true);
		}

		internal void FinishLaunching ()
		{
			var d = Delegate;
			if (d == null)
				return;
			d.WillFinishLaunching (NSNotification.FromName ("NSApplicationWillFinishLaunchingNotification", this));
			d.DidFinishLaunching (NSNotification.FromName ("NSApplicationDidFinishLaunchingNotification", this));
		}

		public NSApplicationDelegate Delegate { get; set; }

		public virtual void Terminate (NSObject sender)
		{
			var d = Delegate;
			if (d != null && d.ApplicationShouldTerminate (this) != NSApplicationTerminateReply.Now)
				return;
			if (d != null)
				d.WillTerminate (NSNotification.FromName ("NSApplicationWillTerminateNotification", this));
			MainLoop.Stop ();
			Environment.Exit (0);
		}
	}

	public partial class NSApplicationDelegate : NSObject
	{
		public virtual void WillFinishLaunching (NSNotification notification) { }
		public virtual void DidFinishLaunching (NSNotification notification) { }
		public virtual NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender) { return NSApplicationTerminateReply.Now; }
		public virtual void WillTerminate (NSNotification notification) { }
	}

	public partial class NSResponder : NSObject
	{
		public NSResponder () { }
		public NSResponder (IntPtr handle) : base (handle) { }
		public NSResponder (NSCoder coder) : base (coder) { }
		protected NSResponder (NSObjectFlag t) : base (t) { }
	}
}
