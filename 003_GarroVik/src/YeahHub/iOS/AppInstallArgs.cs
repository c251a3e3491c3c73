namespace GarroVik.YeahHub.iOS
{
    /// <summary>
    /// One install attempt of an app, kept in AppInstallStatusArgs.install.
    /// </summary>
    public class AppInstallArgs
    {
        public int code;

        public int source;

        public string msg;

        public string time;

        public string ip;

        public int size;
    }
}
