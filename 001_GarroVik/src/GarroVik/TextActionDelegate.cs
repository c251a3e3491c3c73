/*
 * Callback signature that takes only TextActionEventArgs and no sender argument.
 */
namespace GarroVik
{
    public delegate void TextActionDelegate(TextActionEventArgs args);
}
