/*
 * Table cell that draws one device row: an icon at the left, the device title beside it and an
 * Online/Offline label at the right, colored by selection and connection state. The text attribute
 * dictionaries are built in the parameterless constructor or in AwakeFromNib and reused by
 * DrawWithFrame. The handle constructor builds none, so drawing depends on one of the other two
 * paths having run. Callers set Image, Title, IsOnline and IsRowSelected before drawing, and a
 * cell with a null Image draws nothing.
 */
using System;
using System.Drawing;
using AppKit;
using Foundation;
namespace GarroVik
{
    [Foundation.Register("tbDeviceCell")]
    public class tbDeviceCell : NSTextFieldCell
    {
        public tbDeviceCell()
            : base()
        {
            try
            {
                Image = null;
                this.IsRowSelected = false;

                this.Font = CommonSetting.CommonFontOfSize(12f);
                // Selected rows draw text in white and unselected titles in the shared black
                // color; all four dictionaries use size 14, even though the cell Font is 12.
                _activeattribDict = getTextAttrible(14, NSColor.White);
                _unactiveattribDict = getTextAttrible(14, CommonSetting.BlackColor);

                _onlineDict = getTextAttrible(14, NSColor.Blue);
                // Offline status is drawn in near-black, while online status is blue.
                _offlineDict = getTextAttrible(14, NSColor.FromDeviceRgba(0.05f, 0.05f, 0.05f, 1f));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDeviceCell.tbDeviceCell");
            }
        }

        public tbDeviceCell(IntPtr handle)
            : base(handle)
        {
        }

        private const float _kIconImageSize = 16.0f;

        private const float _kImageOriginXOffset = 3;
        private const float _kImageOriginYOffset = 1;

        private const float _kTextOriginXOffset = 2;
        private const float _kTextOriginYOffset = 2;

        private const float _kTextHeightAdjust = 4;
        private const float _kTextWidthAdjust = 4;

        private NSImage _displayIcon;
        private NSMutableDictionary _activeattribDict;
        private NSMutableDictionary _unactiveattribDict;
        private NSMutableDictionary _onlineDict;
        private NSMutableDictionary _offlineDict;

        public int DisplayCount
        {
            get;
            set;
        }

        public bool StretchImage
        {
            get;
            set;
        }

        public bool IsOnline
        {
            get;
            set;
        }

        public NSImage DisplayCountActiveBackground
        {
            get; set;
        }

        public NSImage DisplayCountUnactiveBackground
        {
            get; set;
        }

