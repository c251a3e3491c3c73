/*
 * Callback that receives the drag sender and a list of file strings.
 */
using System.Collections.Generic;

namespace GarroVik
{
	public delegate void DragDelegateForImageBrowser(Foundation.NSObject sender, List<string> files);
}
