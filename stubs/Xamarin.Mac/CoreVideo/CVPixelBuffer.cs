// Stand-in for Apple's frameworks (Xamarin.Mac): CoreVideo. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace CoreVideo
{
	public partial class CVPixelBuffer : NSObject
	{
	}
}
