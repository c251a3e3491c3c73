// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's graphics context. It keeps its settings;
// nothing is drawn.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSGraphicsContext : NSObject
	{
		public NSGraphicsContext () { }
		public NSGraphicsContext (IntPtr handle) : base (handle) { }
		public NSGraphicsContext (NSCoder coder) : base (coder) { }
		protected NSGraphicsContext (NSObjectFlag t) : base (t) { }

		static readonly NSGraphicsContext current = new NSGraphicsContext ();

		public static NSGraphicsContext CurrentContext { get { return current; } }

		public virtual NSImageInterpolation ImageInterpolation { get; set; }
		public virtual bool ShouldAntialias { get; set; } = true;

		public virtual void SaveGraphicsState () { }
		public virtual void RestoreGraphicsState () { }
	}

	public enum NSImageInterpolation : ulong
	{
		Default,
		None,
		Low,
		High,
		Medium,
	}
}
