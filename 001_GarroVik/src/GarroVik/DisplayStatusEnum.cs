/*
 * Display states for a view, numbered 0 to 23 in one unbroken run, so each value maps to exactly
 * one member.
 */
namespace GarroVik
{
    public enum DisplayStatusEnum
    {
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

        QueryLoading = 19,//还未加载sms 的时候切换路由进行了重新加载

        /// <summary>
        /// NoPermission through NotRemoteAccess take 20 to 23, continuing right after QueryLoading.
        /// </summary>
        NoPermission = 20,
        IsiOSDevice = 21,
        Sharing = 22,
        NotRemoteAccess = 23
    }
}
