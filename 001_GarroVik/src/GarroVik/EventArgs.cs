using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Foundation;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Carries one device message; Type, Msg, Device and Error are filled through the chained
    /// constructors, each adding one field to the one before it.
    /// </summary>
    public class AirEventArgs : EventArgs
    {
        public string CallFrom { get; set; }
        public string ItemKey { get; set; }
        public object Value { get; set; }
        
        private int mErrorCode;
        public int ErrorCode { 
            get{ return mErrorCode; }
            set{  mErrorCode = value;   }
        }
        
        /// <summary>
        /// Starts as an empty string so readers get "" rather than null unless a caller sets null.
        /// </summary>
        private string mError = string.Empty;
        public string Error { 
            get{ return mError; }
            set{ mError = value; }
            }
        
        /// <summary>
        /// Defaults to an empty string boxed as object, so Msg is not null unless a caller sets it
        /// to null.
        /// </summary>
        private object mMsg = string.Empty;
        public object Msg { 
            get{ return mMsg; }
            set{ mMsg = value; }
        }
        
        private AirDevice mDevice;
        public AirDevice Device 
        { 
            get{ return mDevice; }
            set{ mDevice = value; }
        }


        private AirMsgType mType;
        public AirMsgType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        private int mDeviceCount;
        public int DeviceCount
        {
            get { return mDeviceCount; }
            set { mDeviceCount = value; }
        }
        public AirEventArgs()
        {
            
        }
        
        public AirEventArgs(string callFrom)
        {
            CallFrom = callFrom;
        }
        
        public AirEventArgs(string callFrom, string itemKey)
        {
            CallFrom = callFrom;
            ItemKey = itemKey;
        }
        
        /// <summary>
        /// Sets only the error pair; Type keeps the enum default.
        /// </summary>
        public AirEventArgs(int errCode, string errMsg)
        {
            mErrorCode = errCode;
            mError = errMsg;
        }
        
        public AirEventArgs(AirMsgType t)
        {
            mType = t;
        }
        
        public AirEventArgs(AirMsgType t, object msg):this(t)
        {
            mMsg = msg;
        }
        
        public AirEventArgs(AirMsgType t, object msg, AirDevice dev):this(t, msg)
        {
            mDevice = dev;
        }
        
        public AirEventArgs(AirMsgType t, object msg, AirDevice dev, string errMsg):this(t, msg, dev)
        {
            mError = errMsg;
        }
        
        /// <summary>
        /// This hides object.ToString rather than overriding it, so it runs only when called
        /// through an AirEventArgs reference.
        /// </summary>
        public string ToString()
        {
            return this.Type.ToString();
        }
        /// <summary>
        /// Hides EventArgs.Empty and hands out a new instance on every read, so callers can change
        /// the result without affecting other callers.
        /// </summary>
        public static new AirEventArgs Empty
        {
            get { return new AirEventArgs(); }
        }
    }

    /// <summary>
    /// Air image args.
    /// </summary>
    public class AirImageArgs : EventArgs
	{
		public string ApkID { get; set; }
		public AppKit.NSImage Icon { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:GarroVik.AirImageArgs"/> class.
		/// </summary>
		/// <param name="apkid">Package name.</param>
		/// <param name="icon">Icon.</param>
		public AirImageArgs(string apkid, AppKit.NSImage icon)
		{
			this.ApkID = apkid;
			this.Icon = icon;
		}
    }

    /// <summary>
    /// Air mirror screenshot args.
    /// </summary>
    public class AirMirrorScreenshotArgs : EventArgs
    {
        /// <summary>
        /// A header value ends at the first comma or closing bracket after its key.
        /// </summary>
        private readonly char[] endIndicate = { ',', ']' };
    
        /// <summary>
        /// Gets or sets a value indicating whether this instance is first.
        /// </summary>
        /// <value><c>true</c> if this instance is first; otherwise, <c>false</c>.</value>
        public bool IsFirst { get; set; } = false;

        /// <summary>
        /// Gets or sets the image data.
        /// </summary>
        /// <value>The image data.</value>
        public NSData ImageData { get; set; } = null;

        /// <summary>
        /// Gets or sets the C GI mage.
        /// </summary>
        /// <value>The C GI mage.</value>
        public CoreGraphics.CGImage CGImage { get; set; } = null;

        /// <summary>
        /// Gets or sets the display rect.
        /// </summary>
        /// <value>The display rect.</value>
        public CoreGraphics.CGRect DisplayRect { get; set; }

        /// <summary>
        /// Gets or sets the real screen rect.
        /// </summary>
        /// <value>The real screen rect.</value>
        public CoreGraphics.CGRect RealScreenRect { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is from stream.
        /// </summary>
        /// <value><c>true</c> if this instance is from stream; otherwise, <c>false</c>.</value>
        public bool FromStream { get; set; } = false;

        /// <summary>
        /// Gets or sets the length of the data.
        /// </summary>
        /// <value>The length of the data.</value>
        public int DataLength { get; set; } = 0;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is lock screen.
        /// </summary>
        /// <value><c>true</c> if this instance is lock screen; otherwise, <c>false</c>.</value>
        public bool LockScreen { get; set; } = false;

        /// <summary>
        /// Gets or sets the frames.
        /// </summary>
        /// <value>The frames.</value>
        public long Frames { get; set; }

        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public ScreenRotationEnum Rotation { get; set; }

        /// <summary>
        /// Gets or sets the screen rotation.
        /// </summary>
        /// <value>The screen rotation.</value>
        public ScreenRotationEnum ScreenRotation { get; set; }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public int Scale { get; set; }

        /// <summary>
        /// Gets or sets the flag.
        /// </summary>
        /// <value>The flag.</value>
        public int Flag { get; set; }

        /// <summary>
        /// Gets or sets the message identifier.
        /// </summary>
        /// <value>The message identifier.</value>
        public int MsgId { get; set; }

        /// <summary>
        /// Gets or sets the current connect.
        /// </summary>
        /// <value>The current connect.</value>
        public int CurrentConnect { get; set; } = 0;

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public AirFeatureTypeEnum ImageMode { get; set; }

        /// <summary>
        /// Gets or sets the quality.
        /// </summary>
        /// <value>The quality.</value>
        public AirMirrorQualityEnum Quality { get; set; }

        /// <summary>
        /// Gets or sets the info.
        /// </summary>
        /// <value>The info.</value>
        public string Info { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has changed quality.
        /// </summary>
        /// <value><c>true</c> if this instance has changed quality; otherwise, <c>false</c>.</value>
        public bool HasChangedQuality { get; set; } = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GarroVik.AirMirrorScreenshotArgs"/> class.
        /// </summary>
        public AirMirrorScreenshotArgs()
        { }

        /// <summary>
        /// Releases all resource used by the <see cref="T:GarroVik.AirMirrorScreenshotArgs"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose"/> when you are finished using the <see cref="T:GarroVik.AirMirrorScreenshotArgs"/>. The
        /// <see cref="Dispose"/> method leaves the <see cref="T:GarroVik.AirMirrorScreenshotArgs"/> in an unusable state. After calling
        /// <see cref="Dispose"/>, you must release all references to the <see cref="T:GarroVik.AirMirrorScreenshotArgs"/> so the garbage
        /// collector can reclaim the memory that the <see cref="T:GarroVik.AirMirrorScreenshotArgs"/> was occupying.</remarks>
        public void Dispose()
        {
            // The pool drains autoreleased native objects made while the native handles are
            // released.
            using (var pool = new NSAutoreleasePool())
			{
                if (ImageData != null)
				{
                    ImageData.Dispose();
				}
				ImageData = null;

                if (CGImage != null)
				{
                    CGImage.Dispose();
				}
				CGImage = null;
			}
        }

        /// <summary>
        /// Finds the first occurrence of the key and parses the text up to the next ',' or ']';
        /// returns 0 if the key or terminator is missing or the value is empty. IndexOf matches a
        /// substring, so a key such as "w=" also matches inside "ow=" if that comes first.
        /// </summary>
        private int getIntValue(string headerString, string property)
        {
            int result = 0;

            int startIndex = headerString.IndexOf(property);
            if (startIndex != -1)
            {
                // The search starts at the key itself, so endIndex is compared against the index
                // just past the key to reject an empty value.
                int endIndex = headerString.IndexOfAny(this.endIndicate, startIndex);
                startIndex += property.Length;
                if (endIndex > startIndex)
                {
                    result = LocalizationExtensions.ToInt32(headerString.Substring(startIndex, endIndex - startIndex));
                }
            }

            return result;
        }

        /// <summary>
        /// Same lookup as getIntValue, but returns the raw text, or "" when nothing is found.
        /// </summary>
        private string getStringValue(string headerString, string property)
        {
            string result = "";

            int startIndex = headerString.IndexOf(property);
            if (startIndex != -1)
            {
                int endIndex = headerString.IndexOfAny(this.endIndicate, startIndex);
                startIndex += property.Length;
                if (endIndex > startIndex)
                {
                    result = headerString.Substring(startIndex, endIndex - startIndex);
                }
            }

            return result;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GarroVik.AirMirrorScreenshotArgs"/> class.
        /// </summary>
        /// <param name="data">Data.</param>
        public AirMirrorScreenshotArgs(AirFeatureTypeEnum mode, byte[] data)
        {
            // Any parse failure, such as an index past the end of the buffer, is logged and leaves
            // the fields parsed so far.
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    var index = 0;
                    // Non-camera frames carry a fixed 128-byte text header before the image bytes.
                    var PacketLen = 128;

                    //header
                    byte head = data[0];
                    // A leading 16 or 32 is a one-byte type tag that is skipped; any other first
                    // byte is treated as part of the header.
                    if (head == 16)
                    {
                        index = 1;
                        ImageMode = AirFeatureTypeEnum.VirtualDisplay;
                    }
                    else if (head == 32)
                    {
                        index = 1;
                        ImageMode = AirFeatureTypeEnum.Camera;
                    }
                    else
                    {
                        ImageMode = AirFeatureTypeEnum.AirMirror;
                    }

                    // The mode argument, not the tag byte, decides whether a text header exists;
                    // camera data is all image after the tag.
                    if (mode == AirFeatureTypeEnum.Camera)
                    {
                        // Example: a 5001-byte camera packet with tag 32 gives DataLength 5000,
                        // which starts at offset 1.
                        DataLength = data.Length - index;
                        PacketLen = 0;
                    }
                    else
                    {
                        //header info: 
                        var Packet = (data.Length >= PacketLen) ? System.Text.Encoding.UTF8.GetString(data, index, PacketLen) : "";
                        // Packets shorter than 128 bytes yield an empty header, so DataLength
                        // stays 0 and no image is copied.
                        if (Packet.Length > 0)
                        {
                            var oldW = getIntValue(Packet, "ow=");
                            var oldH = getIntValue(Packet, "oh=");

                            var x = getIntValue(Packet, "x=");
                            var y = getIntValue(Packet, "y=");

                            //origin screen width
                            var w = getIntValue(Packet, "w=");

                            //origin screen height
                            var h = getIntValue(Packet, "h=");

                            DisplayRect = new CoreGraphics.CGRect(x, y, w, h);
                            // An ow or oh of 0 falls back to the display width or height; example
                            // ow=0, w=720 gives a real width of 720.
                            RealScreenRect = new CoreGraphics.CGRect(0, 0, oldW == 0 ? w : oldW, oldH == 0 ? h : oldH);

                            MsgId = getIntValue(Packet, "msgid=");
                            IsFirst = MsgId == 1;

                            //image data length
                            DataLength = getIntValue(Packet, "len=");

                            //image data rotation
                            ScreenRotation = (ScreenRotationEnum)getIntValue(Packet, "rotation=");

                            //displayed Image rotation
                            Rotation = (ScreenRotationEnum)getIntValue(Packet, "rotation=");

                            //image quality
                            Quality = (AirMirrorQualityEnum)getIntValue(Packet, "q=");

                            Scale = getIntValue(Packet, "scale=");

                            Flag = getIntValue(Packet, "flag=");

                            // A header with no size is marked with MsgId 99 unless it is message
                            // 11.
                            if (w == 0 && h == 0 && MsgId != 11)
                            {
                                MsgId = 99;
                            }
                        }

                    }

                    //image data
                    if (DataLength > 0)
                    {
                        var imageData = new byte[DataLength];
                        // The image starts after the tag byte and the 128-byte header; example
                        // with tag: offset 1 + 128 = 129. Throws if len exceeds the remaining
                        // bytes.
                        Array.Copy(data, index + PacketLen, imageData, 0, DataLength);

                        ImageData = NSData.FromArray(imageData);
                        // The temporary managed copy is zeroed once NSData has been built from it.
                        Array.Clear(imageData, 0, imageData.Length);
                        imageData = null;
                    }
                }

                // Only the first frame is logged, so the log is not flooded by a stream of frames.
                if (MsgId == 1)
                {
                    Log.Debug("Mode: {6}, MsgId: {0}, Rect: {1}, Length: {2}, Rotation: {3}, Scale: {4}, Flag: {5}, Quality: {7}", MsgId, DisplayRect, DataLength, Rotation, Scale, Flag, mode, Quality);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirrorScreenshotArgs");
            }
        }
    }

    public class CloseVncSocketArgs : EventArgs
    {
        public bool IsTimeout { get; set; }
        public int ErrorCode { get; set; }
        public CloseVncSocketArgs(bool isTimeout, int errorCode)
        {
            this.IsTimeout = isTimeout;
            this.ErrorCode = errorCode;
        }
    }

    public class AirScreenshotArgs : EventArgs
    {
        public bool SocketError{ get; set; }

        //list of screenshot
        private List<VncScreenshot> mScreenshot = new List<VncScreenshot>();
        /// <summary>
        /// The setter can replace the list with null.
        /// </summary>
        public List<VncScreenshot> Screenshots
        {
            get { return this.mScreenshot; }
            set { this.mScreenshot = value; }
        }

        private AirDevice mDevice;
        public AirDevice Device
        {
            get { return mDevice; }
            set { mDevice = value; }
        }

        private bool mLockScreen;
        public bool LockScreen
        {
            get { return mLockScreen; }
            set { mLockScreen = value; }
        }

        public ScreenRotationEnum Rotation { get; set; } = ScreenRotationEnum.ROTATION_0;
        
        /// <summary>
        /// 需要打开输入法
        /// </summary>
        private bool mShowIme;
        public bool ShowIme
        {
            get { return mShowIme; }
            set { mShowIme = value; }
        }

        private string mShowText = string.Empty;

        public string ShowText
        {
            get { return mShowText; }
            set { mShowText = value; }
        }

        /// <summary>
        /// 需要关闭输入法
        /// </summary>
        private bool mHideIme;
        public bool HideIme
        {
            get { return mHideIme; }
            set { mHideIme = value; }
        }

        public AirScreenshotArgs()
        {

        }
        
        public AirScreenshotArgs(bool socketError)
        {
            SocketError = socketError;
        }
    }

    /// <summary>
    /// Holds an update offer as received; none of the values is checked here.
    /// </summary>
    public class AirSoftUpdateArgs : EventArgs
    {
        public string CurrentVersion { get; set; }
        public string NewVersion { get; set; }
        public string FileUrl { get; set; }
        public string UpdateLogUrl { get; set; }
        public string NavigateUrl { get; set; }
        public string HashCode { get; set; }
        public int InnerVersion { get; set; }
        public bool CanIgnore { get; set; }
        public bool IsForce { get; set; }
        
        public AirSoftUpdateArgs()
        {

        }
    }
}
