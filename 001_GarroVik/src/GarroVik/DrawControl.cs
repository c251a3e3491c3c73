using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using ImageIO;

namespace GarroVik
{
    /// <summary>
    /// One item that tbDrawItemsImage lays out and draws from top to bottom: a text, a button, an
    /// image, a GIF or a spinning progress arc. The layout and hit-test state (Margin,
    /// ButtonPosition, Attrible, IsInitial, IsMouseDown, CGIImage) is kept here by the image view.
    /// </summary>
    public class DrawControl
    {
        public DrawControlTypeEnum DrawType { get; set; }

        /// <summary>
        /// The text for Text and Button items, an NSImage for Image items and the file path for Gif
        /// items.
        /// </summary>
        public object Content { get; set; }

        public NSColor TextColor { get; set; } = ThemeColor.Black;
        public NSFont TextFont { get; set; } = ThemeFont.SystemFontRegular;
        public NSTextAlignment Alignment { get; set; } = NSTextAlignment.Center;
        public bool HasUnderLine { get; set; }

        /// <summary>
        /// A click on the item raises tbDrawItemsImage.ButtonClick with this item; the key tells the
        /// handler which button it was.
        /// </summary>
        public string ButtonKey { get; set; }
        public NSImage ButtonImage { get; set; }
        public NSImageAlignment ButtonImageAlignment { get; set; }
        public NSImage ButtonBackground { get; set; }
        public DrawControlButtonBackgroundStyle ButtonBackgroundStyle { get; set; }
        public string ButtonSplit { get; set; }
        public float ButtonWidthSeparated { get; set; }
        public float ButtonHeightSeparated { get; set; }
        public bool AllowResizeMagrin { get; set; }
        public float MinimumWidth { get; set; }
        public List<AttributeNode> LinkNodes { get; set; }

        public float TopMargin { get; set; }
        public float LeftMargin { get; set; }
        public float RightMargin { get; set; }
        public bool IsReferenceMargin { get; set; }
        public float ReferenceMarginWidth { get; set; }

        public nfloat Radius { get; set; }
        public float Radian { get; set; }
        public float Angle { get; set; }
        public nfloat LineWidth { get; set; }

        public CGRect Margin { get; set; }
        public CGRect ButtonPosition { get; set; }
        public NSMutableDictionary Attrible { get; set; }
        public bool IsInitial { get; set; }
        public bool IsMouseDown { get; set; }
        public CGImageSource CGIImage { get; set; }

        public bool InButtonRect(CGPoint point)
        {
            return ButtonPosition.Contains(point);
        }
    }
}
