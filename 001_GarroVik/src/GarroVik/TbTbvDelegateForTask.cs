/*
 * A table delegate that supplies each row's view from a TaskTransferViewController, created on
 * first request and cached on the TaskInfo. It also reuses row views by row-number identifier.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
namespace GarroVik
{
    public class tbTbvDelegateForTask : NSTableViewDelegate
    {
        public EventHandler ButtonClick;

        public tbTbvDelegateForTask()
        {

        }
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var dataSource = tableView.DataSource as tbTbvDataSourceForTask;
            // Assumes the table's data source is a tbTbvDataSourceForTask; a new controller gets
            // ButtonClick as its Activated handler.
            var trans = dataSource.Items[(int)row];
            if (trans.ViewController == null)
            {
                TaskTransferViewController tvc = new TaskTransferViewController(trans);
                tvc.Activated = ButtonClick;
                trans.ViewController = tvc;
                return tvc.View;
            }
            else
            {
                return trans.ViewController.View;
            }
        }

        public override NSTableRowView CoreGetRowView(NSTableView tableView, nint row)
        {
            // Looks up the row view by the row number as a string: row 3 uses "3", and a new
            // TBTableRowView gets that identifier when none exists.
            NSView rowView = tableView.MakeView("" + row, this);
            if (rowView == null)
            {
                rowView = new TBTableRowView();
                rowView.Identifier = "" + row;
            }
            return (NSTableRowView)rowView;
        }

        public override bool SelectionShouldChange(NSTableView tableView)
        {
            tableView.NeedsDisplay = true;
            return true;
        }
    }
}
