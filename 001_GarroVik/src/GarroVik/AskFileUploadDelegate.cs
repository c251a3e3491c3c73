/*
 * Callback type that receives an AskFileUploadActionEventArgs and returns nothing.
 */
namespace GarroVik
{
    public delegate void AskFileUploadDelegate(AskFileUploadActionEventArgs args);
}
