/*
 * Places phone calls on a connected device from the desktop. It first checks on a background
 * thread whether the device allows dialling, then shows one of four views: connecting, permission
 * or update prompt, failure, or the main keypad with a queue of numbers to call and a history of
 * calls placed. Dial and hang-up requests go to the device as relative URIs through the shared
 * AirSocket's GetDataFromPhone, and results are sent back to the main thread to update the views.
 * End-of-call events arrive through the socket's CallBack event and are matched against _currDial
 * to mark queue items and post a dial record. Call and auto-dial state live in the ActionCode
 * values of btnCall and btnStart, which the isAutoDial, isDialState and isWaitCallState properties
 * read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	/// <summary>
	/// The Register name ties this managed class to the Objective-C class name that the nib refers
	/// to, so the nib loader can create it through the IntPtr or NSCoder constructors.
	/// </summary>
	[Register ("DialViewController")]
	public class DialViewController : AppKit.NSViewController
	{
		/// <summary>
		/// ActionCode values for btnCall. setbtnCall(true) stores _cntHangup (0) and shows the
		/// green "call" title, setbtnCall(false) stores _cntDial (1) and shows the red "end call"
		/// title, and isSkip stores _cntSkip (2). isWaitCallState tests for 0, isDialState for 1,
		/// and btnCall_Activated turns 0 into a dial and any other value into a hang-up or skip.
		/// </summary>
		private const int _cntHangup = 0;
		private const int _cntDial = 1;
		private const int _cntSkip = 2;
		/// <summary>
		/// ActionCode values for btnStart. setbtnStart(true) stores 0 (_cntStop) and shows the
		/// start icon. setbtnStart(false) stores 1 (_cntStart) and shows the stop icon, and
		/// isAutoDial reads that as auto-dial running.
		/// </summary>
		private const int _cntStart = 1;
		private const int _cntStop = 0;

		/// <summary>
		/// Contact source for the device, created by the device constructor and reloaded from the
		/// phone by showviewDialMain; setlblCallName searches its Contacts to put a name beside the
		/// number.
		/// </summary>
		GarrovikContact _garrovikContact = null;
		/// <summary>
		/// Device that all requests go to; airSocket_CallBack drops events whose Device does not
		/// equal it, and it stays null when the controller comes from the nib constructors.
		/// </summary>
		AirDevice _device = null;
		private AirSocket _socket = null;
		/// <summary>
		/// Both popovers are built on first use and kept, so their content view is attached only
		/// once and later shows reuse it.
		/// </summary>
		private NSPopover _popoverMore = null;
		private NSPopover _popoverTip = null;
		/// <summary>
		/// The one top-level view among connect, permissions, fail and main that is currently
		/// attached; setCurrentView removes it before adding the next, and CallNumber acts only
		/// while it is viewDialMain.
		/// </summary>
		private NSView _currView = null;
		/// <summary>
		/// Frames of the keypad controls, captured by addResizeControls when the main view is
		/// shown; resizeviewDialMain scales every key from these stored sizes, not from the current
		/// ones, so repeated resizes do not compound.
		/// </summary>
		private Dictionary<NSView, CGRect> _dictControls = null;
		/// <summary>
		/// Queue of numbers for batch dialling. Each item's State moves through None, Ready,
		/// Calling and then Ok, Fail, Skip or Stop, and getNextDialItem picks the first None or
		/// Fail item.
		/// </summary>
		private TBTableViewDataSourceForDialNumber _dsCallNumber = null;
		/// <summary>
		/// One item per call placed in this session, appended by addtbvCallHistory; postDialRecord
		/// looks up the item to report from here and flags it HasPost so it is reported once.
		/// </summary>
		private TBTableViewDataSourceForDialNumber _dsCallHistory = null;
		/// <summary>
		/// Set to the current Unix seconds each time auto-dial starts and stamped on history items
		/// created while auto-dial runs; postDialRecord reports mode 2 when it is non-empty and 1
		/// otherwise.
		/// </summary>
		private string _batchId = "";
		/// <summary>
		/// One-shot countdown between marking a queue item Ready and dialling it. stopDialTimer
		/// invalidates it and sets it to null, and the timer callback checks for null before
		/// dialling.
		/// </summary>
		private NSTimer _tmrWaitDial = null;
		private GuidTipController _guidTip = null;
		/// <summary>
		/// Tri-state guard: null until Connect first runs, then true, so Connect starts the
		/// permission check once and IsLoaded turns true from that moment.
		/// </summary>
		private bool? _isLoad = null;
		/// <summary>
		/// Set at the start of Dispose. Background threads check it right after each blocking
		/// request and return, so no view is touched on a disposed controller.
		/// </summary>
		private bool _isDisposed = false;
		/// <summary>
		/// The three modal controllers are kept in fields so Dispose can close any window still
		/// open.
		/// </summary>
		private DialMessageController _msgWin = null;
		private DialInputController _inputWin = null;
		private DialFeedbackController _feedbackWin = null;
		/// <summary>
		/// Queue item, or a detached item for a typed number, of the call that is in progress or
		/// counting down; its CallTime holds the Unix-millisecond id sent to the device. stopDial
		/// sets it to null unless the stop came from an end-call event.
		/// </summary>
		private DialNumberItem _currDial = null;

		/// <summary>
		/// Only the first call starts checkPermissions; later calls are ignored because _isLoad is
		/// no longer null. callNumber is dialled or queued once the main view is shown, and an
		/// empty string only opens the keypad.
		/// </summary>
		public void Connect(string callNumber)
		{
			if (_isLoad == null)
			{
				_isLoad = true;
				checkPermissions(callNumber);
			}
		}

		// Called when created from unmanaged code
		public DialViewController (IntPtr handle) : base (handle)
		{
			this.Initialize ();
		}

		/// <summary>
		/// True as soon as Connect has started, even while the permission check is still running or
		/// after it has failed.
		/// </summary>
		public bool IsLoaded
		{
			get
			{
				return _isLoad == true;
			}
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public DialViewController (NSCoder coder) : base (coder)
		{
			this.Initialize ();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.DialViewController"/> class.
		/// </summary>
		/// <param name="device">Device.</param>
		public DialViewController (AirDevice device) : base ("DialView", NSBundle.MainBundle)
		{
			// Only this constructor subscribes to the socket and sets _device and
			// _garrovikContact; the IntPtr and NSCoder constructors leave all three null.
			_socket = AirSocket.Shares;
			_socket.CallBack += airSocket_CallBack;
			_device = device;
			_garrovikContact = GarrovikContact.Instance (_device, _socket);
			Initialize ();
		}

		void Initialize ()
		{


		}

		/// <summary>
		/// Strips "-", "#", "*", "+" and spaces so the number on the label and the number reported
		/// by the device can be compared; for example "+1 555-0100" becomes "15550100", while
		/// parentheses are kept. Returns "" when IsNotEmpty is false.
		/// </summary>
		private string getFormatNumber(string number)
		{
			if (number.IsNotEmpty()) {
				return number.Replace("-", "").Replace("#", "").Replace("*", "").Replace("+", "").Replace(" ", "");
			}

			return "";
		}

		/// <summary>
		/// The socket raises this event off the main thread, so the handler re-posts itself with
		/// BeginInvokeOnMainThread and then runs entirely on the main thread, where it can read
		/// labels and touch the tables.
		/// </summary>
		void airSocket_CallBack (object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => airSocket_CallBack (sender, e));
				return;
			}

			// Events from other devices or with no device are ignored, and so is every event when
			// this controller was created without a device.
			if ((_device == null) || (e.Device == null) || (!e.Device.Equals(_device))) {
				return;
			}

			switch (e.Type) {
			case AirMsgType.CallState:
				// Only CallState messages are handled; e.Msg is turned into an AirCallState to
				// read the state type, number, CallTime and Duration.
				AirCallState msg = e.Msg.ToObject<AirCallState>();
				if (msg.CallStateType == AirCallStateType.EndCall) {
					string number = lblCallNumber.StringValue;

					string callNumber = getFormatNumber(lblCallNumber.StringValue);
					string msgNumber = getFormatNumber(msg.PhoneNumber);

					// The end-call event belongs to the current dial when the device reports the
					// same non-zero CallTime that was sent as the call id. Otherwise it falls back
					// to numbers: _currDial's Number must Compare to the label text, and the
					// stripped label must Compare to the stripped reported number. For example,
					// label "555-0100" and message number "5550100" with CallTime 0 both strip to
					// "5550100" and match if _currDial.Number is "555-0100".
					bool isCurrDial = (_currDial?.CallTime == msg.CallTime && msg.CallTime != 0) || (_currDial?.Number.Compare(number) == true && callNumber.Compare(msgNumber));

					Log.Debug ("airSocket_CallBack->msg.Number={0},currDial.Number={1},msg.CallTime={2},currDial.CallTime={3},currDialNumber={4}", msg.PhoneNumber, _currDial?.Number, msg.CallTime, _currDial?.CallTime, number);

					if (isCurrDial) {
						// A matched end event goes through stopDial with isEndCall true: the item
						// becomes Ok with the reported duration, a record is posted, _currDial is
						// kept, and auto-dial moves on to the next item.
						stopDial (msgNumber, msg.Duration, true, isSkip: false, callId: msg.CallTime, fromModule: "airSocket_CallBack->isCurrDial");
					} else {

						// For an end event that does not match the current dial, the record is
						// still posted and the queue item whose CallTime equals the reported
						// CallTime is marked Ok, without changing the call button or starting the
						// next call.
						this.postDialRecord (msgNumber, true, msg.Duration);

						refreshDialNumberTableView (msgNumber, msg.Duration, isFail: false, isCall: false, refreshReady: false, isSkip: false, isEndCall: true, callId: msg.CallTime, resetState: false, fromModule: "airSocket_CallBack");
					}
				} else if (msg.CallStateType == AirCallStateType.HookOff) {
					Console.WriteLine ("HookOff");
				}
				break;
			}
		}

		public AirDevice Device
		{
			get
			{
				return _device;
			}
		}

		/// <summary>
		/// _isDisposed is set first so background threads that finish later return early. The
		/// handler is then removed from the shared socket, the countdown is stopped, and any sheet
		/// or modal window this controller opened is closed before the base class releases the
		/// native object.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			_isDisposed = true;
			_socket.CallBack -= airSocket_CallBack;
			stopDialTimer ();

			AppDelegate.Share.EndSheet (null);
			if (_msgWin != null) {
				_msgWin.Window.CloseWindow ();
			}
			if (_inputWin != null) {
				_inputWin.Window.CloseWindow ();
			}
			if (_feedbackWin != null) {
				_feedbackWin.Window.CloseWindow ();
			}

			base.Dispose (disposing);
		}

		/// <summary>
		/// Outlets are connected by the time AwakeFromNib runs, so all control setup happens here.
		/// The autorelease pool releases temporary native objects created during setup when the
		/// block ends. Styles and layout are set before actions are wired, so no handler runs on a
		/// half-built view.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			using (new NSAutoreleasePool()) 
			{
				this.initControls ();
				this.initControlImages ();
				this.initControlTitles ();
				this.initControlActions ();
			}
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

		}

		/// <summary>
		/// 添加缩放控件
		/// </summary>
		void addResizeControls()
		{
			// Records the container and every keypad button. resizeviewDialMain divides the
			// container's current width by its stored width to get the scale factor for the keys.
			addResizeControl(viewDialCont);
			addResizeControl(btnNum1);
			addResizeControl(btnNum2);
			addResizeControl(btnNum3);
			addResizeControl(btnNum4);
			addResizeControl(btnNum5);
			addResizeControl(btnNum6);
			addResizeControl(btnNum7);
			addResizeControl(btnNum8);
			addResizeControl(btnNum9);
			addResizeControl(btnAsterisk);
			addResizeControl(btnZero);
			addResizeControl(btnWellNo);
			addResizeControl(btnCall);
		}

		/// <summary>
		/// The dictionary is created on first use. Dictionary.Add throws when a key is already
		/// present, so each view can be recorded only once per controller.
		/// </summary>
		void addResizeControl(NSView subView)
		{
			if (_dictControls == null)
			{
				_dictControls = new Dictionary<NSView, CGRect>();
			}

			_dictControls.Add(subView, subView.Frame);
		}

		/// <summary>
		/// Hides the base View with a cast to DialView; the cast throws if the nib's root view is
		/// of another type, and initControlActions depends on it to subscribe to ResizeDialView.
		/// </summary>
		public new DialView View
		{
			get{
				return (DialView)base.View;
			}
		}


		/// <summary>
		/// Created on first use and reused by showTip and showGuidWindow, so one tip can be hidden
		/// before a modal window opens.
		/// </summary>
		GuidTipController guidTip
		{
			get
			{
				if (_guidTip == null)
				{
					_guidTip = new GuidTipController();
				}

				return _guidTip;
			}
		}

		/// <summary>
		/// The settings popover keeps its nib size unless the localized title is wider than 182
		/// points; then the view widens to the title width plus 24 (12 each side) with a fixed
		/// height of 85. For example, a 200-point title gives a 224 by 85 view.
		/// </summary>
		private void initviewDialSetting()
		{
			lblSettingTitle.StringValue = "Common_dialpad_setting".LocalString();
			lblSettingTitle.SizeToFit();
			var rect = lblSettingTitle.Frame;

			if (rect.Width > 182) {
				viewDialSetting.SetFrameSize (new CGSize (rect.Width + 24, 85));
			}
		}

		#region - 初始化界面 -

		/// <summary>
		/// 初始化界面控件
		/// </summary>
		void initControls()
		{
			//初始化：拨号面板
			WhiteView viewDialContBox = viewDialCont.ToObject<WhiteView>();
			viewDialContBox.LineColor = ThemeColor.LineColor;
			viewDialContBox.DrawOuterBorder = true;
			viewDialContBox.BackgroundColor = ThemeColor.BackgroundColor;

			//初始化：展示拨号或最近通话记录界面
			WhiteView viewDialPhoneBox = viewDialPhone.ToObject<WhiteView>();
			viewDialPhoneBox.CornerRadius = 6;
			viewDialPhoneBox.LineColor = ThemeColor.LineColor;
			viewDialPhoneBox.DrawOuterBorder = true;
			// The history list is placed inside the rounded phone panel, below its other subviews
			// and filling it; setDialDisplayState later swaps it with viewCallPhone while a call
			// is shown.
			viewDialPhoneBox.AddSubview(viewHistoryCall, NSWindowOrderingMode.Below, null);
			viewHistoryCall.Frame = new CGRect(CGPoint.Empty, viewDialPhoneBox.Frame.Size);

			//初始化：工具提醒区
			WhiteView viewToolsBox1 = viewTools.ToObject<WhiteView>();
			viewToolsBox1.LineColor = ThemeColor.LineColor;
			viewToolsBox1.BackgroundColor = ThemeColor.BackgroundColor;
			viewToolsBox1.DrawLineBorder = DrawLineBorder_Enum.AllLine;

			//初始化：要拨打的号码区域
			WhiteView viewCallNumberBox = viewCallNumber.ToObject<WhiteView>();
			viewCallNumberBox.LineColor = ThemeColor.LineColor;
			viewCallNumberBox.DrawLineBorder = DrawLineBorder_Enum.Left;

			txtCallNumber.TextColor = ThemeColor.BlackTextColor;
			lblCallNumber.TextColor = ThemeColor.BlackTextColor;
			lblCallName.TextColor = ThemeColor.GreenColor;
			lblPermissionsDescript.TextColor = ThemeColor.BlackTextColor;
			lblPermissonsTitle.TextColor = ThemeColor.BlackTextColor;

			// Placeholder text, shown while the number field is empty, using 16-point gray text
			// with middle truncation.
			txtCallNumber.Cell.PlaceholderAttributedString = WinHelper.GetPlaceholderAttributedString ("Common_dialpad_content".LocalString (), NSTextAlignment.Natural, 16, ThemeColor.GrayTextColor, 22, false, NSLineBreakMode.TruncatingMiddle);

			//初始化：分隔符
			lineCall.ToObject<tbLine>().LineColor = ThemeColor.LineColor;

			// Initial state: the call button is disabled until a number is entered, the
			// empty-queue guide replaces the table and disables start and clear, the call button
			// is in its green "call" mode (ActionCode 0), and the start button is in start mode
			// (ActionCode 0).
			setbtnCallState(false);
			showCallNumberContent(false);
			setbtnCall(true);
			setbtnInputCallNumber();
			setbtnStart(true);
			setbtnClear();
			setbtnFeedback();
			setbtnSetting();

			// Tables must exist before any number arrives through CallNumber, which reads and
			// fills _dsCallNumber.
			inittbvCallNumber ();
			inittbvCallHistory ();
			initDialButtons ();
			initviewDialSetting ();
		}

		/// <summary>
		/// Only enables or disables the call button; its mode and title are set by setbtnCall.
		/// </summary>
		void setbtnCallState(bool state)
		{
			btnCall.Enabled = state;
		}

		/// <summary>
		/// Shows the connecting view at once, then works on a background thread. Devices that pass
		/// IsEqualOrGreaterAndroid8x are asked for a permission state through a relative URI; other
		/// devices are linked with LinkDevice and checked with IsGreaterGarroVik4260. Each outcome
		/// leads to exactly one of showviewPermissions, showviewFail or showviewDialMain, all of
		/// which move their UI work to the main thread.
		/// </summary>
		void checkPermissions(string callNumber)
		{
			this.setCurrentView(viewConnect);

			ThreadManager.Shares.Start("checkPermissions", () =>
				{
					// Keeps the connecting view and its loading animation up for two seconds
					// before the first request is made.
					SeldeVia.Utility.WaitSeconds(2);
					if (AirHelper.IsEqualOrGreaterAndroid8x(_device))
					{
						string relativeUri = string.Format("/sdctl/comm/checkpermission/?type={0}", 6);
						ExecuteResult result = _socket.GetDataFromPhone(_device, relativeUri);
						// The request blocks for as long as the device takes to answer, so the
						// controller may have been disposed meanwhile; returning here keeps the
						// result from reaching released views.
						if (_isDisposed)
						{
							return;
						}

						if (result.Code == ResultCode.Success)
						{
							// The response text is parsed as JSON; an "err" key leads to the
							// update prompt (showType 1), and any other response is read through
							// its "result" value.
							JsonObject json = JsonParser.ParseString(result.ToString());
							if (json.ContainsKey("err"))
							{
								//0获取错误
								showviewPermissions(1);
							}
							else
							{
								// Maps the device's answer: -1 leads to the update prompt, 0 to
								// the permission prompt, and 1 to the keypad after the extra check
								// on newer devices. A value outside these three matches no case,
								// so the connecting view stays up.
								int type = json.GetInt("result");
								//-1就是没有配置
								//1有权限
								//0没有权限
								switch (type)
								{
									case -1:
										showviewPermissions(1);
										break;
									case 0:
										showviewPermissions(0);
										break;
									case 1:
										if (AirHelper.IsEqualOrGreaterAndroid10x(_device))
										{
											// Makes a second blocking request; its -2 means the
											// request failed or had no "result", and it leads to
											// the failure view rather than a prompt.
											int newState = checkUpperPermissions();
											if (_isDisposed)
											{
												return;
											}

											switch (newState)
											{
												case -1:
													showviewPermissions(1);
													break;
												case -2:
													showviewFail();
													break;
												case 0:
													showviewPermissions(0);
													break;
												case 1:
													showviewDialMain(callNumber);
													break;
											}
										}
										else
										{
											showviewDialMain(callNumber);
										}

										break;
								}
							}
						}
						else
						{
							showviewFail();
						}
					}
					else
					{
						// Devices that fail the version check are linked directly; a failed link
						// shows the failure view, and a successful one still needs the app version
						// check below before the keypad opens.
						bool isSucceed = _socket.LinkDevice(_device, true, AirLinkDeviceType.Manual, "checkPermissions");
						if (_isDisposed)
						{
							return;
						}

						if (isSucceed)
						{
							// Older phones only support dialling from the app version tested by
							// IsGreaterGarroVik4260; otherwise the update prompt is shown.
							if (!_device.IsGreaterGarroVik4260())
							{
								showviewPermissions(1);
							}
							else
							{
								showviewDialMain(callNumber);
							}
						}
						else
						{
							showviewFail();
						}
					}
				});
		}

		/// <summary>
		/// Runs on the background thread from checkPermissions, so LoadFromDevice blocks that
		/// thread rather than the UI. setCurrentView and CallNumber move themselves to the main
		/// thread, in that order, so CallNumber finds viewDialMain already current.
		/// </summary>
		private void showviewDialMain(string callNumber)
		{
			_garrovikContact.LoadFromDevice (true);
			this.setCurrentView(viewDialMain);
			this.CallNumber(callNumber);
		}

		/// <summary>
		/// Handles a number passed in from outside. While no call or countdown is active
		/// (ActionCode 0), the number is put in the field and the call button is clicked, which
		/// dials it at once. Otherwise, if the same number is already shown while a call is in
		/// progress, it is ignored; free users get the upgrade window; everyone else has the number
		/// queued. When auto-dial is not running, it is started by clicking btnStart.
		/// </summary>
		public void CallNumber(string callNumber)
		{
			if (!NSThread.IsMain)
			{
				// InvokeOnMainThread waits for the main thread to finish, so the caller continues
				// only after the view has been updated.
				InvokeOnMainThread(() => CallNumber(callNumber));
				return;
			}

			// Numbers that arrive while the connect, permission or fail view is showing are
			// dropped, not stored for later.
			if (_currView != viewDialMain)
			{
				return;
			}

			if (callNumber.IsNotEmpty())
			{
				if (isWaitCallState)
				{
					// The button is enabled before the simulated click, since its enabled state
					// otherwise follows user typing through the formatter and setbtnCallState.
					btnCall.Enabled = true;
					txtCallNumber.StringValue = callNumber;
					btnCall.PerformClick(btnCall);
				}
				else
				{
					//正在拨打当前输入的号码，不进入
					if (isDialState && lblCallNumber.StringValue.Compare(callNumber))
					{
						return;
					}

					// Queuing a number while another call or countdown is active needs a paid
					// account; free users see the upgrade window instead of the number being
					// queued.
					if (_socket.User.IsFree)
					{
						// The window is stored in _msgWin so Dispose can close it. Its Action
						// receives 0 for the upgrade button and 2 for the exchange button, which
						// shows only when InputCall_Exchange is set because an empty
						// ExchangeButton text is passed otherwise.
						_msgWin = new DialMessageController
						{
							Title = "common_UpdateToAdvanced_title".LocalString (),
							Description = "Dialpad_vip3".LocalString (),
							Icon = NSImage_Extension.LocalImage ("ic_dial_premium_bulkcall.png"),
							DefaultButton = "Transfer_Upgrade_Button".LocalString (),
							ExchangeButton = (AirConfig.Share.InputCall_Exchange) ? "commom_get_free_premium".LocalString () : "",
							WindowSize = new CGSize (400, 178),
							AlternateButton = "Common_Cancel".LocalString (),
							Action = code=>
									{
										if (code == 0)
										{
											AirHelper.GoGarroVikPremium (AirPayFromType.DialInputUpgrade);
											TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialInputBuyPremium);
										}
										else if (code == 2)
										{
											AirHelper.GotoExchange (AirPayFromType.DialInputUpgrade);
											TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialInputExchange);
										}
									}
						};

						showGuidWindow(_msgWin);
					}
					else
					{
						//更新下拉列表
						DialNumberItem item = _dsCallNumber.Find(aa =>
							{
								return aa.Number.Compare(callNumber);
							});

						// A number already in the queue is not added again.
						if (item != null)
						{
							CallStateEnum state = item.State;
							switch (state)
							{
								// Items that are Ready or Calling are left as they are, so the
								// number about to be dialled or being dialled is not reset; any
								// other state goes back to None so getNextDialItem will pick it
								// again.
								case CallStateEnum.Ready:
								case CallStateEnum.Calling:
									break;
								default:
									item.State = CallStateEnum.None;
									break;
							}
						}
						else
						{
							// New numbers are appended as None, so auto-dial reaches them after
							// the items already in front of them.
							_dsCallNumber.Add(new DialNumberItem(callNumber) { State = CallStateEnum.None });

							//添加至列表提示
							showTip(viewDialPhone, "Dial_AddToList_Tip".LocalString(), 3);
						}

						tbvCallNumber.ReloadData();
						showCallNumberContent(_dsCallNumber.Count > 0);
						// Clicking btnStart while auto-dial is off switches it on. If auto-dial is
						// already running, the new None item is reached by getNextDialItem after
						// the current call ends.
						if (!isAutoDial)
						{
							btnStart.PerformClick (btnStart);
						}
					}
				}
			}
		}

		/// <summary>
		/// Blocking request made on the caller's background thread. It returns the device's
		/// "result" value, or -2 when the request fails or the response has no "result" key;
		/// checkPermissions maps -1, -2, 0 and 1 to views.
		/// </summary>
		int checkUpperPermissions()
		{
			int newState = -2;
			string relativeUri = string.Format("/sdctl/comm/checkpermission/?type={0}", 8);
			ExecuteResult result = _socket.GetDataFromPhone(_device, relativeUri);
			if (result.Code == ResultCode.Success)
			{
				JsonObject json = JsonParser.ParseString(result.ToString());
				if (json.ContainsKey("result"))
				{
					newState = json.GetInt("result");
				}
			}

			return newState;
		}

		/// <summary>
		/// 显示无权限界面
		/// </summary>
		void showviewPermissions(int showType)
		{
			// Called from the background permission check, so the work is moved to the main thread
			// synchronously before any view is touched.
			if (!NSThread.IsMain)
			{
				InvokeOnMainThread(() => showviewPermissions(showType));
				return;
			}

			this.setCurrentView(viewPermissions);
			btnRetryPermissions.ToObject<tbHanderButton>().ActionCode = showType;

			string btnTitle = "";
			// showType 0 shows the permission prompt and 1 shows the update prompt; any other
			// value leaves the labels as they were and gives the retry button an empty title.
			switch (showType)
			{
				case 0:
					lblPermissonsTitle.StringValue = "Common_dialpad_permission_title".LocalString();
					lblPermissionsDescript.StringValue = "Call_OpenAccess_Prompt".LocalString();
					imgPermissions.Image = NSImage_Extension.LocalImage("ic_dial_permissions.png");
					btnTitle = "Common_Retry".LocalString();
					break;
				case 1:
					lblPermissonsTitle.StringValue = "Common_dialpad_update_title".LocalString();
					lblPermissionsDescript.StringValue = "Common_dialpad_update_content".LocalString();
					imgPermissions.Image= NSImage_Extension.LocalImage("ic_dial_garrovikupgrade.png");
					btnTitle = "AirMirror_Update_Done".LocalString();
					break;
			}

			lblPermissionsDescript.TextColor = ThemeColor.GrayTextColor;
			lblPermissonsTitle.TextColor = ThemeColor.BlackTextColor;

			// The nib frame of the title is kept as the reference; SizeToFit then measures the
			// single-line width of the localized text.
			CGRect permissonsTitleFrame = lblPermissonsTitle.Frame;
			//在title高度固定，做中间对齐
			lblPermissonsTitle.SizeToFit();
			// A title wider than its nib frame gets two lines: the height is doubled and the
			// origin moved down by one line height, so the top edge stays put. For example, a
			// frame at y 200 and height 20 with a fitted width beyond it becomes y 180 and height
			// 40, with its top still at 220.
			if (lblPermissonsTitle.Frame.Width > permissonsTitleFrame.Width)
			{
				lblPermissonsTitle.Frame = new CGRect(permissonsTitleFrame.Left, permissonsTitleFrame.Y - lblPermissonsTitle.Frame.Height, permissonsTitleFrame.Width, lblPermissonsTitle.Frame.Height * 2); 
			}

			CGRect superviewFrame = lblPermissionsDescript.Superview.Frame;
			// The description is 90 points narrower than its container and 17 points taller than
			// its measured text; TextBounds is given a height limit of 200 for the measurement.
			nfloat descriptWidth = superviewFrame.Width - 90;
			CGRect descriptTextBounds = lblPermissionsDescript.TextBounds(200,(float)descriptWidth);
			nfloat bottom = 17;
			nfloat descriptHeight = descriptTextBounds.Height + bottom;

			//描述的frame
			lblPermissionsDescript.Frame = new CGRect(lblPermissonsTitle.Frame.Left, lblPermissonsTitle.Frame.Y - descriptHeight - 10, descriptWidth, descriptHeight).ToInt();
			//图片
			imgPermissions.Frame = new CGRect((superviewFrame.Width - imgPermissions.Frame.Width) / 2, lblPermissonsTitle.Frame.Y - imgPermissions.Frame.Height - 47, imgPermissions.Frame.Width, imgPermissions.Frame.Height).ToInt();
			//按钮
			btnRetryPermissions.Frame = new CGRect((superviewFrame.Width - btnRetryPermissions.Frame.Width) / 2, imgPermissions.Frame.Y - btnRetryPermissions.Frame.Height - 30, btnRetryPermissions.Frame.Width, btnRetryPermissions.Frame.Height).ToInt();
			// Styling runs after the frame is set, because setButtonStyle stretches its images to
			// the button's current width.
			setButtonStyle(btnRetryPermissions, btnTitle);
		}


		/// <summary>
		/// 显示网络失败界面
		/// </summary>
		void showviewFail()
		{
			// The disposed check comes before the thread check, so a call queued from a background
			// thread after Dispose does nothing.
			if (_isDisposed)
			{
				return;
			}

			if (!NSThread.IsMain)
			{
				InvokeOnMainThread(showviewFail);
				return;
			}

			this.setCurrentView(viewFail);

			//需要设置图片和文字的位置
			CGRect superviewFrame = btnRetryFail.Superview.Frame;
			string btnTitle = "";
			NSImage warnImage = null;
			Log.Information("showviewFail->SCNetworkReachability.ShareInstance.IsNetworkConnected:{0}", SCNetworkReachability.Shares.NetworkIsConnected);
			string warnMessage = "";
			NSTextAlignment alignment = NSTextAlignment.Center;
			// The message and its alignment depend on SCNetworkReachability: left-aligned
			// AirMirror_ConnectFail when the network reports connected, centered
			// AirMirror_CreatePipeFail_Prompt when it does not.
			if (SCNetworkReachability.Shares.NetworkIsConnected)
			{
				warnMessage = "AirMirror_ConnectFail".LocalString();
				alignment = NSTextAlignment.Left;
			}
			else
			{
				warnMessage = "AirMirror_CreatePipeFail_Prompt".LocalString();
				alignment = NSTextAlignment.Center;
			}

			lblFailTip.SetAttribute(warnMessage, ThemeColor.BlackTextColor, ThemeFont.SystemFontRegular, NSLineBreakMode.ByWordWrapping, 4, alignment, -1);

			btnTitle = "Common_Retry".LocalString();
			warnImage = NSImage_Extension.LocalImage ("file_warn.png");


			imgFailIcon.Image = warnImage;
			setButtonStyle(btnRetryFail, btnTitle);

			// The text is measured at a fixed width of 400 within a 300-point height limit, and
			// that width is then used for the label's frame.
			float descriptWidth = 400;
			CGSize textSize = lblFailTip.Cell.CellSizeForBounds(new CGRect(0, 0, descriptWidth, 300));

			//算出最上面的控件高度
			nfloat height = warnImage.Size.Height + 100 + textSize.Height;
			// Centers a block made of the image, the text and 100 points of spacing. For example,
			// with a 400-point container, a 64-point image and 40 points of text, the block is 204
			// high, minTop is 98, the image lands at y 258, the 57-point label at y 161 and the
			// 32-point button at y 109.
			nfloat minTop = (superviewFrame.Height - height) / 2;

			//warning图片的位置
			imgFailIcon.Frame = new CGRect((superviewFrame.Width - warnImage.Size.Width) / 2, minTop + height - warnImage.Size.Height + 20, warnImage.Size.Width, warnImage.Size.Height).ToInt();

			//描述的位置
			height = textSize.Height + 17;

			CGRect lblDescriptFrame = new CGRect((superviewFrame.Width - descriptWidth) / 2, imgFailIcon.Frame.Y - height - 40, descriptWidth, height);

			lblFailTip.Frame = lblDescriptFrame.ToInt();

			//按钮的位置
			height = 32;
			// The button is at least 200 points wide, or its title width plus 20 when that is
			// larger, and is centered 20 points below the label.
			btnRetryFail.SizeToFit();
			nfloat btnFailRetryWidth = btnRetryFail.AttributedTitle.Size.Width + 20;

			if (btnFailRetryWidth < 200)
			{
				btnFailRetryWidth = 200;
			}

			btnRetryFail.Frame = new CGRect((superviewFrame.Width - btnFailRetryWidth) / 2, lblFailTip.Frame.Y - height - 20, btnFailRetryWidth, height).ToInt();
		}

		/// <summary>
		/// 初始化最近通话记录的表格
		/// </summary>
		void inittbvCallHistory()
		{
			// History rows use the same data source and delegate types as the queue, but no
			// selection handler is attached to this table.
			_dsCallHistory = new TBTableViewDataSourceForDialNumber();
			tbvCallHistory.DataSource = _dsCallHistory;
			tbvCallHistory.Delegate = new tbTableViewDelegateForDialNumber(tbvCallHistory);
			tbvCallHistory.ReloadData ();
		}

		/// <summary>
		/// Creates the queue's data source and delegate and wires the selection handler. The
		/// delegate is kept in a local, so the table's Delegate property holds the only reference
		/// the shown code keeps.
		/// </summary>
		void inittbvCallNumber()
		{
			//初始化表格
			_dsCallNumber = new TBTableViewDataSourceForDialNumber();
			var tbv_CallNumber_Delegate = new tbTableViewDelegateForDialNumber(tbvCallNumber);
			tbvCallNumber.DataSource = _dsCallNumber;
			tbvCallNumber.Delegate = tbv_CallNumber_Delegate;
			tbvCallNumber.ReloadData ();

			//点击列表
			tbv_CallNumber_Delegate.SelectionDidChangeEvent += (object sender, ShouldSelectRowEventArg e) =>
			{
				// The previously selected item is found through its IsSelected flag in the data,
				// falling back to the row the delegate reports as the old selection.
				int row = _dsCallNumber.FindIndex(aa =>
					{
						return aa.IsSelected;
					});

				if (row == -1)
				{
					row = e.OldSelectedRow;
				}

				// The old row is unflagged and redrawn, together with the row above it; the bounds
				// check skips rows that no longer exist after the list was replaced or cleared.
				if (row != -1 && _dsCallNumber.Items.Count > row)
				{
					_dsCallNumber.Items[row].IsSelected = false;
					tbvCallNumber.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromIndex(0));

					if (row > 0)
					{
						tbvCallNumber.ReloadData(NSIndexSet.FromIndex(row - 1), NSIndexSet.FromIndex(0));
					}
				}

				// NewSelectedRow is -1 when the selection is cleared, in which case only the old
				// row is redrawn.
				if (e.NewSelectedRow != -1 && _dsCallNumber.Items.Count > e.NewSelectedRow)
				{
					_dsCallNumber.Items[e.NewSelectedRow].IsSelected = true;
					tbvCallNumber.ReloadData(NSIndexSet.FromIndex(e.NewSelectedRow), NSIndexSet.FromIndex(0));

					if (e.NewSelectedRow > 0)
					{
						tbvCallNumber.ReloadData(NSIndexSet.FromIndex(e.NewSelectedRow - 1), NSIndexSet.FromIndex(0));
					}

					// A clicked number is copied into the field only while no call or countdown is
					// active, so it cannot overwrite the number on screen during a call.
					if (isWaitCallState)
					{
						//需要刷新拨号界面的号码和按钮状态
						settxtCallNumber(_dsCallNumber.Items[e.NewSelectedRow].Number);
					}
				}
			};
		}

		/// <summary>
		/// Sets each key's digit and letter caption; the asterisk key shows a typographic asterisk
		/// glyph, while btnNum1_Activated inserts the ASCII "*".
		/// </summary>
		void initDialButtons()
		{
			initDailButton(btnNum1, "1");
			initDailButton(btnNum2, "2", "ABC", 0);
			initDailButton(btnNum3, "3", "DEF", 0);
			initDailButton(btnNum4, "4", "GHI", 0);
			initDailButton(btnNum5, "5", "JKL", 0);
			initDailButton(btnNum6, "6", "MNO", 0);

			initDailButton(btnNum7, "7", "PQRS", 0);
			initDailButton(btnNum8, "8", "TUV", 0);
			initDailButton(btnNum9, "9", "WXYZ", 0);
			initDailButton(btnZero, "0");
			initDailButton(btnAsterisk, "﹡");
			initDailButton(btnWellNo, "#");
		}

		/// <summary>
		/// 初始化拨号器的按钮
		/// </summary>
		/// <param name="button">Button.</param>
		/// <param name="title">Title.</param>
		void initDailButton(NSButton button, string title = "", string describeTitle = "", float fontSize = 0)
		{
			var dailButton = button.ToObject<tbDialButton>();
			dailButton.Title = title;
			dailButton.DescribeTitle = describeTitle;
			dailButton.DescribeTitleFont = ThemeFont.SystemFontOfSize(10);
			dailButton.DescribeTitleColor = ThemeColor.GrayTextColor;

			dailButton.SetTextColor(ThemeColor.BlackTextColor);

			// A fontSize of 0, the default, keeps the button's current font; the digit keys pass
			// 0, so none of them changes font here.
			if (fontSize != 0)
			{
				dailButton.Font = ThemeFont.SystemFontOfSize(fontSize);
			}
		}

		/// <summary>
		/// ActionCode comes from isSkip first and then from state: isSkip gives 2, state true gives
		/// 0, state false gives 1. Style and title follow state only, so the "skip" title appears
		/// only when both are true, as setReadyDialState calls it.
		/// </summary>
		void setbtnCall(bool state, bool isSkip = false)
		{
			tbButton btn = btnCall.ToObject<tbButton>();

			if (isSkip)
			{
				btn.ActionCode = _cntSkip;
			}
			else if (state)
			{
				btn.ActionCode = _cntHangup;
			}
			else
			{
				btn.ActionCode = _cntDial;
			}
			btn.AllowsImageDarker = false;
			btn.AllowHandCursor = true;
			btn.ButtonName = "btnCall";

			if (state)
			{
				btn.SetStyle(
					true,
					"3,3,3,3",
					ThemeColor.White,
					ThemeColor.GrayTextColor,
					true,
					ResourcesHelper.GetImage("Button_Normal_Green.png"),
					ResourcesHelper.GetImage("Button_Normal_Gray.png"),
					ResourcesHelper.GetImage("Button_Alternate_Green.png"));

				if (isSkip)
				{
					btn.Title = "Transfer_Rename_Skip_Button".LocalString();
				}
				else
				{
					btn.Title = "Common_dialpad_call".LocalString();
				}
			}
			else
			{
				btn.SetStyle(
					true,
					"3,3,3,3",
					ThemeColor.White,
					ThemeColor.GrayTextColor,
					true,
					ResourcesHelper.GetImage("Button_red_bg.png"),
					ResourcesHelper.GetImage("Button_Normal_Gray.png"),
					ResourcesHelper.GetImage("Button_red_bg_mousedown.png"));

				btn.Title = "Common_dialpad_call_end".LocalString();
			}
		}

		/// <summary>
		/// Styles the import button and sizes it to its title plus 20, at least 120, and the
		/// container width minus 20 if it would not fit; it is centered 24 points below
		/// imgInputCall. For example, a 60-point title gives a 120-point button.
		/// </summary>
		void setbtnInputCallNumber()
		{
			tbButton btn = btnInputCallNumber.ToObject<tbButton>();
			btn.ButtonName = "btnCall";
			btn.SetStyle(
				true,
				"3,3,3,3",
				ThemeColor.White,
				ThemeColor.DarkGray,
				true,
				ResourcesHelper.GetImage("Button_Normal_Green.png"),
				ResourcesHelper.GetImage("Button_Normal_Green.png"),
				ResourcesHelper.GetImage("Button_Alternate_Green.png"));
			btn.Title = "Common_dialpad_bulk".LocalString();
			btn.AllowsImageDarker = false;
			btn.AllowHandCursor = true;
			btn.SizeToFit();
			nfloat width = btn.AttributedTitle.Size.Width + 20;
			nfloat height = 28;
			CGRect superViewFrame = btn.Superview.Frame;

			if (width < 120) {
				width = 120;
			}

			if (width > superViewFrame.Width) {
				width = superViewFrame.Width - 20;
			}

			btn.Frame = new CGRect ((superViewFrame.Width - width) / 2, imgInputCall.Frame.Y - height - 24, width, height).ToInt();
		}

		/// <summary>
		/// state true puts the button in start mode (ActionCode 0) and false in stop mode
		/// (ActionCode 1). Every call also sets btnClear.Enabled from clearState, so callers that
		/// leave the default disable clear.
		/// </summary>
		void setbtnStart(bool state, bool clearState = false)
		{
			tbSpecialButton btn = btnStart.ToObject<tbSpecialButton>();
			btn.CanMouseDownBackground = false;
			btn.CanMouseHoverBackground = false;
			btn.ActionCode = state ? 0 : 1;

			if (state)
			{
				btn.DisabledImage = NSImage_Extension.LocalImage("ic_dial_start_disable.png");
				btn.MouseExitImage = NSImage_Extension.LocalImage("ic_dial_start.png");
				btn.MouseHoverImage = NSImage_Extension.LocalImage("ic_dial_start_hover.png");
				btn.ToolTip = "File_StartTrans_Tip".LocalString();
			}
			else
			{
				btn.DisabledImage = NSImage_Extension.LocalImage("ic_dial_stop_disable.png");
				btn.MouseExitImage = NSImage_Extension.LocalImage("ic_dial_stop.png");
				btn.MouseHoverImage = NSImage_Extension.LocalImage("ic_dial_stop_hover.png");
				btn.ToolTip = "File_TransItem_Pause_Tip".LocalString();
			}

			btnClear.Enabled = clearState;
			btn.NeedsDisplay = true;
		}

		/// <summary>
		/// Clear, feedback and setting buttons swap images on hover and when disabled instead of
		/// drawing a background.
		/// </summary>
		void setbtnClear()
		{
			tbSpecialButton btn = btnClear.ToObject<tbSpecialButton>();
			btn.CanMouseDownBackground = false;
			btn.CanMouseHoverBackground = false;

			btn.DisabledImage = NSImage_Extension.LocalImage("ic_dial_clean_disable.png");
			btn.MouseExitImage = NSImage_Extension.LocalImage("ic_dial_clean.png");
			btn.MouseHoverImage = NSImage_Extension.LocalImage("ic_dial_clean_hover.png");
		}

		void setbtnFeedback()
		{
			tbSpecialButton btn = btnFeedback.ToObject<tbSpecialButton>();
			btn.CanMouseDownBackground = false;
			btn.CanMouseHoverBackground = false;

			btn.DisabledImage = NSImage_Extension.LocalImage("ic_dial_feedback_disable.png");
			btn.MouseExitImage = NSImage_Extension.LocalImage("ic_dial_feedback.png");
			btn.MouseHoverImage = NSImage_Extension.LocalImage("ic_dial_feedback_hover.png");
		}

		void setbtnSetting()
		{
			tbSpecialButton btn = btnSetting.ToObject<tbSpecialButton>();
			btn.CanMouseDownBackground = false;
			btn.CanMouseHoverBackground = false;

			btn.DisabledImage = NSImage_Extension.LocalImage("ic_dial_setting_diasble.png");
			btn.MouseExitImage = NSImage_Extension.LocalImage("ic_dial_setting.png");
			btn.MouseHoverImage = NSImage_Extension.LocalImage("ic_dial_setting_hover.png"); 
		}
		/// <summary>
		/// 初始化标题
		/// </summary>
		void initControlTitles()
		{
			btnClear.ToolTip = "".LocalString ();
			btnFeedback.ToolTip = "".LocalString ();
			btnSetting.ToolTip = "".LocalString ();

			// The popup holds "1s" to "10s", and item index i stands for i + 1 seconds.
			// AutoDialTimer 3 selects index 2, "3s", and btnCallTimer_Activated writes the index
			// plus one back.
			btnCallTimer.RemoveAllItems ();
			btnCallTimer.AddItems (new string[] {"1s","2s","3s","4s","5s", "6s", "7s", "8s", "9s","10s"});
			btnCallTimer.SelectItem (AirConfig.Share.AutoDialTimer - 1);

			lblConnect.StringValue = "AirMirror_Connecting".LocalString();
			lblConnect.TextColor = ThemeColor.BlackTextColor;

			btnClear.ToolTip = "Common_clear_all".LocalString ();
			btnFeedback.ToolTip = "Common_feedback".LocalString ();
			btnSetting.ToolTip = "Common_settings".LocalString ();
		}

		/// <summary>
		/// Filters each edit to the number field. Spaces are removed first, then every character
		/// not in the allowed set is dropped and makes the result false, while newString keeps the
		/// filtered text; for example "12a3 4" gives "1234" and false. The call button is enabled
		/// whenever the filtered text is non-empty.
		/// </summary>
		bool txtCallNumber_IsPartialStringValidEvent (string partialString, out string newString)
		{
			bool result = true;
 
			newString = "";

			partialString = partialString.Replace (" ", "");

			foreach (char character in partialString.ToCharArray()) {
				if ("()0123456789,#*-+ ".IndexOf (character) >= 0) {
					newString += character.ToString ();
				} else {
					result = false;
				}
			}

			setbtnCallState (newString.Length > 0);

			return result;
		}
		#endregion

		#region - 初始化界面事件 -

		/// <summary>
		/// 初始化界面的交互按钮
		/// </summary>
		void initControlActions()
		{
			#region - 初始化号码控件 -

			// Typed input goes through the formatter's IsPartialStringValidEvent, which is where
			// the call button's enabled state follows the text.
			var txtFormatter = new CustomTextFieldFormatter (30);
			txtFormatter.IsPartialStringValidEvent += this.txtCallNumber_IsPartialStringValidEvent;
			txtCallNumber.Formatter = txtFormatter;

			// Return in the number field clicks the call button, but only while no call or
			// countdown is active. Returning false reports the command as unhandled, so the
			// field's default handling still runs.
			txtCallNumber.DoCommandBySelector = (control, textView, commandSelector) =>
			{
				switch (commandSelector.Name)
				{
					case "insertNewline:":
						if (isWaitCallState)
						{
							btnCall.PerformClick (btnCall);
						}
						break;
				}

				return false;
			};

			#endregion

			#region - 初始化按钮事件 -

			// All twelve keys share one handler, which tells the digit from the sender.
			btnNum1.Activated += btnNum1_Activated;
			btnNum2.Activated += btnNum1_Activated;
			btnNum3.Activated += btnNum1_Activated;
			btnNum4.Activated += btnNum1_Activated;
			btnNum5.Activated += btnNum1_Activated;
			btnNum6.Activated += btnNum1_Activated;

			btnNum7.Activated += btnNum1_Activated;
			btnNum8.Activated += btnNum1_Activated;
			btnNum9.Activated += btnNum1_Activated;
			btnZero.Activated += btnNum1_Activated;
			btnWellNo.Activated += btnNum1_Activated;
			btnAsterisk.Activated += btnNum1_Activated;

			// Both retry buttons restart the permission check with an empty number, so nothing is
			// dialled after a retry succeeds.
			btnRetryPermissions.Activated += btnRetryPermissions_Activated;
			btnRetryFail.Activated += btnRetryFail_Activated;

			btnDeleteNumber.Activated += btnDeleteNumber_Activated;
			btnStart.Activated += btnStart_Activated;
			btnClear.Activated += btnClear_Activated;
			btnFeedback.Activated += btnFeedback_Activated;
			btnSetting.Activated += btnSetting_Activated;
			btnInputCallNumber.Activated += btnInputCallNumber_Activated;

			btnCallTimer.Activated += btnCallTimer_Activated;
			btnCall.Activated += btnCall_Activated;

			// The resize event re-lays out the keypad only while the main view is attached,
			// because the stored frames in _dictControls are only filled once that view has been
			// shown.
			View.ResizeDialView += (sender, e) =>
				{
					if (viewDialMain.Superview != null)
					{
						resizeviewDialMain();
					}
				};

			#endregion
		}

		void btnRetryFail_Activated (object sender, EventArgs e)
		{
			checkPermissions("");
		}

		void btnRetryPermissions_Activated (object sender, EventArgs e)
		{
			checkPermissions("");
		}

		/// <summary>
		/// Lays the keypad out from the bottom up: btnCall at (18, 18), then the * 0 # row, then 7
		/// 8 9, 4 5 6 and 1 2 3, with 7-point gaps between keys. Widths scale with the container,
		/// heights keep their stored values. For example, stored width 300 and current width 360
		/// give a ratio of 1.2, so an 80-point key becomes 96 and btnCall becomes 96 * 3 + 14 = 302
		/// wide.
		/// </summary>
		void resizeviewDialMain()
		{
			CGRect superviewFrame = viewDialCont.Frame;
			nfloat widthZoomRatio = superviewFrame.Width / _dictControls[viewDialCont].Width;

			btnCall.Frame = new CGRect(18, 18, _dictControls[btnAsterisk].Width * widthZoomRatio * 3 + 14, _dictControls[btnCall].Height).ToInt();
			// Each row's y is the row below's y plus this key's stored height plus 7, so keys of
			// equal height stack with a 7-point gap.
			btnAsterisk.Frame = new CGRect(18, btnCall.Frame.Top + _dictControls[btnAsterisk].Height + 7, _dictControls[btnAsterisk].Width * widthZoomRatio, _dictControls[btnAsterisk].Height).ToInt();
			btnZero.Frame = new CGRect(btnAsterisk.Frame.Right + 7, btnCall.Frame.Top + _dictControls[btnZero].Height + 7, _dictControls[btnZero].Width * widthZoomRatio, _dictControls[btnZero].Height).ToInt();
			btnWellNo.Frame = new CGRect(btnZero.Frame.Right + 7, btnCall.Frame.Top + _dictControls[btnWellNo].Height + 7, _dictControls[btnWellNo].Width * widthZoomRatio, _dictControls[btnWellNo].Height).ToInt();
			btnNum7.Frame = new CGRect(18, btnAsterisk.Frame.Top + _dictControls[btnNum7].Height + 7, _dictControls[btnNum7].Width * widthZoomRatio, _dictControls[btnNum7].Height).ToInt();
			btnNum8.Frame = new CGRect(btnNum7.Frame.Right + 7, btnAsterisk.Frame.Top + _dictControls[btnNum8].Height + 7, _dictControls[btnNum8].Width * widthZoomRatio, _dictControls[btnNum8].Height).ToInt();
			btnNum9.Frame = new CGRect(btnNum8.Frame.Right + 7, btnAsterisk.Frame.Top + _dictControls[btnNum9].Height + 7, _dictControls[btnNum9].Width * widthZoomRatio, _dictControls[btnNum9].Height).ToInt();
			btnNum4.Frame = new CGRect(18, btnNum7.Frame.Top + _dictControls[btnNum4].Height + 7, _dictControls[btnNum4].Width * widthZoomRatio, _dictControls[btnNum4].Height).ToInt();
			btnNum5.Frame = new CGRect(btnNum4.Frame.Right + 7, btnNum7.Frame.Top + _dictControls[btnNum5].Height + 7, _dictControls[btnNum5].Width * widthZoomRatio, _dictControls[btnNum5].Height).ToInt();
			btnNum6.Frame = new CGRect(btnNum5.Frame.Right + 7, btnNum7.Frame.Top + _dictControls[btnNum6].Height + 7, _dictControls[btnNum6].Width * widthZoomRatio, _dictControls[btnNum6].Height).ToInt();
			btnNum1.Frame = new CGRect(18, btnNum4.Frame.Top + _dictControls[btnNum1].Height + 7, _dictControls[btnNum1].Width * widthZoomRatio, _dictControls[btnNum1].Height).ToInt();
			btnNum2.Frame = new CGRect(btnNum1.Frame.Right + 7, btnNum4.Frame.Top + _dictControls[btnNum2].Height + 7, _dictControls[btnNum2].Width * widthZoomRatio, _dictControls[btnNum2].Height).ToInt();
			btnNum3.Frame = new CGRect(btnNum2.Frame.Right + 7, btnNum4.Frame.Top + _dictControls[btnNum3].Height + 7, _dictControls[btnNum3].Width * widthZoomRatio, _dictControls[btnNum3].Height).ToInt();

			// The phone panel takes the space above the top key row, with an 18-point margin above
			// the keys and 18 at the top, and has btnCall's width.
			viewDialPhone.Frame = new CGRect(18, btnNum1.Frame.Top + btnNum1.Frame.Height + 18, btnCall.Frame.Width, superviewFrame.Height - btnNum1.Frame.Top - btnNum1.Frame.Height - 36).ToInt();

			// The right column starts 16 points right of the phone panel: viewTools sits at the
			// top with its height unchanged, and viewCallNumber fills the rest below it with
			// 1-point insets.
			viewTools.Frame = new CGRect(viewDialPhone.Frame.Right + 16, superviewFrame.Height - viewTools.Frame.Height - 1, superviewFrame.Width - viewDialPhone.Frame.Right - 17, viewTools.Frame.Height);
			viewCallNumber.Frame = new CGRect(viewTools.Frame.Left, 1, viewTools.Frame.Width, superviewFrame.Height - viewTools.Frame.Height - 2);
			viewCallPhone.ToCenter();
		}

		/// <summary>
		/// Shows a one-off bubble with the tip text. The label is fitted to the text and the tip
		/// view widened, never narrowed, to fit icon, text and 8 points. The popover is built on
		/// first use and is shown below btnStart; any exception is logged, not thrown.
		/// </summary>
		void showviewTip(NSView toView, string tip)
		{
			try
			{
				lblTip.StringValue = tip;
				lblTip.TextColor = ThemeColor.White;
				lblTip.SizeToFit();

				nfloat needWidth = imgTipIcon.Frame.Right + lblTip.Frame.Width + 8;
				if (needWidth > viewTip.Frame.Width)
				{
					viewTip.SetFrameSize(new CGSize(needWidth, viewTip.Frame.Height));
				}

				if (_popoverTip == null)
				{
					_popoverTip = new tbNSPopover();
					var viewController = new NSViewController();
					viewTip.ToObject<WhiteView>().BackgroundColor = ThemeColor.YellowOrange;
					viewController.View = new tbPopoverView(viewTip.Frame, ThemeColor.YellowOrange);
					viewController.View.AddSubview(viewTip);

					_popoverTip.ContentViewController = viewController;
					_popoverTip.Behavior = NSPopoverBehavior.Transient;
					_popoverTip.Animates = true;
				}

				_popoverTip.Show(this.btnStart.Bounds, this.btnStart, NSRectEdge.MaxYEdge);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "MainWindow.closeViewTip");
			}
		}

		/// <summary>
		/// Moves viewTip near toView, measured in this controller's view coordinates; it does
		/// nothing when viewTip is not in any superview.
		/// </summary>
		void showviewTip(NSView toView)
		{
			if (viewTip.Superview == null) {
				return;
			}

			CGRect fromRect = toView.Superview.ConvertRectToView (toView.Frame, View);

			CGPoint point = new CGPoint (fromRect.Left - fromRect.Width / 2 - viewTip.Frame.Width / 2 - toView.Frame.Left, fromRect.Y - viewTip.Frame.Height - fromRect.Height).ToInt();
			viewTip.SetFrameOrigin(point);
		}

		/// <summary>
		/// Swaps the top-level view. It is ignored after disposal and is moved to the main thread.
		/// viewDialMain and viewPermissions fill the controller's view and other views are
		/// centered; the main view also records key frames, lays out the keypad and focuses the
		/// number field.
		/// </summary>
		private void setCurrentView(NSView sView)
		{
			if (_isDisposed)
			{
				return;
			}

			if (!NSThread.IsMain)
			{
				InvokeOnMainThread(() => setCurrentView(sView));
				return;
			}

			if (_currView != null)
			{
				_currView.RemoveFromSuperview ();
			}
				
			_currView = sView;
				
			// 添加
			View.AddSubview(sView);


			if (sView == viewDialMain)
			{
				sView.Frame = new CGRect(CGPoint.Empty,View.Frame.Size);
				// Frames must be recorded before resizeviewDialMain reads them. Since
				// addResizeControls uses Dictionary.Add, the main view can be shown only once per
				// controller before it throws.
				addResizeControls();
				this.resizeviewDialMain();

				// The field can take focus only once the view is in a window; without one, focus
				// is left alone.
				if (View.Window != null) {
					View.Window.MakeFirstResponder (txtCallNumber);
				}
			}
			else if (sView == viewPermissions)
			{
				sView.Frame = new CGRect(CGPoint.Empty, View.Frame.Size);
			}
			else
			{
				sView.ToCenter();
			}

			// The loading animation runs only while the connect view is the current one.
			imgConnect.Animates = (sView == viewConnect);
		}

		/// <summary>
		/// 设置按钮样式
		/// </summary>
		/// <param name="button">Button.</param>
		/// <param name="title">Title.</param>
		void setButtonStyle(NSButton button, string title)
		{
			// Stretches the round normal and pressed images to the button's current width with
			// 18-point caps and insets, so frames must be set before this is called.
			NSImage norNallmage = ResourcesHelper.GetImage("Button_Round_Normal.png");
			NSImage alternateImage = ResourcesHelper.GetImage("Button_Round_Alternate.png");

			nfloat capWidth = 18;
			nfloat inset = 18;

			NSButton _btnRetry = button;
			_btnRetry.Title = title;
			_btnRetry.Image = norNallmage.GetThreePartImage(_btnRetry.Frame.Width, capWidth, inset);
			_btnRetry.AlternateImage = alternateImage.GetThreePartImage(_btnRetry.Frame.Width, capWidth, inset);
			_btnRetry.SetTextColor(ThemeColor.LightBlueColor);
		}

		/// <summary>
		/// Index 0 is "1s", so the stored AutoDialTimer is the index plus one and matches the
		/// seconds shown.
		/// </summary>
		void btnCallTimer_Activated (object sender, EventArgs e)
		{
			AirConfig.Share.AutoDialTimer = (int) btnCallTimer.IndexOfSelectedItem + 1;
		}

		/// <summary>
		/// Works like backspace on the number field. A selection is deleted; otherwise the
		/// character before the caret is removed; without an active editor the last character is
		/// removed. For example, "12345" with the caret at 3 gives "1245" and caret 2, while
		/// selecting 1 to 3 gives "145" and caret 1.
		/// </summary>
		void btnDeleteNumber_Activated (object sender, EventArgs e)
		{
			TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialDelCharacter);

			string number = txtCallNumber.StringValue;
			int location = 0;

			if (txtCallNumber.CurrentEditor != null)
			{
				var range = txtCallNumber.CurrentEditor.SelectedRange;
				if (range.Length > 0)
				{
					// Deleting the whole selection empties the field and leaves the caret at the
					// selection start, which is 0 here.
					if (range.Length == number.Length)
					{
						number = "";
					}
					else if (range.Location == 0)
					{
						number = number.Substring((int)range.Length);
					}
					else if ((range.Location + range.Length) == number.Length)
					{
						number = number.Substring(0, (int)range.Location);
					}
					else
					{
						number = number.Substring(0, (int)range.Location) + number.Substring((int)(range.Location + range.Length));
					}

					location = (range.Location > 0) ? (int)range.Location : 0;
				}
				else
				{
					if (number.IsNotEmpty())
					{
						// With the caret at position 0 and no selection, nothing is removed and
						// the caret stays at 0.
						if (range.Location == number.Length)
						{
							number = number.Substring(0, (int)range.Location - 1);
						}
						else if (range.Location > 0)
						{
							number = number.Substring(0, (int)range.Location - 1) + number.Substring((int)range.Location);
						}
					}

					location = (range.Location > 0) ? (int)range.Location - 1 : 0;
				}
			}
			else
			{
				if (number.IsNotEmpty())
				{
					number = number.Substring(0, number.Length - 1);
				}
			}

			// Without an editor location stays 0, which settxtCallNumber ignores because it sets
			// the caret only when an editor exists.
			settxtCallNumber(number, location);
		}

		/// <summary>
		/// Keeps the hidden label and the field in step, since other code reads lblCallNumber as
		/// the number on screen. A negative location puts the caret at the end. The caller's
		/// contact name and the call button state follow the new value.
		/// </summary>
		void settxtCallNumber(string value, int location = -1)
		{
			lblCallNumber.StringValue = value;
			txtCallNumber.StringValue = value;

			if (txtCallNumber.CurrentEditor != null)
			{
				if (location < 0)
				{
					location = value.Length;
				}

				txtCallNumber.CurrentEditor.SelectedRange = new NSRange(location, 0);
			}

			setlblCallName(value);

			setbtnCallState(value.IsNotEmpty());
		}

		/// <summary>
		/// Setlbls the name of the call.
		/// </summary>
		/// <param name="value">Value.</param>
		void setlblCallName(string value)
		{
			// An empty value leaves the name label unchanged. Otherwise the first contact whose
			// Exists accepts the number supplies the name, and "Common_Unknown" is used when none
			// does or the name is empty.
			string name = "";

			if (value.IsNotEmpty())
			{
				var findContacts = _garrovikContact.Contacts.Where(aa => aa.Exists(value)).ToList();
				if (findContacts.Count > 0)
				{
					name = tbCommon.GetContactName(findContacts[0]);
				}

				if (name.IsEmpty())
				{
					name = "Common_Unknown".LocalString();
				}

				lblCallName.StringValue = name;
			}
		}

		/// <summary>
		/// Shared keypad handler. The digit for the sender is inserted at the caret or replaces the
		/// selection, and only while the field holds fewer than 30 characters. For example, "123"
		/// with 1 to 3 selected and 9 pressed gives "19" with the caret at 2. A sender not in the
		/// list inserts an empty string.
		/// </summary>
		void btnNum1_Activated (object sender, EventArgs e)
		{
			string number = "";

			if (sender == btnNum1)
			{
				number = "1";
			}
			else if (sender == btnNum2)
			{
				number = "2";
			}
			else if (sender == btnNum3)
			{
				number = "3";
			}
			else if (sender == btnNum4)
			{
				number = "4";
			}
			else if (sender == btnNum5)
			{
				number = "5";
			}
			else if (sender == btnNum6)
			{
				number = "6";
			}
			else if (sender == btnNum7)
			{
				number = "7";
			}
			else if (sender == btnNum8) {
				number = "8";
			}
			else if (sender == btnNum9) {
				number = "9";
			}
			else if (sender == btnZero) {
				number = "0";
			}
			else if (sender == btnAsterisk) {
				number = "*";
			}
			else if (sender == btnWellNo) {
				number = "#";
			}

			if (txtCallNumber.StringValue.Length < 30)
			{
				string oldString = txtCallNumber.StringValue;

				int location = -1;
				if (txtCallNumber.CurrentEditor != null)
				{
					var range = txtCallNumber.CurrentEditor.SelectedRange;
					if (range.Length > 0)
					{
						if (range.Length == oldString.Length)
						{
							oldString = number;
						}
						else if (range.Location == 0)
						{
							oldString = number + oldString.Substring((int)range.Length);
						}
						else if ((range.Location + range.Length) == oldString.Length)
						{
							oldString = oldString.Substring(0, (int)range.Location) + number;
						}
						else
						{
							oldString = oldString.Substring(0, (int)range.Location) + number + oldString.Substring((int)(range.Location + range.Length));
						}
					}
					else
					{
						if (range.Location == 0)
						{
							oldString = number + oldString;
						}
						else if (range.Location == oldString.Length)
						{
							oldString += number;
						}
						else
						{
							oldString = oldString.Substring(0, (int)range.Location) + number + oldString.Substring((int)range.Location);
						}
					}

					// The caret ends up after the inserted digit, at the selection start plus one,
					// whether text was replaced or not.
					location = (int)range.Location + 1;
				}
				else
				{
					// Without an active editor the digit is appended and location stays -1, which
					// settxtCallNumber reads as the end of the text.
					oldString += number;
				}
				settxtCallNumber(oldString, location);
			}
		}
		#endregion
		#region - 状态处理 -

		/// <summary>
		/// Reaction to the device reporting the phone in use: auto-dial stops, the item is marked
		/// Fail, and the idle display returns without changing the number shown.
		/// </summary>
		void showPhoneInUse(string number)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => showPhoneInUse(number));
				return;
			}

			// setbtnStart runs first so that isAutoDial reads false inside setDialDisplayState,
			// which therefore enables the keypad again.
			if (isAutoDial)
			{
				setbtnStart(true, true);
			}

			refreshDialNumberTableView (number, 0, true, fromModule: "showPhoneInUse");
			setDialDisplayState(false, number, false);
			showTip(viewDialPhone, "Common_dialpad_dialing".LocalString());
		}

		/// <summary>
		/// Same flow as showPhoneInUse, with the "not supported" tip; the item is marked Fail, so a
		/// later auto-dial round retries it.
		/// </summary>
		void showDeviceNotSupportDial(string number)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => showDeviceNotSupportDial(number));
				return;
			}

			if (isAutoDial)
			{
				setbtnStart(true, true);
			}

			refreshDialNumberTableView (number, 0, true, fromModule: "showDeviceNotSupportDial");
			//设置界面
			setDialDisplayState(false, number, false);
			showTip(viewDialPhone, "Common_dialpad_nosupport".LocalString());
		}

		void showDialCallUpgrade(string number)
		{
			if (!NSThread.IsMain) {
				BeginInvokeOnMainThread (() => showDialCallUpgrade (number));
				return;
			}

			if (isAutoDial) {
				setbtnStart (true, true);
			}

			// resetState puts the item back to None rather than Fail, leaving the number pending
			// for a later run.
			refreshDialNumberTableView (number, 0, false, resetState: true, fromModule: "showDialCallUpgrade");
			//设置界面
			setDialDisplayState (false, number, false);

			// Action receives 0 for upgrade and 2 for exchange; the exchange button shows only
			// when Dial_Exchange is set.
			_msgWin = new DialMessageController
			{
				Title = "common_UpdateToAdvanced_title".LocalString (),
				Description = "Common_dialpad_vip1".LocalString (),
				Icon = NSImage_Extension.LocalImage ("ic_dial_premium_call.png"),
				DefaultButton = "Transfer_Upgrade_Button".LocalString (),
				ExchangeButton = (AirConfig.Share.Dial_Exchange) ? "commom_get_free_premium".LocalString () : "",
				WindowSize = new CGSize (400, 178),
				AlternateButton = "Common_Cancel".LocalString (),
				Action = code =>
						{
							if (code == 0)
							{
								AirHelper.GoGarroVikPremium (AirPayFromType.DialCallUpgrade);
								TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialCallBuyPremium);
							}
							else if (code == 2)
							{
								AirHelper.GotoExchange (AirPayFromType.DialCallUpgrade);
								TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialCallExchange);
							}
						}
			};

			showGuidWindow (_msgWin);
		}

		/// <summary>
		/// Handles every click on the call button: dial, hang up or skip, chosen from its
		/// ActionCode.
		/// </summary>
		void btnCall_Activated (object sender, EventArgs e)
		{
			// Turns the current mode into the action: ActionCode 0 ("call") gives _cntDial, while
			// 1 ("end call") or 2 ("skip") give _cntHangup.
			int code = LocalizationExtensions.ToObject<tbButton> (btnCall).ActionCode != _cntHangup ? _cntHangup : _cntDial;

			// A dial from a free account on a device with IsWan true opens the upgrade window
			// instead of dialling.
			if (code == _cntDial && _socket.User.IsFree && _device.IsWan ())
			{
				//非会员不允许WAN拨号
				showDialCallUpgrade (txtCallNumber.StringValue);
			}
			else {
				// During auto-dial while no call is in progress, the button is in skip mode and
				// skips the Ready number. The early return also skips the half-second disable
				// below.
				if (isAutoDial && !isDialState) {
					TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialSkipCall);
					stopDial (lblCallNumber.StringValue, 0, isEndCall: false, isFail: false, isSkip: true, fromModule: "btnCall_Activated->skip");
					return;
				} else {
					TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, (code == _cntDial) ? AirModelKey.DialOneNumberWillCall : AirModelKey.DialOneNumberHandUp);

					if (code == _cntDial) {
						var number = txtCallNumber.StringValue.Trim ();
						if (number.IsNotEmpty ()) {
							startDial (number);
						}
					} else {
						// The hang-up sends _currDial's CallTime only when the number shown
						// matches _currDial's; otherwise it sends 0, and the item is then looked
						// up by number.
						long? callTime = lblCallNumber.StringValue.Compare (_currDial?.Number) ? _currDial?.CallTime : 0;
						stopDial (lblCallNumber.StringValue, 0, isEndCall: false, isFail: false, isSkip: false, callId: callTime.GetValueOrDefault (), fromModule: "btnCall_Activated->handoff");
					}
				}

				// The button stays disabled for half a second and then follows whether the field
				// has text, so a second click during that time does nothing.
				btnCall.Enabled = false;
				NSTimer.CreateScheduledTimer (0.5,
					(obj) => {
						this.btnCall.Enabled = txtCallNumber.StringValue.Length > 0;
					});
			}
		}

		/// <summary>
		/// Any item still Ready is first set to Stop. An empty number means the next None or Fail
		/// item in the queue is marked Ready, scrolled into view and dialled; if there is none, the
		/// start button returns to start mode.
		/// </summary>
		void startDial(string number)
		{
			var readyItem = getReadyDialItem ();
			if (readyItem!=null) {
				readyItem.State = CallStateEnum.Stop;
			}

			if (number.IsEmpty()) {
				if ((_dsCallNumber?.Count ?? 0) > 0) {
					var nextItem = getNextDialItem ();
					if (nextItem != null) {
						number = nextItem.Number;
						int row = _dsCallNumber.Items.FindIndex (aa => aa.IsEqual (nextItem));
						if (row != -1) {
							tbvCallNumber.ScrollRowToVisible (row);
						}
					} else {
						setbtnStart (true, true);
						return;
					}
				}
			}

			// Marks the queue item Calling and switches the display to the in-call view before the
			// device request is sent.
			refreshDialNumberTableView (number, 0, false, isCall: true, fromModule: "startDial");

			setDialDisplayState(true, number);

			startDialPhone (number);
		}


		/// <summary>
		/// 停止准备拨号
		/// </summary>
		private void stopDialTimer()
		{
			// Setting the field to null matters as well as Invalidate: the timer callback checks
			// the field and does nothing when it is null.
			if (_tmrWaitDial != null) {
				_tmrWaitDial.Invalidate ();
				_tmrWaitDial = null;
			}
		}

		/// <summary>
		/// Sets the state of one queue item and reloads the table. The item is found by CallTime
		/// when callId is positive, by number and Ready state when refreshReady is set, and
		/// otherwise as the first item with that number. The first rule that holds sets the state:
		/// duration &gt; 0 or isEndCall gives Ok, isCall gives Calling, isSkip gives Skip,
		/// resetState gives None, isFail gives Fail, and anything else gives Stop. A hang-up click
		/// reaches Stop; an end event with duration 42 gives Ok and Duration 42.
		/// </summary>
		void refreshDialNumberTableView (string number, int duration, bool isFail, bool isCall = false, bool refreshReady = false, bool isSkip = false, bool isEndCall = false, long callId = 0, bool resetState = false, string fromModule = "")
		{
			DialNumberItem item = null;
			 
			if (callId > 0) {
				item = _dsCallNumber?.Find (aa => aa.CallTime == callId);
			} else if (refreshReady) {
				item = _dsCallNumber?.Find (aa => aa.IsEqual (number) && aa.State == CallStateEnum.Ready);
			} else {
				item = _dsCallNumber?.Find (aa => aa.IsEqual (number));
			}

			Log.Debug ("refreshDialNumberTableView->from:{0},find:{1},number:{2},callId:{3},isFail:{4},isCall:{5},refreshReady:{6},isSkip:{7},isEndCall:{8}", fromModule, item == null ? "is null" : "not null", number, callId, isFail, isCall, refreshReady, isSkip, isEndCall);

			// When no item matches, for example a typed number not in the queue, no state changes
			// and the table is only reloaded.
			if (item != null)
			{
				//duration > 0 说明拨打成功
				if (duration > 0 || isEndCall) {
					item.State = CallStateEnum.Ok;
					item.Duration = duration;
				} else if (isCall) {
					//拨打失败，再重拨
					if (item.State == CallStateEnum.Fail) {
						item.IsRetry = true;
					}
					item.State = CallStateEnum.Calling;
				} else if (isSkip) {
					item.State = CallStateEnum.Skip;
				} else if (resetState) {
					item.State = CallStateEnum.None;
				} else if (isFail) {
					item.State = CallStateEnum.Fail;
				} else {
					item.State = CallStateEnum.Stop;
				}
			}

			foreach (var aa in _dsCallNumber?.Items) {
				Log.Debug ("number={0},state={1},callId={2}", aa.Number, aa.State, aa.CallTime);
			}

			tbvCallNumber.ReloadData();
		}

		/// <summary>
		/// Reports a finished call once. The last history item whose CallTime equals a non-zero
		/// callId, or whose number matches, is used; since &amp;&amp; binds tighter than ||, callId
		/// 0 falls back to a number match alone. Items already flagged HasPost are skipped.
		/// </summary>
		void postDialRecord(string number, bool isEndCall = false, int duration = 0, long callId = 0)
		{
			int? historyItemIndex = _dsCallHistory?.FindLastIndex (aa => aa.CallTime == callId && callId != 0 || aa.IsEqual (number));
			if (historyItemIndex != null && historyItemIndex != -1)
			{
				DialNumberItem historyItem = _dsCallHistory?.Items [historyItemIndex.Value];

				if (historyItem.HasPost == false)
				{
					historyItem.HasPost = true;
					historyItem.EndDialTime = DateTimeHelper.CurrentUnixSeconds;

					JObject jo = new JObject();
					jo.Add("account_id", _socket.IsValid() ? _socket.User.AccountId : "");
					// The record's mode is 2 for calls made during auto-dial and 1 otherwise,
					// is_remote is 2 for a LAN device and 1 otherwise, and type is 2 for end-call
					// reports and 1 for others.
					jo.Add("mode", historyItem.BatchID.IsEmpty() ? 1 : 2);
					jo.Add("device_type", AirHelper.Device_Type.ToInt32());
					jo.Add("is_remote", Device.Status == AirDeviceStatus.Lan ? 2 : 1);
					jo.Add("type", isEndCall ? 2 : 1);
					jo.Add("start_time", historyItem.StartDialTime);
					jo.Add("end_time", historyItem.EndDialTime);
					jo.Add("unique_id", AirSocket.Shares.UniqueID);
					jo.Add("pc_app_version", SeldeVia.Common.GetSoftVersion());
					jo.Add("pc_mac", SeldeVia.Common.GetMacAddress());
					jo.Add("phone_os_version", Device.SDKApiLevel);
					jo.Add("phone_device_id", Device.DeviceID);
					jo.Add("phone_app_version", Device.AppVersion);
					jo.Add("batch_id", historyItem.BatchID);
					jo.Add ("duration", duration);

					// The compact JSON is encrypted with AirHelper.GetEncryptString before
					// AirDataCollector sends it.
					string data = jo.ToString(Formatting.None);
					Log.Debug("SendDialRecordLog->{0},device={1}", data, this.Device?.Info);
					string dst = AirHelper.GetEncryptString(data, SeldeVia.Common.Get_New_Key);
					AirDataCollector.Instance.SendDialRecordLog(dst);
				}
			}
		}

		/// <summary>
		/// 停止拨号，如果是最后一个拨号了
		/// </summary>
		void stopDial(string number, int duration = 0, bool isEndCall = false, bool isFail = false, bool isSkip = false, long callId = 0, string fromModule = "")
		{
			// Ends the current call or countdown: the timer is stopped, the queue item gets its
			// final state, a record is posted when the call was neither failed nor skipped, the
			// phone is told to hang up unless the call has already ended, and in auto-dial the
			// next item is made Ready.
			stopDialTimer();

			refreshDialNumberTableView (number, duration, isFail, false, false, isSkip, isEndCall, callId, false, fromModule + "->stopDial");

			if (!isFail && !isSkip) {
				postDialRecord (number, isEndCall, duration, callId);
			}

			// Hang-ups and skips, as opposed to end events, clear _currDial and send the endcall
			// request with the call id on a background thread, so the UI does not wait for the
			// phone.
			if (!isEndCall) {
				_currDial = null;
				ThreadManager.Shares.Start ("stopDial", () => {
					Log.Information ("stopDial->{0},7bb:{1},callId:{2}", _device?.Info, _device?.Token7bb, callId);
					//								设置轮询通话状态，不能用gethttp请求，因为可能设置的时候会等待很长的时间
					//								如果收不到广播的话就可以以网络形式进行轮询，轮询从手机拨打成功后才会开始轮询
					string relativeUri = string.Format("{0}?callTime={1}", "/sdctl/calllog/endcall/", callId);
					// Only a failed request with ServiceCode -4 shows the hang-up failure tip;
					// other failures pass without a message.
					ExecuteResult result = _socket?.GetDataFromPhone (_device, relativeUri);

					if (_isDisposed) {
						return;
					}

					//还是挂断失败，弹窗提示挂断失败
					if (result.Code != ResultCode.Success && result.ServiceCode == -4) {
						showHangupFail ();
					}
				});
			}

			// In auto-dial the next None or Fail item gets a new countdown. When none remains,
			// auto-dial stops and the idle display returns with an empty number.
			if (isAutoDial) {
				//选取下一个，进入等待拨打状态
				var item = getNextDialItem ();
				if (item == null) {
					setbtnStart (true, true);
					setDialDisplayState (false, "");
				} else {
					setReadyDialState (item.Number);
				}
			} else {
				setDialDisplayState (false, "");
			}
		}

		/// <summary>
		/// 显示挂断失败的提示
		/// </summary>
		void showHangupFail()
		{
			// Reached from the background hang-up thread, so the tip is posted to the main thread
			// without waiting.
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(showHangupFail);
				return;
			}

			showTip(viewDialPhone, "Common_dialpad_hangup_fail".LocalString());
		}
		#endregion

		/// <summary>
		/// True while btnStart is in stop mode (ActionCode 1), which is how the controller knows
		/// auto-dial is running.
		/// </summary>
		bool isAutoDial
		{
			get{
				return LocalizationExtensions.ToObject<tbSpecialButton> (btnStart).ActionCode == _cntStart;
			}
		}

		/// <summary>
		/// True while btnCall shows "end call" (ActionCode 1), set by setbtnCall(false) when a call
		/// request is under way.
		/// </summary>
		bool isDialState
		{
			get{
				return LocalizationExtensions.ToObject<tbButton> (btnCall).ActionCode == _cntDial;
			}
		}

		bool isSkipState
		{
			get{
				return LocalizationExtensions.ToObject<tbButton> (btnCall).ActionCode == _cntSkip;
			}
		}

		/// <summary>
		/// True while btnCall shows "call" (ActionCode 0): no call in progress and no countdown, so
		/// typed numbers and list clicks go straight to the field.
		/// </summary>
		bool isWaitCallState
		{
			get{
				return LocalizationExtensions.ToObject<tbButton> (btnCall).ActionCode == _cntHangup;
			}
		}
		#region - 菜单项事件 -

		void btnInputCallNumber_Activated (object sender, EventArgs e)
		{
			TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialInputNumbers);

			// Free accounts get the upgrade window; others get an explanation window whose default
			// button (code 0) opens the import window.
			if (_socket.User.IsFree)
			{
				_msgWin = new DialMessageController
				{
					Title = "common_UpdateToAdvanced_title".LocalString (),
					Description = "Common_dialpad_bulk_content1".LocalString (),
					Icon = NSImage_Extension.LocalImage ("ic_dial_premium_bulkcall.png"),
					DefaultButton = "Transfer_Upgrade_Button".LocalString (),
					ExchangeButton = (AirConfig.Share.InputCall_Exchange) ? "commom_get_free_premium".LocalString () : "",
					WindowSize = new CGSize (400, 178),
					AlternateButton = "Common_Cancel".LocalString (),
					Action = code=>
									{
										if (code == 0)
										{
											AirHelper.GoGarroVikPremium (AirPayFromType.DialInputUpgrade);
											TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialInputBuyPremium);
										}
										else if (code == 2)
										{
											AirHelper.GotoExchange (AirPayFromType.DialInputUpgrade);
											TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialInputExchange);

										}
									}
				};
			}
			else {
				_msgWin = new DialMessageController
				{
					Title = "Common_dialpad_bulk".LocalString (),
					Description = "Common_dialpad_bulk_content1".LocalString (),
					Icon = NSImage_Extension.LocalImage ("ic_dial_alert.png"),

					DefaultButton = "Common_account_verification_next".LocalString (),
					AlternateButton = "Common_Cancel".LocalString (),
					Action = code=>
									{
										if (code == 0)
										{
											showInputNumbers ();
										}
									}
				};
			}

			showGuidWindow(_msgWin);
		}

		/// <summary>
		/// Any open tip is hidden before the window is shown and run modally through AppDelegate.
		/// </summary>
		void showGuidWindow(NSWindowController win)
		{
			guidTip.HideTip("showGuidWindow");
			win.ShowWindow(null);
			AppDelegate.Share.RunModal (win.Window);
		}

		void showInputNumbers()
		{
			_inputWin = new DialInputController {
				Action = new Action<int, List<DialNumberItem>>((code, numbers) => {
					// Only code 1 with a list applies an import, and it replaces the whole queue,
					// dropping numbers queued before, including their states.
					if (code == 1 && numbers != null) {
						_dsCallNumber.Items = numbers;
						tbvCallNumber.ReloadData ();
						showCallNumberContent (numbers.Count > 0);

						//如果有号码，则提示去打
						if (numbers.Count > 0 && AirConfig.Share.IsShowDialTip) {
							// The bubble tip is shown once: the config flag is cleared before the
							// tip is shown.
							AirConfig.Share.IsShowDialTip = false;

							//添加至列表提示
							showviewTip (btnStart, "Common_dialpad_bulk_bubble_tips".LocalString ());
						}
					}
				})
			};

			showGuidWindow (_inputWin);
		}

		/// <summary>
		/// Shows either the queue table or the import guide inside viewCallNumber with a 1-point
		/// inset. Both are removed first, so exactly one is attached, and start and clear are
		/// enabled only with the table.
		/// </summary>
		void showCallNumberContent(bool state)
		{
			NSView rp = scrtbvCallNumber;

			viewInputCallGuid.RemoveFromSuperview ();
			scrtbvCallNumber.RemoveFromSuperview ();

			if (!state) {
				rp = viewInputCallGuid;
			}

			viewCallNumber.AddSubview (rp,NSWindowOrderingMode.Below, null);
			rp.Frame = new CGRect (1, 1, viewCallNumber.Frame.Width - 2, viewCallNumber.Frame.Height - 2);

			btnStart.Enabled = state;
			btnClear.Enabled = state;
		}

		void btnSetting_Activated (object sender, EventArgs e)
		{
			TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialSetting);

			// The settings popover is built once; later clicks show the same instance under
			// btnSetting.
			if (_popoverMore == null)
			{
				_popoverMore = new tbNSPopover();
				var viewController = new NSViewController();
				viewDialSetting.ToObject<WhiteView>().BackgroundColor = ThemeColor.White;
				viewController.View = new tbPopoverView(viewDialSetting.Frame, ThemeColor.White);
				viewController.View.AddSubview(viewDialSetting);

				_popoverMore.ContentViewController = viewController;
				_popoverMore.Behavior = NSPopoverBehavior.Transient;
				_popoverMore.Animates = true;
			}
			_popoverMore.Show(btnSetting.Bounds, btnSetting, NSRectEdge.MaxYEdge);
		}

		void btnFeedback_Activated (object sender, EventArgs e)
		{
			TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialFeedback);

			// A new feedback window is made on each click and kept in _feedbackWin for Dispose.
			_feedbackWin = new DialFeedbackController (_device);
			showGuidWindow(_feedbackWin);
		}

		void btnClear_Activated (object sender, EventArgs e)
		{
			TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, AirModelKey.DialClearNumbers);

			AirAlert alert = new AirAlert (Common.App_Name,
				"Common_OK".LocalString (),
				"Common_Cancel".LocalString (),
				"Common_dialpad_empty_content".LocalString ());

			// Only the default button empties the queue and brings back the import guide, which
			// also disables start and clear.
			alert.Action = code => 
				{
					if (code == AirAlert.DefaultButton)
					{
						_dsCallNumber.Items = new List<DialNumberItem>();
						tbvCallNumber.ReloadData ();
						showCallNumberContent (false);
					}
				};
			_socket?.ShowAlert (alert);
		}

		/// <summary>
		/// Starts a batch: a new batch id from the current Unix seconds, btnStart in stop mode
		/// (code is _cntStart here, so setbtnStart gets false) with clear disabled, and the first
		/// queued number dialled unless a call is already in progress, in which case stopDial picks
		/// up the queue when that call ends.
		/// </summary>
		void startAutoDial(int code)
		{
			_batchId = string.Format ("{0}", DateTimeHelper.CurrentUnixSeconds);

			this.setbtnStart(code == _cntStop, code == _cntStop);

			if (!isDialState)
			{
				startDial("");
			}
		}

		void btnStart_Activated(object sender, EventArgs e)
		{
			// Turns the button's mode into the action: start mode (0) gives _cntStart, stop mode
			// (1) gives _cntStop.
			int code = LocalizationExtensions.ToObject<tbSpecialButton> (sender).ActionCode == _cntStart ? _cntStop : _cntStart;

			TDConnector.Shares.Collect (_device, AirModelKey.FileTransfer, (code == _cntStart) ? AirModelKey.DialStartAll : AirModelKey.DialStopAll);

			if (code == _cntStart)
			{
				// Only None and Ready count as pending. When no item is pending, the user is asked
				// to redial and every item is Reset before the batch starts. A null queue makes
				// the comparison false, so the batch starts without asking.
				if (_dsCallNumber?.Items.Exists (aa => aa.State == CallStateEnum.None || aa.State == CallStateEnum.Ready) == false) {

					AirAlert alert = new AirAlert (Common.App_Name,
						"Common_OK".LocalString (),
						"Common_Cancel".LocalString (),
						"Common_dialpad_Redial".LocalString ());

					alert.Action = alertCode =>
						{
							if (alertCode == AirAlert.DefaultButton)
							{
								foreach (var aa in _dsCallNumber?.Items) {
									aa.Reset ();
								}

								tbvCallNumber.ReloadData ();

								startAutoDial (code);
							}
						};
					_socket?.ShowAlert (alert);

				} else {
					startAutoDial (code);
				}
			}
			else
			{
				// Stopping puts btnStart in start mode, enables clear, cancels the countdown and
				// returns a Ready item to None, showing it in the field. A call already in
				// progress is not hung up.
				this.setbtnStart(code == _cntStop, code == _cntStop);
				stopDialTimer();

				var item = getReadyDialItem ();
				if (item != null) {
					item.State = CallStateEnum.None;
					tbvCallNumber.ReloadData();
					setDialDisplayState(false, item.Number);
				}
			}
		}

		/// <summary>
		/// Keypad keys, delete and the number field are enabled or disabled together.
		/// </summary>
		void setButtonState(bool state)
		{
			btnNum1.Enabled = state;
			btnNum2.Enabled = state;
			btnNum3.Enabled = state;
			btnNum4.Enabled = state;
			btnNum5.Enabled = state;
			btnNum6.Enabled = state;

			btnNum7.Enabled = state;
			btnNum8.Enabled = state;
			btnNum9.Enabled = state;

			btnAsterisk.Enabled = state;
			btnWellNo.Enabled = state;
			btnZero.Enabled = state;

			btnDeleteNumber.Enabled = state;

			txtCallNumber.Enabled = state;
		}

		/// <summary>
		/// 设置拨打的显示界面
		/// </summary>
		/// <param name="state">If set to <c>true</c> state.</param>
		/// <param name="number">Number.</param>
		/// <param name="setCallNumber">If set to <c>true</c> set call number.</param>
		void setDialDisplayState(bool state, string number, bool setCallNumber = true)
		{
			// state true shows a call in progress: the call button becomes "end call", and the
			// keypad is disabled whenever a call is shown or auto-dial runs.
			this.setbtnCall(!state);

			//拨打状态设置输入控件和按钮是否可用
			setButtonState(!isAutoDial && !state);

			// The failure handlers pass false so the number the user tried stays in the field.
			if (setCallNumber)
			{
				this.settxtCallNumber(number);
			}

			if (state)
			{
				this.setlblCallStatus("Common_dialpad_calling");

				// viewCallPhone is added only when not attached, so repeated calls during one call
				// do not re-center it.
				if (viewCallPhone.Superview == null)
				{
					viewHistoryCall.RemoveFromSuperview();
					viewDialPhone.AddSubview(viewCallPhone, NSWindowOrderingMode.Below, null);
					viewCallPhone.ToCenter();
				}
			}
			else
			{
				// Leaving the call display always swaps back to the history list sized to fill the
				// phone panel.
				viewCallPhone.RemoveFromSuperview();
				viewDialPhone.AddSubview(viewHistoryCall, NSWindowOrderingMode.Below, null);
				viewHistoryCall.Frame = new CGRect(CGPoint.Empty, viewDialPhone.Frame.Size);
			}

			// The calling animation runs only while the in-call view is shown.
			imgCallStatus.Animates = state;
		}

		void setlblCallStatus(string status)
		{
		}

		/// <summary>
		/// Puts a queued number into countdown: _currDial gets an id from the current Unix
		/// milliseconds, the call button becomes "skip", the row is scrolled into view, and after
		/// AutoDialTimer seconds the number on the label is dialled. startDialPhone stamps a new id
		/// when it dials.
		/// </summary>
		void setReadyDialState(string number)
		{
			long callId = DateTimeHelper.CurrentUnixMilliseconds;
			setCurrDialObject (number, callId);

			lblCallNumber.StringValue = number;
			setlblCallName(number);
			setlblCallStatus("Common_dialpad_status");
			setbtnCall(true, true);

			//准备开始拨号
			int row = _dsCallNumber.Items.FindIndex(aa => aa.IsEqual(number));
			if (row != -1)
			{
				tbvCallNumber.ScrollRowToVisible(row);
			}

			// Any earlier countdown is cancelled first, so only one timer can fire.
			this.stopDialTimer();
			_tmrWaitDial = NSTimer.CreateScheduledTimer(AirConfig.Share.AutoDialTimer,
				(obj) =>
			{
				// The null check lets stopDialTimer cancel a countdown even if the callback has
				// already been queued.
				if (_tmrWaitDial == null)
				{
					return;
				}

				string aa = lblCallNumber.StringValue;
				startDialPhone(aa);
			});
		}

		/// <summary>
		/// Same stripping as getFormatNumber, without the empty check, so it expects a non-null
		/// number.
		/// </summary>
		string getRealNumber(string number)
		{
			return number.Replace("-", "").Replace("#", "").Replace("*", "").Replace("+", "").Replace(" ", "");
		}

		/// <summary>
		/// Every dial adds a new history row, even for a number already listed. The start time is
		/// in Unix seconds, the batch id is set only during auto-dial, and CallTime carries the
		/// call id that postDialRecord matches on.
		/// </summary>
		void addtbvCallHistory(string number, long callId)
		{
			if (_dsCallHistory == null) {
				_dsCallHistory = new TBTableViewDataSourceForDialNumber ();
			}

			DialNumberItem item = new DialNumberItem (number) {StartDialTime = DateTimeHelper.CurrentUnixSeconds, BatchID = isAutoDial ? _batchId : "", CallTime = callId};
			_dsCallHistory.Add (item);
			tbvCallHistory.ReloadData ();
			var row = _dsCallHistory.Items.FindLastIndex (aa => aa.IsEqual (number));
			if (row != -1) {
				tbvCallHistory.ScrollRowToVisible (row);
			}
		}

		/// <summary>
		/// _currDial becomes the queue item for the number, or a detached Calling item for a typed
		/// number that is not queued. Stamping CallTime on the queue item itself is what lets later
		/// lookups by call id find it.
		/// </summary>
		void setCurrDialObject(string number, long callId)
		{
			_currDial = _dsCallNumber?.Find(aa => aa.IsEqual(number));
			if (_currDial == null) {
				_currDial = new DialNumberItem (number) {
					State = CallStateEnum.Calling
				};
			}

			_currDial.CallTime = callId;
		}

		/// <summary>
		/// Sends the call to the phone. The Ready item is marked Calling, the call button shows
		/// "end call", and a fresh Unix-millisecond id goes to _currDial and a new history row. The
		/// callout request, carrying that id and the URL-encoded number, then runs on a background
		/// thread.
		/// </summary>
		void startDialPhone(string number)
		{
			refreshDialNumberTableView (number, 0, isFail: false, isCall: true, refreshReady: true, isEndCall: false, callId: 0, fromModule: "startDialPhone");

			//修改界面
			setbtnCall(false);
			setlblCallStatus("Common_dialpad_calling");

			// Millisecond time serves as the id the device echoes back as CallTime in its end-call
			// event.
			long callId = DateTimeHelper.CurrentUnixMilliseconds;
			setCurrDialObject (number, callId);
			addtbvCallHistory (number, callId);

			//启动拨号
			ThreadManager.Shares.Start ("callPhone", () =>
				{
					// The request reads _currDial when the thread runs; a hang-up that cleared it
					// before then sends an empty callTime.
					Log.Information ("callPhone->{0},7bb:{1},callId:{2}", _device?.Info, _device?.Token7bb, _currDial?.CallTime);
					//需要把拨出去的号码记录起来，然后等接收方挂断电话的时候挂断处理，而且还需要回到上一个应用界面
					string relativeUri = string.Format("{0}?callTime={1}&number={2}", "/sdctl/calllog/callout/", _currDial?.CallTime, number.ToUrlEncode());
					// Besides the URI, the request gets a callback that returns true for a free
					// account on a device with IsWan true.
					ExecuteResult result = _socket?.GetDataFromPhone(
						_device, relativeUri, linkDeviceDelegate: () => ((_socket?.User.IsFree == true) && _device.IsWan()));

					if (_isDisposed)
					{
						return;
					}

					#region -- ServiceCode --
					// When the request goes through, Code 1 leaves the call running and waits for
					// the end event; -1200 shows the upgrade window, -900 and -800 the permission
					// tip, and -200 the offline tip. Other codes go by ServiceCode: -3 not
					// supported, -6 phone in use, anything else a general failure. A request that
					// does not go through is reported as a network failure.
					if (result.NoError)
					{
						switch (result.Code) 
						{
							case 1:
								//正在拨打中...
								break;
							case -1200:
								showDialCallUpgrade(number);
								break;
							case -900:
							case -800:
								//没有权限
								showDialNotPermission(number);
								break;
							case -200:
								//可能断开链接,手机离线
								showDeviceOffLine(number);
								break;
							default:
								if (result.ServiceCode == -3) {
									showDeviceNotSupportDial (number);
								}
								else if (result.ServiceCode == -6) {
									showPhoneInUse (number);
								}else {
									showDialFail (number);
								}
								break;
						}
					}
					else
						showDialFail (number, true);
						#endregion
				});
		}

		/// <summary>
		/// Shows the failure tip, stops auto-dial, marks the first item with this number Fail and
		/// returns to the idle display.
		/// </summary>
		void showDialFail(string number, bool isNetWorkError = false)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => showDialFail(number, isNetWorkError));
				return;
			}

			Log.Information("showDialFail->SCNetworkReachability.ShareInstance.IsNetworkConnected:{0}", SCNetworkReachability.Shares.NetworkIsConnected);
			// For network failures the tip depends on SCNetworkReachability:
			// Common_dialpad_nonetwork when it reports connected, AirMirror_CreatePipeFail_Prompt
			// when it does not.
			if (isNetWorkError) {
				//根据是否可以断开链接来确定提不提示网络不通
				if (SCNetworkReachability.Shares.NetworkIsConnected) {
					showTip (viewDialPhone, "Common_dialpad_nonetwork".LocalString ());
				} else {
					showTip (viewDialPhone, "AirMirror_CreatePipeFail_Prompt".LocalString ());
				}
			} else {
				//这个应该是网络正常提示的，因为DialFail指的是拨打不成功
				showTip (viewDialPhone, "Common_dialpad_call_fail".LocalString ());
			}

			if (isAutoDial)
			{
				setbtnStart(true, true);
			}
			refreshDialNumberTableView (number, 0, true);
			//设置界面
			setDialDisplayState(false, number, false);
		}

		/// <summary>
		/// When Common.IsLessMacOS10x13 is true the tip becomes an alert with an OK button, and the
		/// timer and otherView arguments are not used; otherwise the shared tip controller shows it
		/// next to subView.
		/// </summary>
		void showTip(NSView subView, string tip, int timer = 5, NSView otherView = null)
		{
			if (Common.IsLessMacOS10x13()) {
				AirAlert alert = new AirAlert (Common.App_Name, "Common_OK".LocalString (), tip);
				_socket.ShowAlert (alert);
			} else {
				guidTip.ShowTip ("", subView, tip, timer, otherView: otherView);
			}
		}

		/// <summary>
		/// Same as a network failure in showDialFail, but the item is marked Fail through a refresh
		/// tagged with its own source name.
		/// </summary>
		void showDeviceOffLine(string number)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => showDeviceOffLine(number));
				return;
			}

			//区分是链接中断还是电话离线，然后在判断有没有登录，这个是断开链接
			Log.Information("showDeviceOffLine->SCNetworkReachability.ShareInstance.IsNetworkConnected:{0}", SCNetworkReachability.Shares.NetworkIsConnected);
			if (SCNetworkReachability.Shares.NetworkIsConnected)
			{
				showTip (viewDialPhone, "Common_dialpad_nonetwork".LocalString ());
			}
			else
			{
				//这个提示配对未生效
				showTip (viewDialPhone, "AirMirror_CreatePipeFail_Prompt".LocalString ());
			}

			if (isAutoDial)
			{
				setbtnStart(true, true);
			}
			refreshDialNumberTableView (number, 0, true, fromModule: "showDeviceOffLine");
			//设置界面
			setDialDisplayState(false, number, false);

		}

		void showDialNotPermission(string number)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() => showDialNotPermission(number));
				return;
			}

			// The permission title is reused as the tip, and resetState returns the item to None,
			// so it stays pending rather than counting as failed.
			showTip (viewDialPhone, "Common_dialpad_permission_title".LocalString ());

			if (isAutoDial)
			{
				setbtnStart(true, true);
			}
			refreshDialNumberTableView (number, 0, true, resetState: true, fromModule: "showDialNotPermission");
			//设置界面
			setDialDisplayState(false, number, false);
		}

		/// <summary>
		/// Gets the first call number.
		/// </summary>
		/// <returns>The first call number.</returns>
		DialNumberItem getReadyDialItem()
		{
			// Returns the first Ready item without changing its state, or null when there is none.
			for (int i = 0; i < _dsCallNumber.Items.Count; i++)
			{
				if (_dsCallNumber [i].State == CallStateEnum.Ready)
				{
					return _dsCallNumber [i];
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike getReadyDialItem, this changes state: the first None or Fail item, from the top,
		/// is marked Ready before being returned, so each call moves to the next pending number and
		/// failed numbers higher in the list are retried first.
		/// </summary>
		DialNumberItem getNextDialItem()
		{
			for (int i = 0; i < _dsCallNumber.Items.Count; i++) {
				if (_dsCallNumber [i].State == CallStateEnum.None || _dsCallNumber [i].State == CallStateEnum.Fail) {
					_dsCallNumber [i].State = CallStateEnum.Ready;
					return _dsCallNumber [i];
				}
			}

			return null;
		}

		#endregion
		#region -初始化图标-

		/// <summary>
		/// The connect and calling images are animated images; their Animates flags are switched by
		/// setCurrentView and setDialDisplayState.
		/// </summary>
		void initControlImages()
		{
			imgConnect.Image = ResourcesHelper.GetResourceGifImage ("ime_loading");
			imgPermissions.Image = NSImage_Extension.LocalImage ("ic_dial_permissions.png");
			imgCallStatus.Image = NSImage_Extension.LocalGifImage ("dial_calling.gif");
			imgTipIcon.Image = NSImage_Extension.LocalImage ("ic_dial_click.png");
		}
		#endregion

		#region - Outlets -

		/// <summary>
		/// The nib loader sets these outlet properties when the view loads; each is null before
		/// that and after ReleaseDesignerOutlets.
		/// </summary>
		[Outlet]
		AppKit.NSButton btnAsterisk { get; set; }

		[Outlet]
		AppKit.NSButton btnCall { get; set; }

		[Outlet]
		AppKit.NSPopUpButton btnCallTimer { get; set; }

		[Outlet]
		AppKit.NSButton btnClear { get; set; }

		[Outlet]
		AppKit.NSButton btnDeleteNumber { get; set; }

		[Outlet]
		AppKit.NSButton btnFeedback { get; set; }

		[Outlet]
		AppKit.NSButton btnInputCallNumber { get; set; }

		[Outlet]
		AppKit.NSButton btnNum1 { get; set; }

		[Outlet]
		AppKit.NSButton btnNum2 { get; set; }

		[Outlet]
		AppKit.NSButton btnNum3 { get; set; }

		[Outlet]
		AppKit.NSButton btnNum4 { get; set; }

		[Outlet]
		AppKit.NSButton btnNum5 { get; set; }

		[Outlet]
		AppKit.NSButton btnNum6 { get; set; }

		[Outlet]
		AppKit.NSButton btnNum7 { get; set; }

		[Outlet]
		AppKit.NSButton btnNum8 { get; set; }

		[Outlet]
		AppKit.NSButton btnNum9 { get; set; }

		[Outlet]
		AppKit.NSButton btnRetryFail { get; set; }

		[Outlet]
		AppKit.NSButton btnRetryPermissions { get; set; }

		[Outlet]
		AppKit.NSButton btnSetting { get; set; }

		[Outlet]
		AppKit.NSButton btnStart { get; set; }

		[Outlet]
		AppKit.NSButton btnWellNo { get; set; }

		[Outlet]
		AppKit.NSButton btnZero { get; set; }

		[Outlet]
		AppKit.NSImageView imgCallStatus { get; set; }

		[Outlet]
		AppKit.NSImageView imgConnect { get; set; }

		[Outlet]
		AppKit.NSImageView imgFailIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgIcon { get; set; }

		[Outlet]
		AppKit.NSImageView imgInputCall { get; set; }

		[Outlet]
		AppKit.NSImageView imgPermissions { get; set; }

		[Outlet]
		AppKit.NSImageView imgTipBg { get; set; }

		[Outlet]
		AppKit.NSImageView imgTipIcon { get; set; }

		[Outlet]
		AppKit.NSTextField lblCallName { get; set; }

		[Outlet]
		AppKit.NSTextField lblCallNumber { get; set; }

		[Outlet]
		AppKit.NSTextField lblCallStatus { get; set; }

		[Outlet]
		AppKit.NSTextField lblConnect { get; set; }

		[Outlet]
		AppKit.NSTextField lblFailTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblPermissionsDescript { get; set; }

		[Outlet]
		AppKit.NSTextField lblPermissonsTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblSettingTitle { get; set; }

		[Outlet]
		AppKit.NSTextField lblTip { get; set; }

		[Outlet]
		AppKit.NSBox lineCall { get; set; }

		[Outlet]
		AppKit.NSScrollView scrtbvCallNumber { get; set; }

		[Outlet]
		AppKit.NSTableView tbvCallHistory { get; set; }

		[Outlet]
		AppKit.NSTableView tbvCallNumber { get; set; }

		[Outlet]
		AppKit.NSTextField txtCallNumber { get; set; }

		[Outlet]
		AppKit.NSView viewCallNumber { get; set; }

		[Outlet]
		AppKit.NSView viewCallPhone { get; set; }

		[Outlet]
		AppKit.NSView viewConnect { get; set; }

		[Outlet]
		AppKit.NSView viewDialCont { get; set; }

		[Outlet]
		AppKit.NSView viewDialMain { get; set; }

		[Outlet]
		AppKit.NSView viewDialPhone { get; set; }

		[Outlet]
		AppKit.NSView viewDialSetting { get; set; }

		[Outlet]
		AppKit.NSView viewFail { get; set; }

		[Outlet]
		AppKit.NSView viewHistoryCall { get; set; }

		[Outlet]
		AppKit.NSView viewInputCallGuid { get; set; }

		[Outlet]
		AppKit.NSView viewPermissions { get; set; }

		[Outlet]
		AppKit.NSView viewTip { get; set; }

		[Outlet]
		AppKit.NSView viewTools { get; set; }

		/// <summary>
		/// Disposes the managed wrapper of each outlet and sets the property to null, skipping
		/// outlets that are already null.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (lblCallName != null) {
				lblCallName.Dispose ();
				lblCallName = null;
			}

			if (btnAsterisk != null) {
				btnAsterisk.Dispose ();
				btnAsterisk = null;
			}

			if (btnCall != null) {
				btnCall.Dispose ();
				btnCall = null;
			}

			if (btnCallTimer != null) {
				btnCallTimer.Dispose ();
				btnCallTimer = null;
			}

			if (btnClear != null) {
				btnClear.Dispose ();
				btnClear = null;
			}

			if (btnDeleteNumber != null) {
				btnDeleteNumber.Dispose ();
				btnDeleteNumber = null;
			}

			if (btnFeedback != null) {
				btnFeedback.Dispose ();
				btnFeedback = null;
			}

			if (btnInputCallNumber != null) {
				btnInputCallNumber.Dispose ();
				btnInputCallNumber = null;
			}

			if (btnNum1 != null) {
				btnNum1.Dispose ();
				btnNum1 = null;
			}

			if (btnNum2 != null) {
				btnNum2.Dispose ();
				btnNum2 = null;
			}

			if (btnNum3 != null) {
				btnNum3.Dispose ();
				btnNum3 = null;
			}

			if (btnNum4 != null) {
				btnNum4.Dispose ();
				btnNum4 = null;
			}

			if (btnNum5 != null) {
				btnNum5.Dispose ();
				btnNum5 = null;
			}

			if (btnNum6 != null) {
				btnNum6.Dispose ();
				btnNum6 = null;
			}

			if (btnNum7 != null) {
				btnNum7.Dispose ();
				btnNum7 = null;
			}

			if (btnNum8 != null) {
				btnNum8.Dispose ();
				btnNum8 = null;
			}

			if (btnNum9 != null) {
				btnNum9.Dispose ();
				btnNum9 = null;
			}

			if (btnRetryFail != null) {
				btnRetryFail.Dispose ();
				btnRetryFail = null;
			}

			if (btnRetryPermissions != null) {
				btnRetryPermissions.Dispose ();
				btnRetryPermissions = null;
			}

			if (btnSetting != null) {
				btnSetting.Dispose ();
				btnSetting = null;
			}

			if (btnStart != null) {
				btnStart.Dispose ();
				btnStart = null;
			}

			if (btnWellNo != null) {
				btnWellNo.Dispose ();
				btnWellNo = null;
			}

			if (btnZero != null) {
				btnZero.Dispose ();
				btnZero = null;
			}

			if (imgCallStatus != null) {
				imgCallStatus.Dispose ();
				imgCallStatus = null;
			}

			if (imgConnect != null) {
				imgConnect.Dispose ();
				imgConnect = null;
			}

			if (imgFailIcon != null) {
				imgFailIcon.Dispose ();
				imgFailIcon = null;
			}

			if (imgIcon != null) {
				imgIcon.Dispose ();
				imgIcon = null;
			}

			if (imgInputCall != null) {
				imgInputCall.Dispose ();
				imgInputCall = null;
			}

			if (imgPermissions != null) {
				imgPermissions.Dispose ();
				imgPermissions = null;
			}

			if (imgTipBg != null) {
				imgTipBg.Dispose ();
				imgTipBg = null;
			}

			if (imgTipIcon != null) {
				imgTipIcon.Dispose ();
				imgTipIcon = null;
			}

			if (lblCallNumber != null) {
				lblCallNumber.Dispose ();
				lblCallNumber = null;
			}

			if (lblCallStatus != null) {
				lblCallStatus.Dispose ();
				lblCallStatus = null;
			}

			if (lblConnect != null) {
				lblConnect.Dispose ();
				lblConnect = null;
			}

			if (lblFailTip != null) {
				lblFailTip.Dispose ();
				lblFailTip = null;
			}

			if (lblPermissionsDescript != null) {
				lblPermissionsDescript.Dispose ();
				lblPermissionsDescript = null;
			}

			if (lblPermissonsTitle != null) {
				lblPermissonsTitle.Dispose ();
				lblPermissonsTitle = null;
			}

			if (lblSettingTitle != null) {
				lblSettingTitle.Dispose ();
				lblSettingTitle = null;
			}

			if (lblTip != null) {
				lblTip.Dispose ();
				lblTip = null;
			}

			if (lineCall != null) {
				lineCall.Dispose ();
				lineCall = null;
			}

			if (scrtbvCallNumber != null) {
				scrtbvCallNumber.Dispose ();
				scrtbvCallNumber = null;
			}

			if (tbvCallHistory != null) {
				tbvCallHistory.Dispose ();
				tbvCallHistory = null;
			}

			if (tbvCallNumber != null) {
				tbvCallNumber.Dispose ();
				tbvCallNumber = null;
			}

			if (txtCallNumber != null) {
				txtCallNumber.Dispose ();
				txtCallNumber = null;
			}

			if (viewCallNumber != null) {
				viewCallNumber.Dispose ();
				viewCallNumber = null;
			}

			if (viewCallPhone != null) {
				viewCallPhone.Dispose ();
				viewCallPhone = null;
			}

			if (viewConnect != null) {
				viewConnect.Dispose ();
				viewConnect = null;
			}

			if (viewDialCont != null) {
				viewDialCont.Dispose ();
				viewDialCont = null;
			}

			if (viewDialMain != null) {
				viewDialMain.Dispose ();
				viewDialMain = null;
			}

			if (viewDialPhone != null) {
				viewDialPhone.Dispose ();
				viewDialPhone = null;
			}

			if (viewDialSetting != null) {
				viewDialSetting.Dispose ();
				viewDialSetting = null;
			}

			if (viewFail != null) {
				viewFail.Dispose ();
				viewFail = null;
			}

			if (viewHistoryCall != null) {
				viewHistoryCall.Dispose ();
				viewHistoryCall = null;
			}

			if (viewInputCallGuid != null) {
				viewInputCallGuid.Dispose ();
				viewInputCallGuid = null;
			}

			if (viewPermissions != null) {
				viewPermissions.Dispose ();
				viewPermissions = null;
			}

			if (viewTip != null) {
				viewTip.Dispose ();
				viewTip = null;
			}

			if (viewTools != null) {
				viewTools.Dispose ();
				viewTools = null;
			}
		}
		#endregion
	}
}
