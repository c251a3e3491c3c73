/*
 * Runs a feedback form that lives in a web view. The page raises actions through the web view's
 * handlers, and the controller replies by calling page functions through "PC_API". Images the user
 * picks become cloud upload tasks in TransferManager and are tracked in _lstUploadfile. TaskUpdate
 * events push each task's state, speed and progress back to the page. Submitting posts an
 * encrypted form on a worker thread; when the server returns code 1 with a feedback id, the
 * controller binds the completed images to that id, queues log uploads and asks the chosen phone
 * for its logs. Closing the window stops script calls, deletes the tracked tasks and unhooks the
 * socket callback.
 */
using System;
using System.IO;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Foundation;
using AppKit;
using CoreGraphics;
using WebKit;
using SeldeVia;

using Newtonsoft.Json.Linq;

namespace GarroVik
{
	[Register("FeedbackController")]
	public class FeedbackController : NSWindowController
	{
		/// <summary>
		/// Set only by the loading constructor, which also subscribes to its CallBack; the
		/// WillClose handler unsubscribes. Its user and devices feed the account id and the page's
		/// device list.
		/// </summary>
		private AirSocket _socket = null;
		/// <summary>
		/// Used as the device of every upload task and as the key for FindTask when the page
		/// retries or deletes a file.
		/// </summary>
		const string _cntDeviceId = "@Feedback_Tran_log";
		/// <summary>
		/// Prefixes of task Identify values; taskUpdate uses them to tell a failed log upload from
		/// a failed image upload.
		/// </summary>
		const string _cntLogFileKey = "LogFile_";
		const string _cntImageFileKey = "LogImage_";
		/// <summary>
		/// Becomes true in WillClose; after that, script calls, the success page and task updates
		/// all return early.
		/// </summary>
		bool _isCloseWindow = false;

		#region -- View --

		[Outlet]
		WebView webFeedback { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (webFeedback != null)
			{
				webFeedback.Dispose();
				webFeedback = null;
			}
		}
		#endregion

		public bool IsSubmit { get; set; }
		/// <summary>
		/// Holds the images picked in this window. It is used for the duplicate-path check, for
		/// binding on submit and for deletion on close; the success page clears it and WillClose
		/// may set it to null.
		/// </summary>
		List<TaskInfo> _lstUploadfile = new List<TaskInfo>();
		/// <summary>
		/// Replaced in AwakeFromNib by the measured title-bar height, which triggerWebviewResize
		/// adds to the page's requested height.
		/// </summary>
		nfloat _titleHeight = 22f;

		#region -- Constructors --

		// Called when created from unmanaged code
		public FeedbackController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public FeedbackController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		// Call to load from the XIB/NIB file
		public FeedbackController(AirSocket socket) : base("Feedback")
		{
			// The socket may be null here; only a non-null socket gets the callback.
			_socket = socket;
			if (_socket != null)
			{
				_socket.CallBack += airSocket_CallBack;
			}
			Initialize();
		}

		// Shared initialization code
		void Initialize()
		{
		}

		#endregion

		//strongly typed window accessor
		public new Feedback Window
		{
			get
			{
				return (Feedback)base.Window;
			}
		}


		// 页面载入完成后调用该方法
		public override void WindowDidLoad()
		{
			base.WindowDidLoad();
			this.ToCenter();
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			var screenRect = Window.ContentView.Frame;
			var windowRect = Window.Frame;

			// Frame height minus content height: a 522-point window with 500-point content gives
			// 22.
			_titleHeight = windowRect.Height - screenRect.Height;
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				// Interface Init
				initControls();

				// Remote Interface Text Init
				initControlTitles();

				// Add Action to Button
				initControlActions();
			}
		}

