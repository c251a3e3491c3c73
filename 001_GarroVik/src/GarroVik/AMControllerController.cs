/*
 * A macOS view controller that lists the user's devices in a left table and shows a panel for the
 * selected device on the right, with a rotating banner above the list. Reload builds the row list
 * from a few fixed placeholder rows plus the socket's devices and wraps it in a new data source. A
 * selection change sets CurrentDevice and then the DisplayStatus setter. That setter picks the
 * right-hand view, creating per-device sub-controllers that are cached in _subViews by device ID
 * and switched with activateSubView. Socket callbacks and EventBus events are moved onto the main
 * thread and refresh single rows, change the selection or start the non-root panel. AwakeFromNib
 * must run first, since it registers for events, installs the table delegate and requests banner
 * data; WhenClose undoes this.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.IO;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
    public partial class AMControllerController : NSViewController, ICWindow
    {
        /// <summary>
        /// Table data source built by Reload. Each Reload disposes the old one and builds a new
        /// one, and it stays null until the first Reload.
        /// </summary>
        TBTableViewDataSourceForDevices _dsDevices = null;
        /// <summary>
        /// Snapshot of the user's banner configs, taken by loadAdvertising(). _advertisingIdx
        /// indexes into it and imgAdv_Activated searches it. WhenClose clears it and sets it to
        /// null.
        /// </summary>
        List<AirStoreConfig> _advertisingConfigs = null;
        AirSocket _socket = null;
        /// <summary>
        /// Index of the banner shown last. It is written in the finally block of
        /// loadAdvertising(int, string), so the next step starts from whatever index was last
        /// tried.
        /// </summary>
        int _advertisingIdx = 0;
        /// <summary>
        /// Number of banner configs at the last load. Above zero the banner area is shown, above
        /// one the rotation timer runs, and the hover arrows are shown only when it is above one.
        /// </summary>
        int _advertisingCount = 0;
        /// <summary>
        /// Repeating rotation timer. It is invalidated before every replacement and in WhenClose,
        /// so no more than one of these timers stays scheduled.
        /// </summary>
        NSTimer _tmrAdvertising = null;
        /// <summary>
        /// Device that was selected before the most recent selection change. doLogin uses it to put
        /// the selection back when the sign-in alert is dismissed without signing in.
        /// </summary>
        AirDevice _oldDevice = null;
        /// <summary>
        /// Right-hand sub-controllers keyed by device ID, or "#nonroot#" for the non-root panel.
        /// DisplayStatus and the UseNonRoot callback create them lazily. Device removal and
        /// unbinding drop them, and WhenClose closes them all.
        /// </summary>
        Dictionary<string, ICWindow> _subViews = new Dictionary<string, ICWindow>();
        /// <summary>
        /// Stays true until the first Active call. While it is true, Resize installs the split-view
        /// delegate and Reload does not call Active.
        /// </summary>
        bool _isFirstLoad = true;

        // Called when created from unmanaged code
        public AMControllerController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public AMControllerController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public AMControllerController(AirSocket socket) : base("AMController", NSBundle.MainBundle)
        {
            // Removing the handler before adding it keeps it attached only once. Delegates built
            // from the same method and target compare equal, so the removal matches an earlier
            // subscription.
            this._socket = socket;
            if (this._socket != null) {
                this._socket.CallBack -= new EventHandler<AirEventArgs>(airSocket_CallBack);
                this._socket.CallBack += new EventHandler<AirEventArgs>(airSocket_CallBack);
            }
            Initialize();
        }

        private void Initialize()
        {
        }

        #region override NSViewController
        /// <summary>
        /// Fills the SOS labels and the input placeholder with localized text and theme colors.
        /// AwakeFromNib calls it before initControls.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            lblSOSExplain.StringValue = "AirMirror_SOS_Explain".LocalString();
            lblSOSTitle.StringValue = "AirMirror_SOS_Title".LocalString();

            lblSOSExplain.TextColor = ThemeColor.BlackTextColor;
            lblSOSTitle.TextColor = ThemeColor.BlackTextColor;

            txtSharingInputCode.Cell.PlaceholderString = "AirMirror_InputSOSCode_PlaceHolder".LocalString();
        }

        public NSWindowController WindowController { get { return null; } }
        public NSViewController ViewController { get { return null; } }
        /// <summary>
        /// Lays out the split view, banner, device list and empty-state image from the superview's
        /// frame. It returns early while the view has no superview, because every frame here is
        /// derived from it. e.Downward passes back to the caller whether the push-failed bar is
        /// showing.
        /// </summary>
        public void Resize(ICWindowEventArgs e)
        {
            try {
                if (View.Superview == null) {
                    return;
                }
                e.Downward = this.ShowPushFailedView;
                CGRect cgSize = View.Superview.Frame;
                int downwardAdd = this.ShowPushFailedView ? AirConfig.Share.MCPushFailedViewHeight : 0;
                // The split view fills the superview exactly, starting at its origin.
                contactSplitView.Frame = new CGRect(CGPoint.Empty, cgSize.Size);
                if (_socket != null) {
                    int userDevicesCount = _socket.DeviceCount;
                    // The split delegate and its handlers are created only on a first load.
                    // Running this on every resize would attach another DidResize handler each
                    // time.
                    if (_isFirstLoad || e.IsFirstLoad) {
                        TBSplitViewDelegate del = new TBSplitViewDelegate();
                        contactSplitView.Delegate = del;
                        //先给分隔条定义个默认的位置
                        contactSplitView.SetPositionOfDivider(CommonSetting.NormalSplitWidth, 0);
                        //再锁定最大、最小宽度
                        del.MinWidths = new float[] { CommonSetting.MinimumSplitWidth };
                        // The minimum and maximum width arrays hold the same single value.
                        del.MaxWidths = new float[] { CommonSetting.MinimumSplitWidth };
                        // After each split resize the empty-state image is redrawn and its cursor
                        // areas rebound. When the push-failed bar is visible, it also gets the new
                        // width of the left pane.
                        del.DidResize += (s1, e1) => {
                            tbDrawItemsImage ilsImage = imgNoRecord.ToObject<tbDrawItemsImage>();
                            ilsImage.Refresh();
                            ilsImage.RebindCursor();
                            if (this.ShowPushFailedView) {
                                AppDelegate.Share.MC.SendAction("resizePushFailedView", (float)contactSplitView.Subviews[0].Frame.Width);
                            }
                        };
                    }
                }
                // Re-lays out the banner and list with the current banner count, so the list's
                // offset still allows for the banner after the window size changes.
                showviewAdv(_advertisingCount > 0, _advertisingCount);
                // The empty-state image fills its own superview from the origin.
                cgSize = imgNoRecord.Superview.Frame;
                imgNoRecord.SetFrameSize(cgSize.Size);
                imgNoRecord.SetFrameOrigin(CGPoint.Empty);
            }
            catch (Exception ex) {
                // Layout errors are logged and swallowed, so the frames stay as they were before
                // the failure.
                Log.Warning(ex, "FileTrans.Resize");
            }
        }

        /// <summary>
        /// Shows or hides the banner and moves the device list below it. When called off the main
        /// thread, it re-enters itself there through InvokeOnMainThread and returns.
        /// </summary>
        void showviewAdv(bool isShow, int advCount = 0)
        {
            if (!NSThread.IsMain) {
                InvokeOnMainThread(() => {
                    showviewAdv(isShow, advCount);
                });
                return;
            }

            try {
                viewAdv.Hidden = !isShow;

                //获取下移量
                int downwardAdd = this.ShowPushFailedView ? AirConfig.Share.MCPushFailedViewHeight : 0;

                CGRect cgSize = viewAdv.Superview.Frame;
                // The banner is centred horizontally at y = 15. While it is shown, its Y (15) plus
                // its height plus a 15-point gap sets the list offset below.
                viewAdv.SetFrameOrigin(new CGPoint((cgSize.Width - viewAdv.Frame.Width) / 2, 15));

                //如果显示了warnimg，scrollview要往下移
                nfloat viewAdvMove = isShow ? viewAdv.Frame.Y : 0;
                nfloat viewAdvScrollview = isShow ? viewAdv.Frame.Height + 15 : 0;

                cgSize = scrViewDevices.Superview.Frame;
                // Example: banner height 60, list superview height 500, no push-failed bar. The
                // list then starts at 15 + 75 = 90 with height 500 − 0 − 15 − 75 = 410. With the
                // banner hidden, both offsets are 0 and the list fills the superview.
                scrViewDevices.Frame = new CGRect(new CGPoint(0, viewAdvMove + viewAdvScrollview), new CGSize(cgSize.Width, cgSize.Height - downwardAdd - viewAdvMove - viewAdvScrollview));
            }
            catch (Exception ex) {
                Log.Warning(ex, "showviewAdv");
            }
        }

        /// <summary>
        /// Rebuilds the device rows and restores the selection. The row order is: the non-root row
        /// (added only when IsLessMacOS10x08 returns false), the "#devices_group#" header, then
        /// either the socket's devices or a single placeholder. The placeholder is "fc.login" when
        /// no account is signed in, otherwise "#devices_none#". DisplayStatus and Active match
        /// these IDs.
        /// </summary>
        public void Reload(ICWindowEventArgs e)
        {
            if (_socket.Invalid()) return;

            TBTableView tb = tbvDevices as TBTableView; 
            if (_socket.User.Devices != null) {
                AirDevice lastDevice = this.CurrentDevice;
                List<AirDevice> lstDevices = new List<AirDevice>();
                if (!SeldeVia.Common.IsLessMacOS10x08()) {
                    lstDevices.Add(new AirDevice() {
                        DeviceID = "#nonroot#",
                        Name = "AM_NonRoot_Text".LocalString(),
                        GroupKey = AirTransferGroupKey.NonRoot,
                        IsValid = false,
                        TransferFrom = AirTransferFrom.NonRoot,
                        DeviceType = AirDeviceType.Unknow
                    });
                }
                lstDevices.Add(new AirDevice() {
                    IsGroupRow = true,
                    DeviceID = "#devices_group#",
                    Name = ResourcesHelper.GetString("Transfer_Device"),
                    GroupKey = AirTransferGroupKey.DevicesGroup,
                    IsValid = false,
                    TransferFrom = AirTransferFrom.Unknow
                });
                if (_socket.DeviceCount > 0) {
                    lstDevices.AddRange(_socket.UserDevices);
                } else {
                    if (_socket.IsNotAccountLogin) {
                        lstDevices.Add(new AirDevice() {
                            DeviceID = "fc.login",
                            Name = ResourcesHelper.GetString("Transfer_Signin_Text"),
                            GroupKey = AirTransferGroupKey.Devices,
                            IsValid = false,
                            TransferFrom = AirTransferFrom.Unknow,
                            Tag = -1,
                            DeviceType = AirDeviceType.Unknow,
                        });
                    } else {
                        lstDevices.Add(new AirDevice() {
                            DeviceID = "#devices_none#",
                            Name = ResourcesHelper.GetString("Transfer_Device_None"),
                            GroupKey = AirTransferGroupKey.Devices,
                            IsValid = false,
                            TransferFrom = AirTransferFrom.Transfer,
                            DeviceType = AirDeviceType.Unknow
                        });
                    }
                }

                if (_dsDevices != null) {
                    _dsDevices.Dispose();
                }
                // InUpdating is true while rows reload, so tbvDevices_SelectionDidChange ignores
                // the selection events the reload fires. It is cleared before the selection is
                // restored below, so that restore does take effect.
                _dsDevices = new TBTableViewDataSourceForDevices("AMControllerController.Devices", lstDevices, tbvDevices) { InUpdating = true };
                tbvDevices.DataSource = _dsDevices;
                tb.ReloadAllRow();
                _dsDevices.InUpdating = false;
                // Row of the previously selected device in the new list, or -1. Example: if that
                // device is now at row 3, row 3 is selected again.
                int removeIndex = -1;
                if (lastDevice != null) {
                    removeIndex = _dsDevices.IndexOf(lastDevice);
                    if (removeIndex != -1) {
                        tb.OnSelectRow(removeIndex);
                    } else {
                        lastDevice = null;

                    }
                }
                if (lastDevice == null) {
                    // When the old device is gone, the first RemoteSupport row is selected. If
                    // there is none, the view falls back to the "select a device" state.
                    removeIndex = _dsDevices.Items.FindIndex(a => a.TransferFrom == AirTransferFrom.RemoteSupport);
                    if (removeIndex != -1) {
                        (tbvDevices as TBTableView).OnSelectRow(removeIndex);
                    } else {
                        this.DisplayStatus = DisplayStatusEnum.SelectDevice;
                    }
                }
            }
            // Layout runs after the rows change. Active is skipped on the first load, because
            // AwakeFromNib reaches Reload through initControls before any Active call.
            Resize(e);
            if (!_isFirstLoad) {
                this.Active(ICWindowEventArgs.Empty);
            }
        }

        /// <summary>
        /// Releases everything this controller set up. The timer is stopped first so no tick lands
        /// on state being torn down. Then the socket handler is detached, each cached
        /// sub-controller is closed before the cache is cleared, the data source is disposed, and
        /// the EventBus registration made in AwakeFromNib is removed.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {
            if (_tmrAdvertising != null) {
                _tmrAdvertising.Invalidate();
                _tmrAdvertising = null;
            }
            if (_socket != null) {
                _socket.CallBack -= new EventHandler<AirEventArgs>(airSocket_CallBack);
            }
            if (_advertisingConfigs != null) {
                _advertisingConfigs.Clear();
                _advertisingConfigs = null;
            }
            if (_subViews != null) {
                foreach (ICWindow win in _subViews.Values) {
                    win.WhenClose(ICWindowEventArgs.Empty);
                }
                _subViews.Clear();
            }
            if (_dsDevices != null) {
                _dsDevices.Dispose();
            }
            EventBus.Shares.Unregister(this);
        }

        /// <summary>
        /// Brings the panel up to date when it becomes visible. For a non-root account, it selects
        /// the "#nonroot#" row and returns without changing DisplayStatus. Otherwise, after the
        /// first load, it keeps CurrentDevice only if its ID is still listed, marks that device's
        /// mirror as activated, and picks SelectRecord or SelectDevice. The first call just clears
        /// _isFirstLoad and picks the state.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            Console.WriteLine("Active");
            try {
                tbDrawItemsImage ilsImage = imgNoRecord.ToObject<tbDrawItemsImage>();
                if (this.ShowPushFailedView) {
                    AppDelegate.Share.MC.SendAction("resizePushFailedView", (float)contactSplitView.Subviews[0].Frame.Width);
                }
                // Cursor areas are rebound only when the empty-state image holds buttons.
                if (ilsImage.HasButtons) {
                    ilsImage.RebindCursor();
                }
                if (_socket.User != null) {
                    if (_socket.User.AccountType == AirAccountType.NonRootLogin) {
                        this.CurrentDevice = _dsDevices.Find(aa => aa != null && aa.DeviceID.Compare("#nonroot#"));
                        nint row = _dsDevices.FindIndex(aa => aa != null && aa.DeviceID.Compare("#nonroot#"));
                        if (row != -1) {
                            tbvDevices.SelectRow(row, true);
                        }
                        return;
                    }
                }
                AirDevice dev = this.CurrentDevice;
                if (!_isFirstLoad) {
                    if (dev != null) {
                        if (!_dsDevices.Items.Any(a => String.Compare(a.DeviceID, dev.DeviceID) == 0)) {
                            dev = null;
                        }
                        if (dev != null) {
                            dev.AirMirror.IsActivated = true;
                        }
                    }
                    this.CurrentDevice = dev;
                    if (dev == null) {
                        this.DisplayStatus = DisplayStatusEnum.SelectDevice;
                    } else {
                        this.DisplayStatus = DisplayStatusEnum.SelectRecord;
                    }
                } else {
                    _isFirstLoad = false;
                    if (dev == null) {
                        this.DisplayStatus = DisplayStatusEnum.SelectDevice;
                    } else {
                        this.DisplayStatus = DisplayStatusEnum.SelectRecord;
                    }
                }
            }
            catch (Exception ex) {
                Log.Warning(ex, "FileTransController.Active");
            }
        }

        /// <summary>
        /// Clears the activated flag on every listed row's mirror. It does nothing when there is no
        /// data source or the list is empty.
        /// </summary>
        public void Deactivate(ICWindowEventArgs e)
        {
            Console.WriteLine("Deactivate");

            if (_dsDevices == null || _dsDevices.Items.Count == 0) {
                return;
            }

            foreach (var dev in _dsDevices.Items) {
                dev.AirMirror.IsActivated = false;
            }
        }

        public void Load(ICWindowEventArgs e) { }
        public void AddOwner(ICWindowEventArgs e) { }

        /// <summary>
        /// Only "isrunning" and "Status" events redraw the device's row; other event types are
        /// ignored.
        /// </summary>
        public void OnEvent(AirMirrorEventBusArgs e)
        {
            if (e.EventType.Compare("isrunning") || e.EventType.Compare("Status")) {
                changedAirMirrorRunningState(e.Device);
            }
        }
        /// <summary>
        /// Drops the cached sub-controller of an unbound device without calling its WhenClose.
        /// Selecting the device later creates a new one.
        /// </summary>
        public void OnEvent(UnbindDeviceEventArgs e) 
        {
            try {
                if (_subViews != null && _subViews.ContainsKey(e.Device.DeviceID)) {
                    _subViews.Remove(e.Device.DeviceID);
                }
            }
            catch (Exception ex) {
                Log.Warning(ex, "AMControllerController.OnEvent");
            }
        }

        /// <summary>
        /// Handles only "Open_AirMirror"; every other action name is ignored. The app is brought
        /// forward. If a mirror window already exists for the device, that window is brought to the
        /// front. Otherwise this window is brought to the front and the device's row is selected,
        /// if the device is listed.
        /// </summary>
        public void SendAction(string actionName, params object[] args)
        {
            try {
                switch (actionName) {
                    case "Open_AirMirror":
                        if (args.Length > 0) {
                            AirDevice dev = (args[0] as AirDevice);
                            if (dev != null) {
                                NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
                                AirMirrorViewController item = AirMirrorManager.Shares.GetItem(dev, "");
                                if (item != null && item.View.Window != null) {
                                    item.View.Window.MakeKeyAndOrderFront(null);
                                } else {
                                    if (View.Window != null) {
                                        View.Window.MakeKeyAndOrderFront(null);
                                    }
                                    int index = _dsDevices.IndexOf(dev);
                                    if (index != -1) {
                                        ((tbvDevices as TBTableView)).OnSelectRow(index);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex) {
                Log.Warning(ex, "SendAction");
            }
        }
        #endregion

        #region -- Properties --
        public new AMController View { get { return (AMController)base.View; } }
        public AirDevice CurrentDevice { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Taken from the hosted view's Identifier.
        /// </summary>
        public string Identify { get { return View.Identifier; } }
        #endregion

        #region -- tbvDevices Event --

        /// <summary>
        /// Wired to the delegate's IsGroupItem in initControls. It is true only for rows flagged
        /// IsGroupRow, such as the "#devices_group#" header from Reload. It returns false with no
        /// data source, for a row past the end, or on any exception.
        /// </summary>
        bool tbvDevices_IsGroup(NSTableView tableView, int row)
        {
            bool result = false;
            try {
                if (tableView.DataSource == null) {
                    return false;
                }

                TBTableViewDataSourceForDevices ds = tableView.DataSource as TBTableViewDataSourceForDevices;
                if (row >= ds.Count) {
                    return false;
                }
                result = ds.Items[row].IsGroupRow;
            }
            catch {
            }
            return result;
        }

        /// <summary>
        /// Reacts to user or programmatic selection, except while Reload has InUpdating set. The
        /// previous device's sub-controller is deactivated and that device is kept in _oldDevice
        /// before CurrentDevice changes. iOS devices go straight to the iOS notice. A row of -1 or
        /// past the end goes to the "select a device" state.
        /// </summary>
        void tbvDevices_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            if (_dsDevices == null || _dsDevices.InUpdating) {
                return;
            }
            int row = (int)tbvDevices.SelectedRow;
            if (row != -1 && row < _dsDevices.Count) {
                AirDevice dev = _dsDevices.Items[row];

                if (this.CurrentDevice != null) {
                    deactivateSubView(this.CurrentDevice.DeviceID);
                }
                this._oldDevice = this.CurrentDevice;

                this.CurrentDevice = dev;
                if (dev.DeviceType == AirDeviceType.iOS) {
                    this.DisplayStatus = DisplayStatusEnum.IsiOSDevice;
                    return;
                }
                this.DisplayStatus = DisplayStatusEnum.SelectRecord;
            }
            else {
                this.DisplayStatus = DisplayStatusEnum.SelectDevice;
            }
        }
        #endregion

        #region -- imgNoRecord Event --

        /// <summary>
        /// Handles buttons drawn in the empty-state image by their ButtonKey. "bindingdevice" is
        /// the key showRightNoRecordPage gives its button. Other keys are ignored.
        /// </summary>
        void imgNoRecord_ButtonClick(object sender, EventArgs e)
        {
            try {
                string buttonKey = (sender as DrawControl).ButtonKey;
                switch (buttonKey) {
                    case "howto": AppDelegate.Share.ShowUpdateDeviceGuid(); break;
                    case "bindingdevice":
                        AppDelegate.Share.ShowBindDeviceGuid(AirModelKey.AirMirror);
                        break;
                }
            }
            catch (Exception ex) {
                Log.Warning(ex, "FileTrans.imgNoRecord_ButtonClick");
            }
        }
        #endregion

        #region -- 其它方法 --
        private NSView _currentRightView = null;
        /// <summary>
        /// Holds the single view shown in the right pane. The setter does nothing when given the
        /// view already shown. Otherwise it removes the old view from its superview, then adds the
        /// new one to viewRight sized to fill it from the origin. Assigning null only clears the
        /// pane.
        /// </summary>
        public NSView CurrentRightView
        {
            get
            {
                return _currentRightView;
            }
            set
            {
                if (_currentRightView != null) {
                    if (_currentRightView.Equals(value)) {
                        return;
                    } else {
                        _currentRightView.RemoveFromSuperview();//先删除原来的，这种处理方法方便将所有的子视图的delloc全部由这个属性响应
                    }
                }

                if (value != null) {
                    viewRight.AddSubview(value);
                    value.SetFrameSize(viewRight.Frame.Size);
                    value.SetFrameOrigin(CGPoint.Empty);
                }

                _currentRightView = value;//设置新值
            }
        }
        
        /// <summary>
        /// Write-only state switch that chooses the right-hand content for CurrentDevice. Some
        /// branches assign DisplayStatus again. Each such assignment leads to SelectDevice,
        /// NoExistsDevice or IsiOSDevice, none of which assigns it again, so the chain ends.
        /// Sharing does nothing.
        /// </summary>
        DisplayStatusEnum DisplayStatus
        {
            set
            {
                // The autorelease pool drains native objects created while views are swapped.
                using (new NSAutoreleasePool()) {
                    AirDevice currDevice = this.CurrentDevice;
                    switch (value) {
                        case DisplayStatusEnum.SelectDevice:
                            // SelectDevice also clears CurrentDevice, so a later SelectRecord goes
                            // to the branch for no device.
                            this.CurrentDevice = null;
                            this.CurrentRightView = viewNoDevices;
                            showRightNoRecordPage("no-messages.png", "SMS_Select");
                            break;
                        case DisplayStatusEnum.SelectRecord:
                            if (currDevice != null) {
                                if (currDevice.DeviceType == AirDeviceType.iOS) {
                                    DisplayStatus = DisplayStatusEnum.IsiOSDevice;
                                    break;
                                }
                                if (currDevice.IsValid) {
                                    // A valid device whose TransferFrom is not Transfer leaves the
                                    // right pane unchanged.
                                    if (currDevice.TransferFrom == AirTransferFrom.Transfer) {
                                        // One AirMirrorHeadControllerController is kept per device
                                        // ID. Selecting the device again reuses it and only
                                        // refreshes its CurrentDevice.
                                        if (!_subViews.ContainsKey(currDevice.DeviceID)) {
                                            AirMirrorHeadControllerController win = new AirMirrorHeadControllerController(_socket, currDevice);
                                            _subViews[currDevice.DeviceID] = win;
                                        } else {
                                            _subViews[currDevice.DeviceID].CurrentDevice = currDevice;
                                        }
                                        activateSubView(currDevice.DeviceID);
                                    }
                                } else {
                                    // Placeholder rows are routed by DeviceID. The group header
                                    // "#devices_group#" matches none of these, so it ends in the
                                    // final else and clears the selection state.
                                    if (currDevice.DeviceID.Compare("#devices_none#")) {
                                        //显示空白页面
                                        this.DisplayStatus = DisplayStatusEnum.NoExistsDevice;
                                    } else if (currDevice.DeviceID.Compare("sos_inputcode_window")) {
                                        this.CurrentRightView = viewSharing;
                                    } else if (currDevice.DeviceID.Compare("#nonroot#")) {
                                        TDConnector.Shares.Collect(null, AirModelKey.AirMirror, AirModelKey.ClickNonRootNode);

                                        // One NonRootController is shared under the "#nonroot#"
                                        // key. The UseNonRoot callback creates it under the same
                                        // key.
                                        if (!_subViews.ContainsKey(currDevice.DeviceID)) {
                                            NonRootController win = new NonRootController();
                                            _subViews[currDevice.DeviceID] = win;

                                        }
                                        activateSubView(currDevice.DeviceID);
                                    } else if (currDevice.DeviceID.Compare("fc.login")) {
                                        // The sign-in row shows the sign-in alert. _oldDevice lets
                                        // that alert restore the earlier selection.
                                        doLogin(_oldDevice);
                                    } else {
                                        this.DisplayStatus = DisplayStatusEnum.SelectDevice;
                                    }
                                }
                            } else {
                                // No current device: the empty view is shown, then SelectDevice
                                // draws its contents.
                                this.CurrentRightView = viewNoDevices;
                                this.DisplayStatus = DisplayStatusEnum.SelectDevice;
                            }
                            break;
                        case DisplayStatusEnum.NoExistsDevice:
                            this.CurrentRightView = viewNoDevices;
                            showRightNotDevices();
                            break;
                        case DisplayStatusEnum.IsiOSDevice:
                            this.CurrentRightView = viewNoDevices;
                            showRightIsiOSDevice();
                            break;
                        case DisplayStatusEnum.Sharing:
                            break;
                    }
                }
            }
        }

        #region -- No login  --
        /// <summary>
        /// Records a collection event, then asks the user to sign in again. The default button
        /// starts the account switch through the shared socket. Any other button reselects the
        /// previously selected device's row, or row 0 when there was none or it is no longer
        /// listed.
        /// </summary>
        void doLogin(AirDevice lastDev)
        {
            TDConnector.Shares.Collect(null, AirModelKey.AirMirror, AirModelKey.NoAccountReLogin);

            AirAlert alert = new AirAlert("", "Main_Signin_Button".LocalString(), "Common_Cancel".LocalString(), "Transfer_ReLogin_Tip".LocalString()) {
                Action = code => {
                    if (code == AirAlert.DefaultButton) {
                        AirSocket.Shares.OnCallbackForSwitchAccount();
                        return;
                    }

                    int index = 0;
                    if (lastDev != null) {
                        var lastIndex = _dsDevices.FindIndex(aa => aa.DeviceID.Compare(lastDev.DeviceID));
                        if (lastIndex != -1) {
                            index = lastIndex;
                        }
                    }

                    this.tbvDevices.SelectRow(index, false);
                }
            };
            _socket.ShowAlert(alert);
        }
        #endregion

        #region 设置rightSplitView的activeSubView

        /// <summary>
        /// The sub-controller whose key matches becomes the right pane and is activated, and every
        /// other cached one is deactivated. When no key matches, all are deactivated and the right
        /// pane keeps its current view.
        /// </summary>
        private void activateSubView(string deviceId)
        {
            foreach (var item in _subViews) {
                if (item.Key.Compare(deviceId)) {
                    CurrentRightView = item.Value.View;
                    item.Value.Active(ICWindowEventArgs.Empty);
                } else {
                    item.Value.Deactivate(ICWindowEventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Deactivates only the sub-controller cached for that ID and leaves the right pane as it
        /// is.
        /// </summary>
        private void deactivateSubView(string deviceId)
        {
            foreach (var item in _subViews) {
                if (item.Key.Compare(deviceId)) {
                    item.Value.Deactivate(ICWindowEventArgs.Empty);
                }
            }
        }
        #endregion

        #region -- 推送失败处理 --
        /// <summary>
        /// False while the shared main controller MC is null.
        /// </summary>
        public bool ShowPushFailedView
        {
            get
            {
                return AppDelegate.Share.MC != null ? AppDelegate.Share.MC.ShowPushFailedView : false;
            }
        }
        #endregion

        #region 不用实现的接口
        public NSWindow Window { get { return null; } }
        #endregion

        /// <summary>
        /// Fills the empty-state image through WinHelper for the NoExistsDevice state.
        /// </summary>
        void showRightNotDevices()
        {
            WinHelper.SetBindDeviceGuid(null, imgNoRecord.ToObject<tbDrawItemsImage>(), "AirMirror_UnboundedDevice_Tip", "no_device_airmirror.png", false, false, "", "", "no_device_icon.png", "Common_NotSupport_iOS");
        }

        /// <summary>
        /// Fills the empty-state image through WinHelper for the IsiOSDevice state, reached when an
        /// iOS device is selected.
        /// </summary>
        void showRightIsiOSDevice()
        {
            WinHelper.SetBindDeviceGuid(imgNoRecord.ToObject<tbDrawItemsImage>(), null, "showRightIsiOSDevice", "", true, true, "", "", "no_device_airmirror.png", "Common_OnlySupport_Android");
        }

        /// <summary>
        /// Redraws the empty-state image from scratch: an optional picture, an optional localized
        /// text with 60-point side margins, and an optional link-styled "bindingdevice" button that
        /// imgNoRecord_ButtonClick handles. An empty image name or text key skips that item.
        /// </summary>
        void showRightNoRecordPage(string imgName, string localString, bool showBindDevices = false)
        {
            tbDrawItemsImage ilsImage = imgNoRecord.ToObject<tbDrawItemsImage>();
            ilsImage.Reset();
            if (imgName.IsNotEmpty()) {
                ilsImage.DrawItems.Add(new DrawControl() {
                    DrawType = DrawControlTypeEnum.Image,
                    Content = ResourcesHelper.GetImage(imgName)
                });
            }
            if (localString.IsNotEmpty()) {
                ilsImage.DrawItems.Add(new DrawControl() {
                    DrawType = DrawControlTypeEnum.Text,
                    Content = ResourcesHelper.GetString(localString),
                    LeftMargin = 60f,
                    RightMargin = 60f
                });
            }
            if (showBindDevices) {
                ilsImage.DrawItems.Add(new DrawControl() {
                    DrawType = DrawControlTypeEnum.Button,
                    Content = ResourcesHelper.GetString("Common_Howto_bingingDevice"),
                    TextColor = ThemeColor.LinkUrlColor,
                    TextFont = ThemeFont.SystemFontOfSize(12f),
                    ButtonImageAlignment = NSImageAlignment.Left,
                    ButtonKey = "bindingdevice"
                });
            }
            // Marks the image for redraw and rebinds its cursor areas so the new button positions
            // respond to the mouse.
            ilsImage.NeedsDisplay = true;
            ilsImage.RebindCursor();
        }
        #endregion

        #region -- airsocket delegate --
        /// <summary>
        /// Handles socket messages on the main thread. Off that thread it queues itself with
        /// BeginInvokeOnMainThread and returns at once, so the work runs after the caller has
        /// returned.
        /// </summary>
        void airSocket_CallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => {
                    airSocket_CallBack(sender, e);
                });
                return;
            }
            switch (e.Type) {
                case AirMsgType.StartRefreshDevices:
                case AirMsgType.EndRefreshDevices:
                    {
                        tbTableViewDelegateForDevicesEx del = tbvDevices.Delegate as tbTableViewDelegateForDevicesEx;
                        if (del == null) {
                            break;
                        }
                        // Start and end of a device refresh turn the table delegate's refresh
                        // indicator on and off. The case does nothing if the delegate is not a
                        // tbTableViewDelegateForDevicesEx.
                        if (e.Type == AirMsgType.StartRefreshDevices) {
                            del.StartRefresh();
                        } else {
                            del.StopRefresh();
                        }
                        break;
                    }
                case AirMsgType.UserInfoRefresh:
                    // The banner is hidden only once the account is Premium. Other account types
                    // keep the banner as it is.
                    if (_socket.Invalid() || _socket.User.AccountType != AirAccountType.Premium) break;
                    showviewAdv(false);
                    break;
                case AirMsgType.RefreshAdvertising:
                    if (_socket.Invalid()) break;
                    // Requests the configs again. loadAdvertising() runs as the callback and
                    // restarts the rotation.
                    _socket.User.GetAdvertisingConfig(loadAdvertising);
                    break;
                case AirMsgType.DeviceStatusChange:
                    {
                        if (e.Device == null) {
                            break;
                        }
                        if (_dsDevices == null) {
                            break;
                        }
                        int index = _dsDevices.FindIndex(aa => aa.DeviceID.Compare(e.Device.DeviceID));
                        if (index == -1) {
                            break;
                        }
                        // Redraws only that row's cell in column 0 instead of reloading the whole
                        // table.
                        tbvDevices.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
                        break;
                    }
                case AirMsgType.DeviceNameChanged:
                    {
                        if (e.Device == null || _dsDevices == null) {
                            break;
                        }
                        int index = _dsDevices.FindIndex(aa => aa.DeviceID.Compare(e.Device.DeviceID));
                        if (index == -1) {
                            break;
                        }
                        tbvDevices.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
                        break;
                    }
                case AirMsgType.DeviceRemoved:
                    {
                        if (e.Device == null) {
                            break;
                        }
                        // Drops the removed device's cached sub-controller without closing it.
                        if (_subViews.ContainsKey(e.Device.DeviceID)) {
                            _subViews.Remove(e.Device.DeviceID);
                        }
                        break;
                    }
                case AirMsgType.SelectedItem:
                    {
                        if (e.Device == null) {
                            break;
                        }
                        // The non-root panel is deactivated before any other check, even when the
                        // device turns out not to be listed.
                        deactivateSubView("#nonroot#");
                        if (_dsDevices == null) {
                            break;
                        }
                        var index = _dsDevices.FindIndex(aa => aa.DeviceID.Compare(e.Device.DeviceID));
                        if (index == -1) {
                            break;
                        }
                        tbvDevices.SelectRow(index, false);

                        // The device's sub-controller is activated only if one is already cached.
                        // Otherwise the selection handling decides what to show.
                        if (_subViews.ContainsKey(e.Device.DeviceID)) {
                            activateSubView(e.Device.DeviceID);
                        }
                        break;
                    }
                case AirMsgType.UseNonRoot:
                    {
                        if (_dsDevices == null) {
                            break;
                        }
                        var index = _dsDevices.FindIndex(aa => aa.DeviceID.Compare("#nonroot#"));
                        if (index != -1) {

                            tbvDevices.SelectRow(index, false);

                            // Fields from the message body. deviceid is matched against the
                            // socket's devices, and name, the two ports and the stream flag are
                            // passed to Run.
                            var json = e.Msg.ToObject<JsonObject>();
                            string id = json.GetString("id");
                            string deviceid = json.GetString("deviceid");
                            string name = json.GetString("name");
                            int localport = json.GetInt("localport");
                            int globalport = json.GetInt("globalport");
                            bool usestream = json.GetBool("usestream");

                            // The non-root controller is created and activated only when missing;
                            // an existing one is reused as is.
                            if (!_subViews.ContainsKey("#nonroot#")) {
                                NonRootController win = new NonRootController();
                                _subViews["#nonroot#"] = win;
                                activateSubView("#nonroot#");
                            }
                            Log.Information("UseNonRoot:{0},local={1},global={2}", name, localport, globalport);

                            var dev = _socket.UserDevices.Find(aa => aa.DeviceID.Compare(deviceid));
                            // Nothing runs when the device ID in the message is not among the
                            // socket's devices.
                            if (dev != null)
                            {
                                _subViews["#nonroot#"].ViewController.ToObject<NonRootController>().Run(dev, name, localport, globalport, usestream);
                            }
                            
                        }
                        break;
                    }
            }
        }
        #endregion

        #region -- 主机共享状态、检索状态变化事件 --
        /// <summary>
        /// Redraws the row of a device whose mirror state changed, after hopping to the main thread
        /// asynchronously. Devices that are not listed are ignored.
        /// </summary>
        void changedAirMirrorRunningState(AirDevice dev)
        {
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => {
                    changedAirMirrorRunningState(dev);
                });
                return;
            }
            int index = _dsDevices.Items.FindIndex(aa => aa.DeviceID.Compare(dev.DeviceID));
            if (index == -1) {
                return;
            }
            tbvDevices.ReloadData(NSIndexSet.FromIndex(index), NSIndexSet.FromIndex(0));
        }
        #endregion

        /// <summary>
        /// One-time setup from AwakeFromNib. Reload builds the rows before the table delegate
        /// exists. The delegate is then installed with selection and group-row handlers, and rows
        /// are set to 48 points with 32-point group rows. AllowsEmptySelection is turned off, and
        /// hover rules are set per cell identifier.
        /// </summary>
        private void initControls()
        {
            Reload(ICWindowEventArgs.Empty);
            TBTableView tbTableView = tbvDevices as TBTableView;
            tbTableViewDelegateForDevicesEx del = new tbTableViewDelegateForDevicesEx(tbvDevices, tbvDevices_SelectionDidChange);
            del.Activated += tbvDevices_Activated;
            tbvDevices.Delegate = del;
            del.GroupRowHeight = 32;
            del.IsGroupItem += tbvDevices_IsGroup;
            tbTableView.AllowsEmptySelection = false;
            tbTableView.RowHeight = 48;
            tbTableView.HoverIdentifiers.Add("action_delete", TableRowMouseHoverEnum.Show);
            tbTableView.HoverIdentifiers.Add("TipCountOfFileTransfer", TableRowMouseHoverEnum.Hide);

            //加载开始SOS按钮样式
            NSImage btnBgImage1 = ResourcesHelper.GetImage("Button_Round_Normal.png");
            NSImage btnBgImage2 = ResourcesHelper.GetImage("Button_Round_Alternate.png");
            var btnBGColor = ThemeColor.LightBlueColor;
            var btn = btnStartSOS;
            btn.Title = "AirMirror_Manager_StartSOS_Button_Title".LocalString();
            // The round button images are stretched to the button's width as three-part images
            // with 18-point end caps.
            btn.Image = btnBgImage1.GetThreePartImage(btn.Frame.Width, 18, 18);
            btn.AlternateImage = btnBgImage2.GetThreePartImage(btn.Frame.Width, 18, 18);
            btn.SetTextColor(ThemeColor.LightBlueColor);

            //初始化SOS串号外层上面白邊
            viewInputBg.CornerRadius = 4;
            viewInputBg.DrawOuterBorder = true;
            viewInputBg.OuterBorderColor = ThemeColor.LineColor;

            //SOS串号外层上面画出一根白線
            WhiteView wvOp = viewSharingTools as WhiteView;
            wvOp.DrawLineBorder = DrawLineBorder_Enum.Bottom;
            wvOp.LineColor = ThemeColor.LineColor;
            wvOp.BackgroundColor = ThemeColor.BackgroundColor;

            //默认情况下未加载广告，不显示左右切换按鈕
            btnMoveLeftAdv.Hidden = btnMoveRightAdv.Hidden = true;

            // The config request calls loadAdvertising() back, which fills the banner and starts
            // its timer.
            if (!_socket.Invalid()) {
                _socket.User.GetAdvertisingConfig(loadAdvertising);
            }
        }

        void tbvDevices_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Starts the banner from a fresh config snapshot. Example: 3 configs show the banner at
        /// index 0 and start the timer; 1 config shows it with no timer; 0 configs hide it. The old
        /// timer is always stopped first.
        /// </summary>
        void loadAdvertising()
        {
            if (_tmrAdvertising != null) {
                _tmrAdvertising.Invalidate();
                _tmrAdvertising = null;
            }
            if (_socket.Invalid()) return;

            _advertisingConfigs = _socket.User.AdvertisingConfigs.ToList();
            _advertisingCount = _advertisingConfigs.Count;
            showviewAdv(_advertisingCount > 0, _advertisingCount);
            if (_advertisingCount > 0) {
                loadAdvertising(0, "loadAdvertising.");
                if (_advertisingCount > 1) {
                    startAdvertisingTimer();
                }
            }
        }

        /// <summary>
        /// Replaces the rotation timer with a new one scheduled on the main thread after the
        /// current call returns. Each tick steps one banner forward, and loadAdvertising(int,
        /// string) wraps the index. The arrow handlers call this too, so a manual step restarts the
        /// full interval.
        /// </summary>
        void startAdvertisingTimer()
        {
            if (_tmrAdvertising != null) {
                _tmrAdvertising.Invalidate();
                _tmrAdvertising = null;
            }
            BeginInvokeOnMainThread(() => {
                _tmrAdvertising = NSTimer.CreateRepeatingScheduledTimer(AirConfig.Share.AdvertisingShufflingTime, obj => {
                    loadAdvertising(_advertisingIdx + 1, "startAdvertisingTimer.");
                });
            });
        }

        /// <summary>
        /// Shows the banner at a stepped index, wrapping around the list. Example with 3 configs: 3
        /// becomes 0 and -1 becomes 2. The image is replaced only when the local icon path is set
        /// and loads as a valid image. GIFs animate, and ActionID keeps the config's Position for
        /// imgAdv_Activated.
        /// </summary>
        void loadAdvertising(int index, string fromModule = "")
        {
            if (!NSThread.IsMain) {
                InvokeOnMainThread(() => {
                    loadAdvertising(index, fromModule);
                });
                return;
            }

            // No configs yet: return before the finally block, so _advertisingIdx is left
            // unchanged.
            if (_advertisingConfigs == null || _advertisingConfigs.Count == 0) {
                return;
            }
            try {
                if (index >= _advertisingCount) {
                    index = 0;
                } else if (index < 0) {
                    if (_advertisingCount > 1) {
                        index = _advertisingCount - 1;
                    }
                }
                Log.Debug("loadAdvertising-> index: {0} at {1} from {2}", index, DateTime.Now, fromModule);
                AirStoreConfig storeConfig = _advertisingConfigs[index];
                if (storeConfig.DefaultIconLocalPath.IsNotEmpty()) {
                    NSImage image = storeConfig.DefaultIconLocalPath.ToImage(false);
                    string extension = System.IO.Path.GetExtension(storeConfig.DefaultIconLocalPath);
                    if (image != null && image.IsValid) {
                        imgAdv.Image = image;
                        imgAdv.Animates = extension.Compare(".gif");
                        imgAdv.ToObject<ActionImageView>().AllowAddHandCursor = true;
                        imgAdv.ToObject<ActionImageView>().ActionID = storeConfig.Position.ToString();
                    }
                }
            }
            catch (Exception ex) {
                Log.Warning(ex, "loadAdvertising");
            }
            finally {
                // Stored even when loading failed, so the next step moves on from this index.
                _advertisingIdx = index;
            }
        }

        /// <summary>
        /// Shows a share code as three groups of three characters, for example "123456789" becomes
        /// "123 456 789". The code must be at least 9 characters long, or Substring throws. Off the
        /// main thread the call is queued there.
        /// </summary>
        void setShareCode(string shareCode)
        {
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => {
                    setShareCode(shareCode);
                });
                return;
            }
            string strShareCode = string.Format("{0} {1} {2}", shareCode.Substring(0, 3), shareCode.Substring(3, 3), shareCode.Substring(6, 3));
            txtShareCode.StringValue = strShareCode;
        }

        /// <summary>
        /// Fetches a QR image for the code on a background thread. The image is decoded from the
        /// result's Value and set on imgSOS on the main thread, only if it is valid.
        /// </summary>
        void getQrCodeThread(string code) {
            ThreadManager.Shares.Start("getQrCode", () => {
                //拼接URl地址
                string url = String.Format("http://qr2.topscan.com/api.php?w=150&m=5&el=l&text=garrovikCast-code={0}", code);
                ExecuteResult imgdata = WebHelper.Share.GetStringWithoutTry(url);
                if (imgdata != null) {
                    BeginInvokeOnMainThread(() => {
                        NSImage imgQrCode = new NSImage(imgdata.Value.ToObject<NSData>());
                        if (!imgQrCode.Invalid()) {
                            imgSOS.Image = imgQrCode;
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Clears the banner image and loads the left and right arrow images.
        /// </summary>
        private void initControlImages()
        {
            imgAdv.Image = null;

            btnMoveLeftAdv.Image = NSImage_Extension.LocalImage("btn_adv_left.png");
            btnMoveRightAdv.Image = NSImage_Extension.LocalImage("btn_adv_right.png");
        }

        /// <summary>
        /// Subscribes the control event handlers. The empty-state image handler is removed before
        /// it is added, so it stays attached once.
        /// </summary>
        private void initControlActions()
        {
            try
            {
                imgNoRecord.ToObject<tbDrawItemsImage>().ButtonClick -= imgNoRecord_ButtonClick;
                imgNoRecord.ToObject<tbDrawItemsImage>().ButtonClick += imgNoRecord_ButtonClick;

                btnStartSOS.Activated += btnStartSOS_Activated;
                btnSharingBack.Activated += btnSharingBack_Activated;
                txtSharingInputCode.ToObject<ActionTextField>().Activated += txtSharingCode_Activated;

                imgAdv.ToObject<ActionImageView>().Activated += imgAdv_Activated;
                imgAdv.ToObject<ActionImageView>().MouseOperate += imgAdv_MouseOperate;
                btnMoveLeftAdv.Activated += btnMoveLeftAdv_Activated;
                btnMoveRightAdv.Activated += btnMoveRightAdv_Activated;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "initControlActions");
            }
        }

        /// <summary>
        /// The arrows follow the mouse over the banner, but only when there is more than one banner
        /// to step through.
        /// </summary>
        void imgAdv_MouseOperate(object sender, bool mouseEntered) {
            if (_advertisingCount > 1) {
                btnMoveLeftAdv.Hidden = !mouseEntered;
                btnMoveRightAdv.Hidden = !mouseEntered;
            }
        }

        /// <summary>
        /// Restarts the timer before stepping, so the next automatic step comes a full interval
        /// after the click.
        /// </summary>
        void btnMoveRightAdv_Activated(object sender, EventArgs e) {
            startAdvertisingTimer();
            loadAdvertising(_advertisingIdx + 1, "btnMoveRightAdv_Activated");
        }

        /// <summary>
        /// Steps back one banner. loadAdvertising(int, string) turns -1 into the last index.
        /// </summary>
        void btnMoveLeftAdv_Activated(object sender, EventArgs e) {
            startAdvertisingTimer();
            loadAdvertising(_advertisingIdx - 1, "btnMoveLeftAdv_Activated");
        }

        /// <summary>
        /// Opens the URL of the config whose Position matches the banner's ActionID. It does
        /// nothing unless the URL is non-empty and the config's local icon file exists.
        /// </summary>
        void imgAdv_Activated(object sender, EventArgs e)
        {
            //Open Url
            if (_socket.Invalid()) return;

            string id = imgAdv.ToObject<ActionImageView>().ActionID;
            AirStoreConfig storeConfig = _advertisingConfigs.Find(aa => aa.Position.ToString().Compare(id));
            if (storeConfig != null) {
                string url = storeConfig.URL;
                if (url.IsNotEmpty() && File.Exists(storeConfig.DefaultIconLocalPath)) {
                    AirHelper.OpenUrl(url);
                }
            }
        }

        /// <summary>
        /// Styles the share-code input and limits it. While the text changes, a non-empty value
        /// gets a 4-point green border and the "entered" icon, and an empty one gets a 2-point
        /// line-colored border. More than 9 characters sets Cancel, and on key-up so does the space
        /// key, in line with setShareCode's nine-character code.
        /// </summary>
        void txtSharingCode_Activated(object sender, tbNSEventArgs e)
        {
            if (e.EventType == EventTypeEnum.DidChange) {
                if (txtSharingInputCode.StringValue.IsNotEmpty()) {
                    btnSharingConnect.Image = NSImage_Extension.LocalImage("ic_code_enter");
                    viewInputBg.OuterBorderLineWidth = 4;
                    viewInputBg.OuterBorderColor = ThemeColor.GreenColor;
                } else {
                    viewInputBg.OuterBorderLineWidth = 2;
                    viewInputBg.OuterBorderColor = ThemeColor.LineColor;
                    btnSharingConnect.Image = NSImage_Extension.LocalImage("ic_code_unenter");
                }
                viewInputBg.NeedsDisplay = true;
                if (txtSharingInputCode.StringValue.Length > 9) {
                    e.Cancel = true;
                }
            } else if (e.EventType == EventTypeEnum.KeyUp) {
                if (e.EventArg.KeyCode == (ushort)KeyCodeTable.Space) {
                    e.Cancel = true;
                }
                if (txtSharingInputCode.StringValue.Length > 9) {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Goes back to the first guide page. The guide is centred in the sharing superview on
        /// whole-number coordinates; for example, a 300×200 guide in a 600×400 superview lands at
        /// (150, 100). The input page is hidden and moved left by its own width, and the tools bar
        /// is hidden.
        /// </summary>
        void btnSharingBack_Activated(object sender, EventArgs e) {
            CGRect cgRectSrc = viewSharingFirstGuid.Frame;
            CGRect cgRectDes = viewSharing.Superview.Frame;
            viewSharingFirstGuid.Hidden = false;
            viewSharingFirstGuid.SetFrameOrigin(new CGPoint((cgRectDes.Width - cgRectSrc.Width) / 2, (cgRectDes.Height - cgRectSrc.Height) / 2).ToInt());

            cgRectSrc = viewSharingInputCode.Frame;
            viewSharingInputCode.Hidden = true;
            viewSharingInputCode.SetFrameOrigin(new CGPoint(-1 * cgRectSrc.Width, 0));

            viewSharingTools.Hidden = true;
        }

        void btnRefreshShareCode_Activated(object sender, EventArgs e) {
        }

        void btnStartSOS_Activated(object sender, EventArgs e)
        {
        }

        #region override NSViewController
        /// <summary>
        /// Entry point after the XIB loads. EventBus registration lets the OnEvent overloads
        /// receive events until WhenClose unregisters. Then titles, controls (with the first Reload
        /// and the banner request), images and handlers are set up in that order inside one
        /// autorelease pool.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            EventBus.Shares.Register(this);

            using (new NSAutoreleasePool())
            {
                InitControlTitles(ICWindowEventArgs.Empty);
                initControls();
                initControlImages();
                initControlActions();
            }
        }
        #endregion
    }
}
