// Stand-in for Apple's frameworks (Xamarin.Mac): MetalKit's view, its delegate and texture loader. The view keeps what is set and draws nothing; with no Metal device, the loader makes no texture.
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Metal;

namespace MetalKit
{
	[Register ("MTKView", true)]
	public partial class MTKView : NSView
	{
		public MTKView () { }
		public MTKView (IntPtr handle) : base (handle) { }
		public MTKView (NSCoder coder) : base (coder) { }

		public IMTLDevice Device { get; set; }
	}

	public abstract partial class MTKViewDelegate : NSObject
	{
		public abstract void Draw (MTKView view);
		public abstract void DrawableSizeWillChange (MTKView view, CGSize size);
	}

	public partial class MTKTextureLoader : NSObject
	{
		public MTKTextureLoader (IMTLDevice device) { }

		public IMTLTexture FromCGImage (CGImage cgImage, NSDictionary options, out NSError error)
		{
			error = null;
			return null;
		}
	}
}
