// Stand-in for Apple's frameworks (Xamarin.Mac): Intents. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace Intents
{
	public partial class INInteraction : NSObject
	{
	}
}
