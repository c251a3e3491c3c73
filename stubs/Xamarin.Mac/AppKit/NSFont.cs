// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's fonts. A font keeps its name and size.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSFont : NSObject
	{
		public NSFont () { }
		public NSFont (IntPtr handle) : base (handle) { }
		public NSFont (NSCoder coder) : base (coder) { }
		protected NSFont (NSObjectFlag t) : base (t) { }

		internal NSFont (string fontName, string familyName, nfloat fontSize)
		{
			FontName = fontName;
			FamilyName = familyName;
			PointSize = fontSize;
		}

		public virtual string FontName { get; private set; }
		public virtual string FamilyName { get; private set; }
		public virtual nfloat PointSize { get; private set; }
		public virtual nfloat Descender { get { return -PointSize / 4; } }
		public virtual nfloat Ascender { get { return PointSize * 3 / 4; } }

		public static nfloat SystemFontSize { get { return 13; } }
		public static nfloat SmallSystemFontSize { get { return 11; } }

		public static NSFont FromFontName (string fontName, nfloat fontSize)
		{
			return string.IsNullOrEmpty (fontName) ? null : new NSFont (fontName, fontName.Split ('-') [0], fontSize);
		}

		public static NSFont SystemFontOfSize (nfloat fontSize)
		{
			return new NSFont (".AppleSystemUIFont", ".AppleSystemUIFont", fontSize);
		}

		public static NSFont SystemFontOfSize (nfloat fontSize, nfloat weight)
		{
			return SystemFontOfSize (fontSize);
		}

		public static NSFont BoldSystemFontOfSize (nfloat fontSize)
		{
			return new NSFont (".AppleSystemUIFontBold", ".AppleSystemUIFont", fontSize);
		}

		public static NSFont MonospacedDigitSystemFontOfSize (nfloat fontSize, nfloat weight)
		{
			return SystemFontOfSize (fontSize);
		}

		public override string ToString ()
		{
			return FontName + " " + PointSize;
		}
	}

	public static partial class NSFontWeight
	{
		public static nfloat Thin { get { return -0.6f; } }
		public static nfloat Regular { get { return 0; } }
	}
}
