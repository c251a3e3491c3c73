/*
 * Shows the user's devices in one pane and, once a device is chosen, slides in a searchable
 * contact list grouped by pinyin; the selected contact's details are rendered in an embedded web
 * page. Socket callbacks and contact-load completions are moved onto the main thread before they
 * update the device table, the selected-device button or the display state. The private
 * DisplayStatus setter decides which of the web view, placeholder images, search box and filter
 * bar are visible, and it refills the placeholder drawings for each state. Contacts flow from a
 * per-device loader into settbvContactDataSource, which applies the phone-number filter, regroups
 * the list and swaps a new data source into the contact table. AwakeFromNib runs setup in a fixed
 * order and then calls Reload, which Active follows.
 */
using System;

using Foundation;
using AppKit;
using System.IO;

using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using CoreGraphics;
using ObjCRuntime;
using System.Text;
using System.Linq;
using Newtonsoft.Json;

namespace GarroVik
{
	[Register ("ContactRecordController")]
	public class ContactRecordController : NSViewController,ICWindow
	{
		/// <summary>
		/// Supplies the device list, device lookups and the callback event. Only the two-argument
		/// constructor sets it, and Reload and the cell delegate read it without a null check, so
		/// the controller is expected to be built through that constructor.
		/// </summary>
		AirSocket _socket=null;
		/// <summary>
		/// Owning window controller; the web page's SMS and dial requests are forwarded to it after
		/// a cast to MCController.
		/// </summary>
		NSWindowController _mcController;
		/// <summary>
		/// Last value passed to the DisplayStatus setter; isDisplayState, the network-lost callback
		/// and search all read it to decide whether an action applies.
		/// </summary>
		DisplayStatusEnum _displayStatus = DisplayStatusEnum.None;
		/// <summary>
		/// Device table source; initControls creates it, and Reload recreates it if it is missing.
		/// Its Count drives the header buttons and the one/many/none choice in Active.
		/// </summary>
		TBTableViewDataSourceForDevices _dsDevices;
		/// <summary>
		/// Backing field of CurrentDevice; socket events compare against it to decide whether the
		/// selected-device button must change.
		/// </summary>
		AirDevice _currDevice = null;
		/// <summary>
		/// Index into the '|'-separated Contact_Filter_Menu entries; value 1 keeps only contacts
		/// that have a phone number. Changes are persisted through FilterContactMode.
		/// </summary>
		int _intFilterMode;
		/// <summary>
		/// True while the contact panel is slid into view; written by the isShowContentView setter
		/// and read by setviewBackState to pick the header layout.
		/// </summary>
		bool _isShowContentView = false;
		bool _isWindowLoaded;

		[Outlet]
		NSButton btnBack { get; set; }

		[Outlet]
		NSButton btnFilterContact { get; set; }

		[Outlet]
		NSButton btnRefreshDevices { get; set; }

		[Outlet]
		NSButton btnSelectedDevice { get; set; }

		[Outlet]
		NSSplitView contactSplitView { get; set; }

		[Outlet]
		TBWebView contactWebView { get; set; }

		[Outlet]
		NSImageView imgError { get; set; }

		[Outlet]
		NSImageView imgNoRecord { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSScrollView scrViewContact { get; set; }

		[Outlet]
		NSScrollView scrViewDevices { get; set; }

		[Outlet]
		NSTableView tbvContact { get; set; }

		[Outlet]
		NSTableView tbvDevices { get; set; }

		[Outlet]
		NSSearchField txtSearch { get; set; }

		[Outlet]
		NSView viewBack { get; set; }

		[Outlet]
		WhiteView viewContact { get; set; }

		[Outlet]
		WhiteView viewFilterContact { get; set; }

		[Outlet]
		WhiteView viewNoRecord { get; set; }

		/// <summary>
		/// Disposes each outlet that is still set and nulls the property, so any later access sees
		/// null rather than a disposed native object.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (viewFilterContact != null) {
				viewFilterContact.Dispose ();
				viewFilterContact = null;
			}

			if (btnBack != null) {
				btnBack.Dispose ();
				btnBack = null;
			}

			if (btnFilterContact != null) {
				btnFilterContact.Dispose ();
				btnFilterContact = null;
			}

			if (btnRefreshDevices != null) {
				btnRefreshDevices.Dispose ();
				btnRefreshDevices = null;
			}

			if (btnSelectedDevice != null) {
				btnSelectedDevice.Dispose ();
				btnSelectedDevice = null;
			}

			if (contactSplitView != null) {
				contactSplitView.Dispose ();
				contactSplitView = null;
			}

			if (contactWebView != null) {
				contactWebView.Dispose ();
				contactWebView = null;
			}

			if (imgError != null) {
				imgError.Dispose ();
				imgError = null;
			}

			if (imgNoRecord != null) {
				imgNoRecord.Dispose ();
				imgNoRecord = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (scrViewContact != null) {
				scrViewContact.Dispose ();
				scrViewContact = null;
			}

			if (scrViewDevices != null) {
				scrViewDevices.Dispose ();
				scrViewDevices = null;
			}

			if (tbvContact != null) {
				tbvContact.Dispose ();
				tbvContact = null;
			}

			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}

			if (txtSearch != null) {
				txtSearch.Dispose ();
				txtSearch = null;
			}

			if (viewBack != null) {
				viewBack.Dispose ();
				viewBack = null;
			}

			if (viewContact != null) {
				viewContact.Dispose ();
				viewContact = null;
			}

			if (viewNoRecord != null) {
				viewNoRecord.Dispose ();
				viewNoRecord = null;
			}
		}

		/// <summary>
		/// Runtime constructor for an existing native object; it leaves _socket and _mcController
		/// unset.
		/// </summary>
		public ContactRecordController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		/// <summary>
		/// Constructor used when the controller is unarchived from a nib; like the handle
		/// constructor, it sets no socket.
		/// </summary>
		[Export ("initWithCoder:")]
		public ContactRecordController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Loads the "ContactRecord" nib from the main bundle and subscribes to the socket's
		/// callback. WhenClose removes the subscription, so the socket stops calling into a closed
		/// controller.
		/// </summary>
		public ContactRecordController (AirSocket socket,NSWindowController mc) : base ("ContactRecord",NSBundle.MainBundle)
		{
			_socket = socket;
			_mcController = mc;
			_socket.CallBack += airSocket_CallBack;
			Initialize ();
		}
		void Initialize()
		{
		}
		/// <summary>
		/// Callbacks raised off the main thread re-post themselves to the main thread and return,
		/// so the switch below only runs where AppKit controls may be touched. Any exception is
		/// logged and swallowed, so one bad event does not stop later ones.
		/// </summary>
		void airSocket_CallBack(object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					airSocket_CallBack (sender, e);
				});
				return;
			}
			try {
				switch (e.Type) {
				case AirMsgType.DeviceStatusChange:
					deviceStatusChangedCallback (e.Device);
					break;
				case AirMsgType.StartRefreshDevices:
					// If the refresh button does not convert to tbButton, the return leaves the
					// whole callback without starting an animation.
					tbButton btn1 = btnRefreshDevices.ToObject<tbButton> ();
					if (btn1 == null)
						return;
					btn1.StartAnimations ();
					break;
				case AirMsgType.EndRefreshDevices:
					tbButton btn2 = btnRefreshDevices.ToObject<tbButton> ();
					if (btn2 == null)
						return;
					btn2.StopAnimations (CommonSetting.RefreshIcon);
					break;
				case AirMsgType.DeviceNameChanged:
					// The title and tooltip change only when the renamed device is the one
					// currently shown; renames of other devices only refresh their table row.
					if (e.Device != null && e.Device.Equals (_currDevice) && btnSelectedDevice != null) {
						btnSelectedDevice.Title = e.Device.Name;
						btnSelectedDevice.ToolTip = e.Device.Name;
					}
					if (e.Device != null) {
						// Looks the renamed device up by ID and reloads just that row in column 0,
						// so the rest of the table keeps its state. When the device is not listed,
						// the index is -1 and nothing reloads.
						int idx=_dsDevices.FindIndex (aa => aa.DeviceID.Compare (e.Device.DeviceID));
						if (idx != -1) {
							tbvDevices.ReloadData (NSIndexSet.FromIndex (idx), NSIndexSet.FromIndex (0));
						}
					}
					break;
				case AirMsgType.NetworkDisconnected:
					// A lost connection only turns an in-progress load into a failure; content
					// that has already loaded stays on screen.
					if (_displayStatus == DisplayStatusEnum.Loading)
						DisplayStatus = DisplayStatusEnum.LoadFail;
					break;
				}
			} catch (Exception ex) {
				Log.Warning (ex, "NotifyRecord.airSocket_CallBack");
			}
		}
		#region ICWindow implement

		/// <summary>
		/// Exposes the controller's root view to the ICWindow host; the window, window-controller
		/// and view-controller members return null.
		/// </summary>
		public NSView View {
			get {
				return base.View;
			}
		}

		public NSWindowController WindowController {
			get {
				return null;
			}
		}


		public NSViewController ViewController {
			get {
				return null;
			}
		}

