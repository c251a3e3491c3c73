// Stand-in for Apple's frameworks (Xamarin.Mac): the protocol of objects that can be written to a pasteboard.
using System;

namespace AppKit
{
	public interface INSPasteboardWriting
	{
	}
}
