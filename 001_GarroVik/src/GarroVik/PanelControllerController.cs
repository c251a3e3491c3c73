/*
 * Runs a status-bar drop-down panel that lists the user's devices and file transfer tasks, and
 * sends files to a device from a button menu, an open dialog or drag and drop. The constructor
 * subscribes to the socket's callbacks and user refresh. Reading Window loads the nib, whose
 * AwakeFromNib wires the buttons, images and both tables. After that, socket, config and
 * task-manager events come back through handlers that re-post themselves to the main thread and
 * update the task data source and its row views. SetHasActivePanel and SetDragActivePanel share
 * the _hasActivePanel flag to show or hide the panel, while IsSheetMode keeps focus loss from
 * hiding it during an alert or sheet.
 */
namespace GarroVik
{
	using System.Linq;
	using System.Collections.Generic;
    using Foundation;
    using AppKit;
    using ObjCRuntime;
    using System;
    using System.Drawing;
    using quameVik.CoreFoundation;
    using System.Threading;
    using quameVik.Android;
    using System.IO;
	using quameVik.CoreOSX;

	/// <summary>
	/// Registered with the Objective-C runtime under this name so the "PanelController" nib can
	/// bind to it; it also implements ICWindow, whose lifecycle methods here have empty bodies.
	/// </summary>
	[Register("PanelControllerController")]
	public class PanelControllerController : NSWindowController,ICWindow
	{
		#region Private Variables
		/// <summary>
		/// Status bar view whose highlight is toggled and whose globalRect places the panel;
		/// closePanel and statusRectForWindow tolerate null, but IsSheetMode = true and openPanel
		/// dereference it.
		/// </summary>
		private StatusItemView _statusItemView;
		/// <summary>
		/// True while the panel is shown; both Set…ActivePanel methods compare against it, so a
		/// repeated call with the same value changes nothing.
		/// </summary>
		private bool _hasActivePanel;
		/// <summary>
		/// Source of the user, device list and download callbacks; initControls subscribes to
		/// DownloadCallBack and refreshUserInfo reads User without a null check, so it must be set
		/// before the nib loads.
		/// </summary>
		private AirSocket _socket;
		/// <summary>
		/// While true, the focus-loss handler set up in initControls leaves the panel open, so a
		/// sheet attached to the panel does not make it vanish.
		/// </summary>
		private bool _isSheetMode;
		/// <summary>
		/// Built on the first data-flow shortfall in taskButton_Click and reused for every later
		/// one.
		/// </summary>
		private NSAlert _dataFlowAlert;
		/// <summary>
		/// Row of the task whose button was last clicked, -1 for none; taskMenuItem_Click reads it
		/// to know which task a context-menu choice applies to.
		/// </summary>
		private int _tbvTaskClickRow = -1;
		/// <summary>
		/// Starts as an empty source and is replaced by Reload once a socket exists; its Items
		/// drive the add button, drop targeting and cloud download device lookup.
		/// </summary>
		private TBTableViewDataSourceForDevices _dsDevices = new TBTableViewDataSourceForDevices ();
		#endregion

		#region Outlets
		/// <summary>
		/// Outlets are filled from the nib. bgImageView, lblNikeName, imgHead and imgVip are later
		/// cast with "as" to TBBackgroundImageView, ActionTextField and ActionImageView, so the nib
		/// must use those classes or the casts yield null and the member access throws.
		/// </summary>
		[Outlet]
		private NSImageView bgImageView { get; set; }

		[Outlet]
		private NSButton btnAdd { get; set; }

		[Outlet]
		private NSButton btnDisturb { get; set; }

		[Outlet]
		private NSButton btnOpenMainWindow { get; set; }

		[Outlet]
		private NSButton btnRemoveAll { get; set; }

		[Outlet]
		private NSButton btnVnc { get; set; }

		[Outlet]
		private NSImageView imgHead { get; set; }

		[Outlet]
		private NSImageView imgNoRecord { get; set; }

		[Outlet]
		private NSImageView imgVip { get; set; }

		/// <summary>
		/// Its width is recomputed from the nickname text in refreshUserInfo, so the nib width only
		/// matters as the starting frame.
		/// </summary>
		[Outlet]
		private NSTextField lblNikeName { get; set; }

		/// <summary>
		/// Shown when a drop needs a target device and hidden in the plain task view; openPanel,
		/// tbvTask_OnValidateDrop and the task source's empty callback switch it.
		/// </summary>
		[Outlet]
		private NSScrollView scrvDevices { get; set; }

		/// <summary>
		/// Hidden or faded to alpha 0 when there are no tasks, so viewNoRecord shows through in its
		/// place.
		/// </summary>
		[Outlet]
		private NSScrollView scrvTask { get; set; }

		/// <summary>
		/// Device list; its data source is rebuilt by Reload and it accepts file drops that become
		/// uploads.
		/// </summary>
		[Outlet]
		private TBTableView tbvDevices { get; set; }

		/// <summary>
		/// Task list; its data source is a tbTbvDataSourceForTask set in initControls, and many
		/// handlers cast DataSource back to that type.
		/// </summary>
		[Outlet]
		private TBTableView tbvTask { get; set; }

		[Outlet]
		private NSView viewDevice { get; set; }

		[Outlet]
		private NSView viewNoRecord { get; set; }

		[Outlet]
		private NSView viewTask { get; set; }
		#endregion

		#region Public Variables & Event
		/// <summary>
		/// Setting true also lights the status item so the icon stays highlighted while a sheet
		/// keeps the panel open; setting false leaves the highlight for closePanel to clear.
		/// _statusItemView is only read when the value is true.
		/// </summary>
		public bool IsSheetMode  { 
			get{ return _isSheetMode;}
			set{
				_isSheetMode = value;
				if (value && !_statusItemView.IsHighlighted) {
					_statusItemView.IsHighlighted = true;
				}
			}
		}
		public StatusItemView  StatusItemView {
			get{ return _statusItemView;}
			set{_statusItemView = value;}
		}
		/// <summary>
		/// The setter only swaps the reference; the CallBack and user-refresh handlers added in the
		/// constructor stay on the old socket.
		/// </summary>
		public AirSocket  AirSocket {
			get{ return _socket;}
			set{ _socket = value;}
		}
	   public string Url{get;set;}
       public AirDevice CurrentDevice { get;set; }

        #endregion

        #region Constructors
        // Called when created from unmanaged code
        public PanelControllerController (nint handle) : base (handle)
		{
			// Initialize reads Window, which makes the controller load its nib and run
			// AwakeFromNib.
			Initialize ();
		}

		/// <summary>
		/// Lets the runtime build the controller from an archive; no socket or status view is set
		/// on this path.
		/// </summary>
		[Export("initWithCoder:")]
		public PanelControllerController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// The base call names the "PanelController" nib; fields are assigned before Initialize so
		/// AwakeFromNib, which runs during the nib load, already sees the socket and status view.
		/// </summary>
		public PanelControllerController(StatusItemView statusItemView,AirSocket socket) : base("PanelController")
		{
			_socket = socket;
			if (_socket != null) {
				_socket.CallBack += airSocket_CallBack;
				// Assumes that a non-null socket always carries a non-null User.
				_socket.User.OnUserInfoRefresh += refreshUserInfo;
			}
			_statusItemView = statusItemView;
			Initialize ();
		}
		#endregion

		//strongly typed window accessor
		public new NSPanel Window {
			get {
				// The nib's window must be an NSPanel, otherwise this cast throws
				// InvalidCastException.
				return (NSPanel)base.Window;
			}
		}

		/// <summary>
		/// Disposes each outlet's managed wrapper and nulls its property; the null checks make a
		/// second call do nothing.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (imgVip != null) {
				imgVip.Dispose();
				imgVip = null;
			}
			if (bgImageView != null) {
				bgImageView.Dispose ();
				bgImageView = null;
			}
			if (btnAdd != null) {
				btnAdd.Dispose ();
				btnAdd = null;
			}

			if (btnDisturb != null) {
				btnDisturb.Dispose ();
				btnDisturb = null;
			}
			if (btnOpenMainWindow != null) {
				btnOpenMainWindow.Dispose ();
				btnOpenMainWindow = null;
			}

			if (btnRemoveAll != null) {
				btnRemoveAll.Dispose ();
				btnRemoveAll = null;
			}
			if (btnVnc != null) {
				btnVnc.Dispose ();
				btnVnc = null;
			}

			if (imgHead != null) {
				imgHead.Dispose ();
				imgHead = null;
			}
			if (imgNoRecord != null) {
				imgNoRecord.Dispose ();
				imgNoRecord = null;
			}
			if (lblNikeName != null) {
				lblNikeName.Dispose ();
				lblNikeName = null;
			}

