// Stand-in for Apple's frameworks (Xamarin.Mac): the bases of AppKit's views, windows and their
// controllers. Other files of this folder add their members.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSView : NSResponder
	{
		public NSView () { }
		public NSView (CGRect frameRect) { Frame = frameRect; }
		public NSView (IntPtr handle) : base (handle) { }
		public NSView (NSCoder coder) : base (coder) { }
		protected NSView (NSObjectFlag t) : base (t) { }

		public virtual CGRect Frame { get; set; }

		public static readonly NSString BoundsChangedNotification = new NSString ("NSViewBoundsDidChangeNotification");

		readonly List<NSView> subviews = new List<NSView> ();

		public virtual CGRect Bounds {
			get { return new CGRect (CGPoint.Empty, Frame.Size); }
			set { Frame = new CGRect (Frame.Location, value.Size); }
		}

		public virtual CGRect VisibleRect () { return Bounds; }

		public virtual void SetFrameOrigin (CGPoint newOrigin) { Frame = new CGRect (newOrigin, Frame.Size); }

		public virtual void SetFrameSize (CGSize newSize)
		{
			var old = Frame.Size;
			Frame = new CGRect (Frame.Location, newSize);
			ResizeSubviewsWithOldSize (old);
		}

		public virtual void ResizeSubviewsWithOldSize (CGSize oldSize)
		{
			foreach (var v in subviews.ToArray ())
				v.ResizeWithOldSuperviewSize (oldSize);
		}

		public virtual void ResizeWithOldSuperviewSize (CGSize oldSize) { }

		public virtual void SetBoundsOrigin (CGPoint newOrigin) { }

		public virtual bool Hidden { get; set; }
		public virtual string Identifier { get; set; }
		public virtual string ToolTip { get; set; }
		public virtual string AccessibilityIdentifier { get; set; }
		public virtual nfloat AlphaValue { get; set; } = 1;
		// A view that wants a layer gets a plain backing layer, as AppKit makes one.
		bool wantsLayer;
		public virtual bool WantsLayer { get { return wantsLayer; } set { wantsLayer = value; if (value && Layer == null) Layer = new CoreAnimation.CALayer (); } }
		public virtual bool NeedsDisplay { get; set; }
		public virtual bool IsOpaque { get { return false; } }
		public virtual bool MouseDownCanMoveWindow { get { return !IsOpaque; } }
		public virtual NSAppearance Appearance { get; set; }
		public virtual NSFocusRingType FocusRingType { get; set; }
		public virtual NSViewResizingMask AutoresizingMask { get; set; }
		public virtual NSView NextKeyView { get; set; }
		public virtual bool AutoresizesSubviews { get; set; } = true;
		public virtual bool IsFlipped { get { return false; } }
		// mouse:inRect:, the point and the rectangle in this view's coordinates.
		public virtual bool IsMouseInRect (CGPoint point, CGRect rect) { return rect.Contains (point); }
		public virtual bool AcceptsTouchEvents { get; set; }
		public virtual CoreAnimation.CALayer Layer { get; set; }

		// Views are not laid out here: no view has a size of its own.
		public virtual CGSize IntrinsicContentSize { get { return CGSize.Empty; } }

		// Changes made through the animator take effect at once.
		public virtual NSView Animator { get { return this; } }

		public virtual NSView Superview { get; private set; }

		NSWindow window;
		public virtual NSWindow Window {
			get { return window ?? (Superview == null ? null : Superview.Window); }
			internal set { window = value; }
		}

		public virtual NSView [] Subviews {
			get { return subviews.ToArray (); }
			set {
				foreach (var v in subviews.ToArray ())
					v.RemoveFromSuperview ();
				foreach (var v in value)
					AddSubview (v);
			}
		}

		public virtual void AddSubview (NSView aView)
		{
			if (aView == null)
				return;
			aView.RemoveFromSuperview ();
			subviews.Add (aView);
			aView.Superview = this;
		}

		public virtual void AddSubview (NSView aView, NSWindowOrderingMode place, NSView otherView)
		{
			if (aView == null)
				return;
			aView.RemoveFromSuperview ();
			var i = otherView == null ? -1 : subviews.IndexOf (otherView);
			if (i < 0)
				i = place == NSWindowOrderingMode.Below ? 0 : subviews.Count;
			else if (place == NSWindowOrderingMode.Above)
				i++;
			subviews.Insert (i, aView);
			aView.Superview = this;
		}

		public virtual void RemoveFromSuperview ()
		{
			if (Superview != null)
				Superview.subviews.Remove (this);
			Superview = null;
		}

		public virtual void SetNeedsDisplayInRect (CGRect invalidRect) { NeedsDisplay = true; }
		public virtual void DrawRect (CGRect dirtyRect) { }
		public virtual void RemoveAllToolTips () { ToolTip = null; }
		public virtual void ViewDidHide () { }
		public virtual void WillOpenMenu (NSMenu menu, NSEvent theEvent) { }
		public virtual void AddCursorRect (CGRect aRect, NSCursor cursor) { }
		public virtual void RemoveCursorRect (CGRect aRect, NSCursor cursor) { }

		// Nothing scrolls here: the enclosing scroll view, if any, keeps its place.
		public virtual NSScrollView EnclosingScrollView {
			get {
				for (var v = Superview; v != null; v = v.Superview)
					if (v is NSScrollView)
						return (NSScrollView)v;
				return null;
			}
		}

		public virtual CGRect AdjustScroll (CGRect newVisible) { return newVisible; }
		public virtual void ScrollPoint (CGPoint aPoint) { }
		public virtual bool ScrollRectToVisible (CGRect aRect) { return false; }

		public virtual NSView HitTest (CGPoint aPoint) { return Frame.Contains (aPoint) ? this : null; }
		public virtual NSMenu MenuForEvent (NSEvent theEvent) { return null; }

		public virtual void AddTrackingArea (NSTrackingArea trackingArea) { }
		public virtual void RemoveTrackingArea (NSTrackingArea trackingArea) { }
		public virtual void UpdateTrackingAreas () { }

		// Points and rectangles between views: each view's frame origin is within its superview.
		CGPoint OriginInWindow ()
		{
			var p = CGPoint.Empty;
			for (var v = this; v != null; v = v.Superview)
				p = new CGPoint (p.X + v.Frame.X, p.Y + v.Frame.Y);
			return p;
		}

		public virtual CGPoint ConvertPointToView (CGPoint aPoint, NSView aView)
		{
			var from = OriginInWindow ();
			var to = aView == null ? CGPoint.Empty : aView.OriginInWindow ();
			return new CGPoint (aPoint.X + from.X - to.X, aPoint.Y + from.Y - to.Y);
		}

		public virtual CGPoint ConvertPointFromView (CGPoint aPoint, NSView aView)
		{
			var from = aView == null ? CGPoint.Empty : aView.OriginInWindow ();
			var to = OriginInWindow ();
			return new CGPoint (aPoint.X + from.X - to.X, aPoint.Y + from.Y - to.Y);
		}

		public virtual CGRect ConvertRectToView (CGRect aRect, NSView aView)
		{
			return new CGRect (ConvertPointToView (aRect.Location, aView), aRect.Size);
		}

		public virtual void RegisterForDraggedTypes (string [] newTypes) { }
		public virtual void UnregisterDraggedTypes () { }

		public virtual NSDragOperation DraggingEntered (NSDraggingInfo sender) { return NSDragOperation.None; }
		public virtual NSDragOperation DraggingUpdated (NSDraggingInfo sender) { return NSDragOperation.None; }
		public virtual bool PerformDragOperation (NSDraggingInfo sender) { return false; }
	}

	public partial class NSControl : NSView
	{
		public NSControl () { }
		public NSControl (CGRect frameRect) : base (frameRect) { }
		public NSControl (IntPtr handle) : base (handle) { }
		public NSControl (NSCoder coder) : base (coder) { }
		protected NSControl (NSObjectFlag t) : base (t) { }
	}

	public partial class NSWindow : NSResponder
	{
		public NSWindow () { }
		public NSWindow (IntPtr handle) : base (handle) { }
		public NSWindow (NSCoder coder) : base (coder) { }
		protected NSWindow (NSObjectFlag t) : base (t) { }
	}

	public partial class NSWindowController : NSResponder
	{
		public NSWindowController () { }
		public NSWindowController (IntPtr handle) : base (handle) { }
		public NSWindowController (NSCoder coder) : base (coder) { }
		protected NSWindowController (NSObjectFlag t) : base (t) { }
	}

	public partial class NSViewController : NSResponder
	{
		public NSViewController () { }
		public NSViewController (IntPtr handle) : base (handle) { }
		public NSViewController (NSCoder coder) : base (coder) { }
		protected NSViewController (NSObjectFlag t) : base (t) { }
	}
}
