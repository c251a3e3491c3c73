
namespace GarroVik
{
    /// <summary>
    /// Allows is 2 here but 4 in TaskReplyType, so convert by name.
    /// </summary>
    public enum TaskVerifyType
    {
        /// <summary>
        /// 什么也不做
        /// </summary>
        Default = 0,
        /// <summary>
        /// 请求确认
        /// </summary>
        RequestVerify = 1,
        /// <summary>
        /// 允许
        /// </summary>
        Allows = 2,
        /// <summary>
        /// 拒绝
        /// </summary>
        Refuse = 3,
        /// <summary>
        /// 不需要确认
        /// </summary>
        NoNeedVerify = 4,
        /// <summary>
        /// 已取消
        /// </summary>
        Cancelled=5,
        /// <summary>
        /// 与对方在同一个网络中，先尝试用内网发
        /// </summary>
        NearbyRetry = 6,
        Request = RequestVerify,
        Rejected = Refuse,
        Rejects = Refuse
    }
}
