/*
 * Holds a batch of file tasks bound for one device and negotiates it with that device before any
 * transfer. SendVerify opens a fresh TCP connection to the device's file port and sends one
 * length-prefixed JSON message. It then reads a four-byte reply and moves the batch in
 * TransferManager by its Identity. Two flags choose whether the message is a request (with the
 * task list), an allow or a reject. SendVerifyThread runs SendVerify on a ThreadManager thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SeldeVia;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
    public class BatchTask
    {
        private const string TID_SEND_BATCH_VERIFY = "TID_SEND_BATCH_VERIFY";

        string GUID_IDENTIFY;

        AirDevice DEVICE;

        List<TaskInfo> _Items;

        AirSocket mSocket;

        public string Identity
        {
            get { return GUID_IDENTIFY; }
            set { GUID_IDENTIFY = value; }
        }

        public AirDevice Device
        {
            get { return DEVICE; }
            set { DEVICE = value; }
        }

        public List<TaskInfo> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }

        public AirSocket Socket
        {
            get { return mSocket; }
            set { mSocket = value; }
        }

        AirTransferFrom mTransferFrom;

        public AirTransferFrom TransferFrom
        {
            get { return mTransferFrom; }
            set { mTransferFrom = value; }
        }

        long mTotalLength;

        public long TotalLength
        {
            get { return mTotalLength; }
            set { mTotalLength = value; }
        }

        public int Count
        {
            get { return this.Items.Count; }
        }


        public BatchTask()
        {
            // The creation time in Unix milliseconds, as text; it is sent as a number, and
            // TransferManager finds the batch by it.
            this.Identity = DateTimeHelper.ToUnixMilliseconds(DateTime.Now).ToString();
            this.Items = new List<TaskInfo>();
            // Nearby unless a caller sets TransferFrom; the value is sent as transferFrom.
            TransferFrom = AirTransferFrom.Nearby;
            TotalLength = 0;
        }

        public void Add(TaskInfo task)
        {
            this.Items.Add(task);
            // TotalLength is the running sum of FileSize over tasks added here; adding files of
            // 100 and 250 bytes gives 350.
            TotalLength += task.FileSize;
        }

        private Socket CreateNewSocket(string ipAddress, int port, int timeout)
        {
            int buffer_size = AirConfig.Shares.TransferBufferSize;
            ManualResetEvent waitEvent = null;

            Log.Information("Conntected to {address}:{port}", ipAddress, port);

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Asks for 1 MB buffers and falls back to 30 KB when setting that size throws.
            try { socket.SendBufferSize = 1 * 1024 * 1024; }
            catch { socket.SendBufferSize = 30 * 1024; }

            try { socket.ReceiveBufferSize = 1 * 1024 * 1024; }
            catch { socket.ReceiveBufferSize = 30 * 1024; }

            // These 20-second limits bound the Send and Receive calls in SendVerify; a timeout
            // throws there and fails the batch.
            socket.ReceiveTimeout = 20 * 1000;
            socket.SendTimeout = 20 * 1000;
            socket.Blocking = true;

            try
            {
                waitEvent = new ManualResetEvent(false);
                // The callback only signals the wait; whether the connection succeeded is read
                // later from socket.Connected.
                socket.BeginConnect(ipAddress, port, (ar) =>
                {
                    waitEvent.Set();
                },null);

                // Waits at most timeout milliseconds; the socket is returned whether or not the
                // connect finished, and the caller checks Connected.
                waitEvent.WaitOne(timeout);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Socket Connect FAIL");
            }

            return socket;
        }

        public void SendVerifyThread(bool request, bool allows)
        {
            // The UI is refreshed up front for a request or an allow, but not for a reject.
            if (request || allows)
            {
                TransferManager.Shares.RefreshBatchTaskUI(this);
            }

            // The whole exchange runs on the thread named TID_SEND_BATCH_VERIFY, not on the
            // caller's thread.
            ThreadManager.Shares.Start(TID_SEND_BATCH_VERIFY, () =>
            {
                SendVerify(request, allows);
            });
        }

        /// <summary>
        /// 发送批量验证请求给客户端
        /// </summary>
        public void SendVerify(bool request, bool allows)
        {
            Socket socket = null;

            try
            {
                // Connects to the device's IP address and file port with a five-second limit.
                socket = this.CreateNewSocket(Device.NetOption.IPAddress, Device.NetOption.FilePort, 5*1000);

                if (socket.Connected)
                {
                    // request takes precedence over allows: (true, any) gives Request, (false,
                    // true) gives Allows and (false, false) gives Rejects.
                    TaskVerifyType verifyType =  request?TaskVerifyType.Request:allows?TaskVerifyType.Allows:TaskVerifyType.Rejects;
                    string accountId = string.Empty;
                    string deviceId = string.Empty;
                    string accouont = string.Empty;
                    string nickName = string.Empty;
                    // When mSocket.Invalid() is true, the four account fields go out as empty
                    // strings.
                    if(!mSocket.Invalid())
                    {
                        accountId = this.Socket.User.AccountId;
                        deviceId = this.Socket.DeviceID;
                        accouont = this.Socket.User.Account;
                        nickName = this.Socket.User.NickName;

                    }
                    // Describes this PC; filePort is this machine's file server port, which is 0
                    // while AirFileServer has not yet picked one.
                    var commonTaskInfo = new JObject() {
                        {"accountId", accountId},
                        {"account", accouont},
                        {"nickname", nickName},
                        {"OS", SeldeVia.Common.GetComputerName()},
                        {"OSType", "2"},
                        {"ipAddress",SeldeVia.Common.GetIPAddress()},
                        {"filePort", AirFileServer.FILE_SERVER_PORT.ToInt32()}
                    };

                    var obj = new JObject() {
                        {"fromDeviceId",deviceId},
                        {"version",SeldeVia.Common.GetVersionNumber()},
                        {"identify",Identity.ToLong()},
                        {"type",(int)AirMessageType.FILE},
                        {"fromOSType",6},
                        {"transferFrom",(int)TransferFrom},
                        {"versionStatus",(int)verifyType},
                        {"commonInfo",commonTaskInfo}
                    };

                    // Only a request lists the tasks; an allow or a reject sends the header alone.
                    if (request)
                    {
                        JObject done = new JObject();
                        JArray arr = new JArray();
                        foreach (var task in this.Items)
                        {
                            JObject msg = new JObject();
                            // Tasks whose file name contains "#recycle" are left out of the list
                            // but stay in Items and in TotalLength.
                            if(!task.FileName.ContainsEx("#recycle",false))
                            {
                                // Carries the account id when the device's TransferFrom is Transfer,
                                // otherwise the device id.
                                msg.Add("accountId", Device.TransferFrom == AirTransferFrom.Transfer ? accountId : deviceId);
                                msg.Add("fromDeviceId",deviceId);
                                msg.Add("fromDeviceName",SeldeVia.Common.GetComputerName());
                                msg.Add("filename",task.FileName);
                                msg.Add("fileSize",task.FileSize);
                                msg.Add("type",(int)AirMessageType.FILE);
                                msg.Add("transferFrom",(int)task.TransferFrom);
                                msg.Add("fromOSType",task.IsDirectory?1:0);
                                msg.Add("isDirectory",task.IsDirectory?1:0);
                                msg.Add("fileTotalSize",task.FileSize);
                                msg.Add("identify",task.Identify.ToLong());
                                msg.Add("versionStatus",(int)verifyType);
                                arr.Add(msg);
                            }
                            else
                            {
                                Console.WriteLine("Ignore Recyclebin Task");
                            }
                        }
                        done.Add("tasks", arr);
                        // arrayBuffer holds the task list as serialized JSON text, not as a nested
                        // object.
                        obj.Add("arrayBuffer", done.ToString());
                    }
                    
                    var msgStr = obj.ToString();
                    var messageBytes = Encoding.UTF8.GetBytes(msgStr);
                    var length = messageBytes.Length;
                    // The frame starts with the UTF-8 body length as four bytes. BitConverter
                    // gives host order, and the reverse makes it big-endian on a little-endian
                    // host, so a length of 300 goes out as 00 00 01 2C.
                    var messageLengthBytes = BitConverter.GetBytes(length);
                    Array.Reverse(messageLengthBytes);
                    socket.Send(messageLengthBytes, 0, messageLengthBytes.Length, SocketFlags.None);

                    Log.Information("Task Verify message: {length}", length);

                    socket.Send(messageBytes, 0, messageBytes.Length, SocketFlags.None);

                    Log.Debug("Task Verify: {content}", msgStr);

                    // The reply is a four-byte int in the same byte order, reversed back before it
                    // is read as a TaskReplyType.
                    byte[] messageReply = new byte[4];
                    socket.Receive(messageReply, 0, messageReply.Length, SocketFlags.None);
                    Array.Reverse(messageReply);
                    
                    TaskReplyType reply = (TaskReplyType)BitConverter.ToInt32(messageReply, 0);

                    Log.Information("Task Verify RESULT: {reply} ({len})", reply, messageReply.Length);

                    // For a request, Allows starts the batch, Rejects fails it and Verifying puts
                    // it on hold; any other reply leaves it as it is.
                    if (request)
                    {
                        if (reply == TaskReplyType.Allows)
                        {
                            TransferManager.Shares.StartBatchTask(Identity);
                        }
                        else if (reply == TaskReplyType.Rejects)
                        {
                            TransferManager.Shares.FailBatchTask(Identity);
                        }
                        else if (reply == TaskReplyType.Verifying)
                        {
                            TransferManager.Shares.WaitBatchTask(Identity);
                        }
                    }
                    else
                    {
                        // After an allow or a reject, only a Cancelled reply changes anything: the
                        // batch then shows as cancelled by the other side.
                        if (reply == TaskReplyType.Cancelled)
                            TransferManager.Shares.RefreshBatchTaskUI(this, TaskStatusEnum.CancelledByOther);
                    }
                }
                else
                {
                    Log.Information("Task Verify Target can't not be reached");
                    // A connect that did not finish within the five seconds fails the batch.
                    TransferManager.Shares.FailBatchTask(Identity);
                }
            }
            catch (Exception e)
            {
                // Send and receive errors, including timeouts, fail the batch, as an unreachable
                // target does.
                Log.Warning(e,"Task Verify EXCEPTION");
                TransferManager.Shares.FailBatchTask(Identity);
            }
            finally
            {
                // The socket is closed on every path, including after a failed connect.
                if(socket != null)
                    socket.Close();
            }
        }
    }
}
