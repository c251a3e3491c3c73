// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's NSControl members. Values keep what is set
// and the action can be raised.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public partial class NSControl
	{
		string stringValue = "";
		bool enabled = true;
		NSAttributedString attributedStringValue;

		public virtual string StringValue {
			get { return stringValue; }
			set { stringValue = value ?? ""; }
		}

		// The attributed value is kept while the plain value stays its text.
		public virtual NSAttributedString AttributedStringValue {
			get {
				if (attributedStringValue == null || attributedStringValue.Value != StringValue)
					return new NSAttributedString (StringValue);
				return attributedStringValue;
			}
			set {
				attributedStringValue = value;
				StringValue = value == null ? "" : value.Value;
			}
		}

		public virtual double DoubleValue {
			get { double v; double.TryParse (StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v); return v; }
			set { StringValue = value.ToString (System.Globalization.CultureInfo.InvariantCulture); }
		}

		public virtual bool Enabled {
			get { return enabled; }
			set { enabled = value; }
		}

		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }
		public virtual nint Tag { get; set; }
		public virtual NSFont Font { get; set; }
		public virtual NSTextAlignment Alignment { get; set; }
		NSCell cell;

		// The cell draws in its control.
		public virtual NSCell Cell {
			get { return cell; }
			set {
				cell = value;
				if (value != null)
					value.ControlView = this;
			}
		}
		public virtual NSControlSize ControlSize { get; set; }

		public event EventHandler Activated;

		public virtual void SizeToFit () { }

		// The action is sent at once, as AppKit sends it: to the target, or with none along the
		// responder chain, which ends at the window's controller; one that does not respond ignores it.
		// A disabled control takes no click.
		public virtual void PerformClick (NSObject sender)
		{
			if (!Enabled)
				return;
			if (Activated != null)
				Activated (this, EventArgs.Empty);
			var target = Target ?? (Window == null ? null : Window.WindowController);
			if (Action != null && target != null && target.RespondsToSelector (Action))
				target.CallExported (Action, this);
		}
	}
}
