using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public static class GuiHelper
    {
        /// <summary>
        /// The attributes to draw a text with: its font, colour, alignment and line break mode.
        /// </summary>
        public static NSMutableDictionary CreateTextAttribute(NSFont font, NSColor color, NSTextAlignment alignment, NSLineBreakMode lineBreakMode)
        {
            NSMutableDictionary dict = new NSMutableDictionary();
            NSMutableParagraphStyle style = new NSMutableParagraphStyle();
            style.Alignment = alignment;
            style.LineBreakMode = lineBreakMode;
            dict.SetValueForKey(font, NSAttributedString.FontAttributeName);
            dict.SetValueForKey(color, NSAttributedString.ForegroundColorAttributeName);
            dict.SetValueForKey(style, NSAttributedString.ParagraphStyleAttributeName);
            return dict;
        }
    }
}
