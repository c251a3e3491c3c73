/*
 * Drives the menu-bar popup panel: a window with a Devices tab, which lists the user's devices,
 * nearby devices and verified friends under group rows, and a Notification tab, which lists
 * received notifications. WindowDidLoad wires the controls, the table data sources and the
 * delegates, then subscribes to AirSocket callbacks, TransferManager.Shares task events and
 * AirConfig.Share property changes; WhenClose removes the same subscriptions. Socket and transfer
 * events are re-posted to the main thread, where they edit the shared _dsDevices list in place and
 * reload single rows or the whole table. Dropped or chosen files become TaskInfo entries through
 * newUpload. Alerts and sheets go through the _qAlert queue so only one is attached to the window
 * at a time, and IsSheetMode keeps the panel open while one shows.
 */
using System;
using System.Collections.Generic;
using AppKit;
using SeldeVia;
using CoreGraphics;
using Foundation;
using System.Threading;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Linq;
using quameVik.Android;

namespace GarroVik
{
	/// <summary>
	/// Registered with the Objective-C runtime under this name. The class also implements ICWindow,
	/// and several of those members here are empty handlers or return null.
	/// </summary>
	[Register("MenubarPanelController")]
	public class MenubarPanelController : NSWindowController,ICWindow
	{
		/// <summary>
		/// True while an alert, sheet or open panel belongs to the panel. Setting it copies the
		/// value into HoverLock on both tables, and turning it on forces the status item
		/// highlighted. Turning it off does not remove the highlight, which closePanel handles. The
		/// DidLostFocus handler in initControls reads the backing field, so the panel does not
		/// close on focus loss while this is set.
		/// </summary>
		public bool IsSheetMode {
			get {
				return _isSheetMode;
			}
			set {
				_isSheetMode = value;
				((TBTableView)tbvDevices).HoverLock = value;
				((TBTableView)tbvNotifys).HoverLock = value;

				if (value && !StatusItemView.IsHighlighted)
				{
					StatusItemView.IsHighlighted = true;
				}
			}
		}

		/// <summary>
		/// Status item the panel is placed under in openPanel. When it is null, statusRectForWindow
		/// returns an empty rect and closePanel neither unhighlights the item nor orders the window
		/// out.
		/// </summary>
		public StatusItemImageView StatusItemView { get; set; }

		/// <summary>
		/// Source of device, user and notification events. Only the two-argument constructor sets
		/// it. It must be set before the window loads, because initControls reads
		/// Socket.IsNotAccountLogin without a null check, while WindowDidLoad and WhenClose do
		/// check for null.
		/// </summary>
		public AirSocket Socket { get; set; }

		#region Constructors

		// Called when created from unmanaged code
		public MenubarPanelController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public MenubarPanelController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public MenubarPanelController() : base("MenubarPanel")
		{
			Initialize();
		}

		public MenubarPanelController(StatusItemImageView statusItemView,AirSocket socket) : base("MenubarPanel")
		{
			// Both properties are assigned before Initialize because reading Window there loads
			// the nib and runs WindowDidLoad, which subscribes to Socket and builds the tables
			// from it.
			StatusItemView = statusItemView;
			Socket = socket;
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
			// Reading Window makes NSWindowController load the MenubarPanel nib if it is not
			// loaded yet, so every constructor brings in the outlets and triggers WindowDidLoad at
			// this point.
			Window.UseAquaAppearnce();

		}

		#endregion

		//strongly typed window accessor
		public new MenubarPanel Window
		{
			get
			{
				// The nib's window must be a MenubarPanel, or this cast throws.
				return (MenubarPanel)base.Window;
			}
		}

		#region ICWindow
		public void InitControlTitles(ICWindowEventArgs e)
		{
			// Only the home button gets a localized tooltip here. WindowDidLoad calls this with
			// ICWindowEventArgs.Empty before wiring anything else.
			btnHome.ToolTip = ResourcesHelper.GetString ("PopupPanel_OpenMain_Tip");
		}

		public void Resize(ICWindowEventArgs e)
		{
		}

		public void Reload(ICWindowEventArgs e)
		{
			// Rebuilds the device rows from Socket, then reapplies the Transfer layout. The Module
			// setter only lays out a tab that is already selected, so this has a visible effect
			// only while tab 0 is showing. airSocket_CallBack calls this on DeviceChanged.
			loadtbvDevicesData ();
			Module = MenubarTabItemEnum.Transfer;
		}

		public void WhenClose(ICWindowEventArgs e)
		{
			// Undoes every subscription made in WindowDidLoad and initControls: both socket
			// events, the user refresh handler, the three TransferManager events and the AirConfig
			// listener. Handlers left attached to those shared objects would keep them referencing
			// this controller after the window closes.
			if (Socket != null) {
				Socket.CallBack -= airSocket_CallBack;
				Socket.CallBackForLogin -= airSocket_CallBack;

				if (Socket.User != null) {
					Socket.User.OnUserInfoRefresh -= refreshUserInfo;
				}
			}
			// _dsDevices is created in initControls, so it is still null if the window never
			// loaded.
			if (_dsDevices != null) {
                _dsDevices.Dispose();
			}

			TransferManager.Shares.TaskUpdate -= taskUpdate_CallBack;
			TransferManager.Shares.TaskUpdateForDevice -= taskUpdateForDevice_CallBack;
			TransferManager.Shares.BatchTaskUpdate -= batchTaskUpdate_CallBack;
			AirConfig.Share.PropertyChanged -= airConfig_PropertyChanged;

			// Stops the repeating timer that airConfig_PropertyChanged starts to animate the
			// Nearby group title.
			if (_tmrRefreshNearby != null) {
				_tmrRefreshNearby.Invalidate ();
				_tmrRefreshNearby = null;
			}

			// Detaches the window from this controller and lets AppKit release it once it closes.
			Window.WindowController = null;
			Window.ReleasedWhenClosed = true;
		}

		public void Active(ICWindowEventArgs e)
		{
		}

		/// <summary>
		/// This panel returns null here and for ViewController, so ICWindow callers get neither a
		/// controller nor a view controller from it.
		/// </summary>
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

		public void Deactivate(ICWindowEventArgs e)
		{

		}

		public void Load(ICWindowEventArgs e)
		{

		}

		public void AddOwner(ICWindowEventArgs e)
		{

		}
		/// <summary>
		/// Exposes the panel window's content view as the ICWindow view.
		/// </summary>
		public NSView View {
			get{ 
				return Window.ContentView;
			}
		}

		public void SendAction(string actionName,params object[] args)
		{
		}

		public AirDevice CurrentDevice {
			get {
				return null;
			}
			set {
			}
		}

		public string Url {
			get {
				return null;
			}
			set {
			}
		}

		public string Identify {
			get {
				return null;
			}
		}

		#endregion

		#region Init

		public override void WindowDidLoad()
		{
			base.WindowDidLoad();

			// The setup order matters. InitControlTitles, initControlActions and initControlsImage
			// only touch outlets. initControls then builds both tables, subscribes to the transfer
			// and config events and loads the device list. The socket handlers are attached last,
			// after _dsDevices exists, because they edit it.
			using (new NSAutoreleasePool ()) {
				InitControlTitles (ICWindowEventArgs.Empty);

				initControlActions ();
				initControlsImage ();
				initControls ();

				if (Socket != null)
				{
					// Removing each handler before adding it leaves exactly one registration if
					// WindowDidLoad ever runs again for the same socket.
					Socket.CallBack -= airSocket_CallBack;
					Socket.CallBack += airSocket_CallBack;
					// The sign-in is told on the login event, where UserLoginSuccess subscribes the
					// signed-in user.
					Socket.CallBackForLogin -= airSocket_CallBack;
					Socket.CallBackForLogin += airSocket_CallBack;

					// The panel loads at launch, before anyone signs in: with no user yet, the
					// sign-in subscribes it. WhenClose checks for null before removing it.
					if (Socket.User != null)
						Socket.User.OnUserInfoRefresh += refreshUserInfo;
				}
			}
		}

		/// <summary>
		/// The nickname label, the avatar and the level badge all route to head_Click, so a click
		/// on any part of the header opens the person centre.
		/// </summary>
		private void initControlActions()
		{
			(lblNikeName as ActionTextField).Activated += head_Click;
			(imgHead as ActionImageView).Activated += head_Click;
			(imgLevel as ActionImageView).Activated += head_Click;

			btnHome.Activated += btnHome_Activated;
			btnSettings.Activated += btnSettings_Activated;
			btnnDisturb.Activated += btnnDisturb_Activated;
		}

		private void initControlsImage()
		{
			imgTop.Image = ResourcesHelper.GetImage("menubar_top_bg.png");
			imgHead.Image = ResourcesHelper.GetImage("icon_person.png");
			btnSettings.Image = ResourcesHelper.GetImage("menubar_setting.png");
			btnHome.Image = ResourcesHelper.GetImage("menubar_home.png");
			btnnDisturb.Image = ResourcesHelper.GetImage("menubar_nDisturb_off.png");
			btnnDisturb.AlternateImage = ResourcesHelper.GetImage ("menubar_nDisturb_on.png");	
			// refreshUserInfo fills in the avatar, nickname and level from Socket.User. With no
			// user yet it only sets the default avatar.
			refreshUserInfo();
		}


		private void initControls()
		{
			NSWindow win = Window;
			win.AcceptsMouseMovedEvents = true;
			// The PopUpMenu level keeps the panel above normal windows. CanJoinAllSpaces,
			// Stationary and FullScreenAuxiliary let it appear on every Space and over full-screen
			// windows.
			win.Level = NSWindowLevel.PopUpMenu;
			win.CollectionBehavior = (NSWindowCollectionBehavior.CanJoinAllSpaces |
				                         NSWindowCollectionBehavior.Stationary |
				                         NSWindowCollectionBehavior.FullScreenAuxiliary);
			// A clear background with IsOpaque false lets the 2-point layer corner radius set
			// below show as rounded corners.
			win.BackgroundColor = NSColor.Clear;
			win.HasShadow = true;
			win.IsOpaque = false;
			win.Identifier = "Menubar";

			// The delegate receives the header image's height. When the window loses focus it
			// raises DidLostFocus, and the handler closes the panel unless IsSheetMode is on.
			TBWindowDelegate wd = new TBWindowDelegate (imgTop.Frame.Height);
			win.Delegate = wd;
			wd.DidLostFocus += (sender, e) =>
			{
				if(!_isSheetMode)
				{
					SetHasActivePanel(false,false);
				}
			};

			win.ContentView.WantsLayer = true;
			win.ContentView.Layer.CornerRadius = 2f;

        
            tbTabView ttv = tabView as tbTabView;

            // Without an account sign-in only the Devices tab exists. For that reason the code
            // that touches tab index 1 checks Items.Length first, in tabView_SelectedChanged and
            // airSocket_CallBack.
            if (Socket.IsNotAccountLogin)
            {
                ttv.Items = new TabViewItem[]{
                    new TabViewItem(ResourcesHelper.GetImage("menubar_top_device.png"), ResourcesHelper.GetImage("menubar_top_device_press.png"), ttv, ResourcesHelper.GetString("Menubar_Tab_Device"))
                };
            }
            else
            {
                ttv.Items = new TabViewItem[]{
                    new TabViewItem(ResourcesHelper.GetImage("menubar_top_device.png"), ResourcesHelper.GetImage("menubar_top_device_press.png"), ttv, ResourcesHelper.GetString("Menubar_Tab_Device")),
                    new TabViewItem(ResourcesHelper.GetImage("menubar_top_notify.png"), ResourcesHelper.GetImage("menubar_top_notify_press.png"), ttv, ResourcesHelper.GetString("Menubar_Tab_Notification"))
                };            
            }
            
			// Index 1 is the Notification tab, matching _notifyIndex.
			ttv.IgnoreDragDropIndex = 1;
			ttv.EdgeInsets = new NSEdgeInsets (5f, 0f, 0f, 0f);
			ttv.RegisterForDraggedTypes (new string[] { NSPasteboard.NSFilenamesType });
			ttv.SelectedChanged += tabView_SelectedChanged;
			ttv.Items [0].IsSelected = true;

			TBTableView ttbv = tbvDevices as TBTableView;
			// The devices data source is kept in _dsDevices because socket and transfer callbacks
			// edit its Items directly and reload rows by index. Those indices stay valid only
			// while the table's data source is this same object.
			_dsDevices = new TBTableViewDataSourceForDevices ("MenubarPanelController.Devices",tbvDevices);
			_dsDevices.IsFromMenubar=false;
			// tbvDevices_IsGroup marks group rows, which get GroupRowHeight 32.
			// tbvDevices_GetHeightForRow gives placeholder rows 80 and every other row the table's
			// RowHeight. Row clicks come back through Activated to tbvDevices_Activated.
			tbTableViewDelegateForMenubarDevices ddtv = new tbTableViewDelegateForMenubarDevices (ttbv, null);
			ddtv.Activated += tbvDevices_Activated;
			ddtv.AllowsSelection = false;
			ddtv.IsFromMenubar=true;
			ddtv.GroupRowHeight=32;
			ddtv.IsGroupItem += tbvDevices_IsGroup;
			ddtv.GetHeightForRow+=tbvDevices_GetHeightForRow;


			ttbv.AllowsHover=true;
			ttbv.DataSource = _dsDevices;
			ttbv.Delegate = ddtv;
			//Add Hover Idenifiers
			//When users move the mouse to a Row, the views below will be shown.
			ttbv.HoverIdentifiers.Add ("action_add",TableRowMouseHoverEnum.Show);
            // These identifiers name subviews inside the device cells. tableView_OnRowViewHidden
            // is asked about the same identifiers and sets Hidden for the rows where the view does
            // not apply.
            ttbv.HoverIdentifiers.Add("action_vnc", TableRowMouseHoverEnum.Show);
            ttbv.HoverIdentifiers.Add("action_file", TableRowMouseHoverEnum.Show);
			ttbv.HoverIdentifiers.Add ("action_delete",TableRowMouseHoverEnum.Show);
			//When users move the mouse away from a Row, the views below will be shown.
			ttbv.HoverIdentifiers.Add ("status",TableRowMouseHoverEnum.Hide);
			ttbv.HoverIdentifiers.Add ("TipCountOfFileTransfer",TableRowMouseHoverEnum.Hide);

			// Registers the table for file drops. onDraggingUpdated picks the row under the cursor
			// and decides whether to accept, and onPerformDragOperation starts the upload.
			ttbv.RegisterForDraggedTypes (new string[] { NSPasteboard.NSFilenamesType.ToString () });
			ttbv.OnDraggingUpdated+= onDraggingUpdated;
			ttbv.OnPerformDragOperation+= onPerformDragOperation;
			ttbv.DoubleClick += tableView_DoubleClick;
			ttbv.OnRowViewHidden+= tableView_OnRowViewHidden;

			ttbv = tbvNotifys as TBTableView;
			// _dsNotifys is created by its field initializer, so only its table is attached here.
			// When the list empties, IsEmptyEvent reassigns Module, which swaps in the empty-state
			// view if the Notification tab is the selected one.
			_dsNotifys.TableView = ttbv;
			_dsNotifys.IsEmptyEvent += (sender, e) => {
				Module = MenubarTabItemEnum.Notification;
			};

			// Notification rows have no selection and build their own row and cell views through
			// the two callbacks. Delete buttons inside the cells are wired as each cell is made.
			tbTableViewDelegate tv = new tbTableViewDelegate (ttbv);
			tv.GetCoreGetRowView += tbvNotifys_GetCoreGetRowView;
			tv.GetTableCellViewForItem += tbvNotifys_GetTableCellViewForItem;
			tv.AllowsSelection = false;

			ttbv.AllowsHover=true;
			ttbv.DataSource = _dsNotifys;
			ttbv.Delegate = tv;
			ttbv.HoverIdentifiers.Add ("action_delete",TableRowMouseHoverEnum.Show);
			ttbv.DoubleClick += tableView_DoubleClick;

			(imgGeneral as tbDrawItemsImage).OnDraggingUpdated += imageView_OnDraggingUpdated;
			(imgGeneral as tbDrawItemsImage).OnPerformDragOperation += imageView_OnPerformDragOperation;
			(imgGeneral as tbDrawItemsImage).ButtonClick += imgGeneral_ButtonClick;

			(lblNikeName as ActionTextField).AddHandCursor = true;
			(imgHead as ActionImageView).AllowAddHandCursor = true;
			(imgLevel as ActionImageView).AllowAddHandCursor = true;

			// Applied after the tabs exist and tab 0 is selected, so the Devices scroll view gets
			// its frame below the tab bar.
			Module = MenubarTabItemEnum.Transfer;
			setbtnDisturb ();

			// Repairs stored transfer states and hands transfers that were never committed to
			// TaskCommit before the panel starts listening for task events.
			checkFileTransferDB();
			// Each handler is removed before it is added, so repeated setup keeps one subscription
			// per event.
			TransferManager.Shares.TaskUpdate -= taskUpdate_CallBack;
			TransferManager.Shares.TaskUpdateForDevice -= taskUpdateForDevice_CallBack;
			TransferManager.Shares.BatchTaskUpdate -= batchTaskUpdate_CallBack;

			TransferManager.Shares.TaskUpdate += taskUpdate_CallBack;
			TransferManager.Shares.TaskUpdateForDevice += taskUpdateForDevice_CallBack;
			TransferManager.Shares.BatchTaskUpdate += batchTaskUpdate_CallBack;

			AirConfig.Share.PropertyChanged -= airConfig_PropertyChanged;
			AirConfig.Share.PropertyChanged += airConfig_PropertyChanged;

			// The first device list load comes last, after the data source, the delegates and the
			// event handlers are in place.
			loadtbvDevicesData ();
			btnnDisturb.Hidden = false;
		}

