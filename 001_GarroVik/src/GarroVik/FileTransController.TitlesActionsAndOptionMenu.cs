/*
 * Localizes, sizes and positions the file-transfer view's buttons, labels and tooltips, assigns
 * their images, and attaches their event handlers, then handles several of those events: the
 * send-shortcut option menu, clearing nearby receive records, the "not found" popover, bottom-tab
 * switching, home-page load failure and the nearby tip-count badge. Layout steps depend on earlier
 * sizing, since several controls are placed relative to a neighbour's final frame. The send
 * shortcut lives in AirConfig.Share.SendTextType, which is written by the option menu and read
 * back whenever the send tip label is rebuilt. The handlers only run after initControlsAction has
 * subscribed them.
 */
using System;
using System.Collections.Generic;

using CoreGraphics;
using AppKit;
using Foundation;

using SeldeVia;
using Newtonsoft.Json;

using WebSocket4Net;

using SuperSocket.ClientEngine;
using ObjCRuntime;
using quameVik.Android;

namespace GarroVik
{
    public partial class FileTransController : NSViewController, ICWindow
    {
        public void InitControlTitles(ICWindowEventArgs e)
        {
            // The autorelease pool releases native objects created during this setup when the
            // using block ends.
            using (var pool = new NSAutoreleasePool())
            {
                lblDelete.StringValue = ResourcesHelper.GetString("Transfer_Delete_Select");
                btnDelete.Title = ResourcesHelper.GetString("Common_Delete");
                btnCancel.Title = ResourcesHelper.GetString("Common_Cancel");

                btnAddFriend.Title = ResourcesHelper.GetString("Transfer_Friend_Add_Button");
                btnDeleteAll.Title = ResourcesHelper.GetString("Common_Clear_All");
                // Sizing to fit right after the title is set lets the button width follow the
                // localized text length.
                btnDeleteAll.SizeToFit();

                lblEmailSuccess.StringValue = ResourcesHelper.GetString("Transfer_Mail_Send_Success");
                lblEmailGuideTitle.StringValue = ResourcesHelper.GetString("Transfer_Mail_Guide_Title");
                lblEmailGuideText.StringValue = ResourcesHelper.GetString("Transfer_Mail_Guide_Text");

                lblRename.StringValue = ResourcesHelper.GetString("Transfer_Rename_Label");
                btnRenameSave.Title = ResourcesHelper.GetString("Transfer_Rename_Save_Button");
                btnRenameSkip.Title = ResourcesHelper.GetString("Transfer_Rename_Skip_Button");
                btnRenameSave.SizeToFit();
                btnRenameSkip.SizeToFit();
                // Save button width is the fitted width plus 20 when that exceeds 60, else a fixed
                // 80; e.g. fitted 50 gives 80, fitted 70 gives 90. Both rename buttons are then
                // forced to height 26.
                var w1 = btnRenameSave.Frame.Width > 60 ? btnRenameSave.Frame.Width + 20 : 80;
                btnRenameSave.SetFrameSize(new CGSize(w1, 26));
                btnRenameSkip.SetFrameSize(new CGSize(btnRenameSkip.Frame.Width, 26));
                // The pair's left x comes from the view width minus both button widths, halved;
                // e.g. view 300, save 80, skip 60 gives x 80, so save spans 80 to 160 and skip,
                // placed 20 further right, spans 180 to 240.
                var x = (viewRename.Frame.Width - w1 - btnRenameSkip.Frame.Width) / 2;
                btnRenameSave.SetFrameOrigin(new CGPoint(x, btnRenameSave.Frame.Y).ToInt());
                btnRenameSkip.SetFrameOrigin(new CGPoint(btnRenameSave.Frame.Right + 20, btnRenameSkip.Frame.Y));

                lblFriendNoneText.StringValue = ResourcesHelper.GetString("Transfer_Friend_None_Msg");
                lblNearbyHomeGuid.StringValue = ResourcesHelper.GetString("Transfer_Nearby_Mask_Text");

                lblRenameFail.StringValue = ResourcesHelper.GetString("Transfer_Rename_Fail");
                btnAddFriendFromEmail.Title = ResourcesHelper.GetString("Transfer_Friend_Add_Button");

                // The three email-panel buttons are titled through setButtonAttribute, so the
                // widths read just below are whatever that call leaves.
                setButtonAttribute(btnComopseAnother, ResourcesHelper.GetString("Transfer_Mail_ReCompose"), ThemeColor.White, true, false, 20);
                setButtonAttribute(btnEmailGuideGo, ResourcesHelper.GetString("Transfer_Mail_Guide_Go_Button"), ThemeColor.White, true, false, 20);
                setButtonAttribute(btnEmailGuideNoTip, ResourcesHelper.GetString("Transfer_Mail_Guide_NotTip_Button"), ThemeColor.White, true, false, 20);

                // Centers the compose-again button horizontally in its own superview using its
                // current width.
                var x1 = (btnComopseAnother.Superview.Frame.Width - btnComopseAnother.Frame.Width) / 2;
                btnComopseAnother.SetFrameOrigin(new CGPoint(x1, btnComopseAnother.Frame.Y).ToInt());

                // Right-aligns the email guide buttons: Go ends 80 points from the panel's right
                // edge and NoTip sits 17 points left of Go; e.g. panel 400, Go 100 gives Go x 220,
                // then NoTip 90 gives x 113.
                x1 = viewEmailGuide.Frame.Width - 80 - btnEmailGuideGo.Frame.Width;
                btnEmailGuideGo.SetFrameOrigin(new CGPoint(x1, btnEmailGuideGo.Frame.Y));
                x1 = x1 - 17 - btnEmailGuideNoTip.Frame.Width;
                btnEmailGuideNoTip.SetFrameOrigin(new CGPoint(x1, btnEmailGuideNoTip.Frame.Y).ToInt());



                // Tooltips are resolved through the LocalString extension from resource keys
                // rather than ResourcesHelper.GetString.
                btnEmoji.ToolTip = "Common_Expression_Tip".LocalString();
                btnSelectFile.ToolTip = "Common_SendFile_Tip".LocalString();
                btnSelectFolder.ToolTip = "Common_SendDirectory_Tip".LocalString();
                btnScreenShot.ToolTip = "Common_ScreenShot_Tip".LocalString();
                btnDeleteMode.ToolTip = "Common_DeleteRecord_Tip".LocalString();
                btnSendLog.ToolTip = "Common_SendLogFile_Tip".LocalString();
                btnAirMirror.ToolTip = "Common_AirMirror_Tip".LocalString();
                btnGetClipboard.ToolTip = "Common_PasteFromPhone_Tip".LocalString();
                btnSendClipboard.ToolTip = "Common_PasteToPhone_Tip".LocalString();
                btnSend.Title = "SMS_Send_Button".LocalString();

                // The nearby start button keeps a minimum of 138 by 38: a narrower fitted width is
                // raised to 138, a wider one gets 10 points of padding, e.g. fitted 120 becomes
                // 138 and fitted 150 becomes 160; height is always 38.
                var minSizeStartButton = new CGSize(138, 38);
                btnStartNearby.Title = "Transfer_Nearby_Mask_Start".LocalString();
                btnStartNearby.SizeToFit();
                if (btnStartNearby.Frame.Width < minSizeStartButton.Width)
                {
                    btnStartNearby.SetFrameSize(new CGSize(minSizeStartButton.Width, minSizeStartButton.Height));
                }
                else
                {
                    btnStartNearby.SetFrameSize(new CGSize(btnStartNearby.Frame.Width + 10, minSizeStartButton.Height));
                }

                // Centered in viewNearbyMaskAlpha using the width just set, so this must follow
                // the sizing above.
                btnStartNearby.SetFrameOrigin(new CGPoint((viewNearbyMaskAlpha.Frame.Width - btnStartNearby.Frame.Width) / 2, btnStartNearby.Frame.Y).ToInt());

                var iStart = NSImage_Extension.LocalImage("Button_Round_Normal");
                var iStartSelected = NSImage_Extension.LocalImage("Button_Round_Alternate");
                // The three-part images are generated for the button's final width, which is why
                // they are built only after sizing and centering.
                btnStartNearby.Image = iStart.GetThreePartImage(btnStartNearby.Frame.Width, 18, 18);
                btnStartNearby.AlternateImage = iStartSelected.GetThreePartImage(btnStartNearby.Frame.Width, 18, 18);
                btnStartNearby.SetTextColor(ThemeColor.LightBlueColor);

                // The option button gets a fixed 18 by 26 frame, 10 points in from viewContent's
                // right edge at y 10; the send button and send tip are placed from it.
                btnOption.SetFrameSize(new CGSize(18, 26));
                btnOption.SetFrameOrigin(new CGPoint(viewContent.Frame.Width - btnOption.Frame.Width - 10, 10));
                // Same minimum-width rule as the start button, with a 60 by 26 minimum; e.g.
                // fitted 45 becomes 60, fitted 72 becomes 82.
                var minSizebtnSend = new CGSize(60, 26);
                btnSend.SizeToFit();
                if (btnSend.Frame.Width < minSizebtnSend.Width)
                {
                    btnSend.SetFrameSize(new CGSize(minSizebtnSend.Width, minSizebtnSend.Height));
                }
                else
                {
                    btnSend.SetFrameSize(new CGSize(btnSend.Frame.Width + 10, minSizebtnSend.Height));
                }

                // The send button sits flush against the option button's left edge, so btnOption
                // must be placed first.
                btnSend.SetFrameOrigin(new CGPoint(btnOption.Frame.Left - btnSend.Frame.Width, 10));

                btnNotScanTip.Title = "FileTrans_Nearby_NotFoundDevice_Title".LocalString();
                var r1 = viewScanNearby.Frame;
                btnNotScanTip.SizeToFit();
                // The not-found tip is centered within viewScanNearby's width after fitting its
                // localized title.
                btnNotScanTip.SetFrameOrigin(new CGPoint((r1.Width - btnNotScanTip.Frame.Width) / 2, btnNotScanTip.Frame.Y).ToInt());

                imgScanGif.ToolTip = "FileTrans_Nearby_CloseSearch_Tip".LocalString();
                btnShowNearbyRecord.ToolTip = "FileTrans_Nearby_ShowRecvRecord_Tip".LocalString();
                btnRemoveAllNearbyRecord.ToolTip = "FileTrans_Nearby_ClearRecvFileRecord_Tip".LocalString();

                // Runs last because the send tip is positioned from btnSend's final left edge.
                setlblSendTip();
            }
        }

