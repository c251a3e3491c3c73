/*
 * Describes one action to perform from keyboard, wheel or mouse input, with its location, screen
 * size, timing and order number. The two setAsCursorMode overloads set the button, touch type and
 * mode flag together, and the one-argument form passes a touch-move type.
 */
using System;
using System.Windows.Forms;
using CoreGraphics;

namespace quameVik.CoreModule
{
    public class ActionPara : EventArgs
    {
        // 执行的动作类型
        public scActionType actionType;

        // 键盘输入值
        public Keys inputKeyCode;

        // 键盘输入类型
        public EventKeyboard inputKeyType;

        // 滚轮值
        public int inputWheel;

        // 鼠标按钮
        public EventButton button;

        // 鼠标动作 (移动, 按下, 松开)
        public EventTouch touchType;

        // 动作坐标
        public CGPoint touchLocation;

        // 电脑显示的手机屏的大小
        public CGSize sizeScreenOnComputer;

        // 强制通过鼠标动作触发 (如Esc键)
        public bool forceByClick;

        // Cursor模式
        public bool cursorMode;

        // 动作时间
        public long passTime;

        // 动作顺序号
        public int index;

        public bool updateLastSendMovePosition;

        public bool updateLastSendMovePositionOnly;        

        // 向Cursor式的事件顺序
        public void setAsCursorMode(bool isTouchMove)
        {
            setAsCursorMode(isTouchMove, EventTouch.TouchMove);
        }

        public void setAsCursorMode(bool isTouchMove, EventTouch touchType)
        {
            // True marks the move as a drag with the left button held; false gives no button.
            button = isTouchMove ? EventButton.ButtonLeft : EventButton.ButtonNone;
            this.touchType = touchType;
            cursorMode = true;
        }
    }
}
