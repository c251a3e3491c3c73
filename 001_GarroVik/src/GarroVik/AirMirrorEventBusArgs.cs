/*
 * Bundles a device with an event type string so both travel as one event payload.
 */
namespace GarroVik
{
    public class AirMirrorEventBusArgs
    {
        public AirDevice Device { get; set; }
        public string EventType { get; set; }

        /// <summary>
        /// Assigns both arguments unchecked, so either property may be null.
        /// </summary>
        public AirMirrorEventBusArgs(AirDevice device, string eventType)
        {
            this.Device = device;
            this.EventType = eventType;
        }
    }
}
