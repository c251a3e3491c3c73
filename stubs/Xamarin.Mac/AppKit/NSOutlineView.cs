// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's outline views. The rows are the data
// source's items, with the children of expanded items below them; the delegate gives the views.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSOutlineView : NSTableView
	{
		public NSOutlineView () { }
		public NSOutlineView (CGRect frameRect) : base (frameRect) { }
		public NSOutlineView (IntPtr handle) : base (handle) { }
		public NSOutlineView (NSCoder coder) : base (coder) { }
		protected NSOutlineView (NSObjectFlag t) : base (t) { }

		readonly HashSet<NSObject> expanded = new HashSet<NSObject> ();
		List<NSObject> rows;

		public new virtual NSOutlineViewDataSource DataSource { get; set; }
		public new virtual NSOutlineViewDelegate Delegate { get; set; }

		List<NSObject> Rows {
			get {
				if (rows == null) {
					rows = new List<NSObject> ();
					AddChildren (null);
				}
				return rows;
			}
		}

		void AddChildren (NSObject item)
		{
			if (DataSource == null)
				return;
			nint count = DataSource.GetChildrenCount (this, item);
			for (nint i = 0; i < count; i++) {
				var child = DataSource.GetChild (this, i, item);
				rows.Add (child);
				if (child != null && expanded.Contains (child))
					AddChildren (child);
			}
		}

		public override void ReloadData ()
		{
			rows = null;
			base.ReloadData ();
		}

		public virtual void ReloadItem (NSObject item, bool reloadChildren)
		{
			ReloadData ();
		}

		public virtual void ReloadItem (NSObject item)
		{
			ReloadData ();
		}

		public virtual void ExpandItem (NSObject item, bool expandChildren)
		{
			if (item == null || DataSource == null || !DataSource.ItemExpandable (this, item))
				return;
			if (expanded.Add (item)) {
				if (Delegate != null)
					Delegate.ItemWillExpand (ItemNotification ("NSOutlineViewItemWillExpandNotification", item));
				ReloadData ();
				if (Delegate != null)
					Delegate.ItemDidExpand (ItemNotification ("NSOutlineViewItemDidExpandNotification", item));
			}
			if (expandChildren) {
				nint count = DataSource.GetChildrenCount (this, item);
				for (nint i = 0; i < count; i++)
					ExpandItem (DataSource.GetChild (this, i, item), true);
			}
		}

		public virtual void ExpandItem (NSObject item)
		{
			ExpandItem (item, false);
		}

		public virtual void CollapseItem (NSObject item)
		{
			if (item == null || !expanded.Remove (item))
				return;
			ReloadData ();
			if (Delegate != null)
				Delegate.ItemDidCollapse (ItemNotification ("NSOutlineViewItemDidCollapseNotification", item));
		}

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

		// As AppKit does, the item is in the user info under "NSObject".
		NSNotification ItemNotification (string name, NSObject item)
		{
			var userInfo = new NSMutableDictionary ();
			userInfo.Add (new NSString ("NSObject"), item);
			return NSNotification.FromName (name, this, userInfo);
		}

		public virtual nint RowForItem (NSObject item)
		{
			return item == null ? -1 : Rows.IndexOf (item);
		}

		public virtual NSObject ItemAtRow (nint row)
		{
			return row < 0 || row >= Rows.Count ? null : Rows [(int)row];
		}

		internal override nint RowCountCore () { return Rows.Count; }

		internal override NSView ViewCore (NSTableColumn tableColumn, nint row)
		{
			return Delegate == null ? null : Delegate.GetView (this, tableColumn, ItemAtRow (row));
		}

		internal override NSTableRowView RowViewCore (nint row)
		{
			return Delegate == null ? null : Delegate.RowViewForItem (this, ItemAtRow (row));
		}

		internal override bool ShouldSelectRow (nint row)
		{
			return Delegate == null || Delegate.ShouldSelectItem (this, ItemAtRow (row));
		}

		internal override void SelectionDidChangeCore (NSNotification notification)
		{
			if (Delegate != null)
				Delegate.SelectionDidChange (notification);
		}
	}

	public partial class NSOutlineViewDataSource : NSObject
	{
		public NSOutlineViewDataSource () { }
		public NSOutlineViewDataSource (IntPtr handle) : base (handle) { }
		protected NSOutlineViewDataSource (NSObjectFlag t) : base (t) { }

		public virtual nint GetChildrenCount (NSOutlineView outlineView, NSObject item) { return 0; }
		public virtual NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item) { return null; }
		public virtual bool ItemExpandable (NSOutlineView outlineView, NSObject item) { return false; }
		public virtual NSDragOperation ValidateDrop (NSOutlineView outlineView, NSDraggingInfo info, NSObject item, nint index) { return NSDragOperation.None; }
		public virtual bool AcceptDrop (NSOutlineView outlineView, NSDraggingInfo info, NSObject item, nint index) { return false; }
		public virtual bool OutlineViewwriteItemstoPasteboard (NSOutlineView outlineView, NSArray items, NSPasteboard pboard) { return false; }
		public virtual string [] FilesDropped (NSOutlineView outlineView, NSUrl dropDestination, NSArray items) { return new string [0]; }
	}

	public partial class NSOutlineViewDelegate : NSObject
	{
		public NSOutlineViewDelegate () { }
		public NSOutlineViewDelegate (IntPtr handle) : base (handle) { }
		protected NSOutlineViewDelegate (NSObjectFlag t) : base (t) { }

		public virtual NSView GetView (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) { return null; }
		public virtual NSTableRowView RowViewForItem (NSOutlineView outlineView, NSObject item) { return null; }
		public virtual bool ShouldSelectItem (NSOutlineView outlineView, NSObject item) { return true; }
		public virtual bool ShouldShowOutlineCell (NSOutlineView outlineView, NSObject item) { return true; }
		public virtual void DidClickTableColumn (NSOutlineView outlineView, NSTableColumn tableColumn) { }
		public virtual void SelectionDidChange (NSNotification notification) { }
		public virtual void ItemWillExpand (NSNotification notification) { }
		public virtual void ItemDidExpand (NSNotification notification) { }
		public virtual void ItemDidCollapse (NSNotification notification) { }
	}
}
