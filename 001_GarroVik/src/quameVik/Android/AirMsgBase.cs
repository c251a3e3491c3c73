/*
 * Base for messages tied to one device: the device is fixed at construction and has only a getter,
 * while the sender and type strings default to "-1" until set.
 */
namespace quameVik.Android
{
    public class AirMsgBase
    {
        private AirDevice mDevice;
        private string mFrom = "-1";
        private string mPType = "-1";

        public AirMsgBase(AirDevice dev)
        {
            mDevice = dev;
        }

        public string From
        {
            set { mFrom = value; }
            get { return mFrom; }
        }

        public AirDevice Device
        {
            get
            {
                return mDevice;
            }
        }

        public string PType
        {
            set { mPType = value; }
            get { return mPType; }
        }
    }
}
