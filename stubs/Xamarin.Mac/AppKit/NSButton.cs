// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's buttons. They keep what is set, their type
// too; a click turns a switch, radio, toggle or push-on-push-off button on or off, then raises
// Activated and sends the action.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSButton : NSControl
	{
		public NSButton () { }
		public NSButton (CGRect frameRect) : base (frameRect) { }
		public NSButton (IntPtr handle) : base (handle) { }
		public NSButton (NSCoder coder) : base (coder) { }
		protected NSButton (NSObjectFlag t) : base (t) { }

		public new NSButtonCell Cell {
			get {
				if (!(base.Cell is NSButtonCell))
					base.Cell = new NSButtonCell ();
				return (NSButtonCell)base.Cell;
			}
			set { base.Cell = value; }
		}

		string title = "";
		NSAttributedString attributedTitle;

		public virtual string Title {
			get { return title; }
			set { title = value ?? ""; }
		}

		public virtual NSAttributedString AttributedTitle {
			get {
				if (attributedTitle == null || attributedTitle.Value != Title)
					return new NSAttributedString (Title);
				return attributedTitle;
			}
			set {
				attributedTitle = value;
				Title = value == null ? "" : value.Value;
			}
		}

		public virtual NSImage Image { get; set; }
		public virtual NSImage AlternateImage { get; set; }
		public virtual NSCellStateValue State { get; set; }
		public virtual bool Bordered { get; set; } = true;
		public virtual NSCellImagePosition ImagePosition { get; set; }

		NSButtonType buttonType;

		public virtual void SetButtonType (NSButtonType aType) { buttonType = aType; }

		// AppKit sets the next state of a button that shows one before it sends the action.
		public override void PerformClick (NSObject sender)
		{
			if (Enabled && (buttonType == NSButtonType.Switch || buttonType == NSButtonType.Radio || buttonType == NSButtonType.Toggle || buttonType == NSButtonType.PushOnPushOff))
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			base.PerformClick (sender);
		}
	}

	public partial class NSButtonCell : NSActionCell
	{
		public NSButtonCell () { }
		public NSButtonCell (IntPtr handle) : base (handle) { }
		public NSButtonCell (NSCoder coder) : base (coder) { }
		protected NSButtonCell (NSObjectFlag t) : base (t) { }

		public virtual NSCellImagePosition ImagePosition { get; set; }

		public virtual void SetButtonType (NSButtonType aType) { }
	}

	public enum NSButtonType : ulong
	{
		MomentaryLightButton,
		PushOnPushOff,
		Toggle,
		Switch,
		Radio,
		MomentaryChange,
		OnOff,
		MomentaryPushIn,
	}
}
