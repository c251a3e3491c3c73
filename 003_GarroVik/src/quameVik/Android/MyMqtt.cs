/*
 * Manages shared MQTT clients built from one MQTTnet factory, whose logger forwards the library's
 * log messages to the MqttLog file. Clients are cached in a static dictionary keyed by a SHA-256
 * hash of the connection settings, so callers passing the same URL, port, client ID, user name and
 * password share one instance. GetMqtt only looks up, CreateMqtt looks up and creates on a miss,
 * and RemoveMqtt drops an entry by reference. The class also maps an MQTT device and feature type
 * to the remote device kind used by RTC code.
 */
using MQTTnet;
using MQTTnet.Diagnostics;
using MQTTnet.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MQTTnet.Client;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class MyMqtt
    {
        private static MqttNetEventLogger logger;
        private static MqttFactory _mqttFactory;
        public static MqttFactory Factory
        {
            get
            {
                return _mqttFactory;
            }
        }

        private static object mLockerServers = new object();
        private static Dictionary<string, MqttRTCClient> mDictServers = new Dictionary<string, MqttRTCClient>();

        private static object mLockerMqttClient = new object();
        private static Dictionary<string, MqttClient> mDictMqttClient = new Dictionary<string, MqttClient>();

        /// <summary>
        /// Runs once before first use, so the factory, and every client it creates, already reports
        /// through the logger.
        /// </summary>
        static MyMqtt()
        {
            logger = new MqttNetEventLogger(null);
            logger.LogMessagePublished += Logger_LogMessagePublished;
            _mqttFactory = new MqttFactory(logger);
        }

        private static void Logger_LogMessagePublished(object sender, MqttNetLogMessagePublishedEventArgs e)
        {
            // The library message is passed on with an empty client ID; WriteLog writes only the
            // text to the log file.
            WriteLog(string.Empty, e.LogMessage.Message, true);
        }

        private static void WriteLog(string clientId, string info,
            bool withTimeAndThreadId = true)
        {
            MyLog.LogFile(info, "MqttLog");
        }

        public static MqttClient GetMqtt(string mqttUrl, int mqttPort, string mqttClientID, string mqttUserName, string mqttPwd)
        {
            return CreateMqtt(mqttUrl, mqttPort, mqttClientID, mqttUserName, mqttPwd, false);
        }

        public static MqttClient CreateMqtt(string mqttUrl, int mqttPort, string mqttClientID, string mqttUserName, string mqttPwd, bool autoCreate = true)
        {
            MqttClient ret = null;
            lock (mDictMqttClient)
            {
                // The five settings are joined with hyphens and hashed. For example, host, 1883,
                // client "a", user "u" and password "p" become "host-1883-a-u-p", and its SHA-256
                // hex string is the key. A change in any one value, including the password,
                // selects a different cached client.
                var strKey = GetKeyHash(String.Format("{0}-{1}-{2}-{3}-{4}", mqttUrl, mqttPort, mqttClientID, mqttUserName, mqttPwd));
                if (mDictMqttClient.ContainsKey(strKey))
                {
                    ret = mDictMqttClient[strKey];
                }
                else
                {
                    // With autoCreate false, which is the GetMqtt path, a miss returns null and
                    // leaves the cache unchanged.
                    if (autoCreate)
                    {
                        // The factory's client is cast to the concrete MqttClient type held in the
                        // cache; it is not connected here.
                        ret = (MqttClient)_mqttFactory.CreateMqttClient();
                        mDictMqttClient[strKey] = ret;
                    }
                }
            }
            return ret;
        }

        private static string GetKeyHash(string value)
        {
            using (var sha = SHA256.Create())
            {
                // BitConverter renders the 32 hash bytes as uppercase hex pairs, and the hyphens
                // between them are removed, giving a 64-character key.
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value))).Replace("-", "");
            }
        }

        public static void RemoveMqtt(MqttClient mqtt)
        {
            if(mqtt == null )
            {
                return;
            }
            // Matching is by reference, so only the exact cached instance is removed.
            foreach(var kv in mDictMqttClient)
            {
                if (kv.Value == mqtt)
                {
                    mDictMqttClient.Remove(kv.Key);
                    // Breaking right after Remove is required, because continuing to enumerate a
                    // Dictionary after modifying it throws InvalidOperationException.
                    break;
                }
            }
        }

        public static RTCRemoteDeviceType GetRemoteDeviceType(MqttDeviceType deviceType, MqttFeatureType featureType)
        {
            RTCRemoteDeviceType ret = RTCRemoteDeviceType.Unknown;
            // The enum's lower-cased name is matched by substring in a fixed order, and the first
            // platform that matches wins. For example, a name containing "linux" maps to WinCam
            // when the feature is Camera and to Win otherwise. A name matching none stays Unknown.
            var strFeature = deviceType.ToString().ToLower();
            if (strFeature.Contains("android"))
            {
                ret = featureType == MqttFeatureType.Camera ? RTCRemoteDeviceType.AndroidCam : RTCRemoteDeviceType.Android;
            }
            else if (strFeature.Contains("ios")) 
            {
                ret = featureType == MqttFeatureType.Camera ? RTCRemoteDeviceType.IosCam : RTCRemoteDeviceType.Ios;
            }
            else if (strFeature.Contains("win") || strFeature.Contains("linux")) 
            {
                ret = featureType == MqttFeatureType.Camera ? RTCRemoteDeviceType.WinCam : RTCRemoteDeviceType.Win;
            }
            else if (strFeature.Contains("webcast")) 
            {
                // WebCast ignores the feature type.
                ret = RTCRemoteDeviceType.WebCast;
            }
            return ret;
        }

        public static RTCRemoteVideoRotateMode GetRemoteVideoRotateMode(RTCRemoteDeviceType deviceType)
        {
            // Returns Auto for every device type without consulting the argument.
            var rotateMode = RTCRemoteVideoRotateMode.Auto;
            return  rotateMode;
        }
    }
}
