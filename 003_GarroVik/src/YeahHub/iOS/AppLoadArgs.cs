namespace GarroVik.YeahHub.iOS
{
    /// <summary>
    /// One download attempt of an app, kept in AppInstallStatusArgs.load.
    /// </summary>
    public class AppLoadArgs
    {
        public int code;

        public int source;

        public string msg;

        public string time;

        public string ip;

        public string md5;

        public int size;

        public int sp;
    }
}
