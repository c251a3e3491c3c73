// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's browsers. Column 0 holds the children of the
// delegate's root item, each next column the children of the row selected in the one before.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSBrowser : NSControl
	{
		public NSBrowser () { }
		public NSBrowser (CGRect frameRect) : base (frameRect) { }
		public NSBrowser (IntPtr handle) : base (handle) { }
		public NSBrowser (NSCoder coder) : base (coder) { }
		protected NSBrowser (NSObjectFlag t) : base (t) { }

		readonly List<nint> selectedRows = new List<nint> ();

		public virtual NSBrowserDelegate Delegate { get; set; }

		public virtual nint LastColumn { get { return selectedRows.Count; } }

		public virtual nint SelectedColumn ()
		{
			for (int column = selectedRows.Count - 1; column >= 0; column--)
				if (selectedRows [column] >= 0)
					return column;
			return -1;
		}

		public virtual nint SelectedRow (nint column)
		{
			return column >= 0 && column < selectedRows.Count ? selectedRows [(int)column] : -1;
		}

		public virtual void SelectRow (nint row, nint column)
		{
			while (selectedRows.Count > column)
				selectedRows.RemoveAt (selectedRows.Count - 1);
			while (selectedRows.Count < column)
				selectedRows.Add (-1);
			selectedRows.Add (row);
		}

		public virtual NSIndexSet SelectedRowIndexes (nint column)
		{
			nint row = SelectedRow (column);
			return row < 0 ? new NSIndexSet () : NSIndexSet.FromIndex (row);
		}

		public virtual void SelectRowIndexes (NSIndexSet indexes, nint column)
		{
			SelectRow (indexes.Count == 0 ? -1 : (nint)(long)(ulong)indexes.FirstIndex, column);
		}

		// The item whose children the column lists: the root for column 0, else the row selected
		// in the column before.
		public virtual NSObject ParentForItems (nint column)
		{
			if (column <= 0)
				return Delegate == null ? null : Delegate.RootItemForBrowser (this);
			return GetItem (SelectedRow (column - 1), column - 1);
		}

		public virtual NSObject GetItem (nint row, nint column)
		{
			if (Delegate == null || row < 0 || column < 0 || column > LastColumn)
				return null;
			var parent = ParentForItems (column);
			if (row >= Delegate.CountChildren (this, parent))
				return null;
			return Delegate.GetChild (this, row, parent);
		}

		public virtual void LoadColumnZero ()
		{
			selectedRows.Clear ();
		}

		public virtual void ReloadColumn (nint column)
		{
			if (Delegate != null && column >= 0 && column < selectedRows.Count && selectedRows [(int)column] >= Delegate.CountChildren (this, ParentForItems (column)))
				selectedRows [(int)column] = -1;
		}

		public event EventHandler DoubleClick;

		// Nothing clicks: no row or column was clicked.
		public virtual nint ClickedRow () { return -1; }

		public virtual nint ClickedColumn () { return -1; }

		public virtual NSObject CellPrototype { get; set; }

		public virtual void SetDraggingSourceOperationMask (NSDragOperation mask, bool isLocal) { }

		public virtual void ScrollRowToVisible (nint row, nint column) { }

		public void RaiseDoubleClick ()
		{
			if (DoubleClick != null)
				DoubleClick (this, EventArgs.Empty);
		}
	}

	public partial class NSBrowserDelegate : NSObject
	{
		public NSBrowserDelegate () { }
		public NSBrowserDelegate (IntPtr handle) : base (handle) { }
		protected NSBrowserDelegate (NSObjectFlag t) : base (t) { }

		public virtual NSObject RootItemForBrowser (NSBrowser browser) { return null; }
		public virtual nint CountChildren (NSBrowser browser, NSObject item) { return 0; }
		public virtual NSObject GetChild (NSBrowser browser, nint index, NSObject item) { return null; }
		public virtual bool IsLeafItem (NSBrowser browser, NSObject item) { return true; }
		public virtual NSObject ObjectValueForItem (NSBrowser browser, NSObject item) { return null; }
		public virtual void WillDisplayCell (NSBrowser sender, NSObject cell, nint row, nint column) { }
		public virtual nint RowsInColumn (NSBrowser sender, nint column) { return 0; }
		public virtual nfloat RowHeight (NSBrowser browser, nint row, nint columnIndex) { return 17; }
		public virtual bool IsColumnValid (NSBrowser sender, nint column) { return true; }
		public virtual NSViewController PreviewViewControllerForLeafItem (NSBrowser browser, NSObject item) { return null; }
		public virtual NSIndexSet SelectionIndexesForProposedSelection (NSBrowser browser, NSIndexSet proposedSelectionIndexes, nint inColumn) { return proposedSelectionIndexes; }
		public virtual NSDragOperation ValidateDrop (NSBrowser browser, NSDraggingInfo info, ref nint row, ref nint column, ref NSBrowserDropOperation dropOperation) { return NSDragOperation.None; }
		public virtual bool AcceptDrop (NSBrowser browser, NSDraggingInfo info, nint row, nint column, NSBrowserDropOperation dropOperation) { return false; }
		public virtual bool WriteRowsWithIndexesToPasteboard (NSBrowser browser, NSIndexSet rowIndexes, nint column, NSPasteboard pasteboard) { return false; }
		public virtual string [] PromisedFilesDroppedAtDestination (NSBrowser browser, NSUrl dropDestination, NSIndexSet rowIndexes, nint column) { return new string [0]; }
	}

	public enum NSBrowserDropOperation : ulong
	{
		On,
		Above,
	}
}
