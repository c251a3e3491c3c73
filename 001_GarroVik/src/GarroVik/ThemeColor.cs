/*
 * Central palette of NSColor values for the app's views, each read through a static property. Most
 * colors are created once, when the class is first used, and cached in private static fields, so
 * all callers share the same object. A few getters build a new color or return an AppKit system
 * color on every read. Two values depend on the macOS version: ControlColor is fixed at class
 * initialization, while TipBackgroundColor is checked again on every access.
 */
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    public static class ThemeColor
    {
        /// <summary>
        /// Three channel values and an alpha argument of 1.0 are passed to
        /// ImageHelper.NSColorFromRgb, the same pattern as the similar initializers below.
        /// </summary>
        private static NSColor _GhostWhite = ImageHelper.NSColorFromRgb(235, 236, 238, 1.0f);
        public static NSColor GhostWhite
        {
            get
            {
                return _GhostWhite;
            }
        }

        /// <summary>
        /// Returns AppKit's system white directly rather than a cached custom value.
        /// </summary>
        public static NSColor White
        {
            get
            {
                return NSColor.White;
            }
        }

        /// <summary>
        /// BlackTextColor is a lighter gray than Black: 74 per channel against 60.
        /// </summary>
        private static NSColor _BlackTextColor = ImageHelper.NSColorFromRgb(74, 74, 74, 1.0f);
        public static NSColor BlackTextColor
        {
            get
            {
                return _BlackTextColor;
            }
        }

        private static NSColor _BlackColor = ImageHelper.NSColorFromRgb(60, 60, 60, 1.0f);
        public static NSColor Black
        {
            get
            {
                return _BlackColor;
            }
        }

        /// <summary>
        /// Red and Warn differ by at most two per channel (245,108,107 against 245,109,106) but are
        /// separate objects, so changing one leaves the other as it is.
        /// </summary>
        private static NSColor _RedColor = ImageHelper.NSColorFromRgb(245, 108, 107, 1.0f);
        public static NSColor Red
        {
            get
            {
                return _RedColor;
            }
        }

        private static NSColor _WarnColor = ImageHelper.NSColorFromRgb(245, 109, 106, 1.0f);
        public static NSColor Warn
        {
            get
            {
                return _WarnColor;
            }
        }

        private static NSColor _Chartreuse = ImageHelper.NSColorFromRgb(91, 204, 42, 1.0f);
        public static NSColor Chartreuse
        {
            get
            {
                return _Chartreuse;
            }
        }

        /// <summary>
        /// A darker variant of Chartreuse, lower in each channel: 81,184,36 against 91,204,42.
        /// </summary>
        private static NSColor _LimeGreen = ImageHelper.NSColorFromRgb(81, 184, 36, 1.0f);
        public static NSColor LimeGreen
        {
            get
            {
                return _LimeGreen;
            }
        }

        private static NSColor _GreenColor = ImageHelper.NSColorFromRgb(66, 198, 98, 1.0f);
        public static NSColor GreenColor
        {
            get
            {
                return _GreenColor;
            }
        }

        private static NSColor _TitleBackgroundColor = ImageHelper.NSColorFromRgb(245, 246, 248, 1.0f);

        public static NSColor TitleBackgroundColor
        {
            get
            {
                return _TitleBackgroundColor;
            }
        }

        private static NSColor _Gainsboro = ImageHelper.NSColorFromRgb(220, 222, 224, 1.0f);
        public static NSColor Gainsboro
        {
            get
            {
                return _Gainsboro;
            }
        }

        /// <summary>
        /// Evaluated on every read: 82 gray when the version check reports a system older than
        /// 10.9, otherwise 47 gray, with a new color created each time.
        /// </summary>
        public static NSColor TipBackgroundColor
        {
            get
            {
                return SeldeVia.Common.IsLessMacOS10x09() ? ImageHelper.NSColorFromRgb(82, 82, 82, 1.0f) : ImageHelper.NSColorFromRgb(47, 47, 47, 1.0f);
            }
        }

        /// <summary>
        /// Same 225 channels as CustomizedMenuItemHoverColor, kept as a separate instance.
        /// </summary>
        private static NSColor _TableRowViewSelectedBackgroundColor = ImageHelper.NSColorFromRgb(225, 225, 225, 1.0f);
        public static NSColor TableRowViewSelectedBackgroundColor
        {
            get
            {
                return _TableRowViewSelectedBackgroundColor;
            }
        }

        private static NSColor _BackgroundColor = ImageHelper.NSColorFromRgb(250, 250, 250, 1.0f);
        public static NSColor BackgroundColor
        {
            get
            {
                return _BackgroundColor;
            }
        }

        /// <summary>
        /// Calibrated white 0 with alpha 0.2, which is black at 20 percent opacity.
        /// </summary>
        private static NSColor _ScrollerColor = NSColor.FromCalibratedWhite(0f, 0.2f);
        public static NSColor ScrollerColor
        {
            get
            {
                return _ScrollerColor;
            }
        }

        /// <summary>
        /// The version check runs once, when the class initializes: 246 gray on 10.16 or later and
        /// 236 gray before; the chosen value stays for the life of the process.
        /// </summary>
        private static NSColor _ControlColor = SeldeVia.Common.IsEqualOrGreaterMacOS10x16() ? ImageHelper.NSColorFromRgb(246, 246, 246, 1.0f) : ImageHelper.NSColorFromRgb(236, 236, 236, 1.0f);

        public static NSColor ControlColor
        {
            get
            {
                return _ControlColor;
            }
        }

        /// <summary>
        /// Read-only auto-property with an initializer, built once like the cached fields.
        /// </summary>
        public static NSColor ShadowColor { get; } = ImageHelper.NSColorFromRgb(203, 205, 208, 1.0f);

        /// <summary>
        /// Returns AppKit's ControlBackground system color on each read; nothing is cached here.
        /// </summary>
        public static NSColor NSControlBackground
        {
            get
            {
                return NSColor.ControlBackground;
            }
        }

        /// <summary>
        /// Device white 1 with alpha 0.9, which is white at 90 percent opacity.
        /// </summary>
        private static NSColor _PanelBackgroundColor = NSColor.FromDeviceWhite(1f, 0.9f);
        public static NSColor PanelBackgroundColor
        {
            get
            {
                return _PanelBackgroundColor;
            }
        }

        private static NSColor _ScreenBackgroundColor = ImageHelper.NSColorFromRgb(61, 61, 61, 1.0f);
        public static NSColor ScreenBackgroundColor
        {
            get
            {
                return _ScreenBackgroundColor;
            }
        }

        /// <summary>
        /// Built anew on each access, so callers get separate objects with equal values.
        /// </summary>
        public static NSColor Gray
        {
            get
            {
                return ImageHelper.NSColorFromRgb(128, 128, 128, 1.0f);
            }
        }

        public static NSColor ControlHighlight
        {
            get
            {
                return NSColor.ControlHighlight;
            }
        }

        /// <summary>
        /// ViewBackgroudColor, TableViewBackgroundColor and TableRowBackgroundColor all return
        /// NSColor.Control; to make one of them differ, give it its own value.
        /// </summary>
        public static NSColor ViewBackgroudColor
        {
            get
            {
                return NSColor.Control;
            }
        }

        public static NSColor TableViewBackgroundColor
        {
            get
            {
                return NSColor.Control;
            }
        }

        public static NSColor TableRowBackgroundColor
        {
            get
            {
                return NSColor.Control;
            }
        }

        private static NSColor _TableRowSelectedBackgroundColor = ImageHelper.NSColorFromRgb(241, 241, 241, 1.0f);
        public static NSColor TableRowSelectedBackgroundColor
        {
            get
            {
                return _TableRowSelectedBackgroundColor;
            }
        }

        private static NSColor _TableRowTopLineColor = ImageHelper.NSColorFromRgb(229, 229, 229, 1.0f);
        public static NSColor TableRowTopLineColor
        {
            get
            {
                return _TableRowTopLineColor;
            }
        }

        private static NSColor _GroupTextColor = ImageHelper.NSColorFromRgb(138, 138, 138, 1.0f);
        public static NSColor GroupTextColor
        {
            get
            {
                return _GroupTextColor;
            }
        }

        private static NSColor _DimGray = ImageHelper.NSColorFromRgb(100, 100, 100, 1.0f);
        public static NSColor DimGray
        {
            get
            {
                return _DimGray;
            }
        }

        /// <summary>
        /// Same 246 channels as ControlColor on 10.16 and later.
        /// </summary>
        private static NSColor _WhiteSmoke = ImageHelper.NSColorFromRgb(246, 246, 246, 1.0f);
        public static NSColor WhiteSmoke
        {
            get
            {
                return _WhiteSmoke;
            }
        }

        /// <summary>
        /// Given as 0 to 1 device components; 0.85 in each channel is a light gray of about 217 on
        /// a 0 to 255 scale.
        /// </summary>
        private static NSColor _LineColor = NSColor.FromDeviceRgba(0.85f, 0.85f, 0.85f, 1f);
        public static NSColor LineColor
        {
            get
            {
                return _LineColor;
            }
        }

        private static NSColor _SilverColor = ImageHelper.NSColorFromRgb(192, 192, 192, 1.0f);
        public static NSColor SilverColor
        {
            get
            {
                return _SilverColor;
            }
        }

        /// <summary>
        /// Unlike the properties around it, this is a public static field, so any code can assign a
        /// new color and every later reader sees the new one.
        /// </summary>
        public static NSColor TableHeaderViewLineColor = ImageHelper.NSColorFromRgb(148, 148, 148, 1.0f);


        private static NSColor _GrayTextColor = ImageHelper.NSColorFromRgb(170, 170, 170, 1.0f);
        public static NSColor GrayTextColor
        {
            get
            {
                return _GrayTextColor;
            }
        }

        private static NSColor _DarkGrayTextColor = ImageHelper.NSColorFromRgb(102, 102, 102, 1.0f);
        public static NSColor DarkGrayTextColor
        {
            get
            {
                return _DarkGrayTextColor;
            }
        }

        private static NSColor _LightGrayTextColor = ImageHelper.NSColorFromRgb(153, 153, 153, 1.0f);
        public static NSColor LightGrayTextColor
        {
            get
            {
                return _LightGrayTextColor;
            }
        }

        private static NSColor _TabItemTextColor = ImageHelper.NSColorFromRgb(115, 115, 115, 1.0f);
        public static NSColor TabItemTextColor
        {
            get
            {
                return _TabItemTextColor;
            }
        }
        /// <summary>
        /// LightGray and DarkGray return AppKit's named colors, while LightGrey is a custom 202
        /// gray; the two spellings give different values.
        /// </summary>
        public static NSColor LightGray
        {
            get
            {
                return NSColor.LightGray;
            }
        }

        private static NSColor _LightGrey = ImageHelper.NSColorFromRgb(202, 202, 202, 1.0f);
        public static NSColor LightGrey
        {
            get
            {
                return _LightGrey;
            }
        }

        public static NSColor DarkGray
        {
            get
            {
                return NSColor.DarkGray;
            }
        }

        //类型和文件页签共用的颜色值
        private static NSColor _CustomizedMenuItemHoverColor = ImageHelper.NSColorFromRgb(225, 225, 225, 1.0f);
        public static NSColor CustomizedMenuItemHoverColor
        {
            get
            {
                return _CustomizedMenuItemHoverColor;
            }
        }

        /// <summary>
        /// Same channels as LinkUrlColor (85,160,236), held in a separate field.
        /// </summary>
        private static NSColor _LightBlueColor = ImageHelper.NSColorFromRgb(85, 160, 236, 1.0f);
        public static NSColor LightBlueColor
        {
            get
            {
                return _LightBlueColor;
            }
        }

        private static NSColor _CornflowerBlue = ImageHelper.NSColorFromRgb(90, 137, 201, 1.0f);

        public static NSColor CornflowerBlue
        {
            get
            {
                return _CornflowerBlue;
            }
        }

        private static NSColor _SkyBlue = ImageHelper.NSColorFromRgb(103, 194, 221, 1.0f);
        public static NSColor SkyBlue
        {
            get
            {
                return _SkyBlue;
            }
        }

        private static NSColor _LightSkyBlue = ImageHelper.NSColorFromRgb(113, 202, 228, 1.0f);
        public static NSColor LightSkyBlue
        {
            get
            {
                return _LightSkyBlue;
            }
        }

        private static NSColor _LinkUrlColor = ImageHelper.NSColorFromRgb(85, 160, 236, 1.0f);
        public static NSColor LinkUrlColor
        {
            get
            {
                return _LinkUrlColor;
            }
        }

        private static NSColor _RoyalBlue = ImageHelper.NSColorFromRgb(3, 116, 251, 1.0f);
        public static NSColor RoyalBlue
        {
            get
            {
                return _RoyalBlue;
            }
        }
        /// <summary>
        /// DoderBlue and BlueColor hold identical channels, 36,131,226, in two separate fields.
        /// </summary>
        private static NSColor _DoderBlueColor = ImageHelper.NSColorFromRgb(36, 131, 226, 1.0f);
        public static NSColor DoderBlue
        {
            get
            {
                return _DoderBlueColor;
            }
        }

        /// <summary>
        /// The channels 229,244,255 give a very pale blue close to white, much lighter than
        /// SteelBlue.
        /// </summary>
        private static NSColor _LightSteelBlue = ImageHelper.NSColorFromRgb(229, 244, 255, 1.0f);
        public static NSColor LightSteelBlue
        {
            get
            {
                return _LightSteelBlue;
            }
        }

        private static NSColor _BlueColor = ImageHelper.NSColorFromRgb(36, 131, 226, 1.0f);

        public static NSColor BlueColor
        {
            get
            {
                return _BlueColor;
            }
        }

        private static NSColor _SteelBlue = ImageHelper.NSColorFromRgb(71, 139, 193, 1.0f);
        public static NSColor SteelBlue
        {
            get
            {
                return _SteelBlue;
            }
        }

        /// <summary>
        /// Built on every read, like Gray, instead of being cached.
        /// </summary>
        public static NSColor YellowOrange
        {
            get
            {
                return ImageHelper.NSColorFromRgb(255, 184, 47, 1.0f);
            }
        }

        /// <summary>
        /// Returns AppKit's system yellow rather than a custom value like YellowOrange.
        /// </summary>
        public static NSColor YellowColor
        {
            get
            {
                return NSColor.Yellow;
            }
        }

        private static NSColor _LightGoldenrodYellow = ImageHelper.NSColorFromRgb(255, 248, 202, 1.0f);
        public static NSColor LightGoldenrodYellow
        {
            get
            {
                return _LightGoldenrodYellow;
            }
        }

        private static NSColor _BeigeColor = ImageHelper.NSColorFromRgb(248, 243, 212, 1.0f);
        public static NSColor BeigeColor
        {
            get
            {
                return _BeigeColor;
            }
        }

        private static NSColor _CoralColor = ImageHelper.NSColorFromRgb(251, 139, 75, 1.0f);
        public static NSColor CoralColor
        {
            get
            {
                return _CoralColor;
            }
        }

        private static NSColor _Olive = ImageHelper.NSColorFromRgb(121, 114, 70, 1.0f);
        public static NSColor Olive
        {
            get
            {
                return _Olive;
            }
        }

        private static NSColor _OrangeColor = ImageHelper.NSColorFromRgb(255, 148, 36, 1.0f);
        public static NSColor OrangeColor
        {
            get
            {
                return _OrangeColor;
            }
        }

        /// <summary>
        /// Like most entries above, a private static field created once at class initialization and
        /// exposed through a read-only getter.
        /// </summary>
        private static NSColor _DarkKhaki = ImageHelper.NSColorFromRgb(173, 147, 94, 1.0f);
        public static NSColor DarkKhaki
        {
            get
            {
                return _DarkKhaki;
            }
        }
    }
}