        /// <summary>
        /// Chooses the tip text from SendTextType, 0 for Enter and 1 for the Ctrl variant; any
        /// other value leaves the previous text. The label is then fitted and placed 6 points left
        /// of btnSend at y 14, e.g. send left 300 and label width 120 gives x 174.
        /// </summary>
        void setlblSendTip()
        {
            if (AirConfig.Share.SendTextType == 0)
            {
                lblSendTip.StringValue = "Common_send_shortcut_enter".LocalString();
            }
            else if (AirConfig.Share.SendTextType == 1)
            {
                lblSendTip.StringValue = "Common_send_shortcut_enter_ctrl".LocalString();
            }
            lblSendTip.TextColor = ThemeColor.LightGray;
            lblSendTip.SizeToFit();
            lblSendTip.SetFrameOrigin(new CGPoint(btnSend.Frame.Left - lblSendTip.Frame.Width - 6, 14));
        }

        /// <summary>
        /// 初始化界面元素的图片
        /// </summary>
        private void initControlsImage()
        {
            btnSelectFile.Image = ResourcesHelper.GetImage("fs_add.png");
            btnDeleteMode.Image = ResourcesHelper.GetImage("trans_delete.png");
            btnSelectFolder.Image = ResourcesHelper.GetImage("fs_add_feils.png");
            btnRefreshDevices.Image = CommonSetting.RefreshIcon;
            btnScreenShot.Image = ResourcesHelper.GetImage("fs_screenShot.png");
            btnEmoji.Image = ResourcesHelper.GetImage("expression.png");
            btnSendLog.Image = ResourcesHelper.GetImage("fs_log.png");
            btnSendClipboard.Image = ResourcesHelper.GetImage("fs_send_clipboard");
            btnGetClipboard.Image = ResourcesHelper.GetImage("fs_get_clipboard");

            imgEmailGuide.Image = ResourcesHelper.GetImage("img_email");
            imgEmailSuccess.Image = ResourcesHelper.GetImage("icon_ok");

            imgCloud.Image = NSImage_Extension.LocalImage("icon_cloud");

            imgNearbyHomeGuid.Image = NSImage_Extension.LocalImage("Nearby_Home_Guide");
            btnCloseNearby.Image = CommonSetting.GoBackIcon;

            btnRemoveAllNearbyRecord.Image = NSImage_Extension.LocalImage("ic_cleanall");

            //设备名编辑按钮
            var butSpecial = btnEditName.ToObject<tbSpecialButton>();
            // Press and hover backgrounds are turned off so only the image swaps between exit,
            // hover and disabled states.
            butSpecial.CanMouseDownBackground = false;
            butSpecial.CanMouseHoverBackground = false;
            butSpecial.MouseExitImage = NSImage_Extension.LocalImage("ic_editname.png");
            butSpecial.MouseHoverImage = NSImage_Extension.LocalImage("ic_edit_hover.png");
            butSpecial.DisabledImage = NSImage_Extension.LocalImage("ic_edit_disable.png");
            butSpecial.ButtonName = "btnEditName";
            // An empty title with text drawing off leaves the edit button showing its images only.
            butSpecial.Title = "";
            butSpecial.CanDrawText = false;


            // A half-transparent black and an 80 percent white are passed to SetAnimation; while
            // that animation runs, btnEditName_Activated ignores clicks.
            var c1 = NSColor.FromDeviceRgba(0, 0, 0, 0.5f);
            var c2 = NSColor.FromDeviceRgba(1, 1, 1, 0.8f);

            butSpecial.SetAnimation(c1, c2);
        }

