/*
 * Supplies the row views and cell views for a table of nearby-transfer items, reading each row's
 * item from a TBTableViewDataSourceForNearbyTransfer attached to the table. CoreGetRowView reuses
 * or builds a TBTableRowView keyed by the item's Identify value and resets it with a bottom line
 * drawn. GetViewForItem fills the "name_col" cell's subviews with the item's file name, formatted
 * size, type icon and a button wired to Activated. Both methods return null when the data source
 * is absent or of another type, or the row is past its Count, and log exceptions as warnings
 * instead of throwing.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Linq;
namespace GarroVik
{
    /// <summary>
    /// tbTableView için delege sınıfımızdır.
    /// </summary>
    public class tbTableViewDelegateForNearbyTransfer : tbTableViewDelegate
    {
        #region Constructor

        /// <summary>
        /// tbTableViewDelegateForNearbyTransfer class constructor.
        /// </summary>
        /// <param name="tableView">The NSTableView baglanacagi</param>
        public tbTableViewDelegateForNearbyTransfer(NSTableView tableView)
        {
            _tableView = tableView;
        }

        #endregion
        #region Public Methods

        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            NSView	result = null;
            try
            {
                // With no data source there is no item to size the row from, so no custom row view
                // is made.
                if(tableView.DataSource == null){
                    return null;
                }
                TBTableViewDataSourceForNearbyTransfer ds = tableView.DataSource as TBTableViewDataSourceForNearbyTransfer;
                // The row must lie inside both the item list and the table's own row count; for
                // example, row 5 with Count 5 returns null.
                if(ds == null || row >= ds.Count || row >= tableView.RowCount){
                    return null;
                }
                string identify = ds.Items[(int)row].Identify;
                TBTableRowView rowview = null;
                // Reuse is keyed by the item's Identify value, so rows with different identifiers
                // get separate pooled views.
                result = tableView.MakeView(identify,tableView);
                if(result == null){
                    // When nothing can be reused, a fresh row view is built; the identifier
                    // assigned below lets later MakeView calls hand it back.
                    rowview = new TBTableRowView();
                    result = rowview;
                }
                else{
                    rowview = result as TBTableRowView;
                }
                // Reset clears whatever the reused view kept from the row it last showed, before
                // the bottom line is switched on.
                rowview.Reset();
                rowview.DrawBottomLine = true;
                result.Identifier = identify;
            }
            catch(Exception ex)
            {
                // Failures are only logged, so one bad item costs just its row view rather than
                // the whole table.
                Log.Warning(ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
            }
            if(result == null){
                return null;
            }
            // Only a TBTableRowView is handed back; any other view type yields null.
            return result as TBTableRowView;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            NSTableCellView cellv = null; 
            try
            {
                // Cells are chosen by column identifier, so a column without one gets no view.
                if(tableColumn == null || tableColumn.Identifier == null){
                    return null;
                }
                TBTableViewDataSourceForNearbyTransfer ds = tableView.DataSource as TBTableViewDataSourceForNearbyTransfer;
                if(ds == null || row >= ds.Count){
                    return null;
                }
                // The pool releases temporary Objective-C objects made while filling the cell when
                // the block ends.
                using (var pool = new NSAutoreleasePool()) {
                    TaskInfo p = ds.Items[(int)row];
                    cellv = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                    if(cellv != null ){
                        string fileName = p.FileName;
                        bool isDirectory = p.IsDirectory;
                        // Only "name_col" is filled; a cell for any other column is returned as
                        // MakeView gave it.
                        switch (tableColumn.Identifier) {
                            case "name_col":
                                foreach (var v in cellv.Subviews) {
                                    // Subviews without an identifier keep their current state.
                                    if(v.Identifier.IsNotEmpty()){
                                        switch(v.Identifier){
                                            case "name":
                                                v.Hidden = false;
                                                ((tbILabel)v).NormalTextColor = ThemeColor.Black;
                                                ((tbILabel)v).StringValue = fileName;
                                                break;
                                            case "size":
                                                v.Hidden = false;
                                                ((tbILabel)v).NormalTextColor = ThemeColor.GrayTextColor;
                                                ((tbILabel)v).StringValue = FileHelper.FormatFileSize(p.FileSize);
                                                break;
                                            case "icon":
                                                {
                                                    v.Hidden = false;
                                                    NSImageView icon_iv = v as NSImageView;
                                                    // The icon comes from the file name's extension,
                                                    // with the directory flag telling folders apart from
                                                    // files.
                                                    icon_iv.Image = fileName.GetExtensionImage(isDirectory);
                                                }
                                                break;
                                            case "move_button":
                                                if(v.IsEqualOrSubclassOf<NSButton>()){
                                                    var iv = v as NSButton;
                                                    // Removing before adding leaves exactly one
                                                    // subscription even when a reused cell passes
                                                    // through here again, so one click runs Activated
                                                    // once.
                                                    iv.Activated -= Activated;
                                                    iv.Activated += Activated;
                                                    iv.ToolTip = "FileTrans_Nearby_FindinFinder_Tip".LocalString();
                                                    iv.Image = NSImage_Extension.LocalImage("ic_finder");
                                                }else{
                                                    // A "move_button" that is not a button is skipped
                                                    // and keeps its visibility.
                                                    continue;
                                                }
                                                break;
                                            default:
                                                // Any other identified subview is hidden, so
                                                // leftovers from a reused cell don't show.
                                                v.Hidden = true;
                                                break;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The cell is still returned after an error, filled only as far as the loop got.
                Log.Warning(ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }
            return cellv;
        }

        #endregion
    }
}
