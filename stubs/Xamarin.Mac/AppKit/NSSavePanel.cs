// Stand-in for Apple's frameworks (Xamarin.Mac): open and save panels. Nobody is there to choose:
// a panel answers OK (1) when a Url (or Urls) has been set on it, else Cancel (0).
using System;
using Foundation;

namespace AppKit
{
	public enum NSPanelButtonType : long
	{
		Cancel = 0,
		Ok = 1,
	}

	public partial class NSSavePanel : NSPanel
	{
		public NSSavePanel () { }
		public NSSavePanel (IntPtr handle) : base (handle) { }

		public static NSSavePanel SavePanel { get { return new NSSavePanel (); } }

		public virtual NSUrl Url { get; set; }
		public virtual NSUrl DirectoryUrl { get; set; }
		public virtual string NameFieldStringValue { get; set; }
		public virtual string Prompt { get; set; }
		public virtual string Message { get; set; }
		public virtual string [] AllowedFileTypes { get; set; }
		public virtual bool AllowsOtherFileTypes { get; set; }
		public virtual bool CanCreateDirectories { get; set; }

		public virtual nint RunModal () { return Url != null ? 1 : 0; }

		// The answer comes on the main loop, as a click would.
		public virtual void BeginSheet (NSWindow window, Action<nint> onComplete)
		{
			var code = RunModal ();
			if (onComplete != null)
				MainLoop.Post (() => onComplete (code));
		}
	}

	public partial class NSOpenPanel : NSSavePanel
	{
		NSUrl [] urls = new NSUrl [0];

		public NSOpenPanel () { }
		public NSOpenPanel (IntPtr handle) : base (handle) { }

		public static NSOpenPanel OpenPanel { get { return new NSOpenPanel (); } }

		public virtual bool CanChooseFiles { get; set; } = true;
		public virtual bool CanChooseDirectories { get; set; }
		public virtual bool AllowsMultipleSelection { get; set; }

		public virtual NSUrl [] Urls {
			get { return urls; }
			set { urls = value ?? new NSUrl [0]; }
		}

		public override NSUrl Url {
			get { return urls.Length > 0 ? urls [0] : null; }
			set { Urls = value == null ? null : new [] { value }; }
		}
	}
}
