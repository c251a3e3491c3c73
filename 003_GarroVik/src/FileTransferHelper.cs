using System;
using System.Collections.Generic;
using Serilog;
using quameVik.Android;

namespace GarroVik
{
	/// <summary>
	/// The local side of a file transfer: the sent history (from AirFileTransferDB) and the registration of an
	/// incoming transfer (with TransferManager and AirFileTransferDB).
	/// </summary>
	public class FileTransferHelper
	{
		public static FileTransferHelper Shared { get; } = new FileTransferHelper();

		/// <summary>
		/// count records of every device, skipping the offset newest ones, oldest first; Value holds the
		/// List&lt;TaskInfo&gt;.
		/// </summary>
		public ExecuteResult GetFileTransferHistory(int count, long offset)
		{
			try
			{
				List<TaskInfo> list = AirFileTransferDB.Shares.GetFileTransfersWithDate(new AirDevice(""), "", (int)offset + count);
				int keep = Math.Max(0, list.Count - (int)offset);
				return new ExecuteResult(1, "") { Value = list.GetRange(0, keep) };
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetFileTransferHistory");
				return new ExecuteResult(0, ex.Message);
			}
		}

		/// <summary>
		/// Registers an incoming transfer: TransferManager keeps it as a receive task and AirFileTransferDB
		/// records it. Gives the task's id, or "" when nothing was registered.
		/// </summary>
		public string FileTransferLocalReceive(TaskInfo task)
		{
			if (string.IsNullOrWhiteSpace(task.Identify))
			{
				return "";
			}
			TransferManager.Shares.AddReceiveTask(task);
			AirFileTransferDB.Shares.InsertFileTransfer(task);
			return task.Identify;
		}
	}
}
