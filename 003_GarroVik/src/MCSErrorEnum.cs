using System;

namespace GarroVik
{
    /// <summary>
    /// 返回错误编码，参考Repo.Garrovik.Admin.AirMirror中.Session.Communication.cs文件
    /// 以确保兼容GarroVik程序的语言描述
    /// 枚举值下划线左右一个大写字母节点，左右两个大写字母根节点
    /// </summary>
    public enum MCSErrorEnum
    {
        /// <summary>
        /// None and RecvImage are the only non-negative codes here, and every failure code is
        /// negative.
        /// </summary>
        None = 0,//没错误

        RecvImage = 1,//收到图像数据

        /// <summary>
        /// NetTalk返回进程服务器启动失败
        /// </summary>
        StartServiceFail = -1430001,

        /// <summary>
        /// 杀死进程服务器
        /// </summary>
        StopServerFail = -1430002,

        /// <summary>
        /// 在没有root模式下进程启动失败
        /// </summary>
        StartWithoutNoRootAirMirrorFail = -1430003,

        /// <summary>
        /// 在没有root模式下进程超时
        /// </summary>
        InitTimeOutToNoRoot = -1430004,

        /// <summary>
        /// 超时--未连接
        /// </summary>
        InitTimeoutButUnlinked = -1430005,

        /// <summary>
        /// 超时--已连接
        /// </summary>
        InitTimeoutButLinked = -1430006,

        /// <summary>
        /// 安卓系统暂不支持该功能
        /// </summary>
        VersionUnsupport = -1430011,

        /// <summary>
        /// Values are fixed codes, not a sequence. -1430012 is skipped, and each value must stay as
        /// it is to match the language descriptions it pairs with.
        /// </summary>
        Unsupported = -1430013,

        /// <summary>
        /// USB方式启动服务器失败
        /// </summary>
        StartServerFromADBFail = -1430014,

        /// <summary>
        /// 启动投屏失败
        /// </summary>
        StartAirMirrorFail = -1430015,

        /// <summary>
        /// 停止投屏失败
        /// </summary>
        KillAirMirrorFail = -1430016,

        /// <summary>
        /// 投屏插件更新
        /// </summary>
        PluginUpgrade = -1430017,

        /// <summary>
        /// Accessibility codes form their own block, from -1430100 to -1430105, inside the -1430xxx
        /// range.
        /// </summary>
        Accessibility_Permission_Denied = -1430100,

        Accessibility_Service_Not_Started = -1430101,

        Accessibility_Invalid_Input = -1430102,

        Accessibility_DontSupport_Android_Version = -1430103,

        Accessibility_OnlySupport_Android9x = -1430104,

        Accessibility_gesture_cancel = -1430105,

        /// <summary>
        /// androidp/40个机型安装扩展组件失败
        /// </summary>
        Addon_Uninstall = -1434001,

        /// <summary>
        /// androidp/40个机型卸载扩展组件失败
        /// </summary>
        Addon_UnPermission = -1434002,

        /// <summary>
        /// 已经被其他设备占用
        /// </summary>
        ServiceExists = -1731001,

        /// <summary>
        /// 手机拒绝,阈值小于prop_abtest_below_threshold设置阈值
        /// </summary>
        UserRefusedAuth = -1731002,

        /// <summary>
        /// 手机认证发生了异常
        /// </summary>
        LinkDeviceFail = -1731003,

        /// <summary>
        /// 手机未root
        /// </summary>
        GetRootNoRoot = -1732001,

        /// <summary>
        /// 手机Root被拒绝
        /// </summary>
        GetRootRootDeny = -1732002,

        /// <summary>
        /// 获取root超时
        /// </summary>
        GetRootTimeout = -1732003,

        /// <summary>
        /// WebSocket连接失败
        /// </summary>
        WebsocketConnectFailed = -1733001,

        /// <summary>
        /// 远程主控无法连接到手机,可能由于手机有防火墙
        /// </summary>
        CantConnect = -1733002,

        /// <summary>
        /// 手机没有发送心跳包
        /// </summary>
        CantRecvHeadbeat = -1733003,

        /// <summary>
        /// 手机没有发送图像数据
        /// </summary>
        CantRecvImage = -1733005,

        /// <summary>
        /// The -1733xxx block skips -1733004. WebSocketError (-1733006) and WebsocketConnectFailed
        /// (-1733001) are separate codes whose names differ only in casing.
        /// </summary>
        WebSocketError = -1733006,

        /// <summary>
        /// GetUrlFailed and DisplayImageError carry on the -1733xxx block after WebSocketError.
        /// </summary>
        GetUrlFailed = -1733007,
        DisplayImageError = -1733008,

        /// <summary>
        /// 投屏服务器异常
        /// </summary>
        Exception = -1620001,

        /// <summary>
        /// 投执服务器强制退出
        /// </summary>
        ServiceStateNotCorrect = -1620002,

        /// <summary>
        /// 初始化虚拟设备失败
        /// </summary>
        InitVDSFail = -1620003,

        /// <summary>
        /// 机型支持屏幕截取&amp;输入
        /// </summary>
        SrceenCapAndSuInputNotSupport = -1620004,//机型支持屏幕截取&输入

        /// <summary>
        /// 机型只能屏幕截取
        /// </summary>
        ScreencapNotSupportOnly = -1620005,//机型仅支持屏幕截取

        /// <summary>
        /// 机型只能输入
        /// </summary>
        SuInputNotSupportOnly = -1620006,//机型仅支持输入

        /// <summary>
        /// 机型截图输入都不支持
        /// </summary>
        VersionNotSupport = -1620007,//机型两种与投屏都不支持

        /// <summary>
        /// 云手机安卓系统拒绝
        /// </summary>
        Denied = -1620009,

        /// <summary>
        /// 锁屏
        /// </summary>
        ScreenLocked = -1620013,

        /// <summary>
        /// Camera codes use their own -1520xxx range, and members are not sorted by value, so find
        /// a code by its number rather than by where it sits.
        /// </summary>
        CameraFail = -1520001,//照相机初始化

        CameraDestroyed = -1520002,//照相机退出

        /// <summary>
        /// 用户拒绝授权
        /// </summary>
        UnPermission = -1735001,

        /// <summary>
        /// 授权等待超时
        /// </summary>
        AuthTimeout = -1735004
    }
}
