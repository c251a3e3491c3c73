using System.Collections.Generic;

namespace ListHelpers
{
    internal static class ListUtilities
    {
        /// <summary>
        /// Returns the removed items and puts objects in their place. [a,b,c,d] with index 1, count
        /// 2 and x gives [b,c] and leaves [a,x,d].
        /// </summary>
        public static List<T> CutRange<T>(List<T> list, int index, int count, params T[] objects)
        {
            List<T> objList =
                list.GetRange(index, count);
            list.RemoveRange(index, count);
            list.InsertRange(index, objects);
            return objList;
        }
        /// <summary>
        /// end is exclusive: "abcdef", 1, 4 gives "bcd".
        /// </summary>
        public static string SubstringBetween(string text, int start, int end)
        {
            return text.Substring(start, end - start);
        }
    }
}
