/*
 * File entry kinds numbered 0 to 8; FILE and FOLDER are aliases that share the values of File and
 * Directory.
 */
namespace GarroVik
{
    public enum AndroidFileTypes
    {
        File = 0,
        Directory = 1,
        DirectoryLink = 2,
        Block = 3,
        Character = 4,
        Link = 5,
        Socket = 6,
        FIFO = 7,
        Other = 8,
        FILE = File,
        FOLDER = Directory
    }
}
