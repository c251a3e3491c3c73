// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's paths. A path keeps the bounds of its
// points; filling, stroking and clipping do nothing.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSBezierPath : NSObject
	{
		public NSBezierPath () { }
		public NSBezierPath (IntPtr handle) : base (handle) { }
		public NSBezierPath (NSCoder coder) : base (coder) { }
		protected NSBezierPath (NSObjectFlag t) : base (t) { }

		bool empty = true;
		CGRect bounds;
		CGPoint current;

		public virtual nfloat LineWidth { get; set; } = 1;
		public virtual nfloat Flatness { get; set; } = 0.6f;
		public virtual CGRect Bounds { get { return bounds; } }

		void Add (CGPoint point)
		{
			current = point;
			if (empty) {
				bounds = new CGRect (point, CGSize.Empty);
				empty = false;
				return;
			}
			nfloat minX = point.X < bounds.X ? point.X : bounds.X;
			nfloat minY = point.Y < bounds.Y ? point.Y : bounds.Y;
			nfloat maxX = point.X > bounds.Right ? point.X : bounds.Right;
			nfloat maxY = point.Y > bounds.Bottom ? point.Y : bounds.Bottom;
			bounds = new CGRect (minX, minY, maxX - minX, maxY - minY);
		}

		void Add (CGRect rect)
		{
			Add (rect.Location);
			Add (new CGPoint (rect.Right, rect.Bottom));
		}

		public static NSBezierPath FromRect (CGRect rect)
		{
			var path = new NSBezierPath ();
			path.Add (rect);
			return path;
		}

		public static NSBezierPath FromRoundedRect (CGRect rect, nfloat xRadius, nfloat yRadius)
		{
			return FromRect (rect);
		}

		public static NSBezierPath FromOvalInRect (CGRect rect) { return FromRect (rect); }

		public static void FillRect (CGRect rect) { }
		public static void StrokeLine (CGPoint point1, CGPoint point2) { }

		public virtual void MoveTo (CGPoint point) { Add (point); }
		public virtual void LineTo (CGPoint point) { Add (point); }

		public virtual void CurveTo (CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2)
		{
			Add (controlPoint1);
			Add (controlPoint2);
			Add (endPoint);
		}

		public virtual void AppendPathWithArc (CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
		{
			AppendPathWithArc (center, radius, startAngle, endAngle);
		}

		public virtual void AppendPathWithArc (CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle)
		{
			Add (new CGRect (center.X - radius, center.Y - radius, radius * 2, radius * 2));
		}

		public virtual void AppendPathWithRoundedRect (CGRect rect, nfloat xRadius, nfloat yRadius)
		{
			Add (rect);
		}

		public virtual void TransformUsingAffineTransform (NSAffineTransform transform)
		{
			if (empty)
				return;
			var corners = new [] { bounds.Location, new CGPoint (bounds.Right, bounds.Y), new CGPoint (bounds.X, bounds.Bottom), new CGPoint (bounds.Right, bounds.Bottom) };
			empty = true;
			foreach (var corner in corners)
				Add (transform.TransformPoint (corner));
		}

		public virtual void ClosePath () { }
		public virtual void Fill () { }
		public virtual void Stroke () { }
		public virtual void AddClip () { }
	}
}
