/*
 * Names login sources; Apple implicitly takes 5, following Token.
 */
namespace GarroVik
{
    public enum AirTpType
    {
        //Thrid party
        Facebook = 0,
        Google = 1,
        Twitter = 2,
        Account = 3,
        Token = 4,
        Apple
    }
}
