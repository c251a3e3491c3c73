/*
 * Turns a parsed JSON sign-up reply into an AirSignUp holding its code and msg as text. A null
 * input gives null, and missing keys keep the empty defaults. An exception is logged and the
 * partly filled result is returned.
 */
#region
using System;
using System.Runtime;
using quameVik.Android;
using quameVik.CoreFoundation;
#endregion

namespace quameVik.Android
{
public class AirSignUp {
    public string Code = string.Empty;
    public string Msg = string.Empty;
	public AirSignUp() { }
    public static AirSignUp Convert(JsonObject dict) {
        AirSignUp result = null;
        try {
            if (dict == null) {
                return null;
            }
            result = new AirSignUp();
            if (dict.ContainsKey("code")) result.Code = dict["code"].ToString();
            if (dict.ContainsKey("msg")) result.Msg = dict["msg"].ToString();
        } catch (Exception ex) {
            Common.LogException(ex.ToString(), "AirSignIn.Convert");
        }
        return result;
    }
}
}
