using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A borderless text button, mostly drawn as a link: once SetStyle (or TextColor) styles it, its
    /// title takes the text colour (the hover colour while the mouse is over it), is underlined
    /// unless told not to, and may be bold.
    /// DidMouseHover reports the mouse entering (true) and leaving (false). With AutoSize a new
    /// title raises Resize so the owner can lay it out again (IResizeControl).
    /// </summary>
    [Register("tbFlatButton")]
    public class tbFlatButton : NSButton, IResizeControl
    {
        NSTrackingArea _trackingArea;
        bool _isMouseEntered;
        NSColor _textColor;
        // The title keeps the look the nib gave it until SetStyle or TextColor styles it.
        bool _isStyled;

        public event EventHandler<bool> DidMouseHover;
        public event EventHandler Resize;

        public tbFlatButton()
        {
            Bordered = false;
        }

        public tbFlatButton(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbFlatButton(NSCoder coder) : base(coder)
        {
        }

        public int ActionCode { get; set; }
        public bool WordWrap { get; set; }
        public nfloat TextInterval { get; set; }
        public nfloat ImageInterval { get; set; }
        public NSColor MouseHoverColor { get; set; }
        public bool IsNotUnderLine { get; set; }
        public bool IsBoldTitle { get; set; }

        public NSColor TextColor
        {
            get { return _textColor; }
            set
            {
                _textColor = value;
                _isStyled = true;
                updateTitle();
            }
        }

        #region IResizeControl

        public CGSize MinimumSize { get; set; }
        public object RightSideControl { get; set; }
        public object LeftSideControl { get; set; }
        public CGRect DockMargin { get; set; }
        public bool AutoSize { get; set; }

        public CGSize TitleSize
        {
            get { return AttributedTitle == null ? CGSize.Empty : AttributedTitle.Size; }
        }

        #endregion

        /// <summary>
        /// A new title is drawn in the button's style and, with AutoSize, raises Resize.
        /// </summary>
        public new string Title
        {
            get { return base.Title; }
            set
            {
                base.Title = value;
                updateTitle();
                if (AutoSize)
                    Resize?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The hover colour is used while the mouse is over the button (null keeps the text colour);
        /// the text colour, when given, replaces the current one. isNoFocus drops the focus ring.
        /// </summary>
        public void SetStyle(NSColor mouseHoverColor, NSColor textColor = null, bool isNotUnderLine = false, bool isBoldTitle = false, bool isNoFocus = false)
        {
            MouseHoverColor = mouseHoverColor;
            IsNotUnderLine = isNotUnderLine;
            IsBoldTitle = isBoldTitle;
            if (isNoFocus)
                FocusRingType = NSFocusRingType.None;
            if (textColor != null)
                _textColor = textColor;
            _isStyled = true;
            updateTitle();
        }

        void updateTitle()
        {
            if (!_isStyled)
                return;
            var color = (_isMouseEntered && MouseHoverColor != null) ? MouseHoverColor : TextColor ?? ThemeColor.Black;
            var font = IsBoldTitle ? NSFont.BoldSystemFontOfSize(Font == null ? NSFont.SystemFontSize : Font.PointSize) : Font;
            var style = new NSMutableParagraphStyle();
            style.Alignment = Alignment;
            style.LineBreakMode = WordWrap ? NSLineBreakMode.ByWordWrapping : NSLineBreakMode.TruncatingTail;
            AttributedTitle = new NSAttributedString(base.Title ?? "", font: font, foregroundColor: color, paragraphStyle: style,
                underlineStyle: IsNotUnderLine ? NSUnderlineStyle.None : NSUnderlineStyle.Single);
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();
            if (_trackingArea != null)
                RemoveTrackingArea(_trackingArea);
            _trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);
            AddTrackingArea(_trackingArea);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            _isMouseEntered = true;
            updateTitle();
            DidMouseHover?.Invoke(this, true);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            _isMouseEntered = false;
            updateTitle();
            DidMouseHover?.Invoke(this, false);
        }
    }
}
