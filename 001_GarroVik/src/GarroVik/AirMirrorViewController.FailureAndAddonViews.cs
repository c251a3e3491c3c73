/*
 * Shows the mirror window's failure page and its add-on (plugin, phone and Mac upgrade) status
 * page. setViewFail is the entry point for a failure. It moves to the main thread and marks the
 * device's mirror status as failed. It closes the mirror session only while no error has been
 * recorded yet, and it skips a redraw when the failure page is already up in the same window.
 * showViewFail then maps the error, and any voice message type, to a tip text, an icon and up to
 * three button actions, and lays them out top to bottom. showAddonError builds one status row per
 * problem in viewAddon on the first call, keyed by view identifier, and on later calls marks rows
 * as resolved. The fields _currError, _superWindow and _imgScreenshot carry state between these
 * calls.
 */
using System;
using System.Drawing;
using System.Net.WebSockets;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using MediaPlayer;
using Newtonsoft.Json.Serialization;
using ObjCRuntime;
using Serilog;
using Serilog.Context;
using SuperSocket.ClientEngine;
using WebSocket4Net;
using CoreMedia;
using CoreVideo;
using VideoToolbox;
using SeldeVia;

namespace GarroVik
{
	public partial class AirMirrorViewController : NSViewController
	{
        /// <summary>
        /// 显示错误view
        /// </summary>
        /// <param name="error"></param>
        /// <param name="fromModule"></param>
        /// <param name="msgType"></param>
        void showViewFail(AirMirrorError error, string fromModule, AirMsgType msgType = AirMsgType.Unknown)
        {
            // AppKit views may only be touched on the main thread, so a call from another thread
            // re-enters this method through InvokeOnMainThread and returns at once.
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() => showViewFail(error, fromModule, msgType));
                return;
            }

            Log.Information("showViewFail->{0},Device:{1},fromModule:{2}", error, Device?.Info, fromModule);

            //保存error和msgtype
            _currError = error;
            // setViewFail reads _currError back to decide two things: whether the mirror session
            // still needs closing, and whether a repeat failure may redraw this page.
            _currMsgType = msgType;
            
            // Screenshot transfer, recording and button state are torn down before the page
            // switches, so nothing from the running session keeps working behind the failure view.
            this.abortTransAirMirrorScreenshotThread();
            endRecording(false);
            resetButtons();

            viewTitle.Hidden = false;
            this.hideGuidTip("showViewFail");
            this.closeQualityWindow();
            this.closeAlert();

            // CurrentView is set before the content is filled in. setViewFail compares viewFail
            // with CurrentView to spot a repeat call.
            CurrentView = viewFail;

            // The background colour is applied only when SeldeVia.Common.IsLessMacOS10x08()
            // returns false.
            if (!SeldeVia.Common.IsLessMacOS10x08())
                setViewBackgroundColor(ThemeColor.BackgroundColor.CGColor);     

            // These are the defaults for any error the switch does not list: one Retry button
            // titled Common_Retry, the file_warn icon, left-aligned text and an empty tip.
            // secondType and notrootGuidType stay None, which keeps those two buttons hidden
            // further down.
            var firstType = AirMirrorButtonTag.Retry;
            var secondType = AirMirrorButtonTag.None;            
            var notrootGuidType = AirMirrorButtonTag.None;
            var tip = string.Empty;
            var imgName = "file_warn";
            var firstBtnTitle = "Common_Retry";
            var align = NSTextAlignment.Left;

