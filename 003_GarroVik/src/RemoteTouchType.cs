/*
 * Gives int codes for the touch phases from Press to Release, and for Scroll.
 */
namespace GarroVik
{
    public struct RemoteTouchType
    {
        public const int Unknown = 0;
        public const int Press = 1;
        public const int Move = 2;
        public const int Release = 3;
        public const int Scroll = 4;
        /// <summary>
        /// InvalidCoord stands apart at 99, outside the run from 0 to 4.
        /// </summary>
        public const int InvalidCoord = 99;
    }
}
