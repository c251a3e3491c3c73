namespace GarroVik
{
    public enum MouseEventTypeEnum
    {
        /// <summary>
        /// MouseMove means moving while the button is held down.
        /// </summary>
        MouseDown = 0, //鼠标按下
        MouseUp = 1, //鼠标弹起
        MouseMove = 2 //按下并且移动
    }
}
