/*
 * Handler that returns the NSView for a given table view, column and row.
 */
using AppKit;

namespace GarroVik
{
    public delegate NSView GetTableCellViewForItemHandler(NSTableView tableView, NSTableColumn tableColumn, int row);
}
