/*
 * Runs the preferences window. Each control is filled from the shared AirConfig settings object,
 * and each user change is written straight back to AirConfig, with most changes also reported
 * through collectBehavior to TDConnector. WindowDidLoad sets things up in a fixed order: controls
 * and event hooks, localized titles and pop-up menus, action selectors, then the stored values.
 * Active resets the closing flag and reloads the values. AirConfig.PropertyChanged feeds some
 * changes back into this window until the window starts closing; closing also saves the settings.
 * Layout stacks viewNormal, viewMirrorMode, viewImageQuality and viewContact from top to bottom
 * and resizes the window to fit them.
 */
using System;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;
using SeldeVia;

namespace GarroVik
{
	/// <summary>
	/// Registered with the Objective-C runtime under this name so the XIB can create it. It also
	/// serves as an ICWindow, but most of those members here are empty or return fixed values.
	/// </summary>
	[Register("MCSettingController")]
	public class MCSettingController : NSWindowController, ICWindow
	{
		/// <summary>
		/// Set to true by the WillClose handler and cleared by WindowDidLoad and Active. While it
		/// is true, AirConfig_PropertyChanged returns at once, so no AirConfig change raised after
		/// closing begins reaches the controls.
		/// </summary>
		bool _whenClose = false;
		/// <summary>
		/// Data source for tbvNearby, created in initControls. loadNearbyDataSource replaces its
		/// Items, and tbvNearby_ShouldClick toggles the entries in them.
		/// </summary>
		TBTableViewDataSourceForNearbySetting _dsNearby;

		#region [ Outlets ]

		/// <summary>
		/// Outlets are connected from the XIB and stay null until the window has loaded, so every
		/// method that touches them must run from WindowDidLoad onward.
		/// </summary>
		[Outlet]
		NSPopUpButton btn_TransferFailedAlert { get; set; }

		[Outlet]
		NSPopUpButton btnAirMirrorClose { get; set; }

		[Outlet]
		NSPopUpButton btnCloseNotifyTime { get; set; }

		[Outlet]
		NSPopUpButton btnCloseSMSTime { get; set; }

		[Outlet]
		NSPopUpButton btnContactShowSort { get; set; }

		[Outlet]
		NSPopUpButton btnContactSortMode { get; set; }

		[Outlet]
		NSButton btnDisturbSwitch { get; set; }

		[Outlet]
		NSPopUpButton btniCloudPath { get; set; }

		[Outlet]
		NSPopUpButton btnImageQuality { get; set; }

		[Outlet]
		NSPopUpButton btnLang { get; set; }

		[Outlet]
		NSPopUpButton btnRevFilePath { get; set; }

		[Outlet]
		NSPopUpButton btnScreenshotsPath { get; set; }

		[Outlet]
		NSPopUpButton btnUseStream { get; set; }

		[Outlet]
		NSButton chkAutoDownload { get; set; }

		[Outlet]
		NSButton chkAutoStartup { get; set; }

		[Outlet]
		NSButton chkDisableSMS { get; set; }

		[Outlet]
		NSButton chkFullScreenDND { get; set; }

		[Outlet]
		NSButton chkHideDock { get; set; }

		[Outlet]
		NSButton chkShowDockMsgCount { get; set; }

		[Outlet]
		NSButton chkShowMsgCountInWin { get; set; }

		[Outlet]
		NSButton chkSoundRemind { get; set; }

		[Outlet]
		NSButton chkUseAirMirror { get; set; }

		[Outlet]
		NSTextField lblAirMirrorClose { get; set; }

		[Outlet]
		NSTextField lblCloseNotifyTime { get; set; }

		[Outlet]
		NSTextField lblCloseSMSTime { get; set; }

		[Outlet]
		NSTextField lblContactDisplayOrder { get; set; }

		[Outlet]
		NSTextField lblContactSortOrder { get; set; }

		[Outlet]
		NSTextField lblDisturbMode { get; set; }

		[Outlet]
		NSTextField lblDisturbTip { get; set; }

		[Outlet]
		NSTextField lblFileTransFail { get; set; }

		[Outlet]
		NSTextField lbliCloudPath { get; set; }

		[Outlet]
		NSTextField lblImageQuality { get; set; }

		[Outlet]
		NSTextField lblImageQualityPrompt { get; set; }

		[Outlet]
		NSTextField lblLang { get; set; }

		[Outlet]
		NSTextField lblMsgRemind { get; set; }

		[Outlet]
		NSTextField lblRevFilePath { get; set; }

		[Outlet]
		NSTextField lblScreenshotsPath { get; set; }

		[Outlet]
		NSTextField lblTrustTip { get; set; }

		[Outlet]
		NSTextField lblUseStream { get; set; }

		[Outlet]
		NSTextField lblUseStreamPrompt { get; set; }

		[Outlet]
		NSTableView tbvNearby { get; set; }

		/// <summary>
		/// The three tab items; InitControlTitles sets their labels.
		/// </summary>
		[Outlet]
		NSTabViewItem tviBasic { get; set; }

		[Outlet]
		NSTabViewItem tviNearby { get; set; }

		[Outlet]
		NSTabViewItem tviNotify { get; set; }

		/// <summary>
		/// viewContact, viewImageQuality and viewMirrorMode are the blocks that
		/// setNormalSettingFrame stacks beneath viewNormal. Their heights set the height of the
		/// window.
		/// </summary>
		[Outlet]
		NSView viewContact { get; set; }

		[Outlet]
		NSView viewImageQuality { get; set; }

		[Outlet]
		NSView viewMirrorMode { get; set; }

		[Outlet]
		NSView viewNormal { get; set; }

		/// <summary>
		/// Disposes each outlet and sets its property to null. A second call finds every outlet
		/// null and does nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (viewNormal != null) {
				viewNormal.Dispose ();
				viewNormal = null;
			}

			if (btn_TransferFailedAlert != null) {
				btn_TransferFailedAlert.Dispose ();
				btn_TransferFailedAlert = null;
			}

			if (btnAirMirrorClose != null) {
				btnAirMirrorClose.Dispose ();
				btnAirMirrorClose = null;
			}

			if (btnCloseNotifyTime != null) {
				btnCloseNotifyTime.Dispose ();
				btnCloseNotifyTime = null;
			}

			if (btnCloseSMSTime != null) {
				btnCloseSMSTime.Dispose ();
				btnCloseSMSTime = null;
			}

			if (btnContactShowSort != null) {
				btnContactShowSort.Dispose ();
				btnContactShowSort = null;
			}

			if (btnContactSortMode != null) {
				btnContactSortMode.Dispose ();
				btnContactSortMode = null;
			}

			if (btnDisturbSwitch != null) {
				btnDisturbSwitch.Dispose ();
				btnDisturbSwitch = null;
			}

			if (btniCloudPath != null) {
				btniCloudPath.Dispose ();
				btniCloudPath = null;
			}

			if (btnImageQuality != null) {
				btnImageQuality.Dispose ();
				btnImageQuality = null;
			}

			if (btnLang != null) {
				btnLang.Dispose ();
				btnLang = null;
			}

			if (btnRevFilePath != null) {
				btnRevFilePath.Dispose ();
				btnRevFilePath = null;
			}

			if (btnScreenshotsPath != null) {
				btnScreenshotsPath.Dispose ();
				btnScreenshotsPath = null;
			}

			if (btnUseStream != null) {
				btnUseStream.Dispose ();
				btnUseStream = null;
			}

			if (chkAutoDownload != null) {
				chkAutoDownload.Dispose ();
				chkAutoDownload = null;
			}

			if (chkAutoStartup != null) {
				chkAutoStartup.Dispose ();
				chkAutoStartup = null;
			}

			if (chkDisableSMS != null) {
				chkDisableSMS.Dispose ();
				chkDisableSMS = null;
			}

			if (chkFullScreenDND != null) {
				chkFullScreenDND.Dispose ();
				chkFullScreenDND = null;
			}

			if (chkHideDock != null) {
				chkHideDock.Dispose ();
				chkHideDock = null;
			}

			if (chkShowDockMsgCount != null) {
				chkShowDockMsgCount.Dispose ();
				chkShowDockMsgCount = null;
			}

