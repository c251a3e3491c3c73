// Stand-in for Apple's frameworks (Xamarin.Mac): members the app's screens and cells call that the other stand-in files do not hold yet.
using System;
using CoreGraphics;

namespace AppKit
{
	public partial class NSBezierPath
	{
		public virtual void AppendPathWithArc (CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
		{
			AppendPathWithArc (center, radius, startAngle, endAngle);
		}
	}
}
