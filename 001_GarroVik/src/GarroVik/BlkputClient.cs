/*
 * Prepares a block-by-block upload of one task's file and hands the work to a cloud-specific
 * client. The constructor picks the block size from the task's cloud type: "a" selects the S3
 * client and "q" selects the Qiniu client. Start splits the file into block records stored on the
 * task and starts that client. Stop halts the client and discards it. Block records already on the
 * task are kept, so a task that is started again reuses them.
 */
using System;

namespace GarroVik
{
    public class BlkputClient
    {
        public event TaskActionDelegate TaskUpdate;

        TaskInfo _task;
        IClient _client;
        bool _isAmazon;

        public long BlockSize = 4194304L;
        /// <summary>
        /// An unknown cloud type marks the task failed straight away; Start then reports it and
        /// uploads nothing.
        /// </summary>
        public BlkputClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            if (taskUpdate != null)
            {
                this.TaskUpdate = taskUpdate;
            }
            _isAmazon = false;
            _task = task;
            string cloudType = _task.CloudType;
            switch (cloudType)
            {
                case "a":
                    _isAmazon = true;
                    BlockSize = (int)AirConfig.Share.AWSBlockSize;
                    break;
                case "q":
                    BlockSize = (int)AirConfig.Share.QiniuBlockSize;
                    break;
                default:
                    _task.Status = TaskStatusEnum.Failed;
                    break;
            }
        }

        public void Start()
        {
            // Any task whose status is already Failed, including one with an unknown cloud type,
            // is only reported through TaskUpdate; no block table or client is created for it.
            if (_task.Status == TaskStatusEnum.Failed)
            {
                TaskUpdate?.Invoke(_task, EventArgs.Empty);
                return;
            }
            var localFile = _task.FilePath;
            var fsize = _task.FileSize;
            int nBlocks = block_count(fsize);
            if (_task.BlockExtra == null)
            {
                // A task with no upload settings yet gets three tries per block.
                _task.BlockExtra = new BlkputExtra(3);
            }
            if (_task.BlockExtra.Blocks == null)
            {
                _task.BlockExtra.Blocks = new BlkputRet[nBlocks];
            }
            var bSize = BlockSize;
            // Example with a 4194304-byte block and a 10485760-byte file: three blocks at offsets
            // 0, 4194304 and 8388608, the last one 2097152 bytes long. Only null entries are
            // filled in, so existing records keep their offsets and sent state.
            for (int i = 0; i < nBlocks; i++)
            {
                if (i == nBlocks - 1)
                {
                    //last chunk
                    bSize = (long)(_task.FileSize - (i * BlockSize));
                }
                if (_task.BlockExtra.Blocks[i] == null)
                {
                    _task.BlockExtra.Blocks[i] = new BlkputRet();
                    _task.BlockExtra.Blocks[i].Index = i;
                    _task.BlockExtra.Blocks[i].Offset = i * BlockSize;
                    _task.BlockExtra.Blocks[i].Length = bSize;
                }
            }

            if (_isAmazon)
            {
                _client = new S3.S3Client(this._task, this.TaskUpdate);
            }
            else
            {
                _client = new Qiniu.QiniuClient(this._task, this.TaskUpdate);
            }
            _client.Start();
        }

        public void Stop()
        {
            if (_client != null)
            {
                _client.Stop();
                // Clearing the reference makes a second Stop do nothing, and the next Start
                // creates a fresh client.
                _client = null;
            }
        }

        int block_count(long fsize)
        {
            // Multiplying by 1.0 makes the division fractional, so a partial trailing block rounds
            // up to a whole block; a zero-byte file yields zero blocks.
            return (int)Math.Ceiling(1.0 * fsize / BlockSize);
        }
    }
}