        /// <summary>
        /// Each += adds another subscription, so calling this more than once makes every handler
        /// fire once per call; it must run a single time per controller.
        /// </summary>
        private void initControlsAction()
        {
            btnOption.Activated += btnOption_Activated;
            btnNotScanTip.Activated += btnNotScanTip_Activated;
            btnSelectFile.Activated += btnSelectFile_Activated;
            btnDeleteMode.Activated += btnDeleteMode_Activated;
            btnDelete.Activated += btnDelete_Activated;
            btnCancel.Activated += btnCancel_Activated;
            btnSelectFolder.Activated += btnSelectFolder_Activated;
            btnRefreshDevices.Activated += btnRefreshDevices_Activated;
            btnScreenShot.Activated += btnScreenShot_Activated;
            btnAddFriend.Activated += btnAddFriend_Activated;
            btnDeleteAll.Activated += btnDeleteAll_Activated;
            btnEmoji.Activated += btnEmoji_Activated;
            btnSendLog.Activated += btnSendLog_Activated;
            btnComopseAnother.Activated += btnComopseAnother_Activated;
            btnEmailGuideGo.Activated += btnEmailGuideGo_Activated;
            btnEmailGuideNoTip.Activated += btnEmailGuideNoTip_Activated;
            btnRenameSave.Activated += btnRenameSave_Activated;
            btnRenameSkip.Activated += btnRenameSkip_Activated;
            btnAddFriendFromEmail.Activated += btnAddFriendFromEmail_Activated;

            btnSendClipboard.Activated += btnSendClipboard_Activated;
            btnGetClipboard.Activated += btnGetClipboard_Activated;
            btnShowNearbyRecord.Activated += btnShowNearbyRecord_Activated;
            btnStartNearby.Activated += btnStartNearby_Activated;
            btnCloseNearby.Activated += btnCloseNearby_Activated;


            // ToObject gives access to the custom subclass events such as DragFiles and
            // SelectedDidChanged that plain AppKit controls lack.
            var v1 = collectionView.ToObject<TBCollectionView>();
            v1.Activated += collectionView_Activated;
            v1.SelectedDidChanged += collectionView_SelectedDidChanged;
            v1.DragFiles += collectionView_DragFiles;
            v1.BackgroundImage = NSImage_Extension.LocalImage("nearby_bg");

            var k1 = tabPanel.ToObject<tbTabPanel>();
            k1.SelectItemClick += tabPanel_SelectItem;

            var u1 = imgNoRecord as tbDrawItemsImage;
            u1.ButtonClick += imgNoRecord_ButtonClick;

            // Clicking the rename field's background image or pressing the mouse in the field both
            // turn on the rename highlight; other event types from the field are ignored.
            imgTextfieldBg.ToObject<ActionImageView>().Activated += (object s, EventArgs e) =>
            {
                changeRenameHighlighted(true);
            };
            txtRename.ToObject<ActionTextField>().Activated += (object s, tbNSEventArgs e) =>
            {
                if (e.EventType == EventTypeEnum.MouseDown)
                {
                    changeRenameHighlighted(true);
                }
            };

            // Enter in the rename field runs the same path as the Save button and returns true so
            // the field does not handle the newline itself; every other command returns false and
            // gets default handling.
            txtRename.DoCommandBySelector = (control, textView, commandSelector) =>
            {
                if (commandSelector.Name.Compare("insertNewline:"))
                {
                    btnRenameSave_Activated(null, EventArgs.Empty);
                    return true;
                }

                return false;
            };

            // Text changes report the new length; only a length of 0 has an effect, resetting the
            // content style.
            txtContent.ToObject<tbTextView>().DidTextChange += txtContent_DidTextChange;

            var u2 = imgHomeError as tbDrawItemsImage;
            u2.ButtonClick += imgHomeError_ButtonClick;

            btnSend.Activated += btnSend_Activated;
            // Hovering the not-found tip opens its explanation popover; leaving the button does
            // nothing here.
            btnNotScanTip.ToObject<tbFlatButton>().DidMouseHover += btnNotScanTip_DidMouseHover;

            btnRemoveAllNearbyRecord.Activated += btnRemoveAllNearbyRecord_Activated;

            imgScanGif.ToObject<ActionImageView>().Activated += imgScanGif_Activated;
            btnEditName.Activated += btnEditName_Activated;
        }

