/*
 * Handler that returns an NSTableRowView for a table view and a row index.
 */
using AppKit;

namespace GarroVik
{
    public delegate NSTableRowView GetCoreGetRowViewHandler(NSTableView tableView, int row);
}
