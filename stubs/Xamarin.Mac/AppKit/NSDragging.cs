// Stand-in for Apple's frameworks (Xamarin.Mac): dragging. Nothing is dragged here; a dragging
// info holds its pasteboard and place.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	[Flags]
	public enum NSDragOperation : ulong
	{
		None = 0,
		Copy = 1,
		Link = 2,
		Generic = 4,
		Private = 8,
		Move = 16,
		Delete = 32,
		AllObsolete = 15,
		All = ulong.MaxValue,
	}

	public partial class NSDraggingInfo : NSObject
	{
		public virtual NSPasteboard DraggingPasteboard { get; set; }
		public virtual CGPoint DraggingLocation { get; set; }
		public virtual NSObject DraggingSource { get; set; }
		public virtual NSDragOperation DraggingSourceOperationMask { get; set; }
	}
}
