// Stand-in for Apple's frameworks (Xamarin.Mac): CoreGraphics' images, colours, colour spaces and bitmap contexts. An image keeps its size only; its pixels are blank.
using System;

namespace CoreGraphics
{
	[Flags]
	public enum CGBitmapFlags : uint
	{
		None = 0,
		PremultipliedLast = 1,
		PremultipliedFirst = 2,
		Last = 3,
		First = 4,
		NoneSkipLast = 5,
		NoneSkipFirst = 6,
		Only = 7,
		AlphaInfoMask = 31,
		FloatComponents = 256,
		ByteOrderMask = 28672,
		ByteOrderDefault = 0,
		ByteOrder16Little = 4096,
		ByteOrder32Little = 8192,
		ByteOrder16Big = 12288,
		ByteOrder32Big = 16384,
	}

	public partial class CGImage : IDisposable
	{
		public CGImage (nint width, nint height)
		{
			Width = width;
			Height = height;
		}

		public nint Width { get; private set; }
		public nint Height { get; private set; }

		public void Dispose () { }
	}

	public partial class CGColorSpace : IDisposable
	{
		public static CGColorSpace CreateDeviceRGB () { return new CGColorSpace (); }

		public void Dispose () { }
	}

	public partial class CGColor : IDisposable, IEquatable<CGColor>
	{
		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			Components = new nfloat [] { red, green, blue, alpha };
		}

		public nfloat [] Components { get; private set; }

		public bool Equals (CGColor other)
		{
			if (other == null)
				return false;
			for (int i = 0; i < Components.Length; i++)
				if (Components [i] != other.Components [i])
					return false;
			return true;
		}

		public override bool Equals (object obj) { return Equals (obj as CGColor); }
		public override int GetHashCode () { return Components [0].GetHashCode () ^ Components [1].GetHashCode () ^ Components [2].GetHashCode () ^ Components [3].GetHashCode (); }

		public void Dispose () { }
	}

	public partial class CGBitmapContext : IDisposable
	{
		public CGBitmapContext (IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGBitmapFlags bitmapInfo)
		{
			Data = data;
			Width = width;
			Height = height;
		}

		public IntPtr Data { get; private set; }
		public nint Width { get; private set; }
		public nint Height { get; private set; }

		public CGImage ToImage () { return new CGImage (Width, Height); }

		public void Dispose () { }
	}
}
