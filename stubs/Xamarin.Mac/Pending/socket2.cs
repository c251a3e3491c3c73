// Stand-in for Apple's frameworks (Xamarin.Mac): the server trust of a protection space and a credential made from it, which the app's URL delegates call.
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
