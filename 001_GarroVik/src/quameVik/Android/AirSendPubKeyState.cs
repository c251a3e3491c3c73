/*
 * Two-valued result code, success or failure, numbered from one.
 */
namespace quameVik.Android
{
    public enum AirSendPubKeyState
    {
        /// <summary>
        /// No member is zero, so a default value matches neither state.
        /// </summary>
        Success = 1,
        Failed = 2,
    }
}
