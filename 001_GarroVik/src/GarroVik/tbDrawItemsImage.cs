/*
 * Draws a vertical stack of DrawControl items (text, buttons, images, GIF frames and a spinning
 * progress arc) inside an image view, and turns clicks on button areas into ButtonClick events.
 * Layout is computed lazily: Refresh and Reset zero _totalHeight and clear item layout, and the
 * next DrawRect calls getTotalHeight to size every item before drawing them from the top down.
 * DrawRect also records each clickable item's ButtonPosition, which MouseDown hit-tests and
 * addHandCursor turns into cursor rects, so both depend on an earlier draw. Two background
 * NSThreads each run their own run loop with a repeating NSTimer: one advances Value to rotate the
 * progress arc, and the other asks the main thread to redraw so GIF frames advance.
 */
using Foundation;
using AppKit;
using System.Collections.Generic;
using CoreGraphics;
using System;
using System.Linq;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// An NSImageView subclass whose DrawRect paints everything from DrawItems without calling the
    /// base drawing; the Register name lets nib files create it through the IntPtr constructor.
    /// </summary>
    [Register("tbDrawItemsImage")]
    public class tbDrawItemsImage : NSImageView
    {
        /// <summary>
        /// Set by timerStart and cleared by StopAnimation; DrawRect paints the progress arc only
        /// while this is true, so clearing it and then invalidating _rtOfProgress erases the arc.
        /// </summary>
        private bool _blnHasAnimation = false;
        /// <summary>
        /// Items in drawing order, top to bottom; the list position also decides that only entries
        /// after the first get their TopMargin applied in DrawRect.
        /// </summary>
        public List<DrawControl> DrawItems = new List<DrawControl>();
        /// <summary>
        /// Repeating timer on the StartAnimation thread that calls runAnimation every Interval
        /// seconds.
        /// </summary>
        private NSTimer _tmrAnimation = null;
        /// <summary>
        /// Repeating 0.1 second timer on the Animates thread that requests main-thread redraws so
        /// GIF frames advance.
        /// </summary>
        private NSTimer _tmrGifAnimate = null;
        private NSThread _thdTimer = null;
        private NSThread _thdAnimate = null;
        /// <summary>
        /// Run loop of the StartAnimation thread, kept so StopAnimation can stop it and let
        /// timerStart return.
        /// </summary>
        private NSRunLoop _loopTimer = null;
        private CGPoint _mousePoint = CGPoint.Empty;
        /// <summary>
        /// Last area the progress arc was drawn in, set by DrawRect; Value changes redraw only this
        /// rectangle, and nothing is invalidated before the first animated draw sets it.
        /// </summary>
        private CGRect _rtOfProgress = CGRect.Empty;
        private float _value = 0f;
        /// <summary>
        /// Frame index shared by every Gif item.
        /// </summary>
        private nint _imageIndex = 0;
        private double _interval = 0;
        /// <summary>
        /// Cached height of the whole item block; zero means the layout must be recomputed on the
        /// next draw.
        /// </summary>
        private nfloat _totalHeight = 0;
        public delegate NSDragOperation DraggingUpdatedEventHandler(NSImageView imageView, NSDraggingInfo sender);
        public delegate bool PerformDragOperationEventHandler(NSImageView imageView, NSDraggingInfo sender);
        /// <summary>
        /// When a handler is attached, DraggingUpdated and PerformDragOperation return its result
        /// instead of the base behaviour.
        /// </summary>
        public event DraggingUpdatedEventHandler OnDraggingUpdated;
        public event PerformDragOperationEventHandler OnPerformDragOperation;
        /// <summary>
        /// Raised on a mouse-up inside the view, with the clicked DrawControl as sender rather than
        /// this view.
        /// </summary>
        public event EventHandler ButtonClick;
        /// <summary>
        /// Distance from the top of the bounds to the first item; values of zero or below make
        /// DrawRect centre the block vertically instead.
        /// </summary>
        public nfloat MarginTop { get; set; }
        /// <summary>
        /// When true, a resize invalidates the layout through Refresh so widths are recomputed
        /// against the new frame.
        /// </summary>
        public bool AllowResize { get; set; }
        public tbDrawItemsImage()
        {
            // -1 selects vertical centring in DrawRect.
            this.MarginTop = -1;
        }
        public tbDrawItemsImage(IntPtr handle) : base(handle)
        {

        }
        public override bool Hidden
        {
            get
            {
                return base.Hidden;
            }
            set
            {
                // Hiding stops the progress timer thread; showing the view again does not restart
                // it, so StartAnimation has to be called again for the spinner.
                if (value)
                {
                    this.StopAnimation();
                }
                base.Hidden = value;
            }
        }
        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            // Only the cached height and item layout are cleared here; no redraw is requested.
            if (this.AllowResize)
            {
                _totalHeight = 0;
                this.Refresh();
            }
        }
        /// <summary>
        /// Makes MouseDown run its tracking loop even when no item counts as a button in
        /// HasButtons.
        /// </summary>
        public bool ForceButton { get; set; }
        /// <summary>
        /// 是否含有按钮（按钮存在，需要注册鼠标事件）
        /// </summary>
        public bool HasButtons
        {
            get
            {
                bool b = false;
                if (DrawItems != null)
                {
                    // Text items with a ButtonKey count too, but text with only link nodes does
                    // not, although addHandCursor gives such text a hand cursor.
                    b = DrawItems.Exists(a => a.DrawType == DrawControlTypeEnum.Button || a.ButtonKey.IsNotEmpty());
                }
                return b;
            }
        }
        /// <summary>
        /// 当前鼠标点击位置
        /// </summary>
        public CGPoint CurrentMousePoint
        {
            set
            {
                // Redraws only when the point changes; MouseDown stores the window-coordinate
                // location here, not the view-converted point.
                if (!this._mousePoint.Equals(value))
                {
                    this._mousePoint = value;
                    this.NeedsDisplay = true;
                }
            }
            get { return this._mousePoint; }
        }
        public void Reset()
        {
            // Returns the view to an empty state: stops both animations, drops the cached images
            // and GIF sources held by each item, removes the hand-cursor rects of button items and
            // empties the list so new items can be added before the next draw.
            try
            {
                _imageIndex = 0;
                _totalHeight = 0;
                StopAnimation();
                // Setting Animates false stops the GIF thread and timer through the override
                // below.
                Animates = false;
                ForceButton = false;
                if (DrawItems != null && DrawItems.Count > 0)
                {
                    foreach (DrawControl data in DrawItems)
                    {
                        data.CGIImage = null;
                        data.ButtonImage = null;
                        data.ButtonBackground = null;
                        if (data.DrawType == DrawControlTypeEnum.Button || data.ButtonKey.IsNotEmpty())
                        {
                            // Uses the ButtonPosition recorded by the last draw, the same rect
                            // addHandCursor registered.
                            RemoveCursorRect(data.ButtonPosition, NSCursor.PointingHandCursor);
                        }
                    }
                    DrawItems.Clear();
                }
                else
                {
                    // A null or empty list is replaced with a fresh one, so later Add calls and
                    // loops never see null.
                    DrawItems = new List<DrawControl>();
                }
            }
            catch (Exception ex) { Log.Warning(ex, "tbDrawItemImage.Reset"); }
        }
        public void RebindCursor()
        {
            if (HasButtons)
            {
                // Runs addHandCursor 0.5 seconds later on this object's run loop; the cursor rects
                // are built from the ButtonPosition values DrawRect has stored by then.
                PerformSelector(new ObjCRuntime.Selector("addHandCursor"), null, 0.5);
            }
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Nib-loaded views start with MarginTop -1 like code-created ones, so DrawRect centres
            // them.
            this.MarginTop = -1;
        }
        [Export("addHandCursor")]
        void AddHandCursor()
        {
            // Adds pointing-hand rects for buttons, ButtonKey items and text with more than one
            // link node, each over its recorded ButtonPosition.
            foreach (DrawControl data in DrawItems)
            {
                if (data.DrawType == DrawControlTypeEnum.Button || data.ButtonKey.IsNotEmpty())
                {
                    AddCursorRect(data.ButtonPosition, NSCursor.PointingHandCursor);
                }
                else if (data.LinkNodes != null && data.LinkNodes.Count > 1)
                {
                    AddCursorRect(data.ButtonPosition, NSCursor.PointingHandCursor);
                }
            }
        }

        /// <summary>
        /// Builds the attribute dictionary for button text: colour, font, alignment and an optional
        /// single underline, with no extra line spacing, unlike getTextAttrible.
        /// </summary>
        private NSMutableDictionary getButtonTextAttrible(NSObject textColor, NSObject font, NSTextAlignment alignment, bool underLine)
        {
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = alignment;
            NSMutableDictionary attrs = new NSMutableDictionary();
            attrs.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
            attrs.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
            if (underLine)
            {
                attrs.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
            }
            attrs.SetValueForKey(font, NSStringAttributeKey.Font);
            return attrs;
        }

        /// <summary>
        /// Text attributes add 4 points of line spacing; getTotalHeight measures with the same
        /// dictionary that DrawRect draws with, so measured and drawn heights agree.
        /// </summary>
        private NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font, NSTextAlignment alignment, bool underLine = false)
        {
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
            NSMutableDictionary attrs = new NSMutableDictionary();
            paragraphStyle.Alignment = alignment;
            paragraphStyle.LineSpacing = 4;
            attrs.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
            attrs.SetValueForKey(font, NSStringAttributeKey.Font);
            attrs.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
            if (underLine)
            {
                attrs.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
            }
            return attrs;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Runs a modal tracking loop: the pressed state of each item follows the pointer while
            // dragging, and on mouse-up inside the bounds the first item whose button rect
            // contains the point raises ButtonClick.
            if (HasButtons || ForceButton)
            {
                bool keepOn = true;
                CGRect rtSelf = Bounds;
                // Window coordinates are converted into this view's coordinates so they can be
                // compared with the item rects recorded in DrawRect.
                var mousePoint = ConvertPointFromView(theEvent.LocationInWindow, null);
                foreach (DrawControl data in DrawItems)
                {
                    // Each item's pressed flag is set from the press location, so the button under
                    // the pointer draws highlighted at once.
                    data.IsMouseDown = data.InButtonRect(mousePoint);
                }
                NeedsDisplay = true;
                while (keepOn)
                {
                    // The view can lose its window during tracking; leaving the loop then avoids
                    // calling into a null window.
                    if (Window == null)
                    {
                        break;
                    }
                    // Blocks until the next drag or left-button release; other events stay queued
                    // until the loop ends.
                    theEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
                    mousePoint = ConvertPointFromView(theEvent.LocationInWindow, null);
                    var isInRect = IsMouseInRect(mousePoint, rtSelf);
                    switch (theEvent.Type)
                    {
                        case NSEventType.LeftMouseDragged:
                            foreach (DrawControl data in DrawItems)
                            {
                                data.IsMouseDown = data.InButtonRect(mousePoint);
                            }
                            NeedsDisplay = true;
                            break;

                        case NSEventType.LeftMouseUp:
                            // Clearing keepOn and then continuing ends the loop on a release
                            // outside the view, without any click being raised.
                            keepOn = false;
                            if (!isInRect)
                            {
                                continue;
                            }
                            this.CurrentMousePoint = theEvent.LocationInWindow;
                            // The first hit wins, so overlapping rects raise ButtonClick once, for
                            // the earlier item in DrawItems.
                            foreach (DrawControl data in DrawItems)
                            {
                                data.IsMouseDown = false;
                                if (data.InButtonRect(mousePoint))
                                {
                                    ButtonClick?.Invoke(data, EventArgs.Empty);
                                    break;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
                NeedsDisplay = true;
            }
            // When tracking ran, the base class receives the last tracked event, the mouse-up, not
            // the original press.
            base.MouseDown(theEvent);
        }
        private nfloat getTotalHeight()
        {
            // Lays out every item not yet marked IsInitial by writing its position and size into
            // Margin, and returns the sum of each item's Margin.Height plus TopMargin. Text and
            // button heights come from measuring the attributed string in the available width,
            // images use their natural size, and the progress indicator is a square of twice
            // Radius.
            CGRect rtSelf = Frame;
            nfloat totalHeight = 0;
            nfloat currentWidth = 0;
            nfloat currentHeight = 0;
            NSImage image = null;
            // Common width shared by buttons with AllowResizeMagrin; it grows as wider ones are
            // met and is applied to all of them after the loop.
            nfloat currentButtonWidth = 0;
            foreach (DrawControl data in DrawItems)
            {
                switch (data.DrawType)
                {
                    case DrawControlTypeEnum.Text:
                    case DrawControlTypeEnum.Button:
                        if (!data.IsInitial)
                        {
                            data.IsInitial = true;
                            NSString str = new NSString(data.Content as string);
                            nfloat x, y, w, h;
                            x = 0;
                            y = 0;
                            w = 0;
                            h = 0;
                            // Attributes are created once and kept on the item; for buttons the
                            // underline applies only when there is no background image.
                            if (data.Attrible == null)
                            {
                                if (data.DrawType == DrawControlTypeEnum.Text)
                                {
                                    data.Attrible = getTextAttrible(data.TextColor, data.TextFont, data.Alignment, data.HasUnderLine);
                                }
                                else if (data.ButtonBackground == null && data.HasUnderLine)
                                {
                                    data.Attrible = getButtonTextAttrible(data.TextColor, data.TextFont, data.Alignment, true);
                                }
                                else
                                {
                                    data.Attrible = getButtonTextAttrible(data.TextColor, data.TextFont, data.Alignment, false);
                                }
                            }
                            // Width comes from an explicit Margin.Width, or else the frame width
                            // minus the left and right margins.
                            w = data.Margin.Width;
                            if (w == 0)
                            {
                                // Example: a frame 300 wide, MinimumWidth 120 and no explicit
                                // width give LeftMargin = RightMargin = 90, so w = 300 - 90 - 90 =
                                // 120 and the button is centred.
                                if (data.MinimumWidth > 0 && data.DrawType == DrawControlTypeEnum.Button)
                                {
                                    var leftMargin = ((float)(rtSelf.Width - data.MinimumWidth)) / 2;
                                    data.LeftMargin = leftMargin;
                                    data.RightMargin = leftMargin;
                                }
                                w = rtSelf.Width - data.LeftMargin - data.RightMargin;
                            }
                            if (w < data.MinimumWidth)
                            {
                                w = data.MinimumWidth;
                            }
                            // Trace for two such buttons with ButtonWidthSeparated 10: the first,
                            // w = 100, sets currentButtonWidth to 100; the second, w = 140, is
                            // wider, so currentButtonWidth becomes 140 + 20 = 160. A narrower
                            // later button is widened to the current value instead.
                            if (data.DrawType == DrawControlTypeEnum.Button && data.AllowResizeMagrin)
                            {
                                if (w < currentButtonWidth)
                                {
                                    w = currentButtonWidth;
                                }
                                if (currentButtonWidth == 0)
                                {
                                    currentButtonWidth = w;
                                }
                                else
                                {
                                    if (w > currentButtonWidth)
                                    {
                                        currentButtonWidth = w + (float)(data.ButtonWidthSeparated * 2);
                                    }
                                }
                                // Capped at 40 points less than the frame width whenever it would
                                // overflow the frame.
                                if (currentButtonWidth > rtSelf.Width)
                                {
                                    currentButtonWidth = rtSelf.Width - 40;
                                }
                            }
                            x = data.LeftMargin;
                            // A zero LeftMargin means centre horizontally: a frame of 300 and w of
                            // 120 give x = 90.
                            if (x == 0)
                            {
                                x = (rtSelf.Width - w) / 2;
                            }
                            h = data.Margin.Height;
                            // Height 0 means measure: the content plus link nodes from index 1
                            // onward, underlined in the link colour, laid out with line fragments
                            // at width w. Index 0 of LinkNodes is never appended, here or in
                            // DrawRect.
                            if (h == 0)
                            {
                                var current = new NSMutableAttributedString(data.Content as string, data.Attrible);
                                if (data.LinkNodes != null && data.LinkNodes.Count > 1)
                                {
                                    for (var i = 1; i < data.LinkNodes.Count; i++)
                                    {
                                        var node = data.LinkNodes[i];
                                        current.Append(new NSAttributedString(node.Value, underlineStyle: NSUnderlineStyle.Single, foregroundColor: ThemeColor.LinkUrlColor));
                                    }
                                }
                                var rect = current.BoundingRectWithSize(new CGSize(w, h), NSStringDrawingOptions.UsesLineFragmentOrigin);
                                h = rect.Height;
                                current.Dispose();
                            }
                            // y stays 0; the vertical position is decided only in DrawRect as it
                            // walks the items.
                            data.Margin = new CGRect(x, y, w, h).ToInt();
                            str.Dispose();
                        }
                        break;
                    case DrawControlTypeEnum.ProgressIndicator:
                        // For progress and image items the variable named currentHeight holds the
                        // left x coordinate that ends up in Margin.Left.
                        currentWidth = (int)(rtSelf.Width / 2);
                        currentHeight = 0;
                        if (!data.IsInitial)
                        {
                            data.IsInitial = true;
                            currentWidth = data.Margin.Width;
                            if (currentWidth == 0)
                            {
                                currentWidth = rtSelf.Width - data.LeftMargin - data.RightMargin;
                            }
                            // A non-zero Margin.Left set by the caller or by resetItemMargin is
                            // kept as the left edge.
                            currentHeight = data.Margin.Left;
                            if (currentHeight == 0)
                            {
                                if (data.Alignment == NSTextAlignment.Center)
                                {
                                    // Centred within the available width: LeftMargin 20, width 260
                                    // and Radius 15 give 20 + (260 - 30) / 2 = 135.
                                    currentHeight = data.LeftMargin + (int)((currentWidth - (data.Radius * 2)) / 2);
                                }
                                else if (data.Alignment == NSTextAlignment.Right)
                                {
                                    currentHeight = data.LeftMargin + currentWidth - (data.Radius * 2);
                                }
                                else
                                {
                                    // Any other alignment centres within the whole frame width and
                                    // ignores LeftMargin.
                                    currentHeight = (int)((rtSelf.Width - (data.Radius * 2)) / 2);
                                }
                            }
                            data.Margin = new CGRect(currentHeight, 0, data.Radius * 2, data.Radius * 2).ToInt();
                            data.Attrible = new NSMutableDictionary();
                        }
                        break;
                    case DrawControlTypeEnum.Image:
                    case DrawControlTypeEnum.Gif:
                        // Image content is an NSImage; Gif content is a file path, loaded into an
                        // NSImage to read its size.
                        image = data.DrawType == DrawControlTypeEnum.Image ? data.Content as NSImage : new NSImage((string)data.Content);
                        currentWidth = (int)(rtSelf.Width / 2);
                        currentHeight = 0;
                        if (!data.IsInitial)
                        {
                            data.IsInitial = true;
                            currentWidth = data.Margin.Width;
                            if (currentWidth == 0)
                            {
                                currentWidth = rtSelf.Width - data.LeftMargin - data.RightMargin;
                            }
                            currentHeight = data.Margin.Left;
                            if (currentHeight == 0)
                            {
                                if (data.Alignment == NSTextAlignment.Center)
                                {
                                    currentHeight = data.LeftMargin + (int)((currentWidth - image.Size.Width) / 2);
                                }
                                else if (data.Alignment == NSTextAlignment.Right)
                                {
                                    currentHeight = data.LeftMargin + currentWidth - image.Size.Width;
                                }
                                else
                                {
                                    // Left or natural alignment uses LeftMargin directly.
                                    currentHeight = data.LeftMargin;
                                }
                            }
                            // Image items keep their natural size, and DrawRect draws them into
                            // exactly this rectangle.
                            data.Margin = new CGRect(currentHeight, 0, image.Size.Width, image.Size.Height).ToInt();
                            data.Attrible = new NSMutableDictionary();
                        }
                        break;
                }
                // Each item contributes its height plus its TopMargin, whether or not it was laid
                // out in this call.
                totalHeight += data.Margin.Height + data.TopMargin;
            }

            //reset button width 
            if (currentButtonWidth > 0)
            {
                // The second pass gives every resizable button the final shared width and
                // recentres it: a frame of 300 and a width of 160 give x = 70.
                foreach (DrawControl data in DrawItems)
                {
                    if (data.DrawType == DrawControlTypeEnum.Button && data.AllowResizeMagrin)
                    {
                        var margin = data.Margin;
                        var x = (rtSelf.Width - currentButtonWidth) / 2;
                        data.Margin = new CGRect(x, margin.Top, currentButtonWidth, margin.Height).ToInt();
                    }
                }
            }

            return totalHeight;
        }
        private void resetItemMargin(CGRect minMargin)
        {
            //reset text margin
            foreach (DrawControl data in DrawItems)
            {
                // Used only on the zh-language path in DrawRect: each item not marked
                // IsReferenceMargin takes the reference rectangle as its Margin and its left edge
                // as LeftMargin, so text and buttons wrap within the span of the narrowest
                // reference image.
                if (!data.IsReferenceMargin)
                {
                    data.Margin = minMargin;
                    data.LeftMargin = (float)minMargin.Left;
                }
            }
        }
        private CGRect getMinMargin()
        {
            // Finds the narrowest valid Image or Gif among items marked IsReferenceMargin and
            // returns a rect 30 points wider, centred on the frame: a frame of 400 and an image of
            // 200 give x = (400 - 200) / 2 - 15 = 85 and width 230. With no such image the rect
            // stays empty, and DrawRect skips resetItemMargin.
            CGRect result = CGRect.Empty;
            CGRect rtSelf = Frame;
            nfloat minimumSizeWidth = 0f;
            foreach (DrawControl drawItem in DrawItems)
            {
                if (drawItem.IsReferenceMargin)
                {
                    NSImage img = null;
                    switch (drawItem.DrawType)
                    {
                        case DrawControlTypeEnum.Image:
                            img = drawItem.Content as NSImage;
                            break;
                        case DrawControlTypeEnum.Gif:
                            img = new NSImage((string)drawItem.Content);
                            break;
                        default:
                            break;
                    }
                    if (img != null && img.IsValid)
                    {
                        if (minimumSizeWidth == 0)
                        {
                            minimumSizeWidth = img.Size.Width;
                        }
                        else if (img.Size.Width < minimumSizeWidth)
                        {
                            minimumSizeWidth = img.Size.Width;
                        }
                    }
                }
            }
            if (minimumSizeWidth != 0)
            {
                result = new CGRect((int)((rtSelf.Width - minimumSizeWidth) / 2) - 15, 0, minimumSizeWidth + 30, 0);//seperate... 
            }
            return result;
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            try
            {
                // Only invalidates the cached layout, and the next DrawRect recomputes it because
                // _totalHeight is zero; this method does not set NeedsDisplay. Clearing Margin
                // also discards any explicit Margin a caller gave an item, so explicit sizes must
                // be set again before the next draw.
                _totalHeight = 0;
                foreach (DrawControl data in DrawItems)
                {
                    data.IsInitial = false;
                    data.Margin = CGRect.Empty;
                }
            }
            catch (Exception ex) { Log.Warning(ex, "tbDrawItemsImage.Refresh"); }
        }
        /// <summary>
        /// 进行动画
        /// </summary>
        private float Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    // Wraps past 100 to 0, so the counter cycles through 0 to 100 and the arc
                    // turns 3.6 degrees per step; at the default 0.02 second interval one turn
                    // takes about 2 seconds.
                    if (this._value > 100)
                    {
                        this._value = 0;
                    }
                    if (!_rtOfProgress.IsEmpty)
                    {
                        // The setter runs on the timer thread, so the redraw request is sent to
                        // the main thread.
                        BeginInvokeOnMainThread(() => { this.SetNeedsDisplayInRect(_rtOfProgress); });
                    }
                }
            }
        }
        /// <summary>
        /// 多久调用一次动画
        /// </summary>
        public double Interval { get { return _interval; } set { _interval = value; } }
        /// <summary>
        /// 开始
        /// </summary>
        public void StartAnimation()
        {
            try
            {
                // Any previous timer thread is cancelled and replaced before a new one starts.
                if (_thdTimer != null)
                {
                    _thdTimer.Cancel();
                    _thdTimer = null;
                }
                // The thread runs timerStart, which blocks in its run loop until StopAnimation
                // stops it.
                _thdTimer = new NSThread(this, new ObjCRuntime.Selector("timerStart"), null);
                _thdTimer.Start();
            }
            catch (Exception ex) { Log.Warning(ex, "tbDrawItemImage.StartAnimation"); }
        }
        [Export("timerStart")]
        void timerStart()
        {
            try
            {
                // Set before the timer exists, so a draw just after this already paints the arc at
                // the current Value.
                _blnHasAnimation = true;
                // An Interval of 0 means unset and defaults to 0.02 seconds.
                if (Interval == 0)
                {
                    Interval = 0.02;
                }
                if (_tmrAnimation != null)
                {
                    _tmrAnimation.Invalidate();
                    _tmrAnimation.Dispose();
                }
                // Scheduled on this background thread's current run loop, so it fires only while
                // the Run call below keeps that loop alive.
                _tmrAnimation = NSTimer.CreateScheduledTimer(Interval, this, new ObjCRuntime.Selector("runAnimation"), null, true);
                _loopTimer = NSRunLoop.Current;
                NSRunLoop.Current.Run();
            }
            catch (Exception ex) { Log.Warning(ex.ToString(), "timerStart"); }
        }
        [Export("runAnimation")]
        void runAnimation()
        {
            // Each tick adds 1; the Value setter handles the wrap and the redraw.
            Value++;
        }

        
        /// <summary>
        /// 停止
        /// </summary>
        public void StopAnimation()
        {
            try
            {
                if (_thdTimer != null)
                {
                    _thdTimer.Cancel();
                    _thdTimer.Dispose();
                    _thdTimer = null;
                }
                // The flag is cleared before the progress rect is invalidated, so the following
                // draw leaves the arc out.
                _blnHasAnimation = false;
                if (_tmrAnimation != null)
                {
                    _tmrAnimation.Invalidate();
                    _tmrAnimation.Dispose();
                    _tmrAnimation = null;
                }
                if (!_rtOfProgress.IsEmpty)
                {
                    this.SetNeedsDisplayInRect(_rtOfProgress);
                }
                // Stops the timer thread's run loop so that Run returns in timerStart.
                _loopTimer?.Stop();
                _loopTimer = null;
            }
            catch (Exception ex) { Log.Warning(ex, "tbDrawItemImage.StopAnimation"); }
        }
        /// <summary>
        /// 奇怪。xamarin.mac 在动画方面竟然如此不给力……BUG
        /// </summary>
        public override bool Animates
        {
            get
            {
                return base.Animates;
            }
            set
            {
                // The base value is compared first, so assigning the same value again neither
                // starts a second thread nor stops the running one.
                if (base.Animates == value)
                {
                    return;
                }
                base.Animates = value;
                try
                {
                    if (value)
                    {
                        if (_thdAnimate != null)
                        {
                            _thdAnimate.Cancel();
                            _thdAnimate = null;
                        }
                        // animateStart runs on this thread and blocks in its run loop while the
                        // 0.1 second timer fires.
                        _thdAnimate = new NSThread(this, new ObjCRuntime.Selector("animateStart"), null);
                        _thdAnimate.Start();
                    }
                    else
                    {
                        if (_thdAnimate != null)
                        {
                            _thdAnimate.Cancel();
                            _thdAnimate.Dispose();
                            _thdAnimate = null;
                        }
                        // Invalidating the timer ends GIF frame advance; DrawRect then keeps
                        // showing frame _imageIndex.
                        if (_tmrGifAnimate != null)
                        {
                            _tmrGifAnimate.Invalidate();
                            _tmrGifAnimate.Dispose();
                            _tmrGifAnimate = null;
                        }
                    }
                }
                catch (Exception ex) { Log.Warning(ex, "tbDrawItemImage.Animates"); }

            }
        }
        [Export("animateStart")]
        void animateStart()
        {
            try
            {
                // Ten redraw requests per second; each DrawRect advances GIF frames only while
                // Animates is true.
                _tmrGifAnimate = NSTimer.CreateScheduledTimer(0.1, this, new ObjCRuntime.Selector("runGifAnimate"), null, true);
                NSRunLoop.Current.Run();
            }
            catch (Exception ex) { Log.Warning(ex.ToString(), "animateStart"); }

        }
        [Export("runGifAnimate")]
        void runGifAnimate()
        {
            // The timer fires on the background thread, so NeedsDisplay is set on the main thread.
            BeginInvokeOnMainThread(() =>
            {
                this.NeedsDisplay = true;
            });
        }
        public override void DrawRect(CGRect dirtyRect)
        {
            // Draws items from a top y coordinate downward in unflipped coordinates: each item
            // fills the band from currentHeight down by its height, and currentHeight then drops
            // by that height, with items after the first also dropping by their TopMargin first.
            try
            {
                // The pool releases temporary Objective-C objects created during each draw,
                // including every decoded GIF frame image.
                using (NSAutoreleasePool pool = new NSAutoreleasePool())
                {
                    var rtSelf = Bounds;
                    nfloat currentHeight = 0;
                    CGRect rt = CGRect.Empty;
                    CGRect imgRect = CGRect.Empty;
                    NSGraphicsContext gc = NSGraphicsContext.CurrentContext;
                    // Antialiasing is switched on for drawing and set back to the saved value at
                    // the end.
                    bool flagOfAntialias = gc.ShouldAntialias;
                    NSMutableAttributedString current = null;
                    gc.ShouldAntialias = true;
                    // Layout is computed only when the cached height is zero, as after Refresh,
                    // Reset or a resize with AllowResize.
                    if (_totalHeight == 0)
                    {
                        // When the UI language string contains zh, ignoring case, the other items
                        // are first narrowed to the reference image span through getMinMargin and
                        // resetItemMargin.
                        if (AirConfig.Share.CurrentUILanguage.IndexOf("zh", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            var minMargin = this.getMinMargin();
                            if (minMargin.Left != 0 || minMargin.Width != 0)
                            {
                                this.resetItemMargin(minMargin);
                            }
                        }
                        _totalHeight = getTotalHeight();
                    }
                    if (this.MarginTop > 0)
                    {
                        // MarginTop 20 in bounds 300 high starts the first item at y 280.
                        currentHeight = rtSelf.Height - this.MarginTop;
                    }
                    else
                    {
                        // Centres the block: a bounds height of 300 and a total of 100 give (300 -
                        // 100) / 2 + 100 = 200, so items are drawn from y 200 down to about y 100.
                        currentHeight = (int)((rtSelf.Height - _totalHeight) / 2) + _totalHeight;
                    }
                    foreach (DrawControl data in DrawItems)
                    {
                        // IndexOf finds the first equal entry, so the first list item never gets
                        // its TopMargin here.
                        if (DrawItems.IndexOf(data) > 0)
                        {
                            currentHeight -= data.TopMargin;
                        }
                        switch (data.DrawType)
                        {
                            case DrawControlTypeEnum.ProgressIndicator:
                                // Drawn only between timerStart and StopAnimation; otherwise
                                // nothing is painted and _rtOfProgress keeps its last value.
                                if (_blnHasAnimation)
                                {
                                    var startAngle = 0f;
                                    var endAngle = 0f;
                                    var r = data.Radius;
                                    // Value 25 gives 90 degrees; the arc start is Angle minus
                                    // this, and it sweeps Radian degrees from there.
                                    var rotationAngle = Value * 3.6f;
                                    CGPoint currentPoint = CGPoint.Empty;
                                    startAngle = data.Angle - rotationAngle;
                                    endAngle = startAngle + data.Radian;
                                    // The arc centre is Margin.Left horizontally and one radius
                                    // below the current top edge.
                                    currentPoint = new CGPoint(data.Margin.Left, currentHeight - r);
                                    // Bounding square of the circle, grown by the line width on
                                    // each side; Value changes redraw only this rect.
                                    _rtOfProgress = new CGRect(data.Margin.Left - data.Radius - data.LineWidth, currentHeight - (r * 2) - data.LineWidth, (r * 2) + (data.LineWidth * 2), (r * 2) + (data.LineWidth * 2)).ToInt();
                                    using (NSBezierPath path = new NSBezierPath())
                                    {
                                        path.LineWidth = data.LineWidth;
                                        path.Flatness = 0.10f;
                                        path.AppendPathWithArc(currentPoint, r, startAngle, endAngle);
                                        data.TextColor.Set();
                                        path.Stroke();
                                    }
                                }
                                break;
                            case DrawControlTypeEnum.Text:
                                // Text is rebuilt from Content and the cached attributes on every
                                // draw, with link nodes appended as in getTotalHeight so it
                                // matches the measured height.
                                current = new NSMutableAttributedString(data.Content as string, data.Attrible);
                                rt = new CGRect(data.Margin.Left, currentHeight - data.Margin.Height, data.Margin.Width, data.Margin.Height).ToInt();
                                if (data.LinkNodes != null && data.LinkNodes.Count > 1)
                                {
                                    //add link...
                                    
                                    for (var i = 1; i < data.LinkNodes.Count; i++)
                                    {
                                        var node = data.LinkNodes[i];
                                        current.Append(new NSAttributedString(node.Value, underlineStyle: NSUnderlineStyle.Single, foregroundColor: ThemeColor.LinkUrlColor));
                                    }
                                }
                                current.DrawInRect(rt);
                                if (data.ButtonKey.IsNotEmpty() || (data.LinkNodes != null && data.LinkNodes.Count > 1))
                                {
                                    // Clickable text records its origin with the string's natural
                                    // size, which can be smaller than Margin; this is the area
                                    // MouseDown hit-tests and the cursor rects cover.
                                    data.ButtonPosition = new CGRect(rt.Location, current.Size);
                                }
                                break;
                            case DrawControlTypeEnum.Image:
                                // The whole image is drawn into the Margin rectangle, which
                                // getTotalHeight set to its natural size.
                                var img = data.Content as NSImage;
                                rt = new CGRect(data.Margin.Left, currentHeight - data.Margin.Height, data.Margin.Width, data.Margin.Height).ToInt();
                                imgRect = new CGRect(0, 0, img.Size.Width, img.Size.Height);
                                img.Draw(rt, imgRect, NSCompositingOperation.SourceOver, 1.0f, true, data.Attrible);
                                break;
                            case DrawControlTypeEnum.Gif:
                                try
                                {
                                    var gifImage = data.CGIImage;
                                    // The image source is opened from the file path once and
                                    // cached on the item, so only the current frame is decoded on
                                    // each draw; Reset clears the cache.
                                    if (gifImage == null)//autorelease 避免 memory push 2G
                                    {
                                        gifImage = ImageIO.CGImageSource.FromUrl(NSUrl.FromFilename((string)data.Content));
                                        data.CGIImage = gifImage;
                                    }
                                    if (Animates)
                                    {
                                        // One counter serves every Gif item and advances once per
                                        // Gif item drawn, on any redraw while Animates is true:
                                        // with 10 frames, index 9 moves to 0.
                                        _imageIndex = (_imageIndex + 1) % gifImage.ImageCount;
                                    }

                                    var cgimage = gifImage.CreateImage(((int)_imageIndex), null);
                                    var img1 = new NSImage(cgimage, new CGSize(cgimage.Width, cgimage.Height));
                                    rt = new CGRect(data.Margin.Left, currentHeight - data.Margin.Height, data.Margin.Width, data.Margin.Height).ToInt();
                                    imgRect = new CGRect(0, 0, img1.Size.Width, img1.Size.Height);
                                    img1.Draw(rt, imgRect, NSCompositingOperation.SourceOver, 1.0f, true, data.Attrible);
                                }
                                catch (Exception ex) { Log.Warning(ex, "tbDrawItemImage.DrawRect.Gif"); }
                                break;
                            case DrawControlTypeEnum.Button:
                                //draw background 
                                current = new NSMutableAttributedString(data.Content as string, data.Attrible);
                                CGSize real = CGSize.Empty;
                                // minWidth ends up holding the left x of the button rect.
                                nfloat minWidth = data.Margin.Left;
                                real = current.Size;
                                rt = new CGRect(data.Margin.Left, currentHeight - data.Margin.Height, data.Margin.Width, data.Margin.Height);
                                // Resizable buttons make their whole shared width clickable;
                                // others are clickable only over the text width, placed by
                                // alignment: Margin left 50, width 200 and centred text 80 wide
                                // give x = 50 + 60 = 110.
                                if (data.AllowResizeMagrin)
                                {
                                    data.ButtonPosition = new CGRect(minWidth, rt.Top, data.Margin.Width, real.Height);
                                }
                                else
                                {
                                    if (data.Alignment == NSTextAlignment.Left)
                                    {
                                        minWidth = data.Margin.Left;
                                    }
                                    else if (data.Alignment == NSTextAlignment.Center)
                                    {
                                        minWidth = data.Margin.Left + (int)((data.Margin.Width - real.Width) / 2);
                                    }
                                    else if (data.Alignment == NSTextAlignment.Right)
                                    {
                                        minWidth = data.Margin.Left + data.Margin.Width - real.Width;
                                    }
                                    data.ButtonPosition = new CGRect(minWidth, rt.Top, real.Width, real.Height);
                                }
                                if (data.ButtonBackground != null)
                                {
                                    // Horizontal padding is 0 for resizable buttons, else
                                    // ButtonWidthSeparated or 20; vertical padding is
                                    // ButtonHeightSeparated or 4.
                                    float seperatedWidth = data.AllowResizeMagrin ? 0 : data.ButtonWidthSeparated == 0 ? 20 : data.ButtonWidthSeparated;
                                    float seperatedHeight = data.ButtonHeightSeparated == 0 ? 4 : data.ButtonHeightSeparated;
                                    // Vertical padding grows until the background image height
                                    // fits: text 16 high, padding 4 and an image 30 high give 4 *
                                    // 2 + 16 = 24 < 30, so the padding becomes (30 - 16) / 2 = 7
                                    // and the button is 30 high.
                                    if (seperatedHeight * 2 + data.ButtonPosition.Height < data.ButtonBackground.Size.Height)
                                    {
                                        seperatedHeight = (float)(data.ButtonBackground.Size.Height - data.ButtonPosition.Height) / 2;
                                    }
                                    // ButtonPosition now includes the padding, and this padded
                                    // rect is what MouseDown, the cursor rects and the vertical
                                    // advance below use.
                                    data.ButtonPosition = new CGRect(data.ButtonPosition.Left - seperatedWidth, data.ButtonPosition.Top - seperatedHeight,
                                        data.ButtonPosition.Width + (seperatedWidth * 2), data.ButtonPosition.Height + (seperatedHeight * 2)).ToInt();

                                    // With ButtonSplit the background is stretched as a three-part
                                    // or nine-part image to the button size; without it the image
                                    // is scaled whole into the rect.
                                    if (data.ButtonSplit.IsNotEmpty())
                                    {
                                        NSImage img3patchedTree = null;
                                        if (data.ButtonBackgroundStyle == DrawControlButtonBackgroundStyle.ThreePart) //default 3part
                                            img3patchedTree = data.ButtonBackground.GetThreePartImage(data.ButtonPosition.Width, data.ButtonSplit);
                                        else
                                            img3patchedTree = data.ButtonBackground.GetNinePartImage(data.ButtonPosition, data.ButtonSplit);
                                        if (!img3patchedTree.Invalid())
                                        {
                                            // Pressed buttons draw with HighlightInterpolation
                                            // while MouseDown tracking has IsMouseDown set.
                                            if (data.IsMouseDown)
                                            {
                                                img3patchedTree.Draw(data.ButtonPosition, new CGRect(CGPoint.Empty, img3patchedTree.Size), NSCompositingOperation.HighlightInterpolation, 1.0f);
                                            }
                                            else
                                            {
                                                img3patchedTree.Draw(data.ButtonPosition, new CGRect(CGPoint.Empty, img3patchedTree.Size), NSCompositingOperation.SourceOver, 1.0f);
                                            }
                                            img3patchedTree.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        if (data.IsMouseDown)
                                        {
                                            data.ButtonBackground.Draw(data.ButtonPosition, new CGRect(0, 0, data.ButtonBackground.Size.Width, data.ButtonBackground.Size.Height), NSCompositingOperation.HighlightInterpolation, 1.0f);
                                        }
                                        else
                                        {
                                            data.ButtonBackground.Draw(data.ButtonPosition, new CGRect(0, 0, data.ButtonBackground.Size.Width, data.ButtonBackground.Size.Height), NSCompositingOperation.SourceOver, 1.0f);
                                        }
                                    }


                                }
                                // Gap between the measured line height and ascender plus
                                // descender; shifting by half of it centres the glyphs: height 17,
                                // ascender 12 and descender -3 give a diff of 2 and a 1 point
                                // shift.
                                var diff = real.Height - (data.TextFont.Ascender + Math.Abs(data.TextFont.Descender));
                                var actualPoint = new CGPoint(data.ButtonPosition.Left + (data.ButtonPosition.Width - real.Width) / 2, data.ButtonPosition.Y + (data.ButtonPosition.Height - real.Height) / 2).ToInt();
                                // The sign depends on flipped coordinates, since moving up means a
                                // smaller y in a flipped view.
                                if (this.IsFlipped)
                                {
                                    actualPoint.Y -= ((int)(diff / 2));
                                }
                                else
                                {
                                    actualPoint.Y += ((int)(diff / 2));
                                }
                                current.DrawAtPoint(actualPoint);


                                //add image...
                                if (data.ButtonImage != null)
                                {
                                    var point = CGPoint.Empty;
                                    var size = CGSize.Empty;
                                    size = data.ButtonImage.Size;
                                    if (data.ButtonImageAlignment == NSImageAlignment.Left)
                                    {
                                        // The image sits 10 points outside the button rect, on the
                                        // left or the right, and is vertically centred on it.
                                        point = new CGPoint(data.ButtonPosition.X - size.Width -10, data.ButtonPosition.Y - (size.Height- data.ButtonPosition.Height) / 2).ToInt();
                                    }
                                    else
                                    {
                                        point = new CGPoint(data.ButtonPosition.X + data.ButtonPosition.Width+10, data.ButtonPosition.Y - (size.Height - data.ButtonPosition.Height) / 2).ToInt();
                                    }
                                    rt = new CGRect(point, size);
                                    imgRect = new CGRect(new CGPoint(0, 0), size);
                                    data.ButtonImage.Draw(rt, imgRect, NSCompositingOperation.SourceOver, 1.0f, true, data.Attrible);
                                }

                                break;
                        }

                        // Buttons advance by their padded height, and other items by their Margin
                        // height.
                        currentHeight -= data.DrawType == DrawControlTypeEnum.Button ? data.ButtonPosition.Height : data.Margin.Height;

                        // The attributed string made for a text or button item is disposed after
                        // each item.
                        if (current != null)
                        {
                            current.Dispose();
                            current = null;
                        }
                    }
                    gc.ShouldAntialias = flagOfAntialias;
                }
            }
            catch (Exception ex) { Log.Warning(ex, "tbDrawItemsImage.DrawRect"); }
        }

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            // Lets the owner choose the drag operation when a handler is attached.
            if (OnDraggingUpdated != null)
                return OnDraggingUpdated(this, sender);
            return base.DraggingUpdated(sender);
        }
        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            // Likewise, an attached handler decides whether a drop is accepted.
            if (OnPerformDragOperation != null)
                return OnPerformDragOperation(this, sender);
            return base.PerformDragOperation(sender);
        }
        void ReleaseDesignerOutlets()
        {
        }




    }
}
