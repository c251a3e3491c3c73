/*
 * Key codes: navigation and edit keys at 0 to 13, three FK members in hex, further FK members
 * computed by subtraction, and volume and lock keys at 24 to 26.
 */
namespace GarroVik
{
    /// <summary>
    /// 鼠标区域，按钮常量值
    /// </summary>
    public enum MouseFunctionKey
    {
        Left = 0, //left

        Right = 1,

        Up = 2,

        Down = 3,

        Home = 4,

        End = 5,

        Menu = 6,

        Esc = 7,

        Enter = 8,

        Homepage = 9,
        TaskList = 10,
        Tab = 11,
        ChangeLine = 12,
        Delete = 13,

        //串口 SerialKey
        //串口接收码 虚拟按键
        FK_0 = 0x38B,
        FK_1 = 0x38C,
        FK_3 = 0x38D,
        /// <summary>
        /// 13 - 2 is 11, so FK_4 through FK_9 become 11 to 16, and FK_4, FK_5 and FK_6 share their
        /// integers with Tab, ChangeLine and Delete.
        /// </summary>
        FK_4 = 13 - 2,
        FK_5 = 14 - 2,
        FK_6 = 15 - 2,
        FK_7 = 16 - 2,
        FK_8 = 17 - 2,
        FK_9 = 18 - 2,
        VoiceVolumn_Up = 24,
        VoiceVolumn_Down = 25,
        LockScreen = 26
    }
}
