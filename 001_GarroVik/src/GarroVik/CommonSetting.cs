using System;
using AppKit;
using CoreGraphics;
using CoreAnimation;

namespace GarroVik
{
	/// <summary>
	/// Fixed layout metrics and shared icons. Each icon getter loads its image again on every read.
	/// </summary>
	public struct CommonSetting
	{
		public static double NotifyWindowCloseTime {
			get{ return 1;}
		}
		public static float MainWindowTitleHeight {
			get{ return 45; }
		}
		public static float MainWindowTitleWidth {
			get{ return 80; }
		}
        public static float VNCWindowTitleHeight
        {
            get { return 22; }
        }
		/// <summary>
		/// The normal width equals the minimum, so the split starts at its narrowest allowed size.
		/// </summary>
		public static float MinimumSplitWidth {
			get { 
				return 260;
			}
		}
		public static float MaximumSplitWidth {
			get {
				return 320;
			}
		}
		public static float NormalSplitWidth {
			get {
				return 260;
			}
		}
		public static nfloat FileRowHeight {
			get { 
				return 24;
			}
		}
		public static nfloat FileGroupRowHeight {
			get { 
				return 18;
			}
		}
		public static NSImage RefreshIcon {
			get { 
				return "file-refresh.png".LocalImage();
			}
		}
		public static NSImage HomeRefreshIcon {
			get { 
				return "home_refresh.png".LocalImage();
			}
		}
		public static NSImage RefreshDeviceIcon {
			get { 
				return "refresh.png".LocalImage ();
			}
		}
		public static NSImage GoBackIcon {
			get { 
				return "back.png".LocalImage ();
			}
		}
		public static NSImage CombinDownIcon {
			get { 
				return "down.png".LocalImage ();
			}
		}
		public static float CustomizedMenuItemHeight {
			get { 
				return 30;
			}
		}
		// The text black of the app's theme.
		public static NSColor BlackColor {
			get {
				return ThemeColor.Black;
			}
		}
	}
}