			if (chkShowMsgCountInWin != null) {
				chkShowMsgCountInWin.Dispose ();
				chkShowMsgCountInWin = null;
			}

			if (chkSoundRemind != null) {
				chkSoundRemind.Dispose ();
				chkSoundRemind = null;
			}

			if (chkUseAirMirror != null) {
				chkUseAirMirror.Dispose ();
				chkUseAirMirror = null;
			}

			if (lblAirMirrorClose != null) {
				lblAirMirrorClose.Dispose ();
				lblAirMirrorClose = null;
			}

			if (lblCloseNotifyTime != null) {
				lblCloseNotifyTime.Dispose ();
				lblCloseNotifyTime = null;
			}

			if (lblCloseSMSTime != null) {
				lblCloseSMSTime.Dispose ();
				lblCloseSMSTime = null;
			}

			if (lblContactDisplayOrder != null) {
				lblContactDisplayOrder.Dispose ();
				lblContactDisplayOrder = null;
			}

			if (lblContactSortOrder != null) {
				lblContactSortOrder.Dispose ();
				lblContactSortOrder = null;
			}

			if (lblDisturbMode != null) {
				lblDisturbMode.Dispose ();
				lblDisturbMode = null;
			}

			if (lblDisturbTip != null) {
				lblDisturbTip.Dispose ();
				lblDisturbTip = null;
			}

			if (lblFileTransFail != null) {
				lblFileTransFail.Dispose ();
				lblFileTransFail = null;
			}

			if (lbliCloudPath != null) {
				lbliCloudPath.Dispose ();
				lbliCloudPath = null;
			}

			if (lblImageQuality != null) {
				lblImageQuality.Dispose ();
				lblImageQuality = null;
			}

			if (lblImageQualityPrompt != null) {
				lblImageQualityPrompt.Dispose ();
				lblImageQualityPrompt = null;
			}

			if (lblLang != null) {
				lblLang.Dispose ();
				lblLang = null;
			}

			if (lblMsgRemind != null) {
				lblMsgRemind.Dispose ();
				lblMsgRemind = null;
			}

			if (lblRevFilePath != null) {
				lblRevFilePath.Dispose ();
				lblRevFilePath = null;
			}

			if (lblScreenshotsPath != null) {
				lblScreenshotsPath.Dispose ();
				lblScreenshotsPath = null;
			}

			if (lblTrustTip != null) {
				lblTrustTip.Dispose ();
				lblTrustTip = null;
			}

			if (lblUseStream != null) {
				lblUseStream.Dispose ();
				lblUseStream = null;
			}

			if (lblUseStreamPrompt != null) {
				lblUseStreamPrompt.Dispose ();
				lblUseStreamPrompt = null;
			}

			if (tbvNearby != null) {
				tbvNearby.Dispose ();
				tbvNearby = null;
			}

			if (tviBasic != null) {
				tviBasic.Dispose ();
				tviBasic = null;
			}

			if (tviNearby != null) {
				tviNearby.Dispose ();
				tviNearby = null;
			}

			if (tviNotify != null) {
				tviNotify.Dispose ();
				tviNotify = null;
			}

			if (viewContact != null) {
				viewContact.Dispose ();
				viewContact = null;
			}

			if (viewImageQuality != null) {
				viewImageQuality.Dispose ();
				viewImageQuality = null;
			}

