using AppKit;

namespace GarroVik
{
    /// <summary>
    /// One mark drawn on the mirrored screen (square, pen line, arrow, circle or text) with the
    /// style it was drawn in; selecting it shows that style in the drawing tools.
    /// </summary>
    public class ScreenshotImageDrawItem
    {
        public ScreenshotImageDrawItemTypeEnum DrawType { get; set; }

        public NSColor Color { get; set; }

        public DrawPenWidthEnum PenLineWidth { get; set; }

        public int FontSize { get; set; }
    }
}
