/*
 * Handler type that receives the sender and an AirFileOperateArgs.
 */
using Foundation;

namespace GarroVik
{
    public delegate void OperateFileHandler(NSObject sender, AirFileOperateArgs e);
}
