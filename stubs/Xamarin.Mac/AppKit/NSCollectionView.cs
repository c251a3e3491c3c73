// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's collection views and their items. Setting
// Content makes an item for each object (NewItemForRepresentedObject: a copy of the item prototype,
// whose view the nib makes anew) and puts the items' views, in rows of MaxItemSize, in place of the
// old ones. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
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

		NSObject [] content = new NSObject [0];
		readonly List<NSCollectionViewItem> items = new List<NSCollectionViewItem> ();

		public virtual NSObject [] Content {
			get { return content; }
			set {
				content = value ?? new NSObject [0];
				foreach (var item in items)
					item.View.RemoveFromSuperview ();
				items.Clear ();
				items.AddRange (content.Select (NewItemForRepresentedObject));
				for (int i = 0; i < items.Count; i++) {
					var size = MaxItemSize.Width > 0 ? MaxItemSize : items [i].View.Frame.Size;
					int columns = Math.Max (1, (int)(Frame.Width / size.Width));
					items [i].View.Frame = new CGRect (i % columns * size.Width, i / columns * size.Height, size.Width, size.Height);
					AddSubview (items [i].View);
				}
			}
		}

		public virtual NSCollectionViewItem ItemAtIndex (nint index)
		{
			return items [(int)index];
		}

		public virtual NSCollectionViewItem ItemPrototype { get; set; }
		public virtual CGSize MaxItemSize { get; set; }
		public virtual CGSize MinItemSize { get; set; }
		public virtual bool Selectable { get; set; }
		public virtual NSIndexSet SelectionIndexes { get; set; } = new NSIndexSet ();
		public virtual NSCollectionViewDelegate Delegate { get; set; }
		public virtual NSCollectionViewDataSource DataSource { get; set; }

		public virtual NSCollectionViewItem NewItemForRepresentedObject (NSObject obj)
		{
			var item = new NSCollectionViewItem { RepresentedObject = obj };
			if (ItemPrototype != null && ItemPrototype.MakeView != null)
				item.View = ItemPrototype.MakeView ();
			return item;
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

		// The prototype's view as the nib holds it, made anew for each copy.
		internal Func<NSView> MakeView;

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
