namespace GarroVik
{
    /// <summary>
    /// 拨号返回
    /// </summary>
    public enum GetCalllogResultEnum
    {
        /// <summary>
        /// 未知状态
        /// </summary>
        Unknow = -1,

        /// <summary>
        /// 收到数据
        /// </summary>
        Ok = 0,

        /// <summary>
        /// 连接设备失败
        /// </summary>
        LinkDeviceFail = 1,

        /// <summary>
        /// Ok is 0 here, unlike GetDataFromPhoneResultEnum, where Ok is 1 and 0 is None.
        /// </summary>
        DataFlowInsufficient = 2,

        /// <summary>
        /// 离线
        /// </summary>
        Offline = 3,

        Timeout = 4,

        TokenError = 5,

        PingError = 6,

        NoPermission = 7,

        NoRemoteAccess = 8,

        /// <summary>
        /// 10 is not assigned. NetWorkDisconnection follows as 11, and ConvertFail stands apart at
        /// 200.
        /// </summary>
        DataIsEmpty = 9,

        /// <summary>
        /// 网络断开
        /// </summary>
        NetWorkDisconnection = 11,

        /// <summary>
        /// 转换数据失败
        /// </summary>
        ConvertFail = 200
    }
}
