/*
 * Holds the file manager view's outlets, lays out its toolbars, shows a floating tip or busy
 * indicator, and answers the host window's events. resetToolsStatus chooses which toolbar buttons
 * are visible from the file-or-photo mode and the current catalog, then packs the visible ones
 * left to right; setTransToolbuttons does the same for the transfer bar. showGuidTip and
 * hideGuidTip work as a pair. Showing places viewGuidTip in a host view, may lock controls through
 * setControlsEnabled, and may arm _tmrCloseTip, which later calls hideGuidTip; hiding cancels that
 * timer and unlocks the controls. Resize fits the split view, back bar and content area to the
 * superview's frame.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json.Linq;
using Serilog;
using SuperSocket.ClientEngine;

namespace GarroVik
{
    public partial class FileManagerController : NSViewController, ICWindow
    {
        #region Controls

        [Outlet] NSButton btnSelectedDevice { get; set; }
        [Outlet] NSButton btnRefreshDevices { get; set; }
        [Outlet] NSProgressIndicator prgPhoto { get; set; }
        [Outlet] NSTextView txtGetFileFail { get; set; }
        [Outlet] NSButton btnTurnPhotoLeft { get; set; }
        [Outlet] NSButton btnTurnPhotoRight { get; set; }
        [Outlet] NSButton prgTurnPhoto { get; set; }
        [Outlet] NSButton btnMyFavorite { get; set; }
        [Outlet] NSImageView imgLoadSystemRootFail { get; set; }
        [Outlet] NSView viewLoadSystemRootFail { get; set; }
        [Outlet] NSView viewGuidTip { get; set; }
        [Outlet] NSImageView imgGuidTip { get; set; }
        [Outlet] NSImageView imgGuidTipBg { get; set; } // 提示的背景图
        [Outlet] NSTextField lblGuidTip { get; set; }
        [Outlet] NSButton btnCancelTip { get; set; }
        [Outlet] NSSplitView contactSplitView { get; set; }
        [Outlet] NSButton btnStartTrans { get; set; }
        [Outlet] NSButton btnStopTrans { get; set; }
        [Outlet] NSImageView imgNoTransItems { get; set; }
        [Outlet] NSView viewTransTool { get; set; }
        [Outlet] NSButton btnDeleteTrans { get; set; }
        [Outlet] NSScrollView scrtableTrans { get; set; }
        [Outlet] NSTableView tableViewTrans { get; set; }
        [Outlet] NSImageView imgAuthorize { get; set; }
        [Outlet] NSView viewAuthorize { get; set; }
        [Outlet] NSView viewTrans { get; set; }
        [Outlet] NSView viewBack { get; set; }
        [Outlet] NSView viewContact { get; set; }
        [Outlet] NSView viewContent { get; set; }
        [Outlet] private NSView splitRightView { get; set; } // 记录NSSplitView右边的内容
        [Outlet] NSButton btnSelectAll { get; set; }
        [Outlet] NSScrollView scrCollectFile { get; set; } // 装载collectFile的scrollView
        [Outlet] NSOutlineView outlineCatalog { get; set; }
        [Outlet] NSScrollView scrCatalog { get; set; } // 装载 btnOutlineCatalog的 scrollView
        [Outlet] NSSlider horizontalSlider { get; set; } // 调整大小
        [Outlet] NSSearchField txtSearch { get; set; }
        [Outlet] NSImageView imgFail { get; set; } // 装载加载失败的scrollView
        [Outlet] NSImageView imgError { get; set; }
        [Outlet] NSView viewFail { get; set; } // 装载加载失败的scrollView
        [Outlet] NSTextField lblSearchStatus { get; set; } // 搜索条件
        [Outlet] NSTextField lblTitle { get; set; }
        [Outlet] NSScrollView scrbrowserPhoto { get; set; }
        [Outlet] NSView viewStatus { get; set; } // 状态栏
        [Outlet] NSButton btnBack { get; set; } // 返回
        [Outlet] NSSegmentedControl btnViewModel { get; set; } // Grid List
        [Outlet] NSSegmentedControl btnViewModelPhoto { get; set; }
        [Outlet] NSScrollView scrOutlineFile { get; set; }
        [Outlet] NSButton btnLeft { get; set; }

        /// <summary>
        /// 文件展示区域顶部的控制区
        /// </summary>
        [Outlet] NSButton btnEdit { get; set; }
        [Outlet] NSButton btnNewFolder { get; set; }
        [Outlet] NSButton btnUpload { get; set; }
        [Outlet] NSButton btnDownload { get; set; }
        [Outlet] NSButton btnRefresh { get; set; }
        [Outlet] NSButton btnDelete { get; set; }
        [Outlet] NSPopUpButton btnTools { get; set; }
        [Outlet] NSView viewTools { get; set; }
        [Outlet] NSOutlineView outlineFile { get; set; }
        [Outlet] NSCollectionView collectionFile { get; set; }
        [Outlet] ImageKit.IKImageBrowserView browserPhoto { get; set; }
        [Outlet] NSBrowser browserFile { get; set; }
        [Outlet] NSPathControl pathControll { get; set; } // 右侧的路径

        #endregion

        #region Methods
        /// <summary>
        /// isShowFile true selects the file toolbar and false the photo toolbar. Every Hidden flag
        /// is set first because the layout pass below places only buttons whose Hidden is false.
        /// </summary>
        private void resetToolsStatus(bool isShowFile, AirFileNode currCatalog) //切换按钮状态
        {
            var isSearch = currCatalog.IsEquals("#search#");
            var isMyFavorite =currCatalog.IsEquals("#myfavorite#");
            // Running left edge for the packing loop, starting at a 6-point margin.
            var x = (nfloat)6;
            btnLeft.Hidden = !isShowFile; // 上一级
            btnViewModel.Hidden = !isShowFile; // 视图选择
            btnViewModelPhoto.Hidden = isShowFile; // 视图选择
            btnTools.Hidden = true; // 隐藏工具菜单
            btnNewFolder.Hidden = !isShowFile; // 文件夹
            btnMyFavorite.Hidden = !isShowFile; // 我的收藏
            btnTurnPhotoLeft.Hidden = isShowFile; // 相片左转动
            btnTurnPhotoRight.Hidden = isShowFile; // 相片右转动     
            // Upload is hidden only for the "#picture#" catalog, in either mode.
            btnUpload.Hidden = currCatalog.IsEquals("#picture#"); // 上传文件
            btnDownload.Hidden = false; // 下载文件
            txtSearch.Hidden = !isShowFile; // 搜索栏
            btnEdit.Hidden = !isShowFile; // 编辑
            horizontalSlider.Hidden = isShowFile; // 滑动条
            prgTurnPhoto.Hidden = true;

            // The "#search#" catalog hides new-folder even in file mode, overriding the line
            // above.
            if (isSearch)
            {
                btnNewFolder.Hidden = true;
            }

            if (isMyFavorite)
            {
                btnDelete.Hidden = true;
            }
            else
            {
                btnDelete.Hidden = false; // 删除
            }

            // 设置各个按钮的X坐标
            var y = btnLeft.Frame.Top;
            // The order of the Add calls is the left-to-right order on screen. btnMyFavorite and
            // btnTools are shown or hidden above but never placed here, so they keep their
            // existing positions.
            List<NSView> lstBtns = new List<NSView>();
            if (isShowFile)
            {
                if (!btnLeft.Hidden)
                    lstBtns.Add(btnLeft);

                if (!btnViewModel.Hidden)
                    lstBtns.Add(btnViewModel);
            }
            else
            {
                if (!btnViewModelPhoto.Hidden)
                    lstBtns.Add(btnViewModelPhoto);
            }

            if (!btnUpload.Hidden)
                lstBtns.Add(btnUpload);

            if (!btnDownload.Hidden)
                lstBtns.Add(btnDownload);

            if (!btnNewFolder.Hidden)
                lstBtns.Add(btnNewFolder);

            if (!btnTurnPhotoLeft.Hidden)
                lstBtns.Add(btnTurnPhotoLeft);

            if (!btnTurnPhotoRight.Hidden)
                lstBtns.Add(btnTurnPhotoRight);

            // btnRefresh.Hidden is not set in this method; it is packed according to whatever
            // state it already has.
            if (!btnRefresh.Hidden)
                lstBtns.Add(btnRefresh);

            if (!btnEdit.Hidden)
                lstBtns.Add(btnEdit);

            if (!btnDelete.Hidden)
                lstBtns.Add(btnDelete);

            // Each button starts 6 points after the previous one's right edge. For example, widths
            // 30 and 40 give origins x=6 and x=6+30+6=42, and the next button starts at
            // 42+40+6=88.
            foreach (var btn in lstBtns)
            {
                btn.SetFrameOrigin(new CGPoint(x, y));
                x = btn.Frame.Left + btn.Frame.Width + 6;
            }

            // In photo mode the rotate progress control sits 12 points right of the last packed
            // button. The list cannot be empty here because btnDownload is always made visible
            // above.
            if (!isShowFile)
            {
                prgTurnPhoto.SetFrameOrigin(new CGPoint(lstBtns[lstBtns.Count - 1].Frame.Width + lstBtns[lstBtns.Count - 1].Frame.Left + 12, prgTurnPhoto.Frame.Y));
            }

            // Clearing and nulling only drop the local list; the buttons stay in the view.
            lstBtns.Clear();
            lstBtns = null;
        }

        /// <summary>
        /// Unlike resetToolsStatus, the three transfer buttons are always packed, whether hidden or
        /// not, at 6-point gaps from x=6.
        /// </summary>
        private void setTransToolbuttons()
        {
            var x = (nfloat)6;
            var y = btnStartTrans.Frame.Top;
            var lstBtns = new List<NSView>
            {
                btnStartTrans,
                btnStopTrans,
                btnDeleteTrans
            };

            foreach (var btn in lstBtns)
            {
                btn.SetFrameOrigin(new CGPoint(x, y));
                x = btn.Frame.Left + btn.Frame.Width + 6;
            }

            // Select-all is pinned to the right edge, 6 points inside viewTransTool's width, on
            // the same row.
            btnSelectAll.SetFrameOrigin(new CGPoint(viewTransTool.Frame.Width - btnSelectAll.Frame.Width - 6, y));

            lstBtns.Clear();
            lstBtns = null;
        }


        /// <summary>
        /// 隐藏引导窗口
        /// </summary>
        private void hideGuidTip(string fromModule, bool setButtonStatus = true, bool fromBrowserPhoto = false)
        {
            // AppKit views must be changed on the main thread, so a call from another thread
            // queues itself there and returns at once. The tip is still visible when such a caller
            // continues.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    hideGuidTip(fromModule, setButtonStatus, fromBrowserPhoto);
                });

                return;
            }

            // Undoes showGuidTip hiding the photo browser's container when the tip was hosted over
            // the photo page.
            if (fromBrowserPhoto)
                browserPhoto.Superview.Hidden = false; // 此时是隐藏图片页面

            // fromModule is used only in this trace line.
            Console.WriteLine("hideGuidTip at: {0} from: {1}", DateTime.Now, fromModule);
            // Cancels any pending auto-close so a stale timer cannot later hide a newer tip.
            setInvalidateTipTimer();
            setControlsEnabled(true);
            viewGuidTip.Hidden = true;
            btnCancelTip.Hidden = true;

            // Restores the operate buttons to the _enabledButtons set that lockControls cleared.
            // This is skipped when there is no current catalog or the caller passes false.
            if (_currCatalogNode != null && setButtonStatus)
                setOperateButtonsEnabled(_enabledButtons, false);
        }

        /// <summary>
        /// Passing false locks input while a tip is shown and true unlocks it. Some controls stay
        /// disabled even when enabled is true.
        /// </summary>
        private void setControlsEnabled(bool enabled)
        {
            var isSearch = _currCatalogNode.IsEquals("#search#");

            txtSearch.Enabled = enabled;
            outlineFile.Enabled = enabled;
            browserFile.Enabled = enabled;

            // The up-one-level button works only when the outline has a root node that is not the
            // top root, whatever enabled says.
            if (_outlineFileDelegate.RootNode == null || _outlineFileDelegate.RootNode.IsRoot)
            {
                btnLeft.Enabled = false;
            }
            else
            {
                btnLeft.Enabled = enabled && !_outlineFileDelegate.RootNode.IsRoot;
            }

            // Refresh stays disabled for the "#search#" catalog.
            if (isSearch)
            {
                btnRefresh.Enabled = false;
            }
            else
            {
                btnRefresh.Enabled = enabled;
            }

            btnViewModelPhoto.Enabled = enabled;
            btnViewModel.Enabled = enabled;
            pathControll.Enabled = enabled;
        }

        /// <summary>
        /// 释放定时器
        /// </summary>
        private void setInvalidateTipTimer()
        {
            // Nulling the field makes a second call a no-op.
            if (_tmrCloseTip != null)
            {
                _tmrCloseTip.Invalidate();
                _tmrCloseTip = null;
            }
        }

        private void showGuidTip(string fromModule, NSView subView, string tip = "", bool lockControls = false, int showTimer = 0, bool cancelButton = false, bool showAlert = false, float cornerRadius = -1)
        {
            // Re-posts itself to the main thread like hideGuidTip, with every argument forwarded
            // unchanged.
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(delegate
                {
                    showGuidTip(fromModule, subView, tip, lockControls, showTimer, cancelButton, showAlert, cornerRadius);
                });

                return;
            }

            //如果是弹窗
            if (showAlert)
            {
                // Alert mode closes any floating tip and hands the text to showTextAlertOK; none
                // of the layout below runs.
                hideGuidTip(fromModule);
                showTextAlertOK(tip);
                return;
            }

            // Stops an earlier tip's timer so it cannot close this one early.
            setInvalidateTipTimer();

            // GuidTip的y坐标
            float y = (float)(subView.Frame.Height - viewGuidTip.Frame.Height) / 2;

            // When the photo browser's scroll view is visible, the tip is hosted two levels above
            // browserPhoto, y is recomputed from that host's height, and the browser's container
            // is hidden. The flag is captured so the auto-close timer can undo this.
            bool hideBrowserPhoto = !scrbrowserPhoto.Hidden;

            // Detaches the tip from its previous host before adding it to the new one.
            if (viewGuidTip.Superview != null)
                viewGuidTip.RemoveFromSuperview();

            if (hideBrowserPhoto)
            {
                y = (float)(browserPhoto.Superview.Superview.Frame.Height - viewGuidTip.Frame.Height) / 2;
                browserPhoto.Superview.Superview.AddSubview(viewGuidTip);
                browserPhoto.Superview.Hidden = true; // 此时是显示图页面
            }
            else
            {
                subView.AddSubview(viewGuidTip);
            }

            // Locks the controls and clears all operate buttons with None. hideGuidTip restores
            // them.
            if (lockControls)
            {
                setControlsEnabled(false);
                setOperateButtonsEnabled(OperateButtonEnum.None, false);
            }

            viewGuidTip.Hidden = false;

            float defaultHeight = 32;
            // An empty tip means animation only. Tag records the mode (1 animation, 0 text), the
            // label is hidden, and the animated image is shown.
            var onlyShowAnimate = tip.IsEmpty(); // 动画的情况是没有提示
            imgGuidTip.Tag = onlyShowAnimate ? 1 : 0;
            imgGuidTip.Animates = onlyShowAnimate;

            if (onlyShowAnimate)
            {
                // Animation mode uses a fixed 90x32 box. Its x is always centred against subView's
                // width, even when the box is hosted over the photo browser.
                viewGuidTip.SetFrameSize(new CGSize(90, defaultHeight));
                viewGuidTip.SetFrameOrigin((new CGPoint((subView.Frame.Width - viewGuidTip.Frame.Width) / 2, y)).ToInt());
                imgGuidTip.SetFrameOrigin(new CGPoint((viewGuidTip.Frame.Width - imgGuidTip.Frame.Width) / 2, (viewGuidTip.Frame.Height - imgGuidTip.Frame.Height) / 2).ToInt());
            }
            else
            {
                lblGuidTip.StringValue = tip;
                lblGuidTip.SizeToFit();

                // Text wider than the host width minus 40 is remeasured by TextBounds, and the box
                // grows to that height plus 20. For example, a 400-wide host gives maxWidth 360,
                // and text measured at 34 high gives a 54-high box.
                float maxWidth = (float)viewGuidTip.Superview.Frame.Width - 40;

                if (lblGuidTip.AttributedStringValue.Size.Width > maxWidth)
                {
                    var newSize = lblGuidTip.TextBounds(100, maxWidth);
                    defaultHeight = (float)newSize.Height + 20;
                    lblGuidTip.SetFrameSize((new CGSize(newSize.Width, newSize.Height)).ToInt());
                }

                var onlyViewTextFrame = lblGuidTip.Frame;
                // Box width is the label width plus 20 points of padding, plus the cancel button
                // width and 8 when that button is shown. For example, a 120-wide label and a
                // 16-wide button give w=164, and a 500-wide subView centres it at x=168.
                nfloat w = (int)onlyViewTextFrame.Width + 20f;
                nfloat x = 0;

                if (cancelButton)
                    w += btnCancelTip.Frame.Width + 8;

                x = (subView.Frame.Width - w) / 2;

                var viewFrame = (new CGRect(x, y, w, defaultHeight)).ToInt();
                viewGuidTip.Frame = viewFrame;

                // 设置label位置
                x = (w - onlyViewTextFrame.Width) / 2;
                // The label is centred vertically and nudged up 1 point; with a cancel button it
                // also shifts 2 points left.
                y = (float)(defaultHeight - onlyViewTextFrame.Height) / 2 + 1;

                if (cancelButton)
                    x -= 2;

                lblGuidTip.SetFrameOrigin((new CGPoint(x, y)).ToInt());
                btnCancelTip.Hidden = !cancelButton;
                // The cancel button is centred vertically, 1 point lower, and pinned 6 points from
                // the box's right edge.
                y = (float)(viewFrame.Height - btnCancelTip.Frame.Height) / 2 - 1;

                if (cancelButton)
                    btnCancelTip.SetFrameOrigin((new CGPoint(viewFrame.Width - btnCancelTip.Frame.Width - 6, y)).ToInt());
            }

            lblGuidTip.Hidden = onlyShowAnimate;
            imgGuidTip.Hidden = !onlyShowAnimate;

            // -1 is the default meaning a pill shape: the radius is half the box height, so the
            // 32-point default height gives 16.
            if (cornerRadius == -1)
                cornerRadius = defaultHeight / 2;

            viewGuidTip.ToObject<WhiteView>().CornerRadius = cornerRadius;

            // showTimer is a delay in seconds; 0 or less leaves the tip up until hideGuidTip is
            // called. The timer passes hideBrowserPhoto so the photo browser container is shown
            // again.
            if (showTimer > 0)
            {
                _tmrCloseTip = NSTimer.CreateScheduledTimer(showTimer, delegate
                {
                    hideGuidTip("_tmrCloseTip", true, hideBrowserPhoto);
                });
            }
        }

        /// <summary>
        /// 初始化所有按钮的标题
        /// </summary>
        private void initControlTitles()
        {
            // Any exception is logged and skips the remaining steps, including initbtnToolsMenu at
            // the end.
            try
            {
                btnDelete.StringValue = "";
                lblTitle.StringValue = ResourcesHelper.GetString("File_TabPanelItem_Title");
                btnDelete.ToolTip = "File_Delete_MenuItem_Title".LocalString();
                btnRefresh.ToolTip = "File_Refresh_MenuItem_Title".LocalString();
                btnViewModel.ToolTip = "File_ShowMode_Button_Tip".LocalString();
                btnLeft.ToolTip = "File_ReturnTop_MenuItem_Title".LocalString();
                txtSearch.Cell.PlaceholderString = "File_SearchText_Placeholder_Title".LocalString();
                btnStartTrans.ToolTip = "File_StartTrans_Tip".LocalString();
                btnStopTrans.ToolTip = "File_StopTrans_Tip".LocalString();
                btnDeleteTrans.ToolTip = "File_DeleteTrans_Tip".LocalString();
                btnSelectAll.ToolTip = "File_SelectAll_Title".LocalString();
                btnNewFolder.ToolTip = "File_NewFolder_MenuItem_Title".LocalString();
                btnUpload.ToolTip = "File_Upload_MenuItem_Title".LocalString();
                btnDownload.ToolTip = "File_Download_MenuItem_Title".LocalString();
                btnMyFavorite.ToolTip = "File_Add_MyFavorite_Tip".LocalString();
                btnEdit.ToolTip = "File_Edit_MenuItem_Title".LocalString();

                // One localized string carries all outline column headers separated by '|'. Titles
                // are assigned by column index, and only when the split yields at least two parts.
                var headerTitles = "File_Outline_Table_Title".LocalString().Split('|');

                if (headerTitles.Length >= 2)
                {
                    for (int i = 0; i < outlineFile.ColumnCount; i++)
                    {
                        var tableColumn = outlineFile.TableColumns()[i];

                        if (tableColumn != null)
                        {
                            tableColumn.HeaderCell.Title = headerTitles[i];
                        }
                    }
                }

                var headerTransTitles = new[] {
                    "File_TransItem_TableHeader_File_Title".LocalString(),
                    "File_TransItem_TableHeader_Size_Title".LocalString(),
                    "File_TransItem_TableHeader_Progress_Title".LocalString(),
                    "File_TransItem_TableHeader_Operate_Title".LocalString()
                };

                if (headerTransTitles.Length >= 4)
                {
                    for (int i = 0; i < tableViewTrans.ColumnCount; i++)
                    {
                        var tableColumn = tableViewTrans.TableColumns()[i];

                        if (tableColumn != null)
                        {
                            tableColumn.HeaderCell.Title = headerTransTitles[i];
                            // Transfer table headers also get a 13-point system font.
                            tableColumn.HeaderCell.Font = ThemeFont.SystemFontOfSize(13);
                        }
                    }
                }
                initbtnToolsMenu();
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString(), "FileManagerController.initControlTitles");
            }
        }

        #endregion

        #region Window Event
        public void Resize(ICWindowEventArgs e)
        {
            try
            {
                // Nothing is laid out until the view is attached to a superview.
                if (View.Superview == null)
                    return;

                // When the main controller exists, its ShowPushFailedView replaces the Downward
                // value the caller passed.
                if (AppDelegate.Share != null && AppDelegate.Share.MCController != null) {
                    e.Downward = AppDelegate.Share.MCController.ShowPushFailedView;
                }

                var frame = View.Superview.Frame;
                // Reserves MCPushFailedViewHeight at the top while the push-failed banner is
                // showing.
                var offsetTop = e.Downward ? AirConfig.Share.MCPushFailedViewHeight : 0;

                // Set splite view size.
                contactSplitView.Frame = new CGRect(CGPoint.Empty, frame.Size);

                // The back bar's state depends only on whether more than one device is connected;
                // Reload applies the same rule.
                if (e.DeviceCount > 1)
                {
                    setviewBackState(true);
                }
                else
                {
                    setviewBackState(false);
                }

                // 加载的时候设置最大尺寸
                if (e.IsFirstLoad)
                {
                    // On first load the split view gets a fresh delegate with first-pane width
                    // limits. Its DidResize handler refits viewContent to the right pane,
                    // refreshes imgError, and tells the main controller the new left-pane width
                    // while the push-failed banner is shown.
                    var delegateValue = new TBSplitViewDelegate();
                    contactSplitView.Delegate = delegateValue;
                    contactSplitView.SetPositionOfDivider(CommonSetting.NormalSplitWidth, 0);
                    delegateValue.MinWidths = new[] { CommonSetting.MinimumSplitWidth };
                    delegateValue.MaxWidths = new[] { CommonSetting.MaximumSplitWidth };
                    delegateValue.DidResize += (sender, e1) =>
                    {
                        viewContent.Frame = new CGRect(new CGPoint(0, 0), splitRightView.Frame.Size);
                        ((tbDrawItemsImage)(object)imgError).Refresh();
                        ((tbDrawItemsImage)(object)imgError).RebindCursor();

                        if (AppDelegate.Share.MCController != null && AppDelegate.Share.MCController.ShowPushFailedView)
                            AppDelegate.Share.MCController.SendAction("resizePushFailedView", (float)contactSplitView.Subviews[0].Frame.Width);
                    };
                }

                // 再设置viewBack
                frame = viewBack.Superview.Frame;
                // AppKit's origin is bottom-left, so the bar is pinned to the top. For example,
                // parent height 600, bar height 40 and offset 30 give y=530.
                viewBack.SetFrameSize(new CGSize(frame.Width, viewBack.Frame.Height));
                viewBack.SetFrameOrigin(new CGPoint(0, frame.Height - viewBack.Frame.Height - offsetTop));

                //设置viewContact
                viewContact.SetFrameSize(new CGSize(frame.Width, viewBack.Frame.Y));
                // viewContact fills from the bottom up to viewBack's y, so it ends where the bar
                // begins.
                viewContact.SetFrameOrigin(new CGPoint(0, 0));

                // 设置加载失败view
                frame = imgError.Superview.Frame;
                imgError.Frame = new CGRect(new CGPoint(0, 0), frame.Size);

                // 设置 outlineView的Scroll
                frame = scrCatalog.Superview.Frame;
                scrCatalog.Frame = new CGRect(new CGPoint(0, 0), frame.Size);

                frame = viewContent.Superview.Frame;
                viewContent.Frame = new CGRect(new CGPoint(0, 0), frame.Size);

            }
            catch (Exception ex)
            {
                // A failure is logged and the rest of the layout pass is skipped.
                Log.Warning(ex, "SMSRecord.Resize");
            }
        }

        public void InitControlTitles(ICWindowEventArgs e)
        {
        }

        public void Reload(ICWindowEventArgs e)
        {
            if (e.DeviceCount > 1)
            {
                setviewBackState(true);
            }
            else
            {
                setviewBackState(false);
            }
        }

        /// <summary>
        /// WhenClose, Active, Deactivate and Load do no work in this part.
        /// </summary>
        public void WhenClose(ICWindowEventArgs e)
        {

        }

        public void Active(ICWindowEventArgs e)
        {

        }

        public void Deactivate(ICWindowEventArgs e)
        {

        }

        public void Load(ICWindowEventArgs e)
        {

        }
        #endregion



        #region iEvent
        /// <summary>
        /// Ignores the action name and its arguments, as do DisposeWindow and AddOwner.
        /// </summary>
        public void SendAction(string actionName, params object[] args) {}

        public void DisposeWindow(ICWindowEventArgs e) { }

        public void AddOwner(ICWindowEventArgs e) { }
        #endregion
    }
}
