// Stand-in for Apple's frameworks (Xamarin.Mac): Metal's device, command queue and buffer, textures and their descriptor. This machine has no Metal device here, so MTLDevice.SystemDefault is null.
using System;
using Foundation;

namespace Metal
{
	public enum MTLPixelFormat : ulong
	{
		Invalid = 0,
		BGRA8Unorm = 80,
	}

	public interface IMTLTexture : IDisposable
	{
	}

	public interface IMTLDrawable : IDisposable
	{
	}

	public interface IMTLCommandBuffer : IDisposable
	{
		void PresentDrawable (IMTLDrawable drawable);
		void Commit ();
		void WaitUntilCompleted ();
	}

	public interface IMTLCommandQueue : IDisposable
	{
		IMTLCommandBuffer CommandBuffer ();
	}

	public interface IMTLDevice : IDisposable
	{
		IMTLCommandQueue CreateCommandQueue ();
		IMTLTexture CreateTexture (MTLTextureDescriptor descriptor);
	}

	public static class MTLDevice
	{
		public static IMTLDevice SystemDefault { get { return null; } }
	}

	public partial class MTLTextureDescriptor : NSObject
	{
		public static MTLTextureDescriptor CreateTexture2DDescriptor (MTLPixelFormat pixelFormat, nuint width, nuint height, bool mipmapped)
		{
			return new MTLTextureDescriptor ();
		}
	}
}
