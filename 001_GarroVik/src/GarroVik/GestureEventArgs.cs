using System;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// A gesture made with the mouse on the mirrored screen: its kind, where it started and ended
    /// (in view coordinates) and how long it lasted in milliseconds.
    /// </summary>
    public class GestureEventArgs : EventArgs
    {
        public GestureTypeEnum GestureType { get; set; }

        public CGPoint StartPoint { get; set; }

        public CGPoint EndPoint { get; set; }

        public int Duration { get; set; }
    }
}
