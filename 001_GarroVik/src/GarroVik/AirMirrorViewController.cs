/*
 * Holds the state, nib outlets and public events of a macOS view controller for one AirDevice's
 * mirroring window, loaded from the AirMirrorView nib in the main bundle. The device constructor
 * stores the device and window title, then subscribes to the shared socket callback and the device
 * mirror's screenshot and close callbacks, and only after that runs the common Initialize step.
 * The mode predicates and RealRotation are recomputed on every read from Device.AirMirror and the
 * rotation fields, so they always reflect the current device state. _currentView records which
 * outlet panel is shown, which the Is*View properties compare against. ReleaseDesignerOutlets
 * disposes each outlet and clears it to null.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using CoreGraphics;

using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("AirMirrorViewController")]
    public partial class AirMirrorViewController : NSViewController
    {
        #region Event
        /// <summary>
        /// Declared with the event keyword, so code outside the class can only add or remove
        /// handlers and cannot raise it.
        /// </summary>
        public event EventHandler DidChangedCurrentView;
        public event EventHandler<string> RecordsTicker;
        public event EventHandler<string> WillMoveToMainWindow;
        public event EventHandler<string> DidEnterFullScreen;
        public event EventHandler<string> CloseWindow;
        public event EventHandler GoBack;
        /// <summary>
        /// A public delegate field rather than an event, so outside code can replace every handler
        /// with = or invoke it directly; the same applies to ResizeView below.
        /// </summary>
        public EventHandler<string> SaveImage;
        public EventHandler ResizeView;
        /// <summary>
        /// Carries the AirDevice itself rather than a string, so a handler receives the device
        /// object directly.
        /// </summary>
        public event EventHandler<AirDevice> ShowNoRemoteAccess;
        #endregion

        #region Members
        /// <summary>
        /// The colour tools panel, with the colour panel and the colour picked in it kept
        /// alongside; the panel and colour fields start null.
        /// </summary>
        NSPanel _colorTools;
        NSColorPanel _colorPanel = null;
        NSColor _colorOfPanel = null;
        /// <summary>
        /// Width of the split between colour tool items, fixed at 2 points unless changed at run
        /// time.
        /// </summary>
        nfloat _colorToolsSplitWidth = 2.0f;

        /// <summary>
        /// Starts at CGPoint.Empty, the origin, so a read before any mouse-down is stored gives
        /// (0,0) rather than a missing value.
        /// </summary>
        CGPoint _ptMouseDown = CGPoint.Empty;
        /// <summary>
        /// Read from AirSocket.Shares when the instance is created, before any constructor body
        /// runs, so the device constructor can subscribe to it right away.
        /// </summary>
        AirSocket _socket = AirSocket.Shares;
        NSTimer _tmrWaitVDSAuth;
        NSTimer _tmrCloseOperateTip;
        /// <summary>
        /// Built eagerly for each controller instance, whichever constructor is used.
        /// </summary>
        GuidTipController _guidTip = new GuidTipController();
        NSImage _imgScreenshot;
        /// <summary>
        /// Starts as an empty NSDictionary, not null.
        /// </summary>
        NSDictionary _imgAttr = new NSDictionary();
        CGRect _rtDisplay = CGRect.Empty;
        CGRect _realResolution = CGRect.Empty;

        /// <summary>
        /// The window size and the online size both start at 360 by 600, while the inline size
        /// starts empty until InLineSize is assigned.
        /// </summary>
        CGSize _windowSize = new CGSize(360,600);
        CGSize _inLineSize = CGSize.Empty;
        CGSize _onLineSize = new CGSize(360,600);
        string _strScreenshotFile = "";
        AirVideoRecoder _videoRecoder;

        nfloat _maxHeightRatio = 1f;   //Realese时改为1
        nfloat _screenZoomScale = 1f; //如果屏幕分辨率很高，如万普拉斯7等最高到2m，就除以一个参数的倍数，如1280/2，
        /// <summary>
        /// A const, so it is fixed at compile time and cannot be changed at run time like the
        /// nfloat sizes around it.
        /// </summary>
        const float _toolsbottomPadding = 2f;
        nfloat _titleHeight = 22f;

        /// <summary>
        /// Starts at -1, a negative value, unlike the other scale fields, which start at 1.
        /// </summary>
        nfloat _screenScale = -1f;

        /// <summary>
        /// Error and message type start at Unknow and Message before any value is stored.
        /// </summary>
        AirMirrorError _currError = AirMirrorError.Unknow;
        AirMsgType _currMsgType = AirMsgType.Message;
        NSMenu _menuScreenshot;
        NSMenu _menuRecord;
        nfloat _dockerHeight = 0;
        NSPopover _popoverMore;

        bool _isLockScreen = false;
        bool _isDeblocking = false;
        bool _isScreenshot = false;
        bool _isWhenClose = false;
        bool _isFullScreen = false;
        bool _hasRecvImage = false;
        bool _startScreensharing = false;
        bool _isUseNotRoot = false;
        bool _isSOSEdit = false;
        bool _isClickFullScreenButton = false;
        bool _isClickExitFullScreenButton = false;
        /// <summary>
        /// A nullable bool, so it has three states: null until a state is known, then true or
        /// false.
        /// </summary>
        bool? _iemState = null;
        bool _isFullScreenFromMainWindow = false;

        bool _doResizeWindowFrame = false;
        bool _isTransScreenshot = false;

        bool _isLessOS10x9 = false;
        /// <summary>
        /// An int rather than a bool, so it can hold more than two values.
        /// </summary>
        int _isProgressing = 0;

        /// <summary>
        /// Starts at 0 for each new controller.
        /// </summary>
        int _vdsAuthCount = 0;
        /// <summary>
        /// The window and both wait events start null and must be assigned before use;
        /// ManualResetEvent is a .NET signalling primitive whose Set and Reset release or hold
        /// waiting threads.
        /// </summary>
        NSWindow _superWindow = null;
        ManualResetEvent _waitVDSAuth;
        ManualResetEvent _waitVDSStillAsk;
        /// <summary>
        /// Screenshot arguments are kept first in, first out, so they are taken in the order they
        /// were queued.
        /// </summary>
        Queue<AirMirrorScreenshotArgs> _queueOfScreenshot = new Queue<AirMirrorScreenshotArgs>();

        NSSavePanel _savePanel;
        AirAlert _alert;
        AlertController _alertController;
        /// <summary>
        /// Readonly, so the popover colour is fixed once the instance is built, while
        /// _backgroundColor below starts with the same Gainsboro value and can still be reassigned.
        /// </summary>
        readonly NSColor _popoverBackgroundColor = ThemeColor.Gainsboro;

        /// <summary>
        /// The display mode and the connect mode both start as AirMirror.
        /// </summary>
        AirFeatureTypeEnum _displayMode = AirFeatureTypeEnum.AirMirror;

        AirFeatureTypeEnum _connectMode = AirFeatureTypeEnum.AirMirror;

        NSColor _backgroundColor = ThemeColor.Gainsboro;

        /// <summary>
        /// Four rotation values; only _manualRotation and _currentRotation feed RealRotation.
        /// </summary>
        ScreenRotationEnum _recordsRotation;
        ScreenRotationEnum _manualRotation;
        ScreenRotationEnum _currentRotation;
        ScreenRotationEnum _screenRotation;
        #endregion

        /// <summary>
        /// Used when the native side builds the object from a handle; it sets no Device and
        /// subscribes to nothing, so the mode predicates below would dereference a null Device.
        /// </summary>
        public AirMirrorViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        // Called when created from unmanaged code
        [Export("initWithCoder:")]
        public AirMirrorViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public AirMirrorViewController(AirDevice dev, string windowTitle) : base("AirMirrorView", NSBundle.MainBundle)
        {
            // Device must be assigned before the subscription block, because that block reads
            // Device to decide whether to hook the mirror callbacks.
            Device = dev;
            WindowTitle = windowTitle;
            // If the shared socket is null, nothing is subscribed, not even the device callbacks,
            // even when a device was passed in.
            if (_socket != null)
            {
                _socket.CallBack += airSocket_CallBack;
                // A null device still gets the socket callback but no screenshot or close
                // callbacks.
                if (Device != null)
                {
                    Device.AirMirror.ScreenshotCallBack += airMirror_ScreenshotCallBack;
                    Device.AirMirror.CloseVncSocketCallBack += closeAirMirror_CallBack;
                }
            }

            // Runs after the subscriptions, so anything Initialize does can rely on the handlers
            // already being attached.
            Initialize();
        }

        string getWindowTitle()
        {
            return WindowTitle;
        }

        // Shared initialization code
        void Initialize()
        {
            
        }

        /// <summary>
        /// Has a public setter; assigning a different device later leaves the constructor's
        /// callback subscriptions on the original device.
        /// </summary>
        public AirDevice Device
        {
            set;
            get;
        }

        public string WindowTitle
        {
            set;
            get;
        }

        /// <summary>
        /// The setter stores the value with no validation and no side effect such as a relayout.
        /// </summary>
        public CGSize InLineSize
        {
            get{ return _inLineSize; }
            set
            {
                _inLineSize = value;
            }
        }

        /// <summary>
        /// Read-only view of the private _displayImageType property, so only this class can change
        /// it.
        /// </summary>
        public AirMirrorDisplayImageTypeEnum DisplayImageType
        {
            get { return _displayImageType; }
        }

        
        /// <summary>
        /// Hides the base View with new and casts it, so reading it throws InvalidCastException if
        /// the loaded root view is not an AirMirrorView, and calls through a plain NSViewController
        /// reference still reach the base property.
        /// </summary>
        public new AirMirrorView View
        {
            get{ return (AirMirrorView)base.View; }
        }

        public NSView MainView
        {
            get;
            set;
        }

        /// <summary>
        /// A reference comparison with the outlet; if both _currentView and viewScreenshot are
        /// null, for example after ReleaseDesignerOutlets, this reads true.
        /// </summary>
        public bool IsScreenshotView
        {
            get { return _currentView == viewScreenshot; }
        }

        /// <summary>
        /// Compares references the same way, so it is true only while _currentView is the viewFail
        /// instance, or when both are null.
        /// </summary>
        public bool IsShowFailView
        {
            get { return _currentView == viewFail; }
        }

        public bool IsShowInitView
        {
            get { return _currentView == viewInit; }
        }

        AirMirrorDisplayImageTypeEnum _displayImageType
        {
            set;get;
        }

        /// <summary>
        /// The Real variants need the add-on to be off, while the plain variants are also true
        /// whenever the add-on is on. For example, with DisplayMode Camera and the add-on on,
        /// isVdsMode and isVncMode are both true, isCameraMode is true, and both Real predicates
        /// are false.
        /// </summary>
        bool isRealVdsMode
        {
            get { return Device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay && !Device.AirMirror.Addon_StatusIsOn; }
        }

        /// <summary>
        /// True for a virtual display mode, or whenever the add-on is on, whatever the display
        /// mode.
        /// </summary>
        bool isVdsMode
        {
            get { return Device.AirMirror.DisplayMode == AirFeatureTypeEnum.VirtualDisplay || Device.AirMirror.Addon_StatusIsOn;  }
        }

        bool isCameraMode
        {
            get { return Device.AirMirror.DisplayMode == AirFeatureTypeEnum.Camera;}
        }

        /// <summary>
        /// True only in AirMirror mode with the add-on off.
        /// </summary>
        bool isRealVncMode
        {
            get { return Device.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror && !Device.AirMirror.Addon_StatusIsOn;}
        }

        bool isVncMode
        {
            get { return Device.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror || Device.AirMirror.Addon_StatusIsOn;}
        }

        /// <summary>
        /// Checks the display mode alone and ignores the add-on status, unlike isVncMode and
        /// isRealVncMode.
        /// </summary>
        bool isAirMirrorMode
        {
            get { return Device.AirMirror.DisplayMode == AirFeatureTypeEnum.AirMirror; }
        }

        /// <summary>
        /// Adds the two rotations as integers and wraps them modulo 4. For example, underlying
        /// values 3 and 2 sum to 5, which gives 1. For non-negative inputs the result is in 0 to 3,
        /// but a negative sum would stay negative under C#'s % operator.
        /// </summary>
        ScreenRotationEnum RealRotation
        {
            get { return (ScreenRotationEnum)(((int)_manualRotation + (int)_currentRotation)%4); }
        }

        /// <summary>
        /// A separate flag from IsScreenshotView, which compares _currentView instead of reading
        /// this field.
        /// </summary>
        bool _isScreenshotView = false;
        /// <summary>
        /// Holds whichever outlet panel is currently shown, and is the only input to the Is*View
        /// properties.
        /// </summary>
        NSView _currentView;
        bool _isInline;

        #region Outlets
        /// <summary>
        /// Each [Outlet] property is connected to a control in the AirMirrorView nib when that nib
        /// is loaded; until then, and after ReleaseDesignerOutlets, it is null.
        /// </summary>
        [Outlet]
        AppKit.NSButton btnAddonRedo { get; set; }

        [Outlet]
        AppKit.NSButton btnBack { get; set; }

        [Outlet]
        AppKit.NSButton btnCameraFlash { get; set; }

        [Outlet]
        AppKit.NSButton btnExitFull { get; set; }

        [Outlet]
        AppKit.NSButton btnExitFullScreen { get; set; }

        [Outlet]
        AppKit.NSButton btnFirst { get; set; }

        [Outlet]
        AppKit.NSButton btnFitScreen { get; set; }

        [Outlet]
        AppKit.NSButton btnFullScreen { get; set; }

        [Outlet]
        AppKit.NSButton btnHome { get; set; }

        [Outlet]
        AppKit.NSButton btnIme { get; set; }

        [Outlet]
        AppKit.NSButton btnLockScreen { get; set; }

        [Outlet]
        AppKit.NSButton btnMenu { get; set; }

        [Outlet]
        AppKit.NSButton btnMore { get; set; }

        [Outlet]
        AppKit.NSButton btnNotRootGuid { get; set; }

        [Outlet]
        AppKit.NSButton btnOpenAudio { get; set; }

        [Outlet]
        AppKit.NSButton btnPause { get; set; }

        [Outlet]
        AppKit.NSButton btnPen10 { get; set; }

        [Outlet]
        AppKit.NSButton btnPen4 { get; set; }

        [Outlet]
        AppKit.NSButton btnPen6 { get; set; }

        [Outlet]
        AppKit.NSButton btnQuality { get; set; }

        [Outlet]
        AppKit.NSButton btnRecord { get; set; }

        [Outlet]
        AppKit.NSButton btnRecordMore { get; set; }

        [Outlet]
        AppKit.NSButton btnRefresh { get; set; }

        [Outlet]
        AppKit.NSButton btnResolution { get; set; }

        [Outlet]
        AppKit.NSButton btnScale { get; set; }

        [Outlet]
        AppKit.NSButton btnScreenshot { get; set; }

        [Outlet]
        AppKit.NSButton btnScreenshotMore { get; set; }

        [Outlet]
        AppKit.NSButton btnScrollScreenDown { get; set; }

        [Outlet]
        AppKit.NSButton btnScrollScreenUp { get; set; }

        [Outlet]
        AppKit.NSButton btnSecond { get; set; }

        [Outlet]
        AppKit.NSButton btnShiftIn { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSArrow { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSBlack { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSBlue { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSCancel { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSCircular { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSColorPanel { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSEdit { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSGray { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSHand { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSOk { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSPen { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSRed { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSRedo { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSSquare { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSText { get; set; }

        [Outlet]
        AppKit.NSButton btnSOSYellow { get; set; }

        [Outlet]
        AppKit.NSButton btnSwitch { get; set; }

        [Outlet]
        AppKit.NSButton btnSwitchCamera { get; set; }

        [Outlet]
        AppKit.NSButton btnTextFontSize { get; set; }

        [Outlet]
        AppKit.NSButton btnTurnLeft { get; set; }

        [Outlet]
        AppKit.NSButton btnVolumn { get; set; }

        [Outlet]
        AppKit.NSButton btnZoomIn { get; set; }

        [Outlet]
        AppKit.NSButton btnZoomOut { get; set; }

        [Outlet]
        AppKit.NSImageView imgAddon { get; set; }

        [Outlet]
        AppKit.NSImageView imgGarroVik { get; set; }

        [Outlet]
        AppKit.NSImageView imgAuth { get; set; }

        [Outlet]
        AppKit.NSImageView imgColorTitle { get; set; }

        [Outlet]
        AppKit.NSImageView imgConnect { get; set; }

        [Outlet]
        AppKit.NSImageView imgFailIcon { get; set; }

        [Outlet]
        AppKit.NSImageView imgRedPoint { get; set; }

        [Outlet]
        AppKit.NSImageView imgScreenshot { get; set; }

        [Outlet]
        AppKit.NSImageView imgScreenshotAuth { get; set; }

        [Outlet]
        AppKit.NSTextField lblAddonTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblAuthPS { get; set; }

        [Outlet]
        AppKit.NSTextField lblAuthTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblFailTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblFullScreenRecordsTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblLineTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblOperateTip { get; set; }

        [Outlet]
        AppKit.NSTextField lblScreenshotAuthTitle { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitle { get; set; }

        [Outlet]
        AppKit.NSBox lineTools { get; set; }

        [Outlet]
        AppKit.NSScrollView scrScreenshotAuthPromp { get; set; }

        [Outlet]
        AppKit.NSScrollView scrvContent { get; set; }

        [Outlet]
        AppKit.NSTextView txtContent { get; set; }

        /// <summary>
        /// A single-line NSTextField, while txtContent and txtScreenshotAuthPromp are multi-line
        /// NSTextViews inside their scroll views.
        /// </summary>
        [Outlet]
        AppKit.NSTextField txtKeyboard { get; set; }

        [Outlet]
        AppKit.NSTextView txtScreenshotAuthPromp { get; set; }

        [Outlet]
        AppKit.NSView viewAddon { get; set; }

        [Outlet]
        AppKit.NSView viewAuth { get; set; }

        [Outlet]
        AppKit.NSView viewAuthPS { get; set; }

        [Outlet]
        AppKit.NSView viewColor { get; set; }

        [Outlet]
        AppKit.NSView viewExitFullScreenTip { get; set; }

        [Outlet]
        AppKit.NSView viewFail { get; set; }

        [Outlet]
        AppKit.NSView viewFullScreenRecordsTip { get; set; }

        [Outlet]
        AppKit.NSView viewInit { get; set; }

        [Outlet]
        AppKit.NSView viewOperateTip { get; set; }

        /// <summary>
        /// Compared by reference in IsScreenshotView, as viewFail and viewInit are in their own
        /// properties.
        /// </summary>
        [Outlet]
        AppKit.NSView viewScreenshot { get; set; }

        [Outlet]
        AppKit.NSView viewTitle { get; set; }

        [Outlet]
        AppKit.NSView viewTools { get; set; }

        [Outlet]
        AppKit.NSView viewToolsMore { get; set; }

        [Outlet]
        AppKit.NSView viewVDSAuth { get; set; }

        /// <summary>
        /// For each non-null outlet it calls Dispose, which drops the managed wrapper's hold on the
        /// native object, then nulls the property so later code cannot use a disposed wrapper. The
        /// null checks let it run more than once without error, and since each block is
        /// independent, the order of the blocks does not matter.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            // The camera flash, pause and switch camera buttons are released first; the rest
            // follow in the order they are declared.
            if (btnCameraFlash != null) {
                btnCameraFlash.Dispose();
                btnCameraFlash = null;
            }

            if (btnPause != null) {
                btnPause.Dispose();
                btnPause = null;
            }

            if (btnSwitchCamera != null) {
                btnSwitchCamera.Dispose();
                btnSwitchCamera = null;
            }

            if (btnAddonRedo != null) {
                btnAddonRedo.Dispose();
                btnAddonRedo = null;
            }

            if (btnBack != null) {
                btnBack.Dispose();
                btnBack = null;
            }

            if (btnExitFull != null) {
                btnExitFull.Dispose();
                btnExitFull = null;
            }

            if (btnExitFullScreen != null) {
                btnExitFullScreen.Dispose();
                btnExitFullScreen = null;
            }

            if (btnFirst != null) {
                btnFirst.Dispose();
                btnFirst = null;
            }

            if (btnFitScreen != null) {
                btnFitScreen.Dispose();
                btnFitScreen = null;
            }

            if (btnFullScreen != null) {
                btnFullScreen.Dispose();
                btnFullScreen = null;
            }

            if (btnHome != null) {
                btnHome.Dispose();
                btnHome = null;
            }

            if (btnIme != null) {
                btnIme.Dispose();
                btnIme = null;
            }

            if (btnLockScreen != null) {
                btnLockScreen.Dispose();
                btnLockScreen = null;
            }

            if (btnMenu != null) {
                btnMenu.Dispose();
                btnMenu = null;
            }

            if (btnMore != null) {
                btnMore.Dispose();
                btnMore = null;
            }

            if (btnNotRootGuid != null) {
                btnNotRootGuid.Dispose();
                btnNotRootGuid = null;
            }

            if (btnOpenAudio != null) {
                btnOpenAudio.Dispose();
                btnOpenAudio = null;
            }

            if (btnPen10 != null) {
                btnPen10.Dispose();
                btnPen10 = null;
            }

            if (btnPen4 != null) {
                btnPen4.Dispose();
                btnPen4 = null;
            }

            if (btnPen6 != null) {
                btnPen6.Dispose();
                btnPen6 = null;
            }

            if (btnQuality != null) {
                btnQuality.Dispose();
                btnQuality = null;
            }

            if (btnRecord != null) {
                btnRecord.Dispose();
                btnRecord = null;
            }

            if (btnRecordMore != null) {
                btnRecordMore.Dispose();
                btnRecordMore = null;
            }

            if (btnRefresh != null) {
                btnRefresh.Dispose();
                btnRefresh = null;
            }

            if (btnResolution != null) {
                btnResolution.Dispose();
                btnResolution = null;
            }

            if (btnScale != null) {
                btnScale.Dispose();
                btnScale = null;
            }

            if (btnScreenshot != null) {
                btnScreenshot.Dispose();
                btnScreenshot = null;
            }

            if (btnScreenshotMore != null) {
                btnScreenshotMore.Dispose();
                btnScreenshotMore = null;
            }

            if (btnScrollScreenDown != null) {
                btnScrollScreenDown.Dispose();
                btnScrollScreenDown = null;
            }

            if (btnScrollScreenUp != null) {
                btnScrollScreenUp.Dispose();
                btnScrollScreenUp = null;
            }

            if (btnSecond != null) {
                btnSecond.Dispose();
                btnSecond = null;
            }

            if (btnShiftIn != null) {
                btnShiftIn.Dispose();
                btnShiftIn = null;
            }

            // The SOS buttons are released one by one like the others; a button absent from the
            // nib stays null and is skipped.
            if (btnSOSArrow != null) {
                btnSOSArrow.Dispose();
                btnSOSArrow = null;
            }

            if (btnSOSBlack != null) {
                btnSOSBlack.Dispose();
                btnSOSBlack = null;
            }

            if (btnSOSBlue != null) {
                btnSOSBlue.Dispose();
                btnSOSBlue = null;
            }

            if (btnSOSCancel != null) {
                btnSOSCancel.Dispose();
                btnSOSCancel = null;
            }

            if (btnSOSCircular != null) {
                btnSOSCircular.Dispose();
                btnSOSCircular = null;
            }

            if (btnSOSColorPanel != null) {
                btnSOSColorPanel.Dispose();
                btnSOSColorPanel = null;
            }

            if (btnSOSEdit != null) {
                btnSOSEdit.Dispose();
                btnSOSEdit = null;
            }

            if (btnSOSGray != null) {
                btnSOSGray.Dispose();
                btnSOSGray = null;
            }

            if (btnSOSHand != null) {
                btnSOSHand.Dispose();
                btnSOSHand = null;
            }

            if (btnSOSOk != null) {
                btnSOSOk.Dispose();
                btnSOSOk = null;
            }

            if (btnSOSPen != null) {
                btnSOSPen.Dispose();
                btnSOSPen = null;
            }

            if (btnSOSRed != null) {
                btnSOSRed.Dispose();
                btnSOSRed = null;
            }

            if (btnSOSRedo != null) {
                btnSOSRedo.Dispose();
                btnSOSRedo = null;
            }

            if (btnSOSSquare != null) {
                btnSOSSquare.Dispose();
                btnSOSSquare = null;
            }

            if (btnSOSText != null) {
                btnSOSText.Dispose();
                btnSOSText = null;
            }

            if (btnSOSYellow != null) {
                btnSOSYellow.Dispose();
                btnSOSYellow = null;
            }

            if (btnSwitch != null) {
                btnSwitch.Dispose();
                btnSwitch = null;
            }

            if (btnTextFontSize != null) {
                btnTextFontSize.Dispose();
                btnTextFontSize = null;
            }

            if (btnTurnLeft != null) {
                btnTurnLeft.Dispose();
                btnTurnLeft = null;
            }

            if (btnVolumn != null) {
                btnVolumn.Dispose();
                btnVolumn = null;
            }

            if (btnZoomIn != null) {
                btnZoomIn.Dispose();
                btnZoomIn = null;
            }

            if (btnZoomOut != null) {
                btnZoomOut.Dispose();
                btnZoomOut = null;
            }

            // Image views follow the buttons; after this point, reading any of them returns null.
            if (imgAddon != null) {
                imgAddon.Dispose();
                imgAddon = null;
            }

            if (imgGarroVik != null) {
                imgGarroVik.Dispose();
                imgGarroVik = null;
            }

            if (imgAuth != null) {
                imgAuth.Dispose();
                imgAuth = null;
            }

            if (imgColorTitle != null) {
                imgColorTitle.Dispose();
                imgColorTitle = null;
            }

            if (imgConnect != null) {
                imgConnect.Dispose();
                imgConnect = null;
            }

            if (imgFailIcon != null) {
                imgFailIcon.Dispose();
                imgFailIcon = null;
            }

            if (imgRedPoint != null) {
                imgRedPoint.Dispose();
                imgRedPoint = null;
            }

            if (imgScreenshot != null) {
                imgScreenshot.Dispose();
                imgScreenshot = null;
            }

            if (imgScreenshotAuth != null) {
                imgScreenshotAuth.Dispose();
                imgScreenshotAuth = null;
            }

            // Labels are disposed the same way; setting text on them afterwards would dereference
            // null.
            if (lblAddonTip != null) {
                lblAddonTip.Dispose();
                lblAddonTip = null;
            }

            if (lblAuthPS != null) {
                lblAuthPS.Dispose();
                lblAuthPS = null;
            }

            if (lblAuthTip != null) {
                lblAuthTip.Dispose();
                lblAuthTip = null;
            }

            if (lblFailTip != null) {
                lblFailTip.Dispose();
                lblFailTip = null;
            }

            if (lblFullScreenRecordsTip != null) {
                lblFullScreenRecordsTip.Dispose();
                lblFullScreenRecordsTip = null;
            }

            if (lblLineTip != null) {
                lblLineTip.Dispose();
                lblLineTip = null;
            }

            if (lblOperateTip != null) {
                lblOperateTip.Dispose();
                lblOperateTip = null;
            }

            if (lblScreenshotAuthTitle != null) {
                lblScreenshotAuthTitle.Dispose();
                lblScreenshotAuthTitle = null;
            }

            if (lblTitle != null) {
                lblTitle.Dispose();
                lblTitle = null;
            }

            // The divider box in the tools area is released between the labels and the scroll
            // views.
            if (lineTools != null) {
                lineTools.Dispose();
                lineTools = null;
            }

            // Each scroll view is released before the text view it holds, and each is null-checked
            // on its own, so a nil link for one does not stop the other from being released.
            if (scrScreenshotAuthPromp != null) {
                scrScreenshotAuthPromp.Dispose();
                scrScreenshotAuthPromp = null;
            }

            if (scrvContent != null) {
                scrvContent.Dispose();
                scrvContent = null;
            }

            if (txtContent != null) {
                txtContent.Dispose();
                txtContent = null;
            }

            if (txtKeyboard != null) {
                txtKeyboard.Dispose();
                txtKeyboard = null;
            }

            if (txtScreenshotAuthPromp != null) {
                txtScreenshotAuthPromp.Dispose();
                txtScreenshotAuthPromp = null;
            }

            if (viewAddon != null) {
                viewAddon.Dispose();
                viewAddon = null;
            }

            if (viewAuth != null) {
                viewAuth.Dispose();
                viewAuth = null;
            }

            if (viewAuthPS != null) {
                viewAuthPS.Dispose();
                viewAuthPS = null;
            }

            if (viewColor != null) {
                viewColor.Dispose();
                viewColor = null;
            }

            if (viewExitFullScreenTip != null) {
                viewExitFullScreenTip.Dispose();
                viewExitFullScreenTip = null;
            }

            // Once viewFail is null, IsShowFailView turns true if _currentView is also null.
            if (viewFail != null) {
                viewFail.Dispose();
                viewFail = null;
            }

            if (viewFullScreenRecordsTip != null) {
                viewFullScreenRecordsTip.Dispose();
                viewFullScreenRecordsTip = null;
            }

            // Once viewInit is null, IsShowInitView turns true if _currentView is also null.
            if (viewInit != null) {
                viewInit.Dispose();
                viewInit = null;
            }

            if (viewOperateTip != null) {
                viewOperateTip.Dispose();
                viewOperateTip = null;
            }

            // Once viewScreenshot is null, IsScreenshotView turns true if _currentView is also
            // null.
            if (viewScreenshot != null) {
                viewScreenshot.Dispose();
                viewScreenshot = null;
            }

            if (viewTitle != null) {
                viewTitle.Dispose();
                viewTitle = null;
            }

            if (viewTools != null) {
                viewTools.Dispose();
                viewTools = null;
            }

            if (viewToolsMore != null) {
                viewToolsMore.Dispose();
                viewToolsMore = null;
            }

            // The last outlet released; after this, every outlet property reads null until the nib
            // is loaded again.
            if (viewVDSAuth != null) {
                viewVDSAuth.Dispose();
                viewVDSAuth = null;
            }
        }
        #endregion
    }
}
