/*
 * Turns input over an image view into one stream of MouseEvent notifications, each with a
 * window-space point and a down, move or up type. Left and right button drags, two-finger trackpad
 * touches and phased scroll gestures each become a down, some moves and an up, and the right
 * button is flagged with HasOtherPoint. Plain wheel ticks are only counted in ScrollWheel. A
 * repeating timer set up by Start drains that count every 0.2 seconds and replays it as a short
 * synthetic drag, and Stop cancels the timer. DisplayImageObject just pairs any owner object with
 * a table cell view.
 */
using System;
using System.Diagnostics;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Pairs an owner object with a table cell view; the parameterless constructor leaves both
    /// null.
    /// </summary>
    public class DisplayImageObject
    {        
        public DisplayImageObject()
        {
            Owner = null;
            CellView = null;
        }

        public DisplayImageObject(object owner, NSTableCellView rowView)
        {
            Owner = owner;
            this.CellView = rowView;
        }

        public object Owner {
            get;
            set;
        }
        public NSTableCellView CellView
        {
            get;
            set;
        }
    }

    [Register("tbScreehshotImageView")]
    public partial class tbScreehshotImageView : NSImageView
    {
        NSTrackingArea _trackingArea;
        /// <summary>
        /// Window location of the event that began a two-finger touch; the touch offsets are added
        /// to it.
        /// </summary>
        CGPoint _initialPoint;
        /// <summary>
        /// Last synthetic pointer position, shared by phased scrolling, plain wheel ticks and the
        /// timer replay.
        /// </summary>
        CGPoint _point;
        bool _isBegan;
        /// <summary>
        /// Slot 0 holds the reference finger whose movement drives the pointer; both arrays always
        /// keep two entries.
        /// </summary>
        NSTouch[] _initialTouches = new NSTouch[2];
        NSTouch[] _currentTouches = new NSTouch[2];

        /// <summary>
        /// Plain wheel ticks seen since the last timer tick; timerFired uses it as a speed
        /// multiplier and then resets it.
        /// </summary>
        int _scrollCount;
        NSTimer _timer;
        /// <summary>
        /// Direction of the last plain wheel tick, chosen in ScrollWheel and read by timerFired.
        /// </summary>
        ScreenRotation _rotation;

        AirMirrorMode _mode;

        public event EventHandler<AirMouseEventArgs> MouseEvent;

        #region Constructors

        // Called when created from unmanaged code
        public tbScreehshotImageView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public tbScreehshotImageView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public tbScreehshotImageView()
        {
            Initialize();
        }
        #endregion

        void ReleaseDesignerOutlets()
        {
        }

        void Initialize()
        {
            
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // Needed for the Touches overrides below to receive trackpad touches; it is set only
            // on the nib path, not in the constructors.
            this.AcceptsTouchEvents = true;
        }

        public void Start(AirMirrorMode mode)
        {
            this._mode = mode;

            // Invalidating an earlier timer stops repeated Start calls from leaving several timers
            // firing.
            if (_timer != null) {
                _timer.Invalidate();
            }
            // Repeats every 0.2 seconds and calls timerFired through its selector, which is why
            // that method is exported as "timerFired".
            _timer = NSTimer.CreateScheduledTimer(0.2, this, new Selector("timerFired"), null, true);
        }

        public void Stop()
        {
            if (_timer != null) {
                _timer.Invalidate();
            }
            _timer = null;
            // Puts the cursor back to the standard arrow.
            NSCursor.ArrowCursor.Set();
        }

        #region Mouse Events
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // Removing the old area first leaves exactly one tracking area, sized to the current
            // Bounds, after each update.
            if (this._trackingArea != null) {
                this.RemoveTrackingArea(_trackingArea);
            }

            this._trackingArea = new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.ActiveAlways
                                                                | NSTrackingAreaOptions.MouseMoved 
                                                                | NSTrackingAreaOptions.MouseEnteredAndExited,
                                                    this,
                                                    null);

            this.AddTrackingArea(_trackingArea);
        }

        // NSEvent.LocationInWindow 은 원점이 좌측 하단이다.
        void onMouseEvent(CGPoint point, MouseEventType mouseType, bool hasOtherPoint = false)
        {
            // Raised only when there is a subscriber; the point is passed on unchanged, so
            // receivers get window coordinates.
            if (MouseEvent != null) {
                MouseEvent(this, new AirMouseEventArgs(point, (MouseEventTypeEnum)mouseType) { HasOtherPoint = hasOtherPoint });
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Runs its own tracking loop until the button is released: NextEventMatchingMask
            // blocks until the next drag or up event arrives.
            onMouseEvent(theEvent.LocationInWindow, MouseEventType.MouseDown);

            while (true) {
                // Stops tracking if the view has left its window, and no MouseUp is sent in that
                // case.
                if (this.Window == null) {                    
                    break;
                }

                var mouseUpEvent = this.Window.NextEventMatchingMask(NSEventMask.LeftMouseDragged | NSEventMask.LeftMouseUp);

                var newLocal = mouseUpEvent.LocationInWindow;
                // Only the in-view test uses view coordinates; the events still carry window
                // coordinates.
                var curPoint = ConvertPointFromView(newLocal, null);
                var isInRect = IsMouseInRect(curPoint, Bounds);

                switch (mouseUpEvent.Type) {
                    case NSEventType.LeftMouseDragged:
                    {
                        if (isInRect) {
                            onMouseEvent(mouseUpEvent.LocationInWindow, MouseEventType.MouseMove);
                        } else {
                            // Dragging out of the view ends the gesture with a MouseUp at the
                            // outside point, and later drags are not tracked.
                            onMouseEvent(mouseUpEvent.LocationInWindow, MouseEventType.MouseUp);
                            return;
                        }
                    }
                    break;
                    case NSEventType.LeftMouseUp:
                    {
                        onMouseEvent(mouseUpEvent.LocationInWindow, MouseEventType.MouseUp);
                        return;
                    }

                }
            }
        }

        public override void RightMouseDown(NSEvent theEvent)
        {
            // Same loop as MouseDown for the right button, with every event flagged HasOtherPoint.
            onMouseEvent(theEvent.LocationInWindow, MouseEventType.MouseDown, true);

            while (true) {
                if (this.Window == null) {
                    break;
                }

                var mouseUpEvent = this.Window.NextEventMatchingMask(NSEventMask.RightMouseDragged | NSEventMask.RightMouseUp);

                var newLocal = mouseUpEvent.LocationInWindow;
                var curPoint = ConvertPointFromView(newLocal, null);
                var isInRect = IsMouseInRect(curPoint, Bounds);

                switch (mouseUpEvent.Type) {
                    case NSEventType.RightMouseDragged:
                    {
                        if (isInRect) {
                            onMouseEvent(mouseUpEvent.LocationInWindow, MouseEventType.MouseMove, true);
                        } else {
                            onMouseEvent(mouseUpEvent.LocationInWindow, MouseEventType.MouseUp, true);
                            return;
                        }
                    }
                    break;
                    case NSEventType.RightMouseUp:
                    {
                        onMouseEvent(mouseUpEvent.LocationInWindow, MouseEventType.MouseUp, true);
                        return;
                    }

                }
            }
        }

        public override void TouchesBeganWithEvent(NSEvent theEvent)
        {
            try {
                var touches = theEvent.TouchesMatchingPhase(NSTouchPhase.Touching, this);

                // Only exactly two touching fingers start a gesture; one, three or more fingers
                // send nothing.
                if (touches.Count == 2) {
                    _initialPoint = theEvent.LocationInWindow;

                    // The order of the touch set is not stable between events, so
                    // TouchesMovedWithEvent matches fingers by Identity, not by position.
                    var all = touches.ToArray<NSTouch>();
                    _initialTouches[0] = all[0];
                    _initialTouches[1] = all[1];

                    _currentTouches[0] = _initialTouches[0];
                    _currentTouches[1] = _initialTouches[1];

                    // The MouseDown uses the event's window location, not a finger position.
                    onMouseEvent(_initialPoint, MouseEventType.MouseDown);
                }
            } catch (Exception ex) {
                Log.Warning(ex, "TouchesBeganWithEvent");
            }
        }

        public override void TouchesMovedWithEvent(NSEvent theEvent)
        {
            try {
                var touches = theEvent.TouchesMatchingPhase(NSTouchPhase.Touching, this);

                // Checking slot 0 ignores moves made before any two-finger start.
                if (   touches.Count == 2 
                    && _initialTouches[0] != null) {

                    var movedTouches = touches.ToArray<NSTouch>();
                    _currentTouches[0] = null;
                    _currentTouches[1] = null;
                    // 준비된 이벤트 중 이전에 있던것과 현재 얻어진 이벤트를 비교하여 
                    // 이벤트 수행한다. 

                    var event0 = movedTouches[0];
                    // The finger whose Identity equals the reference finger goes into slot 0 and
                    // any other finger into slot 1. If neither matches, slot 0 stays null, and the
                    // exception thrown by the offset below is caught and logged.
                    if (event0.Identity.Equals(_initialTouches[0].Identity)) {
                        _currentTouches[0] = event0;
                    } else {
                        _currentTouches[1] = event0;
                    }

                    var event1 = movedTouches[1];
                    if (event1.Identity.Equals(_initialTouches[0].Identity)) {
                        _currentTouches[0] = event1;
                    } else {
                        _currentTouches[1] = event1;
                    }

                    var deltaPoint = CGPoint.Empty;
                    // NormalizedPosition runs from 0 to 1 across the pad, so scaling by DeviceSize
                    // gives a distance. For example, moving from 0.40 to 0.50 on a pad 100 wide
                    // adds 10 to X.
                    deltaPoint.X = (_currentTouches[0].NormalizedPosition.X - _initialTouches[0].NormalizedPosition.X) * _currentTouches[0].DeviceSize.Width;
                    deltaPoint.Y = (_currentTouches[0].NormalizedPosition.Y - _initialTouches[0].NormalizedPosition.Y) * _currentTouches[0].DeviceSize.Height;

                    var currentPoint = _initialPoint;
                    currentPoint.X += deltaPoint.X;
                    currentPoint.Y += deltaPoint.Y;

                    // MouseMove carries the starting point plus the offset from the starting
                    // touch, as an absolute position.
                    onMouseEvent(currentPoint, MouseEventType.MouseMove);
                }
            } catch (Exception ex) {
                Log.Warning(ex, "TouchesMovedWithEvent");
            }
        }

        public override void TouchesEndedWithEvent(NSEvent theEvent)
        {
            try {
                var touches = theEvent.TouchesMatchingPhase(NSTouchPhase.Ended, this);

                // Takes the first ended touch, whichever finger it is; if there are no ended
                // touches, the indexing throws and the catch logs it.
                var touchEvent = touches.ToArray<NSTouch>()[0];
                var deltaPoint = CGPoint.Empty;

                // The slots are filled in TouchesBeganWithEvent and not cleared anywhere in this
                // class, so this returns only before the first two-finger start.
                if (_initialTouches.Length == 0 || _initialTouches[0] == null) {
                    return;
                }

                // Uses the same offset formula as TouchesMovedWithEvent, applied to the ended
                // finger.
                deltaPoint.X = (touchEvent.NormalizedPosition.X - _initialTouches[0].NormalizedPosition.X) * touchEvent.DeviceSize.Width;
                deltaPoint.Y = (touchEvent.NormalizedPosition.Y - _initialTouches[0].NormalizedPosition.Y) * touchEvent.DeviceSize.Height;

                var currentPoint = _initialPoint;
                currentPoint.X += deltaPoint.X;
                currentPoint.Y += deltaPoint.Y;

                onMouseEvent(currentPoint, MouseEventType.MouseUp);

            } catch (Exception ex) {
                Log.Warning(ex, "TouchesEndedWithEvent");
            }
        }

        public override void ScrollWheel(NSEvent theEvent)
        {
            var deltaX = theEvent.ScrollingDeltaX;
            var deltaY = theEvent.ScrollingDeltaY;

            var phase  = theEvent.Phase;
            var momentPhase = theEvent.MomentumPhase;

            // A phased gesture restarts from the pointer location at Began; otherwise it keeps
            // building on _point.
            var point = (phase == NSEventPhase.Began) ? theEvent.LocationInWindow : this._point;
            // Phased trackpad scrolling without momentum becomes a drag, and momentum events are
            // ignored. For example, Began at (100, 200) with deltaX 0 and deltaY 5 sends MouseDown
            // at (100, 195).
            if (   phase != NSEventPhase.None 
                && momentPhase == NSEventPhase.None) {
                point.X += deltaX;
                point.Y -= deltaY;
                this._point = point;

                // Other phases, such as MayBegin or Cancelled, still move _point but send nothing.
                switch (phase) {
                    case NSEventPhase.Began:
                        onMouseEvent(point, MouseEventType.MouseDown);
                        break;
                    case NSEventPhase.Changed:
                        onMouseEvent(point, MouseEventType.MouseMove);
                        break;
                    case NSEventPhase.Ended:
                        onMouseEvent(point, MouseEventType.MouseUp);
                        break;
                }
            }

            // Events with no phase and no momentum are plain wheel ticks: they are only counted
            // here and replayed by timerFired.
            if (phase == NSEventPhase.None && momentPhase == NSEventPhase.None) {
                // The vertical sign wins over the horizontal one; a tick with both deltas zero
                // keeps the previous direction but is still counted.
                if (deltaY < 0) {
                    _rotation = ScreenRotation.DownRotation;
                } else if (deltaY > 0) {
                    _rotation = ScreenRotation.Normal;
                } else if (deltaX < 0) {
                    _rotation = ScreenRotation.RightRotation;
                } else if (deltaX > 0) {
                    _rotation = ScreenRotation.LeftRotation;
                }
                ++_scrollCount;
                // The replay starts at the pointer location of the latest tick.
                _point = theEvent.LocationInWindow;

                Log.Debug("{0} scrollingDeltaX={1} scrollingDeltaY={2}", theEvent.ToString(), deltaX, deltaY);
            }
        }

        [Export("onMouseUp")]
        void onMouseUp()
        {
            // Clears the flag before sending, so this MouseUp is sent once for each set of the
            // flag.
            if (_isBegan) {
                _isBegan = false;
                onMouseEvent(this._point, MouseEventType.MouseUp);
            }
        }

        [Export("timerFired")]
        void timerFired()
        {
            // Copies the shared state before replaying it.
            var scrollCount = _scrollCount;
            var point = _point;
            var rotation = this._rotation;

            // Each step moves 1% of the view size times the tick count, so faster scrolling drags
            // farther. With an 800-high view, 3 ticks and Normal, Y drops by 8 × 3 = 24 each step
            // and by 216 over the nine steps.
            var deltaWidth = Bounds.Width * 0.01f;
            var deltaHeight = Bounds.Height * 0.01f;

            if (scrollCount > 0) {
                Log.Debug("Scroll Wheel -> scrollCount: {0}, origin: {1}, rotation: {2}", scrollCount, point, rotation);
                CGPoint drawPoint = point;
                // 첫 포인트는 MouseDown 이다.
                onMouseEvent(drawPoint, MouseEventType.MouseDown);
                // After the MouseDown come nine events: eight MouseMoves, then a MouseUp when i is
                // 9.
                for (var i = 1; i < 10; i++) {
                    // Sleeps on the thread running the timer, which blocks it for about 90 ms for
                    // each replay.
                    System.Threading.Thread.Sleep(10);
                    switch (rotation) {
                        case ScreenRotation.Normal:
                            drawPoint.Y -= deltaHeight * scrollCount;
                            break;
                        case ScreenRotation.DownRotation:
                            drawPoint.Y += deltaHeight * scrollCount;
                            break;
                        case ScreenRotation.LeftRotation:
                            drawPoint.X -= deltaWidth * scrollCount;
                            break;
                        case ScreenRotation.RightRotation:
                            drawPoint.X += deltaWidth * scrollCount;
                            break;
                    }
                    onMouseEvent(drawPoint, (i == 9 ? MouseEventType.MouseUp : MouseEventType.MouseMove));
                }
            }

            // Reset on every tick, whether or not anything was replayed, so each count covers only
            // the ticks since the previous timer tick.
            _scrollCount = 0;
        }
        #endregion
    }
}
