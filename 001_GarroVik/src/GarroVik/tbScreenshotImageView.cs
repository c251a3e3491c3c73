using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The mirrored phone screen. Between Start and Stop it shows ImageObject and passes the mouse
    /// on: as MouseEvent (down, drag, up at the view's point), or, with CanGestures, as one
    /// MousePressEvent per press (a click, a long click or a scroll in the direction dragged). In
    /// mark-up mode (CanDrawGraphics and a DrawGraphicsType) a press draws a mark of that type in
    /// DrawColor and PenLineWidth instead; a press on an existing mark selects it, and
    /// SelectionChanged is raised with the mark, or with null once a new one is drawn. SaveImage
    /// gives the screen with the marks on it.
    /// </summary>
    [Register("tbScreenshotImageView")]
    public class tbScreenshotImageView : NSImageView
    {
        // A press shorter than this is a click; a longer one that stays in place a long click.
        const double _longClickSeconds = 0.5;
        // A press that moves less than this is not a scroll.
        const double _scrollDistance = 10;

        readonly List<ScreenshotImageDrawItem> _drawItems = new List<ScreenshotImageDrawItem>();
        ScreenshotImageDrawItem _drawingItem;
        CGPoint _pressPoint;
        DateTime _pressTime;

        public event EventHandler<AirMouseEventArgs> MouseEvent;
        public event EventHandler SelectionChanged;
        public event EventHandler<GestureEventArgs> MousePressEvent;

        public tbScreenshotImageView()
        {
        }

        public tbScreenshotImageView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbScreenshotImageView(NSCoder coder) : base(coder)
        {
        }

        public bool CanGestures { get; set; }
        public bool CanDrawGraphics { get; set; }
        public ScreenshotImageDrawItemTypeEnum DrawGraphicsType { get; set; }
        public NSColor DrawColor { get; set; } = ThemeColor.Red;
        public DrawPenWidthEnum PenLineWidth { get; set; } = DrawPenWidthEnum.Mini;
        public int DrawFontSize { get; set; } = 14;

        public bool IsStarted { get; private set; }
        public AirFeatureTypeEnum DisplayMode { get; private set; }

        public NSImage ImageObject
        {
            get { return Image; }
            set { Image = value; }
        }

        public void Start(AirFeatureTypeEnum displayMode)
        {
            DisplayMode = displayMode;
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }

        /// <summary>
        /// Drops the screen image and the marks.
        /// </summary>
        public void Clear()
        {
            ImageObject = null;
            ClearDraw();
        }

        public void ClearDraw()
        {
            _drawItems.Clear();
            _drawingItem = null;
            NeedsDisplay = true;
        }

        /// <summary>
        /// Takes back the last mark, so that it can be drawn again.
        /// </summary>
        public void ReDo()
        {
            if (_drawItems.Count == 0)
                return;
            _drawItems.RemoveAt(_drawItems.Count - 1);
            NeedsDisplay = true;
        }

        /// <summary>
        /// The screen image at its own size with the marks drawn on it; null without an image.
        /// </summary>
        public NSImage SaveImage()
        {
            var image = ImageObject;
            if (image == null)
                return null;
            var size = image.Size;
            var result = new NSImage(size);
            result.LockFocus();
            image.Draw(new CGRect(CGPoint.Empty, size), CGRect.Empty, NSCompositingOperation.Copy, 1);
            drawItems(Bounds.Width == 0 ? 1 : size.Width / Bounds.Width, Bounds.Height == 0 ? 1 : size.Height / Bounds.Height);
            result.UnlockFocus();
            return result;
        }

        bool isDrawing
        {
            get { return CanDrawGraphics && DrawGraphicsType != ScreenshotImageDrawItemTypeEnum.None; }
        }

        CGPoint locationOf(NSEvent theEvent)
        {
            return ConvertPointFromView(theEvent.LocationInWindow, null);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            var point = locationOf(theEvent);
            if (isDrawing)
            {
                var hit = _drawItems.LastOrDefault(a => a.Bounds.Contains(point));
                if (hit != null)
                {
                    SelectionChanged?.Invoke(hit, EventArgs.Empty);
                    return;
                }
                _drawingItem = new ScreenshotImageDrawItem
                {
                    DrawType = DrawGraphicsType,
                    Color = DrawColor,
                    PenLineWidth = PenLineWidth,
                    FontSize = DrawFontSize,
                };
                _drawingItem.Points.Add(point);
                return;
            }
            if (!IsStarted)
                return;
            if (CanGestures)
            {
                _pressPoint = point;
                _pressTime = DateTime.Now;
                return;
            }
            MouseEvent?.Invoke(this, new AirMouseEventArgs(point, MouseEventTypeEnum.MouseDown));
        }

        public override void MouseDragged(NSEvent theEvent)
        {
            var point = locationOf(theEvent);
            if (_drawingItem != null)
            {
                if (_drawingItem.DrawType == ScreenshotImageDrawItemTypeEnum.Pen || _drawingItem.Points.Count < 2)
                    _drawingItem.Points.Add(point);
                else
                    _drawingItem.Points[_drawingItem.Points.Count - 1] = point;
                NeedsDisplay = true;
                return;
            }
            if (IsStarted && !CanGestures && !isDrawing)
                MouseEvent?.Invoke(this, new AirMouseEventArgs(point, MouseEventTypeEnum.MouseMove));
        }

        public override void MouseUp(NSEvent theEvent)
        {
            var point = locationOf(theEvent);
            if (_drawingItem != null)
            {
                _drawItems.Add(_drawingItem);
                _drawingItem = null;
                NeedsDisplay = true;
                SelectionChanged?.Invoke(null, EventArgs.Empty);
                return;
            }
            if (!IsStarted || isDrawing)
                return;
            if (CanGestures)
            {
                MousePressEvent?.Invoke(this, new GestureEventArgs(gestureOf(_pressPoint, point, DateTime.Now - _pressTime), _pressPoint, point) { Duration = (int)(DateTime.Now - _pressTime).TotalMilliseconds });
                return;
            }
            MouseEvent?.Invoke(this, new AirMouseEventArgs(point, MouseEventTypeEnum.MouseUp));
        }

        static GestureTypeEnum gestureOf(CGPoint start, CGPoint end, TimeSpan duration)
        {
            var dx = end.X - start.X;
            var dy = end.Y - start.Y;
            if (Math.Abs(dx) < _scrollDistance && Math.Abs(dy) < _scrollDistance)
                return duration.TotalSeconds < _longClickSeconds ? GestureTypeEnum.Click : GestureTypeEnum.LongClick;
            // The view is not flipped: a drag towards the top has a growing y.
            if (Math.Abs(dx) >= Math.Abs(dy))
                return dx < 0 ? GestureTypeEnum.LeftScroll : GestureTypeEnum.RightScroll;
            return dy > 0 ? GestureTypeEnum.UpScroll : GestureTypeEnum.DownScroll;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);
            drawItems(1, 1);
        }

        void drawItems(nfloat scaleX, nfloat scaleY)
        {
            var items = _drawingItem == null ? _drawItems : _drawItems.Concat(new[] { _drawingItem });
            foreach (var item in items)
            {
                if (item.Points.Count == 0)
                    continue;
                var points = item.Points.Select(a => new CGPoint(a.X * scaleX, a.Y * scaleY)).ToList();
                var first = points[0];
                var last = points[points.Count - 1];
                var rect = new CGRect((nfloat)Math.Min(first.X, last.X), (nfloat)Math.Min(first.Y, last.Y), (nfloat)Math.Abs(last.X - first.X), (nfloat)Math.Abs(last.Y - first.Y));
                item.Color?.Set();
                NSBezierPath path = null;
                switch (item.DrawType)
                {
                    case ScreenshotImageDrawItemTypeEnum.Square:
                        path = NSBezierPath.FromRect(rect);
                        break;
                    case ScreenshotImageDrawItemTypeEnum.Circular:
                        path = NSBezierPath.FromOvalInRect(rect);
                        break;
                    case ScreenshotImageDrawItemTypeEnum.Pen:
                    case ScreenshotImageDrawItemTypeEnum.Arrow:
                        path = new NSBezierPath();
                        path.MoveTo(first);
                        foreach (var p in points.Skip(1))
                            path.LineTo(p);
                        break;
                    case ScreenshotImageDrawItemTypeEnum.Text:
                        if (!string.IsNullOrEmpty(item.Text))
                        {
                            var text = new NSAttributedString(item.Text, font: ThemeFont.SystemFontOfSize(item.FontSize), foregroundColor: item.Color);
                            text.DrawInRect(new CGRect(first, text.Size));
                        }
                        break;
                }
                if (path != null)
                {
                    path.LineWidth = (int)item.PenLineWidth;
                    path.Stroke();
                }
            }
        }
    }
}
