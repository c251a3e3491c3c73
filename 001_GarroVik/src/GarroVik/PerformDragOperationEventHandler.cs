/*
 * Handler that takes a table view and drag info and returns a bool.
 */
using AppKit;

namespace GarroVik
{
    public delegate bool PerformDragOperationEventHandler(NSTableView tableView, NSDraggingInfo sender);
}
