/*
 * Holds the address and ports used to reach a device and builds them from a JSON object. Convert
 * fills only the keys that are present, so absent ones keep the field defaults: 8765 for FilePort,
 * zero for the other ports, false for UseWiFi and an empty IP.
 */
using System;
using System.Text;
using Serilog;
namespace GarroVik
{
    public class AirNetOption
    {
        public string IPAddress = string.Empty;
        public int Port;
        public int FilePort = 8765;
        public int SocketPort;
        public int SSLPort;
        public int WSSPort;
        public bool UseWiFi;

        public bool IsLocal
        {
            get { return !this.IPAddress.IsEmpty() && (this.IPAddress.IndexOf("127.0.0.1") >= 0); }
        }

        public bool IsEmpty
        {
            get
            {
                return this.IPAddress.IsEmpty();
            }
        }

        public override string ToString()
        {
            return string.Format("IP={0},Port={1}",this.IPAddress,this.Port);
        }

        public static AirNetOption Convert(JsonObject dict)
        {
            // Null input returns null. If reading a key throws, the warning is logged and the
            // partly filled option built so far is returned instead of null.
            AirNetOption option = null;
            try
            {
                if (dict != null)
                {
                    option = new AirNetOption();

                    if (dict.ContainsKey("ip"))
                    {
                        option.IPAddress = dict.GetString("ip");
                    }

                    if (dict.ContainsKey("file_port"))
                    {
                        option.FilePort = dict.GetInt("file_port");
                    }
                  
                    if (dict.ContainsKey("port"))
                    {
                        option.Port = dict.GetInt("port");
                    }

                    if (dict.ContainsKey("wss_port"))
                    {
                        option.WSSPort = dict.GetInt("wss_port");
                    }

                    if (dict.ContainsKey("socket_port"))
                    {
                        option.SocketPort = dict.GetInt("socket_port");
                    }

                    if (dict.ContainsKey("ssl_port"))
                    {
                        option.SSLPort = dict.GetInt("ssl_port");
                    }

                    if (dict.ContainsKey("usewifi"))
                    {
                        option.UseWiFi = dict.GetBool("usewifi");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex, "AirNetOption.Convert");
            }
      
            return option;
        }
    }
}