		/// <summary>
		/// Syncs the do-not-disturb button's tooltip, state and images, and the status item's
		/// HasDisturb, with AirConfig.Share.IsDoNotDisburb. Only btnnDisturb_Activated passes
		/// showWarn, which also shows a WarnController that closes itself after 3 seconds. The
		/// config listener and initControls resync without that warning.
		/// </summary>
		private void setbtnDisturb(bool showWarn = false)
		{
			btnnDisturb.ToolTip =ResourcesHelper.GetString(AirConfig.Share.IsDoNotDisburb ? "Menubar_NotDisturb_On_Tooltip" : "Menubar_NotDisturb_Off_Tooltip");
			btnnDisturb.State = AirConfig.Share.IsDoNotDisburb ? NSCellStateValue.On : NSCellStateValue.Off;
            btnnDisturb.Image = ResourcesHelper.GetImage(AirConfig.Share.IsDoNotDisburb ? "menubar_nDisturb_on.png" : "menubar_nDisturb_off.png");
            btnnDisturb.AlternateImage = ResourcesHelper.GetImage(AirConfig.Share.IsDoNotDisburb ? "menubar_nDisturb_on.png" : "menubar_nDisturb_off.png");

			if (StatusItemView != null) {
				StatusItemView.HasDisturb = AirConfig.Share.IsDoNotDisburb;
			}

			if (showWarn) {
				//防止重新赋值
				if (_warnWindow == null)
				{
					_warnWindow = new WarnController ();
				}

				// The warning is shown on the screen of the main controller's window, not on the
				// panel's screen.
				var screen = AppDelegate.Share.MCController.Window.Screen;

				_warnWindow.ShowWindow (null);
				_warnWindow.SetDisturbState = (btnnDisturb.State == NSCellStateValue.On);
				_warnWindow.Display (screen);
				// Any earlier close timer is cancelled, so a second quick toggle gets its own full
				// 3 seconds.
				if (_tmrCloseWarn != null) {
					_tmrCloseWarn.Invalidate ();
					_tmrCloseWarn = null;
				}
				// One-shot timer. After 3.0 seconds it closes the warning and clears _warnWindow,
				// so the next toggle creates a new one.
				_tmrCloseWarn = NSTimer.CreateScheduledTimer (3.0,(a)=>{
					if(_warnWindow!=null){
						_warnWindow.Close ();
						_warnWindow=null;
					}
				});
			}
		}

		/// <summary>
		/// e is the newly selected tab index, and -1 means no selection. Module is set to the
		/// matching value, which lays out the tab now that it is selected, and the switch is
		/// reported. The bounds check keeps ShowTip from being cleared on a tab that does not exist
		/// when only one tab is present.
		/// </summary>
		private void tabView_SelectedChanged(object sender,int e)
		{
			if (e != -1) {
				if (e == 0) {
					Module = MenubarTabItemEnum.Transfer;
					TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupTabDevice,"");
				} 
				else if (e==1) {
					Module = MenubarTabItemEnum.Notification;
					TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupTabNotify,"");
				}  

