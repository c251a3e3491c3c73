/*
 * Handler type that receives the sender, a list of AirFileNode items, a bool flag and a catalog
 * node.
 */
using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
    public delegate void DeleteFileNodeHandler(NSObject sender, List<AirFileNode> items, bool forPhoto, AirFileNode catalogNode);
}