		/// <summary>
		/// Shows a single-image picker as a sheet on this window. On OK, a path not already in
		/// _lstUploadfile starts an upload, and a repeated path sends fail tip -2 to the page.
		/// </summary>
		private void getUploadPic()
		{
			var openFileDlg = new NSOpenPanel()
			{
				AllowsMultipleSelection = false,
				AllowsOtherFileTypes = false,
				CanChooseDirectories = false,
				CanCreateDirectories = false,
				CanChooseFiles = true,
				ReleasedWhenClosed = true,
				AnimationBehavior = NSWindowAnimationBehavior.AlertPanel,
				AllowedFileTypes = new string[] { "jpg", "bmp", "png", "gif" },
			};
			var nsp = openFileDlg;
			nsp.BeginSheet(Window, (nint code) =>
			{
				string strimgFile = string.Empty;
				if (code == (int)NSPanelButtonType.Ok)
				{//用户点击确认button
					strimgFile = nsp.Url.Path;
					if (_lstUploadfile.Any(a => a.FilePath.Compare(strimgFile)) == false)
					{
						TDConnector.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackComfirmUploadPic);
						uploadImageFile(strimgFile);
					}
					else
					{
						showFailTip(-2);
					}
				}
				// Runs after both OK and cancel.
				AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
			});

		}

		/// <summary>
		/// Queues a cloud upload for one picked image and adds a row to the page. FeedbackId stays
		/// 0; the image reaches a feedback only through the bind request in submitFeedbackThread,
		/// using its CloudKey.
		/// </summary>
		private void uploadImageFile(string imageFile)
		{
			TaskInfo task = new TaskInfo();
			FileInfo file = new FileInfo(imageFile);

			task.TransferFrom = AirTransferFrom.LogFile;
			task.FilePath = imageFile;
			task.FileName = Path.GetFileName(imageFile);

			task.FileSize = file.Length;
			task.IsCloud = true;
			task.FeedbackId = 0;
			task.SizeLimit = false;
			// The image prefix plus a 32-hex-digit Guid, so taskUpdate can recognise the task by
			// StartsWith.
			task.Identify = string.Concat(_cntImageFileKey, Guid.NewGuid().ToString("N"));
			task.Device = new AirDevice(_cntDeviceId);

			TransferManager.Shares.Add(task);
			_lstUploadfile.Add(task);

			// The new row is added with state taken from GetState(0); later changes arrive through
			// taskUpdate.
			refreshWebViewContent(task, true);
		}

		/// <summary>
		/// Uploads a copy of a log file, already tied to feedbackId. The task is not added to
		/// _lstUploadfile, so it is neither bound nor deleted on close. Any error is only logged.
		/// </summary>
		private void uploadLogFile(int feedbackId, string logFile)
		{
			try
			{
				string file = logFile;
				if (File.Exists(file))
				{
					string tmpFile = Path.Combine(Folder.TempFolder, Guid.NewGuid().ToString("N") + ".log");
					FileInfo fileInfo = new FileInfo(file);
					TaskInfo task = new TaskInfo();

					// The task reads the temp copy, while FileName keeps the original name and
					// FileSize comes from the original file.
					File.Copy(file, tmpFile);
					if (File.Exists(tmpFile))
					{
						task.TransferFrom = AirTransferFrom.LogFile;
						task.FilePath = tmpFile;
						task.FileName = Path.GetFileName(file);
						task.FileSize = fileInfo.Length;
						task.IsCloud = true;
						task.FeedbackId = feedbackId;
						task.SizeLimit = false;
						task.Identify = string.Concat(_cntLogFileKey, Guid.NewGuid().ToString("N"));
						task.Device = new AirDevice(_cntDeviceId);

						TransferManager.Shares.Add(task);
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "FeedbackController.uploadLogFile");
			}
		}

		private void webFeedbackCallWebScript(string method, string json, bool clearAll)
		{
			// Prefixes the page function name: "showFailTip" becomes "Feedback_showFailTip".
			webViewCallWebScript("Feedback_" + method, json, clearAll);
		}

		/// <summary>
		/// Calls a page function through "PC_API", optionally sending "Feedback_clearAll" first.
		/// </summary>
		private void webViewCallWebScript(string method, string json, bool clearAll)
		{
			if (_isCloseWindow)
			{
				return;
			}
			if (!NSThread.IsMain)
			{
				// Re-enters on the main thread, so the close check above runs again there. A
				// window closed in between still suppresses the call.
				BeginInvokeOnMainThread(() =>
				{
					webViewCallWebScript(method, json, clearAll);
				});
				return;
			}

			if (clearAll)
			{
				((TBWebView)webFeedback).CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Feedback_clearAll") });
			}

			// A call with an empty name or empty json sends nothing beyond the optional clearAll.
			if (!string.IsNullOrEmpty(method) && !string.IsNullOrEmpty(json))
			{
				((TBWebView)webFeedback).CallWebScriptMethod("PC_API", new NSObject[] { new NSString(method), new NSString(json) });
			}
		}

		private void showSuccessPage()
		{
			if (_isCloseWindow)
			{
				return;
			}
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(showSuccessPage);
				return;
			}
			// After the list is cleared, closing the window no longer deletes these submitted
			// tasks.
			_lstUploadfile.Clear();
			((TBWebView)webFeedback).CallWebScriptMethod("PC_API", new NSObject[] { new NSString("Feedback_showSuccessPage") });
		}

		/// <summary>
		/// Sends {"code":n} to the page: -2 for a repeated image, or the server code (0 when no
		/// code was read) after a failed submit.
		/// </summary>
		private void showFailTip(int code)
		{
			JObject root = new JObject();
			root.Add("code", code);

			webFeedbackCallWebScript("showFailTip", root.ToString(Formatting.None), false);
		}

		/// <summary>
		/// Builds {"list":[one item],"time":date,"order":order} for addFileItems.
		/// </summary>
		private string getFileTransfers(TaskInfo task, string date, int order)
		{
			JObject result = new JObject();

			try
			{
				JArray list = new JArray();
				JObject item = new JObject();
				item.Add("id", task.Identify);
				item.Add("type", (int)task.Type);
				item.Add("name", task.FileName);
				item.Add("size", FileHelper.FormatFileSize(task.FileSize));
				item.Add("date", task.CreateTime.ToUnixMilliseconds());
				item.Add("state", task.GetState(0).ToString());
				// Endpoint codes: a cloud upload goes from "1" to "3", a non-cloud upload from "1"
				// to "2", and a cloud download from "3" to "1".
				item.Add("from", task.IsDownload ? (task.IsCloud ? "3" : "2") : "1");
				item.Add("to", task.IsDownload ? "1" : (task.IsCloud ? "3" : "2"));
				item.Add("saveDay", task.ExpireTime.GetDayWithToDay());

				list.Add(item);
				result.Add("list", list);
				result.Add("time", date);
				result.Add("order", order);
			}
			catch (Exception e)
			{
				// On failure the partly built object is still returned; if the failure happens
				// before "list" is added, the result is "{}".
				Log.Warning(e.ToString(), "getFileTransfers");
			}
			return result.ToString();
		}

		/// <summary>
		/// Sends a new row (time "0", order 1) or an update for an existing row.
		/// </summary>
		private void refreshWebViewContent(TaskInfo task, bool isNew)
		{
			string result;
			if (isNew)
			{
				result = getFileTransfers(task, "0", 1);
				webFeedbackCallWebScript("addFileItems", result, false);
			}
			else //{"id":"1","state":"0"}
			{
				JObject json = null;
				// A running task is always shown as state "1". Speed and progress follow unless
				// the task is of type Text.
				if (task.Status == TaskStatusEnum.Start)
				{
					JObject root = new JObject();
					root.Add("id", task.Identify);
					root.Add("state", "1");

					json = root;
					webFeedbackCallWebScript("setFileState", json.ToString(), false);

					if (task.Type != TaskTypeEnum.Text)
					{
						JObject root1 = new JObject();
						root1.Add("id", task.Identify);
						root1.Add("speed", task.Speed);
						json = root1;
						webFeedbackCallWebScript("updateFileSpeed", json.ToString(), false);

						JObject root2 = new JObject();
						root2.Add("id", task.Identify);
						root2.Add("progress", task.ProgressValue);
						json = root2;
						webFeedbackCallWebScript("updateFileProgress", json.ToString(), false);
					}
				}
				else
				{
					JObject root = new JObject();
					root.Add("id", task.Identify);
					root.Add("state", task.GetState(0).ToString());
					json = root;
					webFeedbackCallWebScript("setFileState", json.ToString(), false);
				}

				// A deleted task is also dropped from the list and removed from the page.
				if (task.Status == TaskStatusEnum.Deleted)
				{
					deletetUploadImage(task.Identify);
				}
			}
		}

		/// <summary>
		/// Removes the task from _lstUploadfile by Identify and tells the page to remove its row
		/// with operation 1, the same code the page uses to ask for a delete.
		/// </summary>
		private void deletetUploadImage(string identify)
		{
			try
			{
				_lstUploadfile.RemoveAll(a => a.Identify.Compare(identify));
				JObject root = new JObject();
				root.Add("id", identify);
				root.Add("operation", 1);
				webFeedbackCallWebScript("fileOperate", root.ToString(), false);
			}
			catch (Exception e)
			{
				Log.Warning(e, "deletetUploadImage");
			}
		}

		/// <summary>
		/// Receives updates for every task TransferManager reports and forwards each to the page.
		/// Failures are also counted in analytics, but only for Identify values that carry one of
		/// the two prefixes.
		/// </summary>
		private void taskUpdate(TaskInfo sender, EventArgs e)
		{
			if (_isCloseWindow)
			{
				return;
			}
			Log.Debug("Identify={0},Status={1},ProgressSize={2},ProgressValue={3}", sender.Identify, 
				sender.Status.ToString(), sender.CompletedSize, sender.ProgressValue);

			if (sender.Status == TaskStatusEnum.Failed)
			{
				AirModelKey key = AirModelKey.None;

				if (sender.Identify.StartsWith(_cntImageFileKey))
				{
					key = AirModelKey.FeedbackUploadPicFail;
				}
				else if (sender.Identify.StartsWith(_cntLogFileKey))
				{
					key = AirModelKey.FeedbackUploadLogFail;
				}

				if (key != AirModelKey.None)
				{
					TDConnector.Shares.Collect(null, AirModelKey.Feedback, key);
				}
			}
			refreshWebViewContent(sender, false);
		}

		/// <summary>
		/// Each -= before += leaves exactly one subscription per handler even if this runs again.
		/// </summary>
		private void initWebView()
		{
			try
			{
				TBWebView webView = (TBWebView)webFeedback;
				webView.LoadRequest(ResourcesHelper.GetHtmlResource("Feedback.html"));
				webView.TriggerPageLoadedEventHandler -= triggerPageLoaded;
				webView.TriggerPageLoadedEventHandler += triggerPageLoaded;
				webView.TriggerActiveHandler -= triggerActiveHandler;
				webView.TriggerActiveHandler += triggerActiveHandler;
				webView.TriggerNavigatingEventHandler -= triggerNavigatingEventHandler;
				webView.TriggerNavigatingEventHandler += triggerNavigatingEventHandler;
				webView.FireFeedbackHandler -= fireFeedbackHandler;
				webView.FireFeedbackHandler += fireFeedbackHandler;
			}
			catch (Exception e)
			{
				Log.Warning(e, "Feedback.initWebView");
			}
		}

		#region -- WebView Function --

		/// <summary>
		/// Handles row operations from the page: "1" deletes and "8" retries. A missing or
		/// non-object argument throws, and the error is logged.
		/// </summary>
		private void feedbackFileAction(JToken args)
		{
			try
			{
				JObject param = args as JObject;
				string id = "";
				string operation = "";

				id = param.GetValue<string>("id");
				operation = param.GetValue<string>("operation");

				switch (operation)
				{
					case "1":
						if (!id.IsEmpty())
						{
							TDConnector.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackDeletePic);

							// A task that is found is deleted in TransferManager; only an id it
							// does not know is removed from the list and the page here.
							TaskInfo task = TransferManager.Shares.FindTask(_cntDeviceId, id);
							if (task != null)
							{
								TransferManager.Shares.Delete(task);
							}
							else
							{
								deletetUploadImage(id);
							}
						}
						break;
					case "8":
						TaskInfo taskInfo = TransferManager.Shares.FindTask(_cntDeviceId, id);
						if (taskInfo != null)
						{
							TDConnector.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackRetryTransfer);
							TransferManager.Shares.ReSet(taskInfo);
						}
						break;
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "feedbackFileAction");
			}
		}

		private void submitFeedback(JToken args)
		{
			// Keeps the network posts and file work off the main thread.
			ThreadStart ts = () => { submitFeedbackThread(args); };
			ThreadManager.Shares.Start("submitFeedback", ts, null);
		}

		/// <summary>
		/// Sends the form and then takes the follow-up steps that depend on the returned id. The
		/// finally block picks the page's outcome only from the first server code, so an exception
		/// thrown after code becomes 1 still leads to the success page.
		/// </summary>
		private void submitFeedbackThread(JToken args)
		{
			int code = 0;

			try
			{
				JObject param = args as JObject;
				string type = "0";
				string content = "";
				string email = "";
				string iisUploadLog = "0";
				string currLan = "";
				string deviceId = "";

				// Stays true until the finally block resets it.
				IsSubmit = true;

				type = param.GetValue<string>("feedbackType");
				content = param.GetValue<string>("content");
				email = param.GetValue<string>("email");
				iisUploadLog = param.GetValue<string>("uploadLog");
				currLan = param.GetValue<string>("lang");
				deviceId = param.GetValue<string>("deviceId");

				JObject root = new JObject();
				string accountID = AirSocket.Shares.UniqueID;

				// account_id falls back to the unique id when the socket is not usable; unique_id
				// always carries that unique id.
				if (_socket.Invalid())
				{
					root.Add("account_id", accountID);
				}
				else
				{
					root.Add("account_id", _socket.User.AccountId);
				}
				root.Add("os_type", "mac");//win、mac、linux
				root.Add("app_version", Common.GetSoftVersion());
				root.Add("channel", Common.GetChannelID());
				root.Add("unique_id", accountID);
				root.Add("device_type", AirHelper.Device_Type);
				// A null "uploadLog" converts to 0. A non-numeric value throws and ends in fail
				// tip 0.
				root.Add("is_upload_log", Convert.ToInt32(iisUploadLog));
				root.Add("ui_lang", currLan);
				root.Add("email", email);
				root.Add("content", content);
				root.Add("feedback_type", type);
				root.Add("lang", NSLocale.CurrentLocale.LocaleIdentifier.ToLower());

				byte[] cipherData = AirHelper.GetEncryptArrayForParamQ(root.ToString(Formatting.None), AirCommon.Get_New_Key);
				ExecuteResult result = WebHelper.Share.PostData(AirSetting.UrlPCFeedback, cipherData,
					                      20, 1, true, false);
				if (result.NoError)
				{
					JsonObject json = JsonParser.ParseString(result.ToString());

					if (json != null)
					{
						code = json.GetInt("code");
						if (code == 1)
						{
							JsonObject dataObject = json.GetObject("data");
							if (dataObject != null)
							{
								int feedbackID = dataObject.GetInt("feedbackid");
								if (feedbackID != 0)
								{
									#region -- bind file to cloud --

									if (_lstUploadfile.Count > 0)
									{
										// Only finished uploads are bound; images still uploading
										// or failed stay unattached.
										var uploadCloudfiles = _lstUploadfile.FindAll(a => a.Status == TaskStatusEnum.Completed);
										if (uploadCloudfiles != null && uploadCloudfiles.Any())
										{
											JArray arryWhere = new JArray();
											foreach (TaskInfo task in uploadCloudfiles)
											{
												//file
												JObject rootfile = new JObject();
												rootfile.Add("key", task.CloudKey);
												rootfile.Add("feedback_id", feedbackID);
												arryWhere.Add(rootfile);
											}
											// Payload example:
											// [{"key":"<CloudKey>","feedback_id":123}].
											cipherData = AirHelper.GetEncryptArrayForParamQ(arryWhere.ToString(Formatting.None), null);
											result = WebHelper.Share.PostData(AirSetting.UrlFeedbackBind, cipherData,
												20, 1, true, false);

											if (result.Code != ResultCode.Success)
											{
												Log.Information("FeedbackControler->submitFeedback.Bind-> Code={0},Message={1}",
													result.ReturnCode, result.Message);
												// Both bind failures throw. The catch below logs
												// them, and log uploads and the phone request are
												// skipped.
												throw new Exception(result.Message);
											}

											json = JsonParser.ParseString(result.ToString());
											if (json.GetInt("code") < 1)
											{
												throw new Exception("code != 1");
											}
										}
									}
									#endregion

									#region -- iisUploadLog --

									if (iisUploadLog.Compare("1"))
									{
										TDConnector.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackUploadLog);
										uploadLogFile(feedbackID, Log.DefaultLogFile);

										// Directory.GetFiles returns full paths, so a file matches
										// only when AirStreamClient.DefaultLogFile is a prefix of
										// its full path.
										string[] logFiles = Directory.GetFiles(Folder.LogsFolder);
										if (logFiles.Length > 0)
										{
											foreach (string tmpFile in logFiles)
											{
												if (tmpFile.StartsWith(AirStreamClient.DefaultLogFile, StringComparison.Ordinal))
												{
													uploadLogFile(feedbackID, tmpFile);
												}
											}
										}
									}
									#endregion

									#region -- call mobile upload logs --

									if (!_socket.Invalid())
									{
										// The phone is the device the form named in "deviceId".
										// With feedback id 123, the request path ends in
										// "feedback_id=123".
										AirDevice device = _socket.UserDevices.Find(aa => aa.Equals(deviceId));
										if (device != null)
										{
											ExecuteResult ret = _socket.GetDataFromPhone(device, 
												string.Format("/sdctl/feedback/sendlog/?feedback_id={0}", feedbackID), false);
											Log.Debug("FeedbackController.submitFeedbackThread -> call {0} to upload log file, id: {1}, ret: {2}", 
												device.Name, feedbackID, ret);
										}
									}

									#endregion
								}
							}
						}
					}
				}
				else
				{
					Log.Information("FeedbackControler->sendFeedbackHandler-> Code={0},Message={1}",
						result.ReturnCode, result.Message);
				}
			}
			catch (Exception e)
			{
				Log.Warning(e.ToString(), "sendFeedbackHandler");
			}
			finally
			{
				// Every run ends by telling the page the outcome.
				IsSubmit = false;
				if (code != 1)
				{
					showFailTip(code);
				}
				else
				{
					showSuccessPage();
				}
			}
		}

		/// <summary>
		/// Dispatches page messages by their "action" field. Empty or unknown actions are ignored.
		/// </summary>
		private void fireFeedbackHandler(JToken args)
		{
			try
			{
				JObject json = args as JObject;
				string action = json.GetValue<string>("action");

				if (action.IsEmpty())
				{
					return;
				}
				switch (action)
				{
					case "feedbackFileAction":
						feedbackFileAction(args);
						break;
					case "sendFeedback":
						TDConnector.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackSubmit);
						submitFeedback(args);
						break;
					case "triggerWebviewResize":
						triggerWebviewResize(args);
						break;
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "fireFeedbackHandler");
			}
		}

		/// <summary>
		/// Grows or shrinks the window to the content size the page reports.
		/// </summary>
		private void triggerWebviewResize(JToken args)
		{
			nfloat width = 0f;
			nfloat height = 0f;
			nfloat newTop = 0f;
			nfloat newLeft = 0f;
			JObject json = args as JObject;
			var rect = Window.Frame;

			width = (float)json.GetValue<int>("width");
			height = (float)json.GetValue<int>("height");
			// A height of 0 is ignored.
			if (height == 0)
			{
				return;
			}
			height += _titleHeight;

			// The width never drops below the current width.
			if (width < rect.Width)
			{
				width = rect.Width;
			}
			// Shifts the origin by the height change so that origin plus height stays fixed. For
			// rect.Top 300 and height 500, a page height of 600 gives 622 and an origin of 300 -
			// 122 = 178, keeping the sum at 800.
			newTop = rect.Top - (height - rect.Height);
			newLeft = rect.Left;
			Window.SetFrame(new CGRect(new CGPoint(newLeft, newTop), new CGSize(width, height)), true, true);
		}

		#endregion

		#region -- WebView Action --

		private void triggerNavigatingEventHandler(string args)
		{
			if (!args.IsEmpty())
			{
				// Links the page navigates to are URL-decoded and opened through AirHelper instead
				// of in this view.
				AirHelper.OpenUrl(WebHelper.Share.UrlDecode(args), true);
			}
		}

		/// <summary>
		/// Handles page commands: "11" picks a photo, "5" clears the app's feedback reference, and
		/// "13" records an analytics event.
		/// </summary>
		private void triggerActiveHandler(string operation, JToken args)
		{
			JObject json = args as JObject;
			try
			{
				switch (operation)
				{
					case "11": //pick photo
						TDConnector.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackUploadPic);
						getUploadPic();
						break;
					case "5": //close
						TDConnector.Shares.Collect(null, AirModelKey.Feedback, AirModelKey.FeedbackClose);
						AppDelegate.Share.Feedback = null;
						break;
					case "13":
						int tid = 0;
						AirModelKey key = AirModelKey.None;
						switch (json.GetValue<string>("event"))
						{
							case "click__recommend_qa_1":
								tid = 1001;
								key = AirModelKey.FeedbackOtherUrl;
								break;
							case "click__recommend_qa_2":
								tid = 1002;
								key = AirModelKey.FeedbackOtherUrl;
								break;
							case "click__recommend_qa_3":
								tid = 1003;
								key = AirModelKey.FeedbackOtherUrl;
								break;
							case "click__recommend_qa_4":
								tid = 1004;
								key = AirModelKey.FeedbackOtherUrl;
								break;
							case "click__recommend_qa_5":
								tid = 1005;
								key = AirModelKey.FeedbackOtherUrl;
								break;
							case "click__recommend_qa_6":
								tid = 1006;
								key = AirModelKey.FeedbackOtherUrl;
								break;
							case "click__success_help":
								key = AirModelKey.FeedbackSuccHelperUrl;
								break;
							case "click__another_question":
								key = AirModelKey.FeedbackContinue;
								break;
							case "click__form_help":
								key = AirModelKey.FeedbackHelperUrl;
								break;
						}
						// The recommended-question events also send their 1001–1006 number. An
						// unlisted event sends key None.
						if (tid > 0)
						{
							TDConnector.Shares.Collect(null, AirModelKey.Feedback, key, tid.ToString());
						}
						else
						{
							TDConnector.Shares.Collect(null, AirModelKey.Feedback, key);
						}
						break;
				}
			}
			catch (Exception e)
			{
				Log.Warning(e.ToString(), "Feedback.triggerActiveHandler");
			}
		}

		/// <summary>
		/// Sends the page its start-up data once the Feedback module has loaded, but not when
		/// IsInit is set. It uses the unprefixed "Common_initEnv", so it calls webViewCallWebScript
		/// directly.
		/// </summary>
		private void triggerPageLoaded(PageLoadedEventArgs args)
		{
			try
			{
				if (args.Module.Compare("Feedback") && args.IsInit == false)
				{
					JObject root = new JObject();

					root.Add("lang", AirConfig.Share.CLanguageName);
					root.Add("deviceCount", 0);

					if (!_socket.Invalid())
					{
						root.Add("email", _socket.User.Account);
					}
					// Reports the web view's current height so the page can size itself; the
					// page's answer comes back through triggerWebviewResize.
					root.Add("height", (float)webFeedback.Frame.Height);
					root.Add("devices", getDeviceList());

					webViewCallWebScript("Common_initEnv", root.ToString(), false);
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "Feedback.TriggerPageLoaded");
			}
		}

		#endregion

		// 初始化按钮消息
		private void initControlActions()
		{
		
		}

		// 初始化按钮图片
		private void initControlImages()
		{
			
		}

		// 初始化界面文字
		private void initControlTitles()
		{
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				this.Window.Title = ResourcesHelper.GetString("Feedback_Title");
			}
		}

		public bool IsCloseWindow
		{
			get
			{
				return _isCloseWindow;
			}
		}

		/// <summary>
		/// Hides the title-bar buttons, loads the page, and registers the close cleanup and the
		/// TaskUpdate subscription.
		/// </summary>
		private void initControls()
		{
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				Window.StandWindowButtonHide(NSWindowButton.MiniaturizeButton);
				Window.StandWindowButtonHide(NSWindowButton.FullScreenButton);
				Window.StandWindowButtonHide(NSWindowButton.ZoomButton);
				// The transparent, draggable title bar is set only when the system is not older
				// than 10.10.
				if (!Common.IsLessMacOS10x10())
				{
					Window.TitlebarAppearsTransparent = true;
					Window.MovableByWindowBackground = true;
				}
				initWebView();
				Window.WillClose += delegate
				{
					// Set first so that task updates raised by the deletes below are dropped by
					// taskUpdate.
					_isCloseWindow = true;
					try
					{
						if (_lstUploadfile != null && _lstUploadfile.Count > 0)
						{
							foreach (TaskInfo task in _lstUploadfile)
							{
								TransferManager.Shares.Delete(task);
							}
							// Set to null only when the list had tasks; an empty list is kept.
							_lstUploadfile = null;
						}
					}
					catch (Exception e)
					{
						Log.Warning(e, "Feedback.initControls");
					}
					finally
					{
						if (_socket != null)
						{
							_socket.CallBack -= airSocket_CallBack;
						}
					}
					// Runs after cleanup, whether or not a delete failed.
					AppDelegate.Share.CloseFeedback();
				};
			}

			// Removing before adding keeps a single TaskUpdate subscription.
			TransferManager.Shares.TaskUpdate -= taskUpdate;
			TransferManager.Shares.TaskUpdate += taskUpdate;
		}

		/// <summary>
		/// Lists the user's devices as {"id","name"} pairs, or an empty array when the socket is
		/// not usable.
		/// </summary>
		private JArray getDeviceList()
		{
			JArray arry = new JArray();
			if (!_socket.Invalid())
			{
				foreach (AirDevice item in _socket.UserDevices)
				{
					JObject root = new JObject();
					root.Add("id", item.DeviceID);
					root.Add("name", item.Name);
					arry.Add(root);
				}
			}
			return arry;
		}

		/// <summary>
		/// Moves itself to the main thread. It forwards only DeviceChanged, sending the refreshed
		/// device list to the page.
		/// </summary>
		private void airSocket_CallBack(object sender, AirEventArgs e)
		{
			if (!NSThread.IsMain)
			{
				BeginInvokeOnMainThread(() =>
				{
					airSocket_CallBack(sender, e);
				});
				return;
			}

			if (e.Type == AirMsgType.DeviceChanged)
			{
				JObject root = new JObject();
				root.Add("deviceList", getDeviceList());
				webFeedbackCallWebScript("deviceChanged", root.ToString(Formatting.None), false);
			}
		}
	}
}
