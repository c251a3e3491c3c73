using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// The screen's window events, its button and list handlers, and the task, text and web page
	/// helpers that the other pieces call.
	/// </summary>
	public partial class FileTransController : NSViewController, ICWindow
	{
		#region ICWindow
		public void Resize(ICWindowEventArgs e)
		{
			if (_currentRightView != null)
			{
				_currentRightView.Frame = new CGRect(CGPoint.Empty, viewRight.Frame.Size);
			}
		}

		/// <summary>
		/// Fills the device list from the socket's devices, then the fixed Nearby entry (fc.nearby), which
		/// opens the nearby view; an invalid socket empties it.
		/// </summary>
		public void Reload(ICWindowEventArgs e)
		{
			if (_dsDevices == null)
			{
				_dsDevices = new TBTableViewDataSourceForDevices("FileTransController", tbvDevices);
			}
			if (_dsDevices.TableView == null)
			{
				_dsDevices.TableView = tbvDevices;
			}
			if (_socket.Invalid())
			{
				_dsDevices.SetEmpty();
			}
			else
			{
				_dsDevices.Reload(_socket.UserDevices);
				_dsDevices.Add(new AirDevice() { DeviceID = AirDeviceKey.NearbyKey, Name = "Transfer_Nearby".LocalString(), IsValid = false, TransferFrom = AirTransferFrom.Nearby });
				tbvDevices.ReloadData();
			}
			if (e.IsActivated)
			{
				Active(e);
			}
		}

		public void WhenClose(ICWindowEventArgs e)
		{
			try
			{
				if (_socket != null)
				{
					_socket.CallBack -= airSocket_CallBack;
					_socket.TextCallback -= newRecvText;
				}
				TransferManager.Shares.TaskUpdate -= fileTransferUpdate;
				AirCloudManager.Shares.CallBack -= airCloud_CallBack;
				AirConfig.Share.PropertyChanged -= airConfig_PropertyChanged;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransController.WhenClose");
			}
		}

		/// <summary>
		/// Shows the current device, else the first one listed.
		/// </summary>
		public void Active(ICWindowEventArgs e)
		{
			if (_dsDevices == null || _dsDevices.Count == 0)
			{
				return;
			}
			int index = CurrentDevice == null ? -1 : _dsDevices.IndexOf(CurrentDevice);
			tbvDevices.OnSelectRow(index == -1 ? 0 : index);
		}

		public void Deactivate(ICWindowEventArgs e)
		{
		}

		public void Load(ICWindowEventArgs e)
		{
			if (e.Device != null)
			{
				CurrentDevice = e.Device;
				Active(e);
			}
		}

		public void AddOwner(ICWindowEventArgs e)
		{
		}

		public void SendAction(string actionName, params object[] args)
		{
		}
		#endregion

		#region Device list
		void tbvDevices_SelectionDidChange(object sender, ShouldSelectRowEventArg e)
		{
			if (_dsDevices == null || e.NewSelectedRow < 0 || e.NewSelectedRow >= _dsDevices.Count)
			{
				return;
			}
			var dev = _dsDevices[e.NewSelectedRow];
			CurrentDevice = dev;
			setlblTabDeviceName(dev);
			changeTabIcon(dev);
			switch (dev.TransferFrom)
			{
				case AirTransferFrom.Home:
				case AirTransferFrom.Nearby:
				case AirTransferFrom.Friend:
				case AirTransferFrom.Notification:
				case AirTransferFrom.Email:
					switchModuleView(dev.TransferFrom);
					break;
				default:
					settxtContentValue(dev.SendCache ?? "");
					CurrentRightView = viewRecord;
					changeActionButton(dev);
					changeActionEnable(dev, !dev.DisConnected);
					changeWebView(dev);
					break;
			}
		}

		bool tbvDevices_IsGroup(NSTableView tableView, int row)
		{
			return false;
		}

		/// <summary>
		/// The row's delete action: a friend is removed after the user confirms.
		/// </summary>
		void tbvDevices_Activated(object sender, EventArgs e)
		{
			var aFrd = sender as AirFriend;
			if (aFrd != null)
			{
				deleteFriend(aFrd);
			}
		}

		void tbvDevices_ShouldClick(NSTableView tableView, int row, int column)
		{
			if (row >= 0)
			{
				tbvDevices.OnSelectRow(row);
			}
		}

		void btnRefreshDevices_Activated(object sender, EventArgs e)
		{
			Reload(ICWindowEventArgs.Empty);
		}

		/// <summary>
		/// A name edit (editState 1) makes the name editable and gives it the focus; otherwise the
		/// label shows the device's name.
		/// </summary>
		void setlblTabDeviceName(AirDevice dev, string name = "", int editState = 0)
		{
			if (dev == null)
			{
				return;
			}
			dev.EditState = editState;
			lblTabDeviceName.StringValue = name.IsNotEmpty() ? name : (dev.DisplayName ?? "");
			lblTabDeviceName.Editable = editState == 1;
			if (editState == 1 && View.Window != null)
			{
				View.Window.MakeFirstResponder(lblTabDeviceName);
			}
		}

		/// <summary>
		/// Shows the send controls that the device's kind of transfer uses.
		/// </summary>
		void changeActionButton(AirDevice dev)
		{
			bool isFriend = dev.TransferFrom == AirTransferFrom.Friend;
			btnScreenShot.Hidden = isFriend;
			btnSendClipboard.Hidden = isFriend;
			btnGetClipboard.Hidden = isFriend;
		}
		#endregion

		#region Nearby and friends
		void nearbyDelegate_Activate(object sender, EventArgs e)
		{
			showTaskInFinder(sender as TaskInfo);
		}

		void tbvNearbyTrans_DoubleClick(object sender, EventArgs e)
		{
			var ds = tbvNearbyTrans.DataSource as TBTableViewDataSourceForNearbyTransfer;
			var row = (int)tbvNearbyTrans.SelectedRow;
			if (ds != null && row >= 0 && row < ds.Count)
			{
				showTaskInFinder(ds[row]);
			}
		}

		void showTaskInFinder(TaskInfo task)
		{
			if (task != null && (File.Exists(task.FilePath) || Directory.Exists(task.FilePath)))
			{
				NSWorkspace.SharedWorkspace.SelectFile(task.FilePath, "");
			}
		}

		void setimgNoNearbyRecord()
		{
			imgNoNearbyRecord.Hidden = tbvNearbyTrans.RowCount > 0;
		}

		void showNearbyTransRecord()
		{
			if (_popoverNearbyRecord == null)
			{
				_popoverNearbyRecord = new NSPopover();
				_popoverNearbyRecord.Behavior = NSPopoverBehavior.Transient;
				_popoverNearbyRecord.ContentViewController = new NSViewController() { View = viewNearbyRecord };
			}
			setimgNoNearbyRecord();
			_popoverNearbyRecord.Show(btnShowNearbyRecord.Bounds, btnShowNearbyRecord, NSRectEdge.MaxYEdge);
		}

		void closeNearbySearch()
		{
			AirConfig.Share.NearbyShowState = NearbyShowEnum.Unknow;
			fillNearbys(AirConfig.Share.NearbyShowState);
		}

		void btnStartNearby_Activated(object sender, EventArgs e)
		{
			AirConfig.Share.NearbyShowState = NearbyShowEnum.Nearby;
			_socket.CreateBonjour();
			fillNearbys(AirConfig.Share.NearbyShowState);
		}

		void btnCloseNearby_Activated(object sender, EventArgs e)
		{
			closeNearbySearch();
		}

		void btnNotScanTip_Activated(object sender, EventArgs e)
		{
			showNotFoundPopover();
		}

		/// <summary>
		/// A click on a tile: the tile's view raises it with itself as sender.
		/// </summary>
		void collectionView_Activated(object sender, EventArgs e)
		{
			var dev = (sender as TBCollectionItemView)?.Device;
			if (dev != null)
			{
				bringDeviceRowToTop(dev, CurrentDevice, true);
			}
		}

		void collectionView_SelectedDidChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Files dropped on a tile: the tile's icon raises it with itself as sender.
		/// </summary>
		void collectionView_DragFiles(object sender, NSUrl[] urls)
		{
			var dev = (sender as ActionView)?.Object as AirDevice;
			if (dev != null && urls != null)
			{
				sendFiles(dev, urls);
			}
		}

		/// <summary>
		/// Lists the friends of the account; without one the "no friend" view shows.
		/// </summary>
		void fillFriends()
		{
			if (CurrentRightView != viewNearbyAndFriend)
			{
				return;
			}
			btnCloseNearby.Hidden = true;
			btnShowNearbyRecord.Hidden = true;
			lblNearbyAndFriend.StringValue = ResourcesHelper.GetString("Transfer_Friend");
			viewNoRecord.RemoveFromSuperview();
			viewNearbyMask.RemoveFromSuperview();
			viewScanNearby.RemoveFromSuperview();
			scrvCollection.RemoveFromSuperview();
			viewFriendNone.RemoveFromSuperview();
			var friends = _socket.Friends;
			if (friends == null || friends.Count == 0)
			{
				addSubView(viewNearbyAndFriendContent, viewFriendNone, CGPoint.Empty, viewNearbyAndFriendContent.Frame.Size);
				return;
			}
			addSubView(viewNearbyAndFriendContent, scrvCollection, CGPoint.Empty, viewNearbyAndFriendContent.Frame.Size);
			_arrayController = new NSArrayController();
			foreach (AirFriend f in friends)
			{
				_arrayController.AddObject(f);
			}
			collectionView.Content = _arrayController.ArrangedObjects();
		}

		void removeFriend(AirFriend aFrd)
		{
			_socket.Friends.Remove(aFrd);
			if (_dsDevices != null && _dsDevices.IndexOf(aFrd) != -1)
			{
				_dsDevices.Remove(aFrd);
				tbvDevices.ReloadData();
			}
			fillFriends();
		}

		/// <summary>
		/// Asks for the friend's email in a sheet; a valid answer sends the request.
		/// </summary>
		void btnAddFriend_Activated(object sender, EventArgs e)
		{
			TBSheetWindowController sheetWindowController = null;
			sheetWindowController = new TBSheetWindowController(1, new Action<NSButton, int, object>((button, code, obj) =>
			{
				button.Window.Close();
				var aFrd = obj as AirFriend;
				if (code == 1 && aFrd != null && aFrd.IsValid)
				{
					_socket.OnCallBack(AirMsgType.FriendAddPending, aFrd);
					_socket.OnCallBack(AirMsgType.NewAlert, new AirAlert("", ResourcesHelper.GetString("Common_OK"), ResourcesHelper.GetString("Transfer_Friend_Request")) { Icon = ResourcesHelper.GetImage("send_request.png") });
				}
			}));
			sheetWindowController.Window.WillClose += (sender1, e1) =>
			{
				AppDelegate.Share.EndSheet(sheetWindowController.Window);
			};
			_socket.OnCallBack(AirMsgType.NewAlert, sheetWindowController);
		}

		void btnAddFriendFromEmail_Activated(object sender, EventArgs e)
		{
			btnAddFriend_Activated(sender, e);
		}
		#endregion

		#region Tasks
		/// <summary>
		/// The device's task list, created empty on first use; never null.
		/// </summary>
		List<TaskInfo> getTaskList(string deviceId)
		{
			List<TaskInfo> tasks;
			if (!_dictTask.TryGetValue(deviceId ?? "", out tasks))
			{
				tasks = new List<TaskInfo>();
				_dictTask[deviceId ?? ""] = tasks;
			}
			return tasks;
		}

		/// <summary>
		/// A task that sends the file or folder at path to dev; null when the file cannot be read,
		/// or it is a folder and the account may not send folders.
		/// </summary>
		TaskInfo getNewTaskInfo(AirDevice dev, string path)
		{
			TaskInfo info = null;
			try
			{
				FileInfo fileInfo = new FileInfo(path);
				bool isDirectory = !fileInfo.Exists;
				if (isDirectory)
				{
					if (dev == null || dev.TransferFrom == AirTransferFrom.Friend || !_socket.User.AllowSendFolder)
					{
						return null;
					}
				}
				info = new TaskInfo();
				info.FilePath = path;
				info.ProgressValue = 0;
				info.Device = dev;
				info.IsFromMainForm = true;
				info.TransferFrom = dev == null ? AirTransferFrom.Email : dev.TransferFrom;
				if (dev != null && dev.TransferFrom == AirTransferFrom.Friend)
				{
					info.IsCloud = true;
				}
				if (isDirectory)
				{
					List<string> all = new List<string>();
					long size = FileHelper.GetChildrenPath(ref all, path, null);
					info.Type = TaskTypeEnum.Directory;
					info.FileName = all[0];
					info.FileSize = size;
					info.IsDirectory = true;
					info.Children = all;
					if (!info.FilePath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
					{
						info.FilePath += "/";
					}
				}
				else
				{
					info.FileName = Path.GetFileName(path);
					info.FileSize = fileInfo.Length;
				}
				info.Image = NSImage.ImageNamed(info.GetDefaultIcon());
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransController.getNewTaskInfo");
			}
			return info;
		}

		void addTask(TaskInfo info)
		{
			if (info.Device != null)
			{
				getTaskList(info.Device.DeviceID).Add(info);
			}
			TransferManager.Shares.Add(info);
		}

		void sendFiles(AirDevice dev, NSUrl[] urls)
		{
			foreach (NSUrl url in urls)
			{
				var info = getNewTaskInfo(dev, url.Path);
				if (info != null)
				{
					addTask(info);
				}
			}
			fillTasksData(dev);
		}

		/// <summary>
		/// Shows the device's tasks in the conversation page when it is the current device.
		/// </summary>
		void fillTasksData(AirDevice dev)
		{
			if (dev != null && dev.Equals(CurrentDevice))
			{
				btnDeleteMode.Enabled = getTaskList(dev.DeviceID).Count > 0;
				changeWebView(dev);
			}
		}

		void fileTransferUpdate(TaskInfo task, EventArgs e)
		{
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(() => fileTransferUpdate(task, e));
				return;
			}
			if (task != null && task.Device != null)
			{
				var tasks = getTaskList(task.Device.DeviceID);
				if (!tasks.Contains(task))
				{
					tasks.Add(task);
				}
				fillTasksData(task.Device);
			}
		}

		void btnSelectFile_Activated(object sender, EventArgs e)
		{
			selectAndSend(true, false);
		}

		void btnSelectFolder_Activated(object sender, EventArgs e)
		{
			selectAndSend(false, true);
		}

		void selectAndSend(bool canChooseFiles, bool canChooseDirectories)
		{
			var dev = CurrentDevice;
			if (dev == null)
			{
				return;
			}
			var panel = NSOpenPanel.OpenPanel;
			panel.CanChooseFiles = canChooseFiles;
			panel.CanChooseDirectories = canChooseDirectories;
			panel.AllowsMultipleSelection = true;
			if (panel.RunModal() == 1)
			{
				sendFiles(dev, panel.Urls);
			}
		}

		/// <summary>
		/// Lets the user capture a part of the screen, then sends the picture to the device.
		/// </summary>
		void btnScreenShot_Activated(object sender, EventArgs e)
		{
			var dev = CurrentDevice;
			if (dev == null)
			{
				return;
			}
			TDConnector.Shares.Collect(dev, AirModelKey.FileTransfer, AirModelKey.ClickScreenShot);
			string file = Path.Combine(SeldeVia.Folder.CacheScreenShot, SeldeVia.Common.NewGuid() + ".png");
			ThreadManager.ShareInstance.Add("FileTransController.ScreenShot", () =>
			{
				try
				{
					using (var process = System.Diagnostics.Process.Start("screencapture", "-i \"" + file + "\""))
					{
						process.WaitForExit();
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "FileTransController.btnScreenShot_Activated");
				}
				if (File.Exists(file))
				{
					this.BeginInvokeOnMainThread(() => sendFiles(dev, new NSUrl[] { NSUrl.FromFilename(file) }));
				}
			});
		}

		void btnDeleteMode_Activated(object sender, EventArgs e)
		{
			box_DeleteMod.Hidden = false;
		}

		void btnCancel_Activated(object sender, EventArgs e)
		{
			_lstDelFiles.Clear();
			box_DeleteMod.Hidden = true;
		}

		/// <summary>
		/// Deletes the chosen tasks of the current device and leaves the delete mode.
		/// </summary>
		void btnDelete_Activated(object sender, EventArgs e)
		{
			var dev = CurrentDevice;
			if (dev != null)
			{
				var tasks = getTaskList(dev.DeviceID);
				foreach (var task in tasks.FindAll(aa => _lstDelFiles.Contains(aa.Identify)))
				{
					TransferManager.Shares.Delete(task);
					tasks.Remove(task);
				}
				fillTasksData(dev);
			}
			btnCancel_Activated(sender, e);
		}

		void btnDeleteAll_Activated(object sender, EventArgs e)
		{
			var dev = CurrentDevice;
			if (dev != null)
			{
				var tasks = getTaskList(dev.DeviceID);
				foreach (var task in tasks.ToArray())
				{
					TransferManager.Shares.Delete(task);
				}
				tasks.Clear();
				fillTasksData(dev);
			}
			btnCancel_Activated(sender, e);
		}
		#endregion

		#region Text
		void performDrag(object sender, EventArgs e)
		{
			var dev = CurrentDevice;
			if (dev == null)
			{
				return;
			}
			try
			{
				NSPasteboard pasteboard = (sender as NSDraggingInfo).DraggingPasteboard;
				List<NSUrl> lstUrl = new List<NSUrl>();
				for (uint i = 0; i < pasteboard.PasteboardItems.Length; i++)
				{
					string urlname = pasteboard.PasteboardItems[i].GetStringForType(AirHelper.DraggingPasteboardKey);
					if (urlname.IsNotEmpty())
					{
						lstUrl.Add(NSUrl.FromString(urlname));
					}
				}
				if (lstUrl.Count > 0)
				{
					sendFiles(dev, lstUrl.ToArray());
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransController.PerformDrag");
			}
		}

		NSDragOperation draggingUpdated(NSDraggingInfo sender)
		{
			bool isValidURL = false;
			try
			{
				var items = sender.DraggingPasteboard.PasteboardItems;
				for (uint i = 0; i < items.Length; i++)
				{
					string urlname = items[i].GetStringForType(AirHelper.DraggingPasteboardKey);
					if (urlname.IsNotEmpty())
					{
						var fileurl = NSUrl.FromString(urlname);
						isValidURL = File.Exists(fileurl.Path) || Directory.Exists(fileurl.Path);
						if (isValidURL)
						{
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransController.draggingUpdated");
			}
			return isValidURL ? NSDragOperation.Copy : NSDragOperation.None;
		}

		/// <summary>
		/// Shift+Return adds a line; Return sends the text.
		/// </summary>
		void txtContent_InsertNewLine(object sender, string e)
		{
			try
			{
				var evt = View.Window == null ? null : View.Window.CurrentEvent();
				if (evt != null && (evt.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
				{
					txtContent.InsertText(new NSString("\n"));
					return;
				}
				if (btnSend.Enabled)
				{
					sendText();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FileTransController.txtContent_KeyDown");
			}
		}

		/// <summary>
		/// Sends the typed text to the current device as a text task, and empties the field.
		/// </summary>
		void sendText()
		{
			var dev = CurrentDevice;
			if (dev == null)
			{
				return;
			}
			// U+2028 is the line separator the text view may insert; U+FFFC marks where an
			// attachment sat.
			var c = txtContent.Value.Replace("\u2028", "\n").Replace("\uFFFC", "").TrimEnd();
			settxtContentValue("");
			dev.SendCache = "";
			if (string.IsNullOrEmpty(c))
			{
				return;
			}
			var taskItem = new TaskInfo() { Type = TaskTypeEnum.Text, Body = c, Device = dev, TransferFrom = dev.TransferFrom, CreateTime = DateTime.Now, Status = TaskStatusEnum.Wait, IsDownload = false };
			addTask(taskItem);
			fillTasksData(dev);
		}

		void cleartxtContentStyle()
		{
			txtContent.TypingAttributes = new NSDictionary();
			txtContent.Font = ThemeFont.SystemFontRegular;
			txtContent.TextColor = ThemeColor.BlackTextColor;
		}

		void settxtContentValue(string value)
		{
			txtContent.Value = value ?? "";
			cleartxtContentStyle();
		}

		void newRecvText(object sender, EventArgs e)
		{
			var dev = sender as AirDevice;
			if (dev != null)
			{
				this.BeginInvokeOnMainThread(() => fillTasksData(dev));
			}
		}

		/// <summary>
		/// Sets the device's clipboard to the text of the Mac's clipboard.
		/// </summary>
		void btnSendClipboard_Activated(object sender, EventArgs e)
		{
			var dev = CurrentDevice;
			var text = NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSStringType);
			if (dev == null || text.IsEmpty())
			{
				return;
			}
			ThreadManager.ShareInstance.Add("FileTransController.SendClipboard", () =>
			{
				var postData = new System.Collections.Specialized.NameValueCollection { { "type", "text" }, { "content", text } };
				_socket.GetDataFromPhone(dev, SeldeVia.AirPhoneInterface.URL_CLIPBOARD_SET, postData: postData, fromModule: "FileTransController.SendClipboard");
			});
		}

		/// <summary>
		/// Puts the text of the device's clipboard on the Mac's clipboard.
		/// </summary>
		void btnGetClipboard_Activated(object sender, EventArgs e)
		{
			var dev = CurrentDevice;
			if (dev == null)
			{
				return;
			}
			ThreadManager.ShareInstance.Add("FileTransController.GetClipboard", () =>
			{
				var result = _socket.GetDataFromPhone(dev, SeldeVia.AirPhoneInterface.URL_CLIPBOARD_GET, fromModule: "FileTransController.GetClipboard");
				var json = result.JsonObject;
				if (json != null && json.ContainsKey("content"))
				{
					string content = json.GetString("content", false);
					this.BeginInvokeOnMainThread(() =>
					{
						NSPasteboard.GeneralPasteboard.DeclareTypes(new string[] { NSPasteboard.NSStringType.ToString() }, null);
						NSPasteboard.GeneralPasteboard.SetStringForType(content, NSPasteboard.NSStringType);
					});
				}
			});
		}

		void btnEmoji_Activated(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Sends the app's log files to the device.
		/// </summary>
		void btnSendLog_Activated(object sender, EventArgs e)
		{
			var dev = CurrentDevice;
			if (dev == null || !Directory.Exists(SeldeVia.Folder.LogsFolder))
			{
				return;
			}
			var urls = Directory.GetFiles(SeldeVia.Folder.LogsFolder).Where(file => file.StartsWith(Log.DefaultLogFile, StringComparison.Ordinal)).Select(file => NSUrl.FromFilename(file)).ToArray();
			sendFiles(dev, urls);
		}
		#endregion

		#region Rename
		void btnRenameSave_Activated(object sender, EventArgs e)
		{
			var dev = CurrentDevice;
			if (dev != null && txtRename.StringValue.IsNotEmpty())
			{
				setlblTabDeviceName(dev, txtRename.StringValue);
			}
			viewRename.Hidden = true;
			changeRenameHighlighted(false);
		}

		void btnRenameSkip_Activated(object sender, EventArgs e)
		{
			viewRename.Hidden = true;
			changeRenameHighlighted(false);
		}
		#endregion

		#region Email and web pages
		void btnComopseAnother_Activated(object sender, EventArgs e)
		{
			clearEmailContent();
			viewEmailSuccess.Hidden = true;
		}

		void btnEmailGuideGo_Activated(object sender, EventArgs e)
		{
			_hasClickEmailGuideGo = true;
			viewEmailGuide.Hidden = true;
		}

		void btnEmailGuideNoTip_Activated(object sender, EventArgs e)
		{
			viewEmailGuide.Hidden = true;
		}

		void imgNoRecord_ButtonClick(object sender, EventArgs e)
		{
			Reload(ICWindowEventArgs.Empty);
		}

		/// <summary>
		/// Calls a function of the email page through its "PC_API" bridge; clear reloads the page
		/// instead, which empties it.
		/// </summary>
		void webSendEmailCallWebScript(string method, string json, bool clear = false)
		{
			var web = mailWebView.ToObject<TBWebView>();
			if (web == null)
			{
				return;
			}
			if (clear)
			{
				web.Reload(this);
			}
			else if (method.IsNotEmpty())
			{
				web.CallWebScriptMethod("PC_API", new NSString(method), new NSString(json ?? ""));
			}
		}

		/// <summary>
		/// Calls a function of the notification page through its "PC_API" bridge.
		/// </summary>
		void webNotifyWebScript(string type, string method, string json)
		{
			if (!string.IsNullOrEmpty(method) && type == "sysnotification")
			{
				sysNotifyWebView.ToObject<TBWebView>()?.CallWebScriptMethod("PC_API", new NSString(method), new NSString(json ?? ""));
			}
		}

		/// <summary>
		/// Shows the conversation page of the device.
		/// </summary>
		void changeWebView(AirDevice dev)
		{
			_currentFileWebView = homeWebView as TBWebView;
			changeTabIcon(dev);
		}

		void initWewView()
		{
			initHomeWebview();
		}
		#endregion

		void airSocket_CallBack(object sender, AirEventArgs e)
		{
			switch (e.Type)
			{
				case AirMsgType.DeviceNameChanged:
					this.BeginInvokeOnMainThread(() => deviceChanged(e));
					break;
				case AirMsgType.NearbyDeviceFound:
				case AirMsgType.NearbyDeviceRemove:
					this.BeginInvokeOnMainThread(() => fillNearbys(AirConfig.Share.NearbyShowState));
					break;
			}
		}
	}
}
