using System;
using System.Collections.Generic;

using Foundation;
using AppKit;
using WebKit;
using SeldeVia;
using CoreImage;
using CoreGraphics;

namespace GarroVik
{
	[Register("FileTransController")]
	public partial class FileTransController : NSViewController, ICWindow
	{
		#region Properties
		TBTableViewDataSourceForDevices _dsDevices;
		List<AirServerNotify> _lstServerNotifys;
		/// <summary>
		/// Created empty here, so it is never null even before any device has been found.
		/// </summary>
		List<AirDevice> _lstNearest = new List<AirDevice>();
		AirSocket _socket;
		TBWebView _currentFileWebView;

		/// <summary>
		/// The device the controller is currently working with. It may be null when no device is
		/// selected.
		/// </summary>
		public AirDevice CurrentDevice { get; set; }

		GuidTipController _guidTip = new GuidTipController();

		NSArrayController _arrayController;


		FunctionLimitController _clipboardFLC;

		NSTimer _tmrLoadWeb;

		NSPopover _popoverNearbyRecord;
		NSPopover _popoverNotFound;
		NSPopover _popoverEmoji;

		List<Contact> _lstContact;

		AlertController _folderForbidAlert;

		NSView _lastFocusView;

		NSView _currentRightView;
		/// <summary>
		/// The right-hand pane shows exactly one content view at a time. Assigning a new view
		/// removes the old one from the view tree before the new one is added, so two panes never
		/// overlap.
		/// </summary>
		public NSView CurrentRightView
		{
			get
			{
				return _currentRightView;
			}
			set
			{
				// On the first assignment there is nothing to remove.
				if (_currentRightView != null)
				{
					_currentRightView.RemoveFromSuperview();
					// The nearby mask is shown only together with viewNearbyAndFriend, so it is
					// taken down whenever that view leaves the pane. Leaving it behind would cover
					// whatever view is shown next.
					if (_currentRightView == viewNearbyAndFriend)
					{
						viewNearbyMask.RemoveFromSuperview();
					}
				}

				// Assigning null just clears the pane and leaves viewRight empty.
				if (value != null)
				{
					viewRight.AddSubview(value);
					// The frame is set after AddSubview and sized to viewRight's current size, so
					// the view fills the pane. For example, a 600x400 viewRight gives a frame of
					// (0,0,600,400). Later resizes are not handled here.
					value.Frame = new CGRect(CGPoint.Empty, viewRight.Frame.Size);
				}
				_currentRightView = value;
			}
		}

		tbTextField _currentEditTextField;

		public string Url { get; set; }

		bool _hasClickEmailGuideGo;

		bool _hasContactData;

		bool _firstResponder;

		/// <summary>
		/// Constant key for the send-mail action.
		/// </summary>
		const string _strSendMailKey = "fc.sendEmail";

		/// <summary>
		/// Top padding in points above the tab panel content.
		/// </summary>
		const float _tabPanelTopPadding = 25f;

		/// <summary>
		/// Maximum length of a device name, in characters.
		/// </summary>
		const int _deviceNameMaxLen = 25;

		/// <summary>
		/// Maximum input text length. It is declared as a float, so comparisons with int lengths
		/// are done in floating point.
		/// </summary>
		const float _maxInputTextLen = 255;

		#region ICWindow
		/// <summary>
		/// Returns the root view's Identifier, so it is empty or null unless the nib or code sets
		/// one.
		/// </summary>
		public string Identify
		{
			get
			{
				return this.View.Identifier;
			}
		}

		/// <summary>
		/// Null while the view is not in a window, for example before it is shown or after it is
		/// removed.
		/// </summary>
		public NSWindowController WindowController
		{
			get
			{
				return this.View.Window != null ? this.View.Window.WindowController : null;
			}
		}

		/// <summary>
		/// This controller serves as its own view controller for ICWindow.
		/// </summary>
		public NSViewController ViewController
		{
			get
			{
				return this;
			}
		}
		#endregion

