/*
 * A custom view that draws one device entry inside an NSMenu and acts as a radio-style choice. A
 * press starts in MouseDown; MouseUp hit-tests the release point, turns the owning menu item On
 * and every other item Off, ends menu tracking and raises StateChanged. DrawRect reads the owning
 * NSMenuItem's state, not this view's State property, to pick the label colour and decide whether
 * to paint the selected background. That background is built once by stretching a bordered
 * resource image to the view size and is then cached.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using System.Drawing;
using quameVik.Android;

namespace GarroVik
{
    [Register("DeviceMenuItemView")]
    public class DeviceMenuItemView : NSView
    {
		/// <summary>
		/// Must be set before the view is drawn or clicked, since DrawRect and MouseUp dereference
		/// it and its Menu.
		/// </summary>
		public NSMenuItem MenuItem { get; set; }
		/// <summary>
		/// Compared with each item's Tag in MouseUp; every item whose Tag differs is switched Off
		/// before the owning item is switched On.
		/// </summary>
		public int MenuItemIndex { get; set; }
		public AirDevice Device { get; set; }
        /// <summary>
        /// Starts with an empty delegate, so the backing event is not null even when nothing has
        /// subscribed.
        /// </summary>
        private event EventHandler _stateChanged = delegate { };
        public event EventHandler StateChanged
        {
            add { _stateChanged += value; }
            remove { _stateChanged -= value; }
        }

		NSCellStateValue _state = NSCellStateValue.Off;
		/// <summary>
		/// Setting a different value raises StateChanged, and assigning the current value does
		/// nothing. A click changes MenuItem.State instead and raises the event directly, so this
		/// property is not updated by a click.
		/// </summary>
		public NSCellStateValue State
		{
			get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    onStateChanged();
                }
            }
		}

        /// <summary>
        /// Set by MouseDown and cleared by MouseUp, so a release only counts when the press began
        /// on this view.
        /// </summary>
        bool _blnMouseDown = false;
        bool _blnMouseEnter = false;
		/// <summary>
		/// Cached, stretched background; built on the first selected draw and reused afterwards at
		/// that first size.
		/// </summary>
		NSImage _selectedBackgroundImage;
        /// <summary>
        /// Source image for the stretched background, loaded by both constructors.
        /// </summary>
        NSImage SelectedBackgroundImage;

		#region Constructors

		// Called when created from unmanaged code
		public DeviceMenuItemView (IntPtr handle) : base (handle)
		{
            // Both constructors create the empty options dictionary passed to Draw and load the
            // background source before Initialize runs.
            _dictBackground = new NSDictionary();
            _rectOldFrame = RectangleF.Empty;
			this.SelectedBackgroundImage = tbCommon.GetResourceImage ("tbv-selected-bg.png");
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public DeviceMenuItemView (NSCoder coder) : base (coder)
		{
            _dictBackground = new NSDictionary();
            _rectOldFrame = RectangleF.Empty;
			this.SelectedBackgroundImage = tbCommon.GetResourceImage ("tbv-selected-bg.png");
			Initialize ();
		}

        [Outlet]
        NSImageView imgDevice { get; set; }

        [Outlet]
        NSTextField lblDeviceName { get; set; }

        void onStateChanged()
        {
            if (_stateChanged != null)
            {
                _stateChanged(this, EventArgs.Empty);
            }
        }

		// Shared initialization code
		void Initialize ()
		{
					
		}
		#endregion
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // ActiveAlways lets the area report enter and exit even while the menu window is not
            // key; the area covers Bounds as they are when the nib loads.
            NSTrackingAreaOptions options = NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved;

            NSTrackingArea trackingArea = new NSTrackingArea(this.Bounds, options, this, null);
            this.AddTrackingArea(trackingArea);
        }

		public override void MouseExited (NSEvent theEvent)
		{
            _blnMouseEnter = false;
            base.MouseExited(theEvent);
		}

		public override void MouseEntered (NSEvent theEvent)
		{
            _blnMouseEnter = true;
            base.MouseEntered(theEvent);
		}

		public override void MouseUp (NSEvent theEvent)
		{
            if (_blnMouseDown)
            {
                _blnMouseDown = false;
                PointF pttemp = theEvent.LocationInWindow;
                RectangleF rectBounds = this.Frame;
                // Offsets the window Y by the height of the items after this one, using the item's
                // Tag as its position. Example: 4 items, Tag 1 and height 30 give (4 - 1 - 1) * 30
                // = 60, so a release at window Y 75 becomes 15, inside a frame at Y 0 with height
                // 30.
                var yValue = ((MenuItem.Menu.Count) - MenuItem.Tag - 1) * rectBounds.Height;
                // Strict comparisons, so a release exactly on an edge counts as outside and
                // nothing changes.
                if ((pttemp.X > rectBounds.X) && (pttemp.X < (rectBounds.X + rectBounds.Width)) && ((pttemp.Y - yValue) > rectBounds.Y) && ((pttemp.Y - yValue) < (rectBounds.Y + rectBounds.Height)))
                {
                    // Clears every other item and marks its view for redraw so its highlight
                    // disappears.
                    foreach (var item in MenuItem.Menu.ItemArray())
                    {
                        if (item.Tag != this.MenuItemIndex)
                        {
                            item.State = NSCellStateValue.Off;
                            item.View.NeedsDisplay = true;
                        }
                    }
                    this.MenuItem.State = NSCellStateValue.On;
                    NeedsDisplay = true;
                    // Ends menu tracking before StateChanged is raised.
                    MenuItem.Menu.CancelTracking();
                    if (_stateChanged != null)
                    {
                        _stateChanged(this, EventArgs.Empty);
                    }
                }
            }
		}

		public override void MouseDown (NSEvent theEvent)
		{
			_blnMouseDown = true;
		}

		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			// White text on the selected background for the item that is On; otherwise a dark text
			// colour is used and no background is painted.
			if (this.MenuItem.State == NSCellStateValue.On)
			{
				this.drawSelectedBackgroundImage ();
				lblDeviceName.TextColor = NSColor.White;
			}
			else
			{
				lblDeviceName.TextColor = NSColor.ControlDarkShadow;
			}
		}
		RectangleF _rectOldFrame;
		NSDictionary _dictBackground;
		void drawSelectedBackgroundImage()
		{
			// Nine-slice stretch: corners are copied at their source size, edges stretch along one
			// axis and the centre stretches both ways. Example with insets of 4, a 16 x 16 source
			// and a 200 x 30 frame: the centre maps source (4, 4, 8, 8) onto (4, 4, 192, 22).
			RectangleF rectFrame = this.Frame;
			RectangleF rectSmall = RectangleF.Empty;
			RectangleF rectLarge = RectangleF.Empty;

			NSImage imgBackground = null;
			// The pool releases autoreleased objects made while building and drawing the image.
			using (new NSAutoreleasePool())
			{
                imgBackground = _selectedBackgroundImage;
                if (imgBackground == null)
                {
                    // Supplies the Left, Top, Right and Bottom insets used for every slice below.
                    SplitHelper sh = new SplitHelper("5,5,5,5");
                    // Falls back to loading the resource again if the field is null.
                    NSImage imgBackgroundSplit = SelectedBackgroundImage ?? tbCommon.GetResourceImage("tbv-selected-bg.png");

                    // Sized to the frame at this moment; because the result is cached, later frame
                    // changes keep this size.
                    imgBackground = new NSImage(this.Frame.Size);

                    // Drawing between LockFocus and UnlockFocus goes into imgBackground instead of
                    // the screen.
                    imgBackground.LockFocus();

                    if (sh.Left > 0 && sh.Top > 0)
                    {
                        rectLarge = new RectangleF(0, 0, sh.Left, sh.Top);
                        rectSmall = new RectangleF(0, 0, sh.Left, sh.Top);
                        imgBackgroundSplit.Draw(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1);
                    }

                    if (sh.Left > 0)
                    {
                        rectLarge = new RectangleF(0, sh.Bottom, sh.Left, rectFrame.Height - sh.Top - sh.Bottom);
                        rectSmall = new RectangleF(0, sh.Bottom, sh.Left, (float)imgBackgroundSplit.Size.Height - sh.Top - sh.Bottom);
                        imgBackgroundSplit.DrawInRect(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1);
                    }

                    if (sh.Left > 0 && sh.Bottom > 0)
                    {
                        rectLarge = new RectangleF(0, rectFrame.Height - sh.Bottom, sh.Left, sh.Bottom);
                        rectSmall = new RectangleF(0, (float)imgBackgroundSplit.Size.Height - sh.Bottom, sh.Left, sh.Bottom);
                        imgBackgroundSplit.DrawInRect(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1);
                    }

                    if (sh.Bottom > 0)
                    {
                        rectLarge = new RectangleF(sh.Left, rectFrame.Height - sh.Bottom, rectFrame.Width - sh.Left - sh.Right, sh.Bottom);
                        rectSmall = new RectangleF(sh.Left, (float)imgBackgroundSplit.Size.Height - sh.Bottom, (float)imgBackgroundSplit.Size.Width - sh.Left - sh.Right, sh.Bottom);
                        imgBackgroundSplit.DrawInRect(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1);
                    }

                    if (sh.Right > 0 && sh.Bottom > 0)
                    {
                        rectLarge = new RectangleF(rectFrame.Width - sh.Right, rectFrame.Height - sh.Bottom, sh.Right, sh.Bottom);
                        rectSmall = new RectangleF((float)imgBackgroundSplit.Size.Width - sh.Right, (float)imgBackgroundSplit.Size.Height - sh.Bottom, sh.Right, sh.Bottom);
                        imgBackgroundSplit.DrawInRect(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1);
                    }

                    if (sh.Right > 0)
                    {
                        rectLarge = new RectangleF(rectFrame.Width - sh.Right, sh.Bottom, sh.Right, rectFrame.Height - sh.Bottom - sh.Top);
                        rectSmall = new RectangleF((float)imgBackgroundSplit.Size.Width - sh.Right, sh.Bottom, sh.Right, (float)imgBackgroundSplit.Size.Height - sh.Top - sh.Bottom);
                        imgBackgroundSplit.DrawInRect(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1);
                    }

                    if (sh.Right > 0 && sh.Top > 0)
                    {
                        rectLarge = new RectangleF(rectFrame.Width - sh.Right, 0, sh.Right, sh.Top);
                        rectSmall = new RectangleF((float)imgBackgroundSplit.Size.Width - sh.Right, 0, sh.Right, sh.Top);
                        imgBackgroundSplit.DrawInRect(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1);
                    }

                    if (sh.Top > 0)
                    {
                        rectLarge = new RectangleF(sh.Left, 0, rectFrame.Width - sh.Left - sh.Right, sh.Top);
                        rectSmall = new RectangleF(sh.Left, 0, (float)imgBackgroundSplit.Size.Width - sh.Left - sh.Right, sh.Top);
                        imgBackgroundSplit.DrawInRect(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1);
                    }

                    rectLarge = new RectangleF(sh.Left, sh.Top, rectFrame.Width - sh.Left - sh.Right, rectFrame.Height - sh.Top - sh.Bottom);
                    rectSmall = new RectangleF(sh.Left, sh.Top, (float)imgBackgroundSplit.Size.Width - sh.Left - sh.Right, (float)imgBackgroundSplit.Size.Height - sh.Top - sh.Bottom);
                    imgBackgroundSplit.Draw(rectLarge, rectSmall, NSCompositingOperation.SourceOver, 1, true, _dictBackground);

                    imgBackground.UnlockFocus();

                    _selectedBackgroundImage = imgBackground;
                }

				if (imgBackground != null)
				{
					// Paints the cached image one to one over the whole frame size from the
					// origin.
					rectSmall = new RectangleF (0, 0, rectFrame.Width, rectFrame.Height);
					imgBackground.Draw (rectSmall, rectSmall, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
				}
			}
		}

        /// <summary>
        /// Disposes each outlet that is set and clears the reference; a second call finds them null
        /// and does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (lblDeviceName != null)
            {
                lblDeviceName.Dispose();
                lblDeviceName = null;
            }

            if (imgDevice != null)
            {
                imgDevice.Dispose();
                imgDevice = null;
            }
        }
    }
}
