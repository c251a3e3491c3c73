using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// One mark drawn on a screenshot (tbScreenshotImageView): a square, a circle or an arrow from
    /// the first point to the last, a pen stroke through all its points, or a text at the first
    /// point, in its colour and pen width (font size for a text).
    /// </summary>
    public class ScreenshotImageDrawItem
    {
        public ScreenshotImageDrawItemTypeEnum DrawType { get; set; }
        public NSColor Color { get; set; }
        public DrawPenWidthEnum PenLineWidth { get; set; }
        public int FontSize { get; set; }
        public string Text { get; set; }
        public List<CGPoint> Points { get; } = new List<CGPoint>();

        /// <summary>
        /// The rectangle the first and last points span.
        /// </summary>
        public CGRect Bounds
        {
            get
            {
                if (Points.Count == 0)
                    return CGRect.Empty;
                var first = Points[0];
                var last = Points[Points.Count - 1];
                return new CGRect((nfloat)Math.Min(first.X, last.X), (nfloat)Math.Min(first.Y, last.Y), (nfloat)Math.Abs(last.X - first.X), (nfloat)Math.Abs(last.Y - first.Y));
            }
        }
    }
}
