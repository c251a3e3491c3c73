/*
 * Keeps a lazily created singleton that holds the signed-in user, one WebSocket per device and the
 * tables that match each request to its reply. Tip-count and device-count properties sum values
 * over mUser.Devices. Send stamps each command with the next pid, under a lock, and records it as
 * the device's MsgID. RecvResponse drops any reply whose pid differs from that MsgID. A reply
 * carrying a new 7bb token releases the device's connect waiter; other replies are stored in
 * mRemoteMessages and release the waiter keyed by device ID plus pid. GetUploadData asks for a
 * cloud upload configuration and fills a multipart request for the cloud type it names.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Timers;
using System.Text;
using AppKit;
using ObjCRuntime;
using Foundation;
using WebSocket4Net;
using System.Web;
using System.Collections.Specialized;
using Newtonsoft.Json.Linq;

using quameVik.CoreFoundation;
using GarroVik;
using System.Linq;

namespace quameVik.Android
{
    public partial class AirSocket
    {
        #region Field
        /// <summary>
        /// Signed-in user whose Devices dictionary feeds every count property; it may be null, so
        /// each reader checks it before use.
        /// </summary>
        AirUser mUser;
        Thread mThreadLogin, mThreadRegister, mThreadRefreshDevices;
        WebSocket mRemoteSocket;
        AirTcpClient mTcpSocket;

        string mAcct = string.Empty, mPwd = string.Empty;
        bool mUseTCP = true;

        string mDeviceID = string.Empty;
        string mSessionToken = string.Empty;
        Dictionary<string, NSImage> mDicPhoto = new Dictionary<string, NSImage>();
        Dictionary<string, NSData> mDicPhotoData = new Dictionary<string, NSData>();
        List<string> mlstHistoryMsg = new List<string>();
        AirPushConfig mConfig;
        /// <summary>
        /// Reply waiters keyed by DeviceID concatenated with the pid string, for example device
        /// "A1" with pid "17" gives key "A117"; RecvResponse stores the reply and then calls Set on
        /// the matching event.
        /// </summary>
        Dictionary<string, ManualResetEvent> mTimeoutControllers = new Dictionary<string, ManualResetEvent>();
        /// <summary>
        /// Connect waiters keyed by DeviceID alone; RecvResponse calls Set on one when a changed
        /// 7bb token arrives for that device.
        /// </summary>
        Dictionary<string, ManualResetEvent> mConnectTimeoutControllers = new Dictionary<string, ManualResetEvent>();
        /// <summary>
        /// Reply payloads under the same DeviceID+pid keys as mTimeoutControllers; each value is
        /// the raw "data" string from the reply body.
        /// </summary>
        Dictionary<string, string> mRemoteMessages = new Dictionary<string, string>();
        bool mIsHeartBeatSuccess = false;
        bool mHasShowNoNotificationGuide = false;
        /// <summary>
        /// Listen timer; the constructor sets a 10 000 ms interval and attaches the Elapsed handler
        /// but does not start it.
        /// </summary>
        System.Timers.Timer tmrListenTimer = new System.Timers.Timer();
        /// <summary>
        /// Serialises pid allocation and socket sends so two threads never get the same pid.
        /// </summary>
        object mSendLocker = new object();
        int mCurrentRetryCount = 0;
        /// <summary>
        /// WAN WebSocket per DeviceID; Send indexes it directly, so a device with no entry throws
        /// inside Send's try and the command is only logged.
        /// </summary>
        Dictionary<string, WebSocket> mDictWebSocketWAN = new Dictionary<string, WebSocket>();
        Dictionary<string, WebSocket> mDictWebSocketBinary = new Dictionary<string, WebSocket>();
        /// <summary>
        /// Wakeup thread per DeviceID; RecvResponse aborts it once a new 7bb token arrives.
        /// </summary>
        Dictionary<string, Thread> mDictThreadWakeup = new Dictionary<string, Thread>();
        NSObject _objInvoker = new NSObject();
        /// <summary>
        /// Lock that lets only one GetBitDataAddress lookup run at a time across all devices.
        /// </summary>
        object mLockBitDataAddress = new object();
        Dictionary<string, Socket> mDictVncSocket = new Dictionary<string, Socket>();
        string mVncWANIp = string.Empty;
        int mVncWANPort;
        HeartBeatMgr _HeartBeatMgr;
        DevicePushPingMgr mPushPingMgr;
        AirPushConnectState mPushConnectState;
        ManualResetEvent mPushConnectionControl;
        object mRestartListenLocker = new object();
        #endregion Field

        #region Delegate
        /// <summary>
        /// Backing delegate for SMSCallBack; it is null while nobody is subscribed.
        /// </summary>
        Action<AirMsgType, AirSMS> mSMSCallBack;
        #endregion
        #region Events
        public event EventHandler<AirEventArgs> CallBack;

        public event EventHandler DownloadCallBack;

        public event EventHandler TextCallback;

        public event EventHandler<AirScreenshotArgs> CloseVncSocketCallBack;

        public event EventHandler<AirScreenshotArgs> ScreenshotCallBack;

        /// <summary>
        /// Custom accessors combine handlers into mSMSCallBack, so the class invokes that field
        /// directly and not the event.
        /// </summary>
        public event Action<AirMsgType, AirSMS> SMSCallBack
        {
            add
            {
                mSMSCallBack = (Action<AirMsgType, AirSMS>)Delegate.Combine(mSMSCallBack, value);
            }
            remove
            {
                mSMSCallBack = (Action<AirMsgType, AirSMS>)Delegate.Remove(mSMSCallBack, value);
            }
        }
        #endregion
        #region Property
        
        public string SessionToken
        {
            get
            {
                return mSessionToken;
            }
        }
        /// <summary>
        /// Creates the instance on first access under mInstanceLocker; if the constructor throws,
        /// the error is logged, null is returned, and the next access tries again.
        /// </summary>
        public static AirSocket Instance
        {
            get
            {
                lock (mInstanceLocker)
                {
                    if (mInstance == null)
                    {
                        try
                        {
                            mInstance = new AirSocket();
                        }
                        catch (Exception e)
                        {
                            Common.LogException(e.ToString(),"AirSocket.Instance");
                        }
                    }
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Private constructor so instances come only through Instance; it sets up the listen timer
        /// without starting it.
        /// </summary>
        AirSocket()
        {
            tmrListenTimer.Interval = 10000;
            tmrListenTimer.Elapsed += new ElapsedEventHandler(tmrListenTimer_Elapsed);
        }

        public string DeviceID
        {
            get
            {
                return mDeviceID;
            }
        }

        /// <summary>
        /// Adds the four per-device counters over all devices; for example, devices with (1,0,2,0)
        /// and (3,1,0,0) give 7. If enumeration throws, the error is logged and the sum reached so
        /// far is returned.
        /// </summary>
        public int TipCount
        {
            get
            {
                int count = 0;
                try
                {
                    if (mUser != null && mUser.Devices.Count > 0)
                    {
                        foreach (var item in mUser.Devices.Values)
                        {
                            count += item.TipCountOfNotify + item.TipCountOfFileTransfer + item.TipCountOfCall + item.TipCountOfSMS;
                        }
                    }
                }
                catch (Exception e)
                {
                    Common.LogException(e.StackTrace,"AirSocket.TipCount");
                }
                return count;
            }
        }

        /// <summary>
        /// Sums only the notification counter; this getter has no try/catch, so an exception raised
        /// while enumerating reaches the caller.
        /// </summary>
        public int TipCountOfNotify
        {
            get
            {
                int count = 0;
                if (mUser != null && mUser.Devices.Count > 0)
                {
                    foreach (var item in mUser.Devices.Values)
                    {
                        count += item.TipCountOfNotify;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Same summing pattern as TipCountOfNotify, over the call counter.
        /// </summary>
        public int TipCountOfCall
        {
            get
            {
                int count = 0;
                if (mUser != null && mUser.Devices.Count > 0)
                {
                    foreach (var item in mUser.Devices.Values)
                    {
                        count += item.TipCountOfCall;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// Same summing pattern, over the SMS counter.
        /// </summary>
        public int TipCountOfSMS
        {
            get
            {
                int count = 0;
                if (mUser != null && mUser.Devices.Count > 0)
                {
                    foreach (var item in mUser.Devices.Values)
                    {
                        count += item.TipCountOfSMS;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// Same summing pattern, over the file-transfer counter.
        /// </summary>
        public int TipCountOfFileTransfer
        {
            get
            {
                int count = 0;
                if (mUser != null && mUser.Devices.Count > 0)
                {
                    foreach (var item in mUser.Devices.Values)
                    {
                        count += item.TipCountOfFileTransfer;
                    }
                }
                return count;
            }
        }

        public AirUser User
        {
            get
            {
                return mUser;
            }
        }

        /// <summary>
        /// Replaces the user's device dictionary. Handlers are detached from the old devices before
        /// being attached to the new ones, so a device object present in both ends up subscribed
        /// once. The setter does nothing when mUser is null.
        /// </summary>
        Dictionary<string, AirDevice> UserDevices
        {
            set
            {
                if (mUser != null)
                {
                    if (mUser.Devices != null)
                    {
                        foreach (var item in mUser.Devices.Values)
                        {
                            item.DeviceStatusChangesCallBack -= DeviceStatusChangesCallBack;
                            item.TipCountChangesCallBack -= TipCountChangesCallBack;
                        }
                    }
                    if (value != null)
                    {
                        foreach (var item in value.Values)
                        {
                            item.DeviceStatusChangesCallBack += DeviceStatusChangesCallBack;
                            item.TipCountChangesCallBack += TipCountChangesCallBack;
                            // The old dictionary is still in place here, so only devices absent
                            // from it get a background status check; that is why the assignment to
                            // mUser.Devices comes last. If the old dictionary is null, no checks
                            // start.
                            if (mUser.Devices != null && !mUser.Devices.ContainsKey(item.DeviceID))
                            {
                                // The foreach variable is fresh on each iteration, so each thread
                                // checks its own device.
                                Thread thrd = new Thread(() => { this.CheckOneDeviceStatus(item); });
                                thrd.IsBackground = true;
                                thrd.Start();
                            }
                        }
                    }
                    mUser.Devices = value;
                }
            }
        }

        /// <summary>
        /// Returns 0 when there is no user or no device dictionary.
        /// </summary>
        public int DeviceCount
        {
            get
            {
                int count = 0;
                if (mUser != null)
                {
                    if (mUser.Devices != null)
                    {
                        count = mUser.Devices.Count;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// True only while the push connection state is Connected.
        /// </summary>
        public bool IsPushConnected
        {
            get
            {
                return mPushConnectState == AirPushConnectState.Connected;
            }
        }
        #endregion

        #region Pirvate Method
        /// <summary>
        /// Builds a key from a new 32-hex-character GUID followed by the hash of GUID + DeviceID +
        /// device LogicKey, so every call yields a different key that the hash ties to this device.
        /// </summary>
        private string GetLogicKey(AirDevice dev)
        {
            string guid = Guid.NewGuid().ToString("N");
            string hashStr = Common.GetHashString(guid + dev.DeviceID + dev.LogicKey);
            string logicKey = guid + hashStr;
            return logicKey;
        }
        /// <summary>
        /// Sends an HTTP GET to the device's ping endpoint at ipAddress:port. It returns true only
        /// when the reply parses as a JSON object containing "port"; an empty reply, a non-object
        /// reply or any exception gives false.
        /// </summary>
        private bool SendPing(string ipAddress, string port)
        {
            bool ret = false;
            try
            {
                string strUrl = "http://{0}:{1}/sdctl/comm/ping/";
                string strResult = WebHelper.GetString(string.Format(strUrl,ipAddress,port));
                if (String.IsNullOrEmpty(strResult))
                {
                    return ret;
                }
                var json = JsonParser.ParseJson(strResult) as quameVik.CoreFoundation.JsonObject;
                if (json != null && json.ContainsKey("port"))
                {
                    ret = true;
                }
            }
            catch (Exception e)
            {
                Common.LogException(e.ToString(), "AirSocket.SendPing");
            }
            return ret;
        }

        /// <summary>
        /// Fetches a device's LBS bit data once; it returns early when the data is already set, so
        /// repeat calls are cheap.
        /// </summary>
        private void GetBitDataAddress(AirDevice dev)
        {
            lock (this.mLockBitDataAddress)
            {
                try
                {
                    if (dev.LBSBitData != null)
                    {
                        return;
                    }
                    // Up to three attempts, each failure followed by a 300 ms sleep. Three
                    // failures run the counter 1, 2, 3 and return, leaving LBSBitData null.
                    int retryCount = 0;
                    JsonObject dict;
                    do
                    {
                        dict = AirHelper.GetBitDataAddress(dev.DeviceID, dev.IMSI);
                        if (dict != null)
                        {
                            break;
                        }
                        Thread.Sleep(300);
                        retryCount = retryCount + 1;
                        if (retryCount >= 3)
                        {
                            return;
                        }
                    }
                    while (true);
                    // Exceptions from the lookup or the conversion are swallowed, which also
                    // leaves LBSBitData unset.
                    dev.LBSBitData = AirLBSBitData.Convert(dict);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns true only when the reply has a numeric "code" equal to 1. A non-numeric code
        /// makes the cast yield null, and the resulting exception is caught and gives false.
        /// </summary>
        private bool IsStatSuccess(string strResult, string funcName)
        {
            bool ret = false;
            try
            {
                JsonObject json = JsonParser.ParseString(strResult);

                if (json != null && json.ContainsKey("code"))
                {
                    long code = (long)(json["code"] as JsonNumber).Value;

                    if (code == 1)
                    {
                        ret = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Requests a cloud upload configuration for the file, then either marks the task finished
        /// or failed, or fills data and request with a multipart body and target URL for the cloud
        /// type named in the reply. The ref parameters are how results reach the caller; exceptions
        /// are logged and leave them partly filled.
        /// </summary>
        public void GetUploadData(AirDevice dev, ref TaskInfo taskInfo, ref NSMutableData data, ref NSMutableUrlRequest request)
        {
            try
            {
                Common.Log(string.Format("start using cloud:{0}/{1}", taskInfo.FilePath, dev.Name));

                string country = mUser.Country;
                string strJson = GetCloudConfig(ref taskInfo, country, mUser.ID,
                    mUser.ID, dev.DeviceID, "200", "100");
                var dict = (quameVik.CoreFoundation.JsonObject)JsonParser.ParseString(strJson);
 
                
                // No "cloud" or "data" means no upload slot. If the reply still has code 1, the
                // file is treated as already in the cloud. IsStatSuccess parses the same string,
                // so dict is non-null whenever that branch runs.
                if (dict == null || !dict.ContainsKey("cloud") || !dict.ContainsKey("data"))
                {
                    if (this.IsStatSuccess(strJson, "GetUploadData"))
                    {
                        Common.Log(string.Format("the file already exists on cloud :{0}", taskInfo.FileName));
                        
                        taskInfo.ProgressSize = taskInfo.FileSize;
                        taskInfo.ProgressValue = 100;
                        taskInfo.Status = TaskStatusEnum.Completed;
                        // The expiry is set locally to seven days from now; it is not read from
                        // the reply.
                        taskInfo.ExpireTime = DateTime.Now.AddDays(7d);
                        taskInfo.CloudType = dict.GetJsonString("cloud");
                        taskInfo.CloudKey = dict.GetJsonString("key");
                    }
                    else
                    {
                        taskInfo.Status = TaskStatusEnum.Failed;
                    }
                    return;
                }

                var o = dict["data"] as JsonObject;
                var cloud = dict["cloud"].ToString();
                taskInfo.CloudType = cloud;
                // The boundary must match between the Content-Type header and GetPostData's body,
                // so both use this one value.
                string boundary = RandomBoundary();
                request["Content-Type"] = "multipart/form-data; boundary=" + boundary;
                // The first upload for a device fixes its setting: Allow unless the task is
                // already cancelled, then Forbid. A device already set to Forbid has this task
                // marked Failed.
                if (dev.CloudTranferSetting == AirCloudTranferSetting.None)
                {
                    dev.CloudTranferSetting = taskInfo.Status != TaskStatusEnum.Cancel ?  AirCloudTranferSetting.Allow : AirCloudTranferSetting.Forbid;
                }
                else if (dev.CloudTranferSetting == AirCloudTranferSetting.Forbid)
                {
                    taskInfo.Status = TaskStatusEnum.Failed;
                }
                // Cloud types "q", "a" and "t" are compared case-insensitively; any other value
                // leaves data and request.Url untouched.
                if (cloud.Equals("q", StringComparison.OrdinalIgnoreCase))
                {
                        // A missing field in the data object throws here, and the catch below logs
                        // it.
                        string token = o["token"].ToString();
                        string key = o["key"].ToString();
                        NameValueCollection collection = new NameValueCollection();
                        collection.Add("token", token);
                        collection.Add("x:key", key);
                        taskInfo.CloudKey = key;
                        taskInfo.CloudToken = token;
                        data = GetPostData(taskInfo.FilePath, collection, boundary);
                        request.Url = NSUrl.FromString(AirSetting.UrlQiniu);
                }
                else if (cloud.Equals("a", StringComparison.OrdinalIgnoreCase))
                {
                    // This branch copies every signed form field from the reply into the form; the
                    // upload URL is the reply's form_action.
                    string formAction = o["form_action"].ToString();
                    string key = o["key"].ToString();
                    string acl = o["acl"].ToString();
                    string xCredential = o["x_amz_credential"].ToString();
                    string xAlgorithm = o["x_amz_algorithm"].ToString();
                    string xDate = o["x_amz_date"].ToString();
                    string policy = o["policy"].ToString();
                    string xSignature = o["x_amz_signature"].ToString();
                    string successActionRedirect = o["success_action_redirect"].ToString();

                    NameValueCollection collection = new NameValueCollection();
                    collection.Add("key", key);
                    collection.Add("acl", acl);
                    collection.Add("X-Amz-Credential", xCredential);
                    collection.Add("X-Amz-Algorithm", xAlgorithm);
                    collection.Add("X-Amz-Date", xDate);
                    collection.Add("Policy", policy);
                    collection.Add("X-Amz-Signature", xSignature);
                    collection.Add("success_action_redirect", successActionRedirect);
                    taskInfo.CloudKey = key;
                    // The signature is kept as the task's cloud token for this cloud type.
                    taskInfo.CloudToken = xSignature;
                    data = GetPostData(taskInfo.FilePath, collection, boundary);
                    request.Url = NSUrl.FromString(formAction);
                }
                else if (cloud.Equals("t", StringComparison.OrdinalIgnoreCase))
                {
                    var token = o["token"].ToString();
                    var formAction = o["form_action"].ToString();
                    NameValueCollection collection = new NameValueCollection();
                    collection.Add("token", token);
                    // For this type the form_action URL doubles as the task's cloud key.
                    taskInfo.CloudKey = formAction;
                    taskInfo.CloudToken = token;
                    data = GetPostData(taskInfo.FilePath, collection, boundary);
                    request.Url = NSUrl.FromString(formAction);
                }
            }
            catch(Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.GetUploadData");
            }
        }
        
        /// <summary>
        /// Sends a check-login command carrying a fresh logic key, the URL-encoded computer name
        /// and a timestamp hash; strPid returns the pid assigned to this request.
        /// </summary>
        private void SendCheckLogin(AirDevice dev, out string strPid)
        {
            string cmd = string.Format("/sdctl/comm/checklogin/?keeplogin=0&type=3&key={0}&dn={1}&ts={2}",
                                        GetLogicKey(dev), Http.GetInstance().UrlEncode(tbCommon.GetComputerName()), GetTimeStampMD5());
            Send(dev, cmd,out strPid);
        }

        /// <summary>
        /// Under mSendLocker, gives the device the next pid, appends "&amp;7bb=" with the device's
        /// WAN token, and wraps the command in a request envelope from web to phone. Each send
        /// overwrites dev.MsgID, so only the reply to the newest request per device is accepted
        /// later.
        /// </summary>
        private void Send(AirDevice dev, string cmd,out string strPid)
        {
            // strPid stays empty only if a failure happens before the pid is assigned; a later
            // socket failure still returns the pid.
            strPid = string.Empty;
            lock (mSendLocker)
            {
                try
                {
                    dev.MsgID = mPid;
                    mPid++;
                    strPid = dev.MsgID.ToString();
                    string token7bb = string.Empty;
                    // Without a token the literal text "null" is sent, for example "/sdctl/x/?a=1"
                    // becomes "/sdctl/x/?a=1&7bb=null".
                    if (string.IsNullOrEmpty(dev.Token7bbWAN))
                    {
                        token7bb = "null";
                    }
                    else
                    {
                        token7bb = dev.Token7bbWAN;
                    }

                    JObject objCmd = new JObject();
                    objCmd.Add("command", JToken.FromObject(string.Format("{0}&7bb={1}", cmd, token7bb)));

                    JObject objCmd1 = new JObject();
                    objCmd1.Add("pid", JToken.FromObject(dev.MsgID.ToString()));
                    objCmd1.Add("from", JToken.FromObject("web"));
                    objCmd1.Add("to", JToken.FromObject("phone"));
                    objCmd1.Add("ptype", JToken.FromObject("request"));
                    objCmd1.Add("body", JToken.FromObject(objCmd));

                    // The envelope is indented JSON with keys pid, from, to, ptype and body, and
                    // body holds only the command string.
                    string str = objCmd1.ToString(Newtonsoft.Json.Formatting.Indented);

                    mDictWebSocketWAN[dev.DeviceID].Send(str);
                }
                catch(Exception e)
                {
                    Common.LogException(e.ToString(),string.Empty);
                }
            }
        }


        /// <summary>
        /// Handles one parsed message from a device socket; it routes the payload by which key
        /// appears in the inner data. Exceptions, such as a pid that is not a JSON string, are
        /// logged and the message is dropped.
        /// </summary>
        private void RecvResponse(AirDevice dev, quameVik.CoreFoundation.JsonObject dict)
        {
            try
            {
                // Replies whose pid is not the device's latest MsgID are ignored, including
                // replies to earlier requests.
                if (dict == null || !dict.ContainsKey("pid") ||
                        ((JsonString)dict["pid"]).Value != dev.MsgID.ToString())
                {
                    return;
                }
                JsonObject objBody = (dict["body"] as JsonObject);
                if (objBody == null || !objBody.ContainsKey("data"))
                {
                    return;
                }
                // body.data is itself JSON text and is parsed a second time.
                var strData = ((JsonString)objBody["data"]).Value;
                JsonObject objData = JsonParser.ParseString(strData);
                if (objData == null)
                {
                    return;
                }
                // A 7bb reply only acts when the token differs from the stored one; a repeated
                // token does nothing.
                if (objData.ContainsKey("7bb"))
                {
                    string token7bb = ((JsonString)objData["7bb"]).Value;
                    if (token7bb != dev.Token7bbWAN)
                    {
                        // The wakeup thread is aborted before the token is stored, and the connect
                        // waiter is released after the auth callback.
                        if (mDictThreadWakeup.ContainsKey(dev.DeviceID))
                        {
                            Thread thrdWakeup = mDictThreadWakeup[dev.DeviceID];
                            if (thrdWakeup != null && thrdWakeup.ThreadState != System.Threading.ThreadState.Aborted)
                            {
                                thrdWakeup.Abort();
                            }
                        }
                        dev.Token7bbWAN = ((JsonString)objData["7bb"]).Value;
                        OnCallBack(AirMsgType.DeviceAuthSuccess, string.Empty, dev);
                        if (mConnectTimeoutControllers.ContainsKey(dev.DeviceID))
                        {
                            mConnectTimeoutControllers[dev.DeviceID].Set();
                        }
                        // An empty new token still raises DeviceAuthSuccess but clears HasMatch.
                        if (string.IsNullOrEmpty(dev.Token7bbWAN))
                        {
                            dev.HasMatch = false;
                        }
                    }
                }
                else if (objData.ContainsKey("content"))
                {
                    // Content is Base64, then UTF-8, then URL-encoded; the value stored for the
                    // waiter is still the raw strData.
                    var strContent = ((JsonString)objData["content"]).Value;
                    string s1 = Encoding.UTF8.GetString(Convert.FromBase64String(strContent));
                    string strContent1 = HttpUtility.UrlDecode(s1);
                    if (mTimeoutControllers.ContainsKey(dev.DeviceID + (((JsonString)(dict["pid"])).Value).ToString()))
                    {
                        // The message is written before Set, so a thread woken by the event finds
                        // it under the same DeviceID+pid key.
                        this.mRemoteMessages[dev.DeviceID + ((JsonString)(dict["pid"])).Value] = strData;
                        mTimeoutControllers[dev.DeviceID + ((JsonString)(dict["pid"])).Value].Set();
                    }
                }
                else
                {
                    // Replies with neither 7bb nor content take the same path: stored and
                    // signalled only when a waiter exists for that key.
                    if (mTimeoutControllers.ContainsKey(dev.DeviceID + (((JsonString)(dict["pid"])).Value).ToString()))
                    {
                        this.mRemoteMessages[dev.DeviceID + ((JsonString)(dict["pid"])).Value] = strData;
                        mTimeoutControllers[dev.DeviceID + ((JsonString)(dict["pid"])).Value].Set();
                    }
                }
            }
            catch(Exception ex)
            {
                Common.LogException(ex.ToString(), "RecvResponse");
            }
        }
        #endregion
    }
}
