/*
 * Carries the outcome of a file-listing call: a status code, the nodes found and a message,
 * starting from code -1 and an empty list.
 */
using System.Collections.Generic;

namespace GarroVik
{
    public class AirGetFilesResult
    {
        /// <summary>
        /// 结果
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 结果数据
        /// </summary>
        public List<AirFileNode> Value { get; set; }

        /// <summary>
        /// 返回的消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AirGetFilesResult()
        {
            Value = new List<AirFileNode>();
            Code = -1;
            Message = "";
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Clears the list before dropping it, so any other holder of the same list also sees
            // it empty; Value is null afterwards.
            if (Value != null)
            {
                Value.Clear();
                Value = null;
            }
        }
    }
}
