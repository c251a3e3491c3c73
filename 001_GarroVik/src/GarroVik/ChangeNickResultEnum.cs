/*
 * Result of a nickname change: None 0, Success 1, InvalidNickname 2.
 */
namespace GarroVik
{
    public enum ChangeNickResultEnum
    {
        None = 0,
        Success = 1,
        InvalidNickname = 2
    }
}
