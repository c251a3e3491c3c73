// Stand-in for Apple's frameworks (Xamarin.Mac): VideoToolbox. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace VideoToolbox
{
	public partial class VTDecompressionSession : NSObject
	{
	}
}
