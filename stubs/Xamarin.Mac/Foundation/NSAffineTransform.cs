// Stand-in for Apple's frameworks (Xamarin.Mac): NSAffineTransform, a 2D affine matrix. Set, which
// would make it the transform of the current drawing, does nothing, as drawing does nothing.
using System;
using CoreGraphics;

namespace Foundation
{
	public partial class NSAffineTransform : NSObject
	{
		// x' = m11 x + m21 y + tX, y' = m12 x + m22 y + tY
		double m11 = 1, m12, m21, m22 = 1, tX, tY;

		public NSAffineTransform () { }

		// As Cocoa's, each step applies before the transform already there.
		public void Translate (nfloat deltaX, nfloat deltaY)
		{
			tX += m11 * deltaX + m21 * deltaY;
			tY += m12 * deltaX + m22 * deltaY;
		}

		public void RotateByDegrees (nfloat angle)
		{
			var r = angle * Math.PI / 180.0;
			double cos = Math.Cos (r), sin = Math.Sin (r);
			double a = m11 * cos + m21 * sin, b = m12 * cos + m22 * sin;
			double c = m21 * cos - m11 * sin, d = m22 * cos - m12 * sin;
			m11 = a; m12 = b; m21 = c; m22 = d;
		}

		public CGPoint TransformPoint (CGPoint aPoint)
		{
			return new CGPoint (m11 * aPoint.X + m21 * aPoint.Y + tX, m12 * aPoint.X + m22 * aPoint.Y + tY);
		}

		public void Set () { }

		// Nothing is drawn, so there is no graphics context to transform.
		public virtual void Concat () { }
	}
}
