// Stand-in for Apple's frameworks (Xamarin.Mac): NSNotification, a name, an object and user info.
namespace Foundation
{
	public partial class NSNotification : NSObject
	{
		public NSNotification () { }

		public static NSNotification FromName (string name, NSObject obj = null, NSDictionary userInfo = null)
		{
			return new NSNotification { Name = name, Object = obj, UserInfo = userInfo };
		}

		public string Name { get; private set; }
		public NSObject Object { get; private set; }
		public NSDictionary UserInfo { get; private set; }
	}
}
