using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SeldeVia;
using AppKit;
using Foundation;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// Runs one device's media backup from the phone into a local folder. Start queues startBackup
    /// on a worker thread. That method compares the phone's timestamps with those saved in the
    /// settings file, asks for a file list and downloads each file. It reports each file's status
    /// back to the phone and then rewrites the settings file. The worker thread, the heartbeat
    /// timer and main-thread callers all share State. Cancel only changes State, and the download
    /// loop reads it between files.
    /// </summary>
    public class AirCloudAdapter : NSObject
    {
        /// <summary>
        /// Taken from AirSocket.Shares in the constructor; every phone request made by this class
        /// goes through this one object.
        /// </summary>
        private readonly AirSocket _socket;

        /// <summary>
        /// Created on first read of View and disposed and cleared in Dispose.
        /// </summary>
        private AirCloudViewController _viewCotroller;
        /// <summary>
        /// One args object reused for a whole run; startBackup reads the EventArgs property first,
        /// so this field is set before the many direct uses that follow.
        /// </summary>
        private AirCloudCallbackEventArgs _eventArgs;
        /// <summary>
        /// Non-null only while a heartbeat is scheduled; startHeartBeat checks it so a second timer
        /// is never created on top of a live one.
        /// </summary>
        private Timer _tmrHeartBeat;

        /// <summary>
        /// Raised on the main thread by onCallback, before AirCloudManager.Shares is told about the
        /// same event.
        /// </summary>
        public event AirCloudEventHandler CallBack;

        public AirDevice Device { get; set; }
        /// <summary>
        /// None when idle, Running while startBackup works, Cancel once Cancel is called during a
        /// run; startBackup puts it back to None when it ends.
        /// </summary>
        public AirCloudStateEnum State { get; set; }

        /// <summary>
        /// Heartbeat period in milliseconds: 25 * 1000 = 25000, so the phone is asked every 25
        /// seconds.
        /// </summary>
        private const int _heartBeatInterval = 25 * 1000;

        public AirCloudAdapter(AirDevice dev)
        {
            _socket = AirSocket.Shares;
            State = AirCloudStateEnum.None;
            Device = dev;
        }

        /// <summary>
        /// The timer is created with due time 0, so the first heartbeat fires at once and then
        /// every 25 seconds on a thread-pool thread. startBackup calls this only just before the
        /// download loop.
        /// </summary>
        private void startHeartBeat()
        {
            if (_tmrHeartBeat == null)
            {
                Log.Verbose("AirCloud->start heartBeat->name: {0}", Device.Name);
                _tmrHeartBeat = new Timer(
                    obj =>
                    {
                        tmrHeartBeat_FireMethod();
                    }, null, 0, _heartBeatInterval);
            }
        }

        /// <summary>
        /// Disposing the timer stops further ticks, and clearing the field lets a later run start a
        /// new one; exceptions are logged and swallowed.
        /// </summary>
        private void stopHeartBeat()
        {
            try
            {
                if (_tmrHeartBeat != null)
                {
                    _tmrHeartBeat.Dispose();
                    _tmrHeartBeat = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.StopHeartBeat");
            }
        }

        /// <summary>
        /// Asks the phone whether its backup side is still running. Only a Success reply whose JSON
        /// "result" equals 1 counts as running. A failed request or a result of 0 both leave
        /// isRunning false and call Cancel with Heart as the source. That ends the download loop at
        /// its next State check.
        /// </summary>
        private void tmrHeartBeat_FireMethod()
        {
            try
            {
                var result = _socket.GetDataFromPhone(Device, "/sdctl/cloud/heartbeat/");
                var isRunning = false;
                Log.Information("AirCloud -> HeartBeat.FireMethod Result = {0}, Code = {1}", result.ToString(), result.ReturnCode);
                if (result.Code == ResultCode.Success)
                {
                    var r = result.ToString().GetIntFromJson("result");
                    isRunning = r == 1;
                }

                if (!isRunning)
                {
                    // Cancel acts only while State is Running, so a tick that arrives after the
                    // run has ended only logs.
                    Cancel(AirCloudCancelEnum.Heart);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirror.tmrHeartBeat_FireMethod");
            }
        }

        /// <summary>
        /// Builds the view controller for Device on first access and then reuses it until Dispose
        /// clears it.
        /// </summary>
        public NSView View
        {
            get
            {
                if (_viewCotroller == null)
                {
                    _viewCotroller = new AirCloudViewController(Device);
                }
                return _viewCotroller.View;
            }
        }

        /// <summary>
        /// Creates a single args object bound to this adapter on first access; later reads return
        /// the same object.
        /// </summary>
        public AirCloudCallbackEventArgs EventArgs
        {
            get
            {
                if (_eventArgs == null)
                {
                    _eventArgs = new AirCloudCallbackEventArgs(this);
                }
                return _eventArgs;
            }
        }

        /// <summary>
        /// Declared with new, so it hides NSObject.Dispose and is reached only through an
        /// AirCloudAdapter reference. It re-posts itself to the main thread because it removes a
        /// view from the hierarchy. If a backup is still Running, progress so far is written and
        /// the phone is told to cancel before the view is torn down.
        /// </summary>
        public new void Dispose()
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(Dispose);
                return;
            }

            if (State == AirCloudStateEnum.Running)
            {
                // The local record is written before the cancel request, so what was saved does
                // not depend on that request's outcome.
                writeLocalContents();
                doCancelPhone();
            }

            if (_viewCotroller != null)
            {
                if (_viewCotroller.View.Superview != null)
                    _viewCotroller.View.RemoveFromSuperview();
                _viewCotroller.Dispose();
            }
            _viewCotroller = null;
        }

        /// <summary>
        /// The getter builds "&lt;AirCloudPath&gt;/&lt;Name&gt;_&lt;DeviceID&gt;" and creates it on
        /// every read. If creation fails, it uses the same name with "_" and Device.Name.GetHash()
        /// appended. The setter stores the value through AirConfig.Share.Write under the key
        /// "AirCloudBackupPath" for this device ID.
        /// </summary>
        public string AirCloudBackupPath
        {
            get
            {
                var backupPath = Path.Combine(AirConfig.Share.AirCloudPath, Device.Name + "_" + Device.DeviceID);
                if (!Folder.CreateFolder(backupPath))
                {
                    backupPath = Path.Combine(AirConfig.Share.AirCloudPath, Device.Name + "_" + Device.DeviceID + "_" +
                                              Device.Name.GetHash());
                    Folder.CreateFolder(backupPath);
                }
                return backupPath;
            }
            set
            {
                AirConfig.Share.Write("AirCloudBackupPath", Device.DeviceID, value);
            }
        }

        /// <summary>
        /// The JSON record in the backup folder holds per-file entries, completion totals and the
        /// LTS/VDOLTS timestamps. Debug builds use a name without the leading dot; other builds use
        /// the dotted name.
        /// </summary>
        public string SettingsFile
        {
            get
            {
                if (Common.IsDebug)
                {
                    return Path.Combine(AirCloudBackupPath, "Contents.json");
                }
                return Path.Combine(AirCloudBackupPath, ".Contents.json");
            }
        }

        /// <summary>
        /// Reads "last_complete_time", which startBackup stores as Unix milliseconds.
        /// DateTimeHelper converts it to local time. A missing file or unparsable JSON leaves 0 to
        /// be converted.
        /// </summary>
        public DateTime LastCompleteTime
        {
            get
            {
                long lastCompleteTime = 0;
                var settingFile = SettingsFile;
                if (File.Exists(settingFile))
                {
                    // Each statistics property re-reads and re-parses the whole settings file; a
                    // null parse result leaves the default.
                    var json = File.ReadAllText(settingFile).ToJObject();
                    if (json != null)
                    {
                        lastCompleteTime = json.GetValue<long>("last_complete_time");
                    }
                }
                return DateTimeHelper.ToLocaltimeFromMilliseconds(lastCompleteTime);
            }
        }

        /// <summary>
        /// Number of items handled in the last run that saved the record, counting files already
        /// present as well as new downloads, since it is written from BackupCount.
        /// </summary>
        public int LastCompletedFiles
        {
            get
            {
                int lastCompleteFiles = 0;
                var settingFile = SettingsFile;
                if (File.Exists(settingFile))
                {
                    var json = File.ReadAllText(settingFile).ToJObject();
                    if (json != null)
                    {
                        lastCompleteFiles = json.GetValue<int>("last_complete_filenum");
                    }
                }
                return lastCompleteFiles;
            }
        }

        /// <summary>
        /// Bytes from BackupSizes for the last saved run; only items that completed a download add
        /// to that figure.
        /// </summary>
        public long LastCompleteTotalSize
        {
            get
            {
                long lastCompleteTotalSize = 0;
                var settingFile = SettingsFile;
                if (File.Exists(settingFile))
                {
                    var json = File.ReadAllText(settingFile).ToJObject();
                    if (json != null)
                    {
                        lastCompleteTotalSize = json.GetValue<long>("last_complete_filesize");
                    }
                }
                return lastCompleteTotalSize;
            }
        }

        /// <summary>
        /// Running total across runs: startBackup reads this value before saving and writes it back
        /// plus this run's RealBackupCount.
        /// </summary>
        public int TotalFilesCount
        {
            get
            {
                int totalFilesCount = 0;
                var settingsFile = SettingsFile;
                if (File.Exists(settingsFile))
                {
                    var json = File.ReadAllText(settingsFile).ToJObject();
                    if (json != null)
                    {
                        totalFilesCount = json.GetValue<int>("total_complete_filenum");
                    }
                }
                return totalFilesCount;
            }
        }

        /// <summary>
        /// Running byte total, updated the same way from BackupSizes.
        /// </summary>
        public long TotalFilesSize
        {
            get
            {
                long totalSize = 0;
                var settingsFile = SettingsFile;
                if (File.Exists(settingsFile))
                {
                    var json = File.ReadAllText(settingsFile).ToJObject();
                    if (json != null)
                    {
                        totalSize = json.GetValue<long>("total_complete_filesize");
                    }
                }
                return totalSize;
            }
        }

        /// <summary>
        /// Queues startBackup on a ThreadManager thread named "aircloud." plus the device ID and
        /// does nothing while State is Running. A uts of 0 marks a run started from the window and
        /// makes startBackup fetch both timestamps from the phone itself.
        /// </summary>
        public void Start(long uts = 0)
        {
            if (State != AirCloudStateEnum.Running)
            {
                ThreadManager.Shares.Add("aircloud." + Device.DeviceID, delegate
                {
                    startBackup(uts, 0);
                });
            }
        }

        /// <summary>
        /// Passes both image and video timestamps from the caller. With a non-zero uts, isAuto
        /// picks FromType 11 instead of 1.
        /// </summary>
        public void Start(long uts, long vdouts, int isAuto = 0)
        {
            if (State != AirCloudStateEnum.Running)
            {
                ThreadManager.Shares.Add("aircloud." + Device.DeviceID, delegate
                {
                    startBackup(uts, vdouts, isAuto);
                });
            }
        }

        /// <summary>
        /// Acts only during a Running backup. It switches State to Cancel and fires Canceled with
        /// fromType and the isAuto flag in a fresh args object, not the shared one. The loop in
        /// startBackup then stops before the next file and sends the cancel request to the phone.
        /// </summary>
        public void Cancel(AirCloudCancelEnum fromType = AirCloudCancelEnum.User, int isAuto = 0)
        {
            Log.Information("AirCloud.Cancel->name:{0},from:{1}", Device.Name, fromType);
            if (State == AirCloudStateEnum.Running)
            {
                State = AirCloudStateEnum.Cancel;
                onCallback(AirCloudType.Canceled, new AirCloudCallbackEventArgs(this, (int)fromType, isAuto == 1));
            }
        }

        /// <summary>
        /// When called from a worker, it re-posts itself to the main thread, so handlers always run
        /// there. The post is asynchronous and the worker does not wait for it.
        /// </summary>
        private void onCallback(AirCloudType type, AirCloudCallbackEventArgs e)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(delegate { onCallback(type, e); });
                return;
            }

            // The type is stamped onto the args object right before dispatch; since startBackup
            // reuses one object, each callback overwrites the type set by the previous one.
            e.CallbackType = type;
            CallBack?.Invoke(e);
            AirCloudManager.Shares.OnCallBack(e);
        }

        /// <summary>
        /// Returns 0 when the phone's "device_id" matches clientId through Compare and -2 when it
        /// names a different id. It returns -1 when the field is missing or empty, -3 for any other
        /// non-Success reply and -4 when the request code is -800. Example: a reply with device_id
        /// "A" gives 0 for clientId "A" and -2 for "B".
        /// </summary>
        public int CanbeBackup(string clientId)
        {
            var r = _socket.GetDataFromPhone(this.Device, string.Format("/sdctl/cloud/ask_uts/?pc_app_ver={0}", Common.GetVersionNumber()));
            if (r.Code == -800)
            {
                return -4;
            }
            if (r.Code != ResultCode.Success)
            {
                return -3;
            }
            Log.Debug("AirCloud.CanbeBackup-{0}", r.ToString());
            var jObject = r.ToString().ToJObject();
            string pcid = "";
            if (jObject != null)
            {
                pcid = jObject.GetValue<string>("device_id");
            }
            if (pcid.IsEmpty())
            {
                Log.Information("AirCloudAdapter.CanbeBackup.err->{0}", r.ToString());
                return -1;
            }
            if (pcid.Compare(clientId))
                return 0;

            Log.Information("AirCloud get property from phone:{0},user:{1}", pcid, clientId);
            return -2;
        }

        /// <summary>
        /// Asks the phone to stop its side of the backup; the reply is ignored.
        /// </summary>
        private void doCancelPhone()
        {
            _socket.GetDataFromPhone(Device, "/sdctl/cloud/cancel/");
        }

        /// <summary>
        /// A file counts as already backed up only when four checks pass. It exists on disk, the
        /// record has an entry for its phone path, its length equals the phone's size, and the
        /// recorded modified_time equals the phone's. Example: equal sizes of 1000 but a newer
        /// phone time give false, so the item is fetched again.
        /// </summary>
        private bool existsLocalFile(JObject jsonObject, AirCloudItem aItem)
        {
            bool ret = false;
            var localObject = (JObject)jsonObject[aItem.FilePath];
            if (File.Exists(aItem.LocalFilePath) && localObject != null)
            {
                var fileInfo = new FileInfo(aItem.LocalFilePath);

                if (aItem.Size == fileInfo.Length && aItem.ModifiedTime == localObject.GetValue<long>("modified_time"))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Both paths are made absolute, and path must start with the folder plus a trailing
        /// separator, compared ordinally. The added separator stops a sibling such as "/b/x2/f"
        /// from matching folder "/b/x". A null or empty path gives false, and an empty folder means
        /// the current directory. GetFullPath resolves ".." segments, so "/b/x/../y/f" becomes
        /// "/b/y/f" and is rejected.
        /// </summary>
        private static bool isInsideFolder(string path, string folder)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns {image timestamp, video timestamp}. Both stay -1 when the request throws or the
        /// reply does not parse, because errors are swallowed here. A -1 in slot 0 is what
        /// startBackup reports as GetUTSFail.
        /// </summary>
        private long[] getUTSFromPhone()
        {
            var ids = new long[2];
            long timestamp = -1, vdoTimestamp = -1;
            try
            {
                var r = _socket.GetDataFromPhone(this.Device, string.Format("/sdctl/cloud/ask_uts/?pc_app_ver={0}", Common.GetVersionNumber()));
                var jObject = r.ToString().ToJObject();
                if (jObject != null)
                {
                    timestamp = jObject.GetValue<long>("timestamp");
                    vdoTimestamp = jObject.GetValue<long>("video");
                }
            }
            catch { }

            Log.Debug("getUTSFromPhone-> timestamp = {0}, video = {1}", timestamp, vdoTimestamp);
            ids[0] = timestamp;
            ids[1] = vdoTimestamp;
            return ids;
        }

        /// <summary>
        /// Runs on a worker thread. It resets the args, marks the run Running, announces Begining
        /// and links over the LAN. It then reads and compares timestamps, fetches the list,
        /// downloads in ModifiedTime order and saves the record and new timestamps. The two early
        /// returns fire Ended and reset State themselves. All other exits except a thread abort
        /// reach the Ended callback and the reset at the bottom.
        /// </summary>
        private void startBackup(long imgutsofserver, long vdoutsofserver, int isAuto = 0)
        {
            // The property read guarantees _eventArgs exists; SetEmpty then clears what the
            // previous run left in it.
            EventArgs.SetEmpty();
            try
            {
                Log.Information("AirCloud.startBackup -> begin, Device: {0}, BackupTo: {1}", Device.Info, AirCloudBackupPath);
                State = AirCloudStateEnum.Running;
                // FromType is 0 for a window run (image timestamp 0), 1 when a timestamp was
                // supplied with isAuto 0, and 11 when supplied with any other isAuto.
                _eventArgs.FromType = imgutsofserver == 0L ? 0 : isAuto == 0 ? 1 : 11;
                onCallback(AirCloudType.Begining, _eventArgs);
                // isLinked is read after LinkLan, so it reflects Device.Status as that call left
                // it.
                _socket.LinkLan(Device, "AirCloudAdapter.startBackup");
                var isFromWindow = imgutsofserver == 0;
                var isLinked = Device.Status == AirDeviceStatus.Lan;
                // Only a window run without a LAN link checks connect_status with islocal=0; a
                // failed check ends the run at once with LinkFailed and then Ended.
                if (isFromWindow && !isLinked)
                {
                    var r = _socket.GetDataFromPhone(Device, string.Format("/sdctl/cloud/connect_status/?islocal={0}", 0));
                    Log.Information("AirCloud -> retConnectStatus -> {0}, isOnLan: {1}, Device = {2}", r, isLinked, Device.Info);
                    if (r.Code != ResultCode.Success)
                    {
                        onCallback(AirCloudType.LinkFailed, _eventArgs);
                        onCallback(AirCloudType.Ended, _eventArgs);
                        State = AirCloudStateEnum.None;
                        return;
                    }
                }
                // Still unlinked means no download at all; only window runs get a Disconnected
                // callback, and automatic runs end with just Ended.
                if (!isLinked)
                {
                    Log.Information("AirCloud.startBackup -> disconnected, Device: {0}", Device.Info);
                    if (isFromWindow)
                    {
                        onCallback(AirCloudType.Disconnected, _eventArgs);
                    }
                }
                else
                {
                    // Window runs fetch timestamps here, and a failed fetch leaves -1 for the
                    // checks below.
                    if (imgutsofserver == 0L)
                    {
                        var ids = getUTSFromPhone();
                        imgutsofserver = ids[0];
                        vdoutsofserver = ids[1];
                    }

                    var settingFile = SettingsFile;
                    string settingJson = string.Empty;
                    long _lastTimeStamp = 0;
                    long _videoLTS = 0;

                    if (File.Exists(settingFile))
                    {
                        settingJson = File.ReadAllText(settingFile);
                    }

                    // A missing or unparsable settings file gives an empty JObject, so the run
                    // carries on with an empty record.
                    var jsonObjectFirst = settingJson.ToJObject() ?? new JObject();

                    if (jsonObjectFirst != null)
                    {
                        _lastTimeStamp = jsonObjectFirst.GetValue<long>("LTS");
                        _videoLTS = jsonObjectFirst.GetValue<long>("VDOLTS");
                    }
                    // Maps each phone path to {size, modified_time, md5}; existsLocalFile checks
                    // this map and the loop updates it.
                    _eventArgs.LocalContents = (JObject)jsonObjectFirst["contents"] ?? new JObject();
                    _eventArgs.ImageLTS = _lastTimeStamp;
                    _eventArgs.VideoLTS = _videoLTS;
                    Log.Information("AirCloud -> LTS={0},VideoLTS={3},UTS={1},Device={2}", _lastTimeStamp, imgutsofserver, Device.Info, _videoLTS);

                    // The branch order matters. A failed fetch (-1) is tested first, then both
                    // timestamps zero (nothing to back up), then equality with the saved
                    // LTS/VDOLTS (nothing changed). Example: saved 500/0 with phone 500/0 misses
                    // the second test and gives UpToDate for a window run.
                    if (imgutsofserver == -1)
                    {
                        Log.Information("AirCloud.startBackup -> UTS = 0, Device: {0}", Device.Info);
                        onCallback(AirCloudType.GetUTSFail, _eventArgs);
                    }
                    else if (imgutsofserver == 0 && vdoutsofserver == 0)
                    {
                        onCallback(AirCloudType.NoFiles, _eventArgs);
                    }
                    else if (_lastTimeStamp == imgutsofserver && _videoLTS == vdoutsofserver)
                    {
                        Log.Information("AirCloud.startBackup -> no media change, LTS: {0}, Video: {1} , Device: {2}", imgutsofserver, vdoutsofserver, Device.Info);
                        if (isFromWindow)
                        {
                            onCallback(AirCloudType.UpToDate, _eventArgs);
                        }
                        else
                        {
                            // An automatic run with nothing new sends backup_status 0 to the phone
                            // instead of raising UpToDate.
                            setPhoneBackupStatus(false);
                        }
                    }
                    else
                    {
                        var backupPath = AirCloudBackupPath;
                        // The saved LTS and VDOLTS go to the phone as last_time_stamp and
                        // video_lts, and pc_id is the socket's DeviceID.
                        var postData = string.Format("/sdctl/cloud/ask_list/?last_time_stamp={0}&pc_id={1}&video_lts={2}&pc_app_ver={3}",
                                                      _lastTimeStamp,
                                                      _socket.DeviceID,
                                                      _videoLTS,
                                                      Common.GetVersionNumber());
                        var phoneValue = _socket.GetDataFromPhone(Device, postData);
                        if (phoneValue.Code != ResultCode.Success)
                        {
                            onCallback(AirCloudType.LinkFailed, _eventArgs);
                            onCallback(AirCloudType.Ended, _eventArgs);
                            State = AirCloudStateEnum.None;
                            return;
                        }
                        var jsonString = phoneValue.ToString();

                        // When Device.EnableE2ee is set, the reply is first passed through
                        // GetJsonContent for this device. An empty result gives a null object,
                        // which skips the rest of the run body.
                        var jsonContent = Device.EnableE2ee ? jsonString.GetJsonContent(Device) : jsonString;
                        var jsonObject = jsonContent.IsNotEmpty() ? JsonParser.ParseString(jsonContent) : null;

                        if (jsonObject != null)
                        {
                            var fileItems = new List<AirCloudItem>();

                            // Images come from "filelist" and videos from "videolist"; both feed
                            // one list, so a single pass handles them together.
                            var filelist = jsonObject.GetArray("filelist");
                            if (filelist != null)
                            {
                                foreach (JsonObject j in filelist)
                                {
                                    fileItems.Add(new AirCloudItem(this, j, AirCloudItemType.Image, backupPath));
                                }
                            }
                            filelist = jsonObject.GetArray("videolist");
                            if (filelist != null)
                            {
                                foreach (JsonObject j in filelist)
                                {
                                    fileItems.Add(new AirCloudItem(this, j, AirCloudItemType.Video, backupPath));
                                }
                            }
                            if (fileItems.Count > 0)
                            {
                                var tmpMediaState = AirCloudStateEnum.None;
                                var watch = new AirWatch();
                                _eventArgs.TotalCount = fileItems.Count;
                                // Sorts oldest first by ModifiedTime. sendFileStatusToPhone moves
                                // ImageLTS/VideoLTS to each handled item's time, so the stored
                                // timestamps track how far the run got. Example: times 10, 30, 20
                                // become 10, 20, 30; stopping after the second image leaves
                                // ImageLTS at 20.
                                fileItems.Sort(delegate (AirCloudItem x, AirCloudItem y)
                                               {
                                                   if (x.ModifiedTime > y.ModifiedTime)
                                                   {
                                                       return 1;
                                                   }
                                                   if (x.ModifiedTime == y.ModifiedTime)
                                                   {
                                                       return 0;
                                                   }
                                                       return -1;
                                               });
                                watch.Start();
                                onCallback(AirCloudType.Running, _eventArgs);
                                // The heartbeat covers only the loop; if the phone stops reporting
                                // running, State turns to Cancel and no further file is started.
                                startHeartBeat();
                                Log.Information("AirCloud -> Start Backup, Count = {0}", fileItems.Count);
                                for (int i = 0; i < fileItems.Count; i++)
                                {
                                    // Checked before each item, so a cancel takes effect between
                                    // files, never during a download.
                                    if (State == AirCloudStateEnum.Cancel)
                                    {
                                        doCancelPhone();
                                        break;
                                    }
                                    // Zero-based index; sendFileStatusToPhone adds 1 when it
                                    // reports progress to the phone.
                                    _eventArgs.Progress = i;
                                    var item = fileItems[i];
                                    // Null when the path has no entry; a non-object value under
                                    // that key makes the cast throw, which ends the run through
                                    // the Failure callback.
                                    var localJsonObject = (JObject)_eventArgs.LocalContents[item.FilePath];
                                    var localMediaPath = item.LocalFilePath;
                                    Log.Information("AirCloud->index={2},file={0},ModifiedTime={1},Device={3},Size={4}", Path.GetFileName(item.FilePath), item.ModifiedTime, i,
                                                   Device.Name, item.Size);
                                    // An item whose LocalFilePath resolves outside the backup
                                    // folder is logged and skipped. It adds nothing to
                                    // BackupCount, so the run cannot end as Completed.
                                    if (!isInsideFolder(localMediaPath, backupPath))
                                    {
                                        Log.Warning("AirCloud -> file outside backup folder skipped, file={0}, Device={1}", item.FilePath, Device.Info);
                                    }
                                    else if (existsLocalFile(_eventArgs.LocalContents, item))
                                    {
                                        // Files already present still report status to the phone
                                        // and add to BackupCount, but not to RealBackupCount or
                                        // BackupSizes.
                                        sendFileStatusToPhone(item, _eventArgs);
                                    }
                                    else
                                    {
                                        // Any existing file at the target is removed and its
                                        // folder is created before the item is written.
                                        localMediaPath.DeleteFile();
                                        Folder.CreateFolder(Path.GetDirectoryName(localMediaPath));

                                        // Zero-byte items are created locally without any request
                                        // to the phone and count as Completed.
                                        if (item.Size == 0)
                                        {
                                            try
                                            {
                                                File.Create(localMediaPath);
                                            }
                                            catch (IOException ex)
                                            {
                                                Log.Warning(ex, "startBackup");
                                            }
                                            tmpMediaState = AirCloudStateEnum.Completed;
                                        }
                                        else
                                        {
                                            // A NoTempFile result gets exactly one retry; every
                                            // other result is kept as returned.
                                            tmpMediaState = downloadFileFromPhone(item, localMediaPath);
                                            if (tmpMediaState == AirCloudStateEnum.NoTempFile)
                                            {
                                                tmpMediaState = downloadFileFromPhone(item, localMediaPath);
                                            }
                                        }

                                        // A local write failure stops the whole run with
                                        // WriteFileError; progress so far is still saved after the
                                        // loop.
                                        if (tmpMediaState == AirCloudStateEnum.WriteFail)
                                        {
                                            onCallback(AirCloudType.WriteFileError, _eventArgs);
                                            break;
                                        }
                                        Log.Information("AirCloud ->index={2},ret={1},file={0},Device={3}", Path.GetFileName(item.FilePath), tmpMediaState, i, Device.Info);

                                        // A network error also stops the run; tmpMediaState stays
                                        // NetWorkError, which later holds back the extra cancel
                                        // request.
                                        if (tmpMediaState == AirCloudStateEnum.NetWorkError)
                                        {
                                            onCallback(AirCloudType.DownloadLinkFail, _eventArgs);
                                            break;
                                        }

                                        // Any other result leaves the item uncounted, and the loop
                                        // moves on to the next file.
                                        if (tmpMediaState == AirCloudStateEnum.Completed)
                                        {
                                            if (item.ItemType == AirCloudItemType.Image)
                                            {
                                                _eventArgs.ImageCount++;
                                                _eventArgs.ImageSize += item.Size;
                                            }
                                            else if (item.ItemType == AirCloudItemType.Video)
                                            {
                                                _eventArgs.VideoCount++;
                                                _eventArgs.VideoSize += item.Size;
                                            }
                                            _eventArgs.RealBackupCount++;
                                            _eventArgs.BackupSizes += item.Size;

                                            // Status goes to the phone before the record changes.
                                            // The entry is removed first because JObject.Add
                                            // throws when the key already exists.
                                            sendFileStatusToPhone(item, _eventArgs);

                                            localJsonObject = new JObject();
                                            localJsonObject.Add("size", item.Size);
                                            localJsonObject.Add("modified_time", item.ModifiedTime);
                                            localJsonObject.Add("md5", item.MD5);

                                            _eventArgs.LocalContents.Remove(item.FilePath);
                                            _eventArgs.LocalContents.Add(item.FilePath, localJsonObject);
                                        }
                                    }
                                    // Fires for every item, including skipped and failed ones, but
                                    // not for the item that ends the loop through break.
                                    onCallback(AirCloudType.Progress, _eventArgs);
                                }
                                // Reached whether the loop finished or left through break, so the
                                // timer is always stopped here.
                                stopHeartBeat();
                                fileItems.Clear();
                                fileItems = null;
                                watch.Finish();
                                _eventArgs.BackupTimes = watch.ElapsedMilliseconds;
                                Log.Information("AirCloud -> backupTimes={0}, Device={1}", _eventArgs.BackupTimes, Device.Info);

                                JObject saveJsonObject = new JObject();
                                // The record is rewritten only when at least one item was handled.
                                // The totals add this run's RealBackupCount and BackupSizes to the
                                // values read just before the write.
                                if (_eventArgs.BackupCount > 0)
                                {
                                    int totalFiles = TotalFilesCount;
                                    long totalSize = TotalFilesSize;
                                    saveJsonObject.Add("contents", _eventArgs.LocalContents);
                                    saveJsonObject.Add("last_complete_time", DateTimeHelper.ToUnixMilliseconds(DateTime.Now));
                                    saveJsonObject.Add("last_complete_filenum", _eventArgs.BackupCount);
                                    saveJsonObject.Add("last_complete_filesize", _eventArgs.BackupSizes);
                                    saveJsonObject.Add("total_complete_filenum", _eventArgs.RealBackupCount + totalFiles);
                                    saveJsonObject.Add("total_complete_filesize", _eventArgs.BackupSizes + totalSize);
                                    saveJsonObject.Add("id", Device.DeviceID);
                                    File.WriteAllText(settingFile, saveJsonObject.ToString(Newtonsoft.Json.Formatting.Indented));
                                }

                                // Chooses the timestamps to keep. If every item was handled,
                                // request_update_lts with status 1 supplies "timestamp" and
                                // "video", and a 0 or unparsed reply falls back to the last
                                // handled times. If none were handled, DownloadFail fires and
                                // nothing is kept. Otherwise one is taken off the last handled
                                // times, e.g. ImageLTS 1700 is stored as 1699.
                                _lastTimeStamp = 0;
                                _videoLTS = 0;
                                if (_eventArgs.BackupCount == _eventArgs.TotalCount)
                                {
                                    var r = setPhoneBackupStatus(true).ToString().ToJObject();
                                    _lastTimeStamp = r == null ? 0 : r.GetValue<long>("timestamp");
                                    if (_lastTimeStamp == 0)
                                    {
                                        _lastTimeStamp = _eventArgs.ImageLTS;
                                    }

                                    _videoLTS = r == null ? 0 : r.GetValue<long>("video");
                                    if (_videoLTS == 0)
                                    {
                                        _videoLTS = _eventArgs.VideoLTS;
                                    }
                                    onCallback(AirCloudType.Completed, _eventArgs);
                                }
                                else if (_eventArgs.BackupCount == 0)
                                {
                                    onCallback(AirCloudType.DownloadFail, _eventArgs);
                                }
                                else
                                {
                                    _lastTimeStamp = _eventArgs.ImageLTS > 0L ? _eventArgs.ImageLTS - 1L : 0L;
                                    _videoLTS = _eventArgs.VideoLTS > 0L ? _eventArgs.VideoLTS - 1L : 0L;
                                    onCallback(AirCloudType.Incomplete, _eventArgs);
                                }

                                // Zero timestamps are left out. The file is rewritten a second
                                // time only when at least one timestamp is non-zero; otherwise the
                                // first write, or the previous run's file, stays as it is.
                                if (_lastTimeStamp != 0)
                                {
                                    saveJsonObject.Add("LTS", _lastTimeStamp);
                                }
                                if (_videoLTS != 0)
                                {
                                    saveJsonObject.Add("VDOLTS", _videoLTS);
                                }
                                if (_lastTimeStamp + _videoLTS != 0)
                                {
                                    File.WriteAllText(settingFile, saveJsonObject.ToString(Newtonsoft.Json.Formatting.Indented));
                                }

                                // A run that ended short without a user or heartbeat cancel and
                                // without a network error tells the phone to cancel.
                                if (_eventArgs.BackupCount != _eventArgs.TotalCount && State != AirCloudStateEnum.Cancel && tmpMediaState != AirCloudStateEnum.NetWorkError)
                                {
                                    doCancelPhone();
                                }
                            }
                            else
                            {
                                onCallback(AirCloudType.NoFiles, _eventArgs);
                                if (isFromWindow)
                                {
                                    setPhoneBackupStatus(false);
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other exception reports Failure and is logged; the run then still falls
                // through to Ended and the State reset below.
                onCallback(AirCloudType.Failure, _eventArgs);
                Log.Warning(ex, "AirCloud.startBackup,Device:{0}", Device.Name);
            }
            Log.Information("AirCloud.startBackup->End,Device:{0}", Device.Name);
            onCallback(AirCloudType.Ended, _eventArgs);
            State = AirCloudStateEnum.None;
        }

        /// <summary>
        /// Dispose calls this to keep progress when a run is interrupted, and it writes nothing
        /// when BackupCount is 0. It saves the same fields as the end-of-run write. LTS is ImageLTS
        /// minus 1 (1700 becomes 1699), and VDOLTS is not written. _eventArgs is set, because
        /// Dispose calls this only while State is Running.
        /// </summary>
        private void writeLocalContents()
        {
            JObject saveJsonObject = new JObject();
            if (_eventArgs.BackupCount > 0)
            {
                int totalFiles = TotalFilesCount;
                long totalSize = TotalFilesSize;
                saveJsonObject.Add("contents", _eventArgs.LocalContents ?? new JObject());
                saveJsonObject.Add("last_complete_time", DateTimeHelper.ToUnixMilliseconds(DateTime.Now));
                saveJsonObject.Add("last_complete_filenum", _eventArgs.BackupCount);
                saveJsonObject.Add("last_complete_filesize", _eventArgs.BackupSizes);
                saveJsonObject.Add("total_complete_filenum", _eventArgs.RealBackupCount + totalFiles);
                saveJsonObject.Add("total_complete_filesize", _eventArgs.BackupSizes + totalSize);
                saveJsonObject.Add("id", Device.DeviceID);
                saveJsonObject.Add("LTS", _eventArgs.ImageLTS - 1L);
                File.WriteAllText(SettingsFile, saveJsonObject.ToString(Newtonsoft.Json.Formatting.Indented));
            }
        }

        /// <summary>
        /// Sends backup_status 1 or 0 to request_update_lts and returns the raw result; the
        /// end-of-run code reads new timestamps from the reply to status 1.
        /// </summary>
        private ExecuteResult setPhoneBackupStatus(bool success)
        {
            var status = success ? 1 : 0;
            var url = $"/sdctl/cloud/request_update_lts/?backup_status={status}";
            return _socket.GetDataFromPhone(Device, url);
        }

        /// <summary>
        /// Downloads one item over https on SSLPort when Device.AllowTls12() is true, otherwise
        /// over http on Port. The connection is created and started on the main thread. This worker
        /// blocks in connDelegate.WaitOne until the delegate signals and then returns aItem.State
        /// as the result.
        /// </summary>
        private AirCloudStateEnum downloadFileFromPhone(AirCloudItem aItem, string filePath)
        {
            var url = "";
            if (Device.AllowTls12())
            {
                // Doubled braces survive interpolation as literal {0}, {1} and {2} placeholders,
                // which the string.Format call below fills.
                url = $"https://{Device.NetOption.IPAddress}:{Device.NetOption.SSLPort}/sdctl/cloud/ask_file/?path={{0}}&pc_app_ver={{1}}&7bb={{2}}";
            }
            else
            {
                url = $"http://{Device.NetOption.IPAddress}:{Device.NetOption.Port}/sdctl/cloud/ask_file/?path={{0}}&pc_app_ver={{1}}&7bb={{2}}";
            }

            var urlString = string.Format(url,
                                           aItem.FilePath.ToUrlEncode(),
                                           Common.GetVersionNumber(),
                                           Device.Token7bb);
            NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(urlString));
            AirCloudConnectionDataDelegate connDelegate = new AirCloudConnectionDataDelegate(aItem);
            NSUrlConnection conn = null;
            // When UseBreakpoint is on and Device.IsLessGarroVik322() is false, a Range header is
            // sent. It resumes from DownItem.ReceiveSize only when the partial record's time and
            // size match the item, and otherwise it resets and starts at 0. Example: size 5000,
            // 2000 already received and same time give "bytes=2000-5000".
            if (aItem.UseBreakpoint && !Device.IsLessGarroVik322())
            {
                var rangeBeginPos = 0L;
                if (aItem.ModifiedTime == aItem.DownItem.ModifiedTime && aItem.Size == aItem.DownItem.FileSize)
                {
                    rangeBeginPos = aItem.DownItem.ReceiveSize;
                }

                if (rangeBeginPos == 0)
                {
                    aItem.DownItem.Reset();
                }

                var range = string.Format("bytes={0}-{1}", rangeBeginPos, aItem.Size);
                Log.Debug("File = {0}, Range = {1}", Path.GetFileName(aItem.LocalFilePath), range);
                request.Headers = NSDictionary.FromObjectAndKey(
                    new NSString(range),
                    new NSString("Range"));
                request.HttpMethod = "GET";
            }
            else
            {
                // Without a ranged request, any partial download state is cleared and the file is
                // fetched whole.
                aItem.DownItem.Clear();
            }
            BeginInvokeOnMainThread(delegate
            {
                conn = NSUrlConnection.FromRequest(request, connDelegate);
                conn.Start();
            });
            connDelegate.WaitOne();
            // conn is assigned inside the posted block; the null check covers the case where it
            // was never set.
            conn?.Dispose();
            return aItem.State;
        }

        /// <summary>
        /// Counts the item as handled and moves the matching timestamp to its ModifiedTime. Items
        /// arrive oldest first, so each timestamp ends at the newest handled time of its type.
        /// Progress is then reported one-based to file_status, and the reply is only logged.
        /// </summary>
        private void sendFileStatusToPhone(AirCloudItem aItem, AirCloudCallbackEventArgs args)
        {
            var filePath = aItem.FilePath;
            args.BackupCount++;
            if (aItem.ItemType == AirCloudItemType.Image)
            {
                args.ImageLTS = aItem.ModifiedTime;
            }
            else if (aItem.ItemType == AirCloudItemType.Video)
            {
                args.VideoLTS = aItem.ModifiedTime;
            }
            var statusUrl = $"/sdctl/cloud/file_status/?path={WebHelper.Share.UrlEncode(filePath)}&progress={(args.Progress + 1)}&total={args.TotalCount}";
            var result = _socket.GetDataFromPhone(Device, statusUrl);
            Log.Information("AirCloud.startBackup -> file_status: {0}, progress: {1}, total: {2}, Device: {3}", result, args.Progress + 1, args.TotalCount, Device.Info);
        }
    }

    /// <summary>
    /// Holds one styled text fragment with its key, value, position, link, font, colour, style
    /// flags and an optional attachment. IndexKey joins key and index with a dash, e.g. Key "bold"
    /// and Index 3 give "bold-3".
    /// </summary>
    public class AttributeNode
    {
        public const string Link_Key = "link";
        public const string Bold_Key = "bold";
        public const string Italic_Key = "italic";
        public const string ItalicBold_Key = "italicbold";
        public const string BoldItalic_Key = "bolditalic";
        public const string Image_Cell_Key = "image_cell";

        public string Key { get; set; }
        public string Value { get; set; }
        public int Location { get; set; }
        public int Index { get; set; }
        public string Url { get; set; }
        public string FontName { get; set; }
        public float FontSize { get; set; }
        public NSColor TextColor { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsThin { get; set; }
        public NSTextAttachment AttachmentCell { get; set; }

        /// <summary>
        /// Plain fragment: Key is empty and Index stays 0, so IndexKey is "-0".
        /// </summary>
        public AttributeNode(string value)
        {
            Location = 0;
            Key = "";
            Value = value;
        }

        public AttributeNode(string key, string value, int index)
        {
            Location = 0;
            Key = key;
            Value = value;
            Index = index;
        }

        public string IndexKey
        {
            get
            {
                return string.Format("{0}-{1}", Key, Index);
            }
        }
    }

    /// <summary>
    /// Wraps a background Thread with a name and abort flags. The shorter constructors chain to the
    /// four-argument one and default name to "", canAbort to true and start to true, so they start
    /// the thread at once. The thread's name is the given name, a dot and
    /// ThreadManager.Shares.ThreadIndex.
    /// </summary>
    public class ThreadItem
    {
        public Thread Thread { get; set; }
        public string Name { get; set; }
        public bool CanAbort { get; set; }
        public bool IsAbort { get; set; }

        public ThreadItem(ThreadStart threadStart) : this("", true, threadStart) { }

        public ThreadItem(string name, ThreadStart threadStart) : this(name, true, threadStart) { }

        public ThreadItem(string name, bool canAbort, ThreadStart threadStart) : this(name, canAbort, threadStart, true) { }

        /// <summary>
        /// Creation or start failures are logged and swallowed; if the Thread constructor itself
        /// throws, the Thread property stays null.
        /// </summary>
        public ThreadItem(string name, bool canAbort, ThreadStart threadStart, bool start)
        {
            try
            {
                Name = name;
                CanAbort = canAbort;
                Thread = new Thread(threadStart) {Name = string.Format("{0}.{1}", name, ThreadManager.Shares.ThreadIndex), IsBackground = true};
                if (start)
                {
                    Thread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "ThreadItem(name,canAbort,threadStart,start)");
            }
        }

        public bool IsAlive
        {
            get
            {
                return Thread.IsALiveExt();
            }
        }

        /// <summary>
        /// IsAbort is set before the stop request, so the flag is raised even if AbortExt throws;
        /// CanAbort is not consulted. A ThreadAbortException is caught without logging, and other
        /// exceptions are logged.
        /// </summary>
        public void Abort()
        {
            try
            {
                IsAbort = true;
                Thread.AbortExt();
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Abort");
            }
        }

        /// <summary>
        /// Sets the same flag but calls AbortWithJoinExt with no exception handling, so errors
        /// reach the caller.
        /// </summary>
        public void AbortWithJoin()
        {
            IsAbort = true;
            Thread.AbortWithJoinExt();
        }

        /// <summary>
        /// Meant for items built with start false; starting a thread that already started throws,
        /// and that is logged and swallowed here.
        /// </summary>
        public void Start()
        {
            try
            {
                if (Thread != null)
                {
                    Thread.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Start");
            }
        }
    }
}