		#region Dictionaries
		/// <summary>
		/// Key@mac ID
		/// Value@list of file task
		/// </summary>
		Dictionary<string, List<TaskInfo>> _dictTask = new Dictionary<string, List<TaskInfo>>();
		/// <summary>
		/// Key@mac ID
		/// Value@list of Del file tsk
		/// </summary>
		Dictionary<string, List<string>> _dictDelTask = new Dictionary<string, List<string>>();
		/// <summary>
		/// Key@mac id
		/// Value@list of TabPanel Item
		/// </summary>
		Dictionary<string, List<tbTabPanelItem>> _dictTabItems = new Dictionary<string, List<tbTabPanelItem>>();
		#endregion

		#region Lists
		List<string> _lstDelFiles = new List<string>();
		/// <summary>
		/// Entries are lowercase and include the leading dot.
		/// </summary>
		string[] _imageExtensions = new string[] { ".tif", ".tiff", ".jpg", ".jpeg", ".jp2", ".exr", ".pdf", ".png", ".nef", ".raw", ".gif", ".psd", ".psb" };
		#endregion


		bool _isFirstLoad = true;

		/// <summary>
		/// Starts at 1 rather than 0.
		/// </summary>
		long _nearestTag = 1;
		#endregion

		#region Outlets
		[Outlet]
		NSBox box_DeleteMod { get; set; }

		[Outlet]
		NSButton btnAddFriend { get; set; }

		[Outlet]
		NSButton btnAddFriendFromEmail { get; set; }

		[Outlet]
		NSButton btnAirMirror { get; set; }

		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSButton btnCloseNearby { get; set; }

		[Outlet]
		NSButton btnComopseAnother { get; set; }

		[Outlet]
		NSButton btnDelete { get; set; }

		[Outlet]
		NSButton btnDeleteAll { get; set; }

		[Outlet]
		NSButton btnDeleteMode { get; set; }

		[Outlet]
		NSButton btnEditName { get; set; }

		[Outlet]
		NSButton btnEmailGuideGo { get; set; }

		[Outlet]
		NSButton btnEmailGuideNoTip { get; set; }

		[Outlet]
		NSButton btnEmoji { get; set; }

		[Outlet]
		NSButton btnGetClipboard { get; set; }

		[Outlet]
		NSButton btnHomeBack { get; set; }

		[Outlet]
		NSButton btnHomeForward { get; set; }

		[Outlet]
		NSButton btnHomeRefresh { get; set; }

		[Outlet]
		NSButton btnNotScanTip { get; set; }

		[Outlet]
		NSButton btnOption { get; set; }

		[Outlet]
		NSButton btnRefreshDevices { get; set; }

		[Outlet]
		NSButton btnRemoveAllNearbyRecord { get; set; }

		[Outlet]
		NSButton btnRenameSave { get; set; }

		[Outlet]
		NSButton btnRenameSkip { get; set; }

		[Outlet]
		NSButton btnScreenShot { get; set; }

		[Outlet]
		NSButton btnSelectFile { get; set; }

		[Outlet]
		NSButton btnSelectFolder { get; set; }

		[Outlet]
		NSButton btnSend { get; set; }

		[Outlet]
		NSButton btnSendClipboard { get; set; }

		[Outlet]
		NSButton btnSendLog { get; set; }

		[Outlet]
		NSButton btnShareFacebook { get; set; }

		[Outlet]
		NSButton btnShareGoogle { get; set; }

		[Outlet]
		NSButton btnShareTwitter { get; set; }

		[Outlet]
		NSButton btnShowNearbyRecord { get; set; }

		[Outlet]
		NSButton btnStartNearby { get; set; }

		[Outlet]
		NSCollectionView collectionView { get; set; }

		[Outlet]
		NSSplitView contactSplitView { get; set; }

		[Outlet]
		WebView homeWebView { get; set; }

