using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A separator line: the view is filled with LineColor.
    /// </summary>
    [Register("tbLine")]
    public class tbLine : NSBox
    {
        NSColor _lineColor = ThemeColor.LineColor;

        public tbLine()
        {
        }

        public tbLine(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbLine(NSCoder coder) : base(coder)
        {
        }

        public NSColor LineColor
        {
            get { return _lineColor; }
            set
            {
                _lineColor = value;
                NeedsDisplay = true;
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            if (LineColor == null)
                return;
            LineColor.SetFill();
            NSBezierPath.FillRect(Bounds);
        }
    }
}
