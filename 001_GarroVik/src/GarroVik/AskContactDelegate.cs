/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace GarroVik
{
    public delegate void AskContactDelegate();
}
