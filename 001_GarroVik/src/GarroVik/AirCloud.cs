/*
 * Backs up one device's files from the phone into a local folder named after the device, and keeps
 * a Contents.json record so that unchanged files are not downloaded again. Start queues
 * startBackup on a worker thread. That thread asks the phone for a change list since the stored
 * LTS and downloads each changed file over HTTP. It checks each file's MD5, rewrites
 * Contents.json, and reports each stage through AirCloudManager callbacks. Cancel and the worker
 * share State: Cancel sets the flag, and the download loop checks it before each file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using quameVik.CoreFoundation;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Foundation;
using AppKit;
using System.Threading;
using SuperSocket.ClientEngine;

namespace GarroVik
{
	public class AirCloud
	{
		private AirSocket _socket = AirSocket.Instance;

		public AirCloud (AirDevice dev)
		{
			State = AirCloudStateEnum.None;
			Device = dev;
		}

		public AirCloudStateEnum State { get; set; }

		public int Progress { get; set; }

		public int Total { get; set; }

		public AirDevice Device { get; set; }

		/// <summary>
		/// Reading this property creates the folder if it is missing, so SettingsFile and the three
		/// LastComplete properties all create it as a side effect.
		/// </summary>
		public string AirCloudBackupPath {
			get {
				var path = Path.Combine (AirConfig.Instance.AirCloudPath, Device.Name + "_" + Device.DeviceID);
				if(!Directory.Exists(path))
					Directory.CreateDirectory(path);
				return path;
			}
		}

		public string SettingsFile {
			get {
				return Path.Combine (AirCloudBackupPath, "Contents.json");
			}
		}

		/// <summary>
		/// When the file is missing or does not parse to a JSON object, ret stays 0 and that value
		/// is what gets converted.
		/// </summary>
		public DateTime LastCompleteTime {
			get {
				long ret = 0;
				var file = SettingsFile;
				if (File.Exists (file)) {
					var str = File.ReadAllText (file);
					var jobj = JsonConvert.DeserializeObject (str) as JObject;
					if (jobj != null) {
						ret = jobj.GetValue<long> ("last_complete_time");
					}
				}

				return DateTimeHelper.ToLocaltimeFromMilliseconds (ret);
			}
		}

		public long LastCompleteTotalNum {
			get {
				long ret = 0;
				var file = SettingsFile;
				if (File.Exists (file)) {
					var str = File.ReadAllText (file);
					var jobj = JsonConvert.DeserializeObject (str) as JObject;
					if (jobj != null) {
						ret = jobj.GetValue<long> ("last_complete_filenum");
					}
				}

				return ret;
			}
		}

		public long LastCompleteTotalSize {
			get {
				long ret = 0;
				var file = SettingsFile;
				if (File.Exists (file)) {
					var str = File.ReadAllText (file);
					var jobj = JsonConvert.DeserializeObject (str) as JObject;
					if (jobj != null) {
						ret = jobj.GetValue<long> ("last_complete_filesize");
					}
				}

				return ret;
			}
		}

		public long UTS { get; set; }

		/// <summary>
		/// A uts of 0 marks a new backup: startBackup then asks the phone for the timestamp, and it
		/// reports UpToDate only in that case.
		/// </summary>
		public void Start (long uts)
		{
			if (State != AirCloudStateEnum.Running) {			
				UTS = uts;

				ThreadManager.Instance.Add ("aircloud." + Device.DeviceID, new ThreadStart (startBackup));
			}
		}

		/// <summary>
		/// While a run is active, this only sets the flag, and the loop stops before the next file.
		/// Otherwise it reports Canceled at once, because no worker will report anything.
		/// </summary>
		public void Cancel ()
		{
			Log.Information ("AirCloud.Cancel -> name: {0}", Device.Name);
			if (State == AirCloudStateEnum.Running) {
				State = AirCloudStateEnum.Cancel;
			} else {
				AirCloudManager.Manager.OnCallBack (Device, AirCloudType.Canceled, this);
			}
		}

		private void startBackup ()
		{
			try {
				Log.Information ("AirCloud.startBackup -> begin, name: {0}", Device.Name);
				State = AirCloudStateEnum.Running;
				var mgr = AirCloudManager.Manager;
				mgr.OnCallBack (Device, AirCloudType.Begining, this);

				_socket.LinkLAN (Device);
				// Only a LAN link counts as online, and the connect-status request sends islocal
				// as 1 or 0 either way.
				var isOnline = (Device.Status == AirDeviceStatus.LAN);

				// check WAN, LAN
				var retConnectStatus = _socket.GetDataFromPhone (
					                       Device,
					                       string.Format (AirPhoneInterface.URL_AIRCLOUD_CONNECT_STATUS, isOnline ? 1 : 0),
					                       true);
				Log.Information ("retConnectStatus -> {0}, isOnLan: {1}", retConnectStatus, isOnline);
				if (!isOnline) {
					Log.Information ("AirCloud.startBackup -> disconnected, name: {0}", Device.Name);
					mgr.OnCallBack (Device, AirCloudType.Disconnected, this);
				} else {
					var isNewBackup = UTS == 0;

					// get sync timestamp
					if (UTS == 0) {
						var retUTSStr = _socket.GetDataFromPhone (Device, AirPhoneInterface.URL_AIRCLOUD_ASK_UTS, true);
						JObject jobjUTS = JsonConvert.DeserializeObject (retUTSStr.ToString ()) as JObject;
						if (jobjUTS != null) {
							UTS = jobjUTS.GetValue<long> ("timestamp");
						}
					}

					// get exist data
					var file = SettingsFile;
					var str = "";
					if (File.Exists (file)) {
						str = File.ReadAllText (file);
					}

					// A missing file, or content that is not a JSON object, yields an empty
					// object, so every file is treated as new.
					var jobjExist = JsonConvert.DeserializeObject (str) as JObject ?? new JObject ();

					var jobjContents = jobjExist ["contents"] as JObject ?? new JObject ();

					long exitLTS = 0;

					if (jobjExist != null) {
						exitLTS = jobjExist.GetValue<long> ("LTS");
					}

					// A UTS that is still 0 after asking means the phone gave no usable timestamp.
					if (UTS == 0) {
						Log.Information ("AirCloud.startBackup -> UTS = 0, name: {0}", Device.Name);
						mgr.OnCallBack (Device, AirCloudType.Failure, this);
					} else if (exitLTS == UTS) {
						Log.Information ("AirCloud.startBackup -> no media change, LTS: {0}, name: {1}",
							exitLTS,
							Device.Name);
						if (isNewBackup)
							mgr.OnCallBack (Device, AirCloudType.UpToDate, this);
					} else {
						var savePath = AirCloudBackupPath;

						// get change list
						var ltsReqQuery = string.Format (AirPhoneInterface.URL_AIRCLOUD_ASK_LIST, exitLTS, Device.DeviceID);

						var retJsonContent = _socket.GetDataFromPhone (Device, ltsReqQuery, true);
						var retJsonContentStr = retJsonContent.ToString ();
						if (retJsonContentStr.IsNotEmpty ()) {
							// The raw change list is kept beside the backup; an empty response
							// writes nothing.
							File.WriteAllText (Path.Combine (savePath, "ask_list.json"), retJsonContentStr);
						}
						
						// convert JSON to list
						var filelistJson = JsonParser.ParseString (retJsonContentStr);

						if (filelistJson != null) {
							
							var filelistArray = filelistJson.GetArray ("filelist");
							if (filelistArray != null) {
								var filelist = new List<AirCloudItem> ();
								
								foreach (JsonObject entry in filelistArray) {
									filelist.Add (new AirCloudItem (entry));
								}

								long totalSize = 0;
								long totalFileCount = 0;

								var progressRecord = 0;
								var curStatusFilePath = string.Empty;

								Total = filelist.Count;
								
								for (progressRecord = 0; progressRecord < Total; progressRecord++) {
									if (State == AirCloudStateEnum.Cancel) {
										break;
									}

									var item = filelist [progressRecord];
									// The entry is null for files that are not yet recorded, which
									// forces a download.
									var jobj = (JObject)jobjContents [item.FilePath];
									var localFile = savePath + item.FilePath;
									// Entries that resolve outside the backup folder are skipped
									// without advancing Progress, but the loop keeps going, so the
									// run can still count as complete.
									if (!isInsideFolder (savePath, localFile)) {
										Log.Information ("AirCloud.startBackup -> skip path outside backup folder: {0}, name: {1}",
											item.FilePath,
											Device.Name);
										continue;
									}
									// A file is skipped only when its local length and its
									// recorded modified_time both match the list entry. For a run
									// of skipped files, only the last one is reported, just before
									// the next download.
									if (File.Exists (localFile) && jobj != null) {	
										FileInfo info = new FileInfo (localFile);
										if (item.Size == info.Length &&
										    item.ModifiedTime == jobj.GetValue<long> ("modified_time")) {
											Progress = progressRecord + 1;
											curStatusFilePath = item.FilePath;
											continue;
										}
									}

									if (curStatusFilePath.IsNotEmpty ()) {
										sendFileStatus (curStatusFilePath);
										curStatusFilePath = string.Empty;
									}
									
									// down it
									LocalizationExtensions.DeleteFile (localFile);

									var localDir = Path.GetDirectoryName (localFile);
									if (!Directory.Exists (localDir))
										Directory.CreateDirectory (localDir);
									
									var strURL = string.Format (
										             AirPhoneInterface.URL_AIRCLOUD_ASK_FILE,
										             Device.NetOption.IPAddress,
										             Device.NetOption.Port,
										             Http.Instance.UrlEncode (item.FilePath));

									var request = new NSUrlRequest (NSUrl.FromString (strURL));

									NSUrlResponse response;
									NSError err;
									// The request is synchronous and blocks this worker thread;
									// any transport error ends the loop.
									NSData data = NSUrlConnection.SendSynchronousRequest (request, out response, out err);

									if (err != null) {
										Log.Information ("AirCloud.startBackup -> download: {0}, error: {1}, name: {2}", strURL, err, Device.Name);
										break;
									}

									if (data != null && response != null && data.Save (localFile, true)) {
										totalSize += item.Size;
										totalFileCount ++;

										var httpResponse = response as NSHttpUrlResponse;
										if (httpResponse != null) {
											var hdrs = httpResponse.AllHeaderFields;
											// An MD5 response header overrides the value from the
											// change list.
											if (hdrs != null && hdrs.ContainsKey ((NSString)"MD5")) {
												item.MD5 = hdrs.ValueForKey ((NSString)"MD5").ToString ();
											}
										}

										var localFileMd5 = AirHelper.GetFileHash (localFile);
										// A checksum mismatch deletes the file and stops the run
										// without recording it; Progress is not advanced for it.
										if (!localFileMd5.Compare (item.MD5)) {
											Log.Information ("AirCloud.startBackup -> file not match -> {0}, file md5: {1}, name: {2}",
												item.ToString (),
												localFileMd5,
												Device.Name);
											LocalizationExtensions.DeleteFile (localFile);
											break;
										}

										Progress = progressRecord + 1;

										sendFileStatus (item.FilePath);

										jobj = new JObject ();
										jobj.Add ("size", item.Size);
										jobj.Add ("modified_time", item.ModifiedTime);
										jobj.Add ("md5", item.MD5);
										// JObject.Add throws on a duplicate property name, so the
										// old entry is removed first.
										jobjContents.Remove (item.FilePath);
										jobjContents.Add (item.FilePath, jobj);
									} else {
										Log.Information ("AirCloud.startBackup -> save failed: {0}, name: {1}", item.FilePath, Device.Name);
										break;
									}
								}

								// The record is rebuilt, so the previous LTS is dropped. After a
								// cancelled or failed run, the file holds no LTS until a later run
								// completes.
								jobjExist = new JObject ();
								jobjExist.Add ("contents", jobjContents);
								// These totals count only the files downloaded in this run, even
								// when the run was partial.
								jobjExist.Add ("last_complete_time", DateTimeHelper.ToUnixMilliseconds (DateTime.Now));
								jobjExist.Add ("last_complete_filenum", totalFileCount);
								jobjExist.Add ("last_complete_filesize", totalSize);
								jobjExist.Add ("id", Device.DeviceID);

								File.WriteAllText (file, jobjExist.ToString (Formatting.Indented));
								
								// The loop only reaches Total without a break. For example, if it
								// breaks at index 3 of 5, progressRecord is 3, so Failure is
								// reported and the phone's LTS is left unchanged.
								if (progressRecord == Total) {
									var query = string.Format (AirPhoneInterface.URL_AIRCLOUD_REQUEST_UPDATE_LTS);
									var retUpdateLTS = _socket.GetDataFromPhone (Device, query, true);
									var jobjLTS = JsonConvert.DeserializeObject (retUpdateLTS.ToString ()) as JObject;
									if (jobjLTS != null) {
										jobjExist.Add ("LTS", jobjLTS.GetValue<long> ("timestamp"));
										File.WriteAllText (file, jobjExist.ToString (Formatting.Indented));
									}

									Log.Verbose ("AirCloud.startBackup -> retUpdateLTS: {0}, name: {1}", retUpdateLTS, Device.Name);

									mgr.OnCallBack (Device, AirCloudType.Completed, this);
								} else {
									Log.Information ("AirCloud.startBackup -> failure: {0}, name: {1}", progressRecord, Device.Name);
									mgr.OnCallBack (Device, AirCloudType.Failure, this);
								}
							}
						}
					}
				}
				Log.Information ("AirCloud.startBackup -> end, name: {0}", Device.Name);
				// Every path through the try block, including Disconnected and UpToDate, ends with
				// this callback.
				mgr.OnCallBack (Device, AirCloudType.Ended, this);
			} catch (ThreadAbortException) {
				// To suppress the exception log output.
			} catch (Exception ex) {
				Log.Warning (ex, "AirCloud.startBackup, name: {0}", Device.Name);
				// On an exception, Failure and Ended are both sent so that listeners still see the
				// run end.
				AirCloudManager.Manager.OnCallBack (Device, AirCloudType.Failure, this);
				AirCloudManager.Manager.OnCallBack (Device, AirCloudType.Ended, this);
			}
			// The runtime rethrows ThreadAbortException at the end of its catch block, so this
			// line is skipped on abort. After any other exit, Start can run again.
			State = AirCloudStateEnum.Complete;
		}

		/// <summary>
		/// A separator is appended to the root so that a sibling such as /b/xy is not matched as
		/// inside /b/x. GetFullPath resolves segments first, so /b/x/../y/f becomes /b/y/f and is
		/// rejected.
		/// </summary>
		private static bool isInsideFolder (string baseDir, string path)
		{
			var root = Path.GetFullPath (baseDir).TrimEnd (Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var full = Path.GetFullPath (path);
			return full.StartsWith (root, StringComparison.Ordinal);
		}

		/// <summary>
		/// Sends the current Progress and Total to the phone, then raises a Progress callback with
		/// the same values.
		/// </summary>
		private void sendFileStatus (string filePath)
		{
			var query = string.Format (
				AirPhoneInterface.URL_AIRCLOUD_FILE_STATUS,
				Http.Instance.UrlEncode (filePath),
				Progress,
				Total);
			var ret = _socket.GetDataFromPhone (Device, query, true);
			Log.Verbose ("AirCloud.startBackup -> file_status: {0}, progress: {1}, total: {2}, name: {3}",
				ret,
				Progress,
				Total,
				Device.Name);

			AirCloudManager.Manager.OnCallBack (Device, AirCloudType.Progress, this);
		}
	}
}
