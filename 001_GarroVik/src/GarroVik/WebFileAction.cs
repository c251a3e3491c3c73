
/*
 * Actions on a file entry, from delete and open to retry, download and audio playback; Unknow is
 * zero, so it is the default.
 */
namespace GarroVik
{
    public enum WebFileAction
    {
        Unknow = 0,
        Delete = 1,
        OpenFile = 2,
        OpenFolder = 3,
        Copy = 4,
        Save = 5,

        /// <summary>
        /// 取消
        /// </summary>
        Cancel = 6,

        Stop = 7,
        Retry = 8,
        Download =9,

        PlayAudio=10,
        StopPlayAudio = 11,
    }
}
