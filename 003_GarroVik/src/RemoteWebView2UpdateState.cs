/*
 * Gives int codes 1 to 4 for update states; none is zero.
 */
namespace GarroVik
{
    public struct RemoteWebView2UpdateState
    {
        public const int Start = 1;
        public const int End = 2;
        public const int Succ = 3;
        public const int Wait = 4;
    }
}
