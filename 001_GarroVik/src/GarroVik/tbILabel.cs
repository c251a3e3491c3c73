/*
 * Draws a text field's string next to an optional image, switching between the normal and selected
 * image and text color by IsSelected. DrawRect works out a starting X from the field's Alignment
 * and the combined width of image and text. It places the image left or right according to
 * ImagePosition, then draws the string on one line beside the image or, with MultiLine, wrapped
 * over the whole bounds. Text attribute dictionaries are cached per state and dropped by the color
 * setters when the color changes.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using SeldeVia;
using GarroVik;
using NMFloat = System.nfloat;

namespace GarroVik
{
    //tbLabel, label attachment to an image
    [Register("tbILabel")]
    public class tbILabel : NSTextField, IControl
    {
        /// <summary>
        /// Default text colors; the cached dictionaries below are built from them on the first draw
        /// in each state.
        /// </summary>
        NSColor _selectedTextColor = NSColor.ControlHighlight;
        NSColor _normalTextColor = ThemeColor.Black;
        NSDictionary _imgAttr;
        NSMutableDictionary _selectedTextAttr;
        NSMutableDictionary _normalTextAttr;

        public NSCellImagePosition ImagePosition { get; set; }

        public bool MultiLine { get; set; }

        bool _isSelected = false;
        /// <summary>
        /// Whether to choose or not
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NeedsDisplay = true;
                }
            }
        }

        NSImage _selectedImage;
        /// <summary>
        /// Image of selected
        /// </summary>
        public NSImage SelectedImage
        {
            get { return _selectedImage; }
            // Setting the selected image does not mark the view for redraw by itself; the next
            // draw in the selected state picks it up.
            set { _selectedImage = value; }
        }


        NSImage _normalImage;
        /// <summary>
        /// Normal state of the image
        /// </summary>
        public NSImage NormalImage
        {
            get { return _normalImage; }
            set
            {
                _normalImage = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Selected text color
        /// </summary>
        /// <value>The color of the selected text.</value>
        public NSColor SelectedTextColor
        {
            get
            {
                return _selectedTextColor;
            }
            set
            {
                if (_selectedTextColor != value)
                {
                    // Only a real change drops the cached selected attributes; the value is stored
                    // in either case.
                    _selectedTextAttr = null;
                }
                _selectedTextColor = value;
            }
        }

        /// <summary>
        /// Text color of normal state
        /// </summary>
        public NSColor NormalTextColor
        {
            get
            {
                return _normalTextColor;
            }
            set
            {
                if (_normalTextColor != value)
                {
                    _normalTextAttr = null;
                }
                _normalTextColor = value;
            }
        }

        #region..IControl

        public string ControlType
        {
            get
            {
                return "Label";
            }
        }

        #endregion


        #region Constructors

        // Called when created from code
        public tbILabel()
        {
        }

        // Called when created from unmanaged code
        public tbILabel(IntPtr handle) : base(handle)
        {

        }
        #endregion


        public void SetValue(string value)
        {
            this.StringValue = value;
        }

        /// <summary>
        /// Draws the image and the text according to the alignment
        /// </summary>
        /// <param name="dirtyRect"></param>
        public override void DrawRect(CGRect dirtyRect)
        {
            using (new NSAutoreleasePool())
            {
                try
                {
                    CGRect b = this.Frame;
                    NSImage img = NormalImage;
                    CGSize imgSize = CGSize.Empty;
                    // Fixed 5-point gap used at the edges and between image and text.
                    NMFloat space = 5;

                    if (IsSelected)
                    {
                        img = this.SelectedImage;
                    }

                    if (img != null)
                    {
                        imgSize = img.Size;
                    }

                    // Layout width is the image width plus the attributed string's measured width;
                    // with no image the image width is zero.
                    NMFloat selfWidth = imgSize.Width + this.AttributedStringValue.Size.Width;
                    NMFloat x = 0;
                    NMFloat y = 0;
                    NMFloat attrX = 0;

                    // For a 200-wide field, a 16-wide image and 60-wide text (selfWidth 76): Left
                    // gives 5, Right 200 − 76 − 10 = 114, and Center (200 − 76 − 5) / 2 = 59.5,
                    // truncated to 59; any other alignment starts at 0.
                    switch (this.Alignment)
                    {
                        case NSTextAlignment.Left:
                            x = space;
                            break;
                        case NSTextAlignment.Right:
                            x = b.Width - selfWidth - (space) * 2;
                            break;
                        case NSTextAlignment.Center:
                            x = (int)((b.Width - selfWidth - space) / 2.0f);
                            break;

                        default:
                            x = 0;
                            break;
                    }
                    if (img != null)
                    {
                        CGRect imgRect = new CGRect(0, 0, imgSize.Width, imgSize.Height);
                        CGRect rect = CGRect.Empty;
                        y = (int)((b.Height - imgSize.Height) / 2.0f);

                        // attrX starts at 0, so an ImagePosition other than left or right draws
                        // the image at the left edge.
                        if (ImagePosition == NSCellImagePosition.ImageLeft)
                        {
                            attrX = x;
                        }
                        else if (ImagePosition == NSCellImagePosition.ImageRight)
                        {
                            // If image, text and gap don't fit, the image is pinned to the right
                            // edge; otherwise it follows the text by 5 points, at 59 + 60 + 5 =
                            // 124 in the centered example.
                            if (selfWidth + space > b.Width)
                            {
                                attrX = b.Width - imgSize.Width;
                            }
                            else
                            {
                                attrX = x + this.AttributedStringValue.Size.Width + space;
                            }

                        }

                        rect = new CGRect(attrX, y, imgSize.Width, imgSize.Height);

                        if (_imgAttr == null) _imgAttr = new NSDictionary();
                        img.Draw(rect.ToInt(), imgRect, NSCompositingOperation.SourceOver, 1, true, _imgAttr);
                    }

                    //Draw text
                    if (this.StringValue.IsNotEmpty())
                    {
                        using (NSString str = new NSString(this.StringValue))
                        {

                            NSMutableDictionary dict = null;
                            if (IsSelected)
                            {
                                if (_selectedTextAttr == null) _selectedTextAttr = getTextAttrible(SelectedTextColor);
                                dict = _selectedTextAttr;
                            }
                            else
                            {
                                if (_normalTextAttr == null) _normalTextAttr = getTextAttrible(NormalTextColor);
                                dict = _normalTextAttr;
                            }
                            CGRect textRect = CGRect.Empty;
                            if (MultiLine)
                            {
                                // Multi-line text ignores the image and fills the whole bounds,
                                // wrapping and truncating the last visible line.
                                textRect = this.Bounds;
                            }
                            else if (img != null)
                            {
                                // Single-line text beside an image is vertically centered and
                                // given the bounds width minus the image width; with the image on
                                // the left it starts after it (59 + 16 + 5 = 80 in the example),
                                // and on the right it starts at x.
                                if (ImagePosition == NSCellImagePosition.ImageLeft)
                                {
                                    attrX = x + imgSize.Width + 5;       //With image, offset 5 pixels
                                }
                                else
                                {
                                    attrX = x;
                                }
                                y = (int)((b.Height - this.AttributedStringValue.Size.Height) / 2f);
                                textRect = new CGRect(attrX, y, this.Bounds.Width - imgSize.Width, this.AttributedStringValue.Size.Height).ToInt();
                            }
                            else
                            {
                                // Single-line text with no image is drawn into the full bounds.
                                textRect = this.Bounds;
                            }

                            if (MultiLine)
                            {
                                str.DrawString(textRect, NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine, dict);
                            }
                            else
                            {
                                str.DrawInRect(textRect, dict);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so a failed draw does not propagate.
                    Log.Warning(ex, "tbILabel.DrawRect");
                }
            }
        }



        /// <summary>
        /// Builds attributes from the cell's alignment and line-break mode and the field's Font; if
        /// that throws, the error is logged and the dictionary is returned with whatever was
        /// already set.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor)
        {
            NSMutableDictionary dict = new NSMutableDictionary();

            try
            {
                var para = new NSMutableParagraphStyle
                {
                    Alignment = Cell.Alignment,
                    LineBreakMode = Cell.LineBreakMode
                };

                dict.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
                dict.SetValueForKey(para, NSAttributedString.ParagraphStyleAttributeName);
                dict.SetValueForKey(this.Font, NSAttributedString.FontAttributeName);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getTextAttrible");
            }

            return dict;
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
