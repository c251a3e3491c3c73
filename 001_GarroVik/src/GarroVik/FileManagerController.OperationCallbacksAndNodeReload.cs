using System;
using System.IO;
using System.Collections.Generic;
using Foundation;
using AppKit;
using Newtonsoft.Json.Linq;
using SeldeVia;

namespace GarroVik
{
	public partial class FileManagerController : NSViewController, ICWindow
	{

		#region upload file send to server
		/// <summary>
		/// Reports an upload's result to the server as one JSON body. The body is built and posted
		/// inside a delegate started by ThreadManager under the name "postUploadDataToServer", not
		/// on the calling thread.
		/// </summary>
		void postUploadDataToServer(AirFileOperateArgs e)
		{
			ThreadManager.Shares.Start("postUploadDataToServer", delegate
			{
				JObject json = new JObject();
				// When AirSocket.Shares.Invalid() is true, the placeholder "unknow" is sent and
				// User is not read; the same rule applies to "country" below.
				json.Add("account_id", AirSocket.Shares.Invalid() ? "unknow" : AirSocket.Shares.User.AccountId); //account_id	帐号ID
				json.Add("filesize", e.FileSize); //filesize	文件大小
				json.Add("uploaded_size", e.ReceivedSize); //uploaded_size	已发送大小
				// Only two states get their own code: Cancel sends "2" and Completed sends "1".
				// Every other state, including failures, falls into the default and sends "0".
				switch (e.State)
				{ //status	发送状态	0未完成;1完成;2取消
					case AirCloudStateEnum.Cancel:
						json.Add("status", "2");
						break;
					case AirCloudStateEnum.Completed:
						json.Add("status", "1");
						break;
					default:
						json.Add("status", "0");
						break;
				}
				// cost_time is worked out from CreateTime by DateTimeHelper, while upload_time
				// sends CreateTime unchanged.
				json.Add("cost_time", DateTimeHelper.ToDifferenceFromMillSeconds(e.CreateTime)); //cost_time		总用时 单位s
				json.Add("upload_time", e.CreateTime); //upload_time	发送时间 单位s
				// filename and file_type both come from SourceFile. For example, "/tmp/a.tar.gz"
				// gives filename "a.tar", and GetExtension returns ".gz", which TrimStart turns
				// into "gz".
				json.Add("filename", Path.GetFileNameWithoutExtension(e.SourceFile)); //filename	文件名 不带路径
				json.Add("app_ver", Common.GetSoftVersion()); //app_ver	PC软件版本
				json.Add("file_type", Path.GetExtension(e.SourceFile).TrimStart('.')); //	file_type	文件后缀
				json.Add("error_info", (e.Message ?? "")); //error_info	发送出错信息
				json.Add("country", AirSocket.Shares.Invalid() ? "unknow" : AirSocket.Shares.User.Country); //country	连接用户所在国家
				json.Add("error_code", ""); //error_code	错误码
				json.Add("device_id", _device.DeviceID); //device_id	设备ID
				json.Add("device_type", AirHelper.Device_Type); //device_type	设备类型
				// Sent as "1" only when the device status is Wan; any other status sends "0".
				json.Add("is_remote", _device.Status == AirDeviceStatus.Wan ? "1" : "0"); //is_remote	连接手机所采用的连接方式
				// path is the directory of the remote Target node and is empty when there is no
				// Target. pc_path is the directory of the local SourceFile and is empty when
				// SourceFile is empty.
				json.Add("path", e.Target == null ? "" : Path.GetDirectoryName(e.Target.FullName)); //path	对端保存路径
				json.Add("pc_path", e.SourceFile.IsEmpty() ? "" : Path.GetDirectoryName(e.SourceFile)); //pc_path	本地文件绝对路径
                // Formatting.None produces compact JSON on a single line before it is posted.
                string strJSON = json.ToString(Newtonsoft.Json.Formatting.None);
                WebHelper.Share.PostStringForJson(AirSetting.UrlFileManagerOfUpload, strJSON);
			});
		}
		#endregion

