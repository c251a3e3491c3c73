/*
 * Fills its bounds with a rounded rectangle, using BackgroundColor or ThemeColor.LightGray when no
 * colour is set. AwakeFromNib sets 4-point radii and adds a mouse tracking area. SetStyle replaces
 * the colour and both radii. DrawRect logs any exception through Log.Warning instead of throwing.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    [Register("BackgroundView")]
    public class BackgroundView : NSView
    {

        public NSColor BackgroundColor { get; set; }
        public float xRadius { get; set; }
        public float yRadius { get; set; }

        public BackgroundView()
        {

        }

        public BackgroundView(IntPtr handle) : base(handle)
        {
            
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // ActiveAlways delivers enter, exit and move events even when the app is not active.
            // The area covers Bounds as they are at wake time.
            NSTrackingAreaOptions options = NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved;
            NSTrackingArea area = new NSTrackingArea(this.Bounds, options, this, null);
            this.AddTrackingArea(area);

            yRadius = 4.0f;
            xRadius = 4.0f;
        }

        /// <summary>
        /// The values are used on the next draw; this method does not mark the view for redisplay.
        /// </summary>
        public void SetStyle(NSColor backgroundColor, float xradius, float yradius)
        {
            BackgroundColor = backgroundColor;
            xRadius = xradius;
            yRadius = yradius;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                try
                {
                    var cornerRadius = 6f;

                    // A radius of zero is taken as unset and replaced with 6, then stored. A view
                    // made with the parameterless constructor never runs AwakeFromNib, so it draws
                    // with 6 by 6 corners.
                    if (xRadius == 0)
                    {
                        xRadius = cornerRadius;
                    }
                    if (yRadius == 0)
                    {
                        yRadius = cornerRadius;
                    }

                    // The path is built from Bounds, which is in the view's own coordinates.
                    var path = NSBezierPath.FromRoundedRect(this.Bounds, xRadius, yRadius);

                    if (BackgroundColor == null)
                    {
                        ThemeColor.LightGray.SetFill();
                    }
                    else
                    {
                        BackgroundColor.SetFill();
                    }
                    // A low flatness makes the curved corners smoother when they are drawn.
                    path.Flatness = 0.1F;
                    path.Fill();
                    path.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "BackgroundView.DrawRect");
                }
            }
        }    

        /// <summary>
        /// Returning true lets a mouse-down on this view drag the window.
        /// </summary>
        public override bool MouseDownCanMoveWindow
        {
            get { return true; }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
        }
    }
}
