using System;
using System.Collections.Generic;
using System.Text;

namespace GarroVik
{
    /// <summary>
    /// The binary packets of the mirror's input (AirMirror.SendVnc*): a 4-byte type written twice,
    /// then the values, each a big-endian 4-byte int; text is its UTF-8 byte count, then the bytes.
    /// </summary>
    public static class VncPacket
    {
        /// <summary>
        /// The packet types. The phone's numbers for them are in no file of the project: they
        /// count from 1 in the order the older socket names them, and are to be set from the
        /// phone's protocol.
        /// </summary>
        public enum MouseType
        {
            MOUSE_EVENT = 1,
            MOUSE_KEY,
            MTYPE_KEY_MSG,
            MOUSE_TEXT,
            MOUSE_TOUCH,
            MOUSE_GESTURE
        }

        /// <summary>
        /// One character, as its UTF-16 code.
        /// </summary>
        public static byte[] Key(char key)
        {
            return build(MouseType.MOUSE_KEY, key);
        }

        public static byte[] FunctionKey(int key)
        {
            return build(MouseType.MTYPE_KEY_MSG, key);
        }

        /// <summary>
        /// The type once, the UTF-8 byte count, then the bytes ("é" counts 2).
        /// </summary>
        public static byte[] Text(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            var buffer = new List<byte>();
            buffer.AddRange(toBytes((int)MouseType.MOUSE_TEXT));
            buffer.AddRange(toBytes(bytes.Length));
            buffer.AddRange(bytes);
            return buffer.ToArray();
        }

        /// <summary>
        /// A mouse event: its kind, then X and Y on the phone's screen.
        /// </summary>
        public static byte[] Mouse(AirMouseEventArgs e)
        {
            return build(MouseType.MOUSE_EVENT, (int)e.MouseEventType, (int)e.Location.X, (int)e.Location.Y);
        }

        /// <summary>
        /// A touch, its fields in TouchMsgType's order: kind (press, update, release), finger,
        /// X, Y, the time it is held (CrossTime) and its pressure.
        /// </summary>
        public static byte[] Touch(AirMouseEventArgs e)
        {
            return build(MouseType.MOUSE_TOUCH, (int)e.TouchType, 0, (int)e.Location.X, (int)e.Location.Y, e.CrossTime, 1);
        }

        public static byte[] Gesture(SwipeGesture gesture)
        {
            return build(MouseType.MOUSE_GESTURE, (int)gesture);
        }

        /// <summary>
        /// The phone's key code of a key (StreamMouseFunctionKey has the same names); a key it
        /// lacks keeps its number.
        /// </summary>
        public static StreamMouseFunctionKey ToStreamKey(MouseFunctionKey key)
        {
            StreamMouseFunctionKey code;
            return Enum.TryParse(key.ToString(), out code) ? code : (StreamMouseFunctionKey)(int)key;
        }

        static byte[] build(MouseType type, params int[] values)
        {
            var buffer = new List<byte>();
            buffer.AddRange(toBytes((int)type));
            buffer.AddRange(toBytes((int)type));
            foreach (var value in values)
            {
                buffer.AddRange(toBytes(value));
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// Big-endian: 258 is 00 00 01 02.
        /// </summary>
        static byte[] toBytes(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
