using System.Collections.Specialized;

namespace GarroVik
{
    /// <summary>
    /// Per-task upload state that is kept with the TaskInfo, so block progress survives a stop and
    /// a later Start.
    /// </summary>
    public class BlkputExtra
    {
        public NameValueCollection CallbackParams; // 仅当启用了 callbackUrl 或 returnBody 时有效
        public string CustomMeta;                  // 自定义元数据（可选项）
        public string MimeType;                    // 指定文件 mimetype（可选项）
        public int ChunkSize;                      // 分片上传时，每片的大小（可选项）
        public int TryTimes;                       // 分片上传时，每片上传失败的重试次数
        /// <summary>
        /// One entry per block, indexed by block number. Once set, it is reused and not rebuilt.
        /// </summary>
        public BlkputRet[] Blocks;

        public BlkputExtra(int tryTimes = 3)
        {
            TryTimes = tryTimes;
        }
    }

    /// <summary>
    /// The state of one block: where it sits in the file, and what the server returned once it was
    /// uploaded.
    /// </summary>
    public class BlkputRet
    {
        /// <summary>
        /// chunk start offset of whole file
        /// </summary>
        public long Offset { get; set; }
        /// <summary>
        /// this chunk lenth
        /// </summary>
        public long Length { get; set; }
        /// <summary>
        /// IsSent and OK are set by the cloud clients. A block that is not OK must be uploaded
        /// again.
        /// </summary>
        public bool IsSent { get; set; }
        /// <summary>
        /// chunk index
        /// </summary>
        public int Index { get; set; }
        public bool OK { get; set; }

        // successful response
        public string Ctx { get; set; }              // 上传该分片后的上下文信息
        public string CheckSum { get; set; }         // 仅当上传策略中指定了 "checkCrc":1 或 "checkCrc":2 时返回该字段
        public uint Crc32 { get; set; }               // 上传分片内容的 CRC32 校验值
        public string ETag { get; set; }              // 与即将上传的分片内容一致
    }
}
