
/*
 * Integer key codes for navigation, menu, back, enter, task list, volume, lock screen and numbered
 * function keys; each name carries its code as the underlying int value.
 */
namespace GarroVik
{
    public enum StreamMouseFunctionKey
    {
        Left = 21,
        Right = 22,
        Up = 19,
        Down = 20,
        Home = 3,
        End = 123,
        /// <summary>
        /// 菜单
        /// </summary>
        Menu = 82,
        /// <summary>
        /// 返回
        /// BACK
        /// </summary>
        Esc = 4,
        Enter = 66,
        /// <summary>
        /// Homepage shares value 3 with Home, so once cast to int the two names cannot be told
        /// apart.
        /// </summary>
        Homepage = 3,
        /// <summary>
        /// 查看后台任务
        /// </summary>
        TaskList = 187,

        FK_0 = 907,
        FK_1 = 908,
        FK_3 = 909,
        FK_4 = 11,
        FK_5 = 12,
        FK_6 = 13,
        FK_7 = 14,
        FK_8 = 15,
        FK_9 = 16,
        VoiceVolumn_Up = 24,
        VoiceVolumn_Down = 25,
        LockScreen = 26,

    }
}
