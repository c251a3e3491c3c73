// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's font manager. A font asked of it keeps the
// family name and size.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSFontManager : NSObject
	{
		public NSFontManager () { }
		public NSFontManager (IntPtr handle) : base (handle) { }
		public NSFontManager (NSCoder coder) : base (coder) { }
		protected NSFontManager (NSObjectFlag t) : base (t) { }

		static readonly NSFontManager shared = new NSFontManager ();

		public static NSFontManager SharedFontManager { get { return shared; } }

		public virtual NSFont FontWithFamily (string family, NSFontTraitMask traits, nint weight, nfloat size)
		{
			return string.IsNullOrEmpty (family) ? null : new NSFont (family, family, size);
		}
	}

	[Flags]
	public enum NSFontTraitMask : ulong
	{
		Italic = 1,
		Bold = 2,
		Unbold = 4,
		NonStandardCharacterSet = 8,
		Narrow = 0x10,
		Expanded = 0x20,
		Condensed = 0x40,
		SmallCaps = 0x80,
		Poster = 0x100,
		Compressed = 0x200,
		FixedPitch = 0x400,
		Unitalic = 0x01000000,
	}
}
