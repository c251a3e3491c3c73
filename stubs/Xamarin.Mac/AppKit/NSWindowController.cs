// Stand-in for Apple's frameworks (Xamarin.Mac): NSWindowController. Its window comes from a nib
// the first time it is asked for (see NSNib.cs): a plain window, the controller's outlets filled,
// then AwakeFromNib and WindowDidLoad.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSWindowController
	{
		NSWindow window;
		bool nibLoaded;

		public NSWindowController (string windowNibName) { WindowNibName = windowNibName; }
		public NSWindowController (string windowNibName, NSObject owner) { WindowNibName = windowNibName; }
		public NSWindowController (NSWindow window) { Window = window; }

		public virtual string WindowNibName { get; private set; }
		public virtual bool ShouldCascadeWindows { get; set; } = true;
		public virtual bool IsWindowLoaded { get { return window != null; } }

		public virtual NSWindow Window {
			get {
				if (window == null && !nibLoaded)
					LoadWindow ();
				return window;
			}
			set {
				window = value;
				if (value != null)
					value.WindowController = this;
			}
		}

		public virtual void LoadWindow ()
		{
			nibLoaded = true;
			var w = (NSWindow)Nib.Create (Nib.DeclaredType (GetType (), "Window", typeof (NSWindow))) ?? new NSWindow ();
			Window = w;
			Nib.Load (this, w, w.ContentView);
			WindowDidLoad ();
		}

		public virtual void WindowDidLoad () { }

		public virtual void ShowWindow (NSObject sender)
		{
			var w = Window;
			if (w != null)
				w.MakeKeyAndOrderFront (sender);
		}

		public virtual void Close ()
		{
			if (window != null)
				window.Close ();
		}
	}
}
