/*
 * A plain view that holds a reference to another view in DisplayObjectView; only the frame
 * constructor sets it, so the other constructors leave it null.
 */
using System;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace GarroVik
{
    public class DisplayView : NSView
	{
        public NSView DisplayObjectView
        { get; set; }

        public DisplayView()
		{
		}

        public DisplayView(IntPtr handle) : base(handle)
        {
        }

        public DisplayView(CGRect frameRect, NSView displayView) : base(frameRect)
        {
            DisplayObjectView = displayView;
        }
    }
}
