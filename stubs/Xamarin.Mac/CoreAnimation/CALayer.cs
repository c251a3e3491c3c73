// Stand-in for Apple's frameworks (Xamarin.Mac): CoreAnimation's layer. It keeps what is set and draws nothing.
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public partial class CALayer : NSObject
	{
		public CALayer () { }
		public CALayer (IntPtr handle) : base (handle) { }

		public virtual nfloat CornerRadius { get; set; }
		public virtual CGColor BackgroundColor { get; set; }
		public virtual float Opacity { get; set; } = 1;
	}

	public interface ICAMetalDrawable : Metal.IMTLDrawable
	{
		Metal.IMTLTexture Texture { get; }
	}

	// The layer of a Metal view. With no Metal device there is nothing to draw into, so it gives no drawable.
	public partial class CAMetalLayer : CALayer
	{
		public ICAMetalDrawable NextDrawable () { return null; }
	}
}
