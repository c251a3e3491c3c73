/*
 * Enumerations and delegate signatures for chat message, file and text actions and for download
 * task states; they carry no logic, and TaskState.All at -1 lies below every real state.
 */
namespace GarroVik
{
    public enum ChatAskMessageAction
    {
        unknown = -1,
        beforeTime = 0,
        afterTime = 1,
        /// <summary>
        /// Same value 0 as beforeTime, so both names compare equal and parse to one value.
        /// </summary>
        beforTime = beforeTime
    }

    public enum ChatFileAction
    {
        unknown = 0,
        deleteFile = 1,
        openFile = 2,
        openFolder = 3,
        copyFile = 4,
        savetoFile = 5,
        cancelUpload = 6,
        stopUplad = 7,
        renewUpload = 8,
        download = 9
    }

    public enum ChatTextAction
    {
        unknown = 0,
        openLink = 1,
        copyText = 2,
        searchGoogle = 3,
        deleteText = 4
    }

    public delegate void GetSelectDelFilesDelegate(string args);

    public delegate void GetSelectionDelegate(string args);

    public enum TaskState
    {
        All = -1,
        Waiting = 0,
        Download = 1,
        Completed = 2,
        Failed = 3,
        Combining = 4,
        Combined = 5
    }

    public delegate void TriggerNotificationDisturbDelegate(string args);

    public delegate void TriggerPersonalCenterDelegate(string args);
}
