/*
 * Declares the callback type used when a table view accepts a drop.
 */
using AppKit;

namespace GarroVik
{
    public delegate void AcceptDropDelegateForTableView(NSTableView tableView, NSDraggingInfo info);
}
