/*
 * Draws a custom macOS button whose background, image, title, unread badge, edge lines, progress
 * arc and right-hand popup strip are all painted in DrawRect from hover, press, selection and
 * enabled flags. A tracking area, MouseMoved, MouseExited and a modal loop in MouseDown keep those
 * flags current and request redraws through canNeedsDisplay. Two animations run on a background
 * NSThread whose run loop fires a repeating NSTimer. Progress ticks increment Value, which
 * DrawRect turns into an arc, and GIF ticks step through frames, loaded by the string SetStyle
 * overload, into Image. StopAnimates tears down the thread and every timer.
 */
using System;
using System.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ImageIO;
using ObjCRuntime;
using Serilog;

namespace GarroVik {
    /// <summary>
    /// The registered name lets an Interface Builder file create this class; the runtime then goes
    /// through the IntPtr constructor and AwakeFromNib.
    /// </summary>
    [Register("tbSpecialButton")]
    public class tbSpecialButton : NSButton {
        /// <summary>
        /// Repeating timer for whichever animation is running, either GIF frames or progress steps.
        /// It is scheduled on the animation thread's run loop, not the main one.
        /// </summary>
        private NSTimer _tmrAnimates = null;
        /// <summary>
        /// Background thread whose run loop keeps _tmrAnimates firing; StartAnimates,
        /// StartGifAnimates and StopAnimates replace or clear it.
        /// </summary>
        private NSThread _thdAnimates = null;
        /// <summary>
        /// When false, DrawRect still computes the text rectangle but skips drawing the title.
        /// StartAnimates(false) sets it, and StopAnimates leaves it as it is.
        /// </summary>
        private bool _blnDrawText = true;
        /// <summary>
        /// Flipped each time Value wraps past 100 in exchange mode; DrawRect passes its negation to
        /// GetColor, so the arc colour alternates between AColor and BColor on each lap.
        /// </summary>
        private bool _isExchange = false;
        /// <summary>
        /// Progress position, kept in 0 to 100 by the Value setter.
        /// </summary>
        private float _value = 0;
        /// <summary>
        /// Strip around the progress arc, set by DrawRect. While it is still empty, Value changes
        /// ask for no redraw at all.
        /// </summary>
        private CGRect _rtOfProgress = CGRect.Empty;
        /// <summary>
        /// True between StartAnimates and StopAnimates. While set, DrawRect skips the state image
        /// and strokes the progress arc instead.
        /// </summary>
        private bool _isPrgAnimation = false;
        private bool _isMouseEntered = false;
        private bool _isMouseDownButton = false;
        private bool _blnIsSelected = false;
        /// <summary>
        /// Set by every GIF tick. While true, DrawRect shows the current Image rather than picking
        /// a state image.
        /// </summary>
        private bool _isGifAnimates = false;
        /// <summary>
        /// X coordinate of the progress arc's centre. Zero or less makes DrawRect derive it from
        /// the text position.
        /// </summary>
        public float ProgressIndicatorLeft = 4;
        /// <summary>
        /// One-shot timer created by StartGifAnimates that calls StopAnimates after the requested
        /// number of seconds.
        /// </summary>
        private NSTimer _tmrCloseAnimates = null;
        /// <summary>
        /// Nothing in the class changes this field, so MouseDown always runs its own tracking loop
        /// instead of the base one.
        /// </summary>
        private bool _blnIsSpecialButton = true;
        /// <summary>
        /// GIF frame sources for the hovered and unhovered states. Each stays null when its file
        /// was missing in SetStyle, and runGifAnimate then shows no frame for that state.
        /// </summary>
        private CGImageSource _hoverInImageSource = null;
        private CGImageSource _hoverOutImageSource = null;
        /// <summary>
        /// Empty hints dictionary passed to every image Draw call in DrawRect.
        /// </summary>
        private NSMutableDictionary _dictBackground = new NSMutableDictionary ();
        public EventHandler PopupButtonClick;
        public EventHandler DoubleClick;
        /// <summary>
        /// Colour of the one-point line DrawRect fills along the bottom when the button is hovered
        /// or selected and AllowsDrawSelectedLine is on.
        /// </summary>
        public NSColor DrawLineColor = ThemeColor.LightBlueColor;
        private bool _isMouseDownPopupButton = false;
        private bool _isMouseInPopupButton = false;
        /// <summary>
        /// Width of the right-hand strip for the popup arrow or right image. When AllowsPopupButton
        /// is set, hover and press tests on the main area leave this strip out.
        /// </summary>
        private const float _cntPopupButtonWidth = 20; 

        public bool CanDrawImage { get; set; } = true;
        public bool CanDrawText { get; set; } = true;
        public string ButtonName { get; set; } = "";

        /// <summary>
        /// Progress percentage. Any value above 100 wraps to 0 and, in exchange mode, flips
        /// _isExchange. For example, a tick that raises 100 to 101 stores 0.
        /// </summary>
        public float Value {
            get { return _value; }
            set {
                _value = value;
                if (_value > 100) {
                    _value = 0;
                    if (IsExchangeMode)
                        _isExchange = !_isExchange;
                }
                // Timer ticks arrive on the animation thread, so the partial redraw of the arc
                // strip is posted to the main thread.
                if (!_rtOfProgress.IsEmpty)
                    BeginInvokeOnMainThread (() => {
                        SetNeedsDisplayInRect (_rtOfProgress);
                    });
            }
        }

        /// <summary>
        /// In normal mode AColor strokes the arc; in exchange mode GetColor alternates AColor and
        /// BColor by lap.
        /// </summary>
        public NSColor AColor { get; set; }
        public NSColor BColor { get; set; }
        /// <summary>
        /// Arc radius and stroke width in points, also used to size _rtOfProgress.
        /// </summary>
        public float Radius { get; set; }
        public float LineWidth { get; set; }
        /// <summary>
        /// Picks whether the arc moves toward lower angles (true) or higher angles as Value grows.
        /// </summary>
        public bool IsClockwise { get; set; }
        /// <summary>
        /// Seconds between animation ticks. StartAnimates replaces zero or negative values with
        /// 0.02, and the GIF SetStyle overload defaults it to 0.1.
        /// </summary>
        public double Interval { get; set; }
        /// <summary>
        /// Base angle in degrees from which the arc is measured.
        /// </summary>
        public float Angle { get; set; }
        public bool IsFontUnderLine { get; set; }
        public bool IsExchangeMode { get; set; }
        /// <summary>
        /// Length of the moving arc in degrees in non-exchange mode; it is added to or subtracted
        /// from the start angle in DrawRect.
        /// </summary>
        public float Radian { get; set; }

