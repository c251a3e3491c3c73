/*
 * Adapts file nodes from an AirFileAdapter to ImageKit's browser and slideshow protocols.
 * tbImageBrowserItem supplies a title, a size subtitle and an NSImage for each node. When a
 * thumbnail is missing and the device is linked, it starts a background download and returns a
 * placeholder icon. The download callback then bumps ImageVersion so the browser asks for the
 * image again. tbSlideshowDataSource returns cached preview file paths for the same kind of item
 * list and downloads a preview when one is missing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Foundation;
using AppKit;
using ImageKit;
using CoreGraphics;

namespace GarroVik
{
	public class tbImageBrowserItem : IKImageBrowserItem
	{
		/// <summary>
		/// Invoked from the thumbnail download callback only when the callback's Counter is 1 or
		/// less.
		/// </summary>
		public EventHandler RefreshImageBrowserItem;
		AirFileAdapter _fileAdapter;
		AirFileNode _photoItem;
		public int ProgressValue { get; set; }
		CGSize _cellSize = new CGSize(150, 150);
		/// <summary>
		/// ImageKit redraws a cell when ImageVersion changes, so Refresh and Resize increment this
		/// to drop the old representation.
		/// </summary>
		int _imageVersion = 1;
		public tbImageBrowserItem()
		{
		}
		public AirFileTransItem TransItem { get; set; }
		public AirFileNode PhotoItem
		{
			get{ return _photoItem; }
		}
		public tbImageBrowserItem(AirFileAdapter adapter,AirFileNode photoItem)
		{
			_fileAdapter = adapter;
			_photoItem = photoItem;
		}

		public override string ImageUID
		{
			get
			{
				return _photoItem.ID;
			}
		}

		public override string ImageTitle
		{
			get
			{
				var title = Path.GetFileName (_photoItem.Name);
				if (SeldeVia.Common.IsDebug) {
					title = string.Format ("{0}({1})", Path.GetFileName (_photoItem.Name), _photoItem.Orientation);
				}
				return title;
			}
		}

		public override string ImageSubtitle
		{
			get
			{
				return FileHelper.FormatFileSize (_photoItem.Size);
			}
		}

		public override NSString ImageRepresentationType
		{
			get
			{
				return IKImageBrowserItem.NSImageRepresentationType;
			}
		}

		public override nint ImageVersion
		{
			get
			{
				return _imageVersion;
			}
		}

		public void Refresh()
		{
			_imageVersion++;
			// Besides forcing a redraw, this clears the node's IsUpdateOrientation flag.
			if (PhotoItem != null) {
				PhotoItem.IsUpdateOrientation = false;
			}
		}

		/// <summary>
		/// The stored size is used by getVideoMarkImage, and the version bump makes video overlays
		/// redraw at the new size.
		/// </summary>
		public void Resize(CGSize cellSize)
		{
			this._cellSize = cellSize;
			_imageVersion++;
		}
		/// <summary>
		/// Unlike Resize, the setter does not bump the version, so the new size shows only after
		/// the next version change.
		/// </summary>
		public CGSize CellSize{
			get{ return _cellSize;}
			set{ _cellSize = value;}
		}
		public override NSObject ImageRepresentation
		{
			get
			{
				if (_photoItem == null) {
					return null;
				}

				try {
					// Zero-byte nodes get the no-image icon and never start a download.
					if (_photoItem.Size == 0) {
						return NSImage_Extension.LocalImage ("icon_no_image");
					}
					var strtempfile = Path.Combine (SeldeVia.Folder.PhotoThumbnailCacheFolder, _photoItem.GetThumbnailTempFile (_fileAdapter.Device.Status));

					if (_fileAdapter != null && !_photoItem.ThumbnailImage.IsValid () && _photoItem.FullName.IsNotEmpty ()) {
						// IsLoadThumbnailImage works as a tri-state: null means not requested yet.
						// It is set to true before the thread starts, so repeated
						// ImageRepresentation calls during a download do not start a second one. A
						// NetWorkError resets it to null so a later call retries.
						var isLoadImage = _photoItem.IsLoadThumbnailImage;
						if (isLoadImage == null && _fileAdapter.Device.IsLinked) {
							_photoItem.IsLoadThumbnailImage = true;
							ThreadManager.Shares.Start ("GetFileThumbnailForImage", delegate() {
								_fileAdapter.DownloadThumbnail (_photoItem, strtempfile, delegate(
									NSObject sender, AirFileOperateArgs e) {
									if (e.State == AirCloudStateEnum.NetWorkError) {
										_photoItem.IsLoadThumbnailImage = null;
									}
									if (_photoItem.ThumbnailImage.IsValid ()) {
										Refresh ();
									}
									if (e.Counter <= 1) {
										RefreshImageBrowserItem?.Invoke (this, EventArgs.Empty);
									}
								});
							});
							// The placeholder is shown until the callback's Refresh makes ImageKit
							// request the real thumbnail.
							return NSImage_Extension.LocalImage ("icon_image.png");
						}
					}

					if (_photoItem.ThumbnailImage.IsValid ()) {
						var image = _photoItem.ThumbnailImage;
						// The stored orientation is undone by rotating the opposite way, e.g. an
						// orientation of 90 rotates by -90.
						if (_photoItem.Orientation != 0) {
							image = ImageHelper.GetRotateImage (image, -1 * (_photoItem.Orientation));
						}
						if(_photoItem.IsPhoto==false)
							image = getVideoMarkImage (image);

						return image;
					}
				} catch (Exception ex) {
					System.Console.WriteLine ("tbImageBrowserItem.ImageRepresentation.ex = "+ex.Message);
					return null;
				}


				// Reached when there is no valid thumbnail and no download was started here, e.g.
				// the device is not linked or a load is already pending.
				return null;
			}
		}

		/// <summary>
		/// Draws the thumbnail stretched to the cell size, or to 150x150 when the cell size is
		/// empty. A 20-point grey bar goes along the bottom, with the formatted file size 4 points
		/// from the left and the video icon 4 points from the right. With a 150-wide cell and a
		/// 16-wide icon, the icon's x is 150 - 16 - 4 = 130.
		/// </summary>
		NSImage getVideoMarkImage(NSImage image)
		{
			float width = 150;
			float height = 150;
			float timeHeight = 20;
			float xSPace = 4;
			if (!_cellSize.IsEmpty) {
				width = (float)_cellSize.Width;
				height = (float)_cellSize.Height;
			}
			var imageSize = new CGSize (width, height);

			var mark = new NSImage (imageSize);

			var attr = GuiHelper.CreateTextAttribute (ThemeFont.SystemFontSmall, ThemeColor.White, NSTextAlignment.Left, NSLineBreakMode.Clipping);
			var timeText = new NSString (FileHelper.FormatFileSize (PhotoItem.Size));

			var storyIcon = NSImage_Extension.LocalImage ("ic_video.png");

			var storyIconSize = storyIcon.Size;

			mark.LockFocus ();
			image.DrawInRect (new CGRect (CGPoint.Empty, imageSize), new CGRect (CGPoint.Empty, image.Size), NSCompositingOperation.SourceOver, 1f);

			ImageHelper.NSColorFromRgb (153, 153, 153, 0.85f).Set ();
			NSBezierPath.FillRect (new CGRect (0, 0, width, timeHeight));

			// Centres the text in the bar: a 14-point-high string gets y = (20 - 14) / 2 = 3.
			timeText.DrawAtPoint ((new CGPoint (xSPace, (timeHeight - timeText.StringSize (attr).Height) / 2)).ToInt (), attr);

			storyIcon.DrawInRect ((new CGRect ((width - storyIconSize.Width - xSPace), (timeHeight - storyIconSize.Height) / 2, storyIconSize.Width, storyIconSize.Height)).ToInt (), new CGRect (CGPoint.Empty, storyIconSize), NSCompositingOperation.SourceOver, 1f);

			mark.UnlockFocus ();

			// These are disposed only after UnlockFocus, because drawing into the mark needs them.
			attr.Dispose ();
			storyIcon.Dispose ();
			return mark;
		}
	}

	public class tbSlideshowDataSource : IKSlideshowDataSource
	{
		List<tbImageBrowserItem> _items;
		AirFileAdapter _fileAdapter;
		public SlideshowDataSourceRefresh Refresh;

		public tbSlideshowDataSource()
		{
			this._items = new List<tbImageBrowserItem>();
		}

		/// <summary>
		/// The list is kept by reference, so items added to it later are counted by ItemCount.
		/// </summary>
		public tbSlideshowDataSource(AirFileAdapter fileAdapter,List<tbImageBrowserItem> images):this()
		{
			this._items = images;
			this._fileAdapter = fileAdapter;
		}
		public override nint ItemCount
		{
			get{ return _items.Count;}
		}
		/// <summary>
		/// Answers with a preview file path as an NSString, or an empty NSString when no file
		/// exists or anything throws, including a bad index. IsLoad is set before DownloadPhoto and
		/// reset to null if the file is still absent right after the call, so the next request
		/// tries again.
		/// </summary>
		public override NSObject GetItemAt(nint index)
		{
			try {
                tbImageBrowserItem item = _items[(int)index];
                var photoItem = item.PhotoItem;
                var tempImage = Path.Combine(SeldeVia.Folder.PhotoPrevViewCacheFolder, photoItem.TempFileName);
                var path = photoItem.FullName;

                if (File.Exists(tempImage) == false)
                {
                    if (photoItem.IsLoad == null)
                    {
                        photoItem.IsLoad = true;
                        _fileAdapter.DownloadPhoto(item, tempImage);
                        if (File.Exists(tempImage) == false)
                            photoItem.IsLoad = null;
                    }
				}
                if (String.IsNullOrEmpty(tempImage) == false && File.Exists(tempImage))
                {
                    return new NSString(tempImage);
				}
				return new NSString("");
			} catch (Exception ex) {
				System.Console.WriteLine ("tbSlideshowDataSource.GetItemAt.ex="+ ex.Message);
			}

			return new NSString ("");
		}

	}

	/// <summary>
	/// All three constructors run Initialize, which does nothing.
	/// </summary>
	[Register("CallRecord")]
	public class CallRecord : NSView
	{
		#region Constructors

		public CallRecord ()
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		public CallRecord (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public CallRecord (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		void ReleaseDesignerOutlets()
		{
		}
	}
}
