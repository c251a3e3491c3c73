/*
 * Drives a notifications panel that lists the user's devices, the notification records of the
 * chosen device and the apps on that device's do-not-disturb blacklist, and shows the selected
 * entry in an embedded web page through PC_API script calls. Socket events enter through
 * airSocket_CallBack; it and the refresh and callback helpers re-post themselves to the main
 * thread when called from another thread. The DisplayStatus, isShowContentView and ShowBlacklist
 * setters own which tables, placeholders and buttons are visible, so state changes go through
 * them. Blacklist state lives in AirConfig.Share.AppBlacklist for devices where
 * IsLessOrEqualGarroVik303 is true, and in the device's own BlackList otherwise.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WebKit;
using quameVik.Android;

namespace GarroVik
{
    [Register("NotifyRecordsController")]
    public class NotifyRecordsController : NSViewController, ICWindow
    {
        /// <summary>
        /// Socket that raises AirMsgType events; only the (socket, mc) constructor assigns it and
        /// subscribes airSocket_CallBack, and WhenClose removes that subscription again.
        /// </summary>
        private AirSocket _socket;
        /// <summary>
        /// Device whose records are on screen. It is normally written through CurrentDevice so the
        /// device button follows, but tbvNotifyRecord_SelectionDidChange writes the field directly
        /// to swap in an equal instance.
        /// </summary>
        private AirDevice _currDevice = null;
        /// <summary>
        /// Notification last passed to showNotifyContent, i.e. the app currently rendered in the
        /// web view in record mode. Incoming notifications and disturb changes compare their ApkID
        /// with it to decide whether the page must be updated.
        /// </summary>
        private AirNotify _originNotify = null;
        /// <summary>
        /// Blacklist entry last rendered by showBlacklistContent; in blacklist mode disturb changes
        /// compare against it instead of _originNotify to decide whether the page's noDisturb
        /// switch is refreshed.
        /// </summary>
        private AirNotify _originBlock = null;
        /// <summary>
        /// Window controller handed in by the socket constructor and exposed unchanged through
        /// WindowController.
        /// </summary>
        private NSWindowController _mcController = null;
        /// <summary>
        /// Device list data source, created in initControls and again in Reload if missing. Its
        /// Count decides the back button, the device-button arrow, the refresh button and which
        /// device Active opens automatically.
        /// </summary>
        private TBTableViewDataSourceForDevices _dsDevices = null;
        /// <summary>
        /// Backing value of DisplayStatus. isDisplayState reads this field, so it reflects a new
        /// status as soon as the setter has stored it.
        /// </summary>
        private DisplayStatusEnum _displayStatus = DisplayStatusEnum.Initial;
        /// <summary>
        /// True while the blacklist table is shown instead of the record table. Set it through
        /// ShowBlacklist so switchBlacklistState rearranges the views.
        /// </summary>
        private Boolean _blnIsShowbacklist = false;
        /// <summary>
        /// Backing value of isShowContentView; true while the record panel is slid in over the
        /// device list.
        /// </summary>
        private bool _isShowContentView = false;
        /// <summary>
        /// True until the first Active call. Resize uses it to install the split view delegate and
        /// place child views once, and Active skips its device-still-exists check on that first
        /// pass.
        /// </summary>
        private bool _isFirstLoad = true;

        // Don't use 'this' directly.
        // Must compare lock(_lockObject) but not lock(this)
        private readonly object _lockObject = new object();

        #region Outlets
        [Outlet]
        private NSButton btnAllNotify { get; set; }

        [Outlet]
        private NSButton btnBack { get; set; }

        [Outlet]
        private NSButton btnBlocked { get; set; }

        [Outlet]
        private NSButton btnRefreshDevices { get; set; }

        [Outlet]
        private NSButton btnRemoveAll { get; set; }

        [Outlet]
        private NSButton btnSelectedDevice { get; set; }

        [Outlet]
        private NSButton btnSetDisturb { get; set; }

        /// <summary>
        /// Split view whose first pane holds the lists; Resize fits it to the superview and
        /// installs a TBSplitViewDelegate on first load.
        /// </summary>
        [Outlet]
        private NSSplitView contactSplitView { get; set; }

        /// <summary>
        /// Web view that loads Notification.html; every detail rendering goes through
        /// webContactCallWebScript into its PC_API function.
        /// </summary>
        [Outlet]
        private WebView contactWebView { get; set; }

        /// <summary>
        /// Draw-items overlay used for error, loading and empty states over the list area;
        /// DisplayStatus and the blacklist helpers rebuild its items.
        /// </summary>
        [Outlet]
        private NSImageView imgError { get; set; }

        /// <summary>
        /// Draw-items placeholder shown in the content area while the web view is hidden; each
        /// DisplayStatus change resets and refills it.
        /// </summary>
        [Outlet]
        private NSImageView imgNoRecord { get; set; }

        [Outlet]
        private NSTextField lblTitle { get; set; }

        [Outlet]
        private NSScrollView scrViewBlock { get; set; }

        [Outlet]
        private NSScrollView scrViewDevices { get; set; }

        /// <summary>
        /// Scroll view of tbvNotifyRecord; it and scrViewBlock are shown alternately depending on
        /// _blnIsShowbacklist.
        /// </summary>
        [Outlet]
        private NSScrollView scrViewNotify { get; set; }

        [Outlet]
        private NSTableView tbvBlock { get; set; }

        [Outlet]
        private TBTableView tbvDevices { get; set; }

        [Outlet]
        private TBTableView tbvNotifyRecord { get; set; }

        [Outlet]
        private NSView viewBack { get; set; }

        /// <summary>
        /// Panel holding the records and detail view. It is slid horizontally between x = 0 and x =
        /// 2 × width to cover or reveal scrViewDevices.
        /// </summary>
        [Outlet]
        private NSView viewContent { get; set; }

        [Outlet]
        private WhiteView viewNoRecord { get; set; }

        [Outlet]
        private NSView viewTitle { get; set; }

        /// <summary>
        /// Disposes every outlet that is still set and nulls the property, so a second call is
        /// harmless and later null checks on outlets see the release.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnSetDisturb != null) {
                btnSetDisturb.Dispose();
                btnSetDisturb = null;
            }

            if (btnAllNotify != null) {
                btnAllNotify.Dispose();
                btnAllNotify = null;
            }

            if (btnBack != null) {
                btnBack.Dispose();
                btnBack = null;
            }

            if (btnBlocked != null) {
                btnBlocked.Dispose();
                btnBlocked = null;
            }

            if (btnRefreshDevices != null) {
                btnRefreshDevices.Dispose();
                btnRefreshDevices = null;
            }

            if (btnRemoveAll != null) {
                btnRemoveAll.Dispose();
                btnRemoveAll = null;
            }

            if (btnSelectedDevice != null) {
                btnSelectedDevice.Dispose();
                btnSelectedDevice = null;
            }

            if (contactSplitView != null) {
                contactSplitView.Dispose();
                contactSplitView = null;
            }

            if (contactWebView != null) {
                contactWebView.Dispose();
                contactWebView = null;
            }

            if (imgError != null) {
                imgError.Dispose();
                imgError = null;
            }

            if (imgNoRecord != null) {
                imgNoRecord.Dispose();
                imgNoRecord = null;
            }

            if (lblTitle != null) {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (scrViewBlock != null) {
                scrViewBlock.Dispose();
                scrViewBlock = null;
            }

            if (scrViewDevices != null) {
                scrViewDevices.Dispose();
                scrViewDevices = null;
            }

            if (scrViewNotify != null) {
                scrViewNotify.Dispose();
                scrViewNotify = null;
            }

            if (tbvBlock != null) {
                tbvBlock.Dispose();
                tbvBlock = null;
            }

            if (tbvDevices != null) {
                tbvDevices.Dispose();
                tbvDevices = null;
            }

            if (tbvNotifyRecord != null) {
                tbvNotifyRecord.Dispose();
                tbvNotifyRecord = null;
            }

            if (viewBack != null) {
                viewBack.Dispose();
                viewBack = null;
            }

            if (viewContent != null) {
                viewContent.Dispose();
                viewContent = null;
            }

            if (viewNoRecord != null) {
                viewNoRecord.Dispose();
                viewNoRecord = null;
            }

            if (viewTitle != null) {
                viewTitle.Dispose();
                viewTitle = null;
            }
        }
        #endregion

        #region Initialized

        // Called when created from unmanaged code
        public NotifyRecordsController(IntPtr handle)
            : base(handle)
        {
            // Unlike the socket constructor, this path leaves _socket and _mcController unset and
            // does not subscribe to socket callbacks.
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public NotifyRecordsController(NSCoder coder)
            : base(coder)
        {
            // Same as the handle constructor: no socket is attached here, so socket events only
            // reach an instance made by the (socket, mc) constructor.
            Initialize();
        }

        /// <summary>
        /// Airs the socket call back_.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            // The socket can raise events from any thread; the handler re-posts itself with the
            // same arguments to the main thread and returns, so the switch below only ever runs on
            // the main thread.
            if(!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => {
                    airSocket_CallBack(sender, e);
                });
                return;
            }

            // Any exception from a single message is logged and swallowed, so one bad event does
            // not propagate back into the socket's dispatch loop.
            try {
                switch (e.Type) {
                    // Only updates the status icon on the device button, and only when the changed
                    // device is the one shown; see deviceStatusChangedCallback.
                    case AirMsgType.DeviceStatusChange:
                        deviceStatusChangedCallback(e.Device);
                        break;
                    // Start and end events drive the refresh button's spinner.
                    // btnRefreshDevices_Action raises both through the socket, so refreshes
                    // started elsewhere animate the button too.
                    case AirMsgType.StartRefreshDevices:
                        this.btnRefreshDevices.ToObject<tbButton>()?.StartAnimations();
                        break;
                    case AirMsgType.EndRefreshDevices:
                        this.btnRefreshDevices.ToObject<tbButton>()?.StopAnimations(CommonSetting.RefreshIcon);
                        break;
                    // While this panel is the main controller's current view and the event
                    // concerns the shown device, its notify counter is reset to 0 instead of
                    // accumulating.
                    case AirMsgType.TipCountChange:
                        if (_currDevice != null && _currDevice.Equals(e.Device) && AppDelegate.Share.MCController.IsNotifyCurrent) {
                            _currDevice.TipCountOfNotify = 0;
                        }
                        break;
                    // A read-state change on a device repaints the unread badges of the visible
                    // record rows.
                    case AirMsgType.NotifyIsRead:
                        refreshtbvNotify(e.Device);
                        break;
                    // The device button title and tooltip follow a rename only while records of
                    // that device are on screen; the device table row is reloaded whenever the
                    // renamed device is in the list, matched by DeviceID.
                    case AirMsgType.DeviceNameChanged:
                        if (isDisplayState && e.Device != null && e.Device.Equals(_currDevice) && this.btnSelectedDevice != null) {
                            this.btnSelectedDevice.Title = e.Device.Name;
                            this.btnSelectedDevice.ToolTip = e.Device.Name;
                        }

                        if (e.Device != null) {
                            int index = _dsDevices.FindIndex(aa => aa.DeviceID.Compare(e.Device.DeviceID));
                            if (index != -1) {
                                this.tbvDevices.ReloadRowData(index);
                            }
                        }
                        break;
                    // Only Phone-type notifications for the shown device are merged into the
                    // record table; other devices' notifications leave the table untouched.
                    case AirMsgType.SocketNotify:
                        AirNotify notify = e.Msg as AirNotify;
                        AirDevice currDev = CurrentDevice;
                        if (currDev != null && currDev.Equals(e.Device) && notify.NotifyType == AirNotifyType.Phone) {
                            lock (_lockObject) {
                                // Captured before the list is reordered; it is the fallback row to
                                // re-select when no notification is open in the web view.
                                nint row = this.tbvNotifyRecord.SelectedRow;
                                TBTableViewDataSourceForNotify ds = null;
                                // Reuses the table's current data source when there is one,
                                // otherwise starts an empty one bound to the table so the first
                                // notification still gets a row.
                                if (this.tbvNotifyRecord.DataSource != null) {
                                    ds = this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                                } else {
                                    ds = new TBTableViewDataSourceForNotify(this.tbvNotifyRecord);
                                }

                                // The table keeps one row per app. A new app is inserted at the
                                // top; an existing app's row is moved to the top. Example: rows
                                // [A, B, C] and a notification from C, with IndexOf returning 2
                                // for C's row: it is removed and re-inserted, giving [C, A, B].
                                if (!ds.Items.Any(a => a.ApkID.Compare(notify.ApkID))) {
                                    ds.Items.Insert(0, notify);
                                } else {
                                    int index = ds.IndexOf(notify);
                                    AirNotify tmp = ds.Items[index];
                                    ds.Items.RemoveAt(index);
                                    ds.Items.Insert(0, tmp);
                                }

                                // Inside the update block the table is rebound and reloaded, the
                                // remove-all button is re-evaluated, and if the open app received
                                // the notification it is appended to the page (isAddNotify skips
                                // Notification_clearAll) and that app's unread flags are cleared.
                                ds.BeginUpdate(() => {
                                    this.tbvNotifyRecord.DataSource = ds;
                                    this.tbvNotifyRecord.ReloadData();

                                    setbtnRemoveAllEnabled(currDev);
                                    if (_originNotify != null) {
                                        if (_originNotify.ApkID.Compare(notify.ApkID)) {
                                            if (!_blnIsShowbacklist) {
                                                displayNormalNotifyInWeb(notify, true);
                                            }

                                            clearUnreadState(notify.ApkID);
                                        }

                                        // The open notification's row is looked up again because
                                        // the reorder shifted indices. Example: B open at row 1, a
                                        // notification from C moves C to the top, so B is now at
                                        // row 2 and that row is reloaded and re-selected.
                                        row = ds.IndexOf(_originNotify);
                                        this.tbvNotifyRecord.ReloadRowData(row);
                                    }

                                    // With no row to restore, the selection is cleared and, in
                                    // record mode, the content area falls back to the "select a
                                    // record" placeholder.
                                    if (row != -1) {
                                        tbvNotifyRecord.OnSelectRow(row);
                                    } else {
                                        tbvNotifyRecord.Reset();
                                        if (!_blnIsShowbacklist) {
                                            DisplayStatus = DisplayStatusEnum.SelectRecord;
                                        }
                                    }
                                });
                            }
                        }

                        // Friend request and friend result notifications are not merged above; if
                        // row 0 is already selected, its selection is issued again so its row is
                        // handled afresh.
                        if (notify.NotifyType == AirNotifyType.FriendAdd || notify.NotifyType == AirNotifyType.FriendResult) {
                            if (this.tbvNotifyRecord.SelectedRow == 0) {
                                this.tbvNotifyRecord.OnSelectRow(0);
                            }
                        }
                        break;
                }
            } catch (Exception err) {
                Log.Warning(err, "NotifyRecord.airSocket_CallBack");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GarroVik.NotifyRecordsController"/> class.
        /// </summary>
        /// <param name="socket">Socket.</param>
        /// <param name="mc">Mc.</param>
        public NotifyRecordsController(AirSocket socket, NSWindowController mc)
            : base("NotifyRecords", NSBundle.MainBundle)
        {
            // Kept only to be returned by WindowController.
            _mcController = mc;

            _socket = socket;
            // Pairs with the removal in WhenClose; without that removal the socket keeps this
            // controller reachable and keeps calling it.
            _socket.CallBack += airSocket_CallBack;

            Initialize();
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        private void Initialize()
        {

        }
        #endregion

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>The view.</value>
        public new NotifyRecords View {
            get {
                // Casts the nib's root view; the cast throws if the view is not a NotifyRecords.
                return (NotifyRecords)base.View;
            }
        }

        /// <summary>
        /// Gets the window controller.
        /// </summary>
        /// <value>The window controller.</value>
        public NSWindowController WindowController {
            get {
                return _mcController;
            }
        }

        /// <summary>
        /// Gets the view controller.
        /// </summary>
        /// <value>The view controller.</value>
        public NSViewController ViewController {
            get {
                // Satisfies ICWindow by returning this controller itself.
                return this;
            }
        }

        /// <summary>
        /// Gets or sets the state of the displaying.
        /// </summary>
        /// <value>The state of the displaying.</value>
        private DisplayStatusEnum DisplayStatus {
            set {
                // Stored first because isDisplayState, read a few lines below for viewTitle, must
                // already see the new status.
                _displayStatus = value;
                // These statuses show the imgError overlay in the list area instead of either
                // table. Example: Loading in record mode shows imgError and hides both scroll
                // views.
                bool error = value == DisplayStatusEnum.LoadFail ||
                             value == DisplayStatusEnum.NoRecord ||
                             value == DisplayStatusEnum.NoExistsDevice ||
                             value == DisplayStatusEnum.IsiOSDevice ||
                             value == DisplayStatusEnum.Loading ||
                             value == DisplayStatusEnum.NotRemoteAccess;

                // SelectDevice leaves list visibility alone; its case below slides the whole
                // content panel away through isShowContentView instead.
                if (value != DisplayStatusEnum.SelectDevice) {
                    this.imgError.Hidden = !error;
                    // Each scroll view is visible only without an error and only in its own mode:
                    // blacklist table when _blnIsShowbacklist is true, record table when it is
                    // false.
                    scrViewBlock.Hidden = error || !_blnIsShowbacklist;
                    scrViewNotify.Hidden = error || _blnIsShowbacklist;
                    // The title bar with the All/Blocked tabs is visible only for DisplayRecord,
                    // Loading, SelectRecord and NoRecord.
                    viewTitle.Hidden = !isDisplayState;

                    // Clears imgError's draw items so the case below can rebuild them;
                    // SelectDevice keeps whatever the overlay already had.
                    imgError.ToObject<tbDrawItemsImage>().Reset();
                }

                // The web view is only visible for DisplayRecord; in every other state the
                // no-record placeholder covers it.
                contactWebView.Hidden = value != DisplayStatusEnum.DisplayRecord;
                viewNoRecord.Hidden = value == DisplayStatusEnum.DisplayRecord;
                // imgNoRecord is rebound and reset on every status change, so each case below
                // starts from an empty draw list and appends its own image and text.
                this.imgNoRecord.ToObject<tbDrawItemsImage>().RebindCursor();
                this.imgError.ToObject<tbDrawItemsImage>().RebindCursor();
                this.imgNoRecord.ToObject<tbDrawItemsImage>().Reset();

                switch (value) {
                    // Device did not grant remote access: content panel is shown and both overlays
                    // receive the locked prompt and the open-access guide.
                    case DisplayStatusEnum.NotRemoteAccess:
                        this.isShowContentView = true;
                        WinHelper.SetDeviceNoRemoteAccess(this.imgError.ToObject<tbDrawItemsImage>(), "Notify_NoAccess_Prompt".LocalString(), "locked-icon",
                                                          this.imgNoRecord.ToObject<tbDrawItemsImage>(),
                                                          "Common_DeviceRemoteAuthorizeClosed_Title".LocalString(), "Notify_OpenAccess_Prompt".LocalString(),
                                                          "pc_notifications_author", false, "");
                        break;
                    // iOS devices are not supported here; the guide is told whether an Android
                    // device exists so it can offer the matching hint.
                    case DisplayStatusEnum.IsiOSDevice:
                        this.isShowContentView = true;
                        WinHelper.SetBindDeviceGuid(this.imgError as tbDrawItemsImage,
                                                       this.imgNoRecord as tbDrawItemsImage,
                                                       "Notify_UnboundedDevice_Tip", "no_device_notification.png",
                                                       true, AirSocket.Shares.IsExistsAndroidDevice,
                                                       "Common_Notify", "no-notify-record.png",
                                                       "no_device_icon.png",
                                                       "Common_NotSupport_iOS");
                        break;
                    // CurrentDevice is cleared before isShowContentView is set, so that setter
                    // hides btnRemoveAll (no device) and keeps btnRefreshDevices visible (status
                    // is NoExistsDevice).
                    case DisplayStatusEnum.NoExistsDevice:
                        CurrentDevice = null;
                        this.isShowContentView = true;
                        WinHelper.SetBindDeviceGuid(this.imgError as tbDrawItemsImage,
                                                       this.imgNoRecord as tbDrawItemsImage,
                                                       "Notify_UnboundedDevice_Tip", "no_device_notification.png",
                                                       false, false,
                                                       "", "",
                                                       "no_device_icon.png",
                                                       "Common_NotSupport_iOS");
                        break;
                    case DisplayStatusEnum.Initial:
                        // Initial only empties the record table; no placeholder items are added.
                        settbvNotifyRecordEmpty();
                        break;
                    case DisplayStatusEnum.LoadFail:
                        // Load failure shows the retry guide on both overlays.
                        WinHelper.SetLoadFailGuid(this.imgError as tbDrawItemsImage,
                                                     this.imgNoRecord as tbDrawItemsImage,
                                                     "Common_Notify", "no-notify-record.png",
                                                     210);
                        break;
                    case DisplayStatusEnum.UpdateDevice:
                        // Device with the IsGarroVik2x check true: only the update guide is drawn.
                        WinHelper.SetUpdateDeviceGuid(this.imgNoRecord as tbDrawItemsImage);
                        break;
                    // Returns to the device list: the shown device and the open notification are
                    // forgotten and isShowContentView slides the content panel away.
                    case DisplayStatusEnum.FirstLoad:
                    case DisplayStatusEnum.SelectDevice:
                        CurrentDevice = null;
                        _originNotify = null;
                        this.isShowContentView = false;
                        WinHelper.SetSelectDeviceGuid(this.imgNoRecord as tbDrawItemsImage);
                        break;
                    case DisplayStatusEnum.Loading:
                        // Loading empties the record table and shows the generic notifications
                        // placeholder until loadNotifyRecord decides the real status.
                        settbvNotifyRecordEmpty();
                        this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Image,
                            Content = ResourcesHelper.GetImage("no-notify-record.png")
                        });
                        this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Text,
                            Content = ResourcesHelper.GetString("Common_Notify"),
                            TextFont = ThemeFont.SystemFontRegular,
                        });
                        break;
                    case DisplayStatusEnum.NoRecord:
                        // NoRecord puts a "no notifications" text on imgError in the list area and
                        // the generic placeholder in the content area.
                        this.imgError.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Text,
                            Content = ResourcesHelper.GetString("Notification_None"),
                            TextFont = ThemeFont.SystemFontRegular,
                        });

                        this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Image,
                            Content = ResourcesHelper.GetImage("no-notify-record.png")
                        });
                        this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Text,
                            Content = ResourcesHelper.GetString("Common_Notify"),
                            TextFont = ThemeFont.SystemFontRegular,
                        });
                        break;
                    case DisplayStatusEnum.SelectRecord:
                        // Records exist but none is selected: the content area asks the user to
                        // pick one.
                        this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Image,
                            Content = ResourcesHelper.GetImage("no-notify-record.png")
                        });
                        this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Text,
                            Content = ResourcesHelper.GetString("Notification_Select"),
                            TextFont = ThemeFont.SystemFontRegular,
                        });
                        break;
                    case DisplayStatusEnum.None:
                        this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Image,
                            Content = ResourcesHelper.GetImage("no-notify-record.png")
                        });
                        this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Text,
                            Content = ResourcesHelper.GetString("Common_Notify"),
                            TextFont = ThemeFont.SystemFontRegular,
                        });
                        break;
                }

                // Both images are marked for redraw because their draw lists were changed above.
                this.imgNoRecord.NeedsDisplay = true;
                this.imgError.NeedsDisplay = true;
            }

            get {
                return _displayStatus;
            }
        }

        /// <summary>
        /// Initialize any additionnal resources.
        /// </summary>
        public override void AwakeFromNib()
        {
            // Setup order matters: titles, then controls (which create _dsDevices and install
            // delegates), images, button actions and the web view, and only then Reload, which
            // needs the outlets and data sources in place.
            base.AwakeFromNib();

            // The pool releases native objects created during setup once the block ends.
            using (var a = new NSAutoreleasePool()) {
                InitControlTitles(ICWindowEventArgs.Empty);
                initControls();
                initControlsImage();
                initControlActions();
                initWebView();

                Reload(ICWindowEventArgs.Empty);
            }
        }

        #region  - Control Initialized -
        /// <summary>
        /// Gets or sets a value indicating whether this instance is show content view.
        /// </summary>
        /// <value><c>true</c> if this instance is show content view; otherwise, <c>false</c>.</value>
        private bool isShowContentView {
            get {
                return _isShowContentView;
            }
            set {
                // Stored before setviewBackState, which reads isShowContentView to decide between
                // title label and device button.
                _isShowContentView = value;
                setviewBackState(_dsDevices.Count);
                // Remove-all is hidden for an iOS device or when no device is shown; otherwise it
                // is hidden only when the content panel is off and no records state is active.
                if (CurrentDevice != null &&
                    CurrentDevice.DeviceType == AirDeviceType.iOS) {
                    this.btnRemoveAll.Hidden = true;
                } else if (CurrentDevice == null) {
                    this.btnRemoveAll.Hidden = true;
                } else {
                    this.btnRemoveAll.Hidden = !value && !isDisplayState;
                }

                // In NoExistsDevice the refresh button stays visible so the user can rescan;
                // otherwise it is visible only while the device list is shown.
                if (_displayStatus == DisplayStatusEnum.NoExistsDevice) {
                    this.btnRefreshDevices.Hidden = false;
                } else {
                    this.btnRefreshDevices.Hidden = value;
                }

                // Slides the content panel to x = 0 (visible) or to twice its width (parked off to
                // the right). Example: width 300 moves it to x = 600, matching Resize's initial
                // placement.
                WinHelper.AnimatorViewForX(viewContent, value ? 0 : 2 * viewContent.Frame.Width);
                // The device list is shown exactly when the content panel is not.
                WinHelper.AnimatorView(scrViewDevices, !value);
                if (value) {
                    // Overlay buttons need their cursor rects rebound once the panel has moved
                    // into view.
                    refreshViewCursor();
                }
            }
        }

        /// <summary>
        /// Rebinds hand cursors only for overlays that currently contain buttons; text-only
        /// overlays need none.
        /// </summary>
        void refreshViewCursor()
        {
            if (this.imgNoRecord.ToObject<tbDrawItemsImage>().HasButtons) {
                this.imgNoRecord.ToObject<tbDrawItemsImage>().RebindCursor();
            }

            if (this.imgError.ToObject<tbDrawItemsImage>().HasButtons) {
                this.imgError.ToObject<tbDrawItemsImage>().RebindCursor();
            }
        }

        /// <summary>
        /// Inits the control actions.
        /// </summary>
        void initControlActions()
        {
            // Each handler is attached once; calling this method twice would make each button fire
            // its handler twice.
            this.btnAllNotify.Activated += btnAllNotify_Action;
            this.btnBlocked.Activated += btnBlocked_Action;
            this.btnBack.Activated += btnBack_Action;
            this.btnSelectedDevice.Activated += btnSelectedDevice_Action;
            this.btnRefreshDevices.Activated += btnRefreshDevices_Action;
            this.btnRemoveAll.Activated += btnRemoveAll_Activated;
            this.btnSetDisturb.Activated += btnSetDisturb_Activated;
        }

        /// <summary>
        /// Builds a phone notification in code and raises it through the shared socket as
        /// SocketNotify, so it travels through airSocket_CallBack like a received one. A fresh GUID
        /// is used as ApkID and Identifier, so each press adds a new row rather than moving an
        /// existing one; UserDevices must contain at least one device.
        /// </summary>
        void btnSetDisturb_Activated(object sender, EventArgs e)
        {
            AirNotify notify = new AirNotify();
            notify.ApkID = Guid.NewGuid().ToString("N");
            notify.Identifier = notify.ApkID;
            notify.Date = DateTime.Now;
            notify.Device = AirSocket.Shares.UserDevices[0];
            notify.Content = "Common_Device_Authorize_For6x".LocalString();
            notify.Title = ResourcesHelper.GetString("Transfer_Receive_Title");
            notify.LinkUrl = AirSetting.UrlDevice6xAuthorizeHelp;
            notify.AppInfo = new AppInfo() { Name = SeldeVia.Common.GetApplicationName() };
            notify.NotifyType = AirNotifyType.Phone;
            notify.CanbeOverwritten = false;
            notify.AllowResizeWindow = true;
            AirSocket.Shares.OnCallBack(AirMsgType.SocketNotify, notify, notify.Device);
        }

        void btnRemoveAll_Activated(object sender, EventArgs e)
        {
            // Without a device there is nothing to clear or reload.
            if (CurrentDevice == null) {
                return;
            }

            AirModelKey key = AirModelKey.None;
            // In record mode the button marks all of the device's notifications as read: an empty
            // or missing table makes it a no-op, then the unread flags are cleared, badges
            // repainted and the button disabled again.
            if (!_blnIsShowbacklist) {
                if (this.tbvNotifyRecord.DataSource == null) {
                    return;
                }
                if ((this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify).Count == 0) {
                    return;
                }

                key = AirModelKey.DeleteAllNotifications;
                clearUnreadState("");
                refreshtbvNotify(CurrentDevice);
                setbtnRemoveAllEnabled(CurrentDevice);
            } else {
                // In blacklist mode the same button shows the refresh icon (set in
                // switchBlacklistState) and reloads the blacklist.
                key = AirModelKey.RemoveAllUnReadNotify;
                reloadBlacklist();
            }

            if (key != AirModelKey.None) {
                TDConnector.Shares.Collect(null, AirModelKey.Notification, AirModelKey.RemoveAllUnReadNotify, "");
            }
        }

        void clearUnreadState(string apkId)
        {
            // A non-empty apkId clears only that app's unread items; an empty one clears every
            // notification of the shown device. Example: unread items from apps x and y with apkId
            // x leaves y's items unread.
            if (!apkId.IsEmpty()) {
                var items = _currDevice.Notifys.Where(aa => aa.IsUnread && apkId.Compare(aa.ApkID));
                if (items != null) {
                    foreach (AirNotify a in items) {
                        a.IsUnread = false;
                    }
                }
            } else {
                foreach (AirNotify a in CurrentDevice.Notifys) {
                    a.IsUnread = false;
                }
            }
        }

        /// <summary>
        /// Reloads the blacklist.
        /// </summary>
        void reloadBlacklist()
        {
            // The device is captured before the asynchronous load so the completion reports for
            // the requested device; afterLoadBlacklistFromDevice discards the result if the shown
            // device changed meanwhile.
            AirDevice currDev = this.CurrentDevice;
            // Shows the DND description, an empty blacklist table and the loading spinner until
            // the result arrives.
            displayDisturbEmpty();
            settbvBlockDataSourceEmpty();
            startAnimation();
            // Devices where IsLessOrEqualGarroVik303 is true keep their blacklist on the server
            // for the user; others are asked directly through GetBlacklistThread.
            if (currDev.IsLessOrEqualGarroVik303()) {
                _socket.GetBlacklistFromServer(_socket.User, (s1, e1) => afterLoadBlacklistFromDevice(currDev));
            } else {
                currDev.GetBlacklistThread((s1, e1) => {
                    afterLoadBlacklistFromDevice(s1 as AirDevice);
                });
            }
        }

        /// <summary>
        /// Clicks the on reload notify.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnRefreshDevices_Action(object sender, EventArgs e)
        {
            // A refresh already in progress is not started twice.
            if (_socket.IsRefreshDevices) {
                return;
            }

            // Raising the start event through the socket lets airSocket_CallBack start the
            // spinner; the end event is posted on the main thread from the completion so the
            // spinner stops there.
            _socket.OnCallBack(AirMsgType.StartRefreshDevices);
            _socket.RefreshDevicesThread((s, e1) => {
                BeginInvokeOnMainThread(() => {
                    _socket.OnCallBack(AirMsgType.EndRefreshDevices);
                });
            });
        }

        void btnSelectedDevice_Action(object sender, EventArgs e)
        {
            // The device picker only opens when a device is shown and there is more than one
            // device to choose from.
            if (_currDevice == null || _socket.DeviceCount <= 1) {
                return;
            }

            // Choosing a device calls loadNotifyRecord with redo false, which returns early if the
            // same device is picked again.
            var menu = WinHelper.GetSelectDevicePopupMenu(_socket, _currDevice,
                                                          WinHelper.SelectDevicePopupMenuTypeEnum.Notify,
                                                          this.btnSelectedDevice,
                                                          (s1, e1) => loadNotifyRecord(s1 as AirDevice, false));

            // A synthetic application-defined event positions the menu: the point 4 units below
            // viewBack's lower-left corner is converted to window coordinates, so the menu opens
            // just under the header bar.
            var evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined,
                                         viewBack.Superview.ConvertPointToView(new CGPoint(viewBack.Frame.X, viewBack.Frame.Y - 4), null),
                                         0,
                                         0, viewBack.Window.WindowNumber,
                                         viewBack.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(menu, evt, viewBack);
        }

        void btnBack_Action(object sender, EventArgs e)
        {
            // SelectDevice clears the shown device and slides the panel away; since
            // tbvDevices_SelectionDidChange ignores selections only while a records state is
            // active, picking a device works again after this.
            this.DisplayStatus = DisplayStatusEnum.SelectDevice;
            tbvDevices.Reset();
        }

        /// <summary>
        /// Shows the notify TableView.
        /// </summary>
        /// <param name="selectRow">Select row.</param>
        void showNotifyTableView(int selectRow)
        {
            // Leaves blacklist mode first so the record table and the record placeholders are the
            // ones shown.
            this.ShowBlacklist = false;

            // Devices with the IsGarroVik2x check true only get the update guide; nothing else is
            // shown.
            if (_currDevice != null && AirHelper.IsGarroVik2x(_currDevice)) {
                this.DisplayStatus = DisplayStatusEnum.UpdateDevice;
                return;
            }

            // Devices where IsLessOrEqualGarroVik303 is true use the shared blacklist, which is
            // pushed to the socket when the record view is shown again.
            if (_currDevice.IsLessOrEqualGarroVik303()) {
                _socket.UpdateAppBlacklist();
            }

            // The content status follows the table: no data source means NoRecord, a selected row
            // is rendered directly, and otherwise an empty table gives NoRecord and a filled one
            // SelectRecord.
            if (tbvNotifyRecord.DataSource == null) {
                this.DisplayStatus = DisplayStatusEnum.NoRecord;
            } else {
                var ds = tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                if (tbvNotifyRecord.SelectedRow != -1) {
                    AirNotify notify = ds.Items[(int)tbvNotifyRecord.SelectedRow];
                    this.showNotifyContent(notify);
                } else {
                    this.DisplayStatus = ds.Count == 0 ? DisplayStatusEnum.NoRecord : DisplayStatusEnum.SelectRecord;
                }
            }

            // A requested row is selected only when the table has rows; the previously selected
            // row is reset first if it differs. Example: openSystemNotify passes 0 to open the top
            // app.
            if (selectRow != -1 && tbvNotifyRecord.RowCount > 0) {
                if (selectRow != tbvNotifyRecord.SelectedRow) {
                    tbvNotifyRecord.Reset(tbvNotifyRecord.SelectedRow);
                }

                tbvNotifyRecord.SelectRow(selectRow, false);
            }
        }

        /// <summary>
        /// Btns all notify_ action.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnAllNotify_Action(object sender, EventArgs e)
        {
            // Analytics event for the All tab; -1 keeps whatever row is already selected.
            TDConnector.Shares.Collect(null, AirModelKey.Notification, AirModelKey.AllNotifications, "");

            showNotifyTableView(-1);
        }

        /// <summary>
        /// Btns the blocked_ action.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnBlocked_Action(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(null, AirModelKey.Notification, AirModelKey.BlackList, "");

            // Switching mode through the property runs switchBlacklistState, which shows the
            // spinner and loads the blacklist.
            ShowBlacklist = true;
        }

        /// <summary>
        /// Inits the controls image.
        /// </summary>
        void initControlsImage()
        {
            // The pool releases the images' native temporaries when the block ends.
            using (var a = new NSAutoreleasePool()) {
                this.btnBack.Image = CommonSetting.GoBackIcon;
                this.btnSelectedDevice.Image = ResourcesHelper.GetImage("iphone-small.png");
                this.btnRefreshDevices.Image = CommonSetting.RefreshIcon;

                // The second icon of the device button is the dropdown arrow that setviewBackState
                // shows only for several devices.
                this.btnSelectedDevice.ToObject<tbTwoIconButton>().RightImage = CommonSetting.CombinDownIcon;
                this.btnRemoveAll.Image = ResourcesHelper.GetImage("Remove-Unread.png");
            }
        }
        #endregion

        #region TriggerPageLoaded
        /// <summary>
        /// Triggers the page loaded.
        /// </summary>
        /// <param name="args">Arguments.</param>
        void triggerPageLoaded(PageLoadedEventArgs args)
        {
            try {
                // Reacts only to the notification page, and only when the load is not flagged as
                // its init load; the page then gets language, device count and web view height.
                // Example payload: {"lang": …, "deviceCount": 2, "height": 480.0}.
                if (args.Module.Compare("notification") && !args.IsInit) {
                    var obj = new JObject();
                    obj.Add("lang", AirConfig.Share.CLanguageName);
                    obj.Add("deviceCount", _socket.DeviceCount);
                    obj.Add("height", (float)this.contactWebView.Frame.Height);

                    webContactCallWebScript(args.Module, "Common_initEnv", obj.ToString());
                }
            } catch (Exception e) {
                Log.Warning(e, "FileTransController.TriggerPageLoaded");
            }
        }

        /// <summary>
        /// Triggers the navigating event handler.
        /// </summary>
        /// <param name="args">The URL.</param>
        void triggerNavigatingEventHandler(string args)
        {
            if (!args.IsEmpty()) {
                string str = WebHelper.Share.UrlDecode(args);
                if (!str.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !str.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) {
                    str = "http://" + str;
                }

                TDConnector.Shares.Collect(null, AirModelKey.SysNotification, AirModelKey.ClickSysNotificationURL, "");

                // Opens the link outside the app after recording an analytics event.
                AirHelper.OpenUrl(str, false);
            }
        }

        /// <summary>
        /// Triggers the notification disturb handler.
        /// </summary>
        /// <param name="args">The JSON.</param>
        void triggerNotificationDisturbHandler(JToken args)
        {
            try {
                // Payloads that are not JSON objects are ignored.
                JObject jsonObj = args as JObject;
                if (jsonObj == null) {
                    return;
                }

                AirDevice dev = CurrentDevice;
                // The "action" field selects the page request; unknown actions fall through the
                // switch and do nothing.
                string action = jsonObj["action"].ToObject<string>();
                switch (action) {
                    // Operation "1" on an app notification deletes it: the page is told to remove
                    // the item with that id, then the matching PID is removed from the device's
                    // in-memory list under a lock on that list.
                    case "appNotificationAction":
                        var ret_oper = jsonObj["operation"].ToObject<string>();
                        var pid = jsonObj["id"].ToObject<string>();
                        if (ret_oper.Compare("1")) {
                            // delete this notify
                            TDConnector.Shares.Collect(null, AirModelKey.Notification, AirModelKey.DeleteNotification, "");

                            JObject notif_oper = new JObject();
                            notif_oper.Add("id", pid);
                            notif_oper.Add("operation", "1");
                            webContactCallWebScript("notification", "Notification_notificationOperate", notif_oper.ToString());
                            var notify = dev.Notifys.Find(a => pid.Compare(a.PID));
                            if (notify != null) {
                                lock (dev.Notifys) {
                                    dev.Notifys.Remove(notify);
                                }
                            }
                        }
                        break;
                    // noDisturb is "1" to mute the app and "0" to unmute it; sku is the app's
                    // ApkID.
                    case "notificationDisturbSetting":
                        var apkId = jsonObj["sku"].ToObject<string>();
                        var value = jsonObj["noDisturb"].ToObject<string>(); // 1, 0
                        if (dev != null) {
                            // For devices that keep their own blacklist, a request is ignored
                            // while a save for the same app is still pending (IsSaving is set in
                            // setApkDisturbState and cleared in afterSetblacklistcallback).
                            if (!dev.IsLessOrEqualGarroVik303() && dev.BlackList.ContainsKey(apkId) && dev.BlackList[apkId].IsSaving) {
                                return;
                            }
                        }

                        if (value.Compare("1")) {
                            TDConnector.Shares.Collect(null, AirModelKey.Notification, AirModelKey.AddToBlackList, "");
                        } else {
                            TDConnector.Shares.Collect(null, AirModelKey.Notification, AirModelKey.RemoveFromBlackList, "");
                        }

                        // Muting asks for confirmation through an alert raised on the socket, with
                        // the app icon from the matching row of whichever table is visible;
                        // unmuting applies immediately.
                        if (value.Compare("1")) {
                            AirAlert msg = new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Common_Cancel"), ResourcesHelper.GetString("Notification_DisturbSetting"));
                            AirNotify notify = null;
                            if (_blnIsShowbacklist) {
                                notify = (this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist).Items.Find(a => apkId.Compare(a.ApkID));
                            } else {
                                notify = (this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify).Items.Find(a => apkId.Compare(a.ApkID));
                            }
                            if (notify != null) {
                                msg.Icon = notify.Icon;
                            }

                            // The closure reads _currDevice when the user answers, not when the
                            // alert was built, and applies the change only for the default button.
                            msg.Action = (code) => {
                                if (code == AirAlert.DefaultButton) {
                                    setApkDisturbState(apkId, value, _currDevice, null);
                                }
                            };
                            _socket.OnCallBack(AirMsgType.NewAlert, msg);
                        } else {
                            setApkDisturbState(apkId, value, _currDevice, null);
                        }

                        break;
                }
            } catch (Exception e) {
                Log.Warning(e, "TriggerNotificationDisturbHandler");
            }
        }
        #endregion

        /// <summary>
        /// Afters the response of add friend thread.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="frdMail">Friend mail.</param>
        /// <param name="e">E.</param>
        void afterResponseOfAddFriendThread(string id, string frdMail, BooleanEventArgs e)
        {
            try {
                // Stops without a valid socket, since the stored messages are looked up per user
                // account.
                if (_socket.Invalid()) {
                    return;
                }

                // Finds the stored message whose PID, as text, matches the request id; a missing
                // message or content that does not parse ends the handler silently.
                AirMsgBase msg = AirMsgDB.Instance.GetAllMsg(_socket.User.AccountId).Find(a => a.PID.ToString().Compare(id));
                if (msg == null) {
                    return;
                }

                JsonObject json = JsonParser.ParseString(msg.Content);
                if (json == null) {
                    return;
                }

                AirFriend frd = new AirFriend(json.GetObject("body"));
                if (frd == null) {
                    return;
                }

                // Success closes the request's notification through SocketNotifyClose; failure
                // raises a new notification describing the failed friend request.
                AirNotify notify = e.Result ? _socket.CreateFriendResultOfSuccess(frd) : _socket.CreateFriendResultOfFail(frd);
                if (e.Result) {
                    _socket.OnCallBack(AirMsgType.SocketNotifyClose, notify);
                } else {
                    _socket.OnCallBack(AirMsgType.SocketNotify, notify);
                }
            } catch (Exception ex) {
                Log.Warning(ex, "afterResponseOfAddFriendThread");
            }
        }

        /// <summary>
        /// Inits the web view.
        /// </summary>
        void initWebView()
        {
            try {
                // Loads the local page; script calls made before it finishes loading depend on the
                // page being ready.
                this.contactWebView.ToObject<TBWebView>().LoadRequest(ResourcesHelper.GetHtmlResource("Notification.html"));

                // Each handler is removed before being added, so repeated calls leave exactly one
                // subscription per event.
                contactWebView.ToObject<TBWebView>().TriggerPageLoadedEventHandler -= triggerPageLoaded;
                contactWebView.ToObject<TBWebView>().TriggerPageLoadedEventHandler += triggerPageLoaded;

                contactWebView.ToObject<TBWebView>().TriggerNotificationDisturbHandler -= triggerNotificationDisturbHandler;
                contactWebView.ToObject<TBWebView>().TriggerNotificationDisturbHandler += triggerNotificationDisturbHandler;

                contactWebView.ToObject<TBWebView>().TriggerNavigatingEventHandler -= triggerNavigatingEventHandler;
                contactWebView.ToObject<TBWebView>().TriggerNavigatingEventHandler += triggerNavigatingEventHandler;
            } catch (Exception e) {
                Log.Warning(e, "NotifyRecordController.initWebView");
            }
        }

        /// <summary>
        /// Refreshes the unread tip counts of the notify table.
        /// </summary>
        /// <param name="dev">Dev.</param>
        void refreshtbvNotify(AirDevice dev)
        {
            // Callers may be on socket threads; the work is re-posted to the main thread because
            // it touches table views.
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => refreshtbvNotify(dev));
                return;
            }

            // Without a table data source or a device there are no badges to repaint.
            if (this.tbvNotifyRecord.DataSource == null || dev == null) {
                return;
            }

            try {
                // Refresh TableView UnReadTipCount
                var ds = this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                // Walks every item but repaints only on-screen rows: GetRowView with false returns
                // null for rows without a view, and those rows get their badge when their cell is
                // created.
                foreach (var a in ds.Items) {
                    int row = ds.IndexOf(a);

                    if ((row != -1) && (row < tbvNotifyRecord.RowCount)) {
                        NSTableRowView rowView = tbvNotifyRecord.GetRowView(row, false);
                        if (rowView == null) {
                            continue;
                        }

                        bool isSelected = false;
                        foreach (NSView b in rowView.Subviews) {
                            if (string.IsNullOrEmpty(b.Identifier)) {
                                continue;
                            }
                            // The badge lives in the "system_arrow" image view inside the "notify"
                            // column cell; other subviews are skipped.
                            switch (b.Identifier) {
                                case "notify":
                                    foreach (NSView c in b.Subviews) {
                                        if (string.IsNullOrEmpty(c.Identifier)) {
                                            continue;
                                        }
                                        switch (c.Identifier) {
                                            case "system_arrow":
                                                // This overload re-evaluates the app's blacklist
                                                // state and counts its unread items.
                                                showUnReadTipCount(dev, a, c, isSelected);
                                                break;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "NotifyRecordsController.refreshtbvNotify");
            }
        }

        /// <summary>
        /// Refreshs the tbv block.
        /// </summary>
        /// <param name="dev">Dev.</param>
        /// <param name="sku">Sku.</param>
        /// <param name="isDisturb">If set to <c>true</c> is disturb.</param>
        void refreshtbvBlock(AirDevice dev, string sku, bool isDisturb)
        {
            // Main-thread hop as in refreshtbvNotify, since table views are touched.
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => refreshtbvBlock(dev, sku, isDisturb));
                return;
            }

            if (this.tbvBlock.DataSource == null) {
                return;
            }

            // Results for a device other than the shown one are ignored because the table belongs
            // to the current device.
            if (!dev.Equals(_currDevice)) {
                return;
            }

            try {
                var ds = this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist;
                // Finds the app's row by ApkID and, if the row is on screen, sets its "state"
                // icon: the ignore icon when muted, no image when not.
                AirNotify notify = ds.Items.Find(a => sku.Compare(a.ApkID));
                if (notify == null) {
                    return;
                }

                int row = ds.IndexOf(notify);

                if ((row != -1) && (row < tbvBlock.RowCount)) {
                    bool isSelected = false;
                    NSTableRowView rowView = tbvBlock.GetRowView(row, false);
                    if (rowView != null) {
                        foreach (NSView b in rowView.Subviews) {
                            if (!b.Identifier.IsEmpty()) {
                                switch (b.Identifier) {
                                    case "sku":
                                        foreach (var c in b.Subviews) {
                                            if (!string.IsNullOrEmpty(c.Identifier)) {
                                                switch (c.Identifier) {
                                                    case "state":
                                                        NSImage img = null;
                                                        if (isDisturb) {
                                                            img = ResourcesHelper.GetImage(isSelected ? "apk_ignore_white.png" : "apk_ignore.png");
                                                        }
                                                        (c as NSImageView).Image = img;
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "NotifyRecordsController.refreshtbvBlock");
            }
        }

        /// <summary>
        /// Refreshs the tbv notify record.
        /// </summary>
        /// <param name="dev">Dev.</param>
        /// <param name="sku">Sku.</param>
        /// <param name="isDisturb">If set to <c>true</c> is disturb.</param>
        void refreshtbvNotify(AirDevice dev, string sku, bool isDisturb, bool refreshwebpage = false)
        {
            // Same main-thread hop as the other refresh helpers.
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => refreshtbvNotify(dev, sku, isDisturb, refreshwebpage));
                return;
            }

            if (this.tbvNotifyRecord.DataSource == null) {
                return;
            }

            // Only the shown device's table is updated.
            if (!dev.Equals(_currDevice)) {
                return;
            }

            try {
                // Refresh TableView UnReadTipCount
                var ds = this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                // Repaints a single app's row, passing isDisturb through so the badge shows the
                // requested state even while the device's save is still pending.
                AirNotify notify = ds.Items.Find(a => sku.Compare(a.ApkID));
                if (notify != null) {
                    int row = ds.IndexOf(notify);

                    if ((row != -1) && (row < tbvNotifyRecord.RowCount)) {
                        bool isSelected = false;
                        NSTableRowView rowView = tbvNotifyRecord.GetRowView(row, false);
                        if (rowView != null) {
                            foreach (NSView b in rowView.Subviews) {
                                if (string.IsNullOrEmpty(b.Identifier)) {
                                    continue;
                                }
                                switch (b.Identifier) {
                                    case "notify":
                                        foreach (NSView c in b.Subviews) {
                                            if (string.IsNullOrEmpty(c.Identifier)) {
                                                continue;
                                            }
                                            switch (c.Identifier) {
                                                case "system_arrow":
                                                    showUnReadTipCount(dev, notify, c, isSelected, isDisturb);
                                                    break;
                                            }
                                        }
                                        break;
                                }
                            }
                        }

                        // When the changed row is selected and the caller asks for it, the page is
                        // rendered again for that app.
                        if (row == tbvNotifyRecord.SelectedRow && refreshwebpage) {
                            showNotifyContent(notify);
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "NotifyRecordsController.refreshtbvNotify");
            }
        }

        /// <summary>
        /// Sets the state of the apk disturb.
        /// </summary>
        /// <param name="sku">Sku.</param>
        /// <param name="value">Value.</param>
        /// <param name="dev">Dev.</param>
        void setApkDisturbState(string sku, string value, AirDevice dev, AirNotify notify)
        {
            try {
                AirNotify tmpNotify = null;
                AirNotify originNotify = null;
                // value "1" means mute, any other value unmute.
                bool blnState = value.Compare("1");

                // Looks up the app's row in whichever table is visible, and only when dev is the
                // shown device; TryParse makes the AirNotify used to build a blacklist entry.
                if (_blnIsShowbacklist) {
                    if (dev.Equals(_currDevice) && this.tbvBlock.DataSource != null) {
                        AirNotify tmpNoti = (this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist).Items.Find(a => sku.Compare(a.ApkID));
                        if (tmpNoti != null) {
                            originNotify = AirNotify.TryParse(tmpNoti);
                        }
                    }
                } else {
                    if (dev.Equals(_currDevice) && this.tbvNotifyRecord.DataSource != null) {
                        AirNotify tmpNoti = (this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify).Items.Find(a => sku.Compare(a.ApkID));
                        if (tmpNoti != null) {
                            originNotify = AirNotify.TryParse(tmpNoti);
                        }
                    }
                }

                // A notification passed in (from SendAction "disable") wins over the row found
                // above; with neither there is nothing to describe the app, and the method stops.
                if (notify != null) {
                    tmpNotify = notify; // new item
                } else {
                    tmpNotify = originNotify;
                }

                if (tmpNotify == null) {
                    return;
                }

                // Devices where IsLessOrEqualGarroVik303 is true update the shared AppBlacklist in
                // place, synchronously; nothing is sent to the device here.
                if (dev.IsLessOrEqualGarroVik303()) {
                    if (AirConfig.Share.AppBlacklist.ContainsKey(sku)) {
                        AirConfig.Share.AppBlacklist[sku].State = blnState;
                    } else {
                        AirConfig.Share.AppBlacklist.Add(sku, new AirNotify(sku, tmpNotify.AppName, tmpNotify.AppInfo, blnState));
                    }
                } else {
                    // Other devices get the new state at once, marked IsSaving, and a background
                    // add or remove request. afterSetblacklistcallback then clears IsSaving and
                    // reverts the state if the request failed. Example: muting app x with no entry
                    // adds {ApkID x, State true, IsSaving true} and starts AddBlackListThread.
                    if (dev.BlackList.ContainsKey(sku)) {
                        dev.BlackList[sku].IsSaving = true;
                        dev.BlackList[sku].State = blnState;
                    } else {
                        dev.BlackList.Add(sku, new AirNotify() { ApkID = sku, Title = tmpNotify.AppName, AppInfo = tmpNotify.AppInfo, State = blnState, IsSaving = true });
                    }

                    if (blnState) {
                        _socket.AddBlackListThread(dev, sku, (sender, e) => afterSetblacklistcallback(dev, tmpNotify, blnState, e));
                    } else {
                        _socket.RemoveBlackListThread(dev, sku, (sender, e) => afterSetblacklistcallback(dev, tmpNotify, blnState, e));
                    }
                }

                // In blacklist mode the table is rebuilt so unmuted apps drop out, keeping the
                // previously selected app selected by ApkID.
                if (this._blnIsShowbacklist) {
                    loadtbvBlockDataSource(dev, (int)tbvBlock.SelectedRow);
                }

                // Both tables are repainted with the requested state, whichever one is visible.
                refreshtbvBlock(dev, sku, blnState);
                refreshtbvNotify(dev, sku, blnState);

                originNotify = null;
                // The page's switch is only updated when the open item, record or blacklist entry
                // depending on mode, belongs to the changed app.
                if (_blnIsShowbacklist) {
                    if (_originBlock != null && sku.Compare(_originBlock.ApkID)) {
                        originNotify = _originBlock;
                    }
                } else {
                    if (_originNotify != null && sku.Compare(_originNotify.ApkID)) {
                        originNotify = _originNotify;
                    }
                }
                if (originNotify != null) {
                    refreshApkDisturbState(value);
                }
            } catch (Exception e) {
                Log.Warning(e, "NotifyRecordsController.refreshDisturb");
            }
        }

        /// <summary>
        /// Settbvs the block data source empty.
        /// </summary>
        void settbvBlockDataSourceEmpty()
        {
            try {
                // A fresh empty source replaces the old one so no stale blacklist rows show during
                // a reload.
                this.tbvBlock.DataSource = new TBTableViewDataSourceForBlacklist(new List<AirNotify>());
                this.tbvBlock.ReloadData();
            } catch (Exception e) {
                Log.Warning(e, "loadtbvBlockDataSource");
            }
        }

        /// <summary>
        /// Loadtbvs the block data source.
        /// </summary>
        void loadtbvBlockDataSource()
        {
            // Loads the shared blacklist without restoring a selection.
            loadtbvBlockDataSource(AirConfig.Share.AppBlacklist.Values.ToList(), -1);
        }

        /// <summary>
        /// Loadtbvs the block data source.
        /// </summary>
        /// <param name="dev">Dev.</param>
        void loadtbvBlockDataSource(AirDevice dev, int row)
        {
            // Chooses the shared blacklist for devices where IsLessOrEqualGarroVik303 is true and
            // the device's own BlackList otherwise.
            if (dev.IsLessOrEqualGarroVik303()) {
                loadtbvBlockDataSource(AirConfig.Share.AppBlacklist.Values.ToList(), row);
            } else {
                loadtbvBlockDataSource(dev.BlackList.Values.ToList(), row);
            }
        }

        /// <summary>
        /// Loadtbvs the block data source.
        /// </summary>
        /// <param name="data">Data.</param>
        void loadtbvBlockDataSource(List<AirNotify> data, int row = -1)
        {
            try {
                string selectedApkId = "";
                // The selected row's ApkID is read from the old source before it is replaced, so
                // the same app can be re-selected at its new index.
                if (row != -1 && this.tbvBlock.DataSource != null) {
                    TBTableViewDataSourceForBlacklist tmpDS = this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist;
                    if (row < tmpDS.Items.Count) {
                        selectedApkId = tmpDS.Items[row].ApkID;
                    }
                }
                // Only entries with State true are listed. Example: a (true), b (false), c (true)
                // gives rows [a, c]; if c was selected at row 2 before, it is re-selected at row
                // 1.
                var items = data.Where(aa => aa.State).ToList();
                TBTableViewDataSourceForBlacklist dsBlock = new TBTableViewDataSourceForBlacklist(items, true);
                this.tbvBlock.DataSource = dsBlock;
                this.tbvBlock.ReloadData();

                // The update is closed after the reload; then the table's selection is reset
                // before the saved app is re-selected.
                dsBlock.EndUpdate();
                (this.tbvBlock as TBTableView).Reset();
                if (!selectedApkId.IsEmpty()) {
                    var select2Row = dsBlock.IndexOf(selectedApkId);
                    if (select2Row != -1) {
                        (this.tbvBlock as TBTableView).OnSelectRow(select2Row);
                    }
                }

                // An empty list shows the DND description placeholder in the content area.
                if (items.Count == 0) {
                    displayDisturbEmpty();
                }
            } catch (Exception e) {
                Log.Warning(e, "loadtbvBlockDataSource");
            }
        }
        #region - NotifyRecord JavaScript -
        /// <summary>
        /// Adds the web script method.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="method">Method.</param>
        /// <param name="json">Json.</param>
        void webContactCallWebScript(string type, string method, string json)
        {
            // Calls with an empty method or type are dropped; only type "notification", in any
            // letter case, reaches the page's PC_API function with method name and JSON string.
            if (!string.IsNullOrEmpty(method) && !string.IsNullOrEmpty(type)) {
                switch (type.ToLower()) {
                    case "notification":
                        contactWebView.ToObject<TBWebView>().CallWebScriptMethod("PC_API", new NSString(method), new NSString(json));
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Downloads the persion image.
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="filePath">File path.</param>
        void downloadPersionImage(string url, string filePath)
        {
            // Downloads on a named background thread and returns at once; nothing is reported back
            // to the UI.
            ThreadManager.Shares.Start("NotifyRecord.downloadPersionImage", () => {
                WebHelper.Share.DownloadFileForSync(url, filePath);
            });
        }

        /// <summary>
        /// Refreshs the apk disturb state.
        /// </summary>
        /// <param name="value">Value.</param>
        void refreshApkDisturbState(string value)
        {
            // Updates only the page's do-not-disturb switch, as compact JSON {"noDisturb":"1"} or
            // "0".
            JObject obj = new JObject();
            obj.Add("noDisturb", value);
            webContactCallWebScript("notification", "Notification_setNoDisturb", obj.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// Displayes the normal notify in web.
        /// </summary>
        /// <param name="notify">Notify.</param>
        void displayNormalNotifyInWeb(AirNotify notify, bool isAddNotify = false)
        {
            try {
                var file = "";
                var jsonStr = "";
                var strsku = notify.ApkID;
                var obj = new JObject();
                // A full render clears the page first; add mode appends to what is already there.
                if (!isAddNotify) {
                    webContactCallWebScript("notification", "Notification_clearAll", "");
                }

                // The app icon is read from the image cache folder under the ApkID, or from the
                // bundled icon file for AirHelper.GarroVikSku; when the file is not a valid image
                // the default app image is sent.
                file = Path.Combine(SeldeVia.Folder.AppImageCacheFolder, notify.ApkID);
                if (notify.ApkID.Compare(AirHelper.GarroVikSku)) {
                    file = AirHelper.GarroVikIconFile;
                }
                obj.Add("sku", notify.ApkID);
                if (file.IsValidImageFile()) {
                    obj.Add("icon", file);
                } else {
                    obj.Add("icon", ResourcesHelper.GetImageFile("app-moren.tiff", true));
                }
                obj.Add("name", notify.AppInfo.Name);
                obj.Add("size", notify.AppInfo.Size);

                // disturb apk
                if (isDisturbApk(_currDevice, notify.ApkID)) {
                    obj.Add("noDisturb", "1");
                } else {
                    obj.Add("noDisturb", "0");
                }

                // Add mode sends just this notification as a one-item unreadList. An empty LinkUrl
                // is filled from GetApkUrl and stored on the notification; type is "2" with a link
                // and "0" without.
                if (isAddNotify) {
                    JArray unreadArray = new JArray();
                    JObject unreadObj = new JObject();
                    unreadObj.Add("id", notify.PID);
                    unreadObj.Add("title", notify.Title);
                    unreadObj.Add("body", notify.Content);
                    unreadObj.Add("date", DateTimeHelper.FormatTime(notify.Date));
                    if (notify.LinkUrl.IsEmpty()) {
                        notify.LinkUrl = AirConfig.Share.GetApkUrl(notify.ApkID);
                    }
                    if (!notify.LinkUrl.IsEmpty()) {
                        unreadObj.Add("type", "2");
                    } else {
                        unreadObj.Add("type", "0");
                    }
                    unreadObj.Add("url", notify.LinkUrl);
                    unreadArray.Add(unreadObj);
                    obj.Add("unreadList", unreadArray);
                } else {
                    // The previous display time is read, then replaced by now. Items of the same
                    // app created after it go to unreadList, the rest to list, both oldest first.
                    // Example: last time 1000 and items created at 900, 1000 and 1200 give list
                    // [900, 1000] and unreadList [1200]; the next render moves 1200 into list.
                    long lastTime = notify.LastDisplayTime;
                    notify.LastDisplayTime = DateTimeHelper.CurrentUnixMilliseconds;
                    var unreadList = notify.Device.Notifys.Where(aa => aa.CreatedTime > lastTime && strsku.Compare(aa.ApkID)).OrderBy(aa => aa.CreatedTime);
                    // Arrays are only added when they have items, so the page receives no empty
                    // unreadList or list keys here.
                    if (unreadList.Any()) {
                        JArray unreadArray = new JArray();
                        foreach (var stop in unreadList) {
                            JObject unreadObj = new JObject();
                            unreadObj.Add("id", stop.PID);
                            unreadObj.Add("title", stop.Title);
                            unreadObj.Add("body", stop.Content);
                            unreadObj.Add("date", DateTimeHelper.FormatTime(stop.Date));
                            if (stop.LinkUrl.IsEmpty()) {
                                stop.LinkUrl = AirConfig.Share.GetApkUrl(stop.ApkID);
                            }
                            if (!stop.LinkUrl.IsEmpty()) {
                                unreadObj.Add("type", "2");
                            } else {
                                unreadObj.Add("type", "0");
                            }
                            unreadObj.Add("url", stop.LinkUrl);
                            unreadArray.Add(unreadObj);
                        }
                        obj.Add("unreadList", unreadArray);
                    }

                    var notifyListOfthisApp = notify.Device.Notifys.Where(aa => aa.CreatedTime <= lastTime && strsku.Compare(aa.ApkID)).OrderBy(aa => aa.CreatedTime);
                    if (notifyListOfthisApp.Any()) {
                        JArray pvArray = new JArray();
                        foreach (var stop in notifyListOfthisApp) {
                            JObject pvObj = new JObject();
                            pvObj.Add("id", stop.PID);
                            pvObj.Add("title", stop.Title);
                            pvObj.Add("body", stop.Content);
                            pvObj.Add("date", DateTimeHelper.FormatTime(stop.Date));
                            if (stop.LinkUrl.IsEmpty()) {
                                stop.LinkUrl = AirConfig.Share.GetApkUrl(stop.ApkID);
                            }
                            if (!stop.LinkUrl.IsEmpty()) {
                                pvObj.Add("type", "2");
                            } else {
                                pvObj.Add("type", "0");
                            }
                            pvObj.Add("url", stop.LinkUrl);
                            pvArray.Add(pvObj);
                        }
                        obj.Add("list", pvArray);
                    }
                }

                jsonStr = obj.ToString(Newtonsoft.Json.Formatting.None);
                webContactCallWebScript("notification", "Notification_addNotificationItems", jsonStr);
            } catch (Exception e) {
                Log.Warning(e, "showNormalNotify");
            }
        }

        /// <summary>
        /// Shows the notify content.
        /// </summary>
        /// <param name="notify">Notify.</param>
        void showNotifyContent(AirNotify notify)
        {
            try {
                // Nothing is rendered while the device list is shown, and _originNotify keeps its
                // previous value in that case.
                if (!isShowContentView) {
                    return;
                }

                // DisplayRecord shows the web view and hides the placeholder; a null notification
                // skips rendering but still clears _originNotify below.
                if (notify != null) {
                    this.DisplayStatus = DisplayStatusEnum.DisplayRecord;
                    if (!_blnIsShowbacklist) {
                        this.contactWebView.Hidden = false;
                    }
                    displayNormalNotifyInWeb(notify);
                }
                _originNotify = notify;
            } catch (Exception e) {
                Log.Warning(e, "showNotifyContent");
            }
        }

        /// <summary>
        /// Inits the controls.
        /// 初始化控件
        /// </summary>
        void initControls()
        {
            try {
                // Device table: selection changes from both the delegate and ShouldSelectRowEvent
                // go to tbvDevices_SelectionDidChange; an empty selection is not allowed and rows
                // are 48 high.
                this._dsDevices = new TBTableViewDataSourceForDevices("NotifyRecordsController", this.tbvDevices);
                TBTableView tvD = tbvDevices;
                tbTableViewDelegateForDevicesEx delegateD = new tbTableViewDelegateForDevicesEx(this.tbvDevices, tbvDevices_SelectionDidChange);
                tvD.Delegate = delegateD;
                tvD.AllowsEmptySelection = false;
                tvD.RowHeight = 48;
                tvD.ShouldSelectRowEvent += tbvDevices_SelectionDidChange;

                // Record table: the delegate supplies cells and row views, repaints badges on
                // selection change, and DataSourceChanged keeps the remove-all button in step with
                // the unread state.
                tbTableViewDelegate delegateR = new tbTableViewDelegate(this.tbvNotifyRecord, tbvNotifyRecord_SelectionDidChange);
                tbvNotifyRecord.Delegate = delegateR;
                delegateR.GetTableCellViewForItem += notifyDelegate_GetTableCellViewForItem;
                delegateR.GetCoreGetRowView += nitifyDelegate_GetCoreGetRowView;
                delegateR.ShouldSelectRowEvent += notifyDelegate_ShouldSelectRow;
                tbvNotifyRecord.ShouldClick += notifyDelegate_ShouldClick;
                tbvNotifyRecord.RowHeight = 48;
                tbvNotifyRecord.DataSourceChanged += tbNotifyRecord_DataSourceChanged;

                // Blacklist table: cells, row views and empty-area clicks are handled here;
                // selection goes to tbvBlock_SelectionDidChange.
                tbTableViewDelegate delegateB = new tbTableViewDelegate(this.tbvBlock, tbvBlock_SelectionDidChange);
                tbvBlock.Delegate = delegateB;
                delegateB.GetTableCellViewForItem += tbvblockDelegate_GetTableCellViewForItem;
                delegateB.GetCoreGetRowView += tbvblockDelegate_GetCoreGetRowView;
                (tbvBlock as TBTableView).ShouldClick += tbvBlockDelegate_ShouldClick;
                tbvBlock.RowHeight = 48;

                // All and Blocked share a rounded background; the first boolean marks All as
                // initially selected.
                this.btnAllNotify.ToObject<tbSpecialButton>().SetStyle(ResourcesHelper.GetImage("bg_round.png"), true, true, "12,8,12,8");
                this.btnBlocked.ToObject<tbSpecialButton>().SetStyle(ResourcesHelper.GetImage("bg_round.png"), false, true, "12,8,12,8");

                this.btnRefreshDevices.ToObject<tbButton>().AllowHandCursor = true;
                this.btnRefreshDevices.ToObject<tbButton>().IsSpecialButton = true;
                this.btnRemoveAll.ToObject<tbButton>().IsSpecialButton = true;
                this.btnSelectedDevice.ToObject<tbTwoIconButton>().AllowHandCursor = true;

                this.btnRefreshDevices.ToObject<tbButton>().SetAnimation(ThemeColor.Black, 0, 1, 6, 320);
                // Both overlays route their guide buttons through imgNoRecord_ButtonClick, keyed
                // by ButtonKey.
                this.imgNoRecord.ToObject<tbDrawItemsImage>().ButtonClick += imgNoRecord_ButtonClick;
                this.imgError.ToObject<tbDrawItemsImage>().ButtonClick += imgNoRecord_ButtonClick;
                this.viewTitle.ToObject<WhiteView>().LineColor = ThemeColor.LineColor;
                this.viewTitle.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Bottom;
                this.viewTitle.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
                this.viewBack.ToObject<WhiteView>().LineColor = ThemeColor.LineColor;
                this.viewBack.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Bottom;
                this.viewBack.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
                this.viewContent.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
                this.lblTitle.TextColor = ThemeColor.Black;

                (this.btnSetDisturb as tbButton).SetStyle(true, "3,3,3,3",
                                                          ThemeColor.White, ThemeColor.DarkGray, true,
                                                          ResourcesHelper.GetImage("Button_Normal_Green.png"),
                                                          ResourcesHelper.GetImage("Button_Normal_Green.png"),
                                                          ResourcesHelper.GetImage("Button_Alternate_Green.png"));

                (this.btnSetDisturb as tbButton).Image = ResourcesHelper.GetImage("btn_friend_add.png");
                (this.btnSetDisturb as tbButton).ImagePosition = NSCellImagePosition.ImageBelow;
                (this.btnSetDisturb as tbButton).AllowsImageDarker = false;

                // Starts in record mode and seeds the blacklist table from the shared
                // AppBlacklist.
                this.ShowBlacklist = false;
                loadBlacklist();
            } catch (Exception e) {
                Log.Warning(e, "NotifyRecordController.initControls");
            }
        }

        /// <summary>
        /// Imgs the no record_ button click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void imgNoRecord_ButtonClick(object sender, EventArgs e)
        {
            try {
                // Keys come from the guide buttons drawn by WinHelper; "reload" forces
                // loadNotifyRecord to load again for the same device.
                switch ((sender as DrawControl).ButtonKey) {
                    case "howto":
                        AppDelegate.Share.ShowUpdateDeviceGuid();
                        break;
                    case "reload":
                        this.loadNotifyRecord(this.CurrentDevice, true);
                        break;
                    case "reloadblacklist":
                        reloadBlacklist();
                        break;
                    case "bindingdevice":
                        AppDelegate.Share.ShowBindDeviceGuid(AirModelKey.Notification);
                        break;
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecordsController.imgNoRecord_ButtonClick");
            }
        }

        /// <summary>
        /// Loads the notify record.
        /// 加载某设备下的通知
        /// </summary>
        /// <param name="dev">Dev.</param>
        /// <param name="redo">If set to <c>true</c> redo.</param>
        void loadNotifyRecord(AirDevice dev, bool redo)
        {
            try {
                // The device's counter is reset before anything else, even when the method returns
                // early below.
                clearTipCountOfNotify(dev);

                var cdev = CurrentDevice;
                if (cdev != null && dev != null) {
                    // Picking the device already shown (DeviceID compared ignoring case) without
                    // redo only reassigns CurrentDevice, refreshing the button's title and icon,
                    // and keeps the current table.
                    if (!redo && string.Compare(cdev.DeviceID, dev.DeviceID, true) == 0) {
                        this.CurrentDevice = dev;
                        return;
                    }
                }

                this.CurrentDevice = dev;
                // iOS devices and devices with the IsGarroVik2x check true only get a guide; the
                // other branch loads records.
                if (dev.DeviceType == AirDeviceType.iOS) {
                    this.DisplayStatus = DisplayStatusEnum.IsiOSDevice;
                } else if (AirHelper.IsGarroVik2x(dev)) {
                    this.DisplayStatus = DisplayStatusEnum.UpdateDevice;
                } else {
                    // Loading is shown, record mode restored and the content panel slid in before
                    // the data source is built.
                    this.DisplayStatus = DisplayStatusEnum.Loading;
                    this.ShowBlacklist = false;
                    this.isShowContentView = true;

                    // The new source is bound to the device; rebinding happens inside BeginUpdate.
                    TBTableViewDataSourceForNotify ds = new TBTableViewDataSourceForNotify(this.tbvNotifyRecord, dev);
                    ds.BeginUpdate(() => {
                        this.tbvNotifyRecord.DataSource = ds;
                        this.tbvNotifyRecord.ReloadData();
                    });

                    setbtnRemoveAllEnabled(dev);
                    if (ds.Count > 0) {
                        // Records exist but the device list is empty: NoExistsDevice is shown
                        // instead of asking for a selection.
                        if (this._dsDevices == null || this._dsDevices.Count == 0) {
                            this.DisplayStatus = DisplayStatusEnum.NoExistsDevice;
                        } else {
                            this.DisplayStatus = DisplayStatusEnum.SelectRecord;
                        }

                        // Scrolls to the newest app at the top and clears any selection.
                        tbvNotifyRecord.ScrollRowToVisible(0);
                        tbvNotifyRecord.Reset();
                    } else {
                        this.DisplayStatus = DisplayStatusEnum.NoRecord;
                    }

                    // For devices with their own blacklist, it is fetched in the background once
                    // records exist, so ignore icons and badges reflect the device's list.
                    if (ds.Count > 0 && dev != null && !dev.IsLessOrEqualGarroVik303()) {
                        dev.GetBlacklistThread((s, e) => {
                            afterLoadBlacklistFromDevice(s as AirDevice);
                        });
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "loadNotifyRecord");
            }
        }

        /// <summary>
        /// Settbvs the notify record empty.
        /// </summary>
        void settbvNotifyRecordEmpty()
        {
            // An empty source replaces the old one, leaving an empty table.
            TBTableViewDataSourceForNotify ds = new TBTableViewDataSourceForNotify(this.tbvNotifyRecord);
            this.tbvNotifyRecord.DataSource = ds;
            this.tbvNotifyRecord.ReloadData();

            this.tbvNotifyRecord.SelectRow(0, true);
        }

        /// <summary>
        /// Loads the blacklist.
        /// </summary>
        void loadBlacklist()
        {
            // Unlike loadtbvBlockDataSource, this keeps entries whose State is false.
            var ds = new TBTableViewDataSourceForBlacklist(AirConfig.Share.AppBlacklist.Values.ToList());
            this.tbvBlock.DataSource = ds;
            this.tbvBlock.ReloadData();
        }

        /// <summary>
        /// Whether the records of a device are being shown (including the error states).
        /// </summary>
        /// <value><c>true</c> if the records of a device are being shown.</value>
        bool isDisplayState {
            get {
                // Used to block device-table selection while records are shown and to decide
                // viewTitle and btnRemoveAll visibility.
                return (_displayStatus == DisplayStatusEnum.DisplayRecord ||
                        _displayStatus == DisplayStatusEnum.Loading ||
                        _displayStatus == DisplayStatusEnum.SelectRecord ||
                        _displayStatus == DisplayStatusEnum.NoRecord);
            }
        }

        /// <summary>
        /// Tbvs the devices_ selection did change.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void tbvDevices_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            try {
                // Selection in the hidden device list is ignored while a records state is active,
                // while the device source is updating, or when no row is selected.
                if (isDisplayState) {
                    return;
                }

                if (this._dsDevices != null && this._dsDevices.InUpdating) {
                    return;
                }

                if (tbvDevices.SelectedRow == -1) {
                    return;
                }

                // The device at the newly selected row is loaded; loadNotifyRecord returns early
                // if it is already shown.
                if (this._dsDevices != null && e.NewSelectedRow != -1) {
                    AirDevice dev = this._dsDevices.Items[e.NewSelectedRow];
                    loadNotifyRecord(dev, false);
                }
            } catch (Exception ex) {
                Log.Warning(ex, "tbvDevices_SelectionDidChange");
            }
        }

        void clearTipCountOfNotify(AirDevice dev)
        {
            // Resets the per-device notify counter; a null device is ignored.
            if (dev != null) {
                dev.TipCountOfNotify = 0;
            }
        }

        public AirDevice CurrentDevice {
            get {
                return _currDevice;
            }
            set {
                // Setting the field and the button together keeps the header in step with the
                // device; a null device shows the generic localized title and an empty tooltip.
                _currDevice = value;

                if (value != null) {
                    btnSelectedDevice.Title = value.Name;
                    this.btnSelectedDevice.Image = value.StatusSmallIcon;
                    this.btnSelectedDevice.ToolTip = value.Name;
                } else {
                    this.btnSelectedDevice.Title = "Common_Notify".LocalString();
                    this.btnSelectedDevice.ToolTip = "";
                }
            }
        }

        void tbNotifyRecord_DataSourceChanged(object sender, EventArgs e)
        {
            // Any change of the record table's source re-evaluates whether unread items exist.
            setbtnRemoveAllEnabled(_currDevice);
        }

        /// <summary>
        /// Notifies the delegate_ should click.
        /// </summary>
        /// <param name="tableView">Table view.</param>
        /// <param name="row">Row.</param>
        /// <param name="col">Col.</param>
        void notifyDelegate_ShouldClick(NSTableView tableView, int row, int col)
        {
            try {
                // Row -1 means a click on empty space: the selection is cleared and every
                // on-screen row's badge is repainted in its unselected form.
                if (row == -1) {
                    var ds = tableView.DataSource as TBTableViewDataSourceForNotify;
                    (tableView as TBTableView).Reset();
                    for (int i = 0; i < tableView.RowCount; i++) {
                        if (i >= tableView.RowCount) {
                            break;
                        }

                        bool isSelected = false;

                        NSTableRowView rowView = tableView.GetRowView(i, false);
                        if (rowView == null) {
                            continue;
                        }
                        var notify = ds.Items[i];
                        foreach (NSView b in rowView.Subviews) {
                            foreach (NSView c in b.Subviews) {
                                if (string.IsNullOrEmpty(c.Identifier)) {
                                    continue;
                                }
                                switch (c.Identifier) {
                                    case "system_title":
                                        continue;
                                    case "system_arrow":
                                        showUnReadTipCount(_currDevice, notify, c, isSelected);
                                        break;
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "NotifyRecordsController.notifyDelegate_ShouldClick");
            }
        }

        void notifyDelegate_ShouldSelectRow(object sender, ShouldSelectRowEventArg e)
        {
            // Repaints the badge of both the previously and the newly selected row, creating row
            // views if needed, so neither keeps a stale badge.
            try {
                int isSelected = 0;
                NSTableRowView rowView = null;

                NSTableView tbv = sender as NSTableView;
                int[] rows = new int[] { e.OldSelectedRow, e.NewSelectedRow };

                var ds = this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                for (int i = 0; i < rows.Length; i++) {
                    if (rows[i] == -1) {
                        continue;
                    }

                    bool boolb = false;
                    if (rows[i] >= tbv.RowCount) {
                        continue;
                    }

                    rowView = tbv.GetRowView(rows[i], true);
                    if (rowView == null) {
                        continue;
                    }

                    var notify = ds.Items[rows[i]];
                    if (boolb && !ds.InUpdating) {
                        isSelected = 0;
                    } else {
                        isSelected = -1;
                    }
                    foreach (NSView b in rowView.Subviews) {
                        foreach (NSView c in b.Subviews) {
                            if (string.IsNullOrEmpty(c.Identifier)) {
                                continue;
                            }
                            switch (c.Identifier) {
                                case "system_title":
                                    continue;
                                case "system_arrow":
                                    if (isSelected != -1) {
                                        showUnReadTipCount(_currDevice, notify, c, boolb, isSelected);
                                    } else {
                                        showUnReadTipCount(_currDevice, notify, c, boolb);
                                    }
                                    break;
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecordsController.callDelegate_ShouldSelectRow");
            }
        }

        /// <summary>
        /// Tbvs the block delegate should click.
        /// </summary>
        /// <param name="tableView">Table view.</param>
        /// <param name="row">Row.</param>
        /// <param name="col">Col.</param>
        void tbvBlockDelegate_ShouldClick(NSTableView tableView, int row, int col)
        {
            try {
                // A click on empty space clears the selection and sets the ignore icon on
                // on-screen rows whose app is muted.
                if (row == -1) {
                    var ds = this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist;
                    (tableView as TBTableView).Reset();

                    for (int i = 0; i < tableView.RowCount; i++) {
                        if (i >= tableView.RowCount) {
                            break;
                        }
                        NSTableRowView rowView = tableView.GetRowView(i, false);
                        if (rowView != null) {
                            foreach (NSView b in rowView.Subviews) {
                                foreach (NSView c in b.Subviews) {
                                    switch (c.Identifier) {
                                        case "title":
                                            continue;
                                        case "state":
                                            var notify = ds.Items[i];
                                            if (isDisturbApk(_currDevice, notify.ApkID)) {
                                                (c as NSImageView).Image = ResourcesHelper.GetImage("apk_ignore.png");
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "NotifyRecordsController.tbvBlockDelegate_ShouldClick");
            }
        }

        bool isDisturbApk(AirDevice dev, string sku)
        {
            bool blnIsDisturb = false;
            // A null device counts as not muted; devices where IsLessOrEqualGarroVik303 is true
            // are checked against the shared blacklist, others against their own.
            if (dev != null) {
                if (dev.IsLessOrEqualGarroVik303()) {
                    blnIsDisturb = AirConfig.Share.IsBlacklistApp(sku);
                } else {
                    blnIsDisturb = dev.IsBlacklistApp(sku);
                }
            }
            return blnIsDisturb;
        }

        /// <summary>
        /// Tbvs the block delegate should select row.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void tbvBlockDelegate_ShouldSelectRow(object sender, ShouldSelectRowEventArg e)
        {
            // Repaints the state icon of both the old and the new selected row; rows outside the
            // table or the item list are skipped.
            try {
                NSTableRowView rowView = null;

                NSTableView tbv = sender as NSTableView;
                int[] rows = new int[] { e.OldSelectedRow, e.NewSelectedRow };

                var ds = this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist;
                for (int i = 0; i < rows.Length; i++) {
                    int s_row = rows[i];
                    if (s_row == -1) {
                        continue;
                    }

                    bool isSelected = false;
                    if (s_row >= tbv.RowCount) {
                        continue;
                    }

                    rowView = tbv.GetRowView(s_row, false);
                    if (rowView == null) {
                        continue;
                    }

                    foreach (NSView b in rowView.Subviews) {
                        foreach (var c in b.Subviews) {
                            if (!string.IsNullOrEmpty(c.Identifier)) {
                                switch (c.Identifier) {
                                    case "title":
                                        continue;
                                    case "state":
                                        NSImage img = null;
                                        if (s_row < ds.Items.Count) {
                                            var notify = ds.Items[s_row];
                                            if (isDisturbApk(_currDevice, notify.ApkID)) {
                                                img = ResourcesHelper.GetImage(isSelected ? "apk_ignore_white.png" : "apk_ignore.png");
                                            }
                                        }
                                        (c as NSImageView).Image = img;
                                        break;
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecordsController.callDelegate_ShouldSelectRow");
            }
        }

        /// <summary>
        /// Tbvs the block_ selection did change.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void tbvBlock_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            try {
                // Only acts in blacklist mode, outside data source updates, and for a row that
                // exists in the items.
                if (!_blnIsShowbacklist) {
                    return;
                }

                if (e.NewSelectedRow != -1) {
                    var ds = this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist;
                    if (ds.InUpdating) {
                        return;
                    }

                    if (e.NewSelectedRow >= ds.Items.Count) {
                        return;
                    }

                    AirNotify notify = ds.Items[e.NewSelectedRow];
                    // Renders the chosen app's blacklist page and records it in _originBlock.
                    showBlacklistContent(notify);
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecordsController.tbvBlock_SelectionDidChange");
            }
        }

        /// <summary>
        /// Nitifies the delegate_ get core get row view.
        /// <returns>TBTableRowView</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="row">Row.</param>
        /// </summary>
        NSTableRowView tbvblockDelegate_GetCoreGetRowView(NSTableView tableView, int row)
        {
            // Row views are reused by ApkID when the table still has one; otherwise a new
            // TBTableRowView is created. Reset clears state left from earlier use before the
            // identifier is set.
            NSView view = null;

            try {
                var ds = tableView.DataSource as TBTableViewDataSourceForBlacklist;
                var item = ds.Items[row];
                var Identifier = item.ApkID;

                TBTableRowView rowView = null;
                view = tableView.MakeView(Identifier, tableView);
                if (view == null) {
                    rowView = new TBTableRowView();
                    view = rowView;
                } else {
                    rowView = view as TBTableRowView;
                }
                rowView.Reset();
                rowView.Identifier = Identifier;
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecordsController.notifyDelegate_GetCoreGetRowView");
            }

            // If an exception happened before a view was obtained, null is returned and the table
            // uses its default row view.
            if (view != null) {
                return view as TBTableRowView;
            }
            return null;
        }

        /// <summary>
        /// Tbvs the notify record_ selection did change.
        /// </summary>
        /// <returns>The notify record_ selection did change.</returns>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void tbvNotifyRecord_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            try {
                // Only record-mode selections of a real row are handled, and not while the source
                // is updating.
                if (!_blnIsShowbacklist && e.NewSelectedRow != -1) {
                    var ds = tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                    AirNotify notify = ds.Items[e.NewSelectedRow];

                    if (ds.InUpdating) {
                        return;
                    }

                    // The first pick after SelectRecord or NoExistsDevice switches the content
                    // area to the web view.
                    if (this._displayStatus == DisplayStatusEnum.SelectRecord ||
                        this._displayStatus == DisplayStatusEnum.NoExistsDevice) {
                        this.DisplayStatus = DisplayStatusEnum.DisplayRecord;
                    }

                    showNotifyContent(notify);
                    // When the notification's device equals the shown one but is a different
                    // instance (different hash), _currDevice is switched to that instance so later
                    // lookups such as clearUnreadState use the list this notification belongs to.
                    if (_currDevice != null && _currDevice.Equals(notify.Device)) {
                        if (_currDevice.GetHashCode() != notify.Device.GetHashCode()) {
                            _currDevice = notify.Device;
                        }
                    }

                    // The app's unread flags are cleared and its row reloaded so the badge
                    // disappears.
                    clearUnreadState(notify.ApkID);
                    tbvNotifyRecord.ReloadRowData(e.NewSelectedRow);
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecordsController.tbvNotifyRecord_SelectionDidChange");
            }
        }

        /// <summary>
        /// Nitifies the delegate_ get core get row view.
        /// 通知DataSource的RowView的代理
        /// </summary>
        /// <returns>The delegate_ get core get row view.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="row">Row.</param>
        NSTableRowView nitifyDelegate_GetCoreGetRowView(NSTableView tableView, int row)
        {
            NSView view = null;
            try {
                var ds = tableView.DataSource as TBTableViewDataSourceForNotify;
                // A row beyond the item count returns null before indexing.
                if (row > ds.Count) {
                    return null;
                }
                var item = ds.Items[row];
                var Identifier = item.PID;

                // Row views are reused by the notification's PID when the table has one for it.
                view = tableView.MakeView(Identifier, tableView);
                if (view == null) {
                    view = new TBTableRowView() { Identifier = Identifier };
                }
            } catch (Exception ex) {
                Log.Warning(ex, "nitifyDelegate_GetCoreGetRowView");
            }

            if (view != null) {
                return view as TBTableRowView;
            }
            return null;
        }

        /// <summary>
        /// Refreshes the app image in the block table.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="apkId">Apk identifier.</param>
        /// <param name="imgApp">Image app.</param>
        void refreshtbvblockAppImage(List<AirNotify> items, string apkId, NSImage imgApp)
        {
            try {
                // Stores the downloaded icon on every item of the app and updates each on-screen
                // row's "icon" view.
                for (int row = 0; row < items.Count; row++) {
                    AirNotify msg = items[row];
                    if (msg.ApkID.Compare(apkId)) {
                        if (row < tbvBlock.RowCount) {
                            NSTableRowView rowView = tbvBlock.GetRowView(row, false);
                            if (rowView != null) {
                                foreach (NSView b in rowView.Subviews) {
                                    if (b.Identifier == null) {
                                        continue;
                                    }
                                    switch (b.Identifier) {
                                        case "sku":
                                            foreach (NSView c in b.Subviews) {
                                                if (c.Identifier == null) {
                                                    continue;
                                                }
                                                switch (c.Identifier) {
                                                    case "icon":
                                                        msg.Icon = imgApp;
                                                        (c as NSImageView).Image = imgApp;
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecord.refreshtbvblockAppImage");
            }
        }

        /// <summary>
        /// Tbvblocks the delegate_ get table cell view for item.
        /// </summary>
        /// <returns>The delegate_ get table cell view for item.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="tableColumn">Table column.</param>
        /// <param name="row">Row.</param>
        private NSView tbvblockDelegate_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            NSTableCellView rowView = null;
            try {
                var ds = tableView.DataSource as TBTableViewDataSourceForBlacklist;
                var item = ds.Items[row];
                bool boolSelected = false;
                // Cells are made per column identifier; only the "sku" column is filled, other
                // columns are returned as made.
                rowView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                if (rowView != null) {
                    switch (tableColumn.Identifier) {
                        case "sku":
                            string strApkId = item.ApkID;

                            // The default icon is set first so the row has an image while a
                            // download is pending.
                            item.Icon = ResourcesHelper.GetImage("app-moren.png");
                            if (!string.IsNullOrEmpty(strApkId)) {
                                string imgfile = Path.Combine(SeldeVia.Folder.AppImageCacheFolder, strApkId);
                                if (strApkId.Compare(AirHelper.GarroVikSku)) {
                                    imgfile = AirHelper.GarroVikIconFile;
                                }

                                if (imgfile.IsValidImageFile()) {
                                    item.Icon = imgfile.ToImage();
                                } else {
                                    // The download thread name includes the ApkID, so only one
                                    // download per app runs at a time, however many rows request
                                    // it.
                                    string threadName = "nc.t.downai." + item.ApkID;
                                    if (!ThreadManager.Shares.IsAlive(threadName)) {
                                        ThreadManager.Shares.Add(threadName,
                                                                 () => {
                                                                     _socket.DownloadAppIcon(strApkId,
                                                                                             imgfile,
                                                                                             (s, e) => {
                                                                                                 try {
                                                                                                     // The completion marshals to the main thread; a
                                                                                                     // valid file updates this cell and every other row
                                                                                                     // of the same app, an invalid file is deleted so a
                                                                                                     // later render tries the download again.
                                                                                                     if (File.Exists(imgfile)) {
                                                                                                         BeginInvokeOnMainThread(() => {
                                                                                                             if (imgfile.IsValidImageFile()) {
                                                                                                                 item.Icon = imgfile.ToImage();
                                                                                                                 rowView.ImageView.Image = item.Icon;
                                                                                                                 refreshtbvblockAppImage(ds.Items, item.ApkID, item.Icon);
                                                                                                             } else {
                                                                                                                 imgfile.DeleteFile();
                                                                                                             }
                                                                                                         });
                                                                                                     }
                                                                                                 } catch {
                                                                                                 }
                                                                                             });
                                                                 });
                                    }
                                }
                            }

                            rowView.ImageView.Image = item.Icon;

                            // Title colors differ for normal and selected rows through the
                            // tbILabel properties.
                            if (rowView.TextField != null) {
                                rowView.TextField.StringValue = item.Title;
                                rowView.TextField.ToObject<tbILabel>().NormalTextColor = ThemeColor.Black;
                                rowView.TextField.ToObject<tbILabel>().SelectedTextColor = ThemeColor.White;
                            }

                            foreach (NSView v in rowView.Subviews) {
                                if (v.Identifier != null) {
                                    switch (v.Identifier) {
                                        case "state":
                                            NSImage img = null;
                                            // The state icon follows the entry's own State flag.
                                            if (item.State) {
                                                img = ResourcesHelper.GetImage(boolSelected ? "apk_ignore_white.png" : "apk_ignore.png");
                                            }
                                            (v as NSImageView).Image = img;
                                            break;
                                    }
                                }
                            }
                            break;
                    }

                    rowView.Identifier = tableColumn.Identifier;
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecordsController.callDelegate_GetTableCellViewForItem");
            }
            return rowView;
        }

        /// <summary>
        /// Refreshs the tbv notify record image.
        /// </summary>
        /// <param name="items">Items.</param>
        /// <param name="apkId">Apk identifier.</param>
        /// <param name="imgApp">Image app.</param>
        void refreshtbvNotifyRecordImage(List<AirNotify> items, string apkId, NSImage imgApp)
        {
            try {
                // Same walk as refreshtbvblockAppImage, applied to the record table's "notify"
                // cells.
                for (int row = 0; row < items.Count; row++) {
                    AirNotify msg = items[row];
                    if (msg.ApkID.Compare(apkId)) {
                        if (row < tbvNotifyRecord.RowCount) {
                            NSTableRowView rowView = tbvNotifyRecord.GetRowView(row, false);
                            if (rowView != null) {
                                foreach (NSView b in rowView.Subviews) {
                                    if (b.Identifier == null) {
                                        continue;
                                    }
                                    switch (b.Identifier) {
                                        case "notify":
                                            foreach (NSView c in b.Subviews) {
                                                if (c.Identifier == null) {
                                                    continue;
                                                }
                                                switch (c.Identifier) {
                                                    case "icon":
                                                        msg.Icon = imgApp;
                                                        (c as NSImageView).Image = imgApp;
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecord.refreshtbvNotifyRecordImage");
            }
        }

        /// <summary>
        /// NotifyTables the view delegate_ get table cell view for item.
        /// </summary>
        /// <returns>The view delegate_ get table cell view for item.</returns>
        /// <param name="tableView">Table view.</param>
        /// <param name="tableColumn">Table column.</param>
        /// <param name="row">Row.</param>
        /// Notify表格中Image关联
        private NSView notifyDelegate_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            NSTableCellView rowView = null;
            try {
                var ds = tableView.DataSource as TBTableViewDataSourceForNotify;
                bool boolSelected = false;
                // The device is captured when the cell is made; the download completion below
                // updates the UI only if the same device is still shown.
                AirDevice currDev = CurrentDevice;
                var item = ds.Items[row];
                rowView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                if (rowView != null) {
                    switch (tableColumn.Identifier) {
                        case "notify":
                            string strApkId = item.ApkID;
                            item.Icon = ResourcesHelper.GetImage("app-moren.png");
                            if (!string.IsNullOrEmpty(strApkId)) {
                                string imgfile = Path.Combine(SeldeVia.Folder.AppImageCacheFolder, strApkId);
                                if (strApkId.Compare(AirHelper.GarroVikSku)) {
                                    imgfile = AirHelper.GarroVikIconFile;
                                }

                                if (imgfile.IsValidImageFile()) {
                                    item.Icon = imgfile.ToImage();
                                } else {
                                    // One download thread per app, named with the ApkID; its
                                    // completion updates the cell on the main thread or deletes an
                                    // invalid file.
                                    string threadName = "nc.n.di." + strApkId;
                                    if (!ThreadManager.Shares.IsAlive(threadName)) {
                                        ThreadManager.Shares.Add(threadName,
                                                                 () => {
                                                                     _socket.DownloadAppIcon(strApkId,
                                                                                             imgfile,
                                                                                             (s, e) => {
                                                                                                 try {
                                                                                                     if (File.Exists(imgfile)) {
                                                                                                         var dev = CurrentDevice;
                                                                                                         if (currDev.Equals(dev)) {
                                                                                                             BeginInvokeOnMainThread(() => {
                                                                                                                                     try {
                                                                                                                                         if (imgfile.IsValidImageFile()) {
                                                                                                                                             item.Icon = imgfile.ToImage();
                                                                                                                                             rowView.ImageView.Image = item.Icon;
                                                                                                                                         } else {
                                                                                                                                             imgfile.DeleteFile();
                                                                                                                                         }
                                                                                                                                     } catch (Exception ex2) {
                                                                                                                                         Log.Warning(ex2, "NotifyRecordsController.callDelegate_GetTableCellViewForItem");
                                                                                                                                     }
                                                                                                         });
                                                                                                         }
                                                                                                     }
                                                                                                 } catch {
                                                                                                 }
                                                                                             });
                                                                 });
                                    }
                                }
                            }

                            rowView.ImageView.Image = item.Icon;

                            foreach (var v in rowView.Subviews) {
                                if (v.Identifier != null) {
                                    switch (v.Identifier) {
                                        // The title shows the app name from AppInfo; continue
                                        // moves to the next subview.
                                        case "system_title":
                                            var tbTitle = v.ToObject<tbILabel>();
                                            tbTitle.StringValue = item.AppInfo.Name;
                                            tbTitle.NormalTextColor = ThemeColor.Black;
                                            tbTitle.SelectedTextColor = ThemeColor.White;
                                            continue;
                                        // The badge is computed from the device's unread items or
                                        // replaced by the ignore icon for muted apps.
                                        case "system_arrow":
                                            showUnReadTipCount(_currDevice, item, v, boolSelected);
                                            break;
                                    }
                                }
                            }
                            break;
                    }
                    rowView.Identifier = tableColumn.Identifier;
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecordsController.callDelegate_GetTableCellViewForItem");
            }
            return rowView;
        }

        /// <summary>
        /// Shows the un read tip count.
        /// 显示未读标记
        /// </summary>
        /// <param name="imageView">Image view.</param>
        /// <param name="notify">Notify.</param>
        /// <param name="tipCount">Tip count.</param>
        void showUnReadTipCount(AirDevice dev, AirNotify notify, NSView imageView, bool isSelected, int tipCount)
        {
            // Muted apps show the ignore icon (white variant when selected); otherwise a count
            // above zero shows a count badge and zero clears the image. The image is assigned
            // outside the try, so a failure still leaves the view cleared.
            NSImage image = null;
            try {
                if (isDisturbApk(dev, notify.ApkID)) {
                    image = ResourcesHelper.GetImage(isSelected ? "apk_ignore_white.png" : "apk_ignore.png");
                } else {
                    if (tipCount > 0) {
                        image = ImageHelper.GetTipCountImage(tipCount);
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "showUnReadTipCount");
            }

            (imageView as NSImageView).Image = image;
        }


        /// <summary>
        /// The parameter named isDisturbApk hides the method of the same name inside this overload.
        /// </summary>
        void showUnReadTipCount(AirDevice dev, AirNotify notify, NSView imageView, bool isSelected, bool isDisturbApk)
        {
            NSImage image = null;
            try {
                if (isDisturbApk) {
                    image = ResourcesHelper.GetImage(isSelected ? "apk_ignore_white.png" : "apk_ignore.png");
                } else {
                    // Counts the device's unread items of the same app while holding a lock on the
                    // list. Example: three unread and one read item for app x give a badge of 3.
                    if (dev != null) {
                        lock (dev.Notifys) {
                            var tipCount = dev.Notifys.Where(a => a.IsUnread && a.ApkID.Compare(notify.ApkID)).Count();
                            if (tipCount > 0) {
                                image = ImageHelper.GetTipCountImage(tipCount);
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "showUnReadTipCount");
            }

            (imageView as NSImageView).Image = image;
        }


        void showUnReadTipCount(AirDevice dev, AirNotify notify, NSView imageView, bool isSelected)
        {
            // Reads the current blacklist state, then uses the bool overload.
            bool isDisturb = isDisturbApk(dev, notify.ApkID);
            showUnReadTipCount(dev, notify, imageView, isSelected, isDisturb);
        }

        void setbtnRemoveAllEnabled(AirDevice dev)
        {
            // The button is enabled only when the device has at least one unread notification; the
            // button is made visible on every call.
            bool enabled = false;
            try {
                if (dev != null && dev.Notifys != null && dev.Notifys.Count > 0) {
                    enabled = dev.Notifys.Any(a => a.IsUnread);
                }
            } catch (Exception e) {
                Log.Warning(e, "setbtnRemoveAllEnabled");
            }
            this.btnRemoveAll.Hidden = false;
            this.btnRemoveAll.Enabled = enabled;
        }

        /// <summary>
        /// Updates the app blacklist.
        /// </summary>
        void updateAppBlacklist()
        {
            // Hands the shared blacklist to the socket; called on deactivation, on close and after
            // disturb changes for devices where IsLessOrEqualGarroVik303 is true.
            _socket.UpdateAppBlacklist();
        }

        /// <summary>
        /// Afters the setblacklistcallback.
        /// </summary>
        /// <param name="notify">Notify.</param>
        /// <param name="state">If set to <c>true</c> state.</param>
        void afterSetblacklistcallback(AirDevice dev, AirNotify notify, bool state, BooleanEventArgs result)
        {
            // The add or remove request completes on a background thread; the handler re-posts
            // itself to the main thread.
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => afterSetblacklistcallback(dev, notify, state, result));
                return;
            }

            try {
                var cDev = CurrentDevice;
                var sku = notify.ApkID;
                bool st = state;
                // On failure the effective state is the opposite of the requested one and a
                // failure notification names the app. Example: muting fails, so st becomes false
                // and the Notify_AddBlacklist_Fail text is shown.
                if (!result.Result) //假如保存不成功
                {
                    st = !state;
                    try {
                        string msg = "";
                        if (state) {
                            msg = string.Format(ResourcesHelper.GetString("Notify_AddBlacklist_Fail"), notify.AppName);
                        } else {
                            msg = string.Format(ResourcesHelper.GetString("Notify_RemoveBlacklist_Fail"), notify.AppName);
                        }
                        if (!msg.IsEmpty()) {
                            _socket.CreateCustomNotify(null, msg, false);
                        }
                    } catch (Exception err) {
                        Log.Warning(err, "afterSetblacklistcallback");
                    }
                }

                // For devices with their own blacklist the pending flag is cleared and the final
                // state stored; an absent entry is added only when the request was to mute.
                if (!dev.IsLessOrEqualGarroVik303()) {
                    if (dev.BlackList.ContainsKey(sku)) {
                        dev.BlackList[sku].IsSaving = false;
                        dev.BlackList[sku].State = st;
                    } else {
                        if (state) {
                            dev.BlackList.Add(sku, new AirNotify(sku, notify.AppName, notify.AppInfo, state));
                        }
                    }
                }

                // The UI is only updated when the device is still shown.
                if (dev.Equals(cDev)) {
                    // An empty blacklist table in blacklist mode is rebuilt from the device's
                    // list, which lists entries whose State is true.
                    if (this._blnIsShowbacklist && this.tbvBlock.RowCount == 0) {
                        loadtbvBlockDataSource(dev.BlackList.Values.ToList(), -1);
                    }

                    refreshtbvBlock(dev, sku, st);
                    refreshtbvNotify(dev, sku, st);

                    AirNotify selectNotify = null;
                    // Updates the page switch when the open record or blacklist entry belongs to
                    // this app.
                    if (_blnIsShowbacklist) {
                        if (_originBlock != null && sku.Compare(_originBlock.ApkID)) {
                            selectNotify = _originBlock;
                        }
                    } else {
                        if (_originNotify != null && sku.Compare(_originNotify.ApkID)) {
                            selectNotify = _originNotify;
                        }
                    }

                    if (selectNotify != null) {
                        refreshApkDisturbState(st ? "1" : "0");
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "setblacklistcallback");
            }
        }

        /// <summary>
        /// Deletes the notify.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void btnDelete_Action(object sender, EventArgs e)
        {
            tbIView btn = sender as tbIView;
            // The row is found from the clicked view; clicks outside any row do nothing.
            nint row = tbvNotifyRecord.RowForView(btn);
            if (row != -1) {
                TDConnector.Shares.Collect(null, AirModelKey.Notification, AirModelKey.DeleteNotification, "");

                AirAlert msg = new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Common_Cancel"), ResourcesHelper.GetString("Notification_Delete_Confirm"));
                // Deletion only happens after confirmation. The item leaves the data source and
                // the table, the selection moves to the same index clamped to the last row, and
                // the record is removed from AirNotifyDB by PID. Example: five rows and row 4
                // deleted leave four rows and select row 3.
                msg.Action = (code) => {
                    if (code == AirAlert.DefaultButton) {
                        var ds = this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                        AirNotify notify = ds.Items[(int)row];
                        ds.Remove(notify);

                        this.tbvNotifyRecord.ReloadData();
                        if (this.tbvNotifyRecord.RowCount > 0) {
                            this.tbvNotifyRecord.HoverRow = -1;
                            if (row > ds.Count - 1) {
                                row = ds.Count - 1;
                            }
                            this.tbvNotifyRecord.OnSelectRow(row);
                        }

                        AirNotifyDB.Instance.DeleteNotify(notify.PID);

                        // Deleting the last row switches to NoRecord.
                        if (this.tbvNotifyRecord.RowCount == 0) {
                            this.DisplayStatus = DisplayStatusEnum.NoRecord;
                        }
                    }
                };
                _socket.OnCallBack(AirMsgType.NewAlert, msg);
            }
        }

        /// <summary>
        /// Afters the load blacklist from device.
        /// </summary>
        void afterLoadBlacklistFromDevice(AirDevice dev)
        {
            // Completion of GetBlacklistThread or GetBlacklistFromServer; re-posted to the main
            // thread.
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => afterLoadBlacklistFromDevice(dev));
                return;
            }

            // A result for a device that is no longer shown is dropped.
            if (!dev.Equals(_currDevice)) {
                return;
            }

            settbvBlockDataSourceEmpty();

            // The blacklist table is only filled in blacklist mode; in record mode only the record
            // table is reloaded at the end.
            if (this._blnIsShowbacklist) {
                // With entries, the table is filled, each listed app's record row is repainted as
                // muted with its page re-rendered if selected, and the table replaces the overlay.
                if (dev.BlackList.Count > 0) {
                    loadtbvBlockDataSource(dev.BlackList.Values.ToList());

                    // update block cursors
                    foreach (var key in dev.BlackList.Keys) {
                        refreshtbvNotify(_currDevice, key, true, true); // reset Disturb state, and cursors
                    }
                    this.imgError.Hidden = true;
                    scrViewNotify.Hidden = true;
                    scrViewBlock.Hidden = false;
                } else {
                    // Without entries, badges are repainted and the overlay explains why: offline
                    // devices with their own blacklist show the load-fail guide, other cases show
                    // the "no DND apps" text.
                    refreshtbvNotify(_currDevice);
                    this.imgError.ToObject<tbDrawItemsImage>().Reset();
                    if (dev.IsLessOrEqualGarroVik303()) {
                        this.imgError.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                            DrawType = DrawControlTypeEnum.Text,
                            Content = ResourcesHelper.GetString("Notification_NoDND"),
                            TextFont = ThemeFont.SystemFontRegular,
                        });
                    } else {
                        if (dev.Status == AirDeviceStatus.OffLine) {
                            WinHelper.SetLoadFailGuid(this.imgError as tbDrawItemsImage,
                                                      null,
                                                      "", "",
                                                      210);
                        } else {
                            this.imgError.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                                DrawType = DrawControlTypeEnum.Text,
                                Content = ResourcesHelper.GetString("Notification_NoDND"),
                                TextFont = ThemeFont.SystemFontRegular,
                            });
                        }
                    }

                    imgError.NeedsDisplay = true;

                    imgError.Hidden = false;
                    scrViewBlock.Hidden = true;
                    scrViewNotify.Hidden = true;
                }
            }

            // The record table is reloaded so its cells pick up the new blacklist state.
            tbvNotifyRecord.ReloadData();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GarroVik.NotifyRecordsController"/> show blacklist.
        /// </summary>
        /// <value><c>true</c> if show blacklist; otherwise, <c>false</c>.</value>
        Boolean ShowBlacklist {
            get {
                return _blnIsShowbacklist;
            }
            set {
                // The field is set before switchBlacklistState so code it calls sees the new mode.
                _blnIsShowbacklist = value;
                switchBlacklistState(value);
            }
        }

        /// <summary>
        /// Shows the blacklist content.
        /// </summary>
        /// <param name="notify">Notify.</param>
        void showBlacklistContent(AirNotify notify)
        {
            try {
                var jsonStr = "";
                var file = "";
                var obj = new JObject();
                // The web view replaces the placeholder and the page is cleared before the app is
                // rendered.
                viewNoRecord.Hidden = true;
                this.contactWebView.Hidden = false;

                webContactCallWebScript("notification", "Notification_clearAll", "");

                file = Path.Combine(SeldeVia.Folder.AppImageCacheFolder, notify.ApkID);
                if (notify.ApkID.Compare(AirHelper.GarroVikSku)) {
                    file = AirHelper.GarroVikIconFile;
                }
                obj.Add("sku", notify.ApkID);
                if (file.IsValidImageFile()) {
                    obj.Add("icon", file);
                } else {
                    obj.Add("icon", ResourcesHelper.GetImageFile("app-moren.tiff", true));
                }
                // Blacklist entries keep the app name in Title, as set in setApkDisturbState.
                obj.Add("name", notify.Title);
                if (isDisturbApk(_currDevice, notify.ApkID)) {
                    obj.Add("noDisturb", "1");
                } else {
                    obj.Add("noDisturb", "0");
                }

                // noList "1" with empty arrays tells the page to show only the app header and its
                // switch.
                obj.Add("noList", "1");
                obj.Add("unreadList", new JArray());
                obj.Add("list", new JArray());

                jsonStr = obj.ToString(Newtonsoft.Json.Formatting.None);
                webContactCallWebScript("notification", "Notification_addNotificationItems", jsonStr);
                _originBlock = notify;
            } catch (Exception e) {
                Log.Warning(e, "showNormalNotify");
            }
        }

        /// <summary>
        /// Switchs the state of the blacklist.
        /// </summary>
        /// <param name="value">Value.</param>
        void switchBlacklistState(bool value)
        {
            try {
                // Blacklist mode starts with the placeholder; record mode with the web view.
                viewNoRecord.Hidden = !value;
                this.contactWebView.Hidden = value;
                this.btnRemoveAll.Hidden = !isDisplayState;
                // In blacklist mode the button is enabled and shows the refresh icon because it
                // reloads the blacklist; record mode restores the remove-unread icon and its
                // unread-based enabled state.
                this.btnRemoveAll.Enabled = value;
                if (value) {
                    this.btnRemoveAll.Image = CommonSetting.RefreshIcon;
                } else {
                    this.btnRemoveAll.Image = ResourcesHelper.GetImage("Remove-Unread.png");
                    setbtnRemoveAllEnabled(_currDevice);
                }
                // Only one tab appears selected at a time.
                this.btnAllNotify.ToObject<tbSpecialButton>().IsSelected = !value;
                this.btnBlocked.ToObject<tbSpecialButton>().IsSelected = value;
                // Entering blacklist mode shows the DND description, the loading spinner and an
                // empty table while the list is loaded.
                if (value) {
                    this.imgError.Hidden = false;
                    this.scrViewNotify.Hidden = true;
                    this.scrViewBlock.Hidden = true;
                    this.imgNoRecord.ToObject<tbDrawItemsImage>().Reset();
                    this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                        DrawType = DrawControlTypeEnum.Image,
                        Content = ResourcesHelper.GetImage("dis-notify.png")
                    });
                    this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                        DrawType = DrawControlTypeEnum.Text,
                        Content = ResourcesHelper.GetString("Notification_DND_description"),
                        LeftMargin = (float)this.imgNoRecord.Frame.Width / 4,
                        RightMargin = (float)this.imgNoRecord.Frame.Width / 4,
                    });
                    this.imgNoRecord.NeedsDisplay = true;
                    refreshViewCursor();
                    startAnimation();
                    this.settbvBlockDataSourceEmpty();
                    if (!this.btnRemoveAll.Hidden)
                        this.btnRemoveAll.Hidden = _currDevice.IsLessOrEqualGarroVik303();
                    // Devices where IsLessOrEqualGarroVik303 is true load the shared list
                    // synchronously and show the "no DND apps" text when it has no State-true
                    // entries, and the remove-all button is hidden for them just above.
                    if (_currDevice.IsLessOrEqualGarroVik303()) {
                        this.loadtbvBlockDataSource();
                        var ds = this.tbvBlock.DataSource == null ? null : this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist;
                        if (ds == null || ds.Items.Count == 0) {
                            this.imgError.ToObject<tbDrawItemsImage>().Reset();
                            this.imgError.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                                DrawType = DrawControlTypeEnum.Text,
                                Content = ResourcesHelper.GetString("Notification_NoDND"),
                                TextFont = ThemeFont.SystemFontRegular,
                            });
                            this.imgError.NeedsDisplay = true;
                        } else {
                            imgError.Hidden = true;
                            scrViewBlock.Hidden = false;
                        }
                    } else {
                        // Other devices fetch the list only when their cached BlackList is empty;
                        // otherwise the cache is shown at once.
                        if (_currDevice.BlackList.Count == 0) {
                            _currDevice.GetBlacklistThread((s, e) => {
                                afterLoadBlacklistFromDevice(s as AirDevice);
                            });
                        } else {
                            imgError.Hidden = true;
                            scrViewBlock.Hidden = false;
                            this.loadtbvBlockDataSource(_currDevice.BlackList.Values.ToList(), -1);
                        }
                    }
                }
            } catch (Exception e) {
                Log.Warning(e, "ShowBlacklist");
            }
        }

        /// <summary>
        /// Shows the DND description with side margins of a quarter of the placeholder width.
        /// Example: width 400 gives 100 on each side.
        /// </summary>
        void displayDisturbEmpty()
        {
            viewNoRecord.Hidden = false;
            this.contactWebView.Hidden = true;
            this.imgNoRecord.ToObject<tbDrawItemsImage>().Reset();
            this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                DrawType = DrawControlTypeEnum.Image,
                Content = ResourcesHelper.GetImage("dis-notify.png")
            });
            this.imgNoRecord.ToObject<tbDrawItemsImage>().DrawItems.Add(new DrawControl() {
                DrawType = DrawControlTypeEnum.Text,
                Content = ResourcesHelper.GetString("Notification_DND_description"),
                LeftMargin = (float)this.imgNoRecord.Frame.Width / 4,
                RightMargin = (float)this.imgNoRecord.Frame.Width / 4,
            });
            this.imgNoRecord.NeedsDisplay = true;
        }

        void startAnimation()
        {
            // Shows the loading guide in imgError and hides both tables while a list is fetched.
            WinHelper.SetLoaddingGuid(imgError as tbDrawItemsImage);
            this.imgError.Hidden = false;
            this.scrViewBlock.Hidden = true;
            this.scrViewNotify.Hidden = true;
        }

        #region >> ICWindow <<
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }

        /// <summary>
        /// Gets the identify.
        /// </summary>
        /// <value>The identify.</value>
        public string Identify {
            get {
                // Identifier of the root view, read through View and so subject to its cast.
                return this.View.Identifier;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance show push failed view.
        /// </summary>
        /// <value><c>true</c> if this instance show push failed view; otherwise, <c>false</c>.</value>
        public bool ShowPushFailedView {
            get {
                // False when the main controller does not exist yet.
                return AppDelegate.Share.MCController != null ? AppDelegate.Share.MCController.ShowPushFailedView : false;
            }
        }

        /// <summary>
        /// Gets the window.
        /// </summary>
        /// <value>The window.</value>
        public NSWindow Window {
            get {
                return this.View.Window;
            }
        }

        /// <summary>
        /// Resize the specified e.
        /// </summary>
        /// <param name="e">E.</param>
        public void Resize(ICWindowEventArgs e)
        {
            try {
                // Layout needs the superview's frame; without one there is nothing to size
                // against.
                if (View.Superview == null) {
                    return;
                }

                e.Downward = ShowPushFailedView;
                var framesuper = View.Superview.Frame;
                // When the push-failed bar is shown, the header is shifted down by its height.
                int shift = e.Downward ? AirConfig.Share.MCPushFailedViewHeight : 0;

                // The split view fills the superview on every resize.
                contactSplitView.Frame = new CGRect(CGPoint.Empty, framesuper.Size);
                // The split delegate, divider position and width limits are installed only on a
                // first load, so later resizes keep the user's divider.
                if (_isFirstLoad || e.IsFirstLoad) {
                    TBSplitViewDelegate delegateRatio = new TBSplitViewDelegate();
                    this.contactSplitView.Delegate = delegateRatio;
                    this.contactSplitView.SetPositionOfDivider(CommonSetting.NormalSplitWidth, 0);
                    delegateRatio.MinWidths = new float[] { CommonSetting.MinimumSplitWidth };
                    delegateRatio.MaxWidths = new float[] { CommonSetting.MaximumSplitWidth };

                    // After a divider move the page is told its new height, the overlays redraw
                    // and rebind cursors, and the push-failed bar is resized to the first pane's
                    // width.
                    delegateRatio.DidResize += (sender, e1) => {
                        JObject obj = new JObject();
                        obj.Add("height", (float)this.contactWebView.Superview.Frame.Height);
                        this.contactWebView.ToObject<TBWebView>().CallWebScriptMethod("PC_API", new NSString("Common_renderView"), new NSString(obj.ToString()));

                        imgError.ToObject<tbDrawItemsImage>().Refresh();
                        imgNoRecord.ToObject<tbDrawItemsImage>().Refresh();
                        imgNoRecord.ToObject<tbDrawItemsImage>().RebindCursor();
                        imgError.ToObject<tbDrawItemsImage>().RebindCursor();

                        if (ShowPushFailedView) {
                            AppDelegate.Share.MCController.SendAction("resizePushFailedView", (float)this.contactSplitView.Subviews[0].Frame.Width);
                        }
                    };
                }

                // The header spans the pane at its top minus the shift, and the device list and
                // content panel take the height below it. Example: pane height 600, header 40,
                // shift 0 puts the header at y 560 and gives both views height 560; a shift of 30
                // gives 530.
                framesuper = viewBack.Superview.Frame;
                viewBack.SetFrameSize(new CGSize(framesuper.Width, viewBack.Frame.Height));
                viewBack.SetFrameOrigin(new CGPoint(0, framesuper.Height - viewBack.Frame.Height - shift));

                viewContent.SetFrameSize(new CGSize(framesuper.Width, viewBack.Frame.Y));

                scrViewDevices.SetFrameSize(new CGSize(framesuper.Width, viewBack.Frame.Y));
                if (_isFirstLoad || e.IsFirstLoad) {
                    // On first load the device list sits at the origin and the content panel is
                    // parked at twice the width, matching the hidden state of isShowContentView.
                    scrViewDevices.SetFrameOrigin(new CGPoint(0, 0));
                    viewContent.SetFrameOrigin(new CGPoint(2 * framesuper.Width, 0));


                    // Inner layout: the title bar at the top, both tables below it, and the
                    // overlays and web view filling their superviews.
                    framesuper = viewTitle.Superview.Frame;
                    float yoffer = 0f;

                    viewTitle.SetFrameSize(new CGSize(framesuper.Width, viewTitle.Frame.Height));
                    viewTitle.SetFrameOrigin(new CGPoint(0, framesuper.Height - viewTitle.Frame.Height));

                    scrViewNotify.SetFrameSize(new CGSize(framesuper.Width, framesuper.Height - viewTitle.Frame.Height - yoffer));
                    scrViewNotify.SetFrameOrigin(new CGPoint(0, yoffer));

                    scrViewBlock.SetFrameSize(new CGSize(framesuper.Width, framesuper.Height - viewTitle.Frame.Height - yoffer));
                    scrViewBlock.SetFrameOrigin(new CGPoint(0, yoffer));

                    framesuper = this.imgError.Superview.Frame;
                    imgError.SetFrameSize(framesuper.Size);
                    imgError.SetFrameOrigin(new CGPoint(0, 0));

                    framesuper = viewNoRecord.Superview.Frame;
                    this.viewNoRecord.SetFrameSize(framesuper.Size);
                    this.viewNoRecord.SetFrameOrigin(new CGPoint(0, 0));

                    framesuper = viewNoRecord.Frame;
                    this.imgNoRecord.SetFrameSize(new CGSize(framesuper.Size));
                    this.imgNoRecord.SetFrameOrigin(new CGPoint(0, 0));

                    framesuper = contactWebView.Superview.Frame;
                    this.contactWebView.SetFrameSize(framesuper.Size);
                    this.contactWebView.SetFrameOrigin(new CGPoint(0, 0));
                }
            } catch (Exception e1) {
                Log.Warning(e1, "NotifyRecordsController.Resize");
            }
        }

        /// <summary>
        /// Setviews the state of the back.
        /// </summary>
        /// <param name="deviceCount">Device count.</param>
        void setviewBackState(int deviceCount)
        {
            // With the content panel shown, the title label gives way to the device button; the
            // back button and the dropdown arrow only appear with more than one device. Example:
            // one device hides both, shows the icon and sets the title to that device's name.
            if (isShowContentView) {
                this.lblTitle.Hidden = true;
                if (deviceCount <= 1) {
                    this.btnBack.Hidden = true;
                } else {
                    this.btnBack.Hidden = false;
                }

                this.btnSelectedDevice.Hidden = false;
                tbTwoIconButton tmpBtnSelectDev = this.btnSelectedDevice.ToObject<tbTwoIconButton>();
                if (deviceCount > 1) {
                    tmpBtnSelectDev.ShowRightImage = true;
                } else {
                    tmpBtnSelectDev.ShowRightImage = false;
                }

                // With no device the button shows the generic title without an icon; with several
                // it keeps the title set by CurrentDevice.
                if (deviceCount == 0) {
                    tmpBtnSelectDev.ShowImage = false;
                    this.btnSelectedDevice.Title = "Common_Notify".LocalString();
                } else if (deviceCount == 1) {
                    tmpBtnSelectDev.ShowImage = true;
                    this.btnSelectedDevice.Title = _dsDevices.Items[0].Name;
                } else {
                    tmpBtnSelectDev.ShowImage = true;
                }
            } else {
                // On the device list only the title label is visible.
                this.lblTitle.Hidden = false;
                this.btnBack.Hidden = true;
                this.btnSelectedDevice.Hidden = true;
            }
        }

        /// <summary>
        /// Sends the action.
        /// </summary>
        /// <param name="actionName">Action name.</param>
        /// <param name="args">Arguments.</param>
        public void SendAction(string actionName, params object[] args)
        {
            // Called from other controllers on any thread; re-posted to the main thread.
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => SendAction(actionName, args));
                return;
            }

            try {
                TBTableViewDataSourceForNotify ds = null;
                if (this.tbvNotifyRecord.DataSource != null) {
                    ds = this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                }

                switch (actionName) {
                    case "Open_Notify":
                        // Open_Notify opens the given notification's device and selects its row. Without an argument it
                        // does nothing.
                        if (args.Length == 0) {
                            // An empty argument list ends the action here.
                            break;
                        }
                        // Opens the notification's device (no reload if already shown) and selects
                        // its row in the resulting table.
                        loadNotifyRecord((args[0] as AirNotify).Device, false);
                        ds = this.tbvNotifyRecord.DataSource as TBTableViewDataSourceForNotify;
                        this.tbvNotifyRecord.OnSelectRow(ds.IndexOf(args[0] as AirNotify));
                        break;
                    // Shows the record table with the top row selected, opening the first listed
                    // device first when none is shown and at least one exists.
                    case "openSystemNotify":
                        if (CurrentDevice != null) {
                            showNotifyTableView(0);
                        } else {
                            if (this._dsDevices != null && this._dsDevices.Count > 0) {
                                loadNotifyRecord(this._dsDevices.Items[0], false);
                            } else {
                                showNotifyTableView(0);
                            }
                        }
                        break;
                    case "refreshSystem":
                        // Re-renders the top row's page when it is the selected one.
                        if (ds != null && tbvNotifyRecord.SelectedRow == 0) {
                            showNotifyContent(ds.Items[0]);
                        }
                        break;
                    // Expects four arguments: app id, "1" or "0", the device and the notification.
                    // Fewer arguments make the indexing throw, which the catch below logs.
                    case "disable":
                        string sku = args[0] as string;
                        string val = args[1] as string;
                        AirDevice dev = AirDevice.TryParse(args[2]);
                        AirNotify originNotify = AirNotify.TryParse(args[3]);
                        setApkDisturbState(sku, val, dev, originNotify);

                        // Devices where IsLessOrEqualGarroVik303 is true also push the shared
                        // blacklist to the socket.
                        if (dev.IsLessOrEqualGarroVik303()) {
                            updateAppBlacklist();
                        }
                        break;
                }
            } catch (Exception e) {
                Log.Warning(e, "SendAction");
            }
        }

        void deviceStatusChangedCallback(AirDevice e)
        {
            if (!NSThread.IsMain) {
                BeginInvokeOnMainThread(() => deviceStatusChangedCallback(e));
                return;
            }

            // Only the shown device's status change updates the button icon; devices are matched
            // by DeviceID.
            if (_currDevice != null && e != null && _currDevice.DeviceID.Compare(e.DeviceID)) {
                if (this.btnSelectedDevice != null) {
                    btnSelectedDevice.Image = e.StatusSmallIcon;
                }
            }
        }

        /// <summary>
        /// Reload the specified e.
        /// </summary>
        /// <param name="e">E.</param>
        public void Reload(ICWindowEventArgs e)
        {
            // The device data source is recreated or rebound to the table if it was lost.
            if (this._dsDevices == null) {
                this._dsDevices = new TBTableViewDataSourceForDevices("NotifyRecordsController", this.tbvDevices);
            }

            if (this._dsDevices.TableView == null) {
                this._dsDevices.TableView = this.tbvDevices;
            }

            // An invalid socket empties the list; otherwise it is reloaded from the user's
            // devices.
            if (_socket.Invalid()) {
                _dsDevices.SetEmpty();
            } else {
                _dsDevices.Reload(_socket.UserDevices);
            }

            setviewBackState(_dsDevices.Count);

            // The refresh button is visible only with no devices and outside SelectDevice.
            // Example: zero devices in Initial shows it.
            this.btnRefreshDevices.Hidden = _dsDevices.Count == 0 && _displayStatus != DisplayStatusEnum.SelectDevice ? false : true;
            // On activation Active runs when the shown device is gone or no records state is
            // active, so a valid view in progress is kept.
            if (e.IsActivated) {
                if (!AirSocket.Shares.IsExistsDevice(this.CurrentDevice) || !isDisplayState) {
                    Active(e);
                }
            }
        }

        /// <summary>
        /// Whens the close.
        /// </summary>
        /// <param name="e">E.</param>
        public void WhenClose(ICWindowEventArgs e)
        {
            // Detaches from the socket so no further callbacks arrive after closing.
            if (_socket != null) {
                _socket.CallBack -= airSocket_CallBack;
            }

            // Disposes each listed device, then the list's data source, then pushes the shared
            // blacklist.
            foreach (AirDevice dev in this._dsDevices.Items) {
                dev.Dispose();
            }

            if (this._dsDevices != null) {
                this._dsDevices.Dispose();
            }

            updateAppBlacklist();
        }

        /// <summary>
        /// Inits the control titles.
        /// </summary>
        /// <param name="e">E.</param>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            this.lblTitle.StringValue = ResourcesHelper.GetString("Common_Notify");
            this.btnAllNotify.Title = ResourcesHelper.GetString("Notification_All_Button");
            this.btnBlocked.Title = ResourcesHelper.GetString("Notification_DND_App");
            this.btnRemoveAll.ToolTip = "Common_HasbeenRead_Tip".LocalString();
            this.btnSetDisturb.Title = "#不再接收通知";
        }

        /// <summary>
        /// Deactivate the specified e.
        /// </summary>
        /// <param name="e">E.</param>
        public void Deactivate(ICWindowEventArgs e)
        {
            // The shared blacklist is pushed first; then every row of the blacklist table whose
            // State is false has its app removed from AppBlacklist, if present.
            try {
                updateAppBlacklist();
                if (this.tbvBlock.DataSource != null) {
                    var ds = this.tbvBlock.DataSource as TBTableViewDataSourceForBlacklist;
                    if (ds.Items != null) {
                        foreach (AirNotify notify in ds.Items) {
                            if (!notify.State && AirConfig.Share.AppBlacklist.ContainsKey(notify.ApkID)) {
                                AirConfig.Share.AppBlacklist.Remove(notify.ApkID);
                            }
                        }
                    }
                }
            } catch (Exception e1) {
                Log.Warning(e1, "NotifyRecordsController.Deactivate");
            }
        }

        /// <summary>
        /// Load the specified e.
        /// </summary>
        /// <param name="e">E.</param>
        public void Load(ICWindowEventArgs e)
        {
            // Opens the device carried in the arguments; the same device is not reloaded.
            loadNotifyRecord(e.Device, false);
        }

        /// <summary>
        /// Adds the owner.
        /// </summary>
        /// <param name="e">E.</param>
        public void AddOwner(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// Active the specified e.
        /// </summary>
        /// <param name="e">E.</param>
        public void Active(ICWindowEventArgs e)
        {
            try {
                var curDev = CurrentDevice;
                // The push-failed bar is resized to the first pane's width before anything else.
                if (ShowPushFailedView) {
                    AppDelegate.Share.MCController.SendAction("resizePushFailedView", (float)this.contactSplitView.Subviews[0].Frame.Width);
                }
                // Activating the panel clears the shown device's counter and rebinds overlay
                // cursors.
                clearTipCountOfNotify(curDev);

                refreshViewCursor();

                // After the first activation, a shown device that is no longer in the device list
                // (DeviceID compared as exact text) is dropped; the first activation only clears
                // _isFirstLoad.
                if (!_isFirstLoad) {
                    if (curDev != null) {
                        if (!this._dsDevices.Items.Any(a => string.Compare(a.DeviceID, curDev.DeviceID) == 0)) {
                            CurrentDevice = null;
                            curDev = null;
                        }
                    }
                } else {
                    _isFirstLoad = false;
                }

                // Without a shown device: one device is opened directly, several show the device
                // list, none shows NoExistsDevice. With a shown device: an empty list gives
                // NoExistsDevice, a device with the IsGarroVik2x check true gives the update
                // guide, otherwise the current view stays as it is.
                if (_dsDevices != null && curDev == null) {
                    if (_dsDevices.Count == 1) {
                        loadNotifyRecord(_dsDevices.Items[0], false);
                    } else if (_dsDevices.Count > 1) {
                        this.DisplayStatus = DisplayStatusEnum.SelectDevice;
                    } else {
                        this.DisplayStatus = DisplayStatusEnum.NoExistsDevice;
                    }
                } else if (_dsDevices == null || _dsDevices.Count == 0) {
                    this.DisplayStatus = DisplayStatusEnum.NoExistsDevice;
                } else if (curDev != null && AirHelper.IsGarroVik2x(curDev)) {
                    this.DisplayStatus = DisplayStatusEnum.UpdateDevice;
                }
            } catch (Exception ex) {
                Log.Warning(ex, "NotifyRecord.Active");
            }
        }
        #endregion
    }
}
