/*
 * Acts as the table delegate for a file-transfer list whose data source is a
 * TBTableViewDataSourceForFileTrans. It builds row views and per-column cell views from each
 * AirFileTransItem, and it hooks the Retry, Delete and Check buttons in reused cells up to its own
 * events. AppKit selection changes are passed on as SelectionChanged, carrying the previous and
 * the new row. Two flags, _isReloadData and _isLoadRowView, hold back SelectionChanged while
 * ReloadData or GetViewForItem select the rows of checked items in code. The UpdateRowView
 * overloads fetch existing cell views and hand each of their subviews to UpdateRowColumnSubView,
 * so callers can refresh parts of a row without a full reload.
 */
using System;
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
    public class FileTransTableViewDelegate : NSTableViewDelegate
    {
        private NSTableView _tableView;
        private bool _isReloadData;
        /// <summary>
        /// Row that was selected just before the current change, recorded in SelectionShouldChange;
        /// -1 until the first change.
        /// </summary>
        private nint _oldSelectedRow = -1;
        private bool _isLoadRowView;
        /// <summary>
        /// The button events are raised with the clicked button as sender; the delegate does not
        /// resolve which item the button belongs to.
        /// </summary>
        public event EventHandler RetryClick;
        public event EventHandler DeleteClick;
        public event EventHandler CheckClick;
        public event UpdateRowColumnSubViewHandler UpdateRowColumnSubView;
        public event EventHandler<ShouldSelectRowEventArg> SelectionChanged;
        /// <summary>
        /// Besides storing the table, this turns off its focus ring; the caller still has to assign
        /// this object as the table's delegate.
        /// </summary>
        public FileTransTableViewDelegate(NSTableView tableView)
        {
            _tableView = tableView;
            _tableView.FocusRingType = NSFocusRingType.None;
        }
        /// <summary>
        /// _isReloadData stays true for the reload and the reselection, so the SelectRow calls
        /// below do not raise SelectionChanged. Selection is extended rather than replaced, so
        /// every checked item that has a row ends up selected.
        /// </summary>
        public void ReloadData()
        {
            _isReloadData = true;
            _tableView.ReloadData();
            var source = _tableView.DataSource as TBTableViewDataSourceForFileTrans;
            if (source is not null)
            {
                foreach (var item in source.Items)
                {
                    if (item.IsChecked)
                    {
                        // IndexOf returns the first matching position, and the bound check skips
                        // items that have no row in the table yet.
                        var row = source.Items.IndexOf(item);
                        if (row != -1 && row < _tableView.RowCount)
                        {
                            _tableView.SelectRow(row, true);
                        }
                    }
                }
            }
            _isReloadData = false;
        }
        /// <summary>
        /// Always allows the change; it only remembers the outgoing row so SelectionDidChange can
        /// report both ends.
        /// </summary>
        public override bool SelectionShouldChange(NSTableView tableView)
        {
            _oldSelectedRow = tableView.SelectedRow;
            return true;
        }
        /// <summary>
        /// SelectedRow is -1 when the change leaves nothing selected, so handlers can get -1 as the
        /// new row.
        /// </summary>
        public override void SelectionDidChange(NSNotification notification)
        {
            if (_isReloadData)
            {
                return;
            }
            if (_isLoadRowView)
            {
                return;
            }
            var selectedRow = ((NSTableView)notification.Object).SelectedRow;
            SelectionChanged?.Invoke(_tableView, new ShouldSelectRowEventArg(notification, _oldSelectedRow, selectedRow));
        }
        /// <summary>
        /// Reuses a row view registered under the item's Identifier, or makes a TBTableRowView with
        /// a bottom line and no group background. It returns null when there is no data source or
        /// when the row lies past the item list.
        /// </summary>
        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            if (tableView.DataSource is null)
            {
                return null;
            }
            var source = tableView.DataSource as TBTableViewDataSourceForFileTrans;
            if (row >= source.Items.Count)
            {
                return null;
            }
            var identifier = source.Items[(int)row].Identifier;
            var view = tableView.MakeView(identifier, tableView);
            if (view is null)
            {
                view = new TBTableRowView
                {
                    Identifier = identifier,
                    AllowsDrawGroupBackground = false,
                    DrawBottomLine = true,
                };
            }
            return view as NSTableRowView;
        }
        /// <summary>
        /// _isLoadRowView is set for the whole call, so selecting checked rows here does not raise
        /// SelectionChanged. The finally block clears it on every path, including the early return
        /// and an exception. An exception is logged, and the view built so far, possibly null, is
        /// returned.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            NSTableCellView view = null;
            try
            {
                _isLoadRowView = true;
                var source = tableView.DataSource as TBTableViewDataSourceForFileTrans;
                if (row >= source.Items.Count)
                {
                    return null;
                }
                var item = source.Items[(int)row];
                // Read before this call selects anything, so the progress bar gets the selection
                // state the row had on entry.
                var selected = tableView.IsRowSelected(row);
                // Cells are reused by column identifier; an identifier matching no case below
                // returns the reused cell unchanged.
                view = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                if (view is not null)
                {
                    switch (tableColumn.Identifier)
                    {
                        case "nameColumn":
                            view.TextField.StringValue = item.Target.Name;
                            view.ImageView.Image = item.Target.Name.GetExtensionImage(item.Target.IsDirectory);
                            var imgTransTypeForName = view.GetSubViewForIdentifier("operate_type") as NSImageView;
                            if (imgTransTypeForName is not null)
                            {
                                if (item.TransType == FileTransTypeEnum.Upload)
                                {
                                    imgTransTypeForName.Image = NSImage_Extension.LocalImage("icon_files_upload.png");
                                }
                                else
                                {
                                    imgTransTypeForName.Image = NSImage_Extension.LocalImage("icon_files_download.png");
                                }
                            }
                            var checkBtn = view.GetSubViewForIdentifier("check") as NSButton;
                            if (checkBtn is not null)
                            {
                                // Removing before adding keeps a reused cell from piling up
                                // several copies of the same handler, which would raise CheckClick
                                // more than once per click.
                                checkBtn.Activated -= CheckClick;
                                checkBtn.Activated += CheckClick;
                                // The checkbox mirrors item.IsChecked, and a checked item also
                                // gets its row added to the selection.
                                checkBtn.State = item.IsChecked ? NSCellStateValue.On : NSCellStateValue.Off;
                                if (item.IsChecked)
                                {
                                    tableView.SelectRow(row, true);
                                }
                            }
                            break;
                        case "sizeColumn":
                            view.TextField.StringValue = FileHelper.FormatFileSize(item.TotalFileSize);
                            var lblSize = view.GetSubViewForIdentifier("size") as tbILabel;
                            if (lblSize is not null)
                            {
                                lblSize.NormalTextColor = ThemeColor.LightGrayTextColor;
                            }
                            break;
                        case "progressColumn":
                            var lblProgress = view.GetSubViewForIdentifier("progress_tip") as tbILabel;
                            if (lblProgress is not null)
                            {
                                lblProgress.NormalTextColor = ThemeColor.GrayTextColor;
                                // Wait and Stop show fixed tips, Fail shows the tip for its
                                // transfer direction, and Running shows item.Speed. Start clears
                                // the text only for items without a Parent; other Start items keep
                                // whatever text the reused cell already had. All remaining states
                                // clear the text.
                                if (item.TaskState == AirFileTaskStateEnum.Wait)
                                {
                                    lblProgress.StringValue = "File_TransItem_Wait_Tip".LocalString();
                                }
                                else if (item.TaskState == AirFileTaskStateEnum.Stop)
                                {
                                    lblProgress.StringValue = "File_TransItem_Stop_Tip".LocalString();
                                }
                                else if (item.TaskState == AirFileTaskStateEnum.Fail)
                                {
                                    if (item.TransType == FileTransTypeEnum.Upload)
                                    {
                                        lblProgress.StringValue = "File_Fail_Upload".LocalString();
                                    }
                                    else
                                    {
                                        lblProgress.StringValue = "Transfer_Fail_Download".LocalString();
                                    }
                                }
                                else if (item.TaskState == AirFileTaskStateEnum.Start)
                                {
                                    if (item.Parent is null)
                                    {
                                        lblProgress.StringValue = "";
                                    }
                                }
                                else if (item.TaskState == AirFileTaskStateEnum.Running)
                                {
                                    lblProgress.StringValue = item.Speed;
                                }
                                else
                                {
                                    lblProgress.StringValue = "";
                                }
                            }
                            var progressBar = view.GetSubViewForIdentifier("progress") as tbProgressbarImageView;
                            if (progressBar is not null)
                            {
                                progressBar.SelectedBackGroundColor = ThemeColor.White;
                                progressBar.BackGroundColor = ThemeColor.Gainsboro;
                                progressBar.ProgressColor = ThemeColor.LimeGreen;
                                // Selected rows draw the bar over a white background instead of
                                // gainsboro.
                                progressBar.ProgressValue = item.ProgressValue;
                                progressBar.IsSelected = selected;
                            }
                            break;
                        case "operateColumn":
                            var retryBtn = view.GetSubViewForIdentifier("retry_button") as NSButton;
                            var deleteBtn = view.GetSubViewForIdentifier("delete_button") as NSButton;
                            if (retryBtn is not null)
                            {
                                retryBtn.Activated -= RetryClick;
                                retryBtn.Activated += RetryClick;
                                // The action code is stored on the button itself: Fail sets 2,
                                // Stop sets 0, and Wait or Running set 1. Any other state keeps
                                // the image, tooltip and code the reused button had before.
                                var actionCodeButton = retryBtn.ToObject<tbActionCodeButton>();
                                switch (item.TaskState)
                                {
                                    case AirFileTaskStateEnum.Fail:
                                        retryBtn.Image = NSImage_Extension.LocalImage("dgv_restart.png");
                                        retryBtn.ToolTip = "Common_Retry".LocalString();
                                        actionCodeButton.ActionCode = 2;
                                        break;
                                    case AirFileTaskStateEnum.Stop:
                                        retryBtn.Image = NSImage_Extension.LocalImage("dgv_start.png");
                                        retryBtn.ToolTip = "File_StartTrans_Tip".LocalString();
                                        actionCodeButton.ActionCode = 0;
                                        break;
                                    case AirFileTaskStateEnum.Wait:
                                    case AirFileTaskStateEnum.Running:
                                        retryBtn.Image = NSImage_Extension.LocalImage("dgv_stop.png");
                                        retryBtn.ToolTip = "File_StopTrans_Tip".LocalString();
                                        actionCodeButton.ActionCode = 1;
                                        break;
                                }
                            }
                            if (deleteBtn is not null)
                            {
                                deleteBtn.Image = NSImage_Extension.LocalImage("dgv_delete.png");
                                deleteBtn.ToolTip = "File_DeleteTrans_Tip".LocalString();
                                deleteBtn.Activated -= DeleteClick;
                                deleteBtn.Activated += DeleteClick;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "GetViewForItem");
            }
            finally
            {
                _isLoadRowView = false;
            }
            return view;
        }
        /// <summary>
        /// Lays out the visible siblings of subView side by side, each as wide as subView with 4
        /// points between them. If subView is hidden the row is centered as one button, otherwise
        /// as two. Example: a 100-point superview with 24-point buttons and subView visible gives
        /// start (100 - 52) / 2 = 24, so the buttons sit at x = 24 and x = 52; with subView hidden
        /// the one visible button sits at x = 38.
        /// </summary>
        public void RefreshOperateColumn(AirFileTransItem transItem, NSView subView, string fromModule)
        {
            var isHideOperateButton = subView.Hidden;
            var operateButtonWidth = subView.Frame.Width;
            nfloat startLocationX = 0;
            if (isHideOperateButton)
            {
                startLocationX = (subView.Superview.Frame.Width - operateButtonWidth) / 2;
            }
            else
            {
                startLocationX = (subView.Superview.Frame.Width - (operateButtonWidth * 2 + 4)) / 2;
            }
            foreach (var btn in subView.Superview.Subviews)
            {
                if (!btn.Hidden)
                {
                    btn.Frame = new CoreGraphics.CGRect(startLocationX, btn.Frame.Top, btn.Frame.Width, btn.Frame.Height);
                    startLocationX = startLocationX + operateButtonWidth + 4;
                }
            }
        }
        /// <summary>
        /// columnIdentifier may list several identifiers separated by commas, and each one is
        /// looked up among the table's columns in order. column keeps its last match across
        /// identifiers, so only identifiers that come before any match are skipped.
        /// </summary>
        public void UpdateRowView(NSObject item, nint row, string columnIdentifier)
        {
            if (row >= _tableView.RowCount)
            {
                return;
            }
            nint column = -1;
            var columns = _tableView.TableColumns();
            var arrCID = columnIdentifier.Split(new char[] { ',' }, StringSplitOptions.None);
            for (int iCol = 0; iCol < arrCID.Length; iCol++)
            {
                for (var i = 0; i < columns.Length; i++)
                {
                    if (columns[i].Identifier.Compare(arrCID[iCol]))
                    {
                        column = i;
                        break;
                    }
                }
                if (column == -1)
                {
                    continue;
                }
                // Passing true makes the table build the cell view if it has none loaded; each
                // subview of the cell is then handed to UpdateRowColumnSubView along with the item
                // and the row.
                var view = _tableView.GetView(column, row, true);
                if (view is not null)
                {
                    foreach (NSView subView1 in view.Subviews)
                    {
                        UpdateRowColumnSubView?.Invoke(_tableView, item, subView1, row);
                    }
                }
            }
        }
        /// <summary>
        /// Same refresh as the overload above, but for a column index the caller already knows.
        /// </summary>
        public void UpdateRowView(NSObject item, nint row, nint column)
        {
            if (row >= _tableView.RowCount)
            {
                return;
            }
            var view = _tableView.GetView(column, row, true);
            if (view is not null)
            {
                foreach (NSView subView1 in view.Subviews)
                {
                    UpdateRowColumnSubView?.Invoke(_tableView, item, subView1, row);
                }
            }
        }
    }
}
