/*
 * Runs a single transfer described by a TaskInfo. That transfer is one of: a text message, a file
 * or folder sent to a LAN peer over a length-prefixed TCP exchange, or a cloud upload or download
 * that first gets upload credentials from an encrypted auth request and then posts through an
 * NSUrlConnection or a block-upload client. Start runs bkw_DoWork on a BackgroundWorker, and
 * bkw_DoWork picks the path from the task's type, cloud and directory flags and the device's
 * network state. Every path reports by setting task.Status and raising TaskUpdate with the same
 * task object. Connection and block-client callbacks come back through TaskAction_TaskUpdate,
 * which throttles progress notices to about one a second and calls StopHalf on a terminal status.
 * The NSUC and BlkBlock fields hold whichever network worker is active so that Cancel, Stop and
 * StopHalf can tear it down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Foundation;
using Newtonsoft.Json;

namespace GarroVik
{
    /// <summary>
    /// Owns the network work for one TaskInfo and reports its state changes to TaskUpdate
    /// subscribers. The instance is meant to be started once; a second Start would run bkw_DoWork
    /// again on the same task.
    /// </summary>
    public class TaskAction
    {
        /// <summary>
        /// Backing delegate for the TaskUpdate event. NotifyTaskInfo invokes it directly, and the
        /// second constructor can seed it.
        /// </summary>
        private TaskActionDelegate TaskActionEvent;

        /// <summary>
        /// A plain NSObject kept only for BeginInvokeOnMainThread, so NSUrlConnection can be
        /// created and started on the main thread.
        /// </summary>
        private NSObject NSUI = new NSObject();
        /// <summary>
        /// The connection opened for single-request cloud transfers. It is assigned inside the
        /// main-thread callback and cancelled, disposed and cleared by StopHalf.
        /// </summary>
        private NSUrlConnection NSUC;

        /// <summary>
        /// Start time used for speed and for the one-second progress throttle. The cloud paths
        /// reset it just before uploading, and the LAN and folder paths reset it just before
        /// connecting or sending.
        /// </summary>
        private DateTime DateTimeBeginValue = DateTime.Now;
        /// <summary>
        /// Seconds, measured from DateTimeBeginValue, at which progress was last reported. A new
        /// report is made only once the elapsed time is at least 1.0 past this value.
        /// </summary>
        private double ProgressCostTime;

        private TaskInfo task;

        /// <summary>
        /// Block-upload client used when task.IsBlock is set. StopHalf stops it and clears it.
        /// </summary>
        private BlkputClient BlkBlock;

        /// <summary>
        /// Passed to TBUrlConnectionDelegate only on the remote-support upload path. The other
        /// cloud path passes task.IsCloud &amp;&amp; task.IsDownload instead.
        /// </summary>
        public bool GatherData = true;

        /// <summary>
        /// The cloud, text, folder and LAN paths all call members on this, so it must be assigned
        /// before Start.
        /// </summary>
        public AirSocket Socket;

        /// <summary>
        /// Subscriptions go through a compare-and-swap loop, so concurrent add and remove calls
        /// from different threads do not lose each other's handlers.
        /// </summary>
        public event TaskActionDelegate TaskUpdate
        {
            add
            {
                // The current delegate is read once. Each retry then uses the value
                // CompareExchange returned, so a change made by another thread between the read
                // and the swap is folded in rather than overwritten.
                TaskActionDelegate taskActionDelegate = this.TaskActionEvent;
                TaskActionDelegate taskActionDelegate2;
                do
                {
                    taskActionDelegate2 = taskActionDelegate;
                    TaskActionDelegate value2 = (TaskActionDelegate)Delegate.Combine(taskActionDelegate2, value);
                    // CompareExchange stores the combined delegate only if the field still holds
                    // what was combined from. Otherwise it returns the newer value and the loop
                    // runs again.
                    taskActionDelegate = System.Threading.Interlocked.CompareExchange<TaskActionDelegate>(ref this.TaskActionEvent, value2, taskActionDelegate2);
                } while (taskActionDelegate != taskActionDelegate2);
            }
            remove
            {
                // Same retry pattern as add, using Delegate.Remove. Removing a handler that is not
                // subscribed leaves the field as it was.
                TaskActionDelegate taskActionDelegate = this.TaskActionEvent;
                TaskActionDelegate taskActionDelegate2;
                do
                {
                    taskActionDelegate2 = taskActionDelegate;
                    TaskActionDelegate value2 = (TaskActionDelegate)Delegate.Remove(taskActionDelegate2, value);
                    taskActionDelegate = System.Threading.Interlocked.CompareExchange<TaskActionDelegate>(ref this.TaskActionEvent, value2, taskActionDelegate2);
                } while (taskActionDelegate != taskActionDelegate2);
            }
        }

        public TaskInfo Task
        {
            get
            {
                return task;
            }
        }

        /// <summary>
        /// Links the task back to this action through task.TaskAction. A call with only a task
        /// resolves to this overload, because C# prefers a candidate that needs no omitted optional
        /// parameters.
        /// </summary>
        public TaskAction(TaskInfo task)
        {
            this.task = task;
            task.TaskAction = this;
        }

        /// <summary>
        /// Does not set task.TaskAction, unlike the single-argument constructor. A non-null
        /// taskUpdate replaces the event delegate outright instead of being combined with existing
        /// handlers.
        /// </summary>
        public TaskAction(TaskInfo task, TaskActionDelegate taskUpdate = null)
        {
            this.task = task;

            if (taskUpdate != null)
            {
                TaskActionEvent = taskUpdate;
            }
        }

        /// <summary>
        /// Returns immediately; all work, including the initial Connecting status, happens on a
        /// thread-pool thread. No RunWorkerCompleted handler is attached, so callers learn the
        /// outcome only through TaskUpdate.
        /// </summary>
        public void Start()
        {
            BackgroundWorker bkw = new BackgroundWorker();
            bkw.DoWork += new DoWorkEventHandler(bkw_DoWork);
            bkw.RunWorkerAsync();
        }

        /// <summary>
        /// The status is set to Cancel before the connection and block client are torn down. Any
        /// callback raised during teardown therefore already sees a cancelled task. Stop uses the
        /// opposite order and reports Failed.
        /// </summary>
        public void Cancel()
        {
            UpdateStatus(TaskStatusEnum.Cancel);
            StopHalf();
        }

        /// <summary>
        /// Remote-support cloud transfer. For uploads it gets credentials from
        /// GetSaveTokenWithJson, which reads its cloud info from the first element of the
        /// post_data_map array. It then either hands off to BlkputClient or builds a multipart POST
        /// through UploadQiNiu. A download is a plain GET of task.Download_Url. Any exception is
        /// appended to task.Error and reported as Failed.
        /// </summary>
        private void StartGarroVikUploadTransfer()
        {
            try
            {
                // This path never applies the per-user size limit, whatever the task had before.
                task.SizeLimit = false;

                // When the account country matches the literal, block upload is forced for every
                // size. Otherwise a file goes to the block client once it reaches AWSBlockSize; a
                // file exactly at that size counts, because the test is >=.
                if (Socket.User.Country.Compare("COUNTRY_CODE"))
                {
                    task.IsBlock = true;
                } else
                {
                    task.IsBlock = task.FileSize >= AirConfig.Shares.AWSBlockSize;
                }
                NSMutableData postBody = new NSMutableData();

                NSMutableUrlRequest request = new NSMutableUrlRequest();
                request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
                // The timeout is in seconds for NSUrlRequest, so a stalled request gives up after
                // 20 seconds.
                request.TimeoutInterval = 20;

                // The status must be Start before GetSaveTokenWithJson runs, because that method
                // skips the network call for any other status.
                UpdateStatus(TaskStatusEnum.Start);

                if (task.IsDownload)
                {
                    string url = task.Download_Url;
                    request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
                    request.HttpMethod = "get";
                    request.Url = NSUrl.FromString(url);
                    Serilog.Log.Information("Android upload, cloud download->{0}", url);
                }
                else
                {
                    Serilog.Log.Information("Android transfer to mac: {0}-{1}", task.FileName, task.Device.Name);

                    request.HttpMethod = "post";
                    JsonObject curCloudInfo = null;
                    // Credentials are fetched unless the task already holds valid cloud info and
                    // is a block upload. A block upload with stored info resumes without a new
                    // auth round trip. A non-block upload fetches credentials every time.
                    if (!task.IsValid || !task.IsBlock)
                    {
                        string retJson = GetSaveTokenWithJson(task);
                        JsonObject jo = JsonParser.ParseString(retJson);
                        // A STATUS_CODE_KEY of 1 counts as success. A failed parse or any other
                        // code marks the task Failed. A successful reply with an empty or missing
                        // post_data_map array leaves curCloudInfo null and carries on.
                        if (jo != null && jo.GetInt("STATUS_CODE_KEY") == 1)
                        {
                            JsonArray nItemAry = jo.GetArray("post_data_map");
                            if (nItemAry != null && nItemAry.Count > 0)
                            {
                                // Only the first entry of post_data_map is used, because one file
                                // is sent per request.
                                curCloudInfo = nItemAry[0] as JsonObject;
                                task.Download_Url = curCloudInfo.GetString("https_post_url");
                                task.Thumb_Url = curCloudInfo.GetString("thumb_url");
                                // The server sends the expiry as seconds, and this converts it to
                                // local time for the task.
                                task.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds(curCloudInfo.GetLong("expire"));
                                // A has_data of 0 ends the task as complete without sending any
                                // bytes, unless it was cancelled or deleted meanwhile. The
                                // notification still fires so listeners see the completion.
                                if (curCloudInfo.GetInt("has_data") == 0 &&
                                    task.Status != TaskStatusEnum.Cancel && task.Status != TaskStatusEnum.Deleted)
                                {
                                    task.SetComplete();
                                    NotifyTaskInfo();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            UpdateStatus(TaskStatusEnum.Failed);
                            return;
                        }
                    }

                    // The timing is reset here, so auth latency is left out of the upload speed.
                    // Auth latency is kept separately in task.AuthCostTime.
                    DateTimeBeginValue = DateTime.Now;
                    ProgressCostTime = 0;
                    // Block uploads return from this method in every case. The single-request
                    // connection at the end is used only for downloads and non-block uploads.
                    if (task.IsBlock)
                    {
                        // Cloud info is parsed only when the task lacks valid info and a fresh
                        // response is at hand. With stored valid info the switch is skipped and
                        // the block client resumes directly.
                        if (!task.IsValid && curCloudInfo != null)
                        {
                            // The cloud provider name comes from the https_post_url field. The
                            // switch matches it case-sensitively, unlike UploadQiNiu, which
                            // lowercases it first.
                            task.CloudType = curCloudInfo.GetString("https_post_url");
                            switch (task.CloudType)
                            {
                                case "aws":
                                    SetBucketInfo(curCloudInfo.GetString("https_post_name"));
                                    if (!task.IsValid)
                                        UpdateStatus(TaskStatusEnum.Failed);
                                    break;
                                case "qiniu":
                                    if (!task.IsValid)
                                    {
                                        JsonObject jo = curCloudInfo["post_data_map"] as JsonObject;
                                        task.CloudKey = jo.GetString("key");
                                        task.CloudToken = jo.GetString("token");
                                    }
                                    break;
                                default:
                                    UpdateStatus(TaskStatusEnum.Failed);
                                    break;
                            }
                        }

                        // When the parsing above left the task invalid, it has already been marked
                        // Failed, and the method returns without starting the block client.
                        if (task.IsValid)
                        {
                            // The block client reports through TaskAction_TaskUpdate, which adds
                            // its BytesWritten to progress and calls StopHalf on a terminal
                            // status.
                            BlkBlock = new BlkputClient(task, TaskAction_TaskUpdate);
                            BlkBlock.Start();
                        }
                        return;
                    }

                    // Fills request.Url, the Content-Type header and postBody from the provider
                    // fields. On any exception it sets postBody to null, which the next check
                    // turns into Failed.
                    UploadQiNiu(curCloudInfo, ref postBody, ref request);

                    // This assignment bypasses UpdateStatus, so it takes effect even on a
                    // cancelled task, and the notification is raised by the branch below.
                    if (postBody == null)
                        task.Status = TaskStatusEnum.Failed;
                    if (task.Status == TaskStatusEnum.Failed
                        || task.Status == TaskStatusEnum.Completed)
                    {
                        NotifyTaskInfo();
                        return;
                    }

                    request.Body = postBody;
                }

                // A status other than Start, for example after a cancel during the auth call,
                // means no connection is opened.
                if (task.Status == TaskStatusEnum.Start)
                {
                    TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate(task, TaskAction_TaskUpdate, GatherData);
                    // The connection is created and started on the main thread, so its delegate
                    // callbacks are scheduled on the main run loop and not on this worker thread.
                    NSUI.BeginInvokeOnMainThread(() =>
                    {
                        NSUC = NSUrlConnection.FromRequest(request, connDelegate);
                        NSUC.Start();
                    });
                }
            }
            catch (Exception ex)
            {
                // The full exception text is added to task.Error, one entry per line. Earlier
                // errors on the task are kept.
                task.Error += ex.ToString() + Environment.NewLine;
                UpdateStatus(TaskStatusEnum.Failed);
                Serilog.Log.Warning(ex, "");
            }
        }

        /// <summary>
        /// Builds and sends the remote-support auth request. The JSON payload, which carries an
        /// encrypted file name and a single items entry, is serialized without indentation. It is
        /// encrypted with the Get_New_Key key, formatted into the auth URL and fetched with the
        /// session token. The method returns the decrypted response text. It returns an empty
        /// string when the task is not in Start state, when the response is empty, or when an
        /// exception is logged.
        /// </summary>
        private string GetSaveTokenWithJson(TaskInfo info)
        {
            string result = "";
            try
            {
                AirDevice device = info.Device;
                string url = AirSetting.UrlGetSOSUploadAuth;
                // With an invalid socket, user and source ids fall back to "0", so the request can
                // still be built. The URL formatting below reads Socket.User.AccountId without
                // that check.
                string userId = Socket.Invalid() ? "0" : Socket.User.AccountId;
                string sourceId = Socket.Invalid() ? "0" : Socket.DeviceID;
                string targetId = device.DeviceID;
                string targetType = (device.DeviceType == AirDeviceType.Android ? "phone" : "desktop");
                AirTransferFrom transferFrom = task.Device.TransferFrom;

                Newtonsoft.Json.Linq.JObject postString;

                Serilog.Log.Information("GetSaveToken file:{0} device:{1}", task.FilePath, device == null ? "acct" : device.Name);

                // The extension is lowercased without its dot, so "Clip.MOV" gives "mov". A file
                // with no extension gives an empty string, which becomes "other" in the item
                // below.
                string fileExtend = System.IO.Path.GetExtension(task.FileName).ToLower().TrimStart('.');
                postString = new Newtonsoft.Json.Linq.JObject();
                postString.Add("source_id", sourceId);
                postString.Add("id", userId);
                postString.Add("device_type", AirHelper.Device_Type);
                postString.Add("use_https", task.IsBlock);
                postString.Add("user_id", Socket.Invalid() ? "0" : Socket.User.Country);
                postString.Add("account_id", userId);
                postString.Add("target_id", targetId);
                postString.Add("target_type", "multi_mac");
                postString.Add("target_platform", targetType);
                postString.Add("user_name", Socket.Invalid() ? "" : Socket.User.NickName);
                postString.Add("source_type", (int)transferFrom);

                // The hash is computed only once per task and cached in task.CloudHash. A retried
                // upload of the same task reuses it, unlike GetSaveToken, which hashes the file on
                // every call.
                if (task.CloudHash.IsEmpty())
                {
                    task.CloudHash = FileHelper.GetFileHash(task.FilePath);
                }

                Newtonsoft.Json.Linq.JArray items = new Newtonsoft.Json.Linq.JArray();
                Newtonsoft.Json.Linq.JObject item = new Newtonsoft.Json.Linq.JObject();
                item.Add("content_type", fileExtend.IsEmpty() ? "other" : fileExtend);
                item.Add("origin_name", AirHelper.GetEncryptString(task.FileName, SeldeVia.Common.Get_New_Key));
                item.Add("hash", task.CloudHash);
                item.Add("total_size", task.FileSize);

                items.Add(item);
                postString.Add("items", items);

                // The whole payload is encrypted as one string, so the server receives no readable
                // field.
                string enctyptedTransferInfo = AirHelper.GetEncryptString(postString.ToString(Newtonsoft.Json.Formatting.None), SeldeVia.Common.Get_New_Key);

                // The auth URL is expected to hold two placeholders: {0} for the encrypted payload
                // and {1} for the account id.
                string dataUrl = string.Format(url, enctyptedTransferInfo, Socket.User.AccountId);
                Serilog.Log.Information("GetSaveToken path:{0}", dataUrl);

                result = string.Empty;
                // The request is sent only while the task is in Start state, so a task cancelled
                // before this point causes no network traffic.
                if (task.Status == TaskStatusEnum.Start)
                {
                    DateTime dateStart = DateTime.Now;
                    string ret = WebHelper.Share.GetString(dataUrl, Socket.SessionToken, 60, true, false).ToString();
                    DateTime dateStop = DateTime.Now;
                    var diffTime = (dateStop - dateStart);
                    // Records how long the auth request took, in milliseconds, truncated toward
                    // zero.
                    task.AuthCostTime = (int)diffTime.TotalMilliseconds;

                    Serilog.Log.Information("GetSaveToken return:{0}", ret);
                    // An empty reply returns an empty string, which the caller's JSON parse and
                    // status check turn into Failed.
                    if (string.IsNullOrEmpty(ret))
                    {
                        return string.Empty;
                    }
                    result = AirHelper.GetDecryptString(ret, SeldeVia.Common.Get_New_Key);
                    Serilog.Log.Information("GetSaveToken decrypt:{0}", result == null ? 0 : result.Length);
                }
            }
            catch (Exception ex)
            {

                Serilog.Log.Warning(ex, "GetSaveToken Eception");
            }

            return result;
        }

        /// <summary>
        /// Prepares a single multipart POST for the provider named in https_post_url. It sets the
        /// upload URL, a random boundary in Content-Type, and the provider's form fields. It stores
        /// the key and token on the task and builds the body from the file. The ref on request is
        /// never used to replace it; only its properties change.
        /// </summary>
        private void UploadQiNiu(JsonObject jo, ref NSMutableData body, ref NSMutableUrlRequest request)
        {
            try
            {
                var cloudToken = jo.GetObject("post_data_map");
                var CloudType = jo.GetString("https_post_url");
                task.CloudType = CloudType;

                string boundary = tbCommon.RandomBoundary();
                // The same boundary string must appear in the header and in the body built below,
                // or the server cannot split the form parts.
                request["Content-Type"] = "multipart/form-data; boundary=" + boundary;
                NameValueCollection post = new NameValueCollection();

                // The type is lowercased first, so "AWS" and "aws" both match here. An unknown
                // type adds no form fields and leaves request.Url unset, but a body is still
                // built.
                switch (CloudType.ToLower())
                {
                    case "qiniu":
                        {
                            string token = cloudToken["token"].ToString();
                            string key = cloudToken["key"].ToString();
                            post.Add("token", token);
                            post.Add("key", key);
                            task.CloudKey = key;
                            task.CloudToken = token;
                            request.Url = NSUrl.FromString(AirSetting.UrlQiniu);
                            break;
                        }
                    // The server-signed form fields are copied into the POST. The underscore names
                    // in the reply become hyphenated X-Amz form names. The signature doubles as
                    // task.CloudToken.
                    case "aws":
                        {
                            string url = cloudToken["upload_url"].ToString();
                            string key = cloudToken["key"].ToString();
                            string policy = cloudToken["policy"].ToString();
                            string XAmzCredential = cloudToken["X_amz_credential"].ToString();
                            string XAmzAlgorithm = cloudToken["X_amz_algorithm"].ToString();
                            string XAmzDate = cloudToken["X_amz_date"].ToString();
                            string JSessionId = cloudToken["JSESSIONID"].ToString();
                            string XAmzSignature = cloudToken["X_amz_signature"].ToString();
                            string TaskId = cloudToken["taskId"].ToString();
                            post.Add("key", key);
                            post.Add("policy", policy);
                            post.Add("X-Amz-Credential", XAmzCredential);
                            post.Add("X-Amz-Algorithm", XAmzAlgorithm);
                            post.Add("X-Amz-Date", XAmzDate);
                            post.Add("JSESSIONID", JSessionId);
                            post.Add("X-Amz-Signature", XAmzSignature);
                            post.Add("taskId", TaskId);
                            task.CloudKey = key;
                            task.CloudToken = XAmzSignature;
                            request.Url = NSUrl.FromString(url);
                            break;
                        }
                    // The upload URL is stored as task.CloudKey, because this provider returns no
                    // separate key.
                    case "tencent":
                        {
                            string token = cloudToken["token"].ToString();
                            string url = cloudToken["upload_url"].ToString();
                            post.Add("token", token);
                            task.CloudKey = url;
                            task.CloudToken = token;
                            request.Url = NSUrl.FromString(url);
                            break;
                        }
                }

                // The file is read into the multipart body together with the form fields. A read
                // failure ends in the catch below.
                body = WebHelper.Share.GetPostDataFromFile(task.FilePath, post, boundary);
            }
            catch (Exception ex)
            {
                // A null body is how failure is reported to the caller, which then marks the task
                // Failed.
                body = null;
                Serilog.Log.Warning(ex, "UploadQiNiu Exception:");
            }
        }

        /// <summary>
        /// General cloud transfer, used for log files and for every cloud task that is not remote
        /// support. Unlike the remote-support path, it applies the user's size limit, uses
        /// GetSaveToken and treats the whole auth reply as the cloud info. A reply without upload
        /// fields can also complete the task.
        /// </summary>
        private void StartFeedbackTransfer()
        {
            try
            {
                // With an invalid socket the limit is 0. Any task with SizeLimit set and a file of
                // at least 1 byte then stops with LengthLimit below.
                long limit = Socket.Invalid() ? 0 : Socket.UserMaxFileSize;
                // Log files always go through the block client and are never size-limited.
                if (task.TransferFrom == AirTransferFrom.LogFile)
                {
                    task.IsBlock = true;
                    task.SizeLimit = false;
                } else
                {
                    // The threshold that takes effect is QiniuBlockSize for the matching country
                    // and AWSBlockSize otherwise. The test is strictly greater, so a file exactly
                    // at the threshold is sent as one POST here.
                    task.IsBlock = task.FileSize > AirConfig.Shares.StartBlockSize;
                    if (Socket.User.Country.Compare("COUNTRY_CODE"))
                    {
                        task.IsBlock = task.FileSize > AirConfig.Shares.QiniuBlockSize;
                    }
                    else
                    {
                        task.IsBlock = task.FileSize > AirConfig.Shares.AWSBlockSize;
                    }
                }
                NSMutableData postBody = new NSMutableData();

                NSMutableUrlRequest request = new NSMutableUrlRequest();
                request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
                request.TimeoutInterval = 20;

                UpdateStatus(TaskStatusEnum.Start);

                if (task.IsDownload)
                {
                    string url = task.Url;
                    request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData;
                    request.HttpMethod = "get";
                    request.Url = NSUrl.FromString(url);
                    Serilog.Log.Debug("Android upload, cloud download->{0}", url);
                }
                else
                {
                    Serilog.Log.Information("Android transfer to mac: {0}-{1}", task.FileName, task.Device.Name);
                    // The limit is checked only for uploads, after Start has been reported, so
                    // listeners see Start and then LengthLimit.
                    if (task.SizeLimit && task.FileSize > limit)
                    {
                        UpdateStatus(TaskStatusEnum.LengthLimit);
                        return;
                    }
                    request.HttpMethod = "post";
                    JsonObject curCloudInfo = null;
                    // Skips the auth call only for a block upload whose task already has cloud
                    // info, which lets a resumed block upload continue with its stored key and
                    // token.
                    if (!task.HasCloudInfo || !task.IsBlock)
                    {
                        string retJson = GetSaveToken(task);
                        JsonObject jo = JsonParser.ParseString(retJson);
                        // Unlike the remote-support path, the whole reply object is the cloud
                        // info, and it must carry both https_post_url and post_data_map.
                        curCloudInfo = jo;
                        if (jo == null || !jo.ContainsKey("https_post_url") || !jo.ContainsKey("post_data_map"))
                        {
                            // A reply without upload fields is still a success when
                            // JSonHelper.IsStatSuccess accepts it. The task is then completed
                            // without uploading, given a seven-day expiry, and saved through the
                            // socket. Any other reply marks it Failed. A cancelled or deleted task
                            // keeps its status, but listeners are still notified.
                            if ((task.Status != TaskStatusEnum.Cancel && task.Status != TaskStatusEnum.Deleted))
                            {
                                if (JSonHelper.IsStatSuccess(retJson))
                                {
                                    Serilog.Log.Information("Android upload Feedback: {0}->szLimit, set completed", task.FileName);
                                    task.SetComplete();
                                    task.ExpireTime = DateTime.Now.AddDays(7);
                                    task.CloudType = jo.GetString("https_post_url");
                                    task.CloudKey = jo.GetString("key");
                                    if (!Socket.Invalid())
                                    {
                                        Socket.SaveGarroVikTeamMsg(task);
                                    }
                                }
                                else
                                {
                                    task.Status = TaskStatusEnum.Failed;
                                }
                            }
                            NotifyTaskInfo();
                            return;
                        }
                    }

                    DateTimeBeginValue = DateTime.Now;
                    ProgressCostTime = 0;

                    // CloudType is updated only from a fresh reply. A resumed block upload keeps
                    // the type already stored on the task.
                    if (curCloudInfo != null && curCloudInfo.ContainsKey("https_post_url"))
                    {
                        task.CloudType = curCloudInfo.GetString("https_post_url");
                    }

                    if (task.IsBlock)
                    {
                        // Provider fields are parsed only when the task has no cloud info yet.
                        // This case can only follow a fresh auth reply, because the auth step is
                        // skipped only when cloud info exists.
                        if (!task.HasCloudInfo)
                        {
                            switch (task.CloudType)
                            {
                                case "aws":
                                    SetBucketInfo(curCloudInfo.GetString("https_post_name"));
                                    if (!task.HasCloudInfo)
                                        UpdateStatus(TaskStatusEnum.Failed);
                                    break;
                                case "qiniu":
                                    if (!task.HasCloudInfo)
                                    {
                                        JsonObject jo1 = curCloudInfo["post_data_map"] as JsonObject;
                                        task.CloudKey = jo1.GetString("key");
                                        task.CloudToken = jo1.GetString("token");
                                    }
                                    break;
                                default:
                                    UpdateStatus(TaskStatusEnum.Failed);
                                    break;
                            }
                        }
                        if (task.HasCloudInfo)
                        {
                            // The block client is given no callback in its constructor. Instead,
                            // TaskAction_TaskUpdate is subscribed through its event before Start,
                            // so no early report is missed.
                            BlkBlock = new BlkputClient(task, null);
                            BlkBlock.TaskUpdate += new TaskActionDelegate(TaskAction_TaskUpdate);
                            BlkBlock.Start();
                        }
                        return;
                    }

                    // Fills postBody and the request from the reply. It sets postBody to null on
                    // any missing field, which marks the task Failed below.
                    UploadFileToStorage(curCloudInfo, ref postBody, ref request);

                    if (postBody == null)
                        task.Status = TaskStatusEnum.Failed;
                    if (task.Status == TaskStatusEnum.Failed
                        || task.Status == TaskStatusEnum.Completed)
                    {
                        NotifyTaskInfo();
                        return;
                    }
                    request.Body = postBody;
                }

                if (task.Status == TaskStatusEnum.Start)
                {
                    Serilog.Log.Debug("Android transfer to mac: {0}-{1}-{2}-{3}", task.FileName, request.Url, task.IsDownload, task.Device != null ? task.Device.Name : "");

                    // Progress is gathered from the connection only for cloud downloads. For
                    // uploads the delegate's updates still reach TaskAction_TaskUpdate, which does
                    // its own byte counting.
                    TBUrlConnectionDelegate connDelegate = new TBUrlConnectionDelegate(task, null, task.IsCloud && task.IsDownload);
                    connDelegate.TaskUpdate += new TaskActionDelegate(TaskAction_TaskUpdate);
                    NSUI.BeginInvokeOnMainThread(() =>
                    {
                        NSUC = NSUrlConnection.FromRequest(request, connDelegate);
                        NSUC.Start();
                    });
                }
            }
            catch (Exception ex)
            {
                task.Error += ex.ToString() + Environment.NewLine;
                UpdateStatus(TaskStatusEnum.Failed);
                Serilog.Log.Warning(ex, "");
            }
        }

        private void FileTransferTransferEnd(TaskInfo info, EventArgs args)
        {
        }

        /// <summary>
        /// Sends one entry of a LAN transfer over an already connected socket. Each exchange is a
        /// 4-byte big-endian length, a UTF-8 JSON header and a 4-byte reply code. For a regular
        /// file, the bytes follow and a second reply code is read. The method returns true only
        /// when the peer accepts the entry and, for files, confirms receipt. A folder transfer
        /// calls it once per child and sets the final status from the results.
        /// </summary>
        private bool SendFollowInfo(System.Net.Sockets.Socket socket, string name, TaskType type)
        {
            bool result = false;
            try
            {
                // Only the first call of a transfer reports Start. Calls for folder children and
                // the closing FolderEnd leave the status as it is.
                if (type == TaskType.File || type == TaskType.FolderStart)
                {
                    UpdateStatus(TaskStatusEnum.Start);
                }

                // Folder entries are resolved against the folder on disk by swapping the leading
                // FileName part for FilePath. For example, FilePath "/u/Docs", FileName "Docs" and
                // name "Docs/a.txt" give "/u/Docs/a.txt".
                string curFilePath = type == TaskType.File ? name : task.FilePath + name.Substring(task.FileName.Length);
                FileInfo fileInfo = new FileInfo(curFilePath);
                // Any path that is not an existing regular file, including a missing one, is
                // treated as a directory. Only the header is sent for it.
                bool isDir = !fileInfo.Exists;

                string accountId = string.Empty;
                string sourceId = string.Empty;

                if (Socket.IsValid())
                {
                    accountId = Socket.User.AccountId;
                    sourceId = Socket.DeviceID;
                }

                Newtonsoft.Json.Linq.JObject followInfo = new Newtonsoft.Json.Linq.JObject();
                // For plain transfers the peer identifies the sender by account id. Every other
                // transfer kind identifies it by device id.
                followInfo.Add("uiUserId", (task.TransferFrom == AirTransferFrom.Transfer) ? accountId : sourceId);
                followInfo.Add("source_id", sourceId);
                followInfo.Add("batch_id", task.BatchIdentity.ToLong());
                followInfo.Add("source_name", (type == TaskType.File ? fileInfo.Name : name));
                // A directory reports the folder's total size only on FolderStart and 0 for inner
                // directories. A file reports its own length.
                followInfo.Add("source_size", (isDir ? (type == TaskType.FolderStart ? task.FileSize : 0) : fileInfo.Length));
                followInfo.Add("device_type", 3);
                followInfo.Add("transmission_type", (int)task.TransferFrom);
                followInfo.Add("package_type", (int)type);

                followInfo.Add("source_type", isDir ? 1 : 0);

                followInfo.Add("total_size", task.FileSize);

                followInfo.Add("identify", task.Identify.ToLong());
                followInfo.Add("user_name", SeldeVia.Common.GetComputerName());

                // Status codes sent to the peer: 5 when the task is cancelled, 6 for a nearby
                // retry, 4 otherwise.
                followInfo.Add("transfer_status", task.IsCancelled ? 5 : (task.IsNearbyRetry ? 6 : 4));

                string sendString = followInfo.ToString();
                byte[] bheader = System.Text.Encoding.UTF8.GetBytes(sendString);

                // The length prefix is the header's byte count, not its character count, so
                // multi-byte UTF-8 text is framed correctly.
                int byte_len = bheader.Length;
                // BitConverter gives host byte order. Reversing it on a little-endian host yields
                // big-endian, so a 300-byte header goes out as 00 00 01 2C.
                byte[] bcount = System.BitConverter.GetBytes(byte_len);
                Array.Reverse(bcount);

                socket.Send(bcount, 0, bcount.Length, SocketFlags.None);
                Serilog.Log.Information("Lan File Transfer Send byte_len:{0}", byte_len);

                socket.Send(bheader, 0, bheader.Length, SocketFlags.None);
                Serilog.Log.Information("Lan File Transfer Send:{0}", sendString);

                // The reply is a 4-byte big-endian integer, reversed the same way as the prefix
                // and cast to TaskReplyType.
                byte[] bRetLength = new byte[4];
                socket.Receive(bRetLength, 0, bRetLength.Length, SocketFlags.None);
                Array.Reverse(bRetLength);
                TaskReplyType reply = (TaskReplyType)System.BitConverter.ToInt32(bRetLength, 0);

                Serilog.Log.Information("Lan File Transfer reply:{0} {1} file:{2}", reply, bRetLength.Length, curFilePath);
                // A refusal maps to a specific status where one exists and returns false.
                // NotEnoughSpace also sets a flag on the task, so the folder loop can stop without
                // overwriting the status with Failed.
                if (reply != TaskReplyType.Success)
                {
                    if (reply == TaskReplyType.NotEnoughSpace)
                    {
                        task.NotEnoughSpace = true;
                        UpdateStatus(TaskStatusEnum.SocketFailed);
                    }
                    else if (reply == TaskReplyType.Verifying)
                    {
                        UpdateStatus(TaskStatusEnum.SocketFailed);
                    }
                    else if (reply == TaskReplyType.Cancelled)
                    {
                        UpdateStatus(TaskStatusEnum.CancelledByOther);
                    }
                    else if (reply == TaskReplyType.NotPermissions)
                    {
                        UpdateStatus(TaskStatusEnum.NotPermissions);
                    }
                    else if (reply == TaskReplyType.NotRemoteAccess)
                    {
                        UpdateStatus(TaskStatusEnum.NotRemoteAccess);
                    }
                    else
                    {
                        UpdateStatus(TaskStatusEnum.Failed);
                    }

                    return false;
                }

                result = true;

                // For a cancelled task only the header, with transfer status 5, is sent. The file
                // bytes are skipped and the call counts as a success.
                if (task.IsCancelled)
                {
                    return true;
                }

                // Directories end here with result true, because no data or second reply follows
                // their header.
                if (!isDir)
                {
                    Serilog.Log.Information("Lan File Transfer file:{0}", curFilePath);
                    result = false;
                    ProgressCostTime = 0;

                    // index is the stream position reached by reading, and findex counts the bytes
                    // the socket has accepted. poolTarget is the whole task size, so for a folder
                    // the percentage covers all children, not this one file.
                    long index = 0;
                    long findex = 0;
                    long poolTarget = task.FileSize;
                    int bufferSize = AirConfig.Shares.TransferBufferSize;

                    try
                    {
                        using (FileStream fileStream = new FileStream(curFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                        {
                            // TransferBufferSize is counted in KiB, so a setting of 64 gives a
                            // 65,536-byte buffer.
                            byte[] buff = new byte[1024 * bufferSize];

                            while (true)
                            {
                                if (task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted)
                                {
                                    return false;
                                }

                                // When the socket accepted less than was read, the stream is
                                // rewound to the first unsent byte before the next read. For
                                // example, reading 65,536 bytes of which Send takes 40,000 leaves
                                // index 65,536 and findex 40,000, so the next pass seeks to
                                // 40,000.
                                if (findex != index && findex <= fileStream.Length)
                                {
                                    index = findex;
                                    fileStream.Seek(findex, System.IO.SeekOrigin.Begin);
                                }

                                int nsentSize = fileStream.Read(buff, 0, buff.Length);
                                if (nsentSize <= 0)
                                {
                                    Serilog.Log.Information("SendFileCompleted file: {0}", curFilePath);
                                    break;
                                }

                                index += nsentSize;

                                // Progress counts bytes the socket accepted, not bytes read, so a
                                // rewound chunk is not counted twice.
                                int re = socket.Send(buff, 0, nsentSize, SocketFlags.None);
                                findex += re;
                                task.ProgressSize += re;

                                double curCostTime = DateTimeHelper.GetCostSeconds(DateTimeBeginValue);
                                // Progress is reported at most once per second of wall-clock time.
                                // A quick file may finish without any report of its own.
                                if (curCostTime - ProgressCostTime >= 1.0)
                                {
                                    ProgressCostTime = curCostTime;
                                    // An integer percentage of the task total. For example, 30 MB
                                    // sent of 120 MB gives 25. The average speed is the bytes sent
                                    // since DateTimeBeginValue divided by the elapsed seconds.
                                    int progress = (int)(task.ProgressSize * 100L / poolTarget);
                                    double avgSpeed = (task.ProgressSize / curCostTime);

                                    task.ProgressValue = progress;
                                    task.Speed = FileHelper.FormatFileSizeForSpeed((long)avgSpeed) + "/s";

                                    if (task.IsNotCancel)
                                        NotifyTaskInfo();
                                }
                            }
                        }

                        // After the last byte, the peer sends a second reply code. Only Success
                        // from this reply makes the file transfer count as done.
                        if (task.Status != TaskStatusEnum.Cancel)
                        {
                            try
                            {
                                byte[] bRepLength = new byte[4];
                                socket.Receive(bRepLength, 0, bRepLength.Length, SocketFlags.None);
                                Array.Reverse(bRepLength);
                                reply = (TaskReplyType)System.BitConverter.ToInt32(bRepLength, 0);
                                Serilog.Log.Information("RepLength:{0} {1} file:{2}", reply, bRepLength.Length, curFilePath);
                                result = (reply == TaskReplyType.Success);
                            }
                            catch (SocketException se)
                            {
                                if (socket != null)
                                {
                                    Serilog.Log.Information("Can receive: {0}", socket.Connected);
                                }
                                Serilog.Log.Warning(se, "");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Warning(ex.ToString(), "");
                    }
                }

                // A failed single file marks the task Failed. A failed folder entry leaves the
                // status to the folder loop. Completed is set for a single file or for the
                // FolderEnd marker, never for folder children.
                if (!result)
                {
                    if (type == TaskType.File)
                    {
                        UpdateStatus(TaskStatusEnum.Failed);
                    }
                }
                else
                {
                    if (type == TaskType.File || type == TaskType.FolderEnd)
                    {
                        UpdateStatus(TaskStatusEnum.Completed);
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(TaskStatusEnum.SocketFailed);
                Serilog.Log.Information("Lan File Transfer exception:{0}", task.FilePath);
                Serilog.Log.Warning(ex, "");
            }

            return result;
        }

        /// <summary>
        /// Sends a text message. The task is reported Completed (which frees its device's slot in
        /// the queue) and the callback fires before delivery, so a failure below has to report
        /// again.
        /// </summary>
        private void StopLivingMsgThread()
        {
            // Registers the device id and message body with the shared config before anything is
            // sent.
            AirConfig.Shares.AddFileNotifyFilter(task.Device.DeviceID, task.Body);

            UpdateStatus(TaskStatusEnum.Completed);
            Socket.OnTextCallBack(task);
            bool result = false;
            // Only LAN devices get a direct attempt. Other devices leave result false and go
            // straight to the fallback below.
            if (task.Device.IsLan())
            {
                System.Net.Sockets.Socket socket = null;
                try
                {
                    // The connect wait is 5,000 ms. ConnectToDevice returns the socket even when
                    // it failed to connect, so the Connected check decides whether to send.
                    socket = ConnectToDevice(task.Device.NetOption.IPAddress, task.Device.NetOption.FilePort, 5000);
                    if (socket.Connected)
                    {
                        string userid = string.Empty;
                        string sourceid = string.Empty;
                        string username = string.Empty;
                        string nickname = string.Empty;

                        if (!Socket.Invalid())
                        {
                            userid = Socket.User.AccountId;
                            sourceid = Socket.DeviceID;
                            username = Socket.User.Account;
                            nickname = Socket.User.NickName;
                        }
                        Newtonsoft.Json.Linq.JObject jo_sour = new Newtonsoft.Json.Linq.JObject();
                        jo_sour.Add("id", userid);
                        jo_sour.Add("acct", username);
                        jo_sour.Add("name", nickname);
                        jo_sour.Add("target_name", SeldeVia.Common.GetComputerName());
                        jo_sour.Add("device_type", "android");
                        jo_sour.Add("ip", SeldeVia.Common.GetIPAddress());
                        jo_sour.Add("port", AirFileServer.FILE_SERVER_PORT.ToInt32());

                        Newtonsoft.Json.Linq.JObject jo = new Newtonsoft.Json.Linq.JObject();
                        jo.Add("uiUserId", userid);
                        jo.Add("source_id", sourceid);
                        jo.Add("device_type", 3);
                        jo.Add("package_type", 4);
                        jo.Add("transmission_type", (int)task.TransferFrom);
                        jo.Add("identify", task.Identify.ToLong());
                        jo.Add("protocol_version", SeldeVia.Common.GetVersionNumber());
                        jo.Add("source", jo_sour);

                        Newtonsoft.Json.Linq.JObject ntfData = new Newtonsoft.Json.Linq.JObject();
                        ntfData.Add("user_name", SeldeVia.Common.GetComputerName());
                        ntfData.Add("msg", task.Body);
                        ntfData.Add("message_type", 0);
                        // ntf_data is embedded as a serialized JSON string, not a nested object,
                        // so the peer parses it a second time.
                        jo.Add("ntf_data", ntfData.ToString());

                        string sendString = jo.ToString();
                        byte[] bheader = System.Text.Encoding.UTF8.GetBytes(sendString);

                        int byte_len = bheader.Length;
                        byte[] bcount = System.BitConverter.GetBytes(byte_len);
                        Array.Reverse(bcount);
                        socket.Send(bcount, 0, bcount.Length, SocketFlags.None);
                        Serilog.Log.Information("Lan File Transfer Send byte_len:{0}", byte_len);
                        socket.Send(bheader, 0, bheader.Length, SocketFlags.None);
                        Serilog.Log.Information("Lan File Transfer Send:{0}", sendString);

                        byte[] bRetLength = new byte[4];
                        socket.Receive(bRetLength, 0, bRetLength.Length, SocketFlags.None);
                        Array.Reverse(bRetLength);
                        TaskReplyType reply = (TaskReplyType)System.BitConverter.ToInt32(bRetLength, 0);
                        Serilog.Log.Information("Lan File Transfer reply:{0} {1}", reply, bRetLength.Length);
                        // Delivery counts only when the peer answers Success. Any other code, or
                        // an exception, falls back below.
                        result = (reply == TaskReplyType.Success);
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "");
                }
                finally
                {
                    // The socket is closed only if it is still connected. A failed connection
                    // attempt leaves it as it is.
                    if (socket != null && socket.Connected)
                    {
                        socket.Close();
                    }
                }
            }

            // Nearby transfers have no cloud fallback. The task is set to Failed directly,
            // bypassing the cancel check in UpdateStatus, and the text callback fires a second
            // time with that status.
            if (!result && Socket != null)
            {
                if (task.TransferFrom == AirTransferFrom.Nearby)
                {
                    task.Status = TaskStatusEnum.Failed;
                    Socket.OnTextCallBack(task);
                    return;
                }

                Serilog.Log.Information("Lan File Transfer Msg->Can't Send, Need cloud.");
                string nameGuid = "UploadTextMsg" + SeldeVia.Common.NewGuid();
                // The cloud send runs on its own named thread under a fresh GUID, so this worker
                // returns at once.
                ThreadManager.Shares.Start(nameGuid, () => TransferFormCloudSocketSendText());
            }
        }

        /// <summary>
        /// Sends a folder over a TCP connection to the device's file port as a sequence of
        /// SendFollowInfo exchanges on one socket. The sequence is FolderStart, then each child,
        /// then FolderEnd. If the connection fails, the task is switched to cloud with retry
        /// disabled and marked Failed.
        /// </summary>
        private void BeginBluetoothTransfer(AirDevice device)
        {
            try
            {
                Serilog.Log.Information("BeginBluetoothTransfer file:{0}", task.FileName);
                DateTimeBeginValue = System.DateTime.Now;

                UpdateStatus(TaskStatusEnum.Start);

                System.Net.Sockets.Socket socket = ConnectToDevice(device.NetOption.IPAddress, device.NetOption.FilePort, 5000);
                // The connection failure also sets IsCloud, so anything that later inspects the
                // task sees it as a cloud transfer.
                if (socket == null || !socket.Connected)
                {
                    task.IsCloud = true;
                    task.AllowsRetry = false;
                    UpdateStatus(TaskStatusEnum.Failed);
                    return;
                }

                // The child list and the total size are computed once and kept on the task. A
                // restarted task reuses them instead of walking the folder again.
                if (task.Children == null)
                { 
                    List<string> childrenPaths = new List<string>();
                    task.FileSize = FileHelper.GetChildrenPath(ref childrenPaths, task.FilePath, null);
                    task.Children = childrenPaths;
                }

                // The loop runs Count + 1 times. Children[0] is sent as the FolderStart marker at
                // i == 0 and again as FolderEnd at i == Count. Only indexes 1 to Count−1 go out as
                // FolderTransfer entries, so with 4 children the order is start, 1, 2, 3, end. An
                // empty list makes Children[0] throw, and the catch below logs it.
                for (int i = 0; i <= task.Children.Count; i++)
                {
                    bool succeed = false;

                    if (task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Failed)
                    {
                        Serilog.Log.Information("cur task Status:{0} break");
                        break;
                    }

                    if (socket.Connected)
                    {
                        // Only the end markers share the same path, so the peer can match
                        // FolderEnd to the FolderStart it received.
                        if (i == 0 || i == task.Children.Count)
                        {
                            succeed = SendFollowInfo(socket, task.Children[0], (i == 0 ? TaskType.FolderStart : TaskType.FolderEnd));
                        }
                        else
                        {
                            succeed = SendFollowInfo(socket, task.Children[i], TaskType.FolderTransfer);
                        }
                    }

                    if (!succeed)
                    {
                        // NotEnoughSpace and CancelledByOther keep the more specific status that
                        // SendFollowInfo set. Every other failure, including a dropped socket,
                        // ends as Failed.
                        if (task.NotEnoughSpace)
                        {
                            Serilog.Log.Information("Bluetooth ... NotEnoughSpace");
                            break;
                        }

                        if (task.Status == TaskStatusEnum.CancelledByOther)
                        {
                            break;
                        }

                        Serilog.Log.Information("BluetoothTransfer ... normal failed");
                        UpdateStatus(TaskStatusEnum.Failed);
                        break;
                    }
                }
                Serilog.Log.Information("BluetoothTransfer ... normal break.");
                socket.Close();
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "");
            }
        }

        /// <summary>
        /// Tears down the network work first and then reports Failed, the opposite order to Cancel.
        /// The status change is ignored if the task is already cancelled.
        /// </summary>
        public void Stop()
        {
            StopHalf();
            UpdateStatus(TaskStatusEnum.Failed);
        }

        /// <summary>
        /// Safe to call repeatedly, since each worker is released only if present and then cleared.
        /// It does not change the task status.
        /// </summary>
        private void StopHalf()
        {
            if (NSUC != null)
            {
                NSUC.Cancel();
                NSUC.Dispose();
                NSUC = null;
            }

            if (BlkBlock != null)
            {
                BlkBlock.Stop();
                BlkBlock = null;
            }
        }

        /// <summary>
        /// Creates a blocking IPv4 TCP socket with large buffers and 20-second send and receive
        /// timeouts. It connects asynchronously but waits at most timeout milliseconds. The socket
        /// is returned whether or not it connected, so callers must check Connected.
        /// </summary>
        private System.Net.Sockets.Socket ConnectToDevice(string ip, int port, int timeout)
        {
            int nBufferLength = AirConfig.Shares.TransferBufferSize;
            Serilog.Log.Information("ConnectToDevice ip:{0} port:{1}", ip, port);
            System.Net.Sockets.Socket socket = null;

            socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // 1 MiB buffers are tried first. If the platform rejects that size, 30,720 bytes
                // is used instead.
                socket.SendBufferSize = 1048576;
            }
            catch (Exception e)
            {
                socket.SendBufferSize = 30720;
                Serilog.Log.Warning("{0}", e);
            }

            try
            {
                socket.ReceiveBufferSize = 1048576;
            }
            catch (Exception e)
            {
                socket.ReceiveBufferSize = 30720;
                Serilog.Log.Warning("{0}", e);
            }

            // These timeouts apply to the blocking Send and Receive calls in SendFollowInfo and
            // the text path, so a silent peer fails a call after 20 seconds.
            socket.ReceiveTimeout = 20000;
            socket.SendTimeout = 20000;

            socket.Blocking = true;

            try
            {
                ManualResetEvent waitEvent = new ManualResetEvent(false);
                // The callback only signals the wait. Connection success or failure is read
                // afterwards from socket.Connected.
                socket.BeginConnect(ip, port, (ar) =>
                {
                    waitEvent.Set();
                }, null);
                waitEvent.WaitOne(timeout);
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "");
            }

            // On timeout the socket comes back unconnected. Callers treat that as a failed
            // connection.
            return socket;
        }

        /// <summary>
        /// Shared callback for BlkputClient and TBUrlConnectionDelegate. For uploads in progress it
        /// adds each report's BytesWritten to the task's running total. It recomputes percentage
        /// and speed at most once a second and notifies listeners. It stops the network workers
        /// once a report carries a terminal status.
        /// </summary>
        private void TaskAction_TaskUpdate(TaskInfo info, EventArgs e)
        {
            // Download progress and non-progress statuses are passed straight through to
            // listeners, unless the task is cancelled.
            if (!task.IsDownload && info.Status == TaskStatusEnum.Start)
            {
                task.ProgressSize += info.BytesWritten;

                double curCostTime = DateTimeHelper.GetCostSeconds(DateTimeBeginValue);
                if (curCostTime - ProgressCostTime >= 1.0)
                {
                    ProgressCostTime = curCostTime;
                    // Blocks finished in an earlier run, counted by CompleteBlockSize, are added
                    // to this run's bytes. For a 200 MB file with 50 MB of earlier blocks and 30
                    // MB sent now, progress is (30 + 50) × 100 / 200 = 40.
                    task.ProgressValue = (int)((task.ProgressSize + task.CompleteBlockSize) * 100L / task.FileSize);
                    // Speed covers only this run's bytes. Because this branch is entered only
                    // after at least one second, the whole-second divisor is at least 1.
                    task.Speed = FileHelper.FormatFileSizeForSpeed(task.ProgressSize / (long)curCostTime) + "/s";
                    NotifyTaskInfo();
                }
            }
            else if (task.IsNotCancel)
            {
                NotifyTaskInfo();
            }

            // Any of these four statuses ends the transfer, so the connection and block client are
            // released even if the task's own status has not yet changed.
            if (info.Status == TaskStatusEnum.Completed
                || info.Status == TaskStatusEnum.Failed
                || info.Status == TaskStatusEnum.Cancel
                || info.Status == TaskStatusEnum.Deleted)
            {
                StopHalf();
            }
        }

        /// <summary>
        /// The status is changed and announced only while task.IsNotCancel is true. The places that
        /// assign task.Status directly skip this check.
        /// </summary>
        private void UpdateStatus(TaskStatusEnum status)
        {
            if (task.IsNotCancel)
            {
                task.Status = status;
                NotifyTaskInfo();
            }
        }

        /// <summary>
        /// Raises TaskUpdate with the task itself and EventArgs.Empty, so subscribers read all
        /// state from the task object. Nothing is raised when there are no subscribers.
        /// </summary>
        private void NotifyTaskInfo()
        {
            if (TaskActionEvent != null)
            {
                TaskActionEvent(task, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Decodes base64 text into UTF-8 XML and copies the bucket, key and token elements onto
        /// the task. Unknown elements are ignored, and empty input does nothing. Any decode or
        /// parse error is logged and leaves the fields as they were, which callers then detect as
        /// missing cloud info.
        /// </summary>
        private void SetBucketInfo(string xml)
        {
            if (xml.IsNotEmpty())
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(xml)));
                    // Only the children of the document's second top-level node are read. A
                    // document with a single top-level node throws here and is handled by the
                    // catch.
                    foreach (XmlNode child in doc.ChildNodes[1].ChildNodes)
                    {
                        switch (child.Name)
                        {
                            case "bucket":
                                {
                                    task.CloudBucket = child.InnerText;
                                    break;
                                }
                            case "key":
                                {
                                    task.CloudKey = child.InnerText;
                                    break;
                                }
                            case "token":
                                {
                                    task.CloudToken = child.InnerText;
                                    break;
                                }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, "");
                }
            }
        }

        /// <summary>
        /// Builds and sends the general upload-auth request. Log files go to the feedback auth URL
        /// with a plain file name, a fresh random key and the feedback id. Other uploads send an
        /// encrypted name, target details, size and file hash. The payload is encrypted with the
        /// default key and put into the URL's single placeholder. Gating, timing and return values
        /// follow GetSaveTokenWithJson.
        /// </summary>
        private string GetSaveToken(TaskInfo info)
        {
            string result = "";
            try
            {
                AirDevice device = info.Device;
                // Uploading to the device id "self" addresses the user's own account. The target
                // becomes "user" and the source type Email.
                bool isSelfDevice = device.DeviceID.Compare("self");
                string userId = Socket.Invalid() ? "0" : Socket.User.AccountId;
                string targetId = isSelfDevice ? "user" : device.DeviceID;
                // Target platform resolution: "user" for the account itself, then "friend" for
                // friend devices, then "phone" for Android, else "desktop".
                string targetType = isSelfDevice ? "user" : (device.TransferFrom == AirTransferFrom.Friend ? "friend" : (device.DeviceType == AirDeviceType.Android ? "phone" : "desktop"));
                AirTransferFrom transferFrom = isSelfDevice ? AirTransferFrom.Email : task.Device.TransferFrom;
                string url = (task.TransferFrom == AirTransferFrom.LogFile ? AirSetting.UrlFeedbackAuth : AirSetting.UrlGetUploadAuth);

                Newtonsoft.Json.Linq.JObject postString;

                Serilog.Log.Information("GetSaveToken file:{0} device:{1}", task.FilePath, device == null ? "acct" : device.Name);

                string fileExtend = System.IO.Path.GetExtension(task.FileName).ToLower().TrimStart('.');
                postString = new Newtonsoft.Json.Linq.JObject();
                postString.Add("content_type", fileExtend.IsEmpty() ? "other" : fileExtend);
                postString.Add("id", userId);
                postString.Add("device_type", AirHelper.Device_Type);
                postString.Add("use_https", task.IsBlock);
                if (task.TransferFrom == AirTransferFrom.LogFile)
                {
                    postString.Add("origin_name", task.FileName);
                    // The key is a new GUID in "N" format, 32 hex digits with no hyphens, so each
                    // log upload gets its own key.
                    postString.Add("key", System.Guid.NewGuid().ToString("N"));
                    postString.Add("feedback_id", task.FeedbackId);
                }
                else
                {
                    postString.Add("origin_name", AirHelper.GetEncryptString(task.FileName));
                    postString.Add("user_id", Socket.Invalid() ? "0" : Socket.User.Country);
                    postString.Add("account_id", userId);
                    postString.Add("target_id", targetId);
                    postString.Add("total_size", task.FileSize);
                    postString.Add("target_type", "multi_mac");
                    postString.Add("target_platform", targetType);
                    // The file is hashed on every call, with no caching on the task, so a retry
                    // reads the whole file again.
                    postString.Add("hash", FileHelper.GetFileHash(task.FilePath));
                    postString.Add("user_name", Socket.Invalid() ? "" : Socket.User.NickName);
                    postString.Add("source_type", (int)transferFrom);
                }
                // iOS and friend targets get target_os 1 and a support_data JSON string. Only iOS
                // adds the device's APNs token.
                if (device.DeviceType == AirDeviceType.iOS || device.DeviceType == AirDeviceType.Friend)
                {
                    postString.Add("target_os", 1);
                    string supportData = string.Empty;
                    supportData = JsonParser.SaveString(new JsonObject() { { "push_type", "debug" } });
                    postString.Add("support_data", supportData);

                    if (device.DeviceType == AirDeviceType.iOS)
                    {
                        postString.Add("target_token", device.ApnsToken);
                    }
                }

                string enctyptedTransferInfo = AirHelper.GetEncryptString(postString.ToString(Newtonsoft.Json.Formatting.None));

                // Unlike the remote-support URL, this one takes only the encrypted payload.
                string dataUrl = string.Format(url, enctyptedTransferInfo);
                Serilog.Log.Debug("GetSaveToken path:{0}", dataUrl);

                result = string.Empty;
                // As in GetSaveTokenWithJson, no request is made unless the task is in Start
                // state. A skipped call returns an empty string.
                if (task.Status == TaskStatusEnum.Start)
                {
                    DateTime dateStart = DateTime.Now;
                    string ret = WebHelper.Share.GetString(dataUrl, Socket.SessionToken, 60, true, false).ToString();
                    DateTime dateStop = DateTime.Now;
                    var diffTime = (dateStop - dateStart);
                    task.AuthCostTime = (int)diffTime.TotalMilliseconds;

                    Serilog.Log.Debug("GetSaveToken return:{0}", ret);
                    if (string.IsNullOrEmpty(ret))
                    {
                        return string.Empty;
                    }
                    result = AirHelper.GetDecryptString(ret);
                    Serilog.Log.Debug("GetSaveToken decrypt:{0}", result == null ? 0 : result.Length);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "GetSaveToken Eception");
            }

            return result;
        }

        /// <summary>
        /// Same provider handling as UploadQiNiu. The difference is that cloud info is read with
        /// indexers, and with a direct cast for the provider name, so a missing field ends in the
        /// catch with a null body.
        /// </summary>
        private void UploadFileToStorage(JsonObject jo, ref NSMutableData body, ref NSMutableUrlRequest request)
        {
            try
            {
                // This throws if post_data_map or https_post_url is missing. The exception is
                // logged and the body is set to null.
                JsonObject cloudToken = jo["post_data_map"] as JsonObject;
                var CloudType = jo["https_post_url"].ToString();
                task.CloudType = CloudType;

                string boundary = tbCommon.RandomBoundary();
                request["Content-Type"] = "multipart/form-data; boundary=" + boundary;
                NameValueCollection post = new NameValueCollection();
                // The type is lowercased before matching. An unknown provider adds no form fields
                // and sets no URL, though the body is still built from the file.
                switch (CloudType.ToLower())
                {
                    case "qiniu":
                        {
                            string token = cloudToken["token"].ToString();
                            string key = cloudToken["key"].ToString();
                            post.Add("token", token);
                            post.Add("key", key);
                            task.CloudKey = key;
                            task.CloudToken = token;
                            request.Url = NSUrl.FromString(AirSetting.UrlQiniu);
                            break;
                        }
                    case "aws":
                        {
                            string url = cloudToken["upload_url"].ToString();
                            string key = cloudToken["key"].ToString();
                            string policy = cloudToken["policy"].ToString();
                            string XAmzCredential = cloudToken["X_amz_credential"].ToString();
                            string XAmzAlgorithm = cloudToken["X_amz_algorithm"].ToString();
                            string XAmzDate = cloudToken["X_amz_date"].ToString();
                            string JSessionId = cloudToken["JSESSIONID"].ToString();
                            string XAmzSignature = cloudToken["X_amz_signature"].ToString();
                            string TaskId = cloudToken["taskId"].ToString();
                            post.Add("key", key);
                            post.Add("policy", policy);
                            post.Add("X-Amz-Credential", XAmzCredential);
                            post.Add("X-Amz-Algorithm", XAmzAlgorithm);
                            post.Add("X-Amz-Date", XAmzDate);
                            post.Add("JSESSIONID", JSessionId);
                            post.Add("X-Amz-Signature", XAmzSignature);
                            post.Add("taskId", TaskId);
                            task.CloudKey = key;
                            task.CloudToken = XAmzSignature;
                            request.Url = NSUrl.FromString(url);
                            break;
                        }
                    case "tencent":
                        {
                            string token = cloudToken["token"].ToString();
                            string url = cloudToken["upload_url"].ToString();
                            post.Add("token", token);
                            task.CloudKey = url;
                            task.CloudToken = token;
                            request.Url = NSUrl.FromString(url);
                            break;
                        }
                }
                body = WebHelper.Share.GetPostDataFromFile(task.FilePath, post, boundary);
            }
            catch (Exception ex)
            {
                body = null;
                Serilog.Log.Warning(ex, "UploadQiNiu Exception:");
            }
        }

        /// <summary>
        /// Worker-thread entry point that picks the transfer path. The order is: no device, then
        /// text, then cloud, then folder, then missing network info, then a direct LAN file send.
        /// Anything left over, such as a device that is not on the LAN, ends as SocketFailed.
        /// Exceptions from the chosen path are logged here.
        /// </summary>
        private void bkw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                UpdateStatus(TaskStatusEnum.Connecting);

                // The log's device argument is a literal null, and the later placeholder gets no
                // value.
                if (task.Device == null)
                {
                    Serilog.Log.Information("Start task({0}) device({1:x}) file({2}) failed, knownhost: {3}.", task.FilePath, null, task.FileName);
                    UpdateStatus(TaskStatusEnum.Failed);
                    return;
                }

                if (task.Type == TaskTypeEnum.Text)
                {
                    Serilog.Log.Information("Android -> Mac send msg {0}, to {1}", task.Device.Name, task.FileName);
                    StopLivingMsgThread();
                    return;
                }

                // Cloud tasks need no LAN socket. Remote-support tasks take the credential-array
                // path, and all other cloud tasks the general path.
                if (task.IsCloud) //no socket
                {
                    Serilog.Log.Information("Android -> Mac task is cloud {0}, to {1} {2}", task.Device.Name, task.FileName, task.TransferFrom);

                    if (task.TransferFrom == AirTransferFrom.RemoteSupport)
                    {
                        StartGarroVikUploadTransfer();
                    }
                    else
                    {
                        StartFeedbackTransfer();
                    }
                    return;
                }

                // Folders are sent child by child over one socket in BeginBluetoothTransfer,
                // whatever their transfer kind.
                if (task.IsDirectory) //is folder
                {
                    Serilog.Log.Information("Android -> Mac task is folder {0}, to {1} {2}", task.Device.Name, task.FileName, task.TransferFrom);
                    BeginBluetoothTransfer(task.Device);
                    return;
                }

                // Without network info there is no address to connect to, so the task ends as
                // SocketFailed.
                if (task.Device.NetOption.IsEmpty)
                {
                    Serilog.Log.Information("Start task({0}) device({1}) trans({2}) failed, unknownpeer.", task.Device.Name, task.FileName, task.TransferFrom);
                    UpdateStatus(TaskStatusEnum.SocketFailed);
                    return;
                }

                Serilog.Log.Information("Start task({0}) device({1}) trans({2}) start.", task.FileName, task.Device.Name, task.TransferFrom);

                if (task.Device.IsLan())
                {
                    System.Net.Sockets.Socket socket = ConnectToDevice(task.Device.NetOption.IPAddress, task.Device.NetOption.FilePort, 5000);

                    // The send goes ahead only if nothing changed the status during the connect
                    // wait, or if the task is cancelled. In the cancelled case SendFollowInfo
                    // sends a header with transfer status 5, so the peer learns of the cancel.
                    if (task.Status == TaskStatusEnum.Connecting || task.IsCancelled)
                    {
                        if (socket != null && socket.Connected)
                        {
                            Serilog.Log.Information("Start Lan file");
                            DateTimeBeginValue = System.DateTime.Now;
                            SendFollowInfo(socket, task.FilePath, TaskType.File);

                            socket.Close();
                        }
                        else
                        {
                            // A failed connection triggers a device-info request through the
                            // shared AirSocket before the task is marked SocketFailed.
                            if (task.Device != null)
                            {
                                AirSocket.Shares.SendDevInfoRequest(task.Device);
                            }
                            Serilog.Log.Information("Start task({0}) device({1}) trans({2}) failed, connect {3} failed.", task.Device.Name, task.FileName, task.Device.NetOption.IPAddress);
                            UpdateStatus(TaskStatusEnum.SocketFailed);
                        }
                    }
                    else if (socket != null)
                    {
                        if (socket.Connected)
                        {
                            socket.Close();
                        }
                    }
                }
                else
                {
                    // A device with network info but not on the LAN cannot be reached by a direct
                    // send, so the task ends as SocketFailed without trying the cloud.
                    UpdateStatus(TaskStatusEnum.SocketFailed);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning(ex, "");
            }
        }

        /// <summary>
        /// Runs on the thread started by StopLivingMsgThread and hands the text task to the socket
        /// for cloud delivery.
        /// </summary>
        private void TransferFormCloudSocketSendText()
        {
            Socket.SendText(task);
        }
    }
}
