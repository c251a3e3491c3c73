/*
 * Handler that returns an NSDragOperation for a drag over an NSTableView.
 */
using AppKit;

namespace GarroVik
{
    public delegate NSDragOperation DraggingUpdatedEventHandler(NSTableView tableView, NSDraggingInfo sender);
}
