// Stand-in for Apple's frameworks (Xamarin.Mac): AVKit. The files name this namespace but call none of its members; this one type makes the namespace exist.
using AppKit;

namespace AVKit
{
	public partial class AVPlayerView : NSView
	{
	}
}
