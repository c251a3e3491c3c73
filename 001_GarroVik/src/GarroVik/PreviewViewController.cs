/*
 * Shows one file node in a preview pane: its icon, name, size and modified date. Refresh keeps the
 * latest non-null node and device in _fileNode and _device and fills the outlets from them. For
 * image files it shows a cached thumbnail, or starts a background download whose callback swaps
 * the icon on the main thread, but only if the same node is still on display. AwakeFromNib sets
 * the localized titles and subscribes to the view's Resize event. Each resize then runs
 * getAllHeight to size the icon and name label, resizeView to size the pane, and resizelblName to
 * stack the parts.
 */
using System;
using System.IO;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    #region PreviewViewController
    [Register("PreviewViewController")]
    public class PreviewViewController : NSViewController
    {
        /// <summary>
        /// Vertical gap in points between stacked parts in resizelblName; getAllHeight adds the
        /// same gap three times as the literal 8.
        /// </summary>
        const float _intervalSpace = 8;

        /// <summary>
        /// Last non-null node passed to Refresh. The parameterless Refresh reuses it, and thumbnail
        /// callbacks compare against it to find out whether their result is stale.
        /// </summary>
        AirFileNode _fileNode;

        AirDevice _device;

        #region Constructors
        public PreviewViewController(IntPtr handle) : base(handle) { Initialize(); }

        [Export("initWithCoder:")]
        public PreviewViewController(NSCoder coder) : base(coder) { Initialize(); }

        public PreviewViewController() : base("PreviewView", NSBundle.MainBundle) { Initialize(); }

        void Initialize()
        { }
        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            try
            {
                // The localized string holds pipe-separated column titles, with index 1 for
                // modified and index 2 for size. They replace the nib text only when at least
                // three parts exist.
                var columnTitles = ("File_Outline_Table_Title").LocalString().Split('|');
                if (columnTitles.Length >= 3)
                {
                    lblSizeTitle.StringValue = columnTitles[2] + ":";
                    lblModifiedTitle.StringValue = columnTitles[1] + ":";
                }
                
                lblSizeTitle.TextColor = ThemeColor.GrayTextColor;
                lblModifiedTitle.TextColor = ThemeColor.GrayTextColor;
                lblName.Selectable = true;
                lblSize.Selectable = true;
                lblModified.Selectable = true;

                // On each resize, the content height is measured at the superview's width, then
                // the pane is resized and its parts restacked. Nothing happens while the view has
                // no superview.
                View.Resize += (sender, e) => {
                    try
                    {
                        if (View.Superview != null)
                        {
                            var y = getAllHeight(View.Superview.Frame.Width);
                            resizeView(View.Superview.Frame.Width, y);                            
                            resizelblName();
                        }
                    }
                    catch (Exception ex) {
                        Log.Warning(ex, "PrevviewViewController.View.Resize");
                    }
                };
                // Applies any node and device given to Refresh before the nib woke, when the null
                // outlet checks skipped the filling.
                Refresh(_fileNode,_device);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PreviewViewController.AwakeFromNib");
            }
        }

        /// <summary>
        /// Typed access to the root view; the cast throws InvalidCastException if the nib's view is
        /// not a PreviewView.
        /// </summary>
        new public PreviewView View { get { return (PreviewView)base.View; } }


        /// <summary>
        /// Stacks the parts by increasing y. viewInfo is centred horizontally at y 0, the name
        /// label sits 8 above viewInfo, and the icon is centred 8 above the name. Example: viewInfo
        /// 60 tall and name 20 tall put the name at y 68 and the icon at 68+20+8 = 96.
        /// </summary>
        void resizelblName()
        {
            if (viewInfo != null)
            {
                viewInfo.SetFrameOrigin(new CGPoint((View.Frame.Width - viewInfo.Frame.Width) / 2,0).ToInt());
            }
            if (lblName != null)
            {
                lblName.SetFrameOrigin(new CGPoint(lblName.Frame.X, viewInfo.Frame.Height + _intervalSpace));
            }
            if (imgIcon != null)
            {
                imgIcon.SetFrameOrigin(new CGPoint((View.Frame.Width - imgIcon.Frame.Width) / 2, lblName.Frame.Y+lblName.Frame.Height+ _intervalSpace).ToInt());
            }            
        }

        nfloat getAllHeight(nfloat superviewWidth)
        {            
            
            // The icon is a square. Its edge is the image's pixel width, or superview width minus
            // 16 when there is no image, clamped to width minus 16 if wider. Example: with
            // superview 300, a 1024-pixel image gives 284 and a 200-pixel image stays 200.
            var imageW = imgIcon.Image == null ? superviewWidth - 16 : (nfloat)imgIcon.Image.CGImage.Width;
            if (superviewWidth < imageW)
            {
                imageW = superviewWidth - 16;
            }
            imgIcon.SetFrameSize(new CoreGraphics.CGSize(imageW, imageW));

            // Measures the name wrapped at the label's current width, with a 200-point height
            // limit, then adds 2 points of padding.
            var fitSize = lblName.Cell.CellSizeForBounds(new CGRect(0, 0, lblName.Frame.Size.Width, 200));
            lblName.SetFrameSize(new CGSize(lblName.Frame.Width, fitSize.Height + 2));

            // Total height is three 8-point gaps plus icon, name and info heights, e.g. 24 + 284 +
            // 22 + 60 = 390.
            return 8 * 3 + imgIcon.Frame.Height + lblName.Frame.Height + viewInfo.Frame.Height;
        }

        void resizeView(nfloat width,nfloat height)
        {            
            var size = new CoreGraphics.CGSize(width, height);            
            View.SetFrameSize(size);
        }

        public void Refresh()
        {
            Refresh(_fileNode, _device);
        }

        /// <summary>
        /// Null arguments never clear the stored node or device; they only leave the previous one
        /// in place.
        /// </summary>
        public void Refresh(AirFileNode fileNode,AirDevice device)
        {
            if (fileNode != null)
            {
                _fileNode = fileNode;
            }

            if (device != null)
            {
                _device = device;
            }

            try
            {
                // Nothing is shown until both a node and a device are known.
                if (_fileNode != null && _device != null)
                {
                    if (imgIcon != null)
                    {
                        imgIcon.Image = _fileNode.DisplayIcon;
                    }
                    if (lblName != null)
                    {
                        lblName.StringValue = _fileNode.Name;
                    }
                    if (lblSize != null)
                    {
                        lblSize.StringValue = FileHelper.FormatFileSize(_fileNode.Size);
                    }
                    if (lblModified != null)
                    {
                        lblModified.StringValue = _fileNode.ModifiedDate.FormatDateTime();
                    }          

                    // Points the parameters at the node now shown, so the closures below capture
                    // it rather than reading _fileNode, which a later Refresh may replace.
                    fileNode = _fileNode;
                    device = _device;
                    //图片获取缩略图
                    if (fileNode.IsImageType)
                    {
                        // With no adapter for the device, the plain DisplayIcon set above stays.
                        var fileAdapter = AirFileManager.Shares.GetItem(device);
                        if (fileAdapter == null)
                            return;

                        var strtempfile = Path.Combine(Folder.PhotoThumbnailCacheFolder, fileNode.GetThumbnailTempFile(fileAdapter.Device.Status));
                        // A download starts only when there is no valid thumbnail, no earlier
                        // attempt (IsLoadThumbnailImage still null) and the device is linked. The
                        // flag is set before starting, so repeated Refresh calls don't start
                        // duplicates.
                        if (!fileNode.ThumbnailImage.IsValid())
                        {
                            if (!fileNode.IsLoadThumbnailImage.HasValue && fileAdapter.Device.IsLinked)
                            {
                                fileNode.IsLoadThumbnailImage = true;
                                ThreadManager.Shares.Start("PreviewViewController.Refresh", delegate
                                {
                                    fileAdapter.DownloadThumbnail(fileNode, strtempfile, delegate (NSObject sender, AirFileOperateArgs e)
                                    {
                                        // A network error resets the flag to null so a later
                                        // Refresh may retry. Any other outcome leaves it true, and
                                        // no further download starts.
                                        if (e.State == AirCloudStateEnum.NetWorkError)
                                        {
                                            fileNode.IsLoadThumbnailImage = null;
                                        }

                                        this.BeginInvokeOnMainThread(() =>
                                        {

                                            // The downloaded file is decoded; an image that fails
                                            // IsValid is dropped to null and not shown.
                                            if (File.Exists(e.DestFile))
                                            {
                                                try
                                                {

                                                    var img = NSImage_Extension.ToImage(e.DestFile, true);
                                                    fileNode.ThumbnailImage = img;
                                                    if (!fileNode.ThumbnailImage.IsValid())
                                                    {
                                                        fileNode.ThumbnailImage = null;
                                                    }
                                                    if (fileNode.ThumbnailImage != null && _fileNode != null)
                                                    {
                                                        // Applied only if the pane still shows this node,
                                                        // since the user may have picked another file while
                                                        // the download ran.
                                                        if (_fileNode.CompareTo(fileNode))
                                                        {
                                                            if (imgIcon != null)
                                                            {
                                                                // A non-zero Orientation is undone by rotating the
                                                                // thumbnail by its negative.
                                                                if (fileNode.Orientation != 0)
                                                                {
                                                                    imgIcon.Image = ImageHelper.GetRotateImage(fileNode.ThumbnailImage, -1 * fileNode.Orientation);
                                                                }
                                                                else
                                                                {
                                                                    imgIcon.Image = fileNode.ThumbnailImage;
                                                                }
                                                            }
                                                        }
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine("GetFileThumbnail->{0},File={1}", ex.ToString(), e.DestFile);
                                                }
                                                finally
                                                {
                                                    // Restacks the parts even when decoding threw.
                                                    resizelblName();
                                                }
                                            }
                                            else {
                                                // The download produced no file, so the icon falls
                                                // back to DisplayIcon if the node is still on
                                                // display.
                                                if (_fileNode != null)
                                                {
                                                    if (_fileNode.CompareTo(fileNode))
                                                    {
                                                        if (imgIcon != null)
                                                        {
                                                            imgIcon.Image = fileNode.DisplayIcon;
                                                        }
                                                    }
                                                }
                                            }
                                        });
                                    });
                                });
                                // Skips the synchronous path below; the icon stays DisplayIcon
                                // until the callback runs.
                                return;
                            }

                        }

                        // Reached when a thumbnail already exists, or when no download was started
                        // (already tried, or device not linked). In the latter cases
                        // ThumbnailImage may be null, and DisplayIcon stays.
                        if (imgIcon != null && fileNode.ThumbnailImage != null)
                        {
                            if (fileNode.Orientation != 0)
                            {
                                imgIcon.Image = ImageHelper.GetRotateImage(fileNode.ThumbnailImage, -1 * fileNode.Orientation);
                            }
                            else
                            {
                                imgIcon.Image = fileNode.ThumbnailImage;
                            }
                        }                            
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PreviewViewController.Refresh");
            }
        }

        [Outlet]
        NSImageView imgIcon { get; set; }

        [Outlet]
        NSTextField lblModified { get; set; }

        [Outlet]
        NSTextField lblModifiedTitle { get; set; }

        [Outlet]
        NSTextField lblName { get; set; }

        [Outlet]
        NSTextField lblSize { get; set; }

        [Outlet]
        NSTextField lblSizeTitle { get; set; }

        [Outlet]
        NSView viewInfo { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and nulls the property, so later null checks skip
        /// it.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }

            if (lblModified != null)
            {
                lblModified.Dispose();
                lblModified = null;
            }

            if (lblName != null)
            {
                lblName.Dispose();
                lblName = null;
            }

            if (lblSize != null)
            {
                lblSize.Dispose();
                lblSize = null;
            }

            if (viewInfo != null)
            {
                viewInfo.Dispose();
                viewInfo = null;
            }

            if (lblSizeTitle != null)
            {
                lblSizeTitle.Dispose();
                lblSizeTitle = null;
            }

            if (lblModifiedTitle != null)
            {
                lblModifiedTitle.Dispose();
                lblModifiedTitle = null;
            }
        }
    }
    #endregion
}