			if (scrvDevices != null) {
				scrvDevices.Dispose ();
				scrvDevices = null;
			}
			if (scrvTask != null) {
				scrvTask.Dispose ();
				scrvTask = null;
			}

			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}
			if (tbvTask != null) {
				tbvTask.Dispose ();
				tbvTask = null;
			}
			if (viewDevice != null) {
				viewDevice.Dispose ();
				viewDevice = null;
			}
			if (viewNoRecord != null) {
				viewNoRecord.Dispose ();
				viewNoRecord = null;
			}
			if (viewTask != null) {
				viewTask.Dispose ();
				viewTask = null;
			}
		}

        #region Public method
		public void SendAction(string actionName,params object[] args)
		{

		}

		public void Deactivate (ICWindowEventArgs e)
		{
          
		}
		public void Load (ICWindowEventArgs e)
		{
            
		}
        public void Active(ICWindowEventArgs e)
        {
            
        }
		public void Resize (ICWindowEventArgs e)
		{

		}

		/// <summary>
		/// The device data source is rebuilt whenever a socket is present. The old
		/// source's drop handler is removed first, so a stale source no longer fires uploads. The
		/// panel is closed after the rebuild.
		/// </summary>
		public void Reload (ICWindowEventArgs e)
		{
			if (_socket != null) {
				_dsDevices.OnAcceptDrop -= tbvDevices_OnAcceptDrag;	
				_dsDevices = new TBTableViewDataSourceForDevices (_socket, tbvDevices);
				_dsDevices.OnAcceptDrop += tbvDevices_OnAcceptDrag;	
				// The new source is assigned before ReloadData so the table asks it, not the old
				// one, for rows.
				tbvDevices.DataSource = _dsDevices;
				tbvDevices.ReloadData ();
				_dsDevices.IsInitial = false;
				// airSocket_CallBack sends DeviceChanged here too, so a device-list change while
				// the panel is open also hides it.
				closePanel ();
			}
		}
		public void InitControlTitles(ICWindowEventArgs e)
		{


		}
		#endregion

        #region Private method
		/// <summary>
		/// Socket events can arrive on any thread; off the main thread the call is re-posted with
		/// the same arguments and returns, so the switch below only ever runs on the main thread.
		/// </summary>
		void airSocket_CallBack(object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(delegate {
					airSocket_CallBack(sender, e);
				});
				return;
			}
			// Only UserImage and DeviceChanged are acted on; all other message types fall through
			// silently.
			switch(e.Type)
			{
			case AirMsgType.UserImage:
				loadPersonImage();
				break;
			case AirMsgType.DeviceChanged:
				Reload(new ICWindowEventArgs());
				break;
			}
		}
		void Initialize ()
		{
			// Reading Window is what triggers the nib load; when it is already loaded this does
			// nothing further.
			NSPanel panel = Window;

		}
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			// This delegate is replaced in initControls by the one that raises DidLostFocus, so
			// only the later one stays in effect.
			Window.Delegate = new TBWindowDelegate (51);
			InitControlTitles (new ICWindowEventArgs ());
			// Actions are wired before initControls, which calls Reload and may close the panel,
			// so the buttons work from the first display.
			initControlActions ();
			initControlsImage ();
			initControls ();
		}
		void initControlsImage()
		{
			// The pool drains native objects autoreleased by the image and string loading when the
			// block ends.
			using (var pool = new NSAutoreleasePool ()) {
				bgImageView.Image = tbCommon.GetResourceImage ("dragPanel.png");
				btnAdd.Image = tbCommon.GetResourceImage ("btnSendFile.png");
				btnAdd.AlternateImage = tbCommon.GetResourceImage ("btnSendFile-h.png");
				btnAdd.ToolTip = tbCommon.GetLocalStrings ("Common_Transfer");
				btnOpenMainWindow.Image = tbCommon.GetResourceImage ("logo.png");
				btnOpenMainWindow.ToolTip = tbCommon.GetLocalStrings ("PopupPanel_OpenMain_Tip");
				imgNoRecord.Image = tbCommon.GetResourceImage ("imgDrag.png");
                btnDisturb.Image = tbCommon.GetResourceImage("nDisturb.png");
                btnDisturb.AlternateImage = tbCommon.GetResourceImage("nDisturb-h.png");
                // Sets the initial toggle from config; setbtnDisturb later keeps it in step when
                // the config reports a change.
                btnDisturb.State = AirConfig.GetInstance().IsDoNotDisburb ? NSCellStateValue.On : NSCellStateValue.Off;
                btnDisturb.ToolTip = tbCommon.GetLocalStrings("PopupPanel_DoNotDisturb");
                btnVnc.Image = tbCommon.GetResourceImage("btnVnc.png");
                btnVnc.AlternateImage = tbCommon.GetResourceImage("btnVnc-h.png");
                btnVnc.ToolTip = tbCommon.GetLocalStrings("PopupPanel_OpenAirMirror_Tip");
                btnRemoveAll.Image = tbCommon.GetResourceImage("btnClear.png");
                btnRemoveAll.AlternateImage = tbCommon.GetResourceImage("btnClear-h.png");
                btnRemoveAll.ToolTip = tbCommon.GetLocalStrings("PopupPanel_RemoveAllRecord_Tip");
                // Runs here so the nickname, badge and head image are laid out before the panel is
                // first shown; _socket must be non-null at this point.
                refreshUserInfo ();
			}
		}
		void initControlActions ()
        {
            // No Target is set, so each selector goes up the responder chain, where the window's
            // controller handles it through the [Export] method with the same name; the names must
            // match exactly. The three casts below route clicks on the nickname, head and badge to
            // head_Click.
            btnOpenMainWindow.Action = new Selector ("btnOpenMainWindow.Action");
			btnAdd.Action = new Selector ("btnAdd.Action");
			btnRemoveAll.Action = new Selector ("btnRemoveAll.Action");
			btnVnc.Action = new Selector ("btnVnc.Action");
			btnDisturb.Action = new Selector ("btnDisturb.Action");
            (lblNikeName as ActionTextField).Activated += head_Click;
            (imgHead as ActionImageView).Activated += head_Click;
            (imgVip as ActionImageView).Activated += head_Click;
        }

        void initControls()
        {
            // An exception at any step is only logged, and every step after it is skipped, so the
            // panel can end up half wired.
            try {
            	var panel = Window;
               panel.AcceptsMouseMovedEvents = true;
                // Pop-up-menu level keeps the panel above normal windows like a menu dropped from
                // the status bar.
                panel.Level = NSWindowLevel.PopUpMenu;
                // A clear, non-opaque, shadowed window lets the background image in bgImageView
                // give the panel its visible shape.
                panel.BackgroundColor = NSColor.Clear;
                panel.HasShadow = true;
                panel.IsOpaque = false;
                panel.Identifier = "Panel";
                // Accepting file-name drags on the background lets a drop on an empty panel
                // trigger tbvTask_OnValidateDrop, which picks which list to show.
                bgImageView.RegisterForDraggedTypes(new [] {NSPasteboard.NSFilenamesType.ToString()});

                (bgImageView as TBBackgroundImageView).OnDragFile += tbvTask_OnValidateDrop;
                var windowDelegate = new TBWindowDelegate(50);

                panel.Delegate = windowDelegate;
				// Losing focus hides the panel unless a sheet is up; otherwise the alert's own
				// focus change would close the panel beneath it.
				windowDelegate.DidLostFocus += delegate {
                    if(!_isSheetMode)SetHasActivePanel (false);
                };
				// Drops on the device list become uploads through the data source's OnAcceptDrop,
				// which Reload points at tbvDevices_OnAcceptDrag.
				tbvDevices.RegisterForDraggedTypes(new [] {NSPasteboard.NSFilenamesType.ToString()});
				var tabDelegateForDevices = new tbTableViewDelegateForDevices(tbvDevices, null);
				tabDelegateForDevices.ShouldSelectRowEvent += tbvDevicesDelegate_ShouldSelectRow;
				tbvDevices.ShouldClick += tbvDevicesDelegate_ShouldClick;

				tbvDevices.Delegate = tabDelegateForDevices;
				tbTableViewDelegate tbvTaskDelegateForDevices = new tbTableViewDelegate (tbvTask);
				// Each handler is removed before it is added, so running this code twice cannot
				// attach it twice; on a fresh delegate the removals do nothing.
				tbvTaskDelegateForDevices.GetTableCellViewForItem -= tbTaskDelegate_GetTableCellViewForItem;
				tbvTaskDelegateForDevices.GetCoreGetRowView -= tbTaskDelegate_GetCoreGetRowView;
				tbvTaskDelegateForDevices.GetTableCellViewForItem += tbTaskDelegate_GetTableCellViewForItem;
				tbvTaskDelegateForDevices.GetCoreGetRowView += tbTaskDelegate_GetCoreGetRowView;
                tbvTaskDelegateForDevices.ShouldSelectRowEvent += tbvTask_SelectShouldChange;

				// The task source starts empty and gets tbvDevices_OnAcceptDrag, so files dropped
				// on the task list go through the same upload path as drops on the device list.
				tbTbvDataSourceForTask tbvTaskDS = new tbTbvDataSourceForTask (new List<TaskInfo>(), tbvDevices_OnAcceptDrag);
                tbvTaskDS.ValidateDropEventHandler += tbvTask_OnValidateDrop;
                tbvTask.RegisterForDraggedTypes(new [] {NSPasteboard.NSFilenamesType.ToString()}); 
				tbvTask.DoubleClick += tbvTask_DoubleClick;
				tbvTask.ShouldClick += tbvTask_ShouldClick;
				tbvTask.Delegate = tbvTaskDelegateForDevices;
				tbvTask.DataSource = tbvTaskDS;
                (lblNikeName as ActionTextField).AllowAddHandCursor = true;
                (imgHead as ActionImageView).AllowAddHandCursor = true;
                (imgVip as ActionImageView).AllowAddHandCursor = true;
                // Progress for every transfer reaches the panel through this event; WhenClose
                // removes it.
                TransferTaskManager.GetInstance ().TaskUpdate += taskManager_TaskUpdate;
                // Pending transfers from the database are handed to TaskCommit before Reload
                // builds the device list.
                CheckFileTransferDB();
                Reload(new ICWindowEventArgs());
                // Dereferences _socket directly, so a null socket ends setup here through the
                // catch block.
                _socket.DownloadCallBack += NewCloudDownload;
                // When the task list turns empty the no-record view shows and the list is hidden
                // and faded to alpha 0; with tasks it flips back to alpha 1. The device list is
                // hidden in both cases.
                tbvTaskDS.IsEmptyCallBack += (bool isEmpty) =>
                                                 {
                                                     scrvDevices.Hidden = true;
                                                     viewNoRecord.Hidden = !isEmpty;
                                                     scrvTask.Hidden = isEmpty;
                                                     scrvTask.AlphaValue = !isEmpty ? 1 : 0;
                                                 };
                setbtnDisturb();
                AirConfig.GetInstance().PropertyChanged += airConfig_PropertyChanged;
            } catch (Exception error) {
				// Only the message is logged, not the stack trace.
				quameVik.CoreFoundation.Common.LogException(error.Message, "PanelController.initControls");
			}
		}

        [Export("btnDisturb.Action")]
        void btnDisturb_Action(NSButton sender)
        {
            // The button has already toggled by the time this runs, so On stores 1 and Off stores
            // 0.
            if (sender.State == NSCellStateValue.On)
            {
                AirConfig.GetInstance().DoNotDisburb = 1;
            }
            else
            {
                AirConfig.GetInstance().DoNotDisburb = 0;
            }
        }

		[Export("btnVnc.Action")]
		void btnVnc_Action(NSButton sender)
		{
				// The app delegate must be AppDelegate; the VNC controller is created once and
				// cached on it so later clicks reuse the same window.
				var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
				var	vncPanelController = appDelegate.VNCPancelController;
				
				if (vncPanelController == null) {
					vncPanelController = new VNCPanelController (_socket,null);
					appDelegate.VNCPancelController = vncPanelController;
				}
			// Activating the app first brings the window to the front even when another app was
			// active.
			NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
				vncPanelController.Window.MakeKeyAndOrderFront (appDelegate);
				vncPanelController.ShowWindow (this);
		}

		[Export("btnRemoveAll.Action")]
		void btnRemoveAll_Action(NSButton sender)
		{
			var dsTask = tbvTask.DataSource as tbTbvDataSourceForTask;
			// With no tasks nothing is asked; otherwise a Yes/No sheet is shown and IsSheetMode
			// keeps the panel open meanwhile.
			if (dsTask.Items.Count > 0) {
				IsSheetMode = true;
				var alert = NSAlert.WithMessage (String.Empty,
					   tbCommon.GetLocalStrings("Common_Yes"), tbCommon.GetLocalStrings("Common_No"), null, tbCommon.GetLocalStrings("PopupPanel_Delete_Confirm"));
				alert.BeginSheetForResponse(Window, code =>{
					// 1 is the default (Yes) button's return; No returns 0 and leaves the list
					// untouched. Clearing only empties the data source and does not touch the
					// transfer database, unlike the per-row remove.
					if(code == 1)
					{
						dsTask.Clear();
		                tbvTask.ReloadData();
					}
					IsSheetMode = false;
				});

			}
		}

		[Export("btnBrowser.Action")]
		void btnBrowser_Action(NSButton sender)
		{
		}
		[Export("btnAdd.Action")]
		void btnAdd_Action(NSButton sender)
		{
			// With exactly one device no menu is shown: a throwaway menu item carries the DeviceID
			// in KeyEquivalent, because menuItem_Click looks the device up by that field.
			if (_dsDevices.Items.Count == 1) {
				var device = _dsDevices.Items [0];
				var menuItem = new NSMenuItem {KeyEquivalent = device.DeviceID};
				menuItem_Click (menuItem, EventArgs.Empty);
			} else {
				var contextMenu = new NSMenu ("Device");
				// The first item is a heading with no action, followed by a separator.
				contextMenu.AddItem (new NSMenuItem (GarroVik.tbCommon.GetLocalStrings ("PopupPanel_Menu_SentTo")));
				contextMenu.AddItem (NSMenuItem.SeparatorItem);

				foreach (var item  in _dsDevices.Items.ToArray()) {
					// Each device item indents its name with two spaces and stores DeviceID as the
					// key equivalent for the lookup in menuItem_Click.
					var menuItem = new NSMenuItem ("  " + item.Name, item.DeviceID, new EventHandler (menuItem_Click));
					menuItem.Image = new NSImage (tbCommon.GetResourceImageFile ("iphone.png"));
					contextMenu.AddItem (menuItem);
				}

			    // A synthetic application-defined event gives PopUpContextMenu a location: the
			    // button's origin shifted 8 points down, converted from the content view to window
			    // coordinates.
			    var contextMenuEvent = NSEvent.OtherEvent (NSEventType.ApplicationDefined,
			                                               Window.ContentView.ConvertPointToView (
			                                               new PointF (btnAdd.Frame.X,btnAdd.Frame.Y - 8), null),
			                                               0, 0, btnAdd.Window.WindowNumber,
			                                               btnAdd.Window.GraphicsContext, 15, 0, 0);
			  
			    NSMenu.PopUpContextMenu (contextMenu, contextMenuEvent, btnAdd);
			}
		}

		[Export("btnOpenMainWindow.Action")]
		void btnOpenMainWindow_Action (NSButton sender)
		{
			// The main window is only shown, and the panel closed, when the app delegate already
			// has a main controller; errors are logged with their full text.
			try {
				var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
				var mcController = appDelegate.MCController;
				if (mcController != null) {
					NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
					// Turning off HidesOnDeactivate keeps the main window up after the app loses
					// focus.
					mcController.Window.HidesOnDeactivate = false;
					mcController.Window.MakeKeyAndOrderFront (null);
					mcController.ShowWindow(appDelegate);
			        
					closePanel ();
				}
			} catch (Exception e) {
                quameVik.CoreFoundation.Common.LogException(e.ToString(), "btnOpenMainWindow_Action");
			}
		}

		void refreshUserInfo ()
		{
			// User-info refreshes may come from other threads, so the method re-posts itself to
			// the main thread and returns.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(refreshUserInfo);
				return;
			}
			if (_socket.User != null) {
				loadPersonImage ();
				NSImage img = null;
				// Unlock and Premium pick a badge image; other account types leave img null, which
				// goes to the no-badge branch.
				switch (_socket.User.AccountType) {
				case AirAccountType.Unlock:
					img = tbCommon.GetResourceImage ("bonus.png");
					break;
				case AirAccountType.Premium:
					img = tbCommon.GetResourceImage ("icon_vip.png");
					break;
				}
				lblNikeName.StringValue = _socket.User.NikeName;
				// Measures the nickname in the label's own font and adds 4 points of padding so
				// the label hugs its text.
				float lbltxtw = new NSString (lblNikeName.StringValue).StringSize (getTextAttrible (lblNikeName.Font)).Width;
				lblNikeName.SetFrameSize (new SizeF (lbltxtw + 4,lblNikeName.Frame.Height));
				if (!(img).Invalid()) {
					imgVip.Hidden = false;
					imgVip.Image = img;
					imgVip.SetFrameSize (img.Size);
					// With a badge, it goes 8 points past the end of the text if that is left of
					// its current spot; otherwise the label is cut to end at the badge. Example:
					// label X 30 and text 50 wide give 88; a badge at 120 moves to 88, while a
					// badge at 80 leaves the label 50 wide. The badge origin changes in place, so
					// later calls start from the moved position.
					var arrowLineMaxX = lblNikeName.Frame.X + lbltxtw + 8;
					if (arrowLineMaxX < imgVip.Frame.X) {
						imgVip.SetFrameOrigin (new PointF (arrowLineMaxX, imgVip.Frame.Y));
					} else {
						lblNikeName.SetFrameSize (new SizeF (imgVip.Frame.X - lblNikeName.Frame.X, lblNikeName.Frame.Height));
					}
				}else{
					imgVip.Hidden = true;
					// Without a badge the label may take the badge's space too: the cap is the
					// badge's right edge measured from the label's left. Example: label X 30,
					// badge X 120 and 16 wide give a cap of 106.
					var imgHeadMaxX = imgVip.Frame.X - lblNikeName.Frame.X + imgVip.Frame.Width;
					if (lblNikeName.Frame.Width > imgHeadMaxX) {
						lblNikeName.SetFrameSize (new SizeF (imgVip.Frame.X - lblNikeName.Frame.X + imgVip.Frame.Width, lblNikeName.Frame.Height));
					}
				}

			} else {
				// With no user the head image falls back to the bundled person image, and the name
				// and badge keep their current values.
				imgHead.Image = tbCommon.GetResourceImage ("person.png");
			}
		}


		void head_Click (object sender, EventArgs e)
		{
			// Clicks on the head image, badge or nickname all ask the main controller to open the
			// person center; nothing happens while it is absent.
			var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
			var mcController = appDelegate.MCController;
			if (mcController != null) {
				mcController.SendAction ("openPersonCenter", null);
			}
		}

		void menuItem_Click (object sender, EventArgs e)
		{
			// Finds the device whose DeviceID matches the menu item's KeyEquivalent, ignoring
			// case; no match means no action.
			var device = _dsDevices.Items.Find (a => string.Compare (a.DeviceID, (sender as NSMenuItem).KeyEquivalent, true) == 0);
			if (device != null) {
				// Devices that tbCommon.IsGarroVik2x flags get the update guide instead of a file
				// dialog, and the method returns without uploading.
				var isOldGarroVik = tbCommon.IsGarroVik2x(device);
				if (isOldGarroVik) {
					var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
					if (appDelegate.UpdateDeviceGuidController != null) {
						SetHasActivePanel(false);
						NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
						appDelegate.UpdateDeviceGuidController.ShowWindow(Window);
					} else {
						IsSheetMode = true;
						NSAlert alert = NSAlert.WithMessage (String.Empty,
							tbCommon.GetLocalStrings ("Common_HowtoUpdate_Text"),
							tbCommon.GetLocalStrings ("Common_Cancel"), null,
							tbCommon.GetLocalStrings ("Common_Device_Update"));
						// Code 1 is the default "how to update" button; only then is the guide
						// controller created once, cached on the app delegate and shown.
						alert.BeginSheetForResponse(Window, code => {
							IsSheetMode = false;
							if (code == 1) {
								SetHasActivePanel(false);
								if(appDelegate.UpdateDeviceGuidController ==null){
									var updateDeviceGuidController = new UpdateDeviceGuidController (_socket);
									appDelegate.UpdateDeviceGuidController = updateDeviceGuidController;
								}
								appDelegate.UpdateDeviceGuidController.ShowWindow(Window);

							}
						});
					}
					return;
				}
				// The dialog allows several files and folders at once; folders become folder tasks
				// in NewUpload.
				var openPanel = new NSOpenPanel ();
				openPanel.AllowsMultipleSelection = true;
				openPanel.AllowsOtherFileTypes = false;
				openPanel.CanChooseDirectories = true;
				openPanel.CanCreateDirectories = false;
				openPanel.CanChooseFiles = true;
				openPanel.ReleasedWhenClosed = true;
				openPanel.AnimationBehavior = NSWindowAnimationBehavior.AlertPanel;
				NSUrl[] urls = null;
				IsSheetMode = true;
				openPanel.Center ();
				// The dialog is attached as a sheet to the panel and then run modally, so this
				// call blocks until the user picks; 1 is the OK result.
				openPanel.BeginSheet (null, String.Empty, null, Window);
				if (openPanel.RunModal () == 1) {
					urls = openPanel.Urls;
				}
                // The sheet is ended and closed whatever the result, and IsSheetMode dropped,
                // before any upload starts.
                NSApplication.SharedApplication.EndSheet(openPanel);
                openPanel.Close();
				IsSheetMode = false;
                if (urls != null){
					foreach (NSUrl url in urls) {
						NewUpload (device, url.Path);
						// Pauses 50 ms between files on the calling thread, so ten files add about
						// half a second.
						Thread.Sleep (50);
					}
				}
			}
		}

		void taskMenuItem_Click (object sender, EventArgs e)
		{
			var dsTask = (tbvTask.DataSource as tbTbvDataSourceForTask);
			var fileManager = NSFileManager.DefaultManager;
			// Acts on the row recorded by taskButton_Click; -1 means no row was recorded and the
			// choice is ignored.
			if (_tbvTaskClickRow != -1) {
				var taskInfo = dsTask.Items [_tbvTaskClickRow];
				// The key equivalents "open", "showInFinder" and "remove" are the identifiers
				// given to the menu items in taskButton_Click.
				switch ((sender as NSMenuItem).KeyEquivalent) {
				case "open":
					if (taskInfo != null) {
						if (fileManager.FileExists (taskInfo.FilePath)) {
							NSWorkspace.SharedWorkspace.OpenFile (taskInfo.FilePath);
						} else {
							IsSheetMode = true;
							var alert = NSAlert.WithMessage (String.Empty,
								 tbCommon.GetLocalStrings ("Common_OK"), null, null, tbCommon.GetLocalStrings ("Transfer_FileDeleted"));
							alert.BeginSheetForResponse(Window, code =>{
								IsSheetMode = false;
							});
						}
					}
					break;
				case "showInFinder":
					if (taskInfo != null) {
						if (fileManager.FileExists (taskInfo.FilePath)) {
							// Selecting the file with an empty root path reveals it in a Finder
							// window.
							NSWorkspace.SharedWorkspace.SelectFile (taskInfo.FilePath, String.Empty);
						} else {
							IsSheetMode = true;
							var alert = NSAlert.WithMessage (String.Empty,
								tbCommon.GetLocalStrings ("Common_OK"), null, null, tbCommon.GetLocalStrings ("Transfer_FileDeleted"));
							alert.BeginSheetForResponse(Window, code =>{
								IsSheetMode = false;
							});
						}
					}
					break;
				case "remove":
					// Removal drops the task from the list, refreshes the table, then deletes its
					// record from the transfer database by Identify.
					dsTask.Remove (taskInfo);
					tbvTask.ReloadData ();
					AirFileTransferDB.GetInstance ().DeleteFileTransfer (taskInfo.Identify);
					break;
				}

			}
		}

        void taskButton_Click (object sender, EventArgs e)
        {
           
			var btn = sender as NSButton;
			var dsTask = tbvTask.DataSource as tbTbvDataSourceForTask;
			// RowForView gives the row that holds the clicked button, or -1 when the button is not
			// in the table.
			var row = tbvTask.RowForView (btn);
            _tbvTaskClickRow = -1;
            if (row != -1) {
                _tbvTaskClickRow = row;
                var taskinfo = dsTask.Items [_tbvTaskClickRow];
				// A task in SocketFailed ignores button clicks; taskManager_TaskUpdate handles
				// that state.
				if (taskinfo.Status == TaskStatusEnum.SocketFailed) {
					return;
				}
                switch (taskinfo.Status) {
                    case TaskStatusEnum.Wait:
                        // A waiting cloud download is checked for expiry, then for data allowance,
                        // and only then started; any other waiting task is handed to Remove.
                        if (taskinfo.IsDownload && taskinfo.IsCloud) {
                            if (taskinfo.ExpireTime < DateTime.Now) {
                                IsSheetMode = true;
                                NSAlert alert = NSAlert.WithMessage (String.Empty,
                                    tbCommon.GetLocalStrings ("Common_OK"), null, null, tbCommon.GetLocalStrings ("Transfer_Expired"));
                                
                                alert.BeginSheetForResponse(Window, code =>{
                                    IsSheetMode = false;
                                });
                                taskinfo.ViewController.Refresh ();
                            } else {
                                // Free accounts need enough remaining allowance: with 500 total,
                                // 450 used and an 80 file, 50 < 80 shows the alert instead of
                                // downloading.
                                if (_socket.User.AccountType == AirAccountType.Free &&
                                    _socket.User.TotalDataFlow - _socket.User.UsedDataFlow < taskinfo.FileSize) {
                                    IsSheetMode = true;
                                    if (_dataFlowAlert == null) {
                                        _dataFlowAlert = NSAlert.WithMessage (String.Empty,
                                            tbCommon.GetLocalStrings ("MCController_Bonus_Get"),
                                            tbCommon.GetLocalStrings ("Common_Cancel"), tbCommon.GetLocalStrings ("Transfer_Upgrade_Button"),
                                            tbCommon.GetLocalStrings ("MCController_Bonus_Data"));
                                    }
                                    _dataFlowAlert.BeginSheetForResponse(Window, code =>{
                                        // 1 is the default button (get bonus), which opens the
                                        // main window's SNS page; -1 is the third (upgrade)
                                        // button, which opens the premium URL; Cancel returns 0
                                        // and only clears IsSheetMode.
                                        if (code == 1) {
                                            SetHasActivePanel(false);
                                            var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                                            var mcController = appDelegate.MCController;
                                            if (mcController != null) {
                                                mcController.SendAction ("openSNS", null);
                                            }
                                        } else if (code == -1) {
                                            NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (String.Format (
                                                AirSetting.UrlGarroVikPremium,
                                                AirConfig.GetInstance ().FilterLanguageName,
                                                _socket.User.AutoToken)));
                                        }
                                        IsSheetMode = false;

                                    });

                                } else {
                                    TransferTaskManager.GetInstance ().StartDownload (taskinfo);
                                }
                            }

                        } else {
                            TransferTaskManager.GetInstance ().Remove (taskinfo);
                        }
                        break;
                    // A running or connecting task is handed to Remove on click.
                    case TaskStatusEnum.Start:
                    case TaskStatusEnum.Connecting:
                        TransferTaskManager.GetInstance ().Remove (taskinfo);
                        break;
					default:
						NSMenu contextMenu = null;
						contextMenu = new NSMenu ("Operate");
						// Open and Show in Finder are offered only for uploads or finished
						// downloads, where a local file is expected; Remove is always offered.
						if (!taskinfo.IsDownload || taskinfo.Status == TaskStatusEnum.Completed) {
							contextMenu.AddItem (new NSMenuItem (tbCommon.GetLocalStrings ("PopupPanel_Menu_Open"),
								"open", new EventHandler (taskMenuItem_Click)));
							contextMenu.AddItem (new NSMenuItem (tbCommon.GetLocalStrings ("PopupPanel_Menu_ShowInFinder"),
								"showInFinder", new EventHandler (taskMenuItem_Click)));
							contextMenu.AddItem (NSMenuItem.SeparatorItem);
						}
						contextMenu.AddItem (new NSMenuItem (tbCommon.GetLocalStrings ("PopupPanel_Menu_Remove"),
							"remove", new EventHandler (taskMenuItem_Click)));
						// The menu anchor is the button's origin 8 points lower, converted from
						// the task row view's coordinates to window coordinates.
						var contextMenuEvent = NSEvent.OtherEvent (NSEventType.ApplicationDefined,
							taskinfo.ViewController.View.ConvertPointToView (
							new PointF (btn.Frame.X,
								btn.Frame.Y - 8), null),
							0, 0, btn.Window.WindowNumber,
							btn.Window.GraphicsContext, 15, 0, 0);

						NSMenu.PopUpContextMenu (contextMenu, contextMenuEvent, btn);
                        break;
                }
            }
        }

        void tbvTask_DoubleClick (object sender, EventArgs e)
        {
            // Uses the selected row; a missing file gets an alert sheet instead of an open
            // attempt.
            var row = tbvTask.SelectedRow;
            if (row != -1) {
                var taskinfo = (tbvTask.DataSource as tbTbvDataSourceForTask).Items [row];
                if (taskinfo != null) {
                    if (NSFileManager.DefaultManager.FileExists (taskinfo.FilePath)) {
                        NSWorkspace.SharedWorkspace.OpenFile (taskinfo.FilePath);
                    } else {
                        IsSheetMode = true;
                        var alert = NSAlert.WithMessage (tbCommon.GetLocalStrings ("Transfer_FileNotExist"),
                            tbCommon.GetLocalStrings ("Common_OK"), null, null, tbCommon.GetLocalStrings ("Transfer_FileDeleted"));
						alert.BeginSheetForResponse(Window, code =>{
							IsSheetMode = false;
						});
                    }
                }
            }
        }

        void taskRetry_Click (object sender, EventArgs e)
        {
			var btn = sender as NSButton;
			var dsTask = tbvTask.DataSource as tbTbvDataSourceForTask;
			var row = tbvTask.RowForView (btn);
			_tbvTaskClickRow = -1;
			if (row != -1) {
				_tbvTaskClickRow = row;
				var taskinfo = dsTask.Items [_tbvTaskClickRow];
                // Clearing IsFromMainForm makes taskManager_TaskUpdate show any later failure
                // alerts in this panel rather than in the main window.
                taskinfo.IsFromMainForm = false;
				TransferTaskManager.GetInstance ().ReSet (taskinfo);
			}
        }
			
		void loadPersonImage()
		{
			NSImage image = null;
			try {
			// A failing NSImage constructor is logged and image stays null; the check below then
			// picks the fallback.
			image = new NSImage (_socket.User.PersonImageFile);
			} catch(Exception e) {
				quameVik.CoreFoundation.Common.LogException(e.ToString(), "PanelController.loadPersonImage");
			}
			if (!image.Invalid ()) {
				// The user's picture is shown through tbCommon.GetRoundImage with 20 and a light
				// gray colour; otherwise the bundled person image is used.
				imgHead.Image = tbCommon.GetRoundImage (image, 20, NSColor.LightGray);
			} else {
				imgHead.Image = tbCommon.GetResourceImage ("person.png");
			}
		}

        void airConfig_PropertyChanged(object sender, AirEventArgs e)
        {
            // Only the "DoNotDisburb" property name is handled; every other config change is
            // ignored here.
            switch (e.CallFrom)
            {
                case "DoNotDisburb":
                    setbtnDisturb();
                    break;
            }
        }

        private void setbtnDisturb()
        {
            if (AirConfig.GetInstance().IsDoNotDisburb)
            {
                btnDisturb.State = NSCellStateValue.On;
            }
            else
            {
                btnDisturb.State = NSCellStateValue.Off;
            }
        }

        NSMutableDictionary getTextAttrible(NSFont font)
        {
            // A dictionary holding only the font, used by refreshUserInfo to measure the nickname
            // width.
            var attrible = new NSMutableDictionary();
            attrible.SetValueForKey(font, NSAttributedString.FontAttributeName);
            return attrible;
        }
        #endregion

        #region IControllerBase
        public void WhenClose(ICWindowEventArgs e)
        {
            // Removes the socket and task-manager handlers added in the constructor and
            // initControls; the User check guards the refresh handler when no user is attached.
            if (_socket != null)
            {
                _socket.DownloadCallBack -= NewCloudDownload;
				_socket.CallBack -= airSocket_CallBack;
				if (_socket.User != null) {
					_socket.User.OnUserInfoRefresh -= refreshUserInfo;
				}
            }
            TransferTaskManager.GetInstance ().TaskUpdate -= taskManager_TaskUpdate;
        }
        #endregion

        #region TableView
        void tbvTask_OnValidateDrop (object sender, EventArgs e)
        {
            // One device means a drop goes straight to it, so the task area shows; with several,
            // the device list shows so the user can aim at a row. With no tasks the list stays
            // unhidden but at alpha 0, so only the no-record view is visible.
            if (_dsDevices.Items.Count == 1) {
                scrvDevices.Hidden = true;
                viewNoRecord.Hidden = false;
                scrvTask.Hidden = false;
                if ((tbvTask.DataSource as tbTbvDataSourceForTask).Items.Count == 0) {
                    scrvTask.AlphaValue = 0;
                }
			} else {
				// The swap to the device list happens only if it is currently hidden, so repeated
				// drag events do not reset the views.
				if (scrvDevices.Hidden) {
					scrvDevices.Hidden = false;
					scrvTask.Hidden = true;
					viewNoRecord.Hidden = true;
				}
			}
        }

        void tbvDevicesDelegate_ShouldClick (NSTableView tableView, int row)
        {
            
            NSTableRowView rowView = null;
            // A click on empty space (row -1) sets the name and mobile labels of each realized row
            // to unselected; clicks on a row do nothing here.
            if (row == -1) {
                var select = false;
                for (var i = 0; i < tableView.RowCount; i++) {
                    if (i != -1) {
                        // Passing false returns only row views that already exist; rows without
                        // one come back null and are skipped.
                        rowView = tableView.GetRowView (i, false);
                        if (rowView != null) {
                            foreach (var tbview in rowView.Subviews) {
                                foreach (var tbdview in tbview.Subviews) {
                                    if (!string.IsNullOrEmpty (tbdview.Identifier)) {
                                        switch (tbdview.Identifier) {
                                            case "name":
                                                (tbdview as tbILabel).IsSelected = select;
                                                break;
                                            case "mobile":
                                                (tbdview as tbILabel).IsSelected = select;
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
      
		void tbvDevicesDelegate_ShouldSelectRow (object sender, ShouldSelectRowEventArg e)
		{
		    NSTableRowView rowView = null;
			NSTableView tableView = sender as NSTableView;
			// Visits the old and new selection; labels on the new row get IsSelected true and on
			// the old row false. Example: old 2, new 0 clears row 2 and marks row 0. When both are
			// equal, both passes set true.
			int[] Rows = {
				e.OldSelectedRow,
				e.NewSelectedRow
			};
			for (int index = 0; index < Rows.Length; index++) {
				if (Rows [index] != -1) {
                    var select = Rows[index] == e.NewSelectedRow;
					// Rows past RowCount are skipped, for example after the list shrank.
					if (Rows [index] < tableView.RowCount) {
						rowView = tableView.GetRowView (Rows [index], false);
						if (rowView != null) {
							foreach (var tbview in rowView.Subviews) {
								foreach (var tbdview in tbview.Subviews) {
								    if (!string.IsNullOrEmpty (tbdview.Identifier)) {
								        switch (tbdview.Identifier) {
								            case "name":
								                (tbdview as tbILabel).IsSelected = select;
								                break;
								            case "mobile":
								                (tbdview as tbILabel).IsSelected = select;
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

        NSTableRowView tbTaskDelegate_GetCoreGetRowView(NSTableView tableView, int row)
        {
            // Row views are keyed by the task's Identify so MakeView can reuse one per task; a new
            // row view gets a top line unless it is the first row.
            var info = (tableView.DataSource as tbTbvDataSourceForTask).Items [row];
            var _txtID = info.Identify;
            var rowView = tableView.MakeView (_txtID, tableView);
            if (rowView == null) {
                var rv = new TBTableRowView ();
                rv.Identifier = _txtID;
                if (row == 0)
                {
                    rv.DrawTopLine = false;
                }
                else
                {
                    rv.DrawTopLine = true;
                }
                rowView = rv;
            }

            // A reused view that is not a TBTableRowView comes back as null from this cast.
            return rowView as TBTableRowView;
        }

        NSView tbTaskDelegate_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            var info = (tableView.DataSource as tbTbvDataSourceForTask).Items[row];
            // The view controller is cached on the TaskInfo, so each task keeps one view and its
            // state across reloads, and its button and retry handlers are wired only once.
            if (info.ViewController == null) {
                var viewController = new TaskTransferViewController(info);
                viewController.Activated = taskButton_Click;
                viewController.RetryActivated = taskRetry_Click;
                info.ViewController = viewController;

                return viewController.View;
            }
            return info.ViewController.View;
        }

        NSTableRowView tbDelegate_GetCoreGetRowView(NSTableView tableView, int row)
        {
            // Same scheme as the task row view but for a tbTbvDataSourceForDevice, keyed by
            // DeviceID.
            var info = (tableView.DataSource as tbTbvDataSourceForDevice).Items[row];
            var _txtID = info.DeviceID;
            var rowView = tableView.MakeView(_txtID, tableView);
            if (rowView == null)
            {
                var rv = new TBTableRowView();
                rv.Identifier = _txtID;
                if (row == 0)
                {
                    rv.DrawTopLine = false;
                }
                else
                {
                    rv.DrawTopLine = true;
                }
                rowView = rv;
            }

            return rowView as TBTableRowView;
        }

        NSView tbDelegate_GetTableCellViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            // The cell comes from the column identifier; with no matching view in the nib the
            // method returns null.
            var cellView = tableView.MakeView(tableColumn.Identifier, tableView) as NSTableCellView;
            var deviceInfo = (tableView.DataSource as tbTbvDataSourceForDevice).Items[row];

            if (cellView != null)
            {
				// The localized status text is split on '|' and indexed by the device status'
				// numeric value, so the string needs a segment for each status value; value 2, for
				// example, reads the third segment.
				var arrStatus = tbCommon.GetLocalStrings("Common_Connection_Status").Split('|');
				switch (tableColumn.Identifier)
				{
				case "name":

					cellView.ImageView.Image = tbCommon.GetResourceImage("phone_online.png");
					cellView.TextField.StringValue = deviceInfo.DeviceName;
						// Status text and icon are only filled for devices present in the user's
						// device dictionary; other rows keep the nib defaults.
						if (_socket != null && _socket.User != null && _socket.User.Devices.ContainsKey(deviceInfo.DeviceID))
						{
							var device =_socket.User.Devices[deviceInfo.DeviceID];
							NSView[] subViews = cellView.Subviews;
							for (int i = 0; i < subViews.Length; i++)
							{
								var view = subViews[i];
							    switch (view.Identifier)
							    {
							        case "state":
							            (view as NSTextField).StringValue = arrStatus[(int) device.Status];
							            break;

							        case "imgstate":
							            // Default, LAN and WAN show the online icon and OFFLINE
							            // the offline one; any other status leaves the image as it
							            // was.
							            switch (device.Status)
							            {
							                case AirDeviceStatus.Default:
							                case AirDeviceStatus.LAN:
							                case AirDeviceStatus.WAN:
										(view as NSImageView).Image = tbCommon.GetResourceImage("icon_online.png");
										break;
							                case AirDeviceStatus.OFFLINE:
										(view as NSImageView).Image = tbCommon.GetResourceImage("icon_offline.png");
										break;

							            }
							            break;
							    }
							}
						}
					break;
				}
				// The identifier is reset to the column's so the next MakeView call for this
				// column can reuse the view.
				cellView.Identifier = tableColumn.Identifier;
			}

            return  cellView;
        }

		#endregion
        
		private void CheckFileTransferDB()
		{
			// Stored transfer states are repaired first, then the transfers not yet committed are
			// read and queued on the socket's TaskCommit.
			AirFileTransferDB.GetInstance ().RepairFileTransferState ();

			var list = AirFileTransferDB.GetInstance().GetFileTransfersNotCommit();
			TaskCommit.GetInstance (_socket).AddRange (list);
		}

        void taskManager_TaskUpdate(TaskInfo sender, EventArgs e)
		{
			// The task manager raises updates on its own threads; the call is re-posted to the
			// main thread with the same arguments.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(delegate {
					taskManager_TaskUpdate(sender, e);
				});
				return;
			}
			try {
				tbTbvDataSourceForTask dsTask = tbvTask.DataSource as tbTbvDataSourceForTask;
				// The list entry is matched by Identify ignoring case and may be a different
				// object from sender, so state is copied across at the end.
				var taskInfo = dsTask.Items.Find(a => 
					string.Compare(a.Identify,sender.Identify,true) == 0);
                if (taskInfo == null)
                {
					// An unknown task that is already cancelled or deleted is not added; any other
					// unknown task is put at the top with its default icon.
					if (sender.Status == TaskStatusEnum.Cancel || sender.Status == TaskStatusEnum.Deleted)
					{
						return;
					}
					taskInfo = sender;
                    taskInfo.Image = NSImage.ImageNamed(taskInfo.GetDefaultIcon(false));
                    dsTask.Insert(0, taskInfo);
					tbvTask.ReloadData ();
				}
				// A deleted task leaves the list and no further state is copied.
				if (sender.Status == TaskStatusEnum.Deleted) {
					dsTask.Remove (taskInfo);
					tbvTask.ReloadData ();
					return;
				}

				if (taskInfo.Status == TaskStatusEnum.SocketFailed) {
                    // Failures of tasks started from the main window are reported there; panel
                    // tasks get a space alert or the configured failure policy.
                    if (taskInfo.IsFromMainForm) {
                        var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                        var mcController = appDelegate.MCController;
                        if (mcController != null) {
                            mcController.FileTransferAlert(taskInfo);
                        }
                    } else if (taskInfo.NotEnoughSpace) {
                        TransferTaskManager.GetInstance ().SetFail (taskInfo);
                        IsSheetMode = true;
                        var alert = NSAlert.WithMessage (String.Empty,
                            tbCommon.GetLocalStrings ("Common_OK"), null, null, tbCommon.GetLocalStrings ("Transfer_SpaceNotEnough"));
						alert.BeginSheetForResponse(Window, code =>{
							IsSheetMode = false;
						});
                    } else {
                        // TransferFailedAlert 1 means always continue through the cloud, 2 means
                        // always fail, and 0 means ask; other values do nothing.
                        var alerttype = AirConfig.GetInstance().TransferFailedAlert;
                        if (alerttype == 1) {
                            taskInfo.IsCloud = true;
                            TransferTaskManager.GetInstance().Continue(taskInfo);
                        } else if (alerttype == 2) {
                            TransferTaskManager.GetInstance().SetFail(taskInfo);
                        } else if (alerttype == 0) {
                            // arg2 0 is Cancel and 1 is OK; when the arg1 checkbox is on, the
                            // choice is stored as TransferFailedAlert 2 or 1 so later failures
                            // skip the sheet. Closing arg1's window fires WillClose below, which
                            // ends the sheet.
                            var sheetWindowController = new TBSheetWindowController (delegate(NSButton arg1, int arg2) {
                                switch (arg2) {
                                    case 0://Cancel
                                        TransferTaskManager.GetInstance().SetFail(taskInfo);
                                        if (arg1.State == NSCellStateValue.On) {
                                            AirConfig.GetInstance().TransferFailedAlert = 2;
                                        }
                                        arg1.Window.Close ();
                                        break;
                                    case 1://OK
                                        taskInfo.IsCloud = true;
                                        TransferTaskManager.GetInstance().Continue(taskInfo);
                                        if (arg1.State == NSCellStateValue.On) {
                                            AirConfig.GetInstance().TransferFailedAlert = 1;
                                        }
                                        arg1.Window.Close ();
                                        break;
                                }
								IsSheetMode = false;
                            });
                            sheetWindowController.Window.Center();
                            sheetWindowController.Window.WillClose += (object sender1, EventArgs e1) => {
                                NSApplication.SharedApplication.EndSheet (sheetWindowController.Window);
                                sheetWindowController = null;
                            };
                            // IsSheetMode is set before the sheet opens so the focus change does
                            // not hide the panel.
                            IsSheetMode = true;
                            NSApplication.SharedApplication.BeginSheet (sheetWindowController.Window, Window);
                        }
                    }
				}
				// LengthLimit compares the file size with the account's limit: Free and Unlock
				// offer upgrade paths, while Premium marks the task failed and just informs.
				if (taskInfo.Status == TaskStatusEnum.LengthLimit) {
					if (taskInfo.IsFromMainForm) {
						var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
						var mcController = appDelegate.MCController;
						if (mcController != null) {
							mcController.FileTransferAlert(taskInfo);
						}
					} else {
						IsSheetMode = true;
						switch (_socket.User.AccountType) {
						case AirAccountType.Free:
							if (taskInfo.FileSize > _socket.User.FreeMaxFileSize) {
								var alertf = NSAlert.WithMessage (String.Empty,
									tbCommon.GetLocalStrings ("Transfer_Bonus_Button"),
									tbCommon.GetLocalStrings ("Common_Cancel"),
									tbCommon.GetLocalStrings ("Transfer_Upgrade_Button"),
									string.Format (
										tbCommon.GetLocalStrings ("Transfer_Size3"),
										tbCommon.FormatFileSize (_socket.User.FreeMaxFileSize),
										tbCommon.FormatFileSize (_socket.User.UnlockMaxFileSize)));
								alertf.BeginSheetForResponse(Window, code =>{
									// 1 is the default (bonus) button, which opens SNS in the main
									// window; -1 is the third (upgrade) button, which opens the
									// premium page.
									if (code == 1) {
										SetHasActivePanel(false);
										var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
										var mcController = appDelegate.MCController;
										if (mcController != null) {
											mcController.SendAction ("openSNS", null);
										}
									} else if (code == -1) {
										NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (String.Format (
											AirSetting.UrlGarroVikPremium,
											AirConfig.GetInstance ().FilterLanguageName,
											_socket.User.AutoToken)));
									}
									IsSheetMode = false;
								});

							}
							break;
						case AirAccountType.Premium:
							if (taskInfo.FileSize > _socket.User.PremiumMaxFileSize) {
								TransferTaskManager.GetInstance ().SetFail (taskInfo);
								var alertp = NSAlert.WithMessage (String.Empty,
									tbCommon.GetLocalStrings ("Common_OK"), null, null,
									string.Format (
										tbCommon.GetLocalStrings ("Transfer_Size"), tbCommon.FormatFileSize (_socket.User.PremiumMaxFileSize)));
								alertp.BeginSheetForResponse(Window, code =>{
									IsSheetMode = false;
								});
							}
							break;
						case AirAccountType.Unlock:
							if (taskInfo.FileSize > _socket.User.UnlockMaxFileSize) {
								var alertu = NSAlert.WithMessage (String.Empty,
									tbCommon.GetLocalStrings ("Transfer_Upgrade_Button"),
									tbCommon.GetLocalStrings ("Common_Cancel"),
									null,
									string.Format (
										tbCommon.GetLocalStrings ("Transfer_Size2"),
										tbCommon.FormatFileSize (_socket.User.UnlockMaxFileSize),
										tbCommon.FormatFileSize (_socket.User.PremiumMaxFileSize)));
								alertu.BeginSheetForResponse(Window, code =>{
									// Here the default button is Upgrade, so 1 opens the premium
									// page and Cancel does nothing.
									if (code == 1) {
										NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (String.Format (
											AirSetting.UrlGarroVikPremium,
											AirConfig.GetInstance ().FilterLanguageName,
											_socket.User.AutoToken)));
									}
									IsSheetMode = false;
								});
							}
							break;
						}
					}
				}
				// Progress, status and speed are copied to the listed entry, and its row view is
				// refreshed if one has been created.
				taskInfo.ProgressValue = sender.ProgressValue;
				taskInfo.Status = sender.Status;
				taskInfo.Speed = sender.Speed;
				if (taskInfo.ViewController != null) {
					taskInfo.ViewController.Refresh ();
				}
			} catch (Exception ex) {
				quameVik.CoreFoundation.Common.LogException(ex.ToString(), "PanelControllerController.taskManager_TaskUpdate");
			}
           
		}

		void NewCloudDownload(object sender,EventArgs e)
		{
			// Download notices from the socket are moved to the main thread before touching the
			// table.
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread(delegate {
					NewCloudDownload(sender,e);
				});
				return;
			}
			try {
					AirCloudDownloadInfo downloadInfo = sender as AirCloudDownloadInfo;
			        // A key the task manager already knows is skipped, so a repeated notice adds
			        // no duplicate row.
			        if (TransferTaskManager.GetInstance().CheckExistCloudDownload(downloadInfo.Key)) {
                        return;
			        }
                    string receivedFilePath = AirConfig.GetInstance ().ReceivedFilePath;
                    string combinedPath = Path.Combine(receivedFilePath, downloadInfo.FileName);
                    // The file name from the notice must resolve inside the received-files folder;
                    // a name such as "../x" lands outside it and the notice is dropped.
                    if (!isInsideFolder(receivedFilePath, combinedPath)) {
                        return;
                    }
                    // The final path comes from tbCommon.GetFileName on the combined path, and the
                    // task's FileName is taken from that result.
                    string path = GarroVik.tbCommon.GetFileName(combinedPath);
					// The device is matched by exact, case-sensitive DeviceID among the listed
					// devices; an unknown device drops the notice.
					var deivce = _dsDevices.Items.Find (aa => 
						string.Compare(aa.DeviceID, downloadInfo.DeviceID) == 0);
					if (deivce == null) {
						return;
					}

                    var taskInfo = new TaskInfo
				    {
				        FileName = Path.GetFileName(path),
				        ProgressValue = 0,
				        Url = downloadInfo.Url,
				        FilePath = path,
				        IsDownload = true,
				        IsCloud = true,
				        CloudKey = downloadInfo.Key,
				        FileSize = downloadInfo.Size,
				        Device = deivce,
                        ExpireTime = downloadInfo.ExpireTime
				    };
	 	            taskInfo.Image = NSImage.ImageNamed(taskInfo.GetDefaultIcon(false));
					var dsTask = tbvTask.DataSource as tbTbvDataSourceForTask;
					// The task is put at the top of the list and registered with the task manager,
					// then the table redraws.
					dsTask.Insert (0, taskInfo);
					TransferTaskManager.GetInstance().Add(taskInfo);
					tbvTask.ReloadData();
					tbvTask.NeedsDisplay = true;
			} catch (Exception ec) {
						quameVik.CoreFoundation.Common.LogException(ec.ToString(), "PanelControllerController.NewCloudDownload");
			}

		}

		private static bool isInsideFolder(string folder, string path)
		{
			// An empty folder means the current directory. The root always ends with a separator
			// so a sibling folder cannot pass: with root "/a/Recv/", "/a/Recv2/f" fails the prefix
			// test while "/a/Recv/f" passes. The comparison is ordinal and case-sensitive.
			var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				root += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
		}

		void NewUpload(AirDevice device,string path)
		{
	    	try {
				var dsTask = tbvTask.DataSource as tbTbvDataSourceForTask;
				FileInfo fileinfo = new FileInfo (path);

				if (fileinfo != null) {
						// FileInfo.Exists is false for a directory path, so a false result is
						// taken as a folder upload.
						bool isDirectory = !fileinfo.Exists;
                        // Accounts without CanSendFolder get an upgrade sheet instead, and no task
                        // is made.
                        if (isDirectory && !_socket.User.CanSendFolder) {
                            IsSheetMode = true;
                            var alert = NSAlert.WithMessage (String.Empty,
                                tbCommon.GetLocalStrings ("Transfer_Bonus_Button"),
                                tbCommon.GetLocalStrings ("Common_Cancel"), tbCommon.GetLocalStrings ("Transfer_Upgrade_Button"),
                                string.Format (
                                    tbCommon.GetLocalStrings ("Transfer_Folder_Bonus")));

                            alert.BeginSheetForResponse(Window, code =>{

                                // The panel is closed on any button before the result is checked;
                                // 1 opens SNS and -1 (the third, upgrade button) opens the premium
                                // page.
                                SetHasActivePanel(false);
                                if (code == 1) {
                                    var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
                                    var mcController = appDelegate.MCController;
                                    if (mcController != null) {
                                        mcController.SendAction ("openSNS", null);
                                    }
                                } else if (code == -1) {
                                    NSWorkspace.SharedWorkspace.OpenUrl (NSUrl.FromString (String.Format (
                                        AirSetting.UrlGarroVikPremium,
                                        AirConfig.GetInstance ().FilterLanguageName,
                                        _socket.User.AutoToken)));
                                }
                                IsSheetMode = false;
                            });
						    return;
					    }

					    var taskInfo = new TaskInfo {
							FilePath = path,
							ProgressValue = 0,
							Device= device
						};

						if (isDirectory) {
							var files = new List<string> ();
							// GetChildrenPath fills files and returns the total size; the task's
							// name is the first entry, so a folder is expected to yield at least
							// one entry.
							long size = tbCommon.GetChildrenPath (ref files, path, null);
                            taskInfo.Type = 3;
                            taskInfo.FileName = files [0];
							taskInfo.FileSize = size;
							taskInfo.IsDirectory = true;
							taskInfo.Children = files;
						} else {
							taskInfo.FileName = Path.GetFileName (path);
							taskInfo.FileSize = fileinfo.Length;
						}
                        taskInfo.Image = NSImage.ImageNamed(taskInfo.GetDefaultIcon(false));
						// The task appears at the top before the manager starts it, so its first
						// TaskUpdate finds it already listed.
						dsTask.Insert (0,taskInfo);
						tbvTask.ReloadData ();
						TransferTaskManager.GetInstance().Add(taskInfo);
				}
	    	} catch (Exception ec) {
				quameVik.CoreFoundation.Common.LogException(ec.ToString(), "PanelControllerController.NewUpload");
	    	}
	    
		}
        void tbvTask_ShouldClick (NSTableView tableView, int row)
        {
            // A click on empty space clears the selected look on every task view that exists.
            if (row == -1) {
                var dsTask = (tbvTask.DataSource as tbTbvDataSourceForTask);
                foreach (var item in dsTask.Items) {
                    if (item.ViewController != null && item.ViewController.IsSelected) {
                        item.ViewController.IsSelected = false;
                    }
                }
            }
        }

        void tbvTask_SelectShouldChange(object sender, ShouldSelectRowEventArg e)
        {
            try
            {
                var dsTask = (tbvTask.DataSource as tbTbvDataSourceForTask);
                // Mirrors the table selection onto the task views: the old row's view is cleared
                // and the new row's is marked; an index outside the list is caught and logged.
                if (e.OldSelectedRow != -1) {
                    if (dsTask.Items[e.OldSelectedRow].ViewController != null)
                        dsTask.Items[e.OldSelectedRow].ViewController.IsSelected = false;
                }
                if (e.NewSelectedRow != -1)
                {
                    if (dsTask.Items[e.NewSelectedRow].ViewController != null)
                        dsTask.Items[e.NewSelectedRow].ViewController.IsSelected = true;
                }
            }
            catch (Exception ex)
            {
				quameVik.CoreFoundation.Common.LogException(ex.ToString(), "PanelControllerController.tbvTask_SelectShouldChange");
            }
        }
        #region Panel Operation
		void tbvDevices_OnAcceptDrag(NSTableView tableView ,NSDraggingInfo info)
		{
			try {
				
				int selectedRow = -1;
				// With one device every drop goes to it whatever the table; with several, only
				// drops on the device list count, on the row under the cursor.
				if (_dsDevices.Items.Count == 1) {
					selectedRow = 0;
				} else {
					if (tableView.Handle != tbvDevices.Handle) {
						return;
					}
					// The drag location is in window coordinates, so it is converted to the
					// table's before asking which row it falls on.
					var myPoint = tableView.ConvertPointFromView(info.DraggingLocation,null);
					selectedRow = tableView.GetRow(myPoint);
				}

				if (selectedRow != -1) {
					var device = _dsDevices.Items[selectedRow];
					// Devices flagged by tbCommon.IsGarroVik2x get the update guide instead of an
					// upload, as in menuItem_Click.
					var isOldGarroVik = tbCommon.IsGarroVik2x(device);
					if (isOldGarroVik) {
						var appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
						if (appDelegate.UpdateDeviceGuidController != null) {
							SetHasActivePanel(false);
							NSApplication.SharedApplication.ActivateIgnoringOtherApps (true);
							appDelegate.UpdateDeviceGuidController.ShowWindow(Window);
						} else {
							IsSheetMode = true;
							NSAlert alert = NSAlert.WithMessage (String.Empty,
								tbCommon.GetLocalStrings ("Common_HowtoUpdate_Text"),
								tbCommon.GetLocalStrings ("Common_Cancel"), null,
								tbCommon.GetLocalStrings ("Common_Device_Update"));
							alert.BeginSheetForResponse(Window, code => {
								IsSheetMode = false;
								if (code == 1) {
									SetHasActivePanel(false);
									if (appDelegate.UpdateDeviceGuidController == null) {
										var updateDeviceGuidController = new UpdateDeviceGuidController (_socket);
										appDelegate.UpdateDeviceGuidController = updateDeviceGuidController;
									}
									appDelegate.UpdateDeviceGuidController.ShowWindow (Window);
								}
							});
						}
						return;
					}
					// Each pasteboard item is read as a "public.file-url" string and its path
					// uploaded, with a 50 ms pause between items.
					foreach (NSPasteboardItem item in info.DraggingPasteboard.PasteboardItems) {
						NSUrl url =
							NSUrl.FromString(item.GetStringForType("public.file-url"));
						NewUpload(device,url.Path);
						Thread.Sleep (50);
					}
				}
			} catch (Exception e) {
				quameVik.CoreFoundation.Common.LogException(e.ToString(), "PanelControllerController.tbvDevices_OnAcceptDrag");
			}
		}

		void openPanel (bool isdrag)
		{
			try {
				var panel = Window;
				// Screens[0] is the screen holding the menu bar; its frame, like the other rects,
				// is only logged here.
				RectangleF screenRect = NSScreen.Screens [0].Frame;
				RectangleF statusRect = statusRectForWindow ();
				RectangleF panelRect = panel.Frame;

                quameVik.CoreFoundation.Common.Log("NSSCreen.MainScreen.BackingScaleFactor = " + NSScreen.MainScreen.BackingScaleFactor);
				quameVik.CoreFoundation.Common.Log(String.Format(
					"screenRect = {0}\nstatusRect = {1}\npanelRect = {2}\n",
					screenRect.ToString(),statusRect.ToString(),panelRect.ToString()));
                var dsTask = (tbvTask.DataSource as tbTbvDataSourceForTask);
                // A normal open shows the task list, or the no-record view at alpha 0 when there
                // are no tasks; a drag open shows the tasks for one device and the device list for
                // several.
                if (!isdrag) {
                    scrvDevices.Hidden = true;
                    scrvTask.Hidden = false;
                    if ((dsTask == null) || (dsTask.Items.Count == 0)) {
                        viewNoRecord.Hidden = false;
					    scrvTask.AlphaValue = 0.0f;
                    } else {
                        viewNoRecord.Hidden = true;
					    scrvTask.AlphaValue = 1f;
                    }

                } else {					
					viewNoRecord.Hidden = true;
					if (_dsDevices.Items.Count == 1) {
						scrvTask.Hidden = false;
						scrvDevices.Hidden = true;
						if (dsTask.Items.Count == 0)
						{
							viewNoRecord.Hidden = false;
							scrvTask.AlphaValue = 0.0f;
						}
					  
						
					} else {
						scrvTask.Hidden = true;
						scrvDevices.Hidden = false;
					}
				}
				// Centres the panel under the status item. Example: item X 1000, panel width 300,
				// item width 24 give 1000 - 150 + 12 = 862.
				panelRect.X = (statusRect.X - (panelRect.Width / 2)) + (_statusItemView.Frame.Width / 2);
				// Puts the panel's top just under the status bar: with a status Y of 856, panel
				// height 400 and bar thickness 22, the origin Y is 856 - 400 + 22 - 2 = 476.
				panelRect.Y = (statusRect.Y - panelRect.Height) + NSStatusBar.SystemStatusBar.Thickness-2;
				panel.SetFrameOrigin(new PointF(panelRect.X,panelRect.Y));
				panel.MakeKeyAndOrderFront (null);
			} catch (Exception e) {
				quameVik.CoreFoundation.Common.LogException(e.Message, "PanelControllerController.openPanel");
			}
		}

		void closePanel ()
		{
			// Without a status item view the panel stays as it is.
			if (_statusItemView != null) { 
				_statusItemView.setHighlighted (false);
				Window.OrderOut (null);
			}
		}
		RectangleF statusRectForWindow ()
		{
			RectangleF screenRect = NSScreen.Screens [0].Frame;
			RectangleF statusRect = RectangleF.Empty;
			if (_statusItemView != null) {
				statusRect = _statusItemView.globalRect;
				// globalRect is moved down by its own height, so Y becomes the item's bottom edge;
				// with no status view an empty rect is returned.
				statusRect.Y = statusRect.Y - statusRect.Height;
            }
			return statusRect;
		}
		public void SetHasActivePanel (bool flag)
		{
			// Only a change of state acts, so calling true while a drag already opened the panel
			// keeps the drag layout.
			if (_hasActivePanel != flag) {
				_hasActivePanel = flag;
				if (_hasActivePanel) {
					openPanel (false);
				} else {
						closePanel ();
				}
			}
		}
        public void SetDragActivePanel(bool flag)
        {
            // Shares _hasActivePanel with SetHasActivePanel but opens with the drag layout,
            // showing the device list when several devices could take the drop.
            if (_hasActivePanel != flag) {
                _hasActivePanel = flag;
                if (_hasActivePanel) {
                    openPanel(true);
                } else {
                    closePanel();
                }
            }
        }
        #endregion
    }
}
