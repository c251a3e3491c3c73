namespace quameVik.Android
{
    /// <summary>
    /// The "turn" object of the turn-server config: the account and the URIs of the TURN servers.
    /// </summary>
    public class skTurnInfo
    {
        public string username;

        public string password;

        public string[] uris;
    }
}
