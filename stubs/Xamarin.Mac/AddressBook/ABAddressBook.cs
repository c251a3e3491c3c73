// Stand-in for Apple's frameworks (Xamarin.Mac): AddressBook. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace AddressBook
{
	public partial class ABAddressBook : NSObject
	{
	}
}
