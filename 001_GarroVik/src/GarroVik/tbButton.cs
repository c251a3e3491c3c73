/*
 * A custom AppKit button that draws its own face: a stretched background image picked by enabled
 * and pressed state, optional edge lines, an icon and title placed by ImagePosition, and an
 * optional rotating arc. Mouse fields (entered, down) feed IsMouseDown, which picks the pressed
 * background and darker icon, and their setters set NeedsDisplay so DrawRect runs again. SetStyle
 * overloads assign images and colors, then call Refresh to drop the cached stretched backgrounds.
 * StartAnimation starts a thread whose repeating timer raises Value, and the Value setter redraws
 * only the arc rectangle that the last DrawRect recorded.
 */
using System;
using System.Drawing;
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Register exposes the class to Objective-C under this name, so a nib can create it through
	/// the handle constructor.
	/// </summary>
	[Register ("tbButton")]
	public class tbButton : NSButton, IResizeControl
	{
		/// <summary>
		/// Flags tested one edge at a time with Contains in DrawRect; None skips all border
		/// drawing.
		/// </summary>
		public DrawLineBorder_Enum DrawLineBorder { get; set; } = DrawLineBorder_Enum.None;
		public bool IsSelected { get; set; } = false;
		public bool AllowHandCursor { get; set; } = false;
		public int ActionCode { get; set; } = 0;
		public string ButtonName { get; set; }
		/// <summary>
		/// Added to the start angle to give the arc's end angle, so it is the arc's sweep; AppKit's
		/// arc call measures angles in degrees.
		/// </summary>
		public float Radian { get; set; }
		private NSTimer _tmrAnimation = null;
		private NSThread _thdTimer = null;
		/// <summary>
		/// True between StartAnimation and StopAnimation; DrawRect draws the arc only while it is
		/// set.
		/// </summary>
		private bool _blnHasAnimation = false;
		private float _value = 0;

		/// <summary>
		/// Progress from 0 to 100 that wraps, so Value * 3.6 in DrawRect turns the arc through a
		/// full circle. The setter runs on the timer thread through RunAnimation, which is why the
		/// redraw is posted to the main thread.
		/// </summary>
		public float Value {
			get { return _value; }
			set {
				if (_value != value) {
					_value = value;
					// 101 becomes 0 rather than 1, so one turn takes 101 ticks (0 through 100).
					if (_value > 100)
						_value = 0;
					// The rectangle stays empty until DrawRect has drawn the arc once, so no
					// redraw is requested before then.
					if (!_rtOfProgress.IsEmpty) {
                        BeginInvokeOnMainThread(() => SetNeedsDisplayInRect(_rtOfProgress));
					}
				}
			}
		}

		public NSColor LineColor { get; set; }
		public float Radius { get; set; } = 0;
		public float LineWidth { get; set; } = 0;
		public double Interval { get; set; }
        public float Angle { get; set; }
		public bool IsClockwise { get; set; }
		public bool IsCenterPoint { get; set; }
		public bool HasAnimationStyle { get; set; } = false;

		public NSImage EnableBackgroundImage{ get; set; }
		public NSImage EnableAlternateImage { get; set; }
        public NSImage DisableBackgroundImage { get; set; }
        public NSImage DisableImage { get; set; }

		public NSCompositingOperation PressCompositingOperation { get; set; }
        public NSCompositingOperation CompositingOperation { get; set; }
		public string ImageSplit { get; set; }
		private bool _allowsImageDarker = true;
		public bool AllowsImageDarker {
			get { return _allowsImageDarker; }
			set { _allowsImageDarker = value; }
		}

		public bool DrawMiddleBackground { get; set;  }
        public bool BackgroundImageIsReversal { get; set; } = false;
		private NSDictionary _dictBackground = new NSDictionary();
		/// <summary>
		/// Left inset of the arc's center; 0 switches DrawRect to placing the center at radius *
		/// 2.5 from the bounds' X.
		/// </summary>
		public float ProgressIndicatorLeft = 4;

        public float TitleLeftOffset { get; set; } = 0;
        public float TitleRightOffset { get; set; } = 0;


		private string _ExtendValue = "";
		/// <summary>
		/// The getter turns a null or empty stored value into "", so callers never get null.
		/// </summary>
		public string ExtendValue
		{
            get
            {
                if (string.IsNullOrEmpty(_ExtendValue))
                {
                    return "";
                }

                return _ExtendValue;
            }
			set
			{
				_ExtendValue = value;
			}
		}

		public bool IsSpecialButton
		{
			get { return _blnIsSpecialButton; }
			set { _blnIsSpecialButton = value; }
		}

		/// <summary>
		/// The getter falls back to black on null. The setter also patches the cached enabled-text
		/// attributes in place, so the next draw uses the new color without rebuilding them.
		/// </summary>
		private NSColor _textColor = ThemeColor.Black;
		public  NSColor TextColor
        {
            get
            {
                if (_textColor == null)
                    return ThemeColor.Black;
                else
                    return _textColor;
            }
            set
			{
				if (_textColor != value)
				{
					_textColor = value;
					if (_attrEnableText != null)
					{
						_attrEnableText.SetValueForKey(value, NSStringAttributeKey.ForegroundColor);
					}
				}
			}
        }

		/// <summary>
		/// Starts as black, but a null value reads back as dark gray.
		/// </summary>
		private NSColor _disableTextColor = ThemeColor.Black;
		public NSColor DisableTextColor
		{
			get
			{
				if (_disableTextColor == null)
					return ThemeColor.DarkGray;
				else
					return _disableTextColor;
			}
			set
			{
				if (_disableTextColor != value)
				{
					_disableTextColor = value;
					if (_attrDisableText != null)
					{
						_attrDisableText.SetValueForKey(value, NSStringAttributeKey.ForegroundColor);
					}
				}
			}
		}

		public float PressAlpha { get; set; }
		public CoreGraphics.CGSize MinimumSize { get; set;  }
        public  object RightSideControl { get; set; }
        public  object LeftSideControl { get; set; }
        public  CoreGraphics.CGRect DockMargin { get; set; }
        /// <summary>
        /// Measures the current title with the same attributes DrawRect uses (alignment, cell
        /// line-break mode, font, enabled color). The temporary string and dictionary are disposed
        /// inside an autorelease pool.
        /// </summary>
        public CoreGraphics.CGSize TitleSize {
            get {
                var result = CoreGraphics.CGSize.Empty;
                using (new Foundation.NSAutoreleasePool()) {
                    var textsAttri = getTextAttrible (this.TextColor);
                    var title = new NSString (this.Title);
                    result = title.StringSize (textsAttri);
                    title.Dispose ();
                    textsAttri.Dispose ();
                }
                return result;
            }
        }
        public bool AutoSize { get; set; } = false;

		/// <summary>
		/// Hides base.Title so that setting a title can raise Resize, which happens only when
		/// AutoSize is true.
		/// </summary>
		public new string Title {
			get {
				return base.Title;
			}
			set {
				base.Title = value;
				onResize ();
			}
		}

		CoreGraphics.CGRect _rtOfProgress = CoreGraphics.CGRect.Empty;
		/// <summary>
		/// Starts with an empty delegate, so the event is non-null even with no subscribers.
		/// </summary>
		public event EventHandler Resize = delegate {
		};

		void onResize ()
		{
			if (this.AutoSize)
				Resize?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>
		/// Disposes and clears the three cached stretched backgrounds, so the next DrawRect
		/// rebuilds them from the current source images and ImageSplit.
		/// </summary>
		public void Refresh () {
			if (_newEnabledBgImage != null) {
				_newEnabledBgImage.Dispose ();
			}
			if (_newEnabledAlternateBgImage != null) {
				_newEnabledAlternateBgImage.Dispose ();
			}

			if (_newDisableBgImage != null) {
				_newDisableBgImage.Dispose ();
			}

			_newEnabledBgImage = null;
			_newEnabledAlternateBgImage = null;
			_newDisableBgImage = null;
			NeedsDisplay = true;
		}

		/// <summary>
		/// Used when the object is created from a nib or by Objective-C.
		/// </summary>
		public tbButton (IntPtr handle) : base (handle)
		{
            ExtendValue = "";
		}
        public tbButton() : base()
        {
        }
        CoreGraphics.CGRect _rtOldFrame = CoreGraphics.CGRect.Empty;


        NSTrackingArea _trackingArea;
		/// <summary>
		/// Created lazily over the Bounds at first access; setting null makes the next read build a
		/// fresh area.
		/// </summary>
		NSTrackingArea TrackingArea {
			get {
				if (_trackingArea == null) {
					_trackingArea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved, this, null);
				}

				return _trackingArea;
			}
			set {
				_trackingArea = value;
			}
		}

		/// <summary>
		/// AppKit calls this when the view's geometry changes. The old area is removed, cleared,
		/// and the getter then rebuilds it over the new Bounds, so enter and exit events match the
		/// current size.
		/// </summary>
		public override void UpdateTrackingAreas ()
		{
			base.UpdateTrackingAreas ();
			this.RemoveTrackingArea (TrackingArea);
			TrackingArea = null;
			this.AddTrackingArea (TrackingArea);
		}

		/// <summary>
		/// Sets the default compositing for nib-loaded buttons: normal blending for the background,
		/// PlusDarker as the press operation, and full press alpha.
		/// </summary>
		public override void AwakeFromNib ()
		{
            base.AwakeFromNib ();
			using (new Foundation.NSAutoreleasePool()) {
                CompositingOperation = NSCompositingOperation.SourceOver;

                PressCompositingOperation = NSCompositingOperation.PlusDarker;
                PressAlpha = 1.0f;
            }
        }
        
        public override void OtherMouseUp(NSEvent theEvent)
        {
            base.OtherMouseUp(theEvent);
        }
		/// <summary>
		/// Disabled buttons ignore clicks, and ordinary buttons defer to NSButton. A special button
		/// runs its own tracking loop: it takes left-up and drag events straight from the window,
		/// updates isMouseEntered while dragging so the pressed look follows the pointer, and on
		/// release inside a visible button passes the release event to base.MouseDown. The loop
		/// also ends if the view leaves its window.
		/// </summary>
		public override void MouseDown(NSEvent theEvent)
		{
            if (!Enabled)
                return;

            if (!_blnIsSpecialButton)
            {
                base.MouseDown(theEvent);
                return;
            }

            bool loop = true;
            CoreGraphics.CGPoint eve = CoreGraphics.CGPoint.Empty;
            CoreGraphics.CGRect rect = this.Bounds;
            bool inRect = true;
            // IsMouseDown shows as pressed only while _blnMouseEntered is also true.
            IsMouseDown = true;
            while (loop)
            {
                if (Window == null)
                {
                    break;
                }
                // Blocks until a matching event arrives and removes it from the queue, so normal
                // dispatch never sees these events.
                theEvent = Window.NextEventMatchingMask((NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged));
                // Passing null converts from window coordinates into this view's coordinates,
                // which are then compared with Bounds.
                eve = ConvertPointFromView(theEvent.LocationInWindow, null);
                
                inRect = IsMouseInRect(eve, rect);
                switch (theEvent.Type)
                {
                    case NSEventType.LeftMouseUp:
                        loop = false;
                        IsMouseDown = false;
                        if (inRect && (!Hidden))
                        {
                            base.MouseDown(theEvent);
                        }
                        break;

                    case NSEventType.LeftMouseDragged:
                        isMouseEntered = inRect;
                        break;
                }
            }

		}

        /// <summary>
        /// Redraws only when the value actually changes.
        /// </summary>
        bool isMouseEntered
        {
            get{return _blnMouseEntered; }
            set
			{
				if (_blnMouseEntered != value)
				{
					_blnMouseEntered = value;
					NeedsDisplay = true;
				}
			}
        }

		/// <summary>
		/// Redraws on change so the disabled background, icon and text color appear.
		/// </summary>
		public override bool Enabled 
		{ 
			get
			{
				return base.Enabled;
			}
			set
			{
				if (base.Enabled != value)
				{
					base.Enabled = value;
					NeedsDisplay = true;
				}
			}
		}
		/// <summary>
		/// Restores the arrow cursor that MouseEntered replaced when hand cursors are enabled.
		/// </summary>
		public override void MouseExited (NSEvent theEvent)
		{
            if (AllowHandCursor)
            {
                NSCursor.ArrowCursor.Set();
            }
            
            isMouseEntered = false;
			base.MouseExited (theEvent);
		}
		public override void MouseEntered (NSEvent theEvent)
		{
            if (AllowHandCursor)
            {
                NSCursor.PointingHandCursor.Set();
            }
			isMouseEntered = true;
			base.MouseEntered (theEvent);
		}


		bool _blnMouseDown = false;
		bool _blnMouseEntered = false;
		bool _blnIsSpecialButton = false;

		/// <summary>
		/// Reads as pressed only while the pointer is also inside, so dragging out drops the
		/// pressed look without clearing _blnMouseDown.
		/// </summary>
		bool IsMouseDown {
			get {
				if (_blnMouseDown && _blnMouseEntered)
					return true;
				else
					return false;
			}
			set {
				if (_blnMouseDown != value) {
					_blnMouseDown = value;
					NeedsDisplay = true;
				}
			}
		}


		NSMutableDictionary _attrEnableText, _attrDisableText;


		/// <summary>
		/// Builds a new dictionary with the given color, a paragraph style from Alignment and the
		/// cell's line-break mode, and a font rebuilt from the family name and point size. On an
		/// exception it logs and returns the entries set so far. The caller owns the result:
		/// TitleSize disposes it, and DrawRect keeps it in _attrEnableText or _attrDisableText
		/// until Dispose.
		/// </summary>
		NSMutableDictionary getTextAttrible (Foundation.NSObject textColor)
		{
			NSMutableDictionary the_attrOfText = new NSMutableDictionary ();
			try
			{
				NSMutableParagraphStyle para = new NSMutableParagraphStyle ();
				para.Alignment = this.Alignment;
				para.LineBreakMode = Cell.LineBreakMode;
				the_attrOfText.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
				the_attrOfText.SetValueForKey(para, NSStringAttributeKey.ParagraphStyle);
				the_attrOfText.SetValueForKey(NSFont.FromFontName(this.Font.FamilyName, this.Font.PointSize), NSStringAttributeKey.Font);
			}
			catch (Exception ex)
			{
				Log.Warning (ex, "tbButton.getTextAttrible");
			}
			return the_attrOfText;
			 
		}

        NSImage _newEnabledBgImage;
		NSImage _newDisableBgImage;
		NSImage _newEnabledAlternateBgImage;

		/// <summary>
		/// Releases the base object first, then the cached images and attribute dictionaries; any
		/// exception during cleanup is swallowed.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			try {
				if (_newEnabledBgImage != null) {
					_newEnabledBgImage.Dispose ();
					_newEnabledBgImage = null;
				}
				if (_newDisableBgImage != null) {
					_newDisableBgImage.Dispose ();
					_newDisableBgImage = null;
				}
				if (_newEnabledAlternateBgImage != null) {
					_newEnabledAlternateBgImage.Dispose ();
					_newEnabledAlternateBgImage = null;
				}
				if (_attrEnableText != null)
					_attrEnableText.Dispose ();
				if (_attrDisableText != null)
					_attrDisableText.Dispose ();
				if (_dictBackground != null)
					_dictBackground.Dispose ();
			} catch {
			}
		}

		public override void DrawRect (CoreGraphics.CGRect dirtyRect)
		{
			try {
				using (new NSAutoreleasePool()) {
					CoreGraphics.CGRect rtTitle = CoreGraphics.CGRect.Empty;
					CoreGraphics.CGRect rtImage = CoreGraphics.CGRect.Empty;
					CoreGraphics.CGRect rtSrc = this.Bounds;

					NSGraphicsContext context = NSGraphicsContext.CurrentContext;

					var old = context.ShouldAntialias;
					context.ShouldAntialias = false;
                    
					// Picks the cached background for the state: enabled and pressed uses the
					// alternate, enabled uses normal, and disabled uses the disabled cache.
					NSImage imgBackground = _newEnabledBgImage; 
                    // An unset disabled background is permanently replaced with the enabled one.
                    if (DisableBackgroundImage == null)
                        DisableBackgroundImage = EnableBackgroundImage;
                    if (this.Enabled)
                        if (IsMouseDown)
                            imgBackground = _newEnabledAlternateBgImage;
                        else
                            imgBackground = _newEnabledBgImage;
                    else
                        imgBackground = _newDisableBgImage;
                    // Caches are stretched to one frame size, so any width or height change drops
                    // all three. On the first draw _rtOldFrame is empty, so any non-zero frame
                    // clears them.
                    var  fw = _rtOldFrame.Width;

                    if ( fw != this.Frame.Width || _rtOldFrame.Height != this.Frame.Height) {
						_rtOldFrame = this.Frame;
						imgBackground = null;
						_newEnabledAlternateBgImage.DisposeEx ();
						_newEnabledBgImage.DisposeEx ();
						_newDisableBgImage.DisposeEx ();
						_newEnabledAlternateBgImage = null;
						_newEnabledBgImage = null;
						_newDisableBgImage = null;
                    }
				 
					// Stretches the state's source image to Frame using ImageSplit, with
					// EnableBackgroundImage as a fallback, and stores it in the matching slot. For
					// example, pressing with no EnableAlternateImage stretches
					// EnableBackgroundImage and caches it as the alternate.
					if (imgBackground == null) {
						NSImage bk = null;
						if (this.Enabled) {
							if (IsMouseDown)
								bk = EnableAlternateImage;
							else
								bk = EnableBackgroundImage;
						} else {
							bk = DisableBackgroundImage;
						}

						if (bk == null)
							bk = EnableBackgroundImage;


						imgBackground = bk.GetNinePartImage (this.Frame, ImageSplit);
						if (this.Enabled) {
							if (IsMouseDown)
								_newEnabledAlternateBgImage
 = imgBackground;
							else
								_newEnabledBgImage = imgBackground;
						} else {
							_newDisableBgImage = imgBackground;
						}

					}

					// Covers the full bounds at full alpha; BackgroundImageIsReversal goes in as
					// the respect-flipped argument.
					rtImage = new CoreGraphics.CGRect (0, 0, rtSrc.Width, rtSrc.Height);
					if (!imgBackground.Invalid ()) {
						imgBackground.Draw (rtImage, rtImage, this.CompositingOperation, 1.0f, BackgroundImageIsReversal, _dictBackground);
					}
					// Each flag strokes one full-length edge line in LineColor.
					if (DrawLineBorder != DrawLineBorder_Enum.None) {
						LineColor.Set ();
						CoreGraphics.CGPoint start = CoreGraphics.CGPoint.Empty;
						CoreGraphics.CGPoint end = CoreGraphics.CGPoint.Empty;
						if (DrawLineBorder.Contains (DrawLineBorder_Enum.Top)) {
							start = new CoreGraphics.CGPoint (0, rtSrc.Height);
							end = new CoreGraphics.CGPoint (rtSrc.Width,  rtSrc.Height);
							NSBezierPath.StrokeLine (start, end);
						}

						if (DrawLineBorder.Contains (DrawLineBorder_Enum.Right)) {
							start =  new CoreGraphics.CGPoint (rtSrc.Width,   0);
							end = new CoreGraphics.CGPoint (rtSrc.Width, rtSrc.Height);
							NSBezierPath.StrokeLine (start, end);
						}

						if (DrawLineBorder.Contains (DrawLineBorder_Enum.Left)) {
							start = new CoreGraphics.CGPoint (0, 0);
							end = new CoreGraphics.CGPoint (0, rtSrc.Height);
							NSBezierPath.StrokeLine (start, end);
						}

						if (DrawLineBorder.Contains (DrawLineBorder_Enum.Bottom)) {
							start = new CoreGraphics.CGPoint (0, 0);
							end = new CoreGraphics.CGPoint (rtSrc.Width, 0);
							NSBezierPath.StrokeLine (start, end);
						}

					}

					// Title width is padded by 4. With bounds width 200, title width 60 and a
					// 20-point icon, ImageLeft gives x = (200-60-20-8)/2 = 56, ImageRight mirrors
					// it to 200-20-56 = 124, and ImageOnly or ImageOverlaps centers it at 90.
					// Other positions keep the default: right-aligned with an 8-point gap if there
					// is a title, or centered if that goes negative.
					nfloat x = 0, y = 0, height = 0;
					nfloat titleWidth = this.AttributedTitle.Size.Width+4;
					// A disabled button shows DisableImage, falling back to Image.
					NSImage image = Enabled ? Image : DisableImage ?? Image;
					CoreGraphics.CGSize imgSize = image == null ? CoreGraphics.CGSize.Empty : image.Size;

					if (image != null && this.ImagePosition != NSCellImagePosition.NoImage) {
						x = rtSrc.Width - imgSize.Width - (Title.IsEmpty () ? 0 : 8);
						if (x < 0) {
							x = (rtSrc.Width - imgSize.Width) / 2;
						}
						switch (this.ImagePosition) {
						case NSCellImagePosition.ImageLeft:
							x = (int)((rtSrc.Width - titleWidth - imgSize.Width-8) / 2);
							break;
						case NSCellImagePosition.ImageRight:
							x = rtSrc.Width - imgSize.Width - (int)((rtSrc.Width - titleWidth - imgSize.Width-8) / 2);
							break;
						case NSCellImagePosition.ImageOnly:
						case NSCellImagePosition.ImageOverlaps:
							x = (rtSrc.Width - imgSize.Width) / 2;
							break;
						}

                        // Vertically centered and truncated: frame height 30 with a 20-point icon
                        // gives 5.
                        height = (nfloat)(int)((this.Frame.Height - imgSize.Height) / 2);
						rtImage = new CoreGraphics.CGRect (x, height, imgSize.Width, imgSize.Height);

                        var rtSource = new CoreGraphics.CGRect(0, 0, imgSize.Width, imgSize.Height);
						// Pressed and inside with AllowsImageDarker draws the icon with Darken;
						// every other case draws it normally.
						if (_allowsImageDarker && _blnMouseDown && _blnMouseEntered) {
							image.Draw (rtImage, rtSource, NSCompositingOperation.Darken, 1.0f, true, null);
						} else {
							image.Draw (rtImage, rtSource, NSCompositingOperation.SourceOver, 1.0f, true, null);
						}
					}


					if (Title.Length > 0) {
						CoreGraphics.CGRect textRect = CoreGraphics.CGRect.Empty;

                         // Centers the attributed title vertically, truncated to a whole point.
                         height = (nfloat)(int)((rtSrc.Height - this.AttributedTitle.Size.Height) / 2);
						// Layout uses Image's size even when DisableImage is drawn. Here y holds
						// the text width. Continuing the example, ImageLeft puts the text at
						// 56+20+8 = 84 with width 60, so the 56..144 group is centered in 200.
						// ImageRight puts it at 124-68 = 56 with width 64.
						if (Image != null && this.ImagePosition != NSCellImagePosition.NoImage) {
							y = rtSrc.Width - 8 + Image.Size.Width - TitleRightOffset;
							switch (this.ImagePosition) {
							case NSCellImagePosition.ImageLeft:
								x = x + Image.Size.Width + 8;
								y = titleWidth;
								break;
							case NSCellImagePosition.ImageRight:
								x = x - (titleWidth + 8);
								y = titleWidth + 4;
								break;
							}
                            textRect = new CoreGraphics.CGRect(x,height, y, rtSrc.Height);
						} else {
							// With no icon, the text spans the bounds minus both title offsets,
							// with the left offset truncated.
							textRect = new CoreGraphics.CGRect((int)TitleLeftOffset, height, rtSrc.Width - TitleRightOffset - TitleLeftOffset, rtSrc.Height);
						}

						// Built once on the first titled draw and then reused; the color setters
						// patch these dictionaries in place.
						if (_attrEnableText == null)
							_attrEnableText = getTextAttrible(TextColor);
						if (_attrDisableText == null)
							_attrDisableText = getTextAttrible(DisableTextColor);

						NSString title = new NSString(Title);
						if (Enabled)
						{
							title.DrawString(textRect.ToInt(), _attrEnableText);
						}
						else
						{
							title.DrawString(textRect.ToInt(), _attrDisableText);
						}
						title.Dispose ();
					}

					// The start angle is Angle plus Value * 3.6, so the arc turns as Value rises:
					// Value 25 with Angle 90 starts at 180 and ends at 180 + Radian. With radius
					// 6, inset 4 and line width 2, the center x is 10 and _rtOfProgress spans x =
					// 2 with width 16 over the full height. That is the area the Value setter
					// redraws.
					if (_blnHasAnimation) {
						rtSrc = this.Bounds; 
						float startAngle = 0, endAngle = 0;
						float radius = Radius;
						float stepValue = Value * 3.6f;
						CoreGraphics.CGPoint center = CoreGraphics.CGPoint.Empty;

						if (IsCenterPoint) {
							x = rtSrc.Width / 2;
						} else {
							if (ProgressIndicatorLeft == 0) {
								x = (rtSrc.X + (radius * 2.5f));
							} else {
                                x = (nfloat)(ProgressIndicatorLeft + radius);
							}
						}
                        center = new CoreGraphics.CGPoint(x, (rtSrc.Y + rtSrc.Height) / 2).ToInt();
                        _rtOfProgress = new CoreGraphics.CGRect(x - (radius) - LineWidth, 0, (nfloat)(radius * 2 + LineWidth * 2), rtSrc.Height);
						startAngle = Angle + stepValue;
						endAngle = startAngle + Radian;
						using (NSBezierPath path = new NSBezierPath()) {
							path.LineWidth = LineWidth;
							path.Flatness = 0.1f;
                            path.AppendPathWithArc(center, radius,startAngle,endAngle);
							// A missing line color is set once to the theme line color and kept
							// from then on.
							if (LineColor == null) {
								LineColor = ThemeColor.LineColor;
							}
							LineColor.Set ();
							path.Stroke ();
						}
					}

					// Restores the antialias setting that was switched off at the start of
					// drawing.
					context.ShouldAntialias = old;
					context.Dispose ();
				}
			} catch (Exception ex) {
				Log.Warning (ex, "tbButton.DrawRect");
			}
		}
        /// <summary>
        /// Each overload assigns its values and then calls Refresh, so the cached backgrounds are
        /// rebuilt with the new images and ImageSplit.
        /// </summary>
        public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton)
        {
            this.DrawMiddleBackground = drawMiddleBackground;
            this.ImageSplit = imageSplit;
            this.TextColor = textColor;
            this.DisableTextColor = disableTextColor;
            this.IsSpecialButton = isSpecialbutton;
            this.Refresh();
        }
        public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, bool allowHandCursor)
        {
            this.DrawMiddleBackground = drawMiddleBackground;
            this.ImageSplit = imageSplit;
            this.TextColor = textColor;
            this.DisableTextColor = disableTextColor;
            this.IsSpecialButton = isSpecialbutton;
            this.AllowHandCursor = allowHandCursor;
            this.Refresh();
        }

        public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage)
        {
            this.EnableBackgroundImage = enableBgImage;
            this.DisableBackgroundImage = disableBgImage;
            this.EnableAlternateImage = enableAlternateBgImage;
            this.DrawMiddleBackground = drawMiddleBackground;
            this.ImageSplit = imageSplit;
            this.TextColor = textColor;
            this.DisableTextColor = disableTextColor;
            this.IsSpecialButton = isSpecialbutton;
            this.Refresh();
        }
        /// <summary>
        /// Sets the button icon and its disabled form, and leaves the text colors unchanged.
        /// </summary>
        public void SetStyle(bool drawMiddleBackground, string imageSplit, bool isSpecialbutton, NSImage buttonImage,NSImage disableButtonImage, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage)
        {
            this.EnableBackgroundImage = enableBgImage;
            this.DisableBackgroundImage = disableBgImage;
            this.EnableAlternateImage = enableAlternateBgImage;
            this.DrawMiddleBackground = drawMiddleBackground;
            this.ImageSplit = imageSplit;
            this.IsSpecialButton = isSpecialbutton;
            this.DisableImage = disableButtonImage;
            this.Image = buttonImage;
            this.Refresh();
        }
        public void SetStyle(bool drawMiddleBackground, string imageSplit, NSColor textColor, NSColor disableTextColor, bool isSpecialbutton, NSImage enableBgImage, NSImage disableBgImage, NSImage enableAlternateBgImage, bool allowHandCursor)
        {
            this.EnableBackgroundImage = enableBgImage;
            this.EnableAlternateImage = enableAlternateBgImage;
            this.DisableBackgroundImage = disableBgImage;
            this.DrawMiddleBackground = drawMiddleBackground;
            this.ImageSplit = imageSplit;
            this.TextColor = textColor;
            this.DisableTextColor = disableTextColor;
            this.IsSpecialButton = isSpecialbutton;
            this.AllowHandCursor = allowHandCursor;
            this.Refresh();
        }
        /// <summary>
        /// Replaces only the enabled text color and enabled images; the disabled ones stay as they
        /// are.
        /// </summary>
        public void ReSetStyle(NSColor textColor, NSImage enableBgImage, NSImage enableAlternateBgImage)
        {
            this.TextColor = textColor;
            this.EnableBackgroundImage = enableBgImage;
            this.EnableAlternateImage = enableAlternateBgImage;
            this.Refresh();
        }

		/// <summary>
		/// Only sets up the arc's look; nothing is drawn until StartAnimation sets
		/// _blnHasAnimation.
		/// </summary>
		public void SetAnimation (NSColor lineColor, nfloat indicatorLeft,float lineWidth, float radius, float radian,bool centerPoint = false) {
			HasAnimationStyle = true;
			ProgressIndicatorLeft = (float)indicatorLeft;
			LineColor = lineColor;
			LineWidth = lineWidth;
			Radius = radius;
			Radian = radian;
			IsCenterPoint = centerPoint;
		}

        /// <summary>
        /// Cancelling is cooperative: the old thread's timerStart loop exits on its next
        /// IsCancelled check. The new thread enters through the exported timerStart selector.
        /// </summary>
        public void StartAnimation ()
        {
            _blnHasAnimation = true;
            if (_thdTimer != null) {
                _thdTimer.Cancel ();
                _thdTimer = null;
            }
            if (_tmrAnimation != null) {
                _tmrAnimation.Invalidate ();
                _tmrAnimation = null;
            }
            _thdTimer = new NSThread (this, new ObjCRuntime.Selector ("timerStart"), null);
            _thdTimer.Start ();
        }

        public bool IsAnimation {
            get { return _blnHasAnimation; }
        }

		public bool HasInitialize {
			get;
			set;
		}
		/// <summary>
		/// An Interval of 0 is replaced by 0.02 s, about 50 ticks a second, so one 101-tick turn
		/// takes about 2 s. The run loop runs in slices of one Interval, so cancellation is noticed
		/// within one slice.
		/// </summary>
		[Export ("timerStart")]
        void timerStart ()
        {
			try
			{
				if (this.Interval == 0) {
					this.Interval = 0.02;
				}
				// The timer is scheduled on this secondary thread's run loop, and the loop below
				// keeps it firing until the thread is cancelled, then invalidates it on this
				// thread. RunAnimation therefore runs off the main thread.
				var timer = NSTimer.CreateScheduledTimer (this.Interval, this, new ObjCRuntime.Selector ("runAnimation"), null, true);
				while (!NSThread.Current.IsCancelled)
					NSRunLoop.Current.RunUntil (NSDate.FromTimeIntervalSinceNow (this.Interval));
				timer.Invalidate ();
			}
			catch(Exception ex)
			{
				Log.Warning(ex.ToString(), "tbButton.timerStart");
			}
        }

        /// <summary>
        /// Clears the flag and stops the thread, then redraws the whole button so the arc is
        /// erased.
        /// </summary>
        public void StopAnimation ()
        {
            _blnHasAnimation = false;
            if (_thdTimer != null) {
                _thdTimer.Cancel ();
                _thdTimer.Dispose ();
                _thdTimer = null;
            }

            if (_tmrAnimation != null) {
                _tmrAnimation.Invalidate ();
                _tmrAnimation.Dispose ();
                _tmrAnimation = null;
            }
            NeedsDisplay = true;
        }

		/// <summary>
		/// Redraws only the arc region, and does nothing before the arc has been drawn once.
		/// </summary>
		[Export ("updateValue")]
		void updateValue ()
		{
			if (!_rtOfProgress.IsEmpty) {
				SetNeedsDisplayInRect (_rtOfProgress);
			}
		}

		/// <summary>
		/// Each timer tick adds 1; the Value setter wraps it and posts the redraw to the main
		/// thread.
		/// </summary>
		[Export ("runAnimation")]
		void RunAnimation ()
		{
			Value += 1;
		}

		void ReleaseDesignerOutlets ()
		{
		}
    }
}
