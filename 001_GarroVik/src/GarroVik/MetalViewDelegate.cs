/*
 * Renders a blurred copy of an image into an MTKView. Refresh stores the image, and every Draw
 * callback uploads it again as a texture. The delegate then encodes a Gaussian blur from that
 * texture into the view's next drawable, presents it and blocks until the GPU finishes. Refresh
 * must be called before the first draw, because LoadAssets reads _image.CGImage. The command queue
 * is created once per delegate and reused for every frame.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using MetalKit;
using MetalPerformanceShaders;
using Metal;

namespace GarroVik
{
	public class MetalViewDelegate:MTKViewDelegate
	{
		private MTKView _mtkView;
		private NSImage _image;
		public MetalViewDelegate(MTKView mtkView)
		{
			_mtkView = mtkView;
			commandQueue = _mtkView.Device.CreateCommandQueue();
		}

		IMTLCommandQueue commandQueue;
		IMTLTexture sourceTexture;

		void LoadAssets()
		{
			MTKTextureLoader textureLoader = new MTKTextureLoader(_mtkView.Device);
			var sourceImg = _image.CGImage;
			nuint width = (nuint)sourceImg.Width;
			nuint height = (nuint)sourceImg.Height;
            var textureDescriptor = MTLTextureDescriptor.CreateTexture2DDescriptor(MTLPixelFormat.BGRA8Unorm, width, height, false);
            sourceTexture = MTLDevice.SystemDefault.CreateTexture(textureDescriptor);
            NSError error;
            sourceTexture = textureLoader.FromCGImage(sourceImg, null, out error);
        }

        void Render()
        {
            LoadAssets();
            var commandBuffer = commandQueue.CommandBuffer();
            // The second argument is the blur's sigma. A new filter object is built on every
            // frame.
            var MPSBlur = new MPSImageGaussianBlur(_mtkView.Device, 10);
            var drawable = ((CoreAnimation.CAMetalLayer)_mtkView.Layer).NextDrawable();
            MPSBlur.EncodeToCommandBuffer(commandBuffer, sourceTexture, drawable.Texture);
            commandBuffer.PresentDrawable(drawable);
            commandBuffer.Commit();
            // The draw callback waits here until the GPU has finished, so frames never overlap.
            commandBuffer.WaitUntilCompleted();
            drawable.Dispose();
        }

        public override void Draw(MTKView view)
        {
            Render();
        }

        public override void DrawableSizeWillChange(MTKView view, CGSize size)
        {
        }

        /// <summary>
        /// This only swaps the image reference. The new picture appears on the view's next draw.
        /// </summary>
        public void Refresh(NSImage image)
        {
            _image = image;
        }
	}
}
