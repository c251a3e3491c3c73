namespace GarroVik
{
    /// <summary>
    /// None (0) hides the toolbar. Values 1 to 8 go round the image clockwise from the bottom left.
    /// </summary>
    public enum ScreenshotImageAlignEnum
    {
        None = 0, //工具栏隐藏的状态
        LeftBottom = 1, //左下
        BottomMiddle = 2, //下中
        RightBottom = 3, //右下
        RightMiddle = 4, //右中
        TopRight = 5, //右上
        TopMiddle = 6, //上中
        TopLeft = 7, //左上
        LeftMiddle = 8, //左中
        Inside = 9, //工具栏在里面
    }
}
