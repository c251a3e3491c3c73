/*
 * Writes error text to the static Serilog logger, either alone or prefixed with a title.
 */
using Foundation;
using Serilog.Formatting.Display;

namespace quameVik.CoreModule
{
    using System.Runtime.CompilerServices;

    public class Common
    {
        public Common()
        {
        }
        public static void LogException(string strText)
        {
            Serilog.Log.Error("{Text}", strText);
        }

        /// <summary>
        /// A one-argument call resolves to the overload above, since C# prefers a candidate needing
        /// no default values, so this overload runs when a title is passed.
        /// </summary>
        public static void LogException(string strText, [CallerMemberName] string funcTitle = "")
        {
            Serilog.Log.Error("{Title}: {Text}", funcTitle, strText);
        }
    }

}