		[Outlet]
		NSImageView imgCloud { get; set; }

		[Outlet]
		NSImageView imgEmailGuide { get; set; }

		[Outlet]
		NSImageView imgEmailSuccess { get; set; }

		[Outlet]
		NSImageView imgError { get; set; }

		[Outlet]
		NSImageView imgHomeError { get; set; }

		[Outlet]
		NSImageView imgNearbyHomeGuid { get; set; }

		[Outlet]
		NSImageView imgNoNearbyRecord { get; set; }

		[Outlet]
		NSImageView imgNoRecord { get; set; }

		[Outlet]
		NSImageView imgScanGif { get; set; }

		[Outlet]
		NSImageView imgTabIcon { get; set; }

		[Outlet]
		NSImageView imgTextfieldBg { get; set; }

		[Outlet]
		NSTextField lblDelete { get; set; }

		[Outlet]
		NSTextField lblEmailGuideText { get; set; }

		[Outlet]
		NSTextField lblEmailGuideTitle { get; set; }

		[Outlet]
		NSTextField lblEmailSuccess { get; set; }

		[Outlet]
		NSTextField lblFriendNoneText { get; set; }

		[Outlet]
		NSTextField lblNearbyAndFriend { get; set; }

		[Outlet]
		NSTextField lblNearbyHomeGuid { get; set; }

		[Outlet]
		NSTextField lblNearbyNoneShareText { get; set; }

		[Outlet]
		NSTextField lblNearbyNoneText { get; set; }

		[Outlet]
		NSTextField lblRename { get; set; }

		[Outlet]
		NSTextField lblRenameFail { get; set; }

		[Outlet]
		NSTextField lblScanNetworkTip { get; set; }

		[Outlet]
		NSTextField lblSendTip { get; set; }

		[Outlet]
		NSTextField lblTabDeviceName { get; set; }

		[Outlet]
		WebView mailWebView { get; set; }

		[Outlet]
		NSImageView prgHome { get; set; }

		[Outlet]
		NSScrollView scrNearbyRecord { get; set; }

		[Outlet]
		NSScrollView scrNotFoundNearby { get; set; }

		[Outlet]
		NSScrollView scrvCollection { get; set; }

		[Outlet]
		tbScrollView scrViewDevices { get; set; }

		[Outlet]
		WebView sysNotifyWebView { get; set; }

		[Outlet]
		NSView tabPanel { get; set; }

		[Outlet]
		TBTableView tbvDevices { get; set; }

		[Outlet]
		NSTableView tbvNearbyTrans { get; set; }

		[Outlet]
		NSTextView txtContent { get; set; }

		[Outlet]
		NSTextView txtNotFoundNearby { get; set; }

		[Outlet]
		NSTextField txtRename { get; set; }

		[Outlet]
		NSTextField txtUrl { get; set; }

		[Outlet]
		NSView viewContent { get; set; }

		[Outlet]
		NSView viewEmail { get; set; }

		[Outlet]
		NSView viewEmailGuide { get; set; }

		[Outlet]
		NSView viewEmailSuccess { get; set; }

		[Outlet]
		NSView viewFriendNone { get; set; }

		[Outlet]
		NSView viewHome { get; set; }

		[Outlet]
		NSView viewHomeTools { get; set; }

		[Outlet]
		NSView viewNearbyAndFriend { get; set; }

		[Outlet]
		NSView viewNearbyAndFriendContent { get; set; }

		[Outlet]
		NSView viewNearbyAndFriendTitle { get; set; }

		[Outlet]
		NSView viewNearbyMask { get; set; }

		[Outlet]
		NSView viewNearbyMaskAlpha { get; set; }

		[Outlet]
		NSView viewNearbyNone { get; set; }

		[Outlet]
		NSView viewNearbyRecord { get; set; }

		[Outlet]
		NSView viewNearbyRecordTool { get; set; }

		[Outlet]
		WhiteView viewNoRecord { get; set; }

