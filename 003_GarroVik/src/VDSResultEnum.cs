namespace GarroVik
{
    /// <summary>
    /// VDS返回编码，参考Repo.AirMirror.VDS项目的MCS_ERROR_CODE
    /// VDSResultEnum 与 MCSErrorEnum 对应值不一致，因为VDS项目又C语言编写
    /// 为了可以解决多语言不兼容的问题把两个POST请求相同功能对应的枚举处理了
    /// </summary>
    public enum VDSResultEnum
    {
        /// <summary>
        /// Unknow is the only negative value, and the rest count up from 0 with no gaps.
        /// </summary>
        Unknow = -1,//未知错误

        None = 0,//没错误

        _VersionNotSupport = 1,//版本不支持

        _StillAsk = 2,//无法选择询问

        _CanNotConnect = 3,//无法连接设备

        _Exception = 4,//进程异常

        _ServiceStateNotCorrect = 5,//状态不正确

        _UseByOtherClient = 6,//被其他客户端使用

        _Screen_Locked = 7,//锁屏

        InitVDS = 8,//隶属虚拟设备

        StartVDS = 9,//启动虚拟设备

        AuthVDS = 10,//虚拟连接验证

        StopVDS = 11,//停止虚拟连接

        /// <summary>
        /// RecvImage is 12 here but 1 in MCSErrorEnum, so map between the two enums by name, not by
        /// number.
        /// </summary>
        RecvImage = 12,//收到图像数据

        /// <summary>
        /// 授权超时
        /// </summary>
        AuthTimeout = 13,

        /// <summary>
        /// 手机没有发送图像数据
        /// </summary>
        CantRecvImage = 14,

        /// <summary>
        /// 投屏服务器异常
        /// </summary>
        InitVDSFail = 15,

        /// <summary>
        /// 初始化虚拟设备失败
        /// </summary>
        Denied = 16,

        WebsocketConnectFailed = 17,

        /// <summary>
        /// 远程主控无法连接到手机
        /// </summary>
        CantConnect = 18,

        /// <summary>
        /// ServiceStateNotCorrect (19) and _ServiceStateNotCorrect (5) are separate codes whose
        /// names differ only by the leading underscore.
        /// </summary>
        ServiceStateNotCorrect = 19,

        NoRemoteAccess = 20,
        Ok = None,
        Successful = None
    }
}