		#region download file send to server
		/// <summary>
		/// Builds the same payload as postUploadDataToServer with a few differences. The keys are
		/// downloaded_size and download_time, pc_path comes from DestFile (the local file of a
		/// download), and the body goes to the download URL.
		/// </summary>
		void postDownloadDataToServer(AirFileOperateArgs e)
		{
            ThreadManager.Shares.Start("postDownloadDataToServer", delegate
            {
				JObject json = new JObject();
				json.Add("account_id", AirSocket.Shares.Invalid() ? "unknow" : AirSocket.Shares.User.AccountId); //account_id	帐号ID
				json.Add("filesize", e.FileSize); //filesize	文件大小
				json.Add("downloaded_size", e.ReceivedSize); //downloaded_size	已发送大小
				switch (e.State)
				{ //status	发送状态	0未完成;1完成;2取消
					case AirCloudStateEnum.Cancel:
						json.Add("status", "2");
						break;
					case AirCloudStateEnum.Completed:
						json.Add("status", "1");
						break;
					default:
						json.Add("status", "0");
						break;
				}
				json.Add("cost_time", DateTimeHelper.ToDifferenceFromMillSeconds(e.CreateTime)); //cost_time		总用时 单位s
				json.Add("download_time", e.CreateTime); //download_time	发送时间 单位s
				json.Add("filename", Path.GetFileNameWithoutExtension(e.SourceFile)); //filename	文件名 不带路径
				json.Add("app_ver", Common.GetSoftVersion()); //app_ver	PC软件版本
				json.Add("file_type", Path.GetExtension(e.SourceFile).TrimStart('.')); //	file_type	文件后缀
				json.Add("error_info", (e.Message ?? "")); //error_info	发送出错信息
				json.Add("country", AirSocket.Shares.Invalid() ? "unknow" : AirSocket.Shares.User.Country); //country	连接用户所在国家
				json.Add("error_code", ""); //error_code	错误码
				json.Add("device_id", _device.DeviceID); //device_id	设备ID
				json.Add("device_type", AirHelper.Device_Type); //device_type	设备类型
				json.Add("is_remote", _device.Status == AirDeviceStatus.Wan ? "1" : "0"); //is_remote	连接手机所采用的连接方式
				json.Add("path", e.Target == null ? "" : Path.GetDirectoryName(e.Target.FullName)); //path	对端保存路径
				// For a download the local file is DestFile, so pc_path is taken from it rather
				// than from SourceFile.
				json.Add("pc_path", e.DestFile.IsEmpty() ? "" : Path.GetDirectoryName(e.DestFile)); //pc_path	本地文件绝对路径
                string strJSON = json.ToString(Newtonsoft.Json.Formatting.None);
                WebHelper.Share.PostStringForJson(AirSetting.UrlFileManagerOfDownload, strJSON);
            });
		}
		#endregion

