/*
 * Delegate signature for handlers that take an NSObject sender and AirFileOperateArgs.
 */
using Foundation;

namespace GarroVik
{
    public delegate void DownloadThumbnailHandler(NSObject sender, AirFileOperateArgs e);
}
