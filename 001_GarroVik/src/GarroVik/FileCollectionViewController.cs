/*
 * Supplies a collection view with a delegate, a data source and an item class. The delegate lets
 * every drag start and every drop be accepted as a copy, but its write and accept callbacks only
 * return true and move no data. The data source serves a fixed object array as a single section,
 * and the item class is registered with the Objective-C runtime.
 */
using System;
using System.Timers;
using GarroVik;
using AppKit;
using AVKit;
using CoreGraphics;
using Foundation;


namespace GarroVik
{
    public class FileCollectionViewDelegate : NSCollectionViewDelegate
    {
        NSCollectionView _collectionView;
        public FileCollectionViewDelegate(NSCollectionView collectionView)
        {
            _collectionView = collectionView;
        }

        /// <summary>
        /// Both AcceptDrop overloads report success without reading the dragging pasteboard.
        /// </summary>
        public override bool AcceptDrop(NSCollectionView collectionView, NSDraggingInfo draggingInfo, nint index, NSCollectionViewDropOperation dropOperation)
		{
            return true;
		}

		public override bool AcceptDrop(NSCollectionView collectionView, NSDraggingInfo draggingInfo, NSIndexPath indexPath, NSCollectionViewDropOperation dropOperation)
		{
			return true;
		}

		public override INSPasteboardWriting PasteboardWriterForItem(NSCollectionView collectionView, nuint index)
		{
			return base.PasteboardWriterForItem(collectionView, index);
		}

		/// <summary>
		/// Both WriteItems overloads report success without putting anything on the pasteboard.
		/// </summary>
		public override bool WriteItems(NSCollectionView collectionView, NSSet indexPaths, NSPasteboard pasteboard)
		{
			return true;

		}

		public override bool WriteItems(NSCollectionView collectionView, NSIndexSet indexes, NSPasteboard toPasteboard)
		{
			return true;
		}

		public override bool CanDragItems(NSCollectionView collectionView, NSSet indexPaths, NSEvent theEvent)
		{
			return true;
		}

		public override bool CanDragItems(NSCollectionView collectionView, NSIndexSet indexes, NSEvent evt)
		{
            return true;
		}

		/// <summary>
		/// Always offers Copy and leaves dropIndex and dropOperation as given.
		/// </summary>
		public override NSDragOperation ValidateDrop(NSCollectionView collectionView, NSDraggingInfo draggingInfo, ref nint dropIndex, ref NSCollectionViewDropOperation dropOperation)
		{
            return NSDragOperation.Copy;
		}

        

    }

	public class FileCollectionViewDataSource : NSCollectionViewDataSource
	{
        public NSObject[] Items { get; set; }
        public FileCollectionViewDataSource(NSObject[] items)
		{
            Items = items;
		}

        /// <summary>
        /// Makes an item with the "FileCollectionViewItem" identifier and sets its
        /// RepresentedObject to Items at indexPath.Item. The section is ignored, since there is
        /// only one.
        /// </summary>
        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            var item = collectionView.MakeItem("FileCollectionViewItem", indexPath);
            if (item != null)
            {
                item.RepresentedObject = Items[(int)indexPath.Item];
            }
            return item;
		}

        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            return (nint)Items.Length;
        }

        public override nint GetNumberOfSections(NSCollectionView collectionView)
        {
            return 1;
        }

        public override NSView GetView(NSCollectionView collectionView, NSString kind, NSIndexPath indexPath)
        {
            return base.GetView(collectionView, kind, indexPath);
        }
    }

	/// <summary>
	/// Register exposes the class to the Objective-C runtime under "FileCollectionItem". The IntPtr
	/// constructor is the one the runtime uses to wrap an existing native instance.
	/// </summary>
	[Register("FileCollectionItem")]
	public class FileCollectionItem : NSCollectionViewItem
    {
        public FileCollectionItem() 
        { 
        }
        public FileCollectionItem(IntPtr handle) : base(handle)
        { }
    }



}
