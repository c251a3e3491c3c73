namespace GarroVik
{
    /// <summary>
    /// Starts at 1. The values are stored message box codes.
    /// </summary>
    public enum SMSTypeEnum
    {
        /// <summary>
        /// 收件箱
        /// </summary>
        Inbox = 1,

        /// <summary>
        /// 已发信息
        /// </summary>
        Sent = 2,

        /// <summary>
        /// 草稿
        /// </summary>
        Draft = 3,

        /// <summary>
        /// 等待发送信息
        /// </summary>
        OutBox = 4,

        /// <summary>
        /// 发送失败信息
        /// </summary>
        Failed = 5,

        /// <summary>
        /// 发送成功,但对方没收到
        /// </summary>
        Queued = 6
    }
}
