/*
 * Table delegate for a device-info list whose items are either group rows or label/value rows.
 * CoreGetRowView supplies a TBTableRowView for each row, reused under the item's Index as
 * identifier, reset and given a white custom background and its group flag. GetViewForItem fills
 * only the "name" column: group rows show just a separator line, and other rows show title, icon
 * and value. Both read items from a TBTableViewDataSourceForDeviceInfo and return null for any
 * other data source or an out-of-range row. Exceptions are logged as warnings and swallowed.
 */
using System;
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
    public class tbTableViewDelegateForDeviceInfo : tbTableViewDelegate
    {
        public tbTableViewDelegateForDeviceInfo (NSTableView tableView) : base (tableView)
        {
        }

        public override NSTableRowView CoreGetRowView (NSTableView tableView, nint row)
        {
            NSView rowView = null;
            try {
                if (tableView.DataSource == null) {
                    return null;
                }
                var tiws = tableView.DataSource as TBTableViewDataSourceForDeviceInfo;
                // The row is checked against both the data source's Count and the table's
                // RowCount; exceeding either bound gives no row view.
                if (tiws == null || row >= tiws.Count || row >= tableView.RowCount) {
                    return null;
                }
                var item = tiws.Items[(int)row];
                var id = item.Index;
                TBTableRowView webRowView = null;
                // The item's Index is the reuse identifier, so MakeView can only return a view
                // registered or recycled under that identifier. Otherwise a new row view is built.
                rowView = tableView.MakeView (id, tableView);
                if (rowView == null) {
                    webRowView = new TBTableRowView ();
                    rowView = webRowView;
                } else {
                    webRowView = rowView as TBTableRowView;
                }
                // Reset runs before the row's own settings, so those settings are applied last.
                webRowView.Reset ();
                webRowView.AllowsDrawGroupBackground = false;
                webRowView.IsCustomRow = true;
                webRowView.CustomBackgroudColor = ThemeColor.White;
                ((TBTableRowView)rowView).IsGroupRow = item.IsGroup;
                (((TBTableRowView)rowView)).Identifier = id;
            } catch (Exception ex) {
                Log.Warning (ex, "tbTableViewDelegateForDevicesEx.CoreGetRowView");
            }
            return rowView == null ? null : rowView as TBTableRowView;
        }

        public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (tableColumn == null || tableColumn.Identifier == null) {
                return null;
            }
            NSTableCellView cellView = null;
            try {
                var csi = tableView.DataSource as TBTableViewDataSourceForDeviceInfo;
                if (csi == null || row >= csi.Count) {
                    return null;
                }
                // The autorelease pool drains native temporaries created while filling the cell
                // when the block ends.
                using (var pool = new NSAutoreleasePool ()) {
                    var dev = csi.Items[(int)row];
                    cellView = tableView.MakeView (tableColumn.Identifier, tableView) as NSTableCellView;
                    if (cellView != null) {
                        // Only the "name" column is populated; cells of other columns are returned
                        // as MakeView produced them.
                        switch (tableColumn.Identifier) {
                        case "name":
                            foreach (var subView in cellView.Subviews) {
                                // Subviews without an identifier are left untouched. Those with an
                                // unrecognised identifier fall through the switch and are hidden.
                                if (subView.Identifier.IsNotEmpty()) {
                                    switch (subView.Identifier) {
                                    case "title":
                                        subView.Hidden = dev.IsGroup;
                                        var tf = subView.ToObject<NSTextField>();
                                        tf.StringValue = dev.Title;
                                        tf.TextColor = ThemeColor.BlackTextColor;
                                        continue;
                                    case "icon":
                                        subView.Hidden = dev.IsGroup;
                                        var imgView = subView.ToObject<NSImageView>();
                                        imgView.Image = NSImage_Extension.LocalImage ("pic_point.png");
                                        continue;
                                    case "value":
                                    
                                        subView.Hidden = dev.IsGroup;
                                        var tf2 = subView.ToObject<NSTextField>();
                                        tf2.StringValue = dev.Value;
                                        tf2.TextColor = ThemeColor.GrayTextColor;
                                        continue;
                                    case "line":
                                        // The separator line is the inverse of the other subviews:
                                        // it is visible only on group rows, so a group row shows
                                        // just the line.
                                        subView.Hidden = !dev.IsGroup;
                                        continue;
                                    }
                                    subView.Hidden = true;
                                }
                            }
                            break;
                        }

                    }
                }
            } catch (Exception ex) {
                Log.Warning (ex, "TBTableViewDelegateForDevicesEx.GetViewForItem");
            }
            // Returns the cell even if filling it threw part-way, and null when MakeView produced
            // no NSTableCellView.
            return cellView;
        }
    }
}
