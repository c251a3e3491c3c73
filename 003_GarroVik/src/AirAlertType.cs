namespace GarroVik
{
    /// <summary>
    /// The only member is zero, which is also a default value.
    /// </summary>
    public enum AirAlertType
    {
        /// <summary>
        /// 收到网页端发来的文件，需要我方显示弹窗
        /// Params : ()
        /// </summary>
        BatchTaskFromNearby=0
    }
}
