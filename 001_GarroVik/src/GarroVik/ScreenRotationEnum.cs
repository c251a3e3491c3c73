/*
 * Rotation steps 0 to 3 plus Unknown at -1, with ROTATION_0 aliasing Normal.
 */
namespace GarroVik
{
    public enum ScreenRotationEnum
    {
        Normal = 0,
        Left = 1, //顺时针旋转90
        Bottom = 2, //顺时针旋转180
        Right = 3, //顺时针旋转270
        ROTATION_0 = Normal,
        Unknown = -1
    }
}
