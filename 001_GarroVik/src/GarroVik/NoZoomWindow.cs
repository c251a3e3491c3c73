/*
 * A window that ignores zoom requests, lets a caller see key presses before normal key handling,
 * and can center itself in its screen's usable area.
 */
using System;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
   internal class NoZoomWindow : tbNSWindow
    {
        public System.EventHandler<tbNSEventArgs> KeyDownHandler;

        public NoZoomWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen)
            : base(contentRect, aStyle, bufferingType, deferCreation, screen)
        {
            ReleasedWhenClosed = true;
            this.UseAquaAppearnce();
        }

        /// <summary>
        /// Left empty so zoom requests do nothing.
        /// </summary>
        public override void PerformZoom(Foundation.NSObject sender)
        {
        }

        public override void KeyDown(NSEvent theEvent)
        {
            // The caller's handler runs first, and base handling still follows.
            KeyDownHandler?.Invoke(this, new tbNSEventArgs(theEvent));
            base.KeyDown(theEvent);
        }

        public void Center()
        {
            try
            {
                var screenFrame = Screen.Frame;
                var visibleFrame = Screen.VisibleFrame;
                // For a visible area at X 0 that is 1440 wide, an 800-wide window gets x = 0 +
                // (1440 - 800) / 2 = 320.
                var p = new CGPoint(visibleFrame.X + ((visibleFrame.Width - Frame.Width) / 2), visibleFrame.Y + ((visibleFrame.Height - Frame.Height) / 2));
                SetFrameOrigin(p.ToInt());
            }
            catch (Exception ex)
            {
                // Any exception, such as having no screen, is logged and the window keeps its
                // position.
                Log.Warning(ex, "MainWindowConter.Center");
            }
        }
    }
}
