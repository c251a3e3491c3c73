// Stand-in for Apple's frameworks (Xamarin.Mac): CoreGraphics' points, sizes and rectangles.
using System;
using System.Drawing;

namespace CoreGraphics
{
	public partial struct CGPoint : IEquatable<CGPoint>
	{
		public static readonly CGPoint Empty;

		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }
		public CGPoint (double x, double y) { X = (nfloat)x; Y = (nfloat)y; }
		public CGPoint (float x, float y) { X = x; Y = y; }

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public bool IsEmpty { get { return X == 0 && Y == 0; } }

		public static bool operator == (CGPoint a, CGPoint b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator != (CGPoint a, CGPoint b) { return !(a == b); }
		public bool Equals (CGPoint other) { return this == other; }
		public override bool Equals (object obj) { return obj is CGPoint && this == (CGPoint)obj; }
		public override int GetHashCode () { return X.GetHashCode () ^ (Y.GetHashCode () << 7); }
		public override string ToString () { return string.Format ("{{X={0}, Y={1}}}", X, Y); }

		public static implicit operator CGPoint (PointF point) { return new CGPoint (point.X, point.Y); }
		public static implicit operator PointF (CGPoint point) { return new PointF ((float)point.X, (float)point.Y); }
	}

	public partial struct CGSize : IEquatable<CGSize>
	{
		public static readonly CGSize Empty;

		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }
		public CGSize (double width, double height) { Width = (nfloat)width; Height = (nfloat)height; }
		public CGSize (float width, float height) { Width = width; Height = height; }
		public CGSize (CGSize size) { Width = size.Width; Height = size.Height; }

		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public bool IsEmpty { get { return Width == 0 && Height == 0; } }

		public static bool operator == (CGSize a, CGSize b) { return a.Width == b.Width && a.Height == b.Height; }
		public static bool operator != (CGSize a, CGSize b) { return !(a == b); }
		public bool Equals (CGSize other) { return this == other; }
		public override bool Equals (object obj) { return obj is CGSize && this == (CGSize)obj; }
		public override int GetHashCode () { return Width.GetHashCode () ^ (Height.GetHashCode () << 7); }
		public override string ToString () { return string.Format ("{{Width={0}, Height={1}}}", Width, Height); }

		public static implicit operator CGSize (SizeF size) { return new CGSize (size.Width, size.Height); }
		public static implicit operator SizeF (CGSize size) { return new SizeF ((float)size.Width, (float)size.Height); }

		public Size ToSize () { return new Size ((int)Width, (int)Height); }
	}

	public partial struct CGRect : IEquatable<CGRect>
	{
		public static readonly CGRect Empty;

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) { Location = new CGPoint (x, y); Size = new CGSize (width, height); }
		public CGRect (double x, double y, double width, double height) : this ((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
		public CGRect (float x, float y, float width, float height) : this ((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height) { }
		public CGRect (CGPoint location, CGSize size) { Location = location; Size = size; }

		public CGPoint Location { get; set; }
		public CGSize Size { get; set; }

		public nfloat X { get { return Location.X; } set { Location = new CGPoint (value, Y); } }
		public nfloat Y { get { return Location.Y; } set { Location = new CGPoint (X, value); } }
		public nfloat Width { get { return Size.Width; } set { Size = new CGSize (value, Height); } }
		public nfloat Height { get { return Size.Height; } set { Size = new CGSize (Width, value); } }
		public nfloat Left { get { return X; } }
		public nfloat Top { get { return Y; } }
		public nfloat Right { get { return X + Width; } }
		public nfloat Bottom { get { return Y + Height; } }
		public nfloat GetMinX () { return X; }
		public nfloat GetMinY () { return Y; }
		public nfloat GetMidX () { return X + Width / 2; }
		public nfloat GetMidY () { return Y + Height / 2; }
		public nfloat GetMaxX () { return X + Width; }
		public nfloat GetMaxY () { return Y + Height; }
		public bool IsEmpty { get { return Width <= 0 || Height <= 0; } }

		public bool Contains (CGPoint p) { return p.X >= X && p.X < X + Width && p.Y >= Y && p.Y < Y + Height; }
		public bool Contains (CGRect r) { return r.X >= X && r.Y >= Y && r.Right <= Right && r.Bottom <= Bottom; }
		public bool IntersectsWith (CGRect r) { return r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom; }

		// Grows the rectangle by x on the left and right and by y on the top and bottom (shrinks it when negative).
		public static CGRect Inflate (CGRect rect, nfloat x, nfloat y) { return new CGRect (rect.X - x, rect.Y - y, rect.Width + 2 * x, rect.Height + 2 * y); }

		// The smallest rectangle that holds both.
		public CGRect UnionWith (CGRect r)
		{
			var x = X < r.X ? X : r.X;
			var y = Y < r.Y ? Y : r.Y;
			var right = Right > r.Right ? Right : r.Right;
			var bottom = Bottom > r.Bottom ? Bottom : r.Bottom;
			return new CGRect (x, y, right - x, bottom - y);
		}

		public static bool operator == (CGRect a, CGRect b) { return a.Location == b.Location && a.Size == b.Size; }
		public static bool operator != (CGRect a, CGRect b) { return !(a == b); }
		public bool Equals (CGRect other) { return this == other; }
		public override bool Equals (object obj) { return obj is CGRect && this == (CGRect)obj; }
		public override int GetHashCode () { return Location.GetHashCode () ^ (Size.GetHashCode () << 3); }
		public override string ToString () { return string.Format ("{{X={0},Y={1},Width={2},Height={3}}}", X, Y, Width, Height); }

		public static implicit operator CGRect (RectangleF rect) { return new CGRect (rect.X, rect.Y, rect.Width, rect.Height); }
		public static implicit operator RectangleF (CGRect rect) { return new RectangleF ((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height); }
	}
}