        /// <summary>
        /// Image is backed by _displayIcon, so the null set in the constructor and in AwakeFromNib
        /// makes isGroupCell depend only on Title until an icon is assigned.
        /// </summary>
        public override NSImage Image
        {
            get
            {
                return _displayIcon;
            }
            set
            {
                _displayIcon = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            try
            {
                Image = null;
                this.Font = CommonSetting.CommonFontOfSize(12f);
                _activeattribDict = getTextAttrible(14, NSColor.White);
                _unactiveattribDict = getTextAttrible(14, CommonSetting.BlackColor);

                _onlineDict = getTextAttrible(14, NSColor.Blue);
                _offlineDict = getTextAttrible(14, NSColor.FromDeviceRgba(0.05f, 0.05f, 0.05f, 1f));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDeviceCell.tbImageAndTextCell");
            }
        }

        /// <summary>
        /// Builds a string-attribute dictionary with a centered paragraph, the given color, a
        /// stroke width of 0 (fill only, no outline) and the common font at the given size.
        /// </summary>
        private NSMutableDictionary getTextAttrible(float fontsize, NSObject textColor)
        {
            NSMutableParagraphStyle paraleft = new NSMutableParagraphStyle();
            paraleft.Alignment = NSTextAlignment.Center;

            NSMutableDictionary dict = new NSMutableDictionary();
            dict.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
            dict.SetValueForKey(paraleft, NSAttributedString.ParagraphStyleAttributeName);
            dict.SetValueForKey(new NSNumber(0), NSAttributedString.StrokeWidthAttributeName);
            dict.SetValueForKey(CommonSetting.CommonFontOfSize(fontsize), NSAttributedString.FontAttributeName);

            return dict;
        }

        public bool IsSpecialCell
        {
            get;
            set;
        }

        public bool IsRowSelected
        {
            get;
            set;
        }

        public bool isGroupCell
        {
            get
            {
                // A group cell is one with no icon and a non-empty title; a null Title gives
                // false.
                return Image == null && Title != null && Title.Length > 0;
            }
        }

        public override void DrawWithFrame(CoreGraphics.CGRect frame, NSView inView)
        {
            RectangleF cellFrame = frame;
            // The autorelease pool frees the native objects created during this draw, such as the
            // NSStrings, when the block ends.
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                try
                {
                    RectangleF fromRect = RectangleF.Empty;
                    RectangleF destRect = RectangleF.Empty;

                    if (this.Image != null)
                    {
                        float startX = 0;
                        float startY = 0;

                        SizeF textsize = SizeF.Empty;
                        float textX = 0;

                        NSString text;
                        NSString titleString = new NSString(this.Title);

                        if (IsOnline)
                        {
                            text = new NSString("Online");
                        }
                        else
                        {
                            text = new NSString("Offline");
                        }

                        // Status text is measured with _onlineDict; all the dictionaries share
                        // font size 14, so the width is the same whichever dictionary draws it.
                        textsize = text.StringSize(_onlineDict);
                        // The status is right-aligned 20 points from the right edge: with frame X
                        // 0, width 300 and text width 50, textX is 230.
                        textX = cellFrame.X + cellFrame.Width - textsize.Width - 20;
                        // Vertical centering is truncated to whole points: a cell height of 40 and
                        // a text height of 17 give (40 − 17) / 2 = 11.5, cast to 11.
                        startY = cellFrame.Y + (int)((cellFrame.Height - (float)textsize.Height) / 2.0f);

                        if (IsRowSelected)
                        {
                            // Selection overrides the online/offline color, so a selected row
                            // always shows the status in white.
                            text.DrawString(new PointF(textX, startY), _activeattribDict);
                        }
                        else
                        {
                            if (IsOnline)
                                text.DrawString(new PointF(textX, startY), _onlineDict);
                            else
                                text.DrawString(new PointF(textX, startY), _offlineDict);
                        }

                        textsize = titleString.StringSize(_activeattribDict);
                        // The title starts 25 points past the icon, which itself starts 30 points
                        // in: a 32-wide icon at frame X 0 puts the title at 87.
                        startX = cellFrame.X + 30 + (float)this.Image.Size.Width + 25;
                        startY = cellFrame.Y + (int)((cellFrame.Height - (float)textsize.Height) / 2.0f);
                        if (IsRowSelected)
                        {
                            titleString.DrawString(new PointF(startX, startY), _activeattribDict);
                        }
                        else
                        {
                            titleString.DrawString(new PointF(startX, startY), _unactiveattribDict);
                        }

                        startX = cellFrame.X + 30;
                        // The icon uses a fixed top offset of 19 rather than being centered, so
                        // its position does not follow the row height.
                        startY = cellFrame.Y + 19;

                        //draw image
                        destRect = new RectangleF(startX, startY, (float)this.Image.Size.Width, (float)this.Image.Size.Height);
                        fromRect = new RectangleF(0, 0, (float)this.Image.Size.Width, (float)this.Image.Size.Height);

                        using (NSDictionary hints = new NSDictionary())
                        {
                            // Draws the whole image at its natural size, fully opaque, with
                            // respect for a flipped view.
                            this.Image.Draw(destRect, fromRect, NSCompositingOperation.Highlight, 1, true, hints);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the row is left partly drawn rather than letting
                    // them escape the drawing call.
                    Log.Warning(ex, "tbDeviceCell.DrawWithFrame");
                }
            }
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
