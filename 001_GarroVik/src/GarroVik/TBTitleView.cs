/*
 * Draws a custom title bar. It fills the background colour, then draws a left bar image and a
 * title background image in slices: the end pieces are copied at their natural size and the middle
 * is stretched to fill the view. A logo is centred over the title band, the Title text is placed
 * by TitleAlignment, and a bottom border line can follow. The images and the text attribute
 * dictionary are loaded on the first draw, kept in private fields and reused on later draws, so
 * changing the image names or the title colour or font after that first draw has no effect.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("TBTitleView")]
    public class TBTitleView : tbStandWindowButtonView
    {
        public string Title { get; set; }
        public NSFont TitleFont { get; set; }
        public NSColor TitleColor { get; set; }
        public NSTextAlignment TitleAlignment { get; set; }

        public DrawLineBorder_Enum DrawLineBorder { get; set; }

        public NSColor LineColor { get; set; }

        public bool DrawLeftBar { get; set; } = true;
        public bool DrawGarroVikLogo { get; set; } = true;
        public bool DrawTitleBar { get; set; } = true;

        /// <summary>
        /// Resource names passed to ResourcesHelper.GetImage the first time each part is drawn.
        /// </summary>
        public string TitleBackgroundImage { get; set; } = "top.png";
        public string LeftMenubarImage { get; set; } = "left.png";
        public string TitleLogoImage { get; set; } = "title-garrovik.png";

        /// <summary>
        /// Built on the first draw that has a non-empty Title and reused after that.
        /// </summary>
        private NSMutableDictionary _textAttr;

        private NSImage _leftImage;
        private NSImage _topImage;
        private NSImage _airImage;

        public TBTitleView()
        {
        }

        /// <summary>
        /// TitleHeight 0 means the title band takes the height of the top image when it is drawn.
        /// The resizing mask lets the width follow the superview while the bottom margin absorbs
        /// height changes.
        /// </summary>
        public TBTitleView(CGSize size, int titleHeight, StandWindowButtonEnum standWindowButton = StandWindowButtonEnum.None)
        {
            TitleHeight = titleHeight;

            TitleAlignment = NSTextAlignment.Center;

            SetFrameSize(size);
            AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.MinYMargin);
            StandWindowButtons = standWindowButton;
        }

        public TBTitleView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Builds foreground colour, font and a paragraph style with the given alignment, adding a
        /// single underline when asked. If an exception is thrown, it returns whatever entries were
        /// set before the failure.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font, NSTextAlignment alignment, bool underLine = false)
        {
            NSMutableDictionary dict = new NSMutableDictionary();
            try
            {
                // 文本对齐方式
                var paragraph = new NSMutableParagraphStyle()
                {
                    Alignment = alignment,
                };
                dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                dict.SetValueForKey(font, NSStringAttributeKey.Font);
                dict.SetValueForKey(paragraph, NSStringAttributeKey.ParagraphStyle);
                // 文字下划线
                if (underLine)
                {
                    dict.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBTitleView.getTextAttrible");
            }
            return dict;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            // Drawing off the main thread is re-queued onto the main thread and this call returns
            // without painting.
            if (NSThread.IsMain == false)
            {
                this.BeginInvokeOnMainThread(() => { DrawRect(dirtyRect); });
                return;
            }
            try
            {
                CGRect r1 = Bounds;
                // Everything drawn below is clipped to the rounded bounds using the base class's
                // CornerRadius.
                NSBezierPath.FromRoundedRect(r1, (nfloat) CornerRadius, (nfloat) CornerRadius).AddClip();

                var gc = NSGraphicsContext.CurrentContext;
                if (gc != null)
                {
                    gc.ImageInterpolation = NSImageInterpolation.Medium;
                    gc.ShouldAntialias = true;
                }
                var rect = CGRect.Empty;
                var src = CGRect.Empty;

                // Holds the left bar's width minus one, so the title band and logo start just
                // right of the bar. It stays 0 when DrawLeftBar is false.
                nfloat width = 0;

                if (BackgroundColor != null)
                {
                    // 背景
                    BackgroundColor.Set();
                    NSBezierPath.FillRect(Bounds);
                }

                // Its Top, Bottom, Left and Right values are the fixed slice sizes used below; a
                // value of 0 skips that end slice.
                var splitHelper = new SplitHelper("10,10,60,10");

                // 最左边
                if (DrawLeftBar)
                {
                    // The cached image is reused if present, otherwise loaded and cached.
                    NSImage img = _leftImage ?? ResourcesHelper.GetImage(LeftMenubarImage);
                    _leftImage = img;

                    if (splitHelper.Top > 0)
                    {
                        // left top
                        rect = new CGRect(-1, r1.Height - splitHelper.Top + 1, img.Size.Width, splitHelper.Top);
                        src = new CGRect(0, img.Size.Height - splitHelper.Top, img.Size.Width, splitHelper.Top);
                        img.DrawInRect(rect, src, NSCompositingOperation.Highlight, 1f);
                    }
                    if (splitHelper.Bottom > 0)
                    {
                        // left bottom
                        rect = new CGRect(-1, -1, img.Size.Width, splitHelper.Bottom);
                        src = new CGRect(0, 0, img.Size.Width, splitHelper.Bottom);
                        img.DrawInRect(rect, src, NSCompositingOperation.Highlight, 1f);
                    }
                    // left center
                    rect = new CGRect(-1, splitHelper.Bottom - 1, img.Size.Width, r1.Height - splitHelper.Top - splitHelper.Bottom + 2);
                    src = new CGRect(0, splitHelper.Bottom, img.Size.Width, img.Size.Height - splitHelper.Top - splitHelper.Bottom);

                    img.DrawInRect(rect, src, NSCompositingOperation.Highlight, 1f);


                    width = img.Size.Width - 1;
                }
                // 顶上图片
                NSImage top = null;
                nfloat titleHeight = TitleHeight;
                if (DrawTitleBar)
                {
                    top = _topImage ?? ResourcesHelper.GetImage(TitleBackgroundImage);
                    _topImage = top;

                    // A non-zero TitleHeight overrides the image height, so the top image is
                    // scaled vertically to fit the band.
                    titleHeight = TitleHeight == 0 ? top.Size.Height : TitleHeight;
                    if (splitHelper.Left > 0)
                    {
                        rect = new CGRect(width, r1.Height - titleHeight, splitHelper.Left, titleHeight);
                        src = new CGRect(0, 0, splitHelper.Left, top.Size.Height);
                        top.DrawInRect(rect, src, NSCompositingOperation.Highlight, 1f);
                    }
                    if (splitHelper.Right > 0)
                    {
                        rect = new CGRect(r1.Width - splitHelper.Right, r1.Height - titleHeight, splitHelper.Right, titleHeight);
                        src = new CGRect(top.Size.Width - splitHelper.Right, 0, splitHelper.Right, top.Size.Height);
                        top.DrawInRect(rect, src, NSCompositingOperation.Highlight, 1f);
                    }
                    // The middle piece stretches horizontally between the left bar plus left cap
                    // and the right cap.
                    rect = new CGRect(width + splitHelper.Left, r1.Height - titleHeight, r1.Width - splitHelper.Left - splitHelper.Right - width, titleHeight);
                    src = new CGRect(splitHelper.Left, 0, top.Size.Width - splitHelper.Left - splitHelper.Right, top.Size.Height);
                    top.DrawInRect(rect, src, NSCompositingOperation.Highlight, 1f);
                }


                // 标题栏logo
                if (DrawGarroVikLogo && top != null)
                {
                    NSImage airLogo = _airImage ?? ResourcesHelper.GetImage(TitleLogoImage);
                    // With TitleHeight set, the image-height strip is centred inside the band. For
                    // example, a view height of 200, an image height of 40 and TitleHeight 60 give
                    // 200 - 40 - 10 = 150. The logo is then centred vertically inside that strip.
                    nfloat garroVikOriginY = r1.Height - top.Size.Height - (TitleHeight > 0 ? (TitleHeight - top.Size.Height) / 2 : 0);
                    _airImage = airLogo;
                    // Centred horizontally in the width to the right of the left bar, rounded by
                    // ToInt.
                    rect = (new CGRect(width + (r1.Width - width - airLogo.Size.Width) / 2,
                                 garroVikOriginY + (top.Size.Height - airLogo.Size.Height) / 2,
                                 airLogo.Size.Width, airLogo.Size.Height)).ToInt();

                    src = new CGRect(0, 0, airLogo.Size.Width, airLogo.Size.Height);

                    airLogo.DrawInRect(rect, src, NSCompositingOperation.Highlight, 1f);
                }

                if (Title.IsNotEmpty())
                {
                    // 标题栏中文本
                    if (TitleColor == null)
                        TitleColor = ThemeColor.BlackTextColor;

                    if (TitleFont == null)
                        TitleFont = ThemeFont.SystemFontSmall;

                    if (_textAttr == null)
                        _textAttr = getTextAttrible(TitleColor, TitleFont, false);

                    var t = new NSString(Title);
                    var titleSize = t.StringSize(_textAttr);
                    var titlePoint = CGPoint.Empty;
                    if (TitleAlignment == NSTextAlignment.Center) // 居中
                    {
                        // Vertically centred in the title band and raised 2 points. For example, a
                        // height of 100, a band of 40 and text 16 high give y = 60 + 12 + 2 = 74.
                        titlePoint = new CGPoint((Bounds.Width - titleSize.Width) / 2, r1.Height - titleHeight + (titleHeight - titleSize.Height) / 2 + 2).ToInt();
                    }
                    else if (TitleAlignment == NSTextAlignment.Left) // 左边起始 10px
                    {
                        titlePoint = new CGPoint(10, r1.Height - titleHeight + (titleHeight - titleSize.Height) / 2 + 2).ToInt();
                    }
                    else // 右边对齐
                    {
                        // Any alignment other than Center or Left places the text 100 points in
                        // from the right edge.
                        titlePoint = new CGPoint(Bounds.Width - titleSize.Width - 100, r1.Height - titleHeight + (titleHeight - titleSize.Height) / 2 + 2).ToInt();
                    }
                    t.DrawString(titlePoint, _textAttr);
                    t.Dispose();
                }
                // 顶部边缘线
                if ((int)DrawLineBorder > 0)
                {
                    var frame = Frame;

                    if (LineColor == null)
                        LineColor = ThemeColor.LineColor;

                    LineColor.Set();

                    if (DrawLineBorder.Contains(DrawLineBorder_Enum.Bottom))
                    {
                        // A 1-point line along the lower edge of the title band, measured from
                        // Frame rather than Bounds.
                        NSBezierPath.FillRect(new CGRect(0, frame.Height - titleHeight + 1, frame.Width, 1));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TBTitleView.DrawRect");
            }
        }


        /// <summary>
        /// Builds foreground colour, centred character-wrapping paragraph style, optional single
        /// underline and font.
        /// </summary>
        NSMutableDictionary getTextAttrible(NSObject textColor, NSFont textFont, bool underline)
        {
            var dict = new NSMutableDictionary();
            try
            {
                var center = new NSMutableParagraphStyle();
                center.Alignment = NSTextAlignment.Center;
                center.LineBreakMode = NSLineBreakMode.CharWrapping;
                dict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
                dict.SetValueForKey(center, NSStringAttributeKey.ParagraphStyle);
                if (underline)
                {
                    dict.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
                }
                dict.SetValueForKey(textFont, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ActionTextField.getTextAttrible");
            }
            return dict;
        }
    }
}
