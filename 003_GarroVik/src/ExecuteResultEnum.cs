namespace GarroVik
{
    /// <summary>
    /// 通用返回值
    /// </summary>
    public enum ExecuteResultEnum
    {
        /// <summary>
        /// Members are not in numeric order: Unknow is -1, None is 0 and Ok is 1.
        /// </summary>
        Unknow = -1,

        /// <summary>
        /// 执行成功
        /// </summary>
        Ok=1,

        /// <summary>
        /// 上传数据无返回值
        /// </summary>
        None=0
    }
}