        public int ActionCode { get; set; }
        public NSColor MouseHoverTextColor { get; set; }
        public NSColor NormalTextColor { get; set; }
        public NSImage MouseHoverImage { get; set; }
        public NSImage MouseExitImage { get; set; }
        public NSImage SelectedImage { get; set; }
        public NSColor SelectedTextColor { get; set; }
        public NSImage UnReadImage { get; set; }
        public NSImage DisabledImage { get; set; }
        public NSColor DisableTextColor { get; set; }
        public NSImage MouseDownImage { get; set; }
        /// <summary>
        /// Flags naming the edges on which DrawRect strokes a light grey line.
        /// </summary>
        public DrawLineBorder_Enum DrawLineBorder { get; set; }
        public DrawCorner_Enum DrawCorner { get; set; }
        public bool CanMouseDownBackground { get; set; }
        public bool CanMouseHoverBackground { get; set; }
        public bool CanMouseHoverTextColor { get; set; }
        /// <summary>
        /// Corner radius for the pressed and hover fills; zero or less fills a plain rectangle.
        /// </summary>
        public float BackgroundRound { get; set; }
        /// <summary>
        /// Fill colour DrawRect uses for the hover background, despite the pressed-sounding name;
        /// the pressed fill uses NormalBackgroundColor.
        /// </summary>
        public NSColor MousePressBackgroundColor { get; set; }
        public NSColor NormalBackgroundColor { get; set; }
        /// <summary>
        /// When CanSplitImage is true and SplitImageValue is not empty, DrawRect passes the chosen
        /// state image, the frame and this value to GetNinePartImage and draws the result instead.
        /// </summary>
        public bool CanSplitImage { get; set; }
        public string SplitImageValue { get; set; }
        public bool AddHandCursor { get; set; }

        public bool AllowsDrawTextCenter { get; set; }
        public bool AllowsDrawSelectedLine { get; set; }
        /// <summary>
        /// Upper size for drawn images. getImageSize returns this 24 by 24 size unless the image is
        /// smaller in either dimension.
        /// </summary>
        private CGSize _imageSize = new CGSize (24, 24);
        /// <summary>
        /// Backing field for MouseClick. It feeds isEnabled and the click check in MouseDown.
        /// </summary>
        private bool _mouseClick = true;

        /// <summary>
        /// False makes the button draw as disabled and swallow the main-area click, while Enabled
        /// itself stays true.
        /// </summary>
        public bool MouseClick {
            get {
                return _mouseClick;
            }
            set {
                _mouseClick = value;
            }
        }

        public bool AllowsPopupButton { get; set; }

        public NSImage RightImage { get; set; }
        /// <summary>
        /// Index of the GIF frame last shown. StopAnimates resets it to 0.
        /// </summary>
        private nint _imageIndex = 0;
        /// <summary>
        /// Popup strip rectangle, computed in DrawRect on the first draw that shows a popup or
        /// right image and reused by later draws. It stays empty until then, so PopupBound hit
        /// tests fail before the first such draw.
        /// </summary>
        private CGRect _rtOfPopupButton = CGRect.Empty;
        public bool CanDrawRightImage { get; set; }

        /// <summary>
        /// Asks for a redraw on every set, even when the value is unchanged.
        /// </summary>
        public bool HasUnRead {
            get { return _hasUnRead; }
            set {
                _hasUnRead = value;
                canNeedsDisplay ("HasUnRead");
            }
        }

        /// <summary>
        /// Redraws only on a real change, so repeated assignments of the same value cost nothing.
        /// </summary>
        public bool IsSelected {
            get {
                return _blnIsSelected;
            }
            set {
                if (_blnIsSelected != value) {
                    _blnIsSelected = value;
                    canNeedsDisplay ("IsSelected");
                }
            }
        }

        public tbSpecialButton () {
        }

        /// <summary>
        /// Constructor the runtime uses to wrap an existing native instance, such as one loaded
        /// from a nib.
        /// </summary>
        public tbSpecialButton (IntPtr handle) : base (handle) {
        }

        /// <summary>
        /// Sets only the selection image and state and the split-image options, leaving colours,
        /// cursor and text centring as they were.
        /// </summary>
        public void SetStyle (NSImage selectedImage, bool isSelected, bool hasSplitImage, string splitImage) {
            SelectedImage = selectedImage;
            IsSelected = isSelected;
            CanSplitImage = hasSplitImage;
            SplitImageValue = splitImage;
        }

        /// <summary>
        /// Same as the next overload with drawCenter fixed to true.
        /// </summary>
        public void SetStyle (NSImage selectedImage, bool isSelected,
                              bool hasSplitImage, string splitImage, bool hasMouseDownBackground, bool hasMouseHoverBackground, NSColor selectedTextColor, NSColor normalTextColor, NSColor mouseHoverTextColor, bool allowHandCursor) {
            SelectedImage = selectedImage;
            IsSelected = isSelected;
            CanSplitImage = hasSplitImage;
            SplitImageValue = splitImage;
            CanMouseDownBackground = hasMouseDownBackground;
            CanMouseHoverBackground = hasMouseHoverBackground;
            SelectedTextColor = selectedTextColor;
            NormalTextColor = normalTextColor;
            MouseHoverTextColor = mouseHoverTextColor;
            AddHandCursor = allowHandCursor;
            AllowsDrawTextCenter = true;
        }

        /// <summary>
        /// Sets the full visual style in one call. The IsSelected setter inside it triggers a
        /// redraw only if the selection state changes.
        /// </summary>
        public void SetStyle (NSImage selectedImage, bool isSelected,
                              bool hasSplitImage, string splitImage, bool hasMouseDownBackground, bool hasMouseHoverBackground, NSColor selectedTextColor, NSColor normalTextColor, NSColor mouseHoverTextColor, bool allowHandCursor
                              , bool drawCenter) {
            SelectedImage = selectedImage;
            IsSelected = isSelected;
            CanSplitImage = hasSplitImage;
            SplitImageValue = splitImage;
            CanMouseDownBackground = hasMouseDownBackground;
            CanMouseHoverBackground = hasMouseHoverBackground;
            SelectedTextColor = selectedTextColor;
            NormalTextColor = normalTextColor;
            MouseHoverTextColor = mouseHoverTextColor;
            AddHandCursor = allowHandCursor;
            AllowsDrawTextCenter = drawCenter;
        }

        /// <summary>
        /// StopAnimates runs first so no earlier thread or timer is left running. The GIF then runs
        /// on its own thread, and a main-thread timer ends it after stopTimer seconds. Interval
        /// should already be set, usually by the GIF SetStyle overload.
        /// </summary>
        public void StartGifAnimates (int stopTimer) {
            StopAnimates ();
            _thdAnimates = new NSThread (this, new Selector ("startGifanimate"), null);
            _thdAnimates.Start ();
            _tmrCloseAnimates = NSTimer.CreateScheduledTimer (stopTimer, obj => {
                StopAnimates ();
            });
        }

