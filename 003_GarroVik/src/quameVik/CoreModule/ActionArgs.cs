/*
 * Holds the data of one input event as standard EventArgs: a common action, mouse or touch fields,
 * and keyboard fields. The handled flag is visible only inside the assembly.
 */
using System;
using CoreGraphics;

namespace quameVik.CoreModule
{
    public class ActionArgs : EventArgs
    {
        // Common fields
        public EventAction Action;

        // Mouse fields
        public EventControl Control;
        public EventButton Button;
        public EventTouch TouchType;
        public CGPoint TouchLocation;
        public CGSize SizeScreen;           // PC端显示的尺寸大小

        // Keyboard fields
        public EventKeyboard KeyType;
        public scEventKeyArgs KeyEvent;
        public int WheelDelta;
        internal bool isHandled;
        public ActionArgs()
        {
            // Starts the point and size at their empty values rather than leaving them unset.
            TouchLocation = CGPoint.Empty;
            SizeScreen = CGSize.Empty;
        }
    }
}
