// Stand-in for Apple's frameworks (Xamarin.Mac): NSAlert. Nobody is there to click: running an
// alert writes one line to standard error (NSAlert run: <Class> "<message>") and answers with its
// first button.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSAlert : NSObject
	{
		// The code the first button answers with: 1000, or 1 (the default button) for an alert
		// made with WithMessage.
		nint firstButton = 1000;

		public virtual string MessageText { get; set; } = string.Empty;
		public virtual string InformativeText { get; set; } = string.Empty;
		public virtual NSImage Icon { get; set; }
		public virtual NSPanel Window { get; } = new NSPanel ();

		NSButton suppressionButton;

		public virtual bool ShowsSuppressionButton { get; set; }

		public virtual NSButton SuppressionButton {
			get { return suppressionButton ?? (suppressionButton = new NSButton ()); }
		}

		public virtual NSButton AddButton (string title) { return new NSButton (); }

		public static NSAlert WithMessage (string message, string defaultButton, string alternateButton, string otherButton, string full)
		{
			var alert = new NSAlert { MessageText = message ?? string.Empty, InformativeText = full ?? string.Empty, firstButton = 1 };
			foreach (var title in new [] { defaultButton, alternateButton, otherButton })
				if (title != null)
					alert.AddButton (title);
			return alert;
		}

		string LogName { get { return GetType ().Name + " \"" + (string.IsNullOrEmpty (MessageText) ? InformativeText : MessageText) + "\""; } }

		public virtual nint RunModal ()
		{
			Console.Error.WriteLine ("NSAlert run: " + LogName);
			return firstButton;
		}

		// The answer comes on the main loop, as a click would.
		public virtual void BeginSheetForResponse (NSWindow window, Action<nint> onEnded)
		{
			var code = RunModal ();
			if (onEnded != null)
				MainLoop.Post (() => onEnded (code));
		}

		public virtual void BeginSheet (NSWindow window) { RunModal (); }

		// As a sheet on the window, answered at once with the first button.
		public virtual nint RunSheetModal (NSWindow window)
		{
			return RunModal ();
		}
	}
}