		#region delete file branch
		/// <summary>
		/// Reacts to each state event of a delete operation; airfileadapter_Callback calls it on
		/// the main thread. Each state chooses which tip to show or hide and which views to reload.
		/// </summary>
		void deleteOperate_Callback(AirFileOperateArgs e)
		{
			string fromModule = string.Format("deleteOperate_Callback->Operate={0},State={1}", e.Operate, e.State);

			// Events for a catalog other than the one currently shown, or arriving when no catalog
			// is current, are dropped before they can touch the tips or trees.
			if (_currCatalogNode == null || _currCatalogNode.CompareTo(e.OperateCatalog) == false)
			{
				return;
			}

			// A catalog whose FullName contains "#picture#" counts as a photo catalog, and this
			// flag is handed to the tip helpers.
			bool isPhoto = e.OperateCatalog.FullName.ContainsEx("#picture#", false);


			switch (e.State)
			{
				case AirCloudStateEnum.LinkDevice:
					showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("Transfer_Connecting"),
								false, 0, false, isPhoto);
					break;
				// After the offline tip, a photo catalog also reloads its photos through
				// after_loadPhotos on the current node.
				case AirCloudStateEnum.DeviceOffLine:
					showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("File_Offline_Tip"), false, 3, false, isPhoto);
					if (_currCatalogNode != null)
					{
						if (_currCatalogNode.FullName.ContainsEx("#picture#", false))
							after_loadPhotos(_currCatalogNode, false);
					}
					break;
				case AirCloudStateEnum.DeviceOnLine:
					hideGuidTip(fromModule, true, false);
					break;
				// If DestFile is set and contains the outline root's FullName (an IndexOf search,
				// not a prefix test), an exact match with AirFileAdapter.RootPath shows the
				// system-root tip; anything else under the root shows the not-authorized tip. An
				// empty DestFile also shows not-authorized, while a DestFile outside the root only
				// hides the tip.
				case AirCloudStateEnum.NoPermission:
					hideGuidTip(fromModule, true, false);
					if (e.DestFile.IsNotEmpty())
					{
						if (e.DestFile.IndexOf(this._outlineFileDelegate.RootNode.Root.FullName, 0, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							if (e.DestFile.Compare(AirFileAdapter.RootPath))
							{
								showSystemRootNotPermissionTip();
							}
							else
							{
								showDeviceNotAuthorizeTip(fromModule);
							}
						}
					}
					else
					{
						showDeviceNotAuthorizeTip(fromModule);
					}
					break;
				case AirCloudStateEnum.Start:
					showGuidTip(fromModule, viewContent, "");

					// showviewContent runs only when a refresh's target root carries a Tag whose
					// path equals the device root or the SD card path.
					if (e.Operate == AirFileOperateEnum.Refresh && e.Target != null && e.Target.Root != null && e.Target.Root.Tag != null)
					{
						AirFileNode node = e.Target.Root.Tag;
						if (node != null) {
							if (node.FullName.Compare(AirFileAdapter.RootPath) || node.FullName.Compare(_fileAdapter.SDCard_Path))
								showviewContent(true, false, _currCatalogNode, true);
						}
					}

					// A refresh of the root empties the outline's children and the browser first,
					// so nothing from the old tree stays on screen while the reload runs.
					if (e.Operate == AirFileOperateEnum.Refresh && e.IsRefreshRoot)
					{
						_outlineFileDelegate.RootNode.Children.Clear();
						_browserFileDelegate.Clear();
					}
					break;
				// End hides the tip and reloads both views for every path in RefreshNodes. It then
				// fires the selection or activation handler that matches the current view: photos,
				// Gallery, or ColumnView. Any other show mode gets no activation.
				case AirCloudStateEnum.End:
					hideGuidTip(fromModule, true, false);

					if (e.RefreshNodes != null)
					{
						reloadNSBrowserByNodes(e.RefreshNodes);
						reloadNSOutlineByNodes(e.RefreshNodes, fromModule);
					}

					if (e.OperateCatalog.FullName.ContainsEx("#picture#", false))
					{
						browserPhoto_SelectionDidChange(browserPhoto, EventArgs.Empty);
					}
					else
					{
						if (showFileMode == FileShowModeEnum.Gallery)
						{
							// The remembered item is looked up again by FullName in the current
							// tree. It is selected only if the outline has a row for it, because
							// RowForItem returns -1 for items that are not visible.
							if (_outlineFileDelegate.LastItemOfAfterDelete != null)
							{
								AirFileNode node = _outlineFileDelegate.RootNode.FindNode(_outlineFileDelegate.LastItemOfAfterDelete.FullName, true);
								if (node != null)
								{
									nint row = outlineFile.RowForItem(node);
									if (row != -1)
									{
										outlineFile.SelectRow(row, false);
									}
								}
							}
							// Activation runs even when no row could be selected again.
							outlineFile_Activated(outlineFile, EventArgs.Empty);
						}
						else if (showFileMode == FileShowModeEnum.ColumnView)
						{
							browserFile_Activated(browserFile, EventArgs.Empty);
						}
					}
					break;
				// On failure the delete-fail tip is shown, and a photo catalog reloads its photos
				// the same way as in the offline case.
				case AirCloudStateEnum.Fail:
					showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("File_Delete_Fail_Tip"), false, 3, false, isPhoto);
					if (_currCatalogNode != null)
					{
						if (_currCatalogNode.FullName.ContainsEx("#picture#", false))
							after_loadPhotos(_currCatalogNode, false);
					}
					break;
				case AirCloudStateEnum.LinkDeviceFail:
					showLinkeDeviceFailTip(true, fromModule);
					break;
			}
		}
		#endregion

		#region other file operate
		/// <summary>
		/// Handles the state events of Rename and MoveTo, which airfileadapter_Callback sends here.
		/// It uses the same current-catalog guard as the delete handler.
		/// </summary>
		void otherOperate_Callback(AirFileOperateArgs e)
		{
			string fromModule = string.Format("otherOperate_Callback->Operate={0},State={1}", e.Operate, e.State);

			if (_currCatalogNode == null || _currCatalogNode.CompareTo(e.OperateCatalog) == false)
			{
				return;
			}

			bool isPhoto = _currCatalogNode.FullName.ContainsEx("#picture#", false);

			switch (e.State)
			{
				case AirCloudStateEnum.DeviceOnLine:
					hideGuidTip(fromModule, true, isPhoto);
					break;
				case AirCloudStateEnum.NoPermission:
					hideGuidTip(fromModule, true, false);
					if (e.DestFile.IsNotEmpty())
					{
						if (e.DestFile.IndexOf(this._outlineFileDelegate.RootNode.Root.FullName, 0, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							if (e.DestFile.Compare(AirFileAdapter.RootPath))
							{
								showSystemRootNotPermissionTip();
							}
							else
							{
								showDeviceNotAuthorizeTip(fromModule);
							}
						}
					}
					else
					{
						showDeviceNotAuthorizeTip(fromModule);
					}
					break;
				// Only MoveTo shows an OK alert with e.Message and the not-enough-space text; for
				// Rename the tip is simply hidden.
				case AirCloudStateEnum.DiskSpaceFail:
					hideGuidTip(fromModule, true, false);
					if (e.Operate == AirFileOperateEnum.MoveTo)
					{
						showTextAlertOK(e.Message,LocalizationExtensions.LocalString("Transfer_SpaceNotEnough"));
					}
					break;
				case AirCloudStateEnum.LinkDevice:
					showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("Transfer_Connecting"),
								showTimer: 0);
					break;
				case AirCloudStateEnum.DeviceOffLine:
					showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("File_Offline_Tip"),showTimer: 3);
					break;
				case AirCloudStateEnum.End:
					hideGuidTip(fromModule, true, isPhoto);
					// After a rename, any favorite stored for this device under the old path
					// (SourceFile) is changed to DestFile. The data sources are then updated, and
					// the parent's browser column and the node's outline row are reloaded.
					if (e.Operate == AirFileOperateEnum.Rename)
					{
						if (e.Target != null)
						{
							AirMyFavorite myfvrt = AirMyFavorite.GetInstance(AirSocket.Shares.User);
							if (myfvrt != null && myfvrt.Exists(_device.DeviceID,e.SourceFile))
							{
								myfvrt.Replace(_device.DeviceID,e.SourceFile,e.DestFile,true);
							}
							updateDatasourceForRename(e.SourceFile, e.Target);
							if (e.Target.Parent != null)
							{
								reloadNSBrowserByNode(e.Target.Parent, fromModule);
							}
							reloadNSOutlineByNode(e.Target,true, fromModule);
						}
					}
					else if (e.Operate == AirFileOperateEnum.MoveTo)
					{
						// The clipboard is cleared only when it holds a cut whose hash equals this
						// operation's HashCode. A clipboard holding any other copy or cut is kept.
						if (this._fileAdapter.Clipboard.GetHash().Compare(e.HashCode) && this._fileAdapter.Clipboard.IsCut)
						{
							this._fileAdapter.Clipboard.Clear();
						}
						if (e.Target != null)
						{
							reloadNSBrowserByNode(e.Target, fromModule);
							reloadNSOutlineByNode(e.Target, false, fromModule);
						}
						if (e.IsCut)
						{
							// For a cut, the source locations are also reloaded. "#myfavorite#" is
							// added when the move started from the favorites catalog, so that list
							// refreshes too.
							if (e.RefreshNodes != null)
							{
								if(e.OperateCatalog.IsEquals("#myfavorite#"))
								{
									e.RefreshNodes.Add("#myfavorite#");
								}
								reloadNSBrowserByNodes(e.RefreshNodes);
								reloadNSOutlineByNodes(e.RefreshNodes, fromModule);
							}
							// Each moved source that is still a favorite gets its path changed to
							// DestFile joined with Name, plus a trailing "/" for directories. For
							// example, moving directory "/a/b/" (Name "b") into "/c" gives
							// "/c/b/".
							if (e.SourceFiles != null && e.SourceFiles.Count > 0)
							{
								AirMyFavorite myfvrt = AirMyFavorite.GetInstance(AirSocket.Shares.User);
								foreach(var node in e.SourceFiles){
									if (myfvrt.Exists(_device.DeviceID, node.FullName))
									{
										string dest = Path.Combine(e.DestFile, node.Name) + (node.IsDirectory ? "/" : "");
										myfvrt.Replace(_device.DeviceID, node.FullName, dest, false);
										updateFavoriteForCut(node.FullName, e.DestFile);
									}
								}

								// The favorites are synced to the server and the target is
								// reloaded only when at least one Replace above left them dirty.
								if (myfvrt.IsDirty)
								{
            			        	myfvrt.SyncToServer(true);

									if (e.Target.Parent != null)
									{
										reloadNSBrowserByNode(e.Target.Parent, fromModule);
									}
									reloadNSOutlineByNode(e.Target,true, fromModule);
								}
							}
						}
					}
					// Only the End state disposes the args; the Fail and ExistsFile paths leave
					// them alone.
					e.Dispose();
					break;
				case AirCloudStateEnum.Fail:
					hideGuidTip(fromModule, true, isPhoto);
					if (e.Operate == AirFileOperateEnum.Rename)
					{
						// A message supplied with the event takes priority over the generic
						// rename-failure text.
						if (e.Message.IsNotEmpty())
						{
							showGuidTip(fromModule, viewContent, e.Message,
										showTimer: 3);
						}
						else
						{
							showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("File_Rename_Fail_Tip"),
							            showTimer: 3);
						}

						if (e.Target != null)
						{
							reloadNSOutlineByNode(e.Target, false, fromModule,true);
						}
					}
					else if (e.Operate == AirFileOperateEnum.MoveTo)
					{
						showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("File_CopyFile_Fail_Tip"),
									showTimer: 3);
					}
					break;
				case AirCloudStateEnum.LinkDeviceFail:
					showLinkeDeviceFailTip(true, fromModule);
					break;
				// Only a rename reports a name clash: it shows the exists tip and reloads the
				// target's outline row. Other operations only hide the tip.
				case AirCloudStateEnum.ExistsFile:
					{ //Exists File
						hideGuidTip(fromModule, true, false);
						if (e.Operate == AirFileOperateEnum.Rename)
						{
							showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("File_Rename_Exists_Fail_Tip"),
										showTimer: 3);

							if (e.Target != null)
							{
								reloadNSOutlineByNode(e.Target, false, fromModule);
							}
						}
					}
					break;
			}
		}
		#endregion

		#region refresh file branch
		/// <summary>
		/// Handles refresh events, passing three guards in turn. The catalog must be the current
		/// one, Target and CurrentExpandItem must both be non-null, and Target must equal
		/// CurrentExpandItem. So only the node currently being expanded can change the UI.
		/// </summary>
		void refreshOperate_Callback(AirFileOperateArgs e)
		{
			string fromModule = string.Format("otherOperate_Callback->Operate={0},State={1}", e.Operate, e.State);

			if (_currCatalogNode == null || _currCatalogNode.CompareTo(e.OperateCatalog) == false)
			{
				return;
			}

			if (e.Target == null || _fileAdapter.CurrentExpandItem == null)
			{
				return;
			}

			if (e.Target.CompareTo(_fileAdapter.CurrentExpandItem) == false)
			{
				return;
			}

			switch (e.State)
			{
				case AirCloudStateEnum.LinkDevice:
					showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("Transfer_Connecting"),
								showTimer: 0);
					break;
				case AirCloudStateEnum.DeviceOffLine:
					showGuidTip(fromModule, viewContent, LocalizationExtensions.LocalString("File_Offline_Tip"), showTimer: 3);
					break;
				case AirCloudStateEnum.DeviceOnLine:
					hideGuidTip(fromModule, true, false);
					break;
				case AirCloudStateEnum.Start:
					showGuidTip(fromModule, viewContent, "");

					if (e.Operate == AirFileOperateEnum.Refresh && e.Target != null && e.Target.Root != null && e.Target.Root.Tag != null)
					{
						AirFileNode node = e.Target.Root.Tag;
						if (node != null) {
							if (node.FullName.Compare(AirFileAdapter.RootPath) || node.FullName.Compare(_fileAdapter.SDCard_Path))
								showviewContent(true, false, _currCatalogNode, true);
						}
					}

					if (e.Operate == AirFileOperateEnum.Refresh && e.IsRefreshRoot)
					{
						_outlineFileDelegate.RootNode.Children.Clear();
						_browserFileDelegate.Clear();
					}
					break;
				case AirCloudStateEnum.End:
					hideGuidTip(fromModule, true, false);
					// When a refresh of the root ends, the target becomes the display root, unless
					// the refresh was started by a Rename or MoveTo (CallFrom). In that case the
					// current display root is left in place. A refresh that is not of the root
					// reloads only the target in the browser and the outline.
					if (e.Operate == AirFileOperateEnum.Refresh)
					{
						if (e.IsRefreshRoot)
						{
							switch (e.CallFrom)
							{
								case AirFileOperateEnum.Rename:
								case AirFileOperateEnum.MoveTo:
									break;
                                default:
                                    setDisplayRootNode(e.Target);
                                    break;
							}
						}
						else
						{
							reloadNSBrowserByNode(e.Target, fromModule);
							reloadNSOutlineByNode(e.Target, false, fromModule);
						}
					}
					break;
				// A failed refresh calls the link-failure tip with false; a true LinkDeviceFail
				// passes true.
				case AirCloudStateEnum.Fail:
					showLinkeDeviceFailTip(false, fromModule);
					break;
				case AirCloudStateEnum.LinkDeviceFail:
					showLinkeDeviceFailTip(true, fromModule);
					break;
				case AirCloudStateEnum.NoPermission:
					hideGuidTip(fromModule, true, false);
					if (e.DestFile.IsNotEmpty())
					{
						if (e.DestFile.IndexOf(this._outlineFileDelegate.RootNode.Root.FullName, 0, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							if (e.DestFile.Compare(AirFileAdapter.RootPath))
							{
								showSystemRootNotPermissionTip();
							}
							else
							{
								showDeviceNotAuthorizeTip(fromModule);
							}
						}
					}
					else
					{
						showDeviceNotAuthorizeTip(fromModule);
					}
					break;
			}
		}
		#endregion

		#region refresh orientation
		/// <summary>
		/// Copies the new orientation, timestamp and size of item onto every node with the same
		/// FullName in all data sources, and onto the matching entry in Photos. Each copy also
		/// loses its thumbnail, its thumbnail-loaded flag and its cache.
		/// </summary>
		void after_ChangedOrientation(AirFileNode item, bool refresh = true)
		{
			try
			{
				string fullName = item.FullName;
				foreach (FileOutlineViewDataSource ds in _dictDataSource.Values)
				{
					List<AirFileNode> nodes = ds.RootNode.Root.FindAll(fullName);
					if (nodes != null && nodes.Count > 0)
					{
						foreach (AirFileNode node in nodes)
						{
							node.ModifiedTimestamp = item.ModifiedTimestamp;
							node.ThumbnailImage = null;
							node.IsLoadThumbnailImage = null;
							node.Size = item.Size;
							node.DeleteCache();
							node.UpdateOrientation(item.Orientation);
                        }
						nodes.Clear();
					}
					nodes = null;
				}
				// A photo matches on either the plain path or its ToSDCardString form. List.Find
				// returns only the first match, so at most one photo entry is updated.
				string asFullName = fullName.ToSDCardString();
				if (_fileAdapter.Photos != null && _fileAdapter.Photos.Count > 0)
				{
					AirFileNode node = this._fileAdapter.Photos.Find(delegate (AirFileNode a)
					{
						return a.FullName.Compare(fullName) || a.FullName.Compare(asFullName);
					});
					if (node != null)
					{
						node.ModifiedTimestamp = item.ModifiedTimestamp;
						node.Size = item.Size;
						node.UpdateOrientation(item.Orientation);
						node.ThumbnailImage = null;
						node.IsLoadThumbnailImage = null;
						node.DeleteCache();
						// With refresh false the model is updated, but neither the item nor
						// browserPhoto is reloaded.
						if (refresh)
						{
							node.ImageBrowserItem.Refresh();
							browserPhoto.ReloadData();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged as a warning and not rethrown, so updates already
				// applied to earlier nodes stay in place.
				Log.Warning(ex.ToString(), "refreshOrientation");
			}
		}
		#endregion

		#region airFileAdapter Callback
		/// <summary>
		/// Entry point for adapter events. A call from any other thread posts itself to the main
		/// thread and returns, so every handler below runs where AppKit views may be used. The
		/// disposed check runs after that switch of threads.
		/// </summary>
		void airfileadapter_Callback(AirFileOperateArgs e)
		{
			if (!NSThread.IsMain)
			{
				this.BeginInvokeOnMainThread(delegate
				{
					this.airfileadapter_Callback(e);
				});

				return;
			}
			if (this._isDisposed)
			{
				return;
			}
			string fromModule = string.Format("airfileadapter_Callback->Operate={0},State={1}", e.Operate, e.State);
			try
			{
				// The first switch routes the event by Operate. The second switch then acts on
				// State for every operation, whatever the first switch did.
				switch (e.Operate)
				{
					case AirFileOperateEnum.RefreshMenu:
						this.initoutlineCatalog(e.Message, "#picture#", false);
						break;
					case AirFileOperateEnum.RefreshNode:
						if (e.DestFile.IsNotEmpty()) {
							refreshNode(e.DestFile, e.CallFrom);
						}
						break;
					case AirFileOperateEnum.Search:
						search_Callback(e);
						break;
					case AirFileOperateEnum.Rename:
					case AirFileOperateEnum.MoveTo:
						this.otherOperate_Callback(e);
						break;
					case AirFileOperateEnum.Refresh:
						this.refreshOperate_Callback(e);
						break;
					case AirFileOperateEnum.DeleteFile:
						this.deleteOperate_Callback(e);
						break;
					case AirFileOperateEnum.CreateDirectory:
						this.createDirectory_Callback(e);
						break;
					case AirFileOperateEnum.Download:
						this.downloadFile_Callback(e);
						break;
					case AirFileOperateEnum.Upload:
						this.uploadFile_Callback(e);
						break;
					case AirFileOperateEnum.OrientationChanged:
						if (e.Target != null)
						{
							this.after_ChangedOrientation(e.Target, e.IsRefresh);
						}
						break;
				}
				switch (e.State)
				{
					// SendPing shows an empty tip, except for Rename, MoveTo, CheckFileName and
					// CheckFilePath.
					case AirCloudStateEnum.SendPing:
						if (e.Operate != AirFileOperateEnum.Rename && e.Operate != AirFileOperateEnum.MoveTo &&
							e.Operate != AirFileOperateEnum.CheckFileName && e.Operate != AirFileOperateEnum.CheckFilePath)
						{
							showGuidTip(fromModule, viewContent, "");
						}
						break;
					// NoPermission empties the UI except for Rename and MoveTo, whose handler
					// shows its own tip and leaves the trees as they are.
					case AirCloudStateEnum.NoPermission:
						if (e.Operate != AirFileOperateEnum.Rename && e.Operate != AirFileOperateEnum.MoveTo)
						{
							clearUI(fromModule);
						}
						break;
					case AirCloudStateEnum.NotRemoteAccess:
						clearUI(fromModule);
						showNoRemoteAccessTip(fromModule);
						break;
				}
		    }
			catch (Exception ex)
			{
				Log.Warning(ex, fromModule);
			}
		}
		#endregion

		#region UI Helper methods
		/// <summary>
		/// Clears the children under the outline root when that root exists, then reloads both the
		/// outline and the browser even if nothing was cleared.
		/// </summary>
		void clearUI(string fromModule)
		{
			if (_outlineFileDelegate.RootNode != null && _outlineFileDelegate.RootNode.Root != null)
			{
				_outlineFileDelegate.RootNode.Root.Clear();
			}

			_outlineFileDelegate.ReloadData(fromModule);
			_browserFileDelegate.ReloadData();
		}

		/// <summary>
		/// Reloads the parent's browser column (column 0 for the root), plus the last column when
		/// it differs. It then walks from the parent toward the target one path segment at a time.
		/// For example, parent "/a/" and target "/a/b/c/" give segments "b" and "c", which look up
		/// "/a/b/" and then "/a/b/c/".
		/// </summary>
		void reloadNSBrowserByNode(AirFileNode parentNode, AirFileNode targetNode)
		{
			try
			{
				if (parentNode.FullName.IsEmpty() || targetNode.FullName.IsEmpty())
				{
					return;
				}

				string subPath = targetNode.FullName.Replace(parentNode.FullName, "");
				string[] arrPath = subPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

				nint parentColumn = -1;
				if (parentNode.IsRoot || parentNode.CompareTo(_outlineFileDelegate.RootNode))
				{
					this.browserFile.ReloadColumn(0);
				}
				else
				{
					// ItemAtColumn returns -1 for a node that is in no column, and a column past
					// LastColumn is not shown, so both cases are skipped.
					parentColumn = _browserFileDelegate.ItemAtColumn(parentNode);
					if (parentColumn != -1 && parentColumn <= this.browserFile.LastColumn)
					{
						this.browserFile.ReloadColumn(parentColumn);
						if (parentColumn != this.browserFile.LastColumn)
						{
							this.browserFile.ReloadColumn(this.browserFile.LastColumn);
						}
					}
				}
				if (arrPath.Length > 0)
				{
					string targetPath;
					foreach (string path in arrPath)
					{
						targetPath = Path.Combine(parentNode.FullName, path) + "/";
						parentNode = parentNode.FindNode(targetPath, true);
						// The walk stops at the first segment whose node is missing or whose
						// column is not shown, so deeper columns are left as they are.
						if (parentNode == null)
						{
							break;
						}
						parentColumn = _browserFileDelegate.ItemAtColumn(parentNode);
						if (parentColumn != -1 && parentColumn <= this.browserFile.LastColumn)
						{
							browserFile.ReloadColumn(parentColumn);
						}
						else
						{
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "reloadNSBrowserByNode");
			}
		}

		/// <summary>
		/// Uses the same segment walk as the browser version, but for outline rows. The starting
		/// node's IsExpand is read before any reload, and that single value decides whether each
		/// reloaded node along the path is expanded again.
		/// </summary>
		void reloadNSOutlineByNode(AirFileNode parentNode, AirFileNode targetNode)
		{
			try
			{
				if (parentNode.FullName.IsEmpty() || targetNode.FullName.IsEmpty())
				{
					return;
				}

				string subPath = targetNode.FullName.Replace(parentNode.FullName, "");
				string[] arrPath = subPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

				bool isExpand = parentNode.IsExpand;

				nint parentRow = -1;
				if (parentNode.IsRoot || parentNode.CompareTo(_outlineFileDelegate.RootNode))
				{
					this._outlineFileDelegate.ReloadData("reloadNSOutlineByNode");
				}
				else
				{
					parentRow = this.outlineFile.RowForItem(parentNode);
					if (parentRow != -1)
					{
						// The first call refreshes the row's cells in column 0; ReloadItem with
						// true reloads the item together with its children.
						this.outlineFile.ReloadData(NSIndexSet.FromIndex(parentRow), NSIndexSet.FromIndex(0));
						this.outlineFile.ReloadItem(parentNode, true);
						if (isExpand)
						{
							this.outlineFile.ExpandItem(parentNode);
						}
					}
				}
				if (arrPath.Length > 0)
				{
					string targetPath;
					foreach (string path in arrPath)
					{
						targetPath = Path.Combine(parentNode.FullName, path) + "/";
						parentNode = parentNode.FindNode(targetPath, true);
						if (parentNode == null)
						{
							break;
						}
						parentRow = this.outlineFile.RowForItem(parentNode);
						// A node with no row (RowForItem returns -1, for example under a collapsed
						// parent) ends the walk.
						if (parentRow == -1)
						{
							break;
						}
						this.outlineFile.ReloadData(NSIndexSet.FromIndex(parentRow), NSIndexSet.FromIndex(0));
						this.outlineFile.ReloadItem(parentNode, true);
						if (isExpand)
						{
							this.outlineFile.ExpandItem(parentNode);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), "reloadNSOutlineByNode");
			}
		}

		/// <summary>
		/// Adds a Clone of childNode under the matching parent in each data source, so each tree
		/// gets its own Clone result. A data source in search mode is skipped when the matching
		/// parent has Indent 0.
		/// </summary>
		void insertNodeToRoot(AirFileNode parentNode, AirFileNode childNode, bool updateNode = false)
		{
			foreach (FileOutlineViewDataSource ds in _dictDataSource.Values)
			{
				AirFileNode node = ds.RootNode.Root.FindNode(parentNode.FullName, true);
				if (node == null)
				{
					continue;
				}
				if (!ds.IsSearchMode || node.Indent != 0)
				{
					node.AddChild(childNode.Clone(""),updateNode);
				}
			}
		}

		/// <summary>
		/// Adds the same childNode instance, without cloning, to each data source that has the
		/// parent. A source that already holds a node with that FullName is skipped, so repeated
		/// calls add no duplicates.
		/// </summary>
		void insertSubNodeToRoot(AirFileNode parentNode, AirFileNode childNode)
		{
			foreach (FileOutlineViewDataSource ds in _dictDataSource.Values)
			{
				AirFileNode node = ds.RootNode.Root.FindNode(parentNode.FullName, true);
				if (node != null)
				{
					if (node.FindNode(childNode.FullName, true) == null)
					{
						node.AddSubChild(childNode);
					}
				}
			}
		}

		/// <summary>
		/// Removes the node with childNode's FullName from every data source through its parent; a
		/// match with no parent is left in place. The favorites count is then refreshed from the
		/// number of children of the favorites root.
		/// </summary>
		void removeNodeFromAllDatasource(AirFileNode childNode)
		{
			foreach (FileOutlineViewDataSource ds in _dictDataSource.Values)
			{
				AirFileNode node = ds.RootNode.Root;
				if (node == null)
				{
					continue;
				}
				AirFileNode temp = node.FindNode(childNode.FullName, true);
				if (temp == null)
				{
					continue;
				}
				if (temp.Parent != null)
				{
					temp.Parent.Remove(temp);
				}
			}

			FileOutlineViewDataSource dataSource = getDataSource("#myfavorite#", true, "#myfavorite#");
			refreshMyFavoriteCount(dataSource.RootNode.Root.Children.Count, false);
		}
		#endregion
	}
}
