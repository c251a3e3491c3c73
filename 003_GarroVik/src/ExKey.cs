/*
 * Groups three static string properties that only code inside this struct can set.
 */
namespace GarroVik
{
    public struct ExKey
    {
        public static string Host
        {
            get;
        }

        public static string LetterApp
        {
            get;
        }

        public static string LetterKey
        {
            get;
        }
    }
}
