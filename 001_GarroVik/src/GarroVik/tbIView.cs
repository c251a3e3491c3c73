using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// A picture in a table cell that can act as a button: it draws SelectedImage while its row is
    /// selected and NormalImage otherwise, and, when IsButton is set, a click raises Activated with
    /// the view as sender. Object carries the row's item to the handler.
    /// </summary>
    [Register("tbIView")]
    public class tbIView : NSView
    {
        bool _isSelected;
        NSImage _normalImage;
        NSImage _selectedImage;

        public event EventHandler Activated;

        public tbIView()
        {
        }

        public tbIView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public tbIView(NSCoder coder) : base(coder)
        {
        }

        public bool IsButton { get; set; }

        public object Object { get; set; }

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

        public NSImage NormalImage
        {
            get { return _normalImage; }
            set
            {
                _normalImage = value;
                NeedsDisplay = true;
            }
        }

        public NSImage SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                _selectedImage = value;
                NeedsDisplay = true;
            }
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (!IsButton)
            {
                base.MouseDown(theEvent);
                return;
            }
            Activated?.Invoke(this, EventArgs.Empty);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            var image = (IsSelected && SelectedImage != null) ? SelectedImage : NormalImage;
            if (image == null)
                return;
            // Centred at its own size.
            var size = image.Size;
            var rect = new CGRect((Bounds.Width - size.Width) / 2, (Bounds.Height - size.Height) / 2, size.Width, size.Height).ToInt();
            image.Draw(rect, CGRect.Empty, NSCompositingOperation.SourceOver, 1);
        }
    }
}
