/*
 * Holds fixed string keys as constants. Because they are const, each value is compiled into the
 * code that uses it, so changing a value means that code must be rebuilt.
 */
namespace GarroVik
{
    // 定义自定义的event key，包括登录和在线列表的key
    public static class AirDeviceKey
    {
        public const string HomeKey = "fc.home";
        public const string NearbyKey = "fc.nearby";
        public const string FriendKey = "fc.friend";
        public const string NearestKey = "fc.nearest";
        public const string EmailKey = "fc.email";
        public const string SysNotificationKey = "fc.notify";
        /// <summary>
        /// These keys are wrapped in '#' rather than taking the 'fc.' prefix used above.
        /// </summary>
        public const string NoDeviceKey = "#devices_none#";
        public const string NoNearbyKey = "#nearbys_none#";
        public const string BindDeviceKey = "#bind.device#";
        public const string DeviceGroupKey = "#devices_group#";
        public const string LoginKey = "fc.login";
        public const string NonRootKey = "#nonroot#";
    }
}
