/*
 * Shared enumerations, delegate signatures and one message interface for the device connection,
 * messaging, call, SMS and remote-control code; none of them carry logic. Values are fixed
 * explicitly, so renumbering changes what any stored or compared number means.
 */
using System;

namespace quameVik.Android
{
    public enum AirAccountType
    {
        Premium = 1,
        Free = 2,
        Unlock = 3
    }

    public enum AirCallStateType
    {
        Ringing = 0,
        HookOff = 1,
        EndCall = 2,
        MissCall = 3,
        MuteResult = 4,
        EndcallResult = 5
    }

    public enum AirCloudTranferSetting
    {
        NotSet = 0,
        Allow = 1,
        Forbid = 2
    }

    public delegate bool AirDataCollectorTaskHandler(object objData);

    /// <summary>
    /// DeviceMenuItemViewController shows the alternate icon for Default and OFFLINE and the normal
    /// icon for LAN and WAN.
    /// </summary>
    public enum AirDeviceStatus
    {
        Default = 0,
        LAN = 1,
        WAN = 2,
        OFFLINE = 3
    }

    public enum AirErrorCode
    {
        /// <summary>
        /// UnSet lies far below every real code, so it cannot clash with one.
        /// </summary>
        UnSet = -9999999,
        /// <summary>
        /// Codes are negative and grouped in thousands by stage. VncSucceed is the only zero code
        /// and SMSSendSMSSucceed is still negative, so sign alone does not separate success from
        /// failure.
        /// </summary>
        Signin = -10000,
        UserNameOrPwdError = -10001,
        Maintenance = -11000,
        UserAccountDoesNotMatch = -12000,
        RecvWrongPushMsg = -12001,
        SignInOtherException = -13000,
        GetSession = -21000,
        SaveChannel = -22000,
        DeviceInit = -23000,
        SendPubKey = -24000,
        GetPushAddress = -25000,
        ConnectSocket = -26000,
        RecvHeartbeatConfig = -30000,
        VncSucceed = 0,
        VncMinAndroidVersion = -40000,
        VncMaxAndroidVersion = -40100,
        VncGarroVik2x = -40200,
        VncLinkDeviceFail = -41000,
        VncDataflowOvertop = -41100,
        VncPluginUpgrade = -41200,
        VncGetRootFail = -41300,
        VncStopServerFail = -42000,
        VncStartServiceFail = -42100,
        VncLinkSocketFail = -43000,
        VncSocketNotReceive = -44000,
        VncSocketReceiveBreak = -44100,
        SMSManageSendSMS = -50000,
        SMSNotifySendSMS = -51000,
        SMSSendSMSSucceed = -52000
    }

    public enum AirFileMsg
    {
        None = 0,
        NotLink = 1,
        Upload3G = 2,
        InitBitDataFail = 3,
        SpaceNotEnough = 4,
        Transfer = 5,
        Text = 6,
        Qiniu = 7,
        AWS = 8,
        Garrovik = 9,
        Cloud = 10
    }

