/*
 * Log levels, numbered Fatal 0, Error 1 and Debug 2.
 */
namespace GarroVik
{
    public enum AirLogLevel
    {
        Fatal,
        Error,
        Debug
    }
}
