namespace GarroVik
{
    /// <summary>
    /// Link mode.
    /// WAN: 页面连接状态只显示“WAN”
    /// LAN: 页面连接状态只显示“LAN”
    /// </summary>
    public enum AirLinkMode
    {
        /// <summary>
        /// Each value sets the only text the page shows for the link.
        /// </summary>
        WAN = 0,
        LAN = 1
    }
}