        /// <summary>
        /// Loads the GIF frame sources only for paths that exist; a missing path keeps the earlier
        /// source, which starts out null.
        /// </summary>
        public void SetStyle (string mouseHoverInGifFile, string mouseHoverOutGifFile, double interval = 0.1) {
            Interval = interval;
            if (System.IO.File.Exists (mouseHoverInGifFile)) 
                _hoverInImageSource = CGImageSource.FromUrl (NSUrl.FromFilename (mouseHoverInGifFile));
            if (System.IO.File.Exists (mouseHoverOutGifFile)) 
                _hoverOutImageSource = CGImageSource.FromUrl (NSUrl.FromFilename (mouseHoverOutGifFile));
        }

        /// <summary>
        /// Entry point of the GIF thread. It shows one frame at once, schedules the repeating timer
        /// on this thread's run loop, and then blocks in Run so the thread stays alive for the
        /// timer to fire. Exceptions are logged, and the thread then ends.
        /// </summary>
        [Export ("startGifanimate")]
        void startGifanimate () {
            try {

                runGifAnimate ();
                _tmrAnimates = NSTimer.CreateScheduledTimer (Interval, this, new Selector ("runGifAnimate"), null, true);
                NSRunLoop.Current.Run ();
            }
            catch (Exception ex) {
                Log.Warning (ex.ToString (), "startGifanimate");
            }
        }
       
        /// <summary>
        /// Runs on the animation thread and only sets the flag there; picking and assigning the
        /// frame happens on the main thread. The index is advanced before the frame is read: with 4
        /// frames it goes 0→1→2→3→0, so after StopAnimates frame 0 appears only after the first
        /// wrap.
        /// </summary>
        [Export ("runGifAnimate")]
        void runGifAnimate () {
            _isGifAnimates = true;
            BeginInvokeOnMainThread (() => {
                CGImageSource _gifImageSource = null;
                // The hover state picks the source at tick time, so moving the pointer switches
                // sequences mid-animation and keeps the shared frame index.
                if (isMouseEntered) {
                    _gifImageSource = _hoverInImageSource;
                }
                else {
                    _gifImageSource = _hoverOutImageSource;
                }
                // With no source or no frames, Image is left unchanged for this tick.
                if (_gifImageSource == null || _gifImageSource.ImageCount <= 0)
                    return;

                _imageIndex = (_imageIndex + 1) % (_gifImageSource.ImageCount);
                CGImage imageRef = _gifImageSource.CreateImage ((int)_imageIndex, (CGImageOptions)null);
                if (imageRef != null) {
                    var image = new NSImage (imageRef, new CGSize (imageRef.Width, imageRef.Height));
                    if (image != null && image.IsValid) {
                        // DrawRect reads Image directly while _isGifAnimates is set, so assigning
                        // the frame here is what makes it visible.
                        Image = image;
                        canNeedsDisplay ("runGifAnimate");
                    }
                }
            }
            );
        }

        /// <summary>
        /// The tracking area uses InVisibleRect, so it follows the visible rect rather than the
        /// Bounds passed here, and MouseMoved is included so hover can be computed per point. The
        /// defaults below overwrite any matching values assigned before the nib finished loading.
        /// </summary>
        public override void AwakeFromNib () {
            base.AwakeFromNib ();
            NSTrackingArea trackingarea = new NSTrackingArea (this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseMoved, this, null);
            this.AddTrackingArea (trackingarea);
            NormalTextColor = ThemeColor.Black;
            MouseHoverTextColor = ThemeColor.RoyalBlue;
            NormalBackgroundColor = ThemeColor.Gainsboro;
            CanMouseDownBackground = true;
            CanMouseHoverTextColor = true;
            AllowsDrawTextCenter = true;


        }

        /// <summary>
        /// Clears hover directly so the button does not reappear highlighted from a stale hover
        /// state.
        /// </summary>
        public override void ViewDidHide () {
            base.ViewDidHide ();
            _isMouseEntered = false;
            canNeedsDisplay ("ViewDidHide");
        }

        /// <summary>
        /// Computes where the title goes from the frame size, the attributed title size and the
        /// capped image size. Example: a 200×30 frame, a 24×24 image, a 60×16 title, no right image
        /// and an ImageLeft position (default branch) give allWidth 92, x = 54 + 24 + 8 = 86 and y
        /// = (30 − 16) / 2 − 1 = 6.
        /// </summary>
        private CGRect drawTextRect (NSImage image) {
            var rtOfButton = this.Frame;
            CGSize sizeOfImage = CGSize.Empty;
            nfloat textx = 0;
            nfloat texty = 0;
            nfloat space = 8;
            nfloat allWidth = 0;
            var titleSize = AttributedTitle.Size;
            nfloat titleWidth = titleSize.Width;
            nfloat titleHeight = titleSize.Height;
            // A right image adds its width plus one gap to the content width.
            nfloat rightMargin = RightImage == null ? 0 : RightImage.Size.Width;
            if (image != null) {
                sizeOfImage = getImageSize (image);
            }
            else {
                // Without an image there is no gap between image and text.
                space = 0;
            }
            // Centred vertically, moved up one point and truncated to a whole point.
            texty = (nfloat)(int)((rtOfButton.Height - titleHeight) / 2 - 1);
            allWidth = sizeOfImage.Width + space + titleWidth + (rightMargin > 0 ? rightMargin + space : 0);
            if (AllowsDrawTextCenter == true) {
                switch ((int)ImagePosition) {
                // With the image to the right, the text begins where the centred content block
                // begins.
                case (int)NSCellImagePosition.ImageRight:
                    textx = (int)((rtOfButton.Width - allWidth) / 2);
                    break;
                case (int)NSCellImagePosition.ImageOnly:
                case (int)NSCellImagePosition.ImageAbove:
                case (int)NSCellImagePosition.ImageBelow:
                    textx = (int)((rtOfButton.Width - allWidth) / 2);
                    break;
                case (int)NSCellImagePosition.ImageOverlaps:
                    // An overlapping image does not shift the text, so only the title width is
                    // centred.
                    textx = (int)((rtOfButton.Width - titleWidth) / 2);
                    break;
                case (int)NSCellImagePosition.NoImage:
                    // With no image, the button's own alignment decides; left and right leave one
                    // gap to the edge.
                    switch ((int)Alignment) {
                    case (int)NSTextAlignment.Left:
                        textx = space;
                        break;
                    case (int)NSTextAlignment.Center:
                        textx = (int)((rtOfButton.Width - allWidth) / 2);
                        break;
                    case (int)NSTextAlignment.Right:
                        textx = rtOfButton.Width - allWidth - space;
                        break;
                    default:
                        textx = space;
                        break;
                    }
                    break;
                // Covers ImageLeft and any other position: the text follows the image and gap
                // inside the centred content block.
                default:
                    textx = (int)((rtOfButton.Width - allWidth) / 2) + sizeOfImage.Width + space;
                    break;
                }
            }
            else {
                // Without centring of the whole block, the title alone is centred and the image is
                // placed around it by drawImageRect.
                textx = (int)((rtOfButton.Width - titleWidth) / 2);
            }
          

            // Content wider than the button would give a negative x; it is pinned to the left edge
            // instead.
            if (textx < 0)
                textx = 0;
            
            // Width is clipped to the frame, but the height is left as measured.
            if (titleWidth > rtOfButton.Width)
                titleWidth = rtOfButton.Width;
            
            var rtOfText = new CGRect (textx, texty,
                                       titleWidth, titleHeight);
            return rtOfText;
        }
        

