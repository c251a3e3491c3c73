/*
 * Builds device requests for contact photos and call control, and turns the replies into plain
 * results. GetPersonPhotoData picks a LAN URL (https or http, chosen by AllowTls12) or a WAN relay
 * URL from the device status, fetches it synchronously and caches the reply in mDicPhotoData.
 * DeleteCalllog and HasCallState go through GetDataFromPhone and parse the JSON returned by
 * JSonHelper.GetJsonContent. Answer, decline and mute send fixed /sdctl/calllog/ paths through
 * doCommandWithContentResult, while MuteCallByPush posts a device_function message. Each method
 * that has a try block logs the exception and returns its default instead of throwing.
 */
using System;
using Foundation;
using SeldeVia;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        static AirSocket _instance = null;
        static object _locker = new object();

        public NSData GetPersonPhotoData(AirDevice dev, string phoneNumber)
        {
            NSData nsdata = null;

            try
            {
                // The cache key is the device ID joined directly to the number, so a photo for one
                // number is fetched once per device and is then served from memory.
                string photoKey = dev.DeviceID + phoneNumber;
                if (mDicPhotoData.ContainsKey(photoKey))
                {
                    return mDicPhotoData[photoKey];
                }

                // meth stays empty for any status other than Lan or Wan; the request is then
                // skipped and the result comes only from the cache.
                string meth = string.Empty;
                if (dev.Status == AirDeviceStatus.Lan)
                {
                    if (dev.AllowTls12())
                    {
                        // The path's {0} and {1} are passed as an argument, not as part of the
                        // format, so they survive this call; the second Format below fills them
                        // with the encoded number and Token7bb.
                        meth = string.Format("https://{0}:{1}{2}", dev.NetOption.IPAddress, dev.NetOption.SSLPort, "/sdctl/contacts/image/bynumber/?number={0}&7bb={1}");
                    }
                    else
                    {
                        meth = string.Format("http://{0}:{1}{2}", dev.NetOption.IPAddress, dev.NetOption.Port, "/sdctl/contacts/image/bynumber/?number={0}&7bb={1}");
                    }

                    meth = string.Format(meth, WebHelper.Share.UrlEncode(phoneNumber), dev.Token7bb);
                }
                else if (dev.Status == AirDeviceStatus.Wan)
                {
                    // Token7bb fills both the 7bb and token parameters because both use {0}; the
                    // relay host comes from LBSBitData.WebUrl, and the URLs, upload path and
                    // number are URL-encoded.
                    string suburl = string.Format("/sdctl/contacts/image/bynumber/?&7bb={0}&token={0}token_end&matchid={1}mid_end&dfurl={2}dfurl_end&dsurl={3}dsurl_end&dsport={4}dsport_end&bitdata=1&d={5}&after=0&rtype=0&number={6}",
                        dev.Token7bb,
                        dev.DeviceID,
                        WebHelper.Share.UrlEncode(dev.LBSData.WebUrl),
                        WebHelper.Share.UrlEncode(dev.LBSBitData.DsUrl), dev.LBSBitData.DsPort,
                        WebHelper.Share.UrlEncode("/sdcard/garrovik/upload/"),
                        WebHelper.Share.UrlEncode(phoneNumber));
                    meth = dev.LBSBitData.WebUrl + suburl;
                }

                if (!string.IsNullOrEmpty(meth))
                {
                    nsdata = WebHelper.Share.SendSynchronousRequest(meth, true);

                    // Only replies longer than 300 bytes are cached; a shorter or null reply is
                    // dropped, so the caller gets null unless an earlier reply was cached.
                    if (nsdata != null && nsdata.Length > 300)
                    {
                        try
                        {
                            mDicPhotoData[photoKey] = nsdata;
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "AirSocketCall.GetPersonPhotoData");
                        }
                    }
                }

                // The result is always read back from the cache, so a fresh reply reaches the
                // caller only if it was stored above.
                nsdata = mDicPhotoData.ContainsKey(photoKey) ? mDicPhotoData[photoKey] : null;

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.GetPersonPhoto");
            }

            return nsdata;
        }


        public bool DeleteCalllog(AirDevice dev, string strId)
        {

            bool r = false;

            try
            {

                // Code 1 means the request went through; -800 and -900 show the permission and
                // remote-access notices, and other codes are only logged.
                ExecuteResult result = GetDataFromPhone(dev, string.Format("/sdctl/calllog/delete/{0}", strId));
                if (result.Code == 1)
                {
              string strJson = JSonHelper.GetJsonContent(result.ToString(), dev);
                    if (!string.IsNullOrEmpty(strJson))
                    {
                        JsonObject json = JsonParser.ParseString(strJson);
                        // Success needs delcounts to equal "1", exactly one deleted record; any
                        // other count or a missing key returns false.
                        if (json.ContainsKey("delcounts") && json["delcounts"].ToString() == "1")
                        {
                            r = true;
                        }
                    }

                }
                else if (result.Code == -800)
                {
                    ShowNotPermissionsNotify();
                }
                else if (result.Code == -900)
                {
                    ShowNotRemoteAccessNotify();
                }
                else
                {
                    Log.Information("DeleteCalllog.GetDataFromPhone->{0}", result.Message);
                }



            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.DelectCalllog");

            }

            return r;
        }

        /// <summary>
        /// Pickup
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="call"></param>
        public bool AnswerCall(AirDevice dev, AirCallState call)
        {
            return doCommandWithContentResult(dev, "/sdctl/calllog/answercall/");
        }

        /// <summary>
        /// Hang up
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="call"></param>
        public bool DeclineCall(AirDevice dev, AirCallState call)
        {
            return doCommandWithContentResult(dev, "/sdctl/calllog/endcall/");
        }

        /// <summary>
        /// Mute
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="call"></param>
        public bool MuteCall(AirDevice dev, AirCallState call)
        {
            return doCommandWithContentResult(dev, "/sdctl/calllog/mute/");
        }

        /// <summary>
        /// Unlike MuteCall, which asks the phone directly, this wraps the same mute path and the
        /// call's PID in a JSON message sent through postDeviceMsg under "device_function".
        /// </summary>
        public bool MuteCallByPush(AirDevice dev, AirCallState call)
        {
            Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();
            jo.Add("pid", call.PID);
            jo.Add("uri", "/sdctl/calllog/mute/");

            return postDeviceMsg(dev, jo, "device_function", false);
        }

        /// <summary>
        /// It is used to determine whether there is a call in the outside world when transferring calls.
        /// </summary>
        /// <returns></returns>
        public bool HasCallState(AirDevice dev)
        {
            // Starts true, so a failed request, a null JSON object or an exception all report that
            // a call is present; only a parsed result field compared against "1" can make it
            // false.
            bool bRet = true;

            try
            {
                string strUrl = "/sdctl/comm/callstate/";
                ExecuteResult result = GetDataFromPhone(dev, strUrl);
                if (result.Code == 1)
                {
                    string strJson = JSonHelper.GetJsonContent(result.ToString(), dev);

                    JsonObject json = JsonParser.ParseString(strJson);
                    if (json != null)
                    {
                        bRet = ((string)json.GetString("result", false)).Compare("1");
                    }
                }
                else
                {
                    Log.Information("HasCallState.GetDataFromPhone->{0}", result.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirSocket.doNotifyWithReturn");

            }
            return bRet;
        }
    }
}
