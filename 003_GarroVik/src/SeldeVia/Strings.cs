using System;

namespace SeldeVia
{
    /// <summary>
    /// String helpers that count positions from 1, as Basic's do.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// The position, from 1, of the last occurrence of stringMatch in stringCheck; 0 when it
        /// does not occur. For "a/3" and "/" this gives 2.
        /// </summary>
        public static int InStrRev(string stringCheck, string stringMatch)
        {
            return stringCheck.LastIndexOf(stringMatch, StringComparison.Ordinal) + 1;
        }

        /// <summary>
        /// The last length characters of str, or all of it when it is shorter.
        /// </summary>
        public static string Right(string str, int length)
        {
            return length >= str.Length ? str : str.Substring(str.Length - length);
        }
    }
}
