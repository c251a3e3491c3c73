/*
 * Immutable pairing of a System.Drawing.Point and a MouseEventType. Both are set once in the
 * constructor and exposed only through get-only properties.
 */
using System;
using System.Drawing;
using GarroVik;

namespace quameVik.Android
{
    public class MouseEvent
    {
        private Point mLocation;
        private MouseEventType mType;
        public MouseEvent(Point pt, MouseEventType eventType)
        {
            mLocation = pt;
            mType = eventType;
        }

        public Point Location
        {
            get
            {
                return mLocation;
            }
        }

        public MouseEventType Type
        {
            get
            {
                return mType;
            }
        }
    }

}
