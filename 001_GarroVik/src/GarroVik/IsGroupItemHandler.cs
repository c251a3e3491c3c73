/*
 * Predicate over a table view and a row index that returns a bool.
 */
using AppKit;

namespace GarroVik
{
    public delegate bool IsGroupItemHandler(NSTableView tableView, int row);
}