#endregion
		/// <summary>
		/// Sets up in a fixed order. Titles and images come first, then button actions.
		/// initControls creates _dsDevices and shows the device picker, and Reload then fills the
		/// device list. The autorelease pool releases temporary native objects created during
		/// setup.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			_isWindowLoaded = true;
			using (var pool = new NSAutoreleasePool ()) {
				InitControlTitles (ICWindowEventArgs.Empty);
				initControlsImage ();
				initControlsAction ();
				initControls ();
				Reload (ICWindowEventArgs.Empty);
			}
		}
		#region ICWindow Delegate
		/// <summary>
		/// Fills static texts from resources and casts the filter button to tbFlatButton to set its
		/// spacing; an outlet of another class would throw here.
		/// </summary>
		public void InitControlTitles(ICWindowEventArgs e)
		{
			using (var pool = new NSAutoreleasePool ()) {
				lblTitle.StringValue = ResourcesHelper.GetString ("Common_Contact");
				txtSearch.Cell.PlaceholderString = ResourcesHelper.GetString ("Contact_Search_Placeholder");
				btnFilterContact.Image = CommonSetting.CombinDownIcon;
				((tbFlatButton)btnFilterContact).TextInterval = 2;
				((tbFlatButton)btnFilterContact).ImageInterval = 2;
			}
		}
		/// <summary>
		/// 释放资源
		/// </summary>
		/// <param name="e">ICWindowEventArgs.</param>
		public void WhenClose(ICWindowEventArgs e)
		{
			// Unsubscribes before disposing the device items so that no callback can reach a
			// device that has been released. After the loop, the source is cleared.
			if (_socket != null)
				_socket.CallBack -= airSocket_CallBack;
			foreach (var aa in _dsDevices.Items) {
				aa.Dispose();
			}
			_dsDevices.Clear();
		}

		/// <summary>
		/// Sends the action.
		/// </summary>
		/// <param name="actionName">Action name.</param>
		/// <param name="args">Arguments.</param>
		public void SendAction(string actionName, params object[] args)
		{
		}
		#endregion

		/// <summary>
		/// Updates only the selected device's status icon. Events with no current device, a null
		/// device or a different ID are ignored. The main-thread check lets it be called directly
		/// from any thread.
		/// </summary>
		void deviceStatusChangedCallback (AirDevice e)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					deviceStatusChangedCallback (e);
				});
				return;
			}
			if (_currDevice != null && e != null) {
				if (_currDevice.DeviceID.Compare (e.DeviceID))
					if (btnSelectedDevice != null) {
						btnSelectedDevice.Image = e.StatusSmallIcon;
					}
			}
		}

		#region ICWindow Action
		/// <summary>
		/// Rebuilds the device list from the socket, or empties it when the socket is invalid, then
		/// refreshes the header. On activation, it skips Active when the current device still
		/// exists and a contact state is shown. Example: device A showing DisplayRecord keeps its
		/// view; if A is gone, Active runs and clears the selection.
		/// </summary>
		public void Reload (ICWindowEventArgs e)
		{
			if (_dsDevices == null)
				_dsDevices = new TBTableViewDataSourceForDevices ("ContactRecordController", tbvDevices);
			if (_dsDevices.TableView == null)
				_dsDevices.TableView = tbvDevices;
			if (_socket.Invalid ())
				_dsDevices.SetEmpty ();
			else
				_dsDevices.Reload (_socket.UserDevices);
			// The refresh button is hidden for a selected iOS device, because loadContacts stops
			// at the IsiOSDevice guide for such devices and there is nothing to reload.
			bool hiddenRefresh = CurrentDevice != null && CurrentDevice.DeviceType == AirDeviceType.iOS;
			setviewBackState (_dsDevices.Count, hiddenRefresh);
			if (e.IsActivated) {
				if (AirSocket.Shares.IsExistsDevice (CurrentDevice) && isDisplayState)
					return;
				Active (e);
			}
		}
		/// <summary>
		/// True for every state in which a device has been chosen and the contact panel is in use.
		/// Device-table selection changes are ignored while it is true, and Reload uses it to keep
		/// the current view.
		/// </summary>
		bool isDisplayState {
			get {
				return 
					_displayStatus == DisplayStatusEnum.DisplayRecord ||
					_displayStatus == DisplayStatusEnum.Loading ||
					_displayStatus == DisplayStatusEnum.SelectRecord ||
					_displayStatus == DisplayStatusEnum.NoRecord ||
					_displayStatus == DisplayStatusEnum.LoadFail ||
					_displayStatus == DisplayStatusEnum.QueryNoRecord;
			}
		}
		public string Url { get; set; }
		/// <summary>
		/// Identifier of the root view, used as this window's identity.
		/// </summary>
		public string Identify {
			get { return View.Identifier; }
		}

		public void Load(ICWindowEventArgs e)
		{
		}
		public void AddOwner(ICWindowEventArgs e)
		{
		}

		/// <summary>
		/// True until the first Active. Resize uses it for one-time split and origin setup, and
		/// Active uses it to load the detail page once.
		/// </summary>
		bool _isFirstLoad = true;
		/// <summary>
		/// Fits the split view to its superview and, on a first load, installs the divider limits
		/// and resize handler. Every call stretches the header and both panes to the pane width;
		/// inner origins are set only on a first load. padding lowers the header when the
		/// push-failed banner is shown. Example: pane height 600, header 40, padding 30 gives
		/// header y = 530.
		/// </summary>
		public void Resize(ICWindowEventArgs e)
		{
			try{
				if (View.Superview == null) {
					return;
				}
				e.Downward = ShowPushFailedView;
				var rect = View.Superview.Frame;
				int padding = e.Downward ? AirConfig.Share.MCPushFailedViewHeight : 0;
				contactSplitView.Frame = new CGRect (CGPoint.Empty, rect.Size);
				if (_isFirstLoad || e.IsFirstLoad) {
					// A new delegate and DidResize handler are created only when _isFirstLoad or
					// e.IsFirstLoad is set; later calls only resize.
					var spDelegate = new TBSplitViewDelegate ();
					contactSplitView.Delegate = spDelegate;
					//用进行水平分割窗体
					float minWidth = CommonSetting.MinimumSplitWidth; 
					var colCount = CommonSetting.NormalSplitWidth;
					// Puts the divider at NormalSplitWidth and bounds the first pane between
					// MinimumSplitWidth and MaximumSplitWidth.
					contactSplitView.SetPositionOfDivider (colCount, 0);
					spDelegate.MinWidths = new [] { minWidth };
					spDelegate.MaxWidths = new [] { CommonSetting.MaximumSplitWidth };

					// On each split resize, it passes the new height to the page through PC_API
					// Common_renderView, redraws both placeholder images and rebinds their
					// cursors. When the banner is visible, it also reports the left pane width so
					// the banner matches it.
					spDelegate.DidResize += (sender, e1) => {
						var json = new JObject() {
							{ "height", (float)contactWebView.Superview.Frame.Height }
						};

						contactWebView.CallWebScriptMethod ("PC_API", new NSObject[] {
							new NSString ("Common_renderView"),
							new NSString (json.ToString ())
						});
						((tbDrawItemsImage)imgError).Refresh ();
						((tbDrawItemsImage)imgNoRecord).Refresh ();
						((tbDrawItemsImage)imgNoRecord).RebindCursor ();
						((tbDrawItemsImage)imgError).RebindCursor ();
						if (ShowPushFailedView)
							AppDelegate.Share.MCController.SendAction ("resizePushFailedView",
								(float)contactSplitView.Subviews [0].Frame.Width);
					};
				}
				// The header spans the pane width at its top. The contact view and device list
				// take the height below it, up to viewBack's Y.
				rect = viewBack.Superview.Frame;
				viewBack.SetFrameSize (new CGSize (rect.Width, viewBack.Frame.Height));
				viewBack.SetFrameOrigin (new CGPoint (0, rect.Height - viewBack.Frame.Height - padding));
				viewContact.SetFrameSize (new CGSize (rect.Width, viewBack.Frame.Y));
				scrViewDevices.SetFrameSize(new CGSize(rect.Width, viewBack.Frame.Y));
				// After the first load, only sizes change, so the x origins set by the slide
				// animation in isShowContentView are kept.
				if (!_isFirstLoad && !e.IsFirstLoad)
					return;
				
				scrViewDevices.SetFrameOrigin (new CGPoint (0.0F, 0.0F));
				// Parks the contact view off-screen at twice the pane width; for example, a width
				// of 250 puts it at x = 500 until isShowContentView slides it to 0.
				viewContact.SetFrameOrigin (new CGPoint (2*rect.Width, 0.0F));

				rect = viewContact.Frame;
				// The search field is inset 6 points on each side (width minus 12) and sits 4
				// points below the top of the contact view.
				txtSearch.SetFrameSize (new CGSize (rect.Width - 12.0F, txtSearch.Frame.Height));
				txtSearch.SetFrameOrigin (new CGPoint (6.0F, rect.Height - txtSearch.Frame.Height - 4.0F));
				viewFilterContact.SetFrameSize (new CGSize (rect.Width, viewFilterContact.Frame.Height));
				// The filter bar sits 4 points below the search field. The contact list fills from
				// the bottom up to the bar's Y plus 0.5, so the two borders overlap.
				viewFilterContact.SetFrameOrigin (new CGPoint (0.0F, txtSearch.Frame.Y - viewFilterContact.Frame.Height - 4.0F));
				scrViewContact.SetFrameSize (new CGSize (rect.Width, viewFilterContact.Frame.Y + 0.5F));
				scrViewContact.SetFrameOrigin (new CGPoint (0.0F, 0F));

				// The error image, the no-record view with its image, and the web view each fill
				// their own superview from the origin.
				rect = imgError.Superview.Frame;
				imgError.SetFrameSize (rect.Size);
				imgError.SetFrameOrigin (new CGPoint (0, 0));

				rect = viewNoRecord.Superview.Frame;
				viewNoRecord.SetFrameSize (rect.Size);
				viewNoRecord.SetFrameOrigin (new CGPoint (0, 0));
				rect = viewNoRecord.Frame;
				imgNoRecord.SetFrameSize (new CGSize(rect.Size));
				imgNoRecord.SetFrameOrigin (new CGPoint (0, 0));

				rect = contactWebView.Superview.Frame;
				contactWebView.SetFrameSize (rect.Size);
				contactWebView.SetFrameOrigin (new CGPoint (0, 0));

			}catch(Exception ex){
				Log.Warning (ex, "ContactRecordController.Resize");
			}
		}
		/// <summary>
		/// 释放后的窗体
		/// </summary>
		/// <param name="e">Event.</param>
		public void Deactivate(ICWindowEventArgs e)
		{
		}

		/// <summary>
		/// Rebinds cursors only on placeholder images that currently have clickable buttons.
		/// </summary>
		void refreshCursor()
		{
			if (((tbDrawItemsImage)imgNoRecord).HasButtons)
				((tbDrawItemsImage)imgNoRecord).RebindCursor ();
			if (((tbDrawItemsImage)imgError).HasButtons)
				((tbDrawItemsImage)imgError).RebindCursor ();
		}

		/// <summary>
		/// 激活显示
		/// </summary>
		/// <param name="e">Event.</param>
		public void Active(ICWindowEventArgs e)
			{				
			// Tells the main controller the left pane width whenever the push-failed banner is
			// shown, so it lines up on every activation.
			if (ShowPushFailedView)
				AppDelegate.Share.MCController.SendAction ("resizePushFailedView",
					(float)contactSplitView.Subviews [0].Frame.Width);
			// The first activation loads the detail page; later ones drop CurrentDevice if it left
			// the list. With no device chosen: one device loads its contacts directly, several
			// show the picker, and none show the no-device guide. With a device chosen and an
			// empty list, the no-device guide appears; a 2x device gets the update prompt.
			var currDev = CurrentDevice;
			refreshCursor ();
			if (_isFirstLoad == false) {
				if (currDev != null) {
					// string.Compare with no options is case-sensitive, so IDs differing only in
					// case count as missing here, although loadContacts compares them
					// case-insensitively.
					if (!_dsDevices.Items.Any (a => string.Compare (a.DeviceID, currDev.DeviceID) == 0)) {
						CurrentDevice = null;
						currDev = null;
					}
				}
			} else {
				initWebView ();
				_isFirstLoad = false;
			}
			if (_dsDevices != null && currDev == null) {
				if (_dsDevices.Count == 1) {
					// currDev is null on this path, so loadContacts does not take its same-device
					// early return.
					loadContacts (_dsDevices.Items [0],false);
				} else if(_dsDevices.Count>1){
					DisplayStatus = DisplayStatusEnum.SelectDevice;
				}else{
					DisplayStatus = DisplayStatusEnum.NoExistsDevice;
				}
			} else {
				if (_dsDevices == null || _dsDevices.Count == 0) {
					DisplayStatus = DisplayStatusEnum.NoExistsDevice;
				} else {
					if (currDev != null) { 
						if(AirHelper.IsGarroVik2x(currDev))
							DisplayStatus = DisplayStatusEnum.UpdateDevice;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// In content mode, the title label is hidden and the device button shows. The back button
		/// appears only for more than one device, and the drop arrow shows when the count is over
		/// 1. The icon is shown for any non-zero count. With zero or one device, the title is set
		/// here; with more, it keeps what CurrentDevice wrote.
		/// </summary>
		void setviewBackState(int deviceCount,bool hiddenRefresh=false)
		{
			btnRefreshDevices.Hidden = hiddenRefresh;
			if (_isShowContentView) {
				lblTitle.Hidden = true;
				btnBack.Hidden = deviceCount <= 1;
				btnSelectedDevice.Hidden = false;
				((tbTwoIconButton)btnSelectedDevice).ShowRightImage = deviceCount > 1;
				((tbTwoIconButton)btnSelectedDevice).ShowImage = deviceCount != 0;
				if (deviceCount == 0)
					btnSelectedDevice.Title = "Common_Contact".LocalString();
				else if (deviceCount == 1)
					btnSelectedDevice.Title = _dsDevices.Items [0].Name;
			} else {
				lblTitle.Hidden = false;
				btnBack.Hidden = true;
				btnSelectedDevice.Hidden = true;
			}
		}
		/// <summary>
		/// 设置按钮标题
		/// </summary>
		/// <param name="filterMode">Filter mode.</param>
		/// <param name="count">Count.</param>
		void setbtnFilterContactTitle(int filterMode,int count)
		{
			// Picks the menu entry for filterMode and falls back to entry 0 when the mode is -1 or
			// past the end. A positive count is appended. Example: menu "A|B", mode 1, count 12
			// gives "B (12)"; mode 5 with count 0 gives "A".
			var menuItems = ResourcesHelper.GetString ("Contact_Filter_Menu").Split ('|');
			if (menuItems.Length == 0)
				return;
			string msg = "";
			if (filterMode < menuItems.Length && filterMode != -1)
				msg = menuItems [filterMode];
			else
				msg = menuItems [0];
			if (count > 0)
				msg = string.Format ("{0} ({1})", msg, count);
			btnFilterContact.Title = msg;
		}
		/// <summary>
		/// Restores the saved filter mode and builds the device source and delegate. It wires the
		/// contact table's group-row, row-view and cell callbacks, routes both placeholder images'
		/// buttons to one handler, and applies theme colours. It finishes by showing the device
		/// picker and listening for sort-setting changes.
		/// </summary>
		void initControls()
		{
			try{
				using (var pool = new NSAutoreleasePool ()) {
					_intFilterMode = AirConfig.Share.FilterContactMode;
					setbtnFilterContactTitle (_intFilterMode,0);
					//init contact device
					_dsDevices = new TBTableViewDataSourceForDevices ("ContactRecordController", tbvDevices);
					TBTableView td =  tbvDevices as TBTableView;
					var fDelegateDevices = new tbTableViewDelegateForDevicesEx (tbvDevices, tbvDevices_SelectionDidChange);
					td.Delegate = fDelegateDevices;
					// A device row cannot be deselected by clicking empty space, so some row stays
					// selected while devices exist.
					td.AllowsEmptySelection = false;
					td.RowHeight=48;
					// Both the delegate and ShouldSelectRowEvent reach the same handler;
					// tbvDevices_SelectionDidChange filters out repeats through isDisplayState and
					// InUpdating.
					td.ShouldSelectRowEvent+=tbvDevices_SelectionDidChange;
					//init contact receive
					TBTableView tc =  tbvContact as TBTableView;
					// The contact table starts with an empty source so that the delegate callbacks
					// can cast DataSource before any device is loaded.
					var dsContacts = new TBTableViewDataSourceForContact (new List<Contact> (), true);
					tbvContact.DataSource = dsContacts;
					var fDelegate = new tbTableViewDelegate (tbvContact, tbvContact_SelectionDidChange);
					fDelegate.GroupRowHeight=26;//分组的高度
					fDelegate.IsGroupItem += contDelegate_IsGroupItem;
					fDelegate.GetCoreGetRowView += contDelegate_GetCoreGetRowView;
					fDelegate.GetTableCellViewForItem += contDelegate_GetTableCellViewForItem;
					tc.Delegate = fDelegate;
					tc.IsGroupItem += contDelegate_IsGroupItem;
					tc.ShouldClick += tbvContact_ShouldClick;
					tc.ShouldSelectRowEvent += tbvContact_SelectionDidChange;

					tc.RowHeight = 48;

					((tbDrawItemsImage)imgNoRecord).ButtonClick += imgNoRecord_ButtonClick;
					((tbDrawItemsImage)imgError).ButtonClick += imgNoRecord_ButtonClick;

					viewContact.BackgroundColor = ThemeColor.BackgroundColor;
					viewFilterContact.BackgroundColor = ThemeColor.BackgroundColor;
					viewFilterContact.DrawLineBorder = DrawLineBorder_Enum.Top | DrawLineBorder_Enum.Bottom;
					((WhiteView)viewBack).LineColor = ThemeColor.LineColor;
					((WhiteView)viewBack).DrawLineBorder = DrawLineBorder_Enum.Bottom;
					((WhiteView)viewBack).BackgroundColor = ThemeColor.BackgroundColor;
					((tbButton)btnRefreshDevices).SetAnimation (ThemeColor.Black, 0, 1f, 6f, 320, true);
					((tbButton)btnRefreshDevices).AllowHandCursor = true;
					((tbButton)btnRefreshDevices).IsSpecialButton = true;
					((tbTwoIconButton)btnSelectedDevice).AllowHandCursor = true;
					lblTitle.TextColor = ThemeColor.Black;
					// This must follow the creation of _dsDevices, because the SelectDevice branch
					// of the setter reads _dsDevices.Count.
					DisplayStatus = DisplayStatusEnum.SelectDevice;
					// When display or sort order settings change and a device is selected, the
					// displayed items are regrouped with the new order. The original list is kept,
					// so nothing is fetched from the device again.
					AirConfig.Share.PropertyChanged += (object sender, 
						AirEventArgs e) => {
						switch (e.CallFrom) {
						case "ContactDisplayOrder":
						case "ContactSortOrder":
							if (tbvContact.DataSource != null) {
								var ds = tbvContact.DataSource as TBTableViewDataSourceForContact;
								if (_currDevice != null) {
									ds = new TBTableViewDataSourceForContact (GarrovikContact.ConvertToPinYin (ds.Items, true),ds.OriginalItems);
									settbvContactDataSource (ds);
								}
							}
							break;
						}
					};
				}
			}catch(Exception ex){
				Log.Warning (ex, "ContactRecordController.initControls");
			}
		}
		/// <summary>
		/// Acts on the ButtonKey of the clicked placeholder button. "reload" passes redo true,
		/// which bypasses loadContacts' same-device check and clears the cached contacts. Unknown
		/// keys do nothing.
		/// </summary>
		void imgNoRecord_ButtonClick(object sender, EventArgs e)
		{
			try{
				string keyName = (sender as DrawControl).ButtonKey;
				switch (keyName) {
				case "howto":
					AppDelegate.Share.ShowUpdateDeviceGuid ();
					break;
				case "reload":
					loadContacts (_currDevice,true);
					break;
				case "bindingdevice":
					AppDelegate.Share.ShowBindDeviceGuid (AirModelKey.Contact);
					break;
				case "gotohelp":
					AirHelper.OpenUrl (AirSetting.UrlDevice6xAuthorizeHelp, false);
					break;
				}
			}catch(Exception ex){
				Log.Warning (ex, "ContactRecord.imgNoRecord_ButtonClick");
			}
		}
		/// <summary>
		/// Loads ContactDetail.html and wires page events. The page-loaded handler is removed
		/// before it is added, so it stays single. The SMS and dial handlers are added without
		/// removal; Active calls this only while _isFirstLoad is true. Any exception is swallowed.
		/// </summary>
		void initWebView()
		{
			try{
				contactWebView.LoadRequest (ResourcesHelper.GetHtmlResource ("ContactDetail.html"));
				contactWebView.TriggerPageLoadedEventHandler -= TriggerPageLoaded;
				contactWebView.TriggerPageLoadedEventHandler += TriggerPageLoaded;
				// The page passes a phone number. The usage event is recorded first, and then the
				// main controller opens a message to that number on the current device.
				contactWebView.TriggerSMSEventHandler += args => {
					TDConnector.Shares.Collect(CurrentDevice,AirModelKey.Contact,AirModelKey.NewSMSFromContact,"",FunctionSucceed.None);
					String number = args;
					(_mcController as MCController).SendMessageFromContact(CurrentDevice,number);
				};
				// Same pattern as SMS: record the dial usage event, then ask the main controller
				// to call the number on the current device.
				contactWebView.TriggerDialEventHandler += args => {
					TDConnector.Shares.Collect(CurrentDevice,AirModelKey.Contact,AirModelKey.DialContact,"",FunctionSucceed.None);
					String number = args;
					(_mcController as MCController).DialCall(CurrentDevice,number);
				};
			}catch{
			}
		}
		/// <summary>
		/// 当页面加载完成后
		/// </summary>
		void TriggerPageLoaded(PageLoadedEventArgs args)
		{
			// Reacts only to the ContactDetail module. The environment is sent when IsInit is
			// false, which is the case this handler treats as ready for Common_initEnv.
			try{
				if (string.Compare (args.Module, "ContactDetail", true) == 0) {
					if (!args.IsInit)
						initwebContactCallWeb ();
				}
			}catch(Exception ex){
				Log.Warning (ex, "FileTransController.TriggerPageLoaded");
			}
		}
		void initwebContactCallWeb()
		{
			// Sends the UI language and the web view's current height, for example {"lang":
			// <language>, "height": 480}, to Common_initEnv.
			var json = new JObject() {
				{ "lang", AirConfig.Share.CLanguageName},
				{ "height", (float)(float)contactWebView.Frame.Height }
			};
			webContactCallWebScript ("Common_initEnv", json.ToString ());
		}
		void webContactCallWebScript(string method,string json)
		{
			// Every call goes through the page's PC_API function with the method name and a JSON
			// string; an empty method name sends nothing.
			if (method.IsNotEmpty()){
				contactWebView.CallWebScriptMethod ("PC_API", new NSObject[] {
					new NSString (method),
					new NSString (json)
				});
			}
		}
		JsonArray getContactGroup(Contact contact)
		{
			// Returns the names of the device's contact groups whose Members contain this
			// contact's identifier. It returns an empty array when no device is selected or there
			// are no groups. Example: a member of "Family" and "Work" gives ["Family","Work"].
			JsonArray arrResult = new JsonArray ();
			var cd = CurrentDevice;
			if (cd == null)
				return arrResult;
			var airContact = GarrovikContact.Instance(cd, _socket);
			if (airContact.Groups != null && airContact.Groups.Count > 0) {
				foreach (var cg in airContact.Groups) {
					if (cg.Members.ContainsKey (contact.Identifier))
						arrResult.Add (cg.Name);
				}
			}
			return arrResult;
		}
		void showContactContent(int row,bool selectedRow)
		{
			// Optionally selects the row without extending the selection, then shows it. Rows past
			// the end of the list, and an empty list, are ignored.
			if (tbvContact.DataSource == null)
				return;
			if(selectedRow)
				tbvContact.SelectRow (row, false);
			var ds = tbvContact.DataSource as TBTableViewDataSourceForContact;
			if (ds.Items.Count > 0 && ds.Items.Count > row ){
				var cont = ds.Items [row];
				showContactContent (cont);
			}
		}
		void showContactContent(Contact contact)
		{
			try{
				// Builds the detail JSON (id, icon, name, company, job, phone, group, mail,
				// address) and sends it to ContactDetail_updateContactDetail. A null contact sends
				// an empty object, which filterContact uses when nothing matches.
				JsonObject jo = new JsonObject ();
				if (contact != null) {
					jo.Add ("id", contact.Identifier);
					jo.Add ("icon", getContactImageFile(contact,true));
					jo.Add ("name", contact.Name);
					jo.Add ("company", contact.CompanyName);
					jo.Add ("job", contact.JobTitle);
					jo.Add ("phone", getArraryItem (contact.PhoneNumbers));
					jo.Add ("group", getContactGroup (contact));
					jo.Add ("mail", getArraryItem (contact.Emails));
					jo.Add ("address", getAddressItem (contact.Addresses));
				}
				string json= JsonParser.SaveString (jo);
				webContactCallWebScript ("ContactDetail_updateContactDetail", json);
			}catch(Exception ex){
				Log.Warning (ex, "showContactContent");
			}
		}
		string getContactImageFile(Contact cont,bool userDefault)
		{
			// With userDefault true, a missing file or an invalid image gives the default person
			// icon. With userDefault false, a missing file still goes to the else branch: "" is
			// returned only when an image object is produced but is invalid; otherwise the stored
			// path is returned unchanged.
			var imgFile = cont.PhotoTempFile;
			if (!File.Exists (imgFile) & userDefault) {
				imgFile = ResourcesHelper.GetImageFile ("icon_person_80.tiff",true);
			} else {
				NSImage image = NSImage_Extension.ToImage (imgFile, false);
				if (image != null && !image.IsValid) {
					if (userDefault) {
						imgFile = ResourcesHelper.GetImageFile ("icon_person_80.tiff",true);
					} else {
						imgFile = "";
					}
				}
			}
			return imgFile; 
		}
		JsonArray getAddressItem(List<AddressItem> items)
		{
			// One string per address, in list order; a null list yields an empty array.
			JsonArray ja = new JsonArray ();
			try{
				if (items != null) {
					foreach (var item in items) {
						ja.Add (item.Address);
					}
				}
			}catch(Exception ex){
				Log.Warning (ex, "ContractRecordController.getArraryItem <T>");
			}
			return ja;
		}
		JsonArray getArraryItem <T>(List<T> items)
		{
			// Keeps only ContactItem entries with a non-empty Value, each as {"type": LabelType as
			// text, "value": Value}. Items of any other type are skipped. Example: a mobile entry
			// with value 555 becomes {"type":"Mobile","value":"555"} when LabelType is Mobile.
			JsonArray ja = new JsonArray ();
			try{
				if (items != null) {
					foreach (T item in items) {
						JsonObject jo = new JsonObject ();
						ContactItem conItem = item as ContactItem;
						if(conItem!=null&&!conItem.Value.IsEmpty()){
							var type = conItem.LabelType.ToString ();
							jo.Add ("type", type);
							jo.Add ("value", conItem.Value);
							ja.Add (jo);
						}
					}
				}
			}catch(Exception ex){
				Log.Warning (ex, "ContractRecordController.getArraryItem <T>");
			}
			return ja;
		}
		#region Delegate
		bool contDelegate_IsGroupItem(NSTableView tableView, int row)
		{
			// True only for in-range rows whose item is a group header; no data source, an
			// out-of-range row or any exception gives false.
			bool result = false;
			try{
				if (tableView.DataSource == null)
					return false;
				var dataSource = tableView.DataSource as TBTableViewDataSourceForContact;
				if (row >= dataSource.Items.Count)
					return false;
				result = dataSource.Items [row].IsGroup;
			}catch{
			}
			return result;
		}
		// TableView的GetTableCellViewForItem的实现
		NSView contDelegate_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			// Reuses a cell by column identifier, hides all of its subviews, then shows either the
			// group's index label or the name and avatar. In the "contact" column, a contact
			// without a cache path gets one. A valid cached file is shown directly. Otherwise, a
			// contact that has a photo, is not busy and has none loaded gets a background
			// download, and an already loaded Photo is used.
			NSTableCellView cellView = null;
			try{
				if (tableColumn == null)
					return null;
				var dataSource = tableView.DataSource as TBTableViewDataSourceForContact;
				if (row >= dataSource.Items.Count)
					return null;
				var item = dataSource.Items[row];
				cellView = tableView.MakeView (tableColumn.Identifier, tableView) as NSTableCellView;
				//在一行显示之前会执行这里，先隐藏所有的视图。然后再检测是显示分组还是内容
				if (cellView == null)
					return null;
				foreach (NSView aa in cellView.Subviews)
					aa.Hidden = true;
				if (item.IsGroup) {
					var tfIndex = cellView.GetSubViewForIdentifier ("index")?.ToObject<NSTextField>();
					if (tfIndex != null) {
						tfIndex.Hidden = false;
						tfIndex.StringValue = item.GroupKey;
					}
				} else {
					cellView.TextField.Hidden = false;
					cellView.TextField.StringValue="";
					cellView.ImageView.Hidden = false;
					cellView.ImageView.Image = ResourcesHelper.GetImage ("icon_person.png");
					// Name and photo are filled in only when the contact's device still belongs to
					// the user; otherwise, the cell keeps the blank name and default icon.
					if (_socket.User.ExistsDevice(item.DeviceID)) {
						var dev = _socket.User.GetDevice(item.DeviceID);
						switch (tableColumn.Identifier) {
						case "contact":
							cellView.TextField.StringValue = item.Name;
							cellView.TextField.ToObject<tbILabel> ().NormalTextColor = ThemeColor.Black;
							var imgFile = item.PhotoTempFile;
							if (imgFile.IsEmpty()) {
								// A fresh GUID file name gives each contact its own cache file. It
								// is stored on the contact, so later redraws reuse the same path.
								imgFile = Path.Combine(SeldeVia.Folder.ContactImageCacheFolder, Guid.NewGuid().ToString("N") + ".jpg");
								item.PhotoTempFile = imgFile;
							}
							if (imgFile.IsValidImageFile ()) {
								cellView.ImageView.Image = NSImage_Extension.ToImage(imgFile, true).GetRoundImage (false);
							} else {
								if (item.HasPhoto && !(item.IsBusy)) {
									if(item.Photo==null){
										var airContact = GarrovikContact.Instance (dev, _socket);
										var args = new LoadContactPictureArgs () {
											Contact = item, 
											DisplayView = cellView.ImageView
										};
										// The download is queued under the cache file's name; the
										// completion runs off the main thread and posts UI work
										// back.
										ThreadManager.Shares.Add (Path.GetFileName(imgFile), () => {
											airContact.LoadPicture(args,arg => {
												try {
													Contact contact = arg.Contact;
													// Photo data of 300 bytes or fewer is neither saved
													// nor shown, and IsBusy is still reset below.
													if (contact.PhotoData != null &&
													    contact.PhotoData.Length > 300) {
														NSError error;
														// The data is written to the cache file first, so
														// the next redraw finds a valid file. The image is
														// applied on the main thread only if the save
														// reported no error.
														contact.PhotoData.Save (imgFile, false, out error);
														if (error == null) {
															BeginInvokeOnMainThread (() => {
																var img = NSImage_Extension.ToImage (contact.PhotoData,"callDelegate_GetTableCellViewForItem");
																if (!img.Invalid ()) {
																	contact.Photo = img;
																	// The cell view may have been reused for another row while the
																	// download ran, so it is updated only if it still shows this contact.
																	var rowNow = tableView.RowForView (cellView);
																	var dsNow = tableView.DataSource as TBTableViewDataSourceForContact;
																	if (arg.DisplayView != null && rowNow >= 0 && dsNow != null &&
																	    rowNow < dsNow.Items.Count && ReferenceEquals (dsNow.Items [(int)rowNow], contact))
																		arg.DisplayView.ToObject<NSImageView> ().Image = img.GetRoundImage (false);
																}
															});
														}
													}
													contact.IsBusy = false;
												} catch (Exception ex) {
													Log.Warning (ex, "SMSRecordController.tbDelegate_GetTableCellViewForItem");
												}
											});
										});
									}else if(item.Photo.IsValid){
										cellView.ImageView.Image = item.Photo.GetRoundImage (false);
									}
								}
							}
							break;
						}
					}
				}
			}catch(Exception ex){
				Log.Warning (ex, "contactDelegate_GetTableCellViewForItem");
			}
			return cellView;
		}
		//TableView的GetCoreGetRowView的实现
		NSTableRowView contDelegate_GetCoreGetRowView(NSTableView tableView, int row)
		{
			//获取每行显示的视图
			NSView cv = null;
			// Reuses a row view registered under the contact's Identifier, or creates a
			// TBTableRowView. It resets the view, then marks group headers with group styling and
			// top and bottom lines. Errors are logged and the view built so far is returned.
			try{
				var item = (tableView.DataSource as TBTableViewDataSourceForContact).Items[row];
				string identifier = item.Identifier;
				TBTableRowView rv = null;
				cv = tableView.MakeView (identifier, tableView);
				if (cv == null) {
					rv = new TBTableRowView ();
					cv = rv;
				}else
					rv = cv as TBTableRowView;
				rv.Reset ();
				//设置行属性
				rv.IsGroupRow = item.IsGroup;
				rv.Identifier = identifier;
				rv.DrawBottomLine = item.IsGroup;
				rv.DrawTopLine = item.IsGroup;
			}catch(Exception ex){
				Log.Warning (ex, "contactDelegate_GetCoreGetRowView");
			}
			if (cv == null)
				return null;
			return cv as NSTableRowView;
		}
		string getContactImageTempFile(Contact cont)
		{
			// Builds "<DeviceID>_<hash>_<latest time>.png" in the image cache. The key is the
			// first non-empty phone number, falling back to the identifier. The DeviceID_ prefix
			// is what loadContacts matches when it deletes a device's cached images. On error, ""
			// is returned.
			string fileNameOnly = "";
			try {
				var sbKey = "";
				var newestSMSTime = AirConfig.Share.GetLatestContactTime (cont.DeviceID);
				foreach (var cpn in cont.PhoneNumbers) {
					if (!cpn.Value.IsEmpty ()) {
						sbKey += cpn.Value;
						break;
					}
				}
				if (sbKey.IsEmpty ())
					sbKey = cont.Identifier;
				string fileName = string.Format ("{0}_{1}_{2}.png",
					cont.DeviceID,	sbKey.GetHash (), newestSMSTime);
				fileNameOnly = Path.Combine (SeldeVia.Folder.ContactImageCacheFolder, fileName);
			} catch (Exception ex) {
				Log.Warning (ex, "getContactImageTempFile");
			}

			return fileNameOnly;
		}
		#endregion
		void settbvContactEmptyDataSource(){
			// Both the shown and the original lists are empty, so a later filter also finds
			// nothing until a real list arrives.
			TBTableViewDataSourceForContact ds = new TBTableViewDataSourceForContact (
				new List<Contact>(),new List<Contact>());
			settbvContactDataSource (ds);
		}
		/// <summary>
		/// 选择第一个联系人
		/// </summary>
		void selectedFirstContact(List<Contact> items)
		{
			// Skips leading group headers and shows the first real contact. Example: [header "A",
			// Alice, Adam] gives index 1. A list with only headers, or an empty list, shows
			// nothing.
			int index = 0;
			foreach (var aa in items) {
				if (aa.IsGroup == false)
					break;
				index++;
			}
			if(index < items.Count)
				showContactContent (index,true);
		}
		void filterContact(string filter)
		{
			// Always starts from the unfiltered OriginalItems. It keeps GroupCode 1 entries that
			// match any name part, the pinyin or the contact, then applies the phone filter,
			// regroups and keeps the same originals for the next search. Example: 200 contacts, 15
			// match "li", 10 with phones in mode 1, so the title shows (10). No match clears the
			// detail page and shows QueryNoRecord.
			try{
				var ds = tbvContact.DataSource as TBTableViewDataSourceForContact;
				var items = ds.OriginalItems;
				items = items.Where(aa=>aa.GroupCode == 1 &&(
					aa.FirstName.ContainsEx(filter) ||
					aa.MiddleName.ContainsEx(filter) || aa.LastName.ContainsEx(filter) || 
					aa.Contains (filter) || aa.PinYin.ContainsEx (filter) || aa.Name.ContainsEx (filter))).ToList();
				if (_intFilterMode == 1) {
					items = items.Where(aa=>aa.HavePhoneNumber).ToList();
				}
				setbtnFilterContactTitle (_intFilterMode,items.Count);
				items = GarrovikContact.ConvertToPinYin (items, true);
				var ds2 = new TBTableViewDataSourceForContact (items, ds.OriginalItems);
				settbvContactDataSource (ds2);
				if(items.Count>0)
					tbvContact.ScrollRowToVisible (0);
				if (items.Count == 0) {
					showContactContent (null);
					DisplayStatus = DisplayStatusEnum.QueryNoRecord;
				} else {
					DisplayStatus = DisplayStatusEnum.SelectRecord;
				}
			}catch(Exception ex){
				Log.Warning (ex, "filterContact");
			}
		}
		void settbvContactDataSource(TBTableViewDataSourceForContact dataSource)
		{
			// The assignment and reload run inside the data source's BeginUpdate callback rather
			// than directly.
			dataSource.BeginUpdate (() => {
				tbvContact.DataSource = dataSource;
				tbvContact.ReloadData ();
			});
		}
		void loadLocalPhoto(List<Contact> items)
		{
			// Fills Photo only for contacts that have none yet, and only from a cached file that
			// loads as a valid image; userDefault false keeps the default icon out of Photo.
			string imgFile = "";
			foreach (var aa in items) {
				imgFile = getContactImageFile (aa, false);
				if (!imgFile.IsEmpty () && aa.Photo == null) {
					var img = NSImage_Extension.ToImage (imgFile, false);
					if (img != null && img.IsValid)
						aa.Photo = img;
				}
			}
		}
		void loadContacts(AirDevice dev,bool redo)
		{
			// Stops early for a null device, or for the same device (case-insensitive ID) unless
			// redo is set. iOS devices get a guide, and 2x devices get the update prompt after the
			// table and search are cleared. Otherwise, it slides the panel in, shows Loading and
			// uses the per-device loader. redo clears its cache; without redo, locally stored
			// contacts appear at once.
			try {
				if (dev == null)
					return;
				var selDev = CurrentDevice;
				if (selDev != null && !redo)
					if (string.Compare (selDev.DeviceID, dev.DeviceID, true) == 0)
						return;
				CurrentDevice = dev;
				if (dev.DeviceType == AirDeviceType.iOS) {
					DisplayStatus = DisplayStatusEnum.IsiOSDevice;
					return;
				}
				DisplayStatus = DisplayStatusEnum.Initial;
				txtSearch.StringValue = "";
				if (AirHelper.IsGarroVik2x (dev)) {
					DisplayStatus = DisplayStatusEnum.UpdateDevice;
					return;
				}
				isShowContentView = true;
				DisplayStatus = DisplayStatusEnum.Loading;
				var ac = GarrovikContact.Instance (dev, _socket);
				// GarrovikContact.Instance is per device and outlives this call. Removing the
				// handler before adding it keeps repeated loads from stacking duplicate completion
				// handlers.
				ac.OnLoadComplete -= onLoadContactCompleted;
				ac.OnLoadComplete += onLoadContactCompleted;
				if (redo) {
					ac.Clear ();
					setbtnFilterContactTitle (_intFilterMode, 0);
				} else {
					if (ac.LoadLocal () && ac.Contacts.Count > 0)
						settbvContactDataSource (ac.Contacts);
				}
				// A load that is already running raises OnLoadComplete, which is subscribed above,
				// so a second device request is not started.
				if (ac.IsBusy)
					return;
				ac.LoadFromDevice (redo,new EventHandler<AirEventArgs> ((s, e) => {
					if (s != null) {
						var atmp = s as GarrovikContact;
						// After the device load, every cached image whose name starts with
						// "<DeviceID>_" (case-insensitive) is deleted; these are the names
						// getContactImageTempFile builds.
						var files = Directory.GetFiles (SeldeVia.Folder.ContactImageCacheFolder);
						foreach (var file in files) {
							if (Path.GetFileName (file).StartsWith (atmp.Device.DeviceID + "_", StringComparison.OrdinalIgnoreCase)) {
								file.DeleteFile ();
							}
						}
					}
				}));
			} catch(Exception ex){
				Log.Warning (ex, "loadContacts");
			}
		}
		void onLoadContactCompleted(object sender,AirEventArgs e)
		{
			// Completions for a device other than the current one are ignored. Failure outcomes
			// change the display only when the table is empty, so locally cached contacts stay
			// visible. A success with no contacts shows the Authorized guide if nothing is listed.
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					onLoadContactCompleted (sender, e);
				});
				return;
			}
			try{
				var tmp = sender as GarrovikContact;
				var currDevice = CurrentDevice;
				if (currDevice != null && e.Device.DeviceID.Compare (currDevice.DeviceID)) {
					switch (e.Type) {
					case AirMsgType.LoadContactSuccess:
						if (tmp.Contacts.Count > 0) {
							settbvContactDataSource (tmp.Contacts);
						} else {
							if(tbvContact.RowCount == 0)
								DisplayStatus = DisplayStatusEnum.Authorized;
						}
						break;
					case AirMsgType.LoadContactFail:
						if(tbvContact.RowCount == 0)
							DisplayStatus = DisplayStatusEnum.LoadFail;
						break;
					case AirMsgType.LoadContactNoPermission:
						if(tbvContact.RowCount == 0)
							DisplayStatus = DisplayStatusEnum.NoPermission;
						break;
					case AirMsgType.LoadContactNoRemoteAccess:
						if(tbvContact.RowCount == 0)
							DisplayStatus = DisplayStatusEnum.NotRemoteAccess;
						break;
					case AirMsgType.LoadContactIsEmpty:
						if (tbvContact.RowCount == 0) {
							DisplayStatus = DisplayStatusEnum.NoRecord;						
						}
						break;
				}
				}
			}catch(Exception ex){
				Log.Warning(ex.ToString(),"ContactRecordController.onLoadContactCompleted");
			}
		}
		/// <summary>
		/// 新线程中设置联系人
		/// </summary>
		/// <param name="data">Data.</param>
		void settbvContactDataSourceThread(List<Contact> data)
		{
			// Starts a named worker that immediately hands the list to the list overload, which
			// posts the real work back to the main thread.
			ThreadManager.Shares.Start ("settbvContactDataSourceThread", () => {
				settbvContactDataSource (data);
			});
		}
		/// <summary>
		/// 在主线程中设置联系人分组
		/// </summary>
		/// <param name="data">联系人列表</param>
		void settbvContactDataSource(List<Contact> data)
		{
			// Loads cached photos, applies the phone filter, writes the count into the filter
			// title and regroups. It stores the unfiltered data as OriginalItems so searches start
			// from everything. A non-empty result scrolls to the top and shows SelectRecord; an
			// empty result leaves the display state unchanged. Example: 50 contacts, 30 with
			// phones in mode 1, gives "(30)".
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					settbvContactDataSource (data);
				});
				return;
			}
			try {
				var listContact = data;
				loadLocalPhoto (listContact);
				if (_intFilterMode == 1) {
					listContact = listContact.Where(aa=>aa.HavePhoneNumber).ToList();
				}
				setbtnFilterContactTitle (_intFilterMode,listContact.Count);
				listContact = GarrovikContact.ConvertToPinYin (listContact, true);
				TBTableViewDataSourceForContact data2 = new TBTableViewDataSourceForContact (listContact, data);
				settbvContactDataSource (data2);
				if (listContact.Count > 0){
					tbvContact.ScrollRowToVisible (0);
					DisplayStatus = DisplayStatusEnum.SelectRecord;
				}
			} catch (Exception ex) {
				Log.Warning (ex, "settbvContactDataSource");
			}
		}
		#region private property
		DisplayStatusEnum DisplayStatus{
			// Within this setter, the web view is shown only in DisplayRecord, and viewNoRecord is
			// hidden only then. After the visibility rules, imgNoRecord's drawings are cleared and
			// rebuilt for the new state, and both images are redrawn.
			set{
				try{
					using (var pool = new NSAutoreleasePool ()) {
						_displayStatus = value;
						contactWebView.Hidden = value != DisplayStatusEnum.DisplayRecord;

						viewNoRecord.Hidden = value==DisplayStatusEnum.DisplayRecord;

						// States that replace the contact list with the error image. SelectDevice
						// is not in this list, and it also leaves imgError and the list as they
						// were.
						bool showImgError = 
							value == DisplayStatusEnum.LoadFail ||
							value == DisplayStatusEnum.NoRecord ||
							value == DisplayStatusEnum.Authorized ||
							value == DisplayStatusEnum.QueryNoRecord ||
							value == DisplayStatusEnum.Loading ||
							value == DisplayStatusEnum.NoExistsDevice ||
							value == DisplayStatusEnum.IsiOSDevice ||
							value == DisplayStatusEnum.NoPermission ||
							value == DisplayStatusEnum.NotRemoteAccess;
						if (value != DisplayStatusEnum.SelectDevice) {
							imgError.Hidden = !showImgError;
							scrViewContact.Hidden = showImgError;
							((tbDrawItemsImage)imgError).Reset ();
						}if (showImgError) {
							// QueryNoRecord keeps the search box and filter bar visible, so the
							// user can change the query that found nothing.
							if (value != DisplayStatusEnum.QueryNoRecord) {
								txtSearch.Hidden=true;
								viewFilterContact.Hidden=true;
							}
						} else {
							if(value != DisplayStatusEnum.SelectDevice){
								// In the remaining states, search and filter show except in
								// UpdateDevice; SelectDevice leaves them as they were.
								txtSearch.Hidden = value == DisplayStatusEnum.UpdateDevice;
								viewFilterContact.Hidden = value == DisplayStatusEnum.UpdateDevice;
							}
						}
						((tbDrawItemsImage)imgNoRecord).Reset ();
						// Each state fills the placeholder images. States that also move the panel
						// set isShowContentView: the guide states slide content in, and
						// SelectDevice and FirstLoad slide it out.
						switch (value) {
						case DisplayStatusEnum.NotRemoteAccess:
							isShowContentView = true;
							WinHelper.SetDeviceNoRemoteAccess (
								imgError.ToObject<tbDrawItemsImage> (),
								"Contact_No_Permission".LocalString (),
								"locked-icon",
								imgNoRecord.ToObject<tbDrawItemsImage> (),
								"Common_DeviceRemoteAuthorizeClosed_Title".LocalString (),
								"Contact_OpenAccess_Prompt".LocalString (),
								"pc_contacts_author"
							);
							break;
						case DisplayStatusEnum.IsiOSDevice:
							isShowContentView = true;
							WinHelper.SetBindDeviceGuid ((tbDrawItemsImage)imgError,(tbDrawItemsImage)imgNoRecord, 
								"Contact_UnboundedDevice_Tip", "no_device_contact.png",true,
								AirSocket.Shares.IsExistsAndroidDevice,
								"Common_Contact", "no-contact-record.png","no_device_icon.png",
								"Common_NotSupport_iOS"
							);
							break;
						case DisplayStatusEnum.NoExistsDevice:
							isShowContentView = true;
							// With no device bound, the stale selection is cleared, so the
							// selected-device button falls back to the generic title.
							CurrentDevice = null;
							WinHelper.SetBindDeviceGuid ((tbDrawItemsImage)imgError,(tbDrawItemsImage)imgNoRecord, 
								"Contact_UnboundedDevice_Tip", "no_device_contact.png");
							break;
						case DisplayStatusEnum.Initial:
							// Initial empties the contact table before a new device's contacts
							// arrive.
							settbvContactEmptyDataSource ();
							break;
						case DisplayStatusEnum.Authorized:
						case DisplayStatusEnum.NoPermission:
							WinHelper.SetAuthorizedGuidFor6x ((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "Contact_No_Permission");
							break;
						case DisplayStatusEnum.LoadFail:
							WinHelper.SetLoadFailGuid (imgError.ToObject<tbDrawItemsImage> (), imgNoRecord.ToObject<tbDrawItemsImage> (),
								"Common_Contact", "no-contact-record.png",210);
							break;
						case DisplayStatusEnum.FirstLoad:
						case DisplayStatusEnum.SelectDevice:
							// Returning to the picker clears the search text and the current
							// device. It then rebuilds the header from the device count, so
							// _dsDevices must already exist.
							isShowContentView = false;
							txtSearch.StringValue = "";
							CurrentDevice = null;
							setviewBackState (_dsDevices.Count);
							WinHelper.SetSelectDeviceGuid((tbDrawItemsImage)imgNoRecord);
							break;
						case DisplayStatusEnum.SelectRecord:
							((tbDrawItemsImage)imgNoRecord).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Image,
								Content=ResourcesHelper.GetImage("no-contact-record.png")
							});
							((tbDrawItemsImage)imgNoRecord).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Text,
								Content=ResourcesHelper.GetString("Contact_Select"),
								TextFont = ThemeFont.SystemFontRegular
							});
							break;
						case DisplayStatusEnum.Loading:
							contactWebView.Hidden = true;
							viewNoRecord.Hidden = false;
							// Loading empties the table, so later failure callbacks see RowCount 0
							// unless local contacts were put in after this.
							settbvContactEmptyDataSource ();
							WinHelper.SetLoaddingGuid (imgError.ToObject<tbDrawItemsImage>());
							((tbDrawItemsImage)imgNoRecord).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Image,
								Content=ResourcesHelper.GetImage("no-contact-record.png")
							});
							((tbDrawItemsImage)imgNoRecord).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Text,
								Content=ResourcesHelper.GetString("Common_Contact"),
								TextFont = ThemeFont.SystemFontRegular
							});
							break;
						case DisplayStatusEnum.QueryNoRecord:
							((tbDrawItemsImage)imgError).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Image,
								Content=ResourcesHelper.GetImage("Query-Result.png")
							});
							((tbDrawItemsImage)imgError).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Text,
								Content=ResourcesHelper.GetString("Contact_No_Record")
							});
							((tbDrawItemsImage)imgNoRecord).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Image,
								Content=ResourcesHelper.GetImage("no-contact-record.png")
							});
							((tbDrawItemsImage)imgNoRecord).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Text,
								Content=ResourcesHelper.GetString("Common_Contact"),
								TextFont = ThemeFont.SystemFontRegular
							});
							break;
						case DisplayStatusEnum.NoRecord:
							WinHelper.SetNotCallLogGuid ((tbDrawItemsImage)imgError, (tbDrawItemsImage)imgNoRecord, "Contact_No_Record");
							break;
						case DisplayStatusEnum.None:
							((tbDrawItemsImage)imgNoRecord).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Image,
								Content=ResourcesHelper.GetImage("no-contact-record.png")
							});
							((tbDrawItemsImage)imgNoRecord).DrawItems.Add (new DrawControl () {
								DrawType = DrawControlTypeEnum.Text,
								Content=ResourcesHelper.GetString("Common_Contact"),
								TextFont = ThemeFont.SystemFontRegular
							});
							break;
						case DisplayStatusEnum.UpdateDevice:
							WinHelper.SetUpdateDeviceGuid ((tbDrawItemsImage)imgNoRecord);
							break;
						}
						// Both images are redrawn and their cursors rebound because their drawings
						// were rebuilt above.
						imgNoRecord.NeedsDisplay = true;
						imgError.NeedsDisplay = true;
						((tbDrawItemsImage)imgNoRecord).RebindCursor ();
						((tbDrawItemsImage)imgError).RebindCursor ();
					}
				}catch(Exception ex){
					Log.Warning (ex, "DisplayStatus");
				}
			}
		}
		/// <summary>
		/// The setter mirrors the device into the selected-device button (title, status icon,
		/// tooltip). A null value restores the generic title and empties the tooltip but leaves the
		/// icon unchanged.
		/// </summary>
		public AirDevice CurrentDevice{
			get{
				return _currDevice;
			}set{
				_currDevice = value;
				if (value != null) {
					btnSelectedDevice.Title = value.Name;
					btnSelectedDevice.Image = value.StatusSmallIcon;
					btnSelectedDevice.ToolTip = value.Name;
				} else {
					btnSelectedDevice.Title = "Common_Contact".LocalString();
					btnSelectedDevice.ToolTip = "";
				}
			}
		}
		bool isShowContentView{
			set{
				// Records the mode, rebuilds the header, hides the device list when content is
				// shown, and slides the contact view to x 0 or to twice its width. Example: width
				// 250 moves it to 0 or to 500. Cursors are rebound only when content appears.
				_isShowContentView = value;
				bool hiddenRefresh = CurrentDevice!=null && CurrentDevice.DeviceType == AirDeviceType.iOS;
				setviewBackState (_dsDevices.Count,hiddenRefresh);
				WinHelper.AnimatorView (scrViewDevices, !value);
				WinHelper.AnimatorViewForX (viewContact, value ? 0 : 2*viewContact.Frame.Width);
				if (value)
					refreshCursor ();
			}
		}
		#endregion
		void tbvContact_ShouldClick(NSTableView tableView, int row,int col)
		{
			// Clicks on group headers change nothing. Clicking a different row than the selected
			// one resets the old row's drawing through the table's Reset.
			try{
				var oldRow = tbvContact.SelectedRow;
				if (tableView.DataSource != null&& row != -1) {
					var ds = tableView.DataSource as TBTableViewDataSourceForContact;
					if (row < ds.Items.Count && ds.Items[row].IsGroup) {
						return;
					}
				}
				if (oldRow != -1&&oldRow!=row )
					((TBTableView)tbvContact).Reset (oldRow);
			}catch(Exception ex){
				Log.Warning (ex, "tbvContact_ShouldClick");
			}
		}
		/// <summary>
		/// 当选择行发生变化时
		/// </summary>
		void tbvContact_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
		{
			// The first selection after a list loads moves SelectRecord to DisplayRecord, which
			// makes the web view visible. The row is then reselected without extending the
			// selection and its details are sent to the page. No selection (-1) is ignored.
			try{
				if(tbvContact.DataSource == null)
					return;
				var idx = tbvContact.SelectedRow;
				if (idx == -1)
					return;
				var ds = tbvContact.DataSource as TBTableViewDataSourceForContact;
				if(_displayStatus==DisplayStatusEnum.SelectRecord)
					DisplayStatus = DisplayStatusEnum.DisplayRecord;
				if(tbvContact.SelectedRow != idx)
					tbvContact.SelectRow (idx, false);
				var cont = ds.Items [(int)idx];
				showContactContent (cont);
			}catch(Exception ex){
				Log.Warning (ex, "tbvContact_SelectionDidChange");
			}
		}
		/// <summary>
		/// 设备列表选择发生变化
		/// </summary>
		void tbvDevices_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
		{
			// Ignored while the contact panel is in use or while the device source is updating.
			// Otherwise, the selected row's device is loaded without redo.
			try {
				if (isDisplayState)
					return;
				if (_dsDevices != null && _dsDevices.InUpdating)
					return;
				var idx = tbvDevices.SelectedRow;
				if (idx == -1)
					return;
				var dev = _dsDevices.Items [(int)idx];
				loadContacts (dev,false);
			} catch (Exception ex) {
				Log.Warning (ex, "tbvDevices_SelectionDidChange");
			}
		}
		void initControlsAction()
		{
			// Connects the header buttons, the search field's action and the filter button to
			// their handlers; AwakeFromNib calls this before initControls.
			btnBack.Activated += btnBack_Activated;
			btnSelectedDevice.Activated += btnSelectedDevice_Activated;
			txtSearch.Activated += txtSearch_Action;
			btnRefreshDevices.Activated += btnRefreshDevices_Action;
			btnFilterContact.Activated += btnFilterContact_Action;
		}

		/// <summary>
		/// Setting the same value does nothing. A new value is stored, persisted to AirConfig and
		/// applied at once by refiltering with the current search text.
		/// </summary>
		int FilterContactMode{
			get{
				return _intFilterMode;
			}
			set{ 
				if (_intFilterMode != value) {
					_intFilterMode = value;
					AirConfig.Share.FilterContactMode = value;
					filterContact (txtSearch.StringValue);
				}
			}
		}
		/// <summary>
		/// False when there is no main controller; otherwise, it reports whether that controller
		/// shows its push-failed view.
		/// </summary>
		public bool ShowPushFailedView {
			get {
				return AppDelegate.Share.MCController != null && 
					AppDelegate.Share.MCController.ShowPushFailedView;
			}
		}

		public NSWindow Window {
			get {
				return null;
			}
		}
		void btnFilterContact_Action(object sender,EventArgs e)
		{
			// Builds one custom menu item per filter entry, tagged with its index and checked for
			// the current mode. Counts come from the current search over OriginalItems, and from
			// index 1 on the list is narrowed to contacts with phones. Example: entries "A|B", 40
			// matches, 25 with phones, gives "A (40)" and "B (25)". Choosing an item sets
			// FilterContactMode to its tag.
			try{
				NSMenu m = new NSMenu ();
				var astrs = ResourcesHelper.GetString ("Contact_Filter_Menu").Split('|');
				List<tbCustomMenuItemView> tagMenus = new List<tbCustomMenuItemView> ();
				List<Contact> items = null;
				if (tbvContact.DataSource != null) {
					var filter=txtSearch.StringValue;
					items = (tbvContact.DataSource as TBTableViewDataSourceForContact).OriginalItems.Where(aa=>aa.GroupCode == 1 &&(
						aa.FirstName.ContainsEx(filter) ||
						aa.MiddleName.ContainsEx(filter) || aa.LastName.ContainsEx(filter) || 
						aa.Contains (filter) || aa.PinYin.ContainsEx (filter) || aa.Name.ContainsEx (filter))).ToList();
				}
				for (int i = 0; i < astrs.Length; i++) {
					var msgTitle = astrs [i];
					if (items != null) {
						if (i == 1){
							items = items.Where(aa=>aa.HavePhoneNumber).ToList();
						}
						if(items.Count>0)
							msgTitle = string.Format ("{0} ({1})", astrs [i], items.Count);
					}
					// The NSMenuItem title is the bare entry. StateChanged copies it to the button
					// when the mode changes, and filterContact then rewrites it with the count.
					var mi = new NSMenuItem (astrs [i]);
					var b1 = new tbCustomMenuItemView (msgTitle, ResourcesHelper.GetImage ("menu_check.png"),mi, ThemeFont.SystemFontOfSize (12));
					b1.MenuItemViews = tagMenus;
					b1.StateChanged += (s1, e1) => {
						var tcmv=s1 as tbCustomMenuItemView;
						if(tcmv.MenuItem.Tag!=FilterContactMode)
							btnFilterContact.Title=tcmv.MenuItem.Title;
						FilterContactMode=(int)tcmv.MenuItem.Tag;
					};
					b1.Identifier = Guid.NewGuid ().ToString ("N");
					b1.SetFrameSize (new CGSize (btnFilterContact.Superview.Frame.Width - 22, CommonSetting.CustomizedMenuItemHeight));
					mi.View = b1;
					mi.Tag = i;
					tagMenus.Add (b1);
					if (i == _intFilterMode) {
						mi.State = NSCellStateValue.On;
					}
					m.AddItem (mi);
				}
				// Places the menu 6 points below the button, centred on it (button x plus half the
				// width difference), in window coordinates.
				var evtForMenu = NSEvent.OtherEvent (NSEventType.ApplicationDefined,
					btnFilterContact.Superview.ConvertPointToView (new CGPoint (
						btnFilterContact.Frame.X + (btnFilterContact.Frame.Width - m.Size.Width) / 2,
						btnFilterContact.Frame.Y - 6).ToInt (), null), 
					0, 0, btnFilterContact.Window.WindowNumber, btnFilterContact.Window.GraphicsContext, 15, 0, 0);
				NSMenu.PopUpContextMenu (m, evtForMenu, btnFilterContact);
			}catch(Exception ex){
				Log.Warning (ex, "btnFilterContact_Action");
			}
		}
		void txtSearch_Action(object sender,EventArgs e)
		{
			// Searching applies only while a contact list is showing; in other states, pressing
			// Return in the field does nothing. A usage event is recorded before filtering.
			if (_displayStatus != DisplayStatusEnum.DisplayRecord &&
				_displayStatus != DisplayStatusEnum.SelectRecord &&
				_displayStatus != DisplayStatusEnum.QueryNoRecord)
				return;
			TDConnector.Shares.Collect(CurrentDevice,AirModelKey.Contact,AirModelKey.SearchContact,"",FunctionSucceed.None);
			filterContact (txtSearch.StringValue);
		}
		void btnRefreshDevices_Action(object sender,EventArgs e)
		{
			// With a device selected, the button forces a fresh contact load. Otherwise, it
			// refreshes the device list unless a refresh is already running. The Start and End
			// events reach airSocket_CallBack, which starts and stops the spinner; End is raised
			// on the main thread.
			if (CurrentDevice != null) {
				loadContacts (CurrentDevice,true);
			} else {
				if (_socket.IsRefreshDevices)
					return;
				_socket.OnCallBack (AirMsgType.StartRefreshDevices);
				_socket.RefreshDevicesThread (new EventHandler ((s, e1) => {
					BeginInvokeOnMainThread(() => {
						_socket.OnCallBack (AirMsgType.EndRefreshDevices);
					});
				}),true,true);
			}
		}
		void btnSelectedDevice_Activated(object sender,EventArgs e)
		{
			// The menu opens only when the drop arrow is shown, a device is selected and the
			// socket reports more than one device. Picking a device calls loadContacts without
			// redo, so picking the current one does nothing.
			if (!((tbTwoIconButton)btnSelectedDevice).ShowRightImage)
				return;
			if(_currDevice == null || _socket.DeviceCount<=1)
				return;
			var menu = WinHelper.GetSelectDevicePopupMenu(_socket,_currDevice,WinHelper.SelectDevicePopupMenuTypeEnum.None,btnSelectedDevice,(s1,e1)=>{
				loadContacts(s1 as AirDevice,false);
			});
			var evt = NSEvent.OtherEvent (NSEventType.ApplicationDefined, 
				viewBack.Superview.ConvertPointToView(new CGPoint(viewBack.Frame.X, viewBack.Frame.Y - 4),null), 
				0, 0, viewBack.Window.WindowNumber, 
				viewBack.Window.GraphicsContext, 15, 0, 0);
			NSMenu.PopUpContextMenu (menu, evt, viewBack);
		}
		void btnBack_Activated(object sender, EventArgs e)
		{
			// Goes back to the device picker, which clears the current device, and resets the
			// device table's row drawing.
			DisplayStatus = DisplayStatusEnum.SelectDevice;
			((TBTableView)tbvDevices).Reset ();
		}

		/// <summary>
		/// 初始化控件的图片
		/// </summary>
		void initControlsImage()
		{
			// Sets the fixed icons for the back, device and refresh buttons; the drop arrow goes
			// on the device button's right image.
			btnBack.Image = CommonSetting.GoBackIcon;
			btnSelectedDevice.Image = ResourcesHelper.GetImage ("iphone-small.png");
			btnRefreshDevices.Image = CommonSetting.RefreshIcon;
			((tbTwoIconButton)btnSelectedDevice).RightImage = CommonSetting.CombinDownIcon;
		}
		public void IDispose ()
		{
		}
	}
}