        /// <summary>
        /// 设备名编辑按钮
        /// </summary>
        void btnEditName_Activated(object sender, EventArgs e)
        {
            // Clicks are dropped while the edit button's animation is running, so a click during
            // it neither records the event nor starts editing.
            if (btnEditName.ToObject<tbSpecialButton>().IsAnimates)
            {
                return;
            }
            TDConnector.Shares.Collect(CurrentDevice, AirModelKey.FileTransfer, AirModelKey.EditDeviceName);

            // Passes the current device with an empty string and 1 to setlblTabDeviceName.
            setlblTabDeviceName(CurrentDevice, "", 1);
        }

        #region option menu
        void btnOption_Activated(object sender, EventArgs e)
        {
            // The menu is rebuilt on every click so the checkmark always reflects the current
            // SendTextType; each item carries a key, enter or ctrlenter, that the shared handler
            // reads back.
            var menu = new NSMenu();
            var item1 = new tbNSMenuItem("Common_send_shortcut_enter".LocalString(), btnOptionMenuItem_Activated, 0, "enter");
            if (AirConfig.Share.SendTextType == 0)
            {
                item1.State = NSCellStateValue.On;
            }

            menu.AddItem(item1);
            var item2 = new tbNSMenuItem("Common_send_shortcut_enter_ctrl".LocalString(), btnOptionMenuItem_Activated, 1, "ctrlenter");
            if (AirConfig.Share.SendTextType == 1)
            {
                item2.State = NSCellStateValue.On;
            }

            menu.AddItem(item2);

            // The synthetic event puts the menu's right edge on the button's right edge, 8 points
            // below its y, converted to window coordinates; e.g. button x 400, width 18 and menu
            // width 200 gives x 218, so the menu spans 218 to 418.
            var theEvent = NSEvent.OtherEvent(NSEventType.ApplicationDefined, btnOption.Superview.ConvertPointToView(new CGPoint(btnOption.Frame.X - menu.Size.Width + btnOption.Frame.Width, btnOption.Frame.Y - 8), null), 0, 0d, btnOption.Window.WindowNumber, btnOption.Window.GraphicsContext, 15, 0, 0);
            NSMenu.PopUpContextMenu(menu, theEvent, btnOption);
        }

