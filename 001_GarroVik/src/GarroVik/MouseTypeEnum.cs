/*
 * Mouse button: LeftMouse 0, RightMouse 1.
 */
namespace GarroVik
{
    public enum MouseTypeEnum
    {
        LeftMouse = 0, //左键
        RightMouse = 1 //右键
    }
}
