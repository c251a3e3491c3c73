using System;

using Foundation;
using AppKit;

namespace GarroVik
{

	/// <summary>
	/// Window controller for signing in: an account and a password, signed in through
	/// AirSocket.Login. It listens to the socket's login messages from the constructor until its
	/// window closes: success closes the window, a failure shows its text and opens the window.
	/// </summary>
	[Register ("LoginController")]
	public class LoginController : NSWindowController
	{
		AirSocket _socket = null;


		#region Constructors

		// Called when created from unmanaged code
		public LoginController (IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public LoginController (NSCoder coder) : base(coder)
		{
		}

		// Call to load from the XIB/NIB file
		public LoginController (AirSocket socket) : base("Login")
		{
			_socket = socket;
			_socket.CallBackForLogin += socket_LoginCallBack;
		}

		#endregion

		#region UI
		#region Outlets
		[Outlet]
		NSButton btnSignin { get; set; }

		[Outlet]
		NSTextField lblPrompt { get; set; }

		[Outlet]
		NSProgressIndicator syncProg { get; set; }

		[Outlet]
		NSTextField txtAcct { get; set; }

		[Outlet]
		NSSecureTextField txtPwd { get; set; }
		#endregion

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			initControls();
			initControlActions ();
		}

		void initControls()
		{
			btnSignin.Title = ResourcesHelper.GetString ("Main_Signin_Button");
			WinHelper.SetTextCellPlaceholder(txtAcct, ResourcesHelper.GetString("Main_Input_Account_Placeholder"));
			WinHelper.SetTextCellPlaceholder(txtPwd, ResourcesHelper.GetString("Main_Input_Password_Placeholder"));

			this.Window.Center ();
			this.Window.MakeFirstResponder (txtAcct);
			// Pressing Return fires Sign in.
			this.Window.DefaultButtonCell = this.btnSignin.Cell;
			this.Window.WillClose += (sender, e) => _socket.CallBackForLogin -= socket_LoginCallBack;
			setFormEnabled (true);
		}

		/// <summary>
		/// The actions are set in code, as VerifyController's are, so the selector strings must match
		/// the Export names below.
		/// </summary>
		void initControlActions()
		{
			this.btnSignin.Action = new ObjCRuntime.Selector ("btnSignin_Action:");
		}

		[Export("btnSignin_Action:")]
		void btnSignin_Action(NSButton sender)
		{
			this.lblPrompt.Hidden = true;
			// An empty field gets the focus, and nothing is sent.
			if (txtAcct.StringValue.IsEmpty ()) {
				this.Window.MakeFirstResponder (txtAcct);
				return;
			}
			if (txtPwd.StringValue.IsEmpty ()) {
				this.Window.MakeFirstResponder (txtPwd);
				return;
			}
			setFormEnabled (false);
			_socket.Login (txtAcct.StringValue, txtPwd.StringValue, false, false);
		}

		/// <summary>
		/// Signs in the saved account with its token, without the window; the window opens only if
		/// that fails.
		/// </summary>
		public void AutoLogin()
		{
			_socket.Login (AirConfig.Share.UserAccount, AirConfig.Share.AutoToken, true, false);
		}

		/// <summary>
		/// The login messages come from the login thread; each is handled on the main thread.
		/// </summary>
		void socket_LoginCallBack (object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => socket_LoginCallBack (sender, e));
				return;
			}
			if (e.Type == AirMsgType.UserLoginSuccess) {
				this.Window.Close ();
				return;
			}
			// Each failure message shows its own text.
			this.lblPrompt.StringValue = ResourcesHelper.GetString ("Main_" + e.Type);
			this.lblPrompt.Hidden = false;
			setFormEnabled (true);
			this.ShowWindow (this);
		}

		/// <summary>
		/// The spinner is shown and animated only while the form is disabled.
		/// </summary>
		void setFormEnabled(bool enabled)
		{
			if (!enabled)
				syncProg.StartAnimation(this);
			else
				syncProg.StopAnimation (this);
			syncProg.Hidden = enabled;

			btnSignin.Enabled = enabled;
			txtAcct.Enabled = enabled;
			txtPwd.Enabled = enabled;
		}
		#endregion
	}
}
