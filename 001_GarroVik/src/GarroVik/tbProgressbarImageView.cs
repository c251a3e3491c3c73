using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A flat progress bar: BackGroundColor (SelectedBackGroundColor while its table row is
    /// selected, when set) fills the whole view and ProgressColor its first ProgressValue percent,
    /// both with rounded ends of CornerValue (half the height by default). Values are kept within
    /// 0–100.
    /// </summary>
    [Register("tbProgressbarImageView")]
    public class tbProgressbarImageView : NSImageView
    {
        int _progressValue;
        NSColor _backGroundColor = ThemeColor.LightGray;
        NSColor _progressColor = ThemeColor.LimeGreen;

        public tbProgressbarImageView()
        {
        }

        public tbProgressbarImageView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbProgressbarImageView(NSCoder coder) : base(coder)
        {
        }

        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = Math.Max(0, Math.Min(100, value));
                NeedsDisplay = true;
            }
        }

        public NSColor BackGroundColor
        {
            get { return _backGroundColor; }
            set
            {
                _backGroundColor = value;
                NeedsDisplay = true;
            }
        }

        public NSColor ProgressColor
        {
            get { return _progressColor; }
            set
            {
                _progressColor = value;
                NeedsDisplay = true;
            }
        }

        public NSColor SelectedBackGroundColor { get; set; }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NeedsDisplay = true;
                }
            }
        }

        /// <summary>
        /// The corner radius; a negative value (the default) rounds the ends fully.
        /// </summary>
        public nfloat CornerValue { get; set; } = -1;

        public override void DrawRect(CGRect dirtyRect)
        {
            nfloat corner = CornerValue < 0 ? Bounds.Height / 2 : CornerValue;
            var backGroundColor = (IsSelected && SelectedBackGroundColor != null) ? SelectedBackGroundColor : BackGroundColor;
            if (backGroundColor != null)
            {
                backGroundColor.SetFill();
                NSBezierPath.FromRoundedRect(Bounds, corner, corner).Fill();
            }
            if (ProgressColor != null && ProgressValue > 0)
            {
                ProgressColor.SetFill();
                var rect = new CGRect(Bounds.X, Bounds.Y, Bounds.Width * ProgressValue / 100, Bounds.Height);
                NSBezierPath.FromRoundedRect(rect, corner, corner).Fill();
            }
        }
    }
}
