/*
 * Draws a filled panel shape with a small triangular pointer at the top centre when IsDrawMode is
 * on, and otherwise leaves drawing to NSView. The shape is built as one closed NSBezierPath from
 * Bounds on every DrawRect call and filled with ThemeColor.ViewBackgroudColor. A mouse-down on the
 * view can move the window. Every drag that enters the view raises OnDragFile before the base drag
 * result is returned.
 */
using System;

using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
    [Register("ArrowBackgroundView")]
    public class ArrowBackgroundView : NSView
    {
        /// <summary>
        /// Raised from DraggingEntered with the NSDraggingInfo as sender and EventArgs.Empty, on
        /// every entry.
        /// </summary>
        public EventHandler OnDragFile;

        public bool IsDrawMode { get; set; }
        /// <summary>
        /// Becomes true after the first draw that gets past the visibility check, so only later
        /// draws can be skipped.
        /// </summary>
        private bool _hasDrawRect;

        public ArrowBackgroundView()
        {
            Initialize();
        }

        public ArrowBackgroundView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ArrowBackgroundView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        public NSColor BackgroupColor { get; set; }

        public float xRadius { get; set; }
        public float yRadius { get; set; }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // The first draw always runs, even when nothing is visible; after that, a draw
                // with an empty visible rect returns early.
                if (VisibleRect().IsEmpty && _hasDrawRect)
                {
                    Console.WriteLine("tbSpecialButton VisibleRect is Empty");
                    return;
                }

                _hasDrawRect = true;
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    if (IsDrawMode)
                    {
                        var arrowHeight = 10f;
                        var arrowWidth = 20f;
                        var cornerRadius = 10f;

                        // Zero means unset, so both radii are replaced with 10 and stored. The
                        // path below uses the local cornerRadius rather than these properties.
                        if (xRadius == 0)
                        {
                            xRadius = cornerRadius;
                        }
                        if (yRadius == 0)
                        {
                            yRadius = cornerRadius;
                        }

                        var bounds = Bounds;
                        // The centre is cut to a whole number so the pointer tip sits on a whole
                        // point, for example width 201 gives 100.
                        var centerX = (int)(bounds.Width / 2f);

                        NSBezierPath path = new NSBezierPath();
                        path.Flatness = 0.1F;
                      
                        // The path runs clockwise from the tip at the top edge. With bounds 200 by
                        // 100 it goes from (100,100) to (110,90), then to (190,90). Each CurveTo
                        // ends a radius along the next edge and puts both control points on the
                        // corner, which rounds that corner.
                        path.MoveTo(new CGPoint(centerX, bounds.MaxY()));
                        path.LineTo((new CGPoint(centerX + arrowWidth / 2, bounds.MaxY() - arrowHeight)).ToInt());
                        path.LineTo(new CGPoint(bounds.MaxX() - cornerRadius, bounds.MaxY() - arrowHeight));
                        var point = new CGPoint(bounds.MaxX(), bounds.MaxY() - arrowHeight);
                        path.CurveTo(new CGPoint(bounds.MaxX(), bounds.MaxY() - arrowHeight - cornerRadius), point, point);
                        path.LineTo(new CGPoint(bounds.MaxX(), bounds.MinY() + cornerRadius));
                        var point2 = new CGPoint(bounds.MaxX(), bounds.MinY());
                        path.CurveTo(new CGPoint(bounds.MaxX() - cornerRadius, bounds.MinY()), point2, point2);//right corner
                        path.LineTo(new CGPoint(bounds.MinX() + cornerRadius, bounds.MinY()));   
                        var point3 = new CGPoint(bounds.X, bounds.Y);
                        path.CurveTo(new CGPoint(bounds.MinX(), bounds.MinY() + cornerRadius), point3, point3);//left corner
                        path.LineTo(new CGPoint(bounds.MinX(), bounds.MaxY() - arrowHeight - cornerRadius));
                        var point4 = new CGPoint(bounds.MinX(), bounds.MaxY() - arrowHeight);
                        path.CurveTo(new CGPoint(bounds.MinX() + cornerRadius, bounds.MaxY() - arrowHeight), point4, point4);//left corner
                        path.LineTo((new CGPoint(centerX - arrowWidth / 2, bounds.MaxY() - arrowHeight)).ToInt());
                        path.ClosePath();

                        // The fill colour comes from ThemeColor.ViewBackgroudColor and not from
                        // BackgroupColor.
                        ThemeColor.ViewBackgroudColor.SetFill();
                        path.Fill();
                        path.Dispose();
                    }
                    else
                    {
                        base.DrawRect(dirtyRect);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returning true lets a mouse-down on this view drag the whole window.
        /// </summary>
        public override bool MouseDownCanMoveWindow
        {
            get { return true; }
        }

        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            if (OnDragFile != null)
            {
                OnDragFile(sender, EventArgs.Empty);
            }

            return base.DraggingEntered(sender);
        }
    }
}
