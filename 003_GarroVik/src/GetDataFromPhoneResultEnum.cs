namespace GarroVik
{
    /// <summary>
    /// 获取数据返回状态
    /// 错误的小于-100
    /// </summary>
    public enum GetDataFromPhoneResultEnum
    {
        /// <summary>
        /// Ok is 1 and None is 0, as in ExecuteResultEnum, and every other member is negative.
        /// </summary>
        Ok = 1,

        None = 0,

        /// <summary>
        /// 无短信权限
        /// </summary>
        NoSMSPermission = -4,

        /// <summary>
        /// 远程短信被拒绝
        /// </summary>
        RemoteNotAllow = -5,

        /// <summary>
        /// 风控
        /// </summary>
        RiskControl = -7,


        /// <summary>
        /// From Unknow down, codes step by -100, from -100 to -1200. -4, -5 and -7 sit above that
        /// range.
        /// </summary>
        Unknow = -100,

        LinkDeviceFail = -200,

        DataFlowInsufficient = -300,

        /// <summary>
        /// 离线
        /// </summary>
        Offline = -400,

        Timeout = -500,

        TokenError = -600,

        PingError = -700,

        /// <summary>
        /// 未登录
        /// </summary>
        NoPermission = -800,

        NotRemoteAccess = -900,

        /// <summary>
        /// 当前操作数据为空
        /// </summary>
        DataIsEmpty = -1000,

        /// <summary>
        /// 网络断开
        /// </summary>
        NetWorkDisconnection = -1100,

        /// <summary>
        /// 取消连接
        /// </summary>
        LinkCancel = -1200
    }
}
