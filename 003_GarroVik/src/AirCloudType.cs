/*
 * Cloud task states numbered in order with no gaps, from Unknow at 0 through WriteFileError at 16.
 */
using System;

namespace GarroVik
{
    public enum AirCloudType
    {
        Unknow = 0,
        Progress,
        Begining,
        LinkFailed,
        Ended,
        Disconnected,
        Completed,
        Canceled,
        UpToDate,
        Failure,
        Running,
        Incomplete,
        NoFiles,
        DownloadFail,
        DownloadLinkFail,
        GetUTSFail,
        WriteFileError
    }
}