			if (viewMirrorMode != null) {
				viewMirrorMode.Dispose ();
				viewMirrorMode = null;
			}
		}

		#endregion

		#region [ Action ]

		[Export("btnAirMirrorClose_Action:")]
		void btnAirMirrorClose_Action (NSButton sender)
		{
			// The pop-up index is cast straight to AirMirrorCloseType. The order of the menu built
			// from Setting_AirMirror_Close_Option must therefore match that enum's numeric values.
			AirConfig.Share.AirMirrorCloseType = (AirMirrorCloseType)(int)btnAirMirrorClose.IndexOfSelectedItem;
            // The raw menu index is reported, not the enum name.
            collectBehavior(AirModelKey.CloseAirMirrorType, btnAirMirrorClose.IndexOfSelectedItem.ToString());
		}

		[Export("chkAutoStartup_Action:")]
		void chkAutoStartup_Action (NSButton sender)
		{
			// True when the checkbox is checked; it is stored as 1 or 0.
			var setting = chkAutoStartup.State == NSCellStateValue.On;

			AirConfig.Share.LaunchAtLogin = setting ? 1 : 0;

			// Branches on the value read back from AirConfig rather than on the local flag, so the
			// login item follows what AirConfig holds after the assignment.
			if (AirConfig.Share.LaunchAtLogin == 1)
                Startup.EnableLogInItem();
			else
			{
                // Turning the option off calls both removal paths: the login-item removal and
                // SMLoginItemSetEnabledHelper(false).
                Startup.DisenableLoginItem();
				Startup.SMLoginItemSetEnabledHelper (false);
			}
            collectBehavior(AirModelKey.AutoStartup, AirConfig.Share.LaunchAtLogin.ToString());
		}

		[Export("btn_TransferFailedAlert_Action:")]
		void btn_TransferFailedAlert_Action (NSButton sender)
		{
			// Stores the menu index itself, and loadSetting later selects that same index. The
			// stored value and the menu order are therefore tied together.
			AirConfig.Share.TransferFailedAlert = btn_TransferFailedAlert.IndexOfSelectedItem;
            collectBehavior(AirModelKey.ActionWhenTransferFail, btn_TransferFailedAlert.IndexOfSelectedItem.ToString());
		}

		[Export("chkHideDock_Action:")]
		void chkHideDock_Action (NSButton sender)
		{
			AirConfig.Share.HideDock = chkHideDock.State == NSCellStateValue.On;
			// Only the off case acts at once: the app becomes a regular Dock app and is brought to
			// the front. Turning the option on only stores the flag.
			if (!AirConfig.Share.HideDock)
			{
				NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
				NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			}
            // HideDock is a bool, so it is turned into "1" or "0" by hand for reporting.
            collectBehavior(AirModelKey.HideDock, AirConfig.Share.HideDock ? "1" : "0");
		}

		[Export("chkDisableSMS_Action:")]
		void chkDisableSMS_Action (NSButton sender)
		{
			// Most checkbox options are stored as the ints 1 and 0. HideDock and
			// AutoDownloadClound are the exceptions and are stored as bools.
			AirConfig.Share.DontShowSMSContent = chkDisableSMS.State == NSCellStateValue.On ? 1 : 0;
            collectBehavior(AirModelKey.DontShowSMSContent, AirConfig.Share.DontShowSMSContent.ToString());
		}

		[Export("btnCloseSMSTime_Action:")]
		void btnCloseSMSTime_Action (NSPopUpButton sender)
		{
            // The index is cast to CloseNotifyTimeEnum by numeric value. The menu built in
            // InitControlTitles has six entries: 5, 7, 15, 30 and 60 seconds, then the
            // no-auto-close entry.
            AirConfig.Share.CloseSMSNotifyTime = (CloseNotifyTimeEnum)(int)btnCloseSMSTime.IndexOfSelectedItem;
            // Reports the seconds value that AirConfig derives from the enum, not the menu index.
            collectBehavior(AirModelKey.AutoCloseSMS, AirConfig.Share.CloseSMSNotifySecond.ToString());
        }

		[Export("btnCloseNotifyTime_Action:")]
		void btnCloseNotifyTime_Action (NSPopUpButton sender)
		{
            // Same mapping as the SMS pop-up, applied to general notifications and reported as
            // their derived seconds.
            AirConfig.Share.CloseNotifyTime = (CloseNotifyTimeEnum)(int)btnCloseNotifyTime.IndexOfSelectedItem;
            collectBehavior(AirModelKey.AutoCloseNotification, AirConfig.Share.CloseNotifySecond.ToString());
        }

		[Export("chkFullScreenDND_Action:")]
		void chkFullScreenDND_Action (NSButton sender)
		{
			// Stored as 1 or 0 and reported as that number.
			AirConfig.Share.FullScreenDND = chkFullScreenDND.State == NSCellStateValue.On ? 1 : 0;
            collectBehavior(AirModelKey.FullScreenNoDisturb, AirConfig.Share.FullScreenDND.ToString());
		}

		[Export("chkUseAirMirror_Action:")]
		void chkUseAirMirror_Action (NSButton sender)
		{
			// Stored as 1 or 0. The key reported is the one for going to AirMirror when a
			// notification is clicked.
			AirConfig.Share.UseAirMirror = chkUseAirMirror.State == NSCellStateValue.On ? 1 : 0;
            collectBehavior(AirModelKey.GotoAirMirrorWhenClickOnNotification, AirConfig.Share.UseAirMirror.ToString());
		}

		[Export("chkShowMsgCountInWin_Action:")]
		void chkShowMsgCountInWin_Action (NSButton sender)
		{
			// When this change comes back through PropertyChanged with CallFrom
			// ShowUnreadMessagesInWindow, MCController refreshes its tip count.
			if (chkShowMsgCountInWin.State == NSCellStateValue.On)
                AirConfig.Share.ShowUnreadMessagesInWindow = 1;
            else
                AirConfig.Share.ShowUnreadMessagesInWindow = 0;
            collectBehavior(AirModelKey.ShowUnreadNumber, AirConfig.Share.ShowUnreadMessagesInWindow.ToString());
		}

		[Export("chkShowDockMsgCount_Action:")]
		void chkShowDockMsgCount_Action (NSButton sender)
		{
			// When this change comes back through PropertyChanged, the main window controller
			// shows or hides the Dock count.
			if (chkShowDockMsgCount.State == NSCellStateValue.On)
                AirConfig.Share.ShowUnreadMessagesInDock = 1;
            else
                AirConfig.Share.ShowUnreadMessagesInDock = 0;
            collectBehavior(AirModelKey.ShowUnreadMessagesInDock, AirConfig.Share.ShowUnreadMessagesInDock.ToString());
		}

		[Export("chkSoundRemind_Action:")]
		void chkSoundRemind_Action (NSButton sender)
		{
			// Sound prompts are stored as 1 or 0 and reported under EnableSound.
			if (chkSoundRemind.State == NSCellStateValue.On)
                AirConfig.Share.TurnVoicePrompts = 1;
            else
                AirConfig.Share.TurnVoicePrompts = 0;
            collectBehavior(AirModelKey.EnableSound, AirConfig.Share.TurnVoicePrompts.ToString());
		}

		[Export("btnScreenshotsPath_Action:")]
		void btnScreenshotsPath_Action (NSButton sender)
		{
            // Index 0 is the current folder's name, so choosing it again does nothing. Any other
            // item (in the three-item layout, the "other" entry at index 2) opens a folder
            // chooser.
            if (btnScreenshotsPath.IndexOfSelectedItem == 0)
				return;

			// Folder-only, single-selection panel that may create folders. It is shown as a sheet
			// on this window.
			var nsp = new NSOpenPanel () {
				AllowsMultipleSelection = false,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = true,
				CanCreateDirectories = true,
				CanChooseFiles = false,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel
			};

			// The completion runs for both confirm and cancel; only the Ok code changes the stored
			// path.
			nsp.BeginSheet (Window, (nint code) => {
				if (code == (int)NSPanelButtonType.Ok)
				{
					var path = nsp.Url.Path;
					string[] paths = null;
					string name = "";
					
					// The full path is stored before trimming; only the menu title uses the
					// trimmed form.
					AirConfig.Share.ScreenshotPath = path;

					path = path.TrimEnd('/');
					paths = path.Split('/');
					// Prefers the file manager's display name. If that is empty, it falls back to
					// the last path part: for example "/Users/me/Pictures/" is trimmed to
					// "/Users/me/Pictures", which splits to give "Pictures".
					name = NSFileManager.DefaultManager.DisplayName(path);
					if (string.IsNullOrEmpty(name))
						name = paths[paths.Length - 1];
					
					// In the usual three-item layout (name, separator, other), only the first
					// title is rewritten. With fewer items, the whole menu is rebuilt from the
					// stored path.
					if (btnScreenshotsPath.ItemCount >= 3)
					{
						btnScreenshotsPath.ItemAtIndex(0).Title = name;
					}
					else
					{
						addPopupPathItems(btnScreenshotsPath, AirConfig.Share.ScreenshotPath, ResourcesHelper.GetString("Setting_Screenshots_Other"));
					}
				}
				
				// Reselects index 0 after both Ok and cancel, so the pop-up does not stay showing
				// the "other" entry.
				if (btnScreenshotsPath.ItemCount >= 3)
				{
					btnScreenshotsPath.SelectItem(0);
				}

				// Signals AirSocket with ShowAlert once the sheet ends, whatever the outcome.
				AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
            });
		}

		#region [ 重新定国际化下方的位置 ]
        /// <summary>
        /// Window frame taken in initControls and again after each setNormalSettingFrame.
        /// resizeWindow restores it before measuring.
        /// </summary>
        private CGRect _frameWindow = CGRect.Empty;
        /// <summary>
        /// Content-view frame recorded at the end of resizeWindow.
        /// </summary>
        private CGRect _originalFrame = CGRect.Empty;
        /// <summary>
        /// Widens the window when localized checkbox titles do not fit. Each listed checkbox is
        /// sized to its title, and the furthest right edge that passes the base width minus 40 sets
        /// the new window width.
        /// </summary>
        private void resizeWindow()
		{
			var buttons = new NSButton[]
			{
				chkSoundRemind,
				chkShowDockMsgCount,
				chkShowMsgCountInWin,
				chkUseAirMirror,
				chkFullScreenDND,
				chkDisableSMS,
				chkHideDock
			};

			// Starts again from the stored base frame, so repeated calls measure against the same
			// width rather than an already widened one.
			Window.SetFrame(_frameWindow, true);

			// Keeps each checkbox's size from before SizeToFit changes it.
			var originalSize = new CGSize[buttons.Length];
			nfloat width = 0;
			for (int i = 0; i < buttons.Length; i++)
			{
				originalSize[i] = buttons[i].Frame.Size;
				buttons[i].SizeToFit();

				// Example: with a base width of 500, a checkbox at left 20 that fits to 470 ends
				// at 490, which is more than 460. width becomes 490 and the window is set to 490 +
				// 40 + 20 = 550.
				if (buttons[i].Frame.Width + buttons[i].Frame.Left > (_frameWindow.Width - 40))
				{
					if (width < buttons[i].Frame.Width + buttons[i].Frame.Left)
					{
						width = buttons[i].Frame.Width + buttons[i].Frame.Left;
					}
				}
			}

			// If width stays 0, every title fit and the restored base frame is kept.
			if (width > 0)
			{
				var frame = Window.Frame;
				// X and height are kept; only the width grows, by the 40-point margin tested above
				// plus 20 more.
				Window.SetFrame(new CGRect(frame.X, frame.Top, width + 40 + 20, frame.Height), true);
			}

			_originalFrame = Window.ContentView.Frame;
        }
        #endregion

		/// <summary>
		/// Same folder-chooser flow as the screenshots pop-up, but the result goes to AirCloudPath.
		/// </summary>
		[Export("btniCloudPath_Action:")]
		void btniCloudPath_Action (NSButton sender)
		{
			if (btniCloudPath.IndexOfSelectedItem == 0)
				return;
			
			var nsp = new NSOpenPanel () {
				AllowsMultipleSelection = false,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = true,
				CanCreateDirectories = true,
				CanChooseFiles = false,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel
			};
			
			// Ok stores the new path and renames or rebuilds the menu; both outcomes reselect
			// index 0 and signal ShowAlert.
			nsp.BeginSheet (Window, (nint code) => {
				if (code == (int)NSPanelButtonType.Ok)
				{
					var path = nsp.Url.Path;
					string[] paths = null;
					string name = "";
					
					// Stored untrimmed; the trimmed copy is used only for the display name.
					AirConfig.Share.AirCloudPath = path;
					
					path = path.TrimEnd('/');
					paths = path.Split('/');
					name = NSFileManager.DefaultManager.DisplayName(path);
					if (string.IsNullOrEmpty(name))
						name = paths[paths.Length - 1];
					if (btniCloudPath.ItemCount >= 3)
					{
						btniCloudPath.ItemAtIndex(0).Title = name;
					}
					else
					{
						addPopupPathItems(btniCloudPath, AirConfig.Share.AirCloudPath, ResourcesHelper.GetString("Setting_Screenshots_Other"));
					}
				}
				
				if (btniCloudPath.ItemCount >= 3)
				{
					btniCloudPath.SelectItem(0);
				}
				
				AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
			});
		}

		/// <summary>
		/// Same folder-chooser flow; on Ok the chosen folder is stored as ReceivedFilePath.
		/// </summary>
		[Export("btnRevFilePath_Action:")]
		void btnRevFilePath_Action (NSButton sender)
		{
            if (btnRevFilePath.IndexOfSelectedItem == 0)
				return;
			
			var nsp = new NSOpenPanel () {
				AllowsMultipleSelection = false,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = true,
				CanCreateDirectories = true,
				CanChooseFiles = false,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel
			};
			
			nsp.BeginSheet (Window, (nint code) => {
				if (code == (int)NSPanelButtonType.Ok)
				{
					var path = nsp.Url.Path;
					string[] paths = null;
					string name = "";
					
					// The full selected path is kept before the trailing slash is trimmed for the
					// title.
					AirConfig.Share.ReceivedFilePath = path;
					
					path = path.TrimEnd('/');
					paths = path.Split('/');
					name = NSFileManager.DefaultManager.DisplayName(path);
					if (string.IsNullOrEmpty(name))
						name = paths[paths.Length - 1];
					
					if (btnRevFilePath.ItemCount >= 3)
					{
						btnRevFilePath.ItemAtIndex(0).Title = name;
					}
					else
					{
						addPopupPathItems(btnScreenshotsPath, AirConfig.Share.ScreenshotPath, ResourcesHelper.GetString("Setting_Screenshots_Other"));
					}
				}
				
				if (btnRevFilePath.ItemCount >= 3)
				{
					btnRevFilePath.SelectItem(0);
				}
				
				AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
            });
		}

		[Export("btnLang_Action:")]
		void btnLang_Action (NSButton sender)
		{
			// Only stores the language, and no behavior is reported. The restart prompt appears
			// when the Language change comes back through AirConfig_PropertyChanged.
			AirConfig.Share.Language = (LanguageEnum)(int)btnLang.IndexOfSelectedItem;
		}

		[Export("btnDisturbSwitch_Action:")]
		void btnDisturbSwitch_Action (NSButton sender)
		{
			// The button's Tag mirrors the current state (set in setbtnDisturbSwitchImage), so a
			// click flips it: Tag 0 turns do-not-disturb on, and any other Tag turns it off. The
			// image and Tag then update through PropertyChanged.
			if (btnDisturbSwitch.Tag == 0)
				AirConfig.Share.DoNotDisburb = 1;
			else
				AirConfig.Share.DoNotDisburb = 0;
            collectBehavior(AirModelKey.NoDisturb, AirConfig.Share.DoNotDisburb.ToString());
		}

		/// <summary>
		/// Sends one settings event to TDConnector, with AirModelKey.Setting as the category, the
		/// given key and string value, and FunctionSucceed.None.
		/// </summary>
		void collectBehavior(AirModelKey key, string value)
		{
			var app = NSApplication.SharedApplication.Delegate as AppDelegate;
			TDConnector.Shares.Collect (null, AirModelKey.Setting, key, value, FunctionSucceed.None);
		}

		[Export("btnContactSortMode_Action:")]
		void btnContactSortMode_Action (NSButton sender)
		{
			// The sort-mode index is stored directly and reported as that number.
			AirConfig.Share.ContactSortOrder = btnContactSortMode.IndexOfSelectedItem;
            collectBehavior(AirModelKey.ContactSortOrder, AirConfig.Share.ContactSortOrder.ToString());
		}

		[Export("btnContactShowSort_Action:")]
		void btnContactShowSort_Action (NSButton sender)
		{
			// The display-order index is stored directly; loadSetting reselects it the next time.
			AirConfig.Share.ContactDisplayOrder = btnContactShowSort.IndexOfSelectedItem;
            collectBehavior(AirModelKey.ContactDisplayOrder, AirConfig.Share.ContactDisplayOrder.ToString());
		}
        #endregion

        #region [ init ]
        /// <summary>
        /// Localizes every label, tab and checkbox and builds each pop-up from '|'-separated
        /// strings with the stored value selected. It then lays out the stream-mode and quality
        /// blocks, sets tooltips and widens the window if needed. WindowDidLoad calls it before
        /// loadSetting, which reselects items in the menus built here.
        /// </summary>
        public void InitControlTitles(ICWindowEventArgs e)
		{
			// The pool releases the many native strings and objects made during the updates when
			// the block ends.
			using (new NSAutoreleasePool())
			{
				Window.Title = GarroVik.LocalizationExtensions.LocalString("MainMenu_Preference");

				lblUseStream.StringValue = GarroVik.LocalizationExtensions.LocalString ("Common_Setting_UseStream_Button");//继续使用上一次远控方式

				tviBasic.Label = ResourcesHelper.GetString("Setting_Tab_Basic_Title");
				tviNearby.Label = ResourcesHelper.GetString("Setting_Tab_Nearby_Title");
				tviNotify.Label = ResourcesHelper.GetString("Setting_Tab_Notify_Title");

				lblTrustTip.StringValue = ResourcesHelper.GetString("Setting_Trust_Tip");
				lblTrustTip.TextColor = ThemeColor.BlackTextColor;
				lblTrustTip.Font = ThemeFont.SystemFontOfSizeThin(12);
				lblAirMirrorClose.StringValue = ResourcesHelper.GetString("Setting_AirMirror_Close");
				lblFileTransFail.StringValue = ResourcesHelper.GetString("Setting_RemoteTransfer");
				lblRevFilePath.StringValue = ResourcesHelper.GetString("Setting_FileRecv");
				lblScreenshotsPath.StringValue = ResourcesHelper.GetString("Setting_Screenshots");
				lblLang.StringValue = ResourcesHelper.GetString("Setting_Language");
				lblDisturbMode.StringValue = ResourcesHelper.GetString("Setting_DoNotDisturb");
				lblDisturbTip.StringValue = ResourcesHelper.GetString("Setting_DoNotDisturb_Text");
				lblDisturbTip.Font = ThemeFont.SystemFontOfSizeThin(12);
				lblDisturbTip.TextColor = ThemeColor.BlackTextColor;

				lbliCloudPath.StringValue = ResourcesHelper.GetString ("Setting_iCloudPath");
				lblMsgRemind.StringValue = ResourcesHelper.GetString("Setting_Notif");
				chkSoundRemind.Title = ResourcesHelper.GetString("Setting_Notif_Sound_Button");
				chkShowDockMsgCount.Title = ResourcesHelper.GetString("Setting_Notif_DockUnread_Button");
				chkShowMsgCountInWin.Title = ResourcesHelper.GetString("Setting_Notif_TabUnread_Button");
				lblContactSortOrder.StringValue = ResourcesHelper.GetString("Setting_Contact_Sort");
				lblContactDisplayOrder.StringValue = ResourcesHelper.GetString("Setting_Contact_Display");
				chkFullScreenDND.Title = ResourcesHelper.GetString("Setting_FullScreen_Button");
				chkUseAirMirror.Title = ResourcesHelper.GetString("Setting_Notif_AirMirror");
				chkDisableSMS.Title = ResourcesHelper.GetString("Setting_Notif_SMS_Not_Show");
				chkHideDock.Title = ResourcesHelper.GetString("Setting_HideDock");
				chkAutoStartup.Title = ResourcesHelper.GetString("Setting_AutoStartup");
				chkAutoDownload.Title= GarroVik.LocalizationExtensions.LocalString("Setting_AutoDownloadFile");

				// Each path pop-up ends up as: name, separator, "other" entry. That is the
				// three-item layout the folder actions check for.
				addPopupPathItems(btnRevFilePath, AirConfig.Share.ReceivedFilePath, ResourcesHelper.GetString("Setting_FileRecv_Other"));
				addPopupPathItems(btnScreenshotsPath, AirConfig.Share.ScreenshotPath, ResourcesHelper.GetString("Setting_Screenshots_Other"));
				addPopupPathItems(btniCloudPath, AirConfig.Share.AirCloudPath, ResourcesHelper.GetString("Setting_FileRecv_Other"));
				// Options are split on '|'. A stored index past the end is clamped to the last
				// item.
				addNSPopupButtonItems(btnContactSortMode, ResourcesHelper.GetString("Setting_Contact_Sort_Option"), AirConfig.Share.ContactSortOrder);
				addNSPopupButtonItems(btnContactShowSort, ResourcesHelper.GetString("Setting_Contact_Display_Option"), AirConfig.Share.ContactDisplayOrder);
				addNSPopupButtonItems(btn_TransferFailedAlert, ResourcesHelper.GetString("Setting_TransferOption_Button"), AirConfig.Share.TransferFailedAlert);
				// The language list comes from AirConfig.LanguageString. Its order must match the
				// LanguageEnum values, because btnLang_Action casts the index back.
				addNSPopupButtonItems(btnLang, AirConfig.Share.LanguageString, (int)AirConfig.Share.Language);
				addNSPopupButtonItems(btnAirMirrorClose, ResourcesHelper.GetString("Setting_AirMirror_Close_Option"), (int)AirConfig.Share.AirMirrorCloseType);
				// Index 0 means stream mode and 1 the other mode. loadSetting and
				// btnUseStream_Activated use the same mapping.
				addNSPopupButtonItems(btnUseStream, GarroVik.LocalizationExtensions.LocalString("Common_RemoteMode_Option"), AirConfig.Share.UseStream ? 0 : 1);
				lblCloseSMSTime.StringValue = ResourcesHelper.GetString ("Setting_Close_SMSNotification_Label");
				lblCloseNotifyTime.StringValue = ResourcesHelper.GetString ("Setting_Close_CommonNotification_Label");

				lblImageQuality.StringValue = GarroVik.LocalizationExtensions.LocalString ("am_setting_screen_qa_selection") + GarroVik.LocalizationExtensions.LocalString ("Common_colon");//下次打开首选画质

				// Read back from the pop-up after selection, so the clamped index is the one used.
				bool useStream = btnUseStream.IndexOfSelectedItem == 0;
                setlblUseStreamPrompt (useStream);
                setbtnImageQuality(useStream);
				// Needs the block heights just computed by the two calls above.
				setNormalSettingFrame ();

				var arr = new string[] { "5", "7", "15", "30", "60" };
				// Example: with the label "s" and the no-close text "Off", Join places "s|"
				// between the items, then "s|" and "Off" are appended, giving
				// "5s|7s|15s|30s|60s|Off", which is six items.
				var timeS = String.Join(ResourcesHelper.GetString("Setting_Second_Label") + "|", arr) + ResourcesHelper.GetString("Setting_Second_Label") + "|" + ResourcesHelper.GetString("Setting_NoAutoClose");
				addNSPopupButtonItems(btnCloseSMSTime, timeS, (int)AirConfig.Share.CloseSMSNotifyTime);
				addNSPopupButtonItems(btnCloseNotifyTime, timeS, (int)AirConfig.Share.CloseNotifyTime);

                // Tooltips and the width check run after every title is set, because both measure
                // the localized text.
                setControlsTip();
                resizeWindow();

				// Column titles are set by index 0, 1 and 2. Fewer columns make this throw, and
				// the exception is logged instead of ending window setup.
				try
				{
					tbvNearby.TableColumns()[0].HeaderCell.Title = ResourcesHelper.GetString("Setting_Header_Device_Title");
					
					tbvNearby.TableColumns()[1].HeaderCell.Title = ResourcesHelper.GetString("Setting_Header_Address_Title");
					
					tbvNearby.TableColumns()[2].HeaderCell.Title = ResourcesHelper.GetString("Setting_Header_Trust_Title");
				}
				catch (Exception ex)
				{
					Log.Warning (ex, "MCSettingController.InitControlTitles.HeaderCell.Title");
				}
			}
		}

        /// <summary>
        /// Gives each button or text field whose attributed text is wider than its frame a tooltip
        /// with the full text, and clears it otherwise. Only the direct subviews of
        /// ContentView.Subviews[0].Subviews[0] are checked.
        /// </summary>
        private void setControlsTip()
        {
            #region [ 富原控制选项设置浮动提示 ]
            try
            {
                // Depends on the XIB's view nesting. If that changes, the index chain can throw or
                // reach other views, and any exception is only logged.
                var b1 = Window.ContentView.Subviews[0].Subviews[0].Subviews;
                for (var n = 0; n < b1.Length; n++)
                {
                    if (b1[n].GetType().IsEqualOrSubclassOf<NSButton>())
                    {
                        var btn = b1[n] as NSButton;
                        if (btn.AttributedTitle.Size.Width > btn.Frame.Width)
                        {
                            btn.ToolTip = btn.Title;
                        }
                        else
                        {
                            // Cleared so that a title which fits after a mode switch drops any
                            // tooltip left from an earlier call.
                            btn.ToolTip = "";
                        }
                    }
                    else if (b1[n].GetType().IsEqualOrSubclassOf<NSTextField>())
                    {
                        var btn = b1[n] as NSTextField;
                        if (btn.AttributedStringValue.Size.Width > btn.Frame.Width)
                        {
                            btn.ToolTip = btn.StringValue;
                        }
                        else
                        {
                            btn.ToolTip = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "MCSettingController.InitControlTitles.ToolTip");
            }
            #endregion
        }

        /// <summary>
        /// Replaces all items with the '|'-separated parts and selects selectedIndex, clamped down
        /// to the last index. For example, three parts with index 5 select index 2. An empty string
        /// gives one empty item.
        /// </summary>
        void addNSPopupButtonItems(NSPopUpButton btn, string items, nint selectedIndex)
		{
			var its = items.Split('|');
			
			btn.RemoveAllItems();
			btn.AddItems(its);
			if (selectedIndex >= its.Length)
				selectedIndex = its.Length - 1;
			
			btn.SelectItem(selectedIndex);
		}

		/// <summary>
		/// Rebuilds a path pop-up as the folder's display name, followed by a separator and
		/// otherMenu when otherMenu is not empty, giving three items. With an empty otherMenu only
		/// the name item is left.
		/// </summary>
		void addPopupPathItems(NSPopUpButton btn, string path, string otherMenu)
		{
			var name = "";
			string[] paths = null;
			var path1 = "";

			path1 = path.TrimEnd('/');
			// Split works on the untrimmed path, so a trailing '/' makes the last part empty. That
			// part is used only when DisplayName returns nothing.
			paths = path.Split('/');
			name = NSFileManager.DefaultManager.DisplayName(path1);
			
			btn.RemoveAllItems ();
			if (!string.IsNullOrEmpty (name))
			{
				btn.Menu.AddItem (new NSMenuItem(name));
			}
			else
			{
				btn.Menu.AddItem (new NSMenuItem (paths [paths.Length - 1]));
			}
			
			if (!string.IsNullOrEmpty (otherMenu))
			{
				btn.Menu.AddItem (NSMenuItem.SeparatorItem);
				btn.Menu.AddItem (new NSMenuItem (otherMenu));
			}
		}
		#endregion
		
        #region [ ICWindow ]
        public AirDevice CurrentDevice
        {
            get;
            set;
        }

        public bool ShowPushFailedView
        {
            // True only when MCController exists and itself reports ShowPushFailedView.
            get { return AppDelegate.Share.MCController != null && AppDelegate.Share.MCController.ShowPushFailedView; }
        }

        /// <summary>
        /// The controller stands in as its own window controller; ViewController below returns
        /// null.
        /// </summary>
        public NSWindowController WindowController { get { return this; } }

        public NSViewController ViewController { get { return null; } }

        public NSView View
		{
			get
			{
				// The window's content view serves as this ICWindow's view.
				return Window.ContentView;
			}
		}

		public string Url
		{
			get;
			set;
		}
		
		public string Identify
		{
			get
			{
				// Always the empty string.
				return "";
			}
		}
		
		/// <summary>
		/// Resize, Reload, WhenClose, Load, AddOwner, Deactivate and SendAction are all empty here;
		/// Active is the one that does work.
		/// </summary>
		public void Resize(ICWindowEventArgs e)
		{

		}
		
		public void Reload(ICWindowEventArgs e)
		{

		}
		
		public void WhenClose(ICWindowEventArgs e)
		{

		}
		
		public void Load(ICWindowEventArgs e)
		{

		}
		
		public void AddOwner(ICWindowEventArgs e)
		{
		}
		
		public void Active(ICWindowEventArgs e)
		{
            // Cleared before reloading, so that if the window is shown again after a close,
            // property changes are handled once more.
            _whenClose = false;
            loadSetting();
        }
		
		public void Deactivate(ICWindowEventArgs e)
		{
		}
		
		public void SendAction(string actionName, params object[] args)
		{

		}
		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public MCSettingController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MCSettingController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}
		
		// Call to load from the XIB/NIB file
		public MCSettingController () : base ("MCSetting")
		{
			Initialize ();
		}
		
		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

		//strongly type window
		public new MCSetting Window 
		{
			// Casts the base window. A window of another type throws here, and every member that
			// uses Window depends on this cast.
			get { return (MCSetting)base.Window; }
		}
		
		#region [ Initialize ]

		/// <summary>
		/// The order matters. initControls records the base frame and hooks events,
		/// InitControlTitles builds the menus, initControlActions binds selectors, and loadSetting
		/// selects the stored values before the window is centered.
		/// </summary>
		public override void WindowDidLoad ()
		{
			base.WindowDidLoad ();

			_whenClose = false;

			using (new NSAutoreleasePool())
			{
				initControls ();
				InitControlTitles (ICWindowEventArgs.Empty);
				initControlImages ();
				initControlActions ();
				loadSetting ();

				this.ToCenter ();
			}
		}

		void initControls()
		{
			// Base frame for resizeWindow, recorded before any layout changes it.
			_frameWindow = Window.Frame;

			Window.StandWindowButtonHide (NSWindowButton.MiniaturizeButton);
			Window.StandWindowButtonHide (NSWindowButton.FullScreenButton);
            Window.StandWindowButtonHide(NSWindowButton.ZoomButton);

            // The transparent title bar and background dragging apply only when IsLessMacOS10x10
            // returns false.
            if (!Common.IsLessMacOS10x10())
            {
                Window.TitlebarAppearsTransparent = true;
                Window.MovableByWindowBackground = true;
            }

            ShouldCascadeWindows = false;
			
			// AirConfig changes from any source reach AirConfig_PropertyChanged through this
			// subscription, as long as _whenClose is false.
			AirConfig.Share.PropertyChanged += AirConfig_PropertyChanged;
			_dsNearby = new TBTableViewDataSourceForNearbySetting();
			// The table reads its rows from _dsNearby, whose Items are filled by
			// loadNearbyDataSource.
			tbvNearby.DataSource = _dsNearby;
			((TBTableView)tbvNearby).ShouldClick += tbvNearby_ShouldClick;

			lblUseStreamPrompt.Font = ThemeFont.SystemFontOfSizeThin(12);
			lblUseStreamPrompt.TextColor = ThemeColor.BlackTextColor;
			lblImageQualityPrompt.Font = ThemeFont.SystemFontOfSizeThin(12);
			lblImageQualityPrompt.TextColor = ThemeColor.BlackTextColor;

            // On close, the flag is set before saving, so changes raised from that point on are
            // ignored. A failure while saving is logged, not rethrown.
            Window.WillClose += (object sender, EventArgs e) =>
            {
                try
                {
                    _whenClose = true;

                    AirConfig.Share.SaveSetting(false);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "MCSettingController.WillClose");
                }
            };
        }

		/// <summary>
		/// Routes AirConfig changes by e.CallFrom. NearbyAlways reloads the trusted list,
		/// DoNotDisburb refreshes the switch image and Tag, the two unread options update the Dock
		/// count or the window tip count, and Language asks whether to restart. Other keys are
		/// ignored.
		/// </summary>
		void AirConfig_PropertyChanged (object sender, AirEventArgs e)
		{
			if (_whenClose)
				return;

			var conf = sender as AirConfig;
			var appdel = NSApplication.SharedApplication.Delegate as AppDelegate;
			var callFrom = e.CallFrom;

			switch (callFrom)
			{
				case "NearbyAlways":
				{
					loadNearbyDataSource ();
				}
					break;
				case "DoNotDisburb":
				{
					setbtnDisturbSwitchImage ();
				}
					break;
				case "ShowUnreadMessagesInDock":
				{
					appdel.MWController.ShowDockTipcount(conf.ShowUnreadMessagesInDock == 1);
				}
					break;
				case "ShowUnreadMessagesInWindow":
				{
					appdel.MCController.RefreshTipCount();
				}
					break;
				case "Language":
				{
					// On Yes, the window closes and AirSocket is told to switch language, without
					// login if the socket is invalid and with auto-login otherwise. The delegate
					// then receives the new language name.
					var alert = new AirAlert (Common.GetApplicationName (), 
					                          ResourcesHelper.GetString("Common_Yes"),
					                          ResourcesHelper.GetString("Common_No"), 
					                          ResourcesHelper.GetString ("Setting_DoNotDisturb_Restart"));
					
					var btn = alert.Alert.RunSheetModal (Window);
					
					if (btn == AirAlert.DefaultButton) {
						Window.Close ();

                        if (appdel.AirSocket.Invalid())
                        { GarroVik.AirSocket.Shares.OnCallbackForChangedLanguageNoLogin(); }
                        else
                        { GarroVik.AirSocket.Shares.OnCallbackForChangedLanguageAndAutoLogin(); }
                        appdel.CurrentLanguage = AirConfig.Share.LanguageName;	//重啟
					}
				}
					break;
			}
		}
		
		/// <summary>
		/// Pushes every stored value into the controls; it runs from WindowDidLoad and from Active.
		/// Any exception stops the remaining steps and is only logged.
		/// </summary>
		void loadSetting()
		{
			try
			{
				// These selections assume the menus already exist from InitControlTitles.
				btn_TransferFailedAlert.SelectItem(AirConfig.Share.TransferFailedAlert);
				btnAirMirrorClose.SelectItem ((int)AirConfig.Share.AirMirrorCloseType);
				btnLang.SelectItem((int)AirConfig.Share.Language);
				btnContactShowSort.SelectItem(AirConfig.Share.ContactDisplayOrder);
				btnContactSortMode.SelectItem(AirConfig.Share.ContactSortOrder);
				btnCloseNotifyTime.SelectItem((int)AirConfig.Share.CloseNotifyTime);
				btnCloseSMSTime.SelectItem((int)AirConfig.Share.CloseSMSNotifyTime);

				setbtnDisturbSwitchImage ();

				chkSoundRemind.State = AirConfig.Share.TurnVoicePrompts == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
				chkShowMsgCountInWin.State = AirConfig.Share.ShowUnreadMessagesInWindow == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
				chkShowDockMsgCount.State = AirConfig.Share.ShowUnreadMessagesInDock == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
				chkUseAirMirror.State = AirConfig.Share.UseAirMirror == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
				chkFullScreenDND.State = AirConfig.Share.FullScreenDND == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
				chkDisableSMS.State = AirConfig.Share.DontShowSMSContent == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
				chkHideDock.State = AirConfig.Share.HideDock ? NSCellStateValue.On : NSCellStateValue.Off;
				chkAutoStartup.State = AirConfig.Share.LaunchAtLogin == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
				chkAutoDownload.State = AirConfig.Share.AutoDownloadClound ? NSCellStateValue.On : NSCellStateValue.Off;

				// A stored UseStream selects index 0 for true and 1 for false. With nothing
				// stored, UseStreamDefalutValue 0 selects index 1 and any other value selects
				// index 0.
				if (AirConfig.Share.Exists("UseStream"))//取得上次儲存的值
                    btnUseStream.SelectItem(AirConfig.Share.UseStream ? 0 : 1);
                else if (AirConfig.Share.UseStreamDefalutValue == 0)//取不到則取預設值default
                    btnUseStream.SelectItem(1);
                else
                    btnUseStream.SelectItem(0);

				// Taken from the pop-up, so the prompt and the quality menu follow the index
				// actually selected.
				bool useStream = btnUseStream.IndexOfSelectedItem == 0;

                setlblUseStreamPrompt(useStream);
                setbtnImageQuality(useStream);

                loadNearbyDataSource ();
				setNormalSettingFrame ();
            }
            catch(Exception ex)
			{
				Log.Warning (ex, "loadsetting");
			}
		}

		void loadNearbyDataSource()
		{
			// A null result leaves the table as it was.
			var ls = AirConfig.Share.ReadNearbySection ("NearbyAlways");
			if (ls != null)
			{
				_dsNearby.Items = ls;
				tbvNearby.ReloadData();
			}
		}

		/// <summary>
		/// A click in column 2 on a valid row toggles that device's trusted flag. The row is
		/// redrawn, the change is written to the NearbyAlways section with the device id, name and
		/// IP, and it is reported as TrustedDeviceList with 1 or 0. Any other column, or row -1,
		/// does nothing.
		/// </summary>
		void tbvNearby_ShouldClick (NSTableView tableView, int row, int col)
		{
			try
			{
				if (col == 2 && row != -1)
				{
					var ds = tableView.DataSource as TBTableViewDataSourceForNearbySetting;
					if (ds != null)
					{
						// Guards against a row index beyond the current items.
						if (row < ds.Items.Count)
						{
							var item = ds.Items [row];
							if (item != null)
							{
								item.IsAlways = item.IsAlways ? false : true;
								
								tbvNearby.NeedsDisplay = true;
								
								AirConfig.Share.WriteNearbySection ("NearbyAlways", item.DeviceId, item.IsAlways ? "1" : "0", item.DeviceName, item.IPAddress);

                                TDConnector.Shares.Collect(null, AirModelKey.Setting, AirModelKey.TrustedDeviceList, item.IsAlways ? "1" : "0", FunctionSucceed.None);
                            }
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning (ex, "Setting.tbvNearby_ShouldClick");
			}
		}

		void setbtnDisturbSwitchImage()
		{
			// Value 1 shows the highlighted image; any other value shows the normal one.
			if (AirConfig.Share.DoNotDisburb == 1)
            { btnDisturbSwitch.Image = ResourcesHelper.GetImage("nDisturb-h.png"); }
            else
            { btnDisturbSwitch.Image = ResourcesHelper.GetImage("nDisturb.png"); }
            // The Tag holds the current state for btnDisturbSwitch_Action to flip.
            btnDisturbSwitch.Tag = AirConfig.Share.DoNotDisburb;
		}
		
		void initControlImages()
		{

		}
		
		/// <summary>
		/// Actions are bound in code, so each selector string must match an Export name in this
		/// class.
		/// </summary>
		void initControlActions()
		{
			this.btnAirMirrorClose.Action = new ObjCRuntime.Selector ("btnAirMirrorClose_Action:");
			this.btn_TransferFailedAlert.Action = new ObjCRuntime.Selector ("btn_TransferFailedAlert_Action:");
			this.btnContactShowSort.Action = new ObjCRuntime.Selector ("btnContactShowSort_Action:");
			this.btnContactSortMode.Action = new ObjCRuntime.Selector ("btnContactSortMode_Action:");
			this.btnDisturbSwitch.Action = new ObjCRuntime.Selector ("btnDisturbSwitch_Action:");
			this.btnLang.Action = new ObjCRuntime.Selector ("btnLang_Action:");
			this.btnRevFilePath.Action = new ObjCRuntime.Selector ("btnRevFilePath_Action:");
			this.btniCloudPath.Action = new ObjCRuntime.Selector ("btniCloudPath_Action:");
			this.btnScreenshotsPath.Action = new ObjCRuntime.Selector ("btnScreenshotsPath_Action:");
			this.chkSoundRemind.Action = new ObjCRuntime.Selector ("chkSoundRemind_Action:");
			this.chkShowDockMsgCount.Action = new ObjCRuntime.Selector ("chkShowDockMsgCount_Action:");
			this.chkShowMsgCountInWin.Action = new ObjCRuntime.Selector ("chkShowMsgCountInWin_Action:");
			this.chkUseAirMirror.Action = new ObjCRuntime.Selector ("chkUseAirMirror_Action:");
			this.btnCloseNotifyTime.Action = new ObjCRuntime.Selector ("btnCloseNotifyTime_Action:");
			this.btnCloseSMSTime.Action = new ObjCRuntime.Selector ("btnCloseSMSTime_Action:");
			this.chkFullScreenDND.Action = new ObjCRuntime.Selector ("chkFullScreenDND_Action:");
			this.chkDisableSMS.Action = new ObjCRuntime.Selector ("chkDisableSMS_Action:");
			this.chkHideDock.Action = new ObjCRuntime.Selector ("chkHideDock_Action:");
			this.chkAutoStartup.Action = new ObjCRuntime.Selector ("chkAutoStartup_Action:");
			this.chkAutoDownload.Action = new ObjCRuntime.Selector ("chkAutoDownload_Action:");
			this.btnUseStream.Action = new ObjCRuntime.Selector ("btnUseStream_Activated:");
			this.btnImageQuality.Action = new ObjCRuntime.Selector ("btnImageQuality_Activated:");
		}

		/// <summary>
		/// Maps pop-up index 0, 1 and 2 to HD, SD and LD, stored as DynamicImageQuality in stream
		/// mode and as NormalImageQuality otherwise; other indexes change nothing. The hint and
		/// layout are then refreshed and the index is reported.
		/// </summary>
		[Export ("btnImageQuality_Activated:")]
		void btnImageQuality_Activated(NSButton sender)
		{
            bool useStream = btnUseStream.IndexOfSelectedItem == 0;
            int imageQuality = (int)btnImageQuality.IndexOfSelectedItem;

			if (useStream)
			{
				switch(imageQuality)
				{
				case 0:
					AirConfig.Share.DynamicImageQuality = AirMirrorQualityEnum.HD;
					break;
				case 1:
					AirConfig.Share.DynamicImageQuality = AirMirrorQualityEnum.SD;
					break;
				case 2:
					AirConfig.Share.DynamicImageQuality = AirMirrorQualityEnum.LD;
					break;
				}
			}
			else
			{
				switch(imageQuality)
				{
				case 0:
					AirConfig.Share.NormalImageQuality = AirMirrorQualityEnum.HD;
					break;
				case 1:
					AirConfig.Share.NormalImageQuality = AirMirrorQualityEnum.SD;
					break;
				case 2:
					AirConfig.Share.NormalImageQuality = AirMirrorQualityEnum.LD;
					break;
				}
			}

			// A hint shows only for index 1 in stream mode, so the block height can change here.
			setlblImageQualityPrompt (useStream, imageQuality);
			setNormalSettingFrame ();

            //4品質  0-原圖 1-自動 2-速度優先
            collectBehavior(AirModelKey.ImageQuality, imageQuality.ToString());
		}

		[Export ("btnUseStream_Activated:")]
		void btnUseStream_Activated(NSButton sender)
		{
			// Index 0 of the mode pop-up means stream mode.
			var useStream = btnUseStream.IndexOfSelectedItem == 0;

            AirModelKey key = AirModelKey.None;
            // Compares the new selection with the stored UseStream before it is overwritten.
            // Selecting the mode already stored reports nothing.
            if (useStream && !AirConfig.Share.UseStream)
            {
                key = AirModelKey.SwitchToUseStream;
            }
            else if (!useStream && AirConfig.Share.UseStream)
            {
                key = AirModelKey.SwitchToSimple;
            }
            if(key != AirModelKey.None)
            {
                collectBehavior(key, "");
            }

            // The prompt, the quality menu and the layout are rebuilt for the new mode before
            // AirConfig.UseStream is written.
            setlblUseStreamPrompt (useStream);
            setbtnImageQuality(useStream);
			setNormalSettingFrame ();

			AirConfig.Share.UseStream = useStream;
            // Tooltips are recomputed because the visible controls and texts may have changed.
            setControlsTip();
		}

		/// <summary>
		/// Picks the hint text for the mode and measures it at the free width (superview width
		/// minus the pop-up's left edge minus 25, up to 200 high). viewMirrorMode height becomes
		/// pop-up height + 2 + text height + 6; for example 26 and 30 give 64.
		/// </summary>
		void setlblUseStreamPrompt(bool useStream)
		{
			if (useStream)
				lblUseStreamPrompt.StringValue = GarroVik.LocalizationExtensions.LocalString ("common_biz_setting_stream_hint");
			else
				lblUseStreamPrompt.StringValue = GarroVik.LocalizationExtensions.LocalString ("common_biz_setting_airmirror345_hint");
			
			var contentFrame = lblUseStreamPrompt.Superview.Frame;
			nfloat w = contentFrame.Width - btnUseStream.Frame.Left - 25;
			var size = lblUseStreamPrompt.Cell.CellSizeForBounds (new CGRect (0, 0, w, 200));
			nfloat h = btnUseStream.Frame.Height + 2 + size.Height + 6;
			// Placed directly under viewNormal; setNormalSettingFrame gives the final position.
			viewMirrorMode.Frame = new CGRect ((nfloat)0.0f, viewNormal.Frame.Y - h, contentFrame.Width, h);
			
			// The label sits 2 points below the pop-up and is as tall as the measured text.
			lblUseStreamPrompt.Frame = new CGRect (btnUseStream.Frame.Left, btnUseStream.Frame.Y - size.Height - 2, w, size.Height);
		}

		/// <summary>
		/// Stream mode lists three stream modes and selects from DynamicImageQuality: HD gives 0,
		/// SD gives 1, anything else 2. Normal mode lists HD, SD and LD, counting D_HD and D_SD as
		/// HD and SD.
		/// </summary>
		void setbtnImageQuality(bool useStream)
		{
			if (useStream)
				addNSPopupButtonItems (btnImageQuality, 
				                       LocalizationExtensions.LocalString ("am_setting_screen_qa_stream_quality_mode")
				                       + "|" + LocalizationExtensions.LocalString ("am_setting_screen_qa_stream_auto_select_mode")
				                       + "|" + LocalizationExtensions.LocalString ("am_setting_screen_qa_stream_speed_mode"),
				                       AirConfig.Share.DynamicImageQuality == AirMirrorQualityEnum.HD ? 0
				                       : AirConfig.Share.DynamicImageQuality == AirMirrorQualityEnum.SD ? 1 : 2);
			else
				addNSPopupButtonItems (btnImageQuality, 
				                       LocalizationExtensions.LocalString ("AirMirror_HD_Title")
				                       + "|" + LocalizationExtensions.LocalString ("AirMirror_SD_Title")
				                       + "|" + LocalizationExtensions.LocalString ("AirMirror_LD_Title"),
				                       (AirConfig.Share.NormalImageQuality == AirMirrorQualityEnum.HD
				                       || AirConfig.Share.NormalImageQuality == AirMirrorQualityEnum.D_HD) ? 0
				                       : (AirConfig.Share.NormalImageQuality == AirMirrorQualityEnum.SD
				                       || AirConfig.Share.NormalImageQuality == AirMirrorQualityEnum.D_SD)? 1 : 2);
			
			// The prompt follows the index actually selected after clamping.
			setlblImageQualityPrompt (useStream, (int)btnImageQuality.IndexOfSelectedItem);
		}

		/// <summary>
		/// With no hint, an empty slot 14 high is used, so the block is pop-up height + 14. With a
		/// hint, it is pop-up height + 2 + text height + 6. The width is measured from
		/// btnUseStream's left edge.
		/// </summary>
		void setlblImageQualityPrompt(bool useStream, int imageQuality)
		{
			string prompt = "";
			if (imageQuality == 1 & useStream)
				prompt = LocalizationExtensions.LocalString ("am_setting_screen_qa_stream_auto_select_hint");
			
			lblImageQualityPrompt.StringValue = prompt;
			
			var contentFrame = lblImageQualityPrompt.Superview.Frame;
			nfloat w = contentFrame.Width - btnUseStream.Frame.Left - 25;
			CGSize size = prompt.IsEmpty () ? new CGSize(0f, 14f) : lblImageQualityPrompt.Cell.CellSizeForBounds (new CGRect (0, 0, w, 200));
			nfloat h = btnImageQuality.Frame.Height + (prompt.IsEmpty () ? size.Height : 2 + size.Height + 6);
			// Y is moved down from its current value by h; setNormalSettingFrame then gives the
			// final position.
			viewImageQuality.Frame = new CGRect ((nfloat)0.0f, viewImageQuality.Frame.Y - h, contentFrame.Width, h);
			
			lblImageQualityPrompt.Frame = new CGRect (btnImageQuality.Frame.Left, btnImageQuality.Frame.Y - size.Height - 2, w, size.Height);
		}

		/// <summary>
		/// The stream and quality blocks are hidden when the socket is not connected,
		/// EnableUseStream is false, UseStreamDefalutValue is 2, or IsLessMacOS10x09 is true.
		/// Window height = visible block heights + 60 + title-bar height; for example 200 + 80 + 60
		/// + 22 = 362 when hidden.
		/// </summary>
		void setNormalSettingFrame()
		{
			bool anySet = AirSocket.Shares.SocketState != GarroVikStateEnum.Connected
				|| !AirConfig.Share.EnableUseStream
				|| AirConfig.Share.UseStreamDefalutValue == 2
				|| SeldeVia.Common.IsLessMacOS10x09 ();
			viewMirrorMode.Hidden = anySet;
			viewImageQuality.Hidden = anySet;

			// The title-bar and border height is the gap between the window frame and its content
			// view.
			nfloat frameHeight = Window.Frame.Height - Window.ContentView.Frame.Height;
			nfloat viewHeight = viewNormal.Frame.Height
				+ (anySet ? viewContact.Frame.Height : (viewContact.Frame.Height + viewMirrorMode.Frame.Height + viewImageQuality.Frame.Height))
				+ 60 + frameHeight;
			var frame = Window.Frame;
			nfloat vWidth = viewNormal.Frame.Width;
			// On IsEqualOrGreaterMacOS10x16 the origin is kept. Otherwise Y moves by the change in
			// height, so the top edge stays where it was.
			if (Common.IsEqualOrGreaterMacOS10x16 ())
				Window.SetFrame (new CGRect (frame.Left, frame.Y, frame.Width, viewHeight), true);
			else
				Window.SetFrame (new CGRect (frame.Left, frame.Y + (frame.Height - viewHeight), frame.Width, viewHeight), true);
			
			// Keeps resizeWindow's base frame in step with the new height.
			_frameWindow = Window.Frame;
			// The blocks are stacked top-down, each one's Y being the Y of the block above minus
			// its own height.
			if (anySet)
			{
				viewContact.Frame = new CGRect ((nfloat)0.0f, viewNormal.Frame.Y - viewContact.Frame.Height, vWidth, viewContact.Frame.Height);
			}
			else
			{
				viewMirrorMode.Frame = new CGRect ((nfloat)0.0f, viewNormal.Frame.Y - viewMirrorMode.Frame.Height, vWidth, viewMirrorMode.Frame.Height);
				viewImageQuality.Frame = new CGRect ((nfloat)0.0f, viewMirrorMode.Frame.Y - viewImageQuality.Frame.Height, vWidth, viewImageQuality.Frame.Height);
				viewContact.Frame = new CGRect ((nfloat)0.0f, viewImageQuality.Frame.Y - viewContact.Frame.Height, vWidth, viewContact.Frame.Height);
			}
		}

		[Export ("chkAutoDownload_Action:")]
		void chkAutoDownload_Action(NSButton sender)
		{
			// Stored as a bool and reported as "1" or "0".
			AirConfig.Share.AutoDownloadClound = chkAutoDownload.State == NSCellStateValue.On;
            collectBehavior(AirModelKey.AutoDownloadClound, AirConfig.Share.AutoDownloadClound ? "1" : "0");
        }
		#endregion
	}
}
