/*
 * Holds the state of one file transfer, upload or download: file facts, progress counters, status,
 * cloud credentials and UI references. The derived properties read the status and cloud fields to
 * decide whether the task can be deleted, counts as running or has enough cloud data to proceed.
 * GetState maps the status to a numeric code, and GetDefaultIcon picks an icon name or file path
 * from the file extension. Clear resets progress for another attempt, always on the main thread.
 * Update copies a chosen subset of fields from another instance and leaves status and cloud data
 * alone.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SeldeVia;
using CoreGraphics;
using Foundation;
using AppKit;

namespace GarroVik
{
	public  class TaskInfo
	{
		/// <summary>
		/// Only used as the target for marshalling Clear onto the main thread.
		/// </summary>
		private NSObject _invokeObj = new NSObject();

		private TaskFileTypeEnum _fileType = TaskFileTypeEnum.None;

		public NSImage Image { get; set; }
		public CGSize ImageSize { get; set; }

		public bool IsRead { get; set; }

		public long TaskIndex { get; set; }

		public string Thumb_Url { get; set; }

		public string Download_Url { get; set; }

		public double Duration { get; set; }

		public TaskFileTypeEnum FileType
		{
			get
			{
				// The type is worked out once from the extension and cached; while FileName is
				// empty it stays None and is checked again on the next read. Example: "Photo.JPG"
				// gives "jpg", so Picture; "note.amr" gives Audio; anything else gives File.
				if (_fileType == TaskFileTypeEnum.None && FileName.IsNotEmpty())
				{
					TaskFileTypeEnum tMPFileType = TaskFileTypeEnum.File;
					string extension = Path.GetExtension(FileName).ToLower().TrimStart('.');
					if (extension == "bmp" || extension == "png" || extension == "jpg" || extension == "gif" || extension == "jpeg" || extension == "tif" || extension == "tiff" || extension == "jp2")
					{
						tMPFileType = TaskFileTypeEnum.Picture;
					}
					else if (extension == "amr")
					{
						tMPFileType = TaskFileTypeEnum.Audio;
					}
					_fileType = tMPFileType;
					return _fileType;
				}
				return _fileType;
			}
			set
			{
				// A value set here replaces the cached one, and None lets the next read derive the
				// type again.
				_fileType = value;
			}
		}

		public TaskTypeEnum Type { get; set; }

		public string Body { get; set; }

		public string Speed { get; set; }

		public int FeedbackId { get; set; }

		public int ProgressValue { get; set; }

		public string Identify { get; set; }

		public string FileName { get; set; }

		public string FilePath { get; set; }

		public long FileSize { get; set; }

		public long ProgressSize { get; set; }

		public long CompleteBlockSize { get; set; }


		public long CompletedSize
		{
			get
			{
				// Progress within the current part plus the bytes of parts already finished;
				// SetComplete zeroes the block part so this equals FileSize.
				return ProgressSize + CompleteBlockSize;
			}
		}

		public AirDevice Device { get; set; }

		/// <summary>
		/// 好友传入任务的发送方
		/// </summary>
		public AirFriend RemoteFriend { get; set; }

		/// <summary>
		/// 本地登记传入任务后得到的任务标识
		/// </summary>
		public string DeviceTaskId { get; set; }

		public bool IsRowSelected { get; set; }

		public TaskStatusEnum Status { get; set; }

		public bool IsCloud { get; set; }

		public TaskAction TaskAction { get; set; }

		public TaskTransferViewController ViewController { get; set; }

		public bool IsDownload { get; set; }

		public bool IsUpload
		{
			get
			{
				return !IsDownload;
			}
		}

		public string Url { get; set; }

		public bool AllowsRetry { get; set; }

		public string CloudType { get; set; }

		public bool IsAMS
		{
			get
			{
				// True when CloudType matches "a"; such tasks need a bucket as well, as IsValid
				// and HasCloudInfo check.
				if (CloudType.Compare("a"))
				{
					return true;
				}
				return false;
			}
		}

		public string CloudToken { get; set; }

		public string CloudKey { get; set; }

		public int CloudID { get; set; }
        
		public string CloudHash { get; set; }

		public string CloudBucket { get; set; }

		public DateTime CreateTime { get; set; }

		public DateTime CompletedTime { get; set; }

		public bool IsDirectory { get; set; }

		public List<string> Children { get; set; }

		public bool IsFromMainForm { get; set; }

		public int AuthCostTime { get; set; }

		public DateTime ExpireTime { get; set; }

		public bool NotEnoughSpace { get; set; }

		public bool IsBusy { get; set; }

		public string BatchIdentity { get; set; }

		public bool IsRetry { get; set; }

		public bool IsCancelled { get; set; }

		public bool IsCancelRunning { get; set; }

		public bool IsDeleting { get; set; }

		public bool IsNearbyRetry { get; set; }

		public bool HasBatchVerify { get; set; }

		public AirTransferFrom TransferFrom { get; set; }

		public bool SizeLimit { get; set; }

		public int BytesWritten { get; set; }

		public bool IsBlockChild { get; set; }

		public bool IsBlock { get; set; }

		public string Error { get; set; }

		public long Pid { get; set; }

		public BlkputExtra BlockExtra { get; set; }

		public bool IsValid
		{
			get
			{
				if (IsAmazonaws)
				{
					// For CloudType "a" the bucket is also required; any other type needs only
					// type, key and token.
					return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty() && !CloudBucket.IsEmpty();
				}
				return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty();
			}
		}

		public bool IsAmazonaws
		{
			get
			{
				return CloudType.Compare("a");
			}
		}

		public override string ToString()
		{
			return string.Format("Device={3};FileName={2};Status={0};CompletedTime={1}", Status, CompletedTime, FileName, Device?.Info);
		}

		public bool CanDelete
		{
			get
			{
				// Finished, failed, cancelled and refused tasks can be deleted, and so can a cloud
				// download still waiting after ExpireTime, which the constructor sets to seven
				// days after creation.
				return Status == TaskStatusEnum.Completed || Status == TaskStatusEnum.Failed || Status == TaskStatusEnum.Cancel || Status == TaskStatusEnum.CancelledByOther || Status == TaskStatusEnum.Refused || (IsDownload && IsCloud && Status == TaskStatusEnum.Wait && ExpireTime < DateTime.Now);
			}
		}

		public bool HasCloudInfo
		{
			get
			{
				if (CloudType.Compare("a"))
				{
					return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty() && !CloudBucket.IsEmpty();
				}
				return !CloudType.IsEmpty() && !CloudKey.IsEmpty() && !CloudToken.IsEmpty();
			}
		}

		public bool IsNotCancel
		{
			get
			{
				return Status != TaskStatusEnum.Cancel && Status != TaskStatusEnum.Deleted && !IsCancelled;
			}
		}

		public bool IsRunning
		{
			get
			{
				// SocketFailed counts as running, so a task whose connection dropped still reads
				// as active.
				return Status == TaskStatusEnum.Wait || Status == TaskStatusEnum.Connecting || Status == TaskStatusEnum.Start || Status == TaskStatusEnum.SocketFailed;
			}
		}

		public TaskInfo()
		{
			FeedbackId = 0;
			Speed = "0KB/s";
			FileName = string.Empty;
			FilePath = string.Empty;
			Image = null;
			ProgressValue = 0;
			Status = TaskStatusEnum.Wait;
			IsRowSelected = false;
			FileSize = 0L;
			Device = null;
			Url = string.Empty;
			Type = TaskTypeEnum.File;
			CreateTime = DateTime.Now;
			CompletedTime = CreateTime;
			ExpireTime = DateTime.Now.AddDays(7.0);
			Body = string.Empty;
			AllowsRetry = true;
			ProgressSize = 0L;
			CompleteBlockSize = 0L;
			// "l" is the default cloud type that Clear also restores for downloads.
			CloudType = "l";
			CloudToken = string.Empty;
			CloudKey = string.Empty;
			CloudBucket = string.Empty;
			// Identify and Pid both come from DateTimeHelper.CurrentPid, read separately.
			Identify = DateTimeHelper.CurrentPid.ToString();
			Pid = DateTimeHelper.CurrentPid;
			IsCancelled = false;
			IsNearbyRetry = false;
			BatchIdentity = string.Empty;
			HasBatchVerify = false;
			TransferFrom = AirTransferFrom.Unknow;
			SizeLimit = true;
			BlockExtra = null;
			Error = string.Empty;
		}

		public TaskInfo(bool isDownload)
			: this()
		{
			IsDownload = isDownload;
		}

		public TaskInfo(bool isDownload, AirDevice device)
			: this()
		{
			IsDownload = isDownload;
			Device = device;
		}

		public void Update(TaskInfo task)
		{
			FilePath = task.FilePath;
			FileName = task.FileName;
			FileSize = task.FileSize;
			CompletedTime = task.CompletedTime;
			Children = task.Children;
			ProgressSize = task.ProgressSize;
			ProgressValue = task.ProgressValue;
			Speed = task.Speed;
			Url = task.Url;
		}

		public void SetComplete()
		{
			// Sets progress to 100 percent and ProgressSize to the full file size, so
			// CompletedSize equals FileSize.
			ProgressValue = 100;
			CompleteBlockSize = 0L;
			ProgressSize = FileSize;
			Status = TaskStatusEnum.Completed;
		}

		public void Clear()
		{
			// When called off the main thread, the reset is queued on the main thread and this
			// call returns at once, so the fields are not reset yet when it returns.
			if (!NSThread.IsMain)
			{
				_invokeObj.BeginInvokeOnMainThread(Clear);
				return;
			}
			Error = string.Empty;
			IsBusy = false;
			Speed = "0KB/s";
			ProgressSize = 0L;
			ProgressValue = 0;
			NotEnoughSpace = false;
			// Only downloads lose their cloud type, token and key here; uploads keep them, and the
			// bucket is kept in both cases.
			if (IsDownload)
			{
				CloudType = "l";
				CloudToken = string.Empty;
				CloudKey = string.Empty;
			}
			CompletedTime = DateTime.Now;
			Status = TaskStatusEnum.Wait;
		}

		public int GetState(int saveDay = 0)
		{
			int result = 0;
			switch (Status)
			{
			// Example: a waiting cloud download gives 8, any other waiting file gives 6, and
			// waiting audio gives 1, the same code as Start.
			case TaskStatusEnum.Wait:
				if (Type == TaskTypeEnum.Audio)
				{
					result = 1;
				}
				else
				{
					result = ((!IsDownload || !IsCloud) ? 6 : 8);
				}
				break;
			case TaskStatusEnum.Start:
				result = 1;
				break;
			case TaskStatusEnum.Completed:
				// Gives 13 only for a completed audio download that has not been read; every other
				// completed task gives 3.
				result = ((Type != TaskTypeEnum.Audio || IsRead || !IsDownload) ? 3 : 13);
				break;
			case TaskStatusEnum.Failed:
			case TaskStatusEnum.NotPermissions:
			case TaskStatusEnum.NotRemoteAccess:
				result = 2;
				// A failed cloud download reports 8 rather than 2 only when saveDay is -1.
				if (Status == TaskStatusEnum.Failed && IsDownload && IsCloud && saveDay == -1)
				{
					result = 8;
				}
				break;
			case TaskStatusEnum.Cancel:
				result = 5;
				break;
			case TaskStatusEnum.Connecting:
			case TaskStatusEnum.SocketFailed:
			case TaskStatusEnum.LengthLimit:
				result = 4;
				break;
			case TaskStatusEnum.Refused:
				result = 9;
				break;
			case TaskStatusEnum.CancelledByOther:
				result = 11;
				break;
			case TaskStatusEnum.Playing:
				result = 12;
				break;
			}
			// Statuses not listed in the switch give 0.
			return result;
		}

		public string GetDefaultIcon(bool realPath = false)
		{
			string extension = Path.GetExtension(FileName).ToLower().TrimStart('.');
			string text = string.Empty;
			string extensionIconName = "";
			bool canUseFile = true;
			NSImage nSImage = null;
			// A download that has not completed cannot use its own file as a preview.
			if (IsDownload && Status != TaskStatusEnum.Completed)
			{
				canUseFile = false;
			}
			if (IsDirectory)
			{
				// With realPath false the result is a bare resource name such as "file_files";
				// with true it is a resolved file path.
				text = ((!realPath) ? "file_files" : ResourcesHelper.GetImageFile("file_files.tiff", true));
			}
			else
			{
				// A per-extension icon named "file_{extension}.tiff" is used when it exists, and
				// the category icon otherwise.
				extensionIconName = $"file_{extension}.tiff";
				nSImage = NSImage_Extension.LocalImage(extensionIconName);
				if (extension == "bmp" || extension == "png" || extension == "jpg" || extension == "gif" || extension == "jpeg" || extension == "tif" || extension == "tiff")
				{
					if (realPath && canUseFile)
					{
						if (File.Exists(FilePath))
						{
							text = FilePath;
						}
						else
						{
							text = ResourcesHelper.GetImageFile("icon_no_image.tiff", true);
						}
					}
					// For pictures a resolved resource path is returned even when realPath is
					// false.
					if (text.IsEmpty())
					{
						if (nSImage == null)
						{
							text = ResourcesHelper.GetImageFile("file_picture.tiff", true);
						}
						else
						{
							text = ResourcesHelper.GetImageFile(extensionIconName, true);
						}
					}
				}
				else if (extension == "heic")
				{
					// A HEIC file is written to a new temporary file with a GUID name on each
					// call, whatever realPath is.
					if (File.Exists(FilePath))
					{
						nSImage = new NSImage(FilePath);
						if (nSImage != null)
						{
							string convertedImagePath = $"{Folder.TempFolder}/{Common.NewGuid()}.png";
							if (nSImage.SaveAsJpg(convertedImagePath))
							{
								text = convertedImagePath;
							}
							else
							{
								text = ResourcesHelper.GetImageFile("icon_no_image.tiff", true);
							}
						}
						else
						{
							text = ResourcesHelper.GetImageFile("icon_no_image.tiff", true);
						}
					}
					else
					{
						text = ResourcesHelper.GetImageFile("file_picture.tiff", true);
					}
				}
				else if (extension == "zip" || extension == "rar" || extension == "7z" || extension == "gz" || extension == "tar" || extension == "tzb" || extension == "bz2")
				{
					text = ((!realPath) ? "file_zip" : ResourcesHelper.GetImageFile((nSImage != null) ? extensionIconName : "file_zip.tiff", true));
				}
				else if (extension == "mp3" || extension == "m4r" || extension == "wav" || extension == "wma" || extension == "ogg" || extension == "m4a" || extension == "mid")
				{
					text = ((!realPath) ? "file_music" : ResourcesHelper.GetImageFile((nSImage != null) ? extensionIconName : "file_music.tiff", true));
				}
				else if (extension == "mov" || extension == "mp4" || extension == "avi" || extension == "flv" || extension == "mkv" || extension == "3gp" || extension == "wmv" || extension == "f4v" || extension == "rmvb" || extension == "rm")
				{
					text = ((!realPath) ? "file_video" : ResourcesHelper.GetImageFile((nSImage != null) ? extensionIconName : "file_video.tiff", true));
				}
				else if (extension == "txt" || extension == "rtf" || extension == "epub" || extension == "pdf" || extension == "doc" || extension == "docx" || extension == "ppt" || extension == "pptx" || extension == "xls" || extension == "xlsx")
				{
					text = ((!realPath) ? "file_file" : ResourcesHelper.GetImageFile((nSImage != null) ? extensionIconName : "file_file.tiff", true));
				}
				else if (extension == "app")
				{
					text = ((!realPath) ? "file_files" : ResourcesHelper.GetImageFile((nSImage != null) ? extensionIconName : "file_files.tiff", true));
				}
				else if (extension == "apk")
				{
					text = ((!realPath) ? "file_apk" : ResourcesHelper.GetImageFile((nSImage != null) ? extensionIconName : "file_apk.tiff", true));
				}
				else
				{
					text = ((!realPath) ? "file_other" : ResourcesHelper.GetImageFile((nSImage != null) ? extensionIconName : "file_other.tiff", true));
				}
				nSImage.DisposeEx();
			}
			if (realPath)
			{
				// % is escaped before # so that the %23 just inserted is not turned into %2523;
				// for example "a#b%.png" becomes "a%23b%25.png".
				text = text.Replace("%", "%25").Replace("#", "%23");
			}
			return text;
		}
	}
}
