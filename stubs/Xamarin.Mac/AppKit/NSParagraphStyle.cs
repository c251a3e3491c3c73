// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's paragraph styles. They keep what is set.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSParagraphStyle : NSObject
	{
		public NSParagraphStyle () { }
		public NSParagraphStyle (IntPtr handle) : base (handle) { }
		public NSParagraphStyle (NSCoder coder) : base (coder) { }
		protected NSParagraphStyle (NSObjectFlag t) : base (t) { }

		public static NSParagraphStyle DefaultParagraphStyle { get { return new NSParagraphStyle (); } }

		public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
		public virtual NSLineBreakMode LineBreakMode { get; set; }
		public virtual nfloat LineSpacing { get; set; }
		public virtual nfloat ParagraphSpacing { get; set; }
		public virtual nfloat HeadIndent { get; set; }
		public virtual nfloat MinimumLineHeight { get; set; }
		public virtual nfloat MaximumLineHeight { get; set; }

		public override NSObject MutableCopy ()
		{
			return new NSMutableParagraphStyle {
				Alignment = Alignment,
				LineBreakMode = LineBreakMode,
				LineSpacing = LineSpacing,
				ParagraphSpacing = ParagraphSpacing,
				HeadIndent = HeadIndent,
				MinimumLineHeight = MinimumLineHeight,
				MaximumLineHeight = MaximumLineHeight,
			};
		}
	}

	public partial class NSMutableParagraphStyle : NSParagraphStyle
	{
		public NSMutableParagraphStyle () { }
		public NSMutableParagraphStyle (IntPtr handle) : base (handle) { }
		public NSMutableParagraphStyle (NSCoder coder) : base (coder) { }
		protected NSMutableParagraphStyle (NSObjectFlag t) : base (t) { }
	}

	public enum NSLineBreakMode : ulong
	{
		ByWordWrapping,
		CharWrapping,
		Clipping,
		TruncatingHead,
		TruncatingTail,
		TruncatingMiddle,
	}
}
