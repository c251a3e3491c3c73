/*
 * Describes one screenshot frame: rectangle, byte length, end flag, rotation, lock-screen flag, an
 * ImeBoard value and image data. Convert fills an instance from received header text by locating
 * each quoted key with string searches rather than a JSON parser. It reuses the caller's instance,
 * or creates one when null. It returns false when any of x, y, w, h or len is missing, or when
 * parsing throws, in which case the exception is logged as a warning. ImageData and SocketError
 * are never set by Convert.
 */
using System;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class VncScreenshot
    {
        bool _socketError;
        NSData _imageData;
        CGRect _rectangle = CGRect.Empty;
        bool _isEnd;
        int _len;
        bool _lockScreen;
        ScreenRotationEnum _rotation;
        int _imeBoard;

        public override string ToString ()
        {
            // ImageData, SocketError and ImeBoard are left out of this text.
            return String.Format ("Vnc|rectangle:{0},len:{1},", Rectangle.ToString (), Len.ToString ()) +
                String.Format ("end:{0},rotation:{1},lockscreen:{2}", 
                IsEnd.ToString (), Rotation, LockScreen.ToString ());
        }

        public bool SocketError {
            get {
                return _socketError;
            }
            set {
                _socketError = value;
            }
        }

        public NSData ImageData {
            get {
                return _imageData;
            }
            set {
                _imageData = value;
            }
        }

        public CGRect Rectangle {
            get {
                return _rectangle;
            }
            set {
                _rectangle = value;
            }
        }

        public bool IsEnd{
            get { return _isEnd; }
            set { _isEnd = value; }
        }

        public int Len{
            get { return _len; }
            set { _len = value; }
        }

        public bool LockScreen{
            get{ return _lockScreen; }
            set{ _lockScreen = value; }
        }

        public ScreenRotationEnum Rotation{
            get{ return _rotation; }
            set{ _rotation = value; }            
        }

        public int ImeBoard{
            get{ return _imeBoard; }
            set{ _imeBoard = value; }
        }

        public static bool Convert(string strReceive, ref VncScreenshot vncScreenshot){
            bool ret = false;
            try {
                // A null argument is replaced before parsing, so the caller gets the new instance
                // back even when the method then returns false.
                if (vncScreenshot == null)
                    vncScreenshot = new VncScreenshot ();

                // If any of these five keys is missing, the method returns false before any value
                // is read.
                if(!strReceive.Contains("\"x\"") || !strReceive.Contains("\"y\"") || !strReceive.Contains("\"w\"") || 
                    !strReceive.Contains("\"h\"") || !strReceive.Contains("\"len\"")){
                    ret = false;
                    return ret;
                }

                // The offset skips the key and the colon after it, so the slice starts at the
                // value. Each value ends at the next comma or closing bracket.
                int start = strReceive.IndexOf("\"x\"") + 4;
                int end = strReceive.IndexOfAny(new char[]{',',']'},start);
                // For text like "x":12, IndexOf finds the opening quote, the offset 4 skips the
                // three-character key plus the colon, the end is the comma, and the slice is 12.
                int x = int.Parse(strReceive.Substring(start,end-start));

                start = strReceive.IndexOf("\"y\"") + 4;
                end = strReceive.IndexOfAny(new char[]{',',']'},start);
                int y = int.Parse(strReceive.Substring(start,end-start));

                start = strReceive.IndexOf("\"w\"") + 4;
                end = strReceive.IndexOfAny(new char[]{',',']'},start);
                int w = int.Parse(strReceive.Substring(start,end-start));

                start = strReceive.IndexOf("\"h\"") + 4;
                end = strReceive.IndexOfAny(new char[]{',',']'},start);
                int h = int.Parse(strReceive.Substring(start,end-start));

                // The offset 6 is the five characters of the quoted len key plus the colon.
                start = strReceive.IndexOf("\"len\"") + 6;
                end = strReceive.IndexOfAny(new char[]{',',']'},start);
                int len = int.Parse(strReceive.Substring(start,end-start));

                start = strReceive.IndexOf("\"end\"") + 6;
                end = strReceive.IndexOfAny(new char[]{',',']'},start);
                // Only the exact text true counts, so True or a quoted "true" gives false.
                bool isEnd = strReceive.Substring(start,end-start) == "true";

                // The offset 11 is the ten characters of the quoted rotation key plus the colon,
                // and the value is kept as text until it is converted below.
                start = strReceive.IndexOf("\"rotation\"") + 11;
                end = strReceive.IndexOfAny(new char[]{',',']'},start);
                string rotation = strReceive.Substring(start,end-start);

                // The offset 12 is the eleven characters of the quoted ime_board key plus the
                // colon.
                start = strReceive.IndexOf("\"ime_board\"") + 12;
                end = strReceive.IndexOfAny(new char[]{',',']'},start);
                int imeBoard = int.Parse(strReceive.Substring(start,end-start));


                bool lockScreen = false;
                // Lock screen is inferred from the key's presence alone, and its value is never
                // read.
                if(strReceive.Contains("\"lockscreen\"")){
                    lockScreen = true;
                }


                // Fields are assigned only after every value has been read, so a failure while
                // reading leaves the earlier contents of a reused instance untouched.
                vncScreenshot.Rectangle = new CGRect ((nfloat)x, (nfloat)y, (nfloat)w, (nfloat)h);
                vncScreenshot.Len = len;
                vncScreenshot.IsEnd = isEnd;
                vncScreenshot.LockScreen = lockScreen;
                // The cast to the enum accepts any integer, including values that match no named
                // member.
                vncScreenshot.Rotation = (ScreenRotationEnum)rotation.ToInt32();
                vncScreenshot.ImeBoard = imeBoard;
                ret = true;
            } catch (Exception err) {
                // Format errors, and a missing delimiter that makes the Substring length negative,
                // land here and are reported as false rather than thrown.
                Log.Warning (err, "Parse vnc data error");
                ret = false;
            }    

            return ret;
        }
    }
}
