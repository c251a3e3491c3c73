/*
 * Carries the details of one file event for a device. Fields start as empty strings,
 * TaskState.All, an empty failure list and IsSend = true. Only FilePath can be read back, while
 * the message type, status and send flag have setters only.
 */
using System;
using System.Collections.Generic;
using GarroVik;
using System.Windows.Forms;

namespace quameVik.Android
{
    public class AirFileArgs : EventArgs
    {
        #region Member Variables
        private AirDevice mDevice;
        private AirFileMsg mMsgType;
        private string mID = string.Empty;
        private TaskState mStatus = TaskState.All;
        /// <summary>
        /// Created up front, so the list is empty rather than null when nothing has failed.
        /// </summary>
        private List<String> mFailList = new List<string>();
        private string mFilePath = string.Empty;
        private string mName = string.Empty;
        private bool mIsSend = true;
        #endregion

        #region Proterites
        public AirFileMsg MsgType
        {
            set { mMsgType = value; }
        }

        public TaskState Status
        {
            set { mStatus = value; }
        }

        public String FilePath
        {
            get { return mFilePath; }
            set { mFilePath = value; }
        }

        public bool IsSend
        {
            set { mIsSend = value; }
        }
        #endregion

        /// <summary>
        /// Only the device is required; all other values are assigned through the property setters.
        /// </summary>
        public AirFileArgs(AirDevice dev)
        {
            mDevice = dev;
        }
    }
}