				if (e < (tabView as tbTabView).Items.Length) {
					(tabView as tbTabView).Items [e].ShowTip = false;
				}
			}
		}

		private void btnnDisturb_Activated(object sender, EventArgs e)
		{
			// Reads the button's State after the click and stores 1 for On and 0 otherwise.
			// setbtnDisturb(true) then redraws from that stored value and shows the warning.
			AirConfig.Share.DoNotDisburb = btnnDisturb.State == NSCellStateValue.On ? 1 : 0;

			setbtnDisturb (true);

			TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupDoNoDisturb,AirConfig.Share.DoNotDisburb.ToString());
		}

		/// <summary>
		/// Builds a Custom-type notification with the app's own name and no device, then raises it
		/// as SocketNotify through AirSocket.Shares. When this panel receives a Custom
		/// notification, airSocket_CallBack does not add it to the notification list.
		/// </summary>
		private void showNotify(string msg)
		{
			AirNotify notify = new AirNotify ();
			notify.ApkID = "setdisturb";
			notify.Content = msg;
			notify.Identifier = notify.ApkID;
			notify.Title = LocalizationExtensions.LocalString ("Notify_System_Notify_Text");
			notify.Device = null;
			notify.Date = DateTime.Now;
			notify.AppInfo = new AppInfo () { Name = Common.GetApplicationName () };
			notify.NotifyType = AirNotifyType.Custom;
			notify.ShowDeviceInfo = false;

			AirSocket.Shares.OnCallBack (AirMsgType.SocketNotify, notify);
		}

		private void btnSettings_Activated (object sender, EventArgs e)
		{
			TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupSettings,"");
			// The settings menu is built once and reused. Each item's key equivalent, p, c, f or
			// q, is also the value menuItem_Click switches on, so the letters must stay in step
			// with that switch.
			if (_menu == null)
			{
				_menu = new NSMenu ("Settings");
				_menu.AddItem (new NSMenuItem (ResourcesHelper.GetString("MainMenu_Preference"), "p", menuItem_Click));
				_menu.AddItem (new NSMenuItem (ResourcesHelper.GetString("MainMenu_Update"), "c", menuItem_Click));
				_menu.AddItem (new NSMenuItem (ResourcesHelper.GetString("MainMenu_Feedback"), "f", menuItem_Click));
				_menu.AddItem (NSMenuItem.SeparatorItem);
				_menu.AddItem (new NSMenuItem (ResourcesHelper.GetString("MainMenu_Exit"), "q", menuItem_Click));
			}

			// An application-defined event placed 8 points below the settings button's origin,
			// converted to window coordinates, tells PopUpContextMenu where to open the menu.
			var ne = NSEvent.OtherEvent (NSEventType.ApplicationDefined, 
				                 Window.ContentView.ConvertPointToView(new CGPoint(btnSettings.Frame.X, btnSettings.Frame.Y - 8), null),
				                 0,0,btnSettings.Window.WindowNumber, btnSettings.Window.GraphicsContext,15,0,0);
			NSMenu.PopUpContextMenu(_menu, ne, btnSettings);

		}

		private void btnHome_Activated (object sender, EventArgs e)
		{
			try {
				TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupHome,"");

				// Brings the main window forward. The app is activated, HidesOnDeactivate is
				// turned off so the window stays visible after the app loses focus, the window is
				// made key, the panel closes and StartHomePageWatch is raised. Nothing happens if
				// MCController is null, and exceptions are only logged.
				AppDelegate appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                MCController mc = appDelegate.MCController;

				if (mc != null) {
					NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
					mc.Window.HidesOnDeactivate = false;
					mc.Window.MakeKeyAndOrderFront(null);
                    mc.ShowWindow (appDelegate);

					SetHasActivePanel (false,false);
					AirSocket.Shares.OnCallBack (AirMsgType.StartHomePageWatch);
				}
			} catch (Exception ex) {
				Log.Warning(ex,"btnHome_Activated");
			}
		}

		private void menuItem_Click(object sender, EventArgs e)
		{
			var item = sender as NSMenuItem;

			// Uses the key equivalents set in btnSettings_Activated. For q the report is sent
			// before ExitApp runs.
			switch (item.KeyEquivalent) {
			case "p":
				AppDelegate.Share.ShowSetting ();
				TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupSettingsPreference,"");
				break;
			case "c":
				AirHelper.CheckSoftUpdate (true, null);
				TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupSettingsUpdate,"");
				break;
			case "f":
				AppDelegate.Share.ShowFeedback ();
				TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupSettingsFeedback,"");
				break;
			case "q":
				TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupSettingsQuit,"");
				AppDelegate.Share.ExitApp ();
				break;
			}
		}

		#endregion

		#region head_Click

		private void head_Click(object sender, EventArgs e)
		{
			// The click is reported even when there is no MC to open the person centre.
			TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupOpenPersonCenter,"");
			if (AppDelegate.Share.MC != null) {
				AppDelegate.Share.MC.SendAction ("openPersonCenter", null);
			}
		}

		#endregion

		#region image drag over

		/// <summary>
		/// Drops on the empty-state image are accepted only on the Devices tab and only when the
		/// device list holds exactly one item. onPerformDragOperation then sends the drop to row 0
		/// whenever Count is 1.
		/// </summary>
		private NSDragOperation imageView_OnDraggingUpdated (NSImageView imageView, NSDraggingInfo sender)
		{
			if (Module != MenubarTabItemEnum.Transfer || _dsDevices.Count != 1) {
				return NSDragOperation.None;
			} else {
                return NSDragOperation.Copy;
			}
		}

		private bool imageView_OnPerformDragOperation (NSImageView imageView, NSDraggingInfo sender)
		{
			return onPerformDragOperation (tbvDevices, sender);
		}

		#endregion

		#region drag drop

		/// <summary>
		/// Moves HoverRow to the row under the cursor and accepts a copy only for a valid device.
		/// Friend rows need at least one pasteboard item that is a file URL to an existing regular
		/// file, because File.Exists is false for folders. Other devices accept any drag. Group and
		/// placeholder rows carry IsValid false and refuse. An exception leaves accept false, so
		/// the drag is refused.
		/// </summary>
		private NSDragOperation onDraggingUpdated(NSTableView tableView,NSDraggingInfo sender)
		{
            bool accept = false;

			try {

				// DraggingLocation is in window coordinates. Converting from a null view maps it
				// into the table's coordinates for GetRow.
				var screenPoint = tableView.ConvertPointFromView(sender.DraggingLocation, null);

				nint row = tableView.GetRow (screenPoint);
				(tableView as TBTableView).HoverRow = row;
				TBTableViewDataSourceForDevices ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				if (row != -1 && row < ds.Count) {
					AirDevice dev = ds.Items [(int)row];
					bool isSendMail = dev.TransferFrom == AirTransferFrom.Friend;
					if (dev.IsValid) {
						if (isSendMail) {
                            foreach (var x in sender.DraggingPasteboard.PasteboardItems)
							{
								var path = x.GetStringForType("public.file-url");
                                if (path.IsNotEmpty())
                                {
                                    accept = File.Exists(NSUrl.FromString(path).Path);
                                    if (accept) break;
                                }
							}
						} else {
							accept = true;//手机
						}
					}
				}
			} catch (Exception ex) {
                Log.Warning(ex,"MenubarPanelController.OnDraggingUpdated");
			} 
			if (!accept) {
				return NSDragOperation.None;
			} else {
                return NSDragOperation.Copy;
			}
		}


		/// <summary>
		/// Picks the target row: row 0 when the list holds one item, otherwise the row under the
		/// drop point. It then collects every file URL on the pasteboard and counts files and
		/// folders for the report. URLs that are neither an existing file nor an existing folder
		/// are still uploaded. It returns false for an invalid device, for an IsGarroVik2x device
		/// on tbvDevices, or when there are no URLs. Otherwise it returns true, including for row
		/// -1 and after a logged exception.
		/// </summary>
		private bool onPerformDragOperation(NSTableView tableView, NSDraggingInfo sender)
		{
			try {
				// Tells whether the given table is tbvDevices by comparing hash codes. The
				// IsGarroVik2x check below applies only in that case.
				bool isDevice = tableView.GetHashCode () == (tbvDevices as TBTableView).GetHashCode();

				var ds = tableView.DataSource as TBTableViewDataSourceForDevices;

				nint row = -1;
				// With a single item, a drop anywhere goes to that item, which is also how drops
				// on the empty-state image are handled.
				if (ds.Count == 1) {
					row= 0;
				} else {
					var location = tableView.ConvertPointFromView(sender.DraggingLocation, null);
					row = tableView.GetRow (location);
				}

				if (row != -1) {
					AirDevice dev = ds.Items [(int)row];
					if (!dev.IsValid) {
						return false;
					}

                    int file_count = 0, folder_count = 0;

                    Foundation.NSUrl[] urls;
                    var _files = new List<NSUrl>();
                    foreach (var f in sender.DraggingPasteboard.PasteboardItems)
                    {

                        var path = f.GetStringForType("public.file-url");
                        if (path.IsNotEmpty())
                        {
                            NSUrl url = NSUrl.FromString(path);
                            if (File.Exists(url.Path))
                            {
                                file_count++;
                            }
                            else if (Directory.Exists(url.Path))
                            {
                                folder_count++;
                            }

                            _files.Add(url);
                        }
                    }

                    // A null urls marks a drop with no usable paths. ToArray copies the list, so
                    // clearing _files afterwards does not affect urls.
                    urls = _files.Count > 0 ? _files.ToArray() : null;
                    // Devices that match IsGarroVik2x get an update prompt instead, and the drop is
                    // refused.
                    if (isDevice && AirHelper.IsGarroVik2x(dev))
                    {
                        var alert = new AirAlert("", ResourcesHelper.GetString("Common_HowtoUpdate_Text"), ResourcesHelper.GetString("Common_Cancel"), ResourcesHelper.GetString("Common_Device_Update"));
                        alert.Action = (code) =>
                        {
                            if (code == AirAlert.DefaultButton)
                            {
                                SetHasActivePanel(false,true);

                                AppDelegate.Share.ShowUpdateDeviceGuid();
                            }
                        };
                        addAlert(alert);
                        return false;
                    }

                    

                    _files.Clear();
                    _files = null;

                    if (urls == null)
                    {
                        return false;
                    }

					newUpload (dev, urls);

					// The report payload is compact JSON. For example, two files and one folder
					// give file_count 2, folder_count 1 and the device's TransferFrom as an
					// integer.
					JObject jo = new Newtonsoft.Json.Linq.JObject ();
					jo.Add ("file_count", file_count);
					jo.Add ("folder_count", folder_count);
					jo.Add ("transfer_from" ,(int)dev.TransferFrom);
					var n = jo.ToString (Newtonsoft.Json.Formatting.None);

					TDConnector.Shares.Collect(dev,AirModelKey.PopupWindow,AirModelKey.PopupDragFileTransfer,n);
				}
			} catch (Exception ex) {
				Log.Warning(ex,"MenubarPanelController.OnPerformDragOperation");
			} 
			return true;
		}

		#endregion


		#region tableView_HoverEvent

		/// <summary>
		/// Repaints the previous and the new hover rows. Named labels get IsSelected, action icons
		/// get IsSelected, and the progress bar switches between hover and normal colours,
		/// depending on whether the row is the new one. Index -1 and rows at or past RowCount are
		/// skipped, and any exception is logged.
		/// </summary>
		private void tableView_HoverEvent(object sender, ShouldSelectRowEventArg e)
		{
			try {

				var tableView = sender as NSTableView;

				int[] ids = new int[]{ e.OldSelectedRow, e.NewSelectedRow };
				for(int i=0;i < ids.Length;i++)
				{
					var row = ids[i];
					if(row!=-1)
					{
						bool hover = row == e.NewSelectedRow;
						if (row < tableView.RowCount) {
							// With makeIfNecessary false, GetRowView returns only rows the table
							// has already built, so rows that are off screen are left alone.
							var rowView = tableView.GetRowView (row, false);
							if (rowView != null) {
								foreach (var v in rowView.Subviews) {
									foreach (var item in v.Subviews) {
										if (!string.IsNullOrEmpty (item.Identifier)) {
											var key = item.Identifier;
											switch (key) {
											case "name":
											case "mobile":
											case "status":
											case "taskstatus":
											case "description":
											case "content":
											case "title":
											case "from":
											case "time":
												(item as tbILabel).IsSelected=hover;
												break;
											case "action_vnc":
											case "action_file":
											case "action_add":
											case "action_delete":
											case "action_task_delete":
												(item as tbIView).IsSelected = hover;
												break;
											case "imgprogress":
												(item as tbProgressbarImageView).BackGroundColor = (hover ? ThemeColor.SteelBlue : ThemeColor.TableRowTopLineColor);
												(item as tbProgressbarImageView).ProgressColor =(hover? ThemeColor.Chartreuse:ThemeColor.LimeGreen);
                                                item.NeedsDisplay = true;
												break;
											default:
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Log.Warning (ex, "MenubarPanelController.tableView_HoverEvent");
			} 
		}

		/// <summary>
		/// Routes each hideable subview identifier to its rule. Every rule only ever sets Hidden to
		/// true and never sets it back to false. Identifiers without a rule are not touched, and
		/// exceptions are logged.
		/// </summary>
		private void tableView_OnRowViewHidden(object sender,RowViewHiddenEventArg e)
		{
			try
			{
				if (e.Identify.Compare ("TipCountOfFileTransfer")) {
					setTipCountOfFileTransferState (sender, e);
				} else if (e.Identify.Compare ("action_vnc")) {
					setAction_vncState (sender, e);
				} else if (e.Identify.Compare ("action_add")) {
					setAction_addState(sender,e);
				} else if (e.Identify.Compare ("friend_status")) {
					setFriend_StatusState (sender,e);
				} else if (e.Identify.Compare ("action_file")) {
					setAction_fileState (sender,e);
				}
			}
			catch(Exception ex)
			{
				Log.Warning (ex, "tableView_OnRowViewHidden");
			} 
		}

        /// <summary>
        /// The vnc action stays only on non-iOS devices in the user's own device group. iOS
        /// devices, nearby and friend rows and group rows hide it. Rows past the end return without
        /// a change.
        /// </summary>
        private void setAction_vncState(object sender, RowViewHiddenEventArg e)
        {
            TBTableViewDataSourceForDevices ds = (sender as TBTableView).DataSource as TBTableViewDataSourceForDevices;
            if (e.Row >= ds.Items.Count) return;
            AirDevice dev = ds.Items[e.Row];

            if (dev.DeviceType == AirDeviceType.iOS || dev.TransferFrom != AirTransferFrom.Transfer || dev.IsGroupRow)
            {
                e.Hidden = true;
            }
        }


        /// <summary>
        /// Group rows hide the file action. A friend row hides it only when it is an AirFriend
        /// still being verified, and every other row keeps it.
        /// </summary>
        private void setAction_fileState(object sender,RowViewHiddenEventArg e)
        {
            TBTableViewDataSourceForDevices ds = (sender as TBTableView).DataSource as TBTableViewDataSourceForDevices;
            if (e.Row >= ds.Items.Count) return;
            AirDevice dev = ds.Items[e.Row];
            if (dev.IsGroupRow)
            {
                e.Hidden = true;
            }
            else
            {
                //未验证通过
                if (dev.TransferFrom == AirTransferFrom.Friend)
                {
                    AirFriend aFrd = dev as AirFriend;
                    if (aFrd != null && aFrd.IsVerifying)
                    {
                        e.Hidden = true;
                    }
                }
            }
        }

		/// <summary>
		/// The add-friend action shows only on nearby device rows that are not group rows, that
		/// have a mail and that are not the signed-in account itself. A row is the signed-in
		/// account when both Mail matches Account and AccountId matches. Unlike the other rules,
		/// this one also hides the view for a row past the end. When the socket is invalid, isMe is
		/// false.
		/// </summary>
		private void setAction_addState(object sender,RowViewHiddenEventArg e)
		{
			TBTableViewDataSourceForDevices ds = (sender as TBTableView).DataSource as TBTableViewDataSourceForDevices;
			if (e.Row >= ds.Items.Count) {
				e.Hidden = true;
				return;
			}

			AirDevice dev = ds.Items [e.Row];

			AirSocket asocket = AirSocket.Shares;
			bool isMe = asocket.Invalid () ? false : dev.Mail.Compare (asocket.User.Account) && dev.AccountId.Compare (asocket.User.AccountId);
			bool isnotCloud = dev.Mail.IsEmpty ();

			if (dev.TransferFrom != AirTransferFrom.Nearby || dev.IsGroupRow || isMe || isnotCloud) {
				e.Hidden = true;
			} 
		}

		/// <summary>
		/// The friend status view is kept only on nearby device rows, never on group rows.
		/// </summary>
		private void setFriend_StatusState(object sender,RowViewHiddenEventArg e)
		{
			TBTableViewDataSourceForDevices ds = (sender as TBTableView).DataSource as TBTableViewDataSourceForDevices;
			if (e.Row >= ds.Items.Count) return;
			AirDevice dev = ds.Items [e.Row];
			if (dev.TransferFrom != AirTransferFrom.Nearby || dev.IsGroupRow) {
				e.Hidden = true;
			}
		}

		/// <summary>
		/// TaskProgressValue -1 means no upload progress is shown. The transfer count tip appears
		/// only then, and never on group rows.
		/// </summary>
		private void setTipCountOfFileTransferState(object sender,RowViewHiddenEventArg e)
		{
			TBTableViewDataSourceForDevices ds = (sender as TBTableView).DataSource as TBTableViewDataSourceForDevices;
			if (e.Row >= ds.Items.Count) return;
			AirDevice dev = ds.Items [e.Row];
			if (dev.TaskProgressValue != -1 || dev.IsGroupRow) {
				e.Hidden = true;
			}
		}

		/// <summary>
		/// Placeholder rows, with DeviceID #devices_none# or #nearbys_none#, are 80 points tall.
		/// Every other row, including an index past the end, uses the table's RowHeight. The
		/// 32-point group height is set separately through GroupRowHeight.
		/// </summary>
		private int tbvDevices_GetHeightForRow(NSTableView tableView,int row)
		{
			int defheight = (int)tableView.RowHeight;

			var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
			if (ds != null) {
				if (row >= ds.Count)
					return defheight;
				AirDevice dev = ds.Items [row];
                if (dev.DeviceID.Compare("#devices_none#") || dev.DeviceID.Compare("#nearbys_none#"))
                {
					return 80;
				}
			}
			return defheight;
		}

		/// <summary>
		/// A data source of another type makes ds null. The resulting exception is swallowed, and
		/// the row counts as a normal row.
		/// </summary>
		private bool tbvDevices_IsGroup(NSTableView tableView, int row)
		{
			bool result = false;
			try {
				if (tableView.DataSource == null)
					return false;
				TBTableViewDataSourceForDevices ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				if (row >= ds.Count)
					return false;
				result = ds.Items [row].IsGroupRow;
			} catch {

			}
			return result;
		}

		#endregion

		#region DoubleClick

		/// <summary>
		/// Acts on HoverRow, not the clicked row. A notification opens the system-notification view
		/// when IsSystemNotication is set, and the notification itself otherwise. A device row
		/// opens its file transfer view. The report is sent whether or not MC exists.
		/// </summary>
		private void tableView_DoubleClick(object sender,EventArgs e)
		{
			try
			{
				var tableView = sender as TBTableView;
				var row = tableView.HoverRow;
				if (row!=-1 && row < tableView.RowCount) {
					if (tableView.GetHashCode () == (tbvNotifys as TBTableView).GetHashCode ()) {
						var ds = tableView.DataSource as TBTableViewDataSourceForNotify;
						AirNotify notify = ds.Items [(int)row];
						if (AppDelegate.Share.MC != null) {
							if (notify.IsSystemNotication) {
								AppDelegate.Share.MC.SendAction ("openSystemNotify", "");
							} else {
								AppDelegate.Share.MC.SendAction ("Open_Notify", notify);
							}
						}

						TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupDoubleClickToNotify,"");
					} else {
						var ds = tableView.DataSource as TBTableViewDataSourceForDevices;
						AirDevice dev = ds.Items [(int)row];
						if (AppDelegate.Share.MC != null) {
							AppDelegate.Share.MC.SendAction ("openFileTransfer", dev);
						}

						AirModelKey key = AirModelKey.None;
						if (tableView.GetHashCode () == (tbvDevices as TBTableView).GetHashCode ())
						{
							key = AirModelKey.PopupDoubleClickToDevice;
						}

						if (key != AirModelKey.None) {
							TDConnector.Shares.Collect (dev, AirModelKey.PopupWindow, key, "");
						}
					}
				}
			}
			catch(Exception ex)
			{
				Log.Warning (ex, "tableView_DoubleClick");
			} 
		}


		#endregion

		#region clickAction

		/// <summary>
		/// Raised by a clickable subview inside a device row. The subview's Identifier selects the
		/// action, and RowForView gives the row, which indexes _dsDevices directly because that is
		/// the table's data source. action_add sends a friend request after confirmation,
		/// action_vnc sends Open_AirMirror, action_file opens the file picker, and
		/// action_task_delete cancels every transfer to the device.
		/// </summary>
		private void tbvDevices_Activated(object sender, EventArgs e)
		{
			string key = (sender as NSView).Identifier;
			var row = tbvDevices.RowForView(sender as NSView);
			if (row != -1 && row < tbvDevices.RowCount) {
				
				AirDevice dev = _dsDevices.Items[(int)row];

				switch (key) {
				case "action_add":
                    {
                        try
                        {
                            if (Socket.IsNotAccountLogin)
                            {
                                // With no account sign-in, showBuyPremium shows the sign-in prompt
                                // rather than the purchase dialog.
                                showBuyPremium(null);
                            }
                            else if (dev != null && !dev.Mail.IsEmpty())
                            {
                                TDConnector.Shares.Collect(dev, AirModelKey.PopupWindow, AirModelKey.PopupAddFriendFromNearby, "");

                                AirAlert alert = new AirAlert(string.Format(ResourcesHelper.GetString("Transfer_Nearby_AddFriend_Title"), dev.Mail),
                                    ResourcesHelper.GetString("Common_OK"),
                                    ResourcesHelper.GetString("Common_Cancel"),
                                    ResourcesHelper.GetString("Transfer_Nearby_AddFriend_Text")
                                );
                                alert.Icon = ResourcesHelper.GetImage("add_friend.png");
                                alert.Action = (code) =>
                                {
                                    TDConnector.Shares.Collect(dev, AirModelKey.PopupAddFriendFromNearby, code == AirAlert.DefaultButton ? AirModelKey.PopupAddFriendFromNearbyProceed : AirModelKey.PopupAddFriendFromNearbyCancel, "");

                                    if (code == AirAlert.DefaultButton)
                                    {
                                        // Socket.AddFriend runs on a background thread. Its result
                                        // is handed to the main thread before alerts are shown or
                                        // FriendAddPending is raised, and a null result shows
                                        // nothing.
                                        Thread thrAdd = new Thread(new ThreadStart(()=>{
                                            try
                                            {
                                                var aFrd = Socket.AddFriend("", dev.Mail);
                                                if(aFrd != null)
                                                {
                                                    BeginInvokeOnMainThread(()=>{
                                                        if(aFrd.IsValid)
                                                        {
                                                            Socket.OnCallBack(AirMsgType.FriendAddPending, aFrd);
                                                            this.addAlert(new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Transfer_Friend_Request")) { Icon = ResourcesHelper.GetImage("send_request.png") });
                                                        }
                                                        else
                                                        {
                                                            // An Exists error gets its own message, and any
                                                            // other failure uses the generic add-friend failure
                                                            // text.
                                                            this.addAlert(new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString(aFrd.ErrorCode == AirFriendErrCode.Exists ? "Transfer_Friend_Exists" : "Transfer_Nearby_AddFriend_Fail")) { IsWarn = true });
                                                        }
                                                    });
                                                }
                                            }
                                            catch(Exception ex)
                                            {
                                                Log.Warning(ex,"tbvNearbys_Activated.action_add.thread");
                                            }
                                        })){ IsBackground = true };

                                        thrAdd.Start();
                                    }
                                };
                                addAlert(alert);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "tbvNearbys_Activated.action_add");
                        }
                    }
					break;
				case "action_vnc":
                    {
                        TDConnector.Shares.Collect(dev, AirModelKey.PopupWindow, AirModelKey.PopupOpenAirMirror, "");

                        if (AppDelegate.Share.MC != null)
                        {
                            AppDelegate.Share.MC.SendAction("Open_AirMirror", dev);
                        }
                    }
                    break;
				case "action_file":
					{
						addFileWithOpenPanel (dev);
					}
					break;
				case "action_task_delete":
					{
						var jo = new Newtonsoft.Json.Linq.JObject ();
						jo.Add ("transfer_from" ,(int)dev.TransferFrom);
						var n = jo.ToString (Newtonsoft.Json.Formatting.None);
						TDConnector.Shares.Collect(dev,AirModelKey.PopupWindow,AirModelKey.PopupCancelTransfer,n);

						// The cancel is reported first, with the device's TransferFrom as JSON,
						// and then every transfer to that device is cancelled.
						TransferManager.Shares.CancelAllWithDevice (dev);
					}
					break;
				default:
					break;
				}
			}
		}


		/// <summary>
		/// Only action_delete is handled. It removes the notification at that row and reloads the
		/// whole table, and indices past RowCount are ignored. Each cell's delete view is connected
		/// to this handler in tbvNotifys_GetTableCellViewForItem.
		/// </summary>
		private void tbvNotifys_Activated(object sender, EventArgs e)
		{
			string key = (sender as NSView).Identifier;
			int row = (int)tbvNotifys.RowForView(sender as NSView);
			if (row != -1 && row < tbvNotifys.RowCount) {
				switch (key) {
				case "action_delete":
					{
						_dsNotifys.RemoveAt (row);
						tbvNotifys.ReloadData ();
						TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupRemoveNotify,"");
					}
					break;
				default:
					break;
				}
			}
		}

		#endregion

		#region TableView - tbvNotifys

		/// <summary>
		/// Row views are reused with the notification's PID as the identifier. When none is free, a
		/// new TBTableRowView with a bottom line is created under that identifier. Exceptions are
		/// logged and give null.
		/// </summary>
		private NSTableRowView tbvNotifys_GetCoreGetRowView (NSTableView tableView, int row)
		{
			NSView result = null;
			try
			{
				TBTableViewDataSourceForNotify ds = tableView.DataSource as TBTableViewDataSourceForNotify;
				if (row > ds.Count)
					return null;
				string id = ds.Items[row].PID;
				result = tableView.MakeView (id, tableView);
				if(result==null)
				{
					TBTableRowView trw = new TBTableRowView ();
					trw.Reset ();
					trw.DrawBottomLine = true;
					trw.Identifier=id;
					result = trw;
				}
			}
			catch(Exception ex)
			{
				Log.Warning(ex,"MenubarPanelController.tbvNotifys_GetCoreGetRowView");
			}
			return result as TBTableRowView;
		}

		/// <summary>
		/// Fills the notify column cell. It first chooses an icon, then sets the title, content,
		/// delete, from and time subviews by Identifier. Icons that are not on disk are fetched on
		/// background threads recorded in _dictLoadNotifyIcon under the friend ID or ApkID, so a
		/// key already being fetched is not fetched twice. Each thread removes its key when done
		/// and updates visible rows through tbvNotifys_RefreshImage.
		/// </summary>
		private NSView tbvNotifys_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
		{
			NSTableCellView result = null;
			try
			{
				TBTableViewDataSourceForNotify ds = tableView.DataSource as TBTableViewDataSourceForNotify;
				bool isGroupRow = false;
				AirNotify notify = ds.Items [row];
				AirDevice dev = notify.Device;

				result = tableView.MakeView (tableColumn.Identifier, tableView) as NSTableCellView;
				if (result != null) {
					string key = tableColumn.Identifier;
					switch (key) {
					case "notify":
						{
							bool isFriendIcon = false;
							// FriendAdd and FriendResult notifications, and Transfer notifications
							// from a friend, show the person avatar. Every other notification
							// shows an app icon.
							if (notify.NotifyType == AirNotifyType.FriendAdd || notify.NotifyType == AirNotifyType.FriendResult)
							{
								isFriendIcon = true;
							}

							if (notify.NotifyType == AirNotifyType.Transfer && dev != null && dev.TransferFrom == AirTransferFrom.Friend)
							{
								isFriendIcon = true;
							}

							if (isFriendIcon) {
								// The default person icon is set first, so the cell shows an icon
								// while the avatar is still downloading.
								notify.Icon = ResourcesHelper.GetImage("icon_person_40.png");

								AirFriend aFrd = dev as AirFriend;
								if (aFrd != null)
								{
									if (aFrd.AvatarFile.IsValidImageFile ()) {
										notify.Icon = ImageHelper.GetRoundImage(aFrd.AvatarFile.ToImage(), false);
									} else if (!aFrd.AvatarUrl.IsEmpty () && !_dictLoadNotifyIcon.ContainsKey (aFrd.FriendID)) {

										Thread thrGetIcon = new Thread (new ThreadStart (() => {
											try
											{
												// The current Unix milliseconds are appended as a
												// query string, so each avatar fetch requests a
												// different URL.
												string today = DateTimeHelper.CurrentUnixMilliseconds.ToString();
												string url = aFrd.AvatarUrl + "?" + today;
												WebHelper.Share.DownloadFileForSync (url, aFrd.AvatarFile);

												BeginInvokeOnMainThread (() => {
													notify.Icon = aFrd.AvatarFile.ToImage();
													tbvNotifys_RefreshImage (ds.Items, notify.ApkID, notify.Icon);
												});
											}
											catch (Exception ex)
											{
												Log.Warning (ex, "MenubarPanelController.tbvNotifys_GetTableCellViewForItem.getFriendAvatarThread");
											}

											_dictLoadNotifyIcon.Remove (aFrd.FriendID);
										}));
										_dictLoadNotifyIcon [aFrd.FriendID] = thrGetIcon;
										thrGetIcon.IsBackground = true;
										thrGetIcon.Start ();
									}
								}
							} else {
								string strApkId = notify.ApkID;

								// The default app icon goes in first. A valid cached file named by
								// ApkID in AppImageCacheFolder replaces it, except for the app's
								// own SKU, which uses GarroVikIconFile.
								notify.Icon = ResourcesHelper.GetImage ("app-moren.png");
								if (!string.IsNullOrEmpty (strApkId)) {
									string imgfile = Path.Combine (Folder.AppImageCacheFolder,strApkId);
									if (strApkId.Compare (AirHelper.GarroVikSku)) {
										imgfile = AirHelper.GarroVikIconFile;
									}

									if (imgfile.IsValidImageFile ()) {
										notify.Icon = imgfile.ToImage();
									} else if (!_dictLoadNotifyIcon.ContainsKey (notify.ApkID)) {
										Thread thrGetIcon = new Thread (new ThreadStart (() => {
											Socket.DownloadAppIcon(strApkId,imgfile, (s, e1) => {
												try {
													if (File.Exists (imgfile)) {
														
														BeginInvokeOnMainThread (() => {
															try
															{
																if (imgfile.IsValidImageFile ()) {
																	notify.Icon = imgfile.ToImage();
																	tbvNotifys_RefreshImage (ds.Items, notify.ApkID, notify.Icon);
																} else {
																	// A downloaded file that is not a valid image is
																	// deleted. The key was already removed from
																	// _dictLoadNotifyIcon, so the next build of this
																	// cell downloads it again.
																	imgfile.DeleteFile ();
																}
															}
															catch(Exception ex)
															{
																Log.Warning(ex,"MenubarPanelController.tbvNotifys_GetTableCellViewForItem.BeginInvokeOnMainThread");
															}
														});
													}
													_dictLoadNotifyIcon.Remove (strApkId);
												}
												catch(Exception ex)
												{
													Log.Warning(ex,"MenubarPanelController.tbvNotifys_GetTableCellViewForItem.DownloadAppIcon");
												}
											});
										}));
										_dictLoadNotifyIcon [notify.ApkID] = thrGetIcon;
										thrGetIcon.IsBackground = true;
										thrGetIcon.Start ();
									}
								}
							}

							if (!notify.Icon.Invalid ()) {
								result.ImageView.Image = notify.Icon;
							}

							foreach (var view in result.Subviews) {
								if (view.Identifier != null) {
									var keyItem = view.Identifier;
									switch (keyItem) {
									case "title":
										{
											string title = notify.Title.Replace ("\n", "").Replace ("\r", "");
											if (title.IsEmpty () && notify.AppInfo != null) {
												title = notify.AppInfo.Name;
											}
											(view as tbILabel).StringValue = title;
											(view as tbILabel).NormalTextColor = ThemeColor.Black;
											(view as tbILabel).SelectedTextColor = ThemeColor.White;
											view.Hidden=false;
										}
										break;
											case "content":
										{
											(view as tbILabel).StringValue = notify.Content.Replace ("\n", "\t").Replace ("\r", "");
											(view as tbILabel).MultiLine = true;
											(view as tbILabel).NormalTextColor = ThemeColor.GrayTextColor;
											(view as tbILabel).SelectedTextColor = ThemeColor.White;
											view.Hidden=false;
										}
										break;
									case "action_delete":
										{
											(view as tbIView).IsButton = true;
											(view as tbIView).NormalImage = ResourcesHelper.GetImage ("icon_action_delete.png");
											(view as tbIView).SelectedImage=ResourcesHelper.GetImage ("icon_action_delete-h.png");

											(view as tbIView).Activated-=tbvNotifys_Activated;
											(view as tbIView).Activated += tbvNotifys_Activated;
											// The delete button starts hidden and is shown on
											// hover through the action_delete hover identifier.
											// Its handler is removed before it is added because
											// MakeView hands back reused cells that may already
											// have it attached.
											view.Hidden=true;
										}
										break;
									case "from":
										{
											string from = string.Empty;
											// A notification with no device hides the From line.
											// Otherwise the line shows the localized From word
											// followed by the device name.
											if (dev == null) {
												view.Hidden = true;
											} else {
												from = string.Format ("{0} {1}", ResourcesHelper.GetString ("Common_From"), dev.Name);
												view.Hidden = false;
											}

											(view as NSTextField).StringValue = from;
											(view as tbILabel).NormalTextColor = ThemeColor.LightGray;
											(view as tbILabel).SelectedTextColor = ThemeColor.White;
										}
										break;
									case "time":
										{
											(view as NSTextField).StringValue = notify.Date.FormatTime();
											(view as tbILabel).NormalTextColor = ThemeColor.LightGray;
											(view as tbILabel).SelectedTextColor = ThemeColor.White;
											view.Hidden=isGroupRow;
										}
										break;
										default:
										break;
									}
								}
							}
						}
						break;
					default:
						break;
					}
					// Giving the cell the column identifier lets MakeView return it for reuse in
					// later rows.
					result.Identifier = tableColumn.Identifier;
				}
			}
			catch(Exception ex)
			{
				Log.Warning (ex, "MenubarPanelController.tbvNotifys_GetTableCellViewForItem");
			} 

			return result;
		}

		/// <summary>
		/// After an icon arrives, each notification with the same ApkID that is within the table's
		/// row count gets the new icon in its icon view and in its model. Rows without a built row
		/// view are skipped, and their Icon is not changed here.
		/// </summary>
		private void tbvNotifys_RefreshImage(List<AirNotify> items,string apkId,NSImage imgApp)
		{
			try {
				for (int i = 0; i < items.Count; i++) {
					AirNotify item = items [i];
					if (item.ApkID.Compare(apkId) && i < (int)tbvNotifys.RowCount) {
						NSTableRowView rowView = tbvNotifys.GetRowView ((nint)i, false);
						if (rowView != null) {
							foreach (var v in rowView.Subviews) {
								if (v.Identifier != null) {
									var key = v.Identifier;
									switch (key) {
									case "notify":
										{
											foreach (var m in v.Subviews) {
												if (m.Identifier != null) {
													var key2 = m.Identifier;
													switch (key2) {
													case "icon":
														{
															item.Icon = imgApp;
															(m as NSImageView).Image = imgApp;
														}
														break;
													default:
														break;
													}
												}
											}		
										}
										break;
									default:
										break;
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Log.Warning (ex, "MenubarPanelController.tbvNotifys_RefreshImage");
			} 
		}

		#endregion

		#region socket

		/// <summary>
		/// A DoNotDisburb change resyncs the button without the warning. A NearbyShowState change
		/// always stops the old animation timer. Switching to Nearby starts a timer that rewrites
		/// the Nearby group row's name as the Nearby title plus a searching label and trailing
		/// dots, reloading that row each time.
		/// </summary>
		private void airConfig_PropertyChanged(object sender, AirEventArgs e)
		{
			switch (e.CallFrom) {
			case "DoNotDisburb":
				setbtnDisturb ();
				break;
			case "NearbyShowState":
				if (_tmrRefreshNearby != null) {
					_tmrRefreshNearby.Invalidate ();
				}
				_tmrRefreshNearby = null;

				if (AirConfig.Share.NearbyShowState == NearbyShowEnum.Nearby) {
					_intRefreshNearbyCount = 0;
					// The timer fires every 0.5 seconds. The counter goes 0, 1, 2, 3; when it
					// reaches 4 it resets to 0 before use, so the title shows 0 to 3 dots and
					// repeats every 2 seconds.
					_tmrRefreshNearby = NSTimer.CreateRepeatingScheduledTimer (0.5,(timer) => {
						if (_intRefreshNearbyCount > 3)
							_intRefreshNearbyCount = 0;
						// The group row is found by the DeviceID that nearbyGroupItem gives it,
						// AirTransferGroupKey.Nearby as text.
						var item=_dsDevices.Items.Find(a=>a.DeviceID.Compare(AirTransferGroupKey.Nearby.ToString()));
						if(item!=null)
						{
							item.Name = string.Format ("{0} - {1}{2}", LocalizationExtensions.LocalString ("Transfer_Nearby"), LocalizationExtensions.LocalString ("FileTrans_Nearby_InSearching_Title"), new string ('.', _intRefreshNearbyCount));
							int idx=_dsDevices.Items.FindIndex(a=>a.DeviceID.Compare(AirTransferGroupKey.Nearby.ToString()));
							if(idx!=-1)
							{
								tbvDevices.ReloadData(NSIndexSet.FromIndex(idx), NSIndexSet.FromIndex(0));
							}
						}
						_intRefreshNearbyCount++;
					});
				}

				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Handles each socket event on the main thread, re-posting itself when called from another
		/// thread. Most cases edit _dsDevices in place and then reload one row or the whole table.
		/// DeviceChanged, StopBonjour, NearbyDeviceRefresh and FriendRefresh instead rebuild the
		/// list through loadtbvDevicesData.
		/// </summary>
		private void airSocket_CallBack (object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					airSocket_CallBack (sender, e);
				});
				return;
			}

			AirDevice dev = e.Device;
			switch (e.Type) {
			case AirMsgType.DeviceChanged:
				Reload (ICWindowEventArgs.Empty);	
				break;
			case AirMsgType.DeviceNameChanged:
				{
					if (dev != null) {
						// A matching row is marked connected again and only that row is reloaded.
						var idx=_dsDevices.FindIndex(aa=>aa.Equals(dev));
						if(idx!=-1)
						{
							_dsDevices.Items [idx].DisConnected=false;
							tbvDevices.ReloadData(NSIndexSet.FromIndex(idx), NSIndexSet.FromIndex(0));
						}
					}
					break;
				}
			// Each sign-in makes a new user, so the panel subscribes to it and shows its name.
			case AirMsgType.UserLoginSuccess:
				Socket.User.OnUserInfoRefresh -= refreshUserInfo;
				Socket.User.OnUserInfoRefresh += refreshUserInfo;
				refreshUserInfo ();
				break;
			//刷新用户图片
			case AirMsgType.UserImage:
				loadPersonImage ();
				break;
			case AirMsgType.SocketNotify:
				{
					AirNotify notify = e.Msg as AirNotify;
                    //自定义消息，不需要保存
                    if (notify.NotifyType == AirNotifyType.Custom) break;
					// Inserted at index 0, so the newest notification comes first. Tab 1 gets its
					// ShowTip flag only when it exists and is not already selected.
					_dsNotifys.Insert (notify, 0);
                    if (tbvNotifys != null)
                    {
                        tbvNotifys.ReloadData ();                    
                    }
					if ((tabView as tbTabView).Items.Length > 1 && !((tabView as tbTabView).Items[1].IsSelected)) {
						(tabView as tbTabView).Items [1].ShowTip = true;
					}
				}
				break;
			case AirMsgType.StopBonjour:	//刷新列表
				{
					loadtbvDevicesData ();	
				}
				break;
			case AirMsgType.NearbyDeviceFound:
				{
					// Found devices are ignored unless the nearby list is being shown.
					if (AirConfig.Share.NearbyShowState != NearbyShowEnum.Nearby)
						break;

                    // The first real nearby device replaces the #nearbys_none# placeholder.
                    if (Socket.NearbyDevices.Count > 0)
                    {
                        int idx = _dsDevices.FindIndex(a => a.DeviceID.Compare("#nearbys_none#"));
                        if (idx != -1) {
                            _dsDevices.RemoveAt(idx);
                        }
                    }

					if (dev != null) {
						// Matched within the Nearby group: the same device may also stand under the user's devices.
						if (!_dsDevices.Items.Exists (aa => aa.Equals (dev) && aa.TransferFrom == dev.TransferFrom)) {
							// A new device goes right after the last Nearby row; the Nearby group
							// row itself counts as one. For example, with the group row at index 3
							// and two nearby devices at 4 and 5, idx is 5 and the new device lands
							// at 6.
							int idx=_dsDevices.FindLastIndex(aa=>aa.TransferFrom==AirTransferFrom.Nearby);
							_dsDevices.Insert (dev, idx + 1);
						} else {
							int idx=_dsDevices.FindIndex(aa=>aa.Equals(dev) && aa.TransferFrom == dev.TransferFrom);
							if(idx!=-1)
							{
								_dsDevices.Items [idx].DisConnected = false;
								tbvDevices.ReloadData(NSIndexSet.FromIndex(idx), NSIndexSet.FromIndex(0));
							}
						} 
					}


					// A full reload follows the per-row reload, and friend markers are recomputed
					// because the new device may belong to an existing friend.
					tbvDevices.ReloadData ();
					refreshNearbyFriendRelation ();
				}
				break;
			// A removed nearby device is marked DisConnected. It leaves the list only when its
			// TipCountOfFileTransfer is 0; otherwise the row stays and is reloaded.
			case AirMsgType.NearbyDeviceRemove:
                if (dev != null)
                {
					var owner = _dsDevices.Find (aa => aa.DeviceID.Compare (dev.DeviceID) && aa.TransferFrom == dev.TransferFrom);
				
					if (owner != null) {
						owner.DisConnected = true;
                        if (owner.TipCountOfFileTransfer == 0)
                        {
                            _dsDevices.Remove(owner);
                        }
                        else
                        {
                            //系统在断开连接处理时，正利用Nearby搜索，导致断开失败
                            int idx = _dsDevices.FindIndex(aa => aa.DeviceID.Compare(dev.DeviceID));
							if (idx != -1) {
								tbvDevices.ReloadData(NSIndexSet.FromIndex(idx), NSIndexSet.FromIndex(0));
                            }
							Console.WriteLine("--->Menu.NearbyDeviceRemove={0},Index={1},DisConnected={2}",dev.Name,idx,dev.DisConnected);
                        }
				}
			}

				// Once no nearby devices remain, any placeholder is removed and one new
				// placeholder is inserted after the last Nearby row, so exactly one appears.
				if (Socket.NearbyDevices.Count == 0)
				{
					int idx = _dsDevices.FindIndex (a => a.DeviceID.Compare ("#nearbys_none#"));
					if (idx != -1) {
						_dsDevices.RemoveAt (idx);
					} 
					idx = _dsDevices.Items.FindLastIndex(a=>a.TransferFrom==AirTransferFrom.Nearby);
					_dsDevices.Insert(notNearbyItem,idx+1);
				}

				tbvDevices.ReloadData ();
				refreshNearbyFriendRelation ();
				break;
			case AirMsgType.NearbyDeviceRefresh:
				loadtbvDevicesData ();
				break;
			// Refused or still-verifying friends are not listed, which matches the filter in
			// loadtbvDevicesData. A new friend goes after the last Friend row. If there is none,
			// the Friend group row is appended first so the friend lands right after it. A friend
			// already listed is updated in place.
			case AirMsgType.FriendAddResponse:
			case AirMsgType.FriendAddPending:
			case AirMsgType.FriendAddNew:
				{
					AirFriend aFrd = dev as AirFriend;
                    if (aFrd == null || aFrd.IsRefuse || aFrd.IsVerifying) break;

					var owner=_dsDevices.Items.Find(aa=>aa.Equals(aFrd)) as AirFriend;
					if (owner == null) {
                        int lastIndex=_dsDevices.Items.FindLastIndex(a => a.TransferFrom == AirTransferFrom.Friend);
                        if (lastIndex == -1)
                        {
                            _dsDevices.Add(myFriendGroupItem);
                        }
                        lastIndex=_dsDevices.Items.FindLastIndex(a => a.TransferFrom == AirTransferFrom.Friend);
                        if (lastIndex != -1)
                        {
                            _dsDevices.Insert(dev, lastIndex + 1);
                        }
					} else {
						owner.Update (aFrd);
					}

					tbvDevices.ReloadData ();
					refreshNearbyFriendRelation ();

				}
				break;
			case AirMsgType.FriendDelete:
				{
                    if (dev == null)
                        break;
                    _dsDevices.Remove(dev);
					// After the removal, a Friend count of 1 means only the group row is left, so
					// it is removed as well.
					if (_dsDevices.Items.Where (a => a.TransferFrom == AirTransferFrom.Friend).Count () == 1) {
						_dsDevices.RemoveAll (a => a.TransferFrom == AirTransferFrom.Friend);
					}

					tbvDevices.ReloadData ();
					refreshNearbyFriendRelation ();
				}
				break;
			case AirMsgType.FriendRefresh:
				loadtbvDevicesData ();
				break;
			case AirMsgType.TipCountChange:
				// e.Msg holds the AirMsgType whose count changed. For SocketFileTransfer, tab 0
				// gets ShowTip while it is not selected and the event device has a nonzero
				// TipCountOfFileTransfer.
				switch ((AirMsgType)(e.Msg)) {
				case AirMsgType.SocketNotify:
					if ((tabView as tbTabView).Items.Length > 1 && !((tabView as tbTabView).Items[1].IsSelected)) {
						(tabView as tbTabView).Items [1].ShowTip = true;
					}
					break;
				case AirMsgType.SocketFileTransfer:
					if(!((tabView as tbTabView).Items[0].IsSelected))
					{
						(tabView as tbTabView).Items [0].ShowTip =e.Device.TipCountOfFileTransfer> 0;
					}
					break;
				case AirMsgType.CallState:
					break;
				default:
					break;
				}
				break;
			// A listed friend has its row redrawn. Then the row whose AccountId equals the event
			// device's DeviceID takes the event's Remark, and every row is redrawn when the
			// Devices tab is showing.
			case AirMsgType.DeviceNeedsDiaplay:
                if (dev == null)
                    break;
                if(dev.TransferFrom==AirTransferFrom.Friend)
                {
                    if (_dsDevices.Items.Exists(aa => aa.Equals(dev)))
                    {
                        (tbvDevices as TBTableView).ReloadRowData(_dsDevices.IndexOf(dev));
                    }
                }

                var frd= _dsDevices.Items.Find(aa => aa.AccountId.Compare(e.Device.DeviceID));                
                if (frd == null)
                    break;
                frd.Remark = dev.Remark;
                if (Module != MenubarTabItemEnum.Transfer) break;
                (tbvDevices as TBTableView).ReloadAllRow();
                break;
			case AirMsgType.RefreshUserImage:
			case AirMsgType.NotifyIsRead:
			case AirMsgType.SocketNotifyClose:
			case AirMsgType.NetworkDisconnected:
			case AirMsgType.NetworkConnected:
			case AirMsgType.DataFlowInsufficient:
			case AirMsgType.DeviceDiskSpaceNotenough:
			case AirMsgType.FriendAddRequest:
			default:
				break;
			}
		}

		#endregion

		#region Device

		/// <summary>
		/// Each access builds a new AirDevice, so code elsewhere finds these rows by DeviceID or
		/// TransferFrom. Group rows have IsGroupRow set and IsValid false, so they refuse drops and
		/// hide the per-row actions.
		/// </summary>
		private AirDevice nearbyGroupItem
		{
			get{
				return new AirDevice() { IsGroupRow = true, DeviceID = AirTransferGroupKey.Nearby.ToString(), Name = ResourcesHelper.GetString ("Transfer_Nearby"), GroupKey = AirTransferGroupKey.Nearby, IsValid = false, TransferFrom = AirTransferFrom.Nearby };
			}
		}

		private AirDevice myDeviceGroupItem
		{
			get{
				return new AirDevice() { IsGroupRow = true, DeviceID = AirTransferGroupKey.Devices.ToString(), Name = ResourcesHelper.GetString ("Transfer_Device"), GroupKey = AirTransferGroupKey.Devices, IsValid = false, TransferFrom = AirTransferFrom.Transfer };
			}
		}

		/// <summary>
		/// Placeholder rows are not group rows, so they are drawn as ordinary rows 80 points tall.
		/// IsValid false keeps drops away from them.
		/// </summary>
		private AirDevice notDeviceItem
		{
			get{
				return new AirDevice () { DeviceID = "#devices_none#", Name = ResourcesHelper.GetString ("Transfer_Device_None"), GroupKey = AirTransferGroupKey.Devices, IsValid = false, TransferFrom = AirTransferFrom.Transfer};
			}
		}

		private AirDevice notNearbyItem
		{
			get{
				return new AirDevice () { DeviceID = "#nearbys_none#", Name = ResourcesHelper.GetString ("Transfer_Device_None"), GroupKey = AirTransferGroupKey.Devices, IsValid = false, TransferFrom = AirTransferFrom.Nearby};
			}
		}

		private AirDevice myFriendGroupItem
		{
			get {
				return new AirDevice() { IsGroupRow = true, DeviceID = AirTransferGroupKey.Friend.ToString(), Name = ResourcesHelper.GetString ("Transfer_Friend"), GroupKey = AirTransferGroupKey.Friend, IsValid = false, TransferFrom = AirTransferFrom.Friend }; 
			}
		}

		#endregion

		#region FileTransfer

		#region CallBack

		/// <summary>
		/// Runs on the main thread, and InvokeOnMainThread makes the calling thread wait. Tasks
		/// with no device, or with the fc.email device, go to the main controller's
		/// FileTransferAlert. For other tasks only SocketFailed, LengthLimit and Failed are
		/// handled. Tasks started from the main form hand the first two to the main controller.
		/// </summary>
		private void taskUpdate_CallBack (TaskInfo task, EventArgs e)
		{
			if (!NSThread.IsMain) {
				InvokeOnMainThread (() => {
					taskUpdate_CallBack (task, e);
				});
				return;
			}

			try
			{
				if ((task.Device == null) || 
                    (task.Device.DeviceID.Compare("fc.email"))) {
					MCController mc = (AppKit.NSApplication.SharedApplication.Delegate as AppDelegate).MCController;
					if (mc != null) {
						mc.FileTransferAlert (task);
					}
				} else {
					if (task.Status == TaskStatusEnum.SocketFailed) {

						if (task.IsFromMainForm) {
							MCController mc = (AppKit.NSApplication.SharedApplication.Delegate as AppDelegate).MCController;
							if (mc != null) {
								mc.FileTransferAlert(task);
							}
						} else {
							// When space runs out, the task is failed at once and a notice is
							// queued.
							if (task.NotEnoughSpace) {
								TransferManager.Shares.SetFail (task);
								addAlert (new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Transfer_SpaceNotEnough")));
							} else {
								// TransferFailedAlert holds a remembered choice: 1 continues
								// through the cloud, 2 fails the task and 0 asks with a sheet. If
								// the button passed back from the sheet is On, the choice made
								// there is stored, 2 for code 0 and 1 for code 1, and later
								// failures skip the sheet.
								nint failedAlert = AirConfig.Share.TransferFailedAlert;
								if (failedAlert == 1) {
									task.IsCloud = true;
									TransferManager.Shares.Continue (task);
								} else if (failedAlert == 2) {
									TransferManager.Shares.SetFail (task);
								} else if (failedAlert == 0) {
									// Code 0 fails the task and code 1 marks it IsCloud and
									// continues it. Both codes close the sheet, clear IsSheetMode
									// and close the panel.
									TBSheetWindowController sheetWindowController = new TBSheetWindowController(0, new Action<NSButton, int, object>((button, code, obj) => {
										switch(code)
										{
										case 0:
											TransferManager.Shares.SetFail (task);
											if(button.State == NSCellStateValue.On){
												AirConfig.Share.TransferFailedAlert=2;
											}
											button.Window.Close ();
											break;
										case 1:
											TDConnector.Shares.Collect(task.Device,AirModelKey.PopupWindow,task.IsRetry?AirModelKey.PopupAlertFileCloud:AirModelKey.PopupAlertCloud,"");
											task.IsCloud = true;
											TransferManager.Shares.Continue (task);
											if(button.State == NSCellStateValue.On){
												AirConfig.Share.TransferFailedAlert=1;
											}
											button.Window.Close ();
											break;
										}
										IsSheetMode = false;
										SetHasActivePanel (false,false);		
									}));
									// When the sheet window closes, AppDelegate.Share.EndSheet is
									// called with it.
									sheetWindowController.Window.WillClose+= (sender1, e1) => {
										AppDelegate.Share.EndSheet(sheetWindowController.Window);
										sheetWindowController = null;//这句可有可无，没有实质性作用，只是为了明确变量的生命周期。的GC管理会去做清除工作
									};

									// The sheet is not presented here. It is sent out as a
									// NewAlert event carrying the controller, and IsSheetMode
									// stays on until a button is pressed.
									IsSheetMode = true;

									AirSocket.Shares.OnCallBack (AirMsgType.NewAlert,sheetWindowController);
								}
							}
						}
					}
					if (task.Status == TaskStatusEnum.LengthLimit) {
						if (task.IsFromMainForm)
						{
							MCController mc = (AppKit.NSApplication.SharedApplication.Delegate as AppDelegate).MCController;
							if (mc != null) {
								mc.FileTransferAlert(task);
							}
						}
						else
						{
							TDConnector.Shares.Collect(task.Device, AirModelKey.PopupWindow, AirModelKey.SingleFileOverSize, "");

							// The limit depends on the account type. A Premium task over
							// PremiumMaxFileSize shows a notice whose action fails the task. A
							// Free task over FreeMaxFileSize shows an upgrade offer with an
							// optional exchange button, and any choice fails the task. Other
							// account types, and sizes within the limit, get no alert here.
							switch (Socket.User.AccountType)
							{
								case AirAccountType.Premium:
									if (task.FileSize > Socket.User.PremiumMaxFileSize)
									{
										AirAlert alert = new AirAlert("", ResourcesHelper.GetString("Common_OK"), string.Format( ResourcesHelper.GetString("Transfer_Size"), FileHelper.FormatFileSize (Socket.User.PremiumMaxFileSize))) { Action = (a)=>{TransferManager.Shares.SetFail (task);} };
										addAlert(alert);
									}
									break;
								case AirAccountType.Free:
									if (task.FileSize > Socket.User.FreeMaxFileSize)
									{
										TDConnector.Shares.Collect(task.Device, AirModelKey.PopupWindow, AirModelKey.PopupDataFlowInsufficient, "");
										AlertController alert = new AlertController(LocalizationExtensions.LocalString("Common_Transfer"),
											LocalizationExtensions.LocalString("Transfer_Upgrade_Button"),
											ResourcesHelper.GetString("Common_Cancel"),
											AirConfig.Share.File_Exchange?LocalizationExtensions.LocalString("commom_get_free_premium"):"",
											string.Format(LocalizationExtensions.LocalString("Transfer_Size2"),FileHelper.FormatFileSize (Socket.User.FreeMaxFileSize),FileHelper.FormatFileSize(Socket.User.PremiumMaxFileSize)))
										{
											Action = (code) =>
											{
												if (code == AirAlert.DefaultButton)
												{
													AirHelper.GoGarroVikPremium(AirPayFromType.SingleFileOverSize);
													TDConnector.Shares.Collect(task.Device, AirModelKey.PopupWindow, AirModelKey.PopupChargeForTransSizeLimitProceed, ((int)AirModelKey.PopupChargeForTransSizeLimit).ToString());
												}
												else if(code == AirAlert.OtherButton)
												{
													AirHelper.GotoExchange(AirPayFromType.SingleFileOverSize);
													TDConnector.Shares.Collect(task.Device, AirModelKey.PopupWindow, AirModelKey.PopupWindowFileExchange, "");
												}
												else
												{
													TDConnector.Shares.Collect(task.Device, AirModelKey.PopupWindow, AirModelKey.PopupChargeForTransSizeLimitCancel, ((int)AirModelKey.PopupChargeForTransSizeLimit).ToString());
												}
												
												TransferManager.Shares.SetFail (task);
											}
										};

										// Only the Other button is replaced, by a link-styled flat
										// button sized to its title. null is returned for every
										// other code.
										alert.Configuration = new AlertController.ConfigurationHandler ((code, title) => {

											if (code == AirAlert.OtherButton)
											{
												tbFlatButton btn = new tbFlatButton ();
												btn.SetStyle (ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor, false, true, true);




												btn.AutoresizingMask=NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin;
												btn.Title = title;
												btn.FocusRingType = NSFocusRingType.None;
												btn.SizeToFit ();
												return btn;
											}
											return null;
										});

										addAlert(alert);
									}
									break;
								default:
									break;
							}
						}
					}

					// Failed cloud folder transfers that did not start from the main form show one
					// warning at a time. _folderCloudAlert stays set until that alert's action
					// clears it.
					if (task.Status == TaskStatusEnum.Failed) {
						if (task.IsDirectory && task.IsCloud && !task.IsFromMainForm && _folderCloudAlert == null) {
							_folderCloudAlert = new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Transfer_Folder_Remote")){IsWarn=true};
							_folderCloudAlert.Action=(obj)=>{
								_folderCloudAlert=null;
							};
							addAlert (_folderCloudAlert);
						}
					}
				}
			}
			catch(Exception ex)
			{
				Log.Warning(ex,"MenubarPanelController.taskUpdate_CallBack");
			} 
		}

		/// <summary>
		/// Tracks queued batch items per device in BatchTaskCount: Wait adds one, and every other
		/// handled status subtracts one. Wait writes the waiting text only over an empty or failure
		/// description. Cancel and Completed clear the text, and Failed and Refused set the failure
		/// text. Each change redraws just that row.
		/// </summary>
		private void batchTaskUpdate_CallBack (AirDevice dev,TaskStatusEnum status)
		{
			if (!NSThread.IsMain) {
				InvokeOnMainThread (() => {
					batchTaskUpdate_CallBack (dev,status);
				});
				return;
			}

			int index = _dsDevices.IndexOf (dev);

			Console.WriteLine ("===============>batchTaskUpdate_CallBack->{0}",status);
			switch (status) {
			case TaskStatusEnum.Wait:
				{
					dev.BatchTaskCount++;
					if (dev.TaskDescription.IsEmpty () || dev.TaskDescription.Compare(ResourcesHelper.GetString("Transfer_HasFailure"))) {
						dev.TaskDescription = ResourcesHelper.GetString ("Transfer_Waiting");
						refreshTableView (dev);
					}
				}
				break;
			case TaskStatusEnum.Start:
				dev.BatchTaskCount--;

				break;
			case TaskStatusEnum.Cancel:
				dev.BatchTaskCount--;
				dev.TaskDescription="";
				refreshTableView (dev);
				break;
			case TaskStatusEnum.Failed:
			case TaskStatusEnum.Refused:
				{
					dev.BatchTaskCount--;
					dev.TaskDescription = ResourcesHelper.GetString ("Transfer_HasFailure");
					refreshTableView (dev);
				}
				break;
			case TaskStatusEnum.Completed:
				{
					dev.BatchTaskCount--;
					dev.TaskDescription="";
					refreshTableView (dev);
				}
				break;
			default:
				break;
			}

			// For a nearby device, unless the panel was opened by a drag, it checks whether the
			// temporary nearby discovery can be stopped.
			if (dev.TransferFrom == AirTransferFrom.Nearby && !_isDragOpenPanel) {
				checkAllowcloseNearbys ();
            }
		}

        /// <summary>
        /// Reloads only column 0 of the device's row. A device not in the list is ignored.
        /// </summary>
        private void refreshTableView(AirDevice device)
		{
			int index = _dsDevices.IndexOf (device);
			if (index != -1) {
				tbvDevices.ReloadData (NSIndexSet.FromIndex(index), NSIndexSet.FromIndex (0));
			}
		}

		/// <summary>
		/// Turns upload progress in tac into the device row's text and progress. Downloads and
		/// tasks with no device are ignored. When nothing is running, meaning current is past
		/// TotalCount or TotalCount is 0, progress goes to -1. The text then becomes the failure
		/// message if tac.HasFailure is set, the waiting text while BatchTaskCount is nonzero, and
		/// empty otherwise.
		/// </summary>
		private void taskUpdateForDevice_CallBack (TaskInfo task, TaskActionCollection tac)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					taskUpdateForDevice_CallBack (task,tac);
				});
				return;
			}
			if (task != null && task.Device != null && !task.IsDownload) {
					var dev = task.Device;

					int index=_dsDevices.IndexOf(dev);

					// current is the 1-based number of the task now running. With 2 of 5
					// completed, current is 3 and the row reads 3/5, two tabs, then the speed,
					// with TaskProgressValue taken from the task. A Connecting or None status
					// shows the connecting text with progress 0 instead.
					int current=tac.CompletedTaskCount+1;


					int totalCount=tac.TotalCount;
					bool isTransfring = current <= totalCount && totalCount!=0;
					bool hasFailure=isTransfring || tac.HasFailure;
					dev.TaskProgressValue = isTransfring ? 0 : -1;
					dev.TaskDescription = string.Empty;
					if (hasFailure) {

						if (!isTransfring) {
							dev.TaskDescription = ResourcesHelper.GetString ("Transfer_HasFailure");
						} else {
							if (task.Status == TaskStatusEnum.Connecting || task.Status == TaskStatusEnum.None) {
								dev.TaskDescription = ResourcesHelper.GetString ("Transfer_Connecting");
							} else {
								dev.TaskDescription = string.Format ("{0}/{1}\t\t{2}", current, totalCount, task.Speed);
								dev.TaskProgressValue = task.ProgressValue;
							}
						}
					} else if (dev.BatchTaskCount != 0) {
						dev.TaskDescription = ResourcesHelper.GetString ("Transfer_Waiting");
						isTransfring = true;
						task.ProgressValue = 0;
					}

					// IsTransFile marks a device with an upload in flight. checkAllowcloseNearbys
					// does not stop nearby discovery while any nearby row has it set.
					switch (task.Status) {
					case TaskStatusEnum.Wait:
					case TaskStatusEnum.Start:
						task.Device.IsTransFile = true;
						break;
					case TaskStatusEnum.Completed:
					case TaskStatusEnum.Failed:
					case TaskStatusEnum.Cancel:
					case TaskStatusEnum.SocketFailed:
					case TaskStatusEnum.Refused:
					case TaskStatusEnum.CancelledByOther:
						task.Device.IsTransFile = false;
						break;
					}


					if (!_isDragOpenPanel) {
						checkAllowcloseNearbys ();
					}
					refreshTableView (dev);
				}
		}

		/// <summary>
		/// Writes the progress and status into the device model, then rearranges the row's built
		/// views. With progress shown, the name and task-status labels narrow from 173 to 141 and
		/// the action buttons shift 32 points left, for example action_file from 268 to 236. If no
		/// row view exists, the whole table is reloaded instead.
		/// </summary>
		private void refreshTableViewTask(NSTableView tableView,int row,bool showProgress,bool showStatus,string status,int value)
		{
			if (tableView != null && row != -1) {
				var rowView = tableView.MakeRowView ((nint)row, false);


				TBTableViewDataSourceForDevices ds = tableView.DataSource as TBTableViewDataSourceForDevices;
				AirDevice dev = row < ds.Items.Count ? ds.Items [row] : null;
				bool isFromNearby = dev != null && dev.TransferFrom == AirTransferFrom.Nearby;
				if (dev != null) {
					if (showProgress && dev.TaskProgressValue == -1) {
						dev.TaskProgressValue = 0;
					}

					if (!showProgress) {
						dev.TaskProgressValue = -1;
					}

					if (showStatus) {
						dev.TaskDescription = status;
					} else {
						dev.TaskDescription = "";
					}
				}

				if (rowView != null && dev != null) {
					foreach (var v in rowView.Subviews) {
						foreach (var item in v.Subviews) {
							if (!string.IsNullOrEmpty (item.Identifier)) {
								var key = item.Identifier;
								switch (key) {
								case "name":
									// The two widths differ by 32, the same amount the buttons
									// move, so the labels end where the moved buttons begin.
									item.SetFrameSize (new CGSize (showProgress?141:173, item.Frame.Height));
									break;
								case "mobile":
									item.Hidden=showStatus;
									break;
								case "taskstatus":
									item.Hidden=!showStatus;
									(item as tbILabel).StringValue=status;
									item.SetFrameSize (new CGSize (showProgress?141:173, item.Frame.Height));
									break;
								case "imgprogress":
									{
										item.Hidden=!showProgress;
										if (!showProgress)
											break;
										(item as tbProgressbarImageView).ProgressValue=value;
									}
									break;
								case "action_file":
									{
										item.SetFrameOrigin (new CGPoint (showProgress?236:268,item.Frame.Y));
									}
									break;
								case "action_add":
									{
										item.SetFrameOrigin (new CGPoint (showProgress?204:236,item.Frame.Y));
									}
									break;
								case "action_vnc":
									{
										// The vnc button shows only on the hovered row of an
										// Android device in the user's own device group.
										item.Hidden=(tableView as TBTableView).HoverRow!=(nint)row || dev.DeviceType != AirDeviceType.Android || dev.TransferFrom !=AirTransferFrom.Transfer;
										item.SetFrameOrigin (new CGPoint (showProgress?204:236,item.Frame.Y));
									}
									break;
								case "action_task_delete":
									item.Hidden=!showProgress;
									break;
								case "imgstate":
									{
										if (dev.TransferFrom == AirTransferFrom.Friend || dev.TransferFrom == AirTransferFrom.Nearby) {
											item.Hidden = true;
										} else {
											item.Hidden=isFromNearby || showStatus;
										}
									}
									break;
								case "TipCountOfFileTransfer":
									// The transfer count tip hides while progress shows and on the
									// hovered row.
									item.Hidden=showProgress || (tableView as TBTableView).HoverRow==(nint)row;
									break;
								default:
									break;
								}
							}
						}
					}
				} else if (rowView == null && dev != null) {
					tbvDevices.ReloadData ();
				}
			}
		}

		/// <summary>
		/// When isDragOpen is set and NearbyShowState is Unknow, nearby discovery is switched on
		/// for the drag. The current state is saved in NearbyShowOrigrinalState, the state becomes
		/// Nearby, and Bonjour is created and announced. The window is then placed under the status
		/// item and made key, and any exception is logged.
		/// </summary>
		private void openPanel(bool isDragOpen)
		{
			try{
				_isDragOpenPanel = isDragOpen;
				if (isDragOpen && AirConfig.Share.NearbyShowState==NearbyShowEnum.Unknow) {
					AirConfig.Share.NearbyShowOrigrinalState = AirConfig.Share.NearbyShowState;

					AirConfig.Share.NearbyShowState=NearbyShowEnum.Nearby;
					AirSocket.Shares.CreateBonjour();

					Socket.OnCallBack (AirMsgType.CreateBonjour);
				}

				NSWindow window = Window;
				CGRect a = statusRectForWindow();
				CGRect b = window.Frame;

				// Centres the window on the status item. For example, an item at X 1200 with width
				// 30 and a window 300 wide give X 1200 - 150 + 15 = 1065, so both centres sit at
				// 1215. Vertically the window's top edge sits at the status rect's Y plus the menu
				// bar thickness minus 2.
				b.X = (a.X - (b.Width / 2)) + StatusItemView.Frame.Width / 2;
				b.Y = a.Y - b.Height + NSStatusBar.SystemStatusBar.Thickness - 2;
				window.SetFrameOrigin (new CGPoint (b.X, b.Y));
				window.MakeKeyAndOrderFront (null);
			} catch (Exception ex) {
				Log.Warning(ex,"MenubarPanelController.openPanel");
			}
		}

		/// <summary>
		/// Clears the drag-open and active flags before calling checkAllowcloseNearbys, so transfer
		/// callbacks resume their nearby check. It then removes the status highlight and hides the
		/// window.
		/// </summary>
		private void closePanel()
		{
			_isDragOpenPanel = false;

			_hasActivePanel = false;

			checkAllowcloseNearbys ();

			if (StatusItemView != null) {
				StatusItemView.setHighlighted (false);
				Window.OrderOut(null);
			}

		}

		/// <summary>
		/// Adds up BatchTaskCount and TaskCount over the nearby rows. Only when that sum is 0, no
		/// nearby row is IsTransFile and NearbyShowOrigrinalState is Unknow does it copy the saved
		/// state back, reset the saved one, clear the shared nearby list and stop discovery. It
		/// then raises StopBonjour, on which airSocket_CallBack rebuilds the list.
		/// </summary>
		private void checkAllowcloseNearbys()
		{
			int batchTask = _dsDevices.Items.Where (a => a.TransferFrom == AirTransferFrom.Nearby).Sum(aa=>aa.BatchTaskCount+aa.TaskCount);
			bool hasTransfering = _dsDevices.Items.Exists (aa => aa.TransferFrom == AirTransferFrom.Nearby && aa.IsTransFile);
			if (batchTask == 0 && 
				!hasTransfering && 
			    AirConfig.Share.NearbyShowOrigrinalState==NearbyShowEnum.Unknow) {
				AirConfig.Share.NearbyShowState = AirConfig.Share.NearbyShowOrigrinalState;
				AirConfig.Share.NearbyShowOrigrinalState = NearbyShowEnum.Unknow;
				AirSocket.Shares.NearbyDevices.Clear ();
				AirSocket.Shares.StopBoujour();

				Socket.OnCallBack (AirMsgType.StopBonjour);
			} 
		}

		/// <summary>
		/// The status item's GlobalRect moved down by its own height. For example, Y 1000 with
		/// height 22 gives Y 978. Without a status item view the result is an empty rect.
		/// </summary>
		private CGRect statusRectForWindow ()
		{
			CGRect screenRect = CGRect.Empty;
			if (StatusItemView != null) {
				screenRect = StatusItemView.GlobalRect;
				screenRect.Y-=screenRect.Height;
			}
			return screenRect;
		}

		/// <summary>
		/// Opens or closes only when the state changes, so repeated calls with the same value do
		/// nothing. isDrag matters only when opening.
		/// </summary>
		public void SetHasActivePanel (bool activePanel,bool isDrag)
		{
			if (_hasActivePanel != activePanel) {
				_hasActivePanel = activePanel;

				if (_hasActivePanel) {
					openPanel (isDrag);
				} else {
					closePanel ();
				}
			}
		}

		/// <summary>
		/// When no sheet is attached, dequeues the next item and shows it. An AirAlert begins its
		/// Alert as a sheet on its DocWindow or this window, and an NSWindowController goes through
		/// NSApplication.BeginSheet. Each completion clears IsSheetMode, runs the item's action,
		/// orders the sheet out and calls showAlert again, so queued items appear one after
		/// another. Items of any other type are dequeued and not shown.
		/// </summary>
		private void showAlert()
		{
			try {
				if (Window != null && Window.AttachedSheet == null) {
					if (_qAlert.Count > 0) {
						IsSheetMode = true;
						var data = _qAlert.Dequeue ();
						if (data.GetType ().IsEqualOrSubclassOf<AirAlert> ()) {
							AirAlert item = data as AirAlert;
							item.Alert.BeginSheetForResponse (item.DocWindow ?? Window, new Action<nint>((code) => {
								IsSheetMode = false;

								if (item.Action != null) {
									item.Action.Invoke (code);
								}

								if(item.Alert.Window!=null || item.Alert.Window!=null)
									item.Alert.Window.OrderOut(null);//解决窗体无法显示
								showAlert ();
							}));
						} else if (data.GetType ().IsEqualOrSubclassOf<NSWindowController> ()) {
							NSWindowController sheet = data as NSWindowController;
							sheet.Window?.Center ();

							NSApplication.SharedApplication.BeginSheet (sheet.Window, sheet.Window?.ToObject<tbNSWindow> ()?.DocWindow ?? Window, ()=>{
								IsSheetMode = false;

								sheet.Window.OrderOut (null);//解决窗体无法显示
								showAlert ();
							});
						}
							
					}
				}
			}
			catch(Exception ex)
			{
				Log.Warning (ex, "MenubarPanelController.showAlert");
			}
		}

		/// <summary>
		/// Queues the item and tries to show it at once. If a sheet is already attached, the item
		/// waits until that sheet's completion calls showAlert.
		/// </summary>
		private void addAlert(object alert)
		{
			_qAlert.Enqueue (alert);
			showAlert ();
		}

		#endregion

		#endregion

		#region MyRegion

		/// <summary>
		/// Always false for this panel.
		/// </summary>
		public bool ShowPushFailedView {
			get {
				return false;
			}
		}

		#endregion

		#region Table

		/// <summary>
		/// Rebuilds the list in a fixed order. With an account sign-in, it starts with the Devices
		/// group and then the sorted user devices or the #devices_none# placeholder. It always adds
		/// the Nearby group and then the sorted nearby devices or #nearbys_none#. The Friend group
		/// follows only when there is at least one verified friend. For example, two devices, no
		/// nearby devices and one friend give Devices, d1, d2, Nearby, placeholder, Friend, f1.
		/// Nothing happens when Socket is invalid.
		/// </summary>
		private void loadtbvDevicesData()
		{
			if (!Socket.Invalid ()) {
				List<AirDevice> items = new List<AirDevice> ();
				_dsDevices.Clear ();
                if (!Socket.IsNotAccountLogin)
                {
                    items.Add(myDeviceGroupItem);
                    // Socket.UserDevices and Socket.NearbyDevices are sorted in place, so their
                    // order in Socket changes too.
                    if (Socket.DeviceCount > 0)
                    {
                        //排序后才刷新UI
                        Socket.UserDevices.Sort(AirSort.Instance.SortForDevice);

                        items.AddRange(Socket.UserDevices);
                    }
                    else
                    {
                        items.Add(notDeviceItem);
                    }
                }

                items.Add(nearbyGroupItem);
                if (Socket.NearbyDevices.Count > 0)
                {
                    //排序后才刷新UI
                    Socket.NearbyDevices.Sort(AirSort.Instance.SortForNearby);
                    items.AddRange(Socket.NearbyDevices);
                }
                else
                {
                    items.Add(notNearbyItem);
                }

                //只显示已验证的好友
                var friends = Socket.Friends.Where(aa => aa != null && !aa.IsVerifying).ToList();
                if (friends.Count() > 0)
                {
                    items.Add(myFriendGroupItem);
                    friends.Sort(AirSort.Instance.SortForFriend);
                    items.AddRange(friends);
                }

                _dsDevices.Items = items;

                tbvDevices.ReloadData();//这个函数非常消耗时间
			}
		}

		#endregion

		#region Tab - General View

		/// <summary>
		/// The getter maps the tab view's selected index to MenubarTabItemEnum, with 0 as Transfer
		/// and 1 as Notification. The setter returns without doing anything unless the value is the
		/// tab already selected; it never switches tabs. For the selected tab it hides the other
		/// views, resets the empty-state drawing and sizes the visible list to height
		/// tabView.Frame.Y at origin 0,0.
		/// </summary>
		private MenubarTabItemEnum Module
		{
			get{ return (MenubarTabItemEnum)(int)(tabView as tbTabView).SelectedIndex; }
			set
			{
				if ((tabView as tbTabView).SelectedIndex != ((nint)(int)value)) {
					return;
				}

				scrvDevices.Hidden = (value != MenubarTabItemEnum.Transfer);
				scrvNotifys.Hidden = !(value == MenubarTabItemEnum.Notification);
				viewGeneral.Hidden = true;
				(imgGeneral as tbDrawItemsImage).Reset ();

				switch (value) {
				case MenubarTabItemEnum.Transfer:
					scrvDevices.SetFrameSize (new CGSize (scrvDevices.Frame.Width, tabView.Frame.Y));
					scrvDevices.SetFrameOrigin (new CGPoint (0, 0));
					break;
				case MenubarTabItemEnum.Notification:
					// An empty notification list hides the scroll view and draws the empty-state
					// image and text instead.
					if (_dsNotifys.Count > 0) {
						scrvNotifys.SetFrameSize (new CGSize (scrvNotifys.Frame.Width, tabView.Frame.Y));
						scrvNotifys.SetFrameOrigin (new CGPoint (0, 0));
					} else {
						scrvNotifys.Hidden = true;
						showGeneralView (tabView.Frame.Y, "menubar_notification", "Menubar_Notification_None");
					}
					break;
				}
				imgGeneral.NeedsDisplay = true;
				(imgGeneral as tbDrawItemsImage).RebindCursor ();
			}
		}

		/// <summary>
		/// Sizes viewGeneral to the given height at the origin, shows it, and adds an image and
		/// centred text to imgGeneral's draw list. An empty name or text adds nothing. The Module
		/// setter resets that list beforehand, so repeated calls do not stack items.
		/// </summary>
		private void showGeneralView(nfloat height, string strImageName, string strContent)
		{
			viewGeneral.SetFrameSize (new CGSize (viewGeneral.Frame.Width, height));
			viewGeneral.SetFrameOrigin (new CGPoint (0, 0));
			viewGeneral.Hidden = false;

			//paint image and text
			if (!strImageName.IsEmpty ()) {
				(imgGeneral as tbDrawItemsImage).DrawItems.Add (new DrawControl () { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage (strImageName) });
			}

			if (!strContent.IsEmpty ()) {
				(imgGeneral as tbDrawItemsImage).DrawItems.Add (new DrawControl () { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString (strContent), TextFont = ThemeFont.SystemFontSmall, LeftMargin = 20f, RightMargin = 20f, Alignment = NSTextAlignment.Center });
			}
		}

		#endregion

		#region Alert

		/// <summary>
		/// Opens a multi-select file panel as a sheet and uploads what the user picks. An
		/// IsGarroVik2x device in the user's own group gets the update prompt instead. The report
		/// is sent on Cancel too, with zero counts, and closing the panel raises ShowAlert.
		/// </summary>
		private void addFileWithOpenPanel(AirDevice dev)
		{
            if (dev.TransferFrom == AirTransferFrom.Transfer && AirHelper.IsGarroVik2x(dev))
            {
                var alert = new AirAlert("", ResourcesHelper.GetString("Common_HowtoUpdate_Text"), ResourcesHelper.GetString("Common_Cancel"), ResourcesHelper.GetString("Common_Device_Update"));
                alert.Action = (code) =>
                {
                    if (code == AirAlert.DefaultButton)
                    {
                        SetHasActivePanel(false,false);
                        AppDelegate.Share.ShowUpdateDeviceGuid();
                    }
                };
                addAlert(alert);
                return;
            }


			// Folders can be chosen only when the account is not Free and the target is not a
			// friend.
			bool b = Socket.User.AccountType!=AirAccountType.Free && dev.TransferFrom!=AirTransferFrom.Friend;
			NSOpenPanel nsp = new NSOpenPanel () {
				AllowsMultipleSelection = true,
				AllowsOtherFileTypes=false,
				CanChooseDirectories = b,
				CanCreateDirectories = false,
				CanChooseFiles = true,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel
			};

			int cnt_file = 0, cnt_folder = 0;
            // IsSheetMode keeps the panel from closing on focus loss while the open panel is up.
            // The completion handler clears it.
            IsSheetMode = true;
            nsp.BeginSheet (Window, (result) => {   
				if (result == (int)NSPanelButtonType.Ok) {
					foreach (var item in nsp.Urls) {
						if (File.Exists (item.Path)) {
							cnt_file++;
						} else if (Directory.Exists (item.Path)) {
							cnt_folder++;
						}
					}

					newUpload (dev,nsp.Urls);
				}

				JObject jo = new Newtonsoft.Json.Linq.JObject ();
				jo.Add ("file_count", cnt_file);
				jo.Add ("folder_count", cnt_folder);
				jo.Add ("transfer_from" ,(int)dev.TransferFrom);
				var n = jo.ToString (Newtonsoft.Json.Formatting.None);

				TDConnector.Shares.Collect(dev,AirModelKey.PopupWindow,AirModelKey.PopupAddFileTransfer,n);

                IsSheetMode = false;
				nsp.Close ();
			    Socket.OnCallBack(AirMsgType.ShowAlert);
            });
		}

		/// <summary>
		/// Returns an attribute dictionary with only the font attribute set.
		/// </summary>
		private NSMutableDictionary getTextAttrible(NSFont font)
		{
			NSMutableDictionary textAttrib = new NSMutableDictionary ();
			textAttrib.SetValueForKey (font, NSStringAttributeKey.Font);
			return textAttrib;
		}

		#endregion

		#region UserInfomation

		/// <summary>
		/// Updates the avatar, nickname and level badge on the main thread. Unlock and Premium
		/// accounts get a badge, and other account types get none. With no user, only the default
		/// avatar is set.
		/// </summary>
		private void refreshUserInfo()
		{
			if(!NSThread.IsMain){
				BeginInvokeOnMainThread(()=>{
					refreshUserInfo();
				});
				return;
			}

			if (Socket.User != null) {
				NSImage levelImage = null;
				loadPersonImage ();

				switch (Socket.User.AccountType) {
				case AirAccountType.Unlock:
					levelImage = ResourcesHelper.GetImage ("bonus.png");
					break;
				case AirAccountType.Premium:
					levelImage = ResourcesHelper.GetImage ("icon_vip.png");
					break;
				}

				lblNikeName.StringValue = Socket.User.NickName;
				// The label is sized to its text plus 6. A badge moves to 8 points after the text
				// when that is left of the badge's current X; otherwise the label is cut back to
				// end at the badge. For example, with the label at X 60 and text 50 wide, tempX is
				// 118, so a badge at 130 moves to 118. With text 80 wide, tempX is 148 and the
				// label narrows to 70.
				var lblNikeNameLen=lblNikeName.AttributedStringValue.Size.Width;
				lblNikeName.SetFrameSize ((new CGSize (lblNikeNameLen+6, lblNikeName.Frame.Height)).ToInt());

				if (!levelImage.Invalid()) {
					imgLevel.Hidden = false;
					imgLevel.Image = levelImage;
					imgLevel.SetFrameSize (levelImage.Size);

					// Without a badge, the label may also use the badge's space, up to the badge's
					// right edge.
					var tempX = lblNikeName.Frame.X + lblNikeNameLen + 8;
					if (tempX < imgLevel.Frame.X) {
						imgLevel.SetFrameOrigin ((new CGPoint(tempX,imgLevel.Frame.Y)).ToInt());
					} else {
						lblNikeName.SetFrameSize (((new CGSize (imgLevel.Frame.X - lblNikeName.Frame.X, lblNikeName.Frame.Height))).ToInt());
					}
				} else {
					imgLevel.Hidden = true;
					var tempLabelWidth = imgLevel.Frame.X - lblNikeName.Frame.X + imgLevel.Frame.Width;
					if (lblNikeName.Frame.Width > tempLabelWidth) {
						lblNikeName.SetFrameSize (((new CGSize (imgLevel.Frame.X - lblNikeName.Frame.X + imgLevel.Frame.Width, lblNikeName.Frame.Height))).ToInt());
					}
				}
			} else {
				imgHead.Image = ResourcesHelper.GetImage ("icon_person.png");
			}
		}

		/// <summary>
		/// Passes the saved person image to GetRoundImage with 15 and LightGray, or falls back to
		/// the default icon when there is no usable image. Socket.User must be set, since it is
		/// read without a check.
		/// </summary>
		private void loadPersonImage()
		{
			var img = Socket.User.PersonImageFile.ToImage();
			imgHead.Image = !img.Invalid()	? ImageHelper.GetRoundImage(img, 15, ThemeColor.LightGray, false) : ResourcesHelper.GetImage ("icon_person.png");
		}

		#endregion

		#region CheckCommands

		/// <summary>
		/// Runs once in initControls, before the task event handlers are attached.
		/// </summary>
		private void checkFileTransferDB()
		{
			AirFileTransferDB.Shares.RepairFileTransferState ();
			List<TaskInfo> tl = AirFileTransferDB.Shares.GetFileTransfersNotCommit ();
			TaskCommit.Shares.AddRange (tl);
		}

		/// <summary>
		/// Maps a friend ID or an ApkID to the thread fetching its icon. Each fetching thread
		/// removes its own key when done.
		/// </summary>
		Dictionary<string, Thread> _dictLoadNotifyIcon = new Dictionary<string, Thread>();
		/// <summary>
		/// FIFO of AirAlert and NSWindowController items waiting for showAlert.
		/// </summary>
		Queue<object> _qAlert = new Queue<object> ();
		/// <summary>
		/// Notification rows. It exists before the window loads and is attached to tbvNotifys in
		/// initControls.
		/// </summary>
		TBTableViewDataSourceForNotify _dsNotifys = new TBTableViewDataSourceForNotify();

		/// <summary>
		/// Tab indices: 0 is Devices and 1 is Notification, matching how tabView_SelectedChanged
		/// maps e.
		/// </summary>
		private const int _deviceIndex = 0;
		private const int _notifyIndex = 1;
		/// <summary>
		/// Settings menu, built on the first click and reused afterwards.
		/// </summary>
		private NSMenu _menu;
		/// <summary>
		/// Do-not-disturb warning window. It is non-null from the toggle until the 3-second timer
		/// closes it.
		/// </summary>
		private WarnController _warnWindow;
		/// <summary>
		/// Close timer for _warnWindow. It is replaced on each toggle.
		/// </summary>
		NSTimer _tmrCloseWarn;
		/// <summary>
		/// Folder-to-cloud failure warning. It is non-null while that alert is pending, which
		/// prevents duplicate warnings.
		/// </summary>
		AirAlert _folderCloudAlert;
		/// <summary>
		/// Folder upgrade dialog. It is non-null until its action runs, so getNewTaskInfo shows it
		/// once per drop instead of once per folder.
		/// </summary>
		AlertController _folderForbidAlert;
		/// <summary>
		/// Device rows shared by the table and all the callbacks. It is created in initControls.
		/// </summary>
		TBTableViewDataSourceForDevices _dsDevices;
        /// <summary>
        /// Whether the panel is open, as tracked by SetHasActivePanel.
        /// </summary>
        private bool _hasActivePanel;
		private bool _isSheetMode;
		/// <summary>
		/// True while the panel was opened by a drag. Transfer callbacks skip
		/// checkAllowcloseNearbys until closePanel clears it.
		/// </summary>
		private bool _isDragOpenPanel;
		/// <summary>
		/// Repeating timer that animates the Nearby title. It is stopped on any NearbyShowState
		/// change and in WhenClose.
		/// </summary>
		NSTimer _tmrRefreshNearby;
		/// <summary>
		/// Number of dots in the Nearby title, from 0 to 3.
		/// </summary>
		int _intRefreshNearbyCount;
		#region private methods

		/// <summary>
		/// A null device is ignored. ThreadManager starts the work, but newUploadThread immediately
		/// re-posts itself to the main thread, so task building and TransferManager.Add run there.
		/// </summary>
		private void newUpload(AirDevice dev,NSUrl[] urls)
		{
			if (dev == null)
				return;
			ThreadManager.Shares.Start ("MenubarPanelController.newUpload", () => {
				newUploadThread (dev,urls);
			}, null);
		}

		private void newUploadThread(AirDevice dev,NSUrl[] urls)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => {
					newUploadThread (dev,urls);
				});
				return;
			}

			// Identifiers come from the current Unix milliseconds. The batch uses the time itself
			// and the i-th URL uses time + i + 1; for example, time 5000 gives batch 5000 and
			// tasks 5001 and 5002.
			long time = DateTimeHelper.CurrentUnixMilliseconds;
			// Nearby uploads are grouped into one BatchTask with retry turned off. Other targets
			// get one TaskInfo each. Both loops stop as soon as the socket is no longer connected.
			if (dev.TransferFrom == AirTransferFrom.Nearby) {
				BatchTask task = new BatchTask ();
				task.Identity = time.ToString ();
				task.Socket = Socket;
				task.Device = dev;
				task.TransferFrom = AirTransferFrom.Nearby;

				for(int i=0;i<urls.Length;i++)
				{
					if(!Socket.IsConnected)
						break;//瞬间可能已更换成空对象
				
					TaskInfo info = getNewTaskInfo(dev,urls[i].Path);
					if(info!=null)
					{
						info.Identify=(time+i+1).ToString();
						info.AllowsRetry=false;
						info.BatchIdentity = task.Identity;
						task.Add(info);
					}
				}
				// An empty batch, such as one where getNewTaskInfo rejected every path, is neither
				// added nor verified.
				if (task.Count > 0) {
					TransferManager.Shares.Add (task);

					task.SendVerifyThread (true, false);//非线程安全，需主线 程调用
				}
			} else {
				for(int i=0;i<urls.Length;i++)
				{
					if(!Socket.IsConnected)
						break;//瞬间可能已更换成空对象

					TaskInfo info = getNewTaskInfo(dev,urls[i].Path);
					if(info!=null)
					{
                        info.Identify=(time+i+1).ToString();//单进程，不考虑瞬间唯一。
						TransferManager.Shares.Add (info);//非线程安全，需主线程调用
					}
				}
			}
		}

        /// <summary>
        /// Without an account sign-in, offers to sign in, and the Alternate button switches
        /// account. Otherwise shows the folder upgrade dialog: Default goes to purchase, Other goes
        /// to the exchange page and any other code reports a cancel. The action clears
        /// _folderForbidAlert first, which allows the dialog again.
        /// </summary>
        private void showBuyPremium(AirDevice dev)
        {
            if(Socket.IsNotAccountLogin)
            {
                var alert = new AirAlert("", LocalizationExtensions.LocalString("Common_Cancel"), LocalizationExtensions.LocalString("Main_Signin_Button"), LocalizationExtensions.LocalString("Main_UseNeedLogin_Tip")) {Action = (code) =>{
                    if(code == AirAlert.AlternateButton){
                        AirSocket.Shares.OnCallbackForSwitchAccount ();
                    }
                }};

                addAlert(alert);
            }
            else
            {
                TDConnector.Shares.Collect(dev, AirModelKey.PopupWindow, AirModelKey.TransFolderShowBuyFromPopup, "");
                _folderForbidAlert = new AlertController(LocalizationExtensions.LocalString("Common_Transfer"),
                    LocalizationExtensions.LocalString("Transfer_Upgrade_Button"),
                    LocalizationExtensions.LocalString("Common_Cancel"),
                    AirConfig.Share.Folder_Exchange?LocalizationExtensions.LocalString("commom_get_free_premium"):"",
                    LocalizationExtensions.LocalString("Transfer_Folder_Bonus"));
                _folderForbidAlert.Action = (code) =>
                {
                    _folderForbidAlert = null;
                    if (code == AirAlert.DefaultButton)
                    {
                        AirHelper.GoGarroVikPremium(AirPayFromType.TransferFolder);
                        TDConnector.Shares.Collect(dev, AirModelKey.PopupWindow, AirModelKey.PopupChargeForTransFolderLimitProceed, ((int)AirModelKey.PopupChargeForTransFolderLimit).ToString());
                    }
                    else if(code == AirAlert.OtherButton)
                    {
                        TDConnector.Shares.Collect(dev, AirModelKey.PopupWindow, AirModelKey.PopupWindowFolderExchange, "");
                        AirHelper.GotoExchange(AirPayFromType.TransferFolder);
                    }
                    else
                    {
                        TDConnector.Shares.Collect(dev, AirModelKey.PopupWindow, AirModelKey.PopupChargeForTransFolderLimitCancel, ((int)AirModelKey.PopupChargeForTransFolderLimit).ToString());
                    }
                };

                _folderForbidAlert.Configuration = new AlertController.ConfigurationHandler((code,title) =>{
                    
                    if(code == AirAlert.OtherButton)
                    {
                        tbFlatButton btn = new tbFlatButton();
                        btn.SetStyle(ThemeColor.LinkUrlColor, ThemeColor.LinkUrlColor, false, true, true);
                        btn.AutoresizingMask = NSViewResizingMask.MaxXMargin | NSViewResizingMask.MaxYMargin;
                        btn.Title = title;
                        btn.FocusRingType = NSFocusRingType.None;
                        btn.SizeToFit();
                        return btn;
                    }
                    return null;
                });


                addAlert(_folderForbidAlert);
            }
        }

		/// <summary>
		/// Builds the TaskInfo for one path, or returns null. Folders are refused for friends and
		/// null devices. When the user may not send folders, the upgrade dialog is shown if it is
		/// not already open and null is returned. Friend transfers are marked IsCloud. Exceptions
		/// are logged and give null.
		/// </summary>
		TaskInfo getNewTaskInfo(AirDevice dev,string path)
		{
			TaskInfo info = null;
			try {
                
                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo!=null)
                {
                    // Any path that is not an existing file counts as a folder, including a path
                    // that does not exist at all.
                    bool isDirectory = !fileInfo.Exists;
					if (isDirectory) {
						if (dev == null || dev.TransferFrom == AirTransferFrom.Friend) {
							return null;
						}

						if(!Socket.User.AllowSendFolder){
							if(_folderForbidAlert == null){
								showBuyPremium(dev);
							}

							return null;
						}
					}

					info = new TaskInfo ();
					info.FilePath = path;
					info.ProgressValue = 0;
					info.Device = dev;
					info.IsFromMainForm = false;
					info.TransferFrom = dev == null ? AirTransferFrom.Email : dev.TransferFrom;

					if (dev.TransferFrom == AirTransferFrom.Friend) {
						info.IsCloud = true;
					}

					// For a folder, GetChildrenPath fills all with the collected paths and returns
					// the total size. The first collected entry becomes FileName, and the path
					// gets a trailing slash if it lacks one.
					if (isDirectory) {
						List<string> all = new List<string> ();
						long size = FileHelper.GetChildrenPath (ref all, path, null);
						info.Type = TaskTypeEnum.Directory;
						info.FileName = all [0];
						info.FileSize = size;
						info.IsDirectory = true;
						info.Children = all;
						if (!info.FilePath.EndsWith ("/", StringComparison.OrdinalIgnoreCase)) {
							info.FilePath += "/";
						}
					} else {
						info.FileName = Path.GetFileName (path);
						info.FileSize = fileInfo.Length;
					}
					info.Image = NSImage.ImageNamed (info.GetDefaultIcon ());
				}
			} catch (Exception ex) {
				Log.Warning(ex,"MenubarPanelController.getNewTaskInfo");
			}
			return info;
		}

		#endregion

		/// <summary>
		/// Buttons drawn in the empty-state view carry a ButtonKey. bindingdevice opens the quick
		/// guide URL, addfriend starts the add-friend sheet, and dropfile opens the file picker for
		/// the first list item. Exceptions are logged.
		/// </summary>
		private void imgGeneral_ButtonClick(object sender, EventArgs e)
		{
			try
			{
				string key=(sender as DrawControl).ButtonKey;
				switch (key)
				{
				case "bindingdevice":
					AirHelper.OpenUrl(AirSetting.UrlQuickGuide);
					break;
				case "addfriend":
					addFriend ();
					break;
				case "dropfile":
					{
						AirDevice dev=_dsDevices.Items[0];
						addFileWithOpenPanel(dev);
					}
					break;
				default:
					break;
				}
			}
			catch(Exception ex)
			{
				Log.Warning(ex,"MenubarPanelController.imgGeneral_ButtonClick");
			}
		}

		/// <summary>
		/// Sends the add-friend sheet out as a NewAlert event. On code 1 with a valid friend,
		/// NotGarroVikUser asks whether to send a referrer mail; the mail goes out on a background
		/// thread, and a second alert is queued when status is -2. Any other result raises
		/// FriendAddPending and shows the request-sent alert. The handler closes the sheet and
		/// calls showAlert before clearing IsSheetMode.
		/// </summary>
		private void addFriend()
		{
			try
			{
				TDConnector.Shares.Collect(null,AirModelKey.PopupWindow,AirModelKey.PopupAddFriendFromEmail,"");

				IsSheetMode = true;
				TBSheetWindowController sheetWindowController = new TBSheetWindowController (1, new Action<NSButton, int, object>((button, code,obj) => {
					button.Window.Close ();
					showAlert();

					IsSheetMode = false;
					TDConnector.Shares.Collect(null,AirModelKey.PopupAddFriendFromEmail,code==1?AirModelKey.PopupAddFriendFromNearbyProceed:AirModelKey.PopupAddFriendFromNearbyCancel,"");
					if (code == 1) {
						AirFriend aFrd = (AirFriend)obj;
						if (aFrd != null && aFrd.IsValid) {
							if (aFrd.ErrorCode == AirFriendErrCode.NotGarroVikUser) {
								AirAlert alert = new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Common_Cancel"), string.Format (ResourcesHelper.GetString ("Transfer_Friend_Referrer"), aFrd.Mail)){ Icon = ResourcesHelper.GetImage ("add_friend.png")};
								alert.Action = (action) => {
									if (action == AirAlert.DefaultButton) {
										Thread thr = new Thread (new ThreadStart (() => {
											int status;
											Socket.SendReferrerMail (aFrd.Mail,out status);

											if(status==-2){
												BeginInvokeOnMainThread(()=>{
													addAlert (new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), string.Format (ResourcesHelper.GetString ("Transfer_Friend_Referrer_Frequently"), aFrd.Mail)) { Icon = ResourcesHelper.GetImage ("add_friend.png") });
												});
											}
										})){ IsBackground = true};
										thr.Start ();
									}
								};
								addAlert (alert);
							} else {
								Socket.OnCallBack (AirMsgType.FriendAddPending, aFrd);
								this.addAlert (new AirAlert ("", ResourcesHelper.GetString ("Common_OK"), ResourcesHelper.GetString ("Transfer_Friend_Request")) { Icon = ResourcesHelper.GetImage ("send_request.png") });
							}
						}
					}
				}));
				sheetWindowController.Window.WillClose+= (sender1, e1) => {
					AppDelegate.Share.EndSheet(sheetWindowController.Window);
					sheetWindowController = null;//这句可有可无，没有实质性作用，只是为了明确变量的生命周期。的GC管理会去做清除工作
				};

				Socket.OnCallBack (AirMsgType.NewAlert, sheetWindowController);
			}
			catch(Exception ex)
			{
				Log.Warning(ex,"MenubarPanelController.addFriend");
			}
		}


		/// <summary>
		/// Recomputes IsFriend for each row. A row counts as a friend when some row's DeviceID
		/// equals its AccountId and that row is not verifying. For rows with a built view, the add
		/// button in the nearby cell becomes a non-clickable success icon for friends and the plain
		/// add icon otherwise. Errors are logged per row, so the loop continues to the remaining
		/// rows.
		/// </summary>
		private void refreshNearbyFriendRelation()
		{
            for(int i=0;i < _dsDevices.Count;i++)
            {
                try
                {
                	AirDevice temp = _dsDevices.Items[i];
                    temp.IsFriend = _dsDevices.Items.Exists(a=>a.DeviceID.Compare(temp.AccountId) && !a.IsVerifying);
                    NSTableRowView rowView = tbvDevices.MakeRowView ((nint)i, false);
                    if (rowView != null) {
                        foreach (var v in rowView.Subviews) {
                            if (!string.IsNullOrEmpty(v.Identifier))
                            {
                            	var key = v.Identifier;
                                switch (key)
                                {
                                    case "nearby":
								{
									foreach (var item in v.Subviews) {
										if (!string.IsNullOrEmpty (item.Identifier) && item.Identifier.Compare ("action_add")) {
											(item as tbIView).IsButton = temp.IsFriend == false;
											if (temp.IsFriend) {
												(item as tbIView).NormalImage = ResourcesHelper.GetImage ("menubar_add_success.png");
												(item as tbIView).SelectedImage = ResourcesHelper.GetImage ("menubar_add_success.png");
											} else {
												(item as tbIView).NormalImage = ResourcesHelper.GetImage ("menubar_add.png");
												(item as tbIView).SelectedImage = ResourcesHelper.GetImage ("menubar_add.png");
											}
										}
									}
								}
								break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                	Log.Warning(ex,"MenubarPanelController.refreshNearbyFriendRelation");
                } 

            }
        }
		#endregion

		#region ActionButton

		#region Outlets

		/// <summary>
		/// Outlets are set by nib loading. Code elsewhere casts several of them to custom
		/// subclasses such as TBTableView, tbTabView and ActionImageView, so the nib must use those
		/// classes.
		/// </summary>
		[Outlet]
		AppKit.NSButton btnHome { get; set; }

		[Outlet]
		AppKit.NSButton btnnDisturb { get; set; }

		[Outlet]
		AppKit.NSButton btnSettings { get; set; }

		[Outlet]
		AppKit.NSImageView imgGeneral { get; set; }

		[Outlet]
		AppKit.NSImageView imgHead { get; set; }

		[Outlet]
		AppKit.NSImageView imgLevel { get; set; }

		[Outlet]
		AppKit.NSImageView imgTop { get; set; }

		[Outlet]
		AppKit.NSTextField lblNikeName { get; set; }

		[Outlet]
		AppKit.NSScrollView scrvDevices { get; set; }

		[Outlet]
		AppKit.NSScrollView scrvNotifys { get; set; }

		[Outlet]
		AppKit.NSView tabView { get; set; }

		[Outlet]
		AppKit.NSTableView tbvDevices { get; set; }

		[Outlet]
		AppKit.NSTableView tbvNotifys { get; set; }

		[Outlet]
		AppKit.NSView viewGeneral { get; set; }

		#endregion
		#region Actions

		#endregion
		#region Action function

		/// <summary>
		/// Disposes each outlet and sets it to null, skipping any that are already null.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (btnHome != null) {
				btnHome.Dispose ();
				btnHome = null;
			}

			if (btnnDisturb != null) {
				btnnDisturb.Dispose ();
				btnnDisturb = null;
			}

			if (btnSettings != null) {
				btnSettings.Dispose ();
				btnSettings = null;
			}

			if (imgGeneral != null) {
				imgGeneral.Dispose ();
				imgGeneral = null;
			}

			if (imgHead != null) {
				imgHead.Dispose ();
				imgHead = null;
			}

			if (imgLevel != null) {
				imgLevel.Dispose ();
				imgLevel = null;
			}

			if (imgTop != null) {
				imgTop.Dispose ();
				imgTop = null;
			}

			if (lblNikeName != null) {
				lblNikeName.Dispose ();
				lblNikeName = null;
			}

			if (scrvDevices != null) {
				scrvDevices.Dispose ();
				scrvDevices = null;
			}

			if (scrvNotifys != null) {
				scrvNotifys.Dispose ();
				scrvNotifys = null;
			}

			if (tabView != null) {
				tabView.Dispose ();
				tabView = null;
			}

			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}

			if (tbvNotifys != null) {
				tbvNotifys.Dispose ();
				tbvNotifys = null;
			}

			if (viewGeneral != null) {
				viewGeneral.Dispose ();
				viewGeneral = null;
			}
		}

		#endregion
		#endregion
	}
}
