// Stand-in for Apple's frameworks (Xamarin.Mac): NSApplication. Main does what the main nib does:
// it creates the NSApplicationDelegate subclass that the entry assembly registers as
// "AppDelegate", reads the main menu from MainMenu.xib and fills the delegate's outlets, calls
// WillFinishLaunching and DidFinishLaunching, then runs the main loop until Terminate.
using System;
using System.Collections.Generic;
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

	public enum NSApplicationActivationPolicy : long
	{
		Regular = 0,
		Accessory = 1,
		Prohibited = 2,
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
			app.MainMenu = Nib.LoadMainMenu (app.Delegate);
			if (app.Delegate != null)
				Nib.Load (app.Delegate, null, null);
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
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidFinishLaunchingNotification, this);
			NSNotificationCenter.DefaultCenter.PostNotificationName (DidBecomeActiveNotification, this);
		}

		public NSApplicationDelegate Delegate { get; set; }
		public NSMenu MainMenu { get; set; }
		public NSApplicationActivationPolicy ActivationPolicy { get; set; }

		NSDockTile dockTile;

		public virtual NSDockTile DockTile { get { return dockTile ?? (dockTile = new NSDockTile ()); } }

		public static readonly NSString DidBecomeActiveNotification = new NSString ("NSApplicationDidBecomeActiveNotification");
		public static readonly NSString DidResignActiveNotification = new NSString ("NSApplicationDidResignActiveNotification");
		public static readonly NSString DidFinishLaunchingNotification = new NSString ("NSApplicationDidFinishLaunchingNotification");

		readonly List<NSWindow> windows = new List<NSWindow> ();

		// The windows that have been ordered in and not closed.
		public NSWindow [] Windows { get { return windows.ToArray (); } }

		internal void AddWindow (NSWindow window)
		{
			if (!windows.Contains (window))
				windows.Add (window);
		}

		internal void RemoveWindow (NSWindow window) { windows.Remove (window); }

		public void ActivateIgnoringOtherApps (bool flag) { }
		public void Hide (NSObject sender) { }
		public void ChangeWindowsItem (NSWindow win, string title, bool isFilename = false) { }

		// Modal sessions and sheets show the window and return at once: nothing here waits for a user.
		public nint RunModalForWindow (NSWindow theWindow)
		{
			theWindow.MakeKeyAndOrderFront (this);
			return (nint)(-1000);
		}

		public IntPtr BeginModalSession (NSWindow theWindow)
		{
			theWindow.MakeKeyAndOrderFront (this);
			return IntPtr.Zero;
		}

		public void StopModal () { }

		readonly Dictionary<NSWindow, Action> sheetEnds = new Dictionary<NSWindow, Action> ();

		readonly Dictionary<NSWindow, NSWindow> sheetParents = new Dictionary<NSWindow, NSWindow> ();

		// The sheet hangs on the window until it is ended.
		public void BeginSheet (NSWindow sheet, NSWindow docWindow)
		{
			if (docWindow != null) {
				docWindow.AttachedSheet = sheet;
				sheetParents [sheet] = docWindow;
			}
			sheet.MakeKeyAndOrderFront (this);
		}

		// onEnded runs when the sheet is ended.
		public void BeginSheet (NSWindow sheet, NSWindow docWindow, Action onEnded)
		{
			sheetEnds [sheet] = onEnded;
			BeginSheet (sheet, docWindow);
		}

		public void EndSheet (NSWindow sheet)
		{
			NSWindow docWindow;
			if (sheetParents.TryGetValue (sheet, out docWindow)) {
				sheetParents.Remove (sheet);
				if (docWindow.AttachedSheet == sheet)
					docWindow.AttachedSheet = null;
			}
			Action onEnded;
			if (sheetEnds.TryGetValue (sheet, out onEnded)) {
				sheetEnds.Remove (sheet);
				if (onEnded != null)
					onEnded ();
			}
		}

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
		public virtual bool ApplicationShouldHandleReopen (NSApplication sender, bool hasVisibleWindows) { return true; }
		public virtual void DidBecomeActive (NSNotification notification) { }
		public virtual void DidHide (NSNotification notification) { }
		public virtual void DidUnhide (NSNotification notification) { }
	}

	public partial class NSResponder : NSObject
	{
		public NSResponder () { }
		public NSResponder (IntPtr handle) : base (handle) { }
		public NSResponder (NSCoder coder) : base (coder) { }
		protected NSResponder (NSObjectFlag t) : base (t) { }
	}
}
