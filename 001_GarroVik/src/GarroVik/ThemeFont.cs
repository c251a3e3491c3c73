/*
 * Static helpers that build NSFont instances for the UI. The weight-specific methods fall back to
 * the plain system font when Common.IsLessMacOS10x11 reports an older macOS. The family-based
 * methods ask NSFontManager for italic and/or bold traits with weight 0. The properties return the
 * small, regular and a fixed 9-point mini system size.
 */
using System;
using AppKit;
using SeldeVia;

namespace GarroVik
{
	public static class ThemeFont
	{
		public static NSFont MonospacedDigitSystemFontOfSize(nfloat fontSize)
		{
			// On older systems the size is narrowed to float and the font loses its
			// monospaced-digit variant.
			if (Common.IsLessMacOS10x11()) return SystemFontOfSize((float)fontSize);
			return NSFont.MonospacedDigitSystemFontOfSize(fontSize, NSFontWeight.Regular);
		}

		public static NSFont SystemFontOfSizeThin(nfloat fontSize)
		{
			if (Common.IsLessMacOS10x11()) return NSFont.SystemFontOfSize(fontSize);
			return NSFont.SystemFontOfSize(fontSize, NSFontWeight.Thin);
		}

		public static NSFont ItalicSystemFontOfSize(string familyName, nfloat fontSize)
		{
			// A new NSFontManager is used only when the shared manager is null.
			using (var fontMng = NSFontManager.SharedFontManager ?? new NSFontManager())
			{
				return fontMng.FontWithFamily(familyName, NSFontTraitMask.Italic, 0, fontSize);
			}
		}

		public static NSFont ItalicBoldSystemFontOfSize(string familyName, nfloat fontSize)
		{
			using (var fontMng = NSFontManager.SharedFontManager ?? new NSFontManager())
			{
				return fontMng.FontWithFamily(familyName, NSFontTraitMask.Italic | NSFontTraitMask.Bold, 0, fontSize);
			}
		}

		public static NSFont BoldSystemFontOfSize(string familyName, nfloat fontSize)
		{
			using (var fontMng = NSFontManager.SharedFontManager ?? new NSFontManager())
			{
				return fontMng.FontWithFamily(familyName, NSFontTraitMask.Bold, 0, fontSize);
			}
		}

		public static NSFont BoldSystemFontOfSize(nfloat fontSize)
		{
			return NSFont.BoldSystemFontOfSize(fontSize);
		}

		public static NSFont SystemFontOfSize(float fontSize)
		{
			return NSFont.SystemFontOfSize(fontSize);
		}

		public static NSFont SystemFontSmall
		{
			get
			{
				return NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize);
			}
		}

		public static NSFont SystemFontRegular
		{
			get
			{
				return NSFont.SystemFontOfSize(NSFont.SystemFontSize);
			}
		}

		public static NSFont SystemFontMini
		{
			get
			{
				// 9 points is a fixed size, not taken from any NSFont system-size constant.
				return NSFont.SystemFontOfSize(9);
			}
		}
	}
}
