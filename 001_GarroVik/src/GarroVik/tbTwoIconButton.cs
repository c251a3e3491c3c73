/*
 * A button that draws an optional left image, its title and an optional right image in a row, each
 * image kept 8 points from the text. The title's width is the space left after the shown images
 * take their share. If the title fits, the row is centred; if not, the title starts after the left
 * image and is clipped to the remaining width. Clicks are handled by MouseDown and MouseUp:
 * pressing only marks the button as pressed, and on release the event is passed to NSButton's
 * MouseDown handling only if the pointer has not left the button since it was pressed.
 * MouseEntered and MouseExited switch to a pointing-hand cursor when AllowHandCursor is true.
 */
using System;
using System.Drawing;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("tbTwoIconButton")]
    public class tbTwoIconButton : NSButton
    {
        public bool AllowHandCursor { get; set; }

        public NSImage RightImage { get; set; }

        public NSColor TextColor { get; set; }

        /// <summary>
        /// _blnMouseDown selects the pressed drawing mode. _blnMouseEnter decides whether releasing
        /// the mouse triggers the click.
        /// </summary>
        bool _blnMouseDown;
        bool _blnMouseEnter;

        bool _ShowRightImage = true;
        /// <summary>
        /// Changing this value also sets AllowHandCursor to the same value and redraws the button.
        /// </summary>
        public bool ShowRightImage
        {
            get { return _ShowRightImage; }
            set
            {
                if (_ShowRightImage != value)
                {
                    _ShowRightImage = value;
                    this.NeedsDisplay = true;
                    if (value)
                    {
                        AllowHandCursor = true;
                    }
                    else
                    {
                        AllowHandCursor = false;
                    }
                }
            }
        }

        bool _ShowImage = true;
        public bool ShowImage
        {
            get { return _ShowImage; }
            set
            {
                if (_ShowImage != value)
                {
                    _ShowImage = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// Built on the first draw from the colour, alignment, line break mode and font at that
        /// time, then reused.
        /// </summary>
        private NSMutableDictionary _titleAttr;
        public tbTwoIconButton(IntPtr handle) : base(handle)
        {
        }

        public tbTwoIconButton()
        {
            TextColor = ThemeColor.Black;
            // The field already starts true, so this setter does nothing and AllowHandCursor stays
            // false.
            ShowRightImage = true;
        }


        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            var options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways;
            // The tracking area is added only here, using the bounds at load time. Enter and exit
            // events, and the hand cursor, therefore depend on the button being loaded from a nib.
            var trackingArea = new NSTrackingArea(this.Bounds, options, this, null);
            this.AddTrackingArea(trackingArea);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                if (TextColor == null)
                    TextColor = ThemeColor.Black;

                if (_titleAttr == null)
                    _titleAttr = getTextAttrible(TextColor);


                var r = this.Bounds;

                nfloat posX = (nfloat)(int)((r.Width - AttributedTitle.Size.Width) / 2f);
                nfloat posY = (nfloat)(int)((r.Height - AttributedTitle.Size.Height) / 2f);

                CGSize size = CGSize.Empty;
                nfloat cutSize = 8;
                nfloat titleWidth = r.Width;
                // Each shown image takes its width plus 16 points. For example, a 200-point button
                // with a 16-point left image and a 12-point right image leaves 140 points for the
                // title.
                if (Image != null && ShowImage)
                    titleWidth -= cutSize * 2 + Image.Size.Width;
                if (RightImage != null && ShowRightImage)
                    titleWidth -= cutSize * 2 + RightImage.Size.Width;

                // A title that is too long gets the full remaining width and starts right after the
                // left icon's space; a short title is narrowed to its own width.
                if (AttributedTitle.Size.Width > titleWidth)
                {
                    posX = (Image != null && ShowImage) ? (nfloat)(int)(cutSize * 2 + Image.Size.Width) : (nfloat)0;
                }
                else
                {
                    titleWidth = AttributedTitle.Size.Width;
                }

                CGRect rect = CGRect.Empty;
                CGRect src = CGRect.Empty;

                if (Image != null && ShowImage)
                {
                    size = Image.Size;
                    // Makes sure the left image and its 8-point gap fit before the title. In the
                    // example above, a 60-point title centres at x = 70, so the left image is
                    // drawn at 70 - 16 - 8 = 46.
                    if (posX < size.Width + cutSize * 2)
                    {
                        posX = size.Width + cutSize * 2;
                    }

                    rect = (new CGRect(posX - size.Width - cutSize, (r.Height - size.Height) / 2f + 1f,
                                  size.Width, size.Height)).ToInt();
                    src = new CGRect(0, 0, size.Width, size.Height);
                    // While pressed, images are composited with DestinationIn instead of
                    // SourceOver, which changes how they look.
                    if (_blnMouseDown)
                    {
                        Image.Draw(rect, src, NSCompositingOperation.DestinationIn, 1f, true, new NSDictionary());
                    }
                    else
                    {
                        Image.Draw(rect, src, NSCompositingOperation.SourceOver, 1f, true, new NSDictionary());
                    }
                }

                if (!string.IsNullOrEmpty(Title))
                {
                    // The text drawn is the plain Title with the cached attributes, while its size
                    // and placement come from AttributedTitle.
                    NSString str = new NSString(Title);
                    posY = (nfloat)(int)((r.Height - AttributedTitle.Size.Height) / 2f);
                    str.DrawString(new CGRect(posX, posY, titleWidth, AttributedTitle.Size.Height), _titleAttr);
                    str.Dispose();
                }

                if (RightImage != null && ShowRightImage)
                {
                    // The right image follows the title's drawn width plus 8 points, at 70 + 60 +
                    // 8 = 138 in the example.
                    posX += titleWidth + cutSize;
                    size = RightImage.Size;
                    rect = (new CGRect(posX, (r.Height - size.Height) / 2f + 1f,
                                  size.Width, size.Height)).ToInt();
                    src = new CGRect(0, 0, size.Width, size.Height);
                    if (_blnMouseDown)
                    {
                        RightImage.Draw(rect, src, NSCompositingOperation.DestinationIn, 1f, true, new NSDictionary());
                    }
                    else
                    {
                        RightImage.Draw(rect, src, NSCompositingOperation.SourceOver, 1f, true, new NSDictionary());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbTwoIconButton.Draw");
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (!this.Enabled)
                return;
            // Only the pressed state changes here; the action waits for MouseUp.
            IsMouseDown = true;
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (!this.Enabled)
                return;
            // _blnMouseEnter was set true on press and cleared by MouseExited, so the click fires
            // only if the pointer stayed inside the button.
            if (_blnMouseEnter)
            {
                base.MouseDown(theEvent);
            }
            IsMouseDown = false;
        }

        bool IsMouseDown
        {
            get { return _blnMouseDown; }
            set
            {
                if (_blnMouseDown != value)
                {
                    // Pressing also marks the pointer as inside, and releasing clears both flags.
                    _blnMouseEnter = value;
                    _blnMouseDown = value;
                    this.NeedsDisplay = true;
                }
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            if (AllowHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
            _blnMouseEnter = true;
            base.MouseEntered(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (AllowHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            _blnMouseEnter = false;
            base.MouseExited(theEvent);
        }


        NSMutableDictionary getTextAttrible(NSObject textColor)
        {
            NSMutableDictionary dict = new NSMutableDictionary();
            try
            {
                var center = new NSMutableParagraphStyle()
                {
                    Alignment = this.Alignment,
                    LineBreakMode = this.Cell.LineBreakMode,
                };

                dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                dict.SetValueForKey(center, NSStringAttributeKey.ParagraphStyle);
                // The font is rebuilt from the button's family name and point size, not reused
                // directly.
                dict.SetValueForKey(NSFont.FromFontName(this.Font.FamilyName, this.Font.PointSize), NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getTextAttrible");
            }
            return dict;
        }


        private void ReleaseDesignerOutlets()
        {
        }
    }
}
