// Stand-in for Apple's frameworks (Xamarin.Mac): UserNotifications. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace UserNotifications
{
	public partial class UNUserNotificationCenter : NSObject
	{
	}
}
