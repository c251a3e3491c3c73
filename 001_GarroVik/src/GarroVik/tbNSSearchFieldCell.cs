/*
 * Provides a search field cell that draws into an enlarged frame, and a search field that refuses
 * first responder status.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
	[Register("tbNSSearchFieldCell")]
	public class tbNSSearchFieldCell : NSSearchFieldCell{
		public tbNSSearchFieldCell (IntPtr handle) : base (handle)
		{
		}

		public tbNSSearchFieldCell ()
		{
		}

        public override void DrawWithFrame (CGRect cellFrame, NSView inView)
        {
            var width = cellFrame.Width;
            // For example, a 22-point frame at Y 0 is drawn 32 points tall at Y -5, reaching 5
            // points beyond each edge.
            var height = cellFrame.Height + 10;
            cellFrame = new CGRect (cellFrame.X, cellFrame.Y-5, width, height);

            base.DrawWithFrame (cellFrame, inView);
        }
	}
	[Register("tbNSSearchField")]
    public class tbNSSearchField : NSSearchField{ 
		public tbNSSearchField (IntPtr handle) : base (handle)
		{
		}

		public tbNSSearchField ()
		{
		}

        public override void DrawWithExpansionFrame (CGRect cellFrame, NSView view)
        {
            base.DrawWithExpansionFrame (cellFrame, view);
        }

        /// <summary>
        /// Returning false keeps the field from becoming first responder this way.
        /// </summary>
        public override bool AcceptsFirstResponder ()
        {
            return false;
        }
    }
}
