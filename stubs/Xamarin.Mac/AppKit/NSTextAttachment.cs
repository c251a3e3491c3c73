// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's text attachments and their cells.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSTextAttachment : NSObject
	{
		public NSTextAttachment () { }
		public NSTextAttachment (IntPtr handle) : base (handle) { }
		public NSTextAttachment (NSCoder coder) : base (coder) { }
		protected NSTextAttachment (NSObjectFlag t) : base (t) { }

		public virtual NSTextAttachmentCell AttachmentCell { get; set; }
		public virtual NSFileWrapper FileWrapper { get; set; }
	}

	public partial class NSTextAttachmentCell : NSCell
	{
		public NSTextAttachmentCell () { }
		public NSTextAttachmentCell (IntPtr handle) : base (handle) { }
		public NSTextAttachmentCell (NSCoder coder) : base (coder) { }
		protected NSTextAttachmentCell (NSObjectFlag t) : base (t) { }
		public NSTextAttachmentCell (NSImage image) : base (image) { }

		public virtual CGPoint CellBaselineOffset { get { return CGPoint.Empty; } }
	}
}
