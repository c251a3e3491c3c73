/*
 * Handler that returns a bool for a drag operation performed on a table view.
 */
using AppKit;

namespace GarroVik
{
	public delegate bool PerformDragOperationEventHandler(NSTableView tableView, NSDraggingInfo sender);
}
