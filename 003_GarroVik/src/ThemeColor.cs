/*
 * Supplies the application's fixed palette of AppKit colours from one static class. Most colours
 * are built once, when the class is first touched, from three numeric components through
 * ImageHelper.NSColorFromRgb, kept in private static fields and handed back by read-only
 * properties. Callers therefore share the same NSColor instances. A few properties instead build a
 * new colour on every read, or return an AppKit system colour that AppKit resolves itself. Two
 * values depend on the running macOS version. One of them is fixed at type initialisation and the
 * other is checked on every read.
 */
using Foundation;
using AppKit;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// 主题颜色.
    /// </summary>
    public static  class ThemeColor{
		/// <summary>
		/// Like most fields here, this is assigned by the static initialiser before any property of
		/// the class is first read, and it is never reassigned inside the class.
		/// </summary>
		private static NSColor ghostWhite = ImageHelper.NSColorFromRgb(235, 236, 238);

		  public static   NSColor GhostWhite
        {
			get{
				 return ghostWhite;
			}
        }
		
		/// <summary>
		/// This returns the AppKit system colour rather than a cached RGB value, so its actual
		/// appearance is decided by AppKit.
		/// </summary>
		public static   NSColor White
        {
			get{
				 return NSColor.White;
			}
        }
		
		private static NSColor blackTextColor = ImageHelper.NSColorFromRgb(64, 64, 64);

		 public static   NSColor BlackTextColor
        {
			get{
				 return blackTextColor;
			}
        }
		
		private static NSColor smokeblack = ImageHelper.NSColorFromRgb(40, 41, 48);

		 public static   NSColor  Smokeblack
        {
			get{
				 return smokeblack;
			}
        }
		
		private static NSColor black = ImageHelper.NSColorFromRgb(60, 60, 60);

		 public static NSColor Black
        {
			get{
				 return black;
			}
        }
		
		private static NSColor red = ImageHelper.NSColorFromRgb(245, 108, 107);

		 public static  NSColor  Red
        {
			get{
				 return red;
			}
        }
		
		/// <summary>
		/// Warn differs from Red by one unit in its last two components, so the two read as the
		/// same colour but are separate instances that can be changed independently.
		/// </summary>
		private static NSColor warn = ImageHelper.NSColorFromRgb(245, 109, 106);

		public static  NSColor  Warn
        {
			get{
				 return warn;
			}
        }
		
		private static NSColor chartreuse = ImageHelper.NSColorFromRgb(91, 204, 42);

		 public static  NSColor  Chartreuse
        {
			get{
				 return chartreuse;
			}
        }
		
		private static NSColor limeGreen = ImageHelper.NSColorFromRgb(81, 184, 36);

		 public static  NSColor  LimeGreen
        {
			get{
				 return limeGreen;
			}
        }
		
		private static NSColor greenColor = ImageHelper.NSColorFromRgb(66, 198, 98);

		 public static   NSColor   GreenColor
        {
			get{
				 return greenColor;
			}
        }
		
		private static NSColor titleBackgroundColor = ImageHelper.NSColorFromRgb(245, 246, 248);

		/// <summary>
		/// 标题背景
		/// </summary>
  		 public  static  NSColor TitleBackgroundColor
        {
			get{
				 return titleBackgroundColor;
			}
        }
		
		private static NSColor gainsboro = ImageHelper.NSColorFromRgb(220, 222, 224);

		 public static NSColor Gainsboro
        {
			get{
				 return gainsboro;
			}
        }
		
		/// <summary>
		/// 提示背景色
		/// </summary>
        public static NSColor TipBackgroundColor
        {
			get{
				// Unlike the cached colours, this builds a fresh NSColor on every read and checks
				// the OS version each time. It picks (82, 82, 82) when Common.IsLessMacOS10x09()
				// is true and (47, 47, 47) otherwise.
				return Common.IsLessMacOS10x09() ? ImageHelper.NSColorFromRgb(82, 82, 82) : ImageHelper.NSColorFromRgb(47, 47, 47);
			}
        }

		private static NSColor tableRowViewSelectedBackgroundColor = ImageHelper.NSColorFromRgb(225, 225, 225);

		public static   NSColor TableRowViewSelectedBackgroundColor
        {
			get{
				 return tableRowViewSelectedBackgroundColor;
			}
        }

		private static NSColor backgroundColor = ImageHelper.NSColorFromRgb(250, 250, 250);

		/// <summary>
		/// 整个主背景颜色
		/// </summary>
		public static NSColor BackgroundColor
        {
			get{
				return backgroundColor;
			}
        }

		/// <summary>
		/// A calibrated white of 0.0 with alpha 0.2 gives black at 20% opacity, so whatever is
		/// underneath shows through the scroller.
		/// </summary>
		private static NSColor scrollerColor = NSColor.FromCalibratedWhite(0.0f, 0.2f);

		public static   NSColor ScrollerColor
        {
			get{
				 return scrollerColor;
			}
        }
		
		/// <summary>
		/// The OS check runs only once, during static initialisation. On systems where
		/// Common.IsEqualOrGreaterMacOS10x16() is true the value is (246, 246, 246), which equals
		/// WhiteSmoke; otherwise it is (236, 236, 236).
		/// </summary>
		private static NSColor controlColor = Common.IsEqualOrGreaterMacOS10x16() ? ImageHelper.NSColorFromRgb(246, 246, 246) : ImageHelper.NSColorFromRgb(236, 236, 236);

		/// <summary>
		/// 菜单背景或类似菜单背景
		/// </summary>
		public static   NSColor ControlColor
        {
			get{
				 return controlColor;
			}
        }
		
		
		/// <summary>
		/// This passes AppKit's ControlBackground through unchanged. Do not confuse it with
		/// ControlColor, which is a fixed RGB value.
		/// </summary>
		public static   NSColor NSControlBackground
        {
			get{

				return NSColor.ControlBackground;
			}
        }
		
		/// <summary>
		/// This is the only colour field marked readonly; the other private fields could be
		/// reassigned from inside the class.
		/// </summary>
		private static readonly NSColor shadowColor = ImageHelper.NSColorFromRgb(203, 205, 208);

		/// <summary>
		/// 阴影颜色
		/// </summary>
		public static   NSColor ShadowColor
        {
			get{
				 return shadowColor;
			}
        }
		
		/// <summary>
		/// A device white of 1.0 with alpha 1 is fully opaque white, set in device space rather
		/// than through NSColorFromRgb.
		/// </summary>
		private static NSColor panelBackgroundColor = NSColor.FromDeviceWhite(1.0f, 1);

		public static   NSColor PanelBackgroundColor{
					get{
						return panelBackgroundColor;
					}
		}

		private static NSColor screenBackgroundColor = ImageHelper.NSColorFromRgb(61, 61, 61);

		 public static   NSColor ScreenBackgroundColor
        {
			get{
				 return screenBackgroundColor;
			}
        }
		
		 /// <summary>
		 /// A new (128, 128, 128) colour is created on each access instead of being cached.
		 /// </summary>
		 public static   NSColor Gray
        {
			get{
				 return ImageHelper.NSColorFromRgb(128, 128, 128);
			}
        }
		
        public static NSColor ControlHighlight
        {
			get{
				return NSColor.ControlHighlight;
			}
        }
		
		/// <summary>
		/// This property, TableViewBackgroundColor and TableRowBackgroundColor all return
		/// NSColor.Control, so changing one does not change the others.
		/// </summary>
		public static NSColor ViewBackgroudColor
        {
			get{
				return NSColor.Control;
			}
        }
		
		public static NSColor TableViewBackgroundColor
        {
			get{
				return NSColor.Control;
			}
        }
		
		 public static NSColor TableRowBackgroundColor
        {
			get{
				return NSColor.Control;
			}
        }
		
		private static NSColor tableRowSelectedBackgroundColor = ImageHelper.NSColorFromRgb(241, 241, 241);

		/// <summary>
		/// 选中的背景颜色
		/// </summary>
		 public static  NSColor TableRowSelectedBackgroundColor
        {
			get{
				 return tableRowSelectedBackgroundColor;
			}
        }
		
		private static NSColor tableRowTopLineColor = ImageHelper.NSColorFromRgb(229, 229, 229);

		 /// <summary>
		/// 选中时 ,上面的线条颜色
		/// </summary>
		 public static  NSColor TableRowTopLineColor
        {
			get{
				 return tableRowTopLineColor;
			}
        }
		
		private static NSColor groupTextColor = ImageHelper.NSColorFromRgb(138, 138, 138);

		public static  NSColor GroupTextColor
        {
			get{
				 return groupTextColor;
			}
        }
		
		private static NSColor dimGray = ImageHelper.NSColorFromRgb(100, 100, 100);

		 public static  NSColor DimGray
        {
			get{
				 return dimGray;
			}
        }
		
		private static NSColor whiteSmoke = ImageHelper.NSColorFromRgb(246, 246, 246);

		 public static  NSColor WhiteSmoke
        {
			get{
				 return whiteSmoke;
			}
        }
		
		/// <summary>
		/// Components here are on AppKit's 0 to 1 scale: 0.85 for each channel with alpha 1.0 gives
		/// an opaque light grey.
		/// </summary>
		private static NSColor lineColor = NSColor.FromDeviceRgba(0.85f, 0.85f, 0.85f, 1.0f);

		/// <summary>
		/// 表格每行的下划线的颜色
		/// </summary>
		public static  NSColor  LineColor
        {
			get{
				 return lineColor;
			}
        }
		
		private static NSColor silverColor = ImageHelper.NSColorFromRgb(192, 192, 192);

		  public static  NSColor SilverColor
        {
			get{
				 return silverColor;
			}
        }
		
		  /// <summary>
		  /// This is a public mutable field rather than a property, so any caller can replace the
		  /// colour for every later reader.
		  /// </summary>
		  public static   NSColor TableHeaderViewLineColor = ImageHelper.NSColorFromRgb(148, 148, 148);

		private static NSColor grayTextColor = ImageHelper.NSColorFromRgb(170, 170, 170);

		/// <summary>
		/// 灰色文本
		/// </summary>
  		  public static  NSColor GrayTextColor
        {
			get{
				 return grayTextColor;
			}
        }
		
		private static NSColor darkGrayTextColor = ImageHelper.NSColorFromRgb(102, 102, 102);

		public static  NSColor DarkGrayTextColor
        {
			get{
				 return darkGrayTextColor;
			}
        }
		
		private static NSColor lightGrayTextColor = ImageHelper.NSColorFromRgb(153, 153, 153);

		 public static  NSColor LightGrayTextColor
        {
			get{
				 return lightGrayTextColor;
			}
        }
		
		private static NSColor tabItemTextColor = ImageHelper.NSColorFromRgb(115, 115, 115);

		public static  NSColor TabItemTextColor
        {
			get{
				 return tabItemTextColor;
			}
        }
		
		/// <summary>
		/// LightGray returns AppKit's system light grey, whereas LightGrey just below is a fixed
		/// (202, 202, 202). The spelling is the only thing that separates the two names.
		/// </summary>
		public static  NSColor LightGray
        {
			get{
				 return NSColor.LightGray;
			}
        }
		
		private static NSColor lightGrey = ImageHelper.NSColorFromRgb(202, 202, 202);

         public static  NSColor LightGrey
        {
			get{
				 return lightGrey;
			}
        }
		
		 /// <summary>
		 /// This forwards AppKit's system dark grey, which is separate from the cached
		 /// DarkGrayTextColor and DimGray values.
		 /// </summary>
		 public static  NSColor DarkGray
        {
			get{
				 return  NSColor.DarkGray;
			}
        }
		
		private static NSColor customizedMenuItemHoverColor = ImageHelper.NSColorFromRgb(225, 225, 225);

		 public static  NSColor CustomizedMenuItemHoverColor
        {
			get{
				 return customizedMenuItemHoverColor;
			}
        }
		
		private static NSColor lightBlueColor = ImageHelper.NSColorFromRgb(85, 160, 236);

        public static   NSColor LightBlueColor
        {
			get{
				 return lightBlueColor;
			}
        }
		
		private static NSColor cornflowerBlue = ImageHelper.NSColorFromRgb(90, 137, 201);

		public static   NSColor CornflowerBlue
        {
			get{
				 return cornflowerBlue;
			}
        }
		
		private static NSColor skyBlue = ImageHelper.NSColorFromRgb(103, 194, 221);

		 public static   NSColor SkyBlue
        {
			get{
				 return skyBlue;
			}
        }
		
		private static NSColor lightSkyBlue = ImageHelper.NSColorFromRgb(113, 202, 228);

		 public static   NSColor LightSkyBlue
        {
			get{
				 return lightSkyBlue;
			}
        }
		
		/// <summary>
		/// This has the same components as LightBlueColor, (85, 160, 236), but is a separate
		/// instance, so either can be retuned without affecting the other.
		/// </summary>
		private static NSColor linkUrlColor = ImageHelper.NSColorFromRgb(85, 160, 236);

		//webPage链接的颜色
		 public static   NSColor LinkUrlColor
        {
			get{
				 return linkUrlColor;
			}
        }
		
		private static NSColor royalBlue = ImageHelper.NSColorFromRgb(3, 116, 251);

		 public static   NSColor  RoyalBlue
        {
			get{
				 return royalBlue;
			}
        }
		
		/// <summary>
		/// This has the same components as BlueColor, (36, 131, 226). The two are kept as separate
		/// fields.
		/// </summary>
		private static NSColor doderBlue = ImageHelper.NSColorFromRgb(36, 131, 226);

		/// <summary>
		/// 按钮的主题色
		/// </summary>
		 public static   NSColor  DoderBlue
        {
			get{
				 return doderBlue;
			}
        }
		
		private static NSColor lightSteelBlue = ImageHelper.NSColorFromRgb(229, 244, 255);

		 public static   NSColor  LightSteelBlue
        {
			get{
				 return lightSteelBlue;
			}
        }

		private static NSColor blueColor = ImageHelper.NSColorFromRgb(36, 131, 226);

		/// <summary>
		/// 按钮的主题选中色
		/// </summary>
		 public static   NSColor  BlueColor
        {
			get{
				 return blueColor;
			}
        }
		
		private static NSColor steelBlue = ImageHelper.NSColorFromRgb(71, 139, 193);

		 public static  NSColor  SteelBlue
        {
			get{
				 return steelBlue;
			}
        }
		
		/// <summary>
		/// Like Gray, this builds a new (255, 184, 47) colour on each read.
		/// </summary>
		public static  NSColor YellowOrange
        {
			get{
				 return ImageHelper.NSColorFromRgb(255, 184, 47);
			}
        }
		
		
		/// <summary>
		/// This returns AppKit's predefined yellow rather than an RGB value of this palette.
		/// </summary>
		public static  NSColor YellowColor
        {
			get{
				 return NSColor.Yellow;
			}
        }
		
		private static NSColor lightGoldenrodYellow = ImageHelper.NSColorFromRgb(255, 248, 202);

		 public static  NSColor LightGoldenrodYellow
        {
			get{
				 return lightGoldenrodYellow;
			}
        }
		
		private static NSColor beigeColor = ImageHelper.NSColorFromRgb(248, 243, 212);

		 public static  NSColor BeigeColor
        {
			get{
				 return beigeColor;
			}
        }
		
		private static NSColor coralColor = ImageHelper.NSColorFromRgb(251, 139, 75);

		 public static NSColor CoralColor
        {
			get{
				 return coralColor;
			}
        }
		
		private static NSColor olive = ImageHelper.NSColorFromRgb(121, 114, 70);

		 public static  NSColor Olive
        {
			get{
				 return olive;
			}
        }
		
		private static NSColor orangeColor = ImageHelper.NSColorFromRgb(255, 148, 36);

		public static NSColor OrangeColor
        {
			get{
				 return orangeColor;
			}
        }
		
		private static NSColor darkKhaki = ImageHelper.NSColorFromRgb(173, 147, 94);

		public static NSColor DarkKhaki
        {
			get{
				 return darkKhaki;
			}
        }
    }
}
