/*
 * Data holders passed between the Air components: a stream-server node with its addresses and
 * credentials, results of VDS and camera calls, a VNC socket endpoint, and several EventArgs types
 * that carry a device together with a status, icon, image or message. The VNC member parses its
 * Url into IP and Port whenever the Url is assigned, and Init clears all three when the feature
 * mode changes. The event-argument classes have chained constructors, so each overload fills only
 * the fields it is given and leaves the rest at their defaults.
 */
using System;

namespace GarroVik
{
    public class AirStreamServerNode
    {
        public string Uri { get; set; }

        public string[] Uris { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Client { get; set; }

        public Newtonsoft.Json.Linq.JObject Data { get; set; }

        public AirFeatureTypeEnum Featuretype { get; set; }

        public bool State { get; set; }

        /// <summary>
        /// Only State and Featuretype are set here; the address, credential and Data properties
        /// stay null until callers assign them.
        /// </summary>
        public AirStreamServerNode(bool state, AirFeatureTypeEnum featuretyp)
        {
            this.State       = state;
            this.Featuretype = featuretyp;
        }

        public string ToString()
        {
            string a = "";
            // Uris is never set by the constructor, so an unassigned Uris yields an empty string.
            foreach(string r in Uris ?? new string[0]) {
                // Entries are joined with no separator, so Uris {"a", "b"} gives "ab".
                a += r;
            }

            return a;
        }
    }

    public class ExecuteVDSResult
    {
        public VDSResultEnum Code {get;set;}

        public string MqttKey {get;set;}

        /// <summary>
        /// Starts as Unknow with an empty key rather than null, so callers can read MqttKey before
        /// a result arrives.
        /// </summary>
        public ExecuteVDSResult()
        {
            this.Code    = VDSResultEnum.Unknow;
            this.MqttKey = "";
        }
    }

    public class ExecuteCameraResult
    {
        public CameraResultEnum Code {get;set;}

        public int CameraCount {get;set;}

        public int Orientation {get;set;}

        public int CameraId {get;set;}

        public bool? IsSupport {get;set;}

        public bool? HasPermission {get;set;}

        public bool? SupportFlash {get;set;}

        public bool? HasRemoteAccess {get;set;}

        public string MqttKey {get;set;}

        /// <summary>
        /// Orientation starts at -99 here; CameraId and CameraCount start at 0, and IsSupport at
        /// false rather than null.
        /// </summary>
        public ExecuteCameraResult()
        {
            this.Code      = CameraResultEnum.Unknow;
            this.CameraId  = 0;
            this.Orientation = -99;
            this.CameraCount = 0;

            this.IsSupport   = false;
            this.MqttKey     = "";
        }

        /// <summary>
        /// Sets only Code, so the other members keep type defaults that differ from the
        /// parameterless constructor: Orientation is 0, MqttKey is null, and IsSupport is null.
        /// </summary>
        public ExecuteCameraResult(CameraResultEnum defaultCode)
        {
            this.Code = defaultCode;
        }

        public override string ToString()
        {
            // Arguments fill the localized format in this order: Code, CameraId, Orientation,
            // CameraCount.
            return string.Format(AirLocalize.Common_PU430778, this.Code, this.CameraId, this.Orientation, this.CameraCount);
        }
    }

    public class VncSocketMember
    {
        private AirFeatureTypeEnum featureType;

        private string url;

        public string IP {get;private set;}

        public int Port {get;private set;}

        /// <summary>
        /// Assigning Url also updates IP and Port, so the three stay in step without a separate
        /// parse call.
        /// </summary>
        public string Url
        {
            get
            {
                return this.url;
            } set
            {
                this.url = value;
                if(value.IsNotEmpty()) {
                    // After the two TrimStart extension calls, the text is split on ':'.
                    string[] sArr = value.TrimStart("ws://").TrimStart(":3388").Split(':');
                    // Only an exact two-part split updates IP and Port, with Port converted by
                    // ToInt32. Any other count, or an empty value, keeps the previous IP and Port.
                    if(sArr != null && sArr.Length == 2) {
                        this.IP   = sArr[0];
                        this.Port = sArr[1].ToInt32();
                    }
                }
            }
        }

        public bool IsEmpty()
        {
            return this.Url.IsEmpty();
        }

        public void SetEmpty()
        {
            // IP and Port are cleared explicitly because an empty Url skips parsing in the setter
            // and would leave the old endpoint in place.
            this.Url  = "";
            this.IP   = "";
            this.Port = 0;
        }

        public void Init(AirFeatureTypeEnum mode)
        {
            // A repeated call with the current mode keeps the endpoint. Only a change of mode
            // wipes it before the new mode is stored.
            if(this.featureType != mode) {
                this.SetEmpty();
                this.featureType = mode;
            }
        }

