/*
 * Draws a 60%-opaque black rounded rectangle over its bounds and centres DisplayText inside it.
 * The text attributes (colour and font) are built once and cached in _textAttr. Setting Font
 * clears the cache so the next draw rebuilds it. AwakeFromNib sets white text and empty
 * DisplayText, and with empty text only the rectangle is drawn.
 */
using System;
using AppKit;
using Foundation;
using CoreAnimation;
using CoreGraphics;

namespace GarroVik
{
    [Register("IsOpaqueBlackView")]
    public class IsOpaqueBlackView : NSView
    {
        /// <summary>
        /// Holds the cached text attributes. It is null until the first draw with text, and again
        /// after Font is set.
        /// </summary>
        NSMutableDictionary _textAttr;

        public string DisplayText { get; set; }
        public NSColor DisplayTextColor { get; set; }

        NSFont _font;
        public NSFont Font
        {
            get{
                return _font;
            }
            set{
                _font = value;
                _textAttr = null;
            }
        }

        public IsOpaqueBlackView()
        {

        }

        public IsOpaqueBlackView(IntPtr handle) : base(handle)
        {

        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            DisplayTextColor = ThemeColor.White;
            DisplayText = "";
        }

        /// <summary>
        /// Uses a 16-point system font when none is set. Setting Font here also clears the cache,
        /// but DrawRect stores the result right after. The current DisplayTextColor is captured and
        /// kept until Font is set again.
        /// </summary>
        NSMutableDictionary getTextAttrible()
        {
            NSMutableDictionary dict = new NSMutableDictionary();
            try
            {
                if (Font == null)
                {
                    this.Font = ThemeFont.SystemFontOfSize(16);
                }

                dict.SetValueForKey(DisplayTextColor, NSAttributedString.ForegroundColorAttributeName);
                dict.SetValueForKey(Font, NSAttributedString.FontAttributeName);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "IsOpaqueBlackView.getTextAttrible");
            }
            return dict;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    var bounds = this.Bounds;


                    // Set applies this colour to both fill and stroke before the rounded rectangle
                    // is filled.
                    NSColor.FromDeviceRgba(0, 0, 0, 0.6f).Set();
                    var path = NSBezierPath.FromRoundedRect(bounds, 4, 4);
                    path.Fill();
                    path.Dispose();

                    if (!string.IsNullOrEmpty(this.DisplayText))
                    {
                        using (NSString str = new NSString(this.DisplayText))
                        {
                            if (_textAttr == null)
                            {
                                _textAttr = getTextAttrible();
                            }
                            // The text is centred from its measured size, for example text 80 by
                            // 20 in bounds 200 by 40 is drawn at (60,10).
                            var size = str.StringSize(_textAttr).ToSize();
                            var point = new CGPoint((bounds.Width - size.Width) / 2, (bounds.Height - size.Height) / 2).ToInt();
                            str.DrawString(point, _textAttr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
