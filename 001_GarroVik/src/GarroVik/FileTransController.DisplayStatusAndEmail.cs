/*
 * Drives the right-hand pane of a transfer window and keeps the device list, badges, buttons and
 * the email page in step with the selected device. Assigning DisplayStatus clears the placeholder
 * images and picks a view, and for nearby devices it builds a tab set that is cached per device
 * id. A nearby entry records the device it opened in TransferDevice: bringDeviceRowToTop sets it,
 * while switchModuleView and DisplayStatus read it. Email goes through a device row whose id is
 * "fc.email": attachments become cloud transfer tasks, and sending runs on a named ThreadManager
 * thread that posts its result to the web page on the main thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using SeldeVia;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using WebKit;

namespace GarroVik
{
	public partial class FileTransController : NSViewController
    {
        #region Properties
        /// <summary>
        /// Write-only, so the status is never stored. Each assignment resets both drawn images,
        /// lets the switch choose CurrentRightView and fill imgNoRecord, and then marks both images
        /// for redraw and rebinds their cursors. The autorelease pool frees the Cocoa objects
        /// created here when the block ends.
        /// </summary>
        DisplayStatusEnum DisplayStatus
        {
            set
            {
                using (var pool = new NSAutoreleasePool())
                {
                    // Captured before the switch, so the SelectDevice case clearing CurrentDevice
                    // does not affect this local.
                    AirDevice dev = CurrentDevice;
                    imgNoRecord.Image = null;
                    imgError.Image = null;
                    ((tbDrawItemsImage)imgNoRecord).Reset();
                    ((tbDrawItemsImage)imgError).Reset();
					// A status that matches no case leaves both images empty and keeps the current
					// right view.
					switch (value)
					{
						case DisplayStatusEnum.SystemNoRecord:
							CurrentRightView = viewNoRecord;
                            ((tbDrawItemsImage)imgNoRecord).DrawItems.Add(new DrawControl
							{
								DrawType = DrawControlTypeEnum.Image,
                                Content = ResourcesHelper.GetImage("no-notify-record.png")
							});
                            ((tbDrawItemsImage)imgNoRecord).DrawItems.Add(new DrawControl
							{
								DrawType = DrawControlTypeEnum.Text,
								Content = ResourcesHelper.GetString("Notifycation_No_System"),
                                TextFont = ThemeFont.SystemFontRegular,
							});							
							break;

						case DisplayStatusEnum.NoExistsDevice:                            
                            CurrentRightView = viewNoRecord;
                            WinHelper.SetBindDeviceGuid(null, (tbDrawItemsImage)imgNoRecord, "Transfer_UnboundedDevice_Tip", 
                                                        "no_device_transfer.png", false, false, "", "", "no_device_icon.png", "Common_NotSupport_iOS");
							break;
						
						case DisplayStatusEnum.FriendNoVerify:
							CurrentRightView = viewNoRecord;
							showRightNoRecordPage("friend-no-verify.png", "Transfer_Friend_No_Verify");
							break;

						case DisplayStatusEnum.SelectDevice:
							CurrentRightView = viewNoRecord;
                            // After this, SelectRecord and DisplayRecord find no device until
                            // CurrentDevice is set again.
                            CurrentDevice = null;
							showRightNoRecordPage("no-messages.png", "SMS_Select");
							break;
						
						// Acts only when there is no device or the device is not valid. A valid
						// device leaves the current right view as it is.
						case DisplayStatusEnum.SelectRecord:
							if (dev != null)
							{
								if (!dev.IsValid)
								{
									if (dev.TransferFrom == AirTransferFrom.Nearby)
									{
										CurrentRightView = viewNoRecord;
                                        WinHelper.SetBindDeviceGuid( null, (tbDrawItemsImage)imgNoRecord, "Transfer_UnboundedDevice_Tip", 
                                                            "no_device_transfer.png", false, false, "", "", "no_device_icon.png", "Common_NotSupport_iOS");
									}
									else
									{
										// An invalid device that is not nearby falls back to its
										// module's own page, so a Friend device shows the friend
										// list.
										switchModuleView(dev.TransferFrom);
									}
									break;
								}
							}
							else 
							{
								CurrentRightView = viewNoRecord;
								// Re-enters the setter with SelectDevice, which resets the images
								// again and clears CurrentDevice. The nesting ends there because
								// that case does not assign DisplayStatus again.
								DisplayStatus = DisplayStatusEnum.SelectDevice;
							}
							break;
						
						case DisplayStatusEnum.DisplayRecord:
							if (dev != null)
							{
								// The nearby entry stands for the nearby device it opened.
								dev = dev.TransferDevice ?? dev;
								if (dev.TransferFrom == AirTransferFrom.Nearby)
								{
									CurrentRightView = viewTab;
                                    // Tabs are built once per DeviceID and then reused, so their
                                    // views and controllers persist between visits. To change a
                                    // device's tabs, its entry must first be removed from
                                    // _dictTabItems.
                                    if (!_dictTabItems.TryGetValue(dev.DeviceID, out List<tbTabPanelItem> tabItems))
									{
                                        
										tabItems = new List<tbTabPanelItem>();
										tabItems.Add(new tbTabPanelItem
										{
											Text = "Transfer_Tab_Dialog".LocalString(),
											Key = "dialog",
											AllowsClose = false,
											View = viewRecord,
											IsFocus = true
                                        });
                                        // iOS devices get only the dialog tab. Every other device
                                        // type also gets the dialpad and cloud tabs.
                                        if (dev.DeviceType != AirDeviceType.iOS)
                                        {
                                            // The dial and the cloud backup talk to the phone as its
                                            // pairing allows: the user's own device of that id, if any.
                                            var own = _socket.UserDevices.Find(aa => aa.Equals(dev)) ?? dev;
                                            tabItems.Add(new tbTabPanelItem
                                            {
                                                Text = "Common_dialpad_title".LocalString(),
                                                Key = "airdial",
                                                AllowsClose = false,
                                                View = AirDialManager.Shares.GetItem(own).View,
                                                Controller = AirDialManager.Shares.GetItem(own),
                                                IsFocus = false
                                            });
                                            tabItems.Add(new tbTabPanelItem
                                            {
                                                Text = "AirCloud_Page_Title".LocalString(),
                                                Key = "aircloud",
                                                AllowsClose = false,
                                                View = AirCloudManager.Shares.GetItem(own).View,
                                                IsFocus = false
                                            });
                                        }
                                        _dictTabItems[dev.DeviceID] = tabItems;
									}
									((tbTabPanel)tabPanel).Activate(tabItems);
								}
								else
								{
									CurrentRightView = viewRecord;
								}
							}
							break;
						
						case DisplayStatusEnum.UpdateDevice:
							CurrentRightView = viewNoRecord;
                            WinHelper.SetUpdateDeviceGuid((tbDrawItemsImage)imgNoRecord);
							break;
					}
					// Runs after every case, so whatever the switch drew becomes visible.
					imgNoRecord.NeedsDisplay = true;
					imgError.NeedsDisplay = true;
                    ((tbDrawItemsImage)imgNoRecord).RebindCursor();
					((tbDrawItemsImage)imgError).RebindCursor();
				}
			}
		}
        #endregion

        #region Actions
        /// <summary>
        /// dev must not be null. The delete-mode button does not follow enable: it is on whenever
        /// the device has at least one task, even when the other controls are off.
        /// </summary>
        void changeActionEnable(AirDevice dev, bool enable)
        {
            btnEmoji.Enabled = enable;
            btnSelectFile.Enabled = enable;
            btnSelectFolder.Enabled = enable;
            btnScreenShot.Enabled = enable;
            txtContent.Editable = enable;
            btnSend.Enabled = enable;
            btnOption.Enabled = enable;
            btnDeleteMode.Enabled = getTaskList(dev.DeviceID).Count > 0;
        }

        /// <summary>
        /// The image is added only if imgName is non-empty and the text only if localString is
        /// non-empty, so two empty arguments leave a blank image. The method redraws the image
        /// itself, so it also works when called outside DisplayStatus.
        /// </summary>
        void showRightNoRecordPage(string imgName, string localString)
		{
            var img = (tbDrawItemsImage)imgNoRecord;
            img.Reset();
            if (!imgName.IsEmpty())
			{
                img.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Image,
					Content = ResourcesHelper.GetImage(imgName)
				});
			}
			if (!localString.IsEmpty())
			{
                img.DrawItems.Add(new DrawControl
				{
					DrawType = DrawControlTypeEnum.Text,
					Content = ResourcesHelper.GetString(localString),
					LeftMargin = 60,
					RightMargin = 60
				});
			}
			img.NeedsDisplay = true;
			img.RebindCursor();
		}
		/// <summary>
		/// 更新CollectionItemView消息个数提示
		/// </summary>
		/// <param name="dev"></param>
		void updateCollectionItemViewTipCount(AirDevice dev)
		{
			// With a count of 3 the badge is shown with the tip image for 3. With a count of 0 it
			// is hidden and its image is cleared.
			if (dev.CollectionItemView != null)
			{
                var view = dev.CollectionItemView.GetSubViewForIdentifier("icon_notify");
				if (view != null)
				{
					view.Hidden = dev.TipCountOfFileTransfer == 0;
					if (dev.TipCountOfFileTransfer > 0)
					{
						view.ToObject<NSImageView>().Image = ImageHelper.GetTipCountImage(dev.TipCountOfFileTransfer);
					}
					else 
					{
						view.ToObject<NSImageView>().Image = null;
					}	
				}
			}
		}
		/// <summary>
		/// 更新CollectionItemView头像图片
		/// </summary>
		/// <param name="dev"></param>
		void updateCollectionItemViewImage(AirDevice dev)
		{
			if (dev.CollectionItemView != null)
			{
                // The default person icon is assigned first, rounded and marked disconnected when
                // needed. A valid avatar file then replaces it; otherwise GetAvatarToImageView is
                // given the view to fill.
                var view = dev.CollectionItemView.GetSubViewForIdentifier("icon");
				if (view != null)
				{
                    // The "icon" subview has to be an ActionView, because the as cast gives null
                    // for any other type.
                    ActionView imageView = view as ActionView;
                    NSImage origImg = ResourcesHelper.GetImage("icon_person_80");
                    imageView.Image = dev.DisConnected ? ImageHelper.GetRoundImage(origImg, 40, null, dev.DisConnected) : origImg;
					if (dev.AvatarFile.IsValidImageFile())
					{
                        imageView.Image = ImageHelper.GetRoundImage(dev.AvatarFile.ToImage(), 40, ThemeColor.LightGray, dev.DisConnected);
					}
					else 
					{
                        WinHelper.GetAvatarToImageView(imageView, dev, null);
					}
                }
			}
		}
		/// <summary>
		/// dev is the device to show and selDev is the row to select; for a nearby entry that is
		/// the entry itself. Nearby devices get their draft text restored, their tip counts cleared
		/// and their buttons and web view switched. Friend devices in the Nearest group are moved
		/// to the top by giving them a new, higher tag.
		/// </summary>
		void bringDeviceRowToTop(AirDevice dev, AirDevice selDev, bool selected = false)
		{
			int index = -1;
            if (dev.TransferFrom == AirTransferFrom.Nearby) //直接单独处理周边已连上的情况
			{
                settxtContentValue(dev.SendCache);
                dev.TipCountOfFileTransfer = 0;
                dev.TipCountOfText = 0;
                // Reads the nearby tip total back from the socket after this device's counts have
                // been zeroed.
                setTipCountOfNearby = _socket.TipCountOfNearby;
                updateCollectionItemViewTipCount(dev);
				index = _dsDevices.IndexOf(selDev);
				if (index != -1)
					tbvDevices.OnSelectRow(index);
				changeActionButton(dev);
                changeActionEnable(dev, !dev.DisConnected);
				changeWebView(dev);
			}
			else if (dev.TransferFrom == AirTransferFrom.Friend) //在线气泡或好友第一个面板点击进入双引擎传输
			{
				int oldIndex = _dsDevices.IndexOf(selDev);
				int devIndex = _dsDevices.IndexOf(dev);
				int newIndex = -1;
				if (dev.GroupKey == AirTransferGroupKey.Nearest)
				{
					// Re-tags only when the device does not hold the latest tag or is not yet
					// listed, so clicking the top device again does not sort again. For example,
					// with _nearestTag 5 and dev.Tag 3, both become 6, the tag is saved, and the
					// list is re-sorted.
					if (_nearestTag != dev.Tag || devIndex == -1)
					{
						_nearestTag++; //每次点击增1，模拟周边从大到小，再覆盖原get的tag
						dev.Tag = _nearestTag;
						if (dev.TransferFrom != AirTransferFrom.Nearby)
							AirConfig.Share.WriteNearestSection(_socket.DeviceID, dev.DeviceID, dev.Tag.ToString());
						// The Equals check keeps a device from getting a second row. _lstNearest
						// grows only when a new row is added.
						if (!_dsDevices.Items.Exists(aa => aa.Equals(dev)))
						{
							_dsDevices.Add(dev);
							_lstNearest.Add(dev);
						}
						_dsDevices.Sort();
						// Indices are read only after Sort, because sorting moves rows.
						newIndex = _dsDevices.IndexOf(dev);
						index = _dsDevices.IndexOf(selDev); //只有line的tag不等于这次val的值才有意义
						if (devIndex != newIndex && newIndex != -1)
							tbvDevices.ReloadAllRow();
					}
				}
				// The selection is re-applied when the selected row moved, when dev moved, or when
				// the caller passes selected. For a friend outside the Nearest group, index and
				// newIndex stay -1, so only selected triggers it, and the index is then looked up.
				if ((oldIndex != index && index != -1 || (devIndex != newIndex && newIndex != -1)) || selected) //count 变化
				{
					if (selected && index == -1)
						index = _dsDevices.IndexOf(selDev);
					if (index != -1)
						tbvDevices.OnSelectRow(index);
				}
			}
            // Lets a nearby entry remember which device it opened, which switchModuleView uses to
            // reopen it later and DisplayRecord shows the tabs of. Set only after the row is
            // selected, as selecting the entry reopens the device it remembers.
            if (selDev.TransferFrom == dev.TransferFrom && dev.TransferFrom == AirTransferFrom.Nearby)
            {
                selDev.TransferDevice = dev;
                DisplayStatus = DisplayStatusEnum.DisplayRecord;
            }
        }
        /// <summary>
        /// Passing null to MakeFirstResponder takes focus away from the rename field when
        /// highlighting ends, so editing stops together with the background change.
        /// </summary>
        void changeRenameHighlighted(bool highlight)
        {
            txtRename.Editable = highlight;
            View.Window.MakeFirstResponder(highlight ? txtRename : null);
            imgTextfieldBg.Image = ResourcesHelper.GetImage(highlight ? "bg_textfield-h" : "bg_textfield");
        }
        /// <summary>
        /// Modules not listed here do nothing. The Email case leaves the choice of view to
        /// showEmailItem.
        /// </summary>
        void switchModuleView(AirTransferFrom module)
        {
            switch (module)
            {
                case AirTransferFrom.Home:
                    CurrentRightView = viewHome;
                    break;
                case AirTransferFrom.Nearby:
                    // Reopens the device this nearby entry remembers. Passing selected as true
                    // forces its row to be selected again; without a remembered device, the nearby
                    // list is shown.
                    if (CurrentDevice != null && CurrentDevice.TransferFrom == AirTransferFrom.Nearby && CurrentDevice.TransferDevice != null)
                    {                            
                        bringDeviceRowToTop(CurrentDevice.TransferDevice, CurrentDevice, true);                        
                    }
                    else
                    {
                        CurrentRightView = viewNearbyAndFriend;
						fillNearbys(AirConfig.Share.NearbyShowState);
                    }
                    break;
                case AirTransferFrom.Friend:
                    CurrentRightView = viewNearbyAndFriend;
                    fillFriends();
                    break;
                case AirTransferFrom.Notification:
                    CurrentRightView = viewSysNotify;
                    showSystemNotify();
                    break;
                case AirTransferFrom.Email:
                    showEmailItem();
                    break;
            }
        }
        void changeTabIcon(AirDevice dev)
        {
            // Only the currently selected device is updated; null and other devices are ignored.
            // The cloud icon shows only for a linked device with Wan status that is either nearby
            // or not using WiFi. For example, a linked Friend device on Wan with UseWiFi set keeps
            // the icon hidden.
            if (dev != null && dev.Equals(CurrentDevice))
            {
                imgCloud.Hidden = dev.UIStatus != AirDeviceStatus.Wan || (dev.TransferFrom != AirTransferFrom.Nearby && dev.NetOption.UseWiFi) || !dev.IsLinked;
                if (dev.DeviceType == AirDeviceType.iOS)
                    imgTabIcon.Image = dev.StatusRegularImage;
                else
                    imgTabIcon.Image = dev.StatusRegularImage;
            }
        }
        /// <summary>
        /// The removal is recorded with TDConnector before the user confirms. On confirm,
        /// RemoveFriend runs on a BackgroundWorker, and its bool result decides between removing
        /// the friend locally and posting a failure alert.
        /// </summary>
        void deleteFriend(AirFriend aFrd)
        {
            TDConnector.Shares.Collect(aFrd, AirModelKey.FileTransfer, AirModelKey.RemoveFriend);
            var dlg = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), String.Format("Transfer_Friend_Remove_Title".LocalString(), aFrd.DisplayName))
            {
                IsWarn = true,
                Action = code =>
                {
                    if (code == AirAlert.DefaultButton)
                    {
                        var worker = new BackgroundWorker();
                        worker.DoWork += (s, ea) =>
                        {
                            ea.Result = _socket.RemoveFriend(aFrd.FriendID);
                        };
                        worker.RunWorkerCompleted += (s, ea) =>
                        {
                            if ((bool)ea.Result)
                                removeFriend(aFrd);
                            else
                                _socket.OnCallBack(AirMsgType.NewAlert, new AirAlert("", ResourcesHelper.GetString("Common_OK"), String.Format(ResourcesHelper.GetString("Transfer_Friend_Remove_Fail"), aFrd.NickName)));
                        };
                        worker.RunWorkerAsync();
                    }
                }
            };
            _socket.OnCallBack(AirMsgType.NewAlert, dlg);
        }
        /// <summary>
        /// Any running send thread is aborted before the dialog opens, so cancelling the dialog
        /// does not restart it. Only confirming clears the form and the attachments.
        /// </summary>
        void clearEmailAction(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(null, AirModelKey.SendFileByEmail, AirModelKey.CancelSendEmail);
            if (ThreadManager.Shares.IsAlive(_strSendMailKey))
            {
                ThreadManager.Shares.Abort(_strSendMailKey);
            }
            var dlg = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), "Transfer_Mail_Clear_Text".LocalString())
            {
                IsWarn = true,
                Action = (code) =>
                {
                    if (code == AirAlert.DefaultButton)
                    {
                        clearEmailContent();
                    }
                }
            };
            _socket.OnCallBack(AirMsgType.NewAlert, dlg);
		}
        /// <summary>
        /// Resets the web form, then deletes every task of the "fc.email" row. Deleting from the
        /// end keeps the remaining indices valid if TransferManager.Delete also removes items from
        /// the list that getTaskList returned.
        /// </summary>
        void clearEmailContent()
		{
            try
            {
                webSendEmailCallWebScript(null, null, true);
                var emailDevice = _dsDevices.Items.Find(aa => aa.DeviceID.Compare("fc.email"));
                if (emailDevice != null)
                {
                    var tasks = getTaskList(emailDevice.DeviceID); //清空已上传的文件
                    if (tasks != null)
                    {
                        for (int i = tasks.Count - 1; i >= 0; i--)
                        {
                            TransferManager.Shares.Delete(tasks[i]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "clearEmailContent");
            }
        }
        /// <summary>
        /// The email row is refreshed even when a send is already running. That second request is
        /// then dropped rather than queued. Semicolons become commas, so "a@x;b@y" is sent as
        /// "a@x,b@y".
        /// </summary>
        void sendEmailAction(SendEmailEventArgs args)
		{
            TDConnector.Shares.Collect(null, AirModelKey.SendFileByEmail, AirModelKey.SendEmail);
            bringDeviceRowToTop(CurrentDevice, CurrentDevice);
			if (ThreadManager.Shares.IsAlive(_strSendMailKey))
			{
				return;
			}
			ThreadManager.Shares.Add(_strSendMailKey, () => { sendEmailThread(args.Email.Replace(';', ','), args.Subject, args.Content); }, null);
		}
		void sendEmailThread(string strEmail, string strSubject, string strContent)
		{
			try
			{
				var item = _dsDevices.Items.Find(aa => aa.DeviceID.Compare("fc.email"));
				if (item != null)
				{
					// Only attachments whose upload has completed are sent; files still uploading
					// are left out of the mail.
					var lstTasks = getTaskList(item.DeviceID).FindAll(aa => aa.Status == TaskStatusEnum.Completed);
					if (lstTasks != null)
					{
						int ret = _socket.SendEmail(strEmail, strSubject, strContent, lstTasks);
						// The result is handled on the main thread because this method runs on the
						// ThreadManager thread and touches views.
						BeginInvokeOnMainThread(() =>
						{
							switch (ret)
							{
								// A result of 1 is handled as success: the success view is shown
								// only if the email row is still selected, and the form and
								// attachments are cleared. Any other value goes to the page as the
								// type, so 3 becomes {"type":"3"}.
								case 1:
									if (CurrentDevice != null && CurrentDevice.DeviceID.Compare("fc.email"))
									{
										CurrentRightView = viewEmailSuccess;
									}
									clearEmailContent();
									break;
								default:
									var obj = new JObject() { { "type", ret.ToString() } };
									webSendEmailCallWebScript("SendEmail_showFailMessage", obj.ToString());
									break;
							}
						});
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "sendMailThread");
			}
		}


        void browseAttachFile()
		{
            try
            {
				TDConnector.Shares.Collect(null, AirModelKey.SendFileByEmail, AirModelKey.AddAttachment);
                var nsp = new NSOpenPanel();
                nsp.AllowsMultipleSelection = true;
                nsp.AllowsOtherFileTypes = false;
                nsp.CanChooseDirectories = false;
                nsp.CanCreateDirectories = false;
                nsp.CanChooseFiles = true;
                nsp.ReleasedWhenClosed = true;
                nsp.AnimationBehavior = NSWindowAnimationBehavior.AlertPanel;
                // Urls are read before Close. The ShowAlert callback fires whatever button was
                // pressed, but only result 1 uploads the files.
                nsp.BeginSheet(View.Window, result => {
                    NSUrl[] urls = nsp.Urls;
                    nsp.Close();
                    if (result == 1)
                        uploadEmailAttach(urls);
                    AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
                });
            }
            catch (Exception e)
            {
                Log.Warning(e, "browseAttachFile");
            }
		}
        /// <summary>
        /// Files go to whichever device is current when the sheet closes. Paths that are not
        /// existing files, such as directories, are skipped. Each file becomes a cloud task with no
        /// size limit.
        /// </summary>
        void uploadEmailAttach(NSUrl[] urls)
        {
            var dev = CurrentDevice;
            if (dev == null)
                return;
            foreach (NSUrl url in urls)
			{
				if (File.Exists(url.Path))
				{
					var info = getNewTaskInfo(dev, url.Path);
					if (info != null)
					{
						info.IsCloud = true;
						info.SizeLimit = false;
						TransferManager.Shares.Add(info);
					}
				}
			}
		}
        /// <summary>
        /// Produces one entry per non-empty address, so a contact with DeviceID "d1", Identifier
        /// "7" and two emails yields two entries that share the id "d1_7". A null list gives err
        /// "1" with an empty list; otherwise err is "0".
        /// </summary>
        string getEmailContacts(List<Contact> items)
        {
            var ret = new JObject();
            var arr = new JArray();            
            if (items != null)
            {
                foreach (Contact item in items)
                {
                    if (item == null) continue;
                    foreach (ContactItem email in item.Emails)
                    {
                        if (!email.Value.IsEmpty())
                        {
                            var t = new JObject { 
                                { "id", item.DeviceID + "_" + item.Identifier},
                                { "name", tbCommon.GetContactName(item) },
                                { "email", email.Value },
                                { "type", email.LabelType.ToString() }
                            };
                            arr.Add(t);
                        }
                    }
                }
                ret.Add("err", "0");
            }
            else ret.Add("err", "1");
            ret.Add("list", arr);
            return ret.ToString();
        }
        /// <summary>
        /// The guide page is shown until the config says not to show it or the user has clicked
        /// through it. After that the email page opens and contacts are requested.
        /// </summary>
        void showEmailItem()
        {
            if (!AirConfig.Share.IsEmailGuideNotTip && !_hasClickEmailGuideGo)
            {
                CurrentRightView = viewEmailGuide;
            }
            else
            {
                CurrentRightView = viewEmail;
                askContactData();
            }            
        }
        /// <summary>
        /// At most one contact load runs at a time under this thread key, and none starts while the
        /// socket is invalid.
        /// </summary>
        void askContactData()
        { 
            if (!ThreadManager.Shares.IsAlive("fc.askContactData") && !_socket.Invalid())
            {
                ThreadStart ts = new ThreadStart(amg);
                ThreadManager.Shares.Add("fc.askContactData", ts, null);
            }
        }
		/// <summary>
		/// The sender must be a GarrovikContact; any other type throws in the cast, and the
		/// exception is caught and logged. On success the new contacts are appended to those
		/// already held, and the whole list is sent. No permission sends "-4". LoadContactNeedFresh
		/// does nothing.
		/// </summary>
		void onLoadContactCompleted(object sender, AirEventArgs e)
		{
			try
			{
				if (sender == null) return;
				GarrovikContact ac = (GarrovikContact)sender;
				if (e.Type == AirMsgType.LoadContactSuccess)
				{
                    if (_lstContact == null) _lstContact = new List<Contact>();
					_hasContactData = true;
                    _lstContact.AddRange(ac.Contacts);
                    webSendEmailCallWebScript("SendEmail_getContactData", getEmailContacts(_lstContact));
                }
				else if (e.Type == AirMsgType.LoadContactNoPermission)
				{
                    webSendEmailCallWebScript("SendEmail_getContactData", "-4");
				}
				else if (e.Type == AirMsgType.LoadContactNeedFresh)
				{

				}
            } catch (Exception err)
            {
				Log.Warning(err.ToString(), "onLoadContactCompleted");
            }   
        }
		/// <summary>
		/// 从服务器取系统消息，及保存到数据库
		/// </summary>
		void getSystemNotifyFromServer()
		{
			// Each notice whose mid is not yet in _lstServerNotifys is rewritten as a
			// friends_function_msg and stored in AirMsgDB. The pane is redrawn only if something
			// was added, and the highest mid is acknowledged either way. For example, mids 4, 9
			// and 7 with 7 already known insert 4 and 9 and acknowledge 9.
			try
			{
				if (_socket.Invalid()) return;
				JsonArray arr = _socket.GetSystemNotify();
				if (arr != null && arr.Count > 0)
				{
					bool newadd = false;
					int mid = 0;
					for (int i = 0; i < arr.Count; i++)
					{
						JsonObject item = arr[i] as JsonObject;
						int mmid = item.GetInt("mid");
						mid = Math.Max(mid, mmid);
						if (_lstServerNotifys == null || !_lstServerNotifys.Exists(aa => aa.MID.Compare(mmid.ToString())))
						{
							newadd = true;
							item.Add("uri", "/friend/addreq/");
							item.Add("aid", "");
							item.Add("pid", "");
							item.Add("status", "0");
                            // mid is removed and added back as a string, so the stored body
                            // carries it as text, the same form in which MID is compared.
                            item.Remove("msg_type");
                            item.Remove("msg_time");
                            if (item.ContainsKey("mid"))
                                item.Remove("mid");
							item.Add("mid", mmid.ToString());
							var obj = new JsonObject { 
                                { "from", "server" },
                                { "ver", "" },
                                { "etype", "1" },
                                { "ptype", "friends_function_msg" },
                                { "body", item }
                           };
							string body = JsonParser.SaveString(obj);
                            var msg = new AirMsgBase(null)
                            {
                                From = "server",
                                PType = "friends_function_msg",
                                Content = body,
                                AccountID = _socket.User.AccountId,
                            };
							AirMsgDB.Instance.InsertMsg(msg);
						}
					}
					if (newadd)
						showSystemNotify();
					_socket.RespSystemNotify(mid);
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "getSystemNotifyFromServer");
			}
        }
		#endregion

		public bool ShowPushFailedView
		{
			get
            {
				// Returns false while AppDelegate has no MCController.
				return AppDelegate.Share.MCController != null && AppDelegate.Share.MCController.ShowPushFailedView;
			}
		}
    }
}