		[Outlet]
		NSView viewNotFoundNearby { get; set; }

		[Outlet]
		NSView viewRecord { get; set; }

		[Outlet]
		NSView viewRename { get; set; }

		[Outlet]
		NSView viewRight { get; set; }

		[Outlet]
		NSView viewScanNearby { get; set; }

		[Outlet]
		NSView viewSysNotify { get; set; }

		[Outlet]
		NSView viewTab { get; set; }

		[Outlet]
		NSView viewTalk { get; set; }

		/// <summary>
		/// Each outlet is disposed and set to null. The null checks let this run more than once,
		/// and they skip outlets the nib never connected.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (box_DeleteMod != null)
			{
				box_DeleteMod.Dispose();
				box_DeleteMod = null;
			}

			if (btnAddFriend != null)
			{
				btnAddFriend.Dispose();
				btnAddFriend = null;
			}

			if (btnAddFriendFromEmail != null)
			{
				btnAddFriendFromEmail.Dispose();
				btnAddFriendFromEmail = null;
			}

			if (btnAirMirror != null)
			{
				btnAirMirror.Dispose();
				btnAirMirror = null;
			}

			if (btnCancel != null)
			{
				btnCancel.Dispose();
				btnCancel = null;
			}

			if (btnCloseNearby != null)
			{
				btnCloseNearby.Dispose();
				btnCloseNearby = null;
			}

			if (btnComopseAnother != null)
			{
				btnComopseAnother.Dispose();
				btnComopseAnother = null;
			}

			if (btnDelete != null)
			{
				btnDelete.Dispose();
				btnDelete = null;
			}

			if (btnDeleteAll != null)
			{
				btnDeleteAll.Dispose();
				btnDeleteAll = null;
			}

			if (btnDeleteMode != null)
			{
				btnDeleteMode.Dispose();
				btnDeleteMode = null;
			}

			if (btnEditName != null)
			{
				btnEditName.Dispose();
				btnEditName = null;
			}

			if (btnEmailGuideGo != null)
			{
				btnEmailGuideGo.Dispose();
				btnEmailGuideGo = null;
			}

			if (btnEmailGuideNoTip != null)
			{
				btnEmailGuideNoTip.Dispose();
				btnEmailGuideNoTip = null;
			}

			if (btnEmoji != null)
			{
				btnEmoji.Dispose();
				btnEmoji = null;
			}

			if (btnGetClipboard != null)
			{
				btnGetClipboard.Dispose();
				btnGetClipboard = null;
			}

			if (btnHomeBack != null)
			{
				btnHomeBack.Dispose();
				btnHomeBack = null;
			}

			if (btnHomeForward != null)
			{
				btnHomeForward.Dispose();
				btnHomeForward = null;
			}

			if (btnHomeRefresh != null)
			{
				btnHomeRefresh.Dispose();
				btnHomeRefresh = null;
			}

			if (btnNotScanTip != null)
			{
				btnNotScanTip.Dispose();
				btnNotScanTip = null;
			}

			if (btnOption != null)
			{
				btnOption.Dispose();
				btnOption = null;
			}

			if (btnRefreshDevices != null)
			{
				btnRefreshDevices.Dispose();
				btnRefreshDevices = null;
			}

			if (btnRemoveAllNearbyRecord != null)
			{
				btnRemoveAllNearbyRecord.Dispose();
				btnRemoveAllNearbyRecord = null;
			}

			if (btnRenameSave != null)
			{
				btnRenameSave.Dispose();
				btnRenameSave = null;
			}

			if (btnRenameSkip != null)
			{
				btnRenameSkip.Dispose();
				btnRenameSkip = null;
			}

			if (btnScreenShot != null)
			{
				btnScreenShot.Dispose();
				btnScreenShot = null;
			}

			if (btnSelectFile != null)
			{
				btnSelectFile.Dispose();
				btnSelectFile = null;
			}

