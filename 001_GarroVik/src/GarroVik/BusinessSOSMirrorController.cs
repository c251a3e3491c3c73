/*
 * Drives a remote-support window for one AirDevice: a chat panel rendered in a web view, an
 * embedded screen-mirror pane, voice-call (voip) controls, short voice-message recording and a
 * device-info side panel. Events from the shared AirSocket arrive in asocket_CallBack, which keeps
 * only those for this device and run (plus network loss) and routes them to chat tips, download
 * tasks, voip state changes or mirror failure views. Outgoing text, files and recordings become
 * TaskInfo items that addTask numbers and inserts into the page; they are queued and sent one at a
 * time by startUploadTask/startDownloadTask, and taskUpdate advances each queue when a transfer
 * ends. Many helpers re-post themselves to the main thread before touching AppKit views, so worker
 * threads from ThreadManager can call them. closeWindow tears the session down: it unsubscribes
 * from the shared socket and audio player, clears queues and tip controllers, and disconnects the
 * device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using AudioToolbox;
using AudioUnit;
using AVFoundation;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObjCRuntime;
using Serilog;
using WebKit;
using quameVik.Android;

namespace GarroVik
{
    #region Using Directives

    #endregion

    /// <summary>
    /// The Register attribute exposes the class to the Objective-C runtime under this name, which
    /// lets the nib's owner class bind to it and lets its outlets and exported selectors resolve.
    /// </summary>
    [Register("BusinessSOSMirrorController")]
    public class BusinessSOSMirrorController : NSWindowController
    {
        #region object method

        /// <summary>
        /// Numeric codes for chat tips. The names double as localisation keys: addCommonTimeTip
        /// parses the key it receives into this enum by name with Enum.Parse and sends the number
        /// to the device, so any key passed to addCommonTimeTip must be listed here or Enum.Parse
        /// throws.
        /// </summary>
        enum CommonTipEnum
        {
            Common_disconnect_tip = 1000,

            SOS_Window_NetworkDisconnect_Text = 1001,

            rs_share_screen_send_success = 1002,

            rs_chat_broadcast_resume = 1003,

            rs_chat_broadcast_open = 1004,

            rs_chat_broadcast_pause = 1005,

            SOS_Window_CloseScreensharing_Tip = 1006,

            Common_connected_tip = 1007,

            rs_voipcall_endduration_tip = 1008,

            rs_voice_cancel_request = 1009,

            rs_voice_refuse = 1010,

            rs_voice_request_timedout = 1011,

            rs_voice_connected = 1012,

            SOS_Window_StartRecordVoice_Tip = 1013,

            Common_connect_end_title = 1014,

            rs_common_message_connectrestore = 1015
        }

        /// <summary>
        /// Height in points of the custom title strip; initControls subtracts it when sizing
        /// viewMain, and setbtnUserDeviceInfo uses it to centre the device button vertically in the
        /// strip.
        /// </summary>
        const int _cntTitleHeight = 42;
        /// <summary>
        /// Longest voice message in seconds. It is passed to AVAudioRecorder.RecordFor, and
        /// audioRecorder_FinishedRecording uses it as the duration when the recorder stopped on its
        /// own limit, which leaves _audioRecTime at 0.
        /// </summary>
        const int _cntAudioRecordTime = 60;
        /// <summary>
        /// Seconds startVoip waits through AirWatch.StartWait for the other side to answer a call
        /// before it sends Timeout and shows the timed-out tip.
        /// </summary>
        const int _cntWaitVoiceTime = 60;
        /// <summary>
        /// Width of the device-info side panel, which btnUserDevice_Activated pins to the right
        /// edge of viewContent at full height.
        /// </summary>
        const float _cntDeviceInfoFrameWidth = 256f;
        /// <summary>
        /// Key shared by the call-request worker thread and AirWatch: startWaitVoiceTimer waits on
        /// it, and the finally block of setVoipStatus calls AirWatch.StopWait with it on every
        /// state change.
        /// </summary>
        const string _cntSendVoipStateKey = "SendVoipState";

        /// <summary>
        /// Initial window size in points; initControls subtracts the title-bar height from the
        /// height, so the outer window frame comes out 864 by 600.
        /// </summary>
        CGSize _contentSize = new CGSize(864, 600);
        /// <summary>
        /// Extensions, with the leading dot that Path.GetExtension returns, that sendText treats as
        /// images when it scans attachments pasted into the chat box. Matching uses default string
        /// equality, so it is case-sensitive: ".PNG" is not in the list.
        /// </summary>
        string[] _imageExtensions = new string[] { ".tif", ".tiff", ".jpg", ".jpeg", ".jp2", ".exr", ".pdf", ".png", ".nef", ".raw", ".gif", ".psd", ".psb" };
        /// <summary>
        /// Text colour of the voip label while a call is in the Accept state; terminal and Call
        /// states put it back to black.
        /// </summary>
        NSColor _voipAcceptTextColor = ThemeColor.DoderBlue;
        /// <summary>
        /// Background of the voice-state strip while a call is accepted; every other state paints
        /// it with the theme background.
        /// </summary>
        NSColor _voipToolBackgroundColor = ThemeColor.LightSteelBlue;

        #endregion

        #region ctor

        // Called when created from unmanaged code
        public BusinessSOSMirrorController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public BusinessSOSMirrorController(NSCoder coder) : base(coder)
        {
        }


        /// <summary>
        /// Main constructor: loads the "BusinessSOSMirror" nib, subscribes to the shared socket and
        /// records which device and which connection run this window serves.
        /// </summary>
        public BusinessSOSMirrorController(AirDevice device)
            : base("BusinessSOSMirror")
        {
            _socket = AirSocket.ShareInstance;
            // Removing before adding keeps exactly one subscription even if the same instance
            // subscribes again; closeWindow removes it so the shared socket stops calling a closed
            // window.
            _socket.CallBack -= asocket_CallBack;
            _socket.CallBack += asocket_CallBack;

            _device = device;
            // The run timestamp is captured now, so asocket_CallBack can ignore events from an
            // earlier or later connection of the same device.
            _runTimestamp = device.RunTimestamp;
        }

        /// <summary>
        /// Runs after the nib has loaded: builds and lays out controls, sets localised titles and
        /// images, then wires button and audio-player actions, in that order. Any exception during
        /// setup is logged and swallowed, so a failure leaves the window partly built instead of
        /// aborting the nib load; base.AwakeFromNib always runs afterwards.
        /// </summary>
        public override void AwakeFromNib()
        {
            try
            {
                // The autorelease pool drains the Objective-C objects created during setup as soon
                // as the four setup steps finish.
                using (new NSAutoreleasePool())
                {
                    initControls();
                    initControlTitles();
                    initControlImages();
                    initControlActions();
                }

                // Observes the window's firstResponder with New values only; ObserveValue uses it
                // to hide the device-info panel when focus moves to the chat page or the text box.
                Window.AddObserver(this, (NSString)"firstResponder", NSKeyValueObservingOptions.New, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "BusinessSOSMirrorController");
            }

            base.AwakeFromNib();
        }

        /// <summary>
        /// Repeating one-second timer that refreshes the call-duration label while a call is
        /// accepted; invalidtmrVoipTicker stops and clears it, and setVoipStatus always stops the
        /// old one before choosing a new state.
        /// </summary>
        NSTimer _tmrVoipTicker;

        /// <summary>
        /// Pending uploads, created lazily by queueUploads and dropped by closeWindow;
        /// startUploadTask takes from the front.
        /// </summary>
        Queue<TaskInfo> _queueUpload;
        /// <summary>
        /// Pending downloads, created lazily by queueDownloads; startDownloadTask takes from the
        /// front and skips items marked Cancel.
        /// </summary>
        Queue<TaskInfo> _queueDownload;
        /// <summary>
        /// Kept in TaskIndex order: addTask appends with a new highest index and askFileUpload
        /// inserts older history at the front. fileAction finds items here by Identify, and
        /// auto-play scans it for the next unread audio.
        /// </summary>
        List<TaskInfo> _lstTasks; //与上面的不同的是上面只包括本次窗口上传下载的记录信息，而这里包括初次打开窗口时的转载记录等等
        /// <summary>
        /// The file upload in flight. startUploadTask starts a file only when this is null, and
        /// taskUpdate clears it by calling startUploadTask(true) when the transfer ends.
        /// </summary>
        TaskAction _currUploadTask;
        /// <summary>
        /// The download in flight; like the upload slot, startDownloadTask only starts a new
        /// download when this is null, and taskUpdate clears it through startDownloadTask(true).
        /// </summary>
        TaskAction _currDownloadTask;

        AirDevice _device;
        AirSocket _socket;
        /// <summary>
        /// Fraction of viewMain's width given to the mirror pane; resizeView reads and updates it
        /// so the split stays proportional as the window resizes. It starts at 0.3, i.e. 30
        /// percent.
        /// </summary>
        float _splitMirror = 0.3f;
        /// <summary>
        /// Path of the AAC file currently being recorded; stopVoiceRecording deletes it on cancel
        /// and audioRecorder_FinishedRecording deletes it after converting it.
        /// </summary>
        string _tmpFileOfAudioRec = "";
        AVAudioRecorder _audioRecorder;
        /// <summary>
        /// Popover holding viewRecording; showPopoverVoice creates it on the first recording and
        /// reuses it afterwards.
        /// </summary>
        NSPopover _popoverVoice;

        long _runTimestamp;
        /// <summary>
        /// Length in seconds of the last recording: 0 while recording, -1 when cancelled or too
        /// short (audioRecorder_FinishedRecording then discards the file), otherwise the rounded
        /// length set by stopVoiceRecording.
        /// </summary>
        int _audioRecTime;

        /// <summary>
        /// Shared by the voip button and the record button, so one permission request serves both;
        /// while it is 1 both buttons ignore presses until the system answers.
        /// </summary>
        int _accessGranted = 0; //0->初始状态（未请求）;1->请求中;2->授权成功；3->授权失败

        /// <summary>
        /// Whether screen sharing has started during this connection; StartScreensharing shows the
        /// "resume" tip instead of "open" once it is set, and RtcRetryConnect clears it.
        /// </summary>
        bool _hasShareScreen;
        /// <summary>
        /// Set by closeWindow, after which activateWindow no longer brings the window forward when
        /// a notification is clicked.
        /// </summary>
        bool _closeWindow;
        /// <summary>
        /// Moment the current call was accepted; the ticker and the end-of-call tip both measure
        /// elapsed time from it.
        /// </summary>
        DateTime _voipTick = DateTime.Now;
        /// <summary>
        /// Time of the last item added to the page; canShowTimeLine compares it with now to decide
        /// whether a time separator is shown.
        /// </summary>
        DateTime _lastAddItemTime = DateTime.Now;
        /// <summary>
        /// Current voip state. setVoipStatus stores it in its finally block and stores every
        /// terminal state as None.
        /// </summary>
        VoipStateEnum _voipStatus = VoipStateEnum.None;

        /// <summary>
        /// Tip balloon over the mirror pane, created lazily by guidMirror and disposed in
        /// closeWindow.
        /// </summary>
        GuidTipController _guidMirror;
        /// <summary>
        /// Tip balloon over the chat pane, used for waiting, too-short and microphone notices;
        /// created lazily by guidChat and disposed in closeWindow.
        /// </summary>
        GuidTipController _guidChat;
        /// <summary>
        /// Mirror controller obtained from AirMirrorManager through getMirrorWindow; null before
        /// first use and again after closeWindow.
        /// </summary>
        AirMirrorViewController _airMirrorWindow;
        /// <summary>
        /// Minimum mirror pane width of 350 points (the height is not used); resizeView applies it
        /// at startup and as the floor when the split ratio is applied to a live mirror.
        /// </summary>
        readonly CGSize _mixMirrorSize = new CGSize(350, 0);

        /// <summary>
        /// Last value applied by setControlsState; it starts true, so a first call with true does
        /// nothing and only an actual change touches the buttons.
        /// </summary>
        bool _setControlsState = true;

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base Window property with the window's concrete nib class, so callers get
        /// SetTitleView and CloseWindow without a cast.
        /// </summary>
        public new BusinessSOSMirror Window
        {
            get { return (BusinessSOSMirror)base.Window; }
        }

        /// <summary>
        /// True only when the device, its mirror, the mirror's stream all exist and the stream
        /// reports it has started.
        /// </summary>
        public bool HasStartRTC
        {
            get { return _device != null && _device.AirMirror != null && _device.AirMirror.Stream != null && _device.AirMirror.Stream.HasStartStream; }

        }
        #endregion

        #region Evnets

        #endregion

        #region call method

        /// <summary>
        /// Public close that ends the session and disconnects the device without reopening the
        /// share-code window.
        /// </summary>
        public void CloseWindow()
        {
            closeWindow(openInputCodeWin: false, disconnectDevice: true);
        }
        #endregion

        #region public/protected/private

        /// <summary>
        /// Created on first access; closeWindow disposes it and sets the field back to null, so a
        /// later access would create a fresh one.
        /// </summary>
        GuidTipController guidMirror
        {
            get
            {
                if (_guidMirror == null)
                {
                    _guidMirror = new GuidTipController();
                }

                return _guidMirror;
            }
        }

        GuidTipController guidChat
        {
            get
            {
                if (_guidChat == null)
                {
                    _guidChat = new GuidTipController();
                }

                return _guidChat;
            }
        }

        /// <summary>
        /// Turns a text or file message from the device into a TaskInfo and hands it to
        /// addDownloadTask. Text is complete on arrival and raises a notification; a file whose
        /// local copy already exists with a matching hash is marked Completed and not downloaded
        /// again. Any parse error, including a bad file_name, is logged and the message dropped.
        /// </summary>
        void recvObjFromDevice(JsonObject dictdata, bool isText)
        {
            try
            {
                var taskItem = new TaskInfo(true, _device);
                if (isText)
                {
                    taskItem.Type = TaskTypeEnum.Text;
                    taskItem.Body = dictdata.GetString("content");
                    taskItem.Status = TaskStatusEnum.Completed;
                    recvFileNotify(taskItem);
                }
                else
                {
                    taskItem.FileName = dictdata.GetString("file_name");
                    // The device sends duration in seconds as a double, rounded half away from
                    // zero: 2.5 becomes 3 and 2.4 becomes 2.
                    taskItem.Duration = (int)Math.Round(dictdata.GetDouble("duration"), MidpointRounding.AwayFromZero);
                    taskItem.Download_Url = dictdata.GetString("download_url");
                    taskItem.Thumb_Url = dictdata.GetString("thumb_url");
                    taskItem.FileSize = dictdata.GetLong("file_size");
                    taskItem.Type = TaskTypeEnum.File;
                    taskItem.CloudHash = dictdata.GetString("file_hash");
                    taskItem.FileType = (TaskFileTypeEnum)dictdata.GetInt("file_type");
                    taskItem.IsCloud = true;
                    taskItem.TransferFrom = AirTransferFrom.RemoteSupport;
                    // Only the last segment of the sender's file name is kept, so the file is
                    // written directly inside the device's download folder; "." and ".." are
                    // rejected because they name a folder rather than a file.
                    var localFileName = Path.GetFileName(taskItem.FileName ?? "");
                    if (localFileName == "." || localFileName == "..")
                    {
                        throw new ArgumentException("invalid file_name");
                    }
                    // Local path is DownloadFolder followed directly by the device id, a slash and
                    // the file name.
                    taskItem.FilePath = string.Format("{0}{1}/{2}", SeldeVia.Folder.DownloadFolder, _device.DeviceID, localFileName);
                    // A matching hash means the file is already present; the task stays Completed,
                    // so addDownloadTask will not queue it because it only queues items in
                    // Not_Confirm.
                    if (File.Exists(taskItem.FilePath) && FileHelper.GetFileHash(taskItem.FilePath).Compare(taskItem.CloudHash))
                    {
                        taskItem.Status = TaskStatusEnum.Completed;
                        recvFileNotify(taskItem);
                    }

                    // Audio files keep the unread flag so airAudioPlay_FinishedPlay can auto-play
                    // received voice messages one after another.
                    if (taskItem.FileType == TaskFileTypeEnum.Audio)
                    {
                        // 语音文件不需要窗口刷新 显示，且保持为未读状态
                        taskItem.Type = TaskTypeEnum.Audio;
                        taskItem.IsRead = false;
                    }
                }

                long expiretime;
                // expire arrives as a string of seconds; a missing or non-numeric value leaves
                // ExpireTime as the TaskInfo default.
                if (long.TryParse(dictdata.GetString("expire"), out expiretime))
                {
                    taskItem.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds(expiretime);
                }

                addDownloadTask(taskItem);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "recvObjectFromDevice");
            }
        }

        /// <summary>
        /// Enables or disables the send controls together when the connection changes; the text
        /// send button also needs non-blank input. Calls with the current state return at once.
        /// </summary>
        void setControlsState(bool state)
        {
            if (_setControlsState != state)
            {
                _setControlsState = state;
                btnVoice.Enabled = state;
                btnSendPic.Enabled = state;
                btnSendFile.Enabled = state;
                btnSendText.Enabled = state && txtChat.Value.Trim().Length > 0;
                btnSendAudio.Enabled = state;
            }
        }

        /// <summary>
        /// Handler for every AirSocket event. It re-posts itself to the main thread, then acts only
        /// on events for this device and run timestamp, except network loss, which applies to every
        /// window. Each branch updates chat tips, send controls, voip state, download tasks or the
        /// mirror pane; exceptions are logged.
        /// </summary>
        void asocket_CallBack(object sender, AirEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        asocket_CallBack(sender, e);
                    });
                return;
            }
            try
            {

                // A global NetworkDisconnected is rewritten as RtcDisconnectedBySelf so it passes
                // the filter below and flows through the same disconnect branch.
                bool activeRTC = e.Type == AirMsgType.NetworkDisconnected;
                if (activeRTC)
                {
                    e.Type = AirMsgType.RtcDisconnectedBySelf;
                }

                // Events for the same device from another run (a different RunTimestamp) are
                // ignored, so an older connection cannot change this window.
                if ((e.Device != null && _device != null && e.Device.Equals(this._device) && e.Device.RunTimestamp == _runTimestamp) || activeRTC)
                {
                    // Any balloon over the mirror pane is removed on every accepted event before
                    // it is handled.
                    guidMirror.RemoveTip();

                    // Disconnect tips are added before the switch, so they appear in the chat
                    // ahead of the call-ending tips the switch may add.
                    if (e.Type == AirMsgType.RtcDisconnected)
                    {
                        addCommonTimeTip("Common_disconnect_tip");
                    }
                    else if (e.Type == AirMsgType.RtcDisconnectedBySelf || activeRTC)
                    {
                        addCommonTimeTip("SOS_Window_NetworkDisconnect_Text");
                    }

                    switch (e.Type)
                    {
                        #region recv message from device
                        case AirMsgType.SOSReceivedText:
                        case AirMsgType.SOSReceivedFile:
                            // as yields null when the payload is not a JsonObject;
                            // recvObjFromDevice then fails inside its own try and logs.
                            JsonObject dictdata = e.Msg as JsonObject;
                            recvObjFromDevice(dictdata, e.Type == AirMsgType.SOSReceivedText);
                            break; 
                        #endregion

                        #region voip
                        case AirMsgType.VoipState:
                            // The payload is a boxed VoipStateEnum; another type would throw here
                            // and be logged by the outer catch.
                            var voipState = (VoipStateEnum)e.Msg;
                            setVoipStatus(voipState);
                            break; 
                        #endregion

                        // ICE connected: sending is enabled again, the mirror shows its connecting
                        // view and the waiting balloon is hidden; after a reconnect the restore
                        // tip is shown once and the retry flag cleared.
                        case AirMsgType.RtcIceConnected:
                            setControlsState(true);
                            getMirrorWindow.ShowConnecting();
                            guidChat.HideTip("asocket_CallBack");
                            if (_device.AirMirror.Stream.IsRetryConnect)
                            {
                                _device.AirMirror.Stream.IsRetryConnect = false;
                                addCommonTimeTip(tipKey: "rs_common_message_connectrestore", addTimeLine: true);
                            }
                            break;
                        // ICE drop or retry: sending is disabled. A drop shows a persistent
                        // waiting balloon over the chat pane; a retry hides it and resets
                        // _hasShareScreen so the next StartScreensharing announces "open" again.
                        case AirMsgType.RtcIceDisconnected:
                        case AirMsgType.RtcRetryConnect:
                            setControlsState(false);
                            if (e.Type == AirMsgType.RtcRetryConnect)
                            {
                                _hasShareScreen = false;
                            }

                            if (e.Type == AirMsgType.RtcIceDisconnected)
                            {
                                guidChat.ShowTip("", viewChat, "rs_waituseconnect_tip".LocalString(), 0, null);
                            }
                            else
                            {
                                guidChat.HideTip("asocket_CallBack");
                            }
                            break;

                        #region rtc-dis
                        // Terminal connection states. Sending is disabled and any call is ended:
                        // an accepted call becomes Finish, which posts the duration tip, and a
                        // pending one becomes Cancel.
                        case AirMsgType.RtcIceConnectFail:
                        case AirMsgType.RtcDisconnected:
                        case AirMsgType.RtcDisconnectedBySelf:
                        case AirMsgType.RtcUserDisconnected:
                            setControlsState(false);
                            if (e.Type == AirMsgType.RtcDisconnected || e.Type == AirMsgType.RtcDisconnectedBySelf)
                            {
                                guidChat.HideTip("asocket_CallBack");
                            }

                            if (_voipStatus == VoipStateEnum.Accept)
                            {
                                setVoipStatus(VoipStateEnum.Finish);

                            }
                            else if (_voipStatus != VoipStateEnum.None)
                            {
                                setVoipStatus(VoipStateEnum.Cancel);
                            }

                            // When the remote user hung up, showUserDisconnected disconnects and
                            // asks to close. For the other states the pipe and stream are stopped
                            // only for the two disconnect types, the mirror pane shows why, and
                            // the layout is recomputed.
                            if (e.Type == AirMsgType.RtcUserDisconnected)
                            {
                                showUserDisconnected(); //stop->提示对方以挂断。。
                            }
                            else
                            {
                                if (e.Type == AirMsgType.RtcDisconnected ||
                                    e.Type == AirMsgType.RtcDisconnectedBySelf)
                                {
                                    // doMirrorWin false skips WillDisconnect on the mirror
                                    // controller; the mirror pane is updated by SetFailView below
                                    // instead. forcedStop false passes a non-forced stop to the
                                    // stream.
                                    disConnectDevice(doMirrorWin: false, forcedStop: false);
                                }

                                if (_airMirrorWindow != null)
                                {
                                    _airMirrorWindow.SetFailView(e.Type == AirMsgType.RtcDisconnectedBySelf ? AirMirrorError.DisconnectBySelf : AirMirrorError.NetWorkLinkDead);
                                }

                                // CGSize.Empty tells resizeView to keep the current split instead
                                // of applying a fixed width.
                                resizeView(CGSize.Empty);
                            }
                            break;
                        #endregion

                        case AirMsgType.SendScreenReady:
                            addCommonTimeTip("rs_share_screen_send_success");
                            break;
                        // The first start in a connection says sharing opened; later starts, after
                        // a pause, say it resumed.
                        case AirMsgType.StartScreensharing:
                            if (_hasShareScreen)
                            {
                                addCommonTimeTip("rs_chat_broadcast_resume");
                            }
                            else
                            {
                                _hasShareScreen = true;
                                addCommonTimeTip("rs_chat_broadcast_open");
                            }
                            break;
                        case AirMsgType.PauseScreensharing:
                            // A pause shows both a chat tip with the stop icon and a balloon over
                            // the mirror view with the same localised text.
                            addCommonTimeTip("rs_chat_broadcast_pause", ResourcesHelper.GetImageFile("ic_stop_screen.png"));

                            guidMirror.ShowTip("", _airMirrorWindow.View, "rs_chat_broadcast_pause".LocalString(), 0, null);
                            break;
                        case AirMsgType.ResumeScreensharing:
                            addCommonTimeTip("rs_chat_broadcast_resume");
                            break;
                        // Only handled while the mirror is running: the pane shows the
                        // screen-stopped view, the layout is recomputed and a tip is added.
                        case AirMsgType.CloseScreenshot:
                            if (_device.AirMirror.IsRunning)
                            {
                                if (_airMirrorWindow != null)
                                {
                                    _airMirrorWindow.SetFailView(AirMirrorError.RS_ScreenIsStop);
                                }

                                resizeView(CGSize.Empty);
                                addCommonTimeTip("SOS_Window_CloseScreensharing_Tip");
                            }
                            break;
                        default:
                            break;
                    }
                }

                
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "asocket_CallBack");
            }
        }

        /// <summary>
        /// Handles the remote user ending the session: disconnects with a forced stream stop, then
        /// shows an OK sheet whose default button closes the window without disconnecting again and
        /// opens the share-code window.
        /// </summary>
        void showUserDisconnected()
        {
            disConnectDevice(true, true);

            AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "SOS_Window_UserDisconnected_Text".LocalString());
            alert.Action = delegate(nint code)
            {
                if (code == AirAlert.DefaultButton)
                {
                    closeWindow(true, false);
                }
            };
            showAlert(alert);
        }

        void openInputShareCodeWin()
        {
        }

        void setlblVoipStatus(string origval, string insert)
        {
            var attstring = new NSMutableAttributedString();
            attstring.BeginEditing();
            if (origval.IndexOf("{0}", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var origs = origval.Split(new string[] { "{0}" }, StringSplitOptions.None);
                if (origs.Length > 0)
                {
                    attstring.Append(new NSAttributedString(origs[0], foregroundColor: ThemeColor.BlackTextColor));
                }
                attstring.Append(new NSAttributedString(insert.TrimEnd(), ThemeFont.SystemFontOfSize(13), foregroundColor: ThemeColor.GrayTextColor));
                if (origs.Length > 1)
                {
                    attstring.Append(new NSAttributedString(origs[1], foregroundColor: ThemeColor.BlackTextColor));
                }
            }
            else
            {
                attstring.Append(new NSAttributedString(origval, foregroundColor: ThemeColor.BlackTextColor));
                attstring.Append(new NSAttributedString(" " + insert, ThemeFont.SystemFontOfSize(13), foregroundColor: ThemeColor.GrayTextColor));
            }
            attstring.EndEditing();

            lblVoipStatus.AttributedStringValue = attstring;
            lblVoipStatus.SizeToFit();

            attstring.Dispose();
        }


        /// <summary>
        /// Sets the voip label and centres it, with the optional icon, in the label's superview. An
        /// empty statusStr only recentres, keeping the current text and icon visibility, which
        /// resizeView relies on after widths change. Example: superview 300 wide, label 120, icon
        /// 16 shown: total 140, left 80, icon at x 80, label at x 100.
        /// </summary>
        void setVoipStatus(string statusStr, string waitTimer = "", bool showImage = false)
        {
            nfloat lblTotalWidth = 0;
            if (statusStr.IsNotEmpty())
            {
                if (waitTimer.IsNotEmpty())
                {
                    lblVoipStatus.StringValue = statusStr + waitTimer;
                }
                else
                {
                    lblVoipStatus.StringValue = statusStr;
                }
                lblVoipStatus.SizeToFit();
                
                imgVoipStatus.Hidden = !showImage;
            }
            else
            {
                showImage = !imgVoipStatus.Hidden;
            }

            lblTotalWidth = lblVoipStatus.Frame.Width;
            if (showImage)
            {
                // The icon and label are separated by a 4-point gap, counted in the total width
                // used for centring.
                lblTotalWidth += imgVoipStatus.Frame.Width + 4;
            }

            var left = (lblVoipStatus.Superview.Frame.Width - lblTotalWidth) / 2;
            if (showImage)
            {
                imgVoipStatus.SetFrameOrigin(new CGPoint(left, imgVoipStatus.Frame.Y).ToInt());
                lblVoipStatus.SetFrameOrigin(new CGPoint(left + imgVoipStatus.Frame.Width + 4, lblVoipStatus.Frame.Y).ToInt());
            }
            else
            {
                lblVoipStatus.SetFrameOrigin(new CGPoint(left, lblVoipStatus.Frame.Y).ToInt());
            }
        }

        /// <summary>
        /// Asks the page to show its "more content" control (operation 1); initWebView calls it
        /// when stored history exists for this device.
        /// </summary>
        void showMoreContent()
        {
            var lst = new JObject();
            lst.Add("operation", 1);
            webFileTransCallWebScript("moreContentTipOperate", lst.ToString(Formatting.None));
        }

        /// <summary>
        /// Export makes the method reachable under the selector name that setVoipStatus passes to
        /// NSTimer; the two names must stay identical or the timer cannot call it.
        /// </summary>
        [Export("tmrVoipTicker_Ticker")]
        void tmrTicker_Ticker()
        {
            // Elapsed time since the call was accepted, formatted with TimeSpan "c" and cut to
            // eight characters: 3725 seconds gives "01:02:05".
            var totalSec = DateTimeHelper.CurrentTotalSeconds(_voipTick);
            var ts = TimeSpan.FromSeconds(totalSec);
            var str = string.Format("SOS_Window_UserJoinVoip_Text".LocalString(), ts.ToString("c").Substring(0, 8));
            setVoipStatus(str);
        }

        /// <summary>
        /// Mirrors a task into the database and the chat page. New tasks are inserted in the
        /// database and added as a page item; existing ones are saved once they reach Completed,
        /// Failed or Cancel, then the page gets state, speed and progress updates while running, or
        /// final state and icon when done. A non-null isPlay marks audio read and shows Play or
        /// Completed.
        /// </summary>
        void refreshWebViewContent(TaskInfo task, bool isNew = false, bool? isPlay = null)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        refreshWebViewContent(task, isNew, isPlay);
                    });
                return;
            }

            if (task == null)
            {
                return;
            }

            if (task.Device == null)
            {
                // Tasks built without a device, such as text typed in sendText, are attached to
                // this window's device before being stored.
                task.Device = _device;
            }

            if (isNew)
            {
                AirFileTransferDB.ShareInstance.InsertFileTransfer(task, false); //不显示时间，在页面js里根据时间间隔显示（超过5分钟）
            }
            else if (task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.Cancel)
            {
                AirFileTransferDB.ShareInstance.UpdateFileTransfer(task);
            }

            string json;
            if (isNew)
            {
                // A single new item is sent in the page's list format with time "0" and order 1.
                json = getTaskJson(task, "0", 1);
                webFileTransCallWebScript("addFileItems", json);
                // Recording the add time lets canShowTimeLine suppress separators for items less
                // than 5 minutes apart.
                _lastAddItemTime = DateTime.Now;
                return;
            }

            JObject jItem = null;
            if (isPlay.HasValue)
            {
                // Any play or stop notification marks the audio as read, so auto-play no longer
                // picks it.
                task.IsRead = true;
            }

            if (task.Status == TaskStatusEnum.Start)
            {
                jItem = new JObject();
                jItem.Add("id", task.Identify);
                // A running task at 100 percent progress is shown as Confirm rather than Start.
                jItem.Add("state", task.ProgressValue == 100 ? ((int)TaskStatusEnum.Confirm).ToString() : ((int)TaskStatusEnum.Start).ToString());
                webFileTransCallWebScript("setFileState", jItem.ToString());
                // Text has no size, so only files and audio get speed and progress updates.
                if (task.Type != TaskTypeEnum.Text)
                {
                    jItem = new JObject();
                    jItem.Add("id", task.Identify);
                    jItem.Add("speed", task.Speed);
                    webFileTransCallWebScript("updateFileSpeed", jItem.ToString());

                    jItem = new JObject();
                    jItem.Add("id", task.Identify);
                    jItem.Add("progress", task.ProgressValue);
                    jItem.Add("progressSize", FileHelper.FormatFileSize(task.CompletedSize));
                    webFileTransCallWebScript("updateFileProgress", jItem.ToString());
                }
            }
            else
            {
                // A completed download sends the page its icon path and, when that path loads as
                // an image, its width and height; an image that fails to load is ignored and the
                // item keeps its old attributes.
                if (task.Status == TaskStatusEnum.Completed && task.IsDownload)
                {
                    jItem = new JObject();
                    jItem.Add("id", task.Identify);
                    var icon = task.GetDefaultIcon(true);
                    jItem.Add("icon", icon);
                    try
                    {
                        using (var img = icon.ToImage())
                        {
                            if (img != null)
                            {
                                jItem.Add("imgWidth", (float)img.Size.Width);
                                jItem.Add("imgHeight", (float)img.Size.Height);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    webFileTransCallWebScript("changeFileAttribute", jItem.ToString());
                }

                jItem = new JObject();
                jItem.Add("id", task.Identify);
                // isPlay true shows Play, false shows Completed, and null shows the task's own
                // state from GetState.
                jItem.Add("state", isPlay.HasValue ? ((isPlay.Value == true) ? (int)TaskStatusEnum.Play : (int)TaskStatusEnum.Completed).ToString() : task.GetState().ToString());
                webFileTransCallWebScript("setFileState", jItem.ToString());
            }

            // Deleted tasks are also removed from the page through fileOperate with operation 1.
            if (task.Status == TaskStatusEnum.Deleted)
            {
                var ob = new JObject();
                ob.Add("id", task.Identify);
                ob.Add("operation", 1);
                webFileTransCallWebScript("fileOperate", ob.ToString());
            }
        }

        /// <summary>
        /// Keeps the mirror pane exactly as wide as the mirror controller's view, at full height,
        /// and gives the chat pane the rest of viewMain's width.
        /// </summary>
        void airMirror_ResizeView(object sender, EventArgs e)
        {
            var mirrorView = sender.ToObject<AirMirrorViewController>();
            var mirrorSize = mirrorView.View.Frame;
            var mainSize = viewMain.Frame;
            viewMirror.Frame = new CGRect(CGPoint.Empty, new CGSize(mirrorSize.Width, mainSize.Height).ToInt());
            viewChat.Frame = new CGRect(new CGPoint(mirrorSize.Width, 0), new CGSize(mainSize.Width - mirrorSize.Width, mainSize.Height)).ToInt();
        }

        /// <summary>
        /// Handles a mirror controller moving into this window: it detaches the controller's view,
        /// closes any separate window that held it, wraps the view in a new autoresizing container
        /// sized to viewMirror and adds that container. Events with an empty id, another device's
        /// id or no sender are ignored.
        /// </summary>
        void airmirror_WillMoveToMainWindow(object sender, string deviceId)
        {
            #region replace mirrorView

            if (deviceId.IsEmpty() || !deviceId.Compare(_device.DeviceID) || sender == null)
            {
                return;
            }


            try
            {
                AirMirrorViewController mirrorController = sender as AirMirrorViewController;
                NSWindow win = mirrorController.View.Window;
                CGRect newRect = new CGRect(new CGPoint(0, 0), viewMirror.Frame.Size);

                mirrorController.View.RemoveFromSuperview();
                mirrorController.IsInline = true;

                if (win != null)//remove old window for this mirrorController
                {
                    // With ReleasedWhenClosed off, Close leaves the native window alive and
                    // releasing it is left to the Dispose call that follows.
                    win.ReleasedWhenClosed = false;
                    win.Close();
                    win.Dispose();
                }

                NSView mainView = mirrorController.MainView;
                if (mainView != null)
                {
                    mirrorController.MainView = null;
                }

                // The container gets viewMirror's current size at the origin, and both it and the
                // controller's view resize with their parent.
                mainView = new NSView(newRect);
                mirrorController.MainView = mainView;

                mainView.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
                mainView.AddSubview(mirrorController.View);
                mirrorController.View.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;

                mirrorController.View.SetFrameSize(newRect.Size);
                mirrorController.View.SetFrameOrigin(CGPoint.Empty);

                // The screenshot is refreshed once the view has been re-parented and resized.
                mirrorController.RefreshScreenshot(true, "airmirror_WillMoveToMainWindow");

                viewMirror.AddSubview(mainView);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "airmirror_WillMoveToMainWindow");
            }
            #endregion
        }

        /// <summary>
        /// Loads RSChat.html and routes its file actions, drag and drop and history requests to
        /// this controller. When the page reports it is not yet initialised it receives language,
        /// device count and web view size; once it reports initialised, stored history is offered
        /// and the connected tip is added.
        /// </summary>
        void initWebView()
        {
            var webView = webChat.ToObject<TBWebView>();

            var strFile = "RSChat.html";
            webView.LoadRequest(ResourcesHelper.GetHtmlResource(strFile));
            webView.FileActionEventHandler += fileAction;
            webView.PerformDragEventhandler += performDrag;
            webView.AskFileUploadEventHandler += askFileUpload;
            webView.DraggingOperation += draggingUpdated;
            webView.AllowsRenderView = true;
            webView.TriggerPageLoadedEventHandler += (args) =>
            {
                if (!args.IsInit)
                {
                    var lst = new JObject();
                    lst.Add("lang", AirConfig.Shares.CLanguageName);
                    lst.Add("deviceCount", AirSocket.ShareInstance.DeviceCount);
                    lst.Add("height", (float)this.webChat.Frame.Height);
                    lst.Add("width", (float)this.webChat.Frame.Width);
                    webView.CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Common_initEnv"), new NSString(lst.ToString()) });
                    return;
                }

                var ts = AirFileTransferDB.ShareInstance.GetFileTransferCount(_device.DeviceID);
                if (ts > 0)
                {
                    showMoreContent();
                }

                addCommonTimeTip("Common_connected_tip", addTimeLine: true);

            };
        }

        /// <summary>
        /// Answers a page request for older history: loads up to args.Count items for this device
        /// older than the smallest TaskIndex in memory, prepends them to allTasksList and returns
        /// them. The finally always answers, but after a failure strdata is empty and
        /// webFileTransCallWebScript drops empty JSON, so the page receives nothing.
        /// </summary>
        void askFileUpload(AskFileUploadActionEventArgs args)
        {
            var strdata = "";
            try
            {
                var intervalSpan = args.IntervalSpan.ToString();
                var minTaskIndex = allTasksList.Count > 0 ? allTasksList.Min(aa => aa.TaskIndex) : 0;
                // An interval of "0" from the page means no date filter and is passed on as an
                // empty string.
                var itemlst = AirFileTransferDB.ShareInstance.GetFileTransfersWithDate(_device, intervalSpan.Compare("0") ? "" : intervalSpan, args.Count, minTaskIndex);
                if (itemlst != null && itemlst.Count > 0)
                {
                    allTasksList.InsertRange(0, itemlst);
                }

                strdata = getTaskListJson(itemlst, intervalSpan, (int)args.Action);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "askFileUpload");
            }
            finally
            {
                webFileTransCallWebScript("addFileItems", strdata);
            }
        }

        /// <summary>
        /// Stops anything this device is playing, then plays the task. A missing file only resets
        /// the item to Completed in the page.
        /// </summary>
        void startPlayAudio(TaskInfo taskItem)
        {
            var isPlayed = taskItem.IsRead && taskItem.IsDownload;
            AirAudioPlayTask.ShareInstance.Stop(_device.DeviceID);
            if (!File.Exists(taskItem.FilePath))
            {
                refreshWebViewContent(taskItem, false, false);
                return;
            }

            AirAudioPlayTask.ShareInstance.Play(taskItem, !isPlayed);
        }

        /// <summary>
        /// Dispatches page button actions to the task with the matching id; unknown ids are
        /// ignored. Cancel stops the transfer in flight if it is that task, otherwise marks the
        /// queued task Cancel so the queue skips it when dequeued. Retry re-downloads received
        /// items and re-uploads sent ones.
        /// </summary>
        void fileAction(FileActionEventArgs args)
        {
            var taskItem = allTasksList.Find(aa => aa.Identify.Compare(args.Identifer));
            if (taskItem == null)
            {
                return;
            }
            var fileManager = NSFileManager.DefaultManager;
            switch (args.Action)
            {
                case WebFileAction.PlayAudio:
                    startPlayAudio(taskItem);

                    break;
                case WebFileAction.StopPlayAudio:
                    AirAudioPlayTask.ShareInstance.Stop(taskItem);
                    break;
                case WebFileAction.OpenFile:
                    if (fileManager.FileExists(taskItem.FilePath))
                    {
                        NSWorkspace.SharedWorkspace.OpenFile(taskItem.FilePath);
                    }
                    break;
                case WebFileAction.OpenFolder:
                    if (fileManager.FileExists(taskItem.FilePath))
                    {
                        NSWorkspace.SharedWorkspace.SelectFile(taskItem.FilePath, "");
                    }
                    break;
                case WebFileAction.Cancel:
                    if (taskItem.IsDownload)
                    {
                        if (_currDownloadTask != null && taskItem.Identify.Compare(_currDownloadTask.Task.Identify))
                        {
                            _currDownloadTask.Cancel();
                        }
                        else
                        {
                            taskItem.Status = TaskStatusEnum.Cancel;
                            refreshWebViewContent(taskItem);
                        }
                    }
                    else
                    {
                        if (_currUploadTask != null && taskItem.Identify.Compare(_currUploadTask.Task.Identify))
                        {
                            _currUploadTask.Cancel();
                        }
                        else
                        {
                            taskItem.Status = TaskStatusEnum.Cancel;
                            refreshWebViewContent(taskItem);
                        }
                    }
                    break;
                case WebFileAction.Retry:
                    if (taskItem.Type == TaskTypeEnum.Text && taskItem.IsUpload)
                    {
                        retryUploadTask(taskItem);
                    }
                    else if (taskItem.IsDownload)
                    {
                        retryDownloadTask(taskItem);
                    }
                    else
                    {
                        retryUploadTask(taskItem);
                    }
                    break;
                case WebFileAction.Download:
                    break;
                case WebFileAction.Copy:
                    break;
                case WebFileAction.Save:
                    break;
                case WebFileAction.Stop:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Wraps one item in the page's list format {list, time, order} and adds showTimeLine from
        /// the 5-minute rule.
        /// </summary>
        String getTaskJson(TaskInfo taskItem, string date, int order)
        {
            var json = new JObject();
            var jarr = new JArray();
            var jItem = getTaskJobject(taskItem);
            jarr.Add(jItem);
            json.Add("list", jarr);
            json.Add("time", date);
            json.Add("order", order);
            jItem.Add("showTimeLine", canShowTimeLine());
            return json.ToString();
        }

        /// <summary>
        /// Converts a task to the page's item shape. Text carries its body; tips decode the JSON
        /// stored by addCommonTimeTip and re-localise tipkey with its value; files carry name,
        /// size, icon, image size and, for audio, duration. Every item gets date in Unix
        /// milliseconds, state, direction codes and days until expiry.
        /// </summary>
        JObject getTaskJobject(TaskInfo taskItem)
        {
            var jItem = new JObject();
            jItem.Add("id", taskItem.Identify);
            jItem.Add("type", (int)taskItem.Type);
            var finalObj = jItem;
            if (taskItem.Type == TaskTypeEnum.Text)
            {
                finalObj.Add("body", taskItem.Body);
            }
            else if (taskItem.Type == TaskTypeEnum.Tip)
            {
                // A tip's body is the JSON written by addCommonTimeTip; an unparsable body leaves
                // only id, type and the common fields below.
                JsonObject dictdata = JsonParser.ParseString(taskItem.Body);
                if (dictdata != null)
                {
                    finalObj.Add("icon", dictdata.GetString("iconfile"));
                    finalObj.Add("showTimeLine", dictdata.GetBool("showtimeline"));
                    // Tips with a stored key are rebuilt from the key in the current language;
                    // only tips without one fall back to the stored text.
                    if (dictdata.ContainsKey("tipkey"))
                    {
                        var strtip = dictdata.GetString("tipkey").LocalString();
                        var strval = dictdata.GetString("value");
                        finalObj.Add("body", string.Format(strtip, strval));
                    }
                    else
                    {
                        finalObj.Add("body", dictdata.GetString("tip"));
                    }
                }

            }
            else
            {
                finalObj.Add("name", taskItem.FileName);
                finalObj.Add("size", FileHelper.FormatFileSize(taskItem.FileSize));
                if (taskItem.Type == TaskTypeEnum.Audio)
                {
                    finalObj.Add("body", taskItem.Duration.ToString());
                }

                //缩略图路径
                string iconpath = taskItem.GetDefaultIcon(true);

                finalObj.Add("icon", iconpath);
                try
                {
                    using (var img = iconpath.ToImage())
                    {
                        if (img != null)
                        {
                            finalObj.Add("imgWidth", (float)img.Size.Width);
                            finalObj.Add("imgHeight", (float)img.Size.Height);
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }


            finalObj.Add("date", DateTimeHelper.ToUnixMilliseconds(taskItem.CreateTime));
            finalObj.Add("state", taskItem.GetState().ToString());
            // Direction codes for the page: a download goes from 3 to 1 and an upload from 1 to 3.
            finalObj.Add("from", taskItem.IsDownload ? "3" : "1");
            finalObj.Add("to", taskItem.IsDownload ? "1" : "3");
            finalObj.Add("saveDay", DateTimeHelper.GetDayWithToDay(taskItem.ExpireTime));
            return jItem;
        }

        /// <summary>
        /// List form used for history batches; a null date is sent as "0".
        /// </summary>
        String getTaskListJson(List<TaskInfo> taskItems, string date, int order)
        {
            var json = new JObject();
            var jarr = new JArray();
            foreach (var item in taskItems)
            {
                var jItem = getTaskJobject(item);
                jarr.Add(jItem);
            }

            json.Add("list", jarr);
            json.Add("time", date ?? "0");
            json.Add("order", order);

            return json.ToString();
        }

        /// <summary>
        /// Adds a timestamped notice to the chat: localises the key and formats value into it,
        /// tells the device the tip's numeric code, stores the tip in the database so it returns
        /// with history, and shows it in the page. The key must be a CommonTipEnum name.
        /// </summary>
        void addCommonTimeTip(string tipKey, string iconFile = "", bool addTimeLine = false, string value = "")
        {
            // For example, rs_voipcall_endduration_tip with value "00:05:12" puts that duration
            // into the {0} slot of the localised text.
            var strTip = string.Format(tipKey.LocalString(), value);
            var tipval = (CommonTipEnum)Enum.Parse(typeof(CommonTipEnum), tipKey);
            _device.PipeWebSocket.SendRemoteSupportTip(strTip, (int)tipval, value);//告诉设备，浏览器端加tip

            var jItem = new JObject();
            jItem.Add("tip", strTip);
            jItem.Add("iconfile", iconFile);
            jItem.Add("showtimeline", addTimeLine);
            jItem.Add("value", value);
            jItem.Add("tipkey", tipKey);

            var taskItem = new TaskInfo(false, _device);
            taskItem.Type = TaskTypeEnum.Tip;
            taskItem.Body = jItem.ToString(Formatting.None);
            AirFileTransferDB.ShareInstance.InsertFileTransfer(taskItem, false);//不显示时间，在页面js里根据时间间隔显示（超过5分钟）

            var jOb = new JObject();
            // The page item id is the current Unix time in milliseconds, not a task Identify.
            jOb.Add("id", DateTimeHelper.CurrentUnixMilliseconds);
            jOb.Add("date", DateTimeHelper.ToUnixMilliseconds(taskItem.CreateTime));
            var jParm = jOb;
            if (iconFile.IsNotEmpty())
            {
                jParm.Add("icon", iconFile);
            }
            if (strTip.IsNotEmpty())
            {
                jParm.Add("content", strTip);
            }
            // A separator appears when 5 minutes have passed since the last item or when the
            // caller asks for one.
            jParm.Add("showTimeLine", canShowTimeLine() || addTimeLine);

            var jsonStr = jParm.ToString(Formatting.None);
            webFileTransCallWebScript("addCommonTimeTip", jsonStr);
            _lastAddItemTime = DateTime.Now;
        }

        /// <summary>
        /// True when at least five minutes (unit "m") separate now from the last added item.
        /// </summary>
        bool canShowTimeLine()
        {
            return DateTimeHelper.DateDiff(DateTime.Now, _lastAddItemTime, "m") >= 5;
        }

        /// <summary>
        /// Calls page function RSChat_&lt;method&gt; through the PC_API entry point on the main
        /// thread. Calls with an empty method or empty JSON are dropped without notice.
        /// </summary>
        void webFileTransCallWebScript(string method, string json)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        webFileTransCallWebScript(method, json);
                    });
                return;
            }

            var webView = webChat.ToObject<TBWebView>();
            var jsmethod = string.Format("{0}{1}", "RSChat_", method);
            if (webView != null && method.IsNotEmpty() && json.IsNotEmpty())
            {
                webView.CallWebScriptMethod("PC_API", new NSObject[] { new NSString(jsmethod), new NSString(json) });
            }
        }

        /// <summary>
        /// Gets this device's mirror controller, hooks its move, resize and save-image events, sets
        /// virtual-display mode with a 350 by 550 inline size, asks it to move into this window and
        /// shows its connecting view.
        /// </summary>
        void showAirMirror()
        {
            var mwnd = getMirrorWindow;
            mwnd.WillMoveToMainWindow += airmirror_WillMoveToMainWindow;
            mwnd.ResizeView += new EventHandler(airMirror_ResizeView);
            mwnd.SaveImage += new EventHandler<string>(airMirror_SaveImage);
            _device.AirMirror.DisplayMode = AirFeatureTypeEnum.VirtualDisplay;
            mwnd.InLineSize = new CGSize(350, 550);
            mwnd.OnWillMoveToMainWindow(true);

            mwnd.ShowConnecting();

        }

        /// <summary>
        /// Screenshots saved from the mirror pane are sent to the device as ordinary file uploads,
        /// if the file exists.
        /// </summary>
        void airMirror_SaveImage(object sender, string fileName)
        {
            if (File.Exists(fileName))
            {
                newUpload(_device, new NSUrl[] { NSUrl.FromFilename(fileName) });
            }
        }

        /// <summary>
        /// Ends the session: posts an end tip, closes the window, releases audio and microphone,
        /// stops the call timer, drops tasks, queues and tip controllers, unsubscribes from the
        /// shared singletons, removes the mirror and this run's SOS entry, then optionally
        /// disconnects and opens the share-code window.
        /// </summary>
        void closeWindow(bool openInputCodeWin = true, bool disconnectDevice = true)
        {
            // The end tip is sent before disConnectDevice closes the device pipe further down,
            // while the device can still receive it.
            addCommonTimeTip("Common_connect_end_title", addTimeLine: true);

            _closeWindow = true;
            Window.CloseWindow();
            AirAudioPlayTask.ShareInstance.Stop(_device.DeviceID);
            AirConfig.Shares.MicrophoneState.Set(_device.DeviceID, false);

            invalidtmrVoipTicker();

            if (_lstTasks != null)
            {
                _lstTasks.Clear();
                _lstTasks = null;
            }

            if (_queueUpload != null)
            {
                _queueUpload.Clear();
                _queueUpload = null;
            }

            if (_queueDownload != null)
            {
                _queueDownload.Clear();
                _queueDownload = null;
            }

            if (_guidMirror != null)
            {
                _guidMirror.Dispose();
                _guidMirror = null;
            }

            if (_guidChat != null)
            {
                _guidChat.Dispose();
                _guidChat = null;
            }

            // The socket and audio player are shared singletons that outlive the window, so these
            // handlers must be removed or they would keep calling a closed controller.
            _socket.CallBack -= asocket_CallBack;
            AirAudioPlayTask.ShareInstance.StartPlay -= airAudioPlay_StartPlay;
            AirAudioPlayTask.ShareInstance.FinishedPlay -= airAudioPlay_FinishedPlay;
            AirAudioPlayTask.ShareInstance.StopPlay -= airAudioPlay_StopPlay;

            var mirrorCtrl = _airMirrorWindow;
            if (mirrorCtrl != null)
            {
                mirrorCtrl.WillMoveToMainWindow -= airmirror_WillMoveToMainWindow;

                mirrorCtrl.ResizeView -= new EventHandler(airMirror_ResizeView);
                mirrorCtrl.SaveImage -= new EventHandler<string>(airMirror_SaveImage);
                AirMirrorManager.ShareInstance.Remove(_device);
                _airMirrorWindow = null;
            }
            // Only the entry with this device id and this run timestamp is removed; entries for
            // other runs of the same device stay.
            _socket.SOSDevices.RemoveAll(aa => aa.DeviceID.Compare(_device.DeviceID) && aa.RunTimestamp == _runTimestamp);
            if (disconnectDevice)
            {
                disConnectDevice(true, true);
            }

            if (openInputCodeWin)
            {
                openInputShareCodeWin();
            }
        }

        /// <summary>
        /// Fetched from AirMirrorManager on first use with the localised display name, and cached
        /// until closeWindow clears it.
        /// </summary>
        AirMirrorViewController getMirrorWindow
        {
            get
            {
                if (_airMirrorWindow == null)
                {
                    var name = "AirMirror_Selector_VDS_Button_Title".LocalString();
                    _airMirrorWindow = AirMirrorManager.ShareInstance.GetItem(_device, name);
                }

                return _airMirrorWindow;
            }
        }

        /// <summary>
        /// Tells the device to stop remote support, closes its pipe and stops the stream,
        /// optionally tells the mirror window, then stops the transfers in flight. Queued tasks
        /// stay in their queues.
        /// </summary>
        void disConnectDevice(bool doMirrorWin = true, bool forcedStop = true)
        {
            if (_device != null)
            {
                _device.PipeWebSocket.SendStopRemoteSupportCmd("");
                _device.PipeWebSocket.Close("BusinessSOSMirrorController.closeWindow");
                _device.AirMirror.Stream.Stop(forcedStop);
            }

            if (doMirrorWin && _airMirrorWindow != null)
            {
                _airMirrorWindow?.WillDisconnect();
            }

            if (_currUploadTask != null)
            {
                _currUploadTask.Stop();
                _currUploadTask = null;
            }

            if (_currDownloadTask != null)
            {
                _currDownloadTask.Stop();
                _currDownloadTask = null;
            }
        }

        void invalidtmrVoipTicker()
        {
            if (_tmrVoipTicker != null)
            {
                _tmrVoipTicker.Invalidate();
                _tmrVoipTicker = null;
            }
        }

        /// <summary>
        /// Shows or hides the voice-state strip under the chat toolbar and moves the web view to
        /// fill the rest of the chat pane with a 1-point inset each side. Example: pane 500 by 600,
        /// toolbar 40 high at y 0, strip 30 high; shown, the web view starts at y 70 and is 530
        /// high; hidden, it starts at 40 and is 560 high.
        /// </summary>
        void setviewVoidState(bool hide)
        {
            var chatSize = viewChat.Frame;
            if (hide)
            {
                viewVoiceState.RemoveFromSuperview();
                webChat.Frame = new CGRect(new CGPoint(1, viewChatTools.Frame.Y + viewChatTools.Frame.Height), new CGSize(chatSize.Width - 2, chatSize.Height - viewChatTools.Frame.Height));
            }
            else
            {
                viewChat.AddSubview(viewVoiceState);
                viewVoiceState.Frame = new CGRect(new CGPoint(0, viewChatTools.Frame.Height + viewChatTools.Frame.Y), new CGSize(chatSize.Width, viewVoiceState.Frame.Height));
                webChat.Frame = new CGRect(new CGPoint(1, viewVoiceState.Frame.Y + viewVoiceState.Frame.Height), new CGSize(chatSize.Width - 2, chatSize.Height - viewChatTools.Frame.Height - viewVoiceState.Frame.Height));
            }
        }

        /// <summary>
        /// Applies a voip state to the UI and the stream. Terminal states release the microphone,
        /// hide the strip, turn voip off on the stream, optionally post a matching tip, and are
        /// stored as None. Accept turns voip on and starts the duration ticker; Call shows the
        /// waiting strip. The finally stores the state and calls StopWait even when the UI update
        /// throws.
        /// </summary>
        void setVoipStatus(VoipStateEnum voipState, bool addTimeTip = true)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        setVoipStatus(voipState, addTimeTip);
                    });
                return;
            }

            try
            {
                // The Finish button shows only during an accepted call and the Cancel button in
                // every other state.
                btnStopVoip.Hidden = voipState != VoipStateEnum.Accept;
                btnCancelVoip.Hidden = voipState == VoipStateEnum.Accept;
                btnVoice.ToObject<tbSpecialButton>().IsSelected = voipState == VoipStateEnum.Call || voipState == VoipStateEnum.Accept;
                // The old ticker is always stopped first, so at most one runs.
                invalidtmrVoipTicker();
                switch (voipState)
                {
                    case VoipStateEnum.Fail:
                    case VoipStateEnum.None:
                    case VoipStateEnum.Cancel:
                    case VoipStateEnum.Refuse:
                    case VoipStateEnum.Finish:
                    case VoipStateEnum.Timeout:
                        AirConfig.Shares.MicrophoneState.Set(_device.DeviceID, false);
                        setviewVoidState(true);
                        setviewVoiceStateBackgroundColor(ThemeColor.BackgroundColor);
                        lblVoipStatus.TextColor = ThemeColor.BlackTextColor;
                        _device.AirMirror.Stream.SetVoip(false);
                        if (addTimeTip)
                        {
                            switch (voipState)
                            {
                                case VoipStateEnum.Finish:
                                    // Duration measured from _voipTick, set when the call was
                                    // accepted: 312 seconds gives "00:05:12".
                                    string strTotalDuration = TimeSpan.FromSeconds(DateTimeHelper.CurrentTotalSeconds(_voipTick)).ToString("c").Substring(0, 8);

                                    addCommonTimeTip("rs_voipcall_endduration_tip", ResourcesHelper.GetImageFile("ic_hint_voice.png"), value: strTotalDuration);
                                    break;
                                case VoipStateEnum.Cancel:
                                    addCommonTimeTip("rs_voice_cancel_request", ResourcesHelper.GetImageFile("ic_hint_voice.png"));
                                    break;
                                case VoipStateEnum.Refuse:
                                    addCommonTimeTip("rs_voice_refuse", ResourcesHelper.GetImageFile("ic_hint_voice.png"));
                                    break;
                                // A failed request and an unanswered one share the timed-out tip.
                                case VoipStateEnum.Fail:
                                case VoipStateEnum.Timeout:
                                    addCommonTimeTip("rs_voice_request_timedout", ResourcesHelper.GetImageFile("ic_hint_voice.png"));
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Storing None lets the next voip button press start a new call instead of
                        // cancelling one.
                        voipState = VoipStateEnum.None;
                        break;
                    case VoipStateEnum.Accept:
                        _device.AirMirror.Stream.SetVoip(true);
                        setviewVoiceStateBackgroundColor(_voipToolBackgroundColor);
                        lblVoipStatus.TextColor = _voipAcceptTextColor;

                        // The label shows 00:00:00 until the first one-second tick replaces it.
                        setVoipStatus(String.Format("SOS_Window_UserJoinVoip_Text".LocalString(), "00:00:00"));
                        _voipTick = System.DateTime.Now;
                        // The selector must match the Export name on tmrTicker_Ticker; the timer
                        // repeats every second.
                        _tmrVoipTicker = NSTimer.CreateScheduledTimer(1, this, new Selector("tmrVoipTicker_Ticker"), null, true);
                        if (addTimeTip)
                        {
                            addCommonTimeTip("rs_voice_connected", ResourcesHelper.GetImageFile("ic_hint_voice_success.png"));
                        }
                        break;
                    case VoipStateEnum.Call:
                        setviewVoidState(false);
                        setviewVoiceStateBackgroundColor(ThemeColor.BackgroundColor);
                        lblVoipStatus.TextColor = ThemeColor.BlackTextColor;
                        setVoipStatus("SOS_WIndow_WaitUserJoinVoip_Text".LocalString(), "", true);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "setVoipStatus");
            }
            finally
            {
                _voipStatus = voipState;
                AirWatch.StopWait(_cntSendVoipStateKey);
            }
        }

        void setviewVoiceStateBackgroundColor(NSColor backgroundColor)
        {
            // The strip draws its own background, so NeedsDisplay forces a redraw with the new
            // colour.
            viewVoiceState.ToObject<WhiteView>().BackgroundColor = backgroundColor;
            viewVoiceState.NeedsDisplay = true;
        }

        /// <summary>
        /// Clears the info table, shows the spinner and fetches device info on a worker thread. The
        /// request carries a fresh pid and a reply is applied only if it echoes that pid, so a
        /// slower reply to an earlier request cannot overwrite a newer one. A null reply still goes
        /// through to show the failure view.
        /// </summary>
        void getDeviceInfo()
        {
            var loadpid = DateTimeHelper.CurrentPid;

            var ds = tbvDeviceInfo.DataSource as TBTableViewDataSourceForDeviceInfo;
            if (ds == null)
            {
                ds = new TBTableViewDataSourceForDeviceInfo();
                tbvDeviceInfo.DataSource = ds;
            }

            ds.Items.Clear();

            showLoadDeviceInfoState(true);

            ThreadManager.ShareInstance.Start("GetRemoteSupportDeviceInfo", () =>
                {
                    var jobj = _device.PipeWebSocket.GetRemoteSupportDeviceInfo(loadpid);
                    //设备返回的client_lpid不是本窗口在请求设备信息时发送的pid时，丢弃
                    if (jobj == null || jobj.GetLong("client_lpid") == loadpid)
                    {
                        loadDeviceInfo(jobj);
                    }
                });

        }

        /// <summary>
        /// true hides the table and spins the indicator; false stops it and shows the table, or the
        /// failure view when isFail is set.
        /// </summary>
        void showLoadDeviceInfoState(bool state, bool isFail = false)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        showLoadDeviceInfoState(state, isFail);
                    });
                return;
            }

            if (isFail)
            {
                scrDeviceInfo.Hidden = true;
                viewLoadDeviceInfoFail.Hidden = false;
            }
            else
            {
                scrDeviceInfo.Hidden = state;
                viewLoadDeviceInfoFail.Hidden = true;
            }

            progLoadDeviceInfo.Hidden = !state;
            if (state)
            {
                progLoadDeviceInfo.StartAnimation(null);
            }
            else
            {
                progLoadDeviceInfo.StopAnimation(null);
            }
        }

        /// <summary>
        /// Fills the info table from device_info, with one row set for iOS remote-support devices
        /// and another for the rest; a blank IsGroup row separates model and system rows from
        /// storage and network rows. SD card rows appear only when sdcard_size is above 0. A
        /// missing reply or missing device_info shows the failure view.
        /// </summary>
        void loadDeviceInfo(JsonObject infos)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        loadDeviceInfo(infos);
                    });
                return;
            }

            if (infos == null)
            {
                showLoadDeviceInfoState(false, true);
            }
            else
            {
                // The data source was installed by initControls and reused by getDeviceInfo, so it
                // is expected to be of this type here.
                var dbs = (tbvDeviceInfo.DataSource as TBTableViewDataSourceForDeviceInfo);

                var lst = new List<AirDeviceInfo>();
                var jdevinfo = infos.GetObject("device_info");
                if (jdevinfo != null)
                {
                    if (_device.DeviceType == AirDeviceType.iOS_RemoteSupport)
                    {
                        //Model
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_model".LocalString(), Value = jdevinfo.GetString("model") });
                        //系统版本
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_os".LocalString(), Value = jdevinfo.GetString("os_version") });

                        lst.Add(new AirDeviceInfo { IsGroup = true });
                        //存储空间
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_storage_size".LocalString(), Value = FileHelper.FormatFileSize(jdevinfo.GetLong("storage_size")) });
                        //可用空间
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_storage_size_free".LocalString(), Value = FileHelper.FormatFileSize(jdevinfo.GetLong("storage_free_size")) });
                        //网络连接状态
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_network_status".LocalString(), Value = jdevinfo.GetBool("use_wifi") ? "Wifi" : "rs_device_info_network_wwan".LocalString() });
                        //屏幕
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_screen_size".LocalString(), Value = string.Format("{0}x{1}", jdevinfo.GetInt("screen_width"), jdevinfo.GetInt("screen_height")) });
                    }
                    else
                    {
                        //Model
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_model".LocalString(), Value = jdevinfo.GetString("model") });
                        //生产厂家
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_manu".LocalString(), Value = jdevinfo.GetString("manu") });
                        //Rom版本
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_rom_version".LocalString(), Value = jdevinfo.GetString("os_version") });

                        lst.Add(new AirDeviceInfo { IsGroup = true });
                        //存储空间
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_storage_size".LocalString(), Value = FileHelper.FormatFileSize(jdevinfo.GetLong("storage_size")) });
                        //可用空间
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_storage_size_free".LocalString(), Value = FileHelper.FormatFileSize(jdevinfo.GetLong("storage_free_size")) });
                        if (jdevinfo.GetLong("sdcard_size") > 0)
                        {
                            //SD卡存储空间
                            lst.Add(new AirDeviceInfo { Title = "Common_DeviceInfo_SDCardStorage".LocalString(), Value = FileHelper.FormatFileSize(jdevinfo.GetLong("sdcard_size")) });
                            //SD卡可用空间
                            lst.Add(new AirDeviceInfo { Title = "Common_DeviceInfo_SDCardAvailable".LocalString(), Value = FileHelper.FormatFileSize(jdevinfo.GetLong("sdcard_free_size")) });
                        }
                        //网络连接状态
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_network_status".LocalString(), Value = jdevinfo.GetBool("use_wifi") ? "Wifi" : "rs_device_info_network_wwan".LocalString() });
                        //屏幕
                        lst.Add(new AirDeviceInfo { Title = "rs_device_info_screen_size".LocalString(), Value = string.Format("{0}x{1}", jdevinfo.GetInt("screen_width"), jdevinfo.GetInt("screen_height")) });

                    }
                    dbs.Items = lst;
                    tbvDeviceInfo.ReloadData();

                    showLoadDeviceInfoState(false);
                }
                else
                {
                    showLoadDeviceInfoState(false, true);
                }

            }
        }

        /// <summary>
        /// Toggles the info panel at the right edge of viewContent: opening starts a fresh fetch
        /// and focuses the table, closing stops the spinner. The button's selected look follows
        /// whether the panel is attached.
        /// </summary>
        void btnUserDevice_Activated(object sender, EventArgs e)
        {
            if (viewUserDeviceInfo.Superview == null)
            {
                getDeviceInfo();
                viewContent.AddSubview(viewUserDeviceInfo);
                viewUserDeviceInfo.Frame = new CGRect(new CGPoint(viewContent.Frame.Width - _cntDeviceInfoFrameWidth, 0), new CGSize(_cntDeviceInfoFrameWidth, viewContent.Frame.Height));
                Window.MakeFirstResponder(tbvDeviceInfo);
            }
            else
            {
                viewUserDeviceInfo.RemoveFromSuperview();
                progLoadDeviceInfo.StopAnimation(null);
            }

            btnUserDevice.ToObject<tbSpecialButton>().IsSelected = viewUserDeviceInfo.Superview != null;
        }


        /// <summary>
        /// Closes the info panel and syncs the button; ObserveValue calls it when focus moves into
        /// the chat.
        /// </summary>
        void hideviewUserDeviceInfo()
        {
            viewUserDeviceInfo.RemoveFromSuperview();
            progLoadDeviceInfo.StopAnimation(null);
            btnUserDevice.ToObject<tbSpecialButton>().IsSelected = viewUserDeviceInfo.Superview != null;
        }

        /// <summary>
        /// Opens System Preferences at the microphone privacy pane so the user can grant access
        /// after a denial.
        /// </summary>
        void openPrivacy_Microphone()
        {
            NSUrl installUrl = NSUrl.FromString("x-apple.systempreferences:com.apple.preference.security?Privacy_Microphone");
            NSWorkspace.SharedWorkspace.OpenUrl(installUrl);
        }

        /// <summary>
        /// Runs action once microphone access is granted. When not already authorized,
        /// _accessGranted is 1 until the system answers; the answer handler may run on another
        /// thread, which is why the prompt it can show re-posts itself to the main thread. A grant
        /// runs action, a denial offers the settings pane.
        /// </summary>
        void authorizeMicroPhoneUse(Action action, string msg)
        {
            if (AVCaptureDevice.GetAuthorizationStatus(AVMediaType.Audio) != AVAuthorizationStatus.Authorized)
            {
                _accessGranted = 1;
                AVCaptureDevice.RequestAccessForMediaType(AVMediaType.Audio, accessGranted =>
                    {
                        if (accessGranted)
                        {
                            _accessGranted = 2;
                        }
                        else
                        {
                            _accessGranted = 3;
                        }

                        if (_accessGranted == 2)
                        {
                            action?.Invoke();
                        }
                        else
                        {
                            showOpenPrivacy_Microphone(msg);
                        }
                    });
            }
            else
            {
                _accessGranted = 2;
                action?.Invoke();
            }
        }

        /// <summary>
        /// Voip button: disabled while handling the press and re-enabled in finally. It refuses
        /// without a default input device. Before macOS 10.14 it starts at once; later, a first
        /// press requests permission, a pending request ignores the press, a grant starts the call
        /// and a denial offers the settings pane.
        /// </summary>
        void btnVoice_Activated(object sender, EventArgs e)
        {
            btnVoice.Enabled = false;

            try
            {
                #region 调音状态处理
                // A device id of 0 means there is no default audio input device.
                var defaultDeviceId = AudioUnit.AudioUnit.GetCurrentInputDevice();
                if(defaultDeviceId == 0)
                {
                    showOkAlert("SOS_Window_NotInputDevice_Text".LocalString(), true);
                    setbtnVoiceEnabled();
                    return;
                }

                if (SeldeVia.Common.IsLessMacOS10x14())
                {
                    startVoip();
                }
                else
                {
                    switch (_accessGranted)
                    {
                        case 0:
                            authorizeMicroPhoneUse(startVoip, "SOS_Window_Microphone_Voip_Access_Denied_Text".LocalString());
                            break;
                        case 1:
                            //have request permission, 毋需处理
                            break;
                        case 2:
                            startVoip();
                            break;
                        default:
                            showOpenPrivacy_Microphone("SOS_Window_Microphone_Voip_Access_Denied_Text".LocalString());
                            break;
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "btnVoice_Activated");
            }
            finally
            {
                btnVoice.Enabled = true;
            }
        }

        void setbtnVoiceEnabled()
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        setbtnVoiceEnabled();
                    });
                return;
            }

            btnVoice.Enabled = true;
        }

        /// <summary>
        /// Shows the alert as a sheet on this window from the main thread, runs its Action with the
        /// pressed button's code, then orders out the alert window.
        /// </summary>
        void showAlert(AirAlert alert)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        showAlert(alert);
                    });
                return;
            }

            alert.Alert.BeginSheetForResponse(this.Window, (code) =>
                {
                    alert.Action?.Invoke(code);
                    if (alert.Alert.Window != null || alert.Alert.Window != null)
                    {
                        alert.Alert.Window.OrderOut(null);
                    }
                });
        }

        /// <summary>
        /// Voip button logic. A pending call is cancelled locally and on the device; an accepted
        /// call asks to confirm ending. Otherwise, if the shared microphone is free, it reserves
        /// it, shows Call and on a worker thread sends the request: if delivered it waits up to 60
        /// seconds and, if still Call, times out on both sides; if sending failed and the state is
        /// still Call, it shows Fail.
        /// </summary>
        void startVoip()
        {
            var state = _voipStatus;
            if (VoipStateEnum.Call == state)
            {
                setVoipStatus(VoipStateEnum.Cancel);
                _device.PipeWebSocket.SendVoipState(VoipStateEnum.Cancel, false);
                return;
            }
            else if (VoipStateEnum.Accept == state)
            {
                cancelVoip();
                return;
            }

            // MicrophoneState is shared application-wide, so a recording or call in another window
            // blocks this call.
            if (AirConfig.Shares.MicrophoneState.IsUsing)
            {
                showOkAlert("SOS_Window_CantVoip_Text".LocalString(), true);
                return;
            }

            AirAudioPlayTask.ShareInstance.Stop(_device.DeviceID);
            AirConfig.Shares.MicrophoneState.Set(_device.DeviceID, true);
            setVoipStatus(VoipStateEnum.Call);

            // The worker runs under _cntSendVoipStateKey, the same key the answer wait uses and
            // setVoipStatus passes to StopWait.
            ThreadManager.ShareInstance.Start(_cntSendVoipStateKey, () =>
                {
                    if (_device.PipeWebSocket.SendVoipState(VoipStateEnum.Call, true))
                    {
                        startWaitVoiceTimer();
                        // The state is checked again after the wait, since an accept, refusal or
                        // cancel may have moved it away from Call meanwhile.
                        if (_voipStatus == VoipStateEnum.Call)
                        {
                            _device.PipeWebSocket.SendVoipState(VoipStateEnum.Timeout, false);
                            setVoipStatus(VoipStateEnum.Timeout);
                        }
                    }
                    else if (_voipStatus == VoipStateEnum.Call)
                    {
                        setVoipStatus(VoipStateEnum.Fail);
                    }
                });
        }

        void startWaitVoiceTimer()
        {
            AirWatch.StartWait(_cntWaitVoiceTime, _cntSendVoipStateKey);
        }

        /// <summary>
        /// The Finish button acts only during an accepted call, and then only after confirmation.
        /// </summary>
        void btnStopVoip_Activated(object sender, EventArgs e)
        {
            if (_voipStatus == VoipStateEnum.Accept)
            {
                cancelVoip();
            }
        }

        /// <summary>
        /// Cancel button: ends an accepted call after confirmation; in any other state it cancels
        /// locally first and then tells the device.
        /// </summary>
        void btnCancelVoip_Activated(object sender, EventArgs e)
        {
            if (_voipStatus == VoipStateEnum.Accept)
            {
                cancelVoip();
            }
            else
            {
                setVoipStatus(VoipStateEnum.Cancel);//利用状态通知的回调 来通知实际转态，如 send失败、接收方拒绝等
                _device.PipeWebSocket.SendVoipState(VoipStateEnum.Cancel, false);
            }
        }

        /// <summary>
        /// Confirmation sheet; OK sends Finish to the device and then applies Finish locally, which
        /// posts the duration tip.
        /// </summary>
        void cancelVoip()
        {
            AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), "SOS_Window_Stop_Voip_Text".LocalString());
            alert.Action = delegate(nint code)
            {
                if (code == AirAlert.DefaultButton)
                {
                    _device.PipeWebSocket.SendVoipState(VoipStateEnum.Finish, false);
                    setVoipStatus(VoipStateEnum.Finish);
                }
            };

            showAlert(alert);
        }

        /// <summary>
        /// isTip true shows the message in a balloon over the chat pane; false shows a modal OK
        /// sheet.
        /// </summary>
        void showOkAlert(string msg, bool isTip = false)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        showOkAlert(msg, isTip);
                    });
                return;
            }
            if (isTip)
            {
                guidChat.ShowTip("showOkAlert", viewChat, msg, 3, null);
            }
            else
            {
                AirAlert alert = new AirAlert("", "Common_OK".LocalString(), msg);
                showAlert(alert);
            }
        }

        /// <summary>
        /// The check label is shown while the microphone is probed and hidden once the probe ends.
        /// </summary>
        void showlblCheckRecording(bool hidden)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        showlblCheckRecording(hidden);
                    });
                return;
            }

            lblCheckRecording.Hidden = hidden;
        }

        /// <summary>
        /// On a worker thread: shows the check label, probes the microphone, then records mono AAC
        /// at 44.1 kHz into a timestamped cache file for at most 60 seconds and shows the popover
        /// once recording starts. exceptionAction gets true only when the probe fails; every other
        /// path, including normal start and recorder errors, reaches the finally with false.
        /// </summary>
        void startVoiceRecording(Action<bool> exceptionAction)
        {
            ThreadManager.ShareInstance.Start("startVoiceRecording", () =>
                {
                    showlblCheckRecording(false);
                    if (!checkMicrophoneState())
                    {
                        showOkAlert("SOS_Window_Microphone_Invalid_Text".LocalString(), true);
                        exceptionAction?.Invoke(true);
                        return;
                    }
                    showlblCheckRecording(true);
                    try
                    {
                        // Reset to 0 so a stop by the recorder's own limit, with no
                        // stopVoiceRecording call, is read as the full 60 seconds.
                        _audioRecTime = 0;
                        // File name is the device's cache folder, the current Unix time in
                        // milliseconds and the .aac extension.
                        _tmpFileOfAudioRec = string.Format("{0}/{1}.aac", SeldeVia.Folder.GetCacheFolder(_device.DeviceID), DateTimeHelper.CurrentUnixMilliseconds.ToString());

                        var recordSettings = new AudioSettings
                        {
                            Format = AudioFormatType.MPEG4AAC,
                            SampleRate = 44100.0d,
                            NumberChannels = 1,
                            AudioQuality = AVAudioQuality.High,
                            LinearPcmBitDepth = 8,
                            LinearPcmFloat = true
                        };
                        NSError err;

                        var recordFile = NSUrl.FromFilename(_tmpFileOfAudioRec);
                        _audioRecorder = AVAudioRecorder.Create(recordFile, recordSettings, out err);
                        if (err != null)
                        {
                            Log.Warning(string.Format("Init audioRecorder error->{0}", err.ToString()), "AirAudioRecorder");
                            stopVoiceRecording(true);
                            return;
                        }

                        // RecordFor stops the recorder on its own after 60 seconds. If prepare or
                        // record fails the popover is not shown and the microphone state below is
                        // set from Recording.
                        if (_audioRecorder.PrepareToRecord() && _audioRecorder.RecordFor(_cntAudioRecordTime))
                        {
                             setVoiceStatus(true);
                        }

                         AirConfig.Shares.MicrophoneState.Set(_device.DeviceID, _audioRecorder.Recording);
                        // Removing before adding keeps a single FinishedRecording subscription on
                        // the recorder.
                        _audioRecorder.FinishedRecording -= audioRecorder_FinishedRecording;
                        _audioRecorder.FinishedRecording += audioRecorder_FinishedRecording;
                    }
                    catch (Exception ex)
                    {

                        Log.Warning(ex, "startVoiceRecording");
                    }
                    finally
                    {
                        exceptionAction?.Invoke(false);
                    }
                });
        }

        /// <summary>
        /// Probes the microphone by starting a throwaway recording with metering and reporting
        /// whether Record succeeded. The probe file is deleted in the finally on every path.
        /// </summary>
        bool checkMicrophoneState()
        {
            bool result = false;
            var tmpFileOfAudioRec = string.Format("{0}/{1}.aac", SeldeVia.Folder.GetCacheFolder(_device.DeviceID), DateTimeHelper.CurrentUnixMilliseconds.ToString());

            try
            {
                var recordSettings = new AudioSettings
                {
                    Format = AudioFormatType.MPEG4AAC,
                    SampleRate = 44100.0d,
                    NumberChannels = 1,
                    AudioQuality = AVAudioQuality.High,
                    LinearPcmBitDepth = 8,
                    LinearPcmFloat=true
                };
                NSError err;
                var recordFile = NSUrl.FromFilename(tmpFileOfAudioRec);
                var audioRecorder = AVAudioRecorder.Create(recordFile, recordSettings, out err);
                if(err==null)
                {
                    audioRecorder.MeteringEnabled = true;
                    result = audioRecorder.Record();
                    Log.Information("checkMicrophoneState.Record ={0}", result);
                }

                audioRecorder?.Stop();
                audioRecorder?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "checkMicrophoneState");
            }
            finally
            {
                tmpFileOfAudioRec.DeleteFile();
            }
                
            return result;
        }

        /// <summary>
        /// Fires when a recording stops, by limit or by stopVoiceRecording. It releases the
        /// microphone and closes the popover; unless the recording was discarded (-1) it converts
        /// the AAC file with the bundled ffmpeg to AMR-NB, mono, 8 kHz, 7.95 kbit/s, and uploads
        /// the result as an audio message, then deletes the AAC file.
        /// </summary>
        void audioRecorder_FinishedRecording(object s1, AVStatusEventArgs e1)
        {
            AirConfig.Shares.MicrophoneState.Set(_device.DeviceID, false);
            setVoiceStatus(false);
            if (_audioRecTime != -1 && _tmpFileOfAudioRec.IsNotEmpty() && File.Exists(_tmpFileOfAudioRec))
            {
                try
                {
                    var appname = "../Resources/Frameworks/ffmpeg";
                    var realamrfile = string.Format("{0}/{1}.amr", SeldeVia.Folder.GetCacheFolder(_device.DeviceID), DateTimeHelper.CurrentUnixMilliseconds);
                    // Each single quote in a path becomes '\'' so every path stays one argument
                    // inside its single-quoted slot; ffmpeg output is discarded and -y overwrites
                    // an existing target.
                    var cmd = string.Format("'{0}' -i '{1}' -c:a libopencore_amrnb -ac 1 -ar 8000 -b:a 7.95K -y '{2}' >/dev/null", appname, _tmpFileOfAudioRec.Replace("'", "'\\''"), realamrfile.Replace("'", "'\\''"));
                    AirHelper.DoTaskWaitUntilExit("/bin/bash", new string[] { "-c", cmd });
                    if (File.Exists(realamrfile))
                    {
                        var taskItem = getNewTaskInfo(_device, realamrfile, DateTimeHelper.CurrentUnixMilliseconds);
                        taskItem.Type = TaskTypeEnum.Audio;
                        // A value of 0 means the recorder stopped at its limit, so the message is
                        // given the full 60 seconds.
                        taskItem.Duration = _audioRecTime == 0 ? _cntAudioRecordTime : _audioRecTime;
                        taskItem.FileType = TaskFileTypeEnum.Audio;
                        taskItem.IsRead = true;
                        addUploadTask(taskItem);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "audioRecorder_FinishedRecording");
                }

                _tmpFileOfAudioRec.DeleteFile();
            }

        }

        /// <summary>
        /// Builds the recording popover on first use, and only then posts the start-recording tip,
        /// and anchors it under the record button. With ApplicationDefined behaviour it stays open
        /// until setVoiceStatus closes it.
        /// </summary>
        void showPopoverVoice()
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        showPopoverVoice();
                    });
                return;
            }

            if (_popoverVoice == null)
            {
                addCommonTimeTip("SOS_Window_StartRecordVoice_Tip", ResourcesHelper.GetImageFile("ic_voice_start.png"));
                var viewframe = viewRecording.Frame;
                _popoverVoice = new tbNSPopover();
                var contentview = new NSViewController()
                {
                    View = new tbPopoverView(viewframe, ThemeColor.White)
                };
                contentview.View.AddSubview(viewRecording);
                _popoverVoice.ContentViewController = contentview;
                _popoverVoice.Behavior = NSPopoverBehavior.ApplicationDefined;
                _popoverVoice.Animates = true;
            }

            _popoverVoice.Show(btnSendAudio.Bounds, btnSendAudio, NSRectEdge.MinYEdge);
        }

        /// <summary>
        /// true selects the record button, animates the recording image and shows the popover;
        /// false closes the popover and disposes the recorder.
        /// </summary>
        void setVoiceStatus(bool state)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        setVoiceStatus(state);
                    });
                return;
            }

            btnSendAudio.ToObject<tbSpecialButton>().IsSelected = state;
            imgRecording.Animates = state;
            if (state)
            {
                showPopoverVoice();
            }
            else
            {
                if (_popoverVoice != null && _popoverVoice.Shown)
                {
                    _popoverVoice.Close();
                }

                if (_audioRecorder != null)
                {
                    _audioRecorder.Dispose();
                }

                _audioRecorder = null;
            }
        }

        /// <summary>
        /// cancelVoice true marks the recording -1 and deletes its file so FinishedRecording
        /// discards it. Otherwise the length is rounded and 0 seconds shows a too-short balloon and
        /// is also discarded. Stopping the recorder raises FinishedRecording, which does the
        /// upload. With no recorder only the UI is reset. The record button is always re-enabled.
        /// </summary>
        void stopVoiceRecording(bool cancelVoice)
        {
            try
            {
                if (_audioRecorder != null)
                {
                    if (cancelVoice)
                    {
                        _audioRecTime = -1;
                        _tmpFileOfAudioRec.DeleteFile();
                    }
                    else
                    {
                        // Rounded half away from zero: 0.4 seconds gives 0 and is too short, 2.5
                        // seconds gives 3.
                        var time = (int)Math.Round(_audioRecorder.currentTime, MidpointRounding.AwayFromZero);
                        if (time == 0)
                        {
                            guidChat.ShowTip("stopVoiceRecording", viewChat, "SOS_Window_VoiceRecording_TooShort_Text".LocalString(), 3, null);
                            _audioRecTime = -1;
                        }
                        else
                        {
                            _audioRecTime = time;
                        }
                    }

                    _audioRecorder?.Stop();
                    _audioRecorder?.Dispose();
                    _audioRecorder = null;
                }
                else
                {
                    setVoiceStatus(false);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "stopVoiceRecording");
            }
            finally
            {
                setbtnSendAudioEnabled(true);
            }
        }

        void setbtnSendAudioEnabled(bool enabled)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        setbtnSendAudioEnabled(enabled);
                    });
                return;
            }

            btnSendAudio.Enabled = enabled;
        }

        /// <summary>
        /// Callback from startVoiceRecording: true means the microphone probe failed, so the check
        /// label is hidden and the microphone released. The record button is always re-enabled.
        /// </summary>
        void startVoiceRecordingException(bool invalidMicrophone)
        {
            if (invalidMicrophone)
            {
                showlblCheckRecording(true);
                AirConfig.Shares.MicrophoneState.Set(_device.DeviceID, false);
            }

            setbtnSendAudioEnabled(true);
        }

        /// <summary>
        /// Record button toggle. With no recorder it checks for an input device and a free
        /// microphone, reserves the microphone and starts recording once permission allows, with
        /// the same permission states as the voip button. Early refusals throw so the catch
        /// re-enables the button. While recording, a press stops and sends.
        /// </summary>
        void btnSendAudio_Activated(object sender, EventArgs e)
        {
            setbtnSendAudioEnabled(false);
            if (_audioRecorder == null)
            {
                try
                {
                    guidChat.HideTip("btnSendAudio_Activated");
                    AirAudioPlayTask.ShareInstance.Stop(_device.DeviceID);
                    var defaultDeviceId = AudioUnit.AudioUnit.GetCurrentInputDevice();
                    if (defaultDeviceId == 0)
                    {
                        showOkAlert("SOS_Window_NotInputDevice_Text".LocalString(), true);
                        throw new Exception("no input audio device!");
                    }

                    if (AirConfig.Shares.MicrophoneState.IsUsing)
                    {
                        showOkAlert("SOS_Window_CantRecording_Text".LocalString(), true);
                        throw new Exception("microphone in use!");
                    }

                    // The microphone is reserved before permission is known; the denial path
                    // releases it in showOpenPrivacy_Microphone.
                    AirConfig.Shares.MicrophoneState.Set(_device.DeviceID, true);
                    if (SeldeVia.Common.IsLessMacOS10x14())
                    {
                        startVoiceRecording(startVoiceRecordingException);
                    }
                    else
                    {
                        switch (_accessGranted)
                        {
                            case 0:
                                authorizeMicroPhoneUse(() =>
                                {
                                    startVoiceRecording(startVoiceRecordingException);
                                }, "SOS_Window_Microphone_Voice_Access_Denied_Text".LocalString());
                                break;
                            case 1:
                                //have request permission, 毋需处理
                                break;
                            case 2:
                                startVoiceRecording(startVoiceRecordingException);
                                break;
                            default:
                                showOpenPrivacy_Microphone("SOS_Window_Microphone_Voice_Access_Denied_Text".LocalString());
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    startVoiceRecordingException(false);
                    Log.Warning(ex, "btnSendAudio_Activated");
                }
            }
            else
            {
                stopVoiceRecording(false);
            }
        }

        /// <summary>
        /// Releases the microphone and re-enables the record button, then offers to open the
        /// privacy settings; only the default button opens them.
        /// </summary>
        void showOpenPrivacy_Microphone(string msg)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        showOpenPrivacy_Microphone(msg);
                    });
                return;
            }

            AirConfig.Shares.MicrophoneState.Set(_device.DeviceID, false);
            setbtnSendAudioEnabled(true);
            AirAlert alert = new AirAlert("", "Common_OK".LocalString(), "Common_Cancel".LocalString(), msg);
            alert.Action = delegate(nint code)
            {
                if (code == AirAlert.DefaultButton)
                {
                    openPrivacy_Microphone();
                }
            };
            showAlert(alert);
        }

        void btnSend_Activated(object sender, EventArgs e)
            {
                sendText();
            }

        /// <summary>
        /// Adds a received item to the page and the task list; only non-text items still awaiting
        /// download (Not_Confirm) are queued and started.
        /// </summary>
        void addDownloadTask(TaskInfo taskItem)
        {
            addTask(taskItem);
            if (taskItem.Type != TaskTypeEnum.Text && taskItem.Status == TaskStatusEnum.Not_Confirm)
            {
                queueDownloads.Enqueue(taskItem);
                startDownloadTask();
            }
        }

        Queue<TaskInfo> queueDownloads
        {
            get
            {
                if (_queueDownload == null)
                {
                    _queueDownload = new Queue<TaskInfo>();
                }
                return _queueDownload;
            }
        }

        Queue<TaskInfo> queueUploads
        {
            get
            {
                if (_queueUpload == null)
                {
                    _queueUpload = new Queue<TaskInfo>();
                }
                return _queueUpload;
            }
        }

        /// <summary>
        /// Clear resets the task's transfer state before it is shown again; the task then joins the
        /// back of the download queue and starts if nothing else is downloading.
        /// </summary>
        void retryDownloadTask(TaskInfo taskItem)
        {
            //重试时，给予新的id
            taskItem.TaskIndex = allTasksList.Count > 0 ? allTasksList.Max(a => a.TaskIndex) + 1 : 0;
            taskItem.Clear();
            taskItem.IsRetry = true;//重试
            refreshWebViewContent(taskItem);
            queueDownloads.Enqueue(taskItem);
            startDownloadTask(false);
        }

        /// <summary>
        /// Without an open SOS socket the retry fails at once; otherwise the task is renumbered,
        /// reset, queued at the back and started if no file upload is running.
        /// </summary>
        void retryUploadTask(TaskInfo taskItem)
        {
            if (!_device.IsOpenSOSWebSocket)
            {
                taskItem.Status = TaskStatusEnum.Failed;
                refreshWebViewContent(taskItem);
                return;
            }

            //重试时，给予新的id
            taskItem.TaskIndex = allTasksList.Count > 0 ? allTasksList.Max(a => a.TaskIndex) + 1 : 0;
            taskItem.Clear();
            taskItem.IsRetry = true;//重试
            refreshWebViewContent(taskItem);
            queueUploads.Enqueue(taskItem);
            startUploadTask(false);
        }

        /// <summary>
        /// Registers a new task: assigns one past the highest TaskIndex (0 for the first; indices 0
        /// to 4 give 5), attaches the device, inserts it into the database and page, then appends
        /// it. Auto-play and history paging depend on this ordering.
        /// </summary>
        void addTask(TaskInfo taskItem)
        {
            taskItem.Device = _device;
            taskItem.TaskIndex = allTasksList.Count > 0 ? allTasksList.Max(a => a.TaskIndex) + 1 : 0;
            taskItem.TransferFrom = AirTransferFrom.RemoteSupport;
            refreshWebViewContent(taskItem, true);
            allTasksList.Add(taskItem);
        }

        List<TaskInfo> allTasksList
        {
            get
            {
                if (_lstTasks == null)
                {
                    _lstTasks = new List<TaskInfo>();
                }

                return _lstTasks;
            }
        }

        /// <summary>
        /// Starts the next queued download when none is running; newTask true first clears the slot
        /// of the download that just ended. Items marked Cancel are dropped by recursing to the
        /// next. While the SOS socket is closed nothing starts and items stay queued.
        /// </summary>
        void startDownloadTask(bool newTask = false)
        {
            if (newTask)
            {
                _currDownloadTask = null;
            }

            if (!_device.IsOpenSOSWebSocket)
            {
                return;
            }

            if (_currDownloadTask == null && queueDownloads.Count > 0)
            {
                TaskInfo taskItem = queueDownloads.Dequeue();
                if (taskItem.Status == TaskStatusEnum.Cancel)
                {
                    startDownloadTask(true);
                    return;
                }

                _currDownloadTask = new TaskAction(taskItem, taskUpdate)
                {
                    Socket = _socket
                };
                // TaskAction reports progress and completion back through taskUpdate.
                _currDownloadTask.Start();
            }
        }

        /// <summary>
        /// New uploads go through addTask first, so they are visible in the page before being
        /// queued.
        /// </summary>
        void addUploadTask(TaskInfo taskItem)
        {
            addTask(taskItem);
            queueUploads.Enqueue(taskItem);
            startUploadTask();
        }

        /// <summary>
        /// Upload counterpart of startDownloadTask. While the socket is closed, every queued upload
        /// is marked Failed and shown. Text is sent on a worker thread without occupying
        /// _currUploadTask; no reply or code 0 marks it Failed, and it then moves to the next item.
        /// Files run through a TaskAction like downloads.
        /// </summary>
        void startUploadTask(bool newTask = false)
        {
            if (newTask)
            {
                _currUploadTask = null;
            }

            if (!_device.IsOpenSOSWebSocket)
            {
                while (queueUploads.Count > 0)
                {
                    TaskInfo taskItem = queueUploads.Dequeue();
                    taskItem.Status = TaskStatusEnum.Failed;
                    refreshWebViewContent(taskItem);
                }

                return;
            }

            if (_currUploadTask == null && queueUploads.Count > 0)
            {
                TaskInfo task = queueUploads.Dequeue();
                if (task.Status == TaskStatusEnum.Cancel)
                {
                    startUploadTask(true);
                    return;
                }

                if (task.Type == TaskTypeEnum.Text)
                {
                    ThreadManager.ShareInstance.Start("startTask", () =>
                        {
                            JsonObject dictdata = _device.PipeWebSocket.SendRemoteSupportText(task);
                            if (dictdata == null || dictdata.GetInt("code") == 0)
                            {
                                task.Status = TaskStatusEnum.Failed;
                            }
                            else
                            {
                                task.Status = TaskStatusEnum.Completed;
                            }

                            refreshWebViewContent(task);
                            startUploadTask(true);
                        });

                }
                else
                {
                    _currUploadTask = new TaskAction(task, taskUpdate)
                    {
                        Socket = _socket
                    };
                    _currUploadTask.Start();
                }

            }
        }

        /// <summary>
        /// Posts a system notification for a received item; clicking it activates this window. Text
        /// shows its body, audio a received-voice message with the device name, other files the
        /// device and file names.
        /// </summary>
        void recvFileNotify(TaskInfo task)
        {
            if (task.Type == TaskTypeEnum.Text)
            {
                _socket.CreateCustomNotify(_device, task.Body, activateWindow);
                return;
            }

            String strFileName = "";
            if (task.FileType == TaskFileTypeEnum.Audio)
            {
                strFileName = string.Format("SOS_Window_RecvVoice_Text".LocalString(), task.Device.Name);
            }
            else
            {
                strFileName = string.Format("SOS_Window_RecvFile_Text".LocalString(), task.Device.Name, task.FileName);
            }

            _socket.CreateCustomNotify(_device, strFileName, activateWindow);
        }

        /// <summary>
        /// Ignored once closeWindow has run; otherwise brings the window to the front and makes it
        /// key.
        /// </summary>
        void activateWindow()
        {
            if (!_closeWindow)
            {
                if (Window != null)
                {
                    Window.MakeKeyAndOrderFront(null);
                    Window.OrderFront(null);
                }
            }
        }

        /// <summary>
        /// TaskAction callback. On Failed, Completed, Cancel or Stop it frees the matching slot and
        /// starts the next item. A finished download raises a notification; a finished upload is
        /// announced to the device with SendRemoteSupportFile and marked Failed if the announcement
        /// gets no reply or code 0. Every call refreshes the page.
        /// </summary>
        void taskUpdate(TaskInfo sender, EventArgs e)
        {
            TaskInfo task = sender;
            if (task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Stop)
            {
                if (task.IsDownload)
                {
                    startDownloadTask(true);
                    if (task.Status == TaskStatusEnum.Completed)
                    {
                        recvFileNotify(task);
                    }
                }
                else
                {
                    if (task.Status == TaskStatusEnum.Completed)
                    {
                        JsonObject dictdata = _device.PipeWebSocket.SendRemoteSupportFile(task);
                        if (dictdata == null || dictdata.GetInt("code") == 0)
                        {
                            task.Status = TaskStatusEnum.Failed;
                        }
                    }

                    startUploadTask(true);
                }
            }

            refreshWebViewContent(task);
        }

        /// <summary>
        /// Styles the title-bar device button with the device name and places it at the right of
        /// the title strip, widening it to its content width plus 8 when needed. Example: superview
        /// 600 high, button 30 high: y = 600 − 42 + 6 = 564, x = superview width − button width −
        /// 6.
        /// </summary>
        void setbtnUserDeviceInfo()
        {
            var btn = btnUserDevice as tbSpecialButton;
            btn.Title = _device.Name;
            btn.Image = "sos_deviceinfo_sel.png".LocalImage();
            btn.DisabledImage = "sos_deviceinfo_gray".LocalImage();
            btn.MouseDownImage = "sos_deviceinfo_gray".LocalImage();
            btn.RightImage = "btn_user_more.png".LocalImage();
            btn.CanDrawRightImage = true;
            btn.SelectedTextColor = ThemeColor.White;
            btn.NormalTextColor = ThemeColor.White;
            btn.MouseHoverTextColor = ThemeColor.White;
            btn.DisableTextColor = ThemeColor.BlackTextColor;
            btn.CanMouseDownBackground = false;
            btn.DrawLineColor = ThemeColor.White;
            btn.AllowsDrawSelectedLine = true;


            var btnFrame = btnUserDevice.Frame.Size;
            var frameSize = btnUserDevice.Superview.Frame;
            if (btn.MaxWidth > btnFrame.Width)
            {
                btn.SetFrameSize(new CGSize(btn.MaxWidth + 8, btnFrame.Height));
            }

            btn.SetFrameOrigin(new CGPoint(frameSize.Width - btn.Frame.Width - 6, frameSize.Height - _cntTitleHeight + (_cntTitleHeight - btn.Frame.Height) / 2).ToInt());
        }

        /// <summary>
        /// Clears each button's base image and gives it separate normal and hover images, with a
        /// selected image for the two toggle buttons; the recording image is an animated GIF.
        /// </summary>
        void initControlImages()
        {
            var btnSendFile = this.btnSendFile as tbSpecialButton;
            btnSendFile.Image = null;
            btnSendFile.MouseExitImage = "sos_send_file.png".LocalImage();
            btnSendFile.MouseHoverImage = "sos_send_file_sel.png".LocalImage();
            btnSendFile.CanMouseDownBackground = false;

            var btnSendPic = this.btnSendPic as tbSpecialButton;
            btnSendPic.Image = null;
            btnSendPic.MouseExitImage = "sos_send_pic.png".LocalImage();
            btnSendPic.MouseHoverImage = "sos_send_pic_sel.png".LocalImage();
            btnSendPic.CanMouseDownBackground = false;

            var btnSendAudio = this.btnSendAudio as tbSpecialButton;
            btnSendAudio.Image = null;
            btnSendAudio.MouseExitImage = "ic_sos_voice.png".LocalImage();
            btnSendAudio.MouseHoverImage = "ic_sos_voice_sel.png".LocalImage();
            btnSendAudio.SelectedImage = "ic_sos_voice_sel.png".LocalImage();
            btnSendAudio.CanMouseDownBackground = false;

            var btnVoice = this.btnVoice as tbSpecialButton;
            btnVoice.Image = null;
            btnVoice.MouseExitImage = "sos_voip_gray.png".LocalImage();
            btnVoice.MouseHoverImage = "sos_voip_blue.png".LocalImage();
            btnVoice.SelectedImage = "sos_voip_blue.png".LocalImage();
            btnVoice.CanMouseDownBackground = false;

            imgRecording.Image = ResourcesHelper.GetResourceGifImage("voice.gif", true);
            var btnCancelRec = this.btnCancelRec as tbSpecialButton;
            btnCancelRec.Image = null;
            btnCancelRec.MouseExitImage = "btn_voice_cancel_nor.png".LocalImage();
            btnCancelRec.MouseHoverImage = "btn_voice_cancel_hover.png".LocalImage();
            btnCancelRec.CanMouseDownBackground = false;
            var btnOkRec = this.btnOkRec as tbSpecialButton;
            btnOkRec.Image = null;
            btnOkRec.MouseExitImage = "btn_voice_send_hover.png".LocalImage();
            btnOkRec.MouseHoverImage = "btn_voice_send_hover.png".LocalImage();
            btnOkRec.CanMouseDownBackground = false;

            imgVoipStatus.Image =  "ic_hint_voice.png".LocalImage();
        }

        /// <summary>
        /// Configures the window chrome, replaces the title bar with a custom title view holding
        /// the device button, lays out viewMain and the panes, styles the chat box and device
        /// table, loads the chat page and finally attaches the mirror.
        /// </summary>
        void initControls()
        {
            CGRect defaultFrame;
            NSWindow rsWindow = Window;

            // Title bar height is frame height minus content height; e.g. 622 − 600 = 22.
            nfloat titleBarHeight = rsWindow.Frame.Height - rsWindow.ContentView.Frame.Size.Height;

            rsWindow.AcceptsMouseMovedEvents = true;
            rsWindow.HasShadow = true;
            rsWindow.IsOpaque = false;
            rsWindow.MovableByWindowBackground = true;
            rsWindow.Delegate = new TBWindowDelegate(40);
            Window.Identifier = "sos_main_window";
            rsWindow.Level = NSWindowLevel.Normal;
            rsWindow.ReleasedWhenClosed = true;
            rsWindow.CollectionBehavior = NSWindowCollectionBehavior.FullScreenNone;

            // Subtracting the title bar height makes the whole window frame 600 high rather than
            // just its content.
            Window.SetContentSize(new CGSize(_contentSize.Width, _contentSize.Height - titleBarHeight));
            ShouldCascadeWindows = false;
            this.ToCenter();

            defaultFrame = Window.Frame;
            var titleView = new TBTitleView(new CGSize(defaultFrame.Width, _cntTitleHeight), _cntTitleHeight, StandWindowButtonEnum.All)
            {
                BackgroundColor = ThemeColor.BackgroundColor,
                CornerRadius = 4.0f,
                DrawLeftBar = false,
                DrawTitleBar = true,
                Title = string.Format("SOS_Window_Title_Text".LocalString(), _device.AccountId.Length > 0 ? _device.AccountId : _device.SOSCode),
                TitleColor = ThemeColor.White,
                TitleFont = ThemeFont.SystemFontRegular,
                TitleBackgroundImage = "top.png",
                DrawGarroVikLogo = false
            };

            defaultFrame = rsWindow.ContentView.Frame;
            titleView.ButtonRect = titleView.NormalButtonRect;
            titleView.Frame = new CGRect(CGPoint.Empty, new CGSize(defaultFrame.Size.Width, defaultFrame.Size.Height + titleBarHeight));
            Window.SetTitleView(titleView, true);

            defaultFrame = titleView.Frame;
            titleView.AddSubview(btnUserDevice);
            // The standard close button is routed to btnClose_Activated, so closing always goes
            // through the confirmation sheet.
            rsWindow.StandWindowButtonHide(NSWindowButton.CloseButton, btnClose_Activated);
            rsWindow.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
            rsWindow.StandWindowButtonHide(NSWindowButton.ZoomButton);
            rsWindow.StandWindowButtonHide(NSWindowButton.FullScreenButton);

            // viewMain fills the content below the custom title strip: content height plus title
            // bar height plus 2, minus the 42-point strip.
            viewMain.Frame = new CGRect(CGPoint.Empty, new CGSize(rsWindow.ContentView.Frame.Size.Width, rsWindow.ContentView.Frame.Size.Height + titleBarHeight + 2 - _cntTitleHeight));
            viewMain.ToObject<WhiteView>().BackgroundColor = ThemeColor.BackgroundColor;
            viewMain.ToObject<WhiteView>().CanMoveWindow = false;

            // The mirror pane starts at the 350-point minimum width.
            resizeView(_mixMirrorSize);
            NSApplication.SharedApplication.ChangeWindowsItem(Window, "AirMirror_SOS_Text".LocalString() + " - " + titleView.Title);


            lblInputTip.TextColor = ThemeColor.LightGray;

            viewChatTools.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Top;
            viewChat.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Left;
            viewUserDeviceInfo.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Left;
            viewVoiceState.ToObject<WhiteView>().DrawLineBorder = DrawLineBorder_Enum.Left;


            var txtChat = this.txtChat.ToObject<tbTextView>();
            // Removing before adding keeps one subscription per handler on the text view.
            txtChat.PerformDragEventhandler -= performDrag;
            txtChat.PerformDragEventhandler += performDrag;
            txtChat.DraggingOperation -= draggingUpdated;
            txtChat.DraggingOperation += draggingUpdated;
            txtChat.KeyEquivalentEvent += txtContent_KeyEquivalentEvent;
            // Both text-change paths call txtContent_DidChanged, which keeps the send button in
            // step with the text.
            txtChat.DidTextChange += (object sender, tbNSEventArgs e) => txtContent_DidChanged(this, EventArgs.Empty);
            var txtDelegate = new TBTextViewDelegate(txtChat, txtContent_DidChanged);
            txtDelegate.InsertNewLine += txtContent_InsertNewLine;
            txtDelegate.GetCustomeMenus += txtChange_GetCustomeMenus;
            this.txtChat.Delegate = txtDelegate;

            this.txtChat.Font = ThemeFont.SystemFontRegular;
            var btnSendText = this.btnSendText.ToObject<tbButton>();
            btnSendText.SetStyle(true, "4,4,4,4", ThemeColor.White, ThemeColor.Gray, true, ResourcesHelper.GetImage("Button_Normal_Green.png"), ResourcesHelper.GetImage("Button_Normal_Gray.png"), ResourcesHelper.GetImage("Button_Alternate_Green.png"));
            // The send button stays disabled until non-blank text is typed and ICE is connected.
            this.btnSendText.Enabled = false;


            this.btnCancelVoip.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor);

            this.btnRetryLoadDeviceInfo.ToObject<tbFlatButton>().SetStyle(ThemeColor.LightBlueColor);

            var tbvDeviceDelegate = new tbTableViewDelegateForDeviceInfo(tbvDeviceInfo);
            tbvDeviceInfo.Delegate = tbvDeviceDelegate;
            tbvDeviceInfo.DataSource = new TBTableViewDataSourceForDeviceInfo();
            tbvDeviceDelegate.GetHeightForRow += tbvdeviceinfoDelegate_GetHeightForRow;

            setbtnUserDeviceInfo();
            initWebView();

            if (Window != null && txtChat != null)
            {
                Window.MakeFirstResponder(this.txtChat);
            }

            // The mirror is attached last, after the chat pane and its page exist.
            showAirMirror();
        }

        /// <summary>
        /// Group separator rows are 10 points high; every other row, and any index past the items,
        /// is 50.
        /// </summary>
        int tbvdeviceinfoDelegate_GetHeightForRow(NSTableView tableView, int row)
        {
            try
            {
                var dss = tbvDeviceInfo.DataSource as TBTableViewDataSourceForDeviceInfo;
                if (dss != null && row < dss.Items.Count)
                {
                    if (dss.Items[row].IsGroup)
                    {
                        return 10;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbvdeviceinfoDelegate_GetHeightForRow");
            }

            return 50;
        }

        /// <summary>
        /// Close confirmation: Cancel is the default button and OK the alternate, so only the
        /// alternate closes the window, which then also disconnects and opens the share-code
        /// window.
        /// </summary>
        void btnClose_Activated(object sender, EventArgs e)
        {
            AirAlert alert = new AirAlert("", "Common_Cancel".LocalString(), "Common_OK".LocalString(), "SOS_Window_StopConnect_Text".LocalString());
            alert.Action = delegate(nint code)
            {
                if (code == AirAlert.AlternateButton)
                {
                    closeWindow(openInputCodeWin: true);
                }
            };
            showAlert(alert);
        }

        /// <summary>
        /// KVO callback for firstResponder. While the info panel is open, focus moving into the
        /// chat page's HTML view or the text box closes it; the HTML view is matched by the class
        /// name in the object's description.
        /// </summary>
        public override void ObserveValue(NSString keyPath, NSObject ofObject, NSDictionary change, System.IntPtr context)
        {
            var obj = change.ValueForKey(new NSString("new"));
            if (obj != null && viewUserDeviceInfo.Superview != null)
            {
                if (obj.ToString().IndexOf("WebHTMLView", StringComparison.Ordinal) >= 0 || obj == txtChat)
                {
                    hideviewUserDeviceInfo();
                }
            }
        }

        /// <summary>
        /// Shows the item as playing when this device's audio starts.
        /// </summary>
        void airAudioPlay_StartPlay(object sender, TaskInfo task)
        {
            try
            {
                if (task.Device.Equals(_device))
                {
                    refreshWebViewContent(task, false, true);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "airAudioPlay_StartPlay");
            }
        }

        /// <summary>
        /// On finish the item is reset; if auto-play is on for this device, the next unread
        /// received audio with a higher TaskIndex is played. Example: finished index 4, unread
        /// received audio at 7 and 9 plays 7.
        /// </summary>
        void airAudioPlay_FinishedPlay(object sender, TaskInfo task)
        {
            try
            {
                if (task == null)
                {
                    return;
                }
                if (task.Device.Equals(_device))
                {
                    refreshWebViewContent(task, false, false);
                }

                //考虑是否切换到下一首播放
                if (AirAudioPlayTask.ShareInstance.IsAutoPlay && AirAudioPlayTask.ShareInstance.Device.Compare(_device.DeviceID))
                {
                    var lstItem = allTasksList.Where(aa => aa.IsRead == false && aa.IsDownload && aa.Type == TaskTypeEnum.Audio && aa.TaskIndex > task.TaskIndex).OrderBy(aa=>aa.TaskIndex).ToList();
                    if (lstItem.Count > 0)
                    {
                        AirAudioPlayTask.ShareInstance.Play(lstItem[0], true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "airAudioPlay_FinishedPlay");
            }
        }

        /// <summary>
        /// Resets the item in the page when this device's audio is stopped.
        /// </summary>
        void airAudioPlay_StopPlay(object sender, TaskInfo task)
        {
            try
            {
                if (task.Device.Equals(_device))
                {
                    refreshWebViewContent(task, false, false);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "airAudioPlay_FinishedPlay");
            }
        }

        void onActivated(object sender, EventArgs e)
        {
            if (_device != null && AirAudioPlayTask.ShareInstance.Device.IsNotEmpty())
            {
                if (!AirAudioPlayTask.ShareInstance.Device.Compare(_device.DeviceID))
                {
                    AirAudioPlayTask.ShareInstance.Stop(AirAudioPlayTask.ShareInstance.Device);
                }
            }
        }

        /// <summary>
        /// Wires the audio player, button and resize events; the audio-player handlers are removed
        /// again in closeWindow.
        /// </summary>
        void initControlActions()
        {
            AirAudioPlayTask.ShareInstance.StartPlay += airAudioPlay_StartPlay;
            AirAudioPlayTask.ShareInstance.FinishedPlay += airAudioPlay_FinishedPlay;
            AirAudioPlayTask.ShareInstance.StopPlay += airAudioPlay_StopPlay;

            // Every resize of viewMain recomputes the split while keeping the stored ratio.
            viewMain.ToObject<WhiteView>().Resize += (object sender, EventArgs e) => resizeView(CGSize.Empty);
            btnSendText.Activated += btnSend_Activated;
            btnSendAudio.Activated += btnSendAudio_Activated;

            btnCancelVoip.Activated += btnCancelVoip_Activated;
            btnStopVoip.Activated += btnStopVoip_Activated;
            btnVoice.Activated += btnVoice_Activated;

            btnUserDevice.Activated += btnUserDevice_Activated;
            // Both a plain click and the popup arrow toggle the device-info panel.
            btnUserDevice.ToObject<tbSpecialButton>().PopupButtonClick += btnUserDevice_Activated;

            btnRetryLoadDeviceInfo.Activated += btnRetryLoadDeviceInfo_Activated;
            btnSendFile.Activated += btnSendFile_Activated;
            btnSendPic.Activated += btnSendPic_Activated;
            btnOkRec.Activated += btnOkRec_Activated;

            btnCancelRec.Activated += btnCancelRec_Activated;
        }

        void btnCancelRec_Activated(object sender, EventArgs e)
        {
            stopVoiceRecording(true);
        }

        void btnOkRec_Activated(object sender, EventArgs e)
        {
            stopVoiceRecording(false);
        }

        /// <summary>
        /// Picture chooser limited to jpg, bmp, png and gif in the system picture folder.
        /// </summary>
        void btnSendPic_Activated(object sender, EventArgs e)
        {
            selectedFiles(SeldeVia.Folder.SystemPictureFolder, new string[] { "jpg", "bmp", "png", "gif" });
        }

        /// <summary>
        /// Runs an open panel as a sheet with multiple selection of files only; OK with at least
        /// one URL uploads them, and the panel is closed on every outcome.
        /// </summary>
        void selectedFiles(string directory, string[] fileTypes)
        {
            NSOpenPanel nsp = new NSOpenPanel()
            {
                AllowsMultipleSelection = true,
                AllowsOtherFileTypes = false,
                CanChooseDirectories = false,
                CanCreateDirectories = false,
                CanChooseFiles = true,
                ReleasedWhenClosed = true,
                AnimationBehavior = NSWindowAnimationBehavior.AlertPanel,
                Directory = directory,
            };

            if (fileTypes != null)
            {
                nsp.AllowedFileTypes = fileTypes;
            }

            nsp.DefaultButtonCell.Title = "common_send".LocalString();
            
            nsp.BeginSheet(Window, code =>
                {
                    if (code == (int)NSPanelButtonType.Ok)
                    {
                        if (nsp.Urls.Length > 0)
                        {
                            newUpload(_device, nsp.Urls);
                        }
                    }

                    nsp.Close();

                });
        }


        /// <summary>
        /// Document chooser with no type filter.
        /// </summary>
        void btnSendFile_Activated(object sender, EventArgs e)
        {
            selectedFiles(SeldeVia.Folder.SystemDocumentFolder, null);
        }

        /// <summary>
        /// Retry from the failure view restarts the device-info fetch with a new pid.
        /// </summary>
        void btnRetryLoadDeviceInfo_Activated(object sender, EventArgs e)
        {
            getDeviceInfo();
        }

        /// <summary>
        /// Lays the mirror and chat panes side by side across viewMain. A non-empty mixSize sets
        /// the mirror width directly. With an empty size, a customised screenshot view uses the
        /// stored ratio, other screenshot views keep their width and store its ratio, and a live
        /// mirror uses the ratio with a 350-point floor. Example: ratio 0.3, main width 1000: 300
        /// is below 350, so mirror 350 and chat 650.
        /// </summary>
        void resizeView(CGSize mixSize)
        {
            try
            {
                // During a call the voip label is recentred before the widths change.
                if (_voipStatus == VoipStateEnum.Call || _voipStatus == VoipStateEnum.Accept)
                {
                    setVoipStatus("");
                }

                var mainFrame = viewMain.Frame;
                nfloat mirrorWidth = 0;
                if (_airMirrorWindow != null)
                {
                    if (!mixSize.IsEmpty)
                    {
                        viewMirror.Frame = new CGRect(CGPoint.Empty, new CGSize(mixSize.Width, mainFrame.Height).ToInt());
                    }
                    else
                    {
                        if (_airMirrorWindow.IsScreenshotView)
                        {
                            if (_airMirrorWindow.DisplayImageType == AirMirrorDisplayImageTypeEnum.Customized)
                            {
                                if (_splitMirror == 0)
                                {
                                    //第一次默认图片宽的是30%
                                    _splitMirror = (float)(this.viewMirror.Frame.Width / viewMain.Frame.Width);
                                }

                                var tmpMirrorWidth = _splitMirror * viewMain.Frame.Width;
                                viewMirror.Frame = new CGRect(0, 0, tmpMirrorWidth, viewMain.Frame.Height).ToInt();
                            }
                            else
                            {
                                //视频模式的图片使用截图的宽度，然后修改分割值
                                _splitMirror = (float)(this.viewMirror.Frame.Width / viewMain.Frame.Width);
                            }
                        }
                        else
                        {
                            var tmpMirrorWidth = _splitMirror * viewMain.Frame.Width;
                            if (tmpMirrorWidth < _mixMirrorSize.Width)
                            {
                                tmpMirrorWidth = _mixMirrorSize.Width;
                            }
                            viewMirror.Frame = new CGRect(0, 0, tmpMirrorWidth, viewMain.Frame.Height).ToInt();
                        }
                    }
                }
                else
                {
                    if (!mixSize.IsEmpty)
                    {
                        viewMirror.Frame = new CGRect(CGPoint.Empty, new CGSize(mixSize.Width, mainFrame.Height).ToInt());
                    }

                    //保持自定义模式图片的比例
                    _splitMirror = (float)(this.viewMirror.Frame.Width / viewMain.Frame.Width);
                }

                mirrorWidth = viewMirror.Frame.Width;
                viewMirror.Frame = new CGRect(CGPoint.Empty, new CGSize(mirrorWidth, mainFrame.Height).ToInt());

                viewChat.Frame = new CGRect(new CGPoint(mirrorWidth, 0), new CGSize(mainFrame.Width - mirrorWidth, mainFrame.Height)).ToInt();

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "resizeView");
            }
        }

        /// <summary>
        /// Sets localised titles and fits each control, then positions them: send button
        /// right-aligned 4 points from its toolbar edge, input hint 4 points left of it, call
        /// buttons against the right edge, check label 6 points right of the record button.
        /// </summary>
        void initControlTitles()
        {
            btnSendText.Title = "SMS_Send_Button".LocalString();
            NSView_Extension.FitMinSize(btnSendText, new CGSize(70, 24), 25);
            btnSendText.Frame = new CGRect(this.btnSendText.Superview.Frame.Width - this.btnSendText.Frame.Width - 4, 4, this.btnSendText.Frame.Width, 24);
            lblInputTip.StringValue = "SOS_Window_SendText_Tip".LocalString();
            lblInputTip.SizeToFit();
            lblInputTip.SetFrameOrigin(new CGPoint(btnSendText.Frame.Left - lblInputTip.Frame.Width - 4, 8));

            btnCancelVoip.Title = "Common_Cancel".LocalString();
            NSView_Extension.FitSize(btnCancelVoip, btnCancelVoip.Frame.Size);
            btnCancelVoip.SetFrameOrigin(new CGPoint(btnCancelVoip.Superview.Frame.Width - btnCancelVoip.Frame.Width, btnCancelVoip.Frame.Y));

            btnStopVoip.Title = "SOS_Window_Finish_Voip_Text".LocalString();
            NSView_Extension.SetTextColor(btnStopVoip, ThemeColor.LightBlueColor);
            NSView_Extension.FitSize(btnStopVoip, btnStopVoip.Frame.Size);

            btnStopVoip.SetFrameOrigin(new CGPoint(btnStopVoip.Superview.Frame.Width - btnStopVoip.Frame.Width - 4, btnStopVoip.Frame.Y));
            // The round button image is rebuilt as a three-part image stretched to the fitted
            // width.
            btnStopVoip.Image = "Button_Round_Normal22.png".LocalImage().GetThreePartImage(btnStopVoip.Frame.Width, 18, 18);


            lblDeviceInfo.StringValue = "rs_device_detail_title".LocalString();
            lblDeviceInfo.TextColor = ThemeColor.BlackTextColor;

            btnVoice.ToolTip = "SOS_Window_VoipButton_Tip".LocalString();
            btnSendAudio.ToolTip = "SOS_Window_VoiceButton_Tip".LocalString();
            btnSendFile.ToolTip = "SOS_Window_SendFileButton_Tip".LocalString();
            btnSendPic.ToolTip = "SOS_Window_SendPicButton_Tip".LocalString();
            btnUserDevice.ToolTip = "SOS_Window_Deviceinfo_Tip".LocalString();


            setlblLoadDeviceInfoFailtext();

            lblCheckRecording.StringValue = "SOS_Window_CheckMicrophone_Text".LocalString();
            lblCheckRecording.TextColor = ThemeColor.GrayTextColor;
            lblCheckRecording.SizeToFit();
            lblCheckRecording.SetFrameOrigin(new CGPoint(this.btnSendAudio.Frame.Right + 6, lblCheckRecording.Frame.Y));
        }

        /// <summary>
        /// Centres the failure message in its view, wrapping it to 140 points wide when it is
        /// longer; the icon sits left of the label's text edge and the retry button is centred
        /// horizontally and offset 6 points from the label.
        /// </summary>
        void setlblLoadDeviceInfoFailtext()
        {
            lblLoadDeviceInfoFail.TextColor = ThemeColor.GrayTextColor;
            lblLoadDeviceInfoFail.StringValue = "SOS_Window_LoadDeviceInfo_Fail_Text".LocalString();
            lblLoadDeviceInfoFail.SizeToFit();
            var loadFrame = viewLoadDeviceInfoFail.Frame;
            var lblSize = lblLoadDeviceInfoFail.Frame.Size;
            if (lblLoadDeviceInfoFail.Frame.Width > 140)
            {
                var tmprect = lblLoadDeviceInfoFail.BoundingRectWithSize(new CGSize(140, 200));
                // One point is added to each dimension of the measured box before rounding to
                // whole points.
                lblSize = new CGSize(tmprect.Size.Width + 1, tmprect.Size.Height + 1).ToInt();
            }

            lblLoadDeviceInfoFail.Frame = new CGRect(new CGPoint((loadFrame.Width - lblSize.Width) / 2, (loadFrame.Height - lblSize.Height) / 2).ToInt(), lblSize);
            imgLoadDeviceInfoFail.SetFrameOrigin(new CGPoint(lblLoadDeviceInfoFail.Frame.Left - imgLoadDeviceInfoFail.Frame.Width, lblLoadDeviceInfoFail.Frame.Bottom - imgLoadDeviceInfoFail.Frame.Height + 2));

            btnRetryLoadDeviceInfo.Title = "Common_Retry".LocalString();
            NSView_Extension.FitSize(btnRetryLoadDeviceInfo, btnRetryLoadDeviceInfo.Frame.Size);
            btnRetryLoadDeviceInfo.SetFrameOrigin(new CGPoint((btnRetryLoadDeviceInfo.Superview.Frame.Width - btnRetryLoadDeviceInfo.Frame.Width) / 2, lblLoadDeviceInfoFail.Frame.Y - btnRetryLoadDeviceInfo.Frame.Height - 6).ToInt());
        }

        /// <summary>
        /// Command+V with no other modifier goes to txtChat_Paste, which inserts plain text; other
        /// keys return false and pass through.
        /// </summary>
        bool txtContent_KeyEquivalentEvent(NSEvent theEvent)
        {
            var str = string.Empty;
            var modify = theEvent.ModifierFlags;
            if ((modify & NSEventModifierMask.DeviceIndependentModifierFlagsMask) == NSEventModifierMask.CommandKeyMask)
            {
                var charsIgnoringMod = theEvent.CharactersIgnoringModifiers;

                switch (charsIgnoringMod)
                {
                    case "v":
                        txtChat_Paste(txtChat);
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Send is enabled only for non-blank text while ICE is connected. Emptying the box resets
        /// typing attributes, so the next typed text starts with the default font and colour.
        /// </summary>
        void txtContent_DidChanged(object sender, EventArgs e)
        {
            var len = this.txtChat.Value.Trim().Length;
            this.btnSendText.Enabled = len > 0 && _device.AirMirror.Stream.IceConnected == true;
            if (len == 0)
            {
                cleartxtContentStyle();
            }
        }

        /// <summary>
        /// Plain Return sends only when the send button is enabled; when it is disabled the key
        /// press is swallowed and no newline is inserted.
        /// </summary>
        void txtContent_InsertNewLine(object sender, string e)
        {
            try
            {
                var evt = Window.CurrentEvent();
                if (evt != null)
                {
                    var modifier = evt.ModifierFlags;
                    if ((modifier & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
                    {
                        //<shift>+enter->newline
                        txtChat.InsertText(new NSString("\n"));
                        return;
                    }
                }

                if (btnSendText.Enabled)
                {
                    sendText();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FileTransController.txtContent_KeyDown");
            }
        }

        void cleartxtContentStyle()
        {
            txtChat.TypingAttributes = new NSDictionary();
            this.txtChat.Font = ThemeFont.SystemFontRegular;
            this.txtChat.TextColor = ThemeColor.BlackTextColor;
        }

        /// <summary>
        /// Sends what the chat box holds. It walks attachment runs in the text storage; each
        /// attachment with an image extension is uploaded from its path if it exists, or saved to
        /// the screenshot cache under a new GUID name first. Then the text, with line separators
        /// turned into newlines and attachment placeholders removed, is queued as a text task;
        /// blank text is not sent. The box is always cleared.
        /// </summary>
        void sendText()
        {
            var dev = _device;
            var textva = txtChat.TextStorage;
            var newRange = new NSRange(0, 0);
            // Each pass resumes at the end of the effective range returned by GetAttribute, so
            // every attribute run is visited once.
            while (newRange.Location + newRange.Length < textva.Length)
            {
                var ss = textva.GetAttribute("NSAttachment", newRange.Location + newRange.Length, out newRange) as NSTextAttachment;
                if (ss != null && ss.FileWrapper != null)
                {
                    var filename = ss.FileWrapper.PreferredFilename;
                    var extension = System.IO.Path.GetExtension(filename);
                    if (_imageExtensions.Contains(extension))
                    {
                        if (NSFileManager.DefaultManager.FileExists(filename))
                        {
                            newUpload(dev, new NSUrl[] { NSUrl.FromFilename(filename) });
                        }
                        else
                        {
                            filename = System.IO.Path.Combine(SeldeVia.Folder.CacheScreenShot, SeldeVia.Common.NewGuid() + extension);
                            NSError er;
                            ss.FileWrapper.GetRegularFileContents().Save(filename, true, out er);
                            if (er == null)
                            {
                                newUpload(dev, new NSUrl[] { NSUrl.FromFilename(filename) });
                            }
                        }

                    }
                }
            }
            // U+2028 line separators become "\n", U+FFFC attachment placeholder characters are
            // removed and trailing whitespace is trimmed.
            var c = txtChat.Value.Replace("\u2028", "\n").Replace("￼", "").TrimEnd();
            settxtContentValue("");
            if (string.IsNullOrEmpty(c))
            {
                return;
            }

            // Text tasks start in Wait with no device; addTask assigns device, index and source.
            var taskItem = new TaskInfo() { Type = TaskTypeEnum.Text, Body = c, IsCloud = true, CreateTime = System.DateTime.Now, Status = TaskStatusEnum.Wait, ExpireTime = DateTime.Now, IsDownload = false };
            addUploadTask(taskItem);
        }

        void settxtContentValue(string value)
        {
            txtChat.Value = value;
            // The send button is enabled for any non-empty value here, without checking the
            // connection.
            btnSendText.Enabled = value.Length > 0;
            cleartxtContentStyle();
        }

        /// <summary>
        /// Ignored when the device is null or the SOS socket is closed; otherwise a worker is
        /// started that immediately re-posts the file handling to the main thread.
        /// </summary>
        void newUpload(AirDevice dev, NSUrl[] urls)
        {
            try
            {
                if (dev == null || !_device.IsOpenSOSWebSocket)
                {
                    return;
                }

                ThreadManager.ShareInstance.Start("newUpload", () =>
                    {
                        newUploadThread(dev, urls);
                    });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "newUpload");
            }
        }

        /// <summary>
        /// Builds one task per path, drops items of 1,000,000,000 bytes or more and paths that are
        /// not existing files, showing a balloon for each kind removed, then queues the rest as
        /// uploads.
        /// </summary>
        void newUploadThread(AirDevice dev, NSUrl[] urls)
        {
            if (!NSThread.IsMain)
            {
                this.BeginInvokeOnMainThread(() =>
                    {
                        newUploadThread(dev, urls);
                    });
                return;
            }

            List<TaskInfo> tasks = new List<TaskInfo>();
            for (int i = 0; i < urls.Length; i++)
            {
                var taskItem = getNewTaskInfo(dev, urls[i].Path, DateTimeHelper.CurrentPid);
                if (taskItem != null)
                {
                    tasks.Add(taskItem);
                }
            }

            // The limit is 1,000,000,000 bytes and inclusive: a file of exactly that size is
            // refused.
            if (tasks.Any(aa => aa.FileSize >= 1000000000))
            {
                tasks.RemoveAll(aa => aa.FileSize >= 1000000000);
                var msg = string.Format("SOS_Window_Transfer_Limit_Size".LocalString(), FileHelper.FormatFileSize(1000000000));
                showOkAlert(msg, true);
            }

            if (tasks.Any(aa => aa.Type == TaskTypeEnum.Directory))
            {
                tasks.RemoveAll(aa => aa.Type == TaskTypeEnum.Directory);
                var msg = string.Format("SOS_Window_Transfer_Folder_Tip".LocalString(), FileHelper.FormatFileSize(1000000000));
                showOkAlert(msg, true);
            }

            if (tasks.Count > 0)
            {
                tasks.ForEach(addUploadTask);
            }

            tasks.Clear();
            tasks = null;
        }

        /// <summary>
        /// Describes a local path as an upload task. FileInfo.Exists is false for folders and
        /// missing paths, so those become Directory tasks with size 0 and an empty name, which
        /// newUploadThread removes. Errors are logged and return null, which newUploadThread skips.
        /// </summary>
        TaskInfo getNewTaskInfo(AirDevice dev, String fileName, long identifier)
        {
            TaskInfo taskItem = null;

            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo != null)
                {
                    var isNotExist = !fileInfo.Exists;
                    // Identify is the caller's identifier: the pid for chosen or dropped files,
                    // Unix milliseconds for recordings.
                    taskItem = new TaskInfo()
                    {
                        FilePath = fileName,
                        Device = dev,
                        IsFromMainForm = true,
                        TransferFrom = AirTransferFrom.RemoteSupport,
                        IsCloud = true,
                        FileSize = isNotExist ? 0 : fileInfo.Length,
                        FileName = isNotExist ? "" : Path.GetFileName(fileName),
                        IsDownload = false,
                        Type = isNotExist ? TaskTypeEnum.Directory : TaskTypeEnum.File,
                        Identify = identifier.ToString()
                    };

                    if (taskItem.Type != TaskTypeEnum.Directory)
                    {
                        taskItem.Image = NSImage.ImageNamed(taskItem.GetDefaultIcon());
                    }

                    if (taskItem.FileType == TaskFileTypeEnum.Picture)
                    {
                        taskItem.ImageSize = fileName.GetImageSize();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FileTransferController.getNewTaskInfo");
            }

            return taskItem;
        }

        /// <summary>
        /// Cuts the text box's context menu down to cut, copy and paste, redirecting paste to
        /// txtChat_Paste so only plain text is inserted. The loop runs backwards so removing an
        /// item does not shift indices still to be visited.
        /// </summary>
        NSMenu txtChange_GetCustomeMenus(NSMenu menu)
        {
            try
            {
                for (var i = menu.Items.Length - 1; i >= 0; i--)
                {
                    if (menu.Items[i].Action != null && "cut:,copy:,paste:".IndexOf(menu.Items[i].Action.Name) >= 0)
                    {
                        if (menu.Items[i].Action.Name == "paste:")
                        {
                            menu.Items[i].Action = new Selector("txtChat_Paste:");
                        }
                    }
                    else
                    {
                        menu.RemoveItemAt(i);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "txtChange_GetCustomeMenus");
            }

            return menu;
        }

        /// <summary>
        /// Plain-text paste: replaces the selection, or inserts at the caret, and puts the caret
        /// after the pasted text. Example: "hello world" with "world" selected (location 6, length
        /// 5), pasting "there" gives "hello there" with the caret at 11.
        /// </summary>
        [Export("txtChat_Paste:")]
        void txtChat_Paste(NSObject sender)
        {
            try
            {
                var old = txtChat.Value;
                var range = txtChat.SelectedRange;
                var newString = NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSStringType);
                if (range.Length > 0)
                {
                    if (range.Length == old.Length)
                    {
                        old = newString;
                    }
                    else
                    {
                        old = old.Substring(0, (int)range.Location) + newString + ((old.Length > range.Location + range.Length) ? old.Substring((int)range.Location + (int)range.Length) : "");
                    }
                }
                else if (range.Location > 0)
                {
                    old = old.Substring(0, (int)range.Location) + newString + old.Substring((int)range.Location);
                }
                else
                {
                    old += newString;
                }

                txtChat.Value = old;
                txtChat.SelectedRange = new NSRange(range.Location + newString.Length, 0);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "txtChat_Paste");
            }
        }

        /// <summary>
        /// Accepts a drag as Copy only when at least one dragged item's URL names an existing file
        /// or folder; otherwise no drop is offered.
        /// </summary>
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

            if (!isValidURL)
            {
                return NSDragOperation.None;
            }

            return NSDragOperation.Copy;
        }

        /// <summary>
        /// Collects every dropped URL and uploads them; folders and oversized files are filtered
        /// later in newUploadThread.
        /// </summary>
        void performDrag(object sender, EventArgs e)
        {
            var dev = _device;
            if (dev == null)
            {
                return;
            }
            try
            {
                NSPasteboard pasteboard = (sender as NSDraggingInfo).DraggingPasteboard;
                NSUrl[] urls = null;
                List<NSUrl> lstUrl = new List<NSUrl>();
                for (uint i = 0; i < pasteboard.PasteboardItems.Length; i++)
                {
                    string urlname = pasteboard.PasteboardItems[i].GetStringForType(AirHelper.DraggingPasteboardKey);
                    if (urlname.IsNotEmpty())
                    {
                        var url = NSUrl.FromString(urlname);
                        lstUrl.Add(url);
                    }
                }

                if (lstUrl.Count > 0)
                {
                    urls = lstUrl.ToArray();
                }

                lstUrl.Clear();
                lstUrl = null;
                if (urls == null)
                {
                    return;
                }
                newUpload(dev, urls);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "FileTransController.PerformDrag");
            }
        }

        #endregion

        #region Outlets

        /// <summary>
        /// Outlet properties are filled from the nib by name when it loads, so they are only usable
        /// from AwakeFromNib onwards.
        /// </summary>
        [Outlet]
        NSButton btnCancelRec { get; set; }

        [Outlet]
        NSButton btnCancelVoip { get; set; }

        [Outlet]
        NSButton btnOkRec { get; set; }

        [Outlet]
        NSButton btnRetryLoadDeviceInfo { get; set; }

        [Outlet]
        NSButton btnSendAudio { get; set; }

        [Outlet]
        NSButton btnSendFile { get; set; }

        [Outlet]
        NSButton btnSendPic { get; set; }

        [Outlet]
        NSButton btnSendText { get; set; }

        [Outlet]
        NSButton btnStopVoip { get; set; }

        [Outlet]
        NSButton btnUserDevice { get; set; }

        [Outlet]
        NSButton btnVoice { get; set; }

        [Outlet]
        NSImageView imgLoadDeviceInfoFail { get; set; }

        [Outlet]
        NSImageView imgRecording { get; set; }

        [Outlet]
        NSImageView imgVoipStatus { get; set; }

        [Outlet]
        NSTextField lblCheckRecording { get; set; }

        [Outlet]
        NSTextField lblDeviceInfo { get; set; }

        [Outlet]
        NSTextField lblInputTip { get; set; }

        [Outlet]
        NSTextField lblLoadDeviceInfoFail { get; set; }

        [Outlet]
        NSTextField lblVoipStatus { get; set; }

        [Outlet]
        NSProgressIndicator progLoadDeviceInfo { get; set; }

        [Outlet]
        NSScrollView scrChatText { get; set; }

        [Outlet]
        NSScrollView scrDeviceInfo { get; set; }

        [Outlet]
        NSTableView tbvDeviceInfo { get; set; }

        [Outlet]
        NSTextView txtChat { get; set; }

        [Outlet]
        NSView viewChat { get; set; }

        [Outlet]
        NSView viewChatTools { get; set; }

        [Outlet]
        NSView viewContent { get; set; }

        [Outlet]
        NSView viewLoadDeviceInfoFail { get; set; }

        [Outlet]
        NSView viewMain { get; set; }

        [Outlet]
        NSView viewMirror { get; set; }

        [Outlet]
        NSView viewRecording { get; set; }

        [Outlet]
        NSView viewUserDeviceInfo { get; set; }

        [Outlet]
        NSView viewVoiceState { get; set; }

        [Outlet]
        WebView webChat { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (progLoadDeviceInfo != null)
            {
                progLoadDeviceInfo.Dispose();
                progLoadDeviceInfo = null;
            }

            if (btnCancelRec != null)
            {
                btnCancelRec.Dispose();
                btnCancelRec = null;
            }

            if (btnCancelVoip != null)
            {
                btnCancelVoip.Dispose();
                btnCancelVoip = null;
            }

            if (btnOkRec != null)
            {
                btnOkRec.Dispose();
                btnOkRec = null;
            }

            if (btnRetryLoadDeviceInfo != null)
            {
                btnRetryLoadDeviceInfo.Dispose();
                btnRetryLoadDeviceInfo = null;
            }

            if (btnSendAudio != null)
            {
                btnSendAudio.Dispose();
                btnSendAudio = null;
            }

            if (btnSendFile != null)
            {
                btnSendFile.Dispose();
                btnSendFile = null;
            }

            if (btnSendPic != null)
            {
                btnSendPic.Dispose();
                btnSendPic = null;
            }

            if (btnSendText != null)
            {
                btnSendText.Dispose();
                btnSendText = null;
            }

            if (btnStopVoip != null)
            {
                btnStopVoip.Dispose();
                btnStopVoip = null;
            }

            if (btnUserDevice != null)
            {
                btnUserDevice.Dispose();
                btnUserDevice = null;
            }

            if (btnVoice != null)
            {
                btnVoice.Dispose();
                btnVoice = null;
            }

            if (imgLoadDeviceInfoFail != null)
            {
                imgLoadDeviceInfoFail.Dispose();
                imgLoadDeviceInfoFail = null;
            }

            if (imgRecording != null)
            {
                imgRecording.Dispose();
                imgRecording = null;
            }

            if (imgVoipStatus != null)
            {
                imgVoipStatus.Dispose();
                imgVoipStatus = null;
            }

            if (lblCheckRecording != null)
            {
                lblCheckRecording.Dispose();
                lblCheckRecording = null;
            }

            if (lblDeviceInfo != null)
            {
                lblDeviceInfo.Dispose();
                lblDeviceInfo = null;
            }

            if (lblInputTip != null)
            {
                lblInputTip.Dispose();
                lblInputTip = null;
            }

            if (lblLoadDeviceInfoFail != null)
            {
                lblLoadDeviceInfoFail.Dispose();
                lblLoadDeviceInfoFail = null;
            }

            if (lblVoipStatus != null)
            {
                lblVoipStatus.Dispose();
                lblVoipStatus = null;
            }

            if (scrChatText != null)
            {
                scrChatText.Dispose();
                scrChatText = null;
            }

            if (scrDeviceInfo != null)
            {
                scrDeviceInfo.Dispose();
                scrDeviceInfo = null;
            }

            if (tbvDeviceInfo != null)
            {
                tbvDeviceInfo.Dispose();
                tbvDeviceInfo = null;
            }

            if (txtChat != null)
            {
                txtChat.Dispose();
                txtChat = null;
            }

            if (viewChat != null)
            {
                viewChat.Dispose();
                viewChat = null;
            }

            if (viewChatTools != null)
            {
                viewChatTools.Dispose();
                viewChatTools = null;
            }

            if (viewContent != null)
            {
                viewContent.Dispose();
                viewContent = null;
            }

            if (viewLoadDeviceInfoFail != null)
            {
                viewLoadDeviceInfoFail.Dispose();
                viewLoadDeviceInfoFail = null;
            }

            if (viewMain != null)
            {
                viewMain.Dispose();
                viewMain = null;
            }

            if (viewMirror != null)
            {
                viewMirror.Dispose();
                viewMirror = null;
            }

            if (viewRecording != null)
            {
                viewRecording.Dispose();
                viewRecording = null;
            }

            if (viewUserDeviceInfo != null)
            {
                viewUserDeviceInfo.Dispose();
                viewUserDeviceInfo = null;
            }

            if (viewVoiceState != null)
            {
                viewVoiceState.Dispose();
                viewVoiceState = null;
            }

            if (webChat != null)
            {
                webChat.Dispose();
                webChat = null;
            }
        }

        #endregion

    }
}
