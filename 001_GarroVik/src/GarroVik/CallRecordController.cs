/*
 * Shows the call history of connected devices: a device list, and for the chosen device a paged
 * call table whose selected entry is rendered as JSON in a web page. Socket events enter through
 * airSocket_CallBack, which re-posts itself to the main thread and dispatches on message type.
 * Pages load on BackgroundWorkers and are cached in _dictHistory under a key built from device ID
 * and log type; the IsLoading flag on each cached history stops a second fetch for the same key.
 * Every assignment to DisplayStatus runs setDisplayStatus, which decides which placeholder, table,
 * loading strip and web view are visible. AwakeFromNib must create the controls and the device
 * data source before Reload and Active run; WhenClose unsubscribes and empties the caches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using CoreGraphics;
using AppKit;
using Foundation;
using System.Reflection;
using System.Threading;
using Serilog;
using Newtonsoft.Json.Linq;
using System.Collections;

namespace GarroVik {
	
	public partial class CallRecordController : NSViewController, ICWindow
	{
		/// <summary>
		/// Source of device lists, call-log pages, photos and events. Only the constructor taking a
		/// socket assigns it and subscribes to its CallBack event; the other two constructors leave
		/// it unset.
		/// </summary>
		private AirSocket _socket;
		/// <summary>
		/// Returned by WindowController and cast to MCController when the web page asks to send an
		/// SMS or dial a number.
		/// </summary>
		private NSWindowController _mcController;
		/// <summary>
		/// Backing field for DisplayStatus. isDisplayState and the NetworkDisconnected branch read
		/// it directly, so checking the state does not rerun the UI work that the property setter
		/// does.
		/// </summary>
		private DisplayStatusEnum _displayStatus;
		/// <summary>
		/// Active log filter, starting at the all-calls value. It is part of every cache key and is
		/// passed to GetCalllog; it is changed only through the CallLogType setter, which also
		/// updates the UI.
		/// </summary>
		private int _intCallLogType = _cntAllCalllogType;
		/// <summary>
		/// Stays true until the first Active call. Until then each Resize installs the split view
		/// delegate and sets the origins of the panes.
		/// </summary>
		private bool _isFirstLoad = true;
		/// <summary>
		/// Rows of the device table. Items are indexed by table row number in the selection
		/// handler. initControls creates it, and Reload creates it again if it is null.
		/// </summary>
		private TBTableViewDataSourceForDevices _dsDevices;
		private AirDevice _currDevice;
		/// <summary>
		/// Page cache keyed by getDeviceKey, for example "abc_100" and "abc_103" for the two
		/// filters of one device. Each history keeps the items loaded so far, the total the device
		/// reported in Count, and an IsLoading flag.
		/// </summary>
		private Dictionary<string, CallHistory<CallInfo>> _dictHistory = new Dictionary<string, CallHistory<CallInfo>>();
		/// <summary>
		/// Photo fetches in flight, keyed by device ID joined directly to the phone number. An
		/// entry exists from the start of a fetch until its completion handler runs, so a cell that
		/// is redrawn meanwhile starts no second worker.
		/// </summary>
		private Dictionary<string, BackgroundWorker> _dictLoadPersonImage = new Dictionary<string, BackgroundWorker>();
		/// <summary>
		/// The two log type values selected by the all-calls and missed-calls buttons. They are
		/// sent to the socket as they are and are also part of the cache keys.
		/// </summary>
		private const int _cntAllCalllogType = 100;
		private const int _cntMissCalllogType = 103;
		/// <summary>
		/// Page size. The first load asks for rows 0 to 49, and each later page starts at the
		/// number of items already cached.
		/// </summary>
		private const int _cntPgCount = 50;
		/// <summary>
		/// True while the call-record pane is shown in place of the device list. Set only through
		/// the isShowContentView setter and read by setviewBackState.
		/// </summary>
		private bool _isShowContentView;

		#region Constructor And Initialize
		// Called when created from unmanaged code
		public CallRecordController (IntPtr handle) : base (handle)
		{
			// Initialize has no body, so a controller built through this constructor or the coder
			// constructor has no socket and no window controller.
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public CallRecordController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public CallRecordController(AirSocket socket, NSWindowController mc)
			: base("CallRecord", NSBundle.MainBundle)
		{
            _mcController = mc;
            _socket = socket;
            // WhenClose removes the handler by building a new delegate for the same target and
            // method. Delegate equality makes that removal match this subscription.
            _socket.CallBack += new EventHandler<AirEventArgs>(airSocket_CallBack);
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
        #endregion

        #region 事件处理

        /// <summary>
        /// May be raised on any thread. Outlets and caches are touched only after the handler has
        /// moved to the main thread.
        /// </summary>
        private void airSocket_CallBack(object sender, AirEventArgs e)
        {
            // Off the main thread, the same call is queued to the main thread and this invocation
            // returns, so the switch below runs only on the main thread.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    airSocket_CallBack(sender, e);
                });

                return;
            }
            switch (e.Type)
            {
                case AirMsgType.DeviceStatusChange:
                    {
                        deviceStatusChangedCallback(e.Device);
                        break;
                    }
                case AirMsgType.StartRefreshDevices:
                    {
                        // Before the nib outlets are connected the button is null. Returning here
                        // leaves the whole handler, not just this case.
                        if (btnRefreshDevices == null)
                        {
                            return;
                        }

                        tbButton tbbutton = btnRefreshDevices.ToObject<tbButton>();
                        if (tbbutton == null) return;

                        // The spinner started here is stopped by EndRefreshDevices, which also
                        // restores the refresh icon. btnRefreshDevices_Action raises both events
                        // around a device refresh.
                        tbbutton.StartAnimations();
                        break;
                    }
                case AirMsgType.EndRefreshDevices:
                    {
                        if (btnRefreshDevices == null)
                        {
                            return;
                        }

                        tbButton tbbutton = btnRefreshDevices.ToObject<tbButton>();
                        if (tbbutton == null) return;
                        tbbutton.StopAnimations(CommonSetting.RefreshIcon);
                        break;
                    }
                case AirMsgType.TipCountChange:
                    {
                        //小红点通知回调处理
                        if (_currDevice != null && _currDevice.Equals (e.Device) && AppDelegate.Share.MCController.IsCallRecordCurrent) {
                            // The badge is cleared only when the event is for the device being
                            // shown and the main controller reports that the call-record page is
                            // current. Otherwise the count is left for the badge to display.
                            _currDevice.TipCountOfCall = 0;
                        }

                        break;
                    }
                case AirMsgType.DeviceNameChanged:
                    {
                        // The title is updated only for a non-null device matching the current one
                        // while a call log state is displayed.
                        if (isDisplayState && e.Device != null && e.Device.Equals(_currDevice))
                        {
                            btnSelectedDevice.Title = e.Device.Name;
                            btnSelectedDevice.ToolTip = e.Device.Name;
                        }
                        if (e.Device != null)
                        {
                            // Finds the device's row by comparing device IDs and reloads only
                            // column 0 of that row. A device that is not in the list causes no
                            // reload.
                            int loc = _dsDevices.FindIndex(aa => aa.DeviceID.Compare(e.Device.DeviceID));

                            if (loc != -1)  /*如果找到该位置，则只更新这一行*/
                            {
                                tbvDevices.ReloadData(NSIndexSet.FromIndex(loc), NSIndexSet.FromIndex(0));
                            }
                        }
                        break;
                    }
                case AirMsgType.CallState:
                    {
                        // Calling, Connected and Hangup each fetch the newest five entries, and
                        // loadLatelyRecord merges any unseen ones at the top of the cached list.
                        // Other call states are ignored.
                        AirCallStateType callState = (e.Msg as AirCallState).CallStateType;
                        if (callState == AirCallStateType.Calling || callState == AirCallStateType.Connected || callState == AirCallStateType.Hangup)
                        {
                            loadLatelyRecord(e.Device, 5);
                        }
                        break;
                    }

                case AirMsgType.NetworkDisconnected:
                    {
                        // A first-page load that loses the connection shows LoadFail. A next-page
                        // load falls back to what is cached: for example, 50 cached items with a
                        // selected row give DisplayRecord, and no cache gives NoRecord.
                        if (this._displayStatus == DisplayStatusEnum.Loading)
                        {
                            DisplayStatus = DisplayStatusEnum.LoadFail;
                        }
                        else if (this._displayStatus == DisplayStatusEnum.RepeatLoad)
                        {
                            AirDevice dev = CurrentDevice;

                            if (dev != null)
                            {
                                string strkey = this.getDeviceKey(dev, this._intCallLogType);

                                CallHistory<CallInfo> history = null;
                                this._dictHistory.TryGetValue(strkey, out history);

                                if (history != null)
                                {
                                    setViewRecordState(history.Items.Count, true);
                                }
                                else
                                {
                                    setViewRecordState(0, false);
                                }
                            }
                        }

                        break;
                    }
            }
        }
        #endregion

        #region 窗口操作接口及实现
        public new CallRecord View
        {
            // Casts the nib's root view to its declared CallRecord type.
            get { return (CallRecord)base.View; }
        }

        public NSWindowController WindowController
        {
            get { return _mcController; }
        }

        public NSViewController ViewController
        {
            get { return this; }
        }

        /// <summary>
        /// Teardown steps: unsubscribe from the socket, drop the photo-fetch map, empty the page
        /// cache, dispose each device in the list and the list's data source. Any exception is
        /// logged and teardown stops at that step.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {
            try
            {
                if (_socket != null)
                {
                    _socket.CallBack -= new EventHandler<AirEventArgs>(airSocket_CallBack);
                }

                if (this._dictLoadPersonImage != null)
                {
                    // The map is cleared and then set to null, while the page cache below is
                    // cleared before being set to null at the end.
                    this._dictLoadPersonImage.Clear();    
                }
                _dictLoadPersonImage = null;

                if (_dictHistory != null)
                {
                    this._dictHistory.Clear();
                    
                }

                // Disposes the AirDevice objects that the device data source holds before
                // disposing the data source.
                foreach (AirDevice dev in this._dsDevices.Items)
                {
                    dev.Dispose ();
                }

                if (_dsDevices != null)
                {
                    _dsDevices.Dispose();
                }
                _dictHistory = null;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.WhenClose");
            }
        }

        public void SendAction(string actionName, params object[] args)
        {
        }

        /// <summary>
        /// Keeps the status icon on the device selector button in step with the device's state. It
        /// acts only when the changed device has the same ID as the current one.
        /// </summary>
        private void deviceStatusChangedCallback(AirDevice e)
        {
            // Re-posts itself to the main thread when called from another thread, as
            // airSocket_CallBack does.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    deviceStatusChangedCallback(e);
                });

                return;
            }
            if (_currDevice != null && e != null && _currDevice.DeviceID.Compare(e.DeviceID) && btnSelectedDevice != null)
                btnSelectedDevice.Image = e.StatusSmallIcon;
        }

		/// <summary>
		/// Refreshes the device list from the socket's UserDevices, or empties it when the socket
		/// is invalid, and then updates the header bar. When the window is being activated it runs
		/// Active, unless the current device still exists and a call-log state is on screen; in
		/// that case the current view is kept.
		/// </summary>
		public void Reload(ICWindowEventArgs e)
        {
            #region 设备初始化

            if (_dsDevices == null)
            {
                _dsDevices = new TBTableViewDataSourceForDevices("CallRecordController", tbvDevices);
            }

            // The data source may exist while its table is not attached, so the table is attached
            // again before reloading.
            if (_dsDevices.TableView == null)
            {
                _dsDevices.TableView = tbvDevices;
            }

            if (_socket.Invalid())
            {
                _dsDevices.SetEmpty();
            }
            else
            {
                _dsDevices.Reload(_socket.UserDevices);
            }

            #endregion

            // For an iOS current device, setviewBackState hides the refresh button through its
            // second argument.
            bool isios = CurrentDevice != null && CurrentDevice.DeviceType == AirDeviceType.iOS;
            this.setviewBackState(_dsDevices.Count, isios);

            if (e.IsActivated)
            {
                if(!(AirSocket.Shares.IsExistsDevice(CurrentDevice) && isDisplayState))
                    Active(e);
            }
        }
		#endregion

        #region  窗体显示

        /// <summary>
        /// Order matters: initControls creates _dsDevices and sets DisplayStatus to SelectDevice,
        /// and that state reads _dsDevices.Count. Reload runs last, after the controls, actions and
        /// web page are in place.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            using (new NSAutoreleasePool())
            {
                this.InitControlTitles(ICWindowEventArgs.Empty);
                this.initControlImages();
                this.initControlActions();
                this.initControls();
                this.initWebView();
                this.Reload(ICWindowEventArgs.Empty);
            }
        }

        /// <summary>
        /// Fills the fixed labels and the two filter buttons from localized resources. Any ICWindow
        /// caller can run it again to update the texts.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
         {
            using (new NSAutoreleasePool())
            {
                this.lblTitle.StringValue = ResourcesHelper.GetString("Common_CallLog");
                this.lblLoadding.StringValue = ResourcesHelper.GetString("CallLog_Loading");

                this.btnAllRecord.Title = ResourcesHelper.GetString("Call_All_Button");
                this.btnMissedRecord.Title = ResourcesHelper.GetString("Call_Missed_Button");
            }
        }
        #endregion

        #region 属性

        // 当前是否处于显示状态
        private bool isDisplayState
        {
            // True for the states that use the call-log pane (records, loading, selection prompt,
            // no records, load failure, next-page load, authorization). Because the setter stores
            // the field before setDisplayStatus runs, the result there reflects the new state. It
            // hides the title bar and blocks reselection from the device table.
            get
            {
                return this._displayStatus == DisplayStatusEnum.DisplayRecord ||
                        this._displayStatus == DisplayStatusEnum.Loading ||
                        this._displayStatus == DisplayStatusEnum.SelectRecord ||
                       this._displayStatus == DisplayStatusEnum.NoRecord ||
                       this._displayStatus == DisplayStatusEnum.LoadFail ||
                        this._displayStatus == DisplayStatusEnum.RepeatLoad ||
                       this._displayStatus == DisplayStatusEnum.Authorized;
            }
        }

        public string Url { get; set; }
        #endregion

        #region  成员
        public string Identify
        {
            get
            {
                // Uses the identifier of the root view loaded from the nib.
                return this.View.Identifier;
            }
        }

        /// <summary>
        /// Lays out the panes inside the superview. It returns early while the view has no
        /// superview, and after the first layout it only resizes. The back bar moves down by the
        /// configured height while the push-failed view is shown.
        /// </summary>
        public void Resize(ICWindowEventArgs e)
        {
            try
            {
                if (this.View.Superview == null)
                {
                    return;
                }

                // Writes the push-failed flag back into the event args, so the caller sees the
                // value this layout used.
                e.Downward = this.ShowPushFailedView;

                CGRect superRect = View.Superview.Frame;
                int downwardValue = e.Downward ? AirConfig.Share.MCPushFailedViewHeight : 0;
                this.contactSplitView.Frame = new CGRect(CGPoint.Empty, superRect.Size);

                #region  分割线

                // Runs on the first layout or when the caller forces it. It installs a new split
                // view delegate with minimum and maximum widths and sets the initial divider
                // position.
                if (_isFirstLoad || e.IsFirstLoad)
                {
                    var del = new TBSplitViewDelegate();

                    contactSplitView.Delegate = del;
                    contactSplitView.SetPositionOfDivider(CommonSetting.NormalSplitWidth, 0);

                    del.MinWidths = new float[] { CommonSetting.MinimumSplitWidth };
                    del.MaxWidths = new float[] { CommonSetting.MaximumSplitWidth };
                    // On each divider move, the new height is sent to the page through PC_API
                    // "Common_renderView", for example {"height": 420.0}. The placeholder images
                    // are redrawn and their cursor areas rebound to the new size.
                    del.DidResize += (sender, e1) =>
                    {
                        JObject jResize = new JObject();
                        jResize.Add("height", (float)this.contactWebView.Superview.Frame.Height);

                        this.contactWebView.CallWebScriptMethod("PC_API", new NSObject[]{
									new NSString("Common_renderView"),new NSString(jResize.ToString())
				                });

                        ((tbDrawItemsImage)imgError).Refresh();
                        ((tbDrawItemsImage)imgNoRecord).Refresh();
                        ((tbDrawItemsImage)imgNoRecord).RebindCursor();
                        ((tbDrawItemsImage)imgError).RebindCursor();
                        // The push-failed view is kept as wide as the left pane of the split view.
                        if (this.ShowPushFailedView)
                        {
                            AppDelegate.Share.MCController.SendAction("resizePushFailedView", (float)contactSplitView.Subviews[0].Frame.Width);
                        }

                    };
                }

                #endregion

                // AppKit origins are at the bottom left. With a superview height of 600, a bar
                // height of 40 and a downward offset of 30, the bar's y is 600 - 40 - 30 = 530.
                superRect = viewBack.Superview.Frame;
                viewBack.SetFrameSize(new CGSize(superRect.Width, viewBack.Frame.Height));
                viewBack.SetFrameOrigin(new CGPoint(0.0f, superRect.Height - viewBack.Frame.Height - downwardValue));

                // sideview 所对应的view
                viewCallRecord.SetFrameSize(new CGSize(superRect.Width, viewBack.Frame.Y));
                // Both panes reach from the bottom of the superview up to the bottom edge of the
                // back bar.
                scrViewDevices.SetFrameSize(new CGSize(superRect.Width, viewBack.Frame.Y));

                //只有第一次需要设置 控件 Origin，避免使用web用户操作，导致控件x向左向右偏移
                if (false == _isFirstLoad && false == e.IsFirstLoad) {
                    return;
                }

                // Origins are set only on the first layout, because the panes slide later and
                // setting them again would undo the slide.
                scrViewDevices.SetFrameOrigin (new CGPoint (0, 0));

                // Parks the call-record pane at twice the width, off screen to the right. With a
                // width of 300 it sits at x 600 until isShowContentView animates it to 0.
                viewCallRecord.SetFrameOrigin(new CGPoint(2 * superRect.Width, 0));

                superRect = viewTitle.Superview.Frame;
                viewTitle.SetFrameSize(new CGSize(superRect.Width, viewTitle.Frame.Height));
                viewTitle.SetFrameOrigin(new CGPoint(0, superRect.Height - viewTitle.Frame.Height));

                // The record list fills the space below the title bar; setviewLoaddingState later
                // shrinks it when the loading strip is shown.
                scrViewCallRecord.Frame = new CGRect(CGPoint.Empty, new CGSize(superRect.Width, viewTitle.Frame.Y));

                superRect = imgError.Superview.Frame;
                imgError.Frame = new CGRect(CGPoint.Empty, superRect.Size);

                superRect = viewNoRecord.Superview.Frame;
                // Insets the no-record view by 1 point on each side, for example a 300 by 500
                // superview gives origin (1,1) and size 298 by 498. The image inside fills that
                // inset view.
                viewNoRecord.Frame = new CGRect(new CGPoint(1, 1), new CGSize(superRect.Width-2, superRect.Height-2));
                superRect = viewNoRecord.Frame;
                imgNoRecord.Frame = new CGRect(CGPoint.Empty, superRect.Size);

                superRect = contactWebView.Superview.Frame;
                contactWebView.Frame = new CGRect(CGPoint.Empty, superRect.Size);

                superRect = viewLoadding.Superview.Frame;
                viewLoadding.Frame = new CGRect(CGPoint.Empty, new CGSize(superRect.Width, viewLoadding.Frame.Height));

                // Centres the spinner and label as one group. It measures the label text with its
                // attributes at index 0 and adds the spinner width. With a width of 400, text 120
                // wide and a spinner 16 wide, the spinner goes to x 132 and the label to x 153 (5
                // points of gap).
                using (NSString hasString = new NSString(lblLoadding.StringValue))
                {
                    NSRange range = new NSRange(0, 0);
                    CGSize stringsize = hasString.StringSize(lblLoadding.AttributedStringValue.GetAttributes(range.Length, out range));
                    nfloat width = stringsize.Width;

                    width += syncLoadding.Frame.Width;

                    nfloat x = (superRect.Width - width) / 2f;
                    syncLoadding.SetFrameOrigin(new CGPoint(x, syncLoadding.Frame.Y));

                    x += syncLoadding.Frame.Width + 5f;
                    lblLoadding.SetFrameOrigin(new CGPoint(x, lblLoadding.Frame.Y));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecord.Resize");
            }
        }

        /// <summary>
        /// Sends the chosen call to the web page as JSON through CallLog_updateCallLog; a null call
        /// sends an empty string. When a call is given while the selection prompt or next-page load
        /// is shown, the state moves to DisplayRecord first.
        /// </summary>
        private void showCallLog(CallInfo callInfo)
        {
            try
            {

                string json = "";

                if (this._displayStatus == DisplayStatusEnum.SelectRecord || this._displayStatus == DisplayStatusEnum.RepeatLoad)
                {
                    if (callInfo != null)
                    {
                        this.DisplayStatus = DisplayStatusEnum.DisplayRecord;
                    }
                }

                if (callInfo != null)
                {
                    // The JSON carries the keys id, icon, name, company, job, phone and calllog,
                    // built from the call and its contact.
                    JsonObject jsonObject = new JsonObject();
                    if (callInfo != null)
                    {

                        jsonObject.Add("id", callInfo.Id);

                        string strimgFile = "";
                        string strimgTmpFile;
                        // The photo cache file is named from the device ID, a hash of the number
                        // and the device's latest contact time, so a newer contact sync leads to a
                        // new file name. IsBusy stays set while the file is missing and a download
                        // to that path is requested, so selecting the call again does not start a
                        // second request.
                        if (callInfo.HasPhoto && !callInfo.IsBusy)
                        {
                            callInfo.IsBusy = true;
                            long latestContactTime = AirConfig.Share.GetLatestContactTime(_currDevice.DeviceID);
                            string strFileName = string.Format("{0}_{1}_{2}.png",
                                                               _currDevice.DeviceID, callInfo.PhoneNumber.GetHash(),latestContactTime);


                            strimgTmpFile = Path.Combine(SeldeVia.Folder.ContactImageCacheFolder, strFileName);
                            if (strimgTmpFile.IsValidImageFile())
                            {
                                callInfo.IsBusy = false;
                                strimgFile = strimgTmpFile;
                            }
                            else
                            {
                                _socket.GetPersonPhotoData(_currDevice, callInfo.PhoneNumber, strimgTmpFile, (s, e) =>
                                    {
                                        callInfo.IsBusy = false;
                                        strimgFile = strimgTmpFile;
                                        
                                    });
                            }
                            
                        }
                        // Until a readable photo file exists, the bundled default person icon is
                        // sent instead.
                        if (!strimgFile.IsEmpty() && File.Exists(strimgFile))
                        {
                            jsonObject.Add("icon", strimgFile);
                        }
                        else
                        {
                            jsonObject.Add("icon", ResourcesHelper.GetImageFile("icon_person_80.tiff",true));
                        }

                        // The name falls back to the phone number. When both are empty no name key
                        // is written.
                        if (!string.IsNullOrEmpty(callInfo.Name))
                        {
                            jsonObject.Add("name", callInfo.Name);

                        }
                        else if (!string.IsNullOrEmpty(callInfo.PhoneNumber))
                        {
                            jsonObject.Add("name", callInfo.PhoneNumber);
                        }
                        jsonObject.Add("company", callInfo.PhoneContact.Remark);
                     

                        // A job title is sent only when the remark is empty; otherwise job is an
                        // empty string, so the page gets the remark or the job title, not both.
                        if(callInfo.PhoneContact.Remark.IsEmpty())
                        {
                            jsonObject.Add("job", callInfo.PhoneContact.JobTitle);
                        }
                        else
                        {
                            jsonObject.Add("job", "");
                        }
                        
                        jsonObject.Add("phone", getCallPhone(callInfo));
                        jsonObject.Add("calllog",getCalllogs(callInfo));
                    }
                    json = JsonParser.SaveString(jsonObject);
                }
                else
                {
                    json = "";
                }

                this.webContactCallWebScript("CallLog_updateCallLog", json);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.showCalllog");
            }			
		}

		/// <summary>
		/// Calls the page's JavaScript function PC_API with two string arguments, the method name
		/// and the JSON text. An empty method name sends nothing.
		/// </summary>
		private void webContactCallWebScript (string method, string json)
		{
			if (!string.IsNullOrEmpty(method))
			{
				this.contactWebView.CallWebScriptMethod("PC_API", new NSObject[]{
					new NSString (method),new NSString (json)
				});
			}	
		}

        /// <summary>
        /// Returns a one-element array for this call. Calls of other types than incoming and
        /// outgoing get a zero duration. Any exception is logged and the array is returned as far
        /// as it was filled.
        /// </summary>
        private JsonArray getCalllogs(CallInfo callinfo)
        {
            JsonArray jsonCalllogs = new JsonArray();

            try
            {
                JsonObject jsonobj = new JsonObject();

                if (callinfo.CallType == CallType.EnterCall || callinfo.CallType == CallType.OutCall)
                {
                    jsonobj.Add("duration", this.getCallTimeSpan(callinfo.CallTimeSpan));
                }
                else
                {
                    jsonobj.Add("duration", this.getCallTimeSpan(new TimeSpan(0)));
                }

                // Milliseconds since 1970-01-01, computed from the call time converted to UTC. For
                // example, 1970-01-02 00:00 UTC gives 86,400,000.
                jsonobj.Add("date", (long)(callinfo.CallDate.ToUniversalTime() - DateTime.Parse(@"1970-01-01")).TotalMilliseconds);

                jsonobj.Add("type", (int)callinfo.CallType);

                jsonCalllogs.Add(jsonobj);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecord.getCalllogs");
            }

            return jsonCalllogs;
        }

        /// <summary>
        /// Builds a duration text from the four unit labels in the "Common_Time" resource, split on
        /// '|' in the order days, hours, minutes, seconds. Days and hours appear only when the
        /// total reaches one of that unit; minutes and seconds always appear. With fewer than four
        /// labels, the partial text built before the exception is returned.
        /// </summary>
        private string getCallTimeSpan(TimeSpan callTimeSpan)
        {
            string result = "";

            try
            {
                string[] timeflag = ResourcesHelper.GetString("Common_Time").Split('|');
                if (callTimeSpan.TotalDays >= 1)
                {
                    result = callTimeSpan.Days + timeflag[0];
                }

                // Uses the total, not the component: a span of exactly one day passes both checks
                // and gives the day label, then "0" with the hour label, then "0" minutes and " 0"
                // seconds.
                if (callTimeSpan.TotalHours >= 1)
                {
                    result += callTimeSpan.Hours + timeflag[1];
                }

                // For 1:02:05 this step adds "2 " with the minute label, and the next step adds "
                // 5 " with the second label, after "1" with the hour label.
                result += string.Format("{0} {1}", callTimeSpan.Minutes, timeflag[2]);
                result += string.Format(" {0} {1}", callTimeSpan.Seconds, timeflag[3]);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getCallTimeSpan");
            }

            return result;
        }

        /// <summary>
        /// Lists every number of the matched contact, in contact order, with its type. A number
        /// matches the call when either string contains the other, ignoring case. When nothing
        /// matches, or the contact has no numbers, the call's own number is added with type
        /// "Phone".
        /// </summary>
        private JsonArray getCallPhone(CallInfo callinfo)
        {
            JsonArray jsoncallPhone = new JsonArray();

            try
            {
                JsonObject jsonTmp = new JsonObject();
                JsonObject jsonCurrNumber = null;

                if(callinfo.PhoneContact.Phones.Count > 0)
                {
                    foreach (Phone item in callinfo.PhoneContact.Phones)
                    {
                        if (item.Number.StringIndexOf(callinfo.PhoneNumber, StringComparison.InvariantCultureIgnoreCase) != -1 ||
                            callinfo.PhoneNumber.StringIndexOf(item.Number, StringComparison.InvariantCultureIgnoreCase) != -1)
                        {
                            jsonCurrNumber = new JsonObject();
                            jsonCurrNumber.Add("type", item.Type);
                            jsonCurrNumber.Add("value", item.Number);
                            jsoncallPhone.Add(jsonCurrNumber);
                        }
                        else
                        {
                            jsonTmp = new JsonObject();
                            jsonTmp.Add("type", item.Type);
                            jsonTmp.Add("value", item.Number);
                            jsoncallPhone.Add(jsonTmp);
                        }
                    }
                }

                // For example, a contact number "+86 123" and a call from "123" match, so no extra
                // entry is added. A call from "999" adds {"type":"Phone","value":"999"} at the
                // end.
                if (jsonCurrNumber == null)
                {
                    jsonTmp = new JsonObject();
                    jsonTmp.Add("type", "Phone");
                    jsonTmp.Add("value", callinfo.PhoneNumber);
                    jsoncallPhone.Add(jsonTmp);
                }
               

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecord.getCalllogs");
            }

            return jsoncallPhone;
        }
        #endregion

        #region 窗口处理
        /// <summary>
        /// 控制显示通话记录视图或设备列表视图
        /// </summary>
        private bool isShowContentView
        {
            // Switches between the device list and the call-record pane. It stores the flag,
            // redraws the header with the refresh button visible, slides the record pane to x 0 or
            // back to twice its width, and fades the device list out or in.
            set
            {
                _isShowContentView = value;

                setviewBackState(_dsDevices.Count, false);

                var x = _isShowContentView ? 0 : 2 * viewCallRecord.Frame.Width;
                WinHelper.AnimatorViewForX(viewCallRecord, x);

                WinHelper.AnimatorView(scrViewDevices, !value);
                // Placeholder buttons move with the pane, so their cursor areas are rebound once
                // the pane is shown.
                if (value)
                {
                    refreshCursor();
                }
            }
        }

        /// <summary>
        /// Rebinds cursor areas only on placeholder images that currently draw buttons.
        /// </summary>
        private void refreshCursor()
        {
            if (((tbDrawItemsImage)this.imgNoRecord).HasButtons)
            {
                ((tbDrawItemsImage)imgNoRecord).RebindCursor();
            }

            if (((tbDrawItemsImage)this.imgError).HasButtons)
            {
                ((tbDrawItemsImage)imgError).RebindCursor();
            }
        }

        /// <summary>
        /// Sets up the header bar. In content mode the back button appears only with more than one
        /// device, and the selector shows its drop-down arrow then too. With no device the selector
        /// shows a generic title and no image; with one device it shows that device's name. With
        /// several devices the title set by CurrentDevice is kept.
        /// </summary>
        private void setviewBackState(int deviceCount, bool hiddenRefresh = false)
        {
            btnRefreshDevices.Hidden = hiddenRefresh;

            if (_isShowContentView)
            {
                this.lblTitle.Hidden = true;
                btnBack.Hidden = deviceCount <= 1;
                this.btnSelectedDevice.Hidden = false;
                this.btnSelectedDevice.ShowRightImage = deviceCount > 1;
                this.btnSelectedDevice.ShowImage = deviceCount == 0 ? false : true;
                if (deviceCount == 0)
                {
                    this.btnSelectedDevice.Title = "Common_CallLog".LocalString();
                }
                else if (deviceCount == 1)
                {
                    btnSelectedDevice.Title = _dsDevices.Items[0].Name;                    
                } 
            }
            else
            {
                lblTitle.Hidden = false;
                btnBack.Hidden = true;
                btnSelectedDevice.Hidden = true;
            }
        }
        #endregion

        #region 窗体状态
        public void Deactivate(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// Shows the device passed in by the caller through the same path as a row click.
        /// </summary>
        public void Load(ICWindowEventArgs e)
        {
            this.selectedDevice(e.Device);
        }

        public void AddOwner(ICWindowEventArgs e)
        {
        }

        /// <summary>
        /// Runs on activation. After the first activation, a current device that has left the list
        /// is dropped. With no current device, a single device is opened directly, several devices
        /// show the selection list, and none shows the no-device guide. An empty list or a device
        /// that needs an update gets its own guide.
        /// </summary>
        public void Active(ICWindowEventArgs e)
        {
            #region 更新推送失败的视图

            if (ShowPushFailedView)
            {
                // Keeps the push-failed view as wide as the left pane of the split view.
                AppDelegate.Share.MCController.SendAction("resizePushFailedView", (float)this.contactSplitView.Subviews[0].Frame.Width);
            }

            #endregion

            AirDevice currDev = this.CurrentDevice;
            refreshCursor();

            this.clearTipCountOfCall(currDev);
            if (false == this._isFirstLoad)
            {
                if (currDev != null)
                {
                    // Device IDs are compared as strings; a device that is still present keeps its
                    // cached view.
                    if (_dsDevices.Items.Any(a => string.Compare(a.DeviceID, currDev.DeviceID) == 0) == false)
                    {
                        this.CurrentDevice = null;
                        currDev = null;
                    }
                }

            }
            else
            {
                this._isFirstLoad = false;
            }

            if (_dsDevices != null && currDev == null)
            {
                if (_dsDevices.Count == 1)
                {
                    selectedDevice(_dsDevices.Items[0]);                    
                }
                else if (_dsDevices.Count > 1)
                {
                    DisplayStatus = DisplayStatusEnum.SelectDevice;
                }
                else
                {
                    DisplayStatus = DisplayStatusEnum.NoExistsDevice;
                }
            } 
            else if (_dsDevices == null || _dsDevices.Count == 0)
            {
                DisplayStatus = DisplayStatusEnum.NoExistsDevice;
            }
            else if (currDev != null && AirHelper.IsGarroVik2x(currDev))
            {
                DisplayStatus = DisplayStatusEnum.UpdateDevice;
             } 

        }

        /// <summary>
        /// Null-tolerant; used wherever a device is shown so that its call badge is cleared.
        /// </summary>
        private void clearTipCountOfCall(AirDevice dev)
        {
            if (dev != null)
            {
                dev.TipCountOfCall = 0;
            }
        }
        #endregion

        #region 控件处理
        /// <summary>
        /// Fixed icons for the header buttons. CurrentDevice and deviceStatusChangedCallback later
        /// replace the selector image with the device status icon.
        /// </summary>
        private void initControlImages()
        {
            btnBack.Image = CommonSetting.GoBackIcon;
            btnRefreshDevices.Image = CommonSetting.RefreshIcon;
            btnSelectedDevice.Image = ResourcesHelper.GetImage("iphone-small.png");
            btnSelectedDevice.RightImage = CommonSetting.CombinDownIcon;
        }

        /// <summary>
        /// Creates the device data source and wires both tables. Device clicks arrive through the
        /// delegate and through ShouldSelectRowEvent; call rows are built by the two delegate
        /// callbacks below. Scrolling raises LoadNewData for paging, and both placeholder images
        /// share one button handler. Ends by showing the device selection state.
        /// </summary>
        private void initControls()
        {
            using (new NSAutoreleasePool())
            {
                //初始化tbvDevices
                this._dsDevices = new TBTableViewDataSourceForDevices("CallRecordController", this.tbvDevices);

                TBTableView tbtvDevices = tbvDevices as TBTableView;
                var del = new tbTableViewDelegateForDevicesEx(tbvDevices, new EventHandler<ShouldSelectRowEventArg>(tbvDevices_SelectionDidChange));

                tbtvDevices.Delegate = del;
                tbtvDevices.AllowsEmptySelection = false;
                tbtvDevices.RowHeight = 48.0f;
                // Both routes call the same handler. The second call finds the device already
                // current in selectedDevice and returns after clearing its badge.
                tbtvDevices.ShouldSelectRowEvent += new EventHandler<ShouldSelectRowEventArg>(tbvDevices_SelectionDidChange);

                //初始化 call tbv
                TBTableView call_tbv = tbvCallRecord as TBTableView;
                var tbTvDelegate = new tbTableViewDelegate(tbvCallRecord, new EventHandler<ShouldSelectRowEventArg>(tbvCallRecord_SelectionDidChange));
                tbTvDelegate.GetCoreGetRowView += new GetCoreGetRowViewHandler(callDelegate_GetCoreGetRowView);
                tbTvDelegate.GetTableCellViewForItem += new GetTableCellViewForItemHandler(callDelegate_GetTableCellViewForItem);

                call_tbv.Delegate = tbTvDelegate;
                call_tbv.LoadNewData += new EventHandler(LoadNewData);
                call_tbv.HoverIdentifiers.Add("delete", TableRowMouseHoverEnum.MustHide);
                // Hover rules for the "delete" and "time" subviews that
                // callDelegate_GetTableCellViewForItem sets up in the name column.
                call_tbv.HoverIdentifiers.Add("time", TableRowMouseHoverEnum.MustShow);

                ((tbDrawItemsImage)this.imgNoRecord).ButtonClick += new EventHandler(imgNoRecord_ButtonClick);
                ((tbDrawItemsImage)this.imgError).ButtonClick += new EventHandler(imgNoRecord_ButtonClick);

                ((tbSpecialButton)this.btnAllRecord).SetStyle(ResourcesHelper.GetImage("bg_round.png"), true, true, "12,8,12,8", false, false, ThemeColor.White, ThemeColor.Gray, ThemeColor.Black, true);
                ((tbSpecialButton)this.btnMissedRecord).SetStyle(ResourcesHelper.GetImage("bg_round.png"), false, true, "12,8,12,8", false, false, ThemeColor.White, ThemeColor.Gray, ThemeColor.Black, true);

                ((tbButton)this.btnRefreshDevices).AllowHandCursor = true;
                ((tbButton)this.btnRefreshDevices).IsSpecialButton = true;
                ((tbButton)this.btnRefreshDevices).SetAnimation(ThemeColor.Black, 0.0f, 1f, 6f, 320f, true);
                this.btnSelectedDevice.AllowHandCursor = true;

                ((WhiteView)this.viewTitle).LineColor = ThemeColor.LineColor;
                ((WhiteView)this.viewTitle).DrawLineBorder = DrawLineBorder_Enum.Bottom;
                ((WhiteView)this.viewTitle).BackgroundColor = ThemeColor.BackgroundColor;

                ((WhiteView)this.viewBack).LineColor = ThemeColor.LineColor;
                ((WhiteView)this.viewBack).DrawLineBorder = DrawLineBorder_Enum.Bottom;
                ((WhiteView)this.viewBack).BackgroundColor = ThemeColor.BackgroundColor;

                ((WhiteView)this.viewCallRecord).BackgroundColor = ThemeColor.BackgroundColor;

                ((WhiteView)this.viewLoadding).BackgroundColor = ThemeColor.BackgroundColor;
                ((WhiteView)this.viewLoadding).DrawLineBorder = DrawLineBorder_Enum.Top;

                this.lblLoadding.TextColor = ThemeColor.Black;
                this.lblTitle.TextColor = ThemeColor.Black;

                // SelectDevice clears CurrentDevice and slides back to the device list, which
                // needs _dsDevices created above.
                this.DisplayStatus = DisplayStatusEnum.SelectDevice;
            }
        }

        /// <summary>
        /// Loads CallLog.html and connects the page's callbacks. The SMS and dial requests report
        /// an event through TDConnector and then hand the current device and number to
        /// MCController.
        /// </summary>
        private void initWebView()
        {
            try
            {
                this.contactWebView.LoadRequest(ResourcesHelper.GetHtmlResource("CallLog.html"));

                // Removing before adding leaves the page-loaded handler registered once even if
                // this runs again. The SMS and dial lambdas below are added without removal.
                this.contactWebView.TriggerPageLoadedEventHandler -= TriggerPageLoaded;
                this.contactWebView.TriggerPageLoadedEventHandler += new TriggerPageLoadedDelegate(TriggerPageLoaded);

                this.contactWebView.TriggerSMSEventHandler += new TriggerSMSDelegate((args) =>
                {
                    string phonenumber = args;

                    TDConnector.Shares.Collect(this.CurrentDevice, AirModelKey.CallHistory,
                        AirModelKey.NewSMSFromCallHistory, "", FunctionSucceed.None);

                    (this._mcController as MCController).SendMessageFromContact(this.CurrentDevice, phonenumber);
                });

                this.contactWebView.TriggerDialEventHandler += new TriggerDialDelegate((args) =>
                {
                    TDConnector.Shares.Collect(this.CurrentDevice, AirModelKey.CallHistory,
                        AirModelKey.DialFromCallHistory, "", FunctionSucceed.None);
                    string number = args;
                    (this._mcController as MCController).DialCall(this.CurrentDevice, number);
                });
            }
            catch (Exception e)
            {
                Log.Warning(e, "CallRecord.initWebView");	
            }
        }

		/// <summary>
		/// When the CallLog page reports it has loaded and is not yet initialized (module name
		/// compared ignoring case), it sends Common_initEnv with the language, device count and web
		/// view height, for example {"lang":..., "deviceCount":2, "height":480.0}.
		/// </summary>
		private void TriggerPageLoaded (PageLoadedEventArgs args)
		{
			try
			{
				if (string.Compare (args.Module, "CallLog", true) == 0 && !args.IsInit) {
					//初始化页面环境
					JObject jInit = new JObject ();
					jInit.Add ("lang", AirConfig.Share.CLanguageName);
					jInit.Add ("deviceCount", _socket.DeviceCount);
					jInit.Add ("height",(float)this.contactWebView.Frame.Height);
					this.webContactCallWebScript ("Common_initEnv", jInit.ToString ());
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex, "FileTransController.TriggerPageLoaded");
			}
		}

        /// <summary>
        /// Shared by both placeholder images; the clicked DrawControl's ButtonKey selects the
        /// action. "reload" starts a first-page load of the current filter for the current device,
        /// and unknown keys do nothing.
        /// </summary>
        void imgNoRecord_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                string key = (sender as DrawControl).ButtonKey;
                switch (key)
                {
                    case "howto":
                        {
                            AppDelegate.Share.ShowUpdateDeviceGuid();
                            break;
                        }
                    
                    case "reload":
                        {
                            this.loadCallLog(this.CurrentDevice, 0, _cntPgCount, _intCallLogType);
                            break;
                        }
                        
                    case "bindingdevice":
                        {
                            AppDelegate.Share.ShowBindDeviceGuid(AirModelKey.CallHistory);
                            break;
                        }
                    case "gotohelp":
                        {
                            AirHelper.OpenUrl(AirSetting.UrlDevice6xAuthorizeHelp,false);
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"CallRecord.imgNoRecord_ButtonClick");
            }
        }

        /// <summary>
        /// Raised by the call table when more rows are wanted. It loads the next page only when the
        /// cached history is idle and its reported total exceeds the cached items by more than one.
        /// For example, Count 120 with 50 items loads from offset 50, while Count 51 with 50 items
        /// does not.
        /// </summary>
        private void LoadNewData(object sender, EventArgs e)
        {
            if (tbvDevices.DataSource == null)
            {
                return;
            }
            AirDevice dev = this.CurrentDevice;

            if (dev == null)
                return;

            CallHistory<CallInfo> history = null;
            string strkey = this.getDeviceKey(dev, this._intCallLogType);

            this._dictHistory.TryGetValue(strkey, out history);

            if (history != null && !history.IsLoading && history.Count > history.Items.Count + 1)
                loadCallLog(dev, history.Items.Count, _cntPgCount, _intCallLogType);
        }

        /// <summary>
        /// Builds the cache key as "DeviceID_type", for example "abc_103". A null device gives just
        /// the type, such as "100". Including the type keeps the two filters in separate caches.
        /// </summary>
        private string getDeviceKey(AirDevice dev, int callType)
        {
            if (dev == null)
            {
                return callType.ToString();
            }
            return dev.DeviceID + "_" + callType;
        }

        /// <summary>
        /// Shows or hides the loading strip at the bottom of the record pane and starts or stops
        /// its spinner. While shown, the record list starts above the strip and is shorter by its
        /// height. With the title bar at y 460 and a strip 30 high, the list is 430 high at y 30.
        /// </summary>
        private void setviewLoaddingState(bool hidden)
        {
            if (hidden)
                this.syncLoadding.StopAnimation(null);
            else
                this.syncLoadding.StartAnimation(this);

            this.viewLoadding.Hidden = hidden;
            CGRect vFrame = this.viewTitle.Superview.Frame;
            if (hidden)
            {
                viewTitle.SetFrameSize(new CGSize(vFrame.Width, viewTitle.Frame.Height));
                viewTitle.SetFrameOrigin(new CGPoint(0, vFrame.Height - viewTitle.Frame.Height));
                scrViewCallRecord.SetFrameSize(new CGSize(vFrame.Width, viewTitle.Frame.Y));
                scrViewCallRecord.SetFrameOrigin(new CGPoint(0, 0));
            }
            else
            {
                viewTitle.SetFrameSize(new CGSize(vFrame.Width, viewTitle.Frame.Height));
                viewTitle.SetFrameOrigin(new CGPoint(0, vFrame.Height - viewTitle.Frame.Height));
                scrViewCallRecord.SetFrameSize(new CGSize(vFrame.Width, viewTitle.Frame.Y - viewLoadding.Frame.Height));
                scrViewCallRecord.SetFrameOrigin(new CGPoint(0, viewLoadding.Frame.Height));
            }

        }

        /// <summary>
        /// Loads one page for a device and filter: offset 0 replaces the cache, any other offset
        /// appends to it. It makes the device current, sets Loading or RepeatLoad, and starts a
        /// worker. A null device is only logged.
        /// </summary>
        private void loadCallLog(AirDevice dev, int offset, int pgCount, int logType)
        {
            if (dev == null)
            {
                Log.Information("CallRecordController.loadCallLog -> dev == null");
                return;
            }

            try
            {
                string strkey = getDeviceKey(dev, logType);
                CallHistory<CallInfo> history;
                CallLog calllog = null;
                bool blncontinueload = offset != 0;


                this.CurrentDevice = dev;
                clearTipCountOfCall(dev);

                if (blncontinueload)
                {
                    this.DisplayStatus = DisplayStatusEnum.RepeatLoad;
                }
                else
                {
                    // A fresh load empties the table before the Loading state is drawn, so rows of
                    // another device or filter are not shown meanwhile.
                    this.settbvCallRecordEmptyDataSource();
                    DisplayStatus = DisplayStatusEnum.Loading;
                }

                this._dictHistory.TryGetValue(strkey, out history);
                if (history == null)
                {
                    history = new CallHistory<CallInfo>(strkey, 0);
                    this._dictHistory.Add(strkey, history);
                }
                else if (!blncontinueload && !history.IsLoading)
                {
                    // For a fresh load with nothing running, the existing history is cleared and
                    // reused rather than replaced, so its entry in the dictionary stays the same
                    // object.
                    history.Clear();
                }

                // Returns when this key already has a fetch in flight. By this point the status
                // has been switched and the cached items are left to the running fetch, so the
                // new request reuses the running one and does not start a second fetch.
                if (history.IsLoading)
                {
                    return;
                }

                if (offset == 0)
                {
                    // Offset 0 discards the cached items, so the first page replaces them.
                    history.Items.Clear();
                }
                // Set before the worker starts, so LoadNewData, selectedDevice, CallLogType and
                // loadLatelyRecord see the fetch in flight.
                history.IsLoading = true;

                BackgroundWorker bw = new BackgroundWorker();

                // Only the socket call runs on the worker thread; the cache and UI are changed in
                // the completion handler.
                bw.DoWork += (s, e1) =>
                {
                    e1.Result = _socket.GetCalllog(dev, offset, pgCount, logType);
                };

                // BackgroundWorker raises this through the synchronization context captured by
                // RunWorkerAsync. The result is always cached, but the UI is updated only if the
                // request's key still equals the key of the current device and current filter. For
                // example, a fetch for "abc_100" that finishes after a switch to missed calls
                // ("abc_103") leaves the table alone.
                bw.RunWorkerCompleted += (s, e1) =>
                {
                    try
                    {
                        ExecuteResult result = null;
                        bool isCurrentDevice = false;

                        history.IsLoading = false;
                        this.setviewLoaddingState(true);

                        if (e1.Result != null)
                        {
                            result = e1.Result as ExecuteResult;
                        }

                        AirDevice currDev = CurrentDevice;
                        if (currDev != null)
                        {
                            string strcurrkey = this.getDeviceKey(currDev, this._intCallLogType);
                            isCurrentDevice = string.Compare(strkey, strcurrkey, true) == 0;
                        }

                        
                        if (result.NoError)
                        {
                            calllog = result.Value as CallLog;
                            if (calllog != null && calllog.Count != 0)
                            {
                                foreach (CallInfo cInfo in calllog.CallInfos)
                                {
                                    // Photos already held by the socket, keyed by device ID plus
                                    // phone number, are attached only when they decode to a valid
                                    // image.
                                    if (cInfo.HasPhoto)
                                    {
                                        string pKey = dev.DeviceID + cInfo.PhoneNumber;
                                        NSData photoNSData = _socket.GetPersonPhotoData(pKey);
                                        if (photoNSData != null && !photoNSData.ToImage("loadCallLog").Invalid())
                                        {
                                            cInfo.Photo = photoNSData.ToImage("loadCallLog");
                                        }
                                    }
                                }

                                if (calllog.CallInfos.Count > 0)
                                {
                                    history.Items.AddRange(calllog.CallInfos.ToArray());
                                }

                                // Count holds the total the device reports, not the number cached;
                                // LoadNewData compares the two to decide whether more pages exist.
                                history.Count = calllog.Count;

                                if (isCurrentDevice)
                                {
                                    // The selected row is read before the reload and selected
                                    // again after a next-page load, so paging keeps the user's
                                    // selection.
                                    var row = this.tbvCallRecord.SelectedRow;
                                    this.settbvCallRecordDataSource(history.Items);

                                    if (blncontinueload && row != -1)
                                    {
                                        this.tbvCallRecord.ScrollRowToVisible(row);
                                        (this.tbvCallRecord.Delegate as tbTableViewDelegate).OnSelectRow((int)row);
                                    }
                                }


                            }
                            // Runs even when the page was empty, so a first load with no calls
                            // ends in NoRecord.
                            if (isCurrentDevice)
                            {
                                this.setViewRecordState(history.Items.Count, blncontinueload);
                            }
                        }
                        else if (isCurrentDevice)
                        {
                            // On failure, cached items stay on screen. Otherwise result code 9 or
                            // 200 maps to NoRecord, 7 to NoPermission, 8 to NotRemoteAccess and
                            // any other code to LoadFail.
                            if (history.Items.Count > 0)
                            {
                                this.settbvCallRecordDataSource(history.Items); 
                            }
                            else if (result.Code == 9 || result.Code==200)
                            {
                                DisplayStatus = DisplayStatusEnum.NoRecord;
                            }
                            else if (result.Code == 7)
                            {
                                DisplayStatus = DisplayStatusEnum.NoPermission;
                            }
                            else if (result.Code == 8)
                            {
                                DisplayStatus = DisplayStatusEnum.NotRemoteAccess;
                            }
                            else
                            {
                                DisplayStatus = DisplayStatusEnum.LoadFail;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "CallRecordController.loadCallLog");
                    }

                };
                bw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.loadCallLog");
            }
        }

        /// <summary>
        /// Binds the table to a new call-log data source over the given list. The reload runs
        /// inside the data source's BeginUpdate callback, and the call table's selection handler
        /// returns early while the source reports InUpdating.
        /// </summary>
        private void settbvCallRecordDataSource(List<CallInfo> items)
        {
            TBTableViewDataSourceForCallLog ds = new TBTableViewDataSourceForCallLog(items, true);

            ds.BeginUpdate(()=> {
                ((TBTableView)tbvCallRecord).Reload(ds);
            });
            
        }

        /// <summary>
        /// Used before a first-page load and for the Initial state; a failure is only logged.
        /// </summary>
        private void settbvCallRecordEmptyDataSource()
        {
            try
            {
                ((TBTableView)tbvCallRecord).Reload(new TBTableViewDataSourceForCallLog(new List<CallInfo>()));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.settbvCallRecordEmptyDataSource");
            }
        }

        /// <summary>
        /// The UI side of DisplayStatus. The web view is visible only in DisplayRecord; during
        /// RepeatLoad the selected row decides. The states in imgIsError show the error image and
        /// hide the record list, while SelectDevice leaves both untouched. Both placeholders are
        /// reset and refilled for the new state, then redrawn with their cursors rebound.
        /// </summary>
        private void setDisplayStatus(DisplayStatusEnum value)
        {
            try
            {
                using (new NSAutoreleasePool ())
                {
                    if (value != DisplayStatusEnum.RepeatLoad)
                    {

                        this.contactWebView.Hidden = (value != DisplayStatusEnum.DisplayRecord);
                        this.viewNoRecord.Hidden = value == DisplayStatusEnum.DisplayRecord;
                    }
                    else
                    {
                        this.contactWebView.Hidden = tbvCallRecord.SelectedRow == -1;
                        this.viewNoRecord.Hidden = tbvCallRecord.SelectedRow != -1;
                    }

                    bool imgIsError = (value == DisplayStatusEnum.NoRecord
                        || value == DisplayStatusEnum.LoadFail
                        || value == DisplayStatusEnum.Loading
                        || value == DisplayStatusEnum.NoExistsDevice
                        || value == DisplayStatusEnum.NoPermission
                        || value == DisplayStatusEnum.IsiOSDevice
                        || value == DisplayStatusEnum.Authorized
                        || value == DisplayStatusEnum.NotRemoteAccess);

                    
                    bool isShowNoCallLogRe = false;
                    if (value != DisplayStatusEnum.SelectDevice)
                    {
                        this.imgError.Hidden = !imgIsError;
                        this.scrViewCallRecord.Hidden = imgIsError;
                        ((tbDrawItemsImage)imgError).Reset();
                    }

                    // isDisplayState reads the field the setter has just stored, so the title bar
                    // follows the new state.
                    this.viewTitle.Hidden = !isDisplayState;

                    ((tbDrawItemsImage)this.imgNoRecord).Reset();
                    switch (value)
                    {
                        case DisplayStatusEnum.NotRemoteAccess:
                            {
                                // Content mode is forced so the access guide is visible even if
                                // the device list was showing.
                                this.isShowContentView = true;
                                WinHelper.SetDeviceNoRemoteAccess(this.imgError.ToObject<tbDrawItemsImage>(), 
                                    "CallLog_No_Permission".LocalString(), "locked-icon", 
                                    this.imgNoRecord.ToObject<tbDrawItemsImage>(), 
                                    "Common_DeviceRemoteAuthorizeClosed_Title".LocalString(),
                                    "Call_OpenAccess_Prompt".LocalString(), "pc_contacts_author", false,"");
                                break;
                            }
                        case DisplayStatusEnum.IsiOSDevice:
                            {
                                isShowContentView = true;
                                btnRefreshDevices.Hidden = true;
                                WinHelper.SetBindDeviceGuid((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "CallLog_UnboundedDevice_Tip", "no_device_call.png", true,
                                    AirSocket.Shares.IsExistsAndroidDevice, "Common_CallLog", "no-call-log.png", "no_device_icon.png",
                                    "Common_NotSupport_iOS");
                                break;
                            }
                        case DisplayStatusEnum.NoExistsDevice:
                            {
                                isShowContentView = true;
                                // Clearing CurrentDevice also resets the selector button to the
                                // generic title.
                                CurrentDevice = null;

                                WinHelper.SetBindDeviceGuid((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "CallLog_UnboundedDevice_Tip", "no_device_call.png", false,
                                    false, "", "", "no_device_icon.png", "Common_NotSupport_iOS");
                                break;
                            }
                        case DisplayStatusEnum.Authorized:
                            {
                               
                                // When missed calls are shown and the all-calls cache for this
                                // device reports entries, the access problem is clearly not
                                // general, so the no-record guide is shown instead of the
                                // authorization guide.
                                if (this.CallLogType == _cntMissCalllogType)
                                {
                                    if (this._currDevice != null)
                                    {
                                        CallHistory<CallInfo> history = null;
                                        string strkey = getDeviceKey(this._currDevice, _cntAllCalllogType);
                                        this._dictHistory.TryGetValue(strkey, out history);
                                        if (history != null)
                                        {
                                            isShowNoCallLogRe = history.Count > 0;
                                        }
                                    } 
                                }


                                if (isShowNoCallLogRe)
                                {
                                    WinHelper.SetNotCallLogGuid((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "CallLog_No_Record");
                                }
                                else
                                {
                                    WinHelper.SetAuthorizedGuidFor6x((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "CallLog_No_Permission");
                                }
                                
                                break;
                            }
                        case DisplayStatusEnum.NoPermission:
                            {
                                WinHelper.SetAuthorizedGuidFor6x((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "CallLog_No_Permission");
                                break;
                            }
                        case DisplayStatusEnum.Initial:
                            {
                                // Clears the detail page, empties the table and hides the loading
                                // strip. Device and filter changes pass through this state before
                                // their cache or load decides the next one.
                                this.showCallLog(null);
                                this.settbvCallRecordEmptyDataSource();
                                this.setviewLoaddingState(true);

                                break;
                            }
                        case DisplayStatusEnum.LoadFail:
                            {
                                WinHelper.SetLoadFailGuid((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "Common_CallLog", "no-call-log.png", 210f);
                                break;
                            }
                        case DisplayStatusEnum.UpdateDevice:
                            {
                                WinHelper.SetUpdateDeviceGuid((tbDrawItemsImage)imgNoRecord);
                                break;
                            }
                        case DisplayStatusEnum.FirstLoad:
                        case DisplayStatusEnum.SelectDevice:
                            {
                                // Both states return to the device list. The header is redrawn
                                // before the pane slides.
                                CurrentDevice = null;
                                this.setviewBackState(_dsDevices.Count); // 必须先调这个方法，可以判断出 callsideview的大小
                                isShowContentView = false;

                                WinHelper.SetSelectDeviceGuid((tbDrawItemsImage)imgNoRecord);
                                break;
                            }
                        case DisplayStatusEnum.RepeatLoad:
                            {
                                // Keeps the current rows and shows the loading strip. The
                                // selection prompt is added only when no call is selected.
                                this.setviewLoaddingState(false);
                                if (this.tbvCallRecord.SelectedRow == -1)
                                {
                                    ((tbDrawItemsImage)this.imgNoRecord).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-call-log.png") });
                                    ((tbDrawItemsImage)this.imgNoRecord).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("CallLog_Select"), TextFont = ThemeFont.SystemFontRegular });
                                }
                                break;
                            }
                        case DisplayStatusEnum.Loading:
                            {
                                // The strip is hidden because the error image shows the loading
                                // guide over the whole pane.
                                this.setviewLoaddingState(true);
                                ((tbDrawItemsImage)imgNoRecord).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-call-log.png") });
                                ((tbDrawItemsImage)imgNoRecord).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("Common_CallLog"), TextFont = ThemeFont.SystemFontRegular });
                                WinHelper.SetLoaddingGuid(imgError as tbDrawItemsImage);
                                break;
                            }
                        case DisplayStatusEnum.NoRecord:
                            {
                                // Uses the same all-calls check as Authorized, with the opposite
                                // wording: if the unfiltered list has entries, the missed-call
                                // filter is simply empty.
                                if (this.CallLogType == _cntMissCalllogType)
                                {
                                    if (this._currDevice != null)
                                    {
                                        CallHistory<CallInfo> history = null;
                                        string strkey = getDeviceKey(this._currDevice, _cntAllCalllogType);
                                        this._dictHistory.TryGetValue(strkey, out history);
                                        if (history != null)
                                        {
                                            isShowNoCallLogRe = history.Count > 0;
                                        }
                                    } 
                                }
                               
                                if (isShowNoCallLogRe)
                                {
                                    WinHelper.SetNotRecordGuid((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "CallLog_None", "Common_CallLog", "no-call-log.png");
                                }
                                else
                                {
                                    WinHelper.SetNotCallLogGuid((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "CallLog_No_Record");
                                }
                                break;
                            }
                        case DisplayStatusEnum.SelectRecord:
                            {
                                ((tbDrawItemsImage)imgNoRecord).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-call-log.png") });
                                ((tbDrawItemsImage)imgNoRecord).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("CallLog_Select"), TextFont = ThemeFont.SystemFontRegular });
                                break;
                            }
                        case DisplayStatusEnum.None:
                            {
                                ((tbDrawItemsImage)imgNoRecord).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-call-log.png") });
                                ((tbDrawItemsImage)imgNoRecord).DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("Common_CallLog"), TextFont = ThemeFont.SystemFontRegular });
                                break;
                            }
                    }

                    // Both images are marked for redraw because their draw items were replaced
                    // above.
                    imgNoRecord.NeedsDisplay = true;
                    imgError.NeedsDisplay = true;
                    ((tbDrawItemsImage)imgNoRecord).RebindCursor();
                    ((tbDrawItemsImage)imgError).RebindCursor();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.DisplayStatus");
            }
        }

        /// <summary>
        /// Every assignment runs setDisplayStatus, even when the value is unchanged, so assigning
        /// the same state redraws the placeholders.
        /// </summary>
        private DisplayStatusEnum DisplayStatus
        {
            get { return _displayStatus; }
            set
            {
                _displayStatus = value;
                setDisplayStatus(value);
            }
        }

        /// <summary>
        /// Picks the state after a load: a count of 0 gives NoRecord, no selected row gives
        /// SelectRecord, and a selected row gives DisplayRecord only when displayRecord is true.
        /// For example, 50 items with row 3 selected and displayRecord false give SelectRecord.
        /// </summary>
        private void setViewRecordState(int count, bool displayRecord)
        {
            if (count == 0)
            {
                DisplayStatus = DisplayStatusEnum.NoRecord;
                return;
            }

            if (tbvCallRecord.SelectedRow == -1)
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
        /// Shows the call at the newly selected row. It does nothing when the table has no data
        /// source, while the source is being reloaded, or when the selection is cleared (-1).
        /// </summary>
        private void tbvCallRecord_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            try
            {
                if (tbvCallRecord.DataSource == null)
                {
                    return;
                }

                TBTableViewDataSourceForCallLog ds = tbvCallRecord.DataSource as TBTableViewDataSourceForCallLog;
                if (ds.InUpdating)
                {
                    return;
                }

                if (e.NewSelectedRow != -1)
                {
                    CallInfo callInfo = ds.Items[(int)e.NewSelectedRow];

                    this.showCallLog(callInfo);
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbvCallRecord_SelectionDidChange");
            }
        }

        /// <summary>
        /// Opens a device. Its badge is cleared even when it is already current, and in that case
        /// nothing else happens. iOS devices get their guide, and devices needing an update get
        /// theirs. Otherwise the cache decides: a running fetch shows RepeatLoad or Loading, an
        /// empty idle cache starts a load, and cached items are shown with the selection prompt. A
        /// null dev throws on Equals, and the exception is only logged.
        /// </summary>
        private void selectedDevice(AirDevice dev)
        {
            try
            {
                AirDevice currDev = this.CurrentDevice;
                this.clearTipCountOfCall(dev);
                if (dev.Equals(currDev))
                {
                    return;
                }
                
                this.CurrentDevice = dev;

                if (dev.DeviceType == AirDeviceType.iOS)
                {
                    this.DisplayStatus = DisplayStatusEnum.IsiOSDevice;
                    return;
                }

                // Initial clears the previous device's detail and rows before the cache or load
                // decides the next state.
                this.DisplayStatus = DisplayStatusEnum.Initial;

                if (AirHelper.IsGarroVik2x(dev))
                {
                    this.DisplayStatus = DisplayStatusEnum.UpdateDevice;
                    return;
                }

                this.isShowContentView = true;

                string strkey = this.getDeviceKey(dev, this._intCallLogType);
                CallHistory<CallInfo> currHistory = null;
                this._dictHistory.TryGetValue(strkey, out currHistory);

                if (currHistory != null)
                {
                    if (currHistory.IsLoading)
                    {
                        if (currHistory.Count > 0)
                        {
                            DisplayStatus = DisplayStatusEnum.RepeatLoad;
                        }
                        else
                        {
                            DisplayStatus = DisplayStatusEnum.Loading;
                        }
                      
                    }
                    else
                    {
                        if (currHistory.Items.Count == 0)
                        {
                            this.loadCallLog(dev, 0, _cntPgCount, _intCallLogType);
                        }
                        else
                        {
                            
                            // With displayRecord false and a non-empty list this gives
                            // SelectRecord, or DisplayRecord is never reached; the user picks a
                            // call again after switching devices.
                            this.setViewRecordState(currHistory.Items.Count, false);
                        }
                    }

                    // Binds the table to the cached list in every cached case, including one whose
                    // fetch is still running.
                    this.settbvCallRecordDataSource(currHistory.Items);

                }
                else
                {
                    this.loadCallLog(dev, 0, _cntPgCount, _intCallLogType);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.selectedDevice");
            }
        }

        /// <summary>
        /// Device table handler. With judgeState true, clicks are ignored while a call-log state is
        /// shown, because the list is then slid away. Clicks are also ignored while the device data
        /// source is updating or when no row is selected; otherwise the row's device is opened.
        /// </summary>
        private void selectedDevice(object sender, ShouldSelectRowEventArg e, bool judgeState)
        {
            try
            {
                NSTableView table = sender as NSTableView;

                if (this.isDisplayState && judgeState)
                {
                    return;
                }

                if (this._dsDevices != null && this._dsDevices.InUpdating)
                {
                    return;
                }

                nint rowIndex = table.SelectedRow;
                if (rowIndex == -1)
                    return;

                AirDevice dev = this._dsDevices.Items[(int)rowIndex];

                this.selectedDevice (dev);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbvDevices_SelectionDidChange");
            }
		}

		/// <summary>
		/// Merges new calls at the top of an idle, non-empty cache without a full reload. It
		/// fetches the first pgCount rows of the current filter and inserts those whose Id is not
		/// cached yet. For example, cached ids [a,b,c] and fetched [x,y,a,b,c] insert x and y. The
		/// key is fixed at call time, and the table is refreshed only if the device is still
		/// current.
		/// </summary>
		void loadLatelyRecord (AirDevice dev, int pgCount)
		{
			string strkey = this.getDeviceKey(dev, _intCallLogType);
			CallHistory<CallInfo> history = null;
			this._dictHistory.TryGetValue(strkey, out history);

			if (history != null && !history.IsLoading && history.Items.Count > 0) {
				BackgroundWorker bw = new BackgroundWorker();
				bool isCurrentDevice = false;

				bw.DoWork += (s, e1) =>
				{
					e1.Result = _socket.GetCalllog(dev, 0, pgCount, _intCallLogType);
				};

				bw.RunWorkerCompleted += (sender, e) =>
				{
					try
					{
						if (e.Result != null) {
							AirDevice currDev = CurrentDevice;
							// Compares only the device, not the filter; the key captured above
							// still names the filter this merge was fetched for.
							isCurrentDevice = dev.Equals (currDev);
							ExecuteResult result = e.Result as ExecuteResult;
							if (result.Code == ResultCode.Success) {
								CallLog calllog = result.Value as CallLog;
								if (calllog != null && calllog.Count != 0) {
									this._dictHistory.TryGetValue (strkey, out history);
									// The Id set is built from the history looked up again at
									// completion, so items added by another load in the meantime
									// are also skipped.
									IEnumerable<string> notTheseID = history.Items.Select (f => f.Id);
									List<CallInfo> callInfoList = calllog.CallInfos.Where (a => !notTheseID.Contains (a.Id)).ToList ();
									if (callInfoList != null && callInfoList.Count > 0) {
										nint nRow = tbvCallRecord.SelectedRow;
										history.Items.InsertRange (0, callInfoList.ToArray ());
										if (isCurrentDevice) {
											this.settbvCallRecordDataSource (history.Items);
											// nRow was read before the reload. It is shifted by the
											// number of calls inserted at the top, so the same call
											// stays selected.
											if (nRow != -1) {
												((tbTableViewDelegate)this.tbvCallRecord.Delegate).OnSelectRow ((int)nRow + callInfoList.Count);
											}
										}
									}
								}
							}
						}

					}
					catch (Exception ex)
					{
						Log.Warning (ex, "loadLatelyRecord");
					}
				};
				bw.RunWorkerAsync ();
			}
		}

        /// <summary>
        /// Passes judgeState true, so device clicks are ignored while the call log is on screen.
        /// </summary>
        private void tbvDevices_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
        {
            selectedDevice(sender, e, true);
        }

        /// <summary>
        /// Row views are made with the call's Id as identifier, and a new TBTableRowView with that
        /// identifier is created when none is available. A row index above the item count returns
        /// null.
        /// </summary>
        private NSTableRowView callDelegate_GetCoreGetRowView(NSTableView tableView, int row)
        {
            NSView v = null;
            try
            {
                TBTableViewDataSourceForCallLog ds = tableView.DataSource as TBTableViewDataSourceForCallLog;

                if (row > ds.Items.Count)
                {
                    return null;
                }

                var id = ds.Items[row].Id;

                v = tableView.MakeView(id, tableView);
                if (v == null)
                {
                    v = new TBTableRowView{Identifier = id};
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.callDelegate_GetCoreGetRowView");
            }


            if (v != null) return v as TBTableRowView; // return the view 
            return null;
        }

        /// <summary>
        /// Applies a downloaded photo to every listed call from the same number within the table's
        /// row range. It stores the photo on the item and, when a row view exists for that row,
        /// replaces the "personimage" view inside its "name" subview with a round version. Rows
        /// without a row view are skipped and pick up item.Photo when next built.
        /// </summary>
        private void refreshPersonImage(List<CallInfo> items, string phoneNumber, NSImage imgPerson)
        {
            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    CallInfo info = items[i];

                    if (info.PhoneNumber.Compare(phoneNumber))
                    {
                        if (i < tbvCallRecord.RowCount)
                        {
                            info.Photo = imgPerson;

                            // 修改table的时候，可能会出现哪个标记已经不再有这一行数据的情况，这个时候不需要刷新tableview对应的这一行
                            NSTableRowView view = tbvCallRecord.MakeRowView(i, false);

                            if (view != null)
                            {
                                foreach (NSView s in view.Subviews)
                                {
                                    switch (s.Identifier)
                                    {
                                        case "name":
                                            {
                                                foreach (NSView sb in s.Subviews)
                                                {
                                                    switch (sb.Identifier)
                                                    {
                                                        case "personimage":
                                                            {
                                                                (sb as NSImageView).Image = imgPerson.GetRoundImage(false);
                                                                break;
                                                            }
                                                        default:
                                                            break;
                                                    }
                                                }
                                                break;
                                            }
                                        default:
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
                Log.Warning(ex, "refreshPersonImage");
            }
        }

        /// <summary>
        /// Builds cells of the "name" column; other columns get the view made for them without
        /// changes. The photo comes from item.Photo, then from the socket's cache, then from a
        /// background fetch started once per device and number. A fetch result is applied only if
        /// the same device is still current.
        /// </summary>
        private NSView callDelegate_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            NSTableCellView rowView = null;
            try
            {
                TBTableViewDataSourceForCallLog ds = tableView.DataSource as TBTableViewDataSourceForCallLog;
                if (row > ds.Items.Count)
                {
                    return null;
                }

                bool showValue = false;
                AirDevice currDev = this.CurrentDevice;
                CallInfo item = ds.Items[row];

                rowView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
                if (rowView != null && currDev != null)
                {
                    // Same key shape as the photo lookups in loadCallLog and as the keys of
                    // _dictLoadPersonImage: device ID directly followed by the number.
                    string strkey = currDev.DeviceID + item.PhoneNumber;
                    switch (tableColumn.Identifier)
                    {
                        case "name":
                            {
                                // The default icon is set first, because cells are reused and may
                                // still show another call's photo.
                                rowView.ImageView.Image = ResourcesHelper.GetImage("icon_person_40.png");
                                if (item.HasPhoto)
                                {
                                    if (!item.Photo.Invalid())
                                    {
                                        rowView.ImageView.Image = item.Photo.GetRoundImage(false);
                                    }
                                    else
                                    {
                                        NSData photoNSData = _socket.GetPersonPhotoData(strkey);
                                        if (photoNSData != null)
                                        {
                                            NSImage img = photoNSData.ToImage("callDelegate_GetTableCellViewForItem");
                                            if (!img.Invalid())
                                            {
                                                item.Photo = img;

                                                rowView.ImageView.Image = img.GetRoundImage(false);
                                                
                                            }

                                        }
                                        else
                                        {
                                            if (!_dictLoadPersonImage.ContainsKey(strkey))
                                            {
                                                BackgroundWorker bw = new BackgroundWorker();
                                                _dictLoadPersonImage.Add(strkey, bw);
                                                bw.DoWork += (sender, e) =>
                                                {
                                                    e.Result = _socket.GetPersonPhotoData(currDev, item.PhoneNumber);
                                                };

                                                bw.RunWorkerCompleted += (sender, e) =>
                                                {

                                                    try
                                                    {
                                                        _dictLoadPersonImage.Remove(strkey);
                                                        if (e.Result != null)
                                                        {
                                                            NSData data = e.Result as NSData;
                                                            AirDevice dev = CurrentDevice;

                                                            if (currDev.Equals(dev))
                                                            {
                                                                NSImage img = data.ToImage("callDelegate_GetTableCellViewForItem");

                                                                if (!img.Invalid())
                                                                {
                                                                    item.Photo = img;
                                                                    // Cells are reused, so the photo goes into this cell
                                                                    // only if it still shows the same row; other rows of
                                                                    // this number are handled by refreshPersonImage.
                                                                    if (tableView.RowForView(rowView) == row)
                                                                    {
                                                                        rowView.ImageView.Image = img.GetRoundImage(false);
                                                                    }



                                                                    refreshPersonImage(ds.Items, item.PhoneNumber, img);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex, "callDelegate_GetTableCellViewForItem");
                                                    }

                                                };

                                                bw.RunWorkerAsync();
                                            }
                                        }
                                    }
                                }
                                if (rowView.TextField != null)
                                {
                                    // Shows the name, then the number, and "Unknown" when both are
                                    // empty. A number starting with '-' or '*' always shows
                                    // "Unknown", even when a name exists.
                                    if (string.IsNullOrEmpty(item.Name) && string.IsNullOrEmpty(item.PhoneNumber))
                                    {
                                        rowView.TextField.StringValue = ResourcesHelper.GetString("Common_Unknown");
                                    }
                                    else if (!string.IsNullOrEmpty(item.Name))
                                    {
                                        rowView.TextField.StringValue = item.Name;
                                    }
                                    else
                                    {
                                        rowView.TextField.StringValue = item.PhoneNumber;
                                    }

                                    if (item.PhoneNumber.StartsWith("-") || item.PhoneNumber.StartsWith("*"))
                                    {
                                        rowView.TextField.StringValue = ResourcesHelper.GetString("Common_Unknown");
                                    }

                                    tbILabel textField = rowView.TextField.ToObject<tbILabel>();
                                    // Outgoing calls get the call_play image on the right;
                                    // incoming calls get no image; missed calls get coral text.
                                    // All use white text when selected.
                                    switch (item.CallType)
                                    {
                                        case CallType.OutCall:
                                            {
                                                textField.NormalImage = ResourcesHelper.GetImage("call_play.png");
                                                textField.SelectedImage = ResourcesHelper.GetImage("call_play.png");
                                                textField.ImagePosition = NSCellImagePosition.ImageRight;
                                                textField.NormalTextColor = ThemeColor.Black;
                                                textField.SelectedTextColor = ThemeColor.White;
                                                break;
                                            }
                                        case CallType.EnterCall:
                                            {
                                                textField.NormalImage = null;
                                                textField.SelectedImage = null;
                                                textField.ImagePosition = NSCellImagePosition.ImageRight;
                                                textField.NormalTextColor = ThemeColor.Black;
                                                textField.SelectedTextColor = ThemeColor.White;
                                                break;
                                            }
                                        case CallType.MissCall:
                                            {
                                                textField.NormalImage = null;
                                                textField.SelectedImage = null;
                                                textField.NormalTextColor = ThemeColor.CoralColor;
                                                textField.SelectedTextColor = ThemeColor.White;
                                                break;
                                            }
                                    }
                                }

                                foreach (NSView s in rowView.Subviews)
                                {
                                    switch (s.Identifier)
                                    {
                                        case "company":
                                            {
                                                // "Unknown" is shown only when both the name and the
                                                // remark are empty; otherwise the remark is shown,
                                                // which may be empty.
                                                if (item.Name.IsEmpty() && item.PhoneContact.Remark.IsEmpty())
                                                {
                                                    (s as NSTextField).StringValue = ResourcesHelper.GetString("Common_Unknown");
                                                }
                                                else
                                                {
                                                    (s as NSTextField).StringValue = item.PhoneContact.Remark;
                                                }
                                                (s as tbILabel).NormalTextColor = ThemeColor.Gray;
                                                (s as tbILabel).SelectedTextColor = ThemeColor.White;
                                                break;
                                            }
                                        case "time":
                                            {
                                                (s as NSTextField).StringValue = item.CallDate.FormatTime();
                                                (s as tbILabel).NormalTextColor = ThemeColor.Gray;
                                                (s as tbILabel).SelectedTextColor = ThemeColor.White;
                                                (s as tbILabel).Hidden = showValue;
                                                // showValue is false here, so the time label is
                                                // visible when the cell is built.
                                                break;
                                            }
                                        case "delete":
                                            {
                                                (s as tbIView).IsButton = true;
                                                (s as tbIView).NormalImage = ResourcesHelper.GetImage("deleteitem-unselected.png");
                                                (s as tbIView).SelectedImage = ResourcesHelper.GetImage("deleteitem-selected.png.png");
                                                (s as tbIView).Activated -= btnDelete_Activated;
                                                (s as tbIView).Activated += btnDelete_Activated;
                                                // The handler is removed and added again so that a
                                                // reused cell keeps exactly one subscription. The
                                                // delete button starts hidden.
                                                s.Hidden = true;
                                                break;
                                            }

                                        default:
                                            break;
                                    }
                                }
                                break;
                            }
                        default:
                            break;
                    }

                    // The cell is tagged with its column identifier after being filled.
                    rowView.Identifier = tableColumn.Identifier;
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.callDelegate_GetTableCellViewForItem");
            }

            return rowView;
        }

        /// <summary>
        /// Current device for all loads and displays. The setter also updates the selector button;
        /// null resets the title to the generic label and clears the tooltip but keeps the image.
        /// </summary>
        public AirDevice CurrentDevice
        {
            get { return _currDevice; }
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
                    btnSelectedDevice.Title = "Common_CallLog".LocalString();
                    btnSelectedDevice.ToolTip = "";
                }
            }
        }
        #endregion

        /// <summary>
        /// Deletes the call whose delete button was clicked after the user confirms. The row, item,
        /// device and cache key are captured before the alert. On confirmation the device call runs
        /// on a worker; on success the item is removed from the table list and from both filter
        /// caches, and the table is refreshed if the same key is still shown.
        /// </summary>
        private void btnDelete_Activated(object sender, EventArgs e)
        {
            try
            {
                nint row = tbvCallRecord.RowForView(sender as NSView);
                if (row != -1)
                {
                    TBTableViewDataSourceForCallLog ds = tbvCallRecord.DataSource as TBTableViewDataSourceForCallLog;
                    string strCurrKey = getDeviceKey(CurrentDevice, _intCallLogType);
                    AirDevice currdev = CurrentDevice;
                    CallInfo item = ds.Items[(int)row];

                    // The row and item have been read first; with no current device nothing is
                    // reported and no alert is shown.
                    if (currdev == null)
                    {
                        return;
                    }

                    TDConnector.Shares.Collect(currdev, AirModelKey.CallHistory, AirModelKey.DeleteCall, "", FunctionSucceed.None);

                    AirAlert alert = new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Common_Cancel"), ResourcesHelper.GetString("CallLog_Delete_Confirm"));
                    alert.Action = (code) =>
                    {
                        if (code == AirAlert.DefaultButton)
                        {
                            ThreadStart st = () =>
                            {
                                // Runs on a worker thread. The cached lists are changed on the
                                // main thread, and the table reload is posted back after that.
                                if (_socket.DeleteCalllog(currdev, item.Id))
                                {
                                    this.InvokeOnMainThread(() =>
                                    {
                                    CallHistory<CallInfo> dicStore = null;

                                    ds.Items.Remove(item);

                                    // 更新缓存数据
                                    _dictHistory.TryGetValue(strCurrKey, out dicStore);
                                    if (dicStore != null)
                                    {
                                        dicStore.Items.Remove(item);
                                        // Count goes down with the removal so LoadNewData's
                                        // comparison with the cached items stays correct.
                                        dicStore.Count--;
                                    }

                                    // The other filter's cache may hold the same call too. It is
                                    // found by Id, because that list holds its own CallInfo
                                    // objects.
                                    string strInverseKey = "";
                                    if (_intCallLogType == _cntMissCalllogType)
                                    {
                                        strInverseKey = this.getDeviceKey(currdev, _cntAllCalllogType);
                                    }
                                    else if (_intCallLogType == _cntAllCalllogType)
                                    {
                                        strInverseKey = this.getDeviceKey(currdev, _cntMissCalllogType);
                                    }

                                    dicStore = null;
                                    _dictHistory.TryGetValue(strInverseKey, out dicStore);
                                    if (dicStore != null)
                                    {
                                        CallInfo ci = dicStore.Items.Find(a => a.Id == item.Id);
                                        if (ci != null)
                                        {
                                            dicStore.Items.Remove(ci);
                                            dicStore.Count--;
                                        }
                                    }

                                    // The key is rebuilt from the current device and filter. If
                                    // the user moved elsewhere while the delete ran, the table is
                                    // not touched.
                                    strInverseKey = this.getDeviceKey(this.CurrentDevice, _intCallLogType);
                                    if (string.Compare(strInverseKey, strCurrKey, true) == 0)
                                    {
                                        this.BeginInvokeOnMainThread(() =>
                                        {
                                            ((TBTableView)this.tbvCallRecord).Reload();

                                            // Selects the row above the deleted one, or row 0. For
                                            // example, deleting row 9 of 10 leaves 9 items and
                                            // selects row 8; deleting row 0 selects the new row 0.
                                            if (row <= ds.Items.Count)
                                            {
                                                if (row > 0)
                                                {
                                                    row--;
                                                }
                                                this.tbvCallRecord.ScrollRowToVisible(row);
                                                (this.tbvCallRecord.Delegate as tbTableViewDelegate).OnSelectRow((int)row);
                                            }

                                            // When the last call is deleted, the detail page is
                                            // cleared and the NoRecord guide is shown.
                                            if (ds.Items.Count == 0)
                                            {
                                                this.showCallLog(null);
                                                this.DisplayStatus = DisplayStatusEnum.NoRecord;
                                            }
                                        });
                                    }
                                    });
                                }
                            };
                            ThreadManager.Shares.Start("CallRecordController.btnDelete_Activated", st);
                        }

                    };
                    _socket.ShowAlert(alert);

                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "CallRecordController.btnDelete_Activated");
            }
        }

        /// <summary>
        /// Connects the header buttons. It runs once from AwakeFromNib, and running it again would
        /// add the handlers twice.
        /// </summary>
        private void initControlActions()
        {
            btnAllRecord.Activated += btnAllRecord_Activated;
            btnMissedRecord.Activated += btnMissedRecord_Activated;
            btnBack.Activated += btnBack_Activated;
            btnSelectedDevice.Activated += btnSelectedDevice_Activated;
            btnRefreshDevices.Activated += btnRefreshDevices_Action;
        }

        /// <summary>
        /// Reports the click through TDConnector, then switches the filter. The CallLogType setter
        /// does nothing when the filter is already all calls.
        /// </summary>
        private void btnAllRecord_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(this.CurrentDevice, AirModelKey.CallHistory, AirModelKey.AllCalls, "", FunctionSucceed.None);
            CallLogType = _cntAllCalllogType;
            refreshCursor();
        }

        /// <summary>
        /// With a current device the button reloads its first page. Without one it refreshes the
        /// device list unless a refresh is already running. The Start and End events it raises
        /// drive the spinner in airSocket_CallBack, and the end event is raised on the main thread.
        /// </summary>
        private void btnRefreshDevices_Action(object sender, EventArgs e)
        {
            if (CurrentDevice != null)
            {
                loadCallLog(this.CurrentDevice, 0, _cntPgCount, this._intCallLogType);
                return;
            }

            if (_socket.IsRefreshDevices)
            {
                return;
            }

            _socket.OnCallBack(AirMsgType.StartRefreshDevices);
            _socket.RefreshDevicesThread((s1, e1) =>
            {
                this.BeginInvokeOnMainThread(() =>
                {
                    _socket.OnCallBack(AirMsgType.EndRefreshDevices);
                });
            }, true, true);
        }

        /// <summary>
        /// Opens the device menu only when the selector shows its arrow, a device is current and
        /// the socket reports more than one device. Choosing a menu entry calls selectedDevice.
        /// </summary>
        private void btnSelectedDevice_Activated(object sender, EventArgs e)
        {
            if (!btnSelectedDevice.ShowRightImage)
            {
                return;
            }

            if (_currDevice == null || _socket.DeviceCount <= 1)
            {
                return;
            }

            var menu = WinHelper.GetSelectDevicePopupMenu(_socket, this._currDevice,
                WinHelper.SelectDevicePopupMenuTypeEnum.Call, btnSelectedDevice, (s1, e1) =>
                {
                    this.selectedDevice(s1 as AirDevice);
                });
            // The menu anchor is 4 points below the back bar's origin, converted to window
            // coordinates and passed in a synthetic application-defined event.
            var vBounds = this.viewBack.Superview.ConvertPointToView(
                new CGPoint(viewBack.Frame.X, viewBack.Frame.Y - 4), null);
            NSEvent evt = NSEvent.OtherEvent(NSEventType.ApplicationDefined, vBounds, 0,
                0, viewBack.Window.WindowNumber, viewBack.Window.GraphicsContext,
                15, 0, 0);

            NSMenu.PopUpContextMenu(menu, evt, viewBack);
        }

        private void btnBack_Activated(object sender, EventArgs e)
        {
            // Returns to the device list and resets the device table.
            DisplayStatus = DisplayStatusEnum.SelectDevice;

            ((TBTableView)tbvDevices).Reset();
        }

        /// <summary>
        /// Switches between the all and missed filters. Nothing happens when the value is
        /// unchanged. Otherwise the detail and rows are cleared through Initial and the filter
        /// buttons are updated. With a current device, its cache for the new filter decides: a
        /// running fetch gives RepeatLoad or Loading, an empty idle cache loads, and cached items
        /// give SelectRecord.
        /// </summary>
        private int CallLogType
        {
            get { return _intCallLogType; }
            set
            {
                if (_intCallLogType != value)
                {
                    _intCallLogType = value;
                    DisplayStatus = DisplayStatusEnum.Initial;
                    ((tbSpecialButton)btnAllRecord).IsSelected = (value == _cntAllCalllogType);
                    ((tbSpecialButton)btnMissedRecord).IsSelected = (value == _cntMissCalllogType);

                    AirDevice currdev = CurrentDevice;
                    if (currdev == null)
                    {
                        return;
                    }

                    // Clears the badge of the current device before its cached view for the new
                    // filter is shown.
                    this.clearTipCountOfCall(currdev);

                    if (AirHelper.IsGarroVik2x(currdev))
                    {
                        DisplayStatus = DisplayStatusEnum.UpdateDevice;
                        return;
                    }

                    string strkey = this.getDeviceKey(currdev, value);
                    CallHistory<CallInfo> currHistory = null;
                    this._dictHistory.TryGetValue(strkey, out currHistory);

                    if (currHistory != null)
                    {
                        if (currHistory.IsLoading)
                        {
                            // Uses the cached item count, unlike selectedDevice, which checks the
                            // reported total.
                            if (currHistory.Items.Count > 0)
                            {
                                this.DisplayStatus = DisplayStatusEnum.RepeatLoad;
                            }
                            else
                            {
                                DisplayStatus = DisplayStatusEnum.Loading;
                            }

                        }
                        else 
                        {
                            if (currHistory.Items.Count == 0)
                            {
                                this.loadCallLog(currdev, 0, _cntPgCount, _intCallLogType);
                            }
                            else
                            {
                                DisplayStatus = DisplayStatusEnum.SelectRecord;
                            }
                        }
                        
                        // The table is bound only to a non-empty cache; otherwise it stays empty
                        // from the Initial state.
                        if (currHistory.Items.Count > 0)
                        {
                            this.settbvCallRecordDataSource(currHistory.Items);
                        }
                    }
                    else
                    {
                        this.loadCallLog(currdev, 0, _cntPgCount, _intCallLogType);
                    }
                }
            }
        }

        /// <summary>
        /// False when the main controller is not available yet.
        /// </summary>
        public bool ShowPushFailedView
        {
            get
            {
                return AppDelegate.Share.MCController != null && AppDelegate.Share.MCController.ShowPushFailedView;
            }
        }

        public NSWindow Window
        {
            // The window of the nib's root view.
            get { return View.Window; }
        }

        /// <summary>
        /// Reports the click, then switches to missed calls; refreshCursor runs after the
        /// placeholders have been redrawn for the new state.
        /// </summary>
        private void btnMissedRecord_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(this.CurrentDevice, AirModelKey.CallHistory, AirModelKey.MissedCalls, "", FunctionSucceed.None);
            CallLogType = _cntMissCalllogType;
            refreshCursor();
        }

        public void IDispose() { }
    }
}
