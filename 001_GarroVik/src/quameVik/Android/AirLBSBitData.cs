/*
 * Turns a parsed JSON object into a plain record of six string fields (a code, a message, and
 * several URL and port values). Only keys that are present are copied, so absent ones stay empty
 * strings, and failures are logged rather than thrown.
 */
using System;
using Newtonsoft.Json.Linq;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class AirLBSBitData 
    {
       public string Code = string.Empty;
       public string Msg = string.Empty;
       public string DsUrl = string.Empty;
       public string DsPort = string.Empty;
       public string BdsUrl = string.Empty;
       public string WebUrl = string.Empty;

       public AirLBSBitData()
        {
  
        }

       /// <summary>
       /// Returns null for a null input. Each value is taken with ToString on the JSON value,
       /// whatever its type. If that throws, the exception is logged and the partly filled object
       /// is still returned.
       /// </summary>
       public static AirLBSBitData Convert(JsonObject dict)
       {
           AirLBSBitData alData = null;
            try
            {
                if (dict!=null)
                {
                    alData = new AirLBSBitData();
                    if (dict.ContainsKey("code"))
                        alData.Code = dict["code"].ToString();
                    if (dict.ContainsKey("msg"))
                        alData.Msg = dict["msg"].ToString();
                    if (dict.ContainsKey("weburl"))
                        alData.WebUrl = dict["weburl"].ToString();
                    if (dict.ContainsKey("dsurl"))
                        alData.DsUrl = dict["dsurl"].ToString();
                    if (dict.ContainsKey("bdsurl"))
                        alData.BdsUrl = dict["bdsurl"].ToString();
                    if (dict.ContainsKey("dsport"))
                        alData.DsPort = dict["dsport"].ToString();
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirLBSBitData.Convert");
            }
           return alData;
       }
    }
}
