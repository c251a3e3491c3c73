// Stand-in for Apple's frameworks (Xamarin.Mac): members the file manager's screens call that the other stand-in files do not hold yet.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSBrowser
	{
		public event EventHandler DoubleClick;

		// Nothing clicks: no row or column was clicked.
		public virtual nint ClickedRow () { return -1; }

		public virtual nint ClickedColumn () { return -1; }

		public virtual NSObject CellPrototype { get; set; }

		public virtual void SetDraggingSourceOperationMask (NSDragOperation mask, bool isLocal) { }

		public virtual void ScrollRowToVisible (nint row, nint column) { }

		// The item whose children the column lists: the root for column 0, else the row selected
		// in the column before.
		public virtual NSObject ParentForItems (nint column)
		{
			if (column <= 0)
				return Delegate == null ? null : Delegate.RootItemForBrowser (this);
			return GetItem (SelectedRow (column - 1), column - 1);
		}

		public void RaiseDoubleClick ()
		{
			if (DoubleClick != null)
				DoubleClick (this, EventArgs.Empty);
		}
	}

	public partial class NSCell
	{
		public virtual string Identifier { get; set; }
	}

	public partial class NSTableView
	{
		public virtual void SetDraggingSourceOperationMask (NSDragOperation mask, bool isLocal) { }
	}

	public partial class NSOutlineView
	{
		// Found by walking the data source from the top: null for a top-level item.
		public virtual NSObject GetParent (NSObject item)
		{
			return DataSource == null ? null : FindParent (null, item);
		}

		NSObject FindParent (NSObject parent, NSObject item)
		{
			nint count = DataSource.GetChildrenCount (this, parent);
			for (nint i = 0; i < count; i++) {
				var child = DataSource.GetChild (this, i, parent);
				if (child == null)
					continue;
				if (child.Equals (item))
					return parent;
				if (DataSource.ItemExpandable (this, child)) {
					var found = FindParent (child, item);
					if (found != null)
						return found;
				}
			}
			return null;
		}
	}

	public partial class NSMenuItem
	{
		public NSMenuItem (string title, EventHandler handler) : this (title, string.Empty, handler) { }
	}

	public partial class NSAlert
	{
		public virtual NSPanel Window { get; } = new NSPanel ();
	}

	public interface INSPasteboardWriting
	{
	}

	public partial class NSCollectionViewDelegate
	{
		public virtual INSPasteboardWriting PasteboardWriterForItem (NSCollectionView collectionView, nuint index) { return null; }
	}
}
