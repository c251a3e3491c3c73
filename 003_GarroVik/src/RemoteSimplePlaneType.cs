/*
 * Gives int codes for a touch action and three hardware buttons, with Unknown as 0.
 */
namespace GarroVik
{
    public struct RemoteSimplePlaneType
    {
        public const int Unknown = 0;
        public const int Touch_X = 1;
        public const int HardButton_Home = 2;
        public const int HardButton_Volume = 3;
        public const int HardButton_Power = 4;
    }
}
