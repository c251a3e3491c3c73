// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's colours. A colour keeps its red, green, blue
// and alpha components; setting it for drawing does nothing.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSColor : NSObject
	{
		public NSColor () { }
		public NSColor (IntPtr handle) : base (handle) { }
		public NSColor (NSCoder coder) : base (coder) { }
		protected NSColor (NSObjectFlag t) : base (t) { }

		NSColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
			this.alpha = alpha;
		}

		readonly nfloat red, green, blue, alpha;

		public static NSColor FromDeviceRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) { return new NSColor (red, green, blue, alpha); }
		public static NSColor FromDeviceWhite (nfloat white, nfloat alpha) { return new NSColor (white, white, white, alpha); }
		public static NSColor FromCalibratedWhite (nfloat white, nfloat alpha) { return new NSColor (white, white, white, alpha); }

		public static NSColor Clear { get { return new NSColor (0, 0, 0, 0); } }
		public static NSColor White { get { return new NSColor (1, 1, 1, 1); } }
		public static NSColor LightGray { get { return new NSColor (2 / 3f, 2 / 3f, 2 / 3f, 1); } }
		public static NSColor DarkGray { get { return new NSColor (1 / 3f, 1 / 3f, 1 / 3f, 1); } }
		public static NSColor Blue { get { return new NSColor (0, 0, 1, 1); } }
		public static NSColor Yellow { get { return new NSColor (1, 1, 0, 1); } }
		public static NSColor Control { get { return new NSColor (0.93f, 0.93f, 0.93f, 1); } }
		public static NSColor ControlBackground { get { return new NSColor (1, 1, 1, 1); } }
		public static NSColor ControlHighlight { get { return new NSColor (0.85f, 0.85f, 0.85f, 1); } }
		public static NSColor ControlDarkShadow { get { return new NSColor (0, 0, 0, 1); } }

		public virtual NSColor ColorWithAlphaComponent (nfloat alpha)
		{
			return new NSColor (red, green, blue, alpha);
		}

		public virtual void GetRgba (out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha)
		{
			red = this.red;
			green = this.green;
			blue = this.blue;
			alpha = this.alpha;
		}

		public virtual CGColor CGColor {
			get { return new CGColor (red, green, blue, alpha); }
		}

		public virtual void Set () { }
		public virtual void SetFill () { }
		public virtual void SetStroke () { }
	}
}
