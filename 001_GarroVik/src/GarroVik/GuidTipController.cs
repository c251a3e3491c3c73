/*
 * Shows a transient overlay inside an AppKit view hierarchy: a small animated progress pill, a
 * text pill sized to its message, or a panel stacking an image, title and description. All layout
 * runs on the main thread, and calls from other threads re-queue themselves through
 * BeginInvokeOnMainThread. One shared controller, reached through Shares, owns the single overlay
 * view. Each show call detaches that view from wherever it was, lays it out, may start an
 * auto-hide NSTimer and stores a millisecond id in _currPid. HideTip compares a caller's id with
 * _currPid so a late hide cannot remove a newer tip, and Resize repeats the layout chosen in
 * _displayStyle.
 */
using AppKit;
using System;
using System.Linq;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    [Register("GuidTipController")]
    public class GuidTipController : NSViewController
    {
        #region 构造函数

        public GuidTipController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public GuidTipController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public GuidTipController() : base("GuidTip", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
        }

        #endregion

        /// <summary>
        /// Typed accessor for the root view; if the nib's root view is not a GuidTip, this cast
        /// throws.
        /// </summary>
        public new GuidTip View => (GuidTip)base.View;
        private static GuidTipController _instance = null;
        private static object _locker = new object();
        /// <summary>
        /// Lazily creates the shared controller under _locker. If construction throws, the
        /// exception is logged and null is returned, and the next access tries again.
        /// </summary>
        public static GuidTipController Shares
        {
            get
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        try
                        {
                            _instance = new GuidTipController();
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e, "AirSocket.Instance");
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Nib outlets: imgGuidTip serves as both the progress animation and the picture in panel
        /// tips, lblGuidTip holds the text or title, and lblGuidDescription holds the description.
        /// </summary>
        [Outlet]
        private NSImageView imgGuidTip { get; set; }

        [Outlet]
        private NSImageView imgGuidTipBg { get; set; }

        [Outlet]
        private NSTextField lblGuidDescription { get; set; }

        [Outlet]
        private NSTextField lblGuidTip { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference, so a second call finds nothing
        /// left to release.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (imgGuidTip != null)
            {
                imgGuidTip.Dispose();
                imgGuidTip = null;
            }

            if (imgGuidTipBg != null)
            {
                imgGuidTipBg.Dispose();
                imgGuidTipBg = null;
            }

            if (lblGuidTip != null)
            {
                lblGuidTip.Dispose();
                lblGuidTip = null;
            }

            if (lblGuidDescription != null)
            {
                lblGuidDescription.Dispose();
                lblGuidDescription = null;
            }
        }

        /// <summary>
        /// Called from AwakeFromNib, once the outlets are connected, to give the image a default
        /// animated GIF and the root view the theme tip background.
        /// </summary>
        private void initControls()
        {
            imgGuidTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing.gif");

            View.ToObject<WhiteView>().BackgroundColor = ThemeColor.TipBackgroundColor;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            initControls();
        }

        /// <summary>
        /// When a shared instance is registered, clears it so the next Shares access builds a fresh
        /// controller, then disposes the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_instance != null)
            {
                _instance = null;

                base.Dispose(disposing);
            }
        }

        public string CloneIdentifier{ get ; set;}

        /// <summary>
        /// Layout used by the last show call, read by Resize; it starts as Progress, so Resize does
        /// nothing before any tip has been shown.
        /// </summary>
        private GuidTipStyleEnum _displayStyle = GuidTipStyleEnum.Progress;
        /// <summary>
        /// Pending auto-hide timer, or null; it is replaced on every show.
        /// </summary>
        private NSTimer _tmrCloseTip;
        /// <summary>
        /// Id of the most recent public ShowTip call in Unix milliseconds; 0 until the first one.
        /// </summary>
        private long _currPid = 0;
        /// <summary>
        /// Stops any pending auto-hide timer before a new tip or a hide, so an earlier tip's timer
        /// cannot remove the tip that replaced it.
        /// </summary>
        private void setInvalidateTipTimer()
        {
            if (_tmrCloseTip != null)
            {
                _tmrCloseTip.Invalidate();
                _tmrCloseTip = null;
            }
        }

        /// <summary>
        /// Text/progress layout. The overlay is added to subView's superview as a sibling ordered
        /// above otherView, so subView.Frame values are already in the overlay's coordinate space
        /// and can be used directly for centering; subView must have a superview.
        /// </summary>
        void showTip(string fromModule, NSView subView, string tip = "",  int showTimer = 0, Action action = null, NSView otherView = null, bool inModalPanel = false, bool actionAfterTimer = true)
        {
            // Re-queues the identical call on the main thread and returns, since AppKit views may
            // only be changed there.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showTip(fromModule, subView, tip, showTimer, action, otherView, inModalPanel, actionAfterTimer);
                });
                return;
            }

            setInvalidateTipTimer();

            // Detaching first lets the single overlay move between hosts, so a tip already showing
            // is replaced rather than duplicated.
            if (View.Superview != null)
            {
                View.RemoveFromSuperview();
            }

            subView.Superview.AddSubview(View, NSWindowOrderingMode.Above, otherView);
            lblGuidDescription.Hidden = true;


            // An empty tip selects the progress style; any text selects the text style.
            bool isShowProgress = tip.IsEmpty();
            imgGuidTip.Tag = isShowProgress ? 1 : 0;
            imgGuidTip.Animates = isShowProgress;
            imgGuidTip.SetFrameSize(new CGSize(40, 16));

            // Single-line pill height; top centers it vertically in subView, e.g. a 100-high
            // subView gives top 34.
            float height = 32;
            float top = (float)(subView.Frame.Height - height) / 2;

            if (isShowProgress)
            {
                _displayStyle = GuidTipStyleEnum.Progress;

                // The progress pill is a fixed 90 x 32, centered horizontally on subView; the 40 x
                // 16 GIF is centered in it at (25, 8).
                View.SetFrameSize(new CGSize(90, height));

                View.SetFrameOrigin((new CGPoint(subView.Frame.Left + (subView.Frame.Width - View.Frame.Width) / 2, top)).ToInt());

                imgGuidTip.Image = ResourcesHelper.GetResourceGifImage("ime_editing.gif");

                imgGuidTip.SetFrameOrigin((new CGPoint((View.Frame.Width - imgGuidTip.Frame.Width) / 2
                                                 , (View.Frame.Height - imgGuidTip.Frame.Height) / 2))
                                                .ToInt());
            }
            else
            {
                _displayStyle = GuidTipStyleEnum.Text;

                lblGuidTip.StringValue = tip;
                lblGuidTip.Alignment = NSTextAlignment.Center;
                lblGuidTip.SizeToFit();

                // Text wider than subView minus 40 is wrapped. For a 400-wide subView the limit is
                // 360; the pill height becomes the wrapped text height plus 24, it is re-centered
                // vertically, and the label switches to left alignment.
                float maxWidth = (float)subView.Frame.Width - 40;

                if (lblGuidTip.AttributedStringValue.Size.Width > maxWidth)
                {
                    var bounds = lblGuidTip.TextBounds(300, maxWidth);
                    height = (float)bounds.Height + 24;
                    top = (float)(subView.Frame.Height - height) / 2;

                    lblGuidTip.SetFrameSize((new CGSize(bounds.Width + 10, bounds.Height)).ToInt());
                    lblGuidTip.Alignment = NSTextAlignment.Left;
                }

                var textSize = lblGuidTip.Frame;

                // Pill width is the label width truncated to whole points plus 20, giving 10
                // points of padding per side, e.g. 123.6 becomes 143.
                var viewWidth = (nfloat)((int)textSize.Width + 20);

                var left = (nfloat)0;

                left = subView.Frame.Left + (subView.Frame.Width - viewWidth) / 2;

                View.Frame = (new CGRect(left, top, viewWidth, height)).ToInt();

                left = (viewWidth - textSize.Width) / 2;
                // The label is centered in the pill and then shifted one point along y.
                top = (float)(height - textSize.Height) / 2 + 1;

                lblGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());
            }

            var subview = View.ToObject<WhiteView>();

            // A 32-high pill gets radius 16 so its ends are fully round; taller, wrapped tips use
            // a fixed radius of 6.
            subview.CornerRadius = height > 32 ? 6 : height / 2;
            // Background is the theme tip color at 80% alpha.
            subview.BackgroundColor = ThemeColor.TipBackgroundColor.ToAlpha(.8f);


            lblGuidTip.Hidden = isShowProgress;
            imgGuidTip.Hidden =!isShowProgress;

            // With showTimer above 0 the tip hides itself after that many seconds and, when
            // actionAfterTimer is true, runs action at that moment. With showTimer 0 and
            // actionAfterTimer true, action is never run.
            if (showTimer > 0)
            {
                _tmrCloseTip = NSTimer.CreateScheduledTimer(showTimer, a =>
                {
                    HideTip("_tmrCloseTip");

                    if(actionAfterTimer)
                    {
                        action?.Invoke();
                    }
                });

                // A scheduled timer fires only in the default run loop mode; also adding it for
                // ModalPanel mode lets it fire while a modal panel is running.
                if (inModalPanel)
                {
                    NSRunLoop.Current.AddTimer(_tmrCloseTip, NSRunLoopMode.ModalPanel);
                }
            }
            // With actionAfterTimer false, action runs right away, once the tip is laid out.
            if(!actionAfterTimer)
            {
                action?.Invoke();        
            }
        }

        /// <summary>
        /// 显示tip
        /// </summary>
        /// <param name="subView">显示到子view上</param>
        /// <param name="tip">空值则显示进度条，否则显示提示信息</param>
        /// <param name="showTimer">显示时间，大于0才有效,单位秒</param>
        public long ShowTip(string fromModule, NSView subView, string tip = "",  int showTimer = 0, Action action = null, NSView otherView = null, bool inModalPanel = false, bool actionAfterTimer = true)
        {
            // The id is recorded before dispatching, so the returned value can be passed to
            // HideTip even while the layout is still queued for the main thread. Two calls in the
            // same millisecond share an id.
            _currPid = DateTimeHelper.CurrentUnixMilliseconds;

            showTip(fromModule, subView, tip, showTimer, action, otherView, inModalPanel, actionAfterTimer);

            return _currPid;
        }

        /// <summary>
        /// Image/title/description variant; it returns an id usable with HideTip in the same way as
        /// the text variant.
        /// </summary>
        public long ShowTip(NSView subView, GuidTextStyle title, GuidTextStyle descripton, string imageName, CGSize displaySize, CGSize imageSize, int cornerRadius = 6, int showTimer = 0, Action action = null, NSColor backgroundColor = null, GuidTipStyleEnum style = GuidTipStyleEnum.ImageTitleDescription)
        {
            _currPid = DateTimeHelper.CurrentUnixMilliseconds;

            showTip(subView, title, descripton, imageName, displaySize, imageSize, cornerRadius, showTimer, action, backgroundColor, style);

            return _currPid;
        }

        /// <summary>
        /// Panel layout. Unlike the text variant, the overlay becomes a child of subView itself,
        /// and action runs as soon as layout finishes rather than when the timer fires.
        /// </summary>
        void showTip(NSView subView, GuidTextStyle title, GuidTextStyle descripton, string imageName, CGSize displaySize, CGSize imageSize, int cornerRadius = 6, int showTimer = 0, Action action = null, NSColor backgroundColor = null, GuidTipStyleEnum displayStyle = GuidTipStyleEnum.ImageTitleDescription)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showTip(subView, title, descripton, imageName, displaySize, imageSize, cornerRadius, showTimer, action, backgroundColor, displayStyle);
                });
                return;
            }

            var bounds = subView.Frame;

            setInvalidateTipTimer();

            if (View.Superview != null)
            {
                View.RemoveFromSuperview();
            }

            subView.AddSubview(View);

            _displayStyle = displayStyle;

            lblGuidTip.Hidden = title.IsEmpty;
            lblGuidTip.Font = ThemeFont.SystemFontOfSize(title.Size);
            lblGuidTip.StringValue = title.Text;
            lblGuidTip.TextColor = title.Color;
            lblGuidTip.SizeToFit();

            var textSize = lblGuidTip.Frame;
            // Width fitting, e.g. displaySize width 200, a 250-wide title and a 240-wide subView:
            // the width grows to 270, is clamped to 220, and because the title is still wider it
            // wraps at 200.
            if (textSize.Width > displaySize.Width)
            {
                textSize = lblGuidTip.Frame;
                displaySize = new CGSize(textSize.Width + 20, displaySize.Height);
            }

            if (displaySize.Width > bounds.Width)
            {
                displaySize.Width = bounds.Width - 20;
            }

            textSize = lblGuidTip.Frame;
            if (textSize.Width > displaySize.Width)
            {
                float maxWidth = (float)displaySize.Width - 20;

                var bounds1 = lblGuidTip.TextBounds(displaySize.Height, maxWidth);
                lblGuidTip.SetFrameSize(new CGSize((nfloat)maxWidth, bounds1.Height));
            }

            // The description is wrapped against the resulting width but never widens the panel.
            lblGuidDescription.Hidden = descripton.IsEmpty;
            lblGuidDescription.Font = ThemeFont.SystemFontOfSize(descripton.Size);
            lblGuidDescription.StringValue = descripton.Text;
            lblGuidDescription.TextColor = descripton.Color;
            lblGuidDescription.SizeToFit();

            textSize = lblGuidDescription.Frame;
            if (textSize.Width > displaySize.Width)
            {
                float maxWidth = (float)displaySize.Width - 20;

                var bounds1 = lblGuidDescription.TextBounds(displaySize.Height, maxWidth);
                lblGuidDescription.SetFrameSize(new CGSize((nfloat)maxWidth, bounds1.Height));
            }

            imgGuidTip.Tag = 0;
            // Names containing .gif load as animated images; any other name loads as a still
            // image.
            imgGuidTip.Animates = imageName.Contains(".gif");
            imgGuidTip.Image = imageName.Contains(".gif") ? imageName.LocalGifImage(true) : imageName.LocalImage();
            imgGuidTip.SetFrameSize(imageSize);
            imgGuidTip.Hidden = false;

            //位置
            var left = bounds.Left + (bounds.Width - displaySize.Width) / 2;
            var top = (bounds.Height - displaySize.Height) / 2;

            View.Frame = (new CGRect(left, top, displaySize.Width, displaySize.Height)).ToInt();
 
            var subview = View.ToObject<WhiteView>();

            subview.CornerRadius = cornerRadius;
            // A null backgroundColor falls back to the theme tip color at 80% alpha.
            subview.BackgroundColor = backgroundColor ?? ThemeColor.TipBackgroundColor.ToAlpha(.8f);

            nfloat totalSize;

            // Stacked content height is the title plus 8, the image, and 8 plus the description,
            // with empty parts and their gaps left out. E.g. title 17, image 60 and description 14
            // give 107; in a 100-high panel displaySize grows to 147 and top becomes 20.
            totalSize = title.IsEmpty ? 0 : lblGuidTip.Frame.Height + 8;

            totalSize += imageSize.Height;
            totalSize += descripton.IsEmpty ? 0 : 8 + lblGuidDescription.Frame.Height;

            if (totalSize > displaySize.Height)
            {
                displaySize = new CGSize(displaySize.Width, totalSize + 40);
            }

            top = (displaySize.Height - totalSize) / 2;

            // Items are placed by increasing y from top: ImageTitleDescription places description,
            // title, then image, while TitleImageDescription places description, image, then
            // title. Any other style leaves the controls where they were.
            switch (displayStyle)
            {
                case GuidTipStyleEnum.ImageTitleDescription:
                    if(!descripton.IsEmpty)
                    {
                        left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
                        lblGuidDescription.SetFrameOrigin((new CGPoint(left, top)).ToInt());

                        top += lblGuidDescription.Frame.Height + 8;
                    }

                    if (!title.IsEmpty)
                    {
                        left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
                        lblGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());

                        top += lblGuidTip.Frame.Height + 8;
                    }

                    left = (displaySize.Width - imageSize.Width) / 2;
                    imgGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());
                    break;
                case GuidTipStyleEnum.TitleImageDescription:
                    if(!descripton.IsEmpty)
                    {
                        left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
                        lblGuidDescription.SetFrameOrigin((new CGPoint(left, top)).ToInt());

                        top += lblGuidDescription.Frame.Height + 8;
                    }

                    left = (displaySize.Width - imageSize.Width) / 2;
                    imgGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());
                    top = top + imageSize.Height + 8;

                    if (!title.IsEmpty)
                    {
                        left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
                        lblGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());
                    }

                    break;
            }

            // This timer fires only in the default run loop mode, and its hide passes no id, so it
            // always applies.
            if (showTimer > 0)
            {
                _tmrCloseTip = NSTimer.CreateScheduledTimer(showTimer, a =>
                {
                    HideTip("_tmrCloseTip");
                });
            }

            action?.Invoke();
        }

        /// <summary>
        /// Re-lays out the current tip after its host changes size, using only the controls'
        /// current contents; it returns early for progress tips and for a tip that is not in any
        /// view.
        /// </summary>
        public void Resize()
        {
            if(_displayStyle == GuidTipStyleEnum.Progress)
            {
                return;
            }

            if (View.Superview == null)
            {
                return;
            }

            var subView = View.Superview;

            float height;
            nfloat left;
            nfloat top;

            // Repeats the text show call's sizing rules against the overlay's current superview,
            // and sets the corner radius on the view's layer directly.
            if (_displayStyle == GuidTipStyleEnum.Text)
            {
                height = 32;
                top = (float)(subView.Frame.Height - View.Frame.Height) / 2;

                lblGuidTip.Alignment = NSTextAlignment.Center;
                lblGuidTip.SizeToFit();

                float maxWidth = (float)View.Superview.Frame.Width - 40;

                var textSize = lblGuidTip.AttributedStringValue.Size;
                if (textSize.Width > maxWidth)
                {
                    var bounds = lblGuidTip.TextBounds(300, maxWidth);
                    height = (float)bounds.Height + 24;
                    top = (float)(subView.Frame.Height - height) / 2;

                    lblGuidTip.SetFrameSize((new CGSize(bounds.Width + 10, bounds.Height)).ToInt());
                    lblGuidTip.Alignment = NSTextAlignment.Left;
                }

                var textFrame = lblGuidTip.Frame;
                var viewWidth = (nfloat)((int)textFrame.Width + 20);

                left = (nfloat)0;
                left = subView.Frame.Left + (subView.Frame.Width - viewWidth) / 2;

                View.Frame = (new CGRect(left, top, viewWidth, height)).ToInt();

                left = (viewWidth - textFrame.Width) / 2;
                top = (float)(height - textFrame.Height) / 2 + 1;

                lblGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());

                View.Layer.CornerRadius = height > 32 ? 6 : height / 2;

                return;
            }

            // Panel branch: starts from the current overlay size and image size, applies the same
            // widen, clamp and wrap steps, and judges emptiness by each label's text.
            var displaySize = View.Frame.Size;

            var superBounds = View.Superview.Frame;

            lblGuidTip.SizeToFit();


            if (lblGuidTip.Frame.Width > displaySize.Width)
            {
                var textSize = lblGuidTip.Frame;
                displaySize = new CGSize(textSize.Width + 20, displaySize.Height);
            }

            if (displaySize.Width > superBounds.Width)
            {
                displaySize.Width = superBounds.Width - 20;
            }

            if (lblGuidTip.Frame.Width > displaySize.Width)
            {
                float maxWidth = (float)displaySize.Width - 20;

                var bounds1 = lblGuidTip.TextBounds(displaySize.Height, maxWidth);
                lblGuidTip.SetFrameSize(new CGSize((nfloat)maxWidth, bounds1.Height));
            }


            lblGuidDescription.SizeToFit();

            if (lblGuidDescription.Frame.Width > displaySize.Width)
            {
                float maxWidth = (float)displaySize.Width - 20;
                var bounds1 = lblGuidDescription.TextBounds(displaySize.Height, maxWidth);
                lblGuidDescription.SetFrameSize(new CGSize((nfloat)maxWidth, bounds1.Height));
            }

            //位置
            left = superBounds.Left + (superBounds.Width - displaySize.Width) / 2;
            // Re-centers the overlay in its superview's frame before the items are stacked again.
            top = (superBounds.Height - displaySize.Height) / 2;

            var imageSize = imgGuidTip.Frame.Size;

            View.Frame = (new CGRect(left, top, displaySize.Width, displaySize.Height)).ToInt();

            nfloat totalSize;

            totalSize = (lblGuidTip.StringValue.IsEmpty() ? 0 : lblGuidTip.Frame.Height + 8);

            totalSize += imageSize.Height;
            totalSize += lblGuidDescription.StringValue.IsEmpty() ? 0 : 8 + lblGuidDescription.Frame.Height;

            if (totalSize > displaySize.Height)
            {
                displaySize = new CGSize(displaySize.Width, totalSize + 40);
            }

            top = (displaySize.Height - totalSize) / 2;

            switch (_displayStyle)
            {
                case GuidTipStyleEnum.ImageTitleDescription:
                    if (lblGuidDescription.StringValue.IsNotEmpty())
                    {
                        left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
                        lblGuidDescription.SetFrameOrigin((new CGPoint(left, top)).ToInt());

                        top += lblGuidDescription.Frame.Height + 8;
                    }

                    if (lblGuidTip.StringValue.IsNotEmpty())
                    {
                        left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
                        lblGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());

                        top += lblGuidTip.Frame.Height + 8;
                    }

                    left = (displaySize.Width - imageSize.Width) / 2;
                    imgGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());
                    break;
                case GuidTipStyleEnum.TitleImageDescription:
                    if (lblGuidDescription.StringValue.IsNotEmpty())
                    {
                        left = (displaySize.Width - lblGuidDescription.Frame.Width) / 2;
                        lblGuidDescription.SetFrameOrigin((new CGPoint(left, top)).ToInt());

                        top += lblGuidDescription.Frame.Height + 8;
                    }

                    left = (displaySize.Width - imageSize.Width) / 2;
                    imgGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());
                    top = top + imageSize.Height + 8;

                    if (lblGuidTip.StringValue.IsNotEmpty())
                    {
                        left = (displaySize.Width - lblGuidTip.Frame.Width) / 2;
                        lblGuidTip.SetFrameOrigin((new CGPoint(left, top)).ToInt());
                    }

                    break;
            }
        }

        /// <summary>
        /// hide tip
        /// </summary>
        public void HideTip(string fromModule = "", Action action = null, long pid = 0)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    HideTip(fromModule, action, pid);
                });
                return;
            }
            Console.WriteLine($"hideGuidTip at: {DateTime.Now} from: {fromModule}, pid: {pid}, currpid: {_currPid}");
            // A pid of 0 always hides. Otherwise the hide applies only if pid is at least the
            // latest ShowTip id: after ShowTip calls returning 1000 and 1500, HideTip with pid
            // 1000 is ignored, while 1500 or 0 hides the tip.
            if (pid == 0 || pid >= _currPid)
            {               
                setInvalidateTipTimer();
                View.RemoveFromSuperview();

                // action runs only when the tip was actually hidden.
                action?.Invoke();            
            }
        }

        /// <summary>
        /// Unconditional hide: no id check, no callback and no log line.
        /// </summary>
        public void RemoveTip()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(RemoveTip);
                return;
            }

            setInvalidateTipTimer();
            View.RemoveFromSuperview();
        }
    }
}
