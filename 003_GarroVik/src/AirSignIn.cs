/*
 * Turns a parsed JSON sign-in reply into an AirSignIn by reading its code, message and user_info
 * entries. A null input gives null, and missing keys leave Code and Msg empty and User null. Any
 * exception is logged, and the partly filled object is still returned.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using Serilog;
namespace GarroVik
{
    public class AirSignIn
    {
        public string Code;
        public string Msg;
        public AirUser User;

        public AirSignIn()
        {
            this.Code = string.Empty;
            this.Msg = string.Empty;
        }

        public static AirSignIn Convert(JsonObject dict)
        {
            AirSignIn result = null;
            try
            {
                if (dict != null)
                {
                    result = new AirSignIn();

                    if (dict.ContainsKey("code"))
                        result.Code = dict["code"].ToString();
                    if (dict.ContainsKey("message"))
                        result.Msg = dict["message"].ToString();
                    if (dict.ContainsKey("user_info"))
                        result.User = AirUser.Convert(dict["user_info"] as JsonObject);
                }
            }
            catch(Exception e)
            {
                Log.Warning(e, "AirSignIn.Convert");
            }

            return result;
        }
    }
}
