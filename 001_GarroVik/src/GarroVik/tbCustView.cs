/*
 * View that fills its bounds with a rounded rectangle (radius 4) in BackgroundColor and outlines
 * it in light gray.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
	[Register("tbCustView")]
	public class tbCustView : NSView
	{
		#region Properties
		public NSColor BackgroundColor { get; set; }
		#endregion

		#region Constructors
		public tbCustView(IntPtr handle) : base(handle)
		{
		}

		public override void AwakeFromNib()
		{
			// Views loaded from a nib start white; views created in code reach DrawRect with no
			// color set.
			BackgroundColor = ThemeColor.White;
			base.AwakeFromNib();
		}

		public tbCustView()
		{

		}
		#endregion

		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				using (new NSAutoreleasePool())
				{
					NSBezierPath thisDraw = NSBezierPath.FromRoundedRect(Bounds, 4, 4);
					// Clipping to the path keeps the fill inside the rounded corners.
					thisDraw.AddClip();

					if (BackgroundColor == null)
					{
						// A missing color falls back to blue and is kept for later draws.
						BackgroundColor = ThemeColor.BlueColor;
					}

					BackgroundColor.SetFill();
					thisDraw.Fill();
					ThemeColor.LightGray.SetStroke();
					thisDraw.Stroke();
					thisDraw.Dispose();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
