/*
 * Drives one row of a transfer list for a single TaskInfo, loaded from the TaskTransferView nib.
 * On wake it fills titles and controls from the task, wires the two buttons to the public
 * Activated and RetryActivated handlers, and calls Refresh. Refresh maps the task's Status,
 * together with its cloud, download, retry and directory flags, to one of three vertical label
 * layouts (changeView) and one of three action-button icon sets (changeImage). IsSelected recolors
 * the labels and progress bar, then calls Refresh again so the icons switch to their white
 * variants. The task must come from the TaskInfo constructor, because AwakeFromNib and Refresh
 * read it.
 */
using System;
using System.Linq;
using System.Text;
using Foundation;
using AppKit;
using CoreGraphics;
using Serilog;

namespace GarroVik
{
    [Register("TaskTransferViewController")]
    public class TaskTransferViewController : NSViewController, ICWindow
    {
        #region Event
        /// <summary>
        /// Raised from btnOperate's click, with the button as sender. It is a plain delegate field,
        /// so subscribers attach with += and a null value simply drops the click.
        /// </summary>
        public EventHandler Activated;
        /// <summary>
        /// Raised from btnReTry's click. The button is only visible for failed tasks whose
        /// AllowsRetry is true.
        /// </summary>
        public EventHandler RetryActivated;
        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public TaskTransferViewController(IntPtr handle) : base(handle)
        {
            // Leaves _taskInfo null. Only the TaskInfo constructor supplies the task that
            // AwakeFromNib and Refresh read.
            Initialize(null);
        }
		
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public TaskTransferViewController(NSCoder coder) : base(coder)
        {
            Initialize(null);
        }

        // Call to load from the XIB/NIB file
        public TaskTransferViewController(TaskInfo task)
            : base("TaskTransferView", NSBundle.MainBundle)
        {
            // Keeps the task before the nib is loaded, so it is already set when AwakeFromNib
            // runs.
            Initialize(task);
        }

        #endregion

        #region Declare

        [Outlet]
        NSButton btnOperate { get; set; }

        [Outlet]
        NSButton btnReTry { get; set; }

        [Outlet]
        NSImageView imgCloud { get; set; }

        [Outlet]
        NSImageView imgIcon { get; set; }

        [Outlet]
        tbProgressbarImageView imgProgress { get; set; }

        [Outlet]
        NSTextField lblCloud { get; set; }

        [Outlet]
        NSTextField lblSpeed { get; set; }

        [Outlet]
        NSTextField lblTitle { get; set; }

        [Outlet]
        NSTextField lblToDevice { get; set; }