			if (btnSelectFolder != null)
			{
				btnSelectFolder.Dispose();
				btnSelectFolder = null;
			}

			if (btnSend != null)
			{
				btnSend.Dispose();
				btnSend = null;
			}

			if (btnSendClipboard != null)
			{
				btnSendClipboard.Dispose();
				btnSendClipboard = null;
			}

			if (btnSendLog != null)
			{
				btnSendLog.Dispose();
				btnSendLog = null;
			}

			if (btnShareFacebook != null)
			{
				btnShareFacebook.Dispose();
				btnShareFacebook = null;
			}

			if (btnShareGoogle != null)
			{
				btnShareGoogle.Dispose();
				btnShareGoogle = null;
			}

			if (btnShareTwitter != null)
			{
				btnShareTwitter.Dispose();
				btnShareTwitter = null;
			}

			if (btnShowNearbyRecord != null)
			{
				btnShowNearbyRecord.Dispose();
				btnShowNearbyRecord = null;
			}

			if (btnStartNearby != null)
			{
				btnStartNearby.Dispose();
				btnStartNearby = null;
			}

			if (collectionView != null)
			{
				collectionView.Dispose();
				collectionView = null;
			}

			if (contactSplitView != null)
			{
				contactSplitView.Dispose();
				contactSplitView = null;
			}

			if (homeWebView != null)
			{
				homeWebView.Dispose();
				homeWebView = null;
			}

			if (imgCloud != null)
			{
				imgCloud.Dispose();
				imgCloud = null;
			}

			if (imgEmailGuide != null)
			{
				imgEmailGuide.Dispose();
				imgEmailGuide = null;
			}

			if (imgEmailSuccess != null)
			{
				imgEmailSuccess.Dispose();
				imgEmailSuccess = null;
			}

			if (imgError != null)
			{
				imgError.Dispose();
				imgError = null;
			}

			if (imgHomeError != null)
			{
				imgHomeError.Dispose();
				imgHomeError = null;
			}

			if (imgNearbyHomeGuid != null)
			{
				imgNearbyHomeGuid.Dispose();
				imgNearbyHomeGuid = null;
			}

			if (imgNoNearbyRecord != null)
			{
				imgNoNearbyRecord.Dispose();
				imgNoNearbyRecord = null;
			}

			if (imgNoRecord != null)
			{
				imgNoRecord.Dispose();
				imgNoRecord = null;
			}

			if (imgScanGif != null)
			{
				imgScanGif.Dispose();
				imgScanGif = null;
			}

			if (imgTabIcon != null)
			{
				imgTabIcon.Dispose();
				imgTabIcon = null;
			}

			if (imgTextfieldBg != null)
			{
				imgTextfieldBg.Dispose();
				imgTextfieldBg = null;
			}

			if (lblDelete != null)
			{
				lblDelete.Dispose();
				lblDelete = null;
			}

			if (lblEmailGuideText != null)
			{
				lblEmailGuideText.Dispose();
				lblEmailGuideText = null;
			}

			if (lblEmailGuideTitle != null)
			{
				lblEmailGuideTitle.Dispose();
				lblEmailGuideTitle = null;
			}

			if (lblEmailSuccess != null)
			{
				lblEmailSuccess.Dispose();
				lblEmailSuccess = null;
			}

			if (lblFriendNoneText != null)
			{
				lblFriendNoneText.Dispose();
				lblFriendNoneText = null;
			}

			if (lblNearbyAndFriend != null)
			{
				lblNearbyAndFriend.Dispose();
				lblNearbyAndFriend = null;
			}

			if (lblNearbyHomeGuid != null)
			{
				lblNearbyHomeGuid.Dispose();
				lblNearbyHomeGuid = null;
			}

			if (lblNearbyNoneShareText != null)
			{
				lblNearbyNoneShareText.Dispose();
				lblNearbyNoneShareText = null;
			}

