/*
 * Builds and lays out the mirror window's toolbar, sizes the mirror view or its window, and
 * reports connection failures as statistics. getToolsButtons picks an ordered button list from the
 * current mode and the device's capabilities. setViewTools places the first few of those buttons
 * evenly in viewTools and moves the rest into viewToolsMore, reached through btnMore.
 * setWindowFrame either centers the inline view in its parent or moves and locks the size of the
 * hosting window. sendFailStat maps an AirMirrorError to the camera, VDS or general stat sender
 * according to the mode. sendVDSStat and sendCameraStat queue the same JSON shape to different
 * collector tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Foundation;
using AppKit;

using CoreGraphics;
using Serilog;
using SeldeVia;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Context;
using WebSocket4Net;
using SuperSocket.ClientEngine;
using Mono.Zeroconf;
using ObjCRuntime;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
        // 载入的控件
        List<NSButton> getToolsButtons()
        {
            // Each call returns a new list, so setViewTools can insert btnMore into it without
            // changing what later calls return. The branches below replace it with the list for
            // the current mode.
            var btns = new List<NSButton>();

            // The mode checks are ordered: camera mode wins over real VDS mode, and any other mode
            // takes the last branch, which holds the Android control keys such as back, home and
            // menu.
            if (isCameraMode)
            {
                // Of the three camera lists, only the newer-version, non-stream one includes
                // btnQuality. The other two hold the same buttons without it.
                if (Device.IsGreaterGarroVik419())
                {
                    if (Device.AirMirror.UseStream)
                    {
                        btns = new List<NSButton>
                    {
                        btnTurnLeft,
                        btnOpenAudio,
                        // 前后摄像头切换
                        btnSwitchCamera,
                        // 闪关灯
                        btnCameraFlash,
                        // 暂停
                        btnPause,
                        // 刷新
                        btnRefresh,
                        // 全屏
                        btnFullScreen,
                        // 录像
                        btnRecord,
                        // 截獲
                        btnScreenshot,
                    };
                    }
                    else
                    {
                        btns = new List<NSButton>
                    {
                        btnTurnLeft,
                        btnOpenAudio,
                        // 视频质量
                        btnQuality,
                        // 前后摄像头切换
                        btnSwitchCamera,
                        // 闪关灯
                        btnCameraFlash,
                        // 暂停
                        btnPause,
                        // 刷新
                        btnRefresh,
                        // 全屏
                        btnFullScreen,
                        // 录像
                        btnRecord,
                        // 截獲
                        btnScreenshot,
                    };
                    }
                }
                else
                {
                    btns = new List<NSButton>
                    {
                        btnTurnLeft,
                        // 语音
                        btnOpenAudio,
                        // 前后摄像头切换
                        btnSwitchCamera,
                        // 闪关灯
                        btnCameraFlash,
                        // 暂停
                        btnPause,
                        // 刷新
                        btnRefresh,
                        // 全屏
                        btnFullScreen,
                        // 录像
                        btnRecord,
                        // 截獲
                        btnScreenshot,
                    };
                }
            }
            else if (isRealVdsMode)
            {
                // With remote support the toolbar becomes an annotation bar. In drawing edit
                // (_isSOSEdit) it shows the shape, pen and text tools with redo, cancel and
                // confirm. Otherwise it shows pan, draw, zoom, fit, rotate and record, with no
                // audio or screenshot button.
                if (Device.IsRemoteSupport)
                {
                    if (_isSOSEdit)
                    {
                        btns = new List<NSButton>
                        {
                            btnSOSSquare,
                            btnSOSCircular,
                            btnSOSArrow,
                            btnSOSPen,
                            btnSOSText,
                            // 重做
                            btnSOSRedo,
                            btnSOSCancel,
                            btnSOSOk,
                        };
                    }
                    else
                    {
                        btns = new List<NSButton>
                        {
                            // 拖动
                            btnSOSHand,
                            // 画图
                            btnSOSEdit,
                            // 方大
                            btnZoomIn,
                            // 缩小
                            btnZoomOut,
                            // 复位
                            btnFitScreen,
                            // 旋转
                            btnTurnLeft,
                            // 录像
                            btnRecord,
                        };
                    }
                }
                else
                {
                    // Without remote support, newer versions put btnQuality in the third slot and
                    // older versions put btnResolution there.
                    if (Device.IsGreaterGarroVik419())
                    {
                        if (Device.AirMirror.UseStream)
                        {
                            btns = new List<NSButton>
                        {
                            // 横屏竖屏/截屏/起禁
                            btnTurnLeft,
                            btnOpenAudio,
                            // 视频质量
                            btnQuality,
                            // 暂停
                            btnPause,
                            // 刷新
                            btnRefresh,
                            // 全屏
                            btnFullScreen,
                            // 录像
                            btnRecord,
                            // 截獲
                            btnScreenshot,
                        };
                        }
                        else
                        {
                            btns = new List<NSButton>
                        {
                            // 横屏竖屏/截屏/起禁
                            btnTurnLeft,
                            btnOpenAudio,
                            // 视频质量
                            btnQuality,
                            // 暂停
                            btnPause,
                            // 刷新
                            btnRefresh,
                            // 全屏
                            btnFullScreen,
                            // 录像
                            btnRecord,
                            // 截獲
                            btnScreenshot,
                        };
                        }
                    }
                    else
                    {
                        btns = new List<NSButton>
                        {
                            // 横屏竖屏/截屏/起禁
                            btnTurnLeft,
                            btnOpenAudio,
                            // 分辨率
                            btnResolution,
                            // 暂停
                            btnPause,
                            // 刷新
                            btnRefresh,
                            // 全屏
                            btnFullScreen,
                            // 录像
                            btnRecord,
                            // 截獲
                            btnScreenshot,
                        };
                    }
                }
            }
            else
            {
                // btnQuality is used when the add-on status is on or the mirror version reaches
                // NewVersionNumber; otherwise btnResolution takes its place. Each of these lists
                // holds 14 buttons.
                if (Device.AirMirror.Addon_StatusIsOn || Device.AirMirror.Version >= Device.AirMirror.NewVersionNumber)
                {
                    if (Device.AirMirror.UseStream)
                    {
                        btns = new List<NSButton>
                    {
                        // 横屏竖屏 截屏 起禁
                        btnTurnLeft,
                        // 输入法
                        btnIme,
                        // 返回
                        btnBack,
                        // 主页
                        btnHome,
                        // 后台进程
                        btnSwitch,
                        // 全屏
                        btnFullScreen,
                        // 图片质量
                        btnQuality,
                        // 截图功能
                        btnScrollScreenUp,
                        btnScrollScreenDown,
                        // 锁屏
                        btnLockScreen,
                        // 音量
                        btnVolumn,
                        // 菜单
                        btnMenu,
                        // 录制功能
                        btnRecord,
                        btnScreenshot
                    };
                    }
                    else
                    {
                        btns = new List<NSButton>
                    {
                        // 横屏竖屏 截屏 起禁
                        btnTurnLeft,
                        // 输入法
                        btnIme,
                        // 返回
                        btnBack,
                        // 主页
                        btnHome,
                        // 后台进程
                        btnSwitch,
                        // 全屏
                        btnFullScreen,
                        // 图片质量
                        btnQuality,
                        // 截图功能
                        btnScrollScreenUp,
                        btnScrollScreenDown,
                        // 锁屏
                        btnLockScreen,
                        // 音量
                        btnVolumn,
                        // 菜单
                        btnMenu,
                        // 录制功能
                        btnRecord,
                        btnScreenshot
                    };
                    }
                }
                else
                {
                    btns = new List<NSButton>
                    {
                        // 横屏竖屏 截屏 起禁
                        btnTurnLeft,
                        // 输入法
                        btnIme,
                        // 返回
                        btnBack,
                        // 主页
                        btnHome,
                        // 后台进程
                        btnSwitch,
                        // 全屏
                        btnFullScreen,
                        // 屏幕分辨率
                        btnResolution,
                        // 截图功能
                        btnScrollScreenUp,
                        btnScrollScreenDown,
                        // 锁屏
                        btnLockScreen,
                        // 音量
                        btnVolumn,
                        // 菜单
                        btnMenu,
                        // 录制功能
                        btnRecord,
                        btnScreenshot
                    };
                }

                // 设备已安装vds插件不显示菜单按钮
                if (Device.AirMirror.Addon_StatusIsOn)
                {
                    // After this removal the add-on lists hold 13 buttons. List.Remove returns
                    // false and changes nothing if the button is absent.
                    btns.Remove(btnMenu);
                }
            }

            // 不允许声音不好显示
            {
                // This applies to every mode. In lists without btnOpenAudio, such as the last
                // branch's, the call leaves the list unchanged.
                if (!AirConfig.Share.AllowUseStream)
                    btns.Remove(btnOpenAudio);
            }

            // 滑动不支持
            var isSupport = !AirHelper.IsEqualOrGreaterAndroid10x(Device) || Device.IsRoot || !Device.IsEqualOrLessGarroVik4245();
            // Scrolling is disabled only on Android 10 or newer, on a device without root, where
            // IsEqualOrLessGarroVik4245 is true. In that case the tooltip explains it instead of
            // describing the action.
            if (isSupport)
            {
                btnScrollScreenUp.ToolTip = "AirMirror_ScrollScreen_Up_Tip".LocalString();
                btnScrollScreenDown.ToolTip = "AirMirror_ScrollScreen_Down_Tip".LocalString();
            }
            else
            {
                btnScrollScreenUp.ToolTip = "Common_NoSupportAndroidQ_Tip".LocalString();
                btnScrollScreenDown.ToolTip = "Common_NoSupportAndroidQ_Tip".LocalString();
            }
            // The enabled state is set on these shared button fields even when the returned list
            // doesn't contain them.
            btnScrollScreenUp.Enabled = isSupport;
            btnScrollScreenDown.Enabled = isSupport;

            if (_isFullScreen)
            {
                // In full screen the exit button leads the list. Inserting btnZoomIn and then
                // btnZoomOut at the same index gives the order ZoomOut, ZoomIn, ScrollUp. Example:
                // in the 14-button list ScrollUp moves from 7 to 8 after btnExitFull is inserted,
                // so ZoomOut lands at 8, ZoomIn at 9 and ScrollUp at 10.
                btns.Insert(0, btnExitFull);
                var index = btns.FindIndex(aa => aa.Equals(btnScrollScreenUp));

                if (index != -1)
                {
                    btns.Insert(index, btnZoomIn);
                    btns.Insert(index, btnZoomOut);
                }
                else
                {
                    // Lists without btnScrollScreenUp, such as the camera and VDS ones, get the
                    // zoom pair appended, ZoomOut first.
                    btns.Add(btnZoomOut);
                    btns.Add(btnZoomIn);
                }
            }

            return btns;
        }

        //  设置viewTools容器
        void setViewTools(nfloat viewWidth, bool isrefreshTools = false)
        {
            // In full screen the toolbar width is fixed at 540 whatever the caller passed.
            // isrefreshTools forces a relayout even when the toolbar's frame would not change.
            if (_isFullScreen)
            {
                var maxWidth = 540;
                viewWidth = 540;
                if (viewWidth > View.Frame.Width)
                {
                    viewWidth = maxWidth;
                }
            }

            // The toolbar keeps its current height; only its width and position are recomputed.
            var toolheight = viewTools.Frame.Height;

            // 水平间隔(上面是 + 1)
            var xMargin = _isFullScreen ? 2 : (nfloat)(_isLessOS10x9 ? 1 : 0);
            
            var pSuperView = _isFullScreen ? View : viewScreenshot;

            // In full screen the toolbar sits in the root view, centered horizontally: with a root
            // width of 1000 and a viewWidth of 540, its x is 230. Otherwise it sits at x 0 in
            // viewScreenshot. In both cases its y is xMargin.
            var rtbound = new CGRect(_isFullScreen ? new CGPoint((pSuperView.Frame.Width - viewWidth) / 2, xMargin) : new CGPoint(0, xMargin), new CGSize(viewWidth, toolheight)).ToInt();

            // All work is skipped when the rounded frame already matches. A change to the button
            // list without a size change therefore needs isrefreshTools set to true.
            if (viewTools.Frame.Equals(rtbound) && !isrefreshTools)
            {
                Log.Debug("setViewTools->rtbound={0}", rtbound);
                return;
            }

            // Clearing first means that only the buttons placed below remain in the toolbar.
            viewTools.ClearSubView();

            // AddSubview moves viewTools out of its previous parent. This is how switching between
            // full screen and the window changes its parent.
            pSuperView.AddSubview(viewTools);
            viewTools.Frame = rtbound;

            // 底部toolTip显示
            if (viewOperateTip.Superview != null)
            {
                // 显示在tools下。
                if (!viewTools.Superview.Equals(viewOperateTip.Superview))
                {
                    // The tip is dropped when its parent differs from the toolbar's new parent,
                    // for example after entering full screen. When both share a parent, the tip is
                    // resized to fit the new toolbar instead.
                    viewOperateTip.RemoveFromSuperview();
                }
                else
                {
                    resizeviewOperateTip(true);
                }
            }

            // 图标个数
            int iconCount = (int)(viewWidth / 40);

            // 更多
            var showMore = false;

            // 间隔
            var xSpace = viewWidth / iconCount;

            // 所有按钮的起点
            nfloat x = (nfloat)(int)((xSpace - btnScreenshot.Frame.Width) / 2 + 0);

            // 所有按钮的y
            nfloat y = (nfloat)(int)((toolheight - btnScreenshot.Frame.Height) / 2);

            // 所有可用按钮
            List<NSButton> toolsBtn = getToolsButtons();

            
            // 实际现实个数
            int showNumber = Device.IsRemoteSupport ? 9 : _isFullScreen ? (isCameraMode ? 10 : 8) : (isCameraMode ? 8 : 7);

            // Overflow starts once the list is longer than the slot count. Remote support always
            // gives 9 slots. Otherwise full screen gives 10 for camera and 8 for other modes, and
            // the window gives 8 for camera and 7 for others. A shorter list shrinks the slot
            // count, so its buttons spread over the whole width.
            showMore = toolsBtn.Count > showNumber;
            if (showNumber > toolsBtn.Count) { showNumber = toolsBtn.Count; }

            // 插入更多按钮
            if (showMore)
            {
                // btnMore takes the last visible slot, and the button that held it moves to the
                // overflow. Example: 13 buttons and 7 slots leave 6 buttons plus btnMore visible
                // and 7 in the overflow.
                toolsBtn.Insert(showNumber - 1, btnMore);
            }

            // 重新计算间隔
            xSpace = (nfloat)(int)(viewWidth / showNumber);
            // Spacing and start are truncated to whole points, and the first button's width stands
            // for all of them. Example: width 540 and 8 slots give xSpace 67 and a row of 536,
            // which leaves 2 points on the left. With a 30-point button, half the spare slot width
            // adds (67 - 30) / 2 = 18.5, so x = int(20.5) = 20.
            x = (nfloat)(int)(((viewWidth) - xSpace * showNumber) / 2 + (xSpace - toolsBtn[0].Frame.Width) / 2);

            var pwidth = lineTools.Frame.Width;

            // 计算x偏移
            if (toolsBtn.Any(aa => aa.Equals(btnSOSText)))
            {
                // When the drawing tools are shown, every button shifts right by half the width of
                // lineTools, to make room for the separator drawn after btnSOSText.
                x += pwidth / 2;
            }

            // Only the first showNumber entries go into the toolbar. Each is centered in its own
            // slot at the shared y and made visible.
            for (int i = 0; i < showNumber; i++)
            {
                var btn = toolsBtn[i];
                viewTools.AddSubViewEx(btn);
                btn.Hidden = false;
                btn.SetFrameOrigin(new CGPoint(x, y).ToInt());
                btn.NeedsDisplay = true;

                if (btn.Equals(btnSOSText))
                {
                    viewTools.AddSubViewEx(lineTools);
                    // The separator's x is the right edge of the text button's slot, (i + 1) *
                    // xSpace, plus half the separator's width. Its y centers it vertically in the
                    // toolbar.
                    lineTools.SetFrameOrigin(new CGPoint((i + 1) * xSpace + pwidth / 2, (toolheight - lineTools.Frame.Height) / 2).ToInt());
                }

                // 截图、录制的跟随按钮
                NSButton botherBtn = null;
                if (btn.Equals(btnScreenshot))
                {
                    botherBtn = btnScreenshotMore;
                }
                else if (btn.Equals(btnRecord))
                {
                    botherBtn = btnRecordMore;
                }

                if (botherBtn != null)
                {
                    viewTools.AddSubViewEx(botherBtn);
                    // The screenshot and record companion buttons overlap the right edge of their
                    // main button by 2 points and are centered vertically in the toolbar. They
                    // don't take a slot of their own.
                    botherBtn.SetFrameOrigin(new CGPoint(btn.Frame.Right - 2, ((toolheight - botherBtn.Frame.Height) / 2)).ToInt());
                }

                x += xSpace;
            }

            if (showMore)
            {
                viewToolsMore.ClearSubView();

                // length counts the overflow entries. Because btnMore was inserted, toolsBtn.Count
                // is one more than the list getToolsButtons returned.
                var length = toolsBtn.Count - showNumber;

                viewWidth = viewToolsMore.Frame.Width;
                x = (viewToolsMore.Frame.Width - btnIme.Frame.Width) / 2;
                y = 18;
                // The panel height allows an 18-point gap above each button and one below the
                // last, using btnIme's height for every button. Example: 7 buttons 30 points high
                // give 8 * 18 + 7 * 30 = 354. The x also centers btnIme's width in the panel.
                viewToolsMore.SetFrameSize(new CGSize(viewWidth, (length + 1) * (y) + length * btnIme.Frame.Height));

                // 重新设置popover大小
                if (_popoverMore != null)
                {
                    // The old popover was built for the previous panel size, so it is disposed and
                    // the field is cleared.
                    _popoverMore.DisposeEx();
                    _popoverMore = null;
                }

                for (int j = showNumber; j < toolsBtn.Count; j++)
                {
                    var btn = toolsBtn[j];

                    viewToolsMore.AddSubViewEx(btn);

                    btn.SetFrameOrigin(new CGPoint(x, y).ToInt());

                    // 截图、录制的跟随按钮
                    NSButton botherBtn = null;
                    if (btn.Equals(btnScreenshot))
                    {
                        botherBtn = btnScreenshotMore;
                    }
                    else if (btn.Equals(btnRecord))
                    {
                        botherBtn = btnRecordMore;
                    }


                    if (botherBtn != null)
                    {
                        viewToolsMore.AddSubViewEx(botherBtn);
                        botherBtn.SetFrameOrigin(new CGPoint(btn.Frame.Right - 2, btn.Frame.Y + (btn.Frame.Height - botherBtn.Frame.Height) / 2).ToInt());
                    }

                    // Buttons stack downward from y 18 using each button's own height. The stack
                    // fills the panel exactly only when every height equals btnIme's.
                    y = y + btn.Frame.Height + 18;
                }
            }

            // While recording, btnMore animates if the record button ended up in the overflow
            // panel, so the running recording stays visible. Otherwise btnMore gets its normal
            // image.
            if (_videoRecoder != null && btnRecord.Superview != null)
            {
                if (btnRecord.Superview.Equals(viewToolsMore))
                {
                    btnMore.ToObject<tbAnimatedButton>().StartAnimate(1);
                }
                else
                {
                    setbtnMoreNormalImage();
                }
            }

            // 监控划过高亮包含工具栏的按钮
            foreach (NSView item in viewTools.Subviews)
            {
                // The buttons have just moved, so each special button checks again whether the
                // cursor is over it and updates its hover highlight.
                if (item.IsEqualOrSubclassOf<tbSpecialButton>())
                {
                    (item as tbSpecialButton).CheckMouseIsRect();
                }
            }
        }

        void hideviewOperateTip(string fromModule = "")
        {
            viewOperateTip.RemoveFromSuperview();
        }

        /// <summary>
        /// Reports one VDS step as a JSON event to the data collector. Every step except RecvImage
        /// is also written to the streaming log.
        /// </summary>
        void sendVDSStat(MCSErrorEnum errorCode)
        {
            try
            {
                // account_id is empty when the socket is invalid. is_remote is "1" only for a Wan
                // device, status is "1" only for RecvImage, and event_time is the current Unix
                // time in seconds.
                var obj = new JObject(
                new JProperty("account_id", _socket.Invalid() ? "" : _socket.User.AccountId),
                new JProperty("local_ip", Common.GetIPAddress()),
                new JProperty("device_type", AirHelper.Device_Type),
                new JProperty("step_code", (int)errorCode),
                new JProperty("err_desc", errorCode.ToString()),
                new JProperty("pc_os_version", Common.GetMacOSVersion()),
                new JProperty("pc_app_version", Common.GetSoftVersion()),
                new JProperty("is_remote", Device.Status == AirDeviceStatus.Wan ? "1" : "0"),
                new JProperty("unique_id", AirSocket.Shares.UniqueID),
                // phone info
                new JProperty("phone_model", Device.Model),
                new JProperty("phone_device_id", Device.DeviceID),
                new JProperty("phone_os_version", Device.SDKApiLevel),
                new JProperty("phone_app_version", Device.AppVersion),
                new JProperty("event_time", DateTimeHelper.CurrentUnixSeconds),
                new JProperty("status", errorCode == MCSErrorEnum.RecvImage ? "1" : "0")
                );

                int action_type = Device?.AirMirror.TotalFrame > 0 ? 3 : 0;// 这里默认都是客户端手动写的，判断如果有接收过图像就认定为中途终止，其余为开启失败
                // RecvImage goes only to the collector event, not to the streaming log.
                if (errorCode != MCSErrorEnum.RecvImage)
                {
                    Device.AirMirror.SendStreamingLog(action_type, (int)errorCode, errorCode.ToString());
                }

                // The payload is serialized without indentation and queued through AddTask
                // together with the collector's screenshot sender.
                AirDataCollector.Instance.AddTask(AirDataCollector.Instance.SendAirMirrorScreenshot, obj.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                // Any exception while building or queueing the stat is logged as a warning and
                // swallowed, so it does not reach the caller.
                Log.Warning(ex, "setAirMirrorScreenshotStat");
            }
        }

        /// <summary>
        /// Uses the same payload, action_type rule and streaming-log skip as sendVDSStat; only the
        /// collector task differs.
        /// </summary>
        void sendCameraStat(MCSErrorEnum errorCode)
        {
            try
            {
                var obj = new JObject(
                new JProperty("account_id", _socket.Invalid() ? "" : _socket.User.AccountId),
                new JProperty("local_ip", Common.GetIPAddress()),
                new JProperty("device_type", AirHelper.Device_Type),
                new JProperty("step_code", (int)errorCode),
                new JProperty("err_desc", errorCode.ToString()),
                new JProperty("pc_os_version", Common.GetMacOSVersion()),
                new JProperty("pc_app_version", Common.GetSoftVersion()),
                new JProperty("is_remote", Device.Status == AirDeviceStatus.Wan ? "1" : "0"),
                new JProperty("unique_id", AirSocket.Shares.UniqueID),
                // phone info
                new JProperty("phone_model", Device.Model),
                new JProperty("phone_device_id", Device.DeviceID),
                new JProperty("phone_os_version", Device.SDKApiLevel),
                new JProperty("phone_app_version", Device.AppVersion),
                new JProperty("event_time", DateTimeHelper.CurrentUnixSeconds),
                new JProperty("status", errorCode == MCSErrorEnum.RecvImage ? "1" : "0")
                );

                // 3 when frames have already been received, 0 otherwise, the same as in
                // sendVDSStat.
                int action_type = Device?.AirMirror.TotalFrame > 0 ? 3 : 0;
                if (errorCode != MCSErrorEnum.RecvImage)
                {
                    Device.AirMirror.SendStreamingLog(action_type, (int)errorCode, errorCode.ToString());
                }

                AirDataCollector.Instance.AddTask(AirDataCollector.Instance.SendAirMirrorCamera, obj.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "setAirMirrorScreenshotStat");
            }
        }

        // 设置mirror窗口大小
        void setWindowFrame(CGRect rect, bool resize = false, string fromModule = "")
        {
            // Without a view there is nothing to size, so the method returns before it sets
            // _doResizeWindowFrame.
            if (View == null)
            {
                return;
            }

            try
            {
                // The rectangle is rounded first so the window and the view get whole-point
                // frames.
                rect = rect.ToInt();

                // 允许窗口有偏差
                _doResizeWindowFrame = true;

                // Inline, only the view moves inside its parent. Otherwise the hosting window
                // itself is moved and sized.
                if (IsInline)
                {
                    if (View.Superview != null)
                    {
                        CGRect rtbound = CGRect.Empty;
                        var parentWidth = View.Superview.Frame.Width;
                        var parentHeigth = View.Superview.Frame.Height;
                        nfloat offsetX = 0;
                        nfloat offsetY = 0;
                        var width = rect.Size.Width;
                        var height = rect.Size.Height;

                        // Without resize, the view is centered on each axis where its parent is
                        // larger; with resize it is pinned at the origin. Example: a parent of
                        // 800x600 and a rect of 400x300 give an origin of (200, 150).
                        if (!resize && parentWidth > width)
                        {
                            offsetX = (parentWidth - width) / 2;
                        }
                        if (!resize && parentHeigth > height)
                        {
                            offsetY = (parentHeigth - height) / 2;
                        }
                        rtbound = new CGRect(new CGPoint(offsetX, offsetY), new CGSize(width, height)).ToInt();
                        View.Frame = rtbound.ToInt();
                    }
                }
                else
                {
                    if (View.Window != null)
                    {
                        // 处理视图移动出屏幕
                        if (!_isFullScreen && View.Window != null)
                        {
                            var screen = View.Window.Screen;
                            if (screen != null)
                            {
                                var visibleFrame = screen.VisibleFrame;

                                // An empty origin means no position was given. The window then
                                // keeps its current origin if it has one, and is otherwise
                                // centered in the screen's visible frame.
                                if (rect.Location == CGPoint.Empty)
                                {
                                    if (IsInline == false && View.Window != null)
                                    {
                                        // 点击ws按钮重新打开平行窗口，调整window.frame的X使得窗口和在独立窗口状态下的一致
                                        if (View.Window.Frame.Location != CGPoint.Empty)
                                            rect.Location = View.Window.Frame.Location;
                                        else
                                            rect.Location = new CGPoint((visibleFrame.Width - rect.Width) / 2, (visibleFrame.Height - rect.Height) / 2).ToInt();
                                    }
                                    else
                                        rect.Location = new CGPoint((visibleFrame.Width - rect.Width) / 2, (visibleFrame.Height - rect.Height) / 2).ToInt();
                                }
                                // 如果窗口超出侧边，把窗口放入边界
                                if (rect.Right > visibleFrame.Right)
                                {
                                    // Only the horizontal edges are clamped. Example: with a
                                    // visible frame from 0 to 1440, a 400-wide rect at x 1200 ends
                                    // at 1600, so x becomes 1040.
                                    rect.X = visibleFrame.Right - rect.Width;
                                }
                                else if (rect.Left < visibleFrame.Left)
                                {
                                    rect.X = visibleFrame.Left;
                                }
                            }
                        }
                        // The frame is applied without redraw or animation. Setting MinSize and
                        // MaxSize to the same size stops the user from resizing the window by
                        // hand.
                        View.Window.SetFrame(rect, false, false);
                        View.Window.MinSize = rect.Size;
                        View.Window.MaxSize = rect.Size;

                        // Outside full screen the content view is _titleHeight shorter than the
                        // window, leaving room for the title area.
                        View.Frame = new CGRect(CGPoint.Empty, new CGSize(rect.Width, rect.Height - (_isFullScreen ? 0 : _titleHeight)));
                    }
                }


                if (resize)
                {
                    // ResizeView is raised only for resize calls, after the new frame is in place.
                    ResizeView?.Invoke(this, EventArgs.Empty);
                }

                // Ends the programmatic resize that began above.
                _doResizeWindowFrame = false;

                // 同时修改红点位置
                imgRedPoint.SetFrameOrigin(new CGPoint(viewTitle.Frame.Width / 2 - 40, imgRedPoint.Frame.Y).ToInt());

            }
            catch (Exception e)
            {
                Log.Warning(e, "AirMirrorViewController.setWindowFrame");
            }
        }

        void closeQualityWindow()
        {
            // Scans the application's windows and closes the first one whose controller is
            // AirMirrorQualityController or a subclass of it. The break stops the scan after that
            // one.
            foreach (NSWindow item in NSApplication.SharedApplication.Windows)
            {
                if (item.WindowController != null && item.WindowController.IsEqualOrSubclassOf<AirMirrorQualityController>())
                {
                    item.Close();
                    break;
                }
            }
        }

        void sendFailStat(AirMirrorError error)
        {
            // Each error maps to at most one stat call. Mode-dependent cases try camera first,
            // then VDS, then sendVncStat. The exceptions are WebSocketCreateFail and
            // CantRecvHeadbeat, which try VDS first, then VNC, and fall back to the camera sender.
            // The cases listed last, and any value not listed, send nothing.
            switch (error)
            {
                // The add-on, root, service and URL errors always use sendVncStat, whatever the
                // mode.
                case AirMirrorError.Addon_Uninstall:
                    sendVncStat(MCSErrorEnum.Addon_Uninstall);
                    break;
                case AirMirrorError.Addon_UnPermission:
                    sendVncStat(MCSErrorEnum.Addon_UnPermission);
                    break;
                case AirMirrorError.UsebyOtherClient:
                    if (isCameraMode) { sendCameraStat(MCSErrorEnum.ServiceExists); }
                    else if (isVdsMode) { sendVDSStat(MCSErrorEnum.ServiceExists); }
                    else sendVncStat(MCSErrorEnum.ServiceExists);
                    break;
                // A locked screen is reported as a VDS stat only in VDS mode; every other mode,
                // camera included, uses sendVncStat.
                case AirMirrorError.VDSScreenLocked:
                    if (isVdsMode) { sendVDSStat(MCSErrorEnum.ScreenLocked); }
                    else sendVncStat(MCSErrorEnum.ScreenLocked);
                    break;
                case AirMirrorError.NotRoot:
                    sendVncStat(MCSErrorEnum.GetRootNoRoot);
                    break;
                case AirMirrorError.StartAirMirrorTimeoutToNoRoot:
                    sendVncStat(MCSErrorEnum.InitTimeoutButLinked);
                    break;
                case AirMirrorError.CannotStartNotRoot:
                    sendVncStat(MCSErrorEnum.StartWithoutNoRootAirMirrorFail);
                    break;
                case AirMirrorError.StartFailure:
                    sendVncStat(MCSErrorEnum.StartServiceFail);
                    break;

                case AirMirrorError.CantKillService:
                    sendVncStat(MCSErrorEnum.KillAirMirrorFail);
                    break;

                // Camera-specific errors always go to the camera sender, whatever the mode.
                case AirMirrorError.CameraUnPermission:
                    sendCameraStat(MCSErrorEnum.UnPermission);
                    break;
                case AirMirrorError.CameraOpenFail:
                    sendCameraStat(MCSErrorEnum.CameraFail);
                    break;
                case AirMirrorError.CameraDestroyed:
                    sendCameraStat(MCSErrorEnum.CameraDestroyed);
                    break;
                case AirMirrorError.ImageError:
                    if (isCameraMode) { sendCameraStat(MCSErrorEnum.DisplayImageError); }
                    else if (isVdsMode) { sendVDSStat(MCSErrorEnum.DisplayImageError); }
                    else sendVncStat(MCSErrorEnum.DisplayImageError);
                    break;
                case AirMirrorError.RecvImageBreak:
                case AirMirrorError.SocketError:
                    if (isCameraMode) { sendCameraStat(MCSErrorEnum.WebSocketError); }
                    else if (isVdsMode) { sendVDSStat(MCSErrorEnum.WebSocketError); }
                    else sendVncStat(MCSErrorEnum.WebSocketError);
                    break;

                // Four connection errors share the single LinkDeviceFail step.
                case AirMirrorError.ConnectFail:
                case AirMirrorError.ConnectFailBySelf:
                case AirMirrorError.ForwardServiceFail:
                case AirMirrorError.LinkDeviceFail:
                    if (isCameraMode) { sendCameraStat(MCSErrorEnum.LinkDeviceFail); }
                    else if (isVdsMode) { sendVDSStat(MCSErrorEnum.LinkDeviceFail); }
                    else sendVncStat(MCSErrorEnum.LinkDeviceFail);
                    break;
                case AirMirrorError.WebSocketCreateFail:
                    if (isVdsMode) { sendVDSStat(MCSErrorEnum.WebsocketConnectFailed); }
                    else if (isVncMode) { sendVncStat(MCSErrorEnum.WebsocketConnectFailed); }
                    else sendCameraStat(MCSErrorEnum.WebsocketConnectFailed);
                    break;
                case AirMirrorError.InitTimeoutButUnlinked:
                    sendVncStat(MCSErrorEnum.InitTimeoutButUnlinked);
                    break;

                case AirMirrorError.GetUrlFailed:
                    sendVncStat(MCSErrorEnum.GetUrlFailed);
                    break;
                case AirMirrorError.Unsupported:
                    sendVncStat(MCSErrorEnum.Unsupported);
                    break;
                case AirMirrorError.VersionUnsupport:
                    sendVncStat(MCSErrorEnum.VersionUnsupport);
                    break;
                case AirMirrorError.CantRecvHeadbeat:
                    if (isVdsMode) { sendVDSStat(MCSErrorEnum.CantRecvHeadbeat); }
                    else if (isVncMode) { sendVncStat(MCSErrorEnum.CantRecvHeadbeat); }
                    else sendCameraStat(MCSErrorEnum.CantRecvHeadbeat);
                    break;
                case AirMirrorError.CantRecvImage:
                    if (isVdsMode) { sendVDSStat(MCSErrorEnum.CantRecvImage); }
                    else if (isCameraMode) { sendCameraStat(MCSErrorEnum.CantRecvImage); }
                    else sendVncStat(MCSErrorEnum.CantRecvImage);
                    break;


                case AirMirrorError.WillSupportAddon:
                case AirMirrorError.RootBreak:
                case AirMirrorError.RootNoAllow:
                case AirMirrorError.StartTimeout:
                case AirMirrorError.ConnectBreak:
                case AirMirrorError.DataflowOvertop:
                case AirMirrorError.NotRootCancel:
                case AirMirrorError.StartServerFromADBFailure:
                case AirMirrorError.CameraFirstUse:
                case AirMirrorError.CreatePipeFail:
                case AirMirrorError.MaxUseAirMirrorCount:
                case AirMirrorError.MoreThanMaxConnect:
                case AirMirrorError.RS_ScreenIsntReady:
                case AirMirrorError.RS_ScreenIsStop:
                case AirMirrorError.RS_ConnectTimeout:
                case AirMirrorError.RS_ConnectFail:
                case AirMirrorError.RS_ConnectTakeup:
                case AirMirrorError.RS_ConnectRefused:
                case AirMirrorError.RS_CantRecvImage:
                    // 不发送统计
                    break;
            }
        }

        void closeAlert()
        {
            // Each open sheet is ended through AppDelegate.Share and its field is then cleared, so
            // a second call does nothing. The three sheets are checked independently.
            if (_alert != null)
            {
                AppDelegate.Share.EndSheet(_alert.Alert.Window);
                _alert = null;
            }
            if (_alertController != null)
            {
                AppDelegate.Share.EndSheet(_alertController.Window);
                _alertController = null;
            }
            if (_savePanel != null)
            {
                AppDelegate.Share.EndSheet(_savePanel);
                _savePanel = null;
            }
        }
    }
}
