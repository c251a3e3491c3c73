namespace GarroVik
{
    /// <summary>
    /// Ok is 0, unlike GetDataFromPhoneResultEnum where Ok is 1. The value 10 is not used, and
    /// ConvertFail is 200.
    /// </summary>
    enum GetCalllogResultEnum
    {
        Unknow = -1, ///未知

        Ok = 0, ///成功

        LinkDeviceFail = 1, ///失去连接

        DataFlowInsufficient = 2, ///数据量不足

        Offline = 3, ///离线

        Timeout = 4, ///超时

        TokenError = 5, ///Token有效性错误

        PingError = 6, ///Ping失败

        NoPermission = 7, ///设备未授权

        NoRemoteAccess = 8, //被拒绝的远程访问

        DataIsEmpty = 9, ///数据为空

        NetWorkDisconnection = 11, ///网络断开

        ConvertFail = 200, ///数据转换错误
    }
}
