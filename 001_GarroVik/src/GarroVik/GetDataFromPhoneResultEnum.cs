namespace GarroVik
{
    /// <summary>
    /// Failures are negative multiples of 100, from -100 to -1200, and Ok is 1. Test for failure
    /// with "&lt; 0".
    /// </summary>
    enum GetDataFromPhoneResultEnum
    {
        Ok = 1, ///成功

        None = 0, ///无状态

        Unknow = -100, ///未知

        LinkDeviceFail = -200, ///失去连接

        DataFlowInsufficient = -300, ///数据量不足

        Offline = -400, ///离线

        Timeout = -500, ///超时

        TokenError = -600, ///Token有效性错误

        PingError = -700, ///Ping失败

        NoPermission = -800,

        NotRemoteAccess = -900, //状态为拒绝的远程控制
        DataIsEmpty = -1000, ///数据为空

        NetWorkDisconnection = -1100, ///网络断开


        LinkCancel = -1200, //链接被取消了
    }
}
