/*
 * Handler that returns an NSDragOperation for a drag update over a table view.
 */
using AppKit;

namespace GarroVik
{
	public delegate NSDragOperation DraggingUpdatedEventHandler(NSTableView tableView, NSDraggingInfo sender);
}