    /// <summary>
    /// Values run from 0 to 64 without gaps, in declaration order.
    /// </summary>
    public enum AirMsgType
    {
        Unknown = 0,
        UserLoginFailed = 1,
        UserLoginCanNotAnalysisData = 2,
        UserLoginReturnErrorCode = 3,
        UserLoginSuccess = 4,
        UserLoginAccountDoesnotExist = 5,
        UserLoginPasswordIsNotCorrect = 6,
        UserLoginTokenInvalid = 7,
        UserLoginFailedCountNimiety = 8,
        UserLoginMaintenance = 9,
        UserAccountDoesNotMatch = 10,
        UserLoginVersionIsLow = 11,
        CallState = 12,
        DeviceGetSocketAddress = 13,
        DeviceGetSocketAddressFaild = 14,
        DeviceCanNotAnalysisData = 15,
        DeviceConnecting = 16,
        DeviceMatchSuccess = 17,
        DeviceAuthSuccess = 18,
        DeviceChanged = 19,
        Knockout = 20,
        PwdChange = 21,
        Logout = 22,
        SocketDisconnect = 23,
        SocketNotify = 24,
        SocketFileTransfer = 25,
        SocketStatus = 26,
        WebSocketListenSuccess = 27,
        WebSocketListenFail = 28,
        WebSocketClose = 29,
        WebSocketListenUrlIsNull = 30,
        SocketSms = 31,
        SocketSmsIsRead = 32,
        SocketSmsRevice = 33,
        SocketSmsSend = 34,
        SocketSmsSendFailed = 35,
        SocketSmsSendResult = 36,
        SocketSmsDelete = 37,
        RegisterFailed = 38,
        RegisterInterfaceAstrict = 39,
        RegisterVerificationCodeEfficacy = 40,
        RegisterVerificationCodeFailed = 41,
        RegisterEmailEmpty = 42,
        RegisterEmailExist = 43,
        RegisterEmailFormatFailed = 44,
        RegisterNickMecism = 45,
        RegisterPasswordEmpty = 46,
        RegisterPasswordFormatFailed = 47,
        RegisterPasswordVerificationFailed = 48,
        RegisterCanNotAnalysisData = 49,
        RegisterReturnErrorCode = 50,
        RegisterSuccess = 51,
        RegisterMaintenance = 52,
        ZhushouNotification = 53,
        LoadContactFail = 54,
        LoadContactSuccess = 55,
        TipCountChange = 56,
        DeviceStatusChange = 57,
        UserImage = 58,
        TipCountClear = 59,
        NotificationNotSupport = 60,
        DeviceNameChanged = 61,
        NetworkDisconnected = 62,
        NetworkConnected = 63,
        DataFlowInsufficient = 64
    }

    public enum AirPushConnectState
    {
        NotConnected = 0,
        Connecting = 1,
        ReConnecting = 2,
        Connected = 3
    }

    /// <summary>
    /// Starts at 1, so default(AirPushState) is 0 and matches no named member; AirAccountType and
    /// SMSSendRecieveStatus follow the same pattern.
    /// </summary>
    public enum AirPushState
    {
        PreSend = 1,
        SendSuccess = 2,
        SendFailed = 3,
        RecvSuceess = 4,
        DecryptSuccess = 5,
        DecryptFail = 6
    }

    /// <summary>
    /// Error and None sit below Connecting, so Connecting through Closed form 0 to 3 in lifecycle
    /// order.
    /// </summary>
    public enum AirTcpState
    {
        Error = -2,
        None = -1,
        Connecting = 0,
        Open = 1,
        Closing = 2,
        Closed = 3
    }

    /// <summary>
    /// As a Flags enum, EnterCall | OutCall equals 3, the same value as MissCall, and
    /// HasFlag(AllCall) is true for every value because AllCall is 0.
    /// </summary>
    [Flags]
    public enum CallType
    {
        AllCall = 0,
        EnterCall = 1,
        OutCall = 2,
        MissCall = 3
    }

    /// <summary>
    /// Identifier is the only readable member; From, Device and PType can only be assigned.
    /// </summary>
    public interface IAirMsg
    {
        string From { set; }
        AirDevice Device { set; }
        string PType { set; }
        string Identifier { get; }
    }

    /// <summary>
    /// NeedUpgrade is -1, so ordering by value puts it before NotInstall.
    /// </summary>
    public enum InstallPluginType
    {
        NotInstall = 0,
        NeedUpgrade = -1,
        Normal = 1
    }

    public enum MouseEventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2
    }

    public enum MouseFunctionKey
    {
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3,
        Home = 4,
        End = 5,
        Menu = 6,
        Esc = 7,
        Enter = 8,
        Homepage = 9
    }

    public enum SMSSendRecieveStatus
    {
        Inbox = 1,
        Sent = 2,
        Draft = 3,
        OutBox = 4,
        Failed = 5,
        Queued = 6
    }

    public enum VncServerRunState
    {
        Unknown = 0,
        Run = 1,
        Stop = 2
    }
}
