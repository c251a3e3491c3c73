/*
 * Draws a dial-pad key as a rounded box with a title placed in a fixed-width area and an optional
 * smaller description in the right half of that area. The key is shaded while pressed or disabled,
 * and the cursor turns into a hand while the pointer is over it. MouseDown runs its own loop over
 * mouse events until the button is released, and hands the event to NSButton only when released
 * inside a visible button. Text attributes are built on the first draw and cached.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
#region pretty code
namespace GarroVik
{
	/// <summary>
	/// Register exposes the class under this name to Objective-C, so nib files can create it.
	/// </summary>
	[Register ("tbDialButton")]
	public class tbDialButton : NSButton
	{
		/// <summary>
		/// Built once on the first DrawRect; later changes to Font, TitleColor or Alignment do not
		/// reach these cached attributes.
		/// </summary>
		NSMutableDictionary _titleAttr;
		NSMutableDictionary _describeTitleAttr;
		NSTrackingArea _trackingArea;
		bool _isMouseEntered = false;
		bool _isMouseDown = false;

		public string DescribeTitle{ get; set; }

		NSMutableDictionary getTextAttrible(NSFont font, NSObject textColor)
		{
			NSMutableDictionary dicAttr = new NSMutableDictionary ();
			try {
				NSMutableParagraphStyle pstyle = new NSMutableParagraphStyle ();
				// Takes the button's Alignment as it is when the attributes are built.
				pstyle.Alignment = Alignment;
				pstyle.LineBreakMode = NSLineBreakMode.Clipping;
				dicAttr.SetValueForKey (textColor, NSStringAttributeKey.ForegroundColor);
				dicAttr.SetValueForKey (pstyle, NSStringAttributeKey.ParagraphStyle);
				dicAttr.SetValueForKey (font, NSStringAttributeKey.Font);
			} catch (Exception e) {
				Log.Warning (e, "tbButton.getTextAttrible");
			}
			return dicAttr;
		}

		/// <summary>
		/// Width reserved for the title, centred in the bounds: a bounds width of 80 with the
		/// default 48 puts the title at x = 16.
		/// </summary>
		public nfloat TitleWidth{ get; set; } = 48;

		public NSColor TitleColor = ThemeColor.BlackTextColor;
		public NSFont DescribeTitleFont = ThemeFont.SystemFontOfSize (10);
		public NSColor DescribeTitleColor = ThemeColor.GrayTextColor;

		public tbDialButton (IntPtr handle) : base (handle)
		{
		}

		public tbDialButton ()
		{
		}

		NSTrackingArea TrackingArea {
			get {
				// Created lazily over the current Bounds.
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved, this, null);
				}
				return _trackingArea;
			}
			set {
				_trackingArea = value;
			}
		}

		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			// The old area is removed and the field cleared, so the getter builds a new area over
			// the current Bounds.
			RemoveTrackingArea (TrackingArea);
			TrackingArea = null;
			AddTrackingArea (TrackingArea);

		}

		public override void MouseExited (NSEvent theEvent)
		{
			NSCursor.ArrowCursor.Set ();
			isMouseEntered = false;
			base.MouseExited (theEvent);
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			NSCursor.PointingHandCursor.Set ();
			isMouseEntered = true;
			base.MouseEntered (theEvent);
		}

		public override void MouseDown (NSEvent theEvent)
		{
			// A disabled button ignores presses.
			if (Enabled == false) {
				return;
			}

			bool bRet = true;
			bool bInner = true;

			CGPoint absLocation = CGPoint.Empty;

			CGRect rcBound = Bounds;
			isMouseDown = true;
			// Pulls mouse-up and drag events straight from the window, so normal event dispatch
			// waits until the button is released.
			while (bRet) {
				if (Window == null) {
					break;
				}
				theEvent = Window.NextEventMatchingMask (NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
				// Converts window coordinates into this view's coordinates before the hit test.
				absLocation = ConvertPointFromView (theEvent.LocationInWindow, null);
				bInner = IsMouseInRect (absLocation, rcBound);
				switch (theEvent.Type) {
				case NSEventType.LeftMouseUp:
					bRet = false;
					isMouseDown = false;
					// Only a release inside the bounds, while the button is visible, is passed on
					// to NSButton.
					if (bInner && Hidden == false) {
						base.MouseDown (theEvent);
					}
					break;
				case NSEventType.LeftMouseDragged:
					// Dragging outside or back inside updates the hover state, which triggers a
					// redraw.
					isMouseEntered = bInner;
					break;
				}
			}
		}

		bool isMouseEntered {
			get {
				return _isMouseEntered;
			}
			set {
				if (_isMouseEntered != value) {
					_isMouseEntered = value;

					NeedsDisplay = true;
				}
			}
		}

		bool isMouseDown {
			get {
				// Counts as pressed only while the pointer is also inside.
				if (_isMouseDown && _isMouseEntered) {
					return true;
				}
				return false;
			}
			set {
				if (_isMouseDown == value)
					return;
				_isMouseDown = value;

				NeedsDisplay = true;
			}
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			NSColor backgroundColor = ThemeColor.White;
			// Reads the raw pressed field, so the shading stays while the pointer is dragged
			// outside.
			if (Enabled == false || _isMouseDown) {
				backgroundColor = ThemeColor.BackgroundColor;
			}

			backgroundColor.Set ();

			// Rounded with radius 4, filled, then used as the clip, so only the inner half of the
			// stroke is drawn.
			NSBezierPath path = NSBezierPath.FromRoundedRect (Bounds, 4, 4);
			path.Fill ();
			path.AddClip ();

			ThemeColor.LineColor.Set ();
			path.Stroke ();
			path.Dispose ();

			if (_titleAttr == null) {
				_titleAttr = getTextAttrible (Font, TitleColor);
			}
			NSString str = new NSString (Title);
			CGSize size = str.StringSize (_titleAttr);
			CGPoint titleP = new CGPoint ((Bounds.Width - TitleWidth) / 2, (Bounds.Height - size.Height) / 2).ToInt ();
			str.DrawAtPoint (titleP, _titleAttr);
			str.Dispose ();

			if (DescribeTitle.IsNotEmpty ()) {
				if (_describeTitleAttr == null) {
					_describeTitleAttr = getTextAttrible (DescribeTitleFont, DescribeTitleColor);
				}
				NSString describeText = new NSString (DescribeTitle);
				CGSize size2 = describeText.StringSize (_describeTitleAttr);
				// Centres the description in the right half of the title area: width 80,
				// TitleWidth 48 and a 10-wide description give x = 16 + 24 + 7 = 47. Its y is
				// shifted from the title by the height difference of the two texts.
				titleP = new CGPoint ((Bounds.Width - TitleWidth) / 2 + TitleWidth / 2 + (TitleWidth / 2 - size2.Width) / 2, titleP.Y + (size.Height - size2.Height)).ToInt ();
				describeText.DrawAtPoint (titleP, _describeTitleAttr);
				describeText.Dispose ();
			}
		}
	}
}
#endregion