        /// <summary>
        /// Width the content needs: image and gap, title, then gap and right image. Example: a
        /// 24-point image, a 60-point title and a 16-point right image need 24 + 8 + 60 + 8 + 16 =
        /// 116. The first non-null image in the listed order supplies the size.
        /// </summary>
        public nfloat MaxWidth {
            get {
                var image = Image ?? MouseHoverImage ?? MouseExitImage ?? DisabledImage ?? SelectedImage;
                nfloat titleWidth = AttributedTitle.Size.Width;
                var sizeOfImage = image != null ? getImageSize (image) : CGSize.Empty;
                nfloat rightMargin = RightImage == null ? 0 : RightImage.Size.Width;
                nfloat space = 8;
                return (sizeOfImage.Width > 0 ? sizeOfImage.Width + space : 0) + titleWidth + (rightMargin > 0 ? space + rightMargin : 0);
            }
        }

        /// <summary>
        /// Places the image to match drawTextRect. With the same 200×30 frame, 24×24 image and
        /// 60-point title in ImageLeft, width is 92, x = (200 − 92) / 2 = 54 and y = 3, so the
        /// image ends at 78 and the text starts 8 points later at 86. Positions not handled here
        /// leave x at 0.
        /// </summary>
        private CGRect drawImageRect (NSImage image) {
            var rtOfButton = this.Frame;
            nfloat x = 0;
            nfloat y = 0;
            nfloat space = 8;
            nfloat titlewidth = 0;
            nfloat width = 0;
            var titleWidth = AttributedTitle.Size.Width;
            var sizeOfImage = getImageSize (image);
            nfloat rightMargin = RightImage == null ? 0 : RightImage.Size.Width;
            y = (int)((rtOfButton.Height - sizeOfImage.Height) / 2);
            width = sizeOfImage.Width + space + titleWidth + (rightMargin > 0 ? space + rightMargin : 0);
            if (AllowsDrawTextCenter == true) {
                switch ((int)ImagePosition) {
                case (int)NSCellImagePosition.ImageLeft:
                    x = (int)((rtOfButton.Width - width) / 2);
                    break;
                case (int)NSCellImagePosition.ImageOnly:
                    x = (int)((rtOfButton.Width - sizeOfImage.Width) / 2);
                    break;
                case (int)NSCellImagePosition.ImageRight:
                    x = (int)((rtOfButton.Width - width) / 2) + titleWidth + space;
                    break;
                }
            }
            else {
                switch ((int)ImagePosition) {
                case (int)NSCellImagePosition.ImageLeft:
                    // Without block centring, the image sits one gap to the left of the centred
                    // title.
                    x = (int)((rtOfButton.Width - titleWidth) / 2) - sizeOfImage.Width - space;
                    break;
                case (int)NSCellImagePosition.ImageRight:
                    // Without block centring, the image goes after the title with two gaps instead
                    // of one.
                    x = (int)((rtOfButton.Width - width) / 2) + titleWidth + 2 * space;
                    break;
                case (int)NSCellImagePosition.ImageOnly:
                    x = (int)((rtOfButton.Width - sizeOfImage.Width) / 2);
                    break;
                }
            }
            return new CGRect (x, y, sizeOfImage.Width, sizeOfImage.Height);
        }

        /// <summary>
        /// Square of side 2 × radius, vertically centred and ending where a centred title would
        /// begin. DrawRect uses only its left edge, and only when the text rectangle starts at x 0.
        /// </summary>
        private CGRect drawProgressRect (float radius) {
            CGRect rtOfButton = this.Frame;
            float y = 0;
            y = (int)((rtOfButton.Height - radius * 2) / 2);
            return new CGRect ((int)((rtOfButton.Width - AttributedTitle.Size.Width) / 2) - radius * 2, y, radius * 2, radius * 2);
        }

        /// <summary>
        /// Example: a 16×32 image is returned as 16×32 because its width is under 24, while a 32×32
        /// image is drawn at 24×24.
        /// </summary>
        private CGSize getImageSize (NSImage image) {
            if (image != null) {
                if (image.Size.Width < _imageSize.Width || image.Size.Height < _imageSize.Height)
                    return image.Size;
            }
            return _imageSize;
        }

        private bool _hasUnRead = false;

        /// <summary>
        /// A redraw is requested only on a real change. Drawing happens later, so it sees the new
        /// base value set on the next line.
        /// </summary>
        public override bool Enabled {
            get {
                return base.Enabled;
            }
            set {
                if (base.Enabled != value)
                    canNeedsDisplay ("Enabled");
                base.Enabled = value;
            }
        }

        public void SetAnimation (NSColor aColor, NSColor bColor) {
            AColor = aColor;
            BColor = bColor;
        }

        /// <summary>
        /// Configures the progress arc fully; call it before StartAnimates, since DrawRect reads
        /// these values on every frame.
        /// </summary>
        public void SetAnimation (NSColor aColor, NSColor bColor,
                                  float indicatorLeft, float lineWidth, float radius, float radian) {
            ProgressIndicatorLeft = indicatorLeft;
            AColor = aColor;
            BColor = bColor;
            LineWidth = lineWidth;
            Radius = radius;
            Radian = radian;
        }

        /// <summary>
        /// Black attribute set with the current font and alignment. GetTextSize uses it for
        /// measuring, where the colour does not matter.
        /// </summary>
        public NSMutableDictionary TextAttributed {
            get {
                return getTextAttrible (ThemeColor.Black, IsFontUnderLine);
            }
        }

        /// <summary>
        /// Effective enabled state for drawing and clicks: the control must be enabled and
        /// MouseClick must be true.
        /// </summary>
        private bool isEnabled {
            get {
                return (Enabled && _mouseClick);
            }
        } 

