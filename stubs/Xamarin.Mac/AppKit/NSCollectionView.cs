// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's collection views and their items. Content
// keeps the represented objects; nothing is laid out.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSCollectionView : NSView
	{
		public NSCollectionView () { }
		public NSCollectionView (CGRect frameRect) : base (frameRect) { }
		public NSCollectionView (IntPtr handle) : base (handle) { }
		public NSCollectionView (NSCoder coder) : base (coder) { }
		protected NSCollectionView (NSObjectFlag t) : base (t) { }

		public virtual NSObject [] Content { get; set; } = new NSObject [0];
		public virtual CGSize MaxItemSize { get; set; }
		public virtual CGSize MinItemSize { get; set; }
		public virtual bool Selectable { get; set; }
		public virtual NSIndexSet SelectionIndexes { get; set; } = new NSIndexSet ();
		public virtual NSCollectionViewDelegate Delegate { get; set; }
		public virtual NSCollectionViewDataSource DataSource { get; set; }

		public virtual NSCollectionViewItem NewItemForRepresentedObject (NSObject obj)
		{
			return new NSCollectionViewItem { RepresentedObject = obj };
		}

		public virtual NSCollectionViewItem MakeItem (string identifier, NSIndexPath indexPath)
		{
			return new NSCollectionViewItem ();
		}
	}

	public partial class NSCollectionViewItem : NSViewController
	{
		public NSCollectionViewItem () { }
		public NSCollectionViewItem (IntPtr handle) : base (handle) { }
		public NSCollectionViewItem (NSCoder coder) : base (coder) { }
		protected NSCollectionViewItem (NSObjectFlag t) : base (t) { }

		public new virtual NSObject RepresentedObject { get; set; }
		public virtual NSImageView ImageView { get; set; }
		public virtual NSTextField TextField { get; set; }
	}

	public partial class NSCollectionViewDelegate : NSObject
	{
		public NSCollectionViewDelegate () { }
		public NSCollectionViewDelegate (IntPtr handle) : base (handle) { }
		protected NSCollectionViewDelegate (NSObjectFlag t) : base (t) { }

		public virtual bool CanDragItems (NSCollectionView collectionView, NSIndexSet indexes, NSEvent evt) { return false; }
		public virtual bool CanDragItems (NSCollectionView collectionView, NSSet indexPaths, NSEvent theEvent) { return false; }
		public virtual bool WriteItems (NSCollectionView collectionView, NSIndexSet indexes, NSPasteboard toPasteboard) { return false; }
		public virtual bool WriteItems (NSCollectionView collectionView, NSSet indexPaths, NSPasteboard pasteboard) { return false; }
		public virtual NSDragOperation ValidateDrop (NSCollectionView collectionView, NSDraggingInfo draggingInfo, ref nint dropIndex, ref NSCollectionViewDropOperation dropOperation) { return NSDragOperation.None; }
		public virtual bool AcceptDrop (NSCollectionView collectionView, NSDraggingInfo draggingInfo, nint index, NSCollectionViewDropOperation dropOperation) { return false; }
		public virtual bool AcceptDrop (NSCollectionView collectionView, NSDraggingInfo draggingInfo, NSIndexPath indexPath, NSCollectionViewDropOperation dropOperation) { return false; }
		public virtual INSPasteboardWriting PasteboardWriterForItem (NSCollectionView collectionView, nuint index) { return null; }
	}

	public partial class NSCollectionViewDataSource : NSObject
	{
		public NSCollectionViewDataSource () { }
		public NSCollectionViewDataSource (IntPtr handle) : base (handle) { }
		protected NSCollectionViewDataSource (NSObjectFlag t) : base (t) { }

		public virtual nint GetNumberOfSections (NSCollectionView collectionView) { return 1; }
		public virtual nint GetNumberofItems (NSCollectionView collectionView, nint section) { return 0; }
		public virtual NSCollectionViewItem GetItem (NSCollectionView collectionView, NSIndexPath indexPath) { return null; }
		public virtual NSView GetView (NSCollectionView collectionView, NSString kind, NSIndexPath indexPath) { return null; }
	}

	public enum NSCollectionViewDropOperation : long
	{
		On,
		Before,
	}
}
