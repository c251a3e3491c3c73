/*
 * Callback type that receives a FileActionEventArgs and returns nothing.
 */
namespace GarroVik
{
    public delegate void FileActionDelegate(FileActionEventArgs args);
}
