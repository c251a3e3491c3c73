/*
 * Receives incoming tasks from one accepted socket connection and dispatches them by type. Each
 * message starts with a 4-byte length and a UTF-8 JSON header, and the receiver answers with a
 * 4-byte status code. Start runs the whole exchange on the calling thread and loops over headers,
 * so a folder can arrive as a start header, then item headers each followed by raw file bytes,
 * then an end header; event, text and batch headers end the connection after one exchange.
 * Progress and final states of a TaskInfo go out through the TaskUpdate delegate, while the
 * AirSocket property supplies the user, the nearby devices and the callbacks. The paths that reach
 * the finish label mark unfinished transfers failed and close the client.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;

using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// Handles one connection. Socket must be assigned before Start, because GarroVik and Nearby
    /// headers read Socket.User and Socket.NearbyDevices before the null check that follows the
    /// first reply.
    /// </summary>
    public class TaskSocket
    {
        /// <summary>
        /// Closed by closeClient when Start returns through the finish label.
        /// </summary>
        private Socket _client;
        /// <summary>
        /// Set once when Start begins and never reset, so the speed shown for each later folder
        /// item is averaged over the whole connection.
        /// </summary>
        DateTime _startTime;

		public AirSocket Socket { get; set; }

		public Socket ClientSocket{ get { return _client; }}

		/// <summary>
		/// Starts as an empty delegate so raising it needs no subscriber; it receives the TaskInfo
		/// whose progress or status changed.
		/// </summary>
		public TaskActionDelegate TaskUpdate = delegate {  };

        /// <summary>
        /// Only stores the accepted socket; nothing is read until Start.
        /// </summary>
        public TaskSocket(Socket client)
        {
            _client = client;
        }

        /// <summary>
        /// Blocks until the peer closes, a header is rejected, or a task finishes. Exceptions from
        /// the outer body are logged and fall through to the finish cleanup instead of propagating.
        /// </summary>
        public void Start()
        {
            // Declared outside the loop so the finish block can see the last file task and mark it
            // failed if the connection dropped mid-transfer.
            TaskInfo task = null;
            try
            {
                _startTime = DateTime.Now;
                // Time of the last progress report, in seconds since _startTime. Starting at -1
                // makes the first received chunk report at once, since any elapsed time of 0 or
                // more is at least 1 above it.
                double seconds = -1;

                while (true)
                {
                    //4bytes 头部长度
                    byte[] headerLength = new byte[4];
                    _client.Receive(headerLength, 0, 4,0);
                    // The prefix is big-endian; reversing it before BitConverter.ToInt32 reads it
                    // correctly on a little-endian host, so the bytes 00 00 01 2C give 300.
                    Array.Reverse(headerLength);
                    int intHeaderLength = BitConverter.ToInt32(headerLength, 0);
                    // A zero or negative length ends the connection without any reply.
                    if (intHeaderLength <= 0)
                    {
                        Log.Information("TaskSocket.Start -> Empty Request!");
                        goto finish;
                    }

                    int intHeaderReadLength = 0;
                    int intHeaderCurrentLength = 0;
                    //接收头部
                    byte[] header = new byte[Math.Min(intHeaderLength, 65536)];
                    
                    // The buffer starts at no more than 64 KiB and doubles when full, capped at
                    // the declared length. A 200000-byte header grows from 65536 to 131072 to
                    // 200000, instead of allocating whatever a large prefix claims before any data
                    // arrives.
                    while (intHeaderCurrentLength < intHeaderLength)
                    {
                        if (intHeaderCurrentLength == header.Length)
                        {
                            Array.Resize(ref header, (int)Math.Min(header.Length * 2L, intHeaderLength));
                        }
                        Log.Information("TaskSocket->socket reader == intHeaderCurrentLength : {0}, intHeaderLength : {1}", intHeaderCurrentLength, intHeaderLength - intHeaderCurrentLength);
                        // Each Receive asks only for the free space left in the buffer; a return
                        // of 0 or less means the peer closed, which ends the connection.
                        intHeaderReadLength = _client.Receive(header, intHeaderCurrentLength, header.Length - intHeaderCurrentLength,0);

                        Log.Information("TaskSocket->socket reader == intHeaderReadLength : {0}", intHeaderReadLength);
                        if (intHeaderReadLength <= 0)
                        {
                            goto finish;
                        }
                        intHeaderCurrentLength += intHeaderReadLength;
                    }

                    if (intHeaderCurrentLength <= 0)
                    {
                        Log.Information("TaskSocket->Empty Header!");
                        goto finish;
                    }
                    // Decoded only after all intHeaderLength bytes have arrived, so a multi-byte
                    // UTF-8 character is never split between reads.
                    String strHeader = Encoding.UTF8.GetString(header, 0, intHeaderLength);

                    Array.Reverse(header);


                    Log.Debug("TaskSocket->" + strHeader);

                    // The header must be a JSON object; arrays, scalars or unparsable text end the
                    // connection without a reply.
                    var jsonHeader = JsonParser.ParseJson(strHeader) as JsonObject;
                    if (jsonHeader == null)
                    {
                        Log.Information("TaskSocket->Header format error");
                        goto finish;
                    }

					var strDeviceID = "";

                    var taskHeader = TaskSocketHeader.Convert(jsonHeader);
                    if (!taskHeader.IsValid)
                    {
                        Log.Information("TaskSocket->Header broken");
                        goto finish;
                    }

                    // The sender is identified by DeviceId, falling back to ChannelId when
                    // DeviceId is empty.
                    strDeviceID = (taskHeader.DeviceId.IsEmpty() ? taskHeader.ChannelId : taskHeader.DeviceId);

                    AirDevice device = null;
                    TaskReplyType result = TaskReplyType.Success;

                    // For GarroVik transfers the sender must be a device of the logged-in user. An
                    // unknown id does not stop here but yields DeviceNotExists, which is sent as
                    // the reply and then ends the connection.
                    if (taskHeader.TransferFrom == AirTransferFrom.GarroVik)
                    {
						//是否为登录账户下的设备
						if (Socket.User.ExistsDevice (strDeviceID)){
							device = Socket.User.GetDevice (strDeviceID);
						}else{
							Log.Information ("TaskSocket->it's a transfer task, but device is unknow, deviceid, {0}", strDeviceID);
							result = TaskReplyType.DeviceNotExists;
						}
					}
					else if(taskHeader.TransferFrom == AirTransferFrom.Nearby) {
                        // Nearby senders are looked up by id among the known nearby devices. An
                        // unknown sender is still accepted if the header carries a device
                        // description, which is announced through NearbyDeviceFound.
                        device = Socket.NearbyDevices.Find(aa => aa.DeviceID.Compare(strDeviceID));

                        if (device == null)
                        {
                            Log.Information("TaskSocket->it's a nearby task, but device is unknow, deviceid, {0}", strDeviceID);
                            if (taskHeader.Device != null)
                            {
                                device = taskHeader.Device;
                                Socket.OnCallBack(AirMsgType.NearbyDeviceFound, device);
                            }
                            else
                            {
                                Log.Information("TaskSocket->header.Device is null");
                                goto finish;
                            }
                        }
                        else
                        {
                            // For a known nearby device, a non-empty NetOption in the header
                            // refreshes the stored one. It is copied whole if the stored one is
                            // empty; otherwise only the IP address and file port change, and the
                            // rest of the stored option is kept.
                            if (taskHeader.Device != null)
                            {
                                //当对方机型升级后，可更新网络连接参数
                                if (!taskHeader.Device.NetOption.IsEmpty)
                                {
                                    //断开连接时会重置NetOption==null
                                    if (device.NetOption.IsEmpty)
                                    {
                                        device.NetOption = taskHeader.Device.NetOption;
                                    }
                                    else
                                    {
                                        device.NetOption.IPAddress = taskHeader.Device.NetOption.IPAddress;
                                        device.NetOption.FilePort = taskHeader.Device.NetOption.FilePort;
                                        //因为共享keys为对端公钥，意味着为对方NetOption中，所以不需要更新
                                    }
                                }
                            }
                        }
                    }

                    // Later code and the batch items read taskHeader.Device, so the resolved
                    // device fills it when the header had none.
                    if (taskHeader.Device == null && device != null)
                    {
                        taskHeader.Device = device;
                    }

                    // The pre-check runs only while result is still Success, so a DeviceNotExists
                    // result skips it and is sent as it is.
                    if (result == TaskReplyType.Success)
                    {
                        switch (taskHeader.TaskType)
                        {
                            case TaskType.Text:
                                break;
                            case TaskType.Event:
                                break;

                            case TaskType.File:
                            case TaskType.FolderStart:
                            case TaskType.FolderTransfer:
                            case TaskType.FolderEnd:
                                // File and folder headers whose bid CheckRemoveRecv reports are
                                // answered Cancelled.
                                if (TransferManager.Shares.CheckRemoveRecv(taskHeader.Bid.ToString()))
                                {
                                    result = TaskReplyType.Cancelled;
                                }
                                break;
                            case TaskType.Batch:
                                // A batch asking for verification is answered Verifying, or Allows
                                // at once when the device has NearbyAlways set. A batch marked
                                // Allows is answered Cancelled if CheckBatchTask does not accept
                                // its bid.
                                if (taskHeader.VerifyStatus == TaskVerifyType.RequestVerify)
                                {
                                    result = TaskReplyType.Verifying;

                                    if (device != null && device.NearbyAlways){
                                        result = TaskReplyType.Allows;
                                    }

									break;
								}

								if (taskHeader.VerifyStatus == TaskVerifyType.Allows)
								{
									if (!TransferManager.Shares.CheckBatchTask (taskHeader.Bid.ToString())) {
										result = TaskReplyType.Cancelled;
									}
									break;
								}
								
								break;
							default:
								// Any other task type is refused with Fail.
								result = TaskReplyType.Fail;
								Log.Information("TaskSocket->socket header err");
								break;
						}
					}
					
					{
						// The reply is the result code as a big-endian 4-byte integer, mirroring
						// the length prefix. It is sent before any body data, and Cancelled, Fail
						// or DeviceNotExists end the connection right after it.
						var bytesResult = BitConverter.GetBytes((int)result);
						Array.Reverse(bytesResult);
						_client.Send(bytesResult);
						if (result == TaskReplyType.Cancelled || result == TaskReplyType.Fail || result == TaskReplyType.DeviceNotExists)
						{
							goto finish;
						}
						if (Socket == null)
						{
							goto finish;
						}
					}

					switch(taskHeader.TaskType)
					{
                        case TaskType.Event:
                            {
                                // The event payload's deviceid is set to the resolved sender id,
                                // replacing a differing value or adding one, and the payload is
                                // then wrapped as {"msg": data} for RecvMsg. The connection ends
                                // whether or not the payload parsed.
                                var data = JsonParser.ParseString(taskHeader.EventString);
                                if (data != null)
                                {
                                    if (data.ContainsKey("deviceid"))
                                    {
                                        var deviceId = LocalizationExtensions.GetString(data, "deviceid", false);
                                        if (!LocalizationExtensions.Compare(deviceId, strDeviceID))
                                        {
                                            data.Remove("deviceid");
                                            data.Add("deviceid", strDeviceID);
                                        }
                                    }
                                    else
                                    {
                                        data.Add("deviceid", strDeviceID);
                                    }

									JsonObject jsonMsg = new JsonObject
									{
										{ "msg", data }
									};

                                    Socket.RecvMsg(jsonMsg, "TaskSocket.Start");
                                }
								
                                goto finish;
                            }
                        case TaskType.Text:
                            {
                                // Text needs no body because the message travels in the header, so
                                // the task is created already Completed and handed to
                                // OnTextCallBack.
                                task = new TaskInfo()
                                {
                                    Identify = taskHeader.Bid.ToString(),
                                    AllowsRetry = false,
                                    IsDownload = true,
                                    IsFromMainForm = true,
                                    Device = device,
                                    Type = TaskTypeEnum.Text,
                                    Body = taskHeader.Msg,
                                    Status = TaskStatusEnum.Completed,
                                    TransferFrom = device == null ? AirTransferFrom.Unknow : device.TransferFrom
								};

                                Socket.OnTextCallBack(task);
                                goto finish;
                            }
                        case TaskType.Batch:
                            {
                                // The batch and each of its items get the resolved device, and the
                                // batch gets the socket, before any callback or TransferManager
                                // call uses them.
                                if (taskHeader.BatchTask != null)
                                {
									taskHeader.BatchTask.Device = device;
                                    taskHeader.BatchTask.Socket = Socket;
                                    for (int i = 0; i < taskHeader.BatchTask.Items.Count; i++)
                                    {
                                        taskHeader.BatchTask.Items[i].Device = device;
                                    }
                                }

								// The outcome follows the pre-check: Verifying raises
								// SocketBatchTask, and Allows raises SocketBatchAllows and
								// registers the batch. Otherwise the header's VerifyStatus starts
								// or refuses the batch. Every batch path ends the connection.
								if (result == TaskReplyType.Verifying) {
									Socket.OnCallBack(AirMsgType.SocketBatchTask, taskHeader.BatchTask);
									goto finish;
								}else if (result == TaskReplyType.Allows) {
									Socket.OnCallBack(AirMsgType.SocketBatchAllows, taskHeader.BatchTask);
									TransferManager.Shares.Add (taskHeader.BatchTask);
                                    TransferManager.Shares.RefreshBatchTaskUI(taskHeader.BatchTask);
									goto finish;
								}

								if (taskHeader.VerifyStatus == TaskVerifyType.Allows)
								{
									TransferManager.Shares.StartBatchTask (taskHeader.Bid.ToString());
									goto finish;
								}

								if (taskHeader.VerifyStatus == TaskVerifyType.Refuse)
								{
									TransferManager.Shares.RefuseBatchTask (taskHeader.Bid.ToString());
                                }

								goto finish;
                            }
                        case TaskType.File:
                        case TaskType.FolderStart:
                        case TaskType.FolderTransfer:
                        case TaskType.FolderEnd:
                            {
                                var identify = taskHeader.Bid.ToString();
                                // A task is looked up first in its batch, then among the receive
                                // tasks, and is created and registered only if both miss. A
                                // NearbyRetry header clears a batch task found here before it is
                                // reused.
                                if (taskHeader.BatchId != 0) {
									task = TransferManager.Shares.GetTaskFromBatch (taskHeader.BatchId.ToString(), identify);
									if (task != null && taskHeader.VerifyStatus == TaskVerifyType.NearbyRetry) {
										task.Clear ();
									}
								}

                                if (task == null) {
									task = TransferManager.Shares.GetReceiveTask (identify);
								}
                                
                                if (task == null)
                                {
                                    // TransferFrom is produced by casting integers: 1 for a Nearby
                                    // device, 2 for a Friend device, and -1 for anything else or
                                    // no device.
                                    task = new TaskInfo()
                                    {
                                        Identify = identify,
                                        AllowsRetry = false,
                                        IsDownload = true,
                                        IsFromMainForm = true,
                                        Device = device,
                                        TransferFrom = (AirTransferFrom) (device == null ? -1 : device.TransferFrom == AirTransferFrom.Nearby ? 1 : device.TransferFrom == AirTransferFrom.Friend ? 2 : -1)
                                    };
                                    TransferManager.Shares.AddReceiveTask(task);
                                }

                                string receivedFD = AirConfig.Share.ReceivedFilePath;
                                string targetFile = taskHeader.FileName;
                                

                                // File and FolderStart headers name the top-level target inside
                                // the receive folder. The name returned by FileHelper.GetFileName
                                // is what gets checked and used, and it is rejected if it resolves
                                // outside that folder, for example through "../" segments.
                                if (taskHeader.TaskType == TaskType.File || taskHeader.TaskType == TaskType.FolderStart)
                                {
                                    targetFile = FileHelper.GetFileName(Path.Combine(receivedFD, taskHeader.FileName));
                                    if (!IsUnderFolder(receivedFD, targetFile))
                                    {
                                        Log.Information("TaskSocket->file name outside receive folder: {0}", taskHeader.FileName);
                                        OnTaskUpdate(task, TaskStatusEnum.Failed);
                                        goto finish;
                                    }
                                    
                                    task.FileName = Path.GetFileName(targetFile);
                                    task.FilePath = targetFile;
									task.Status = TaskStatusEnum.Start;
                                    // TotalLength is used as the task size, and FileLength only
                                    // when TotalLength is 0; progress percentages divide by this
                                    // value.
                                    task.FileSize = (taskHeader.TotalLength == 0 ? taskHeader.FileLength : taskHeader.TotalLength);
                                    // Progress counters are reset only on File and FolderStart, so
                                    // for a folder they keep growing across all its FolderTransfer
                                    // items.
                                    task.ProgressSize = 0;
                                    task.ProgressValue = 0;
                                    task.Speed = "";
                                    if (taskHeader.TaskType != TaskType.File)
                                    {
                                        task.Type = TaskTypeEnum.Directory;
                                        task.IsDirectory = true;
                                    }
                                    // The task is written to the transfer database before a
                                    // sender-side cancellation is checked, so a cancelled transfer
                                    // still leaves a record.
                                    AirFileTransferDB.Shares.InsertFileTransfer(task, true);

                                    if (taskHeader.VerifyStatus == TaskVerifyType.Cancelled) {
										OnTaskUpdate (task, TaskStatusEnum.CancelledByOther);
										goto finish;
									}

                                    OnTaskUpdate(task);
                                }
								else if(taskHeader.TaskType == TaskType.FolderTransfer){
                                    // A folder item's path has the folder name as its first
                                    // segment, and that segment is swapped for the task's
                                    // FilePath. "Photos/a/b.jpg" under a FilePath of "/recv/Photos
                                    // (1)" lands at "/recv/Photos (1)/a/b.jpg", and the result
                                    // must stay inside that folder.
                                    targetFile = task.FilePath + taskHeader.FileName.Substring(taskHeader.FileName.IndexOf('/'));
                                    if (!IsUnderFolder(task.FilePath, targetFile))
                                    {
                                        Log.Information("TaskSocket->file name outside folder: {0}", taskHeader.FileName);
                                        OnTaskUpdate(task, TaskStatusEnum.Failed);
                                        goto finish;
                                    }
                                }

                                
                                try
                                {
                                    if (taskHeader.IsDir)
                                    {
                                        Folder.CreateFolder(targetFile);
                                    }
                                    else
                                    {
                                        /// 此处为bug修复，为了避免因为windows环境下的*:<>那类的命名（因为windows的规范），导致后续的改名动作失败
                                        /// 因为此前的代码针对脏字符进行了替换处理，然后文件名不一致，会导致读取失败，所以暂时采用临时命名然后改名的方案
                                        var targetFd = Path.GetDirectoryName(targetFile);
                                        // Data goes to a temp file in the target directory, named
                                        // by a GUID in its 32-hex-digit "N" form. It is renamed
                                        // only once the size checks out, so a partial transfer
                                        // never sits under the real name.
                                        var temp =  Guid.NewGuid();
                                        var targetTempFile = Path.Combine(targetFd, temp.ToString("N"));
                                        long recvCount = 0;
                                        if (taskHeader.FileLength == 0)
                                        {
                                            // An empty file is created directly, and no body bytes
                                            // are read for it.
                                            File.Create(targetTempFile).Close();
                                        }
                                        else
                                        {
											Log.Information ("TaskSocket.Start Receive {0}, Device: {1}", targetFile, (taskHeader.Device ?? device)?.Info);

											// A 300 KiB read buffer; each Receive returns whatever
											// has arrived, up to that size.
											byte[] bytes = new byte[307200];
                                            using (FileStream targetStream = new FileStream(targetTempFile, FileMode.Create))
                                            {
                                                do
                                                {
                                                    int recv = _client.Receive(bytes, 0, bytes.Length, 0);
                                                    // A return of 0 means the peer closed. A task
                                                    // cancelled or deleted locally stops the read
                                                    // between chunks.
                                                    if (recv == 0 || task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted)
                                                    {
                                                        break;
                                                    }

                                                    targetStream.Write(bytes, 0, recv);
                                                    recvCount += (long)recv;

                                                    task.ProgressSize += recv;
                                                    var ds = DateTimeHelper.GetCostSeconds(_startTime);
                                                    // Progress is reported at most about once per
                                                    // second. For example, 5,000,000 of 20,000,000 bytes
                                                    // after 4 s gives 25 percent and a raw speed of
                                                    // 1,250,000 bytes per second before formatting.
                                                    if (ds - seconds >= 1)
                                                    {
                                                        seconds = ds;
                                                        var speedRaw = task.ProgressSize / ds;
                                                        task.ProgressValue = (int)(task.ProgressSize * 100 / task.FileSize);
                                                        task.Speed = FileHelper.FormatFileSizeForSpeed((long)speedRaw) + "/s";
                                                        OnTaskUpdate(task);
                                                    }
                                                } while (recvCount < taskHeader.FileLength);
                                            }

                                            Log.Information("TaskSocket Receive {0} Completed,Device: {1}", targetFile, taskHeader.Device?.Name ?? "");
                                        }

                                        // A locally cancelled or deleted task drops its temp file
                                        // and sends no per-file reply.
                                        if(task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted)
                                        {
                                            task.FilePath = "";
                                            LocalizationExtensions.DeleteFile(targetTempFile);
                                            goto finish;
                                        }

                                        var result_error = false;
                                        // IgnoreVerification accepts the file whatever the count;
                                        // otherwise the received byte count must equal FileLength
                                        // exactly.
                                        var isComplete = taskHeader.IgnoreVerification || taskHeader.FileLength == recvCount;
                                        if(isComplete)
                                        {
                                            // Any existing file at the target is deleted first so
                                            // that the move does not fail on it.
                                            LocalizationExtensions.DeleteFile(targetFile);
                                            File.Move(targetTempFile, targetFile);
                                        }

                                        else
                                        {
                                            task.FilePath = "";
                                            LocalizationExtensions.DeleteFile(targetTempFile);
                                            OnTaskUpdate(task, TaskStatusEnum.Failed);
                                            result_error = true;
                                        }
                                        
                                        result = isComplete == true ? TaskReplyType.Success : TaskReplyType.Fail;
                                        Log.Information("TaskSocket->socket file response: {0},file: {1},Device: {2}",result, targetFile, taskHeader.Device?.Name ?? "");

                                        // Each received file gets its own 4-byte reply, Success or
                                        // Fail, after its body. A failure ends the connection,
                                        // while success on a folder item returns to the outer loop
                                        // for the next header.
                                        var bytesResult = BitConverter.GetBytes((int)result);
                                        Array.Reverse(bytesResult);
                                        _client.Send(bytesResult);

                                        if (result_error) {
                                            goto finish;
                                        }
                                    }

                                    // File and FolderEnd close the task: Completed when
                                    // IgnoreVerification is set or CompletedSize reaches FileSize,
                                    // otherwise Failed. The connection then ends.
                                    if (taskHeader.TaskType == TaskType.File || taskHeader.TaskType == TaskType.FolderEnd)
                                    {
                                        if (taskHeader.IgnoreVerification || task.CompletedSize >= task.FileSize) {
											OnTaskUpdate (task, TaskStatusEnum.Completed);
										} else {
											OnTaskUpdate (task, TaskStatusEnum.Failed);
										}
                                        goto finish;
                                    }
                                    
                                }
                                catch (Exception exception)
                                {
                                    // Any error while creating or writing the target marks the
                                    // task failed and ends the connection.
                                    OnTaskUpdate(task, TaskStatusEnum.Failed);
                                    Log.Warning(exception, "TaskSocket.Start.Recv");
                                    goto finish;
                                }
                                // Only FolderStart and FolderTransfer items reach this point, and
                                // they keep the connection open for the next header.
                                break;
                            }
                        default:
                            // Any other type ends the connection.
                            goto finish;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "TaskSocket.Start");
            }

            // Shared exit for the goto paths and for exceptions caught by the outer handler. A
            // task still in Start or Queue whose completed bytes fall short of a positive size is
            // marked failed, and then the socket is closed.
            finish:

            //Socket failed
            if (task != null)
            {
                if (task.Status == TaskStatusEnum.Start || task.Status == TaskStatusEnum.Queue)
                {
                    if (task.FileSize > 0 && task.CompletedSize < task.FileSize)
                    {
                        OnTaskUpdate(task, TaskStatusEnum.Failed);
                    }
                }
            }
            closeClient();
        }

        /// <summary>
        /// Resolves both paths to absolute form and trims their trailing separators. A path counts
        /// as inside when it equals the base or starts with the base plus a separator, so with base
        /// "/recv" the path "/recv2/x" is rejected even though it shares the prefix. An empty
        /// argument stands for the current directory, and the comparison is ordinal, so case must
        /// match exactly.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar);
            var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(Path.DirectorySeparatorChar);
            return full == root || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        void closeClient()
        {
            // Closes the client only when it is non-null and IsAlive reports it alive.
            if(_client != null && _client.IsAlive())
            {
				_client.Close();
            }
        }

        #region events
        /// <summary>
        /// Removal from the receive list happens when either the current or the new status is
        /// Deleted or Completed. It runs before the guard, so a deleted task is removed even though
        /// its status is left unchanged. A task already in Cancel or Deleted keeps that status and
        /// raises no update.
        /// </summary>
        void OnTaskUpdate(TaskInfo task, TaskStatusEnum status)
        {
            if (task.Status == TaskStatusEnum.Deleted || task.Status == TaskStatusEnum.Completed || status == TaskStatusEnum.Deleted || status == TaskStatusEnum.Completed)
            {
                TransferManager.Shares.RemoveReceiveTask(task.Identify);
            }

            if (task.Status != TaskStatusEnum.Cancel && task.Status != TaskStatusEnum.Deleted)
            {
                task.Status = status;
                OnTaskUpdate(task);
            }
		}

		/// <summary>
		/// Raises TaskUpdate with EventArgs.Empty; the null check covers a caller that set the
		/// public field to null.
		/// </summary>
		void OnTaskUpdate(TaskInfo task)
		{
			if (TaskUpdate != null)
			{
                TaskUpdate(task,EventArgs.Empty);
			}
		}
        #endregion events

    }
}
