/*
 * Parses nine-slice edge insets and, in one constructor, precomputes the nine matching source and
 * destination rectangles. Edges come as "left,top,right,bottom" text or as four floats; a null
 * string leaves all four at zero.
 */
using System;
using CoreGraphics;

namespace GarroVik
{
	public class SplitHelper
	{
		private float left;

		private float top;

		private float right;

		private float bottom;

		/// <summary>
		/// Both rect arrays are filled only by the constructor taking sizes with a non-null split;
		/// otherwise they stay null.
		/// </summary>
		private readonly CGRect[] imageRects;

		private readonly CGRect[] drawRects;

		public float Left
		{
			get
			{
				return this.left;
			}
			set
			{
				this.left = value;
			}
		}

		public float Top
		{
			get
			{
				return this.top;
			}
			set
			{
				this.top = value;
			}
		}

		public float Right
		{
			get
			{
				return this.right;
			}
			set
			{
				this.right = value;
			}
		}

		public float Bottom
		{
			get
			{
				return this.bottom;
			}
			set
			{
				this.bottom = value;
			}
		}

		public CGRect[] ImageRects
		{
			get
			{
				return this.imageRects;
			}
		}

		public CGRect[] DrawRects
		{
			get
			{
				return this.drawRects;
			}
		}

		public SplitHelper(string split)
		{
			this.Left = 0f;
			this.Top = 0f;
			this.Right = 0f;
			this.Bottom = 0f;
			if (split != null)
			{
				// Fewer than four comma-separated parts throws IndexOutOfRangeException, and a
				// non-numeric part throws from float.Parse; extra parts are ignored.
				string[] edges = split.Split(new char[]
				{
					','
				});
				this.Left = float.Parse(edges[0]);
				this.Top = float.Parse(edges[1]);
				this.Right = float.Parse(edges[2]);
				this.Bottom = float.Parse(edges[3]);
			}
		}

		public SplitHelper(string split, CGSize imgSize, CGSize drawSize)
		{
			this.Left = 0f;
			this.Top = 0f;
			this.Right = 0f;
			this.Bottom = 0f;
			if (split != null)
			{
				string[] edges = split.Split(new char[]
				{
					','
				});
				this.Left = float.Parse(edges[0]);
				this.Top = float.Parse(edges[1]);
				this.Right = float.Parse(edges[2]);
				this.Bottom = float.Parse(edges[3]);
				this.imageRects = new CGRect[9];
				this.drawRects = new CGRect[9];
				// Index order is bottom row 0 to 2, middle row 3 to 5 and top row 6 to 8, left to
				// right, since row 0 starts at y 0 with height Bottom. With a 30x30 image and
				// split "10,10,10,10", rect 4 is (10,10,10,10).
				this.ImageRects[0] = new CGRect(0f, 0f, this.Left, this.Bottom);
				this.ImageRects[1] = new CGRect(this.Left, 0f, imgSize.Width - this.Left - this.Right, this.Bottom);
				this.ImageRects[2] = new CGRect(imgSize.Width - this.Right, 0f, this.Right, this.Bottom);
				this.ImageRects[3] = new CGRect(0f, this.Bottom, this.Left, imgSize.Height - this.Bottom - this.Top);
				this.ImageRects[4] = new CGRect(this.Left, this.Bottom, imgSize.Width - this.Left - this.Right, imgSize.Height - this.Bottom - this.Top);
				this.ImageRects[5] = new CGRect(imgSize.Width - this.Right, this.Bottom, this.Right, imgSize.Height - this.Bottom - this.Top);
				this.ImageRects[6] = new CGRect(0f, imgSize.Height - this.Top, this.Left, this.Top);
				this.ImageRects[7] = new CGRect(this.Left, imgSize.Height - this.Top, imgSize.Width - this.Left - this.Right, this.Top);
				this.ImageRects[8] = new CGRect(imgSize.Width - this.Right, imgSize.Height - this.Top, this.Right, this.Top);
				// Corners keep their size in the destination while the edges and centre stretch:
				// for a 100x40 draw size with the same split, rect 4 becomes (10,10,80,20) and
				// rect 7 becomes (10,30,80,10).
				this.DrawRects[0] = new CGRect(0f, 0f, this.Left, this.Bottom);
				this.DrawRects[1] = new CGRect(this.Left, 0f, drawSize.Width - this.Left - this.Right, this.Bottom);
				this.DrawRects[2] = new CGRect(drawSize.Width - this.Right, 0f, this.Right, this.Bottom);
				this.DrawRects[3] = new CGRect(0f, this.Bottom, this.Left, drawSize.Height - this.Bottom - this.Top);
				this.DrawRects[4] = new CGRect(this.Left, this.Bottom, drawSize.Width - this.Left - this.Right, drawSize.Height - this.Bottom - this.Top);
				this.DrawRects[5] = new CGRect(drawSize.Width - this.Right, this.Bottom, this.Right, drawSize.Height - this.Bottom - this.Top);
				this.DrawRects[6] = new CGRect(0f, drawSize.Height - this.Top, this.Left, this.Top);
				this.DrawRects[7] = new CGRect(this.Left, drawSize.Height - this.Top, drawSize.Width - this.Left - this.Right, this.Top);
				this.DrawRects[8] = new CGRect(drawSize.Width - this.Right, drawSize.Height - this.Top, this.Right, this.Top);
			}
		}

		/// <summary>
		/// Sets only the edges; ImageRects and DrawRects stay null.
		/// </summary>
		public SplitHelper(float left, float top, float right, float bottom)
		{
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}
	}
}
