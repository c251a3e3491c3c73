/*
 * A custom NSView that can take keyboard focus and keeps a mouse tracking area sized to its
 * bounds. When Common.IsLessMacOS10x10 returns true, it forwards key-down, mouse-move, mouse-down
 * and mouse-exit events to public handler fields, and it always passes each event on to the base
 * class afterwards.
 */
using System;
using SeldeVia;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under the name PhotoView, so a XIB can
    /// create it through the constructors below.
    /// </summary>
    [Register ("PhotoView")]
	public class PhotoView : NSView
	{
        public EventHandler<NSEvent> MouseMovedHandler;

        public EventHandler<NSEvent> MouseDownHandler;

        public EventHandler<NSEvent> MouseMouseExitedHandler;

        public EventHandler<NSEvent> KeyDownHandler; 

        private NSTrackingArea _trackingArea;

        #region Constructors

        // Called when created from unmanaged code
        public PhotoView (IntPtr handle) : base (handle)
		{
            Initialize();
        }

		// Called when created directly from a XIB file
        [Export("initWithCoder:")]
		public PhotoView (NSCoder coder) : base (coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }


        #endregion

        /// <summary>
        /// Built lazily from Bounds at the time of the first read, so setting the field to null
        /// makes the next read create an area for the view's current size.
        /// </summary>
        private NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(Bounds,
                        NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways, this, null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            } 
        }

        /// <summary>
        /// Removes the old area, clears the field and reads the property again, which adds a fresh
        /// area matching the new bounds; any exception along the way is caught and ignored.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            try
            {
                base.UpdateTrackingAreas();
                RemoveTrackingArea(TrackingArea);
                TrackingArea = null;
                AddTrackingArea(TrackingArea);
            }
            catch
            {
                
            }

        }

        public override void KeyUp(NSEvent theEvent)
		{
			base.KeyUp(theEvent);
		}

        public override void KeyDown(NSEvent theEvent)
        {
            if (Common.IsLessMacOS10x10())
            {
                KeyDownHandler?.Invoke(this, theEvent);
            }
            base.KeyDown(theEvent);
        }

        /// <summary>
        /// Returning true from both overrides lets the view become first responder, which it needs
        /// in order to receive KeyDown.
        /// </summary>
        public override bool BecomeFirstResponder()
        {
            return true;
        }

        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            if (Common.IsLessMacOS10x10())
            {
                MouseMovedHandler?.Invoke(this, theEvent);
            }

            base.MouseMoved(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (Common.IsLessMacOS10x10())
            {
                MouseDownHandler?.Invoke(this, theEvent);
            }
            base.MouseDown(theEvent);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            if (Common.IsLessMacOS10x10())
            {
                MouseMouseExitedHandler?.Invoke(this, theEvent);
            }

            base.MouseExited(theEvent);
        }

    }
}
