using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GarroVik
{
    /// <summary>
    /// One row of the file manager's transfer list: a file (or a folder with one child per file)
    /// going between the Mac and the phone. The adapter's queue runs it and reports through
    /// AirFileOperateArgs.TransItem.
    /// </summary>
    public class AirFileTransItem : Foundation.NSObject
    {
        List<AirFileTransItem> _children;

        /// <summary>
        /// Rows are matched by this, so a retried task keeps its row.
        /// </summary>
        public string Identifier { get; set; } = Guid.NewGuid().ToString("N");

        public FileTransTypeEnum TransType { get; set; }

        public AirFileTaskStateEnum TaskState { get; set; } = AirFileTaskStateEnum.Wait;

        /// <summary>
        /// Why the last run ended (NetWorkError, NoPermission, DiskSpaceFail...).
        /// </summary>
        public AirCloudStateEnum TransState { get; set; } = AirCloudStateEnum.None;

        /// <summary>
        /// The phone's node: the source of a download, the new node of an upload.
        /// </summary>
        public AirFileNode Target { get; set; }

        /// <summary>
        /// The Mac's path: the destination of a download, the source of an upload.
        /// </summary>
        public string LocalPath { get; set; }

        public AirFileTransItem Parent { get; set; }

        public List<AirFileTransItem> Children
        {
            get
            {
                if (_children == null)
                    _children = new List<AirFileTransItem>();
                return _children;
            }
        }

        public AirFileBatchAttrible TransInfo { get; set; }

        /// <summary>
        /// Cancels the transfer that is running; set when it starts.
        /// </summary>
        public CancellationTokenSource Collection { get; set; }

        public OperateFileHandler Callback { get; set; }

        public bool IsChecked { get; set; }

        public bool CanShowNotify { get; set; }

        public bool WillSkip { get; set; }

        public long FileSize { get; set; }

        public long TransferredSize { get; set; }

        /// <summary>
        /// Bytes a second of the running transfer.
        /// </summary>
        public long BytesPerSecond { get; set; }

        public long TotalFileSize
        {
            get
            {
                if (_children != null && _children.Count > 0)
                    return _children.Sum(a => a.TotalFileSize);
                return FileSize;
            }
        }

        public int ProgressValue
        {
            get
            {
                if (_children != null && _children.Count > 0)
                {
                    var total = TotalFileSize;
                    var done = _children.Sum(a => a.IsCompleted ? a.TotalFileSize : a.TransferredSize);
                    return total <= 0 ? 100 * _children.Count(a => a.IsCompleted) / _children.Count : (int)(done * 100 / total);
                }
                if (TaskState == AirFileTaskStateEnum.Completed)
                    return 100;
                return FileSize <= 0 ? 0 : (int)(TransferredSize * 100 / FileSize);
            }
        }

        public string Speed
        {
            get
            {
                var running = _children != null && _children.Count > 0 ? _children.Find(a => a.IsRunning) : this;
                return FileHelper.FormatFileSizeForSpeed(running == null ? 0 : running.BytesPerSecond) + "/s";
            }
        }

        public bool IsRunning
        {
            get
            {
                if (_children != null && _children.Count > 0)
                    return _children.Any(a => a.IsRunning);
                return TaskState == AirFileTaskStateEnum.Running || TaskState == AirFileTaskStateEnum.Start;
            }
        }

        public bool IsCompleted
        {
            get
            {
                if (_children != null && _children.Count > 0)
                    return _children.All(a => a.IsCompleted);
                return TaskState == AirFileTaskStateEnum.Completed;
            }
        }

        public bool IsStoped
        {
            get
            {
                return TaskState == AirFileTaskStateEnum.Stop;
            }
        }

        public bool IsFailed
        {
            get
            {
                if (_children != null && _children.Count > 0)
                    return !IsRunning && _children.Any(a => a.IsFailed);
                return TaskState == AirFileTaskStateEnum.Fail;
            }
        }

        /// <summary>
        /// A task that is queued or running can be stopped.
        /// </summary>
        public bool CanStopTask
        {
            get
            {
                return !IsCompleted && (IsRunning || TaskState == AirFileTaskStateEnum.Wait);
            }
        }

        /// <summary>
        /// A stopped or failed task can be started again.
        /// </summary>
        public bool CanRetryTask
        {
            get
            {
                return !IsCompleted && !IsRunning && (IsStoped || IsFailed);
            }
        }

        public AirFileTransItem(FileTransTypeEnum transType, AirFileNode target, string localPath)
        {
            TransType = transType;
            Target = target;
            LocalPath = localPath;
        }

        public void AddChild(AirFileTransItem child)
        {
            child.Parent = this;
            Children.Add(child);
        }
    }
}
