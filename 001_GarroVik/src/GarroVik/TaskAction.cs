/*
 * Runs one transfer task in the background and reports every status change through the TaskUpdate
 * event. Start picks one path: text messages go over a LAN socket and fall back to a push send,
 * cloud tasks fetch an encrypted upload authorization and then hand block uploads to BlkputClient
 * or post one multipart request through NSUrlConnection, and plain files and directories stream
 * over TCP using a length-prefixed JSON header and 4-byte reply codes. Progress from the
 * connection delegate and the block client comes back through conn_TaskUpdate, which throttles
 * reports to about once per second and tears the transfer down when it ends. The paths share
 * _startTime, _dblSeconds, _conn and _blkClient, and onTaskUpdate(status) changes the status only
 * while the task is not cancelled.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

using AppKit;
using Foundation;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SeldeVia;

namespace GarroVik
{
	/// <summary>
	/// Handlers receive the action's own task as the first argument; onTaskUpdate always passes
	/// EventArgs.Empty.
	/// </summary>
	public delegate void TaskActionDelegate (TaskInfo task, EventArgs e);

	// ------------------------------------------------------------------------
	// Task Action 
	// ------------------------------------------------------------------------
	public class TaskAction
	{
		/// <summary>
		/// The task update gets triggered when the task has been updated.
		/// This will allow all the subscribers to be updated of the chages.
		/// </summary>
		public event TaskActionDelegate TaskUpdate;

		/// <summary>
		/// Must be assigned before Start on most paths, because the text, cloud and socket paths
		/// read its user, device id, country and session token; startTextTask and startCloudTask
		/// call its members directly.
		/// </summary>
		public AirSocket Socket;

		/// <summary>
		/// Exists only to reach BeginInvokeOnMainThread, so the NSUrlConnection is created and
		/// started on the main thread, whose run loop delivers the connection's delegate callbacks;
		/// the background worker thread has no running run loop.
		/// </summary>
		private NSObject _invokeObject = new NSObject ();
		/// <summary>
		/// The single in-flight cloud request; it is set on the main thread and cancelled, disposed
		/// and cleared by stopTask.
		/// </summary>
		private NSUrlConnection _conn = null;
		/// <summary>
		/// Reference time for speed figures; it is reset just before each transfer begins so that
		/// the connect and auth time is not counted.
		/// </summary>
		private DateTime _startTime = DateTime.Now;
		/// <summary>
		/// Elapsed seconds at the last progress report; a new report is sent only once the elapsed
		/// time is at least one second past this value.
		/// </summary>
		private double _dblSeconds = 0;
		/// <summary>
		/// The task being driven; every status change and progress figure is written onto this
		/// object.
		/// </summary>
		private TaskInfo _task = null;
		/// <summary>
		/// Gets the task in the current action
		/// </summary>
		/// <value>The task.</value>
		public TaskInfo Task { get { return _task; } }
			
		/// <summary>
		/// Gather TransferProgress data
		/// </summary>
		public bool GatherData = true;

		/// <summary>
		/// Set only for block uploads; stopTask stops and clears it.
		/// </summary>
		private BlkputClient _blkClient;

		/// <summary>
		/// Create a new task action obj.
		/// </summary>
		/// <param name="task">Task.</param>
		public TaskAction (TaskInfo task)
		{
			// Only this constructor links the task back to its action; `new TaskAction(task)`
			// binds here, because C# prefers the overload that needs no omitted optional
			// arguments.
			task.TaskAction = this;
			_task = task;
		}

		/// <summary>
		/// Create a new task action obj.
		/// </summary>
		/// <param name="task">The task to take action on, eg. uploading or downloading.</param>
		/// <param name="taskUpdate">Task Update callback.</param>
		public TaskAction (TaskInfo task, TaskActionDelegate taskUpdate = null)
		{
			// Does not set task.TaskAction; the handler, if given, becomes the event's only
			// subscriber at construction.
			_task = task;
			if (taskUpdate != null) {
				this.TaskUpdate = taskUpdate;
			}
		}

		/// <summary>
		/// Start the task
		/// </summary>
		public void Start ()
		{
			// The whole dispatch runs on a BackgroundWorker, so Start returns at once and the
			// blocking socket and web calls stay off the caller's thread.
			var workerThread = new System.ComponentModel.BackgroundWorker ();

			workerThread.DoWork += (sender, e) => {
				try {
					// Connecting is set first; the check further down relies on the status still
					// being Connecting after the connect wait to know that nobody cancelled or
					// deleted the task meanwhile.
					this.onTaskUpdate (TaskStatusEnum.Connecting);
					if (_task.Device == null) {
						Log.Information("TaskAction.Start->Device is null: {0}, Device={1}, File={2}", _task.FilePath, _task.Device?.Name, _task.FileName);
						onTaskUpdate (TaskStatusEnum.Failed);
						return;
					}

					//send text task (may use cloud when device is offline)
					if(_task.Type == TaskTypeEnum.Text) {
						// Checks run in a fixed order: text, then cloud, then directory, then a
						// plain file over a socket, so a text task never reaches the cloud or
						// socket branches.
						Log.Information("TaskAction.Start->it's a text task.(Device={0},File={1})", _task.Device.Name, _task.FileName);
						this.startTextTask ();
						return;
					}
					//cloud task
					if (_task.IsCloud) {
						// RemoteSupport cloud tasks use their own auth request and download URL;
						// every other cloud task goes through startCloudTask.
						Log.Information("TaskAction.Start->it's a cloud task.(Device={0},File={1},TransferFrom={2})", _task.Device.Name, _task.FileName, _task.TransferFrom);
						if (_task.TransferFrom == AirTransferFrom.RemoteSupport) {
							this.startRSCloudTask ();
						} else {
							this.startCloudTask ();
						}
						return;
					}
					// directory task
					if(_task.IsDirectory) {
						Log.Information("TaskAction.Start->it's a directory task.(Device={0},File={1},TransferFrom={2})", _task.Device.Name, _task.FileName, _task.TransferFrom);
						this.startDirectoryTask (_task.Device);
						return;
					}
					//The device doesn't have ip address.
					if(_task.Device.NetOption.IsEmpty) {
						// A device without a known address cannot be reached on the LAN, so the
						// task ends as SocketFailed before any connect attempt.
						Log.Information("TaskAction.Start->can not get ip address.(Device={0},File={1},TransferFrom={2})", _task.Device.Name, _task.FileName, _task.TransferFrom);
						this.onTaskUpdate(TaskStatusEnum.SocketFailed);
						return;
					}

					//socket ip and port task
					Log.Information("TaskAction.Start->try connected socket: File={0},Device={1},TransferFrom={2}", _task.FileName, _task.Device.Name, _task.TransferFrom);
					// createSocket waits at most 5000 ms and can hand back a socket that never
					// connected, which is why Connected is checked below.
					Socket client = this.createSocket(_task.Device.NetOption.IPAddress, _task.Device.NetOption.FilePort, 5000);
					//the device has not delete task and can connect To page.
					if(_task.Status == TaskStatusEnum.Connecting || _task.IsCancelled) {
						if((client != null) && client.Connected) {
							Log.Information("TaskAction.Start->socket connected success.");
							_startTime = DateTime.Now;
							this.startSocketTask(client, _task.FilePath, TaskType.File);
							client.Close();
						}else {
							if (_task.Device != null) {
								// On a failed connect, a device info request is sent for the
								// device before the task is reported as SocketFailed.
								AirSocket.Shares.SendDevInfoRequest(_task.Device);
							}
							Log.Information("TaskAction.Start->socket connected failed.(Device={0},Address={2},File={1})", _task.Device.Name, _task.FileName, _task.Device.NetOption.IPAddress);
							this.onTaskUpdate(TaskStatusEnum.SocketFailed);
						}
					} else {
						// The status moved away from Connecting during the connect wait, so any
						// open socket is closed without sending anything.
						if ((client != null) && client.Connected) {
							client.Close ();
						}
					}
				} catch (Exception ex) {
					// Exceptions are only logged here; the task keeps whatever status it had.
					Log.Warning (ex, "TaskManager.TaskAction.Start");
				}
			};
			workerThread.RunWorkerAsync ();
		}

		public void Cancel ()
		{
			// The status is set before stopTask so that the send loops, which poll Status between
			// chunks and entries, stop at their next check.
			this.onTaskUpdate (TaskStatusEnum.Cancel);
			this.stopTask ();
		}

		// ------------------------------------------------------------------------
		// private method
		// ------------------------------------------------------------------------
		#region RemoteSupport
		private void startRSCloudTask ()
		{
			try {
				// RemoteSupport uploads skip the size limit check that startCloudTask performs.
				_task.SizeLimit = false;
				// Accounts whose country matches "cn" always use block upload; otherwise a file of
				// exactly AWSBlockSize bytes already counts as block (>=), unlike startCloudTask,
				// which uses >.
				if (this.Socket.User.Country.Compare ("cn")) {
					_task.IsBlock = true;
				} else {
					_task.IsBlock = _task.FileSize >= AirConfig.Share.AWSBlockSize;
				}
				NSMutableData bodyData = new NSMutableData ();
				NSMutableUrlRequest request = new NSMutableUrlRequest ();
				// Zero is the protocol default cache policy; downloads override it below, and
				// requests time out after 20 seconds.
				request.CachePolicy = 0;
				request.TimeoutInterval = 20;
				// Start must be set here: getRSCloudConfig contacts the server only while the
				// status is Start, and the final connection is opened only if it is still Start.
				this.onTaskUpdate (TaskStatusEnum.Start);
				//check is download
				if (_task.IsDownload) {
					// RemoteSupport downloads read Download_Url, which the auth reply fills in;
					// startCloudTask reads Url instead.
					string strDownloadURL = _task.Download_Url;
					request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringCacheData;
					request.HttpMethod = "GET";
					request.Url = NSUrl.FromString (strDownloadURL);
					Log.Information ("TaskAction->cloud download url: {0}", strDownloadURL);
				} else {
					Log.Information ("TaskAction->start cloud upload file={0}, device={1}", _task.FileName, _task.Device.Name);
					//upload
					request.HttpMethod = "POST";

					JsonObject dictRecvData = null;
					JsonObject dictCloudData = null;
					//get upload auth
					if (!_task.IsValid || !_task.IsBlock) {
						// Auth is skipped only for a block upload that is already valid, which
						// lets a resumed multipart upload continue with its stored key and token.
						string cloudConfig = getRSCloudConfig (_task);
						dictRecvData = JsonParser.ParseString (cloudConfig);
						// A reply counts as success only when it parses and "code" is 1; if the
						// "data" array is empty, dictCloudData stays null and the upload continues
						// without server data.
						if (dictRecvData != null && dictRecvData.GetInt ("code") == 1) {
							var dataArray = dictRecvData.GetArray ("data");
							if (dataArray != null && dataArray.Count > 0) {
								dictCloudData = dataArray [0] as JsonObject;
								_task.Download_Url = dictCloudData.GetString ("download_url");
								_task.Thumb_Url = dictCloudData.GetString ("thumb_url");
								// save expire time
								_task.ExpireTime = DateTimeHelper.ToLocaltimeFromSeconds (dictCloudData.GetLong ("expire_time"));
								// the file alean exists, then reutrn
								if (dictCloudData.GetInt ("need_upload") == 0 && _task.Status != TaskStatusEnum.Cancel && _task.Status != TaskStatusEnum.Deleted) {
									// need_upload 0 means the server already holds the file, so
									// the task completes without sending any bytes unless it was
									// cancelled or deleted meanwhile.
									_task.SetComplete ();
									this.onTaskUpdate ();
									return;
								}
							}
						} else {
							this.onTaskUpdate (TaskStatusEnum.Failed);
							return;
						}
					}
					// Progress timing restarts here, so the time spent fetching auth is excluded
					// from the speed figure.
					_startTime = DateTime.Now;
					_dblSeconds = 0;
					// start upload
					if (_task.IsBlock) {
						// Cloud details are filled only for a task that is not yet valid and that
						// received fresh auth data in this call.
						if (!_task.IsValid && dictCloudData != null) {
							_task.CloudType = dictCloudData.GetString ("cloud");
							switch (_task.CloudType) {
							case "a": //amazon
								// For type "a", the multipart data is base64-encoded XML that
								// getAmazonCloudInfo turns into bucket, key and upload id.
								getAmazonCloudInfo (dictCloudData.GetString ("multipart_data"));
								if (!_task.IsValid) {
									this.onTaskUpdate (TaskStatusEnum.Failed);
								}
								break;
							case "q": //qiniu
								// For type "q", the key and token come from the nested "data"
								// object.
								if (!_task.IsValid) {
									JsonObject data = dictCloudData ["data"] as JsonObject;
									_task.CloudKey = data.GetString ("key");
									_task.CloudToken = data.GetString ("token");
								}
								break;
							// An unknown cloud type fails the task, and BlkputClient is started
							// only if the task is nevertheless valid.
							default:
								this.onTaskUpdate (TaskStatusEnum.Failed);
								break;
							}
						}
						// upload parts
						if (_task.IsValid) {
							// BlkputClient drives the rest of the upload and reports through
							// conn_TaskUpdate, so this method returns without opening a
							// connection.
							_blkClient = new BlkputClient (_task, new TaskActionDelegate (conn_TaskUpdate));
							_blkClient.Start ();
						}
						return;
					} else {
						// Builds the multipart body and sets the URL; any exception in the builder
						// leaves bodyData null, which is turned into Failed here.
						this.getRSSingleUploadData (dictCloudData, ref bodyData, ref request);
						if (bodyData == null) {
							_task.Status = TaskStatusEnum.Failed;
						}
						// Failed or Completed is reported through onTaskUpdate(), which fires even
						// for a cancelled task, and the method then stops.
						if (_task.Status == TaskStatusEnum.Failed || _task.Status == TaskStatusEnum.Completed) {
							this.onTaskUpdate ();
							return;
						}
						request.Body = bodyData;
					}
				}
				// If the status changed since Start was set, for example by Cancel, no connection
				// is opened.
				if (_task.Status == TaskStatusEnum.Start) {
					// The RemoteSupport path passes GatherData to the connection delegate;
					// startCloudTask passes IsCloud && IsDownload instead.
					var connDelegate = new TBUrlConnectionDelegate (_task, new TaskActionDelegate (conn_TaskUpdate), GatherData);
					this._invokeObject.BeginInvokeOnMainThread (delegate {
						this._conn = NSUrlConnection.FromRequest (request, connDelegate);
						this._conn.Start();
					});
				}
			} catch (Exception ex) {
				// Errors accumulate, one per line, across attempts on the same task.
				_task.Error += ex + "\n";
				onTaskUpdate (TaskStatusEnum.Failed);
				Log.Warning (ex, "TaskAction.startCloudTask");
			}
		}

		/// <summary>
		/// Builds the upload-auth JSON, encrypts it with Common.Get_New_Key into the URL together
		/// with the account id, fetches it with the session token and returns the decrypted reply.
		/// It returns an empty string when the status is not Start, when the reply is empty, or
		/// when anything throws.
		/// </summary>
		private string getRSCloudConfig (TaskInfo task)
		{
			string jsonRet = "";
			try {
				AirDevice dev = task.Device;

				string strGetUploadAuthFormat = AirSetting.UrlGetSOSUploadAuth;
				// Without a valid socket, "0" is sent as the account and device id.
				string srcIdentify = this.Socket.Invalid () ? "0" : this.Socket.User.AccountId;
				string srcDevId = this.Socket.Invalid () ? "0" : this.Socket.DeviceID;
				string desIdentify = dev.DeviceID;
				// if the cloud upload failed => fc will push to sender
				var desType = (dev.DeviceType == AirDeviceType.Android) ? "100" : "400";
				AirTransferFrom transferFrom = task.Device.TransferFrom;
				//prepare json to get upload auth
				JObject jObj = new JObject ();
				Log.Information ("TaskAction->start using cloud:{0}/{1}", task.FilePath, dev == null ? "mail" : dev.Name);
				// The extension is lowercased without its dot, so "Report.PDF" gives "pdf"; a name
				// with no extension is sent as "garrovik".
				string filetype = Path.GetExtension (task.FileName).ToLower ().TrimStart ('.');
				#region parameter
				//account id
				jObj.Add ("device_id", srcDevId);
				jObj.Add ("account_id", srcIdentify);
				//device type
				jObj.Add ("device_type", AirHelper.Device_Type);
				//multiple partition
				jObj.Add ("multiple_part", task.IsBlock);
				jObj.Add ("country", this.Socket.Invalid () ? "en" : this.Socket.User.Country);
				jObj.Add ("from", srcIdentify);						//FROMepTouch
				jObj.Add ("to", desIdentify);						// filter for fc
				jObj.Add ("from_type", "200");						//FROMdeviceType
				jObj.Add ("to_type", desType);						//TOdeviceType
				jObj.Add ("device_model", this.Socket.Invalid () ? "" : this.Socket.User.NickName);	//device model
				jObj.Add ("transfer_type", (int)transferFrom);	//cloud type
				// The hash is computed only once and kept on the task, so retries of the same task
				// reuse it.
				if (task.CloudHash.IsEmpty ()) {
					task.CloudHash = FileHelper.GetFileHash (task.FilePath);
				}
				JArray jArr = new JArray ();
				JObject item = new JObject ();
				item.Add ("filetype", filetype.IsEmpty () ? "garrovik" : filetype);
				item.Add ("filename", task.FileName.GetEncryptString (Common.Get_New_Key));
				item.Add ("hash", task.CloudHash);
				item.Add ("size", task.FileSize);
				jArr.Add (item);
				jObj.Add ("file_list", jArr);
				#endregion
				// The compact JSON is encrypted as a whole and forms the URL's first format
				// argument; the account id is the second.
				string strPrm = jObj.ToString (Newtonsoft.Json.Formatting.None).GetEncryptString (Common.Get_New_Key);
				string strURL = string.Format (strGetUploadAuthFormat, strPrm, this.Socket.User.AccountId);
				Log.Information ("TaskAction->start get upload auth: {0}", strURL);
				jsonRet = string.Empty;
				// A task that is no longer in Start gets an empty result, which the caller then
				// fails to parse.
				if (task.Status == TaskStatusEnum.Start) {
					var dtStart = DateTime.Now;
					string ret = WebHelper.Share.GetString (strURL, Socket.SessionToken).ToString ();
					var dtEnd = DateTime.Now;
					// AuthCostTime records the round trip of the auth request in milliseconds.
					task.AuthCostTime = (int)(dtEnd - dtStart).TotalMilliseconds;
					Log.Information ("TaskAction->Upload auth ret length: {0}", ret.Length);
					if (string.IsNullOrEmpty (ret)) {
						return string.Empty;
					}
					jsonRet = ret.GetDecryptString (Common.Get_New_Key);
					Log.Information ("TaskAction->Upload auth length: {0}", jsonRet == null ? 0 : jsonRet.Length);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "getCloudConfig");
			}
			return jsonRet;
		}
			
		/// <summary>
		/// Turns the auth reply into multipart form fields for cloud type "q", "a" or "t", sets the
		/// request URL and builds the body from the file. Any other type leaves the URL unset and
		/// the fields empty, and any missing field throws, which ends with data set to null.
		/// </summary>
		private void getRSSingleUploadData (JsonObject dictUploadAuth, ref NSMutableData data, ref NSMutableUrlRequest request)
		{
			try {
				string cloudType = dictUploadAuth.GetString ("cloud");
				JsonObject dataObj = dictUploadAuth.GetObject ("data");
				_task.CloudType = cloudType;
				// The same boundary must appear in both Content-Type and the body builder, or the
				// server cannot split the form parts.
				string boundary = tbCommon.RandomBoundary ();
				request ["Content-Type"] = "multipart/form-data; boundary=" + boundary;
				var hdrs = new NameValueCollection ();
				cloudType = cloudType.ToLower ();
				if (cloudType.Equals ("q", StringComparison.OrdinalIgnoreCase)) {
					string token = dataObj ["token"].ToString ();
					string key = dataObj ["key"].ToString ();
					hdrs.Add ("token", token);
					hdrs.Add ("x:key", key);
					_task.CloudKey = key;
					_task.CloudToken = token;
					request.Url = NSUrl.FromString (AirSetting.UrlQiniu);
				} else if (cloudType.Equals ("a", StringComparison.OrdinalIgnoreCase)) {
					var form_action = (dataObj ["form_action"]).ToString ();
					var key = (dataObj ["key"]).ToString ();
					var acl = (dataObj ["acl"]).ToString ();
					var credential = (dataObj ["x_amz_credential"]).ToString ();
					var algorithm = (dataObj ["x_amz_algorithm"]).ToString ();
					var date = (dataObj ["x_amz_date"]).ToString ();
					var policy = (dataObj ["policy"]).ToString ();
					var signature = (dataObj ["x_amz_signature"]).ToString ();
					var success_action_redirect = (dataObj ["success_action_redirect"]).ToString ();
					hdrs.Add ("key", key);
					hdrs.Add ("acl", acl);
					hdrs.Add ("X-Amz-Credential", credential);
					hdrs.Add ("X-Amz-Algorithm", algorithm);
					hdrs.Add ("X-Amz-Date", date);
					hdrs.Add ("Policy", policy);
					hdrs.Add ("X-Amz-Signature", signature);
					hdrs.Add ("success_action_redirect", success_action_redirect);

					_task.CloudKey = key;
					// For type "a", the signature is kept as CloudToken and the object key as
					// CloudKey.
					_task.CloudToken = signature;
					request.Url = NSUrl.FromString (form_action);
				} else if (cloudType.Equals ("t", StringComparison.OrdinalIgnoreCase)) {
					string token = (dataObj ["token"]).ToString ();
					var form_action = (dataObj ["form_action"]).ToString ();
					hdrs.Add ("token", token);
					// For type "t", the form action URL itself is kept as CloudKey.
					_task.CloudKey = form_action;
					_task.CloudToken = token;
					request.Url = NSUrl.FromString (form_action);
				}
				// The file is read into the form body here, so a missing or unreadable file ends
				// with data set to null through the catch.
				data = WebHelper.Share.GetPostDataFromFile (_task.FilePath, hdrs, boundary);
			} catch (Exception ex) {
				data = null;
				Log.Warning (ex, "getSingleUploadData");
			}
		}
		#endregion

		private void startCloudTask ()
		{
			try {
                // With an invalid socket the limit is 0, so any size-limited upload of a non-empty
                // file is rejected as LengthLimit.
                long fileSizeMax = this.Socket.Invalid () ? 0 : this.Socket.UserMaxFileSize;
				// Log files always go as block uploads with no size limit.
				if (_task.TransferFrom == AirTransferFrom.LogFile) {
					_task.IsBlock = true;
					_task.SizeLimit = false;
				} else {
					_task.IsBlock = _task.FileSize > AirConfig.Share.StartBlockSize;
					// The threshold depends on country and the comparison is strict: a file
					// exactly at the threshold is sent as one single upload.
					if (this.Socket.User.Country.Compare ("cn")) {
						_task.IsBlock = _task.FileSize > AirConfig.Share.QiniuBlockSize;
					} else {
						_task.IsBlock = _task.FileSize > AirConfig.Share.AWSBlockSize;
					}
				}
				NSMutableData bodyData = new NSMutableData ();
				NSMutableUrlRequest request = new NSMutableUrlRequest ();
				request.CachePolicy = 0;
				request.TimeoutInterval = 20;
				this.onTaskUpdate (TaskStatusEnum.Start);
				//check is download
				if (_task.IsDownload) {
					string strDownloadURL = _task.Url;
					request.CachePolicy = NSUrlRequestCachePolicy.ReloadIgnoringCacheData;
					request.HttpMethod = "GET";
					request.Url = NSUrl.FromString (strDownloadURL);
					Log.Debug ("TaskAction->cloud download url: {0}", strDownloadURL);
				} else {
					Log.Information ("TaskAction->start cloud upload file={0}, device={1}", _task.FileName, _task.Device.Name);
					//upload
					_task.IsCloud = true;
					// The size limit applies only to uploads, because downloads take the branch
					// above.
					if (_task.SizeLimit && _task.FileSize > fileSizeMax) {
						this.onTaskUpdate (TaskStatusEnum.LengthLimit);
						return;
					}
					request.HttpMethod = "POST";

					JsonObject dictUploadAuth = null;
					//get upload auth
					if (!_task.HasCloudInfo || !_task.IsBlock) {
						// Auth is skipped only for a block upload that already holds cloud info,
						// so that a resumed multipart upload continues.
						string str = getCloudConfig (_task);
						dictUploadAuth = JsonParser.ParseString (str);
						// A reply without both "cloud" and "data" is either a success stat,
						// meaning the file already exists on the server, or a failure.
						if (dictUploadAuth == null || !dictUploadAuth.ContainsKey ("cloud") || !dictUploadAuth.ContainsKey ("data")) {
							if (_task.Status != TaskStatusEnum.Cancel && _task.Status != TaskStatusEnum.Deleted) {
								// if the file already exists on cloud
								if (JSonHelper.IsStatSuccess (str)) {
									Log.Information ("TaskAction->the file already exists on cloud: {0}", _task.FileName);
									_task.SetComplete ();
									// Existing files are given a seven-day expiry counted from
									// now.
									_task.ExpireTime = DateTime.Now.AddDays (7);
									_task.CloudType = dictUploadAuth.GetString ("cloud");
									_task.CloudKey = dictUploadAuth.GetString ("key");
									if (!this.Socket.Invalid ()) {
										this.Socket.SaveGarroVikTeamMsg (_task);
									}
								} else {
									_task.Status = TaskStatusEnum.Failed;
								}
							}
							this.onTaskUpdate ();
							return;
						}
					}
					_startTime = DateTime.Now;
					_dblSeconds = 0;
					// A fresh reply sets CloudType; a resumed block upload keeps the type stored
					// from its earlier attempt.
					if (dictUploadAuth != null && dictUploadAuth.ContainsKey ("cloud")) {
						_task.CloudType = dictUploadAuth.GetString ("cloud");
					}
					// start upload
					if (_task.IsBlock) {
						// The switch runs only when cloud info is still missing, and it fills in
						// key and token according to the cloud type.
						if (!_task.HasCloudInfo) {
							switch (_task.CloudType) {
							case "a": //amazon
								this.getAmazonCloudInfo (dictUploadAuth.GetString ("multipart_data"));
								if (!_task.HasCloudInfo) {
									this.onTaskUpdate (TaskStatusEnum.Failed);
								}
								break;
							case "q": //qiniu
								if (!_task.HasCloudInfo) {
									JsonObject data = dictUploadAuth ["data"] as JsonObject;
									_task.CloudKey = data.GetString ("key");
									_task.CloudToken = data.GetString ("token");
								}
								break;
							default:
								this.onTaskUpdate (TaskStatusEnum.Failed);
								break;
							}
						}
						// upload parts
						if (_task.HasCloudInfo) {
							// This path subscribes after construction, while the RemoteSupport
							// path passes the handler to the constructor.
							_blkClient = new BlkputClient (_task);
							_blkClient.TaskUpdate += new TaskActionDelegate (conn_TaskUpdate);
							_blkClient.Start ();
						}
						return;
					} else {
						// Single uploads always fetch fresh auth above, so dictUploadAuth is set
						// by this point.
						this.getSingleUploadData (dictUploadAuth, ref bodyData, ref request);
						if (bodyData == null) {
							_task.Status = TaskStatusEnum.Failed;
						}
						if (_task.Status == TaskStatusEnum.Failed || _task.Status == TaskStatusEnum.Completed) {
							this.onTaskUpdate ();
							return;
						}
						request.Body = bodyData;
					}
				}
				if (_task.Status == TaskStatusEnum.Start) {
					Log.Debug("TaskAction.startCloudTask->filename:{0},url:{1},isdownload:{2},device:{3}", _task.FileName, request.Url, _task.IsDownload, _task.Device != null ? _task.Device.Name : "");
					// The delegate is built with no handler and subscribed on the next line; its
					// third argument is true only for cloud downloads.
					var connDelegate = new TBUrlConnectionDelegate (_task, null, _task.IsCloud && _task.IsDownload);
					connDelegate.TaskUpdate += new TaskActionDelegate (conn_TaskUpdate);
					this._invokeObject.BeginInvokeOnMainThread (delegate {
						this._conn = NSUrlConnection.FromRequest (request, connDelegate);
						this._conn.Start();
					});
				}
			} catch (Exception ex) {
				_task.Error += ex + "\n";
				onTaskUpdate (TaskStatusEnum.Failed);
				Log.Warning (ex, "TaskAction.startCloudTask");
			}
		}

		private void HandleTaskActionDelegate (TaskInfo sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// Sends one LAN header and reads the reply code, then streams the file bytes and reads a
		/// receipt. A directory entry succeeds once the header is accepted. Only single files and
		/// folder ends report Completed or Failed from here; folder progress and failures are
		/// otherwise left to startDirectoryTask.
		/// </summary>
		private bool startSocketTask (Socket client, string path, TaskType type)
		{
			bool bRet = false;
			try {
				// is beginning of file
				if (type == TaskType.File || type == TaskType.FolderStart) {
					// Start is reported only at the beginning of a single file or a folder, not
					// for each folder entry.
					onTaskUpdate (TaskStatusEnum.Start);
				}
				// the path of current file
				string strCurrentPath = (type == TaskType.File) ? path : _task.FilePath + path.Substring (_task.FileName.Length);
				FileInfo file = new FileInfo (strCurrentPath);
				// Anything that is not an existing file is treated as a directory, including a
				// path that no longer exists.
				bool bIsDir = !file.Exists;

				string srcIdentify = string.Empty;
				string srcDevId = string.Empty;
				if (this.Socket.IsValid ()) {
					srcIdentify = this.Socket.User.AccountId;
					srcDevId = this.Socket.DeviceID;
				}
				//prepare json send to browser
				JObject jObj = new JObject ();
				// Account transfers use the account id as channel; every other transfer uses the
				// device id.
				jObj.Add ("channel_id", (_task.TransferFrom == AirTransferFrom.Account) ? srcIdentify : srcDevId);
				jObj.Add ("device_id", srcDevId);
				//short bid, 可以存long，但传输协议文档中指定的是short类型
				jObj.Add ("batch_id", _task.BatchIdentity.ToLong ());
				jObj.Add ("file_name", (type == TaskType.File) ? file.Name : path);
				// Files send their own length; directory entries send the folder total on
				// FolderStart and 0 otherwise.
				jObj.Add ("file_length", (bIsDir) ? ((type == TaskType.FolderStart) ? _task.FileSize : 0) : file.Length);
				jObj.Add ("device_type", 3);
				jObj.Add ("transfer_from", (int)_task.TransferFrom);
				jObj.Add ("type", (int)type);
				jObj.Add ("is_dir", (bIsDir ? 1 : 0));
				jObj.Add ("total_length", _task.FileSize);
				jObj.Add ("unique_id", _task.Identify.ToLong ());
				jObj.Add ("device_model", SeldeVia.Common.GetComputerName ());
				// The verify status is 5 for cancelled tasks, 6 for nearby retries and 4
				// otherwise.
				jObj.Add ("verify_status", (_task.IsCancelled) ? 5 : (_task.IsNearbyRetry) ? 6 : 4);
				string jobString = jObj.ToString ();

				// The frame is a 4-byte big-endian length followed by the UTF-8 JSON; BitConverter
				// is little-endian on this platform, so reversing gives network order, and a
				// 300-byte header goes out as 00 00 01 2C.
				byte[] tranferBuffer = Encoding.UTF8.GetBytes (jobString);
				int length = tranferBuffer.Length;
				byte[] arr = BitConverter.GetBytes (length);
				Array.Reverse (arr);
				client.Send (arr, 0, arr.Length, SocketFlags.None);
				Log.Information ("TaskAction->lan upload send header length: {0} after", length);
				client.Send (tranferBuffer, 0, tranferBuffer.Length, SocketFlags.None);
				Log.Information ("TaskAction->lan upload send header:{0} after", jobString);

				byte[] recvHeaderBuffer = new byte[4];
				// The peer answers with a 4-byte big-endian code that is reversed back before
				// conversion.
				client.Receive (recvHeaderBuffer, 0, recvHeaderBuffer.Length, SocketFlags.None);
				Array.Reverse (recvHeaderBuffer);
				var replyType = (TaskReplyType)(BitConverter.ToInt32 (recvHeaderBuffer, 0));
				Log.Information ("TaskAction->replyType: {0}, recvHeaderBuffer.Length: {1} task: {2}", replyType, recvHeaderBuffer.Length, strCurrentPath);
				// Each non-success code maps to its own status, and the method then returns false
				// without sending content.
				if (replyType != TaskReplyType.Success) {
					if (replyType == TaskReplyType.NotEnoughSpace) {
						_task.NotEnoughSpace = true;
						this.onTaskUpdate (TaskStatusEnum.SocketFailed);
					} else if (replyType == TaskReplyType.Verifying) {
						this.onTaskUpdate (TaskStatusEnum.SocketFailed);
					} else if (replyType == TaskReplyType.Cancelled) {
						onTaskUpdate (TaskStatusEnum.CancelledByOther);
					} else if (replyType == TaskReplyType.NotPermissions) {
						onTaskUpdate (TaskStatusEnum.NotPermissions);
					} else if (replyType == TaskReplyType.NotRemoteAccess) {
						onTaskUpdate (TaskStatusEnum.NotRemoteAccess);
					} else {
						this.onTaskUpdate (TaskStatusEnum.Failed);
					}
					return false;
				}
				bRet = true;
				// For a cancelled task, the accepted header is all that is sent.
				if (_task.IsCancelled) {
					return true;
				}
				if (!bIsDir) {
					Log.Information ("TaskAction->lan upload start send file:{0} ", strCurrentPath);
					// From here, success depends on the receipt that follows the content.
					bRet = false;
					_dblSeconds = 0;
					long lastSeekPosition = 0;
					long seekPosition = 0;
					long FileSize = _task.FileSize;
					// TransferBufferSize is in kilobytes; a value of 64 gives 65536-byte chunks.
					int bufferSize = AirConfig.Share.TransferBufferSize;
					try {
						using (FileStream fs = new FileStream (strCurrentPath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
							var arrBuffer = new byte[1024 * bufferSize];
							while (true) {
								if (_task.Status == TaskStatusEnum.Cancel || _task.Status == TaskStatusEnum.Deleted) {
									return false;
								}
								// lastSeekPosition tracks bytes read and seekPosition tracks bytes
								// sent; after reading 65536 bytes but sending 40000, they differ,
								// so the stream seeks back to 40000 and the unsent bytes are read
								// again.
								if (seekPosition != lastSeekPosition && seekPosition <= fs.Length) {
									lastSeekPosition = seekPosition;
									fs.Seek (seekPosition, SeekOrigin.Begin);
								}
								int nCountRead = fs.Read (arrBuffer, 0, arrBuffer.Length);
								if (nCountRead <= 0) {
									Log.Information ("TaskAction.startSocketTask->file stream read {0} count = 0", strCurrentPath);
									break;
								}
								lastSeekPosition += nCountRead;
								int nCountSend = client.Send (arrBuffer, 0, nCountRead, SocketFlags.None);
								seekPosition += nCountSend;
								_task.ProgressSize += nCountSend;
								// the file has more bytes to be read.
								double dbSeconds = DateTimeHelper.GetCostSeconds (_startTime);
								// Percent uses the task's total size, so within a folder
								// ProgressSize accumulates across files: 50 MB sent of 200 MB
								// gives 25.
								if (dbSeconds - _dblSeconds >= 1) {
									_dblSeconds = dbSeconds;
									int progressWidth = (int)(_task.ProgressSize * 100 / FileSize);
									// Speed is the average since _startTime, not the rate of the
									// last second.
									double speed = _task.ProgressSize / dbSeconds;
									_task.ProgressValue = progressWidth;
									_task.Speed = FileHelper.FormatFileSizeForSpeed ((long)speed) + "/s";
									if (_task.IsNotCancel) {
										this.onTaskUpdate ();
									}
								}
							}
						}
						// receive transfer success
						if (_task.Status != TaskStatusEnum.Cancel) {
							// The receipt is read only if the task was not cancelled during the
							// send.
							try {
								byte[] arrRecv = new byte[4];
								client.Receive (arrRecv, 0, arrRecv.Length, SocketFlags.None);
								Array.Reverse (arrRecv);
								replyType = (TaskReplyType)(BitConverter.ToInt32 (arrRecv, 0));
								Log.Information ("TaskAction->replyType: {0}, arrRecv.Length: {1}, file: {2}", replyType, arrRecv.Length, strCurrentPath);
								bRet = replyType == TaskReplyType.Success;
							} catch (SocketException sockEx) {
								if (client != null) {
									Log.Information ("TaskAction.startSocketTask.Receive.Receipt error -> Connected = {0}", client.Connected);
								}
								Log.Warning (sockEx, "TaskAction.startSocketTask.Receipt");
							}
						}
					} catch (Exception ex) {
						Log.Warning (ex.ToString (), "TaskAction.startSocketTask");
					}
				}
				// Folder start and folder entries report nothing here; a successful FolderEnd
				// marks the whole folder Completed.
				if (!bRet) {
					if (type == TaskType.File) {
						onTaskUpdate (TaskStatusEnum.Failed);
					}
				} else {
					if (type == TaskType.File || type == TaskType.FolderEnd) {
						onTaskUpdate (TaskStatusEnum.Completed);
					}
				}
			} catch (Exception ex) {
				// Any earlier exception, such as a failed header send, is reported as
				// SocketFailed.
				onTaskUpdate (TaskStatusEnum.SocketFailed);
				Log.Information ("TaskAction.startSocketTask-> send file {0} fail", _task.FilePath);
				Log.Warning (ex, "TaskAction.startSocketTask");
			}
			return bRet;
		}

		/// <summary>
		/// The task is marked Completed and announced before anything is sent; if sending fails,
		/// nearby transfers are re-announced as Failed and all other transfers are resent through
		/// Socket.SendText on a ThreadManager thread.
		/// </summary>
		private void startTextTask ()
		{
			AirConfig.Share.AddFileNotifyFilter (_task.Device.DeviceID, _task.Body);
			_task.Status = TaskStatusEnum.Completed;
			this.Socket.OnTextCallBack (_task);
			bool bRet = false;
			Socket socket = null;
			try {
				// The socket's Connected state decides whether the text is sent here or left to
				// the fallback in finally.
				socket = this.createSocket (_task.Device.NetOption.IPAddress, _task.Device.NetOption.FilePort, 5000);
				if(socket.Connected) {
					//prepare json send to browser
					string srcIdentify = string.Empty;
					string srcDevId = string.Empty;
					string strEmail = string.Empty;
					string strNick = string.Empty;
					if (!this.Socket.Invalid ()) {
						srcIdentify = this.Socket.User.AccountId;
						srcDevId = this.Socket.DeviceID;
						strEmail = this.Socket.User.Account;
						strNick = this.Socket.User.NickName;
					}
					JObject jObjDevInfo = new JObject ();
					jObjDevInfo.Add ("account_id", srcIdentify);
					jObjDevInfo.Add ("mail", strEmail);
					jObjDevInfo.Add ("nick_name", strNick);
					jObjDevInfo.Add ("name", Common.GetComputerName());
					jObjDevInfo.Add ("model", "Mac");
					jObjDevInfo.Add ("local_ip",  Common.GetIPAddress());
					jObjDevInfo.Add ("local_port",  AirFileServer.FILE_SERVER_PORT.ToInt32());
					JObject jObj = new JObject ();
					jObj.Add ("channel_id", srcIdentify);
					jObj.Add ("unique_device_id", srcDevId);
					jObj.Add ("device_type", 3);
					jObj.Add ("type", 4);
					jObj.Add ("transfer_from", (int)_task.TransferFrom);
					jObj.Add ("bid", _task.Identify.ToLong ());
					jObj.Add ("ver", Common.GetVersionNumber());
					jObj.Add ("device_info", jObjDevInfo);
					JObject jObjBody = new JObject ();
					jObjBody.Add ("device_model", SeldeVia.Common.GetComputerName ());
					jObjBody.Add ("msg", _task.Body);
					jObjBody.Add ("command_type", 0);
					JObject jObjSend = jObjBody;
					// The body is embedded as a serialized JSON string, not as a nested object.
					jObj.Add ("body", jObjSend.ToString ());
					string jobString = jObj.ToString ();
					// Same framing as file headers: a big-endian length, the UTF-8 JSON, then a
					// 4-byte reply code.
					byte[] tranferBuffer = Encoding.UTF8.GetBytes (jobString);
					int length = tranferBuffer.Length;
					byte[] arr = BitConverter.GetBytes (length);
					Array.Reverse (arr);
					socket.Send (arr, 0, arr.Length, SocketFlags.None);
					Log.Information ("TaskAction->lan text send header length: {0} ", length);
					socket.Send (tranferBuffer, 0, tranferBuffer.Length, SocketFlags.None);
					Log.Information ("TaskAction->lan text send header: {0} ", jobString);
					byte[] recvHeaderBuffer = new byte[4];
					socket.Receive (recvHeaderBuffer, 0, recvHeaderBuffer.Length, SocketFlags.None);
					Array.Reverse (recvHeaderBuffer);
					var replyType = (TaskReplyType)(BitConverter.ToInt32 (recvHeaderBuffer, 0));
					Log.Information ("TaskAction->replyType: {0}, recvHeaderBuffer.Length: {1}", replyType, recvHeaderBuffer.Length);
					bRet = replyType == TaskReplyType.Success;
				}
			} catch (Exception ex) {
				Log.Warning (ex, "startTextSocket");
			} finally {                
				// finally also runs after exceptions, so a throw before the reply still closes the
				// socket and reaches the fallback.
				if (socket != null && socket.Connected) {
					socket.Close ();
				}
				// bRet stays false unless the reply was Success, so a failed connect and an
				// unexpected reply take the same fallback.
				if (!bRet && this.Socket != null) {
					if (this._task.TransferFrom == AirTransferFrom.Nearby) {
						_task.Status = TaskStatusEnum.Failed;
						this.Socket.OnTextCallBack (_task);
					} else {
						Log.Information ("TaskAction.startTextTask->text task send failed, will send text with push");
						ThreadManager.Shares.Start ("TaskAction.startTextTask", delegate {
							this.Socket.SendText (_task);
						});
					}
				}
			}
		}
					
		/// <summary>
		/// Sends a folder as a sequence of framed entries over one socket: a start entry, one entry
		/// per child, then an end entry. It stops at the first failure, cancellation or full
		/// device.
		/// </summary>
		private void startDirectoryTask (AirDevice dev)
		{
			try {
				Log.Information ("TaskAction.startDirectoryTask->try connected socket: {0}", _task.FileName);
				_startTime = DateTime.Now;
				onTaskUpdate (TaskStatusEnum.Start);
				// A failed connect marks the task as cloud with no retry and fails it.
				Socket client = this.createSocket (dev.NetOption.IPAddress, dev.NetOption.FilePort, 5000);
				// when the device is not able to create a socket 
				if (client == null || !client.Connected) {
					_task.IsCloud = true;
					_task.AllowsRetry = false;
					this.onTaskUpdate (TaskStatusEnum.Failed);
					return;
				}
				// Children and the total FileSize are computed once from the file system and kept
				// on the task, so a rerun reuses them.
				if (_task.Children == null) {
					var contentList = new List<string> ();
					_task.FileSize = FileHelper.GetChildrenPath (ref contentList, _task.FilePath);
					_task.Children = contentList;
				}
				// if the TaskInfo is created by mobile platform, Children will not be created.
				for (int i = 0; i <= _task.Children.Count; i++) {
					bool bRet = false;
					if(_task.Status == TaskStatusEnum.Cancel || _task.Status == TaskStatusEnum.Failed) {
						Log.Information ("TaskAction.startDirectoryTask -> the directory task is terminated");
						break;
					} else if (client.Connected) {
						// Children[0] is sent twice, as FolderStart at i = 0 and as FolderEnd at i
						// = Count. With Children [r, a, b], the order is r start, a, b, then r
						// end.
						if (i == 0 || i == _task.Children.Count) {
							bRet = this.startSocketTask (client, _task.Children [0], (i == 0) ? TaskType.FolderStart : TaskType.FolderEnd);
						} else {
							bRet = this.startSocketTask (client, _task.Children [i], TaskType.FolderTransfer);
						}
					}
					// NotEnoughSpace and CancelledByOther keep the status startSocketTask already
					// set; any other failure becomes Failed.
					if(!bRet) {
						if (_task.NotEnoughSpace) { //one of the directory or file is not enough space.
							Log.Information ("TaskAction.startDirectoryTask->the device not enough space.");
							break;
						} else if (_task.Status == TaskStatusEnum.CancelledByOther) {
							break;
						}
						Log.Information ("TaskAction.startDirectoryTask -> the directory task is failed");
						this.onTaskUpdate (TaskStatusEnum.Failed);
						break;
					}
				}
				Log.Information ("TaskAction.startDirectoryTask->sent directory end");
				// The socket is closed after the loop whether the folder finished or broke early.
				client.Close ();
			} catch (Exception ex) {
				Log.Warning (ex, "TaskAction.startDirectoryTask");
			}
		}

		/// <summary>
		/// Stops the transfer first and then reports Failed, which is the reverse of Cancel; the
		/// status changes only if the task is not cancelled.
		/// </summary>
		public void Stop ()
		{
			this.stopTask ();
			this.onTaskUpdate (TaskStatusEnum.Failed);
		}

		/// <summary>
		/// Fields are cleared after stopping, so a second call does nothing.
		/// </summary>
		private void stopTask ()
		{
			if (_conn != null) {
				_conn.Cancel ();
				_conn.Dispose ();
				_conn = null;
			}
			if(_blkClient != null) {
				_blkClient.Stop ();
				_blkClient = null;
			}
		}

		/// <summary>
		/// Opens an IPv4 TCP socket with 1 MB buffers, falling back to 30 KB, and 20-second send
		/// and receive timeouts, then waits up to timeout milliseconds for the connect callback.
		/// The socket is returned even when the wait runs out, so callers check Connected.
		/// </summary>
		private Socket createSocket (string ipaddress, int port, int timeout)
		{
			var bufferSize = AirConfig.Share.TransferBufferSize;
			Log.Information ("TaskAction->try to connect socket (ip : {0}, port : {1})", ipaddress, port);
			Socket socket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try {
				socket.SendBufferSize = 1024 * 1024;//1M
			} catch (Exception ex) {
				socket.SendBufferSize = 30 * 1024;
				Log.Warning (ex.ToString (), "createSocket.SendBufferSize");
			}
			try {
				socket.ReceiveBufferSize = 1024 * 1024;//1M
			} catch (Exception ex) {
				socket.ReceiveBufferSize = 30 * 1024;
				Log.Warning (ex.ToString (), "createSocket.ReceiveBufferSize");
			}
			socket.ReceiveTimeout = 20000;
			socket.SendTimeout = 20000;
			socket.Blocking = true;
			try {
				ManualResetEvent waitEvent = new ManualResetEvent (false);
				//创建socket连接
				socket.BeginConnect (ipaddress, port, delegate(IAsyncResult ar) {
					waitEvent.Set ();
				}, null);
				// A timeout only ends the wait; the connect attempt itself is not cancelled.
				waitEvent.WaitOne (timeout);
			} catch (Exception ex) {
				Log.Warning (ex, "TaskManager.TaskAction.CreateSocket");
			}
			return socket;
		}

		/// <summary>
		/// Receives updates from the connection delegate and from the block client. It turns upload
		/// byte counts into progress and speed and forwards other changes. A terminal status stops
		/// the transfer.
		/// </summary>
		private void conn_TaskUpdate (TaskInfo task, EventArgs e)
		{
			// BytesWritten is added as an increment, so only upload progress in Start status
			// accumulates here.
			if ((!_task.IsDownload && task.Status == TaskStatusEnum.Start)) {
				_task.ProgressSize += task.BytesWritten;
				double dbSeconds = DateTimeHelper.GetCostSeconds (_startTime);
				if (dbSeconds - _dblSeconds >= 1) {
					_dblSeconds = dbSeconds;
					// Blocks finished in earlier attempts count too: with FileSize 100 MB,
					// CompleteBlockSize 40 MB and ProgressSize 10 MB, the progress is 50.
					_task.ProgressValue = (int)((_task.ProgressSize + _task.CompleteBlockSize) * 100 / _task.FileSize);
					_task.Speed = FileHelper.FormatFileSizeForSpeed (_task.ProgressSize / (long)dbSeconds) + "/s";
					this.onTaskUpdate ();
				}
			} else if (_task.IsNotCancel) {
				this.onTaskUpdate ();
			}
			// the task was completed or failed 
			if (task.Status == TaskStatusEnum.Completed || task.Status == TaskStatusEnum.Failed || task.Status == TaskStatusEnum.Cancel || task.Status == TaskStatusEnum.Deleted) {
				// Completed, Failed, Cancel and Deleted release the connection or block client.
				this.stopTask ();
			}
		}

		/// <summary>
		/// Transfer the status to the call and notify task
		/// </summary>
		/// <param name="status">Status to transfer</param>
		private void onTaskUpdate (TaskStatusEnum status)
		{
			// Once a task is cancelled its status no longer changes here and no event fires;
			// onTaskUpdate() without arguments still fires.
			if (_task.IsNotCancel) {
				_task.Status = status;
				this.onTaskUpdate ();
			}
		}

		/// <summary>
		/// A callback that a task has updated
		/// </summary>
		private void onTaskUpdate() {
			// Fires for any status, including a cancelled task, so the direct calls are used where
			// a final status must still be published.
			if (TaskUpdate != null) {
				TaskUpdate (_task, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Decodes base64 to UTF-8 XML and copies Bucket, Key and UploadId into CloudBucket,
		/// CloudKey and CloudToken. Empty input leaves the task unchanged, and parse errors are
		/// only logged.
		/// </summary>
		private void getAmazonCloudInfo (string strInfo)
		{
			if (strInfo.IsNotEmpty()) {
				try {
					XmlDocument doc = new XmlDocument ();
					// A null resolver stops the parser from fetching external DTDs or entities
					// named in the downloaded XML.
					doc.XmlResolver = null;
					doc.LoadXml (Encoding.UTF8.GetString (Convert.FromBase64String (strInfo)));
					// Reads the children of the second top-level node, which follows the XML
					// declaration when one is present.
					foreach (XmlNode node in doc.ChildNodes[1].ChildNodes) {
						var nodeName = node.Name;
						var nodeValue = node.InnerText;
						switch (nodeName) {
						case "Bucket":
							_task.CloudBucket = nodeValue;
							break;
						case "Key":
							_task.CloudKey = nodeValue;
							break;
						case "UploadId":
							_task.CloudToken = nodeValue;
							break;
						}
					}
				} catch (Exception ex) {
					Log.Warning (ex, "getAmazonCloudInfo");
				}
			}
		}

		/// <summary>
		/// Builds the upload-auth request for a normal cloud upload or a log file, encrypts it with
		/// the default key into the URL and returns the decrypted reply. It returns an empty string
		/// when the status is not Start, the reply is empty, or anything throws.
		/// </summary>
		private string getCloudConfig (TaskInfo task)
		{
			string jsonRet = "";
			try {
				AirDevice dev = task.Device;
				// The device id "fc.email" marks an email recipient, which is sent as "-1" for
				// target and type and as Email for the transfer type.
				bool bIsEmail = dev.DeviceID.Compare ("fc.email");

				// Log files use the feedback auth URL and send a plain file name, a random key and
				// the feedback id in place of the sender and receiver fields.
				string strGetUploadAuthFormat = (task.TransferFrom == AirTransferFrom.LogFile) ? AirSetting.UrlFeedbackAuth : AirSetting.UrlGetUploadAuth;
				string srcIdentify = this.Socket.Invalid () ? "0" : this.Socket.User.AccountId;
				string destIdentify = bIsEmail ? "-1" : dev.DeviceID;
				// if the cloud upload failed => fc will push to sender
				var destType = bIsEmail ? "-1" : (dev.TransferFrom == AirTransferFrom.Friend) ? "000" : (dev.DeviceType == AirDeviceType.Android) ? "100" : "400";
				AirTransferFrom transferFrom = bIsEmail ? AirTransferFrom.Email : task.Device.TransferFrom;
				//prepare json to get upload auth
				JObject jObj = new JObject ();
				Log.Information ("TaskAction->start using cloud:{0}/{1}", task.FilePath, dev == null ? "mail" : dev.Name);
				string filetype = Path.GetExtension (task.FileName).ToLower ().TrimStart ('.');
				jObj.Add ("filetype", filetype.IsEmpty () ? "garrovik" : filetype);
				//account id
				jObj.Add ("account_id", srcIdentify);
				//device type
				jObj.Add ("device_type", AirHelper.Device_Type);
				//multiple partition
				jObj.Add ("multiple_part", task.IsBlock);
				// Guid format "N" gives 32 hex digits without hyphens, so every log upload gets a
				// new key.
				if (task.TransferFrom == AirTransferFrom.LogFile) {
					jObj.Add ("filename", task.FileName);
					jObj.Add ("key", Guid.NewGuid ().ToString ("N"));
					jObj.Add ("feedback_id", task.FeedbackId);
				} else {
					//filename
					jObj.Add ("filename", task.FileName.GetEncryptString ());
					//添加国家
					jObj.Add ("country", this.Socket.Invalid () ? "en" : this.Socket.User.Country);
					jObj.Add ("from", srcIdentify);						//FROMepTouch
					jObj.Add ("to", destIdentify);						// filter  for fc
					jObj.Add ("size", task.FileSize);					//文件大小 
					jObj.Add ("from_type", "200");						//FROMdeviceType
					jObj.Add ("to_type", destType);						//TOdeviceType
					// filter for file hash
					jObj.Add ("hash", FileHelper.GetFileHash (task.FilePath)); //附加, for script
					jObj.Add ("device_model", this.Socket.Invalid () ? "" : this.Socket.User.NickName);	//device model
					jObj.Add ("transfer_type", (int)transferFrom);	//cloud type
				}
				// iOS and Friend targets ask for a push alert; only iOS also sends its APNs token.
				if (dev.DeviceType == AirDeviceType.iOS || dev.DeviceType == AirDeviceType.Friend) {
					jObj.Add ("isapn", 1);
					string apnmsg = string.Empty;
					JsonObject js = new JsonObject ();
					js.Add ("loc-key", "APNs_New_File");
					apnmsg = JsonParser.SaveString (js);
					jObj.Add ("apnmsg", apnmsg);
					if (dev.DeviceType == AirDeviceType.iOS) {
						jObj.Add ("apn_id", dev.ApnsToken);
					}
				}
				// The URL format here takes one argument, the encrypted JSON.
				string strPrm = jObj.ToString (Newtonsoft.Json.Formatting.None).GetEncryptString ();
				string strURL = string.Format (strGetUploadAuthFormat, strPrm);
				Log.Debug ("TaskAction->start get upload auth: {0}", strURL);
				jsonRet = string.Empty;
				if (task.Status == TaskStatusEnum.Start) {
					var dtStart = DateTime.Now;
					string ret = WebHelper.Share.GetString (strURL, Socket.SessionToken).ToString ();
					var dtEnd = DateTime.Now;
					task.AuthCostTime = (int)(dtEnd - dtStart).TotalMilliseconds;
					Log.Debug ("TaskAction->Upload auth ret length: {0}", ret.Length);
					if (string.IsNullOrEmpty (ret)) {
						return string.Empty;
					}
					jsonRet = ret.GetDecryptString ();
					Log.Debug ("TaskAction->Upload auth length: {0}", jsonRet == null ? 0 : jsonRet.Length);
				}
			} catch (Exception ex) {
				Log.Warning (ex, "getCloudConfig");
			}
			return jsonRet;
		}

		/// <summary>
		/// Same field mapping as getRSSingleUploadData for types "q", "a" and "t". Fields are read
		/// through indexers, so a missing "data" or field throws and data ends up null.
		/// </summary>
		private void getSingleUploadData (JsonObject dictUploadAuth, ref NSMutableData data, ref NSMutableUrlRequest request)
		{
			try {
				JsonObject dataObj = (dictUploadAuth["data"] as JsonObject);
				string cloudType = ((dictUploadAuth ["cloud"]).ToString ());
				_task.CloudType = cloudType;
				// The boundary must match between Content-Type and the generated body.
				string boundary = tbCommon.RandomBoundary ();
				request ["Content-Type"] = "multipart/form-data; boundary=" + boundary;
				var hdrs = new NameValueCollection ();
				cloudType = cloudType.ToLower ();
				if (cloudType.Equals ("q", StringComparison.OrdinalIgnoreCase)) {
					string token = (dataObj ["token"]).ToString ();
					string key = (dataObj ["key"]).ToString ();
					hdrs.Add ("token", token);
					hdrs.Add ("x:key", key);
					_task.CloudKey = key;
					_task.CloudToken = token;
					request.Url = NSUrl.FromString (AirSetting.UrlQiniu);
				} else if (cloudType.Equals ("a", StringComparison.OrdinalIgnoreCase)) {
					var form_action = (dataObj ["form_action"]).ToString ();
					var key = (dataObj ["key"]).ToString ();
					var acl = (dataObj ["acl"]).ToString ();
					var credential = (dataObj ["x_amz_credential"]).ToString ();
					var algorithm = (dataObj ["x_amz_algorithm"]).ToString ();
					var date = (dataObj ["x_amz_date"]).ToString ();
					var policy = (dataObj ["policy"]).ToString ();
					var signature = (dataObj ["x_amz_signature"]).ToString ();
					var success_action_redirect = (dataObj ["success_action_redirect"]).ToString ();
					hdrs.Add ("key", key); hdrs.Add ("acl", acl); hdrs.Add ("X-Amz-Credential", credential); hdrs.Add ("X-Amz-Algorithm", algorithm); hdrs.Add ("X-Amz-Date", date); hdrs.Add ("Policy", policy); 
					hdrs.Add ("X-Amz-Signature", signature); hdrs.Add ("success_action_redirect", success_action_redirect);

					_task.CloudKey = key;
					_task.CloudToken = signature;
					request.Url = NSUrl.FromString (form_action);
				} else if (cloudType.Equals ("t", StringComparison.OrdinalIgnoreCase)) {
					string token = (dataObj ["token"]).ToString ();
					var form_action = (dataObj ["form_action"]).ToString ();
					hdrs.Add ("token", token);
					_task.CloudKey = form_action;
					_task.CloudToken = token;
					request.Url = NSUrl.FromString (form_action);
				}
				data = WebHelper.Share.GetPostDataFromFile (_task.FilePath, hdrs, boundary);
			} catch (Exception ex) {
				data = null;
				Log.Warning (ex, "getSingleUploadData");
			}
		}
	}
}
