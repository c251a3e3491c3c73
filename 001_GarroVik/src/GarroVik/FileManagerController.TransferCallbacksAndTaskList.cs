/*
 * Turns the results of directory-creation, download and upload operations into view updates,
 * switching on the state that each AirFileOperateArgs carries. The transfer callbacks keep the
 * transfer table's data source, a list of AirFileTransItem, in step with the catalog node named
 * "#istrans#", which holds an item count and a progress value. Rows are looked up by Identifier,
 * and a child item is mapped to its parent first. Methods that change the views and can be reached
 * off the main thread re-post themselves with BeginInvokeOnMainThread. User notices are built as
 * AirNotify objects and sent through AirSocket.Shares.OnCallBack, and each top-level item's
 * CanShowNotify flag limits it to one notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using AppKit;
using Serilog;

using Foundation;

using CoreGraphics;
using CoreImage;
using ObjCRuntime;


namespace GarroVik
{
	public partial class FileManagerController : NSViewController , ICWindow
	{
		#region 执行文件操作之后的处理事件

		/// <summary>
		/// Handles each state of a directory-creation request: on End it adds the new node to the
		/// tree and views, and on failure states it shows a tip over viewContent.
		/// </summary>
		void createDirectory_Callback(AirFileOperateArgs e)
		{
			// The key holds both Operate and State, e.g.
			// "createDirectory_Callback->Operate=X,State=End", so tips raised under different
			// states are keyed apart.
			var identifier = string.Format ("createDirectory_Callback->Operate={0},State={1}", e.Operate, e.State);
			// Results for a catalog other than the one now shown, or when none is shown, are
			// dropped so they don't change views the user has left.
			if (_currCatalogNode == null || _currCatalogNode.CompareTo (e.OperateCatalog) == false)
				return;
			// Runs before the switch, so an earlier tip under this key is cleared before a state
			// below may show a new one.
			this.hideGuidTip (identifier, true);
			switch (e.State)
			{
				case AirCloudStateEnum.End:
					if (e.Target != null)
					{
						if (e.Target.Parent != null)
						{
							// The node goes into the tree under its parent first, so both reloads
							// that follow list it.
							this.insertNodeToRoot(e.Target.Parent, e.Target,false);
							this.reloadNSBrowserByNode(e.Target.Parent,identifier);
							this.reloadNSOutlineByNode(e.Target.Parent,false,identifier);
						}
						if(showFileMode == FileShowModeEnum.ListView)
						{
							if(e.Target.Parent!=null){
								// Collapsing and then expanding makes the outline read the
								// parent's children again, so the new row exists before
								// editOutlineView is called on it.
								outlineFile.CollapseItem(e.Target.Parent);
								outlineFile.ExpandItem (e.Target.Parent);
							}
							this.editOutlineView (e.Target);
						}else if(showFileMode == FileShowModeEnum.ColumnView)
						{
							// Row is the node's position among its siblings, and column is
							// ItemAtColumn minus one: if ItemAtColumn returns 3, column 2 is used,
							// and if it returns 0 the column is -1 and nothing is selected.
							var row = e.Target.Parent.Children.IndexOf (e.Target);
							var column = _browserFileDelegate.ItemAtColumn (e.Target) - 1;
							// Selects only when the row exists in the parent's list and the column
							// is no greater than the browser's LastColumn.
							if (row != -1 && row < e.Target.Parent.Children.Count && column!=-1 && column<=browserFile.LastColumn) {
								browserFile.SelectRowIndexes (NSIndexSet.FromIndex (row), column);
							} 
						}
					}
					break;
				case AirCloudStateEnum.ReceivedResponse:
					break;
				case AirCloudStateEnum.WriteFail:
					// The read-only tip puts the target's name into the localized format.
					this.showGuidTip (identifier, this.viewContent, string.Format (LocalizationExtensions.LocalString ("File_CreateDirector_ReadOnly_Tip"), e.Target.Name), false, 3);
					break;
				case AirCloudStateEnum.Fail:
					this.showGuidTip (identifier, this.viewContent, LocalizationExtensions.LocalString ("File_CreateDirectory_Fail_Tip"), false, 3);
					break;
				case AirCloudStateEnum.DeviceOffLine:
					this.showGuidTip (identifier, this.viewContent, LocalizationExtensions.LocalString ("File_Offline_Tip"), false, 3);
					break;
				case AirCloudStateEnum.LinkDeviceFail:
					this.showGuidTip (identifier, this.viewContent, LocalizationExtensions.LocalString ("File_Offline_Tip"), false, 3);
					break;
				case AirCloudStateEnum.NoPermission:
					// A refusal under a system root node gets its own tip; a missing OriginalNode
					// or any other root falls back to the device-authorization tip.
					if (e.OriginalNode != null)
					{
						if(e.OriginalNode.Root != null && e.OriginalNode.Root.IsSystemRootNode)
						{
							this.showSystemRootNotPermissionTip ();
						}else
							this.showDeviceNotAuthorizeTip("createDirectory_Callback");
					}else
						this.showDeviceNotAuthorizeTip("createDirectory_Callback");
					break;
				case AirCloudStateEnum.DeviceOnLine:
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.LinkDevice:
					this.showGuidTip (identifier, this.viewContent, LocalizationExtensions.LocalString ("Transfer_Connecting"), false, 0);
					break;
				// These states do nothing beyond the tip hidden before the switch.
				case AirCloudStateEnum.FileNameIsNotValid:
					break;
				default:

					break;
			}

		}

		/// <summary>
		/// Maps each download state to a transfer-table update. Progress states reload only certain
		/// columns of the item's row, while stop, delete and offline states use the one-argument
		/// refreshTransTask, which also updates the tool state.
		/// </summary>
		void downloadFile_Callback(AirFileOperateArgs e)
		{
			var identifier = string.Format ("downloadFile_Callback->Operate={0},State={1}", e.Operate, e.State);
			switch (e.State) {
				case AirCloudStateEnum.EnumDirectory:
					// Only column 1 of the row is reloaded while a directory is being listed.
					refreshTransTask (e.TransItem, columns: new int[]{ 1 });
					break;
				case AirCloudStateEnum.Deleted:
					refreshTransTask (e.TransItem);
					break;
				case AirCloudStateEnum.Stop:
					refreshTransTask (e.TransItem);
					break;
				case AirCloudStateEnum.AddNew:
					// The new items come in e.Tag as a List<AirFileTransItem>; any other type
					// gives null here.
					var tasks = e.Tag as List<AirFileTransItem>;
					this.addTranstask (tasks);
					break;
				case AirCloudStateEnum.DeviceOnLine:
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.DeviceOffLine:
					refreshTransTask (e.TransItem);
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.LinkDeviceFail:
					refreshTransTask (e.TransItem);
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.LinkDevice:
					this.showGuidTip (identifier, this.viewContent, LocalizationExtensions.LocalString ("Transfer_Connecting"), false, 0);
					break;
				case AirCloudStateEnum.Begin:
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.None:
				case AirCloudStateEnum.Finish:
					{
					// Count and progress are recomputed from the table as it stands; progress is 0
					// when no item is running.
					var progressValue = this.getFirstRunningTransItemProgressValue (null);
					this.refreshTransCatalogCount ((int)this.tableViewTrans.RowCount, progressValue);

					// The success count is reported only on Finish with at least one completed
					// file; for example, 4 is sent as "4".
					if(e.State == AirCloudStateEnum.Finish && e.CompletedCount > 0){
						TDConnector.Shares.Collect(_device,AirModelKey.FileManager,AirModelKey.FMDownloadSuccNum,e.CompletedCount.ToString(),FunctionSucceed.None);
					}
					this.refreshTransTask (e.TransItem);
					break;

					}
				case AirCloudStateEnum.Start:
					if (e.TransItem != null) {
						this.refreshTransTask (e.TransItem, columns: new int[]{ 2,3 });
					}
					break;
				case AirCloudStateEnum.Running:
					if (e.TransItem != null) {
						this.refreshTransTask (e.TransItem, columns: new int[]{ 2 });
					}
					break;
				case AirCloudStateEnum.Completed:
					this.postDownloadDataToServer (e.Clone());
					if (e.TransItem != null) {
						// A finished child counts against its parent, and the parent leaves the
						// list only once IsCompleted holds for it.
						var transItem = e.TransItem;
						if (transItem.Parent != null) {
							transItem = transItem.Parent;
						}
						if (transItem.IsCompleted) {
							this.deleteTransTask (transItem);
							// Marks the parent WillSkip when every child is skipped; such a parent
							// gets no completion notice.
							this.checkTransItemWillSkip (transItem);
							// Setting CanShowNotify makes the notice one-time: later events for
							// the same item find it true and stay silent.
							if (transItem.CanShowNotify == false && transItem.WillSkip == false) {
								transItem.CanShowNotify = true;
								this.showNotify (string.Format (LocalizationExtensions.LocalString ("File_Download_Completed_Tip"), transItem.Target.SimpleName), "",Identify);
							}
						}
					}
					Log.Information("Download.Completed->{0}",e.SourceFile);
					break;
				case AirCloudStateEnum.Cancel:
					// A cancelled item has columns 2 and 3 reloaded when present, and a clone of
					// the args is posted even when no item is attached.
					if(e.TransItem!=null)this.refreshTransTask (e.TransItem, columns: new int[]{ 2, 3 });
					this.postDownloadDataToServer (e.Clone());
					break;
				// All listed failure states share one path: post the data, refresh the row, and
				// give one failure notice per top-level item.
				case AirCloudStateEnum.NetWorkError:
				case AirCloudStateEnum.NoFileError:
				case AirCloudStateEnum.NoTempFile:
				case AirCloudStateEnum.WriteFail:
				case AirCloudStateEnum.Fail:
				case AirCloudStateEnum.DiskSpaceFail:
				case AirCloudStateEnum.ReplaceFail:
				case AirCloudStateEnum.MoveFail:
				case AirCloudStateEnum.NoPermission:
				case AirCloudStateEnum.NotRemoteAccess:
					this.postDownloadDataToServer (e.Clone());
					if (e.TransItem != null) {
						this.refreshTransTask (e.TransItem);
						var transItem = e.TransItem;
						if (transItem.Parent != null) {
							transItem = transItem.Parent;
						}
						// The flag is set before the list check, so an item that has already left
						// the list is still marked and never gets a notice later.
						if (transItem.CanShowNotify == false)
						{
							transItem.CanShowNotify = true;
							TBTableViewDataSourceForFileTrans ds = this.tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
							if (ds != null && ds.Items.Contains (transItem)) {
								var fileName = transItem.Target.SimpleName;
								var tip = string.Format (LocalizationExtensions.LocalString ("File_Fail_Download_Tip"), fileName);
								string url = "";
								// The tip is picked in order: permission, with the authorization
								// help link; network; disk space, judged only from the item's
								// TransState; otherwise the general failure tip keeps the file
								// name.
								if (e.TransItem.TransState == AirCloudStateEnum.NoPermission || e.State == AirCloudStateEnum.NoPermission) {
									tip = string.Format (LocalizationExtensions.LocalString ("File_Download_NoPermission_Tip"), fileName);
									url = AirSetting.UrlDevice6xAuthorizeHelp;
								} else if (e.TransItem.TransState == AirCloudStateEnum.NetWorkError || e.State == AirCloudStateEnum.NetWorkError) {
									tip = string.Format(LocalizationExtensions.LocalString("File_Download_NetWorkError_Tip"),fileName);
								} else if(e.TransItem.TransState == AirCloudStateEnum.DiskSpaceFail)
								{
									tip = string.Format(LocalizationExtensions.LocalString("File_Download_DiskFull_Tip"),fileName);
								}
								this.showNotify (tip, url,Identify);
							}
						}
					}
					Log.Information("Download.{0}->{1},Message:{2}",e.State,e.SourceFile,e.Message);
					break;
				// A skipped file reloads column 2 and then ends its parent like a completed one,
				// with the same one-time notice.
				case AirCloudStateEnum.WillSkip:
					if (e.TransItem != null) {
						this.refreshTransTask (e.TransItem, columns: new int[]{ 2 });
						var transItem = e.TransItem;
						if (transItem.Parent != null) {
							transItem = transItem.Parent;
						}
						if (transItem.IsCompleted) {
							this.deleteTransTask (transItem);
							this.checkTransItemWillSkip (transItem);
							if (transItem.CanShowNotify == false && transItem.WillSkip == false) {
								transItem.CanShowNotify = true;
								this.showNotify (string.Format (LocalizationExtensions.LocalString ("File_Download_Completed_Tip"), transItem.Target.SimpleName), "",Identify);
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Appends new transfer items to the table's data source, or builds a data source from them
		/// when the table has none, then reloads and updates the catalog count.
		/// </summary>
		void addTranstask(List<AirFileTransItem> tasks)
		{
			var datasource = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
			if(datasource == null)
			{
				datasource = new TBTableViewDataSourceForFileTrans (tasks);
			}else
			{
				tasks.ForEach ((AirFileTransItem obj) => {
					datasource.Items.Add(obj);
				});
			}
			_fileTransTableViewDelegate.ReloadData ();
			var progressValue = this.getFirstRunningTransItemProgressValue (datasource);
			// While any item is Running, -1 keeps the catalog's progress value, which
			// refreshTransTask updates instead. With nothing running, the value found is 0, so
			// three idle items give count 3 and progress 0.
			if (datasource.Items.Any (a => a.TaskState == AirFileTaskStateEnum.Running)) {
				this.refreshTransCatalogCount (datasource.Items.Count,-1);
			} else {
				refreshTransCatalogCount (datasource.Items.Count, progressValue);
			}
			// The no-items image is shown only while the table has no rows.
			this.setimgNoTransItemHidden (tableViewTrans.RowCount!=0);
		}

		/// <summary>
		/// Writes the count and progress to the catalog node named "#istrans#", where -1 for either
		/// leaves that field as it is. For example, (5, -1) sets the count to 5 and keeps the
		/// progress. Only column 0 of that node's row is reloaded, and only while the row is
		/// visible.
		/// </summary>
		void refreshTransCatalogCount(int displayCount,int progressValue)
		{
			var tran_category = _outlineCatalogDelegate.RootNode.FindName ("#istrans#", true);
			if (tran_category != null) {
				if (displayCount != -1)
					tran_category.DisplayCount = displayCount;
				if (progressValue != -1)
					tran_category.ProgressValue = progressValue;
				var rowindex = outlineCatalog.RowForItem(tran_category);
				if (rowindex != -1) {
					outlineCatalog.ReloadData (NSIndexSet.FromIndex(rowindex),NSIndexSet.FromIndex(0));
				}
			}
		}

		/// <summary>
		/// Removes a finished top-level item from the transfer list on the main thread, then
		/// updates the tools, the catalog count and the empty-list image.
		/// </summary>
		void deleteTransTask(AirFileTransItem transItem)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					this.deleteTransTask(transItem);
				});
				return;
			}
			var datasource = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
			if (datasource != null) {
				var identifier = transItem.Identifier;
				var item = datasource.Items.Find (a => LocalizationExtensions.Compare(a.Identifier,identifier));
				if (item != null) {
					// Every entry with the same identifier and the same TransType as the first
					// match is removed; entries of another TransType with that identifier stay.
					var removedCount = datasource.Items.RemoveAll(a => LocalizationExtensions.Compare(a.Identifier,identifier) && a.TransType == item.TransType);
					if(removedCount>0){
						_fileTransTableViewDelegate.ReloadData ();
					}
					// RowCount is read after the reload, so it counts rows as they are after the
					// removal.
					if (tableViewTrans.RowCount == 0) {
						this.disableTransTool ();
					}
					var progressValue = this.getFirstRunningTransItemProgressValue (datasource);
					if (datasource.Items.Any (a => a.TaskState == AirFileTaskStateEnum.Running)) {
						this.refreshTransCatalogCount (datasource.Items.Count,-1);
					} else {
						this.refreshTransCatalogCount (datasource.Items.Count,progressValue);
					}
				}
			}
			// Runs even when no data source or no matching item was found.
			this.setimgNoTransItemHidden(tableViewTrans.RowCount!=0);
		}

		/// <summary>
		/// For a child item, columns 2 and 3 are reloaded only once no sibling is still in Wait. A
		/// top-level item is always reloaded. The tool state is updated even when the item is null.
		/// </summary>
		void refreshTransTask(AirFileTransItem transItem)
		{
			if (transItem != null) {
				if (transItem.Parent != null) {
					if (transItem.Parent.Children.Any (a => a.TaskState == AirFileTaskStateEnum.Wait) == false)
						this.refreshTransTask (transItem, new int[]{ 2, 3 });
				} else
					this.refreshTransTask (transItem, new int[]{ 2, 3 });
			}
			setTransToolsState ();
		}

		/// <summary>
		/// Reloads the given columns of the item's row, using the parent for a child, and then, if
		/// this item leads the running list, copies its progress to the catalog node.
		/// </summary>
		void refreshTransTask (AirFileTransItem transItem, int[] columns)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					this.refreshTransTask(transItem,columns);
				});
				return;
			}
			// Only top-level items are looked up here, so a child's progress is shown on its
			// parent's row.
			transItem = transItem.Parent ?? transItem;
			var datasource = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
			if (datasource != null) {
				var identifier = transItem.Identifier;
				var item = datasource.Items.Find (a => LocalizationExtensions.Compare(a.Identifier,identifier));
				if (item != null) {
					var row = datasource.Items.IndexOf (item);
					if (row != -1) {
						tableViewTrans.ReloadData(NSIndexSet.FromIndex(row), NSIndexSet.FromArray(columns));
					}
				}
			}
			if (this.isFirstRunningTransItem (transItem)) {
				var datasource1 = this.outlineCatalog.DataSource as FileOutlineViewDataSource;
				if (datasource1 != null)
				{
					var tran_category = datasource1.RootNode.FindName ("#istrans#", true);
					if(tran_category!=null)
					{
						// Progress rule: a stopped item sets 0; otherwise a nonzero value that
						// differs is copied. For example, catalog 40 and item 55 gives 55 and
						// reloads the row, while an item at 0 that is not stopped leaves 40 and
						// skips the reload.
						var oldProgressValue = tran_category.ProgressValue;
						if(transItem.IsStoped)
						{
							tran_category.ProgressValue = 0;
						}else if (tran_category.ProgressValue != transItem.ProgressValue && transItem.ProgressValue != 0) {
							tran_category.ProgressValue = transItem.ProgressValue;
						}
						if(tran_category.ProgressValue != oldProgressValue)
						{
							tran_category.ProgressValue = transItem.ProgressValue;
							var rowindex = this.outlineCatalog.RowForItem(tran_category);
							if (rowindex != -1) {
								outlineCatalog.ReloadData(NSIndexSet.FromIndex(rowindex), NSIndexSet.FromIndex(0));
							}
						}

					}
				}
			}
		}

		/// <summary>
		/// Same flow as the columns overload, but it updates a single cell by column identifier
		/// through the table delegate's UpdateRowView instead of reloading columns.
		/// </summary>
		void refreshTransTask (AirFileTransItem transItem, string columnIdentifier)
		{
			if (!NSThread.IsMain) {
				this.BeginInvokeOnMainThread (() => {
					this.refreshTransTask(transItem,columnIdentifier);
				});
				return;
			}
			transItem = transItem.Parent ?? transItem;
			var datasource = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
			if (datasource != null) {
				var identifier = transItem.Identifier;
				var item = datasource.Items.Find (a => LocalizationExtensions.Compare(a.Identifier,identifier));
				if (item != null) {
					var row = datasource.Items.IndexOf (item);
					if (row != -1) {
						_fileTransTableViewDelegate.UpdateRowView(transItem,row,columnIdentifier);
					}
				}
			}
			if (this.isFirstRunningTransItem (transItem)) {
				var datasource1 = this.outlineCatalog.DataSource as FileOutlineViewDataSource;
				if (datasource1 != null)
				{
					var tran_category = datasource1.RootNode.FindName ("#istrans#", true);
					if(tran_category!=null)
					{
						var oldProgressValue = tran_category.ProgressValue;
						if(transItem.IsStoped)
						{
							tran_category.ProgressValue = 0;
						}else if (tran_category.ProgressValue != transItem.ProgressValue && transItem.ProgressValue != 0) {
							tran_category.ProgressValue = transItem.ProgressValue;
						}
						if(tran_category.ProgressValue != oldProgressValue)
						{
							tran_category.ProgressValue = transItem.ProgressValue;
							var rowindex = this.outlineCatalog.RowForItem(tran_category);
							if (rowindex != -1) {
								outlineCatalog.ReloadData(NSIndexSet.FromIndex(rowindex), NSIndexSet.FromIndex(0));
							}
						}

					}
				}
			}
		}

		/// <summary>
		/// Returns the ProgressValue of the first IsRunning item in the given data source, or in
		/// the table's when null is passed; it returns 0 when there is no data source or no running
		/// item.
		/// </summary>
		int getFirstRunningTransItemProgressValue(TBTableViewDataSourceForFileTrans datasource)
		{
			var progressValue = 0;
			var ds = datasource ?? tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
			if (ds != null) {
				var index = ds.Items.FindIndex (a => a.IsRunning);
				if (index != -1) {
					var item = ds.Items [index];
					if(item!=null)
						progressValue = item.ProgressValue;
				}
			}
			return progressValue;
		}

		/// <summary>
		/// True when the item, or its parent for a child, is in the list and is the first running
		/// entry, or when nothing is running. With [A waiting, B running, C running], B gives true
		/// and C false; an item not in the list gives false.
		/// </summary>
		bool isFirstRunningTransItem (AirFileTransItem transItem)
		{
			var result = false;
			var datasource = tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
			if (datasource != null) {
				var identifier = transItem.Identifier;
				if (transItem.Parent != null) {
					identifier = transItem.Parent.Identifier;
				}
				var item = datasource.Items.Find (a => LocalizationExtensions.Compare(a.Identifier,identifier));
				if (item != null) {
					var row = datasource.Items.IndexOf (item);
					if (row != -1) {
						var firstRunningIndex = datasource.Items.FindIndex (a => a.IsRunning);
						if (row == firstRunningIndex || firstRunningIndex == -1) {
							result = true;
						}else
						{
							result = false;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds and sends a custom notice for the device. An empty apkId is replaced by a new
		/// GUID in "N" form, 32 hex digits with no hyphens, and that value serves as both ApkID and
		/// Identifier, so notices sharing an apkId share an Identifier.
		/// </summary>
		void showNotify(string msg,string linkUrl = "",String apkId="")
		{
			var notify = new AirNotify () {
				ApkID = apkId.IsEmpty() ? Guid.NewGuid ().ToString ("N") : apkId,
				Content = msg
			};
			notify.Identifier = notify.ApkID;
			notify.Title = ResourcesHelper.GetString ("File_TabPanelItem_Title");
			notify.Device = _device;
			notify.Date = DateTime.Now;
			notify.LinkUrl = linkUrl;
			notify.AppInfo = new AppInfo () {
				Name = SeldeVia.Common.GetApplicationName ()
			};
			notify.Icon = NSImage_Extension.LocalImage("feedback_logo.png");
			notify.NotifyType = AirNotifyType.Custom;
			notify.ShowDeviceInfo = true;
			notify.AllowResizeWindow = true;
			AirSocket.Shares.OnCallBack (AirMsgType.SocketNotify, notify);
		}

		/// <summary>
		/// The upload counterpart of downloadFile_Callback. It also refreshes the row when the
		/// device comes online and shows the offline tip when it goes away. On Finish and Completed
		/// it updates the folder tree or photo catalog, and the ShowNotify state passes its message
		/// straight to the user.
		/// </summary>
		void uploadFile_Callback(AirFileOperateArgs e)
		{
			var identifier = string.Format ("uploadFile_Callback->Operate={0},State={1}", e.Operate, e.State);
			Log.Debug ("uploadFile_Callback->{0}", identifier);
			switch (e.State) {
				case AirCloudStateEnum.EnumDirectory:
					refreshTransTask (e.TransItem, columns: new int[]{ 1 });
					break;
				case AirCloudStateEnum.Deleted:
					refreshTransTask (e.TransItem);
					break;
				case AirCloudStateEnum.Stop:
					refreshTransTask (e.TransItem);
					break;
				case AirCloudStateEnum.AddNew:
					var tasks = e.Tag as List<AirFileTransItem>;
					this.addTranstask (tasks);
					break;
				case AirCloudStateEnum.DeviceOnLine:
					refreshTransTask (e.TransItem);
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.DeviceOffLine:
					refreshTransTask (e.TransItem);
					this.showGuidTip (identifier, this.viewContent, LocalizationExtensions.LocalString ("File_Offline_Tip"), false, 3);
					break;
				case AirCloudStateEnum.LinkDeviceFail:
					refreshTransTask (e.TransItem);
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.LinkDevice:
					this.showGuidTip (identifier, this.viewContent, LocalizationExtensions.LocalString ("Transfer_Connecting"), false, 0);
					break;
				case AirCloudStateEnum.Begin:
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.None:
				case AirCloudStateEnum.Finish:
					{
					var progressValue = this.getFirstRunningTransItemProgressValue (null);
					this.refreshTransCatalogCount ((int)this.tableViewTrans.RowCount, progressValue);
					// For photo uploads, the photo library catalog is refreshed with the original
					// node's Tag.
					if (e.OriginalNode != null && e.OriginalNode.IsPhoto == true) {
						this.refreshPhotoLibCatalog (e.OriginalNode.Tag, "uploadFile_Callback->" + e.State);
					}
					if(e.State == AirCloudStateEnum.Finish && e.CompletedCount > 0){
						TDConnector.Shares.Collect(_device,AirModelKey.FileManager,AirModelKey.FMUploadSuccNum,e.CompletedCount.ToString(),FunctionSucceed.None);
					}
					// Folder views are reloaded only when the run did not last end with a
					// permission or remote-access refusal.
					if (e.LastState != AirCloudStateEnum.NoPermission && e.LastState != AirCloudStateEnum.NotRemoteAccess) {
						if (e.RefreshNodes != null) {
							this.reloadNSOutlineByNodes (e.RefreshNodes, identifier);
							this.reloadNSBrowserByNodes (e.RefreshNodes);
						}
					}
					this.refreshTransTask (e.TransItem);
					break;

					}
				case AirCloudStateEnum.ReceivedResponse:
					Log.Information ("Upload.ReceivedResponse->{0}", e.SourceFile);
					break;
				case AirCloudStateEnum.Start:
					if(e.TransItem != null) this.refreshTransTask (e.TransItem, columns: new int[]{ 2,3});
					this.hideGuidTip (identifier,true);
					break;
				case AirCloudStateEnum.Running:
					if (e.TransItem != null) {
						this.refreshTransTask (e.TransItem, columns: new int[]{ 2 });
					}
					break;
				case AirCloudStateEnum.Cancel:
					if(e.TransItem!=null)this.refreshTransTask (e.TransItem, columns: new int[]{ 2, 3 });
					this.postUploadDataToServer (e.Clone());
					break;
				case AirCloudStateEnum.NetWorkError:
				case AirCloudStateEnum.Fail:
				case AirCloudStateEnum.DiskSpaceFail:
				case AirCloudStateEnum.NoPermission:
				case AirCloudStateEnum.NotRemoteAccess:
					this.refreshTransTask (e.TransItem);
					this.postUploadDataToServer (e.Clone());
					Log.Information ("Upload.{0}->{1} Message:{2}", e.State, e.SourceFile,e.Message);
					if (e.TransItem != null) {
						var transItem = e.TransItem;
						if (transItem.Parent != null) {
							transItem = transItem.Parent;
						}
						// An upload failure notice needs both the one-time flag clear and
						// e.ShowNotify set.
						if (transItem.CanShowNotify == false && e.ShowNotify == true) {
							transItem.CanShowNotify = true;
							TBTableViewDataSourceForFileTrans ds = this.tableViewTrans.DataSource as TBTableViewDataSourceForFileTrans;
							if (ds != null && ds.Items.Contains (transItem)) {
								var tip = "";
								string url = "";
								var fileName = transItem.Target.Name;
								tip = string.Format (LocalizationExtensions.LocalString ("File_Upload_Fail_Tip"), fileName);
								// On devices where AirHelper.IsEqualOrGreaterAndroid4x4 holds, the
								// permission tip has no help link; otherwise the authorization
								// help link is attached. A network error, or a DataFlowFail item
								// or DiskSpaceFail event, chooses its own tip, and anything else
								// keeps the general upload failure tip.
								if (e.TransItem.TransState == AirCloudStateEnum.NoPermission || e.State == AirCloudStateEnum.NoPermission) {
									if (AirHelper.IsEqualOrGreaterAndroid4x4 (_device)) {
										tip = string.Format (LocalizationExtensions.LocalString ("File_Upload_NoPermission_4x4_Tip"), fileName);
									} else {
										tip = string.Format (LocalizationExtensions.LocalString ("File_Upload_NoPermission_Tip"), fileName);
										url = AirSetting.UrlDevice6xAuthorizeHelp;
									}
								} else if (e.TransItem.TransState == AirCloudStateEnum.NetWorkError || e.State == AirCloudStateEnum.NetWorkError) {
									tip = string.Format(LocalizationExtensions.LocalString ("File_Upload_NetWorkError_Tip"),fileName);
								} else if (e.TransItem.TransState == AirCloudStateEnum.DataFlowFail || e.State == AirCloudStateEnum.DiskSpaceFail) {
									tip = string.Format(LocalizationExtensions.LocalString ("File_Upload_Space_Error"),fileName);
								}
								this.showNotify (tip,url,Identify);
							}
						}
					}
					break;
				case AirCloudStateEnum.ShowNotify:
					this.showNotify (e.Message,"",Identify);
					break;
				case AirCloudStateEnum.Completed:
					this.postUploadDataToServer (e.Clone());
					// The tree changes only when the target has a parent and the upload started
					// from a known node; photo uploads refresh the photo catalog instead.
					if (e.Target.Parent != null && e.OriginalNode != null) {
						if (e.OriginalNode.IsPhoto == true) {
							this.refreshPhotoLibCatalog (e.OriginalNode.Tag, "uploadFile_Callback->" + e.State);
						} else {
							e.Target.Parent.AddChild(e.Target,false);
							// A new subfolder is linked in when its path lies under OriginalNode,
							// compared without regard to case, and it is neither OriginalNode
							// itself nor already in its subtree. For example, uploading into
							// "/sdcard" that creates "/sdcard/Pics" attaches "Pics" to "/sdcard".
							if(e.OriginalNode.FindNode(e.Target.Parent.FullName,true) == null && e.Target.Parent.CompareTo(e.OriginalNode) == false && e.Target.Parent.FullName.StartsWith(e.OriginalNode.FullName, StringComparison.OrdinalIgnoreCase)){
								e.OriginalNode.AddSubChild (e.Target.Parent);
								this.insertSubNodeToRoot (e.OriginalNode, e.Target.Parent);
								this.reloadNSOutlineByNode (e.OriginalNode, e.Target.Parent);
								this.reloadNSBrowserByNode (e.OriginalNode, e.Target.Parent);
							}
							this.insertNodeToRoot(e.Target.Parent, e.Target,true);
							// Reloads the node the file landed in: OriginalNode when the parent is
							// OriginalNode, otherwise the deeper parent folder.
							if(e.Target.Parent.CompareTo(e.OriginalNode))
							{
								this.reloadNSOutlineByNode(e.OriginalNode,false, identifier,false);
								this.reloadNSBrowserByNode(e.OriginalNode, identifier);
							}else
							{
								this.reloadNSOutlineByNode(e.Target.Parent,false, identifier,false);
								this.reloadNSBrowserByNode(e.Target.Parent, identifier);
							}

						}

					}
					if (e.TransItem != null) {
						var transItem = e.TransItem;
						if (transItem.Parent != null) {
							transItem = transItem.Parent;
						}
						if (transItem.IsCompleted) {
							this.deleteTransTask (transItem);
							this.checkTransItemWillSkip (transItem);
							if (transItem.CanShowNotify == false && transItem.WillSkip == false) {
								transItem.CanShowNotify = true;
								this.showNotify (string.Format (LocalizationExtensions.LocalString ("File_Upload_Completed_Tip"), transItem.Target.SimpleName), "",Identify);
							}
						}
					}
					Log.Information ("Upload.Completed->{0}", e.SourceFile);
					break;
				// Here the parent is found before the column-2 reload; the reload would map a
				// child to its parent anyway.
				case AirCloudStateEnum.WillSkip:
					if (e.TransItem != null) {
						var transItem = e.TransItem;
						if (transItem.Parent != null) {
							transItem = transItem.Parent;
						}
						this.refreshTransTask (transItem, columns: new int[]{ 2 });
						if (transItem.IsCompleted) {
							this.deleteTransTask (transItem);
							this.checkTransItemWillSkip (transItem);
							if (transItem.CanShowNotify == false && transItem.WillSkip == false) {
								transItem.CanShowNotify = true;
								this.showNotify (string.Format (LocalizationExtensions.LocalString ("File_Upload_Completed_Tip"), transItem.Target.SimpleName), "",Identify);
							}
						}
					}
					break;
				case AirCloudStateEnum.End:
					Log.Information ("Upload.End");
					break;
				default:
					break;
			}

		}

		/// <summary>
		/// Sets WillSkip on an item only when every child has WillSkip. Three of three skipped sets
		/// it, two of three leaves it unchanged, and an item with no children is never changed.
		/// This method never clears the flag.
		/// </summary>
		void checkTransItemWillSkip (AirFileTransItem transItem)
		{
			if (transItem.Children != null && transItem.Children.Count > 0) {
				var count = transItem.Children.Count (a => a.WillSkip);
				if (count == transItem.Children.Count) {
					transItem.WillSkip = true;
				}
			}
		}

		#endregion
	}
}
