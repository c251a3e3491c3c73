/*
 * Encryption kinds, numbered from None at 0 through AES at 3.
 */
namespace GarroVik
{
    // 加密类型
    public enum AirEncryptType
    {
        None,
        DES,
        RSA,
        AES
    }
}
