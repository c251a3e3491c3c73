
namespace GarroVik
{
    /// <summary>
    /// Ordering is not a lifecycle: Connecting (6) comes after Completed and Failed, so never test
    /// progress with &lt; or &gt;.
    /// </summary>
    public enum TaskStatusEnum
    {
        /// <summary>
        /// 排队中
        /// </summary>
        Wait = 0,
        /// <summary>
        /// 进行中
        /// </summary>
        Start = 1,
        /// <summary>
        /// 已完成
        /// </summary>
        Completed = 2,
        /// <summary>
        /// 失败
        /// </summary>
        Failed = 3,
        /// <summary>
        /// 已失效
        /// </summary>
        Deleted =4,
        /// <summary>
        /// 已取消
        /// </summary>
        Cancel = 5,
        /// <summary>
        /// 等待手机端的确认中
        /// </summary>
        Connecting = 6,
        /// <summary>
        /// 传输中socket失败,导致传输接受和发送的socket关闭
        /// 切换为http传台通道
        /// </summary>
        SocketFailed = 7,
        /// <summary>
        /// 受限制的长度
        /// </summary>
        LengthLimit = 8,
        /// <summary>
        /// 用户拒绝
        /// </summary>
        Refused = 9,
        /// <summary>
        /// 被手机端 取消了
        /// </summary>
        CancelledByOther = 10,

        /// <summary>
        /// These two share names with TaskReplyType but have different values (11 and 12 here, -4
        /// and -5 there), so map by name, never by cast.
        /// </summary>
        NotPermissions = 11,
        NotRemoteAccess = 12,

        Playing = 13,
        None = Wait,
        Queue = Wait,
        WatingDownload = Wait
    }
}
