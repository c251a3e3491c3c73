using System;

namespace GarroVik
{
    /// <summary>
    /// Failures use the -134xxxx range, and Success is 1. NoDataAddress (-1341000) and
    /// BitDataAddressFail (-1342000) sit outside the -134000x run.
    /// </summary>
    public enum LinkDeviceStateEnum
    {
        Success = 1,
        Unknow = -1340000, ///未知错误，无法判断

        ConnectToDataAddressFailed = -1340001, ///连接到数据链接失败

        NoMatch = -1340002, ///连接到的设备不匹配

        NoCheckLogin = -1340003, ///连接到的设备应用未登录  

        UseByOther = -1340004, ///已经被其它设备连接 

        NoDataAddress = -1341000, ///无服务器返回法数据服务器链接信息

        ParseDataAddressFailed = -1340006, ///无服务器返回法数据服务器链接信息

        BitDataAddressFail = -1342000, ///位数不正确

        UseRejectAuth = -1340008, ///获得的等待确认信息

        /// <summary>
        /// This is not a failure, although it has a negative code. It marks a device that was found
        /// through a LAN ping.
        /// </summary>
        PingLanOk = -1340009, ///便于区分快速发现设备中历史遗留设备

        Exception = -1340010, ///通用异常

        ConnectTakeup = -1340011, //占线，当前设备正在被他人链接

        ConnectTimeout = -1340012 //无响应，超时
    }

    /// <summary>
    /// Codes are negative, and the prefix after the sign gives the group: 143 for remote control,
    /// 173 for camera, 162 for process errors, 152 for camera open. Only None (0) and RecvImage (1)
    /// are non-negative.
    /// </summary>
    public enum MCSErrorEnum
    {
        //中控返回状态码，取值为-[?]体系[0000]. 总计8个字节
        //鉴于中控状态码在正常环境会透传到界面，无法完全隔绝，0-4000为中控体系状态码，以下为本地体系

        //以139开头，都是透传Code，摄像头

        //以173开头，透传Code，摄像头

        //1420开头，自动安装助手 Android addon

        //1430开头，远程控制状态透传，Accessibility,com.garrovik.service.CoreAccessibilityService

        //15开头，透传，camera过程里面的异常，见Plugin_CameraManager里面的定义

        //16开头，用户自定义异常信息

        //17开头，USB检测

        //18，透传，Android 无障碍服务

        //1900-20000 用户APP，透传至非透传状态码之后，和文档不一致的

        //20开头-，语音播放及video中会用到

        //200XXX-，透传video，语音播放

        None = 0, //定义一个none状态，不代表任何enum
        /// <summary>
        /// This is the single positive code. It signals that camera images are arriving.
        /// </summary>
        RecvImage = 1, //摄像头连接成功，images数据正常

        StartServiceFail = -1430001, //启动服务失败 

        StopServerFail = -1430002, //关闭服务失败 

        StartWithoutNoRootAirMirrorFail = -1430003, //启动wifi传输阶段未root的boot进程遭遇异常

        InitTimeOutToNoRoot = -1430004, //启动到无root的boot进程

        InitTimeoutButUnlinked = -1430005, //部分参数获取错误

        InitTimeoutButLinked = -1430006, //TAG与设备不一致

        VersionUnsupport = -1430011, //使用的无root通道的Android系统版本不支持

        Unsupported = -1430013, //不被支持的分辨率或者不被支持的方向变化 

        StartServerFromADBFail = -1430014, //usb阶段，执行killStreamServer.sh 脚本失败

        StartAirMirrorFail = -1430015, //执行 execScript(AndroidAddon.Constant.CAMERA_START_CMD.getCommand()) 命令发生异常

        KillAirMirrorFail = -1430016, //执行 execScript(AndroidAddon.Constant.CAMERA_START_CMD.getCommand()) 命令发生异常

        PluginUpgrade = -1430017, //插件升级过程中

        /// <summary>
        /// Accessibility codes are -14301xx, which keeps them apart from the -14300xx service
        /// codes.
        /// </summary>
        Accessibility_Permission_Denied = -1430100, //用户拒绝设置以来的服务的权限
        Accessibility_Service_Not_Started = -1430101, // 无障碍服务未启动
        Accessibility_Invalid_Input = -1430102, // 错误的输入参数
        Accessibility_DontSupport_Android_Version = -1430103, // 仅支持Android7+版本
        Accessibility_OnlySupport_Android9x = -1430104, // 虚拟按键功能，只支持Android9+版本
        Accessibility_gesture_cancel = -1430105, // 功能取消

        /// <summary>
        /// Addon codes use the -1434xxx block.
        /// </summary>
        Addon_Uninstall = -1434001, //Addon没有安装

        Addon_UnPermission = -1434002, //用户没有给Addon授权


        ServiceExists = -1731001, ///服务已经存在了

        UserRefusedAuth = -1731002, ///用户拒绝授权[设备端无应用，端点授权过程对方拒绝]

        LinkDeviceFail = -1731003, ///连接手机IP失败

        GetRootNoRoot = -1732001, ///授权过程[当前属于无根]

        GetRootRootDeny = -1732002, ///授权过程[当前属于有根，但是root权限拒绝]

        GetRootTimeout = -1732003, ///授权过程[有根，但是root权限超时无响应]

        WebsocketConnectFailed = -1733001, ///Websocket连接失败

        CantConnect = -1733002, ///链接无响应，一般是secue加速端口问题

        CantRecvHeadbeat = -1733003, ///心态包失败

        //2018 05 30 是服务器升级，之前版本远程支持已经被关闭掉了
        CantRecvImage = -1733005, ///{UnConnection} 有心跳包，但是没有Image, 但还没定位明确，需要在openGL转换之后才可以确定

        WebSocketError = -1733006, ///自研发Request.js请求业务，失败且不是服务器限流，弹出错误框

        GetUrlFailed = -1733007, ///本地获取远程支持链接为空

        DisplayImageError = -1733008, //图像显示异常，属于Openllink层

        /// <summary>
        /// This is -1620001, which is in the 16 block and not in 173.
        /// </summary>
        Exception = -1620001, ///通用异常


        ServiceStateNotCorrect = -1620002, //隔离进程崩溃，状态错误

        InitVDSFail = -1620003, ///Activity创建失败

        SrceenCapAndSuInputNotSupport = -1620004, //不支持录屏和输入模拟

        ScreencapNotSupportOnly = -1620005, //录屏错误

        SuInputNotSupportOnly = -1620006, ///输入模拟不支持

        VersionNotSupport = -1620007, ///Android版本不被支持

        Denied = -1620009, //用户拒绝授权

        ScreenLocked = -1620013, //屏幕锁屏



        /// <summary>
        /// Camera open errors are -152000x, while UnPermission is -1735001.
        /// </summary>
        CameraFail = -1520001, ///摄像头没有打开错误

        CameraDestroyed = -1520002, ////摄像头已经被销毁

        UnPermission = -1735001, ///摄像头权限未授权

        AuthTimeout = -1735004 ///MQTT授权消息无响应[可能是端点无应用，设备应用无响应]
    }
}
