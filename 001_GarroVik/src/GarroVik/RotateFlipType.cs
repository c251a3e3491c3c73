namespace GarroVik
{
    /// <summary>
    /// specifies the type of rotation and flip to apply to an image
    /// </summary>
    public enum RotateFlipType
    {
        /// <summary>
        /// specifies no clockwise rotation and no flipping
        /// </summary>
        RotateNoneFlipNone = 0,
        /// <summary>
        /// specifies no clockwise rotation and no flipping
        /// </summary>
        Rotate180FlipXY=0,
        /// <summary>
        /// specifies a 90-degree clockwise rotation without flipping
        /// </summary>
        Rotate90FlipNone = 1,
        /// <summary>
        /// specifies a 90-degree clockwise rotation without flipping
        /// </summary>
        Rotate270FlipXY=1,
        /// <summary>
        /// specifies a 180-degree clockwise rotation without flipping
        /// </summary>
        Rotate180FlipNone=2,
        /// <summary>
        /// specifies a 180-degree clockwise rotation without flipping
        /// </summary>
        RotateNoneFlipXY=2,
        /// <summary>
        /// specifies a 270-degree clockwise rotation without flipping
        /// </summary>
        Rotate270FlipNone=3,
        /// <summary>
        /// specifies a 270-degree clockwise rotation without flipping
        /// </summary>
        Rotate90FlipXY=3,
        /// <summary>
        /// specifies no clockwise rotation followed by a horizontal flip
        /// </summary>
        RotateNoneFlipX=4,
        /// <summary>
        /// specifies no clockwise rotation followed by a horizontal flip
        /// </summary>
        Rotate180FlipY=4,
        /// <summary>
        /// specifies a 90-degree clockwise rotation followed by a horizontal flip
        /// </summary>
        Rotate90FlipX=5,
        /// <summary>
        /// specifies a 90-degree clockwise rotation followed by a horizontal flip
        /// </summary>
        Rotate270FlipY=5,
        /// <summary>
        /// specifies an 180-degree rotation followed by a horizontal flip
        /// </summary>
        Rotate180FlipX=6,
        /// <summary>
        /// specifies an 180-degree rotation followed by a horizontal flip
        /// </summary>
        RotateNoneFlipY=6,
        /// <summary>
        /// specifies an 270-degree rotation followed by a horizontal flip
        /// </summary>
        Rotate270FlipX=7,
        /// <summary>
        /// specifies an 270-degree rotation followed by a horizontal flip
        /// </summary>
        Rotate90FlipY=7,
    }
}
