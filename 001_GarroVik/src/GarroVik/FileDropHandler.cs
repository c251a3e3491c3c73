/*
 * Handler type that receives the sending NSObject and a FileDropEventArg.
 */
using Foundation;

namespace GarroVik
{
    public delegate void FileDropHandler(NSObject sender, FileDropEventArg e);
}
