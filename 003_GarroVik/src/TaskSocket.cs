/*
 * Serves one accepted connection as a loop of framed requests, each a 4-byte big-endian length
 * followed by UTF-8 JSON that is parsed into a TaskSocketHeader. The sending device is found
 * through the owning AirSocket's user or nearby lists, and a 4-byte reply code is sent before
 * anything else is read. Event, text and batch headers are passed to AirSocket callbacks or
 * TransferManager and then end the connection. File and folder headers may be followed by raw body
 * bytes, which are streamed into a temporary file and renamed once the length matches. Progress
 * and status reach listeners only through TaskUpdate, and the Socket property must be set before
 * Start runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Newtonsoft.Json;
using System.Xml.Serialization;
using System.IO;
using TransferFrom = GarroVik.AirTransferFrom;

using System.Timers;
using Serilog;
using quameVik.Android;

namespace GarroVik
{
    public class TaskSocket
    {
        /// <summary>
        /// The owning AirSocket, which supplies User, NearbyDevices and the callbacks. Start
        /// dereferences it for Friend and Nearby lookups before it ever checks it for null.
        /// </summary>
        private AirSocket _socket;
        /// <summary>
        /// The accepted connection. Start reads from it and writes to it, and Close shuts it.
        /// </summary>
        private Socket _clientSocket;
        public AirSocket Socket
        {
            get
            {
                return _socket;
            }
            set
            {
                _socket = value;
            }
        }
        public Socket ClientSocket
        {
            get
            {
                return _clientSocket;
            }
        }
        /// <summary>
        /// TaskUpdate starts as an empty handler, so UpdateTask has something to invoke even when
        /// nobody subscribes.
        /// </summary>
        public TaskSocket(Socket client)
        {
            TaskUpdate = (a, b) =>
            {
            };
            _clientSocket = client;
        }
        /// <summary>
        /// Set once when Start begins. Speed is measured against it, so it covers every file
        /// received on this connection.
        /// </summary>
        private DateTime _startTime;
        public void Start()
        {
            // Declared outside the loop so the cleanup after the loop can see the last file task
            // handled.
            TaskInfo task = null;
            try
            {
                _startTime = DateTime.Now;
                // The elapsed value at the last progress push. Starting at -1 means the first
                // chunk already differs by at least 1, so it triggers an update.
                double r = -1;

                while (true)
                {
                    string strDeviceID;

                    // The length prefix is big-endian on the wire and is reversed before
                    // BitConverter. For example, bytes 00 00 01 00 become 00 01 00 00, which reads
                    // as 256 on a little-endian host.
                    byte[] bytArray = new byte[4];

                    _clientSocket.Receive(bytArray, 0, 4, SocketFlags.None);
                    Array.Reverse(bytArray);
                    var totalLength = BitConverter.ToInt32(bytArray, 0);

                    // A peer that closed before sending leaves the zero-filled buffer, which gives
                    // 0 and ends the session here.
                    if (totalLength <= 0)
                    {
                        Log.Information("Client Transfer Task Socket Msg Data Wrong");
                        break;
                    }

                    int length = 0;

                    int receive = 0;
                    // The buffer starts at the smaller of totalLength and 64 KiB and doubles when
                    // full, capped at totalLength. For 200000 bytes it grows 65536, then 131072,
                    // then 200000. The long multiply keeps the doubling from overflowing int.
                    byte[] recData = new byte[Math.Min(totalLength, 65536)];
                    while (receive < totalLength)
                    {
                        if (receive == recData.Length)
                        {
                            Array.Resize(ref recData, (int)Math.Min(recData.Length * 2L, totalLength));
                        }
                        Log.Information("Client Transfer Task Socket Receive:{0}/{1}", receive, totalLength - receive);
                        length = _clientSocket.Receive(recData, receive, recData.Length - receive, SocketFlags.None);
                        Log.Information("Client Transfer Task Socket Length:{0}", length);
                        // Receive returns 0 when the peer has closed. Leaving here keeps receive
                        // below totalLength, and the check after the loop handles that.
                        if (length <= 0)
                        {
                            break;
                        }
                        receive += length;
                    }

                    if (receive < totalLength)
                    {
                        Log.Information("Client Transfer Task Socket Receive Length Empty");
                        break;
                    }

                    // Only the first totalLength bytes are decoded, because the buffer may have
                    // been sized exactly or larger.
                    string strMessage = Encoding.UTF8.GetString(recData, 0, totalLength);

                    Array.Reverse(recData);
                    Log.Debug("Client Transfer Task Socket RecvData:" + strMessage);
                    // The as-cast turns any parse result that is not a JSON object into null,
                    // which ends the session without a reply.
                    var jsonObject = (JsonParser.ParseJson(strMessage) as JsonObject);
                    if (jsonObject == null)
                    {
                        Log.Information("Client Transfer Task Socket Jasonbject Data Empty");
                        break;
                    }

                    TaskSocketHeader socketHeader = TaskSocketHeader.Convert(jsonObject);

                    if (!socketHeader.IsValid)
                    {
                        Log.Information("Client Transfer Task Header Number Invalid");
                        break;
                    }

                    // DeviceId identifies the sender, and ChannelId is the fallback when DeviceId
                    // is empty.
                    strDeviceID = socketHeader.DeviceId.IsEmpty() ? socketHeader.ChannelId : socketHeader.DeviceId;

                    AirDevice device = null;

                    TaskReplyType reply = TaskReplyType.Success;

                    // A Friend sender must already be known to the user. If it is not, the reply
                    // becomes DeviceNotExists, which is sent and then ends the session.
                    if (socketHeader.TransferFrom == AirTransferFrom.Friend)
                    {
                        if (Socket.User.ExistsDevice(strDeviceID))
                        {
                            device = Socket.User.GetDevice(strDeviceID);
                        }
                        else
                        {
                            Log.Information("Transfer Cannot Find {0} Device Name", strDeviceID);
                            reply = TaskReplyType.DeviceNotExists;
                        }
                    }
                    else if (socketHeader.TransferFrom == AirTransferFrom.Nearby)
                    {
                        // A Nearby sender missing from the list is adopted from the header and
                        // announced through NearbyDeviceFound. With no header device, the loop
                        // ends before any reply is sent. Senders from any other source leave
                        // device null and still get Success.
                        device = Socket.NearbyDevices.Find(aa => aa.DeviceID.Compare(strDeviceID));
                        if (device == null)
                        {
                            Log.Information("Nearby Device Empty {0}", strDeviceID);
                            if (socketHeader.Device != null)
                            {
                                device = socketHeader.Device;
                                Socket.OnCallBack(AirMsgType.NearbyDeviceFound, device);
                            }
                            else
                            {
                                Log.Information("Nearby Device Not Found");
                                break;
                            }
                        }
                        else
                        {
                            // A known nearby device takes the header's address and file port. It
                            // takes the whole NetOption when its own is empty.
                            if (socketHeader.Device != null && !socketHeader.Device.NetOption.IsEmpty)
                            {
                                if (device.NetOption.IsEmpty)
                                {
                                    device.NetOption = socketHeader.Device.NetOption;
                                }
                                else
                                {
                                    device.NetOption.IPAddress = socketHeader.Device.NetOption.IPAddress;
                                    device.NetOption.FilePort = socketHeader.Device.NetOption.FilePort;
                                }
                            }
                        }
                    }

                    // Fills in the header's Device so later logging has a device even when the
                    // header carried none.
                    if (socketHeader.Device == null && device != null)
                    {
                        socketHeader.Device = device;
                    }

                    if (reply == TaskReplyType.Success)
                    {
                        // Chooses the reply before any body is read. Text and Event always
                        // succeed. File-family tasks are Cancelled when CheckRemoveRecv reports
                        // their Bid. A batch RequestVerify becomes Verifying, or Allows for a
                        // NearbyAlways device. A batch Allows is Cancelled if CheckBatchTask
                        // rejects it. Any other type fails.
                        switch (socketHeader.TaskType)
                        {
                            case TaskType.Text:
                            case TaskType.Event:
                                break;
                            case TaskType.File:
                            case TaskType.FolderStart:
                            case TaskType.FolderTransfer:
                            case TaskType.FolderEnd:
                                if (TransferManager.Shares.CheckRemoveRecv(socketHeader.Bid.ToString()))
                                {
                                    reply = TaskReplyType.Cancelled;
                                }
                                break;
                            case TaskType.Batch:
                                if (socketHeader.VerifyStatus == TaskVerifyType.RequestVerify)
                                {
                                    reply = TaskReplyType.Verifying;
                                    if (device != null && device.NearbyAlways)
                                    {
                                        reply = TaskReplyType.Allows;
                                    }
                                }
                                else if (socketHeader.VerifyStatus == TaskVerifyType.Allows)
                                {
                                    if (!TransferManager.Shares.CheckBatchTask(socketHeader.Bid.ToString()))
                                    {
                                        reply = TaskReplyType.Cancelled;
                                    }
                                }
                                break;
                            default:
                                reply = TaskReplyType.Fail;
                                Log.Information("Invalid Task Type");
                                break;
                        }
                    }

                    // The reply uses the same 4-byte big-endian framing as the length prefix.
                    // Because it comes before the body, it tells the sender whether to stream.
                    byte[] reply_data = BitConverter.GetBytes((int)reply);
                    Array.Reverse(reply_data);
                    _clientSocket.Send(reply_data);

                    // These codes end the session after the sender has been told. Success,
                    // Verifying and Allows go on to dispatch.
                    if (reply == TaskReplyType.Cancelled || reply == TaskReplyType.Fail || reply == TaskReplyType.DeviceNotExists)
                    {
                        break;
                    }

                    if (Socket == null)
                    {
                        break;
                    }

                    // Only the file-family branch sets this, so every other task type closes the
                    // connection after its handling.
                    bool keepReceiving = false;

                    switch (socketHeader.TaskType)
                    {
                        case TaskType.Event:
                            // The event's deviceID is forced to equal the resolved strDeviceID,
                            // replacing a different value or adding a missing one. The event is
                            // then wrapped as {"event": ...} for RecvMsg.
                            JsonObject jsonEvent = JsonParser.ParseString(socketHeader.EventString);
                            if (jsonEvent != null)
                            {
                                if (jsonEvent.ContainsKey("deviceID"))
                                {
                                    if (!jsonEvent.GetString("deviceID").Compare(strDeviceID))
                                    {
                                        jsonEvent.Remove("deviceID");
                                        jsonEvent.Add("deviceID", strDeviceID);
                                    }
                                }
                                else
                                {
                                    jsonEvent.Add("deviceID", strDeviceID);
                                }

                                JsonObject resendObj = new JsonObject() { { "event", jsonEvent } };
                                Socket.RecvMsg(resendObj, "Completed Task");
                            }
                            break;
                        case TaskType.Text:
                            // A text message becomes an already-completed download task handed to
                            // OnTextCallBack. It is never added to the receive list.
                            task = new TaskInfo() { Identify = socketHeader.Bid.ToString(), AllowsRetry = false, IsDownload = true, IsFromMainForm = true, Device = device, Type = TaskTypeEnum.Text, Body = socketHeader.Msg, Status = TaskStatusEnum.Completed, TransferFrom = device == null ? AirTransferFrom.Unknow : device.TransferFrom };
                            Socket.OnTextCallBack(task);
                            break;
                        case TaskType.Batch:
                            // The batch and each of its items get the resolved device, and the
                            // batch gets this Socket, before any callback sees them.
                            if (socketHeader.BatchTask != null)
                            {
                                socketHeader.BatchTask.Device = device;
                                socketHeader.BatchTask.Socket = Socket;
                                for (int i = 0; i < socketHeader.BatchTask.Items.Count; ++i)
                                {
                                    socketHeader.BatchTask.Items[i].Device = device;
                                }
                            }
                            // An automatic Allows (the NearbyAlways case) registers the batch and
                            // refreshes its UI at once. Verifying asks the user through
                            // SocketBatchTask. Otherwise the header's own Allows or Refuse starts
                            // or refuses a batch that is already registered.
                            if (reply == TaskReplyType.Verifying)
                            {
                                Socket.OnCallBack(AirMsgType.SocketBatchTask, socketHeader.BatchTask);
                            }
                            else if (reply == TaskReplyType.Allows)
                            {
                                Socket.OnCallBack(AirMsgType.SocketBatchAllows, socketHeader.BatchTask);

                                TransferManager.Shares.Add(socketHeader.BatchTask);
                                TransferManager.Shares.RefreshBatchTaskUI(socketHeader.BatchTask);
                            }
                            else if (socketHeader.VerifyStatus == TaskVerifyType.Allows)
                            {
                                TransferManager.Shares.StartBatchTask(socketHeader.Bid.ToString());
                            }
                            else if (socketHeader.VerifyStatus == TaskVerifyType.Refuse)
                            {
                                TransferManager.Shares.RefuseBatchTask(socketHeader.Bid.ToString());
                            }
                            break;
                        case TaskType.File:
                        case TaskType.FolderStart:
                        case TaskType.FolderTransfer:
                        case TaskType.FolderEnd:
                            // The task is looked up first as a batch item, which is cleared on
                            // NearbyRetry, then in the receive list. If neither has it, a new task
                            // is registered through AddReceiveTask.
                            string identify = socketHeader.Bid.ToString();

                            if (socketHeader.BatchId != 0)
                            {
                                task = TransferManager.Shares.GetTaskFromBatch(socketHeader.BatchId.ToString(), identify);
                                if (task != null && socketHeader.VerifyStatus == TaskVerifyType.NearbyRetry)
                                {
                                    task.Clear();
                                }
                            }

                            if (task == null)
                            {
                                task = TransferManager.Shares.GetReceiveTask(identify);
                            }

                            if (task == null)
                            {
                                task = new TaskInfo()
                                {
                                    Identify = identify,
                                    AllowsRetry = false,
                                    IsDownload = true,
                                    IsFromMainForm = true,
                                    Device = device,
                                    TransferFrom = device == null ? TransferFrom.Unknow : device.TransferFrom == AirTransferFrom.Nearby ? TransferFrom.Nearby : device.TransferFrom == AirTransferFrom.Friend ? TransferFrom.Friend : TransferFrom.Unknow
                                };
                                TransferManager.Shares.AddReceiveTask(task);
                            }

                            string Path = AirConfig.Shares.ReceivedFilePath;

                            string remote_file_name = socketHeader.FileName;

                            // File and FolderStart open a new transfer. Progress is reset, folder
                            // roots are marked Directory, and FileSize prefers TotalLength so a
                            // folder's percentage covers all of its entries.
                            if (socketHeader.TaskType == TaskType.File || socketHeader.TaskType == TaskType.FolderStart)
                            {
                                remote_file_name = FileHelper.GetFileName(System.IO.Path.Combine(Path, socketHeader.FileName));

                                task.FileName = System.IO.Path.GetFileName(remote_file_name);
                                task.FilePath = remote_file_name;
                                task.Status = TaskStatusEnum.Start;
                                task.FileSize = socketHeader.TotalLength == 0 ? socketHeader.FileLength : socketHeader.TotalLength;
                                task.ProgressSize = 0;
                                task.ProgressValue = 0;
                                task.Speed = "";

                                if (socketHeader.TaskType != TaskType.File)
                                {
                                    task.Type = TaskTypeEnum.Directory;
                                    task.IsDirectory = true;
                                }

                                // The database record is written before the cancellation check, so
                                // a transfer the sender cancelled is still recorded as
                                // CancelledByOther.
                                AirFileTransferDB.Shares.InsertFileTransfer(task, true);
                                if (socketHeader.VerifyStatus == TaskVerifyType.Cancelled)
                                {
                                    CompleteTask(task, TaskStatusEnum.CancelledByOther);
                                    break;
                                }
                                UpdateTask(task);
                            }
                            else if (socketHeader.TaskType == TaskType.FolderTransfer)
                            {
                                // Folder entries keep their path from the first '/' onward,
                                // appended to the folder's FilePath. For example, "C:\Recv\Photos"
                                // plus "Photos/a/b.jpg" gives "C:\Recv\Photos/a/b.jpg". A name
                                // without '/' makes Substring throw, which the catch below turns
                                // into Failed.
                                remote_file_name = task.FilePath + socketHeader.FileName.Substring(socketHeader.FileName.IndexOf('/'));
                            }

                            try
                            {
                                // Folder entries must stay under their folder's path, and other
                                // names under the receive folder. Anything outside fails the task
                                // and ends the session.
                                string baseFolder = socketHeader.TaskType == TaskType.FolderTransfer ? task.FilePath : Path;
                                if (!IsInsideFolder(baseFolder, remote_file_name))
                                {
                                    Log.Information("Received File Name Outside Receive Folder: {0}", remote_file_name);
                                    CompleteTask(task, TaskStatusEnum.Failed);
                                    break;
                                }

                                // A directory entry only creates the folder. No body is read and
                                // no second reply is sent.
                                if (socketHeader.IsDir)
                                {
                                    SeldeVia.Folder.CreateFolder(remote_file_name);
                                }
                                else
                                {
                                    var dir = System.IO.Path.GetDirectoryName(remote_file_name);
                                    // The body goes to a random-named file in the target directory
                                    // and is renamed only after verification, so partial data
                                    // never sits under the final name.
                                    string temp_file = System.IO.Path.Combine(dir, Guid.NewGuid().ToString("N"));
                                    long current_length = 0;

                                    // A zero-length file skips the socket entirely and just
                                    // produces an empty temporary file.
                                    if (socketHeader.FileLength == 0)
                                    {
                                        File.Create(temp_file).Close();
                                    }
                                    else
                                    {
                                        Log.Information("{0} Start Downloading From {1}", remote_file_name, (socketHeader.Device ?? device)?.Info);
                                        byte[] data_stream = new byte[307200];
                                        using (FileStream fStream = new FileStream(temp_file, FileMode.Create))
                                        {
                                            do
                                            {
                                                int read_length = _clientSocket.Receive(data_stream, 0, data_stream.Length, SocketFlags.None);

                                                // Reading stops when the peer closes or when the
                                                // user cancels or deletes the task mid-stream.
                                                if (read_length == 0 || task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted)
                                                {
                                                    break;
                                                }

                                                fStream.Write(data_stream, 0, read_length);
                                                current_length += read_length;
                                                task.ProgressSize += read_length;

                                                var dsecond = _startTime.GetCostSeconds();
                                                // Progress is pushed at most once per unit of
                                                // elapsed time. ProgressValue is a percentage, so
                                                // 1,500,000 of 3,000,000 bytes gives 50.
                                                if (dsecond - r >= 1)
                                                {
                                                    r = dsecond;
                                                    var speed = task.ProgressSize / dsecond;
                                                    task.ProgressValue = (int)((task.ProgressSize * 100) / task.FileSize);
                                                    task.Speed = FileHelper.FormatFileSizeForSpeed((long)speed) + "";
                                                    UpdateTask(task);
                                                }
                                            }
                                            while (current_length < socketHeader.FileLength);
                                        }

                                        Log.Information("{0} From Device {1} Complete", remote_file_name, socketHeader.Device?.Name ?? "");
                                    }

                                    // After a cancel or delete, the temporary file is removed and
                                    // the session ends without sending a second reply.
                                    if (task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted)
                                    {
                                        task.FilePath = string.Empty;
                                        temp_file.DeleteFile();
                                        break;
                                    }

                                    // The byte count must match FileLength exactly unless the
                                    // header waives the check. An existing file at the target is
                                    // deleted so File.Move can take its name.
                                    bool verified = socketHeader.IgnoreVerification || socketHeader.FileLength == current_length;
                                    if (verified)
                                    {
                                        remote_file_name.DeleteFile();
                                        File.Move(temp_file, remote_file_name);
                                    }
                                    else
                                    {
                                        task.FilePath = string.Empty;
                                        temp_file.DeleteFile();
                                        CompleteTask(task, TaskStatusEnum.Failed);
                                    }

                                    reply = verified ? TaskReplyType.Success : TaskReplyType.Fail;

                                    Log.Information("{0} Write File Complete From Device {1}", reply, remote_file_name, socketHeader.Device?.Name ?? "");

                                    // A second reply code is sent for each file body. A failed
                                    // body ends the session.
                                    byte[] result_data = BitConverter.GetBytes((int)reply);
                                    Array.Reverse(result_data);
                                    _clientSocket.Send(result_data);

                                    if (!verified)
                                    {
                                        break;
                                    }
                                }

                                // File and FolderEnd finish the task by comparing CompletedSize
                                // with FileSize. The break leaves keepReceiving false, so only
                                // FolderStart and FolderTransfer loop for another header.
                                if (socketHeader.TaskType == TaskType.File || socketHeader.TaskType == TaskType.FolderEnd)
                                {
                                    if (socketHeader.IgnoreVerification || task.CompletedSize >= task.FileSize)
                                    {
                                        CompleteTask(task, TaskStatusEnum.Completed);
                                    }
                                    else
                                    {
                                        CompleteTask(task, TaskStatusEnum.Failed);
                                    }
                                    break;
                                }
                            }
                            catch (Exception ee)
                            {
                                // Any exception while checking or writing the body fails the task
                                // and ends the session.
                                CompleteTask(task, TaskStatusEnum.Failed);
                                Log.Warning(ee, "File Download Fail");
                                break;
                            }
                            keepReceiving = true;
                            break;
                        default:
                            break;
                    }

                    if (!keepReceiving)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Socket and parse errors anywhere in the loop land here, and the cleanup below
                // still runs.
                Log.Warning(ex, "Completed Task");
            }

            // A task left in Start or WatingDownload with fewer completed bytes than its size is
            // marked Failed when the connection ends.
            if (task != null)
            {
                if (task.Status == TaskStatusEnum.Start || task.Status == TaskStatusEnum.WatingDownload)
                {
                    if (task.FileSize > 0 && task.CompletedSize < task.FileSize)
                    {
                        CompleteTask(task, TaskStatusEnum.Failed);
                    }
                }
            }

            Close();
        }

        /// <summary>
        /// Both paths go through GetFullPath and lose trailing separators, so ".." segments resolve
        /// before the ordinal, case-sensitive comparison. The path counts as inside only when it
        /// equals the root or starts with the root plus a separator. "C:\Recv\..\x" fails, and so
        /// does "C:\Recv2\a" against "C:\Recv". An empty folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            char[] separators = { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
            string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(separators);
            string full = System.IO.Path.GetFullPath(path).TrimEnd(separators);
            return full == root || full.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        /// <summary>
        /// Closes the socket only when it is non-null and IsAlive reports true.
        /// </summary>
        void Close()
        {
            if (_clientSocket != null && _clientSocket.IsAlive())
            {
                _clientSocket.Close();
            }
        }

        /// <summary>
        /// The task leaves the receive list when either its current status or the new one is
        /// Deleted or Completed. A task the user already set to Cancel or Deleted keeps that status
        /// and gets no update.
        /// </summary>
        private void CompleteTask(TaskInfo task, TaskStatusEnum status)
        {
            if(task.Status == TaskStatusEnum.Deleted || task.Status == TaskStatusEnum.Completed || status == TaskStatusEnum.Deleted || status == TaskStatusEnum.Completed)
            {
                TransferManager.Shares.RemoveReceiveTask(task.Identify);
            }

            if (task.Status != TaskStatusEnum.Cancel && task.Status != TaskStatusEnum.Deleted)
            {
                task.Status = status;
                UpdateTask(task);
            }
        }

        /// <summary>
        /// Receives the task and EventArgs.Empty on every progress and status change. It runs on
        /// the thread that called Start.
        /// </summary>
        public TaskActionDelegate TaskUpdate;
        
        void UpdateTask(TaskInfo task)
        {
            TaskUpdate?.Invoke(task, System.EventArgs.Empty);
        }
    }
}
