namespace GarroVik
{
    /// <summary>
    /// Names share values in pairs, so each value has two names. Parsing a number returns only one
    /// of them. For example, 1 can come back as Rotate90FlipNone or as Rotate270FlipXY.
    /// </summary>
    public enum RotateFlipTypeEnum
    {
        RotateNoneFlipNone = 0, //不翻转 

        //无意义效果相同
        Rotate180FlipXY = 0, //不翻转 

        Rotate90FlipNone = 1, //顺时针旋转90度 

        //无意义效果相同
        Rotate270FlipXY = 1, //顺时针旋转270度 

        Rotate180FlipNone = 2, //顺时针旋转180度 

        //无意义效果相同
        RotateNoneFlipXY = 2, //顺时针旋转0度

        Rotate270FlipNone = 3, //顺时针旋转270度 

        //无意义效果相同
        Rotate90FlipXY = 3, //顺时针旋转90度

        /// <summary>
        /// From 4 onward, each value pairs a FlipX name with the FlipY name that gives the same
        /// result.
        /// </summary>
        RotateNoneFlipX = 4, //顺时针水平翻转0度 

        Rotate180FlipY = 4, //顺时针垂直翻转180度 

        Rotate90FlipX = 5, //顺时针水平翻转 90 度 

        Rotate270FlipY = 5, //顺时针垂直翻转 270 度

        Rotate180FlipX = 6, //顺时针水平翻转 180度 

        RotateNoneFlipY = 6, //顺时针垂直翻转0度

        Rotate270FlipX = 7, //顺时针水平翻转 270 度 

        Rotate90FlipY = 7, //顺时针垂直翻转 90 度 
    }
}
