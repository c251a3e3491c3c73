/*
 * Holds nine-slice insets parsed from a "left,top,right,bottom" string. With the sized constructor
 * it also holds the nine matching rectangles in the source image and in the target area. Indices
 * run left to right from the bottom row up: 0 to 2 at y 0, 3 to 5 in the middle, and 6 to 8 at
 * height minus Top. Corners keep their inset size in both arrays, while the edges and centre
 * stretch to drawSize.
 */
using System;
using CoreGraphics;
namespace GarroVik {
	public class SplitHelper {
		public float Left{get;set;}
		public float Top{get;set;}
		public float Right{get;set;}
		public float Bottom{get;set;}
		public CGRect[] ImageRects{get;}
		public CGRect[] DrawRects{get;}
		public SplitHelper (string split)
		{
			Left = 0;
			Top = 0;
			Right = 0;
			Bottom = 0;
			if (split != null) {
				// Needs four comma-separated numbers: fewer throws IndexOutOfRangeException, and a
				// non-number throws FormatException from float.Parse under the current culture.
				// Extra fields are ignored.
				string[] ss = split.Split (',');
				Left = float.Parse (ss [0]);
				Top = float.Parse (ss [1]);
				Right = float.Parse (ss [2]);
				Bottom = float.Parse (ss [3]);
			}
		}
		/// <summary>
		/// With a null split the insets stay 0 and ImageRects and DrawRects stay null, and the
		/// other two constructors never fill them. For example, a 30x30 image with insets of 10
		/// each and a drawSize of 100x40 gives ImageRects[4] (10,10,10,10) and DrawRects[4]
		/// (10,10,80,20).
		/// </summary>
		public SplitHelper (string split,CGSize imgSize,CGSize drawSize)
		{
			Left = 0;
			Top = 0;
			Right = 0;
			Bottom = 0;
			if (split != null) {
				string[] ss = split.Split (',');
				Left = float.Parse (ss [0]);
				Top = float.Parse (ss [1]);
				Right = float.Parse (ss [2]);
				Bottom = float.Parse (ss [3]);
				ImageRects = new CGRect[9];
				DrawRects = new CGRect[9];
				ImageRects [0] = new CGRect (0.0F, 0.0F, Left, Bottom);
				ImageRects [1] = new CGRect (Left, 0, imgSize.Width - Left - Right, Bottom);
				ImageRects [2] = new CGRect (imgSize.Width - Right, 0, Right, Bottom);
				ImageRects [3] = new CGRect (0, Bottom, Left, imgSize.Height - Bottom - Top);
				ImageRects [4] = new CGRect (Left, Bottom, imgSize.Width - Left - Right, imgSize.Height - Bottom - Top);
				ImageRects [5] = new CGRect (imgSize.Width - Right, Bottom, Right, imgSize.Height - Bottom - Top);
				ImageRects [6] = new CGRect (0, imgSize.Height - Top, Left, Top);
				ImageRects [7] = new CGRect (Left, imgSize.Height - Top, imgSize.Width - Left - Right, Top);
				ImageRects [8] = new CGRect (imgSize.Width - Right, imgSize.Height - Top, Right, Top);

				DrawRects [0] = new CGRect (0.0F, 0.0F, Left, Bottom);
				DrawRects [1] = new CGRect (Left, 0, drawSize.Width - Left - Right, Bottom);
				DrawRects [2] = new CGRect (drawSize.Width - Right, 0, Right, Bottom);
				DrawRects [3] = new CGRect (0, Bottom, Left, drawSize.Height - Bottom - Top);
				DrawRects [4] = new CGRect (Left, Bottom, drawSize.Width - Left - Right, drawSize.Height - Bottom - Top);
				DrawRects [5] = new CGRect (drawSize.Width - Right, Bottom, Right, drawSize.Height - Bottom - Top);
				DrawRects [6] = new CGRect (0, drawSize.Height - Top, Left, Top);
				DrawRects [7] = new CGRect (Left, drawSize.Height - Top, drawSize.Width - Left - Right, Top);
				DrawRects [8] = new CGRect (drawSize.Width - Right, drawSize.Height - Top, Right, Top);
			}
		}

		public SplitHelper (float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
}
