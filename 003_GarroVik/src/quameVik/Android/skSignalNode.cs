namespace quameVik.Android
{
    /// <summary>
    /// One MQTT account of skSignalInfo.
    /// </summary>
    public class skSignalNode
    {
        public string username;

        public string password;

        public string client;
    }
}
