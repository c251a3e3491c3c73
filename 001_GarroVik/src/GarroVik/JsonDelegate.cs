/*
 * Callback type that receives a Newtonsoft JToken and returns nothing.
 */
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public delegate void JsonDelegate(JToken args);
}
