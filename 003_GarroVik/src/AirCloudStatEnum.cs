/*
 * Cloud status codes where None is 0 and the rest count up from -100001, so AirCloudPhoneNoSetting
 * is -100000 and AirCloudGetUTSFail is -99988.
 */
namespace GarroVik
{
    public enum AirCloudStatEnum
    {
        None = 0,
        AirCloudNetworkDiff = -100001,
        AirCloudPhoneNoSetting,
        AirCloudFobidden,
        AirCloudStartBackup,
        AirCloudUpToDate,
        AirCloudBackupComplete,
        AirCloudBackupCancel,
        AirCloudBackupFailed,
        AirCloudLinkFailed,
        AirCloudIncomplete,
        AirCloudDownloadLinkFail,
        AirCloudDownloadFail,
        AirCloudWriteFileError,
        AirCloudGetUTSFail
    }
}
