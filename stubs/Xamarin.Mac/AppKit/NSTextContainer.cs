// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's text containers. They keep their size.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSTextContainer : NSObject
	{
		public NSTextContainer () { }
		public NSTextContainer (IntPtr handle) : base (handle) { }
		public NSTextContainer (NSCoder coder) : base (coder) { }
		protected NSTextContainer (NSObjectFlag t) : base (t) { }
		public NSTextContainer (CGSize size) { }

		public virtual nfloat LineFragmentPadding { get; set; } = 5;
		public virtual NSLayoutManager LayoutManager { get; set; }
	}
}
