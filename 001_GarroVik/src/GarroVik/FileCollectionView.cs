/*
 * Shows AirFileNode objects as tiles with rubber-band selection. MouseDown records the start point
 * and decides between click selection and band selection. MouseDragged moves the end point,
 * scrolls, and selects items under the band, DrawRect fills the band, and MouseUp clears it. These
 * handlers share _ptMouseDown, _ptMouseMove, _canSelection and IsMouseDown.
 * NewItemForRepresentedObject binds each new tile to its node, forwards its events, lays out the
 * label and starts a background thumbnail download for image files.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using System.IO;
using SeldeVia;

namespace GarroVik
{
	[Register("FileCollectionView")]
	public class FileCollectionView : NSCollectionView
	{
		public event EventHandler ItemActivated;

		public event EventHandler ItemDoubleClick;

		/// <summary>
		/// Set by MouseDown and cleared by MouseUp; DrawRect draws the band only while it is true.
		/// </summary>
		public bool IsMouseDown;

		private CGPoint _ptMouseDown = CGPoint.Empty;

		private CGPoint _ptMouseMove = CGPoint.Empty;

		/// <summary>
		/// True only when the press started outside every subview's inset frame; it gates band
		/// dragging and the point reset in MouseUp.
		/// </summary>
		bool _canSelection;

		private NSTrackingArea TrackingArea
		{
			get
			{
				// Built lazily over the current Bounds, so setting it to null makes the next read
				// rebuild it at the new size.
				if (_trackingArea == null)
					_trackingArea = new NSTrackingArea(
					this.Bounds,
					NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved,
					this,
					null);
				return _trackingArea;
			}
			set
			{
				_trackingArea = value;
			}
		}
		NSTrackingArea _trackingArea;
		void ReleaseDesignerOutlets()
		{
		}

		public FileCollectionView()
		{
		}

		public FileCollectionView(IntPtr handle)
			: base(handle)
		{
		}

		#region Events
		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			// Removing the old area, nulling it and adding the rebuilt one keeps mouse tracking
			// matched to the view's current bounds after a resize.
			this.RemoveTrackingArea(TrackingArea);
			TrackingArea = null;
			this.AddTrackingArea(TrackingArea);
		}

		public override void MouseDragged(NSEvent theEvent)
		{
			base.MouseDragged(theEvent);
			if (!_canSelection)
				return;
			_ptMouseMove = this.ConvertPointFromView(theEvent.LocationInWindow, null);
			this.NeedsDisplay = true;
			var rect = this.VisibleRect();
			// Scrolls when the pointer goes past either Y edge of the visible rect. With Y 100 and
			// height 300, a pointer at Y 450 makes the strip from 400 to 450 visible.
			if (_ptMouseMove.Y > (rect.Top + rect.Height))
			{
				this.ScrollRectToVisible(new CGRect(0, rect.Top + rect.Height, rect.Width, _ptMouseMove.Y - (rect.Top + rect.Height)));
			}
			else if (_ptMouseMove.Y < rect.Top)
			{
				this.ScrollRectToVisible(new CGRect(0, _ptMouseMove.Y, rect.Width, rect.Top - _ptMouseMove.Y));
			}
			var flagRect = getRectbyPoint(_ptMouseDown, _ptMouseMove);
			foreach (var item in this.Subviews)
			{
				if (item.GetType().IsEqualOrSubclassOf<FileCollectionItemView>())
				{
					var itemView = item as FileCollectionItemView;
					// Items shrink by 10 on each side, so the band must reach inside an item to
					// select it; a 100x120 frame becomes 80x100.
					var rt = CGRect.Inflate(item.Frame, -10, -10);
					// Every item is recomputed on every drag, so items the band leaves are
					// deselected again.
					if (flagRect.IntersectsWith(rt))
					{
						itemView.IsSelected = true;
					}
					else
					{
						itemView.IsSelected = false;
					}
				}
			}
		}

		public override void MouseUp(NSEvent theEvent)
		{
			IsMouseDown = false;
			if (_canSelection)
			{
				_ptMouseDown = CGPoint.Empty;
				_ptMouseMove = CGPoint.Empty;
				this.NeedsDisplay = true;
			}
			base.MouseUp(theEvent);

		}

		public override void MouseDown(NSEvent theEvent)
		{

			_ptMouseDown = this.ConvertPointFromView(theEvent.LocationInWindow, null);
			_ptMouseMove = this.ConvertPointFromView(theEvent.LocationInWindow, null);

			IsMouseDown = true;
			_canSelection = true;
			// A press inside any subview's inset frame, not just a tile's, turns off band
			// selection.
			foreach (var item in this.Subviews)
			{
				var rect = CGRect.Inflate(item.Frame, -10, -10);
				if (rect.Contains(_ptMouseDown))
				{
					_canSelection = false;
					break;
				}
			}

			if (_canSelection)
			{
				foreach (var item in this.Subviews)
				{
					if (item.GetType().IsEqualOrSubclassOf<FileCollectionItemView>())
					{
						var itemView = (item as FileCollectionItemView);
						itemView.IsSelected = false;
					}
				}
			}
			else
			{
				// Builds the union of the selected tiles' frames. A press inside it keeps the
				// current selection, which includes gaps between selected tiles. A press outside
				// it selects only the tile under the pointer.
				var rect = CGRect.Empty;
				foreach (var item in this.Subviews)
				{
					if (item.GetType().IsEqualOrSubclassOf<FileCollectionItemView>())
					{

						var cv = item as FileCollectionItemView;
						var _rect = item.Frame;
						if (cv.IsSelected)
						{
							if (!rect.IsEmpty)
							{
								rect = rect.UnionWith(_rect);
							}
							else
							{
								rect = _rect;
							}
						}
					}
				}
				if (!rect.Contains(_ptMouseDown))
				{
					foreach (var item in this.Subviews)
					{
						var cv = item as FileCollectionItemView;
						if (item.Frame.Contains(_ptMouseDown))
						{
							cv.IsSelected = true;
						}
						else
						{
							cv.IsSelected = false;
						}
					}
				}
			}
		}


		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);
			if (IsMouseDown)
			{
				// CGPoint.IsEmpty is true at (0,0), so when both points sit at the origin nothing
				// is drawn.
				if (!_ptMouseDown.IsEmpty || !_ptMouseMove.IsEmpty)
				{
					ThemeColor.ControlHighlight.Set();
					NSGraphics.RectFill(getRectbyPoint(_ptMouseMove, _ptMouseDown));
				}
			}
		}
		#endregion

		/// <summary>
		/// Turns two corners into a rectangle with the smaller coordinates as origin and a positive
		/// size. For example, (50,80) and (20,30) give x 20, y 30, width 30, height 50, so argument
		/// order does not matter.
		/// </summary>
		private CGRect getRectbyPoint(CGPoint pt1, CGPoint pt2)
		{

			nfloat ay = 0, aWidth = 0, aHeight = 0;
			var x = pt1.X > pt2.X ? pt2.X : pt1.X;
			ay = pt1.Y > pt2.Y ? pt2.Y : pt1.Y;
			aWidth = pt1.X > pt2.X ? pt1.X - pt2.X : pt2.X - pt1.X;
			aHeight = pt1.Y > pt2.Y ? pt1.Y - pt2.Y : pt2.Y - pt1.Y;

			return new CGRect(x, ay, aWidth, aHeight);
		}



		public override NSCollectionViewItem NewItemForRepresentedObject(NSObject obj)
		{
			var viewItem = base.NewItemForRepresentedObject(obj);
			if (viewItem != null && obj.GetType().IsEqualOrSubclassOf<AirFileNode>())
			{
				var fileNode = obj as AirFileNode;
				if (viewItem.View.GetType().IsEqualOrSubclassOf<FileCollectionItemView>())
				{
					var CollectionItemView = viewItem.View.ToObject<FileCollectionItemView>();
					CollectionItemView.FileNode = fileNode;
					// Removing each handler before adding it keeps a reused view from firing the
					// same handler twice.
					CollectionItemView.Activated -= ItemActivated;
					CollectionItemView.Activated += ItemActivated;

					CollectionItemView.DoubleClick -= ItemDoubleClick;
					CollectionItemView.DoubleClick += ItemDoubleClick;
				}



				viewItem.ImageView.Image = fileNode.ThumbnailImage ?? fileNode.DisplayIcon;
				viewItem.TextField.StringValue = fileNode.Name;

				var txtFiled = viewItem.TextField;
				var frame = txtFiled.Frame;
				// The label may be at most the tile width minus 20. A 120-wide tile allows 100, so
				// text that sizes to 140 is cut back to 100 using the height read before
				// SizeToFit.
				frame.Width = viewItem.View.Frame.Width - 20;
				txtFiled.SizeToFit();
				if (txtFiled.Frame.Width > frame.Width)
					txtFiled.SetFrameSize(frame.Size);

				frame = txtFiled.Frame;
				// Centers the label horizontally; with a tile 120 wide and a label 100 wide, the
				// label starts at x 10.
				txtFiled.SetFrameOrigin(new CGPoint((viewItem.View.Frame.Width - frame.Width) / 2, frame.Top).ToInt());

				Console.WriteLine(viewItem.View.Hidden);



				if (fileNode != null && fileNode.Adapter != null && fileNode.IsImageType)
				{
					var strtempfile = Path.Combine(Folder.PhotoThumbnailCacheFolder, fileNode.GetThumbnailTempFile(fileNode.Adapter.Device.Status));


					// IsLoadThumbnailImage is null until a download is requested and true once one
					// is. A download starts only when there is no valid thumbnail and none has
					// been requested yet.
					if (!fileNode.ThumbnailImage.IsValid() && !fileNode.IsLoadThumbnailImage.HasValue)
					{
						fileNode.IsLoadThumbnailImage = true;
						ThreadManager.Shares.Start("PreviewViewController.Refresh", () =>
													{
														fileNode.Adapter.DownloadThumbnail(fileNode, strtempfile, (sender, e) =>
														 {
															 // A network error resets the flag to null, so a
															 // later item creation for this node tries the
															 // download again.
															 if (e.State == AirCloudStateEnum.NetWorkError)
																 fileNode.IsLoadThumbnailImage = null;
														 	if (File.Exists(e.DestFile)) {
															// The image is loaded and assigned on the main
															// thread because it updates a view.
															BeginInvokeOnMainThread(() =>
															 {
																 try
																 {
																	 fileNode.ThumbnailImage = NSImage_Extension.ToImage(e.DestFile);
																	 // An image that fails IsValid is dropped to null, so
																	 // the tile keeps its current image.
																	 if (!fileNode.ThumbnailImage.IsValid())
																	 {
																		 fileNode.ThumbnailImage = null;
																	 }
																	 if (fileNode.ThumbnailImage != null && fileNode != null && fileNode.CompareTo(fileNode))
																	 {
																		 viewItem.ImageView.Image = fileNode.ThumbnailImage;
																	 }
																 }
																 catch (System.Exception ex)
																 {
																	 Console.WriteLine("GetFileThumbnail->{0},File={1}", ex.ToString(), e.DestFile);
																 }
															 });
														 }
														 });
													}, null);
					}
					else if (fileNode.ThumbnailImage.IsValid())
					{
						viewItem.ImageView.Image = fileNode.ThumbnailImage;

					}

				}
			}
			return viewItem;
		}
	}
}
