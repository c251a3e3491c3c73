using System;
using System.IO;
using AppKit;
using Foundation;
using SeldeVia;

namespace GarroVik
{
    /// <summary>
    /// The develop builds' "Upload Log" window: it queues the app's log and the stream client's
    /// logs for upload to the cloud, as the feedback window does.
    /// </summary>
    public partial class UploadLogController : NSWindowController
    {
        const string _cntDeviceId = "@Feedback_Tran_log";
        const string _cntLogFileKey = "LogFile_";

        #region Constructors

        public UploadLogController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public UploadLogController(NSCoder coder) : base(coder)
        {
        }

        public UploadLogController() : base("UploadLog")
        {
        }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            Window.Title = "Upload Log";
            btnUpload.Title = "Upload Log";
            lblStatus.StringValue = Folder.LogsFolder;
            btnUpload.Activated += btnUpload_Activated;
        }

        void btnUpload_Activated(object sender, EventArgs e)
        {
            int count = 0;
            foreach (string file in Directory.GetFiles(Folder.LogsFolder))
            {
                if (file.StartsWith(Log.DefaultLogFile, StringComparison.Ordinal)
                    || file.StartsWith(AirStreamClient.DefaultLogFile, StringComparison.Ordinal))
                {
                    uploadLogFile(file);
                    count++;
                }
            }
            lblStatus.StringValue = string.Format("{0} log file(s) queued", count);
        }

        /// <summary>
        /// The upload reads a copy under a random name, so the log can go on being written.
        /// </summary>
        void uploadLogFile(string file)
        {
            try
            {
                string tmpFile = Path.Combine(Folder.TempFolder, Guid.NewGuid().ToString("N") + ".log");
                File.Copy(file, tmpFile);

                TaskInfo task = new TaskInfo();
                task.TransferFrom = AirTransferFrom.LogFile;
                task.FilePath = tmpFile;
                task.FileName = Path.GetFileName(file);
                task.FileSize = new FileInfo(tmpFile).Length;
                task.IsCloud = true;
                task.SizeLimit = false;
                task.Identify = string.Concat(_cntLogFileKey, Guid.NewGuid().ToString("N"));
                task.Device = new AirDevice(_cntDeviceId);

                TransferManager.Shares.Add(task);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "UploadLogController.uploadLogFile");
            }
        }
    }
}
