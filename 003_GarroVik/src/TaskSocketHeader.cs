using System;

namespace GarroVik
{
	// json format header to make socket more friendly to understand
	public class TaskSocketHeader
	{
		// Device id for identify which device to send msg
		private AirDevice _device;
		public AirDevice Device 
		{
			get { return _device; }
			set { _device = value; }
		}

		private string _deviceId;
		public string DeviceId
		{
			get
			{
				return _deviceId;
			}
			set
			{
				_deviceId = value;
			}
		}

		private string _channelId;
		public string ChannelId
		{
			get
			{
				return _channelId;
			}
			set
			{
				_channelId = value;
			}
		}

		private string _deviceModel;
		public string DeviceModel
		{
			get { return _deviceModel; }
			set { _deviceModel = value; }
		}

		private AirDeviceType _deviceType;
		public AirDeviceType DeviceType
		{
			get { return _deviceType; }
			set { _deviceType = value; }
		}

		private int _commandType;
		public int CommandType
		{
			get
			{
				return _commandType;
			}
			set
			{
				_commandType = value;
			}
		}

		private AirTransferFrom _transferFrom;
		public AirTransferFrom TransferFrom
		{
			get { return _transferFrom; }
			set { _transferFrom = value; }
		}

		// HEY~ TASK! IMPORTANT

		// Header format (TaskSocketHeader) define for socket handler/Implentions :)

		// DeviceId and ChannelId is equal, It use for identify which device is sender
		// DeviceModel is device name (For now using to display relay device)

		// There are 3 task types you need know for now
		// TaskType.Text - This task is for msg
		// TaskType.FileStart - This task is for file transfer start (a task will send before sending a file, let receiver know comming a file)
		// TaskType.FileEnd - This task is for file transfer end (a task will send after sending a file, let receiver know that file transfer was finished)

		// TaskType.Text

		// =================
		// 
		// | Only for text |
		// 
		// =================
		// Msg is for sender setting the content take user care
		// Using CommandType to decide a command type for client to decide which project to execute
		// For ex: 10038 -> Streaming
		//         10039 -> Streaming


		// TaskType.FileStart (Only valid for file)

		// ==========================
		// 
		// | Using for file transfer |
		// 
		// ==========================
		// == Download ==
		// ex : sender will send a task to receiver with file transfer start
		// {
		// 	TaskType = TaskType.FileStart,
		// 	Bid = 1383092249301,
		// 	DeviceId = "android-sender",
		//  ChannelId = "android-sender",
		//  DeviceModel = "Test Device",
		//  DeviceType = 9,
		// 	FileName = "GarroVik5.0.apk",
		// 	FileLength = 36000000
		// }
		// receiver will receive this task and know this task will send a file by sender with ChannelId
		// receiver can start to download file after this

		// == Upload ==
		// ex : sender will send a task when he want to send a file to receiver
		//      -> For now, we do not have use case in garrovik to send file to specific device
		// {
		// 	TaskType = TaskType.FileStart,
		// 	Bid = 1383092249301,
		// 	DeviceId = "android-sender",
		//  DeviceModel = "Test Device",
		//  DeviceType = 9,
		// 	FileName = "photo/abc.jpg",
		// 	FileLength = 1024
		// }


		// TaskType.FileEnd (Only using for received a file after receiver finished file transfer)
		// ex : receiver will send a task to sender when he finished the file download
		// {
		// 	TaskType = TaskType.FileEnd
		// 	DeviceId = "sender",
		//  ChannelId = "sender",
		//  DeviceModel = "Test Device",
		//  DeviceType = 9,
		// 	FileName = "GarroVik5.0.apk",
		//  Bid = 1383092249301
		// }


		// TaskType.Event

		// ex :
		// {
		// 	TaskType = TaskType.Event,
		// 	EventString = ":username channel=:channel/messages/:message_id/comment/:comment_id/\", 
		//	DeviceId = "device_id:2",
		//	DeviceModel = "Development Android Tablet",
		//	DeviceType = 3,
		//	FileName = "Camera 記念写真",
		//	Msg = "「Camera 記念写真」に新しいコメントを書き込みました。",
		//	TransferFrom = 1
		// }

