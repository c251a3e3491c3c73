/*
 * Event argument types that pass device, message, screenshot, status and update details to event
 * handlers. AirEventArgs has a chain of constructors: each overload taking a message type calls
 * the next shorter one and adds one field, ending with an error message. Its error-code and
 * caller-name constructors stand apart and leave Type at its enum default. Unset fields keep empty
 * strings, a null device and false flags.
 */
using System;
using System.Collections.Generic;
using GarroVik;

namespace quameVik.Android
{
    /// <summary>
    /// General Events
    /// </summary>
    public class AirEventArgs : EventArgs
    {
        private int mErrorCode = 0;
        private string mError = string.Empty;
        private AirDevice mDevice = null;
        private AirMsgType mType;
        /// <summary>
        /// Defaults to an empty string rather than null, so Msg is non-null unless a null message
        /// is passed explicitly.
        /// </summary>
        private object mMsg = String.Empty;
        public string CallFrom { get; set; }

        public AirEventArgs(string callFrom)
        {
            this.CallFrom = callFrom;
        }
        /// <summary>
        /// Sets only the error code and text; Type, Device and Msg keep their defaults.
        /// </summary>
        public AirEventArgs(int errCode, string errMsg)
        {
            this.mErrorCode = errCode;
            this.mError = errMsg;
        }

        public AirEventArgs(AirMsgType t)
        {
            this.mType = t;
        }

        public AirEventArgs(AirMsgType t, object msg)
            : this(t)
        {
            this.mMsg = msg;
        }

        public AirEventArgs(AirMsgType t, object msg, AirDevice dev)
            : this(t, msg)
        {
            this.mDevice = dev;
        }

        /// <summary>
        /// Fills the type, message and device through the chained constructors, then sets the error
        /// text.
        /// </summary>
        public AirEventArgs(AirMsgType t, object msg, AirDevice dev, string errMsg)
            : this(t, msg, dev)
        {
            this.mError = errMsg;
        }

        public AirDevice Device
        {
            get { return mDevice; }
            set { mDevice = value; }
        }

        public AirMsgType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        public object Msg
        {
            get { return this.mMsg; }
        }
    }

    /// <summary>
    /// Used for device screen
    /// </summary>
    public class AirScreenshotArgs : EventArgs
    {

        private AirDevice mDevice = null;
        /// <summary>
        /// Created with the instance and exposed without a setter, so handlers add screenshots to
        /// this same list, which is never null.
        /// </summary>
        private List<VncScreenshot> mScreenshot = new List<VncScreenshot>();
        private bool mLockScreen = false;
        private bool mSocketError = false;
        /// <summary>
        /// The rotation is kept as a string, and "0" is the starting value.
        /// </summary>
        private string mRotateAngle = "0";
        private bool mShowIme = false;
        private string mShowText = string.Empty;
        private bool mHideIme = false;

        public AirScreenshotArgs()
        {
        }

        public AirDevice Device
        {
            get { return mDevice; }
            set { mDevice = value; }
        }

        public bool LockScreen
        {
            get { return mLockScreen; }
            set { mLockScreen = value; }
        }

        public List<VncScreenshot> Screenshots
        {
            get { return this.mScreenshot; }
        }
        /// <summary>
        /// Exposes only a getter, so it stays false unless the field is changed within this class.
        /// </summary>
        public bool SocketError
        {
            get { return mSocketError; }
        }
        public string RotateAngle
        {
            get { return mRotateAngle; }
            set { mRotateAngle = value; }
        }
        public bool ShowIme
        {
            get { return mShowIme; }
            set { mShowIme = value; }
        }
        public string ShowText
        {
            set { mShowText = value; }
        }
        public bool HideIme
        {
            get { return mHideIme; }
            set { mHideIme = value; }
        }
    }

    public class AirDeviceIconArgs : EventArgs
    {
        private AirDevice mDevice = null;
        public AirDeviceIconArgs(AirDevice dev, string imgfile)
        {
            mDevice = dev;
            DeviceImageFile = imgfile;
        }
        public string DeviceImageFile { get; set; }
    }

    /// <summary>
    /// Used for change Device Status
    /// </summary>
    public class AirDeviceStatusArgs : EventArgs
    {
        AirDevice mDevice = null;
        AirDeviceStatus mstatus;

        /// <summary>
        /// Set by the property-name constructor or afterwards; the status constructor leaves it
        /// null.
        /// </summary>
        public string PropertyName { get; set; }

        public AirDevice Device { get { return mDevice; } }

        public AirDeviceStatusArgs(AirDevice dev, AirDeviceStatus status)
        {
            mDevice = dev;
            mstatus = status;
        }

        public AirDeviceStatusArgs(AirDevice dev, string propName)
        {
            mDevice = dev;
            PropertyName = propName;
        }
    }

    public class AirCheckUpdateArgs : EventArgs
    {
        private string updateVer;

        public AirCheckUpdateArgs()
        {
        }

        public string CurrentVersion { get; set; }

        public string NewVersion
        {
            set { updateVer = value; }
        }

        public string FileUrl { get; set; }

        public string UpdateLogUrl { get; set; }

    }
}
