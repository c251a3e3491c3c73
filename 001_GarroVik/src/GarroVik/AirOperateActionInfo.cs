/*
 * Holds one usage-event record as strings. TDConnector fills it in getOperateActionInfo and copies
 * its properties into JSON keys in getJsonObject. A field that is never set keeps its default of
 * "0" and goes out as is.
 */
using SeldeVia;

namespace GarroVik
{
    public class AirOperateActionInfo
    {
        public AirOperateActionInfo() { }

        #region 参数

        /// <summary>
        /// value starts empty rather than "0"; getOperateActionInfo replaces an empty value with
        /// "-1" before storing it.
        /// </summary>
        private string _value = "";
        private string _fromtype = "0";
        private string _deviceid = "0";
        private string _sourceModel = "0";
        private string _model = "0";
        private string _dataType = "0";
        private string _operateTime = "0";
        private string _phoneNumber = "0";
        private string _serialnumber = "0";
        private string _modelIndex = "0";
        private string _searchKey = "0";
        private string _businessId = "0";
        private string _userId = "0";
        /// <summary>
        /// Left unset here; it is filled only by the version getter.
        /// </summary>
        private string _version;
        private string _succeed = "0";
        private string _errormessage = "0";
        private string _pcDeviceId = "0";

        #endregion

        #region 属性

        public string value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string fromtype
        {
            get { return _fromtype; }
            set { _fromtype = value; }
        }

        /// <summary>
        /// TDConnector always sets this to "0"; the phone's device id goes into SerialNumber
        /// instead.
        /// </summary>
        public string deviceid
        {
            get { return _deviceid; }
            set { _deviceid = value; }
        }

        public string sourceModel
        {
            get { return _sourceModel; }
            set { _sourceModel = value; }
        }

        public string model
        {
            get { return _model; }
            set { _model = value; }
        }

        public string dataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        public string operateTime
        {
            get { return _operateTime; }
            set { _operateTime = value; }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }

        /// <summary>
        /// Holds the phone's device id when a device is given, or "0" when the device is null.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialnumber; }
            set { _serialnumber = value; }
        }

        public string modelIndex
        {
            get { return _modelIndex; }
            set { _modelIndex = value; }
        }

        public string searchKey
        {
            get { return _searchKey; }
            set { _searchKey = value; }
        }

        public string businessId
        {
            get { return _businessId; }
            set { _businessId = value; }
        }

        public string userId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// Read-only: until _version holds a non-empty value, each read asks Common.GetSoftVersion
        /// and caches the result, so later reads reuse it without calling it again.
        /// </summary>
        public string version
        {
            get
            {
                if (!_version.IsEmpty()) { return _version; }
                _version = Common.GetSoftVersion();
                return _version;
            }
        }

        public string succeed
        {
            get { return _succeed; }
            set { _succeed = value; }
        }

        public string errormessage
        {
            get { return _errormessage; }
            set { _errormessage = value; }
        }

        /// <summary>
        /// Keeps "0" unless the socket session is valid when TDConnector builds the record.
        /// </summary>
        public string pcDeviceId
        {
            get { return _pcDeviceId; }
            set { _pcDeviceId = value; }
        }

        #endregion

    }
}
