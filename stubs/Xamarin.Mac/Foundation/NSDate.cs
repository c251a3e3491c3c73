// Stand-in for Apple's frameworks (Xamarin.Mac): NSDate, a point in time.
namespace Foundation
{
	public partial class NSDate : NSObject
	{
	}
}
