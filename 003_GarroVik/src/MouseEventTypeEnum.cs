namespace GarroVik
{
    /// <summary>
    /// Values 0 to 4 are set explicitly. ScrollWheel is 3 here but 2 in MouseTypeEnum.
    /// </summary>
    public enum MouseEventTypeEnum
    {
        /// <summary>
        /// 按下或者单击
        /// </summary>
        MouseDown = 0,

        /// <summary>
        /// 抬起或者单击
        /// </summary>
        MouseUp = 1,

        /// <summary>
        /// 移动
        /// </summary>
        MouseMove = 2,

        /// <summary>
        /// 滚动
        /// </summary>
        ScrollWheel = 3,

        /// <summary>
        /// 退出
        /// </summary>
        MouseExited = 4
    }
}
