namespace quameVik.Android
{
    /// <summary>
    /// The "signal" object of the turn-server config: the relay address and the MQTT accounts of
    /// this client (node) and of the phone (source).
    /// </summary>
    public class skSignalInfo
    {
        public string tcp;

        public skSignalNode node;

        public skSignalNode source;
    }
}
