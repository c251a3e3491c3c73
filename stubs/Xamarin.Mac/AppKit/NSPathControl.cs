// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's path controls and their component cells.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSPathControl : NSControl
	{
		public NSPathControl () { }
		public NSPathControl (CGRect frameRect) : base (frameRect) { }
		public NSPathControl (IntPtr handle) : base (handle) { }
		public NSPathControl (NSCoder coder) : base (coder) { }
		protected NSPathControl (NSObjectFlag t) : base (t) { }

		public virtual NSPathComponentCell [] PathComponentCells { get; set; } = new NSPathComponentCell [0];
		public virtual NSPathComponentCell ClickedPathComponentCell { get; set; }
	}

	public partial class NSPathComponentCell : NSTextFieldCell
	{
		public NSPathComponentCell () { }
		public NSPathComponentCell (IntPtr handle) : base (handle) { }
		public NSPathComponentCell (NSCoder coder) : base (coder) { }
		protected NSPathComponentCell (NSObjectFlag t) : base (t) { }

		public virtual NSUrl Url { get; set; }
	}
}
