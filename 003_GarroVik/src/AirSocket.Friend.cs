/*
 * Sends friend actions to the web service. Most methods put the user's account id and their own
 * fields into a JSON object, encrypt the text with AirHelper.GetEncryptString under
 * AirCommon.Get_New_Key, add it to a friend URL and send it through WebHelper.Share. They then
 * decrypt the reply with the same key and read its state field, where 1 means success. GetFriends
 * merges the returned list into the shared Friends collection, raises FriendRefresh and sets the
 * AfterGetFriend flag on User.UserState. ResponseOfAddFriendThread and GetFriendsThread run the
 * blocking calls through ThreadManager.Shares, and SendEmail posts form data instead of putting
 * the payload in the URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Foundation;
using Ude;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

using System.Collections.Specialized;
using System.Runtime.CompilerServices;

using System.Net.Sockets;
using AddressBook;
using Serilog;
using Serilog.Events;
using Serilog.Sinks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// Friend
    /// </summary>
    public partial class AirSocket : NSObject
    {
        #region ModifyFriendRemark
        /// <summary>
        /// fId : MarkFriendship uid，remark : MarkFriendship remark
        /// The method description of the friend's remark is as follows: The account ID of the ModifyFriendRemark 
        /// uses the account ID of the ModifyFriendRemark, not the friend ID. f : The id of the friends; remark : 
        /// The remark contents of friends.
        /// </summary>
        public bool ModifyFriendRemark(string fId, string remark)
        {
            // Returns true only when the decrypted reply has state 1; a transport error is logged
            // and gives false. There is no try/catch here, so an exception from building,
            // encrypting or parsing reaches the caller.
            bool bRet = false;

            string Url = string.Empty;


            var data = new JObject();
            data.Add(ConstantsString.UserJKey_AccountID, User.AccountId);
            data.Add(ConstantsString.UserJKey_FriendID, fId);
            data.Add(ConstantsString.UserJKey_Remark, remark);
            // Formatting.None keeps the JSON on one line before it is encrypted and put into the
            // placeholder of the UrlFriendRemark format string.
            string strData = data.ToString(Formatting.None);

            strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);
            Url = string.Format(AirSetting.UrlFriendRemark, strData);

            var res = WebHelper.Share.GetString(Url);

            if (res.NoError)
            {
                // The reply body is encrypted with the same key as the request, so it has to be
                // decrypted before the state field can be read.
                bRet = JsonParser.ParseString(AirHelper.GetDecryptString(res.ToString(), AirCommon.Get_New_Key)).GetInt(ConstantsString.Key_State) == 1;
            }
            else
            {
                Log.Information(ConstantsString.ModifyFriendRemark_Error , new object[] { res.ReturnCode, res.Message });
            }
            return bRet;
        }
        #endregion

        #region sendRequestToFindFriend
        /// <summary>
        /// Sends a friend request by id and mail and always returns a non-null AirFriend. On state
        /// 1 it is filled from the reply's reason object; on any other state it carries the mail
        /// and the state as ErrorCode. After a transport failure or an exception it is the blank
        /// object created below.
        /// </summary>
        public AirFriend AddFriend(string fId, string fMail)
        {
            AirFriend friend = new AirFriend();
            try
            {
                var data = new JObject();
                data.Add(ConstantsString.UserJKey_AccountID, User?.AccountId ?? "");
                data.Add(ConstantsString.UserJKey_FriendID, fId);
                data.Add(ConstantsString.UserJKey_FriendMail, fMail);
                data.Add(ConstantsString.UserJKey_DeviceID, DeviceID);
                // Device type is sent as the constant 3 together with this device's DeviceID, the
                // same pair that ResponseOfAddFriend and RemoveFriend send.
                data.Add(ConstantsString.UserJKey_DeviceType, 3);

                string jsonInfo = string.Empty;
                var js = new JObject();
                // The push message is a nested JSON string: a title constant plus a content array
                // holding the sender's nickname, serialized and added as one string field with
                // type 1.
                js.Add(ConstantsString.ShareJsonKey_Title, ConstantsString.ScreenSharingFeedback_msg26);
                var cont = new JArray();
                cont.Add(User.NickName);
                js.Add(ConstantsString.ShareJsonKey_Content, cont);

                jsonInfo = js.ToString();

                data.Add(ConstantsString.UserJKey_Type, 1);
                data.Add(ConstantsString.UserJKey_PushMsg, jsonInfo);

                string strData = data.ToString();
                strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);

                string Url = AirSetting.UrlFriend + ConstantsString.URL_sendAddFriendRequest + strData;

                ExecuteResult execRet = WebHelper.Share.GetString(Url);
                if (execRet.NoError)
                {
                    string result = AirHelper.GetDecryptString(execRet.ToString(), AirCommon.Get_New_Key);

                    JsonObject root = JsonParser.ParseString(result);
                    // Both the state key and the reason key must be present; a reply missing
                    // either leaves the returned friend as constructed.
                    if (root != null &&
                        root.ContainsKey(ConstantsString.Key_State) &&
                            root.ContainsKey(ConstantsString.ApiKey_Reason))
                    {
                        if (root.GetInt(ConstantsString.Key_State) == 1)
                        {
                            var req = root[ConstantsString.ApiKey_Reason] as JsonObject;
                            friend.Convert(req);
                        }
                        else
                        {
                            friend.Mail = fMail;
                            friend.ErrorCode = (AirFriendErrCode)root.GetInt(ConstantsString.Key_State);
                            // NotGarroVikUser is the only failure state that also sets IsValid to
                            // true; every other state except 1 leaves IsValid as the constructor
                            // set it.
                            if (friend.ErrorCode == AirFriendErrCode.NotGarroVikUser)
                            {
                                friend.IsValid = true;
                            }
                        }
                    }

                }
                else
                {
                    Log.Information(ConstantsString.Request_FriendList_Error, new object[] { execRet.ReturnCode, execRet.Message });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, ConstantsString.Request_FriendList_Error);
            }
            return friend;
        }

        /// <summary>
        /// Determine whether to add a buddy's answer
        /// </summary>
        public bool ResponseOfAddFriend(string fId, int operation)
        {
            // Answers a pending friend request, sending the operation value as given; only
            // operation 1 attaches a push message naming the current user. Returns
            // JSonHelper.IsStatSuccess on the decrypted reply, or false after a transport error or
            // exception, both of which are logged.
            bool bRet = false;
            try
            {
                var data = new JObject();
                data.Add(ConstantsString.UserJKey_AccountID, User?.AccountId ?? "");             
                data.Add(ConstantsString.UserJKey_FriendID, fId);
                data.Add(ConstantsString.UserJKey_Operation, operation);
                data.Add(ConstantsString.UserJKey_DeviceID, DeviceID);
                data.Add(ConstantsString.UserJKey_DeviceType, 3);

                if (operation == 1)
                {
                    string jsonInfo = string.Empty;

                    var js = new JObject();
                    js.Add(ConstantsString.ShareJsonKey_Title, ConstantsString.ScreenSharingFeedback_msg27);
                    var cont = new JArray();
                    cont.Add(User.NickName);
                    js.Add(ConstantsString.ShareJsonKey_Content, cont);

                    jsonInfo = js.ToString();

                    data.Add(ConstantsString.UserJKey_Type, 1);
                    data.Add(ConstantsString.UserJKey_PushMsg, jsonInfo);
                }

                string strData = data.ToString();
                strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);
                string Url = AirSetting.UrlFriend + ConstantsString.URL_ResponseOfAddFriend + strData;

                ExecuteResult execRet = WebHelper.Share.GetString(Url);
                if (execRet.NoError)
                {
                    string result = AirHelper.GetDecryptString(execRet.ToString(), AirCommon.Get_New_Key);

                    bRet = JSonHelper.IsStatSuccess(result);
                }
                else
                {
                    Log.Information(ConstantsString.Reponse_FriendRequest_Error , new object[] { execRet.ReturnCode, execRet.Message });
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex, ConstantsString.Reponse_FriendRequest_Error);
            }
            return bRet;
        }

        /// <summary>
        /// The callback is called from inside the work handed to ThreadManager, so it runs on
        /// whatever thread ThreadManager uses rather than on the caller's. A null callback just
        /// discards the result.
        /// </summary>
        public void ResponseOfAddFriendThread(string fid, int operation,EventHandler<BooleanEventArgs> callback)
        {
            ThreadManager.Shares.Start("ResponseOfAddFriend", () =>
            {
                bool success = ResponseOfAddFriend(fid, operation);
                if (callback != null)
                {
                    callback(this, new BooleanEventArgs(success));
                }
            });
        }
        #endregion

        #region 获取所有好友
        /// <summary>
        /// Fetches the friend list for the user's account and country and merges it into Friends by
        /// FriendID. A known id is updated in place, a new one is appended, and friends absent from
        /// the reply stay in the list. Entries that are not JSON objects or that build an invalid
        /// AirFriend are skipped.
        /// </summary>
        public void GetFriends()
        {
            try
            {
                var data = new JObject();
                data.Add(ConstantsString.UserJKey_AccountID, User?.AccountId ?? "");
                data.Add(ConstantsString.UserJKey_Country, User?.Country ?? "");

                string strData = data.ToString();
                strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);
                string Url = AirSetting.UrlFriend + ConstantsString.URL_GETfRIENDLISTEXT + strData;

                ExecuteResult execRet = WebHelper.Share.GetString(Url);
                if (execRet.NoError)
                {
                    string result = AirHelper.GetDecryptString(execRet.ToString(), AirCommon.Get_New_Key);

                    JsonObject root = JsonParser.ParseString(result);
                    if (root != null && root.ContainsKey(ConstantsString.Key_State) && root.ContainsKey(ConstantsString.ApiKey_Reason))
                    {
                        // When the state is not 1 nothing is merged, but the AfterGetFriend flag
                        // below is still set, because it only needs both keys to be present.
                        if (root.GetInt(ConstantsString.Key_State) == 1)
                        {
                            var req = root[ConstantsString.ApiKey_Reason] as JsonObject;
                            if (req != null && req.ContainsKey(ConstantsString.UserAndDeviceJKey_Value))
                            {
                                var lst = req[ConstantsString.UserAndDeviceJKey_Value] as JsonArray;

                                if (lst != null && lst.Count > 0)
                                {
                                    foreach (var item in lst)
                                    {
                                        if (item.JsonTypeCode == JsonTypeCode.Object)
                                        {
                                            var data2 = item as JsonObject;
                                            var friend = new AirFriend(data2);
                                            if (friend != null && friend.IsValid)
                                            {
                                                var old = Friends.Find(m => m.FriendID == friend.FriendID);
                                                if (old != null)
                                                {
                                                    old.Update(friend);
                                                }
                                                else
                                                {
                                                    //添加了新的好友
                                                    Friends.Add(friend);
                                                }

                                            }
                                        }
                                    }
                                    // FriendRefresh is raised whenever the value array has at
                                    // least one entry, even if none of the entries was valid.
                                    OnCallBack(AirMsgType.FriendRefresh);
                                }
                            }
                        }

                        // OR sets the flag, so a second successful call keeps AfterGetFriend. Once
                        // every state flag is present, cloud downloads and offline messages are
                        // fetched, which chains the startup sequence after the friend list.
                        User.UserState = User.UserState | AirUserStateEnum.AfterGetFriend;
                        if (User.UserState == AirUserStateEnum.All)
                        {
                            GetCloudDownload();
                            GetOffLineMsg();
                        }
                    }
                }
                else
                {
                    Log.Information(ConstantsString.Request_FriendList_Error, new object[] { execRet.ReturnCode, execRet.Message });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, ConstantsString.Request_FriendList_Error);
            }
        }

        /// <summary>
        /// 获取云下载信息
        /// </summary>
        public void GetCloudDownload()
        {
            // Queues a task on AirDataCollector with the cloud download URL; GetOffLineMsg below
            // does the same with the latest push message id as text.
            AirDataCollector.Instance.AddTask(GetCloudDownload,AirSetting.UrlCloudDownload);
        }
        public void GetOffLineMsg()
        {
            AirDataCollector.Instance.AddTask(GetOffLineMsg, AirConfig.Shares.LatestPushMid.ToString());
        }

        /// <summary>
        /// Hands GetFriends to ThreadManager under the name GetFriends instead of running it on the
        /// calling thread.
        /// </summary>
        public void GetFriendsThread()
        {
            ThreadManager.Shares.Add("GetFriends", GetFriends, true);
        }
        #endregion


        #region 删除好友

        /// <summary>
        /// fId;//朋友id
        /// </summary>
        /// <param name="fId"></param>
        public bool RemoveFriend(string fId)
        {
            // Deletes a friend by id. The encrypted payload is put into the URL_REMOVEFRIEND
            // format string rather than appended. The result is JSonHelper.IsStatSuccess on the
            // decrypted reply, or false after a logged transport error or exception.
            bool bRet = false;
            try
            {
                var data = new JObject();
                data.Add(ConstantsString.UserJKey_AccountID, User?.AccountId ?? "");
                data.Add(ConstantsString.UserJKey_FriendID, fId);
                data.Add(ConstantsString.UserJKey_DeviceID, DeviceID);
                data.Add(ConstantsString.UserJKey_DeviceType, 3);

                string strData = data.ToString();

                strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);
                string Url = AirSetting.UrlFriend + string.Format(ConstantsString.URL_REMOVEFRIEND, strData);

                ExecuteResult execRet = WebHelper.Share.GetString(Url);
                if (execRet.NoError)
                {
                    string result = AirHelper.GetDecryptString(execRet.ToString(), AirCommon.Get_New_Key);
                    bRet = JSonHelper.IsStatSuccess(result);
                }
                else
                {
                    Log.Information(ConstantsString.URL_REMOVEFRIEND_TITLE, new object[] { execRet.ReturnCode, execRet.Message });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, ConstantsString.URL_REMOVEFRIEND_TITLE);
            }
            return bRet;
        }
        #endregion

       
        #region 发送推荐邮件

        /// <summary>
        /// err receives the raw state. 1 is the only value that returns true, any other state is
        /// passed through, and 0 is also what a transport error, a reply without a state or an
        /// exception leaves behind.
        /// </summary>
        public bool SendReferrerMail(string fMail,out int err)
        {
            int errResult = 0;
            try
            {
                var data = new JObject();
                data.Add(ConstantsString.UserJKey_AccountID, User?.AccountId ?? "");
                data.Add(ConstantsString.UserJKey_FriendMail, fMail);

                string strData = data.ToString();
                strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);
                string Url = AirSetting.UrlFriend + string.Format(ConstantsString.URL_REFERRERMAIL, strData);


                ExecuteResult execRet = WebHelper.Share.GetString(Url);
                if (execRet.NoError)
                {
                    string result = AirHelper.GetDecryptString(execRet.ToString(), AirCommon.Get_New_Key);
                    JsonObject root = JsonParser.ParseString(result);
                    if (root != null && root.ContainsKey(ConstantsString.Key_State))
                    {
                        errResult = root.GetInt(ConstantsString.Key_State);
                    }
                }
                else
                {
                    Log.Information(ConstantsString.URL_REFERRERMAIL, new object[] { execRet.ReturnCode, execRet.Message });
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, ConstantsString.URL_REFERRERMAIL);
            }
            err = errResult;
            return errResult == 1;

        }
        #endregion

        #region sendMail
        /// <summary>
        /// The task list becomes a comma-joined CloudKey string and an object that maps each index
        /// to its file name. For example, keys a, b, c with names x, y, z give "a,b,c" and
        /// {"0":"x","1":"y","2":"z"}. An empty list sends an empty string and an empty object.
        /// Returns the reply's state, or 0 when it is missing or an exception is thrown.
        /// </summary>
        public int SendEmail(string email, string subject, string content, List<TaskInfo> lstTask)
        {
            int errResult = 0;
            try
            {
                string filekeys = string.Empty;
                JObject task_fn = new JObject();
                int i = 0;
                foreach (TaskInfo tInfo in lstTask)
                {
                    filekeys += tInfo.CloudKey;
                    // The comma goes after every key except the last, so the joined string has no
                    // trailing separator.
                    if (i < lstTask.Count - 1)
                        filekeys += ",";

                    task_fn.Add(i.ToString(), tInfo.FileName);
                    i++;
                }

                var data = new JObject();
                data.Add(ConstantsString.UserJKey_FriendMail, email);
                data.Add(ConstantsString.UserJKey_Title, subject);
                data.Add(ConstantsString.UserJKey_Content, content);
                data.Add(ConstantsString.UserJKey_CloudKey, filekeys);
                data.Add(ConstantsString.UserJKey_TaskInfo, task_fn);
                data.Add(ConstantsString.UserJKey_AccountID, User?.AccountId ?? "");
                data.Add(ConstantsString.UserJKey_Language, AirConfig.Shares.CLanguageName);

                string strData = data.ToString(Formatting.None);
                strData = AirHelper.GetEncryptString(strData, AirCommon.Get_New_Key);

                // The encrypted payload travels as a form field in a POST body to UrlSendByEmail
                // instead of in the URL as the other calls do.
                System.Collections.Specialized.NameValueCollection dataDict = new System.Collections.Specialized.NameValueCollection();
                dataDict.Add(ConstantsString.ApiKey_Data, strData);

                byte[] data2 = WebEncode.CollectionToBytes(dataDict);
                var res = WebHelper.Share.PostData(AirSetting.UrlSendByEmail, data2, 20, 1, true);

                // The reply is decrypted without first checking res for an error; if the text does
                // not parse to an object with a state, errResult stays 0.
                string resText = AirHelper.GetDecryptString(res.ToString(), AirCommon.Get_New_Key);
                JsonObject root = JsonParser.ParseString(resText);
                if (root != null && root.ContainsKey(ConstantsString.Key_State))
                {
                    errResult = root.GetInt(ConstantsString.Key_State);
                }

                // Records a Mail statistic for every attempt that gets this far, with success
                // meaning state 1. The error text is empty when the transport code is Success and
                // is the code's text otherwise.
                AirDataCollector.Instance.SendDeviceOpStat(AirDeviceOpStatEnum.Mail, errResult == 1, -71000,
                    User, null, res.Code == ResultCode.Success ? string.Empty : res.Code.ToString(), false);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, ConstantsString.SendByEmail_Title);
            }
            return errResult;
        }
        #endregion
    }
}
