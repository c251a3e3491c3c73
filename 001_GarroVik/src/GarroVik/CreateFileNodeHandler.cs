/*
 * Handler type that receives the sending NSObject and a new AirFileNode.
 */
using Foundation;

namespace GarroVik
{
    public delegate void CreateFileNodeHandler(NSObject sender, AirFileNode newNode);
}
