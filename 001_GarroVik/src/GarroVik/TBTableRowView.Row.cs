using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The row view the app's tables reuse by identifier. It paints the row's background (a
    /// picture, or the custom colour of a custom row or of one that AllowsDrawBackground), the
    /// selected colour while the row is selected or hovered, and the optional top and bottom
    /// lines. Reset puts a reused view back to its plain look before the row styles it again.
    /// </summary>
    [Register("TBTableRowView")]
    public class TBTableRowView : NSTableRowView
    {
        public TBTableRowView()
        {
            Reset();
        }

        public TBTableRowView(IntPtr handle) : base(handle)
        {
            Reset();
        }

        [Export("initWithCoder:")]
        public TBTableRowView(NSCoder coder) : base(coder)
        {
            Reset();
        }

        /// <summary>
        /// A custom row keeps its own look: the table's hover does not change it.
        /// </summary>
        public bool IsCustomRow { get; set; }
        public bool IsGroupRow { get; set; }
        public bool AllowsDrawBackground { get; set; }
        public bool AllowsDrawGroupBackground { get; set; }
        public bool DrawTopLine { get; set; }
        public bool DrawBottomLine { get; set; }
        public NSColor CustomBackgroudColor { get; set; }
        public NSColor SelectedBackgroundColor { get; set; }
        public NSImage NormalBackgroundImage { get; set; }

        bool _isHovered;
        public bool IsHovered
        {
            get { return _isHovered; }
            set
            {
                if (_isHovered != value)
                {
                    _isHovered = value;
                    NeedsDisplay = true;
                }
            }
        }

        public void Reset()
        {
            IsCustomRow = false;
            IsGroupRow = false;
            AllowsDrawBackground = false;
            AllowsDrawGroupBackground = false;
            DrawTopLine = false;
            DrawBottomLine = false;
            CustomBackgroudColor = null;
            SelectedBackgroundColor = ThemeColor.TableRowViewSelectedBackgroundColor;
            NormalBackgroundImage = null;
            _isHovered = false;
            NeedsDisplay = true;
        }

        public override void DrawBackground(CGRect dirtyRect)
        {
            // A group row paints nothing of its own unless asked to.
            if (IsGroupRow && !AllowsDrawGroupBackground)
                return;
            if (NormalBackgroundImage != null)
                NormalBackgroundImage.Draw(Bounds, CGRect.Empty, NSCompositingOperation.SourceOver, 1);
            else if ((IsCustomRow || AllowsDrawBackground) && CustomBackgroudColor != null)
            {
                CustomBackgroudColor.SetFill();
                NSBezierPath.FillRect(Bounds);
            }
            if ((Selected || IsHovered) && !IsGroupRow && SelectedBackgroundColor != null)
            {
                SelectedBackgroundColor.SetFill();
                NSBezierPath.FillRect(Bounds);
            }
            ThemeColor.LineColor.SetFill();
            if (DrawTopLine)
                NSBezierPath.FillRect(new CGRect(0, Bounds.Height - 1, Bounds.Width, 1));
            if (DrawBottomLine)
                NSBezierPath.FillRect(new CGRect(0, 0, Bounds.Width, 1));
        }
    }
}
