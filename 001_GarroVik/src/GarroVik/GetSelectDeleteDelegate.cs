/*
 * Declares a callback shape that receives one JSON token argument.
 */
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public delegate void GetSelectDeleteDelegate (JToken args);
}
