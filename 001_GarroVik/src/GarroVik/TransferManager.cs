using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// The transfer queue (see TransferTaskManager.cs for the queue of single tasks): batches of
	/// files sent to or received from a nearby device, which the other side must allow first; the
	/// files being received; and the per-device progress of uploads.
	/// </summary>
	public partial class TransferManager
	{
		public static TransferManager Shares
		{
			get { return GetInstance(); }
		}

		/// <summary>
		/// An upload of the device changed; the collection counts the device's uploads.
		/// </summary>
		public event Action<TaskInfo, TaskActionCollection> TaskUpdateForDevice;

		/// <summary>
		/// A batch of the device was queued (Wait), started, or ended.
		/// </summary>
		public event Action<AirDevice, TaskStatusEnum> BatchTaskUpdate;

		readonly Dictionary<string, BatchTask> _batchTasks = new Dictionary<string, BatchTask>();
		readonly Dictionary<string, TaskInfo> _receiveTasks = new Dictionary<string, TaskInfo>();
		readonly Dictionary<string, TaskActionCollection> _deviceTasks = new Dictionary<string, TaskActionCollection>();

		#region Batch

		/// <summary>
		/// Keeps the batch until it ends; its files start when the other side allows it.
		/// </summary>
		public void Add(BatchTask batch)
		{
			lock (_batchTasks)
			{
				_batchTasks[batch.Identity] = batch;
			}
		}

		/// <summary>
		/// The batch is still wanted here (not cancelled, refused or failed).
		/// </summary>
		public bool CheckBatchTask(string batchId)
		{
			lock (_batchTasks)
			{
				return _batchTasks.ContainsKey(batchId);
			}
		}

		public TaskInfo GetTaskFromBatch(string batchId, string identify)
		{
			var batch = getBatch(batchId);
			return batch == null ? null : batch.Items.Find(aa => aa.Identify.Compare(identify));
		}

		/// <summary>
		/// The other side allowed the batch: its files to send join the queue.
		/// </summary>
		public void StartBatchTask(string batchId)
		{
			var batch = getBatch(batchId);
			if (batch == null)
				return;
			foreach (var task in batch.Items)
			{
				if (!task.IsDownload)
				{
					task.Status = TaskStatusEnum.Start;
					Add(task);
				}
			}
			onBatchTaskUpdate(batch, TaskStatusEnum.Start);
		}

		/// <summary>
		/// The other side has not answered yet.
		/// </summary>
		public void WaitBatchTask(string batchId)
		{
			var batch = getBatch(batchId);
			if (batch != null)
				onBatchTaskUpdate(batch, TaskStatusEnum.Wait);
		}

		public void FailBatchTask(string batchId)
		{
			endBatch(batchId, TaskStatusEnum.Failed);
		}

		public void RefuseBatchTask(string batchId)
		{
			endBatch(batchId, TaskStatusEnum.Refused);
		}

		/// <summary>
		/// Shows the batch's files in the transfer lists, with the status when one is given.
		/// </summary>
		public void RefreshBatchTaskUI(BatchTask batch, TaskStatusEnum? status = null)
		{
			foreach (var task in batch.Items)
			{
				if (status.HasValue)
					task.Status = status.Value;
				OnTaskUpdate(task);
			}
			if (status.HasValue && status.Value != TaskStatusEnum.Wait && status.Value != TaskStatusEnum.Start)
			{
				endBatch(batch.Identity, status.Value);
			}
		}

		BatchTask getBatch(string batchId)
		{
			lock (_batchTasks)
			{
				BatchTask batch;
				return _batchTasks.TryGetValue(batchId, out batch) ? batch : null;
			}
		}

		void endBatch(string batchId, TaskStatusEnum status)
		{
			BatchTask batch;
			lock (_batchTasks)
			{
				if (!_batchTasks.TryGetValue(batchId, out batch))
					return;
				_batchTasks.Remove(batchId);
			}
			foreach (var task in batch.Items)
			{
				if (task.Status != TaskStatusEnum.Completed)
				{
					task.Status = status;
					OnTaskUpdate(task);
				}
			}
			onBatchTaskUpdate(batch, status);
		}

		void onBatchTaskUpdate(BatchTask batch, TaskStatusEnum status)
		{
			Log.Information("TransferManager.Batch {0}->{1}", batch.Identity, status);
			if (batch.Device != null)
				BatchTaskUpdate?.Invoke(batch.Device, status);
		}

		#endregion

		#region Receive

		public TaskInfo GetReceiveTask(string identify)
		{
			lock (_receiveTasks)
			{
				TaskInfo task;
				return _receiveTasks.TryGetValue(identify, out task) ? task : null;
			}
		}

		/// <summary>
		/// A file the other side sends: kept while it comes in, and listed in the transfer lists.
		/// </summary>
		public void AddReceiveTask(TaskInfo task)
		{
			lock (_receiveTasks)
			{
				_receiveTasks[task.Identify] = task;
			}
			OnTaskUpdate(task);
		}

		public void RemoveReceiveTask(string identify)
		{
			lock (_receiveTasks)
			{
				_receiveTasks.Remove(identify);
			}
		}

		/// <summary>
		/// The file being received was cancelled or deleted here, so the sender is told to stop.
		/// </summary>
		public bool CheckRemoveRecv(string identify)
		{
			var task = GetReceiveTask(identify);
			return task != null && (task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted);
		}

		#endregion

		#region Queue

		/// <summary>
		/// A download of that cloud file for the device is already queued.
		/// </summary>
		public bool CheckExistsCloudTask(string deviceId, int cloudID)
		{
			lock (_tasks)
			{
				return _tasks.Values.Any(aa => aa.Task.CloudID == cloudID && aa.Task.Device != null && aa.Task.Device.DeviceID.Compare(deviceId));
			}
		}

		public TaskInfo FindTask(string deviceId, string identify)
		{
			TaskAction action;
			if (_tasks.TryGetValue(identify, out action) && action.Task.Device != null && action.Task.Device.DeviceID.Compare(deviceId))
				return action.Task;
			var task = GetReceiveTask(identify);
			return task != null && task.Device != null && task.Device.DeviceID.Compare(deviceId) ? task : null;
		}

		/// <summary>
		/// Cancels every queued or running transfer of the device (it was unbound or went away).
		/// </summary>
		public void CancelAllWithDevice(AirDevice dev)
		{
			var tasks = _tasks.Values.Select(aa => aa.Task).Where(aa => aa.Device != null && aa.Device.Equals(dev)).ToList();
			tasks.ForEach(Remove);
		}

		/// <summary>
		/// Stops the queue and forgets every transfer (sign-out).
		/// </summary>
		public void Dispose()
		{
			_taskTimer.Stop();
			_taskTimer.Dispose();
			foreach (var action in _tasks.Values.ToList())
			{
				action.Stop();
			}
			_tasks.Clear();
			lock (_batchTasks)
				_batchTasks.Clear();
			lock (_receiveTasks)
				_receiveTasks.Clear();
			lock (_deviceTasks)
				_deviceTasks.Clear();
			RemoveInstance();
		}

		/// <summary>
		/// Counts the device's uploads: a new count starts with the first upload after the last
		/// one ended.
		/// </summary>
		void onTaskUpdateForDevice(TaskInfo task)
		{
			if (task.IsDownload || task.Device == null)
				return;
			TaskActionCollection tac;
			lock (_deviceTasks)
			{
				if (!_deviceTasks.TryGetValue(task.Device.DeviceID, out tac) || tac.IsFinished)
				{
					tac = new TaskActionCollection();
					_deviceTasks[task.Device.DeviceID] = tac;
				}
				var device = task.Device;
				var pending = _tasks.Values.Count(aa => !aa.Task.IsDownload && device.Equals(aa.Task.Device) && isPending(aa.Task.Status));
				switch (task.Status)
				{
					case TaskStatusEnum.Completed:
						tac.CompletedTaskCount++;
						break;
					case TaskStatusEnum.Failed:
					case TaskStatusEnum.LengthLimit:
					case TaskStatusEnum.SocketFailed:
						tac.HasFailure = true;
						break;
				}
				tac.TotalCount = Math.Max(tac.TotalCount, tac.CompletedTaskCount + pending);
				tac.IsFinished = pending == 0;
			}
			TaskUpdateForDevice?.Invoke(task, tac);
		}

		static bool isPending(TaskStatusEnum status)
		{
			return status == TaskStatusEnum.Wait || status == TaskStatusEnum.Start || status == TaskStatusEnum.Connecting;
		}

		#endregion
	}
}
