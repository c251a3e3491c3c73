// Stand-in for Apple's frameworks (Xamarin.Mac): CoreImage's image, a blank placeholder.
using System;
using Foundation;

namespace CoreImage
{
	public partial class CIImage : NSObject
	{
	}
}
