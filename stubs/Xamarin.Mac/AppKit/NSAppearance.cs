// Stand-in for Apple's frameworks (Xamarin.Mac): appearances, known by name.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSAppearance : NSObject
	{
		public static readonly NSString NameAqua = new NSString ("NSAppearanceNameAqua");
		public static readonly NSString NameVibrantDark = new NSString ("NSAppearanceNameVibrantDark");

		NSAppearance (string name) { Name = name; }

		public virtual string Name { get; private set; }

		public static NSAppearance GetAppearance (NSString name) { return new NSAppearance (name); }
	}
}
