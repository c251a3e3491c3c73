using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Tb table view delegate.
    /// </summary>
    public class tbTableViewDelegate : NSTableViewDelegate
    {
        #region Event

        /// <summary>
        /// Occurs when get table view cell event
        /// </summary>
        public event GetTableCellViewForItemHandler GetTableCellViewForItem;

        /// <summary>
        /// Occurs when get core get row event.
        /// </summary>
        public event GetCoreGetRowViewHandler GetCoreGetRowView;

        /// <summary>
        /// Occurs when is group item event.
        /// </summary>
        public event IsGroupItemHandler IsGroupItem;

        public event GetRowHeightHandler GetHeightForRow;

        /// <summary>
        /// 目前這個沒作用！
        /// </summary>
        public EventHandler Activated;

        public EventHandler RefreshDevice;

        /// <summary>
        /// Occurs when selection did change event.
        /// </summary>
        public EventHandler<ShouldSelectRowEventArg> SelectionDidChangeEvent;

        /// <summary>
        /// Occurs when selection should change event.
        /// </summary>
        public EventHandler<ShouldSelectRowEventArg> SelectionShouldChangeEvent;

        /// <summary>
        /// Occurs when should select row event.
        /// </summary>
        public EventHandler<ShouldSelectRowEventArg> ShouldSelectRowEvent;

        #endregion

        /// <summary>
        /// tb的table
        /// </summary>
        protected NSTableView _tableView;

        /// <summary>
        /// Gets or sets a value indicating whether designated allows column sort.
        /// </summary>
        public bool AllowsColumnSort { get; set; } = true;

        /// <summary>
        /// 上一個被選取的列
        /// </summary>
        nint _oldSelectedRow = -1;

        /// <summary>
        /// 分類高度
        /// </summary>
        nfloat _groupRowHeight = 20;

        /// <summary>
        /// 分類高度
        /// </summary>
        public nfloat GroupRowHeight
        {
            get { return _groupRowHeight; }
            set { _groupRowHeight = value; }
        }

        private bool _allowsSelection = true;

        /// <summary>
        /// Gets or sets a value indicating whether designated allows delegate selection.
        /// </summary>
        public bool AllowsSelection
        {
            get { return _allowsSelection; }
            set { _allowsSelection = value; }
        }

        /// <summary>
        /// Contructor
        /// </summary>
        public tbTableViewDelegate()
        {
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="tableView">Table view.</param>
        public tbTableViewDelegate(NSTableView tableView)
        {
            this._tableView = tableView;
            _tableView.FocusRingType = NSFocusRingType.None;
        }

        public tbTableViewDelegate(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange) : this(tableView)
        {
            this._tableView = tableView;
            SelectionDidChangeEvent = selectionDidChange;
        }

        public tbTableViewDelegate(NSTableView tableView, EventHandler<ShouldSelectRowEventArg> selectionDidChange, EventHandler<ShouldSelectRowEventArg> selectionShouldChange) : this(tableView)
        {
            this._tableView = tableView;
            SelectionDidChangeEvent = selectionDidChange;
            SelectionShouldChangeEvent = selectionShouldChange;
        }

        /// <summary>
        /// Ons the select row.
        /// </summary>
        /// <param name="row">Row.</param>
        public void OnSelectRow(nint row)
        {
			var is_group = false;
			// The current selection is read before anything changes so the event can report it as
			// the old row.
			var oldValue = this._tableView.SelectedRow;

			// The guard only rejects rows past RowCount, so a row equal to RowCount or a negative
			// row still goes on to the selection calls.
			if(row > this._tableView.RowCount)
				return;
			
			if(IsGroupItem != null)
			{
				is_group = IsGroupItem(this._tableView, (int) row);
			}

			// Group rows are never selected or scrolled to, yet ShouldSelectRowEvent below still
			// fires for them with is_group set.
			if(! is_group)
			{
				this._tableView.SelectRow(row, false);
				this._tableView.ScrollRowToVisible(row);
			}

			if(ShouldSelectRowEvent != null)
				ShouldSelectRowEvent(this._tableView,  new ShouldSelectRowEventArg(oldValue, row, is_group));
        }

        /// <summary>
        /// 取得目前高度
        /// </summary>
        /// <returns>The row height.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="row">Row.</param>
        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            // Group rows take GroupRowHeight even when GetHeightForRow is set, so the group check
            // has to come first.
            if(IsGroupItem != null && IsGroupItem(tableView, (int)row))
            {
                return GroupRowHeight;
            }

            if(GetHeightForRow != null)
            {
                // Without a height handler, every row that is not a group row uses the table's own
                // RowHeight.
                return (nfloat) GetHeightForRow(tableView, (int) row);
            }

            return tableView.RowHeight;
        }

        /// <summary>
        /// Determines if is group row the specified tableView row.
        /// </summary>
        /// <returns><c>true</c> if is group row the specified tableView row; otherwise, <c>false</c>.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="row">Row.</param>
        public override bool IsGroupRow(NSTableView tableView, nint row)
        {
            // AppKit never sees a group row here; group rows are told apart only through
            // IsGroupItem, which drives selection and height.
            return false;
        }

        /// <summary>
        /// 判斷是否可以選取此資料列
        /// </summary>
        /// <returns><c>true</c>, if select row was shoulded, <c>false</c> otherwise.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="row">Row.</param>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            var isGroup = false;

            if (IsGroupItem != null)
            {
                isGroup = IsGroupItem(tableView, (int)row);
            }

            // The event fires before the answer is known, so subscribers also hear about rows that
            // end up refused, group rows included.
            if (ShouldSelectRowEvent != null)
                ShouldSelectRowEvent(tableView, new ShouldSelectRowEventArg(tableView.SelectedRow, row, isGroup));

            if (isGroup)
                return false;

            // Rows that are not group rows follow AllowsSelection; group rows are refused whatever
            // it holds.
            return AllowsSelection;
        }

        /// <summary>
        /// 判斷資料列是否可以改變
        /// </summary>
        /// <returns><c>true</c>, if change was selectioned, <c>false</c> otherwise.</returns>
        /// <param name="tableView">Table view.</param>
        public override bool SelectionShouldChange(NSTableView tableView)
        {
            // The row selected at this moment is kept so SelectionDidChange can report it as the
            // previous row.
            _oldSelectedRow = tableView.SelectedRow;

            return true;
        }

        /// <summary>
        /// 資料列已經改變
        /// </summary>
        /// <param name="notification">Notification.</param>
        public override void SelectionDidChange(NSNotification notification)
        {
            // The new row is read from the table that sent the notification, while the event is
            // raised with _tableView as sender.
            var selectionRow = ((NSTableView)notification.Object).SelectedRow;

            if (SelectionDidChangeEvent != null)
                SelectionDidChangeEvent(this._tableView, new ShouldSelectRowEventArg(notification, _oldSelectedRow, selectionRow));
        }

        /// <summary>
        /// 取得每一個新 cell
        /// </summary>
        /// <returns>The core get row view.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="row">Row.</param>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            // A row of -1 gets no row view and the handler is never asked for it.
            if (row == -1)
                return null;

            if (GetCoreGetRowView != null)
            {
                return GetCoreGetRowView(tableView, (int)row);
            }

            // Returning null leaves the table to build its default row view.
            return null;
        }

        /// <summary>
        /// 取得新的資料列
        /// </summary>
        /// <returns>The view for item.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="tableColumn">Table column.</param>
        /// <param name="row">Row.</param>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (row == -1)
                return null;

            if (GetTableCellViewForItem != null)
            {
                return GetTableCellViewForItem(tableView, tableColumn, (int)row);
            }

            return null;
        }

        /// <summary>
        /// 取得 Sort Mode
        /// </summary>
        /// <returns>The sort mode.</returns>
        /// <param name="tableColumn">Table column.</param>
        public SortMode_Enum GetSortMode(NSTableColumn tableColumn, string sortField)
        {
            var retSortMode = SortMode_Enum.Asc;
            // The key joins the column identifier and field, for example "name|LastName", so two
            // fields under one column keep separate sort state.
            string sortKey = $"{ tableColumn.Identifier}|{ sortField}";

            // With a TBTableHeaderCell the mode flips from the cell's own SortAscending; other
            // header cells use the table's current sort descriptor.
            if (tableColumn.HeaderCell.IsEqualOrSubclassOf<TBTableHeaderCell>())
            {
                if (((TBTableHeaderCell)tableColumn.HeaderCell).SortAscending == true)
                {
                    retSortMode = SortMode_Enum.Desc;
                }
                else
                {
                    retSortMode = SortMode_Enum.Asc;
                }
            }
            else
            {
                // A new column or field, or no sort yet, starts ascending; only a repeat click on
                // the same key|field flips the direction.
                if (_tableView.SortDescriptors.Length == 0 || !_tableView.SortDescriptors[0].Key.Compare(sortKey))
                {
                    retSortMode = SortMode_Enum.Asc;
                }
                else
                {
                    if (_tableView.SortDescriptors[0].Ascending)
                    {
                        retSortMode = SortMode_Enum.Desc;
                    }
                    else
                    {
                        retSortMode = SortMode_Enum.Asc;
                    }
                }
            }

            // The descriptor stores the mode just chosen, so the next call on the same key sees it
            // and flips it again.
            tableColumn.SortDescriptorPrototype = new NSSortDescriptor(sortKey, retSortMode == SortMode_Enum.Asc ? true : false);

            // Replacing the table's descriptors with this single one keeps only one sort key
            // active at a time.
            _tableView.SortDescriptors = new NSSortDescriptor[]{ tableColumn.SortDescriptorPrototype};

            return retSortMode;
        }
    }
}
