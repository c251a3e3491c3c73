/*
 * Handler type that receives the sender and a list of strings named files.
 */
using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
    public delegate void DragDelegateForImageBrowser(NSObject sender, List<string> files);
}
