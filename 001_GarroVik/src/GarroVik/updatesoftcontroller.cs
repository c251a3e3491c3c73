/*
 * Drives the software-update window. It shows release text and a change log fetched in the
 * background. On confirmation it downloads the package, checks its hash, and offers to run an
 * install script and quit. The args constructor loads the UpdateSoft nib, then AwakeFromNib sets
 * titles, wires buttons and configures controls in that order. A shared task record and connection
 * field carry the download state. Closing the window cancels any live connection, sends a close
 * statistic unless later or ignore was chosen, and quits the app for forced updates.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using System.ComponentModel;
using Newtonsoft.Json;
using System.IO;
using SeldeVia;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	[Register ("UpdateSoftController")]
	public class UpdateSoftController : NSWindowController, ICWindow
	{
		public AirDevice CurrentDevice{ get; set; }

		/// <summary>
		/// Set only by the args constructor. Title, control, download and close logic all
		/// dereference it.
		/// </summary>
		private AirSoftUpdateArgs _updateArgs;
		/// <summary>
		/// Non-null while a download connection exists. The close handler cancels it and clears it.
		/// </summary>
		private NSUrlConnection _connection;
		/// <summary>
		/// Built in initControls from the package URL. The download, hash check, retry and install
		/// steps all use its FilePath.
		/// </summary>
		private TaskInfo _taskInfo;
		/// <summary>
		/// Set when the user picks later or ignore, so windowWillCloseEvent skips its own close
		/// statistic.
		/// </summary>
		private bool _IgnoreVersion;

		[Outlet]
		private NSButton btnCancel { get; set; }

		[Outlet]
		private NSButton btnIgnore { get; set; }

		[Outlet]
		private NSButton btnOK { get; set; }

		[Outlet]
		private NSButton btnUpdate { get; set; }

		[Outlet]
		private tbProgressbarImageView imgProgress { get; set; }

		[Outlet]
		private NSTextField lblForce { get; set; }

		[Outlet]
		private NSTextField lblTitle { get; set; }

		[Outlet]
		private NSTextField lblUpdate { get; set; }

		[Outlet]
		private NSTextField lblUpdateProcess { get; set; }

		[Outlet]
		private NSTextView txtLog { get; set; }

		[Outlet]
		private NSView viewBottom { get; set; }

		[Outlet]
		private NSView viewUpdateLog { get; set; }

		public UpdateSoftController(IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		[Export ("initWithCoder:")]
		public UpdateSoftController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		public UpdateSoftController():base("UpdateSoft")
		{
			Initialize ();
		}
		/// <summary>
		/// Stores the args and reports that the window was shown. The chained parameterless
		/// constructor names the UpdateSoft nib.
		/// </summary>
		public UpdateSoftController(AirSoftUpdateArgs args):this()
		{
			_updateArgs = args;
			AirDataCollector.Instance.SendUpdateStat(UpdateSoftStatEnum.ShowWin, AirSocket.Shares.User, string.Empty, "");

		}
		void Initialize ()
		{
		}

		/// <summary>
		/// Hides the base Window with a typed cast, which throws if the nib's window is not an
		/// UpdateSoft.
		/// </summary>
		new public UpdateSoft Window {
			get { return (UpdateSoft)base.Window; }
		}

		#region ICWindow

		/// <summary>
		/// These ICWindow members are no-ops or fixed values. View reads the window's content view.
		/// </summary>
		public void SendAction (string actionName, params object[] args)
		{
		}

		public NSWindowController WindowController {
			get { return null; }
		}

		public NSViewController ViewController {
			get { return null; }
		}

		public void Load (ICWindowEventArgs e)
		{
		}

		public void Active (ICWindowEventArgs e)
		{
		}

		public void AddOwner (ICWindowEventArgs e)
		{
		}

		public void Deactivate (ICWindowEventArgs e)
		{
		}

		public NSView View {
			get {
				return Window.ContentView;
			}
		}

		public string Url { get; set; }

		public string Identify {
			get {
				return "";
			}

		}

        public bool ShowPushFailedView
        {
            get { return false; }
        }

        #endregion

        public void Resize (ICWindowEventArgs e)
		{
		}

		public void WhenClose (ICWindowEventArgs e)
		{
		}

		public void Reload (ICWindowEventArgs e)
		{
		}

		/// <summary>
		/// Fills labels and button titles and styles the change-log view. It then lays out the
		/// buttons right to left from the log panel's right edge.
		/// </summary>
		public void InitControlTitles (ICWindowEventArgs e)
		{
			using (new NSAutoreleasePool ()) {
				lblTitle.StringValue = ResourcesHelper.GetString ("Update_Title2");
				lblUpdate.StringValue = string.Format (ResourcesHelper.GetString ("Update_Text"), _updateArgs.CurrentVersion);
				lblForce.StringValue = ResourcesHelper.GetString ("Update_Force_Text");
				btnOK.Title = ResourcesHelper.GetString ("Update_UpdateNow_Button");
				// For forced updates this button reads Close, because cancelling then quits the
				// app.
				btnCancel.Title = ResourcesHelper.GetString (_updateArgs.IsForce ? "Update_Close_Button" : "Update_Later_Button");
				btnIgnore.Title = ResourcesHelper.GetString ("Update_Ignore_Button");
				btnUpdate.Title = "Main_Update_Now".LocalString ();

				// Fixes each log line at exactly 16 points with no extra spacing.
				var style = NSParagraphStyle.DefaultParagraphStyle.MutableCopy () as NSMutableParagraphStyle;
				style.LineSpacing = 0f;
				style.MinimumLineHeight = 16f;
				style.MaximumLineHeight = 16f;

				txtLog.DefaultParagraphStyle = style;
				txtLog.SetLinkTextForeColor (ThemeColor.LinkUrlColor);
				var del = new TBTextViewDelegate (txtLog, true);
				// Clicking an attribute node whose key compares equal to "link" re-runs the
				// change-log fetch. Errors are logged, not thrown.
				del.CustomLinkAction += (s1, e1) => {
					try {
						if (((NSObject)s1).ToObject<AttributeNode> ().Key.Compare ("link")) {
							getUpdateLog ();
						}
					} catch (Exception ex) {
						Log.Warning (ex, "delegatetextview.CustomLinkAction");
					}
				};


				// The anchor is the log panel's right edge plus 6. For example, a panel at x=20
				// with width 400 gives 426, and OK's right edge lands there.
				nfloat xcenter = viewUpdateLog.Frame.Left + viewUpdateLog.Frame.Width + 6f;
				// Any button narrower than 110 points after SizeToFit is widened to 110.
				nfloat MinWidth = 110.0f;


				btnOK.SizeToFit ();
				if (btnOK.Frame.Width < MinWidth) {
					btnOK.SetFrameSize (new CGSize (MinWidth, btnOK.Frame.Size.Height).ToInt ());
				}
				btnOK.SetFrameOrigin (new CGPoint (xcenter - btnOK.Frame.Width, btnOK.Frame.Y).ToInt ());

				btnCancel.SizeToFit ();
				if (btnCancel.Frame.Width < MinWidth) {
					btnCancel.SetFrameSize (new CGSize (MinWidth, btnCancel.Frame.Size.Height).ToInt ());
				}
				// Cancel sits flush left of OK, and Ignore flush left of Cancel. Each position
				// depends on the previous button already being sized and placed.
				xcenter = btnOK.Frame.Left - btnCancel.Frame.Width;
				btnCancel.SetFrameOrigin (new CGPoint (xcenter, btnCancel.Frame.Y).ToInt ());

				btnIgnore.SizeToFit ();
				if (btnIgnore.Frame.Width < MinWidth) {
					btnIgnore.SetFrameSize (new CGSize (MinWidth, btnIgnore.Frame.Size.Height).ToInt ());
				}
				xcenter = btnCancel.Frame.Left - btnIgnore.Frame.Width;
				btnIgnore.SetFrameOrigin (new CGPoint (xcenter, btnIgnore.Frame.Y).ToInt ());

				btnUpdate.SizeToFit ();
				if (btnUpdate.Frame.Width < MinWidth) {
					btnUpdate.SetFrameSize (new CGSize (MinWidth, btnUpdate.Frame.Size.Height).ToInt ());
				}
				// btnUpdate takes OK's right-hand slot. It is revealed only after a verified
				// download, when the other buttons are hidden.
				xcenter = viewUpdateLog.Frame.Left + viewUpdateLog.Frame.Width + 6f;
				btnUpdate.SetFrameOrigin (new CGPoint (xcenter - btnUpdate.Frame.Width, btnUpdate.Frame.Y).ToInt ());
			}

		}

		/// <summary>
		/// InitControlTitles must run before initControls, because getUpdateLog's failure path
		/// needs the text-view delegate created there.
		/// </summary>
		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
			using (new NSAutoreleasePool ()) {
				InitControlTitles (ICWindowEventArgs.Empty);
				initControlActions ();
				initControls ();
			}
		}

		void initControlActions ()
		{
			this.btnOK.Activated += btnOK_Activated;
			this.btnCancel.Activated += btnCancel_Activated;
			this.btnIgnore.Activated += btnIgnore_Activated;
			this.btnUpdate.Activated += btnUpdate_Activated;
		}

		void initControls ()
		{
			try {
				Window.StandWindowButtonHide (NSWindowButton.MiniaturizeButton);
				Window.StandWindowButtonHide (NSWindowButton.ZoomButton);

				// The title bar is made transparent and the background draggable only from macOS
				// 10.10 onward.
				if (!Common.IsLessMacOS10x10 ()) {
					Window.TitlebarAppearsTransparent = true;
					Window.MovableByWindowBackground = true;
				}
				Window.DefaultButtonCell = btnOK.Cell;
				ShouldCascadeWindows = false;

				imgProgress.BackGroundColor = ThemeColor.Gainsboro;
				imgProgress.CornerValue = 4f;


				imgProgress.Hidden = true;

				// A forced update shows only the force text and hides the title, release text, log
				// panel and Ignore. Ignore also needs CanIgnore to be visible.
				lblTitle.Hidden = _updateArgs.IsForce;
				lblUpdate.Hidden = _updateArgs.IsForce;
				lblForce.Hidden = !_updateArgs.IsForce;

				viewUpdateLog.Hidden = _updateArgs.IsForce;
				btnIgnore.Hidden = _updateArgs.IsForce || !_updateArgs.CanIgnore;

				lblUpdateProcess.Hidden = true;

				lblUpdate.TextColor = ThemeColor.DarkGray;

				if (_updateArgs.IsForce) {
					// Shrinks the window by the hidden log panel's height plus 30. For example,
					// 400 high with a 200-point panel becomes 170.
					Window.SetFrame (new CGRect (Window.Frame.X, Window.Frame.Y, Window.Frame.Width, Window.Frame.Height - viewUpdateLog.Frame.Height - 30), true);
				}

				Window.WillClose += windowWillCloseEvent;
				resizeWindow ();

				((WhiteView)viewUpdateLog).DrawLineBorder = DrawLineBorder_Enum.All;
				((WhiteView)viewUpdateLog).LineColor = ThemeColor.LineColor;
				txtLog.Value = ResourcesHelper.GetString ("Update_ChangeLog_Loading");
				// The file name is the text after the URL's last slash, so a/b/c.zip gives c.zip.
				// With no slash, -1+1 is 0 and the whole URL is kept.
				var fileName = _updateArgs.FileUrl.Substring (_updateArgs.FileUrl.LastIndexOf ('/') + 1);
				var filepath = Path.Combine (Path.Combine (Folder.UpdateFolder), fileName);
				_taskInfo = new TaskInfo () {
					FilePath = filepath,
					FileName = fileName,
					IsDownload = true,
					Url = _updateArgs.FileUrl
				};
				getUpdateLog ();

			} catch (Exception ex) {
				Log.Warning (ex, "UpdateController.initControls.txtLog");
			}
		}

		/// <summary>
		/// Fetches the change log on a BackgroundWorker, then shows it, or a failure text, on the
		/// main thread.
		/// </summary>
		void getUpdateLog ()
		{
			var task = new BackgroundWorker ();
			task.DoWork += (sender, e) => {
				string response = string.Empty;
				// Makes up to three attempts. An error or an empty body moves on to the next try,
				// so three failures leave the result empty.
				for (int i = 0; i < 3; i++) {
					var data = WebHelper.Share.GetString (_updateArgs.UpdateLogUrl);
					if (data.NoError) {
						response = data.ToString ();
						if (string.IsNullOrEmpty (response)) {
							continue;
						}
						break;
					} else {
						Log.Information ("UpdateSoftController.initControls -> Code={0},Message={1}", data.ReturnCode, data.Message);
					}
				}
				e.Result = response;
			};
			task.RunWorkerCompleted += (sender, e) => {
				string log = "";
				try {
					// If the worker threw, reading Result throws. The empty catch leaves log
					// empty, which selects the failure text.
					log = (string)e.Result;
				} catch {
				}
				this.BeginInvokeOnMainThread (() => {
					if (string.IsNullOrEmpty (log)) {
						var strFail = ResourcesHelper.GetString ("Update_ChangeLog_Fail");
						var attributes = txtLog.CreateAttributes (strFail);
						// The failure text goes in as attribute nodes on the delegate set in
						// InitControlTitles, which is what the "link" click handler reads.
						txtLog.Delegate.ToObject<TBTextViewDelegate> ().AttributeNodes = attributes;
					} else {
						txtLog.Value = log + "\n";
					}
					// Scrolls back to the start of the text.
					txtLog.ScrollPoint (txtLog.Frame.Location);
				});
			};
			task.RunWorkerAsync ();
		}

		/// <summary>
		/// Centers this window over the main window when that controller exists. Otherwise the nib
		/// position stays.
		/// </summary>
		void resizeWindow ()
		{
			if (AppDelegate.Share.MWController != null) {
				var frame = AppDelegate.Share.MWController.MainWindow.Frame;
				// For example, a main window at x=100 and 800 wide, with this window 400 wide,
				// gives x = 100 + (800-400)/2 = 300.
				this.Window.SetFrameOrigin (new CGPoint (frame.X + (frame.Width - this.Window.Frame.Width) / 2, frame.Y + (frame.Height - this.Window.Frame.Height) / 2).ToInt ());
			}
		}

		/// <summary>
		/// Runs the bundled install.sh through bash with the downloaded package path, then quits
		/// the app.
		/// </summary>
		void btnUpdate_Activated (object sender, EventArgs e)
		{
			AirConfig.Share.AllowPromptVersion = "999";
			var script = ResourcesHelper.GetFile ("Script", "install.sh");
			var argument = _taskInfo.FilePath;
			AirHelper.DoTask ("/bin/bash", script, argument);
			AppDelegate.Share.ExitApp ();
		}

		/// <summary>
		/// Clears any stored ignored version. A forced update quits the app; otherwise the current
		/// time is saved as LastUpdateDateTime before closing.
		/// </summary>
		void btnCancel_Activated (object sender, EventArgs e)
		{
			try {
				AirConfig.Share.IgnoreVersion = 0;
				if (_updateArgs.IsForce) {
					AirDataCollector.Instance.SendUpdateStat(UpdateSoftStatEnum.UpdateWinClose, AirSocket.Shares.User, string.Empty, "");
					AppDelegate.Share.ExitApp ();
				} else {
					_IgnoreVersion = true;
					AirDataCollector.Instance.SendUpdateStat(UpdateSoftStatEnum.UpdateRemindMeLater, AirSocket.Shares.User, string.Empty, "");
					AirConfig.Share.LastUpdateDateTime = DateTime.Now.ToString ();
					Log.Information ("UpdateSoftController.btnCancel_Acivated -> LastUpdateDateTime: {0}", AirConfig.Share.LastUpdateDateTime);
					Window.CloseWindow ();
				}
			} catch (Exception x) {
				Log.Warning (x, "UpdateSoftController.btnCancel_Acivated");
			}
		}

		/// <summary>
		/// Stores this release's InnerVersion as the ignored version and closes without the generic
		/// close statistic.
		/// </summary>
		void btnIgnore_Activated (object sender, EventArgs e)
		{
			_IgnoreVersion = true;
			AirDataCollector.Instance.SendUpdateStat(UpdateSoftStatEnum.UpdateIgnore, AirSocket.Shares.User, string.Empty, "");
			AirConfig.Share.IgnoreVersion = _updateArgs.InnerVersion;
			Window.CloseWindow ();
		}

		/// <summary>
		/// Runs on every close path, including CloseWindow calls from the buttons and the failure
		/// sheet.
		/// </summary>
		void windowWillCloseEvent (object sender, EventArgs e)
		{
			if (_connection != null) {
				_taskInfo.Status = TaskStatusEnum.Cancel;
				_connection.Cancel ();
				_connection = null;
			}
			if (!_IgnoreVersion) {
				AirDataCollector.Instance.SendUpdateStat(UpdateSoftStatEnum.UpdateWinClose, AirSocket.Shares.User, string.Empty, "");
			}
			if (_updateArgs.IsForce) {
				AppDelegate.Share.ExitApp ();
			}
		}

		/// <summary>
		/// A non-empty NavigateUrl only opens that page and closes. Otherwise the buttons give way
		/// to a progress bar and the package downloads into _taskInfo.
		/// </summary>
		void btnOK_Activated (object sender, EventArgs e)
		{
			try {
				AirDataCollector.Instance.SendUpdateStat(UpdateSoftStatEnum.UpdateNow, AirSocket.Shares.User, string.Empty, "");
				AirConfig.Share.IgnoreVersion = 0;

				if (_updateArgs.NavigateUrl.IsNotEmpty ()) {
					AirHelper.OpenUrl (_updateArgs.NavigateUrl, false);
					Close ();
					return;
				}
				using (new NSAutoreleasePool ()) {

					var strProcess = ResourcesHelper.GetString ("Update_Updating_Text");
					btnIgnore.Hidden = true;
					btnCancel.Hidden = true;
					btnOK.Hidden = true;
					lblUpdateProcess.Hidden = false;
					imgProgress.Hidden = false;
					lblUpdateProcess.StringValue = string.Format (strProcess, 0);
					imgProgress.ProgressValue = 0;

					AirConfig.Share.LastUpdateDateTime = "";

					// Appends the current Unix milliseconds, using & when the URL already has ?,
					// so each request URL differs. For example, x?a=1 becomes x?a=1&<ms>.
					string url = string.Format ("{0}{1}{2}", _taskInfo.Url, _taskInfo.Url.Contains ("?") ? "&" : "?", DateTimeHelper.CurrentUnixMilliseconds);
					var request = new NSMutableUrlRequest { 
						CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData,
						TimeoutInterval = 60.0,
						HttpMethod = "GET",
						Url = NSUrl.FromString (url.CheckDomain ())
					};
					var del = new TBUrlConnectionDelegate (_taskInfo);
					_connection = NSUrlConnection.FromRequest (request, del);
					_connection.Start ();

					// Handles each task report from the connection delegate. Completed verifies
					// the file, and Failed reports the failure and shows the retry sheet.
					del.TaskUpdate += (s, ea) => {
						if (s.Status == TaskStatusEnum.Completed) {
							// The hash is tried two ways, first FileHelper's value and then
							// /sbin/md5 output, each compared with HashCode. Either match passes.
							var md5 = FileHelper.GetFileHash (_taskInfo.FilePath);
							bool isMatch = md5.Compare (_updateArgs.HashCode);
							if (!isMatch) {
								md5 = getFileHashCode (_taskInfo.FilePath);
								isMatch = _updateArgs.HashCode.Compare (md5);
							}
							if (isMatch) {
								AirDataCollector.Instance.SendUpdateStat(UpdateSoftStatEnum.UpdateSuccess, AirSocket.Shares.User, string.Empty, _updateArgs.NewVersion);
								// Only a file that still exists reveals btnUpdate and makes it the
								// default button.
								if (File.Exists (_taskInfo.FilePath)) {
									lblUpdateProcess.Hidden = true;
									imgProgress.Hidden = true;
									btnUpdate.Hidden = false;
									Window.DefaultButtonCell = btnUpdate.Cell;
								}
							} else {
								var json = new JObject ();
								json.Add ("check_code", _updateArgs.HashCode);
								json.Add ("md5", md5);
								AirDataCollector.Instance.SendUpdateStat (UpdateSoftStatEnum.MD5NoMatch, AirSocket.Shares.User, json.ToString (Formatting.None), "");
								// A mismatched package is deleted after the expected and actual
								// hashes are reported.
								_taskInfo.FilePath.DeleteFile ();
								updateFail ();
							}
						} else if (s.Status == TaskStatusEnum.Failed) {
							AirDataCollector.Instance.SendUpdateStat(UpdateSoftStatEnum.DownloadUploadPkgFailed, AirSocket.Shares.User, string.Empty, "");
							updateFail ();
						}

						// Progress text and bar are refreshed on every report, including
						// completion and failure.
						lblUpdateProcess.StringValue = string.Format (strProcess, s.ProgressValue);
						imgProgress.ProgressValue = s.ProgressValue;
					};
				}
			} catch (Exception ex) {
				Log.Warning (ex, "UpdateSoftController.btnOK_Acivated");
			}
		}
		/// <summary>
		/// Sheet for a failed download. Default clears the task and retries, alternate closes, and
		/// other opens the download page (the beta URL on beta builds) and closes.
		/// </summary>
		void updateFail ()
		{
			var alert = new AirAlert ("", ResourcesHelper.GetString ("Update_Fail_Retry_Text"), ResourcesHelper.GetString ("Common_Cancel"), ResourcesHelper.GetString ("Update_Fail_Website"), ResourcesHelper.GetString ("Update_Fail_Text"));
			alert.IsWarn = true;
			alert.Alert.BeginSheetForResponse (this.Window, (code) => {
				if (code == AirAlert.DefaultButton) {
					_taskInfo.Clear ();
					btnOK_Activated (btnOK, new EventArgs ());
				} else if (code == AirAlert.AlternateButton) {
					Window.CloseWindow ();
				} else if (code == AirAlert.OtherButton) {
					AirHelper.OpenUrl (Common.IsBeta ? AirSetting.UrlGarroVikBeta : string.Format (AirSetting.UrlGarroVikDownload, AirConfig.Share.FilterLanguageName), false);
					Window.CloseWindow ();
				}
			});
		}

		/// <summary>
		/// Runs /sbin/md5 on the file and keeps the trimmed text after the last '='. For example,
		/// "MD5 (f) = abc\n" gives "abc". Returns empty when the file is missing or the call
		/// throws.
		/// </summary>
		string getFileHashCode (string path)
		{
			string md5 = "";
			try {
				if (File.Exists (path)) {
					md5 = AirHelper.DoTaskAndReturn ("/sbin/md5", path);
					md5 = md5.ToString ().Replace ("\n", "");
					md5 = md5.Substring (md5.LastIndexOf ("=") + 1).Trim ();
				}
			} catch (Exception ex) {
				Log.Warning (ex, "getFileHashCode");
			}
			return md5;
		}

	}
}
