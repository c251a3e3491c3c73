/*
 * Groups files bound for one device into a batch and runs the verification handshake for that
 * batch over a new TCP connection. Add puts items in the batch and keeps TotalLength in step.
 * SendVerifyThread moves SendVerify onto a background thread. SendVerify builds a JSON header from
 * the device, the signed-in user held by Socket and, for a request, the item list. It sends the
 * header with a 4-byte big-endian length prefix, reads a 4-byte reply code and reports the outcome
 * to TransferManager by the batch Identity; a failed connection or an exception fails the batch.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SeldeVia;
using Serilog;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class BatchTask
	{
		public string Identity { get; set; }

		public AirDevice Device { get; set; }

		public List<TaskInfo> Items { get; set; }

		public int Count
		{
			get
			{
				return Items.Count;
			}
		}

		public AirSocket Socket { get; set; }

		public AirTransferFrom TransferFrom { get; set; }

		public long TotalLength { get; set; }

		public BatchTask()
		{
			// Identity is the creation time in Unix milliseconds, as text; SendVerify sends it
			// back as the numeric "bid", so it must stay parseable as a long.
			Identity = DateTimeHelper.ToUnixMilliseconds(DateTime.Now).ToString();
			Items = new List<TaskInfo>();
			TransferFrom = AirTransferFrom.Nearby;
			TotalLength = 0L;
		}

		public void Add(TaskInfo task)
		{
			Items.Add(task);
			// TotalLength grows only here, so items added to or removed from Items directly are
			// not counted in it.
			TotalLength += task.FileSize;
		}

		/// <summary>
		/// Returns the socket even when the connect did not finish within timeout milliseconds, so
		/// callers must check Connected, as SendVerify does.
		/// </summary>
		private Socket createSocket(string ipaddress, int port, int timeout)
		{
			int transferBufferSize = AirConfig.Share.TransferBufferSize;
			Log.Information("BatchTask->try to connect socket (ip : {0}, port : {1})", ipaddress, port);
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				// If the larger buffer size is rejected, a smaller one is set instead; the same
				// holds for the receive buffer below.
				socket.SendBufferSize = 1048576;
			}
			catch
			{
				socket.SendBufferSize = 30720;
			}
			try
			{
				socket.ReceiveBufferSize = 1048576;
			}
			catch
			{
				socket.ReceiveBufferSize = 30720;
			}
			// These timeouts, in milliseconds, bound each blocking Send and Receive in SendVerify
			// to 20 seconds.
			socket.ReceiveTimeout = 20000;
			socket.SendTimeout = 20000;
			socket.Blocking = true;
			try
			{
				ManualResetEvent waitEvent = new ManualResetEvent(initialState: false);
				// The callback only signals the event; WaitOne returns after timeout milliseconds
				// even if the connect has not completed.
				socket.BeginConnect(ipaddress, port, delegate
				{
					waitEvent.Set();
				}, null);
				waitEvent.WaitOne(timeout);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TaskManager.TaskAction.CreateSocket");
			}
			return socket;
		}

		public void SendVerifyThread(bool request, bool allows)
		{
			// The UI is refreshed on the calling thread before the network work starts; a plain
			// rejection (both flags false) skips this.
			if (request || allows)
			{
				TransferManager.Shares.RefreshBatchTaskUI(this);
			}
			ThreadManager.Shares.Start("BatchTask.SendVerifyThread", delegate
			{
				SendVerify(request, allows);
			});
		}

		public void SendVerify(bool request, bool allows)
		{
			Socket socket = null;
			try
			{
				socket = createSocket(Device.NetOption.IPAddress, Device.NetOption.FilePort, 5000);
				if (socket.Connected)
				{
					// request takes precedence over allows: (true, any) gives Request, (false,
					// true) gives Allows and (false, false) gives Rejected.
					TaskVerifyType taskVerifyType = (request ? TaskVerifyType.Request : (allows ? TaskVerifyType.Allows : TaskVerifyType.Rejected));
					string accountID = string.Empty;
					string uid = string.Empty;
					string text = string.Empty;
					string text2 = string.Empty;
					// When Socket is invalid, the four identity fields stay empty strings and are
					// still sent.
					if (!Socket.Invalid())
					{
						accountID = Socket.User.AccountId;
						uid = Socket.DeviceID;
						text = Socket.User.Account;
						text2 = Socket.User.NickName;
					}
					JObject jObject = new JObject();
					jObject.Add("account_id", accountID);
					jObject.Add("mail", text);
					jObject.Add("nick_name", text2);
					jObject.Add("name", Common.GetComputerName());
					jObject.Add("model", "Mac");
					jObject.Add("local_ip", Common.GetIPAddress());
					jObject.Add("local_port", AirFileServer.FILE_SERVER_PORT.ToInt32());
					JObject jObject2 = new JObject();
					jObject2.Add("unique_device_id", uid);
					jObject2.Add("ver", Common.GetVersionNumber());
					jObject2.Add("bid", Identity.ToLong());
					jObject2.Add("device_type", 3);
					jObject2.Add("type", 6);
					jObject2.Add("transfer_from", (int)TransferFrom);
					jObject2.Add("verify_status", (int)taskVerifyType);
					jObject2.Add("device_info", jObject);
					if (request)
					{
						JObject jObject3 = new JObject();
						JArray jArray = new JArray();
						foreach (TaskInfo item in Items)
						{
							JObject jObject4 = new JObject();
							// .DS_Store entries are left out of the list, so the receiver can see
							// fewer entries than Count.
							if (!item.FileName.ContainsEx(".DS_Store", false))
							{
								// For cloud devices the channel is the account, otherwise it is
								// this device's unique id.
								jObject4.Add("channel_id", (Device.TransferFrom == AirTransferFrom.Cloud) ? accountID : uid);
								jObject4.Add("device_id", uid);
								jObject4.Add("device_model", Common.GetComputerName());
								jObject4.Add("file_name", item.FileName);
								jObject4.Add("file_length", item.FileSize);
								jObject4.Add("device_type", 3);
								jObject4.Add("transfer_from", (int)item.TransferFrom);
								jObject4.Add("type", item.IsDirectory ? 1 : 0);
								jObject4.Add("is_dir", item.IsDirectory ? 1 : 0);
								jObject4.Add("total_length", item.FileSize);
								jObject4.Add("unique_id", item.Identify.ToLong());
								jObject4.Add("verify_status", (int)taskVerifyType);
								jArray.Add(jObject4);
							}
							else
							{
								Console.WriteLine("---->FileName is .DS_Store");
							}
						}
						jObject3.Add("list", jArray);
						// The item list is embedded as a JSON string, not as a nested object, and
						// only request headers carry it.
						jObject2.Add("body", jObject3.ToString());
					}
					string text3 = jObject2.ToString();
					byte[] bytes = Encoding.UTF8.GetBytes(text3);
					int num = bytes.Length;
					// BitConverter yields host byte order; reversing it gives big-endian on a
					// little-endian host, so a 300-byte header is prefixed with 00 00 01 2C.
					byte[] bytes2 = BitConverter.GetBytes(num);
					Array.Reverse(bytes2);
					socket.Send(bytes2, 0, bytes2.Length, SocketFlags.None);
					Log.Information("BatchTask->lan verify send header length: {0} ", num);
					socket.Send(bytes, 0, bytes.Length, SocketFlags.None);
					Log.Debug("BatchTask->lan verify send header:{0} ", text3);
					byte[] array = new byte[4];
					socket.Receive(array, 0, array.Length, SocketFlags.None);
					// The 4-byte reply is read in the same reversed order and cast straight to
					// TaskReplyType.
					Array.Reverse(array);
					TaskReplyType taskReplyType = (TaskReplyType)BitConverter.ToInt32(array, 0);
					Log.Information("BatchTask->replyType: {0}, recvHeaderBuffer.Length, {1}", taskReplyType, array.Length);
					// For a request, Allows starts the batch, Rejected fails it and Verifying puts
					// it in a wait state; any other code leaves it unchanged.
					if (request)
					{
						if (taskReplyType == TaskReplyType.Allows)
						{
							TransferManager.Shares.StartBatchTask(Identity);
						}
						else if (taskReplyType == TaskReplyType.Rejected)
						{
							TransferManager.Shares.FailBatchTask(Identity);
						}
						else if (taskReplyType == TaskReplyType.Verifying)
						{
							TransferManager.Shares.WaitBatchTask(Identity);
						}
					}
					else if (taskReplyType == TaskReplyType.Cancelled)
					{
						TransferManager.Shares.RefreshBatchTaskUI(this, TaskStatusEnum.CancelledByOther);
					}
				}
				else
				{
					Log.Information("BatchTask->socket connected failed.");
					TransferManager.Shares.FailBatchTask(Identity);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SendVerify");
				TransferManager.Shares.FailBatchTask(Identity);
			}
			finally
			{
				if (socket != null && socket.Connected)
				{
					socket.Close();
				}
			}
		}
	}
}