		private string _msg;
		public string Msg
		{
			get { return _msg; }
			set { _msg = value; }
		}

		private string _fileName;
		public string FileName
		{
			get 
			{
				return _fileName;
			}
			set
			{
				_fileName = value;
			}
		}

		// Use for download (updated 2018/4)
		private long _fileLength;
		public long FileLength
		{
			get
			{
				return _fileLength;
			}
			set
			{
				_fileLength = value;
			}
		}

		private long _totalLength;
		public long TotalLength
		{
			get
			{
				return _totalLength;
			}
			set
			{
				_totalLength = value;
			}
		}

		private bool _isDir;
		public bool IsDir
		{
			get
			{
				return _isDir;
			}
			set
			{
				_isDir = value;
			}
		}

		// Unique id for message
		// Time format: 23 1383637073 6848 (1000 000000)
		private long _bid;
		public long Bid
		{
			get
			{
				return _bid;
			}
			set
			{
				_bid = value;
			}
		}

		private long _batchId;
		public long BatchId
		{
			get
			{
				return _batchId;
			}
			set
			{
				_batchId = value;
			}
		}

		private int _ver;
		public int Ver
		{
			get
			{
				return _ver;
			}
			set
			{
				_ver = value;
			}
		}

		private TaskType _taskType;
		public TaskType TaskType
		{
			get
			{
				return _taskType;
			}
			set
			{
				_taskType = value;
			}
		}

		private bool _isValid;
		public bool IsValid
		{
			get { return _isValid; }
			set { _isValid = value; }
		}

		private TaskVerifyType _verifyStatus;
		public TaskVerifyType VerifyStatus
		{
			get
			{
				return _verifyStatus;
			}
			set
			{
				_verifyStatus = value;
			}
		}

		private BatchTask _batchTask;
		public BatchTask BatchTask
		{
			get
			{
				return _batchTask;
			}
			set
			{
				_batchTask = value;
			}
		}

		private string _data;
		public string EventString
		{
			get { return _data; }
			set { _data = value; }
		}

		private bool _ignoreVerification;
		public bool IgnoreVerification
		{
			get
			{
				return _ignoreVerification;
			}
			set
			{
				_ignoreVerification = value;
			}
		}

