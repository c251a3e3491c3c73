/*
 * Draws a custom image view as a vertical stack: the image (or a nine-part background built from
 * it), a centered title, a wrapped text block, and an underlined clickable button title with an
 * optional side image. DrawRect places each element from the Y of the one before it. It builds
 * text attribute dictionaries lazily, and the color setters and some font setters drop them.
 * DrawRect also records the button title's area in _buttonRect, which backs ButtonFrame, the hand
 * cursor added by RebindCursor and its removal in Reset. A press and release while ButtonTitle is
 * non-empty raise ButtonClick instead of the base mouse handling.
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
    //tbIimageView, button on the customizable bitmap
    [Register("tbIImageView")]
    public class tbIImageView : NSImageView, IControl
    {

        /// <summary>
        /// Raised from MouseUp after a press that began while ButtonTitle was non-empty; the sender
        /// is this view and the args are empty.
        /// </summary>
        public EventHandler ButtonClick;

        NSFont _DisplayTitleFont;
        NSFont _DisplayTextFont;
        NSColor _DisplayTitleColor = ThemeColor.Gray;
        NSColor _DisplayTextColor = ThemeColor.Gray;

        NSImage _buttonImage;
        string _ButtonTitle = "";
        /// <summary>
        /// Defaults to the right, but AwakeFromNib switches nib-loaded views to the left.
        /// </summary>
        NSCellImagePosition _ButtonImagePosition = NSCellImagePosition.ImageRight;
        NSFont _ButtonFont;
        NSColor _ButtonTextColor;

        /// <summary>
        /// Attribute dictionaries for the title, text and button title, built on first use in
        /// DrawRect; setting one to null forces a rebuild on the next draw.
        /// </summary>
        NSMutableDictionary _displayTitleAttr;
        NSMutableDictionary _displayTextAttr;
        NSMutableDictionary _buttonTitleAttr;
        /// <summary>
        /// Empty dictionary created on the first draw that has an image, then passed as drawing
        /// hints to every image Draw call.
        /// </summary>
        NSMutableDictionary _dictBackground;

        CGPoint _mousePoint = CGPoint.Empty;
        /// <summary>
        /// Area of the button title in view coordinates, written only by DrawRect when a button
        /// title exists; it keeps its last value after the title is cleared.
        /// </summary>
        CGRect _buttonRect = CGRect.Empty;
        /// <summary>
        /// Set by MouseDown only when a button title exists; MouseUp checks and clears it, so a
        /// release without a matching press falls through to the base class.
        /// </summary>
        bool _mouseDown = false;

        /// <summary>
        /// Remembers the last frame, image and split so the nine-part background is rebuilt only
        /// when one of them changes.
        /// </summary>
        CGRect _oldFrame = CGRect.Empty;
        NSImage _oldImage;
        string _oldImageSplit;
        NSImage _selectedBackgroundImage;


        #region - Properties

        /// <summary>
        /// When non-null, DrawRect draws the image as a nine-part background stretched over the
        /// whole frame using this split; null draws the image at its own size.
        /// </summary>
        public string ImageSplit { get; set; }

        /// <summary>
        /// Title, shown in the picture below.
        /// </summary>
        public string DisplayTitle { get; set; }   //Title, shown in the picture below.

        public NSColor DisplayTitleColor
        {
            get
            {
                return _DisplayTitleColor;
            }
            set
            {
                if (_DisplayTitleColor != value)
                {
                    _DisplayTitleColor = value;
                    // Clearing the cached dictionary makes DrawRect rebuild it with the new color;
                    // the inequality check skips the redraw when the same color is set again.
                    _displayTitleAttr = null;
                    NeedsDisplay = true;
                }
            }
        }

        public NSFont DisplayTitleFont
        {
            get
            {
                // Lazily defaults to the theme's regular system font; AwakeFromNib replaces it
                // with an 18-point font.
                if (_DisplayTitleFont == null)
                {
                    _DisplayTitleFont = ThemeFont.SystemFontRegular;
                }

                return _DisplayTitleFont;
            }
            set
            {
                // Clears the cached title attributes so the next draw uses this font, but does not
                // request a redraw by itself.
                _DisplayTitleFont = value;
                _displayTitleAttr = null;
            }
        }

        /// <summary>
        /// Content to show next to the image
        /// </summary>
        public string DisplayText { get; set; }

        public NSFont DisplayTextFont
        {
            get
            {
                if (_DisplayTextFont == null)
                {
                    _DisplayTextFont = ThemeFont.SystemFontOfSize(12);
                }

                return _DisplayTextFont;
            }
            set
            {
                // Drops the cached text attributes so the new font takes effect, and redraws.
                _DisplayTextFont = value;
                _displayTextAttr = null;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Display the content of the color.
        /// </summary>
        /// <value>The color of the display text.</value>
        public NSColor DisplayTextColor
        {
            get
            {
                return _DisplayTextColor;
            }
            set
            {
                if (_DisplayTextColor != value)
                {
                    _DisplayTextColor = value;
                    _displayTextAttr = null;
                    NeedsDisplay = true;
                }
            }
        }


        /// <summary>
        /// Display the text on the button
        /// </summary>
        /// <value>The button title.</value>
        public string ButtonTitle
        {
            get
            {
                return _ButtonTitle;
            }
            set
            {
                // Any new title clears ButtonKey, so a caller that tags the button must set
                // ButtonKey after the title; this setter does not mark the view for redraw.
                _ButtonTitle = value;
                ButtonKey = "";
            }
        }

        /// <summary>
        /// Display the picture on the button
        /// </summary>
        /// <value>The button image.</value>
        public NSImage ButtonImage
        {
            get
            {
                return _buttonImage;
            }
            set
            {
                _buttonImage = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Display the location of the picture
        /// </summary>
        public NSCellImagePosition ButtonImagePosition
        {
            get
            {
                return _ButtonImagePosition;
            }
            set
            {
                _ButtonImagePosition = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Button flag
        /// </summary>
        public string ButtonKey { get; set; }

        public NSFont ButtonFont
        {
            get
            {
                if (_ButtonFont == null)
                {
                    _ButtonFont = ThemeFont.SystemFontRegular;
                }
                return _ButtonFont;
            }
            set
            {
                _ButtonFont = value;
            }
        }

        public float ButtonPostion { get; set; }

        public NSColor ButtonTextColor
        {
            get
            {
                if (_ButtonTextColor == null)
                {
                    // Defaults to the theme blue; the setter clears the cached button attributes
                    // so a new color is used on the next draw.
                    _ButtonTextColor = ThemeColor.BlueColor;
                }

                return _ButtonTextColor;
            }
            set
            {
                _ButtonTextColor = value;
                _buttonTitleAttr = null;
            }
        }

        public float StringValueSpace { get; set; }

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
        /// Image of select
        /// </summary>
        public NSImage SelectedImage
        {
            get { return _selectedImage; }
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
        public NSColor SelectedTextColor
        {
            get;
            set;
        }

        /// <summary>
        /// Text color of normal state
        /// </summary>
        public NSColor NormalTextColor
        {
            get;
            set;
        }

        #endregion

        #region..IControl

        public string ControlType
        {
            get
            {
                // Type name this view reports through IControl.
                return "Image";
            }
        }

        public CGRect ButtonFrame
        {
            get
            {

                return _buttonRect;
            }
        }

        #endregion

        #region Constructors

        // Called when created from code
        public tbIImageView()
        {
        }

        // Called when created from unmanaged code
        public tbIImageView(IntPtr handle) : base(handle)
        {

        }
        #endregion

        #region - Method

        /// <summary>
        /// Reset to the initial state
        /// </summary>
        public void Reset()
        {
            // Goes through the property setters, so the color setters drop their cached attributes
            // and mark the view for redraw.
            ButtonKey = "";
            ButtonImage = null;
            ButtonTitle = "";
            DisplayText = "";
            DisplayTitle = "";
            Image = null;

            DisplayTitleColor = ThemeColor.Gray;
            DisplayTextColor = ThemeColor.Gray;

            // Removes the hand cursor over the last recorded button area; _buttonRect itself keeps
            // its value.
            if (!_buttonRect.IsEmpty)
            {
                RemoveCursorRect(_buttonRect, NSCursor.PointingHandCursor);
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Sets defaults for nib-loaded views; views created in code keep the lazy property
            // defaults instead.
            DisplayTitle = "";
            this.DisplayTitleFont = ThemeFont.SystemFontOfSize(18);

            ButtonTextColor = ThemeColor.BlueColor;
            ButtonFont = ThemeFont.SystemFontOfSize(14);
            ButtonPostion = 10.0f;
            ButtonImagePosition = NSCellImagePosition.ImageLeft;

            // The tracking area covers the bounds as they are when the nib loads, and sends enter,
            // exit and move events to this view whether or not the application is active.
            var trackOptions = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways;
            var trackingArea = new NSTrackingArea(this.Bounds, trackOptions, this, null);
            this.AddTrackingArea(trackingArea);
        }

        /// <summary>
        /// Draw a nine-square background image
        /// </summary>
        void drawBackgroundImage()
        {
            using (new NSAutoreleasePool())
            {
                CGRect frame = this.Frame;
                CGRect destRect = CGRect.Empty;
                NSImage bgImage = null;

                // Reuses the cached nine-part image only while the frame, Image and ImageSplit are
                // unchanged. Any change rebuilds it.
                if (frame.Equals(_oldFrame) && Image == _oldImage && ImageSplit == _oldImageSplit)
                {
                    bgImage = this._selectedBackgroundImage;
                }
                // The remembered values are updated before any rebuild, so the next call compares
                // against this draw's frame, image and split.
                _oldFrame = frame;
                _oldImage = Image;
                _oldImageSplit = ImageSplit;

                if (bgImage == null)
                {
                    NSImage img = Image;
                    if (img == null)
                    {
                        // Falls back to the bundled selected-background resource when no Image is
                        // set.
                        img = ResourcesHelper.GetImage("tbv-selected-bg.png");
                    }
                    // GetNinePartImage builds an image sized to the frame from ImageSplit; if it
                    // returns null, nothing is drawn and the next call tries again.
                    bgImage = img.GetNinePartImage(frame, ImageSplit);

                    _selectedBackgroundImage = bgImage;
                }

                if (bgImage != null)
                {
                    // Drawn at the origin over the full frame size, so the nine-part image fills
                    // the whole view.
                    destRect = new CGRect(0, 0, frame.Width, frame.Height);
                    bgImage.Draw(destRect, destRect, NSCompositingOperation.SourceOver, 1, true, this._dictBackground);
                }
            }

        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    // Layout uses the frame's size with positions measured from the view's origin;
                    // each later element is placed 20 points below the Y of the one before.
                    CGRect b = this.Frame;
                    CGSize size = CGSize.Empty;
                    CGRect lastRect = CGRect.Empty;
                    CGRect rect = CGRect.Empty;
                    CGRect srcRect = CGRect.Empty;

                    if (this.Image != null)
                    {
                        size = this.Image.Size;

                        srcRect = new CGRect(0, 0, size.Width, size.Height);
                        // The image is centered horizontally and raised 70 points above vertical
                        // center; a 300×400 frame and a 100×80 image give (100, 230, 100, 80).
                        rect = new CGRect((b.Width - size.Width) / 2.0f, (b.Height - size.Height) / 2.0f + 70, size.Width, size.Height).ToInt();

                        if (this._dictBackground == null)
                        {
                            this._dictBackground = new NSMutableDictionary();
                        }

                        if (ImageSplit != null)    //Draw with nine squares
                        {
                            drawBackgroundImage();
                        }
                        else
                        {
                            this.Image.Draw(rect, srcRect, NSCompositingOperation.SourceOver, 1, true, this._dictBackground);
                        }


                        // Even with the nine-part background, the title is placed from the
                        // centered image rect, not from the full-frame background.
                        lastRect = rect;

                    }
                    else
                    {
                        // With no image, layout starts from a zero-height line at mid-height, so
                        // the title sits 20 points below the middle of the view.
                        lastRect = new CGRect(0, (int)(b.Height / 2.0f), b.Width, 0);
                    }

                    if (!string.IsNullOrEmpty(this.DisplayTitle))
                    {
                        if (this._displayTitleAttr == null)
                        {
                            this._displayTitleAttr = getTextAttrible(this.DisplayTitleColor, this.DisplayTitleFont);
                        }

                        var ns = new NSString(DisplayTitle);
                        CGSize stringSize = ns.StringSize(this._displayTitleAttr);
                        // Centered horizontally, 20 points below lastRect's Y; below the image
                        // rect above, a 120×22 title lands at (90, 188).
                        CGPoint point = new CGPoint((b.Width - stringSize.Width) / 2.0f, lastRect.Y - stringSize.Height - 20).ToInt();

                        lastRect = new CGRect(point.X, point.Y, stringSize.Width, stringSize.Height);

                        ns.DrawString(point, this._displayTitleAttr);
                        ns.Dispose();
                    }

                    if (!string.IsNullOrEmpty(this.DisplayText))
                    {
                        if (this._displayTextAttr == null)
                        {
                            this._displayTextAttr = getTextAttrible(this.DisplayTextColor, this.DisplayTextFont);
                        }

                        var ns = new NSString(this.DisplayText);
                        CGSize stringSize = ns.StringSize(this._displayTextAttr);

                        // Text wraps in a box half the view wide, centered by starting a quarter
                        // of the way in. The line count is fractional: text 240 wide in a 300-wide
                        // frame gives 240/150 + 1 = 2.6 lines, so the box is 2.6 single-line
                        // heights tall.
                        NMFloat containerWidth = b.Width / 2;
                        NMFloat lines = stringSize.Width / containerWidth + 1;
                        NMFloat containerHeight = lines * stringSize.Height;
                        NMFloat startX = containerWidth / 2;
                        CGPoint point = new CGPoint(startX, lastRect.Y - containerHeight - 20);

                        rect = new CGRect(point.X, point.Y, containerWidth, containerHeight);

                        ns.DrawString(rect, this._displayTextAttr);
                        ns.Dispose();
                    }
                    else
                    {
                        // Without body text, the button is placed from the title, or from the
                        // image rect or the mid-height line when there is no title.
                        rect = lastRect;
                    }

                    // The button is laid out and drawn only when ButtonTitle is non-empty, so
                    // _buttonRect is updated only then.
                    if (!string.IsNullOrEmpty(this.ButtonTitle))
                    {
                        var ns = new NSString(this.ButtonTitle);
                        if (this._buttonTitleAttr == null)
                        {
                            this._buttonTitleAttr = getButtonTextAttrible(this.ButtonTextColor);
                        }

                        CGSize stringSize = ns.StringSize(_buttonTitleAttr);
                        // The button title is centered horizontally 20 points below rect's Y and
                        // drawn with its own underlined attributes.
                        CGPoint point = new CGPoint((b.Width - stringSize.Width) / 2.0f, rect.Y - stringSize.Height - 20).ToInt();

                        //- Record the position of the button
                        _buttonRect = new CGRect(point.X, point.Y, stringSize.Width, stringSize.Height);

                        ns.DrawString(point, this._buttonTitleAttr);
                        ns.Dispose();

                        //Draw the button image beside the title
                        if (this.ButtonImage != null)
                        {
                            CGPoint imgpoint = CGPoint.Empty;
                            size = this.ButtonImage.Size;
                            // The side image sits 10 points left or right of the title and is
                            // centered vertically on it; a 16×16 image to the left of a title at
                            // (120, 150, 60, 18) lands at (94, 151). Any position other than
                            // ImageLeft puts it on the right.
                            if (this.ButtonImagePosition == NSCellImagePosition.ImageLeft)
                            {
                                imgpoint = new CGPoint(_buttonRect.X - size.Width - 10, _buttonRect.Y - (size.Height - _buttonRect.Height) / 2).ToInt();
                            }
                            else
                            {
                                imgpoint = new CGPoint(_buttonRect.X + _buttonRect.Width + 10, _buttonRect.Y - (size.Height - _buttonRect.Height) / 2).ToInt();
                            }

                            rect = new CGRect(imgpoint, size);
                            srcRect = new CGRect(new CGPoint(0, 0), size);
                            ButtonImage.Draw(rect, srcRect, NSCompositingOperation.SourceOver, 1, true, this._dictBackground);

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Drawing errors are logged and swallowed, so a failed draw leaves the view partly
                // drawn instead of propagating.
                Log.Warning(ex, "tbIImageView.DrawRect");
            }

        }

        /// <summary>
        /// Button attributes take alignment from the view and line-break mode from its cell, and
        /// add a single underline and ButtonFont.
        /// </summary>
        NSMutableDictionary getButtonTextAttrible(NSObject textColor)
        {
            var para = new NSMutableParagraphStyle
            {
                Alignment = this.Alignment,
                LineBreakMode = this.Cell.LineBreakMode
            };

            var dict = new NSMutableDictionary();
            dict.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
            dict.SetValueForKey(para, NSAttributedString.ParagraphStyleAttributeName);
            dict.SetValueForKey(new NSNumber((int)NSUnderlineStyle.Single), NSAttributedString.UnderlineStyleAttributeName);
            dict.SetValueForKey(this.ButtonFont, NSAttributedString.FontAttributeName);

            return dict;
        }

        /// <summary>
        /// Attributes for the title and body text: the given color and font with centered
        /// paragraphs.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
        {
            var dict = new NSMutableDictionary();
            var para = new NSMutableParagraphStyle
            {
                Alignment = NSTextAlignment.Center
            };

            dict.SetValueForKey(textColor, NSAttributedString.ForegroundColorAttributeName);
            dict.SetValueForKey(font, NSAttributedString.FontAttributeName);
            dict.SetValueForKey(para, NSAttributedString.ParagraphStyleAttributeName);

            return dict;
        }


        public CGPoint CurrentMousePoint
        {
            get
            {
                return _mousePoint;
            }
            set
            {
                // Only a different point marks the view for redraw; MouseUp stores the release
                // location here in window coordinates.
                if (!this._mousePoint.Equals(value))
                {
                    this._mousePoint = value;
                    this.NeedsDisplay = true;
                }
            }
        }


        public override void MouseDown(NSEvent theEvent)
        {
            // Any press inside the view counts while a button title exists, not only a press
            // within ButtonFrame; without a title the press goes to the base image view.
            if (!string.IsNullOrEmpty(this.ButtonTitle))
            {
                this._mouseDown = true;
            }
            else
            {
                base.MouseDown(theEvent);
            }
        }

        public override void MouseUp(NSEvent theEvent)
        {
            // The title is checked again, so clearing it between press and release hands the
            // release to the base class and leaves _mouseDown set.
            if (_mouseDown && !string.IsNullOrEmpty(this.ButtonTitle))
            {
                CurrentMousePoint = theEvent.LocationInWindow;
                this._mouseDown = false;
                ButtonClick?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                base.MouseUp(theEvent);
            }
        }

        /// <summary>
        /// Binding mouse pointer to the button rectangle
        /// </summary>
        public void RebindCursor()
        {
            // Calls addHandCursor half a second later through the Objective-C runtime; the cursor
            // area is whatever _buttonRect DrawRect has recorded by then.
            this.PerformSelector(new ObjCRuntime.Selector("addHandCursor"), null, 0.5);
        }

        /// <summary>
        /// Exported under this selector so that PerformSelector in RebindCursor can reach the
        /// method.
        /// </summary>
        [Export("addHandCursor")]
        void AddHandCursor()
        {
            AddCursorRect(_buttonRect, NSCursor.PointingHandCursor);
        }
        #endregion

        void ReleaseDesignerOutlets()
        {
        }
    }
}
