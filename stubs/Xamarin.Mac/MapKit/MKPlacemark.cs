// Stand-in for Apple's frameworks (Xamarin.Mac): MapKit. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace MapKit
{
	public partial class MKPlacemark : NSObject
	{
	}
}