        /// <summary>
        /// Disposes each connected outlet and nulls its reference. The null checks let it run more
        /// than once, or with outlets that were never connected.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (imgCloud != null)
            {
                imgCloud.Dispose();
                imgCloud = null;
            }
            if (btnOperate != null)
            {
                btnOperate.Dispose();
                btnOperate = null;
            }
            if (btnReTry != null)
            {
                btnReTry.Dispose();
                btnReTry = null;
            }
            if (imgIcon != null)
            {
                imgIcon.Dispose();
                imgIcon = null;
            }
            if (imgProgress != null)
            {
                imgProgress.Dispose();
                imgProgress = null;
            }
            if (lblCloud != null)
            {
                lblCloud.Dispose();
                lblCloud = null;
            }
            if (lblSpeed != null)
            {
                lblSpeed.Dispose();
                lblSpeed = null;
            }
            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }
            if (lblToDevice != null)
            {
                lblToDevice.Dispose();
                lblToDevice = null;
            }
        }

        private TaskInfo _taskInfo = null;
        private Boolean _isSelected = false;
        /// <summary>
        /// Grey used for the secondary labels while unselected. The title uses
        /// CommonSetting.BlackColor instead.
        /// </summary>
        private NSColor _textColor = ImageHelper.NSColorFromRgb(205, 205, 205);
        

        #endregion

        #region Properties

        public Boolean IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The flag is stored before any view work. If a later step throws, IsSelected
                // still reports the new value.
                _isSelected = value;

                try
                {
                    // Selected rows draw every label white. Unselected rows use black for the
                    // title and _textColor for the other three labels.
                    this.lblTitle.TextColor = value ? NSColor.White : CommonSetting.BlackColor;
                    this.lblCloud.TextColor = value ? NSColor.White : this._textColor;
                    this.lblSpeed.TextColor = value ? NSColor.White : this._textColor;
                    this.lblToDevice.TextColor = value ? NSColor.White : this._textColor;
                    if (value)
                    {
                        this.imgProgress.BackGroundColor = ImageHelper.NSColorFromRgb(71, 139, 193);
                        this.imgProgress.ProgressColor = ImageHelper.NSColorFromRgb(91, 204, 42);
                    }
                    else
                    {
                        this.imgProgress.BackGroundColor = ImageHelper.NSColorFromRgb(229, 229, 229);
                        this.imgProgress.ProgressColor = ImageHelper.NSColorFromRgb(81, 184, 36);
                    }
                    // Refresh reruns changeImage, which reads IsSelected to choose the white or
                    // the normal icon pair for btnOperate.
                    this.Refresh();
                }
                catch (Exception ex)
                {
                    // Any failure, for example outlets that are not yet connected, is only logged
                    // as a warning and not rethrown.
                    Log.Warning(ex, "TaskTransferViewController.isSelected");
                }
            }
        }

        #endregion

        #region Initializers
        private void Initialize(TaskInfo task)
        {
            _taskInfo = task;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Titles run before initControls. initControls ends in Refresh, and changeView
            // measures lblSpeed's current text. The Failed branch also expects btnReTry to already
            // hold its localized title.
            this.InitControlTitles(ICWindowEventArgs.Empty);
            initControls();
        }
        #endregion
        /// <summary>
        /// Builds an attribute dictionary holding only the font. StringSize uses it to measure how
        /// wide a string renders in a given control's font.
        /// </summary>
        private Foundation.NSMutableDictionary getTextAttrible(NSFont font)
        {
            NSMutableDictionary dict = new NSMutableDictionary();
            dict.SetValueForKey(font, NSStringAttributeKey.Font);
            return dict;
        }

        #region Send Action
        public void SendAction(string actionName, params object[] args)
        {
          
        }

        #endregion

        #region ICWindow
        /// <summary>
        /// The ICWindow notifications are left empty. A row changes only through Refresh and
        /// IsSelected.
        /// </summary>
        public void Deactivate(ICWindowEventArgs e){
        
        }
        public void Load(ICWindowEventArgs e){
        
        }
        public void Active(ICWindowEventArgs e){
        
        }
        public void Resize(ICWindowEventArgs e){
        
        }
        public string Url{get;set;}
        public string Identify{
            get{ return string.Empty;}
        }
        public AirDevice CurrentDevice {get;set;}
        public bool ShowPushFailedView
        {
            // Returns false when AppDelegate has no MCController; otherwise it passes through that
            // controller's flag.
            get { return AppDelegate.Share.MCController != null && AppDelegate.Share.MCController.ShowPushFailedView; }
        }

        public NSWindow Window { get { return View.Window; } }

        /// <summary>
        /// Null while the view is not in a window.
        /// </summary>
        public NSWindowController WindowController { get { return View.Window != null ? View.Window.WindowController : null; } }

        public NSViewController ViewController { get { return this; } }

        public void AddOwner(ICWindowEventArgs e)
        {
        }
        public void WhenClose(ICWindowEventArgs e){
        
        }
        public void Reload(ICWindowEventArgs e){
         
        }
        public void InitControlTitles(ICWindowEventArgs e){
            this.btnReTry.Title = ResourcesHelper.GetString("Common_Retry");
            // Sizes the button to its localized title. Refresh later overrides the width when it
            // places the button.
            this.btnReTry.SizeToFit();
            // Reads _taskInfo without a null check, so this needs a task from the TaskInfo
            // constructor.
            this.lblTitle.StringValue = _taskInfo.FileName;
            this.lblSpeed.StringValue = string.Empty;
            this.lblToDevice.StringValue = string.Empty;
            // This text stays on lblCloud until the Wait branch of Refresh replaces it. The
            // Completed layout for cloud uploads shows whatever lblCloud last held.
            this.lblCloud.StringValue = ResourcesHelper.GetString("Transfer_Upload_Available");
        }
        public TaskTransferView View{
            get{ return (TaskTransferView)base.View;}
        }
        #endregion

        private void initControls()
        {
            this.imgIcon.Image = this._taskInfo.Image;

            // These starting colors match the unselected branch of IsSelected, so a new row looks
            // the same as a deselected one.
            this.imgProgress.BackGroundColor = ImageHelper.NSColorFromRgb(229, 229, 229);
            this.imgProgress.ProgressColor = ImageHelper.NSColorFromRgb(81, 184, 36);

            // Each lambda reads the event field at click time, so handlers attached after wake are
            // still called.
            this.btnOperate.Activated += (sender, e) =>
            {
                if (Activated != null)
                {
                    Activated(sender,e);
                }
            };
            (this.btnReTry as tbButton).TextColor = ImageHelper.NSColorFromRgb(20, 125, 223);
            (this.btnReTry as tbButton).AllowHandCursor = true;
            this.btnReTry.Activated += (sender, e) =>
            {
                if (RetryActivated != null)
                {
                    RetryActivated(sender,e);
                }
            };

            this.imgCloud.Image = ResourcesHelper.GetImage("cloud.png");

            // The first layout and icons match the task status before the row is shown.
            this.Refresh();
        }

        #region Refresh
        /// <summary>
        /// Call this after the task changes; it reads only _taskInfo and IsSelected. Each branch
        /// sets lblSpeed before calling changeView, because layout 1 sizes lblToDevice from
        /// lblSpeed's current text.
        /// </summary>
        public void Refresh()
        {
            // Both resets run first so a retry button or cloud icon from an earlier status does
            // not linger. A status that matches no case gets only these two resets and keeps its
            // previous layout.
            this.btnReTry.Hidden = true;
            this.imgCloud.Hidden = !this._taskInfo.IsCloud;
            switch (this._taskInfo.Status)
            {
                case TaskStatusEnum.Completed:
                    // Only cloud uploads use layout 2, which keeps lblCloud visible. Cloud
                    // downloads and local transfers use the two-line layout 3.
                    if (this._taskInfo.IsCloud)
                    {
                        if (this._taskInfo.IsDownload)
                        {
                            this.changeView(3);
                        }
                        else
                        {
                            this.changeView(2);
                        }
                    }
                    else
                    {
                        this.changeView(3);
                    }
                    this.lblSpeed.StringValue = string.Empty;
                    // Produces text like "12 MB · to Phone", with the direction chosen by
                    // IsDownload. The size text comes from FileHelper.FormatFileSize.
                    this.lblToDevice.StringValue = string.Format("{0} · {1} {2}", FileHelper.FormatFileSize(this._taskInfo.FileSize), this._taskInfo.IsDownload ? "from" : "to", this._taskInfo.Device.Name);
                    this.changeImage(2);
                    break;
                case TaskStatusEnum.Failed:
                    this.lblSpeed.StringValue = string.Empty;
                    this.lblToDevice.StringValue = this._taskInfo.IsDownload ? ResourcesHelper.GetString("Transfer_Fail_Download") : ResourcesHelper.GetString("Transfer_Fail_Upload");
                    // The retry button is placed just after the rendered failure text. With
                    // lblToDevice at X 50 and text 100 wide, toDeviceWidth is 105 and the button
                    // lands at X 159.
                    if (this._taskInfo.AllowsRetry)
                    {
                        this.btnReTry.Hidden = false;
                        nfloat toDeviceWidth = new NSString(this.lblToDevice.StringValue).StringSize(getTextAttrible(this.lblToDevice.Font)).Width + 5;
                        this.btnReTry.SetFrameOrigin(new CGPoint(this.lblToDevice.Frame.X + toDeviceWidth + 4, this.btnReTry.Frame.Y));
                        // The button is set exactly as wide as its title text, replacing the width
                        // from SizeToFit.
                        nfloat retryWidth = new NSString(ResourcesHelper.GetString("Common_Retry")).StringSize(getTextAttrible(this.btnReTry.Font)).Width;
                        this.btnReTry.SetFrameSize(new CGSize(retryWidth, this.btnReTry.Frame.Height));
                    }
                    else if (_taskInfo.IsDirectory && _taskInfo.IsCloud)
                    {
                        // For cloud folders that cannot be retried, the failure text is replaced
                        // and the cloud icon is forced visible, even though imgCloud was already
                        // shown for cloud tasks.
                        this.lblToDevice.StringValue = ResourcesHelper.GetString("Transfer_Folder_Remote");
                        this.imgCloud.Hidden = false;
                    }
                    this.changeView(3);
                    this.changeImage(2);
                    break;
                case TaskStatusEnum.Wait:
                    this.lblSpeed.StringValue = string.Empty;
                    this.imgProgress.ProgressValue = 0;
                    // Cloud downloads that are still waiting show the three-line layout with the
                    // download icon. Every other waiting task shows the progress layout at 0 with
                    // the delete icon.
                    if (this._taskInfo.IsDownload && this._taskInfo.IsCloud)
                    {
                        this.lblToDevice.StringValue = FileHelper.FormatFileSize(this._taskInfo.FileSize) + " · from " + this._taskInfo.Device.Name;
                        // Compares the task's ExpireTime with the local DateTime.Now, so the label
                        // switches to expired only after that moment.
                        if (this._taskInfo.ExpireTime < DateTime.Now)
                        {
                            this.lblCloud.StringValue = ResourcesHelper.GetString("Transfer_Expired");
                        }
                        else
                        {
                            this.lblCloud.StringValue = ResourcesHelper.GetString("Transfer_Download_Available");
                        }
                        this.changeView(2);
                        this.changeImage(3);
                    }
                    else
                    {
                        this.lblToDevice.StringValue = ResourcesHelper.GetString("Transfer_Waiting");
                        this.changeView(1);
                        this.changeImage(1);
                    }
                    break;
                case TaskStatusEnum.Connecting:
                case TaskStatusEnum.SocketFailed:
                case TaskStatusEnum.LengthLimit:
                    // Cloud tasks keep whatever lblToDevice last showed. The three statuses share
                    // the progress layout with the delete icon.
                    if (!this._taskInfo.IsCloud)
                    {
                        this.lblToDevice.StringValue = ResourcesHelper.GetString("Transfer_Connecting");
                    }
                    this.lblSpeed.StringValue = string.Empty;
                    this.changeView(1);
                    this.changeImage(1);
                    break;
                case TaskStatusEnum.Start:
                    // Speed text and progress come straight from the task, so the caller refreshes
                    // the row each time those values change.
                    this.lblSpeed.StringValue = this._taskInfo.Speed;
                    this.lblToDevice.StringValue = FileHelper.FormatFileSize(this._taskInfo.FileSize) + (this._taskInfo.IsDownload ? " · from " : " · to ") + this._taskInfo.Device.Name;
                    this.imgProgress.ProgressValue = this._taskInfo.ProgressValue;
                    this.changeView(1);
                    this.changeImage(1);
                    break;
                // Cancel, Refused and CancelledByOther differ only in their message. Each uses the
                // two-line layout with the "more" icon.
                case TaskStatusEnum.Cancel:
                    this.lblToDevice.StringValue = ResourcesHelper.GetString("Transfer_Cancelled");
                    this.lblSpeed.StringValue = string.Empty;
                    this.changeView(3);
                    this.changeImage(2);
                    break;
                case TaskStatusEnum.Refused:
                    this.lblToDevice.StringValue = ResourcesHelper.GetString("Transfer_Nearby_Refused");
                    this.lblSpeed.StringValue = string.Empty;
                    this.changeView(3);
                    this.changeImage(2);
                    break;
                case TaskStatusEnum.CancelledByOther:
                    this.lblToDevice.StringValue = ResourcesHelper.GetString("Transfer_Nearby_Canceled");
                    this.lblSpeed.StringValue = string.Empty;
                    this.changeView(3);
                    this.changeImage(2);
                    break;
            }
        }

        /// <summary>
        /// Moves a view vertically and keeps its X.
        /// </summary>
        private void setViewOriginY(NSView view, nfloat y)
        {
            view.SetFrameOrigin(new CGPoint(view.Frame.X, y));
        }

        /// <summary>
        /// State 1 gives delete icons, 2 gives "more" icons and 3 gives download icons. Selected
        /// rows use the white image for both normal and alternate images; unselected rows use the
        /// "-h" image as the alternate. Other values leave the button unchanged.
        /// </summary>
        private void changeImage(int state)
        {
            switch (state)
            {
                case 1:
                    if (this.IsSelected)
                    {
                        this.btnOperate.Image = ResourcesHelper.GetImage("icon_delete-w.png");
                        this.btnOperate.AlternateImage = ResourcesHelper.GetImage("icon_delete-w.png");
                    }
                    else
                    {
                        this.btnOperate.Image = ResourcesHelper.GetImage("icon_delete.png");
                        this.btnOperate.AlternateImage = ResourcesHelper.GetImage("icon_delete-h.png");
                    }
                    break;
                case 2:
                    if (this.IsSelected)
                    {
                        this.btnOperate.Image = ResourcesHelper.GetImage("icon_more-w.png");
                        this.btnOperate.AlternateImage = ResourcesHelper.GetImage("icon_more-w.png");

                    }
                    else
                    {
                        this.btnOperate.Image = ResourcesHelper.GetImage("icon_more.png");
                        this.btnOperate.AlternateImage = ResourcesHelper.GetImage("icon_more-h.png");
                    }
                    break;
                case 3:
                    if (this.IsSelected)
                    {
                        this.btnOperate.Image = ResourcesHelper.GetImage("icon_download-w.png");
                        this.btnOperate.AlternateImage = ResourcesHelper.GetImage("icon_download-w.png");

                    }
                    else
                    {
                        this.btnOperate.Image = ResourcesHelper.GetImage("icon_download.png");
                        this.btnOperate.AlternateImage = ResourcesHelper.GetImage("icon_download-h.png");
                    }
                    break;
            }
        }

        /// <summary>
        /// Centers a vertical stack of controls in the row's bounds height. Each state stacks them
        /// in increasing y, with the title at the highest y, and hides the controls that state does
        /// not use.
        /// </summary>
        private void changeView(int state)
        {
            nfloat height = this.View.Bounds.Height;
            nfloat titleHeight = this.lblTitle.Frame.Height;
            // Gap in points between stacked rows. It is doubled where two gaps fall between
            // controls.
            nfloat blankHeight = 2;
            nfloat y = 0;
            switch (state)
            {
                case 1:
                    nfloat progressHeight = this.imgProgress.Frame.Height;
                    // Progress layout. For a height of 60, titleHeight 17 and progressHeight 4, y
                    // is (60-34-4-4)/2 = 9. The bar sits at 9, lblToDevice and lblSpeed at 15, and
                    // the title at 34.
                    y = (height - titleHeight * 2 - progressHeight - blankHeight * 2) / 2;
                    this.setViewOriginY(this.imgProgress, y);
                    this.setViewOriginY(this.lblToDevice, y + progressHeight + blankHeight);
                    this.setViewOriginY(this.lblSpeed, y + progressHeight + blankHeight);
                    this.setViewOriginY(this.lblTitle, y + progressHeight + titleHeight + blankHeight * 2);
                    nfloat speedWidth = new NSString(this.lblSpeed.StringValue).StringSize(getTextAttrible(this.lblSpeed.Font)).Width;
                    // lblToDevice shares a row with lblSpeed, so it gets the title width minus the
                    // speed text width minus 3, keeping the two labels from overlapping.
                    this.lblToDevice.SetFrameSize(new CGSize(this.lblTitle.Frame.Width - speedWidth - 3, this.lblToDevice.Frame.Height));
                    this.lblSpeed.Hidden = false;
                    this.lblCloud.Hidden = true;
                    this.imgProgress.Hidden = false;
                    break;
                case 2:
                    // Three-line layout with no gap between lblCloud and lblToDevice. With height
                    // 60 and titleHeight 17, y is (60-51-4)/2 = 2.5, giving rows at 2.5, 19.5 and
                    // 40.5.
                    y = (height - titleHeight * 3 - blankHeight * 2) / 2;
                    this.setViewOriginY(this.lblCloud, y);
                    this.setViewOriginY(this.lblToDevice, y + titleHeight);
                    this.setViewOriginY(this.lblTitle, y + titleHeight * 2 + blankHeight * 2);
                    this.lblToDevice.SetFrameSize(this.lblTitle.Frame.Size);
                    this.lblSpeed.Hidden = true;
                    this.lblCloud.Hidden = false;
                    this.imgProgress.Hidden = true;
                    break;
                case 3:
                    // Two-line layout. With height 60 and titleHeight 17, y is (60-34-2)/2 = 12,
                    // so lblToDevice sits at 12 and the title at 31.
                    y = (height - titleHeight * 2 - blankHeight) / 2;
                    this.setViewOriginY(this.lblToDevice, y);
                    this.setViewOriginY(this.lblTitle, y + titleHeight + blankHeight);
                    // lblToDevice takes the full title width back, undoing the narrower size from
                    // the progress layout.
                    this.lblToDevice.SetFrameSize(this.lblTitle.Frame.Size);
                    this.lblSpeed.Hidden = true;
                    this.lblCloud.Hidden = true;
                    this.imgProgress.Hidden = true;
                    break;
            }
        }
        #endregion
    }
}
