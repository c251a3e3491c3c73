using System;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// A gesture made with the mouse on the mirrored screen (tbScreenshotImageView.MousePressEvent):
    /// where it started and ended, in the view's coordinates, and what it was. The receiver may turn
    /// GestureType to match the phone's rotation.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        public GestureEventArgs(GestureTypeEnum gestureType, CGPoint startPoint, CGPoint endPoint)
        {
            GestureType = gestureType;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public GestureTypeEnum GestureType { get; set; }
        public CGPoint StartPoint { get; set; }
        public CGPoint EndPoint { get; set; }
        /// <summary>
        /// How long the button was held, in milliseconds (the phone replays the gesture in it).
        /// </summary>
        public int Duration { get; set; }
    }
}
