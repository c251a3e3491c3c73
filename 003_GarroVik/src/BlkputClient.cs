/*
 * Prepares a task for block upload. The constructor picks the block size and backend from the
 * task's CloudType. Start lays the file out as a table of blocks in task.BlockExtra and hands the
 * task to an S3Client or a QiniuClient, which reports through TaskUpdate. Slots already filled are
 * kept, so a task whose table was built before keeps its earlier block records.
 */
using System;

namespace GarroVik
{
    public class BlkputClient
    {

        /// <summary>
        /// BlkPut 上传任务的状态通知
        /// </summary>
        public event TaskActionDelegate TaskUpdate;

        /// <summary>
        /// Four-megabyte default; the constructor overwrites it from configuration for both
        /// recognised cloud types.
        /// </summary>
        public long BlockSize = 4 * 1024 * 1024;

        TaskInfo mTask;
        IClient mClient;

        /// <summary>
        /// 是否使用 S3 对象存储
        /// </summary>
        bool useMongolia;

        /// <summary>
        /// 上传任务的高性能分片上传工具
        /// </summary>
        /// <param name="task">分片上传目标数据块描述信息</param>
        /// <param name="taskUpdate">上传数据块完成后，分片上传服务的回调代理</param>
        public BlkputClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            if (taskUpdate != null)
            {
                this.TaskUpdate = taskUpdate;
            }

            this.useMongolia = false;
            this.mTask = task;

            // An unrecognised CloudType marks the task Failed; Start reports it and uploads nothing.
            switch (mTask.CloudType)
            {
                case "huaweiOBS":
                    {
                        // huaweiOBS goes through the S3 client with the AWS block size.
                        useMongolia = true;
                        BlockSize = (int)(AirConfig.Shares.AWSBlockSize);
                        break;
                    }
                case "qiniu":
                    {
                        BlockSize = (int)(AirConfig.Shares.QiniuBlockSize);//Qiniu
                        break;
                    }
                default:
                    {
                        mTask.Status = TaskStatusEnum.Failed;
                        break;
                    }
            }
        }

        /// <summary>
        /// 开始分片上传任务，用于开始进行分片，并进行上传操作
        /// </summary>
        public void Start()
        {
            // A task marked Failed in the constructor only raises TaskUpdate once, and no client
            // is created.
            if (mTask.Status == TaskStatusEnum.Failed)
            {
                TaskUpdate?.Invoke(mTask, EventArgs.Empty);
                return;
            }

            //计算分片总数
            string filepath = mTask.FilePath;
            var size = mTask.FileSize;
            // The ceiling of size over block size: 10 MB in 4 MB blocks gives 3 blocks, and a
            // zero-byte file gives 0 and an empty table.
            int totalBlock = CalcBlockCount(mTask.FileSize);

            //初始化分片工具
            if (mTask.BlockExtra == null)
            {
                mTask.BlockExtra = new BlkputExtra();
            }
            if (mTask.BlockExtra.Blocks == null)
            {
                mTask.BlockExtra.Blocks = new BlkputRet[totalBlock];
            }

            long blocksize = BlockSize;
            for (int index = 0; index < totalBlock; index++)
            {
                // Only the last block takes the remainder: for 10 MB the blocks are 4, 4 and 2 MB,
                // and for exactly 8 MB the last one is still 4 MB.
                if (index == (totalBlock - 1))
                {
                    blocksize = mTask.FileSize - (index * BlockSize);
                }

                // Only empty slots are filled, so blocks already recorded keep their offsets,
                // lengths and state.
                if (mTask.BlockExtra.Blocks[index] == null)
                {
                    //若任务尚未开始，则需要进行初始化操作
                    mTask.BlockExtra.Blocks[index] = new BlkputRet();
                    mTask.BlockExtra.Blocks[index].Index = index;
                    mTask.BlockExtra.Blocks[index].Offset = index * BlockSize;
                    mTask.BlockExtra.Blocks[index].Length = blocksize;
                }
            }

            if (useMongolia)
            {
                mClient = new GarroVik.S3.S3Client(mTask, TaskUpdate);
            }
            else
            {
                mClient = new GarroVik.Qiniu.QiniuClient(mTask, TaskUpdate);
            }
            mClient.Start();
        }

        /// <summary>
        /// 停止分片上传任务
        /// </summary>
        public void Stop()
        {
            if (mClient != null)
            {
                mClient.Stop();
                // Cleared so that a second Stop does nothing and a later Start builds a new
                // client.
                mClient = null;
            }
        }

        /// <summary>
        /// 计算分片总数
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private int CalcBlockCount(long size)
        {
            // Dividing as double rounds any partial block up to a whole one.
            return (int)Math.Ceiling(size / ((double)(BlockSize)));
        }
    }
}
