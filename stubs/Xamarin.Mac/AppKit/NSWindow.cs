// Stand-in for Apple's frameworks (Xamarin.Mac): NSWindow and its enums. A window is plain: it
// keeps its frame, content view and settings, and showing or closing it writes one line to
// standard error, e.g. NSWindow shown: MainWindowController "GarroVik".
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Flags]
	public enum NSWindowStyle : ulong
	{
		Borderless = 0,
		Titled = 1 << 0,
		Closable = 1 << 1,
		Miniaturizable = 1 << 2,
		Resizable = 1 << 3,
		UtilityWindow = 1 << 4,
		NonactivatingPanel = 1 << 7,
		FullSizeContentView = 1 << 15,
	}

	public enum NSBackingStore : ulong
	{
		Retained = 0,
		Nonretained = 1,
		Buffered = 2,
	}

	public enum NSWindowButton : ulong
	{
		CloseButton = 0,
		MiniaturizeButton = 1,
		ZoomButton = 2,
		FullScreenButton = 7,
	}

	public enum NSWindowLevel : long
	{
		Normal = 0,
		Floating = 3,
		ModalPanel = 8,
		Status = 25,
		PopUpMenu = 101,
		ScreenSaver = 1000,
	}

	[Flags]
	public enum NSWindowCollectionBehavior : ulong
	{
		Default = 0,
		CanJoinAllSpaces = 1 << 0,
		MoveToActiveSpace = 1 << 1,
		Managed = 1 << 2,
		Transient = 1 << 3,
		Stationary = 1 << 4,
		FullScreenPrimary = 1 << 7,
		FullScreenAuxiliary = 1 << 8,
		FullScreenNone = 1 << 9,
	}

	public enum NSWindowOrderingMode : long
	{
		Below = -1,
		Out = 0,
		Above = 1,
	}

	public enum NSWindowAnimationBehavior : long
	{
		Default = 0,
		None = 2,
		DocumentWindow = 3,
		UtilityWindow = 4,
		AlertPanel = 5,
	}

	public partial class NSWindow
	{
		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
		{
			Frame = contentRect;
			StyleMask = aStyle;
		}

		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen)
			: this (contentRect, aStyle, bufferingType, deferCreation)
		{
		}

		NSView contentView;

		public virtual CGRect Frame { get; private set; }
		public virtual NSWindowStyle StyleMask { get; set; }
		public virtual string Title { get; set; } = string.Empty;
		public virtual string Identifier { get; set; }
		public virtual bool IsVisible { get; set; }
		public virtual NSWindow AttachedSheet { get; internal set; }
		public virtual bool IsMiniaturized { get; set; }
		public virtual bool IsOnActiveSpace { get { return true; } }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual NSGraphicsContext GraphicsContext { get { return null; } }

		// Changes made through the animator take effect at once.
		public virtual NSWindow Animator { get { return this; } }

		readonly Dictionary<NSWindowButton, NSButton> standardButtons = new Dictionary<NSWindowButton, NSButton> ();
		NSView frameView, titleBar;

		// The window's frame view, as on a Mac: it holds the content view and the title bar's container.
		NSView FrameView {
			get {
				if (frameView == null)
					frameView = new NSView (new CGRect (CGPoint.Empty, Frame.Size)) { Window = this };
				return frameView;
			}
		}

		// The standard buttons sit in the title bar view, in its container in the frame view.
		public virtual NSButton StandardWindowButton (NSWindowButton b)
		{
			NSButton button;
			if (!standardButtons.TryGetValue (b, out button)) {
				standardButtons [b] = button = new NSButton ();
				if (titleBar == null) {
					var container = new NSView ();
					FrameView.AddSubview (container);
					container.AddSubview (titleBar = new NSView ());
				}
				titleBar.AddSubview (button);
			}
			return button;
		}

		public virtual NSButtonCell DefaultButtonCell { get; set; }
		public virtual NSWindowLevel Level { get; set; }
		public virtual NSWindowCollectionBehavior CollectionBehavior { get; set; }
		public virtual NSWindowAnimationBehavior AnimationBehavior { get; set; }
		public virtual bool HasShadow { get; set; } = true;
		public virtual bool IsOpaque { get; set; } = true;
		public virtual nfloat AlphaValue { get; set; } = 1;
		public virtual bool IgnoresMouseEvents { get; set; }
		public virtual bool AcceptsMouseMovedEvents { get; set; }
		public virtual bool MovableByWindowBackground { get; set; }
		public virtual bool ReleasedWhenClosed { get; set; } = true;
		public virtual bool HidesOnDeactivate { get; set; }
		public virtual bool TitlebarAppearsTransparent { get; set; }
		public virtual CGSize MinSize { get; set; }
		public virtual CGSize MaxSize { get; set; }
		public virtual NSAppearance Appearance { get; set; }
		public virtual NSWindowDelegate Delegate { get; set; }
		public virtual NSWindowController WindowController { get; set; }
		public virtual NSView InitialFirstResponder { get; set; }
		public virtual bool CanBecomeKeyWindow { get { return true; } }
		public virtual NSScreen Screen { get { return NSScreen.MainScreen; } }
		public virtual nint WindowNumber { get { return GetHashCode (); } }

		// No events come from a screen here: there is no current event.
		public virtual NSEvent CurrentEvent () { return null; }

		public virtual NSView ContentView {
			get {
				if (contentView == null)
					ContentView = new NSView (new CGRect (CGPoint.Empty, Frame.Size));
				return contentView;
			}
			set {
				if (contentView != null) {
					contentView.Window = null;
					contentView.RemoveFromSuperview ();
				}
				contentView = value;
				if (value != null) {
					FrameView.AddSubview (value);
					value.Window = this;
				}
			}
		}

		public event EventHandler WillClose;
		public event EventHandler DidResize;
		public event EventHandler DidResignKey;
		public event EventHandler WillEnterFullScreen;
		public event EventHandler DidEnterFullScreen;
		public event EventHandler WillExitFullScreen;
		public event EventHandler DidExitFullScreen;

		public virtual void SetFrame (CGRect frameRect, bool display)
		{
			var moved = frameRect.Location != Frame.Location;
			var resized = frameRect.Size != Frame.Size;
			Frame = frameRect;
			if (moved && Delegate != null)
				Delegate.DidMove (NSNotification.FromName ("NSWindowDidMoveNotification", this));
			if (resized) {
				if (Delegate != null)
					Delegate.DidResize (NSNotification.FromName ("NSWindowDidResizeNotification", this));
				if (DidResize != null)
					DidResize (this, EventArgs.Empty);
			}
		}

		public virtual void SetFrame (CGRect frameRect, bool display, bool animate) { SetFrame (frameRect, display); }
		public virtual void SetFrameOrigin (CGPoint aPoint) { SetFrame (new CGRect (aPoint, Frame.Size), true); }
		public virtual void SetContentSize (CGSize aSize) { SetFrame (new CGRect (Frame.Location, aSize), true); }

		public virtual void Center ()
		{
			var screen = NSScreen.MainScreen.Frame;
			SetFrameOrigin (new CGPoint (screen.GetMidX () - Frame.Width / 2, screen.GetMidY () - Frame.Height / 2));
		}

		public virtual CGRect ConvertRectToScreen (CGRect aRect) { return new CGRect (aRect.X + Frame.X, aRect.Y + Frame.Y, aRect.Width, aRect.Height); }
		public virtual CGPoint ConvertScreenToBase (CGPoint aPoint) { return new CGPoint (aPoint.X - Frame.X, aPoint.Y - Frame.Y); }

		// The class that a run log names for this window: its controller's, else its own.
		internal string LogName { get { return (WindowController != null ? WindowController.GetType () : GetType ()).Name + " \"" + Title + "\""; } }

		// Orders the window in, once: the line is written when it becomes visible.
		internal void Show ()
		{
			if (!IsVisible)
				Console.Error.WriteLine ("NSWindow shown: " + LogName);
			IsVisible = true;
			NSApplication.SharedApplication.AddWindow (this);
		}

		public virtual void MakeKeyAndOrderFront (NSObject sender) { Show (); }
		public virtual void OrderFront (NSObject sender) { Show (); }
		public virtual void OrderOut (NSObject sender) { IsVisible = false; }
		public virtual void BecomeKeyWindow () { }

		public virtual void Close ()
		{
			var notification = NSNotification.FromName ("NSWindowWillCloseNotification", this);
			if (Delegate != null)
				Delegate.WillClose (notification);
			if (WillClose != null)
				WillClose (this, EventArgs.Empty);
			Console.Error.WriteLine ("NSWindow closed: " + LogName);
			IsVisible = false;
			NSApplication.SharedApplication.RemoveWindow (this);
		}

		public virtual NSResponder FirstResponder { get; private set; }

		public virtual bool MakeFirstResponder (NSResponder aResponder)
		{
			FirstResponder = aResponder;
			return true;
		}

		public virtual void ToggleFullScreen (NSObject sender) { }
		public virtual void PerformZoom (NSObject sender) { }

		public virtual void AddChildWindow (NSWindow childWin, NSWindowOrderingMode place) { }

		// No events come from a screen here: the next event is the first posted one that the mask
		// takes, else none.
		readonly List<NSEvent> events = new List<NSEvent> ();

		public virtual void PostEvent (NSEvent theEvent, bool atStart)
		{
			events.Insert (atStart ? 0 : events.Count, theEvent);
		}

		public virtual NSEvent NextEventMatchingMask (NSEventMask mask)
		{
			var next = events.Find (e => ((ulong)mask & (1UL << (int)e.Type)) != 0);
			events.Remove (next);
			return next;
		}
	}

	public partial class NSPanel : NSWindow
	{
		public NSPanel () { }
		public NSPanel (IntPtr handle) : base (handle) { }
		public NSPanel (NSCoder coder) : base (coder) { }
		protected NSPanel (NSObjectFlag t) : base (t) { }
		public NSPanel (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
			: base (contentRect, aStyle, bufferingType, deferCreation)
		{
		}

		public virtual bool BecomesKeyOnlyIfNeeded { get; set; }
	}

	public partial class NSWindowDelegate : NSObject
	{
		public virtual void WillClose (NSNotification notification) { }
		public virtual void DidBecomeKey (NSNotification notification) { }
		public virtual void DidResignKey (NSNotification notification) { }
		public virtual void DidMove (NSNotification notification) { }
		public virtual void DidResize (NSNotification notification) { }
		public virtual CGRect WillPositionSheet (NSWindow window, NSWindow sheet, CGRect usingRect) { return usingRect; }
	}
}
