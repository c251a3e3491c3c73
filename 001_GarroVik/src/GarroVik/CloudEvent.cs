/*
 * Declares the callback type that AirCloud events use, taking AirCloudCallbackEventArgs.
 */
namespace GarroVik
{
    public delegate void AirCloudEventHandler(AirCloudCallbackEventArgs e);
}
