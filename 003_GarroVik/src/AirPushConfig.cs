/*
 * Reads push connection and ping settings from the "config" object of a parsed response into an
 * AirPushConfig that starts with the constructor's defaults. Most keys overwrite a default only
 * when non-zero, so a zero sent by the server keeps the default. The exceptions are active_user,
 * cnn_max and ping_device_offline_expire, which are copied even when zero. Convert returns null
 * when the input is null or has no "config" key. It has no try/catch, so exceptions from the
 * lookups reach the caller.
 */
using System;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
    public class AirPushConfig
    {
        public int ActiveUser;
        public int ConnectingTimeout;
        public int CnnInterval;
        public int CnnMax;
        public int PingInterval;
        public int PingFailTry;
        public int PingFailTryInterval;
        public int PingTimeout;
        public int PingDeviceMax;
        public int PingDeviceInterval;
        public int PingDeviceOfflineExpire;
        public int BatchRetryCount;
        
        public static AirPushConfig Convert(JsonObject dict)
        {
            AirPushConfig config = null;
            
            if (dict != null &&
                dict.ContainsKey("config") == true)
            {
                int value = 0;
                // The as cast gives null when "config" is not a JsonObject, and the ContainsKey
                // call that follows then throws a NullReferenceException.
                JsonObject configDict = dict["config"] as JsonObject;
                config = new AirPushConfig();

                if (configDict.ContainsKey("active_user") == true)
                    config.ActiveUser = configDict.GetInt("active_user");
                
                if (configDict.ContainsKey("connecting_timeout") == true)
                {
                    // For example, connecting_timeout 0 leaves ConnectingTimeout at 30, while 45
                    // sets it to 45.
                    value = configDict.GetInt("connecting_timeout");
                    if (value != 0)
                    {
                        config.ConnectingTimeout = value;
                    }
                }

                // Both ping_fail and ping_fail_try write PingFailTry, and ping_fail_try is read
                // later and wins. So ping_fail 3 with ping_fail_try 7 gives 7, while ping_fail 3
                // with ping_fail_try 0 leaves 3.
                if (configDict.ContainsKey("ping_fail") == true)
                {
                    value = configDict.GetInt("ping_fail");
                    if (value != 0)
                    {
                        config.PingFailTry = value;
                    }
                }


                if (configDict.ContainsKey("cnn_max") == true)
                    config.CnnMax = configDict.GetInt("cnn_max");

                if (configDict.ContainsKey("ping_interval") == true)
                {
                    value = configDict.GetInt("ping_interval");
                    if (value != 0)
                    {
                        config.PingInterval = value;
                    }
                }

                if (configDict.ContainsKey("ping_fail_try") == true)
                {
                    value = configDict.GetInt("ping_fail_try");
                    if (value != 0)
                    {
                        config.PingFailTry = value;
                    }
                }

                if (configDict.ContainsKey("ping_fail_try_interval") == true)
                {
                    value = configDict.GetInt("ping_fail_try_interval");
                    if (value != 0)
                    {
                        config.PingFailTryInterval = value;
                    }
                }

                if (configDict.ContainsKey("ping_timeout") == true)
                {
                    value = configDict.GetInt("ping_timeout");
                    if (value != 0)
                    {
                        config.PingTimeout = value;
                    }
                }

                if (configDict.ContainsKey("ping_device_max") == true)
                {
                    value = configDict.GetInt("ping_device_max");
                    if (value != 0)
                    {
                        config.PingDeviceMax = value;
                    }
                }

                if (configDict.ContainsKey("ping_device_interval") == true)
                {
                    value = configDict.GetInt("ping_device_interval");
                    if (value != 0)
                    {
                        config.PingDeviceInterval = value;
                    }
                }

                if (configDict.ContainsKey("ping_device_offline_expire") == true)
                    config.PingDeviceOfflineExpire = configDict.GetInt("ping_device_offline_expire");

                // The retry count is read from ping_device_retry_count into BatchRetryCount.
                if (configDict.ContainsKey("ping_device_retry_count") == true)
                {
                    value = configDict.GetInt("ping_device_retry_count");
                    if (value != 0)
                    {
                        config.BatchRetryCount = value;
                    }
                }
            }
            
            return config;
        }

        /// <summary>
        /// CnnInterval has no key in Convert, so it always keeps 10 from here.
        /// PingDeviceOfflineExpire has no default and stays 0 unless the key is sent.
        /// </summary>
        public AirPushConfig()
        {
            ActiveUser = 10;
            ConnectingTimeout = 30;
            CnnInterval = 10;
            CnnMax = 10;
            PingInterval = 300;
            PingFailTry = 5;
            PingFailTryInterval = 30;
            PingTimeout = 10;
            PingDeviceMax = 5;
            PingDeviceInterval = 60;
            BatchRetryCount = 5;
        }
    }
}
