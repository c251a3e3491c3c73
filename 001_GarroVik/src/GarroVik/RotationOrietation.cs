namespace GarroVik
{
    /// <summary>
    /// Left and Right turn the screenshot. Middle goes back to the original image.
    /// </summary>
    public enum RotationOrietation
    {
        /// <summary>
        /// 在Screenshot界面向左旋转
        /// </summary>
        Left = 0,
        /// <summary>
        /// 在Screenshot界面向右旋转
        /// </summary>
        Right = 1,
        /// <summary>
        /// 矫正为原图图片
        /// </summary>
        Middle = 2
    }
}
