/*
 * Turns a parsed JSON sign-in reply into an AirSignIn, with code and msg as text and the user
 * built from the result object through AirUser.Convert. A null input gives null, and missing keys
 * keep the empty defaults. An exception is logged and the partly filled result is returned.
 */
#region
using System;
using System.Runtime;
using quameVik.Android;
using quameVik.CoreFoundation;
#endregion

namespace quameVik.Android
{
public class AirSignIn {
    public AirUser User;
    public string Code = string.Empty;
    public string Msg = string.Empty;
	public AirSignIn() { }
    public static AirSignIn Convert(JsonObject dict) {
        AirSignIn result = null;
        try {
            if (dict == null) {
                return null;
            }
            result = new AirSignIn();
            if (dict.ContainsKey("code")) result.Code = dict["code"].ToString();
            if (dict.ContainsKey("msg")) result.Msg = dict["msg"].ToString();
            if (dict.ContainsKey("result"))
                result.User = AirUser.Convert(dict["result"] as JsonObject);
        } catch (Exception ex) {
            Common.LogException(ex.ToString(), "AirSignIn.Convert");
        }
        return result;
    }
}
}
