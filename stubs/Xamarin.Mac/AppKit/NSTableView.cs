// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's table views. The table asks its data source
// for the rows and its delegate for the views, as AppKit does; selection is kept as a set of rows.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSTableView : NSControl
	{
		public NSTableView () { }
		public NSTableView (CGRect frameRect) : base (frameRect) { }
		public NSTableView (IntPtr handle) : base (handle) { }
		public NSTableView (NSCoder coder) : base (coder) { }
		protected NSTableView (NSObjectFlag t) : base (t) { }

		readonly List<NSTableColumn> columns = new List<NSTableColumn> ();
		readonly SortedSet<nint> selectedRows = new SortedSet<nint> ();
		readonly Dictionary<nint, NSTableRowView> rowViews = new Dictionary<nint, NSTableRowView> ();
		readonly Dictionary<Tuple<nint, nint>, NSView> cellViews = new Dictionary<Tuple<nint, nint>, NSView> ();

		// The prototype cell views that the nib holds, by identifier: each call makes a new one.
		internal readonly Dictionary<string, Func<NSView>> Prototypes = new Dictionary<string, Func<NSView>> ();

		public virtual INSTableViewDataSource DataSource { get; set; }
		public virtual INSTableViewDelegate Delegate { get; set; }
		public virtual nfloat RowHeight { get; set; } = 17;
		public virtual NSColor BackgroundColor { get; set; }
		public virtual NSTableHeaderView HeaderView { get; set; }
		public virtual bool AllowsEmptySelection { get; set; } = true;
		public virtual bool AllowsMultipleSelection { get; set; }
		public virtual nint ClickedRow { get; set; } = -1;
		public virtual nint ClickedColumn { get; set; } = -1;
		public virtual NSSortDescriptor [] SortDescriptors { get; set; } = new NSSortDescriptor [0];

		public event EventHandler DoubleClick;

		public virtual nint RowCount {
			get { return RowCountCore (); }
		}

		public virtual nint ColumnCount { get { return columns.Count; } }

		public virtual NSTableColumn [] TableColumns () { return columns.ToArray (); }

		public virtual void AddColumn (NSTableColumn tableColumn)
		{
			columns.Add (tableColumn);
			tableColumn.TableView = this;
		}

		public virtual void ReloadData ()
		{
			rowViews.Clear ();
			cellViews.Clear ();
			nint count = RowCount;
			selectedRows.RemoveWhere (r => r >= count);
		}

		public virtual void ReloadData (NSIndexSet rowIndexes, NSIndexSet columnIndexes)
		{
			foreach (var index in rowIndexes) {
				nint row = (nint)(long)(ulong)index;
				rowViews.Remove (row);
				foreach (var key in cellViews.Keys.Where (k => k.Item2 == row).ToList ())
					cellViews.Remove (key);
			}
		}

		public virtual nint SelectedRow {
			get { return selectedRows.Count == 0 ? -1 : selectedRows.Min; }
		}

		public virtual bool IsRowSelected (nint row) { return selectedRows.Contains (row); }

		public virtual NSIndexSet SelectedRows {
			get { return NSIndexSet.FromArray (selectedRows.Select (r => (nuint)(ulong)(long)r).ToArray ()); }
		}

		public virtual void SelectRow (nint row, bool byExtendingSelection)
		{
			if (row < 0 || row >= RowCount || !ShouldSelectRow (row))
				return;
			if (!byExtendingSelection)
				selectedRows.Clear ();
			selectedRows.Add (row);
			SelectionDidChange ();
		}

		public virtual void DeselectRow (nint row)
		{
			if (selectedRows.Remove (row))
				SelectionDidChange ();
		}

		public virtual void DeselectAll (NSObject sender)
		{
			if (selectedRows.Count == 0)
				return;
			selectedRows.Clear ();
			SelectionDidChange ();
		}

		public virtual void SelectAll (NSObject sender)
		{
			for (nint row = 0; row < RowCount; row++)
				selectedRows.Add (row);
			SelectionDidChange ();
		}

		public virtual void ScrollRowToVisible (nint row) { }

		public virtual void SetDraggingSourceOperationMask (NSDragOperation mask, bool isLocal) { }

		// The data source has already dropped the rows: the table forgets their views and the
		// selection moves up with the rows below them. Nothing is animated.
		public virtual void RemoveRows (NSIndexSet indexes, NSTableViewAnimation withAnimation)
		{
			var removed = indexes.Select (i => (nint)(long)(ulong)i).ToList ();
			var kept = selectedRows.Where (r => !removed.Contains (r)).Select (r => r - removed.Count (x => x < r)).ToList ();
			selectedRows.Clear ();
			selectedRows.UnionWith (kept);
			rowViews.Clear ();
			cellViews.Clear ();
		}

		public virtual NSView MakeView (string identifier, NSObject owner)
		{
			Func<NSView> prototype;
			if (identifier != null && Prototypes.TryGetValue (identifier, out prototype))
				return prototype ();
			if (!columns.Any (c => c.Identifier == identifier))
				return null;
			// A cell view as the nib has it for the column: a text field and an image view.
			var view = new NSTableCellView { Identifier = identifier, TextField = new NSTextField (), ImageView = new NSImageView () };
			view.AddSubview (view.ImageView);
			view.AddSubview (view.TextField);
			return view;
		}

		public virtual NSView GetView (nint column, nint row, bool makeIfNecessary)
		{
			var key = Tuple.Create (column, row);
			NSView view;
			if (cellViews.TryGetValue (key, out view) || !makeIfNecessary || row < 0 || row >= RowCount)
				return view;
			view = ViewCore (column >= 0 && column < columns.Count ? columns [(int)column] : null, row);
			if (view != null)
				cellViews [key] = view;
			return view;
		}

		public virtual NSTableRowView GetRowView (nint row, bool makeIfNecessary)
		{
			NSTableRowView view;
			if (rowViews.TryGetValue (row, out view) || !makeIfNecessary || row < 0 || row >= RowCount)
				return view;
			rowViews [row] = RowViewCore (row) ?? new NSTableRowView ();
			return rowViews [row];
		}

		// The row of a row or cell view, or of a view inside one.
		public virtual nint RowForView (NSView view)
		{
			for (; view != null; view = view.Superview) {
				foreach (var pair in rowViews)
					if (pair.Value == view)
						return pair.Key;
				foreach (var pair in cellViews)
					if (pair.Value == view)
						return pair.Key.Item2;
			}
			return -1;
		}

		public virtual nint GetRow (CGPoint point)
		{
			if (RowHeight <= 0 || point.Y < 0)
				return -1;
			nint row = (nint)(point.Y / RowHeight);
			return row < RowCount ? row : -1;
		}

		public virtual nint GetColumn (CGPoint point)
		{
			return columns.Count == 0 || point.X < 0 ? -1 : 0;
		}

		void SelectionDidChange ()
		{
			SelectionDidChangeCore (NSNotification.FromName ("NSTableViewSelectionDidChangeNotification", this));
		}

		// What the table asks of its data source and delegate; an outline view asks its own.
		internal virtual nint RowCountCore ()
		{
			var dataSource = DataSource as NSTableViewDataSource;
			return dataSource == null ? 0 : dataSource.GetRowCount (this);
		}

		internal virtual NSView ViewCore (NSTableColumn tableColumn, nint row)
		{
			var tableDelegate = Delegate as NSTableViewDelegate;
			return tableDelegate == null ? null : tableDelegate.GetViewForItem (this, tableColumn, row);
		}

		internal virtual NSTableRowView RowViewCore (nint row)
		{
			var tableDelegate = Delegate as NSTableViewDelegate;
			return tableDelegate == null ? null : tableDelegate.CoreGetRowView (this, row);
		}

		internal virtual bool ShouldSelectRow (nint row)
		{
			var tableDelegate = Delegate as NSTableViewDelegate;
			return tableDelegate == null || (tableDelegate.SelectionShouldChange (this) && tableDelegate.ShouldSelectRow (this, row));
		}

		internal virtual void SelectionDidChangeCore (NSNotification notification)
		{
			if (Delegate is NSTableViewDelegate)
				((NSTableViewDelegate)Delegate).SelectionDidChange (notification);
		}
	}

	public interface INSTableViewDataSource
	{
	}

	public interface INSTableViewDelegate
	{
	}

	// The optional members of the delegate protocol, reached through the interface.
	public static partial class NSTableViewDelegate_Extensions
	{
		public static void DidClickTableColumn (this INSTableViewDelegate This, NSTableView tableView, NSTableColumn tableColumn)
		{
			var tableDelegate = This as NSTableViewDelegate;
			if (tableDelegate != null)
				tableDelegate.DidClickTableColumn (tableView, tableColumn);
		}
	}

	public partial class NSTableViewDelegate : NSObject, INSTableViewDelegate
	{
		public NSTableViewDelegate () { }
		public NSTableViewDelegate (IntPtr handle) : base (handle) { }
		protected NSTableViewDelegate (NSObjectFlag t) : base (t) { }

		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) { return null; }
		public virtual NSTableRowView CoreGetRowView (NSTableView tableView, nint row) { return null; }
		public virtual nfloat GetRowHeight (NSTableView tableView, nint row) { return tableView.RowHeight; }
		public virtual bool IsGroupRow (NSTableView tableView, nint row) { return false; }
		public virtual bool ShouldSelectRow (NSTableView tableView, nint row) { return true; }
		public virtual bool SelectionShouldChange (NSTableView tableView) { return true; }
		public virtual void SelectionDidChange (NSNotification notification) { }
		public virtual void DidClickTableColumn (NSTableView tableView, NSTableColumn tableColumn) { }
		public virtual void WillDisplayCell (NSTableView tableView, NSObject cell, NSTableColumn tableColumn, nint row) { }
		public virtual bool ShouldEditTableColumn (NSTableView tableView, NSTableColumn tableColumn, nint row) { return true; }
	}

	public partial class NSTableViewDataSource : NSObject, INSTableViewDataSource
	{
		public NSTableViewDataSource () { }
		public NSTableViewDataSource (IntPtr handle) : base (handle) { }
		protected NSTableViewDataSource (NSObjectFlag t) : base (t) { }

		public virtual nint GetRowCount (NSTableView tableView) { return 0; }
		public virtual NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row) { return null; }
		public virtual NSDragOperation ValidateDrop (NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) { return NSDragOperation.None; }
		public virtual bool AcceptDrop (NSTableView tableView, NSDraggingInfo info, nint row, NSTableViewDropOperation dropOperation) { return false; }
	}

	[Flags]
	public enum NSTableViewAnimation : ulong
	{
		None = 0,
		Fade = 1,
		Gap = 2,
		SlideUp = 0x10,
		SlideDown = 0x20,
		SlideLeft = 0x30,
		SlideRight = 0x40,
	}

	public enum NSTableViewDropOperation : ulong
	{
		On,
		Above,
	}
}