		/// <summary>
		/// Builds a header from a parsed socket message. It always returns an instance: for null
		/// input or any exception it keeps the defaults and IsValid stays false, so callers must
		/// check IsValid instead of null.
		/// </summary>
		public static TaskSocketHeader Convert(JsonObject json)
		{
			TaskSocketHeader header = new TaskSocketHeader();
			try 
			{
				if (json != null) {
					// These common fields are read before the type-specific branches, because the
					// device block and batch identity below depend on them.
					header.TaskType = (TaskType)json.GetInt("task_type");
					header.ChannelId = json.GetString("channel_id");
					header.DeviceId = json.GetString("device_id");
					header.DeviceType = (AirDeviceType)json.GetInt("device_type");
					header.TransferFrom = (AirTransferFrom)json.GetInt("transfer_from");
					header.Bid = json.GetLong("bid");
					header.Ver = json.GetInt("ver");
					// Device fields sent at the top level override the nested block; DeviceId
					// falls back to ChannelId when empty, and Ver becomes the app version.
					if (json.ContainsKey("device"))
					{
						header.Device = ConvertDevice (json ["device"]);
						if (header.Device != null) {
							header.Device.DeviceID = header.DeviceId.IsEmpty () ? header.ChannelId : header.DeviceId;
							header.Device.AppVersion = header.Ver.ToString ();
							header.Device.DeviceType = header.DeviceType;
							header.Device.TransferFrom = header.TransferFrom;
						}
					}
				
					// Event is not part of the else-if chain below, so an Event message that also
					// carries file_name and file_size reaches the file branch too.
					if (header.TaskType == TaskType.Event && json.ContainsKey ("data")) {
						header.IsValid = true;
						header.EventString = json.GetString ("data");
					}
					if (header.TaskType == TaskType.Text) {
						if (json.ContainsKey ("data")) {
							// The data value is read back from its JSON text and parsed again. A
							// data value that does not parse leaves IsValid false.
							JsonObject msgJson = JsonParser.ParseString (json ["data"].ToString ());
							if (msgJson != null) {
								header.IsValid = true;
								header.Msg = msgJson.GetString ("msg");
								header.DeviceModel = msgJson.GetString ("device_model");
								header.CommandType = msgJson.GetInt ("command_type");
							}
						}
					} else if (header.TaskType == TaskType.Batch) {
						// A batch is valid as soon as its type matches, even with no data or an
						// empty files array; in that case BatchTask stays null.
						header.VerifyStatus = (TaskVerifyType)json.GetInt("verify_status");
						header.IsValid = true;
						if (json.ContainsKey ("data")) {
							JsonObject filesJsonObject = JsonParser.ParseString (json ["data"].ToString ());
							if (filesJsonObject != null && filesJsonObject.ContainsKey ("files")) {
								if (filesJsonObject ["files"] is JsonArray files && files.Count > 0) {
									// The batch identity is the message Bid, so every file in the
									// batch is tied to it through BatchIdentity.
									BatchTask batchTask = new BatchTask ()
									{
										Identity = header.Bid.ToString ()
									};
									foreach (IJsonType item in files) {
										// A non-object entry gives null here, and the next line
										// throws; the catch below then drops the whole batch and
										// leaves BatchTask unset.
										JsonObject fileJson = item as JsonObject;
										TaskInfo task = new TaskInfo ()
										{
											Identify = fileJson.GetLong ("file_id").ToString (),
											IsDirectory = (fileJson.GetInt ("is_dir") == 1),
											FileName = fileJson.GetString    ("file_name"),
											FileSize = fileJson.GetLong ("file_size"),
											IsDownload = true,
											AllowsRetry = false,
											BatchIdentity = batchTask.Identity,
											TransferFrom = header.TransferFrom
										};
										batchTask.Add (task);
									}
									header.BatchTask = batchTask;
								}
							}
						}
					} else if (json.ContainsKey ("file_name") && json.ContainsKey ("file_size")) {
						header.IsValid = true;
						header.IsDir = json.GetInt ("is_dir") == 1;
						header.FileName = json.GetString ("file_name");
						header.FileLength = json.GetLong ("file_size");
						header.TotalLength = json.GetLong ("total_size");
						// For a single file, Bid is overwritten with file_id, so the earlier bid
						// value is lost.
						header.Bid = json.GetLong ("file_id");
						header.VerifyStatus = (TaskVerifyType)json.GetInt("verify_status");
						header.BatchId = json.GetLong ("batch_id");
						header.IgnoreVerification = json.GetBool ("ignore_verification");
					}
				}
			} catch (Exception e) {
				Log.Warning (e, "Convert");
			}
			return header;
		}

		/// <summary>
		/// Returns null unless the value is a JSON object. The device is always marked as reached
		/// over LAN.
		/// </summary>
		private static AirDevice ConvertDevice(IJsonType json)
		{
			AirDevice device = null;
			if (json != null && json.JsonTypeCode == JsonTypeCode.Object) 
			{
				JsonObject deviceJson = json as JsonObject;
				if (deviceJson != null) {
					device = new AirDevice ();
					device.AccountId = deviceJson.GetString ("account_id");
					device.Mail = deviceJson.GetString ("email");
					device.NickName = deviceJson.GetString ("nickname");
					device.Name = deviceJson.GetString ("device_name"); 
					device.Model = deviceJson.GetString ("device_model");
					device.NetOption = new AirNetOption () {
						IPAddress = deviceJson.GetString("ip"),
						FilePort = deviceJson.GetInt ("file_port")
					};

					device.Status = AirDeviceStatus.Lan;
					// A nickname is derived from the email only when none was sent.
					if (device.NickName.IsEmpty () && !device.Mail.IsEmpty ()) {
						device.NickName = AirHelper.GetNickName (device.Mail); 
					}
				}
			}
			return device;
		}
	}
}
