/*
 * Paints a table row's background: the base background first, then a translucent blue fill when
 * the table reports this row as selected, then a light grey one-unit line along one edge. The row
 * index is fixed when the view is built.
 */
using AppKit;

namespace GarroVik
{
    using CoreAnimation;
    using CoreGraphics;
    using Foundation;
    using ObjCRuntime;
    using System.Drawing;

    public class tbTableRowView : NSTableRowView
    {
        private int _intRow = -1;
        private NSColor _fillColor = NSColor.Blue; // default

        public tbTableRowView(int row)
            : base()
        {
            this._intRow = row;
            this._fillColor = tbCommon.NSColorFromRgb(41, 105, 170, 0.2f);
        }

        public override void DrawBackground(CGRect dirtyRect)
        {
            base.DrawBackground(dirtyRect);

            NSTableView tempWork = this.Superview as NSTableView;
            if (tempWork.IsRowSelected(this._intRow))
            {
                this._fillColor.SetFill();
                NSBezierPath.FillRect(this.Bounds);
            }


            NSColor.FromDeviceRgba(0.85f, 0.85f, 0.85f, 1.0f).Set();
            // With a row height of 20, the line runs from y 19 to 20, the edge farthest from
            // Bounds.Y.
            NSGraphics.RectFill(new CGRect(this.Bounds.X, this.Bounds.Y + this.Bounds.Height - 1, this.Bounds.Width, 1));
        }
    }
}
