// Stand-in for Apple's frameworks (Xamarin.Mac): the server trust of a protection space and a credential made from it (the app's URL delegates), and a font's ascender.
using System;
using Security;

namespace Foundation
{
	public partial class NSUrlProtectionSpace
	{
		public SecTrust ServerSecTrust { get; internal set; }
	}

	public partial class NSUrlCredential
	{
		public SecTrust Trust { get; private set; }

		public static NSUrlCredential FromTrust (SecTrust trust)
		{
			return new NSUrlCredential { Trust = trust };
		}
	}
}

namespace AppKit
{
	public partial class NSFont
	{
		// With Descender at a quarter of the size below the line, the rest of the size is above it.
		public virtual nfloat Ascender { get { return PointSize * 3 / 4; } }
	}
}
