/*
 * Handler type that receives the sender and an ExpandItemEventArgs.
 */
using Foundation;

namespace GarroVik
{
    public delegate void ExpandItemHandler(NSObject sender, ExpandItemEventArgs e);
}
