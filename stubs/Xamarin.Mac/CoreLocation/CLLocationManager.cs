// Stand-in for Apple's frameworks (Xamarin.Mac): CoreLocation. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace CoreLocation
{
	public partial class CLLocationManager : NSObject
	{
	}
}
