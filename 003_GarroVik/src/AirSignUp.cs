/*
 * Wraps a sign-up response: code and error are copied into Code and Msg, and the whole parsed
 * object is kept as Data for callers to read further keys. A null input gives null; an exception
 * is logged and the partly filled object is returned.
 */
using System;
using Newtonsoft.Json;
using Serilog;

namespace GarroVik
{
    public class AirSignUp
    {
        public string Code;
        public string Msg;

        JsonObject _data;

        public JsonObject Data { get { return _data; } set { _data = value; } }

        public static AirSignUp Convert(JsonObject dict)
        {
            AirSignUp airSignUp = null;
            try
            {
                if (dict != null)
                {
                    airSignUp = new AirSignUp();

                    if (dict.ContainsKey("code") == true)
                        airSignUp.Code = dict["code"].ToString();

                    if (dict.ContainsKey("error") == true)
                        airSignUp.Msg = dict["error"].ToString();

                    // Data is set last, so if reading code or error throws, the returned object
                    // has no Data.
                    airSignUp.Data = dict;
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception, "Failed to convert airSignUp2 to AirSignUp");
            }

            return airSignUp;
        }


        public AirSignUp()
        {
            Code = string.Empty;
            Msg = string.Empty;
        }
    }
}
