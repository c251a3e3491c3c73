namespace GarroVik
{
    /// <summary>
    /// ScrollWheel is 2 here but 3 in MouseEventTypeEnum, so casting one enum to the other changes
    /// the meaning.
    /// </summary>
    public enum MouseTypeEnum
    {
        /// <summary>
        /// 鼠标左击
        /// </summary>
        LeftMouse = 0,

        /// <summary>
        /// 鼠标右击
        /// </summary>
        RightMouse = 1,

        /// <summary>
        /// 滚动
        /// </summary>
        ScrollWheel = 2,


        /// <summary>
        /// 中间
        /// </summary>
        MiddleMouse = 3,

        /// <summary>
        /// 多点触控
        /// </summary>
        Touches=4
    }
}
