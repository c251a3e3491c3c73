/*
 * Keeps transfer tasks keyed by Identify, each wrapped in a TaskAction that shares one AirSocket
 * and reports back to taskUpdate. Uploads are not started when added: a 1.5-second timer starts at
 * most one waiting upload per tick, and only for a device below its task limit. Downloads start
 * through StartDownload instead. Each status change is written to the transfer database, terminal
 * states free the device slot and hand the task to TaskCommit, and listeners are then notified.
 * The _tasks lock guards both the dictionary and the device task counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quameVik.CoreFoundation;
using System.IO;
using System.Net.Sockets;
using quameVik.Android;
using Serilog;

namespace GarroVik
{
	public partial class TransferManager
	{
        private static TransferManager _instance = null;
        private static object _locker = new object();

        public AirSocket Socket;
        /// <summary>
        /// Limit on busy tasks per device. With 1, a device runs one upload at a time.
        /// </summary>
        private int _deviceMaxTaskCount = 1;
        private Dictionary<string, TaskAction> _tasks;
        private System.Timers.Timer _taskTimer;

        public event TaskActionDelegate TaskUpdate;

        public TransferManager()
        {
            Socket = AirSocket.Shares;
            _tasks = new Dictionary<string, TaskAction>();
            // Started in the constructor, so creating the manager begins scheduling right away.
            _taskTimer = new System.Timers.Timer(1500);
            _taskTimer.Elapsed += new System.Timers.ElapsedEventHandler(timerElapsed);
            _taskTimer.Start();
        }

        public static TransferManager GetInstance()
        {
            // The lock makes concurrent first calls create only one instance.
            lock (_locker)
            {
                if (_instance == null)
                {
                    _instance = new TransferManager();
                }
            }
            return _instance;
        }

        public static void RemoveInstance()
        {
            _instance = null;
        }

        public bool CheckExistCloudDownload(string cloudKey)
        {
            bool result = false;
            try
            {
                lock (_tasks)
                {
                    // Scans every tracked task for the cloud key, including failed ones still in
                    // the dictionary. If an exception occurs, the answer is false.
                    int iIndex = _tasks.Values.ToList().FindIndex(aa => { return string.Compare(aa.Task.CloudKey, cloudKey) == 0; });
                    result = iIndex !=  -1;
                }
            }
            catch ( Exception ex )
            {
                Log.Warning(ex, "CheckExistCloudDownload");
            }
            return result;
        }

        private void add2Tasks(TaskInfo task)
        {
            lock (_tasks)
            {
                // A second task with the same Identify is ignored, which keeps the first action
                // and its single TaskUpdate subscription.
                if (!_tasks.ContainsKey(task.Identify))
                {
                    TaskAction action = new TaskAction(task);
                    action.Socket = this.Socket;
                    action.TaskUpdate += new TaskActionDelegate(taskUpdate);
                    _tasks.Add(task.Identify, action);
                }
            }
        }

        public void Add(TaskInfo task)
        {
            try
            {
                // Listeners hear of the new task before it is persisted, and nothing is started
                // here.
                if (!_tasks.ContainsKey(task.Identify))
                {
                    add2Tasks(task);
                    OnTaskUpdate(task);
                    // The notify filter uses the file name without extension, so "photo.jpg" is
                    // registered as "photo"; a text has no file name, and an empty filter would hide
                    // every notification of the device.
                    if (!string.IsNullOrEmpty(task.FileName))
                        AirConfig.Shares.AddFileNotifyFilter(task.Device.DeviceID, Path.GetFileNameWithoutExtension(task.FileName));
                    AirFileTransferDB.GetInstance().InsertFileTransfer(task);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TransferTaskManager.Add");
            }
        }

        public void Add(TaskSocket taskSocket)
        {
            // Socket tasks are not kept in the dictionary. They start at once and report through
            // the same taskUpdate path.
            taskSocket.Socket = this.Socket;
            taskSocket.TaskUpdate += new TaskActionDelegate(taskUpdate);
            taskSocket.Start();
        }

        public void ReSet(TaskInfo task)
        {
            // Re-adds a task that was dropped after completion or cancel, then clears it. A
            // download restarts immediately, while an upload is only announced here.
            if (!_tasks.ContainsKey(task.Identify))
            {
                this.add2Tasks(task);
            }
            task.Clear();
            if (task.IsDownload)
            {
                StartDownload(task);
            }
            else
            {
                OnTaskUpdate(task);
            }
        }

        public void Continue(TaskInfo task)
        {
            lock (_tasks)
            {
                // A busy task holds one slot of its device's count, and that slot is given back
                // before the task is cleared and set to Start.
                if (task.IsBusy)
                {
                    task.Device.TaskCount--;
                }
            }
            task.Clear();
            task.Status = TaskStatusEnum.Start;
            OnTaskUpdate(task);
        }

        public void StartDownload(TaskInfo task)
        {
            if ( !_tasks.ContainsKey( task.Identify ) )
            {
                add2Tasks(task);
            }
            // Looked up after the add, so the action is always present. Starting it here does not
            // count against the device limit.
            var action = _tasks[task.Identify];
            action.Start();
        }

        public void Remove(TaskInfo task)
        {
            // A tracked task is cancelled through its action. An untracked one is marked Cancel
            // and passed through taskUpdate directly, so the database, the device slot and
            // listeners still see it.
            if (_tasks.ContainsKey(task.Identify))
            {
                TaskAction action = _tasks[task.Identify];
                action.Cancel();
            }
            else
            {
                task.Status = TaskStatusEnum.Cancel;
                taskUpdate(task, EventArgs.Empty);
            }
        }

        public void SetFail( TaskInfo task )
        {
            // Untracked tasks are left unchanged.
            if (_tasks.ContainsKey(task.Identify))
            {
                task.Status = TaskStatusEnum.Failed;
                taskUpdate(task, EventArgs.Empty);
            }
        }

		public void Delete(TaskInfo task)
		{
			if ( _tasks.ContainsKey(task.Identify) )
			{
				// The task is cancelled if tracked. Whatever status that leaves is replaced by
				// Deleted, which is announced before the database record is removed.
				Remove( task );
			}
			task.Status = TaskStatusEnum.Deleted;
			this.OnTaskUpdate(task);
			AirFileTransferDB.GetInstance().DeleteFileTransfer(task.Identify);
		}

        private void timerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped while working so that a slow run cannot overlap the next tick; the finally
            // block restarts it even after an error.
            _taskTimer.Stop();
            try
            {
                lock (_tasks)
                {
                    // Picks uploads that are idle and whose device is below the limit. Example:
                    // two idle uploads for a device with TaskCount 0. The first becomes busy and
                    // the count goes to 1, so the second waits until a slot is released.
                    var noPostTasks = _tasks.Values.Where(aa => { return aa.Task.IsDownload == false && aa.Task.IsBusy == false && aa.Task.Device.TaskCount < this._deviceMaxTaskCount; });

                    if (noPostTasks.Count() > 0)
                    {
                        var task = noPostTasks.ToArray()[0];
                        task.Task.IsBusy = true;
                        task.Task.Device.TaskCount++;
                        task.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "TransferTaskManager.timerElapsed");
            }
            finally
            {
                _taskTimer.Start();
            }
        }

        private void taskUpdate(TaskInfo task, EventArgs e)
        {
            // Set on every update, not only at completion.
            task.CompletedTime = DateTime.Now;
            AirFileTransferDB.GetInstance().UpdateFileTransfer(task);

            switch (task.Status)
            {
                // Completed and cancelled tasks leave the dictionary. Failed and length-limited
                // ones stay tracked, and a socket failure keeps the device slot taken.
                case TaskStatusEnum.Completed:
                case TaskStatusEnum.Cancel:
                    {
                        lock (_tasks)
                        {
                            if (_tasks.ContainsKey(task.Identify))
                            {
                                _tasks.Remove(task.Identify);
                            }
                        }

                        releaseDevice(task);
                        commitTask(task);
                        break;
                    }
                case TaskStatusEnum.Failed:
                case TaskStatusEnum.LengthLimit:
                    {
                        releaseDevice(task);
                        commitTask(task);
                        break;
                    }
                case TaskStatusEnum.SocketFailed:
                    {
                        commitTask(task);
                        break;
                    }
                default:
                    break;
            }
            // A cancelled cloud download is cleared and saved again, replacing the record written
            // just above with the cleared task.
            if (task.IsCloud && task.IsDownload && task.Status == TaskStatusEnum.Cancel)
            {
                task.Clear();
                AirFileTransferDB.GetInstance().UpdateFileTransfer(task);
            }

            OnTaskUpdate(task);
        }

        private void releaseDevice(TaskInfo task)
        {
            lock (_tasks)
            {
                // Only busy tasks hold a slot, so a task that never started does not lower the
                // count.
                if (task.IsBusy)
                {
                    task.Device.TaskCount--;
                }
            }
        }

        private void commitTask(TaskInfo task)
        {
            //发送command
            if (task.Type != TaskTypeEnum.Directory)
            {
                // Directory tasks are never sent to TaskCommit.
                TaskCommit.Shares.Add(task);
            }
        }

        private void OnTaskUpdate(TaskInfo task)
        {
            // External listeners are notified first, then the per-device handler.
            if (TaskUpdate != null)
            {
                TaskUpdate(task, EventArgs.Empty);
            }
            onTaskUpdateForDevice(task);
        }
	}
}
