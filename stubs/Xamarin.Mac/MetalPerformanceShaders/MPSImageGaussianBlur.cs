// Stand-in for Apple's frameworks (Xamarin.Mac): Metal Performance Shaders' Gaussian blur. With no Metal device it encodes nothing.
using System;
using Foundation;
using Metal;

namespace MetalPerformanceShaders
{
	public partial class MPSImageGaussianBlur : NSObject
	{
		public MPSImageGaussianBlur (IMTLDevice device, float sigma) { }

		public void EncodeToCommandBuffer (IMTLCommandBuffer commandBuffer, IMTLTexture sourceTexture, IMTLTexture destinationTexture) { }
	}
}
