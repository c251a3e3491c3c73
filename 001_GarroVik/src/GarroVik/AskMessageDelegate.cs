/*
 * Callback type that receives an AskMessageActionEventArgs and returns nothing.
 */
namespace GarroVik
{
    public delegate void AskMessageDelegate(AskMessageActionEventArgs args);
}
