/*
 * Lists the display (system) states as explicit integer codes from 0 to 25 with no gaps, so each
 * member keeps its number even if members are reordered.
 */
namespace GarroVik
{
    /// <summary>
    /// 显示状态（系统状态）
    /// </summary>
    public enum DisplayStatusEnum
    {
        /// <summary>
        /// None is zero, so an unset field of this type reads as None.
        /// </summary>
        None = 0,
        FirstLoad = 1,
        SelectDevice = 2,
        NoRecord = 3,
        Loading = 4,
        DisplayRecord = 5,
        LoadFail = 6,
        RepeatLoad = 7,
        UpdateDevice = 8,
        SelectRecord = 9,
        Authorized = 10,
        Initial = 11,
        NewMessage = 12,
        QueryNoRecord = 13,
        SystemNoRecord = 14,
        FriendNoVerify = 15,
        NoExistsDevice = 16,
        Search = 17,
        QueryDisplay = 18,
        QueryLoading = 19,
        NoPermission = 20,
        IsiOSDevice = 21,
        Sharing = 22,
        NotRemoteAccess = 23,
        /// <summary>
        /// 风控
        /// </summary>
        RiskControl = 24,
        /// <summary>
        /// 设备被移除（被删除AGENT）
        /// </summary>
        DeviceRemoved = 25
    }
}
