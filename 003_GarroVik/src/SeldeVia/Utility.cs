using System;
using System.Text;
using Foundation;

namespace SeldeVia
{
    public static class Utility
    {
        /// <summary>
        /// Blocks the calling thread for the given seconds, as quameVik.CoreFoundation.Utility does.
        /// </summary>
        public static void WaitSeconds(double seconds)
        {
            quameVik.CoreFoundation.Utility.WaitSeconds(seconds);
        }

        /// <summary>
        /// The file's encoding by its byte order mark, as quameVik.CoreFoundation.Utility reads it.
        /// </summary>
        public static Encoding CheckFileEncoding(string fileName)
        {
            return quameVik.CoreFoundation.Utility.CheckFileEncoding(fileName);
        }

        /// <summary>
        /// Queues the action on the main loop and returns at once.
        /// </summary>
        public static void RunMainThread(Action action)
        {
            mainThreadObject.BeginInvokeOnMainThread(action);
        }

        private static readonly NSObject mainThreadObject = new NSObject();
    }
}
