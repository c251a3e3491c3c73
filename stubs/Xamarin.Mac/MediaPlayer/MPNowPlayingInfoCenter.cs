// Stand-in for Apple's frameworks (Xamarin.Mac): MediaPlayer. The files name this namespace but call none of its members; this one type makes the namespace exist.
using Foundation;

namespace MediaPlayer
{
	public partial class MPNowPlayingInfoCenter : NSObject
	{
	}
}
