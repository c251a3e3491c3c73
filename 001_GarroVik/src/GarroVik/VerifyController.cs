/*
 * A modal-style window that asks for the account password before a device is unbound. The
 * constructor stores the socket and device id. AwakeFromNib fills the labels, sizes the buttons
 * and the window, and attaches the button selectors in code. Pressing Done builds a JSON request,
 * encrypts it into the URL and sends it on a worker thread through postDataThread. The callback
 * reads "result": 1 sets ReturnValue and closes the window, while 0 and 2 show a prompt. Every UI
 * update made from that callback re-posts itself to the main thread.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using Newtonsoft.Json.Linq;

namespace GarroVik
{

	[Register ("VerifyController")]
	public class VerifyController : NSWindowController
	{
		string _deviceId = "";
		AirSocket _socket = null;


		#region Constructors

		// Called when created from unmanaged code
		public VerifyController (IntPtr handle) : base(handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public VerifyController (NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		// Call to load from the XIB/NIB file
		public VerifyController (AirSocket socket,string deviceid) : base("Verify")
		{
			_socket = socket;
			_deviceId = deviceid;
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		//strongly typed window accessor
		public new Verify Window {
			get {
				return (Verify)base.Window;
			}
		}

		/// <summary>
		/// Set to true only when the server answers "1"; nothing here resets it.
		/// </summary>
		public bool ReturnValue{set; get;}

		#region UI
		#region Outlets
		[Outlet]
		NSButton btnCancel { get; set; }

		[Outlet]
		NSButton btnDone { get; set; }

		[Outlet]
		NSTextField lblAcct { get; set; }

		[Outlet]
		NSTextField lblPrompt { get; set; }

		[Outlet]
		NSTextField lblTitle { get; set; }

		[Outlet]
		NSProgressIndicator syncProg { get; set; }

		[Outlet]
		NSSecureTextField txtPwd { get; set; }

		void ReleaseDesignerOutlets()
		{
			#pragma warning disable 0219
			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}
			if (btnDone != null) {
				btnDone.Dispose ();
				btnDone = null;
			}
			if (lblAcct != null) {
				lblAcct.Dispose ();
				lblAcct = null;
			}
			if (lblPrompt != null) {
				lblPrompt.Dispose ();
				lblPrompt = null;
			}
			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}
			if (txtPwd != null) {
				txtPwd.Dispose ();
				txtPwd = null;
			}
			if (syncProg != null) {
				syncProg.Dispose ();
				syncProg = null;
			}
		}
		#endregion

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			initControls();
			initControlActions ();
		}

		void initControls()
		{

			initControlTitles();

			using (var pool = new NSAutoreleasePool ()) {

				// Center window on screen
				this.Window.Center ();
				this.ShouldCascadeWindows = false;

				//Focus
				this.txtPwd.BecomeFirstResponder ();
				// Pressing Return in the password field triggers Done through the default button.
				this.Window.DefaultButtonCell = this.btnDone.Cell;

				resizeButtons ();

				// Done starts disabled and txtPwd_Activated enables it when there is text. This
				// needs txtPwd to be an ActionSecureTextField instance, or the cast throws.
				this.btnDone.Enabled = false;
				((ActionSecureTextField)txtPwd).Activated += txtPwd_Activated;
			}
		}



		private void txtPwd_Activated (object sender, tbNSEventArgs e)
		{
			if (e.EventType == EventTypeEnum.DidChange)
			{
				if (txtPwd.StringValue.IsNotEmpty())
				{
					btnDone.Enabled = true;
				} else {
					btnDone.Enabled = false;
				}
			}
		}

		void resizeButtons()
		{
			//右侧留有6px空隙
			var x = this.Window.Frame.Width -6;

			this.btnDone.SizeToFit ();
			if (btnDone.Frame.Width < 100) {
				btnDone.SetFrameSize (new CGSize (100, btnDone.Frame.Size.Height));
			}
			btnDone.SetFrameOrigin (new CGPoint (x - btnDone.Frame.Width, btnDone.Frame.Y).ToInt());

			this.btnCancel.SizeToFit ();
			if (btnCancel.Frame.Width < 100) {
				btnCancel.SetFrameSize (new CGSize (100, btnCancel.Frame.Size.Height).ToInt());
			}
			x = btnDone.Frame.Left - btnCancel.Frame.Width;
			btnCancel.SetFrameOrigin (new CGPoint (x, btnCancel.Frame.Y).ToInt());
		}

		void initControlTitles ()
		{
			using (var pool = new NSAutoreleasePool ()) {
				lblTitle.StringValue = "";
				lblAcct.StringValue = "";

				btnDone.Title = ResourcesHelper.GetString ("Verify_Done_Button");
				btnCancel.Title = ResourcesHelper.GetString ("Common_Cancel");

				WinHelper.SetTextCellPlaceholder(txtPwd, ResourcesHelper.GetString("Main_Input_Password_Placeholder"));

				// The labels stay empty when the socket is invalid or the device id is unknown.
				if (this._socket.Invalid () == false) {
					lblAcct.StringValue = _socket.User.Account;
					var dev = _socket.User.GetDevice (_deviceId);
					if (dev != null) {
						lblTitle.StringValue = string.Format (ResourcesHelper.GetString ("Verify_Title"), dev.Name);
						var textSize = lblTitle.IntrinsicContentSize;
						var frame = this.Window.Frame;
						var textFrame = lblTitle.Frame;
						//line count = width of text/(width of textlabel /width of textsize)+1 (add one for the line below)
						//height = textsize.Height * linecount - textlabel.Height + extra space
						var height = ((textSize.Width / textFrame.Width) + 1) * textSize.Height - textFrame.Height + 5;

						Window.SetFrame (new CGRect (frame.X, frame.Y, frame.Width, frame.Height + height), true);
					}
				}
			}
		}

		/// <summary>
		/// 由于VerifyController是自动加载的，所以控件的Action不能设在xib上，只能由代码设置
		/// </summary>
		void initControlActions()
		{
			this.btnDone.Action = new ObjCRuntime.Selector ("btnDone_Action:");
			this.btnCancel.Action = new ObjCRuntime.Selector ("btnCancel_Action:");
		}

		[Export("btnCancel_Action:")]
		void btnCancel_Action(NSButton sender)
		{
			this.Window.Close ();
			return;
		}

		[Export("btnDone_Action:")]
		void btnDone_Action(NSButton sender)
		{
			// Nothing happens when the user has no device with this id.
			var dev = _socket.User.GetDevice (this._deviceId);
			if (dev == null) {
				return;
			}

			string pwd = this.txtPwd.StringValue;
			string strPostData = "";
			string url = AirSetting.UrlVerifyAccount;
			this.lblPrompt.Hidden = true;

			if (pwd.IsEmpty()) {
				this.txtPwd.BecomeFirstResponder ();
				return;
			}

			// Locking all inputs before the request prevents a second submission while one is in
			// flight.
			this.setbtnDoneTitle (ResourcesHelper.GetString ("Verify_Doing_Button"), false);
			JObject jsObj = new JObject ();
			//一键解绑
			jsObj.Add ("device_id", this._deviceId);
			jsObj.Add ("aid", _socket.User.AccountId);
			jsObj.Add ("pwd", pwd);
			jsObj.Add ("timestamp",DateTimeHelper.CurrentUnixSeconds);
			jsObj.Add ("device_type",AirHelper.Device_Type );
			jsObj.Add ("mail",_socket.User.Account);
			jsObj.Add ("unbind_device_type",(int)dev.DeviceType );
			// The compact JSON is encrypted with AirCommon.Get_New_Key and substituted into the
			// URL format, so the whole request is carried in the URL string.
			strPostData = jsObj.ToString (Newtonsoft.Json.Formatting.None); 
			strPostData = AirHelper.GetEncryptString (strPostData,AirCommon.Get_New_Key);
			url = string.Format (url,strPostData);
			// The callback runs on the worker thread, which is why each UI helper it calls
			// re-posts itself to the main thread.
			postDataThread (url, (s, e) => {
				if (s != null) {
					var rtnObj = s as JsonObject; 
					if (rtnObj.ContainsKey ("result")) {                    
						string strReturnValue = rtnObj ["result"].ToString ();
						// Any other result value shows no prompt and only restores the button.
						switch (strReturnValue) {
						case "0":
							//密码验证失败!
							this.setlblPromptStringValue (ResourcesHelper.GetString ("Verify_Pwd_Error"));
							break;
						case"1":
							//验证成功!
							this.ReturnValue = true;
							this.closeWindow (false);
							break;
						case "2":
							//网络无法连接
							this.setlblPromptStringValue (ResourcesHelper.GetString ("Verify_Network_Error"));
							break;
						}
					} else {
						//无法得到正确的响应
						this.setlblPromptStringValue (ResourcesHelper.GetString ("Verify_Network_Error"));
					
					}
				} 
				// This runs after every parsed response, including a success where the window is
				// already closing.
				this.setbtnDoneTitle (ResourcesHelper.GetString ("Verify_Done_Button"),true);
				} );
		}

		/// <summary>
		/// 关闭窗口并刷新设备列表
		/// </summary>
		void closeWindow(bool refreshDevice = false)
		{
			// Called from the worker thread, so it re-posts itself to the main thread before
			// touching AppKit. btnDone_Action passes false, so no device refresh happens there.
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					this.closeWindow (refreshDevice);
				});
				return;
			}
			if (refreshDevice) {
				this._socket.RefreshDevicesThread(null, true, true);
			}
			this.Window.Close ();
		}
		/// <summary>
		/// 改变验证按钮的标题
		/// </summary>
		void setbtnDoneTitle(string title,bool enabled)
		{
			
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					this.setbtnDoneTitle (title,enabled);
				});
				return;
			}

			// When enabled is false, the indicator is shown and spinning and the inputs are
			// locked; when true, it is stopped and hidden and the inputs are unlocked.
			if (!enabled)
				syncProg.StartAnimation(this);
			else
				syncProg.StopAnimation (this);
			
			syncProg.Hidden = enabled;
			this.btnDone.Title = title;

			// Button widths are recomputed because the new title may be longer or shorter.
			this.resizeButtons ();
			btnDone.Enabled = enabled;
			btnCancel.Enabled = enabled;
			txtPwd.Enabled = enabled;
		}

		void setlblPromptStringValue (string prompt)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					setlblPromptStringValue (prompt);
				});
				return;
			}
			this.lblPrompt.StringValue = prompt;
			// SizeToFit lets a longer message widen the label.
			this.lblPrompt.SizeToFit ();
			this.lblPrompt.Hidden = false;
		}

		/// <summary>
		/// 获取网页的内容，放在线程里面
		/// </summary>
		/// <param name="url">网址，包含提交的内容</param>
		/// <param name="callBack">获取成功之后的回调，EventArgs传JsonObject</param>
		void postDataThread(string url,EventHandler callBack)
		{
			ThreadManager.Shares.Add("vc.thsPostData"//Name
			                         ,false//是否循环
				,() =>
				{
					try
					{
						// A failed request or a null parse result becomes a synthesized
						// {"result":"2"}, so the callback gets a network-error answer instead of
						// null. An exception, by contrast, is only logged, and any callback not
						// yet reached is skipped.
						var result = WebHelper.Share.GetString (url);
						JsonObject rtnObj = null;
						if (result.NoError) {
							rtnObj = JsonParser.ParseString (result.ToString ());
						} else {
							Log.Information ("VerifyControoler.postDataThread -> Code={0},Message={1}", result.ReturnCode, result.Message);
						}
						if (rtnObj == null ) {
							JsonObject jo = new JsonObject ();
							jo.Add ("result", "2");
							rtnObj = jo;
						}
						if (callBack != null)
							callBack(rtnObj, new EventArgs ());
					}	catch(Exception ex)
					{
						Log.Warning(ex,"threadPostData");
					}
				});
		}
		#endregion
	}
}
