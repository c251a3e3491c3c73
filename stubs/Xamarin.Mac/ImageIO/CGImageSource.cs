// Stand-in for Apple's frameworks (Xamarin.Mac): ImageIO's image source. It reads the image file's size from its header (GIF, PNG) and gives one blank frame of that size.
using System;
using System.IO;
using CoreGraphics;
using Foundation;

namespace ImageIO
{
	public partial class CGImageOptions
	{
	}

	public partial class CGImageSource : IDisposable
	{
		nint width, height;

		CGImageSource (nint width, nint height)
		{
			this.width = width;
			this.height = height;
		}

		// Null when the file cannot be read, as ImageIO gives.
		public static CGImageSource FromUrl (NSUrl url)
		{
			try {
				var header = new byte [24];
				int read;
				using (var stream = File.OpenRead (url.Path))
					read = stream.Read (header, 0, header.Length);
				if (read >= 10 && header [0] == 'G' && header [1] == 'I' && header [2] == 'F')
					return new CGImageSource (header [6] | header [7] << 8, header [8] | header [9] << 8);
				if (read >= 24 && header [0] == 0x89 && header [1] == 'P' && header [2] == 'N' && header [3] == 'G')
					return new CGImageSource (header [16] << 24 | header [17] << 16 | header [18] << 8 | header [19],
						header [20] << 24 | header [21] << 16 | header [22] << 8 | header [23]);
				return new CGImageSource (0, 0);
			} catch (Exception) {
				return null;
			}
		}

		public nint ImageCount { get { return 1; } }

		public CGImage CreateImage (int index, CGImageOptions options)
		{
			return index < ImageCount ? new CGImage (width, height) : null;
		}

		public void Dispose () { }
	}
}
