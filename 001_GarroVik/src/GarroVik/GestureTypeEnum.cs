namespace GarroVik
{
    public enum GestureTypeEnum
    {
        /// <summary>
        /// Starts at 1, so 0 is not a valid gesture.
        /// </summary>
        Click = 1, //单能点击
        LongClick = 2, //长按点击
        LeftScroll = 3, //左滑
        RightScroll = 4, //右滑
        UpScroll = 5, //上滑
        DownScroll = 6 //下滑
    }
}