        /// <summary>
        /// 发送快捷键的选项菜单
        /// </summary>
        void btnOptionMenuItem_Activated(object sender, EventArgs e)
        {
            // Maps the item key back to SendTextType; an unknown key leaves the setting unchanged,
            // but the tip label is refreshed either way.
            var menuItem = sender.ToObject<tbNSMenuItem>();
            if (menuItem.MenuKey.Compare("enter"))
            {
                AirConfig.Share.SendTextType = 0;
            }
            else if (menuItem.MenuKey.Compare("ctrlenter"))
            {
                AirConfig.Share.SendTextType = 1;
            }
            setlblSendTip();
        }
        #endregion


        /// <summary>
        /// 关闭附近功能搜索界面gif按钮点击
        /// </summary>
        void imgScanGif_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(null, AirModelKey.FileTransfer, AirModelKey.ClickCloseNearbyGifButton);
            // Records the click before closing the nearby search view.
            closeNearbySearch();
        }

        /// <summary>
        /// 清理所有的文件传输接收记录
        /// </summary>
        void btnRemoveAllNearbyRecord_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(null, AirModelKey.FileTransfer, AirModelKey.ClickClearNearbyRecord);
            // Nothing is cleared until the user confirms; only the default button runs the
            // clearing code.
            var alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), "Common_Clear_All_Confirm".LocalString())
            {
                Action = (code) =>
                {
                    if (code == AirAlert.DefaultButton)
                    {
                        try
                        {
                            // In-memory state is touched only when the database deletion reports
                            // success; on false the list, tasks and counts stay as they were.
                            if (AirFileTransferDB.Shares.DeleteNearbyTransfers())
                            {
                                var ds = tbvNearbyTrans.DataSource as TBTableViewDataSourceForNearbyTransfer;
                                var lstDev = new List<AirDevice>();
                                // For each listed record that has a device, removes the task with
                                // the same Identify from that device's entry in _dictTask and
                                // collects each device once, deduplicated by DeviceID.
                                foreach (var task in ds.Items)
                                {
                                    if (task.Device != null)
                                    {
                                        List<TaskInfo> tasks = null;
                                        if (_dictTask.TryGetValue(task.Device.DeviceID, out tasks) && tasks != null)
                                        {
                                            var item = tasks.Find(aa => aa.Identify == task.Identify);
                                            if (item != null)
                                            {
                                                tasks.Remove(item);
                                            }
                                        }

                                        if (!lstDev.Exists(aa => aa.DeviceID.Compare(task.Device.DeviceID)))
                                        {
                                            lstDev.Add(task.Device);
                                        }
                                    }
                                }
                                // For each affected device still in _socket.NearbyDevices, the
                                // file-transfer tip count is lowered to the text tip count when
                                // higher; e.g. 5 and 2 becomes 2, while 1 and 3 stays 1.
                                foreach (var dev in lstDev)
                                {
                                    var aDev = _socket.NearbyDevices.Find(aa => aa.DeviceID.Compare(dev.DeviceID));
                                    if (aDev != null && aDev.TipCountOfFileTransfer > aDev.TipCountOfText)
                                    {
                                        aDev.TipCountOfFileTransfer = aDev.TipCountOfText;
                                        updateCollectionItemViewTipCount(aDev);
                                    }
                                }
                                lstDev.Clear();
                                lstDev = null;

                                // Refreshes the nearby badge from the socket's count, empties and
                                // reloads the record table, then switches to the empty-record
                                // state.
                                setTipCountOfNearby = _socket.TipCountOfNearby;
                                ds.Clear();
                                tbvNearbyTrans.ReloadData();
                                setNearbyRecordState(0);
                                //如果当前正显示nearby传输
                                if (CurrentDevice != null && CurrentDevice.DeviceID.Compare("fc.nearby") && CurrentDevice.TransferDevice != null)
                                {
                                    fillTasksData(CurrentDevice.TransferDevice);
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            // Exceptions are logged as warnings and not rethrown, so steps
                            // completed before the failure stay applied.
                            Log.Warning(exp.ToString(), "btnRemoveAllNearbyRecord_Activated");
                        }
                    }
                }
            };
            AirSocket.Shares.ShowAlert(alert);
        }

        /// <summary>
        /// 附近传输记录界面设置状态
        /// </summary>
        void setNearbyRecordState(int count)
        {
            // A count of 0 hides the toolbar and record list and shows the empty-record image; a
            // positive count does the reverse.
            viewNearbyRecordTool.Hidden = count == 0;
            scrNearbyRecord.Hidden = count == 0;
            imgNoNearbyRecord.Hidden = count > 0;
        }

        #region not found
        void btnNotScanTip_DidMouseHover(object sender, bool hovered)
        {
            if (hovered)
            {
                showNotFoundPopover();
            }
        }

        /// <summary>
        /// The popover is created on first use and reused afterwards; viewNotFoundNearby is moved
        /// into its content view. Transient behavior closes it on outside interaction, and Show is
        /// skipped while it is already visible.
        /// </summary>
        void showNotFoundPopover()
        {
            if (_popoverNotFound == null)
            {
                _popoverNotFound = new tbNSPopover();
                var viewController = new NSViewController();
                viewController.View = new tbPopoverView(viewNotFoundNearby.Frame, ThemeColor.White);
                viewController.View.AddSubview(viewNotFoundNearby);
                _popoverNotFound.ContentViewController = viewController;
                _popoverNotFound.Behavior = NSPopoverBehavior.Transient;
                _popoverNotFound.Animates = true;
            }
            if (!_popoverNotFound.Shown)
            {
                // Anchored to the tip button's bounds on its MaxY edge.
                _popoverNotFound.Show(btnNotScanTip.Bounds, btnNotScanTip, NSRectEdge.MaxYEdge);
            }
        }
        #endregion

        void btnSend_Activated(object sender, EventArgs e)
        {
            sendText();
        }

        void txtContent_DidTextChange(object sender, tbNSEventArgs e)
        {
            // Passes the raw character count of the content field.
            setlblSMSCountStringValue(txtContent.Value.Length);
        }

        void setlblSMSCountStringValue(int count)
        {
            if (count == 0)
            {
                cleartxtContentStyle();
            }
        }

        void showHomeLoadFail()
        {
            // Swaps the web view and progress bar for the error image, which draws its content
            // from DrawItems.
            homeWebView.Hidden = true;
            imgHomeError.Hidden = false;
            prgHome.Hidden = true;

            var u1 = imgHomeError as tbDrawItemsImage;
            u1.Reset();
            u1.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Image, Content = ResourcesHelper.GetImage("no-network.png"), LeftMargin = 0 });
            u1.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Text, Content = ResourcesHelper.GetString("Feedback_LoadFail"), Alignment = NSTextAlignment.Center, Margin = new CGRect(0, 0, 210, 0), LeftMargin = 0 });
            // The retry button's ButtonKey reload identifies it to imgHomeError_ButtonClick, which
            // initControlsAction subscribes to the error image.
            u1.DrawItems.Add(new DrawControl() { DrawType = DrawControlTypeEnum.Button, Content = ResourcesHelper.GetString("Common_Retry"), ButtonKey = "reload", TextColor = ThemeColor.White, TextFont = ThemeFont.SystemFontRegular, ButtonBackground = ResourcesHelper.GetImage("Button_Normal_Green.png"), TopMargin = 30, LeftMargin = 0 });

            // Marks the image for redraw and rebinds its cursor after the items change.
            u1.NeedsDisplay = true;
            u1.RebindCursor();
        }

        /// <summary>
        /// Exported under this selector name so a timer can invoke it by selector.
        /// </summary>
        [Export("tmrLoadWeb_FireMethod")]
        void tmrLoadWeb_FireMethod()
        {
            // EstimatedProgress from 0 to 1 is scaled to an integer percent; e.g. 0.456 becomes
            // 45. Reaching 1, or reading exactly 0, stops the progress display.
            prgHome.ToObject<tbProgressbarImageView>().ProgressValue = (int)(homeWebView.EstimatedProgress * 100);
            if (homeWebView.EstimatedProgress >= 1 || homeWebView.EstimatedProgress == 0)
            {
                setprgHomeStatus(false);
            }
        }

        /// <summary>
        /// 底部列表切换，响应选择
        /// </summary>
        void tabPanel_SelectItem(object sender, EventArgs e)
        {
            // Acts only with a current device and a tab item sender: dialog changes the web view,
            // aircloud only records the click, and airdial records it and calls Connect with an
            // empty string when the tab has a controller.
            var dev = CurrentDevice;
            var tabItem = sender as tbTabPanelItem;
            if (dev != null && tabItem != null)
            {
                switch (tabItem.Key)
                {
                    case "dialog":
                        changeWebView(dev);
                        break;
                    case "aircloud":
                        TDConnector.Shares.Collect(dev, AirModelKey.FileTransfer, AirModelKey.ClickAirCloud);
                        break;
                    case "airdial":
                        TDConnector.Shares.Collect(dev, AirModelKey.FileTransfer, AirModelKey.ClickDialPanel);
                        if (tabItem.Controller != null)
                        {
                            tabItem.Controller.ToObject<DialViewController>().Connect("");
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 显示附近传输界面
        /// </summary>
        void btnShowNearbyRecord_Activated(object sender, EventArgs e)
        {
            TDConnector.Shares.Collect(null, AirModelKey.FileTransfer, AirModelKey.ClickShowNearbyRecord);
            showNearbyTransRecord();
        }

        /// <summary>
        /// Write-only: assigning updates the nearby row's badge in the device table. While
        /// NearbyShowState is Unknow the value is forced to 0, which hides the badge.
        /// </summary>
        int setTipCountOfNearby
        {
            set
            {
                if (AirConfig.Share.NearbyShowState == NearbyShowEnum.Unknow)
                {
                    value = 0;
                }

                // The nearby entry is the device whose TransferFrom is Nearby; when it has no row,
                // iRow is -1 and nothing is changed.
                var dev = _dsDevices.Items.Find(a => a.TransferFrom == AirTransferFrom.Nearby);
                var iRow = _dsDevices.Items.FindIndex(a => a != null && a.Equals(dev));
                if (iRow == -1)
                {
                    return;
                }

                // Passing false returns only a row view that already exists, so a row not
                // currently loaded yields null and is skipped.
                var view = tbvDevices.MakeRowView(iRow, false);
                if (view == null)
                {
                    return;
                }
                // The row view must carry the nearby device's ID as its identifier before its
                // subviews are searched for the badge.
                if (view.Identifier != null && string.Compare(view.Identifier, dev.DeviceID) == 0)
                {
                    foreach (NSView vSub in view.Subviews)
                    {
                        if (!string.IsNullOrEmpty(vSub.Identifier))
                        {
                            switch (vSub.Identifier)
                            {
                                case "device":
                                case "nearby":
                                    foreach (NSView vItem in vSub.Subviews)
                                    {
                                        if (!string.IsNullOrEmpty(vItem.Identifier))
                                        {
                                            switch (vItem.Identifier)
                                            {
                                                case "TipCountOfNearby":
                                                    // The badge inside the device or nearby container is
                                                    // hidden at 0 and its image cleared; a positive
                                                    // value such as 3 gets the image from
                                                    // GetTipCountImage(3).
                                                    vItem.Hidden = value == 0;
                                                    if (value > 0)
                                                    {
                                                        (vItem as NSImageView).Image = ImageHelper.GetTipCountImage(value);
                                                    }
                                                    else
                                                    {
                                                        (vItem as NSImageView).Image = null;
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
