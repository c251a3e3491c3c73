/*
 * Callback signatures for triggers: the active trigger passes an operation name with JSON args,
 * the page-loaded one passes event args, and the others pass a string.
 */
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public delegate void TriggerActiveDelegate(string operation, JToken args);

    public delegate void TriggerDialDelegate(string args);

    public delegate void TriggerNavigatingDelegate(string args);

    public delegate void TriggerPageLoadedDelegate(PageLoadedEventArgs args);

    public delegate void TriggerSMSDelegate(string args);
}
