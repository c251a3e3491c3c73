/*
 * Turns one incoming JSON socket message into a TaskSocketHeader that describes a device and the
 * transfer it announces. Convert always tries to read the type, channel, device, transfer-source,
 * bid and version fields. When device_info is present, it builds an AirDevice through
 * convertDevice. It then fills the remaining fields by task type: raw event text, a nested text
 * command, a batch of download tasks, or a single file's metadata. Only these type-specific steps
 * set IsValid. Any exception is logged, and the header is returned with whatever was filled before
 * it.
 */
using System;
using Serilog;

namespace GarroVik
{
    public class TaskSocketHeader
    {
        public AirDevice Device { get; set; }
        public string DeviceId { get; set; }
        public string ChannelId { get; set; }
        public string DeviceModel { get; set; }
        public AirDeviceType DeviceType { get; set; }
        public int CommandType { get; set; }
        public AirTransferFrom TransferFrom { get; set; }
        public TaskType TaskType { get; set; }

        /// <summary>
        /// message or empty
        /// </summary>
        public string Msg { get; set; }
        public string FileName { get; set; }
        public long FileLength { get; set; }
        public long TotalLength { get; set; }
        public bool IsDir { get; set; }
        public long Bid { get; set; }
        public long BatchId { get; set; }
        public int Ver { get; set; }
        /// <summary>
        /// should be false, Unverified
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Status When transfer
        /// </summary>
        public TaskVerifyType VerifyStatus { get; set; }
        public BatchTask BatchTask { get; set; }

        public string EventString { get; set; }

        public bool IgnoreVerification { get; set; }

        /// <summary>
        /// 转换json到TaskSocketHeader
        /// </summary>
        /// <param name="json">The json string.</param>
        /// <returns></returns>
        public static TaskSocketHeader Convert(JsonObject json)
        {
            // A null json yields an empty header with IsValid false.
            var header = new TaskSocketHeader();
            try
            {
                if (json != null)
                {
                    header.TaskType = (TaskType)json.GetInt("type");
                    header.ChannelId = json.GetString("channel_id");
                    header.DeviceId = json.GetString("unique_device_id");
                    header.DeviceType = (AirDeviceType)json.GetInt("device_type");
                    header.TransferFrom = (AirTransferFrom)json.GetInt("transfer_from");
                    header.Bid = json.GetLong("bid");
                    header.Ver = json.GetInt("ver");

                    if (json.ContainsKey("device_info"))
                    {
                        header.Device = convertDevice(json["device_info"]);
                        if (header.Device != null)
                        {
                            // The device is keyed by DeviceId, or by ChannelId when DeviceId is
                            // empty; it also takes the header's version, device type and transfer
                            // source.
                            header.Device.DeviceID = header.DeviceId.IsEmpty() ? header.ChannelId : header.DeviceId;
                            header.Device.AppVersion = header.Ver.ToString();
                            header.Device.DeviceType = header.DeviceType;
                            header.Device.TransferFrom = header.TransferFrom;
                        }
                    }
                    // Event bodies are kept as raw text. The chain below tests only Text and
                    // Batch, so an Event message that also has file_name and file_length passes
                    // through the single-file branch as well.
                    if (header.TaskType == TaskType.Event && json.ContainsKey("body"))
                    {
                        header.IsValid = true;
                        header.EventString = json.GetString("body");
                    }
                    if (header.TaskType == TaskType.Text)
                    {
                        if (json.ContainsKey("body"))
                        {
                            // The body value's text is parsed again as JSON; if that yields null,
                            // IsValid stays false for a Text message.
                            var body = JsonParser.ParseString(json["body"].ToString());
                            if (body != null)
                            {
                                header.IsValid = true;
                                header.Msg = body.GetString("msg");
                                header.DeviceModel = body.GetString("device_model");
                                header.CommandType = body.GetInt("command_type");
                            }
                        }
                    }
                    else if (header.TaskType == TaskType.Batch)
                    {
                        // A Batch message counts as valid even when it has no body or an empty
                        // list; BatchTask is then left null.
                        header.VerifyStatus = (TaskVerifyType)json.GetInt("verify_status");
                        header.IsValid = true;
                        if (json.ContainsKey("body"))
                        {
                            var body = JsonParser.ParseString(json["body"].ToString());
                            if (body != null)
                            {
                                if (body.ContainsKey("list"))
                                {
                                    var list = body["list"] as JsonArray;
                                    if (list != null && list.Count > 0)
                                    {
                                        // The batch identity is the header's Bid as text, and
                                        // every task created below copies it.
                                        var batch = new BatchTask
                                        {
                                            Identity = header.Bid.ToString()
                                        };
                                        foreach (var item in list)
                                        {
                                            var obj = item as JsonObject;
                                            // Each list item becomes a download task with retries
                                            // disabled; for example, an item with unique_id 42 and
                                            // is_dir 1 gives Identify "42" and IsDirectory true.
                                            var task = new TaskInfo
                                            {
                                                Identify = obj.GetLong("unique_id").ToString(),
                                                IsDirectory = obj.GetInt("is_dir") == 1,
                                                FileName = obj.GetString("file_name"),
                                                FileSize = obj.GetLong("file_length"),
                                                IsDownload = true,
                                                AllowsRetry = false,
                                                BatchIdentity = batch.Identity,
                                                TransferFrom = header.TransferFrom
                                            };
                                            batch.Add(task);
                                        }
                                        header.BatchTask = batch;
                                    }
                                }
                            }

                        }
                    }
                    else if (json.ContainsKey("file_name") && json.ContainsKey("file_length"))
                    {
                        header.IsValid = true;
                        header.IsDir = json.GetInt("is_dir") == 1;
                        header.FileName = json.GetString("file_name");
                        header.FileLength = json.GetLong("file_length");
                        header.TotalLength = json.GetLong("total_length");
                        // In this branch Bid is replaced by the message's unique_id, overwriting
                        // the bid read earlier.
                        header.Bid = json.GetLong("unique_id");
                        header.VerifyStatus = (TaskVerifyType)json.GetInt("verify_status");
                        header.BatchId = json.GetLong("batch_id");
                        header.IgnoreVerification = json.GetBool("ignoreVerification");
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields set before the failure remain on the returned header.
                Log.Warning(ex, "TaskSocketHeader.Convert");
            }
            return header;
        }
        /// <summary>
        /// Returns null unless the value is a JSON object. The local IP and port become the
        /// device's net option, and the status is always Lan.
        /// </summary>
        static AirDevice convertDevice(IJsonType json)
        {
            AirDevice device = null;
            if (json != null)
            {
                if (json.JsonTypeCode == JsonTypeCode.Object)
                {
                    var obj = json as JsonObject;
                    if (obj != null)
                    {
                        device = new AirDevice
                        {
                            AccountId = obj.GetString("account_id"),
                            Mail = obj.GetString("mail"),
                            NickName = obj.GetString("nick_name"),
                            Name = obj.GetString("name"),
                            Model = obj.GetString("model"),
                            NetOption = new AirNetOption
                            {
                                IPAddress = obj.GetString("local_ip"),
                                FilePort = obj.GetInt("local_port")
                            },
                            Status = AirDeviceStatus.Lan
                        };
                        // A missing nickname is derived from the mail address when one is given.
                        if (device.NickName.IsEmpty() && !device.Mail.IsEmpty())
                        {
                            device.NickName = AirHelper.GetNickName(device.Mail);
                        }
                    }
                }
            }
            return device;
        }
    }
}