            // Passes the device and the error's enum name to TDConnector.Shares.Collect before any
            // text is chosen, so every error shown here is collected, including those the switch
            // does not list.
            TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, AirModelKey.ShowAirMirrorError, error.ToString());

            // Each case overrides only the defaults it needs. Tips are localized here. Most button
            // titles stay as resource keys and are localized when they are assigned to the buttons
            // below.
            switch (error)
            {
                case AirMirrorError.Addon_Uninstall:
                    tip = "AirMirror_NotAccessibility_Text2".LocalString();
                    firstBtnTitle = "Common_Retry";
                    firstType = AirMirrorButtonTag.Retry;
                    secondType = AirMirrorButtonTag.UseNotRoot;
                    break;
                case AirMirrorError.Addon_UnPermission:
                    tip = "AirMirror_NotAccessibility_Text1".LocalString();
                    firstBtnTitle = "Common_Retry";
                    firstType = AirMirrorButtonTag.Retry;
                    secondType = AirMirrorButtonTag.UseNotRoot;
                    break;
                // The two screen-sharing waits share the ScreenIsntReady action and button text
                // and differ only in the tip. setViewFail also treats these two errors as
                // redrawable and does not close the session for them.
                case AirMirrorError.RS_ScreenIsntReady:
                    align = NSTextAlignment.Center;
                    tip = "SOS_Window_Invite_Text".LocalString();
                    imgName = "file_warn";
                    firstBtnTitle = "SOS_Window_Invite_Button_Text".LocalString();
                    firstType = AirMirrorButtonTag.ScreenIsntReady;
                    break;
                case AirMirrorError.RS_ScreenIsStop:
                    align = NSTextAlignment.Center;
                    tip = "SOS_Window_Invite_Again_Text".LocalString();
                    imgName = "file_warn";
                    firstBtnTitle = "SOS_Window_Invite_Button_Text".LocalString();
                    firstType = AirMirrorButtonTag.ScreenIsntReady;
                    break;
                // The tip depends on which of the two errors occurred and whether the account is
                // Premium. Every variant formats _socket.User.MaxUseAirMirrorCount into its text.
                // For example, MoreThanMaxConnect for a Premium user gives
                // AirMirror_UsebyOtherClient_Tip3 if not Premium, Tip2 if Premium.
                case AirMirrorError.MaxUseAirMirrorCount:
                case AirMirrorError.MoreThanMaxConnect:
                    if (error == AirMirrorError.MaxUseAirMirrorCount)
                    {
                        if (_socket.User.AccountType == AirAccountType.Premium)
                        {
                            tip = string.Format("AirMirror_UseMaxCount_Prompt".LocalString(), _socket.User.MaxUseAirMirrorCount);
                        }
                        else {
                            tip = string.Format("AirMirror_NormalUseMaxCount_Prompt".LocalString(), _socket.User.MaxUseAirMirrorCount);
                        }
                    }
                    else if (_socket.User.AccountType == AirAccountType.Premium)
                    {
                        tip = string.Format("AirMirror_UsebyOtherClient_Tip2".LocalString(), _socket.User.MaxUseAirMirrorCount);
                    }
                    else
                    {
                        tip = string.Format("AirMirror_UsebyOtherClient_Tip3".LocalString(), _socket.User.MaxUseAirMirrorCount);
                    }
                   
                    align = NSTextAlignment.Center;

                    // The buttons depend only on IsFree, with a null User counted as not free. A
                    // free user gets Upgrade first and OK second; anyone else gets a single OK
                    // button.
                    if (_socket.User?.IsFree??false)
                    {
                        firstType = AirMirrorButtonTag.Upgrade;
                        firstBtnTitle = "Transfer_Upgrade_Button";
                        secondType = AirMirrorButtonTag.OK;
                    }
                    else
                    {
                        firstType = AirMirrorButtonTag.OK;
                        firstBtnTitle = "Common_OK";
                    }
                    break;
                case AirMirrorError.UsebyOtherClient:
                    tip = "AirMirror_UsebyOtherClient_Tip".LocalString();
                    align = NSTextAlignment.Center;
                    firstType = AirMirrorButtonTag.OK;
                    firstBtnTitle = "Common_OK";
                    break;
                case AirMirrorError.VDSScreenLocked:
                    tip = "Remote_Fail_Screen_lock".LocalString();
                    align = NSTextAlignment.Center;
                    firstType = AirMirrorButtonTag.Retry;
                    firstBtnTitle = "Common_Retry";
                    break;
                case AirMirrorError.CreatePipeFail:
                    tip = "AirMirror_CreatePipeFail_Prompt".LocalString();
                    break;
                // First camera use swaps in the camera icon and an acknowledgement button carrying
                // the CameraFirstUse action.
                case AirMirrorError.CameraFirstUse:
                    align = NSTextAlignment.Center;
                    imgName = "ic_camera_tips";
                    tip = "AirMirror_Selector_First_Use_Camera_Prompt".LocalString();
                    firstBtnTitle = "Common_Known".LocalString();
                    firstType = AirMirrorButtonTag.CameraFirstUse;
                    break;
                // The default Retry button is kept, and a guide link with the ShowPermissionSet
                // action is added below the buttons.
                case AirMirrorError.CameraUnPermission:
                    align = NSTextAlignment.Center;
                    imgName = "icon_auth_storage";
                    tip = "AirMirror_View_CameraUnPermission_Title".LocalString();
                    notrootGuidType = AirMirrorButtonTag.ShowPermissionSet;
                    break;
                case AirMirrorError.CameraDestroyed:
                case AirMirrorError.CameraOpenFail:
                    align = NSTextAlignment.Center;
                    tip = "AirMirror_View_CameraOpenFail_Title".LocalString();
                    break;
                // Every VDS connection failure keeps the default Retry button. Only the text
                // differs: real VDS mode gets the screenshot-mode message, any other mode the
                // connection-break message.
                case AirMirrorError.VDSServiceStateNotCorrect:
                case AirMirrorError.VDSCantConnect:
                case AirMirrorError.VDSUnknow:
                case AirMirrorError.VDSException:
                case AirMirrorError.VDSCantRecvImage:
                    if (this.isRealVdsMode)
                    {
                        tip = "AirMirror_Screenshot_Mode_Fail".LocalString();
                    }
                    else
                    {
                        tip = "AirMirror_ConnectBreak".LocalString();
                    }
                    break;
                // A user cancel and an authorization timeout share centred text. setViewFail also
                // leaves the device status unchanged for these two errors.
                case AirMirrorError.VDSUserCancel:
                case AirMirrorError.VDSAuthTimeOut:
                    align = NSTextAlignment.Center;
                    if (this.isRealVdsMode)
                    {
                        tip = "AirMirror_Screenshot_NotAllow_Prompt".LocalString();
                    }
                    else
                    {
                        tip = "am_screen_permission_failed".LocalString();
                    }
                    break;
                // When Device.IsEQAndroid7x() is true, the user gets Retry plus a second
                // UseNotRoot button. Otherwise UseNotRoot becomes the only main button. Both paths
                // add a UseNotRoot guide link, titled Common_nonroot_setup_again below.
                case AirMirrorError.NotRoot:
                    if (Device.IsEQAndroid7x())
                    {
                        tip = "AirMirror_NotRoot_NewText2".LocalString();
                        firstBtnTitle = "Common_Retry";
                        firstType = AirMirrorButtonTag.Retry;
                        secondType = AirMirrorButtonTag.UseNotRoot;
                    }
                    else
                    {
                        tip = "AirMirror_NotRoot_NewText".LocalString();
                        firstType = AirMirrorButtonTag.UseNotRoot;
                        firstBtnTitle = "AirMirror_RootNotAllow_UseNotRoot";
                    }
                    notrootGuidType = AirMirrorButtonTag.UseNotRoot;
                    break;
                // These root failures keep Retry as the main button and offer UseNotRoot as the
                // second.
                case AirMirrorError.RootBreak:
                    tip = "AirMirror_RootBreak_NewText".LocalString();
                    secondType = AirMirrorButtonTag.UseNotRoot;
                    break;
                case AirMirrorError.RootNoAllow:
                    tip = "AirMirror_RootNotAllow_NewText".LocalString();
                    secondType = AirMirrorButtonTag.UseNotRoot;
                    break;
                case AirMirrorError.CantKillService:
                    tip = "AirMirror_CannotKill_NewText".LocalString();
                    secondType = AirMirrorButtonTag.UseNotRoot;
                    break;
                case AirMirrorError.StartTimeout:
                    tip = "AirMirror_Start_Timeout".LocalString();
                    break;
                case AirMirrorError.StartAirMirrorTimeoutToNoRoot:
                    tip = "AirMirror_Start_Timeout".LocalString();
                    secondType = AirMirrorButtonTag.UseNotRoot;
                    break;
                // All transport-level failures collapse into one message, chosen by
                // Device.IsRemoteSupport.
                case AirMirrorError.ConnectFail:
                case AirMirrorError.WebSocketCreateFail:
                case AirMirrorError.ForwardServiceFail:
                case AirMirrorError.GetUrlFailed:
                case AirMirrorError.VersionUnsupport:
                case AirMirrorError.ImageError:
                case AirMirrorError.SocketError:
                case AirMirrorError.LinkDeviceFail:
                case AirMirrorError.InitTimeoutButUnlinked:
                    if(Device.IsRemoteSupport)
                    {
                        tip = "Common_disconnect_title".LocalString();
                    }                        
                    else
                    {
                        tip = "AirMirror_ConnectFail".LocalString();
                    }
                    break;
                // Of the RS errors, only the timeout and the refusal switch to
                // pic_accessdenied.png. The rest keep file_warn.
                case AirMirrorError.RS_ConnectFail:
                    tip = "rs_common_rsnetworkissue_tips".LocalString();
                    break;
                case AirMirrorError.RS_ConnectTimeout:
                    imgName = "pic_accessdenied.png";
                    tip = "SOS_Connect_Timeout_Text".LocalString();
                    break;
                case AirMirrorError.RS_ConnectTakeup:
                    tip = "SOS_Connect_Takeup".LocalString();
                    break;
                case AirMirrorError.RS_ConnectRefused:
                    imgName = "pic_accessdenied.png";
                    tip = "SOS_Connect_Reject".LocalString();
                    break;
                case AirMirrorError.ConnectFailBySelf:
                    tip = "SOS_Window_NetworkDisconnect_Text".LocalString();
                    break;
                // closeMirrorWatch(false) runs before the text is chosen. The tip then follows a
                // priority chain. RecvImageBreak, or a screenshot already received, gives
                // AirMirror_Fail. Failing that, real VNC mode gives ConnectBreak plus a UseNotRoot
                // button. Failing that, VDS mode gives a text that depends on isRealVdsMode.
                // Otherwise the camera-open text is used. For example, CantRecvHeadbeat in real
                // VNC mode with imgScreenshotObj null shows ConnectBreak with two buttons.
                case AirMirrorError.CantRecvImage:
                case AirMirrorError.CantRecvHeadbeat:
                case AirMirrorError.RecvImageBreak:
                    this.closeMirrorWatch(false);
                    if (error == AirMirrorError.RecvImageBreak || imgScreenshotObj != null)
                    {
                        tip = "AirMirror_Fail".LocalString();
                    }
                    else if (this.isRealVncMode)
                    {
                        tip = "AirMirror_ConnectBreak".LocalString();
                        secondType = AirMirrorButtonTag.UseNotRoot;
                    }
                    else if (this.isVdsMode)
                    {
                        if (this.isRealVdsMode)
                        {
                            tip = "AirMirror_Screenshot_Mode_Fail".LocalString();                            
                        }
                        else {
                            tip = "AirMirror_ConnectBreak".LocalString();
                        }
                    }
                    else
                    {
                        tip = "AirMirror_View_CameraOpenFail_Title".LocalString();

                    }
                    imgName = "file_warn";
                    break;
                // In App Store mode the data-flow text is replaced by the generic failure text.
                // The DataFlowNotEnough second button is kept either way.
                case AirMirrorError.DataflowOvertop:
                    align = NSTextAlignment.Left;
                    tip = "AirMirror_Dataflow_Overtop".LocalString();
                    if (AirConfig.Share.IsAppStoreMode)
                    {
                        tip = "AirMirror_Fail".LocalString();
                    }
                    secondType = AirMirrorButtonTag.DataFlowNotEnough;
                    break;
                // Both not-root start failures make UseNotRoot the main action and add a ShowGuid
                // link below.
                case AirMirrorError.CannotStartNotRoot:
                    tip = "AirMirror_CannotStart_Text".LocalString();
                    firstBtnTitle = "AirMirror_NotRoot_Start";
                    firstType = AirMirrorButtonTag.UseNotRoot;
                    notrootGuidType = AirMirrorButtonTag.ShowGuid;
                    break;
                case AirMirrorError.NotRootCancel:
                    tip = "AirMirror_NotRoot_Cancel".LocalString();
                    align = NSTextAlignment.Center;
                    firstBtnTitle = "AirMirror_NotRoot_Start";
                    firstType = AirMirrorButtonTag.UseNotRoot;
                    notrootGuidType = AirMirrorButtonTag.ShowGuid;
                    break;
                // This error and Unsupported share one format string and differ only in the
                // version argument filled in, "5.0" here and "4.1" below.
                case AirMirrorError.VDSVersionNotSupport:
                    tip = String.Format("AirMirror_Device_Less_4_1".LocalString(),"5.0");
                    align = NSTextAlignment.Center;
                    firstType = AirMirrorButtonTag.OK;
                    firstBtnTitle = "Common_OK";
                    break;
                case AirMirrorError.StartServerFromADBFailure:
                    tip = "AirMirror_Unsupported_NewText".LocalString();
                    align = NSTextAlignment.Center;
                    firstType = AirMirrorButtonTag.OK;
                    firstBtnTitle = "Common_OK";
                    break;
                case AirMirrorError.Unsupported:
                    tip = String.Format("AirMirror_Device_Less_4_1".LocalString(),"4.1");
                    align = NSTextAlignment.Center;
                    firstType = AirMirrorButtonTag.OK;
                    firstBtnTitle = "Common_OK";
                    break;
            }

            // Any message type other than Unknown overrides the text chosen above, whatever the
            // error. It forces left alignment and a SwitchToSimple second button, and picks the
            // tip by VNC mode, then camera mode, then the rest.
            if (msgType != AirMsgType.Unknown)
            {
                secondType = AirMirrorButtonTag.SwitchToSimple;
                align = NSTextAlignment.Left;


                if (isVncMode)
                {
                    tip = "Common_Airmirror_voice_error_tip2".LocalString();
                }
                else if(isCameraMode)
                {
                    tip = $"{"Common_camera_start_failed_title".LocalString()}{"Common_Airmirror_voice_error_tip_2".LocalString()}\n{"Common_Airmirror_voice_error_tip_3".LocalString()}";
                }
                else
                {
                    tip = $"{"Common_Airmirror_voice_error_tip_1".LocalString()}{"Common_Airmirror_voice_error_tip_2".LocalString()}\n{"Common_Airmirror_voice_error_tip_3".LocalString()}";
                }
            }

            // The chosen tag is stored as the button's integer ActionCode. The first button is
            // always shown; only its tag and title vary.
            btnFirst.ToObject<tbHanderButton>().ActionCode = (int)firstType;
            btnFirst.Title = firstBtnTitle.LocalString();

            // Maps the second button's tag to a title key. Upgrade and DataFlowNotEnough share the
            // upgrade title, and any other tag leaves the title empty.
            if (secondType != AirMirrorButtonTag.None)
            {
                string title = "";
                btnSecond.ToObject<tbHanderButton>().ActionCode = (int)secondType;
                switch (secondType)
                {
                    case AirMirrorButtonTag.UseNotRoot:
                        title = "AirMirror_RootNotAllow_UseNotRoot";
                        break;
                    case AirMirrorButtonTag.SwitchToSimple:
                        title = "Common_SwitchToSimple_Button";
                        break;
                    case AirMirrorButtonTag.Upgrade:
                    case AirMirrorButtonTag.DataFlowNotEnough:
                        title = "Transfer_Upgrade_Button";
                        break;
                    case AirMirrorButtonTag.OK:
                        title = "Common_OK";
                        break;
                }
                btnSecond.Title = title.LocalString();
            }

            // ShowGuid and ShowPermissionSet share one title. SizeToFit sizes the link to its new
            // title before the overflow check further down.
            if (notrootGuidType != AirMirrorButtonTag.None)
            {
                string title = "";
                btnNotRootGuid.ToObject<tbFlatButton>().ActionCode = (int)notrootGuidType;
                switch (notrootGuidType)
                {
                    case AirMirrorButtonTag.ShowGuid:
                        title = "AirMirror_NotRoot_ShowGuid";
                        break;
                    case AirMirrorButtonTag.UseNotRoot:
                        title = "Common_nonroot_setup_again";
                        break;
                    case AirMirrorButtonTag.ShowPermissionSet:
                        title = "AirMirror_NotRoot_ShowGuid";
                        break;
                }
                btnNotRootGuid.Title = title.LocalString();
                btnNotRootGuid.SizeToFit();
            }
            // Visibility is set before the width measurement, because getMaxButtonTitleWidth
            // ignores hidden buttons. A hidden second button therefore never widens the first.
            btnNotRootGuid.Hidden = notrootGuidType == AirMirrorButtonTag.None;
            btnSecond.Hidden = secondType == AirMirrorButtonTag.None;

            var firstBtnSize = btnFirst.Frame.Size;
            // The width is the widest visible title plus 60, at least 160 and at most btnFirst's
            // current width. For example, titles of 80 and 120 give 180, and a single 50-wide
            // title gives 110, raised to 160. With btnFirst at 150 wide, either result is capped
            // to 150.
            var maxButtonTitleWidth = getMaxButtonTitleWidth(new NSButton[]{ btnFirst,btnSecond }) + 60;
            if (maxButtonTitleWidth < 160)
                maxButtonTitleWidth = 160;
            if(maxButtonTitleWidth > btnFirst.Frame.Width)
            {
                maxButtonTitleWidth = btnFirst.Frame.Width;
            }
            setButtonStyle(btnFirst, maxButtonTitleWidth);
            // Both buttons receive the same width value. The second call passes two extra
            // arguments.
            setButtonStyle(btnSecond, maxButtonTitleWidth,"", true);
            // Alignment is set on the cell and again through SetAttribute, so the measurement
            // below uses the same alignment as the drawn text.
            lblFailTip.Cell.Alignment = align;
            lblFailTip.SetAttribute(text: tip, textColor: ThemeColor.TabItemTextColor, textFont: ThemeFont.SystemFontRegular, lineBreakMode: NSLineBreakMode.ByWordWrapping, lineSpacing: 4, textAlignment: align, paragraphSpacing: 4);
            // The icon is loaded before layout because imageSize below is read from this image.
            imgFailIcon.Image = ResourcesHelper.GetImage(imgName);
            var parentding = View.Frame;
            var imageSize = imgFailIcon.Image.Size;
            var imageViewSize = imgFailIcon.Frame.Size;

            //按钮间距
            nfloat sencocdButtomMarginTop = 6;
            //图片和提示文本的竖直间距
            nfloat firstButtomMarginTop = 34;
            //偏移量
            var offset = (imageViewSize.Height - imageSize.Height) / 2;

            // offset is half the gap between the image view and the image it holds. For example, a
            // 120-high view showing a 100-high image gives 10.
            nfloat x = 0,y;
            y = imgFailIcon.Frame.Y;
            nfloat reloadButtonY = btnNotRootGuid.Frame.Bottom;

            // labelWidth is only the height of the measuring rectangle, so the text is measured at
            // labelWidth1 wide against a 300-point height.
            nfloat labelWidth = 300;

            // The label spans its superview's width minus 20. A 400-wide superview gives 380.
            var labelWidth1 = lblFailTip.Superview.Frame.Width - 20;

            var textSize = lblFailTip.Cell.CellSizeForBounds(new CGRect(0, 0, labelWidth1, labelWidth));

            // This centres the label horizontally within View. With View and the superview both
            // 400 wide, x is 10.
            x = (parentding.Width - labelWidth1) / 2f;

            // The label's top edge sits (34 - offset) below the image frame's Y. With offset 10
            // that is 24 points.
            y = imgFailIcon.Frame.Y - (firstButtomMarginTop - offset);

            // The origin is moved down by the measured height so the label grows downward from y.
            // ToInt rounds the frame to whole points.
            lblFailTip.Frame = new CGRect(new CGPoint(x, y - textSize.Height), new CGSize(labelWidth1, textSize.Height)).ToInt();

            x = (parentding.Width - btnFirst.Frame.Width) / 2f;

            // The first button sits half the image gap (17 points) below the label and is centred
            // on its own width.
            y = lblFailTip.Frame.Y - btnFirst.Frame.Height - (firstButtomMarginTop / 2);

            btnFirst.SetFrameOrigin(new CGPoint(x, y).ToInt());

            // The second button reuses the first button's x, sits 6 points lower, and is
            // positioned even when hidden.
            y = btnFirst.Frame.Y - btnSecond.Frame.Height - sencocdButtomMarginTop;
            btnSecond.SetFrameOrigin(new CGPoint(x, y).ToInt());

            // A guide link wider than its superview is narrowed to the superview width minus 30.
            // Its height is doubled plus 6, so a 20-high link becomes 46, leaving room for a
            // wrapped second line.
            if((btnNotRootGuid.Frame.Width > btnNotRootGuid.Superview.Frame.Width))
            {
                btnNotRootGuid.SetFrameSize(new CGSize(btnNotRootGuid.Superview.Frame.Width - 30, btnNotRootGuid.Frame.Height * 2 + 6));
            }
            // The guide link sits 22 points below the lowest visible button: the second button
            // when secondType is set, otherwise the first.
            y = (secondType == AirMirrorButtonTag.None ? btnFirst.Frame.Y : btnSecond.Frame.Y) - btnNotRootGuid.Frame.Height - 22;
            x = (parentding.Width - btnNotRootGuid.Frame.Width) / 2f;
            btnNotRootGuid.SetFrameOrigin(new CGPoint(x, y).ToInt());
        }

        /// <summary>
        /// Returns the widest attributed title among the buttons that are not hidden, or 0 when all
        /// are hidden. A result of 0 still becomes 160 in showViewFail.
        /// </summary>
        private nfloat getMaxButtonTitleWidth(NSButton[] buttons)
        {
            nfloat maxWidth = 0;
            foreach(var btn in buttons)
            {
                if (!btn.Hidden)
                {
                    if (btn.AttributedTitle.Size.Width > maxWidth)
                    {
                        maxWidth = btn.AttributedTitle.Size.Width;
                    }
                }
            }
            return maxWidth;
        }

        /// <summary>
        /// Handles a reported failure and returns early while the controller is closing
        /// (_isWhenClose). It ends full screen, sets the failed status and closes the session at
        /// most once per recorded error. It then shows the failure page unless it is already up,
        /// and resets display and rotation state.
        /// </summary>
        void setViewFail(AirMirrorError error, string fromModule = "", string errorPrompt = "", bool closeConnect = true, int errorCode = 0, AirMsgType msgType = AirMsgType.Unknown, bool forcedStop = false)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() => setViewFail(error, fromModule, errorPrompt, closeConnect, errorCode, msgType, forcedStop));
                return;
            }

            if (this._isWhenClose)
                return;

            Log.Information("setViewFail = {0}, fromModule = {1}, Name = {2}, msgType = {3}, RunTimestamp = {4}, DisplayMode = {5}, Addon_StatusIsOn = {6}", error, fromModule, Device.Info, msgType, Device.AirMirror.RunTimestamp, Device.AirMirror.DisplayMode, Device.AirMirror.Addon_StatusIsOn);

            // Full screen is left first so the failure page is laid out in the window's normal
            // frame.
            if (_isFullScreen)
                View.Window.ToggleFullScreen(this); //退出全屏模式

            // 以下错误不置为失败状态，其他错误该置为失败状态
            if (error != AirMirrorError.VDSUserCancel && error != AirMirrorError.VDSAuthTimeOut)
            {
                _startScreensharing = false;
                Device.AirMirror.Status = AirMirrorStatusEnum.Fail;
            }

            // Only the first failure after _currError holds Unknow closes the session.
            // showViewFail then records the error, so later failures just update the page. The two
            // RS screen waits never close here.
            if (_currError == AirMirrorError.Unknow)
            {
                if (error != AirMirrorError.RS_ScreenIsntReady && error != AirMirrorError.RS_ScreenIsStop)
                {
                    //当关闭投屏时，把收声筒的状态置off
                    AirConfig.Share.MicrophoneState.Set(Device.DeviceID, false);

                    // The error's name and its integer value are passed to Close together with the
                    // caller's closeConnect and forcedStop flags. The failure statistic is sent
                    // right after.
                    Device.AirMirror.Close(error.ToString(), closeConnect, true, (int)error, forcedStop: forcedStop);
                    sendFailStat(error);
                }
            }

            // A repeat call returns here when the failure page is current and still in the window
            // recorded last time. The resets below are then skipped too. The RS screen-wait errors
            // are exempt, so their page can be redrawn.
            if (viewFail.IsEqual(CurrentView) && null != _superWindow && _superWindow.IsEqual(viewFail.Window) && _currError != AirMirrorError.RS_ScreenIsntReady && _currError != AirMirrorError.RS_ScreenIsStop)
                return;

            // The window is recorded as viewFail's own window, falling back to View.Window when
            // viewFail is not yet in one. This is the value the guard above compares against.
            _superWindow = viewFail.Window ??View.Window;

            // errorPrompt is passed in the fromModule position, where showViewFail only writes it
            // to the log.
            showViewFail(error, errorPrompt, msgType);

            // These runs only after the page is shown. They stop the VDS authorization timer and
            // clear the display rectangle, the received-image flag, the three rotation states and
            // the screenshot object, so the next session starts from Normal rotation.
            this.stopWaitVDSAuthTimer();
            //重置一下参数
            _rtDisplay = CGRect.Empty;
            _hasRecvImage = false;
            _currentRotation = ScreenRotationEnum.Normal;
            _screenRotation = ScreenRotationEnum.Normal;
            _manualRotation = ScreenRotationEnum.Normal;
            this.imgScreenshotObj = null;
        }

        /// <summary>
        /// Releases the current screenshot through DisposeEx and clears the field. A second call
        /// does nothing because the field is null.
        /// </summary>
        void imgScreenshotDispose()
        {
            if (_imgScreenshot != null)
            {
                _imgScreenshot.DisposeEx();
                _imgScreenshot = null;
            }
        }

        /// <summary>
        /// Wraps _imgScreenshot. Assigning a value disposes any previous image inside an
        /// autorelease pool before storing the new one, so only one image stays held at a time.
        /// </summary>
        NSImage imgScreenshotObject
        {
            get
            {
                return _imgScreenshot;
            }
            set
            {
                if (_imgScreenshot != null)
                {
                    using (var arp = new NSAutoreleasePool())
                    {
                        _imgScreenshot.Dispose();
                        _imgScreenshot = null;
                    }
                }
                _imgScreenshot = value;
            }
        }

        #region 插件授权

        //根据result情况显示错误界面
        void showAddonError(InstallPluginResult result,bool isFirst)
        {
            // BeginInvokeOnMainThread queues the call and returns without waiting, unlike the
            // synchronous hop used by the failure methods.
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => showAddonError(result, isFirst));
                return;
            }

            CurrentView = viewAddon;

            // A Mac upgrade result triggers the update check before any layout.
            if (result.MACUpgrade)
            {
                AirHelper.CheckSoftUpdate(false, null, true);
            }

            // On the first call the tip label is measured and placed, and one status row is added
            // for each problem found. Later calls only update existing rows.
            if (isFirst)
            {
                nfloat y=0;
                y = imgAddon.Frame.Y - 10;
                // The text height is measured at the label's width minus 5, with at most 200
                // points. Lines beyond that are truncated.
                var textSize = lblAddonTip.AttributedStringValue.BoundingRectWithSize(
                               new CGSize(lblAddonTip.Frame.Width - 5, 200),(NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.TruncatesLastVisibleLine)

                                                                              ); //计算文本显示应有的高度
                lblAddonTip.SetFrameSize(new CGSize(lblAddonTip.Frame.Width,textSize.Height).ToInt());
                lblAddonTip.SetFrameOrigin(new CGPoint(30, imgAddon.Frame.Y-textSize.Height-30));
                lblAddonTip.Alignment = NSTextAlignment.Left;
                y = lblAddonTip.Frame.Y - 8;

                // Rows start 8 points under the tip label, inset 35 from the left, 20 high. Each
                // shown row moves 20 down before it is placed and 8 after, so rows sit 28 apart.
                // With the label at Y 200, the first row lands at 172 and the next at 144.
                var viewframe = new CGRect(35, y, View.Frame.Width - 35, 20).ToInt();

                // Each row type is looked up by its identifier first. An existing row only gets
                // the warning image back and keeps its old frame; only a new row uses viewframe.
                if (result.PluginVncResult == InstallPluginType.NotInstalled)
                {
                    imgAddon.Image = ResourcesHelper.GetImage("vnc_engine.png");
                    viewframe.Y -= 20;
                    var button = this.getEngineViewButton("engine");
                    if(button == null)
                    {
                        button = new tbNoActionButton(viewframe, ResourcesHelper.GetImage("vnc_tip_warn.png"), " " + ResourcesHelper.GetString("AirMirror_Check_Plugin2"), "engine");
                        viewAddon.AddSubview(button);
                    }
                    else
                    {
                        button.Image = ResourcesHelper.GetImage("vnc_tip_warn.png");
                    }
                    viewframe.Y -= 8;
                } 
                else if (result.PluginVncResult == InstallPluginType.NeedUpgrade)
                {
                    imgAddon.Image = ResourcesHelper.GetImage("vnc_engine_update.png");
                    viewframe.Y -= 20;
                    var button = this.getEngineViewButton("engine_update");
                    if (button == null)
                    {
                        button = new tbNoActionButton(viewframe, ResourcesHelper.GetImage("vnc_tip_warn.png"), " " + ResourcesHelper.GetString("AirMirror_Check_Plugin"),"engine_update");
                        viewAddon.AddSubview(button);
                    }
                    else
                    {
                        button.Image = ResourcesHelper.GetImage("vnc_tip_warn.png");
                    }
                    viewframe.Y -= 8;
                }

                // When several problems are present, the last matching block sets imgAddon. The
                // order is engine, phone, then Mac, so a Mac upgrade decides the picture on the
                // first call.
                if (result.PhoneUpgrade)
                {
                    if (Device.IsGarroVik3x())
                    {
                        imgAddon.Image = ResourcesHelper.GetImage("vnc_upgradephone_3x.png");
                    }
                    else
                    {
                        imgAddon.Image = ResourcesHelper.GetImage("vnc_upgradephone_4x.png");
                    }
                    viewframe.Y -= 20;
                    var button = this.getEngineViewButton("phone");
                    if (button == null)
                    {
                        button = new tbNoActionButton(viewframe, ResourcesHelper.GetImage("vnc_tip_warn.png"), " " + ResourcesHelper.GetString("AirMirror_Check_Android"), "phone");
                        viewAddon.AddSubview(button);
                    }
                    else
                    {
                        button.Image = ResourcesHelper.GetImage("vnc_tip_warn.png");
                    }
                    viewframe.Y -= 8;
                }

                if (result.MACUpgrade)
                {
                    imgAddon.Image = ResourcesHelper.GetImage("vnc_upgrademac.png");
                    viewframe.Y -= 20;
                    var button = this.getEngineViewButton("mac");
                    if (button == null)
                    {
                        button = new tbNoActionButton(viewframe, ResourcesHelper.GetImage("vnc_tip_warn.png"), " " + ResourcesHelper.GetString("AirMirror_Check_Mac"), "mac");
                        viewAddon.AddSubview(button);
                    }
                    else
                    {
                        button.Image = ResourcesHelper.GetImage("vnc_tip_warn.png");
                    }
                    viewframe.Y -= 8;

                }
            }
            else
            {
                // Rows whose problem is gone switch to the OK image. A row is never switched back
                // to warning here, and rows for new problems are not created on this path.
                foreach (var view in viewAddon.Subviews)
                {
                    switch (view.Identifier)
                    {
                        case "mac":
                            if (!result.MACUpgrade)
                            {
                                (view as NSButton).Image = ResourcesHelper.GetImage("vnc_tip_ok.png");
                            }
                            break;
                        case "phone":
                            if (!result.PhoneUpgrade)
                            {
                                (view as NSButton).Image = ResourcesHelper.GetImage("vnc_tip_ok.png");
                            }
                            break;
                        case "engine":
                            if(result.PluginVncResult != InstallPluginType.NotInstalled)
                            {
                                (view as NSButton).Image = ResourcesHelper.GetImage("vnc_tip_ok.png");
                            }
                            break;
                        case "engine_update":
                            if (result.PluginVncResult != InstallPluginType.NeedUpgrade)
                            {
                                (view as NSButton).Image = ResourcesHelper.GetImage("vnc_tip_ok.png");
                            }
                            break;
                    }
                }
                // Here the order is Mac, phone, then engine, so an engine problem decides the
                // picture on later calls. This is the reverse of the first-call priority.
                if (result.MACUpgrade)
                {
                    imgAddon.Image = ResourcesHelper.GetImage("vnc_upgrademac.png");
                }

                if (result.PhoneUpgrade)
                {
                    if (Device.IsGarroVik3x())
                    {
                        imgAddon.Image = ResourcesHelper.GetImage("vnc_upgradephone_3x.png");
                    }
                    else
                    {
                        imgAddon.Image = ResourcesHelper.GetImage("vnc_upgradephone_4x.png");
                    }
                }

                if (result.PluginVncResult == InstallPluginType.NotInstalled)
                {
                    imgAddon.Image = ResourcesHelper.GetImage("vnc_engine.png");
                }
                else if(result.PluginVncResult == InstallPluginType.NeedUpgrade)
                {
                    imgAddon.Image = ResourcesHelper.GetImage("vnc_engine_update.png");
                }
            }
            // The plugin-upgrade statistic is sent on both the first-call and the later-call
            // paths.
            this.sendVncStat(MCSErrorEnum.PluginUpgrade);
        }

        /// <summary>
        /// Returns the first subview of viewAddon whose Identifier matches, ignoring case. It
        /// returns null when none matches or when the match is not a tbNoActionButton.
        /// </summary>
        tbNoActionButton getEngineViewButton(string identity)
        {
            foreach(var view in viewAddon.Subviews)
            {
                if(string.Compare(view.Identifier,identity,true) == 0)
                {
                    return view as tbNoActionButton;
                }
            }
            return null;
        }
        #endregion
    }
}
