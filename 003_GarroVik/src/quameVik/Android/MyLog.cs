using Serilog;

namespace quameVik.Android
{
    public static class MyLog
    {
        // Properties
        public static bool IsTestMode { get; set; } = false;

        // Method: one line of the named log (MyReset, MqttLog, ...) into the app's log.
        public static void LogFile(string info, string name)
        {
            Log.Information("[{0}] {1}", name, info);
        }
    }
}
