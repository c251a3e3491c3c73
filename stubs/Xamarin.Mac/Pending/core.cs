// Stand-in for Apple's frameworks (Xamarin.Mac): members the app's core classes call, pending the lead's merge into the stand-in's files.
using System;
using System.Text;

namespace Foundation
{
	public partial class NSData
	{
		public NSString ToString (NSStringEncoding encoding)
		{
			var bytes = ToArray ();
			switch (encoding) {
			case NSStringEncoding.ASCIIStringEncoding:
				return new NSString (Encoding.ASCII.GetString (bytes));
			case NSStringEncoding.Unicode:
				return new NSString (Encoding.Unicode.GetString (bytes));
			default:
				return new NSString (Encoding.UTF8.GetString (bytes));
			}
		}
	}

	public partial class NSMutableData
	{
		public void AppendBytes (byte [] bytes, nint start, nint len)
		{
			var part = new byte [(int)len];
			Buffer.BlockCopy (bytes, (int)start, part, 0, part.Length);
			AppendBytes (part);
		}
	}
}
