/*
 * Drives the SMS screen for one chosen device: a device list slides away to reveal a conversation
 * list next to two embedded web pages, one showing a conversation's messages and one composing a
 * new message. Socket callbacks are re-posted to the main thread when they arrive on another
 * thread, and then update both the per-device cache in AirSMSManager and the rows in _dsContact.
 * During a search, _dsContact holds separate result rows instead of the cached groups. Loads run
 * on BackgroundWorker instances guarded by each group's IsLoading flag, and most screen changes go
 * through the DisplayStatus setter, which stores the state and reconfigures the views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;
using WebKit;

namespace GarroVik
{
    public partial class SMSRecordController : NSViewController, ICWindow
    {
        /// <summary>
        /// Backing field for isShowContentView. It is true while the conversation panel
        /// (viewContact) is slid into view in place of the device list, and setviewBackState reads
        /// it to choose between the plain title and the device button.
        /// </summary>
        bool _isShowContentView;
        /// <summary>
        /// Connection that supplies device lists, group and message queries, sends and deletes.
        /// Only the AirSocket constructor sets it, and socket and config handlers are attached only
        /// when it is non-null.
        /// </summary>
        AirSocket _socket;
        //Emoji
        NSPopover _popover;
       
        #region Properties
        /// <summary>
        /// Current screen state. Most writes go through the DisplayStatus setter so the views
        /// follow, but several handlers read this field directly to decide how to react, for
        /// example to a network disconnect or a search request.
        /// </summary>
        DisplayStatusEnum _displayStatus = DisplayStatusEnum.FirstLoad;
        /// <summary>
        /// Data source of the device table. initControls creates it, and Reload creates it again
        /// only if it is still null.
        /// </summary>
        TBTableViewDataSourceForDevices _dsDevices;
        /// <summary>
        /// Rows of the conversation table. Items is either a device's cached group list or a search
        /// result list that mixes header rows with result groups.
        /// </summary>
        TBTableViewDataSourceForSMSContact _dsContact;
        /// <summary>
        /// Selected device. Write it through CurrentDevice so the header button title, icon and
        /// tooltip follow.
        /// </summary>
        AirDevice _currDevice;
        /// <summary>
        /// Conversation currently shown in the web view. Depending on the caller it is matched with
        /// Equals (same contact), EqualsExt or IsSameObject, so a search copy and a cached group
        /// for the same contact can both count as the current conversation.
        /// </summary>
        AirSMSGroup _currSMSGroup;
        /// <summary>
        /// Page size of 10 for group and message requests. It is also the threshold below which a
        /// device's cached or listed groups trigger another page load. InitControlTitles uses it as
        /// the 10-point padding added to the send button width.
        /// </summary>
        const int _cntPgCount = 10;
        /// <summary>
        /// Sentinel stored in PhoneNumber of the "search by name" header row, so that later code
        /// can find that header with PhoneNumber.Compare and insert under it or remove it.
        /// </summary>
        const string _cntKeyOfSearchByContact = "@#@SearchByContact";
        /// <summary>
        /// Sentinel stored in PhoneNumber of the "search by content" header row, so
        /// reselectbvContact can find it and remove it once no content results remain.
        /// </summary>
        const string _cntKeyOfSearchByContent = "@#@SearchByContent";
        /// <summary>
        /// Lock taken only around setting IsLoading and starting the refetch worker in the
        /// SocketSmsSendResult branch.
        /// </summary>
        object _locker = new object();
        /// <summary>
        /// True until the first Active call. Until then Resize performs its full one-time layout
        /// and installs the split view delegate, and Active skips its device validation.
        /// </summary>
        bool _isFirstLoad = true;
        #endregion

        #region Construct
        /// <summary>
        /// Native-handle constructor. No socket is attached on this path, so socket and config
        /// events are not wired.
        /// </summary>
        public SMSRecordController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Nib-decoding constructor. As with the handle constructor, no socket or event handlers
        /// are attached.
        /// </summary>
        [Export("initWithCoder:")]
        public SMSRecordController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Main constructor. It loads the "SMSRecord" nib from the main bundle. WhenClose detaches
        /// the three handlers added here.
        /// </summary>
        public SMSRecordController(AirSocket socket, NSWindowController mc)
            : base("SMSRecord", NSBundle.MainBundle)
        {
            _socket = socket;
            if (_socket != null)
            {
                _socket.CallBack += airSocket_CallBack;
                _socket.SMSCallBack += airSocket_SMSCallBack;
                AirConfig.Share.PropertyChanged += airConfig_PropertyChanged;
            }
            Initialize();
        }

        /// <summary>
        /// Reacts to configuration changes by property name. A change in contact display or sort
        /// order resends the contact data to the new-message page, and a change in SendTextType
        /// updates the shortcut tip. Unlike the socket handlers, this handler does not re-post to
        /// the main thread.
        /// </summary>
        void airConfig_PropertyChanged (object sender, AirEventArgs e)
        {
            switch (e.CallFrom)
            {
                case "ContactDisplayOrder":
                case "ContactSortOrder":
                    refreshWebviewContacts();
                    break;
                case "SendTextType":
                    setlblSendTip();
                    break;
            }
        }

        void Initialize()
        {
        }

        //Call Backs
        void airSocket_CallBack(object sender, AirEventArgs e)
        {
            // Socket callbacks can arrive on worker threads. The handler re-posts itself to the
            // main thread and returns, so the body below only ever runs on the main thread.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { airSocket_CallBack(sender, e); });
                return;
            }

            try
            {
                switch (e.Type)
                {
                    case AirMsgType.DeviceStatusChange:
                        deviceStatusChangedCallback(e.Device);
                        break;
                    case AirMsgType.StartRefreshDevices:

                        // When the refresh button cannot be obtained as a tbButton, this return
                        // leaves the whole callback, not just this case.
                        var sbrToStart = btnRefreshDevices.ToObject<tbButton>();
                        if (sbrToStart == null) return;
                        sbrToStart.StartAnimations();
                        break;
                    case AirMsgType.EndRefreshDevices:

                        var sbrToStop = btnRefreshDevices.ToObject<tbButton>();
                        if (sbrToStop == null) return;
                        sbrToStop.StopAnimations(CommonSetting.RefreshIcon);
                        break;
                    case AirMsgType.DeviceNameChanged:
                        // The header button is renamed only when the renamed device is the
                        // selected one. The device's own row is reloaded wherever it sits in the
                        // list.
                        if ((e.Device != null) && e.Device.Equals(_currDevice) && (btnSelectedDevice != null))
                        {
                            btnSelectedDevice.Title = e.Device.Name;
                            btnSelectedDevice.ToolTip = e.Device.Name;
                        }
                        if (e.Device != null)
                        {
                            var index = _dsDevices.FindIndex(aa=>aa.DeviceID.Compare(e.Device.DeviceID));
                            if (index != -1)
                            {
                                tbvDevices.ReloadRowData(index);
                            }
                        }
                        break;
                    case AirMsgType.NetworkDisconnected:
						
					    // On a disconnect the reaction depends on what was in progress. A first
					    // load becomes LoadFail, and the device's cache is unmarked as loading so
					    // a later selection can start again. A paging load (RepeatLoad) falls back
					    // to the record view sized from the cache. A search is cancelled and shown
					    // as failed. Other states are left alone.
					    var currDevice = CurrentDevice;
					    if (_displayStatus == DisplayStatusEnum.Loading)
					    {
					        DisplayStatus = DisplayStatusEnum.LoadFail;
					        if (currDevice != null)
					        {
					            var sgs = AirSMSManager.Instance.GetItem(currDevice, false);
					            if (sgs != null)
					            {
					                sgs.IsLoading = false;
					            }
					        }
					    }
						else if (_displayStatus == DisplayStatusEnum.RepeatLoad)
						{
                            if (currDevice != null)
                            {
                                var sgs = AirSMSManager.Instance.GetItem(currDevice, false);
                                if (sgs != null)
                                {
                                    // With a count of 0, setViewRecordState shows Authorized.
                                    // Otherwise it shows DisplayRecord or SelectRecord, depending
                                    // on whether a row is selected.
                                    setViewRecordState (sgs.Count, true);
                                }
                                else
                                {
                                    setViewRecordState (0, false);
                                }
                            }

						}
					    else if (_displayStatus == DisplayStatusEnum.QueryLoading)
					    {
							// The search is cancelled for the field _currDevice, the same device
							// CurrentDevice returns.
							_socket.CancelSearchSMS (_currDevice);
							DisplayStatus = DisplayStatusEnum.LoadFail;
					    }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "NotifyRecord.airSocket_CallBack");
            }
        }
        #endregion

        #region ICWindow
        /// <summary>
        /// Hides the base View property with a cast to SMSRecord. The cast throws if the nib's root
        /// view is of another type.
        /// </summary>
        public new SMSRecord View
        {
            get
            {
                return (SMSRecord)base.View;
            }
        }

        /// <summary>
        /// Applies localized texts, then lays out the send bar from right to left. btnOption is
        /// 18x26 and sits 8 points from viewContent's right edge at y 9. btnSend is placed directly
        /// to its left, and setlblSendTip places the tip to the left of btnSend, so these steps
        /// must run in this order.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
        {
            lblTitle.StringValue = ResourcesHelper.GetString("Common_SMS");
            btnNewMessage.Title = ResourcesHelper.GetString("SMS_New_Button");
            lblLoadding.StringValue = ResourcesHelper.GetString("CallLog_Loading");
            lblDelete.StringValue = ResourcesHelper.GetString("Transfer_Delete_Select");
            btnDelete.Title = ResourcesHelper.GetString("Common_Delete");
            btnCancel.Title = ResourcesHelper.GetString("Common_Cancel");
            txtSearch.Cell.PlaceholderString = ResourcesHelper.GetString("Contact_Search_Placeholder");
            btnExpression.ToolTip = "Common_Expression_Tip".LocalString();
            btnSend.Title = "SMS_Send_Button".LocalString();
            btnOption.SetFrameSize(new CGSize(18, 26));
            btnOption.SetFrameOrigin(new CGPoint(viewContent.Frame.Width - btnOption.Frame.Width - 8, 9));
            // Example: if SizeToFit yields a width of 48, the button becomes 60x26. If it yields
            // 72, the button becomes 82x26 (72 plus the 10 of _cntPgCount).
            var defaultBtnSendSize = new CGSize(60, 26);
            btnSend.SizeToFit();
            if (btnSend.Frame.Width < defaultBtnSendSize.Width)
            {
                btnSend.SetFrameSize(new CGSize(defaultBtnSendSize.Width, defaultBtnSendSize.Height));
            }
            else {
                btnSend.SetFrameSize(new CGSize(btnSend.Frame.Width + _cntPgCount, defaultBtnSendSize.Height));
            }
            btnSend.SetFrameOrigin(new CGPoint(btnOption.Frame.Left - btnSend.Frame.Width, 9));
            setlblSendTip();
        }

        public override void AwakeFromNib()
        {
            // The setup order matters. Titles and images come first, then initControls creates the
            // data sources and delegates, then the action handlers, then the web pages, and
            // finally Reload fills the device table. The autorelease pool bounds the native
            // temporaries created during setup.
            base.AwakeFromNib();
            using (var pool = new NSAutoreleasePool())
            {
                InitControlTitles(ICWindowEventArgs.Empty);

                initControlsImage();

                initControls();

                initControlsAction();

                InitWewView();

                Reload(ICWindowEventArgs.Empty);
            }
        }

        /// <summary>
        /// Undoes the constructor's subscriptions and disposes the device items and their data
        /// source. It also disposes the AirSMSManager singleton, so the cached conversations of
        /// every device go away with this screen.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {
            if (_socket != null)
            {
                _socket.CallBack -= airSocket_CallBack;
                _socket.SMSCallBack -= airSocket_SMSCallBack;
            }
            AirConfig.Share.PropertyChanged -= airConfig_PropertyChanged;
            foreach (var aitem in _dsDevices.Items)
            {
                aitem.Dispose();
            }
            if (_dsDevices != null)
            {
                _dsDevices.Dispose();
            }
            AirSMSManager.Instance.Dispose();
        }

        /// <summary>
        /// Device status changes can also arrive off the main thread. Only the selected device's
        /// small status icon on the header button is updated.
        /// </summary>
        void deviceStatusChangedCallback(AirDevice e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { deviceStatusChangedCallback(e); });
                return;
            }
            if ((_currDevice != null) && (e != null) && _currDevice.DeviceID.Compare(e.DeviceID) && (btnSelectedDevice != null))
            {
                btnSelectedDevice.Image = e.StatusSmallIcon;
            }
        }

        /// <summary>
        /// Ensures the device data source exists and is bound to tbvDevices. It refills the data
        /// source from the socket's UserDevices, or empties it when the socket is invalid, and then
        /// updates the header for the new device count.
        /// </summary>
        public void Reload(ICWindowEventArgs e)
        {
            if (_dsDevices == null)
            {
                _dsDevices = new TBTableViewDataSourceForDevices("SMSRecordController", tbvDevices);
            }
            if (_dsDevices.TableView == null)
            {
                _dsDevices.TableView = tbvDevices;
            }
            if (_socket.Invalid())
            {
                _dsDevices.SetEmpty();
            }
            else {
                _dsDevices.Reload(_socket.UserDevices);
            }
            setviewBackState(_dsDevices.Count);
            if (e.IsActivated)
            {
                // When the reload comes with activation, Active runs only if the selected device
                // has disappeared or the screen is not in one of the isDisplayState states.
                // Otherwise a conversation on screen stays as it is.
                if (!AirSocket.Shares.IsExistsDevice(this.CurrentDevice) || !this.isDisplayState)
                {
                    Active(e);
                }
            }
        }

        public void Deactivate(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// Entry point for commands from outside this controller. "SendMessageFromContact" expects
        /// a device and a phone number. "Open_SMS" expects a device and an AirSMS and selects that
        /// conversation's row when the device is the current one.
        /// </summary>
        public void SendAction(string actionName, params object[] args)
        {
            var dev = CurrentDevice;
            switch (actionName)
            {
                case "SendMessageFromContact":
                    sendMessageFromContact (args[0] as AirDevice,args[1] as string);
                    break;
                case "Open_SMS":
                    var adev = args[0] as AirDevice;
                    var asms = args[1] as AirSMS;
                    if (adev.Equals(dev))
                    {
                        // The index found in the manager's group list (drafts excluded) is used
                        // directly as a table row, so it matches the right row only while the
                        // table shows that same list.
                        var index = AirSMSManager.Instance.GetItem(dev, true).Groups.
                            FindIndex(aa => aa.Equals(asms) && !aa.IsNewMessage);
                        if (index != -1)
                        {
                            tbvContact.OnSelectRow(index);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Rebinds the clickable regions of the two guidance images. This is needed after their
        /// layout or visibility changes, and only when they actually contain buttons.
        /// </summary>
        void refreshViewCursor()
        {
            if ((imgNoRecord as tbDrawItemsImage).HasButtons)
            {
                (imgNoRecord as tbDrawItemsImage).RebindCursor();
            }
            if ((imgError as tbDrawItemsImage).HasButtons)
            {
                (imgError as tbDrawItemsImage).RebindCursor();
            }
        }

        /// <summary>
        /// External request to show a given device. It goes through selectedDevice, which does
        /// nothing further if that device is already selected.
        /// </summary>
        public void Load(ICWindowEventArgs e)
        {
            selectedDevice(e.Device);
        }

        public void AddOwner(ICWindowEventArgs e)
        {
        }

        public NSWindowController WindowController
        {
            get
            {
                return null;
            }
        }

        public NSViewController ViewController
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Runs when the screen becomes active. It resizes the push-failure banner to the left pane
        /// width, rechecks that the selected device still exists, and clears the unread count of
        /// the shown conversation. It then picks a state: a single device is selected
        /// automatically, several devices lead to SelectDevice, and no devices lead to
        /// NoExistsDevice.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            if (ShowPushFailedView)
            {
                AppDelegate.Share.MCController.SendAction("resizePushFailedView", (float)contactSplitView.Subviews[0].Frame.Width);
            }
            var dev = CurrentDevice;
            var sg = _currSMSGroup;
            refreshViewCursor();
            // The first activation skips the checks and only clears _isFirstLoad, which also ends
            // the one-time branch in Resize.
            if (!_isFirstLoad)
            {
                if (dev != null)
                {
                    // A device that has left the list is deselected. Clearing dev locally sends
                    // control into the automatic-selection branch below.
                    if (!_dsDevices.Items.Any(a => String.Compare(a.DeviceID, dev.DeviceID) == 0))
                    {
                        CurrentDevice = null;
                        dev = null;
                    }
                    else if (sg != null)
                    {
                        clearTipCoundOfSMS(sg, dev, "Active", true);
                    }
                }
            }
            else
            {
                _isFirstLoad = false;
            }
            
            // Example: with dev null and one device listed, that device is selected and the method
            // returns. With three devices listed, SelectDevice is shown instead.
            if (_dsDevices != null && dev == null)
            {
                if (_dsDevices.Count == 1)
                {
                    selectedDevice(_dsDevices.Items[0]);
                    return;
                }
                if (_dsDevices.Count > 1)
                {
                    DisplayStatus = DisplayStatusEnum.SelectDevice;
                    return;
                }
                DisplayStatus = DisplayStatusEnum.NoExistsDevice;
                return;
            }
            if (_dsDevices == null || _dsDevices.Count == 0)
            {
                DisplayStatus = DisplayStatusEnum.NoExistsDevice;
                return;
            }
            if (dev != null)
            {
                // A device running an older GarroVik version cannot be used for SMS here, so the
                // update guide is shown.
                if (AirHelper.IsGarroVik2x(dev))
                {
                    DisplayStatus = DisplayStatusEnum.UpdateDevice;
                }
            }
        }

        /// <summary>
        /// Opens a new message to a phone number from outside. It selects the device's row and then
        /// calls selectedDevice with judgeState false, so the switch happens even while content is
        /// on screen. Finally it opens the recipient editor.
        /// </summary>
        void sendMessageFromContact(AirDevice device, string phone)
        {
            var index = _dsDevices.IndexOf(device);
            if (index != -1)
            {
                tbvDevices.SelectRow(index, false);
            }
            selectedDevice(tbvDevices, new ShouldSelectRowEventArg(), false);
            newMessage(null, phone);
        }

        /// <summary>
        /// While the content panel is shown, the title label gives way to the device button. The
        /// back button and the dropdown arrow appear only with more than one device, and the device
        /// icon only when there is at least one.
        /// </summary>
        void setviewBackState(int deviceCount)
        {
            if (_isShowContentView)
            {
                lblTitle.Hidden = true;
                btnBack.Hidden = deviceCount <= 1;
                btnSelectedDevice.Hidden = false;
                (btnSelectedDevice as tbTwoIconButton).ShowRightImage = deviceCount > 1;
                (btnSelectedDevice as tbTwoIconButton).ShowImage = deviceCount != 0;
                // With 0 devices the button reads "SMS", and with 1 device it shows that device's
                // name. With more devices the title stays as CurrentDevice last set it.
                if (deviceCount == 0)
                {
                    btnSelectedDevice.Title = "Common_SMS".LocalString();
                    return;
                }
                if (deviceCount == 1)
                {
                    btnSelectedDevice.Title = _dsDevices.Items[0].Name;
                    return;
                }
            }
            else
            {
                lblTitle.Hidden = false;
                btnSelectedDevice.Hidden = true;
                btnBack.Hidden = true;
            }
        }

        public string Url
        {
            get;
            set;
        }

        public string Identify
        {
            get
            {
                return View.Identifier;
            }
        }

        /// <summary>
        /// Fits the views into the superview. When the push-failure banner is shown, the top bar
        /// moves down by MCPushFailedViewHeight. Every call resizes the top bar, the contact panel
        /// and the device list. The rest of the layout runs only before the first activation or
        /// when e.IsFirstLoad is set.
        /// </summary>
        public void Resize(ICWindowEventArgs e)
        {
            try
            {
                if (View.Superview == null)
                {
                    return;
                }
                // Writes the banner state into the event args, so the caller also learns whether
                // the layout was shifted.
                e.Downward = ShowPushFailedView;
                var superRect = View.Superview.Frame;
                var offsetY = (e.Downward) ? AirConfig.Share.MCPushFailedViewHeight : 0;
                contactSplitView.Frame = new CGRect(CGPoint.Empty, superRect.Size);                
                // Until Active clears _isFirstLoad, every Resize takes this branch and installs a
                // fresh split view delegate with the divider position and the minimum and maximum
                // left widths.
                if (_isFirstLoad || e.IsFirstLoad)
                {
                    var splitViewDelegate = new TBSplitViewDelegate();
                    contactSplitView.Delegate = splitViewDelegate;
                    contactSplitView.SetPositionOfDivider(CommonSetting.NormalSplitWidth, 0);
                    splitViewDelegate.MinWidths = new float[] { CommonSetting.MinimumSplitWidth };
                    splitViewDelegate.MaxWidths = new float[] { CommonSetting.MaximumSplitWidth };
                    // On each divider move, both web pages receive their new height through
                    // Common_renderView. The guide images and the new-message button are redrawn
                    // and their cursors rebound, and the push-failure banner is resized to the
                    // left pane width.
                    splitViewDelegate.DidResize += (sender, e1) =>
                    {
                        var jresize = new JObject();
                        // Example: with a web view superview 600 points tall and a send bar 90
                        // points tall, the pages are told {"height":510}.
                        jresize.Add("height", (float)(smsWebView.Superview.Frame.Height - viewSendSMS.Frame.Height));
                        smsWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                            new NSString("Common_renderView"),
                            new NSString(jresize.ToString())
                        });
                        newSMSWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                            new NSString("Common_renderView"),
                            new NSString(jresize.ToString())
                        });
                        (btnNewMessage as tbButton).Refresh();
                        (imgError as tbDrawItemsImage).Refresh();
                        (imgNoRecord as tbDrawItemsImage).Refresh();
                        (imgNoRecord as tbDrawItemsImage).RebindCursor();
                        (imgError as tbDrawItemsImage).RebindCursor();
                        if (ShowPushFailedView)
                        {
                            AppDelegate.Share.MCController.SendAction("resizePushFailedView", (float)contactSplitView.Subviews[0].Frame.Width);
                        }
                    };
                }
                // Cocoa origins are at the bottom left, so the top bar sits at the superview's
                // height minus its own height minus the banner offset. Example: a superview 700
                // tall, a bar 40 tall and an offset of 0 put the bar at y 660, and the lists below
                // become 660 tall.
                superRect = viewBack.Superview.Frame;
                viewBack.SetFrameSize(new CGSize(superRect.Width, viewBack.Frame.Height));
                viewBack.SetFrameOrigin(new CGPoint(0, superRect.Height - viewBack.Frame.Height-offsetY));
                viewContact.SetFrameSize(new CGSize(superRect.Width, viewBack.Frame.Y));
                scrViewDevices.SetFrameSize(new CGSize(superRect.Width, viewBack.Frame.Y));
                // After the first load only the three frames above follow a resize. The remaining
                // frames keep their first-load layout.
                if (!_isFirstLoad && !e.IsFirstLoad)
                {
                    return;
                }
                scrViewDevices.SetFrameOrigin(new CGPoint(0, 0));                
                // The contact panel is parked two widths to the right. isShowContentView later
                // animates it to x 0.
                viewContact.SetFrameOrigin(new CGPoint(2 * superRect.Width, 0));                
                superRect = scrViewContact.Superview.Frame;
                viewSearch.SetFrameSize(new CGSize(superRect.Width-0, viewSearch.Frame.Height));
                viewSearch.SetFrameOrigin(new CGPoint(0, superRect.Height - viewSearch.Frame.Height-0));
                // The conversation list fills the space between the new-message button (plus a
                // 4-point gap) and the search bar. Example: a search bar at y 500 and a button 30
                // tall give a list 466 tall starting at y 34.
                scrViewContact.SetFrameSize(new CGSize(superRect.Width, viewSearch.Frame.Y-btnNewMessage.Frame.Height-4));
                scrViewContact.SetFrameOrigin(new CGPoint(0, btnNewMessage.Frame.Height+4));

                superRect = imgError.Superview.Frame;
                imgError.Frame = new CGRect(CGPoint.Empty, superRect.Size);
                superRect = viewNoRecord.Superview.Frame;
                // The send bar and the deletion box both sit at the bottom of the content area.
                // Both web views sit 1 point above them and fill the remaining height.
                viewSendSMS.Frame = new CGRect(CGPoint.Empty, new CGSize(superRect.Width, viewSendSMS.Frame.Height));
                box_DeleteMod.Frame = new CGRect(CGPoint.Empty, new CGSize(superRect.Width, viewSendSMS.Frame.Height));
                smsWebView.Frame = new CGRect(new CGPoint(0, viewSendSMS.Frame.Height+1), new CGSize(superRect.Width, superRect.Height - viewSendSMS.Frame.Height));
                newSMSWebView.Frame = new CGRect(new CGPoint(0, viewSendSMS.Frame.Height + 1), new CGSize(superRect.Width, superRect.Height - viewSendSMS.Frame.Height));

                superRect = viewContact.Superview.Frame;
                btnNewMessage.SetFrameSize(new CGSize(superRect.Width - 8, btnNewMessage.Frame.Height));
                btnNewMessage.SetFrameOrigin(new CGPoint(4, 4));
                superRect = viewNoRecord.Superview.Frame;
                viewNoRecord.SetFrameSize(superRect.Size);
                viewNoRecord.SetFrameOrigin(new CGPoint(0, 0));
                superRect = viewNoRecord.Frame;
                imgNoRecord.SetFrameSize(new CGSize(superRect.Size.Width - 2, superRect.Size.Height - 2));
                imgNoRecord.SetFrameOrigin(new CGPoint(1, 1));

                superRect = viewLoadding.Superview.Frame;
                viewLoadding.SetFrameSize(new CGSize(superRect.Width, viewLoadding.Frame.Height));
                viewLoadding.SetFrameOrigin(new CGPoint(0, btnNewMessage.Frame.Height));
                // Centers the spinner and the label as one group. The group width is the label
                // text width plus the spinner width. Example: text 80, spinner 16 and a width of
                // 300 put the spinner at x 102 and the label at x 123.
                using (NSString NSStringLoadding = new NSString(lblLoadding.StringValue))
                {
                    NSRange range = new NSRange(0, 0);
                    var loaddingWidth = NSStringLoadding.StringSize(lblLoadding.AttributedStringValue.GetAttributes(range.Length, out range)).Width;
                    loaddingWidth += syncLoadding.Frame.Width;
                    var x = (superRect.Width - loaddingWidth) / 2;
                    syncLoadding.SetFrameOrigin(new CGPoint(x, syncLoadding.Frame.Y));
                    x += syncLoadding.Frame.Width + 5;
                    lblLoadding.SetFrameOrigin(new CGPoint(x, lblLoadding.Frame.Y));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SMSRecord.Resize");
            }
        }

        /// <summary>
        /// Handles buttons drawn inside the guidance images. "reload" repeats a search when the
        /// search field has text, and otherwise repeats a fresh group load. The other keys open the
        /// update guide, the bind guide or the remote-access help page.
        /// </summary>
        void imgNoRecord_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                var tag = (sender as DrawControl).ButtonKey;
                switch (tag)
                {
                    case "howto":
                        AppDelegate.Share.ShowUpdateDeviceGuid();
                        break;
                    case "reload":
                        if (txtSearch.StringValue.IsEmpty())
                        {
                            loadSMSGroups(CurrentDevice,false);
                        }
                        else
                        {
                            doSearchSMS(txtSearch.StringValue);
                        }
                        break;
                    case "bindingdevice":
                        AppDelegate.Share.ShowBindDeviceGuid(AirModelKey.SMS);
                        break;
                    case "gotohelp":
                        AirHelper.OpenUrl(AirSetting.UrlDevice6xAuthorizeHelp, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SMSRecord.imgNoRecord_ButtonClick");
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// One-time control setup. It styles the buttons and background views, attaches the text
        /// and collection handlers, and creates the device and conversation data sources with their
        /// delegates. The conversation table's delegate builds row views and cells through the
        /// tbDelegate_* methods of this class.
        /// </summary>
        void initControls()
        {
            var sbr = btnNewMessage.ToObject<tbButton>();
            sbr.SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.White, true,
                ResourcesHelper.GetImage("Button_Normal_Green.png"),
                ResourcesHelper.GetImage("Button_Normal_Gray.png"),
                ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            sbr.Image = ResourcesHelper.GetImage("btn_new_message.png");
            sbr.ImagePosition = NSCellImagePosition.ImageLeft;
            sbr.AllowsImageDarker = false;
            (imgError as tbDrawItemsImage).ButtonClick += imgNoRecord_ButtonClick;
            (imgNoRecord as tbDrawItemsImage).ButtonClick += imgNoRecord_ButtonClick;
            // The text view delegate routes newline commands to txtContent_InsertNewLine, which
            // decides between sending and inserting a line break.
            var txtContentDelegate = new TBTextViewDelegate(txtContent, true);
            txtContentDelegate.InsertNewLine += txtContent_InsertNewLine;
            txtContent.Font = ThemeFont.SystemFontRegular;
            txtContent.UsesFontPanel = false;
            (txtContent as tbTextView).DidTextChange += txtContent_DidTextChange;
            collectionView.Selectable = true;
            (collectionView as TBCollectionView).SelectedDidChanged += collection_SelectionDidChange;
            var vbBack = viewBack.ToObject<WhiteView>();
            vbBack.LineColor = ThemeColor.LineColor;
            vbBack.DrawLineBorder = DrawLineBorder_Enum.Bottom;
            vbBack.BackgroundColor = ThemeColor.BackgroundColor;
            (viewContact as WhiteView).BackgroundColor = ThemeColor.BackgroundColor;
            (viewLoadding as WhiteView).BackgroundColor = ThemeColor.BackgroundColor;
            (viewLoadding as WhiteView).DrawLineBorder = DrawLineBorder_Enum.Top;
            (viewSearch as WhiteView).BackgroundColor = ThemeColor.BackgroundColor;
            (viewSearch as WhiteView).DrawLineBorder = DrawLineBorder_Enum.Bottom;
            // Starts the contact panel one list width to the left, off screen. Resize later
            // re-parks it to the right.
            viewContact.SetFrameOrigin(new CGPoint(-1 * scrViewContact.Frame.Width, 0));
            (viewSendSMS as WhiteView).LineColor = ThemeColor.LineColor;
            (viewSendSMS as WhiteView).DrawLineBorder = DrawLineBorder_Enum.Top;
            (btnCancel as tbButton).SetStyle(
                true,
                "3,3,3,3",
                ThemeColor.BlackTextColor,
                ThemeColor.DarkGray,
                true,
                ResourcesHelper.GetImage("Button_Normal_Gray.png"),
                ResourcesHelper.GetImage("Button_Normal_Gray.png"),
                ResourcesHelper.GetImage("Button_Alternate_Gray.png")
            );
            (btnDelete as tbButton).SetStyle(
                true,
                "3,3,3,3",
                ThemeColor.White,
                ThemeColor.Gainsboro,
                true,
                ResourcesHelper.GetImage("Button_Normal_Green.png"),
                ResourcesHelper.GetImage("Button_Normal_Green.png"),
                ResourcesHelper.GetImage("Button_Alternate_Green.png")
            );
            (btnSend as tbButton).SetStyle(
                true,
                "3,3,3,3",
                ThemeColor.White,
                ThemeColor.GrayTextColor,
                true,
                ResourcesHelper.GetImage("Button_Normal_Green.png"),
                ResourcesHelper.GetImage("Button_Normal_Gray.png"),
                ResourcesHelper.GetImage("Button_Alternate_Green.png")
            );
            (btnRefreshDevices as tbButton).AllowHandCursor = true;
            (btnRefreshDevices as tbButton).IsSpecialButton = true;
            (btnSelectedDevice as tbTwoIconButton).AllowHandCursor = true;
            lblLoadding.TextColor = ThemeColor.Black;
            lblTitle.TextColor = ThemeColor.Black;
            (btnRefreshDevices as tbButton).SetAnimation(ThemeColor.Black, 0, 1, 6, 320, true);
            // The batch-delete button starts hidden. Only changeDeleteMode can show it again.
            btnDeleteMode.Hidden = true;
            _dsDevices = new TBTableViewDataSourceForDevices("SMSRecordController", tbvDevices);
            var oTbvDevices = tbvDevices;
            // Both the delegate callback and ShouldSelectRowEvent lead to
            // tbvDevices_SelectionDidChange. That handler passes judgeState true, so device clicks
            // are ignored while a device's content is on screen.
            var dge = new tbTableViewDelegateForDevicesEx(tbvDevices,tbvDevices_SelectionDidChange);
            oTbvDevices.Delegate = dge;
            oTbvDevices.AllowsEmptySelection = false;
            oTbvDevices.RowHeight = 48;
            oTbvDevices.ShouldSelectRowEvent += tbvDevices_SelectionDidChange;
            var btnOption = this.btnOption.ToObject<tbButton>();
            btnOption.SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.Gray, true, 
                ResourcesHelper.GetImage("Button_Normal_Green.png"),
                ResourcesHelper.GetImage("Button_Normal_Gray.png"),
                ResourcesHelper.GetImage("Button_Alternate_Green.png")
            );
            btnOption.DrawLineBorder = DrawLineBorder_Enum.Left;
            btnOption.LineColor = ThemeColor.White;
            btnOption.Image = NSImage_Extension.LocalImage("ic_btnsent_down.png");
            _dsContact = new TBTableViewDataSourceForSMSContact();
            tbvContact.DataSource = _dsContact;
            tbvContact.IsGroupItem += tbDelegate_IsGroupItem;
            var dge2 = new tbTableViewDelegate(tbvContact, tbvContact_SelectionDidChange);
            tbvContact.Delegate = dge2;
            tbvContact.AllowsEmptySelection = false;
            dge2.IsGroupItem += tbDelegate_IsGroupItem;
            dge2.GetTableCellViewForItem += tbDelegate_GetTableCellViewForItem;
            dge2.GetCoreGetRowView += tbDelegate_GetCoreGetRowView;
            // After every reload with a device selected, the hover rules are reset. The delete
            // control is forced hidden, while the time and the unread badge are forced visible.
            tbvContact.AfterReloadData += (sender, e) =>
            {
                if (_currDevice != null)
                {
                    tbvContact.HoverIdentifiers["delete"] = TableRowMouseHoverEnum.MustHide;
                    tbvContact.HoverIdentifiers["time"] = TableRowMouseHoverEnum.MustShow;
                    tbvContact.HoverIdentifiers["TipCountOfSMSContact"] = TableRowMouseHoverEnum.MustShow;
                }
            };
            // For draft rows on Android 4.4 or later, hovering swaps the time for the delete
            // control. Rows of any other kind keep the defaults set after reload.
            tbvContact.OnRowViewHidden += (sender, e) =>
            {
                if (_dsContact.Items[e.Row].IsNewMessage && AirHelper.IsEqualOrGreaterAndroid4x4(_currDevice))
                {
                    switch (e.Identify)
                    {
                        case "delete":
                            e.Hidden = !e.IsMouseIn;
                            break;
                        case "time":
                            e.Hidden = e.IsMouseIn;
                            break;
                    }
                }
            };
            // The table asks for more rows when scrolled to its end. askContact turns that request
            // into a paging load.
            tbvContact.LoadNewData += askContact;
        }

        /// <summary>
        /// Tells the message page to remove the given messages by identity with operation 1.
        /// getSMSMsgJsonString calls this before re-adding the same messages, so the page never
        /// holds two copies of one message.
        /// </summary>
        void deleteContentFromWeb(List<SMSMessage> msgs)
        {
            if (msgs == null || msgs.Count == 0)
            {
                return;
            }
            var ids = new JArray();
            foreach (var asms in msgs)
            {
                ids.Add(asms.Identity);
            }
            var json = new JObject();
            json.Add("id", ids);
            json.Add("operation", 1);
            smsWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                                        new NSString("Message_smsOperate"),
                                        new NSString(json.ToString())
                                    });
        }

        /// <summary>
        /// Completes the refetch started after a send result. The oldest locally sent placeholder
        /// is dropped from the group, the newly fetched page is appended, the row is refreshed, and
        /// the conversation is redrawn if it is on screen.
        /// </summary>
        void afterSMSSendResult(AirDevice dev, AirSMS smsObj, AirSMSGroup smsGroup, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The three comparisons differ. isSmsGroup uses EqualsExt and decides the redraw.
                // isCurrSMSGroup (IsSameObject) tells whether _currSMSGroup is this very object,
                // so the same edits must be repeated on it when it is a separate object for the
                // same contact.
                bool isSmsGroup = (smsGroup != null) && smsGroup.EqualsExt(_currSMSGroup);
                bool isDevice = (dev != null) && dev.Equals(_currDevice);
                bool isCurrSMSGroup = (smsGroup != null) && smsGroup.IsSameObject(_currSMSGroup);
                ExecuteResult result = (e.Result as ExecuteResult);
                // Code 1 means success with a message list. Any other code leaves lstSMS null, so
                // nothing is appended.
                List<SMSMessage> lstSMS = (result.Code == 1) ? result.Value as List<SMSMessage> : null;
                AirSMSGroup groupTemp = null;
                dev = dev ?? smsObj.Device;
                groupTemp = AirSMSManager.Instance.GetItem(dev, true).Groups.Find(a => a.Equals(smsObj));
                smsGroup = smsGroup ?? groupTemp;
                long minTimestamp = 0;
                // Example: sent placeholders with timestamps 500 and 900 exist, so the one at 500
                // is removed. A minimum of 0 removes nothing.
                if (smsGroup.Messages.Any(a => a.IsSend))
                {
                    minTimestamp = smsGroup.Messages.FindAll(a => a.IsSend).Min(a => a.Timestamp);
                    if (minTimestamp != 0)
                    {
                        smsGroup.Remove(a => a.Timestamp == minTimestamp);
                    }
                }
                // When the shown conversation is a different object for the same contact, such as
                // a search copy, it receives the same placeholder removal here and the same append
                // below.
                if (!isCurrSMSGroup && (_currSMSGroup != null) && _currSMSGroup.Equals(smsGroup))
                {
                    if (_currSMSGroup.Messages.Any(a => a.IsSend))
                    {
                        minTimestamp = _currSMSGroup.Messages.FindAll(a => a.IsSend).Min(a => a.Timestamp);
                        if (minTimestamp != 0)
                        {
                            _currSMSGroup.Remove(a => a.Timestamp == minTimestamp);
                        }
                    }
                }
                if (lstSMS != null)
                {
                    smsGroup.Append(lstSMS, false);
                }
                if (!isCurrSMSGroup && (_currSMSGroup != null) && _currSMSGroup.Equals(smsGroup))
                {
                    if (lstSMS != null)
                    {
                        _currSMSGroup.Append(lstSMS, false);
                    }
                }
                if (isDevice)
                {
                    // When remote access is off (-900), the cache has already been updated, but
                    // the row and the web view are left untouched.
                    if (result.Code == -900)
                    {
                        Console.WriteLine("NotRemoteAccess");
                        return;
                    }
                    var index = _dsContact.Items.IndexOf(_currSMSGroup);
                    if (index != -1)
                    {
                        tbvContact.ReloadRowData(index);
                    }
                    if (isSmsGroup)
                    {
                        // Date "0" makes getSMSMsgJsonString send the whole message list, and
                        // clearAll empties the page first.
                        var json = getSMSMsgJsonString(_currSMSGroup, "0", 0);
                        webSMSCallWebScript("Message_addSMSItems", json, true, "afterSendResultUpdateByTime");
                    }
                }                
            }
            catch (Exception ex1)
            {
                Log.Warning("afterSendResultUpdateByTime->"+ex1.ToString());
            }
            finally
            {
                // Clears the IsLoading flag that the SocketSmsSendResult branch set before
                // starting the worker, even when an exception occurred.
                if (smsGroup != null)
                {
                    smsGroup.IsLoading = false;
                }
            }
        }
        //Socket callback
        void airSocket_SMSCallBack(AirMsgType type, AirSMS smsObject)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { airSocket_SMSCallBack(type, smsObject); });
                return;
            }
            try
            {
                var currSMSGroup = _currSMSGroup;
                var socket = GarrovikContact.Instance(smsObject.Device, _socket);
                var allSMSGroups = AirSMSManager.Instance.GetItem(smsObject.Device, true);
                var isCurrDevice = smsObject.Device.Equals(CurrentDevice);
                bool isCurrSMSGroup = (currSMSGroup != null) && currSMSGroup.Equals(smsObject);
                // The cached conversation for the sender. Drafts (IsNewMessage) are skipped, so a
                // half-written new message never receives incoming messages.
                var smsGroup = allSMSGroups.Groups.Find(aa => aa.Equals(smsObject) && !aa.IsNewMessage);
                Log.Information("SMS.airSocket_SMSCallBack type = {0}", type);
                // Position of the shown conversation before any change. The delete branch reuses
                // it to redraw after reloading.
                int rowIndex = _dsContact.FindIndex(aa => aa.Equals(_currSMSGroup));
                switch (type)
                {
                    case AirMsgType.SocketSmsIsRead:
                        // Read receipts only change counters for conversations not currently on
                        // screen, because the shown one has its count cleared as it is displayed.
                        // When the group is not cached, the device total is decremented directly.
                        if (!isCurrDevice || !isCurrSMSGroup)
                        {
                            if (smsGroup != null)
                            {
                                if (smsGroup.UnReadMessageCount > 0)
                                {
                                    smsGroup.UnReadMessageCount -= 1;
                                }
                                onTipCountChanged(smsObject.Device);
                            }
                            else
                            {
                                smsObject.Device.TipCountOfSMS -= 1;
                            }
                        }
                        break;
                    case AirMsgType.SocketSmsDelete:
                        // A conversation that loses its last message is dropped from the cache.
                        if (smsGroup != null)
                        {
                            smsGroup.DeleteSMS(smsObject);
                            if (smsGroup.MessageCount == 0)
                            {
                                allSMSGroups.Groups.RemoveAll(aa => aa.Equals(smsGroup));
                            }
                        }
                        if (isCurrDevice)
                        {
                            // In search mode the result rows are separate objects, so every result
                            // row of this contact that holds the deleted message loses it as well.
                            // Rows left empty are removed.
                            if (_displayStatus == DisplayStatusEnum.QueryDisplay)
                            {
                                var results = _dsContact.Items.FindAll(a => a.Equals(smsObject) && a.Messages.Any(b => b.MessageRowID.Compare(smsObject.MessageRowID)));
                                if (results != null && results.Count > 0)
                                {
                                    foreach (var aitem in results)
                                    {
                                        aitem.Remove(smsObject, false);
                                        if(aitem.MessageCount==0)
                                        {
                                            _dsContact.Items.RemoveAll(a=>a.EqualsExt(aitem));
                                        }
                                    }
                                }
                            }
                            // rowIndex is pulled back to the last row only when it exceeds the
                            // item count.
                            if (rowIndex > _dsContact.Items.Count)
                            {
                                rowIndex = _dsContact.Items.Count - 1;
                            }
                            // tbvContact_SelectionDidChange returns early while
                            // _dsContact.InUpdating is set. The reload and redraw therefore run
                            // here without a second message load from the selection handler.
                            _dsContact.BeginUpdate(delegate()
                                {
                                    tbvContact.Reload();
                                    if (isCurrSMSGroup)
                                    {
                                        loadGroupSMSMsg(rowIndex, "airSocket_SMSCallBack.1");
                                    }
                                });
                        }
                        break;
                    case AirMsgType.SocketSmsSend:
                        // Messages sent from the phone itself are only merged while a conversation
                        // list is displayed. A missing group is created, the message is added, and
                        // the group is moved to the front.
                        if (_displayStatus == DisplayStatusEnum.DisplayRecord)
                        {
                            if (smsGroup == null)
                            {
                                smsGroup = allSMSGroups.NewGroup("0", smsObject.PhoneNumber, socket, false, true);
                            }
                            smsGroup.AddSMS(smsObject, false, true);
                            allSMSGroups.BrightFront(smsGroup);
                            if (isCurrDevice)
                            {
                                _dsContact.BeginUpdate(delegate()
                                    {
                                        tbvContact.Reload();
                                        if (_currSMSGroup != null)
                                        {
                                            // The row is looked up again after the reload, because
                                            // moving the group to the front shifts the rows.
                                            rowIndex = _dsContact.FindIndex(aa => aa.Equals(_currSMSGroup));
                                            if (rowIndex != -1 && rowIndex < tbvContact.RowCount)
                                            {
                                                tbvContact.OnSelectRow(rowIndex);
                                                if (isCurrSMSGroup)
                                                {
                                                    loadGroupSMSMsg(rowIndex, "airSocket_SMSCallBack.2");
                                                }
                                            }
                                        }
                                    });
                            }
                        }
                        break;
                    case AirMsgType.SocketSmsRevice:
                        // An incoming message always updates the cache and moves its conversation
                        // to the front, whether or not the device is on screen.
                        var isNewGroup = smsGroup == null;
                        if (isNewGroup)
                        {
                            Log.Information("SocketSmsRevice.airSMS->PhoneNumber={0},Name={1}",smsObject.PhoneNumber,smsObject.Name);
                            smsGroup = allSMSGroups.NewGroup(smsObject.GroupID, smsObject.PhoneNumber, socket, false, false);
                            Log.Information("SocketSmsRevice.smsGroup->PhoneNumber={0},Name={1}",smsGroup.PhoneNumber,smsGroup.Name);
                        }
                        smsGroup.AddSMS(smsObject, true, true);
                        allSMSGroups.BrightFront(smsGroup);
                        if (isCurrDevice)
                        {
                            if (_displayStatus == DisplayStatusEnum.QueryDisplay)
                            {
                                if (isNewGroup)
                                {                                    
                                    // Example: if the name header is at row 0, the new group goes
                                    // to row 1. Without a header, one is inserted at row 0 first,
                                    // and the group still lands at row 1.
                                    var indexx = _dsContact.Items.FindIndex(a => a.PhoneNumber.Compare(_cntKeyOfSearchByContact));
                                    if (indexx == -1)
                                    {
                                        _dsContact.Items.Insert (0, new AirSMSGroup() {
                                            Name = ResourcesHelper.GetString("SMS_SearchByName"),
                                            IsGroupItem = true,
                                            PhoneNumber = _cntKeyOfSearchByContact
                                        });
                                        indexx = 0;
                                    }
                                    _dsContact.Items.Insert (indexx+1, smsGroup);
                                }
                                else
                                {
                                    // For an existing contact, every search copy on screen
                                    // receives the message too, so name rows and content rows stay
                                    // in step.
                                    var smsGroups = _dsContact.FindAll(a => a.Equals(smsObject));
                                    if (smsGroups != null)
                                    {
                                        foreach (var aitem in smsGroups)
                                        {
                                            aitem.AddSMS(smsObject, true, false);
                                        }
                                    }
                                }
                            }
                            tbvContact.ReloadAllRow();
                            if (currSMSGroup != null)
                            {
                                _dsContact.BeginUpdate(delegate()
                                    {
                                        // The match includes IsContentSearch, so the selection
                                        // returns to the same kind of row (name match or content
                                        // match) that was selected before.
                                        rowIndex = _dsContact.FindIndex(aa => aa.Equals(currSMSGroup) && aa.IsContentSearch == currSMSGroup.IsContentSearch);
                                        if (rowIndex != -1 && rowIndex < tbvContact.RowCount)
                                        {
                                            tbvContact.OnSelectRow(rowIndex);
                                            if (!isNewGroup && isCurrSMSGroup)
                                            {
                                                loadGroupSMSMsg(rowIndex, "airSocket_SMSCallBack.3");
                                            }
                                        }
                                    });
                            }
                        }
                        // When the SMS screen is not frontmost or the message belongs to another
                        // device, the event is rebroadcast through OnCallBack for other listeners,
                        // and the device's unread total is recomputed from its groups.
                        var mainController = AppDelegate.Share.MCController;
                        if (mainController != null)
                        {
                            if (!mainController.IsSMSCurrent || !isCurrDevice)
                            {
                                _socket.OnCallBack(AirMsgType.SocketSmsRevice, smsObject, smsObject.Device);
                                if ((mainController.IsSMSCurrent & isCurrDevice) & (isCurrSMSGroup && smsGroup != null))
                                {
                                    //倒计时分组聊天信息的未读数
                                    smsGroup.UnReadMessageCount -= 1;
                                }
                                onTipCountChanged(smsObject.Device);
                            }
                        }
                        break;
                    case AirMsgType.SocketSmsSendFailed:
                    case AirMsgType.SocketSmsSendNoPermission:
                        // A failure is shown in the page only for the conversation on screen, and
                        // only when the message's type is Failed. Identity is the id that the page
                        // uses for the message.
                        if ((isCurrDevice & isCurrSMSGroup && smsObject.SMSType == SMSTypeEnum.Failed))
                        {
                            setSMSSendFail(smsObject.Identity);
                        }
                        break;
                    case AirMsgType.SocketSmsSendResult:
                        // On Android 4.4 or later, or when the message allows it, the newest page
                        // of messages is refetched. This replaces the local placeholder with the
                        // device's own record, and afterSMSSendResult finishes the work.
                        if ((AirHelper.IsEqualOrGreaterAndroid4x4(smsObject.Device) || smsObject.CanRefreshSMS)
                            && smsGroup != null)
                        {
                            lock (_locker)
                            {
                                smsGroup.IsLoading = true;
                                var bw = new BackgroundWorker();
                                bw.DoWork += delegate(object s, DoWorkEventArgs e)
                                {
                                    // A limit of long.MaxValue asks for the newest _cntPgCount
                                    // (10) messages.
                                    e.Result = _socket.GetSMSMsgBefore(smsObject.Device, smsGroup, _cntPgCount, long.MaxValue);
                                };
                                bw.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e)
                                {
                                    afterSMSSendResult(_currDevice, smsObject, smsGroup, e);
                                };
                                bw.RunWorkerAsync();
                            }
                        }
                        if (isCurrDevice)
                        {                            
                            if (isCurrSMSGroup)
                            {
                                tbvContact.ReloadRowData (_dsContact.IndexOf (_currSMSGroup));
                                // While an empty group is still loading, a null date makes
                                // getSMSMsgJsonString return an empty string, so the page is only
                                // cleared. Otherwise date "0" redraws the full list.
                                if (_currSMSGroup.Messages.Count == 0 && _currSMSGroup.IsLoading) {                                   
                                    fillSMSMsgContent ("airSocket_SMSCallBack.SocketSmsSendResult.1", _currSMSGroup, null); 
                                } else {                                    
                                    fillSMSMsgContent ("airSocket_SMSCallBack.SocketSmsSendResult.2", _currSMSGroup, "0");
                                }                                
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "airSocket_SMSCallBack");
            }
        }
        #endregion

        /// <summary>
        /// State "2" marks the message as failed in the page, matching the value 2 that
        /// getSMSMsgJsonString sends for Failed messages.
        /// </summary>
        void setSMSSendFail(string identity)
        {
            var json2 = new JObject();
            json2.Add("id", identity);
            json2.Add("state", "2");
            webSMSCallWebScript("Message_setSMSState", json2.ToString(), false, "airSocket_SMSCallBack");
            //send fail
        }
        /// <summary>
        /// State "1" marks the message as sending, matching the value 1 that getSMSMsgJsonString
        /// sends for Queued messages.
        /// </summary>
        void setSMSSending(string identity)
        {
            var json2 = new JObject();
            json2.Add("id", identity);
            json2.Add("state", "1");
            webSMSCallWebScript("Message_setSMSState", json2.ToString(), false, "airSocket_SMSCallBack");
            //sending
        }
        /// <summary>
        /// Identities of the messages checked for deletion in the page. getSelectionDelSMSs
        /// replaces the whole list, and btnDelete_Activated reads it.
        /// </summary>
        List<string> _lstDelSMSs = new List<string>();
        /// <summary>
        /// Shows short anchored tips, such as the empty-message warning in sendSMS.
        /// </summary>
        GuidTipController _guidTip = new GuidTipController();
        /// <summary>
        /// Fills the expression collection with 55 entries numbered 1 to 55, then binds the
        /// collection view to the array controller's arranged objects.
        /// collection_SelectionDidChange reads these entries by index.
        /// </summary>
        void fillExpression()
        {
            arrayController.AddObject(new TBExpression(1, "😄", null));
            arrayController.AddObject(new TBExpression(2, "😊", null));
            arrayController.AddObject(new TBExpression(3, "😃", null));
            arrayController.AddObject(new TBExpression(4, "😉", null));
            arrayController.AddObject(new TBExpression(5, "😍", null));
            arrayController.AddObject(new TBExpression(6, "😘", null));
            arrayController.AddObject(new TBExpression(7, "😚", null));
            arrayController.AddObject(new TBExpression(8, "😳", null));
            arrayController.AddObject(new TBExpression(9, "😁", null));
            arrayController.AddObject(new TBExpression(10, "😌", null));
            arrayController.AddObject(new TBExpression(11, "😜", null));
            arrayController.AddObject(new TBExpression(12, "😝", null));
            arrayController.AddObject(new TBExpression(13, "😒", null));
            arrayController.AddObject(new TBExpression(14, "😏", null));
            arrayController.AddObject(new TBExpression(15, "😓", null));
            arrayController.AddObject(new TBExpression(16, "😔", null));
            arrayController.AddObject(new TBExpression(17, "😞", null));
            arrayController.AddObject(new TBExpression(18, "😖", null));
            arrayController.AddObject(new TBExpression(19, "😥", null));
            arrayController.AddObject(new TBExpression(20, "😰", null));
            arrayController.AddObject(new TBExpression(21, "😨", null));
            arrayController.AddObject(new TBExpression(22, "😣", null));
            arrayController.AddObject(new TBExpression(23, "😢", null));
            arrayController.AddObject(new TBExpression(24, "😭", null));
            arrayController.AddObject(new TBExpression(25, "😂", null));
            arrayController.AddObject(new TBExpression(26, "😲", null));
            arrayController.AddObject(new TBExpression(27, "😱", null));
            arrayController.AddObject(new TBExpression(28, "😠", null));
            arrayController.AddObject(new TBExpression(29, "😡", null));
            arrayController.AddObject(new TBExpression(30, "😪", null));
            arrayController.AddObject(new TBExpression(31, "😷", null));
            arrayController.AddObject(new TBExpression(32, "👿", null));
            arrayController.AddObject(new TBExpression(33, "👽", null));
            arrayController.AddObject(new TBExpression(34, "💔", null));
            arrayController.AddObject(new TBExpression(35, "💘", null));
            arrayController.AddObject(new TBExpression(36, "✨", null));
            arrayController.AddObject(new TBExpression(37, "🌟", null));
            arrayController.AddObject(new TBExpression(38, "❕", null));
            arrayController.AddObject(new TBExpression(39, "❔", null));
            arrayController.AddObject(new TBExpression(40, "💤", null));
            arrayController.AddObject(new TBExpression(41, "💦", null));
            arrayController.AddObject(new TBExpression(42, "🎵", null));
            arrayController.AddObject(new TBExpression(43, "🔥", null));
            arrayController.AddObject(new TBExpression(44, "💩", null));
            arrayController.AddObject(new TBExpression(45, "👍", null));
            arrayController.AddObject(new TBExpression(46, "👎", null));
            arrayController.AddObject(new TBExpression(47, "👊", null));
            arrayController.AddObject(new TBExpression(48, "👆", null));
            arrayController.AddObject(new TBExpression(49, "👇", null));
            arrayController.AddObject(new TBExpression(50, "👉", null));
            arrayController.AddObject(new TBExpression(51, "💪", null));
            arrayController.AddObject(new TBExpression(52, "💏", null));
            arrayController.AddObject(new TBExpression(53, "💑", null));
            arrayController.AddObject(new TBExpression(54, "👦", null));
            arrayController.AddObject(new TBExpression(55, "👧", null));
            collectionView.Content = arrayController.ArrangedObjects();
        }

        /// <summary>
        /// Builds the search result list from the socket's reply. Replies for another device or
        /// with no value are ignored. Error code -1 means failure and 900 means remote access is
        /// off. Otherwise the "Name" array gives contacts matched by name, and the "SMS" object's
        /// "list" gives conversations matched by content. Each list is placed under a header row
        /// that carries a sentinel phone number.
        /// </summary>
        void afterSearchSMSHandler(object sender, ExecuteResultArgs e)
        {
            AirDevice eDevice = e.Device;
            AirDevice currDevice = CurrentDevice;
            if (eDevice.Equals(currDevice) && (e.Value != null))
            {
                if (e.ErrorCode == -1)
                {
                    DisplayStatus = DisplayStatusEnum.LoadFail;
                    return;
                }
                if (e.ErrorCode == 900)
                {
                    DisplayStatus = DisplayStatusEnum.NotRemoteAccess;
                    return;
                }
                // Example: two name matches and one content match give five rows: name header,
                // first match (IsFirstGroupItem), last match (IsLastGroupItem), content header,
                // and the single content match flagged as both first and last.
                List<AirSMSGroup> resultsearch = new List<AirSMSGroup>();
                //contact results
                if (e.Value is JsonObject)
                {
                    var jo = e.Value as JsonObject;
                    if (jo.ContainsKey("Name"))
                    {
                        var jarr = JsonParser.ParseJson(jo["Name"].ToString()) as JsonArray;
                        if (jarr != null)
                        {
                            if (jarr.Count > 0)
                            {
                                int i = 0;
                                resultsearch.Add(new AirSMSGroup() { Name = ResourcesHelper.GetString("SMS_SearchByName"), IsGroupItem = true, PhoneNumber = _cntKeyOfSearchByContact });
                                foreach (var aitem in jarr)
                                {
                                    var smsGroup = AirSMSGroup.Parse(aitem as JsonObject);
                                    smsGroup.IsFirstGroupItem = (i == 0);
                                    smsGroup.IsLastGroupItem = (i == jarr.Count - 1);
                                    smsGroup.UnReadMessageCount = 0;
                                    i++;
                                    resultsearch.Add(smsGroup);                                    
                                }
                            }
                        }
                    }
                    //sms results
                    if (jo.ContainsKey("SMS"))
                    {
                        var jaso = JsonParser.ParseJson(jo["SMS"].ToString());
                        if (jaso != null && jaso is JsonObject && (jaso as JsonObject).ContainsKey("list"))
                        {                            
                            var jarr = (jaso as JsonObject)["list"];
                            if (jarr != null && jarr.JsonTypeCode == JsonTypeCode.Array)
                            {
                                var jjsonarr = jarr as JsonArray;
                                if (jjsonarr.Count > 0)
                                {
                                    int i = 0;
                                    resultsearch.Add(new AirSMSGroup() { Name = ResourcesHelper.GetString("SMS_SearchBySMSContent"), IsGroupItem = true, PhoneNumber = _cntKeyOfSearchByContent });
                                    foreach (var aitem in jjsonarr)
                                    {
                                        if (aitem.JsonTypeCode == JsonTypeCode.Object)
                                        {
                                            var jobject = aitem as JsonObject;
                                            var gitem = AirSMSGroup.Parse (jobject);
                                            if (jobject.ContainsKey ("slist")) {
                                                gitem.ContentSearchIds = new List<int> ();
                                                // Each "slist" number is the MessageRowID of a
                                                // matching message. loadGroupSMSMsg and
                                                // askMessageSearch use these ids to jump between
                                                // hits.
                                                foreach (var jitem in (jobject ["slist"] as JsonArray)) {
                                                    var jsid = jitem as JsonNumber;
                                                    gitem.ContentSearchIds.Add ((int)jsid.Value);
                                                }
                                            }
                                            gitem.IsFirstGroupItem = i == 0;
											gitem.IsLastGroupItem = i == jjsonarr.Count - 1;
                                            i++;
                                            resultsearch.Add (gitem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A non-empty result replaces the table rows and shows QueryDisplay. An empty one
                // shows QueryNoRecord.
                if (resultsearch.Count > 0)
                {
                    settbvContactDataSource(resultsearch, false);
                    DisplayStatus = DisplayStatusEnum.QueryDisplay;
                    return;
                }
                DisplayStatus = DisplayStatusEnum.QueryNoRecord;
            }
        }

        void cleartxtContent()
        {
            settxtContentValue("");
        }

        /// <summary>
        /// Sets the compose text and updates the character counter. An empty or null value counts
        /// as 0.
        /// </summary>
        void settxtContentValue(string value)
        {
            txtContent.Value = value;
            setlblSMSCountStringValue(value.IsEmpty() ? 0 : value.Length);
        }

        void txtContent_DidTextChange(object sender, tbNSEventArgs e)
        {
            // The counter shows the string's Length, which counts UTF-16 code units, so some emoji
            // count as 2.
            setlblSMSCountStringValue(txtContent.Value.Length);
        }

        void setlblSMSCountStringValue(int count)
        {
            // When the count drops to 0, typing attributes are reset to the default font, so
            // styling from earlier text does not carry into the next message.
            if (count == 0) { cleartxtContentStyle(); }
            lblSMSCount.StringValue = count.ToString();
        }

        /// <summary>
        /// Decides what Return does from SendTextType. With 0, Return sends and Shift+Return
        /// inserts a line break. With 1, Return inserts a line break and a Control-modified
        /// insertLineBreak: command sends.
        /// </summary>
        void txtContent_InsertNewLine(object sender, string e)
        {
            try
            {
                var currEvent = View.Window.CurrentEvent();
                switch (e)
                {
                    case "insertNewline:":
                        if (currEvent != null && (currEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
                        {
                            txtContent.InsertText((NSString)"\n");
                            return;
                        }
                        if (AirConfig.Share.SendTextType == 0)
                        {
                            // Trailing whitespace and line breaks are trimmed before sending.
                            string content = txtContent.Value.TrimEnd();
                            sendSMS(content);
                            return;
                        }
                        txtContent.InsertText((NSString)"\n");
                        break;
                    case "insertLineBreak:":
                        if (currEvent != null && (currEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask && AirConfig.Share.SendTextType == 1)
                        {
                            string content2 = txtContent.Value.TrimEnd();
                            sendSMS(content2);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "txtContent_InsertNewLine");
            }
        }

        void cleartxtContentStyle()
        {
            txtContent.TypingAttributes = new NSDictionary();
            txtContent.Font = ThemeFont.SystemFontRegular;
        }
        /// <summary>
        /// Sends the compose text to the shown conversation. A draft is sent to each
        /// comma-separated recipient and its row is removed. A search result row is sent to
        /// directly. Any other conversation is sent to its single phone number.
        /// </summary>
        void sendSMS(string content)
        {
            AirDevice dev = CurrentDevice;
            AirSMSGroup smsGroup = _currSMSGroup;
			// Nothing is sent without text, a device and a selected conversation. In that case the
			// text stays in the box.
			if (String.IsNullOrEmpty(content) || dev == null || smsGroup == null) return;
            cleartxtContent();
            // SpinUntil with a condition that is never true blocks the calling thread for about
            // 1000 ms after the box is cleared.
            System.Threading.SpinWait.SpinUntil(() => false, 1000);
            if (smsGroup.IsNewMessage)
            {
                if (string.IsNullOrEmpty(smsGroup.PhoneNumber))
                {
                    // A draft without recipients triggers an alert, and the text is put back so
                    // nothing typed is lost.
                    _socket.OnCallBack(AirMsgType.NewAlert, new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Message_NoRecipient")));
                    settxtContentValue(content);
                    return;
                }
                _dsContact.Items.Remove(smsGroup);
                // Example: "111,222" gives two numbers, and one message is created for each.
                var phones = smsGroup.PhoneNumber.Trim().Split(',');
                sendSMS(dev, phones, content);
                return;
            }
            if (_displayStatus == DisplayStatusEnum.QueryDisplay)
            {
                sendSMS(dev, smsGroup, content);
                return;
            }
            sendSMS(dev, new string[] { smsGroup.PhoneNumber }, content);
        }
        /// <summary>
        /// Sends into a search result row. The new message also goes into the cached conversation
        /// for the same contact. A content-search row gets the message appended directly with its
        /// summary updated, and the matching name row gets the message as well. Sending runs on a
        /// background thread, and the row is redrawn at once.
        /// </summary>
        void sendSMS(AirDevice dev, AirSMSGroup smsGroup, string content)
        {
            var sms = AirSMS.Create(dev, smsGroup, content);
            var item = AirSMSManager.Instance.GetItem(dev, true).Groups.Find(a => a.Equals(smsGroup) && !a.IsNewMessage);
            if (item != null)
            {
                item.AddSMS(sms, false, true);
            }
            if (smsGroup.IsContentSearch)
            {
                smsGroup.Messages.Add(sms);
                smsGroup.Summary = sms.Content;
                var sItem = _dsContact.Find(a => a.Equals(smsGroup) && !a.IsContentSearch);
                if(sItem!=null)
                {
                    sItem.AddSMS(sms,false,true);
                }
            }
            else
            {
                smsGroup.AddSMS(sms, false, true);
            }
            TDConnector.Shares.Collect(dev, AirModelKey.SMS, AirModelKey.SendSMS, "", FunctionSucceed.None);
            ThreadManager.Shares.Start("SMSRecord.sendSMS.SendSingleSMS", delegate()
                {
                    _socket.SendSingleSMS(sms, AirErrorCode.SMSManageSendSMS, null);
                });
            fillSMSMsgContent("sendSMS.1", smsGroup);
        }

        /// <summary>
        /// Sends one message per phone number. Each target group gets a MaxTimestamp just above the
        /// newest listed row so that the sent conversations sort to the top in order. After
        /// sorting, row 0 becomes the current conversation, and the sends run one after another on
        /// a single background job.
        /// </summary>
        void sendSMS(AirDevice dev, string[] phoneNumbers, string content)
        {
            var socket = GarrovikContact.Instance(dev, _socket);
            var allSMSGroups = AirSMSManager.Instance.GetItem(dev, true);
            var lstSMS = new List<AirSMS>();
            // Example: if the newest listed row has MaxTimestamp 5000, the first number gets 5001
            // and the second 5002. An empty table starts from the current Unix time in
            // milliseconds.
            var maxTimestamp = _dsContact.Items.Count == 0 ? DateTimeHelper.CurrentUnixMilliseconds : (_dsContact.Items.Max(a => a.MaxTimestamp) + 1);
            foreach (var aPhonenumber in phoneNumbers)
            {
                var smsGroup = allSMSGroups.Groups.Find(aa => aa.PhoneNumber.Compare(aPhonenumber) && !aa.IsNewMessage);
                if (smsGroup == null)
                {
                    smsGroup = allSMSGroups.NewGroup("0", aPhonenumber, socket, true);
                }
                smsGroup.MaxTimestamp = maxTimestamp;
                var sms = AirSMS.Create(dev, smsGroup, content);
                lstSMS.Add(sms);
                smsGroup.AddSMS(sms, false, true);
                maxTimestamp += 1;
            }
            allSMSGroups.SortAscByMaxTimestamp();
            _dsContact.BeginUpdate(() =>
                {
                    tbvContact.Reload();
                    _currSMSGroup = _dsContact.Items[0];
                    DisplayStatus = DisplayStatusEnum.DisplayRecord;
                });
            TDConnector.Shares.Collect(dev, AirModelKey.SMS,lstSMS.Count==1 ? AirModelKey.SendSMS :AirModelKey.SendGroupSMS, "", FunctionSucceed.None);
            ThreadManager.Shares.Start("SMSRecord.sendSMS.SendSingleSMS", delegate()
                {                    
                    foreach (var item in lstSMS)
                    {
                        _socket.SendSingleSMS(item, AirErrorCode.SMSManageSendSMS, null);
                    }
                });
            fillSMSMsgContent("sendSMS.2", _currSMSGroup);
        }
        /// <summary>
        /// A table request for more rows becomes a paging load, except in search mode, where the
        /// rows are search results.
        /// </summary>
        void askContact(object sender, EventArgs e)
        {
            if (_displayStatus != DisplayStatusEnum.QueryDisplay)
            {
                loadSMSGroups(CurrentDevice, true);
            }
        }
        /// <summary>
        /// The message page asks for older messages. Its IntervalSpan becomes the boundary date,
        /// and loadGroupSMSMsg treats a value other than empty, "0" or Int64.MaxValue as a
        /// continuation.
        /// </summary>
        void askMessage (AskMessageActionEventArgs args)
        {
            loadGroupSMSMsg(_currSMSGroup, args.IntervalSpan.ToString(), "askMessage");
        }
        /// <summary>
        /// Links clicked in either page are URL-decoded and opened outside the app.
        /// </summary>
        void TriggerNavigating(string args)
        {
            AirHelper.OpenUrl(WebHelper.Share.UrlDecode(args), false);
        }
        /// <summary>
        /// The page moves between search hits by sid. dord is 1 when the new sid is lower than the
        /// current one, and 0 otherwise. A hit already cached is drawn at once. Otherwise a page
        /// around that sid is fetched.
        /// </summary>
        void askMessageSearch (JToken args)
        {
            var jb = args as JObject;
            var sidValue = jb.GetValue("sid");
            int intsid = 0;
            if (sidValue != null && int.TryParse(sidValue.ToObject<string>(), out intsid))
            {
                if (_currSMSGroup != null)
                {
                    var dord = _currSMSGroup.CurrentSID > intsid ? 1 : 0;
                    _currSMSGroup.CurrentSID = intsid;
                    var result = _currSMSGroup.Messages.Find(a => Convert.ToInt32(a.MessageRowID) == intsid);
                    if (result == null)
                    {
                        loadSMSMsgBySID(_currDevice, _currSMSGroup, 0, null, intsid, dord);
                    }
                    else
                    {
                        fillSMSMsgContent("askMessageSearch", _currSMSGroup);
                    }
                }
            }
        }
        /// <summary>
        /// When a page reports it has loaded and is not yet initialized, it receives its
        /// environment: language, device count and its own height. The message page also gets
        /// "isResend" true. The message page is cleared first.
        /// </summary>
        void TriggerPageLoaded(PageLoadedEventArgs args)
        {
            try
            {
                if (string.Compare(args.Module, "Message", true) == 0)
                {
                    if (!args.IsInit)
                    {
                        var json = new JObject();
                        json.Add("lang", AirConfig.Share.CLanguageName);
                        json.Add("deviceCount", _socket.DeviceCount);
                        json.Add("height", (float)smsWebView.Frame.Height);
                        json.Add("isResend", true);
                        webSMSCallWebScript("Common_initEnv", json.ToString(), true, "TriggerPageLoaded");
                    }
                }
                if (string.Compare(args.Module, "NewMessage", true) == 0)
                {
                    if (!args.IsInit)
                    {
                        var json = new JObject();
                        json.Add("lang", AirConfig.Share.CLanguageName);
                        json.Add("deviceCount", _socket.DeviceCount);
                        json.Add("height", (float)newSMSWebView.Frame.Height);
                        webNewSMSCallWebScript("Common_initEnv", json.ToString(), true);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "SMSRecordController.TriggerPageLoaded");
            }
        }
        
        /// <summary>
        /// Receives the recipients chosen in the new-message page and writes them into the shown
        /// draft. Example: entries with names A and B and phones 1 and 2 give the summary "to A,B"
        /// and the phone string "1,2". An empty array leaves both empty.
        /// </summary>
        void getSelectionContact (JToken args)
        {
            var to = string.Empty;
            try
            {
	            var sms = _currSMSGroup;
	            var json = args as JArray;
	            if (sms == null || json == null)
	            {
	                throw new Exception ("contact is null or jsArr is null");
	            }            
	            var nameText = string.Empty;
	            if (json.Count > 0)
	            {
	                nameText = "to";
	                int spaceCount = 0;
	                foreach (JObject item in json)
	                {
	                    var name = item ["name"].ToObject<string> ();                    
	                    var phone = item ["phone"].ToObject<string> ();
	                    if (spaceCount == 0)
	                    {
	                        nameText += " ";
	                    }
	                    else
	                    {
	                        nameText += ",";
	                        to += ",";
	                    }
	                    nameText += name;
	                    to += phone;
	                    spaceCount += 1;
	                }
	            }
	            sms.Summary = nameText;
	            sms.PhoneNumber = to;
	            tbvContact.ReloadRowData (_dsContact.Items.IndexOf (sms));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SMSRecordController.getSelectionContact");
            }
        }

        /// <summary>
        /// The device badge is recomputed as the sum of the unread counts of all its cached groups.
        /// A device without a cache keeps its current count.
        /// </summary>
        void onTipCountChanged(AirDevice dev)
        {
            var sgs = AirSMSManager.Instance.GetItem(dev, false);
            if (sgs != null)
            {
                var totalUnreadCount = 0;
                foreach (var item in sgs.Groups)
                {
                    totalUnreadCount += item.UnReadMessageCount;
                }
                dev.TipCountOfSMS = totalUnreadCount;
            }
        }

        /// <summary>
        /// Provides row views for the conversation table, reused by the group's GroupId as
        /// identifier. Header rows are flagged so they draw as group rows. Building any row also
        /// recomputes the device's unread total. Tables other than "smscontact" get null.
        /// </summary>
        NSTableRowView tbDelegate_GetCoreGetRowView(NSTableView tableView, int row)
        {
            NSView groupRow = null;
            try
            {
                string identifyName = string.Empty;
                if (String.Compare(tableView.Identifier, "smscontact", true) == 0)
                {
                    AirSMSGroup item = (tableView.DataSource as TBTableViewDataSourceForSMSContact).Items[row];
                    TBTableRowView groupRowEx = null;
                    identifyName = item.GroupId;
                    groupRow = tableView.MakeView(identifyName, tableView);
                    if (groupRow == null)
                    {
                        groupRowEx = new TBTableRowView();
                        groupRow = groupRowEx;
                    }
                    else
                    {
                        groupRowEx = groupRow as TBTableRowView;
                    }
                    groupRowEx.Reset();
                    groupRowEx.IsGroupRow = item.IsGroupItem;
                    groupRowEx.DrawBottomLine = true;
                    groupRowEx.Identifier = identifyName;
                    if (groupRow != null)
                    {
                        groupRow = groupRowEx;

                        onTipCountChanged(CurrentDevice);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDelegate_GetCoreGetRowView");
            }
            return (groupRow as TBTableRowView);
        }

        /// <summary>
        /// Tells the table which rows are headers. Out-of-range rows and an empty list count as
        /// ordinary rows.
        /// </summary>
        bool tbDelegate_IsGroupItem(NSTableView tableView, int row)
        {
            bool isGroupItem = false;
            try
            {
                if (_dsContact == null || _dsContact.Items.Count == 0)
                {
                    return false;
                }
                if (row >= _dsContact.Items.Count)
                {
                    return false;
                }
                isGroupItem = _dsContact.Items[row].IsGroupItem;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDelegate_IsGroupItem");
            }
            return isGroupItem;
        }

        /// <summary>
        /// Builds the cell for a row. All subviews of a reused cell are hidden first, and only
        /// those relevant to the row are shown again. A header shows only its name in
        /// "group_index". A conversation in the "smscontact" column shows its title, avatar,
        /// summary, time, delete control, progress and unread badge.
        /// </summary>
        NSView tbDelegate_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            AirSMSGroup smsGroup = null;
            NSTableCellView cellView = null;
            bool displayTimeLabel = false;
            try
            {
                if (tableColumn == null)
                {
                    return null;
                }
                if (row >= _dsContact.Items.Count)
                {
                    return null;
                }
                smsGroup = _dsContact.Items[row];
                cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                if (cellView == null)
                {
                    return null;
                }
                //初始化隐藏所有子控件
                foreach (var aview in cellView.Subviews)
                {
                    aview.Hidden = true;
                }
                if (smsGroup.IsGroupItem)
                {
                    var gview = cellView.GetSubViewForIdentifier("group_index")?.ToObject<NSTextField>();
                    if (gview != null)
                    {
                        gview.StringValue = smsGroup.Name;
                        gview.Hidden = false;
                    }
                }
                else
                {
                    var currDevice = CurrentDevice;
                    var isStop = smsGroup.IsDeleting;
                    var showTipCount = smsGroup.UnReadMessageCount > 0;
                    switch (tableColumn.Identifier)
                    {
                        case "smscontact":
                            if (cellView.TextField != null)
                            {
                                var tfTitle = cellView.TextField.ToObject<tbILabel>();
                                tfTitle.Hidden = false;
                                // Example: a group named A with TotalCount 12 reads "A (12)". A
                                // draft reads the localized "New" text instead.
                                tfTitle.StringValue = string.Format("{0} ({1})", smsGroup.Name,smsGroup.TotalCount);
                                tfTitle.NormalTextColor = ThemeColor.Black;
                                if (smsGroup.IsNewMessage)
                                {
                                    tfTitle.StringValue = ResourcesHelper.GetString("SMS_New");
                                }
                            }
                            if (cellView.ImageView != null)
                            {
                                var imgperson = cellView.ImageView.ToObject<NSImageView>();
                                imgperson.Hidden = false;
                                imgperson.Image = ResourcesHelper.GetImage("icon_person_40.png");
                                // GroupId "0" marks groups created locally through NewGroup("0",
                                // ...), which skip the contact photo lookup and keep the default
                                // avatar.
                                if ((currDevice != null) && (!smsGroup.GroupId.Compare("0")))
                                {
                                    var si = GarrovikContact.Instance(currDevice, _socket);
                                    var cont = si.GetContactByPhoneNumber(smsGroup.PhoneNumber);
                                    if (cont != null)
                                    {
                                        var p = cont.PhotoTempFile;
                                        // A photo whose temporary file is gone is dropped. The
                                        // avatar then comes from the cached photo, else from the
                                        // temp file, else it is requested from the device. The
                                        // request is skipped when the contact is busy or the group
                                        // has no photo.
                                        if (!File.Exists(p))
                                        {
                                            cont.Photo = null;
                                        }
                                        if (!cont.Photo.Invalid())
                                        {
                                            imgperson.Image = cont.Photo.GetRoundImage(false);
                                        }
                                        else if (p.IsValidImageFile())
                                        {
                                            imgperson.Image = p.ToImage(false).GetRoundImage(false);
                                        }
                                        else if (smsGroup.HasPhoto && !cont.IsBusy)
                                        {
                                            _socket.GetPersonPhotoData(_currDevice, smsGroup.PhoneNumber, p, (s,e) =>
                                                {
                                                    // The reply is only applied when its phone number
                                                    // still matches this group. The image is built and
                                                    // assigned on the main thread.
                                                    if (smsGroup.PhoneNumber.Compare(e))
                                                    {
                                                        NSData dataTemp = s;
                                                        InvokeOnMainThread (() => {
                                                            var imgTemp = dataTemp.ToImage("tbDelegate_GetTableCellViewForItem");
                                                            if (!imgTemp.Invalid())
                                                            {
                                                                cont.Photo = imgTemp;
                                                                imgperson.Image = imgTemp.GetRoundImage(false);
                                                            }
                                                        }); 
                                                    }
                                                });
                                        }
                                    }
                                }
                            }
                            var tfSmsSummary = cellView.GetSubViewForIdentifier("summary")?.ToObject<tbILabel>();
                            if (tfSmsSummary != null)
                            {
                                tfSmsSummary.Hidden = false;
                                // U+2028 line separators, carriage returns and line feeds are
                                // removed so the summary stays on one line.
                                tfSmsSummary.StringValue = smsGroup.Summary.Replace("\u2028", "").Replace("\r", "").Replace("\n", "");
                                tfSmsSummary.NormalTextColor = ThemeColor.GrayTextColor;
                                tfSmsSummary.SelectedTextColor = ThemeColor.White;
                            }
                            var tfSmsTime = cellView.GetSubViewForIdentifier("time")?.ToObject<tbILabel>();
                            if (tfSmsTime != null)
                            {
                                tfSmsTime.StringValue = DateTimeHelper.FormatTime(smsGroup.MaxTimestamp);
                                tfSmsTime.NormalTextColor = ThemeColor.GrayTextColor;
                                tfSmsTime.SelectedTextColor = ThemeColor.White;
                                // The time is hidden while the group is being deleted or while the
                                // unread badge takes its place.
                                tfSmsTime.Hidden = displayTimeLabel | isStop | showTipCount;
                            }
                            var btnDelete = cellView.GetSubViewForIdentifier("delete")?.ToObject<tbIView>();
                            if (btnDelete != null)
                            {
                                btnDelete.IsButton = true;
                                btnDelete.NormalImage = ResourcesHelper.GetImage("deleteitem-unselected.png");
                                btnDelete.SelectedImage = ResourcesHelper.GetImage("deleteitem-selected.png");
                                // Removing the handler before adding it keeps a reused cell from
                                // firing the delete handler more than once.
                                btnDelete.Activated -= btnDeleteSMSContact_Activate;
                                btnDelete.Activated += btnDeleteSMSContact_Activate;
                            }
                            var progress = cellView.GetSubViewForIdentifier("progress")?.ToObject<NSProgressIndicator>();
                            if (progress != null)
                            {
                                progress.Hidden = !isStop;
                                if (isStop)
                                {
                                    progress.StartAnimation(this);
                                }
                                else
                                {
                                    progress.StopAnimation(null);
                                }
                            }
                            var uctTip = cellView.GetSubViewForIdentifier("TipCountOfSMSContact")?.ToObject<NSImageView>();
                            if (uctTip != null)
                            {
                                uctTip.Hidden = !showTipCount;
                                uctTip.Image = showTipCount ? ImageHelper.GetTipCountImage(smsGroup.UnReadMessageCount) : null;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbDelegate_GetTableCellViewForItem");
            }
            return cellView;
        }

        /// <summary>
        /// Restyles the previously selected and the newly selected rows. With isXiaxian fixed at
        /// false, the delete view is hidden in both rows, the time depends only on the deletion and
        /// unread state, and the progress spinner runs only while deleting.
        /// </summary>
        void tbDelegate_ShouldSelectRow(object sender, ShouldSelectRowEventArg e)
        {
            if (e.IsGroup)
            {
                return;
            }
            try
            {
                TBTableRowView itemView = null;
                var tableView = sender as NSTableView;
                var selIndexs = new int[] { e.OldSelectedRow, e.NewSelectedRow };
                for (var i = 0; i < selIndexs.Length; i++)
                {
                    if (selIndexs[i] == -1) continue;
                    bool isXiaxian = false;
                    if (selIndexs[i] < tableView.RowCount)
                    {
                        itemView = tableView.GetRowView(selIndexs[i], false) as TBTableRowView;
                        bool isDelMode = false;
                        bool isHideTime = false;
                        if (String.Compare(tableView.Identifier, "smscontact", true) == 0)
                        {
                            var item = _dsContact.Items[selIndexs[i]];
                            isDelMode = item.IsDeleting;
                            isHideTime = item.UnReadMessageCount > 0;
                        }
                        if (itemView != null)
                        {
                            foreach (var aview in itemView.Subviews)
                            {
                                foreach (var bview in aview.Subviews)
                                {
                                    if (string.IsNullOrEmpty(bview.Identifier)) continue;
                                    switch (bview.Identifier)
                                    {
                                        case "title":
                                            break;
                                        case "time":
                                            bview.Hidden = isXiaxian | isDelMode | isHideTime;
                                            break;
                                        case "delete":
                                            bview.Hidden = !isXiaxian | isDelMode;
                                            break;
                                        case "progress":
                                            bview.Hidden = !isDelMode;
                                            if (isDelMode)
                                            {
                                                ((NSProgressIndicator)bview).StartAnimation(this);
                                            }
                                            else
                                            {
                                                ((NSProgressIndicator)bview).StopAnimation(null);
                                            }
                                            break;                                        
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.callDelegate_ShouldSelectRow");
            }
        }

        /// <summary>
        /// The nine states in which a device's conversation content is on screen or loading. Reload
        /// and the device-table handler use it to leave the current view alone.
        /// </summary>
        bool isDisplayState
        {
            get
            {
                return _displayStatus == DisplayStatusEnum.DisplayRecord
                    || _displayStatus == DisplayStatusEnum.Loading
                    || _displayStatus == DisplayStatusEnum.SelectRecord
                    || _displayStatus == DisplayStatusEnum.NoRecord
                    || _displayStatus == DisplayStatusEnum.NewMessage
                    || _displayStatus == DisplayStatusEnum.Authorized
                    || _displayStatus == DisplayStatusEnum.QueryDisplay
                    || _displayStatus == DisplayStatusEnum.QueryLoading
                    || _displayStatus == DisplayStatusEnum.LoadFail;
            }
        }
        /// <summary>
        /// judgeState true means table clicks are ignored while isDisplayState holds.
        /// </summary>
        void tbvDevices_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            selectedDevice(sender, e, true);
        }

        /// <summary>
        /// Passing true stops the spinner and hides the bottom loading bar. Loading calls this with
        /// true, while RepeatLoad calls it with false, so the bar only appears during paging loads.
        /// </summary>
        void setviewLoaddingState(bool hidden)
        {
            if (hidden)
            {
                syncLoadding.StopAnimation(null);
            }
            else
            {
                syncLoadding.StartAnimation(this);
            }
            viewLoadding.Hidden = hidden;
            btnNewMessage.NeedsDisplay = true;
        }
        /// <summary>
        /// Assigning a status stores it and immediately reconfigures the views through
        /// setDisplayStatus.
        /// </summary>
        DisplayStatusEnum DisplayStatus
        {
            get
            {
                return _displayStatus;
            }
            set
            {
                _displayStatus = value;
                setDisplayStatus(value);
            }
        }

        /// <summary>
        /// Hides the new-message button in error, loading and query states, then resizes the
        /// conversation list. Only QueryDisplay lets the list start at y 0. Other states that reach
        /// the default branch leave room for the button, and the states listed first keep the
        /// current frame.
        /// </summary>
        void setbtnNewMessageState(DisplayStatusEnum status)
        {
            bool hasError = false;
            bool btnHidden = false;
            switch (status)
            {
                case DisplayStatusEnum.QueryDisplay:
                    btnHidden = true;
                    hasError = true;
                    break;
                case DisplayStatusEnum.SelectDevice:
                case DisplayStatusEnum.Loading:
                case DisplayStatusEnum.LoadFail:
                case DisplayStatusEnum.UpdateDevice:
                case DisplayStatusEnum.QueryNoRecord:
                case DisplayStatusEnum.NoExistsDevice:
                case DisplayStatusEnum.QueryLoading:
                case DisplayStatusEnum.IsiOSDevice:
                case DisplayStatusEnum.NotRemoteAccess:
                    hasError = true;
                    break;
            }
            btnNewMessage.Hidden = hasError;
            switch (status)
            {
                case DisplayStatusEnum.SelectDevice:
                case DisplayStatusEnum.Authorized:
                case DisplayStatusEnum.QueryNoRecord:
                case DisplayStatusEnum.NoExistsDevice:
                case DisplayStatusEnum.QueryLoading:
                case DisplayStatusEnum.NoPermission:
                case DisplayStatusEnum.IsiOSDevice:
                    break;
                default:
                    var vbFrame = viewContact.Superview.Frame;
                    if (btnHidden)
                    {
                        scrViewContact.SetFrameSize(new CGSize(vbFrame.Width, viewSearch.Frame.Y));
                        scrViewContact.SetFrameOrigin(new CGPoint(0, 0));
                    }
                    else {
                        scrViewContact.SetFrameSize(new CGSize(vbFrame.Width, viewSearch.Frame.Y - btnNewMessage.Frame.Height - 4));
                        scrViewContact.SetFrameOrigin(new CGPoint(0, btnNewMessage.Frame.Height + 4));
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends deletion type 0 to the message page, the counterpart of the type 1 sent by
        /// btnDeleteMode_Activated, so the page leaves its selection mode.
        /// </summary>
        void setsmsWebviewInitial()
        {
            smsWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                                        new NSString("Message_setDel"),
                                        new NSString("{\"type\":\"0\"}")
                                    });
        }

        /// <summary>
        /// Maps a status to the visible views, always on the main thread. RepeatLoad keeps the
        /// current panels, so the list stays visible while more rows load. Every other status sets
        /// the send bar, the message and editor pages, and the refresh button. Then come the
        /// list-area guide, the new-message button, a reset of the page's deletion mode, and the
        /// guide content for that status.
        /// </summary>
        void setDisplayStatus(DisplayStatusEnum value)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    setDisplayStatus(value);
                });
                return;
            }
            using (var pool = new NSAutoreleasePool())
            {
                if (value != DisplayStatusEnum.RepeatLoad)
                {
                    // The send bar shows only for DisplayRecord, NewMessage and QueryDisplay,
                    // exactly the states in which the placeholder view is hidden.
                    viewSendSMS.Hidden = ((value != DisplayStatusEnum.DisplayRecord) 
                                          && (value != DisplayStatusEnum.NewMessage) 
                                          && (!(value == DisplayStatusEnum.QueryDisplay)));
					viewNoRecord.Hidden = ((value == DisplayStatusEnum.DisplayRecord) 
                                         || (value == DisplayStatusEnum.NewMessage) || (value == DisplayStatusEnum.QueryDisplay));
					smsWebView.Hidden = (value == DisplayStatusEnum.NewMessage);
                    newSMSWebView.Hidden = !(value == DisplayStatusEnum.NewMessage);
                    btnRefreshDevices.Hidden = (value == DisplayStatusEnum.QueryLoading)
                        || (value == DisplayStatusEnum.QueryDisplay)
                        || (value == DisplayStatusEnum.QueryNoRecord)
                        || (value==DisplayStatusEnum.IsiOSDevice);
                }
                if (value != DisplayStatusEnum.SelectDevice)
                {
                    // Despite its name, noError is true for the states in which the list area
                    // shows the imgError guide instead of the conversation list. SelectDevice
                    // leaves both untouched.
                    var noError = (value == DisplayStatusEnum.NoRecord)
                                  || (value == DisplayStatusEnum.LoadFail)
                                  || (value == DisplayStatusEnum.Authorized)
                                  || (value == DisplayStatusEnum.Loading)
                                  || (value == DisplayStatusEnum.NoExistsDevice)
                                  || (value == DisplayStatusEnum.QueryNoRecord)
                        || (value == DisplayStatusEnum.QueryLoading)
                                  || (value == DisplayStatusEnum.NoPermission)
                        || (value == DisplayStatusEnum.IsiOSDevice)
                        || (value == DisplayStatusEnum.NotRemoteAccess);
                    imgError.Hidden = !noError;
                    scrViewContact.Hidden = noError;                    
                    (imgError as tbDrawItemsImage).Reset();                
				}
				setbtnNewMessageState(value);
                setsmsWebviewInitial();
				
                (imgNoRecord as tbDrawItemsImage).Reset();
				// After Reset, each case adds its own guide items. Some cases also move the panel:
				// NoExistsDevice clears the device, and FirstLoad and SelectDevice also clear the
				// search text and slide back to the device list.
				switch (value)
				{
                    case DisplayStatusEnum.NotRemoteAccess:
						isShowContentView = true;
                        WinHelper.SetDeviceNoRemoteAccess(imgError.ToObject<tbDrawItemsImage>(), 
                                                          "SMS_No_Permission".LocalString(),
                        								  "locked-icon",
                                                          imgNoRecord.ToObject<tbDrawItemsImage>(),
                                                          "Common_DeviceRemoteAuthorizeClosed_Title".LocalString(),
		                                                  "SMS_OpenAccess_Prompt".LocalString(),
		                                                  "pc_sms_author",false,"");
                        break;
                    case DisplayStatusEnum.QueryNoRecord:
                        (imgError as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("Query-Result.png") });
                        (imgError as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("SMS_Query_NotResult") });
                        (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-messages.png") });
                        (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("Common_SMS"), TextFont = ThemeFont.SystemFontRegular });
                        break;
                    case DisplayStatusEnum.Search:
                        setviewLoaddingState(true);
                        (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-messages.png") });
                        (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("Common_SMS"), TextFont = ThemeFont.SystemFontRegular });
                        WinHelper.SetLoaddingGuid(imgError as tbDrawItemsImage);
                        break;
		            case DisplayStatusEnum.IsiOSDevice:
			            isShowContentView = true;						
                        WinHelper.SetBindDeviceGuid(imgError as tbDrawItemsImage, imgNoRecord as tbDrawItemsImage, "SMS_UnboundedDevice_Tip",
		                                            "no_device_sms.png", true, AirSocket.Shares.IsExistsAndroidDevice,
		                                            "Common_SMS","no-messages.png", "no_device_icon.png",
		                                            "Common_NotSupport_iOS");
			            break;
                    case DisplayStatusEnum.NoExistsDevice:
						isShowContentView = true;
						CurrentDevice = null;
                        WinHelper.SetBindDeviceGuid(imgError as tbDrawItemsImage, imgNoRecord as tbDrawItemsImage, "SMS_UnboundedDevice_Tip",
                                                    "no_device_sms.png", false,false,"","","no_device_icon.png",
                                                    "Common_NotSupport_iOS");
						break;
                    case DisplayStatusEnum.NoRecord:
                        WinHelper.SetNotCallLogGuid(imgError as tbDrawItemsImage, imgNoRecord as tbDrawItemsImage, "SMS_No_Record");
                        break;
                    case DisplayStatusEnum.Authorized:
                    case DisplayStatusEnum.NoPermission:
                        WinHelper.SetAuthorizedGuidFor6x(imgError as tbDrawItemsImage, imgNoRecord as tbDrawItemsImage, "SMS_No_Permission");
                        break;
                    case DisplayStatusEnum.LoadFail:
                        WinHelper.SetLoadFailGuid(imgError as tbDrawItemsImage, imgNoRecord as tbDrawItemsImage, "Common_SMS", "no-messages.png", 210);
                        break;
					case DisplayStatusEnum.FirstLoad:
                    case DisplayStatusEnum.SelectDevice:
						txtSearch.StringValue = "";
                        CurrentDevice = null;
                        isShowContentView = false;
                        WinHelper.SetSelectDeviceGuid(imgNoRecord as tbDrawItemsImage);
                        break;
                    case DisplayStatusEnum.RepeatLoad:
                        setviewLoaddingState(false);
                        // During a paging load without a selected row, the placeholder asks the
                        // user to pick a conversation.
                        if (tbvContact.SelectedRow == -1)
                        {
                            (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("selectdevice.png") });
                            (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("SMS_Select"), TextFont = ThemeFont.SystemFontRegular });
                        }
                        break;
                    case DisplayStatusEnum.Loading:
                    case DisplayStatusEnum.QueryLoading:
                        setviewLoaddingState(true);
                        (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-messages.png") });
                        (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("Common_SMS"), TextFont = ThemeFont.SystemFontRegular });
                        WinHelper.SetLoaddingGuid(imgError as tbDrawItemsImage);
                        break;
                    case DisplayStatusEnum.SelectRecord:
                        (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-messages.png") });
                        (imgNoRecord as tbDrawItemsImage).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("SMS_Select"), TextFont = ThemeFont.SystemFontRegular });
                        break;
                    case DisplayStatusEnum.UpdateDevice:
                        WinHelper.SetUpdateDeviceGuid(imgNoRecord as tbDrawItemsImage);
                        break;
                    default:
                        break;
				}
				var newState = value;
				// The search field is visible only in states in which a device's conversation list
				// is usable or being searched.
				viewSearch.Hidden = !((newState == DisplayStatusEnum.NewMessage)
                                      || (newState == DisplayStatusEnum.QueryNoRecord)
                                     || (newState == DisplayStatusEnum.QueryLoading)
                                      || (newState == DisplayStatusEnum.DisplayRecord)
                                      || (newState == DisplayStatusEnum.RepeatLoad)
                                    || (newState == DisplayStatusEnum.QueryDisplay)
                                      || (newState == DisplayStatusEnum.SelectRecord));
                imgNoRecord.NeedsDisplay = true;
                imgError.NeedsDisplay = true;
                (imgNoRecord as tbDrawItemsImage).RebindCursor();
                (imgError as tbDrawItemsImage).RebindCursor();
            };
        }
        /// <summary>
        /// Replaces the conversation rows on the main thread. A null list becomes an empty one.
        /// FireType records why the rows changed, and "cancelsearch" stops loadGroupSMSMsg from
        /// moving focus to the compose box. When reselection is asked for, the previous row index
        /// is selected again, not the previous group.
        /// </summary>
        void settbvContactDataSource(List<AirSMSGroup> lstSMSGroup, bool reselected, string fireType = null)
        {
			if (!NSThread.IsMain)
			{
                BeginInvokeOnMainThread(() =>
				{                    
                    settbvContactDataSource(lstSMSGroup, reselected, fireType);
				});
				return;
			}
            var rowId = tbvContact.SelectedRow;
            _dsContact.Items = lstSMSGroup ?? new List<AirSMSGroup>();
            if (_dsContact.Items.Count > 0)
            {
                tbvContact.ScrollRowToVisible(0);
            }
            _dsContact.FireType = fireType;
            tbvContact.Reload(_dsContact);
            if (reselected && rowId != -1)
            {
                tbvContact.OnSelectRow(rowId);
            }
        }

        #region Proerties
        /// <summary>
        /// Setting the device also updates the header button. Null shows the plain "SMS" title with
        /// no tooltip.
        /// </summary>
        public AirDevice CurrentDevice
        {
            get
            {
                return _currDevice;
            }
            set
            {
                _currDevice = value;
                if (value != null)
                {
                    btnSelectedDevice.Title = value.Name;
                    btnSelectedDevice.Image = value.StatusSmallIcon;
                    btnSelectedDevice.ToolTip = value.Name;
                }
                else
                {
                    btnSelectedDevice.Title = "Common_SMS".LocalString();
                    btnSelectedDevice.ToolTip = "";
                }
            }
        }
        #endregion

		/// <summary>
		/// Picks the record-area state from the group count. 0 gives Authorized, and no selected
		/// row gives SelectRecord. Otherwise displayRecord decides between DisplayRecord and
		/// SelectRecord. Example: 12 groups, row 3 selected and displayRecord true give
		/// DisplayRecord.
		/// </summary>
		void setViewRecordState(int count, bool displayRecord)
		{
			if (count == 0)
			{
				DisplayStatus = DisplayStatusEnum.Authorized;
				return;
			}
			if (tbvContact.SelectedRow == -1)
			{
				DisplayStatus = DisplayStatusEnum.SelectRecord;
				return;
			}
			if (displayRecord)
			{
				DisplayStatus = DisplayStatusEnum.DisplayRecord;
				return;
			}
            DisplayStatus = DisplayStatusEnum.SelectRecord;
		}

        /// <summary>
        /// Selection changes made while the data source is updating are ignored, so batched reloads
        /// do not start a second message load.
        /// </summary>
        void tbvContact_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            if ((_dsContact != null) && _dsContact.InUpdating)
            {
                return;
            }
            int rowIndex = (int) tbvContact.SelectedRow;
            loadGroupSMSMsg(rowIndex, "tbvContact_SelectionDidChange");
        }

        #region MyRegion
        /// <summary>
        /// Switches to a device. It first refreshes the badge and leaves search mode. For a
        /// different device it clears the search text, empties the list and hides the loading bar.
        /// iOS devices and older versions stop at their guides. Otherwise the content panel slides
        /// in, and the cache decides whether to wait, load or display.
        /// </summary>
        void selectedDevice(AirDevice dev)
        {
            onTipCountChanged(dev);
            if (_displayStatus == DisplayStatusEnum.QueryDisplay)
            {
                onCancelSearch();
            }
            if (!dev.Equals(this.CurrentDevice))
            {
                txtSearch.StringValue = "";
                this.CurrentDevice = dev;
                if (dev.DeviceType == AirDeviceType.iOS)
                {
                    DisplayStatus = DisplayStatusEnum.IsiOSDevice;
                    return;
                }
                setviewLoaddingState(true);
                settbvContactDataSource(null, false);
                if (AirHelper.IsGarroVik2x(dev))
                {
                    DisplayStatus = DisplayStatusEnum.UpdateDevice;
                    return;
                }
                isShowContentView = true;
                btnSelectedDevice.Title = dev.Name;
                btnSelectedDevice.Image = dev.StatusSmallIcon;
                var allSMSGroups = AirSMSManager.Instance.GetItem(dev, false);
                if (allSMSGroups != null)
                {
                    // A load already in progress is not started again. RepeatLoad keeps cached
                    // rows visible, while Loading shows the loading guide.
                    if (allSMSGroups.IsLoading)
                    {						
                        if (allSMSGroups.Count > 0)
                        {                            
                            DisplayStatus = DisplayStatusEnum.RepeatLoad;
                        }
                        else 
                        {							
							DisplayStatus = DisplayStatusEnum.Loading;
                        }
                    }
                    else {
                        // Example: 4 cached groups start a continuing load for the next page, 0
                        // cached groups start a fresh load, and 10 or more are shown straight from
                        // the cache.
                        if (allSMSGroups.Count < _cntPgCount)
                        {
                            loadSMSGroups(dev, allSMSGroups.Count != 0);
                        }
                        else
                        {
                            setViewRecordState(allSMSGroups.Count, false);
                        }
                    }
                    settbvContactDataSource(allSMSGroups.Groups, false);
                }
                else {                    
                    loadSMSGroups(dev, false);
                }        
            }
        }

        /// <summary>
        /// Resolves the clicked device row. With judgeState it does nothing while content is
        /// displayed, and it also does nothing while the device data source is updating or no row
        /// is selected.
        /// </summary>
        void selectedDevice(object sender, ShouldSelectRowEventArg e, bool judgeState)
        {
            try
            {
                var tbView = sender as NSTableView;
                if (isDisplayState & judgeState)
                {
                    return;
                }
                if ((_dsDevices != null) && _dsDevices.InUpdating)
                {
                    return;
                }
                var rowIndex = (int)tbView.SelectedRow;                
                if (rowIndex == -1) return;
                var item = _dsDevices.Items[rowIndex];
                selectedDevice(item);                
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SMSRecord.selectedDevice");
            }
        }

        /// <summary>
        /// Starts loading conversation groups for a device. A fresh load resets the device's unread
        /// count, shows the cached groups and the loading guide. A continuing load asks for the
        /// page after the oldest cached group and shows the loading bar. Nothing starts while a
        /// load runs, or when continuing after the device reported the end.
        /// </summary>
        void loadSMSGroups(AirDevice dev, bool continueload)
        {
            try
            {
                if (dev == null)
                {
                    Log.Information("SMSRecordController.loadSmsGroups -> dev == null");
                    return;
                }
                this.CurrentDevice = dev;
                var smsgroups = AirSMSManager.Instance.GetItem(dev, true);
                if ((continueload && smsgroups.IsEnd) || smsgroups.IsLoading)
                {
                    return;
                }
                if (continueload)
                {
                    DisplayStatus = DisplayStatusEnum.RepeatLoad;
                }
                else
                {
                    dev.TipCountOfSMS = 0;
                    settbvContactDataSource(smsgroups.Groups, false);
                    DisplayStatus = DisplayStatusEnum.Loading;
                }
                // IsLoading is set before the worker starts, so a second call made in the meantime
                // returns early. afterLoadSMSGroups clears it in its finally block.
                smsgroups.IsLoading = true;
                smsgroups.LastTimestamp = smsgroups.MinTimestamp;
                var airContact = GarrovikContact.Instance(dev, _socket);
                var bg = new BackgroundWorker();
                bg.DoWork += delegate(object s, DoWorkEventArgs e)
                {
                    // 0 requests the newest page. A continuing load passes the oldest cached
                    // timestamp.
                    e.Result = _socket.GetSMSGroups(dev, _cntPgCount, continueload ? smsgroups.MinTimestamp : 0);
                    if (e.Result != null)
                    {
                        if ((e.Result as AirSMSGroups).Code == 1)
                        {
                            // After the first successful page, contacts are loaded if none are
                            // cached yet, so group names and photos can be filled in.
                            if ((airContact.Contacts == null) || (airContact.Contacts.Count == 0))
                            {
                                airContact.LoadFromDevice(true, (s2, e2) => afterLoadContactsFromDevices(airContact, dev));
                            }
                        }
                    }
                };
                bg.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e)
                {
                    afterLoadSMSGroups(e, dev, smsgroups, continueload);
                };
                bg.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "loadContacts");
            }
        }

        /// <summary>
        /// Merges a loaded page into the device's cache. For the current device it shows NoRecord
        /// or Authorized when nothing exists, and otherwise fills names and photos, sets the state,
        /// reloads the list and, when paging, reselects the previous conversation. Failures of a
        /// fresh load map -800 to NoPermission, -900 to NotRemoteAccess and the rest to LoadFail.
        /// Paging failures change nothing.
        /// </summary>
        void afterLoadSMSGroups(RunWorkerCompletedEventArgs e, AirDevice dev, AirSMSGroups smsGroups, bool continueload)
        {
            try
            {
                AirSMSGroups res = null;
                var currSMSGroup = _currSMSGroup;
                var socket = GarrovikContact.Instance(dev, _socket);
                var isCurrDevice = dev.Equals(CurrentDevice);
                if (socket == null)
                {
                    throw new Exception("airContact is null");
                }
                res = AirSMSGroups.TryParse(e.Result);
                if ((res != null) && (res.Code == 1))
                {
                    smsGroups.Append(res, socket);
                    if (isCurrDevice)
                    {
                        if (smsGroups.Count == 0)
                        {
                            if (!continueload)
                            {
                                DisplayStatus = DisplayStatusEnum.NoRecord;
                            }
                            else {
                                DisplayStatus = DisplayStatusEnum.Authorized;
                            }
                        }
                        else
                        {                            
                            refreshSMSGroupHasPhoto(socket, dev);
                            setViewRecordState(smsGroups.Count, true);
                            tbvContact.Reload();
                            if (continueload && currSMSGroup != null)
                            {
                                tbvContact.OnSelectRow(_dsContact.Items.IndexOf(currSMSGroup));
                            }
                        }
                    }
                }
                else if (isCurrDevice && (!continueload))
                {
                    if (res != null && res.Code == -800)
                    {
                        DisplayStatus = DisplayStatusEnum.NoPermission;
                    } else if (res != null && res.Code == -900) {
                        DisplayStatus = DisplayStatusEnum.NotRemoteAccess;
					}
					else
					{
						DisplayStatus = DisplayStatusEnum.LoadFail;
					}
                }
            }
            catch (Exception ex1)
            {
                Log.Warning(ex1, "afterGetSMSGroup");
            }
            finally
            {
                // For the current device, a fresh load stops the guide animation, while a paging
                // load hides the loading bar and scrolls to the last row. IsLoading is cleared
                // whatever device or outcome.
                if (dev.Equals(CurrentDevice))
                {
                    if (!continueload)
                    {
                        (imgError as tbDrawItemsImage).StopAnimation();
                    }
                    else {
                        setviewLoaddingState(true);
                        tbvContact.ScrollRowToVisible(tbvContact.RowCount - 1);
                    }
                }
                smsGroups.IsLoading = false;
            }
        }

        /// <summary>
        /// Runs when a device's contacts finish loading. Group names are refreshed and the rows
        /// redrawn, keeping the selected row.
        /// </summary>
        void afterLoadContactsFromDevices(GarrovikContact airContact, AirDevice dev)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { afterLoadContactsFromDevices(airContact, dev); });
                return;
            }
            Log.Debug("afterLoadContacts -> {0}", dev.Name);
            if (dev.Equals(_currDevice))
            {
                refreshSMSGroupHasPhoto(airContact, dev);
                int rowIndex = (int)tbvContact.SelectedRow;
                tbvContact.ReloadAllRow();
                if (rowIndex != -1)
                {
                    tbvContact.OnSelectRow(rowIndex);
                }
            }
        }

        /// <summary>
        /// Updates each cached group through UpdateName using the device's contact store. An
        /// uncached device is skipped.
        /// </summary>
        void refreshSMSGroupHasPhoto(GarrovikContact airContact, AirDevice dev)
        {
            try
            {
                AirSMSGroups sgResult = AirSMSManager.Instance.GetItem(dev, false);
                if (sgResult != null)
                {
                    sgResult.Groups.ForEach(obj => sgResult.UpdateName(obj, airContact));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "refreshSMSGroupPhoto");
            }
        }

        /// <summary>
        /// Switches the shown conversation to a row, on the main thread. The unsent text of the
        /// previous conversation is saved into its SendCache and the new one's is restored. The
        /// page is cleared. A draft opens the recipient editor. Other rows load their messages,
        /// jumping to the first hit for a content-search row. Unread counts are cleared and focus
        /// moves to the compose box.
        /// </summary>
        void loadGroupSMSMsg(int row, string fromModule)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { loadGroupSMSMsg(row, fromModule); });
                return;
            }
            try
            {
                if (row != -1)
                {
                    var dev = CurrentDevice;
                    setlblSMSCountStringValue(0);
                    // An out-of-range row, an empty list or no device leave the current
                    // conversation unchanged.
                    if (_dsContact.Items.Count <= row || _dsContact.Items.Count == 0 || (dev == null)) return;
                    if (_currSMSGroup != null)
                    {
                        _currSMSGroup.SendCache = txtContent.Value;
                    }
                    var item = _dsContact.Items[row];                    
                    if (item != null)
                    {
                        settxtContentValue(item.SendCache);
                    }
                    _currSMSGroup = item;
                    webSMSCallWebScript (null, null, true, string.Format ("{0}.loadGroupSMSMessage", fromModule));
                    if (item.IsNewMessage)
                    {
                        newMessage(item, item.PhoneNumber);
                        DisplayStatus = DisplayStatusEnum.NewMessage;
                    }
                    else {
                        // A null date for a group without cached messages makes the later draw
                        // clear the page instead of drawing an empty list.
                        string emptyString = item.Messages.Count == 0 ? null : "0";
                        if (_displayStatus == DisplayStatusEnum.QueryDisplay)
                        {
                            if (item.IsContentSearch)
                            {
                                // A content-search row starts at its first matching message. That
                                // message is drawn from the cache if present, otherwise fetched
                                // with a page around it.
                                var sid = item.ContentSearchIds[0];
                                item.CurrentSID = sid;
                                var current = item.Messages.Find(a => Convert.ToInt32(a.MessageRowID) == sid);
                                if (current==null)
                                {
                                    loadSMSMsgBySID (_currDevice, item, 0, null, sid, 0);
                                }else {
                                    fillSMSMsgContent (string.Format ("{0}.loadGroupSMSMessage", fromModule), item, emptyString);
								}
							}
							else {
                                loadGroupSMSMsg(item, emptyString, string.Format("{0}.{1}", fromModule, "loadGroupSMSMessage.1"));
                            }
                        }
                        else {
                            DisplayStatus = DisplayStatusEnum.DisplayRecord;
                            loadGroupSMSMsg(item, emptyString, string.Format("{0}.{1}", fromModule, "loadGroupSMSMessage.2"));                            
                        }
                        clearTipCoundOfSMS(item, dev, "loadContactSMSMessage");
                    }
                    if (!_dsContact.FireType.Compare("cancelsearch"))
                    {
                        View.Window.MakeFirstResponder(txtContent);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "loadContactSMSMessage_row");
            }
        }

        /// <summary>
        /// Loads messages for a group. A date other than empty, "0" or Int64.MaxValue is a paging
        /// boundary, and only older messages are requested without a redraw. Otherwise the newest
        /// page is requested and the cached messages are drawn at once.
        /// </summary>
        void loadGroupSMSMsg(AirSMSGroup smsGroup, string date = null, string fromModule = "")
        {
            try
            {
                var dev = CurrentDevice;
                if ((dev == null) || (smsGroup == null))
                {
                    return;
                }
                if ((date.IsNotEmpty()) 
                    && (!date.Compare("0")) 
                    && (!date.Compare(Int64.MaxValue.ToString())))
                {
                    loadSMSMsgFromDevice(dev, smsGroup, date, true, "loadGroupSMSMessage.1");
                }
                else {
                    loadSMSMsgFromDevice(dev, smsGroup, "0", false, "loadGroupSMSMessage.2");
                    // loadSMSMsgFromDevice has just set IsLoading if it started a worker, so an
                    // empty group only clears the page until the result arrives.
                    if(smsGroup.Messages.Count==0 && smsGroup.IsLoading)
                    {
                        fillSMSMsgContent ("loadGroupSMSMessage.1", smsGroup, null);
                    }else{
                        fillSMSMsgContent ("loadGroupSMSMessage.2", smsGroup,"0");    
                    }                    
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "loadContactSMSMessage");
            }
        }

        /// <summary>
        /// Fetches a page of messages around a search hit's sid. A longTime of 0 means no upper
        /// time limit. The completion draws with date "0" and the given order.
        /// </summary>
        void loadSMSMsgBySID(AirDevice dev, AirSMSGroup smsGroup, long longTime, string date, int sid,int order)
        {
            try
            {
                if (!smsGroup.IsLoading)
                {
					smsGroup.IsLoading = true;
                    var bg = new BackgroundWorker();
                    bg.DoWork += delegate(object s, DoWorkEventArgs e)
                    {
                        e.Result = _socket.GetSMSMsgBeforeBySID(dev, smsGroup, _cntPgCount, longTime == 0 ? Int64.MaxValue : longTime - 1, sid);
						smsGroup.IsInitial = false;
						smsGroup.IsLoading = false;
					};                    
                    bg.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e)
                    {
                        afterLoadSMSMsgFromDevice("loadSMSMessageBySID", dev, smsGroup, "0", e.Result,order);
                    };
                    bg.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "loadSMSMessage");
            }
        }

        /// <summary>
        /// Fetches a page of messages older than a date. The date string is parsed, with failure
        /// giving 0, and the boundary is the date minus 1, so the boundary message is not fetched
        /// again. Example: "5000" asks for messages before 4999, and "0" asks for the newest page.
        /// The order is 0 when paging and 1 otherwise.
        /// </summary>
        void loadSMSMsgFromDevice(AirDevice dev, AirSMSGroup smsGroup, string date, bool loadcontinue = false, string fromModule = "")
        {
            try
            {
                if (!smsGroup.IsLoading)
                {
                    smsGroup.IsLoading = true;
                    var bg = new BackgroundWorker();
                    bg.DoWork += delegate(object sender, DoWorkEventArgs e)
                    {
                        Int64 longTime;
                        Int64.TryParse(date, out longTime);
                        Log.Debug("SMS.loadSMSMessage->{0},date={1},from:{2}", smsGroup.Name, date, fromModule);
                        e.Result = _socket.GetSMSMsgBefore(dev, smsGroup, _cntPgCount, longTime == 0 ? Int64.MaxValue : longTime - 1);
						smsGroup.IsLoading = false;
						smsGroup.IsInitial = false;
					};
                    bg.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
                    {
                        afterLoadSMSMsgFromDevice(string.Format("{0}->{1}", fromModule, "loadSMSMessage"), dev, smsGroup, date, e.Result,loadcontinue  ? 0 : 1);
                    };
                    bg.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "loadSMSMessage");
            }
        }

        /// <summary>
        /// Merges a fetched message page into the group and draws it if the device is still
        /// current. On a failed load, an error payload is sent to the page and then thrown so the
        /// catch block logs it. The finally block always clears IsLoading.
        /// </summary>
        void afterLoadSMSMsgFromDevice(string fromModule,AirDevice dev, AirSMSGroup smsGroup, string date, object result,int order)
        {
            try
            {
                ExecuteResult loadResult = result as ExecuteResult;
                if (loadResult == null || !loadResult.NoError)
                {
                    var json = getSMSMsgJsonString(null, date, order);
                    webSMSCallWebScript("Message_addSMSItems", json, string.IsNullOrEmpty(date), string.Format("{0}.fillSMSMessage", fromModule));
                    throw new Exception("loadResult is null");
                }
                bool isCurrDevice = dev.Equals(_currDevice);
                List<SMSMessage> lstSMS = (loadResult.Code == 1) ? loadResult.Value as List<SMSMessage> : null;
                var count = -1;
                Log.Debug("----->{1}->afterLoadSMSMessage->{0},date={2}", smsGroup.Name, fromModule, date);
				// Once the group has been loaded, a null date is treated as "0" so the full list
				// gets drawn.
				if (!smsGroup.IsInitial && date == null)
				{
					date = "0";
				}
                if (lstSMS != null)
                {
                    count = lstSMS.Count;
                    if (lstSMS.Count > 0)
                    {
						// Messages with MessageRowID "0" are removed before the real ones are
						// appended.
						smsGroup.Remove(aa => aa.MessageRowID == "0");
                        smsGroup.Append(lstSMS, true);
                    }
                }
                if (isCurrDevice)
                {
                    if (count > 0)
                    {
                        var row = _dsContact.Items.IndexOf(smsGroup);                        
                        tbvContact.ReloadRowData(row);
                        fillSMSMsgContent("afterLoadSMSMessage", smsGroup, date, order);
                        showNotRemoteAccessTip(loadResult.Code == -900);
                    }
                    else if (count == 0)
                    {
                        //fill empty to web can trigger check by socket message
                        var json = getSMSMsgJsonString(new AirSMSGroup(), date, order);                        
                        webSMSCallWebScript("Message_addSMSItems", json, smsGroup.Count == 0, string.Format("{0}.fillSMSMessage", fromModule));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("afterLoadSMSMessage", ex);
            }
            finally
            {
                smsGroup.IsLoading = false;
            }
        }

        /// <summary>
        /// Swaps the message page and the send bar for the remote-access guide, and disables the
        /// new-message button while access is off.
        /// </summary>
        void showNotRemoteAccessTip(bool notRemoteAccess)
        {
            smsWebView.Hidden = notRemoteAccess;
            this.viewNoRecord.Hidden = !notRemoteAccess;
            this.viewSendSMS.Hidden = notRemoteAccess;
            btnNewMessage.Enabled = !notRemoteAccess;
            if (notRemoteAccess)
            {
                WinHelper.SetDeviceNoRemoteAccess(null,
                                                          "SMS_No_Permission".LocalString(),
                                                          "locked-icon",
                                                          imgNoRecord.ToObject<tbDrawItemsImage>(),
                                                          "Common_DeviceRemoteAuthorizeClosed_Title".LocalString(),
                                                          "SMS_OpenAccess_Prompt".LocalString(),
                                                          "pc_sms_author",false,"");
            }
        }

        /// <summary>
        /// Draws a group's messages into the page, but only if that group is still the shown one
        /// (EqualsExt). A full redraw (empty date or "0") resets order 1 to 0. An empty date also
        /// clears the page first.
        /// </summary>
        void fillSMSMsgContent(string fromModule,AirSMSGroup smsGroup, string date = "0", int order = 0)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => fillSMSMsgContent(fromModule, smsGroup, date, order));
                return;
            }
            Log.Debug("fillSMSMessage->{0},fromModule: {1}", smsGroup?.Name,fromModule);
            if ((_currSMSGroup != null)
                && (_currSMSGroup.EqualsExt(smsGroup)))
            {
                if ((date.IsEmpty()) || (date.Compare("0")))
                {
                    if(order==1)
                    {
                        order = 0;
                    }
                }
                var json = getSMSMsgJsonString(smsGroup, date, order);
                webSMSCallWebScript("Message_addSMSItems", json, string.IsNullOrEmpty(date), string.Format("{0}.fillSMSMessage", fromModule));
            }
        }

        /// <summary>
        /// Builds the payload for Message_addSMSItems. It holds "list" (id, icon, body, date, state
        /// and from for each message), "time", "order" and, while search text exists, a "search"
        /// block. State is 1 for queued, 2 for failed and 3 otherwise. From is 2 for inbox and 1
        /// for others. A null group sends err "1", an empty date returns "", and no device returns
        /// "{}".
        /// </summary>
        string getSMSMsgJsonString(AirSMSGroup smsGroup, string date, int order)
        {
            var dev = CurrentDevice;
            var json = new JObject();
            if (dev != null)
            {
                var jarr = new JArray();
                if (smsGroup != null)
                {
                    if (date.IsEmpty())
                    {
                        Console.WriteLine("smsGroup.Name={0} date is null", smsGroup?.Name);
                        return "";
                    }
                    var strSearch = txtSearch.StringValue;
                    if (strSearch.IsNotEmpty())
                    {
                        var jsearch = new JObject();
                        jsearch.Add("keyword", strSearch);
                        var jarrsid = new JArray();
                        if (smsGroup.IsContentSearch)
                        {
                            // The current hit's identity is looked up by comparing CurrentSID with
                            // MessageRowID. When it is not cached, currMsgId is empty.
                            var currSMSID = smsGroup.Messages.Find(a => smsGroup.CurrentSID.ToString().Compare(a.MessageRowID));
                            if (currSMSID != null)
                            {
                                jsearch.Add("currMsgId", currSMSID.Identity);
                            }
                            else
                            {
                                jsearch.Add("currMsgId", "");
                            }
                            foreach (var aitem in smsGroup.ContentSearchIds)
                            {
                                jarrsid.Add(aitem.ToString());
                            }
                            jsearch.Add("currSid", smsGroup.CurrentSID.ToString());
                            jsearch.Add("sidList", jarrsid);
                        }else {
                            jsearch.Add("currSid", "");
                            jsearch.Add("sidList", jarrsid);
						}
                        json.Add("search", jsearch);
                    }

                    var smsTemp = smsGroup.Messages;
                    if (date.IsNotEmpty())
                    {
                        long minusTheHour;
                        long.TryParse(date, out minusTheHour);
                        // A non-zero date keeps only messages with Timestamp below date minus 1,
                        // so 5000 keeps those below 4999. "0" keeps every message, and the date is
                        // cleared so "time" falls back to the group's MinTimestamp.
                        if (minusTheHour != 0)
                        {
                            smsTemp = smsGroup.Messages.FindAll(a => a.Timestamp < (minusTheHour-1));
                        }
                        else
                        {
                            date = "";
                        }
                        // The kept messages are first removed from the page by id, so re-adding
                        // them does not duplicate them.
                        deleteContentFromWeb(smsTemp);
                    }
                    foreach (var item in smsTemp)
                    {
                        string iconFile = string.Empty;
                        var jitem = new JObject();
                        jitem.Add("id",item.Identity);
                        if (item.SMSType == SMSTypeEnum.Inbox)
                        {
                            Contact cont = GarrovikContact.Instance(dev, _socket).GetContactByPhoneNumber(item.PhoneNumber);
                            if (cont != null)
                            {
                                iconFile = cont.PhotoTempFile;
                            }
                        }
                        else
                        {
                            if (_socket.User != null)
                            {
                                iconFile = _socket.User.PersonImageFile;
                            }
                        }
                        // Inbox messages use the contact's photo and others use the user's photo.
                        // A missing or invalid file falls back to the default avatar.
                        if (!iconFile.IsValidImageFile())
                        {
                            iconFile = ResourcesHelper.GetImageFile("icon_person_40.tiff",true);
                        }
                        jitem.Add("icon", iconFile);
                        jitem.Add("body", item.Content);
                        jitem.Add("date", item.Timestamp);
                        var stateValue = 3;
                        if (item.SMSType == SMSTypeEnum.Queued)
                        {
                            stateValue = 1;
                        }
                        else if (item.SMSType == SMSTypeEnum.Failed)
                        {
                            stateValue = 2;
                        }
                        jitem.Add(
                            "state",
                            stateValue
                        );
                        jitem.Add(
                            "from",
                            (item.SMSType == SMSTypeEnum.Inbox) ? 2 : 1
                        );
                        jarr.Add(jitem);
                    }
                }
                else
                {
                    json.Add("err", "1");
                }
                json.Add("list", jarr);
				json.Add("time", date.IsNotEmpty() ? date : smsGroup.MinTimestamp.ToString());
                json.Add("order", order);
            }
            return json.ToString();
        }

        /// <summary>
        /// Resends a message picked in the page. A fresh AirSMS is created with the original's
        /// phone number, group and content, the original is marked as sending, and the send runs on
        /// a background thread named after the identity.
        /// </summary>
        void smsAction(JToken args)
        {
            var json = args as JObject;
            var currSMSGroup = _currSMSGroup;
            if ((json != null) && (currSMSGroup != null))
            {
                var iden = json.GetValue<string>("id");                
                var oneSMS = currSMSGroup.Messages.Find(a => a.Identity.Compare(iden));
                if (oneSMS != null)
                {
                    TDConnector.Shares.Collect(CurrentDevice, AirModelKey.SMS, AirModelKey.RetrySendSMS, "", FunctionSucceed.None);
                    var newSMS = AirSMS.Create(CurrentDevice, oneSMS.PhoneNumber, oneSMS.GroupID, oneSMS.Content);
                    setSMSSending(oneSMS.Identity);
                    ThreadManager.Shares.Start("SMSRecord.smsAction.resSend." + iden, delegate()
                        {
                            _socket.SendSingleSMS(newSMS, AirErrorCode.SMSManageSendSMS, null);
                        });
                }
            }
        }

        /// <summary>
        /// Builds the contact list for the recipient editor. err is "1" without data and "-4"
        /// without contact permission. Otherwise err is "0" with one entry per distinct phone
        /// number of each distinct contact.
        /// </summary>
        string getSMSContactsJson(GarrovikContact contact)
        {
            var json = new JObject();
            var jarr = new JArray();
            if (contact == null)
            {
                json.Add("err", "1");
            }
            else if (contact.LastResultCode == AirMsgType.LoadContactNoPermission)
            {
                json.Add("err", "-4");
            }
            else if (contact.Contacts != null)
            {
                foreach (Contact acon in contact.Contacts.Distinct(new ContactDistinctComparer()))
                {
                    if (acon != null)
                    {
                        foreach (ContactItem pitem in acon.PhoneNumbers.Distinct(new ContactItemDistinctComparer()))
                        {
                            var obj = new JObject();
                            obj.Add("id", acon.Identifier);
                            obj.Add("name", tbCommon.GetContactName(acon));
                            obj.Add("phone", pitem.Value);
                            obj.Add("type", pitem.LabelType.ToString());
                            jarr.Add(obj);
                        }
                    }
                }
                json.Add("err", "0");
            }
            else {
                json.Add("err", "1");
            }
            json.Add("list", jarr);
            return json.ToString();
        }

        /// <summary>
        /// Clears a conversation's unread count only while the SMS screen is current or is being
        /// activated. The count is subtracted from the device total, the row is redrawn, and the
        /// device is told in the background.
        /// </summary>
        void clearTipCoundOfSMS(AirSMSGroup smsGroup, AirDevice dev, string fromModule, bool isActivated = false)
        {
			var mc = AppDelegate.Share.MCController;
			if (mc != null && (mc.IsSMSCurrent || isActivated))
			{
				dev.TipCountOfSMS -= smsGroup.UnReadMessageCount;
				smsGroup.UnReadMessageCount = 0;
				var index = _dsContact.Items.IndexOf(smsGroup);
				if(index!=-1)
				{
					tbvContact.ReloadRowData(index);
				}
				ThreadManager.Shares.Start("SMSRecord.clearTipCoundOfSMS", delegate ()
                {
					_socket.ClearUnreadSMSGroup(dev, smsGroup.GroupId);
				});
			}           
        }

        /// <summary>
        /// Appends each selected expression's value to the compose text in turn, updating the
        /// counter, then closes the popover.
        /// </summary>
        void collection_SelectionDidChange(object sender, EventArgs e)
        {
            if (collectionView.SelectionIndexes.Count > 0)
            {
                var dev = CurrentDevice;
                if (dev != null)
                {
                    TDConnector.Shares.Collect(dev, AirModelKey.SMS, AirModelKey.AddEmotion, "", FunctionSucceed.None);
                }                
                string currcont = txtContent.Value;
                foreach (uint selIndex in collectionView.SelectionIndexes)
                {                    
                    currcont = txtContent.Value;                    
                    var newObj = collectionView.Content[(int)selIndex] as TBExpression;
                    currcont += newObj.Value;
                    settxtContentValue(currcont);
                }
                _popover.Close();
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// Wires the buttons and the search field. Return and the search button run a search, the
        /// cancel button ends it, and activating the field with empty text also ends it.
        /// </summary>
        void initControlsAction()
        {
            btnOption.Activated += btnOption_Activated;
            btnBack.Activated += btnBack_Activated;
            btnSelectedDevice.Activated += btnSelectedDevice_Activated;
            btnNewMessage.Activated += btnNewMessage_Activated;
            btnExpression.Activated += btnExpression_Activated;
            btnRefreshDevices.Activated += btnRefreshDevices_Action;
            btnDeleteMode.Activated += btnDeleteMode_Activated;
            btnDelete.Activated += btnDelete_Activated;
            btnCancel.Activated += btnCancel_Activated;
            var txtSearchDelegate = new tbSearchFieldDelegate();
            txtSearch.Delegate = txtSearchDelegate;
            txtSearchDelegate.InsertNewLine += txtSearch_SearchButton_Action;
            txtSearch.Cell.SearchButtonCell.Activated += txtSearch_SearchButton_Action;            
            txtSearch.Cell.CancelButtonCell.Activated += txtSearch_CancelButton_Action;
            txtSearch.Activated += txtSearch_Activated;
            btnSend.Activated += btnSend_Activated;
        }

        void btnSend_Activated(object sender, EventArgs e)
        {
            sendSMS();
        }

        /// <summary>
        /// Empty or whitespace-only text shows a tip over the send bar instead of sending.
        /// </summary>
        void sendSMS()
        {
            string content = txtContent.Value.TrimEnd();
            if (content.IsEmpty())
            {
                _guidTip.ShowTip("sendText", this.viewSendSMS, "Common_no_empty_tips".LocalString(), 2);
                return;
            }
            sendSMS(content);
        }

        void txtSearch_Activated(object sender, EventArgs e)
        {
			if (this.txtSearch.StringValue.IsEmpty())
			{
				onCancelSearch();
			}
        }

        /// <summary>
        /// A search runs only when there is text and a device's list is in a usable state. Loading,
        /// guide and device-selection states are skipped.
        /// </summary>
        void txtSearch_SearchButton_Action(object sender, EventArgs e)
        {
			if (txtSearch.StringValue.IsEmpty())
			{
				return;
			}

			if (_displayStatus != DisplayStatusEnum.DisplayRecord
				&& _displayStatus != DisplayStatusEnum.SelectRecord
                && _displayStatus != DisplayStatusEnum.QueryNoRecord                
                && _displayStatus != DisplayStatusEnum.QueryDisplay
                && _displayStatus != DisplayStatusEnum.NewMessage
				&& _displayStatus != DisplayStatusEnum.LoadFail)
			{
				return;
			}
			TDConnector.Shares.Collect(CurrentDevice, AirModelKey.SMS, AirModelKey.SearchSMS, "", FunctionSucceed.None);

            doSearchSMS(txtSearch.StringValue);
        }

        /// <summary>
        /// Always clears the search text. Only in a query state does it cancel the device search
        /// and restore the cached groups, tagged "cancelsearch". Without cached groups it shows
        /// NoRecord instead.
        /// </summary>
        void onCancelSearch()
        {
            txtSearch.StringValue = "";
            if (_displayStatus != DisplayStatusEnum.QueryDisplay
                && _displayStatus != DisplayStatusEnum.QueryNoRecord
                && _displayStatus != DisplayStatusEnum.QueryLoading)
            {
                return;
            }
            var dev = CurrentDevice;
            if (dev != null)
            {
                _socket.CancelSearchSMS(dev);
                var allSMSGroups = AirSMSManager.Instance.GetItem(dev, false);
                if (allSMSGroups != null && allSMSGroups.Groups.Count > 0)
                {
                    DisplayStatus = DisplayStatusEnum.DisplayRecord;
                    settbvContactDataSource(allSMSGroups.Groups, false, "cancelsearch");
                }
                else
                {
                    DisplayStatus = DisplayStatusEnum.NoRecord;
                }
            }
        }

        void txtSearch_CancelButton_Action(object sender, EventArgs e)
        {
            onCancelSearch();
        }

        /// <summary>
        /// Shows the search loading state and starts the device search. afterSearchSMSHandler
        /// receives the result.
        /// </summary>
        void doSearchSMS(string searchText)
        {
            AirDevice dev = CurrentDevice;
            DisplayStatus = DisplayStatusEnum.QueryLoading;            
            _socket.SearchSMS(dev, searchText, new EventHandler<ExecuteResultArgs>(afterSearchSMSHandler));
        }
        /// <summary>
        /// Deletes a conversation from its row's delete control. Android 4.4 or later refuses this
        /// for saved conversations. A draft without recipients is removed at once. Anything else
        /// asks for confirmation: a draft is then removed locally, and a saved conversation is
        /// deleted on the device first.
        /// </summary>
        void btnDeleteSMSContact_Activate(object sender, EventArgs e)
        {
            try
            {
                AirDevice currDevice = CurrentDevice;
                if (currDevice == null)
                {
                    return;
                }
                TDConnector.Shares.Collect(currDevice, AirModelKey.SMS, AirModelKey.DeleteSMSGroup, "", FunctionSucceed.None);
                var selectRow = (int)tbvContact.SelectedRow;
                // The row comes from the clicked view, not the selection, so deleting an
                // unselected row works. The selected row is remembered for reselection afterwards.
                var deleteIndex = (int)tbvContact.RowForView(sender as NSView);
                if (deleteIndex != -1)
                {
                    var smsGroup = _dsContact.Items[deleteIndex];
                    if (AirHelper.IsEqualOrGreaterAndroid4x4(currDevice) && !smsGroup.IsNewMessage)
                    {
                        //android 4.4 not satisfy system permission control, so not support delete single sms in sms list
                        _socket.OnCallBack(AirMsgType.NewAlert, new AirAlert("", "Common_OK".LocalString(), "SMS_Delete_NotSupport".LocalString()));
                        return;
                    }
                    //new message maybe has no phone number
                    if (smsGroup.IsNewMessage && string.IsNullOrEmpty(smsGroup.PhoneNumber))
                    {
                        deleteSMSContact(currDevice, smsGroup, selectRow, deleteIndex);
                    }
                    else
                    {
                        var alert = new AirAlert ("", "Common_OK".LocalString (), "Common_Cancel".LocalString (), "SMS_Delete_Confirm".LocalString ()) { Action = code => {
                                if (code == AirAlert.DefaultButton) {
                                    if (smsGroup.IsNewMessage) {
                                        deleteSMSContact (currDevice, smsGroup, selectRow, deleteIndex);
                                    } else {                                        
                                        deleteSMSGroup (currDevice, smsGroup);
                                    }
                                }
                            }
                        };
                        _socket.OnCallBack(AirMsgType.NewAlert, alert);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnDeleteSMSContact_Activate");
            }
        }

        /// <summary>
        /// Deletes a whole conversation on the device. The row shows its spinner while a background
        /// worker calls DeleteSMSGroup, and the row is removed locally only on success. The
        /// selected and deleted indexes are captured before the worker starts.
        /// </summary>
        void deleteSMSGroup (AirDevice dev, AirSMSGroup smsGroup)
        {
            try {
                int selectRow = (int)tbvContact.SelectedRow;
                var deleteIndex = _dsContact.Items.IndexOf (smsGroup);
                TBTableRowView rowView = tbvContact.MakeRowView (deleteIndex) as TBTableRowView;
                tbvContact_IsDeleting (rowView, smsGroup, true);
                var bg = new BackgroundWorker ();
                bg.DoWork += (s, ea) => { ea.Result = _socket.DeleteSMSGroup (dev, smsGroup.GroupId); };
                bg.RunWorkerCompleted += (s, ea) => {
                    try {
                        // A negative result is a failure, and so is 900 (remote access off, as the
                        // socket negates -900), which adds the prompt to enable remote access.
                        int result = (int)ea.Result;
                        tbvContact_IsDeleting (rowView, smsGroup, false);
                        if (result >= 0 && result != 900) {
                            deleteSMSContact (dev, smsGroup, selectRow, deleteIndex);
                        } else {
                            var res = string.Format ("SMS_Delete_Fail".LocalString (), smsGroup.Name);
                            if(result==900)
                            {
                                res = string.Format ("{0} \n\n {1}", res, "SMS_OpenAccess_Prompt".LocalString ());
                            }
                            _socket.OnCallBack (AirMsgType.NewAlert, new AirAlert ("", "Common_OK".LocalString (), res) { IsWarn = true });
                        }
                    } catch (Exception ex) {
                        Log.Warning (ex, "deleteSMSGroup");
                    }
                };
                bg.RunWorkerAsync ();
            } catch (Exception ex) {
                Log.Warning (ex, "deleteSMSGroup");
            }
        }

        /// <summary>
        /// Removes a conversation's row and, for the current device, also its twin row of the other
        /// search kind, then reselects. A saved conversation is also dropped from the device's
        /// cache. The hover row is reset because row indexes have shifted.
        /// </summary>
        void deleteSMSContact(AirDevice dev, AirSMSGroup smsGroup, int selectRow, int deleteRow)
        {
            try
            {
                var currDevice = CurrentDevice;
                if (dev.Equals(currDevice))
                {
                    var deleteRowTemp = -1;
                    // Both removals are bounds-checked, because the list and the table can differ
                    // in length during these updates.
                    if (deleteRow < _dsContact.Items.Count)
                    {
                        _dsContact.Items.RemoveAt(deleteRow);
                    }
                    if (deleteRow < tbvContact.RowCount)
                    {
                        tbvContact.RemoveRows(new NSIndexSet(deleteRow), 0);
                    }
                    if (_dsContact.Items.Any(a => a.Equals(smsGroup) && a.IsContentSearch != smsGroup.IsContentSearch))
                    {
                        deleteRowTemp = _dsContact.Items.FindIndex(a => a.Equals(smsGroup) && a.IsContentSearch != smsGroup.IsContentSearch);
                        if (deleteRowTemp != -1)
                        {
                            _dsContact.Items.RemoveAt(deleteRowTemp);
                            if (deleteRowTemp < tbvContact.RowCount)
                            {
                                tbvContact.RemoveRows(new NSIndexSet(deleteRowTemp), 0);
                            }
                        }
                    }
                    reselectbvContact(dev, selectRow, deleteRow);
                }
                if (!smsGroup.IsNewMessage)
                {
                    var allSMSGroups = AirSMSManager.Instance.GetItem(dev, true);
                    if (allSMSGroups != null)
                    {
                        if (allSMSGroups.Groups.Any(a => a.Equals(smsGroup)))
                        {
                            allSMSGroups.Groups.RemoveAll(a => a.Equals(smsGroup));
                        }
                    }
                }
                tbvContact.HoverRow = -1;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "deleteSMSContact");
            }
        }

        /// <summary>
        /// Stores the deleting flag on the group so cells built later show the same state, then
        /// updates the given row view directly.
        /// </summary>
        void tbvContact_IsDeleting(NSView rowView, AirSMSGroup smsGroup, bool isDeleting)
        {
            try
            {
                smsGroup.IsDeleting = isDeleting;
                if (rowView != null)
                {
                    foreach (var xview in rowView.Subviews)
                    {
                        foreach (var aview in xview.Subviews)
                        {
                            if (string.IsNullOrEmpty(aview.Identifier)) continue;
                            switch (aview.Identifier)
                            {
                                case "progress":
                                    aview.Hidden = !isDeleting;
                                    if (isDeleting)
                                    {
                                        ((NSProgressIndicator)aview).StartAnimation(this);
                                    }
                                    else
                                    {
                                        ((NSProgressIndicator)aview).StopAnimation(null);
                                    }
                                    break;
                                case "delete":
                                    aview.Hidden = true;
                                    break;
                                case "time":
                                    aview.Hidden = isDeleting;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbvContact_IsDeleting");
            }
        }

        /// <summary>
        /// A new draft is opened only when a device is selected and no empty draft (no recipients)
        /// exists yet for it.
        /// </summary>
        void btnNewMessage_Activated(object sender, EventArgs e)
        {
            var dev = CurrentDevice;
            if (dev == null) return;
            //no repeat create new message
            if (AirSMSManager.Instance.GetItem(_currDevice, true).Groups.
                Find(a => a.IsNewMessage && a.PhoneNumber.IsEmpty()) != null)
            {
                return;
            }
            TDConnector.Shares.Collect(dev, AirModelKey.SMS, AirModelKey.NewSMS, "", FunctionSucceed.None);
            newMessage (null, null);
        }

        /// <summary>
        /// Opens the recipient editor. Without a given draft, a new one is created, moved to the
        /// front and selected at row 0. The editor then receives the contact list and any preset
        /// recipient.
        /// </summary>
        void newMessage (AirSMSGroup smsGroup, string phone)
        {
            AirDevice dev = CurrentDevice;
            if (dev == null) {
                return;
            }
            GarrovikContact airContact = GarrovikContact.Instance (dev, _socket);
            if (smsGroup == null) {                
                AirSMSGroups allSMSGroups = AirSMSManager.Instance.GetItem (dev, true);
                smsGroup = allSMSGroups.NewGroup ("0", "", airContact, true, true);
                allSMSGroups.BrightFront (smsGroup);
                tbvContact.Reload ();
                tbvContact.OnSelectRow (0);
                tbvContact.ScrollRowToVisible (0);
            }            
            fillContactData (airContact, phone);
        }

        /// <summary>
        /// Resends the contact list to the recipient editor, keeping the shown conversation's
        /// recipients.
        /// </summary>
        void refreshWebviewContacts()
        {
            var sms = _currSMSGroup;
			var airContact = GarrovikContact.Instance(CurrentDevice, _socket);
			if (airContact != null)
			{
				fillContactData(airContact, sms==null?"":sms.PhoneNumber);
			}
        }

        /// <summary>
        /// Sends the contact list to the editor, clearing it first, then the recipients. Each
        /// comma-separated number is matched case-insensitively against the contacts' phone
        /// numbers. Unmatched numbers use the number itself as the name. An empty string sends an
        /// empty recipient array.
        /// </summary>
        void fillContactData(GarrovikContact contact, string str)
		{
			try
			{
				var x = getSMSContactsJson(contact);
				webNewSMSCallWebScript("NewMessage_getContactData", x, true);
				JArray phonesArray = new JArray();

				if (str.IsNotEmpty())
				{
					var phones = str.Split(',');
					foreach (var phone in phones)
					{
						var phoneJson = new JObject();

						Contact user = null;

						if (contact != null && contact.Contacts != null)
						{
							user = contact.Contacts.Find(aa => aa.PhoneNumbers.Find(bb => String.Compare(bb.Value, phone, true) == 0) != null);
						}
						if (user != null)
						{
							phoneJson.Add("id", user.Identifier);
							phoneJson.Add("name", tbCommon.GetContactName(user));
							phoneJson.Add("phone", phone);
						}
						else
						{
							phoneJson.Add("id", "");
							phoneJson.Add("name", phone);
							phoneJson.Add("phone", phone);
						}
						phoneJson.Add("type", "");
						phonesArray.Add(phoneJson);
					}
				}
				var phoneResult = phonesArray.ToString();
				webNewSMSCallWebScript("NewMessage_addRecipient", phoneResult, false);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "fillContactData");
			}
        }

        /// <summary>
        /// Builds the emoji popover once and reuses it. A chosen emoji is inserted at the cursor,
        /// and the popover closes after each pick only when AutoCloseEmoji is set. Transient
        /// behaviour closes it on a click outside.
        /// </summary>
        void btnExpression_Activated(object sender, EventArgs e)
        {            
            if (_popover == null)
            {
                _popover = new tbNSPopover();
                var emojiVCtrl = new EmojiViewController();                
                emojiVCtrl.Activated += (s, es) =>
                {
                    txtContent.InsertText((NSString)es);
                    TDConnector.Shares.Collect(CurrentDevice, AirModelKey.SMS, AirModelKey.AddEmotion, "", FunctionSucceed.None);
                    if (AirConfig.Share.AutoCloseEmoji)
                    {
                        _popover.Close();
                    }
                };
                setlblSMSCountStringValue(txtContent.Value.Length);
                var poviewCtrl = new NSViewController { View = new tbPopoverView(emojiVCtrl.View.Frame, ThemeColor.White) };
                poviewCtrl.View.AddSubview(emojiVCtrl.View);
                _popover.ContentViewController = poviewCtrl;
                _popover.Behavior = NSPopoverBehavior.Transient;
                _popover.Animates = true;
            }
            _popover.Show(btnExpression.Bounds, btnExpression, NSRectEdge.MinYEdge);
        }
        #endregion
		
        /// <summary>
        /// Showing content slides the device list out and moves the contact panel to x 0. Hiding it
        /// moves the panel two widths to the right. The header is updated from the device count
        /// either way.
        /// </summary>
        bool isShowContentView
		{
			get
			{
				return _isShowContentView;
			}
			set
			{
				_isShowContentView = value;
				setviewBackState(_dsDevices.Count);
				WinHelper.AnimatorView(scrViewDevices, !value);
                WinHelper.AnimatorViewForX(viewContact, value ? 0 : 2 * viewContact.Frame.Width);
				if (value)
				{
					refreshViewCursor();
				}
			}
        }

        public bool ShowPushFailedView
        {
            get
            {
                return (AppDelegate.Share.MCController != null) && AppDelegate.Share.MCController.ShowPushFailedView;
            }
        }

        public NSWindow Window
        {
            get { return null; }
        }

        /// <summary>
        /// With a device selected, its contacts are reloaded and, unless a load is running, its
        /// cache is dropped and reloaded fresh. Without a device, the device list is refreshed
        /// unless a refresh already runs. The Start and End callbacks animate the refresh button.
        /// </summary>
        void btnRefreshDevices_Action(object sender, EventArgs e)
        {
            var currDev = CurrentDevice;
            if (currDev != null)
            {
                var smsGroups = AirSMSManager.Instance.GetItem(currDev, true);
                var airContact = GarrovikContact.Instance(currDev, _socket);
                airContact.LoadFromDevice(true, (s2, e2) => afterLoadContactsFromDevices(airContact, currDev));
                if (smsGroups != null)
                {
                    if (!smsGroups.IsLoading)
                    {
                        AirSMSManager.Instance.Remove(currDev.DeviceID);
                        loadSMSGroups(currDev, false);
                    }
                }
                else
                {
                    loadSMSGroups(currDev, false);
                }
                return;
            }
            if (_socket.IsRefreshDevices)
            {
                return;
            }
            _socket.OnCallBack(AirMsgType.StartRefreshDevices);
            _socket.RefreshDevicesThread((s, e1) => { BeginInvokeOnMainThread(() => { _socket.OnCallBack(AirMsgType.EndRefreshDevices); }); }, true, true);
        }

        /// <summary>
        /// Opens the device menu only when the dropdown arrow is visible. The menu is anchored 4
        /// points below the top bar's origin, converted to window coordinates, and a choice goes
        /// through selectedDevice.
        /// </summary>
        void btnSelectedDevice_Activated(object sender, EventArgs e)
        {
            if (!(btnSelectedDevice as tbTwoIconButton).ShowRightImage)
            {
                return;
            }
            if((_currDevice==null ) && (_socket.DeviceCount <= 1))
            {
                return;
            }
            NSMenu menu = WinHelper.GetSelectDevicePopupMenu(_socket, _currDevice, WinHelper.SelectDevicePopupMenuTypeEnum.SMS,btnSelectedDevice,
                (s1,e1) =>{
                    selectedDevice(s1 as AirDevice);
                });
            NSEvent evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined,
                                         viewBack.Superview.ConvertPointToView(new CGPoint(viewBack.Frame.X, viewBack.Frame.Y - 4), null),
                                         (NSEventModifierMask)0, 0, viewBack.Window.WindowNumber,
                                         viewBack.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(menu, evt, viewBack);
        }

        /// <summary>
        /// Returns to the device list through SelectDevice, which also clears the device and slides
        /// the panel back.
        /// </summary>
        void btnBack_Activated(object sender, EventArgs e)
        {
            try{
                DisplayStatus = DisplayStatusEnum.SelectDevice;
                tbvDevices.ReloadData(tbvDevices.SelectedRows, new NSIndexSet(0));
                tbvDevices.Reset();
            }catch(Exception ex){
                Log.Warning(ex, "SMS.btnBack_Activated");
            }
        }

        /// <summary>
        /// Puts the message page into deletion selection (type 1). Android 4.4 or later refuses
        /// this for saved conversations. Drafts, empty conversations and missing selections do
        /// nothing.
        /// </summary>
        void btnDeleteMode_Activated(object sender, EventArgs e)
        {
            var dev =CurrentDevice;
            var currSMSGroup = _currSMSGroup;
            TDConnector.Shares.Collect(dev, AirModelKey.SMS, AirModelKey.DeleteBatchSMS, "", FunctionSucceed.None);
            if (AirHelper.IsEqualOrGreaterAndroid4x4(dev) && !currSMSGroup.IsNewMessage)
            {
                //android 4.4 not satisfy system permission control, so not support delete single sms in sms list
                _socket.OnCallBack(AirMsgType.NewAlert, new AirAlert("", "Common_OK".LocalString(), "SMS_Delete_NotSupport".LocalString()));
                return;
            }            
            if (dev == null || currSMSGroup == null || currSMSGroup.Count == 0 || currSMSGroup.IsNewMessage)
			{
				return;
			}
			smsWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                                        new NSString("Message_setDel"),
                                        new NSString("{\"type\":\"1\"}")
                                    });
        }

        /// <summary>
        /// Asks for confirmation, then deletes the messages checked in the page. When in
        /// DisplayRecord with every message checked, the whole conversation is deleted. Otherwise
        /// the checked messages are removed from the page right away and deleted on the device by
        /// MessageRowID in the background. Either button then leaves selection mode.
        /// </summary>
        void btnDelete_Activated(object sender, EventArgs e)
        {
            try
            {
                AirDevice currDevice = CurrentDevice;
                AirSMSGroup currSMSGroup = _currSMSGroup;
                if ((currDevice == null) || (currSMSGroup == null))
                {
                    return;
                }
                var alert = new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Common_Cancel"), ResourcesHelper.GetString("Common_Delete_Confirm")) { IsWarn = true };
                alert.Action = code => {
                        if ((code == AirAlert.DefaultButton) && (_lstDelSMSs.Count > 0))
                        {
                            if ((_displayStatus == DisplayStatusEnum.DisplayRecord)
                                && (currSMSGroup.Count == _lstDelSMSs.Count))
                            {
                                deleteSMSGroup(currDevice, currSMSGroup);
                            }
                            else
                            {
                                var lstDelSMSs = new List<SMSMessage>();                                
                                foreach (var identity in _lstDelSMSs.ToArray())
                                {
                                    var itemDel = currSMSGroup.Messages.Find(aa => identity.Compare(aa.Identity));
                                    if (itemDel != null)
                                    {
                                        lstDelSMSs.Add(itemDel);


                                        var json = new JObject();
                                        json.Add("id", identity);
                                        json.Add ("operation", 1);
                                        smsWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                                            new NSString("Message_smsOperate"),
                                            new NSString(json.ToString())
                                        });
                                    }
                                }
                                var ids = lstDelSMSs.Select(aa => aa.MessageRowID).ToArray();
								var bg = new BackgroundWorker();
                                bg.DoWork += (s, ea) => { ea.Result = _socket.DeleteSMSMessageList(currDevice, ids); };
                                bg.RunWorkerCompleted += (s, ea) => { afterDeleteSMSBySelection(currDevice, currSMSGroup, lstDelSMSs, ea); };
                                bg.RunWorkerAsync();
                            }
                        }
                        btnCancel_Activated(btnCancel, e);
                    };
                _socket.OnCallBack(AirMsgType.NewAlert, alert);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FileTransController.btnDelete_Activated");
            }
        }

        /// <summary>
        /// Applies the same style as initControls but with the "arrow-d.png" image.
        /// </summary>
        void setbtnOption()
        {
            var btnOptionReal = this.btnOption.ToObject<tbButton>();
            btnOptionReal.SetStyle(true, "3,3,3,3", ThemeColor.White, ThemeColor.Gray, true,
                                    ResourcesHelper.GetImage("Button_Normal_Green.png"),
                                    ResourcesHelper.GetImage("Button_Normal_Gray.png"),
                                    ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            btnOptionReal.DrawLineBorder = DrawLineBorder_Enum.Left;
            btnOptionReal.LineColor = ThemeColor.White;
            btnOptionReal.Image = NSImage_Extension.LocalImage("arrow-d.png");
        }

        /// <summary>
        /// Shows the shortcut menu with the current SendTextType checked. The point is chosen so
        /// the menu's right edge lines up with the button's right edge, 8 points below it.
        /// </summary>
        void btnOption_Activated(object sender, EventArgs e)
        {
            var tMenu = new NSMenu();
            var eitem = new tbNSMenuItem("Common_send_shortcut_enter".LocalString(), btnOptionMenuItem_Activated,0, "enter");
            if (AirConfig.Share.SendTextType == 0)
            {
                eitem.State = NSCellStateValue.On;
            }
            tMenu.AddItem(eitem);
            eitem = new tbNSMenuItem("Common_send_shortcut_enter_ctrl".LocalString(), btnOptionMenuItem_Activated, 1, "ctrlenter");
            if (AirConfig.Share.SendTextType==1)
            {
				eitem.State = NSCellStateValue.On;
            }
            tMenu.AddItem(eitem);

            NSEvent evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined,
                                         btnOption.Superview.ConvertPointToView(new CGPoint(btnOption.Frame.X - tMenu.Size.Width + btnOption.Frame.Width, btnOption.Frame.Y - 8), null),
                                         (NSEventModifierMask)0, 0, btnOption.Window.WindowNumber,
                                         btnOption.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(tMenu, evt, (this.btnOption));
        }

        /// <summary>
        /// Stores the chosen shortcut (0 for Enter, 1 for Ctrl+Enter) in the shared config, then
        /// updates the tip.
        /// </summary>
        void btnOptionMenuItem_Activated(object sender, EventArgs e)
        {
            var itemMenuItem = sender.ToObject<tbNSMenuItem>();
            if (itemMenuItem.MenuKey.Compare("enter"))
            {
                AirConfig.Share.SendTextType = 0;
            }
            else if (itemMenuItem.MenuKey.Compare("ctrlenter"))
            {
                AirConfig.Share.SendTextType = 1;
            }
            setlblSendTip();
        }        

        /// <summary>
        /// Places the shortcut tip 6 points left of btnSend at y 13, so btnSend must already be
        /// laid out.
        /// </summary>
        void setlblSendTip()
        {
            if (AirConfig.Share.SendTextType == 0)
            {
                lblSendTip.StringValue ="Common_send_shortcut_enter".LocalString();
            }
            else if (AirConfig.Share.SendTextType == 1)
            {
                lblSendTip.StringValue ="Common_send_shortcut_enter_ctrl".LocalString();
            }
            lblSendTip.TextColor = ThemeColor.LightGray;
            lblSendTip.SizeToFit();
            lblSendTip.SetFrameOrigin(new CGPoint(btnSend.Frame.Left - lblSendTip.Frame.Width-6, 13));
        }

        /// <summary>
        /// Finishes a batch delete. A failure redraws the conversation to bring back the messages
        /// removed from the page and shows an alert. On success the cache is updated. In search
        /// mode the content row loses those messages and ids and disappears when no ids remain. The
        /// normal row loses them and disappears when empty. Then rows are reselected or the
        /// conversation redrawn.
        /// </summary>
        void afterDeleteSMSBySelection(AirDevice dev,AirSMSGroup smsGroup,List<SMSMessage> lstDelSMSs, RunWorkerCompletedEventArgs deleteResult)
        {
            try
            {
                bool isCurrDevice = dev.Equals(_currDevice);
                bool isCurrSMSGroup = (_currSMSGroup != null) && _currSMSGroup.EqualsExt(smsGroup);
                if (deleteResult.Result == null)
                {
                    return;
                }
                int result = (int)deleteResult.Result;
                // Zero or below, or 900, is failure; the conversation is redrawn to bring back the
                // messages removed from the web view ahead of time. Remote access off comes back
                // as -900 from the socket and adds the prompt.
                if (result <= 0 || result == 900)
                {
                    if (isCurrDevice && isCurrSMSGroup)
                    {
                        fillSMSMsgContent("afterDeleteSMSBySelection", _currSMSGroup);
                    }
                    var res = string.Format("SMS_Delete_Fail".LocalString(), smsGroup.Name);
                    if (result == 900 || result == -900)
                    {
                        res = string.Format("{0} \n\n {1}", res, "SMS_OpenAccess_Prompt".LocalString());
                    }
                    _socket.OnCallBack(AirMsgType.NewAlert, new AirAlert("", ResourcesHelper.GetString("Common_OK"), res) { IsWarn = true });
                }
                else //delete success
                {
                    AirSMSGroup smsGroupTemp = null;
                    var allSMSGroups = AirSMSManager.Instance.GetItem(dev, true);
                    smsGroupTemp = allSMSGroups.Groups.Find(a => a.Equals(smsGroup) && !a.IsNewMessage);
                    if (smsGroupTemp != null)
                    {
                        smsGroupTemp.DeleteSMS(lstDelSMSs);
                        if (smsGroupTemp.MessageCount == 0)
                        {
                            allSMSGroups.Groups.RemoveAll(a => a.Equals(smsGroupTemp));
                        }
                    }
                    if (isCurrDevice)
                    {
                        var selectRow = (int)tbvContact.SelectedRow;
                        var row = -1;
                        var deleteRow = -1;
                        var hasRemoveRow = false;
                        //group item only execute when query visible
                        if (smsGroup.IsContentSearch)
                        {
                            smsGroup.Messages.RemoveAll(aa =>
                            {
                                return lstDelSMSs.Any(a => a.Equals(aa));
                            });
                            // Hit ids are compared as strings against the deleted messages'
                            // MessageRowID values.
                            smsGroup.ContentSearchIds.RemoveAll(a => lstDelSMSs.Any(b => b.MessageRowID.Compare(a.ToString())));
                            row = _dsContact.Items.FindIndex(aa => aa.Equals(smsGroup) && aa.IsContentSearch);                            
                            if (smsGroup.ContentSearchIds.Count == 0)
                            {
                                hasRemoveRow = true;
                                if (row != -1 && row < tbvContact.RowCount)
                                {
                                    tbvContact.RemoveRows(new NSIndexSet(row), 0);
                                }
                                if (row == selectRow)
                                {
                                    deleteRow = row;
                                }
                                _dsContact.Items.RemoveAll(aa => aa.Equals(smsGroup) && aa.IsContentSearch);
                            }
                        }
                        smsGroupTemp = _dsContact.Items.Find(aa => aa.Equals(smsGroup) && !aa.IsContentSearch);
                        if (smsGroupTemp != null)
                        {
                            smsGroupTemp.Remove(lstDelSMSs,_displayStatus==DisplayStatusEnum.QueryDisplay);
                            hasRemoveRow = smsGroupTemp.MessageCount == 0;
                            if (hasRemoveRow)
                            {
                                row = _dsContact.Items.FindIndex(aa => aa.Equals(smsGroupTemp) && !aa.IsContentSearch);
                                if (row != -1 && row < tbvContact.RowCount)
                                {
                                    tbvContact.RemoveRows(new NSIndexSet(row), 0);
                                }
                                if (row == selectRow)
                                {
                                    deleteRow = row;
                                }
                                _dsContact.Items.RemoveAll(aa => aa.Equals(smsGroupTemp) && !aa.IsContentSearch);
                            }
                        }
                        // If the shown conversation still has a row, it is reselected inside the
                        // update. After a row removal the selection is repaired, otherwise the
                        // conversation is reloaded.
                        _dsContact.BeginUpdate(() =>
                            {
                                row = _dsContact.Items.FindIndex(a => a.EqualsExt(_currSMSGroup));
                                if (row != -1)
                                {
                                    tbvContact.Reload();
                                    tbvContact.OnSelectRow(row);
                                }
                                if (hasRemoveRow)
                                {
                                    reselectbvContact(dev, selectRow, deleteRow);
                                }
                                else {
                                    if (isCurrSMSGroup)
                                    {
                                        loadGroupSMSMsg(_currSMSGroup, "0", "afterDeleteSMSBySelection");
                                    }
                                }
                            });
                    }
                }
            }
            catch (Exception ex1)
            {
                Log.Warning(ex1, "afterDeleteSMSBySelection");
            }
        }

        /// <summary>
        /// Repairs the selection after rows are removed. In search mode, header rows left with
        /// nothing under them are removed, QueryNoRecord appears when no results remain, and a
        /// removed selected row is replaced. In normal mode, an empty list at the device's end
        /// shows NoRecord, and fewer than 10 rows start a paging load.
        /// </summary>
        void reselectbvContact(AirDevice dev, int selectRow, int deleteRow)
        {
            try
            {
                AirSMSGroup sgTemp = null;
                int index = -1;
                if (_displayStatus == DisplayStatusEnum.QueryDisplay)
                {
                    if (!_dsContact.Items.Any(a => !a.IsContentSearch && !a.IsGroupItem))
                    {
                        index = _dsContact.Items.FindIndex(a => a.PhoneNumber.Compare(_cntKeyOfSearchByContact));
                        if (index != -1)
                        {
                            _dsContact.Items.RemoveAt(index);
                            if (index < tbvContact.RowCount)
                            {
                                tbvContact.RemoveRows(new NSIndexSet(index), 0);
                            }
                        }
                    }
                    if (!_dsContact.Items.Any(a => a.IsContentSearch && !a.IsGroupItem))
                    {
                        index = _dsContact.Items.FindIndex(a => a.PhoneNumber.Compare(_cntKeyOfSearchByContent));
                        if (index != -1)
                        {
                            _dsContact.Items.RemoveAt(index);
                            if (index < tbvContact.RowCount)
                            {
                                tbvContact.RemoveRows(new NSIndexSet(index), 0);
                            }
                        }
                    }
                    if (!_dsContact.Items.Exists(a => !a.IsGroupItem))
                    {
                        DisplayStatus = DisplayStatusEnum.QueryNoRecord;
                    }
                    else if (selectRow == deleteRow)
                    {
                        // Example: rows header, A, B with B selected and deleted leave two rows,
                        // so deleteRow 2 is past the end and the last non-header row, A, is
                        // selected.
                        if (deleteRow < _dsContact.Items.Count && !_dsContact.Items[deleteRow].IsGroupItem)
                        {
                            tbvContact.OnSelectRow(deleteRow);
                        }
                        else
                        {
                            sgTemp = null;
                            if (deleteRow >= _dsContact.Items.Count)
                            {
                                // The Exists check above guarantees at least one non-header row,
                                // so Last and First find one here.
                                sgTemp = _dsContact.Items.Last(a => !a.IsGroupItem);
                                if (sgTemp != null)
                                {
                                    index = _dsContact.Items.FindLastIndex(a => a.Equals(sgTemp) && a.IsContentSearch == sgTemp.IsContentSearch);
                                    if (index != -1)
                                    {
                                        tbvContact.OnSelectRow(index);
                                    }
                                }
                            }
                            else
                            {
                                sgTemp = _dsContact.Items.First(a => !a.IsGroupItem);
                                if (sgTemp != null)
                                {
                                    index = _dsContact.Items.FindIndex(a => a.Equals(sgTemp) && a.IsContentSearch == sgTemp.IsContentSearch);
                                    if (index != -1)
                                    {
                                        tbvContact.OnSelectRow(index);
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    if (_dsContact.Items.Count == 0)
                    {
                        var allSMSGroups = AirSMSManager.Instance.GetItem(dev, true);
                        if (allSMSGroups.IsEnd)
                        {
                            DisplayStatus = DisplayStatusEnum.NoRecord;
                        }
                    }
                    else if (selectRow == deleteRow)
                    {
                        // Example: with three rows and the selected row 2 deleted, row 1, now the
                        // last, is selected.
                        if (deleteRow < _dsContact.Items.Count)
                        {
                            tbvContact.OnSelectRow(deleteRow);
                        }
                        else
                        {
                            tbvContact.OnSelectRow(_dsContact.Items.Count - 1);
                        }
                    }
                    if (_dsContact.Items.Count < _cntPgCount)
                    {
                        loadSMSGroups(dev, true);
                    }
                }                
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "reselectbvContact");
            }
        }

        /// <summary>
        /// Leaves the page's deletion selection mode.
        /// </summary>
        void btnCancel_Activated(object sender, EventArgs e)
        {
            setsmsWebviewInitial();
        }

        /// <summary>
        /// Shows either the deletion box or the content area. The batch-delete button is toggled
        /// only for devices below Android 4.4.
        /// </summary>
        void changeDeleteMode(bool hidden)
        {
            this.box_DeleteMod.Hidden = hidden;
            //如果android版本大于4.4则没有删除按钮
            if (!AirHelper.IsEqualOrGreaterAndroid4x4(_currDevice))
            {
                this.btnDeleteMode.Hidden = !hidden;
            }
            this.viewContent.Hidden = !hidden;
        }

        /// <summary>
        /// Replaces the checked identities with the page's current selection. The delete button is
        /// enabled only while something is checked.
        /// </summary>
        void getSelectionDelSMSs (JToken args)
        {
            _lstDelSMSs.Clear();
            var jarr = args as JArray;
            if (jarr != null && jarr.Count > 0)
            {
                foreach (var item in jarr)
                {
                    _lstDelSMSs.Add(item.ToObject<string>());
                }
            }

            this.btnDelete.Enabled = (_lstDelSMSs.Count > 0);
        }
        void initControlsImage()
        {
            btnBack.Image = CommonSetting.GoBackIcon;
            btnRefreshDevices.Image = CommonSetting.RefreshIcon;
            btnSelectedDevice.Image = ResourcesHelper.GetImage("iphone-small.png");
            (btnSelectedDevice as tbTwoIconButton).RightImage = CommonSetting.CombinDownIcon;
            btnExpression.Image = ResourcesHelper.GetImage("expression.png");
            btnDeleteMode.Image = ResourcesHelper.GetImage("fs_delete.png");
        }
        #region Web view
        /// <summary>
        /// Loads both pages from the app's HTML resources and wires their bridge events. The search
        /// handler is removed before it is added so it is attached only once. Any exception here is
        /// discarded.
        /// </summary>
        void InitWewView()
        {
            try
            {
                this.smsWebView.LoadRequest(ResourcesHelper.GetHtmlResource("Message.html"));
                this.smsWebView.Hidden = false;
                this.smsWebView.AskMessageEventHandler += askMessage;
                this.smsWebView.TriggerNavigatingEventHandler += TriggerNavigating;
                this.smsWebView.TriggerPageLoadedEventHandler += TriggerPageLoaded;
                this.smsWebView.GetSelectDelSMSsEventHandler += getSelectionDelSMSs;
                this.smsWebView.SMSActionHandler += smsAction;
                smsWebView.AskMessageSearchHandler -= askMessageSearch;
                smsWebView.AskMessageSearchHandler += askMessageSearch;

                this.newSMSWebView.LoadRequest(ResourcesHelper.GetHtmlResource("newMessage.html"));
                this.newSMSWebView.Hidden = true;
                this.newSMSWebView.GetSelectionEventHandler += getSelectionContact;
                this.newSMSWebView.TriggerPageLoadedEventHandler += TriggerPageLoaded;
                this.newSMSWebView.AskContactEventHandler += askContactData;
                this.newSMSWebView.TriggerNavigatingEventHandler += TriggerNavigating;
            }
            catch { }
        }        

        /// <summary>
        /// Reloads the device's contacts on a background worker. Their callback refreshes the rows,
        /// and the worker's completion sends the contact list to the recipient editor with no
        /// preset recipients.
        /// </summary>
        void askContactData()
		{
			if (CurrentDevice == null)
			{
				return;
			}
			var dev = CurrentDevice;
			var bg = new BackgroundWorker();
			GarrovikContact airContact = GarrovikContact.Instance(dev, _socket);
			bg.DoWork += delegate(object sender, DoWorkEventArgs e)
			{
				airContact.LoadFromDevice(true, (s2, e2) => afterLoadContactsFromDevices(airContact, dev));
			};
			bg.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
			{
                fillContactData(airContact, "");
			};
			bg.RunWorkerAsync();
		}

        /// <summary>
        /// Calls the message page's PC_API bridge. When clearAll is set, Message_clearAll runs
        /// first. A null or empty method makes this call only clear the page.
        /// </summary>
        void webSMSCallWebScript(string method, string json, bool clearAll, string fromModule = "")
        {
            Console.WriteLine("====> From -> {1}, webSMSCallWebScript -> {0}", json, fromModule);
            if (clearAll)
            {
                smsWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                                        new NSString("Message_clearAll")
                                    });
            }
            if (!string.IsNullOrEmpty(method))
            {
                smsWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                                        new NSString(method),
                                        new NSString(json)
                                    });
            }            
        }

        /// <summary>
        /// Same bridge as webSMSCallWebScript but for the new-message page, whose clear command is
        /// NewMessage_clearAll.
        /// </summary>
        void webNewSMSCallWebScript(string method, string json, bool clearAll)
        {
            if (clearAll)
            {
                newSMSWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                                        new NSString("NewMessage_clearAll")
                                    });
            }
            if (!string.IsNullOrEmpty(method))
            {
                newSMSWebView.CallWebScriptMethod("PC_API", new NSObject[]{
                                        new NSString(method),
                                        new NSString(json)
                                    });
            }
        }
        #endregion
    }
}
