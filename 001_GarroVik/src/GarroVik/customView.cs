/*
 * Two AppKit views that redraw as the mouse moves over them. TBCollectionItemView keeps hover and
 * press flags. Its tracking area is rebuilt whenever AppKit refreshes tracking areas, and changes
 * in hover show or hide tagged subviews. It raises Activated when a left-button release lands
 * inside it under rules that depend on the Device, and for an invalid Device it draws a cross of
 * two framed bars. tbEmojiView tracks only hover and fills a rounded gray background while the
 * pointer is over it. In both views the flag setters set NeedsDisplay, so DrawRect always paints
 * the current state.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
    #region UI_TBCollectionViewItemView
    [Register("TBCollectionItemView")]
    public class TBCollectionItemView : NSView
    {
        #region Properties
        /// <summary>
        /// Pressed flag, true only while MouseDown's release loop is running; DrawRect paints it as
        /// SkyBlue.
        /// </summary>
        private bool _isMouseDowned;
        private bool _isMouseEntered;
        private AppKit.NSTrackingArea _trackingArea;

        public event EventHandler Activated;

        public AirDevice Device { get; set; }

        public bool IsMouseDowned
        {
            get { return _isMouseDowned; }
            set
            {
                _isMouseDowned = value;
                NeedsDisplay = true;
            }
        }

        /// <summary>
        /// Besides asking for a redraw, the setter shows the "action_delete" subview on enter and
        /// hides it on exit.
        /// </summary>
        public bool IsMouseEntered
        {
            get { return _isMouseEntered; }
            set
            {
                _isMouseEntered = value;
                NeedsDisplay = true;

                // The delete action only toggles for valid friends outside the GarroVikTeam
                // account type, and only when a subview is tagged "action_delete".
                var friend = Device as AirFriend;
                if (friend != null && friend.IsValid && friend.AccountType != AirAccountType.GarroVikTeam)
                {
                    var deleteView = getViewByIdentifier("action_delete", false);
                    if (deleteView != null)
                    {
                        deleteView.Hidden = !value;
                    }
                }

                // Only on exit (value false): for a friend whose TransferFrom is Friend, the
                // "name" subview is treated as a tbTextField and its hover flag is cleared.
                if (friend != null && friend.TransferFrom == AirTransferFrom.Friend && !value)
                {
                    var nameView = getViewByIdentifier("name", false);
                    if (nameView != null)
                    {
                        (nameView as tbTextField).IsMouseEntered = false;
                    }
                }
            }
        }

        /// <summary>
        /// Created lazily over the Bounds at the moment of first read, so assigning null makes the
        /// next read build an area matching the current size.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways, this, null);
                }
                return _trackingArea;
            }
            set { _trackingArea = value; }
        }
        #endregion

        #region constructors
        public TBCollectionItemView() : base()
        {
        }

        public TBCollectionItemView(IntPtr handle) : base(handle)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// The old area is removed, the field is nulled, and then the property is read again.
        /// Without the null, the same stale rectangle would be re-added after a resize.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        /// <summary>
        /// Entry and exit both recompute hover from the pointer position instead of assuming which
        /// event arrived.
        /// </summary>
        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            CheckMouseInView(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            CheckMouseInView(theEvent);
        }

        /// <summary>
        /// Runs its own event loop that pulls only left-mouse-up events from the window, so the
        /// press is tracked until release without returning to the normal event flow.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            bool keepOn = true;
            IsMouseDowned = true;

            while (keepOn)
            {
                if (Window == null)
                    break;

                theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp);
                if (theEvent.Type == NSEventType.LeftMouseUp)
                {
                    keepOn = false;
                    IsMouseDowned = false;

                    // A null view means LocationInWindow is converted from window coordinates into
                    // this view's coordinates.
                    CGPoint point = ConvertPointFromView(theEvent.LocationInWindow, null);
                    // Activation needs a release inside Bounds, a Device and at least one
                    // Activated subscriber.
                    if (IsMouseInRect(point, Bounds) && Device != null && Activated != null)
                    {
                        // The add-friend entry activates on any release inside the view; any other
                        // device activates only on a single click that lands on the icon.
                        if (LocalizationExtensions.Compare(Device.DeviceID, AirHelper.AddFriendKey))
                        {
                            Activated?.Invoke(this, EventArgs.Empty);
                        }
                        else if (mouseInIconRect(point) && theEvent.ClickCount == 1)
                        {
                            Activated?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }

            // theEvent now holds the mouse-up taken from the loop, so that is the event passed to
            // the base class, unless the loop ended with no window.
            base.MouseDown(theEvent);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // Inset of 10 on every side: Bounds (0,0,100,100) gives rect (10,10,80,80).
                CGRect rect = CGRect.Inflate(Bounds, -10f, -10f);
                // Only an invalid device gets the cross; a valid device or a null Device draws
                // nothing here.
                if (Device != null && !Device.IsValid)
                {
                    if (IsMouseEntered)
                        ThemeColor.LightSkyBlue.Set();
                    else
                        ThemeColor.Gainsboro.Set();

                    // Set after the hover colour, so a pressed state wins over hover.
                    if (IsMouseDowned)
                        ThemeColor.SkyBlue.Set();

                    // Horizontal bar, 4 high and inset 22 on each side, centred vertically; with
                    // rect (10,10,80,80) it is (32,48,36,4), framed with width 4.
                    NSGraphics.FrameRect(LocalizationExtensions.ToInt(new CGRect(rect.X + 22f, rect.Y + (rect.Height - 4f) / 2f, rect.Width - 44f, 4f)), 4f);
                    // Vertical bar, 4 wide and inset 28 at top and bottom; with the same rect it
                    // is (48,38,4,24).
                    NSGraphics.FrameRect(LocalizationExtensions.ToInt(new CGRect(rect.X + (rect.Width - 4f) / 2f, rect.Y + 28f, 4f, rect.Height - 56f)), 4f);
                }
            }
            catch (Exception ex)
            {
                // A drawing failure is logged as a warning and swallowed, so the view simply stays
                // partly drawn.
                Log.Warning(ex, "TBCollectionItemView.DrawRect");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Scans only direct subviews and returns the first whose non-empty Identifier matches.
        /// When none matches, it returns the view itself if allowDefaultView is true, otherwise
        /// null.
        /// </summary>
        private NSView getViewByIdentifier(string identifier, bool allowDefaultView = true)
        {
            NSView result = null;
            foreach (NSView view in Subviews)
            {
                if (LocalizationExtensions.IsNotEmpty(view.Identifier) && LocalizationExtensions.Compare(view.Identifier, identifier))
                {
                    result = view;
                    break;
                }
            }

            if (result == null && allowDefaultView)
                result = this;

            return result;
        }

        /// <summary>
        /// With no "icon" subview the lookup falls back to this view, so the whole bounds count as
        /// the icon.
        /// </summary>
        private bool mouseInIconRect(CGPoint ptMouse)
        {
            NSView iconView = getViewByIdentifier("icon", true);
            CGRect iconRect = iconView.ConvertRectToView(iconView.Bounds, this);
            return IsMouseInRect(ptMouse, iconRect);
        }

        public void CheckMouseInView(NSEvent theEvent)
        {
            CGPoint point = ConvertPointFromView(theEvent.LocationInWindow, null);
            IsMouseEntered = IsMouseInRect(point, Bounds);
        }
        #endregion
    }

    #endregion

    #region tbEmojiView
    /// <summary>
    /// Hover-only view: paints a rounded light-gray background while the pointer is inside it.
    /// </summary>
    [Register("tbEmojiView")]
    public class tbEmojiView : NSView
    {
        #region Properties
        private bool _isMouseEntered;
        private AppKit.NSTrackingArea _trackingArea;

        bool IsMouseEntered
        {
            get { return _isMouseEntered; }
            set
            {
                _isMouseEntered = value;
                NeedsDisplay = true;
            }
        }

        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways, this, null);
                }
                return _trackingArea;
            }
            set { _trackingArea = value; }
        }
        #endregion

        #region constructors
        public tbEmojiView() : base()
        {
        }

        public tbEmojiView(IntPtr handle) : base(handle)
        {
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Same rebuild as TBCollectionItemView; the null assignment forces a new area sized to the
        /// current Bounds.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            RemoveTrackingArea(TrackingArea);
            TrackingArea = null;
            AddTrackingArea(TrackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            // Unlike TBCollectionItemView, the flag is set straight from the event type, not from
            // a position check.
            IsMouseEntered = true;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            IsMouseEntered = false;
        }

        /// <summary>
        /// Fills dirtyRect rather than Bounds, so a partial redraw rounds the corners of the dirty
        /// portion only; nothing is drawn when the pointer is outside.
        /// </summary>
        public override void DrawRect(CGRect dirtyRect)
        {
            if (IsMouseEntered)
            {
                using (var path = NSBezierPath.FromRoundedRect(dirtyRect, 4, 4))
                {
                    ThemeColor.LightGray.Set();
                    path.Fill();
                }
            }
        }
        #endregion
    }

    #endregion
}