        public VncSocketMember()
        {
            // The initial mode is AirMirror, so Init(AirMirror) on a new instance changes nothing.
            // Port is left at its default of 0.
            this.featureType = AirFeatureTypeEnum.AirMirror;
            this.IP      = "";
            this.Url     = "";
        }
    }

    public class AirDeviceStatusArgs : EventArgs
    {
        /// <summary>
        /// Only this overload sets Status. The property-name overloads below leave Status at its
        /// default and set PropertyName instead. No constructor sets MsgType.
        /// </summary>
        public AirDeviceStatusArgs(AirDevice dev, AirDeviceStatus status)
        {
            this.Device = dev;
            this.Status = status;
        }

        public AirDeviceStatusArgs(AirDevice dev, string propName)
        {
            this.Device = dev;
            this.PropertyName = propName;
        }

        public AirDeviceStatusArgs(AirDevice dev, string propName, bool isForTipCount) : this(dev, propName)
        {
            this.IsForTipCount = isForTipCount;
        }

        public AirDeviceStatusArgs(AirDevice dev, string propName, int value) : this(dev, propName)
        {
            this.Value = value;
        }

        public string PropertyName {get;set;}

        public AirMsgType MsgType {get;set;}

        public int Value {get;set;}

        public bool IsForTipCount {get;set;}

        public AirDevice Device {get;set;}

        public AirDeviceStatus Status {get;set;}
    }

    public class AirDeviceIconArgs : EventArgs
    {
        public AirDevice Device {get;set;}

        public AppKit.NSImage Icon {get;set;}

        /// <summary>
        /// Each overload fills either Icon or DeviceImageFile, so the other one stays null.
        /// </summary>
        public AirDeviceIconArgs(AirDevice dev, AppKit.NSImage icon)
        {
            this.Device = dev;
            this.Icon   = icon;
        }

        public AirDeviceIconArgs(AirDevice dev, string imgfile)
        {
            this.Device = dev;
            this.DeviceImageFile = imgfile;
        }

        public string DeviceImageFile {get;set;}
    }

    public class AirEventArgs : EventArgs
    {
        public AirEventArgs()
        {
            this.Error = string.Empty;
            this.Msg   = string.Empty;
        }

        public AirEventArgs(string callFrom)
        {
            this.Error   = string.Empty;
            this.Msg     = string.Empty;
            this.CallFrom = callFrom;
        }

        public AirEventArgs(string callFrom, string itemKey)
        {
            this.Error   = string.Empty;
            this.Msg     = string.Empty;
            this.CallFrom = callFrom;
            this.ItemKey  = itemKey;
        }

        /// <summary>
        /// Error is first reset to empty and then overwritten, so it ends up holding errMsg. Type
        /// stays at the enum default.
        /// </summary>
        public AirEventArgs(int errCode, string errMsg)
        {
            this.Error   = string.Empty;
            this.Msg     = string.Empty;
            this.ErrorCode = errCode;
            this.Error     = errMsg;
        }

        public AirEventArgs(AirMsgType t)
        {
            this.Error = string.Empty;
            this.Msg   = string.Empty;
            this.Type  = t;
        }

        /// <summary>
        /// The overloads chain, so each longer one adds a single field to what the shorter one
        /// sets: message, then device, then error text.
        /// </summary>
        public AirEventArgs(AirMsgType t, object msg) : this(t)
        {
            this.Msg = msg;
        }

        public AirEventArgs(AirMsgType t, object msg, AirDevice dev) : this(t, msg)
        {
            this.Device = dev;
        }

        public AirEventArgs(AirMsgType t, object msg, AirDevice dev, string errMsg) : this(t, msg, dev)
        {
            this.Error = errMsg;
        }

        public string CallFrom {get;set;}

        public string ItemKey {get;set;}

        public object Value {get;set;}

        public int ErrorCode {get;set;}

        public string Error {get;set;}

        public object Msg {get;set;}

        /// <summary>
        /// Each read builds a new instance, so changing the returned object never affects later
        /// reads of Empty.
        /// </summary>
        public static AirEventArgs Empty
        {
            get
            {
                return new AirEventArgs();
            }
        }

        public AirDevice Device {get;set;}

        public AirMsgType Type {get;set;}

        public int DeviceCount {get;set;}

        public string ToString()
        {
            return this.Type.ToString();
        }
    }

    public class AirImageArgs : EventArgs
    {
        public string ApkID {get;set;}

        public AppKit.NSImage Icon {get;set;}

        public AirImageArgs(string apkid, AppKit.NSImage icon)
        {
            this.ApkID = apkid;
            this.Icon  = icon;
        }
    }
}