			if (lblNearbyNoneText != null)
			{
				lblNearbyNoneText.Dispose();
				lblNearbyNoneText = null;
			}

			if (lblRename != null)
			{
				lblRename.Dispose();
				lblRename = null;
			}

			if (lblRenameFail != null)
			{
				lblRenameFail.Dispose();
				lblRenameFail = null;
			}

			if (lblScanNetworkTip != null)
			{
				lblScanNetworkTip.Dispose();
				lblScanNetworkTip = null;
			}

			if (lblSendTip != null)
			{
				lblSendTip.Dispose();
				lblSendTip = null;
			}

			if (lblTabDeviceName != null)
			{
				lblTabDeviceName.Dispose();
				lblTabDeviceName = null;
			}

			if (mailWebView != null)
			{
				mailWebView.Dispose();
				mailWebView = null;
			}

			if (prgHome != null)
			{
				prgHome.Dispose();
				prgHome = null;
			}

			if (scrNearbyRecord != null)
			{
				scrNearbyRecord.Dispose();
				scrNearbyRecord = null;
			}

			if (scrNotFoundNearby != null)
			{
				scrNotFoundNearby.Dispose();
				scrNotFoundNearby = null;
			}

			if (scrvCollection != null)
			{
				scrvCollection.Dispose();
				scrvCollection = null;
			}

			if (scrViewDevices != null)
			{
				scrViewDevices.Dispose();
				scrViewDevices = null;
			}

			if (sysNotifyWebView != null)
			{
				sysNotifyWebView.Dispose();
				sysNotifyWebView = null;
			}

			if (tabPanel != null)
			{
				tabPanel.Dispose();
				tabPanel = null;
			}

			if (tbvDevices != null)
			{
				tbvDevices.Dispose();
				tbvDevices = null;
			}

			if (tbvNearbyTrans != null)
			{
				tbvNearbyTrans.Dispose();
				tbvNearbyTrans = null;
			}

			if (txtContent != null)
			{
				txtContent.Dispose();
				txtContent = null;
			}

			if (txtNotFoundNearby != null)
			{
				txtNotFoundNearby.Dispose();
				txtNotFoundNearby = null;
			}

			if (txtRename != null)
			{
				txtRename.Dispose();
				txtRename = null;
			}

			if (txtUrl != null)
			{
				txtUrl.Dispose();
				txtUrl = null;
			}

			if (viewContent != null)
			{
				viewContent.Dispose();
				viewContent = null;
			}

			if (viewEmail != null)
			{
				viewEmail.Dispose();
				viewEmail = null;
			}

			if (viewEmailGuide != null)
			{
				viewEmailGuide.Dispose();
				viewEmailGuide = null;
			}

			if (viewEmailSuccess != null)
			{
				viewEmailSuccess.Dispose();
				viewEmailSuccess = null;
			}

			if (viewFriendNone != null)
			{
				viewFriendNone.Dispose();
				viewFriendNone = null;
			}

			if (viewHome != null)
			{
				viewHome.Dispose();
				viewHome = null;
			}

			if (viewHomeTools != null)
			{
				viewHomeTools.Dispose();
				viewHomeTools = null;
			}

			if (viewNearbyAndFriend != null)
			{
				viewNearbyAndFriend.Dispose();
				viewNearbyAndFriend = null;
			}

			if (viewNearbyAndFriendContent != null)
			{
				viewNearbyAndFriendContent.Dispose();
				viewNearbyAndFriendContent = null;
			}

			if (viewNearbyAndFriendTitle != null)
			{
				viewNearbyAndFriendTitle.Dispose();
				viewNearbyAndFriendTitle = null;
			}

			if (viewNearbyMask != null)
			{
				viewNearbyMask.Dispose();
				viewNearbyMask = null;
			}

			if (viewNearbyMaskAlpha != null)
			{
				viewNearbyMaskAlpha.Dispose();
				viewNearbyMaskAlpha = null;
			}

