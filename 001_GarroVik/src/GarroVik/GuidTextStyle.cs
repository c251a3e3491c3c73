using System;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// The text, font size and colour of a line of a guide tip (GuidTipController.ShowTip). An
    /// empty text hides the line.
    /// </summary>
    public class GuidTextStyle
    {
        public string Text { get; set; }
        public float Size { get; set; } = 13f;
        public NSColor Color { get; set; } = ThemeColor.White;

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Text); }
        }
    }
}
