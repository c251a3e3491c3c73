/*
 * Gives int codes 1 to 3 for promotion and free-user kinds.
 */
namespace GarroVik
{
    public struct RemoteWalkieTalkieType
    {
        public const int Promotion = 1;
        public const int PromotionYear = 2;
        public const int FreeUser = 3;
    }
}