        /// <summary>
        /// Paints in layers, each over the previous: pressed fill, hover fill, state image, title,
        /// unread badge, edge lines, progress arc, popup strip, then the selection line. Exceptions
        /// are logged so a failed draw does not leave DrawRect.
        /// </summary>
        public override void DrawRect (CGRect dirtyRect) {
            try {
                Console.WriteLine ("tbSpecialButton VisibleRect = {0} dirtyRect = {1}", VisibleRect (), dirtyRect);
                // Drains the native objects created while painting once this frame is done.
                using (new NSAutoreleasePool ()) {
                    NSMutableDictionary _textAttributed = null;
                    var rtOfButton = this.Frame;
                   
                    NSImage _image = null;
                    var rtOfImage = CGRect.Empty;
                    var rtOfImage_n = CGRect.Empty;
                    // Pressed fill, shown only while pressed inside an effectively enabled button;
                    // it uses NormalBackgroundColor.
                    if (_isMouseDownButton && CanMouseDownBackground && this.isEnabled) {
                        NormalBackgroundColor.SetFill ();
                        if (BackgroundRound > 0) {
                            // AddClip before Stroke limits the stroke, and every later layer of
                            // this draw, to the rounded shape. Only the inner half of the grey
                            // outline shows, and content outside the corners is cut off.
                            using (var roundBezierPath = NSBezierPath.FromRoundedRect (this.Bounds, (nfloat)BackgroundRound, (nfloat)BackgroundRound)) {
                                roundBezierPath.Fill ();
                                ThemeColor.LightGray.SetStroke ();
                                roundBezierPath.AddClip ();
                                roundBezierPath.Stroke ();
                            }
                        }
                        else {
                            NSBezierPath.FillRect (this.Bounds);
                        }
                    }
                    // When hover backgrounds are on, the whole background is filled on every draw,
                    // over any pressed fill: MousePressBackgroundColor when hovered,
                    // NormalBackgroundColor otherwise.
                    if (CanMouseHoverBackground) {
                        if (_isMouseEntered == true) {
                            MousePressBackgroundColor.SetFill ();
                        }
                        else {
                            NormalBackgroundColor.SetFill ();
                        }
                        if (BackgroundRound > 0) {
                            using (var roundBezierPath = NSBezierPath.FromRoundedRect (this.Bounds, (nfloat)BackgroundRound, (nfloat)BackgroundRound)) {
                                roundBezierPath.Fill ();
                                ThemeColor.LightGray.SetStroke ();
                                roundBezierPath.AddClip ();
                                roundBezierPath.Stroke ();
                            }
                        }
                        else {
                            NSBezierPath.FillRect (this.Bounds);
                        }
                    }
                    if (CanDrawImage) {
                        if (_isGifAnimates) {
                            _image = Image;
                        }
                        else {
                            // State images are tried in priority order: disabled, selected,
                            // pressed while inside, pressed while outside, hovered and enabled,
                            // hovered and disabled, not hovered, then Image. For example, a
                            // selected and hovered button shows SelectedImage.
                            if (!this.isEnabled && DisabledImage != null) {
                                _image = DisabledImage;
                            }
                            else if (IsSelected == true && SelectedImage != null) {
                                _image = SelectedImage;
                            }
                            else if (isMouseEntered == true && _isMouseDownButton == true && MouseDownImage != null) {
                                _image = MouseDownImage;
                            }
                            else if (isMouseEntered != true && _isMouseDownButton == true && MouseExitImage != null) {
                                _image = MouseExitImage;
                            }
                            else if (isMouseEntered == true && MouseHoverImage != null && this.isEnabled) {
                                _image = MouseHoverImage;
                            }
                            else if (isMouseEntered == true && MouseExitImage != null && !this.isEnabled) {
                                _image = MouseExitImage;
                            }
                            else if (isMouseEntered != true && MouseExitImage != null) {
                                _image = MouseExitImage;
                            }
                            else if (Image != null) {
                                _image = Image;
                            }
                            if (CanSplitImage == true && !string.IsNullOrEmpty (SplitImageValue)) {
                                _image = _image.GetNinePartImage (this.Frame, SplitImageValue);
                            }
                        }

                        // No image is drawn for the NoImage position, and none while the progress
                        // arc runs, so the arc takes the image's place.
                        if (_image != null && this.ImagePosition != NSCellImagePosition.NoImage) {
                            rtOfImage = drawImageRect (_image);
                            rtOfImage_n = new CGRect (0, 0, _image.Size.Width, _image.Size.Height);
                            if (this._isPrgAnimation == false) {
                                if (this.isEnabled) {
                                    // With no dedicated image, the pressed state and the disabled
                                    // state are shown by drawing the same image with PlusDarker,
                                    // which darkens it.
                                    if (this._isMouseDownButton && MouseDownImage == null)
                                        _image.Draw (rtOfImage, rtOfImage_n, NSCompositingOperation.PlusDarker, 1, true, _dictBackground);
                                    else
                                        _image.Draw (rtOfImage, rtOfImage_n, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
                                }
                                else if (DisabledImage == null)
                                    _image.Draw (rtOfImage, rtOfImage_n, NSCompositingOperation.PlusDarker, 1, true, _dictBackground);
                                else
                                    _image.Draw (rtOfImage, rtOfImage_n, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
                            }
                        }
                    }
                    
                    // Computed even when no image or title is drawn, because the unread badge and
                    // the arc placement both depend on it.
                    var rtOfText = drawTextRect (_image);
                    if (this.CanDrawText && Title.IsNotEmpty ()) {
                        // Text colour priority is selected, then hover, then normal, and the
                        // disabled colour replaces all of them. Only the selected and hover
                        // colours carry the underline.
                        if (IsSelected == true) {
                            _textAttributed = getTextAttrible (SelectedTextColor, IsFontUnderLine);
                        }
                        else if (isMouseEntered == true && CanMouseHoverTextColor == true) {
                            _textAttributed = getTextAttrible (MouseHoverTextColor, IsFontUnderLine);
                        }
                        else {
                            _textAttributed = getTextAttrible (NormalTextColor, false);
                        }
                        if (!this.isEnabled) {
                            _textAttributed = getTextAttrible (DisableTextColor ?? ThemeColor.LightGray, false);
                        }
                        // ImageOnly and the hidden-text animation mode skip drawing, but the
                        // attribute dictionary is still built and disposed.
                        if (this.ImagePosition != NSCellImagePosition.ImageOnly && this._blnDrawText == true) {
                            using (var title = new NSString (Title)) {
                                title.DrawString (rtOfText, _textAttributed);
                            }
                        }
                        _textAttributed.Dispose ();
                    }
                    // The badge goes 3 points right of the text, top-aligned with it, and is
                    // pushed back inside the bounds when it would overflow. Example: bounds 100
                    // wide, text ending at 95 and an 8-point badge give x = 98; since 98 + 8 >
                    // 100, x becomes 92.
                    if (HasUnRead && IsSelected != true && !UnReadImage.Invalid ()) {
                        var sizeOfImage = UnReadImage.Size;
                        rtOfImage = new CGRect (rtOfText.X + rtOfText.Width + 3, rtOfText.Y,
                                                sizeOfImage.Width, sizeOfImage.Height);
                        rtOfImage_n = new CGRect (0, 0, sizeOfImage.Width, sizeOfImage.Height);
                        if (rtOfImage.X + rtOfImage.Width > this.Bounds.Width) {
                            rtOfImage.X = this.Bounds.Width - rtOfImage.Width;
                        }
                        UnReadImage.Draw (rtOfImage, rtOfImage_n, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
                    }

                    // Any set flag makes the value positive. Each flag strokes one edge line using
                    // the frame's width and height with the bounds origin.
                    if (DrawLineBorder > 0) {
                        ThemeColor.LightGray.Set ();
                        var pt1 = CGPoint.Empty;
                        var pt2 = CGPoint.Empty;
                        if (DrawLineBorder.Contains (DrawLineBorder_Enum.Top)) {
                            pt1 = new CGPoint (0, 0);
                            pt2 = new CGPoint (rtOfButton.Width, 0);
                            NSBezierPath.StrokeLine (pt1, pt2);
                        }
                        if (DrawLineBorder.Contains (DrawLineBorder_Enum.Right)) {
                            pt1 = new CGPoint (rtOfButton.Width, 0);
                            pt2 = new CGPoint (rtOfButton.Width, rtOfButton.Height);
                            NSBezierPath.StrokeLine (pt1, pt2);
                        }
                        if (DrawLineBorder.Contains (DrawLineBorder_Enum.Left)) {
                            pt1 = new CGPoint (0, 0);
                            pt2 = new CGPoint (0, rtOfButton.Height); ;
                            NSBezierPath.StrokeLine (pt1, pt2);
                        }
                        if (DrawLineBorder.Contains (DrawLineBorder_Enum.Bottom)) {
                            pt1 = new CGPoint (0, rtOfButton.Height);
                            pt2 = new CGPoint (rtOfButton.Width, rtOfButton.Height); ;
                            NSBezierPath.StrokeLine (pt1, pt2);
                        }
                    }

                    if (_isPrgAnimation == true) {
                        rtOfButton = this.Bounds;
                        nfloat startAngle = 0;
                        nfloat endAngle = 0;
                        nfloat radius = Radius;
                        // Maps Value 0–100 to 0–360 degrees; for example, Value 25 rotates by 90.
                        nfloat rotateAngle = (nfloat)(Value * 3.6);
                       
                        nfloat indicatorX = 0;
                        var sizeOfCenter = CGPoint.Empty;

                        // With no fixed position, the arc centre sits halfway between the left
                        // edge and the text. When the text starts at 0, it uses the left edge of
                        // the square from drawProgressRect.
                        if (ProgressIndicatorLeft <= 0) {
                            if (rtOfText.Left == 0)
                                indicatorX = drawProgressRect (Radius).Left;
                            else
                                indicatorX = rtOfText.Left / 2;
                            
                        }
                        else {
                            indicatorX = (nfloat)ProgressIndicatorLeft;
                        }
                        // With the bounds origin at y 0, this puts the centre at half the height.
                        sizeOfCenter = new CGPoint (indicatorX, (rtOfButton.Y + rtOfButton.Height) / 2).ToInt ();
                        // Redraw strip for the Value setter, covering the arc and its stroke over
                        // the full height. Example: centre x 20, radius 6 and LineWidth 2 give x
                        // 12 and width 16.
                        _rtOfProgress = new CGRect (indicatorX - radius - LineWidth, 0, radius * 2 + LineWidth * 2, rtOfButton.Height);
                        
                        // In non-exchange mode a Radian-long arc travels around the circle.
                        // Example: counter-clockwise, Angle 90, Value 25 and Radian 60 give start
                        // 180 and end 240. In exchange mode the swept part grows from Angle
                        // instead.
                        if (IsClockwise == true) {
                            if (IsExchangeMode) {
                                startAngle = Angle - rotateAngle;
                                endAngle = Angle;
                            }
                            else {
                                startAngle = Angle - rotateAngle - (nfloat)Radian;
                                endAngle = Angle - rotateAngle;
                            }
                        }
                        else {
                            if (IsExchangeMode) {
                                startAngle = Angle;
                                endAngle = Angle + rotateAngle;
                            }
                            else {
                                startAngle = Angle + rotateAngle;
                                endAngle = Angle + rotateAngle + (nfloat)Radian;
                            }
                        }
                       
                        using (var bezierPath = new NSBezierPath ()) {
                            bezierPath.LineWidth = (nfloat)LineWidth;
                            bezierPath.Flatness = (nfloat)0.1f;
                            if (IsExchangeMode) {
                                // Exchange mode strokes the part not yet swept, from endAngle
                                // round to startAngle + 359. Example: Angle 0 and Value 25
                                // counter-clockwise draw 90 to 359. Its colour is AColor on laps
                                // where _isExchange is false and BColor otherwise.
                                bezierPath.AppendPathWithArc (sizeOfCenter, radius, endAngle, startAngle + 359);
                                GetColor (!_isExchange).Set ();
                            }
                            else {
                                bezierPath.AppendPathWithArc (sizeOfCenter, radius, startAngle, endAngle);
                                AColor.Set ();
                            }
                           
                            bezierPath.Stroke ();    
                        }
                    }

                    if (AllowsPopupButton || CanDrawRightImage) {
                        // Without a RightImage, the shared down icon is drawn in the strip.
                        _image = RightImage ?? CommonSetting.CombinDownIcon;
                        if (_rtOfPopupButton.IsEmpty)
                            _rtOfPopupButton = new CGRect (rtOfButton.Width - _cntPopupButtonWidth, 0, _cntPopupButtonWidth, rtOfButton.Height);
                        // The pressed fill on the strip appears only for a real popup button, not
                        // for a right image alone.
                        if (this._isMouseDownPopupButton == true && AllowsPopupButton) {
                            NormalBackgroundColor.SetFill ();
                            NSBezierPath.FillRect (_rtOfPopupButton);
                        }
                        if (_image.IsValid) {
                            rtOfImage_n = new CGRect (0, 0, _image.Size.Width, _image.Size.Height);
                            // The icon is centred horizontally in the 20-point strip and
                            // vertically in the button. Example: a 10-point icon sits 5 points
                            // inside the strip.
                            rtOfImage = new CGRect (rtOfButton.Width - _cntPopupButtonWidth + (_cntPopupButtonWidth - _image.Size.Width) / 2, (rtOfButton.Height - rtOfImage_n.Height) / 2, rtOfImage_n.Width, rtOfImage_n.Height).ToInt ();
                            // Darkened while pressed inside the strip or when Enabled is false.
                            // This check uses Enabled rather than isEnabled, so MouseClick false
                            // alone does not darken it.
                            if ((this._isMouseInPopupButton && this._isMouseDownPopupButton) || !Enabled)
                                _image.Draw (rtOfImage, rtOfImage_n, NSCompositingOperation.PlusDarker, 1, true, _dictBackground);
                            else
                                _image.Draw (rtOfImage, rtOfImage_n, NSCompositingOperation.SourceOver, 1, true, _dictBackground);
                        }
                    }
                    // One-point line along the bottom row, shown while hovered or selected.
                    if (isMouseEntered == true || IsSelected == true) {
                        if (AllowsDrawSelectedLine && this.isEnabled) {
                            DrawLineColor.Set ();
                            rtOfImage = new CGRect (0, rtOfButton.Height - 1, rtOfButton.Width, 1);
                            NSBezierPath.FillRect (rtOfImage);
                        }

                    }
                }
            }
            catch (Exception ex) {
                Log.Warning (ex, "tbSpecialButton.DrawRect");
            }
        }

        /// <summary>
        /// Selector the progress timer calls on the animation thread. Each tick adds 1, and the
        /// setter wraps to 0 after 100, so at the default 0.02-second interval a lap of 101 ticks
        /// takes about 2.02 seconds.
        /// </summary>
        [Export ("runPrgAnimation")]
        new void RunAnimation () {
            Value++;
        }

        public void StartAnimates (bool drawText) {
            _blnDrawText = drawText;
            StartAnimates ();
        }

        /// <summary>
        /// Switches to progress mode and clears the GIF flag, so DrawRect stops showing Image
        /// frames. The existing timer and thread are cleared before a new thread starts. Value is
        /// not reset, so the arc continues from its last position.
        /// </summary>
        public void StartAnimates () {
            _isPrgAnimation = true;
            _isGifAnimates = false;
            if (Interval <= 0) {
                Interval = 0.02;
            }
            if (_tmrAnimates != null) {
                _tmrAnimates.Invalidate ();
                _tmrAnimates.Dispose ();
                _tmrAnimates = null;
            }
            if (_thdAnimates != null) {
                _thdAnimates.Cancel ();
                _thdAnimates = null;
            }
            _thdAnimates = new NSThread (this, new Selector ("startPrgAnimates"), null);
            _thdAnimates.Start ();
        }

        /// <summary>
        /// Entry point of the progress thread. It schedules the repeating timer on this thread's
        /// run loop and blocks in Run so the timer keeps firing. The first increment comes one
        /// Interval after the start.
        /// </summary>
        [Export ("startPrgAnimates")]
        void startPrgAnimates () {
            try {
                _tmrAnimates = NSTimer.CreateScheduledTimer (Interval, this, new Selector ("runPrgAnimation"), null, true);
                NSRunLoop.Current.Run ();
            }
            catch (Exception ex) {
                Log.Warning (ex.ToString (), "startPrgAnimates");
            }
        }

        /// <summary>
        /// Reports only the progress animation; a running GIF animation leaves this false.
        /// </summary>
        public bool IsAnimates {
            get { return _isPrgAnimation; }
        }

        /// <summary>
        /// Resets both animation flags and the frame index, then cancels and releases the thread
        /// and all three timers. The final redraw brings back the normal state image; Value keeps
        /// its last number.
        /// </summary>
        public void StopAnimates () {
            _isGifAnimates = false;
            _isPrgAnimation = false;
            _imageIndex = 0;
            if (_thdAnimates != null) {
                _thdAnimates.Cancel ();
                _thdAnimates.Dispose ();
                _thdAnimates = null;
            }
            if (_tmrAnimates != null) {
                _tmrAnimates.Invalidate ();
                _tmrAnimates.Dispose ();
                _tmrAnimates = null;
            }
            if (_tmrCloseAnimates != null) {
                _tmrCloseAnimates.Invalidate ();
                _tmrCloseAnimates.Dispose ();
                _tmrCloseAnimates = null;
            }
            canNeedsDisplay ("StopAnimates");
        }

        /// <summary>
        /// True selects AColor and false selects BColor; exchange mode passes the negation of
        /// _isExchange.
        /// </summary>
        NSColor GetColor (bool isAColor) {
            if (!isAColor)
                return BColor;
            return AColor;
        }

        /// <summary>
        /// Measures text with the button's font and alignment using the black TextAttributed set.
        /// </summary>
        public CGSize GetTextSize (string text) {
            CGSize size = CGSize.Empty;
            NSMutableDictionary _textAttrible = TextAttributed;
            NSString title = new NSString (text);
            size = title.StringSize (_textAttrible);
            title.Dispose ();
            return size;
        }

        /// <summary>
        /// Builds the attributes DrawRect draws with: paragraph style (button alignment and the
        /// cell's line break mode), an optional single underline, the colour and the font. If a
        /// step throws, the dictionary is returned with only the entries set before the failure.
        /// </summary>
        private NSMutableDictionary getTextAttrible (NSObject textColor, bool isFontUnderLine) {
            var _textAttrible = new NSMutableDictionary ();
            try {
                var _paragraphStyle = new NSMutableParagraphStyle ();
                _paragraphStyle.Alignment = this.Alignment;
                
                try {
                    _paragraphStyle.LineBreakMode = Cell.LineBreakMode;
                }
                catch (Exception ex) {
                    Log.Warning (ex, "tbSpeciaButton.getTextAttrible.setLineBreakMode");
                    // When the cell's line break mode cannot be read, text is clipped instead.
                    _paragraphStyle.LineBreakMode = NSLineBreakMode.Clipping;
                }

                if (isFontUnderLine) {
                    _textAttrible.SetValueForKey (new NSNumber (1), NSAttributedString.UnderlineStyleAttributeName);
                }
                _textAttrible.SetValueForKey (textColor, NSAttributedString.ForegroundColorAttributeName);
                _textAttrible.SetValueForKey (_paragraphStyle, NSAttributedString.ParagraphStyleAttributeName);
                _textAttrible.SetValueForKey (NSFont.FromFontName (Font.FamilyName, Font.PointSize), NSAttributedString.FontAttributeName);
            }
            catch (Exception ex) {
                Log.Warning (ex, "tbSpeciaButton.getTextAttrible");
            }
            return _textAttrible;
        }

        /// <summary>
        /// Reads as pressed only while the pointer is also hovering. Setting it changes only the
        /// pressed flag and asks for a redraw on a real change.
        /// </summary>
        bool isMouseDownInButton {
            get { return _isMouseDownButton && _isMouseEntered; }
            set {
                if (_isMouseDownButton == value)
                    return;
                _isMouseDownButton = value;
                canNeedsDisplay ("isMouseDownInButton");
            }
        }

        /// <summary>
        /// The hover and popup flags below redraw only when their value actually changes, so
        /// MouseMoved can assign them on every move cheaply.
        /// </summary>
        bool isMouseEntered {
            get { return _isMouseEntered; }
            set {
                if (_isMouseEntered != value) {
                    _isMouseEntered = value;
                    canNeedsDisplay ("isMouseEntered");
                }
            }
        }

        bool isMouseEnteredPopup {
            get { return _isMouseInPopupButton; }
            set {
                if (this._isMouseInPopupButton != value) {
                    _isMouseInPopupButton = value;
                    canNeedsDisplay ("isMouseEnteredPopup");
                }
            }
        }

        /// <summary>
        /// Every state change comes through here and marks the whole view for redraw on the next
        /// display pass.
        /// </summary>
        void canNeedsDisplay (string fromModule) {
            NeedsDisplay = true;
        }

        bool isMouseDownInPopup {
            get { return _isMouseDownPopupButton; }
            set {
                if (_isMouseDownPopupButton != value) {
                    _isMouseDownPopupButton = value;
                    canNeedsDisplay ("isMouseDownInPopup");
                }
            }
        }

       

        /// <summary>
        /// Only the cursor changes here. The hover flag itself is set by MouseMoved, which tests
        /// the pointer against the main area.
        /// </summary>
        public override void MouseEntered (NSEvent theEvent) {
            if (AddHandCursor) {
                NSCursor.PointingHandCursor.Set ();
            }
            base.MouseEntered (theEvent);
        }

        /// <summary>
        /// Left empty, so cursor-update events do nothing in this view and the cursor set in
        /// MouseEntered and MouseExited stays as set.
        /// </summary>
        public override void CursorUpdate (NSEvent theEvent) {
        }



        /// <summary>
        /// Converting from window coordinates, hover is tested separately for the popup strip and
        /// for the main area without it. With AllowsPopupButton, a pointer over the strip does not
        /// highlight the main area.
        /// </summary>
        public override void MouseMoved (NSEvent theEvent) {
            base.MouseMoved (theEvent);
            var mousePoint = ConvertPointFromView (theEvent.LocationInWindow, null);
            var rtOfButton = AllowsPopupButton == true ? new CGRect (0, 0, this.Bounds.Width - _cntPopupButtonWidth, this.Bounds.Height) : this.Bounds;
            isMouseEnteredPopup = IsMouseInRect (mousePoint, PopupBound);
            isMouseEntered = IsMouseInRect (mousePoint, rtOfButton);
        }

        /// <summary>
        /// Clears both hover flags, which redraws the button in its normal state.
        /// </summary>
        public override void MouseExited (NSEvent theEvent) {
            if (AddHandCursor) {
                NSCursor.ArrowCursor.Set ();
            }
            isMouseEntered = false;
            isMouseEnteredPopup = false;
            base.MouseExited (theEvent);
        }

        /// <summary>
        /// Recomputes hover from the current pointer position without a mouse event, converting
        /// screen to window to view coordinates. It returns early when the view is not in a window.
        /// </summary>
        public void CheckMouseIsRect () {
            if (Window == null)
                return;
            var rtOfButton = AllowsPopupButton == true ? new CGRect (0, 0, this.Bounds.Width - _cntPopupButtonWidth, this.Bounds.Height) : this.Bounds;
            var pointOfWindow = Window.ConvertScreenToBase (NSEvent.CurrentMouseLocation);
            var mousePoint = ConvertPointFromView (pointOfWindow, null);
            isMouseEntered = IsMouseInRect (mousePoint, rtOfButton);
        }

        public CGRect PopupBound {
            get { return _rtOfPopupButton; }
        }

        /// <summary>
        /// Tracks a press in a blocking loop: it reads drag and mouse-up events straight from the
        /// window until the button is released. Each event updates the pressed flags, so the
        /// pressed look follows the pointer in and out. Disabled buttons ignore the press entirely.
        /// </summary>
        public override void MouseDown (NSEvent theEvent) {
            if (!Enabled)
                return;
            if (!_blnIsSpecialButton) {
                base.MouseDown (theEvent);
                return;
            }
            bool isContinue = true;
            bool mouseIn = false;
            bool mouseInPopup = false;
            CGPoint mousePoint = CGPoint.Empty;
            var rtOfButton = AllowsPopupButton == true ? new CGRect (0, 0, this.Bounds.Width - _cntPopupButtonWidth, this.Bounds.Height) : this.Bounds;
            mousePoint = ConvertPointFromView (theEvent.LocationInWindow, null);
            while (isContinue) {
                // Leaves the loop if the view is removed from its window during the press.
                if (Window == null) {
                    Console.WriteLine ("tbSpecialButton.MouseDown Window is null");
                    return;
                }
                // Blocks until the next drag or mouse-up.
                theEvent = Window.NextEventMatchingMask (NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
                mousePoint = ConvertPointFromView (theEvent.LocationInWindow, null);
                mouseInPopup = IsMouseInRect (mousePoint, PopupBound);
                mouseIn = IsMouseInRect (mousePoint, rtOfButton);

                // The pressed flags mirror whether the pointer is inside each area, so releasing
                // outside both areas triggers nothing.
                isMouseDownInButton = mouseIn;
                isMouseDownInPopup = mouseInPopup;
                switch ((int)theEvent.Type) {
                case (int)NSEventType.LeftMouseUp:
                    isContinue = false;
                    // The popup handler fires only when the release lands inside the strip and the
                    // strip is still marked as pressed.
                    if (mouseInPopup && this._isMouseDownPopupButton && !this.Hidden) {
                        if (this.PopupButtonClick != null) {
                            this.PopupButtonClick (this, EventArgs.Empty);
                        }
                    }
                    else if (mouseIn && _isMouseDownButton && !this.Hidden && _mouseClick == true) {
                        // A click count over 1 raises DoubleClick; any other release in the main
                        // area is passed to the base with the mouse-up event so the normal action
                        // fires.
                        if (theEvent.ClickCount > 1 && this.DoubleClick != null) {
                            DoubleClick (this, EventArgs.Empty);
                        }
                        else
                            base.MouseDown (theEvent);
                    }
                    // Clearing the pressed flags after the release redraws the button in its
                    // unpressed state.
                    isMouseDownInButton = false;
                    isMouseDownInPopup = false;
                    break;
                case (int)NSEventType.LeftMouseDragged:
                    isMouseEnteredPopup = IsMouseInRect (mousePoint, rtOfButton);
                    break;
                }
            }
        }

        /// <summary>
        /// Press and popup flags are cleared directly, without a redraw. Only the hover reset goes
        /// through its setter, so a redraw happens only if the button was hovered.
        /// </summary>
        public void Reset () {
            _isMouseDownButton = false;
            _isMouseInPopupButton = false;
            _isMouseDownPopupButton = false;
            isMouseEntered = false;
        }

        void ReleaseDesignerOutlets () {
        }

    }
}
