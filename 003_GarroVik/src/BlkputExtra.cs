using System;
using System.Collections.Specialized;

namespace GarroVik
{
    /// <summary>
    /// Upload state kept on TaskInfo.BlockExtra; Blocks holds one entry per block and survives
    /// between Start calls.
    /// </summary>
    public class BlkputExtra
    {
        /// <summary>
        /// callbackParams is callback params
        /// </summary>
        public NameValueCollection CallbackParams;

        /// <summary>
        /// 自定义元信息
        /// </summary>
        public String CustomMeta;

        /// <summary>
        /// equipment mimeType
        /// </summary>
        public String MimeType;

        /// <summary>
        /// partSize
        /// </summary>
        public int ChunkSize;

        /// <summary>
        ///task Time nuber
        /// </summary>
        public int TryTimes;

        ///分片信息结构体
        public BlkputRet[] Blocks;

        /// <summary>
        /// TryTimes defaults to 3 when no count is given.
        /// </summary>
        public BlkputExtra(int tryTimes = 3)
        {
            this.TryTimes = tryTimes;
        }

    }
}
