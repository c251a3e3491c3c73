/*
 * Wraps AppKit font lookup behind static helpers. Family-based helpers ask NSFontManager for a
 * face with the given family name, trait mask and size. System-font helpers go to NSFont directly
 * and fall back to the plain system font where Common.IsLessMacOS10x11() reports an older OS.
 * SystemFontName lazily caches the family name of the regular-size system font.
 */
using System;
using Foundation;
using AppKit;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// 主题字体
    /// </summary>
    public static class ThemeFont
    {
        /// <summary>
        /// This is the cache for SystemFontName; the empty string marks it as not yet filled.
        /// </summary>
        private static string systemFontName = "";

        public static NSFont FontOfSize(string familyName, nfloat fontSize)
        {
            // The shared font manager is used when available, and a new instance is created only
            // if it is null.
            using (var fman = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                // Asks for a plain face with no required traits; FontWithFamily returns null when the
                // family is not found, so callers must handle null.
                return fman.FontWithFamily(familyName, 0, 0, fontSize);
            }
        }

        public static NSFont MonospacedDigitSystemFontOfSize(nfloat fontSize)
        {
            // On older systems this falls back to the ordinary system font, so digit widths are
            // not guaranteed to be equal there.
            if (Common.IsLessMacOS10x11())
            {
                return SystemFontOfSize((float)fontSize);
            }

            return NSFont.MonospacedDigitSystemFontOfSize(fontSize, NSFontWeight.Regular);
        }

        /// <summary>
        /// Thin weight is requested only on newer systems; older ones get the regular system font
        /// at the same size.
        /// </summary>
        public static NSFont SystemFontOfSizeThin(nfloat fontSize)
        {
            if (Common.IsLessMacOS10x11())
            {
                return NSFont.SystemFontOfSize(fontSize);
            }

            return NSFont.SystemFontOfSize(fontSize, NSFontWeight.Thin);
        }

        public static NSFont ItalicFontOfSize(string familyName, nfloat fontSize)
        {
            using (var fman = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                // FontWithFamily returns null when the family has no face with the Italic trait,
                // so callers must handle a null font.
                return fman.FontWithFamily(familyName, NSFontTraitMask.Italic, 0, fontSize);
            }
        }

        public static NSFont ThinFontOfSize(string familyName, nfloat fontSize)
        {
            using (var fman = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                return fman.FontWithFamily(familyName, NSFontTraitMask.Condensed, (nint)(long)NSFontWeight.Thin, fontSize);
            }
        }

        public static NSFont ItalicBoldFontOfSize(string familyName, nfloat fontSize)
        {
            using (var fman = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                return fman.FontWithFamily(familyName, NSFontTraitMask.Bold | NSFontTraitMask.Italic, 0, fontSize);
            }
        }

        public static NSFont BoldFontOfSize(string familyName, nfloat fontSize)
        {
            using (var fman = NSFontManager.SharedFontManager ?? new NSFontManager())
            {
                return fman.FontWithFamily(familyName, NSFontTraitMask.Bold, 0, fontSize);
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

        public static string SystemFontName
        {
            get
            {
                // The family name is looked up on first access and reused afterwards. A lookup
                // that yields an empty name leaves the cache empty, so the lookup repeats on the
                // next read.
                if (systemFontName.IsEmpty())
                {
                    systemFontName = SystemFontRegular.FamilyName;
                }
                return systemFontName;
            }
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
                // The mini size is fixed at 9 points instead of coming from an NSFont size
                // constant.
                return NSFont.SystemFontOfSize(9f);
            }
        }
    }
}