			if (viewNearbyNone != null)
			{
				viewNearbyNone.Dispose();
				viewNearbyNone = null;
			}

			if (viewNearbyRecord != null)
			{
				viewNearbyRecord.Dispose();
				viewNearbyRecord = null;
			}

			if (viewNearbyRecordTool != null)
			{
				viewNearbyRecordTool.Dispose();
				viewNearbyRecordTool = null;
			}

			if (viewNoRecord != null)
			{
				viewNoRecord.Dispose();
				viewNoRecord = null;
			}

			if (viewNotFoundNearby != null)
			{
				viewNotFoundNearby.Dispose();
				viewNotFoundNearby = null;
			}

			if (viewRecord != null)
			{
				viewRecord.Dispose();
				viewRecord = null;
			}

			if (viewRename != null)
			{
				viewRename.Dispose();
				viewRename = null;
			}

			if (viewRight != null)
			{
				viewRight.Dispose();
				viewRight = null;
			}

			if (viewScanNearby != null)
			{
				viewScanNearby.Dispose();
				viewScanNearby = null;
			}

			if (viewSysNotify != null)
			{
				viewSysNotify.Dispose();
				viewSysNotify = null;
			}

			if (viewTab != null)
			{
				viewTab.Dispose();
				viewTab = null;
			}

			if (viewTalk != null)
			{
				viewTalk.Dispose();
				viewTalk = null;
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Used by the runtime when it wraps an existing native instance. Only Initialize runs
		/// here; the socket and shared-manager events are not hooked.
		/// </summary>
		public FileTransController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		/// <summary>
		/// Used when the controller is created from a nib or storyboard. Like the handle
		/// constructor, it skips the event hookups done by the socket constructor.
		/// </summary>
		[Export("initWithCoder:")]
		public FileTransController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		/// <summary>
		/// The constructor used from code loads the "FileTrans" nib from the main bundle. A null
		/// socket is allowed: socket events are then skipped, but the transfer, cloud and config
		/// events are still hooked.
		/// </summary>
		public FileTransController(AirSocket socket, NSWindowController mc)
			: base("FileTrans", NSBundle.MainBundle)
		{
			_socket = socket;
			if (_socket != null)
			{
				_socket.CallBack += airSocket_CallBack;
				_socket.TextCallback += newRecvText;
			}

			// These three subscriptions are to shared singletons, so they are made whether or not
			// a socket is given.
			TransferManager.Shares.TaskUpdate += fileTransferUpdate;
			AirCloudManager.Shares.CallBack += airCloud_CallBack;
			AirConfig.Share.PropertyChanged += airConfig_PropertyChanged;

			Initialize();
		}

		/// <summary>
		/// Reacts only to the "SendTextType" setting, refreshing the send hint when the text-send
		/// mode changes. All other settings fall through and are ignored.
		/// </summary>
		void airConfig_PropertyChanged(object sender, AirEventArgs e)
		{
			switch (e.CallFrom)
			{
				case "SendTextType":
					{
						setlblSendTip();
					}
					break;
			}
		}


		/// <summary>
		/// Shared by all three constructors. It currently does nothing.
		/// </summary>
		void Initialize()
		{

		}
		#endregion

		/// <summary>
		/// Hides the base View with a cast to FileTrans, so this throws InvalidCastException if the
		/// nib's root view is of any other class.
		/// </summary>
		public new FileTrans View { get { return (FileTrans)base.View; } }

		/// <summary>
		/// Setup runs once the nib outlets are connected, so every outlet used below is non-null
		/// here. The order is titles, then images, then actions, then control state, and the web
		/// views last.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// The pool releases autoreleased native objects created during setup when the block
			// ends, rather than holding them until the run loop drains.
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				this.InitControlTitles(ICWindowEventArgs.Empty);
				this.initControlsImage();
				this.initControlsAction();
				this.initControls();

				this.initWewView();
			}
		}
	}
}
