// Stand-in for Apple's frameworks (Xamarin.Mac): CoreMedia. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace CoreMedia
{
	public partial class CMSampleBuffer : NSObject
	{
	}
}
