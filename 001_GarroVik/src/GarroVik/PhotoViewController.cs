using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The full-screen photo viewer of the file manager (the "PhotoView" nib): it shows the photos
    /// of the browsed folder starting at the double-clicked one. Rotations are kept on the photos'
    /// AirFileNode Orientation; IsUpdate tells the file manager that some photo was rotated, so it
    /// refreshes its previews when the viewer closes.
    /// </summary>
    [Register("PhotoViewController")]
    public class PhotoViewController : NSViewController
    {
        AirFileAdapter _fileAdapter;
        bool _isDisposed;

        public PhotoViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public PhotoViewController(NSCoder coder) : base(coder)
        {
        }

        public PhotoViewController(List<tbImageBrowserItem> photos, tbImageBrowserItem selectedItem, AirFileAdapter fileAdapter) : base("PhotoView", NSBundle.MainBundle)
        {
            PhotoItems = photos ?? new List<tbImageBrowserItem>();
            SelectedItem = selectedItem;
            _fileAdapter = fileAdapter;
        }

        public new PhotoView View
        {
            get { return (PhotoView)base.View; }
        }

        public List<tbImageBrowserItem> PhotoItems { get; private set; }

        public tbImageBrowserItem SelectedItem { get; private set; }

        public bool IsUpdate
        {
            get { return PhotoItems.Any(a => a.PhotoItem != null && a.PhotoItem.Orientation != a.PhotoItem.OriginalOrientation); }
        }

        /// <summary>
        /// Redraws the viewer after its window changed size.
        /// </summary>
        public void Invalidate()
        {
            View.NeedsDisplay = true;
        }

        /// <summary>
        /// Takes the viewer out of its window. The photo list stays for the window's close handler;
        /// a second call does nothing.
        /// </summary>
        public void DisposeMe()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            View.RemoveFromSuperview();
            _fileAdapter = null;
        }
    }
}
