/*
 * Callback type that receives a SendEmailEventArgs and returns nothing.
 */
namespace GarroVik
{
    public delegate void SendEmailDelegate(SendEmailEventArgs args);
}
