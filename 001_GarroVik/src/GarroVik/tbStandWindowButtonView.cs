/*
 * Custom title-bar view that places its own close, minimize, zoom and full-screen buttons.
 * Assigning StandWindowButtons once creates the chosen tbStandardWindowButton instances and lays
 * them out left to right. It also subscribes to application activate and resign notifications,
 * which switch every button between its active and inactive look. A tracking area feeds MouseMoved
 * and MouseExited, which hit-test the pointer against the whole button strip so the buttons
 * highlight together. Layout depends on TitleHeight and ButtonRect and runs again whenever either
 * rect property is set.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;
using System.Collections.Generic;
namespace GarroVik
{
    [Register ("tbStandWindowButtonView")]
    public class tbStandWindowButtonView : NSView
    {
        /// <summary>
        /// Layout uses only the Left, Width and Height of this rect. The vertical position is
        /// recomputed from Frame and TitleHeight, and Left is replaced by 8 when TitleHeight is 0.
        /// </summary>
        private CGRect _buttonRect = new CGRect (16, 10, 12, 12);
        private CGRect _normalButtonRect = new CGRect (10, 10, 12, 12);
        private StandWindowButtonEnum _StandWindowButtons;
        List<NSButton> _buttons = new List<NSButton> ();
        /// <summary>
        /// Horizontal gap between buttons. The hit-test strip uses it, and layout advances by the
        /// same 8 points.
        /// </summary>
        private const float _buttonSplitWidth = 8;
        private const float _mouseMoveSplit = 6;
        /// <summary>
        /// Height of the title strip at the top of the view; 0 selects the corner layout. It is
        /// read only when layout runs, so set it before the buttons or a rect.
        /// </summary>
        public int TitleHeight;
        public float CornerRadius = 4.0f;
        public NSColor BackgroundColor {
            get;
            set;
        }

        public tbStandWindowButtonView ()
        {
        }

        /// <summary>
        /// Only the native-handle constructor applies the theme background; the parameterless one
        /// leaves BackgroundColor null.
        /// </summary>
        public tbStandWindowButtonView (IntPtr handle) : base (handle)
        {
            BackgroundColor = ThemeColor.ViewBackgroudColor;
        }

        public CGRect ButtonRect {
            get {
                return _buttonRect;
            }
            set {
                _buttonRect = value;
                changeButtonLocation ();
            }
        }

        public CGRect NormalButtonRect {
            get {
                return _normalButtonRect;
            }
            set {
                _normalButtonRect = value;
                changeButtonLocation ();
            }
        }
        #region button show
        public StandWindowButtonEnum StandWindowButtons {
            get {
                return _StandWindowButtons;
            }
            set {
                // Works only once: after buttons exist, later assignments are ignored, so the
                // button set cannot be changed or cleared.
                if (_buttons != null && _buttons.Count > 0) {
                    return;
                }

                _StandWindowButtons = value;
                addButtons (value);
            }
        }

        private void didBecomeActiveNotification ()
        {
            if (_buttons != null && _buttons.Count > 0) {
                _buttons.ForEach (obj => {
                    obj.ToObject<tbStandardWindowButton>().IsActivated = true;
                });
            }
        }

        private void didResignActiveNotification ()
        {
            if (_buttons != null && _buttons.Count > 0) {
                _buttons.ForEach (obj => {
                    obj.ToObject<tbStandardWindowButton>().IsActivated = false;
                });
            }
        }

        /// <summary>
        /// Write-only switch that pushes the application's active state to every button.
        /// </summary>
        public bool IsActivated {
            set {
                if (value) {
                    didBecomeActiveNotification ();
                } else {
                    didResignActiveNotification ();
                }
            }
        }

        /// <summary>
        /// Write-only. It sets the hover flag on all buttons at once, so they redraw with their
        /// hover images together.
        /// </summary>
        public bool IsMouseEntered {
            set {
                if (value) {
                    setMouseHoverInStandWindowButton ();
                } else {
                    setMouseLeaveStandWindowButton ();
                }
            }
        }

        private void addButtons (StandWindowButtonEnum standWindowButton)
        {
            // Buttons are always created in the order close, minimize, zoom, full screen, whatever
            // order the caller combined the flags in. This order is also their left-to-right
            // placement.
            _buttons = new List<NSButton> ();
            if ((standWindowButton & StandWindowButtonEnum.Close) == StandWindowButtonEnum.Close) {
                _buttons.Add (new tbStandardWindowButton (StandWindowButtonEnum.Close));
            }
            if ((standWindowButton & StandWindowButtonEnum.Minimize) == StandWindowButtonEnum.Minimize) {
                _buttons.Add (new tbStandardWindowButton (StandWindowButtonEnum.Minimize));
            }
            if ((standWindowButton & StandWindowButtonEnum.Zoom) == StandWindowButtonEnum.Zoom) {
                _buttons.Add (new tbStandardWindowButton (StandWindowButtonEnum.Zoom));
            }
            if ((standWindowButton & StandWindowButtonEnum.FullScreen) == StandWindowButtonEnum.FullScreen) {
                _buttons.Add (new tbStandardWindowButton (StandWindowButtonEnum.FullScreen));
            }

            changeButtonLocation ();
            // Observers are registered only when at least one button exists. While the app is
            // inactive, every button shows its non-active image.
            if (_buttons.Count > 0) {
                NSNotificationCenter.DefaultCenter.AddObserver (NSApplication.DidBecomeActiveNotification,
                    notify => {
                        didBecomeActiveNotification ();
                    }
                );

                NSNotificationCenter.DefaultCenter.AddObserver (NSApplication.DidResignActiveNotification,
                    notify => {
                        didResignActiveNotification ();
                    }
                );
            }
        }

        private void changeButtonLocation ()
        {
            if (_buttons == null || _buttons.Count == 0) {
                return;
            }
            // Example with TitleHeight 0, frame height 40 and 12x12 buttons: x starts at 8 and y =
            // 40 - 12 - 8 = 20. With TitleHeight 24, the buttons are centred in the strip: y = 40
            // - 24 + (24 - 12) / 2 = 22, and x starts at ButtonRect.Left.
            nfloat cx_current = TitleHeight == 0 ? _buttonSplitWidth : _buttonRect.Left;
            nfloat cy_current = _buttonRect.Top;
            nfloat w = _buttonRect.Width;
            nfloat h = _buttonRect.Height;

            cy_current = TitleHeight == 0 ? Frame.Height - _buttonRect.Height - cx_current : Frame.Height - TitleHeight + (TitleHeight - h) / 2;
            foreach (var bt in _buttons) {
                // Layout also adds each button as a subview, so buttons appear only after a layout
                // pass with a non-empty list.
                AddSubview (bt);

                bt.SetFrameSize ((new CGSize (w, h)).ToInt ());
                bt.SetFrameOrigin ((new CGPoint (cx_current, cy_current)).ToInt ());
                // Flexible right and bottom margins keep the buttons pinned to the top-left corner
                // as the view resizes in AppKit's bottom-up coordinates.
                bt.AutoresizingMask = (NSViewResizingMask.MaxXMargin | NSViewResizingMask.MinYMargin);
                // Every layout pass sets the buttons to the active look, whatever the current
                // application state.
                bt.ToObject<tbStandardWindowButton> ().IsActivated = true;
                // Advances by the width plus the 8-point gap, so 12-point buttons sit at x = 8, 28
                // and 48.
                cx_current += w + 8;
            }
        }

        public override void MouseMoved (NSEvent theEvent)
        {
            if (_buttons != null && _buttons.Count > 0) {
                // Hover is true only while the pointer lies inside the button strip, so moving
                // elsewhere in the title view clears it.
                IsMouseEntered = mouseInStandWindowButtons (theEvent.LocationInWindow);
            }

            base.MouseMoved (theEvent);
        }

        private bool mouseInStandWindowButtons (CGPoint location)
        {
            nfloat cx_current = TitleHeight == 0 ? _buttonSplitWidth : _buttonRect.Left;
            nfloat cy_current = _buttonRect.Top;
            nfloat w = _buttonRect.Width;
            nfloat h = _buttonRect.Height;

            cy_current = TitleHeight == 0 ? Frame.Height - _buttonRect.Height - cx_current : Frame.Height - TitleHeight + (TitleHeight - h) / 2;
            // The strip spans all buttons and the gaps between them: three 12-point buttons give 3
            // * 12 + 2 * 8 = 52 points.
            w = _buttons.Count * w + (_buttons.Count - 1) * _buttonSplitWidth;
            // The event location is in window coordinates; passing null converts it into this
            // view's coordinates before the test.
            var point = ConvertPointFromView (location, null);
            var rect = new CGRect (cx_current, cy_current, w, h);
            return IsMouseInRect (point, rect);
        }

        private void setMouseHoverInStandWindowButton ()
        {
            if (_buttons != null && _buttons.Count > 0) {
                _buttons.ForEach (obj => {
                    obj.ToObject<tbStandardWindowButton>().IsMouseEntered = true;
                });
            }
        }

        private void setMouseLeaveStandWindowButton ()
        {
            if (_buttons != null && _buttons.Count > 0) {
                _buttons.ForEach (obj => {
                    obj.ToObject<tbStandardWindowButton>().IsMouseEntered = false;
                });
            }
        }

        public override void MouseExited (NSEvent theEvent)
        {
            if (_buttons != null && _buttons.Count > 0) {
                // Exiting re-tests the pointer rather than clearing hover outright, so hover stays
                // set only if the last location is still inside the strip.
                IsMouseEntered = mouseInStandWindowButtons (theEvent.LocationInWindow);
            }
            base.MouseExited (theEvent);
        }

        public override void UpdateTrackingAreas ()
        {
            base.UpdateTrackingAreas ();
            // Removing the cached area, clearing it and then reading the property again builds a
            // fresh area from the current Bounds. Without clearing it, the stale area would be
            // added again.
            RemoveTrackingArea (TrackingArea);
            TrackingArea = null;
            AddTrackingArea (TrackingArea);
        }

        private NSTrackingArea _trackingArea;
        NSTrackingArea TrackingArea {
            get {
                if (_trackingArea == null) {
                    // ActiveAlways delivers events even when the window is not key, and
                    // InVisibleRect makes the area follow the view's visible rect instead of the
                    // Bounds captured here.
                    const NSTrackingAreaOptions options =
                        NSTrackingAreaOptions.MouseEnteredAndExited
                        | NSTrackingAreaOptions.MouseMoved
                        | NSTrackingAreaOptions.ActiveAlways
                        | NSTrackingAreaOptions.InVisibleRect;
                    _trackingArea = new NSTrackingArea (Bounds, options, this, null);
                }
                return _trackingArea;
            }
            set {
                _trackingArea = value;
            }
        }
        #endregion

        public override void ResizeSubviewsWithOldSize (CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize (oldSize);
            // Hover is cleared after every resize of the subviews.
            IsMouseEntered = false;
        }
    }
}
